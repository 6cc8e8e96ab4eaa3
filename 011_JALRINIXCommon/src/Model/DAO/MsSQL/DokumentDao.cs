/*
 * Maps rows of the Dokument table to DokumentPoco objects over OleDb and writes pocos back. Reads
 * use the document's own column list, optionally left-joined to the Obleza document table.
 * ColumnOrdinals records where each column sits in a result row, and GetJoinedOrdinals works out
 * where the joined Obleza columns and any caller-read custom columns begin. ReadAllFromCmd runs a
 * command, turns each row into a poco and, for joined selects, lets the Obleza DAO fill the linked
 * document. Inserts, updates and deletes bind positional ? parameters in the order of the SQL
 * text, and the two ePharm GH queries join through Beleg and the archive node tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// DAO for the Dokument table. The joined select strings and the cached Obleza ordinals are
    /// built once in the constructor and are readonly afterwards, so one instance serves every
    /// query with the same layout.
    /// </summary>
    public sealed class DokumentDao : DaoBaseRange<DokumentPoco, DokumentDao.ColumnOrdinals>, IDokumentDao, IDataAccess<DokumentPoco>, IQueryRangeDataAccess<DokumentPoco>, IQueryDataAccess<DokumentPoco>, IReadDataAccess<DokumentPoco>, IWriteDataAccess<DokumentPoco>, IResetData
    {

        #region SQL && columns

        /// <summary>
        /// Bracketed table name, used to build the join clause. Insert, Update and Delete spell it
        /// out again literally in their SQL.
        /// </summary>
        private const string _table = "[Dokument]";
        /// <summary>
        /// Alias of the document table in joined selects and Where clauses, so filters such as
        /// d.[DokumentNr] stay unambiguous when the Obleza table is joined.
        /// </summary>
        private readonly string _tableQualifier;

        /// <summary>
        /// Table clause of the joined select: Dokument aliased as d, left-joined to OblezaDokument
        /// aliased as hdok.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here defines _defaultSelectColumnsOrdinals, from DokumentNr at 0 to
        /// DownloadFehlerhaft at 18. Adding, removing or reordering a column needs the same change
        /// there, in ReaderToPoco and in the insert and update SQL.
        /// </summary>
        private const string _defaultSelectColumns = "[DokumentNr], [Beleg_Id], [Name], [Typ], [Zeitpunkt], [Seiten], [Rotation], [IstGeloescht], [IstDemo], [ReorgFlag], [DokumentDBInfoNr], [DokumentdatenId], [IstEigen], [SortOrder], [OblezaDokument_Id], [EPharmGhDocumentType], [EPharmGhDocumentRef], [EPharmGhSupplierBranch], [DownloadFehlerhaft]";
        /// <summary>
        /// Column list of the joined select: the document columns first with the d. prefix, then
        /// the Obleza columns with the hdok. prefix.
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Highest ordinal used by the default joined select, which is the last Obleza column. It
        /// is set once through the out parameter of GetJoinedOrdinals in the constructor.
        /// </summary>
        private readonly Int32 _defaultJoinedSelectMaxOrdinal;

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        private readonly IBelegDao _belegDao;
        private readonly OblezaDokumentDao _oblezaDokDao;
        /// <summary>
        /// Cached Obleza column ordinals for the default joined select. Until the constructor
        /// assigns it, its Id has no value, and GetJoinedOrdinals reads that as an empty cache.
        /// </summary>
        private readonly OblezaDokumentDao.ColumnOrdinals DefaultJoinedSelectOtherOrdinals;

        public override String Table { get { return _table; } }
        public override String TableQualifier { get { return _tableQualifier; } }
        public override String JoinedSelectTables { get { return _joinedSelectTables; } }
        public override String DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override String JoinedSelectColumns { get { return _joinedSelectColumns; } }

        #region add column OleDbParameter

        /// <summary>
        /// Each AddX helper adds a parameter typed and sized like its column, named after the
        /// column unless a name is passed. OleDb binds ? placeholders by position, so the name only
        /// serves for lookup, and the call order must follow the SQL text.
        /// </summary>
        internal static OleDbParameter AddDokumentNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DokumentNr]", OleDbType.Integer);
        }

        internal static OleDbParameter AddBeleg_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Beleg_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddName(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Name]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.VarWChar, 3);
        }

        internal static OleDbParameter AddZeitpunkt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Zeitpunkt]", OleDbType.Date);
        }

        internal static OleDbParameter AddSeiten(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Seiten]", OleDbType.Integer);
        }

        internal static OleDbParameter AddRotation(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Rotation]", OleDbType.Integer);
        }

        internal static OleDbParameter AddIstGeloescht(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstGeloescht]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddIstDemo(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstDemo]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddReorgFlag(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ReorgFlag]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddDokumentDBInfoNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DokumentDBInfoNr]", OleDbType.Integer);
        }

        internal static OleDbParameter AddDokumentdatenId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DokumentdatenId]", OleDbType.Integer);
        }

        internal static OleDbParameter AddIstEigen(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IstEigen]", OleDbType.Boolean);
        }

        internal static OleDbParameter AddSortOrder(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[SortOrder]", OleDbType.Integer);
        }

        internal static OleDbParameter AddOblezaDokument_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[OblezaDokument_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddEPharmGhDocumentType(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[EPharmGhDocumentType]", OleDbType.Integer);
        }

        internal static OleDbParameter AddEPharmGhDocumentRef(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[EPharmGhDocumentRef]", OleDbType.VarWChar, 50);
        }

        internal static OleDbParameter AddEPharmGhSupplierBranch(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[EPharmGhSupplierBranch]", OleDbType.VarWChar, 2);
        }

        internal static OleDbParameter AddDownloadFehlerhaft(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DownloadFehlerhaft]", OleDbType.Boolean);
        }

        #endregion

        /// <summary>
        /// Position of each column in a reader row. A null entry means the column is not in the
        /// select, and ReaderToPoco then leaves that property untouched.
        /// </summary>
        public struct ColumnOrdinals
        {
            public Int32? DokumentNr, Beleg_Id, Name, Typ, Zeitpunkt, Seiten, Rotation, IstGeloescht, IstDemo, ReorgFlag, DokumentDBInfoNr, DokumentdatenId, IstEigen, SortOrder, OblezaDokument_Id, EPharmGhDocumentType, EPharmGhDocumentRef, EPharmGhSupplierBranch, DownloadFehlerhaft;

            /// <summary>
            /// Max over int? ignores nulls and yields null when every entry is unset, which becomes
            /// -1. For the default ordinals MaxOrdinal is 18 and MinOrdinal is 0.
            /// </summary>
            public int MaxOrdinal { get { return new int?[] { DokumentNr, Beleg_Id, Name, Typ, Zeitpunkt, Seiten, Rotation, IstGeloescht, IstDemo, ReorgFlag, DokumentDBInfoNr, DokumentdatenId, IstEigen, SortOrder, OblezaDokument_Id, EPharmGhDocumentType, EPharmGhDocumentRef, EPharmGhSupplierBranch, DownloadFehlerhaft }.Max() ?? -1; } }
            public int MinOrdinal { get { return new int?[] { DokumentNr, Beleg_Id, Name, Typ, Zeitpunkt, Seiten, Rotation, IstGeloescht, IstDemo, ReorgFlag, DokumentDBInfoNr, DokumentdatenId, IstEigen, SortOrder, OblezaDokument_Id, EPharmGhDocumentType, EPharmGhDocumentRef, EPharmGhSupplierBranch, DownloadFehlerhaft }.Min() ?? -1; } }
        }
        /// <summary>
        /// Ordinals of the plain document select. Their maximum, 18, is also what
        /// DefaultSelectMaxOrdinal returns.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Reads the Obleza columns of a joined row into the document. ReadAllFromCmd calls it only
        /// when relations are included and GetJoinedOrdinals returned ordinals.
        /// </summary>
        public Action<OleDbDataReader, DokumentPoco, OblezaDokumentDao.ColumnOrdinals> JoinedSelectReading { get; }
        /// <summary>
        /// Matches _defaultSelectColumns position for position. The two ePharm GH queries also rely
        /// on it, because they select the same columns with a d. prefix.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            DokumentNr = 0,
            Beleg_Id = 1,
            Name = 2,
            Typ = 3,
            Zeitpunkt = 4,
            Seiten = 5,
            Rotation = 6,
            IstGeloescht = 7,
            IstDemo = 8,
            ReorgFlag = 9,
            DokumentDBInfoNr = 10,
            DokumentdatenId = 11,
            IstEigen = 12,
            SortOrder = 13,
            OblezaDokument_Id = 14,
            EPharmGhDocumentType = 15,
            EPharmGhDocumentRef = 16,
            EPharmGhSupplierBranch = 17,
            DownloadFehlerhaft = 18,
        };

        #endregion


        #region constructor

        public DokumentDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, IBelegDao belegDao, IOblezaDokumentDao oblezaDokumentDao)
        {
            // Only the command factory is checked here. The Beleg DAO is needed only by
            // FindDokumentsByFibuExport, and the Obleza DAO is dereferenced further down in this
            // constructor.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            _belegDao = belegDao;
            // The cast requires the concrete OblezaDokumentDao, because its column list, shifted
            // ordinals and reader method are used for the joined select.
            _oblezaDokDao = (OblezaDokumentDao)oblezaDokumentDao;

            _tableQualifier = String.Intern("d");

            // A left join, so documents without a linked Obleza document are still returned.
            _joinedSelectTables = String.Intern(Table + " " + TableQualifier + @"
    left join [OblezaDokument] hdok on " + TableQualifier + @".OblezaDokument_Id = hdok.Id
    ");

            // Each opening bracket gets the alias prefix, so [DokumentNr] becomes d.[DokumentNr].
            // The Obleza columns, prefixed with hdok., follow all 19 document columns, so in the
            // joined select they start at ordinal 19.
            _joinedSelectColumns = String.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".[") + @",
    " + _oblezaDokDao.DefaultSelectColumns.Replace("[", "hdok.[") + @"
    ");


            // The Obleza document ordinals for the default joined select are computed once here and
            // cached. GetJoinedOrdinals reads DefaultJoinedSelectOtherOrdinals while this
            // assignment runs, so its Id still has no value on that first call and the shifted
            // ordinals are computed. Later calls can then return the cached copy.
            DefaultJoinedSelectOtherOrdinals = GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal).Value;

            // otherOrdinals is the value GetJoinedOrdinals returned for the current select, so the
            // same lambda serves both the default ordinals and custom ones.
            JoinedSelectReading = (reader, dokZuordnung, otherOrdinals) =>
            {
                // The Obleza document is built from the left-joined columns. Rows without a linked
                // Obleza document come through with null columns, and the reader call is told to
                // check for that.
                dokZuordnung.OblezaDokument = _oblezaDokDao.ReaderToPocoCheckNull(reader, false, otherOrdinals);
            };

        }

        #endregion

        /// <summary>
        /// Returns where the joined Obleza columns sit, or null when relations are excluded.
        /// Through maxOrdinal it also gives the last ordinal taken before any custom columns.
        /// ReadAllFromCmd calls it once per command, and the constructor calls it to fill the
        /// cache.
        /// </summary>
        private OblezaDokumentDao.ColumnOrdinals? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            if (!includeRelations)
            {
                // Without relations no Obleza columns are selected, so custom columns may follow
                // directly after the document's own highest ordinal.
                maxOrdinal = ordinals.MaxOrdinal;
                return null;
            }

            // The joined Obleza document columns follow directly after the document columns, so
            // their first ordinal is one past the document's highest ordinal.
            int shiftedMaxOrdinal = ordinals.MaxOrdinal + 1;

            // The cache applies only when the caller's ordinals end where the default ones do (18,
            // so shiftedMaxOrdinal is 19) and the constructor has already filled it. Any other
            // layout gets freshly shifted ordinals.
            if (DefaultSelectOrdinals.MaxOrdinal + 1 == shiftedMaxOrdinal && DefaultJoinedSelectOtherOrdinals.Id.HasValue)
            {
                maxOrdinal = DefaultJoinedSelectMaxOrdinal;
                return DefaultJoinedSelectOtherOrdinals;
            }
            else
            {
                // GetShiftedOrdinals advances shiftedMaxOrdinal past the Obleza document columns.
                // With the default select, the Obleza columns start at 19, and the value that comes
                // back is one past their last ordinal. That is why 1 is subtracted to get the
                // highest ordinal actually used.
                var shifted = _oblezaDokDao.GetShiftedOrdinals(ref shiftedMaxOrdinal);
                maxOrdinal = shiftedMaxOrdinal - 1;
                return shifted;
            }
        }


        #region public CRUD
        /// <summary>
        /// Reads every row of the table. The base SelectColumns and SelectTables receive
        /// includeRelations to choose the column list and the table clause.
        /// </summary>
        protected override ICollection<DokumentPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <returns>Instanz von <see cref="DokumentPoco"/>n, bei der jede Eigenschaft mit dem Wert aus der Datenbank gesetzt ist. Wenn in der Datenbank kein Eintrag mit diesem Schlüssel vorhanden ist (also der Aufruf von TryGet für den gegebenen Schlüssel auf IPocoFactory.TryGetIn0... false liefert), wird null zurückgegeben.</returns>
        public override DokumentPoco FindOneByKey(DokumentPoco poco, bool includeRelations = true)
        {
            // Only DokumentNr of the passed poco is used. It is compared with the d-qualified key,
            // so the Where clause stays unambiguous when the Obleza table is joined.
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[DokumentNr]=?"))
            {
                cmd.Parameters.Add("[DokumentNr]", OleDbType.Integer).Value = poco.DokumentNr;
                // SingleOrDefault returns null when no row matches. With the joined select, each
                // document still yields one row, because the join is on the Obleza document's Id.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Keys are grouped 500 at a time, but each key is still read with its own query through
        /// FindOneByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Returns one entry per key in input order. A key with no matching row adds null to the
        /// list instead of being skipped.
        /// </summary>
        protected override ICollection<DokumentPoco> DoFindByKey(IEnumerable<DokumentPoco> primaryKeys, bool includeRelations)
        {
            var res = new List<DokumentPoco>();
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var sp in batch)
                {
                    res.Add(FindOneByKey(sp, includeRelations));
                }
            }
            return res;
        }

        public ICollection<DokumentPoco> FindByFKeyBeleg(BelegPoco foreignKey, bool includeRelations)
        {
            // A throwaway poco carries the foreign key, so the same null-to-DBNull expression as
            // in Insert can be used.
            var poco = new DokumentPoco() { Beleg = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Beleg_Id]=?"))
            {
                // A null Beleg binds DBNull. Under standard SQL null semantics, Beleg_Id = NULL is
                // never true, so no rows come back.
                cmd.Parameters.Add("[Beleg_Id]", OleDbType.Integer).Value = poco.Beleg?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        public ICollection<DokumentPoco> FindByFKeyOblezaDokument(OblezaDokumentPoco foreignKey, bool includeRelations)
        {
            var poco = new DokumentPoco() { OblezaDokument = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[OblezaDokument_Id]=?"))
            {
                // As for Beleg, a null Obleza document binds DBNull and yields no rows.
                cmd.Parameters.Add("[OblezaDokument_Id]", OleDbType.Integer).Value = poco.OblezaDokument?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }



        /// <summary>
        /// Runs the command once and reads all rows. Custom column readers get the last ordinal
        /// used by the document columns and any joined columns; without relations that is 18, so
        /// their own columns start at 19.
        /// </summary>
        protected override List<DokumentPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, DokumentPoco, int> readCustomColumns = null)
        {
            var result = new List<DokumentPoco>();
            using (var reader = cmd.ExecuteReader())
            {

                // readCustomColumnsMaxOrd is the last ordinal taken by the document columns and,
                // if present, the joined Obleza columns. Custom column readers must start reading
                // after it.
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int readCustomColumnsMaxOrd);

                while (reader.Read())
                {
                    // The base overload that takes includeRelations builds the poco, and rows for
                    // which it returns null are not added.
                    var o = ReaderToPoco(reader, includeRelations, ordinals);

                    if (o != null)
                    {
                        // Joined Obleza columns are read only when the select actually contained
                        // them, which GetJoinedOrdinals signals by returning a value.
                        if (includeRelations && joinedOrdinals != null)
                        {
                            JoinedSelectReading(reader, o, joinedOrdinals.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            // The custom reader runs after the document and Obleza properties are
                            // set, so it can rely on them.
                            readCustomColumns(reader, o, readCustomColumnsMaxOrd);
                        }

                        result.Add(o);
                    }
                }
            }
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>Diese Methode sollte angepasst werden, wenn sich die Datenstruktur der Datenbank ändert</summary>
        /// <returns>Instanz von DokumentPoco, bei der jede Eigenschaft mit dem Wert aus der Datenbank gesetzt ist.</returns>
        protected override DokumentPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Only columns with a set ordinal are read, so a partial select leaves the other
            // properties at their defaults.
            var poco = new DokumentPoco();
            // Beleg and Obleza document start as key-only placeholders. Their Id comes from the
            // foreign key column, and a NULL column replaces the placeholder with null. If the
            // column is not selected, the placeholder stays with an unset Id.
            poco.Beleg = new BelegPoco() { IsKeyOnly = true };
            poco.OblezaDokument = new OblezaDokumentPoco() { IsKeyOnly = true };


            if (ordinals.DokumentNr.HasValue)
            {
                // Columns read with GetFieldValue get no DBNull check, so they are expected to be
                // non-null in the table. Nullable columns go through CheckForDBNull instead.
                poco.DokumentNr = reader.GetFieldValue<int>(ordinals.DokumentNr.Value);
            }

            if (ordinals.Beleg_Id.HasValue && poco.Beleg != null)
            {
                var tmp = reader.GetValue(ordinals.Beleg_Id.Value);
                if (tmp != null && tmp != DBNull.Value)
                {
                    poco.Beleg.Id = (int)tmp;
                }
                else
                {
                    poco.Beleg = null;
                }
            }

            if (ordinals.Name.HasValue)
            {
                poco.Name = reader.CheckForDBNull<String>(ordinals.Name.Value);
            }

            if (ordinals.Typ.HasValue)
            {
                poco.Typ = reader.CheckForDBNull<String>(ordinals.Typ.Value);
            }

            if (ordinals.Zeitpunkt.HasValue)
            {
                poco.Zeitpunkt = reader.GetFieldValue<DateTime>(ordinals.Zeitpunkt.Value);
            }

            if (ordinals.Seiten.HasValue)
            {
                poco.Seiten = reader.GetFieldValue<int>(ordinals.Seiten.Value);
            }

            if (ordinals.Rotation.HasValue)
            {
                poco.Rotation = reader.GetFieldValue<int>(ordinals.Rotation.Value);
            }

            if (ordinals.IstGeloescht.HasValue)
            {
                poco.IstGeloescht = reader.GetFieldValue<Boolean>(ordinals.IstGeloescht.Value);
            }

            if (ordinals.IstDemo.HasValue)
            {
                poco.IstDemo = reader.GetFieldValue<Boolean>(ordinals.IstDemo.Value);
            }

            if (ordinals.ReorgFlag.HasValue)
            {
                poco.ReorgFlag = reader.GetFieldValue<Boolean>(ordinals.ReorgFlag.Value);
            }

            if (ordinals.DokumentDBInfoNr.HasValue)
            {
                poco.DokumentDBInfoNr = reader.CheckForDBNull<int?>(ordinals.DokumentDBInfoNr.Value);
            }

            if (ordinals.DokumentdatenId.HasValue)
            {
                poco.DokumentdatenId = reader.CheckForDBNull<int?>(ordinals.DokumentdatenId.Value);
            }

            if (ordinals.IstEigen.HasValue)
            {
                poco.IstEigen = reader.GetFieldValue<Boolean>(ordinals.IstEigen.Value);
            }

            if (ordinals.SortOrder.HasValue)
            {
                poco.SortOrder = reader.GetFieldValue<int>(ordinals.SortOrder.Value);
            }

            if (ordinals.OblezaDokument_Id.HasValue && poco.OblezaDokument != null)
            {
                var tmp = reader.GetValue(ordinals.OblezaDokument_Id.Value);
                if (tmp != null && tmp != DBNull.Value)
                {
                    poco.OblezaDokument.Id = (int)tmp;
                }
                else
                {
                    poco.OblezaDokument = null;
                }
            }

            if (ordinals.EPharmGhDocumentType.HasValue)
            {
                // The stored integer is cast to the nullable enum, matching Insert and Update,
                // which write the enum as int?.
                poco.EPharmGhDocumentType = (EPharmGhDocumentTyp?)reader.CheckForDBNull<int?>(ordinals.EPharmGhDocumentType.Value);
            }

            if (ordinals.EPharmGhDocumentRef.HasValue)
            {
                poco.EPharmGhDocumentRef = reader.CheckForDBNull<String>(ordinals.EPharmGhDocumentRef.Value);
            }

            if (ordinals.EPharmGhSupplierBranch.HasValue)
            {
                poco.EPharmGhSupplierBranch = reader.CheckForDBNull<String>(ordinals.EPharmGhSupplierBranch.Value);
            }

            if (ordinals.DownloadFehlerhaft.HasValue)
            {
                poco.DownloadFehlerhaft = reader.GetFieldValue<Boolean>(ordinals.DownloadFehlerhaft.Value);
            }


            return poco;
        }
        /// <summary>
        /// Inserts one row and writes the generated DokumentNr back into the poco. DokumentNr is
        /// not in the column list; OUTPUT INSERTED returns it as a one-row result, which is why
        /// ExecuteReader is used instead of ExecuteNonQuery.
        /// </summary>
        public void Insert(DokumentPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Dokument]([Beleg_Id], [Name], [Typ], [Zeitpunkt], [Seiten], [Rotation], [IstGeloescht], [IstDemo], [ReorgFlag], [DokumentDBInfoNr], [DokumentdatenId], [IstEigen], [SortOrder], [OblezaDokument_Id], [EPharmGhDocumentType], [EPharmGhDocumentRef], [EPharmGhSupplierBranch], [DownloadFehlerhaft]) OUTPUT INSERTED.[DokumentNr] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are added in the column order of the SQL text, because OleDb binds ?
                // placeholders by position. Null references and empty nullable values are bound as
                // DBNull, and the enum is written as its integer value.
                cmd.Parameters.Add("[Beleg_Id]", OleDbType.Integer).Value = poco.Beleg?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 255).Value = (object)poco.Name ?? DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 3).Value = (object)poco.Typ ?? DBNull.Value;
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date).Value = poco.Zeitpunkt;
                cmd.Parameters.Add("[Seiten]", OleDbType.Integer).Value = poco.Seiten;
                cmd.Parameters.Add("[Rotation]", OleDbType.Integer).Value = poco.Rotation;
                cmd.Parameters.Add("[IstGeloescht]", OleDbType.Boolean).Value = poco.IstGeloescht;
                cmd.Parameters.Add("[IstDemo]", OleDbType.Boolean).Value = poco.IstDemo;
                cmd.Parameters.Add("[ReorgFlag]", OleDbType.Boolean).Value = poco.ReorgFlag;
                cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer).Value = poco.DokumentDBInfoNr ?? (object)DBNull.Value;
                cmd.Parameters.Add("[DokumentdatenId]", OleDbType.Integer).Value = poco.DokumentdatenId ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstEigen]", OleDbType.Boolean).Value = poco.IstEigen;
                cmd.Parameters.Add("[SortOrder]", OleDbType.Integer).Value = poco.SortOrder;
                cmd.Parameters.Add("[OblezaDokument_Id]", OleDbType.Integer).Value = poco.OblezaDokument?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[EPharmGhDocumentType]", OleDbType.Integer).Value = (int?)poco.EPharmGhDocumentType ?? (object)DBNull.Value;
                cmd.Parameters.Add("[EPharmGhDocumentRef]", OleDbType.VarWChar, 50).Value = (object)poco.EPharmGhDocumentRef ?? DBNull.Value;
                cmd.Parameters.Add("[EPharmGhSupplierBranch]", OleDbType.VarWChar, 2).Value = (object)poco.EPharmGhSupplierBranch ?? DBNull.Value;
                cmd.Parameters.Add("[DownloadFehlerhaft]", OleDbType.Boolean).Value = poco.DownloadFehlerhaft;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // The OUTPUT clause yields a single column, the new DokumentNr, so it is read
                    // at ordinal 0.
                    poco.DokumentNr = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Prepares one command and reuses its parameters for every poco, re-filling them by name
        /// for each row. Each poco still costs its own round trip, gets its DokumentNr set and is
        /// counted, so the result equals the number of pocos processed.
        /// </summary>
        public int Insert(IEnumerable<DokumentPoco> pocos)
        {
            int rowCount = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [Dokument]([Beleg_Id], [Name], [Typ], [Zeitpunkt], [Seiten], [Rotation], [IstGeloescht], [IstDemo], [ReorgFlag], [DokumentDBInfoNr], [DokumentdatenId], [IstEigen], [SortOrder], [OblezaDokument_Id], [EPharmGhDocumentType], [EPharmGhDocumentRef], [EPharmGhSupplierBranch], [DownloadFehlerhaft]) OUTPUT INSERTED.[DokumentNr] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Beleg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 3);
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[Seiten]", OleDbType.Integer);
                cmd.Parameters.Add("[Rotation]", OleDbType.Integer);
                cmd.Parameters.Add("[IstGeloescht]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDemo]", OleDbType.Boolean);
                cmd.Parameters.Add("[ReorgFlag]", OleDbType.Boolean);
                cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer);
                cmd.Parameters.Add("[DokumentdatenId]", OleDbType.Integer);
                cmd.Parameters.Add("[IstEigen]", OleDbType.Boolean);
                cmd.Parameters.Add("[SortOrder]", OleDbType.Integer);
                cmd.Parameters.Add("[OblezaDokument_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[EPharmGhDocumentType]", OleDbType.Integer);
                cmd.Parameters.Add("[EPharmGhDocumentRef]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[EPharmGhSupplierBranch]", OleDbType.VarWChar, 2);
                cmd.Parameters.Add("[DownloadFehlerhaft]", OleDbType.Boolean);
                cmd.CommandType = CommandType.Text;
                // Prepared once before the loop; only the parameter values change for each poco.
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Beleg_Id]"].Value = poco.Beleg?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = (object)poco.Typ ?? DBNull.Value;
                    cmd.Parameters["[Zeitpunkt]"].Value = poco.Zeitpunkt;
                    cmd.Parameters["[Seiten]"].Value = poco.Seiten;
                    cmd.Parameters["[Rotation]"].Value = poco.Rotation;
                    cmd.Parameters["[IstGeloescht]"].Value = poco.IstGeloescht;
                    cmd.Parameters["[IstDemo]"].Value = poco.IstDemo;
                    cmd.Parameters["[ReorgFlag]"].Value = poco.ReorgFlag;
                    cmd.Parameters["[DokumentDBInfoNr]"].Value = poco.DokumentDBInfoNr ?? (object)DBNull.Value;
                    cmd.Parameters["[DokumentdatenId]"].Value = poco.DokumentdatenId ?? (object)DBNull.Value;
                    cmd.Parameters["[IstEigen]"].Value = poco.IstEigen;
                    cmd.Parameters["[SortOrder]"].Value = poco.SortOrder;
                    cmd.Parameters["[OblezaDokument_Id]"].Value = poco.OblezaDokument?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[EPharmGhDocumentType]"].Value = (int?)poco.EPharmGhDocumentType ?? (object)DBNull.Value;
                    cmd.Parameters["[EPharmGhDocumentRef]"].Value = (object)poco.EPharmGhDocumentRef ?? DBNull.Value;
                    cmd.Parameters["[EPharmGhSupplierBranch]"].Value = (object)poco.EPharmGhSupplierBranch ?? DBNull.Value;
                    cmd.Parameters["[DownloadFehlerhaft]"].Value = poco.DownloadFehlerhaft;
                    // The using block closes each reader before the same command is executed again
                    // for the next poco.
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.DokumentNr = reader.GetInt32(0);
                    }
                    ++rowCount;
                }
            }
            return rowCount;
        }

        /// <summary>
        /// Overwrites every column of the row with the matching DokumentNr. Returns false when no
        /// row has that key.
        /// </summary>
        public bool Update(DokumentPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [Dokument] Set [Beleg_Id]=?, [Name]=?, [Typ]=?, [Zeitpunkt]=?, [Seiten]=?, [Rotation]=?, [IstGeloescht]=?, [IstDemo]=?, [ReorgFlag]=?, [DokumentDBInfoNr]=?, [DokumentdatenId]=?, [IstEigen]=?, [SortOrder]=?, [OblezaDokument_Id]=?, [EPharmGhDocumentType]=?, [EPharmGhDocumentRef]=?, [EPharmGhSupplierBranch]=?, [DownloadFehlerhaft]=?\r\n  Where [DokumentNr]=?"))
            {
                cmd.Parameters.Add("[Beleg_Id]", OleDbType.Integer).Value = poco.Beleg?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 255).Value = (object)poco.Name ?? DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 3).Value = (object)poco.Typ ?? DBNull.Value;
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date).Value = poco.Zeitpunkt;
                cmd.Parameters.Add("[Seiten]", OleDbType.Integer).Value = poco.Seiten;
                cmd.Parameters.Add("[Rotation]", OleDbType.Integer).Value = poco.Rotation;
                cmd.Parameters.Add("[IstGeloescht]", OleDbType.Boolean).Value = poco.IstGeloescht;
                cmd.Parameters.Add("[IstDemo]", OleDbType.Boolean).Value = poco.IstDemo;
                cmd.Parameters.Add("[ReorgFlag]", OleDbType.Boolean).Value = poco.ReorgFlag;
                cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer).Value = poco.DokumentDBInfoNr ?? (object)DBNull.Value;
                cmd.Parameters.Add("[DokumentdatenId]", OleDbType.Integer).Value = poco.DokumentdatenId ?? (object)DBNull.Value;
                cmd.Parameters.Add("[IstEigen]", OleDbType.Boolean).Value = poco.IstEigen;
                cmd.Parameters.Add("[SortOrder]", OleDbType.Integer).Value = poco.SortOrder;
                cmd.Parameters.Add("[OblezaDokument_Id]", OleDbType.Integer).Value = poco.OblezaDokument?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[EPharmGhDocumentType]", OleDbType.Integer).Value = (int?)poco.EPharmGhDocumentType ?? (object)DBNull.Value;
                cmd.Parameters.Add("[EPharmGhDocumentRef]", OleDbType.VarWChar, 50).Value = (object)poco.EPharmGhDocumentRef ?? DBNull.Value;
                cmd.Parameters.Add("[EPharmGhSupplierBranch]", OleDbType.VarWChar, 2).Value = (object)poco.EPharmGhSupplierBranch ?? DBNull.Value;
                cmd.Parameters.Add("[DownloadFehlerhaft]", OleDbType.Boolean).Value = poco.DownloadFehlerhaft;
                // Added last because the Where placeholder follows all Set placeholders in the SQL
                // text.
                cmd.Parameters.Add("[DokumentNr]", OleDbType.Integer).Value = poco.DokumentNr;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Works like the single Update, but reuses one prepared command for all pocos. Only pocos
        /// that matched a row are counted, so the result can be smaller than the input count.
        /// </summary>
        public int Update(IEnumerable<DokumentPoco> pocos)
        {
            int rowCount = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [Dokument] Set [Beleg_Id]=?, [Name]=?, [Typ]=?, [Zeitpunkt]=?, [Seiten]=?, [Rotation]=?, [IstGeloescht]=?, [IstDemo]=?, [ReorgFlag]=?, [DokumentDBInfoNr]=?, [DokumentdatenId]=?, [IstEigen]=?, [SortOrder]=?, [OblezaDokument_Id]=?, [EPharmGhDocumentType]=?, [EPharmGhDocumentRef]=?, [EPharmGhSupplierBranch]=?, [DownloadFehlerhaft]=?\r\n  Where [DokumentNr]=?"))
            {
                cmd.Parameters.Add("[Beleg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Name]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Typ]", OleDbType.VarWChar, 3);
                cmd.Parameters.Add("[Zeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[Seiten]", OleDbType.Integer);
                cmd.Parameters.Add("[Rotation]", OleDbType.Integer);
                cmd.Parameters.Add("[IstGeloescht]", OleDbType.Boolean);
                cmd.Parameters.Add("[IstDemo]", OleDbType.Boolean);
                cmd.Parameters.Add("[ReorgFlag]", OleDbType.Boolean);
                cmd.Parameters.Add("[DokumentDBInfoNr]", OleDbType.Integer);
                cmd.Parameters.Add("[DokumentdatenId]", OleDbType.Integer);
                cmd.Parameters.Add("[IstEigen]", OleDbType.Boolean);
                cmd.Parameters.Add("[SortOrder]", OleDbType.Integer);
                cmd.Parameters.Add("[OblezaDokument_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[EPharmGhDocumentType]", OleDbType.Integer);
                cmd.Parameters.Add("[EPharmGhDocumentRef]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[EPharmGhSupplierBranch]", OleDbType.VarWChar, 2);
                cmd.Parameters.Add("[DownloadFehlerhaft]", OleDbType.Boolean);
                cmd.Parameters.Add("[DokumentNr]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Beleg_Id]"].Value = poco.Beleg?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[Name]"].Value = (object)poco.Name ?? DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = (object)poco.Typ ?? DBNull.Value;
                    cmd.Parameters["[Zeitpunkt]"].Value = poco.Zeitpunkt;
                    cmd.Parameters["[Seiten]"].Value = poco.Seiten;
                    cmd.Parameters["[Rotation]"].Value = poco.Rotation;
                    cmd.Parameters["[IstGeloescht]"].Value = poco.IstGeloescht;
                    cmd.Parameters["[IstDemo]"].Value = poco.IstDemo;
                    cmd.Parameters["[ReorgFlag]"].Value = poco.ReorgFlag;
                    cmd.Parameters["[DokumentDBInfoNr]"].Value = poco.DokumentDBInfoNr ?? (object)DBNull.Value;
                    cmd.Parameters["[DokumentdatenId]"].Value = poco.DokumentdatenId ?? (object)DBNull.Value;
                    cmd.Parameters["[IstEigen]"].Value = poco.IstEigen;
                    cmd.Parameters["[SortOrder]"].Value = poco.SortOrder;
                    cmd.Parameters["[OblezaDokument_Id]"].Value = poco.OblezaDokument?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[EPharmGhDocumentType]"].Value = (int?)poco.EPharmGhDocumentType ?? (object)DBNull.Value;
                    cmd.Parameters["[EPharmGhDocumentRef]"].Value = (object)poco.EPharmGhDocumentRef ?? DBNull.Value;
                    cmd.Parameters["[EPharmGhSupplierBranch]"].Value = (object)poco.EPharmGhSupplierBranch ?? DBNull.Value;
                    cmd.Parameters["[DownloadFehlerhaft]"].Value = poco.DownloadFehlerhaft;
                    cmd.Parameters["[DokumentNr]"].Value = poco.DokumentNr;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++rowCount;
                    }
                }
            }
            return rowCount;
        }

        /// <summary>
        /// Deletes by DokumentNr. The affected row count is not returned, so a missing key raises
        /// no error and reports nothing.
        /// </summary>
        public void Delete(DokumentPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Dokument]\r\n  Where [DokumentNr]=?"))
            {
                cmd.Parameters.Add("[DokumentNr]", OleDbType.Integer).Value = poco.DokumentNr;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts only pocos whose key matched a row.
        /// </summary>
        public int Delete(IEnumerable<DokumentPoco> pocos)
        {
            int rowCount = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Dokument]\r\n  Where [DokumentNr]=?"))
            {
                cmd.Parameters.Add("[DokumentNr]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[DokumentNr]"].Value = poco.DokumentNr;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++rowCount;
                    }
                }
            }
            return rowCount;
        }

        /// <summary>Löscht alle Datensätze in der Datenbank</summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [Dokument]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion public CRUD


        #region helper && PostProcessing

        /// <summary>
        /// Returns the list unchanged; ReadAllFromCmd passes every result through here before
        /// returning it.
        /// </summary>
        private List<DokumentPoco> ReadAllFromCmdPostProcessRelations(List<DokumentPoco> result, bool includeRelations)
        {
            return result;
        }

        #endregion helper && PostProcessing


        /// <summary>
        /// Pairs each Beleg of the given export with its first document, or with null when it has
        /// none, so Belege without a document still appear. It runs one document query per Beleg,
        /// and neither query includes relations.
        /// </summary>
        public List<(BelegPoco belegPoco, DokumentPoco dokumentPoco)> FindDokumentsByFibuExport(FibuExportPoco pk)
        {
            return _belegDao.FindByFKeyFibuExport(pk, false)
                .Select(zuo => (zuo, FindByFKeyBeleg(zuo, false).FirstOrDefault()))
                .ToList();
        }

        /// <summary>
        /// Finds documents that are not own documents (IstEigen 0), have an ePharm GH type, have no
        /// Dokumentdaten yet and no failed download, and whose Beleg lies in an archive node whose
        /// parent is one of the given nodes.
        /// </summary>
        public ICollection<DokumentPoco> FindDokumentsToDownloadFromEPharmGH(ICollection<ArchiveNodePoco> rekoLieferanten)
        {
            var result = new List<DokumentPoco>();
            // The d. prefix keeps the column order of the default select, so
            // _defaultSelectColumnsOrdinals fits the result rows.
            var columns = _defaultSelectColumns.Replace("[", "d.[");

            // One ? is generated per node, so three nodes give in (?, ?, ?). The loop below adds
            // the ids in the same order.
            var sql = $@"
SELECT {columns}
FROM Beleg b
INNER JOIN Dokument d ON d.Beleg_Id = b.Id
INNER JOIN ArchiveNode tab ON b.ArchiveNode_Id = tab.Id
INNER JOIN ArchiveNode reko ON tab.Parent_Id = reko.Id
WHERE d.IstEigen = 0
AND d.EPharmGhDocumentType IS NOT NULL
AND d.DokumentdatenId IS NULL
AND d.DownloadFehlerhaft = 0
AND reko.Id in ({String.Join(", ", rekoLieferanten.Select(r => "?"))})
";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                foreach (var rekoLieferant in rekoLieferanten)
                {
                    // Every parameter here is named Id. OleDb binds by position, so the repeated
                    // name does not affect binding.
                    ArchiveNodeDao.AddId(cmd.Parameters, "Id").Value = rekoLieferant.Id;
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The relation-free reader overload is used, so Beleg and Obleza document
                        // hold only their keys.
                        var line = ReaderToPoco(reader, _defaultSelectColumnsOrdinals);
                        result.Add(line);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds documents that are not own documents under the given nodes, whose Beleg has
        /// exactly this Belegdatum and whose ePharm GH type and reference both match.
        /// </summary>
        public ICollection<DokumentPoco> FindDokumentsFromEPharmGH
        (
            ICollection<ArchiveNodePoco> rekoLieferanten,
            EPharmGhDocumentTyp docTyp,
            String docRef,
            DateTime belegDatum
        )
        {
            var result = new List<DokumentPoco>();
            var columns = _defaultSelectColumns.Replace("[", "d.[");

            var sql = $@"
SELECT {columns}
FROM Dokument d
INNER JOIN Beleg b ON d.Beleg_Id = b.Id
INNER JOIN ArchiveNode tab ON b.ArchiveNode_Id = tab.Id
INNER JOIN ArchiveNode reko ON tab.Parent_Id = reko.Id
WHERE d.IstEigen = 0
AND reko.Id in ({String.Join(", ", rekoLieferanten.Select(r => "?"))})
AND b.Belegdatum = ?
AND d.EPharmGhDocumentType = ?
AND d.EPharmGhDocumentRef = ?
";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                foreach (var rekoLieferant in rekoLieferanten)
                {
                    ArchiveNodeDao.AddId(cmd.Parameters, "Id").Value = rekoLieferant.Id;
                }

                // Added after the node ids because the date, type and reference placeholders
                // follow the in list in the SQL text.
                BelegDao.AddBelegdatum(cmd.Parameters, "Belegdatum").Value = belegDatum;
                AddEPharmGhDocumentType(cmd.Parameters, "EPharmGhDocumentType").Value = docTyp;
                AddEPharmGhDocumentRef(cmd.Parameters, "EPharmGhDocumentRef").Value = docRef;


                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // As in the download query, only the plain document columns are read, so
                        // Beleg and Obleza document hold keys only.
                        var line = ReaderToPoco(reader, _defaultSelectColumnsOrdinals);
                        result.Add(line);
                    }
                }
            }

            return result;
        }
    }
}
