/*
 * Declares the alternative-list import command; the program's container maps it to ExcelImporter.
 */
namespace JALRINIX.Import
{
    public interface IAlternativenImporter
    {
        void ImportAlternativen(string[] args);
    }
}
