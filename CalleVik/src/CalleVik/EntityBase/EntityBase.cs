namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Data.Linq;

  #endregion
  
  /// <summary>
  /// Base class for LINQ to SQL entities.  Make your business objects derive from this class.  It is assumed that
  /// only one object is created for a particular row in the database at any one time.
  /// </summary>
  /// <typeparam name="TEntityType">The type of the entity.</typeparam>
  /// <typeparam name="TKeyType">The type of the key.</typeparam>
  /// <typeparam name="TContextType">The type of the context.</typeparam>
  [System.SerializableAttribute]
  public abstract class EntityBase<TEntityType, TKeyType, TContextType>
    where TEntityType : EntityBase<TEntityType, TKeyType, TContextType>
    where TContextType : DataContext
  {
    #region instance and static variables
    
    /// <summary>
    /// A sample instance of the entity type, used mainly to get the load options.
    /// </summary>
    private static TEntityType _sampleInstance = null;

    #endregion

    #region instance and static properties
    
    /// <summary>
    /// Gets the repository.
    /// </summary>
    /// <value>The repository.</value>
    /// <remarks>The repository is cached per request.</remarks>
    public static RepositoryBase<TEntityType, TKeyType, TContextType> Repository
    {
      get
      {
        string cacheKey = "CalleVik.EntityBase.RepositoryBase<" + typeof(TEntityType).FullName + ", " + typeof(TKeyType).FullName + ", " + typeof(TContextType).FullName + ">.Repository";
        // Each request gets one repository per entity, key and context type combination. Outside a
        // request a new repository is created on every access.
        return Utils.ContextItem.GetItem(cacheKey, () => new RepositoryBase<TEntityType, TKeyType, TContextType>.EntityRepository());
      }
    }

    /// <summary>
    /// Gets the data context for the entity type.
    /// </summary>
    /// <value>The data context.</value>
    public static TContextType DataContext
    {
      get {
        // This static sample instance is shared across all requests and is only used for
        // GetLoadOptions.
        if (EntityBase<TEntityType, TKeyType, TContextType>._sampleInstance == null)
          EntityBase<TEntityType, TKeyType, TContextType>._sampleInstance = Activator.CreateInstance<TEntityType>();
        
        // Every get creates a new context, and the caller owns it and must dispose it.
        TContextType inst = DataContextHelper.GetDataContext<TContextType>();
        inst.LoadOptions = EntityBase<TEntityType, TKeyType, TContextType>._sampleInstance.GetLoadOptions();
        // LINQ to SQL writes its generated SQL to the console for every context created here.
        inst.Log = Console.Out;
        return inst;
      }
    }
    
    /// <summary>
    /// Gets the table associated with this entity type.
    /// </summary>
    public static Table <TEntityType> Table
    {
      get {
        // The context behind this table is never disposed by this property.
        return EntityBase<TEntityType, TKeyType, TContextType>.DataContext.GetTable<TEntityType>();
      }
    }
    
    #endregion

    #region constructors
    
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityBase&lt;TEntityType, TKeyType, TContextType&gt;"/> class.
    /// </summary>
    public EntityBase()
    {
      // This virtual call runs in the base constructor, before any constructor of the derived
      // entity has run.
      OnCreated();
    }

    #endregion
    // **********************************************************************************
    // Extensibility methods, overridable to act as events
    // **********************************************************************************
    #region partial methods
    
    public virtual void OnCreated()
    {
      // Method intentionally left empty.
    }
    
    public virtual void OnSaving()
    {
      // Method intentionally left empty.
    }
    
    public virtual void OnDeleting()
    {
      // Method intentionally left empty.
    }

    public virtual void OnLoading()
    {
      // Method intentionally left empty.
    }
    
    public virtual void OnSaved()
    {
      // Method intentionally left empty.
    }
    
    public virtual void OnDeleted()
    {
      // Method intentionally left empty.
    }
    
    public virtual void OnLoaded()
    {
      // Method intentionally left empty.
    }

    #endregion
    #region public methods
    
    /// <summary>
    /// Gets the load options for the item, by default, no load options are available.
    /// </summary>
    /// <returns>Load options for the item, or empty load options</returns>
    public virtual DataLoadOptions GetLoadOptions()
    {
      return new DataLoadOptions();
    }
    
    /// <summary>
    /// Gets the unique ID for this instance.
    /// </summary>
    /// <returns>The unique ID for this instance.</returns>
    public abstract TKeyType GetKey(TEntityType Entity);

    /// <summary>
    /// Gets an expression that can be included in a .Where clause to select this entity type by its ID.
    /// </summary>
    /// <param name="ID">The ID of the entity.</param>
    /// <returns>An expression that can be included in a where clause</returns>
    public abstract Expression<Func<TEntityType, bool>> GetIDSelector(TKeyType ID);
    
    /// <summary>
    /// Determines whether the specified Entity is new.
    /// </summary>
    /// <param name="Entity">The Entity.</param>
    /// <returns>
    ///   <c>true</c> if the specified Entity is new; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool IsNew(TEntityType Entity)
    {
      // The following is only safe since we know that System.Convert.ToInt64 never fails
      // with a non-null integral type.
      if (typeof(TKeyType) == typeof(Int64) || typeof(TKeyType) == typeof(System.Int32) || typeof(TKeyType) == typeof(System.Byte) || typeof(TKeyType) == typeof(System.Int16) || typeof(TKeyType) == typeof(System.UInt16) || typeof(TKeyType) == typeof(System.UInt32))
        return System.Convert.ToInt64(Entity.GetKey(Entity)) <= 0;
      
      if (typeof(TKeyType) == typeof(String)) {
        TKeyType key = Entity.GetKey(Entity);
        // A null string key counts as new, as does an empty one.
        return ! (key is String) || (key as string).Length == 0;
      }
      
      if (typeof(TKeyType) == typeof(UInt64))
        return System.Convert.ToUInt64(Entity.GetKey(Entity)) == 0;
      
      // Key types not listed above, such as Guid, throw here. Such entities cannot use Save
      // without overriding IsNew.
      throw new NotImplementedException();
    }
    
    /// <summary>
    /// Determines whether this instance is new.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if this instance is new; otherwise, <c>false</c>.
    /// </returns>
    public bool IsNew()
    {
      // The as cast gives null if the runtime type is not TEntityType, which would then fail
      // inside GetKey.
      return this.IsNew(this as TEntityType);
    }

    /// <summary>
    /// Loads the specified entity type from the database by its ID and deserializes it.
    /// </summary>
    /// <param name="ID">The unique ID to load.</param>
    /// <returns>The new entity, or null if no entitity exists</returns>
    public static TEntityType Load(TKeyType ID)
    {
      return EntityBase<TEntityType, TKeyType, TContextType>.Repository.Load(ID);
    }
    
    /// <summary>
    /// Calls OnSaving, saves, and calls OnSaved
    /// </summary>
    /// <returns>This instance</returns>
    public virtual TEntityType Save()
    {
      return Save(this as TEntityType);
    }
    
    /// <summary>
    /// Calls OnSaving, saves, and calls OnSaved
    /// </summary>
    /// <returns>This instance</returns>
    public TEntityType SaveRecursively()
    {
      return SaveRecursively(this as TEntityType);
    }

    /// <summary>
    /// Calls OnSaving, saves, and calls OnSaved
    /// </summary>
    /// <param name="Entity">The entity to save.</param>
    /// <returns>This instance</returns>
    public static TEntityType Save(TEntityType Entity)
    {
      Entity.OnSaving();
      
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Repository.Save(Entity);
      // The saved copy is reloaded by key so that values generated on insert, such as an identity
      // or version, are visible. The caller receives this new instance, not the one passed in.
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Load(Entity.GetKey(Entity)); // Needed to update internal tables.

      // OnSaved runs on the reloaded instance, not the one that received OnSaving.
      Entity.OnSaved();
      
      return Entity;
    }
    
    /// <summary>
    /// Calls OnSaving, saves, and calls OnSaved
    /// </summary>
    /// <param name="Entity">The entity to save.</param>
    /// <returns>This instance</returns>
    public static TEntityType SaveRecursively(TEntityType Entity)
    {
      Entity.OnSaving();
      
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Repository.SaveRecursively(Entity);
      // The saved copy is reloaded by key so that values generated on insert, such as an identity
      // or version, are visible. The caller receives this new instance, not the one passed in.
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Load(Entity.GetKey(Entity)); // Needed to update internal tables.

      Entity.OnSaved();
      
      return Entity;
    }

    /// <summary>
    /// Calls OnDeleting, deletes, and calls OnDeleted
    /// </summary>
    public TEntityType Delete()
    {
      return EntityBase<TEntityType, TKeyType, TContextType>.Delete(this as TEntityType);
    }
    
    /// <summary>
    /// Calls OnDeleting, deletes, and calls OnDeleted
    /// </summary>
    public TEntityType DeleteRecursively()
    {
      return EntityBase<TEntityType, TKeyType, TContextType>.DeleteRecursively(this as TEntityType);
    }
    
    public static TEntityType Delete(TEntityType Entity)
    {
      Entity.OnDeleting();
      
      // The repository returns a detached copy, so OnDeleted runs on a different instance from the
      // one that received OnDeleting.
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Repository.Delete(Entity);
      
      Entity.OnDeleted();
      
      return Entity;
    }
    
    public static TEntityType DeleteRecursively(TEntityType Entity)
    {
      Entity.OnDeleting();
      
      // With a recursive delete, children are queued for deletion before the parent, all in one
      // submit.
      Entity = EntityBase<TEntityType, TKeyType, TContextType>.Repository.DeleteRecursively(Entity);
      
      Entity.OnDeleted();
      
      return Entity;
    }

    /// <summary>
    /// Makes a "clean" (detached from the data context) copy of this entity.
    /// </summary>
    public TEntityType Detach()
    {
      return EntityDetacher<TEntityType>.Detach(this as TEntityType);
    }

    #endregion
  }
}
