/*
 * Declares the /exportfavalt actions fav, alt and both; the container resolves them to
 * ExcelImporter.
 */
namespace JALRINIX.Import
{
    public interface IFavAltExporter
    {
        void ExportAlternativen(string[] args);
        void ExportFavoriten(string[] args);
        void ExportFavAlt();

        
    }
}
