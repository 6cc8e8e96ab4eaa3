using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IEvidenzDao</para>
	/// </summary>
	public interface IEvidenzDao: IDataAccess<EvidenzPoco>, 
		 IQueryRangeDataAccess<EvidenzPoco>, 
		 IQueryDataAccess<EvidenzPoco>, 
		 IReadDataAccess<EvidenzPoco>, 
		 IWriteDataAccess<EvidenzPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyAngelegtVon</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_ALLEinstellungen_Angelegt_Von</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Angelegt von</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyErledigtVon</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_ALLEinstellungen_Erledigt_Von</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Erledigt von</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyErledigtDurch</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Alpha_Position_Ersatzartikel</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Position, die Evidenz erledigt hat</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyErledigtDurch(AlphascheinPositionPoco foreignKey, bool includeRelations);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyErledigtDurchEvidenz</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_M_Evidenz_Erledigt_Durch_Evidenz</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Retoure, die Evidenz erledigt hat</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyErledigtDurchEvidenz(EvidenzPoco foreignKey, bool includeRelations);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuPosition</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Alpha_Position</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu Alphaschein-Position</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuPosition(AlphascheinPositionPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuUeberlieferung</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Alpha_Position_Alphaschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu Alphaschein-Position - Überlieferung</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuUeberlieferung(AlphascheinPositionPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuAlphaschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Alphaschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu alphaschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuAlphaschein(AlphascheinPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuTageslieferschein</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Lieferschein</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu tages-Lieferschein</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuGutschrift</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_HDM_Gutbela</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu gutschrift</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuGutschrift(GutschriftPoco foreignKey, bool includeRelations);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuRetoure</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_M_Retoure</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu retoure</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuRetoure(RetourePoco foreignKey, bool includeRelations);

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyZuEvidenz</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Evidenz_M_Evidenz_Evidenz.PositionOrRetourPK-&gt;M_Evidenz.PK</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu retoure-Evidenz</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyZuEvidenz(EvidenzPoco foreignKey, bool includeRelations = true);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyVertriebsweg</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Evidenz_BDM_Vertriebsweg</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Vertriebsweg</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRekoLieferant</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Evidenz_HDM_Archive_Node</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) reko-lieferant</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{EvidenzPoco}</returns>
		ICollection<EvidenzPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);
		#endregion

		/// <summary>
		/// Evidenzen nach Reko-Lieferant suchen mit Eager-Loading des zugehörigen Dokuments
		/// </summary>
		/// <param name="rekoLieferant"></param>
		/// <param name="freigegeben">Status der Freigabe</param>
		/// <param name="von">Freigabe am von</param>
		/// <param name="bis">Freigabe am bis</param>
		/// <returns></returns>
		ICollection<EvidenzPoco> FindEager(ArchiveNodePoco rekoLieferant, bool? freigegeben, DateTime? von = null, DateTime? bis = null);


		/// <summary>
		/// Findet die verknüpfte Evidenz mit ihren Belegen
		/// </summary>
		EvidenzPoco FindByPkEager(EvidenzPoco position);

		/// <summary>
		/// Gegeben eine Auswahl an verschiedenen Belegen, finde die darin beinhalteten
		/// evidenzen. Eager-loading wird hier verwendet.
		/// </summary>
		IEnumerable<EvidenzPoco> FindEager(
			IEnumerable<AlphascheinPoco> alphascheine,
			IEnumerable<TageslieferscheinPoco> tageslieferscheine,
			IEnumerable<GutschriftPoco> gutschriften,
			IEnumerable<RechnungPoco> rechnungen);

		/// <summary>
		/// Zählt alle Evidenzen nach Reko-Lieferant
		/// </summary>
		/// <param name="rekoLieferant"></param>
		/// <param name="freigegeben">Status der Freigabe</param>
		/// <param name="von">Freigabe am von</param>
		/// <param name="bis">Freigabe am bis</param>
		/// <returns></returns>
		ICollection<(ArchiveNodePoco, int)> Count(ArchiveNodePoco rekoLieferant, bool? freigegeben, DateTime? von = null, DateTime? bis = null);
	}


}
