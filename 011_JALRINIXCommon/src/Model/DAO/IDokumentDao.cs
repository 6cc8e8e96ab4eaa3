using System;
using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{

	/// <summary>
	/// <para><see langword="interface"/> IDokumentDao</para>
	/// </summary>
	public interface IDokumentDao: IDataAccess<DokumentPoco>, 
		 IQueryRangeDataAccess<DokumentPoco>, 
		 IQueryDataAccess<DokumentPoco>, 
		 IReadDataAccess<DokumentPoco>, 
		 IWriteDataAccess<DokumentPoco>, 
		 IResetData	{

		#region FindByFKey
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyBeleg</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>HDM_Document_BDM_Beleg</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) dokumente</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{DokumentPoco}</returns>
		ICollection<DokumentPoco> FindByFKeyBeleg(BelegPoco foreignKey, bool includeRelations);
		
		
		/// <summary>
		/// <para><see langword="method"/> FindByFKeyOblezaDokument</para>
		///	<list type="bullet">
		///		<item><term><b>Relation:</b></term><description>IX_HDM_Document_HDM_Obleza_Dokument</description></item>
		/// </list>
		/// </summary>
		///
		/// <param name="foreignKey">(Reference by) Remote dokument</param>
		/// <param name="includeRelations"></param>
		///
		/// <returns>ICollection{DokumentPoco}</returns>
		ICollection<DokumentPoco> FindByFKeyOblezaDokument(OblezaDokumentPoco foreignKey, bool includeRelations = true);

		/// <summary>
		/// Sucht alle Dokumente, die zu den in der Datenübernahme inkludierten Belegen gehören.
		/// </summary>
		/// <param name="pk">Primary Key der Datenübernahme</param>
		List<(BelegPoco belegPoco, DokumentPoco dokumentPoco)> FindDokumentsByFibuExport(FibuExportPoco pk);
		#endregion
		/// <summary>
		/// <para><see langword="method"/> FindDokumentsToDownloadFromEPharmGH</para>
		/// </summary>
		///
		/// <param name="rekoLieferanten"></param>
		///
		/// <returns>ICollection{DokumentPoco}</returns>
		ICollection<DokumentPoco> FindDokumentsToDownloadFromEPharmGH(ICollection<ArchiveNodePoco> rekoLieferanten);

        /// <summary>
        /// <para><see langword="method"/> FindDokumentsFromEPharmGH</para>
        /// </summary>
        /// <param name="rekoLieferanten"></param>
        /// <param name="docTyp"></param>
        /// <param name="docRef"></param>
        /// <param name="belegDatum"></param>
        /// <returns>ICollection{DokumentPoco}</returns>
        ICollection<DokumentPoco> FindDokumentsFromEPharmGH(ICollection<ArchiveNodePoco> rekoLieferanten, EPharmGhDocumentTyp docTyp, String docRef, DateTime belegDatum);

    }

}
