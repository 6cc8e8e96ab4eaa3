using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
  /// <summary>
  /// DAO (Data Access Object) for JALRINIX.Common.Model.DAO.MsSQL.EvidenzMatchDao
  /// </summary>
  public sealed class EvidenzMatchDao: DaoBaseRange<JALRINIX.Common.Model.Poco.EvidenzMatchPoco, EvidenzMatchDao.ColumnOrdinals>, IEvidenzMatchDao
  {
    #region Constructor Summary

    /// <summary>
    /// The related DAOs are resolved lazily on first use, except the user DAO, which is needed at
    /// once. The constructor itself uses the lazy DAOs through GetJoinedOrdinals, so they are
    /// resolved before construction ends.
    /// </summary>
    public EvidenzMatchDao(Obleza.DB.IOleDbCommandFactorySingleDS oleDbCmdFactory, Lazy<IAlphascheinPositionDao> alphascheinPositionDao, Lazy<IAlphascheinDao> alphascheinDao, Lazy<IEvidenzDao> evidenzDao, Lazy<IRetoureDao> retoureDao, IUserDao userDao, Lazy<IGutschriftDao> gutschriftDao
        ) // Schließende Klammer
      {
      // Only the command factory is checked for null. The other dependencies are stored as given.
      _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
      _alphascheinDao = alphascheinDao;
      _alphascheinPositionDao = alphascheinPositionDao;
      _evidenzDao = evidenzDao;
      _retoureDao = retoureDao;
      _userDao = userDao;
      _gutschriftDao = gutschriftDao;
      // Interned because the alias and the SQL fragments built from it are the same text for every
      // instance.
      _tableQualifier = string.Intern("em");
	 // Join-SelectQuery vorbereiten
      _joinedSelectTables =  string.Intern( this.Table +" "+ this.TableQualifier + @"

    left join [AlphascheinPosition] mAp on " + this.TableQualifier + @".AlphascheinPosition_Id = mAp.Id
    left join [Alphaschein] mApA on mAp.Kopf_Id = mApA.Id
    left join [Gutschrift] mApAG on mApA.Gutschrift_Id = mApAG.Id

    left join [Evidenz] e on " + this.TableQualifier + @".Evidenz_Id = e.Id
    left join [User] angelegtVon on e.AngelegtVon_Id = angelegtVon.Id
    left join [User] erledigtVon on e.ErledigtVon_Id = erledigtVon.Id
    left join [AlphascheinPosition] zuAp on e.ZuPosition_Id = zuAp.Id
    left join [Alphaschein] zuApA on zuAp.Kopf_Id = zuApA.Id
    left join [Retoure] zuR on e.ZuRetoure_Id = zuR.Id
    left join [AlphascheinPosition] erleAp on e.ErledigtDurch_Id = erleAp.Id
    left join [Alphaschein] erleApA on erleAp.Kopf_Id = erleApA.Id
    ");
      // The order of the prefixed column groups must match both the field order of
      // JoinedTableOrdinals and the assignment order in GetJoinedOrdinals. Each prefix must be one
      // of the aliases declared in _joinedSelectTables. Reordering any one of these three lists
      // without the others makes the reader take values from the wrong columns.
      _joinedSelectColumns = string.Intern( _defaultSelectColumns.Replace("[", this.TableQualifier+".[") +",\r\n    "+ AlphascheinPositionDao.DefaultSelectColumns.Replace("[","mAp.[") +",\r\n    "+ AlphascheinDao.DefaultSelectColumns.Replace("[","mApA.[") +",\r\n    "+ GutschriftDao.DefaultSelectColumns.Replace("[","mApAG.[") +",\r\n    "+ EvidenzDao.DefaultSelectColumns.Replace("[","e.[") +",\r\n    "+ UserDao.DefaultSelectColumns.Replace("[","angelegtVon.[") +",\r\n    "+ UserDao.DefaultSelectColumns.Replace("[","erledigtVon.[") +",\r\n    "+ AlphascheinPositionDao.DefaultSelectColumns.Replace("[","zuAp.[") +",\r\n    "+ AlphascheinDao.DefaultSelectColumns.Replace("[","zuApA.[") +",\r\n    "+ RetoureDao.DefaultSelectColumns.Replace("[","zuR.[") +",\r\n    "+ AlphascheinPositionDao.DefaultSelectColumns.Replace("[","erleAp.[") +",\r\n    "+ AlphascheinDao.DefaultSelectColumns.Replace("[","erleApA.[") +"\r\n    ");
      // Für die übliche Spaltenauswahl die Ordinalstellen ermitteln
      this.DefaultJoinedSelectOtherOrdinals = GetJoinedOrdinals(true, this.DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal).Value;
      //Vorbereiten der Reader-Funktion
      JoinedSelectReading = (System.Data.OleDb.OleDbDataReader reader, JALRINIX.Common.Model.Poco.EvidenzMatchPoco evidenzMatch, EvidenzMatchDao.JoinedTableOrdinals otherOrdinals) => {
        // Related Poco anlegen und bei Bedarf hinzufügen
        evidenzMatch.AlphascheinPosition = this.AlphascheinPositionDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.alphaPos );
        // [AlphaPos]
        if (evidenzMatch.AlphascheinPosition != null)
        {
          // Nested objects are read only when their parent was found, because a missing parent row
          // leaves all its left-joined columns null.
          evidenzMatch.AlphascheinPosition.Kopf = this.AlphascheinDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.alphaPosKopf );
          // [AlphaPosKopf]
          if (evidenzMatch.AlphascheinPosition.Kopf != null)
          {
            evidenzMatch.AlphascheinPosition.Kopf.Gutschrift = this.GutschriftDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.alphaPosKopfGutschrift ); // [AlphaPosKopfGutschrift]
          } // if (evidenzMatch.AlphascheinPosition.Kopf != null)
        } // if (evidenzMatch.AlphascheinPosition != null)
        // The local variable keeps the freshly read Evidenz so the following reads attach to that
        // same instance.
        var _evidenz = evidenzMatch.Evidenz = this.EvidenzDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenz );
        // [Evidenz]
        if (_evidenz != null)
        {
          _evidenz.AngelegtVon = this.UserDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzAngelegtVon );
          // [EvidenzAngelegtVon]
          _evidenz.ErledigtVon = this.UserDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzErledigtVon );
          // [EvidenzErledigtVon]
          _evidenz.ZuPosition = this.AlphascheinPositionDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzZuPosition );
          // [EvidenzZuPos]
          if (_evidenz.ZuPosition != null)
          {
            _evidenz.ZuPosition.Kopf = this.AlphascheinDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzZuPositionKopf ); // [EvidenzZuPosKopf]
          } // if (_evidenz.ZuPosition != null)
          _evidenz.ZuRetoure = this.RetoureDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzZuRetoure );
          // [EvidenzZuR]
          _evidenz.ErledigtDurch = this.AlphascheinPositionDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzErledigtDurchPos );
          // [EvidenzErledigtDurchPos]
          if (_evidenz.ErledigtDurch != null)
          {
            _evidenz.ErledigtDurch.Kopf = this.AlphascheinDao.ReaderToPocoCheckNull( reader, false, otherOrdinals.evidenzErledigtDurchPosKopf ); // [EvidenzErledigtDurchPosKopf]
          } // if (_evidenz.ErledigtDurch != null)
        } // if (_evidenz != null)
       
      }; // JoinedSelectReading 
    }
    #endregion Constructor Summary
    #region Spezielle Existierende Statics  
    #region Table Summary
    const string _table = "[EvidenzMatch]";
    /// <summary>Simple table name of this DAO</summary>
    public override string Table { get { return _table; } }

    readonly string _tableQualifier;
    /// <summary>Qualifier to use for the table. Usually this .Table+".", but can be redefined</summary>
    public override string TableQualifier { get { return _tableQualifier; } }

    readonly string _joinedSelectTables;
    /// <summary>Tableselect for a selectall-select.
    /// An optional whereClause is assumed, so do not add a trailing "WHERE" 
    /// Eg. "[EvidenzMatch] T1 LEFT Join [EvidenzMatch] ..." </summary>
    public override string JoinedSelectTables { get { return _joinedSelectTables; } }
    #endregion Table Summary
    #region Columns properties

    const string _defaultSelectColumns = "[Id], [Status], [Evidenz_Id], [AlphascheinPosition_Id], [EvidenzRetoure_Id], [Art]";
    /// <summary>Standard-Spaltenauswahl (wird meist zum Testen benutzt, weil sie unabhängig von Ordinals ist)</summary>
    public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

    readonly string _joinedSelectColumns;
    /// <summary>Erweiterte Spaltenauswahl für die Abfrage von abhängigen Tabellen. Enthält alle Spalten aus DefaultSelectColumns (soweit qualifiziert)
    /// und Spalten der jeweils abhängigen Tabellen soweit sie für den Konstruktor aller abhängigen POCO-Objekte benötigt werden.</summary>
    public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

    internal static System.Data.OleDb.OleDbParameter AddId(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      // Without an explicit name, the column name in brackets is used as the parameter name.
      return dbParams.Add(paramName ?? "[Id]", System.Data.OleDb.OleDbType.Integer);
    } // AddId()

    
    internal static System.Data.OleDb.OleDbParameter AddStatus(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Status]", System.Data.OleDb.OleDbType.Integer);
    } // AddStatus()

    internal static System.Data.OleDb.OleDbParameter AddEvidenz_Id(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer);
    } // AddEvidenz_Id()
    
    internal static System.Data.OleDb.OleDbParameter AddAlphascheinPosition_Id(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer);
    } // AddAlphascheinPosition_Id()
    
    internal static System.Data.OleDb.OleDbParameter AddEvidenzRetoure_Id(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer);
    } // AddEvidenzRetoure_Id()
    
    internal static System.Data.OleDb.OleDbParameter AddArt(System.Data.OleDb.OleDbParameterCollection dbParams, string paramName = null)
    {
      return dbParams.Add(paramName ?? "[Art]", System.Data.OleDb.OleDbType.Integer);
    } // AddArt()
    #endregion Columns properties
    #region Ordinal properties
    /// <summary>Aktuelle Spaltenauswahl als Ordinalstellen</summary>
    public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

    /// <summary>Höchste Ordinalstelle in der aktuellen Spaltenauswahl</summary>
    public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }  }

    /// <summary>
    /// These ordinals match the column order in _defaultSelectColumns, from 0 to 5.
    /// </summary>
    readonly protected ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
      {
        Id = 0,
        Status = 1,
        Evidenz_Id = 2,
        AlphascheinPosition_Id = 3,
        EvidenzRetoure_Id = 4,
        Art = 5,
      }; // _defaultSelectColumnsOrdinals 
    
    /// <summary> Höchste ordinal position des letzter Eintrags in der DefaultJoinedSelect</summary>
    readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>Höchste Ordinalstelle in der aktuellen erweiterten Spaltenauswahl</summary>
    public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
    /// <summary>FKey-DAOs Ordinals </summary>
    private readonly JoinedTableOrdinals DefaultJoinedSelectOtherOrdinals;
	
    #endregion Ordinal properties
    protected readonly IOleDbCommandFactorySingleDS _cmdFactory; //Inject

    private readonly Lazy<IAlphascheinPositionDao> _alphascheinPositionDao;
    private readonly Lazy<IAlphascheinDao> _alphascheinDao;
    private readonly Lazy<IEvidenzDao> _evidenzDao;
    private readonly Lazy<IRetoureDao> _retoureDao;
    private readonly IUserDao _userDao;
    private readonly Lazy<IGutschriftDao> _gutschriftDao;
    #region Joined Readers + Shifts
	
    // Lazy-Load als Type gecasted
    private AlphascheinDao AlphascheinDao
    {
      get
      {
        // The cast to the concrete class gives access to members such as ReaderToPocoCheckNull and
        // GetShiftedOrdinals. Any other implementation of the interface causes an
        // InvalidCastException here.
        return (AlphascheinDao)_alphascheinDao.Value;
      }
    }
    
    // Lazy-Load als Type gecasted
    private AlphascheinPositionDao AlphascheinPositionDao
    {
      get
      {
        return (AlphascheinPositionDao)_alphascheinPositionDao.Value;
      }
    }
    
    // Lazy-Load als Type gecasted
    private GutschriftDao GutschriftDao
    {
      get
      {
        return (GutschriftDao)_gutschriftDao.Value;
      }
    }
    
    // Lazy-Load als Type gecasted
    private EvidenzDao EvidenzDao
    {
      get
      {
        return (EvidenzDao)_evidenzDao.Value;
      }
    }
    
    // Lazy-Load als Type gecasted
    private RetoureDao RetoureDao
    {
      get
      {
        return (RetoureDao)_retoureDao.Value;
      }
    }
    
    private UserDao UserDao
    {
      get
      {
        // This is the same cast as above, but on the eagerly injected user DAO.
        return (UserDao)_userDao;
      }
    }

    /// <summary>
    /// Describes a way how to read Ordinals of this and all related tables
    /// </summary>
    public struct JoinedTableOrdinals
    {
      public AlphascheinPositionDao.ColumnOrdinals alphaPos;
      public AlphascheinDao.ColumnOrdinals alphaPosKopf;
      public GutschriftDao.ColumnOrdinals alphaPosKopfGutschrift;
      public EvidenzDao.ColumnOrdinals evidenz;
      public UserDao.ColumnOrdinals evidenzAngelegtVon;
      public UserDao.ColumnOrdinals evidenzErledigtVon;
      public AlphascheinPositionDao.ColumnOrdinals evidenzZuPosition;
      public AlphascheinDao.ColumnOrdinals evidenzZuPositionKopf;
      public RetoureDao.ColumnOrdinals evidenzZuRetoure;
      public AlphascheinPositionDao.ColumnOrdinals evidenzErledigtDurchPos;
      public AlphascheinDao.ColumnOrdinals evidenzErledigtDurchPosKopf;
    }
      
    /// <summary>Action for reading additional data from a joined DB read</summary>
    public System.Action<System.Data.OleDb.OleDbDataReader,JALRINIX.Common.Model.Poco.EvidenzMatchPoco, JoinedTableOrdinals> JoinedSelectReading { get; } 
    #endregion Joined Readers + Shifts
    #region Ordinals
    /// <summary>
    /// Template of a structure holding ordinal positions of each column in a DataReader or such
    /// 
    /// </summary>
    public struct ColumnOrdinals
    {
      /// <summary>max Ordinal of this ColumnOrdinal info</summary>
      public int MaxOrdinal
      {
        // Max over int? skips nulls. If all ordinals are null, it yields null, and the value
        // becomes -1.
        get { 
            return new int?[]
            {
          Id, Status, Evidenz_Id, AlphascheinPosition_Id, EvidenzRetoure_Id, Art
            }
            .Max() ?? -1;
        }  // get
      } // MaxOrdinal
      /// <summary>min Ordinal of this ColumnOrdinal info</summary>
      public int MinOrdinal
      {
        get { 
            return new int?[]
            {
          Id, Status, Evidenz_Id, AlphascheinPosition_Id, EvidenzRetoure_Id, Art
            }
            .Min() ?? -1;
        }  // get
      } // MinOrdinal
      /// <summary>Ordinal for each SimpleProperty + each FKey (Ordinal=Position within a SELECT * or SELECT cols , counting from 0)
			/// or null, if the respective column is not used.</summary>
      public int? Id;      public int? Status;      public int? Evidenz_Id;      public int? AlphascheinPosition_Id;      public int? EvidenzRetoure_Id;      public int? Art;
    } // struct ColumnOrdinals
    #endregion Ordinals
    #region Generated
    
    private JoinedTableOrdinals? GetJoinedOrdinals(bool includeRelations, EvidenzMatchDao.ColumnOrdinals ordinals, out int maxOrdinal)
    {
      if (!includeRelations)
      {
        maxOrdinal = ordinals.MaxOrdinal;
        return null;
      }
      // The joined columns start directly after this DAO's own last column.
      int currOrdinal = ordinals.MaxOrdinal+1;
      // The cached joined ordinals are reused only when the given ordinals end exactly where the
      // default columns end, and when the cache is already filled. While the constructor runs,
      // DefaultJoinedSelectOtherOrdinals is still a default struct, so alphaPos.Id is null and the
      // manual branch below computes the cache itself.
      if (
        ((EvidenzMatchDao.ColumnOrdinals?)this.DefaultSelectOrdinals)?.MaxOrdinal+1 == currOrdinal // Folgt DefaultSpalten direkt hintereinander
        && this.DefaultJoinedSelectOtherOrdinals.alphaPos.Id.HasValue // und wird von dieser mit belegt
        )
        { // Festbuchungen eignen sich..
        maxOrdinal = this.DefaultJoinedSelectMaxOrdinal;
        return this.DefaultJoinedSelectOtherOrdinals;
      } else { // manuell und mit festcodierten Spaltennummern
        // Each GetShiftedOrdinals call claims the next block of columns and advances currOrdinal.
        // The call order must therefore match the order of the column groups in
        // _joinedSelectColumns. For example, the default columns take 0 to 5, so alphaPos starts
        // at 6 and every later group follows on from where the previous one ended.
        var otherOrdinals = new EvidenzMatchDao.JoinedTableOrdinals
        {
          alphaPos = this.AlphascheinPositionDao.GetShiftedOrdinals( ref currOrdinal ),
          alphaPosKopf = this.AlphascheinDao.GetShiftedOrdinals( ref currOrdinal ),
          alphaPosKopfGutschrift = this.GutschriftDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenz = this.EvidenzDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzAngelegtVon = this.UserDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzErledigtVon = this.UserDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzZuPosition = this.AlphascheinPositionDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzZuPositionKopf = this.AlphascheinDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzZuRetoure = this.RetoureDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzErledigtDurchPos = this.AlphascheinPositionDao.GetShiftedOrdinals( ref currOrdinal ),
          evidenzErledigtDurchPosKopf = this.AlphascheinDao.GetShiftedOrdinals( ref currOrdinal ),
        };
        // currOrdinal already points past the last group, so the last ordinal actually used is one
        // less.
        maxOrdinal = currOrdinal - 1; //letzter vergebener Ordinal
        return otherOrdinals;
      }
    }
    #endregion Generated
    #region Read Operations
    /// <summary>
    /// "SELECT * FROM Table"-equivalent
    /// </summary>
    /// <param name="includeRelations">if true, related fields (aka foreign key columns) will be read, too,using a JOIN statement</param>
    /// <returns></returns>
    protected override ICollection<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> DoReadAll(Boolean includeRelations)
    {
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Select " + base.SelectColumns(includeRelations) + @" From " + base.SelectTables(includeRelations) ))
      {
        return base.ReadAllFromCmd(cmd, includeRelations);
      }
    }

    /// <summary>
    /// "SELECT * FROM Table WHERE"-equivalent
    /// </summary>
    /// <param name="poco">primary key object (all key fields need to be set)</param>
    /// <param name="includeRelations">if true, related fields (aka foreign key columns) will be read, too, using a JOIN statement</param>
    /// <returns>true, if the row exists and has been read, false otherwise</returns>
    public override JALRINIX.Common.Model.Poco.EvidenzMatchPoco FindOneByKey(JALRINIX.Common.Model.Poco.EvidenzMatchPoco poco, bool includeRelations = true)
    {

      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + base.SelectColumns(includeRelations) + @" From " + base.SelectTables(includeRelations) + @"
 Where "+ TableQualifier + @".[Id]=?" ))
      {
        cmd.Parameters.Add("[Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.Id;
        // SingleOrDefault returns null when no row matches and throws if more than one row matches
        // the Id.
        return System.Linq.Enumerable.SingleOrDefault( this.ReadAllFromCmd(cmd, includeRelations) );
      }
    }
    #endregion Read Operations
    #region Find Operations
    const int _findByKeyBatchSize = 500;

    protected override ICollection<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> DoFindByKey(IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> primaryKeys, bool includeRelations)
    {
      var result = new List<JALRINIX.Common.Model.Poco.EvidenzMatchPoco>();
      // Batching splits the keys into groups of 500, but every key is still read with its own
      // query. A key with no row adds a null entry, so the result has one entry per given key, in
      // input order.
      foreach (IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> batch in QUAVABEX.Collections.EnumerableTools.Batch(primaryKeys, _findByKeyBatchSize))
      {
        foreach (var poco in batch)
          result.Add(FindOneByKey(poco, includeRelations));
      } // foreach (batch)

      return result;
    }

    /// <summary>
    /// ordnet alle EvidenzMatchPoco Objekte zur fremden Relation <see cref="JALRINIX.Common.Model.Poco.EvidenzPoco"/>
    /// und gibt diese Liste zurück.
    /// 
    /// </summary>
    /// <param name="foreignKey"><see cref="JALRINIX.Common.Model.Poco.EvidenzPoco"/> in der DB, 
    /// zu welcher alle EvidenzMatchPoco Objekte zugeordnet werden</param>
    /// <param name="includeRelations">auch die fremden Relationen einbinden</param>
    public ICollection<JALRINIX.Common.Model.Poco.EvidenzMatchPoco>  FindByFKeyEvidenz(JALRINIX.Common.Model.Poco.EvidenzPoco foreignKey, bool includeRelations)
    {
      // The foreign key is wrapped in a temporary poco. A null foreignKey or a null Id is bound as
      // DBNull, and under standard SQL null comparison "= NULL" matches no rows.
      var temp = new JALRINIX.Common.Model.Poco.EvidenzMatchPoco{ Evidenz = foreignKey };
      using (Obleza.DB.IDbCommand cmd =  _cmdFactory.CreateOleDbCommand("Select " + base.SelectColumns(includeRelations) + @" From " + base.SelectTables(includeRelations) + @"
 Where "+ TableQualifier + @".[Evidenz_Id]=?" ))
      {
        cmd.Parameters.Add("[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer).Value = temp.Evidenz?.Id ?? (object)DBNull.Value;
        return this.ReadAllFromCmd(cmd, includeRelations);
      }
    }
  	
    /// <summary>
    /// ordnet alle EvidenzMatchPoco Objekte zur fremden Relation <see cref="JALRINIX.Common.Model.Poco.AlphascheinPositionPoco"/>
    /// und gibt diese Liste zurück.
    /// 
    /// </summary>
    /// <param name="foreignKey"><see cref="JALRINIX.Common.Model.Poco.AlphascheinPositionPoco"/> in der DB, 
    /// zu welcher alle EvidenzMatchPoco Objekte zugeordnet werden</param>
    /// <param name="includeRelations">auch die fremden Relationen einbinden</param>
    public ICollection<JALRINIX.Common.Model.Poco.EvidenzMatchPoco>  FindByFKeyAlphascheinPosition(JALRINIX.Common.Model.Poco.AlphascheinPositionPoco foreignKey, bool includeRelations)
    {
      // A null foreignKey is bound as DBNull, and the query then returns no rows.
      var temp = new JALRINIX.Common.Model.Poco.EvidenzMatchPoco{ AlphascheinPosition = foreignKey };
      using (Obleza.DB.IDbCommand cmd =  _cmdFactory.CreateOleDbCommand("Select " + base.SelectColumns(includeRelations) + @" From " + base.SelectTables(includeRelations) + @"
 Where "+ TableQualifier + @".[AlphascheinPosition_Id]=?" ))
      {
        cmd.Parameters.Add("[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer).Value = temp.AlphascheinPosition?.Id ?? (object)DBNull.Value;
        return this.ReadAllFromCmd(cmd, includeRelations);
      }
    }
  	
    /// <summary>
    /// ordnet alle EvidenzMatchPoco Objekte zur fremden Relation <see cref="JALRINIX.Common.Model.Poco.EvidenzPoco"/>
    /// und gibt diese Liste zurück.
    /// 
    /// </summary>
    /// <param name="foreignKey"><see cref="JALRINIX.Common.Model.Poco.EvidenzPoco"/> in der DB, 
    /// zu welcher alle EvidenzMatchPoco Objekte zugeordnet werden</param>
    /// <param name="includeRelations">auch die fremden Relationen einbinden</param>
    public ICollection<JALRINIX.Common.Model.Poco.EvidenzMatchPoco>  FindByFKeyEvidenzRetoure(JALRINIX.Common.Model.Poco.EvidenzPoco foreignKey, bool includeRelations)
    {
      // Note that EvidenzRetoure is typed as EvidenzPoco, not as a Retoure. A null foreignKey is
      // bound as DBNull.
      var temp = new JALRINIX.Common.Model.Poco.EvidenzMatchPoco{ EvidenzRetoure = foreignKey };
      using (Obleza.DB.IDbCommand cmd =  _cmdFactory.CreateOleDbCommand("Select " + base.SelectColumns(includeRelations) + @" From " + base.SelectTables(includeRelations) + @"
 Where "+ TableQualifier + @".[EvidenzRetoure_Id]=?" ))
      {
        cmd.Parameters.Add("[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer).Value = temp.EvidenzRetoure?.Id ?? (object)DBNull.Value;
        return this.ReadAllFromCmd(cmd, includeRelations);
      }
    }
      
    
    #endregion Find Operations
  #region Advanced Methods

    /// <summary>
    /// Erlaubt Ordinalstellen, die mit 0 starten (abweichend von ReadAllFromCmd)
    /// </summary>
    protected override List<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, JALRINIX.Common.Model.Poco.EvidenzMatchPoco, int> readCustomColumns = null)
    {
      var result = new List<JALRINIX.Common.Model.Poco.EvidenzMatchPoco>();
      using (System.Data.OleDb.OleDbDataReader rdr = cmd.ExecuteReader())
      {
        // maxOrdinal is the last column used by this DAO, including the joined columns when
        // includeRelations is true. readCustomColumns gets this value so it can read any extra
        // columns after it.
        JoinedTableOrdinals? otherOrdinals = null; int maxOrdinal;
        otherOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out maxOrdinal);
        while (rdr.Read())
        {
          JALRINIX.Common.Model.Poco.EvidenzMatchPoco theNewPoco = ReaderToPoco(rdr, includeRelations, ordinals);
          if (theNewPoco != null)
          {
            // JoinedSelectReading runs only when GetJoinedOrdinals produced joined ordinals, which
            // happens only for includeRelations.
            if (includeRelations && otherOrdinals != null)
            {
              JoinedSelectReading(rdr, theNewPoco, (JoinedTableOrdinals)otherOrdinals);
            }
            if (readCustomColumns != null)
              readCustomColumns(rdr, theNewPoco, maxOrdinal);
            result.Add(theNewPoco);
          } // if (theNewPoco != null)
        } // while
      } // using reader
      return ReadAllFromCmdPostProcessRelations(result, includeRelations);
    }
    #endregion Advanced Methods
    #region Reader Operations
    /// <summary>
    /// Erlaubt Ordinalstellen, die mit 0 starten (abweichend von ReaderToPoco)
    /// </summary>
    protected override JALRINIX.Common.Model.Poco.EvidenzMatchPoco ReaderToPoco(System.Data.OleDb.OleDbDataReader reader, ColumnOrdinals ordinals)
    {
      // Key-only placeholders are created first so that the foreign key Ids below have an object
      // to land in. Each placeholder is replaced by null when its column is DBNull. If a column is
      // not part of the selected ordinals, its placeholder stays with only IsKeyOnly set.
      var result = new JALRINIX.Common.Model.Poco.EvidenzMatchPoco(); // Own PK
              // Prepare Related Pocos (Avoid null-Children)
        result.Evidenz = new JALRINIX.Common.Model.Poco.EvidenzPoco {IsKeyOnly=true}; // [Evidenz_Id];
        result.AlphascheinPosition = new JALRINIX.Common.Model.Poco.AlphascheinPositionPoco {IsKeyOnly=true}; // [AlphascheinPosition_Id];
        result.EvidenzRetoure = new JALRINIX.Common.Model.Poco.EvidenzPoco {IsKeyOnly=true}; // [EvidenzRetoure_Id];
      // A null ordinal means the column is not in the current select, so the property keeps its
      // default.
      if (ordinals.Id != null)
        result.Id = reader.GetFieldValue<int>((int)ordinals.Id);
      if (ordinals.Status != null)
        result.Status =  (EvidenzMatchStatus)reader.GetFieldValue<int>((int)ordinals.Status); //JALRINIX.Common.Model.EvidenzMatchStatus
      if (ordinals.Evidenz_Id != null && result.Evidenz != null)
      {
        var val = reader.GetValue((int)ordinals.Evidenz_Id);
        if (val != null && val != DBNull.Value)
          result.Evidenz.Id = (int)val;
        else
          result.Evidenz = null; // Kein Evidenz_Id? -> kein Evidenz assoziiert.
      } // if (Evidenz_Id non dbnull as Evidenz)
      if (ordinals.AlphascheinPosition_Id != null && result.AlphascheinPosition != null)
      {
        var val = reader.GetValue((int)ordinals.AlphascheinPosition_Id);
        if (val != null && val != DBNull.Value)
          result.AlphascheinPosition.Id = (int)val;
        else
          result.AlphascheinPosition = null; // Kein AlphascheinPosition_Id? -> keine AlphascheinPosition assoziiert.
      } // if (AlphascheinPosition_Id non dbnull as AlphascheinPosition)
      if (ordinals.EvidenzRetoure_Id != null && result.EvidenzRetoure != null)
      {
        var val = reader.GetValue((int)ordinals.EvidenzRetoure_Id);
        if (val != null && val != DBNull.Value)
          result.EvidenzRetoure.Id = (int)val;
        else
          result.EvidenzRetoure = null; // Kein EvidenzRetoure_Id? -> kein Evidenz assoziiert.
      } // if (EvidenzRetoure_Id non dbnull as EvidenzRetoure)
      if (ordinals.Art != null)
        result.Art =  (EvidenzMatchArt)reader.GetFieldValue<int>((int)ordinals.Art); //JALRINIX.Common.Model.EvidenzMatchArt
      return result;
    }
    #endregion Reader Operations
    #region Update Operations
    /// <summary>
    /// Generates an insert into the DB for this poco. The Poco PrimaryKeys will be read back from the AutoIncrement columns
    /// </summary>
    public void Insert(JALRINIX.Common.Model.Poco.EvidenzMatchPoco poco)
    {
      // OUTPUT INSERTED.[Id] returns the generated Id in the same statement, so the insert is read
      // through a reader and not with ExecuteNonQuery.
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [EvidenzMatch]([Status], [Evidenz_Id], [AlphascheinPosition_Id], [EvidenzRetoure_Id], [Art]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
      {
        // OLE DB binds "?" placeholders by position, and the names are only labels. The parameters
        // must be added in the same order as the column list.
        cmd.Parameters.Add("[Status]", System.Data.OleDb.OleDbType.Integer).Value = (int)poco.Status; // JALRINIX.Common.Model.EvidenzMatchStatus
        cmd.Parameters.Add("[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.Evidenz?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.AlphascheinPosition?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.EvidenzRetoure?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[Art]", System.Data.OleDb.OleDbType.Integer).Value = (int)poco.Art; // JALRINIX.Common.Model.EvidenzMatchArt
        cmd.CommandType = CommandType.Text;
        // The command is prepared once, even though it is executed only once here.
        cmd.Prepare();
        using (var rdr = cmd.ExecuteReader())
        {
          rdr.Read();
          // The poco gets the database Id here and is changed in place.
          poco.Id = rdr.GetInt32(0); //[Id]
        } // using reader
      } // using cmd
    }

    /// <summary>
    /// Generates an insert into the DB for a batch of pocos.
    /// The primary keys of the pocos will be read back from the DB. 
    /// </summary>
    /// <param name="pocos">all pocos to insert</param>
    /// <returns>number of pocos actually inserted</returns>
    public int Insert(IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> pocos)
    {
      int result = 0;
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [EvidenzMatch]([Status], [Evidenz_Id], [AlphascheinPosition_Id], [EvidenzRetoure_Id], [Art]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
      {
        // Parameters are created once in placeholder order, and only their values change per poco.
        // The prepared statement is reused for every row.
        cmd.Parameters.Add("[Status]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[Art]", System.Data.OleDb.OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        // Je Poco einfügen
        foreach (var poco in pocos)
        {
          cmd.Parameters["[Status]"].Value = (int)poco.Status; // JALRINIX.Common.Model.EvidenzMatchStatus
          cmd.Parameters["[Evidenz_Id]"].Value = poco.Evidenz?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[AlphascheinPosition_Id]"].Value = poco.AlphascheinPosition?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[EvidenzRetoure_Id]"].Value = poco.EvidenzRetoure?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[Art]"].Value = (int)poco.Art; // JALRINIX.Common.Model.EvidenzMatchArt
          // Each reader is disposed before the next execution, so the same command can run again
          // for the next poco.
          using (var rdr = cmd.ExecuteReader())
          {
            rdr.Read();
            poco.Id = rdr.GetInt32(0); //[Id]
          } // using reader
          // The count grows once per poco whose insert finished. An exception stops the loop, and
          // earlier rows stay inserted and keep their Ids.
          ++result;
        } // foreach
      } // using cmd
      return result;
    } // Insert()

    /// <summary>
    /// Generates an Update operation for this POCO
    /// </summary>
    /// <returns>true if this poco has existed in the DB and has been successfully updated, false otherwise</returns>
    public bool Update(JALRINIX.Common.Model.Poco.EvidenzMatchPoco poco)
    {
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [EvidenzMatch] Set [Status]=?, [Evidenz_Id]=?, [AlphascheinPosition_Id]=?, [EvidenzRetoure_Id]=?, [Art]=?
  Where [Id]=?" ))
      {
        cmd.Parameters.Add("[Status]", System.Data.OleDb.OleDbType.Integer).Value = (int)poco.Status; // JALRINIX.Common.Model.EvidenzMatchStatus
        cmd.Parameters.Add("[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.Evidenz?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.AlphascheinPosition?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.EvidenzRetoure?.Id ?? (object)DBNull.Value;
        cmd.Parameters.Add("[Art]", System.Data.OleDb.OleDbType.Integer).Value = (int)poco.Art; // JALRINIX.Common.Model.EvidenzMatchArt
        // Id is added last because its placeholder comes after all Set placeholders.
        cmd.Parameters.Add("[Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        // The method returns false when no row had this Id, for example a poco that was never
        // inserted.
        return cmd.ExecuteNonQuery() > 0;
      }
    }

    /// <summary>
    /// Generates an update into the DB for a batch of pocos.
    /// </summary>
    /// <param name="pocos">pocos to update</param>
    /// <returns>number of pocos actually updated (excludes not yet persisted pocos)</returns>
    public int Update(IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> pocos)
    {
      int result = 0;
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [EvidenzMatch] Set [Status]=?, [Evidenz_Id]=?, [AlphascheinPosition_Id]=?, [EvidenzRetoure_Id]=?, [Art]=?
  Where [Id]=?" ))
      {
        cmd.Parameters.Add("[Status]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[Evidenz_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[AlphascheinPosition_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[EvidenzRetoure_Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[Art]", System.Data.OleDb.OleDbType.Integer);
        cmd.Parameters.Add("[Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        // Je Poco Update durchführen
        foreach (var poco in pocos)
        {
          cmd.Parameters["[Status]"].Value = (int)poco.Status; // JALRINIX.Common.Model.EvidenzMatchStatus
          cmd.Parameters["[Evidenz_Id]"].Value = poco.Evidenz?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[AlphascheinPosition_Id]"].Value = poco.AlphascheinPosition?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[EvidenzRetoure_Id]"].Value = poco.EvidenzRetoure?.Id ?? (object)DBNull.Value;
          cmd.Parameters["[Art]"].Value = (int)poco.Art; // JALRINIX.Common.Model.EvidenzMatchArt
          cmd.Parameters["[Id]"].Value = poco.Id;
          // Pocos whose Id matches no row are skipped in the count and do not raise an error.
          if (cmd.ExecuteNonQuery() > 0)
            ++result;
        } // foreach
      } // using cmd
      return result;
    } // Update()

    /// <summary>
    /// Generates an delete in the DB for this poco
    /// </summary>
    public void Delete(JALRINIX.Common.Model.Poco.EvidenzMatchPoco poco)
    {
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [EvidenzMatch]
  Where [Id]=?" ))
      {
        cmd.Parameters.Add("[Id]", System.Data.OleDb.OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        // The affected row count is ignored, so deleting a missing Id passes silently.
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Deletes all the given pocos from the database 
    /// </summary>
    /// <param name="pocos">all the rows to delete</param>
    /// <returns>number of rows actually deleted</returns>
    public int Delete(IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> pocos)
    {
      int result = 0;
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [EvidenzMatch]
  Where [Id]=?" ))
      {
        cmd.Parameters.Add("[Id]", System.Data.OleDb.OleDbType.Integer);
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        // Je Poco Delete durchführen
        foreach (var poco in pocos)
        {
          cmd.Parameters["[Id]"].Value = poco.Id;
          // Only rows that actually existed are counted.
          if (cmd.ExecuteNonQuery() > 0)
            ++result;
        }
      }
      return result;
    }

    /// <summary>
    /// Generates an delete command that deletes all rows of the <see cref="JALRINIX.Common.Model.Poco.EvidenzMatchPoco"/> type in the database. 
    /// </summary>
    public void DeleteAll()
    {
      // This statement has no Where clause and removes every row of the table.
      using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [EvidenzMatch]"))
      {
        cmd.CommandType = CommandType.Text;
        cmd.Prepare();
        cmd.ExecuteNonQuery();
      }
    }
    #endregion Update Operations
    /// <summary>
    /// Hook that allows derived classes to do post processing after relational fields in the result Pocos have been read
    /// </summary>
    /// <param name="result"></param>
    /// <param name="includeRelations"></param>
    /// <returns>An enum of EvidenzMatchPoco with relation fields read back from DB</returns>
    private List<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> ReadAllFromCmdPostProcessRelations(List<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> result, bool includeRelations)
    {
      return result;
    }

    /// <summary>
    /// Liefert zu einem AlphascheinPosition alle passenden Matches, angereichert mit sämtlichen wichtigen Verknüpfungen.
    /// </summary>
    /// <param name="alphascheinPosition">AlphascheinPosition zu der die Matches geliefert werden sollen</param>
    /// <returns></returns>
    public IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> FindMatchesEager(JALRINIX.Common.Model.Poco.AlphascheinPositionPoco alphascheinPosition)
    {
      // Rows are sorted by Art first. Within MengenMatch, rows go by Evidenz Id in descending
      // order, and a missing Evidenz counts as 0. All other kinds go by the negated own Id, so
      // descending order yields ascending Ids. For example, Ids 3 and 7 become -3 and -7, which
      // gives 3 first and then 7.
      return FindMatchesEager_Internal($"em.AlphascheinPosition_Id = {alphascheinPosition.Id}")
        .OrderBy(m => m.Art) // Erst Menge, dann Rest
        .ThenByDescending(m => m.Art == EvidenzMatchArt.Automatisch ? m.Evidenz?.Id ?? 0 : m.Id * -1);
    }

    public IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> FindMatchesEager(JALRINIX.Common.Model.Poco.EvidenzPoco evidenzPoco)
    {
      // Only Retoure filters on EvidenzRetoure_Id. Nachlieferung, Gutschrift and Lastschrift
      // filter on Evidenz_Id, and any other Art falls through to the NotSupportedException below.
      switch (evidenzPoco.Art)
      {
        case EvidenzArt.Retoure:
          return FindMatchesEager_Internal($"em.EvidenzRetoure_Id = {evidenzPoco.Id}")
            .OrderBy(m => m.Art)
            .ThenByDescending(m => m.Art == EvidenzMatchArt.Automatisch ? m.Evidenz.Id : m.Id * -1);
        case EvidenzArt.Nachlieferung:
        case EvidenzArt.Gutschrift:
        case EvidenzArt.Lastschrift:
          return FindMatchesEager_Internal($"em.Evidenz_Id = {evidenzPoco.Id}")
            .OrderBy(m => m.Art)
            .ThenByDescending(m => m.Art == EvidenzMatchArt.Automatisch ? m.Evidenz.Id : m.Id * -1);
      }
      throw new NotSupportedException();
    }

    private IEnumerable<JALRINIX.Common.Model.Poco.EvidenzMatchPoco> FindMatchesEager_Internal(string where)
    {
      // Each property name of the anonymous object corresponds to the table alias of the same name
      // in the SQL below. The column list for each alias is placed at #columns#, in declaration
      // order.
      return DaoHelper.CachedSelect(_cmdFactory,
        new
        {
          em = DaoHelper.Columns(this),
          a = DaoHelper.Columns(AlphascheinDao),
          ap = DaoHelper.Columns(AlphascheinPositionDao),
          g = DaoHelper.Columns(GutschriftDao),
          e = DaoHelper.Columns(EvidenzDao),
          r = DaoHelper.Columns(RetoureDao),
          ua = DaoHelper.Columns(UserDao),
          ue = DaoHelper.Columns(UserDao),
          ape = DaoHelper.Columns(AlphascheinPositionDao),
          ae = DaoHelper.Columns(AlphascheinDao),
          er = DaoHelper.Columns(EvidenzDao),
          apr = DaoHelper.Columns(AlphascheinPositionDao),
          ar = DaoHelper.Columns(AlphascheinDao),
          uar = DaoHelper.Columns(UserDao),
          uer = DaoHelper.Columns(UserDao),
        },
        @"SELECT #columns#, (SELECT SUM(am.Menge) FROM [AlphascheinMatch] am WHERE am.AlphascheinPosition_Id = ap.Id AND am.WareneingangPosition_Id IS NOT NULL) AS MatchMenge
            FROM [EvidenzMatch] em 
              LEFT JOIN [AlphascheinPosition] ap ON ap.Id = em.AlphascheinPosition_Id
              LEFT JOIN [Alphaschein] a ON a.Id = ap.Kopf_Id
              LEFT JOIN [Gutschrift] g ON g.Id = a.Gutschrift_Id
              LEFT JOIN [Evidenz] e ON e.Id = em.Evidenz_Id
              LEFT JOIN [Retoure] r ON r.Id = e.ZuRetoure_Id
              LEFT JOIN [User] ua ON ua.Id = e.AngelegtVon_Id
              LEFT JOIN [User] ue ON ue.Id = e.ErledigtVon_Id
              LEFT JOIN [AlphascheinPosition] ape ON ape.Id = e.ZuPosition_Id
              LEFT JOIN [Alphaschein] ae ON ae.Id = ape.Kopf_Id
              LEFT JOIN [Evidenz] er ON er.Id = em.EvidenzRetoure_Id
              LEFT JOIN [AlphascheinPosition] apr ON apr.Id = er.ZuPosition_Id
              LEFT JOIN [Alphaschein] ar ON ar.Id = apr.Kopf_Id
              LEFT JOIN [User] uar ON uar.Id = er.AngelegtVon_Id
              LEFT JOIN [User] uer ON uer.Id = er.ErledigtVon_Id
            WHERE " + where, (cols, reader, custOrdinal) =>
        {
          var match = cols.em.GetPoco(reader);
          match.Evidenz = cols.e.GetPoco(reader);
          if (match.Evidenz != null)
          {
            match.Evidenz.ZuRetoure = cols.r.GetPoco(reader);
            match.Evidenz.AngelegtVon = cols.ua.GetPoco(reader);
            match.Evidenz.ErledigtVon = cols.ue.GetPoco(reader);
            match.Evidenz.ZuPosition = cols.ape.GetPoco(reader);
            if (match.Evidenz.ZuPosition != null)
              match.Evidenz.ZuPosition.Kopf = cols.ae.GetPoco(reader);
          }

          var pos = cols.ap.GetPoco(reader);
          if (pos != null)
          {
            match.AlphascheinPosition = pos;
            // SUM yields NULL when no qualifying AlphascheinMatch row exists, and that case is
            // stored as 0.
            pos.Matches_Menge = reader.CheckForDBNull<decimal?>(custOrdinal) ?? 0;
            pos.Kopf = cols.a.GetPoco(reader);
            if (pos.Kopf != null)
              pos.Kopf.Gutschrift = cols.g.GetPoco(reader);
            // Difference positions get sort key -2 and an empty display number, so they sort ahead
            // of numbered positions. All other positions sort and display by their PosNr.
            if (pos.IstDifferenz)
            {
              pos.PosNrSort = -2;
              pos.PosNrAnzeige = "";
            }
            else
            {
              pos.PosNrSort = pos.PosNr;
              pos.PosNrAnzeige = $"{pos.PosNr}";
            }
          }
          else
          {
            // This branch is taken only when no AlphascheinPosition row was joined. The
            // EvidenzRetoure graph is then built from the er, apr, ar, uar and uer aliases.
            match.EvidenzRetoure = cols.er.GetPoco(reader);
            match.EvidenzRetoure.AngelegtVon = cols.uar.GetPoco(reader);
            match.EvidenzRetoure.ErledigtVon = cols.uer.GetPoco(reader);
            match.EvidenzRetoure.ZuPosition = cols.apr.GetPoco(reader);
            if (match.EvidenzRetoure.ZuPosition != null)
              match.EvidenzRetoure.ZuPosition.Kopf = cols.ar.GetPoco(reader);
          }
          return match;
        }).ToList();
    }
    #endregion Generated
  }// class EvidenzMatchDao
}
