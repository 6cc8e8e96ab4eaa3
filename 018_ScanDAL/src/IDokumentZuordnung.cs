/*
 * Exposes a document list and a method to add one.
 */
using System.Collections.Generic;

namespace ScanDAL;

public interface IDokumentZuordnung
{
	IList<IDokument> Dokument2 { get; }

	void AddDokument(IDokument dk);
}
