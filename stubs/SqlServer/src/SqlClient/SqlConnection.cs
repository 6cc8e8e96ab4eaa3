// Stand-in for System.Data.SqlClient.SqlConnection / SqlTransaction (SQL Server stand-in, see
// ../../README.md): "Data Source=..;Initial Catalog=.." opens the catalog's SQLite file.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : StandInConnection, ICloneable
    {
        public SqlConnection() { }
        public SqlConnection(string connectionString) : base(connectionString) { }

        public new SqlTransaction BeginTransaction() => (SqlTransaction)BeginStandInTransaction(IsolationLevel.ReadCommitted);
        public new SqlTransaction BeginTransaction(IsolationLevel iso) => (SqlTransaction)BeginStandInTransaction(iso);
        public SqlTransaction BeginTransaction(string transactionName) => BeginTransaction();
        public SqlTransaction BeginTransaction(IsolationLevel iso, string transactionName) => BeginTransaction(iso);
        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
        public string WorkstationId => Environment.MachineName;
        public static void ClearAllPools() => SqliteConnection.ClearAllPools();
        public static void ClearPool(SqlConnection connection) => SqliteConnection.ClearAllPools();

        internal override StandInTransaction NewTransaction(SqliteTransaction inner, IsolationLevel level) => new SqlTransaction(this, inner, level);
        protected internal override Exception WrapError(Exception e) => SqlException.From(e);

        public object Clone() => new SqlConnection(ConnectionString);
    }

    public sealed class SqlTransaction : StandInTransaction
    {
        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner, IsolationLevel level) : base(connection, inner, level) { }
        public new SqlConnection Connection => (SqlConnection)base.Connection;
        public void Rollback(string transactionName) => Rollback();
        public void Save(string savePointName) { }
    }
}
