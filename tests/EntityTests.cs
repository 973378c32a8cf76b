/*
 * Exercises CalleVik.EntityBase against the Shop model. Most checks run inside the ASP.NET host
 * through AspNet.Run, so they get an HttpContext with session state, and any exception fails the
 * test with its text. The constructor creates the Order, Line and Note tables before each test.
 * The static methods hold the test bodies, and their Facts only pass them to AspNet.Run. Covered:
 * save hooks, load, recursive save and delete, detach, query defaults, helper registration per
 * context type, the debug log file, IsNew by key type, per-request caching through
 * Utils.ContextItem, and subclass discovery.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using CalleVik.EntityBase;
using Microsoft.CSharp;
using Shop;
using Xunit;

namespace Tests
{
  public class EntityTests
  {
    public EntityTests()
    {
      // xUnit builds a new EntityTests for every test, so this runs before each one. IF NOT EXISTS
      // and the created flag make the repeats harmless.
      AspNet.Run(CreateTables);
    }

    static void CreateTables()
    {
      ShopContext.CreateTables();
      using (ShopContext context = new ShopContext(ShopHelper.Connection))
        context.ExecuteCommand("CREATE TABLE IF NOT EXISTS Note (Id INTEGER PRIMARY KEY AUTOINCREMENT, Text TEXT)");
    }

    /// <summary>
    /// Lines are added through the EntitySet callback in Order, so each line's Order is set before
    /// anything is saved.
    /// </summary>
    static Order NewOrder(string customer, params string[] items)
    {
      Order order = new Order { Customer = customer };
      foreach (string item in items)
        order.Lines.Add(new Line { Item = item });
      return order;
    }

    static string Items(Order order)
    {
      // Sorted by Id, which AUTOINCREMENT assigns in increasing order, so the result follows
      // insertion order. For an order with Id 5 holding pen and ink it gives pen@5,ink@5.
      return string.Join(",", order.Lines.OrderBy(line => line.Id).Select(line => line.Item + "@" + line.OrderId));
    }

    static void Save()
    {
      // Note.Hooks is a static string that the save and delete hooks are expected to append to.
      // Clearing it first keeps calls from earlier tests out of the comparison.
      Note.Hooks = "";
      Note saved = new Note { Text = "a" }.Save();
      Assert.True(saved.Id > 0);
      // The Saving hook must see Id 0, before the insert, and the Saved hook must see the
      // generated Id.
      Assert.Equal("Saving 0;Saved " + saved.Id + ";", Note.Hooks);
      saved.Text = "b";
      Note updated = Note.Save(saved);
      Assert.Equal(saved.Id, updated.Id);
      Assert.Equal("b", Note.Load(saved.Id).Text);
      // The second save must update the row, not insert another: exactly one row has this Id and
      // it holds b.
      Assert.Equal(1, Note.Table.Count(note => note.Id == saved.Id));
    }

    [Fact]
    public void C3_Save() { AspNet.Run(Save); }

    static void Load()
    {
      int id = NewOrder("Cy").Save().Id;
      Assert.Equal("Cy", Order.Load(id).Customer);
      Assert.Equal("Cy", Order.Repository.Load(id).Customer);
      // A key with no row must give null rather than an exception.
      Assert.Null(Order.Load(int.MaxValue));
    }

    [Fact]
    public void C2_Load() { AspNet.Run(Load); }

    static void SaveRecursively()
    {
      Order saved = NewOrder("Di", "pen", "ink").SaveRecursively();
      Assert.Equal("pen@" + saved.Id + ",ink@" + saved.Id, Items(saved));
      saved.Lines.First().Item = "quill";
      saved.Lines.Add(new Line { Item = "paper" });
      saved = saved.SaveRecursively();
      // After the first line is edited and a third is added, the reload must show quill, ink and
      // paper, all under the order's Id. The existing rows are updated, and the new row is
      // inserted with OrderId filled in.
      Assert.Equal("quill@" + saved.Id + ",ink@" + saved.Id + ",paper@" + saved.Id, Items(Order.Load(saved.Id)));
    }

    [Fact]
    public void C4_SaveRecursively() { AspNet.Run(SaveRecursively); }

    static void Delete()
    {
      Note first = new Note().Save(), second = new Note().Save(), third = new Note().Save();
      Note.Hooks = "";
      first.Delete();
      Note.Delete(second);
      Note.Repository.Delete(third.Id);
      // The expected hook text lists only first and second, so Repository.Delete by Id must not
      // call the hooks, yet third must still be gone.
      Assert.Equal("Deleting " + first.Id + ";Deleted " + first.Id + ";Deleting " + second.Id + ";Deleted " + second.Id + ";", Note.Hooks);
      Assert.Null(Note.Load(first.Id));
      Assert.Null(Note.Load(second.Id));
      Assert.Null(Note.Load(third.Id));
    }

    [Fact]
    public void C5_Delete() { AspNet.Run(Delete); }

    static void DeleteRecursively()
    {
      Order saved = NewOrder("Hu", "pen", "ink").SaveRecursively();
      int[] lines = saved.Lines.Select(line => line.Id).ToArray();
      // Deleted through a freshly loaded copy, so the lines have to be reached by loading. Every
      // line row must be gone as well.
      Order.Load(saved.Id).DeleteRecursively();
      Assert.Null(Order.Load(saved.Id));
      Assert.All(lines, line => Assert.Null(Line.Load(line)));
    }

    [Fact]
    public void C6_DeleteRecursively() { AspNet.Run(DeleteRecursively); }

    static void Detach()
    {
      Order loaded = Order.Load(NewOrder("Io", "pen").SaveRecursively().Id);
      Order copy = loaded.Detach();
      Assert.NotSame(loaded, copy);
      Assert.Equal(loaded.Id, copy.Id);
      Assert.Equal("Io", copy.Customer);
      Assert.Equal(Items(loaded), Items(copy));
      // Tied to no context: a new one accepts the copy, but not the loaded original.
      ShopContext context = Order.DataContext;
      context.GetTable<Order>().Attach(copy);
      // The message check pins LINQ to SQL's refusal to attach an entity that is not new to a
      // second context.
      Assert.StartsWith("An attempt has been made to Attach", Assert.ThrowsAny<Exception>(() => Order.DataContext.GetTable<Order>().Attach(loaded)).Message);
      // A subclass keeps its own type.
      Assert.Equal("m", Assert.IsType<Memo>(new Memo { Text = "m" }.Detach()).Text);
    }

    [Fact]
    public void C7_Detach() { AspNet.Run(Detach); }

    static void Query()
    {
      NewOrder("Jo").Save();
      NewOrder("Jo").Save();
      // No other test uses the customer name Jo, so the count is exactly the two rows saved here.
      Assert.Equal(2, Order.Table.Count(order => order.Customer == "Jo"));
      ShopContext context = Order.DataContext;
      // The context handed out by EntityBase must log its SQL to Console.Out and carry
      // LoadOptions.
      Assert.Same(Console.Out, context.Log);
      Assert.NotNull(context.LoadOptions);
    }

    [Fact]
    public void C8_Query() { AspNet.Run(Query); }

    static void ContextPerType()
    {
      // ShopHelper must already be registered for ShopContext, keyed by the full type name, before
      // this test registers anything.
      Assert.Equal(typeof(ShopHelper), DataContextHelper.Helpers[typeof(ShopContext).FullName]);
      Assert.Equal(ShopHelper.Connection, DataContextHelper.GetDataContext<ShopContext>().Connection.ConnectionString);
      // Once OtherHelper is registered, new ShopContext instances must use its connection string,
      // which ends in Pooling=False.
      DataContextHelper.RegisterHelper<ShopContext, OtherHelper>();
      Assert.EndsWith("Pooling=False", DataContextHelper.GetDataContext<ShopContext>().Connection.ConnectionString);
      Assert.IsType<PlainContext>(DataContextHelper.GetDataContext<PlainContext>());
    }

    [Fact]
    public void C1_ContextPerType() { AspNet.Run(ContextPerType); }

    static void DebugLog()
    {
      string log = System.Configuration.ConfigurationManager.AppSettings["EntityBaseDebugLocation"];
      // With the file absent, Write must not create it; only a file that already exists receives
      // entries.
      File.Delete(log);
      DebugHelper.Write("lost");
      Assert.False(File.Exists(log));
      File.WriteAllText(log, "");
      DebugHelper.Write("kept");
      // Expected entry: a UTC timestamp as year-month-day hour:minute:second with a Z suffix, a
      // colon, the message, and one newline.
      Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ: kept\n$", File.ReadAllText(log));
      File.Delete(log);
    }

    [Fact]
    public void C9_DebugLog() { AspNet.Run(DebugLog); }

    /// <summary>
    /// Has no table mapping; it only lets IsNew be checked for one key type at a time.
    /// </summary>
    public class Keyed<TKey> : EntityBase<Keyed<TKey>, TKey, ShopContext>
    {
      public TKey Key;

      public override TKey GetKey(Keyed<TKey> entity) { return entity.Key; }

      public override System.Linq.Expressions.Expression<Func<Keyed<TKey>, bool>> GetIDSelector(TKey id) { throw new NotImplementedException(); }
    }

    [Fact]
    public void IsNewByKeyKind()
    {
      // The expected rule: numeric keys are new at 0 or below (0 and -1 yes, 1 and 7 no), string
      // keys when null or empty, ulong at its default 0. Any other key type, such as Guid, throws
      // NotImplementedException.
      Assert.True(new Keyed<int> { Key = 0 }.IsNew());
      Assert.True(new Keyed<long> { Key = -1 }.IsNew());
      Assert.False(new Keyed<short> { Key = 1 }.IsNew());
      Assert.False(new Keyed<uint> { Key = 7 }.IsNew());
      Assert.True(new Keyed<string>().IsNew());
      Assert.True(new Keyed<string> { Key = "" }.IsNew());
      Assert.False(new Keyed<string> { Key = "a" }.IsNew());
      Assert.True(new Keyed<ulong>().IsNew());
      Assert.False(new Keyed<ulong> { Key = ulong.MaxValue }.IsNew());
      Assert.Throws<NotImplementedException>(() => new Keyed<Guid>().IsNew());
    }

    static void RequestCache()
    {
      int calls = 0;
      // Within one request the second GetItem returns the cached object and never runs its
      // factory. Setting null clears the entry, so the next factory runs. calls stays 1 because
      // only the first factory counts.
      Assert.Same(Utils.ContextItem.GetItem("k", () => { calls++; return new object(); }), Utils.ContextItem.GetItem("k", () => new object()));
      Utils.ContextItem.SetItem<object>("k", null);
      Assert.Equal("again", Utils.ContextItem.GetItem("k", () => "again"));
      Assert.Equal(1, calls);
      Assert.Same(Order.Repository, Order.Repository);
    }

    [Fact]
    public void ContextItemCachesPerRequestOnly()
    {
      AspNet.Run(RequestCache);
      // Outside AspNet.Run there is no HttpContext, so nothing is cached: each call builds a new
      // object and a new Repository.
      Assert.NotSame(Utils.ContextItem.GetItem("k", () => new object()), Utils.ContextItem.GetItem("k", () => new object()));
      Assert.NotSame(Order.Repository, Order.Repository);
    }

    [Fact]
    public void SubclassesAndImplementations()
    {
      // With true, GMapControl is found but System.Web's WebControl is not; with false, WebControl
      // is found too.
      Assert.Contains(typeof(Order), Utils.GetSubclassesOf(typeof(EntityBase<Order, int, ShopContext>), false));
      Assert.Contains(typeof(OtherHelper), Utils.GetSubclassesOf(typeof(IDataContextHelper), true));
      Assert.Contains(typeof(MapControl.GMapControl), Utils.GetSubclassesOf(typeof(System.Web.UI.Control), true));
      Assert.DoesNotContain(typeof(System.Web.UI.WebControls.WebControl), Utils.GetSubclassesOf(typeof(System.Web.UI.Control), true));
      Assert.Contains(typeof(System.Web.UI.WebControls.WebControl), Utils.GetSubclassesOf(typeof(System.Web.UI.Control), false));

      // A loaded assembly with a type whose base can't be loaded still gives its other types.
      string folder = Path.Combine(Path.GetTempPath(), "broken-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      string lost = Path.Combine(folder, "Lost.dll"), broken = Path.Combine(folder, "Broken.dll");
      CSharpCodeProvider compiler = new CSharpCodeProvider();
      Assert.Empty(compiler.CompileAssemblyFromSource(new CompilerParameters(new string[0], lost), "public class Lost {}").Errors);
      Assert.Empty(compiler.CompileAssemblyFromSource(new CompilerParameters(new[] { lost }, broken), "public class Orphan : Lost {} public class Kept : System.Attribute {}").Errors);
      // Deleting Lost.dll before Broken.dll is loaded leaves Orphan's base unresolvable, so
      // reading Broken's types raises ReflectionTypeLoadException. GetSubclassesOf must still
      // return Kept.
      File.Delete(lost);
      Assembly.LoadFrom(broken);
      Assert.Contains("Kept", Utils.GetSubclassesOf(typeof(Attribute), true).Select(type => type.Name));
    }
  }
}
