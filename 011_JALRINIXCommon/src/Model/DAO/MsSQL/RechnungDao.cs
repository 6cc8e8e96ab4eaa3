/*
 * Maps rows of the [Rechnung] table to RechnungPoco objects and back over OleDb. It offers single
 * and batched insert, update and delete, key and foreign-key lookups, and several purpose-built
 * queries. Writes bind values through positional ? placeholders, so the parameter helpers,
 * AddValueParameters and the column lists in the command strings must all keep one column order.
 * Reads go through ColumnOrdinals, which tells ReaderToPoco at which reader position each column
 * sits; the default layout runs from 0 to 18. FindEager_Internal places the ordinal layouts of
 * other DAOs behind the Rechnung columns in one UNION query, then folds the rows into one Rechnung
 * with its positions and match totals.
 */
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Unity;
using Unity.Interception.Utilities;
namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Datenbankoperationen für Rechnungen
    /// </summary>
    public sealed class RechnungDao : DaoBaseRange<RechnungPoco, RechnungDao.ColumnOrdinals>, IRechnungDao, IDataAccess<RechnungPoco>, IQueryRangeDataAccess<RechnungPoco>, IQueryDataAccess<RechnungPoco>, IReadDataAccess<RechnungPoco>, IWriteDataAccess<RechnungPoco>, IResetData
    {
        #region Tabelle

        /// <summary>
        /// Bracketed table name; the constructor joins it with _tableQualifier to form the aliased
        /// FROM part "[Rechnung] r" used by joined selects.
        /// </summary>
        private const string _table = "[Rechnung]";
        /// <summary>
        /// Alias used as prefix in joined selects and in the WHERE parts of the key and foreign-key
        /// queries. It is set to "r" in the constructor, the same alias that AddBaseCnfClauses,
        /// Count and FindEager_Internal write into their SQL text directly.
        /// </summary>
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Column list in the order of _defaultSelectColumnsOrdinals: the n-th column here is read
        /// at ordinal n, so adding or moving a column means changing both. The Replace("[", ...)
        /// calls in the constructor and in the eager queries rely on every column name being
        /// bracketed.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Typ], [Wert], [WertMWSt], [WertBrutto], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [TageslieferscheinFreigabeAufgehoben_Id], [GutschriftFreigabeAufgehoben_Id], [StorniertAm], [IsStorno], [StornoVonRechnungBelegnummer], [StornoVonRechnung_Id], [RekoLieferant_Id]";
        /// <summary>
        /// Default column list with every column prefixed by the alias, built in the constructor.
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Highest ordinal of the joined select, filled through the out parameter of
        /// GetJoinedOrdinals in the constructor; with the default ordinals it is 18.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Number of keys per group when DoFindByKey splits its input.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Eighteen placeholders for every column but Id, in the same order as AddValueParameters.
        /// OUTPUT INSERTED.[Id] makes the statement return the new identity as a one-row result,
        /// which is why both Insert overloads run it with ExecuteReader and read column 0 instead
        /// of calling ExecuteNonQuery.
        /// </summary>
        private const string _insertCommand = "Insert into [Rechnung]([Belegnummer], [Belegdatum], [Vertriebsweg_Id], [Typ], [Wert], [WertMWSt], [WertBrutto], [FreigegebenDurch_Id], [FreigegebenAm], [FreigegebenNummer], [FreigabeBemerkung], [TageslieferscheinFreigabeAufgehoben_Id], [GutschriftFreigabeAufgehoben_Id], [StorniertAm], [IsStorno], [StornoVonRechnungBelegnummer], [StornoVonRechnung_Id], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
        /// <summary>
        /// The same eighteen value placeholders followed by the Id placeholder last, so both Update
        /// overloads must add the Id parameter after the value parameters.
        /// </summary>
        private const string _updateCommand = "Update [Rechnung] Set [Belegnummer]=?, [Belegdatum]=?, [Vertriebsweg_Id]=?, [Typ]=?, [Wert]=?, [WertMWSt]=?, [WertBrutto]=?, [FreigegebenDurch_Id]=?, [FreigegebenAm]=?, [FreigegebenNummer]=?, [FreigabeBemerkung]=?, [TageslieferscheinFreigabeAufgehoben_Id]=?, [GutschriftFreigabeAufgehoben_Id]=?, [StorniertAm]=?, [IsStorno]=?, [StornoVonRechnungBelegnummer]=?, [StornoVonRechnung_Id]=?, [RekoLieferant_Id]=?\r\n  Where [Id]=?";
        /// <summary>
        /// Single Id placeholder, bound through AddId by both Delete overloads.
        /// </summary>
        private const string _deleteCommand = "Delete From [Rechnung]\r\n  Where [Id]=?";

        /// <summary>
        /// Source of every command this DAO runs; the constructor rejects null, so it is always set
        /// once an instance exists.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        public override string Table => _table;
        public override string TableQualifier => _tableQualifier;
        public override string JoinedSelectTables => _joinedSelectTables;
        public override string DefaultSelectColumns => _defaultSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;

        /// <summary>
        /// Default reading layout handed to the base class; the same instance FindByBelegnummer and
        /// FindEager_Internal pass to ReadAllFromCmd and ReaderToPoco.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Optional reader for extra joined columns, called by ReadAllFromCmd only when relations
        /// are requested and joined ordinals exist; the constructor assigns null.
        /// </summary>
        public Action<OleDbDataReader, RechnungPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Ordinals matching _defaultSelectColumns one to one. Its MaxOrdinal is 18, which
        /// FindEager_Internal uses as the point after which the blocks of the other DAOs begin at
        /// ordinal 19.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Belegnummer = 1,
            Belegdatum = 2,
            Vertriebsweg_Id = 3,
            Typ = 4,
            Wert = 5,
            WertMWSt = 6,
            WertBrutto = 7,
            FreigegebenDurch_Id = 8,
            FreigegebenAm = 9,
            FreigegebenNummer = 10,
            FreigabeBemerkung = 11,
            TageslieferscheinFreigabeAufgehoben_Id = 12,
            GutschriftFreigabeAufgehoben_Id = 13,
            StorniertAm = 14,
            IsStorno = 15,
            StornoVonRechnungBelegnummer = 16,
            StornoVonRechnung_Id = 17,
            RekoLieferant_Id = 18
        };
        #endregion

        #region Lazy

        /// <summary>
        /// Unity injects these Lazy properties after construction. Each private property below
        /// resolves its DAO on first access to Value and casts it to the concrete class, so a
        /// registration of a different implementation would fail with an InvalidCastException at
        /// that first use, not when this DAO is built.
        /// </summary>
        [Dependency]
        public Lazy<ITageslieferscheinDao> TageslieferscheinDaoLazy { get; set; }
        /// <summary>
        /// Supplies ordinals, column list and row reading for the Tageslieferschein position block
        /// of FindEager_Internal.
        /// </summary>
        private TageslieferscheinDao _tageslieferscheinDao => (TageslieferscheinDao)TageslieferscheinDaoLazy.Value;

        [Dependency]
        public Lazy<IRechnungMatchDao> RechnungMatchDaoLazy { get; set; }
        /// <summary>
        /// Used only in FindEager_Internal to find which Rechnung a position whose match value was
        /// already used is matched with.
        /// </summary>
        private RechnungMatchDao _rechnungMatchDao => (RechnungMatchDao)RechnungMatchDaoLazy.Value;

        [Dependency]
        public Lazy<IGutschriftDao> GutschriftDaoLazy { get; set; }
        /// <summary>
        /// Supplies ordinals, column list and row reading for the Gutschrift position block of
        /// FindEager_Internal.
        /// </summary>
        private GutschriftDao _gutschriftDao => (GutschriftDao)GutschriftDaoLazy.Value;

        [Dependency]
        public Lazy<IAlphascheinDao> AlphascheinDaoLazy { get; set; }
        /// <summary>
        /// Supplies ordinals, column list and row reading for the Alphaschein block read alongside
        /// each Gutschrift position.
        /// </summary>
        private AlphascheinDao _alphascheinDao => (AlphascheinDao)AlphascheinDaoLazy.Value;

        [Dependency]
        public Lazy<IUserDao> UserDaoLazy { get; set; }
        /// <summary>
        /// Reads two user blocks in FindEager_Internal: the approver of the Rechnung and the
        /// approver of a position.
        /// </summary>
        private UserDao _userDao => (UserDao)UserDaoLazy.Value;
        #endregion

        /// <summary>
        /// Needs the command factory; the related DAOs arrive later by property injection, so the
        /// constructor touches none of them.
        /// </summary>
        public RechnungDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // Fails at once on a missing factory rather than on the first query.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            // Has to be set before the next two lines, because the TableQualifier property reads
            // this field and would return null otherwise.
            _tableQualifier = string.Intern("r");
            // Gives "[Rechnung] r".
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Prefixes every bracketed column with the alias, so "[Id], [Belegnummer]" becomes
            // "r.[Id], r.[Belegnummer]"; the default ordinals still apply because only the names
            // change, not their order.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            // Only the out value is used here; the default ordinals are already set, because field
            // initializers run before the constructor body.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            JoinedSelectReading = null;
        }

        #region Parameter

        /// <summary>
        /// Each Add helper creates a parameter typed for its column and named after it unless
        /// paramName is given. The name lets SetValueParameters and the batch loops find the
        /// parameter again, while OleDb binds ? markers by position, so the call order decides
        /// which placeholder a parameter fills.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);

        /// <summary>
        /// Sized to 255 characters, the same size as StornoVonRechnungBelegnummer.
        /// </summary>
        internal static OleDbParameter AddBelegnummer(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Belegnummer]", OleDbType.VarWChar, 255);

        /// <summary>
        /// Date-typed, like FreigegebenAm and StorniertAm.
        /// </summary>
        internal static OleDbParameter AddBelegdatum(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Belegdatum]", OleDbType.Date);

        internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);

        /// <summary>
        /// Integer parameter; SetValueParameters stores the enum through an int cast.
        /// </summary>
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);

        /// <summary>
        /// Decimal declared with precision 15 and scale 2; WertMWSt and WertBrutto use the same
        /// settings.
        /// </summary>
        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

        internal static OleDbParameter AddWertMWSt(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(new OleDbParameter(paramName ?? "[WertMWSt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

        internal static OleDbParameter AddWertBrutto(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(new OleDbParameter(paramName ?? "[WertBrutto]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

        internal static OleDbParameter AddFreigegebenDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[FreigegebenDurch_Id]", OleDbType.Integer);

        internal static OleDbParameter AddFreigegebenAm(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[FreigegebenAm]", OleDbType.Date);

        internal static OleDbParameter AddFreigegebenNummer(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[FreigegebenNummer]", OleDbType.Integer);

        /// <summary>
        /// Sized to 1000 characters, the longest text parameter of the table.
        /// </summary>
        internal static OleDbParameter AddFreigabeBemerkung(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);

        internal static OleDbParameter AddTageslieferscheinFreigabeAufgehoben_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[TageslieferscheinFreigabeAufgehoben_Id]", OleDbType.Integer);

        internal static OleDbParameter AddGutschriftFreigabeAufgehoben_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[GutschriftFreigabeAufgehoben_Id]", OleDbType.Integer);

        internal static OleDbParameter AddStorniertAm(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[StorniertAm]", OleDbType.Date);

        /// <summary>
        /// Boolean parameter for the storno flag; SetValueParameters writes it without a null
        /// check.
        /// </summary>
        internal static OleDbParameter AddIsStorno(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[IsStorno]", OleDbType.Boolean);

        internal static OleDbParameter AddStornoVonRechnungBelegnummer(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[StornoVonRechnungBelegnummer]", OleDbType.VarWChar, 255);

        internal static OleDbParameter AddStornoVonRechnung_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[StornoVonRechnung_Id]", OleDbType.Integer);

        internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);

        /// <summary>
        /// Legt alle Wert-Parameter (ohne Id) in Spaltenreihenfolge an.
        /// </summary>
        private static void AddValueParameters(OleDbParameterCollection parameters)
        {
            // The order of these calls is the order of the ? markers in _insertCommand and of the
            // first eighteen in _updateCommand. Swapping two calls with compatible types would
            // write the values into each other's columns without an error.
            AddBelegnummer(parameters);
            AddBelegdatum(parameters);
            AddVertriebsweg_Id(parameters);
            AddTyp(parameters);
            AddWert(parameters);
            AddWertMWSt(parameters);
            AddWertBrutto(parameters);
            AddFreigegebenDurch_Id(parameters);
            AddFreigegebenAm(parameters);
            AddFreigegebenNummer(parameters);
            AddFreigabeBemerkung(parameters);
            AddTageslieferscheinFreigabeAufgehoben_Id(parameters);
            AddGutschriftFreigabeAufgehoben_Id(parameters);
            AddStorniertAm(parameters);
            AddIsStorno(parameters);
            AddStornoVonRechnungBelegnummer(parameters);
            AddStornoVonRechnung_Id(parameters);
            AddRekoLieferant_Id(parameters);
        }

        /// <summary>
        /// Überträgt die Werte einer Rechnung in die Wert-Parameter.
        /// </summary>
        private static void SetValueParameters(OleDbParameterCollection parameters, RechnungPoco poco)
        {
            // Parameters are found by name, so AddValueParameters must have run on this collection
            // first. Every null reference or null value becomes DBNull.Value, which ADO.NET needs
            // to send SQL NULL.
            parameters["[Belegnummer]"].Value = (object)poco.Belegnummer ?? DBNull.Value;
            // Belegdatum, Wert and IsStorno are written directly without a null fallback.
            parameters["[Belegdatum]"].Value = poco.Belegdatum;
            // For a relation only its Id is written; a missing relation object gives NULL in the
            // foreign-key column.
            parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
            // The enum is stored as its integer value; ReaderToPoco casts it back to RechnungTyp.
            parameters["[Typ]"].Value = (int)poco.Typ;
            parameters["[Wert]"].Value = poco.Wert;
            parameters["[WertMWSt]"].Value = (object)poco.WertMWSt ?? DBNull.Value;
            parameters["[WertBrutto]"].Value = (object)poco.WertBrutto ?? DBNull.Value;
            parameters["[FreigegebenDurch_Id]"].Value = (object)poco.FreigegebenDurch?.Id ?? DBNull.Value;
            parameters["[FreigegebenAm]"].Value = (object)poco.FreigegebenAm ?? DBNull.Value;
            parameters["[FreigegebenNummer]"].Value = (object)poco.FreigegebenNummer ?? DBNull.Value;
            parameters["[FreigabeBemerkung]"].Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
            parameters["[TageslieferscheinFreigabeAufgehoben_Id]"].Value = (object)poco.TageslieferscheinFreigabeAufgehoben?.Id ?? DBNull.Value;
            parameters["[GutschriftFreigabeAufgehoben_Id]"].Value = (object)poco.GutschriftFreigabeAufgehoben?.Id ?? DBNull.Value;
            parameters["[StorniertAm]"].Value = (object)poco.StorniertAm ?? DBNull.Value;
            parameters["[IsStorno]"].Value = poco.IsStorno;
            parameters["[StornoVonRechnungBelegnummer]"].Value = (object)poco.StornoVonRechnungBelegnummer ?? DBNull.Value;
            parameters["[StornoVonRechnung_Id]"].Value = (object)poco.StornoVonRechnung?.Id ?? DBNull.Value;
            parameters["[RekoLieferant_Id]"].Value = (object)poco.RekoLieferant?.Id ?? DBNull.Value;
        }
        #endregion

        #region Lesen

        /// <summary>
        /// Passes the highest ordinal of the given layout out through maxOrdinal; ReadAllFromCmd
        /// hands that value to readCustomColumns, and the constructor uses it for
        /// _defaultJoinedSelectMaxOrdinal.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Loads every row; the base class chooses the column list and the tables from
        /// includeRelations, and ReadAllFromCmd turns the rows into pocos.
        /// </summary>
        protected override ICollection<RechnungPoco> DoReadAll(bool includeRelations)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand($"Select {base.SelectColumns(includeRelations)} From {base.SelectTables(includeRelations)}"))
            {
                return base.ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <summary>
        /// Only poco.Id is used as the key. Returns null when no row has that Id; SingleOrDefault
        /// throws if the query yields more than one row.
        /// </summary>
        public override RechnungPoco FindOneByKey(RechnungPoco poco, bool includeRelations = true)
        {
            // The Id is qualified with the alias so the condition stays unambiguous when the base
            // class adds joined tables.
            string command = $"Select {base.SelectColumns(includeRelations)} From {base.SelectTables(includeRelations)}\r\n Where {TableQualifier}.[Id]=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(command))
            {
                AddId(cmd.Parameters).Value = poco.Id;
                return base.ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }

        /// <summary>
        /// Gives one entry per key, with null where FindOneByKey found nothing; the keys are
        /// grouped in 500s, but each key still runs its own query through FindOneByKey.
        /// </summary>
        protected override ICollection<RechnungPoco> DoFindByKey(IEnumerable<RechnungPoco> primaryKeys, bool includeRelations)
        {
            List<RechnungPoco> result = new List<RechnungPoco>();
            foreach (IEnumerable<RechnungPoco> batch in EnumerableTools.Batch(primaryKeys, _findByKeyBatchSize))
            {
                foreach (RechnungPoco primaryKey in batch)
                {
                    result.Add(FindOneByKey(primaryKey, includeRelations));
                }
            }
            return result;
        }

        /// <summary>
        /// Each FindByFKey method hands its column name and matching parameter helper to
        /// FindByForeignKey; a null foreign-key object gives a null Id.
        /// </summary>
        public ICollection<RechnungPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[Vertriebsweg_Id]", AddVertriebsweg_Id, foreignKey?.Id, includeRelations);
        }

        public ICollection<RechnungPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[FreigegebenDurch_Id]", AddFreigegebenDurch_Id, foreignKey?.Id, includeRelations);
        }

        public ICollection<RechnungPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[TageslieferscheinFreigabeAufgehoben_Id]", AddTageslieferscheinFreigabeAufgehoben_Id, foreignKey?.Id, includeRelations);
        }

        public ICollection<RechnungPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[GutschriftFreigabeAufgehoben_Id]", AddGutschriftFreigabeAufgehoben_Id, foreignKey?.Id, includeRelations);
        }

        public ICollection<RechnungPoco> FindByFKeyStornoVonRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[StornoVonRechnung_Id]", AddStornoVonRechnung_Id, foreignKey?.Id, includeRelations);
        }

        public ICollection<RechnungPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            return FindByForeignKey("[RekoLieferant_Id]", AddRekoLieferant_Id, foreignKey?.Id, includeRelations);
        }

        /// <summary>
        /// Rechnungen über eine Fremdschlüsselspalte laden.
        /// </summary>
        private ICollection<RechnungPoco> FindByForeignKey(string column, Func<OleDbParameterCollection, string, OleDbParameter> addParameter, int? foreignKeyId, bool includeRelations)
        {
            // The column is appended with the alias, for example "r.[Vertriebsweg_Id]=?".
            string command = $"Select {base.SelectColumns(includeRelations)} From {base.SelectTables(includeRelations)}\r\n Where {TableQualifier}.{column}=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(command))
            {
                // A null id is bound as DBNull; under standard SQL null comparison "=" with NULL
                // is not true, so that finds no rows rather than the rows without the relation.
                addParameter(cmd.Parameters, null).Value = (object)foreignKeyId ?? DBNull.Value;
                return base.ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <summary>
        /// Runs the command, turns each row into a poco through the base ReaderToPoco and skips
        /// rows for which it returns null. Joined and custom columns are read after that, and the
        /// list then goes through ReadAllFromCmdPostProcessRelations before it is returned.
        /// </summary>
        protected override List<RechnungPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RechnungPoco, int> readCustomColumns = null)
        {
            List<RechnungPoco> result = new List<RechnungPoco>();
            using (OleDbDataReader dataReader = cmd.ExecuteReader())
            {
                // Computed once per command, not per row, since the layout is the same for every
                // row.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (dataReader.Read())
                {
                    RechnungPoco poco = base.ReaderToPoco(dataReader, includeRelations, ordinals);
                    // Rows the base reader turns into null do not appear in the result.
                    if (poco == null)
                        continue;

                    if (includeRelations && joinedOrdinals.HasValue)
                    {
                        JoinedSelectReading(dataReader, poco, joinedOrdinals.Value);
                    }
                    // Custom readers get maxOrdinal so they can read their own columns from
                    // maxOrdinal + 1 onward.
                    readCustomColumns?.Invoke(dataReader, poco, maxOrdinal);
                    result.Add(poco);
                }
            }
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Liest einen Fremdschlüssel; null bei DBNull.
        /// </summary>
        private static int? ReadKey(OleDbDataReader reader, int ordinal)
        {
            // The value is unboxed straight to int, so the column must come back as a 32-bit
            // integer; for example 42 gives 42 and DBNull gives null.
            object value = reader.GetValue(ordinal);
            return value != null && value != DBNull.Value ? (int?)(int)value : null;
        }

        /// <summary>
        /// Each relation starts as a key-only object and is either given the Id read from its
        /// column or set to null when that column is NULL; for example Vertriebsweg_Id 7 leaves a
        /// key-only Vertriebsweg with Id 7. A column whose ordinal is null is not read, so its
        /// property keeps its default and its relation keeps the key-only object with the default
        /// Id.
        /// </summary>
        protected override RechnungPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            RechnungPoco poco = new RechnungPoco
            {
                Vertriebsweg = new VertriebswegPoco { IsKeyOnly = true },
                FreigegebenDurch = new UserPoco { IsKeyOnly = true },
                TageslieferscheinFreigabeAufgehoben = new TageslieferscheinPoco { IsKeyOnly = true },
                GutschriftFreigabeAufgehoben = new GutschriftPoco { IsKeyOnly = true },
                StornoVonRechnung = new RechnungPoco { IsKeyOnly = true },
                RekoLieferant = new ArchiveNodePoco { IsKeyOnly = true }
            };

            // Id, Belegdatum, Typ, Wert and IsStorno are read with GetFieldValue, which throws on
            // a NULL value; the other scalar columns go through CheckForDBNull and may come back
            // null.
            if (ordinals.Id.HasValue)
                poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            if (ordinals.Belegnummer.HasValue)
                poco.Belegnummer = reader.CheckForDBNull<string>(ordinals.Belegnummer.Value);
            if (ordinals.Belegdatum.HasValue)
                poco.Belegdatum = reader.GetFieldValue<DateTime>(ordinals.Belegdatum.Value);
            if (ordinals.Vertriebsweg_Id.HasValue && poco.Vertriebsweg != null)
            {
                int? id = ReadKey(reader, ordinals.Vertriebsweg_Id.Value);
                if (id.HasValue)
                    poco.Vertriebsweg.Id = id.Value;
                else
                    poco.Vertriebsweg = null;
            }
            if (ordinals.Typ.HasValue)
                poco.Typ = (RechnungTyp)reader.GetFieldValue<int>(ordinals.Typ.Value);
            if (ordinals.Wert.HasValue)
                poco.Wert = reader.GetFieldValue<decimal>(ordinals.Wert.Value);
            if (ordinals.WertMWSt.HasValue)
                poco.WertMWSt = reader.CheckForDBNull<decimal?>(ordinals.WertMWSt.Value);
            if (ordinals.WertBrutto.HasValue)
                poco.WertBrutto = reader.CheckForDBNull<decimal?>(ordinals.WertBrutto.Value);
            if (ordinals.FreigegebenDurch_Id.HasValue && poco.FreigegebenDurch != null)
            {
                int? id = ReadKey(reader, ordinals.FreigegebenDurch_Id.Value);
                if (id.HasValue)
                    poco.FreigegebenDurch.Id = id.Value;
                else
                    poco.FreigegebenDurch = null;
            }
            if (ordinals.FreigegebenAm.HasValue)
                poco.FreigegebenAm = reader.CheckForDBNull<DateTime?>(ordinals.FreigegebenAm.Value);
            if (ordinals.FreigegebenNummer.HasValue)
                poco.FreigegebenNummer = reader.CheckForDBNull<int?>(ordinals.FreigegebenNummer.Value);
            if (ordinals.FreigabeBemerkung.HasValue)
                poco.FreigabeBemerkung = reader.CheckForDBNull<string>(ordinals.FreigabeBemerkung.Value);
            if (ordinals.TageslieferscheinFreigabeAufgehoben_Id.HasValue && poco.TageslieferscheinFreigabeAufgehoben != null)
            {
                int? id = ReadKey(reader, ordinals.TageslieferscheinFreigabeAufgehoben_Id.Value);
                if (id.HasValue)
                    poco.TageslieferscheinFreigabeAufgehoben.Id = id.Value;
                else
                    poco.TageslieferscheinFreigabeAufgehoben = null;
            }
            if (ordinals.GutschriftFreigabeAufgehoben_Id.HasValue && poco.GutschriftFreigabeAufgehoben != null)
            {
                int? id = ReadKey(reader, ordinals.GutschriftFreigabeAufgehoben_Id.Value);
                if (id.HasValue)
                    poco.GutschriftFreigabeAufgehoben.Id = id.Value;
                else
                    poco.GutschriftFreigabeAufgehoben = null;
            }
            if (ordinals.StorniertAm.HasValue)
                poco.StorniertAm = reader.CheckForDBNull<DateTime?>(ordinals.StorniertAm.Value);
            if (ordinals.IsStorno.HasValue)
                poco.IsStorno = reader.GetFieldValue<bool>(ordinals.IsStorno.Value);
            if (ordinals.StornoVonRechnungBelegnummer.HasValue)
                poco.StornoVonRechnungBelegnummer = reader.CheckForDBNull<string>(ordinals.StornoVonRechnungBelegnummer.Value);
            if (ordinals.StornoVonRechnung_Id.HasValue && poco.StornoVonRechnung != null)
            {
                int? id = ReadKey(reader, ordinals.StornoVonRechnung_Id.Value);
                if (id.HasValue)
                    poco.StornoVonRechnung.Id = id.Value;
                else
                    poco.StornoVonRechnung = null;
            }
            if (ordinals.RekoLieferant_Id.HasValue && poco.RekoLieferant != null)
            {
                int? id = ReadKey(reader, ordinals.RekoLieferant_Id.Value);
                if (id.HasValue)
                    poco.RekoLieferant.Id = id.Value;
                else
                    poco.RekoLieferant = null;
            }
            // Returned with its relations as key-only objects; loading their data is left to the
            // callers.
            return poco;
        }

        private List<RechnungPoco> ReadAllFromCmdPostProcessRelations(List<RechnungPoco> result, bool includeRelations)
        {
            return result;
        }
        #endregion

        #region Schreiben

        /// <summary>
        /// Builds, fills and prepares the command, then reads the one row that OUTPUT INSERTED.[Id]
        /// returns and writes the new Id back into the poco, so the caller sees the database key
        /// afterwards.
        /// </summary>
        public void Insert(RechnungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_insertCommand))
            {
                AddValueParameters(cmd.Parameters);
                SetValueParameters(cmd.Parameters, poco);
                // Text command with positional parameters; Prepare comes last, after all
                // parameters exist.
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    dataReader.Read();
                    // Reads column 0 of the single OUTPUT row; the poco's earlier Id is
                    // overwritten.
                    poco.Id = dataReader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Parameters are created and the command prepared once; for each poco only the values
        /// change, and each poco gets its new Id. Returns the number of pocos processed, so an
        /// empty sequence gives 0 without running the statement.
        /// </summary>
        public int Insert(IEnumerable<RechnungPoco> pocos)
        {
            int count = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_insertCommand))
            {
                AddValueParameters(cmd.Parameters);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (RechnungPoco poco in pocos)
                {
                    // Overwrites every value parameter, so nothing from the previous poco carries
                    // over.
                    SetValueParameters(cmd.Parameters, poco);
                    using (OleDbDataReader dataReader = cmd.ExecuteReader())
                    {
                        dataReader.Read();
                        poco.Id = dataReader.GetInt32(0);
                    }
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns true when at least one row had the poco's Id; false means no row matched, for
        /// example an Id whose row was deleted.
        /// </summary>
        public bool Update(RechnungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_updateCommand))
            {
                AddValueParameters(cmd.Parameters);
                SetValueParameters(cmd.Parameters, poco);
                // Added after the value parameters because the Id placeholder is the last ? in
                // _updateCommand.
                AddId(cmd.Parameters).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Prepares once and reuses the command for every poco; returns how many pocos matched a
        /// row.
        /// </summary>
        public int Update(IEnumerable<RechnungPoco> pocos)
        {
            int count = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_updateCommand))
            {
                AddValueParameters(cmd.Parameters);
                // The Id parameter is created here without a value and filled inside the loop,
                // still after the value parameters in the collection.
                AddId(cmd.Parameters);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (RechnungPoco poco in pocos)
                {
                    SetValueParameters(cmd.Parameters, poco);
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Counts only pocos whose Id matched a row, so the result can be lower than
                    // the number of pocos.
                    if (cmd.ExecuteNonQuery() > 0)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The row count from ExecuteNonQuery is ignored, so deleting an Id with no row returns
        /// without an error.
        /// </summary>
        public void Delete(RechnungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_deleteCommand))
            {
                AddId(cmd.Parameters).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Prepares once and counts the pocos whose Id removed a row; an empty sequence gives 0.
        /// </summary>
        public int Delete(IEnumerable<RechnungPoco> pocos)
        {
            int count = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(_deleteCommand))
            {
                AddId(cmd.Parameters);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (RechnungPoco poco in pocos)
                {
                    // Only the Id value changes between executions of the prepared command.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes every row of the table, with no filter and no row count returned.
        /// </summary>
        public void DeleteAll()
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Rechnung]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        /// <summary>
        /// Finde Rechnungen für die Dokumentenerfassung.
        /// </summary>
        /// <param name="rekoLieferant">Fabrik, von welcher die Rechnung bzw. Rechnungsposition kommt.</param>
        /// <param name="typen">Typ der Rechnung bzw. Rechnungsposition.</param>
        /// <param name="freigegeben">Boolean, ob die Rechnung freigegeben ist.</param>
        /// <param name="von">Belegdatum von.</param>
        /// <param name="bis">Belegdatum bis.</param>
        /// <param name="nurMitDifferenzen">Ggf. nur Rechnungen mit bzw. ohne Differenzen.</param>
        /// <returns>Liste an Rechnungen inkl. Rechnungspositionen.</returns>
        public ICollection<RechnungPoco> FindEager(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis, bool? nurMitDifferenzen)
        {
            // Rahmenabfrage für Rechnungen, Rechnungspositionen und Daten dafür
            WhereClause where = new WhereClause();
            // Supplier, types, release state and document-date range are added as conjunctive
            // clauses on the alias r used by FindEager_Internal.
            AddBaseCnfClauses(where, rekoLieferant, typen, freigegeben, von, bis);
            // Returns only Rechnungen that have at least one position, with their match totals
            // already computed.
            List<RechnungPoco> result = FindEager_Internal(where);

            // Without a value for nurMitDifferenzen the eager result is returned unfiltered.
            if (nurMitDifferenzen.HasValue)
            {
                List<RechnungPoco> filteredResult = new List<RechnungPoco>();
                foreach (var poco in result)
                {
                    // A Rechnung of type Invoiced never counts as having a difference here. For
                    // the others the difference is Wert minus the matched sum, with a null sum, as
                    // set for storno Rechnungen, counting as 0. Example: Wert 100 and Matches_Wert
                    // 90 leave 10, a difference; 100 and 100 leave 0, and then only
                    // Matches_HabenDifferenz decides.
                    var hasRechnungsPositionDifferenz = poco.Typ != RechnungTyp.Invoiced && (((poco.Wert - poco.Matches_Wert) ?? 0) != 0 || poco.Matches_HabenDifferenz);
                    // true keeps only Rechnungen with a difference, false only those without.
                    if (hasRechnungsPositionDifferenz == nurMitDifferenzen)
                        filteredResult.Add(poco);
                }
                result = filteredResult;
            }

            return result;
        }

        /// <summary>
        /// Hilffunktion zum Hinzufügen der Hauptabfragen bei der Rechnung-(Position)
        /// </summary>
        /// <param name="where">CNF-Klauseln, an welche die Einschränkungen angehängt werden.</param>
        /// <param name="rekoLieferant">Fabrik, von welcher die Rechnung bzw. Rechnungsposition kommt.</param>
        /// <param name="typen">Typ der Rechnung bzw. Rechnungsposition.</param>
        /// <param name="freigegeben">Boolean, ob die Rechnung freigegeben ist.</param>
        /// <param name="von">Belegdatum von.</param>
        /// <param name="bis">Belegdatum bis.</param>
        private static void AddBaseCnfClauses(WhereClause where, ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // The supplier Id is an integer written straight into the SQL text, qualified with the
            // r alias that every caller's query uses.
            if (rekoLieferant != null) {
                where.AddCNFClause($"r.RekoLieferant_Id = {rekoLieferant.Id}");
            }
            // A null or empty array adds no type filter; one type gives an equality test and
            // several give an IN list, for example two types with values 1 and 2 give "r.Typ IN
            // (1, 2)".
            if (typen != null) {
                if (typen.Length == 1) {
                    where.AddCNFClause($"r.Typ = {(int)typen[0]}");
                } else if (typen.Length > 1) {
                    where.AddCNFClause($"r.Typ IN ({string.Join(", ", typen.Select(x => (int)x))})");
                }
            }
            // Release is judged only by whether FreigegebenAm is set; a null argument leaves the
            // release state unfiltered.
            if (freigegeben.HasValue) {
                if (freigegeben.Value) {
                    where.AddCNFClause($"r.[FreigegebenAm] IS NOT NULL");
                } else {
                    where.AddCNFClause($"r.[FreigegebenAm] IS NULL");
                }
            }
            where.AddCNFClauseDateTimeRangeOverlap("r.[Belegdatum]", false, von, true, bis, true);
        }

        /// <summary>
        /// Finde eine Rechnung eager. Alle Rechnungspositionen und die Daten für Daten inkl. Matches hinzugefügt.
        /// </summary>
        /// <param name="primaryKey">Mitzuladende Rechnung.</param>
        public RechnungPoco FindEager(RechnungPoco primaryKey)
        {
            // Returns null when the key has no Rechnung or when that Rechnung has no positions and
            // is therefore left out by FindEager_Internal.
            return FindEager(new RechnungPoco[] { primaryKey }).SingleOrDefault();
        }

        /// <summary>
        /// Finde Rechnungen eager. Alle Rechnungspositionen und die Daten für Daten inkl. Matches hinzugefügt.
        /// </summary>
        /// <param name="primaryKeys">Mitzuladende Rechnungen.</param>
        public ICollection<RechnungPoco> FindEager(ICollection<RechnungPoco> primaryKeys)
        {
            // Returns early because an IN list with no entries is not valid SQL.
            if (!primaryKeys.Any())
                return new List<RechnungPoco>();

            // Rahmenabfrage für Rechnungen, Rechnungspositionen und Daten dafür
            WhereClause where = new WhereClause();
            where.AddCNFClause("r.Id in (" + string.Join(",", primaryKeys.Select(p => "?")) + ")", collection =>
            {
                // The callback adds one Id parameter per placeholder in the order of primaryKeys,
                // since the ? markers are bound by position.
                primaryKeys.ForEach(p =>
                {
                    AddId(collection).Value = p.Id;
                });
            });

            // Both public FindEager paths end here; only the WHERE clause differs between them.
            return FindEager_Internal(where);
        }

        /// <summary>
        /// Abfragen von Rechnungen inkl. des ggf. zugehörigen Tageslieferscheins und Evidenz-Information.
        /// Daten für Daten inkl. Matches hinzugefügt.
        /// </summary>
        /// <param name="where">SQL-Abfrage mit welchen Kriterien die Rechnungen gefunden werden sollen.</param>
        private List<RechnungPoco> FindEager_Internal(WhereClause @where)
        {
            // SQL-Datenabfrage für alle Rechnungen, inkl. Tageslieferscheine und ggf. Match-Informationen
            TageslieferscheinDao.ColumnOrdinals tlColumnOrdinals =
                 _tageslieferscheinDao.GetOrdinals(_defaultSelectColumnsOrdinals.MaxOrdinal + 1);
            // Each block starts one past the end of the previous one: Rechnung takes 0 to 18, the
            // Tageslieferschein block starts at 19, then come Gutschrift, Alphaschein and two User
            // blocks. The column lists in both SELECTs below must keep exactly this order, or
            // every later block is read from the wrong columns.
            GutschriftDao.ColumnOrdinals guColumnOrdinals =
              _gutschriftDao.GetOrdinals(tlColumnOrdinals.MaxOrdinal + 1);
            AlphascheinDao.ColumnOrdinals alColumnOrdinals =
              _alphascheinDao.GetOrdinals(guColumnOrdinals.MaxOrdinal + 1);
            // The first User block is read from the uk alias, the approver of the Rechnung; the
            // second from the u alias, the approver of a position, matching the order of the two
            // user column lists in both SELECTs.
            UserDao.ColumnOrdinals uColumnOrdinals =
              _userDao.GetOrdinals(alColumnOrdinals.MaxOrdinal + 1);
            UserDao.ColumnOrdinals uTlColumnOrdinals =
               _userDao.GetOrdinals(uColumnOrdinals.MaxOrdinal + 1);

            // Five extra columns follow the last block and are read at matchesOrdinal + 1 to + 5:
            // match value, match release date, match remark, evidence count and the count of own
            // documents.
            int matchesOrdinal = uTlColumnOrdinals.MaxOrdinal;

            // The Rechnung columns prefixed with r., in the default order, so
            // _defaultSelectColumnsOrdinals reads them at 0 to 18.
            string SelectFields = _defaultSelectColumns.Replace("[", "r.[");
            string _tlDefaultSelectColumnsForRechnung = _tageslieferscheinDao.DefaultSelectColumns.Replace("[", "tag.[");
            // In the first half of the UNION the Gutschrift and Alphaschein blocks, and in the
            // second half the Tageslieferschein block, are all NULL columns, so both halves have
            // the same number of columns at the same positions. A UNION takes its column names
            // from the first SELECT, and reading goes by ordinal, so these aliases do not affect
            // reading.
            string _tlDefaultSelectColumnsForGutschrift = _tageslieferscheinDao.DefaultSelectColumns.Replace("[", "NULL AS [");
            string _guDefaultSelectColumnsForRechnung = _gutschriftDao.DefaultSelectColumns.Replace("[", "g.[");
            string _guDefaultSelectColumnsForGutschrift = _gutschriftDao.DefaultSelectColumns.Replace("[", "NULL AS [g_");
            string _alDefaultSelectColumnsForRechnung = _alphascheinDao.DefaultSelectColumns.Replace("[", "a.[");
            string _alDefaultSelectColumnsForGutschrift = _alphascheinDao.DefaultSelectColumns.Replace("[", "NULL AS [a_");
            string _uDefaultSelectColumnsForStatususer = _userDao.DefaultSelectColumns.Replace("[", "uk.[");
            string _uDefaultSelectColumnsForuser = _userDao.DefaultSelectColumns.Replace("[", "u.[");

            // Verwende WhereClauses getrennt für beide Abfragen
            WhereClause whereClause1 = where;
            // Both names refer to the same WhereClause object, whose SQL text goes into both
            // halves of the UNION.
            WhereClause whereClause2 = where;
            string whereClause1String = whereClause1.GenerateSQL();
            string whereClause2String = whereClause2.GenerateSQL();

            // First half: each Rechnung with its Tageslieferschein positions of Typ 3 and their
            // matches. Second half: the same Rechnung with its Gutschrift positions of Typ 3 or 4,
            // their Alphaschein and matches. A Rechnung without positions still gives one row from
            // each half with the position blocks NULL, and UNION removes fully identical rows.
            string command = $@"
SELECT
  {SelectFields},
  {_tlDefaultSelectColumnsForRechnung},
  {_guDefaultSelectColumnsForGutschrift},
  {_alDefaultSelectColumnsForGutschrift},
  {_uDefaultSelectColumnsForStatususer},
  {_uDefaultSelectColumnsForuser},
  match.Wert AS match_wert,
  tagm.FreigegebenAm AS match_FreigegebenAm,
  tagm.FreigabeBemerkung AS match_FreigabeBemerkung,
  (Select COUNT(*) FROM Evidenz e Where e.ZuTageslieferschein_Id = tag.Id AND e.ZuschlagTyp IS NULL) AS EvidenzAngelegt,
  (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Rechnung_Id = r.Id AND Dokument.IstEigen = 1) as EigeneDokumente
FROM Rechnung r
  LEFT JOIN Tageslieferschein tag ON (r.Id=tag.Kopf_Id AND tag.Typ = 3) -- InvoicePosition
  LEFT JOIN RechnungMatch match ON r.Id = match.Rechnung_Id AND tag.Id = match.RechnungPositionTl_Id
  LEFT JOIN Tageslieferschein tagm ON match.Tageslieferschein_Id = tagm.Id
  LEFT JOIN [User] uk ON uk.Id = r.FreigegebenDurch_Id
  LEFT JOIN [User] u ON u.Id = tag.FreigegebenDurch_Id AND tag.Typ = 3
{whereClause1String}

UNION

SELECT
  {SelectFields},
  {_tlDefaultSelectColumnsForGutschrift},
  {_guDefaultSelectColumnsForRechnung},
  {_alDefaultSelectColumnsForRechnung},
  {_uDefaultSelectColumnsForStatususer},
  {_uDefaultSelectColumnsForuser},
  match.Wert AS match_wert,
  am.FreigegebenAm AS match_FreigegebenAm,
  am.FreigabeBemerkung AS match_FreigabeBemerkung,
  (Select COUNT(*) FROM Evidenz e Where e.ZuGutschrift_Id = g.Id AND e.ZuschlagTyp IS NULL) AS EvidenzAngelegt,
  (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Rechnung_Id = r.Id AND Dokument.IstEigen = 1) as EigeneDokumente
FROM Rechnung r
  LEFT JOIN Gutschrift g ON r.Id = g.Kopf_Id AND g.Typ IN (3,4) -- GutschriftInvoicePosition, LastschriftInvoicePosition
  LEFT JOIN Alphaschein a ON g.Id = a.Gutschrift_Id
  LEFT JOIN RechnungMatch match ON r.Id = match.Rechnung_Id AND g.Id = match.RechnungPositionGu_Id
  LEFT JOIN Gutschrift gm ON match.Gutschrift_Id = gm.Id
  LEFT JOIN Alphaschein am ON gm.Id = am.Gutschrift_Id
  LEFT JOIN [User] uk ON uk.Id = r.FreigegebenDurch_Id
  LEFT JOIN [User] u ON u.Id = a.FreigegebenDurch_Id
{whereClause2String}
";

            // Matchen von Tageslieferscheinen, Gutschriften, Evidenz, Statususerinformationen mit Rechnungen
            var resultList = new List<(RechnungPoco, TageslieferscheinPoco, GutschriftPoco, AlphascheinPoco, decimal?, bool, string, UserPoco, UserPoco, int, int)>();
            using (var cmd = _cmdFactory.CreateOleDbCommand(command))
            {
                // The WHERE text appears twice in the command, so its parameters are added twice,
                // matching the order of the two occurrences.
                whereClause1.AddParameters(cmd);
                whereClause2.AddParameters(cmd);

                using (var dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        TageslieferscheinPoco tlPoco = null;
                        // A block whose Id column is NULL came from the other half of the UNION or
                        // from an unmatched LEFT JOIN, and stays null instead of being read.
                        if (dataReader.GetValue(tlColumnOrdinals.Id.Value) != DBNull.Value)
                        {
                            tlPoco = _tageslieferscheinDao.ReaderToPoco(dataReader, false, tlColumnOrdinals);
                        }
                        GutschriftPoco guPoco = null;
                        if (dataReader.GetValue(guColumnOrdinals.Id.Value) != DBNull.Value)
                        {
                            guPoco = _gutschriftDao.ReaderToPoco(dataReader, false, guColumnOrdinals);
                        }
                        AlphascheinPoco alPoco = null;
                        if (dataReader.GetValue(alColumnOrdinals.Id.Value) != DBNull.Value)
                        {
                            alPoco = _alphascheinDao.ReaderToPoco(dataReader, false, alColumnOrdinals);
                        }
                        UserPoco uPoco = null;
                        if (dataReader.GetValue(uColumnOrdinals.Id.Value) != DBNull.Value)
                        {
                            uPoco = _userDao.ReaderToPoco(dataReader, false, uColumnOrdinals);
                        }
                        UserPoco uTlPoco = null;
                        if (dataReader.GetValue(uTlColumnOrdinals.Id.Value) != DBNull.Value)
                        {
                            uTlPoco = _userDao.ReaderToPoco(dataReader, false, uTlColumnOrdinals);
                        }

                        // Zusätzliche Informationen, die nach dem letzten Column Ordinal hinzugefügt wurden...
                        var matchesWert = dataReader.CheckForDBNull<decimal?>(matchesOrdinal + 1);
                        // Only whether a match release date exists is kept, not the date itself.
                        var matchesFreigegeben = dataReader.CheckForDBNull<DateTime?>(matchesOrdinal + 2) != null;
                        var systemBemerkung = dataReader.CheckForDBNull<string>(matchesOrdinal + 3);
                        // COUNT(*) never yields NULL, so these two are read without a null check.
                        var evidenzAngelegt = dataReader.GetFieldValue<int>(matchesOrdinal + 4);
                        var eigeneDokumente = dataReader.GetFieldValue<int>(matchesOrdinal + 5);

                        // A new Rechnung is built for every row, so one Rechnung with several
                        // positions appears several times in resultList until the grouping below.
                        resultList.Add((ReaderToPoco(dataReader, _defaultSelectColumnsOrdinals), tlPoco, guPoco, alPoco, matchesWert, matchesFreigegeben, systemBemerkung, uPoco, uTlPoco, evidenzAngelegt, eigeneDokumente));
                    }
                }
            }

            List<RechnungPoco> result = new List<RechnungPoco>();

            // Group all SQL-results by distinct Rechnung
            foreach (var group in resultList.GroupBy(g => g.Item1, RechnungPoco.KeyEqComparer))
            {
                // The group key is the Rechnung object from the first row of its group; the
                // instances built from the other rows of that group are not used further.
                RechnungPoco rechnung = group.Key;
                List<ISammelRechnungPositionPoco> rechnungsPositionen = new List<ISammelRechnungPositionPoco>();
                // Start values of the totals: sum 0, no difference, and released and fully matched
                // until a position says otherwise.
                decimal? matchesWertSum = 0;
                bool matchesHabenDifferenz = false;
                bool matchesFreigegeben = true;
                bool matchedFully = true;

                foreach (var f in group)
                {
                    // Each UNION half fills only one of the two position blocks, so a row with
                    // both set is skipped.
                    if (f.Item2 != null && f.Item3 != null)
                    {
                        continue;
                    }
                    else if (f.Item2 != null)
                    {
                        var tlPoco = f.Item2;

                        // Wenn Rechnung eine Gutschrift ist, so ist die Rechnungsbemerkung auch an der Gutschrift dran
                        if (rechnung.Typ == RechnungTyp.Invoiced)
                        {
                            // For type Invoiced the match remark of each row is copied, so the
                            // value from the last row of the group remains.
                            rechnung.Systembemerkung = f.Item7;
                        }

                        // Ignoriere Rechnungspositionsüberschriften
                        if (tlPoco.Typ != RechnungPositionTyp.Subheader)
                        {
                            // Rest.Item3 is the evidence count and Rest.Item2 the approver read
                            // from the u alias.
                            tlPoco.EvidenzAngelegt = f.Rest.Item3 > 0;
                            tlPoco.FreigegebenDurch = f.Rest.Item2;

                            // A matched position takes the match value and release state; if that
                            // value was already used elsewhere, 0 is used instead and the Rechnung
                            // it was used for is looked up for display.
                            if (f.Item5.HasValue)
                            {
                                tlPoco.Matches_Wert = f.Item5.Value;
                                tlPoco.Matches_Freigegeben = f.Item6;
                                tlPoco.MatchedFully = true;

                                // Check if this Tageslieferschein position was matched already
                                if (tlPoco.ReceivedMatchesWertAlreadyUsed)
                                {
                                    // Dealt with as if no match. But track alread matched numbers
                                    tlPoco.Matches_Wert = 0;
                                    tlPoco.IstDifferenz = false;

                                    // Search for the alread matched positions, to display the invoice or credit with their number, they were aleady matched withs
                                    var alreadyTracked = _rechnungMatchDao.FindByFKeyRechnungPositionTl(tlPoco, false).Single();
                                    // Single() throws unless exactly one RechnungMatch row refers
                                    // to this position. Among the matches of the same
                                    // Tageslieferschein, the first with a non-zero value names the
                                    // Rechnung shown as the one it was matched with.
                                    var alreadyMatchedByThis = _rechnungMatchDao
                                        .FindByFKeyTageslieferschein(alreadyTracked.Tageslieferschein, false)
                                        .FirstOrDefault(x => x.Wert != 0);
                                    if (alreadyMatchedByThis != null)
                                    {
                                        // Loaded without relations, only to show that Rechnung
                                        // alongside the position.
                                        tlPoco.AlreadyMatchedSammelrechnung = FindOneByKey(alreadyMatchedByThis.Rechnung, false);
                                    }
                                }

                                // Example: two positions matched with 40 and 60 give
                                // matchesWertSum 100; any position whose match value differs from
                                // its own Wert, including one reset to 0, sets the difference
                                // flag.
                                matchesWertSum += tlPoco.Matches_Wert;
                                // One unreleased match makes the whole Rechnung count as
                                // unreleased.
                                matchesFreigegeben &= tlPoco.Matches_Freigegeben;
                                matchesHabenDifferenz = matchesHabenDifferenz || (tlPoco.Matches_Wert != tlPoco.Wert);
                            }
                            else
                            {
                                // Nicht alle Rechnungspositionen matchen Tageslieferscheine mit Wert != 0
                                // Keine Differenz Rechnung <-> Tageslieferschein
                                tlPoco.Matches_Wert = 0;
                                // An unmatched position marks the whole Rechnung as not fully
                                // matched but adds nothing to the difference.
                                tlPoco.MatchedFully = false;
                                matchedFully = false;
                            }

                            rechnungsPositionen.Add(tlPoco);
                        }

                        // This also runs for subheader positions, which are never added to the
                        // position list.
                        matchesHabenDifferenz = matchesHabenDifferenz || tlPoco.IstDifferenz;
                    }
                    else if (f.Item3 != null)
                    {
                        var guPoco = f.Item3;
                        var alPoco = f.Item4;
                        // The Alphaschein comes from the same row, or is null when the Gutschrift
                        // has none.
                        guPoco.Alphaschein = alPoco;
                        guPoco.EvidenzAngelegt = f.Rest.Item3 > 0;

                        // Wenn Rechnung eine Gutschrift ist, so ist die Rechnungsbemerkung auch an der Gutschrift dran
                        if (rechnung.Typ == RechnungTyp.Invoiced)
                        {
                            rechnung.Systembemerkung = f.Item7;
                        }

                        if (guPoco.Alphaschein != null)
                        {
                            // In this half of the UNION the position approver from the u alias
                            // belongs to the Alphaschein.
                            guPoco.Alphaschein.FreigegebenDurch = f.Rest.Item2;
                        }

                        if (f.Item5.HasValue)
                        {
                            // For Gutschrift types the sign is flipped before the value enters the
                            // sum, so a match value of 50 is kept as -50.
                            guPoco.Matches_Wert = guPoco.IsGutschriftTyp ? f.Item5.Value * -1 : f.Item5.Value;
                            guPoco.Match_Freigegeben = f.Item6;
                            guPoco.DidMatchRechnung = true;

                            // Check if this Gutschrift position was matched already
                            if (guPoco.ReceivedMatchesWertAlreadyUsed)
                            {
                                // Dealt with as if no match. But track alread matched numbers
                                guPoco.Matches_Wert = 0;

                                // Search for the alread matched positions, to display the invoice or credit with their number, they were aleady matched withs
                                var alreadyTracked = _rechnungMatchDao.FindByFKeyRechnungPositionGu(guPoco, false).Single();
                                // Same lookup as for Tageslieferschein positions: Single() needs
                                // exactly one match row for this position, and the first non-zero
                                // match of the Gutschrift names the other Rechnung.
                                var alreadyMatchedByThis = _rechnungMatchDao
                                    .FindByFKeyGutschrift(alreadyTracked.Gutschrift, false)
                                    .FirstOrDefault(g => g.Wert != 0);
                                if (alreadyMatchedByThis != null)
                                {
                                    guPoco.AlreadyMatchedSammelrechnung = FindOneByKey(alreadyMatchedByThis.Rechnung, false);
                                }
                            }

                            // The sum uses the possibly negated value, while the difference test
                            // on the next lines compares the raw match value with the position's
                            // Wert.
                            matchesWertSum += guPoco.Matches_Wert.Value;
                            matchesFreigegeben &= guPoco.Match_Freigegeben;
                            matchesHabenDifferenz = matchesHabenDifferenz || (f.Item5.Value != guPoco.Wert);
                        }
                        else
                        {
                            // Nicht alle Rechnungspositionen matchen Gutschriften mit Wert != 0
                            // Keine Differenz Rechnung <-> Gutschrift
                            guPoco.Matches_Wert = 0;
                            guPoco.DidMatchRechnung = false;
                            // As with Tageslieferschein positions, a missing match clears the
                            // fully-matched state of the whole Rechnung.
                            matchedFully = false;
                        }

                        rechnungsPositionen.Add(guPoco);
                    }
                }

                // Invoiced Rechnungen order positions by their numeric document number, the others
                // by document date.
                if (rechnung.Typ == RechnungTyp.Invoiced)
                {
                    rechnung.RechnungsPositionen = rechnungsPositionen.OrderBy(p => p.BelegnummerInt).ToList();
                }
                else
                {
                    rechnung.RechnungsPositionen = rechnungsPositionen.OrderBy(p => p.Belegdatum).ToList();
                }
                // Copies the totals gathered over all positions of this group onto the Rechnung.
                rechnung.Matches_Wert = matchesWertSum;
                rechnung.Matches_HabenDifferenz = matchesHabenDifferenz;
                rechnung.Matches_Freigegeben = matchesFreigegeben;
                rechnung.MatchedFully = matchedFully;
                // Approver and own-document count depend only on the Rechnung, so every row of the
                // group carries the same values and the first row is taken.
                rechnung.FreigegebenDurch = group.First().Rest.Item1;
                rechnung.EigeneDokumente = group.First().Rest.Item4;

                // Bei stornierter Rechnung gelten alle Positionen als abgeglichen und freigegeben
                if (rechnung.RechnungsPositionen.Any() && (rechnung.IsStorno || rechnung.StorniertAm.HasValue))
                {
                    // A storno Rechnung, with IsStorno or StorniertAm set, that has positions
                    // loses its match values: each position and the Rechnung get Matches_Wert
                    // null, all count as released and the difference flag is cleared, while
                    // MatchedFully keeps its computed value.
                    foreach (var position in rechnung.RechnungsPositionen)
                    {
                        position.Matches_Wert = null;

                        // Positions are told apart by their concrete class, and each case sets the
                        // release flag that class carries.
                        switch (position)
                        {
                            case GutschriftPoco gu:
                                gu.DidMatchRechnung = true;
                                gu.Match_Freigegeben = true;
                                break;
                            case TageslieferscheinPoco tl:
                                tl.Matches_Freigegeben = true;
                                break;
                            case AlphascheinPoco al:
                                al.Match_Freigegeben = true;
                                break;
                        }
                    }
                    // A null total makes the difference test in FindEager count this Rechnung as
                    // having no value difference.
                    rechnung.Matches_Wert = null;
                    rechnung.Matches_HabenDifferenz = false;
                    rechnung.Matches_Freigegeben = true;
                }

                // Kann die Rechnung angezeigt werden?
                if (rechnung.RechnungsPositionen.Any())
                {
                    // Rechnungen without any position are left out, so FindEager can return fewer
                    // items than keys given.
                    result.Add(rechnung);
                }
            }

            return result;
        }

        /// <summary>
        /// Rechnung mit der Belegnummer laden, ggf dazugehörigen Tageslieferschein
        /// </summary>
        /// <param name="belegnummer">Gesuchte Belegnummer.</param>
        /// <param name="typen">Typen der Rechnung.</param>
        /// <param name="rekoLieferant">Fabrik, von welcher die Rechnung kommt.</param>
        /// <param name="von">Belegdatum von.</param>
        /// <param name="bis">Belegdatum bis.</param>
        /// <returns>Die gefundenen Rechnungen.</returns>
        public ICollection<RechnungPoco> FindByBelegnummer(string belegnummer, RechnungTyp[] typen, ArchiveNodePoco rekoLieferant, DateTime? von, DateTime? bis)
        {
            // Throws for a null number instead of running a query with a null parameter.
            if (belegnummer == null)
                throw new ArgumentNullException(nameof(belegnummer));

            // Same as _joinedSelectColumns: every column prefixed with "r.", in default order.
            string selectColumns = _defaultSelectColumns.Replace("[", string.Concat(TableQualifier, ".["));
            WhereClause where = new WhereClause();
            where.AddCNFClause(string.Concat(TableQualifier, ".Belegnummer = ?"), collection =>
            {
                AddBelegnummer(collection).Value = belegnummer;
            });
            // Passing null for freigegeben leaves out the release filter.
            AddBaseCnfClauses(where, rekoLieferant, typen, null, von, bis);

            string command = $@"
SELECT {selectColumns}
FROM {Table} {TableQualifier}
{where.GenerateSQL()}
";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(command))
            {
                where.AddParameters(cmd);
                // Read without relations using the default ordinals, which match the select list
                // built above.
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals, null);
            }
        }

        /// <summary>
        /// Hilfsmethode um FreigegebenNummern zu bekommen und optinal auch alle dazugehörigen StornoRechnungen
        /// </summary>
        /// <param name="primaryKeys">Ausgangsrechnungen.</param>
        /// <param name="includeStorno">Ob zugehörige Storno-Rechnungen mitgeladen werden.</param>
        /// <returns>Die Keys und alle Freigabenummern</returns>
        public (ICollection<RechnungPoco> keys, ICollection<int> freigegebeneNummern) FindKeysSammelfreigabe(ICollection<RechnungPoco> primaryKeys, bool includeStorno)
        {
            // Returns the requested Rechnungen, every Rechnung sharing a FreigegebenNummer with
            // one of them and, when includeStorno is set, their storno partners, together with the
            // set of numbers found.
            List<RechnungPoco> resultKeys = new List<RechnungPoco>();
            HashSet<int> freigegebenNummern = new HashSet<int>();

            // An empty input returns two empty collections without a query.
            if (!primaryKeys.Any())
                return (primaryKeys: resultKeys, freigegebenNummern: freigegebenNummern);

            string placeholders = string.Join(",", primaryKeys.Select(k => "?"));
            // The CTE holds the requested Rechnungen; the UNION adds every Rechnung that shares a
            // FreigegebenNummer with one of them. A NULL FreigegebenNummer matches no other row in
            // the join, so such a Rechnung adds only itself, and UNION drops duplicate (Id,
            // FreigegebenNummer) pairs.
            string getFreigegebenNummernMatchingQuery = $@"
WITH FilteredRechnungen AS ( 
  SELECT Id, FreigegebenNummer, StornoVonRechnung_Id
  FROM Rechnung a 
  WHERE Id in ({placeholders})
) 
SELECT Id, FreigegebenNummer
FROM FilteredRechnungen a
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredRechnungen a
JOIN Rechnung b on a.FreigegebenNummer = b.FreigegebenNummer";

            // Appended when includeStorno is set: adds storno Rechnungen pointing at a requested
            // one and the Rechnung a requested storno points at, one step in each direction; these
            // are not followed again to their own FreigegebenNummer.
            string getFreigegebenNummernMatchingCanceledQuery = @"
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredRechnungen a
JOIN Rechnung b on a.Id = b.StornoVonRechnung_Id
UNION
SELECT b.Id, b.FreigegebenNummer
FROM FilteredRechnungen a
JOIN Rechnung b on b.Id = a.StornoVonRechnung_Id";

            string getFreigegebenNummernMatchingQueryFull = includeStorno
              ? getFreigegebenNummernMatchingQuery + getFreigegebenNummernMatchingCanceledQuery
              : getFreigegebenNummernMatchingQuery;

            // Query
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(getFreigegebenNummernMatchingQueryFull))
            {
                // Key-Argumente
                foreach (RechnungPoco primaryKey in primaryKeys)
                {
                    // One Id per placeholder, in the order the placeholders were generated from
                    // the same collection.
                    AddId(cmd.Parameters).Value = primaryKey.Id;
                }
                // Result
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        RechnungPoco foundRechnung = new RechnungPoco
                        {
                            Id = dataReader.GetFieldValue<int>(0),
                            IsKeyOnly = true
                        };
                        resultKeys.Add(foundRechnung);

                        // NULL release numbers are skipped, and the HashSet keeps each number
                        // once.
                        if (!dataReader.IsDBNull(1))
                        {
                            freigegebenNummern.Add(dataReader.GetFieldValue<int>(1));
                        }
                    }
                    // Keys come back as key-only pocos, including the requested Rechnungen
                    // themselves from the first SELECT.
                    return (primaryKeys: resultKeys, freigegebenNummern: freigegebenNummern);
                }
            }
        }

        /// <summary>
        /// Hilfsmethode zum Laden von allen Rechnungen mit spezifischen Freigabenummern
        /// resultKeys sind nur Keys
        /// </summary>
        /// <param name="freigegebenNummern">Gesuchte Freigabenummern.</param>
        /// <returns>die Keys</returns>
        public ICollection<RechnungPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern)
        {
            // Returns key-only Rechnungen whose FreigegebenNummer is in the given collection.
            List<RechnungPoco> resultKeys = new List<RechnungPoco>();

            // Returns early because an empty IN list is not valid SQL.
            if (!freigegebenNummern.Any())
                return resultKeys;

            string placeholders = string.Join(",", freigegebenNummern.Select(f => "?"));
            string getFreigegebenNummernMatchingQuery = $@"
SELECT Id
FROM Rechnung a 
WHERE FreigegebenNummer in ({placeholders})
";

            // Query
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(getFreigegebenNummernMatchingQuery))
            {
                // Key-Argumente
                foreach (int freigegebenNummer in freigegebenNummern)
                {
                    // The numbers are bound through AddId as integer parameters; the ? markers are
                    // filled by position, so the parameter name has no effect on the match.
                    AddId(cmd.Parameters).Value = freigegebenNummer;
                }
                // Result
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        RechnungPoco foundRechnung = new RechnungPoco
                        {
                            Id = dataReader.GetFieldValue<int>(0),
                            IsKeyOnly = true
                        };
                        resultKeys.Add(foundRechnung);
                    }
                    // Only Ids are returned; callers load the full Rechnungen separately if
                    // needed.
                    return resultKeys;
                }
            }
        }

        /// <summary>
        /// Anzahl von Rechnungen in eines Gruppe ermitteln.
        /// </summary>
        /// <param name="rekoLieferant">Fabrik, von welcher die Rechnung kommt.</param>
        /// <param name="typen">Typen der Rechnung.</param>
        /// <param name="freigegeben">Boolean, ob die Rechnung freigegeben ist.</param>
        /// <param name="von">Belegdatum von.</param>
        /// <param name="bis">Belegdatum bis.</param>
        /// <returns>Die Anzahl der Rechnungen in Gruppen.</returns>
        public ICollection<(ArchiveNodePoco rekoLieferant, RechnungTyp typ, int anzahl)> Count(ArchiveNodePoco rekoLieferant, RechnungTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // Counts Rechnungen per supplier and type under the same filters as FindEager.
            WhereClause where = new WhereClause();
            // Without a supplier, rows with no supplier are excluded, which also keeps the first
            // result column non-null for GetFieldValue<int> below.
            if (rekoLieferant == null) {
                where.AddCNFClause("RekoLieferant_Id IS NOT NULL");
            }
            AddBaseCnfClauses(where, rekoLieferant, typen, freigegeben, von, bis);

            // The r alias is needed because AddBaseCnfClauses writes its conditions with r.; the
            // query gives one row per supplier and type pair.
            string command = $@"
SELECT RekoLieferant_Id, Typ, count(*) FROM Rechnung r
  {where.GenerateSQL()}
  GROUP BY RekoLieferant_Id, Typ
";

            var result = new List<(ArchiveNodePoco rekoLieferant, RechnungTyp typ, int count)>();
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(command))
            {
                where.AddParameters(cmd);
                using (OleDbDataReader dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The supplier comes back key-only; for example a row (5, 1, 12) gives
                        // supplier Id 5, type value 1 and a count of 12.
                        var lieferant = new ArchiveNodePoco() { Id = dataReader.GetFieldValue<int>(0), IsKeyOnly = true };
                        result.Add((lieferant, (RechnungTyp)dataReader.GetFieldValue<int>(1), dataReader.GetFieldValue<int>(2)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Spaltenpositionen der Rechnung im Abfrageergebnis.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Reader position of each column, or null when the column is not in the select;
            /// ReaderToPoco reads only columns that have a value here.
            /// </summary>
            public int? Id;
            public int? Belegnummer;
            public int? Belegdatum;
            public int? Vertriebsweg_Id;
            public int? Typ;
            public int? Wert;
            public int? WertMWSt;
            public int? WertBrutto;
            public int? FreigegebenDurch_Id;
            public int? FreigegebenAm;
            public int? FreigegebenNummer;
            public int? FreigabeBemerkung;
            public int? TageslieferscheinFreigabeAufgehoben_Id;
            public int? GutschriftFreigabeAufgehoben_Id;
            public int? StorniertAm;
            public int? IsStorno;
            public int? StornoVonRechnungBelegnummer;
            public int? StornoVonRechnung_Id;
            public int? RekoLieferant_Id;

            /// <summary>
            /// Highest position set, or -1 when none is set, since Max over nullable ints ignores
            /// nulls and returns null when no value exists; for the default layout this is 18.
            /// </summary>
            public int MaxOrdinal => new int?[] { Id, Belegnummer, Belegdatum, Vertriebsweg_Id, Typ, Wert, WertMWSt, WertBrutto, FreigegebenDurch_Id, FreigegebenAm, FreigegebenNummer, FreigabeBemerkung, TageslieferscheinFreigabeAufgehoben_Id, GutschriftFreigabeAufgehoben_Id, StorniertAm, IsStorno, StornoVonRechnungBelegnummer, StornoVonRechnung_Id, RekoLieferant_Id }.Max() ?? -1;

            /// <summary>
            /// Lowest position set, or -1 when none is set; for the default layout this is 0.
            /// </summary>
            public int MinOrdinal => new int?[] { Id, Belegnummer, Belegdatum, Vertriebsweg_Id, Typ, Wert, WertMWSt, WertBrutto, FreigegebenDurch_Id, FreigegebenAm, FreigegebenNummer, FreigabeBemerkung, TageslieferscheinFreigabeAufgehoben_Id, GutschriftFreigabeAufgehoben_Id, StorniertAm, IsStorno, StornoVonRechnungBelegnummer, StornoVonRechnung_Id, RekoLieferant_Id }.Min() ?? -1;
        }
    }
}
