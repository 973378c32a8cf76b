using System;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using CalleVik.EntityBase;
using SqlServer;

namespace Tests
{
  // The caller's classes, written as the LINQ to SQL designer writes them.
  public class ShopContext : DataContext
  {
    public ShopContext(string connection) : base(new SqlServerConnection(connection)) { }
  }

  /// <summary>A context with no helper: built with its parameterless constructor.</summary>
  public class PlainContext : DataContext
  {
    public PlainContext() : base(new SqlServerConnection(ShopHelper.Connection)) { }
  }

  public class ShopHelper : IDataContextHelper
  {
    public static string Connection { get { return ConfigurationManager.ConnectionStrings["Shop"].ConnectionString; } }

    public virtual string GetConnectionString<T>() where T : DataContext { return Connection; }

    public void RegisterHelpers() { DataContextHelper.RegisterHelper<ShopContext, ShopHelper>(); }
  }

  [Table(Name = "Order"), DataContract]
  public class Order : EntityBase<Order, int, ShopContext>
  {
    public static string Hooks = "";
    private EntitySet<Line> lines;

    public Order() { Initialize(); }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context) { Initialize(); }

    private void Initialize() { lines = new EntitySet<Line>(line => line.Order = this, line => line.Order = null); }

    [Column(IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never), DataMember]
    public int Id { get; set; }

    [Column(UpdateCheck = UpdateCheck.Never), DataMember]
    public string Customer { get; set; }

    [Association(Storage = "lines", OtherKey = "OrderId"), DataMember]
    public EntitySet<Line> Lines { get { return lines; } set { lines.Assign(value); } }

    public override int GetKey(Order entity) { return entity.Id; }

    public override Expression<Func<Order, bool>> GetIDSelector(int id) { return order => order.Id == id; }

    public override void OnSaving() { Hooks += "Saving " + Id + ";"; }
    public override void OnSaved() { Hooks += "Saved " + Id + ";"; }
    public override void OnDeleting() { Hooks += "Deleting " + Id + ";"; }
    public override void OnDeleted() { Hooks += "Deleted " + Id + ";"; }
  }

  [Table(Name = "Line"), DataContract]
  public class Line : EntityBase<Line, int, ShopContext>
  {
    private EntityRef<Order> order;

    [Column(IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never), DataMember]
    public int Id { get; set; }

    [Column(UpdateCheck = UpdateCheck.Never), DataMember]
    public int OrderId { get; set; }

    [Column(UpdateCheck = UpdateCheck.Never), DataMember]
    public string Item { get; set; }

    [Association(Storage = "order", ThisKey = "OrderId", IsForeignKey = true)]
    public Order Order { get { return order.Entity; } set { order.Entity = value; } }

    public override int GetKey(Line entity) { return entity.Id; }

    public override Expression<Func<Line, bool>> GetIDSelector(int id) { return line => line.Id == id; }
  }
}
