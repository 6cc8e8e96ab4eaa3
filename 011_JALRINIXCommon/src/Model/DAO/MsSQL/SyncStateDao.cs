using Obleza.DB;

using Obleza.DB.DAO;

using System;

using System.Collections.Generic;

using System.Data;

using System.Data.OleDb;

using System.Linq;

using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Implementierung des DAOs, um die Daten der SyncState-Tabelle zu verwalten.
    /// Datenzugriff ist auf MS SQL 2000 DB ausgelegt.
    /// </summary>
    public sealed class SyncStateDao : DaoBaseRange<SyncStatePoco, SyncStateDao.ColumnOrdinals>, ISyncStateDao
    {
        // *** Statische Felder für die SELECT-Varianten ***
        /// <summary>
        /// Name der Tabelle der DB.
        /// </summary>
        private const string _table = "[SyncState]";
        /// <summary>
        /// Qualifier der Tabelle.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Property gibt die Tabelle und den Qualifier an (sofern einer
        /// definiert ist) für das Standard-SELECT zurück (= ohne JOINS)
        /// </summary>
        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }
        /// <summary>
        /// Tabellennamen mit JOINS, den die JoinedSelect-Methode verwendet.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Spalten, die das Standard-SELECT einlesen soll.
        /// </summary>
        private const string _defaultSelectColumns = "[Typ], [DatumErfolgreich]";
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Property gibt die Tabelle und den Qualifier an (sofern einer
        /// definiert ist) für die JoinedSelect-Methode zurück (= mit JOINS)
        /// </summary>
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        // *** Methoden, um OleDbParameters PreparedStatements hinzuzufügen ***
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            // A null paramName falls back to the bracketed column name. OleDb itself matches
            // parameters by position, so the name only matters for lookups through
            // Parameters[...].
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        }

        internal static OleDbParameter AddDatumErfolgreich(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DatumErfolgreich]", OleDbType.Date);
        }
        /// <summary>
        /// Index und max. Index für die jeweiligen SELECT-Methoden, um schnell von
        /// einem IDataRecord auf die benötigten Spalten zugreifen zu können.
        /// Wenn sich also die Reihenfolge der Spalten ändert, müssen die Indizes und
        /// die ReadAll- und ReaderToPoco-Methode entsprechend geändert werden.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
            new ColumnOrdinals()
            {
                Typ = 0,
                DatumErfolgreich = 1,
            };
        public struct ColumnOrdinals
        {
            public int? Typ;
            public int? DatumErfolgreich;
            /// <summary>
            /// Liefert nach der Befüllung der Properties den maximalen Ordinal-Index aller Felder
            /// </summary>
            public int MaxOrdinal { get { return (new int?[] { Typ, DatumErfolgreich }).Max() ?? -1; } }
            /// <summary>
            /// Liefert nach der Befüllung der Properties den minimalen Ordinal-Index aller Felder
            /// </summary>
            public int MinOrdinal { get { return (new int?[] { Typ, DatumErfolgreich }).Min() ?? -1; } }
        }
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        private readonly int _defaultJoinedSelectMaxOrdinal;
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Delegat zum Einlesen der JoinedSelect-Spalten.
        /// Es wird einfach das Reading wiederverwendet, sofern es vorhanden ist.
        /// </summary>
        public Action<OleDbDataReader, SyncStatePoco, IntPtr> JoinedSelectReading { get; }
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        #region Konstruktoren
        /// <summary>
        /// Erstellt einen OleDb-spezifischen DAO anhand des übergebenen Commands.
        /// </summary>
        public SyncStateDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, ITransactionManagerSingleDS txManager, ILogger logger)
        {
            // Every query and command goes through this factory, so a missing factory is rejected
            // right away.
            if (oleDbCmdFactory == null) throw new ArgumentNullException("oleDbCmdFactory");
            _cmdFactory = oleDbCmdFactory;
            // txManager and logger are not null-checked. A null value only fails later, in
            // TryInsertOrUpdate.
            _txManager = txManager;
            _logger = logger;
            // Performance, string.Intern ausnutzen
            _tableQualifier = string.Intern("ss");
            // Gives "[SyncState] ss", so the joined select can refer to columns as ss.[...].
            _joinedSelectTables = string.Intern(this.Table + " " + this.TableQualifier);
            // Prefixes every column with the qualifier. For example, "[Typ], [DatumErfolgreich]"
            // becomes "ss.[Typ], ss.[DatumErfolgreich]". This depends on every column in
            // _defaultSelectColumns being written in brackets.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", this.TableQualifier + ".["));
            // Only fills _defaultJoinedSelectMaxOrdinal (1 for the default ordinals). It returns
            // no handle, so JoinedSelectReading is never invoked.
            GetJoinedOrdinals(true, this.DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            // Hier kommt eigene JoinedSelectReading für diese POCO=Tabelle hin.
            // Diese würde die Spaltennamen einlesen.
            JoinedSelectReading = null;
        }
        /// <summary>
        /// Always returns null here. ReadAllFromCmd therefore skips JoinedSelectReading, which
        /// stays null; calling it would throw.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        #endregion
        #region Methoden zum Lesen
        /// <summary>
        /// Liefert alle Datensätze in der Datenbank, die dem DAO zur Verfügung stehen.
        /// </summary>
        protected override ICollection<SyncStatePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(string.Concat(
               "Select ",
               this.SelectColumns(includeRelations),
               " From ",
               this.SelectTables(includeRelations))))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// FindOneByKey.
        /// Laut Entwurfsmuster ein DAO pro POCO
        /// </summary>
        /// <param name="poco"></param>
        /// <param name="includeRelations">true, wenn zusätzlich alle Relationen geladen werden sollen, ansonsten false.</param>
        /// <returns>Der gefundene Datensatz oder null.</returns>
        public override SyncStatePoco FindOneByKey(SyncStatePoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(string.Concat(
               "Select ",
               this.SelectColumns(includeRelations),
               " From ",
               this.SelectTables(includeRelations),
               "\r\n Where ",
               _tableQualifier, ".[Typ]=?")))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;

                // Typ is the only filter. SingleOrDefault throws if the table holds more than one
                // row for the same Typ, and returns null when there is none.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        



        /// <summary>
        /// Liefert eine Liste von Datensätzen, die die gleichen Primary-Keys haben wie die
        /// Datensätze in der primaryKeys-Liste.
        /// </summary>
        /// <param name="primaryKeys"></param>
        /// <param name="includeRelations">true, wenn zusätzlich alle Relationen geladen werden sollen, ansonsten false.</param>
        /// <returns></returns>
        protected override ICollection<SyncStatePoco> DoFindByKey(IEnumerable<SyncStatePoco> primaryKeys, bool includeRelations)
        {
            // Performance, lieber konstanten Wert nehmen
            var batchSize = _findByKeyBatchSize;

            var results = new List<SyncStatePoco>();
            foreach (var itemBatch in primaryKeys.Batch(batchSize))
            {
                foreach (var item in itemBatch)
                {
                    // Each key runs its own query, so batching by 500 only groups the loop and
                    // does not reduce round trips. FindOneByKey can return null, so a key without
                    // a row adds a null entry. The result keeps the length and order of
                    // primaryKeys.
                    results.Add(FindOneByKey(item, includeRelations));
                }
            }
            return results;
        }
        /// <summary>
        /// Liest aus dem übergebenen Command alle gefundenen Pocos aus.
        /// </summary>
        /// <param name="cmd">Der zu verwendende Command.</param>
        /// <param name="includeRelations">true, wenn auch zusätzlich alle Relationen eingelesen werden sollen, ansonsten false.</param>
        /// <param name="ordinals">Die Spalten-Indizes.</param>
        /// <param name="readCustomColumns">Optional. Kann verwendet werden, um weitere, an der Query beteiligte Spalten einzulesen.</param>
        /// <returns>Eine Auflistung der gefundenen Datensätze. Kann natürlich auch leer sein.</returns>

        protected override List<SyncStatePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals,
            Action<OleDbDataReader, SyncStatePoco, int> readCustomColumns = null)
        {
            var result = new List<SyncStatePoco>();
            using (var reader = cmd.ExecuteReader())
            {
                IntPtr? joinOrdinalHandle;
                int customOrdinals;
                joinOrdinalHandle = GetJoinedOrdinals(includeRelations, ordinals, out customOrdinals);

                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        // Performance, JoinedSelectReading nur ausführen wenn nötig
                        if (includeRelations && joinOrdinalHandle.HasValue)
                        {
                            JoinedSelectReading(reader, poco, joinOrdinalHandle.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            // customOrdinals is the max ordinal of the given ordinals, so custom
                            // readers can read columns after that index.
                            readCustomColumns(reader, poco, customOrdinals);
                        }
                        result.Add(poco);
                    }
                }
            }
            // Currently returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }
        /// <summary>
        /// Konvertiert das übergebene Reader-Datensatz-Objekt in ein Plain-Object
        /// </summary>
        protected override SyncStatePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new SyncStatePoco();
            // Typ is stored as an int and cast to SyncTypeEnum unchecked. An int with no matching
            // enum member still produces a value and raises no exception.
            if (ordinals.Typ.HasValue)  // Enum kann nicht aus DB geführt werden
                poco.Typ = (SyncStatePoco.SyncTypeEnum)reader.GetFieldValue<System.Int32>(ordinals.Typ.Value);
            if (ordinals.DatumErfolgreich.HasValue)
                poco.DatumErfolgreich = reader.CheckForDBNull<DateTime?>(ordinals.DatumErfolgreich.Value);
            return poco;
        }
        #endregion
        #region Methoden zum Schreiben
        public void Insert(SyncStatePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Insert into [SyncState]([Typ], [DatumErfolgreich]) Values (?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                // A null DatumErfolgreich is sent as DBNull.Value, because a null parameter value
                // is not sent as SQL NULL. The cast to object lets the nullable DateTime and
                // DBNull share one expression.
                cmd.Parameters.Add("[DatumErfolgreich]", OleDbType.Date).Value = ((object)poco.DatumErfolgreich) ?? DBNull.Value;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Fügt die übergebenen POCO-Objekte als neue Datensätze in die Datenbank ein.
        /// </summary>
        /// <param name="pocos">Die Sammlung von POCO-Objekten, die in die Datenbank gespeichert werden sollen.</param>
        /// <returns>Die Anzahl der eingefügten Datensätze.</returns>
        public int Insert(IEnumerable<SyncStatePoco> pocos)
        {
            var count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Insert into [SyncState]([Typ], [DatumErfolgreich]) Values (?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[DatumErfolgreich]", OleDbType.Date);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[DatumErfolgreich]"].Value = ((object)poco.DatumErfolgreich) ?? DBNull.Value;
                    // Counts only statements that affected a row. A duplicate Typ in pocos is
                    // inserted again, and whether that succeeds depends on the table's key.
                    if (cmd.ExecuteNonQuery() > 0)
                        count++;
                }
            }
            return count;
        }



        public bool Update(SyncStatePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Update [SyncState] Set [DatumErfolgreich]=?
  Where [Typ]=?"))
            {
                // OleDb binds "?" placeholders by position, not by name. DatumErfolgreich must
                // therefore be added before Typ here, matching "Set [DatumErfolgreich]=? Where
                // [Typ]=?". Swapping the Add calls would write the Typ value into the date column.
                cmd.Parameters.Add("[DatumErfolgreich]", OleDbType.Date).Value = ((object) poco.DatumErfolgreich) ?? DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // False means no row exists for this Typ. TryInsertOrUpdate relies on this to
                // decide whether to insert.
                return (cmd.ExecuteNonQuery() > 0);
            }
        }
        /// <summary>
        /// Aktualisiert die zur übergebenen Menge von POCO-Objekten gehörenden Datensätze
        /// in der Datenbank.
        /// </summary>
        /// <param name="pocos">Die zu aktualisierenden POCO-Objekte.</param>
        /// <returns>Die Anzahl der aktualisierten Datensätze.</returns>
        public int Update(IEnumerable<SyncStatePoco> pocos)
        {
            var count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Update [SyncState] Set [DatumErfolgreich]=?
  Where [Typ]=?"))
            {
                // Parameter order must match the placeholder order in the SQL (date first, then
                // Typ). Values are assigned by name in the loop, so only the Add order matters.
                cmd.Parameters.Add("[DatumErfolgreich]", OleDbType.Date);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[DatumErfolgreich]"].Value = ((object)poco.DatumErfolgreich) ?? DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    // A poco whose Typ has no row is skipped silently and not counted, so the
                    // return value can be less than the number of pocos.
                    if (cmd.ExecuteNonQuery() > 0)
                        count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Löscht im Datenbestand die zum übergebenen POCO gehörenden Datensätze.
        /// </summary>
        /// <param name="poco">Der zu löschende POCO.</param>
        public void Delete(SyncStatePoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [SyncState]
  Where [Typ]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Löscht im Datenbestand die zur übergebenen Menge von POCO-Objekten gehörenden Datensätze.
        /// </summary>
        /// <param name="pocos">Die zu löschenden POCO-Objekte.</param>
        /// <returns>Die Anzahl der gelöschten Datensätze.</returns>
        public int Delete(IEnumerable<SyncStatePoco> pocos)
        {
            var count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [SyncState]
  Where [Typ]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    // A Typ without a row, or one already deleted earlier in the same loop, is not
                    // counted.
                    if (cmd.ExecuteNonQuery() > 0)
                        count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Löscht alle Datensätze.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
@"Delete From [SyncState]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Removes the state of every sync type without a filter. Afterwards every Typ
                // reads as having no successful run.
                cmd.ExecuteNonQuery();
            }
        }


        #endregion



        private List<SyncStatePoco> ReadAllFromCmdPostProcessRelations(List<SyncStatePoco> result, bool includeRelations)
        {
            return result;
        }



        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly ILogger _logger;

        public void TryInsertOrUpdate(SyncStatePoco syncStatePoco)
        {
            try
            {
                // Update first, then Insert only when no row matched, so a Typ gets a row only
                // once. RepeatableRead holds the lock on the row read by the Update until commit.
                // Any exception (including a failed Insert) is swallowed: the transaction is
                // rolled back and only a warning with event id 10 is logged. The caller is never
                // told that the status was not saved.
                _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);
                if (!Update(syncStatePoco))
                    Insert(syncStatePoco);
                _txManager.CommitTransaction();
            }
            catch
            {
                // Runs for every exception, including one thrown by BeginTransaction itself, so
                // RollbackTransaction may be called when no transaction was started.
                _txManager.RollbackTransaction();
                _logger.LogWarning(new EventId(10, "Fehler beim Speichern des Synchronisationsstatus"), "Fehler beim Speichern des Synchronisationsstatus");
            }
        }
    }
}
