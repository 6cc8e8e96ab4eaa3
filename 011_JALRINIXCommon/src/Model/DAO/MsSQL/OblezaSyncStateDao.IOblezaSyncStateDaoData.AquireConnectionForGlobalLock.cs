/*
 * Gets a connection to the command factory's data source through the connection manager's
 * GetUnmanagedConnection, for passing to AquireGlobalLock.
 */
using System.Data;
using System.Data.OleDb;
using QUAVABEX.Disposable;
using Obleza.DB;
using IDbConnection = Obleza.DB.IDbConnection;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class OblezaSyncStateDao
    {
        public IDbConnection AquireConnectionForGlobalLock()
        {
            return _connmgr.GetUnmanagedConnection(_cmdFactory.GetDataSource());
        }
    }
}
