/*
 * Reads and writes rows of the Agenda table as AgendaPoco objects through OleDb commands with
 * positional ? parameters. Reads build a SELECT from the column and table strings assembled in the
 * constructor. ReadAllFromCmd then walks the reader: ReaderToPoco fills the agenda columns, and
 * when relations are requested JoinedSelectReading fills ArchiveNode, AngelegtVon and ErledigtVon
 * from the joined columns. The ColumnOrdinals structs are the contract between SQL text and
 * reader, so each block of columns must sit exactly where GetJoinedOrdinals places it. Writes bind
 * every column in the order of the SQL text, and the eager queries append an Evidenz join and a
 * document count after the joined columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using JALRINIX.Contracts;
using JALRINIX.Common.Model.Poco;
using Unity;
using QUAVABEX.Collections;
using Obleza.DB.DAO;
using Obleza.DB;
using IDbCommand = Obleza.DB.IDbCommand;


namespace JALRINIX.Common.Model.DAO.MsSQL
{

	/// <summary>
	/// Sealed DAO for the Agenda table. The base class is parameterised with the ColumnOrdinals
	/// struct declared at the end of this class, which records where each Agenda column sits in a
	/// result row.
	/// </summary>
	public sealed class AgendaDao : DaoBaseRange<AgendaPoco, AgendaDao.ColumnOrdinals>, IAgendaDao, IDataAccess<AgendaPoco>, IQueryRangeDataAccess<AgendaPoco>, IQueryDataAccess<AgendaPoco>, IReadDataAccess<AgendaPoco>, IWriteDataAccess<AgendaPoco>, IResetData
  {
    /// <summary>
    /// Table name returned by Table. The insert, update and delete statements below write [Agenda]
    /// literally rather than reading this constant.
    /// </summary>
    private const string _table = "[Agenda]";
    /// <summary>
    /// Alias for Agenda in joined selects, set to "ag" in the constructor. FindEager,
    /// FindAgendaEintraege, FindAgendaErledigt and FindAgendaEintrag write "ag" literally, so this
    /// value must stay in step with them.
    /// </summary>
    private readonly string _tableQualifier;
    /// <summary>
    /// FROM text for selects with relations: Agenda under its alias plus three left joins, built
    /// once in the constructor.
    /// </summary>
    private readonly string _joinedSelectTables;
    /// <summary>
    /// Column list whose order is exactly that of _defaultSelectColumnsOrdinals (0 to 22). Adding
    /// or moving a column means changing that initializer, the ColumnOrdinals struct, ReaderToPoco
    /// and the insert and update statements together.
    /// </summary>
    private const string _defaultSelectColumns = "[Id], [ArchiveNode_Id], [Datum], [Aufgabe], [Bemerkung], [Systembemerkung], [Termin], [Status], [Fehlermeldung], [Referenz], [AngelegtVon_Id], [ErledigtVon_Id], [Art], [ZuEvidenz_Id], [ZuRueckstandSAP_Id], [ZuRueckstandWaWi_Id], [ZuRueckstandNachbestellen_Id], [ZuRetoure_Id], [ZuRueckruf_Id], [ZuFibuExport_Id], [ErledigtAm], [ZuKP_Id], [ZuAktionenSession_Id]";
    /// <summary>
    /// Agenda columns prefixed with the alias, followed by the ArchiveNode block and two UserDao
    /// blocks (AngelegtVon, then ErledigtVon); built in the constructor.
    /// </summary>
    private readonly string _joinedSelectColumns;
    /// <summary>
    /// Last ordinal of the default joined select, written once as the out argument of
    /// GetJoinedOrdinals in the constructor.
    /// </summary>
    private readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>
    /// Size of the chunks DoFindByKey splits its keys into; each key inside a chunk is still
    /// queried on its own.
    /// </summary>
    private const int _findByKeyBatchSize = 500;
    /// <summary>
    /// Factory that creates every command in this class, both reads and writes.
    /// </summary>
    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
    /// <summary>
    /// Concrete DAOs cast from the injected interfaces in the constructor; they supply the column
    /// lists, the ordinal shifting and the row reading for the joined tables. The cast throws
    /// InvalidCastException if a different implementation is injected.
    /// </summary>
    private readonly ArchiveNodeDao _archiveNodeDao;
    /// <summary>
    /// One UserDao serves both user joins, AngelegtVon and ErledigtVon, each under its own alias.
    /// </summary>
    private readonly UserDao _userdao;
    /// <summary>
    /// Cached positions of the three joined column blocks for the default select, ordered
    /// ArchiveNode, AngelegtVon, ErledigtVon. It holds its default value until the constructor
    /// assigns it, and GetJoinedOrdinals relies on that to avoid using it too early.
    /// </summary>
    private readonly (ArchiveNodeDao.ColumnOrdinals, UserDao.ColumnOrdinals, UserDao.ColumnOrdinals) DefaultJoinedSelectOtherOrdinals;

    public override string Table
    {
      get { return _table; }
    }

    /// <summary>
    /// Alias the query methods put before column names in their WHERE clauses, as in ag.[Id]=?.
    /// </summary>
    public override string TableQualifier
    {
      get { return _tableQualifier; }
    }

    public override string JoinedSelectTables
    {
      get { return _joinedSelectTables; }
    }

    public override string DefaultSelectColumns
    {
      get { return _defaultSelectColumns; }
    }

    public override string JoinedSelectColumns
    {
      get { return _joinedSelectColumns; }
    }


    #region Parameter-Methoden:

    /// <summary>
    /// Static helpers that add a parameter typed like the matching column and named after it unless
    /// paramName is given. The text sizes used here, 1000 and 50, are the same as those the write
    /// methods use.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddArchiveNode_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ArchiveNode_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddDatum(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Datum]", OleDbType.Date);
    }

    internal static OleDbParameter AddAufgabe(OleDbParameterCollection dbParams, string paramName = null)
    {
      // Aufgabe, Bemerkung, Systembemerkung and Fehlermeldung all share the 1000-character
      // VarWChar size.
      return dbParams.Add(paramName ?? "[Aufgabe]", OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddBemerkung(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Bemerkung]", OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddSystembemerkung(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Systembemerkung]", OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddTermin(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Termin]", OleDbType.Date);
    }

    internal static OleDbParameter AddStatus(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Status]", OleDbType.Integer);
    }

    internal static OleDbParameter AddFehlermeldung(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Fehlermeldung]", OleDbType.VarWChar, 1000);
    }

    internal static OleDbParameter AddReferenz(OleDbParameterCollection dbParams, string paramName = null)
    {
      // Referenz is the only text column sized at 50 characters.
      return dbParams.Add(paramName ?? "[Referenz]", OleDbType.VarWChar, 50);
    }

    internal static OleDbParameter AddAngelegtVon_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[AngelegtVon_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddErledigtVon_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ErledigtVon_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddArt(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Art]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuEvidenz_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuEvidenz_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuRueckstandSAP_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuRueckstandSAP_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuRueckstandWaWi_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuRueckstandWaWi_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuRueckstandNachbestellen_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuRueckstandNachbestellen_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuRetoure_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuRetoure_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuRueckruf_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuRueckruf_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuFibuExport_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuFibuExport_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddErledigtAm(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ErledigtAm]", OleDbType.Date);
    }

    internal static OleDbParameter AddZuKP_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuKP_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
    }

    #endregion


    /// <summary>
    /// Fixed layout 0 to 22. GetJoinedOrdinals compares a caller's layout against its MaxOrdinal to
    /// decide whether the cached joined layout fits.
    /// </summary>
    public override ColumnOrdinals DefaultSelectOrdinals
    {
      get { return _defaultSelectColumnsOrdinals; }
    }

    public override int DefaultSelectMaxOrdinal
    {
      // Evaluates to 22 for the default layout, because MaxOrdinal takes the largest ordinal that
      // is set.
      get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
    }

    /// <summary>
    /// Last column of the default joined select, that is, the end of the ErledigtVon block.
    /// </summary>
    public override int DefaultJoinedSelectMaxOrdinal
    {
      get { return _defaultJoinedSelectMaxOrdinal; }
    }

    /// <summary>
    /// Fills the three joined references from a row. ReadAllFromCmd invokes it only when relations
    /// are included and joined ordinals exist, and always after ReaderToPoco has filled the agenda
    /// columns.
    /// </summary>
    public Action<OleDbDataReader, AgendaPoco, (ArchiveNodeDao.ColumnOrdinals, UserDao.ColumnOrdinals, UserDao.ColumnOrdinals)> JoinedSelectReading { get; }

    /// <summary>
    /// Positions 0 to 22 follow _defaultSelectColumns. As a field initializer it is set before the
    /// constructor body runs, so GetJoinedOrdinals can already read it during construction.
    /// </summary>
    protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
    {
      Id = 0,
      ArchiveNode_Id = 1,
      Datum = 2,
      Aufgabe = 3,
      Bemerkung = 4,
      Systembemerkung = 5,
      Termin = 6,
      Status = 7,
      Fehlermeldung = 8,
      Referenz = 9,
      AngelegtVon_Id = 10,
      ErledigtVon_Id = 11,
      Art = 12,
      ZuEvidenz_Id = 13,
      ZuRueckstandSAP_Id = 14,
      ZuRueckstandWaWi_Id = 15,
      ZuRueckstandNachbestellen_Id = 16,
      ZuRetoure_Id = 17,
      ZuRueckruf_Id = 18,
      ZuFibuExport_Id = 19,
      ErledigtAm = 20,
      ZuKP_Id = 21,
      ZuAktionenSession_Id = 22
    };


    /// <summary>
    /// The dependencies are stored first because the joined column list reads their
    /// DefaultSelectColumns. The SQL fragments are built next, and the joined ordinals are computed
    /// last, since GetJoinedOrdinals reads the final field values.
    /// </summary>
    public AgendaDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, IUserDao userdao, IArchiveNodeDao archiveNodeDao)
    {
      _cmdFactory = oleDbCmdFactory;
      _archiveNodeDao = (ArchiveNodeDao)archiveNodeDao;
      _userdao = (UserDao)userdao;

      // The alias must be assigned before _joinedSelectTables and _joinedSelectColumns read it
      // through TableQualifier; string.Intern lets equal texts share one instance.
      _tableQualifier = string.Intern("ag");
      // All three joins are left joins, so an agenda row without an ArchiveNode or user still
      // appears, with NULLs throughout that block's columns.
      _joinedSelectTables = string.Intern
      (
        "[Agenda] " + TableQualifier +
        "\r\n    left join [ArchiveNode] archiveNode on " + TableQualifier + ".ArchiveNode_Id = archiveNode.Id" +
        "\r\n    left join [User] angelegtVon on " + TableQualifier + ".AngelegtVon_Id = angelegtVon.Id" +
        "\r\n    left join [User] erledigtVon on " + TableQualifier + ".ErledigtVon_Id = erledigtVon.Id    \r\n    "
      );
      // Replace puts the alias before every '[': "[Id], [Datum]" becomes "ag.[Id], ag.[Datum]".
      // The four blocks must stay in this order because GetJoinedOrdinals assigns ordinals
      // ArchiveNode, AngelegtVon, ErledigtVon after the 23 agenda columns.
      _joinedSelectColumns = string.Intern
      (
        _defaultSelectColumns.Replace("[", TableQualifier + ".[") +
        ",\r\n    " + _archiveNodeDao.DefaultSelectColumns.Replace("[", "archiveNode.[") +
        ",\r\n    " + _userdao.DefaultSelectColumns.Replace("[", "angelegtVon.[") +
        ",\r\n    " + _userdao.DefaultSelectColumns.Replace("[", "erledigtVon.[") +
        "\r\n    "
      );

      // Reading .Value cannot fail here, because with includeRelations true GetJoinedOrdinals
      // always returns a tuple. The cached field still holds its default at this point, so the
      // shortcut inside is skipped and the blocks are computed starting at ordinal 23.
      DefaultJoinedSelectOtherOrdinals = GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal).Value;

      // The lambda uses the tuple passed in by the caller rather than the cached field, so custom
      // layouts work too. Each result replaces the key-only placeholder that ReaderToPoco created
      // for that reference.
      JoinedSelectReading = (reader, agendaPoco, otherOrdinals) =>
      {
        agendaPoco.ArchiveNode = _archiveNodeDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.Item1);
        agendaPoco.AngelegtVon = _userdao.ReaderToPocoCheckNull(reader, false, otherOrdinals.Item2);
        agendaPoco.ErledigtVon = _userdao.ReaderToPocoCheckNull(reader, false, otherOrdinals.Item3);
      };
    }


    /// <summary>
    /// Returns where the three joined blocks start for a given agenda layout, and gives the last
    /// ordinal used through maxOrdinal. Without relations there are no blocks, so the result is
    /// null and maxOrdinal is the layout's own maximum, for example 22 for the default layout.
    /// </summary>
    private (ArchiveNodeDao.ColumnOrdinals, UserDao.ColumnOrdinals, UserDao.ColumnOrdinals)? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
    {
      if (!includeRelations)
      {
        maxOrdinal = ordinals.MaxOrdinal;
        return null;
      }

      // The joined blocks start directly after the last agenda column.
      var nextOrdinal = ordinals.MaxOrdinal + 1;
      // The cached blocks are reused when the agenda layout ends where the default does
      // (nextOrdinal 23) and the cache has been filled. The second test keeps the cache unused
      // until the constructor has stored it.
      if (DefaultSelectOrdinals.MaxOrdinal + 1 == nextOrdinal && DefaultJoinedSelectOtherOrdinals.Item2.Id.HasValue)
      {
        maxOrdinal = DefaultJoinedSelectMaxOrdinal;
        return DefaultJoinedSelectOtherOrdinals;
      }

      // The three calls share nextOrdinal by reference, in the same order as the joined column
      // list. maxOrdinal is then taken as one less than the value left after the last call.
      var archiveNodeOrdinals = _archiveNodeDao.GetShiftedOrdinals(ref nextOrdinal);
      var angelegtVonOrdinals = _userdao.GetShiftedOrdinals(ref nextOrdinal);
      var erledigtVonOrdinals = _userdao.GetShiftedOrdinals(ref nextOrdinal);
      maxOrdinal = nextOrdinal - 1;
      return (archiveNodeOrdinals, angelegtVonOrdinals, erledigtVonOrdinals);
    }


    /// <summary>
    /// Resolves the lazily injected dependency on first access and casts it to the concrete
    /// EvidenzDao. FindEager needs the concrete type for DefaultSelectColumns, GetOrdinals and
    /// ReaderToPocoCheckNull.
    /// </summary>
    private EvidenzDao _evidenzDao
    {
      get { return (EvidenzDao)EvidenzDaoLazy.Value; }
    }

    /// <summary>
    /// Unity sets this property after construction through [Dependency]. Because it is held as a
    /// Lazy, the Evidenz DAO is created only when _evidenzDao is first read.
    /// </summary>
    [Dependency]
    public Lazy<IEvidenzDao> EvidenzDaoLazy { get; set; }
    
    #region Pro Tabelle:

    /// <summary>
    /// Passes includeRelations to SelectColumns, to SelectTables and to ReadAllFromCmd, so the SQL
    /// text and the ordinal layout used for reading agree.
    /// </summary>
    protected override ICollection<AgendaPoco> DoReadAll(bool includeRelations)
    {
      using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
      {
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }


    /// <summary>
    /// Only poco.Id is read from the argument. Returns null when no row matches, and
    /// SingleOrDefault throws InvalidOperationException if several rows come back.
    /// </summary>
    public override AgendaPoco FindOneByKey(AgendaPoco poco, bool includeRelations = true)
    {
      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[Id]=?")
      )
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
      }
    }


    /// <summary>
    /// Results follow the order of primaryKeys, with one entry per key, duplicates included. A key
    /// without a row adds a null entry, because FindOneByKey returns null then. An empty input
    /// gives an empty list without running any query.
    /// </summary>
    protected override ICollection<AgendaPoco> DoFindByKey(IEnumerable<AgendaPoco> primaryKeys, bool includeRelations)
    {
      var result = new List<AgendaPoco>();

      foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
      {
        // Die schlechtere Performance bei vielen individuellen Queries kann man im Umfeld der Client/Webserver-Anwendung seklbst bei großen Tabellen gut vernachlässigen
        foreach (var key in batch)
        {
          result.Add(FindOneByKey(key, includeRelations));
        }

      }
      return result;
    }


    #endregion


    #region Fremdschlüssel-Methoden:


    /// <summary>
    /// The throwaway poco only carries the foreign key into the same null check the write methods
    /// use. A null foreignKey is bound as DBNull, and under standard SQL comparison rules "= NULL"
    /// matches no row, so the list is then empty.
    /// </summary>
    public ICollection<AgendaPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ArchiveNode = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ArchiveNode_Id]=?")
      )
      {
        cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = poco.ArchiveNode == null ? (object)DBNull.Value : poco.ArchiveNode.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Follows the FindByFKeyArchiveNode pattern, filtering on AngelegtVon_Id.
    /// </summary>
    public ICollection<AgendaPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { AngelegtVon = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[AngelegtVon_Id]=?")
      )
      {
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = poco.AngelegtVon == null ? (object)DBNull.Value : poco.AngelegtVon.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Follows the same pattern on ErledigtVon_Id; the joined UserDao block for ErledigtVon is
    /// filled only when includeRelations is true.
    /// </summary>
    public ICollection<AgendaPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ErledigtVon = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ErledigtVon_Id]=?")
      )
      {
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = poco.ErledigtVon == null ? (object)DBNull.Value : poco.ErledigtVon.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// Only the key of ZuEvidenz is loaded here, as a placeholder with its Id. FindEager is the
    /// path that reads the full Evidenz columns.
    /// </summary>
    public ICollection<AgendaPoco> FindByFKeyZuEvidenz(EvidenzPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuEvidenz = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuEvidenz_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = poco.ZuEvidenz == null ? (object)DBNull.Value : poco.ZuEvidenz.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuRueckstandSAP(RueckstandSAPPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuRueckstandSAP = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuRueckstandSAP_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuRueckstandSAP_Id]", OleDbType.Integer).Value = poco.ZuRueckstandSAP == null ? (object)DBNull.Value : poco.ZuRueckstandSAP.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuRueckstandWaWi(RueckstandWaWiPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuRueckstandWaWi = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuRueckstandWaWi_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuRueckstandWaWi_Id]", OleDbType.Integer).Value = poco.ZuRueckstandWaWi == null ? (object)DBNull.Value : poco.ZuRueckstandWaWi.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// The property ZuRueckstandNachbestellen holds a RueckstandKopfPoco, so callers pass that type
    /// rather than one named after the column.
    /// </summary>
    public ICollection<AgendaPoco> FindByFKeyZuRueckstandNachbestellen(RueckstandKopfPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuRueckstandNachbestellen = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuRueckstandNachbestellen_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuRueckstandNachbestellen_Id]", OleDbType.Integer).Value = poco.ZuRueckstandNachbestellen == null ? (object)DBNull.Value : poco.ZuRueckstandNachbestellen.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuRetoure(RetourePoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuRetoure = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuRetoure_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = poco.ZuRetoure == null ? (object)DBNull.Value : poco.ZuRetoure.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuRueckruf(RueckrufPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuRueckruf = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuRueckruf_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuRueckruf_Id]", OleDbType.Integer).Value = poco.ZuRueckruf == null ? (object)DBNull.Value : poco.ZuRueckruf.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuFibuExport(FibuExportPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuFibuExport = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuFibuExport_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuFibuExport_Id]", OleDbType.Integer).Value = poco.ZuFibuExport == null ? (object)DBNull.Value : poco.ZuFibuExport.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuKP(KontraktPositionPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuKP = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuKP_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuKP_Id]", OleDbType.Integer).Value = poco.ZuKP == null ? (object)DBNull.Value : poco.ZuKP.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }

    public ICollection<AgendaPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
    {
      var poco = new AgendaPoco() { ZuAktionenSession = foreignKey };

      using 
      (
        var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) +
        "\r\n Where " + TableQualifier + ".[ZuAktionenSession_Id]=?")
      )
      {
        cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession == null ? (object)DBNull.Value : poco.ZuAktionenSession.Id;
        return ReadAllFromCmd(cmd, includeRelations);
      }
    }


    #endregion


    #region Basis-Methoden:


    /// <summary>
    /// Executes cmd and turns each row into a poco. The joined block positions are computed once
    /// before the loop, and the out value is the last ordinal those blocks use. readCustomColumns
    /// receives that value so that custom columns can start right after it; for the default layout
    /// with relations, that is the end of the ErledigtVon block.
    /// </summary>
    protected override List<AgendaPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AgendaPoco, int> readCustomColumns = null)
    {
      var result = new List<AgendaPoco>();

      using (OleDbDataReader reader = cmd.ExecuteReader())
      {
        var otherOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int firstCustomOrdinal);

        while (reader.Read())
        {
          var poco = ReaderToPoco(reader, includeRelations, ordinals);
          // A null poco from ReaderToPoco is skipped rather than added to the result.
          if (poco != null)
          {
            if (includeRelations)
            {
              if (otherOrdinals != null)
              {
                JoinedSelectReading(reader, poco, otherOrdinals.Value);
              }
            }
            // Custom columns are read last, so a callback may overwrite what ReaderToPoco or
            // JoinedSelectReading set; FindEager does that with ZuEvidenz.
            if (readCustomColumns != null)
            {
              readCustomColumns(reader, poco, firstCustomOrdinal);
            }
            result.Add(poco);
          }
        }
      }

      // The list passes through ReadAllFromCmdPostProcessRelations as the final step, and that
      // method returns it unchanged.
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }

    /// <summary>
    /// Fills one AgendaPoco from the current row, using only the ordinals that are set. A null
    /// ordinal means the column is not in the select, and the matching property keeps its default.
    /// </summary>
    protected override AgendaPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
    {
      AgendaPoco poco = new AgendaPoco();

      // Every reference starts as a key-only placeholder. Below, its Id is filled from the
      // foreign-key column, or the reference is set to null when that column holds NULL. If the
      // column is not selected, the placeholder stays with an Id that was never read.
      poco.ArchiveNode = new ArchiveNodePoco(){ IsKeyOnly = true };
      poco.AngelegtVon = new UserPoco(){ IsKeyOnly = true };
      poco.ErledigtVon = new UserPoco(){ IsKeyOnly = true };
      poco.ZuEvidenz = new EvidenzPoco(){ IsKeyOnly = true };
      poco.ZuRueckstandSAP = new RueckstandSAPPoco(){ IsKeyOnly = true };
      poco.ZuRueckstandWaWi = new RueckstandWaWiPoco(){ IsKeyOnly = true };
      poco.ZuRueckstandNachbestellen = new RueckstandKopfPoco(){ IsKeyOnly = true };
      poco.ZuRetoure = new RetourePoco(){ IsKeyOnly = true };
      poco.ZuRueckruf = new RueckrufPoco(){ IsKeyOnly = true };
      poco.ZuFibuExport = new FibuExportPoco(){ IsKeyOnly = true };
      poco.ZuKP = new KontraktPositionPoco(){ IsKeyOnly = true };
      poco.ZuAktionenSession = new AktionenSessionPoco(){ IsKeyOnly = true };

      if (ordinals.Id != null)
      {
        // Id, Datum, Status and Art are read with GetFieldValue, which throws if the column holds
        // NULL. The remaining plain columns go through CheckForDBNull.
        poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
      }
      if (ordinals.ArchiveNode_Id != null && poco.ArchiveNode != null)
      {
        // GetValue returns DBNull.Value for NULL. Any other value is unboxed with (int), which
        // succeeds only if the provider delivers an Int32.
        object valueArchive_Node_Id = reader.GetValue(ordinals.ArchiveNode_Id.Value);
        if (valueArchive_Node_Id != null && valueArchive_Node_Id != DBNull.Value)
        {
          poco.ArchiveNode.Id = (int)valueArchive_Node_Id;
        }
        else
        {
          poco.ArchiveNode = null;
        }
      }
      if (ordinals.Datum != null)
      {
        poco.Datum = reader.GetFieldValue<DateTime>(ordinals.Datum.Value);
      }
      if (ordinals.Aufgabe != null)
      {
        poco.Aufgabe = reader.CheckForDBNull<string>(ordinals.Aufgabe.Value);
      }
      if (ordinals.Bemerkung != null)
      {
        poco.Bemerkung = reader.CheckForDBNull<string>(ordinals.Bemerkung.Value);
      }
      if (ordinals.Systembemerkung != null)
      {
        poco.Systembemerkung = reader.CheckForDBNull<string>(ordinals.Systembemerkung.Value);
      }
      if (ordinals.Termin != null)
      {
        poco.Termin = reader.CheckForDBNull<DateTime?>(ordinals.Termin.Value);
      }
      if (ordinals.Status != null)
      {
        // A C# enum cast accepts any integer, so a stored Status without a matching AgendaStatus
        // member still loads, with that raw value.
        poco.Status = (AgendaStatus)reader.GetFieldValue<int>(ordinals.Status.Value);
      }
      if (ordinals.Fehlermeldung != null)
      {
        poco.Fehlermeldung = reader.CheckForDBNull<string>(ordinals.Fehlermeldung.Value);
      }
      if (ordinals.Referenz != null)
      {
        poco.Referenz = reader.CheckForDBNull<string>(ordinals.Referenz.Value);
      }
      if (ordinals.AngelegtVon_Id != null && poco.AngelegtVon != null)
      {
        object valueAngelegtVon_Id = reader.GetValue(ordinals.AngelegtVon_Id.Value);
        if (valueAngelegtVon_Id != null && valueAngelegtVon_Id != DBNull.Value)
        {
          poco.AngelegtVon.Id = (int)valueAngelegtVon_Id;
        }
        else
        {
          poco.AngelegtVon = null;
        }
      }
      if (ordinals.ErledigtVon_Id != null && poco.ErledigtVon != null)
      {
        object valueErledigt_Von_Id = reader.GetValue(ordinals.ErledigtVon_Id.Value);
        if (valueErledigt_Von_Id != null && valueErledigt_Von_Id != DBNull.Value)
        {
          poco.ErledigtVon.Id = (int)valueErledigt_Von_Id;
        }
        else
        {
          poco.ErledigtVon = null;
        }
      }
      if (ordinals.Art != null)
      {
        // Art follows the same rule: any stored integer becomes an AgendaArt value without an
        // error.
        poco.Art = (AgendaArt)reader.GetFieldValue<int>(ordinals.Art.Value);
      }
      if (ordinals.ZuEvidenz_Id != null && poco.ZuEvidenz != null)
      {
        object valueZu_Evidenz_Id = reader.GetValue(ordinals.ZuEvidenz_Id.Value);
        if (valueZu_Evidenz_Id != null && valueZu_Evidenz_Id != DBNull.Value)
        {
          poco.ZuEvidenz.Id = (int)valueZu_Evidenz_Id;
        }
        else
        {
          poco.ZuEvidenz = null;
        }
      }
      if (ordinals.ZuRueckstandSAP_Id != null && poco.ZuRueckstandSAP != null)
      {
        object valueZu_RueckstandSAP_Id = reader.GetValue(ordinals.ZuRueckstandSAP_Id.Value);
        if (valueZu_RueckstandSAP_Id != null && valueZu_RueckstandSAP_Id != DBNull.Value)
        {
          poco.ZuRueckstandSAP.Id = (int)valueZu_RueckstandSAP_Id;
        }
        else
        {
          poco.ZuRueckstandSAP = null;
        }
      }
      if (ordinals.ZuRueckstandWaWi_Id != null && poco.ZuRueckstandWaWi != null)
      {
        object valueZu_Rueckstand_Wa_Wi_Id = reader.GetValue(ordinals.ZuRueckstandWaWi_Id.Value);
        if (valueZu_Rueckstand_Wa_Wi_Id != null && valueZu_Rueckstand_Wa_Wi_Id != DBNull.Value)
        {
          poco.ZuRueckstandWaWi.Id = (int)valueZu_Rueckstand_Wa_Wi_Id;
        }
        else
        {
          poco.ZuRueckstandWaWi = null;
        }
      }
      if (ordinals.ZuRueckstandNachbestellen_Id != null && poco.ZuRueckstandNachbestellen != null)
      {
        object valueZu_Rueckstand_Nachbestellen_Id = reader.GetValue(ordinals.ZuRueckstandNachbestellen_Id.Value);
        if (valueZu_Rueckstand_Nachbestellen_Id != null && valueZu_Rueckstand_Nachbestellen_Id != DBNull.Value)
        {
          poco.ZuRueckstandNachbestellen.Id = (int)valueZu_Rueckstand_Nachbestellen_Id;
        }
        else
        {
          poco.ZuRueckstandNachbestellen = null;
        }
      }
      if (ordinals.ZuRetoure_Id != null && poco.ZuRetoure != null)
      {
        object valueZuRetoure_Id = reader.GetValue(ordinals.ZuRetoure_Id.Value);
        if (valueZuRetoure_Id != null && valueZuRetoure_Id != DBNull.Value)
        {
          poco.ZuRetoure.Id = (int)valueZuRetoure_Id;
        }
        else
        {
          poco.ZuRetoure = null;
        }
      }
      if (ordinals.ZuRueckruf_Id != null && poco.ZuRueckruf != null)
      {
        object valueZu_Rueckruf_Id = reader.GetValue(ordinals.ZuRueckruf_Id.Value);
        if (valueZu_Rueckruf_Id != null && valueZu_Rueckruf_Id != DBNull.Value)
        {
          poco.ZuRueckruf.Id = (int)valueZu_Rueckruf_Id;
        }
        else
        {
          poco.ZuRueckruf = null;
        }
      }
      if (ordinals.ZuFibuExport_Id != null && poco.ZuFibuExport != null)
      {
        object valueZuFibuExport_Id = reader.GetValue(ordinals.ZuFibuExport_Id.Value);
        if (valueZuFibuExport_Id != null && valueZuFibuExport_Id != DBNull.Value)
        {
          poco.ZuFibuExport.Id = (int)valueZuFibuExport_Id;
        }
        else
        {
          poco.ZuFibuExport = null;
        }
      }
      if (ordinals.ErledigtAm != null)
      {
        // ErledigtAm is nullable. FindAgendaEintraege and FindAgendaErledigt filter on whether it
        // is NULL.
        poco.ErledigtAm = reader.CheckForDBNull<DateTime?>(ordinals.ErledigtAm.Value);
      }
      if (ordinals.ZuKP_Id != null && poco.ZuKP != null)
      {
        object valueZu_KP_Id = reader.GetValue(ordinals.ZuKP_Id.Value);
        if (valueZu_KP_Id != null && valueZu_KP_Id != DBNull.Value)
        {
          poco.ZuKP.Id = (int)valueZu_KP_Id;
        }
        else
        {
          poco.ZuKP = null;
        }
      }
      if (ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
      {
        object valueZuAktionenSession_Id = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
        if (valueZuAktionenSession_Id != null && valueZuAktionenSession_Id != DBNull.Value)
        {
          poco.ZuAktionenSession.Id = (int)valueZuAktionenSession_Id;
        }
        else
        {
          poco.ZuAktionenSession = null;
        }
      }

      return poco;
    }


    /// <summary>
    /// Inserts one row and writes the generated key back into poco.Id. OleDb binds ? placeholders
    /// by position, so the parameters must be added in the order of the column list, and their
    /// names only matter for lookup. Null references, null strings and empty nullable dates become
    /// DBNull.
    /// </summary>
    public void Insert(AgendaPoco poco)
    {
      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Agenda]([ArchiveNode_Id], [Datum], [Aufgabe], [Bemerkung], [Systembemerkung], [Termin], [Status], [Fehlermeldung], [Referenz], [AngelegtVon_Id], [ErledigtVon_Id], [Art], [ZuEvidenz_Id], [ZuRueckstandSAP_Id], [ZuRueckstandWaWi_Id], [ZuRueckstandNachbestellen_Id], [ZuRetoure_Id], [ZuRueckruf_Id], [ZuFibuExport_Id], [ErledigtAm], [ZuKP_Id], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = poco.ArchiveNode == null ? (object)DBNull.Value : poco.ArchiveNode.Id;
        cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
        cmd.Parameters.Add("[Aufgabe]", OleDbType.VarWChar, 1000).Value = (object)poco.Aufgabe ?? DBNull.Value;
        cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Bemerkung ?? DBNull.Value;
        cmd.Parameters.Add("[Systembemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Systembemerkung ?? DBNull.Value;
        cmd.Parameters.Add("[Termin]", OleDbType.Date).Value = poco.Termin.HasValue ? (object)poco.Termin : DBNull.Value;
        cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = (int)poco.Status;
        cmd.Parameters.Add("[Fehlermeldung]", OleDbType.VarWChar, 1000).Value = (object)poco.Fehlermeldung ?? DBNull.Value;
        cmd.Parameters.Add("[Referenz]", OleDbType.VarWChar, 50).Value = (object)poco.Referenz ?? DBNull.Value;
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = poco.AngelegtVon == null ? (object)DBNull.Value : poco.AngelegtVon.Id;
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = poco.ErledigtVon == null ? (object)DBNull.Value : poco.ErledigtVon.Id;
        cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (int)poco.Art;
        cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = poco.ZuEvidenz == null ? (object)DBNull.Value : poco.ZuEvidenz.Id;
        cmd.Parameters.Add("[ZuRueckstandSAP_Id]", OleDbType.Integer).Value = poco.ZuRueckstandSAP == null ? (object)DBNull.Value : poco.ZuRueckstandSAP.Id;
        cmd.Parameters.Add("[ZuRueckstandWaWi_Id]", OleDbType.Integer).Value = poco.ZuRueckstandWaWi == null ? (object)DBNull.Value : poco.ZuRueckstandWaWi.Id;
        cmd.Parameters.Add("[ZuRueckstandNachbestellen_Id]", OleDbType.Integer).Value = poco.ZuRueckstandNachbestellen == null ? (object)DBNull.Value : poco.ZuRueckstandNachbestellen.Id;
        cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = poco.ZuRetoure == null ? (object)DBNull.Value : poco.ZuRetoure.Id;
        cmd.Parameters.Add("[ZuRueckruf_Id]", OleDbType.Integer).Value = poco.ZuRueckruf == null ? (object)DBNull.Value : poco.ZuRueckruf.Id;
        cmd.Parameters.Add("[ZuFibuExport_Id]", OleDbType.Integer).Value = poco.ZuFibuExport == null ? (object)DBNull.Value : poco.ZuFibuExport.Id;
        cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm : DBNull.Value;
        cmd.Parameters.Add("[ZuKP_Id]", OleDbType.Integer).Value = poco.ZuKP == null ? (object)DBNull.Value : poco.ZuKP.Id;
        cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession == null ? (object)DBNull.Value : poco.ZuAktionenSession.Id;
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();
        // OUTPUT INSERTED.[Id] returns the new key as a one-column result, which is why the insert
        // runs through ExecuteReader. If no row came back, GetInt32 throws.
        using (OleDbDataReader reader = cmd.ExecuteReader())
        {
          reader.Read();
          poco.Id = reader.GetInt32(0);
        }
      }
    }

    /// <summary>
    /// One prepared command is reused for all pocos: the parameters are created without values, and
    /// only their values change per item. Every poco gets its new Id, and the return is the number
    /// of rows inserted, 0 for an empty sequence. If an exception occurs midway, earlier items are
    /// already inserted and carry their Id.
    /// </summary>
    public int Insert(IEnumerable<AgendaPoco> pocos)
    {
      var result = 0;

      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Agenda]([ArchiveNode_Id], [Datum], [Aufgabe], [Bemerkung], [Systembemerkung], [Termin], [Status], [Fehlermeldung], [Referenz], [AngelegtVon_Id], [ErledigtVon_Id], [Art], [ZuEvidenz_Id], [ZuRueckstandSAP_Id], [ZuRueckstandWaWi_Id], [ZuRueckstandNachbestellen_Id], [ZuRetoure_Id], [ZuRueckruf_Id], [ZuFibuExport_Id], [ErledigtAm], [ZuKP_Id], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
      {
        cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Datum]", OleDbType.Date);
        cmd.Parameters.Add("[Aufgabe]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Systembemerkung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Termin]", OleDbType.Date);
        cmd.Parameters.Add("[Status]", OleDbType.Integer);
        cmd.Parameters.Add("[Fehlermeldung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Referenz]", OleDbType.VarWChar, 50);
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Art]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandSAP_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandWaWi_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandNachbestellen_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckruf_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuFibuExport_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        cmd.Parameters.Add("[ZuKP_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();

        foreach (AgendaPoco poco in pocos)
        {
          // The name lookups match the names given above, while the positions fixed when the
          // parameters were added still decide which ? each value fills.
          cmd.Parameters["[ArchiveNode_Id]"].Value = poco.ArchiveNode == null ? (object)DBNull.Value : poco.ArchiveNode.Id;
          cmd.Parameters["[Datum]"].Value = poco.Datum;
          cmd.Parameters["[Aufgabe]"].Value = (object)poco.Aufgabe ?? DBNull.Value;
          cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
          cmd.Parameters["[Systembemerkung]"].Value = (object)poco.Systembemerkung ?? DBNull.Value;
          cmd.Parameters["[Termin]"].Value = poco.Termin.HasValue ? (object)poco.Termin : DBNull.Value;
          cmd.Parameters["[Status]"].Value = (int)poco.Status;
          cmd.Parameters["[Fehlermeldung]"].Value = (object)poco.Fehlermeldung ?? DBNull.Value;
          cmd.Parameters["[Referenz]"].Value = (object)poco.Referenz ?? DBNull.Value;
          cmd.Parameters["[AngelegtVon_Id]"].Value = poco.AngelegtVon == null ? (object)DBNull.Value : poco.AngelegtVon.Id;
          cmd.Parameters["[ErledigtVon_Id]"].Value = poco.ErledigtVon == null ? (object)DBNull.Value : poco.ErledigtVon.Id;
          cmd.Parameters["[Art]"].Value = (int)poco.Art;
          cmd.Parameters["[ZuEvidenz_Id]"].Value = poco.ZuEvidenz == null ? (object)DBNull.Value : poco.ZuEvidenz.Id;
          cmd.Parameters["[ZuRueckstandSAP_Id]"].Value = poco.ZuRueckstandSAP == null ? (object)DBNull.Value : poco.ZuRueckstandSAP.Id;
          cmd.Parameters["[ZuRueckstandWaWi_Id]"].Value = poco.ZuRueckstandWaWi == null ? (object)DBNull.Value : poco.ZuRueckstandWaWi.Id;
          cmd.Parameters["[ZuRueckstandNachbestellen_Id]"].Value = poco.ZuRueckstandNachbestellen == null ? (object)DBNull.Value : poco.ZuRueckstandNachbestellen.Id;
          cmd.Parameters["[ZuRetoure_Id]"].Value = poco.ZuRetoure == null ? (object)DBNull.Value : poco.ZuRetoure.Id;
          cmd.Parameters["[ZuRueckruf_Id]"].Value = poco.ZuRueckruf == null ? (object)DBNull.Value : poco.ZuRueckruf.Id;
          cmd.Parameters["[ZuFibuExport_Id]"].Value = poco.ZuFibuExport == null ? (object)DBNull.Value : poco.ZuFibuExport.Id;
          cmd.Parameters["[ErledigtAm]"].Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm : DBNull.Value;
          cmd.Parameters["[ZuKP_Id]"].Value = poco.ZuKP == null ? (object)DBNull.Value : poco.ZuKP.Id;
          cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession == null ? (object)DBNull.Value : poco.ZuAktionenSession.Id;

          using (OleDbDataReader reader = cmd.ExecuteReader())
          {
            reader.Read();
            poco.Id = reader.GetInt32(0);
          }

          result++;
        }
      }

      return result;
    }



    /// <summary>
    /// Overwrites every column of the row whose Id equals poco.Id. [Id] is added last to match the
    /// WHERE placeholder that follows the 22 SET placeholders. Returns false when no row has that
    /// Id.
    /// </summary>
    public bool Update(AgendaPoco poco)
    {
      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [Agenda] Set [ArchiveNode_Id]=?, [Datum]=?, [Aufgabe]=?, [Bemerkung]=?, [Systembemerkung]=?, [Termin]=?, [Status]=?, [Fehlermeldung]=?, [Referenz]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [Art]=?, [ZuEvidenz_Id]=?, [ZuRueckstandSAP_Id]=?, [ZuRueckstandWaWi_Id]=?, [ZuRueckstandNachbestellen_Id]=?, [ZuRetoure_Id]=?, [ZuRueckruf_Id]=?, [ZuFibuExport_Id]=?, [ErledigtAm]=?, [ZuKP_Id]=?, [ZuAktionenSession_Id]=?\r\n  Where [Id]=?"))
      {
        cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = poco.ArchiveNode == null ? (object)DBNull.Value : poco.ArchiveNode.Id;
        cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
        cmd.Parameters.Add("[Aufgabe]", OleDbType.VarWChar, 1000).Value = (object)poco.Aufgabe ?? DBNull.Value;
        cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Bemerkung ?? DBNull.Value;
        cmd.Parameters.Add("[Systembemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Systembemerkung ?? DBNull.Value;
        cmd.Parameters.Add("[Termin]", OleDbType.Date).Value = poco.Termin.HasValue ? (object)poco.Termin : DBNull.Value;
        cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = (int)poco.Status;
        cmd.Parameters.Add("[Fehlermeldung]", OleDbType.VarWChar, 1000).Value = (object)poco.Fehlermeldung ?? DBNull.Value;
        cmd.Parameters.Add("[Referenz]", OleDbType.VarWChar, 50).Value = (object)poco.Referenz ?? DBNull.Value;
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = poco.AngelegtVon == null ? (object)DBNull.Value : poco.AngelegtVon.Id;
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = poco.ErledigtVon == null ? (object)DBNull.Value : poco.ErledigtVon.Id;
        cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (int)poco.Art;
        cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer).Value = poco.ZuEvidenz == null ? (object)DBNull.Value : poco.ZuEvidenz.Id;
        cmd.Parameters.Add("[ZuRueckstandSAP_Id]", OleDbType.Integer).Value = poco.ZuRueckstandSAP == null ? (object)DBNull.Value : poco.ZuRueckstandSAP.Id;
        cmd.Parameters.Add("[ZuRueckstandWaWi_Id]", OleDbType.Integer).Value = poco.ZuRueckstandWaWi == null ? (object)DBNull.Value : poco.ZuRueckstandWaWi.Id;
        cmd.Parameters.Add("[ZuRueckstandNachbestellen_Id]", OleDbType.Integer).Value = poco.ZuRueckstandNachbestellen == null ? (object)DBNull.Value : poco.ZuRueckstandNachbestellen.Id;
        cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer).Value = poco.ZuRetoure == null ? (object)DBNull.Value : poco.ZuRetoure.Id;
        cmd.Parameters.Add("[ZuRueckruf_Id]", OleDbType.Integer).Value = poco.ZuRueckruf == null ? (object)DBNull.Value : poco.ZuRueckruf.Id;
        cmd.Parameters.Add("[ZuFibuExport_Id]", OleDbType.Integer).Value = poco.ZuFibuExport == null ? (object)DBNull.Value : poco.ZuFibuExport.Id;
        cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm : DBNull.Value;
        cmd.Parameters.Add("[ZuKP_Id]", OleDbType.Integer).Value = poco.ZuKP == null ? (object)DBNull.Value : poco.ZuKP.Id;
        cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession == null ? (object)DBNull.Value : poco.ZuAktionenSession.Id;
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();
        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Counts only the updates that touched a row. Pocos whose Id has no row lower the count
    /// without raising an error.
    /// </summary>
    public int Update(IEnumerable<AgendaPoco> pocos)
    {
      var result = 0;

      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [Agenda] Set [ArchiveNode_Id]=?, [Datum]=?, [Aufgabe]=?, [Bemerkung]=?, [Systembemerkung]=?, [Termin]=?, [Status]=?, [Fehlermeldung]=?, [Referenz]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [Art]=?, [ZuEvidenz_Id]=?, [ZuRueckstandSAP_Id]=?, [ZuRueckstandWaWi_Id]=?, [ZuRueckstandNachbestellen_Id]=?, [ZuRetoure_Id]=?, [ZuRueckruf_Id]=?, [ZuFibuExport_Id]=?, [ErledigtAm]=?, [ZuKP_Id]=?, [ZuAktionenSession_Id]=?\r\n  Where [Id]=?"))
      {
        cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Datum]", OleDbType.Date);
        cmd.Parameters.Add("[Aufgabe]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Systembemerkung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Termin]", OleDbType.Date);
        cmd.Parameters.Add("[Status]", OleDbType.Integer);
        cmd.Parameters.Add("[Fehlermeldung]", OleDbType.VarWChar, 1000);
        cmd.Parameters.Add("[Referenz]", OleDbType.VarWChar, 50);
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Art]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuEvidenz_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandSAP_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandWaWi_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckstandNachbestellen_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRetoure_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuRueckruf_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuFibuExport_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
        cmd.Parameters.Add("[ZuKP_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;

        // Prepared once before the loop; each iteration only replaces the values of the 23
        // parameters.
        cmd.Prepare();

        foreach (AgendaPoco poco in pocos)
        {
          cmd.Parameters["[ArchiveNode_Id]"].Value = poco.ArchiveNode == null ? (object)DBNull.Value : poco.ArchiveNode.Id;
          cmd.Parameters["[Datum]"].Value = poco.Datum;
          cmd.Parameters["[Aufgabe]"].Value = (object)poco.Aufgabe ?? DBNull.Value;
          cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
          cmd.Parameters["[Systembemerkung]"].Value = (object)poco.Systembemerkung ?? DBNull.Value;
          cmd.Parameters["[Termin]"].Value = poco.Termin.HasValue ? (object)poco.Termin : DBNull.Value;
          cmd.Parameters["[Status]"].Value = (int)poco.Status;
          cmd.Parameters["[Fehlermeldung]"].Value = (object)poco.Fehlermeldung ?? DBNull.Value;
          cmd.Parameters["[Referenz]"].Value = (object)poco.Referenz ?? DBNull.Value;
          cmd.Parameters["[AngelegtVon_Id]"].Value = poco.AngelegtVon == null ? (object)DBNull.Value : poco.AngelegtVon.Id;
          cmd.Parameters["[ErledigtVon_Id]"].Value = poco.ErledigtVon == null ? (object)DBNull.Value : poco.ErledigtVon.Id;
          cmd.Parameters["[Art]"].Value = (int)poco.Art;
          cmd.Parameters["[ZuEvidenz_Id]"].Value = poco.ZuEvidenz == null ? (object)DBNull.Value : poco.ZuEvidenz.Id;
          cmd.Parameters["[ZuRueckstandSAP_Id]"].Value = poco.ZuRueckstandSAP == null ? (object)DBNull.Value : poco.ZuRueckstandSAP.Id;
          cmd.Parameters["[ZuRueckstandWaWi_Id]"].Value = poco.ZuRueckstandWaWi == null ? (object)DBNull.Value : poco.ZuRueckstandWaWi.Id;
          cmd.Parameters["[ZuRueckstandNachbestellen_Id]"].Value = poco.ZuRueckstandNachbestellen == null ? (object)DBNull.Value : poco.ZuRueckstandNachbestellen.Id;
          cmd.Parameters["[ZuRetoure_Id]"].Value = poco.ZuRetoure == null ? (object)DBNull.Value : poco.ZuRetoure.Id;
          cmd.Parameters["[ZuRueckruf_Id]"].Value = poco.ZuRueckruf == null ? (object)DBNull.Value : poco.ZuRueckruf.Id;
          cmd.Parameters["[ZuFibuExport_Id]"].Value = poco.ZuFibuExport == null ? (object)DBNull.Value : poco.ZuFibuExport.Id;
          cmd.Parameters["[ErledigtAm]"].Value = poco.ErledigtAm.HasValue ? (object)poco.ErledigtAm : DBNull.Value;
          cmd.Parameters["[ZuKP_Id]"].Value = poco.ZuKP == null ? (object)DBNull.Value : poco.ZuKP.Id;
          cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession == null ? (object)DBNull.Value : poco.ZuAktionenSession.Id;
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
    /// The affected-row count is discarded, so deleting an Id that has no row completes without any
    /// signal.
    /// </summary>
    public void Delete(AgendaPoco poco)
    {
      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Agenda]\r\n  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns how many of the given pocos had a row to delete; for example, three pocos of which
    /// one was already deleted give 2.
    /// </summary>
    public int Delete(IEnumerable<AgendaPoco> pocos)
    {
      var result = 0;

      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Agenda]\r\n  Where [Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer);
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();

        foreach (AgendaPoco poco in pocos)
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
    /// Removes every row of the table in a single statement.
    /// </summary>
    public void DeleteAll()
    {
      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Agenda]"))
      {
        cmd.CommandType = CommandType.Text;

        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }


    /// <summary>
    /// Hook called at the end of ReadAllFromCmd. Here it returns the list it is given and does not
    /// use includeRelations.
    /// </summary>
    List<AgendaPoco> ReadAllFromCmdPostProcessRelations(List<AgendaPoco> result, bool includeRelations)
    {
      return result;
    }

    #endregion


    /// <summary>
    /// Runs the joined select plus an Evidenz join and a document count, all filtered by
    /// whereClause. The result columns are the joined select columns, then the Evidenz columns,
    /// then the count, and the ordinals computed below must follow exactly that order. The join
    /// refers to alias ag literally, matching TableQualifier.
    /// </summary>
    private ICollection<AgendaPoco> FindEager(WhereClause whereClause)
    {
      var joinClause =
      (
        "\r\n" +
        "   LEFT JOIN Evidenz ev ON ag.ZuEvidenz_Id=ev.Id\r\n "
      );
      // Uses the same prefixing as the constructor, with alias ev to match the join above.
      var evSelectColumns = _evidenzDao.DefaultSelectColumns.Replace("[", "ev.[");
      // The subquery counts Dokument rows with IstEigen = 1 whose Beleg has this agenda row's Id
      // as Agenda_Id. COUNT(*) yields 0 when there are none, so every row has a value.
      var sql = 
      (
        "Select " + SelectColumns(true, out var firstEvidenzOrdinal) +
        ", " + evSelectColumns +
        "," +
        "\r\n (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Agenda_Id = ag.Id AND Dokument.IstEigen = 1) as EigeneDokumente\r\n"+
        " From " + SelectTables(true) +
        joinClause +
        whereClause.GenerateSQL()
      );

      // The value from SelectColumns is treated as the last ordinal before the Evidenz block, so
      // that block starts one after it, and the count column sits right after the block's last
      // ordinal. For example, if SelectColumns reports N and the Evidenz block ends at M, Evidenz
      // starts at N+1 and EigeneDokumente is read at M+1.
      var evidenzOrdinals = _evidenzDao.GetOrdinals(firstEvidenzOrdinal + 1);
      var firstCustomOrdinal = evidenzOrdinals.MaxOrdinal + 1;

      using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
      {
        // The WHERE text and its parameters both come from whereClause, so they stay matched to
        // each other.
        whereClause.AddParameters(cmd);

        // Relations are forced on and the default agenda layout is passed. The callback ignores
        // the ordinal ReadAllFromCmd hands it and uses its own firstCustomOrdinal. It also
        // replaces the key-only ZuEvidenz placeholder with the Evidenz read from the ev columns.
        return ReadAllFromCmd(cmd, true, _defaultSelectColumnsOrdinals,
          (reader, poco, _) =>
          {
            poco.ZuEvidenz = _evidenzDao.ReaderToPocoCheckNull(reader, false, evidenzOrdinals);

            poco.EigeneDokumente = reader.CheckForDBNull<int>(firstCustomOrdinal);
          });
      }
    }

    /// <summary>
    /// freigegeben true keeps entries with an ErledigtAm date; false keeps entries where both
    /// ErledigtAm and ErledigtVon_Id are NULL; null applies no filter on these columns. The Datum
    /// range built by WhereClause from von and bis is added in every case.
    /// </summary>
    public ICollection<AgendaPoco> FindAgendaEintraege(bool? freigegeben = null, DateTime? von = null, DateTime? bis = null)
    {
      var whereClause = new WhereClause();

      if (freigegeben != null)
      {
        if (freigegeben == true)
        {
          whereClause.AddCNFClause("ag.[ErledigtAm] IS NOT NULL");
        }
        else
        {
          whereClause.AddCNFClause("ag.[ErledigtAm] IS NULL");
          whereClause.AddCNFClause("ag.[ErledigtVon_Id] IS NULL");
        }
      }

      whereClause.AddCNFClauseDateTimeRangeOverlap("ag.[Datum]", false, von, true, bis, true);

      return FindEager(whereClause);
    }

    /// <summary>
    /// Same eager read, limited to rows with an ErledigtAm date and filtered by that date instead
    /// of Datum.
    /// </summary>
    public ICollection<AgendaPoco> FindAgendaErledigt(DateTime? von = null, DateTime? bis = null)
    {
      var whereClause = new WhereClause();

      whereClause.AddCNFClause("ag.[ErledigtAm] IS NOT NULL");

      whereClause.AddCNFClauseDateTimeRangeOverlap("ag.[ErledigtAm]", false, von, true, bis, true);

      return FindEager(whereClause);
    }

    public AgendaPoco FindAgendaEintrag(AgendaPoco poco)
    {
      var whereClause = new WhereClause();
      // Id is an int, so it is formatted straight into the SQL text, and whereClause gets no
      // parameter for it.
      whereClause.AddCNFClause("ag.[Id] = " + poco.Id);
      var result = FindEager(whereClause);
      // Returns null both when no row matches and when more than one row matches.
      if (result.Count == 1)
      {
        return result.Single();
      }
      return null;
    }

    /// <summary>
    /// Deletes every agenda row whose ZuEvidenz_Id equals poco.Id. The single parameter fills the
    /// ZuEvidenz_Id placeholder despite being named [Id], because OleDb binds by position. The
    /// number of removed rows is not returned.
    /// </summary>
    public void DeleteByEvidenzId(EvidenzPoco poco)
    {
      using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Agenda]\r\n  Where [ZuEvidenz_Id]=?"))
      {
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;

        cmd.ExecuteNonQuery();
      }
    }


    /// <summary>
    /// Position of each Agenda column in a result row, or null when the column is not in the
    /// select; ReaderToPoco reads only the fields that are set.
    /// </summary>
    public struct ColumnOrdinals
    {
      public int? Id;
      public int? ArchiveNode_Id;
      public int? Datum;
      public int? Aufgabe;
      public int? Bemerkung;
      public int? Systembemerkung;
      public int? Termin;
      public int? Status;
      public int? Fehlermeldung;
      public int? Referenz;
      public int? AngelegtVon_Id;
      public int? ErledigtVon_Id;
      public int? Art;
      public int? ZuEvidenz_Id;
      public int? ZuRueckstandSAP_Id;
      public int? ZuRueckstandWaWi_Id;
      public int? ZuRueckstandNachbestellen_Id;
      public int? ZuRetoure_Id;
      public int? ZuRueckruf_Id;
      public int? ZuFibuExport_Id;
      public int? ErledigtAm;
      public int? ZuKP_Id;
      public int? ZuAktionenSession_Id;

      /// <summary>
      /// Largest ordinal that is set, or -1 when none is set, because LINQ Max over int? skips
      /// nulls and returns null when every value is null. The default layout gives 22.
      /// </summary>
      public int MaxOrdinal
      {
        get
        {
          var max = AllOrdinals().Max();
          return max ?? -1;
        }
      }

      /// <summary>
      /// Smallest ordinal that is set, or -1 when none is set; the default layout gives 0.
      /// </summary>
      public int MinOrdinal
      {
        get
        {
          var min = AllOrdinals().Min();
          return min ?? -1;
        }
      }

      /// <summary>
      /// Lists all 23 fields. A new column must also be added here, or MaxOrdinal and MinOrdinal
      /// will not take it into account.
      /// </summary>
      private int?[] AllOrdinals()
      {
        return new int?[] { Id, ArchiveNode_Id, Datum, Aufgabe, Bemerkung, Systembemerkung, Termin, Status, Fehlermeldung, Referenz, AngelegtVon_Id, ErledigtVon_Id, Art, ZuEvidenz_Id, ZuRueckstandSAP_Id, ZuRueckstandWaWi_Id, ZuRueckstandNachbestellen_Id, ZuRetoure_Id, ZuRueckruf_Id, ZuFibuExport_Id, ErledigtAm, ZuKP_Id, ZuAktionenSession_Id };
      }
    }
  }
}
