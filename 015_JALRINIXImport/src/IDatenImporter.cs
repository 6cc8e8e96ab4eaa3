/*
 * Declares main import with option flags plus export; the container maps both to ExcelImporter.
 */
namespace JALRINIX.Import
{
    public interface IDataImporter
    {
        void Import(bool deleteData, bool performMatching, bool splittWeNaturalrabattPos, bool checkChannel, string[] args);
        void Export(string[] args);
    }
}
