/*
 * Maps rows of the [FibuParameter] table to FibuParameterPoco objects over OLE DB and writes them
 * back with positional ? parameters. Every command comes from the factory passed to the
 * constructor, which also derives the alias-qualified table and column strings. Reads go through
 * ReadAllFromCmd, which runs the command, turns each row into a poco with ReaderToPoco using a
 * ColumnOrdinals map of column positions, and returns the list. Inserts read the generated key
 * back through OUTPUT INSERTED.[Id] and store it in the poco, while updates and deletes match on
 * [Id]. The bulk write methods prepare one command and rebind its parameter values for each poco.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using Unity;
using Unity.Policy;
namespace JALRINIX.Common.Model.DAO.MsSQL
{
  /// <summary>
  /// Model DAO implementation
  /// </summary>
  public sealed class FibuParameterDao : Obleza.DB.DAO.DaoBaseRange<JALRINIX.Common.Model.Poco.FibuParameterPoco, FibuParameterDao.ColumnOrdinals>, JALRINIX.Common.Model.DAO.IFibuParameterDao
  {
    #region Configurables
    /// <summary>
    /// Table name returned by Table and joined with the alias into _joinedSelectTables; the write
    /// statements spell the same name out literally, so a rename has to touch both places.
    /// </summary>
    const string _table = "[FibuParameter]";
    /// <summary>
    /// Alias set in the constructor; the Where clauses of FindOneByKey and FindByFKeyVertriebsweg
    /// prefix their columns with it, so the From text of those queries needs to declare the same
    /// alias.
    /// </summary>
    readonly string _tableQualifier;
    readonly string _joinedSelectTables;
    /// <summary>
    /// Column order here fixes the reader positions: Id is column 0 and
    /// VorsteuerminderungSkontoerloes is column 14, exactly as _defaultSelectColumnsOrdinals
    /// records, so adding or reordering a column means changing both.
    /// </summary>
    const string _defaultSelectColumns = "[Id], [Vertriebsweg_Id], [ExportAktiv], [Kreditor], [SammelkontoKreditor], [Skontoerloes0], [Skontoerloes10], [Skontoerloes13], [Skontoerloes20], [Aufwandskonto0], [Aufwandskonto10], [Aufwandskonto13], [Aufwandskonto20], [Vorsteuerkonto], [VorsteuerminderungSkontoerloes]";
    /// <summary>
    /// Same list with each column prefixed by the alias, e.g. "[Id], [Vertriebsweg_Id]" becomes
    /// "fp.[Id], fp.[Vertriebsweg_Id]".
    /// </summary>
    readonly string _joinedSelectColumns;
    /// <summary>
    /// Highest ordinal of the default select once joined columns are counted; the constructor fills
    /// it from GetJoinedOrdinals, which gives 14 for the default map.
    /// </summary>
    readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>
    /// Number of keys DoFindByKey takes per group from the input sequence.
    /// </summary>
    const int _findByKeyBatchSize = 500;
    public override string Table { get { return _table; } }
    public override string TableQualifier { get { return _tableQualifier; } }
    public override string JoinedSelectTables { get { return _joinedSelectTables; } }
    public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
    public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }
    /// <summary>
    /// Each Add helper appends one parameter with the same OLE DB type and size the write methods
    /// use for that column (Integer for the keys, Boolean for ExportAktiv, VarWChar of length 25
    /// for the account strings) and returns it so the caller can set Value. Without a paramName the
    /// bracketed column name becomes the parameter name.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
    }
    internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
    }
    internal static OleDbParameter AddExportAktiv(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ExportAktiv]", OleDbType.Boolean);
    }
    internal static OleDbParameter AddKreditor(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Kreditor]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddSammelkontoKreditor(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[SammelkontoKreditor]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddSkontoerloes0(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Skontoerloes0]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddSkontoerloes10(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Skontoerloes10]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddSkontoerloes13(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Skontoerloes13]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddSkontoerloes20(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Skontoerloes20]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddAufwandskonto0(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Aufwandskonto0]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddAufwandskonto10(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Aufwandskonto10]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddAufwandskonto13(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Aufwandskonto13]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddAufwandskonto20(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Aufwandskonto20]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddVorsteuerkonto(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Vorsteuerkonto]", OleDbType.VarWChar, 25);
    }
    internal static OleDbParameter AddVorsteuerminderungSkontoerloes(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[VorsteuerminderungSkontoerloes]", OleDbType.VarWChar, 25);
    }
    public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
    public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
    public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
    /// <summary>
    /// Callback for extra joined columns, given the reader, the poco and the offset from
    /// GetJoinedOrdinals; the constructor sets it to null.
    /// </summary>
    public Action<OleDbDataReader, JALRINIX.Common.Model.Poco.FibuParameterPoco, IntPtr> JoinedSelectReading { get; }
          /// <summary>
          /// Position of each column in the default select list, 0 to 14 in the order of
          /// _defaultSelectColumns; ReaderToPoco reads each field at the index stored here.
          /// </summary>
          protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
    {
      Id = 0,
      Vertriebsweg_Id = 1,
      ExportAktiv = 2,
      Kreditor = 3,
      SammelkontoKreditor = 4,
      Skontoerloes0 = 5,
      Skontoerloes10 = 6,
      Skontoerloes13 = 7,
      Skontoerloes20 = 8,
      Aufwandskonto0 = 9,
      Aufwandskonto10 = 10,
      Aufwandskonto13 = 11,
      Aufwandskonto20 = 12,
      Vorsteuerkonto = 13,
      VorsteuerminderungSkontoerloes = 14    };
    #endregion
    #region Constructors
    /// <summary>
    /// The factory is required and kept for every command; the remaining fields are derived from
    /// the table name and the alias.
    /// </summary>
    public FibuParameterDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
    {
      // Rejects a missing factory at construction rather than on the first read or write.
      if (oleDbCmdFactory == null) throw new ArgumentNullException(nameof(oleDbCmdFactory));
      _cmdFactory = oleDbCmdFactory;
      // The alias has to be set before the next two lines, which read it through TableQualifier;
      // the table string then becomes "[FibuParameter] fp".
      _tableQualifier = string.Intern("fp");
      _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
      // Replacing every '[' with 'fp.[' qualifies all columns in one pass; this works because '['
      // appears only at the start of each column name in the list.
      _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
      // Called only for its out value, which lands in the readonly field; with the default
      // ordinals it is 14.
      GetJoinedOrdinals(includeRelations: true, ordinals: DefaultSelectOrdinals, maxOrdinal: out _defaultJoinedSelectMaxOrdinal);
      JoinedSelectReading = null;
    }
        #endregion
    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
    #region Helpers
    /// <summary>
    /// Sets maxOrdinal to the highest position in the given map, the last column this DAO itself
    /// reads, and returns null as the joined offset.
    /// </summary>
    private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
    {
      maxOrdinal = ordinals.MaxOrdinal;
      return null;
    }
    #endregion

    #region Reads
    protected override ICollection<JALRINIX.Common.Model.Poco.FibuParameterPoco> DoReadAll(bool includeRelations)
    {
      // Selects every row without a Where clause; the column and table text depend on
      // includeRelations.
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        $"Select {SelectColumns(includeRelations)}" +
        $" From {SelectTables(includeRelations)}" +
        $""))
      {
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Only poco.Id serves as the key, so poco must not be null. SingleOrDefault returns null when
    /// no row matches and throws if more than one row does.
    /// </summary>
    public override FibuParameterPoco FindOneByKey(FibuParameterPoco poco, bool includeRelations = true)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        $"Select {SelectColumns(includeRelations)}" +
        $" From {SelectTables(includeRelations)}" +
        $"\r\n Where {TableQualifier}.[Id]=?"))
      {
        // OLE DB binds ? markers by position, so this single parameter fills the only marker in
        // the Where clause; its name is just a label.
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value
          = poco.Id;
        return ReadAllFromCmd(cmd, includeRelations)
          .SingleOrDefault();
      }
    }

    /// <summary>
    /// Returns one entry per input key in input order, including null entries for keys that
    /// FindOneByKey did not find.
    /// </summary>
    protected override ICollection<FibuParameterPoco> DoFindByKey(IEnumerable<FibuParameterPoco> primaryKeys, bool includeRelations)
    {
      var result = new List<FibuParameterPoco>();
      // Keys are taken in groups of _findByKeyBatchSize, but each key within a group still runs
      // its own FindOneByKey query.
      foreach (var primaryKeyBatch in primaryKeys.Batch(_findByKeyBatchSize))
        foreach (var primaryKey in primaryKeyBatch)
          result.Add(FindOneByKey(primaryKey, includeRelations));
      return result;
    }

    /// <summary>
    /// Matches on the foreign key's Id only; the temporary poco routes that Id through the same
    /// null handling the write methods use.
    /// </summary>
    public ICollection<FibuParameterPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
    {
      var poco = new FibuParameterPoco() { Vertriebsweg = foreignKey };
      using (var cmd = _cmdFactory.CreateOleDbCommand(
          $"Select {SelectColumns(includeRelations)}" +
          $" From {SelectTables(includeRelations)}" +
          $"\r\n Where {TableQualifier}.[Vertriebsweg_Id]=?"))
      {
        // A null foreignKey leaves the Vertriebsweg property null, so DBNull.Value is sent in
        // place of an Id.
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer)
          .Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Runs the command once and maps every row in reader order; the reader is disposed before the
    /// list reaches post-processing.
    /// </summary>
    protected override List<FibuParameterPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, FibuParameterPoco, int> readCustomColumns = null)
    {
      var result = new List<FibuParameterPoco>();
      using (var reader = cmd.ExecuteReader())
      {
        // maxCustomOrd is the last position used by the mapped columns (14 for the default map),
        // so readCustomColumns can locate extra selected columns that follow it.
        var joinedOrd = GetJoinedOrdinals(includeRelations, ordinals, out var maxCustomOrd);
        while (reader.Read())
        {
          var poco = ReaderToPoco(reader, includeRelations, ordinals);
          if (poco == null) continue;    //null returned if no columns are non-Null
          if (includeRelations && joinedOrd != null)
            JoinedSelectReading(reader, poco, joinedOrd.Value);
          // The optional callback runs after the mapped fields are set, so it can overwrite them
          // or fill extra data from the same row.
          readCustomColumns?.Invoke(reader, poco, maxCustomOrd);
          result.Add(poco);
        }
      }
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }

    /// <summary>
    /// Fields whose ordinal is null keep their defaults, so a map with only some positions filled
    /// reads a partial column set.
    /// </summary>
    protected override FibuParameterPoco ReaderToPoco(OleDbDataReader reader, FibuParameterDao.ColumnOrdinals ordinals)
    {
      //All if we come here, then there is data to read; 
      //no test for (reader.FieldCount == 0)
      var poco = new FibuParameterPoco();
      //first reset all related foreign key objects; so they will be null if the respective key column is null
      poco.Vertriebsweg = new VertriebswegPoco { IsKeyOnly = true }; //(Vertriebsweg_Id)
      //populate all columns in all tables of this DAO
      if (ordinals.Id != null)
      {
        // Id and ExportAktiv are read with GetFieldValue and no null check, so these columns must
        // not be NULL in the row.
        poco.Id
          = reader.GetFieldValue<int>(ordinals.Id.Value);
      }
      // The stub from above is non-null at this point. A non-null Vertriebsweg_Id fills the stub's
      // Id, e.g. 7 gives a key-only Vertriebsweg with Id 7, while NULL drops the reference to
      // null. If the column is absent from the map, the stub stays with its default Id.
      if (ordinals.Vertriebsweg_Id != null && poco.Vertriebsweg != null)
      {
        var value = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
        if (value != null && value != DBNull.Value)
          poco.Vertriebsweg.Id = (int)value;
        else
          poco.Vertriebsweg = null;
      }
      if (ordinals.ExportAktiv != null)
      {
        poco.ExportAktiv
          = reader.GetFieldValue<bool>(ordinals.ExportAktiv.Value);
      }
      if (ordinals.Kreditor != null)
      {
        // The string columns from here on go through CheckForDBNull rather than a plain typed
        // read, because the write methods store NULL for null strings.
        poco.Kreditor
          = reader.CheckForDBNull<string>(ordinals.Kreditor.Value);
      }
      if (ordinals.SammelkontoKreditor != null)
      {
        poco.SammelkontoKreditor
          = reader.CheckForDBNull<string>(ordinals.SammelkontoKreditor.Value);
      }
      if (ordinals.Skontoerloes0 != null)
      {
        poco.Skontoerloes0
          = reader.CheckForDBNull<string>(ordinals.Skontoerloes0.Value);
      }
      if (ordinals.Skontoerloes10 != null)
      {
        poco.Skontoerloes10
          = reader.CheckForDBNull<string>(ordinals.Skontoerloes10.Value);
      }
      if (ordinals.Skontoerloes13 != null)
      {
        poco.Skontoerloes13
          = reader.CheckForDBNull<string>(ordinals.Skontoerloes13.Value);
      }
      if (ordinals.Skontoerloes20 != null)
      {
        poco.Skontoerloes20
          = reader.CheckForDBNull<string>(ordinals.Skontoerloes20.Value);
      }
      if (ordinals.Aufwandskonto0 != null)
      {
        poco.Aufwandskonto0
          = reader.CheckForDBNull<string>(ordinals.Aufwandskonto0.Value);
      }
      if (ordinals.Aufwandskonto10 != null)
      {
        poco.Aufwandskonto10
          = reader.CheckForDBNull<string>(ordinals.Aufwandskonto10.Value);
      }
      if (ordinals.Aufwandskonto13 != null)
      {
        poco.Aufwandskonto13
          = reader.CheckForDBNull<string>(ordinals.Aufwandskonto13.Value);
      }
      if (ordinals.Aufwandskonto20 != null)
      {
        poco.Aufwandskonto20
          = reader.CheckForDBNull<string>(ordinals.Aufwandskonto20.Value);
      }
      if (ordinals.Vorsteuerkonto != null)
      {
        poco.Vorsteuerkonto
          = reader.CheckForDBNull<string>(ordinals.Vorsteuerkonto.Value);
      }
      if (ordinals.VorsteuerminderungSkontoerloes != null)
      {
        poco.VorsteuerminderungSkontoerloes
          = reader.CheckForDBNull<string>(ordinals.VorsteuerminderungSkontoerloes.Value);
      }
      return poco;
    }
    #endregion Reads
    #region Writes

    /// <summary>
    /// Writes every column except Id, which the database generates, and copies that new Id back
    /// into poco.Id.
    /// </summary>
    public void Insert(FibuParameterPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Insert into [FibuParameter]([Vertriebsweg_Id], [ExportAktiv], [Kreditor], [SammelkontoKreditor], [Skontoerloes0], [Skontoerloes10], [Skontoerloes13], [Skontoerloes20], [Aufwandskonto0], [Aufwandskonto10], [Aufwandskonto13], [Aufwandskonto20], [Vorsteuerkonto], [VorsteuerminderungSkontoerloes]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        // Parameters are added in the same order as the column list in the Insert text, because
        // OLE DB fills the ? markers by position; the names only serve lookups. A null reference
        // maps to DBNull.Value so the column stores NULL.
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer)
          .Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
        // ExportAktiv is a non-nullable bool and is passed without a null mapping.
        cmd.Parameters.Add("[ExportAktiv]", OleDbType.Boolean)
          .Value = poco.ExportAktiv;
        cmd.Parameters.Add("[Kreditor]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Kreditor ?? DBNull.Value;
        cmd.Parameters.Add("[SammelkontoKreditor]", OleDbType.VarWChar, 25)
          .Value = (object)poco.SammelkontoKreditor ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes0]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes0 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes10]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes10 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes13]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes13 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes20]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes20 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto0]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto0 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto10]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto10 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto13]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto13 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto20]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto20 ?? DBNull.Value;
        cmd.Parameters.Add("[Vorsteuerkonto]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Vorsteuerkonto ?? DBNull.Value;
        cmd.Parameters.Add("[VorsteuerminderungSkontoerloes]", OleDbType.VarWChar, 25)
          .Value = (object)poco.VorsteuerminderungSkontoerloes ?? DBNull.Value;
        cmd.CommandType = CommandType.Text;
        // OLE DB needs a size on variable-length parameters before Prepare, which is why each
        // string parameter is declared with length 25.
        cmd.Prepare();
        using (var reader = cmd.ExecuteReader())
        {
          // The OUTPUT clause yields one row with the new key in column 0; for example a generated
          // Id of 42 sets poco.Id to 42.
          reader.Read();
          poco.Id = reader.GetInt32(0);
        }
      }
    }

    /// <summary>
    /// Inserts each poco in sequence with one prepared command and returns how many were inserted;
    /// an empty sequence returns 0.
    /// </summary>
    public int Insert(IEnumerable<FibuParameterPoco> pocos)
    {
      int affected = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Insert into [FibuParameter]([Vertriebsweg_Id], [ExportAktiv], [Kreditor], [SammelkontoKreditor], [Skontoerloes0], [Skontoerloes10], [Skontoerloes13], [Skontoerloes20], [Aufwandskonto0], [Aufwandskonto10], [Aufwandskonto13], [Aufwandskonto20], [Vorsteuerkonto], [VorsteuerminderungSkontoerloes]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        // Parameters are declared once, in column order, with types and sizes but no values; the
        // loop below only rebinds values.
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ExportAktiv]", OleDbType.Boolean);
        cmd.Parameters.Add("[Kreditor]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[SammelkontoKreditor]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes0]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes10]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes13]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes20]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto0]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto10]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto13]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto20]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Vorsteuerkonto]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[VorsteuerminderungSkontoerloes]", OleDbType.VarWChar, 25);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos)
        {
            // Every parameter is reassigned for each poco, so no value from the previous poco
            // carries over.
            cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
            cmd.Parameters["[ExportAktiv]"].Value = poco.ExportAktiv;
            cmd.Parameters["[Kreditor]"].Value = (object)poco.Kreditor ?? DBNull.Value;
            cmd.Parameters["[SammelkontoKreditor]"].Value = (object)poco.SammelkontoKreditor ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes0]"].Value = (object)poco.Skontoerloes0 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes10]"].Value = (object)poco.Skontoerloes10 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes13]"].Value = (object)poco.Skontoerloes13 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes20]"].Value = (object)poco.Skontoerloes20 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto0]"].Value = (object)poco.Aufwandskonto0 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto10]"].Value = (object)poco.Aufwandskonto10 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto13]"].Value = (object)poco.Aufwandskonto13 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto20]"].Value = (object)poco.Aufwandskonto20 ?? DBNull.Value;
            cmd.Parameters["[Vorsteuerkonto]"].Value = (object)poco.Vorsteuerkonto ?? DBNull.Value;
            cmd.Parameters["[VorsteuerminderungSkontoerloes]"].Value = (object)poco.VorsteuerminderungSkontoerloes ?? DBNull.Value;
            using (var reader = cmd.ExecuteReader())
            {
                reader.Read();
                // Each poco gets its generated Id before the next insert runs.
                poco.Id = reader.GetInt32(0);
            }
            // Counts each poco whose insert returned without an exception.
            affected++;
        }
      }
      return affected;
    }

    /// <summary>
    /// Overwrites every non-key column of the row whose Id equals poco.Id; returns false when no
    /// row has that Id.
    /// </summary>
    public bool Update(FibuParameterPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Update [FibuParameter]" +
        " Set [Vertriebsweg_Id]=?, [ExportAktiv]=?, [Kreditor]=?, [SammelkontoKreditor]=?, [Skontoerloes0]=?, [Skontoerloes10]=?, [Skontoerloes13]=?, [Skontoerloes20]=?, [Aufwandskonto0]=?, [Aufwandskonto10]=?, [Aufwandskonto13]=?, [Aufwandskonto20]=?, [Vorsteuerkonto]=?, [VorsteuerminderungSkontoerloes]=?\r\n" +
        "  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer)
          .Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[ExportAktiv]", OleDbType.Boolean)
          .Value = poco.ExportAktiv;
        cmd.Parameters.Add("[Kreditor]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Kreditor ?? DBNull.Value;
        cmd.Parameters.Add("[SammelkontoKreditor]", OleDbType.VarWChar, 25)
          .Value = (object)poco.SammelkontoKreditor ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes0]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes0 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes10]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes10 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes13]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes13 ?? DBNull.Value;
        cmd.Parameters.Add("[Skontoerloes20]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Skontoerloes20 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto0]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto0 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto10]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto10 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto13]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto13 ?? DBNull.Value;
        cmd.Parameters.Add("[Aufwandskonto20]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Aufwandskonto20 ?? DBNull.Value;
        cmd.Parameters.Add("[Vorsteuerkonto]", OleDbType.VarWChar, 25)
          .Value = (object)poco.Vorsteuerkonto ?? DBNull.Value;
        cmd.Parameters.Add("[VorsteuerminderungSkontoerloes]", OleDbType.VarWChar, 25)
          .Value = (object)poco.VorsteuerminderungSkontoerloes ?? DBNull.Value;
        // Id is added last because its marker comes last in the text, after the Set list.
        cmd.Parameters.Add("[Id]", OleDbType.Integer)
          .Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Updates each poco with one prepared command and returns how many pocos matched a row by Id;
    /// pocos without a matching row are passed over without an error.
    /// </summary>
    public int Update(IEnumerable<FibuParameterPoco> pocos)
    {
      int affected = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Update [FibuParameter]" +
        " Set [Vertriebsweg_Id]=?, [ExportAktiv]=?, [Kreditor]=?, [SammelkontoKreditor]=?, [Skontoerloes0]=?, [Skontoerloes10]=?, [Skontoerloes13]=?, [Skontoerloes20]=?, [Aufwandskonto0]=?, [Aufwandskonto10]=?, [Aufwandskonto13]=?, [Aufwandskonto20]=?, [Vorsteuerkonto]=?, [VorsteuerminderungSkontoerloes]=?\r\n" +
        "  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ExportAktiv]", OleDbType.Boolean);
        cmd.Parameters.Add("[Kreditor]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[SammelkontoKreditor]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes0]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes10]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes13]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Skontoerloes20]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto0]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto10]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto13]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Aufwandskonto20]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[Vorsteuerkonto]", OleDbType.VarWChar, 25);
        cmd.Parameters.Add("[VorsteuerminderungSkontoerloes]", OleDbType.VarWChar, 25);
        // Declared last to line up with the Where marker, as in the single-row Update.
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos)
        {
            cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
            cmd.Parameters["[ExportAktiv]"].Value = poco.ExportAktiv;
            cmd.Parameters["[Kreditor]"].Value = (object)poco.Kreditor ?? DBNull.Value;
            cmd.Parameters["[SammelkontoKreditor]"].Value = (object)poco.SammelkontoKreditor ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes0]"].Value = (object)poco.Skontoerloes0 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes10]"].Value = (object)poco.Skontoerloes10 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes13]"].Value = (object)poco.Skontoerloes13 ?? DBNull.Value;
            cmd.Parameters["[Skontoerloes20]"].Value = (object)poco.Skontoerloes20 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto0]"].Value = (object)poco.Aufwandskonto0 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto10]"].Value = (object)poco.Aufwandskonto10 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto13]"].Value = (object)poco.Aufwandskonto13 ?? DBNull.Value;
            cmd.Parameters["[Aufwandskonto20]"].Value = (object)poco.Aufwandskonto20 ?? DBNull.Value;
            cmd.Parameters["[Vorsteuerkonto]"].Value = (object)poco.Vorsteuerkonto ?? DBNull.Value;
            cmd.Parameters["[VorsteuerminderungSkontoerloes]"].Value = (object)poco.VorsteuerminderungSkontoerloes ?? DBNull.Value;
            cmd.Parameters["[Id]"].Value = poco.Id;
            if (cmd.ExecuteNonQuery() > 0) affected++;
        }
      }
      return affected;
    }

    /// <summary>
    /// Deletes the row with poco.Id; the affected count is not checked, so a missing row raises no
    /// error.
    /// </summary>
    public void Delete(FibuParameterPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
          "Delete From [FibuParameter]\r\n" +
          "  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer)
          .Value = poco.Id;
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns how many of the given Ids matched a row; a duplicate Id in the input counts once,
    /// since its second delete finds no row.
    /// </summary>
    public int Delete(IEnumerable<FibuParameterPoco> pocos)
    {
      int affected = 0;
      using (var cmd = _cmdFactory.CreateOleDbCommand(
          "Delete From [FibuParameter]\r\n" +
          "  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos)
        {
            cmd.Parameters["[Id]"].Value = poco.Id;
            if (cmd.ExecuteNonQuery() > 0) affected++;
        }
      }
      return affected;
    }

    /// <summary>
    /// Removes every row of the table in one statement with no Where clause.
    /// </summary>
    public void DeleteAll()
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
          "Delete From [FibuParameter]"))
      {
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }
    #endregion Writes
    /// <summary>
    /// Returns the list unchanged; every ReadAllFromCmd result passes through here.
    /// </summary>
    private List<FibuParameterPoco> ReadAllFromCmdPostProcessRelations(List<FibuParameterPoco> result, bool includeRelations)
    {
      return result;
    }

    #region Inner classes
    /// <summary>
    /// Maps each column to its position in the reader; a null entry means the column is not read
    /// and the poco keeps its default for it.
    /// </summary>
    public struct ColumnOrdinals
    {
      public int? Id;
      public int? Vertriebsweg_Id;
      public int? ExportAktiv;
      public int? Kreditor;
      public int? SammelkontoKreditor;
      public int? Skontoerloes0;
      public int? Skontoerloes10;
      public int? Skontoerloes13;
      public int? Skontoerloes20;
      public int? Aufwandskonto0;
      public int? Aufwandskonto10;
      public int? Aufwandskonto13;
      public int? Aufwandskonto20;
      public int? Vorsteuerkonto;
      public int? VorsteuerminderungSkontoerloes;

      /// <summary>
      /// Largest non-null position, or -1 when every entry is null, because Max over nullable ints
      /// skips nulls and yields null when none remain; the default map gives 14.
      /// </summary>
      public int MaxOrdinal => new int?[] { Id, Vertriebsweg_Id, ExportAktiv, Kreditor, SammelkontoKreditor, Skontoerloes0, Skontoerloes10, Skontoerloes13, Skontoerloes20, Aufwandskonto0, Aufwandskonto10, Aufwandskonto13, Aufwandskonto20, Vorsteuerkonto, VorsteuerminderungSkontoerloes, }.Max() ?? -1;
      /// <summary>
      /// Smallest non-null position under the same rule; the default map gives 0.
      /// </summary>
      public int MinOrdinal => new int?[] { Id, Vertriebsweg_Id, ExportAktiv, Kreditor, SammelkontoKreditor, Skontoerloes0, Skontoerloes10, Skontoerloes13, Skontoerloes20, Aufwandskonto0, Aufwandskonto10, Aufwandskonto13, Aufwandskonto20, Vorsteuerkonto, VorsteuerminderungSkontoerloes, }.Min() ?? -1;
    }
    #endregion
  }
}
