/*
 * Maps rows of the AlphascheinPositionZuschlag table to AlphascheinPositionZuschlagPoco objects
 * and back over OleDb, covering reads, single and batched inserts, updates and deletes, and a bulk
 * approval update. Queries are built from the column list and alias held by the class and run
 * through the injected command factory. Every read goes through ReadAllFromCmd, which turns each
 * row into a poco via ReaderToPoco, guided by a ColumnOrdinals map of column positions. Foreign
 * keys come back as key-only Position and FreigegebenDurch objects that carry only an Id. Write
 * commands bind parameters by position, so the order of Parameters.Add calls must match the order
 * of the ? markers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using Obleza.DB;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	public sealed class AlphascheinPositionZuschlagDao : 
		DaoBaseRange<
			 AlphascheinPositionZuschlagPoco,
			 AlphascheinPositionZuschlagDao.ColumnOrdinals>,
		IAlphascheinPositionZuschlagDao
	{
		/// <summary>
		/// Bracketed table name; the constructor combines it with the qualifier to build the
		/// aliased FROM clause.
		/// </summary>
		private const string _table = "[AlphascheinPositionZuschlag]";
		/// <summary>
		/// Set to "apz" in the constructor, and used both as the table alias and as the prefix on
		/// every joined column name.
		/// </summary>
		private readonly string _tableQualifier;
		/// <summary>
		/// Becomes "[AlphascheinPositionZuschlag] apz", the table plus the alias that the joined
		/// column list refers to.
		/// </summary>
		private readonly string _joinedSelectTables;

		public override string Table
		{
			get { return _table; }
		}
		
		public override string TableQualifier
		{
			get { return _tableQualifier; }
		}

		public override string JoinedSelectTables
		{
			get { return _joinedSelectTables; }
		}

		public override string DefaultSelectColumns
		{
			get { return _defaultSelectColumns; }
		}

		public override string JoinedSelectColumns
		{
			get { return _joinedSelectColumns; }
		}

		/// <summary>
		/// Each static Add helper registers one column's parameter with the same OleDb type and
		/// size that Insert and Update use inline. The parameter name defaults to the bracketed
		/// column name. OleDb matches parameters by position rather than by name, so callers must
		/// add them in ? order.
		/// </summary>
		internal static OleDbParameter AddId(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddPosition_Id(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Position_Id]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddTypZuschlag(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[TypZuschlag]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddBezeichnung(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 255);
		}
		
		internal static OleDbParameter AddNettoWert(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			// Precision 15 with scale 2 allows up to 13 integer digits and 2 decimal digits,
			// matching the NettoWert parameter in Insert and Update.
			return dbParams.Add(new OleDbParameter(paramName ?? "[NettoWert]", OleDbType.Decimal, 15) {
						Precision = 15, Scale = 2 });
		}
		
		internal static OleDbParameter AddFreigegebenDurch_Id(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddFreigegebenAm(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[FreigegebenAm]", OleDbType.Date);
		}
		
		internal static OleDbParameter AddFreigabeBemerkung(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
		}
		
		internal static OleDbParameter AddIstAnwendbar(
			OleDbParameterCollection dbParams,
			string paramName = null)
		{
			return dbParams.Add(paramName ?? "[IstAnwendbar]", OleDbType.Boolean);
		}

		public override ColumnOrdinals DefaultSelectOrdinals
		{
			get { return _defaultSelectColumnsOrdinals; }
		}
		
		public override int DefaultSelectMaxOrdinal
		{
			get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
		}

		public override int DefaultJoinedSelectMaxOrdinal  { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Assigned null in the constructor. ReadAllFromCmd calls it only when GetJoinedOrdinals
        /// returns an address, and that method always returns null, so this delegate is never
        /// invoked as the code stands.
        /// </summary>
        public Action<OleDbDataReader, AlphascheinPositionZuschlagPoco, IntPtr> JoinedSelectReading  { get; }

        /// <summary>
        /// Column order here must agree with _defaultSelectColumnsOrdinals below. ReaderToPoco
        /// reads by position, so reordering one without the other would read values into the wrong
        /// properties.
        /// </summary>
        private const string _defaultSelectColumns = @"[Id], [Position_Id], [TypZuschlag], [Bezeichnung], [NettoWert], [FreigegebenDurch_Id], [FreigegebenAm], [FreigabeBemerkung], [IstAnwendbar]";
		/// <summary>
		/// Positions 0 to 8 follow the order of _defaultSelectColumns, so MaxOrdinal here evaluates
		/// to 8.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		  {
		    Id = 0,
		    Position_Id = 1,
		    TypZuschlag = 2,
		    Bezeichnung = 3,
		    NettoWert = 4,
		    FreigegebenDurch_Id = 5,
		    FreigegebenAm = 6,
		    FreigabeBemerkung = 7,
		    IstAnwendbar = 8
		  };

		private readonly string _joinedSelectColumns;
		private readonly int _defaultJoinedSelectMaxOrdinal;
		/// <summary>
		/// Group size that DoFindByKey passes to Batch when splitting the requested keys.
		/// </summary>
		private const int _findByKeyBatchSize = 500;

		public AlphascheinPositionZuschlagDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
			// A null factory fails immediately here, rather than later at the first query.
			_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
			_tableQualifier = String.Intern("apz");
			_joinedSelectTables = String.Intern(Table + " " + TableQualifier);
			// Prefixes each column with the alias by replacing every "[". For example, "[Id],
			// [Position_Id]" becomes "apz.[Id], apz.[Position_Id]", so the names stay unambiguous
			// when other tables are joined.
			_joinedSelectColumns = String.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
			// Only computes the max ordinal of the default columns, which is 8 with the ordinals
			// above. The returned value is discarded.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
			JoinedSelectReading = null;
        }

        /// <summary>
        /// Reports ordinals.MaxOrdinal through maxOrdinal and always returns null. As a result,
        /// ReadAllFromCmd never calls JoinedSelectReading, and the only columns read are this
        /// table's own.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
			return null;
        }

		protected override ICollection<AlphascheinPositionZuschlagPoco> DoReadAll(bool includeRelations)
		{
			// Column list and table text come from the base class, chosen by includeRelations. The
			// query has no WHERE clause, so every row of the table is read.
			using (var cmd = _cmdFactory.CreateOleDbCommand(String.Concat(
				   "Select ", SelectColumns(includeRelations), " From ", SelectTables(includeRelations))))
			{
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}

        public override AlphascheinPositionZuschlagPoco FindOneByKey(AlphascheinPositionZuschlagPoco poco, bool includeRelations = true)
        {
            // Filters on the alias-qualified Id. The single ? is bound to poco.Id below, and only
            // Id is taken from the passed poco.
            using (var cmd = _cmdFactory.CreateOleDbCommand(String.Concat(
                   "Select ",
                   SelectColumns(includeRelations), " From ", SelectTables(includeRelations), "\r\n Where ", TableQualifier, ".[Id]=?")))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row has this Id, and throws if more than
                // one row matches.
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }
        
		/// <summary>
		/// Batch groups the keys 500 at a time, but each key still runs its own FindOneByKey query.
		/// The result keeps the input order, and a key with no matching row adds a null entry to
		/// the list.
		/// </summary>
		protected override ICollection<AlphascheinPositionZuschlagPoco> DoFindByKey(
		    IEnumerable<AlphascheinPositionZuschlagPoco> primaryKeys,
		    bool includeRelations)
		{
		    var res = new List<AlphascheinPositionZuschlagPoco>();
		    foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
		    {
				foreach (var key in batch)
				{
					res.Add(FindOneByKey(key, includeRelations));
				}
		    }
	        return res;
		}
		
		/// <summary>
		/// Wraps the foreign key in a temporary poco only to read Position.Id. A null foreignKey
		/// binds DBNull, and under standard SQL null semantics "= NULL" matches no rows.
		/// </summary>
		public ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyPosition(
		    AlphascheinPositionPoco foreignKey, bool includeRelations)
		{
		    AlphascheinPositionZuschlagPoco poco = new AlphascheinPositionZuschlagPoco()
		    {
		        Position = foreignKey
		    };
			using (var cmd = _cmdFactory.CreateOleDbCommand(String.Concat(
				   "Select ",
				   SelectColumns(includeRelations), " From ", SelectTables(includeRelations), "\r\n Where ", TableQualifier, ".[Position_Id]=?")))
			{
				cmd.Parameters.Add("[Position_Id]", OleDbType.Integer).Value = poco.Position?.Id ?? (object)DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}
		
		/// <summary>
		/// Same pattern as FindByFKeyPosition, filtering on FreigegebenDurch_Id. A null user binds
		/// DBNull.
		/// </summary>
		public ICollection<AlphascheinPositionZuschlagPoco> FindByFKeyFreigegebenDurch(
		    UserPoco foreignKey, bool includeRelations)
		{
		    AlphascheinPositionZuschlagPoco poco = new AlphascheinPositionZuschlagPoco()
		    {
		        FreigegebenDurch = foreignKey
		    };
			using (var cmd = _cmdFactory.CreateOleDbCommand(String.Concat(
				   "Select ",
				   SelectColumns(includeRelations), " From ", SelectTables(includeRelations), "\r\n Where ", TableQualifier, ".[FreigegebenDurch_Id]=?")))
			{
				cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}
		
		protected override List<AlphascheinPositionZuschlagPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations,
			ColumnOrdinals ordinals, Action<OleDbDataReader, AlphascheinPositionZuschlagPoco, int> readCustomColumns = null)
        {
			List<AlphascheinPositionZuschlagPoco> result = new List<AlphascheinPositionZuschlagPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				int joinColumnsFirstOrdinal;
				// The out value is ordinals.MaxOrdinal, for example 8 for the default ordinals. It
				// is handed to readCustomColumns as the position after which any extra columns
				// would follow.
				var relarionsReadingAddress = GetJoinedOrdinals(includeRelations, ordinals, out joinColumnsFirstOrdinal);
				while (reader.Read())
				{
					// A null poco is skipped rather than added, so the result holds only mapped
					// rows.
					var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
						if (includeRelations && relarionsReadingAddress.HasValue) { JoinedSelectReading(reader, poco, relarionsReadingAddress.Value); }
						readCustomColumns?.Invoke(reader, poco, joinColumnsFirstOrdinal);
						result.Add(poco);
					}
				}
			}
			// The post-processing step returns the list unchanged, so the caller gets the rows in
			// reader order.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}
		
        /// <summary>
        /// Each property is read only when its ordinal is set. Omitting a column from the map
        /// therefore leaves that property at its default instead of failing.
        /// </summary>
        protected override AlphascheinPositionZuschlagPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new AlphascheinPositionZuschlagPoco(); 
			// The key-only placeholders are created first, so that the foreign-key branches below
			// can fill in their Id. A placeholder stays with its default Id when its ordinal is
			// missing.
			poco.Position = new AlphascheinPositionPoco()
			                {
			                	IsKeyOnly = true
							};
			poco.FreigegebenDurch = new UserPoco()
			                        {
			                        	IsKeyOnly = true
							};
			if (ordinals.Id.HasValue) {
				// GetFieldValue<int> throws on a database NULL, so Id, TypZuschlag, NettoWert and
				// IstAnwendbar are expected never to be NULL.
				poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
			}
			if (ordinals.Position_Id.HasValue && poco.Position != null) {
				var _position_IdVal = reader.GetValue(ordinals.Position_Id.Value);
				if (_position_IdVal != null && _position_IdVal != DBNull.Value)
				{
                    poco.Position.Id = (int) _position_IdVal;
				}
				else 
				{
					// A NULL foreign key yields a null Position rather than a placeholder with Id
					// 0, so callers can tell "no position" apart from a key.
					poco.Position = null;
				}
			}
			if (ordinals.TypZuschlag.HasValue ) {
                // The stored integer is cast directly to ZuschlagTyp. Any value without a matching
                // enum member still passes through unchanged.
                poco.TypZuschlag = (ZuschlagTyp) reader.GetFieldValue<int>(ordinals.TypZuschlag.Value);
			}
			if (ordinals.Bezeichnung.HasValue ) {
                // CheckForDBNull is used for the nullable columns Bezeichnung, FreigegebenAm and
                // FreigabeBemerkung, so NULL in the database maps to null in the poco.
                poco.Bezeichnung = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.Bezeichnung.Value);
			}
			if (ordinals.NettoWert.HasValue ) {
                poco.NettoWert = reader.GetFieldValue<decimal>(ordinals.NettoWert.Value);
			}
			if (ordinals.FreigegebenDurch_Id.HasValue && poco.FreigegebenDurch != null) {
				var _freigegebenDurch_IdVal = reader.GetValue(ordinals.FreigegebenDurch_Id.Value);
				if (_freigegebenDurch_IdVal != null && _freigegebenDurch_IdVal != DBNull.Value)
				{
                    poco.FreigegebenDurch.Id = (int) _freigegebenDurch_IdVal;
				}
				else 
				{
					poco.FreigegebenDurch = null;
				}
			}
			if (ordinals.FreigegebenAm.HasValue ) {
                poco.FreigegebenAm = DataReaderValueTools.CheckForDBNull<DateTime?>(reader, ordinals.FreigegebenAm.Value);
			}
			if (ordinals.FreigabeBemerkung.HasValue ) {
                poco.FreigabeBemerkung = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.FreigabeBemerkung.Value);
			}
			if (ordinals.IstAnwendbar.HasValue ) {
                poco.IstAnwendbar = reader.GetFieldValue<bool>(ordinals.IstAnwendbar.Value);
			}
            return poco; 
        }
        
        public void Insert(AlphascheinPositionZuschlagPoco poco)
        {
			// OUTPUT INSERTED.[Id] returns the identity value the database generated, so the
			// command is run as a reader instead of a non-query. Id itself is not part of the
			// column list.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [AlphascheinPositionZuschlag](" +
				"[Position_Id]" + ", [TypZuschlag]" + ", [Bezeichnung]" + ", [NettoWert]" + ", " +
				"[FreigegebenDurch_Id]" + ", [FreigegebenAm]" + ", [FreigabeBemerkung]" + ", [IstAnwendbar]) OUTPUT " +
				"INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				// The eight parameters must be added in the same order as the columns in the
				// statement, because OleDb binds the ? markers by position.
				cmd.Parameters.Add("[Position_Id]", OleDbType.Integer).Value =poco.Position?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[TypZuschlag]", OleDbType.Integer).Value = (int)poco.TypZuschlag;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value =poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add(
					new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15)
					{
						Value = poco.NettoWert,
						Precision = 15,
						Scale = 2
					});
				cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value =poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value =poco.FreigegebenAm ?? (object)DBNull.Value;
				cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value =poco.FreigabeBemerkung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[IstAnwendbar]", OleDbType.Boolean).Value =poco.IstAnwendbar;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using (var reader = cmd.ExecuteReader())
				{
					reader.Read();
					// Writes the generated key back into the passed poco, so the caller can use
					// poco.Id right after the insert.
					poco.Id = reader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Prepares one command and then only swaps the parameter values for each poco, sending one
		/// insert per element. The returned count equals the number of pocos processed. If an
		/// insert fails partway, the earlier rows have already been executed.
		/// </summary>
		public int Insert(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [AlphascheinPositionZuschlag](" +
				"[Position_Id]" + ", [TypZuschlag]" + ", [Bezeichnung]" + ", [NettoWert]" + ", " +
				"[FreigegebenDurch_Id]" + ", [FreigegebenAm]" + ", [FreigabeBemerkung]" + ", [IstAnwendbar]) OUTPUT " +
				"INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				// Parameters are declared without values here, and their values are set per poco
				// inside the loop. The declaration order must match the ? order in the statement.
				cmd.Parameters.Add("[Position_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[TypZuschlag]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
				cmd.Parameters.Add(
					new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15)
					{
						Precision = 15,
						Scale = 2
					});
				cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
				cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
				cmd.Parameters.Add("[IstAnwendbar]", OleDbType.Boolean);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Position_Id]"].Value =poco.Position?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[TypZuschlag]"].Value = (int)poco.TypZuschlag;
					cmd.Parameters["[Bezeichnung]"].Value =poco.Bezeichnung ?? (object)DBNull.Value;
					cmd.Parameters["[NettoWert]"].Value = poco.NettoWert;
					cmd.Parameters["[FreigegebenDurch_Id]"].Value =poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[FreigegebenAm]"].Value =poco.FreigegebenAm ?? (object)DBNull.Value;
					cmd.Parameters["[FreigabeBemerkung]"].Value =poco.FreigabeBemerkung ?? (object)DBNull.Value;
					cmd.Parameters["[IstAnwendbar]"].Value =poco.IstAnwendbar;
					using (var reader = cmd.ExecuteReader())
					{
						reader.Read();
						// Each poco receives its own generated Id from the OUTPUT row of its own
						// execution.
						poco.Id = reader.GetInt32(0);
					}
					result++;
				}
			}
			return result;
		}
        
		/// <summary>
		/// Overwrites every column except Id for the row matching poco.Id. It returns false when no
		/// row has that Id.
		/// </summary>
		public bool Update(
			AlphascheinPositionZuschlagPoco poco)
		{
			using (var cmd =  _cmdFactory.CreateOleDbCommand(
				"Update [AlphascheinPositionZuschlag] Set " +
				"[Position_Id]=?" + ", [TypZuschlag]=?" + ", [Bezeichnung]=?" + ", [NettoWert]=?" + ", " +
				"[FreigegebenDurch_Id]=?" + ", [FreigegebenAm]=?" + ", [FreigabeBemerkung]=?" + ", " +
				"[IstAnwendbar]=?" + "\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Position_Id]", OleDbType.Integer).Value =poco.Position?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[TypZuschlag]", OleDbType.Integer).Value = (int)poco.TypZuschlag;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value =poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add(
					new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15)
					{
						Value = poco.NettoWert,
						Precision = 15,
						Scale = 2
					});
				cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value =poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value =poco.FreigegebenAm ?? (object)DBNull.Value;
				cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value =poco.FreigabeBemerkung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[IstAnwendbar]", OleDbType.Boolean).Value =poco.IstAnwendbar;
				// [Id] is added last because its ? is the final marker, in the WHERE clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return cmd.ExecuteNonQuery() > 0;
			}
		}
		
		/// <summary>
		/// Reuses one prepared command across all pocos. The result counts only those whose Id
		/// matched a row, so Ids that do not exist lower the total.
		/// </summary>
		public int Update(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
		{
			int result = 0;
			using (var cmd =  _cmdFactory.CreateOleDbCommand(
				"Update [AlphascheinPositionZuschlag] Set " +
				"[Position_Id]=?" + ", [TypZuschlag]=?" + ", [Bezeichnung]=?" + ", [NettoWert]=?" + ", " +
				"[FreigegebenDurch_Id]=?" + ", [FreigegebenAm]=?" + ", [FreigabeBemerkung]=?" + ", " +
				"[IstAnwendbar]=?" + "\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Position_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[TypZuschlag]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
				cmd.Parameters.Add(
					new OleDbParameter("[NettoWert]", OleDbType.Decimal, 15)
					{
						Precision = 15,
						Scale = 2
					});
				cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
				cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
				cmd.Parameters.Add("[IstAnwendbar]", OleDbType.Boolean);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Position_Id]"].Value =poco.Position?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[TypZuschlag]"].Value = (int)poco.TypZuschlag;
					cmd.Parameters["[Bezeichnung]"].Value =poco.Bezeichnung ?? (object)DBNull.Value;
					cmd.Parameters["[NettoWert]"].Value = poco.NettoWert;
					cmd.Parameters["[FreigegebenDurch_Id]"].Value =poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[FreigegebenAm]"].Value =poco.FreigegebenAm ?? (object)DBNull.Value;
					cmd.Parameters["[FreigabeBemerkung]"].Value =poco.FreigabeBemerkung ?? (object)DBNull.Value;
					cmd.Parameters["[IstAnwendbar]"].Value =poco.IstAnwendbar;
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						result++;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Deletes by Id only and ignores the affected-row count, so deleting a row that does not
		/// exist is silently accepted.
		/// </summary>
		public void Delete(AlphascheinPositionZuschlagPoco poco)
		{                  
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AlphascheinPositionZuschlag]" + "\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns how many of the given Ids actually removed a row.
		/// </summary>
		public int Delete(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AlphascheinPositionZuschlag]" + "\r\n  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						result++;
			}
				}
			}
			return result;
		}                  
		
		/// <summary>
		/// Has no WHERE clause and removes every row of the table.
		/// </summary>
		public void DeleteAll()
		{                  
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AlphascheinPositionZuschlag]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}                  
		
		private List<AlphascheinPositionZuschlagPoco> ReadAllFromCmdPostProcessRelations(
		    List<AlphascheinPositionZuschlagPoco> result, bool includeRelations)
		{
			return result;
		}

        /// <summary>
        /// An empty list returns without touching the database. Otherwise a single statement sets
        /// the approver and the approval date on all listed rows. For example, Ids 4, 7 and 9
        /// produce "IN (4,7,9)".
        /// </summary>
        public void UpdateFreigabe(List<AlphascheinPositionZuschlagPoco> alphascheinZuschlagToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
			if (alphascheinZuschlagToUpdate.Any())
			{
				// The Ids are ints, so the IN list contains only digits and commas, built with the
				// current culture's integer formatting.
				string ids = string.Join(",", alphascheinZuschlagToUpdate.Select(a => a.Id.ToString()));
				using (var cmd = _cmdFactory.CreateOleDbCommand("Update [AlphascheinPositionZuschlag] Set [FreigegebenDurch_Id]=?, [FreigegebenAm]=? Where [Id] IN (" + ids + ")"))
				{
					cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = freigegebenDurch?.Id ?? (object)DBNull.Value;
					// A null freigabeDatum writes DBNull, which clears the approval date for all
					// the listed rows.
					cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = freigabeDatum != null ? (object)freigabeDatum : DBNull.Value;
					cmd.CommandType = CommandType.Text;
					cmd.Prepare();

					cmd.ExecuteNonQuery();
				}

				// The in-memory pocos are updated only after ExecuteNonQuery returns. If the
				// statement throws, the objects keep their old approval values.
				foreach (var zuschlag in alphascheinZuschlagToUpdate)
				{
					zuschlag.FreigegebenAm = freigabeDatum;
					zuschlag.FreigegebenDurch = freigegebenDurch;
                }
			}
		}

        /// <summary>
        /// Maps each column to its position in the reader. A null entry means the column is not
        /// selected, and ReaderToPoco then skips that property.
        /// </summary>
        public struct ColumnOrdinals
		{
			public int? Id;
			public int? Position_Id;
			public int? TypZuschlag;
			public int? Bezeichnung;
			public int? NettoWert;
			public int? FreigegebenDurch_Id;
			public int? FreigegebenAm;
			public int? FreigabeBemerkung;
			public int? IstAnwendbar;
			/// <summary>
			/// Max ignores nulls. With the default map it yields 8, and when every entry is null it
			/// falls back to -1.
			/// </summary>
			public int MaxOrdinal => new int?[]
			    {
			    	Id, Position_Id, TypZuschlag, Bezeichnung, NettoWert, FreigegebenDurch_Id, FreigegebenAm, FreigabeBemerkung, IstAnwendbar
			    }.Max() ?? -1;
			public int MinOrdinal => new int?[]
			    {
			    	Id, Position_Id, TypZuschlag, Bezeichnung, NettoWert, FreigegebenDurch_Id, FreigegebenAm, FreigabeBemerkung, IstAnwendbar
			    }.Min() ?? -1;
		}

        /// <summary>
        /// Set once in the constructor and used by every query and command this class creates.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
	}
}
