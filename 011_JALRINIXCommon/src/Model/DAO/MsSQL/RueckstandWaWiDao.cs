/*
 * Maps rows of the RueckstandWaWi table to RueckstandWaWiPoco objects and back, running every
 * statement through OleDb commands from the injected command factory. Reads can left-join the
 * RueckstandKopf table (alias rk), whose columns follow this table's ten columns in the result.
 * Ordinal structs tell the reader which result column holds which field, and GetJoinedOrdinals
 * shifts the Kopf ordinals past this table's last one. Each row is first filled by ReaderToPoco
 * with a key-only Kopf; when relations are included, JoinedSelectReading then replaces that Kopf
 * with the one read from the joined columns. Writes use positional ? placeholders, so parameters
 * must be added in the same order as the columns in the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed class RueckstandWaWiDao : DaoBaseRange<RueckstandWaWiPoco, RueckstandWaWiDao.ColumnOrdinals>, IRueckstandWaWiDao
    {
        #region Table definition
        /// <summary>
        /// Only the read SQL uses this constant; the insert, update and delete statements spell the
        /// table name out literally, so a rename must change both places.
        /// </summary>
        private const string _table = "[RueckstandWaWi]";
        private readonly string _tableQualifier;
        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }

        /// <summary>
        /// Built once in the constructor as "[RueckstandWaWi] rw left join &lt;Kopf table&gt; rk on
        /// rw.Kopf_Id = rk.Id". The left join keeps rows whose Kopf_Id is null or has no match, and
        /// the rk columns then come back as DBNull.
        /// </summary>
        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }

        /// <summary>
        /// The order of this list fixes ordinals 0 to 9 in _defaultSelectColumnsOrdinals. Adding,
        /// removing or reordering a column requires matching changes there and in ReaderToPoco.
        /// </summary>
        private const string _defaultSelectColumns =
            "[Id], [ErpVorgangsnummer], [ErpPosNr], [Bestellnummer], [Bezeichnung], [Menge], [PZN], " +
            "[EntstandenAm], [MengeBearbeitet], [Kopf_Id]";
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }

        /// <summary>
        /// Built by replacing every "[" with the alias, so "[Id], [PZN]" becomes "rw.[Id],
        /// rw.[PZN]". The Kopf DAO's default columns follow, prefixed the same way with "rk.".
        /// </summary>
        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        
        /// <summary>
        /// Each Add* helper registers a parameter with the same OleDb type and size that the write
        /// statements use for that column. paramName replaces the bracketed column name as the
        /// parameter key when given.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddErpVorgangsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ErpVorgangsnummer]", OleDbType.VarWChar, 60);
        }
        internal static OleDbParameter AddErpPosNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ErpPosNr]", OleDbType.Integer);
        }
        internal static OleDbParameter AddBestellnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Bestellnummer]", OleDbType.VarWChar, 35);
        }
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 40);
        }
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Precision 15 with Scale 2 leaves at most 13 digits before the decimal point, so the
            // largest value is 9999999999999.99.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.VarWChar, 7);
        }
        internal static OleDbParameter AddEntstandenAm(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[EntstandenAm]", OleDbType.Date);
        }
        internal static OleDbParameter AddMengeBearbeitet(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        }
        #endregion


        #region Constructor and read operations
        /// <summary>
        /// Every read and write method creates its own command from this factory and disposes it in
        /// a using block.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        /// <summary>
        /// The concrete Kopf DAO supplies the joined table name, its column list,
        /// GetShiftedOrdinals and ReaderToPocoCheckNull.
        /// </summary>
        private readonly RueckstandKopfDao _rueckstandKopfDaoMsSql;

        /// <summary>
        /// oleDbCmdFactory must not be null. rueckstandKopfDao must be a non-null RueckstandKopfDao
        /// instance: any other implementation fails the cast, and null fails at the first member
        /// access below.
        /// </summary>
        public RueckstandWaWiDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, IRueckstandKopfDao rueckstandKopfDao)
        {
            if (oleDbCmdFactory == null) throw new ArgumentNullException("oleDbCmdFactory");

            _cmdFactory = oleDbCmdFactory;
            _rueckstandKopfDaoMsSql = (RueckstandKopfDao)rueckstandKopfDao;
            // The alias "rw" qualifies every column in joined selects and in the Where clauses, so
            // that Id is not ambiguous with rk.Id.
            _tableQualifier = string.Intern("rw");
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier + 
                @"
    left join " + _rueckstandKopfDaoMsSql.Table + @" rk on " + TableQualifier + @".Kopf_Id = rk.Id
    " );
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".[") + @",
    " + _rueckstandKopfDaoMsSql.DefaultSelectColumns.Replace("[", "rk.[") + @"
    " );
            // This must run after the join strings and the Kopf DAO are set. At this point
            // DefaultJoinedSelectOtherOrdinals is still the default struct with a null Id, so
            // GetJoinedOrdinals takes the shifting path. The shifter starts at 9 + 1 = 10, so the
            // Kopf columns are read from ordinal 10 onward. The out value becomes the last Kopf
            // ordinal and is cached in _defaultJoinedSelectMaxOrdinal.
            DefaultJoinedSelectOtherOrdinals =
                GetJoinedOrdinals(
                    includeRelations: true, ordinals: DefaultSelectOrdinals, maxOrdinal: out _defaultJoinedSelectMaxOrdinal)
                .Value;
            // Overwrites the key-only Kopf placeholder that ReaderToPoco set with whatever the
            // Kopf DAO reads from the shifted ordinals, without reading the Kopf's own relations.
            JoinedSelectReading = (reader, wawi, otherOrdinals) =>
            {
                wawi.Kopf = _rueckstandKopfDaoMsSql.ReaderToPocoCheckNull(reader: reader, includeRelations: false, ordinals: otherOrdinals);

            };
        }

        /// <summary>
        /// Always 9 for the ten default columns.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }

        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        public Action<OleDbDataReader, RueckstandWaWiPoco, RueckstandKopfDao.ColumnOrdinals> JoinedSelectReading { get;}

        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Each field holds the result column index of one field. null means the column was not
        /// selected, and ReaderToPoco then leaves that property at its default.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? ErpVorgangsnummer;
            public int? ErpPosNr;
            public int? Bestellnummer;
            public int? Bezeichnung;
            public int? Menge;
            public int? PZN;
            public int? EntstandenAm;
            public int? MengeBearbeitet;
            public int? Kopf_Id;
            /// <summary>
            /// Max skips nulls and yields null only when every field is null, which becomes -1 so
            /// that a shift starts at 0. Example: with only Id = 0 and Kopf_Id = 3 set, MaxOrdinal
            /// is 3.
            /// </summary>
            public int MaxOrdinal { get { return new[]{Id, ErpVorgangsnummer, ErpPosNr, Bestellnummer, Bezeichnung, Menge, PZN, EntstandenAm, MengeBearbeitet, Kopf_Id}.Max() ?? -1; } }
            public int MinOrdinal { get { return new[]{Id, ErpVorgangsnummer, ErpPosNr, Bestellnummer, Bezeichnung, Menge, PZN, EntstandenAm, MengeBearbeitet, Kopf_Id}.Min() ?? -1; } }
        }

        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            Id = 0,
            ErpVorgangsnummer = 1,
            ErpPosNr = 2,
            Bestellnummer = 3,
            Bezeichnung = 4,
            Menge = 5,
            PZN = 6,
            EntstandenAm = 7,
            MengeBearbeitet = 8,
            Kopf_Id = 9,
        };
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }

        /// <summary>
        /// Returns the Kopf ordinals for a joined read and reports the last ordinal used through
        /// maxOrdinal. Without relations the result is null and maxOrdinal is this table's own
        /// maximum, e.g. 9 for the default ordinals.
        /// </summary>
        private RueckstandKopfDao.ColumnOrdinals? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            if (!includeRelations)
            {
                maxOrdinal = ordinals.MaxOrdinal;
                return null;
            }
            int ordinalShifter = ordinals.MaxOrdinal + 1;
            // The cache check compares only the maximum ordinal, so any ordinals ending at 9 reuse
            // the cached Kopf ordinals. The check on Id skips the cache while it is still unset
            // during construction.
            if (DefaultSelectOrdinals.MaxOrdinal + 1 == ordinalShifter && DefaultJoinedSelectOtherOrdinals.Id != null)
            {
                maxOrdinal = DefaultJoinedSelectMaxOrdinal;
                return DefaultJoinedSelectOtherOrdinals;
            }
            // ordinalShifter is passed by ref. The value the Kopf DAO leaves in it, minus one, is
            // the last ordinal its columns occupy.
            var otherOrdinals_0 = _rueckstandKopfDaoMsSql.GetShiftedOrdinals(ref ordinalShifter);
            maxOrdinal = ordinalShifter - 1;
            return otherOrdinals_0;
        }

        protected override ICollection<RueckstandWaWiPoco> DoReadAll(bool includeRelations)
        {
            // Reads every row, since the query has no Where clause.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations: includeRelations) + " From " + SelectTables(includeRelations: includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations: includeRelations, readCustomColumns: null);
            }
        }

        public override RueckstandWaWiPoco FindOneByKey(RueckstandWaWiPoco poco, bool includeRelations = true)
        {
            // Only poco.Id is used as the key. SingleOrDefault returns null when no row matches
            // and throws if more than one does.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations: includeRelations) + " From " + SelectTables(includeRelations: includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                return ReadAllFromCmd(cmd, includeRelations: includeRelations, readCustomColumns: null).SingleOrDefault();
            }
        }


        private const int _findByKeyBatchSize = 500;

        protected override ICollection<RueckstandWaWiPoco> DoFindByKey(IEnumerable<RueckstandWaWiPoco> primaryKeys, bool includeRelations)
        {
            // Keys are taken in groups of 500, but each key still runs its own FindOneByKey query.
            // Results keep the input order, and a key with no row adds a null entry.
            var result = new List<RueckstandWaWiPoco>();
                foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
                {
                    foreach (var primaryKey in batch)
                    {
                        result.Add(FindOneByKey(primaryKey, includeRelations));
                    }
                }
            
            return result;
        }



        /// <summary>
        /// Only foreignKey.Id is used. Wrapping it in a temporary poco routes it through the same
        /// Kopf?.Id expression the write methods use.
        /// </summary>
        public ICollection<RueckstandWaWiPoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations)
        {
            var _tempPoco = new RueckstandWaWiPoco()
            {
                Kopf = foreignKey
            };

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations: includeRelations) + " From " + SelectTables(includeRelations: includeRelations) + @"
 Where " + TableQualifier + ".[Kopf_Id]=?"))
            {
                // A null foreignKey sends DBNull. Under the usual ANSI null comparison "= NULL"
                // matches nothing, so no rows are returned.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = ((object)_tempPoco.Kopf?.Id) ?? DBNull.Value;

                return ReadAllFromCmd(cmd, includeRelations: includeRelations, readCustomColumns: null);
            }
        }

        protected override List<RueckstandWaWiPoco> ReadAllFromCmd(
            IDbCommand cmd,
            bool includeRelations,
            ColumnOrdinals ordinals,
            Action<OleDbDataReader, RueckstandWaWiPoco, int> readCustomColumns = null)
        {
            List<RueckstandWaWiPoco> result = new List<RueckstandWaWiPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // The Kopf ordinals and maxOrdinal are computed once per command, before the row
                // loop, and then reused for every row.
                RueckstandKopfDao.ColumnOrdinals? _otherOrdinals = GetJoinedOrdinals(includeRelations: includeRelations, ordinals: ordinals, maxOrdinal: out int maxOrdinal);
                while (reader.Read())
                {
                    var wawi = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco yields null are skipped, so they never reach the
                    // joined read or the custom reader.
                    if (wawi != null)
                    {
                        if (includeRelations && _otherOrdinals.HasValue)
                        {
                            JoinedSelectReading(reader, wawi, _otherOrdinals.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            // The custom column reader receives the last ordinal used by the
                            // mapped columns (own plus joined Kopf), so any extra selected columns
                            // follow it.
                            readCustomColumns(reader, wawi, maxOrdinal);
                        }

                        result.Add(wawi);
                    }
                }
            }
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        protected override RueckstandWaWiPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            RueckstandWaWiPoco result = new RueckstandWaWiPoco();
            // Kopf starts as a key-only placeholder. It stays that way if Kopf_Id is not selected,
            // gets its Id filled if Kopf_Id has a value, and becomes null if Kopf_Id is DBNull.
            result.Kopf = new RueckstandKopfPoco() { IsKeyOnly = true };
            if (ordinals.Id != null)
            {
                // Id and ErpPosNr are read as plain int with no DBNull check, so a DBNull in
                // either column makes GetFieldValue throw.
                result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            }
            if (ordinals.ErpVorgangsnummer != null)
            {
                result.ErpVorgangsnummer = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.ErpVorgangsnummer.Value);
            }
            if (ordinals.ErpPosNr != null)
            {
                result.ErpPosNr = reader.GetFieldValue<int>(ordinals.ErpPosNr.Value);
            }
            if (ordinals.Bestellnummer != null)
            {
                result.Bestellnummer = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.Bestellnummer.Value);
            }
            if (ordinals.Bezeichnung != null)
            {
                result.Bezeichnung = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.Bezeichnung.Value);
            }
            if (ordinals.Menge != null)
            {
                result.Menge = DataReaderValueTools.CheckForDBNull<decimal?>(reader, ordinals.Menge.Value);
            }
            if (ordinals.PZN != null)
            {
                result.PZN = DataReaderValueTools.CheckForDBNull<string>(reader, ordinals.PZN.Value);
            }
            if (ordinals.EntstandenAm != null)
            {
                result.EntstandenAm = DataReaderValueTools.CheckForDBNull<DateTime?>(reader, ordinals.EntstandenAm.Value);
            }
            if (ordinals.MengeBearbeitet != null)
            {
                result.MengeBearbeitet = DataReaderValueTools.CheckForDBNull<decimal?>(reader, ordinals.MengeBearbeitet.Value);
            }
            if (ordinals.Kopf_Id != null && result.Kopf != null)
            {
                var kopfId = reader.GetValue(ordinals.Kopf_Id.Value);
                if (kopfId != null && kopfId != DBNull.Value)
                {
                    // The unboxing cast requires the provider to return the column as a boxed int;
                    // any other numeric type throws InvalidCastException.
                    result.Kopf.Id = (int)kopfId;
                }
                else
                {
                    result.Kopf = null;
                }
            }

            return result;
        }
        #endregion



        #region Write operations
        public void Insert(RueckstandWaWiPoco poco)
        {
            // OUTPUT INSERTED.[Id] returns the generated Id as a one-row result, which is why this
            // uses ExecuteReader instead of ExecuteNonQuery and does not send Id itself.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [RueckstandWaWi]([ErpVorgangsnummer], [ErpPosNr], [Bestellnummer], [Bezeichnung], [Menge], [PZN], [EntstandenAm], [MengeBearbeitet], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // OleDb binds ? placeholders by position, not by name, so these Add calls must
                // stay in the column order of the insert text.
                cmd.Parameters.Add("[ErpVorgangsnummer]", OleDbType.VarWChar, 60).Value = ((object)poco.ErpVorgangsnummer) ?? DBNull.Value;
                // ErpPosNr is assigned directly without a DBNull fallback, unlike the nullable
                // fields.
                cmd.Parameters.Add("[ErpPosNr]", OleDbType.Integer).Value = poco.ErpPosNr;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35).Value = ((object)poco.Bestellnummer) ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40).Value = ((object)poco.Bezeichnung) ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = ((object)poco.Menge) ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = ((object)poco.PZN) ?? DBNull.Value;
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date).Value = ((object)poco.EntstandenAm) ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = ((object)poco.MengeBearbeitet) ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = ((object)poco.Kopf?.Id) ?? DBNull.Value;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // Writes the generated Id back into the caller's poco.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Parameters are created and prepared once, and only their values change for each poco.
        /// Every poco receives its generated Id, and the return value is the number of pocos
        /// inserted. An empty sequence returns 0 without executing anything.
        /// </summary>
        public int Insert(IEnumerable<RueckstandWaWiPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [RueckstandWaWi]([ErpVorgangsnummer], [ErpPosNr], [Bestellnummer], [Bezeichnung], [Menge], [PZN], [EntstandenAm], [MengeBearbeitet], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[ErpVorgangsnummer]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[ErpPosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date);
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[ErpVorgangsnummer]"].Value = ((object)poco.ErpVorgangsnummer) ?? DBNull.Value;
                    cmd.Parameters["[ErpPosNr]"].Value = poco.ErpPosNr;
                    cmd.Parameters["[Bestellnummer]"].Value = ((object)poco.Bestellnummer) ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = ((object)poco.Bezeichnung) ?? DBNull.Value;
                    // Only the value is set here; the precision and scale given at creation stay
                    // in effect for every row.
                    cmd.Parameters["[Menge]"].Value = ((object)poco.Menge) ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = ((object)poco.PZN) ?? DBNull.Value;
                    cmd.Parameters["[EntstandenAm]"].Value = ((object)poco.EntstandenAm) ?? DBNull.Value;
                    cmd.Parameters["[MengeBearbeitet]"].Value = ((object)poco.MengeBearbeitet) ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = ((object)poco.Kopf?.Id) ?? DBNull.Value;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites every column, writing DBNull for null properties. Id is added last to match
        /// the trailing Where placeholder. Returns true when at least one row had that Id.
        /// </summary>
        public bool Update(RueckstandWaWiPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [RueckstandWaWi] Set [ErpVorgangsnummer]=?, [ErpPosNr]=?, [Bestellnummer]=?, [Bezeichnung]=?, [Menge]=?, [PZN]=?, [EntstandenAm]=?, [MengeBearbeitet]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ErpVorgangsnummer]", OleDbType.VarWChar, 60).Value = ((object)poco.ErpVorgangsnummer) ?? DBNull.Value;
                cmd.Parameters.Add("[ErpPosNr]", OleDbType.Integer).Value = poco.ErpPosNr;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35).Value = ((object)poco.Bestellnummer) ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40).Value = ((object)poco.Bezeichnung) ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = ((object)poco.Menge) ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = ((object)poco.PZN) ?? DBNull.Value;
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date).Value = ((object)poco.EntstandenAm) ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = ((object)poco.MengeBearbeitet) ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = ((object)poco.Kopf?.Id) ?? DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Counts only the pocos whose Id matched a row, so the result can be lower than the number
        /// of pocos passed in.
        /// </summary>
        public int Update(IEnumerable<RueckstandWaWiPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Update [RueckstandWaWi] Set [ErpVorgangsnummer]=?, [ErpPosNr]=?, [Bestellnummer]=?, [Bezeichnung]=?, [Menge]=?, [PZN]=?, [EntstandenAm]=?, [MengeBearbeitet]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ErpVorgangsnummer]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[ErpPosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date);
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[ErpVorgangsnummer]"].Value = ((object)poco.ErpVorgangsnummer) ?? DBNull.Value;
                    cmd.Parameters["[ErpPosNr]"].Value = poco.ErpPosNr;
                    cmd.Parameters["[Bestellnummer]"].Value = ((object)poco.Bestellnummer) ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = ((object)poco.Bezeichnung) ?? DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = ((object)poco.Menge) ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = ((object)poco.PZN) ?? DBNull.Value;
                    cmd.Parameters["[EntstandenAm]"].Value = ((object)poco.EntstandenAm) ?? DBNull.Value;
                    cmd.Parameters["[MengeBearbeitet]"].Value = ((object)poco.MengeBearbeitet) ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = ((object)poco.Kopf?.Id) ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                        ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// The affected row count is discarded, so deleting an Id that does not exist completes
        /// without any signal.
        /// </summary>
        public void Delete(RueckstandWaWiPoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [RueckstandWaWi]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns how many pocos actually removed a row. Ids that no longer exist are not counted.
        /// </summary>
        public int Delete(IEnumerable<RueckstandWaWiPoco> pocos)
        {
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [RueckstandWaWi]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                        ++result;
                }
            }
            return result;
        }

        public void DeleteAll()
        {
            // Has no Where clause, so it removes every row in the table.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [RueckstandWaWi]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Kopf ordinals for the default column set, computed in the constructor. Their Id stays
        /// null only until that assignment, which GetJoinedOrdinals uses to tell whether this cache
        /// can be used yet.
        /// </summary>
        private readonly RueckstandKopfDao.ColumnOrdinals DefaultJoinedSelectOtherOrdinals;

        private List<RueckstandWaWiPoco> ReadAllFromCmdPostProcessRelations(List<RueckstandWaWiPoco> result, bool includeRelations)
        {

            return result;
        }
    }
}
