/*
 * Maps rows of the [RueckstandSAP] table to RueckstandSAPPoco objects over OLE DB, and maps the
 * objects back to rows. Reads build a SELECT, run it, and hand each row to ReadAllFromCmd.
 * ReadAllFromCmd calls ReaderToPoco with a ColumnOrdinals map that says which reader index holds
 * which field. Writes bind values to positional ? placeholders in insert, update and delete
 * statements; the variants that take a sequence prepare one command and reuse it for every item.
 * Every command comes from the one factory given to the constructor, and the three foreign keys
 * travel as key-only related objects.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

using JALRINIX.Common.Model.Poco;

using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Derives from DaoBaseRange with ColumnOrdinals as its ordinal map, so the overrides below
    /// supply the table, column and ordinal facts that base class asks for; SelectColumns and
    /// SelectTables used by the reads also come from it.
    /// </summary>
    public sealed class RueckstandSAPDao : DaoBaseRange<RueckstandSAPPoco, RueckstandSAPDao.ColumnOrdinals>, IRueckstandSAPDao
    {
        /// <summary>
        /// Bracketed table name, used bare by the writes and by FindUnmatchedAlphaschein, and
        /// followed by the rsap alias in JoinedSelectTables.
        /// </summary>
        const string _table = "[RueckstandSAP]";
        public override string Table => _table;
        /// <summary>
        /// Holds the alias "rsap", set in the constructor; the key and foreign-key reads prefix
        /// their Where column with it.
        /// </summary>
        readonly string _tableQualifier;
        public override string TableQualifier => _tableQualifier;
        readonly string _joinedSelectTables;
        public override string JoinedSelectTables => _joinedSelectTables;
        /// <summary>
        /// The order of this list must match _defaultSelectColumnsOrdinals: Id is index 0, Typ is
        /// 1, and so on up to Kopf_Id at 13. Adding, removing or reordering a column needs the same
        /// change there and in ReaderToPoco.
        /// </summary>
        const string _defaultSelectColumns = "[Id], [Typ], [BestellnummerSAP], [BestellPosNrSAP], [EntstandenAm], [Bestellnummer], [Vertriebsweg_Id], [Bezeichnung], [PZN], [Menge], [Alphaschein_Id], [TooltipText], [MengeBearbeitet], [Kopf_Id]";
        public override string DefaultSelectColumns => _defaultSelectColumns;
        /// <summary>
        /// Same list with every column prefixed by the alias; built in the constructor.
        /// </summary>
        readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;
        /// <summary>
        /// Filled through the out parameter of GetJoinedOrdinals in the constructor; with the
        /// default map it becomes 13.
        /// </summary>
        readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Parameter factories, one per column, with the same OleDb type and size as the inline
        /// parameters in Insert and Update. A null paramName falls back to the bracketed column
        /// name. The name is only a label, because OLE DB binds ? placeholders by position.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        internal static OleDbParameter AddBestellnummerSAP(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[BestellnummerSAP]", OleDbType.VarWChar, 10);
        internal static OleDbParameter AddBestellPosNrSAP(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[BestellPosNrSAP]", OleDbType.VarWChar, 6);
        internal static OleDbParameter AddEntstandenAm(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[EntstandenAm]", OleDbType.Date);
        internal static OleDbParameter AddBestellnummer(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Bestellnummer]", OleDbType.VarWChar, 35);
        internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 40);
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[PZN]", OleDbType.VarWChar, 7);
        /// <summary>
        /// Decimal columns use precision 15 and scale 2, which leaves 13 digits before the point
        /// and 2 after it.
        /// </summary>
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        internal static OleDbParameter AddAlphaschein_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Alphaschein_Id]", OleDbType.Integer);
        internal static OleDbParameter AddTooltipText(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[TooltipText]", OleDbType.VarWChar, 100);
        internal static OleDbParameter AddMengeBearbeitet(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(new OleDbParameter(paramName ?? "[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        /// <summary>
        /// Maps each column to its index in the data reader. A null field means the column is
        /// absent from the result, and ReaderToPoco then leaves that property untouched.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Typ;
            public int? BestellnummerSAP;
            public int? BestellPosNrSAP;
            public int? EntstandenAm;
            public int? Bestellnummer;
            public int? Vertriebsweg_Id;
            public int? Bezeichnung;
            public int? PZN;
            public int? Menge;
            public int? Alphaschein_Id;
            public int? TooltipText;
            public int? MengeBearbeitet;
            public int? Kopf_Id;

            /// <summary>
            /// Max and Min over nullable ints skip nulls and yield null only when every field is
            /// null, which ?? turns into -1. With the default map, MaxOrdinal is 13 and MinOrdinal
            /// is 0. With only Id = 0 and Menge = 9 set, they are 9 and 0.
            /// </summary>
            public int MaxOrdinal => new[] { Id, Typ, BestellnummerSAP, BestellPosNrSAP, EntstandenAm, Bestellnummer, Vertriebsweg_Id, Bezeichnung, PZN, Menge, Alphaschein_Id, TooltipText, MengeBearbeitet, Kopf_Id }.Max() ?? -1;
            public int MinOrdinal => new[] { Id, Typ, BestellnummerSAP, BestellPosNrSAP, EntstandenAm, Bestellnummer, Vertriebsweg_Id, Bezeichnung, PZN, Menge, Alphaschein_Id, TooltipText, MengeBearbeitet, Kopf_Id }.Min() ?? -1;
        }

        /// <summary>
        /// Indices for a SELECT that lists _defaultSelectColumns in order; used whenever the query
        /// text is that plain list, as in FindUnmatchedAlphaschein.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            Id = 0,
            Typ = 1,
            BestellnummerSAP = 2,
            BestellPosNrSAP = 3,
            EntstandenAm = 4,
            Bestellnummer = 5,
            Vertriebsweg_Id = 6,
            Bezeichnung = 7,
            PZN = 8,
            Menge = 9,
            Alphaschein_Id = 10,
            TooltipText = 11,
            MengeBearbeitet = 12,
            Kopf_Id = 13,
        };

        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// Recomputed on each call from the default map: 13 for the fourteen columns.
        /// </summary>
        public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Source of every command this DAO runs; the constructor rejects null.
        /// </summary>
        protected readonly Obleza.DB.IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Needs a non-null command factory. It builds the alias-based strings once and sets
        /// JoinedSelectReading to null.
        /// </summary>
        public RueckstandSAPDao(Obleza.DB.IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            // Must run before the next two lines, which read TableQualifier. Otherwise
            // TableQualifier would still be null there, giving "[RueckstandSAP] " as the table
            // text and ".[Id]"-style column names.
            _tableQualifier = string.Intern("rsap");
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Replace puts the alias before each bracket: "[Id], [Typ]" becomes "rsap.[Id],
            // rsap.[Typ]".
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            // Called only for its out value; the IntPtr? it returns is discarded here.
            GetJoinedOrdinals(true, this.DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            JoinedSelectReading = null;
        }

        public Action<OleDbDataReader, RueckstandSAPPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Returns null in every case, so ReadAllFromCmd reads no joined columns. maxOrdinal is
        /// just the given map's MaxOrdinal, for example 13 for the default map.
        /// </summary>
        IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Reads every row of the table with one SELECT; the column and table text come from the
        /// base class's SelectColumns and SelectTables for the given includeRelations.
        /// </summary>
        protected override ICollection<RueckstandSAPPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }


        /// <summary>
        /// Looks up one row by poco.Id, and only that property of the argument is read. It returns
        /// null when no row matches, and SingleOrDefault throws if more than one row does.
        /// </summary>
        public override RueckstandSAPPoco FindOneByKey(RueckstandSAPPoco poco, bool includeRelations = true)
        {
            // The Where clause names the column as rsap.[Id], so the table text from SelectTables
            // must declare that alias.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + @".[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }

        /// <summary>
        /// Group size for DoFindByKey. Grouping does not merge queries: each key still costs its
        /// own SELECT.
        /// </summary>
        const int _findByKeyBatchSize = 500;


        /// <summary>
        /// Returns one entry per key, in key order, since each key goes through its own
        /// FindOneByKey call. A key with no matching row adds null, so the list length equals the
        /// number of keys.
        /// </summary>
        protected override ICollection<RueckstandSAPPoco> DoFindByKey(IEnumerable<RueckstandSAPPoco> primaryKeys, bool includeRelations)
        {
            var pocos = new List<RueckstandSAPPoco>();
            foreach (var batch in QUAVABEX.Collections.EnumerableTools.Batch(primaryKeys, _findByKeyBatchSize))
            {
                foreach (var key in batch)
                {
                    pocos.Add(FindOneByKey(key, includeRelations));
                }
            }
            return pocos;
        }
        /// <summary>
        /// Finds rows linked to the given Vertriebsweg by its Id; the temporary poco just carries
        /// the argument so Vertriebsweg?.Id can be bound. A null foreignKey binds DBNull, and
        /// [Vertriebsweg_Id]=NULL matches no row under standard SQL null comparison, so the result
        /// is an empty list, not the unlinked rows.
        /// </summary>
        public ICollection<RueckstandSAPPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            var poco = new RueckstandSAPPoco() { Vertriebsweg = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + @".[Vertriebsweg_Id]=?"))
            {
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// Same pattern for Alphaschein: a null argument binds DBNull and matches nothing.
        /// FindUnmatchedAlphaschein uses IS NULL to get rows without a link.
        /// </summary>
        public ICollection<RueckstandSAPPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            var poco = new RueckstandSAPPoco() { Alphaschein = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + @".[Alphaschein_Id]=?"))
            {
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }
        /// <summary>
        /// Same pattern for the Kopf foreign key; a null argument yields an empty list.
        /// </summary>
        public ICollection<RueckstandSAPPoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations)
        {
            var poco = new RueckstandSAPPoco() { Kopf = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + @".[Kopf_Id]=?"))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        /// <summary>
        /// Runs the command, turns each row into a poco and returns them in reader order.
        /// customStartOrdinal is the map's MaxOrdinal, so a readCustomColumns callback receives 13
        /// with the default map, which is the index of the last standard column.
        /// </summary>
        protected override List<RueckstandSAPPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RueckstandSAPPoco, int> readCustomColumns = null)
        {
            var result = new List<RueckstandSAPPoco>();
            using (var dr = cmd.ExecuteReader())
            {
                // Called after ExecuteReader and before the loop. Because it returns null, the
                // joined branch below is skipped for every row.
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var customStartOrdinal);
                while (dr.Read())
                {
                    var poco = ReaderToPoco(dr, includeRelations, ordinals);
                    // A row for which ReaderToPoco yields null is dropped and never reaches the
                    // callback.
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinals.HasValue)
                        {
                            JoinedSelectReading(dr, poco, joinedOrdinals.Value);
                        }
                        readCustomColumns?.Invoke(dr, poco, customStartOrdinal);
                        result.Add(poco);
                    }
                }
            }
            // Runs last on every read through this method and returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Fills a new poco from the current reader row, touching only columns whose ordinal is
        /// set. Each relation starts as a key-only object. If its ordinal is set, the Id is copied
        /// in, or the relation becomes null when the column holds DBNull. If the ordinal is unset,
        /// the placeholder stays with its default Id.
        /// </summary>
        protected override RueckstandSAPPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new RueckstandSAPPoco();
            poco.Vertriebsweg = new VertriebswegPoco() { IsKeyOnly = true };
            poco.Alphaschein = new AlphascheinPoco() { IsKeyOnly = true };
            poco.Kopf = new RueckstandKopfPoco() { IsKeyOnly = true };
            if (ordinals.Id.HasValue)
            {
                // Id, Typ and EntstandenAm are read with GetFieldValue and no DBNull check, so
                // these columns must hold a value in every row read.
                poco.Id = reader.GetFieldValue<System.Int32>(ordinals.Id.Value);
            }
            if (ordinals.Typ.HasValue)
            {
                // The stored int is cast straight to the enum; a number with no matching member is
                // kept as that raw value.
                poco.Typ = (RueckstandSAPTyp)reader.GetFieldValue<System.Int32>(ordinals.Typ.Value);
            }
            if (ordinals.BestellnummerSAP.HasValue)
            {
                // Nullable text and amount columns go through CheckForDBNull instead of
                // GetFieldValue.
                poco.BestellnummerSAP = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.BestellnummerSAP.Value);
            }
            if (ordinals.BestellPosNrSAP.HasValue)
            {
                poco.BestellPosNrSAP = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.BestellPosNrSAP.Value);
            }
            if (ordinals.EntstandenAm.HasValue)
            {
                poco.EntstandenAm = reader.GetFieldValue<System.DateTime>(ordinals.EntstandenAm.Value);
            }
            if (ordinals.Bestellnummer.HasValue)
            {
                poco.Bestellnummer = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.Bestellnummer.Value);
            }
            if (ordinals.Vertriebsweg_Id.HasValue && poco.Vertriebsweg != null)
            {
                // GetValue returns DBNull.Value for SQL NULL. The unboxing cast below needs the
                // column to arrive as a 32-bit int, or it throws InvalidCastException.
                var fkeyVal = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
                if ((fkeyVal != null) && (fkeyVal != DBNull.Value))
                {
                    poco.Vertriebsweg.Id = (System.Int32)fkeyVal;
                }
                else
                {
                    // A NULL foreign key leaves a null relation, not a key-only object with a
                    // default Id.
                    poco.Vertriebsweg = null;
                }
            }
            if (ordinals.Bezeichnung.HasValue)
            {
                poco.Bezeichnung = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.Bezeichnung.Value);
            }
            if (ordinals.PZN.HasValue)
            {
                poco.PZN = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.PZN.Value);
            }
            if (ordinals.Menge.HasValue)
            {
                poco.Menge = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.Decimal?>(reader, ordinals.Menge.Value);
            }
            if (ordinals.Alphaschein_Id.HasValue && poco.Alphaschein != null)
            {
                var fkeyVal = reader.GetValue(ordinals.Alphaschein_Id.Value);
                if ((fkeyVal != null) && (fkeyVal != DBNull.Value))
                {
                    poco.Alphaschein.Id = (System.Int32)fkeyVal;
                }
                else
                {
                    poco.Alphaschein = null;
                }
            }
            if (ordinals.TooltipText.HasValue)
            {
                poco.TooltipText = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.String>(reader, ordinals.TooltipText.Value);
            }
            if (ordinals.MengeBearbeitet.HasValue)
            {
                poco.MengeBearbeitet = Obleza.DB.DataReaderValueTools.CheckForDBNull<System.Decimal?>(reader, ordinals.MengeBearbeitet.Value);
            }
            if (ordinals.Kopf_Id.HasValue && poco.Kopf != null)
            {
                var fkeyVal = reader.GetValue(ordinals.Kopf_Id.Value);
                if ((fkeyVal != null) && (fkeyVal != DBNull.Value))
                {
                    poco.Kopf.Id = (System.Int32)fkeyVal;
                }
                else
                {
                    poco.Kopf = null;
                }
            }
            return poco;
        }

        /// <summary>
        /// Inserts one row and writes the generated key back to poco.Id from the OUTPUT
        /// INSERTED.[Id] result. Id itself is not sent.
        /// </summary>
        public void Insert(RueckstandSAPPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSAP]([Typ], [BestellnummerSAP], [BestellPosNrSAP], [EntstandenAm], [Bestellnummer], [Vertriebsweg_Id], [Bezeichnung], [PZN], [Menge], [Alphaschein_Id], [TooltipText], [MengeBearbeitet], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters fill the ? placeholders by position, so they must be added in the
                // statement's column order; the names are only labels. Null strings, null amounts
                // and missing relations become DBNull and are stored as NULL.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[BestellnummerSAP]", OleDbType.VarWChar, 10).Value = (object)poco.BestellnummerSAP ?? DBNull.Value;
                cmd.Parameters.Add("[BestellPosNrSAP]", OleDbType.VarWChar, 6).Value = (object)poco.BestellPosNrSAP ?? DBNull.Value;
                // EntstandenAm is sent as it is, with no DBNull fallback.
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date).Value = poco.EntstandenAm;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35).Value = (object)poco.Bestellnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = (object)poco.PZN ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[TooltipText]", OleDbType.VarWChar, 100).Value = (object)poco.TooltipText ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = (object)poco.MengeBearbeitet ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                // The statement returns one row holding the new Id, read as column 0.
                // ExecuteReader is used here because ExecuteNonQuery would not return that row.
                using (var dr = cmd.ExecuteReader())
                {
                    dr.Read();
                    poco.Id = dr.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Prepares one insert and reruns it for each poco, setting every parameter value again
        /// each time, so nothing carries over from the previous item. Each poco receives its
        /// generated Id. The return value counts the pocos inserted, and an empty sequence runs
        /// nothing and returns 0.
        /// </summary>
        public int Insert(IEnumerable<RueckstandSAPPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSAP]([Typ], [BestellnummerSAP], [BestellPosNrSAP], [EntstandenAm], [Bestellnummer], [Vertriebsweg_Id], [Bezeichnung], [PZN], [Menge], [Alphaschein_Id], [TooltipText], [MengeBearbeitet], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[BestellnummerSAP]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[BestellPosNrSAP]", OleDbType.VarWChar, 6);
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date);
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TooltipText]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    // Looked up by name among the parameters added above. Their position in the
                    // collection, not the order of these assignments, decides the binding.
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[BestellnummerSAP]"].Value = (object)poco.BestellnummerSAP ?? DBNull.Value;
                    cmd.Parameters["[BestellPosNrSAP]"].Value = (object)poco.BestellPosNrSAP ?? DBNull.Value;
                    cmd.Parameters["[EntstandenAm]"].Value = poco.EntstandenAm;
                    cmd.Parameters["[Bestellnummer]"].Value = (object)poco.Bestellnummer ?? DBNull.Value;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = (object)poco.PZN ?? DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = (object)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[TooltipText]"].Value = (object)poco.TooltipText ?? DBNull.Value;
                    cmd.Parameters["[MengeBearbeitet]"].Value = (object)poco.MengeBearbeitet ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;
                    using (var dr = cmd.ExecuteReader())
                    {
                        dr.Read();
                        poco.Id = dr.GetInt32(0);
                    }
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Writes every column except Id to the row with the matching Id. Returns true when at
        /// least one row changed and false when the Id does not exist.
        /// </summary>
        public bool Update(RueckstandSAPPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [RueckstandSAP] Set [Typ]=?, [BestellnummerSAP]=?, [BestellPosNrSAP]=?, [EntstandenAm]=?, [Bestellnummer]=?, [Vertriebsweg_Id]=?, [Bezeichnung]=?, [PZN]=?, [Menge]=?, [Alphaschein_Id]=?, [TooltipText]=?, [MengeBearbeitet]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[BestellnummerSAP]", OleDbType.VarWChar, 10).Value = (object)poco.BestellnummerSAP ?? DBNull.Value;
                cmd.Parameters.Add("[BestellPosNrSAP]", OleDbType.VarWChar, 6).Value = (object)poco.BestellPosNrSAP ?? DBNull.Value;
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date).Value = poco.EntstandenAm;
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35).Value = (object)poco.Bestellnummer ?? DBNull.Value;
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7).Value = (object)poco.PZN ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = (object)poco.Menge ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer).Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                cmd.Parameters.Add("[TooltipText]", OleDbType.VarWChar, 100).Value = (object)poco.TooltipText ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Value = (object)poco.MengeBearbeitet ?? DBNull.Value, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
                // Added last because it fills the final ?, the one in the Where clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Reuses one prepared update for all pocos. The count covers only pocos whose Id matched a
        /// row, so five pocos with one unknown Id return 4.
        /// </summary>
        public int Update(IEnumerable<RueckstandSAPPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [RueckstandSAP] Set [Typ]=?, [BestellnummerSAP]=?, [BestellPosNrSAP]=?, [EntstandenAm]=?, [Bestellnummer]=?, [Vertriebsweg_Id]=?, [Bezeichnung]=?, [PZN]=?, [Menge]=?, [Alphaschein_Id]=?, [TooltipText]=?, [MengeBearbeitet]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[BestellnummerSAP]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[BestellPosNrSAP]", OleDbType.VarWChar, 6);
                cmd.Parameters.Add("[EntstandenAm]", OleDbType.Date);
                cmd.Parameters.Add("[Bestellnummer]", OleDbType.VarWChar, 35);
                cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[PZN]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Alphaschein_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[TooltipText]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add(new OleDbParameter("[MengeBearbeitet]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ;
                    cmd.Parameters["[BestellnummerSAP]"].Value = (object)poco.BestellnummerSAP ?? DBNull.Value;
                    cmd.Parameters["[BestellPosNrSAP]"].Value = (object)poco.BestellPosNrSAP ?? DBNull.Value;
                    cmd.Parameters["[EntstandenAm]"].Value = poco.EntstandenAm;
                    cmd.Parameters["[Bestellnummer]"].Value = (object)poco.Bestellnummer ?? DBNull.Value;
                    cmd.Parameters["[Vertriebsweg_Id]"].Value = (object)poco.Vertriebsweg?.Id ?? DBNull.Value;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = (object)poco.PZN ?? DBNull.Value;
                    cmd.Parameters["[Menge]"].Value = (object)poco.Menge ?? DBNull.Value;
                    cmd.Parameters["[Alphaschein_Id]"].Value = (object)poco.Alphaschein?.Id ?? DBNull.Value;
                    cmd.Parameters["[TooltipText]"].Value = (object)poco.TooltipText ?? DBNull.Value;
                    cmd.Parameters["[MengeBearbeitet]"].Value = (object)poco.MengeBearbeitet ?? DBNull.Value;
                    cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Deletes by Id and discards the affected row count, so an Id that does not exist has no
        /// visible effect.
        /// </summary>
        public void Delete(RueckstandSAPPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [RueckstandSAP]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts only rows actually removed. Two pocos with the same Id count once, because the
        /// second delete finds nothing.
        /// </summary>
        public int Delete(IEnumerable<RueckstandSAPPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [RueckstandSAP]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Removes every row of the table, with no condition.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSAP]"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        List<RueckstandSAPPoco> ReadAllFromCmdPostProcessRelations(List<RueckstandSAPPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Finds rows whose Alphaschein_Id is NULL. It selects the bare column list and table
        /// without the alias, so it passes _defaultSelectColumnsOrdinals with includeRelations
        /// false. ReaderToPoco then sets Alphaschein to null on every row returned.
        /// </summary>
        public ICollection<RueckstandSAPPoco> FindUnmatchedAlphaschein()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + _defaultSelectColumns + " From " + _table + "\r\n Where Alphaschein_Id IS NULL"))
            {
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

    }
}
