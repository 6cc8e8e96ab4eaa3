/*
 * Maps rows of the [Rueckruf] table to RueckrufPoco objects and back over OLE DB. Every statement
 * uses positional ? parameters, so the order in which parameters are added must match the column
 * order in its SQL string. Reads run through ReadAllFromCmd, which turns each row into a poco with
 * ReaderToPoco, guided by a ColumnOrdinals map that gives the reader position of each column.
 * Inserts, updates and deletes come in a single-row form and a batch form; the batch form prepares
 * one command and only swaps parameter values per poco. FindFiltered, FindAktuelle and FindBisEnde
 * build a WhereClause for FindEager, which joins charges and the completing user through the
 * lazily resolved sibling DAOs and folds one row per charge back into one poco per recall. The
 * static Add* helpers create parameters typed and sized to match the column metadata noted above
 * each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.Contracts;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System.Diagnostics.CodeAnalysis;
using ScanDAL;
using static JALRINIX.Common.DaoHelper;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Supplies the table name, alias, column lists and ordinal map through the overridden metadata
    /// members. It implements IRueckrufDao with the read, write and filter methods below.
    /// ColumnOrdinals is the second type argument of the base class, so the ordinal maps used here
    /// have the type the base class works with.
    /// </summary>
    public sealed class RueckrufDao : DaoBaseRange<RueckrufPoco, RueckrufDao.ColumnOrdinals>, IRueckrufDao
    {
        /// <summary>
        /// Bracketed table name. The same name is also written literally in the Insert, Update,
        /// Delete and FindEager SQL, so renaming the table means changing those strings as well.
        /// </summary>
        private const string _table = "[Rueckruf]";
        /// <summary>
        /// Table alias, set to "r" in the constructor. FindEager writes the same alias literally in
        /// its SQL ("[Rueckruf] r"), so the two must stay in step.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Holds "[Rueckruf] r", built in the constructor from Table and TableQualifier.
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The columns are listed in exactly the order of _defaultSelectColumnsOrdinals, from Id at
        /// 0 to WeitereLagerorte at 21. Reordering one without the other makes ReaderToPoco read
        /// values from the wrong positions.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Zulassungsnummer], [PZN], [DatumVon], [DatumBis], [HerstellerCode], [HerstellerBezeichnung], [Artikel], [Typ], [Grund], [Retourenmenge], [RetoureAnLieferant], [ErledigtDurch_Id], [ErledigtAm], [Bemerkung], [LetzterBezug], [LetzteBewegung], [LetzterLieferant], [Lagerstand], [WaWiQueryTime], [PrimaerLagerort], [WeitereLagerorte]";
        /// <summary>
        /// Same list with every opening bracket prefixed by the alias, so "[Id]" becomes "r.[Id]".
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Filled by the constructor through the out parameter of GetJoinedOrdinals. With the
        /// default ordinal map this is 21.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Size of the chunks in which DoFindByKey walks the keys it is given.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Creates every OleDb command this DAO runs, and provides the CachedSelect used by
        /// FindEager.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Not resolved in the constructor. It is first resolved when the RueckrufChargeDao
        /// property is read, which FindEager does.
        /// </summary>
        private readonly Lazy<IRueckrufChargeDao> _rueckrufChargeDao;

        /// <summary>
        /// Resolved lazily on first use of RueckrufUserDao, as with the charge DAO above.
        /// </summary>
        private readonly Lazy<IUserDao> _rueckrufUserDao;

        // Metadaten
        public override string Table => _table;
        /// <summary>
        /// The alias-related metadata is computed once in the constructor and interned. The
        /// properties only hand out the stored strings.
        /// </summary>
        public override string TableQualifier => _tableQualifier;
        public override string JoinedSelectTables => _joinedSelectTables;
        public override string DefaultSelectColumns => _defaultSelectColumns;
        /// <summary>
        /// Alias-qualified column list, suitable when the recall table appears under the alias r.
        /// </summary>
        public override string JoinedSelectColumns => _joinedSelectColumns;

        // versch. Meta-Informationen
        // Meta: [Id],integer,not null,identity,primarykey
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        // Meta: [Zulassungsnummer],nvarchar(70),null
        internal static OleDbParameter AddZulassungsnummer(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Zulassungsnummer]", OleDbType.VarWChar, 70);
        // Meta: [PZN],integer,null
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        // Meta: [DatumVon],date,null
        internal static OleDbParameter AddDatumVon(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[DatumVon]", OleDbType.Date);
        // Meta: [DatumBis],date,null
        internal static OleDbParameter AddDatumBis(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[DatumBis]", OleDbType.Date);
        // Meta: [HerstellerCode],nvarchar(60),null
        internal static OleDbParameter AddHerstellerCode(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[HerstellerCode]", OleDbType.VarWChar, 60);
        // Meta: [HerstellerBezeichnung],nvarchar(40),null
        internal static OleDbParameter AddHerstellerBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[HerstellerBezeichnung]", OleDbType.VarWChar, 40);
        // Meta: [Artikel],nvarchar(40),null
        internal static OleDbParameter AddArtikel(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Artikel]", OleDbType.VarWChar, 40);
        // Meta: [Typ],integer,not null
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        // Meta: [Grund],nvarchar(1000),null
        internal static OleDbParameter AddGrund(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Grund]", OleDbType.VarWChar, 1000);
        // Meta: [Retourenmenge],integer,not null,default(0)
        internal static OleDbParameter AddRetourenmenge(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Retourenmenge]", OleDbType.Integer);
        // Meta: [RetoureAnLieferant],nvarchar(100),null
        internal static OleDbParameter AddRetoureAnLieferant(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[RetoureAnLieferant]", OleDbType.VarWChar, 100);
        // Meta: [ErledigtDurch_Id],integer,null
        internal static OleDbParameter AddErledigtDurch_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[ErledigtDurch_Id]", OleDbType.Integer);
        // Meta: [ErledigtAm],datetime2,null
        internal static OleDbParameter AddErledigtAm(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[ErledigtAm]", OleDbType.Date);
        // Meta: [Bemerkung],nvarchar(1000),null
        internal static OleDbParameter AddBemerkung(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Bemerkung]", OleDbType.VarWChar, 1000);
        // Meta: [LetzterBezug],datetime2,null
        internal static OleDbParameter AddLetzterBezug(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[LetzterBezug]", OleDbType.Date);
        // Meta: [LetzteBewegung],datetime2,null
        internal static OleDbParameter AddLetzteBewegung(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[LetzteBewegung]", OleDbType.Date);
        // Meta: [LetzterLieferant],nvarchar(100),null
        internal static OleDbParameter AddLetzterLieferant(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[LetzterLieferant]", OleDbType.VarWChar, 100);
        // Meta: [Lagerstand],integer,null
        internal static OleDbParameter AddLagerstand(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Lagerstand]", OleDbType.Integer);
        // Meta: [WaWiQueryTime],datetime2,null
        internal static OleDbParameter AddWaWiQueryTime(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[WaWiQueryTime]", OleDbType.Date);
        // Meta: [PrimaerLagerort],nvarchar(50),null
        internal static OleDbParameter AddPrimaerLagerort(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[PrimaerLagerort]", OleDbType.VarWChar, 50);
        // Meta: [WeitereLagerorte],nvarchar(50),null
        internal static OleDbParameter AddWeitereLagerorte(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[WeitereLagerorte]", OleDbType.VarWChar, 50);

        /// <summary>
        /// The fixed 0..21 map used when a query selects _defaultSelectColumns unchanged.
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;
        /// <summary>
        /// Highest ordinal of the default map, which is 21.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;
        /// <summary>
        /// Set once in the constructor; it equals DefaultSelectMaxOrdinal because GetJoinedOrdinals
        /// only takes the maximum of the same map.
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Callback for extra joined columns. ReadAllFromCmd calls it only when includeRelations is
        /// true and GetJoinedOrdinals has returned a value.
        /// </summary>
        public Action<OleDbDataReader, RueckrufPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Casts the lazily injected interface to the concrete RueckrufChargeDao. The injected
        /// implementation must be that type, or the first use in FindEager throws
        /// InvalidCastException.
        /// </summary>
        private RueckrufChargeDao RueckrufChargeDao => (RueckrufChargeDao)_rueckrufChargeDao.Value;
        /// <summary>
        /// Same cast for the user DAO: the injected IUserDao must be a UserDao.
        /// </summary>
        private UserDao RueckrufUserDao => (UserDao)_rueckrufUserDao.Value;

        /// <summary>
        /// Gives the position of each column in a reader over the default select. Every field is
        /// set, so ReaderToPoco skips no column when this map is used.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Id = 0,
            Zulassungsnummer = 1,
            PZN = 2,
            DatumVon = 3,
            DatumBis = 4,
            HerstellerCode = 5,
            HerstellerBezeichnung = 6,
            Artikel = 7,
            Typ = 8,
            Grund = 9,
            Retourenmenge = 10,
            RetoureAnLieferant = 11,
            ErledigtDurch_Id = 12,
            ErledigtAm = 13,
            Bemerkung = 14,
            LetzterBezug = 15,
            LetzteBewegung = 16,
            LetzterLieferant = 17,
            Lagerstand = 18,
            WaWiQueryTime = 19,
            PrimaerLagerort = 20,
            WeitereLagerorte = 21,
        };

        /// <summary>
        /// Maps each column to its zero-based position in the current reader, or to null when the
        /// query does not select that column. ReaderToPoco skips null entries and leaves the poco's
        /// default value in place.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Needed by any read whose pocos are later passed to FindOneByKey, Update or Delete,
            /// since all of them match on Id.
            /// </summary>
            public int? Id;
            public int? Zulassungsnummer;
            public int? PZN;
            public int? DatumVon;
            public int? DatumBis;
            public int? HerstellerCode;
            public int? HerstellerBezeichnung;
            public int? Artikel;
            public int? Typ;
            public int? Grund;
            public int? Retourenmenge;
            public int? RetoureAnLieferant;
            public int? ErledigtDurch_Id;
            public int? ErledigtAm;
            public int? Bemerkung;
            public int? LetzterBezug;
            public int? LetzteBewegung;
            public int? LetzterLieferant;
            public int? Lagerstand;
            public int? WaWiQueryTime;
            public int? PrimaerLagerort;
            public int? WeitereLagerorte;

            /// <summary>
            /// Max over nullable ints ignores nulls and returns null only if every entry is null;
            /// the ?? turns that case into -1. The default map gives 21, and a map with only Id = 3
            /// and Typ = 7 set gives 7.
            /// </summary>
            public int MaxOrdinal => new[] {
                Id, Zulassungsnummer, PZN, DatumVon, DatumBis, HerstellerCode, HerstellerBezeichnung, Artikel, Typ, Grund, Retourenmenge, RetoureAnLieferant, ErledigtDurch_Id, ErledigtAm, Bemerkung, LetzterBezug, LetzteBewegung, LetzterLieferant, Lagerstand, WaWiQueryTime, PrimaerLagerort, WeitereLagerorte
            }.Max() ?? -1;

            /// <summary>
            /// Same over Min. The default map gives 0, and an all-null map gives -1.
            /// </summary>
            public int MinOrdinal => new[] {
                Id, Zulassungsnummer, PZN, DatumVon, DatumBis, HerstellerCode, HerstellerBezeichnung, Artikel, Typ, Grund, Retourenmenge, RetoureAnLieferant, ErledigtDurch_Id, ErledigtAm, Bemerkung, LetzterBezug, LetzteBewegung, LetzterLieferant, Lagerstand, WaWiQueryTime, PrimaerLagerort, WeitereLagerorte
            }.Min() ?? -1;
        }

        /// <summary>
        /// Stores the dependencies without resolving the lazy DAOs, then derives the alias strings.
        /// Table and TableQualifier are read through their properties, so _tableQualifier must be
        /// assigned before the two lines that use it.
        /// </summary>
        public RueckrufDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, Lazy<IRueckrufChargeDao> rueckrufChargeDao, Lazy<IUserDao> userDao)
        {
            _cmdFactory = oleDbCmdFactory;
            _rueckrufChargeDao = rueckrufChargeDao;
            _rueckrufUserDao = userDao;

            _tableQualifier = string.Intern("r");
            // Relies on _tableQualifier being set on the line above. If it were still null, the
            // concatenation would yield "[Rueckruf] " with no alias.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Turns "[Id], [PZN]" into "r.[Id], r.[PZN]". Every "[" in the list is replaced; this
            // works because no column name in the list contains a bracket of its own.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
            // Only the out value is used. It fills the readonly _defaultJoinedSelectMaxOrdinal,
            // which can be assigned here because this is the constructor.
            GetJoinedOrdinals(includeRelations: true, ordinals: DefaultSelectOrdinals, maxOrdinal: out _defaultJoinedSelectMaxOrdinal);
        }

        /// <summary>
        /// Reports the highest ordinal of ordinals through maxOrdinal and returns null as the
        /// joined-ordinal handle. The result depends only on ordinals. ReadAllFromCmd passes
        /// maxOrdinal on to its readCustomColumns callback.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Selects every row of the table, with columns and tables taken from the base helpers for
        /// the given includeRelations, and maps them through ReadAllFromCmd. There is no Where and
        /// no Order By, so rows come back in whatever order the database returns.
        /// </summary>
        protected override ICollection<RueckrufPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            {
                // The command is disposed only after the list has been built completely.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// Looks up one recall by poco.Id; no other field of the argument is used. SingleOrDefault
        /// returns null when no row matches and would throw on more than one row, which the primary
        /// key on Id rules out.
        /// </summary>
        public override RueckrufPoco FindOneByKey(RueckrufPoco poco, bool includeRelations = true)
        {
            // The condition is qualified with the alias, so it refers to the recall table's Id
            // column.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                // Binds the single ? placeholder. With OleDb the parameter name is only a label;
                // binding is by position.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }
        /// <summary>
        /// Walks the keys in chunks of 500 but still runs one FindOneByKey query per key, in input
        /// order. A key with no row adds a null entry, so the result has exactly one element per
        /// input key. For example, keys 4 and 9, where 9 has no row, give [poco for 4, null].
        /// </summary>
        protected override ICollection<RueckrufPoco> DoFindByKey(IEnumerable<RueckrufPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<RueckrufPoco>();
            foreach (var keyBatch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in keyBatch)
                {
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }
            return result;
        }
        /// <summary>
        /// Finds the recalls completed by the given user by comparing ErledigtDurch_Id with
        /// foreignKey.Id. The temporary poco routes the key through the same null-conditional read
        /// that the write methods use.
        /// </summary>
        public ICollection<RueckrufPoco> FindByFKeyErledigtDurch(UserPoco foreignKey, bool includeRelations)
        {
            var a = new RueckrufPoco() { ErledigtDurch = foreignKey };
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ErledigtDurch_Id]=?"))
            {
                // A null foreignKey, or one without an Id, becomes DBNull, so the column is then
                // compared with NULL.
                OleDbParameter p = cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
                { int? tmp = a.ErledigtDurch?.Id; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Runs cmd, maps each row with ReaderToPoco and returns the list after
        /// ReadAllFromCmdPostProcessRelations. The reader is disposed before post-processing
        /// starts. If readCustomColumns is given, it receives the reader, the new poco and the
        /// highest known ordinal, so it can read columns that come after the standard ones.
        /// </summary>
        protected override List<RueckrufPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, RueckrufPoco, int> readCustomColumns = null)
        {
            var result = new List<RueckrufPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // Computed once per command, not per row. maxOrdinal comes from ordinals; the
                // default map gives 21.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (reader.Read())
                {
                    var rueckruf = ReaderToPoco(reader, includeRelations, ordinals);
                    // A null from ReaderToPoco skips the row without adding it to the result.
                    if (rueckruf == null) continue;
                    // Both conditions are needed, because joinedOrdinals.Value would throw on a
                    // null handle.
                    if (includeRelations && joinedOrdinals != null)
                    {
                        JoinedSelectReading(reader, rueckruf, joinedOrdinals.Value);
                    }
                    // Runs after the standard columns and any joined columns have been read, so
                    // the callback sees a filled poco.
                    readCustomColumns?.Invoke(reader, rueckruf, maxOrdinal);
                    result.Add(rueckruf);
                }        
            }
            // Post-processing hook; the method it calls returns the list as it is.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Builds one poco from the current reader row, reading only the columns whose ordinal is
        /// set. Strings, nullable ints and dates go through CheckForDBNull. Id, Typ and
        /// Retourenmenge are read with GetFieldValue&lt;int&gt; directly, which matches their
        /// not-null columns; a NULL in any of them would throw.
        /// </summary>
        protected override RueckrufPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var result = new RueckrufPoco();
            // ErledigtDurch starts as a key-only placeholder so the ErledigtDurch_Id step below
            // can set its Id. If the query does not select that column, the placeholder stays in
            // place with its default Id.
            result.ErledigtDurch = new UserPoco() { IsKeyOnly = true };
            if(ordinals.Id != null) result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
            if(ordinals.Zulassungsnummer != null) result.Zulassungsnummer = reader.CheckForDBNull<string>(ordinals.Zulassungsnummer.Value);
            if(ordinals.PZN != null) result.PZN = reader.CheckForDBNull<int?>(ordinals.PZN.Value);
            if(ordinals.DatumVon != null) result.DatumVon = reader.CheckForDBNull<DateTime?>(ordinals.DatumVon.Value);
            if(ordinals.DatumBis != null) result.DatumBis = reader.CheckForDBNull<DateTime?>(ordinals.DatumBis.Value);
            if(ordinals.HerstellerCode != null) result.HerstellerCode = reader.CheckForDBNull<string>(ordinals.HerstellerCode.Value);
            if(ordinals.HerstellerBezeichnung != null) result.HerstellerBezeichnung = reader.CheckForDBNull<string>(ordinals.HerstellerBezeichnung.Value);
            if(ordinals.Artikel != null) result.Artikel = reader.CheckForDBNull<string>(ordinals.Artikel.Value);
            // The int is cast to RueckrufTyp without a range check, so a number with no named
            // member still becomes an enum value.
            if(ordinals.Typ != null) result.Typ = (RueckrufTyp)reader.GetFieldValue<int>(ordinals.Typ.Value);
            if(ordinals.Grund != null) result.Grund = reader.CheckForDBNull<string>(ordinals.Grund.Value);
            if(ordinals.Retourenmenge != null) result.Retourenmenge = reader.GetFieldValue<int>(ordinals.Retourenmenge.Value);
            if(ordinals.RetoureAnLieferant != null) result.RetoureAnLieferant = reader.CheckForDBNull<string>(ordinals.RetoureAnLieferant.Value);
            // A non-null column value sets the placeholder's Id, and DBNull replaces the
            // placeholder with null. After this step, ErledigtDurch is null exactly when the row
            // has no completing user. The direct (int) unboxing requires the provider to return an
            // Int32.
            if(ordinals.ErledigtDurch_Id != null && result.ErledigtDurch != null){var propsourcetmp = reader.GetValue(ordinals.ErledigtDurch_Id.Value); if(propsourcetmp != null && propsourcetmp != DBNull.Value){result.ErledigtDurch.Id = (int)propsourcetmp;}else{result.ErledigtDurch = null;}}
            if(ordinals.ErledigtAm != null) result.ErledigtAm = reader.CheckForDBNull<DateTime?>(ordinals.ErledigtAm.Value);
            if(ordinals.Bemerkung != null) result.Bemerkung = reader.CheckForDBNull<string>(ordinals.Bemerkung.Value);
            if(ordinals.LetzterBezug != null) result.LetzterBezug = reader.CheckForDBNull<DateTime?>(ordinals.LetzterBezug.Value);
            if(ordinals.LetzteBewegung != null) result.LetzteBewegung = reader.CheckForDBNull<DateTime?>(ordinals.LetzteBewegung.Value);
            if(ordinals.LetzterLieferant != null) result.LetzterLieferant = reader.CheckForDBNull<string>(ordinals.LetzterLieferant.Value);
            if(ordinals.Lagerstand != null) result.Lagerstand = reader.CheckForDBNull<int?>(ordinals.Lagerstand.Value);
            if(ordinals.WaWiQueryTime != null) result.WaWiQueryTime = reader.CheckForDBNull<DateTime?>(ordinals.WaWiQueryTime.Value);
            if(ordinals.PrimaerLagerort != null) result.PrimaerLagerort = reader.CheckForDBNull<string>(ordinals.PrimaerLagerort.Value);
            if(ordinals.WeitereLagerorte != null) result.WeitereLagerorte = reader.CheckForDBNull<string>(ordinals.WeitereLagerorte.Value);
            return result;
        }

        /// <summary>
        /// Inserts one recall and writes the generated key back into poco.Id; Id itself is not
        /// sent. The 21 parameters must be added in the column order of the Insert statement,
        /// because OleDb binds ? placeholders by position and not by name.
        /// </summary>
        public void Insert(RueckrufPoco poco)
        {
            // OUTPUT INSERTED.[Id] makes the insert return the new identity value as a one-row
            // result. That is why the command is run with ExecuteReader and not ExecuteNonQuery.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Rueckruf]([Zulassungsnummer], [PZN], [DatumVon], [DatumBis], [HerstellerCode], [HerstellerBezeichnung], [Artikel], [Typ], [Grund], [Retourenmenge], [RetoureAnLieferant], [ErledigtDurch_Id], [ErledigtAm], [Bemerkung], [LetzterBezug], [LetzteBewegung], [LetzterLieferant], [Lagerstand], [WaWiQueryTime], [PrimaerLagerort], [WeitereLagerorte]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                { var p = cmd.Parameters.Add("[Zulassungsnummer]", OleDbType.VarWChar, 70); object tmp = poco.Zulassungsnummer; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[PZN]", OleDbType.Integer); int? tmp = poco.PZN; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[DatumVon]", OleDbType.Date); DateTime? tmp = poco.DatumVon; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[DatumBis]", OleDbType.Date); DateTime? tmp = poco.DatumBis; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[HerstellerCode]", OleDbType.VarWChar, 60); object tmp = poco.HerstellerCode; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[HerstellerBezeichnung]", OleDbType.VarWChar, 40); object tmp = poco.HerstellerBezeichnung; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Artikel]", OleDbType.VarWChar, 40); object tmp = poco.Artikel; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Typ]", OleDbType.Integer); p.Value = (int)poco.Typ; }
                { var p = cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000); object tmp = poco.Grund; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Retourenmenge]", OleDbType.Integer); p.Value = poco.Retourenmenge; }
                { var p = cmd.Parameters.Add("[RetoureAnLieferant]", OleDbType.VarWChar, 100); object tmp = poco.RetoureAnLieferant; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer); int? tmp = poco.ErledigtDurch?.Id; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date); DateTime? tmp = poco.ErledigtAm; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000); object tmp = poco.Bemerkung; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date); DateTime? tmp = poco.LetzterBezug; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date); DateTime? tmp = poco.LetzteBewegung; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[LetzterLieferant]", OleDbType.VarWChar, 100); object tmp = poco.LetzterLieferant; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer); int? tmp = poco.Lagerstand; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date); DateTime? tmp = poco.WaWiQueryTime; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[PrimaerLagerort]", OleDbType.VarWChar, 50); object tmp = poco.PrimaerLagerort; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[WeitereLagerorte]", OleDbType.VarWChar, 50); object tmp = poco.WeitereLagerorte; p.Value = tmp == null ? DBNull.Value : tmp; }
                // Prepare needs every parameter typed, and every variable-length one sized, which
                // the Add calls above do.
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // The single result row carries the new Id in column 0.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }
        /// <summary>
        /// Inserts each poco with one prepared command and writes each generated Id back into its
        /// poco. Returns the number of inserts run, which equals the number of pocos unless one
        /// throws. This method opens no transaction of its own, so a failure stops the loop after
        /// the earlier rows have been inserted.
        /// </summary>
        public int Insert(IEnumerable<RueckrufPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Rueckruf]([Zulassungsnummer], [PZN], [DatumVon], [DatumBis], [HerstellerCode], [HerstellerBezeichnung], [Artikel], [Typ], [Grund], [Retourenmenge], [RetoureAnLieferant], [ErledigtDurch_Id], [ErledigtAm], [Bemerkung], [LetzterBezug], [LetzteBewegung], [LetzterLieferant], [Lagerstand], [WaWiQueryTime], [PrimaerLagerort], [WeitereLagerorte]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once, in placeholder order and with types and sizes, so
                // Prepare can run before the loop. Inside the loop only their Value is replaced,
                // looked up by name.
                cmd.Parameters.Add("[Zulassungsnummer]", OleDbType.VarWChar, 70);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[DatumVon]", OleDbType.Date);
                cmd.Parameters.Add("[DatumBis]", OleDbType.Date);
                cmd.Parameters.Add("[HerstellerCode]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[HerstellerBezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[Artikel]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Retourenmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[RetoureAnLieferant]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date);
                cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date);
                cmd.Parameters.Add("[LetzterLieferant]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
                cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date);
                cmd.Parameters.Add("[PrimaerLagerort]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WeitereLagerorte]", OleDbType.VarWChar, 50);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Null references and empty nullables become DBNull, as in the single-row Insert.
                // Typ is sent as its int value and Retourenmenge as is.
                foreach (var poco in pocos)
                {
                    { object tmp = poco.Zulassungsnummer; cmd.Parameters["[Zulassungsnummer]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.PZN; cmd.Parameters["[PZN]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.DatumVon; cmd.Parameters["[DatumVon]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.DatumBis; cmd.Parameters["[DatumBis]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.HerstellerCode; cmd.Parameters["[HerstellerCode]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.HerstellerBezeichnung; cmd.Parameters["[HerstellerBezeichnung]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.Artikel; cmd.Parameters["[Artikel]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { cmd.Parameters["[Typ]"].Value = (int)poco.Typ; }
                    { object tmp = poco.Grund; cmd.Parameters["[Grund]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { cmd.Parameters["[Retourenmenge]"].Value = poco.Retourenmenge; }
                    { object tmp = poco.RetoureAnLieferant; cmd.Parameters["[RetoureAnLieferant]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.ErledigtDurch?.Id; cmd.Parameters["[ErledigtDurch_Id]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.ErledigtAm; cmd.Parameters["[ErledigtAm]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.Bemerkung; cmd.Parameters["[Bemerkung]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { DateTime? tmp = poco.LetzterBezug; cmd.Parameters["[LetzterBezug]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.LetzteBewegung; cmd.Parameters["[LetzteBewegung]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.LetzterLieferant; cmd.Parameters["[LetzterLieferant]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.Lagerstand; cmd.Parameters["[Lagerstand]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.WaWiQueryTime; cmd.Parameters["[WaWiQueryTime]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.PrimaerLagerort; cmd.Parameters["[PrimaerLagerort]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.WeitereLagerorte; cmd.Parameters["[WeitereLagerorte]"].Value = tmp == null ? DBNull.Value : tmp; }
                    // Each execution returns one row holding the new Id. The using block disposes
                    // the reader before the next iteration runs the command again.
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counts every successful insert, since each one yields exactly one new row.
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Overwrites all 21 data columns of the row whose Id equals poco.Id with the poco's
        /// values, nulls included. Returns true if at least one row was affected and false when no
        /// row has that Id.
        /// </summary>
        public bool Update(RueckrufPoco poco)
        {
            // [Id] is the last placeholder, so its parameter must be added last.
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Rueckruf] Set [Zulassungsnummer]=?, [PZN]=?, [DatumVon]=?, [DatumBis]=?, [HerstellerCode]=?, [HerstellerBezeichnung]=?, [Artikel]=?, [Typ]=?, [Grund]=?, [Retourenmenge]=?, [RetoureAnLieferant]=?, [ErledigtDurch_Id]=?, [ErledigtAm]=?, [Bemerkung]=?, [LetzterBezug]=?, [LetzteBewegung]=?, [LetzterLieferant]=?, [Lagerstand]=?, [WaWiQueryTime]=?, [PrimaerLagerort]=?, [WeitereLagerorte]=?
  Where [Id]=?"))
            {
                { var p = cmd.Parameters.Add("[Zulassungsnummer]", OleDbType.VarWChar, 70); object tmp = poco.Zulassungsnummer; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[PZN]", OleDbType.Integer); int? tmp = poco.PZN; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[DatumVon]", OleDbType.Date); DateTime? tmp = poco.DatumVon; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[DatumBis]", OleDbType.Date); DateTime? tmp = poco.DatumBis; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[HerstellerCode]", OleDbType.VarWChar, 60); object tmp = poco.HerstellerCode; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[HerstellerBezeichnung]", OleDbType.VarWChar, 40); object tmp = poco.HerstellerBezeichnung; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Artikel]", OleDbType.VarWChar, 40); object tmp = poco.Artikel; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Typ]", OleDbType.Integer); p.Value = (int)poco.Typ; }
                { var p = cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000); object tmp = poco.Grund; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Retourenmenge]", OleDbType.Integer); p.Value = poco.Retourenmenge; }
                { var p = cmd.Parameters.Add("[RetoureAnLieferant]", OleDbType.VarWChar, 100); object tmp = poco.RetoureAnLieferant; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer); int? tmp = poco.ErledigtDurch?.Id; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date); DateTime? tmp = poco.ErledigtAm; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000); object tmp = poco.Bemerkung; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date); DateTime? tmp = poco.LetzterBezug; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date); DateTime? tmp = poco.LetzteBewegung; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[LetzterLieferant]", OleDbType.VarWChar, 100); object tmp = poco.LetzterLieferant; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer); int? tmp = poco.Lagerstand; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date); DateTime? tmp = poco.WaWiQueryTime; p.Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                { var p = cmd.Parameters.Add("[PrimaerLagerort]", OleDbType.VarWChar, 50); object tmp = poco.PrimaerLagerort; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[WeitereLagerorte]", OleDbType.VarWChar, 50); object tmp = poco.WeitereLagerorte; p.Value = tmp == null ? DBNull.Value : tmp; }
                { var p = cmd.Parameters.Add("[Id]", OleDbType.Integer); p.Value = poco.Id; }
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // ExecuteNonQuery returns the number of affected rows; 0 means the Id was not
                // found.
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        /// <summary>
        /// Batch form of Update using one prepared command. It counts only the pocos whose Id
        /// matched a row, so the result can be lower than the number of pocos; three pocos with one
        /// unknown Id give 2.
        /// </summary>
        public int Update(IEnumerable<RueckrufPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Update [Rueckruf] Set [Zulassungsnummer]=?, [PZN]=?, [DatumVon]=?, [DatumBis]=?, [HerstellerCode]=?, [HerstellerBezeichnung]=?, [Artikel]=?, [Typ]=?, [Grund]=?, [Retourenmenge]=?, [RetoureAnLieferant]=?, [ErledigtDurch_Id]=?, [ErledigtAm]=?, [Bemerkung]=?, [LetzterBezug]=?, [LetzteBewegung]=?, [LetzterLieferant]=?, [Lagerstand]=?, [WaWiQueryTime]=?, [PrimaerLagerort]=?, [WeitereLagerorte]=?
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Zulassungsnummer]", OleDbType.VarWChar, 70);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[DatumVon]", OleDbType.Date);
                cmd.Parameters.Add("[DatumBis]", OleDbType.Date);
                cmd.Parameters.Add("[HerstellerCode]", OleDbType.VarWChar, 60);
                cmd.Parameters.Add("[HerstellerBezeichnung]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[Artikel]", OleDbType.VarWChar, 40);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Grund]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[Retourenmenge]", OleDbType.Integer);
                cmd.Parameters.Add("[RetoureAnLieferant]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[ErledigtDurch_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
                cmd.Parameters.Add("[Bemerkung]", OleDbType.VarWChar, 1000);
                cmd.Parameters.Add("[LetzterBezug]", OleDbType.Date);
                cmd.Parameters.Add("[LetzteBewegung]", OleDbType.Date);
                cmd.Parameters.Add("[LetzterLieferant]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
                cmd.Parameters.Add("[WaWiQueryTime]", OleDbType.Date);
                cmd.Parameters.Add("[PrimaerLagerort]", OleDbType.VarWChar, 50);
                cmd.Parameters.Add("[WeitereLagerorte]", OleDbType.VarWChar, 50);
                // Declared last to match the Where placeholder that follows the 21 Set
                // placeholders.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    { object tmp = poco.Zulassungsnummer; cmd.Parameters["[Zulassungsnummer]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.PZN; cmd.Parameters["[PZN]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.DatumVon; cmd.Parameters["[DatumVon]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.DatumBis; cmd.Parameters["[DatumBis]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.HerstellerCode; cmd.Parameters["[HerstellerCode]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.HerstellerBezeichnung; cmd.Parameters["[HerstellerBezeichnung]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.Artikel; cmd.Parameters["[Artikel]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { cmd.Parameters["[Typ]"].Value = (int)poco.Typ; }
                    { object tmp = poco.Grund; cmd.Parameters["[Grund]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { cmd.Parameters["[Retourenmenge]"].Value = poco.Retourenmenge; }
                    { object tmp = poco.RetoureAnLieferant; cmd.Parameters["[RetoureAnLieferant]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.ErledigtDurch?.Id; cmd.Parameters["[ErledigtDurch_Id]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.ErledigtAm; cmd.Parameters["[ErledigtAm]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.Bemerkung; cmd.Parameters["[Bemerkung]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { DateTime? tmp = poco.LetzterBezug; cmd.Parameters["[LetzterBezug]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.LetzteBewegung; cmd.Parameters["[LetzteBewegung]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.LetzterLieferant; cmd.Parameters["[LetzterLieferant]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { int? tmp = poco.Lagerstand; cmd.Parameters["[Lagerstand]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { DateTime? tmp = poco.WaWiQueryTime; cmd.Parameters["[WaWiQueryTime]"].Value = tmp.HasValue ? (object)tmp.GetValueOrDefault() : DBNull.Value; }
                    { object tmp = poco.PrimaerLagerort; cmd.Parameters["[PrimaerLagerort]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { object tmp = poco.WeitereLagerorte; cmd.Parameters["[WeitereLagerorte]"].Value = tmp == null ? DBNull.Value : tmp; }
                    { cmd.Parameters["[Id]"].Value = poco.Id; }
                    // Only executions that changed a row are counted.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Deletes the row with poco.Id. The affected-row count is discarded, so deleting an Id
        /// that has no row raises no error.
        /// </summary>
        public void Delete(RueckrufPoco poco)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Rueckruf]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Deletes by Id for each poco with one prepared command and returns how many deletes hit a
        /// row. A duplicate Id counts once, because the second delete finds nothing.
        /// </summary>
        public int Delete(IEnumerable<RueckrufPoco> pocos)
        {
            int count = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Rueckruf]
  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos)
                {
                    // Only the Id value changes between executions; the type was fixed before
                    // Prepare.
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        count++;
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
            using (var cmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Rueckruf]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Receives the finished list from ReadAllFromCmd and returns it unchanged.
        /// </summary>
        private List<RueckrufPoco> ReadAllFromCmdPostProcessRelations(List<RueckrufPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// The window ends at today's midnight (DateTime.Today) and starts daysPast days earlier.
        /// For example, daysPast = 30 gives from = today minus 30 days and to = today. A negative
        /// daysPast puts from after to.
        /// </summary>
        public List<RueckrufPoco> FindAktuelle(bool? freigegeben, int daysPast)
        {
            var now = DateTime.Today;
            // Multiplying by -1 turns the number of past days into a negative offset.
            var past = now.AddDays(daysPast * -1);
            return FindFiltered(freigegeben, from: past, to: now);
        }

        /// <summary>
        /// freigegeben filters by completion: true keeps rows with an ErledigtAm value, false keeps
        /// rows without one, and null skips that condition. The date condition on DatumVon and
        /// DatumBis is added in every case, with from and to passed through as given and both flags
        /// set to true.
        /// </summary>
        public List<RueckrufPoco> FindFiltered(bool? freigegeben, DateTime? from, DateTime? to)
        {
            var where = new WhereClause();
            {
                if (freigegeben.HasValue)
                {
                    // The conditions compare the raw column name without the alias; FindEager's
                    // SQL has no other ErledigtAm column in its joins only if the user and charge
                    // tables lack one, which the shown columns do not settle.
                    if (freigegeben.Value)
                        where.AddCNFClause("ErledigtAm IS NOT NULL");
                    else
                        where.AddCNFClause("ErledigtAm IS NULL");
                }
            }
            where.AddCNFClauseDateTimeRangeOverlap("DatumVon", "DatumBis", from, true, to, true);
            // Rows come back grouped per recall, with charges and the completing user attached.
            return FindEager(where);
        }

        /// <summary>
        /// Returns the recalls whose DatumBis is at or before to. Rows with a NULL DatumBis fail
        /// the comparison and are not returned.
        /// </summary>
        public List<RueckrufPoco> FindBisEnde(DateTime to)
        {
            // The parameter is created by AddDatumBis, so it is typed as a date like the column.
            var where = new WhereClause();
            where.AddCNFClause("DatumBis <= ?", paras => AddDatumBis(paras).Value = to);
            return FindEager(where);
        }

        /// <summary>
        /// Runs one joined select for the given conditions and returns one poco per recall, with
        /// its charges, its completing user and a count of its own documents. The LEFT JOINs
        /// produce one row per charge, or a single row for a recall with no charges. All rows are
        /// mapped first, then merged by recall.
        /// </summary>
        private List<RueckrufPoco> FindEager(WhereClause where)
        {
            // The anonymous-type names r, c and u are the same letters as the SQL aliases of the
            // three tables. Reading RueckrufChargeDao and RueckrufUserDao here resolves both lazy
            // dependencies. The correlated subquery counts the Dokument rows with IstEigen = 1
            // that are linked through Beleg to this recall.
            var lines = _cmdFactory.CachedSelect(new { r = Columns(this), c = Columns(RueckrufChargeDao), u = Columns(RueckrufUserDao) },
                $@"SELECT #columns# , (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.Rueckruf_Id = r.Id AND Dokument.IstEigen = 1) as EigeneDokumente
            FROM [Rueckruf] r 
              LEFT JOIN [RueckrufCharge] c ON r.Id = c.Kopf_Id
              LEFT JOIN [User] u ON r.ErledigtDurch_Id = u.Id 
            #where#
            ORDER BY r.Artikel, c.Bezeichnung", where,
                (cols, reader, custOrdinal) =>
                {
                    // Each row yields a new recall poco, even when several rows belong to the same
                    // recall; the grouping below merges them.
                    var rueckruf = cols.r.GetPoco(reader);
                    var charge = cols.c.GetPoco(reader);
                    var user = cols.u.GetPoco(reader);
                    // When charge is null, Chargen is not assigned here and keeps whatever the new
                    // poco holds.
                    if (charge != null)
                        rueckruf.Chargen = new[] { charge }.ToList();
                    // custOrdinal is the position from which the lambda reads the EigeneDokumente
                    // count produced by the subquery.
                    rueckruf.EigeneDokumente = reader.CheckForDBNull<int>(custOrdinal);
                    // Replaces whatever GetPoco set with the joined user poco.
                    rueckruf.ErledigtDurch = user;
                    return rueckruf;
                })
                .GroupBy(r => r, RueckrufPoco.KeyEqComparer)
                .ToList();
            // GroupBy keeps the groups in order of first appearance, so the ORDER BY on Artikel
            // carries over. Each group's Key is the poco of its first row, because the key
            // selector returns the element itself.
            var result = new List<RueckrufPoco>();
            foreach (var lineEnumerator in lines)
            {
                // Skip(1).Any() is true only for groups of two or more rows, which means a recall
                // with several charges. For example, rows for charges A and B give Key.Chargen =
                // [A, B]. A single-row group keeps its own one-charge list, or no list at all.
                if (lineEnumerator.Skip(1).Any())
                {
                    // Replaces the first row's one-element list with the charges of all rows in
                    // the group, in row order. Rows of one recall share an Artikel, so that order
                    // follows c.Bezeichnung.
                    lineEnumerator.Key.Chargen = lineEnumerator.SelectMany(r => r.Chargen).ToList();
                }
                // Only the Key poco is kept; the other row pocos of the group are dropped after
                // their charges have been taken.
                result.Add(lineEnumerator.Key);
            }
            return result;
        }
    }
}
