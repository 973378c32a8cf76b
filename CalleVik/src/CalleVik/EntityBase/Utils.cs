namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.Web;
  using System.Reflection;
  using System.Threading;
  using System.Collections.Generic;

  using System.Linq;
  
  #endregion

  /// <summary>
  /// Useful utilities shared across solutions.
  /// </summary>
  public static class Utils
  {
    /// <summary>
    /// Gets all subclasses within the current application domain that derive from a given type.
    /// </summary>
    /// <param name="type">Type to find subclasses of</param>
    /// <param name="ignoreSystem">When true, assemblies whose name starts with System. will be ignored.</param>
    /// <returns>A list of classes that derive from the type</returns>
    public static List<Type> GetSubclassesOf(Type type, bool ignoreSystem)
    {
      List<Type> subclasses = new List<Type>();
      // Every assembly loaded in the current domain is scanned, so types from assemblies loaded
      // later are not found. With ignoreSystem set, only names starting with "System." are
      // skipped.
      foreach (Assembly a in Thread.GetDomain().GetAssemblies()) {
        if (!ignoreSystem || !a.FullName.StartsWith ("System.")) {
          Type[] types;
          try {
            types = a.GetTypes();
          }
          catch (ReflectionTypeLoadException ex) {
            // Types whose dependencies cannot be loaded are skipped; the others are still scanned.
            types = ex.Types.Where(loaded => loaded != null).ToArray();
          }
          foreach (Type t in types) {
            // Interfaces are matched by full name rather than by identity, because IsSubclassOf is
            // false for interface implementations. A type that loads under the same name from two
            // assemblies would therefore match both.
            if (t.IsSubclassOf(type) || (type.IsInterface && t.GetInterfaces().FirstOrDefault(e => e.FullName == type.FullName) != null)) {
              subclasses.Add(t);
            }
          }
        }
      }
      return subclasses;
    }
    
    /// <summary>
    /// Useful methods for working with an HttpContext item.
    /// </summary>
    public class ContextItem
    {
      /// <summary>
      /// Retrieves an object from HttpContext.Current.Items by a key with a non-null default value.
      /// </summary>
      /// <typeparam name="T">The type to get.</typeparam>
      /// <param name="key">The key to retrieve.</param>
      /// <param name="defaultValue">A function to call to get the default value, if it is null.</param>
      /// <returns>The object, refetched or with the default value.</returns>
      /// <remarks>HttpContext.Current.Items is merely used as a per-request cache; the default value will be returned
      /// if HttpContext.Current is null.</remarks>
      public static T GetItem<T>(string key, Func<T> defaultValue)
      {
        if (HttpContext.Current != null) {
          // A stored null counts as missing, so the factory runs again on every call until it
          // returns a non-null value.
          if (HttpContext.Current.Items[key] == null) {
            HttpContext.Current.Items[key] = defaultValue();
          }
          // The cast throws if another caller stored a value of a different type under the same
          // key.
          return (T) HttpContext.Current.Items[key];
        }
        else {
          // Outside a request nothing is cached, so the factory runs on every call and each call
          // gets a fresh object.
          return defaultValue();
        }
      }
      
      /// <summary>
      /// Sets a value in the HttpContext.Current.Items collection.
      /// </summary>
      /// <typeparam name="T">The type of the value.</typeparam>
      /// <param name="key">The key to set.</param>
      /// <param name="value">The value to set it to.</param>
      /// <remarks>HttpContext.Current.Items is merely used as a per-request cache; a call with a null 
      /// HttpContext.Current will be a noop.</remarks>
      public static void SetItem<T>(string key, T value)
      {
        // Outside a request the value is discarded, so a later GetItem falls back to its default
        // factory.
        if (HttpContext.Current != null) {
          HttpContext.Current.Items[key] = value;
        }
      }
    }
  }
}
