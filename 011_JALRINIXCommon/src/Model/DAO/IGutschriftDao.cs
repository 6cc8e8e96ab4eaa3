using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IGutschriftDao</para>
	/// </summary>
	public interface IGutschriftDao: IDataAccess<GutschriftPoco>, 
		 IQueryRangeDataAccess<GutschriftPoco>, 
		 IQueryDataAccess<GutschriftPoco>, 
		 IReadDataAccess<GutschriftPoco>, 
		 IWriteDataAccess<GutschriftPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyVertriebsweg</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Gutbela_BDM_Vertriebsweg</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Vertriebsweg</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{GutschriftPoco}</returns>
		ICollection<GutschriftPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyKopf</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Gutschrift_BDM_Rechnung_Gutbela</description></item>
		///	</list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Zu rechnung</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{GutschriftPoco}</returns>
		ICollection<GutschriftPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations);


		/// <summary>
		/// <para><see langword="method"/> FindByFKeyGutschriftFreigabeAufgehoben</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Gutbela_HDM_User_Aufgehoben</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Aufhebung der Freigabe einer Gutschrift</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{GutschriftPoco}</returns>
		ICollection<GutschriftPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyStornoVonGutschrift</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_BDM_Gut_Storno_HDM_Gutbela</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Storno für Gutschrift</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{GutschriftPoco}</returns>
		ICollection<GutschriftPoco> FindByFKeyStornoVonGutschrift(GutschriftPoco foreignKey, bool includeRelations);

		/// <summary>
		/// <para><see langword="method"/> FindByFKeyRekoLieferant</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>FK_HDM_Gutbela_HDM_Archive_Node</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) reko-lieferant</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{GutschriftPoco}</returns>
		ICollection<GutschriftPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations);
		#endregion

		/// <summary>
		/// Search for GUTBELA by 'Reko-Lieferant' with eager loaded Dokument.
		/// </summary>
		/// <param name="rekoLieferant"></param>
		/// <param name="freigegeben">Status der Freigabe</param>
		/// <param name="typen"></param>
		/// <param name="von">Freigabe am von</param>
		/// <param name="bis">Freigabe am bis</param>
		/// <returns>ICollection of GutschriftPoco</returns>
		ICollection<GutschriftPoco> FindEager(ArchiveNodePoco rekoLieferant, bool? freigegeben, GutschriftTyp[] typen = null, DateTime? von = null, DateTime? bis = null);


		/// <summary>
		/// Search for GUTBELA by alpha with eager loaded Belegdaten.
		/// </summary>
		GutschriftPoco FindEager(AlphascheinPoco alphaschein);


		/// <summary>
		/// Findet alle Gutschriften nach Belegnummer.
		/// </summary>
		ICollection<GutschriftPoco> FindByBelegnummer(string belegnummer, GutschriftTyp[] typen, ArchiveNodePoco rekoLieferant = null, DateTime? von=null, DateTime? bis=null );


		/// <summary>
		/// Findet alle Gutschriften nach Belegnummer, mit Eager Loading.
		/// </summary>
		List<GutschriftPoco> FindByBelegnummerEager(string belegnummer, GutschriftTyp typ);

		/// <summary>
		/// Finds GutschriftPoco by given primary keys eager loading related data.
		/// </summary>
		ICollection<GutschriftPoco> FindEager(ICollection<GutschriftPoco> primaryKeys);


		/// <summary>
		/// Gets Keys of Gutschriften which have a member (as PK) in given primaryKeys or which
		/// have a member (as PK) in their 'StornoVonGutschriften'.
		/// </summary>
		ICollection<GutschriftPoco> FindKeysSammelfreigabe(ICollection<GutschriftPoco> primaryKeys, bool includeStorno = true);




		/// <summary>
		/// Findet die aktuell für die Sammelabrechnung gespeicherte Gutschrift zur Belegnummer.
		/// </summary>
		GutschriftPoco FindOneInErwarteterSammelrechnung(string belegnummer);


		/// <summary>
		/// Setzt Freigabedatum und freigebenden Benutzer der übergebenen Gutschriften.
		/// </summary>
		///
		/// <param name="gutschriften"></param>
		/// <param name="freigabeDatum"></param>
		/// <param name="freigegebenDurch"></param>
		void UpdateFreigabe(IEnumerable<GutschriftPoco> gutschriften, DateTime? freigabeDatum, UserPoco freigegebenDurch);

		/// <summary>
		/// Aktualisiert die Abgleichsfelder der Gutschrift.
		/// </summary>
		void UpdateRgPosMatchFields(GutschriftPoco gutschrift);


		/// <summary>
		/// Zählt alle Gutschriften nach Reko-Lieferant
		/// </summary>
		/// <param name="rekoLieferant"></param>
		/// <param name="typen"></param>
		/// <param name="freigegeben"></param>
		/// <param name="von">Freigabe am von</param>
		/// <param name="bis">Freigabe am bis</param>
		/// <returns></returns>
		ICollection<(ArchiveNodePoco, GutschriftTyp, int)> Count(ArchiveNodePoco rekoLieferant, GutschriftTyp[] typen, bool? freigegeben, DateTime? von = null, DateTime? bis = null);
	}

}
