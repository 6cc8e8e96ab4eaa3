/*
 * Settable database version, year and name, plus a Refresh operation.
 */
namespace ScanDAL;

public interface IDokumentDBInfo
{
    int DBVersion { get; set; }

    int Jahr { get; set; }

    string Name { get; set; }

    void Refresh();
}
