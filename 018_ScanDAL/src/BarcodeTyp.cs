namespace ScanDAL;

/// <summary>
/// Kinds of barcode that can be read from a scanned form.
/// </summary>
public enum BarcodeTyp
{
    RezeptId,
    SGVignette,
    SVNr,
    NAR,
    HERNAR
}
