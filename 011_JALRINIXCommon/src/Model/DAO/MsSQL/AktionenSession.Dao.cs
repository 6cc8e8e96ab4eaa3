/*
 * Maps rows of the AktionenSession table to AktionenSessionPoco objects and writes them back
 * through OLE DB commands from the injected command factory. Reads build a Select from
 * SelectColumns and SelectTables and hand the command to ReadAllFromCmd, which turns each row into
 * a poco with ReaderToPoco using the positions held in ColumnOrdinals. The two user foreign keys
 * come back as key-only UserPoco objects that carry just an Id. Writes bind parameters
 * positionally, in the same order as the column lists in their SQL. The batch Insert, Update and
 * Delete prepare one command and rebind it for each item, and the Id that Insert reads back is the
 * key that later Update, Delete and FindOneByKey calls use.
 */
namespace JALRINIX.Common.Model.DAO.MsSQL
{
	using System;
  using System.Collections.Generic;
  using System.Data;
	using System.Data.OleDb;
  using System.Linq;
  using Obleza.DB;
  using Obleza.DB.DAO;
  using QUAVABEX.Collections;
  using JALRINIX.Common.Model.Poco;

  /// <summary>
  /// Data access object for one table, built on DaoBaseRange with ColumnOrdinals as the
  /// column-position type; it holds no per-call state beyond the strings and ordinals fixed in the
  /// constructor.
  /// </summary>
  public sealed class AktionenSessionDao 
: DaoBaseRange<AktionenSessionPoco, AktionenSessionDao.ColumnOrdinals>, IAktionenSessionDao
  {
    #region Table, columns

    private const string _table = "[AktionenSession]";
    private readonly string _tableQualifier;

    private readonly string _joinedSelectTables;
    /// <summary>
    /// The order of these ten columns fixes the reader positions 0 to 9 in
    /// _defaultSelectColumnsOrdinals, so the two must be changed together.
    /// </summary>
    private const string _defaultSelectColumns = "[Id], [Start], [ErledigtAm], [Status], [AngelegtVon_Id], [ErledigtVon_Id], [SAPCalculationTime], [LadeStart], [LadeEnde], [SessionLadeschritt]";
    private readonly string _joinedSelectColumns;

    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

    public override string Table { get { return _table; } }
    public override string TableQualifier { get { return _tableQualifier; } }

    public override string JoinedSelectTables { get { return _joinedSelectTables; } }
    public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
    public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

    /// <summary>
    /// Each helper adds a typed parameter named after its column unless paramName overrides it;
    /// with OLE DB the ? markers bind by position, so callers must add these in the order the SQL
    /// text expects.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
    internal static OleDbParameter AddStart(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Start]", OleDbType.Date); }
    internal static OleDbParameter AddErledigtAm(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[ErledigtAm]", OleDbType.Date); }
    internal static OleDbParameter AddStatus(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Status]", OleDbType.Integer); }
    internal static OleDbParameter AddAngelegtVon_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[AngelegtVon_Id]", OleDbType.Integer); }
    internal static OleDbParameter AddErledigtVon_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[ErledigtVon_Id]", OleDbType.Integer); }
    internal static OleDbParameter AddSAPCalculationTime(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[SAPCalculationTime]", OleDbType.Date); }
    internal static OleDbParameter AddLadeStart(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[LadeStart]", OleDbType.Date); }
    internal static OleDbParameter AddLadeEnde(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[LadeEnde]", OleDbType.Date); }
    internal static OleDbParameter AddSessionLadeschritt(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[SessionLadeschritt]", OleDbType.Integer); }
    #endregion

    #region Column ordinals

		public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
    public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
    /// <summary>
    /// Positions match _defaultSelectColumns one to one: Id is read from reader column 0,
    /// SessionLadeschritt from column 9, so MaxOrdinal here is 9.
    /// </summary>
    protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
      {
        Id = 0, Start = 1, ErledigtAm = 2, Status = 3, AngelegtVon_Id = 4, ErledigtVon_Id = 5, SAPCalculationTime = 6, LadeStart = 7, LadeEnde = 8, SessionLadeschritt = 9, 
      };

    public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
    private readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>
    /// Set to null in the constructor; ReadAllFromCmd only calls it when GetJoinedOrdinals returns
    /// a value.
    /// </summary>
    public Action<OleDbDataReader, AktionenSessionPoco, IntPtr> JoinedSelectReading { get; }

    #endregion

    public AktionenSessionDao(
      IOleDbCommandFactorySingleDS oleDbCmdFactory)
      : base()
    {
      // A null factory fails here rather than at the first query.
      _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

      _tableQualifier = string.Intern("a");

      // Gives "[AktionenSession] a", the aliased table that the Where clauses in FindOneByKey and
      // the finders refer to as a.[column].
      _joinedSelectTables = string.Intern(Table + " " + TableQualifier);

      // Prefixes every "[" with the alias, turning "[Id], [Start], ..." into "a.[Id], a.[Start],
      // ..."; this only works because each column name appears exactly once in brackets.
      _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
      
      JoinedSelectReading = null;
    }

    /// <summary>
    /// Reports the highest plain ordinal through maxOrdinal and returns null, so ReadAllFromCmd
    /// skips JoinedSelectReading and custom column readers receive ordinals.MaxOrdinal.
    /// </summary>
    private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
    {
      maxOrdinal = ordinals.MaxOrdinal;
      return null;
    }
    
    /// <summary>
    /// Reads every row of the table with no Where clause; an empty table yields an empty
    /// collection.
    /// </summary>
    protected override ICollection<AktionenSessionPoco> DoReadAll(bool includeRelations)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + ""))
      {
        return ReadAllFromCmd(cmd, includeRelations, null);
      }
    }

    /// <summary>
    /// Looks up one row by poco.Id; SingleOrDefault returns null when no row matches and throws if
    /// more than one does.
    /// </summary>
    public override AktionenSessionPoco FindOneByKey(AktionenSessionPoco poco, bool includeRelations = true)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
      {
        // The single ? marker is bound by position, so the parameter name does not have to match
        // the SQL text.
        var dbParam1 = cmd.Parameters.Add("[Id]", OleDbType.Integer);
        dbParam1.Value = poco.Id;

        return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
      }
    }

    private const int _findByKeyBatchSize = 500;
    /// <summary>
    /// Keys are walked in groups of _findByKeyBatchSize, but each key still runs its own
    /// FindOneByKey query, so the result has one entry per key in input order, with null where no
    /// row was found.
    /// </summary>
    protected override ICollection<AktionenSessionPoco> DoFindByKey(IEnumerable<AktionenSessionPoco> primaryKeys, bool includeRelations)
    {
      var result = new List<AktionenSessionPoco>();
      foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
      {
        foreach (var primaryKey in batch)
        {
          result.Add(FindOneByKey(primaryKey, includeRelations));
        }
      }
      return result;
    }
    #region finder

    /// <summary>
    /// Returns the sessions whose AngelegtVon_Id equals foreignKey.Id; the key is wrapped in a poco
    /// so the same null-safe access as the other finders applies.
    /// </summary>
    public ICollection<AktionenSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
    {
      var primaryKey = new AktionenSessionPoco {AngelegtVon = foreignKey};
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[AngelegtVon_Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        // A null foreignKey binds DBNull, which turns the filter into a comparison with NULL;
        // under standard SQL null semantics that matches no row.
        var id = primaryKey.AngelegtVon?.Id;
        dbParam1.Value = id.HasValue ? (object)id.Value : DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations, null);
      }
    }

    /// <summary>
    /// Same pattern as FindByFKeyAngelegtVon, filtering on ErledigtVon_Id instead.
    /// </summary>
    public ICollection<AktionenSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
    {
      var primaryKey = new AktionenSessionPoco {ErledigtVon = foreignKey};
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ErledigtVon_Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        var id = primaryKey.ErledigtVon?.Id;
        dbParam1.Value = id.HasValue ? (object)id.Value : DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations, null);
      }
    }
    #endregion

    #region read helpers

    /// <summary>
    /// Runs the command once and builds one poco per row. The joined reader and the custom column
    /// reader run only for rows that ReaderToPoco returned. The finished list goes through
    /// ReadAllFromCmdPostProcessRelations before it is returned.
    /// </summary>
    protected override List<AktionenSessionPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AktionenSessionPoco, int> readCustomColumns = null)
    {
      var result = new List<AktionenSessionPoco>();
      using (var dataReader = cmd.ExecuteReader())
      {
        int maxOrdinal;
        // Computed once per call, before the row loop, because the ordinals do not change between
        // rows.
        var joinedSelectOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out maxOrdinal);

        while (dataReader.Read())
        {
          var poco = ReaderToPoco(dataReader, includeRelations, ordinals);
          if (poco != null)
          {
            if (includeRelations && joinedSelectOrdinals != null)
            {
              JoinedSelectReading(dataReader, poco, joinedSelectOrdinals.Value);
            }

            if (readCustomColumns != null)
            {
              // readCustomColumns is given maxOrdinal so it can find the highest position the
              // plain columns already use.
              readCustomColumns(dataReader, poco, maxOrdinal);
            }

            result.Add(poco);
          }
        }
      }
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }

    /// <summary>
    /// Fills only the fields whose ordinal is set, so a caller can read a narrower column set by
    /// leaving positions null.
    /// </summary>
    protected override AktionenSessionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
    {
      var result = new AktionenSessionPoco();
			// Both user references start as key-only placeholders; the foreign-key columns below
			// fill their Id or drop them to null.
			result.AngelegtVon = new UserPoco {IsKeyOnly = true};
			result.ErledigtVon = new UserPoco {IsKeyOnly = true};

      if (ordinals.Id != null) { result.Id = reader.GetFieldValue<int>(ordinals.Id.Value); }
      if (ordinals.Start != null) { result.Start = reader.GetFieldValue<DateTime>(ordinals.Start.Value); }
      if (ordinals.ErledigtAm != null) { result.ErledigtAm = reader.CheckForDBNull<DateTime?>(ordinals.ErledigtAm.Value); }
      // The stored integer is cast to the enum without a range check, so an unknown value becomes
      // an unnamed AktionenSessionStatus.
      if (ordinals.Status != null) { result.Status = (AktionenSessionStatus)reader.GetFieldValue<int>(ordinals.Status.Value); }
      // The result.AngelegtVon != null test always holds here, since the placeholder was just
      // created; a DBNull column replaces the placeholder with null, so a missing user shows up as
      // a null reference rather than an Id of 0.
      if (ordinals.AngelegtVon_Id != null && result.AngelegtVon != null)
      {
        var obj = reader.GetValue(ordinals.AngelegtVon_Id.Value);
        if (obj != null && obj != DBNull.Value)
        {
          result.AngelegtVon.Id = (int)obj;
        }
        else
        {
          result.AngelegtVon = null;
        }
      }
      if (ordinals.ErledigtVon_Id != null && result.ErledigtVon != null)
      {
        var obj = reader.GetValue(ordinals.ErledigtVon_Id.Value);
        if (obj != null && obj != DBNull.Value)
        {
          result.ErledigtVon.Id = (int)obj;
        }
        else
        {
          result.ErledigtVon = null;
        }
      }
      if (ordinals.SAPCalculationTime != null) { result.SAPCalculationTime = reader.GetFieldValue<DateTime>(ordinals.SAPCalculationTime.Value); }
      if (ordinals.LadeStart != null) { result.LadeStart = reader.CheckForDBNull<DateTime?>(ordinals.LadeStart.Value); }
      if (ordinals.LadeEnde != null) { result.LadeEnde = reader.CheckForDBNull<DateTime?>(ordinals.LadeEnde.Value); }
      // Same integer-to-enum cast as Status, with the same lack of a range check.
      if (ordinals.SessionLadeschritt != null) { result.SessionLadeschritt = (SessionLadeschritt)reader.GetFieldValue<int>(ordinals.SessionLadeschritt.Value); }
      return result;
    }
    #endregion 

    #region structs

    /// <summary>
    /// Holds the reader position of each column, or null when that column is not selected.
    /// </summary>
    public struct ColumnOrdinals
    {
      public int? Id;
      public int? Start;
      public int? ErledigtAm;
      public int? Status;
      public int? AngelegtVon_Id;
      public int? ErledigtVon_Id;
      public int? SAPCalculationTime;
      public int? LadeStart;
      public int? LadeEnde;
      public int? SessionLadeschritt;
      
      public int MaxOrdinal
      {
        get
        {
          var ordinals = new int?[] {Id, Start, ErledigtAm, Status, AngelegtVon_Id, ErledigtVon_Id, SAPCalculationTime, LadeStart, LadeEnde, SessionLadeschritt};
          // Max on nullable ints ignores nulls and gives null only when every field is null, which
          // is mapped to -1; the default ordinals give 9.
          return ordinals.Max() ?? -1;
        }
      }

      public int MinOrdinal
      {
        get
        {
          var ordinals = new int?[] {Id, Start, ErledigtAm, Status, AngelegtVon_Id, ErledigtVon_Id, SAPCalculationTime, LadeStart, LadeEnde, SessionLadeschritt};
          // Same rule as MaxOrdinal: the default ordinals give 0, and -1 means that no column is
          // set.
          return ordinals.Min() ?? -1;
        }
      }
    }
    #endregion

    #region insert

    /// <summary>
    /// Id is left out of the column list because the database generates it; OUTPUT INSERTED.[Id]
    /// returns it as a one-row, one-column result that is written back to poco.Id.
    /// </summary>
    public void Insert(AktionenSessionPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Insert into [AktionenSession]([Start], [ErledigtAm], [Status], [AngelegtVon_Id], [ErledigtVon_Id], [SAPCalculationTime], [LadeStart], [LadeEnde], [SessionLadeschritt]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        // Parameters must be added in exactly the order of the column list and ? markers, because
        // OLE DB binds them by position.
        var dbParam1 = cmd.Parameters.Add("[Start]", OleDbType.Date);
        dbParam1.Value = poco.Start;
        var dbParam2 = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        dbParam2.Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm.Value : DBNull.Value;
        var dbParam3 = cmd.Parameters.Add("[Status]", OleDbType.Integer);
        dbParam3.Value = (int)poco.Status;
        var dbParam4 = cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        // A null user reference is stored as DBNull; otherwise its Id is stored.
        dbParam4.Value = poco.AngelegtVon != null ? (object)poco.AngelegtVon.Id : DBNull.Value;
        var dbParam5 = cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        dbParam5.Value = poco.ErledigtVon != null ? (object)poco.ErledigtVon.Id : DBNull.Value;
        var dbParam6 = cmd.Parameters.Add("[SAPCalculationTime]", OleDbType.Date);
        dbParam6.Value = poco.SAPCalculationTime;
        var dbParam7 = cmd.Parameters.Add("[LadeStart]", OleDbType.Date);
        dbParam7.Value = poco.LadeStart.HasValue ? (object)poco.LadeStart.Value : DBNull.Value;
        var dbParam8 = cmd.Parameters.Add("[LadeEnde]", OleDbType.Date);
        dbParam8.Value = poco.LadeEnde.HasValue ? (object)poco.LadeEnde.Value : DBNull.Value;
        var dbParam9 = cmd.Parameters.Add("[SessionLadeschritt]", OleDbType.Integer);
        dbParam9.Value = (int)poco.SessionLadeschritt;

        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        using (var dataReader = cmd.ExecuteReader())
        {
          // Read moves to the single OUTPUT row, and without it GetInt32(0) would have no current
          // row to read.
          dataReader.Read();
          poco.Id = dataReader.GetInt32(0);
        }
      }
    }

    /// <summary>
    /// Inserts each poco in turn with one prepared command and writes each generated Id back; the
    /// return value counts the pocos processed, and an empty sequence returns 0.
    /// </summary>
    public int Insert(IEnumerable<AktionenSessionPoco> pocos)
    {
      int result = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Insert into [AktionenSession]([Start], [ErledigtAm], [Status], [AngelegtVon_Id], [ErledigtVon_Id], [SAPCalculationTime], [LadeStart], [LadeEnde], [SessionLadeschritt]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        var dbParam1 = cmd.Parameters.Add("[Start]", OleDbType.Date);
        var dbParam2 = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        var dbParam3 = cmd.Parameters.Add("[Status]", OleDbType.Integer);
        var dbParam4 = cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        var dbParam5 = cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        var dbParam6 = cmd.Parameters.Add("[SAPCalculationTime]", OleDbType.Date);
        var dbParam7 = cmd.Parameters.Add("[LadeStart]", OleDbType.Date);
        var dbParam8 = cmd.Parameters.Add("[LadeEnde]", OleDbType.Date);
        var dbParam9 = cmd.Parameters.Add("[SessionLadeschritt]", OleDbType.Integer);

        cmd.CommandType = CommandType.Text;
        // Prepared once, before the loop, so each iteration only changes parameter values and
        // executes.
        cmd.Prepare();

        foreach (var poco in pocos)
        {
          dbParam1.Value = poco.Start;
          dbParam2.Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm.Value : DBNull.Value;
          dbParam3.Value = (int)poco.Status;
          dbParam4.Value = poco.AngelegtVon != null ? (object)poco.AngelegtVon.Id : DBNull.Value;
          dbParam5.Value = poco.ErledigtVon != null ? (object)poco.ErledigtVon.Id : DBNull.Value;
          dbParam6.Value = poco.SAPCalculationTime;
          dbParam7.Value = poco.LadeStart.HasValue ? (object)poco.LadeStart.Value : DBNull.Value;
          dbParam8.Value = poco.LadeEnde.HasValue ? (object)poco.LadeEnde.Value : DBNull.Value;
          dbParam9.Value = (int)poco.SessionLadeschritt;
          // Each execution returns its own OUTPUT row, and this reader is disposed before the next
          // iteration executes the command again.
          using (var dataReader = cmd.ExecuteReader())
          {
            dataReader.Read();
            poco.Id = dataReader.GetInt32(0);
          }
          ++result;
        }
      }
      return result;
    }
    #endregion

    #region update

    /// <summary>
    /// Overwrites all nine data columns of the row with key poco.Id; returns false when no row had
    /// that Id.
    /// </summary>
    public bool Update(AktionenSessionPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Update [AktionenSession] Set [Start]=?, [ErledigtAm]=?, [Status]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [SAPCalculationTime]=?, [LadeStart]=?, [LadeEnde]=?, [SessionLadeschritt]=?\r\n  Where [Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[Start]", OleDbType.Date);
        dbParam1.Value = poco.Start;
        var dbParam2 = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        dbParam2.Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm.Value : DBNull.Value;
        var dbParam3 = cmd.Parameters.Add("[Status]", OleDbType.Integer);
        dbParam3.Value = (int)poco.Status;
        var dbParam4 = cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        dbParam4.Value = poco.AngelegtVon != null ? (object)poco.AngelegtVon.Id : DBNull.Value;
        var dbParam5 = cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        dbParam5.Value = poco.ErledigtVon != null ? (object)poco.ErledigtVon.Id : DBNull.Value;
        var dbParam6 = cmd.Parameters.Add("[SAPCalculationTime]", OleDbType.Date);
        dbParam6.Value = poco.SAPCalculationTime;
        var dbParam7 = cmd.Parameters.Add("[LadeStart]", OleDbType.Date);
        dbParam7.Value = poco.LadeStart.HasValue ? (object)poco.LadeStart.Value : DBNull.Value;
        var dbParam8 = cmd.Parameters.Add("[LadeEnde]", OleDbType.Date);
        dbParam8.Value = poco.LadeEnde.HasValue ? (object)poco.LadeEnde.Value : DBNull.Value;
        var dbParam9 = cmd.Parameters.Add("[SessionLadeschritt]", OleDbType.Integer);
        dbParam9.Value = (int)poco.SessionLadeschritt;
        // The Id parameter comes last because the Where marker follows the nine Set markers in the
        // SQL text.
        var dbParam10 = cmd.Parameters.Add("[Id]", OleDbType.Integer);
        dbParam10.Value = poco.Id;

        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Same statement as Update, rebound for each poco; the result counts pocos whose Id matched at
    /// least one row, so missing Ids are not counted.
    /// </summary>
    public int Update(IEnumerable<AktionenSessionPoco> pocos)
    {
      int result = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Update [AktionenSession] Set [Start]=?, [ErledigtAm]=?, [Status]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [SAPCalculationTime]=?, [LadeStart]=?, [LadeEnde]=?, [SessionLadeschritt]=?\r\n  Where [Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[Start]", OleDbType.Date);
        var dbParam2 = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        var dbParam3 = cmd.Parameters.Add("[Status]", OleDbType.Integer);
        var dbParam4 = cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        var dbParam5 = cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        var dbParam6 = cmd.Parameters.Add("[SAPCalculationTime]", OleDbType.Date);
        var dbParam7 = cmd.Parameters.Add("[LadeStart]", OleDbType.Date);
        var dbParam8 = cmd.Parameters.Add("[LadeEnde]", OleDbType.Date);
        var dbParam9 = cmd.Parameters.Add("[SessionLadeschritt]", OleDbType.Integer);
        var dbParam10 = cmd.Parameters.Add("[Id]", OleDbType.Integer);

        cmd.CommandType = CommandType.Text;
        cmd.Prepare();

        foreach (var poco in pocos)
        {
          dbParam1.Value = poco.Start;
          dbParam2.Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm.Value : DBNull.Value;
          dbParam3.Value = (int)poco.Status;
          dbParam4.Value = poco.AngelegtVon != null ? (object)poco.AngelegtVon.Id : DBNull.Value;
          dbParam5.Value = poco.ErledigtVon != null ? (object)poco.ErledigtVon.Id : DBNull.Value;
          dbParam6.Value = poco.SAPCalculationTime;
          dbParam7.Value = poco.LadeStart.HasValue ? (object)poco.LadeStart.Value : DBNull.Value;
          dbParam8.Value = poco.LadeEnde.HasValue ? (object)poco.LadeEnde.Value : DBNull.Value;
          dbParam9.Value = (int)poco.SessionLadeschritt;
          dbParam10.Value = poco.Id;
          if (cmd.ExecuteNonQuery() > 0) { ++result; }
        }
      }
      return result;
    }
    #endregion

    #region delete

    /// <summary>
    /// Removes the row with key poco.Id; when no such row exists nothing is deleted and no error is
    /// raised here.
    /// </summary>
    public void Delete(AktionenSessionPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Delete From [AktionenSession]\r\n  Where [Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[Id]", OleDbType.Integer);
        dbParam1.Value = poco.Id;

        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }
    
    /// <summary>
    /// Deletes each poco's row with one prepared command and returns how many of them matched a
    /// row.
    /// </summary>
    public int Delete(IEnumerable<AktionenSessionPoco> pocos)
    {
      int result = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Delete From [AktionenSession]\r\n  Where [Id]=?"))
      {
        var dbParam1 = cmd.Parameters.Add("[Id]", OleDbType.Integer);

        cmd.CommandType = CommandType.Text;
        cmd.Prepare();

        foreach (var poco in pocos)
        {
          dbParam1.Value = poco.Id; 
          if (cmd.ExecuteNonQuery() > 0) { ++result; }
        }
      }
      return result;
    }
    
    /// <summary>
    /// Removes every row of the table in one statement.
    /// </summary>
    public void DeleteAll()
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
  "Delete From [AktionenSession]"))
      {
        cmd.CommandType = CommandType.Text; 
        cmd.Prepare(); 
        cmd.ExecuteNonQuery();
      }
    }

    #endregion

    /// <summary>
    /// Passes the list through unchanged; ReadAllFromCmd returns whatever this returns.
    /// </summary>
    private List<AktionenSessionPoco> ReadAllFromCmdPostProcessRelations(List<AktionenSessionPoco> result, bool includeRelations)
    {
      return result;
    }

    /// <summary>
    /// TOP 1 with order by Start desc picks the row with the latest Start among those in the given
    /// state; FirstOrDefault gives null when no row has that state.
    /// </summary>
    public AktionenSessionPoco GetNewestSessionWithState(AktionenSessionStatus state)
    {
      // The state's integer value is written into the SQL text, and the unaliased default columns
      // are used without the joined tables.
      using (var cmd = _cmdFactory.CreateOleDbCommand($@"
Select TOP 1 {_defaultSelectColumns} 
From [AktionenSession] 
Where [Status]={(int) state}  
order by Start desc"))
      {
        return ReadAllFromCmd(cmd, includeRelations: false).FirstOrDefault();
      }
    }

    /// <summary>
    /// Returns every session in the given state, newest Start first; an empty collection when none
    /// match.
    /// </summary>
    public ICollection<AktionenSessionPoco> GetAllSessionsWithState(AktionenSessionStatus state)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand($@"
Select {_defaultSelectColumns} 
From [AktionenSession] 
Where [Status]={(int)state}  
order by Start desc"))
      {
        return ReadAllFromCmd(cmd, includeRelations: false);
      }
    }

    /// <summary>
    /// Returns sessions whose Status is not Aktiv, optionally limited to an inclusive Start range;
    /// either bound may be null to leave that side open.
    /// </summary>
    public ICollection<AktionenSessionPoco> GetInactiveSessions(DateTime? @from, DateTime? to)
    {
      // Conditions are appended in the same order as the parameters added below, because the ?
      // markers bind by position: with only from set, the text ends "[Status] <> ? and [Start] >=
      // ?" and two parameters are bound.
      var cmdText = @"Select [Id], [Start], [ErledigtAm], [Status], [AngelegtVon_Id], [ErledigtVon_Id], [SAPCalculationTime], [LadeStart], [LadeEnde], [SessionLadeschritt] From [AktionenSession] r 
Where [Status] <> ?";
      if (from != null)
      {
        cmdText += @" and [Start] >= ?";
      }

      if (to != null)
      {
        cmdText += @" and [Start] <= ?";
      }

      using (var cmd = _cmdFactory.CreateOleDbCommand(cmdText))
      {
        // The enum is assigned directly as the value of an Integer parameter.
        cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = AktionenSessionStatus.Aktiv;
        if (@from != null)
        {
          // This parameter is added only when the matching condition was appended above, keeping
          // the parameter count equal to the number of ? markers.
          cmd.Parameters.Add("von", OleDbType.DBDate).Value = @from.Value;
        }

        if (to != null)
        {
          cmd.Parameters.Add("bis", OleDbType.DBDate).Value = to.Value;
        }

        return ReadAllFromCmd(cmd,includeRelations:false);
      }
    }
  }
}
