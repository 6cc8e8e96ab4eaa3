/*
 * Reads and writes rows of the KonditionStaffel table through OleDb commands from an injected
 * factory, and maps each row to a KonditionStaffelPoco whose three foreign keys are held as
 * key-only references. Read paths build "Select ... From ..." text, sometimes with a WHERE on one
 * key column, and pass the command to ReadAllFromCmd. ReadAllFromCmd walks the reader and calls
 * ReaderToPoco for each row, using fixed column ordinals 0 to 9. Write paths use positional '?'
 * placeholders, so parameters are added in the exact column order of the SQL text. Batch variants
 * prepare one command and reassign its values for each item, and Insert writes the
 * server-generated Id back into each poco.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using Obleza.DB;
using Obleza.DB.DAO;
using System.Linq;
using System.Data;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL {
///<summary>
/// <para>Tabellendaten-Zugriffsobjekt für die Tabelle (auch View) "[KonditionStaffel]".</para>
/// <para>Die Klasse ist abgeleitet von DaoBaseRange&lt;KonditionStaffelPoco&gt;, die wiederum
/// das IQueryRangeDataAccess&lt;KonditionStaffelPoco&gt; implementiert.
/// IQueryRangeDataAccess, definiert: IReadDataAccess, IWriteDataAccess, IQueryDataAccess,
/// IDataAccess mit:</para>
/// <code>
///     IReadDataAccess:  ReadAll, ReadFirst, ReadSingle, FindOneByKey, FindByKey
///     IWriteDataAccess: Insert, Update, Delete
///     IQueryDataAccess: Count, Any
///     IRangeReadDataAccess (nur DaoBaseRange): ReadFirstN
/// </code>
/// </summary>
public sealed class KonditionStaffelDao : DaoBaseRange<KonditionStaffelPoco, KonditionStaffelDao.ColumnOrdinals>
    , IKonditionStaffelDao, IResetData  {
        #region Felder
        /// <summary>Name der Tabelle.</summary>
        private const string _table = "[KonditionStaffel]";

        /// <summary>Alias der Tabelle in einer JOIN-Abfrage (SELECT .. FROM .. JOIN .. ON).</summary>
        private readonly string _tableQualifier;

        /// <summary>
        /// Holds the FROM part for aliased queries, built in the constructor as the table name
        /// followed by the alias, e.g. "[KonditionStaffel] a".
        /// </summary>
        private readonly string _joinedSelectTables;

        /// <summary>Spaltenliste für SELECT (alles außer Blob-, Blob2-, CLOB-Felder).</summary>
        private const string _defaultSelectColumns = @"[Id], [ZuKPKondition_Id], [ZuMGKondition_Id], [Staffelmenge], [Staffelwert], [FaktorRabatt], [FixPreis], [PreisZuschuss], [NaturalrabattMenge], [ZuAktionenSession_Id]";

        /// <summary>Spaltenliste für SELECT mit Tabellenalias (alles außer Blob-, Blob2-, CLOB-Felder).</summary>
        private readonly string _joinedSelectColumns;

        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Size of the chunks DoFindByKey splits its keys into; each key in a chunk still gets its
        /// own query.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Factory for every command this class runs; it is set once in the constructor and is
        /// never null afterwards.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        #endregion Felder

        #region constructor(s)
        /// <summary>Default-Konstruktor, initialisiert die Felder.</summary>
        /// <param name="oleDbCmdFactory">Instanz einer OleDb-Command-Factory-Klasse.</param>
        public KonditionStaffelDao(IOleDbCommandFactorySingleDS oleDbCmdFactory) {
            // A null factory fails here with ArgumentNullException, so no later method has to
            // check for it.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");

            // SQL-Bestandteile und Metadaten initialisieren:
            _tableQualifier = string.Intern("a");
            // TableQualifier reads _tableQualifier, so the line above must run first; otherwise
            // this string and the column list below would be built with a null alias.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Prefixes every opening bracket with the alias, turning "[Id], [ZuKPKondition_Id],
            // ..." into "a.[Id], a.[ZuKPKondition_Id], ...", so the column list stays unambiguous
            // in a joined query.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

            // No delegate is supplied for joined columns; ReadAllFromCmd calls it only when
            // GetJoinedOrdinals returns a value.
            JoinedSelectReading = null;
        }
        #endregion constructor(s)
        #region IDaoPoco

        /// <summary>[cref="IDaoPoco.Table"]</summary>
        public override string Table {
            // Bracketed table name, used as is in the FROM part and in the joined table string.
            get { return _table; }
        }

        /// <summary>[cref="IDaoPoco.TableQualifier"]</summary>
        public override string TableQualifier {
            // The alias "a" that WHERE clauses in the FindBy methods put before their key column.
            get { return _tableQualifier; }
        }

        /// <summary>[cref="IDaoPoco.JoinedSelectTables"]</summary>
        public override string JoinedSelectTables {
            // Table name plus alias, suitable for a FROM clause that the aliased WHERE conditions
            // can resolve against.
            get { return _joinedSelectTables; }
        }

        /// <summary>[cref="IDaoPoco.DefaultSelectColumns"]</summary>
        public override string DefaultSelectColumns {
           // Unaliased column list; its order must match the ordinals 0 to 9 in
           // _defaultSelectColumnsOrdinals.
           get { return _defaultSelectColumns; }
        }

        /// <summary>[cref="IDaoPoco.JoinedSelectColumns"]</summary>
        public override string JoinedSelectColumns {
            // Same columns as DefaultSelectColumns, each carrying the "a." prefix.
            get { return _joinedSelectColumns; }
        }

        #region Parameter-Methoden
        /// <summary>
        /// Adds an Integer parameter named after the column unless another name is given, and
        /// returns it so the caller can set Value; OleDb binds by position, so the order of calls
        /// must match the placeholders.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); 
        }

        /// <summary>
        /// Integer parameter for the first Kondition foreign key, named "[ZuKPKondition_Id]" by
        /// default.
        /// </summary>
        internal static OleDbParameter AddZuKPKondition_Id(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[ZuKPKondition_Id]", OleDbType.Integer); 
        }

        /// <summary>
        /// Integer parameter for the second Kondition foreign key, named "[ZuMGKondition_Id]" by
        /// default.
        /// </summary>
        internal static OleDbParameter AddZuMGKondition_Id(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[ZuMGKondition_Id]", OleDbType.Integer); 
        }

        /// <summary>
        /// Integer parameter for the tier quantity column.
        /// </summary>
        internal static OleDbParameter AddStaffelmenge(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[Staffelmenge]", OleDbType.Integer); 
        }

        /// <summary>
        /// Decimal with precision 15 and scale 2, the same settings Insert and Update use for this
        /// column, e.g. values up to 13 integer digits with two decimals such as 1234.50.
        /// </summary>
        internal static OleDbParameter AddStaffelwert(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(new OleDbParameter(paramName ?? "[Staffelwert]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
        }

        /// <summary>
        /// Precision 5 with scale 5 leaves no integer digits, so only values below 1 such as
        /// 0.12345 fit the declared type.
        /// </summary>
        internal static OleDbParameter AddFaktorRabatt(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(new OleDbParameter(paramName ?? "[FaktorRabatt]", OleDbType.Decimal, /*size*/5) {Precision=5, Scale=5});
        }

        /// <summary>
        /// Decimal with precision 15 and scale 2, matching the settings in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddFixPreis(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(new OleDbParameter(paramName ?? "[FixPreis]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
        }

        /// <summary>
        /// Decimal with precision 15 and scale 2, matching the settings in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddPreisZuschuss(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(new OleDbParameter(paramName ?? "[PreisZuschuss]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
        }

        /// <summary>
        /// Integer parameter for the natural-discount quantity column.
        /// </summary>
        internal static OleDbParameter AddNaturalrabattMenge(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[NaturalrabattMenge]", OleDbType.Integer); 
        }

        /// <summary>
        /// Integer parameter for the session foreign key column.
        /// </summary>
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null) {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer); 
        }
        #endregion Parameter-Methoden
        #endregion IDaoPoco

        #region DaoBaseNotify, DaoBase
        /// <summary>[cref="Obleza.DB.DAO.DaoBase.DefaultSelectOrdinals"]</summary>
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        /// <summary>[cref="Obleza.DB.DAO.DaoBase.DefaultSelectMaxOrdinal"]</summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        /// <summary>[cref="Obleza.DB.DAO.DaoBase.DefaultJoinedSelectMaxOrdinal"]</summary>
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        /// <summary>Vorbelegte Spaltenordinals für SELECT mit angegebenen Spaltennamen
        /// für DefaultSelectColumns.
        /// Sollten z.B. selektierte Spaltennamen in ReaderToPoco() über reader.GetOrdinal()
        /// ermittelt jedoch im Code neben den Ordinals direkt im Reader-Zugriff verwendet werden,
        /// so deklariert man die Ordinals entsprechend konstant-vorbelegt mit:</summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals {
                Id = 0,
                ZuKPKondition_Id = 1,
                ZuMGKondition_Id = 2,
                Staffelmenge = 3,
                Staffelwert = 4,
                FaktorRabatt = 5,
                FixPreis = 6,
                PreisZuschuss = 7,
                NaturalrabattMenge = 8,
                ZuAktionenSession_Id = 9
            };

        /// <summary>
        /// Optional callback for reading joined columns; its IntPtr argument is the value
        /// GetJoinedOrdinals returns. It is set to null in the constructor.
        /// </summary>
        public Action<OleDbDataReader, KonditionStaffelPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Reports the largest ordinal of the given set through maxOrdinal and returns no joined
        /// ordinals, whatever includeRelations is, so ReadAllFromCmd skips the joined-column
        /// callback.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal) {
            // With the default ordinals 0 to 9 this yields 9; any columns a custom reader handles
            // would follow after that index.
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        #endregion DaoBase

        #region DAO-Methoden, spezifische

        /// <summary>[cref="DaoBase.DoReadAll()"]</summary>
        protected override ICollection<KonditionStaffelPoco> DoReadAll(bool includeRelations) {
            // SelectColumns and SelectTables pick the column and table lists based on
            // includeRelations; the command is disposed after the read completes.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations))) { // KonditionStaffelPoco
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>Gibt genau einen Eintrag anhand des primaryKey-Arguments zurück.</summary>
        /// <param name="poco">Instanz, dessen Primärschlüsselwerte für die Suche verwendet werden.</param>
        /// <param name="includeRelations">True, verknüpfte Objekte mit abholen, False ohne verknüpfte Objekte.</param>
        public override KonditionStaffelPoco FindOneByKey(KonditionStaffelPoco poco, bool includeRelations = true) {
            // The WHERE clause names the column through the alias "a", so it relies on the FROM
            // part declaring that alias.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?")) {
                // The only placeholder is the key, so a single parameter is enough; only poco.Id
                // is used and the other fields of the argument are ignored.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                // SingleOrDefault gives null when no row has this Id and throws
                // InvalidOperationException if more than one row comes back.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>[cref="DaoBase.DoFindByKey(IEnumerable&lt;TPk&gt;, bool)"]</summary>
        protected override ICollection<KonditionStaffelPoco> DoFindByKey(IEnumerable<KonditionStaffelPoco> primaryKeys, bool includeRelations) {
            // The result has one entry per input key in input order, with null for keys that found
            // no row, because each lookup returns FindOneByKey's result unchanged.
            List<KonditionStaffelPoco> result = new List<KonditionStaffelPoco>();
            // Batch splits the keys into chunks of _findByKeyBatchSize, e.g. 1200 keys become
            // chunks of 500, 500 and 200, but the chunks do not reduce the number of queries.
            foreach (var pList in primaryKeys.Batch(_findByKeyBatchSize)) {
                foreach (var p in pList) {
                    // One database round trip for each key.
                    result.Add(FindOneByKey(p, includeRelations));
                }
            }
            return result; 
        }

        /// <summary>
        /// Lädt alle Entities, Navigation-Properties nur, wenn includeRelations übergeben wird.
        /// </summary>
        /// <param name="foreignKey">Instanz des Fremdschlüsseltyps (Relation),</param>
        /// <param name="includeRelations">True, verknüpfte Objekte mit abholen, False ohne verknüpfte Objekte.</param>
        /// <returns>[cref="IQueryDataAccess.FindByKey(KonditionStaffelPoco, bool)"]</returns>
        public ICollection<KonditionStaffelPoco> FindByFKeyZuKPKondition(KonditionPoco foreignKey, bool includeRelations) {
            // A temporary poco carries the foreign key, so the parameter value below comes from
            // its navigation property.
            var primaryKeys = new KonditionStaffelPoco { ZuKPKondition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuKPKondition_Id]=?")) {
                // A null foreign key is sent as DBNull, and "= NULL" matches no rows under
                // standard SQL comparison, so a null argument gives an empty collection rather
                // than the rows whose column is NULL.
                cmd.Parameters.Add("[ZuKPKondition_Id]", OleDbType.Integer).Value = (primaryKeys.ZuKPKondition?.Id ?? (object)DBNull.Value);

                // Returns every matching row, which may be an empty collection.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Lädt alle Entities, Navigation-Properties nur, wenn includeRelations übergeben wird.
        /// </summary>
        /// <param name="foreignKey">Instanz des Fremdschlüsseltyps (Relation),</param>
        /// <param name="includeRelations">True, verknüpfte Objekte mit abholen, False ohne verknüpfte Objekte.</param>
        /// <returns>[cref="IQueryDataAccess.FindByKey(KonditionStaffelPoco, bool)"]</returns>
        public ICollection<KonditionStaffelPoco> FindByFKeyZuMGKondition(KonditionPoco foreignKey, bool includeRelations) {
            // Same pattern as FindByFKeyZuKPKondition, filtering on the second Kondition key
            // instead.
            var primaryKeys = new KonditionStaffelPoco { ZuMGKondition = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuMGKondition_Id]=?")) {
                // A null foreign key becomes DBNull; under standard NULL comparison the query then
                // returns no rows.
                cmd.Parameters.Add("[ZuMGKondition_Id]", OleDbType.Integer).Value = (primaryKeys.ZuMGKondition?.Id ?? (object)DBNull.Value);

                // Returns every row whose second Kondition key equals the argument's Id.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Lädt alle Entities, Navigation-Properties nur, wenn includeRelations übergeben wird.
        /// </summary>
        /// <param name="foreignKey">Instanz des Fremdschlüsseltyps (Relation),</param>
        /// <param name="includeRelations">True, verknüpfte Objekte mit abholen, False ohne verknüpfte Objekte.</param>
        /// <returns>[cref="IQueryDataAccess.FindByKey(KonditionStaffelPoco, bool)"]</returns>
        public ICollection<KonditionStaffelPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations) {
            // Same pattern for the session foreign key.
            var primaryKeys = new KonditionStaffelPoco { ZuAktionenSession = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuAktionenSession_Id]=?")) {
                // As in the other FindBy methods, a null argument leads to a comparison with NULL
                // that matches nothing.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (primaryKeys.ZuAktionenSession?.Id ?? (object)DBNull.Value);

                // Returns every row linked to the given session.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #region C-UD
        #region C / Insert
        /// <summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Insert(TPoco)"]</summary>
        public void Insert(KonditionStaffelPoco poco) {
            // The Id column is not inserted; OUTPUT INSERTED.[Id] makes the statement return the
            // value the server generated, which the reader below picks up.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [KonditionStaffel]([ZuKPKondition_Id], [ZuMGKondition_Id], [Staffelmenge], [Staffelwert], [FaktorRabatt], [FixPreis], [PreisZuschuss], [NaturalrabattMenge], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)")) {
                // Parameters must be added in the same order as the column list because OleDb
                // binds '?' placeholders by position, not by name.
                cmd.Parameters.Add("[ZuKPKondition_Id]", OleDbType.Integer).Value = (poco.ZuKPKondition?.Id ?? (object)DBNull.Value);
                cmd.Parameters.Add("[ZuMGKondition_Id]", OleDbType.Integer).Value = (poco.ZuMGKondition?.Id ?? (object)DBNull.Value);
                // Null nullable values become DBNull.Value, which OleDb sends as SQL NULL.
                cmd.Parameters.Add("[Staffelmenge]", OleDbType.Integer).Value = (poco.Staffelmenge ?? (object)DBNull.Value);
                cmd.Parameters.Add(new OleDbParameter("[Staffelwert]", OleDbType.Decimal, /*size*/15) {Value = (poco.Staffelwert ?? (object)DBNull.Value), Precision=15, Scale=2});
                // Precision 5 with scale 5 means a FaktorRabatt of 1 or more does not fit the
                // declared type.
                cmd.Parameters.Add(new OleDbParameter("[FaktorRabatt]", OleDbType.Decimal, /*size*/5) {Value = (poco.FaktorRabatt ?? (object)DBNull.Value), Precision=5, Scale=5});
                cmd.Parameters.Add(new OleDbParameter("[FixPreis]", OleDbType.Decimal, /*size*/15) {Value = (poco.FixPreis ?? (object)DBNull.Value), Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[PreisZuschuss]", OleDbType.Decimal, /*size*/15) {Value = (poco.PreisZuschuss ?? (object)DBNull.Value), Precision=15, Scale=2});
                cmd.Parameters.Add("[NaturalrabattMenge]", OleDbType.Integer).Value = (poco.NaturalrabattMenge ?? (object)DBNull.Value);
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (poco.ZuAktionenSession?.Id ?? (object)DBNull.Value);

                // Marks the text as a plain SQL statement before preparing it.
                cmd.CommandType = CommandType.Text;
                // Prepares the statement with the parameter types and sizes set above.
                cmd.Prepare();
                // The OUTPUT clause makes the insert return a row set, so it is run with
                // ExecuteReader instead of ExecuteNonQuery.
                using (var reader = cmd.ExecuteReader()) {
                    // The single output row holds the new Id in column 0; if no row came back,
                    // GetInt32 would throw.
                    reader.Read();
                    // Writes the generated key back so the caller can use the poco for later
                    // Update or Delete calls.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Insert(IEnumerable&lt;TPoco&gt;)"]</summary>
        public int Insert(IEnumerable<KonditionStaffelPoco> pocos) {
            // Counts the items processed; an empty sequence returns 0 without executing anything.
            int result = 0;
            // Same SQL as the single-item Insert, prepared once and executed once per item.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [KonditionStaffel]([ZuKPKondition_Id], [ZuMGKondition_Id], [Staffelmenge], [Staffelwert], [FaktorRabatt], [FixPreis], [PreisZuschuss], [NaturalrabattMenge], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)")) {
                // Parameters are created without values here and are filled per item below; their
                // order has to match the placeholders.
                cmd.Parameters.Add("[ZuKPKondition_Id]", OleDbType.Integer); //[ZuKPKondition_Id]
                cmd.Parameters.Add("[ZuMGKondition_Id]", OleDbType.Integer); //[ZuMGKondition_Id]
                cmd.Parameters.Add("[Staffelmenge]", OleDbType.Integer); //[Staffelmenge]
                // Decimal parameters keep the same precision and scale as in the single-item
                // Insert.
                cmd.Parameters.Add(new OleDbParameter("[Staffelwert]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[FaktorRabatt]", OleDbType.Decimal, /*size*/5) {Precision=5, Scale=5});
                cmd.Parameters.Add(new OleDbParameter("[FixPreis]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[PreisZuschuss]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add("[NaturalrabattMenge]", OleDbType.Integer); //[NaturalrabattMenge]
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer); //[ZuAktionenSession_Id]

                cmd.CommandType = CommandType.Text;
                // Prepared before the loop, so each iteration only rebinds values.
                cmd.Prepare();
                // One round trip per poco; this method opens no transaction, so a failure partway
                // leaves earlier items inserted and already updated with their Ids.
                foreach (var poco in pocos) {
                    // Values are looked up by the names given above; the names only serve this
                    // lookup, while binding still follows the order in which the parameters were
                    // added.
                    cmd.Parameters["[ZuKPKondition_Id]"].Value = (poco.ZuKPKondition?.Id ?? (object)DBNull.Value); //[ZuKPKondition_Id]
                    cmd.Parameters["[ZuMGKondition_Id]"].Value = (poco.ZuMGKondition?.Id ?? (object)DBNull.Value); //[ZuMGKondition_Id]
                    cmd.Parameters["[Staffelmenge]"].Value = (poco.Staffelmenge ?? (object)DBNull.Value); //[Staffelmenge]
                    cmd.Parameters["[Staffelwert]"].Value = (poco.Staffelwert ?? (object)DBNull.Value);
                    cmd.Parameters["[FaktorRabatt]"].Value = (poco.FaktorRabatt ?? (object)DBNull.Value);
                    cmd.Parameters["[FixPreis]"].Value = (poco.FixPreis ?? (object)DBNull.Value);
                    cmd.Parameters["[PreisZuschuss]"].Value = (poco.PreisZuschuss ?? (object)DBNull.Value);
                    cmd.Parameters["[NaturalrabattMenge]"].Value = (poco.NaturalrabattMenge ?? (object)DBNull.Value); //[NaturalrabattMenge]
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = (poco.ZuAktionenSession?.Id ?? (object)DBNull.Value); //[ZuAktionenSession_Id]

                    using (var reader = cmd.ExecuteReader()) {
                        reader.Read();
                        // Each poco receives its own generated Id before the next item runs.
                        poco.Id = reader.GetInt32(0);
                    }
                    // Incremented for every executed insert, so the result equals the number of
                    // items.
                    ++result;
                }
            }
            return result;
        }
        #endregion C / Insert
        #region U / Update
        ///<summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Update(TPoco)"]</summary>
        public bool Update(KonditionStaffelPoco poco) {
            // Sets all columns except Id; the Id placeholder comes last, in the WHERE clause.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [KonditionStaffel] Set [ZuKPKondition_Id]=?, [ZuMGKondition_Id]=?, [Staffelmenge]=?, [Staffelwert]=?, [FaktorRabatt]=?, [FixPreis]=?, [PreisZuschuss]=?, [NaturalrabattMenge]=?, [ZuAktionenSession_Id]=?\r\n  Where [Id]=?")) {
                // Parameter order follows the SET list and then the WHERE key, since OleDb binds
                // by position.
                cmd.Parameters.Add("[ZuKPKondition_Id]", OleDbType.Integer).Value = (poco.ZuKPKondition?.Id ?? (object)DBNull.Value);
                cmd.Parameters.Add("[ZuMGKondition_Id]", OleDbType.Integer).Value = (poco.ZuMGKondition?.Id ?? (object)DBNull.Value);
                cmd.Parameters.Add("[Staffelmenge]", OleDbType.Integer).Value = (poco.Staffelmenge ?? (object)DBNull.Value);
                cmd.Parameters.Add(new OleDbParameter("[Staffelwert]", OleDbType.Decimal, /*size*/15) {Value = (poco.Staffelwert ?? (object)DBNull.Value), Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[FaktorRabatt]", OleDbType.Decimal, /*size*/5) {Value = (poco.FaktorRabatt ?? (object)DBNull.Value), Precision=5, Scale=5});
                cmd.Parameters.Add(new OleDbParameter("[FixPreis]", OleDbType.Decimal, /*size*/15) {Value = (poco.FixPreis ?? (object)DBNull.Value), Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[PreisZuschuss]", OleDbType.Decimal, /*size*/15) {Value = (poco.PreisZuschuss ?? (object)DBNull.Value), Precision=15, Scale=2});
                cmd.Parameters.Add("[NaturalrabattMenge]", OleDbType.Integer).Value = (poco.NaturalrabattMenge ?? (object)DBNull.Value);
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (poco.ZuAktionenSession?.Id ?? (object)DBNull.Value);

                // Added after all SET parameters to line up with the final placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // True only if a row with this Id existed; an Id with no matching row gives false,
                // not an exception.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        ///<summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Update(IEnumerable&lt;TPoco&gt;)"]</summary>
        public int Update(IEnumerable<KonditionStaffelPoco> pocos) {
            // Counts only the items whose Id matched a row, so it can be lower than the number of
            // items.
            int result = 0;
            // Same statement as the single-item Update, prepared once for all items.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [KonditionStaffel] Set [ZuKPKondition_Id]=?, [ZuMGKondition_Id]=?, [Staffelmenge]=?, [Staffelwert]=?, [FaktorRabatt]=?, [FixPreis]=?, [PreisZuschuss]=?, [NaturalrabattMenge]=?, [ZuAktionenSession_Id]=?\r\n  Where [Id]=?")) {
                cmd.Parameters.Add("[ZuKPKondition_Id]", OleDbType.Integer); //[ZuKPKondition_Id]
                cmd.Parameters.Add("[ZuMGKondition_Id]", OleDbType.Integer); //[ZuMGKondition_Id]
                cmd.Parameters.Add("[Staffelmenge]", OleDbType.Integer); //[Staffelmenge]
                cmd.Parameters.Add(new OleDbParameter("[Staffelwert]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[FaktorRabatt]", OleDbType.Decimal, /*size*/5) {Precision=5, Scale=5});
                cmd.Parameters.Add(new OleDbParameter("[FixPreis]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add(new OleDbParameter("[PreisZuschuss]", OleDbType.Decimal, /*size*/15) {Precision=15, Scale=2});
                cmd.Parameters.Add("[NaturalrabattMenge]", OleDbType.Integer); //[NaturalrabattMenge]
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer); //[ZuAktionenSession_Id]
                // The key parameter is added last to match the WHERE placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // One execution per poco with freshly assigned values; an empty sequence returns
                // 0.
                foreach (var poco in pocos) {
                    cmd.Parameters["[ZuKPKondition_Id]"].Value = (poco.ZuKPKondition?.Id ?? (object)DBNull.Value); //[ZuKPKondition_Id]
                    cmd.Parameters["[ZuMGKondition_Id]"].Value = (poco.ZuMGKondition?.Id ?? (object)DBNull.Value); //[ZuMGKondition_Id]
                    cmd.Parameters["[Staffelmenge]"].Value = (poco.Staffelmenge ?? (object)DBNull.Value); //[Staffelmenge]
                    cmd.Parameters["[Staffelwert]"].Value = (poco.Staffelwert ?? (object)DBNull.Value);
                    cmd.Parameters["[FaktorRabatt]"].Value = (poco.FaktorRabatt ?? (object)DBNull.Value);
                    cmd.Parameters["[FixPreis]"].Value = (poco.FixPreis ?? (object)DBNull.Value);
                    cmd.Parameters["[PreisZuschuss]"].Value = (poco.PreisZuschuss ?? (object)DBNull.Value);
                    cmd.Parameters["[NaturalrabattMenge]"].Value = (poco.NaturalrabattMenge ?? (object)DBNull.Value); //[NaturalrabattMenge]
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = (poco.ZuAktionenSession?.Id ?? (object)DBNull.Value); //[ZuAktionenSession_Id]
                    // The key must be set on every iteration; otherwise the previous item's Id
                    // would stay bound.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // Items whose Id matched no row leave the count unchanged.
                    if (cmd.ExecuteNonQuery() > 0) {
                        ++result;
                    }
                }
            }
            return result;
        }
        #endregion U / Update
        #region D / Delete

        ///<summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Delete(TPoco)"]</summary>
        public void Delete(KonditionStaffelPoco poco) {
            // Deletes by primary key only; the other fields of the poco are ignored.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [KonditionStaffel]\r\n  Where [Id]=?")) {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The affected row count is discarded, so deleting an Id that has no row passes
                // silently.
                cmd.ExecuteNonQuery();
            }
        }

        ///<summary>[cref="Obleza.DB.DAO.IWriteDataAccess.Delete(IEnumerable&lt;TPoco&gt;)"]</summary>
        public int Delete(IEnumerable<KonditionStaffelPoco> pocos) {
            // Counts only the rows actually removed.
            int result = 0;
            // Prepared once and executed once per item.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [KonditionStaffel]\r\n  Where [Id]=?")) {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos) {
                    // Rebinds the key for each item before executing.
                    cmd.Parameters["[Id]"].Value = poco.Id;

                    // Ids with no matching row do not raise the count.
                    if (cmd.ExecuteNonQuery() > 0) {
                        ++result;
                    }
                }
            }
            return result;
        }
        #endregion D / Delete
        #endregion C-UD
        #endregion DAO-Methoden, spezifisch

        /// <summary>
        /// Löscht alle Datensätze der Tabelle.
        /// </summary>
        public void DeleteAll() {
            // No WHERE clause, so every row of the table is removed.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [KonditionStaffel]")) {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hook applied to every read result; here it returns the list unchanged.
        /// </summary>
        private List<KonditionStaffelPoco> ReadAllFromCmdPostProcessRelations(List<KonditionStaffelPoco> result, bool includeRelations) {
            return result;
        }

        /// <summary>
        /// Removes every row linked to the given session and returns the number of rows deleted.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey) {
                int result = 0; 
                using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [KonditionStaffel]\r\n  Where [ZuAktionenSession_Id]=?")) {
                    // AddWithValue infers the parameter type from foreignKey.Id; a null foreignKey
                    // throws NullReferenceException before anything runs.
                    cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);

                    cmd.CommandType = CommandType.Text;
                    // Executed without Prepare; the return value is the affected row count, 0 when
                    // the session has no rows.
                    result = cmd.ExecuteNonQuery();
                }
                return result;
        }

        #region ColumnOrdinals

        /// <summary>Spaltenordinals für die Spalten der Tabelle KonditionStaffelDao</summary>
        public struct ColumnOrdinals {
    /// <summary>[cref="Id"]</summary>
    public int? Id;

    /// <summary>[cref="ZuKPKondition_Id"]</summary>
    public int? ZuKPKondition_Id;

    /// <summary>[cref="ZuMGKondition_Id"]</summary>
    public int? ZuMGKondition_Id;

    /// <summary>[cref="Staffelmenge"]</summary>
    public int? Staffelmenge;

    /// <summary>[cref="Staffelwert"]</summary>
    public int? Staffelwert;

    /// <summary>[cref="FaktorRabatt"]</summary>
    public int? FaktorRabatt;

    /// <summary>[cref="FixPreis"]</summary>
    public int? FixPreis;

    /// <summary>[cref="PreisZuschuss"]</summary>
    public int? PreisZuschuss;

    /// <summary>[cref="NaturalrabattMenge"]</summary>
    public int? NaturalrabattMenge;

    /// <summary>[cref="ZuAktionenSession_Id"]</summary>
    public int? ZuAktionenSession_Id;

            /// <summary>Liefert den größten Ordinal-Wert, -1 wenn keiner gesetzt ist.</summary>
            public int MaxOrdinal => new int?[] { Id, ZuKPKondition_Id, ZuMGKondition_Id, Staffelmenge, Staffelwert, FaktorRabatt, FixPreis, PreisZuschuss, NaturalrabattMenge, ZuAktionenSession_Id }.Max() ?? -1;

            /// <summary>Liefert den kleinsten Ordinal-Wert, -1 wenn keiner gesetzt ist.</summary>
            public int MinOrdinal => new int?[] { Id, ZuKPKondition_Id, ZuMGKondition_Id, Staffelmenge, Staffelwert, FaktorRabatt, FixPreis, PreisZuschuss, NaturalrabattMenge, ZuAktionenSession_Id }.Min() ?? -1;
        }
        #endregion ColumnOrdinals

        #region ReadAll
        /// <summary>[cref="Obleza.DB.DAO.DaoBase.ReadAllFromCmd(IDbCommand, bool, ColumnOrdinals, Action&lt;OleDbDataReader, TPoco, int&gt;)"]</summary>
        protected override List<KonditionStaffelPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations,
            ColumnOrdinals ordinals,
            Action<OleDbDataReader, KonditionStaffelPoco, int> readCustomColumns = null) {
            // Rows are collected in reader order.
            var result = new List<KonditionStaffelPoco>(); 
            // The reader is disposed when the loop ends, even if mapping throws.
            using (var reader = cmd.ExecuteReader()) {
                // maxOrdinal is passed to the custom-column callback; for the default ordinals it
                // is 9.
                var joinedReader = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (reader.Read()) {
                    // Maps the current row into a new poco based on the given ordinals.
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows that map to null are left out of the result.
                    if (poco != null) {
                        if (includeRelations && joinedReader.HasValue) {
                            // Runs only when relations are requested and GetJoinedOrdinals
                            // returned a value.
                            JoinedSelectReading(reader, poco, joinedReader.Value);
                        }
                        // Lets a caller read extra columns; with default ordinals those extra
                        // columns start after index 9.
                        readCustomColumns?.Invoke(reader, poco, maxOrdinal);
                        result.Add(poco);
                    }
                }
            }
            // The list goes through the post-processing hook before it is returned.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>[cref="Obleza.DB.DAO.DaoBase.ReaderToPoco(OleDbDataReader, ColumnOrdinals)"]</summary>
        protected override KonditionStaffelPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals) {
            // Each row gets a fresh poco; the foreign keys start as key-only stubs that are filled
            // in or cleared below.
            var result = new KonditionStaffelPoco();
            // A stub keeps the key without loading the related Kondition; it stays with its
            // default Id when the ordinal for that column is unset.
            result.ZuKPKondition = new KonditionPoco { IsKeyOnly = true }; // Entity-Referenz
            result.ZuMGKondition = new KonditionPoco { IsKeyOnly = true }; // Entity-Referenz
            result.ZuAktionenSession = new AktionenSessionPoco { IsKeyOnly = true }; // Entity-Referenz

            // Only columns that have an ordinal are read, so a partial ordinal set leaves the
            // other fields at their defaults.
            if (ordinals.Id.HasValue) {
                // GetFieldValue<int> requires a non-null integer, which suits the key column.
                result.Id = reader.GetFieldValue<int>(ordinals.Id.Value); // int
            }

            if (ordinals.ZuKPKondition_Id.HasValue && result.ZuKPKondition != null) {
                // Read as object so that SQL NULL can be told apart from a value.
                var value = reader.GetValue(ordinals.ZuKPKondition_Id.Value);
                if (value != null && value != DBNull.Value) {
                    // Unboxing with (int) works only if the provider delivers an Int32; any other
                    // numeric type throws InvalidCastException.
                    result.ZuKPKondition.Id = (int)value;
                } else {
                    // A NULL foreign key drops the stub, so callers see a null reference instead
                    // of an Id of 0.
                    result.ZuKPKondition = null;
                }
            }

            // Same handling as the first Kondition key: the value fills the stub, and NULL clears
            // it.
            if (ordinals.ZuMGKondition_Id.HasValue && result.ZuMGKondition != null) {
                var value = reader.GetValue(ordinals.ZuMGKondition_Id.Value);
                if (value != null && value != DBNull.Value) {
                    result.ZuMGKondition.Id = (int)value;
                } else {
                    // Clears the reference when the column is NULL.
                    result.ZuMGKondition = null;
                }
            }

            // Nullable columns are read through CheckForDBNull into nullable properties.
            if (ordinals.Staffelmenge.HasValue) {
                result.Staffelmenge = reader.CheckForDBNull<int?>(ordinals.Staffelmenge.Value); // int?
            }

            if (ordinals.Staffelwert.HasValue) {
                // Read as decimal? to match the Decimal parameters used when writing.
                result.Staffelwert = reader.CheckForDBNull<decimal?>(ordinals.Staffelwert.Value); // decimal?
            }

            if (ordinals.FaktorRabatt.HasValue) {
                // Read as decimal? like the other amount columns.
                result.FaktorRabatt = reader.CheckForDBNull<decimal?>(ordinals.FaktorRabatt.Value); // decimal?
            }

            if (ordinals.FixPreis.HasValue) {
                // Read as decimal? like the other amount columns.
                result.FixPreis = reader.CheckForDBNull<decimal?>(ordinals.FixPreis.Value); // decimal?
            }

            if (ordinals.PreisZuschuss.HasValue) {
                // Read as decimal? like the other amount columns.
                result.PreisZuschuss = reader.CheckForDBNull<decimal?>(ordinals.PreisZuschuss.Value); // decimal?
            }

            if (ordinals.NaturalrabattMenge.HasValue) {
                // Read as int? like Staffelmenge.
                result.NaturalrabattMenge = reader.CheckForDBNull<int?>(ordinals.NaturalrabattMenge.Value); // int?
            }

            // The session key follows the same pattern as the two Kondition keys.
            if (ordinals.ZuAktionenSession_Id.HasValue && result.ZuAktionenSession != null) {
                var value = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                if (value != null && value != DBNull.Value) {
                    result.ZuAktionenSession.Id = (int)value;
                } else {
                    // A NULL session Id leaves ZuAktionenSession null.
                    result.ZuAktionenSession = null;
                }
            }
            // Never null here, so ReadAllFromCmd adds every row it reads.
            return result;
        }
        #endregion ReadAll
    }
}
