/*
 * Reads and writes rows of the Tageslieferschein table through OLE DB commands made by the
 * injected factory, and maps each row to a TageslieferscheinPoco by fixed column ordinals. Plain
 * reads build SELECT text and hand the reader to ReadAllFromCmd, which calls ReaderToPoco for each
 * row. Writes bind positional ? parameters in the exact order of the column list. The FindEager
 * queries join Alphaschein, match, surcharge and user rows into one flat result, then group it per
 * note in memory to compute match totals, approval flags and synthetic surcharge lines. The
 * Sammelfreigabe helpers widen a set of keys through shared FreigegebenNummer values and Storno
 * links before approval columns are updated. The lazily injected sibling DAOs must be set by the
 * container before any eager query runs.
 */
using System.Collections.Generic;
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Unity;
using Unity.Interception.Utilities;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Data Access Object für Class TageslieferscheinPoco, Tabelle Tageslieferschein
    /// </summary>
    public sealed class TageslieferscheinDao : DaoBaseRange<TageslieferscheinPoco, TageslieferscheinDao.ColumnOrdinals>, ITageslieferscheinDao
    {
        #region Constants

        /// <summary>
        /// Bracketed table name used by the generic reads. The write statements spell
        /// [Tageslieferschein] out literally, so renaming the table means changing both places.
        /// </summary>
        private const string _table = "[Tageslieferschein]";
        /// <summary>
        /// Set once in the constructor to the alias tag. FindEager_Internal, AddBaseCnfClauses and
        /// Count write the same alias directly into their SQL, so this value and those literals
        /// must stay equal.
        /// </summary>
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here defines the positions in _defaultSelectColumnsOrdinals, with Id at
        /// 0 and RekoLieferant_Id at 24. Adding or moving a column needs the same change there, in
        /// ColumnOrdinals, in ReaderToPoco and in the insert and update statements, or reads will
        /// take values from the wrong columns.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [Kopf_Id], [IstDifferenz], [IstManuelleEvidenzPosition], [AlphascheinFreigabeAufgehoben_Id], [TageslieferscheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonTageslieferscheinBelegnummer], [StornoVonTageslieferschein_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id]";
        /// <summary>
        /// Built in the constructor by putting the alias before every opening bracket, so [Id]
        /// becomes tag.[Id] and [Typ] becomes tag.[Typ].
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Filled through the out parameter of GetJoinedOrdinals in the constructor. With the
        /// default ordinals it is 24.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Number of keys DoFindByKey takes per batch. Each key inside a batch is still read by its
        /// own query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        #endregion Constants

        #region Properties

        /// <summary>
        /// Exposes the bracketed table name to the base DAO contract.
        /// </summary>
        public override string Table
        {
            get { return _table; }
        }

        public override string TableQualifier
        {
            // Returns the alias set in the constructor. FindOneByKey and the FindByFKey methods
            // use it to qualify their WHERE columns.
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

        #endregion Properties

        #region Column-Parameters

        // Note: These parameters are static, because they may be needed outside of the DAO when doing Manual-Queries
        // (for Performance or whatever reasons). These Helper methods must therefore stay at the expected place.
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Each Add* helper registers one parameter with the column's OLE DB type and size, and
            // returns it so the caller can set Value. The name defaults to the bracketed column
            // name, but OLE DB binds ? markers by position, so callers must add helpers in the
            // order of the placeholders.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        }

        internal static OleDbParameter AddBelegnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Size 255 matches the Belegnummer parameter in the insert and update statements.
            // StornoVonTageslieferscheinBelegnummer uses the same size.
            return dbParams.Add(paramName ?? "[Belegnummer]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddBelegdatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Belegdatum]", OleDbType.Date);
        }

        internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Decimal parameters need Precision 15 and Scale 2 set on the parameter object, which
            // the short Add overload cannot do. The largest value of that shape is
            // 9999999999999.99: 13 digits before the point and 2 after.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddWertMWSt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertMWSt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddWertBrutto(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertBrutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddAuftragsart(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Auftragsart]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFreigegebenDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFreigegebenAm(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenAm]", OleDbType.Date);
        }

        internal static OleDbParameter AddFreigegebenNummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigegebenNummer]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFreigabeBemerkung(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The remark text is sized at 1000 characters, four times the document number fields.
            return dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
        }

        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddIstDifferenz(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Boolean columns take no size. IstDifferenz, IstManuelleEvidenzPosition,
            // IstDifferenzBuchungsdaten, IsStorno and ReceivedMatchesWertAlreadyUsed all use this
            // shape.
            return dbParams.Add(paramName ?? "[IstDifferenz]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddIstManuelleEvidenzPosition(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstManuelleEvidenzPosition]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddAlphascheinFreigabeAufgehoben_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Foreign key columns are plain Integer parameters. The write paths bind DBNull.Value
            // here when the referenced POCO is null.
            return dbParams.Add(paramName ?? "[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTageslieferscheinFreigabeAufgehoben_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddIstDifferenzBuchungsdaten(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddStorniertAm(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StorniertAm]", OleDbType.Date);
        }

        internal static OleDbParameter AddIsStorno(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IsStorno]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddStornoVonTageslieferscheinBelegnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StornoVonTageslieferscheinBelegnummer]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddStornoVonTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StornoVonTageslieferschein_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddReceivedMatchesWertAlreadyUsed(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
        }

        #endregion Column-Parameters

        #region DAOBase

        /// <summary>
        /// Ordinals for the default select list, handed to the base class when rows are read
        /// without custom columns.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals
        {
            get { return _defaultSelectColumnsOrdinals; }
        }

        /// <summary>
        /// Computed on each access from the ordinals struct; 24 for the default list.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

        public Action<OleDbDataReader, TageslieferscheinPoco, IntPtr> JoinedSelectReading { get; }

        #endregion DAOBase

        /// <summary>
        /// Maps each column of _defaultSelectColumns to its reader position, 0 to 24.
        /// FindEager_Internal starts the joined Alphaschein block at MaxOrdinal + 1, which is 25,
        /// so these values also fix where every following table's columns begin.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Typ = 1,
            Belegnummer = 2,
            Belegdatum = 3,
            Vertriebsweg_Id = 4,
            Wert = 5,
            WertMWSt = 6,
            WertBrutto = 7,
            Auftragsart = 8,
            FreigegebenDurch_Id = 9,
            FreigegebenAm = 10,
            FreigegebenNummer = 11,
            FreigabeBemerkung = 12,
            Kopf_Id = 13,
            IstDifferenz = 14,
            IstManuelleEvidenzPosition = 15,
            AlphascheinFreigabeAufgehoben_Id = 16,
            TageslieferscheinFreigabeAufgehoben_Id = 17,
            IstDifferenzBuchungsdaten = 18,
            StorniertAm = 19,
            IsStorno = 20,
            StornoVonTageslieferscheinBelegnummer = 21,
            StornoVonTageslieferschein_Id = 22,
            ReceivedMatchesWertAlreadyUsed = 23,
            RekoLieferant_Id = 24,
        };

        #region C'tors (default, factories)

        /// <summary>
        /// Creates every command this DAO executes; assigned once from the constructor argument.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// A null factory is rejected at once. Order matters: _tableQualifier must be set before
        /// _joinedSelectTables and _joinedSelectColumns read it through TableQualifier, or both
        /// would be built without the alias.
        /// </summary>
        public TageslieferscheinDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            if (oleDbCmdFactory == null) throw new ArgumentNullException("oleDbCmdFactory");
            _cmdFactory = oleDbCmdFactory;
            _tableQualifier = string.Intern("tag");
            // Yields [Tageslieferschein] tag for use in FROM clauses.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal); // setzt _defaultJoinedSelectMaxOrdinal auf das höchste Ordinal

            JoinedSelectReading = null;
        }

        /// <summary>
        /// Berechnet die Ordinals für JoinedSelect. <paramref name="maxOrdinal"/> erhält das höchste Ordinal der Spalten.
        /// Derzeit werden keine Ordinals für Relationen geliefert, daher ist das Ergebnis immer null.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// TageslieferscheinMatchDao dependency with setter injection to avoid cyclic dependencies.
        /// </summary>
        TageslieferscheinMatchDao _tageslieferscheinMatchDao => (TageslieferscheinMatchDao)TageslieferscheinMatchDaoLazy.Value;

        /// <summary>
        /// The container fills this property after construction because of the Dependency
        /// attribute. The Lazy wrapper delays resolving the match DAO until the first eager read
        /// needs it. The private accessor casts the value to the concrete class, so any other
        /// ITageslieferscheinMatchDao implementation fails there with an InvalidCastException.
        /// </summary>
        [Dependency]
        public Lazy<ITageslieferscheinMatchDao> TageslieferscheinMatchDaoLazy { get; set; }

        /// <summary>
        /// AlphascheinDao dependency with setter injection to avoid cyclic dependencies.
        /// </summary>
        AlphascheinDao _alphascheinDao => (AlphascheinDao)AlphascheinDaoLazy.Value;

        /// <summary>
        /// FindEager_Internal uses this DAO for the ordinals, column list and row mapping of both
        /// Alphaschein joins, ak and akm. The accessor casts to the concrete AlphascheinDao.
        /// </summary>
        [Dependency]
        public Lazy<IAlphascheinDao> AlphascheinDaoLazy { get; set; }

        /// <summary>
        /// AlphascheinPositionZuschlagDao dependency with setter injection to avoid cyclic dependencies.
        /// </summary>
        AlphascheinPositionZuschlagDao _alphascheinPositionZuschlagDao => (AlphascheinPositionZuschlagDao)AlphascheinPositionZuschlagDaoLazy.Value;

        /// <summary>
        /// Supplies ordinals, columns and row mapping for the apz join in FindEager_Internal.
        /// </summary>
        [Dependency]
        public Lazy<IAlphascheinPositionZuschlagDao> AlphascheinPositionZuschlagDaoLazy { get; set; }

        /// <summary>
        /// UserDao dependency with setter injection to avoid cyclic dependencies.
        /// </summary>
        UserDao _userDao => (UserDao)UserDaoLazy.Value;

        /// <summary>
        /// Used three times in FindEager_Internal, for the ut, u and uz user joins, each with its
        /// own block of ordinals.
        /// </summary>
        [Dependency]
        public Lazy<IUserDao> UserDaoLazy { get; set; }
        #endregion C'tors (default, factories)

        #region Reading

        /// <summary>
        /// Reads every row. The SQL has no WHERE clause, so the cost grows with the whole table.
        /// The command is disposed once the list has been built.
        /// </summary>
        protected override ICollection<TageslieferscheinPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Looks up one row by poco.Id alone; the argument's other fields are ignored.
        /// SingleOrDefault gives null when no row exists and throws if several rows came back for
        /// one Id.
        /// </summary>
        public override TageslieferscheinPoco FindOneByKey(TageslieferscheinPoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                // Only the Id is bound, and it is compared with the aliased Id column.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Vermeidung von OR-Statements, da diese schnell die SQL-Grenzen sprengen können bei vielen Keys
        /// So sollte es klappen für beliebige Key-Mengen
        /// </summary>
        protected override ICollection<TageslieferscheinPoco> DoFindByKey(IEnumerable<TageslieferscheinPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<TageslieferscheinPoco>();
            // Batch splits the keys into groups of 500, but each key is still sent as its own
            // FindOneByKey query, so N keys cost N round trips. The output follows the input
            // order, and a key with no row adds a null entry.
            var batches = primaryKeys.Batch(_findByKeyBatchSize);
            foreach (var batch in batches)
            {
                foreach (var primaryKey in batch)
                {
                    result.Add(FindOneByKey(primaryKey, includeRelations));
                }
            }
            return result;
        }

        /// <summary>
        /// Each FindByFKey method copies the foreign key into a fresh POCO and reads its Id back,
        /// binding DBNull.Value when the key object is null. The rows come back through
        /// ReadAllFromCmd with the chosen relation mode.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { Vertriebsweg = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Vertriebsweg_Id]=?"))
            {
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = transitObject.Vertriebsweg?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, keyed on the approving user's Id.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { FreigegebenDurch = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[FreigegebenDurch_Id]=?"))
            {
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = transitObject.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Kopf refers to a RechnungPoco; only its Id is bound.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { Kopf = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Kopf_Id]=?"))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = transitObject.Kopf?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { AlphascheinFreigabeAufgehoben = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[AlphascheinFreigabeAufgehoben_Id]=?"))
            {
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = transitObject.AlphascheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// The parameter is a TageslieferscheinPoco because this foreign key points back into the
        /// same table.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { TageslieferscheinFreigabeAufgehoben = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[TageslieferscheinFreigabeAufgehoben_Id]=?"))
            {
                cmd.Parameters.Add("[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = transitObject.TageslieferscheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Returns the rows whose StornoVonTageslieferschein_Id equals the given note's Id.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyStornoVonTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { StornoVonTageslieferschein = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[StornoVonTageslieferschein_Id]=?"))
            {
                cmd.Parameters.Add("[StornoVonTageslieferschein_Id]", OleDbType.Integer).Value = transitObject.StornoVonTageslieferschein?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// RekoLieferant is an ArchiveNodePoco; only its Id is used.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            var transitObject = new TageslieferscheinPoco { RekoLieferant = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[RekoLieferant_Id]=?"))
            {
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = transitObject.RekoLieferant?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Runs the command and maps each row with ReaderToPoco using the given ordinals.
        /// readCustomColumns then reads any extra columns, and the finished list goes through
        /// ReadAllFromCmdPostProcessRelations. Rows for which ReaderToPoco returns null are
        /// skipped.
        /// </summary>
        protected override List<TageslieferscheinPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, TageslieferscheinPoco, int> readCustomColumns = null)
        {
            var result = new List<TageslieferscheinPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // Evaluated once per command, before the first row. It also yields
                // maxJoinedOrdinal for the custom-column callback.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxJoinedOrdinal);
                while (reader.Read())
                {
                    TageslieferscheinPoco poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinals != null)
                        {
                            // joined objects reading
                            JoinedSelectReading(reader, poco, (IntPtr)joinedOrdinals);
                        }

                        // readCustomColumns receives the highest ordinal used by the mapped
                        // columns, so a custom query's extra columns start at maxJoinedOrdinal +
                        // 1. With the default ordinals that is 25.
                        readCustomColumns?.Invoke(reader, poco, maxJoinedOrdinal);

                        result.Add(poco);
                    }
                }
            }

            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Returns a new <see cref="TageslieferscheinPoco" /> based on the current reader position, reading all fields of the Poco
        /// </summary>
        protected override TageslieferscheinPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Builds one POCO from the current row and reads only columns whose ordinal is set, so
            // a partial ColumnOrdinals leaves the other properties at their defaults. Non-nullable
            // columns are read with GetFieldValue and expect a value. Nullable columns and strings
            // go through CheckForDBNull.
            var result = new TageslieferscheinPoco();
            // Each foreign key starts as a key-only placeholder whose Id is filled below, and a
            // NULL column replaces the placeholder with null. If the ordinal for that column is
            // unset, the placeholder stays with its default Id.
            result.Vertriebsweg = new VertriebswegPoco { IsKeyOnly = true };
            result.FreigegebenDurch = new UserPoco { IsKeyOnly = true };
            result.Kopf = new RechnungPoco { IsKeyOnly = true };
            result.AlphascheinFreigabeAufgehoben = new AlphascheinPoco { IsKeyOnly = true };
            result.TageslieferscheinFreigabeAufgehoben = new TageslieferscheinPoco { IsKeyOnly = true };
            result.StornoVonTageslieferschein = new TageslieferscheinPoco { IsKeyOnly = true };
            result.RekoLieferant = new ArchiveNodePoco { IsKeyOnly = true };
            if (ordinals.Id != null)
            {
                result.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            if (ordinals.Typ != null)
            {
                // The integer is cast to the enum without a range check, so an unknown stored
                // value yields an undefined enum value rather than an error.
                result.Typ = (TageslieferscheinTyp)reader.GetFieldValue<Int32>(ordinals.Typ.Value);
            }
            if (ordinals.Belegnummer != null)
            {
                result.Belegnummer = reader.CheckForDBNull<String>(ordinals.Belegnummer.Value);
            }
            if (ordinals.Belegdatum != null)
            {
                result.Belegdatum = reader.GetFieldValue<DateTime>(ordinals.Belegdatum.Value);
            }
            if (ordinals.Vertriebsweg_Id != null && result.Vertriebsweg != null)
            {
                // GetValue returns DBNull.Value for SQL NULL. The unboxing cast to Int32 below
                // requires the column to arrive as a 32-bit integer.
                object testValue = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.Vertriebsweg.Id = (Int32)testValue;
                }
                else
                {
                    result.Vertriebsweg = null;
                }
            }
            if (ordinals.Wert != null)
            {
                // Wert is read as a non-nullable Decimal, while WertMWSt and WertBrutto below may
                // be NULL.
                result.Wert = reader.GetFieldValue<Decimal>(ordinals.Wert.Value);
            }
            if (ordinals.WertMWSt != null)
            {
                result.WertMWSt = reader.CheckForDBNull<Decimal?>(ordinals.WertMWSt.Value);
            }
            if (ordinals.WertBrutto != null)
            {
                result.WertBrutto = reader.CheckForDBNull<Decimal?>(ordinals.WertBrutto.Value);
            }
            if (ordinals.Auftragsart != null)
            {
                // Auftragsart is cast to RechnungAuftragsartEnum and, like Typ, is not validated.
                result.Auftragsart = (RechnungAuftragsartEnum)reader.GetFieldValue<Int32>(ordinals.Auftragsart.Value);
            }
            if (ordinals.FreigegebenDurch_Id != null && result.FreigegebenDurch != null)
            {
                object testValue = reader.GetValue(ordinals.FreigegebenDurch_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.FreigegebenDurch.Id = (Int32)testValue;
                }
                else
                {
                    result.FreigegebenDurch = null;
                }
            }
            if (ordinals.FreigegebenAm != null)
            {
                result.FreigegebenAm = reader.CheckForDBNull<DateTime?>(ordinals.FreigegebenAm.Value);
            }
            if (ordinals.FreigegebenNummer != null)
            {
                result.FreigegebenNummer = reader.CheckForDBNull<Int32?>(ordinals.FreigegebenNummer.Value);
            }
            if (ordinals.FreigabeBemerkung != null)
            {
                result.FreigabeBemerkung = reader.CheckForDBNull<String>(ordinals.FreigabeBemerkung.Value);
            }
            if (ordinals.Kopf_Id != null && result.Kopf != null)
            {
                object testValue = reader.GetValue(ordinals.Kopf_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.Kopf.Id = (Int32)testValue;
                }
                else
                {
                    result.Kopf = null;
                }
            }
            if (ordinals.IstDifferenz != null)
            {
                result.IstDifferenz = reader.GetFieldValue<Boolean>(ordinals.IstDifferenz.Value);
            }
            if (ordinals.IstManuelleEvidenzPosition != null)
            {
                result.IstManuelleEvidenzPosition = reader.GetFieldValue<Boolean>(ordinals.IstManuelleEvidenzPosition.Value);
            }
            if (ordinals.AlphascheinFreigabeAufgehoben_Id != null && result.AlphascheinFreigabeAufgehoben != null)
            {
                object testValue = reader.GetValue(ordinals.AlphascheinFreigabeAufgehoben_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.AlphascheinFreigabeAufgehoben.Id = (Int32)testValue;
                }
                else
                {
                    result.AlphascheinFreigabeAufgehoben = null;
                }
            }
            if (ordinals.TageslieferscheinFreigabeAufgehoben_Id != null && result.TageslieferscheinFreigabeAufgehoben != null)
            {
                object testValue = reader.GetValue(ordinals.TageslieferscheinFreigabeAufgehoben_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.TageslieferscheinFreigabeAufgehoben.Id = (Int32)testValue;
                }
                else
                {
                    result.TageslieferscheinFreigabeAufgehoben = null;
                }
            }
            if (ordinals.IstDifferenzBuchungsdaten != null)
            {
                result.IstDifferenzBuchungsdaten = reader.GetFieldValue<Boolean>(ordinals.IstDifferenzBuchungsdaten.Value);
            }
            if (ordinals.StorniertAm != null)
            {
                result.StorniertAm = reader.CheckForDBNull<DateTime?>(ordinals.StorniertAm.Value);
            }
            if (ordinals.IsStorno != null)
            {
                result.IsStorno = reader.GetFieldValue<Boolean>(ordinals.IsStorno.Value);
            }
            if (ordinals.StornoVonTageslieferscheinBelegnummer != null)
            {
                result.StornoVonTageslieferscheinBelegnummer = reader.CheckForDBNull<String>(ordinals.StornoVonTageslieferscheinBelegnummer.Value);
            }
            // Link to the note that this one cancels; the null rule is the same as for the other
            // foreign keys.
            if (ordinals.StornoVonTageslieferschein_Id != null && result.StornoVonTageslieferschein != null)
            {
                object testValue = reader.GetValue(ordinals.StornoVonTageslieferschein_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.StornoVonTageslieferschein.Id = (Int32)testValue;
                }
                else
                {
                    result.StornoVonTageslieferschein = null;
                }
            }
            if (ordinals.ReceivedMatchesWertAlreadyUsed != null)
            {
                result.ReceivedMatchesWertAlreadyUsed = reader.GetFieldValue<Boolean>(ordinals.ReceivedMatchesWertAlreadyUsed.Value);
            }
            // RekoLieferant follows the same placeholder rule; Count and AddBaseCnfClauses filter
            // on this column.
            if (ordinals.RekoLieferant_Id != null && result.RekoLieferant != null)
            {
                object testValue = reader.GetValue(ordinals.RekoLieferant_Id.Value);
                if (testValue != null && testValue != DBNull.Value)
                {
                    result.RekoLieferant.Id = (Int32)testValue;
                }
                else
                {
                    result.RekoLieferant = null;
                }
            }
            return result;
        }

        #endregion Reading

        #region Writing

        /// <summary>
        /// Inserts one note and writes the generated key back into poco.Id. Id is left out of the
        /// column list because the database assigns it. OUTPUT INSERTED.[Id] returns the new key as
        /// a one-column result, which is why ExecuteReader is used instead of ExecuteNonQuery.
        /// </summary>
        public void Insert(TageslieferscheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Tageslieferschein]([Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [Kopf_Id], [IstDifferenz], [IstManuelleEvidenzPosition], [AlphascheinFreigabeAufgehoben_Id], [TageslieferscheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonTageslieferscheinBelegnummer], [StornoVonTageslieferschein_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are bound by position against the ? markers, so the Add calls must
                // follow the column list exactly; the names only label them.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                // A null reference binds DBNull.Value and a non-null one binds its Id, so a
                // placeholder from ReaderToPoco round-trips unchanged.
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = poco.Vertriebsweg?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Value = (object)poco.WertMWSt ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Value = (object)poco.WertBrutto ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (int)poco.Auftragsart;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = (object)poco.FreigegebenAm ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer).Value = (object)poco.FreigegebenNummer ?? DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.AlphascheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.TageslieferscheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date).Value = (object)poco.StorniertAm ?? DBNull.Value;
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean).Value = poco.IsStorno;
                cmd.Parameters.Add("[StornoVonTageslieferscheinBelegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.StornoVonTageslieferscheinBelegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[StornoVonTageslieferschein_Id]", OleDbType.Integer).Value = poco.StornoVonTageslieferschein?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // The OUTPUT clause yields one row for the single inserted row, so column 0 of
                    // the first row is the new Id.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Inserts many notes with one prepared command: parameters are declared once with types
        /// and sizes, and only their values change for each item. Each POCO still costs one round
        /// trip and gets its own generated Id. The return value counts the POCOs processed, not a
        /// driver-reported row count, and pocos is enumerated once.
        /// </summary>
        public int Insert(IEnumerable<TageslieferscheinPoco> pocos)
        {
            int affectedRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Tageslieferschein]([Typ], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [Kopf_Id], [IstDifferenz], [IstManuelleEvidenzPosition], [AlphascheinFreigabeAufgehoben_Id], [TageslieferscheinFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonTageslieferscheinBelegnummer], [StornoVonTageslieferschein_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date);
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean);
                cmd.Parameters.Add("[StornoVonTageslieferscheinBelegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[StornoVonTageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (TageslieferscheinPoco poco in pocos)
                {
                    // Values are assigned by name lookup, but binding stays positional, so the
                    // declaration order above is what must match the SQL.
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[Belegnummer]"].Value = (object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = poco.Vertriebsweg?.Id ?? (object)DBNull.Value;
                    // Precision and scale come from the declaration above; only Value is replaced.
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertMWSt]"].Value = (object)poco.WertMWSt ?? DBNull.Value;
                    cmd.Parameters["[WertBrutto]"].Value = (object)poco.WertBrutto ?? DBNull.Value;
                    cmd.Parameters["[Auftragsart]"].Value = (int)poco.Auftragsart;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = (object)poco.FreigegebenAm ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenNummer]"].Value = (object)poco.FreigegebenNummer ?? DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[AlphascheinFreigabeAufgehoben_Id]"].Value = poco.AlphascheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[TageslieferscheinFreigabeAufgehoben_Id]"].Value = poco.TageslieferscheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[StorniertAm]"].Value = (object)poco.StorniertAm ?? DBNull.Value;
                    cmd.Parameters["[IsStorno]"].Value = poco.IsStorno;
                    cmd.Parameters["[StornoVonTageslieferscheinBelegnummer]"].Value = (object)poco.StornoVonTageslieferscheinBelegnummer ?? DBNull.Value;
                    cmd.Parameters["[StornoVonTageslieferschein_Id]"].Value = poco.StornoVonTageslieferschein?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counted after the Id has been read. A failing insert throws out of the loop
                    // instead of being counted.
                    affectedRows++;
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Overwrites every column except Id with the POCO's values. The [Id] parameter is added
        /// last because the WHERE marker is the last ? in the text. Returns true when at least one
        /// row changed, and false when no row has that Id.
        /// </summary>
        public bool Update(TageslieferscheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Tageslieferschein] Set [Typ]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Wert]=?, [WertMWSt]=?, [WertBrutto]=?, [Auftragsart]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigegebenNummer]=?, [FreigabeBemerkung]=?, [Kopf_Id]=?, [IstDifferenz]=?, [IstManuelleEvidenzPosition]=?, [AlphascheinFreigabeAufgehoben_Id]=?, [TageslieferscheinFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [StorniertAm]=?, [IsStorno]=?, [StornoVonTageslieferscheinBelegnummer]=?, [StornoVonTageslieferschein_Id]=?, [ReceivedMatchesWertAlreadyUsed]=?, [RekoLieferant_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = poco.Vertriebsweg?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Value = (object)poco.WertMWSt ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Value = (object)poco.WertBrutto ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (int)poco.Auftragsart;
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = (object)poco.FreigegebenAm ?? DBNull.Value;
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer).Value = (object)poco.FreigegebenNummer ?? DBNull.Value;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean).Value = poco.IstDifferenz;
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean).Value = poco.IstManuelleEvidenzPosition;
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.AlphascheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.TageslieferscheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date).Value = (object)poco.StorniertAm ?? DBNull.Value;
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean).Value = poco.IsStorno;
                cmd.Parameters.Add("[StornoVonTageslieferscheinBelegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.StornoVonTageslieferscheinBelegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[StornoVonTageslieferschein_Id]", OleDbType.Integer).Value = poco.StornoVonTageslieferschein?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Bulk form of Update using one prepared command. The result counts only the POCOs whose
        /// Id matched a row, so its difference from the input count is the number of Ids not found.
        /// </summary>
        public int Update(IEnumerable<TageslieferscheinPoco> pocos)
        {
            int affectedRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Tageslieferschein] Set [Typ]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Wert]=?, [WertMWSt]=?, [WertBrutto]=?, [Auftragsart]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigegebenNummer]=?, [FreigabeBemerkung]=?, [Kopf_Id]=?, [IstDifferenz]=?, [IstManuelleEvidenzPosition]=?, [AlphascheinFreigabeAufgehoben_Id]=?, [TageslieferscheinFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [StorniertAm]=?, [IsStorno]=?, [StornoVonTageslieferscheinBelegnummer]=?, [StornoVonTageslieferschein_Id]=?, [ReceivedMatchesWertAlreadyUsed]=?, [RekoLieferant_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                cmd.Parameters.Add("[FreigegebenNummer]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenz]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstManuelleEvidenzPosition]", OleDbType.Boolean);
                cmd.Parameters.Add("[AlphascheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date);
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean);
                cmd.Parameters.Add("[StornoVonTageslieferscheinBelegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[StornoVonTageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (TageslieferscheinPoco poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[Belegnummer]"].Value = (object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = poco.Vertriebsweg?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertMWSt]"].Value = (object)poco.WertMWSt ?? DBNull.Value;
                    cmd.Parameters["[WertBrutto]"].Value = (object)poco.WertBrutto ?? DBNull.Value;
                    cmd.Parameters["[Auftragsart]"].Value = (int)poco.Auftragsart;
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = poco.FreigegebenDurch?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = (object)poco.FreigegebenAm ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenNummer]"].Value = (object)poco.FreigegebenNummer ?? DBNull.Value;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[IstDifferenz]"].Value = poco.IstDifferenz;
                    cmd.Parameters["[IstManuelleEvidenzPosition]"].Value = poco.IstManuelleEvidenzPosition;
                    cmd.Parameters["[AlphascheinFreigabeAufgehoben_Id]"].Value = poco.AlphascheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[TageslieferscheinFreigabeAufgehoben_Id]"].Value = poco.TageslieferscheinFreigabeAufgehoben?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[StorniertAm]"].Value = (object)poco.StorniertAm ?? DBNull.Value;
                    cmd.Parameters["[IsStorno]"].Value = poco.IsStorno;
                    cmd.Parameters["[StornoVonTageslieferscheinBelegnummer]"].Value = (object)poco.StornoVonTageslieferscheinBelegnummer ?? DBNull.Value;
                    cmd.Parameters["[StornoVonTageslieferschein_Id]"].Value = poco.StornoVonTageslieferschein?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;
                    // Id is set last for each item, matching its declaration after the other 24
                    // parameters.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        affectedRows++;
                    }
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Deletes by Id alone. The affected-row count is discarded, so no error is raised when no
        /// row matches.
        /// </summary>
        public void Delete(TageslieferscheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Tageslieferschein]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns how many of the given Ids existed and were deleted; the command is prepared once
        /// and reused for each item.
        /// </summary>
        public int Delete(IEnumerable<TageslieferscheinPoco> pocos)
        {
            int affectedRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Tageslieferschein]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (TageslieferscheinPoco poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        affectedRows++;
                    }
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Removes every row of the table; the statement has no filter.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Tageslieferschein]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion Writing

        /// <summary>
        /// Relation post-processing step called at the end of ReadAllFromCmd; the list comes back
        /// as it was passed.
        /// </summary>
        private List<TageslieferscheinPoco> ReadAllFromCmdPostProcessRelations(List<TageslieferscheinPoco> result, bool includeRelations)
        {
            return result;
        }

        #region Custom Queries

        /// <summary>
        /// Loads notes with their Alphaschein positions, surcharges and approvers through
        /// FindEager_Internal, filtered by RekoLieferant, type, approval state and document date
        /// range. When nurMitDifferenzen is set, the result is filtered further in memory: true
        /// keeps only notes with differences, false only those without, and null skips the step.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindEager(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis, bool? nurMitDifferenzen)
        {
            var where = new WhereClause();
            AddBaseCnfClauses(where, rekoLieferant, typen, freigegeben, von, bis);

            var result = FindEager_Internal(where);

            if (nurMitDifferenzen != null)
            {
                var filteredResult = new List<TageslieferscheinPoco>();

                foreach (var tl in result)
                {
                    // A manual note never counts as having differences. Otherwise the gap Wert
                    // minus Matches_Wert counts when it is non-zero and not equal to the
                    // surcharges, or when any position flagged a difference. Example: Wert 100,
                    // Matches_Wert 90 and ZuschlaegeTageslieferschein 10 give a gap equal to the
                    // surcharges, so no difference; Matches_Wert 80 gives a gap of 20, which is
                    // one. A cancelled note has Matches_Wert null and the flag cleared, so it
                    // never counts.
                    bool hasDifferences = tl.Typ != TageslieferscheinTyp.Manual
                        && (((tl.Wert - tl.Matches_Wert).GetValueOrDefault() != 0 && tl.Wert - tl.Matches_Wert != tl.ZuschlaegeTageslieferschein) || tl.Matches_HabenDifferenz);

                    if (hasDifferences == nurMitDifferenzen.Value)
                    {
                        filteredResult.Add(tl);
                    }
                }
                result = filteredResult;
            }

            return result;
        }

        /// <summary>
        /// Appends the shared filters as AND-ed clauses to where. The RekoLieferant Id and the type
        /// values are written into the SQL as integers, not bound as parameters. A null or empty
        /// typen array adds no type filter. Example: two types with values 1 and 4 give tag.Typ IN
        /// (1, 4), while a single type gives a plain equality. Every clause assumes the alias tag.
        /// </summary>
        private static void AddBaseCnfClauses(WhereClause where, ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // TL soll zum übergebenen Reko Lieferant gehören. 
            // Bei null wird einfach der erste gefunden, das ist unsinn daher kommt die Null nur bei Kunden
            if (rekoLieferant != null)
            {
                where.AddCNFClause($"tag.RekoLieferant_Id = {rekoLieferant.Id}");
            }

            if (typen != null)
            {
                if (typen.Length == 1)
                {
                    where.AddCNFClause($"tag.Typ = {(int)typen[0]}");
                }
                else if (typen.Length > 1)
                {
                    where.AddCNFClause($"tag.Typ IN ({string.Join(", ", typen.Select(x => (int)x))})");
                }
            }

            // With a value of true only notes with FreigegebenAm set remain, with false only notes
            // without it; null leaves the approval state unfiltered.
            if (freigegeben != null)
            {
                if (freigegeben.Value)
                {
                    where.AddCNFClause($"tag.[FreigegebenAm] IS NOT NULL");
                }
                else
                {
                    where.AddCNFClause($"tag.[FreigegebenAm] IS NULL");
                }
            }

            where.AddCNFClauseDateTimeRangeOverlap("tag.[Belegdatum]", false, von, true, bis, true);
        }

        /// <summary>
        /// Loads one note eagerly, with the Id written into the SQL as an integer. Returns null
        /// when the note has no row, and also when it has no Alphaschein row, because
        /// FindEager_Internal joins Alphaschein with an inner join.
        /// </summary>
        public TageslieferscheinPoco FindEager(TageslieferscheinPoco primaryKey)
        {
            var where = new WhereClause();
            where.AddCNFClause($"tag.Id = {primaryKey.Id}");

            return FindEager_Internal(where).SingleOrDefault();
        }

        /// <summary>
        /// An empty collection returns at once, since an IN list without markers is not valid SQL.
        /// Otherwise one ? is emitted per key, and the callback adds one Integer parameter per key
        /// in the same enumeration order, so markers and values line up.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindEager(ICollection<TageslieferscheinPoco> primaryKeys)
        {
            if (!primaryKeys.Any())
            {
                return new List<TageslieferscheinPoco>();
            }
            var where = new WhereClause();
            where.AddCNFClause("tag.Id in (" + string.Join(",", primaryKeys.Select(p => "?")) + ")", collection =>
            {
                primaryKeys.ForEach(p =>
                {
                    AddId(collection).Value = p.Id;
                });
            });

            return FindEager_Internal(where);
        }

        /// <summary>
        /// Runs one wide query that returns a row for each combination of note, Alphaschein
        /// position, match, position surcharge and the three approving users, then rebuilds the
        /// object graph in memory. Because the joins multiply rows, a note or position appears many
        /// times, and grouping with the key comparers folds the duplicates back together. Notes
        /// without any Alphaschein row are dropped by the inner join.
        /// </summary>
        private List<TageslieferscheinPoco> FindEager_Internal(WhereClause whereClause)
        {
            // get ordinals for additional tables to join into the select
            var ordinalsAlphaschein = _alphascheinDao.GetOrdinals(_defaultSelectColumnsOrdinals.MaxOrdinal + 1);
            // Each joined table gets a contiguous block of ordinals starting right after the
            // previous block's MaxOrdinal, in exactly the order its columns appear in the SELECT:
            // tag 0 to 24, then ak from 25, then akm, apz, ut, u and uz. Changing the SELECT order
            // without changing this chain shifts every later read.
            var ordinalsAlphascheinMatches = _alphascheinDao.GetOrdinals(ordinalsAlphaschein.MaxOrdinal + 1);
            var ordinalsAlphascheinPositionZuschlag = _alphascheinPositionZuschlagDao.GetOrdinals(ordinalsAlphascheinMatches.MaxOrdinal + 1);
            var ordinalsTlFreigegebenDurch = _userDao.GetOrdinals(ordinalsAlphascheinPositionZuschlag.MaxOrdinal + 1);
            var ordinalsAkFreigegebenDurch = _userDao.GetOrdinals(ordinalsTlFreigegebenDurch.MaxOrdinal + 1);
            var ordinalsApzFreigegebenDurch = _userDao.GetOrdinals(ordinalsAkFreigegebenDurch.MaxOrdinal + 1);
            // The six computed columns, four Evidenz counts, EigeneDokumente and Matches_Wert,
            // follow at maxOrdinal + 1 to maxOrdinal + 6.
            int maxOrdinal = ordinalsApzFreigegebenDurch.MaxOrdinal;

            // get SQL for data selection including additional tables data
            string columnsTageslieferschein = _defaultSelectColumns.Replace("[", "tag.[");
            // The same Alphaschein column list is prefixed twice: once for the position alias ak
            // and once for the matched document alias akm.
            string columnsAlphaschein = _alphascheinDao.DefaultSelectColumns.Replace("[", "ak.[");
            string columnsAlphascheinMatches = _alphascheinDao.DefaultSelectColumns.Replace("[", "akm.[");
            string columnsAlphascheinPositionZuschlag = _alphascheinPositionZuschlagDao.DefaultSelectColumns.Replace("[", "apz.[");
            string columnsTlFreigegebenDurch = _userDao.DefaultSelectColumns.Replace("[", "ut.[");
            string columnsAkFreigegebenDurch = _userDao.DefaultSelectColumns.Replace("[", "u.[");
            string columnsApzFreigegebenDurch = _userDao.DefaultSelectColumns.Replace("[", "uz.[");
            // The WHERE text may contain ? markers, whose values AddParameters binds below. Every
            // clause must use the aliases defined in the FROM part.
            string whereSQL = whereClause.GenerateSQL();
            // The Evidenz subqueries are computed per row: EvidenzAngelegt by the position, the
            // others by the note, each filtered by the ZuschlagTyp literals shown. The match join
            // uses both the note Id and the position Id, so only matches of that position are
            // picked up.
            string cmdText = $@"SELECT {columnsTageslieferschein}, {columnsAlphaschein}, {columnsAlphascheinMatches}, {columnsAlphascheinPositionZuschlag},
{columnsTlFreigegebenDurch}, {columnsAkFreigegebenDurch}, {columnsApzFreigegebenDurch},
(Select COUNT(*) FROM Evidenz e Where e.ZuAlphaschein_Id = ak.Id AND e.ZuschlagTyp IS NULL) AS EvidenzAngelegt,
(Select COUNT(*) FROM Evidenz e Where e.ZuTageslieferschein_Id = tag.Id AND e.ZuAlphaschein_Id = akm.Id AND e.ZuschlagTyp = 3) AS EvidenzBlitzservice,
(Select COUNT(*) FROM Evidenz e Where e.ZuTageslieferschein_Id = tag.Id AND e.ZuschlagTyp = 2) AS EvidenzMindermenge,
(Select COUNT(*) FROM Evidenz e Where e.ZuTageslieferschein_Id = tag.Id AND e.ZuschlagTyp IS NULL) AS EvidenzDifferenz,
(SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Tageslieferschein_Id = tag.Id AND Dokument.IstEigen = 1) as EigeneDokumente,
match.Wert as Matches_Wert
FROM Tageslieferschein tag 
  INNER JOIN Alphaschein ak ON tag.Id=ak.Tageslieferschein_Id
  LEFT JOIN TageslieferscheinMatch match ON tag.Id = match.Tageslieferschein_Id AND ak.Id = match.TageslieferscheinPosition_Id
  LEFT JOIN Alphaschein akm ON akm.Id = match.Alphaschein_Id
  LEFT JOIN AlphascheinPosition ap ON ak.Id=ap.Kopf_Id
  LEFT JOIN AlphascheinPositionZuschlag apz ON ap.Id=apz.Position_Id
  LEFT JOIN [User] ut ON ut.Id = tag.FreigegebenDurch_Id
  LEFT JOIN [User] u ON u.Id = ak.FreigegebenDurch_Id
  LEFT JOIN [User] uz ON uz.Id = apz.FreigegebenDurch_Id
{whereSQL}";

            // Every reader row is captured as a tuple first, because the reader is forward-only
            // and the grouping below needs all rows at once.
            var resultData = new List<(TageslieferscheinPoco tl, AlphascheinPoco ak, AlphascheinPoco akMatch, AlphascheinPositionZuschlagPoco apz, UserPoco tlUser, UserPoco akUser, UserPoco apzUser, (int evidenzAngelegtRaw, int evidenzBlitzserviceRaw, int evidenzMindermengeRaw, int evidenzDifferenzRaw, int eigeneDokumenteRaw, decimal? matchesWert) counts)>();
            using (var cmd = _cmdFactory.CreateOleDbCommand(cmdText))
            {
                whereClause.AddParameters(cmd);

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        AlphascheinPositionZuschlagPoco apz = null;
                        // Joined rows can be missing because of the LEFT JOINs, so each optional
                        // object is mapped only when its Id column is not NULL; otherwise its
                        // tuple slot stays null.
                        if (reader.GetValue(ordinalsAlphascheinPositionZuschlag.Id.Value) != DBNull.Value)
                        {
                            apz = _alphascheinPositionZuschlagDao.ReaderToPoco(reader, false, ordinalsAlphascheinPositionZuschlag);
                        }
                        AlphascheinPoco akMatch = null;
                        // A missing matched document stays null, which later sets
                        // DidMatchTageslieferschein to false for the position.
                        if (reader.GetValue(ordinalsAlphascheinMatches.Id.Value) != DBNull.Value)
                        {
                            akMatch = _alphascheinDao.ReaderToPoco(reader, false, ordinalsAlphascheinMatches);
                        }

                        UserPoco tlFreigegebenDurch = null;
                        if (reader.GetValue(ordinalsTlFreigegebenDurch.Id.Value) != DBNull.Value)
                        {
                            tlFreigegebenDurch = _userDao.ReaderToPoco(reader, false, ordinalsTlFreigegebenDurch);
                        }
                        UserPoco akFreigegebenDurch = null;
                        if (reader.GetValue(ordinalsAkFreigegebenDurch.Id.Value) != DBNull.Value)
                        {
                            akFreigegebenDurch = _userDao.ReaderToPoco(reader, false, ordinalsAkFreigegebenDurch);
                        }
                        UserPoco apzFreigegebenDurch = null;
                        if (reader.GetValue(ordinalsApzFreigegebenDurch.Id.Value) != DBNull.Value)
                        {
                            apzFreigegebenDurch = _userDao.ReaderToPoco(reader, false, ordinalsApzFreigegebenDurch);
                        }

                        // These counts come from COUNT(*) and are never NULL; only Matches_Wert,
                        // taken from a LEFT JOIN, can be.
                        var evidenzAngelegtRaw = reader.GetFieldValue<int>(maxOrdinal + 1);
                        var evidenzBlitzserviceRaw = reader.GetFieldValue<int>(maxOrdinal + 2);
                        var evidenzMindermengeRaw = reader.GetFieldValue<int>(maxOrdinal + 3);
                        var evidenzDifferenzRaw = reader.GetFieldValue<int>(maxOrdinal + 4);
                        var eigeneDokumenteRaw = reader.GetFieldValue<int>(maxOrdinal + 5);
                        var matchesWert = reader.CheckForDBNull<decimal?>(maxOrdinal + 6);

                        // The note and the ak position are mapped for every row, since the inner
                        // join guarantees both. The note is a new object on each row; grouping by
                        // KeyEqComparer below keeps the first one as the group key.
                        resultData.Add((this.ReaderToPoco(reader, _defaultSelectColumnsOrdinals), _alphascheinDao.ReaderToPoco(reader, false, ordinalsAlphaschein), akMatch, apz, tlFreigegebenDurch, akFreigegebenDurch, apzFreigegebenDurch,
                            (evidenzAngelegtRaw,
                            evidenzBlitzserviceRaw,
                            evidenzMindermengeRaw,
                            evidenzDifferenzRaw,
                            eigeneDokumenteRaw,
                            matchesWert)
                        ));
                    }
                }
            }

            // add data to POCO
            int tempEvidenzDifferenzAlphabelegCount = -1;
            // These two hold the first surcharge of each kind and are declared outside the note
            // loop. The minimum-quantity one is reset for each note and only filled while it is
            // still null, so it holds that note's first such surcharge.
            AlphascheinPositionZuschlagPoco tempBlitzserviceZuschlag = null;
            AlphascheinPositionZuschlagPoco tempMindermengeZuschlag = null;
            // tempEvidenzDifferenzAlphabelegCount, declared above, supplies negative Ids for the
            // synthetic surcharge rows: -1, -2 and onward across all notes in this call, so no two
            // synthetic rows in one result share an Id.
            var result = new List<TageslieferscheinPoco>();
            // GroupBy keeps notes in the order in which each first appears among the reader rows;
            // the SQL has no ORDER BY.
            foreach (var tlGroup in resultData
                .GroupBy(t => t.tl, TageslieferscheinPoco.KeyEqComparer))
            {
                TageslieferscheinPoco tl = tlGroup.Key;
                bool hasMatchesHaben = false;
                // These flags are aggregated over all positions of the note. hasMatchesHaben turns
                // true if any position's matched value differs from its value. The other two stay
                // true only if every position is approved or matched.
                bool allFreigegeben = true;
                bool allGematcht = true;

                decimal tempMatchesWert = 0;
                decimal tempZuschlaegeTLWert = 0;
                decimal tempZuschlaegeTLSumme = 0;
                tempMindermengeZuschlag = null;

                // The list is replaced, so positions from an earlier load of the same object are
                // not kept.
                tl.TageslieferscheinPositionen = new List<AlphascheinPoco>();

                // get a sorted collection of alpha scheine
                // physisch scheine sort by Belegnummer, oder sort by postnummer
                IOrderedEnumerable<IGrouping<AlphascheinPoco, (TageslieferscheinPoco tl, AlphascheinPoco ak, AlphascheinPoco akMatch, AlphascheinPositionZuschlagPoco apz, UserPoco tlUser, UserPoco akUser, UserPoco apzUser, (int evidenzAngelegtRaw, int evidenzBlitzserviceRaw, int evidenzMindermengeRaw, int evidenzDifferenzRaw, int eigeneDokumenteRaw, decimal? matchesWert) counts)>> alphaScheinSorted = tl.Typ == TageslieferscheinTyp.Manual ?
                    tlGroup.GroupBy(t => t.ak, AlphascheinPoco.KeyEqComparer).OrderBy(x => x.Key.Belegnummer) :
                    tlGroup.GroupBy(t => t.ak, AlphascheinPoco.KeyEqComparer).OrderBy(x => x.Key.PosNrSAP);

                // Freigabe-User der (zuletzt gefundenen) Mindermengen-Freigabe
                UserPoco freigabeMindermengeDurch = null;
                // Scans every row that has a surcharge and its approver. The user counts only when
                // it is that surcharge's own approver and the surcharge is a Mindermenge one.
                foreach (var qry in tlGroup.Where(t => t.apz != null && t.apzUser != null))
                {
                    if (qry.apz.FreigegebenDurch.EqualsKey(qry.apzUser) && qry.apz.TypZuschlag == ZuschlagTyp.Mindermenge)
                    {
                        freigabeMindermengeDurch = qry.apzUser;
                    }
                }

                // Positions are visited in the sorted order, so both the appended positions and
                // the negative Ids of Blitzservice lines follow that order.
                foreach (var akGroup in alphaScheinSorted)
                {
                    var ak = akGroup.Key;
                    // Only the first row's matched document is used for each position.
                    var alsch = akGroup.First().akMatch;

                    // alle AP anhängen
                    var pos = akGroup.Where(t => t.apz != null).Select(t => t.apz).Distinct(AlphascheinPositionZuschlagPoco.KeyEqComparer).ToList();
                    // pos, built above, holds each surcharge once. The joins repeat a surcharge on
                    // every match row, and Distinct by key keeps the sums from counting it twice.
                    // The approvers are taken from the first row of the position group.
                    var akFreigegebenDurch = akGroup.First().akUser;
                    var apzFreigegebenDurch = akGroup.First().apzUser;

                    // collect data of all alphascheine
                    ak.EvidenzAngelegt = akGroup.First().counts.evidenzAngelegtRaw > 0;
                    // EvidenzAngelegt depends only on ak.Id and is the same on every row of the
                    // group. Matches_Wert is taken from the first row.
                    ak.Matches_Wert = akGroup.First().counts.matchesWert;
                    ak.DidMatchTageslieferschein = alsch != null;
                    ak.Match_Freigegeben = alsch?.FreigegebenAm != null;
                    // Without a matched document the date becomes DateTime.MinValue, overwriting
                    // the position's own Belegdatum.
                    ak.Belegdatum = alsch != null ? alsch.Belegdatum : DateTime.MinValue;
                    ak.FreigegebenDurch = akFreigegebenDurch;

                    // spezielle Tageslieferschein Informationen nur einmal setzen
                    // weil es pro Tageslieferschein Position auch nur einen physischen Beleg gibt
                    if (tl.Typ == TageslieferscheinTyp.Manual)
                    {
                        // For manual notes the system remark takes the matched document's approval
                        // remark, and the last position processed wins.
                        tl.Systembemerkung = akGroup.First().akMatch?.FreigabeBemerkung ?? string.Empty;
                    }

                    // beim Stornieren vom TL werden die Matches nicht gelöscht
                    // Wert in NULL zu setzen ist die einzige Möglichkeit um die Differenzanzeige zu verstecken
                    if (tl.IsStorno || tl.StorniertAm != null)
                    {
                        // Cancelled notes hide differences by clearing the matched amounts and
                        // treating the position as approved, so it does not turn allFreigegeben
                        // false.
                        ak.Matches_Menge = null;
                        ak.Matches_Wert = null;
                        ak.Match_Freigegeben = true;
                    }
                    else if (ak.ReceivedAlphMatchesWertAlreadyUsed)
                    {
                        // Default ist einfach keine Anzeige auf dem Alphabeleg (mehr), weil er eigentlich gematcht ist, 
                        // aber die Positionen keine Nachweise darstellen. 
                        ak.Matches_Wert = 0;

                        // Wenn der Alphabeleg noch weitere Positionen zur Abrechnung hatte, bzw. einfach nicht bereits komplett abgerechnet war vor der "vergessenen Position"
                        // dann machen wie eine Anzeige, auf welchem TL der Alphabeleg noch gematcht wurde
                        if (!ak.ReceivedAlphHasMorePositions)
                        {
                            // Single requires exactly one match row for this position and throws
                            // otherwise. The second query then looks for another match of the same
                            // document with a non-zero Wert. Both queries run for every position
                            // that takes this branch.
                            var tlm = _tageslieferscheinMatchDao.FindByFKeyTageslieferscheinPosition(ak, false).Single();
                            var otherTlMatch = _tageslieferscheinMatchDao.FindByFKeyAlphaschein(tlm.Alphaschein, false).FirstOrDefault(a => a.Wert != 0);
                            if (otherTlMatch != null)
                            {
                                // Necessary for here/showing the matched TL
                                ak.AlreadyMatchedTageslieferschein = FindOneByKey(otherTlMatch.Tageslieferschein, true);
                            }
                        }
                    }

                    // Mindermengenzuschlag zusammenrechnen
                    var mindermengeZuschlaege = pos.Where(z => z.TypZuschlag == ZuschlagTyp.Mindermenge);
                    if (tempMindermengeZuschlag == null)
                    {
                        tempMindermengeZuschlag = mindermengeZuschlaege.OrderBy(m => m.Id).FirstOrDefault();
                    }
                    // All Mindermenge surcharges of all positions are summed into one amount at
                    // note level. Example: positions with surcharges of 3.50 and 1.50 give
                    // tempZuschlaegeTLWert 5.00.
                    tempZuschlaegeTLWert += mindermengeZuschlaege.Sum(z => z.NettoWert);

                    // Blitzservice-Zuschlag in die TL-Positionszeilen übernehmen
                    var blitzserviceZuschlaege = pos.Where(z => z.TypZuschlag == ZuschlagTyp.Blitzservice);
                    // Unlike the Mindermenge case, this is overwritten for each position and
                    // becomes null when the position has none. It is read below only when
                    // blitzserviceWert is positive, which requires at least one such surcharge in
                    // this position.
                    tempBlitzserviceZuschlag = blitzserviceZuschlaege.OrderBy(m => m.Id).FirstOrDefault();
                    var blitzserviceWert = blitzserviceZuschlaege.Sum(z => z.NettoWert);
                    tempZuschlaegeTLSumme += blitzserviceWert;
                    // The Blitzservice surcharge is taken out of the position value and shown as
                    // its own line. Example: Wert 50 with a surcharge of 5 leaves 45, and 45 is
                    // what the hasMatchesHaben comparison sees.
                    ak.Wert = ak.Wert - blitzserviceWert;

                    // Tageslieferschein-Wert zusammenrechnen
                    tempMatchesWert += ak.Matches_Wert.GetValueOrDefault();
                    // Compares after the deduction above. A null Matches_Wert against a non-null
                    // value counts as a difference.
                    hasMatchesHaben = hasMatchesHaben || ak.Matches_Wert != ak.Wert;
                    allFreigegeben = allFreigegeben && ak.Match_Freigegeben;
                    allGematcht = allGematcht && ak.DidMatchTageslieferschein;

                    if (ak.IstDifferenz)
                    {
                        // For difference positions the evidence flag is recomputed from the
                        // note-level EvidenzDifferenz count instead of the position count.
                        ak.EvidenzAngelegt = akGroup.First().counts.evidenzDifferenzRaw > 0;
                    }
                    // Copies the note type onto the position's own note reference.
                    ak.Tageslieferschein.Typ = tl.Typ;

                    // pos an AlschParent anhängen
                    tl.TageslieferscheinPositionen.Add(ak);

                    // A synthetic position carries the Blitzservice surcharge so it can appear as
                    // its own line. It takes the next negative Id, copies Belegnummer and PosNrSAP
                    // from the real position, and is attached to that position through
                    // TageslieferscheinPositionZuschlag.
                    if (blitzserviceWert > 0)
                    {
                        var zuschlagTlPos = new TageslieferscheinPositionZuschlagPoco();
                        var blitzserviceZuschlagAlsch = new AlphascheinPoco
                        {
                            Belegnummer = ak.Belegnummer,
                            Wert = blitzserviceWert,
                            Matches_Wert = 0,
                            PosNrSAP = ak.PosNrSAP,
                            Tageslieferschein = ak.Tageslieferschein,
                            Typ = AlphascheinTyp.InvoicePosition,
                            Id = tempEvidenzDifferenzAlphabelegCount,
                            IstZuschlag = true,
                            ZuschlagTyp = ZuschlagTyp.Blitzservice,
                            EvidenzAngelegt = akGroup.First().counts.evidenzBlitzserviceRaw > 0,
                            FreigegebenAm = tempBlitzserviceZuschlag.FreigegebenAm,
                            FreigegebenDurch = apzFreigegebenDurch,
                            FreigabeBemerkung = tempBlitzserviceZuschlag.FreigabeBemerkung,
                            AlphascheinPositionen = new List<AlphascheinPositionPoco>
                            {
                                new AlphascheinPositionPoco
                                {
                                    Zuschlaege = new List<AlphascheinPositionZuschlagPoco> { tempBlitzserviceZuschlag }
                                }
                            },
                            RekoLieferant = tl.RekoLieferant
                        };
                        zuschlagTlPos.Position = blitzserviceZuschlagAlsch;
                        zuschlagTlPos.Id = blitzserviceZuschlagAlsch.Id;
                        zuschlagTlPos.Bezeichnung = blitzserviceZuschlagAlsch.Belegnummer;
                        zuschlagTlPos.NettoWert = blitzserviceZuschlagAlsch.Wert;
                        zuschlagTlPos.TypZuschlag = blitzserviceZuschlagAlsch.ZuschlagTyp;
                        zuschlagTlPos.FreigegebenDurch = blitzserviceZuschlagAlsch.FreigegebenDurch;
                        zuschlagTlPos.FreigegebenAm = blitzserviceZuschlagAlsch.FreigegebenAm;
                        zuschlagTlPos.FreigabeBemerkung = blitzserviceZuschlagAlsch.FreigabeBemerkung;

                        // The last list entry is the position added just above.
                        tl.TageslieferscheinPositionen[tl.TageslieferscheinPositionen.Count - 1].TageslieferscheinPositionZuschlag = zuschlagTlPos;

                        // Moves the counter on, so the next synthetic row gets the next lower Id.
                        tempEvidenzDifferenzAlphabelegCount--;
                    }

                } // end foreach alpha scheine

                // The minimum-quantity row is only built when the summed net value is positive.
                // Its approval fields come from the first such surcharge found for this note.
                if (tempZuschlaegeTLWert > 0)
                {
                    // Mindermengenzuschlag anhängen
                    var zuschlagTlPos = new TageslieferscheinPositionZuschlagPoco();
                    // The Mindermenge row at note level gets PosNrSAP -1, a fixed label and a
                    // key-only note reference. tempMindermengeZuschlag is not null here: a
                    // positive sum means at least one such surcharge was seen, and the first of
                    // them was stored.
                    var mindermengeZuschlagAlsch = new AlphascheinPoco
                    {
                        Belegnummer = "Mindermengenzuschlag",
                        Wert = tempZuschlaegeTLWert,
                        Matches_Wert = 0,
                        PosNrSAP = -1,
                        Tageslieferschein = new TageslieferscheinPoco { Id = tl.Id, Typ = tl.Typ },
                        Typ = AlphascheinTyp.InvoicePosition,
                        Id = tempEvidenzDifferenzAlphabelegCount,
                        IstZuschlag = true,
                        ZuschlagTyp = ZuschlagTyp.Mindermenge,
                        EvidenzAngelegt = tlGroup.First().counts.evidenzMindermengeRaw > 0,
                        FreigegebenAm = tempMindermengeZuschlag.FreigegebenAm,
                        FreigegebenDurch = freigabeMindermengeDurch,
                        FreigabeBemerkung = tempMindermengeZuschlag.FreigabeBemerkung,
                        AlphascheinPositionen = new List<AlphascheinPositionPoco>
                        {
                            new AlphascheinPositionPoco
                            {
                                Zuschlaege = new List<AlphascheinPositionZuschlagPoco> { tempMindermengeZuschlag }
                            }
                        },
                        RekoLieferant = tl.RekoLieferant
                    };
                    zuschlagTlPos.Position = mindermengeZuschlagAlsch;
                    zuschlagTlPos.Id = mindermengeZuschlagAlsch.Id;
                    zuschlagTlPos.Bezeichnung = mindermengeZuschlagAlsch.Belegnummer;
                    zuschlagTlPos.NettoWert = mindermengeZuschlagAlsch.Wert;
                    zuschlagTlPos.TypZuschlag = mindermengeZuschlagAlsch.ZuschlagTyp;
                    zuschlagTlPos.FreigegebenDurch = mindermengeZuschlagAlsch.FreigegebenDurch;
                    zuschlagTlPos.FreigegebenAm = mindermengeZuschlagAlsch.FreigegebenAm;
                    zuschlagTlPos.FreigabeBemerkung = mindermengeZuschlagAlsch.FreigabeBemerkung;
                    tl.TageslieferscheinPositionZuschlag = zuschlagTlPos;

                    tempEvidenzDifferenzAlphabelegCount--;
                }

                // ZuschlaegeTageslieferschein adds the Mindermenge sum and the Blitzservice sum;
                // FindEager compares this amount against the unmatched gap.
                tl.Matches_Wert = tempMatchesWert;
                tl.ZuschlaegeTageslieferschein = tempZuschlaegeTLWert + tempZuschlaegeTLSumme;
                tl.Matches_HabenDifferenz = hasMatchesHaben;
                tl.Matches_Freigegeben = allFreigegeben;
                tl.MatchedFully = allGematcht;
                // The approver and the document count are the same on every row of the note, since
                // both depend only on the note, so the first row is used.
                tl.FreigegebenDurch = tlGroup.First().tlUser;
                tl.EigeneDokumente = tlGroup.First().counts.eigeneDokumenteRaw;

                // Cancelled notes clear the summed match value and the difference flag after the
                // loop, overriding what the positions produced.
                if (tl.IsStorno || tl.StorniertAm != null)
                {
                    tl.Matches_Wert = null;
                    tl.Matches_HabenDifferenz = false;
                }

                result.Add(tl);
            } // end foreach tageslieferschein group
            return result;
        }

        /// <summary>
        /// Finds notes by exact Belegnummer, bound as a 255-character parameter, plus the shared
        /// RekoLieferant, type and date filters; approval state is not filtered. Rows are mapped
        /// without relations using the default ordinals. A null number throws
        /// ArgumentNullException.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindByBelegnummer(string belegnummer, TageslieferscheinTyp[] typen, ArchiveNodePoco rekoLieferant, DateTime? von, DateTime? bis)
        {
            if (belegnummer == null) throw new ArgumentNullException("belegnummer");
            string selectedColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            var where = new WhereClause();
            where.AddCNFClause(TableQualifier + ".Belegnummer = ?", collection =>
            {
                AddBelegnummer(collection).Value = belegnummer;
            });

            AddBaseCnfClauses(where, rekoLieferant, typen, null, von, bis);

            using (var cmd = _cmdFactory.CreateOleDbCommand($@"
SELECT {selectedColumns}
FROM {Table} {TableQualifier}
{where.GenerateSQL()}
"))
            {
                where.AddParameters(cmd);
                // The where parameters were bound just before, so the Belegnummer value matches
                // its marker.
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

        /// <summary>
        /// Sets or clears the approval of several notes in one statement and mirrors the new values
        /// onto the passed objects. A non-null date approves and null revokes; a null
        /// freigegebenDurch writes NULL. tls is enumerated three times, so a lazy sequence would
        /// also be evaluated three times.
        /// </summary>
        public void UpdateFreigabe(IEnumerable<TageslieferscheinPoco> tls, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            // An empty list does nothing, which also avoids issuing an empty IN list.
            if (tls.Any())
            {
                // The Ids are written into the IN list as integer text; for Ids 4 and 9 the
                // statement ends with Where [Id] IN (4,9).
                string tlIds = string.Join(",", tls.Select(a => a.Id.ToString()));
                string eigeneAlphaFreigabeAufheben;
                if (freigabeDatum != null)
                {
                    // wenn der TL freigegeben wird, dann müssen alle eigenen Freigaben 
                    // auch wieder aufgehoben werden, damit die untergeordneten Alpha-Scheine nicht mehr angezeigt werden
                    eigeneAlphaFreigabeAufheben = "[AlphascheinFreigabeAufgehoben_Id] = NULL, [TageslieferscheinFreigabeAufgehoben_Id] = NULL,";
                }
                else
                {
                    // beim Aufheben der Freigabe bleiben die Verweise auf aufgehobene Freigaben unverändert
                    eigeneAlphaFreigabeAufheben = string.Empty;
                }
                // The optional fragment ends with a comma so it can stand directly before
                // [FreigegebenDurch_Id]; an empty fragment still leaves a valid SET list.
                using (var cmd = _cmdFactory.CreateOleDbCommand($@"Update [Tageslieferschein] Set {eigeneAlphaFreigabeAufheben} [FreigegebenDurch_Id]=?, [FreigegebenAm]=? Where [Id] IN ({tlIds})"))
                {
                    cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer).Value = (object)freigegebenDurch?.Id ?? DBNull.Value;
                    cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date).Value = (object)freigabeDatum ?? DBNull.Value;
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }

                // The objects are updated only after the statement has run, so a failing statement
                // leaves them unchanged.
                foreach (var tl in tls)
                {
                    tl.FreigegebenAm = freigabeDatum;
                    tl.FreigegebenDurch = freigegebenDurch;
                }
            }
        }

        /// <summary>
        /// Writes only ReceivedMatchesWertAlreadyUsed for the given Id. It throws unless exactly
        /// one row changed, so a missing Id surfaces as an exception.
        /// </summary>
        public void UpdateRgPosMatchFields(TageslieferscheinPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update " + Table + " SET [ReceivedMatchesWertAlreadyUsed]=? WHERE [Id]=?"))
            {
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;

                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.Prepare();
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw new Exception("Der Tageslieferschein konnte über den Primary Key nicht in der DB aktualisiert werden.");
                }
            }
        }

        /// <summary>
        /// Liefert die Keys der freizugebenden Tageslieferscheine inkl. derer mit gleicher Freigabenummer
        /// und ggf. der Storno-Parents/-Childs, sowie die gefundenen Freigabenummern.
        /// </summary>
        public (ICollection<TageslieferscheinPoco> keys, ICollection<int> freigegebeneNummern) FindKeysSammelfreigabe(ICollection<TageslieferscheinPoco> primaryKeys, bool includeStorno)
        {
            // Man liest unter Umständen zu den eigentlich zur Freigabe angezeigten TLS noch weitere TL, und zwar
            // a) alle, die in dieselbe Gruppierung/FreigNum fallen vom Original-Tageslieferschein (die vielleicht noch nicht eingelesen waren und somit von der STL-Suche nicht erfasst)
            // b) ggf. die Zugehörigen Storno-Parents oder -Childs, weil sie zur selben Gruppierung gehören (ohne daß Ihre FreigNum die des Originals gewesen wäre)
            var tlsToFree = new List<TageslieferscheinPoco>();
            // A HashSet, so each FreigegebenNummer appears once even when many found notes share
            // it.
            var orgFreigegebenNummersOfFreedTLs = new HashSet<int>();
            if (!primaryKeys.Any())
            {
                return (tlsToFree, orgFreigegebenNummersOfFreedTLs);
            }

            // One ? per key, for example ?,?,? for three keys. The AddId calls below add the
            // values in the same order.
            var plzholder = string.Join(",", primaryKeys.Select(k => '?'));

            // Ggf. kommen Storno-TLs dazu, deren Original in der Liste von TLs zur Freigabe vorhanden ist
            const string stornoQryOrigTLs = @"
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredTageslieferscheine a
JOIN Tageslieferschein b on a.Id = b.StornoVonTageslieferschein_Id";
            // Ggf. kommen Storno-Originale dazu, deren Storno-TL in der Liste von TLs zur Freigabe vorhanden ist
            const string stornoQryCloupTLs = @"
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredTageslieferscheine a
JOIN Tageslieferschein b on b.Id = a.StornoVonTageslieferschein_Id";

            // The CTE FilteredTageslieferscheine holds only the requested notes. Every UNION
            // branch starts from it, so the search reaches one step deep. Example: requested note
            // 5 has FreigegebenNummer 12, notes 7 and 8 also carry 12, and note 9 cancels 5.
            // Without includeStorno the result is 5, 7 and 8; with it, 9 is added, but Storno
            // partners of 7 or 8 are not.
            const string baseQry = @"
WITH FilteredTageslieferscheine AS ( 
  SELECT Id, FreigegebenNummer, StornoVonTageslieferschein_Id 
  FROM Tageslieferschein a 
  WHERE Id in (";

            // Die zweite Querybasis enthält den Treffer auf gleiche Freigabenummern
            const string nummQryBase = @")
) 
SELECT Id, FreigegebenNummer
FROM FilteredTageslieferscheine a
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredTageslieferscheine a
JOIN Tageslieferschein b on a.FreigegebenNummer = b.FreigegebenNummer";

            // UNION removes duplicate (Id, FreigegebenNummer) pairs, so a note reached by several
            // branches comes back once. Notes whose FreigegebenNummer is NULL find no partners
            // through the equality join.
            var qryTxt = includeStorno
                ? baseQry + plzholder + nummQryBase + stornoQryOrigTLs + stornoQryCloupTLs
                : baseQry + plzholder + nummQryBase;
            
            using (var cmd = _cmdFactory.CreateOleDbCommand(qryTxt))
            {
                foreach (var key in primaryKeys)
                {
                    AddId(cmd.Parameters).Value = key.Id;
                }

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only Id and IsKeyOnly are set; callers must load the full rows
                        // separately.
                        var tl = new TageslieferscheinPoco { Id = reader.GetFieldValue<Int32>(0), IsKeyOnly = true };
                        tlsToFree.Add(tl);
                        // NULL numbers are skipped, so the set may be smaller than the list of
                        // keys.
                        if(!reader.IsDBNull(1))
                            orgFreigegebenNummersOfFreedTLs.Add(reader.GetFieldValue<Int32>(1));
                    }
                    return (tlsToFree, orgFreigegebenNummersOfFreedTLs);
                }
            }
        }

        /// <summary>
        /// Returns key-only notes whose FreigegebenNummer is in the given set. An empty set returns
        /// an empty list without querying, which avoids an empty IN list.
        /// </summary>
        public ICollection<TageslieferscheinPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern)
        {
            // Man liest unter Umständen zu den eigentlich zur Freigabeaufhebung angezeigten TLS noch weitere TL, und zwar
            // alle, die in dieselbe FreigNum fallen vom Original-Tageslieferschein (die vielleicht noch nicht eingelesen waren und somit von der STL-Suche nicht erfasst)
            var tlsToFree = new List<TageslieferscheinPoco>();
            if (!freigegebenNummern.Any())
            {
                return tlsToFree;
            }

            var plzholder = string.Join(",", freigegebenNummern.Select(f => '?'));

            const string baseQry = @"
SELECT Id
FROM Tageslieferschein a 
WHERE FreigegebenNummer in (";

            var qryTxt = baseQry + plzholder + ")\r\n";

            using (var cmd = _cmdFactory.CreateOleDbCommand(qryTxt))
            {
                foreach (var key in freigegebenNummern)
                {
                    // AddId is used here only for its Integer type. Since ? markers bind by
                    // position, the [Id] name plays no part in matching the FreigegebenNummer
                    // values.
                    AddId(cmd.Parameters).Value = key;
                }

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var tl = new TageslieferscheinPoco { Id = reader.GetFieldValue<Int32>(0), IsKeyOnly = true };
                        tlsToFree.Add(tl);
                    }
                    return tlsToFree;
                }
            }
        }

        /// <summary>
        /// Counts notes grouped by RekoLieferant and type under the shared filters. Without a
        /// RekoLieferant, a NOT NULL clause keeps rows with a NULL RekoLieferant_Id out, so column
        /// 0 can always be read as an int. Each returned RekoLieferant is a key-only object and
        /// appears once per type found.
        /// </summary>
        public ICollection<(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp typ, int anzahl)> Count(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            var where = new WhereClause();
            if (rekoLieferant == null)
            {
                where.AddCNFClause("RekoLieferant_Id IS NOT NULL");
            }
            AddBaseCnfClauses(where, rekoLieferant, typen, freigegeben, von, bis);

            var sqlCmd = $@"
SELECT RekoLieferant_Id, Typ, count(*) FROM Tageslieferschein tag
  { where.GenerateSQL()}
  GROUP BY RekoLieferant_Id, Typ 
";

            var result = new List<(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp typ, int count)>();
            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlCmd))
            {
                where.AddParameters(cmd);

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 is RekoLieferant_Id, column 1 Typ and column 2 the count, as in
                        // the SELECT list.
                        var lieferant = new ArchiveNodePoco { Id = reader.GetFieldValue<int>(0), IsKeyOnly = true };
                        result.Add((lieferant,
                            (TageslieferscheinTyp)reader.GetFieldValue<int>(1),
                            reader.GetFieldValue<int>(2)));
                    }
                }
            }
            return result;
        }

        #endregion Custom Queries

        /// <summary>
        /// Reader positions per column. A null field means the column is absent from the select and
        /// is skipped by ReaderToPoco. Being a struct, it is copied on assignment, so changing a
        /// copy never alters _defaultSelectColumnsOrdinals.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Typ;
            public int? Belegnummer;
            public int? Belegdatum;
            public int? Vertriebsweg_Id;
            public int? Wert;
            public int? WertMWSt;
            public int? WertBrutto;
            public int? Auftragsart;
            public int? FreigegebenDurch_Id;
            public int? FreigegebenAm;
            public int? FreigegebenNummer;
            public int? FreigabeBemerkung;
            public int? Kopf_Id;
            public int? IstDifferenz;
            public int? IstManuelleEvidenzPosition;
            public int? AlphascheinFreigabeAufgehoben_Id;
            public int? TageslieferscheinFreigabeAufgehoben_Id;
            public int? IstDifferenzBuchungsdaten;
            public int? StorniertAm;
            public int? IsStorno;
            public int? StornoVonTageslieferscheinBelegnummer;
            public int? StornoVonTageslieferschein_Id;
            public int? ReceivedMatchesWertAlreadyUsed;
            public int? RekoLieferant_Id;

            /// <summary>
            /// Max over nullable ints ignores nulls and returns null only when every field is null,
            /// which maps here to -1. For the default ordinals it is 24, so following blocks start
            /// at 25.
            /// </summary>
            public Int32 MaxOrdinal
            {
                get
                {
                    int? maxValue = new[] {
                    Id, Typ, Belegnummer, Belegdatum, Vertriebsweg_Id, Wert, WertMWSt, WertBrutto, Auftragsart, FreigegebenDurch_Id, FreigegebenAm, FreigegebenNummer, FreigabeBemerkung, Kopf_Id, IstDifferenz, IstManuelleEvidenzPosition, AlphascheinFreigabeAufgehoben_Id, TageslieferscheinFreigabeAufgehoben_Id, IstDifferenzBuchungsdaten, StorniertAm, IsStorno, StornoVonTageslieferscheinBelegnummer, StornoVonTageslieferschein_Id, ReceivedMatchesWertAlreadyUsed, RekoLieferant_Id
                    }
                    .Max();
                    return maxValue == null ? -1 : maxValue.Value;
                }
            }

            /// <summary>
            /// Same rule with Min; 0 for the default ordinals.
            /// </summary>
            public Int32 MinOrdinal
            {
                get
                {
                    int? minValue = new[] {
                    Id, Typ, Belegnummer, Belegdatum, Vertriebsweg_Id, Wert, WertMWSt, WertBrutto, Auftragsart, FreigegebenDurch_Id, FreigegebenAm, FreigegebenNummer, FreigabeBemerkung, Kopf_Id, IstDifferenz, IstManuelleEvidenzPosition, AlphascheinFreigabeAufgehoben_Id, TageslieferscheinFreigabeAufgehoben_Id, IstDifferenzBuchungsdaten, StorniertAm, IsStorno, StornoVonTageslieferscheinBelegnummer, StornoVonTageslieferschein_Id, ReceivedMatchesWertAlreadyUsed, RekoLieferant_Id
                    }
                    .Min();
                    return minValue == null ? -1 : minValue.Value;
                }
            }
        }
    }
}
