/*
 * Maps rows of the [Favoriten] table to FavoritenPoco objects and back over OLE DB. Reads build a
 * SELECT from the column and table strings prepared in the constructor and run it through the
 * injected command factory. ReaderToPoco then turns each row into a poco, using a ColumnOrdinals
 * map of column positions. Inserts, updates and deletes each build a text command with positional
 * ? parameters; the multi-row overloads prepare one command and rebind its values per poco. No
 * relation loading takes place: the joined-ordinal step returns null and the relation
 * post-processing returns its list unchanged.
 */
using Obleza.DB.DAO;
using Obleza.DB;
using QUAVABEX.Collections;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;


namespace JALRINIX.Common.Model.DAO.MsSQL
{
  /// <summary>
  /// Sealed DAO for the Favoriten table. It gives the DaoBaseRange base class the table name,
  /// column lists and ordinal map through its overrides, and implements the insert, update and
  /// delete operations directly.
  /// </summary>
  public sealed class FavoritenDao : DaoBaseRange<JALRINIX.Common.Model.Poco.FavoritenPoco, FavoritenDao.ColumnOrdinals>, IFavoritenDao
  {
    #region Constructors

    /// <summary>
    /// Fails fast on a null factory, because every query and write method creates its commands
    /// through _cmdFactory.
    /// </summary>
    public FavoritenDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			if (oleDbCmdFactory == null) throw new ArgumentNullException("oleDbCmdFactory");
      
      _cmdFactory = oleDbCmdFactory;

      // The qualifier must be assigned before the next two lines, since both read it through the
      // TableQualifier property; left null, they would build "[Favoriten] " and ".[Id]".
      _tableQualifier = "a";
      _joinedSelectTables = Table + " " + TableQualifier;
      // Prefixes every bracketed column with the alias, so "[Id], [Bezeichnung]" becomes "a.[Id],
      // a.[Bezeichnung]"; column order is unchanged, so the default ordinals 0 to 11 still fit the
      // joined select.
      _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");

      // No joined reader is configured; ReadAllFromCmd only invokes it when joined ordinals exist,
      // and GetJoinedOrdinals never returns any.
      JoinedSelectReading = null;
		}

    #endregion Constructors


    #region Table structure

    /// <summary>
    /// The write and delete commands repeat the literal "[Favoriten]" instead of reading this
    /// constant, so a table rename has to touch both.
    /// </summary>
    private const string _table = "[Favoriten]";
    private readonly string _tableQualifier;
    private readonly string _joinedSelectTables;
    /// <summary>
    /// The order here defines the positions in _defaultSelectColumnsOrdinals: Id is 0 and
    /// IstSanodatFavorit is 11. Adding or moving a column means updating that map, ColumnOrdinals
    /// and ReaderToPoco together.
    /// </summary>
    private const string _defaultSelectColumns = @"[Id], [Bezeichnung], [SuchbegriffSammelrabatte], [SchnellfilterSammelrabatte], [SortierungSammelrabatte], [SuchbegriffAuftragsrabatte], [SchnellfilterAuftragsrabatte], [SortierungAuftragsrabatte], [SuchbegriffAbrufer], [SchnellfilterAbrufer], [SortierungAbrufer], [IstSanodatFavorit]";
    private readonly string _joinedSelectColumns;
    private readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>
    /// Group size for the walk over requested keys in DoFindByKey.
    /// </summary>
    private const int _findByKeyBatchSize = 500;

    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
    protected readonly IntPtr DefaultJoinedSelectOtherOrdinals;

    public override string Table { get { return _table; } }
    public override string TableQualifier { get { return _tableQualifier; } }
    public override string JoinedSelectTables { get { return _joinedSelectTables; } }
    public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
    public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

    #region Column addition related members

    /// <summary>
    /// Names the parameter after its column unless paramName is given. OLE DB binds ? placeholders
    /// by position, so the name only serves lookups in the collection, and callers must add
    /// parameters in placeholder order.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[Id]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
    {
      // Size 500 matches the Bezeichnung parameter in Insert and Update.
      return dbParams.Add(paramName == null ? "[Bezeichnung]" : paramName, OleDbType.VarWChar, 500);
    }

