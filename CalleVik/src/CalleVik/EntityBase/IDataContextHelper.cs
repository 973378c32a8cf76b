/*
 * Contract through which DataContextHelper gets connection strings and lets each helper register
 * itself.
 */
namespace CalleVik.EntityBase
{
  #region using directives

  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.Web;

  #endregion

  public interface IDataContextHelper
  {
    string GetConnectionString<T>() where T : DataContext;
    
    void RegisterHelpers();
  }
}
