/*
 * Reads and writes rows of the RekoLieferantConfig table through OLE DB commands from an injected
 * factory and maps each row to a RekoLieferantConfigPoco. Reads can LEFT JOIN the
 * RekoLieferantConfigName table; the position of every column is held in ColumnOrdinals, and the
 * name table's positions are shifted to start after this table's last column. JoinedSelectReading
 * attaches the name found in one joined row to that row's config. ReadAllFromCmd then merges
 * configs that are equal under RekoLieferantConfigPoco.KeyEqComparer, so several joined rows for
 * one config become one poco with all its names. Insert, update and delete bind positional "?"
 * parameters, whose order must match the column list in each SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Sealed DAO that overrides the hooks of DaoBaseRange for this table and adds single and batch
    /// write methods plus a foreign-key lookup. Its positional column layout is described by the
    /// nested ColumnOrdinals struct.
    /// </summary>
    public sealed class RekoLieferantConfigDao : DaoBaseRange<RekoLieferantConfigPoco, RekoLieferantConfigDao.ColumnOrdinals>,
        IRekoLieferantConfigDao
    {
        /// <summary>
        /// Every command in this class is created through this factory. Nothing here opens, commits
        /// or closes connections or transactions.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        /// <summary>
        /// Held as the concrete type because the constructor uses its DefaultSelectColumns,
        /// GetShiftedOrdinals and ReaderToPocoCheckNull. If another implementation of the interface
        /// is injected, the cast throws InvalidCastException.
        /// </summary>
        private readonly RekoLieferantConfigNameDao _configNameDao;

        /// <summary>
        /// Served by the Table property and used to build the joined FROM text. The Insert, Update
        /// and Delete statements spell the table name out again literally, so renaming it means
        /// changing those strings as well.
        /// </summary>
        private const string _table = "[RekoLieferantConfig]";
        /// <summary>
        /// Alias of this table in joined queries. The constructor sets it to "rlc", and the Where
        /// clauses and the UPDLOCK insertion rely on that alias.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// FROM text for reads that include relations, built once in the constructor.
        /// </summary>
        private readonly string _joinedSelectTables;

        /// <summary>
        /// The order of these 17 columns fixes their reader positions. It must stay in step with
        /// _defaultSelectColumnsOrdinals, where Id is 0 and WebserviceLastFetchDatum is 16.
        /// </summary>
        private const string _defaultSelectColumns =
@"[Id], [Name], [RekoTyp], [GHKennungen], [ForderungMailAdresse], [OffeneLieferungen], [FibuParameter_Id], [LieferscheinIstRechnungErlaubt], [LieferscheinIstRechnungStd], [WeWertKonditioniert], [WebserviceActive], [WebserviceStartDatum], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceCustomerId], [WebserviceLastFetchDatum]";
        /// <summary>
        /// Same columns as _defaultSelectColumns, each prefixed with the alias, followed by the
        /// name table's columns prefixed with "rlcn."; built in the constructor.
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Last reader position used by a joined select. It is filled through the out parameter of
        /// GetJoinedOrdinals while the constructor runs.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Maps each property to its index in _defaultSelectColumns. The highest index is 16, so in
        /// joined reads the name table's columns begin at 17.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
{
    Id = 0,
Name = 1,
RekoTyp = 2,
GHKennungen = 3,
ForderungMailAdresse = 4,
OffeneLieferungen = 5,
FibuParameter_Id = 6,
LieferscheinIstRechnungErlaubt = 7,
LieferscheinIstRechnungStd = 8,
WeWertKonditioniert = 9,
WebserviceActive = 10,
WebserviceStartDatum = 11,
WebserviceURL = 12,
WebserviceUser = 13,
WebservicePassword = 14,
WebserviceCustomerId = 15,
WebserviceLastFetchDatum = 16,
};

        /// <summary>
        /// DoFindByKey walks the keys in chunks of this size. Each key inside a chunk is still
        /// fetched by its own query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        #region Befehls-Parameter

        /// <summary>
        /// The helpers in this region add one typed parameter. Its name defaults to the bracketed
        /// column name, and its size matches what Insert and Update use for that column. With "?"
        /// placeholders OLE DB binds by position, so the name only labels the parameter, and
        /// callers must add the parameters in the order of the SQL text.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);

		/// <summary>
		/// Length 120, the same size as the Name parameter in Insert and Update.
		/// </summary>
		internal static OleDbParameter AddName(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[Name]", OleDbType.VarWChar, 120);

		internal static OleDbParameter AddRekoTyp(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[RekoTyp]", OleDbType.Integer);

		internal static OleDbParameter AddGHKennungen(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[GHKennungen]", OleDbType.VarWChar, 120);

		internal static OleDbParameter AddForderungMailAdresse(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[ForderungMailAdresse]", OleDbType.VarWChar, 100);

		internal static OleDbParameter AddOffeneLieferungen(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[OffeneLieferungen]", OleDbType.Boolean);

		internal static OleDbParameter AddFibuParameter_Id(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[FibuParameter_Id]", OleDbType.Integer);

		internal static OleDbParameter AddLieferscheinIstRechnungErlaubt(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[LieferscheinIstRechnungErlaubt]", OleDbType.Boolean);

		internal static OleDbParameter AddLieferscheinIstRechnungStd(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[LieferscheinIstRechnungStd]", OleDbType.Boolean);

		internal static OleDbParameter AddWeWertKonditioniert(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WeWertKonditioniert]", OleDbType.Boolean);

		internal static OleDbParameter AddWebserviceActive(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceActive]", OleDbType.Boolean);

		/// <summary>
		/// Uses OleDbType.Date, like the other date column, WebserviceLastFetchDatum.
		/// </summary>
		internal static OleDbParameter AddWebserviceStartDatum(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceStartDatum]", OleDbType.Date);

		internal static OleDbParameter AddWebserviceURL(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceURL]", OleDbType.VarWChar, 500);

		internal static OleDbParameter AddWebserviceUser(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceUser]", OleDbType.VarWChar, 50);

		/// <summary>
		/// Length 50; longer values do not fit the declared parameter size.
		/// </summary>
		internal static OleDbParameter AddWebservicePassword(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebservicePassword]", OleDbType.VarWChar, 50);

		internal static OleDbParameter AddWebserviceCustomerId(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceCustomerId]", OleDbType.VarWChar, 50);

		internal static OleDbParameter AddWebserviceLastFetchDatum(OleDbParameterCollection dbParams, string paramName = null)
        => dbParams.Add(paramName ?? "[WebserviceLastFetchDatum]", OleDbType.Date);

        #endregion

        #region Fields

        /// <summary>
        /// Spaltenreihenfolge passend zum JoinedSelectTables
        /// </summary>
        protected readonly JoinedTableOrdinals DefaultJoinedSelectOtherOrdinals;

        #endregion

        #region Properties

        /// <summary>
        /// Base-class view of the constant table name.
        /// </summary>
        public override string Table => _table;

        public override string TableQualifier => _tableQualifier;
        /// <summary>
        /// Returns the FROM text with the LEFT JOIN to RekoLieferantConfigName.
        /// </summary>
        public override string JoinedSelectTables => _joinedSelectTables;

        #region Interface Properties

        public override string DefaultSelectColumns => _defaultSelectColumns;
        /// <summary>
        /// Joined counterpart of DefaultSelectColumns.
        /// </summary>
        public override string JoinedSelectColumns => _joinedSelectColumns;

        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
        /// <summary>
        /// Computed anew on each call from the default ordinals; with the current layout it is 16.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
        /// <summary>
        /// Last position including the joined name columns, fixed when the constructor ran.
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Set once in the constructor. ReadAllFromCmd calls it per row when relations are read,
        /// passing the shifted ordinals of the name columns.
        /// </summary>
        public Action<OleDbDataReader, RekoLieferantConfigPoco, JoinedTableOrdinals>
            JoinedSelectReading { get; }

        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// The order of the steps matters. The alias has to be set before the FROM and column texts
        /// that use TableQualifier are built. GetJoinedOrdinals runs while
        /// DefaultJoinedSelectOtherOrdinals is still default, with a null configName.Id, so it
        /// computes fresh shifted ordinals instead of returning that empty value.
        /// </summary>
        public RekoLieferantConfigDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, IRekoLieferantConfigNameDao configNameDao)
        {
            // A null factory fails here rather than on the first query.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            // Casting null gives null, so a null argument reaches the ?? operator and throws
            // ArgumentNullException. A non-null object of another type fails the cast first.
            _configNameDao = ((RekoLieferantConfigNameDao)configNameDao) ?? throw new ArgumentNullException(nameof(configNameDao));

            this._tableQualifier = "rlc";
            // LEFT JOIN keeps configs that have no name rows and yields one row per matching name
            // row. string.Intern makes equal texts share one instance.
            this._joinedSelectTables = string.Intern(this.Table + " " + TableQualifier + @"
  LEFT JOIN RekoLieferantConfigName rlcn on rlcn.RekoLieferantConfig_Id = " + TableQualifier + @".Id ");

            // Turns each "[" into "rlc.[", so "[Id], [Name]" becomes "rlc.[Id], rlc.[Name]", then
            // appends the name DAO's columns prefixed with "rlcn.". This works only while every
            // "[" in those lists opens a column name.
            this._joinedSelectColumns =
                string.Intern(
                    _defaultSelectColumns.Replace("[", $"{TableQualifier}.[") + @",
    " + this._configNameDao.DefaultSelectColumns.Replace("[", "rlcn.[") + @"
");    

            // With includeRelations true the method never returns null, so .Value does not throw.
            // Here expectedOrdinal starts at 16 + 1 = 17, the name ordinals are shifted from
            // there, and the last position used goes into _defaultJoinedSelectMaxOrdinal.
            DefaultJoinedSelectOtherOrdinals = 
                GetJoinedOrdinals(true, 
                    DefaultSelectOrdinals, 
                    out this._defaultJoinedSelectMaxOrdinal).Value;

            // The lambda reads the name columns of the current row at the shifted ordinals. When
            // ReaderToPocoCheckNull returns null, for example because the LEFT JOIN found no name,
            // Names becomes an empty list rather than null. Otherwise it becomes a one-element
            // list, which the grouping in ReadAllFromCmdPostProcessRelations later merges across
            // rows.
            JoinedSelectReading = (reader, config, otherOrdinals) =>
            {
            var c = this._configNameDao.ReaderToPocoCheckNull(
                reader,   
                false, 
                otherOrdinals.configName);

            if (c != null)
                config.Names = new List<RekoLieferantConfigNamePoco>(1)
                {
                    c
                };
            else
                config.Names = new List<RekoLieferantConfigNamePoco>();

            };
        }

        /// <summary>
        /// Works out where the name table's columns sit after the given own-table ordinals. It also
        /// reports through maxOrdinal the last position used; ReadAllFromCmd passes that value on
        /// to its custom-column callback.
        /// </summary>
        private JoinedTableOrdinals? GetJoinedOrdinals(
            bool includeRelations, 
            ColumnOrdinals ordinals,
            out int maxOrdinal)
        {
            // Without relations no joined columns are read, so the last position is simply this
            // table's highest ordinal, and no name ordinals exist.
            if (!includeRelations)
            {
                maxOrdinal = ordinals.MaxOrdinal;
                return null;
            }

            // Es wird nur ColumnOrdinals zwischengespeichert,
            //  sofern keine Spalten hinzugefügt oder entfernt wurden.
            var expectedOrdinal = ordinals.MaxOrdinal + 1;
            // Assigned only on the branch that computes fresh ordinals; the other branch returns
            // before using it.
            RekoLieferantConfigNameDao.ColumnOrdinals configNameOrdinals;

            // Reuses the values cached by the constructor when the given ordinals end where the
            // defaults do and the cache has been filled. For the defaults, 16 + 1 == 17 matches.
            // The test compares only the highest ordinal, not each position.
            if (this.DefaultSelectOrdinals.MaxOrdinal + 1 == expectedOrdinal
                && this.DefaultJoinedSelectOtherOrdinals.configName.Id != null)
            {
                maxOrdinal = this.DefaultJoinedSelectMaxOrdinal;
                return this.DefaultJoinedSelectOtherOrdinals;
            }
            else
            {
            // Shifts the name DAO's ordinals to start at expectedOrdinal and advances the ref
            // value. The next line treats the advanced value as one past the last name column.
            configNameOrdinals = this._configNameDao.GetShiftedOrdinals(ref expectedOrdinal);

            }
            // For example, if expectedOrdinal ends at 20, the last used position reported is 19.
            maxOrdinal = expectedOrdinal - 1;

            // Only the name table is joined, so configName is the only member to fill.
            return new JoinedTableOrdinals
            {
            configName = configNameOrdinals,
            };
        }

        #endregion
        #region From DaoBase

        /// <summary>
        /// Reads every config. When includeRelations is set, the joined rows are merged into one
        /// poco per config by ReadAllFromCmd.
        /// </summary>
        protected override ICollection<RekoLieferantConfigPoco> DoReadAll(bool includeRelations)
        {
            // The column and table texts come from the base helpers SelectColumns and
            // SelectTables, chosen by includeRelations.
            string sql =
                "Select " + SelectColumns(includeRelations) +
                " From " + SelectTables(includeRelations);
            using (IDbCommand cmd = 
                _cmdFactory.CreateOleDbCommand(sql))
                return ReadAllFromCmd(cmd, includeRelations);
        }

        /// <summary>
        /// Override required by the base class. It delegates to the overload below without a row
        /// lock.
        /// </summary>
        public override RekoLieferantConfigPoco FindOneByKey(RekoLieferantConfigPoco poco, bool includeRelations = true)
        {
            return FindOneByKey(poco, includeRelations, markForUpdate: false);
        }

        /// <summary>
        /// Wie oben; mit <paramref name="markForUpdate"/> wird die Zeile für Änderungen gesperrt (UPDLOCK), bis die
        /// laufende Transaktion endet.
        /// </summary>
        public RekoLieferantConfigPoco FindOneByKey(RekoLieferantConfigPoco poco, bool includeRelations = true, bool markForUpdate = false)
        {
            // The lock hint is placed straight after the own table and its alias. For the joined
            // text, "[RekoLieferantConfig] rlc" followed by the LEFT JOIN becomes
            // "[RekoLieferantConfig] rlc WITH (UPDLOCK, ROWLOCK)" followed by the same LEFT JOIN.
            // This way only the config row is locked, not the joined name rows.
            string tables = SelectTables(includeRelations);
            if (markForUpdate)
            {
                string ownTable = this.Table + " " + TableQualifier;
                // The insertion point is the index where ownTable starts plus its length, which is
                // the first character after the alias.
                tables = tables.Insert(tables.IndexOf(ownTable, StringComparison.Ordinal) + ownTable.Length, " WITH (UPDLOCK, ROWLOCK)");
            }
            string sql =
                "Select " + SelectColumns(includeRelations) +
                " From " + tables + @"
 Where " + TableQualifier + ".[Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
                // The only placeholder, bound to the key of the given poco; the other properties
                // of the poco are ignored.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // Grouping in ReadAllFromCmd folds the joined rows of one config into one element.
                // SingleOrDefault therefore returns that config, or null when no row matches.
                return ReadAllFromCmd(cmd, includeRelations)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Fetches each key with its own FindOneByKey call, so the result follows the order of the
        /// keys. A key without a row adds a null entry, and duplicate keys are fetched and added
        /// again.
        /// </summary>
        protected override ICollection<RekoLieferantConfigPoco> DoFindByKey(
            IEnumerable<RekoLieferantConfigPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<RekoLieferantConfigPoco>();

            // The chunks do not change the SQL; every key still costs one query.
            foreach (var primaryKeysBatch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in primaryKeysBatch)
                {
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }

            return result;
        }

        #region Foreign Keys

        /// <summary>
        /// Finds configs by FibuParameter key. The temporary poco only carries the key so that the
        /// parameter value can be built the same way as in Insert.
        /// </summary>
        public ICollection<RekoLieferantConfigPoco> FindByFKeyFibuParameter(FibuParameterPoco foreignKey, bool includeRelations)
        {
            var poco = new RekoLieferantConfigPoco
            {
            FibuParameter = foreignKey,
            };
            string sql =
                "Select " + SelectColumns(includeRelations) +
                " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[FibuParameter_Id]=?";
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                // A null foreign key or null Id binds DBNull. Under standard SQL null semantics "=
                // NULL" matches no rows, so the result is then empty rather than the configs
                // without a FibuParameter.
                cmd.Parameters.Add("[FibuParameter_Id]", OleDbType.Integer).Value = (object)poco.FibuParameter?.Id ?? DBNull.Value;

                // Returns all matching configs, merged per config when relations are included.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #endregion

        #endregion
        #region O/R-Mapping

        /// <summary>
        /// Runs the command and maps every row. The name ordinals are worked out once per command,
        /// not per row. The reader is disposed before the rows are merged per config.
        /// </summary>
        protected override List<RekoLieferantConfigPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations,
            ColumnOrdinals ordinals,
            Action<OleDbDataReader, RekoLieferantConfigPoco, int> readCustomColumns = null)
        {
            var result = new List<RekoLieferantConfigPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // customOrdinal receives the last position used by own and joined columns; the
                // callback gets this value to locate its extra columns.
                JoinedTableOrdinals? otherOrdinals = GetJoinedOrdinals(includeRelations, ordinals, 
                    out int customOrdinal);

                while (reader.Read())
                {
                    RekoLieferantConfigPoco
                rekoLieferantConfig = ReaderToPoco(reader, includeRelations, ordinals);
                    // Only non-null results are passed on and collected.
                    if (rekoLieferantConfig != null)
                    {
                        // The joined name is attached only when relations were requested and name
                        // ordinals exist.
                        if (includeRelations && otherOrdinals != null)
                        {
                            JoinedSelectReading(reader, rekoLieferantConfig, otherOrdinals.Value);
                        }
                        // Extra columns of the caller are read after the standard and joined ones,
                        // from the same row.
                        readCustomColumns?.Invoke(reader, rekoLieferantConfig, customOrdinal);
                        result.Add(rekoLieferantConfig);
                    }
                }
            }

            // With relations, the collected rows still hold one entry per joined row at this
            // point; the call merges them.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Builds a poco from the current row, reading only the columns whose ordinal is set, so
        /// with a partial column list the other properties keep their defaults. FibuParameter
        /// starts as a key-only stub that gets its Id from the row or is set back to null.
        /// </summary>
        protected override RekoLieferantConfigPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var result = new RekoLieferantConfigPoco()
            {
FibuParameter = new FibuParameterPoco
{
IsKeyOnly = true,
},
            };

            // Id, RekoTyp and the boolean columns are read without a DBNull check, unlike the
            // strings and dates, which go through CheckForDBNull.
            if (ordinals.Id != null)
result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            if (ordinals.Name != null)
result.Name = reader.CheckForDBNull<string>(ordinals.Name.Value);
            // The stored integer is cast to RechnungsKontrolleTyp without a range check, so a
            // value with no named member is kept as it is.
            if (ordinals.RekoTyp != null)
result.RekoTyp = (RechnungsKontrolleTyp)reader.GetFieldValue<int>(ordinals.RekoTyp.Value);
            if (ordinals.GHKennungen != null)
result.GHKennungen = reader.CheckForDBNull<string>(ordinals.GHKennungen.Value);
            if (ordinals.ForderungMailAdresse != null)
result.ForderungMailAdresse = reader.CheckForDBNull<string>(ordinals.ForderungMailAdresse.Value);
            if (ordinals.OffeneLieferungen != null)
result.OffeneLieferungen = reader.GetFieldValue<bool>(ordinals.OffeneLieferungen.Value);
            if (ordinals.FibuParameter_Id != null 
&& result.FibuParameter != null)

            {
                // GetValue returns DBNull for a NULL column, which the check below tells apart
                // from a real key.
                var value = reader.GetValue(ordinals.FibuParameter_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    // Unboxing with (int) works only if the provider returns the column as a
                    // 32-bit integer.
                    result.FibuParameter.Id = (int)value;
                }
                else
                {
                    // A NULL foreign key gives a null FibuParameter rather than a stub without an
                    // Id. When the poco is saved again, Insert and Update write DBNull for it.
                    result.FibuParameter = null;
                }
            }
            if (ordinals.LieferscheinIstRechnungErlaubt != null)
result.LieferscheinIstRechnungErlaubt = reader.GetFieldValue<bool>(ordinals.LieferscheinIstRechnungErlaubt.Value);
            if (ordinals.LieferscheinIstRechnungStd != null)
result.LieferscheinIstRechnungStd = reader.GetFieldValue<bool>(ordinals.LieferscheinIstRechnungStd.Value);
            if (ordinals.WeWertKonditioniert != null)
result.WeWertKonditioniert = reader.GetFieldValue<bool>(ordinals.WeWertKonditioniert.Value);
            if (ordinals.WebserviceActive != null)
result.WebserviceActive = reader.GetFieldValue<bool>(ordinals.WebserviceActive.Value);
            if (ordinals.WebserviceStartDatum != null)
result.WebserviceStartDatum = reader.CheckForDBNull<DateTime?>(ordinals.WebserviceStartDatum.Value);
            if (ordinals.WebserviceURL != null)
result.WebserviceURL = reader.CheckForDBNull<string>(ordinals.WebserviceURL.Value);
            if (ordinals.WebserviceUser != null)
result.WebserviceUser = reader.CheckForDBNull<string>(ordinals.WebserviceUser.Value);
            if (ordinals.WebservicePassword != null)
result.WebservicePassword = reader.CheckForDBNull<string>(ordinals.WebservicePassword.Value);
            if (ordinals.WebserviceCustomerId != null)
result.WebserviceCustomerId = reader.CheckForDBNull<string>(ordinals.WebserviceCustomerId.Value);
            if (ordinals.WebserviceLastFetchDatum != null)
result.WebserviceLastFetchDatum = reader.CheckForDBNull<DateTime?>(ordinals.WebserviceLastFetchDatum.Value);
            return result;
        }

        /// <summary>
        /// Reader positions of this table's columns. A null member means that column is not in the
        /// select and is skipped by ReaderToPoco.
        /// </summary>
        public struct ColumnOrdinals
        {
public int? Id;
public int? Name;
public int? RekoTyp;
public int? GHKennungen;
public int? ForderungMailAdresse;
public int? OffeneLieferungen;
public int? FibuParameter_Id;
public int? LieferscheinIstRechnungErlaubt;
public int? LieferscheinIstRechnungStd;
public int? WeWertKonditioniert;
public int? WebserviceActive;
public int? WebserviceStartDatum;
public int? WebserviceURL;
public int? WebserviceUser;
public int? WebservicePassword;
public int? WebserviceCustomerId;
public int? WebserviceLastFetchDatum;
            /// <summary>
            /// Max on nullable ints skips nulls and yields null when all members are null; the ??
            /// then gives -1. For the default ordinals the result is 16.
            /// </summary>
            public int MaxOrdinal =>
                new[]{Id,Name,RekoTyp,GHKennungen,ForderungMailAdresse,OffeneLieferungen,FibuParameter_Id,
LieferscheinIstRechnungErlaubt,LieferscheinIstRechnungStd,WeWertKonditioniert,WebserviceActive,
WebserviceStartDatum,WebserviceURL,WebserviceUser,WebservicePassword,WebserviceCustomerId,
WebserviceLastFetchDatum}.Max()
                    ?? -1;

            /// <summary>
            /// Mirror of MaxOrdinal: the lowest set position, 0 for the defaults, or -1 when no
            /// column is set.
            /// </summary>
            public int MinOrdinal =>
                new[]{Id,Name,RekoTyp,GHKennungen,ForderungMailAdresse,OffeneLieferungen,FibuParameter_Id,
LieferscheinIstRechnungErlaubt,LieferscheinIstRechnungStd,WeWertKonditioniert,WebserviceActive,
WebserviceStartDatum,WebserviceURL,WebserviceUser,WebservicePassword,WebserviceCustomerId,
WebserviceLastFetchDatum}.Min()
                    ?? -1;
        }

        /// <summary>
        /// Positions of the joined table's columns, shifted behind this table's columns by
        /// GetJoinedOrdinals.
        /// </summary>
        public struct JoinedTableOrdinals
        {
            public RekoLieferantConfigNameDao.ColumnOrdinals configName;
        }

        #endregion
        #region Insert, Update, Delete

        /// <summary>
        /// Inserts one row and writes the generated key back into poco.Id. OUTPUT INSERTED.[Id]
        /// returns that key as a one-column result set, so the command is run with ExecuteReader.
        /// The 16 parameters must be added in the order of the column list, since "?" binds by
        /// position.
        /// </summary>
        public void Insert(RekoLieferantConfigPoco poco)
        {
string sql =
@"Insert into [RekoLieferantConfig]([Name], [RekoTyp], [GHKennungen], [ForderungMailAdresse], [OffeneLieferungen], [FibuParameter_Id], [LieferscheinIstRechnungErlaubt], [LieferscheinIstRechnungStd], [WeWertKonditioniert], [WebserviceActive], [WebserviceStartDatum], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceCustomerId], [WebserviceLastFetchDatum]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = poco.Name ?? (object)DBNull.Value;
// The enum is stored as its integer value, matching the cast when reading.
cmd.Parameters.Add("[RekoTyp]", OleDbType.Integer).Value = (int)poco.RekoTyp;
cmd.Parameters.Add("[GHKennungen]", OleDbType.VarWChar, 120).Value = poco.GHKennungen ?? (object)DBNull.Value;
cmd.Parameters.Add("[ForderungMailAdresse]", OleDbType.VarWChar, 100).Value = poco.ForderungMailAdresse ?? (object)DBNull.Value;
cmd.Parameters.Add("[OffeneLieferungen]", OleDbType.Boolean).Value = poco.OffeneLieferungen;
// A missing FibuParameter or a null Id becomes DBNull, so the foreign key column is set to NULL.
cmd.Parameters.Add("[FibuParameter_Id]", OleDbType.Integer).Value = (object)poco.FibuParameter?.Id ?? DBNull.Value;
cmd.Parameters.Add("[LieferscheinIstRechnungErlaubt]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnungErlaubt;
cmd.Parameters.Add("[LieferscheinIstRechnungStd]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnungStd;
cmd.Parameters.Add("[WeWertKonditioniert]", OleDbType.Boolean).Value = poco.WeWertKonditioniert;
cmd.Parameters.Add("[WebserviceActive]", OleDbType.Boolean).Value = poco.WebserviceActive;
cmd.Parameters.Add("[WebserviceStartDatum]", OleDbType.Date).Value = (object)poco.WebserviceStartDatum ?? DBNull.Value;
cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500).Value = poco.WebserviceURL ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50).Value = poco.WebserviceUser ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50).Value = poco.WebservicePassword ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceCustomerId]", OleDbType.VarWChar, 50).Value = poco.WebserviceCustomerId ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceLastFetchDatum]", OleDbType.Date).Value = (object)poco.WebserviceLastFetchDatum ?? DBNull.Value;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // The return value of Read is not checked; GetInt32(0) needs the row that
                    // OUTPUT returns.
                    reader.Read();

                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Reuses one prepared command for all pocos: the parameters are declared once, and only
        /// their values are replaced per poco. Each poco receives its new Id. The count is raised
        /// once per poco processed, so an empty sequence returns 0 without running any statement.
        /// </summary>
        public int Insert(IEnumerable<RekoLieferantConfigPoco> pocos)
        {
            int result = 0;

            string sql =
@"Insert into [RekoLieferantConfig]([Name], [RekoTyp], [GHKennungen], [ForderungMailAdresse], [OffeneLieferungen], [FibuParameter_Id], [LieferscheinIstRechnungErlaubt], [LieferscheinIstRechnungStd], [WeWertKonditioniert], [WebserviceActive], [WebserviceStartDatum], [WebserviceURL], [WebserviceUser], [WebservicePassword], [WebserviceCustomerId], [WebserviceLastFetchDatum]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
cmd.Parameters.Add("[RekoTyp]", OleDbType.Integer);
cmd.Parameters.Add("[GHKennungen]", OleDbType.VarWChar, 120);
cmd.Parameters.Add("[ForderungMailAdresse]", OleDbType.VarWChar, 100);
cmd.Parameters.Add("[OffeneLieferungen]", OleDbType.Boolean);
cmd.Parameters.Add("[FibuParameter_Id]", OleDbType.Integer);
cmd.Parameters.Add("[LieferscheinIstRechnungErlaubt]", OleDbType.Boolean);
cmd.Parameters.Add("[LieferscheinIstRechnungStd]", OleDbType.Boolean);
cmd.Parameters.Add("[WeWertKonditioniert]", OleDbType.Boolean);
cmd.Parameters.Add("[WebserviceActive]", OleDbType.Boolean);
cmd.Parameters.Add("[WebserviceStartDatum]", OleDbType.Date);
cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500);
cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebserviceCustomerId]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebserviceLastFetchDatum]", OleDbType.Date);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The sequence is walked only once. If a poco fails, the pocos before it have
                // already been inserted and have their Ids.
                foreach (RekoLieferantConfigPoco poco in pocos)
                {
cmd.Parameters["[Name]"].Value = poco.Name ?? (object)DBNull.Value;
cmd.Parameters["[RekoTyp]"].Value = (int)poco.RekoTyp;
cmd.Parameters["[GHKennungen]"].Value = poco.GHKennungen ?? (object)DBNull.Value;
cmd.Parameters["[ForderungMailAdresse]"].Value = poco.ForderungMailAdresse ?? (object)DBNull.Value;
cmd.Parameters["[OffeneLieferungen]"].Value = poco.OffeneLieferungen;
cmd.Parameters["[FibuParameter_Id]"].Value = (object)poco.FibuParameter?.Id ?? DBNull.Value;
cmd.Parameters["[LieferscheinIstRechnungErlaubt]"].Value = poco.LieferscheinIstRechnungErlaubt;
cmd.Parameters["[LieferscheinIstRechnungStd]"].Value = poco.LieferscheinIstRechnungStd;
cmd.Parameters["[WeWertKonditioniert]"].Value = poco.WeWertKonditioniert;
cmd.Parameters["[WebserviceActive]"].Value = poco.WebserviceActive;
cmd.Parameters["[WebserviceStartDatum]"].Value = (object)poco.WebserviceStartDatum ?? DBNull.Value;
cmd.Parameters["[WebserviceURL]"].Value = poco.WebserviceURL ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceUser]"].Value = poco.WebserviceUser ?? (object)DBNull.Value;
cmd.Parameters["[WebservicePassword]"].Value = poco.WebservicePassword ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceCustomerId]"].Value = poco.WebserviceCustomerId ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceLastFetchDatum]"].Value = (object)poco.WebserviceLastFetchDatum ?? DBNull.Value;
                    // A fresh reader per execution reads the OUTPUT row of this poco; it has to be
                    // disposed before the command can run again.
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
        /// Overwrites all 16 columns of the row whose Id matches. Id is added last because the
        /// WHERE placeholder is last in the text. It returns false when no row has that Id.
        /// </summary>
        public bool Update(RekoLieferantConfigPoco poco)
        {
string sql =
@"Update [RekoLieferantConfig] Set [Name]=?, [RekoTyp]=?, [GHKennungen]=?, [ForderungMailAdresse]=?, [OffeneLieferungen]=?, [FibuParameter_Id]=?, [LieferscheinIstRechnungErlaubt]=?, [LieferscheinIstRechnungStd]=?, [WeWertKonditioniert]=?, [WebserviceActive]=?, [WebserviceStartDatum]=?, [WebserviceURL]=?, [WebserviceUser]=?, [WebservicePassword]=?, [WebserviceCustomerId]=?, [WebserviceLastFetchDatum]=?
  Where [Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = poco.Name ?? (object)DBNull.Value;
cmd.Parameters.Add("[RekoTyp]", OleDbType.Integer).Value = (int)poco.RekoTyp;
cmd.Parameters.Add("[GHKennungen]", OleDbType.VarWChar, 120).Value = poco.GHKennungen ?? (object)DBNull.Value;
cmd.Parameters.Add("[ForderungMailAdresse]", OleDbType.VarWChar, 100).Value = poco.ForderungMailAdresse ?? (object)DBNull.Value;
cmd.Parameters.Add("[OffeneLieferungen]", OleDbType.Boolean).Value = poco.OffeneLieferungen;
cmd.Parameters.Add("[FibuParameter_Id]", OleDbType.Integer).Value = (object)poco.FibuParameter?.Id ?? DBNull.Value;
cmd.Parameters.Add("[LieferscheinIstRechnungErlaubt]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnungErlaubt;
cmd.Parameters.Add("[LieferscheinIstRechnungStd]", OleDbType.Boolean).Value = poco.LieferscheinIstRechnungStd;
cmd.Parameters.Add("[WeWertKonditioniert]", OleDbType.Boolean).Value = poco.WeWertKonditioniert;
cmd.Parameters.Add("[WebserviceActive]", OleDbType.Boolean).Value = poco.WebserviceActive;
cmd.Parameters.Add("[WebserviceStartDatum]", OleDbType.Date).Value = (object)poco.WebserviceStartDatum ?? DBNull.Value;
cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500).Value = poco.WebserviceURL ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50).Value = poco.WebserviceUser ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50).Value = poco.WebservicePassword ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceCustomerId]", OleDbType.VarWChar, 50).Value = poco.WebserviceCustomerId ?? (object)DBNull.Value;
cmd.Parameters.Add("[WebserviceLastFetchDatum]", OleDbType.Date).Value = (object)poco.WebserviceLastFetchDatum ?? DBNull.Value;
cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // ExecuteNonQuery gives the number of rows changed; more than zero means the row
                // existed.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Batch form of Update on one prepared command. It counts only pocos whose Id matched a
        /// row, so pocos without a row are skipped silently.
        /// </summary>
        public int Update(IEnumerable<RekoLieferantConfigPoco> pocos)
        {
            int result = 0;

            string sql =
@"Update [RekoLieferantConfig] Set [Name]=?, [RekoTyp]=?, [GHKennungen]=?, [ForderungMailAdresse]=?, [OffeneLieferungen]=?, [FibuParameter_Id]=?, [LieferscheinIstRechnungErlaubt]=?, [LieferscheinIstRechnungStd]=?, [WeWertKonditioniert]=?, [WebserviceActive]=?, [WebserviceStartDatum]=?, [WebserviceURL]=?, [WebserviceUser]=?, [WebservicePassword]=?, [WebserviceCustomerId]=?, [WebserviceLastFetchDatum]=?
  Where [Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
cmd.Parameters.Add("[RekoTyp]", OleDbType.Integer);
cmd.Parameters.Add("[GHKennungen]", OleDbType.VarWChar, 120);
cmd.Parameters.Add("[ForderungMailAdresse]", OleDbType.VarWChar, 100);
cmd.Parameters.Add("[OffeneLieferungen]", OleDbType.Boolean);
cmd.Parameters.Add("[FibuParameter_Id]", OleDbType.Integer);
cmd.Parameters.Add("[LieferscheinIstRechnungErlaubt]", OleDbType.Boolean);
cmd.Parameters.Add("[LieferscheinIstRechnungStd]", OleDbType.Boolean);
cmd.Parameters.Add("[WeWertKonditioniert]", OleDbType.Boolean);
cmd.Parameters.Add("[WebserviceActive]", OleDbType.Boolean);
cmd.Parameters.Add("[WebserviceStartDatum]", OleDbType.Date);
cmd.Parameters.Add("[WebserviceURL]", OleDbType.VarWChar, 500);
cmd.Parameters.Add("[WebserviceUser]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebservicePassword]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebserviceCustomerId]", OleDbType.VarWChar, 50);
cmd.Parameters.Add("[WebserviceLastFetchDatum]", OleDbType.Date);
// Added after the 16 value parameters so that it binds to the WHERE placeholder.
cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (RekoLieferantConfigPoco poco in pocos)
                {
cmd.Parameters["[Name]"].Value = poco.Name ?? (object)DBNull.Value;
cmd.Parameters["[RekoTyp]"].Value = (int)poco.RekoTyp;
cmd.Parameters["[GHKennungen]"].Value = poco.GHKennungen ?? (object)DBNull.Value;
cmd.Parameters["[ForderungMailAdresse]"].Value = poco.ForderungMailAdresse ?? (object)DBNull.Value;
cmd.Parameters["[OffeneLieferungen]"].Value = poco.OffeneLieferungen;
cmd.Parameters["[FibuParameter_Id]"].Value = (object)poco.FibuParameter?.Id ?? DBNull.Value;
cmd.Parameters["[LieferscheinIstRechnungErlaubt]"].Value = poco.LieferscheinIstRechnungErlaubt;
cmd.Parameters["[LieferscheinIstRechnungStd]"].Value = poco.LieferscheinIstRechnungStd;
cmd.Parameters["[WeWertKonditioniert]"].Value = poco.WeWertKonditioniert;
cmd.Parameters["[WebserviceActive]"].Value = poco.WebserviceActive;
cmd.Parameters["[WebserviceStartDatum]"].Value = (object)poco.WebserviceStartDatum ?? DBNull.Value;
cmd.Parameters["[WebserviceURL]"].Value = poco.WebserviceURL ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceUser]"].Value = poco.WebserviceUser ?? (object)DBNull.Value;
cmd.Parameters["[WebservicePassword]"].Value = poco.WebservicePassword ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceCustomerId]"].Value = poco.WebserviceCustomerId ?? (object)DBNull.Value;
cmd.Parameters["[WebserviceLastFetchDatum]"].Value = (object)poco.WebserviceLastFetchDatum ?? DBNull.Value;
cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                        result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the row with the poco's Id. The affected-row count is discarded, so a missing
        /// row causes no error.
        /// </summary>
        public void Delete(RekoLieferantConfigPoco poco)
        {
string sql =
@"Delete From [RekoLieferantConfig]
  Where [Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes by Id on one prepared command and returns how many pocos matched a row.
        /// </summary>
        public int Delete(IEnumerable<RekoLieferantConfigPoco> pocos)
        {
            int result = 0;

            string sql =
@"Delete From [RekoLieferantConfig]
  Where [Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (RekoLieferantConfigPoco poco in pocos)
                {
cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                        result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes every row of this table in one statement. No RekoLieferantConfigName rows are
        /// deleted by this statement.
        /// </summary>
        public void DeleteAll()
        {
            string sql =
@"Delete From [RekoLieferantConfig]";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Eigene Methoden

        /// <summary>
        /// Writes only WebserviceLastFetchDatum for the given Id and leaves all other columns
        /// unchanged. A null date stores NULL. It returns false when no row has that Id.
        /// </summary>
        public bool UpdateLastSyncDate(RekoLieferantConfigPoco forPoco)
        {
            string sql = @"Update [RekoLieferantConfig] Set [WebserviceLastFetchDatum]=?
  Where [Id]=?";
            using (IDbCommand cmd =
                _cmdFactory.CreateOleDbCommand(sql))
            {
                cmd.Parameters.Add("[WebserviceLastFetchDatum]", OleDbType.Date).Value = (object)forPoco.WebserviceLastFetchDatum ?? DBNull.Value;

                // Added after the date so that it binds to the WHERE placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = forPoco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                return cmd.ExecuteNonQuery() > 0;

            }
        }

        #region Post-Process relations

        /// <summary>
        /// Zusammenfassung der einzelnen Zeilen nach gelesenen Beziehungen.
        /// </summary>
        private List<RekoLieferantConfigPoco> ReadAllFromCmdPostProcessRelations(
            List<RekoLieferantConfigPoco> result,
            bool includeRelations)
        {
            // Without relations every row is a distinct config already, and the list is returned
            // unchanged.
            if (includeRelations)
            {
                // GroupBy keeps the groups in order of first appearance, and each group's key is
                // its first poco. For example, config 7 joined to names A and B arrives as two
                // pocos with Names [A] and [B]; the group keeps the first poco and gives it Names
                // [A, B]. The other pocos of a group are dropped.
                result =
                    result
                        .GroupBy(c => c, RekoLieferantConfigPoco.KeyEqComparer)
                        .Select(g =>
                        {
                            // Flattens the Names of every poco in the group, including the key's
                            // own list. A config without names contributes its empty list, so it
                            // ends with an empty Names.
                            g.Key.Names = g.SelectMany(c =>
                            {
                                return c.Names;
                            })
                            .ToList();
                            return g.Key;
                        })
                        .ToList();
            }

            // Either the merged list or, without relations, the list it was given.
            return result;

        }

        #endregion
            #endregion
    }
}
