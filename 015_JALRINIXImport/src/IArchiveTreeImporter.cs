/*
 * Declares the /importadddirektlieferanten command; the program's container resolves it to
 * ExcelImporter.
 */
namespace JALRINIX.Import
{
    public interface IArchiveTreeImporter
    {
        void ImportAddDirektlieferanten(string[] args);

    }
}