    internal static OleDbParameter AddSuchbegriffSammelrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      // The three Suchbegriff helpers use size 1000, as Insert and Update do for those columns.
      return dbParams.Add(paramName == null ? "[SuchbegriffSammelrabatte]" : paramName, OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddSchnellfilterSammelrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      // Integer type because the enum is stored as its int value, the same cast the writes use.
      return dbParams.Add(paramName == null ? "[SchnellfilterSammelrabatte]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddSortierungSammelrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SortierungSammelrabatte]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddSuchbegriffAuftragsrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SuchbegriffAuftragsrabatte]" : paramName, OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddSchnellfilterAuftragsrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SchnellfilterAuftragsrabatte]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddSortierungAuftragsrabatte(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SortierungAuftragsrabatte]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddSuchbegriffAbrufer(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SuchbegriffAbrufer]" : paramName, OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddSchnellfilterAbrufer(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SchnellfilterAbrufer]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddSortierungAbrufer(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName == null ? "[SortierungAbrufer]" : paramName, OleDbType.Integer);
    }

    internal static OleDbParameter AddIstSanodatFavorit(OleDbParameterCollection dbParams, string paramName = null)
    {
      // Boolean maps the IstSanodatFavorit flag, read back with GetFieldValue<bool>.
      return dbParams.Add(paramName == null ? "[IstSanodatFavorit]" : paramName, OleDbType.Boolean);
    }

    #endregion Column addition related members


    #region Column ordinal cache

