// Stand-in for System.Data.OleDb.OleDbCommand, OleDbParameter(Collection) and OleDbDataReader
// (SQL Server stand-in, see ../../README.md). Parameters are positional ('?'); names are labels.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;
using SqlServerStandIn.Engine;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : StandInCommand, ICloneable
    {
        readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public OleDbCommand() { }
        public OleDbCommand(string cmdText) { CommandText = cmdText; }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; Connection = connection; }
        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

        public new OleDbConnection Connection { get => (OleDbConnection)DbConnection; set => DbConnection = value; }
        public new OleDbTransaction Transaction { get => (OleDbTransaction)DbTransaction; set => DbTransaction = value; }
        public new OleDbParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbParameter CreateDbParameter() => new OleDbParameter();
        public new OleDbParameter CreateParameter() => new OleDbParameter();

        public new OleDbDataReader ExecuteReader() => (OleDbDataReader)base.ExecuteReader();
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior) => (OleDbDataReader)base.ExecuteReader(behavior);

        internal override bool Positional => true;
        internal override IEnumerable<StandInParameter> StandInParameters => _parameters.Items;
        internal override StandInDataReader NewReader(IList<ResultSet> sets, int affected) => new OleDbDataReader(sets, affected);

        public object Clone()
        {
            var c = new OleDbCommand(CommandText, Connection, Transaction) { CommandType = CommandType, CommandTimeout = CommandTimeout };
            foreach (OleDbParameter p in _parameters) c.Parameters.Add(p.Clone());
            return c;
        }
    }

    public sealed class OleDbParameter : StandInParameter, ICloneable
    {
        OleDbType _type = OleDbType.VarWChar;

        public OleDbParameter() { }
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; _type = InferType(value); }
        public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; _type = dataType; }
        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType) { Size = size; }
        public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn) : this(name, dataType, size) { SourceColumn = srcColumn; }

        public OleDbType OleDbType { get => _type; set => _type = value; }
        public new byte Precision { get => base.Precision; set => base.Precision = value; }
        public new byte Scale { get => base.Scale; set => base.Scale = value; }

        internal override bool IsDateOnly => _type == OleDbType.DBDate;

        internal override object ConvertOutput(object value)
        {
            switch (_type)
            {
                case OleDbType.Integer: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case OleDbType.BigInt: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case OleDbType.SmallInt: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case OleDbType.Boolean: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case OleDbType.Decimal: case OleDbType.Numeric: case OleDbType.Currency: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case OleDbType.VarWChar: case OleDbType.VarChar: case OleDbType.WChar: case OleDbType.Char: case OleDbType.BSTR: return Convert.ToString(value, CultureInfo.InvariantCulture);
                default: return value;
            }
        }

        static OleDbType InferType(object value)
        {
            switch (value)
            {
                case int _: return OleDbType.Integer;
                case long _: return OleDbType.BigInt;
                case short _: return OleDbType.SmallInt;
                case bool _: return OleDbType.Boolean;
                case decimal _: return OleDbType.Decimal;
                case double _: return OleDbType.Double;
                case DateTime _: return OleDbType.Date;
                case Guid _: return OleDbType.Guid;
                case byte[] _: return OleDbType.VarBinary;
                default: return OleDbType.VarWChar;
            }
        }

        public object Clone() => new OleDbParameter(ParameterName, _type, Size) { Value = Value, Direction = Direction, Precision = Precision, Scale = Scale, IsNullable = IsNullable };
    }

    public sealed class OleDbParameterCollection : StandInParameterCollection<OleDbParameter>
    {
        internal OleDbParameterCollection() { }
        public OleDbParameter Add(string parameterName, OleDbType oleDbType) => Add(new OleDbParameter(parameterName, oleDbType));
        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size) => Add(new OleDbParameter(parameterName, oleDbType, size));
        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size, string sourceColumn) => Add(new OleDbParameter(parameterName, oleDbType, size, sourceColumn));
        public OleDbParameter AddWithValue(string parameterName, object value) => Add(new OleDbParameter(parameterName, value));
    }

    public sealed class OleDbDataReader : StandInDataReader
    {
        internal OleDbDataReader(IList<ResultSet> sets, int affected) : base(sets, affected) { }
    }
}
