// Stand-in for System.Data.SqlClient.SqlCommand, SqlParameter(Collection) and SqlDataReader (SQL
// Server stand-in, see ../../README.md). Parameters are bound by @name.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using SqlServerStandIn;
using SqlServerStandIn.Engine;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : StandInCommand, ICloneable
    {
        readonly SqlParameterCollection _parameters = new SqlParameterCollection();

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; Connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

        public new SqlConnection Connection { get => (SqlConnection)DbConnection; set => DbConnection = value; }
        public new SqlTransaction Transaction { get => (SqlTransaction)DbTransaction; set => DbTransaction = value; }
        public new SqlParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbParameter CreateDbParameter() => new SqlParameter();
        public new SqlParameter CreateParameter() => new SqlParameter();

        public new SqlDataReader ExecuteReader() => (SqlDataReader)base.ExecuteReader();
        public new SqlDataReader ExecuteReader(CommandBehavior behavior) => (SqlDataReader)base.ExecuteReader(behavior);

        internal override bool Positional => false;
        internal override IEnumerable<StandInParameter> StandInParameters => _parameters.Items;
        internal override StandInDataReader NewReader(IList<ResultSet> sets, int affected) => new SqlDataReader(sets, affected);

        public object Clone()
        {
            var c = new SqlCommand(CommandText, Connection, Transaction) { CommandType = CommandType, CommandTimeout = CommandTimeout };
            foreach (SqlParameter p in _parameters) c.Parameters.Add((SqlParameter)p.Clone());
            return c;
        }
    }

    public sealed class SqlParameter : StandInParameter, ICloneable
    {
        SqlDbType _type = SqlDbType.NVarChar;

        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; _type = InferType(value); }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; _type = dbType; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { Size = size; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn) : this(parameterName, dbType, size) { SourceColumn = sourceColumn; }

        public SqlDbType SqlDbType { get => _type; set => _type = value; }
        public new byte Precision { get => base.Precision; set => base.Precision = value; }
        public new byte Scale { get => base.Scale; set => base.Scale = value; }

        internal override bool IsDateOnly => _type == SqlDbType.Date;

        internal override object ConvertOutput(object value)
        {
            switch (_type)
            {
                case SqlDbType.Int: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case SqlDbType.BigInt: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case SqlDbType.SmallInt: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case SqlDbType.TinyInt: return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case SqlDbType.Bit: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case SqlDbType.NVarChar: case SqlDbType.VarChar: case SqlDbType.NChar: case SqlDbType.Char: case SqlDbType.NText: case SqlDbType.Text:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        static SqlDbType InferType(object value)
        {
            switch (value)
            {
                case int _: return SqlDbType.Int;
                case long _: return SqlDbType.BigInt;
                case short _: return SqlDbType.SmallInt;
                case byte _: return SqlDbType.TinyInt;
                case bool _: return SqlDbType.Bit;
                case decimal _: return SqlDbType.Decimal;
                case double _: return SqlDbType.Float;
                case DateTime _: return SqlDbType.DateTime;
                case Guid _: return SqlDbType.UniqueIdentifier;
                case byte[] _: return SqlDbType.VarBinary;
                default: return SqlDbType.NVarChar;
            }
        }

        public object Clone() => new SqlParameter(ParameterName, _type, Size) { Value = Value, Direction = Direction, Precision = Precision, Scale = Scale, IsNullable = IsNullable };
    }

    public sealed class SqlParameterCollection : StandInParameterCollection<SqlParameter>
    {
        internal SqlParameterCollection() { }
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size, string sourceColumn) => Add(new SqlParameter(parameterName, sqlDbType, size, sourceColumn));
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));
    }

    public sealed class SqlDataReader : StandInDataReader
    {
        internal SqlDataReader(IList<ResultSet> sets, int affected) : base(sets, affected) { }
    }
}
