// Stand-in for System.Data.OleDb.OleDbException / OleDbError(Collection) (SQL Server stand-in, see
// ../../README.md): carries SQLite's message; SQLState 08001 when a catalog file can't be opened,
// 40001 for a lock conflict (SQLITE_BUSY / LOCKED), 42000 otherwise.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace System.Data.OleDb
{
    [Serializable]
    public sealed class OleDbException : DbException
    {
        public OleDbErrorCollection Errors { get; }

        OleDbException(string message, Exception inner, OleDbError error) : base(message, StandInSqlError.Serializable(inner))
        {
            Errors = new OleDbErrorCollection(new List<OleDbError> { error });
            HResult = unchecked((int)0x80040E14);
        }

        // OleDbException crosses remoting boundaries (e.g. a proxy's call message) like the real one
        OleDbException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Errors = (OleDbErrorCollection)info.GetValue(nameof(Errors), typeof(OleDbErrorCollection));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Errors), Errors);
        }

        public override int ErrorCode => HResult;

        internal static OleDbException From(Exception e)
        {
            string state = "42000";
            int native = e is StandInSqlError se ? se.Number : 0;
            if (e is SqliteException sq)
            {
                native = sq.SqliteErrorCode;
                state = sq.SqliteErrorCode == 5 || sq.SqliteErrorCode == 6 ? "40001"
                      : sq.SqliteErrorCode == 14 ? "08001" : "42000";
            }
            else if (e is System.IO.IOException || e is UnauthorizedAccessException) state = "08001";
            return new OleDbException(e.Message, e, new OleDbError(e.Message, native, "Microsoft OLE DB Provider for SQL Server", state));
        }
    }

    [Serializable]
    public sealed class OleDbError
    {
        internal OleDbError(string message, int nativeError, string source, string sqlState)
        {
            Message = message; NativeError = nativeError; Source = source; SQLState = sqlState;
        }
        public string Message { get; }
        public int NativeError { get; }
        public string Source { get; }
        public string SQLState { get; }
        public override string ToString() => Message;
    }

    [Serializable]
    public sealed class OleDbErrorCollection : ICollection
    {
        readonly List<OleDbError> _errors;
        internal OleDbErrorCollection(List<OleDbError> errors) { _errors = errors; }
        public OleDbError this[int index] => _errors[index];
        public int Count => _errors.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public void CopyTo(Array array, int index) => ((ICollection)_errors).CopyTo(array, index);
        public void CopyTo(OleDbError[] array, int index) => _errors.CopyTo(array, index);
        public IEnumerator GetEnumerator() => _errors.GetEnumerator();
    }
}
