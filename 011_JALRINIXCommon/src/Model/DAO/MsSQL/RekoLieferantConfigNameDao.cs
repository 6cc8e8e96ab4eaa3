/*
 * Maps rows of the RekoLieferantConfigName table to RekoLieferantConfigNamePoco objects over
 * OleDb, using positional "?" parameters. Each method builds its SQL text, gets a command from the
 * injected factory and disposes it with a using block. Read paths pass the command to
 * ReadAllFromCmd, which turns each row into a poco through ReaderToPoco and then hands the list to
 * a post-processing step. The link to RekoLieferantConfig is held as a key-only
 * RekoLieferantConfigPoco that carries just its Id. Inserts read the generated Id back onto the
 * poco. The bulk write methods prepare one command and rebind its parameter values for each item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Data access object for one table with a single foreign key, RekoLieferantConfig_Id, and no
    /// joined relations.
    /// </summary>
    public sealed class RekoLieferantConfigNameDao : Obleza.DB.DAO.DaoBaseRange<Poco.RekoLieferantConfigNamePoco, RekoLieferantConfigNameDao.ColumnOrdinals>, IRekoLieferantConfigNameDao
    {
        #region Public Properties

        private const string _table = "[RekoLieferantConfigName]";
        public override string Table { get { return _table; } }
        /// <summary>
        /// Set to "a" in the constructor. It prefixes columns in JoinedSelectColumns and in the
        /// Where clauses of the read queries.
        /// </summary>
        private readonly string _tableQualifier;
        public override string TableQualifier { get { return _tableQualifier; } }
        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        /// <summary>
        /// The column order here must match the ordinals 0 to 3 in _defaultSelectColumnsOrdinals,
        /// because rows are read by position.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [RekoLieferantConfig_Id], [SortIndex], [Name]";
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Source of every command this class runs. It is checked for null in the constructor.
        /// </summary>
        protected readonly Obleza.DB.IOleDbCommandFactorySingleDS _cmdFactory;

        #region Column ordinals

        // Used in Read methods to find out what column is mapped to a property.
        // "null" if it is not in the select columns and therefore not mapped.
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            Id = 0,
            RekoLieferantConfig_Id = 1,
            SortIndex = 2,
            Name = 3,
        };
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// With the default ordinals this is 3, the ordinal of Name.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        /// <summary>
        /// Adds a typed parameter named after the column unless paramName is given. The same types
        /// and the Name length of 120 are used by the insert and update commands below.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
        internal static OleDbParameter AddRekoLieferantConfig_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[RekoLieferantConfig_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddSortIndex(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[SortIndex]", OleDbType.Integer); }
        internal static OleDbParameter AddName(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Name]", OleDbType.VarWChar, 120); }

        /// <summary>
        /// Zero-based reader positions of each mapped column. A null field means the column is not
        /// selected, so ReaderToPoco leaves that property unset.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? RekoLieferantConfig_Id;
            public int? SortIndex;
            public int? Name;

            /// <summary>
            /// Max over nullable ints ignores nulls and yields null only when every field is null,
            /// which maps to -1 here. For the defaults, MaxOrdinal is 3 and MinOrdinal is 0.
            /// </summary>
            public int MaxOrdinal { get { return new int?[] { Id, RekoLieferantConfig_Id, SortIndex, Name }.Max() ?? -1; } }
            public int MinOrdinal { get { return new int?[] { Id, RekoLieferantConfig_Id, SortIndex, Name }.Min() ?? -1; } }
        }

        #endregion

        #region Joined Columns

        /// <summary>
        /// Assigned through the out parameter of GetJoinedOrdinals in the constructor. With no
        /// joined tables it equals the default max ordinal, 3.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Reads extra joined columns into a poco. ReadAllFromCmd calls it only when
        /// GetJoinedOrdinals returns a value, and the constructor sets it to null.
        /// </summary>
        public Action<OleDbDataReader, Poco.RekoLieferantConfigNamePoco, IntPtr> JoinedSelectReading { get; }

        #endregion

        #endregion

        public RekoLieferantConfigNameDao(Obleza.DB.IOleDbCommandFactorySingleDS oleDbCmdFactory) : base()
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            _tableQualifier = "a";
            _joinedSelectTables = Table + " " + TableQualifier;
            // Qualifies each column with the alias. For example, "[Id], [Name]" becomes "a.[Id],
            // a.[Name]".
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            // Only the out value is needed here, so the returned ordinals are discarded.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            JoinedSelectReading = null;
        }

        #region Joined Reading

        /// <summary>
        /// Reports the highest ordinal of the given set through maxOrdinal and returns null,
        /// meaning there are no joined columns to read. Because of that, includeRelations does not
        /// change how rows are mapped.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;

            return null;
        }

        #endregion

        protected override ICollection<Poco.RekoLieferantConfigNamePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Matches on Id only, so poco must be non-null and need not carry other values.
        /// SingleOrDefault yields null when no row has that Id and throws if more than one row
        /// matches.
        /// </summary>
        public override Poco.RekoLieferantConfigNamePoco FindOneByKey(Poco.RekoLieferantConfigNamePoco poco, bool includeRelations = true)
        {
            // The Where clause uses the alias because the From part may name the table as
            // "[RekoLieferantConfigName] a".
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Runs one FindOneByKey query per key, in input order. The batching only groups the loop
        /// and does not merge queries. A key with no matching row adds a null entry, so the result
        /// has as many items as the input.
        /// </summary>
        protected override ICollection<Poco.RekoLieferantConfigNamePoco> DoFindByKey(IEnumerable<Poco.RekoLieferantConfigNamePoco> primaryKeys, bool includeRelations)
        {
            List<Poco.RekoLieferantConfigNamePoco> result = new List<Poco.RekoLieferantConfigNamePoco>();
            foreach (var pocosBatch in primaryKeys.Batch(_findByKeyBatchSize))
                foreach (var poco in pocosBatch)
                    result.Add(FindOneByKey(poco, includeRelations));

            return result;
        }

        #region Foreign Key Selects

        public ICollection<Poco.RekoLieferantConfigNamePoco> FindByFKeyRekoLieferantConfig(Poco.RekoLieferantConfigPoco foreignKey, bool includeRelations)
        {
            // Wraps the foreign key in a temporary poco so the parameter value is taken the same
            // way the write methods take it.
            Poco.RekoLieferantConfigNamePoco pocoForeignKey = new Poco.RekoLieferantConfigNamePoco() { RekoLieferantConfig = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[RekoLieferantConfig_Id]=?"))
            {
                // A null foreignKey or a null Id binds DBNull instead of throwing.
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = ((object)pocoForeignKey.RekoLieferantConfig?.Id) ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #endregion

        #region Read To Lists

        /// <summary>
        /// For each row, ReadAllFromCmd builds the poco, then runs the joined reader if one
        /// applies, then runs readCustomColumns. readCustomColumns receives maxOrdinal so it can
        /// read extra columns after the mapped ones, for example from ordinal 4 on with the default
        /// set.
        /// </summary>
        protected override List<Poco.RekoLieferantConfigNamePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, Poco.RekoLieferantConfigNamePoco, int> readCustomColumns = null)
        {
            var result = new List<Poco.RekoLieferantConfigNamePoco>();
            using (OleDbDataReader r = cmd.ExecuteReader())
            {
                // Computed once per command, not once per row.
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);
                while (r.Read())
                {
                    var poco = ReaderToPoco(r, includeRelations, ordinals);
                    if (poco != null)
                    {
                        // Both conditions are needed: relations must be requested and joined
                        // ordinals must exist.
                        if (includeRelations && joinedOrdinals.HasValue)
                            JoinedSelectReading(r, poco, joinedOrdinals.Value);
                        if (readCustomColumns != null)
                            readCustomColumns(r, poco, maxOrdinal);

                        result.Add(poco);
                    }
                }
            }

            // Runs after the reader is disposed, on the complete list.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// The key-only RekoLieferantConfigPoco is created before any column is read, so the
        /// foreign key Id has an object to land in. If that column is not selected, the placeholder
        /// keeps its default Id.
        /// </summary>
        protected override Poco.RekoLieferantConfigNamePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            Poco.RekoLieferantConfigNamePoco poco = new Poco.RekoLieferantConfigNamePoco();
            poco.RekoLieferantConfig = new Poco.RekoLieferantConfigPoco() { IsKeyOnly = true };

            // GetFieldValue<Int32> throws on a DBNull value, so Id and SortIndex are expected to
            // be non-null columns.
            if (ordinals.Id != null)
                poco.Id = reader.GetFieldValue<Int32>((int)ordinals.Id);
            if (ordinals.RekoLieferantConfig_Id != null && poco.RekoLieferantConfig != null)
            {
                var value = reader.GetValue((int)ordinals.RekoLieferantConfig_Id);
                // A NULL foreign key column leaves the poco with no RekoLieferantConfig at all
                // rather than a placeholder holding a default Id.
                if (value != null && value != (object)DBNull.Value)
                    poco.RekoLieferantConfig.Id = (Int32)value;
                else
                    poco.RekoLieferantConfig = null;
            }
            if (ordinals.SortIndex != null)
                poco.SortIndex = reader.GetFieldValue<Int32>((int)ordinals.SortIndex);
            if (ordinals.Name != null)
                poco.Name = Obleza.DB.DataReaderValueTools.CheckForDBNull<string>(reader, (int)ordinals.Name);

            return poco;
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Id is left out of the column list because the database assigns it. OUTPUT INSERTED.[Id]
        /// returns the new value as a one-row result, which is why this method uses ExecuteReader
        /// instead of ExecuteNonQuery.
        /// </summary>
        public void Insert(Poco.RekoLieferantConfigNamePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into " + Table + "([RekoLieferantConfig_Id], [SortIndex], [Name]) OUTPUT INSERTED.[Id] Values (?, ?, ?)"))
            {
                // OleDb binds "?" markers by position, so parameters must be added in the same
                // order as the columns in the SQL text.
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = ((object)poco.RekoLieferantConfig?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer).Value = (object)poco.SortIndex;
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = (object)poco.Name ?? DBNull.Value;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    // Writes the generated key back onto the caller's poco.
                    poco.Id = r.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Prepares the command once and rebinds the three values for each poco. Every poco is
        /// inserted by its own execution and gets its new Id. The return value counts the pocos
        /// inserted.
        /// </summary>
        public int Insert(IEnumerable<Poco.RekoLieferantConfigNamePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into " + Table + "([RekoLieferantConfig_Id], [SortIndex], [Name]) OUTPUT INSERTED.[Id] Values (?, ?, ?)"))
            {
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[RekoLieferantConfig_Id]"].Value = ((object)poco.RekoLieferantConfig?.Id) ?? DBNull.Value;
                    cmd.Parameters["[SortIndex]"].Value = (object)poco.SortIndex;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;

                    using (var r = cmd.ExecuteReader())
                    {
                        r.Read();
                        poco.Id = r.GetInt32(0);
                    }

                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false when no row has poco.Id. The Id parameter comes last to match the final
        /// "?" in the Where clause.
        /// </summary>
        public bool Update(Poco.RekoLieferantConfigNamePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update " + Table + " Set [RekoLieferantConfig_Id]=?, [SortIndex]=?, [Name]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer).Value = ((object)poco.RekoLieferantConfig?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer).Value = (object)poco.SortIndex;
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120).Value = (object)poco.Name ?? DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = (object)poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Counts only pocos whose Id matched at least one row. Pocos with no matching row are
        /// skipped without error.
        /// </summary>
        public int Update(IEnumerable<Poco.RekoLieferantConfigNamePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update " + Table + " Set [RekoLieferantConfig_Id]=?, [SortIndex]=?, [Name]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[RekoLieferantConfig_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[SortIndex]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 120);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[RekoLieferantConfig_Id]"].Value = ((object)poco.RekoLieferantConfig?.Id) ?? DBNull.Value;
                    cmd.Parameters["[SortIndex]"].Value = (object)poco.SortIndex;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = (object)poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) result++;
                }
            }
            return result;
        }

        /// <summary>
        /// The affected row count is discarded, so deleting an Id that does not exist passes
        /// silently.
        /// </summary>
        public void Delete(Poco.RekoLieferantConfigNamePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From " + Table + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = (object)poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns how many pocos matched and deleted at least one row.
        /// </summary>
        public int Delete(IEnumerable<Poco.RekoLieferantConfigNamePoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From " + Table + "\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = (object)poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Has no Where clause, so it removes every row in the table.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From " + Table))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Post-Process Range-Dao

        /// <summary>
        /// Hook for fixing up relations after a read. Here it returns the same list unchanged.
        /// </summary>
        private List<Poco.RekoLieferantConfigNamePoco> ReadAllFromCmdPostProcessRelations(List<Poco.RekoLieferantConfigNamePoco> result, bool includeRelations)
        {

            return result;
        }

        /// <summary>
        /// Deletes every row whose foreign key is in foreignKeys and returns the number of rows
        /// removed.
        /// </summary>
        public int DeleteByFKeyRekoLieferantConfig(ICollection<Poco.RekoLieferantConfigPoco> foreignKeys)
        {
            // An empty set returns early because "IN ()" is not valid SQL.
            if (foreignKeys.Count == 0)
                return 0;

            // Emits one marker per key. For example, three keys give "IN (?,?,?)".
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From " + Table + "\r\n Where [RekoLieferantConfig_Id] IN (" + string.Join(",", foreignKeys.Select(_ => "?")) + ")"))
            {
                foreach (var equ in foreignKeys)
                    RekoLieferantConfigDao.AddId(cmd.Parameters).Value = (object)equ.Id;

                return cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
