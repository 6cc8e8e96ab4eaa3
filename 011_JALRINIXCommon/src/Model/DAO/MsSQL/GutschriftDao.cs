/*
 * Maps rows of the [Gutschrift] table to GutschriftPoco objects over OLE DB and writes them back
 * through positional '?' parameters. Reads go through ReadAllFromCmd, which walks a data reader
 * and turns each row into a POCO via ReaderToPoco. A ColumnOrdinals struct tells ReaderToPoco at
 * which column index each field sits. The eager finders run one large joined query over
 * Gutschrift, Alphaschein, AlphascheinPosition, Evidenz and User, placing the column blocks of
 * three injected DAOs one after another by ordinal offset. They then group the flat rows back into
 * one Gutschrift with its positions. Insert, update and delete come in single and batch forms, and
 * the batch forms prepare one command and rebind its parameters for each POCO.
 */
#pragma warning disable 1591

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using Obleza.DB;
    using Obleza.DB.DAO;
    using global::JALRINIX.Common.Model.DAO;
    using global::JALRINIX.Common.Model.Poco;
    using Unity;
    using Unity.Interception.Utilities;
    using QUAVABEX.Collections;

    /// <summary>
    /// Sealed access for [Gutschrift] in MS SQL.
    /// </summary>
    public sealed class GutschriftDao : DaoBaseRange<GutschriftPoco, GutschriftDao.ColumnOrdinals>, IGutschriftDao
    {
        /// <summary>
        /// Used without an alias in the insert, update and delete statements; the select paths
        /// combine it with the alias held in _tableQualifier.
        /// </summary>
        private const string _table = "[Gutschrift]";
        /// <summary>
        /// Set once in the constructor to the alias "gut". The eager queries and AddBaseCnfClauses
        /// write "gut." directly into their SQL, so they depend on this value staying the same.
        /// </summary>
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here defines the indexes in _defaultSelectColumnsOrdinals (Id = 0 up to
        /// RekoLieferant_Id = 18) and so the positions ReaderToPoco reads. Adding, removing or
        /// reordering a column requires changing both in step. The string is also aliased by
        /// replacing every '[' with an alias prefix, so each '[' has to open a column name.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Typ], [Fakturiert], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [Kopf_Id], [GutschriftFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonGutschriftBelegnummer], [StornoVonGutschrift_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id]";
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Highest ordinal of the joined default select. It is computed once in the constructor and
        /// is 18 with the current ordinals.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Chunk size for splitting the key sequence in DoFindByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Source of every command this class runs. The constructor rejects null, so the methods
        /// use it without further checks.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Gets the name of the database table.
        /// </summary>
        /// <value>
        /// The name of the database table.
        /// </value>
        public override string Table => _table;

        /// <summary>
        /// Gets the qualifier (alias) of the database table in joined selects.
        /// </summary>
        /// <value>
        /// The table qualifier (alias).
        /// </value>
        public override string TableQualifier => _tableQualifier;

        /// <summary>
        /// Gets the SQL build up expression containing all tables required for
        /// filling this POCO via JOINs.
        /// </summary>
        /// <value>
        /// The string expression representing the needed tables.
        /// </value>
        public override string JoinedSelectTables => _joinedSelectTables;

        /// <summary>
        /// Gets the default list of columns for a 'Select' statement.
        /// </summary>
        /// <value>
        /// The default column list.
        /// </value>
        public override string DefaultSelectColumns => _defaultSelectColumns;

        /// <summary>
        /// Gets the column list for a joined Select in consecutive order as from table
        /// with alias prepended.
        /// </summary>
        /// <value>
        /// The column collection in order of the table qualified with its alias.
        /// </value>
        public override string JoinedSelectColumns => _joinedSelectColumns;

        /// <summary>
        /// Each AddXxx helper appends one typed OLE DB parameter and returns it so the caller can
        /// set Value. The parameter is named after its column, or after paramName when one is
        /// given. OLE DB binds '?' markers by position, so the call order must match the marker
        /// order, and the name only serves lookups through cmd.Parameters[name].
        /// FindEager(ICollection) calls AddId once per key and FindOneInErwarteterSammelrechnung
        /// calls AddTyp twice, producing several parameters with the same name, which positional
        /// binding accepts.
        /// </summary>
        internal static OleDbParameter AddId(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTyp(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFakturiert(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Fakturiert]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddBelegnummer(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            // A width of 255 matches the VarWChar size used for Belegnummer in Insert and Update.
            return dbParams.Add(paramName ?? "[Belegnummer]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddBelegdatum(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Belegdatum]", OleDbType.Date);
        }

        internal static OleDbParameter AddVertriebsweg_Id(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddWert(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            // Decimal with precision 15 and scale 2. Values carry two fraction digits and at most
            // 13 digits before the point, for example 1234567890123.45. Insert and Update use the
            // same settings for all three amount columns.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
        }

        internal static OleDbParameter AddWertMWSt(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertMWSt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
        }

        internal static OleDbParameter AddWertBrutto(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertBrutto]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
        }

        internal static OleDbParameter AddAuftragsart(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Auftragsart]", OleDbType.Integer);
        }

        internal static OleDbParameter AddKopf_Id(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddGutschriftFreigabeAufgehoben_Id(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddIstDifferenzBuchungsdaten(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddStorniertAm(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StorniertAm]", OleDbType.Date);
        }

        internal static OleDbParameter AddIsStorno(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IsStorno]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddStornoVonGutschriftBelegnummer(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StornoVonGutschriftBelegnummer]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddStornoVonGutschrift_Id(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[StornoVonGutschrift_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddReceivedMatchesWertAlreadyUsed(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddRekoLieferant_Id(
            OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Holds the zero-based column index of each field in a data reader row. A null entry means
        /// the column is absent from the row, and ReaderToPoco then leaves that property at its
        /// default. Non-default offsets let one row carry several tables' columns side by side,
        /// which FindEager_Internal relies on.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Typ;
            public int? Fakturiert;
            public int? Belegnummer;
            public int? Belegdatum;
            public int? Vertriebsweg_Id;
            public int? Wert;
            public int? WertMWSt;
            public int? WertBrutto;
            public int? Auftragsart;
            public int? Kopf_Id;
            public int? GutschriftFreigabeAufgehoben_Id;
            public int? IstDifferenzBuchungsdaten;
            public int? StorniertAm;
            public int? IsStorno;
            public int? StornoVonGutschriftBelegnummer;
            public int? StornoVonGutschrift_Id;
            public int? ReceivedMatchesWertAlreadyUsed;
            public int? RekoLieferant_Id;

            public int MaxOrdinal
            {
                // Max over int? skips null entries and yields null when every entry is null; ??
                // turns that case into -1. With the default ordinals the result is 18, and
                // FindEager_Internal adds 1 to it so the next table's block starts at 19.
                get => new[] { Id, Typ, Fakturiert, Belegnummer, Belegdatum, Vertriebsweg_Id, Wert, WertMWSt, WertBrutto, Auftragsart, Kopf_Id, GutschriftFreigabeAufgehoben_Id, IstDifferenzBuchungsdaten, StorniertAm, IsStorno, StornoVonGutschriftBelegnummer, StornoVonGutschrift_Id, ReceivedMatchesWertAlreadyUsed, RekoLieferant_Id }.Max() ?? -1;
            }

            public int MinOrdinal
            {
                // Lowest assigned index, or -1 when no entry is set. It is 0 for the default
                // ordinals.
                get => new[] { Id, Typ, Fakturiert, Belegnummer, Belegdatum, Vertriebsweg_Id, Wert, WertMWSt, WertBrutto, Auftragsart, Kopf_Id, GutschriftFreigabeAufgehoben_Id, IstDifferenzBuchungsdaten, StorniertAm, IsStorno, StornoVonGutschriftBelegnummer, StornoVonGutschrift_Id, ReceivedMatchesWertAlreadyUsed, RekoLieferant_Id }.Min() ?? -1;
            }
        }

        /// <summary>
        /// Ordinals for a select that lists _defaultSelectColumns first and in that order. The 19
        /// entries run from 0 to 18 without gaps.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Typ = 1,
            Fakturiert = 2,
            Belegnummer = 3,
            Belegdatum = 4,
            Vertriebsweg_Id = 5,
            Wert = 6,
            WertMWSt = 7,
            WertBrutto = 8,
            Auftragsart = 9,
            Kopf_Id = 10,
            GutschriftFreigabeAufgehoben_Id = 11,
            IstDifferenzBuchungsdaten = 12,
            StorniertAm = 13,
            IsStorno = 14,
            StornoVonGutschriftBelegnummer = 15,
            StornoVonGutschrift_Id = 16,
            ReceivedMatchesWertAlreadyUsed = 17,
            RekoLieferant_Id = 18
        };

        #region CTOR

        /// <summary>
        /// Requires a command factory and derives the alias-based select strings from the table
        /// constants.
        /// </summary>
        public GutschriftDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // A null factory fails here rather than on the first query.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

            _tableQualifier = string.Intern("gut");
            _joinedSelectTables = string.Intern($"{Table} {TableQualifier}");
            // Every '[' gets the alias prefix, so "[Id], [Typ]" becomes "gut.[Id], gut.[Typ]".
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace(
                    "[",
                    $"{TableQualifier}.["));

            // Field initializers run before the constructor body, so DefaultSelectOrdinals already
            // returns _defaultSelectColumnsOrdinals at this point. The call stores its MaxOrdinal
            // of 18 in the readonly field, which can only be written in the constructor.
            GetJoinedOrdinals(
                includeRelations: true,
                ordinals: DefaultSelectOrdinals,
                maxOrdinal: out _defaultJoinedSelectMaxOrdinal);

            // JoinedSelectReading is a get-only auto property, so the constructor is the only
            // place it can be assigned.
            JoinedSelectReading = null;
        }

        #endregion

        /// <summary>
        /// Reports the highest ordinal of the given struct through maxOrdinal and returns null as
        /// the start index for joined columns. includeRelations does not change either value.
        /// ReadAllFromCmd tests the returned index for null before it calls JoinedSelectReading.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        #region Virtuelle Felder

        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        /// <summary>
        /// Recomputes 18 from the struct on each access, whereas DefaultJoinedSelectMaxOrdinal
        /// returns the value the constructor cached.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Callback for reading joined columns; it receives the reader, the POCO and a start index.
        /// It stays null after construction.
        /// </summary>
        public Action<OleDbDataReader, GutschriftPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Unity fills the [Dependency] properties after construction. The Lazy wrappers defer
        /// resolving the related DAOs until the eager finders first use them.
        /// </summary>
        [Dependency]
        public Lazy<Common.Model.DAO.IAlphascheinDao> AlphascheinDaoLazy { get; set; }

        /// <summary>
        /// Casts the resolved instance to the concrete class. A different IAlphascheinDao
        /// implementation makes this throw InvalidCastException on first access. Access before
        /// injection fails because the Lazy property is still null.
        /// </summary>
        private AlphascheinDao _alphascheinDao => (AlphascheinDao)AlphascheinDaoLazy.Value;

        [Dependency]
        public Lazy<Common.Model.DAO.IAlphascheinPositionDao> AlphascheinPositionDaoLazy { get; set; }

        /// <summary>
        /// Same cast pattern for the position DAO. FindEager_Internal uses it for ordinals, the
        /// column list and row reading.
        /// </summary>
        private AlphascheinPositionDao _alphascheinPositionDao => (AlphascheinPositionDao)AlphascheinPositionDaoLazy.Value;
        [Dependency]
        public Lazy<Common.Model.DAO.IEvidenzDao> EvidenzDaoLazy { get; set; }

        /// <summary>
        /// Same cast pattern for the Evidenz DAO. It is only used by FindEager_Internal.
        /// </summary>
        private EvidenzDao _evidenzDao => (EvidenzDao)EvidenzDaoLazy.Value;

        #endregion

        #region Datenbankzugriff

        /// <summary>
        /// Liest _alle_ Datensätze der Tabelle und erzeugt ein POCO für jede Zeile.
        /// </summary>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Liste der POCOs.</returns>
        protected override ICollection<GutschriftPoco> DoReadAll(bool includeRelations)
        {
            // The query has no Where clause, so every row of the table is loaded. Column and table
            // lists come from SelectColumns and SelectTables, and ReadAllFromCmd receives the same
            // includeRelations flag.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Liest ein POCO anhand seines Primary-Keys aus der Datenbank.
        /// </summary>
        /// <param name="poco">Das POCO, das den Primary-Key (!) enthält. Die FK-Koplung wird
        /// nicht unterstützt.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Ein POCO.</returns>
        public override GutschriftPoco FindOneByKey(GutschriftPoco poco, bool includeRelations = true)
        {
            // Only poco.Id serves as the key; every other property of the argument is ignored.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row matches and throws if the query yields
                // more than one row.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Findet zu einem Primary Key die POCOs.
        /// </summary>
        /// <returns>Die POCOs.</returns>
        protected override ICollection<GutschriftPoco> DoFindByKey(
            IEnumerable<GutschriftPoco> primaryKeys,
            bool includeRelations)
        {
            // Keys are walked in chunks of _findByKeyBatchSize, but each key still runs its own
            // FindOneByKey query, so n keys cost n round trips. A key without a matching row adds
            // null to the result, which keeps result positions aligned with the input order.
            var result = new List<GutschriftPoco>();

            foreach (var chunkPrimaryKeys in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var primaryKey in chunkPrimaryKeys)
                {
                    result.Add(FindOneByKey(primaryKey, includeRelations));
                }
            }

            return result;
        }

        /// <summary>
        /// Finded anhand einer Relation (FK-Koplung) die POCOs.
        /// </summary>
        /// <param name="foreignKey">Das POCO mit der FK-Koplung.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Die POCOs.</returns>
        public ICollection<GutschriftPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            // Wraps the argument in a temporary POCO; only its Vertriebsweg.Id reaches the query.
            var tmpPoco = new GutschriftPoco { Vertriebsweg = foreignKey, };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[Vertriebsweg_Id]=?"))
            {
                // A null foreign key object or a null Id binds DBNull. In SQL a comparison with
                // NULL is never true, so that case returns an empty list rather than the rows
                // without a Vertriebsweg.
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer)
                                  .Value = tmpPoco.Vertriebsweg?.Id == null ? DBNull.Value : tmpPoco.Vertriebsweg.Id;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Finded anhand einer Relation (FK-Koplung) die POCOs.
        /// </summary>
        /// <param name="foreignKey">Das POCO mit der FK-Koplung.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Die POCOs.</returns>
        public ICollection<GutschriftPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations)
        {
            // Finds the Gutschriften whose Kopf_Id equals the Id of the given Rechnung. A null
            // Rechnung or Id yields an empty list, as for Vertriebsweg.
            var tmpPoco = new GutschriftPoco { Kopf = foreignKey, };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[Kopf_Id]=?"))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer)
                                  .Value = tmpPoco.Kopf?.Id == null ? DBNull.Value : tmpPoco.Kopf.Id;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Finded anhand einer Relation (FK-Koplung) die POCOs.
        /// </summary>
        /// <param name="foreignKey">Das POCO mit der FK-Koplung.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Die POCOs.</returns>
        public ICollection<GutschriftPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations)
        {
            // Finds the Gutschriften whose GutschriftFreigabeAufgehoben_Id points at the given
            // Gutschrift, a reference within the same table.
            var tmpPoco = new GutschriftPoco { GutschriftFreigabeAufgehoben = foreignKey, };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[GutschriftFreigabeAufgehoben_Id]=?"))
            {
                cmd.Parameters.Add("[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer)
                                  .Value = tmpPoco.GutschriftFreigabeAufgehoben?.Id == null ? DBNull.Value : tmpPoco.GutschriftFreigabeAufgehoben.Id;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Finded anhand einer Relation (FK-Koplung) die POCOs.
        /// </summary>
        /// <param name="foreignKey">Das POCO mit der FK-Koplung.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Die POCOs.</returns>
        public ICollection<GutschriftPoco> FindByFKeyStornoVonGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            // Another reference within the table: returns the Gutschriften that name the given one
            // in StornoVonGutschrift_Id. FindKeysSammelfreigabe follows the same link in SQL, in
            // both directions.
            var tmpPoco = new GutschriftPoco { StornoVonGutschrift = foreignKey, };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[StornoVonGutschrift_Id]=?"))
            {
                cmd.Parameters.Add("[StornoVonGutschrift_Id]", OleDbType.Integer)
                                  .Value = tmpPoco.StornoVonGutschrift?.Id == null ? DBNull.Value : tmpPoco.StornoVonGutschrift.Id;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Finded anhand einer Relation (FK-Koplung) die POCOs.
        /// </summary>
        /// <param name="foreignKey">Das POCO mit der FK-Koplung.</param>
        /// <param name="includeRelations">Soll jede Beziehung (und die zugehörigen POCOs) eingelesen
        /// werden?</param>
        /// <returns>Die POCOs.</returns>
        public ICollection<GutschriftPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            // Finds the Gutschriften assigned to the given ArchiveNode through RekoLieferant_Id. A
            // null node or Id again returns an empty list.
            var tmpPoco = new GutschriftPoco { RekoLieferant = foreignKey, };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(includeRelations)}"
                                                          + $" From {SelectTables(includeRelations)}"
                                                          + "\r\n Where "
                                                          + $"{TableQualifier}.[RekoLieferant_Id]=?"))
            {
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer)
                                  .Value = tmpPoco.RekoLieferant?.Id == null ? DBNull.Value : tmpPoco.RekoLieferant.Id;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Executes the command and turns each row into a POCO through ReaderToPoco with the given
        /// ordinals, skipping rows for which it yields null. When readCustomColumns is given, it is
        /// called for each POCO with the highest standard ordinal, so extra selected columns start
        /// one past that index. With the default ordinals the callback receives 18 and reads from
        /// 19 on. The reader is disposed before the list passes through
        /// ReadAllFromCmdPostProcessRelations.
        /// </summary>
        protected override List<GutschriftPoco> ReadAllFromCmd(
            Obleza.DB.IDbCommand cmd,
            bool includeRelations,
            ColumnOrdinals ordinals,
            Action<OleDbDataReader, GutschriftPoco, int> readCustomColumns = null)
        {
            var result = new List<GutschriftPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // ixCol is the start index for joined columns, and customColsMaxOrdinal is the
                // last standard index. GetJoinedOrdinals returns null for ixCol, so the
                // joined-reading step inside the loop is skipped.
                var ixCol = GetJoinedOrdinals(
                    includeRelations,
                    ordinals,
                    out var customColsMaxOrdinal);

                while (reader.Read())
                {
                    // reduced poco ins Ergebnis aufnehmen
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && ixCol is not null)
                        {
                            JoinedSelectReading(reader, poco, ixCol.Value);
                        }

                        if (readCustomColumns != null)
                        {
                            readCustomColumns(reader, poco, customColsMaxOrdinal);
                        }

                        result.Add(poco);
                    }
                }
            }

            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Builds one GutschriftPoco from the current reader row and reads only the columns whose
        /// ordinal is set. Each foreign key becomes a key-only placeholder POCO carrying just the
        /// Id, or null when the column holds DBNull. Columns read with GetFieldValue must be
        /// non-null, since GetFieldValue fails on DBNull; the columns read through CheckForDBNull
        /// may be NULL.
        /// </summary>
        protected override GutschriftPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new GutschriftPoco();
            // Placeholders are created up front, and each one is either filled with an Id below or
            // replaced by null. When a foreign key ordinal is not set, its placeholder stays with
            // its Id unset.
            poco.Vertriebsweg = new VertriebswegPoco() { IsKeyOnly = true };
            poco.Kopf = new RechnungPoco() { IsKeyOnly = true };
            poco.GutschriftFreigabeAufgehoben = new GutschriftPoco() { IsKeyOnly = true };
            poco.StornoVonGutschrift = new GutschriftPoco() { IsKeyOnly = true };
            poco.RekoLieferant = new ArchiveNodePoco() { IsKeyOnly = true };

            if (ordinals.Id.HasValue) poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            // The integer is cast to GutschriftTyp without a range check, so an undefined value
            // passes through unchanged. Auftragsart below is handled the same way.
            if (ordinals.Typ.HasValue) poco.Typ = (GutschriftTyp)reader.GetFieldValue<Int32>(ordinals.Typ.Value);
            if (ordinals.Fakturiert.HasValue) poco.Fakturiert = reader.GetFieldValue<bool>(ordinals.Fakturiert.Value);
            if (ordinals.Belegnummer.HasValue) poco.Belegnummer = reader.CheckForDBNull<String>(ordinals.Belegnummer.Value);
            if (ordinals.Belegdatum.HasValue) poco.Belegdatum = reader.GetFieldValue<DateTime>(ordinals.Belegdatum.Value);
            if ((ordinals.Vertriebsweg_Id.HasValue) && (poco.Vertriebsweg != null))
            {
                // GetValue returns DBNull.Value for SQL NULL. The (int) unboxing requires the
                // column to arrive as a 32-bit integer and throws for any other type.
                var val = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
                if ((val != null) && (val != DBNull.Value))
                {
                    poco.Vertriebsweg.Id = (int)val;
                }
                else
                {
                    // A missing reference yields a null navigation property rather than a
                    // placeholder without an Id, so callers test Vertriebsweg for null.
                    poco.Vertriebsweg = null;
                }
            }

            if (ordinals.Wert.HasValue) poco.Wert = reader.GetFieldValue<decimal>(ordinals.Wert.Value);
            // WertMWSt and WertBrutto may be NULL and map to decimal?, unlike Wert.
            if (ordinals.WertMWSt.HasValue) poco.WertMWSt = reader.CheckForDBNull<Decimal?>(ordinals.WertMWSt.Value);
            if (ordinals.WertBrutto.HasValue) poco.WertBrutto = reader.CheckForDBNull<Decimal?>(ordinals.WertBrutto.Value);
            if (ordinals.Auftragsart.HasValue) poco.Auftragsart = (RechnungAuftragsartEnum)reader.GetFieldValue<Int32>(ordinals.Auftragsart.Value);
            if ((ordinals.Kopf_Id.HasValue) && (poco.Kopf != null))
            {
                var val = reader.GetValue(ordinals.Kopf_Id.Value);
                if ((val != null) && (val != DBNull.Value))
                {
                    poco.Kopf.Id = (int)val;
                }
                else
                {
                    poco.Kopf = null;
                }
            }

            if ((ordinals.GutschriftFreigabeAufgehoben_Id.HasValue) && (poco.GutschriftFreigabeAufgehoben != null))
            {
                var val = reader.GetValue(ordinals.GutschriftFreigabeAufgehoben_Id.Value);
                if ((val != null) && (val != DBNull.Value))
                {
                    poco.GutschriftFreigabeAufgehoben.Id = (int)val;
                }
                else
                {
                    poco.GutschriftFreigabeAufgehoben = null;
                }
            }

            if (ordinals.IstDifferenzBuchungsdaten.HasValue) poco.IstDifferenzBuchungsdaten = reader.GetFieldValue<bool>(ordinals.IstDifferenzBuchungsdaten.Value);
            if (ordinals.StorniertAm.HasValue) poco.StorniertAm = reader.CheckForDBNull<DateTime?>(ordinals.StorniertAm.Value);
            if (ordinals.IsStorno.HasValue) poco.IsStorno = reader.GetFieldValue<bool>(ordinals.IsStorno.Value);
            if (ordinals.StornoVonGutschriftBelegnummer.HasValue) poco.StornoVonGutschriftBelegnummer = reader.CheckForDBNull<String>(ordinals.StornoVonGutschriftBelegnummer.Value);
            if ((ordinals.StornoVonGutschrift_Id.HasValue) && (poco.StornoVonGutschrift != null))
            {
                var val = reader.GetValue(ordinals.StornoVonGutschrift_Id.Value);
                if ((val != null) && (val != DBNull.Value))
                {
                    poco.StornoVonGutschrift.Id = (int)val;
                }
                else
                {
                    poco.StornoVonGutschrift = null;
                }
            }

            if (ordinals.ReceivedMatchesWertAlreadyUsed.HasValue) poco.ReceivedMatchesWertAlreadyUsed = reader.GetFieldValue<bool>(ordinals.ReceivedMatchesWertAlreadyUsed.Value);
            if ((ordinals.RekoLieferant_Id.HasValue) && (poco.RekoLieferant != null))
            {
                var val = reader.GetValue(ordinals.RekoLieferant_Id.Value);
                if ((val != null) && (val != DBNull.Value))
                {
                    poco.RekoLieferant.Id = (int)val;
                }
                else
                {
                    poco.RekoLieferant = null;
                }
            }

            return poco;
        }

        /// <summary>
        /// Inserts one row and writes the identity returned by OUTPUT INSERTED.[Id] back into
        /// poco.Id. Id is not in the column list, so the database assigns it.
        /// </summary>
        public void Insert(GutschriftPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into "
                                                          + $"{Table}"
                                                          + "([Typ], [Fakturiert], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [Kopf_Id], [GutschriftFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonGutschriftBelegnummer], [StornoVonGutschrift_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id])"
                                                          + " OUTPUT INSERTED.[Id]"
                                                          + " Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are added in exactly the order of the column list because OLE DB
                // binds the '?' markers by position. Enums are bound as their int values and null
                // references as DBNull.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Fakturiert]", OleDbType.Boolean).Value = poco.Fakturiert;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                // A foreign key binds DBNull when the navigation POCO or its Id is null, and that
                // Id otherwise.
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = poco.Vertriebsweg?.Id == null ? DBNull.Value : poco.Vertriebsweg.Id;
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Value = (object)poco.WertMWSt ?? DBNull.Value, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Value = (object)poco.WertBrutto ?? DBNull.Value, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (int)poco.Auftragsart;
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id == null ? DBNull.Value : poco.Kopf.Id;
                cmd.Parameters.Add("[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.GutschriftFreigabeAufgehoben?.Id == null ? DBNull.Value : poco.GutschriftFreigabeAufgehoben.Id;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date).Value = (object)poco.StorniertAm ?? DBNull.Value;
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean).Value = poco.IsStorno;
                cmd.Parameters.Add("[StornoVonGutschriftBelegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.StornoVonGutschriftBelegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[StornoVonGutschrift_Id]", OleDbType.Integer).Value = poco.StornoVonGutschrift?.Id == null ? DBNull.Value : poco.StornoVonGutschrift.Id;
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id == null ? DBNull.Value : poco.RekoLieferant.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    // OUTPUT returns one row with one column; Read moves onto that row before
                    // GetInt32(0) reads the new Id.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Inserts each POCO with one prepared command and returns how many were inserted. Each
        /// POCO receives its new Id as in the single Insert. An empty sequence returns 0 without
        /// executing anything.
        /// </summary>
        public int Insert(IEnumerable<GutschriftPoco> pocos)
        {
            var result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into "
                                                          + $"{Table}"
                                                          + "([Typ], [Fakturiert], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Wert], [WertMWSt], [WertBrutto], [Auftragsart], [Kopf_Id], [GutschriftFreigabeAufgehoben_Id], [IstDifferenzBuchungsdaten], [StorniertAm], [IsStorno], [StornoVonGutschriftBelegnummer], [StornoVonGutschrift_Id], [ReceivedMatchesWertAlreadyUsed], [RekoLieferant_Id])"
                                                          + " OUTPUT INSERTED.[Id]"
                                                          + " Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once with types only and are looked up by name inside
                // the loop, so each name must be unique within this command.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Fakturiert]", OleDbType.Boolean);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date);
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean);
                cmd.Parameters.Add("[StornoVonGutschriftBelegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[StornoVonGutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                // Every parameter is reassigned for each POCO, so no value carries over from the
                // previous row.
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[Fakturiert]"].Value = poco.Fakturiert;
                    cmd.Parameters["[Belegnummer]"].Value = (object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = poco.Vertriebsweg?.Id == null ? DBNull.Value : poco.Vertriebsweg.Id;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertMWSt]"].Value = (object)poco.WertMWSt ?? DBNull.Value;
                    cmd.Parameters["[WertBrutto]"].Value = (object)poco.WertBrutto ?? DBNull.Value;
                    cmd.Parameters["[Auftragsart]"].Value = (int)poco.Auftragsart;
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id == null ? DBNull.Value : poco.Kopf.Id;
                    cmd.Parameters["[GutschriftFreigabeAufgehoben_Id]"].Value = poco.GutschriftFreigabeAufgehoben?.Id == null ? DBNull.Value : poco.GutschriftFreigabeAufgehoben.Id;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[StorniertAm]"].Value = (object)poco.StorniertAm ?? DBNull.Value;
                    cmd.Parameters["[IsStorno]"].Value = poco.IsStorno;
                    cmd.Parameters["[StornoVonGutschriftBelegnummer]"].Value = (object)poco.StornoVonGutschriftBelegnummer ?? DBNull.Value;
                    cmd.Parameters["[StornoVonGutschrift_Id]"].Value = poco.StornoVonGutschrift?.Id == null ? DBNull.Value : poco.StornoVonGutschrift.Id;
                    cmd.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id == null ? DBNull.Value : poco.RekoLieferant.Id;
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

        /// <summary>
        /// Writes every column except Id to the row with poco.Id. Returns true when at least one
        /// row was affected and false when no row has that Id.
        /// </summary>
        public bool Update(GutschriftPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update "
                                                          + $"{Table}"
                                                          + " Set "
                                                          + "[Typ]=?, [Fakturiert]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Wert]=?, [WertMWSt]=?, [WertBrutto]=?, [Auftragsart]=?, [Kopf_Id]=?, [GutschriftFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [StorniertAm]=?, [IsStorno]=?, [StornoVonGutschriftBelegnummer]=?, [StornoVonGutschrift_Id]=?, [ReceivedMatchesWertAlreadyUsed]=?, [RekoLieferant_Id]=?"
                                                          + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Fakturiert]", OleDbType.Boolean).Value = poco.Fakturiert;
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.Belegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = poco.Vertriebsweg?.Id == null ? DBNull.Value : poco.Vertriebsweg.Id;
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Value = (object)poco.WertMWSt ?? DBNull.Value, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Value = (object)poco.WertBrutto ?? DBNull.Value, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer).Value = (int)poco.Auftragsart;
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id == null ? DBNull.Value : poco.Kopf.Id;
                cmd.Parameters.Add("[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer).Value = poco.GutschriftFreigabeAufgehoben?.Id == null ? DBNull.Value : poco.GutschriftFreigabeAufgehoben.Id;
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean).Value = poco.IstDifferenzBuchungsdaten;
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date).Value = (object)poco.StorniertAm ?? DBNull.Value;
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean).Value = poco.IsStorno;
                cmd.Parameters.Add("[StornoVonGutschriftBelegnummer]", OleDbType.VarWChar, 255).Value = (object)poco.StornoVonGutschriftBelegnummer ?? DBNull.Value;
                cmd.Parameters.Add("[StornoVonGutschrift_Id]", OleDbType.Integer).Value = poco.StornoVonGutschrift?.Id == null ? DBNull.Value : poco.StornoVonGutschrift.Id;
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean).Value = poco.ReceivedMatchesWertAlreadyUsed;
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = poco.RekoLieferant?.Id == null ? DBNull.Value : poco.RekoLieferant.Id;
                // Id is added last because it binds to the '?' in the Where clause, which follows
                // the Set list.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Counts the POCOs whose update affected a row. POCOs with unknown Ids are skipped
        /// silently, so the count can be lower than the number of inputs.
        /// </summary>
        public int Update(IEnumerable<GutschriftPoco> pocos)
        {
            var result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update "
                                                          + $"{Table}"
                                                          + " Set "
                                                          + "[Typ]=?, [Fakturiert]=?, [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Wert]=?, [WertMWSt]=?, [WertBrutto]=?, [Auftragsart]=?, [Kopf_Id]=?, [GutschriftFreigabeAufgehoben_Id]=?, [IstDifferenzBuchungsdaten]=?, [StorniertAm]=?, [IsStorno]=?, [StornoVonGutschriftBelegnummer]=?, [StornoVonGutschrift_Id]=?, [ReceivedMatchesWertAlreadyUsed]=?, [RekoLieferant_Id]=?"
                                                          + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Fakturiert]", OleDbType.Boolean);
                cmd.Parameters.Add("[Belegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertMWSt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[WertBrutto]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add("[Auftragsart]", OleDbType.Integer);
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IstDifferenzBuchungsdaten]", OleDbType.Boolean);
                cmd.Parameters.Add("[StorniertAm]", OleDbType.Date);
                cmd.Parameters.Add("[IsStorno]", OleDbType.Boolean);
                cmd.Parameters.Add("[StornoVonGutschriftBelegnummer]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[StornoVonGutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                // As in the single Update, Id follows the Set parameters to match the Where
                // marker.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[Fakturiert]"].Value = poco.Fakturiert;
                    cmd.Parameters["[Belegnummer]"].Value = (object)poco.Belegnummer ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = poco.Vertriebsweg?.Id == null ? DBNull.Value : poco.Vertriebsweg.Id;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertMWSt]"].Value = (object)poco.WertMWSt ?? DBNull.Value;
                    cmd.Parameters["[WertBrutto]"].Value = (object)poco.WertBrutto ?? DBNull.Value;
                    cmd.Parameters["[Auftragsart]"].Value = (int)poco.Auftragsart;
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id == null ? DBNull.Value : poco.Kopf.Id;
                    cmd.Parameters["[GutschriftFreigabeAufgehoben_Id]"].Value = poco.GutschriftFreigabeAufgehoben?.Id == null ? DBNull.Value : poco.GutschriftFreigabeAufgehoben.Id;
                    cmd.Parameters["[IstDifferenzBuchungsdaten]"].Value = poco.IstDifferenzBuchungsdaten;
                    cmd.Parameters["[StorniertAm]"].Value = (object)poco.StorniertAm ?? DBNull.Value;
                    cmd.Parameters["[IsStorno]"].Value = poco.IsStorno;
                    cmd.Parameters["[StornoVonGutschriftBelegnummer]"].Value = (object)poco.StornoVonGutschriftBelegnummer ?? DBNull.Value;
                    cmd.Parameters["[StornoVonGutschrift_Id]"].Value = poco.StornoVonGutschrift?.Id == null ? DBNull.Value : poco.StornoVonGutschrift.Id;
                    cmd.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;
                    cmd.Parameters["[RekoLieferant_Id]"].Value = poco.RekoLieferant?.Id == null ? DBNull.Value : poco.RekoLieferant.Id;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    result += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the row with poco.Id. A missing row goes unreported because the affected-row
        /// count is discarded.
        /// </summary>
        public void Delete(GutschriftPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From "
                                                          + $"{Table}"
                                                          + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the number of POCOs for which a row was deleted; for example, 3 inputs with one
        /// unknown Id return 2.
        /// </summary>
        public int Delete(IEnumerable<GutschriftPoco> pocos)
        {
            var result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From "
                                                          + $"{Table}"
                                                          + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    result += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs a Delete without a filter, which empties the whole table.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From "
                                                          + $"{Table}"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Hooks

        /// <summary>
        /// Führt die Nachverarbeitung der Relationen nach dem Laden aus
        /// </summary>
        /// <param name="result">Liste der eingelesenen POCOs</param>
        /// <param name="includeRelations">Relationen nachladen</param>
        private List<GutschriftPoco> ReadAllFromCmdPostProcessRelations(
            List<GutschriftPoco> result,
            bool includeRelations)
        {
            // The list passes through unchanged, whatever includeRelations says.
            return result;
        }

        /// <summary>
        /// Eager lookup of all Gutschriften with the given Belegnummer and type through
        /// FindEager_Internal. A null Belegnummer throws before any query is built.
        /// </summary>
        public List<GutschriftPoco> FindByBelegnummerEager(string belegnummer, GutschriftTyp typ)
        {
            var whereClause = new WhereClause();
            if (belegnummer == null)
            {
                throw new ArgumentNullException(nameof(belegnummer));
            }
            // Both values are bound as parameters through callbacks, whereas AddBaseCnfClauses
            // writes its Typ and RekoLieferant conditions into the SQL as literals.
            whereClause.AddCNFClause($"gut.[Belegnummer] =?", paras => AddBelegnummer(paras).Value = belegnummer);
            whereClause.AddCNFClause($"gut.[Typ] =?", paras => AddTyp(paras).Value = typ);

            return FindEager_Internal(whereClause);
        }

        /// <summary>
        /// Filters by supplier node, types, release state and a Belegdatum range, and then loads
        /// eagerly. Each filter is dropped when its argument is null.
        /// </summary>
        public ICollection<GutschriftPoco> FindEager(
            ArchiveNodePoco rekoLieferant,
            bool? freigegeben,
            GutschriftTyp[] typen = null,
            DateTime? von = null,
            DateTime? bis = null)
        {
            var whereClause = new WhereClause();
            AddBaseCnfClauses(whereClause, rekoLieferant, typen, freigegeben, von, bis);

            return FindEager_Internal(whereClause);
        }

        /// <summary>
        /// Adds the shared filters as conjunctive clauses with their values written into the SQL
        /// text; none of them adds a parameter. The freigegeben filter refers to the alias ak, so
        /// it fits only queries that join Alphaschein as ak. FindByBelegnummer therefore passes
        /// null for it. The Belegdatum range goes through AddCNFClauseDateTimeRangeOverlap with von
        /// and bis.
        /// </summary>
        private static void AddBaseCnfClauses(WhereClause where, ArchiveNodePoco rekoLieferant, GutschriftTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            if (rekoLieferant != null)
            {
                where.AddCNFClause($"gut.RekoLieferant_Id = {rekoLieferant.Id}");
            }
            // A null or empty array adds no Typ filter. One type becomes an equality and several
            // become IN; two types whose int values are 1 and 2 give "gut.[Typ] IN (1, 2)".
            if (typen != null)
            {
                if (typen.Length == 1)
                {
                    where.AddCNFClause($"gut.[Typ] = {(int)typen[0]}");
                }
                else if (typen.Length > 1)
                {
                    where.AddCNFClause($"gut.[Typ] IN ({string.Join(", ", typen.Select(x => (int)x))})");
                }
            }
            // true keeps rows whose Alphaschein has a FreigegebenAm value, and false keeps those
            // without one. null leaves the release state open.
            if (freigegeben.HasValue)
            {
                if (freigegeben.Value)
                {
                    where.AddCNFClause($"ak.[FreigegebenAm] IS NOT NULL");
                }
                else
                {
                    where.AddCNFClause($"ak.[FreigegebenAm] IS NULL");
                }
            }

            where.AddCNFClauseDateTimeRangeOverlap("gut.[Belegdatum]", false, von, true, bis, true);
        }

        /// <summary>
        /// Liest Gutschriften samt Alphaschein, Positionen und Evidenzen anhand einer Where-Klausel.
        /// </summary>
        /// <param name="whereClause">Die Where-Klausel.</param>
        /// <returns>Die gefundenen Gutschriften.</returns>
        private List<GutschriftPoco> FindEager_Internal(WhereClause whereClause)
        {
            // Lays the four tables' columns out one after another in a single row. Gutschrift
            // occupies 0 to 18, and each further DAO's ordinals are requested starting one past
            // the previous block's maximum. After lastOrdinal come, in select order, the two
            // LoginName values at lastOrdinal + 1 and + 2 and the three counts at + 3, + 4 and +
            // 5. The select list and these offsets must change together.
            var gutschriftOrdinals = _defaultSelectColumnsOrdinals;
            var alphascheinOrdinals = _alphascheinDao.GetOrdinals(gutschriftOrdinals.MaxOrdinal + 1);
            var alphascheinPositionOrdinals = _alphascheinPositionDao.GetOrdinals(alphascheinOrdinals.MaxOrdinal + 1);
            var evidenzOrdinals = _evidenzDao.GetOrdinals(alphascheinPositionOrdinals.MaxOrdinal + 1);
            var lastOrdinal = evidenzOrdinals.MaxOrdinal;

            // Each DAO's plain column list gets the alias used in the From clause, so the select
            // order matches the ordinals computed above.
            var selectGutschrift = _defaultSelectColumns.Replace("[", "gut.[");
            var selectAlphaschein = _alphascheinDao.DefaultSelectColumns.Replace("[", "ak.[");
            var selectAlphascheinPos = _alphascheinPositionDao.DefaultSelectColumns.Replace("[", "ap.[");
            var selectEvidenz = _evidenzDao.DefaultSelectColumns.Replace("[", "ev.[");
            var whereStatement = whereClause.GenerateSQL();
            // Alphaschein and AlphascheinPosition are inner joins, so a Gutschrift without an
            // Alphaschein or without any position is not returned. Evidenz and both users are left
            // joins and may deliver NULL columns. A position with several Evidenz rows yields one
            // row per Evidenz, which the grouping below handles. The subqueries count open (Status
            // 0) and other EvidenzMatch entries per position, and own documents (IstEigen = 1) per
            // Gutschrift.
            var selectStatement = "SELECT " + selectGutschrift + ", " + selectAlphaschein + ", " + selectAlphascheinPos + ", " + selectEvidenz + ", uk.[LoginName], up.[LoginName],\r\n"
                + "(SELECT COUNT(*) FROM EvidenzMatch em WHERE ap.Id = em.AlphascheinPosition_Id AND em.Status = 0) as EvidenzVorschlag,\r\n"
                + "(SELECT COUNT(*) FROM EvidenzMatch em WHERE ap.Id = em.AlphascheinPosition_Id AND em.Status <> 0) as EvidenzBearbeitet,\r\n"
                + "(SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Gutschrift_Id = gut.Id AND Dokument.IstEigen = 1) as EigeneDokumente\r\n"
                + "FROM Gutschrift gut\r\n  JOIN Alphaschein ak ON gut.Id=ak.Gutschrift_Id\r\n  JOIN AlphascheinPosition ap ON ak.Id=ap.Kopf_Id\r\n  LEFT JOIN Evidenz ev ON ap.Id=ev.ZuPosition_Id\r\n  LEFT JOIN [User] uk ON ak.FreigegebenDurch_Id = uk.Id\r\n  LEFT JOIN [User] up ON ap.FreigegebenDurch_Id = up.Id\r\n" + whereStatement + "\r\nORDER BY gut.Belegnummer, ap.PosNr";

            // Collects one tuple per result row before grouping. Item1 is a fresh Gutschrift per
            // row, Item2 its Alphaschein and Item3 the position.
            var tmpResult = new List<Tuple<GutschriftPoco, AlphascheinPoco, AlphascheinPositionPoco>>();

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectStatement))
            {
                // Parameters come from the where clause's callbacks. The subqueries contain no
                // markers, so only those parameters are bound.
                whereClause.AddParameters(cmd);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var evidenzVorschlag = reader.GetInt32(lastOrdinal + 3);
                        var evidenzBearbeitet = reader.GetInt32(lastOrdinal + 4);
                        // ak_id holds the first column after the position block, which with
                        // consecutive ordinals is the first Evidenz column. DBNull there means the
                        // left join found no Evidenz for this row.
                        var ak_id = reader.GetFieldValue<object>(alphascheinPositionOrdinals.MaxOrdinal + 1);
                        var currentTmp = new Tuple<GutschriftPoco, AlphascheinPoco, AlphascheinPositionPoco>(
                            ReaderToPoco(reader, gutschriftOrdinals),
                            _alphascheinDao.ReaderToPoco(reader, false, alphascheinOrdinals),
                            _alphascheinPositionDao.ReaderToPoco(reader, false, alphascheinPositionOrdinals));
                        // A LoginName is copied only when ReaderToPoco set a FreigegebenDurch
                        // reference. The joined user row then has to exist, because
                        // GetFieldValue<string> fails on DBNull.
                        if (currentTmp.Item2.FreigegebenDurch != null)
                        {
                            currentTmp.Item2.FreigegebenDurch.LoginName = reader.GetFieldValue<string>(lastOrdinal + 1);
                        }
                        if (currentTmp.Item3.FreigegebenDurch != null)
                        {
                            currentTmp.Item3.FreigegebenDurch.LoginName = reader.GetFieldValue<string>(lastOrdinal + 2);
                        }
                        // Open proposals take precedence over processed ones. Counts 1 and 5 give
                        // Offen true and Bearbeitet false; counts 0 and 2 give Offen false and
                        // Bearbeitet true; 0 and 0 leave both false.
                        currentTmp.Item3.EvidenzVorschlaegeOffen = evidenzVorschlag > 0;
                        currentTmp.Item3.EvidenzVorschlaegeBearbeitet = evidenzVorschlag == 0 && evidenzBearbeitet > 0;
                        currentTmp.Item3.PosNrSort = currentTmp.Item3.PosNr;
                        // Difference positions get an empty display number, and all others show
                        // PosNr as text. PosNrSort keeps the numeric value for ordering.
                        currentTmp.Item3.PosNrAnzeige = (currentTmp.Item3.IstDifferenz || currentTmp.Item3.IstDifferenzBuchungsdaten) ? "" : currentTmp.Item3.PosNr.ToString();
                        currentTmp.Item1.EigeneDokumente = reader.CheckForDBNull<int>(lastOrdinal + 5);
                        if (ak_id != DBNull.Value)
                        {
                            var evidenzPoco = _evidenzDao.ReaderToPoco(reader, false, evidenzOrdinals);
                            if (evidenzPoco != null)
                            {
                                // Follow-up Evidenz rows add their Menge and Betrag to the
                                // position's running totals and skip null amounts. Other Evidenz
                                // rows only set the open or completed flag, depending on
                                // ErledigtAm.
                                if (evidenzPoco.IstFolgeevidenz)
                                {
                                    if (evidenzPoco.Menge != null)
                                    {
                                        currentTmp.Item3.StueckFolgeevidenz += (int)evidenzPoco.Menge;
                                    }
                                    if (evidenzPoco.Betrag != null)
                                    {
                                        currentTmp.Item3.BetragFolgeevidenz += (decimal)evidenzPoco.Betrag;
                                    }
                                }
                                else
                                {
                                    // The flags are or-ed, so once true they stay true for this
                                    // tuple. MergePositionRows combines them across rows of the
                                    // same position.
                                    currentTmp.Item3.HatUnerledigteEvidenzen = currentTmp.Item3.HatUnerledigteEvidenzen || (evidenzPoco.ErledigtAm == null);
                                    currentTmp.Item3.HatErledigteEvidenzen = currentTmp.Item3.HatErledigteEvidenzen || (evidenzPoco.ErledigtAm != null);
                                }
                            }
                        }
                        tmpResult.Add(currentTmp);
                    }
                }
            }

            var result = new List<GutschriftPoco>();
            // Groups the per-row Gutschrift objects with GutschriftPoco.KeyEqComparer. LINQ makes
            // the first row's instance the group key, so that instance is filled and returned.
            // Groups come out in order of first appearance, which follows the Belegnummer ordering
            // from SQL.
            foreach (var gutschrift in tmpResult.GroupBy(g => g.Item1, GutschriftPoco.KeyEqComparer))
            {
                // Manual types keep every row as a separate position, sorted by Id and not merged.
                // A manual position joined to two Evidenz rows therefore appears twice, each copy
                // carrying the totals of its own row. Other types collapse rows with the same
                // position Id through MergePositionRows.
                if (gutschrift.Key.Typ == GutschriftTyp.GutschriftManual || gutschrift.Key.Typ == GutschriftTyp.LastschriftManual)
                {
                    gutschrift.Key.Positionen = gutschrift.Select(x => x.Item3).OrderBy(p => p.Id).ToList();
                }
                else
                {
                    gutschrift.Key.Positionen = gutschrift.Select(x => x.Item3).GroupBy(p => p.Id).Select(p => MergePositionRows(p)).ToList();
                }

                // Only the first row's Alphaschein is kept; the Alphaschein objects of the other
                // rows are discarded.
                gutschrift.Key.Alphaschein = gutschrift.First().Item2;
                // Aggregates the position flags with the same precedence as per position.
                // Bearbeitet is true only when no position still has open proposals.
                gutschrift.Key.Alphaschein.EvidenzVorschlaegeOffen = gutschrift.Key.Positionen.Any(p => p.EvidenzVorschlaegeOffen);
                gutschrift.Key.Alphaschein.EvidenzVorschlaegeBearbeitet = (!gutschrift.Key.Alphaschein.EvidenzVorschlaegeOffen) && gutschrift.Key.Positionen.Any(p => p.EvidenzVorschlaegeBearbeitet);
                gutschrift.Key.Alphaschein.Matches_HabenDifferenz = gutschrift.Key.Positionen.Any(p => p.IstDifferenz);

                result.Add(gutschrift.Key);
            }

            return result;
        }

        /// <summary>
        /// Folds the rows of one position into the first instance, which is mutated and returned.
        /// Follow-up quantities and amounts are summed and the Evidenz flags are or-ed; for
        /// example, rows with StueckFolgeevidenz 2 and 3 merge to 5. Every other field keeps the
        /// first row's value, since all rows of the group come from the same position row.
        /// </summary>
        private static AlphascheinPositionPoco MergePositionRows(IEnumerable<AlphascheinPositionPoco> rows)
        {
            var first = rows.First();
            foreach (var row in rows.Skip(1))
            {
                first.StueckFolgeevidenz += row.StueckFolgeevidenz;
                first.BetragFolgeevidenz += row.BetragFolgeevidenz;
                first.HatUnerledigteEvidenzen = first.HatUnerledigteEvidenzen || row.HatUnerledigteEvidenzen;
                first.HatErledigteEvidenzen = first.HatErledigteEvidenzen || row.HatErledigteEvidenzen;
            }
            return first;
        }

        /// <summary>
        /// Selects by the Alphaschein Id written as a literal. SingleOrDefault returns null when
        /// nothing matches and throws if the query yields more than one Gutschrift.
        /// </summary>
        public GutschriftPoco FindEager(AlphascheinPoco alphaschein)
        {
            var whereClause = new WhereClause();
            whereClause.AddCNFClause($"ak.Id = {alphaschein.Id}");

            return FindEager_Internal(whereClause).SingleOrDefault();
        }

        /// <summary>
        /// Non-eager lookup by Belegnummer using the shared filters without the release state,
        /// which is passed as null because this query does not join Alphaschein as ak. Returns
        /// Gutschrift rows only. A null Belegnummer throws before any SQL is built.
        /// </summary>
        public ICollection<GutschriftPoco> FindByBelegnummer(
            string belegnummer,
            GutschriftTyp[] typen,
            ArchiveNodePoco rekoLieferant,
            DateTime? von,
            DateTime? bis)
        {
            if (belegnummer == null)
            {
                throw new ArgumentNullException(nameof(belegnummer));
            }
            // Prefixes every column with the alias, so "[Id]" becomes "gut.[Id]".
            var selectStatement = _defaultSelectColumns.Replace("[", $"{this.TableQualifier}.[");

            var whereClause = new WhereClause();
            // Only this clause adds a parameter; the shared filters below are literals, so this
            // parameter binds the single '?' in the generated SQL.
            whereClause.AddCNFClause($"{this.TableQualifier}.Belegnummer = ?", collection => AddBelegnummer(collection).Value = belegnummer);
            AddBaseCnfClauses(whereClause, rekoLieferant, typen, null, von, bis);
            
            var sqlSelect = $@"
SELECT {selectStatement}
FROM {Table} {TableQualifier}
{whereClause.GenerateSQL()}
";
            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlSelect))
            {
                whereClause.AddParameters(cmd);
                // includeRelations false and the default ordinals fit the plain column list
                // selected above.
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

        /// <summary>
        /// Sets or clears the release on the Alphascheine of the given Gutschriften and then copies
        /// the same values onto each in-memory Alphaschein, which therefore must not be null. With
        /// a date, the GutschriftFreigabeAufgehoben link is first reset to NULL. A null date writes
        /// NULL to FreigegebenAm and leaves that link unchanged. An empty sequence does nothing,
        /// and the sequence is enumerated up to three times.
        /// </summary>
        public void UpdateFreigabe(
            IEnumerable<GutschriftPoco> gutschriften,
            DateTime? freigabeDatum,
            UserPoco freigegebenDurch)
        {
            if (gutschriften.Any())
            {
                // The Ids are written into the SQL as a comma-separated list, so Ids 4 and 9 give
                // "IN (4,9)". Only the two Alphaschein values are bound as parameters.
                var inClause = string.Join(",", gutschriften.Select(a => a.Id.ToString()));

                if (freigabeDatum.HasValue)
                {
                    // Aufhebung löschen
                    using (var cmdDAO = _cmdFactory.CreateOleDbCommand("Update "
                                                                + $"[Gutschrift]"
                                                                + " Set "
                                                                + "[GutschriftFreigabeAufgehoben_Id]=NULL"
                                                                + $" WHERE [Id] IN ({inClause})"))
                    {
                        cmdDAO.CommandType = CommandType.Text;
                        cmdDAO.Prepare();
                        cmdDAO.ExecuteNonQuery();
                    }
                }

                // Alphaschein freigeben
                using (var cmd = _cmdFactory.CreateOleDbCommand("Update "
                                                              + $"[Alphaschein]"
                                                              + " Set "
                                                              + $"[FreigegebenDurch_Id]=?, [FreigegebenAm]=?"
                                                              + $" Where [Gutschrift_Id] IN ({inClause})"))
                {
                    cmd.Parameters.Add("[FreigegebenDurch_Id]", OleDbType.Integer);
                    cmd.Parameters.Add("[FreigegebenAm]", OleDbType.Date);
                    // A null user or date binds DBNull, so the same call also revokes a release.
                    cmd.Parameters["[FreigegebenDurch_Id]"].Value = (object)freigegebenDurch?.Id ?? DBNull.Value;
                    cmd.Parameters["[FreigegebenAm]"].Value = (object)freigabeDatum ?? DBNull.Value;
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }

                foreach (var gutschrift in gutschriften)
                {
                    gutschrift.Alphaschein.FreigegebenAm = freigabeDatum;
                    gutschrift.Alphaschein.FreigegebenDurch = freigegebenDurch;
                }
            }
        }

        /// <summary>
        /// Writes only ReceivedMatchesWertAlreadyUsed for poco.Id and throws unless exactly one row
        /// was updated, for instance when the Id does not exist.
        /// </summary>
        public void UpdateRgPosMatchFields(GutschriftPoco poco)
        {
            using (var cmdDAO = _cmdFactory.CreateOleDbCommand("Update "
                                                         + $"{Table}"
                                                         + " SET [ReceivedMatchesWertAlreadyUsed]=?"
                                                         + " WHERE [Id]=?"))
            {
                cmdDAO.Parameters.Add("[ReceivedMatchesWertAlreadyUsed]", OleDbType.Boolean);
                cmdDAO.Parameters["[ReceivedMatchesWertAlreadyUsed]"].Value = poco.ReceivedMatchesWertAlreadyUsed;
                cmdDAO.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmdDAO.Prepare();

                if (cmdDAO.ExecuteNonQuery() != 1)
                {
                    throw new Exception($"Die Gutschrift konnte über den Primary Key nicht in der DB aktualisiert werden.");
                }
            }
        }

        public ICollection<GutschriftPoco> FindEager(ICollection<GutschriftPoco> primaryKeys)
        {
            // Returns early on an empty collection because the clause below would otherwise
            // contain "in ()", which is not valid SQL.
            if (primaryKeys.Any() == false)
            {
                return new List<GutschriftPoco>();
            }

            var whereClause = new WhereClause();
            // Adds one '?' per key, so three keys give "gut.Id in (?,?,?)". The callback then adds
            // one Id parameter per key in the same enumeration order.
            whereClause.AddCNFClause($"gut.Id in ({string.Join(",", primaryKeys.Select(p => "?"))})", collection =>
                {
                    primaryKeys.ForEach(p => AddId(collection).Value = p.Id);
                });

            return FindEager_Internal(whereClause);
        }

        /// <summary>
        /// Returns key-only POCOs for those given Ids that exist in the table. With includeStorno
        /// it also returns the cancellations that reference them and the originals they reference
        /// through StornoVonGutschrift_Id. UNION removes duplicates, so an Id reached both directly
        /// and through a link appears once. The query fixes no order for the result.
        /// </summary>
        public ICollection<GutschriftPoco> FindKeysSammelfreigabe(ICollection<GutschriftPoco> primaryKeys, bool includeStorno)
        {
            var result = new List<GutschriftPoco>();
            if (primaryKeys.Any() == false)
            {
                return result;
            }

            // Select over characters yields "?,?,?" for three keys, and the loop below adds one Id
            // parameter per key in the same order.
            var placeholders = string.Join(",", primaryKeys.Select(k => '?'));
            var selectBase = $@"
WITH FilteredGutschriften AS ( 
  SELECT Id, StornoVonGutschrift_Id 
  FROM Gutschrift a 
  WHERE Id in ({placeholders})
)
SELECT Id
FROM FilteredGutschriften";
            // The first branch finds rows whose StornoVonGutschrift_Id points at a selected
            // Gutschrift, and the second finds the rows a selected Gutschrift points at. Links are
            // followed one step only.
            var selectRelevantIds = $@"
UNION
SELECT b.Id
FROM FilteredGutschriften a
JOIN Gutschrift b on a.Id = b.StornoVonGutschrift_Id
UNION
SELECT b.Id
FROM FilteredGutschriften a
JOIN Gutschrift b on b.Id = a.StornoVonGutschrift_Id";
            var selectCommand = includeStorno
                ? selectBase + selectRelevantIds
                : selectBase;

            using (var cmd = _cmdFactory.CreateOleDbCommand(selectCommand))
            {
                foreach (var key in primaryKeys)
                {
                    AddId(cmd.Parameters).Value = key.Id;
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the Id column is selected, so each result carries just its key and
                        // is marked IsKeyOnly.
                        var poco = new GutschriftPoco { Id = reader.GetFieldValue<int>(0), IsKeyOnly = true };
                        result.Add(poco);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Looks up a Gutschrift by Belegnummer whose Typ is one of two given values and whose Kopf
        /// is a Rechnung of a given Typ. Returns the first row read when several match and null
        /// when none does.
        /// </summary>
        public GutschriftPoco FindOneInErwarteterSammelrechnung(string belegnummer)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "
                                                          + $"{SelectColumns(false)}"
                                                          + $" From {SelectTables(false)}"
                                                          + "\r\n Where "
                                                          + $"Belegnummer = ? AND Typ IN (?, ?) AND EXISTS(SELECT * FROM Rechnung r WHERE r.Id = Kopf_Id AND r.Typ = ?)"))
            {
                // The four parameters are added in the order of the '?' markers: Belegnummer, the
                // two Typ values, and then the Rechnung Typ through RechnungDao.AddTyp.
                const Int32 typInvoice = 3;
                const Int32 typCreditNote = 4;
                const Int32 typRechnungstyNormalerrechnung = 0;
                // A null Belegnummer binds DBNull, and since a comparison with NULL is never true,
                // the method then returns null.
                AddBelegnummer(cmd.Parameters).Value = belegnummer is null ? DBNull.Value : belegnummer;
                AddTyp(cmd.Parameters).Value = typInvoice;
                AddTyp(cmd.Parameters).Value = typCreditNote;
                RechnungDao.AddTyp(cmd.Parameters).Value = typRechnungstyNormalerrechnung;
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals).FirstOrDefault();
            }
        }

        /// <summary>
        /// Counts Gutschriften that have an Alphaschein, grouped by RekoLieferant_Id and Typ under
        /// the shared filters. Returns one tuple per pair, each with a key-only ArchiveNode.
        /// </summary>
        public ICollection<(ArchiveNodePoco, GutschriftTyp, int)> Count(
            ArchiveNodePoco rekoLieferant,
            GutschriftTyp[] typen,
            bool? freigegeben,
            DateTime? von,
            DateTime? bis)
        {
            var where = new WhereClause();
            // Without a supplier filter, rows with a NULL RekoLieferant_Id are excluded, which
            // keeps GetFieldValue<int>(0) below from meeting DBNull in the grouped result.
            if (rekoLieferant == null)
            {
                where.AddCNFClause("gut.RekoLieferant_Id IS NOT NULL");
            }

            AddBaseCnfClauses(where, rekoLieferant, typen, freigegeben, von, bis);

            // The inner join to Alphaschein as ak lets the freigegeben filter from
            // AddBaseCnfClauses refer to ak. It also restricts the count to Gutschriften that have
            // an Alphaschein, and a Gutschrift with several Alphascheine is counted once per
            // Alphaschein.
            var select = @"
SELECT gut.RekoLieferant_Id, gut.Typ, count(*)
  FROM Gutschrift gut
    JOIN Alphaschein ak ON gut.Id = ak.Gutschrift_Id
  " + where.GenerateSQL() + @"
  GROUP BY gut.RekoLieferant_Id, gut.Typ
";

            var result = new List<(ArchiveNodePoco rekoLieferant, GutschriftTyp typ, int count)>();

            using (var cmd = _cmdFactory.CreateOleDbCommand(select))
            {
                where.AddParameters(cmd);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns arrive in select order: the supplier Id, the type as int and the
                        // count.
                        var rekoArchiveNode = new ArchiveNodePoco { Id = reader.GetFieldValue<int>(0), IsKeyOnly = true };
                        result.Add((rekoArchiveNode
                            , (GutschriftTyp)reader.GetFieldValue<int>(1)
                            , reader.GetFieldValue<int>(2)));
                    }

                    return result;
                }
            }
        }

        #endregion
    }
}
