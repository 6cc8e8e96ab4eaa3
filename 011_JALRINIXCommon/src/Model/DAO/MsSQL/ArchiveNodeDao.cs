/*
 * Maps rows of the [ArchiveNode] table to ArchiveNodePoco objects and writes them back, using OLE
 * DB commands made by the injected command factory. Reads build SQL from SelectColumns and
 * SelectTables, run it in ReadAllFromCmd and map each row in ReaderToPoco by the column positions
 * held in ColumnOrdinals, so the default ordinals 0 to 7 must follow the order of
 * _defaultSelectColumns. Writes use positional ? placeholders, so parameters must be added in the
 * same order as the columns in each statement. It also loads all nodes as an ArchiveTreeModel and
 * checks which entity tables still reference a node.
 */
using Obleza.DB;
using Obleza.DB.DAO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

#region Generated Dao Classes

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Data access object for archive nodes, built on DaoBaseRange with ColumnOrdinals as its
    /// column position map.
    /// </summary>
    public sealed class ArchiveNodeDao
        : DaoBaseRange<ArchiveNodePoco, ArchiveNodeDao.ColumnOrdinals>
        , IArchiveNodeDao
    {
        #region MsSQL Columns Consts

        private const string _table = "[ArchiveNode]";

        /// <summary>
        /// Alias used for the table in joined selects and in the Where clauses of the finders; it
        /// is set to "a" in the constructor.
        /// </summary>
        private readonly string _tableQualifier;

        /// <summary>
        /// Table plus alias, built once in the constructor, e.g. "[ArchiveNode] a".
        /// </summary>
        private readonly string _joinedSelectTables;

        /// <summary>
        /// Column list whose order fixes the ordinals in _defaultSelectColumnsOrdinals: [Id] is
        /// position 0 and [SystemGuid] is position 7. Any column added here needs a matching
        /// ordinal and a matching read in ReaderToPoco.
        /// </summary>
        private const string _defaultSelectColumns =
              "[Id], "
            + "[Parent_Id], "
            + "[Name], "
            + "[Typ], "
            + "[AktivStatus], "
            + "[RekoLieferantConfig_Id], "
            + "[SortIndex], "
            + "[SystemGuid]";

        /// <summary>
        /// _defaultSelectColumns with every column prefixed by the alias, e.g. "a.[Id],
        /// a.[Parent_Id], ..., a.[SystemGuid]".
        /// </summary>
        private readonly string _joinedSelectColumns;

        /// <summary>
        /// Highest column position of a joined select, set through the out parameter of
        /// GetJoinedOrdinals in the constructor; with the default ordinals this is 7.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        #endregion

        /// <summary>
        /// Group size for DoFindByKey; each key in a group is still looked up by its own query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Source of every command in this class; the constructor rejects null, so it is always
        /// set.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        #region Implementation of DaoBase<ArchiveNodePoco,ColumnOrdinals>

        /// <summary>
        /// The table name(s) used in the select statement.
        /// </summary>
        public override string Table
        { get { return _table; } }

        /// <summary>
        /// Returns the alias that the finders put in front of their column names in Where clauses.
        /// </summary>
        public override string TableQualifier
        { get { return _tableQualifier; } }

        /// <summary>
        /// Returns the aliased table text that is built in the constructor.
        /// </summary>
        public override string JoinedSelectTables
        { get { return _joinedSelectTables; } }

        /// <summary>
        /// The columns to select.
        /// </summary>
        public override string DefaultSelectColumns
        { get { return _defaultSelectColumns; } }

        /// <summary>
        /// Returns the aliased column list that is built in the constructor.
        /// </summary>
        public override string JoinedSelectColumns
        { get { return _joinedSelectColumns; } }

        #region Param Helpers

#pragma warning disable 0169

        /// <summary>
        /// Adds an integer parameter named "[Id]" unless another name is given.
        /// GetEntityTypesReferencingNode calls it once per placeholder, because OLE DB binds ?
        /// placeholders by the order in which parameters are added, not by their names.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);

        internal static OleDbParameter AddParent_Id(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[Parent_Id]", OleDbType.Integer);

        /// <summary>
        /// The size 120 limits the Name parameter to 120 characters, matching the size used by
        /// Insert and Update.
        /// </summary>
        internal static OleDbParameter AddName(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[Name]", OleDbType.VarWChar, 120);

        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);

        internal static OleDbParameter AddAktivStatus(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[AktivStatus]", OleDbType.Integer);

        internal static OleDbParameter AddRekoLieferantConfig_Id(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[RekoLieferantConfig_Id]", OleDbType.Integer);

        internal static OleDbParameter AddSortIndex(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[SortIndex]", OleDbType.Integer);

        /// <summary>
        /// Adds a Guid parameter for the [SystemGuid] column, named "[SystemGuid]" unless another
        /// name is given.
        /// </summary>
        internal static OleDbParameter AddSystemGuid(OleDbParameterCollection dbParams,
            string? paramName = null)
            => dbParams.Add(paramName ?? "[SystemGuid]", OleDbType.Guid);

#pragma warning restore 0169

        #endregion

        #endregion

        #region Ordinals

        /// <summary>
        /// Column positions for _defaultSelectColumns; each value is the zero-based index of that
        /// column in the select list.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
            new ColumnOrdinals
                {
                    Id = 0,
                    Parent_Id = 1,
                    Name = 2,
                    Typ = 3,
                    AktivStatus = 4,
                    RekoLieferantConfig_Id = 5,
                    SortIndex = 6,
                    SystemGuid = 7
                };

        public override ColumnOrdinals DefaultSelectOrdinals
        { get { return _defaultSelectColumnsOrdinals; } }

        /// <summary>
        /// Computed from the ordinals on each call, so with the defaults it is 7.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
        { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        public override int DefaultJoinedSelectMaxOrdinal
        { get { return _defaultJoinedSelectMaxOrdinal; } }

        #endregion

        #region Joined Select

        /// <summary>
        /// Optional callback for reading joined relation columns; ReadAllFromCmd calls it only when
        /// relations are requested and GetJoinedOrdinals returns a position. The constructor sets
        /// it to null.
        /// </summary>
        public Action<OleDbDataReader, ArchiveNodePoco, IntPtr>? JoinedSelectReading { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Derives the alias-based SQL fragments and the joined max ordinal. _tableQualifier must
        /// be assigned before the TableQualifier property is read, or the fragments would be built
        /// from null.
        /// </summary>
        public ArchiveNodeDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // Throws ArgumentNullException when no factory is given, so later calls can use
            // _cmdFactory without checks.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

            _tableQualifier = "a";
            // ReSharper disable once VirtualMemberCallInConstructor
            _joinedSelectTables = Table + " " + TableQualifier;
            // Puts the alias in front of each column by replacing every "[" with "a.[", e.g.
            // "[Name]" becomes "a.[Name]"; this works only because no column name contains a
            // bracket of its own.
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            // ReSharper disable once VirtualMemberCallInConstructor
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            JoinedSelectReading = null;
        }

        #endregion

        #region Helper: GetJoinedOrdinals

        /// <summary>
        /// Sets maxOrdinal to the highest position in the given ordinals (7 for the defaults) and
        /// returns a null relations position, whatever includeRelations is.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations,
            ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            IntPtr? relationsOrdinal = null;

            return relationsOrdinal;
        }

        #endregion

        #region Not Key Finder

        /// <summary>
        /// Reads every row of the table with one unfiltered select; includeRelations chooses the
        /// column and table lists.
        /// </summary>
        protected override ICollection<ArchiveNodePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)}" +
                                                            $" From {SelectTables(includeRelations)}"))
                return ReadAllFromCmd(cmd, includeRelations);
        }

        #endregion

        #region Key Finder

        /// <summary>
        /// Looks up one node by poco.Id and returns null when no row matches. SingleOrDefault
        /// throws if the Id matches more than one row.
        /// </summary>
        public override ArchiveNodePoco FindOneByKey(ArchiveNodePoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory
                .CreateOleDbCommand($"Select {SelectColumns(includeRelations)}" +
                                    $" From {SelectTables(includeRelations)}\r\n" +
                                    $" Where {TableQualifier}.[Id]=?"))
            {
                // Only poco.Id is read from the argument; all its other fields are ignored.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns one entry per key, in input order, and adds null for a key with no row. Each key
        /// runs its own query through FindOneByKey, so n keys cost n round trips whatever the group
        /// size.
        /// </summary>
        protected override ICollection<ArchiveNodePoco> DoFindByKey(
            IEnumerable<ArchiveNodePoco> primaryKeys, bool includeRelations)
        {
            var result = new List<ArchiveNodePoco>();
            foreach (var keys in primaryKeys.Batch(_findByKeyBatchSize))
                foreach (var poco in keys)
                    result.Add(FindOneByKey(poco, includeRelations));
            return result;
        }

        #endregion

        #region Extra Search Methods

        #region FKey (child)

        /// <summary>
        /// Returns the direct children of the given node, i.e. the rows whose [Parent_Id] equals
        /// its Id.
        /// </summary>
        public ICollection<ArchiveNodePoco> FindByFKeyParent(
            ArchiveNodePoco foreignKey,
            bool includeRelations)
        {
            // Wraps the argument in a poco so that the null-safe Parent?.Id check below handles
            // both a null node and a null Id.
            var primaryKey = new ArchiveNodePoco { Parent = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                $"Select {SelectColumns(includeRelations)}" +
                $" From {SelectTables(includeRelations)}\r\n" +
                $" Where {TableQualifier}.[Parent_Id]=?"))
            {
                // Sends DBNull when the node or its Id is null, and otherwise the Id boxed as an
                // object.
                cmd.Parameters.Add("[Parent_Id]", OleDbType.Integer).Value = primaryKey.Parent?.Id != null ? (object)primaryKey.Parent.Id : DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        /// <summary>
        /// Returns the nodes whose [RekoLieferantConfig_Id] equals the given config's Id; a null
        /// config or a null Id is sent as DBNull.
        /// </summary>
        public ICollection<ArchiveNodePoco> FindByFKeyRekoLieferantConfig(
            RekoLieferantConfigPoco foreignKey,
            bool includeRelations)
        {
            var primaryKey = new ArchiveNodePoco { RekoLieferantConfig = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                $"Select {SelectColumns(includeRelations)}" +
                $" From {SelectTables(includeRelations)}\r\n" +
                $" Where {TableQualifier}.[RekoLieferantConfig_Id]=?"))
            {
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = primaryKey.RekoLieferantConfig?.Id != null ? (object)primaryKey.RekoLieferantConfig.Id : DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #endregion

        #endregion

        #region Implementation of IQueryRangeDataAccess<ArchiveNodePoco>

        /// <summary>
        /// Runs the command and maps each row through ReaderToPoco, skipping rows that map to null.
        /// It then lets the relation callback and the optional custom-column reader fill extra
        /// fields. The custom reader gets the highest default column position so it can read the
        /// columns after it.
        /// </summary>
        protected override List<ArchiveNodePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd,
            bool includeRelations, ColumnOrdinals ordinals,
            Action<OleDbDataReader, ArchiveNodePoco, int>? readCustomColumns = null)
        {
            var result = new List<ArchiveNodePoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // Called again per command so that the max ordinal matches the ordinals passed in,
                // not the defaults.
                var relationsOrdinal = GetJoinedOrdinals(
                    includeRelations, ordinals, out var customColumnsMaxOrdinal);
                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco == null)
                        continue;

                    // The null-forgiving call assumes JoinedSelectReading is set whenever
                    // GetJoinedOrdinals returns a position.
                    if (includeRelations && relationsOrdinal != null)
                        JoinedSelectReading!(reader, poco, relationsOrdinal.Value);
                    if (readCustomColumns != null)
                        readCustomColumns(reader, poco, customColumnsMaxOrdinal);

                    result.Add(poco);
                }
            }
            // Every read ends in this hook, which currently returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Builds one poco from the current row, reading only the columns whose ordinal is set.
        /// Parent and RekoLieferantConfig start as key-only placeholders and are either given the
        /// stored Id or set to null when the column holds DBNull. If their ordinal is unset, they
        /// stay key-only objects with no Id read.
        /// </summary>
        protected override ArchiveNodePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var result = new ArchiveNodePoco {
                Parent = new ArchiveNodePoco {IsKeyOnly = true},
                RekoLieferantConfig = new RekoLieferantConfigPoco {IsKeyOnly = true}
            };

            // GetFieldValue<int> expects a non-null [Id].
            if (ordinals.Id != null)
                result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            if (ordinals.Parent_Id != null
                && result.Parent != null)
            {
                // GetValue plus the DBNull check lets a nullable foreign key column become either
                // an Id or a null Parent, with no exception.
                var tempResult = reader.GetValue(ordinals.Parent_Id.Value);
                if (tempResult != null && tempResult != DBNull.Value)
                {
                    result.Parent.Id = (int)tempResult;
                }
                else
                {
                    // A null Parent marks a node with no parent; LoadArchiveTree relies on this to
                    // find the root.
                    result.Parent = null;
                }
            }
            if (ordinals.Name != null)
                result.Name = reader.CheckForDBNull<string>((ordinals.Name).Value);
            if (ordinals.Typ != null)
                result.Typ = (ArchiveNodeTyp)reader.GetFieldValue<int>(ordinals.Typ.Value);
            if (ordinals.AktivStatus != null)
                result.AktivStatus = (ArchiveNodeAktivStatus)reader.GetFieldValue<int>(
                    (ordinals.AktivStatus).Value);
            if (ordinals.RekoLieferantConfig_Id != null
                && result.RekoLieferantConfig != null)
            {
                var tempResult = reader.GetValue(ordinals.RekoLieferantConfig_Id.Value);
                if (tempResult != null && tempResult != DBNull.Value)
                {
                    result.RekoLieferantConfig.Id = (int)tempResult;
                }
                else
                {
                    result.RekoLieferantConfig = null;
                }
            }
            if (ordinals.SortIndex != null)
                result.SortIndexRelative = reader.GetFieldValue<int>(ordinals.SortIndex.Value);
            if (ordinals.SystemGuid != null)
                result.SystemGuid = reader.CheckForDBNull<Guid?>((ordinals.SystemGuid).Value);
            return result;
        }

        #endregion

        #region Implementation of IWriteDataAccess<ArchiveNodePoco>

        #region Single Write

        /// <summary>
        /// Inserts one node and writes the database-generated Id back into poco.Id. The OUTPUT
        /// INSERTED.[Id] clause returns that Id as a one-row result, which is why the statement
        /// runs through ExecuteReader rather than ExecuteNonQuery.
        /// </summary>
        public void Insert(ArchiveNodePoco poco)
        {
#pragma warning disable IDE0037, IDE0017
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [ArchiveNode]([Parent_Id]," +
                " [Name], [Typ], [AktivStatus], [RekoLieferantConfig_Id], [SortIndex], " +
                "[SystemGuid]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?)"))
            {
                // The parameters below are added in the column order of the Insert statement,
                // because each value fills the next ? placeholder.
                cmd.Parameters.Add("[Parent_Id]", OleDbType.Integer).Value = poco.Parent?.Id != null ? (object)poco.Parent.Id : DBNull.Value;
                // A null Name is sent as DBNull; the parameter size of 120 matches the AddName
                // helper.
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = (object)poco.Name ?? DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = ((int)poco.Typ);
                cmd.Parameters.Add("[AktivStatus]", OleDbType.Integer).Value = ((int)poco.AktivStatus);
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = poco.RekoLieferantConfig?.Id != null ? (object)poco.RekoLieferantConfig.Id : DBNull.Value;
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer).Value = poco.SortIndexRelative;
                // The null check sends DBNull for a missing Guid instead of a boxed null.
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid).Value = poco.SystemGuid != null ? (object)poco.SystemGuid : DBNull.Value;
#pragma warning restore IDE0037, IDE0017
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    // Reads the single row from the OUTPUT clause; GetInt32(0) is its only column,
                    // the new Id.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        #endregion

        #region Multi Write

        /// <summary>
        /// Inserts each poco with one prepared command, writes each generated Id back into its poco
        /// and returns how many were inserted. An empty sequence inserts nothing and returns 0.
        /// </summary>
        public int Insert(IEnumerable<ArchiveNodePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory
                .CreateOleDbCommand("Insert into [ArchiveNode]([Parent_Id], [Name], [Typ], [AktivStatus], " +
                                    "[RekoLieferantConfig_Id], [SortIndex], [SystemGuid]) OUTPUT INSERTED.[Id]" +
                                    " Values (?, ?, ?, ?, ?, ?, ?)"))
            {
                // The parameters are created once, without values, in placeholder order; the loop
                // only swaps their values, so the prepared command is reused for every row.
                cmd.Parameters.Add("[Parent_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[AktivStatus]", OleDbType.Integer);
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer);
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    // Parameters are looked up by name here, but they still bind by the position
                    // in which they were added above.
                    cmd.Parameters["[Parent_Id]"].Value = poco.Parent?.Id != null ? (object)poco.Parent.Id : DBNull.Value;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = ((int)poco.Typ);
                    cmd.Parameters["[AktivStatus]"].Value = ((int)poco.AktivStatus);
                    cmd.Parameters["[RekoLieferantConfig_Id]"].Value = poco.RekoLieferantConfig?.Id != null ? (object)poco.RekoLieferantConfig.Id : DBNull.Value;
                    cmd.Parameters["[SortIndex]"].Value = poco.SortIndexRelative;
                    cmd.Parameters["[SystemGuid]"].Value = poco.SystemGuid != null ? (object)poco.SystemGuid : DBNull.Value;
                    // Each poco needs its own reader to get its generated Id, and the reader must
                    // be disposed before the command runs again.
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

        #endregion

        #endregion

        #region Implementation of IUpdateDao<ArchiveNodePoco, Int32>

        #region Single Update

        /// <summary>
        /// Overwrites every column except [Id] for the row matching poco.Id and returns true when
        /// at least one row changed; an unknown Id returns false.
        /// </summary>
        public bool Update(ArchiveNodePoco poco)
        {
#pragma warning disable IDE0037, IDE0017
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [ArchiveNode] Set [Parent_Id]=?, " +
                "[Name]=?, [Typ]=?, [AktivStatus]=?, [RekoLieferantConfig_Id]=?, [SortIndex]=?, [SystemGuid]=?\r\n" +
                "  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Parent_Id]", OleDbType.Integer).Value = poco.Parent?.Id != null ? (object)poco.Parent.Id : DBNull.Value;
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = (object)poco.Name ?? DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = ((int)poco.Typ);
                cmd.Parameters.Add("[AktivStatus]", OleDbType.Integer).Value = ((int)poco.AktivStatus);
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = poco.RekoLieferantConfig?.Id != null ? (object)poco.RekoLieferantConfig.Id : DBNull.Value;
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer).Value = poco.SortIndexRelative;
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid).Value = poco.SystemGuid != null ? (object)poco.SystemGuid : DBNull.Value;
                // [Id] is added last because its ? comes last, in the Where clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
