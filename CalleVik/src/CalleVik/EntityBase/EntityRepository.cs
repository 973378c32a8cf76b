namespace CalleVik.EntityBase
{
  #region using directives

  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.Linq.Expressions;

  #endregion

  /// <summary>
  /// A repository for an EntityBase type.
  /// </summary>
  /// <typeparam name="TEntityType">The type of the entity.</typeparam>
  /// <typeparam name="TKeyType">The type of the key.</typeparam>
  /// <typeparam name="TContextType">The type of the data context.</typeparam>
  public class EntityRepository<TEntityType, TKeyType, TContextType> : RepositoryBase<TEntityType, TKeyType, TContextType>
    where TEntityType : EntityBase<TEntityType, TKeyType, TContextType> where TContextType : DataContext
  {
    /// <see>CalleVik.EntityBase.RepositoryBase</see>
    public override System.Linq.Expressions.Expression<Func<TEntityType, bool>> GetIDSelector(TKeyType ID)
    {
      // Since this isn't supposed to be implemented here (it is supposed to be implemented in the generated classes
      // in the database code-behind file, but we want this file to work on its own), we throw a not implemented exception.
      throw new NotImplementedException();
    }
  }
}
