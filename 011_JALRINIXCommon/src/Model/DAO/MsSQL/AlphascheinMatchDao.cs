/*
 * Reads and writes rows of the AlphascheinMatch table over OLE DB. Each row can link an
 * Alphaschein position, a Wareneingang position or both, and carries a quantity (Menge) and a
 * bit-flag type (Art). Read queries select either the six own columns or those columns followed by
 * the columns of four LEFT JOINed tables. GetJoinedOrdinals works out where the joined tables'
 * columns sit, and ReadAllFromCmd builds each poco with ReaderToPoco and then JoinedSelectReading.
 * Write methods bind positional '?' parameters, and their batch variants prepare one command and
 * reuse it for every item. The special queries filter unmatched rows, run a named command for
 * match errors and total assigned quantities per Wareneingang for one Alphaschein position.
 */
using QUAVABEX.Collections;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using JALRINIX.Common.DB;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Plugs table metadata, column ordinals and row mapping into the generic read logic of
    /// DaoBaseRange. The related DAOs are held as concrete types because their column lists,
    /// shifted ordinals and row readers are used to build and read the joined select.
    /// </summary>
    public sealed class AlphascheinMatchDao : DaoBaseRange<AlphascheinMatchPoco, AlphascheinMatchDao.ColumnOrdinals>, IAlphascheinMatchDao
    {
        /// <summary>
        /// DAOs of the joined tables, whose columns follow the own columns in the order a, ap, we,
        /// wp.
        /// </summary>
        private readonly AlphascheinDao _alphaDao;
        private readonly AlphascheinPositionDao _alphaPosDao;
        private readonly WareneingangPositionDao _wePosDao;
        private readonly WareneingangDao _weDao;
        private readonly IEvidenzDao _evidenzDao;

        #region Db Metadata
        private const string _table = "[AlphascheinMatch]";
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here defines the ordinals in _defaultSelectColumnsOrdinals (Id = 0 …
        /// Art = 5). Reordering one without the other makes ReaderToPoco read the wrong columns.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Alphaschein_Id], [AlphascheinPosition_Id], [WareneingangPosition_Id], [Menge], [Art]";
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Number of keys taken per chunk in DoFindByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        public override string Table => _table;
        public override string TableQualifier => _tableQualifier;
        public override string JoinedSelectTables => _joinedSelectTables;
        public override string DefaultSelectColumns => _defaultSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;
        /// <summary>
        /// Each helper adds a parameter typed like its column, named after the column unless
        /// paramName is given, and returns it so the caller can set Value. OLE DB binds '?' by
        /// position, so the order of the calls matters, not the name.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddAlphaschein_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Alphaschein_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddAlphascheinPosition_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[AlphascheinPosition_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddWareneingangPosition_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[WareneingangPosition_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Menge is DECIMAL with precision 15 and scale 2, i.e. up to 13 digits before the
            // point and 2 after. The write methods declare the same shape.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        internal static OleDbParameter AddArt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Art]", OleDbType.Integer);
        }
        /// <summary>
        /// Position of each own column in the default select, i.e. its place in
        /// _defaultSelectColumns. MaxOrdinal is therefore 5, so joined columns start at 6.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Alphaschein_Id = 1,
            AlphascheinPosition_Id = 2,
            WareneingangPosition_Id = 3,
            Menge = 4,
            Art = 5
        };
        /// <summary>
        /// Expose the default ordinals and the highest own and joined ordinal to the base class.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        #endregion

        #region Ctor
        /// <summary>
        /// A null argument throws ArgumentNullException. A related DAO of another implementing type
        /// makes its cast throw InvalidCastException.
        /// </summary>
        public AlphascheinMatchDao(IOleDbCommandFactorySingleDS oleDbCmdFactory,
                                   IAlphascheinDao alphaDao,
                                   IAlphascheinPositionDao alphaPosDao,
                                   IWareneingangPositionDao wePosDao,
                                   IWareneingangDao weDao,
                                   IEvidenzDao evidenzDao)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _alphaDao = (AlphascheinDao)(alphaDao ?? throw new ArgumentNullException(nameof(alphaDao)));
            _alphaPosDao = (AlphascheinPositionDao)(alphaPosDao ?? throw new ArgumentNullException(nameof(alphaPosDao)));
            _wePosDao = (WareneingangPositionDao)(wePosDao ?? throw new ArgumentNullException(nameof(wePosDao)));
            _weDao = (WareneingangDao)(weDao ?? throw new ArgumentNullException(nameof(weDao)));
            _evidenzDao = evidenzDao ?? throw new ArgumentNullException(nameof(evidenzDao));

            // Alias of this table in joined selects. The special queries write 'am.' literally, so
            // they must stay in step with this value.
            _tableQualifier = string.Intern("am");

            // Joins the positions on the match's own foreign keys and each head on its position's
            // Kopf_Id. All joins are LEFT JOINs, so a match whose position is null still yields a
            // row, with that side's columns null.
            _joinedSelectTables = string.Intern($@"{Table} {TableQualifier}
              LEFT JOIN [AlphascheinPosition] ap ON {TableQualifier}.AlphascheinPosition_Id = ap.Id
              LEFT JOIN [Alphaschein] a ON ap.Kopf_Id = a.Id
              LEFT JOIN [WareneingangPosition] wp ON {TableQualifier}.WareneingangPosition_Id = wp.Id
              LEFT JOIN [Wareneingang] we ON wp.Kopf_Id = we.Id
    ");
            // Prefixes every '[' in each DAO's column list with its alias, e.g. '[Id], [Menge]'
            // becomes 'am.[Id], am.[Menge]'. The block order am, a, ap, we, wp must equal the
            // order in which GetJoinedOrdinals shifts the ordinals.
            _joinedSelectColumns = string.Intern($@"{_defaultSelectColumns.Replace("[", TableQualifier + ".[")},
    {_alphaDao.DefaultSelectColumns.Replace("[", "a.[")},
    {_alphaPosDao.DefaultSelectColumns.Replace("[", "ap.[")},
    {_weDao.DefaultSelectColumns.Replace("[", "we.[")},
    {_wePosDao.DefaultSelectColumns.Replace("[", "wp.[")}
    ");
            // Must run after the related DAOs are assigned, since GetJoinedOrdinals calls them.
            // While this field is still default its alphaKopf.Id is null, so the cache shortcut is
            // skipped; the ordinals are computed once here and stored with the highest joined
            // ordinal.
            DefaultJoinedSelectOtherOrdinals = GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal).Value;

            // Replaces the key-only positions set by ReaderToPoco with objects read from the
            // joined columns of the current row. match.Alphaschein keeps its key-only object,
            // while the 'a' columns go to the Alphaschein position's head.
            JoinedSelectReading = (reader, match, otherOrdinals) =>
            {
                match.AlphascheinPosition = _alphaPosDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.alphaPos);
                // A head is read only under a non-null position, because the join reaches each
                // head only through its position's Kopf_Id.
                if (match.AlphascheinPosition != null)
                {
                    match.AlphascheinPosition.Kopf = _alphaDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.alphaKopf);
                }
                match.WareneingangPosition = _wePosDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.wePos);
                if (match.WareneingangPosition != null)
                {
                    match.WareneingangPosition.Kopf = _weDao.ReaderToPocoCheckNull(reader, false, otherOrdinals.weKopf);
                }
            };
        }
        #endregion

        #region Misc
        /// <summary>
        /// Column position of each own field in a result set. A null ordinal means the column is
        /// not selected, and ReaderToPoco then leaves that property at its default.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Alphaschein_Id;
            public int? AlphascheinPosition_Id;
            public int? WareneingangPosition_Id;
            public int? Menge;
            public int? Art;

            /// <summary>
            /// Gives the highest non-null ordinal, or -1 when all are null, because LINQ Max over
            /// int? skips nulls and returns null for no values. For the default ordinals this is 5.
            /// </summary>
            public int MaxOrdinal => new[] { Id, Alphaschein_Id, AlphascheinPosition_Id, WareneingangPosition_Id, Menge, Art }.Max() ?? -1;
            public int MinOrdinal => new[] { Id, Alphaschein_Id, AlphascheinPosition_Id, WareneingangPosition_Id, Menge, Art }.Min() ?? -1;
        }
        /// <summary>
        /// Column positions of the four joined tables, one set per related DAO, consumed by
        /// JoinedSelectReading.
        /// </summary>
        public struct JoinedTableOrdinals
        {
            public AlphascheinDao.ColumnOrdinals alphaKopf;
            public AlphascheinPositionDao.ColumnOrdinals alphaPos;
            public WareneingangDao.ColumnOrdinals weKopf;
            public WareneingangPositionDao.ColumnOrdinals wePos;
        }
        /// <summary>
        /// Set once in the constructor and called per row by ReadAllFromCmd when relations are
        /// read.
        /// </summary>
        public System.Action<OleDbDataReader, AlphascheinMatchPoco, JoinedTableOrdinals> JoinedSelectReading { get; }
        protected readonly JoinedTableOrdinals DefaultJoinedSelectOtherOrdinals;
        /// <summary>
        /// Returns the ordinals of the joined columns that follow the given own columns, and
        /// through maxOrdinal the last ordinal used, after which custom columns may continue.
        /// Without relations it returns null, and maxOrdinal is the own maximum.
        /// </summary>
        private JoinedTableOrdinals? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            if (!includeRelations)
            {
                maxOrdinal = ordinals.MaxOrdinal;
                return null;
            }

            // Joined columns begin right after the own ones, e.g. own max 5 gives startOrdinal 6.
            int startOrdinal = ordinals.MaxOrdinal + 1;
            // When the own columns end where the default ones do and the cache is filled, the
            // stored ordinals are reused instead of being recomputed.
            if (DefaultSelectOrdinals.MaxOrdinal + 1 == startOrdinal &&
                DefaultJoinedSelectOtherOrdinals.alphaKopf.Id.HasValue)
            {
                maxOrdinal = DefaultJoinedSelectMaxOrdinal;
                return DefaultJoinedSelectOtherOrdinals;
            }
            // startOrdinal goes in by ref, so each DAO's columns follow the previous DAO's in the
            // same order as _joinedSelectColumns. After the last call, startOrdinal is one past
            // the final joined column.
            var alphaKopfOrdinals = _alphaDao.GetShiftedOrdinals(ref startOrdinal);
            var alphaPosOrdinals = _alphaPosDao.GetShiftedOrdinals(ref startOrdinal);
            var weKopfOrdinals = _weDao.GetShiftedOrdinals(ref startOrdinal);
            var wePosOrdinals = _wePosDao.GetShiftedOrdinals(ref startOrdinal);
            maxOrdinal = startOrdinal - 1;
            return new JoinedTableOrdinals
            {
                alphaKopf = alphaKopfOrdinals,
                alphaPos = alphaPosOrdinals,
                weKopf = weKopfOrdinals,
                wePos = wePosOrdinals
            };
        }
        #endregion

        #region ReadMethods
        #region DAO methods
        /// <summary>
        /// Reads every row of the table, with or without the joined tables.
        /// </summary>
        protected override ICollection<AlphascheinMatchPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Matches only on poco.Id. Returns null when no row matches, and SingleOrDefault throws if
        /// more than one does.
        /// </summary>
        public override AlphascheinMatchPoco FindOneByKey(AlphascheinMatchPoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }
        /// <summary>
        /// Looks up each key with its own query through FindOneByKey, walking the keys in chunks of
        /// _findByKeyBatchSize. A key without a row adds a null entry, so the result has one entry
        /// per key, in input order.
        /// </summary>
        protected override ICollection<AlphascheinMatchPoco> DoFindByKey(IEnumerable<AlphascheinMatchPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<AlphascheinMatchPoco>();
            foreach (IEnumerable<AlphascheinMatchPoco> batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in batch)
                {
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the rows whose Alphaschein_Id equals foreignKey.Id. A null foreignKey is sent as
        /// DBNull, which an '=' comparison does not match under standard SQL null semantics; the
        /// next two methods work the same way on their own key.
        /// </summary>
        public ICollection<AlphascheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinMatchPoco() { Alphaschein = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Alphaschein_Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        public ICollection<AlphascheinMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinMatchPoco() { AlphascheinPosition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[AlphascheinPosition_Id]=?"))
            {
                cmd.Parameters.Add("[AlphascheinPosition_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinPosition?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        public ICollection<AlphascheinMatchPoco> FindByFKeyWareneingangPosition(WareneingangPositionPoco foreignKey, bool includeRelations)
        {
            var poco = new AlphascheinMatchPoco() { WareneingangPosition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[WareneingangPosition_Id]=?"))
            {
                cmd.Parameters.Add("[WareneingangPosition_Id]", OleDbType.Integer).Value = (object)poco.WareneingangPosition?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Computes the joined ordinals once before the loop. Per row it maps the own columns and,
        /// when relations are asked for, fills the related objects. It then lets readCustomColumns
        /// read extra columns, passing the last used ordinal so they start after it; rows that come
        /// back null are skipped.
        /// </summary>
        protected override List<AlphascheinMatchPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AlphascheinMatchPoco, int> readCustomColumns = null)
        {
            var result = new List<AlphascheinMatchPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxNewOrdinal);
                while (reader.Read())
                {
                    var row = ReaderToPoco(reader, includeRelations, ordinals);
                    if (row != null)
                    {
                        if (includeRelations && joinedOrdinals.HasValue)
                        {
                            JoinedSelectReading(reader, row, joinedOrdinals.Value);
                        }
                        readCustomColumns?.Invoke(reader, row, maxNewOrdinal);
                        result.Add(row);
                    }
                }
            }
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }
        #endregion

        #region Data/ResultSet Reading
        /// <summary>
        /// Each foreign key starts as a key-only placeholder that receives the column's Id. It is
        /// replaced by null when the column holds DBNull, so a null foreign key reads back as a
        /// null reference.
        /// </summary>
        protected override AlphascheinMatchPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var result = new AlphascheinMatchPoco();
            result.Alphaschein = new AlphascheinPoco { IsKeyOnly = true };
            result.AlphascheinPosition = new AlphascheinPositionPoco { IsKeyOnly = true };
            result.WareneingangPosition = new WareneingangPositionPoco { IsKeyOnly = true };
            if (ordinals.Id.HasValue)
            {
                // GetFieldValue throws on DBNull, so Id, Menge and Art must be non-null whenever
                // their ordinals are given.
                result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            }
            if (ordinals.Alphaschein_Id.HasValue && result.Alphaschein != null)
            {
                var keyObj = reader.GetValue(ordinals.Alphaschein_Id.Value);
                if (keyObj != null && keyObj != DBNull.Value)
                {
                    result.Alphaschein.Id = (int)keyObj;
                }
                else
                {
                    result.Alphaschein = null;
                }
            }
            if (ordinals.AlphascheinPosition_Id.HasValue && result.AlphascheinPosition != null)
            {
                var keyObj = reader.GetValue(ordinals.AlphascheinPosition_Id.Value);
                if (keyObj != null && keyObj != DBNull.Value)
                {
                    result.AlphascheinPosition.Id = (int)keyObj;
                }
                else
                {
                    result.AlphascheinPosition = null;
                }
            }
            if (ordinals.WareneingangPosition_Id.HasValue && result.WareneingangPosition != null)
            {
                var keyObj = reader.GetValue(ordinals.WareneingangPosition_Id.Value);
                if (keyObj != null && keyObj != DBNull.Value)
                {
                    result.WareneingangPosition.Id = (int)keyObj;
                }
                else
                {
                    result.WareneingangPosition = null;
                }
            }
            if (ordinals.Menge.HasValue)
            {
                result.Menge = reader.GetFieldValue<decimal>(ordinals.Menge.Value);
            }
            if (ordinals.Art.HasValue)
            {
                // Art is stored as its int value and cast back to the enum.
                result.Art = (AlphascheinMatchArt)reader.GetFieldValue<int>(ordinals.Art.Value);
            }
            return result;
        }
        #endregion
        #endregion

        #region WriteMethods
        /// <summary>
        /// Inserts one row and writes the Id returned by OUTPUT INSERTED.[Id] back into poco.Id. A
        /// null related object is written as DBNull.
        /// </summary>
        public void Insert(AlphascheinMatchPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Insert into [AlphascheinMatch]([Alphaschein_Id], [AlphascheinPosition_Id], [WareneingangPosition_Id], [Menge], [Art]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
            {
                // Parameters are added in the order of the '?' placeholders, which OLE DB binds by
                // position.
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[AlphascheinPosition_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[WareneingangPosition_Id]", OleDbType.Integer).Value = (object)poco.WareneingangPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (object)(int)poco.Art;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();// throw if no data returned
                    poco.Id = reader.GetInt32(0);
                }
            }
        }
        /// <summary>
        /// Prepares one command and, for each poco, only changes the parameter values, writing each
        /// returned Id back. Returns the number of inserted pocos; a throw stops the loop with
        /// earlier items already executed.
        /// </summary>
        public int Insert(IEnumerable<AlphascheinMatchPoco> pocos)
        {
            int numRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Insert into [AlphascheinMatch]([Alphaschein_Id], [AlphascheinPosition_Id], [WareneingangPosition_Id], [Menge], [Art]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[AlphascheinPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[WareneingangPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Art]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[AlphascheinPosition_Id]"].Value = (object)poco.AlphascheinPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[WareneingangPosition_Id]"].Value = (object)poco.WareneingangPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = (object)poco.Menge;
                    cmd.Parameters["[Art]"].Value = (object)(int)poco.Art;
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read(); // throw if no data returned
                        poco.Id = reader.GetInt32(0);
                    }
                    numRows++;
                }
            }
            return numRows;
        }
        /// <summary>
        /// Overwrites all five columns of the row with poco.Id and returns false when no row has
        /// that Id. [Id] is added last because its placeholder comes last.
        /// </summary>
        public bool Update(AlphascheinMatchPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Update [AlphascheinMatch] Set [Alphaschein_Id]=?, [AlphascheinPosition_Id]=?, [WareneingangPosition_Id]=?, [Menge]=?, [Art]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[AlphascheinPosition_Id]", OleDbType.Integer).Value = (object)poco.AlphascheinPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[WareneingangPosition_Id]", OleDbType.Integer).Value = (object)poco.WareneingangPosition?.Id ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Art]", OleDbType.Integer).Value = (object)(int)poco.Art;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        /// <summary>
        /// Reuses one prepared command and counts only executions that affected a row, so Ids that
        /// are not found lower the returned count instead of throwing.
        /// </summary>
        public int Update(IEnumerable<AlphascheinMatchPoco> pocos)
        {
            int numRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Update [AlphascheinMatch] Set [Alphaschein_Id]=?, [AlphascheinPosition_Id]=?, [WareneingangPosition_Id]=?, [Menge]=?, [Art]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[AlphascheinPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[WareneingangPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Art]", OleDbType.Integer);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[AlphascheinPosition_Id]"].Value = (object)poco.AlphascheinPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[WareneingangPosition_Id]"].Value = (object)poco.WareneingangPosition?.Id ?? DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = (object)poco.Menge;
                    cmd.Parameters["[Art]"].Value = (object)(int)poco.Art;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        numRows++;
                    }
                }
            }
            return numRows;
        }
        /// <summary>
        /// Deletes the row with poco.Id. A missing Id is ignored, since the affected count is not
        /// checked.
        /// </summary>
        public void Delete(AlphascheinMatchPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Delete From [AlphascheinMatch]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns how many of the given Ids actually deleted a row.
        /// </summary>
        public int Delete(IEnumerable<AlphascheinMatchPoco> pocos)
        {
            int numRows = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Delete From [AlphascheinMatch]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        numRows++;
                    }
                }
            }
            return numRows;
        }
        /// <summary>
        /// Removes every row of the table.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
 $@"Delete From [AlphascheinMatch]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Hook in the read path for work on the finished list; it returns the list as it is.
        /// </summary>
        private List<AlphascheinMatchPoco> ReadAllFromCmdPostProcessRelations(List<AlphascheinMatchPoco> result, bool includeRelations)
        {
            return result;
        }
        #endregion

        #region Special Queries/Methods
        /// <summary>
        /// Find all AlphaschNode's were no WareneingangNode point to
        /// </summary>
        public ICollection<AlphascheinMatchPoco> FindUnmatchedAlphascheine(ArchiveNodePoco toExclude)
        {
            // Keeps rows that have an Alphaschein position but no Wareneingang position, where
            // that position is not released and not excluded from matching, and no Evidenz row
            // refers to it. Art must also have bit 2 clear, e.g. Art 3 is dropped and Art 1 kept.
            var where = new WhereClause();
            where.AddCNFClause("am.AlphascheinPosition_Id Is Not Null");
            where.AddCNFClause("am.WareneingangPosition_Id Is Null");
            // With toExclude, drops rows whose head belongs to that RekoLieferant; the IS NULL
            // branch keeps heads without one, which '<>' alone would drop. The single '?' is
            // filled with toExclude.Id.
            if (toExclude != null)
            {
                where.AddCNFClause("a.RekoLieferant_Id IS NULL OR a.RekoLieferant_Id <> ?",
                    @params => ArchiveNodeDao.AddId(@params, "RekoLieferant").Value = toExclude.Id);
            }
            where.AddCNFClause("Exists(Select Id From[AlphascheinPosition] WhERE Id = am.AlphascheinPosition_Id AND FreigegebenAm IS NULL AND ExcludeFromMatching = 0)");
            where.AddCNFClause("NOT Exists(Select Id From[Evidenz] Where ZuPosition_Id = am.AlphascheinPosition_Id)");
            where.AddCNFClause("(Art & 2) = 0"); // ignore Rest-Alphascheine
            return FindEager_Internal(where);
        }
        /// <summary>
        /// Find all WareneingangNode's were no AlphaNode point to
        /// </summary>
        public ICollection<AlphascheinMatchPoco> FindUnmatchedWareneingaenge(ArchiveNodePoco toExclude)
        {
            // Keeps rows that have a Wareneingang position but no Alphaschein position, whose
            // Alphaschein is unset or not released. It applies the same RekoLieferant exclusion,
            // here on the Wareneingang head, and the same Art bit-2 filter as
            // FindUnmatchedAlphascheine.
            var where = new WhereClause();
            where.AddCNFClause("AlphascheinPosition_Id Is Null");
            where.AddCNFClause("am.WareneingangPosition_Id Is Not Null");
            if (toExclude != null)
            {
                where.AddCNFClause("we.RekoLieferant_Id IS NULL OR we.RekoLieferant_Id <> ?",
                    @params => ArchiveNodeDao.AddId(@params, "RekoLieferant").Value = toExclude.Id);
            }
            where.AddCNFClause("(am.Alphaschein_Id Is Null OR Exists (Select Id from [Alphaschein] Where Id = am.Alphaschein_Id AND FreigegebenAm Is Null))");
            where.AddCNFClause("(Art & 2) = 0"); // ignore Rest-Alphascheine
            return FindEager_Internal(where);
        }

        /// <summary>
        /// Always selects with relations, because the filters use the aliases a, we and am, which
        /// exist only in the joined FROM. The where clause then adds its own parameters to the
        /// command.
        /// </summary>
        private ICollection<AlphascheinMatchPoco> FindEager_Internal(WhereClause where)
        {
            var query = $@"Select {SelectColumns(true)}
            From {SelectTables(true)}
            {where.GenerateSQL()}";
            using (var cmd = _cmdFactory.CreateOleDbCommand(query))
            {
                where.AddParameters(cmd);
                return ReadAllFromCmd(cmd, true);
            }
        }
        /// <summary>
        /// Runs the command named spGetUnmatchedAlphaPos and returns each row's Id with its
        /// FreigegebenAm, which may be null.
        /// </summary>
        public List<(int weId, DateTime? weDatum)> CheckMatchError()
        {
            List<(int id, DateTime? freigeben)> result = new List<(int id, DateTime? freigeben)>();
            using (var cmd = _cmdFactory.CreateOleDbCommand("spGetUnmatchedAlphaPos"))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetValue<int>("Id");
                        var freigeben = reader.GetValue<DateTime?>("FreigegebenAm");
                        result.Add((id, freigeben));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Totals, per Wareneingang position, the quantity assigned through match rows, choosing
        /// the rows by pos.MatchTyp. Any other MatchTyp throws ArgumentOutOfRangeException.
        /// </summary>
        public List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos, bool ueberlieferung, bool erwarteterAlphaschein)
        {
            // Adds one entry per result row. With expected set, the assigned sum is replaced by 0,
            // and a non-empty Auftragsnummer is put before the Vorgangsnummer, e.g. 'A1' and 'V7'
            // give 'A1 (V7)'.
            void ReadMatchingInfo(OleDbDataReader reader, List<AlphaPosMatchInformation> alphaPosMatchInformations, bool expected)
            {
                while (reader.Read())
                {
                    string vorgangsnummer = reader.GetValue<string>("Vorgangsnummer");
                    System.DateTime datum = reader.GetValue<DateTime>("DatumErstellt");
                    decimal wepMenge = reader.GetValue<decimal>("Menge");
                    decimal menge = reader.GetValue<decimal>("MengeZugeordnet");
                    string charge = reader.GetValue<string>("Charge");
                    string auftragsnummer = reader.GetValue<string>("Auftragsnummer");

                    if (expected)
                    {
                        menge = 0;
                    }

                    if (!auftragsnummer.IsNullOrEmpty())
                    {
                        vorgangsnummer = auftragsnummer + " (" + vorgangsnummer + ")";
                    }
                    alphaPosMatchInformations.Add(new AlphaPosMatchInformation(vorgangsnummer, datum, wepMenge, menge, charge));
                }
            }
            var result = new List<AlphaPosMatchInformation>();
            // Joins each Wareneingang with its positions and their match rows and sums am.Menge
            // per group. Each case inserts its WHERE between the two parts, and the trailing
            // spaces keep the pieces from running together.
            string CmdStringBegin = "select w.Vorgangsnummer , w.DatumErstellt, wp.Menge, sum(am.Menge) as MengeZugeordnet, wp.Charge, w.Auftragsnummer from Wareneingang w join WareneingangPosition wp on wp.Kopf_Id = w.Id join AlphascheinMatch am on am.WareneingangPosition_Id = wp.Id  ";
            string CmdStringEnd = "group by Vorgangsnummer, DatumErstellt, wp.Menge, Charge, Auftragsnummer";
            switch (pos.MatchTyp)
            {
                case AlphascheinPositionMatchTyp.Expected:
                case AlphascheinPositionMatchTyp.ExpectedManually:
                    // Takes rows for the expected Wareneingang position that have no Alphaschein
                    // position and Art bit 4 clear. In T-SQL '&' binds before '=', so this tests
                    // (Art & 4) = 0.
                    using (var cmd = _cmdFactory.CreateOleDbCommand(CmdStringBegin + "where am.WareneingangPosition_Id = ? and am.AlphascheinPosition_Id is null and am.Art & 4 = 0 " + CmdStringEnd))
                    {
                        cmd.Parameters.AddWithValue("WareneingangPosition_Id", pos.ErwarteteAlphaPosWepId);
                        using (var reader = cmd.ExecuteReader())
                        {
                            // The sum is kept only when ueberlieferung is true and
                            // erwarteterAlphaschein is false; every other combination zeroes it.
                            ReadMatchingInfo(reader, result, ueberlieferung && !erwarteterAlphaschein ? false : true);
                        }
                    }
                    break;

                case AlphascheinPositionMatchTyp.Merge:
                case AlphascheinPositionMatchTyp.MergedManually:
                    // Takes rows of this Alphaschein position with Art bit 4 clear and keeps their
                    // assigned sums.
                    using (var cmd = _cmdFactory.CreateOleDbCommand(CmdStringBegin + "where am.AlphascheinPosition_Id = ? and am.Art & 4 = 0 " + CmdStringEnd))
                    {
                        cmd.Parameters.AddWithValue("AlphascheinPosition_Id", pos.Id);
                        using (var reader = cmd.ExecuteReader())
                        {
                            ReadMatchingInfo(reader, result, false);
                        }
                    }
                    break;

                case AlphascheinPositionMatchTyp.DisplayBelow:
                    // Takes rows of this position with Art bit 4 set and a Wareneingang position
                    // of the same Bezeichnung, always reporting the sums as 0. Parameters are
                    // added in placeholder order: id, then Bezeichnung.
                    using (var cmd = _cmdFactory.CreateOleDbCommand(CmdStringBegin + "where am.AlphascheinPosition_Id = ? and wp.Bezeichnung = ? and am.Art & 4 <> 0 " + CmdStringEnd))
                    {
                        cmd.Parameters.AddWithValue("AlphascheinPosition_Id", pos.Id);
                        cmd.Parameters.AddWithValue("Bezeichnung", pos.Bezeichnung);
                        using (var reader = cmd.ExecuteReader())
                        {
                            ReadMatchingInfo(reader, result, true);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }
        #endregion
    }
}
