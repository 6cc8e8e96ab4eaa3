/*
 * Turns an integer exit code from the scan program into a title and message for display, plus
 * flags for success and unknown codes. The codes fall into bands: -1 is generic, -1024 and below
 * are argument errors, -2048 and below are scanner errors, and -3072 and below are file errors.
 * Each code's text is looked up in one fixed table.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ScanDAL.HDScan;

public class ScanExitCode
{
    public const string GENERIC_ERROR_MESSAGE = "Beim Aufruf des Scan Programms ist ein Fehler aufgetreten.";

    public const int SUCCESS = 0;

    public const int GENERIC_ERROR = -1;

    public const int INVALID_ARGUMENTS = -1024;

    public const int INVALID_ARGUMENTS_SCAN = -1025;

    public const int INVALID_ARGUMENTS_FILE = -1026;

    public const int SCAN_GENERIC_ERROR = -2048;

    public const int SCAN_NO_DEVICE_AVAILABLE = -2049;

    public const int SCAN_WIA_LIB_MISSING = -2050;

    public const int SCAN_PAPER_JAM = -2051;

    public const int SCAN_MAYBE_DRIVER = -2052;

    public const int SCAN_PAPER_EMPTY = -2053;

    public const int SCAN_CANCELLED = -2054;

    public const int SCAN_DEVICE_BUSY = -2055;

    public const int FILE_GENERIC_ERROR = -3072;

    public const int FILE_NOT_SUPPORTED_FORMAT = -3073;

    /// <summary>
    /// Fixed lookup table. SUCCESS maps to empty strings rather than being absent, so it never
    /// counts as unknown. The three argument codes share one message, and only the scanner and file
    /// codes carry a title.
    /// </summary>
    private static readonly ImmutableDictionary<int, (string title, string message)> Codes = new Dictionary<int, (string, string)>
    {
        { SUCCESS, ("", "") },
        { GENERIC_ERROR, ("", GENERIC_ERROR_MESSAGE) },
        { INVALID_ARGUMENTS, ("", "Der Aufruf des HD.Scan Programms hatte nicht die richtigen Argumente.") },
        { INVALID_ARGUMENTS_SCAN, ("", "Der Aufruf des HD.Scan Programms hatte nicht die richtigen Argumente.") },
        { INVALID_ARGUMENTS_FILE, ("", "Der Aufruf des HD.Scan Programms hatte nicht die richtigen Argumente.") },
        { SCAN_GENERIC_ERROR, ("Fehler beim Scannen", "Beim Scannen ist ein Fehler aufgetreten.") },
        { SCAN_NO_DEVICE_AVAILABLE, ("Fehler beim Scannen", "Der Scanner ist nicht verfügbar.\r\nBitte stellen Sie sicher, dass der Scanner angeschlossen und eingeschaltet ist.") },
        { SCAN_WIA_LIB_MISSING, ("Fehler beim Scannen", "Die erforderliche WIA-Bibliothek ist nicht installiert.\r\nBitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.") },
        { SCAN_PAPER_JAM, ("Fehler beim Scannen", "Der Scanner meldet einen Papierstau. Bitte beheben Sie diesen und probieren es erneut.") },
        { SCAN_MAYBE_DRIVER, ("Fehler beim Scannen", "Beim Scannen ist ein Fehler aufgetreten.\r\nDer Fehlercode weist auf ein Problem mit dem Scannertreiber oder dem Scanner hin.\r\nMöglicherweise löst ein Neustart des Computers oder eine Deinstallation und neuerliche Installation des Scannertreibers das Problem.\r\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.") },
        { SCAN_PAPER_EMPTY, ("Fehler beim Scannen", "Der Scanner meldet, dass kein Papier eingezogen wurde.") },
        { SCAN_CANCELLED, ("Fehler beim Scannen", "Der Scanner meldet, dass der Scan abgebrochen wurde.") },
        { SCAN_DEVICE_BUSY, ("Fehler beim Scannen", "Der Scanner meldet, dass gerade ein anderes Programm auf diesen zugreift.\r\nBitte schließen Sie gegebenenfalls andere Anwendungen oder warten kurz und probieren Sie es erneut.\r\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.") },
        { FILE_GENERIC_ERROR, ("Fehler beim Einlesen der Datei", "Beim Einlesen der Datei ist ein Fehler aufgetreten.\r\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.") },
        { FILE_NOT_SUPPORTED_FORMAT, ("Fehler beim Einlesen der Datei", "Die Datei konnte nicht verarbeitet werden, da es sich um einen\r\nnicht unterstützten Dateityp handelt oder die Datei beschädigt ist.") }
    }.ToImmutableDictionary();

    public int Code { get; }

    /// <summary>
    /// True only when the code is missing from the table; then Message falls back to the generic
    /// text and Title is empty.
    /// </summary>
    public bool IsUnknownCode { get; }

    public bool IsSuccess { get; }

    public string Title { get; }

    public string Message { get; }

    public ScanExitCode(int code)
    {
        Code = code;
        // Success is judged by the number alone, and 0 is in the table, so IsSuccess and
        // IsUnknownCode never both hold.
        IsSuccess = code == SUCCESS;
        // For a code not in the table, GetValueOrDefault returns the default tuple, so both parts
        // are null. For example, 5 gives (null, null), while -2051 gives the scanner title and the
        // paper jam message.
        var (text, text2) = Codes.GetValueOrDefault(code);
        Title = text;
        Message = text2;
        // Null, not empty, marks an unknown code, because known codes such as SUCCESS hold empty
        // strings.
        if (Message == null)
        {
            IsUnknownCode = true;
            Message = "Beim Aufruf des Scan Programms ist ein Fehler aufgetreten.";
            Title = "";
        }
    }

    /// <summary>
    /// Explicit cast so callers can write (ScanExitCode)exitCode; it builds the same object as the
    /// constructor.
    /// </summary>
    public static explicit operator ScanExitCode(int code)
    {
        return new ScanExitCode(code);
    }
}
