// Stand-in for System.Data.OleDb.OleDbConnection (SQL Server stand-in, see ../../README.md):
// "Provider=SQLOLEDB;Data Source=..;Initial Catalog=.." opens the catalog's SQLite file.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : StandInConnection, ICloneable
    {
        public OleDbConnection() { }
        public OleDbConnection(string connectionString) : base(connectionString) { }

        public string Provider => new DbConnectionStringBuilder { ConnectionString = ConnectionString }.TryGetValue("Provider", out object p) ? p as string : "";

        public new OleDbTransaction BeginTransaction() => (OleDbTransaction)BeginStandInTransaction(IsolationLevel.ReadCommitted);
        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) => (OleDbTransaction)BeginStandInTransaction(isolationLevel);
        public new OleDbCommand CreateCommand() => new OleDbCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        internal override StandInTransaction NewTransaction(SqliteTransaction inner, IsolationLevel level) => new OleDbTransaction(this, inner, level);
        protected internal override Exception WrapError(Exception e) => OleDbException.From(e);

        public object Clone() => new OleDbConnection(ConnectionString);
    }

    public sealed class OleDbTransaction : StandInTransaction
    {
        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner, IsolationLevel level) : base(connection, inner, level) { }
        public new OleDbConnection Connection => (OleDbConnection)base.Connection;
    }
}
