/*
 * Maps rows of the OblezaDokument table to OblezaDokumentPoco objects and back through OleDb
 * commands built by the injected factory. Reads converge on ReadAllFromCmd, which runs a command,
 * turns each row into a poco by column position with ReaderToPoco and hands the list through a
 * post-processing step. Positions come from a ColumnOrdinals value that must match the order of
 * columns in the SELECT text. Writes bind poco fields to positional parameters; the batch variants
 * prepare one command and reuse it for every poco. Insert writes the database-generated Id back
 * into each poco.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
	public sealed class OblezaDokumentDao
		: DaoBaseRange<OblezaDokumentPoco, OblezaDokumentDao.ColumnOrdinals>
		, IOblezaDokumentDao
	{			
		/// <summary>
		/// DoFindByKey groups keys into chunks of this size, but each key in a chunk still runs its
		/// own FindOneByKey query.
		/// </summary>
		private const int _findByKeyBatchSize = 500;

		/// <summary>
		/// Source of every command this class runs; set once in the constructor and never null
		/// afterwards.
		/// </summary>
		protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		#region Table
		private const string _table = "[OblezaDokument]";

		public override string Table
		{
			get { return _table; }
		}
		#endregion

		#region TableQualifier
		/// <summary>
		/// Alias used in joined selects; as a field initializer it is set before the constructor
		/// body reads TableQualifier.
		/// </summary>
		private readonly string _tableQualifier = string.Intern("hd");

		public override string TableQualifier
		{
			get { return _tableQualifier; }
		}
		#endregion
		
		#region JoinedSelectTables
		private readonly string _joinedSelectTables;

		public override string JoinedSelectTables
		{
			get { return _joinedSelectTables; }
		}
		#endregion

		#region DefaultSelectColumns
		/// <summary>
		/// Column order here fixes the reader positions in _defaultSelectColumnsOrdinals: Id is 0
		/// and ArchiveId is 4.
		/// </summary>
		private const string _defaultSelectColumns = "[Id], [ArchiveDocumentId], [ArchiveDocumentTyp], [ArchiveObjectTyp], [ArchiveId]";

		public override string DefaultSelectColumns
		{
			get { return _defaultSelectColumns; }
		}
		#endregion

		#region JoinedSelectColumns
		/// <summary>
		/// Same list with each column prefixed by the alias, e.g. "hd.[Id], hd.[ArchiveDocumentId],
		/// ...".
		/// </summary>
		private readonly string _joinedSelectColumns;

		public override string JoinedSelectColumns
		{
			get { return _joinedSelectColumns; }
		}
		#endregion
		
		#region Params
		            
		/// <summary>
		/// OleDb binds parameters by position, not by name, so these helpers must be called in the
		/// order the "?" placeholders appear; the default name is only a label.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}
		        
		internal static OleDbParameter AddArchiveDocumentId(OleDbParameterCollection dbParams, string paramName = null)
		{
			// The size of 50 matches the binding for this column in the insert, update and lookup
			// commands below.
			return dbParams.Add(paramName ?? "[ArchiveDocumentId]", OleDbType.VarWChar, 50);
		}
		        
		internal static OleDbParameter AddArchiveDocumentTyp(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ArchiveDocumentTyp]", OleDbType.VarWChar, 5);
		}
		        
		internal static OleDbParameter AddArchiveObjectTyp(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ArchiveObjectTyp]", OleDbType.VarWChar, 10);
		}
		        
		internal static OleDbParameter AddArchiveId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ArchiveId]", OleDbType.VarWChar, 5);
		}
		#endregion
		
		#region ColumnOrdinals
		/// <summary>
		/// Reader positions per column; a null entry means the column is not in the result set, and
		/// ReaderToPoco then leaves that property unset.
		/// </summary>
		public struct ColumnOrdinals
		{			
			public int? Id;
			public int? ArchiveDocumentId;
			public int? ArchiveDocumentTyp;
			public int? ArchiveObjectTyp;
			public int? ArchiveId;
			/// <summary>
			/// Max over int? skips nulls, so it returns null only when every entry is null, which
			/// maps to -1. With the default ordinals 0..4 the result is 4.
			/// </summary>
			public int MaxOrdinal
			{
				get
				{
					var max = new int?[]{Id, ArchiveDocumentId, ArchiveDocumentTyp, ArchiveObjectTyp, ArchiveId}.Max();
					return max == null ? -1 : max.GetValueOrDefault();
				}
			}
			/// <summary>
			/// Same rule as MaxOrdinal. With the default ordinals the result is 0; with every entry
			/// null it is -1.
			/// </summary>
			public int MinOrdinal
			{
				get
				{
					var min = new int?[]{Id, ArchiveDocumentId, ArchiveDocumentTyp, ArchiveObjectTyp, ArchiveId}.Min();
					return min == null ? -1 : min.GetValueOrDefault();
				}
			}
		}
		#endregion
		
		#region DefaultSelectOrdinals
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
		{				
			Id = 0,
			ArchiveDocumentId = 1,
			ArchiveDocumentTyp = 2,
			ArchiveObjectTyp = 3,
			ArchiveId = 4,
		};

		public override ColumnOrdinals DefaultSelectOrdinals
		{
			get { return _defaultSelectColumnsOrdinals; }
		}
		#endregion

		#region DefaultSelectMaxOrdinal

		public override int DefaultSelectMaxOrdinal
		{
			get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
		}
		#endregion
		
		#region DefaultJoinedSelectMaxOrdinal
		/// <summary>
		/// Filled by the constructor through the out parameter of GetJoinedOrdinals; with the
		/// default ordinals it is 4.
		/// </summary>
		readonly int _defaultJoinedSelectMaxOrdinal;
		
		public override int DefaultJoinedSelectMaxOrdinal
		{
			get { return _defaultJoinedSelectMaxOrdinal; }
		}
		#endregion
		
		#region JoinedSelectReading
		
		/// <summary>
		/// Callback for reading related columns. The constructor sets it to null, and
		/// ReadAllFromCmd only calls it when GetJoinedOrdinals returns a value.
		/// </summary>
		public Action<OleDbDataReader, OblezaDokumentPoco, IntPtr>
			JoinedSelectReading { get; }
		#endregion
				
		#region Constructor			
		public OblezaDokumentDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)			
		{
			_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
			// Yields "[OblezaDokument] hd" for joined selects.
			_joinedSelectTables = string.Intern(Table + " " + TableQualifier);
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
			// Called only for its out value; the returned value is discarded here.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
			JoinedSelectReading = null;
		}

		/// <summary>
		/// Reports the highest mapped position through maxOrdinal and returns null, so
		/// ReadAllFromCmd skips JoinedSelectReading.
		/// </summary>
		IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
															
			return null;
		}
		#endregion
						
		#region ReadAllPending
		/// <summary>
		/// Returns documents that have at least one Dokument row pointing at them with
		/// DokumentdatenId NULL and DownloadFehlerhaft = 0. A document with several such rows still
		/// appears once, because EXISTS only tests for a match.
		/// </summary>
		public ICollection<OblezaDokumentPoco> ReadAllPending(bool includeRelations = true)
		{
			// Qualifies each column for the subquery's scope, e.g. "[Id], [ArchiveDocumentId]"
			// becomes "OblezaDokument.[Id], OblezaDokument.[ArchiveDocumentId]".
			string select = _defaultSelectColumns.Replace("[", "OblezaDokument.[");
			using (var cmd = _cmdFactory.CreateOleDbCommand($@"SELECT {select} FROM OblezaDokument 
 WHERE EXISTS
(
  SELECT 1 
  FROM Dokument
  WHERE OblezaDokument_Id = OblezaDokument.Id
  AND Dokument.DokumentdatenId IS NULL
  AND Dokument.DownloadFehlerhaft = 0
)
")
			)
			{
				// The subquery selects the plain default column list, so DefaultSelectOrdinals
				// (0..4) lines up with the reader.
				return ReadAllFromCmd(cmd, includeRelations, DefaultSelectOrdinals, null);
			}
		}
		#endregion
		
		#region FindOneByKeys
		/// <summary>
		/// Looks up a row by the three archive fields. If several rows match, FirstOrDefault
		/// returns whichever one the server yields first; if none match, it returns null.
		/// </summary>
		public OblezaDokumentPoco FindOneByKeys(
			string ArchiveDocumentId,
			string ArchiveDocumentTyp,
			string ArchiveId
		)			
		{
			#region OleDBStatement
			const string cmdSql =
              "Select [Id], [ArchiveDocumentId], [ArchiveDocumentTyp], [ArchiveObjectTyp], [ArchiveId] From OblezaDokument" +
			  " WHERE ArchiveDocumentId = ?" + 
  			  " AND ArchiveDocumentTyp = ?" + 
  			  " AND ArchiveId = ?";
			#endregion
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{
				                // A null argument is sent as DBNull. Under standard SQL comparison
				                // "= NULL" matches no rows, so a null key finds nothing. These
				                // three Adds must stay in the same order as the placeholders.
				                cmd.Parameters.Add("[ArchiveDocumentId]", OleDbType.VarWChar, 50).Value = ArchiveDocumentId as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveDocumentTyp]", OleDbType.VarWChar, 5).Value = ArchiveDocumentTyp as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveId]", OleDbType.VarWChar, 5).Value = ArchiveId as object ?? DBNull.Value;
				return ReadAllFromCmd(cmd, true, _defaultSelectColumnsOrdinals).FirstOrDefault();
			}
		}
		#endregion

		#region ReadAll
		protected override ICollection<OblezaDokumentPoco> DoReadAll(bool includeRelations)
		{
			// SelectColumns and SelectTables pick the plain or the joined column and table text
			// depending on includeRelations.
			using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
			{
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}
		#endregion
									
		#region FindOneByKey
		public override OblezaDokumentPoco FindOneByKey(OblezaDokumentPoco poco, bool includeRelations = true)
		{
			#region OleDBStatement
			// The WHERE clause names the column through the "hd" qualifier, so the FROM text must
			// declare that alias.
			string cmdSql =
		      "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[Id]=?";
			#endregion	
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{				    
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

				// SingleOrDefault returns null when no row has the Id and throws when more than
				// one row does.
				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}
		#endregion
		
		#region DoFindByKey
		/// <summary>
		/// The result has one entry per key, in input order. A key with no matching row adds a null
		/// entry rather than being skipped.
		/// </summary>
		protected override ICollection<OblezaDokumentPoco> DoFindByKey(IEnumerable<OblezaDokumentPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<OblezaDokumentPoco>();
			foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
			{
				foreach (OblezaDokumentPoco poco in batch)
				{
					result.Add(FindOneByKey(poco, includeRelations));
				}
			}
			return result;
		}
		#endregion

		#region ReadAllFromCmd
		/// <summary>
		/// The ordinals must describe the command's SELECT list. readCustomColumns receives
		/// maxOrdinal (4 for the default ordinals), the last position the poco mapping used, so it
		/// can read extra columns past it.
		/// </summary>
		protected override List<OblezaDokumentPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, OblezaDokumentPoco, int> readCustomColumns = null)
		{
			var result = new List<OblezaDokumentPoco>();
			using (var reader = cmd.ExecuteReader())
			{
				int maxOrdinal;
				// Recomputed per call because includeRelations and ordinals vary by caller.
				var ordinaryOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out maxOrdinal);
				while (reader.Read())
				{
					var poco = ReaderToPoco(reader, includeRelations, ordinals);
					// Rows for which ReaderToPoco yields null are dropped from the result instead
					// of added.
					if (poco != null)
					{
						if (includeRelations && ordinaryOrdinals != null)
						{
							JoinedSelectReading(reader, poco, ordinaryOrdinals.Value);
						}
						if (readCustomColumns != null)
						{
							readCustomColumns(reader, poco, maxOrdinal);
						}
						result.Add(poco);
					}
				}
			}
			// Pass-through step: the list comes back unchanged.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}
		#endregion
		
		#region ReaderToPoco
		/// <summary>
		/// Only columns with a position are read. Id is read with GetFieldValue&lt;int&gt;, so a
		/// DBNull in that column throws; the string columns go through CheckForDBNull.
		/// </summary>
		protected override OblezaDokumentPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var result = new OblezaDokumentPoco();
			if (ordinals.Id != null) result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
			if (ordinals.ArchiveDocumentId != null) result.ArchiveDocumentId = reader.CheckForDBNull<string>(ordinals.ArchiveDocumentId.Value);
			if (ordinals.ArchiveDocumentTyp != null) result.ArchiveDocumentTyp = reader.CheckForDBNull<string>(ordinals.ArchiveDocumentTyp.Value);
			if (ordinals.ArchiveObjectTyp != null) result.ArchiveObjectTyp = reader.CheckForDBNull<string>(ordinals.ArchiveObjectTyp.Value);
			if (ordinals.ArchiveId != null) result.ArchiveId = reader.CheckForDBNull<string>(ordinals.ArchiveId.Value);
			return result;
		}
		#endregion
		
		#region Insert
		/// <summary>
		/// The column list leaves out Id, and OUTPUT INSERTED.[Id] returns the value the database
		/// generated, which is copied into poco.Id.
		/// </summary>
		public void Insert(OblezaDokumentPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [OblezaDokument]([ArchiveDocumentId], [ArchiveDocumentTyp], [ArchiveObjectTyp], [ArchiveId]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
			{
				                cmd.Parameters.Add("[ArchiveDocumentId]", OleDbType.VarWChar, 50).Value = poco.ArchiveDocumentId as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveDocumentTyp]", OleDbType.VarWChar, 5).Value = poco.ArchiveDocumentTyp as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveObjectTyp]", OleDbType.VarWChar, 10).Value = poco.ArchiveObjectTyp as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveId]", OleDbType.VarWChar, 5).Value = poco.ArchiveId as object ?? DBNull.Value;
				// Prepare is called after all parameters are added, once their types and sizes are
				// set.
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using (var reader = cmd.ExecuteReader())
				{
					reader.Read();
					poco.Id = reader.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Returns how many pocos were inserted; an empty sequence gives 0. Each poco gets its new
		/// Id as it is written.
		/// </summary>
		public int Insert(IEnumerable<OblezaDokumentPoco> pocos)
		{
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [OblezaDokument]([ArchiveDocumentId], [ArchiveDocumentTyp], [ArchiveObjectTyp], [ArchiveId]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
			{
				                // Parameters are declared once with types and sizes so the
				                // prepared command can be reused; only their values change inside
				                // the loop.
				                cmd.Parameters.Add("[ArchiveDocumentId]", OleDbType.VarWChar, 50);
				                cmd.Parameters.Add("[ArchiveDocumentTyp]", OleDbType.VarWChar, 5);
				                cmd.Parameters.Add("[ArchiveObjectTyp]", OleDbType.VarWChar, 10);
				                cmd.Parameters.Add("[ArchiveId]", OleDbType.VarWChar, 5);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(OblezaDokumentPoco poco in pocos)
				{
					                cmd.Parameters["[ArchiveDocumentId]"].Value = poco.ArchiveDocumentId as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveDocumentTyp]"].Value = poco.ArchiveDocumentTyp as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveObjectTyp]"].Value = poco.ArchiveObjectTyp as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveId]"].Value = poco.ArchiveId as object ?? DBNull.Value;
					// The OUTPUT clause makes each insert return a one-row result, so a reader is
					// used instead of ExecuteNonQuery.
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
		#endregion
		
		#region Update
		/// <summary>
		/// Returns true when at least one row had the poco's Id. Every column except Id is
		/// overwritten, including with NULL where the poco field is null.
		/// </summary>
		public bool Update(OblezaDokumentPoco poco)
		{
			#region OleDBStatement
			const string cmdSql =
			    "Update [OblezaDokument] Set" +
				" [ArchiveDocumentId]=?," + 
				" [ArchiveDocumentTyp]=?," + 
				" [ArchiveObjectTyp]=?," + 
				" [ArchiveId]=?" +
			  "\r\n  Where [Id]=?";
			#endregion
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{
				                cmd.Parameters.Add("[ArchiveDocumentId]", OleDbType.VarWChar, 50).Value = poco.ArchiveDocumentId as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveDocumentTyp]", OleDbType.VarWChar, 5).Value = poco.ArchiveDocumentTyp as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveObjectTyp]", OleDbType.VarWChar, 10).Value = poco.ArchiveObjectTyp as object ?? DBNull.Value;
				                cmd.Parameters.Add("[ArchiveId]", OleDbType.VarWChar, 5).Value = poco.ArchiveId as object ?? DBNull.Value;
				                // Id is added last because its placeholder comes last in the SQL,
				                // after the SET values.
				                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return (cmd.ExecuteNonQuery() > 0);
			}
		}

		/// <summary>
		/// Counts only pocos whose Id matched a row; pocos with no matching row are not counted and
		/// raise no error.
		/// </summary>
		public int Update(IEnumerable<OblezaDokumentPoco> pocos)
		{
			#region OleDBStatement
			const string cmdSql =
			    "Update [OblezaDokument] Set" +
				" [ArchiveDocumentId]=?," + 
				" [ArchiveDocumentTyp]=?," + 
				" [ArchiveObjectTyp]=?," + 
				" [ArchiveId]=?" +
			  "\r\n  Where [Id]=?";
			#endregion
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{
				                cmd.Parameters.Add("[ArchiveDocumentId]", OleDbType.VarWChar, 50);
				                cmd.Parameters.Add("[ArchiveDocumentTyp]", OleDbType.VarWChar, 5);
				                cmd.Parameters.Add("[ArchiveObjectTyp]", OleDbType.VarWChar, 10);
				                cmd.Parameters.Add("[ArchiveId]", OleDbType.VarWChar, 5);
				                cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(OblezaDokumentPoco poco in pocos)
				{
					                cmd.Parameters["[ArchiveDocumentId]"].Value = poco.ArchiveDocumentId as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveDocumentTyp]"].Value = poco.ArchiveDocumentTyp as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveObjectTyp]"].Value = poco.ArchiveObjectTyp as object ?? DBNull.Value;
					                cmd.Parameters["[ArchiveId]"].Value = poco.ArchiveId as object ?? DBNull.Value;
					                cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						result ++;
					}
				}
			}
			return result;
		}
		#endregion
		
		#region Delete
		/// <summary>
		/// The affected-row count is ignored, so deleting an Id that has no row has no visible
		/// effect.
		/// </summary>
		public void Delete(OblezaDokumentPoco poco)
		{
			#region OleDBStatement
			const string cmdSql =
			    "Delete From [OblezaDokument]" +
			  "\r\n  Where [Id]=?";
			#endregion
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{
				                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns the number of pocos whose Id matched a row; repeated Ids count only the first
		/// time, since the row is gone after that.
		/// </summary>
		public int Delete(IEnumerable<OblezaDokumentPoco> pocos)
		{
			#region OleDBStatement
			const string cmdSql =
			    "Delete From [OblezaDokument]" +
			  "\r\n  Where [Id]=?";
			#endregion
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand(cmdSql))
			{
				                cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(OblezaDokumentPoco poco in pocos)
				{
					                cmd.Parameters["[Id]"].Value = poco.Id;
					if (cmd.ExecuteNonQuery() > 0)
					{
						result ++;
					}
				}
			}
			return result;
		}
		#endregion
		
		#region DeleteAll
		/// <summary>
		/// Runs with no WHERE clause and removes every row in the table.
		/// </summary>
		public void DeleteAll()
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [OblezaDokument]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}
    	#endregion
		
		#region PostProcess
		/// <summary>
		/// Called last by ReadAllFromCmd; returns the same list it receives.
		/// </summary>
		List<OblezaDokumentPoco> ReadAllFromCmdPostProcessRelations(List<OblezaDokumentPoco> result, bool includeRelations)
		{
			return result;
		}
		#endregion
	}
}
