using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using CalleVik.EntityBase;
using Shop;
using SqlServer;

namespace Tests
{
  // Caller's classes beside the example's (example/App_Code/Shop.cs, compiled in).

  /// <summary>A context with no helper: built with its parameterless constructor.</summary>
  public class PlainContext : DataContext
  {
    public PlainContext() : base(new SqlServerConnection(ShopHelper.Connection)) { }
  }

  /// <summary>Registers nothing itself.</summary>
  public class OtherHelper : IDataContextHelper
  {
    public string GetConnectionString<T>() where T : DataContext { return ShopHelper.Connection + ";Pooling=False"; }

    public void RegisterHelpers() { }
  }

  /// <summary>An entity that records its hooks.</summary>
  [Table(Name = "Note"), DataContract]
  public class Note : EntityBase<Note, int, ShopContext>
  {
    public static string Hooks = "";

    [Column(IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never), DataMember]
    public int Id { get; set; }

    [Column(UpdateCheck = UpdateCheck.Never), DataMember]
    public string Text { get; set; }

    public override int GetKey(Note entity) { return entity.Id; }

    public override Expression<Func<Note, bool>> GetIDSelector(int id) { return note => note.Id == id; }

    public override void OnSaving() { Hooks += "Saving " + Id + ";"; }
    public override void OnSaved() { Hooks += "Saved " + Id + ";"; }
    public override void OnDeleting() { Hooks += "Deleting " + Id + ";"; }
    public override void OnDeleted() { Hooks += "Deleted " + Id + ";"; }
  }

  /// <summary>A subclass of an entity, as an inheritance mapping gives.</summary>
  [DataContract]
  public class Memo : Note { }
}
