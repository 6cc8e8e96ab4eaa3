// Stand-in for MS SQL Server (see ../README.md): the ADO.NET classes that the System.Data.OleDb and
// System.Data.SqlClient stand-in types derive from. A connection opens a Session (one SQLite file
// per catalog), commands run through it, readers hand back the CLR types of the declared T-SQL
// column types, and SQLite's errors come back as the façade's own exception type.
// What SQLite can't hold and nothing later relies on is accepted without effect: GRANT / DENY /
// REVOKE, logins, users, roles, FOREIGN KEY and CHECK constraints, ALTER DATABASE options, DBCC
// (see Engine/TSqlDdl.cs and ../README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;
using SqlServerStandIn.Engine;

namespace SqlServerStandIn
{
    public abstract class StandInConnection : DbConnection
    {
        string _connectionString = "";
        string _catalog;
        internal Session Session;
        ConnectionState _state = ConnectionState.Closed;

        protected StandInConnection() { }
        protected StandInConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>Makes the façade's exception (OleDbException / SqlException) from an engine error.</summary>
        protected internal abstract Exception WrapError(Exception e);

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? "";
                var b = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                _catalog = Get(b, "Initial Catalog", "Database");
                DataSourceName = Get(b, "Data Source", "Server", "Address", "Addr") ?? "";
            }
        }

        static string Get(DbConnectionStringBuilder b, params string[] keys)
        {
            foreach (string k in keys) if (b.TryGetValue(k, out object v) && v != null && v.ToString().Length > 0) return v.ToString();
            return null;
        }

        internal string DataSourceName { get; private set; }
        public override string Database => Session?.Catalog ?? _catalog ?? "master";
        public override string DataSource => DataSourceName;
        public override string ServerVersion => "13.00.0000";   // SQL Server 2016 level: SEQUENCE, FORMAT, OFFSET
        public override ConnectionState State => _state;
        public override int ConnectionTimeout => 15;

        public override void Open()
        {
            if (_state == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            try
            {
                Session = new Session(_catalog);
            }
            catch (Exception e) when (e is SqliteException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw WrapError(e);
            }
            _state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_state == ConnectionState.Closed) return;
            Session?.Dispose();
            Session = null;
            _state = ConnectionState.Closed;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            if (Session == null) throw new InvalidOperationException("The connection is not open.");
            try { Session.ChangeCatalog(databaseName); }
            catch (Exception e) when (e is SqliteException || e is StandInSqlError) { throw WrapError(e); }
            _catalog = Session.Catalog;
        }

        internal Session OpenSession()
        {
            if (Session == null || _state != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            return Session;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginStandInTransaction(isolationLevel);

        internal abstract StandInTransaction NewTransaction(SqliteTransaction inner, IsolationLevel level);

        internal StandInTransaction BeginStandInTransaction(IsolationLevel isolationLevel)
        {
            Session s = OpenSession();
            if (s.InTransaction) throw new InvalidOperationException("OleDb / SqlClient do not support parallel transactions.");
            if (isolationLevel == IsolationLevel.RepeatableRead)
            {
                // RepeatableRead (the DAOs' read-then-write transactions) begins SQLite's transaction
                // with its first writing statement, taking the write lock then (BEGIN IMMEDIATE), so
                // that two of them wait for each other instead of failing; its reads before see the
                // committed rows and lock nothing, so another connection may write meanwhile, as on
                // SQL Server (e.g. the ERP's worker thread while a job's transaction is open)
                s.BeginPending = true;
                return NewTransaction(null, isolationLevel);
            }
            try
            {
                // SQLite transactions are serializable. The other levels begin deferred, so a
                // transaction that only holds an application lock (sp_getapplock) blocks no writer.
                s.Transaction = s.Connection.BeginTransaction(IsolationLevel.Serializable, deferred: true);
            }
            catch (SqliteException e) { throw WrapError(e); }
            return NewTransaction(s.Transaction, isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public abstract class StandInTransaction : DbTransaction
    {
        readonly StandInConnection _connection;
        SqliteTransaction _inner;
        bool _open = true;
        readonly IsolationLevel _level;

        /// <summary>inner null: a RepeatableRead transaction, whose SQLite transaction the session begins with its first write.</summary>
        internal StandInTransaction(StandInConnection connection, SqliteTransaction inner, IsolationLevel level)
        {
            _connection = connection;
            _inner = inner;
            _level = level;
        }

        internal SqliteTransaction Inner => _inner ?? (_open ? _connection.Session?.Transaction : null);
        protected override DbConnection DbConnection => _open ? _connection : null;
        public override IsolationLevel IsolationLevel => _level;

        public override void Commit()
        {
            if (!_open) throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            try { Inner?.Commit(); }
            catch (SqliteException e) { throw _connection.WrapError(e); }
            Finish();
        }

        public override void Rollback()
        {
            if (!_open) throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            try { Inner?.Rollback(); }
            catch (SqliteException e) { throw _connection.WrapError(e); }
            Finish();
        }

        void Finish()
        {
            SqliteTransaction inner = Inner;
            Session s = _connection.Session;
            if (s != null && (inner != null ? s.Transaction == inner : s.BeginPending))
            {
                s.Transaction = null;
                s.BeginPending = false;
                s.ReleaseAppLocks(transactionOwned: true);
            }
            inner?.Dispose();
            _inner = null;
            _open = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _open)
            {
                // like the providers: an open transaction is rolled back on Dispose
                try { Inner?.Rollback(); } catch (SqliteException) { }
                Finish();
            }
            base.Dispose(disposing);
        }
    }

    public abstract class StandInParameter : DbParameter
    {
        object _value;
        string _name = "";
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => _name; set => _name = value ?? ""; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override int Size { get; set; }
        public override object Value { get => _value; set => _value = value; }
        public override void ResetDbType() { DbType = DbType.String; }
        /// <summary>true where the provider type is a date without time.</summary>
        internal abstract bool IsDateOnly { get; }
        /// <summary>Converts an output value to the parameter's type.</summary>
        internal abstract object ConvertOutput(object value);
        public override string ToString() => ParameterName;
    }

    public abstract class StandInParameterCollection<TParam> : DbParameterCollection where TParam : StandInParameter
    {
        readonly List<TParam> _items = new List<TParam>();
        readonly object _sync = new object();

        public new TParam this[int index] { get => _items[index]; set => _items[index] = value; }
        public new TParam this[string parameterName]
        {
            get
            {
                int i = IndexOf(parameterName);
                if (i < 0) throw new IndexOutOfRangeException("An " + typeof(TParam).Name + " with ParameterName '" + parameterName + "' is not contained by this " + GetType().Name + ".");
                return _items[i];
            }
            set { _items[IndexOf(parameterName)] = value; }
        }

        public TParam Add(TParam value) { _items.Add(value); return value; }
        public override int Add(object value) { _items.Add((TParam)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public void AddRange(TParam[] values) { _items.AddRange(values); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as TParam);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override int Count => _items.Count;
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as TParam);
        public override int IndexOf(string parameterName)
        {
            for (int i = 0; i < _items.Count; i++)
                if (string.Equals(_items[i].ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public override void Insert(int index, object value) => _items.Insert(index, (TParam)value);
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override void Remove(object value) => _items.Remove((TParam)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (TParam)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (TParam)value;
        public override object SyncRoot => _sync;
        internal IEnumerable<TParam> Items => _items;
    }

    public abstract class StandInCommand : DbCommand
    {
        string _text = "";
        StandInConnection _connection;
        StandInTransaction _transaction;

        protected StandInCommand() { }

        /// <summary>OleDb: '?' markers; SqlClient: '@name'.</summary>
        internal abstract bool Positional { get; }
        internal abstract IEnumerable<StandInParameter> StandInParameters { get; }
        internal abstract StandInDataReader NewReader(IList<ResultSet> sets, int affected);

        public override string CommandText { get => _text; set => _text = value ?? ""; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (StandInConnection)value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (StandInTransaction)value; }
        internal StandInConnection StandInConnectionObject => _connection;

        public override void Cancel() { }
        public override void Prepare()
        {
            if (_connection == null || _connection.State != ConnectionState.Open) throw new InvalidOperationException("Prepare requires an open and available Connection.");
        }
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();

        StandInDataReader Run(bool wantRows)
        {
            if (_connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            Session session = _connection.OpenSession();
            if (session.Transaction != null && (_transaction == null || _transaction.Inner != session.Transaction))
                throw new InvalidOperationException("ExecuteReader requires the command to have a transaction when the connection assigned to the command is in a pending local transaction. The Transaction property of the command has not been initialized.");
            var bound = new List<BoundParameter>();
            foreach (StandInParameter p in StandInParameters)
            {
                StandInParameter param = p;
                bound.Add(new BoundParameter
                {
                    Name = string.IsNullOrEmpty(p.ParameterName) || p.ParameterName == "?" ? null : (p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName),
                    Value = p.Value,
                    DateOnly = p.IsDateOnly,
                    Direction = p.Direction,
                    SetOutput = v => param.Value = v == null || v is DBNull ? DBNull.Value : param.ConvertOutput(v)
                });
            }
            try
            {
                var sets = session.Execute(_text, CommandType, bound, Positional, CommandTimeout, out int affected);
                return NewReader(sets, affected);
            }
            catch (Exception e) when (e is SqliteException || e is StandInSqlError || e is System.IO.IOException || e is UnauthorizedAccessException
                || e is ArgumentException || e is FormatException || e is InvalidCastException)
            {
                // also the file work of BACKUP / RESTORE / xp_* and values that don't convert
                throw _connection.WrapError(e);
            }
        }

        public override int ExecuteNonQuery()
        {
            using (var r = Run(false))
            {
                return r.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (var r = Run(true))
            {
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var r = Run(true);
            r.CloseConnection = (behavior & CommandBehavior.CloseConnection) != 0 ? _connection : null;
            return r;
        }
    }

    /// <summary>An error the stand-in raises itself (RAISERROR, unknown procedure, ...).</summary>
    [Serializable]
    public sealed class StandInSqlError : Exception
    {
        public int Number { get; }
        public StandInSqlError(string message, int number = 50000) : base(message) { Number = number; }

        StandInSqlError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            Number = info.GetInt32(nameof(Number));
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Number), Number);
        }

        /// <summary>SQLite's exceptions can't be serialized; as inner exception they are kept as their text.</summary>
        internal static Exception Serializable(Exception e) =>
            e == null || e.GetType().IsSerializable && (e.InnerException == null || e.InnerException.GetType().IsSerializable) ? e : new Exception(e.ToString());
    }

    public abstract class StandInDataReader : DbDataReader
    {
        readonly IList<ResultSet> _sets;
        readonly int _affected;
        int _set;
        int _row = -1;
        bool _closed;
        internal StandInConnection CloseConnection;

        internal StandInDataReader(IList<ResultSet> sets, int affected)
        {
            _sets = sets ?? new List<ResultSet>();
            _affected = affected;
        }

        ResultSet Current => _set < _sets.Count ? _sets[_set] : null;

        object[] Row
        {
            get
            {
                var c = Current;
                if (c == null || _row < 0 || _row >= c.Rows.Count) throw new InvalidOperationException("No data exists for the row/column.");
                return c.Rows[_row];
            }
        }

        public override object GetValue(int ordinal) => Row[ordinal];

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        public override T GetFieldValue<T>(int ordinal)
        {
            object v = GetValue(ordinal);
            if (v is DBNull)
            {
                if (typeof(T) == typeof(object)) return (T)v;   // GetFieldValue<object> hands back DBNull.Value, as GetValue does
                if (default(T) == null) return default(T);
                throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            }
            return (T)v;
        }

        public override bool Read()
        {
            var c = Current;
            if (c == null || _closed) return false;
            if (_row < c.Rows.Count) _row++;
            return _row < c.Rows.Count;
        }

        public override bool NextResult()
        {
            if (_set >= _sets.Count) return false;
            _set++;
            _row = -1;
            return _set < _sets.Count;
        }

        public override int FieldCount => Current?.Names.Length ?? 0;
        public override bool HasRows => Current != null && Current.Rows.Count > 0;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _affected;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override int GetOrdinal(string name)
        {
            var c = Current;
            if (c != null)
            {
                for (int i = 0; i < c.Names.Length; i++) if (c.Names[i] == name) return i;
                for (int i = 0; i < c.Names.Length; i++) if (string.Equals(c.Names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            throw new IndexOutOfRangeException(name);
        }
        public override string GetDataTypeName(int ordinal) => Current.DataTypeNames[ordinal] ?? GetFieldType(ordinal).Name;
        public override Type GetFieldType(int ordinal) => Current.FieldType(ordinal);
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);
        public override char GetChar(int ordinal) => ((string)GetValue(ordinal))[0];
        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);
        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);
        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);
        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);
        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);
        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])GetValue(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string data = GetString(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override DataTable GetSchemaTable()
        {
            var c = Current;
            if (c == null) return null;
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("ColumnSize", typeof(int));
            table.Columns.Add("NumericPrecision", typeof(short));
            table.Columns.Add("NumericScale", typeof(short));
            table.Columns.Add("DataType", typeof(Type));
            table.Columns.Add("ProviderType", typeof(int));
            table.Columns.Add("IsLong", typeof(bool));
            table.Columns.Add("AllowDBNull", typeof(bool));
            table.Columns.Add("IsReadOnly", typeof(bool));
            table.Columns.Add("IsUnique", typeof(bool));
            table.Columns.Add("IsKey", typeof(bool));
            table.Columns.Add("BaseColumnName", typeof(string));
            table.Columns.Add("DataTypeName", typeof(string));
            for (int i = 0; i < c.Names.Length; i++)
            {
                Type t = c.FieldType(i);
                table.Rows.Add(c.Names[i], i, -1, (short)0, (short)0, t, 0, t == typeof(byte[]), true, false, false, false, c.Names[i], GetDataTypeName(i));
            }
            return table;
        }

        public override void Close()
        {
            if (_closed) return;
            _closed = true;
            CloseConnection?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
