/*
 * Maps the [RueckrufCharge] table to RueckrufChargePoco objects over OleDb, with full reads, key
 * lookups, a lookup by the Kopf foreign key, and single or bulk insert, update and delete. Every
 * command comes from the injected command factory and uses positional ? placeholders, so
 * parameters must be added in the same order as the placeholders appear in the SQL text. Read
 * queries are built from the select columns and tables, run through ReadAllFromCmd, and each row
 * is turned into a poco by ReaderToPoco. ReaderToPoco relies on a ColumnOrdinals value that says
 * which reader index holds which column. Bulk methods prepare one command and only swap parameter
 * values per item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL {
  public sealed class RueckrufChargeDao : DaoBaseRange<RueckrufChargePoco, RueckrufChargeDao.ColumnOrdinals>, IRueckrufChargeDao {
    #region Basis-Metadaten

    private const string _table = "[RueckrufCharge]";
    public override string Table { get { return _table; } }

    private readonly string _tableQualifier;
    public override string TableQualifier { get { return _tableQualifier; } }
    private readonly string _joinedSelectTables;
    public override string JoinedSelectTables { get { return _joinedSelectTables; } }

    /// <summary>
    /// The order of this list defines the reader indexes in _defaultSelectColumnsOrdinals below, so
    /// both must change together.
    /// </summary>
    private const string _defaultSelectColumns = "[Id], [Kopf_Id], [Bezeichnung], [Grund], [Verfalldatum], [LetzterBezug], [LetzteBewegung], [Lagerstand], [WaWiQueryTime]";
    public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
    private readonly string _joinedSelectColumns;
    public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

    /// <summary>
    /// Standardindexe aller Spalten der Tabelle aus der SELECT-Clause (null, wenn Spalte nicht gelesen wird).
    /// </summary>
    protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals {
      Id = 0, Kopf_Id = 1, Bezeichnung = 2, Grund = 3, Verfalldatum = 4, LetzterBezug = 5, LetzteBewegung = 6,
      Lagerstand = 7, WaWiQueryTime = 8 };
    public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

    /// <summary>
    /// Maximaler Index einer auszuwertenden Spalte der Standard-Select-Spaltenliste (wird für Such-Queries
    /// benötigt, wo die Select-Liste nachträglich um Relations-Spalten erweitert wird).
    /// </summary>
    public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

    /// <summary>
    /// Computed once in the constructor from the default ordinals; with the nine default columns it
    /// is 8.
    /// </summary>
    private readonly int _defaultJoinedSelectMaxOrdinal;
    public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
    
    /// <summary>
    /// Set to null in the constructor; ReadAllFromCmd only calls it when relations are requested
    /// and joined ordinals are available.
    /// </summary>
    public Action<OleDbDataReader, RueckrufChargePoco, IntPtr> JoinedSelectReading { get; }

    /// <summary>
    /// Each Add helper adds one typed parameter whose name defaults to the column name; the string
    /// lengths 20 and 1000 match those used in the insert and update commands.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
    }
    internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
    }
    internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 20);
    }
    internal static OleDbParameter AddGrund(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Grund]", OleDbType.VarWChar, 1000);
    }
    internal static OleDbParameter AddVerfalldatum(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Verfalldatum]", OleDbType.Date);
    }
    internal static OleDbParameter AddLetzterBezug(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[LetzterBezug]", OleDbType.Date);
    }
    internal static OleDbParameter AddLetzteBewegung(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[LetzteBewegung]", OleDbType.Date);
    }
    internal static OleDbParameter AddLagerstand(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[Lagerstand]", OleDbType.Integer);
    }
    internal static OleDbParameter AddWaWiQueryTime(OleDbParameterCollection dbParams, string paramName = null) {
      return dbParams.Add(paramName ?? "[WaWiQueryTime]", OleDbType.Date);
    }
    #endregion

    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

    /// <summary>
    /// Builds the qualified table and column strings once per instance; string.Intern makes equal
    /// strings share one instance.
    /// </summary>
    public RueckrufChargeDao(IOleDbCommandFactorySingleDS oleDbCmdFactory) {
      _cmdFactory = oleDbCmdFactory;

      _tableQualifier = string.Intern("rc");
      // Yields "[RueckrufCharge] rc", so the joined column list below can refer to the table as
      // rc.
      _joinedSelectTables = string.Intern(Table + " " + TableQualifier);

      // Prefixes every bracketed column with the qualifier, e.g. "[Id], [Kopf_Id]" becomes
      // "rc.[Id], rc.[Kopf_Id]".
      _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
      // Only the out value is used here; the returned ordinals are discarded.
      GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
      JoinedSelectReading = null;
    }

    /// <summary>
    /// Sets maxOrdinal to the highest populated ordinal of the given set and returns null, so
    /// callers get no separate joined ordinals.
    /// </summary>
    private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal) {
      maxOrdinal = ordinals.MaxOrdinal;
      return null;
    }

    #region DoReadAll / FindByKey

    /// <summary>
    /// Reads every row of the table with no Where clause; the result is empty when the table is
    /// empty.
    /// </summary>
    protected override ICollection<RueckrufChargePoco> DoReadAll(bool includeRelations) {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) +
                                                      " From " + SelectTables(includeRelations))) {
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Only poco.Id is used as the key; SingleOrDefault returns null when no row matches and throws
    /// if more than one row does.
    /// </summary>
    public override RueckrufChargePoco FindOneByKey(RueckrufChargePoco poco, bool includeRelations = true) {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[Id]=?")) {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
      }
    }
    
    /// <summary>
    /// Number of keys taken from the input per batch in DoFindByKey.
    /// </summary>
    private const int _findByKeyBatchSize = 500;

    /// <summary>
    /// Each key still runs its own FindOneByKey query, so N keys cause N round trips; keys with no
    /// matching row add a null entry, which keeps the result aligned with the input order.
    /// </summary>
    protected override ICollection<RueckrufChargePoco> DoFindByKey(IEnumerable<RueckrufChargePoco> primaryKeys, bool includeRelations) {
      var result = new List<RueckrufChargePoco>();
      foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize)) {
        foreach (var item in batch) {
          result.Add(FindOneByKey(item, includeRelations));
        }
      }
      return result;
    }

    /// <summary>
    /// Fremdschlüssel-Suche für Foreign-Relation Kopf
    /// </summary>
    public ICollection<RueckrufChargePoco> FindByFKeyKopf(RueckrufPoco foreignKey, bool includeRelations) {
      // Wraps the foreign key in a poco so the Kopf Id can be read with the same null handling
      // used by the write methods.
      var whereParam = new RueckrufChargePoco { Kopf = foreignKey };
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[Kopf_Id]=?")) {
        // A null foreignKey sends DBNull, and under standard SQL null semantics "[Kopf_Id]=NULL"
        // matches no row, so the result is empty.
        cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)whereParam.Kopf?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    #endregion
    
    /// <summary>
    /// Runs the reader, builds one poco per row, then lets the optional callback read extra
    /// columns. The callback gets maxOrdinal, the index of the last standard column, so extra
    /// columns start right after it; with the default ordinals that is 8, and extra columns begin
    /// at index 9.
    /// </summary>
    protected override List<RueckrufChargePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RueckrufChargePoco, int> readCustomColumns = null) {
      var result = new List<RueckrufChargePoco>();
      using (OleDbDataReader reader = cmd.ExecuteReader()) {
        IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
        while (reader.Read()) {
          RueckrufChargePoco poco = ReaderToPoco(reader, includeRelations, ordinals);
          // Rows for which ReaderToPoco returns null are skipped rather than added.
          if (poco != null) {
            if (includeRelations && joinedOrdinals.HasValue) {
              JoinedSelectReading(reader, poco, joinedOrdinals.Value);
            }
            readCustomColumns?.Invoke(reader, poco, maxOrdinal);
            result.Add(poco);
          }
        }
      }
      // The collected list is passed through the relation post-processing step before it is
      // returned.
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }

    /// <summary>
    /// Only columns whose ordinal is set are read, so a partial select leaves the other properties
    /// at their defaults.
    /// </summary>
    protected override RueckrufChargePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals) {
      RueckrufChargePoco result = new RueckrufChargePoco();
      // Kopf starts as a key-only stub. If the Kopf_Id column is not selected, it stays a stub
      // whose Id is not taken from the row.
      result.Kopf = new RueckrufPoco {IsKeyOnly = true};
      if (ordinals.Id.HasValue)                 result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
      if (ordinals.Kopf_Id.HasValue && result.Kopf != null) {
        // A NULL Kopf_Id turns the reference into null instead of a stub. The (int) unboxing
        // requires the provider to return a boxed Int32.
        object value = reader.GetValue(ordinals.Kopf_Id.Value);
        if (value != null && value != DBNull.Value) {
          result.Kopf.Id = (int)value;
        }
        else {
          result.Kopf = null;
        }
      }
      if (ordinals.Bezeichnung.HasValue)        result.Bezeichnung = reader.CheckForDBNull<string>(ordinals.Bezeichnung.Value);
      if (ordinals.Grund.HasValue)              result.Grund = reader.CheckForDBNull<string>(ordinals.Grund.Value);
      // Verfalldatum is read without a DBNull check, so the column must not be NULL in any row
      // read here.
      if (ordinals.Verfalldatum.HasValue)       result.Verfalldatum = reader.GetFieldValue<DateTime>(ordinals.Verfalldatum.Value);
      if (ordinals.LetzterBezug.HasValue)       result.LetzterBezug = reader.CheckForDBNull<DateTime?>(ordinals.LetzterBezug.Value);
      if (ordinals.LetzteBewegung.HasValue)     result.LetzteBewegung = reader.CheckForDBNull<DateTime?>(ordinals.LetzteBewegung.Value);
      if (ordinals.Lagerstand.HasValue)         result.Lagerstand = reader.CheckForDBNull<int?>(ordinals.Lagerstand.Value);
      if (ordinals.WaWiQueryTime.HasValue)      result.WaWiQueryTime = reader.CheckForDBNull<DateTime?>(ordinals.WaWiQueryTime.Value);
      return result;
    }

    #region CUD

    /// <summary>
    /// The OUTPUT INSERTED.[Id] clause returns the generated key as a one-row result, which is read
    /// back into poco.Id, so the poco carries its new key after the call.
    /// </summary>
    public void Insert(RueckrufChargePoco poco) {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckrufCharge]([Kopf_Id], [Bezeichnung], [Grund], [Verfalldatum], [LetzterBezug], [LetzteBewegung], [Lagerstand], [WaWiQueryTime]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)")) {
        // Null references and nullable values are sent as DBNull. Verfalldatum is always sent as a
        // value.
        cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 20).Value = (object)poco.Bezeichnung ?? DBNull.Value;
        cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000).Value = (object)poco.Grund ?? DBNull.Value;
        cmd.Parameters.Add("[Verfalldatum]", OleDbType.Date).Value = (object)poco.Verfalldatum;
        cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date).Value = (object)poco.LetzterBezug ?? DBNull.Value;
        cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date).Value = (object)poco.LetzteBewegung ?? DBNull.Value;
        cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = (object)poco.Lagerstand ?? DBNull.Value;
        cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date).Value = (object)poco.WaWiQueryTime ?? DBNull.Value;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        using (var reader = cmd.ExecuteReader()) {
          reader.Read();
          poco.Id = reader.GetInt32(0);
        }
      }
    }

    /// <summary>
    /// One prepared command is reused for all pocos, and each insert runs separately and writes its
    /// new Id back into that poco. The return value counts the executed inserts, and an empty
    /// sequence returns 0.
    /// </summary>
    public int Insert(IEnumerable<RueckrufChargePoco> pocos) {
      int anzahl = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckrufCharge]([Kopf_Id], [Bezeichnung], [Grund], [Verfalldatum], [LetzterBezug], [LetzteBewegung], [Lagerstand], [WaWiQueryTime]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?)")) {
        // Parameters are created once, here in placeholder order, and looked up by name inside the
        // loop; renaming one here requires the same rename in the loop.
        cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 20);
        cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Verfalldatum]", OleDbType.Date);
        cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date);
        cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date);
        cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
        cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos) {
          cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;
          cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
          cmd.Parameters["[Grund]"].Value = (object)poco.Grund ?? DBNull.Value;
          cmd.Parameters["[Verfalldatum]"].Value = (object)poco.Verfalldatum;
          cmd.Parameters["[LetzterBezug]"].Value = (object)poco.LetzterBezug ?? DBNull.Value;
          cmd.Parameters["[LetzteBewegung]"].Value = (object)poco.LetzteBewegung ?? DBNull.Value;
          cmd.Parameters["[Lagerstand]"].Value = (object)poco.Lagerstand ?? DBNull.Value;
          cmd.Parameters["[WaWiQueryTime]"].Value = (object)poco.WaWiQueryTime ?? DBNull.Value;
          using (var reader = cmd.ExecuteReader()) {
            reader.Read();
            poco.Id = reader.GetInt32(0);
          }
          ++anzahl;
        }
      }
      return anzahl;
    }

    /// <summary>
    /// Returns true when at least one row was changed and false when no row has poco.Id.
    /// </summary>
    public bool Update(RueckrufChargePoco poco) {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RueckrufCharge] Set [Kopf_Id]=?, [Bezeichnung]=?, [Grund]=?, [Verfalldatum]=?, [LetzterBezug]=?, [LetzteBewegung]=?, [Lagerstand]=?, [WaWiQueryTime]=?\r\n  Where [Id]=?")) {
        cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 20).Value = (object)poco.Bezeichnung ?? DBNull.Value;
        cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000).Value = (object)poco.Grund ?? DBNull.Value;
        cmd.Parameters.Add("[Verfalldatum]", OleDbType.Date).Value = (object)poco.Verfalldatum;
        cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date).Value = (object)poco.LetzterBezug ?? DBNull.Value;
        cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date).Value = (object)poco.LetzteBewegung ?? DBNull.Value;
        cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = (object)poco.Lagerstand ?? DBNull.Value;
        cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date).Value = (object)poco.WaWiQueryTime ?? DBNull.Value;
        // The Id parameter is added last because its placeholder is the last one, in the Where
        // clause.
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Counts only the pocos whose update changed a row, so ids not found in the table are not
    /// counted.
    /// </summary>
    public int Update(IEnumerable<RueckrufChargePoco> pocos) {
      int anzahl = 0;
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [RueckrufCharge] Set [Kopf_Id]=?, [Bezeichnung]=?, [Grund]=?, [Verfalldatum]=?, [LetzterBezug]=?, [LetzteBewegung]=?, [Lagerstand]=?, [WaWiQueryTime]=?\r\n  Where [Id]=?")) {
        cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 20);
        cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Verfalldatum]", OleDbType.Date);
        cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date);
        cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date);
        cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
        cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date);
        // Must stay the ninth parameter to match the Where placeholder.
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos) {
          cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;
          cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
          cmd.Parameters["[Grund]"].Value = (object)poco.Grund ?? DBNull.Value;
          cmd.Parameters["[Verfalldatum]"].Value = (object)poco.Verfalldatum;
          cmd.Parameters["[LetzterBezug]"].Value = (object)poco.LetzterBezug ?? DBNull.Value;
          cmd.Parameters["[LetzteBewegung]"].Value = (object)poco.LetzteBewegung ?? DBNull.Value;
          cmd.Parameters["[Lagerstand]"].Value = (object)poco.Lagerstand ?? DBNull.Value;
          cmd.Parameters["[WaWiQueryTime]"].Value = (object)poco.WaWiQueryTime ?? DBNull.Value;
          cmd.Parameters["[Id]"].Value = poco.Id;
          if (cmd.ExecuteNonQuery() > 0)   ++anzahl;
        }
      }
      return anzahl;
    }

    /// <summary>
    /// The affected row count is ignored, so deleting an id that does not exist is silent.
    /// </summary>
    public void Delete(RueckrufChargePoco poco) {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckrufCharge]\r\n  Where [Id]=?")) {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns how many of the given ids actually removed a row; duplicate ids count once, since
    /// the second delete finds nothing.
    /// </summary>
    public int Delete(IEnumerable<RueckrufChargePoco> pocos) {
      int anzahl = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckrufCharge]\r\n  Where [Id]=?")) {
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos) {
          cmd.Parameters["[Id]"].Value = poco.Id;
          if (cmd.ExecuteNonQuery() > 0)   ++anzahl;
        }
      }
      return anzahl;
    }

    /// <summary>
    /// Removes every row of the table, since there is no Where clause.
    /// </summary>
    public void DeleteAll() {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckrufCharge]")) {
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }

    #endregion
    
    /// <summary>
    /// Returns the list as given; ReadAllFromCmd passes every read result through here as its last
    /// step.
    /// </summary>
    private List<RueckrufChargePoco> ReadAllFromCmdPostProcessRelations(List<RueckrufChargePoco> result, bool includeRelations) {
    return result;
    }

    /// <summary>
    /// Maps each column to its reader index; null means the column is not part of the select and is
    /// not read.
    /// </summary>
    public struct ColumnOrdinals {
      public int? Id;
      public int? Kopf_Id;
      public int? Bezeichnung;
      public int? Grund;
      public int? Verfalldatum;
      public int? LetzterBezug;
      public int? LetzteBewegung;
      public int? Lagerstand;
      public int? WaWiQueryTime;

      public int MaxOrdinal {
        get {
          // Max over int? ignores nulls, so the default set gives 8, a set with only Id=0 and
          // Grund=3 gives 3, and an all-null set gives -1.
          return new int?[] { Id, Kopf_Id, Bezeichnung, Grund, Verfalldatum, LetzterBezug, LetzteBewegung, Lagerstand, WaWiQueryTime }.Max() ?? -1;
        }
      }

      public int MinOrdinal {
        get {
          // Min also ignores nulls, so the default set gives 0 and an all-null set gives -1.
          return new int?[] { Id, Kopf_Id, Bezeichnung, Grund, Verfalldatum, LetzterBezug, LetzteBewegung, Lagerstand, WaWiQueryTime }.Min() ?? -1;
        }
      }
    }
  }
}
