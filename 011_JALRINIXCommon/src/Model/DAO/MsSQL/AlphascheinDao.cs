/*
 * Maps rows of the [Alphaschein] table to AlphascheinPoco objects through OleDb commands from an
 * injected factory. It covers reads by key and foreign key, single and batched inserts, updates
 * and deletes, and several filtered searches. Every read goes through ReadAllFromCmd, which turns
 * each result row into a poco via ReaderToPoco, using a ColumnOrdinals struct that says which
 * column sits at which index. The FindEager family runs one large joined query over positions,
 * matches, evidence, surcharges and the approving user. Each row is read into its own poco; rows
 * are then grouped per Alphaschein and per position, aggregated into match totals and savings, and
 * compacted. Related DAOs are resolved lazily through Unity property injection, and their column
 * layout is combined once into a cached FindEagerOrdinals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using ScanDAL;
using Unity;
using Unity.Interception.Utilities;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public sealed class AlphascheinDao : DaoBaseRange<AlphascheinPoco, AlphascheinDao.ColumnOrdinals>, IAlphascheinDao
    {
        /// <summary>
        /// Used only by the FindEager row callback, to report a non-manual Alphaschein that came
        /// back without any position row. The constructor rejects a null logger.
        /// </summary>
        private readonly ILogger _logger;

        #region internals

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private const string _table = "[Alphaschein]";
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Pos], [Menge], [Wert], [WertRechnung], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [ReceivedAlphMatchesWertAlreadyUsed], [ReceivedAlphHasMorePositions], [Tageslieferschein_Id], [Gutschrift_Id], [IstManuelleEvidenzPosition], [PosNrSAP], [IstDifferenz], [AlphascheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [Auftragsnummer], [LieferantenName], [RekoLieferant_Id], [LieferscheinIstRechnung], [HerausgeloestVon_Id], [HerausgeloestReduziertAusgangswert], [HerausloesenArt], [ExternalSystemRef]";
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Chunk size for the Batch call in DoFindByKey. Each key inside a chunk is still fetched
        /// with its own FindOneByKey query, so the number only controls how the enumeration is
        /// split, not how many rows one statement returns.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Source of every OleDbCommand this DAO runs; each method wraps its command in a using
        /// block, so it is disposed when the method returns. Unlike the logger, it is stored
        /// without a null check.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Cached column layout for the FindEager query. It starts as the default struct, whose
        /// LastDaoReaderOrdinal is 0, and FindEager(WhereClause) uses exactly that zero as the
        /// signal to build it. After that it is reused for every call on this instance.
        /// </summary>
        private FindEagerOrdinals _findEagerOrdinals;

        #region AlphascheinPositionDao
        /// <summary>
        /// Resolves the lazily injected position DAO and casts it to the concrete class, because
        /// FindEager needs its DefaultSelectColumns, GetOrdinals and ReaderToPoco members. An
        /// implementation of the interface that is not AlphascheinPositionDao makes this cast throw
        /// InvalidCastException.
        /// </summary>
        private AlphascheinPositionDao _alphascheinPositionDao => (AlphascheinPositionDao) AlphascheinPositionDaoLazy.Value;

        /// <summary>
        /// Gets or sets the lazy instance of <see cref="IAlphascheinPositionDao"/>.
        /// </summary>
        [Dependency]
        public Lazy<IAlphascheinPositionDao> AlphascheinPositionDaoLazy { get; set; }
        #endregion
        #region EvidenzDao
        /// <summary>
        /// Same lazy pattern for the evidence DAO: Lazy.Value resolves the instance on first
        /// access, and the cast to EvidenzDao gives FindEager its column list, ordinals and row
        /// reader.
        /// </summary>
        private EvidenzDao _evidenzDao => (EvidenzDao) EvidenzDaoLazy.Value;

        /// <summary>
        /// Gets or sets the lazy instance of <see cref="IEvidenzDao"/>.
        /// </summary>
        [Dependency]
        public Lazy<IEvidenzDao> EvidenzDaoLazy { get; set; }
        #endregion
        #region UserDao
        /// <summary>
        /// Concrete UserDao, used to read the approving user's columns out of the FindEager result
        /// set and to compute their ordinals. The Lazy wrapper defers resolving it until FindEager
        /// first needs it.
        /// </summary>
        private UserDao _userDao => (UserDao) UserDaoLazy.Value;

        /// <summary>
        /// Gets or sets the lazy instance of <see cref="IUserDao"/>.
        /// </summary>
        [Dependency]
        public Lazy<IUserDao> UserDaoLazy { get; set; }
        #endregion
        #region AlphascheinPositionZuschlagDao
        /// <summary>
        /// Concrete surcharge DAO for the apZu columns of the FindEager join, resolved on first use
        /// through the lazy property below.
        /// </summary>
        private AlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao => (AlphascheinPositionZuschlagDao) AlphascheinPositionZuschlagDaoLazy.Value;

        /// <summary>
        /// Gets or sets the lazy instance of <see cref="IAlphascheinPositionZuschlagDao"/>.
        /// </summary>
        [Dependency]
        public Lazy<IAlphascheinPositionZuschlagDao> AlphascheinPositionZuschlagDaoLazy { get; set; }
        #endregion

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override string Table => _table;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override string TableQualifier => _tableQualifier;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override string JoinedSelectTables => _joinedSelectTables;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override string DefaultSelectColumns => _defaultSelectColumns;
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override string JoinedSelectColumns => _joinedSelectColumns;

        /// <summary>
        /// Clone from [Id]
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Helper for WhereClause parameter callbacks: it adds an Integer parameter whose name
            // defaults to the bracketed column name, and the caller sets Value on the returned
            // parameter. FindEager(primaryKeys) calls it once per key without a name, so several
            // parameters share "[Id]". OleDb binds ? markers by position, so only the order of
            // addition matters.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [Typ]
        /// </summary>
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [Belegnummer]
        /// </summary>
        internal static OleDbParameter AddBelegnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The length 255 matches the VarWChar size Insert and Update use for [Belegnummer], so
            // a value bound through this helper is sized the same way as one written by those
            // methods.
            return dbParams.Add(paramName ?? "[Belegnummer]", OleDbType.VarWChar, 255);
        }
        /// <summary>
        /// Clone from [Belegdatum]
        /// </summary>
        internal static OleDbParameter AddBelegdatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Belegdatum]", OleDbType.Date);
        }
        /// <summary>
        /// Clone from [Vertriebsweg_Id]
        /// </summary>
        internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [Pos]
        /// </summary>
        internal static OleDbParameter AddPos(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Pos]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [Menge]
        /// </summary>
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Menge, Wert and WertRechnung are bound as Decimal with precision 15 and scale 2, the
            // same settings Insert and Update use. To set Precision and Scale, these helpers
            // construct the parameter object first and then add it.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        /// <summary>
        /// Clone from [Wert]
        /// </summary>
        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        /// <summary>
        /// Clone from [WertRechnung]
        /// </summary>
        internal static OleDbParameter AddWertRechnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertRechnung]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        /// <summary>
        /// Clone from [Auftragsart]
        /// </summary>
        internal static OleDbParameter AddAuftragsart(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Auftragsart]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [FreigegebenDurch_Id]
        /// </summary>
        internal static OleDbParameter AddFreigegebenDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [FreigegebenAm]
        /// </summary>
        internal static OleDbParameter AddFreigegebenAm(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenAm]", OleDbType.Date);
        }
        /// <summary>
        /// Clone from [FreigegebenNummer]
        /// </summary>
        internal static OleDbParameter AddFreigegebenNummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenNummer]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [FreigabeBemerkung]
        /// </summary>
        internal static OleDbParameter AddFreigabeBemerkung(OleDbParameterCollection dbParams, string paramName = null)
        {
            // FreigabeBemerkung is bound as VarWChar with size 1000, the largest string parameter
            // of this table. The helpers below use 60 for Auftragsnummer and 50 for
            // ExternalSystemRef.
            return dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
        }
        /// <summary>
        /// Clone from [ReceivedAlphMatchesWertAlreadyUsed]
        /// </summary>
        internal static OleDbParameter AddReceivedAlphMatchesWertAlreadyUsed(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Boolean flags like this one are bound with OleDbType.Boolean. ReaderToPoco reads
            // them back with GetFieldValue<Boolean>, which throws if the column holds NULL.
            return dbParams.Add(paramName ?? "[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [ReceivedAlphHasMorePositions]
        /// </summary>
        internal static OleDbParameter AddReceivedAlphHasMorePositions(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ReceivedAlphHasMorePositions]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [Tageslieferschein_Id]
        /// </summary>
        internal static OleDbParameter AddTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Tageslieferschein_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [Gutschrift_Id]
        /// </summary>
        internal static OleDbParameter AddGutschrift_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Gutschrift_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [IstManuelleEvidenzPosition]
        /// </summary>
        internal static OleDbParameter AddIstManuelleEvidenzPosition(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstManuelleEvidenzPosition]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [PosNrSAP]
        /// </summary>
        internal static OleDbParameter AddPosNrSAP(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PosNrSAP]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [IstDifferenz]
        /// </summary>
        internal static OleDbParameter AddIstDifferenz(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstDifferenz]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [AlphascheinFreigabeAufgehoben_Id]
        /// </summary>
        internal static OleDbParameter AddAlphascheinFreigabeAufgehoben_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [IstDifferenzBuchungsdaten]
        /// </summary>
        internal static OleDbParameter AddIstDifferenzBuchungsdaten(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [Auftragsnummer]
        /// </summary>
        internal static OleDbParameter AddAuftragsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Auftragsnummer]", OleDbType.VarWChar, 60);
        }
        /// <summary>
        /// Clone from [LieferantenName]
        /// </summary>
        internal static OleDbParameter AddLieferantenName(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[LieferantenName]", OleDbType.VarWChar, 255);
        }
        /// <summary>
        /// Clone from [RekoLieferant_Id]
        /// </summary>
        internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [LieferscheinIstRechnung]
        /// </summary>
        internal static OleDbParameter AddLieferscheinIstRechnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[LieferscheinIstRechnung]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [HerausgeloestVon_Id]
        /// </summary>
        internal static OleDbParameter AddHerausgeloestVon_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[HerausgeloestVon_Id]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [HerausgeloestReduziertAusgangswert]
        /// </summary>
        internal static OleDbParameter AddHerausgeloestReduziertAusgangswert(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[HerausgeloestReduziertAusgangswert]", OleDbType.Boolean);
        }
        /// <summary>
        /// Clone from [HerausloesenArt]
        /// </summary>
        internal static OleDbParameter AddHerausloesenArt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[HerausloesenArt]", OleDbType.Integer);
        }
        /// <summary>
        /// Clone from [ExternalSystemRef]
        /// </summary>
        internal static OleDbParameter AddExternalSystemRef(OleDbParameterCollection dbParams, string paramName = null)
        {
            // FindByExternalSystemRef uses this helper with the default name to bind its filter
            // value. It is sized 50, like the column in Insert and Update.
            return dbParams.Add(paramName ?? "[ExternalSystemRef]", OleDbType.VarWChar, 50);
        }
        #endregion internals
        #region range methods

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public sealed override AlphascheinDao.ColumnOrdinals DefaultSelectOrdinals
        {
            // Returns the fixed layout in which every [Alphaschein] column sits at the index of
            // its place in _defaultSelectColumns: Id at 0 through ExternalSystemRef at 30. Both
            // lists must keep the same order. Adding or moving a column in one without the other
            // shifts every later ordinal, and ReaderToPoco then reads the wrong column.
            get { return _defaultSelectColumnsOrdinals; }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public sealed override int DefaultSelectMaxOrdinal
        {
            // Computed from the ordinal struct on each access. With the default layout the highest
            // set ordinal is 30, one less than the 31 selected columns.
            get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal
        {
            // Set by the constructor through GetJoinedOrdinals, which copies the MaxOrdinal of the
            // ordinals it gets; with the default layout this is also 30.
            get { return _defaultJoinedSelectMaxOrdinal; }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public Action<OleDbDataReader, AlphascheinPoco, IntPtr> JoinedSelectReading { get; }
        #endregion range methods

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Typ = 1,
            Belegnummer = 2,
            Belegdatum = 3,
            Vertriebsweg_Id = 4,
            Pos = 5,
            Menge = 6,
            Wert = 7,
            WertRechnung = 8,
            Auftragsart = 9,
            FreigegebenDurch_Id = 10,
            FreigegebenAm = 11,
            FreigegebenNummer = 12,
            FreigabeBemerkung = 13,
            ReceivedAlphMatchesWertAlreadyUsed = 14,
            ReceivedAlphHasMorePositions = 15,
            Tageslieferschein_Id = 16,
            Gutschrift_Id = 17,
            IstManuelleEvidenzPosition = 18,
            PosNrSAP = 19,
            IstDifferenz = 20,
            AlphascheinFreigabeAufgehoben_Id = 21,
            IstDifferenzBuchungsdaten = 22,
            Auftragsnummer = 23,
            LieferantenName = 24,
            RekoLieferant_Id = 25,
            LieferscheinIstRechnung = 26,
            HerausgeloestVon_Id = 27,
            HerausgeloestReduziertAusgangswert = 28,
            HerausloesenArt = 29,
            ExternalSystemRef = 30
        };
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public AlphascheinDao(ILogger logger, IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // A null logger throws ArgumentNullException here, before any other field is set.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cmdFactory = oleDbCmdFactory;

            // The alias "a" is the one the hand-written filters in AddBaseCnfClauses, FindEager
            // and the other searches use. Clauses like "a.RekoLieferant_Id = ?" therefore fit the
            // JoinedSelectTables text built next.
            _tableQualifier = string.Intern("a");
            // Yields "[Alphaschein] a", the FROM part used when relations are included.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Prefixes every bracketed name with the alias, turning "[Id], [Typ], ..." into
            // "a.[Id], a.[Typ], ...". This works because each column in the list opens with
            // exactly one "[". string.Intern shares the resulting strings between instances.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + "." + "["));
            // Only the out parameter matters here: it sets _defaultJoinedSelectMaxOrdinal to the
            // MaxOrdinal of the default layout. The returned value is discarded.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            // No joined reader is set. ReadAllFromCmd stays out of the JoinedSelectReading branch
            // because GetJoinedOrdinals returns null.
            JoinedSelectReading = null;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            // The out value is the highest column ordinal of the given layout. ReadAllFromCmd
            // passes it to readCustomColumns as the last ordinal owned by this table; for the
            // default layout it is 30, so custom columns start at 31.
            maxOrdinal = ordinals.MaxOrdinal;

            // Returns null for every input, which keeps joined-relation reading in ReadAllFromCmd
            // switched off whatever includeRelations is.
            return null;
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected sealed override ICollection<AlphascheinPoco> DoReadAll(bool includeRelations)
        {
            // Reads the whole table. The column and table lists depend on includeRelations through
            // SelectColumns and SelectTables, and the rows go through ReadAllFromCmd like every
            // other query.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public sealed override AlphascheinPoco FindOneByKey(AlphascheinPoco poco, bool includeRelations = true)
        {
            // Looks up one row by primary key; only the Id of the passed poco is used, and its
            // other fields are ignored.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row has this Id. It would throw on several
                // rows, which the primary-key filter rules out.
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected override ICollection<AlphascheinPoco> DoFindByKey(IEnumerable<AlphascheinPoco> primaryKeys, bool includeRelations)
        {
            // The result keeps the order of primaryKeys, one entry per key. A key without a row
            // adds a null entry, because FindOneByKey returns null for it. A key given twice is
            // queried and returned twice.
            var result = new List<AlphascheinPoco>();
            // Batch splits the keys into groups of _findByKeyBatchSize (e.g. 1,200 keys into 500,
            // 500 and 200), but every key still runs its own query.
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
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            // This poco only carries the foreign key into the parameter binding below; it is never
            // returned or stored.
            var poco = new AlphascheinPoco
            {
                Vertriebsweg = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Vertriebsweg_Id]=?"))
            {
                // A null foreign-key object binds DBNull. In SQL "[Vertriebsweg_Id] = NULL" is
                // never true, so a null argument returns an empty collection rather than the rows
                // without a Vertriebsweg.
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                FreigegebenDurch = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[FreigegebenDurch_Id]=?"))
            {
                // Same binding rule as the other FindByFKey methods: a null user becomes DBNull,
                // and the equality test then matches no row.
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                Tageslieferschein = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Tageslieferschein_Id]=?"))
            {
                // A null Tageslieferschein finds nothing here; FindEager uses an explicit IS NULL
                // clause to select unlinked rows.
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                Gutschrift = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Gutschrift_Id]=?"))
            {
                // Rows whose Gutschrift_Id is NULL cannot be found this way, since the ? is
                // compared with "=".
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                AlphascheinFreigabeAufgehoben = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[AlphascheinFreigabeAufgehoben_Id]=?"))
            {
                // The foreign key points back into [Alphaschein] itself, so this returns the rows
                // whose AlphascheinFreigabeAufgehoben_Id equals the given Alphaschein's Id.
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinFreigabeAufgehoben?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                RekoLieferant = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[RekoLieferant_Id]=?"))
            {
                // RekoLieferant is typed as ArchiveNodePoco, so the key compared against
                // [RekoLieferant_Id] is an archive node Id.
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public ICollection<AlphascheinPoco> FindByFKeyHerausgeloestVon(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinPoco
            {
                HerausgeloestVon = foreignKey
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[HerausgeloestVon_Id]=?"))
            {
                // Returns every Alphaschein whose HerausgeloestVon_Id points at the given one.
                // Unlike FindHerausgeloestVon further down, it applies no supplier-node filter and
                // honours includeRelations.
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer).Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected sealed override List<AlphascheinPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AlphascheinPoco, int> readCustomColumns = null)
        {
            // Collects one poco per result row, in read order. When several rows belong to the
            // same Alphaschein, as in the FindEager join, each row still yields a separate poco;
            // grouping is left to the caller.
            var result = new List<AlphascheinPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // Computed once per command, not per row. The out value is the last ordinal
                // belonging to this table and tells readCustomColumns where its own columns begin.
                var joinOrdinal = GetJoinedOrdinals(includeRelations, ordinals, out var defaultJoinedSelectMaxOrdinal);
                while (reader.Read())
                {
                    // Turns the current row into a poco using the given ordinals. A null result
                    // skips the row, so it is neither passed to readCustomColumns nor added.
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && joinOrdinal != null)
                        {
                            // Guarded by joinOrdinal, which GetJoinedOrdinals returns as null.
                            // JoinedSelectReading, itself set to null in the constructor, is
                            // therefore not invoked.
                            JoinedSelectReading(reader, poco, joinOrdinal.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            // The hook runs after the poco's own columns are filled, so the
                            // callback can read and overwrite any field. FindEager uses it to read
                            // the joined position, evidence, surcharge and user columns.
                            readCustomColumns(reader, poco, defaultJoinedSelectMaxOrdinal);
                        }
                        result.Add(poco);
                    }
                }
            }
            // The post-processing step returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        protected sealed override AlphascheinPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Each foreign key first gets a key-only stub. The checks below either fill its Id or
            // replace it with null when the column is NULL. If the ordinals leave a foreign-key
            // column unset, its stub stays on the poco with default values only.
            var poco = new AlphascheinPoco();
            poco.Vertriebsweg = new VertriebswegPoco
            {
                IsKeyOnly = true
            };
            poco.FreigegebenDurch = new UserPoco
            {
                IsKeyOnly = true
            };
            poco.Tageslieferschein = new TageslieferscheinPoco
            {
                IsKeyOnly = true
            };
            poco.Gutschrift = new GutschriftPoco
            {
                IsKeyOnly = true
            };
            poco.AlphascheinFreigabeAufgehoben = new AlphascheinPoco
            {
                IsKeyOnly = true
            };
            poco.RekoLieferant = new ArchiveNodePoco
            {
                IsKeyOnly = true
            };
            poco.HerausgeloestVon = new AlphascheinPoco
            {
                IsKeyOnly = true
            };
            // Non-nullable columns are read with GetFieldValue and throw if the database returns
            // NULL: Id, Typ, Belegdatum, Wert and the Boolean flags. Nullable ones such as
            // Belegnummer, Menge or FreigegebenAm go through CheckForDBNull instead.
            if (ordinals.Id.HasValue)
            {
                poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            if (ordinals.Typ.HasValue)
            {
                // The stored integer is cast straight to the enum with no range check, so an
                // unknown number yields an enum value without a named member.
                poco.Typ = (AlphascheinTyp)reader.GetFieldValue<Int32>(ordinals.Typ.Value);
            }
            if (ordinals.Belegnummer.HasValue)
            {
                poco.Belegnummer = reader.CheckForDBNull<String>(ordinals.Belegnummer.Value);
            }
            if (ordinals.Belegdatum.HasValue)
            {
                poco.Belegdatum = reader.GetFieldValue<DateTime>(ordinals.Belegdatum.Value);
            }
            if (ordinals.Vertriebsweg_Id.HasValue && poco.Vertriebsweg != null)
            {
                // GetValue is used instead of GetFieldValue so that NULL can be detected. The cast
                // to Int32 then requires the provider to return the column as an int.
                var value = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.Vertriebsweg.Id = (Int32)value;
                }
                else
                {
                    // A NULL foreign key leaves the property null rather than a stub with Id 0.
                    // Insert and Update turn that null reference back into DBNull.
                    poco.Vertriebsweg = null;
                }
            }
            if (ordinals.Pos.HasValue)
            {
                poco.Pos = reader.GetFieldValue<Int32>(ordinals.Pos.Value);
            }
            if (ordinals.Menge.HasValue)
            {
                // Menge is the only decimal read as nullable; Wert and WertRechnung below are
                // mandatory.
                poco.Menge = reader.CheckForDBNull<Decimal?>(ordinals.Menge.Value);
            }
            if (ordinals.Wert.HasValue)
            {
                poco.Wert = reader.GetFieldValue<Decimal>(ordinals.Wert.Value);
            }
            if (ordinals.WertRechnung.HasValue)
            {
                poco.WertRechnung = reader.GetFieldValue<Decimal>(ordinals.WertRechnung.Value);
            }
            if (ordinals.Auftragsart.HasValue)
            {
                poco.Auftragsart = (AlphascheinAuftragsartEnum)reader.GetFieldValue<Int32>(ordinals.Auftragsart.Value);
            }
            // Same stub-or-null pattern as Vertriebsweg. FindEager later replaces a non-null stub
            // with the full user read from the joined columns.
            if (ordinals.FreigegebenDurch_Id.HasValue && poco.FreigegebenDurch != null)
            {
                var value = reader.GetValue(ordinals.FreigegebenDurch_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.FreigegebenDurch.Id = (Int32)value;
                }
                else
                {
                    poco.FreigegebenDurch = null;
                }
            }
            if (ordinals.FreigegebenAm.HasValue)
            {
                poco.FreigegebenAm = reader.CheckForDBNull<DateTime?>(ordinals.FreigegebenAm.Value);
            }
            if (ordinals.FreigegebenNummer.HasValue)
            {
                poco.FreigegebenNummer = reader.CheckForDBNull<Int32?>(ordinals.FreigegebenNummer.Value);
            }
            if (ordinals.FreigabeBemerkung.HasValue)
            {
                poco.FreigabeBemerkung = reader.CheckForDBNull<String>(ordinals.FreigabeBemerkung.Value);
            }
            if (ordinals.ReceivedAlphMatchesWertAlreadyUsed.HasValue)
            {
                poco.ReceivedAlphMatchesWertAlreadyUsed = reader.GetFieldValue<Boolean>(ordinals.ReceivedAlphMatchesWertAlreadyUsed.Value);
            }
            if (ordinals.ReceivedAlphHasMorePositions.HasValue)
            {
                poco.ReceivedAlphHasMorePositions = reader.GetFieldValue<Boolean>(ordinals.ReceivedAlphHasMorePositions.Value);
            }
            if (ordinals.Tageslieferschein_Id.HasValue && poco.Tageslieferschein != null)
            {
                var value = reader.GetValue(ordinals.Tageslieferschein_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.Tageslieferschein.Id = (Int32)value;
                }
                else
                {
                    poco.Tageslieferschein = null;
                }
            }
            if (ordinals.Gutschrift_Id.HasValue && poco.Gutschrift != null)
            {
                var value = reader.GetValue(ordinals.Gutschrift_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.Gutschrift.Id = (Int32)value;
                }
                else
                {
                    poco.Gutschrift = null;
                }
            }
            if (ordinals.IstManuelleEvidenzPosition.HasValue)
            {
                poco.IstManuelleEvidenzPosition = reader.GetFieldValue<Boolean>(ordinals.IstManuelleEvidenzPosition.Value);
            }
            if (ordinals.PosNrSAP.HasValue)
            {
                poco.PosNrSAP = reader.GetFieldValue<Int32>(ordinals.PosNrSAP.Value);
            }
            if (ordinals.IstDifferenz.HasValue)
            {
                poco.IstDifferenz = reader.GetFieldValue<Boolean>(ordinals.IstDifferenz.Value);
            }
            if (ordinals.AlphascheinFreigabeAufgehoben_Id.HasValue && poco.AlphascheinFreigabeAufgehoben != null)
            {
                var value = reader.GetValue(ordinals.AlphascheinFreigabeAufgehoben_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.AlphascheinFreigabeAufgehoben.Id = (Int32)value;
                }
                else
                {
                    poco.AlphascheinFreigabeAufgehoben = null;
                }
            }
            if (ordinals.IstDifferenzBuchungsdaten.HasValue)
            {
                poco.IstDifferenzBuchungsdaten = reader.GetFieldValue<Boolean>(ordinals.IstDifferenzBuchungsdaten.Value);
            }
            if (ordinals.Auftragsnummer.HasValue)
            {
                poco.Auftragsnummer = reader.CheckForDBNull<String>(ordinals.Auftragsnummer.Value);
            }
            if (ordinals.LieferantenName.HasValue)
            {
                poco.LieferantenName = reader.CheckForDBNull<String>(ordinals.LieferantenName.Value);
            }
            if (ordinals.RekoLieferant_Id.HasValue && poco.RekoLieferant != null)
            {
                var value = reader.GetValue(ordinals.RekoLieferant_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.RekoLieferant.Id = (Int32)value;
                }
                else
                {
                    poco.RekoLieferant = null;
                }
            }
            if (ordinals.LieferscheinIstRechnung.HasValue)
            {
                poco.LieferscheinIstRechnung = reader.GetFieldValue<Boolean>(ordinals.LieferscheinIstRechnung.Value);
            }
            if (ordinals.HerausgeloestVon_Id.HasValue && poco.HerausgeloestVon != null)
            {
                var value = reader.GetValue(ordinals.HerausgeloestVon_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    poco.HerausgeloestVon.Id = (Int32)value;
                }
                else
                {
                    poco.HerausgeloestVon = null;
                }
            }
            if (ordinals.HerausgeloestReduziertAusgangswert.HasValue)
            {
                poco.HerausgeloestReduziertAusgangswert = reader.GetFieldValue<Boolean>(ordinals.HerausgeloestReduziertAusgangswert.Value);
            }
            if (ordinals.HerausloesenArt.HasValue)
            {
                // Like Typ and Auftragsart, the stored integer is taken as the enum value without
                // validation.
                poco.HerausloesenArt = (LieferscheinHerausloesenArt)reader.GetFieldValue<Int32>(ordinals.HerausloesenArt.Value);
            }
            if (ordinals.ExternalSystemRef.HasValue)
            {
                poco.ExternalSystemRef = reader.CheckForDBNull<String>(ordinals.ExternalSystemRef.Value);
            }
            return poco;
        }
        public void Insert(AlphascheinPoco poco)
        {
            // The column list and the thirty ? markers must stay in step with the parameters added
            // below, because OleDb binds the markers by position. [Id] is left out: the server
            // generates it and returns it through OUTPUT INSERTED.[Id].
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Alphaschein]([Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Pos], [Menge], [Wert], [WertRechnung], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [ReceivedAlphMatchesWertAlreadyUsed], [ReceivedAlphHasMorePositions], [Tageslieferschein_Id], [Gutschrift_Id], [IstManuelleEvidenzPosition], [PosNrSAP], [IstDifferenz], [AlphascheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [Auftragsnummer], [LieferantenName], [RekoLieferant_Id], [LieferscheinIstRechnung], [HerausgeloestVon_Id], [HerausgeloestReduziertAusgangswert], [HerausloesenArt], [ExternalSystemRef]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (Object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                // A null reference becomes DBNull, while a key-only stub writes its Id. This
                // reverses the mapping ReaderToPoco applies on reading.
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Pos]", OleDbType.Integer).Value = poco.Pos;
                // Nullable Menge becomes DBNull when it has no value; Wert and WertRechnung below
                // are always written as numbers.
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertRechnung]", OleDbType.Decimal, 15) { Value = poco.WertRechnung, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (Int32)poco.Auftragsart;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = (Object)poco.FreigegebenAm ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer).Value = (Object)poco.FreigegebenNummer ?? DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (Object)poco.FreigabeBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedAlphMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[ReceivedAlphHasMorePositions]", OleDbType.Boolean).Value = poco.ReceivedAlphHasMorePositions;
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer).Value = poco.PosNrSAP;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinFreigabeAufgehoben?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60).Value = (Object)poco.Auftragsnummer ?? DBNull.Value;
                cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = (Object)poco.LieferantenName ?? DBNull.Value;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[LieferscheinIstRechnung]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnung;
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer).Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[HerausgeloestReduziertAusgangswert]", OleDbType.Boolean).Value = poco.HerausgeloestReduziertAusgangswert;
                cmd.Parameters.Add("[HerausloesenArt]", OleDbType.Integer).Value = (Int32)poco.HerausloesenArt;
                cmd.Parameters.Add("[ExternalSystemRef]", OleDbType.VarWChar, 50).Value = (Object)poco.ExternalSystemRef ?? DBNull.Value;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // The INSERT returns its OUTPUT row through a reader. The single Read moves onto
                // that row, and GetInt32(0) copies the generated Id into the poco, so callers see
                // the new key right after Insert.
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }
        /// <summary>
        /// Inserts the pocos one statement at a time on a single prepared command and returns how
        /// many statements ran. An empty sequence inserts nothing and returns 0.
        /// </summary>
        public Int32 Insert(IEnumerable<AlphascheinPoco> pocos)
        {
            Int32 result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Alphaschein]([Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Pos], [Menge], [Wert], [WertRechnung], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [ReceivedAlphMatchesWertAlreadyUsed], [ReceivedAlphHasMorePositions], [Tageslieferschein_Id], [Gutschrift_Id], [IstManuelleEvidenzPosition], [PosNrSAP], [IstDifferenz], [AlphascheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [Auftragsnummer], [LieferantenName], [RekoLieferant_Id], [LieferscheinIstRechnung], [HerausgeloestVon_Id], [HerausgeloestReduziertAusgangswert], [HerausloesenArt], [ExternalSystemRef]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once, without values, in the exact order of the ?
                // markers; the loop below only replaces their values per poco.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Pos]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertRechnung]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[ReceivedAlphHasMorePositions]", OleDbType.Boolean);
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[LieferscheinIstRechnung]", OleDbType.Boolean);
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[HerausgeloestReduziertAusgangswert]", OleDbType.Boolean);
                cmd.Parameters.Add("[HerausloesenArt]", OleDbType.Integer);
                cmd.Parameters.Add("[ExternalSystemRef]", OleDbType.VarWChar, 50);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // Each iteration overwrites all thirty values, so nothing carries over from the
                // previous poco. An exception part way through leaves earlier rows inserted, and
                // their pocos already hold the new Ids.
                foreach (AlphascheinPoco poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Belegnummer]"].Value = (Object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[Pos]"].Value = poco.Pos;
                    cmd.Parameters["[Menge]"].Value = (Object)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertRechnung]"].Value = poco.WertRechnung;
                    cmd.Parameters["[Auftragsart]"].Value = (Int32)poco.Auftragsart;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = (Object)poco.FreigegebenAm ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenNummer]"].Value = (Object)poco.FreigegebenNummer ?? DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (Object)poco.FreigabeBemerkung ?? DBNull.Value;
                    cmd.Parameters["[ReceivedAlphMatchesWertAlreadyUsed]"].Value = poco.ReceivedAlphMatchesWertAlreadyUsed;
                    cmd.Parameters["[ReceivedAlphHasMorePositions]"].Value = poco.ReceivedAlphHasMorePositions;
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[PosNrSAP]"].Value = poco.PosNrSAP;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[AlphascheinFreigabeAufgehoben_Id]"].Value = (object)poco.AlphascheinFreigabeAufgehoben?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[Auftragsnummer]"].Value = (Object)poco.Auftragsnummer ?? DBNull.Value;
                    cmd.Parameters["[LieferantenName]"].Value = (Object)poco.LieferantenName ?? DBNull.Value;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                    cmd.Parameters["[LieferscheinIstRechnung]"].Value = poco.LieferscheinIstRechnung;
                    cmd.Parameters["[HerausgeloestVon_Id]"].Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[HerausgeloestReduziertAusgangswert]"].Value = poco.HerausgeloestReduziertAusgangswert;
                    cmd.Parameters["[HerausloesenArt]"].Value = (Int32)poco.HerausloesenArt;
                    cmd.Parameters["[ExternalSystemRef]"].Value = (Object)poco.ExternalSystemRef ?? DBNull.Value;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        // Writing the Id back per poco makes the batch behave like calling Insert
                        // for each element in turn.
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counts executed statements: each successful iteration adds exactly one.
                    result++;
                }
            }
            return result;
        }
        /// <summary>
        /// Overwrites every column of the row matched by Id with the poco's values. Returns true
        /// when at least one row changed and false when no row has that Id.
        /// </summary>
        public Boolean Update(AlphascheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Alphaschein] Set [Typ]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Pos]=?, [Menge]=?, [Wert]=?, [WertRechnung]=?, [Auftragsart]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigegebenNummer]=?, [FreigabeBemerkung]=?, [ReceivedAlphMatchesWertAlreadyUsed]=?, [ReceivedAlphHasMorePositions]=?, [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [IstManuelleEvidenzPosition]=?, [PosNrSAP]=?, [IstDifferenz]=?, [AlphascheinFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [Auftragsnummer]=?, [LieferantenName]=?, [RekoLieferant_Id]=?, [LieferscheinIstRechnung]=?, [HerausgeloestVon_Id]=?, [HerausgeloestReduziertAusgangswert]=?, [HerausloesenArt]=?, [ExternalSystemRef]=?
  Where [Id]=?"))
            {
                // The thirty SET values come first and [Id] is added last, matching the marker
                // order of the SET list and the WHERE clause.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (Object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Pos]", OleDbType.Integer).Value = poco.Pos;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertRechnung]", OleDbType.Decimal, 15) { Value = poco.WertRechnung, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (Int32)poco.Auftragsart;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = (Object)poco.FreigegebenAm ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer).Value = (Object)poco.FreigegebenNummer ?? DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (Object)poco.FreigabeBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedAlphMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[ReceivedAlphHasMorePositions]", OleDbType.Boolean).Value = poco.ReceivedAlphHasMorePositions;
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer).Value = poco.PosNrSAP;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinFreigabeAufgehoben?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60).Value = (Object)poco.Auftragsnummer ?? DBNull.Value;
                cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = (Object)poco.LieferantenName ?? DBNull.Value;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[LieferscheinIstRechnung]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnung;
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer).Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[HerausgeloestReduziertAusgangswert]", OleDbType.Boolean).Value = poco.HerausgeloestReduziertAusgangswert;
                cmd.Parameters.Add("[HerausloesenArt]", OleDbType.Integer).Value = (Int32)poco.HerausloesenArt;
                cmd.Parameters.Add("[ExternalSystemRef]", OleDbType.VarWChar, 50).Value = (Object)poco.ExternalSystemRef ?? DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // ExecuteNonQuery returns the number of affected rows, so for a primary-key match
                // this is 1 or 0.
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        /// <summary>
        /// Reuses one prepared UPDATE for all pocos and counts only those whose Id matched a row;
        /// e.g. three pocos, one of which no longer exists, return 2.
        /// </summary>
        public Int32 Update(IEnumerable<AlphascheinPoco> pocos)
        {
            Int32 result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Alphaschein] Set [Typ]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Pos]=?, [Menge]=?, [Wert]=?, [WertRechnung]=?, [Auftragsart]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigegebenNummer]=?, [FreigabeBemerkung]=?, [ReceivedAlphMatchesWertAlreadyUsed]=?, [ReceivedAlphHasMorePositions]=?, [Tageslieferschein_Id]=?, [Gutschrift_Id]=?, [IstManuelleEvidenzPosition]=?, [PosNrSAP]=?, [IstDifferenz]=?, [AlphascheinFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [Auftragsnummer]=?, [LieferantenName]=?, [RekoLieferant_Id]=?, [LieferscheinIstRechnung]=?, [HerausgeloestVon_Id]=?, [HerausgeloestReduziertAusgangswert]=?, [HerausloesenArt]=?, [ExternalSystemRef]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Pos]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertRechnung]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[ReceivedAlphHasMorePositions]", OleDbType.Boolean);
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[PosNrSAP]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[Auftragsnummer]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[LieferscheinIstRechnung]", OleDbType.Boolean);
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[HerausgeloestReduziertAusgangswert]", OleDbType.Boolean);
                cmd.Parameters.Add("[HerausloesenArt]", OleDbType.Integer);
                cmd.Parameters.Add("[ExternalSystemRef]", OleDbType.VarWChar, 50);
                // [Id] is declared last because its marker comes after the SET list in the
                // statement.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (AlphascheinPoco poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Belegnummer]"].Value = (Object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[Pos]"].Value = poco.Pos;
                    cmd.Parameters["[Menge]"].Value = (Object)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertRechnung]"].Value = poco.WertRechnung;
                    cmd.Parameters["[Auftragsart]"].Value = (Int32)poco.Auftragsart;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = (Object)poco.FreigegebenAm ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenNummer]"].Value = (Object)poco.FreigegebenNummer ?? DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (Object)poco.FreigabeBemerkung ?? DBNull.Value;
                    cmd.Parameters["[ReceivedAlphMatchesWertAlreadyUsed]"].Value = poco.ReceivedAlphMatchesWertAlreadyUsed;
                    cmd.Parameters["[ReceivedAlphHasMorePositions]"].Value = poco.ReceivedAlphHasMorePositions;
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[PosNrSAP]"].Value = poco.PosNrSAP;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[AlphascheinFreigabeAufgehoben_Id]"].Value = (object)poco.AlphascheinFreigabeAufgehoben?.Id ?? DBNull.Value;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[Auftragsnummer]"].Value = (Object)poco.Auftragsnummer ?? DBNull.Value;
                    cmd.Parameters["[LieferantenName]"].Value = (Object)poco.LieferantenName ?? DBNull.Value;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                    cmd.Parameters["[LieferscheinIstRechnung]"].Value = poco.LieferscheinIstRechnung;
                    cmd.Parameters["[HerausgeloestVon_Id]"].Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                    cmd.Parameters["[HerausgeloestReduziertAusgangswert]"].Value = poco.HerausgeloestReduziertAusgangswert;
                    cmd.Parameters["[HerausloesenArt]"].Value = (Int32)poco.HerausloesenArt;
                    cmd.Parameters["[ExternalSystemRef]"].Value = (Object)poco.ExternalSystemRef ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // A poco whose Id matches no row is skipped without error and simply not
                    // counted.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Deletes the row with the poco's Id. The affected-row count is discarded, so deleting an
        /// Id that does not exist does nothing and raises no error.
        /// </summary>
        public void Delete(AlphascheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Alphaschein]
  Where [Id]=?"))
            {
                // Only the Id is bound; the poco's other fields play no role in the delete.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Runs one prepared DELETE per element and returns how many pocos actually had a row
        /// removed.
        /// </summary>
        public Int32 Delete(IEnumerable<AlphascheinPoco> pocos)
        {
            Int32 result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Alphaschein]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (AlphascheinPoco poco in pocos)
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
        /// Removes every row of [Alphaschein], with no filter.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Alphaschein]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns the list as passed, whatever includeRelations is.
        /// </summary>
        private List<AlphascheinPoco> ReadAllFromCmdPostProcessRelations(List<AlphascheinPoco> result, bool includeRelations)
        {
            return result;
        }


        #region Filtering and grouping methodes

        /// <summary>
        /// Appends the shared filters of the search methods as conjunctive clauses: supplier, type,
        /// approval state and a Belegdatum range. A null argument adds no condition, so passing all
        /// nulls leaves only the date-range call, with null bounds.
        /// </summary>
        private static void AddBaseCnfClauses(WhereClause where, ICollection<ArchiveNodePoco> rekoLieferanten, AlphascheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            if (rekoLieferanten != null)
            {
                // If any entry is null, the supplier filter is dropped completely. Count and
                // FindEager pass new[] { rekoLieferant }, so a null supplier there means no
                // supplier condition at all. An empty collection adds nothing either, because
                // neither count branch matches.
                if (rekoLieferanten.All(r => r != null))
                {
                    // One supplier compares with "="; several use IN with one ? each, e.g. three
                    // suppliers give "IN (?, ?, ?)". The callback then adds one parameter per
                    // supplier in collection order, which keeps markers and values aligned.
                    if (rekoLieferanten.Count == 1)
                    {
                        where.AddCNFClause("a.RekoLieferant_Id = ?", (collection) => AddRekoLieferant_Id(collection, "RekoLieferant_Id").Value = rekoLieferanten.Single().Id);
                    }
                    else if (rekoLieferanten.Count > 1)
                    {
                        where.AddCNFClause("a.RekoLieferant_Id IN (" + string.Join(", ", rekoLieferanten.Select(x => "?")) + ")",
                            (collection) =>
                            {
                                foreach (var suplier in rekoLieferanten)
                                {
                                    // All parameters share the name "RekoLieferant_Id", which does
                                    // not matter because OleDb matches values to markers by
                                    // position.
                                    AddRekoLieferant_Id(collection, "RekoLieferant_Id").Value = suplier.Id;
                                }
                            });
                    }
                }
            }

            // Types go into the SQL as integer literals, not parameters; e.g. two types whose enum
            // values are 0 and 2 produce "a.Typ IN (0, 2)". An empty array adds no filter and so
            // admits every type.
            if (typen != null)
            {
                if (typen.Length == 1)
                {
                    where.AddCNFClause($"a.Typ = {(int)typen[0]}", null);
                }
                else if (typen.Length > 1)
                {
                    where.AddCNFClause("a.Typ IN (" + string.Join(", ", typen.Select(x => ((int) x).ToString())) + ")", null);
                }
            }

            // The pattern match unwraps the nullable bool. True keeps rows with FreigegebenAm set,
            // false keeps rows where it is NULL, and null skips the filter.
            if (freigegeben is { } freigeg)
            {
                if (freigeg)
                {
                    where.AddCNFClause("a.[FreigegebenAm] IS NOT NULL", null);
                }
                else
                {
                    where.AddCNFClause("a.[FreigegebenAm] IS NULL", null);
                }
            }

            where.AddCNFClauseDateTimeRangeOverlap("a.[Belegdatum]", false, von, true, bis, true);
        }

        /// <inheritdoc />
        public ICollection<AlphascheinPoco> FindEager(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, bool? freigegeben, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt,
            TageslieferscheinPoco tageslieferschein = null, GutschriftPoco gutschrift = null, DateTime? von = null, DateTime? bis = null, bool? nurMitDifferenzen = null)
        {
            // Entry point for filtered lists. It builds the WHERE conditions, runs the joined
            // query through the private FindEager, and can then filter the result in memory by
            // whether an Alphaschein shows differences.
            var whereClause = new WhereClause();
            // Wrapping the single supplier in an array reuses the shared filter, so a null
            // supplier gives no supplier condition rather than an IS NULL test.
            AddBaseCnfClauses(whereClause, new[] { rekoLieferant }, typen, freigegeben, von, bis);

            // Unlike the supplier, tageslieferschein and gutschrift are always constrained. Null
            // restricts to rows not linked to one; otherwise the Id is written into the SQL as a
            // literal.
            if (tageslieferschein == null)
            {
                whereClause.AddCNFClause("a.[Tageslieferschein_Id] IS NULL", null);
            }
            else
            {
                // The Id is embedded in the clause text, so this clause adds no parameter to the
                // command.
                whereClause.AddCNFClause($"a.[Tageslieferschein_Id] = {tageslieferschein.Id}", null);
            }

            if (gutschrift == null)
            {
                whereClause.AddCNFClause("a.[Gutschrift_Id] IS NULL", null);
            }
            else
            {
                whereClause.AddCNFClause($"a.[Gutschrift_Id] = {gutschrift.Id}", null);
            }

            // The SQL does the filtering only. The difference check below needs the aggregated
            // match values, which exist only after FindEager has grouped the rows.
            var alphascheine = FindEager(whereClause, erwartetePosInsertAt);

            // Keeps Alphascheine whose computed difference flag equals nurMitDifferenzen: true
            // returns only those with differences, false only those without.
            if (nurMitDifferenzen != null)
            {
                var newList = new List<AlphascheinPoco>();
                foreach (var alphaschein in alphascheine)
                {
                    // For manual Alphascheine the expected value is null, so the value difference
                    // below is null and treated as 0. For the others it is Matches_Wert minus
                    // Wert; e.g. 103 matched against 100 gives 3.
                    decimal? positionenDifferenzMengenSummeAlpha = alphaschein.Typ != AlphascheinTyp.Manual ? alphaschein.Wert : null;
                    decimal? positionenDifferenzMengenSummeWe = alphaschein.Matches_Wert - positionenDifferenzMengenSummeAlpha;

                    // The quantity difference is matched minus own quantity; e.g. Matches_Menge 10
                    // against Menge 12 gives -2. A null Menge leaves it null, and the checks treat
                    // that as 0.
                    decimal? positionenDifferenzPositionenMengenSummeAlpha = alphaschein.Matches_Menge;
                    decimal? positionenDifferenzPositionenMengenSummeWe = positionenDifferenzPositionenMengenSummeAlpha - alphaschein.Menge;

                    // Starts from the flag FindEager computed from the positions. The checks here
                    // can only switch it from false to true, never back.
                    var hatDifferenz = alphaschein.Matches_HabenDifferenz;
                    if ((positionenDifferenzMengenSummeWe ?? 0) != 0 || (positionenDifferenzPositionenMengenSummeWe ?? 0) != 0)
                    {
                        // A value difference without a quantity difference is accepted when it
                        // equals the recorded savings. With Wert 100, Matches_Wert 103,
                        // Ersparnisse 3 and equal quantities the flag stays as it was; Ersparnisse
                        // 0 in the same case marks a difference. Any quantity difference marks one
                        // regardless of savings.
                        if ((positionenDifferenzPositionenMengenSummeWe ?? 0) != 0 || (alphaschein.Ersparnisse ?? 0) != (positionenDifferenzMengenSummeWe ?? 0))
                        {
                            hatDifferenz = true;
                        }
                    }

                    if (hatDifferenz == nurMitDifferenzen.Value)
                    {
                        newList.Add(alphaschein);
                    }
                }
                alphascheine = newList;
            }

            return alphascheine;
        }
        /// <inheritdoc />
        public ICollection<AlphascheinPoco> FindEager(ICollection<AlphascheinPoco> primaryKeys, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt)
        {
            // An empty key list returns an empty list without touching the database. Otherwise one
            // ? is generated per key, e.g. three keys give "a.Id in (?,?,?)", and the callback
            // adds one Id parameter per key in the same order.
            if (!primaryKeys.Any())
            {
                return new List<AlphascheinPoco>();
            }

            var whereClause = new WhereClause();
            whereClause.AddCNFClause("a.Id in (" + string.Join(",", primaryKeys.Select(p => "?")) + ")", (collection) => { primaryKeys.ForEach(p => AddId(collection).Value = p.Id); });

            // No other filters are added, so the keys alone decide which Alphascheine load,
            // whatever their type, supplier or approval state.
            return FindEager(whereClause, erwartetePosInsertAt);
        }
        /// <inheritdoc />
        public AlphascheinPoco FindEager(AlphascheinPoco primaryKey, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt)
        {
            // Delegates to the collection overload; SingleOrDefault returns null when the key
            // matches nothing.
            return FindEager(new[] { primaryKey }, erwartetePosInsertAt).SingleOrDefault();
        }

        /// <summary>
        /// Folds an over-delivery row into an existing position: the row is appended to
        /// Ueberlieferungen, and its matched quantity, value and batch are merged into the
        /// position's match fields.
        /// </summary>
        private void AddUeberlieferung(AlphascheinPositionPoco positionPoco, AlphascheinPositionPoco ueberlieferungPoco)
        {
            // The list is created on the first over-delivery only, so positions without any keep
            // Ueberlieferungen null.
            if (positionPoco.Ueberlieferungen == null)
            {
                positionPoco.Ueberlieferungen = new List<AlphascheinPositionPoco>();
            }

            positionPoco.Ueberlieferungen.Add(ueberlieferungPoco);

            // The price is recomputed as combined value over combined quantity, before the
            // quantity is added. E.g. a position with 10 units worth 50 plus an over-delivery of 5
            // units worth 30 gives 80 / 15, about 5.33. A combined quantity of zero or less sets
            // the price to 0 instead of dividing.
            if (positionPoco.Matches_Menge + ueberlieferungPoco.Matches_Menge > 0)
            {
                positionPoco.Matches_Preis = (positionPoco.Matches_Wert.GetValueOrDefault() + ueberlieferungPoco.Matches_Wert.GetValueOrDefault()) / (positionPoco.Matches_Menge + ueberlieferungPoco.Matches_Menge);
            }
            else
            {
                positionPoco.Matches_Preis = 0;
            }

            // Quantity and value are accumulated only after the price has used the old figures;
            // moving these lines above the price would count the over-delivery twice in it.
            positionPoco.Matches_Menge += ueberlieferungPoco.Matches_Menge;
            positionPoco.Matches_Wert = positionPoco.Matches_Wert.GetValueOrDefault() + ueberlieferungPoco.Matches_Wert;

            // Different batches collapse into the marker text "mehrere", the same value FindEager
            // uses when a position's matches span several batches.
            if (positionPoco.Matches_Charge != ueberlieferungPoco.Matches_Charge)
            {
                positionPoco.Matches_Charge = "mehrere";
            }
        }

        /// <summary>
        /// Compacts a non-manual Alphaschein's positions in place by merging qualifying expected
        /// positions into the earlier delivered position they repeat. It returns the same object,
        /// so its caller can ignore the return value. Manual Alphascheine are returned untouched.
        /// </summary>
        private AlphascheinPoco CreateCompactAlphaPoco(AlphascheinPoco alphaPoco)
        {
            if (alphaPoco.Typ == AlphascheinTyp.Manual)
            {
                return alphaPoco;
            }

            // Edge Case: Verdichte das Ergebnis wenn eine Position vorhanden ist, die bereits als "erwartet" registriert ist (ebenfalls via PZN gematcht) und aber schon geliefert wurde.
            // Hier muss die neue Position eigentlich in die letzte erwartete "eingemergt" (Ueberlieferung) werden.
            var confirmedAlphaPositionen = alphaPoco.AlphascheinPositionen;
            // The position list is replaced by a fresh one and refilled from the local list after
            // the loop, so merged positions drop out of the result.
            alphaPoco.AlphascheinPositionen = new List<AlphascheinPositionPoco>();

            var result = alphaPoco;
            var list = new List<AlphascheinPositionPoco>();
            AlphascheinPositionPoco lastAlphaPos = null;
            AlphascheinPositionPoco lastPosition = null;
            // posGroup holds the consecutive kept positions that share its first entry's PZN, so a
            // merge can pick the one with the matching batch.
            List<AlphascheinPositionPoco> posGroup = null;
            
            foreach (var alphaPosPoco in confirmedAlphaPositionen)
            {
                // A row is merged only if all of these hold. It follows a kept position with the
                // same non-zero PZN and the same NR-or-not type. The earlier one is not expected
                // but this one is, and neither is excluded from matching. This one has zero own
                // quantity but non-zero matched quantity and is not a DisplayBelow row. Every
                // other row is kept as its own position.
                if (lastAlphaPos != null && lastPosition != null && !lastPosition.IstErwarteteAlphaPos && alphaPosPoco.IstErwarteteAlphaPos
                    && !lastPosition.ExcludeFromMatching && !alphaPosPoco.ExcludeFromMatching && lastPosition.PZN == alphaPosPoco.PZN
                    && lastPosition.PZN != 0 && (lastPosition.Typ == "NR") == (alphaPosPoco.Typ == "NR")
                    && alphaPosPoco.Menge == 0 && alphaPosPoco.Matches_Menge != 0 && alphaPosPoco.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow)
                {
                    // Within the current PZN group, the position whose Charge equals the incoming
                    // row's matched batch receives it. If none does, the most recent kept position
                    // takes it.
                    var sameChargePos = posGroup.FirstOrDefault(p => p.Charge == alphaPosPoco.Matches_Charge);
                    if (sameChargePos != null)
                    {
                        AddUeberlieferung(sameChargePos, alphaPosPoco);
                    }
                    else
                    {
                        AddUeberlieferung(lastPosition, alphaPosPoco);
                    }
                }
                else
                {
                    // Kept rows go into the rebuilt list in their original order.
                    list.Add(alphaPosPoco);
                    lastPosition = alphaPosPoco;

                    // A new group starts when the PZN changes; e.g. kept PZNs 5, 5, 7 form the
                    // groups [5, 5] and [7]. posGroup is therefore set whenever lastPosition is,
                    // which the merge branch relies on.
                    if (posGroup == null || posGroup.First().PZN != lastPosition.PZN)
                    {
                        posGroup = [];
                    }

                    posGroup.Add(lastPosition);
                }

                // lastAlphaPos tracks every row, merged or not, while lastPosition tracks only
                // kept rows. The merge test needs both, which in effect only excludes the first
                // row.
                lastAlphaPos = alphaPosPoco;
            }

            result.AlphascheinPositionen.AddRange(list);

            // Surcharges are re-marked after merging, because over-deliveries can raise
            // Matches_Menge, e.g. from 0 to 5, and that turns the position's surcharges into
            // matched ones.
            foreach (var alphaPos in result.AlphascheinPositionen)
            {
                if (alphaPos.Zuschlaege != null)
                {
                    foreach (var zuschlag in alphaPos.Zuschlaege)
                    {
                        zuschlag.IsMatched = alphaPos.Matches_Menge > 0;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Core eager read. It runs one joined query for all Alphascheine matching the WHERE clause
        /// and reads each row into a separate Alphaschein with at most one position. It then groups
        /// rows per Alphaschein and per position, orders the positions, and sums match values,
        /// savings and evidence flags. Finally it compacts over-deliveries.
        /// </summary>
        private ICollection<AlphascheinPoco> FindEager(WhereClause whereClause, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt)
        {
            // The cached layout is built on the first call because it needs the related DAOs'
            // column lists. Unity sets the [Dependency] properties only after the constructor has
            // run, so the layout cannot be built there.
            if (_findEagerOrdinals.LastDaoReaderOrdinal == 0)
            {
                _findEagerOrdinals = new FindEagerOrdinals(this);
            }
            var alphaColumns = _findEagerOrdinals.AlphaColumns;
            var alphaPositionColumns = _findEagerOrdinals.AlphaPositionColumns;
            var evidenzColumns = _findEagerOrdinals.EvidenzColumns;
            var alphaPosZuschlaegeColumns = _findEagerOrdinals.AlphaPosZuschlaegeColumns;
            var freigabeUserColumns = _findEagerOrdinals.FreigabeUserColumns;

            // The clause SQL is generated before the query text is assembled; the matching
            // parameters are added to the command later through whereClause.AddParameters.
            string whereClauseSql = whereClause.GenerateSQL();
    
            // The select list order is fixed: the five DAO column blocks, then EigeneDokumente,
            // the apm columns from Typ to wepFreigabeBemerkung, and the two evidence-proposal
            // counts. FindEagerOrdinals assigns ordinals in exactly this order, so both must
            // change together. apm unions four row kinds tagged by Typ: 0 aggregated matches per
            // position, 1 positions whose matches have no WareneingangPosition, 2 one row per
            // WareneingangPosition for matches with MatchArt bit 4, and 3 matches without a
            // position, keyed by the Alphaschein.
            string selectSql =
@"SELECT
    " + alphaColumns + @",
    " + alphaPositionColumns + @",
    " + evidenzColumns + @",
    " + alphaPosZuschlaegeColumns + @",
    " + freigabeUserColumns + @",
    (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Alphaschein_Id = a.Id AND Dokument.IstEigen = 1) as EigeneDokumente,
    apm.Typ, apm.MatchArt, apm.Bezeichnung as BezeichnungOverride, apm.MWSt as MWStOverride, apm.WeMenge, apm.WeWert,
    apm.WePreisMin, apm.WePreisMax, apm.ChargeWeMin, apm.ChargeWeMax,
    apm.wePZN, apm.wepID, apm.wepPosNr, apm.wepNrMenge, apm.wepFreigabeBemerkung,
    (SELECT COUNT(*) FROM EvidenzMatch em WHERE ap.Id = em.AlphascheinPosition_Id AND em.Status = 0) as EvidenzVorschlag, (SELECT COUNT(*) FROM EvidenzMatch em WHERE ap.Id = em.AlphascheinPosition_Id AND em.Status <> 0) as EvidenzBearbeitet
 FROM Alphaschein a
  LEFT JOIN (

    -- aggregierte Werte der Matches einer Alphascheinposition
    SELECT ap.Kopf_Id, ap.Id, 0 as Typ, am.Art as MatchArt, ap.Bezeichnung, ap.MWSt, SUM(am.Menge) as WeMenge,
      SUM(am.Menge * (CASE WHEN wep.Menge = 0 THEN wep.NettoPreis ELSE wep.Wert / wep.Menge END)) as WeWert,
      MIN(wep.NettoPreis) as WePreisMin, MAX(wep.NettoPreis) as WePreisMax, MIN(wep.Charge) as ChargeWeMin, MAX(wep.Charge) AS ChargeWeMax,
      NULL as wePZN, NULL as wepID, MIN(wep.PosNr) as wepPosNr, NULL as wepNrMenge, NULL as wepFreigabeBemerkung
    FROM AlphascheinPosition ap
    INNER JOIN AlphascheinMatch am ON am.AlphascheinPosition_Id = ap.Id AND am.Art & 4 = 0
    INNER JOIN WareneingangPosition wep ON am.WareneingangPosition_Id = wep.Id
    GROUP BY ap.Kopf_Id, ap.Id, ap.Bezeichnung, ap.MWSt, am.Art

    UNION ALL
    -- aggregierte Werte der Matches einer Alphascheinposition (untereinander); persistiert oder auch nicht.
    SELECT ap.Kopf_Id, ap.Id, 2 as Typ, am.Art as MatchArt, wep.Bezeichnung, wep.MWSt, SUM(am.Menge) as WeMenge,
      SUM(am.Menge * (CASE WHEN wep.Menge = 0 THEN wep.NettoPreis ELSE wep.Wert / wep.Menge END)) as WeWert,
      MIN(wep.NettoPreis) as WePreisMin, MAX(wep.NettoPreis) as WePreisMax, MIN(wep.Charge) as ChargeWeMin, MAX(wep.Charge) AS ChargeWeMax,
      wep.PZN as wePZN, wep.Id as wepID, wep.PosNr as wepPosNr, wep.NaturalrabattMenge as wepNrMenge, wep.FreigabeBemerkung as wepFreigabeBemerkung
    FROM AlphascheinPosition ap    
    INNER JOIN AlphascheinMatch am ON am.AlphascheinPosition_Id = ap.Id AND am.Art & 4 <> 0
    INNER JOIN WareneingangPosition wep ON am.WareneingangPosition_Id = wep.Id
    GROUP BY ap.Kopf_Id, ap.Id, wep.Id, wep.PosNr, wep.PZN, wep.Bezeichnung, wep.MWSt, wep.NaturalrabattMenge, wep.FreigabeBemerkung, am.Art

    UNION ALL
    -- Alphascheinpositionen ohne richtige Matches
    SELECT ap.Kopf_Id, ap.Id, 1 as Typ, am.Art as MatchArt, ap.Bezeichnung, ap.MWSt, NULL as WeMenge,
      NULL,
      NULL, NULL, NULL, NULL,
      NULL as wePZN, NULL as wepID, NULL as wepPosNr, NULL as wepNrMenge, NULL as wepFreigabeBemerkung
    FROM AlphascheinPosition ap
    INNER JOIN AlphascheinMatch am ON am.AlphascheinPosition_Id = ap.Id  AND am.Art & 4 = 0 --AND am.WareneingangPosition_Id IS NULL
    GROUP BY ap.Kopf_Id, ap.Id, ap.Bezeichnung, ap.MWSt, am.Art
    HAVING MAX(am.WareneingangPosition_Id) IS NULL

    UNION ALL
    -- erwartete Alphascheinpositionen / nicht eindeutig zuordenbare Positionen aus einem Wareneingang mit Bestellreferenz = Alphaschein
    SELECT am.Alphaschein_Id, NULL AS AlphascheinPosition_Id, 3 as Typ, am.Art as MatchArt, wep.Bezeichnung, wep.MWSt, am.Menge as WeMenge,
      am.Menge * (CASE WHEN wep.Menge = 0 THEN wep.NettoPreis ELSE wep.Wert / wep.Menge END) as WeWert,
      wep.NettoPreis, wep.NettoPreis, wep.Charge, wep.Charge,
      wep.PZN as wePZN, wep.Id as wepID, wep.PosNr as wepPosNr, wep.NaturalrabattMenge AS wepNrMenge, wep.FreigabeBemerkung as wepFreigabeBemerkung
    FROM AlphascheinMatch am
    INNER JOIN WareneingangPosition wep ON am.WareneingangPosition_Id = wep.Id
    WHERE am.AlphascheinPosition_Id IS NULL

    ) apm ON a.Id = apm.Kopf_Id

  LEFT JOIN AlphascheinPosition ap ON ap.Kopf_Id = a.Id AND (apm.Id = ap.Id OR ap.IstManuelleEvidenzPosition = 1)  
  OUTER APPLY (SELECT * FROM Evidenz ev where ap.Id = ev.ZuPosition_Id
               UNION
			         SELECT * FROM Evidenz ev where ev.ZuEvidenz_Id IS NULL AND ap.Id = ev.ZuUeberlieferung_Id) e
  LEFT JOIN [User] freigabeUser ON a.[FreigegebenDurch_Id] = freigabeUser.[Id]
  LEFT JOIN AlphascheinPositionZuschlag apZu ON ap.Id = apZu.Position_Id AND apm.MatchArt & 4 = 0 -- bei DisplayBelow-Match dürfen wir die Zuschläge nicht einlesen
" + whereClauseSql + @"
ORDER BY CAST(a.Belegdatum as Date), a.Belegnummer, a.Id, -- Id nur als Tie-Breaker
  -- Zuerst SAP, als letztes WE Positionen ohne DisplayBelow, dazwischen der Rest
  (CASE WHEN apm.MatchArt & 4 = 0 AND (ap.Id IS NULL OR ap.IstErwarteteAlphaPos = 1) THEN 2 WHEN ap.PosNr = 0 THEN 1 ELSE 0 END),
  -- Fuer WE ohne DisplayBelow die Bezeichnung nehmen, ansosten die SAP/ePharmGH PosNr
  (CASE WHEN apm.MatchArt & 4 = 0 AND (ap.Id IS NULL OR ap.IstErwarteteAlphaPos = 1) THEN apm.Bezeichnung ELSE FORMAT(ap.PosNr, 'D10') END),
  -- Als Tie-Breaker fuer vorherige die PosNr nehmen
  (CASE WHEN apm.MatchArt & 4 = 0 AND (ap.Id IS NULL OR ap.IstErwarteteAlphaPos = 1) THEN apm.wepPosNr ELSE ap.PosNr END),
  apm.Typ, apm.Bezeichnung OPTION (RECOMPILE, CONCAT UNION)
";

            // Collects evidence per position across all rows. The key comparer treats position
            // objects with the same key as one entry, so evidence read on different rows for the
            // same position ends up in one list.
            var pos2Evidenzen = new Dictionary<AlphascheinPositionPoco, List<EvidenzPoco>>(AlphascheinPositionPoco.KeyEqComparer);

            List<AlphascheinPoco> QueryResults;

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                // Adds the WHERE parameters; the query text has no other ? markers, so these are
                // the only values bound.
                whereClause.AddParameters(cmd);

                // includeRelations is false and the default layout is passed, so ReaderToPoco
                // fills only the 31 Alphaschein columns. Everything after ordinal 30 is read by
                // the callback, which runs once per row and attaches at most one position to that
                // row's poco.
                QueryResults = ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals, (reader, poco, _) =>
                {
                    // EigeneDokumente
                    poco.EigeneDokumente = reader.CheckForDBNull<int>(_findEagerOrdinals.EigeneDokumenteOrdinal);
                    //Freigabe User
                    if (poco.FreigegebenDurch != null)
                    {
                        // When the Alphaschein has an approving user, the key-only stub is
                        // replaced by the full user read from the freigabeUser columns. A NULL
                        // FreigegebenDurch_Id has already set the property to null, which skips
                        // this.
                        poco.FreigegebenDurch = _userDao.ReaderToPoco(reader, false, _findEagerOrdinals.UserOrdinals);
                    }


                    // bei DisplayBelow nicht einlesen, außer es sind erwartete Alphapositionen
                    AlphascheinPositionPoco ap = null;
                    // The first position column is non-NULL only when the row joined an
                    // AlphascheinPosition. Rows of the fourth apm kind, which have no position,
                    // fall through to the expected-position branch below.
                    if (reader.GetFieldValue<object>(_findEagerOrdinals.AlphaPositionOrdinals.MinOrdinal) != DBNull.Value)
                    {
                        ap = _alphascheinPositionDao.ReaderToPoco(reader, false, _findEagerOrdinals.AlphaPositionOrdinals);

                        var apmTyp = reader.CheckForDBNull<int>(_findEagerOrdinals.ApmTypOrdinal);
                        
                        // apm.Typ 2 marks a per-WareneingangPosition row. It becomes a separate
                        // DisplayBelow position that keeps the position's Id and sort numbers but
                        // takes PZN, Bezeichnung and MWSt from the WareneingangPosition.
                        if (apmTyp == 2)
                        {
                            var displayBelowPosition = new AlphascheinPositionPoco
                            {
                                MatchTyp = AlphascheinPositionMatchTyp.DisplayBelow,
                                Id = ap.Id,
                                Kopf = new AlphascheinPoco {Id = poco.Id},
                                PZN = reader.CheckForDBNull<int?>(_findEagerOrdinals.WePznOrdinal),
                                ErwarteteAlphaPosWepId = reader.GetInt32(_findEagerOrdinals.WepIdOrdinal),
                                Typ = reader.CheckForDBNull<decimal?>(_findEagerOrdinals.WepNrMengeOrdinal) > 0 ? "NR" : null,
                                Bezeichnung = reader.CheckForDBNull<string>(_findEagerOrdinals.BezeichnungOverrideOrdinal),
                                MWSt = (MWStEnum)reader.CheckForDBNull<int>(_findEagerOrdinals.MWStOverrideOrdinal),
                                PosNr = ap.PosNr,
                                PosNrSort = ap.PosNrSort,
                                IstErwarteteAlphaPos = ap.IstErwarteteAlphaPos
                            };
                            // The display row inherits approval data only when the position is
                            // already an expected one. Otherwise the remark comes from the
                            // WareneingangPosition, with an empty string in place of NULL.
                            if (ap.IstErwarteteAlphaPos) // es wurde schon gematcht
                            {
                                displayBelowPosition.FreigegebenDurch = ap.FreigegebenDurch;
                                displayBelowPosition.FreigegebenAm = ap.FreigegebenAm;
                                displayBelowPosition.FreigabeBemerkung = ap.FreigabeBemerkung;
                            }
                            else
                            {
                                displayBelowPosition.FreigabeBemerkung = reader.CheckForDBNull<string>(_findEagerOrdinals.WepFreigabeBemerkungOrdinal) ?? "";
                            }
                            // From here on ap refers to the display row, so surcharges, evidence
                            // and match values below attach to it rather than to the position read
                            // from the ap columns.
                            ap = displayBelowPosition;
                        }
                        else
                        {
                            // Every other row with a position is a Merge; it becomes
                            // MergedManually below when the match kind has the ManuallyMatched
                            // flag. DisplayBelow rows keep their type.
                            ap.MatchTyp = AlphascheinPositionMatchTyp.Merge;
                        }

                        var apmMatchArt = (AlphascheinMatchArt) reader.CheckForDBNull<int>(_findEagerOrdinals.ApmMatchArtOrdinal);
                        if (ap.MatchTyp == AlphascheinPositionMatchTyp.Merge && apmMatchArt.HasFlag(AlphascheinMatchArt.ManuallyMatched))
                        {
                            ap.MatchTyp = AlphascheinPositionMatchTyp.MergedManually;
                        }

                        // Zuschläge einlesen
                        if (reader.GetFieldValue<object>(_findEagerOrdinals.AlphascheinPosZuschlaegeOrdinals.Id.Value) != DBNull.Value)
                        {
                            // A row carries at most one surcharge, joined only for match kinds
                            // without bit 4. Its IsMatched is taken from the position's
                            // Matches_Menge at this point. For non-manual Alphascheine,
                            // CreateCompactAlphaPoco sets it again from the final Matches_Menge.
                            var zuschlag = _alphascheinPositionZuschlagDao.ReaderToPoco(reader, false, _findEagerOrdinals.AlphascheinPosZuschlaegeOrdinals);
                            zuschlag.IsMatched = ap.Matches_Menge > 0;
                            if (ap.Zuschlaege == null)
                                ap.Zuschlaege = new();
                            ap.Zuschlaege.Add(zuschlag);
                        }

                        // Evidence and proposal counts are skipped for DisplayBelow rows unless
                        // they are expected positions, so those display rows carry no evidence
                        // flags.
                        if (ap.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow || ap.IstErwarteteAlphaPos)
                        {
                            if (reader.GetFieldValue<object>(_findEagerOrdinals.EvidenzOrdinals.MinOrdinal) != DBNull.Value)
                            {
                                // Evidence is stored per position in pos2Evidenzen. Only evidence
                                // that is not follow-up evidence sets the open or done flags, and
                                // the |= lets one open item among several keep
                                // HatUnerledigteEvidenzen true.
                                var evidenz = _evidenzDao.ReaderToPoco(reader, false, _findEagerOrdinals.EvidenzOrdinals);
                                pos2Evidenzen.GetValueOrAddNew(ap).Add(evidenz);

                                if (!evidenz.IstFolgeevidenz)
                                {
                                    ap.HatUnerledigteEvidenzen |= evidenz.ErledigtAm == null;
                                    ap.HatErledigteEvidenzen |= evidenz.ErledigtAm != null;
                                }
                            }

                            var findEagerMeta = _findEagerOrdinals;

                            // The two subquery counts are EvidenzMatch rows with Status 0 and with
                            // any other status. E.g. 0 open and 2 handled gives offen false and
                            // bearbeitet true, while 1 open and 2 handled gives offen true and
                            // bearbeitet false, because handled counts only when nothing is open.
                            var evidenzVorschlagOffen = reader.GetInt32(findEagerMeta.EvidenzVorschlagOrdinal);
                            var evidenzVorschlagBearbeitet = reader.GetInt32(findEagerMeta.EvidenzBearbeitetOrdinal);
                            ap.EvidenzVorschlaegeOffen = evidenzVorschlagOffen > 0;
                            ap.EvidenzVorschlaegeBearbeitet = evidenzVorschlagOffen == 0 && evidenzVorschlagBearbeitet > 0;
                        }
                    }
                    else if (reader.GetFieldValue<object>(_findEagerOrdinals.MWStOverrideOrdinal) != DBNull.Value)
                    {
                        // erwartete Alphapositionen / nicht eindeutig zuordenbare Positionen aus einem Wareneingang mit Bestellreferenz = Alphaschein
                        ap = new AlphascheinPositionPoco
                        {
                            MatchTyp = AlphascheinPositionMatchTyp.Expected,
                        };

                        // As in the Merge case above, the ManuallyMatched flag turns the plain
                        // type, here Expected, into its manual variant.
                        var apmMatchArt = (AlphascheinMatchArt)reader.CheckForDBNull<int>(_findEagerOrdinals.ApmMatchArtOrdinal);
                        if (apmMatchArt.HasFlag(AlphascheinMatchArt.ManuallyMatched))
                        {
                            ap.MatchTyp = AlphascheinPositionMatchTyp.ExpectedManually;
                        }

                        ap.PosNrAnzeige = "";
                        ap.IstErwarteteAlphaPos = true;
                        // The position gets no Id, so its grouping key below has Id 0. Its head is
                        // a key-only Alphaschein carrying the row's Id.
                        ap.Kopf = new AlphascheinPoco { Id = poco.Id };
                        ap.PZN = reader.CheckForDBNull<int?>(_findEagerOrdinals.WePznOrdinal);
                        // Read with GetInt32 and no NULL check. For the fourth apm kind, wepID
                        // comes from an inner join on WareneingangPosition.
                        ap.ErwarteteAlphaPosWepId = reader.GetInt32(_findEagerOrdinals.WepIdOrdinal);
                        ap.Typ = reader.CheckForDBNull<decimal?>(_findEagerOrdinals.WepNrMengeOrdinal) > 0 ? "NR" : null;
                        ap.Bezeichnung = reader.CheckForDBNull<string>(_findEagerOrdinals.BezeichnungOverrideOrdinal) ?? "";
                        ap.MWSt = (MWStEnum)reader.CheckForDBNull<int>(_findEagerOrdinals.MWStOverrideOrdinal);
                        ap.FreigabeBemerkung = reader.CheckForDBNull<string>(_findEagerOrdinals.WepFreigabeBemerkungOrdinal) ?? "";
                    }
                    // apm.MWSt serves as the marker that the row joined an apm row. When it is
                    // NULL, the match fields keep their defaults.
                    if (reader.GetFieldValue<object>(_findEagerOrdinals.MWStOverrideOrdinal) != DBNull.Value)
                    {
                        // Matches einlesen
                        ap.Matches_Menge = reader.CheckForDBNull<decimal>(_findEagerOrdinals.WeMengeOrdinal);
                        ap.Matches_Wert = reader.CheckForDBNull<decimal?>(_findEagerOrdinals.WeWertOrdinal);
                        var dummy = reader.CheckForDBNull<decimal>(_findEagerOrdinals.WePreisMinOrdinal);
                        var WePreisMax = reader.CheckForDBNull<decimal>(_findEagerOrdinals.WePreisMaxOrdinal);
                        // E.g. matches at prices 9.50 and 10.00 give Matches_Preis 10.00; the
                        // minimum is read but not stored.
                        ap.Matches_Preis = WePreisMax; // Grund: Wenn mehrere Preise vorhanden sind, dann muss der Differenzenschutz aktiv werden. Er basiert auf demselben Wert wie PreisMax in der Positionstabelle.
                        var ChargeIstMin = reader.CheckForDBNull<string>(_findEagerOrdinals.ChargeWeMinOrdinal);
                        var ChargeIstMax = reader.CheckForDBNull<string>(_findEagerOrdinals.ChargeWeMaxOrdinal);
                        // A single batch across all matches is kept as it is; differing minimum
                        // and maximum batch strings, e.g. "A1" and "B7", become "mehrere".
                        ap.Matches_Charge = ChargeIstMin == ChargeIstMax ? ChargeIstMin : "mehrere";
                    }

                    // Every row's poco gets its own list holding at most this one position; the
                    // grouping step below gathers the lists of all rows of the same Alphaschein.
                    poco.AlphascheinPositionen = new List<AlphascheinPositionPoco>();
                    if (ap != null)
                    {
                        // After this, Matches_Menge equals Menge and Matches_Wert equals
                        // NettoWert. Such a position then yields no savings, and no difference in
                        // Matches_HabenDifferenz.
                        if (ap.IsNLPosition && ap.EvidenzVorschlaegeBearbeitet)
                        {
                            // Handling von NLPreisänderung. Die WE-Position ist diejenige, die auchtatsächlich eingebucht wird. Entweder über manuelles Matching und Freigabe
                            // oder über Sonderfall NLPreisänderung. Beim 2. Fall werden sowohl die Menge wie auch der Wert auf die Positionsmenge gesetzt.
                            // Das ist wichtig, wenn es danach Differenzensperre gibt, dann darf es die nicht geben, wenn der NL Preisänderungsfall vewendet wurde.
                            ap.Matches_Menge = ap.Menge;
                            ap.Matches_Wert = ap.NettoWert;
                        }

                        poco.AlphascheinPositionen.Add(ap);
                    }
                    else
                    {
                        if (poco.Typ != AlphascheinTyp.Manual)
                        {
                            // Only non-manual Alphascheine are logged. A manual one without
                            // positions is accepted silently and keeps an empty position list.
                            _logger.LogError($"Der Alphaschein mit Id {poco.Id} hatte keine Positionen was eigentlich nicht sein sollte.");
                        }
                    }
                });
            }

            // Holds one poco per Alphaschein, in order of first appearance in the query result,
            // which follows the ORDER BY on date, number and Id.
            var finalResultWithEvidenzen = new List<AlphascheinPoco>();

            // Alphascheine repariemn
            foreach (var alphascheinGroup in QueryResults.GroupBy(x => x, AlphascheinPoco.KeyEqComparer))
            {
                // The key is the first row's poco for this Alphaschein. It is reused as the result
                // object, and its position list is rebuilt from all rows of the group.
                var alphascheinGroupKey = alphascheinGroup.Key;
                decimal ersparnisse = 0;
                decimal ersparnisseNR = 0;

                // Rows are grouped by Id, match type, PZN and WareneingangPosition Id. A position
                // repeated on rows for several surcharges or evidence items collapses to one
                // entry, while its DisplayBelow rows and distinct expected rows stay separate.
                var alphaPositionGroup = alphascheinGroup
                    .SelectMany(x => x.AlphascheinPositionen)
                    .GroupBy(ap => (ap.Id, ap.MatchTyp, ap.PZN, ap.ErwarteteAlphaPosWepId))
                    .ToList();

                // Cleared before the positions of all rows are added back, so each row's
                // one-element list is discarded.
                alphascheinGroupKey.AlphascheinPositionen = new List<AlphascheinPositionPoco>();
                
                foreach (var positionGroup in alphaPositionGroup)
                {
                    // Für das Pos Objekt das 1. nehmen. Zuschläge der ersten Position überschreiben mit Zuschlägen der anderen Position aus den Gruppe
                    // Das ist für viele Matches pro AlphaschPosition notwendig, da ansonsten nur der 1. Zuschlag verwendet würde, der zur zugehörigen Match-PositionPoco
                    // gepasst hätte.
                    var alphaPositionPoco = positionGroup.First();
                    // The first row's object is kept as the position and receives the surcharges
                    // of every row in its group; e.g. two rows carrying surcharges X and Y give
                    // the kept position [X, Y].
                    alphaPositionPoco.Zuschlaege = positionGroup
                        .Where(ap => ap.Zuschlaege != null)
                        .SelectMany(ap => ap.Zuschlaege)
                        .ToList();

                    // Id 0 comes from the fourth apm kind. For positions with an Id, the order of
                    // Add calls follows the query's ORDER BY.
                    if (positionGroup.Key.Id != 0)  // Manuelle Positionen die auch keien Id haben, werden mit posInsertAt nacheinander eingefügt
                    {
                        // Expected positions that are not display rows get no display number and
                        // are placed through the caller's erwartetePosInsertAt callback.
                        if (alphaPositionPoco.IstErwarteteAlphaPos && alphaPositionPoco.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow)
                        {
                            alphaPositionPoco.PosNrAnzeige = "";
                            InsertPosition(alphascheinGroupKey, alphaPositionPoco, erwartetePosInsertAt);
                        }
                        else
                        {
                            if (alphaPositionPoco.IstDifferenz)
                            {
                                // Difference positions move to the front with PosNrSort -2 and no
                                // display number. Several of them end up in reverse order of
                                // appearance, because each is inserted at index 0.
                                alphaPositionPoco.PosNrSort = -2;
                                alphaPositionPoco.PosNrAnzeige = "";
                                alphascheinGroupKey.AlphascheinPositionen.Insert(0, alphaPositionPoco);
                            }
                            else
                            {
                                alphascheinGroupKey.AlphascheinPositionen.Add(alphaPositionPoco);
                                // DisplayBelow rows show an empty number but sort by the PosNr
                                // copied from their position, so they stay next to it.
                                alphaPositionPoco.PosNrAnzeige = alphaPositionPoco.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow ? "" : alphaPositionPoco.PosNr.ToString();
                                alphaPositionPoco.PosNrSort = alphaPositionPoco.PosNr;
                            }
                        }

                        // Stückfolgeevidenz ermitteln
                        alphaPositionPoco.StueckFolgeevidenz = pos2Evidenzen.GetValueOrDefault(alphaPositionPoco)?.Where(evidenz => evidenz.IstFolgeevidenz).Distinct(EvidenzPoco.KeyEqComparer).Sum(x => x.Menge) ?? 0;
                    }
                    else
                    {
                        // Positions with Id 0 always go through InsertPosition. StueckFolgeevidenz
                        // is computed only in the branch above, so they keep its default.
                        InsertPosition(alphascheinGroupKey, alphaPositionPoco, erwartetePosInsertAt);
                    }

                    // Savings apply only to positions with an Id and positive own and matched
                    // quantities. E.g. NettoWert 100, Menge 10 and Matches_Menge 5 give an
                    // expected 50, so a Matches_Wert of 55 records Ersparnisse 5. A Matches_Wert
                    // at or below 50 records nothing.
                    if (alphaPositionPoco.Matches_Menge > 0 && alphaPositionPoco.Id != 0 && alphaPositionPoco.Menge > 0) // Bei erwarteten Alphascheinpositionen ist dies NULL. Ansonsten nur bis aktuell vorhandene Menge berücksichtigen
                    {
                        // Bei Kursverlust: Ersparnisse für Positionen korrigieren. Wert kann in AlphascheinPosition größer sein als in AlphascheinMatch
                        var totalPreisFromMatches = alphaPositionPoco.NettoWert / alphaPositionPoco.Menge * alphaPositionPoco.Matches_Menge;
                        var alphaMatchesWert = alphaPositionPoco.Matches_Wert;
                        if (totalPreisFromMatches < alphaMatchesWert)
                        {
                            alphaPositionPoco.Ersparnisse = alphaMatchesWert - totalPreisFromMatches;
                            ersparnisse += alphaPositionPoco.Ersparnisse.Value;
                            // NR positions add their savings to both totals, so ErsparnisseNR is
                            // part of Ersparnisse.
                            if (alphaPositionPoco.Typ == "NR")
                            {
                                ersparnisseNR += alphaPositionPoco.Ersparnisse.Value;
                            }
                        }
                    }
                }

                // Pos is overwritten with the number of positions after grouping, differences and
                // expected positions included.
                if (alphascheinGroupKey.Typ == AlphascheinTyp.Manual)
                {
                    // Für manuelle Alphascheine wird die Position "ermittelt".
                    alphascheinGroupKey.Pos = alphascheinGroupKey.AlphascheinPositionen.Count();
                }

                // Head totals are sums over the rebuilt positions. The nullable Sum for
                // Matches_Wert skips positions whose value is null.
                alphascheinGroupKey.Matches_Menge = alphascheinGroupKey.AlphascheinPositionen.Sum(x => x.Matches_Menge);
                // NL positions with handled proposals count their NettoWert, or 0 when the head's
                // Wert is 0. All other positions count Matches_Wert.
                var alphaScheinGroupKeyMatchesWert = alphascheinGroupKey.AlphascheinPositionen.Sum(x => x.IsNLPosition && x.EvidenzVorschlaegeBearbeitet 
                    ? (alphascheinGroupKey.Wert == 0 ? 0 : x.NettoWert ) // der "Unterwert" darf den "Oberwert" nicht übersteigen
                    : x.Matches_Wert);
                // Surcharges count only for positions with positive Matches_Menge, and only when
                // IstAnwendbar; e.g. a matched position with applicable surcharges of 2 and 3 adds
                // 5.
                var alphaScheinGroupKeyMatchesWertZuschlaege = alphascheinGroupKey.AlphascheinPositionen
                    .Where(ap => ap.Matches_Menge > 0 && ap.Zuschlaege != null && ap.Zuschlaege.Any())
                    .SelectMany(ap => ap.Zuschlaege)
                    .Sum(z => z.IstAnwendbar ? z.NettoWert : 0);

                alphascheinGroupKey.Matches_Wert = alphaScheinGroupKeyMatchesWert + alphaScheinGroupKeyMatchesWertZuschlaege;

                // An Alphaschein shows a difference when any position's matched quantity differs
                // from its own, or its matched value differs from NettoWert plus savings. E.g.
                // NettoWert 100, Ersparnisse 5 and Matches_Wert 105 show none.
                alphascheinGroupKey.Matches_HabenDifferenz = alphascheinGroupKey.AlphascheinPositionen.Any(p => p.Matches_Menge != p.Menge
                    || (p.Matches_Wert ?? 0) != p.NettoWert + (p.Ersparnisse??0));

                alphascheinGroupKey.Ersparnisse = ersparnisse;
                alphascheinGroupKey.ErsparnisseNR = ersparnisseNR;
                alphascheinGroupKey.EvidenzVorschlaegeOffen = alphascheinGroupKey.AlphascheinPositionen.Any(ap => ap.EvidenzVorschlaegeOffen);
                // Handled proposals count only when no position has an open one, the same rule
                // used per position.
                alphascheinGroupKey.EvidenzVorschlaegeBearbeitet = !alphascheinGroupKey.EvidenzVorschlaegeOffen
                                                                  && alphascheinGroupKey.AlphascheinPositionen.Any(ap => ap.EvidenzVorschlaegeBearbeitet);

                finalResultWithEvidenzen.Add(alphascheinGroupKey);
            }

            foreach (var alphaschein in finalResultWithEvidenzen)
            {
                // Compaction runs after the totals are computed, so merging over-deliveries
                // changes only the position list, not the head sums.
                CreateCompactAlphaPoco(alphaschein);

                // Positionen die von NAV gekommen sind, müssen so sortiert werden wie eigentlich in der Datenbank gespeichert sind.
                // Weil das Query ordnet nach [PosNrSort]. Bei NAV (Manuelle Alphaschein) ist das nicht gegeben.
                if (alphaschein.Typ == AlphascheinTyp.Manual)
                {
                    // Ordering by Id replaces the query order for manual Alphascheine, which
                    // CreateCompactAlphaPoco has returned unchanged.
                    alphaschein.AlphascheinPositionen = alphaschein.AlphascheinPositionen.OrderBy(p => p.Id).ToList();
                }
            }

            return finalResultWithEvidenzen;
        }

        /// <summary>
        /// Places an expected position right after the index the callback returns, or at the end.
        /// With an index, the position goes behind that entry and takes its PosNr as sort value.
        /// Without one, it takes the last entry's PosNrSort plus 1, e.g. 8 after 7, or 1 on an
        /// empty list.
        /// </summary>
        private void InsertPosition(AlphascheinPoco alphaschein, AlphascheinPositionPoco erwarteteAlphascheinPosition, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> posInsertAt)
        {
            int pos;
            // A missing callback and a null result both become -1, meaning append, and a returned
            // -1 does the same. Any other index must be valid for the current list, or the indexer
            // throws.
            var posInsertAtIndex = posInsertAt?.Invoke(alphaschein.AlphascheinPositionen, erwarteteAlphascheinPosition) ?? -1;
            if (posInsertAtIndex != -1)
            {
                pos = alphaschein.AlphascheinPositionen[posInsertAtIndex].PosNr;
                alphaschein.AlphascheinPositionen.Insert(posInsertAtIndex + 1, erwarteteAlphascheinPosition);
            }
            else
            {
                pos = ((int?)alphaschein.AlphascheinPositionen.LastOrDefault()?.PosNrSort ?? 0) + 1;
                alphaschein.AlphascheinPositionen.Add(erwarteteAlphascheinPosition);
            }

            erwarteteAlphascheinPosition.PosNrSort = pos;
        }
        #endregion

        /// <summary>
        /// Sets or clears the approval of several Alphascheine in one statement, then copies the
        /// values onto the passed pocos. An empty sequence does nothing.
        /// </summary>
        public void UpdateFreigabe(IEnumerable<AlphascheinPoco> alphascheinToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            if (alphascheinToUpdate.Any())
            {
                // The Ids go into the IN list as literals, e.g. "12,15,40", so only the user and
                // the date are bound as parameters.
                var idsList = string.Join(",", alphascheinToUpdate.Select(a => a.Id.ToString()));

                var updateSql = "";
                // Setting an approval date also clears AlphascheinFreigabeAufgehoben_Id in the
                // database. Passing null clears the approval and leaves that column as it is.
                if (freigabeDatum != null)
                {
                    updateSql = "[AlphascheinFreigabeAufgehoben_Id] = NULL,";
                }

                using (var cmd = _cmdFactory.CreateOleDbCommand("Update [Alphaschein] Set " + updateSql + " [FreigegebenDurch_Id]=?, [FreigegebenAm]=? Where [Id] IN (" + idsList + ")"))
                {
                    cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                    cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);

                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = (object)freigegebenDurch?.Id ?? DBNull.Value;
                    // A null user or date writes NULL into its column.
                    cmd.Parameters["[FreigegebenAm]"].Value = (object)freigabeDatum ?? DBNull.Value;
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }

                // Only FreigegebenAm and FreigegebenDurch are copied back to the pocos; their
                // AlphascheinFreigabeAufgehoben reference stays as it was.
                foreach (var alphaPoco in alphascheinToUpdate)
                {
                    alphaPoco.FreigegebenAm = freigabeDatum;
                    alphaPoco.FreigegebenDurch = freigegebenDurch;
                }
            }
        }


        /// <summary>
        /// Writes only the two ReceivedAlph flags of one row. It throws when the statement does not
        /// change exactly one row, e.g. when the Id no longer exists.
        /// </summary>
        public void UpdateTlPosMatchFields(AlphascheinPoco poco)
        {
            using var cmd = _cmdFactory.CreateOleDbCommand(
                "Update [Alphaschein] SET [ReceivedAlphMatchesWertAlreadyUsed]=?, [ReceivedAlphHasMorePositions]=? WHERE [Id]=?");

            cmd.Parameters.Add("[ReceivedAlphMatchesWertAlreadyUsed]", OleDbType.Boolean);
            cmd.Parameters.Add("[ReceivedAlphHasMorePositions]", OleDbType.Boolean);
            cmd.Parameters["[ReceivedAlphMatchesWertAlreadyUsed]"].Value = poco.ReceivedAlphMatchesWertAlreadyUsed;
            cmd.Parameters["[ReceivedAlphHasMorePositions]"].Value = poco.ReceivedAlphHasMorePositions;

            // [Id] is added after the two flags because its marker comes last in the statement.
            cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
            cmd.Prepare();

            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new Exception("Der Alphaschein konnte über den Primary Key nicht in der DB aktualisiert werden.");
            }
        }

        /// <inheritdoc />
        public IEnumerable<AlphascheinPoco> FindByKeyFast(IEnumerable<AlphascheinPoco> primaryKeys, Boolean includeRelations)
        {
            // An empty key list returns an empty list without a query. Otherwise the Ids become
            // literals of an IN list; rows come back in database order, not key order, and missing
            // Ids are simply absent.
            if (!primaryKeys.Any()) return new List<AlphascheinPoco>();
            var idsList = string.Join(",", primaryKeys.Select(a => a.Id.ToString()));
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Select [Id], [Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Pos], [Menge], [Wert], [WertRechnung], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [ReceivedAlphMatchesWertAlreadyUsed], [ReceivedAlphHasMorePositions], [Tageslieferschein_Id], [Gutschrift_Id], [IstManuelleEvidenzPosition], [PosNrSAP], [IstDifferenz], [AlphascheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [Auftragsnummer], [LieferantenName], [RekoLieferant_Id], [LieferscheinIstRechnung], [HerausgeloestVon_Id], [HerausgeloestReduziertAusgangswert], [HerausloesenArt], [ExternalSystemRef] From [Alphaschein] Where Id IN (" + idsList + ")"))
            {
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <inheritdoc />
        public ICollection<AlphascheinPoco> FindByBelegnummer(string belegnummer, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis)
        {
            if (belegnummer == null)
            {
                throw new ArgumentNullException(nameof(belegnummer));
            }

            // The alias is added by replacing "[" with "a.[", the same way the constructor builds
            // _joinedSelectColumns.
            var alphaColumns = _defaultSelectColumns.Replace("[", "a.[");
            var whereClause = new WhereClause();

            // Registered before the shared filters; its callback supplies the value for the single
            // ? in this clause.
            whereClause.AddCNFClause("a.Belegnummer = ?", (collection) => AddBelegnummer(collection).Value = belegnummer);
            AddBaseCnfClauses(whereClause, rekoLieferanten, typen, null, von, bis);

            string selectSql =
                @"
SELECT " + alphaColumns + @"
FROM [Alphaschein] a
" + whereClause.GenerateSQL() + @"
";

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                whereClause.AddParameters(cmd);

                // Reads with the default layout and no relations, so only the Alphaschein columns
                // are filled and foreign keys stay key-only stubs.
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

        /// <summary>
        /// Works like FindByBelegnummer but filters on ExternalSystemRef; a null reference throws
        /// instead of querying for NULL.
        /// </summary>
        public ICollection<AlphascheinPoco> FindByExternalSystemRef(string externalSystemRef, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis)
        {
            if (externalSystemRef == null)
            {
                throw new ArgumentNullException(nameof(externalSystemRef));
            }

            var alphaColumns = _defaultSelectColumns.Replace("[", "a.[");
            var whereClause = new WhereClause();

            whereClause.AddCNFClause("a.ExternalSystemRef = ?", (collection) => AddExternalSystemRef(collection).Value = externalSystemRef);
            AddBaseCnfClauses(whereClause, rekoLieferanten, typen, null, von, bis);

            string selectSql =
                @"
SELECT " + alphaColumns + @"
FROM [Alphaschein] a
" + whereClause.GenerateSQL() + @"
";

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                whereClause.AddParameters(cmd);

                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

        /// <inheritdoc />
        public ICollection<AlphascheinPoco> FindExpectedFor(WareneingangPoco wareneingang, bool? freigegeben)
        {
            // Typ is fixed to the literal 0, and only the approval filter is optional; both
            // clauses are plain SQL text without markers.
            var whereClause = new WhereClause();
            whereClause.AddCNFClause("a.[Typ] = 0", null);
            if (freigegeben is { } freigeg)
            {
                if (freigeg)
                {
                    whereClause.AddCNFClause("a.[FreigegebenAm] IS NOT NULL", null);
                }
                else
                {
                    whereClause.AddCNFClause("a.[FreigegebenAm] IS NULL", null);
                }
            }

            var alphaColumns = _defaultSelectColumns.Replace("[", "a.[");
            // The CTE selects every match of the given Wareneingang's positions. One UNION branch
            // collects Alphascheine matched directly through Alphaschein_Id, the other those
            // matched through one of their positions. UNION removes Alphascheine found both ways.
            string selectSql =
                @"
WITH match_cte
as
(
  SELECT am.*
  FROM AlphascheinMatch am
    INNER JOIN WareneingangPosition wep on am.WareneingangPosition_Id = wep.Id
  WHERE wep.Kopf_Id = ?
)

SELECT DISTINCT " + alphaColumns + @"
FROM Alphaschein a
  INNER JOIN match_cte m on m.Alphaschein_Id = a.Id AND m.AlphascheinPosition_Id IS NULL
" + whereClause.GenerateSQL() + @"

UNION

SELECT DISTINCT " + alphaColumns + @"
FROM Alphaschein a
  INNER JOIN AlphascheinPosition ap on ap.Kopf_Id = a.Id
  INNER JOIN match_cte m on m.AlphascheinPosition_Id = ap.Id
" + whereClause.GenerateSQL() + @"
";

            // The WHERE text appears in both branches. This works with one bound parameter only
            // because these clauses contain no markers; a parameterized clause would need its
            // values bound twice, after the CTE's.
            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                // The only ? in the statement is the Wareneingang Id inside the CTE.
                WareneingangDao.AddId(cmd.Parameters).Value = wareneingang.Id;                

                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }


        /// <summary>
        /// Extends the given keys with every Alphaschein that shares a FreigegebenNummer with one
        /// of them. The result holds key-only pocos, each Id once. An empty input returns an empty
        /// list without a query.
        /// </summary>
        public ICollection<AlphascheinPoco> FindKeysSammelfreigabe(ICollection<AlphascheinPoco> primaryKeys)
        {
            var result = new List<AlphascheinPoco>();

            if (!primaryKeys.Any())
            {
                return result;
            }

            var selectParams = string.Join(",", primaryKeys.Select(k => "?"));


            // Input Ids always come back through the first branch, even without a
            // FreigegebenNummer. Rows with NULL FreigegebenNummer join nothing in the second
            // branch, because NULL never equals NULL in SQL. E.g. keys 1 and 2 with numbers 7 and
            // NULL return 1, 2 and every other Id with number 7.
            string selectSql =
                $@"
WITH FilteredAlphascheine AS ( 
  SELECT Id, FreigegebenNummer 
  FROM Alphaschein a 
  WHERE Id in ({selectParams})
) 
SELECT Id
FROM FilteredAlphascheine a
UNION
SELECT b.Id
FROM FilteredAlphascheine a
JOIN Alphaschein b on a.FreigegebenNummer = b.FreigegebenNummer";


            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                // One Id parameter per key, in collection order, matching the ? markers of the IN
                // list.
                foreach (var key in primaryKeys)
                {
                    AddId(cmd.Parameters).Value = key.Id;
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var alphaColumn = new AlphascheinPoco()
                        {
                            Id  = reader.GetFieldValue<Int32>(0),
                            IsKeyOnly = true
                        };
                        result.Add(alphaColumn);
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the first row read among Alphascheine that have an [AlphascheinBestellung] row
        /// with the given number, or null. A null number binds DBNull, and "BestellNummer = NULL"
        /// matches nothing.
        /// </summary>
        public AlphascheinPoco FindEarliestByBestellnummer(string bestellnummer)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Select [Id], [Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Pos], [Menge], [Wert], [WertRechnung], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [ReceivedAlphMatchesWertAlreadyUsed], [ReceivedAlphHasMorePositions], [Tageslieferschein_Id], [Gutschrift_Id], [IstManuelleEvidenzPosition], [PosNrSAP], [IstDifferenz], [AlphascheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [Auftragsnummer], [LieferantenName], [RekoLieferant_Id], [LieferscheinIstRechnung], [HerausgeloestVon_Id], [HerausgeloestReduziertAusgangswert], [HerausloesenArt], [ExternalSystemRef] From [Alphaschein]
 Where EXISTS (SELECT * FROM [AlphascheinBestellung] ab WHERE ab.Kopf_Id = Alphaschein.Id AND ab.BestellNummer = ?)"))
            {
                AlphascheinBestellungDao.AddBestellnummer(cmd.Parameters).Value = (Object)bestellnummer ?? DBNull.Value;

                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals).FirstOrDefault();
            }
        }

        /// <summary>
        /// Draws the next value of the FreigegebenNummerSequence database sequence; every call
        /// consumes a number, even if the caller never stores it.
        /// </summary>
        public Int32 GetNextFreigegebenNummer()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"SELECT NEXT VALUE FOR FreigegebenNummerSequence"))
            {
                var result = cmd.ExecuteScalar();
                // ExecuteScalar returns the value as an object; Convert.ToInt32 turns any numeric
                // type into an int and throws if the value does not fit.
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Counts Alphascheine per supplier and type under the shared filters, one tuple per group.
        /// </summary>
        public ICollection<(ArchiveNodePoco RekoLieferant, AlphascheinTyp Typ, int Anzahl)> Count(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, Boolean? freigegeben, DateTime? von, DateTime? bis)
        {
            var whereClause = new WhereClause();
            // Without a supplier, rows lacking one are excluded explicitly. This keeps the
            // GetFieldValue<Int32> read of column 0 below from meeting a NULL; with a supplier,
            // the shared filter already narrows to that Id.
            if (rekoLieferant == null)
            {
                whereClause.AddCNFClause("RekoLieferant_Id IS NOT NULL", null);
            }
            AddBaseCnfClauses(whereClause, new[] { rekoLieferant }, typen, freigegeben, von, bis);

            string selectSql =
                @"
SELECT RekoLieferant_Id, Typ, count(*) FROM Alphaschein a
  " + whereClause.GenerateSQL() + @"
  GROUP BY RekoLieferant_Id, Typ 
";

            var result = new List<(ArchiveNodePoco rekoLieferant, AlphascheinTyp typ, Int32 anzahl)>();

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectSql))
            {
                whereClause.AddParameters(cmd);                
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var rekoLieferantPoco = new ArchiveNodePoco()
                        {
                            Id = reader.GetFieldValue<Int32>(0),
                            IsKeyOnly = true
                        };
                        // Columns are read by position: 0 supplier Id, 1 type, 2 count.
                        result.Add((rekoLieferantPoco, (AlphascheinTyp)reader.GetFieldValue<Int32>(1), reader.GetFieldValue<Int32>(2)));
                    }
            }
            return result;
        }

        /// <summary>
        /// Lists Alphascheine split from the given one, leaving out those whose supplier is the
        /// archive node with SystemGuid ArchiveTreeService.PapierkorbGuid.
        /// </summary>
        public ICollection<AlphascheinPoco> FindHerausgeloestVon(AlphascheinPoco quelle)
        {
            var poco = new AlphascheinPoco
            {
                HerausgeloestVon = quelle,
            };

            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(false) + " From " + SelectTables(false) + @"
 Where " + TableQualifier + @".[HerausgeloestVon_Id]=?
 AND " + TableQualifier + ".[RekoLieferant_Id] NOT IN \r\n(\r\n SELECT a.[Id]\r\n FROM ArchiveNode a\r\n WHERE a.[SystemGuid] = ?\r\n)"))
            {
                // Markers bind in order: first the source Alphaschein Id, then the Guid for the
                // NOT IN subquery.
                cmd.Parameters.Add("[HerausgeloestVon_Id]", OleDbType.Integer).Value = (object)poco.HerausgeloestVon?.Id ?? DBNull.Value;
                // Rows with a NULL RekoLieferant_Id are also left out whenever the subquery finds
                // a node, since NULL NOT IN a non-empty list is not true in SQL.
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid).Value = ArchiveTreeService.PapierkorbGuid.Guid;

                return ReadAllFromCmd(cmd, false, null);

            }
        }

        /// <summary>
        /// Ordinals of the columns of [Alphaschein] in a result set.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Each field holds the result-set index of one column, or null when the query does not
            /// select it; ReaderToPoco skips null ones.
            /// </summary>
            public int? Id;
            public int? Typ;
            public int? Belegnummer;
            public int? Belegdatum;
            public int? Vertriebsweg_Id;
            public int? Pos;
            public int? Menge;
            public int? Wert;
            public int? WertRechnung;
            public int? Auftragsart;
            public int? FreigegebenDurch_Id;
            public int? FreigegebenAm;
            public int? FreigegebenNummer;
            public int? FreigabeBemerkung;
            public int? ReceivedAlphMatchesWertAlreadyUsed;
            public int? ReceivedAlphHasMorePositions;
            public int? Tageslieferschein_Id;
            public int? Gutschrift_Id;
            public int? IstManuelleEvidenzPosition;
            public int? PosNrSAP;
            public int? IstDifferenz;
            public int? AlphascheinFreigabeAufgehoben_Id;
            public int? IstDifferenzBuchungsdaten;
            public int? Auftragsnummer;
            public int? LieferantenName;
            public int? RekoLieferant_Id;
            public int? LieferscheinIstRechnung;
            public int? HerausgeloestVon_Id;
            public int? HerausgeloestReduziertAusgangswert;
            public int? HerausloesenArt;
            public int? ExternalSystemRef;

            /// <summary>
            /// Builds a new array on each access, so MaxOrdinal and MinOrdinal each allocate. Max
            /// and Min over int? ignore nulls and return null only when every field is null, which
            /// the callers turn into -1.
            /// </summary>
            private int?[] AllOrdinals => new int?[]
            {
                Id, Typ, Belegnummer, Belegdatum, Vertriebsweg_Id, Pos, Menge, Wert, WertRechnung, Auftragsart,
                FreigegebenDurch_Id, FreigegebenAm, FreigegebenNummer, FreigabeBemerkung, ReceivedAlphMatchesWertAlreadyUsed,
                ReceivedAlphHasMorePositions, Tageslieferschein_Id, Gutschrift_Id, IstManuelleEvidenzPosition, PosNrSAP,
                IstDifferenz, AlphascheinFreigabeAufgehoben_Id, IstDifferenzBuchungsdaten, Auftragsnummer, LieferantenName,
                RekoLieferant_Id, LieferscheinIstRechnung, HerausgeloestVon_Id, HerausgeloestReduziertAusgangswert,
                HerausloesenArt, ExternalSystemRef
            };

            /// <summary>
            /// The highest ordinal in use, or -1 if none is set.
            /// </summary>
            public int MaxOrdinal => AllOrdinals.Max() ?? -1;

            /// <summary>
            /// The lowest ordinal in use, or -1 if none is set.
            /// </summary>
            public int MinOrdinal => AllOrdinals.Min() ?? -1;
        }

        /// <summary>
        /// Result-set layout of the FindEager query: the column lists of this DAO and four related
        /// DAOs laid end to end, followed by eighteen single-column ordinals for the computed
        /// columns. It is built once per DAO instance and cached in _findEagerOrdinals.
        /// </summary>
        private readonly struct FindEagerOrdinals
        {
            public readonly string AlphaColumns;
            public readonly string AlphaPositionColumns;
            public readonly string EvidenzColumns;
            public readonly string AlphaPosZuschlaegeColumns;
            public readonly string FreigabeUserColumns;
            public readonly ColumnOrdinals AlphaOrdinals;
            public readonly AlphascheinPositionDao.ColumnOrdinals AlphaPositionOrdinals;
            public readonly EvidenzDao.ColumnOrdinals EvidenzOrdinals;
            public readonly AlphascheinPositionZuschlagDao.ColumnOrdinals AlphascheinPosZuschlaegeOrdinals;
            public readonly UserDao.ColumnOrdinals UserOrdinals;
            /// <summary>
            /// Last ordinal of the DAO blocks. Besides anchoring the computed columns, its default
            /// of 0 marks an unbuilt struct in FindEager.
            /// </summary>
            public readonly int LastDaoReaderOrdinal;
            public readonly int EigeneDokumenteOrdinal;
            public readonly int ApmTypOrdinal;
            public readonly int ApmMatchArtOrdinal;
            public readonly int BezeichnungOverrideOrdinal;
            public readonly int MWStOverrideOrdinal;
            public readonly int WeMengeOrdinal;
            public readonly int WeWertOrdinal;
            public readonly int WePreisMinOrdinal;
            public readonly int WePreisMaxOrdinal;
            public readonly int ChargeWeMinOrdinal;
            public readonly int ChargeWeMaxOrdinal;
            public readonly int WePznOrdinal;
            public readonly int WepIdOrdinal;
            public readonly int WepPosNrOrdinal;
            public readonly int WepNrMengeOrdinal;
            public readonly int WepFreigabeBemerkungOrdinal;
            public readonly int EvidenzVorschlagOrdinal;
            public readonly int EvidenzBearbeitetOrdinal;

            public FindEagerOrdinals(AlphascheinDao dao)
            {
                // Each DAO's column list is prefixed with its alias in the FindEager SQL: a, ap,
                // e, apZu and freigabeUser.
                AlphaColumns = _defaultSelectColumns.Replace("[", "a.[");
                AlphaPositionColumns = dao._alphascheinPositionDao.DefaultSelectColumns.Replace("[", "ap.[");
                EvidenzColumns = dao._evidenzDao.DefaultSelectColumns.Replace("[", "e.[");
                AlphaPosZuschlaegeColumns = dao._alphascheinPositionZuschlagDao.DefaultSelectColumns.Replace("[", "apZu.[");
                FreigabeUserColumns = dao._userDao.DefaultSelectColumns.Replace("[", "freigabeUser.[");

                AlphaOrdinals = dao._defaultSelectColumnsOrdinals;
                // Each block starts right after the previous one: the Alphaschein columns take 0
                // to 30, so position columns begin at 31, and evidence starts after the last
                // position ordinal. Changing this order without the SELECT list shifts every later
                // ordinal.
                AlphaPositionOrdinals = dao._alphascheinPositionDao.GetOrdinals(AlphaOrdinals.MaxOrdinal + 1);
                EvidenzOrdinals = dao._evidenzDao.GetOrdinals(AlphaPositionOrdinals.MaxOrdinal + 1);
                AlphascheinPosZuschlaegeOrdinals = dao._alphascheinPositionZuschlagDao.GetOrdinals(EvidenzOrdinals.MaxOrdinal + 1);
                UserOrdinals = dao._userDao.GetOrdinals(AlphascheinPosZuschlaegeOrdinals.MaxOrdinal + 1);

                // The computed columns follow in SELECT order, each one ordinal after the
                // previous, starting right after the user block.
                LastDaoReaderOrdinal = UserOrdinals.MaxOrdinal;
                EigeneDokumenteOrdinal = LastDaoReaderOrdinal + 1;
                ApmTypOrdinal = EigeneDokumenteOrdinal + 1;
                ApmMatchArtOrdinal = ApmTypOrdinal + 1;
                BezeichnungOverrideOrdinal = ApmMatchArtOrdinal + 1;
                MWStOverrideOrdinal = BezeichnungOverrideOrdinal + 1;
                WeMengeOrdinal = MWStOverrideOrdinal + 1;
                WeWertOrdinal = WeMengeOrdinal + 1;
                WePreisMinOrdinal = WeWertOrdinal + 1;
                WePreisMaxOrdinal = WePreisMinOrdinal + 1;
                ChargeWeMinOrdinal = WePreisMaxOrdinal + 1;
                ChargeWeMaxOrdinal = ChargeWeMinOrdinal + 1;
                WePznOrdinal = ChargeWeMaxOrdinal + 1;
                WepIdOrdinal = WePznOrdinal + 1;
                WepPosNrOrdinal = WepIdOrdinal + 1;
                WepNrMengeOrdinal = WepPosNrOrdinal + 1;
                WepFreigabeBemerkungOrdinal = WepNrMengeOrdinal + 1;
                EvidenzVorschlagOrdinal = WepFreigabeBemerkungOrdinal + 1;
                EvidenzBearbeitetOrdinal = EvidenzVorschlagOrdinal + 1;
            }
        }
    }
}
