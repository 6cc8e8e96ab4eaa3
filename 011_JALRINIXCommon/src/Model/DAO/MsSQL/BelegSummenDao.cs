/*
 * Maps rows of the BelegSummen table to BelegSummenPoco objects and back through OLE DB commands
 * with positional "?" parameters. The constructor builds the joined-select strings from the column
 * list and the qualifier "a". Every read runs through ReadAllFromCmd, which turns each row into a
 * poco with ReaderToPoco. Insert, update and delete each prepare one command; the batch overloads
 * then reuse that command and only swap parameter values per item. Parameters must be added in the
 * same order as the "?" placeholders, because OLE DB binds them by position and not by name.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;

using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

/// <summary>
/// BelegSummen
///
/// </summary>
namespace JALRINIX.Common.Model.DAO.MsSQL
{
	/// <summary>
	/// Tageslieferschein, Gutschrift and Rechnung are held as related pocos, but only their Id is
	/// stored, in the *_Id columns.
	/// </summary>
	public sealed class BelegSummenDao : DaoBaseRange<BelegSummenPoco, BelegSummenDao.ColumnOrdinals>, IBelegSummenDao
	{
		#region High performance joined select support
		/// <summary>
		/// Table name in brackets; combined with the qualifier it gives the joined FROM clause
		/// "[BelegSummen] a".
		/// </summary>
		private const string _table = "[BelegSummen]";
		private readonly string _tableQualifier;
		private readonly string _joinedSelectTables;

		/// <summary>
		/// The order of these columns must match _defaultSelectColumnsOrdinals: Id is column 0 and
		/// Brutto is column 8.
		/// </summary>
		private const string _defaultSelectColumns = "[Id], [Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id], [SummenTyp], [Steuersatz], [Netto], [USt], [Brutto]";
		private readonly string _joinedSelectColumns;
		/// <summary>
		/// Set by the constructor from GetJoinedOrdinals; with the default ordinals it works out to
		/// 8.
		/// </summary>
		private readonly int _defaultJoinedSelectMaxOrdinal;

		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		public override string Table => _table;
		public override string TableQualifier => _tableQualifier;
		public override string JoinedSelectTables => _joinedSelectTables;

		public override string DefaultSelectColumns => _defaultSelectColumns;
		public override string JoinedSelectColumns => _joinedSelectColumns;

		/// <summary>
		/// The static Add* helpers add one typed parameter for a column, named after the bracketed
		/// column unless paramName is given. The caller still sets Value and must add them in
		/// placeholder order.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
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

		internal static OleDbParameter AddSummenTyp(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[SummenTyp]", OleDbType.Integer);
		}

		internal static OleDbParameter AddSteuersatz(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Steuersatz]", OleDbType.Integer);
		}

		/// <summary>
		/// Decimal(15,2) means at most 13 digits before the point and 2 after; for example
		/// 12345.678 has to fit scale 2 on the server side.
		/// </summary>
		internal static OleDbParameter AddNetto(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[Netto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}

		internal static OleDbParameter AddUSt(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[USt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}

		internal static OleDbParameter AddBrutto(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[Brutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}

		/// <summary>
		/// Positions of each column in _defaultSelectColumns. A null ordinal means the column is
		/// not in the result set, and ReaderToPoco then skips it.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{
			Id = 0,
			Tageslieferschein_Id = 1,
			Gutschrift_Id = 2,
			Rechnung_Id = 3,
			SummenTyp = 4,
			Steuersatz = 5,
			Netto = 6,
			USt = 7,
			Brutto = 8
		};

		public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
		public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
		public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

		/// <summary>
		/// Called only from ReadAllFromCmd, and only when GetJoinedOrdinals returns a pointer; the
		/// constructor sets it to null.
		/// </summary>
		public Action<OleDbDataReader, BelegSummenPoco, IntPtr> JoinedSelectReading { get; }

		public BelegSummenDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			// The command factory is required. Every method creates its commands from it and
			// disposes them at the end of its using block.
			_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

			_tableQualifier = string.Intern("a");
			// Gives "[BelegSummen] a"; the interned strings are shared by every instance of this
			// DAO.
			_joinedSelectTables = string.Intern(Table + " " + TableQualifier);
			// Puts the qualifier in front of every "[" in the column list, giving "a.[Id],
			// a.[Tageslieferschein_Id], ...". This works only because the column list has no other
			// brackets.
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

			// Only the out value is kept here, which is DefaultSelectOrdinals.MaxOrdinal, i.e. 8.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

			JoinedSelectReading = null;
		}

		/// <summary>
		/// Returns null in all cases and reports ordinals.MaxOrdinal as maxOrdinal. ReadAllFromCmd
		/// passes that value to readCustomColumns as the ordinal for custom columns.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}
		#endregion

		#region Reading

		protected override ICollection<BelegSummenPoco> DoReadAll(bool includeRelations)
		{
			// SelectColumns and SelectTables choose between the plain and the joined column and
			// table strings, depending on includeRelations.
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
			{
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}

		public override BelegSummenPoco FindOneByKey(BelegSummenPoco poco, bool includeRelations = true)
		{
			// Filters on the qualified key "a.[Id]". SingleOrDefault returns null when no row
			// matches and throws when more than one row matches.
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
			}
		}

		/// <summary>
		/// Number of keys per group in DoFindByKey.
		/// </summary>
		private const int _findByKeyBatchSize = 500;

		/// <summary>
		/// Runs one FindOneByKey query for every key, 500 keys per Batch group. The result keeps
		/// the input order and holds a null entry for each key that found no row, so its count
		/// equals the number of keys given.
		/// </summary>
		protected override ICollection<BelegSummenPoco> DoFindByKey(IEnumerable<BelegSummenPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<BelegSummenPoco>();

			foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
			{
				foreach (var key in batch)
				{
					result.Add(FindOneByKey(key, includeRelations));
				}
			}
			return result;
		}

		public ICollection<BelegSummenPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
		{
			// A throwaway poco holds the foreign key only so the parameter can be built the same
			// way as in Insert.
			var filter = new BelegSummenPoco()
			{
				Tageslieferschein = foreignKey,
			};

			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Tageslieferschein_Id]=?"))
			{
				// A null foreign key, or one whose Id is null, is sent as DBNull.Value; otherwise
				// its Id is sent as an Integer parameter.
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (filter.Tageslieferschein?.Id as object) ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}

		public ICollection<BelegSummenPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
		{
			var filter = new BelegSummenPoco()
			{
				Gutschrift = foreignKey,
			};

			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Gutschrift_Id]=?"))
			{
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (filter.Gutschrift?.Id as object) ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}

		public ICollection<BelegSummenPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
		{
			var filter = new BelegSummenPoco()
			{
				Rechnung = foreignKey,
			};

			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Rechnung_Id]=?"))
			{
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (filter.Rechnung?.Id as object) ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations, null);
			}
		}

		/// <summary>
		/// Opens a reader and, for every row, builds a poco. Rows for which ReaderToPoco gives null
		/// are skipped. If a joined pointer and includeRelations are both present, the relation
		/// columns are read as well. The optional readCustomColumns delegate gets the row, the poco
		/// and the max ordinal, which lets it read extra columns placed after the default ones.
		/// </summary>
		protected override List<BelegSummenPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, BelegSummenPoco, int> readCustomColumns = null)
		{
			var result = new List<BelegSummenPoco>();
			using (var dr = cmd.ExecuteReader())
			{
				// Worked out once per reader, not per row, because the ordinals do not change
				// between rows.
				IntPtr? joinedPtr = GetJoinedOrdinals(includeRelations, ordinals, out var customColumnOrdinal);
				while (dr.Read())
				{
					var poco = ReaderToPoco(dr, includeRelations, ordinals);
					if (poco != null)
					{
						if (includeRelations && joinedPtr != null)
						{
							JoinedSelectReading(dr, poco, joinedPtr.Value);
						}
						readCustomColumns?.Invoke(dr, poco, customColumnOrdinal);
						result.Add(poco);
					}
				}
			}
			// Final step for the whole list; it currently returns the list unchanged.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		private List<BelegSummenPoco> ReadAllFromCmdPostProcessRelations(List<BelegSummenPoco> result, bool includeRelations)
		{
			return result;
		}

		/// <summary>
		/// Builds a poco from the current row, reading only the columns whose ordinal is set. Each
		/// relation starts as an empty IsKeyOnly placeholder. It receives the column's Id, or
		/// becomes null when the column holds DBNull. If that column's ordinal is missing, the
		/// placeholder is left as it is.
		/// </summary>
		protected override BelegSummenPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var result = new BelegSummenPoco();

			// The placeholders must exist before the checks below, because each check also
			// requires the relation to be non-null.
			result.Tageslieferschein = new TageslieferscheinPoco() { IsKeyOnly = true };
			result.Gutschrift = new GutschriftPoco() { IsKeyOnly = true };
			result.Rechnung = new RechnungPoco() { IsKeyOnly = true };

			if (ordinals.Id != null)
			{
				result.Id = reader.GetFieldValue<int>((int)ordinals.Id);
			}

			if (ordinals.Tageslieferschein_Id != null && result.Tageslieferschein != null)
			{
				// GetValue is used here instead of GetFieldValue so that DBNull can be detected
				// before the cast to int.
				object value = reader.GetValue((int)ordinals.Tageslieferschein_Id);
				if (value != null && value != DBNull.Value)
				{
					result.Tageslieferschein.Id = (int)value;
				}
				else
				{
					result.Tageslieferschein = null;
				}
			}

			if (ordinals.Gutschrift_Id != null && result.Gutschrift != null)
			{
				object value = reader.GetValue((int)ordinals.Gutschrift_Id);
				if (value != null && value != DBNull.Value)
				{
					result.Gutschrift.Id = (int)value;
				}
				else
				{
					result.Gutschrift = null;
				}
			}

			if (ordinals.Rechnung_Id != null && result.Rechnung != null)
			{
				object value = reader.GetValue((int)ordinals.Rechnung_Id);
				if (value != null && value != DBNull.Value)
				{
					result.Rechnung.Id = (int)value;
				}
				else
				{
					result.Rechnung = null;
				}
			}

			// The integer stored in the column is cast directly to the enum, so a database value
			// of 2 becomes (SummenTyp)2. The same holds for Steuersatz and MWStEnum.
			if (ordinals.SummenTyp != null)
			{
				result.SummenTyp = (SummenTyp)reader.GetFieldValue<int>((int)ordinals.SummenTyp);
			}

			if (ordinals.Steuersatz != null)
			{
				result.Steuersatz = (MWStEnum)reader.GetFieldValue<int>((int)ordinals.Steuersatz);
			}

			// Netto, USt and Brutto are read as decimal with no DBNull check.
			if (ordinals.Netto != null)
			{
				result.Netto = reader.GetFieldValue<decimal>((int)ordinals.Netto);
			}

			if (ordinals.USt != null)
			{
				result.USt = reader.GetFieldValue<decimal>((int)ordinals.USt);
			}

			if (ordinals.Brutto != null)
			{
				result.Brutto = reader.GetFieldValue<decimal>((int)ordinals.Brutto);
			}

			return result;
		}
		#endregion

		#region Updating
		public void Insert(BelegSummenPoco poco)
		{
			// OUTPUT INSERTED.[Id] makes the statement return the generated key as a one-row
			// result, so it is run with ExecuteReader and not ExecuteNonQuery.
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [BelegSummen]([Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id], [SummenTyp], [Steuersatz], [Netto], [USt], [Brutto]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				// Relations that are null are written as NULL in their *_Id column.
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (poco.Tageslieferschein?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (poco.Gutschrift?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (poco.Rechnung?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[SummenTyp]", OleDbType.Integer).Value = (int)poco.SummenTyp;
				cmd.Parameters.Add("[Steuersatz]", OleDbType.Integer).Value = (int)poco.Steuersatz;
				// Precision 15 and scale 2 here must match the Add* helpers and the batch methods,
				// so that every path sends the same decimal shape.
				cmd.Parameters.Add(new OleDbParameter("[Netto]", OleDbType.Decimal, 15) { Value = poco.Netto, Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[USt]", OleDbType.Decimal, 15) { Value = poco.USt, Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[Brutto]", OleDbType.Decimal, 15) { Value = poco.Brutto, Precision = 15, Scale = 2 });

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				using (var reader = cmd.ExecuteReader())
				{
					// The single returned row carries the new Id, which is written back into the
					// poco passed in.
					reader.Read();
					poco.Id = reader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Prepares the command once with typed, value-less parameters, then fills in values for
		/// each poco and runs it. Each poco gets its generated Id. The return value counts the
		/// pocos processed, e.g. 3 for three pocos, and is 0 for an empty sequence.
		/// </summary>
		public int Insert(IEnumerable<BelegSummenPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [BelegSummen]([Tageslieferschein_Id], [Gutschrift_Id], [Rechnung_Id], [SummenTyp], [Steuersatz], [Netto], [USt], [Brutto]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)"))
			{
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[SummenTyp]", OleDbType.Integer);
				cmd.Parameters.Add("[Steuersatz]", OleDbType.Integer);
				cmd.Parameters.Add(new OleDbParameter("[Netto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[USt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[Brutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				foreach (var poco in pocos)
				{
					// Parameters are looked up by name only to set their values; binding to the
					// placeholders still follows the order in which they were added above.
					cmd.Parameters["[Tageslieferschein_Id]"].Value = (poco.Tageslieferschein?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[Gutschrift_Id]"].Value = (poco.Gutschrift?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[Rechnung_Id]"].Value = (poco.Rechnung?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[SummenTyp]"].Value = (int)poco.SummenTyp;
					cmd.Parameters["[Steuersatz]"].Value = (int)poco.Steuersatz;
					cmd.Parameters["[Netto]"].Value = poco.Netto;
					cmd.Parameters["[USt]"].Value = poco.USt;
					cmd.Parameters["[Brutto]"].Value = poco.Brutto;

					using (var reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0);
					}
					result++;
				}
			}
			return result;
		}

		public bool Update(BelegSummenPoco poco)
		{
			// The nine placeholders are bound in order: eight values for the SET list, then Id for
			// the WHERE clause last.
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [BelegSummen] Set [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?, [SummenTyp]=?, [Steuersatz]=?, [Netto]=?, [USt]=?, [Brutto]=?
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (poco.Tageslieferschein?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (poco.Gutschrift?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (poco.Rechnung?.Id as object) ?? DBNull.Value;
				cmd.Parameters.Add("[SummenTyp]", OleDbType.Integer).Value = (int)poco.SummenTyp;
				cmd.Parameters.Add("[Steuersatz]", OleDbType.Integer).Value = (int)poco.Steuersatz;
				cmd.Parameters.Add(new OleDbParameter("[Netto]", OleDbType.Decimal, 15) { Value = poco.Netto, Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[USt]", OleDbType.Decimal, 15) { Value = poco.USt, Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[Brutto]", OleDbType.Decimal, 15) { Value = poco.Brutto, Precision = 15, Scale = 2 });

				// Added after the SET parameters because it fills the final "?" in the WHERE
				// clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				// True when at least one row had this Id; false when the Id matched no row.
				return cmd.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Counts only the pocos whose update changed a row. For example, three pocos where one Id
		/// no longer exists return 2.
		/// </summary>
		public int Update(IEnumerable<BelegSummenPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [BelegSummen] Set [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?, [SummenTyp]=?, [Steuersatz]=?, [Netto]=?, [USt]=?, [Brutto]=?
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[SummenTyp]", OleDbType.Integer);
				cmd.Parameters.Add("[Steuersatz]", OleDbType.Integer);
				cmd.Parameters.Add(new OleDbParameter("[Netto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[USt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add(new OleDbParameter("[Brutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[Id]", OleDbType.Integer);

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				foreach (var poco in pocos)
				{
					cmd.Parameters["[Tageslieferschein_Id]"].Value = (poco.Tageslieferschein?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[Gutschrift_Id]"].Value = (poco.Gutschrift?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[Rechnung_Id]"].Value = (poco.Rechnung?.Id as object) ?? DBNull.Value;
					cmd.Parameters["[SummenTyp]"].Value = (int)poco.SummenTyp;
					cmd.Parameters["[Steuersatz]"].Value = (int)poco.Steuersatz;
					cmd.Parameters["[Netto]"].Value = poco.Netto;
					cmd.Parameters["[USt]"].Value = poco.USt;
					cmd.Parameters["[Brutto]"].Value = poco.Brutto;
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
		/// The number of affected rows is ignored, so deleting a missing Id goes unnoticed.
		/// </summary>
		public void Delete(BelegSummenPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [BelegSummen]
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Uses one prepared command for all pocos and counts only the deletes that removed a row.
		/// </summary>
		public int Delete(IEnumerable<BelegSummenPoco> pocos)
		{
			int result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [BelegSummen]
  Where [Id]=?"))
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
		/// Has no WHERE clause, so it removes every row in the table.
		/// </summary>
		public void DeleteAll()
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [BelegSummen]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				cmd.ExecuteNonQuery();
			}
		}

		#endregion 
		/// <summary>
		/// A nullable column position for each field of the poco; a null marks a column that is not
		/// read.
		/// </summary>
		public struct ColumnOrdinals
		{
			public int? Id;
			public int? Tageslieferschein_Id;
			public int? Gutschrift_Id;
			public int? Rechnung_Id;
			public int? SummenTyp;
			public int? Steuersatz;
			public int? Netto;
			public int? USt;
			public int? Brutto;

			/// <summary>
			/// Max over int? skips nulls. The defaults give 8, and all-null ordinals give -1.
			/// </summary>
			public int MaxOrdinal
			{
				get
				{
					var result = (new int?[] { Id, Tageslieferschein_Id, Gutschrift_Id, Rechnung_Id, SummenTyp, Steuersatz, Netto, USt, Brutto }).Max();
					return result ?? -1;
				}
			}

			/// <summary>
			/// Same rule as MaxOrdinal: the defaults give 0, and all-null ordinals give -1.
			/// </summary>
			public int MinOrdinal
			{
				get
				{
					var result = (new int?[] { Id, Tageslieferschein_Id, Gutschrift_Id, Rechnung_Id, SummenTyp, Steuersatz, Netto, USt, Brutto }).Min();
					return result ?? -1;
				}
			}
		}
	}
}
