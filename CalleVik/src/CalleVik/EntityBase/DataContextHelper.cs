/*
 * Keeps a per-session map from data context type names to helper types and uses it to build data
 * contexts. The first read of Helpers creates the map and calls RegisterHelpers on each helper
 * class found outside System assemblies. GetDataContext builds the context from the registered
 * helper's connection string, or uses the parameterless constructor when no helper is registered.
 */
namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.Linq;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.Collections.Generic;
  using System.Web;
  using System.Reflection;

  #endregion

  public static class DataContextHelper
  {
    /// <summary>
    /// The registered helpers for each datacontext
    /// </summary>
    public static Dictionary<string, Type> Helpers
    {
      get
      {
        DebugHelper.Write("Helpers get");
        // Needs both HttpContext.Current and its session, since the map is kept per session.
        if (HttpContext.Current.Session["__DataContextHelper_RegisteredHelpers"] == null) {
          DebugHelper.Write("Helpers get, is null");
          // The map is stored before registering, so RegisterHelper calls made during registration
          // find it instead of starting registration again.
          HttpContext.Current.Session["__DataContextHelper_RegisteredHelpers"] = new Dictionary<string, Type>();
          DataContextHelper.RegisterHelpers();
        }
        return (Dictionary<string, Type>) HttpContext.Current.Session["__DataContextHelper_RegisteredHelpers"];
      }
      
      set
      {
        DebugHelper.Write("Helpers set");
        HttpContext.Current.Session["__DataContextHelper_RegisteredHelpers"] = value;
      }
    }
    
    public static void RegisterHelper<TDataContextType, TDataContextHelperType>()
      where TDataContextType : DataContext
      where TDataContextHelperType : IDataContextHelper
    {
      // A second registration for the same context type replaces the first, since Add alone would
      // throw on the duplicate key.
      if (DataContextHelper.Helpers.ContainsKey(typeof(TDataContextType).FullName))
        DataContextHelper.Helpers.Remove(typeof(TDataContextType).FullName);
      
      DataContextHelper.Helpers.Add(typeof(TDataContextType).FullName, typeof(TDataContextHelperType));
    }
    
    public static T GetDataContext<T>() where T : DataContext
    {
      DebugHelper.Write("GetDataContext<" + typeof(T).FullName + ">");
      
      if (!DataContextHelper.Helpers.ContainsKey(typeof(T).FullName)) {
        DebugHelper.Write("No helper found, creating instance with the default connection string");
        return Activator.CreateInstance<T>();
      }
      
      // A new helper instance is created on each call, so the helper type needs a parameterless
      // constructor.
      string connectionString = ((IDataContextHelper) Activator.CreateInstance(DataContextHelper.Helpers[typeof(T).FullName])).GetConnectionString<T>();
      
      DebugHelper.Write("Using connection string from helper");
      
      // T must declare a public constructor taking one string.
      ConstructorInfo constructor = typeof(T).GetConstructor(new Type[] { typeof(string) });
      
      return (T) constructor.Invoke(new object[] { connectionString });
    }
    
    public static void RegisterHelpers()
    {
      List<Type> helpers = Utils.GetSubclassesOf(typeof(IDataContextHelper), true);
      foreach (Type helper in helpers)
      {
        DebugHelper.Write("Registering helper for " + helper.FullName);
        ((IDataContextHelper) Activator.CreateInstance(helper)).RegisterHelpers();
      }
    }
  }
}
