/*
 * Declares the /convertaktionen conversion step; the program's container resolves it to
 * GHDatenConverter.
 */
namespace JALRINIX.Import
{
    public interface IDataConverter 
    {
        void Convert(string[] args);
    }
}
