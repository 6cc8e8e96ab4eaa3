/*
 * Maps rows of the RueckstandKopf table to RueckstandKopfPoco objects and back through positional
 * OleDb commands built from a shared command factory. Reads build a SELECT from the column and
 * table strings, run it through ReadAllFromCmd, and turn each row into a poco with ReaderToPoco
 * using a ColumnOrdinals map of column positions. Insert, Update and Delete bind the same five
 * data columns in a fixed order, with null values sent as DBNull. Related records (SAP positions
 * and their infos, WaWi positions, article requests) are attached only by
 * FindByFKeyZuRueckstandSessionEager, which calls four injected DAOs lazily.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using DependencyAttribute = Unity.DependencyAttribute;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	/// <summary>
	/// Ties the table's six columns to the poco through the DaoBaseRange base, which supplies the
	/// table, qualifier and column strings and the default ordinals.
	/// </summary>
	public sealed class RueckstandKopfDao : DaoBaseRange<RueckstandKopfPoco, RueckstandKopfDao.ColumnOrdinals>, IRueckstandKopfDao
	{
		#region Tabellen infos

		private const string _table = "[RueckstandKopf]";
		public override string Table { get { return _table; } }

		/// <summary>
		/// Set once in the constructor to "rk", the alias every WHERE clause in the Find methods
		/// prefixes to its column.
		/// </summary>
		private readonly string _tableQualifier;
		public override string TableQualifier { get { return _tableQualifier; } }

		/// <summary>
		/// Holds "[RueckstandKopf] rk", so joined selects can refer to columns through the alias.
		/// </summary>
		private readonly string _joinedSelectTables;
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }

		/// <summary>
		/// Each column prefixed with the alias, e.g. "rk.[Id], rk.[PZN], ..."; built in the
		/// constructor from the default column list.
		/// </summary>
		private readonly string _joinedSelectColumns;
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

		/// <summary>
		/// Equals the default MaxOrdinal (5), since GetJoinedOrdinals adds no joined columns.
		/// </summary>
		private readonly int _defaultJoinedSelectMaxOrdinal;

		/// <summary>
		/// The column order here must match _defaultSelectColumnsOrdinals; changing one without the
		/// other makes ReaderToPoco read the wrong positions.
		/// </summary>
		private const string _defaultSelectColumns = "[Id], [PZN], [MengeBearbeitet], [ErledigtDurch_Id], [MengeNachbestellen], [ZuRueckstandSession_Id]";
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

		#region Parameter helpers

		/// <summary>
		/// Each helper adds a parameter typed like its column, named after the bracketed column
		/// unless a name is passed; the CRUD methods below declare the same types inline.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
		{
			// PZN is sent as a Unicode string of at most 7 characters.
			return dbParams.Add(paramName ?? "[PZN]", OleDbType.VarWChar, 7);
		}

		internal static OleDbParameter AddMengeBearbeitet(OleDbParameterCollection dbParams, string paramName = null)
		{
			// Decimal with precision 15 and scale 2, so quantities go to the database with two
			// decimal places.
			return dbParams.Add(new OleDbParameter(paramName ?? "[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}

		internal static OleDbParameter AddErledigtDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ErledigtDurch_Id]", OleDbType.Integer);
		}

		internal static OleDbParameter AddMengeNachbestellen(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[MengeNachbestellen]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
		}

		internal static OleDbParameter AddZuRueckstandSession_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ZuRueckstandSession_Id]", OleDbType.Integer);
		}

		#endregion

		#endregion

		#region Spalten Ordinals für DefaultSelect

		/// <summary>
		/// Positions 0 to 5 follow the order of _defaultSelectColumns, so MaxOrdinal here is 5.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{
			  Id = 0 // Id
			, PZN = 1 // PZN
			, MengeBearbeitet = 2 // MengeBearbeitet
			, ErledigtDurch_Id = 3 // ErledigtDurch_Id
			, MengeNachbestellen = 4 // MengeNachbestellen
			, ZuRueckstandSession_Id = 5 // ZuRueckstandSession_Id
		};

		public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
		public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
		public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

		#endregion

		#region Subklassen

		/// <summary>
		/// Always null here; the joined-read branch in ReadAllFromCmd never calls it because
		/// GetJoinedOrdinals returns null.
		/// </summary>
		public Action<OleDbDataReader, RueckstandKopfPoco, IntPtr> JoinedSelectReading { get; }

		/// <summary>
		/// Injected by Unity and resolved only on first use of the private accessor below.
		/// </summary>
		[Dependency]
		public Lazy<IRueckstandSAPDao> RueckstandSAPDaoLazy { get; set; }
		/// <summary>
		/// The cast to the concrete type throws InvalidCastException if the container supplies a
		/// different IRueckstandSAPDao implementation; the other three accessors behave the same
		/// way.
		/// </summary>
		private RueckstandSAPDao _rueckstandSAPDao => (RueckstandSAPDao)RueckstandSAPDaoLazy.Value;

		[Dependency]
		public Lazy<IRueckstandSAPInfoDao> RueckstandSAPInfoDaoLazy { get; set; }
		private RueckstandSAPInfoDao _rueckstandSAPInfoDao => (RueckstandSAPInfoDao)RueckstandSAPInfoDaoLazy.Value;

		[Dependency]
		public Lazy<IRueckstandWaWiDao> RueckstandWaWiDaoLazy { get; set; }
		private RueckstandWaWiDao _rueckstandWaWiDao => (RueckstandWaWiDao)RueckstandWaWiDaoLazy.Value;

		[Dependency]
		public Lazy<IArtikelNachfrageDao> ArtikelNachfrageDaoLazy { get; set; }
		private ArtikelNachfrageDao _artikelNachfrageDao => (ArtikelNachfrageDao)ArtikelNachfrageDaoLazy.Value;

		#endregion

		#region Konstruktion

		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		/// <summary>
		/// Throws ArgumentNullException when no command factory is given, since every query and
		/// write goes through it.
		/// </summary>
		public RueckstandKopfDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

			_tableQualifier = string.Intern("rk");
			_joinedSelectTables = string.Intern(Table + " " + TableQualifier);
			// Replace turns every "[" into "rk.[", so "[Id], [PZN]" becomes "rk.[Id], rk.[PZN]".
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

			// Only the out value is used: it stores the default MaxOrdinal, 5, as the joined max
			// ordinal.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            JoinedSelectReading = null;
		}

		/// <summary>
		/// Adds no joined columns: it reports the highest given ordinal (-1 if none is set) and
		/// returns null, which tells ReadAllFromCmd to skip JoinedSelectReading.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}

		#endregion

		#region Reading Basis

		protected override ICollection<RueckstandKopfPoco> DoReadAll(bool includeRelations)
		{
			// SelectColumns and SelectTables come from the base class and pick the column and
			// table strings according to includeRelations.
			using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
			{
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		public override RueckstandKopfPoco FindOneByKey(RueckstandKopfPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
			{
				// The key filter is appended after the base SELECT, so it applies to the aliased
				// table.
				cmd.RawObject.CommandText += $"{Environment.NewLine} Where {TableQualifier}.[Id]=?";
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				// SingleOrDefault returns null when no row has this Id and throws if the query
				// yields more than one row.
				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		private const int _findByKeyBatchSize = 500;
		/// <summary>
		/// Each key runs its own query through FindOneByKey; the 500-key batches only group the
		/// loop. A key with no row adds a null entry, so the result has one entry per key in input
		/// order.
		/// </summary>
		protected override ICollection<RueckstandKopfPoco> DoFindByKey(IEnumerable<RueckstandKopfPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<RueckstandKopfPoco>();
			foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
			{
				foreach (var key in batch)
				{
					result.Add(FindOneByKey(key, includeRelations));
				}
			}
			return result;
		}

		public ICollection<RueckstandKopfPoco> FindByFKeyErledigtDurch(UserPoco foreignKey, bool includeRelations)
		{
			// Wraps the foreign key in a poco so the id is read the same way Insert and Update
			// read it.
			var dbkey = new RueckstandKopfPoco
			{
				ErledigtDurch = foreignKey
			};
			using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
			{
				cmd.RawObject.CommandText += $"{Environment.NewLine} Where {TableQualifier}.[ErledigtDurch_Id]=?";
				// A null user or a null Id sends DBNull; with standard SQL null comparison "=
				// NULL" matches no rows, so heads without a completing user are not found this
				// way.
				cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object)dbkey.ErledigtDurch?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary>
		/// Works like FindByFKeyErledigtDurch but filters on the session foreign key.
		/// </summary>
		public ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSession(RueckstandSessionPoco foreignKey, bool includeRelations)
		{
			var dbkey = new RueckstandKopfPoco
			{
				ZuRueckstandSession = foreignKey
			};
			using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
			{
				cmd.RawObject.CommandText += $"{Environment.NewLine} Where {TableQualifier}.[ZuRueckstandSession_Id]=?";
				cmd.Parameters.Add("[ZuRueckstandSession_Id]", OleDbType.Integer).Value = (object)dbkey.ZuRueckstandSession?.Id ?? DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		#endregion

		#region Low level Reading

		/// <summary>
		/// Runs the command once and builds one poco per row; readCustomColumns receives the
		/// highest ordinal read, so a caller can read extra columns that follow it.
		/// </summary>
		protected override List<RueckstandKopfPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RueckstandKopfPoco, int> readCustomColumns = null)
		{
			var result = new List<RueckstandKopfPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				// Computed per read rather than cached; with the current GetJoinedOrdinals it
				// yields null and maxOrdinal equals ordinals.MaxOrdinal.
				var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);
				while (reader.Read())
				{
					var poco = ReaderToPoco(reader, includeRelations, ordinals);
					if (poco != null)
					{
						// Both conditions must hold; with joinedOrdinals always null this block
						// does not run.
						if (includeRelations && joinedOrdinals.HasValue)
						{
							JoinedSelectReading(reader, poco, joinedOrdinals.Value);
						}
						readCustomColumns?.Invoke(reader, poco, maxOrdinal);
						result.Add(poco);
					}
				}
			}
			// Post-processing returns the list unchanged, so the result is exactly the rows read.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

		protected override RueckstandKopfPoco ReaderToPoco(OleDbDataReader reader,
			ColumnOrdinals ordinals)
		{
			// Reads only the columns whose ordinal is set, so a partial ordinal map leaves the
			// other fields at their defaults.
			var toReturn = new RueckstandKopfPoco();
			// Relations start as key-only placeholders; each one is replaced by null when its id
			// column is DBNull and stays a placeholder with a default Id when that column is not
			// selected.
			toReturn.ErledigtDurch = new UserPoco { IsKeyOnly = true };
			toReturn.ZuRueckstandSession = new RueckstandSessionPoco { IsKeyOnly = true };
			if (ordinals.Id.HasValue)
			{
				// Id is read without a null check because it is the primary key.
				toReturn.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
			}
			if (ordinals.PZN.HasValue)
			{
				toReturn.PZN = reader.CheckForDBNull<string>(ordinals.PZN.Value);
			}
			if (ordinals.MengeBearbeitet.HasValue)
			{
				toReturn.MengeBearbeitet = reader.CheckForDBNull<decimal?>(ordinals.MengeBearbeitet.Value);
			}
			if (ordinals.ErledigtDurch_Id.HasValue)
			{
				if (toReturn.ErledigtDurch != null)
				{
					var val = reader.GetValue(ordinals.ErledigtDurch_Id.Value);
					if (val != null && val != DBNull.Value)
					{
						// The direct cast needs the provider to return the column as a boxed int;
						// any other numeric type would throw here.
						toReturn.ErledigtDurch.Id = (int)val;
					}
					else
					{
						toReturn.ErledigtDurch = null;
					}
				}
			}
			if (ordinals.MengeNachbestellen.HasValue)
			{
				toReturn.MengeNachbestellen = reader.CheckForDBNull<decimal?>(ordinals.MengeNachbestellen.Value);
			}
			if (ordinals.ZuRueckstandSession_Id.HasValue)
			{
				if (toReturn.ZuRueckstandSession != null)
				{
					var val = reader.GetValue(ordinals.ZuRueckstandSession_Id.Value);
					if (val != null && val != DBNull.Value)
					{
						toReturn.ZuRueckstandSession.Id = (int)val;
					}
					else
					{
						// A missing session id clears the relation, so callers see null rather
						// than a placeholder with Id 0.
						toReturn.ZuRueckstandSession = null;
					}
				}
			}
			return toReturn;
		}

		#endregion

		#region Create, Update, Delete (CRUD)

		public void Insert(RueckstandKopfPoco poco)
		{
			// OUTPUT INSERTED.[Id] makes the insert return the generated key as a one-row result,
			// which is why it runs with ExecuteReader.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Insert into [RueckstandKopf]([PZN], [MengeBearbeitet], [ErledigtDurch_Id], [MengeNachbestellen], [ZuRueckstandSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))				
			{
				// OleDb binds parameters by position, so these Add calls must follow the column
				// order of the "?" placeholders in the statement.
				cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = poco.PZN ?? (object)DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = poco.MengeBearbeitet ?? (object)DBNull.Value, Precision = 15, Scale = 2 });
				// A null relation or a null relation Id is written as DBNull.
				cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object)poco.ErledigtDurch?.Id ?? DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[MengeNachbestellen]", OleDbType.Decimal, 15) { Value = poco.MengeNachbestellen ?? (object)DBNull.Value, Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ZuRueckstandSession_Id]", OleDbType.Integer).Value = (object)poco.ZuRueckstandSession?.Id ?? DBNull.Value;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				using (var reader = cmd.ExecuteReader())
				{
					reader.Read();
					// Writes the database-generated key back into the caller's poco.
					poco.Id = reader.GetInt32(0);						
				}
			}
		}

		/// <summary>
		/// Prepares the statement once and reuses its parameters for every poco, filling in new
		/// values each time; returns how many pocos were processed, and each poco gets its new Id.
		/// </summary>
		public int Insert(IEnumerable<RueckstandKopfPoco> pocos)
		{
			int wasInserted = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Insert into [RueckstandKopf]([PZN], [MengeBearbeitet], [ErledigtDurch_Id], [MengeNachbestellen], [ZuRueckstandSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))				
			{
				// Command und Parameter einrichten
				cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
				cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
				cmd.Parameters.Add(new OleDbParameter("[MengeNachbestellen]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ZuRueckstandSession_Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				// Rows iterieren

				foreach (var poco in pocos)
				{
					// The values are assigned by parameter name, but the Add order above still
					// fixes which "?" each one fills.
					cmd.Parameters["[PZN]"].Value = poco.PZN ?? (object)DBNull.Value;
					cmd.Parameters["[MengeBearbeitet]"].Value = poco.MengeBearbeitet ?? (object)DBNull.Value;
					cmd.Parameters["[ErledigtDurch_Id]"].Value = (object)poco.ErledigtDurch?.Id ?? DBNull.Value;
					cmd.Parameters["[MengeNachbestellen]"].Value = poco.MengeNachbestellen ?? (object)DBNull.Value;
					cmd.Parameters["[ZuRueckstandSession_Id]"].Value = (object)poco.ZuRueckstandSession?.Id ?? DBNull.Value;

					using (var reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0);						
					}

					wasInserted++;
				}
			}
			return wasInserted;
		}

		/// <summary>
		/// Returns true only when at least one row had the poco's Id; an unknown Id yields false
		/// without an error.
		/// </summary>
		public bool Update(RueckstandKopfPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Update [RueckstandKopf] Set [PZN]=?, [MengeBearbeitet]=?, [ErledigtDurch_Id]=?, [MengeNachbestellen]=?, [ZuRueckstandSession_Id]=?
  Where [Id]=?"))
			{
				cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = poco.PZN ?? (object)DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = poco.MengeBearbeitet ?? (object)DBNull.Value, Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer).Value = (object)poco.ErledigtDurch?.Id ?? DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[MengeNachbestellen]", OleDbType.Decimal, 15) { Value = poco.MengeNachbestellen ?? (object)DBNull.Value, Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ZuRueckstandSession_Id]", OleDbType.Integer).Value = (object)poco.ZuRueckstandSession?.Id ?? DBNull.Value;
				// The Id parameter is added last because it fills the final "?" in the WHERE
				// clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
                var result = cmd.ExecuteNonQuery();
                return result > 0;
			}
		}

		/// <summary>
		/// Reuses one prepared command; the count includes only pocos whose Id matched a row, so it
		/// can be lower than the number passed in.
		/// </summary>
		public int Update(IEnumerable<RueckstandKopfPoco> pocos)
		{
			int updatedPocos = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Update [RueckstandKopf] Set [PZN]=?, [MengeBearbeitet]=?, [ErledigtDurch_Id]=?, [MengeNachbestellen]=?, [ZuRueckstandSession_Id]=?
  Where [Id]=?"))				
			{
				// Command und Parameter einrichten
				cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
				cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
				cmd.Parameters.Add(new OleDbParameter("[MengeNachbestellen]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters.Add("[ZuRueckstandSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();

				foreach (var poco in pocos)
				{
					cmd.Parameters["[PZN]"].Value = poco.PZN ?? (object)DBNull.Value;
					cmd.Parameters["[MengeBearbeitet]"].Value = poco.MengeBearbeitet ?? (object)DBNull.Value;
					cmd.Parameters["[ErledigtDurch_Id]"].Value = (object)poco.ErledigtDurch?.Id ?? DBNull.Value;
					cmd.Parameters["[MengeNachbestellen]"].Value = poco.MengeNachbestellen ?? (object)DBNull.Value;
					cmd.Parameters["[ZuRueckstandSession_Id]"].Value = (object)poco.ZuRueckstandSession?.Id ?? DBNull.Value;
					cmd.Parameters["[Id]"].Value = poco.Id;
                    
					var result = cmd.ExecuteNonQuery();
                    if (result > 0)
                    {
                        updatedPocos++;
                    }
				}
			}
			return updatedPocos;
		}

		/// <summary>
		/// The affected-row count is read but not returned, so deleting a missing Id gives no
		/// signal to the caller.
		/// </summary>
		public void Delete(RueckstandKopfPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [RueckstandKopf]
  Where [Id]=?"))	
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				var result = cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns how many of the given Ids actually matched and removed a row.
		/// </summary>
		public int Delete(IEnumerable<RueckstandKopfPoco> pocos)
		{
			int changedRows = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [RueckstandKopf]
  Where [Id]=?"))	
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;
					var result = cmd.ExecuteNonQuery();
                    if (result > 0)
                    {
                        changedRows++;
                    }
				}
			}
			return changedRows;
		}

		public void DeleteAll()
		{
			// Has no WHERE clause and removes every row of the table.
			using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [RueckstandKopf]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				var result = cmd.ExecuteNonQuery();
			}
		}

		#endregion

		#region ReadAll eager (post loading optional)
	   
		/// <summary>
		/// Hands the list back unchanged for both values of includeRelations.
		/// </summary>
		private List<RueckstandKopfPoco> ReadAllFromCmdPostProcessRelations(List<RueckstandKopfPoco> result, bool includeRelations)
		{
			return result;
		}

		#endregion

		#region Struct ColumnOrdinals

		/// <summary>
		/// Holds the reader position of each column; a null field means that column is not part of
		/// the select and is skipped when reading.
		/// </summary>
		public struct ColumnOrdinals
		{
			public int? Id;
			public int? PZN;
			public int? MengeBearbeitet;
			public int? ErledigtDurch_Id;
			public int? MengeNachbestellen;
			public int? ZuRueckstandSession_Id;

			/// <summary>
			/// Max over nullable ints ignores nulls; with all fields null it yields null, turned
			/// into -1. For the default map 0..5 it gives 5.
			/// </summary>
			public int MaxOrdinal => new[] { Id, PZN, MengeBearbeitet, ErledigtDurch_Id, MengeNachbestellen, ZuRueckstandSession_Id }.Max() ?? -1;

			public int MinOrdinal => new[] { Id, PZN, MengeBearbeitet, ErledigtDurch_Id, MengeNachbestellen, ZuRueckstandSession_Id }.Min() ?? -1;
		}

		#endregion

		#region special

		/// <summary>
		/// Loads the session's heads without relations, then fills their lists with separate
		/// queries: three per head plus one per SAP position, so N heads with M SAP positions in
		/// total cost 1 + 3N + M queries.
		/// </summary>
		public ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSessionEager(RueckstandSessionPoco rueckstandSessionPoco)
		{
			var rueckstandKopfPocos = FindByFKeyZuRueckstandSession(rueckstandSessionPoco, false).ToList();
			foreach (var rkPoco in rueckstandKopfPocos)
			{
				rkPoco.PositionenSAP = _rueckstandSAPDao.FindByFKeyKopf(rkPoco, false).ToList();
				foreach (var posSAPPoco in rkPoco.PositionenSAP)
				{
					// Infos are loaded per SAP position, so they must be read after PositionenSAP
					// has been assigned.
					posSAPPoco.Infos = _rueckstandSAPInfoDao.FindByFKeyKopf(posSAPPoco, false).ToList();
				}

				rkPoco.PositionenWaWi = _rueckstandWaWiDao.FindByFKeyKopf(rkPoco, false).ToList();

				rkPoco.ArtikelNachfragen = _artikelNachfrageDao.FindByFKeyKopf(rkPoco, false).ToList();
			}

			return rueckstandKopfPocos;
		}

		#endregion
	}
}
