/*
 * Maps rows of the DokumentDBInfo table to DokumentDBInfoPoco objects and back, using positional
 * OleDb commands from the injected command factory for reads, inserts, updates and deletes. The
 * constructor builds the qualified table and column strings and the column ordinals once, and
 * every read path ends in ReadAllFromCmd, which turns reader rows into objects through
 * ReaderToPoco. Batch methods prepare a single command and rebind its parameters for each object,
 * so each object still costs one round trip. Two internal methods run stored procedures over their
 * own SqlClient connection, outside the factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using QUAVABEX.Collections;


namespace JALRINIX.Common.Model.DAO.MsSQL {
///
/// Data access class for [DokumentDBInfo] table.
///
public sealed class DokumentDBInfoDao: DaoBaseRange<DokumentDBInfoPoco, DokumentDBInfoDao.ColumnOrdinals>, IDokumentDBInfoDao {
	/// <summary>
	/// Reader column positions for each mapped field; a null entry means the column is absent from
	/// the result and ReaderToPoco leaves that property at its default.
	/// </summary>
	public struct ColumnOrdinals {
		public int? DokumentDBInfoNr;
		public int? Created;
		public int? Jahr;
		public int? DBGuid;
		public int? Name;
		public int? DBVersion;


		/// <summary>
		/// Max over nullable ints skips nulls and yields null only when every entry is null, which
		/// becomes -1; with the default ordinals 0 to 5 this gives 5, and MinOrdinal gives 0.
		/// </summary>
		public int MaxOrdinal { get { return (new int?[] { DokumentDBInfoNr, Created, Jahr, DBGuid, Name, DBVersion }).Max() ?? -1; } }
		public int MinOrdinal { get { return (new int?[] { DokumentDBInfoNr, Created, Jahr, DBGuid, Name, DBVersion }).Min() ?? -1; } }
	} //struct ColumnOrdinals

	#region Table and column names
	private const string _table = "[DokumentDBInfo]";
	/// 
	/// Qualifier of Table name for use in expression. 
	/// Look at JoinedSelectTables property for its definition.
	/// 
	private readonly string _tableQualifier;

	/// 
	/// Join of this and relation tables that is required by reader: T1 or T1 join T2 join T3 ..
	/// Look at constructor DokumentDBInfoDao(IOleDbCommandFactorySingleDS oleDbCmdFactory) 
	/// for the construction of this property. 
	/// 
	private readonly string _joinedSelectTables;

	private const string _defaultSelectColumns = "[DokumentDBInfoNr], [Created], [Jahr], [DBGuid], [Name], [DBVersion]";
	/// 
	/// _joinedSelectColumns is constructed
	/// in the constructor with concrete qualifier for columns 
	/// 
	private readonly string _joinedSelectColumns;
	
	/// 
	/// Default MaxOrdinal of reader result when data are joined with related tables.
	/// Look at constructor DokumentDBInfoDao(IOleDbCommandFactorySingleDS oleDbCmdFactory) 
	/// for the construction of this property.
	/// 
	private readonly int _defaultJoinedSelectMaxOrdinal;
	#endregion Table and column names

	/// <summary>
	/// Size of the chunks DoFindByKey splits its keys into.
	/// </summary>
	private const int _findByKeyBatchSize = 500;

	/// <summary>
	/// Source of every OleDb command in this class; the constructor rejects a null factory.
	/// </summary>
	protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

	/// <summary>
	/// Opens a fresh SqlClient connection for this single call and disposes it afterwards, so the
	/// stored procedure runs outside any command the factory hands out.
	/// </summary>
	internal void UpdateDokumentDB( int jahr, int dbversion )
	{
	    using ( var conn = new SqlConnection( Fixwerte.GetConnString(1, true) ) ) {            
		        conn.Open();
		        using ( var cmd = new SqlCommand( "exec spUpdateDokDB @Jahr, @Version" ) ) {
		            cmd.Connection = conn;

	                cmd.Parameters.Add( "@Jahr", SqlDbType.Int ).Value = jahr;
	                cmd.Parameters.Add( "@Version", SqlDbType.Int ).Value = dbversion;

		            cmd.ExecuteNonQuery();
		        }
		    }
	}

	/// <summary>
	/// Same connection handling as UpdateDokumentDB, but the procedure gets only the year; its
	/// second argument is passed as a literal NULL.
	/// </summary>
	internal void CreateDokumentDB( int jahr )
	{
	    using ( var conn = new SqlConnection( Fixwerte.GetConnString(1, true) ) ) {            
		        conn.Open();
		        using ( var cmd = new SqlCommand( "exec spCreateDokDB @Jahr, NULL" ) ) {
		            cmd.Connection = conn;

	                cmd.Parameters.Add( "@Jahr", SqlDbType.Int ).Value = jahr;

		            cmd.ExecuteNonQuery();
		        }
		    }
	}

	#region DaoBase abstract members
	public override string Table { get { return _table; } }

	public override string TableQualifier { get { return _tableQualifier; } }

	public override string JoinedSelectTables { get { return _joinedSelectTables; } }

	public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

	public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }
	#endregion DaoBase abstract members, overrides

	#region Table and column names
	/// <summary>
	/// These helpers add a typed parameter, named after the bracketed column unless a name is
	/// given; for OleDb the name is only a label, since values bind by the order of the ? markers.
	/// </summary>
	internal static OleDbParameter AddDokumentDBInfoNr(OleDbParameterCollection dbParams, string paramName = null)
	{
		return dbParams.Add(paramName ?? "[DokumentDBInfoNr]", OleDbType.Integer);
	}

	internal static OleDbParameter AddCreated(OleDbParameterCollection dbParams, string paramName = null)
	{
		return dbParams.Add(paramName ?? "[Created]", OleDbType.Date);
	}

	internal static OleDbParameter AddJahr(OleDbParameterCollection dbParams, string paramName = null)
	{
		return dbParams.Add(paramName ?? "[Jahr]", OleDbType.Integer);
	}

	internal static OleDbParameter AddDBGuid(OleDbParameterCollection dbParams, string paramName = null)
	{
		return dbParams.Add(paramName ?? "[DBGuid]", OleDbType.Guid);
	}

	internal static OleDbParameter AddName(OleDbParameterCollection dbParams, string paramName = null)
	{
		// The length 100 matches the one the Insert, Update and FindOneByName commands use for
		// Name.
		return dbParams.Add(paramName ?? "[Name]", OleDbType.VarWChar, 100);
	}

	internal static OleDbParameter AddDBVersion(OleDbParameterCollection dbParams, string paramName = null)
	{
		return dbParams.Add(paramName ?? "[DBVersion]", OleDbType.Integer);
	}
	#endregion Table and column names

	#region IDataReaderRange<DokumentDBInfoPoco> Members
	public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

	public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

	public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

	public Action<OleDbDataReader, DokumentDBInfoPoco, IntPtr> JoinedSelectReading { get; }

	/// <summary>
	/// Field initializers run before the constructor body, so these ordinals are already set when
	/// the constructor reads DefaultSelectOrdinals; their order must match _defaultSelectColumns.
	/// </summary>
	protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals {
			DokumentDBInfoNr = 0
		, Created = 1
		, Jahr = 2
		, DBGuid = 3
		, Name = 4
		, DBVersion = 5
	};
	#endregion IDataReaderRange<DokumentDBInfoPoco> Members

	public DokumentDBInfoDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
	{
		_cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
		// The table alias; the joined table and column strings below are built from it.
		_tableQualifier = string.Intern( "ddbi" );
		// Yields "[DokumentDBInfo] ddbi".
		_joinedSelectTables = string.Intern( Table + " " + TableQualifier );
		// Putting the alias before each opening bracket turns "[Jahr]" into "ddbi.[Jahr]", and the
		// same for all six columns.
		_joinedSelectColumns = string.Intern( _defaultSelectColumns.Replace("[", TableQualifier+".[") );
		// The out argument writes the readonly field, which the constructor is allowed to do; with
		// the default ordinals it becomes 5.
		GetJoinedOrdinals( true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal );
		JoinedSelectReading = null;
	} //DB ctor

	/// <summary>
	/// Returns no joined ordinals, and only passes the highest ordinal of the given set through
	/// maxOrdinal.
	/// </summary>
	private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
	{
		maxOrdinal = ordinals.MaxOrdinal;
		return null;
	}


	#region DaoBase abstract methods and overrides
	/// <summary>
	/// Builds the query from the base class's column and table helpers, picked by includeRelations,
	/// and reads every row.
	/// </summary>
	protected override ICollection<DokumentDBInfoPoco> DoReadAll(bool includeRelations)
	{
		using ( var cmd = _cmdFactory.CreateOleDbCommand( "Select " + SelectColumns(includeRelations) + " From "
			+ SelectTables(includeRelations) ) ) {
			return ReadAllFromCmd( cmd, includeRelations );
		}
	}

	public override DokumentDBInfoPoco FindOneByKey(DokumentDBInfoPoco poco, bool includeRelations = true)
	{
		// The filter uses the ddbi alias, so it needs a FROM clause that declares that alias.
		using ( var cmd = _cmdFactory.CreateOleDbCommand( "Select " + SelectColumns(includeRelations) + " From "
				+ SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[DokumentDBInfoNr]=?" ) ) 
		{
	        // The only ? marker, bound to the key of the given object; the other fields of poco
	        // are ignored.
	        cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer).Value = poco.DokumentDBInfoNr;
			// Returns null when no row matches and throws if more than one does.
			return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
		}
	}
	
	/// <summary>
	/// Keys are taken in chunks of 500, but each key is still looked up by its own FindOneByKey
	/// query, and a missing key adds a null to the result in its input position.
	/// </summary>
	protected override ICollection<DokumentDBInfoPoco> DoFindByKey(IEnumerable<DokumentDBInfoPoco> primaryKeys, bool includeRelations)
	{
		var result = new List<DokumentDBInfoPoco>();
		foreach ( var batch in primaryKeys.Batch(_findByKeyBatchSize) ) {
			foreach ( var key in batch ) {
				result.Add( FindOneByKey( key, includeRelations ) );
			}
		}
		return result;
	}

	protected override List<DokumentDBInfoPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals
			, Action<OleDbDataReader, DokumentDBInfoPoco, int> readCustomColumns = null)
	{
		var result = new List<DokumentDBInfoPoco>();
		using ( var rdr = cmd.ExecuteReader() ) {
			// Called once before the loop; since it returns null here, the JoinedSelectReading
			// call below is skipped.
			IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var newMaxOrdinal );
			while ( rdr.Read() ) {
				DokumentDBInfoPoco poco = ReaderToPoco( rdr, includeRelations, ordinals);
				if ( poco != null ) {
					if ( includeRelations && joinedOrdinals.HasValue ) {
						JoinedSelectReading( rdr, poco, joinedOrdinals.Value );
					}
					if ( readCustomColumns != null ) {
						// The callback gets the highest mapped ordinal (5 with the defaults), so
						// it can read any extra columns that come after the mapped ones.
						readCustomColumns( rdr, poco, newMaxOrdinal );
					}
					result.Add( poco );
				}
			} 
		}
		// The post-processing step hands the list back unchanged.
		return ReadAllFromCmdPostProcessRelations( result, includeRelations );
	}

	/// <summary>
	/// Reads only the columns whose ordinal is set; Name goes through CheckForDBNull because it may
	/// be null, while GetFieldValue on the other columns throws on a database NULL.
	/// </summary>
	protected override DokumentDBInfoPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
	{
		var poco = new DokumentDBInfoPoco();
		if ( ordinals.DokumentDBInfoNr.HasValue ) { poco.DokumentDBInfoNr = reader.GetFieldValue<int> (ordinals.DokumentDBInfoNr.Value); }
		if ( ordinals.Created.HasValue ) { poco.Created = reader.GetFieldValue<DateTime> (ordinals.Created.Value); }
		if ( ordinals.Jahr.HasValue ) { poco.Jahr = reader.GetFieldValue<int> (ordinals.Jahr.Value); }
		if ( ordinals.DBGuid.HasValue ) { poco.DBGuid = reader.GetFieldValue<Guid> (ordinals.DBGuid.Value); }
		if ( ordinals.Name.HasValue ) { poco.Name = reader.CheckForDBNull<string>( ordinals.Name.Value); }
		if ( ordinals.DBVersion.HasValue ) { poco.DBVersion = reader.GetFieldValue<int> (ordinals.DBVersion.Value); }

		return poco;
	} //ReaderToPoco

	#endregion DaoBase abstract methods and overrides


	#region Save
	public void Insert(DokumentDBInfoPoco poco)
	{
		// OUTPUT INSERTED returns the key the database generated, so the insert runs as a reader
		// rather than as a non-query.
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Insert into [DokumentDBInfo]([Created], [Jahr], [DBGuid], [Name], [DBVersion]) OUTPUT INSERTED.[DokumentDBInfoNr] Values (?, ?, ?, ?, ?)" ) ) {
			// OleDb binds by position, so these Add calls must keep the order of the ? markers in
			// the statement.
			cmd.Parameters.Add("[Created]", OleDbType.Date).Value = poco.Created;
			cmd.Parameters.Add("[Jahr]", OleDbType.Integer).Value = poco.Jahr;
			cmd.Parameters.Add("[DBGuid]", OleDbType.Guid).Value = poco.DBGuid;
			// A null Name is sent as DBNull, because a plain null value would leave the parameter
			// without a value.
			cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 100).Value = poco.Name ?? (object) DBNull.Value;
			cmd.Parameters.Add("[DBVersion]", OleDbType.Integer).Value = poco.DBVersion;

            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
            
			using ( var r = cmd.ExecuteReader() ) {
				r.Read();
				// Writes the generated key back into the object that was passed in.
				poco.DokumentDBInfoNr = r.GetInt32(0);
			} //using reader
		}
	}
	/// <summary>
	/// Prepares once and rebinds the same parameters for each object; the method opens no
	/// transaction, so rows inserted before a failing one stay in the table.
	/// </summary>
	public int Insert(IEnumerable<DokumentDBInfoPoco> pocos)
	{
		int result = 0;
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Insert into [DokumentDBInfo]([Created], [Jahr], [DBGuid], [Name], [DBVersion]) OUTPUT INSERTED.[DokumentDBInfoNr] Values (?, ?, ?, ?, ?)" ) ) {
			cmd.Parameters.Add("[Created]", OleDbType.Date);
			cmd.Parameters.Add("[Jahr]", OleDbType.Integer);
			cmd.Parameters.Add("[DBGuid]", OleDbType.Guid);
			cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 100);
			cmd.Parameters.Add("[DBVersion]", OleDbType.Integer);
			
			cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			
			foreach ( var poco in pocos ) {
				cmd.Parameters["[Created]"].Value = poco.Created;
				cmd.Parameters["[Jahr]"].Value = poco.Jahr;
				cmd.Parameters["[DBGuid]"].Value = poco.DBGuid;
				cmd.Parameters["[Name]"].Value = poco.Name ?? (object) DBNull.Value;
				cmd.Parameters["[DBVersion]"].Value = poco.DBVersion;
			
				using ( var r = cmd.ExecuteReader() ) {
					r.Read();
					poco.DokumentDBInfoNr = r.GetInt32(0);
				} //using reader
				// Counts every object processed; each one that reaches this line has had its
				// generated key set.
				result++;
			} //foreach
		}
		return result;
	}

	public bool Update(DokumentDBInfoPoco poco)
	{
		// The key parameter comes last to match the Where marker; every other column is
		// overwritten with the object's values.
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Update [DokumentDBInfo] Set [Created]=?, [Jahr]=?, [DBGuid]=?, [Name]=?, [DBVersion]=?
  Where [DokumentDBInfoNr]=?" ) ) {
			cmd.Parameters.Add("[Created]", OleDbType.Date).Value = poco.Created;
			cmd.Parameters.Add("[Jahr]", OleDbType.Integer).Value = poco.Jahr;
			cmd.Parameters.Add("[DBGuid]", OleDbType.Guid).Value = poco.DBGuid;
			cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 100).Value = poco.Name ?? (object) DBNull.Value;
			cmd.Parameters.Add("[DBVersion]", OleDbType.Integer).Value = poco.DBVersion;
			cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer).Value = poco.DokumentDBInfoNr;
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			// True when the key matched at least one row; false when the key is not in the table.
			return cmd.ExecuteNonQuery() > 0;
		}
	}

	/// <summary>
	/// Counts only the objects whose key matched a row, so an input of 3 with one unknown key
	/// returns 2.
	/// </summary>
	public int Update(IEnumerable<DokumentDBInfoPoco> pocos)
	{
		int result = 0;
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Update [DokumentDBInfo] Set [Created]=?, [Jahr]=?, [DBGuid]=?, [Name]=?, [DBVersion]=?
  Where [DokumentDBInfoNr]=?" ) ) {
			cmd.Parameters.Add("[Created]", OleDbType.Date);
			cmd.Parameters.Add("[Jahr]", OleDbType.Integer);
			cmd.Parameters.Add("[DBGuid]", OleDbType.Guid);
			cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 100);
			cmd.Parameters.Add("[DBVersion]", OleDbType.Integer);
			cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer);
			
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			
			foreach ( var poco in pocos ) {
				cmd.Parameters["[Created]"].Value = poco.Created;
				cmd.Parameters["[Jahr]"].Value = poco.Jahr;
				cmd.Parameters["[DBGuid]"].Value = poco.DBGuid;
				cmd.Parameters["[Name]"].Value = poco.Name ?? (object) DBNull.Value;
				cmd.Parameters["[DBVersion]"].Value = poco.DBVersion;
				cmd.Parameters["[DokumentDBInfoNr]"].Value = poco.DokumentDBInfoNr;
				if ( cmd.ExecuteNonQuery() > 0 ) {
					result++;
				} 
			}
		}
		return result;
	}
	#endregion Save

	#region Delete
	/// <summary>
	/// Deletes by key alone, and the affected row count is not reported.
	/// </summary>
	public void Delete(DokumentDBInfoPoco poco)
	{
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Delete From [DokumentDBInfo]
  Where [DokumentDBInfoNr]=?" ) ) {
			cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer).Value = poco.DokumentDBInfoNr;
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			cmd.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Returns the number of objects whose key matched a row; an empty input returns 0.
	/// </summary>
	public int Delete(IEnumerable<DokumentDBInfoPoco> pocos)
	{
		int result = 0;
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Delete From [DokumentDBInfo]
  Where [DokumentDBInfoNr]=?" ) ) {
			cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer);
			
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			
			foreach ( var poco in pocos ) {
				cmd.Parameters["[DokumentDBInfoNr]"].Value = poco.DokumentDBInfoNr;
				if ( cmd.ExecuteNonQuery() > 0 ) {
					result++;
				} 
			}
		}
		return result;
	}

	/// <summary>
	/// Runs with no Where clause, so every row of the table is removed.
	/// </summary>
	public void DeleteAll()
	{
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Delete From [DokumentDBInfo]" ) ) {
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
			cmd.ExecuteNonQuery();
		}
	}
	#endregion Delete

	private List<DokumentDBInfoPoco> ReadAllFromCmdPostProcessRelations(List<DokumentDBInfoPoco> result, bool includeRelations)
	{
		return result;
	}

	#region Special finders
	/// 
	/// Finds the first DokumentDBInfoPoco with the given Name or null.
	/// 
	public DokumentDBInfoPoco FindOneByName( string name )
	{
		// Uses unqualified columns in the default order, so _defaultSelectColumnsOrdinals (0 to 5)
		// lines up with this select list.
		using ( var cmd = _cmdFactory.CreateOleDbCommand( @"Select [DokumentDBInfoNr], [Created], [Jahr], [DBGuid], [Name], [DBVersion] From [DokumentDBInfo]
 Where [Name]=?" ) ) {
			// A null name is sent as DBNull.
			cmd.Parameters.Add( "[Name]", OleDbType.VarWChar, 100 ).Value = name ?? (object) DBNull.Value;

			// If several rows share the name, the first row the reader returns wins; if none
			// match, the result is null.
			return ReadAllFromCmd( cmd, true, _defaultSelectColumnsOrdinals ).FirstOrDefault();
		}
	}
	#endregion Special finders

}
}
