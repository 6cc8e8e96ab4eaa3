/*
 * Maps rows of the [FibuExportBeleg] table to FibuExportBelegPoco objects and back through OleDb
 * commands from the injected factory. Every statement uses positional "?" placeholders, so
 * parameters are added in the same order the placeholders appear, and their names serve only for
 * lookup within this class. Reads go through ReadAllFromCmd, which turns each row into a poco via
 * ReaderToPoco. In each poco the four foreign keys are key-only related pocos, or null where the
 * column is NULL. Writes turn each null relation into DBNull. Insert reads the generated [Id] back
 * into the poco.
 */
using Obleza.DB.DAO;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;


namespace JALRINIX.Common.Model.DAO.MsSQL
{
	/// <summary>
	/// Data access object for one table with an integer [Id] key and four nullable integer foreign
	/// keys; the nested ColumnOrdinals struct tells the readers where each column sits in a result
	/// row.
	/// </summary>
	public sealed class FibuExportBelegDao : DaoBaseRange<FibuExportBelegPoco, FibuExportBelegDao.ColumnOrdinals>, IFibuExportBelegDao
	{
		public override string Table { get { return _table; } }
		public override string TableQualifier { get { return _tableQualifier; } }
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

		#region parameter functions
		/// <summary>
		/// The parameter helpers below add an Integer parameter named after its column unless a
		/// name is passed; callers must add them in placeholder order.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddFibuExport_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[FibuExport_Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Tageslieferschein_Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddGutschrift_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Gutschrift_Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddRechnung_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Rechnung_Id]", OleDbType.Integer);
		}
		#endregion

		#region select columns and ordinals

		public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
		public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
		public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
		/// <summary>
		/// Assigned null in the constructor; it is only invoked when GetJoinedOrdinals returns a
		/// value, which it never does here.
		/// </summary>
		public Action<OleDbDataReader, FibuExportBelegPoco, IntPtr> JoinedSelectReading { get; }

		#endregion //select columns and ordinals

