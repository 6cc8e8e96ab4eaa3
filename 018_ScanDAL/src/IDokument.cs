/*
 * Settable properties of one stored document, including its database info, page count and
 * rotation.
 */
using System;

namespace ScanDAL;

public interface IDokument
{
	int DokumentdatenId { get; set; }

	IDokumentDBInfo DokumentDBInfo2 { get; set; }

	string Typ { get; set; }

	bool IstDemo { get; set; }

	int Seiten { get; set; }

	DateTime Zeitpunkt { get; set; }

	int Rotation { get; set; }
}
