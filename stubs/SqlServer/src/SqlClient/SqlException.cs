// Stand-in for System.Data.SqlClient.SqlException / SqlError(Collection) (SQL Server stand-in, see
// ../../README.md): carries SQLite's (or the stand-in's) message. Number: the stand-in's own
// (e.g. 2812 unknown procedure, 50000 RAISERROR), 1205 with the deadlock text for SQLite's lock
// conflicts (SQLITE_BUSY / LOCKED), 4060 when a catalog file can't be opened, else 50000 + SQLite's
// code. ErrorCode is SqlException's HRESULT 0x80131904.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace System.Data.SqlClient
{
    [Serializable]
    public sealed class SqlException : DbException
    {
        public SqlErrorCollection Errors { get; }

        SqlException(string message, Exception inner, SqlError error) : base(message, StandInSqlError.Serializable(inner))
        {
            Errors = new SqlErrorCollection(new List<SqlError> { error });
            HResult = unchecked((int)0x80131904);
        }

        // SqlException crosses remoting boundaries (e.g. a proxy's call message) like the real one
        SqlException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Errors = (SqlErrorCollection)info.GetValue(nameof(Errors), typeof(SqlErrorCollection));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Errors), Errors);
        }

        public int Number => Errors[0].Number;
        public byte Class => Errors[0].Class;
        public byte State => Errors[0].State;
        public int LineNumber => Errors[0].LineNumber;
        public string Procedure => Errors[0].Procedure;
        public string Server => Errors[0].Server;
        public override int ErrorCode => HResult;

        internal static SqlException From(Exception e)
        {
            string message = e.Message;
            int number = 50000;
            if (e is StandInSqlError se) number = se.Number;
            else if (e is SqliteException sq)
            {
                if (sq.SqliteErrorCode == 5 || sq.SqliteErrorCode == 6)
                {
                    number = 1205;
                    message = "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction. (" + e.Message + ")";
                }
                else if (sq.SqliteErrorCode == 14) number = 4060;
                else number = 50000 + sq.SqliteErrorCode;
            }
            else if (e is System.IO.IOException || e is UnauthorizedAccessException) number = 4060;
            return new SqlException(message, e, new SqlError(number, 0, 16, "localhost", message, "", 0));
        }
    }

    [Serializable]
    public sealed class SqlError
    {
        internal SqlError(int number, byte state, byte errorClass, string server, string message, string procedure, int lineNumber)
        {
            Number = number; State = state; Class = errorClass; Server = server; Message = message; Procedure = procedure; LineNumber = lineNumber;
        }
        public int Number { get; }
        public byte State { get; }
        public byte Class { get; }
        public string Server { get; }
        public string Message { get; }
        public string Procedure { get; }
        public int LineNumber { get; }
        public string Source => "Core .Net SqlClient Data Provider";
        public override string ToString() => Message;
    }

    [Serializable]
    public sealed class SqlErrorCollection : ICollection
    {
        readonly List<SqlError> _errors;
        internal SqlErrorCollection(List<SqlError> errors) { _errors = errors; }
        public SqlError this[int index] => _errors[index];
        public int Count => _errors.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public void CopyTo(Array array, int index) => ((ICollection)_errors).CopyTo(array, index);
        public void CopyTo(SqlError[] array, int index) => _errors.CopyTo(array, index);
        public IEnumerator GetEnumerator() => _errors.GetEnumerator();
    }
}
