using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IFibuExportBelegDao</para>
	/// </summary>
	public interface IFibuExportBelegDao: IDataAccess<FibuExportBelegPoco>, 
		 IQueryRangeDataAccess<FibuExportBelegPoco>, 
		 IQueryDataAccess<FibuExportBelegPoco>, 
		 IReadDataAccess<FibuExportBelegPoco>, 
		 IWriteDataAccess<FibuExportBelegPoco>, 
		 IResetData	{

		#region FindByFKey

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyFibuExport</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExport_Beleg_HDM_FibuExport</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) FIBU-Export</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportBelegPoco}</returns>
		ICollection<FibuExportBelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyTageslieferschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExportBeleg_BDM_Beleg_Tageslieferschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) tageslieferschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportBelegPoco}</returns>
		ICollection<FibuExportBelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyGutschrift</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExportBeleg_BDM_Beleg_Gutschrift</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) gutschriften</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportBelegPoco}</returns>
		ICollection<FibuExportBelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRechnung</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_FibuExportBeleg_BDM_Beleg_Rechnung</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) rechnung</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{FibuExportBelegPoco}</returns>
		ICollection<FibuExportBelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations);
		#endregion
	}

}