		/// <summary>
		/// Positions match the order of _defaultSelectColumns, so ordinal 0 is [Id] and 4 is
		/// [Rechnung_Id]; MaxOrdinal of this value is 4.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{
			Id = 0,
			FibuExport_Id = 1,
			Tageslieferschein_Id = 2,
			Gutschrift_Id = 3,
			Rechnung_Id = 4
		};

		public FibuExportBelegDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			// The factory is required because every method builds its commands through it.
			_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

			_tableQualifier = string.Intern("feb");

			// Table is the constant "[FibuExportBeleg]", so this yields "[FibuExportBeleg] feb".
			_joinedSelectTables = string.Intern(Table + " " + TableQualifier);
			// Prefixes each bracketed column with the qualifier, e.g. "[Id], [FibuExport_Id]"
			// becomes "feb.[Id], feb.[FibuExport_Id]", so the columns stay unambiguous when tables
			// are joined.
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
			// With no joined columns the joined max ordinal equals the default max ordinal, 4.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
			JoinedSelectReading = null;
		}

		/// <summary>
		/// Reports the highest ordinal in use through maxOrdinal and always returns null, meaning
		/// no joined columns follow the table's own columns.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}

		protected override ICollection<FibuExportBelegPoco> DoReadAll(bool includeRelations)
		{
			// Reads every row with no Where clause, so the result holds one poco per table row and
			// is empty for an empty table.
			using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
			{
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary>
		/// Only poco.Id is used as the key; the method returns null when no row matches, and
		/// SingleOrDefault throws if more than one row matches.
		/// </summary>
		public override FibuExportBelegPoco FindOneByKey(FibuExportBelegPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary>
		/// Number of keys taken per Batch group in DoFindByKey.
		/// </summary>
		const int _findByKeyBatchSize = 500;

		/// <summary>
		/// Keys are grouped in batches, but each key still runs its own single-row query. A key
		/// with no row adds a null entry, so the result has one entry per input key, in input
		/// order.
		/// </summary>
		protected override ICollection<FibuExportBelegPoco> DoFindByKey(IEnumerable<FibuExportBelegPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<FibuExportBelegPoco>();
			foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
			{
				foreach (var key in batch)
				{
					result.Add(FindOneByKey(key, includeRelations));
				}
			}
			return result;
		}

		public ICollection<FibuExportBelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations)
		{
			// The temporary poco only carries the foreign key so the parameter can be built the
			// same way as in Insert and Update.
			var poco = new FibuExportBelegPoco { FibuExport = foreignKey };
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[FibuExport_Id]=?"))
			{
				// A null foreignKey sends DBNull, and under standard SQL null comparison "= NULL"
				// matches no rows.
				cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		public ICollection<FibuExportBelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
		{
			// Same pattern as FindByFKeyFibuExport, filtering on [Tageslieferschein_Id].
			var poco = new FibuExportBelegPoco { Tageslieferschein = foreignKey };
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Tageslieferschein_Id]=?"))
			{
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		public ICollection<FibuExportBelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
		{
			// Same pattern, filtering on [Gutschrift_Id]; a null foreignKey is sent as DBNull.
			var poco = new FibuExportBelegPoco { Gutschrift = foreignKey };
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Gutschrift_Id]=?"))
			{
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		public ICollection<FibuExportBelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
		{
			// Same pattern, filtering on [Rechnung_Id]; a null foreignKey is sent as DBNull.
			var poco = new FibuExportBelegPoco { Rechnung = foreignKey };
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Rechnung_Id]=?"))
			{
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary>
		/// Runs the query and builds a poco per row. readCustomColumns lets a caller read extra
		/// columns placed after the standard ones, receiving the highest standard ordinal as its
		/// offset.
		/// </summary>
		protected override List<FibuExportBelegPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, FibuExportBelegPoco, int> readCustomColumns = null)
		{
			var result = new List<FibuExportBelegPoco>();
			using (var dataReader = cmd.ExecuteReader())
			{
				// dummy is always null here, so the joined-column branch below is skipped; only
				// customMaxOrdinal is used.
				IntPtr? dummy = GetJoinedOrdinals(includeRelations, ordinals, out int customMaxOrdinal);
				while (dataReader.Read())
				{
					FibuExportBelegPoco poco = ReaderToPoco(dataReader, includeRelations, ordinals);
					// Rows for which ReaderToPoco returns null are left out of the result.
					if (poco != null)
					{
						// Reading joined columns
						if (includeRelations && dummy != null)
							JoinedSelectReading.Invoke(dataReader, poco, dummy.Value);

						// Reading custom columns
						if (readCustomColumns != null)
							readCustomColumns(dataReader, poco, customMaxOrdinal);

						result.Add(poco);
					}
				}
			}
			// Hands the list on unchanged, since the post-processing step returns its input.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		/// <summary>
		/// Every relation starts as a key-only poco and keeps only the Id read from the row.
		/// Ordinals left null are skipped, so a partial column set leaves those values at their
		/// defaults.
		/// </summary>
		protected override FibuExportBelegPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var result = new FibuExportBelegPoco
			{
FibuExport = new FibuExportPoco { IsKeyOnly = true },
Tageslieferschein = new TageslieferscheinPoco { IsKeyOnly = true },
Gutschrift = new GutschriftPoco { IsKeyOnly = true },
Rechnung = new RechnungPoco { IsKeyOnly = true },
			};

			if (ordinals.Id.HasValue)
			{
				// Read as a non-nullable int, so the [Id] column must not be NULL in the result.
				result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
			}
				// A NULL foreign key turns the whole relation into null rather than a key-only
				// poco with a default Id; the (int) cast requires the value to be a boxed int.
				if (ordinals.FibuExport_Id.HasValue && result.FibuExport != null)
				{
					// Check for null database values
					object nullableDummy = reader.GetValue(ordinals.FibuExport_Id.Value);
					if (nullableDummy != null && nullableDummy != DBNull.Value)
						result.FibuExport.Id = (int)nullableDummy;
					else
						result.FibuExport = null;
				}
				// Same null handling for the Tageslieferschein relation.
				if (ordinals.Tageslieferschein_Id.HasValue && result.Tageslieferschein != null)
				{
					// Check for null database values
					object nullableDummy = reader.GetValue(ordinals.Tageslieferschein_Id.Value);
					if (nullableDummy != null && nullableDummy != DBNull.Value)
						result.Tageslieferschein.Id = (int)nullableDummy;
					else
						result.Tageslieferschein = null;
				}
				// Same null handling for the Gutschrift relation.
				if (ordinals.Gutschrift_Id.HasValue && result.Gutschrift != null)
				{
					// Check for null database values
					object nullableDummy = reader.GetValue(ordinals.Gutschrift_Id.Value);
					if (nullableDummy != null && nullableDummy != DBNull.Value)
						result.Gutschrift.Id = (int)nullableDummy;
					else
						result.Gutschrift = null;
				}
				// Same null handling for the Rechnung relation.
				if (ordinals.Rechnung_Id.HasValue && result.Rechnung != null)
				{
					// Check for null database values
					object nullableDummy = reader.GetValue(ordinals.Rechnung_Id.Value);
					if (nullableDummy != null && nullableDummy != DBNull.Value)
						result.Rechnung.Id = (int)nullableDummy;
					else
						result.Rechnung = null;
				}
			return result;
		}

		public void Insert(FibuExportBelegPoco poco)
		{
			// OUTPUT INSERTED.[Id] returns the identity assigned by the database as a one-row
			// result, which is why ExecuteReader is used instead of ExecuteNonQuery.
			using (var cmd = _cmdFactory.CreateOleDbCommand($@"Insert into [FibuExportBeleg]([FibuExport_Id], [Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
			{
				// Added in the same order as the four placeholders in Values.
				cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using (var dataReader = cmd.ExecuteReader())
				{
					dataReader.Read();
					// Overwrites whatever Id the poco carried with the generated one.
					poco.Id = dataReader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Prepares one command and reuses it for each poco, changing only the parameter values.
		/// The return value counts the pocos inserted, and each poco receives its new Id.
		/// </summary>
		public int Insert(IEnumerable<FibuExportBelegPoco> pocos)
		{
			int rows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand($@"Insert into [FibuExportBeleg]([FibuExport_Id], [Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
			{
				cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					// Parameters are looked up by the names given above; their positions stay
					// fixed from the Add calls.
					cmd.Parameters["[FibuExport_Id]"].Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
					cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
					cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
					cmd.Parameters["[Rechnung_Id]"].Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
					using (var dataReader = cmd.ExecuteReader())
					{
						dataReader.Read();
						poco.Id = dataReader.GetInt32(0);
					}
					// Counted per poco processed, not read from the database's affected-row count.
					rows++;
				}
			}
			return rows;
		}

		public bool Update(FibuExportBelegPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Update [FibuExportBeleg] Set [FibuExport_Id]=?, [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?
  Where [Id]=?"))
			{
				// The four Set values come first and [Id] last, matching placeholder order;
				// swapping these Add calls would write values into the wrong columns.
				cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// True when at least one row had the poco's Id; false when no row matched.
				return cmd.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// One prepared command is reused for all pocos, and only pocos whose Id matched a row are
		/// counted.
		/// </summary>
		public int Update(IEnumerable<FibuExportBelegPoco> pocos)
		{
			int rows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Update [FibuExportBeleg] Set [FibuExport_Id]=?, [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[FibuExport_Id]"].Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
					cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
					cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
					cmd.Parameters["[Rechnung_Id]"].Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0) rows++;
				}
			}
			return rows;
		}

		/// <summary>
		/// Deletes by poco.Id only and does not report whether a row existed.
		/// </summary>
		public void Delete(FibuExportBelegPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Delete From [FibuExportBeleg]
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Counts only the pocos whose Id matched a row; an empty sequence returns 0.
		/// </summary>
		public int Delete(IEnumerable<FibuExportBelegPoco> pocos)
		{
			int rows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
				$@"Delete From [FibuExportBeleg]
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0) rows++;
				}
			}
			return rows;
		}

		public void DeleteAll()
		{
			// No Where clause, so every row in the table is removed.
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [FibuExportBeleg]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Returns its input list unchanged.
		/// </summary>
		private List<FibuExportBelegPoco> ReadAllFromCmdPostProcessRelations(List<FibuExportBelegPoco> result, bool includeRelations)
		{
			return result;
		}
		/// <summary>
		/// Each field holds the result-row position of one column, or null when that column is not
		/// selected.
		/// </summary>
		public struct ColumnOrdinals
		{
			/// <summary>
			/// Max and Min over int? skip nulls and return null when all fields are null, which
			/// becomes -1; for ordinals 0 to 4 MaxOrdinal is 4 and MinOrdinal is 0.
			/// </summary>
			public int MaxOrdinal => new int?[] { Id, FibuExport_Id, Tageslieferschein_Id, Gutschrift_Id, Rechnung_Id }.Max() ?? -1;
			public int MinOrdinal => new int?[] { Id, FibuExport_Id, Tageslieferschein_Id, Gutschrift_Id, Rechnung_Id }.Min() ?? -1;
			public int? Id;
			public int? FibuExport_Id;
			public int? Tageslieferschein_Id;
			public int? Gutschrift_Id;
			public int? Rechnung_Id;
		}

		/// <summary>
		/// Has an empty body, so calling it changes no state.
		/// </summary>
		public void ResetData()
		{
		}

		private const string _table = "[FibuExportBeleg]";
		private readonly string _tableQualifier;
		private readonly string _joinedSelectTables;
		/// <summary>
		/// The column order here defines the default ordinals 0 to 4 used by ReaderToPoco.
		/// </summary>
		private const string _defaultSelectColumns = @"[Id], [FibuExport_Id], [Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id]";
		private readonly string _joinedSelectColumns;
		/// <summary>
		/// Set through the out parameter of GetJoinedOrdinals in the constructor.
		/// </summary>
		private readonly int _defaultJoinedSelectMaxOrdinal;
		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
	}
}
