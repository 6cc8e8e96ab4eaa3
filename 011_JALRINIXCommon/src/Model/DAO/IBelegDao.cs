using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IBelegDao</para>
	/// </summary>
	public interface IBelegDao: IDataAccess<BelegPoco>, 
		 IQueryRangeDataAccess<BelegPoco>, 
		 IQueryDataAccess<BelegPoco>, 
		 IReadDataAccess<BelegPoco>, 
		 IWriteDataAccess<BelegPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyAlphaschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Beleg_Alphaschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) alphaschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyAgenda</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Beleg_Agenda</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) agenda</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyAgenda(AgendaPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyGutschrift</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Beleg_Gutschrift</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Gut-/Lastsschriften</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRechnung</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Beleg_Rechnung</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) rechnung</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyTageslieferschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Beleg_Tageslieferschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) tageslieferschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRueckruf</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_BDM_Rueckruf</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) rückrufe-beleg</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyRueckruf(RueckrufPoco foreignKey, bool includeRelations = true);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyEvidenz</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Beleg_M_Evidenz</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) evidenz</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyEvidenz(EvidenzPoco foreignKey, bool includeRelations = true);

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyFibuExport</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Beleg_HDM_FibuExport</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) datenübernahmen</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations = true);

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyArchiveNode</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Beleg_HDM_Archive_Node</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) reko belege</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{BelegPoco}</returns>
		ICollection<BelegPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations);
		#endregion

		/// <summary>
		/// Findet Belege mit der angegebenen Bezeichnung und Datum innerhalb des Knotens.
		/// </summary>
		ICollection<BelegPoco> FindByBezeichnungPeriodNode(string bezeichnung, DateTime von, DateTime bis, ArchiveNodePoco node);


		/// <summary>
		/// Liest alle Belege mit Eager-Loading.
		/// </summary>
		ICollection<BelegPoco> ReadAllEager();
	}

}
