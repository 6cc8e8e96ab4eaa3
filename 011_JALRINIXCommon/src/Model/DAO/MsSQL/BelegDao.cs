/*
 * Maps rows of the [Beleg] table to BelegPoco objects over OLE DB and writes them back with
 * positional '?' parameters. Reads go through ReadAllFromCmd: it runs a command, turns each row
 * into a poco with ReaderToPoco according to a ColumnOrdinals map, and can pass each row to a
 * callback that reads extra columns placed after the standard ones. Foreign keys become key-only
 * placeholder pocos, or null when the column is NULL. Insert, Update and Delete each come as a
 * single-row form and as a batch form; the batch form prepares one command and reuses it for every
 * poco. ReadAllEager unions the table with four document tables to fill display fields in one
 * query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Data.OleDb;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using Unity; 

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Every query here and in the base class targets the single table [Beleg]; ColumnOrdinals is
    /// the row layout type handed to the generic base.
    /// </summary>
    public sealed class BelegDao : DaoBaseRange<BelegPoco, BelegDao.ColumnOrdinals>, IBelegDao
    {
        /// <summary>
        /// Source of every command in this class; the constructor rejects null, so every method can
        /// call it without a check.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Group size used when DoFindByKey walks its keys; each key still runs its own
        /// FindOneByKey query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        #region Table Meta Data
        /// <summary>
        /// Bracketed so the name can be concatenated straight into SQL text; Insert, Update and
        /// Delete spell out [Beleg] themselves instead of reading this value.
        /// </summary>
        private const string _table = "[Beleg]";

        public override string Table
        {
            get 
            {
                return _table;
            }
        }

        /// <summary>
        /// Alias "dz" set in the constructor; the WHERE clauses of the key and foreign-key finders
        /// prefix their columns with it, so the FROM text they use must declare that alias.
        /// </summary>
        private readonly string _tableQualifier;

        public override string TableQualifier
        {
            get 
            {
                return _tableQualifier;
            }
        }

        /// <summary>
        /// Built in the constructor from Table and TableQualifier, giving "[Beleg] dz".
        /// </summary>
        private readonly string _joinedSelectTables;

        public override string JoinedSelectTables
        {
            get 
            {
                return _joinedSelectTables;
            }
        }

        /// <summary>
        /// Column order here fixes the reader ordinals 0 to 14 in _defaultSelectColumnsOrdinals;
        /// adding, removing or reordering a column means updating that map and ReaderToPoco
        /// together.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Alphaschein_Id], [Agenda_Id], [Gutschrift_Id], [Rechnung_Id], [Tageslieferschein_Id], [Rueckruf_Id], [Evidenz_Id], [FibuExport_Id], [Bezeichnung], [Belegdatum], [Bemerkung], [Zeitpunkt], [ArchiveNode_Id], [IsDeleted]";

        public override string DefaultSelectColumns
        {
            get 
            {
                return _defaultSelectColumns;
            }
        }

        /// <summary>
        /// Same list as _defaultSelectColumns with every column prefixed by the alias, e.g. "[Id],
        /// [Bezeichnung]" becomes "dz.[Id], dz.[Bezeichnung]".
        /// </summary>
        private readonly string _joinedSelectColumns;

        public override string JoinedSelectColumns
        {
            get 
            {
                return _joinedSelectColumns;
            }
        }

        private readonly int _defaultJoinedSelectMaxOrdinal;
        #endregion

        #region AddParameter
        /// <summary>
        /// Each Add helper adds one typed parameter and returns it so the caller can set Value;
        /// with no paramName the bracketed column name is used, matching the names Insert and
        /// Update give the same columns.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddAlphaschein_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Alphaschein_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddAgenda_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Agenda_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddGutschrift_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Gutschrift_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddRechnung_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Rechnung_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Tageslieferschein_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddRueckruf_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Rueckruf_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddEvidenz_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Evidenz_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFibuExport_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FibuExport_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Size 255 matches the [Bezeichnung] parameter in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 255);
        }

        /// <summary>
        /// Date type, as for [Zeitpunkt]; both are written from non-nullable DateTime values in
        /// Insert and Update.
        /// </summary>
        internal static OleDbParameter AddBelegdatum(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Belegdatum]", OleDbType.Date);
        }

        /// <summary>
        /// Size 1000 matches the [Bemerkung] parameter in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddBemerkung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Bemerkung]", OleDbType.VarWChar, 1000);
        }

        internal static OleDbParameter AddZeitpunkt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Zeitpunkt]", OleDbType.Date);
        }

        internal static OleDbParameter AddArchiveNode_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ArchiveNode_Id]", OleDbType.Integer);
        }

        /// <summary>
        /// Boolean parameter, mirroring how ReaderToPoco reads [IsDeleted] with
        /// GetFieldValue&lt;Boolean&gt;.
        /// </summary>
        internal static OleDbParameter AddIsDeleted(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IsDeleted]", OleDbType.Boolean);
        }
        #endregion

        #region ColumnOrdinals
        /// <summary>
        /// Holds one zero-based reader position per column; a null entry means the column is absent
        /// from the result set and ReaderToPoco leaves the matching property alone.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Alphaschein_Id;
            public int? Agenda_Id;
            public int? Gutschrift_Id;
            public int? Rechnung_Id;
            public int? Tageslieferschein_Id;
            public int? Rueckruf_Id;
            public int? Evidenz_Id;
            public int? FibuExport_Id;
            public int? Bezeichnung;
            public int? Belegdatum;
            public int? Bemerkung;
            public int? Zeitpunkt;
            public int? ArchiveNode_Id;
            public int? IsDeleted;

            /// <summary>
            /// Highest set ordinal, or -1 when every entry is null; for the default map this is 14.
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    // LINQ Max on nullable ints skips nulls and yields null only if all entries
                    // are null, which the next line turns into -1.
                    int? result = (new int?[] {Id, Alphaschein_Id, Agenda_Id, Gutschrift_Id, Rechnung_Id, Tageslieferschein_Id, Rueckruf_Id, Evidenz_Id, FibuExport_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id, IsDeleted}).Max();
                    return result.HasValue ? result.Value : -1;
                }
            }

            /// <summary>
            /// Lowest set ordinal, or -1 when none is set; 0 for the default map.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    int? result = (new int?[] {Id, Alphaschein_Id, Agenda_Id, Gutschrift_Id, Rechnung_Id, Tageslieferschein_Id, Rueckruf_Id, Evidenz_Id, FibuExport_Id, Bezeichnung, Belegdatum, Bemerkung, Zeitpunkt, ArchiveNode_Id, IsDeleted}).Min();
                    return result.HasValue ? result.Value : -1;
                }
            }
        }

        /// <summary>
        /// Exposes the fixed 0 to 14 layout that matches DefaultSelectColumns.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals
        {
            get
            {
                return _defaultSelectColumnsOrdinals;
            }
        }

        /// <summary>
        /// Computed on each call from the default map, so it stays 14 while the map is unchanged.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
        {
            get
            {
                return _defaultSelectColumnsOrdinals.MaxOrdinal;
            }
        }

        public override int DefaultJoinedSelectMaxOrdinal
        {
            get
            {
                return _defaultJoinedSelectMaxOrdinal;
            }
        }
        #endregion

        #region ReadingDelegate

        /// <summary>
        /// Getter-only, so only the constructor can assign it; ReadAllFromCmd calls it only when
        /// includeRelations is true and GetJoinedOrdinals returns a value.
        /// </summary>
        public Action<OleDbDataReader, BelegPoco, OblezaDokumentDao.ColumnOrdinals> JoinedSelectReading
        {
            get;
        }
        #endregion

        /// <summary>
        /// Ordinal i is the i-th column of _defaultSelectColumns, e.g. Bezeichnung at 9 and
        /// IsDeleted at 14; ReadAllEager relies on 14 being the last standard column.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
            {
                Id = 0, Alphaschein_Id = 1, Agenda_Id = 2, Gutschrift_Id = 3, Rechnung_Id = 4, Tageslieferschein_Id = 5, Rueckruf_Id = 6, Evidenz_Id = 7, FibuExport_Id = 8, Bezeichnung = 9, Belegdatum = 10, Bemerkung = 11, Zeitpunkt = 12, ArchiveNode_Id = 13, IsDeleted = 14
            };

        /// <summary>
        /// Derives the alias-based SQL fragments once per instance so the property getters only
        /// return stored strings.
        /// </summary>
        public BelegDao(
            IOleDbCommandFactorySingleDS oleDbCmdFactory, 
            IOblezaDokumentDao oblezaDokumentDao
        )
        {
            // Failing here keeps later commands from breaking with a NullReferenceException far
            // from the cause.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");

            // string.Intern returns the shared pooled instance, so equal fragments built by other
            // instances refer to the same string.
            _tableQualifier = string.Intern("dz");

            // Uses the properties, so Table and TableQualifier must be set before this line;
            // _tableQualifier is assigned just above.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);

            // Replacing every "[" with "dz.[" qualifies each column, which works only because each
            // column name in the list starts with exactly one bracket.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            // With this null, ReadAllFromCmd has no delegate to call for joined columns.
            JoinedSelectReading = null;
        }
        
        /// <summary>
        /// Reports ordinals.MaxOrdinal through maxOrdinal (14 for the default map) and returns null
        /// for the joined ordinals, so callers get no joined layout from this method.
        /// </summary>
        private OblezaDokumentDao.ColumnOrdinals? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Reads every row of the table with the base class's column and table text for the given
        /// includeRelations flag.
        /// </summary>
        protected override ICollection<BelegPoco> DoReadAll(bool includeRelations)
        {
            // The command is disposed when the using block ends, after ReadAllFromCmd has built
            // the full list.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations))))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Loads one row by poco.Id only; other properties of the argument are ignored, and null is
        /// returned when no row matches.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public override BelegPoco FindOneByKey(BelegPoco poco, bool includeRelations = true)
        {
            // The verbatim string supplies a line break before "Where", and the alias-qualified
            // "dz.[Id]" needs the FROM text to declare dz.
            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Id]=?")))
            {
                // The '?' marker is positional in OLE DB, so this one parameter binds to it
                // whatever its name.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                // SingleOrDefault gives null for zero rows and throws InvalidOperationException if
                // more than one row comes back.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns one entry per key in input order, including a null entry for each key without a
        /// row and repeated entries for repeated keys.
        /// </summary>
        protected override ICollection<BelegPoco> DoFindByKey(IEnumerable<BelegPoco> primaryKeys, bool includeRelations)
        {
            var results = new List<BelegPoco>();

            // Keys are enumerated in groups of _findByKeyBatchSize (500); with 1200 keys that is
            // groups of 500, 500 and 200, and still 1200 single-row queries.
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var poco in batch)
                {
                    // includeRelations is passed on, so every lookup uses the same column and
                    // table layout.
                    results.Add(FindOneByKey(poco, includeRelations));
                }
            }

            return results;
        }

        /// <summary>
        /// Each FindByFKey method builds a throwaway BelegPoco holding the foreign key, then reads
        /// that key's Id back into the single WHERE parameter.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            // Only the foreign key is set; the temporary poco is never stored or returned.
            var poco = new BelegPoco() { Alphaschein = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Alphaschein_Id]=?")))
            {
                // A null foreignKey yields DBNull.Value; under SQL's usual NULL comparison rules
                // "= NULL" is not true, so that call returns rows only if the server treats NULL
                // equality differently.
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;

                // Returns every matching row, or an empty list when none match.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern as FindByFKeyAlphaschein, filtering on dz.[Agenda_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyAgenda(AgendaPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Agenda = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Agenda_Id]=?")))
            {
                cmd.Parameters.Add("[Agenda_Id]", OleDbType.Integer).Value = (object)poco.Agenda?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[Gutschrift_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Gutschrift = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Gutschrift_Id]=?")))
            {
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[Rechnung_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Rechnung = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Rechnung_Id]=?")))
            {
                cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[Tageslieferschein_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Tageslieferschein = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Tageslieferschein_Id]=?")))
            {
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[Rueckruf_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyRueckruf(RueckrufPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Rueckruf = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Rueckruf_Id]=?")))
            {
                cmd.Parameters.Add("[Rueckruf_Id]", OleDbType.Integer).Value = (object)poco.Rueckruf?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[Evidenz_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { Evidenz = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[Evidenz_Id]=?")))
            {
                cmd.Parameters.Add("[Evidenz_Id]", OleDbType.Integer).Value = (object)poco.Evidenz?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[FibuExport_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { FibuExport = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[FibuExport_Id]=?")))
            {
                cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Same pattern, filtering on dz.[ArchiveNode_Id].
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public ICollection<BelegPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            var poco = new BelegPoco() { ArchiveNode = foreignKey };

            using (IDbCommand cmd = _cmdFactory
                .CreateOleDbCommand(String.Concat("Select ", this.SelectColumns(includeRelations), " From ", this.SelectTables(includeRelations), @"
 Where ", this.TableQualifier, ".[ArchiveNode_Id]=?")))
            {
                cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = (object)poco.ArchiveNode?.Id ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Runs cmd, maps each row through ReaderToPoco with the given ordinals, optionally lets
        /// readCustomColumns read extra columns, and returns the collected list; an empty result
        /// set gives an empty list.
        /// </summary>
        protected override List<BelegPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, BelegPoco, int> readCustomColumns = null)
        {
            List<BelegPoco> result = new List<BelegPoco>();

            // The reader is closed before the list goes back, so callbacks can only read during
            // the row loop below.
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // maxPlusOne receives ordinals.MaxOrdinal, e.g. 14 for the default map, and later
                // becomes the base index handed to readCustomColumns.
                OblezaDokumentDao.ColumnOrdinals? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var maxPlusOne);

                while (reader.Read())
                {
                    // The three-argument ReaderToPoco overload is called per row; rows for which
                    // it yields null are skipped below.
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);

                    // Only non-null pocos reach the callbacks and the result, so the list never
                    // holds a null entry.
                    if (poco != null)
                    {
                        // Both conditions must hold; with includeRelations false or no joined
                        // ordinals the delegate is not called.
                        if (includeRelations && joinedOrdinals.HasValue)
                        {
                            JoinedSelectReading(reader, poco, joinedOrdinals.Value);
                        }
                        
                        // The callback runs after the standard columns are mapped, so it can read
                        // and overwrite properties ReaderToPoco already filled.
                        readCustomColumns?.Invoke(reader, poco, maxPlusOne);

                        result.Add(poco);
                    }
                }
            }

            // Post-processing returns the same list object unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Fills a new BelegPoco from one row, mapping only columns whose ordinal is set; foreign
        /// keys start as key-only placeholders and are nulled when the column holds NULL.
        /// </summary>
        protected override BelegPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // A new poco per row, so pocos in a result list never share instances.
            BelegPoco result = new BelegPoco();
            // Placeholders mark that only the Id of each related object will be known; when a
            // foreign-key ordinal is not set, its placeholder stays with an unset Id.
            result.Alphaschein = new Poco.AlphascheinPoco(){IsKeyOnly = true};
            result.Agenda = new Poco.AgendaPoco(){IsKeyOnly = true};
            result.Gutschrift = new Poco.GutschriftPoco(){IsKeyOnly = true};
            result.Rechnung = new Poco.RechnungPoco(){IsKeyOnly = true};
            result.Tageslieferschein = new Poco.TageslieferscheinPoco(){IsKeyOnly = true};
            result.Rueckruf = new Poco.RueckrufPoco(){IsKeyOnly = true};
            result.Evidenz = new Poco.EvidenzPoco(){IsKeyOnly = true};
            result.FibuExport = new Poco.FibuExportPoco(){IsKeyOnly = true};
            result.ArchiveNode = new Poco.ArchiveNodePoco(){IsKeyOnly = true};

            // GetFieldValue<int> throws on a NULL value, so [Id] must be non-null whenever its
            // ordinal is given.
            if (ordinals.Id.HasValue)
            {
                result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            }
            // The null check on result.Alphaschein only matters if that placeholder has been
            // removed; right after creation it is always set.
            if (ordinals.Alphaschein_Id.HasValue && result.Alphaschein != null)
            {
                // GetValue returns DBNull.Value for SQL NULL, which the next line tests before
                // unboxing.
                var value = reader.GetValue(ordinals.Alphaschein_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    // Unboxing with (Int32) needs the column to come back as a 32-bit integer;
                    // another integer type would throw InvalidCastException.
                    result.Alphaschein.Id = (Int32)value;
                }
                else
                {
                    // A NULL foreign key drops the placeholder, so a null relation on the poco
                    // means the row has no such link.
                    result.Alphaschein = null;
                }
            }
            if (ordinals.Agenda_Id.HasValue && result.Agenda != null)
            {
                var value = reader.GetValue(ordinals.Agenda_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Agenda.Id = (Int32)value;
                }
                else
                {
                    result.Agenda = null;
                }
            }
            if (ordinals.Gutschrift_Id.HasValue && result.Gutschrift != null)
            {
                var value = reader.GetValue(ordinals.Gutschrift_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Gutschrift.Id = (Int32)value;
                }
                else
                {
                    result.Gutschrift = null;
                }
            }
            if (ordinals.Rechnung_Id.HasValue && result.Rechnung != null)
            {
                var value = reader.GetValue(ordinals.Rechnung_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Rechnung.Id = (Int32)value;
                }
                else
                {
                    result.Rechnung = null;
                }
            }
            if (ordinals.Tageslieferschein_Id.HasValue && result.Tageslieferschein != null)
            {
                var value = reader.GetValue(ordinals.Tageslieferschein_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Tageslieferschein.Id = (Int32)value;
                }
                else
                {
                    result.Tageslieferschein = null;
                }
            }
            if (ordinals.Rueckruf_Id.HasValue && result.Rueckruf != null)
            {
                var value = reader.GetValue(ordinals.Rueckruf_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Rueckruf.Id = (Int32)value;
                }
                else
                {
                    result.Rueckruf = null;
                }
            }
            if (ordinals.Evidenz_Id.HasValue && result.Evidenz != null)
            {
                var value = reader.GetValue(ordinals.Evidenz_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.Evidenz.Id = (Int32)value;
                }
                else
                {
                    result.Evidenz = null;
                }
            }
            if (ordinals.FibuExport_Id.HasValue && result.FibuExport != null)
            {
                var value = reader.GetValue(ordinals.FibuExport_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.FibuExport.Id = (Int32)value;
                }
                else
                {
                    result.FibuExport = null;
                }
            }
            if (ordinals.Bezeichnung.HasValue)
            {
                // Bezeichnung and Bemerkung go through CheckForDBNull, unlike the date and flag
                // columns, which are read with GetFieldValue.
                result.Bezeichnung = reader.CheckForDBNull<String>(ordinals.Bezeichnung.Value);
            }
            if (ordinals.Belegdatum.HasValue)
            {
                // GetFieldValue<DateTime> throws on NULL, so [Belegdatum] and [Zeitpunkt] must be
                // non-null whenever their ordinals are given.
                result.Belegdatum = reader.GetFieldValue<DateTime>(ordinals.Belegdatum.Value);
            }
            if (ordinals.Bemerkung.HasValue)
            {
                result.Bemerkung = reader.CheckForDBNull<String>(ordinals.Bemerkung.Value);
            }
            if (ordinals.Zeitpunkt.HasValue)
            {
                result.Zeitpunkt = reader.GetFieldValue<DateTime>(ordinals.Zeitpunkt.Value);
            }
            if (ordinals.ArchiveNode_Id.HasValue && result.ArchiveNode != null)
            {
                var value = reader.GetValue(ordinals.ArchiveNode_Id.Value);
                if (value != null && value != DBNull.Value)
                {
                    result.ArchiveNode.Id = (Int32)value;
                }
                else
                {
                    result.ArchiveNode = null;
                }
            }
            if (ordinals.IsDeleted.HasValue)
            {
                // Also read with GetFieldValue, so a NULL [IsDeleted] throws rather than becoming
                // false.
                result.IsDeleted = reader.GetFieldValue<Boolean>(ordinals.IsDeleted.Value);
            }

            return result;
        }

        /// <summary>
        /// Inserts one row and writes the database-generated Id back into poco.Id.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public void Insert(BelegPoco poco)
        {
            // OUTPUT INSERTED.[Id] makes SQL Server return the new Id as a one-column result row,
            // which is why the command runs through ExecuteReader instead of ExecuteNonQuery.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Beleg](" + "[Alphaschein_Id], [Agenda_Id], [Gutschrift_Id], [Rechnung_Id], [Tageslieferschein_Id], [Rueckruf_Id], [Evidenz_Id], [FibuExport_Id], [Bezeichnung], [Belegdatum], [Bemerkung], [Zeitpunkt], [ArchiveNode_Id], [IsDeleted]" + ") OUTPUT INSERTED.[Id] " + "Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // The 14 parameters must be added in the order of the column list because OLE DB
                // binds '?' markers by position; their names serve only for lookup.
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Agenda_Id]", OleDbType.Integer).Value = (object)poco.Agenda?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Rueckruf_Id]", OleDbType.Integer).Value = (object)poco.Rueckruf?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Evidenz_Id]", OleDbType.Integer).Value = (object)poco.Evidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
                // A null string is sent as DBNull.Value, since a null Value would not be passed to
                // the provider as SQL NULL.
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                // Belegdatum, Zeitpunkt and IsDeleted are sent as they are, with no NULL mapping,
                // because ReaderToPoco reads them as non-nullable types.
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Bemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date).Value = poco.Zeitpunkt;
                cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = (object)poco.ArchiveNode?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IsDeleted]", OleDbType.Boolean).Value = poco.IsDeleted;
                cmd.CommandType = System.Data.CommandType.Text;
                // Preparing after all parameters carry a type and size lets the provider set up
                // the statement once.
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // The single OUTPUT row is read; column 0 holds the generated Id.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Inserts each poco with one prepared command, sets each poco's Id, and returns how many
        /// pocos were processed; an empty sequence returns 0.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public int Insert(IEnumerable<BelegPoco> pocos)
        {
            int result = 0;
            // Same SQL as the single-row Insert, so column and parameter order rules are the same.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [Beleg](" + "[Alphaschein_Id], [Agenda_Id], [Gutschrift_Id], [Rechnung_Id], [Tageslieferschein_Id], [Rueckruf_Id], [Evidenz_Id], [FibuExport_Id], [Bezeichnung], [Belegdatum], [Bemerkung], [Zeitpunkt], [ArchiveNode_Id], [IsDeleted]" + ") OUTPUT INSERTED.[Id] " + "Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are added here without values and get new values per poco in the
                // loop; the order again has to match the column list.
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Agenda_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Rueckruf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Evidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IsDeleted]", OleDbType.Boolean);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // This method opens no transaction itself, so if one poco fails, rows already
                // inserted stay and those pocos keep their new Ids.
                foreach (BelegPoco poco in pocos)
                {
                    // Values are set by name on the existing parameters; positions stay as they
                    // were added above.
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Agenda_Id]"].Value = (object)poco.Agenda?.Id ?? DBNull.Value;
                    cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[Rechnung_Id]"].Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Rueckruf_Id]"].Value = (object)poco.Rueckruf?.Id ?? DBNull.Value;
                    cmd.Parameters["[Evidenz_Id]"].Value = (object)poco.Evidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[FibuExport_Id]"].Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
                    cmd.Parameters["[Zeitpunkt]"].Value = poco.Zeitpunkt;
                    cmd.Parameters["[ArchiveNode_Id]"].Value = (object)poco.ArchiveNode?.Id ?? DBNull.Value;
                    cmd.Parameters["[IsDeleted]"].Value = poco.IsDeleted;
                    // Each execution opens its own reader for that poco's OUTPUT row and closes it
                    // before the next one.
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counts every processed poco, without checking the rows affected.
                    result += 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites every non-key column of the row with poco.Id and returns true when at least
        /// one row changed.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public bool Update(BelegPoco poco)
        {
            // The trailing "Where [Id]=?" makes the key the fifteenth positional marker.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [Beleg] Set [Alphaschein_Id]=?, [Agenda_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?, [Tageslieferschein_Id]=?, [Rueckruf_Id]=?, [Evidenz_Id]=?, [FibuExport_Id]=?, [Bezeichnung]=?, [Belegdatum]=?, [Bemerkung]=?, [Zeitpunkt]=?, [ArchiveNode_Id]=?, [IsDeleted]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Agenda_Id]", OleDbType.Integer).Value = (object)poco.Agenda?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Rueckruf_Id]", OleDbType.Integer).Value = (object)poco.Rueckruf?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Evidenz_Id]", OleDbType.Integer).Value = (object)poco.Evidenz?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer).Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date).Value = poco.Belegdatum;
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.Bemerkung ?? DBNull.Value;
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date).Value = poco.Zeitpunkt;
                cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer).Value = (object)poco.ArchiveNode?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[IsDeleted]", OleDbType.Boolean).Value = poco.IsDeleted;
                // The Id parameter is added last so it binds to the WHERE marker after the 14 SET
                // markers.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // A poco whose Id has no row affects 0 rows and yields false without an exception.
                return (cmd.ExecuteNonQuery() > 0);
            }
        }

        /// <summary>
        /// Updates each poco with one prepared command and returns how many updates changed at
        /// least one row; pocos without a matching row are not counted.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public int Update(IEnumerable<BelegPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [Beleg] Set [Alphaschein_Id]=?, [Agenda_Id]=?, [Gutschrift_Id]=?, [Rechnung_Id]=?, [Tageslieferschein_Id]=?, [Rueckruf_Id]=?, [Evidenz_Id]=?, [FibuExport_Id]=?, [Bezeichnung]=?, [Belegdatum]=?, [Bemerkung]=?, [Zeitpunkt]=?, [ArchiveNode_Id]=?, [IsDeleted]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Agenda_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Rueckruf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Evidenz_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[FibuExport_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Belegdatum]", OleDbType.Date);
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[ArchiveNode_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[IsDeleted]", OleDbType.Boolean);
                // As in the single-row Update, [Id] comes last to bind to the WHERE marker.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // Each poco is an independent statement; a failure midway leaves earlier updates
                // applied unless a caller-side transaction undoes them.
                foreach (BelegPoco poco in pocos)
                {
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Agenda_Id]"].Value = (object)poco.Agenda?.Id ?? DBNull.Value;
                    cmd.Parameters["[Gutschrift_Id]"].Value = (object)poco.Gutschrift?.Id ?? DBNull.Value;
                    cmd.Parameters["[Rechnung_Id]"].Value = (object)poco.Rechnung?.Id ?? DBNull.Value;
                    cmd.Parameters["[Tageslieferschein_Id]"].Value = (object)poco.Tageslieferschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[Rueckruf_Id]"].Value = (object)poco.Rueckruf?.Id ?? DBNull.Value;
                    cmd.Parameters["[Evidenz_Id]"].Value = (object)poco.Evidenz?.Id ?? DBNull.Value;
                    cmd.Parameters["[FibuExport_Id]"].Value = (object)poco.FibuExport?.Id ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[Belegdatum]"].Value = poco.Belegdatum;
                    cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
                    cmd.Parameters["[Zeitpunkt]"].Value = poco.Zeitpunkt;
                    cmd.Parameters["[ArchiveNode_Id]"].Value = (object)poco.ArchiveNode?.Id ?? DBNull.Value;
                    cmd.Parameters["[IsDeleted]"].Value = poco.IsDeleted;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // ExecuteNonQuery returns the affected row count; only a positive count raises
                    // the result.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the row with poco.Id; a missing row is not reported.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public void Delete(BelegPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Beleg]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // The affected row count is discarded, so callers cannot tell whether a row was
                // removed.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes each poco's row with one prepared command and returns how many deletions removed
        /// at least one row.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public int Delete(IEnumerable<BelegPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Beleg]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (BelegPoco poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Ids with no row add nothing, so the result can be below the number of pocos.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        result += 1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes every row of [Beleg] in one statement.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Code Gen.")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="Code Gen.")]
        public void DeleteAll()
        {
            // With no WHERE clause there are no parameters to add before Prepare.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [Beleg]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the list it receives unchanged, whatever includeRelations is.
        /// </summary>
        private List<BelegPoco> ReadAllFromCmdPostProcessRelations(List<BelegPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Finds rows with an exact Bezeichnung, a Belegdatum limited by von and bis, and the given
        /// archive node, newest Belegdatum first, without relation columns.
        /// </summary>
        public ICollection<BelegPoco> FindByBezeichnungPeriodNode(string bezeichnung, DateTime von, DateTime bis, ArchiveNodePoco node)
        {
            var whereClause = new WhereClause();
            // Each AddCNFClause call adds one condition of the WHERE clause, paired with a
            // callback that adds the parameter for its '?' marker.
            whereClause.AddCNFClause("[Bezeichnung] = ?", collection =>
            {
                // The parameter name here is unbracketed; only order matters to the positional
                // marker.
                collection.Add("Bezeichnung", OleDbType.VarChar).Value = bezeichnung;
            });
            // [Belegdatum] is passed as both start and end column, so the single date is tested
            // against the von and bis bounds.
            whereClause.AddCNFClauseDateTimeRangeOverlap(                
                "[Belegdatum]", false,
                "[Belegdatum]", false,
                von, true, bis, true);

            // node.Id is read inside the callback, so node must be non-null by the time the
            // parameters are added.
            whereClause.AddCNFClause("[ArchiveNode_Id] = ?", collection =>
            {
                collection.Add("ArchiveNode_Id", OleDbType.Integer).Value = node.Id;
            });

            // The generated text is placed between the FROM text and the ORDER BY clause below.
            var whereClauseSql = whereClause.GenerateSQL();

            // The WHERE columns are not alias-qualified, so they resolve against the single table
            // from SelectTables(false).
            var sql = @"Select " + SelectColumns(false) + " FROM " + SelectTables(false) + @"
" + whereClauseSql + @"
ORDER BY Belegdatum DESC";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                // Parameters go onto the command after it is built from the final SQL, in the
                // order whereClause holds them.
                whereClause.AddParameters(cmd);
                // The two-argument ReadAllFromCmd overload is used, with includeRelations false as
                // in the SELECT list above.
                return ReadAllFromCmd(cmd, false);
            }
        }

        /// <summary>
        /// Loads every row together with a type, value, amount, position count, approval remark and
        /// approval time taken from the linked document, sorted in memory by date then name.
        /// </summary>
        public ICollection<BelegPoco> ReadAllEager()
        {            
            // Five SELECTs joined by UNION: one per document table linked through Alphaschein_Id,
            // Tageslieferschein_Id, Gutschrift_Id or Rechnung_Id, plus rows with none of these
            // four links; every branch returns the 15 standard columns followed by the same six
            // extra columns.
            var sql = @"
Select " + SelectColumns(false) + @", j.Typ as Typ,  j.Wert as Wert, j.Menge as Menge, j.Pos as Positionen, j.FreigabeBemerkung as FreigabeBemerkung,
j.FreigegebenAm
From " + SelectTables(false) + @"
join Alphaschein j on " + TableQualifier + @".[Alphaschein_Id] = j.[Id]
UNION
Select " + SelectColumns(false) + @", j.Typ as Typ, j.Wert as Wert, NULL as Menge, NULL as Positionen, j.FreigabeBemerkung as FreigabeBemerkung,
j.FreigegebenAm
From " + SelectTables(false) + @"
join Tageslieferschein j on " + TableQualifier + @".[Tageslieferschein_Id] = j.[Id]
UNION
Select " + SelectColumns(false) + @", j.Typ as Typ, j.Wert as Wert, NULL as Menge, NULL as Positionen, a.FreigabeBemerkung as FreigabeBemerkung,
a.FreigegebenAm
From " + SelectTables(false) + @"
join Gutschrift j on " + TableQualifier + @".[Gutschrift_Id] = j.[Id]
join Alphaschein a on j.[Id] = a.[Gutschrift_Id]
UNION
Select " + SelectColumns(false) + @", j.Typ as Typ, j.Wert as Wert, NULL as Menge, NULL as Positionen, j.FreigabeBemerkung as FreigabeBemerkung,
j.FreigegebenAm
From " + SelectTables(false) + @"
join Rechnung j on " + TableQualifier + @".[Rechnung_Id] = j.[Id]
UNION
Select " + SelectColumns(false) + @", NULL as Typ, NULL as Wert, NULL as Menge, NULL as Positionen, Bemerkung as FreigabeBemerkung, NULL as FreigegebenAm
From " + SelectTables(false) + @"
WHERE " + TableQualifier + @".[Alphaschein_Id] IS NULL 
AND " + TableQualifier + @".[Tageslieferschein_Id] IS NULL
AND " + TableQualifier + @".[Gutschrift_Id] IS NULL
AND " + TableQualifier + @".[Rechnung_Id] IS NULL
";

            // The SQL has no ORDER BY, so the row order seen by the callback is unspecified;
            // sorting happens after reading.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                // With DefaultSelectOrdinals the base index passed as _ is 14, so the six extra
                // columns are read at 15 to 20: Typ, Wert, Menge, Positionen, FreigabeBemerkung,
                // FreigegebenAm.
                return ReadAllFromCmd(cmd, false, DefaultSelectOrdinals, (reader, poco, _) =>
                    {
                        // Typ is kept local and cast below to the enum of whichever relation is
                        // present.
                        var typ = reader.CheckForDBNull<int?>(_ + 1);

                        // Branches without an amount or position count select NULL there, which
                        // these nullable reads take as null.
                        poco.BelegWert = reader.CheckForDBNull<decimal?>(_ + 2);
                        poco.BelegMenge = reader.CheckForDBNull<decimal?>(_ + 3);
                        poco.AnzahlPositionen = reader.CheckForDBNull<int?>(_ + 4);
                        // Replaces the Bemerkung read from the standard columns with column 19:
                        // the document's approval remark, or the row's own Bemerkung for rows with
                        // no document link.
                        poco.Bemerkung = reader.CheckForDBNull<string>(_ + 5);
                        var freigegebenAm = reader.CheckForDBNull<DateTime?>(_ + 6);

                        // The first non-null relation decides the branch; ReaderToPoco nulled each
                        // relation whose key column was NULL, and rows with none of the four links
                        // reach no branch.
                        if (poco.Alphaschein != null)
                        {
                            // typ.Value throws InvalidOperationException if Typ is NULL in a
                            // joined row.
                            poco.Alphaschein.Typ = (AlphascheinTyp)typ.Value;
                            poco.Alphaschein.Belegnummer = poco.Bezeichnung;
                            poco.Alphaschein.FreigegebenAm = freigegebenAm;
                            // RekoFreigegeben is true exactly when an approval time came back, in
                            // each of the four branches.
                            poco.RekoFreigegeben = freigegebenAm.HasValue;
                        }
                        else if (poco.Tageslieferschein != null)
                        {
                            // Same mapping as the Alphaschein branch, with TageslieferscheinTyp.
                            poco.Tageslieferschein.Typ = (TageslieferscheinTyp)typ.Value;
                            poco.Tageslieferschein.Belegnummer = poco.Bezeichnung;
                            poco.Tageslieferschein.FreigegebenAm = freigegebenAm;
                            poco.RekoFreigegeben = freigegebenAm.HasValue;
                        }
                        else if (poco.Gutschrift != null)
                        {
                            // For this branch Typ and Wert come from Gutschrift, while the remark
                            // and approval time come from the Alphaschein whose [Gutschrift_Id]
                            // points at it.
                            poco.Gutschrift.Typ = (GutschriftTyp)typ.Value;
                            poco.Gutschrift.Belegnummer = poco.Bezeichnung;
                            // A new AlphascheinPoco carries only the approval time; no Id or other
                            // field of that Alphaschein is set.
                            poco.Gutschrift.Alphaschein = new AlphascheinPoco { FreigegebenAm = freigegebenAm};
                            poco.RekoFreigegeben = freigegebenAm.HasValue;
                        }
                        else if (poco.Rechnung != null)
                        {
                            // Same mapping as the Alphaschein branch, with RechnungTyp.
                            poco.Rechnung.Typ = (RechnungTyp)typ.Value;
                            poco.Rechnung.Belegnummer = poco.Bezeichnung;
                            poco.Rechnung.FreigegebenAm = freigegebenAm;
                            poco.RekoFreigegeben = freigegebenAm.HasValue;
                        }
                    })
                    .OrderByDescending(b => b.Belegdatum)
                    .ThenBy(b => b.Bezeichnung)
                    .ToList();
            }
        }
    }
}
