using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IEvidenzMatchDao</para>
	/// </summary>
	public interface IEvidenzMatchDao: IDataAccess<EvidenzMatchPoco>, 
		 IQueryRangeDataAccess<EvidenzMatchPoco>, 
		 IQueryDataAccess<EvidenzMatchPoco>, 
		 IReadDataAccess<EvidenzMatchPoco>, 
		 IWriteDataAccess<EvidenzMatchPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyEvidenz</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_M_EvidenzMatch_M_Evidenz</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Evidenz</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzMatchPoco}</returns>
		ICollection<EvidenzMatchPoco> FindByFKeyEvidenz(EvidenzPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyAlphascheinPosition</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_M_EvidenzMatch_M_AlphaPosition</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) evidenz-alpha</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzMatchPoco}</returns>
		ICollection<EvidenzMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyEvidenzRetoure</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_M_EvidenzMatch_M_Retoure_Evidenz_M_Evidenz.PK-&gt;Evidenz.PositionOrRetourPK</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) retoureevidenz-evidenzmatches</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzMatchPoco}</returns>
		ICollection<EvidenzMatchPoco> FindByFKeyEvidenzRetoure(EvidenzPoco foreignKey, bool includeRelations = true);
		#endregion

		/// <summary>
		/// Matches eager loaded anhand der Position einer Evidenz
		/// </summary>
		/// <param name="alphascheinPosition"></param>
		/// <returns></returns>
		IEnumerable<EvidenzMatchPoco> FindMatchesEager(AlphascheinPositionPoco alphascheinPosition);

		/// <summary>
		/// Matches eager loaded anhand der Retoure einer Evidenz
		/// </summary>
		/// <param name="evidenzPoco"></param>
		/// <returns></returns>
		IEnumerable<EvidenzMatchPoco> FindMatchesEager(EvidenzPoco evidenzPoco);
	}

}
