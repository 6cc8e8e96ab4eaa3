using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IFibuParameterDao</para>
	/// </summary>
	public interface IFibuParameterDao: IDataAccess<FibuParameterPoco>, 
		 IQueryRangeDataAccess<FibuParameterPoco>, 
		 IQueryDataAccess<FibuParameterPoco>, 
		 IReadDataAccess<FibuParameterPoco>, 
		 IWriteDataAccess<FibuParameterPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyVertriebsweg</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuParameter_BDM_Vertriebsweg</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) vertriebswege</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuParameterPoco}</returns>
		ICollection<FibuParameterPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations = true);
		
		#endregion
	}

}
