/*
 * Runs the stored procedure spQUAVABEXLock with a lock name on the caller's connection and
 * transaction, then returns its integer output parameter as a LockResult.
 */
using System.Data;
using System.Data.OleDb;
using QUAVABEX.Disposable;
using Obleza.DB;
using JALRINIX.Common.Model.DAO;
using IDbConnection = Obleza.DB.IDbConnection;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class OblezaSyncStateDao
    {
        public IOblezaSyncStateDaoData.LockResult AquireGlobalLock(IDbConnection conn, OleDbTransaction trans, string lockName)
        {
            using (var cmd = new OleDbCommand("spQUAVABEXLock"))
            {
                // The cast only succeeds when conn is an ISharedIDisposable wrapping an
                // OleDbConnection; any other connection throws InvalidCastException here.
                cmd.Connection = ((ISharedIDisposable<OleDbConnection>)conn).RawObject;
                cmd.Transaction = trans;
                cmd.CommandTimeout = 62;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("?", OleDbType.VarWChar, 255).Value = lockName;
                var retParam = cmd.Parameters.Add("@ret", OleDbType.Integer);
                retParam.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // Unboxing the output value into the enum throws if the procedure leaves it as
                // DBNull.
                return (IOblezaSyncStateDaoData.LockResult)retParam.Value;
            }
        }
    }
}
