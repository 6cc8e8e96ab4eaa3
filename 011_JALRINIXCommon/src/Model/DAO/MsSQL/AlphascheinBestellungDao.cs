using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Data Access Object for the table AlphascheinBestellung.
    /// </summary>
    public sealed class AlphascheinBestellungDao : DaoBaseRange<AlphascheinBestellungPoco, AlphascheinBestellungDao.ColumnOrdinals>, IAlphascheinBestellungDao
    {
        #region SQL
        /// <summary>
        /// Name of the main table in Database.
        /// </summary>
        private const string _table = "[AlphascheinBestellung]";
        /// <summary>
        /// Qualifier of the main result of the _joinedTables. See _joinedTables.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Contains all joined table usually used in queries to return main table poco including assigned referenced pocos.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Contains all columns in sorted order separated by comma. See <see cref="DefaultSelectOrdinals"/>.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Kopf_Id], [PosNr], [Bestellnummer], [Datum]";
        /// <summary>
        /// The joined selected columns including specified queryAlias
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Number of primary keys processed per batch when finding by key.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Factory creating the database commands.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Add the ID parameter to the database command.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return
            dbParams.Add(paramName ?? "[Id]", OleDbType.Integer)
                    ;
        }

        /// <summary>
        /// Add the Kopf_Id parameter to the database command.
        /// </summary>
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return
            dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer)
                    ;
        }

        /// <summary>
        /// Add the PosNr parameter to the database command.
        /// </summary>
        internal static OleDbParameter AddPosNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return
            dbParams.Add(paramName ?? "[PosNr]", OleDbType.Integer)
                    ;
        }

        /// <summary>
        /// Add the Bestellnummer parameter to the database command.
        /// </summary>
        internal static OleDbParameter AddBestellnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return
            dbParams.Add(paramName ?? "[Bestellnummer]", OleDbType.VarWChar, 50)
                    ;
        }

        /// <summary>
        /// Add the Datum parameter to the database command.
        /// </summary>
        internal static OleDbParameter AddDatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return
            dbParams.Add(paramName ?? "[Datum]", OleDbType.Date)
                    ;
        }
        #endregion // SQL

        #region default arguments
        /// <summary>
        /// Default arguments for DoReadAll() calls returning structure with ordinal information.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals
            = new ColumnOrdinals()
            {
                Id = 0,
                Kopf_Id = 1,
                PosNr = 2,
                Bestellnummer = 3,
                Datum = 4
            };

        /// <summary>
        /// Default default arguments for DoReadAll(bool) calls returning structure with ordinal information.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

        /// <summary>
        /// Default maximum ordinal of a populated reader not considering cross table joined information.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
        {
            get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }
        #endregion // default arguments

        #region joined
        /// <summary>
        /// Default maximum ordinal of a populated reader using the prepared default _joinedSelectColumns.
        /// This ordinal value is used to determine where the first custom column data can be found
        /// in returned reader.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Default maximum ordinal of a populated reader using the prepared default _joinedSelectColumns.
        /// This ordinal value is used to determine where the first custom column data can be found
        /// in returned reader.
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal
        {
            get { return _defaultJoinedSelectMaxOrdinal; }
        }

        /// <summary>
        /// Hook for callers to request reading data from the database. No further extra column action must be passed on a call.
        /// <para />If a non null action instance is passed and the interception info set (so joined select is active), this action will be called.
        /// The action receives the current (and up to this action) populated reader, the current poco instance and the pointer 
        /// position inside the unmanaged code for further (unsafe) access to the reader. See <see cref="GetJoinedOrdinals(bool, ColumnOrdinals, out int)" />.
        /// </summary>
        public Action<OleDbDataReader, AlphascheinBestellungPoco, IntPtr> JoinedSelectReading { get; }
        #endregion joined

        #region construction
        public AlphascheinBestellungDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory;
            _tableQualifier = String.Intern("ab");
            _joinedSelectTables = String.Intern(
                Table + " " + TableQualifier
                );
            // Prefixes every column with the qualifier: "[Id], [Kopf_Id]" becomes "ab.[Id],
            // ab.[Kopf_Id]", matching the alias "ab" given to the table in _joinedSelectTables.
            _joinedSelectColumns = String.Intern(
                _defaultSelectColumns.Replace("[", TableQualifier + ".[")
                );
            // determine maximum ordinal for joined interception action info (i.e. position of required addon columns)
            int maxOrdinal;
            // No tables are joined, so this only copies the plain MaxOrdinal; with the default
            // ordinals 0..4 the joined maximum is 4, and custom columns start after it.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out maxOrdinal);
            _defaultJoinedSelectMaxOrdinal = maxOrdinal;
            // Left null, so the joined reading hook in ReadAllFromCmd is never invoked;
            // GetJoinedOrdinals returns null, which also keeps that branch from running.
            JoinedSelectReading = null;
        }
        #endregion // construction

        #region interception
        /// <summary>
        /// Handling interception when reading from joined tables.
        /// </summary>
        /// <returns>The action id for joined reading; null as no tables are joined.</returns>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        #endregion // interception

        #region Read
        #region ReadAll
        /// <summary>
        /// Read all entries from table.
        /// </summary>
        protected override ICollection<AlphascheinBestellungPoco> DoReadAll(bool includeRelations)
        {
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(
                    "Select " + SelectColumns(includeRelations)
                    + " From " + SelectTables(includeRelations)
                    ))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // ReadAll

        #region FindOneByKey
        public override AlphascheinBestellungPoco FindOneByKey(AlphascheinBestellungPoco poco, bool includeRelations = true)
        {
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(
                    "Select " + SelectColumns(includeRelations)
                    + " From " + SelectTables(includeRelations)
                    + "\r\n Where " + TableQualifier + ".[Id]=?"
                    ))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when the key is absent and throws if more than one
                // row shares the Id.
                return ReadAllFromCmd(cmd, includeRelations)
                    .SingleOrDefault();
            }
        }
        #endregion // FindOneByKey

        #region DoFindByKey
        /// <summary>
        /// Find using primary key.
        /// </summary>
        protected override ICollection<AlphascheinBestellungPoco> DoFindByKey(IEnumerable<AlphascheinBestellungPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<AlphascheinBestellungPoco>();
            // Keys are grouped into batches of 500, but each key still costs one query via
            // FindOneByKey. A key with no matching row adds a null entry, so the result count
            // always equals the key count and may contain nulls.
            foreach (var primaryKeysBatch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (AlphascheinBestellungPoco poco in primaryKeysBatch)
                {
                    result.Add(FindOneByKey(poco, includeRelations));
                }
            }
            return result;
            
        }
        #endregion // DoFindByKey

        #region FindByFKey
        /// <summary>
        /// Find foreign key Kopf.
        /// </summary>
        public ICollection<AlphascheinBestellungPoco> FindByFKeyKopf(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var toFind = new AlphascheinBestellungPoco{ Kopf = foreignKey };
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(
                    "Select " + SelectColumns(includeRelations)
                    + " From " + SelectTables(includeRelations)
                    + "\r\n Where " + TableQualifier + ".[Kopf_Id]=?"
                    ))
            {
                // A header with no Id binds DBNull, and "= ?" against NULL matches no rows in SQL
                // Server, so a key-less header returns an empty list rather than the lines with a
                // NULL Kopf_Id.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (toFind.Kopf?.Id).HasValue ? (object)(toFind.Kopf?.Id) : DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        #endregion // FindByFKey

        #region ReadAllFromCmd
        /// <summary>
        /// Read all pocos from the populated reader.
        /// </summary>
        protected override List<AlphascheinBestellungPoco> ReadAllFromCmd(
            IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AlphascheinBestellungPoco, int> readCustomColumns = null)
        {
            List<AlphascheinBestellungPoco> result = new List<AlphascheinBestellungPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                int maxOrdinal;
                // The returned id gates the JoinedSelectReading call; maxOrdinal is passed to
                // readCustomColumns so custom columns are read from positions after the standard
                // ones.
                IntPtr? sBestellnummerId = GetJoinedOrdinals(includeRelations, ordinals, out maxOrdinal);
                while (reader.Read())
                {
                    AlphascheinBestellungPoco poco;
                    poco = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco returns null are dropped from the result instead
                    // of being added as null entries.
                    if (poco != null)
                    {
                        if (includeRelations && sBestellnummerId != null)
                        {
                            JoinedSelectReading(reader, poco, sBestellnummerId.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            readCustomColumns(reader, poco, maxOrdinal);
                        }
                        result.Add(poco);
                    }
                }
            }
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }
        #endregion // ReadAllFromCmd

        #region ReaderToPoco
        /// <summary>
        /// Insert current reader row into POCO.
        /// </summary>
        /// <returns>The populated poco</returns>
        protected override AlphascheinBestellungPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            AlphascheinBestellungPoco rc = new AlphascheinBestellungPoco();
            // Every row starts with a key-only header placeholder; only its Id is filled here. A
            // NULL Kopf_Id replaces the placeholder with null, so callers see a null Kopf rather
            // than a header with a missing key.
            rc.Kopf = new AlphascheinPoco() { IsKeyOnly = true };
            if (ordinals.Id != null)
            {
                // Id:
                rc.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            // The rc.Kopf check always passes because Kopf is assigned just above; the branch is
            // driven by whether Kopf_Id was selected. If Kopf_Id is not selected, Kopf stays a
            // key-only placeholder with no Id set.
            if (ordinals.Kopf_Id != null && rc.Kopf != null)
            {
                var obj = reader.GetValue(ordinals.Kopf_Id.Value);
                if (obj != null && obj != DBNull.Value)
                {
                    // A direct cast is used because the column is read as an int-typed parameter
                    // elsewhere; a non-int value from the provider would throw here.
                    rc.Kopf.Id = (int)obj;
                }
                else
                {
                    rc.Kopf = null;
                }
            }
            if (ordinals.PosNr != null)
            {
                // PosNr:
                rc.PosNr = reader.GetFieldValue<Int32>(ordinals.PosNr.Value);
            }
            if (ordinals.Bestellnummer != null)
            {
                // Bestellnummer:
                rc.Bestellnummer = reader.CheckForDBNull<String>(ordinals.Bestellnummer.Value);
            }
            if (ordinals.Datum != null)
            {
                // Datum:
                rc.Datum = reader.GetFieldValue<DateTime>(ordinals.Datum.Value);
            }
            return rc;
        }
        #endregion // ReaderToPoco
        #endregion // Read

        #region Write
        #region Insert
        public void Insert(AlphascheinBestellungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Insert into [AlphascheinBestellung]([Kopf_Id], [PosNr], [Bestellnummer], [Datum]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)")
                )
            {
                // A null Kopf or a Kopf without Id stores NULL as the header key; the conditional
                // is needed because the boxed nullable would otherwise be sent as null, which OLE
                // DB does not treat as DBNull.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (poco.Kopf?.Id).HasValue ? (object)(poco.Kopf?.Id) : DBNull.Value;
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 50).Value = (Object) poco.Bestellnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                // OUTPUT INSERTED.[Id] returns the new key as a one-row result, so the insert must
                // run through ExecuteReader rather than ExecuteNonQuery; the single Read then
                // GetInt32(0) writes the generated id back into the caller's poco.
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        public int Insert(IEnumerable<AlphascheinBestellungPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Insert into [AlphascheinBestellung]([Kopf_Id], [PosNr], [Bestellnummer], [Datum]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?)")
                )
            {
                OleDbParameter Kopf_Id = cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                OleDbParameter PosNr = cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                OleDbParameter Bestellnummer = cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 50);
                OleDbParameter Datum = cmd.Parameters.Add("[Datum]", OleDbType.Date);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                // Only the parameter values change per poco; the command text and parameter types
                // are fixed once above. Every poco is written with its own round trip, so a
                // failure partway leaves the earlier rows inserted and their ids already set.
                foreach (AlphascheinBestellungPoco poco in pocos)
                {
                    Kopf_Id.Value = (poco.Kopf?.Id).HasValue ? (object)(poco.Kopf?.Id) : DBNull.Value;
                    PosNr.Value = poco.PosNr;
                    Bestellnummer.Value = (Object) poco.Bestellnummer ?? DBNull.Value;
                    Datum.Value = poco.Datum;
                    // The prepared command is reused for every poco, so each row gets its own
                    // reader, and that reader is disposed before the next execute; an open reader
                    // on the same command would block the next call.
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counts every executed insert, not affected rows; an insert that throws stops
                    // the loop with the exception rather than being skipped.
                    result++;
                }
            }
            return result;
        }
        #endregion // Insert

        #region Update
        public bool Update(AlphascheinBestellungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Update [AlphascheinBestellung] Set [Kopf_Id]=?, [PosNr]=?, [Bestellnummer]=?, [Datum]=?\r\n"
                    + "  Where [Id]=?"
                ))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (poco.Kopf?.Id).HasValue ? (object)(poco.Kopf?.Id) : DBNull.Value;
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 50).Value = (Object) poco.Bestellnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Datum]", OleDbType.Date).Value = poco.Datum;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // True only when a row with this Id existed; a missing Id updates nothing and
                // returns false without throwing.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public int Update(IEnumerable<AlphascheinBestellungPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Update [AlphascheinBestellung] Set [Kopf_Id]=?, [PosNr]=?, [Bestellnummer]=?, [Datum]=?\r\n"
                    + "  Where [Id]=?"
                )
            )
            {
                OleDbParameter Kopf_Id = cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                OleDbParameter PosNr = cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                OleDbParameter Bestellnummer = cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 50);
                OleDbParameter Datum = cmd.Parameters.Add("[Datum]", OleDbType.Date);
                OleDbParameter id = cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (AlphascheinBestellungPoco poco in pocos)
                {
                    Kopf_Id.Value = (poco.Kopf?.Id).HasValue ? (object)(poco.Kopf?.Id) : DBNull.Value;
                    PosNr.Value = poco.PosNr;
                    Bestellnummer.Value = (Object) poco.Bestellnummer ?? DBNull.Value;
                    Datum.Value = poco.Datum;
                    id.Value = poco.Id;
                    // Counts only pocos whose Id matched a row, so the return can be lower than
                    // the number of pocos passed.
                    result += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }
            return result;
        }
        #endregion // Update

        #region Delete
        public void Delete(AlphascheinBestellungPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [AlphascheinBestellung]\r\n"
                    + "  Where [Id]=?"
                ))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The affected row count is discarded, so deleting a missing Id is silent.
                cmd.ExecuteNonQuery();
            }
        }

        public int Delete(IEnumerable<AlphascheinBestellungPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [AlphascheinBestellung]\r\n"
                    + "  Where [Id]=?"
                )
            )
            {
                OleDbParameter id = cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (AlphascheinBestellungPoco poco in pocos)
                {
                    id.Value = poco.Id;
                    // Counts rows actually removed; Ids that are already gone add nothing.
                    result += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }
            return result;
        }

        public void DeleteAll()
        {
            // Removes every line for every header in one statement, with no filter.
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand("Delete From [AlphascheinBestellung]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion // Delete
        #endregion // Write

        #region post processing
        private List<AlphascheinBestellungPoco> ReadAllFromCmdPostProcessRelations(List<AlphascheinBestellungPoco> result, bool includeRelations)
        {
            return result;
        }
        #endregion // post processing

        #region ColumnOrdinals
        /// <summary>
        /// Ordinal positions of the columns in a populated reader; null if a column is not selected.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Kopf_Id;
            public int? PosNr;
            public int? Bestellnummer;
            public int? Datum;

            /// <summary>
            /// Highest ordinal set, -1 if none is set.
            /// </summary>
            public int MaxOrdinal
            {
                // Max and Min over int? ignore nulls and return null when all are null, so ?? -1
                // marks "no column selected"; with ordinals 0..4 MaxOrdinal is 4 and MinOrdinal is
                // 0.
                get { return new int?[] { Id, Kopf_Id, PosNr, Bestellnummer, Datum }.Max() ?? -1; }
            }

            /// <summary>
            /// Lowest ordinal set, -1 if none is set.
            /// </summary>
            public int MinOrdinal
            {
                get { return new int?[] { Id, Kopf_Id, PosNr, Bestellnummer, Datum }.Min() ?? -1; }
            }
        }
        #endregion // ColumnOrdinals
    } // end of AlphascheinBestellungDao
} // end of namespace JALRINIX.Common.Model.DAO.MsSQL
