/*
 * Maps rows of the Absatzstatistik table to and from AbsatzstatistikPoco objects over OLE DB. Each
 * row holds a key, a session foreign key, a PZN, a year and twelve nullable month values. Every
 * statement runs on a command from the factory passed to the constructor. Reads go through
 * ReadAllFromCmd, which turns each row into a poco with ReaderToPoco, using a ColumnOrdinals map
 * that says which reader position holds which column. Writes bind positional "?" placeholders, so
 * parameters must be added in exactly the order the SQL text lists them. Batch methods prepare one
 * command and rebind its values for each item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Obleza.DB;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using System.Linq;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	/// <summary>
	/// Configuration class to provide more details of the "Absatzstatistik
	/// " table.<br />
	/// Ermöglicht eine Übersicht über getätigte Absätze einer Aktion im
	/// Wichtung auf die jeweiligen PZN im Monatsverlauf
	/// </summary>
	public sealed class AbsatzstatistikDao
		: DaoBaseRange<AbsatzstatistikPoco, AbsatzstatistikDao.ColumnOrdinals>,
		IAbsatzstatistikDao
	{ 
		#region TableInfo

		/// <summary>
		/// Bracketed table name returned by Table and used to build _joinedSelectTables. The
		/// Insert, Update and Delete statements spell [Absatzstatistik] out literally, so a rename
		/// must change those strings as well.
		/// </summary>
		private const string _table = "[Absatzstatistik]";
		/// <summary />
		public override string Table
		{
			get { return _table; }
		}

		/// <summary>
		/// Set to "a" in the constructor. The Where clauses in FindOneByKey and
		/// FindByFKeyZuAktionenSession prefix their columns with it, so it must stay equal to the
		/// alias written into _joinedSelectTables.
		/// </summary>
		private readonly string _tableQualifier;
		/// <summary />
		public override string TableQualifier
		{
			get { return _tableQualifier; }
		}

		/// <summary>
		/// Built in the constructor as Table, a space and the qualifier, giving "[Absatzstatistik]
		/// a".
		/// </summary>
		private readonly string _joinedSelectTables;
		/// <summary />
		public override string JoinedSelectTables
		{
			get { return _joinedSelectTables; }
		}

		/// <summary>
		/// The order of these columns fixes the reader positions recorded in
		/// _defaultSelectColumnsOrdinals, Id at 0 through Monat12 at 15. Reordering, adding or
		/// removing a column here means renumbering that map.
		/// </summary>
		private const string _defaultSelectColumns = "" // must be static constant SQL compile-time constants.
			+"[Id], [ZuAktionenSession_Id], [PZN], [Jahr]" // Non-Nullable fields.
			+", [Monat01], [Monat02], [Monat03], [Monat04], [Monat05]" // Nullable field.
			+", [Monat06], [Monat07], [Monat08], [Monat09], [Monat10]" // Nullable field.
			+", [Monat11], [Monat12]" // Nullable field.
		;
		/// <summary />
		public override string DefaultSelectColumns
		{
			get { return _defaultSelectColumns; }
		}

		/// <summary>
		/// The constructor derives this from _defaultSelectColumns by replacing every "[" with
		/// "a.[". For example, "[Id], [PZN]" becomes "a.[Id], a.[PZN]".
		/// </summary>
		private readonly string _joinedSelectColumns;
		/// <summary />
		public override string JoinedSelectColumns
		{
			get { return _joinedSelectColumns; }
		}

		private readonly int _defaultJoinedSelectMaxOrdinal;

		#region IColumnParamAccessors

		/// <summary>
		/// Each Add helper appends one OleDbType.Integer parameter and names it after its bracketed
		/// column unless a name is given. OLE DB matches "?" placeholders by position, so callers
		/// must invoke these helpers in the same order the SQL lists the columns.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
		internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer); }
		internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer); }
		internal static OleDbParameter AddJahr(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Jahr]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat01(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat01]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat02(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat02]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat03(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat03]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat04(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat04]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat05(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat05]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat06(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat06]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat07(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat07]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat08(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat08]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat09(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat09]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat10(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat10]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat11(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat11]", OleDbType.Integer); }
		internal static OleDbParameter AddMonat12(OleDbParameterCollection dbParams, string paramName = null)
		{ return dbParams.Add(paramName ?? "[Monat12]", OleDbType.Integer); }

		#endregion
		#endregion

		#region Ordinals

		/// <summary />
		public struct ColumnOrdinals
		{
			/// <summary>
			/// Each field holds the reader position of its column, or null when the select doesn't
			/// contain that column. ReaderToPoco skips every property whose ordinal is null.
			/// </summary>
			public int? Id;
			public int? ZuAktionenSession_Id;
			public int? PZN;
			public int? Jahr;
			public int? Monat01;
			public int? Monat02;
			public int? Monat03;
			public int? Monat04;
			public int? Monat05;
			public int? Monat06;
			public int? Monat07;
			public int? Monat08;
			public int? Monat09;
			public int? Monat10;
			public int? Monat11;
			public int? Monat12;

			/// <summary />
			public int MaxOrdinal
			{
				get
				{
					// Max over int? ignores nulls and yields null only when every ordinal is null,
					// which the ?? turns into -1. With the default map the result is 15, the
					// position of Monat12.
					return new int?[] { Id, ZuAktionenSession_Id, PZN, Jahr, Monat01, Monat02, Monat03, Monat04, Monat05, Monat06, Monat07, Monat08, Monat09, Monat10, Monat11, Monat12 }.Max() ?? -1;
				}
			}

			/// <summary />
			public int MinOrdinal
			{
				get
				{
					// Same pattern as MaxOrdinal. With the default map the result is 0, from Id,
					// and with no ordinals set it is -1.
					return new int?[] { Id, ZuAktionenSession_Id, PZN, Jahr, Monat01, Monat02, Monat03, Monat04, Monat05, Monat06, Monat07, Monat08, Monat09, Monat10, Monat11, Monat12 }.Min() ?? -1;
				}
			}
		}

		/// <summary>
		/// Positions that match the column order in _defaultSelectColumns: four key and data
		/// columns at 0 to 3, then the twelve months at 4 to 15.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{
			Id = 0, ZuAktionenSession_Id = 1, PZN = 2, Jahr = 3,
			Monat01 = 4, Monat02 = 5, Monat03 = 6, Monat04 = 7, Monat05 = 8,
			Monat06 = 9, Monat07 = 10, Monat08 = 11, Monat09 = 12, Monat10 = 13,
			Monat11 = 14, Monat12 = 15
		};

		/// <summary />
		public override ColumnOrdinals DefaultSelectOrdinals
		{
			get { return _defaultSelectColumnsOrdinals; }
		}

		/// <summary />
		public override int DefaultSelectMaxOrdinal
		{
			// Computed from the default map on each access, so it evaluates to 15.
			get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
		}

		/// <summary />
		public override int DefaultJoinedSelectMaxOrdinal
		{
			get { return _defaultJoinedSelectMaxOrdinal; }
		}

		protected readonly IntPtr DefaultJoinedSelectOtherOrdinals;

		/// <summary />
		public Action<OleDbDataReader, AbsatzstatistikPoco, IntPtr> JoinedSelectReading { get; }

		#endregion

		#region ForeignKeys
		/// <summary>
		/// DoFindByKey groups the keys into batches of this size. Within a batch each key still
		/// goes through its own FindOneByKey call, so one query runs per key.
		/// </summary>
		private const int _findByKeyBatchSize = 500; // SQL-SERVER: max signals limit for query parameters.
		#endregion

		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		/// <summary>
		/// Throws ArgumentNullException on a null factory before any field is set. The remaining
		/// assignments fill the joined table and column strings that the select helpers read.
		/// </summary>
		public AbsatzstatistikDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			if (oleDbCmdFactory == null) throw new ArgumentNullException(nameof(oleDbCmdFactory));
			_cmdFactory = oleDbCmdFactory;
			_tableQualifier = "a";
			// Reads the TableQualifier property, which returns _tableQualifier. The assignment
			// above must therefore run first, or the result would be "[Absatzstatistik] " with no
			// alias.
			_joinedSelectTables = Table+" "+TableQualifier;
			_joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier+".[");


			#region Insert other finds to JoinedTables
			// Left null. ReadAllFromCmd never invokes it, because GetJoinedOrdinals returns null
			// and the HasValue check fails.
			JoinedSelectReading=null;
			#endregion
		}

		/// <summary>
		/// Returns null, so no extra joined ordinals are reported. The out value is
		/// ordinals.MaxOrdinal, which is 15 for the default map. ReadAllFromCmd hands it to
		/// readCustomColumns as the last standard column position.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal; // Simply all other ordinals are for relations. just return the MaxOrdinal veluae.
			return null;
		}

		/// <summary />
		protected override ICollection<AbsatzstatistikPoco> DoReadAll(
			bool includeRelations)
		{
			// Select with no Where clause, so every row of the table is read. ReadAllFromCmd
			// returns a filled List before the using block disposes the command.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations)
				+ " From " + SelectTables(includeRelations)
			))
				return ReadAllFromCmd(cmd, includeRelations);
		}

		/// <summary />
		public override AbsatzstatistikPoco FindOneByKey(
			AbsatzstatistikPoco poco, bool includeRelations = true)
		{
			// Only poco.Id is used from the argument. SingleOrDefault gives null when no row has
			// that Id and throws if more than one row does.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations)
				+ " From " + SelectTables(includeRelations)
				+ "\r\n Where " + TableQualifier + ".[Id]=?"
			))
			{
				// Binds the single placeholder in the Where clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary />
		protected override ICollection<AbsatzstatistikPoco> DoFindByKey(
			IEnumerable<AbsatzstatistikPoco> primaryKeys, bool includeRelations)
		{
			// Results follow the order of the input keys. A key with no matching row adds a null
			// entry, because FindOneByKey returns null for it.
			var allResults = new List<AbsatzstatistikPoco>();
			foreach (var pkBatch in primaryKeys.Batch(_findByKeyBatchSize))
				foreach (var pk in pkBatch)
					allResults.Add(FindOneByKey(pk, includeRelations));
			return allResults;
		}

		/// <summary />
		public ICollection<AbsatzstatistikPoco> FindByFKeyZuAktionenSession(
			AktionenSessionPoco foreignKey, bool includeRelations)
		{
			// From Columns:
			// ZuAktionenSession_Id -> AktionenSession.Id [0..1]:1
			var poco = new AbsatzstatistikPoco {ZuAktionenSession = foreignKey};

			// The foreign key is wrapped in a poco above so this method can use the same
			// null-checking bind expression as Insert and Update.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Select " + SelectColumns(includeRelations)
				+ " From " + SelectTables(includeRelations)
				+ "\r\n Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"
			))
			{
				// A null foreign key, or one with a null Id, is bound as DBNull.Value. Under SQL
				// Server's default ANSI_NULLS behaviour, "=NULL" matches no row, so the result is
				// then empty.
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id != null ? (object)poco.ZuAktionenSession.Id : DBNull.Value;

				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary />
		protected override List<AbsatzstatistikPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd,
			bool includeRelations,
			ColumnOrdinals ordinals, Action<OleDbDataReader, AbsatzstatistikPoco, int> readCustomColumns = null)
		{
			// Rows are appended in the order the reader returns them.
			var result = new List<AbsatzstatistikPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				// The joined ordinals and the custom column position are computed once per
				// command, not once per row.
				IntPtr? OtherJoinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var customJoinedOrdinal);
				while (reader.Read())
				{
					var thisPoco = ReaderToPoco(reader, includeRelations, ordinals);
					if (thisPoco != null)
					{
						// POST processing for Custom defined relations like 'References'.
						if (includeRelations && OtherJoinedOrdinals.HasValue)
							JoinedSelectReading(reader, thisPoco, OtherJoinedOrdinals.Value);

						// The callback receives customJoinedOrdinal, which is ordinals.MaxOrdinal,
						// 15 with the default map. Any extra columns a caller selects therefore
						// start after that position.
						readCustomColumns?.Invoke(reader, thisPoco, customJoinedOrdinal);

						result.Add(thisPoco);
					}
				}
			}
			// The post-processing step returns the list unchanged, so the caller gets this same
			// list.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		/// <summary />
		protected override AbsatzstatistikPoco ReaderToPoco(OleDbDataReader reader,
			ColumnOrdinals ordinals)
		{
			// A new poco is built for every row. Only the columns with a non-null ordinal are
			// copied into it.
			var poco = new AbsatzstatistikPoco();
			// The session starts as a key-only placeholder so that its Id can be filled in below.
			// If the foreign key column holds DB null, the placeholder is replaced by null. If
			// that column isn't selected, the placeholder is kept with its Id unset.
			poco.ZuAktionenSession = new AktionenSessionPoco{IsKeyOnly=true};
			// GetFieldValue<int> throws on DB null, so Id, PZN and Jahr are read on the assumption
			// that those columns never hold NULL.
			if (ordinals.Id != null) poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
			if (ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
			{
				var val = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
				// The (int) cast unboxes, so it works only when the provider returns an Int32. Any
				// other numeric type throws InvalidCastException.
				if (val != null && val != DBNull.Value) poco.ZuAktionenSession.Id = (int)val;
				else poco.ZuAktionenSession = null;
			}

			if (ordinals.PZN != null) poco.PZN = reader.GetFieldValue<int>(ordinals.PZN.Value);
			if (ordinals.Jahr != null) poco.Jahr = reader.GetFieldValue<int>(ordinals.Jahr.Value);
			// The month columns accept NULL, so they are read as int? through the helper instead
			// of with GetFieldValue<int>.
			if (ordinals.Monat01 != null) poco.Monat01 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat01.Value);
			if (ordinals.Monat02 != null) poco.Monat02 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat02.Value);
			if (ordinals.Monat03 != null) poco.Monat03 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat03.Value);
			if (ordinals.Monat04 != null) poco.Monat04 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat04.Value);
			if (ordinals.Monat05 != null) poco.Monat05 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat05.Value);
			if (ordinals.Monat06 != null) poco.Monat06 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat06.Value);
			if (ordinals.Monat07 != null) poco.Monat07 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat07.Value);
			if (ordinals.Monat08 != null) poco.Monat08 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat08.Value);
			if (ordinals.Monat09 != null) poco.Monat09 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat09.Value);
			if (ordinals.Monat10 != null) poco.Monat10 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat10.Value);
			if (ordinals.Monat11 != null) poco.Monat11 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat11.Value);
			if (ordinals.Monat12 != null) poco.Monat12 = DataReaderValueTools.CheckForDBNull<int?>(reader, ordinals.Monat12.Value);
			return poco;
		}

		/// <summary />
		public void Insert(AbsatzstatistikPoco poco)
		{
			// Id is not in the insert list. The OUTPUT INSERTED.[Id] clause returns the generated
			// key as a one-row result, which is read back into poco.Id below.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [Absatzstatistik]("
					+"[ZuAktionenSession_Id]" // FK: ZuAktionenSession=AktionenSession [0..1]:1
					+", [PZN]" // Non-Nullable field.
					+", [Jahr]" // Non-Nullable field.
					+", [Monat01]" // Nullable field.
					+", [Monat02]" // Nullable field.
					+", [Monat03]" // Nullable field.
					+", [Monat04]" // Nullable field.
					+", [Monat05]" // Nullable field.
					+", [Monat06]" // Nullable field.
					+", [Monat07]" // Nullable field.
					+", [Monat08]" // Nullable field.
					+", [Monat09]" // Nullable field.
					+", [Monat10]" // Nullable field.
					+", [Monat11]" // Nullable field.
					+", [Monat12]" // Nullable field.
				+") OUTPUT INSERTED.[Id] Values (?"
					+", ?, ?" // Non-Nullable fields.
					+", ?, ?, ?, ?, ?" // Nullable fields.
					+", ?, ?, ?, ?, ?" // Nullable fields.
					+", ?, ?" // Nullable fields.
				+")"
			))
			{
				// The parameters are added in the same order as the column list: 1 foreign key, 2
				// non-nullable and 12 month values, 15 in total for the 15 placeholders.
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id != null ? (object)poco.ZuAktionenSession.Id : DBNull.Value;
				cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
				cmd.Parameters.Add("[Jahr]", OleDbType.Integer).Value = poco.Jahr;
				// A null month is bound as DBNull.Value, which ADO.NET sends to the database as
				// SQL NULL.
				cmd.Parameters.Add("[Monat01]", OleDbType.Integer).Value = poco.Monat01 != null ? (object)poco.Monat01 : DBNull.Value;
				cmd.Parameters.Add("[Monat02]", OleDbType.Integer).Value = poco.Monat02 != null ? (object)poco.Monat02 : DBNull.Value;
				cmd.Parameters.Add("[Monat03]", OleDbType.Integer).Value = poco.Monat03 != null ? (object)poco.Monat03 : DBNull.Value;
				cmd.Parameters.Add("[Monat04]", OleDbType.Integer).Value = poco.Monat04 != null ? (object)poco.Monat04 : DBNull.Value;
				cmd.Parameters.Add("[Monat05]", OleDbType.Integer).Value = poco.Monat05 != null ? (object)poco.Monat05 : DBNull.Value;
				cmd.Parameters.Add("[Monat06]", OleDbType.Integer).Value = poco.Monat06 != null ? (object)poco.Monat06 : DBNull.Value;
				cmd.Parameters.Add("[Monat07]", OleDbType.Integer).Value = poco.Monat07 != null ? (object)poco.Monat07 : DBNull.Value;
				cmd.Parameters.Add("[Monat08]", OleDbType.Integer).Value = poco.Monat08 != null ? (object)poco.Monat08 : DBNull.Value;
				cmd.Parameters.Add("[Monat09]", OleDbType.Integer).Value = poco.Monat09 != null ? (object)poco.Monat09 : DBNull.Value;
				cmd.Parameters.Add("[Monat10]", OleDbType.Integer).Value = poco.Monat10 != null ? (object)poco.Monat10 : DBNull.Value;
				cmd.Parameters.Add("[Monat11]", OleDbType.Integer).Value = poco.Monat11 != null ? (object)poco.Monat11 : DBNull.Value;
				cmd.Parameters.Add("[Monat12]", OleDbType.Integer).Value = poco.Monat12 != null ? (object)poco.Monat12 : DBNull.Value;

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using(var reader = cmd.ExecuteReader())
				{
					// The OUTPUT clause yields one row for the single inserted row, and its column
					// 0 is the new Id.
					reader.Read();
					poco.Id = reader.GetInt32(0); // AutoGeneratedKeyColumnOrdinal=0.
				}
			}
		}

		/// <summary />
		public int Insert(IEnumerable<AbsatzstatistikPoco> pocos)
		{
			// Counts every poco whose insert completed, since each execution inserts one row. If
			// one item throws, the loop ends with the earlier items already written and their Ids
			// set.
			var countAffectedRows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Insert into [Absatzstatistik]("
					+"[ZuAktionenSession_Id]" // FK: ZuAktionenSession=AktionenSession [0..1]:1
					+", [PZN]" // Non-Nullable field.
					+", [Jahr]" // Non-Nullable field.
					+", [Monat01]" // Nullable field.
					+", [Monat02]" // Nullable field.
					+", [Monat03]" // Nullable field.
					+", [Monat04]" // Nullable field.
					+", [Monat05]" // Nullable field.
					+", [Monat06]" // Nullable field.
					+", [Monat07]" // Nullable field.
					+", [Monat08]" // Nullable field.
					+", [Monat09]" // Nullable field.
					+", [Monat10]" // Nullable field.
					+", [Monat11]" // Nullable field.
					+", [Monat12]" // Nullable field.
				+") OUTPUT INSERTED.[Id] Values (?"
					+", ?, ?" // Non-Nullable fields.
					+", ?, ?, ?, ?, ?" // Nullable fields.
					+", ?, ?, ?, ?, ?" // Nullable fields.
					+", ?, ?" // Nullable fields.
				+")"
			))
			{
				// The parameters are added once, without values, in placeholder order. The loop
				// sets their values by name, so the names act only as lookup keys.
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[PZN]", OleDbType.Integer);
				cmd.Parameters.Add("[Jahr]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat01]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat02]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat03]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat04]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat05]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat06]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat07]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat08]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat09]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat10]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat11]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat12]", OleDbType.Integer);

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// Each poco reuses the prepared command, and only the parameter values change
				// between executions.
				foreach (var poco in pocos)
				{
					cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id != null ? (object)poco.ZuAktionenSession.Id : DBNull.Value;
					cmd.Parameters["[PZN]"].Value = poco.PZN;
					cmd.Parameters["[Jahr]"].Value = poco.Jahr;
					cmd.Parameters["[Monat01]"].Value = poco.Monat01 != null ? (object)poco.Monat01 : DBNull.Value;
					cmd.Parameters["[Monat02]"].Value = poco.Monat02 != null ? (object)poco.Monat02 : DBNull.Value;
					cmd.Parameters["[Monat03]"].Value = poco.Monat03 != null ? (object)poco.Monat03 : DBNull.Value;
					cmd.Parameters["[Monat04]"].Value = poco.Monat04 != null ? (object)poco.Monat04 : DBNull.Value;
					cmd.Parameters["[Monat05]"].Value = poco.Monat05 != null ? (object)poco.Monat05 : DBNull.Value;
					cmd.Parameters["[Monat06]"].Value = poco.Monat06 != null ? (object)poco.Monat06 : DBNull.Value;
					cmd.Parameters["[Monat07]"].Value = poco.Monat07 != null ? (object)poco.Monat07 : DBNull.Value;
					cmd.Parameters["[Monat08]"].Value = poco.Monat08 != null ? (object)poco.Monat08 : DBNull.Value;
					cmd.Parameters["[Monat09]"].Value = poco.Monat09 != null ? (object)poco.Monat09 : DBNull.Value;
					cmd.Parameters["[Monat10]"].Value = poco.Monat10 != null ? (object)poco.Monat10 : DBNull.Value;
					cmd.Parameters["[Monat11]"].Value = poco.Monat11 != null ? (object)poco.Monat11 : DBNull.Value;
					cmd.Parameters["[Monat12]"].Value = poco.Monat12 != null ? (object)poco.Monat12 : DBNull.Value;

					// Disposing the reader after each item frees the command for the next
					// execution.
					using(var reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0); // AutoGeneratedKeyColumnOrdinal=0.
					}
					countAffectedRows++;
				}
			}
			return countAffectedRows;
		}

		/// <summary />
		public bool Update(AbsatzstatistikPoco poco)
		{
			// Overwrites every data column, including writing NULL for null months. The Id
			// parameter is added last because its placeholder sits in the Where clause.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Update [Absatzstatistik] Set [ZuAktionenSession_Id]=?, [PZN]=?, [Jahr]=?, [Monat01]=?, [Monat02]=?, [Monat03]=?, [Monat04]=?, [Monat05]=?, [Monat06]=?, [Monat07]=?, [Monat08]=?, [Monat09]=?, [Monat10]=?, [Monat11]=?, [Monat12]=?\r\n  Where [Id]=?"
			))
			{
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id != null ? (object)poco.ZuAktionenSession.Id : DBNull.Value;
				cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
				cmd.Parameters.Add("[Jahr]", OleDbType.Integer).Value = poco.Jahr;
				cmd.Parameters.Add("[Monat01]", OleDbType.Integer).Value = poco.Monat01 != null ? (object)poco.Monat01 : DBNull.Value;
				cmd.Parameters.Add("[Monat02]", OleDbType.Integer).Value = poco.Monat02 != null ? (object)poco.Monat02 : DBNull.Value;
				cmd.Parameters.Add("[Monat03]", OleDbType.Integer).Value = poco.Monat03 != null ? (object)poco.Monat03 : DBNull.Value;
				cmd.Parameters.Add("[Monat04]", OleDbType.Integer).Value = poco.Monat04 != null ? (object)poco.Monat04 : DBNull.Value;
				cmd.Parameters.Add("[Monat05]", OleDbType.Integer).Value = poco.Monat05 != null ? (object)poco.Monat05 : DBNull.Value;
				cmd.Parameters.Add("[Monat06]", OleDbType.Integer).Value = poco.Monat06 != null ? (object)poco.Monat06 : DBNull.Value;
				cmd.Parameters.Add("[Monat07]", OleDbType.Integer).Value = poco.Monat07 != null ? (object)poco.Monat07 : DBNull.Value;
				cmd.Parameters.Add("[Monat08]", OleDbType.Integer).Value = poco.Monat08 != null ? (object)poco.Monat08 : DBNull.Value;
				cmd.Parameters.Add("[Monat09]", OleDbType.Integer).Value = poco.Monat09 != null ? (object)poco.Monat09 : DBNull.Value;
				cmd.Parameters.Add("[Monat10]", OleDbType.Integer).Value = poco.Monat10 != null ? (object)poco.Monat10 : DBNull.Value;
				cmd.Parameters.Add("[Monat11]", OleDbType.Integer).Value = poco.Monat11 != null ? (object)poco.Monat11 : DBNull.Value;
				cmd.Parameters.Add("[Monat12]", OleDbType.Integer).Value = poco.Monat12 != null ? (object)poco.Monat12 : DBNull.Value;
				// This is the 16th parameter and matches the placeholder after "Where [Id]=".
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// Returns true when at least one row changed. It returns false when no row has
				// that Id.
				return cmd.ExecuteNonQuery() > 0;
			}
		}

		/// <summary />
		public int Update(IEnumerable<AbsatzstatistikPoco> pocos)
		{
			// Only items whose execution affected rows are counted, so an Id that isn't in the
			// table adds nothing.
			var countAffectedRows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Update [Absatzstatistik] Set [ZuAktionenSession_Id]=?, [PZN]=?, [Jahr]=?, [Monat01]=?, [Monat02]=?, [Monat03]=?, [Monat04]=?, [Monat05]=?, [Monat06]=?, [Monat07]=?, [Monat08]=?, [Monat09]=?, [Monat10]=?, [Monat11]=?, [Monat12]=?\r\n  Where [Id]=?"
			))
			{
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[PZN]", OleDbType.Integer);
				cmd.Parameters.Add("[Jahr]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat01]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat02]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat03]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat04]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat05]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat06]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat07]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat08]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat09]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat10]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat11]", OleDbType.Integer);
				cmd.Parameters.Add("[Monat12]", OleDbType.Integer);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// The values are rebound for each poco on the same prepared command. The Id
				// parameter selects which row its values overwrite.
				foreach (var poco in pocos)
				{
					cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id != null ? (object)poco.ZuAktionenSession.Id : DBNull.Value;
					cmd.Parameters["[PZN]"].Value = poco.PZN;
					cmd.Parameters["[Jahr]"].Value = poco.Jahr;
					cmd.Parameters["[Monat01]"].Value = poco.Monat01 != null ? (object)poco.Monat01 : DBNull.Value;
					cmd.Parameters["[Monat02]"].Value = poco.Monat02 != null ? (object)poco.Monat02 : DBNull.Value;
					cmd.Parameters["[Monat03]"].Value = poco.Monat03 != null ? (object)poco.Monat03 : DBNull.Value;
					cmd.Parameters["[Monat04]"].Value = poco.Monat04 != null ? (object)poco.Monat04 : DBNull.Value;
					cmd.Parameters["[Monat05]"].Value = poco.Monat05 != null ? (object)poco.Monat05 : DBNull.Value;
					cmd.Parameters["[Monat06]"].Value = poco.Monat06 != null ? (object)poco.Monat06 : DBNull.Value;
					cmd.Parameters["[Monat07]"].Value = poco.Monat07 != null ? (object)poco.Monat07 : DBNull.Value;
					cmd.Parameters["[Monat08]"].Value = poco.Monat08 != null ? (object)poco.Monat08 : DBNull.Value;
					cmd.Parameters["[Monat09]"].Value = poco.Monat09 != null ? (object)poco.Monat09 : DBNull.Value;
					cmd.Parameters["[Monat10]"].Value = poco.Monat10 != null ? (object)poco.Monat10 : DBNull.Value;
					cmd.Parameters["[Monat11]"].Value = poco.Monat11 != null ? (object)poco.Monat11 : DBNull.Value;
					cmd.Parameters["[Monat12]"].Value = poco.Monat12 != null ? (object)poco.Monat12 : DBNull.Value;
					cmd.Parameters["[Id]"].Value = poco.Id;

					if (cmd.ExecuteNonQuery() > 0)
						countAffectedRows++;
				}
			}
			return countAffectedRows;
		}

		/// <summary />
		public void Delete(AbsatzstatistikPoco poco)
		{
			// Removes the row with poco.Id. The number of affected rows is not reported, so a
			// missing Id goes unnoticed.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [Absatzstatistik]\r\n  Where [Id]=?"
			))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary />
		public int Delete(IEnumerable<AbsatzstatistikPoco> pocos)
		{
			// Counts the items whose Id matched a row, which can be fewer than the number of pocos
			// passed in.
			var countAffectedRows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [Absatzstatistik]\r\n  Where [Id]=?"
			))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;

					if (cmd.ExecuteNonQuery() > 0)
						countAffectedRows++;
				}
			}
			return countAffectedRows;
		}

		/// <summary />
		public void DeleteAll()
		{
			// There is no Where clause, so every row of the table is removed.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [Absatzstatistik]"
			))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}


		#region IsDependentType

		/// <summary>
		/// Called at the end of ReadAllFromCmd. It returns the same list it was given.
		/// </summary>
		private List<AbsatzstatistikPoco> ReadAllFromCmdPostProcessRelations(List<AbsatzstatistikPoco> result, bool includeRelations)
		{
			return result;
		}

		#endregion // IsDependentType.

		/// <summary />
		public int DeleteByFKeyZuAktionenSession(
			AktionenSessionPoco foreignKey)
		{
			// Holds the ExecuteNonQuery result directly, which is the number of rows removed for
			// that session.
			var countAffectedRows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				"Delete From [Absatzstatistik]\r\n  Where [ZuAktionenSession_Id]=?"
			))
			{
				// foreignKey must not be null, because its Id is read without a check.
				// AddWithValue infers the parameter type from the runtime value instead of fixing
				// it to Integer.
				cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
				cmd.CommandType = CommandType.Text;
				countAffectedRows = cmd.ExecuteNonQuery();
			}
			return countAffectedRows;
		}
	}
}
