/*
 * Defines a LINQ to SQL context that talks through SqlServerConnection to a SQLite file, a helper
 * that gives CalleVik.EntityBase the Shop connection string from configuration, and two mapped
 * entities, Order and Line, joined one-to-many through Line.OrderId. CreateTables builds both
 * tables; tests call it before any entity is saved or loaded. Order sets up its EntitySet with
 * callbacks, so adding a Line sets that line's Order back-reference and removing it clears the
 * reference.
 */
using System;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using CalleVik.EntityBase;
using SqlServer;

namespace Shop
{
  // The application's own classes for CalleVik.EntityBase, written as the LINQ to SQL designer
  // writes them, kept through the SQL Server stand-in (stubs/SqlServer).
  public class ShopContext : DataContext
  {
    /// <summary>
    /// Static, so every context in the application domain shares it. It is set only after both
    /// CREATE statements return, so if either throws it stays false and the next call tries again.
    /// </summary>
    private static bool created;

    public ShopContext(string connection) : base(new SqlServerConnection(connection)) { }

    /// <summary>Creates the tables on first use.</summary>
    public static void CreateTables()
    {
      if (created)
        return;
      using (ShopContext context = new ShopContext(ShopHelper.Connection)) {
        // Order is a reserved SQL word, hence the brackets. IF NOT EXISTS lets this run against a
        // database file that already has the tables. INTEGER PRIMARY KEY AUTOINCREMENT gives the
        // generated Id the mapping expects.
        context.ExecuteCommand("CREATE TABLE IF NOT EXISTS [Order] (Id INTEGER PRIMARY KEY AUTOINCREMENT, Customer TEXT)");
        context.ExecuteCommand("CREATE TABLE IF NOT EXISTS Line (Id INTEGER PRIMARY KEY AUTOINCREMENT, OrderId INT, Item TEXT)");
      }
      created = true;
    }
  }

  public class ShopHelper : IDataContextHelper
  {
    /// <summary>
    /// Read from configuration on each call. If there is no Shop entry, the indexer returns null
    /// and this property throws NullReferenceException.
    /// </summary>
    public static string Connection { get { return ConfigurationManager.ConnectionStrings["Shop"].ConnectionString; } }

    /// <summary>
    /// T is ignored: every context type gets the same string.
    /// </summary>
    public string GetConnectionString<T>() where T : DataContext { return Connection; }

    public void RegisterHelpers() { DataContextHelper.RegisterHelper<ShopContext, ShopHelper>(); }
  }

  [Table(Name = "Order"), DataContract]
  public class Order : EntityBase<Order, int, ShopContext>
  {
    private EntitySet<Line> lines;

    public Order() { Initialize(); }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context) { Initialize(); }

    /// <summary>
    /// Called from the constructor and from OnDeserializing, because DataContractSerializer runs no
    /// constructor. Without the hook a deserialized Order would have a null lines field, and Lines
    /// would throw.
    /// </summary>
    private void Initialize() { lines = new EntitySet<Line>(line => line.Order = this, line => line.Order = null); }

    /// <summary>
    /// IsDbGenerated leaves Id at 0 on insert and fills it in from the database afterwards.
    /// UpdateCheck.Never keeps the column out of the concurrency WHERE clause on update and delete.
    /// </summary>
    [Column(IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never), DataMember]
    public int Id { get; set; }

    [Column(UpdateCheck = UpdateCheck.Never), DataMember]
    public string Customer { get; set; }

    /// <summary>
    /// The setter copies the given lines into the existing set through Assign, so the callbacks
    /// from Initialize stay attached.
    /// </summary>
    [Association(Storage = "lines", OtherKey = "OrderId"), DataMember]
    public EntitySet<Line> Lines { get { return lines; } set { lines.Assign(value); } }

    public override int GetKey(Order entity) { return entity.Id; }

    /// <summary>
    /// Returned as an expression tree so LINQ to SQL can turn it into a WHERE clause on Id.
    /// </summary>
    public override Expression<Func<Order, bool>> GetIDSelector(int id) { return order => order.Id == id; }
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

    /// <summary>
    /// OrderId holds the foreign key, and the EntityRef loads the parent when it is first read.
    /// This property is not a DataMember, so serializing a Line leaves its parent out.
    /// </summary>
    [Association(Storage = "order", ThisKey = "OrderId", IsForeignKey = true)]
    public Order Order { get { return order.Entity; } set { order.Entity = value; } }

    public override int GetKey(Line entity) { return entity.Id; }

    public override Expression<Func<Line, bool>> GetIDSelector(int id) { return line => line.Id == id; }
  }
}
