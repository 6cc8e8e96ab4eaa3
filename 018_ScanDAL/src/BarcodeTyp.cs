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
    HERNAR,

    // Other names the callers use for the same kinds.
    RezeptNr = RezeptId,
    Medikament = RezeptId,
    SG_Alt = SGVignette,
    SVNR = SVNr
}
