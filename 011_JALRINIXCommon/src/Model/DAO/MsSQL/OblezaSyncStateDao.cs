/*
 * Maps rows of the OblezaSyncState table (Id, Typ, Datum) to OblezaSyncStatePoco objects through
 * OLE DB, on top of DaoBaseRange. Reads build a SELECT from SelectColumns and SelectTables and
 * pass it to ReadAllFromCmd, which turns each row into a poco with ReaderToPoco using a
 * ColumnOrdinals set of column positions. Writes use positional ? parameters. The batch Insert,
 * Update and Delete prepare one command and rebind its values for each poco. The constructor
 * builds the aliased table and column strings once, and the joined-relation hooks stay empty
 * because GetJoinedOrdinals returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class OblezaSyncStateDao : DaoBaseRange<OblezaSyncStatePoco, OblezaSyncStateDao.ColumnOrdinals>, IOblezaSyncStateDao
    {
        private const string _table = @"[OblezaSyncState]";
        private readonly string _tableQualifier;
		private readonly string _joinedSelectTables;

        private const string _defaultSelectColumns = @"[Id], [Typ], [Datum]";
        private readonly string _joinedSelectColumns;

        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }

        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        #region HaCreateTableParameter
        #endregion

        #region HaDbParameter
        /// <summary>
        /// Each Add helper names the parameter after the bracketed column unless paramName is
        /// given. OLE DB binds ? placeholders by position, so the name only serves lookups in the
        /// collection.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? @"[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? @"[Typ]", OleDbType.Integer);
        }

        internal static OleDbParameter AddDatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? @"[Datum]", OleDbType.Date);
        }
        #endregion

        /// <summary>
        /// These positions follow the order of _defaultSelectColumns: Id is 0 and Datum is 2, so
        /// MaxOrdinal is 2.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals(){
			Id = 0, Typ = 1, Datum = 2,
		};
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
		
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
		
		public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } } 
        /// <summary>
        /// The constructor fills this through GetJoinedOrdinals. With no joined columns it equals
        /// the default max ordinal, 2.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
		
		/// <summary>
		/// The constructor sets this to null. ReadAllFromCmd calls it only when GetJoinedOrdinals
		/// returns a value, which it never does here.
		/// </summary>
		public Action<OleDbDataReader, OblezaSyncStatePoco, IntPtr> JoinedSelectReading { get; }
		
        /// <summary>
        /// Reports the highest ordinal of the given set through maxOrdinal. It returns null to
        /// signal that no joined columns follow the mapped ones, whatever includeRelations is.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
			return null;
        }

        /// <summary>
        /// DoFindByKey groups keys in batches of this size but still runs one query per key.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        protected readonly IConnectionManager _connmgr;

        public OblezaSyncStateDao(IConnectionManager connmgr, IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _connmgr = connmgr;
            // Only the command factory is null-checked. A null connmgr shows up only when
            // AquireConnectionForGlobalLock is called.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

            _tableQualifier = String.Intern("hss");
			// Gives the table with its alias, e.g. "[OblezaSyncState] hss", so the prefixed
			// columns resolve against it.
			_joinedSelectTables = String.Intern(Table + " " + TableQualifier);
            // Prefixes each column with the alias, turning "[Id], [Typ], [Datum]" into "hss.[Id],
            // hss.[Typ], hss.[Datum]".
            _joinedSelectColumns = String.Intern(_defaultSelectColumns.Replace("[", TableQualifier+".["));
            // This call is made only for its out value; the null it returns is discarded.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            JoinedSelectReading = null;
        }

        protected override ICollection<OblezaSyncStatePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
                return ReadAllFromCmd(cmd, includeRelations);
        }

        public override OblezaSyncStatePoco FindOneByKey(OblezaSyncStatePoco poco, bool includeRelations= true)
        {
            // The WHERE clause names the hss alias, so it relies on SelectTables giving the table
            // under that alias.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where "+TableQualifier+".[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // Yields null when no row has the Id and throws if more than one does.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        protected override ICollection<OblezaSyncStatePoco> DoFindByKey(IEnumerable<OblezaSyncStatePoco> primaryKeys, bool includeRelations)
        {
            var res = new List<OblezaSyncStatePoco>();
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var item in batch)
                {
                    // A key with no matching row adds a null entry, so the result holds one entry
                    // per input key, in input order.
                    res.Add(FindOneByKey(item, includeRelations));
                }
            }
            return res;
        }

        protected override List<OblezaSyncStatePoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, 
			ColumnOrdinals ordinals, Action<OleDbDataReader, OblezaSyncStatePoco, int> readCustomColumns = null)
        {
            var res = new List<OblezaSyncStatePoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // maxOrdinal is worked out once per command, not once per row, and later handed to
                // readCustomColumns.
                var joinPtr = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);
                while(reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && joinPtr.HasValue)
						{
							JoinedSelectReading(reader, poco, joinPtr.Value);
						}
                        // The callback receives the highest mapped ordinal, 2 for the default set,
                        // as its third argument.
                        readCustomColumns?.Invoke(reader, poco, maxOrdinal);
                        res.Add(poco);
                    }
                }
            }
            // The list comes back unchanged because that method has no child reads.
            return ReadAllFromCmdPostProcessRelations(res, includeRelations);
        }

        protected override OblezaSyncStatePoco ReaderToPoco(OleDbDataReader reader,
			ColumnOrdinals ordinals)
        {
            var res = new OblezaSyncStatePoco();
            // Only columns whose ordinal is set are read, so a partial ColumnOrdinals leaves the
            // other properties at their defaults. A database NULL in a read column makes
            // GetFieldValue throw.
            if (ordinals.Id != null)
            {
                res.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            if (ordinals.Typ != null)
            {
                // The integer is cast to the enum with no range check, so unknown codes pass
                // through as undefined enum values.
                res.Typ = (OblezaSyncTypeEnum)reader.GetFieldValue<Int32>(ordinals.Typ.Value);
            }
            if (ordinals.Datum != null)
            {
                res.Datum = reader.GetFieldValue<DateTime>(ordinals.Datum.Value);
            }
            return res;
        }

        public void Insert(OblezaSyncStatePoco poco)
        {
            // OUTPUT INSERTED.[Id] returns the generated key as a one-row result set, which is why
            // the command is run with ExecuteReader rather than ExecuteNonQuery.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [OblezaSyncState]([Typ], [Datum]) OUTPUT INSERTED.[Id] Values (?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // Writes the generated key back into the caller's poco.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        public int Insert(IEnumerable<OblezaSyncStatePoco> pocos)
        {
            int count = 0;
            // One prepared command is reused and only its parameter values change per poco. Each
            // reader is disposed before the next execution so only one reader is open at a time.
            // The count includes every poco inserted.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [OblezaSyncState]([Typ], [Datum]) OUTPUT INSERTED.[Id] Values (?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Datum]", OleDbType.Date);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Datum]"].Value = poco.Datum;
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
						poco.Id = reader.GetInt32(0);
                    }
                    count++;
                }
            }
            return count;
        }

        public bool Update(OblezaSyncStatePoco poco)
        {
            // The parameters must be added in the order Typ, Datum, Id to match the ?
            // placeholders.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [OblezaSyncState] Set [Typ]=?, [Datum]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Returns false when no row has the poco's Id.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public int Update(IEnumerable<OblezaSyncStatePoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [OblezaSyncState] Set [Typ]=?, [Datum]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Datum]", OleDbType.Date);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Datum]"].Value = poco.Datum;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Only pocos whose Id matched a row are counted, so the result can be lower
                    // than the input count.
                    if(cmd.ExecuteNonQuery() > 0) count++;
                }
            }
            return count;
        }

        public void Delete(OblezaSyncStatePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [OblezaSyncState]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The affected-row count is ignored, so deleting a missing Id passes silently.
                cmd.ExecuteNonQuery();
            }
        }
        
        public int Delete(IEnumerable<OblezaSyncStatePoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [OblezaSyncState]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Pocos whose Id matched no row are not counted.
                    if (cmd.ExecuteNonQuery() > 0) count++;
                }
            }
            return count;
        }

        public void DeleteAll()
        {
            // With no WHERE clause, every row in the table is removed.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [OblezaSyncState]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #region HaChildrenReadingMeth
        #endregion

        private List<OblezaSyncStatePoco> ReadAllFromCmdPostProcessRelations(List<OblezaSyncStatePoco> result, bool includeRelations)
        {
            #region HaChildrenRead
            #endregion
            return result;
        }

        /// <summary>
        /// Holds the reader position of each mapped column. A null entry means the column is not in
        /// the query and is skipped by ReaderToPoco.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Typ;
            public int? Datum;

            /// <summary>
            /// Max skips null entries, and the result is -1 when all three are null. With the
            /// default set it gives 2.
            /// </summary>
            public int MaxOrdinal { get { return new int?[] { Id, Typ, Datum }.Max() ?? -1; } }

            /// <summary>
            /// Gives the lowest set position, or -1 when none is set. With the default set it gives
            /// 0.
            /// </summary>
            public int MinOrdinal { get { return new int?[] { Id, Typ, Datum }.Min() ?? -1; } }
        }
    }
}
