/*
 * Maps rows of the [AktionenAuftragRabatt] table to AktionenAuftragRabattPoco objects and back,
 * using OLE DB commands from the injected command factory. Each read builds one Select and passes
 * it to ReadAllFromCmd, which turns every row into a poco through ReaderToPoco. ReaderToPoco uses
 * column ordinals that follow the default select column order, and it turns the four foreign keys
 * into key-only stub objects or null. Every write binds positional ? parameters in the exact
 * column order of its SQL text. The batched forms prepare one command and rebind its values for
 * each poco, and inserts write the generated Id back into the poco.
 */
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
#pragma warning disable CS0675

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Reads and writes AktionenAuftragRabatt rows, using ColumnOrdinals to locate the columns in a
    /// reader.
    /// </summary>
    public sealed class AktionenAuftragRabattDao : DaoBaseRange<AktionenAuftragRabattPoco, AktionenAuftragRabattDao.ColumnOrdinals>, IAktionenAuftragRabattDao
    {
        /// <summary>
        /// The table name is stored already bracketed, so it is spliced directly into SQL text.
        /// </summary>
        const string _table = "[AktionenAuftragRabatt]";
        /// <summary>
        /// Alias of the table in joined selects; the constructor sets it to "a".
        /// </summary>
        readonly string _tableQualifier;

        /// <summary>
        /// The order here must match _defaultSelectColumnsOrdinals: Id is column 0 and
        /// RabattBereitsAusbezahlt is column 6. Reordering one without the other makes ReaderToPoco
        /// read the wrong fields or fail its casts.
        /// </summary>
        const string _defaultSelectColumns = "[Id], [ZuAktionenSession_Id], [ZuAktionenAuftrag_Id], [ZuKontrakt_Id], [ZuKontraktPosition_Id], [RabattBisher], [RabattBereitsAusbezahlt]";

        /// <summary>
        /// Built in the constructor from Table and TableQualifier, giving "[AktionenAuftragRabatt]
        /// a".
        /// </summary>
        readonly string _joinedSelectTables;
        /// <summary>
        /// The default column list with every column prefixed by the alias, built in the
        /// constructor.
        /// </summary>
        readonly string _joinedSelectColumns;
        /// <summary>
        /// The constructor never assigns this field, so it keeps the int default of 0.
        /// </summary>
        readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// DoFindByKey splits its keys into groups of this size.
        /// </summary>
        const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Creates every command this class runs; the constructor rejects a null factory.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Each Add* helper names the parameter after its bracketed column unless a name is passed,
        /// and returns the new parameter so the caller can set its Value. OLE DB binds ?
        /// placeholders by position, so the name only identifies the parameter inside the
        /// collection.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuAktionenAuftrag_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenAuftrag_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuKontrakt_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuKontrakt_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuKontraktPosition_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuKontraktPosition_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddRabattBisher(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Declares the parameter as decimal with 15 digits in total and 2 after the point, as
            // the insert and update commands also do for the money columns.
            return dbParams.Add(new OleDbParameter(paramName ?? "[RabattBisher]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
        }
        internal static OleDbParameter AddRabattBereitsAusbezahlt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[RabattBereitsAusbezahlt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
        }

        /// <summary>
        /// Ordinals of the default select, in which each column sits at its position in
        /// _defaultSelectColumns.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// With the default ordinals this evaluates to 6.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

        /// <summary>
        /// The constructor sets this to null. ReadAllFromCmd calls it only when GetJoinedOrdinals
        /// returns a value, and in this class GetJoinedOrdinals returns null, so the call does not
        /// happen.
        /// </summary>
        public Action<OleDbDataReader, AktionenAuftragRabattPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Each field holds a reader column index, or null when the select does not contain that
        /// column. ReaderToPoco skips any property whose ordinal is null.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? ZuAktionenSession_Id;
            public int? ZuAktionenAuftrag_Id;
            public int? ZuKontrakt_Id;
            public int? ZuKontraktPosition_Id;
            public int? RabattBisher;
            public int? RabattBereitsAusbezahlt;

            /// <summary>
            /// Max over nullable ints ignores nulls. The default ordinals give 6, and an instance
            /// with every field null gives -1.
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    var i = new int?[] { Id, ZuAktionenSession_Id, ZuAktionenAuftrag_Id, ZuKontrakt_Id, ZuKontraktPosition_Id, RabattBisher, RabattBereitsAusbezahlt }.Max();
                    return i ?? -1;
                }
            }

            /// <summary>
            /// Min also ignores nulls. The default ordinals give 0, and an instance with every
            /// field null gives -1.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    var i = new int?[] { Id, ZuAktionenSession_Id, ZuAktionenAuftrag_Id, ZuKontrakt_Id, ZuKontraktPosition_Id, RabattBisher, RabattBereitsAusbezahlt }.Min();
                    return i ?? -1;
                }
            }
        }

        /// <summary>
        /// Indices 0 to 6 line up one-to-one with the columns listed in _defaultSelectColumns.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            ZuAktionenSession_Id = 1,
            ZuAktionenAuftrag_Id = 2,
            ZuKontrakt_Id = 3,
            ZuKontraktPosition_Id = 4,
            RabattBisher = 5,
            RabattBereitsAusbezahlt = 6,
        };

        /// <summary>
        /// Throws ArgumentNullException if the factory is null. The remaining fields are derived
        /// from the constant table name and the alias.
        /// </summary>
        public AktionenAuftragRabattDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            _tableQualifier = "a";
            _joinedSelectTables = $"{Table} {TableQualifier}";
            // Prefixes every bracket with the alias, so "[Id], [ZuKontrakt_Id]" becomes "a.[Id],
            // a.[ZuKontrakt_Id]".
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", $"{TableQualifier}.[");
            // No joined reading is set up, which fits with GetJoinedOrdinals returning null.
            JoinedSelectReading = null;
        }

        /// <summary>
        /// Reports the highest standard ordinal through maxOrdinal, so readCustomColumns knows
        /// where the standard columns end. It always returns null, which makes ReadAllFromCmd skip
        /// JoinedSelectReading.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Reads every row of the table. Disposing the command is fine here because ReadAllFromCmd
        /// has already built the whole list before returning.
        /// </summary>
        protected override ICollection<AktionenAuftragRabattPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Only poco.Id is used as the key. The result is null when no row matches, and
        /// SingleOrDefault throws InvalidOperationException if more than one row matches.
        /// </summary>
        public override AktionenAuftragRabattPoco FindOneByKey(AktionenAuftragRabattPoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?"))
            {
                // The Id goes into the single ? of the Where clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Looks up each key with its own query, so 1200 keys produce groups of 500, 500 and 200
        /// but still 1200 queries. A key with no matching row adds a null entry, so the result
        /// keeps one entry per key, in key order.
        /// </summary>
        protected override ICollection<AktionenAuftragRabattPoco> DoFindByKey(IEnumerable<AktionenAuftragRabattPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<AktionenAuftragRabattPoco>();
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var primaryKey in batch)
                {
                    // Passes includeRelations through so that every element is read in the same
                    // way.
                    result.Add(FindOneByKey(primaryKey, includeRelations));
                }
            }
            return result;
        }

        /// <summary>
        /// The foreign-key finders wrap the key in a temporary poco so they can use the same
        /// null-safe binding as Insert. A null foreignKey binds DBNull.
        /// </summary>
        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Only the relation being searched is set; the rest of the temporary poco is not used.
            var poco = new AktionenAuftragRabattPoco { ZuAktionenSession = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuAktionenSession_Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenAuftrag(AktionenAuftragPoco foreignKey, bool includeRelations)
        {
            var poco = new AktionenAuftragRabattPoco { ZuAktionenAuftrag = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuAktionenAuftrag_Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenAuftrag_Id]", OleDbType.Integer).Value = poco.ZuAktionenAuftrag?.Id ?? (object)System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
        {
            var poco = new AktionenAuftragRabattPoco { ZuKontrakt = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuKontrakt_Id]=?"))
            {
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id ?? (object)System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations)
        {
            var poco = new AktionenAuftragRabattPoco { ZuKontraktPosition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[ZuKontraktPosition_Id]=?"))
            {
                cmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = poco.ZuKontraktPosition?.Id ?? (object)System.DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Reads rows until the reader is exhausted. ReaderToPoco converts each row, and any
        /// optional joined or custom reading runs before the poco is added. Both the reader and the
        /// resulting list stay inside this call.
        /// </summary>
        protected override List<AktionenAuftragRabattPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AktionenAuftragRabattPoco, int> readCustomColumns = null)
        {
            var result = new List<AktionenAuftragRabattPoco>();
            using (var dataReader = cmd.ExecuteReader())
            {
                // Asked once per command rather than once per row, because the ordinals do not
                // change between rows.
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (dataReader.Read())
                {
                    var poco = ReaderToPoco(dataReader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        // Both conditions are needed: JoinedSelectReading is null, and it may only
                        // be called when joined ordinals exist.
                        if (includeRelations && joinedOrdinals != null)
                        {
                            JoinedSelectReading(dataReader, poco, joinedOrdinals.Value);
                        }

                        // Receives the last standard ordinal, so a custom reader can take its
                        // extra columns from maxOrdinal + 1 onward; with the default ordinals that
                        // is 7.
                        readCustomColumns?.Invoke(dataReader, poco, maxOrdinal);

                        result.Add(poco);
                    }
                }
            }
            // Returns the list unchanged, because the post-processing step does nothing in this
            // class.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Starts each relation as a key-only stub and then fills in its Id, or sets the relation
        /// to null for a database NULL. The scalar columns are read only when their ordinal is
        /// present.
        /// </summary>
        protected override AktionenAuftragRabattPoco ReaderToPoco(OleDbDataReader reader, AktionenAuftragRabattDao.ColumnOrdinals ordinals)
        {
            var poco = new AktionenAuftragRabattPoco();

            // These stubs carry only a key. Code that needs the full related object must load it
            // separately.
            poco.ZuAktionenSession = new AktionenSessionPoco { IsKeyOnly = true };
            poco.ZuAktionenAuftrag = new AktionenAuftragPoco { IsKeyOnly = true };
            poco.ZuKontrakt = new KontraktPoco { IsKeyOnly = true };
            poco.ZuKontraktPosition = new KontraktPositionPoco { IsKeyOnly = true };

            if (ordinals.Id != null)
            {
                // GetFieldValue<int> throws if Id is NULL or is not an int column.
                poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            }

            // Each foreign key is read as an object first, so a NULL can be told apart from a
            // value before the int cast.
            if (ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
            {
                var tmpOrdValue = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                if (tmpOrdValue != null && tmpOrdValue != DBNull.Value)
                {
                    // The cast unboxes the value, so the column must come back from the provider
                    // as an int; any other type throws InvalidCastException.
                    poco.ZuAktionenSession.Id = (int)tmpOrdValue;
                }
                else
                {
                    // A NULL foreign key becomes a null relation rather than a stub holding a
                    // default Id, so "no reference" is distinct from a reference to Id 0.
                    poco.ZuAktionenSession = null;
                }
            }
            if (ordinals.ZuAktionenAuftrag_Id != null && poco.ZuAktionenAuftrag != null)
            {
                var tmpOrdValue = reader.GetValue(ordinals.ZuAktionenAuftrag_Id.Value);
                if (tmpOrdValue != null && tmpOrdValue != DBNull.Value)
                {
                    poco.ZuAktionenAuftrag.Id = (int)tmpOrdValue;
                }
                else
                {
                    poco.ZuAktionenAuftrag = null;
                }
            }
            if (ordinals.ZuKontrakt_Id != null && poco.ZuKontrakt != null)
            {
                var tmpOrdValue = reader.GetValue(ordinals.ZuKontrakt_Id.Value);
                if (tmpOrdValue != null && tmpOrdValue != DBNull.Value)
                {
                    poco.ZuKontrakt.Id = (int)tmpOrdValue;
                }
                else
                {
                    poco.ZuKontrakt = null;
                }
            }
            if (ordinals.ZuKontraktPosition_Id != null && poco.ZuKontraktPosition != null)
            {
                var tmpOrdValue = reader.GetValue(ordinals.ZuKontraktPosition_Id.Value);
                if (tmpOrdValue != null && tmpOrdValue != DBNull.Value)
                {
                    poco.ZuKontraktPosition.Id = (int)tmpOrdValue;
                }
                else
                {
                    poco.ZuKontraktPosition = null;
                }
            }

            if (ordinals.RabattBisher != null)
            {
                // GetFieldValue<decimal> throws on a NULL, so both money columns must hold a value
                // in every row that is read.
                poco.RabattBisher = reader.GetFieldValue<decimal>(ordinals.RabattBisher.Value);
            }
            if (ordinals.RabattBereitsAusbezahlt != null)
            {
                poco.RabattBereitsAusbezahlt = reader.GetFieldValue<decimal>(ordinals.RabattBereitsAusbezahlt.Value);
            }
            return poco;
        }

        /// <summary>
        /// Inserts one row and stores the generated Id in poco.Id. The parameters are added in the
        /// same order as the column list, because OLE DB matches them to the ? placeholders by
        /// position.
        /// </summary>
        public void Insert(AktionenAuftragRabattPoco poco)
        {
            // OUTPUT INSERTED.[Id] makes SQL Server return the new identity as a one-row result
            // set, which is why the command is run with ExecuteReader rather than ExecuteNonQuery.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [AktionenAuftragRabatt]([ZuAktionenSession_Id], [ZuAktionenAuftrag_Id], [ZuKontrakt_Id], [ZuKontraktPosition_Id], [RabattBisher], [RabattBereitsAusbezahlt]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)"))
            {
                // A null relation is stored as NULL; otherwise the relation's Id is stored.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuAktionenAuftrag_Id]", OleDbType.Integer).Value = poco.ZuAktionenAuftrag?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = poco.ZuKontraktPosition?.Id ?? (object)System.DBNull.Value;
                // Declared as decimal(15,2), like the other money parameter.
                cmd.Parameters.Add(new OleDbParameter("[RabattBisher]", OleDbType.Decimal, 15) { Value = poco.RabattBisher, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[RabattBereitsAusbezahlt]", OleDbType.Decimal, 15) { Value = poco.RabattBereitsAusbezahlt, Precision = (byte)15, Scale = (byte)2 });

                cmd.CommandType = System.Data.CommandType.Text;
                // The command is prepared after all parameters and their types are in place.
                cmd.Prepare();

                using (var dataReader = cmd.ExecuteReader())
                {
                    // Moves onto the single OUTPUT row before column 0 is read.
                    dataReader.Read();
                    poco.Id = dataReader.GetInt32(0);
                }
            }
        }
        /// <summary>
        /// Prepares one command and rebinds its values for each poco, making one round trip per
        /// poco. It returns the number of pocos inserted. An empty sequence returns 0 without
        /// executing anything.
        /// </summary>
        public int Insert(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [AktionenAuftragRabatt]([ZuAktionenSession_Id], [ZuAktionenAuftrag_Id], [ZuKontrakt_Id], [ZuKontraktPosition_Id], [RabattBisher], [RabattBereitsAusbezahlt]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuAktionenAuftrag_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[RabattBisher]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[RabattBereitsAusbezahlt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                // If an insert throws part way through, the pocos handled before it have already
                // been written and already carry their new Ids.
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuAktionenAuftrag_Id]"].Value = poco.ZuAktionenAuftrag?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuKontraktPosition_Id]"].Value = poco.ZuKontraktPosition?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[RabattBisher]"].Value = poco.RabattBisher;
                    cmd.Parameters["[RabattBereitsAusbezahlt]"].Value = poco.RabattBereitsAusbezahlt;

                    // A fresh reader is opened and closed for each poco, so the command is free
                    // again before the next values are bound.
                    using (var dataReader = cmd.ExecuteReader())
                    {
                        dataReader.Read();
                        poco.Id = dataReader.GetInt32(0);
                    }
                    // Counts the pocos processed; it is not a count reported back by the database.
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites every non-key column with the values in the poco, so a null relation sets
        /// that column to NULL.
        /// </summary>
        public bool Update(AktionenAuftragRabattPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenAuftragRabatt] Set [ZuAktionenSession_Id]=?, [ZuAktionenAuftrag_Id]=?, [ZuKontrakt_Id]=?, [ZuKontraktPosition_Id]=?, [RabattBisher]=?, [RabattBereitsAusbezahlt]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuAktionenAuftrag_Id]", OleDbType.Integer).Value = poco.ZuAktionenAuftrag?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = poco.ZuKontraktPosition?.Id ?? (object)System.DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[RabattBisher]", OleDbType.Decimal, 15) { Value = poco.RabattBisher, Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[RabattBereitsAusbezahlt]", OleDbType.Decimal, 15) { Value = poco.RabattBereitsAusbezahlt, Precision = (byte)15, Scale = (byte)2 });
                // Id is added last because the ? in the Where clause comes after the six
                // placeholders in the Set clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                // Returns true when at least one row had this Id, and false when none matched.
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        /// <summary>
        /// Runs the same prepared update for each poco and returns how many pocos matched at least
        /// one row.
        /// </summary>
        public int Update(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenAuftragRabatt] Set [ZuAktionenSession_Id]=?, [ZuAktionenAuftrag_Id]=?, [ZuKontrakt_Id]=?, [ZuKontraktPosition_Id]=?, [RabattBisher]=?, [RabattBereitsAusbezahlt]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuAktionenAuftrag_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[RabattBisher]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add(new OleDbParameter("[RabattBereitsAusbezahlt]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuAktionenAuftrag_Id]"].Value = poco.ZuAktionenAuftrag?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[ZuKontraktPosition_Id]"].Value = poco.ZuKontraktPosition?.Id ?? (object)System.DBNull.Value;
                    cmd.Parameters["[RabattBisher]"].Value = poco.RabattBisher;
                    cmd.Parameters["[RabattBereitsAusbezahlt]"].Value = poco.RabattBereitsAusbezahlt;
                    cmd.Parameters["[Id]"].Value = poco.Id;

                    // A poco whose Id matches no row is skipped silently and is not counted.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the row that has poco.Id. The affected-row count is discarded, so a missing row
        /// raises no error.
        /// </summary>
        public void Delete(AktionenAuftragRabattPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftragRabatt]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // The result of ExecuteNonQuery is ignored.
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Runs one prepared delete per poco and returns how many of them removed at least one row.
        /// </summary>
        public int Delete(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftragRabatt]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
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
        /// The statement has no Where clause, so every row of the table is removed.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [AktionenAuftragRabatt]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the list it was given; includeRelations does not change the result.
        /// </summary>
        private List<AktionenAuftragRabattPoco> ReadAllFromCmdPostProcessRelations(List<AktionenAuftragRabattPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Deletes every row that references the given session Id and returns the number of rows
        /// removed.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftragRabatt]\r\n  Where [ZuAktionenSession_Id]=?"))
            {
                // AddWithValue works out the parameter type from the value itself. Unlike the
                // other commands, this one is executed without calling Prepare.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);

                cmd.CommandType = CommandType.Text;
                result = cmd.ExecuteNonQuery();
            }
            return result;
        }
    }
}
