namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.Linq;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.Linq.Expressions;
  using System.Reflection;
  
  #endregion
  
  internal enum OpMode {Delete, Save};
  
  /// <summary>
  /// A repository for an EntityBase type.
  /// </summary>
  /// <typeparam name="TEntityType">The type of the entity.</typeparam>
  /// <typeparam name="TKeyType">The type of the key.</typeparam>
  /// <typeparam name="TContextType">The type of the data context.</typeparam>
  [System.SerializableAttribute]
  public abstract class RepositoryBase<TEntityType, TKeyType, TContextType>
    where TEntityType : EntityBase<TEntityType, TKeyType, TContextType>
    where TContextType : DataContext
  {
    #region constructors
    
    /// <summary>
    /// Initializes a new instance of the <see cref="RepositoryBase&lt;TEntityType, TKeyType, TContextType&gt;"/> class.
    /// </summary>
    protected RepositoryBase()
    {
    }

    #endregion
    #region abstract methods
    
    /// <summary>
    /// Returns the expression to use in a .Where clause to select an entity by its key.
    /// </summary>
    /// <param name="ID">The id of the entity.</param>
    /// <returns>The expression to use in a .Where clause</returns>
    public abstract Expression<Func<TEntityType, bool>> GetIDSelector(TKeyType ID);

    #endregion
    
    #region public methods
    
    /// <summary>
    /// Returns the entity in the database with the given ID.
    /// </summary>
    /// <param name="ID">The ID of the entity to return</param>
    /// <returns>An entity with the specified ID or null</returns>
    public TEntityType Load(TKeyType ID)
    {
      // The context comes from the static DataContext property, which builds a new context on each
      // get. The loaded entity stays tied to that context, which is never disposed here.
      TContextType context = EntityBase<TEntityType, TKeyType, TContextType>.DataContext;
      
      return this.Load(ID, context);
    }
    
    /// <summary>
    /// Returns the entity in the database with the given ID.
    /// </summary>
    /// <param name="ID">The ID of the entity to return</param>
    /// <param name="context">The data context to query.</param>
    /// <returns>An entity with the specified ID or null</returns>
    protected TEntityType Load(TKeyType ID, TContextType context)
    {
      // FirstOrDefault returns null when no row matches, so Load returns null for an unknown ID.
      return this.GetEntityTable(context).Where(this.GetIDSelector(ID)).FirstOrDefault();
    }
    
    /// <summary>
    /// Saves a subject area entity to the database and returns the inserted/updated object.
    /// </summary>
    /// <param name="ToSave">The item to save</param>
    /// <returns>The entity which was serialized, updated from the database</returns>
    public virtual TEntityType Save(TEntityType ToSave)
    {
      // Save this instance through the data context.
      return this.ExecuteDatabaseOperation(ToSave, OpMode.Save, false);
    }
    
    /// <summary>
    /// Saves an entity and all of its associations.
    /// </summary>
    /// <param name="ToSave">The item to save</param>
    /// <returns>The entity which was serialized, updated from the database</returns>
    public virtual TEntityType SaveRecursively(TEntityType ToSave)
    {
      // Save this instance through the data context.
      return this.ExecuteDatabaseOperation(ToSave, OpMode.Save, true);
    }
    
    /// <summary>
    /// Deletes a subject area entity from the database.
    /// </summary>
    /// <param name="ToDelete">The item to delete</param>
    /// <returns>The entity which was deleted</returns>
    public virtual TEntityType Delete(TEntityType ToDelete)
    {
      return this.ExecuteDatabaseOperation(ToDelete, OpMode.Delete, false);
    }
    
    /// <summary>
    /// Deletes a subject area entity from the database along with all of its associations.
    /// </summary>
    /// <param name="ToDelete">The item to delete</param>
    /// <returns>The entity which was deleted</returns>
    public virtual TEntityType DeleteRecursively(TEntityType ToDelete)
    {
      return this.ExecuteDatabaseOperation(ToDelete, OpMode.Delete, true);
    }
    
    /// <summary>
    /// Deletes a subject area entity from the database.
    /// </summary>
    /// <param name="ID">The item to delete</param>
    /// <returns>The entity which was deleted</returns>
    public TEntityType Delete(TKeyType ID)
    {
      // If the ID does not exist, Load returns null; nothing is deleted and null is returned.
      TEntityType entity = this.Load(ID);
      return entity == null ? null : this.Delete(entity);
    }
    
    /// <summary>
    /// Deletes a subject area entity from the database along with all of its associations.
    /// </summary>
    /// <param name="ID">The item to delete</param>
    /// <returns>The entity which was deleted</returns>
    public TEntityType DeleteRecursively(TKeyType ID)
    {
      // If the ID does not exist, Load returns null; nothing is deleted and null is returned.
      TEntityType entity = this.Load(ID);
      return entity == null ? null : this.DeleteRecursively(entity);
    }

    #endregion
    
    #region internal methods

    private TEntityType ExecuteDatabaseOperation(TEntityType theEntity, OpMode OperationMode, bool Recursively)
    {
      // Each operation gets its own fresh context, which is disposed after SubmitChanges. The
      // returned entity is therefore not tracked by any live context.
      using (TContextType context = EntityBase<TEntityType, TKeyType, TContextType>.DataContext)
      {
        // The entity is round-tripped through DataContractSerializer so it carries no attachment
        // to an earlier context. The caller's instance is not the one that gets saved.
        theEntity = EntityDetacher<TEntityType>.Detach(theEntity); // Just to be safe
        
        Table<TEntityType> entityTable = context.GetTable<TEntityType>();
        // A delete needs the entity attached as modified before DeleteOnSubmit will accept it. For
        // saves, IterateEntity decides between insert and attach.
        if (OperationMode == OpMode.Delete)
          entityTable.Attach(theEntity, true);

        // Children are queued before the parent within the same context. SubmitChanges then runs
        // all queued changes together.
        this.IterateEntity(theEntity, context, entityTable, OperationMode, Recursively);

        context.SubmitChanges();

        // This is the detached copy, not the caller's instance. Values generated on insert may not
        // be reflected in it, which is why EntityBase.Save reloads by key.
        return theEntity; // Just to be safe
      }
    }
    
    /// <summary>
    /// Goes through any association and attaches/deletes the item and all of its lazy-loaded associations.
    /// </summary>
    /// <param name="Set">The subject area item</param>
    /// <param name="context">The datacontext</param>
    /// <param name="OperationMode">The operation</param>
    internal void IterateEntitySet(object Set, TContextType context, OpMode OperationMode, bool Recursively)
    {
      Table<TEntityType> entityTable = this.GetEntityTable(context);
      // The cast throws if the association value is not an EntitySet of this entity type. A null
      // set throws as well.
      foreach (TEntityType entity in (EntitySet<TEntityType>) Set)
        this.IterateEntity(entity, context, entityTable, OperationMode, Recursively);
    }

    private void IterateEntity(TEntityType theEntity, TContextType context, Table<TEntityType> EntityTable, OpMode OperationMode, bool Recursively)
    {
      // Go through any lazy-loaded associations in the poco...
      if (Recursively)
      {
        // Only one-to-many associations keyed on this entity's primary key, that is child
        // collections, are followed. Parent references are never traversed.
        foreach ( MetaAssociation meta in context.Mapping.GetMetaType(typeof(TEntityType)).Associations)
        {
          if (meta.IsMany && meta.ThisKeyIsPrimaryKey)
          {
            PropertyInfo property = theEntity.GetType().GetProperty(meta.ThisMember.Name);
            // The comparison is on the generic type name only, so any generic type named
            // EntitySet`1 passes this check.
            if (property.PropertyType.Name == "EntitySet`1")
            {
              try
              {
                // The class hierarchy is assumed to be
                // EntityBase<TEntityType, TKeyType, TContextType> -> SomeOtherType.

                Type type = meta.OtherType.Type;

                // The child type must derive from EntityBase somewhere up its chain. Otherwise
                // BaseType eventually becomes null and this loop throws a NullReferenceException.
                while (! type.FullName.Contains(".EntityBase`"))
                  type = type.BaseType;

                Type[] genericArguments = type.GetGenericArguments();

                // get generic class type
                Type entityType = genericArguments[0];
                // The three generic arguments of EntityBase give the child's entity, key and
                // context types, in that order.
                Type keyType = genericArguments[1];
                Type contextType = genericArguments[2];

                // instantiate
                object repository = Activator.CreateInstance(Type.GetType("CalleVik.EntityBase.EntityRepository`3").MakeGenericType(entityType, keyType, contextType));

                // The child's set is handled by a repository closed over the child's types but
                // sharing this context, so a single SubmitChanges covers everything. Reflection is
                // needed because those types are only known at runtime.
                repository.GetType().GetMethod("IterateEntitySet", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repository, new object[] { property.GetValue(theEntity, null), context, OperationMode, Recursively });
              }
              catch (TargetInvocationException ex)
              {
                // Rethrowing the inner exception surfaces the real failure instead of the
                // reflection wrapper. The original stack trace is lost in the process.
                throw ex.InnerException;
              }
            }
          }
        }
      }
      
      // ...then go through the item itself
      
      switch (OperationMode)
      {
        case OpMode.Save:
          // IsNew decides between insert and update. An existing row is attached as modified, so
          // all of its columns are written.
          if (theEntity.IsNew())
            EntityTable.InsertOnSubmit(theEntity);
          else
            EntityTable.Attach(theEntity, true);
          break;
        case OpMode.Delete:
          // Any exception from DeleteOnSubmit is passed on, so an entity that cannot be queued
          // for deletion fails the operation instead of being reported as deleted.
          EntityTable.DeleteOnSubmit(theEntity);
          break;
      }
    }
    
    /// <summary>
    /// Checks the entity constraints and updates them if they are wrong.
    /// </summary>
    /// <returns>True if the entity constraints checked out.</returns>
    private bool CheckEntityConstraints()
    {
      // Avoid an infinite loop.
      string cacheKey = "CalleVik.EntityBase.RepositoryBase<" + typeof(TEntityType).FullName + ", " + typeof(TKeyType).FullName + ", " + typeof(TContextType).FullName + ">.CheckEntityConstraints";
      // The per-request flag defaults to false. This method never sets it, so outside this return
      // path the check runs on every call.
      bool checked_it_out = Utils.ContextItem.GetItem(cacheKey, () => false);
      if (checked_it_out) return true;
      
      // This checks the database constraints to the POCO constraints.
      TContextType context = EntityBase<TEntityType, TKeyType, TContextType>.DataContext;
      // The result of this call is discarded.
      RepositoryBase<TEntityType, TKeyType, TContextType>.HasVersionProperty(context);
      
      // Each table has an identity column, and we must only have one.
      if (context.Mapping.GetTable(typeof(TEntityType)).RowType.IdentityMembers.Count != 1)
        throw new NotImplementedException("\"" + typeof(TEntityType).Name + "\" entity type does not have a unique ID property");
      
      // By this point, we're satisfied.
      return true;
    }

    #endregion
    
    #region helper methods
    
    private static bool HasVersionProperty(TContextType context)
    {
      // True when the mapping declares a version column, such as a row-version member, for this
      // entity type.
      return !(context.Mapping.GetTable(typeof(TEntityType)).RowType.VersionMember == null);
    }

    private bool HasValidVersionProperty(TEntityType Entity, TContextType context)
    {
      //Return true if the entity type doesn't have a version column.
      if (!RepositoryBase<TEntityType, TKeyType, TContextType>.HasVersionProperty(context))
        return true;
      
      // Return true if the entity is new.
      if (Entity.IsNew())
        return true;
      
      // Return true if the version coulmn is not null.
      if (Entity.GetType().GetProperty(this.GetEntityVersionFieldName(context)).GetValue(Entity, null) != null)
        return true;
      
      // An existing entity with a null version reached this point, so an update based on that
      // version could not be checked against the database.
      throw new ApplicationException(Entity.GetType().Name + " has a non-zero identity property, but a null version. Check your databound controls to make sure the version attribute is retained.");
    }
    
    private Table<TEntityType> GetEntityTable(TContextType context)
    {
      return (Table<TEntityType>) context.GetTable(typeof(TEntityType));
    }
    
    private string GetEntityVersionFieldName(TContextType context)
    {
      return context.Mapping.GetTable(typeof(TEntityType)).RowType.VersionMember.Name;
    }

    #endregion
    
    // **************************************
    // Helper class
    // **************************************
    #region helper classes
    
    /// <summary>
    /// A repository with no guts.
    /// </summary>
    /// <typeparam name="TEntityType">The type of the entity held by the repo.</typeparam>
    /// <remarks>The selection by ID is delegated to the GetIDSelector method of the entity type.</remarks>
    public class EntityRepository : RepositoryBase<TEntityType, TKeyType, TContextType>
    {
      /// <see>CalleVik.EntityBase.RepositoryBase</see>
      public override Expression<Func<TEntityType, bool>> GetIDSelector(TKeyType ID)
      {
        // One instance is created lazily and reused, because GetIDSelector is an instance method
        // on the entity.
        if (this._sampleInstance == null)
          this._sampleInstance = Activator.CreateInstance<TEntityType>();
        
        return this._sampleInstance.GetIDSelector(ID);
      }
      
      /// <summary>
      /// The active instance of the entity type, used to call the generated GetIDSelector method.
      /// </summary>
      private TEntityType _sampleInstance = null;
    }
    
    #endregion
  }
}
