/*
 * Declares the /importdatendienst command, taking one path; the container resolves it to
 * ExcelImporter.
 */
namespace JALRINIX.Import
{
    public interface IDatendienstImporter
    {
        void ImportDatendienst(string datendienstPfad);
    }
}
