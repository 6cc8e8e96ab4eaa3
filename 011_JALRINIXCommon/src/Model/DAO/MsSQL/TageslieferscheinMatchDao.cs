using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Provides core data access methods required to process database commands and interact with
    ///  the underlying database for the [TageslieferscheinMatch] table.
    /// </summary>
    public sealed partial class TageslieferscheinMatchDao : DaoBaseRange<TageslieferscheinMatchPoco, TageslieferscheinMatchDao.ColumnOrdinals>, ITageslieferscheinMatchDao
    {
        /// <summary>
        /// Bracketed so the name is passed to SQL Server as a quoted identifier. The command texts
        /// below repeat this name literally instead of reading it from here.
        /// </summary>
        private const string _table = "[TageslieferscheinMatch]";
        private readonly string _tableQualifier, _joinedSelectTables;

        /// <summary>
        /// The order of these columns has to match the positions in _defaultSelectColumnsOrdinals
        /// (Id=0 … Wert=4). Reordering, adding or removing a column here without updating those
        /// ordinals makes ReaderToPoco read the wrong fields.
        /// </summary>
        private const string _defaultSelectColumns = "" +
            "[Id], [Tageslieferschein_Id], [TageslieferscheinPosition_Id], [Alphaschein_Id], [Wert]";

        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// DoFindByKey splits its input into groups of this size, but each key inside a group still
        /// runs its own query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        #region DAO public properties
        /// <summary cref="DaoBase{T}.Table" />
        public override string Table { get { return _table; } }

        /// <summary cref="DaoBase{T}.TableQualifier" />
        public override string TableQualifier { get { return _tableQualifier; } }

        /// <summary cref="DaoBase{T}.JoinedSelectTables" />
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }

        /// <summary cref="DaoBase{T}.DefaultSelectColumns" />
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

        /// <summary cref="DaoBase{T}.JoinedSelectColumns" />
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary cref="DaoBase{T}.DefaultSelectOrdinals" />
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

        /// <summary cref="DaoBase{T}.DefaultSelectMaxOrdinal" />
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        /// <summary cref="DaoBase{T}.DefaultJoinedSelectMaxOrdinal" />
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

        /// <summary cref="DaoBase{T}.JoinedSelectReading" />
        public Action<OleDbDataReader, TageslieferscheinMatchPoco, IntPtr> JoinedSelectReading { get; }

        #endregion // DAO public properties


        #region Database Parameter Helpers
        /// <summary>
        /// OLE DB binds parameters by the position of each '?' placeholder, not by name. The name
        /// is only used to find the parameter again in the collection, so helpers must be called in
        /// the same order as the placeholders.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
        internal static OleDbParameter AddTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Tageslieferschein_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddTageslieferscheinPosition_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[TageslieferscheinPosition_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddAlphaschein_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Alphaschein_Id]", OleDbType.Integer); }
        /// <summary>
        /// Matches a decimal(15,2) column: up to 13 digits before the point and 2 after, for
        /// example 1234567890123.45.
        /// </summary>
        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
        #endregion // Database Parameter Helpers

        #region DAO ordinals struct
        /// <summary>
        /// Holds the reader position of each column, or null when a column is not part of the
        /// select. Example: Id=0 means Id is read from the first field of the reader.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id, Tageslieferschein_Id, TageslieferscheinPosition_Id, Alphaschein_Id, Wert;

            /// <summary>
            /// Max ignores null entries. If every ordinal is null the result is -1, and with the
            /// default ordinals 0..4 it is 4.
            /// </summary>
            public int MaxOrdinal { get { return new int?[] { Id, Tageslieferschein_Id, TageslieferscheinPosition_Id, Alphaschein_Id, Wert }.Max() ?? -1; } }
            public int MinOrdinal { get { return new int?[] { Id, Tageslieferschein_Id, TageslieferscheinPosition_Id, Alphaschein_Id, Wert }.Min() ?? -1; } }
        }

