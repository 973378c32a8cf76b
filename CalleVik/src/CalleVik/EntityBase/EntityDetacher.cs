namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Xml;
  using System.Linq;
  using System.Data.Linq;

  #endregion

  public class EntityDetacher<T>
  {
    //
    // We need to serialize (and actually materialize) the object so that it doesn't load data on
    // serialization (using OptionsFlags.DeferredLoadingEnabled).  The easiest way to do this is to
    // serialize it with a datacontractserializer.
    //
    //  * Don't use XmlSerializer, since POCOs don't have an default (no-arg) constructor.
    //
    
    /// <summary>
    /// Detaches an Entity from it's DataContext.
    /// </summary>
    /// <param name="item">The entity to detach</param>
    /// <returns>The detached item</returns>
    public static T Detach(T item)
    {
      // The type must be serializable by DataContractSerializer. Deferred associations that are
      // not yet loaded are not forced in by this copy. The copy is read back as the item's own
      // runtime type, which may be a subclass of T.
      string serializedValue = Serialize(item);
      return (T) Deserialize(item.GetType(), serializedValue);
    }

    private static string Serialize(object value)
    {
      // Don't serialize strings.
      if (value.GetType() == typeof(string))
        return value.ToString();

      // Serialize to an XML string
      StringWriter serializedData = new StringWriter();

      // The XmlWriter must be disposed before reading the StringWriter, otherwise buffered output
      // would be missing.
      using (XmlWriter xmlWriter = XmlWriter.Create(serializedData))
      {
        DataContractSerializer serializer = new DataContractSerializer(value.GetType());
        serializer.WriteObject(xmlWriter, value);
      }

      return serializedData.ToString();
    }

    private static object Deserialize(Type type, string serializedValue)
    {
      // Don't serialize strings - that's bad.
      if (type == typeof(string))
        return serializedValue;

      using (StringReader serializedData = new StringReader(serializedValue))
      {
        using (XmlReader xmlReader = XmlReader.Create(serializedData))
        {
          DataContractSerializer serializer = new DataContractSerializer(type);
          // The returned object is a new graph with no context attached. Its reference identity
          // differs from the input item.
          return serializer.ReadObject(xmlReader);
        }
      }
    }

  }
}
