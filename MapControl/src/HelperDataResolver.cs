using System.Collections.Generic;
using System.Data;
using System.Collections;

namespace MapControl
{
	/// <summary>
	/// Resolves Data source
	/// </summary>
	class HelperDataResolver
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public HelperDataResolver()
		{
		}
		/// <summary>
		/// Resolve DataSource
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public static System.Collections.IEnumerable GetResolvedDataSource(object ds)
		{
			
			if (ds is IEnumerable)
			{
				return  ((IEnumerable)ds);
			}

			if (ds is DataTable)
			{
				return ((DataTable)ds).DefaultView;
			}

			if (ds is DataSet)
			{
				return ((DataSet) ds).Tables[0].DefaultView;
			}

			if (ds is IList)
			{
				return (IList) ds;
			}

			return null;
		}
	}
}