#endregion // DAO ordinals struct

        /// <summary>
        /// These positions follow the column order of _defaultSelectColumns and of
        /// _joinedSelectColumns, which both list the same columns in the same order.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals() { Id = 0, Tageslieferschein_Id = 1, TageslieferscheinPosition_Id = 2, Alphaschein_Id = 3, Wert = 4 };


        public TageslieferscheinMatchDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // Fails at construction time so that no command is ever built against a missing
            // factory.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _tableQualifier = "a";
            _joinedSelectTables = $"{Table} {TableQualifier}";
            // Prefixes every bracketed column with the alias, so "[Id], [Wert]" becomes "a.[Id],
            // a.[Wert]". This only works as long as '[' appears nowhere but at the start of a
            // column name.
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", $"{TableQualifier}.[");
            // Left null. GetJoinedOrdinals always returns null, so ReadAllFromCmd never calls this
            // delegate.
            JoinedSelectReading = null;
        }


        /// <summary>
        /// Always returns null because this table has no joined relations to read. maxOrdinal is
        /// still set to the highest own ordinal, which callers use as the start offset for extra
        /// columns.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }


        #region IDataAccess<T> Implementation

        /// <summary>
        /// Returns a collection of all [TageslieferscheinMatch] records.
        /// </summary>
        /// <returns>A collection of TageslieferscheinMatchPoco instances, equal to the collection of [TageslieferscheinMatch] records stored within the
        /// connected database. If the database contains no [TageslieferscheinMatch] records, the collection will be empty.</returns>
        protected override ICollection<TageslieferscheinMatchPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        /// <summary>
        /// Returns a single [TageslieferscheinMatch] record using the supplied object as a template.
        /// </summary>
        /// <param name="poco">A TageslieferscheinMatchPoco instance used as a search template used to locate the
        /// associated record within the [TageslieferscheinMatch] table.</param>
        /// <param name="includeRelations">Whether or not to include relations in the returned Poco.</param>
        /// <returns>A TageslieferscheinMatchPoco instance corresponding to the associated database record. If
        /// no matching record was found, returns null.</returns>
        public override TageslieferscheinMatchPoco FindOneByKey(TageslieferscheinMatchPoco poco, bool includeRelations = true)
        {
            // The single '?' is bound positionally to poco.Id. SingleOrDefault gives null when no
            // row matches and throws if more than one row comes back.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }


        /// <summary cref="DaoBase{T}.DoFindByKey(IEnumerable{T}, bool)"/>
        protected override ICollection<TageslieferscheinMatchPoco> DoFindByKey(IEnumerable<TageslieferscheinMatchPoco> primaryKeys, bool includeRelations)
        {
            var results = new List<TageslieferscheinMatchPoco>();
            // One query runs per key. A key with no record adds a null entry, so the result has
            // exactly as many entries as the input, in input order.
            foreach (var pocos in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var poco in pocos)
                    results.Add(FindOneByKey(poco, includeRelations));
            }
            return results;
        }

        #endregion // IDataAccess<T> Implementation

        #region Find by foreign key methods

        /// <summary>
        ///  Returns a collection of all [TageslieferscheinMatch] records with an "Tageslieferschein_Id" value equal to the supplied key.
        /// </summary>
        /// <param name="foreignKey">The TageslieferscheinPoco instance containing the "Tageslieferschein_Id" value used to search
        /// associated [TageslieferscheinMatch] records.<param>
        /// <param name="includeRelations">Whether or not to include relations in the returned Poco</param>
        /// <returns>A collection of TageslieferscheinMatchPoco instances, equal to the subset of [TageslieferscheinMatch] records whose
        /// "Tageslieferschein_Id" value matches that of the supplied foreign key. If no matching records were found, the collection will
        /// be empty.</returns>
        public ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            // A throwaway poco is built only to read the key through the same navigation path that
            // Insert and Update use.
            TageslieferscheinMatchPoco poco = new TageslieferscheinMatchPoco() { Tageslieferschein = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[Tageslieferschein_Id]=?"))
            {
                // A null foreignKey is sent as NULL. Under SQL Server's default ANSI_NULLS
                // setting, "= NULL" matches no rows, so the result is empty and does not list the
                // unlinked records.
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = ((object)poco.Tageslieferschein?.Id) ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        /// <summary>
        ///  Returns a collection of all [TageslieferscheinMatch] records with an "TageslieferscheinPosition_Id" value equal to the supplied key.
        /// </summary>
        /// <param name="foreignKey">The AlphascheinPoco instance containing the "TageslieferscheinPosition_Id" value used to search
        /// associated [TageslieferscheinMatch] records.<param>
        /// <param name="includeRelations">Whether or not to include relations in the returned Poco</param>
        /// <returns>A collection of TageslieferscheinMatchPoco instances, equal to the subset of [TageslieferscheinMatch] records whose
        /// "TageslieferscheinPosition_Id" value matches that of the supplied foreign key. If no matching records were found, the collection will
        /// be empty.</returns>
        public ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferscheinPosition(AlphascheinPoco foreignKey, bool includeRelations)
        {
            TageslieferscheinMatchPoco poco = new TageslieferscheinMatchPoco() { TageslieferscheinPosition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[TageslieferscheinPosition_Id]=?"))
            {
                // As with the Tageslieferschein lookup, a null foreignKey is sent as NULL and,
                // under default ANSI_NULLS, matches no rows.
                cmd.Parameters.Add("[TageslieferscheinPosition_Id]", OleDbType.Integer).Value = ((object)poco.TageslieferscheinPosition?.Id) ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        /// <summary>
        ///  Returns a collection of all [TageslieferscheinMatch] records with an "Alphaschein_Id" value equal to the supplied key.
        /// </summary>
        /// <param name="foreignKey">The AlphascheinPoco instance containing the "Alphaschein_Id" value used to search
        /// associated [TageslieferscheinMatch] records.<param>
        /// <param name="includeRelations">Whether or not to include relations in the returned Poco</param>
        /// <returns>A collection of TageslieferscheinMatchPoco instances, equal to the subset of [TageslieferscheinMatch] records whose
        /// "Alphaschein_Id" value matches that of the supplied foreign key. If no matching records were found, the collection will
        /// be empty.</returns>
        public ICollection<TageslieferscheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            TageslieferscheinMatchPoco poco = new TageslieferscheinMatchPoco() { Alphaschein = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[Alphaschein_Id]=?"))
            {
                // As with the Tageslieferschein lookup, a null foreignKey is sent as NULL and,
                // under default ANSI_NULLS, matches no rows.
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = ((object)poco.Alphaschein?.Id) ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        #endregion // Find by foreign key methods

        protected override List<TageslieferscheinMatchPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, TageslieferscheinMatchPoco, int> readCustomColumns = null)
        {
            var list = new List<TageslieferscheinMatchPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // joinedOrdinalStart receives ordinals.MaxOrdinal, for example 4 with the
                // defaults. readCustomColumns gets this value to locate any columns that come
                // after the table's own columns.
                var ptrJoinOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var joinedOrdinalStart);
                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco returns null are skipped and never reach the
                    // list.
                    if (poco != null)
                    {
                        if (includeRelations && ptrJoinOrdinals != null)
                            JoinedSelectReading(reader, poco, ptrJoinOrdinals.Value);

                        readCustomColumns?.Invoke(reader, poco, joinedOrdinalStart);
                        list.Add(poco);
                    }
                }
            }

            // The list is handed over after the reader is disposed, so any post-processing cannot
            // touch the reader.
            return ReadAllFromCmdPostProcessRelations(list, includeRelations);
        }

        /// <summary cref="DaoBase{T}.ReaderToPoco"/>
        protected override TageslieferscheinMatchPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Each related object starts as a key-only placeholder so its Id can be filled in. It
            // is replaced with null when the column holds DBNull, so a null relation means "not
            // linked".
            var poco = new TageslieferscheinMatchPoco();
            poco.Tageslieferschein = new TageslieferscheinPoco() { IsKeyOnly = true };
            poco.TageslieferscheinPosition = new AlphascheinPoco() { IsKeyOnly = true };
            poco.Alphaschein = new AlphascheinPoco() { IsKeyOnly = true };
            // GetFieldValue<int> throws on DBNull, so Id must be non-null whenever it is selected.
            // The same applies to Wert further down.
            if (ordinals.Id.HasValue) poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            // The "!= null" check is always true right after the placeholders above; it only
            // guards against those assignments being removed.
            if (ordinals.Tageslieferschein_Id.HasValue && poco.Tageslieferschein != null)
            {
                var val = reader.GetValue(ordinals.Tageslieferschein_Id.Value);
                // reader.GetValue returns DBNull for SQL NULL. The plain null check covers
                // providers that hand back null instead.
                if (val == null || val == DBNull.Value) poco.Tageslieferschein = null;
                else poco.Tageslieferschein.Id = (int)val;
            }
            if (ordinals.TageslieferscheinPosition_Id.HasValue && poco.TageslieferscheinPosition != null)
            {
                var val = reader.GetValue(ordinals.TageslieferscheinPosition_Id.Value);
                if (val == null || val == DBNull.Value) poco.TageslieferscheinPosition = null;
                else poco.TageslieferscheinPosition.Id = (int)val;
            }
            if (ordinals.Alphaschein_Id.HasValue && poco.Alphaschein != null)
            {
                var val = reader.GetValue(ordinals.Alphaschein_Id.Value);
                if (val == null || val == DBNull.Value) poco.Alphaschein = null;
                else poco.Alphaschein.Id = (int)val;
            }
            if (ordinals.Wert.HasValue) poco.Wert = reader.GetFieldValue<decimal>(ordinals.Wert.Value);
            return poco;
        }


        #region Insert methods
        public void Insert(TageslieferscheinMatchPoco poco)
        {
            // OUTPUT INSERTED.[Id] returns the new identity value as a one-row result set, which
            // is why this uses ExecuteReader instead of ExecuteNonQuery. The four parameters must
            // be added in the same order as the '?' placeholders.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [TageslieferscheinMatch]([Tageslieferschein_Id], [TageslieferscheinPosition_Id], [Alphaschein_Id], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = ((object)poco.Tageslieferschein?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[TageslieferscheinPosition_Id]", OleDbType.Integer).Value = ((object)poco.TageslieferscheinPosition?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = ((object)poco.Alphaschein?.Id) ?? DBNull.Value;
                // Precision and Scale are set explicitly so the decimal is bound as decimal(15,2)
                // rather than a provider-chosen size.
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                using (var reader = cmd.ExecuteReader())
                {
                    // The statement always yields one row on success. A failed insert throws from
                    // ExecuteReader before this point.
                    reader.Read();
                    // The generated key is written back into the caller's poco, so the same
                    // instance can be passed to Update or Delete afterwards.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }


        /// <summary>
        /// Prepares one command and reuses it for every poco. Each insert is a separate round trip,
        /// and rows inserted before an exception remain in the table. Returns the number of pocos
        /// processed, which is 0 for an empty sequence.
        /// </summary>
        public int Insert(IEnumerable<TageslieferscheinMatchPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [TageslieferscheinMatch]([Tageslieferschein_Id], [TageslieferscheinPosition_Id], [Alphaschein_Id], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)"))
            {
                // Parameters are created once without values and only their Value changes per row.
                // Their order must stay aligned with the placeholders.
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TageslieferscheinPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = ((object)poco.Tageslieferschein?.Id) ?? DBNull.Value;
                    cmd.Parameters["[TageslieferscheinPosition_Id]"].Value = ((object)poco.TageslieferscheinPosition?.Id) ?? DBNull.Value;
                    cmd.Parameters["[Alphaschein_Id]"].Value = ((object)poco.Alphaschein?.Id) ?? DBNull.Value;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    // The reader must be disposed before the next ExecuteReader on the same
                    // command, which the using block ensures for every iteration.
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    result += 1;
                }
            }

            return result;
        }
        #endregion  // Insert methods

        #region Update methods
        /// <summary>
        /// Overwrites every column, including the links, from the poco. Returns false when no row
        /// has poco.Id.
        /// </summary>
        public bool Update(TageslieferscheinMatchPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [TageslieferscheinMatch] Set [Tageslieferschein_Id]=?, [TageslieferscheinPosition_Id]=?, [Alphaschein_Id]=?, [Wert]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = ((object)poco.Tageslieferschein?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[TageslieferscheinPosition_Id]", OleDbType.Integer).Value = ((object)poco.TageslieferscheinPosition?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = ((object)poco.Alphaschein?.Id) ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                // [Id] is added last because its '?' is the last placeholder, in the Where clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }


        /// <summary>
        /// Persists an entire collection of TageslieferscheinMatchPoco instances to the database by executing an update for each contained instance. The
        /// supplied collection is assumed to contain one or more TageslieferscheinMatchPoco instances with pre-existing records, otherwise
        /// no data modifications will occur.
        /// </summary>
        /// <param name="pocos">A collection TageslieferscheinMatchPoco instances whose [TageslieferscheinMatch] records should be updated within the database.</param>
        /// <returns>The number of updated records.</returns>
        public int Update(IEnumerable<TageslieferscheinMatchPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [TageslieferscheinMatch] Set [Tageslieferschein_Id]=?, [TageslieferscheinPosition_Id]=?, [Alphaschein_Id]=?, [Wert]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TageslieferscheinPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                // Added last to match the position of the Where placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = ((object)poco.Tageslieferschein?.Id) ?? DBNull.Value;
                    cmd.Parameters["[TageslieferscheinPosition_Id]"].Value = ((object)poco.TageslieferscheinPosition?.Id) ?? DBNull.Value;
                    cmd.Parameters["[Alphaschein_Id]"].Value = ((object)poco.Alphaschein?.Id) ?? DBNull.Value;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Only counts rows the database actually changed. An Id with no matching
                    // record adds nothing.
                    if (cmd.ExecuteNonQuery() > 0) result += 1;
                }
            }

            return result;
        }
        #endregion // Update methods

        #region Delete methods
        public void Delete(TageslieferscheinMatchPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [TageslieferscheinMatch]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The affected-row count is ignored, so deleting an Id that does not exist passes
                // silently.
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns how many of the given Ids actually removed a row. Rows deleted before an
        /// exception stay deleted.
        /// </summary>
        public int Delete(IEnumerable<TageslieferscheinMatchPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [TageslieferscheinMatch]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) result += 1;
                }
            }

            return result;
        }


        /// <summary>
        /// Deletes all records from the [TageslieferscheinMatch] table.
        /// </summary>
        public void DeleteAll()
        {
            // This has no Where clause and removes every record in the table.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [TageslieferscheinMatch]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion // Delete methods

    }
}
