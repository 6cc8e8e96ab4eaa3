using System.Collections.Generic;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
	/// <summary>
	/// <para><see langword="interface"/> IOblezaDokumentDao</para>
	/// </summary>
	public interface IOblezaDokumentDao: IDataAccess<OblezaDokumentPoco>, 
		 IQueryRangeDataAccess<OblezaDokumentPoco>, 
		 IQueryDataAccess<OblezaDokumentPoco>, 
		 IReadDataAccess<OblezaDokumentPoco>, 
		 IWriteDataAccess<OblezaDokumentPoco>, 
		 IResetData	{

		/// <summary>
		/// ePharmGH Dokumente im Zustand "neu" auslesen.
		/// </summary>
		/// <param name="includeRelations">default true</param>
		/// <returns></returns>
		ICollection<OblezaDokumentPoco> ReadAllPending(bool includeRelations = true);

		/// <summary>
		/// Eindeutig bestimmt erstes Dokument durch die Kombination der Schlüssel
		/// ArchiveDocumentId, ArchiveDocumentType, ArchiveId.
		/// </summary>
		/// <param name="ArchiveDocumentId">Schlüssel</param>
		/// <param name="ArchiveDocumentType">Schlüssel</param>
		/// <param name="ArchiveId">Schlüssel</param>
		/// <returns></returns>
		OblezaDokumentPoco FindOneByKeys(string ArchiveDocumentId, string ArchiveDocumentType, string ArchiveId);
	}

}
