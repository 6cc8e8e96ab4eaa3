using System.Data.OleDb;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// <para><see langword="interface"/> IOblezaSyncStateDao</para>
    /// </summary>
    public interface IOblezaSyncStateDao : IDataAccess<OblezaSyncStatePoco>,
         IQueryRangeDataAccess<OblezaSyncStatePoco>,
         IQueryDataAccess<OblezaSyncStatePoco>,
         IReadDataAccess<OblezaSyncStatePoco>,
         IWriteDataAccess<OblezaSyncStatePoco>,
         IResetData
    {

        /// <summary>
        /// Acquires a global lock with the given name on the passed connection and transaction.
        /// </summary>
        /// <returns></returns>
        IOblezaSyncStateDaoData.LockResult AquireGlobalLock(IDbConnection conn, OleDbTransaction trans, string lockName);

        /// <summary>
        /// Liefert eine Verbindung für den globalen Lock.
        /// </summary>
        /// <returns></returns>
        IDbConnection AquireConnectionForGlobalLock();
    }
}
