using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// Full data access for one poco type: range queries by key, read all, write and reset.
    /// Every DAO interface extends it; ContainerSetup registers the DAOs under it.
    /// </summary>
    public interface IDataAccess<P>
        : IQueryRangeDataAccess<P>
        , IQueryDataAccess<P>
        , IReadDataAccess<P>
        , IWriteDataAccess<P>
        , IResetData
    {
    }
}