#pragma warning restore IDE0037, IDE0017
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        #endregion

        #region Multi Update

        /// <summary>
        /// Updates each poco with one prepared command and returns how many rows changed. A poco
        /// whose Id matches no row is not counted, so the result can be lower than the number of
        /// pocos.
        /// </summary>
        public int Update(IEnumerable<ArchiveNodePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory
                .CreateOleDbCommand("Update [ArchiveNode] Set [Parent_Id]=?, [Name]=?, [Typ]=?, [AktivStatus]=?, " +
                                    "[RekoLieferantConfig_Id]=?, [SortIndex]=?, [SystemGuid]=?\r\n" +
                                    "  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Parent_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[AktivStatus]", OleDbType.Integer);
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer);
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid);
                // Added after the seven Set parameters to match the Where placeholder's position.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Parent_Id]"].Value = poco.Parent?.Id != null ? (object)poco.Parent.Id : DBNull.Value;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = ((int)poco.Typ);
                    cmd.Parameters["[AktivStatus]"].Value = ((int)poco.AktivStatus);
                    cmd.Parameters["[RekoLieferantConfig_Id]"].Value = poco.RekoLieferantConfig?.Id != null ? (object)poco.RekoLieferantConfig.Id : DBNull.Value;
                    cmd.Parameters["[SortIndex]"].Value = poco.SortIndexRelative;
                    cmd.Parameters["[SystemGuid]"].Value = poco.SystemGuid != null ? (object)poco.SystemGuid : DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Counts only updates that affected a row.
                    if (cmd.ExecuteNonQuery() > 0) result++;
                }
            }

            return result;
        }

        #endregion

        #endregion

        #region Implementation of IDeleteDao<ArchiveNodePoco, Int32>

        #region Single delete

        /// <summary>
        /// Deletes the row with poco.Id; the affected-row count is ignored, so an unknown Id passes
        /// silently.
        /// </summary>
        public void Delete(ArchiveNodePoco poco)
        {
            using (var cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [ArchiveNode]\r\n" +
                                    "  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Multi delete

        /// <summary>
        /// Deletes each poco's row with one prepared command and returns how many rows were
        /// actually removed.
        /// </summary>
        public int Delete(IEnumerable<ArchiveNodePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [ArchiveNode]\r\n" +
                                    "  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) result++;
                }
            }
            return result;
        }

        #endregion

        #region DeleteAll

        /// <summary>
        /// Removes every row of the table with no condition.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [ArchiveNode]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #endregion

        #region Hook: ReadAllFromCmdPostProcessRelations (UserExtension)

        /// <summary>
        /// Hook run at the end of ReadAllFromCmd; it returns the same list, so the read results
        /// pass through unchanged.
        /// </summary>
        private List<ArchiveNodePoco> ReadAllFromCmdPostProcessRelations(List<ArchiveNodePoco> result, bool includeRelations)
        {
            return result;
        }

        #endregion

        #region Extra Dao Methods

        /// <summary>
        /// Finds a node by its SystemGuid without relations and returns the first match, or null
        /// when none exists.
        /// </summary>
        public ArchiveNodePoco? FindBySystemGuid(Guid searchGuid)
        {
            using (var cmd = _cmdFactory
                .CreateOleDbCommand($"Select {SelectColumns(false)}" +
                                    $" From {SelectTables(false)}\r\n" +
                                    $" Where {TableQualifier}.[SystemGuid]=?"))
            {
                cmd.Parameters.Add("[SystemGuid]", OleDbType.Guid).Value = searchGuid;

                return ReadAllFromCmd(cmd, false).FirstOrDefault();
            }
        }

        /// <summary>
        /// Loads every node without relations, ordered by SortIndexGlobal, and hands them with the
        /// root to ArchiveTreeModel.
        /// </summary>
        public ArchiveTreeModel LoadArchiveTree()
        {
            var all = ReadAll(false).OrderBy(c => c.SortIndexGlobal).ToImmutableList();

            // The root is the node whose Parent is null, i.e. whose [Parent_Id] was NULL.
            // SingleOrDefault gives null when no such node exists and throws when there is more
            // than one.
            var root = all.SingleOrDefault(f => f.Parent == null);

            return new ArchiveTreeModel(root, all);
        }

        /// <summary>
        /// Returns the entity types whose tables still hold a row pointing at the node. For a
        /// RekoLieferant root node it checks the node together with its nine children; for any
        /// other node, only its own Id.
        /// </summary>
        public ICollection<Type> GetEntityTypesReferencingNode(ArchiveNodePoco node)
        {
            // Each entry pairs an entity type with an EXISTS query that yields a Bit. The " =
            // _XYZ_" marker is replaced later with either one placeholder or a list of ten.
            var queries = new[]
            {
                (type: typeof(ArchiveNodePoco), "SELECT CASE WHEN EXISTS " +
                                                "(SELECT * FROM ArchiveNode WHERE Parent_Id = _XYZ_) " +
                                                "THEN CAST(1 as Bit) " +
                                                "ELSE CAST(0 as Bit) " +
                                                "END"),
                (typeof(WareneingangPoco), "SELECT CASE WHEN EXISTS " +
                                           "(SELECT * FROM Wareneingang WHERE RekoLieferant_Id = _XYZ_) " +
                                           "THEN CAST(1 as Bit) " +
                                           "ELSE CAST(0 as Bit) " +
                                           "END"),
                (typeof(AlphascheinPoco), "SELECT CASE WHEN EXISTS " +
                                          "(SELECT * FROM Alphaschein WHERE RekoLieferant_Id = _XYZ_) " +
                                          "THEN CAST(1 as Bit) " +
                                          "ELSE CAST(0 as Bit) " +
                                          "END"),
                (typeof(TageslieferscheinPoco), "SELECT CASE WHEN EXISTS " +
                                                "(SELECT * FROM Tageslieferschein WHERE RekoLieferant_Id = _XYZ_) " +
                                                "THEN CAST(1 as Bit) " +
                                                "ELSE CAST(0 as Bit) " +
                                                "END"),
                (typeof(GutschriftPoco), "SELECT CASE WHEN EXISTS " +
                                         "(SELECT * FROM Gutschrift WHERE RekoLieferant_Id = _XYZ_) " +
                                         "THEN CAST(1 as Bit) " +
                                         "ELSE CAST(0 as Bit) " +
                                         "END"),
                (typeof(RechnungPoco), "SELECT CASE WHEN EXISTS " +
                                       "(SELECT * FROM Rechnung WHERE RekoLieferant_Id = _XYZ_) " +
                                       "THEN CAST(1 as Bit) " +
                                       "ELSE CAST(0 as Bit) " +
                                       "END"),

                (typeof(EvidenzPoco), "SELECT CASE WHEN EXISTS " +
                                      "(SELECT * FROM Evidenz WHERE RekoLieferant_Id = _XYZ_) " +
                                      "THEN CAST(1 as Bit) " +
                                      "ELSE CAST(0 as Bit) " +
                                      "END"),

                (typeof(RueckstandSessionPoco), "SELECT CASE WHEN EXISTS " +
                                                "(SELECT * FROM RueckstandSession WHERE RekoLieferant_Id = _XYZ_) " +
                                                "THEN CAST(1 as Bit) " +
                                                "ELSE CAST(0 as Bit) " +
                                                "END"),

                (typeof(BelegPoco), "SELECT CASE WHEN EXISTS " +
                                    "(SELECT * FROM Beleg WHERE ArchiveNode_Id = _XYZ_) " +
                                    "THEN CAST(1 as Bit) " +
                                    "ELSE CAST(0 as Bit) " +
                                    "END"),

                (typeof(RetourePoco), "SELECT CASE WHEN EXISTS " +
                                      "(SELECT * FROM Retoure WHERE RekoLieferant_Id = _XYZ_) " +
                                      "THEN CAST(1 as Bit) " +
                                      "ELSE CAST(0 as Bit) " +
                                      "END"),
            };
            // Checked after the query list is built, but before any database call.
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            // Only RekoLieferantNode nodes get the node-plus-children check; every other type is
            // checked by its own Id alone.
            var isRekoLieferantRootNode = node.Typ == ArchiveNodeTyp.RekoLieferantNode;
            // Requires that Children be loaded; a RekoLieferant root must also have at least one
            // child.
            if (node.Children == null || isRekoLieferantRootNode && node.Children.Count == 0)
                throw new ArgumentException("Der Knoten muss als vollständiges Objekt übergeben werden.",
                    nameof(node));
            // && binds before ||, so a RekoLieferant root must have exactly nine children. For
            // every node, any child that is not a RekoLieferant special leaf is rejected, while an
            // empty child list passes the All check.
            if (isRekoLieferantRootNode && node.Children.Count != 9
                || !node.Children.All(c => c.IsRekoLieferantSpecialLeaf))
                throw new ArgumentException("Der Knoten muss als vollständiges Objekt übergeben werden und " +
                                            "darf keine extra Kinder mehr haben.",
                    nameof(node));

            // Capacity equals the number of queries, the most types that can be added.
            var result = new List<Type>(queries.Length);
            // Ten placeholders cover the node and its nine children, e.g. IDs 5, 6, ..., 14 fill
            // "IN (?,?,?,?,?,?,?,?,?,?)". Other nodes get " = ?" and a single parameter.
            foreach (var query in queries)
                using (var cmd = _cmdFactory.CreateOleDbCommand(query.Item2.Replace(" = _XYZ_",
                    isRekoLieferantRootNode
                        ? " IN (?,?,?,?,?,?,?,?,?,?)" : " = ?")))
                {
                    // The node's own Id fills the first placeholder; the loop below adds the nine
                    // children in order, giving ten parameters for ten ?s.
                    AddId(cmd.Parameters).Value = node.Id;
                    if (isRekoLieferantRootNode)
                    {
                        // special handling: we mean the node and all its children!
                        foreach (var child in node.Children)
                            AddId(cmd.Parameters).Value = child.Id;
                    }
                    // The CAST to Bit arrives as a bool, so only a true result adds the type. A
                    // null or non-bool result adds nothing.
                    if (cmd.ExecuteScalar() is bool b && b)
                        result.Add(query.Item1);
                }

            return result;
        }

        #endregion

        #region ColumnOrdinals

        /// <summary>
        /// Zero-based column positions in a select's result set; a null field means that column is
        /// not read by ReaderToPoco.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Parent_Id;
            public int? Name;
            public int? Typ;
            public int? AktivStatus;
            public int? RekoLieferantConfig_Id;
            public int? SortIndex;
            public int? SystemGuid;

            /// <summary>
            /// The highest set position, ignoring nulls, e.g. 7 for the default ordinals. When
            /// every field is null, Max gives null and the result is -1.
            /// </summary>
            public int MaxOrdinal
                => new[] { Id, Parent_Id, Name, Typ, AktivStatus, RekoLieferantConfig_Id, SortIndex, SystemGuid }
                    .Max() ?? -1;

            /// <summary>
            /// The lowest set position, ignoring nulls, e.g. 0 for the default ordinals, and -1
            /// when every field is null.
            /// </summary>
            public int MinOrdinal
                => new[] { Id, Parent_Id, Name, Typ, AktivStatus, RekoLieferantConfig_Id, SortIndex, SystemGuid }
                    .Min() ?? -1;
        }

        #endregion
    }
}
#endregion