    /// <summary>
    /// Ordinal of each column in DefaultSelectColumns, index by index; the MaxOrdinal of this map
    /// is 11.
    /// </summary>
    protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
      new ColumnOrdinals
      {
        Id = 0,
        Bezeichnung = 1,
        SuchbegriffSammelrabatte = 2,
        SchnellfilterSammelrabatte = 3,
        SortierungSammelrabatte = 4,
        SuchbegriffAuftragsrabatte = 5,
        SchnellfilterAuftragsrabatte = 6,
        SortierungAuftragsrabatte = 7,
        SuchbegriffAbrufer = 8,
        SchnellfilterAbrufer = 9,
        SortierungAbrufer = 10,
        IstSanodatFavorit = 11
      };
    public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
    /// <summary>
    /// Evaluates to 11 for the default map.
    /// </summary>
    public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
    public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }


    #endregion Column ordinal cache


    /// <summary>
    /// Get-only, so only the constructor can set it. It is set to null there, and ReadAllFromCmd
    /// guards its call with joinedOrdinals.HasValue.
    /// </summary>
    public Action<OleDbDataReader, JALRINIX.Common.Model.Poco.FavoritenPoco, IntPtr> JoinedSelectReading { get; }

    #endregion Table structure

    #region Relation pattern implementation

    /// <summary>
    /// Reports the plain ordinals' maximum through maxOrdinal and returns null in every case, so no
    /// joined columns are read. For the default map maxOrdinal is 11, which ReadAllFromCmd passes
    /// on to readCustomColumns.
    /// </summary>
    private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
    {
      maxOrdinal = ordinals.MaxOrdinal;

      return null;
    }

    #endregion

    #region IDataAccess<FavoritenPoco> implementation

    /// <summary>
    /// Builds "Select &lt;columns&gt; From &lt;tables&gt;" without a filter, so every row is
    /// returned; SelectColumns and SelectTables choose the text according to includeRelations.
    /// </summary>
    protected override ICollection<JALRINIX.Common.Model.Poco.FavoritenPoco> DoReadAll(bool includeRelations)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
        "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
      {
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Looks up by poco.Id only; the other fields of the argument are ignored.
    /// </summary>
    public override JALRINIX.Common.Model.Poco.FavoritenPoco FindOneByKey(JALRINIX.Common.Model.Poco.FavoritenPoco poco,
      bool includeRelations = true)
    {
      // The filter is qualified as a.[Id], so the FROM text that SelectTables produces must carry
      // the alias a.
      using (var cmd = _cmdFactory.CreateOleDbCommand(
          "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + @".[Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

        // SingleOrDefault gives null when no row matches and throws if the query returns more than
        // one row.
        return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
      }
    }


    /// <summary>
    /// Each key runs its own FindOneByKey query, so n keys cost n round trips. Results keep the
    /// input order, and a key without a row adds a null entry.
    /// </summary>
    protected override ICollection<JALRINIX.Common.Model.Poco.FavoritenPoco> DoFindByKey(IEnumerable<JALRINIX.Common.Model.Poco.FavoritenPoco> primaryKeys, bool includeRelations)
    {
      var result = new List<JALRINIX.Common.Model.Poco.FavoritenPoco>();

      foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
      {
        foreach (var poco in batch)
        {
          result.Add(FindOneByKey(poco, includeRelations));
        }
      }
      return result;
    }

    /// <summary>
    /// Runs the command, maps each row through ReaderToPoco with the given ordinals, and lets
    /// readCustomColumns read extra columns from the same row. It returns the list after relation
    /// post-processing.
    /// </summary>
    protected override List<JALRINIX.Common.Model.Poco.FavoritenPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd,
      bool includeRelations,
      ColumnOrdinals ordinals,
      Action<OleDbDataReader, JALRINIX.Common.Model.Poco.FavoritenPoco, int> readCustomColumns = null)
    {
      var result = new List<JALRINIX.Common.Model.Poco.FavoritenPoco>();

      using (var reader = cmd.ExecuteReader())
      {
        // Computed once per reader rather than per row; the out maxOrdinal is the value
        // readCustomColumns receives.
        var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);

        while (reader.Read())
        {
          var poco = ReaderToPoco(reader, includeRelations, ordinals);
          // A row whose mapping yields null is skipped instead of being added.
          if (poco != null)
          {
            if (includeRelations && joinedOrdinals.HasValue)
            {
              JoinedSelectReading(reader, poco, joinedOrdinals.Value);
            }
            // Runs after the standard columns are set, so a custom reader may overwrite them; with
            // no callback, nothing happens.
            readCustomColumns?.Invoke(reader, poco, maxOrdinal);
            result.Add(poco);
          }
        }
      }
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }

    /// <summary>
    /// Sets only the fields whose ordinal is non-null, so a partial ColumnOrdinals leaves the other
    /// properties at their initial values. For example, ordinals {Id = 0, Bezeichnung = 1} read
    /// just those two columns.
    /// </summary>
    protected override JALRINIX.Common.Model.Poco.FavoritenPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
    {
      var poco = new JALRINIX.Common.Model.Poco.FavoritenPoco();

      if (ordinals.Id != null)
      {
        // GetFieldValue<int> throws on DBNull, so Id and the other int and bool columns must be
        // non-null in the result set. The string columns differ: they go through CheckForDBNull.
        poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
      }

      if (ordinals.Bezeichnung != null)
      {
        poco.Bezeichnung = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.Bezeichnung.Value);
      }

      if (ordinals.SuchbegriffSammelrabatte != null)
      {
        poco.SuchbegriffSammelrabatte = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.SuchbegriffSammelrabatte.Value);
      }

      if (ordinals.SchnellfilterSammelrabatte != null)
      {
        // The int is cast to the enum without a range check; a stored number with no matching enum
        // name still becomes that numeric enum value.
        poco.SchnellfilterSammelrabatte = (AktionenSchnellfilterEnum)reader.GetFieldValue<int>(ordinals.SchnellfilterSammelrabatte.Value);
      }

      if (ordinals.SortierungSammelrabatte != null)
      {
        poco.SortierungSammelrabatte = (AktionenSortEnum)reader.GetFieldValue<int>(ordinals.SortierungSammelrabatte.Value);
      }

      if (ordinals.SuchbegriffAuftragsrabatte != null)
      {
        poco.SuchbegriffAuftragsrabatte = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.SuchbegriffAuftragsrabatte.Value);
      }

      if (ordinals.SchnellfilterAuftragsrabatte != null)
      {
        poco.SchnellfilterAuftragsrabatte = (AktionenSchnellfilterEnum)reader.GetFieldValue<int>(ordinals.SchnellfilterAuftragsrabatte.Value);
      }

      if (ordinals.SortierungAuftragsrabatte != null)
      {
        poco.SortierungAuftragsrabatte = (AktionenSortEnum)reader.GetFieldValue<int>(ordinals.SortierungAuftragsrabatte.Value);
      }

      if (ordinals.SuchbegriffAbrufer != null)
      {
        poco.SuchbegriffAbrufer = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.SuchbegriffAbrufer.Value);
      }

      if (ordinals.SchnellfilterAbrufer != null)
      {
        poco.SchnellfilterAbrufer = (AktionenSchnellfilterEnum)reader.GetFieldValue<int>(ordinals.SchnellfilterAbrufer.Value);
      }

      if (ordinals.SortierungAbrufer != null)
      {
        poco.SortierungAbrufer = (AktionenSortEnum)reader.GetFieldValue<int>(ordinals.SortierungAbrufer.Value);
      }

      if (ordinals.IstSanodatFavorit != null)
      {
        poco.IstSanodatFavorit = reader.GetFieldValue<System.Boolean>(ordinals.IstSanodatFavorit.Value);
      }
      return poco;
    }

    #endregion IDataAccess<FavoritenPoco> implementation

    #region IWriteDataAccess<FavoritenPoco> implementation

    /// <summary>
    /// Id is left out of the column list; the database assigns it and the OUTPUT clause returns it.
    /// </summary>
    public void Insert(JALRINIX.Common.Model.Poco.FavoritenPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Insert into [Favoriten]([Bezeichnung], [SuchbegriffSammelrabatte], [SchnellfilterSammelrabatte], [SortierungSammelrabatte], [SuchbegriffAuftragsrabatte], [SchnellfilterAuftragsrabatte], [SortierungAuftragsrabatte], [SuchbegriffAbrufer], [SchnellfilterAbrufer], [SortierungAbrufer], [IstSanodatFavorit]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        // Parameters are added in the same order as the column list, because OLE DB matches the ?
        // placeholders by position. The cast to Object lets ?? pick DBNull.Value for a null
        // string.
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 500).Value = (Object) poco.Bezeichnung ?? DBNull.Value;
        cmd.Parameters.Add("[SuchbegriffSammelrabatte]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffSammelrabatte ?? DBNull.Value;
        // Enums are sent as their int value, matching the cast back in ReaderToPoco.
        cmd.Parameters.Add("[SchnellfilterSammelrabatte]", OleDbType.Integer).Value = (int)poco.SchnellfilterSammelrabatte;
        cmd.Parameters.Add("[SortierungSammelrabatte]", OleDbType.Integer).Value = (int)poco.SortierungSammelrabatte;
        cmd.Parameters.Add("[SuchbegriffAuftragsrabatte]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffAuftragsrabatte ?? DBNull.Value;
        cmd.Parameters.Add("[SchnellfilterAuftragsrabatte]", OleDbType.Integer).Value = (int)poco.SchnellfilterAuftragsrabatte;
        cmd.Parameters.Add("[SortierungAuftragsrabatte]", OleDbType.Integer).Value = (int)poco.SortierungAuftragsrabatte;
        cmd.Parameters.Add("[SuchbegriffAbrufer]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffAbrufer ?? DBNull.Value;
        cmd.Parameters.Add("[SchnellfilterAbrufer]", OleDbType.Integer).Value = (int)poco.SchnellfilterAbrufer;
        cmd.Parameters.Add("[SortierungAbrufer]", OleDbType.Integer).Value = (int)poco.SortierungAbrufer;
        cmd.Parameters.Add("[IstSanodatFavorit]", OleDbType.Boolean).Value = poco.IstSanodatFavorit;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();


        // The OUTPUT clause yields one row with one column, the new Id, which is written back into
        // the caller's poco.
        using (var reader = cmd.ExecuteReader())
        {
          reader.Read();

          poco.Id = reader.GetInt32(0);
          return;
        }
      }
    }


    /// <summary>
    /// Prepares one command and rebinds its values for each poco. Each poco receives its new Id as
    /// it goes, and the method returns the number of pocos inserted.
    /// </summary>
    public int Insert(IEnumerable<JALRINIX.Common.Model.Poco.FavoritenPoco> pocos)
    {
      var result = 0;

      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Insert into [Favoriten]([Bezeichnung], [SuchbegriffSammelrabatte], [SchnellfilterSammelrabatte], [SortierungSammelrabatte], [SuchbegriffAuftragsrabatte], [SchnellfilterAuftragsrabatte], [SortierungAuftragsrabatte], [SuchbegriffAbrufer], [SchnellfilterAbrufer], [SortierungAbrufer], [IstSanodatFavorit]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        // Parameters are created once without values, in placeholder order; the loop then sets
        // their values by name.
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 500);
        cmd.Parameters.Add("[SuchbegriffSammelrabatte]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterSammelrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungSammelrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SuchbegriffAuftragsrabatte]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterAuftragsrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungAuftragsrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SuchbegriffAbrufer]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterAbrufer]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungAbrufer]", OleDbType.Integer);
        cmd.Parameters.Add("[IstSanodatFavorit]", OleDbType.Boolean);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();

        foreach (var poco in pocos)
        {
          cmd.Parameters["[Bezeichnung]"].Value = (Object)poco.Bezeichnung ?? DBNull.Value;
          cmd.Parameters["[SuchbegriffSammelrabatte]"].Value = (Object)poco.SuchbegriffSammelrabatte ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterSammelrabatte]"].Value = (int)poco.SchnellfilterSammelrabatte;
          cmd.Parameters["[SortierungSammelrabatte]"].Value = (int)poco.SortierungSammelrabatte;
          cmd.Parameters["[SuchbegriffAuftragsrabatte]"].Value = (Object)poco.SuchbegriffAuftragsrabatte ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterAuftragsrabatte]"].Value = (int)poco.SchnellfilterAuftragsrabatte;
          cmd.Parameters["[SortierungAuftragsrabatte]"].Value = (int)poco.SortierungAuftragsrabatte;
          cmd.Parameters["[SuchbegriffAbrufer]"].Value = (Object)poco.SuchbegriffAbrufer ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterAbrufer]"].Value = (int)poco.SchnellfilterAbrufer;
          cmd.Parameters["[SortierungAbrufer]"].Value = (int)poco.SortierungAbrufer;
          cmd.Parameters["[IstSanodatFavorit]"].Value = poco.IstSanodatFavorit;

          // The reader is disposed before the next pass, because a new ExecuteReader on the same
          // connection needs the previous reader closed.
          using (var reader = cmd.ExecuteReader())
          {
            reader.Read();

            poco.Id = reader.GetInt32(0);
          }
          // Counts every loop pass, so an empty sequence returns 0.
          ++result;
        }
      }
      return result;
    }

    /// <summary>
    /// Writes every non-key column of the row with poco.Id. Returns true when at least one row
    /// changed, and false when no row has that Id.
    /// </summary>
    public bool Update(JALRINIX.Common.Model.Poco.FavoritenPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Update [Favoriten] Set [Bezeichnung]=?, [SuchbegriffSammelrabatte]=?, [SchnellfilterSammelrabatte]=?, [SortierungSammelrabatte]=?, [SuchbegriffAuftragsrabatte]=?, [SchnellfilterAuftragsrabatte]=?, [SortierungAuftragsrabatte]=?, [SuchbegriffAbrufer]=?, [SchnellfilterAbrufer]=?, [SortierungAbrufer]=?, [IstSanodatFavorit]=?" + @"
  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 500).Value = (Object) poco.Bezeichnung ?? DBNull.Value;
        cmd.Parameters.Add("[SuchbegriffSammelrabatte]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffSammelrabatte ?? DBNull.Value;
        cmd.Parameters.Add("[SchnellfilterSammelrabatte]", OleDbType.Integer).Value = (int)poco.SchnellfilterSammelrabatte;
        cmd.Parameters.Add("[SortierungSammelrabatte]", OleDbType.Integer).Value = (int)poco.SortierungSammelrabatte;
        cmd.Parameters.Add("[SuchbegriffAuftragsrabatte]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffAuftragsrabatte ?? DBNull.Value;
        cmd.Parameters.Add("[SchnellfilterAuftragsrabatte]", OleDbType.Integer).Value = (int)poco.SchnellfilterAuftragsrabatte;
        cmd.Parameters.Add("[SortierungAuftragsrabatte]", OleDbType.Integer).Value = (int)poco.SortierungAuftragsrabatte;
        cmd.Parameters.Add("[SuchbegriffAbrufer]", OleDbType.VarWChar, 1000).Value = (Object) poco.SuchbegriffAbrufer ?? DBNull.Value;
        cmd.Parameters.Add("[SchnellfilterAbrufer]", OleDbType.Integer).Value = (int)poco.SchnellfilterAbrufer;
        cmd.Parameters.Add("[SortierungAbrufer]", OleDbType.Integer).Value = (int)poco.SortierungAbrufer;
        cmd.Parameters.Add("[IstSanodatFavorit]", OleDbType.Boolean).Value = poco.IstSanodatFavorit;
        // Id is added last because its ? stands last, in the Where clause.
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();



        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Counts only the pocos whose Id matched a row; the others pass without error.
    /// </summary>
    public int Update(IEnumerable<JALRINIX.Common.Model.Poco.FavoritenPoco> pocos)
    {
      var result = 0;

      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Update [Favoriten] Set [Bezeichnung]=?, [SuchbegriffSammelrabatte]=?, [SchnellfilterSammelrabatte]=?, [SortierungSammelrabatte]=?, [SuchbegriffAuftragsrabatte]=?, [SchnellfilterAuftragsrabatte]=?, [SortierungAuftragsrabatte]=?, [SuchbegriffAbrufer]=?, [SchnellfilterAbrufer]=?, [SortierungAbrufer]=?, [IstSanodatFavorit]=?" + @"
  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 500);
        cmd.Parameters.Add("[SuchbegriffSammelrabatte]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterSammelrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungSammelrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SuchbegriffAuftragsrabatte]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterAuftragsrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungAuftragsrabatte]", OleDbType.Integer);
        cmd.Parameters.Add("[SuchbegriffAbrufer]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[SchnellfilterAbrufer]", OleDbType.Integer);
        cmd.Parameters.Add("[SortierungAbrufer]", OleDbType.Integer);
        cmd.Parameters.Add("[IstSanodatFavorit]", OleDbType.Boolean);
        // Id comes last, matching the Where placeholder that follows the eleven Set placeholders.
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();

        foreach (var poco in pocos)
        {
          cmd.Parameters["[Bezeichnung]"].Value = (Object)poco.Bezeichnung ?? DBNull.Value;
          cmd.Parameters["[SuchbegriffSammelrabatte]"].Value = (Object)poco.SuchbegriffSammelrabatte ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterSammelrabatte]"].Value = (int)poco.SchnellfilterSammelrabatte;
          cmd.Parameters["[SortierungSammelrabatte]"].Value = (int)poco.SortierungSammelrabatte;
          cmd.Parameters["[SuchbegriffAuftragsrabatte]"].Value = (Object)poco.SuchbegriffAuftragsrabatte ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterAuftragsrabatte]"].Value = (int)poco.SchnellfilterAuftragsrabatte;
          cmd.Parameters["[SortierungAuftragsrabatte]"].Value = (int)poco.SortierungAuftragsrabatte;
          cmd.Parameters["[SuchbegriffAbrufer]"].Value = (Object)poco.SuchbegriffAbrufer ?? DBNull.Value;
          cmd.Parameters["[SchnellfilterAbrufer]"].Value = (int)poco.SchnellfilterAbrufer;
          cmd.Parameters["[SortierungAbrufer]"].Value = (int)poco.SortierungAbrufer;
          cmd.Parameters["[IstSanodatFavorit]"].Value = poco.IstSanodatFavorit;
          cmd.Parameters["[Id]"].Value = poco.Id;
          if (cmd.ExecuteNonQuery() > 0) ++result;
        }
      }
      return result;
    }

    #endregion IWriteDataAccess<FavoritenPoco> implementation

    #region IDeleteDataAccess<FavoritenPoco> implementation

    /// <summary>
    /// Deletes by poco.Id and ignores the affected-row count, so a missing row is not reported.
    /// </summary>
    public void Delete(JALRINIX.Common.Model.Poco.FavoritenPoco poco)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Delete From [Favoriten]" + @"
  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();

        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Reuses one prepared command and returns how many pocos deleted at least one row.
    /// </summary>
    public int Delete(IEnumerable<JALRINIX.Common.Model.Poco.FavoritenPoco> pocos)
    {
      var result = 0;

      using (var cmd = _cmdFactory.CreateOleDbCommand(
"Delete From [Favoriten]" + @"
  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        foreach (var poco in pocos)
        {
          cmd.Parameters["[Id]"].Value = poco.Id;
          if (cmd.ExecuteNonQuery() > 0) ++result;
        }
      }
      return result;
    }

    /// <summary>
    /// Has no Where clause, so it removes every row in [Favoriten].
    /// </summary>
    public void DeleteAll()
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Favoriten]"))
      {
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }
    #endregion IDeleteDataAccess<FavoritenPoco> implementation

    #region Additional members and relation members

    /// <summary>
    /// Returns the list unchanged; no relations are loaded after reading.
    /// </summary>
    private List<JALRINIX.Common.Model.Poco.FavoritenPoco> ReadAllFromCmdPostProcessRelations(List<JALRINIX.Common.Model.Poco.FavoritenPoco> result, bool includeRelations)
    {
      return result;
    }

    #endregion additional members and relation members

    /// <summary>
    /// Position of each column in a result set, or null when the column is not selected;
    /// ReaderToPoco reads only the non-null entries.
    /// </summary>
    public struct ColumnOrdinals
    {
      public int? Id;
      public int? Bezeichnung;
      public int? SuchbegriffSammelrabatte;
      public int? SchnellfilterSammelrabatte;
      public int? SortierungSammelrabatte;
      public int? SuchbegriffAuftragsrabatte;
      public int? SchnellfilterAuftragsrabatte;
      public int? SortierungAuftragsrabatte;
      public int? SuchbegriffAbrufer;
      public int? SchnellfilterAbrufer;
      public int? SortierungAbrufer;
      public int? IstSanodatFavorit;

      /// <summary>
      /// Max over nullable ints skips nulls and yields null when all are null, which becomes -1.
      /// For example, {Id = 0, Bezeichnung = 3} gives 3, and the default map gives 11.
      /// </summary>
      public int MaxOrdinal => (new[] { Id, Bezeichnung, SuchbegriffSammelrabatte, SchnellfilterSammelrabatte, SortierungSammelrabatte, SuchbegriffAuftragsrabatte, SchnellfilterAuftragsrabatte, SortierungAuftragsrabatte, SuchbegriffAbrufer, SchnellfilterAbrufer, SortierungAbrufer, IstSanodatFavorit })?.Max() ?? -1;
      /// <summary>
      /// Same rule for the smallest position: the example above gives 0, and a map with no
      /// positions gives -1.
      /// </summary>
      public int MinOrdinal => (new[] { Id, Bezeichnung, SuchbegriffSammelrabatte, SchnellfilterSammelrabatte, SortierungSammelrabatte, SuchbegriffAuftragsrabatte, SchnellfilterAuftragsrabatte, SortierungAuftragsrabatte, SuchbegriffAbrufer, SchnellfilterAbrufer, SortierungAbrufer, IstSanodatFavorit })?.Min() ?? -1;
    }
  }
}
