/*
 * Maps rows of the [Kondition] table to KonditionPoco objects over OLE DB and writes them back
 * with insert, update and delete statements. Every read builds a Select from a column list and
 * table text, binds values to positional ? placeholders, and passes the command to ReadAllFromCmd.
 * ReadAllFromCmd calls ReaderToPoco once per row, using a ColumnOrdinals struct that gives each
 * column's position in the result. Foreign keys come back as key-only stub objects holding just an
 * Id, or as null when the column is NULL. Each write adds its parameters in the same order as the
 * columns in its SQL text. The batch variants create and prepare one command, then rebind its
 * values for each item.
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
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// The DAO for the Kondition table. Column knowledge lives in three places that must agree: the
    /// select column string, the _defaultSelectColumnsOrdinals map, and the column lists inside the
    /// insert and update SQL with their parameter sequences. Adding or reordering a column means
    /// changing all three, and also ColumnOrdinals and ReaderToPoco.
    /// </summary>
    public sealed class KonditionDao : DaoBaseRange<KonditionPoco, KonditionDao.ColumnOrdinals>, IKonditionDao
    {
        /// <summary>
        /// Bracketed table name, used as-is in the joined table text built in the constructor. The
        /// write statements spell out [Kondition] separately rather than reading this constant.
        /// </summary>
        private const string _table = "[Kondition]";
        /// <summary>
        /// Alias for the table in selects, set once in the constructor. Every Where clause in the
        /// Find methods prefixes its column with it, so it must match the alias inside
        /// _joinedSelectTables.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Table text for selects with the alias appended, e.g. "[Kondition] a".
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Column order here fixes the ordinal of each column in an unaliased select: [Id] is 0 and
        /// [ZuAktionenSession_Id] is 23, which must match _defaultSelectColumnsOrdinals entry for
        /// entry. Reordering this string without updating that map makes ReaderToPoco read the
        /// wrong fields.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [ZuKontraktPosition_Id], [ZuMischgruppe_Id], [GueltigVon], [GueltigBis], [Rabattform], [EinschreiberSAPId], [EinschreiberVon], [EinschreiberBis], [EinschreiberWiederholungenTage], [EinschreiberWiederholungenAnz], [EinschreiberEndeBeiZielmenge], [EinschreiberArtRelevanz], [EinschreiberAufstocken], [EinschreiberAufstockfaktor], [EinschreiberZielmenge], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id]";
        /// <summary>
        /// Same list as _defaultSelectColumns with every column prefixed by the alias, built in the
        /// constructor so it matches the text in _joinedSelectTables.
        /// </summary>
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Chunk size passed to Batch in DoFindByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Source of every OleDbCommand this class runs. It is set only in the constructor, which
        /// rejects null.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// These overrides expose the SQL fragments so that SelectColumns and SelectTables can pick
        /// the plain or the joined form.
        /// </summary>
        public override string Table { get { return _table; } }
        public override string TableQualifier { get { return _tableQualifier; } }
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
        public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
        public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Static helpers that each add one typed parameter for a column. The default name is the
        /// bracketed column name, and a caller may pass another. Their types, sizes and precisions
        /// match those used inline in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
        internal static OleDbParameter AddZuKontraktPosition_Id(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[ZuKontraktPosition_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddZuMischgruppe_Id(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[ZuMischgruppe_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddGueltigVon(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[GueltigVon]", OleDbType.DBDate); }
        internal static OleDbParameter AddGueltigBis(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[GueltigBis]", OleDbType.DBDate); }
        internal static OleDbParameter AddRabattform(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[Rabattform]", OleDbType.Integer); }
        /// <summary>
        /// VarWChar with size 10 mirrors the inline parameter in the write methods.
        /// </summary>
        internal static OleDbParameter AddEinschreiberSAPId(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberSAPId]", OleDbType.VarWChar, 10); }
        internal static OleDbParameter AddEinschreiberVon(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberVon]", OleDbType.DBDate); }
        internal static OleDbParameter AddEinschreiberBis(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberBis]", OleDbType.DBDate); }
        internal static OleDbParameter AddEinschreiberWiederholungenTage(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberWiederholungenTage]", OleDbType.Integer); }
        internal static OleDbParameter AddEinschreiberWiederholungenAnz(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberWiederholungenAnz]", OleDbType.Integer); }
        internal static OleDbParameter AddEinschreiberEndeBeiZielmenge(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberEndeBeiZielmenge]", OleDbType.Boolean); }
        internal static OleDbParameter AddEinschreiberArtRelevanz(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberArtRelevanz]", OleDbType.Integer); }
        internal static OleDbParameter AddEinschreiberAufstocken(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberAufstocken]", OleDbType.Integer); }
        /// <summary>
        /// Decimal with size 5, precision 5 and scale 5, the same settings Insert and Update use
        /// for this column.
        /// </summary>
        internal static OleDbParameter AddEinschreiberAufstockfaktor(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EinschreiberAufstockfaktor]", OleDbType.Decimal, 5) { Precision = 5, Scale = 5 }); }
        internal static OleDbParameter AddEinschreiberZielmenge(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinschreiberZielmenge]", OleDbType.Integer); }
        internal static OleDbParameter AddEinkaufMenge(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinkaufMenge]", OleDbType.Integer); }
        /// <summary>
        /// The Einkauf value columns all use precision 15 and scale 2 here and in the write
        /// methods.
        /// </summary>
        internal static OleDbParameter AddEinkaufWert(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
        internal static OleDbParameter AddEinkaufRabatt(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufRabatt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
        internal static OleDbParameter AddEinkaufMengeUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinkaufMengeUeberweiser]", OleDbType.Integer); }
        internal static OleDbParameter AddEinkaufWertUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
        internal static OleDbParameter AddEinkaufMengeOhneUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[EinkaufMengeOhneUeberweiser]", OleDbType.Integer); }
        internal static OleDbParameter AddEinkaufWertOhneUeberweiser(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer); }

        /// <summary>
        /// Ordinal map for an unaliased select of _defaultSelectColumns.
        /// </summary>
        public override KonditionDao.ColumnOrdinals DefaultSelectOrdinals
        { get { return _defaultSelectColumnsOrdinals; } }
        /// <summary>
        /// Derived from the ordinal map each time it is read. With the default positions 0 to 23 it
        /// returns 23.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
        { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        public override int DefaultJoinedSelectMaxOrdinal
        { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Callback for reading extra joined columns into a poco. The constructor sets it to null.
        /// ReadAllFromCmd only calls it when GetJoinedOrdinals returns a value.
        /// </summary>
        public Action<OleDbDataReader, KonditionPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Position of each column in _defaultSelectColumns, counting from 0 in the order written
        /// there.
        /// </summary>
        protected readonly KonditionDao.ColumnOrdinals _defaultSelectColumnsOrdinals = new KonditionDao.ColumnOrdinals
        {
            Id = 0,
            ZuKontraktPosition_Id = 1,
            ZuMischgruppe_Id = 2,
            GueltigVon = 3,
            GueltigBis = 4,
            Rabattform = 5,
            EinschreiberSAPId = 6,
            EinschreiberVon = 7,
            EinschreiberBis = 8,
            EinschreiberWiederholungenTage = 9,
            EinschreiberWiederholungenAnz = 10,
            EinschreiberEndeBeiZielmenge = 11,
            EinschreiberArtRelevanz = 12,
            EinschreiberAufstocken = 13,
            EinschreiberAufstockfaktor = 14,
            EinschreiberZielmenge = 15,
            EinkaufMenge = 16,
            EinkaufWert = 17,
            EinkaufRabatt = 18,
            EinkaufMengeUeberweiser = 19,
            EinkaufWertUeberweiser = 20,
            EinkaufMengeOhneUeberweiser = 21,
            EinkaufWertOhneUeberweiser = 22,
            ZuAktionenSession_Id = 23
        };

        /// <summary>
        /// Requires a non-null command factory. It then builds the alias-based select fragments
        /// from the table name and the alias.
        /// </summary>
        public KonditionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory
                ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            // The alias must be assigned before the next two lines, because both read it through
            // the TableQualifier property. Set any later, it would still be null when they run.
            _tableQualifier = string.Intern("a");
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Prefixes every opening bracket with the alias. "[Id], [GueltigVon]" becomes "a.[Id],
            // a.[GueltigVon]". This relies on every column in _defaultSelectColumns being
            // bracketed and no name containing another '['.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

            JoinedSelectReading = null;
        }

        /// <summary>
        /// Reports the largest ordinal in the given map through maxOrdinal and returns null for the
        /// pointer. With the default map, maxOrdinal is 23. ReadAllFromCmd passes that value to
        /// readCustomColumns, so custom columns can be read past it.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, KonditionDao.ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        /// <summary>
        /// Selects every row of the table, with no Where clause. includeRelations chooses the
        /// column list and table text through SelectColumns and SelectTables.
        /// </summary>
        protected override ICollection<KonditionPoco> DoReadAll(bool includeRelations)
        {
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                + " From " + SelectTables(includeRelations)))
            {
                return ReadAllFromCmd(dbCmd, includeRelations);
            }
        }

        /// <summary>
        /// Looks up one row by poco.Id and reads only that property from the argument. It returns
        /// null when no row has that Id.
        /// </summary>
        public override KonditionPoco FindOneByKey(KonditionPoco poco, bool includeRelations = true)
        {
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[Id]=?"))
            {
                // The single ? in the Where clause is bound by position, so this one parameter
                // fills it whatever its name.
                dbCmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                // SingleOrDefault throws if the query returns more than one row, so this depends
                // on [Id] being unique.
                return ReadAllFromCmd(dbCmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns one entry per key, in the order the keys are enumerated. Keys with no matching
        /// row add null entries, because FindOneByKey returns null for them.
        /// </summary>
        protected override ICollection<KonditionPoco> DoFindByKey(IEnumerable<KonditionPoco> primaryKeys, bool includeRelations)
        {
            var result = new List<KonditionPoco>();
            // Batch groups the keys by _findByKeyBatchSize, but inside each group every key still
            // runs its own query through FindOneByKey. Three keys mean three round trips.
            foreach (var batchPk in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in batchPk)
                {
                    // A missing key adds null here rather than being skipped, so callers must
                    // expect null elements in the result.
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }
            return result;
        }
        /// <summary>
        /// Returns all Kondition rows whose [ZuKontraktPosition_Id] equals foreignKey.Id.
        /// </summary>
        public ICollection<KonditionPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations)
        {
            // Putting the key into a temporary poco lets the next lines use the same
            // null-propagating expression as the write methods.
            var key = new KonditionPoco { ZuKontraktPosition = foreignKey };
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuKontraktPosition_Id]=?"))
            {
                // A null foreignKey binds DBNull, and "=NULL" matches no row under standard SQL
                // null comparison, so the result is empty rather than the rows with a NULL key.
                dbCmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = (object)key.ZuKontraktPosition?.Id ?? DBNull.Value;
                return ReadAllFromCmd(dbCmd, includeRelations);
            }
        }
        /// <summary>
        /// Same pattern as FindByFKeyZuKontraktPosition, filtering on [ZuMischgruppe_Id]. A null
        /// foreignKey binds DBNull.
        /// </summary>
        public ICollection<KonditionPoco> FindByFKeyZuMischgruppe(MischgruppePoco foreignKey, bool includeRelations)
        {
            var key = new KonditionPoco { ZuMischgruppe = foreignKey };
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuMischgruppe_Id]=?"))
            {
                dbCmd.Parameters.Add("[ZuMischgruppe_Id]", OleDbType.Integer).Value = (object)key.ZuMischgruppe?.Id ?? DBNull.Value;
                return ReadAllFromCmd(dbCmd, includeRelations);
            }
        }
        /// <summary>
        /// Same pattern, filtering on [ZuAktionenSession_Id]. A null foreignKey binds DBNull.
        /// </summary>
        public ICollection<KonditionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            var key = new KonditionPoco { ZuAktionenSession = foreignKey };
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations)
                + " From " + SelectTables(includeRelations) + @"
 Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"))
            {
                dbCmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (object)key.ZuAktionenSession?.Id ?? DBNull.Value;
                return ReadAllFromCmd(dbCmd, includeRelations);
            }
        }

        /// <summary>
        /// Runs the command and builds one poco per row through ReaderToPoco. It then optionally
        /// applies the joined callback and the caller's readCustomColumns. The list goes through
        /// ReadAllFromCmdPostProcessRelations before it is returned. An empty result set yields an
        /// empty list, never null.
        /// </summary>
        protected override List<KonditionPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, KonditionDao.ColumnOrdinals ordinals, Action<OleDbDataReader, KonditionPoco, int> readCustomColumns = null)
        {
            var result = new List<KonditionPoco>();
            using (var dataReader = cmd.ExecuteReader())
            {
                // Computed once per reader rather than once per row, because it depends only on
                // the ordinal map.
                IntPtr? ptrOrdinals_Dummy = GetJoinedOrdinals(includeRelations, ordinals, out var joinedOrdinalMax);

                while (dataReader.Read())
                {
                    var poco = ReaderToPoco(dataReader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco returns null are left out of the result.
                    if (poco != null)
                    {
                        // Requires both includeRelations and a pointer. GetJoinedOrdinals returns
                        // null, so JoinedSelectReading is not invoked.
                        if (includeRelations && ptrOrdinals_Dummy.HasValue)
                        { JoinedSelectReading(dataReader, poco, ptrOrdinals_Dummy.Value); }

                        // readCustomColumns receives the highest ordinal already consumed, e.g. 23
                        // for the default map, so it can read columns that follow.
                        if (readCustomColumns != null)
                        { readCustomColumns(dataReader, poco, joinedOrdinalMax); }

                        result.Add(poco);
                    }
                }
            }

            // Post-processing sees the complete list only after the reader has been disposed.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// Fills a new KonditionPoco from the current reader row. Each property is read only if its
        /// ordinal is set, so a partial ColumnOrdinals map leaves the other properties at their
        /// defaults. Non-nullable columns are read with GetFieldValue and nullable ones through the
        /// CheckForDBNull helpers.
        /// </summary>
        protected override KonditionPoco ReaderToPoco(OleDbDataReader reader, KonditionDao.ColumnOrdinals ordinals)
        {
            var result = new KonditionPoco();
            // Each foreign key starts as a stub marked IsKeyOnly. It is filled with just the Id,
            // or replaced by null when the column is NULL. If the column's ordinal is unset, the
            // stub stays with no Id assigned.
            result.ZuKontraktPosition = new KontraktPositionPoco { IsKeyOnly = true };
            result.ZuMischgruppe = new MischgruppePoco { IsKeyOnly = true };
            result.ZuAktionenSession = new AktionenSessionPoco { IsKeyOnly = true };

            // Id is read without a null check. A NULL here throws, because GetFieldValue does not
            // convert DBNull to int.
            if (ordinals.Id.HasValue)
            { result.Id = reader.GetFieldValue<int>(ordinals.Id.Value); }
            
            // GetValue returns DBNull for a NULL column. That case turns the reference into null,
            // and any other value is cast straight to int.
            if (ordinals.ZuKontraktPosition_Id.HasValue && result.ZuKontraktPosition != null)
            {
                var pk = reader.GetValue(ordinals.ZuKontraktPosition_Id.Value);
                // The (int) unbox requires the provider to return an Int32. Any other numeric type
                // would throw InvalidCastException here.
                if (null != pk && pk != DBNull.Value)
                { result.ZuKontraktPosition.Id = (int)pk; }
                else
                { result.ZuKontraktPosition = null; }
            }
            
            if (ordinals.ZuMischgruppe_Id.HasValue && result.ZuMischgruppe != null)
            {
                var pk = reader.GetValue(ordinals.ZuMischgruppe_Id.Value);
                if (null != pk && pk != DBNull.Value)
                { result.ZuMischgruppe.Id = (int)pk; }
                else
                { result.ZuMischgruppe = null; }
            }
            
            // GueltigVon is read through GetDBDate with no null handling, unlike GueltigBis below,
            // so a NULL start date is not mapped to null.
            if (ordinals.GueltigVon.HasValue)
            { result.GueltigVon = reader.GetDBDate(ordinals.GueltigVon.Value); }
            
            // Nullable dates go through CheckForDBNullDBDate. EinschreiberVon and EinschreiberBis
            // use the same helper.
            if (ordinals.GueltigBis.HasValue)
            { result.GueltigBis = reader.CheckForDBNullDBDate(ordinals.GueltigBis.Value); }
            
            // The stored integer is cast to the enum without a range check. A value with no named
            // member still yields an enum value rather than an error.
            if (ordinals.Rabattform.HasValue)
            { result.Rabattform = (RabattformEnum)reader.GetFieldValue<int>(ordinals.Rabattform.Value); }
            
            if (ordinals.EinschreiberSAPId.HasValue)
            { result.EinschreiberSAPId = reader.CheckForDBNull<string>(ordinals.EinschreiberSAPId.Value); }
            
            if (ordinals.EinschreiberVon.HasValue)
            { result.EinschreiberVon = reader.CheckForDBNullDBDate(ordinals.EinschreiberVon.Value); }
            
            if (ordinals.EinschreiberBis.HasValue)
            { result.EinschreiberBis = reader.CheckForDBNullDBDate(ordinals.EinschreiberBis.Value); }
            
            if (ordinals.EinschreiberWiederholungenTage.HasValue)
            { result.EinschreiberWiederholungenTage = reader.CheckForDBNull<int?>(ordinals.EinschreiberWiederholungenTage.Value); }
            
            if (ordinals.EinschreiberWiederholungenAnz.HasValue)
            { result.EinschreiberWiederholungenAnz = reader.CheckForDBNull<int?>(ordinals.EinschreiberWiederholungenAnz.Value); }
            
            if (ordinals.EinschreiberEndeBeiZielmenge.HasValue)
            { result.EinschreiberEndeBeiZielmenge = reader.CheckForDBNull<bool?>(ordinals.EinschreiberEndeBeiZielmenge.Value); }
            
            // NULL stays null, and any stored integer becomes the nullable enum without
            // validation. EinschreiberAufstocken below works the same way.
            if (ordinals.EinschreiberArtRelevanz.HasValue)
            { result.EinschreiberArtRelevanz = (EinschreiberRelevanzEnum?)(reader.CheckForDBNull<int?>(ordinals.EinschreiberArtRelevanz.Value)); }
            
            if (ordinals.EinschreiberAufstocken.HasValue)
            { result.EinschreiberAufstocken = (EinschreiberAufstockungEnum?)(reader.CheckForDBNull<int?>(ordinals.EinschreiberAufstocken.Value)); }
            
            if (ordinals.EinschreiberAufstockfaktor.HasValue)
            { result.EinschreiberAufstockfaktor = reader.CheckForDBNull<decimal?>(ordinals.EinschreiberAufstockfaktor.Value); }
            
            if (ordinals.EinschreiberZielmenge.HasValue)
            { result.EinschreiberZielmenge = reader.CheckForDBNull<int?>(ordinals.EinschreiberZielmenge.Value); }
            
            // The Einkauf quantities and values are read with GetFieldValue, so these columns are
            // treated as required and a NULL in any of them throws.
            if (ordinals.EinkaufMenge.HasValue)
            { result.EinkaufMenge = reader.GetFieldValue<int>(ordinals.EinkaufMenge.Value); }
            
            if (ordinals.EinkaufWert.HasValue)
            { result.EinkaufWert = reader.GetFieldValue<decimal>(ordinals.EinkaufWert.Value); }
            
            if (ordinals.EinkaufRabatt.HasValue)
            { result.EinkaufRabatt = reader.GetFieldValue<decimal>(ordinals.EinkaufRabatt.Value); }
            
            if (ordinals.EinkaufMengeUeberweiser.HasValue)
            { result.EinkaufMengeUeberweiser = reader.GetFieldValue<int>(ordinals.EinkaufMengeUeberweiser.Value); }
            
            if (ordinals.EinkaufWertUeberweiser.HasValue)
            { result.EinkaufWertUeberweiser = reader.GetFieldValue<decimal>(ordinals.EinkaufWertUeberweiser.Value); }
            
            if (ordinals.EinkaufMengeOhneUeberweiser.HasValue)
            { result.EinkaufMengeOhneUeberweiser = reader.GetFieldValue<int>(ordinals.EinkaufMengeOhneUeberweiser.Value); }
            
            if (ordinals.EinkaufWertOhneUeberweiser.HasValue)
            { result.EinkaufWertOhneUeberweiser = reader.GetFieldValue<decimal>(ordinals.EinkaufWertOhneUeberweiser.Value); }
            
            // Same stub-or-null handling as the other two foreign keys. It is placed last to match
            // ordinal 23.
            if (ordinals.ZuAktionenSession_Id.HasValue && result.ZuAktionenSession != null)
            {
                var pk = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                if (null != pk && pk != DBNull.Value)
                { result.ZuAktionenSession.Id = (int)pk; }
                else
                { result.ZuAktionenSession = null; }
            }
            
            return result;
        }

 #region Write-Methods

        /// <summary>
        /// Inserts one row and writes the database-generated key back into poco.Id. [Id] is not in
        /// the column list, so any Id already on the poco is ignored and overwritten.
        /// </summary>
        public void Insert(KonditionPoco poco)
        {
            // OUTPUT INSERTED.[Id] makes the insert return a one-row result with the new key. That
            // is why the method runs ExecuteReader instead of ExecuteNonQuery.
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Kondition]([ZuKontraktPosition_Id], [ZuMischgruppe_Id], [GueltigVon], [GueltigBis], [Rabattform], [EinschreiberSAPId], [EinschreiberVon], [EinschreiberBis], [EinschreiberWiederholungenTage], [EinschreiberWiederholungenAnz], [EinschreiberEndeBeiZielmenge], [EinschreiberArtRelevanz], [EinschreiberAufstocken], [EinschreiberAufstockfaktor], [EinschreiberZielmenge], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // OLE DB binds ? placeholders by position, so these 23 Add calls must stay in
                // exactly the order of the column list above. Names do not rescue a mismatch.
                dbCmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = (object)poco.ZuKontraktPosition?.Id ?? DBNull.Value;
                dbCmd.Parameters.Add("[ZuMischgruppe_Id]", OleDbType.Integer).Value = (object)poco.ZuMischgruppe?.Id ?? DBNull.Value;
                // GueltigVon and Rabattform are always sent as values. Optional fields map null to
                // DBNull through the (object) cast and the ?? operator.
                dbCmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
                dbCmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = (object)poco.GueltigBis ?? DBNull.Value;
                dbCmd.Parameters.Add("[Rabattform]", OleDbType.Integer).Value = (int)poco.Rabattform;
                dbCmd.Parameters.Add("[EinschreiberSAPId]", OleDbType.VarWChar, 10).Value = (object)poco.EinschreiberSAPId ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberVon]", OleDbType.DBDate).Value = (object)poco.EinschreiberVon ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberBis]", OleDbType.DBDate).Value = (object)poco.EinschreiberBis ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberWiederholungenTage]", OleDbType.Integer).Value = (object)poco.EinschreiberWiederholungenTage ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberWiederholungenAnz]", OleDbType.Integer).Value = (object)poco.EinschreiberWiederholungenAnz ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberEndeBeiZielmenge]", OleDbType.Boolean).Value = (object)poco.EinschreiberEndeBeiZielmenge ?? DBNull.Value;
                // The enum goes through int? first, so a null enum becomes DBNull and a set one
                // becomes its integer value.
                dbCmd.Parameters.Add("[EinschreiberArtRelevanz]", OleDbType.Integer).Value = (object)(int?)poco.EinschreiberArtRelevanz ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberAufstocken]", OleDbType.Integer).Value = (object)(int?)poco.EinschreiberAufstocken ?? DBNull.Value;
                dbCmd.Parameters.Add(new OleDbParameter("[EinschreiberAufstockfaktor]", OleDbType.Decimal, 5) { Value = (object)poco.EinschreiberAufstockfaktor ?? DBNull.Value, Precision = 5, Scale = 5 });
                dbCmd.Parameters.Add("[EinschreiberZielmenge]", OleDbType.Integer).Value = (object)poco.EinschreiberZielmenge ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer).Value = poco.EinkaufMenge;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value = poco.EinkaufWert, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt]", OleDbType.Decimal, 15) { Value = poco.EinkaufRabatt, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeUeberweiser;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertUeberweiser, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeOhneUeberweiser;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertOhneUeberweiser, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (object)poco.ZuAktionenSession?.Id ?? DBNull.Value;
                dbCmd.CommandType = CommandType.Text;
                // Prepare runs after every parameter has its type, size and precision, which
                // providers need before preparing.
                dbCmd.Prepare();

                // The OUTPUT clause yields one row whose column 0 holds the new Id. The reader is
                // disposed before the command.
                using (var reader = dbCmd.ExecuteReader())
                {
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Inserts each poco with one prepared command and sets each poco's Id from the OUTPUT row.
        /// It returns how many pocos were processed, which is 0 for an empty sequence. No
        /// transaction is opened here, so a failure mid-sequence leaves the earlier rows inserted.
        /// </summary>
        public int Insert(IEnumerable<KonditionPoco> pocos)
        {
            var result = 0;
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Insert into [Kondition]([ZuKontraktPosition_Id], [ZuMischgruppe_Id], [GueltigVon], [GueltigBis], [Rabattform], [EinschreiberSAPId], [EinschreiberVon], [EinschreiberBis], [EinschreiberWiederholungenTage], [EinschreiberWiederholungenAnz], [EinschreiberEndeBeiZielmenge], [EinschreiberArtRelevanz], [EinschreiberAufstocken], [EinschreiberAufstockfaktor], [EinschreiberZielmenge], [EinkaufMenge], [EinkaufWert], [EinkaufRabatt], [EinkaufMengeUeberweiser], [EinkaufWertUeberweiser], [EinkaufMengeOhneUeberweiser], [EinkaufWertOhneUeberweiser], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once without values, in placeholder order, so the loop
                // can rebind them by name without rebuilding the command.
                dbCmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer);
                dbCmd.Parameters.Add("[ZuMischgruppe_Id]", OleDbType.Integer);
                dbCmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[Rabattform]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberSAPId]", OleDbType.VarWChar, 10);
                dbCmd.Parameters.Add("[EinschreiberVon]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[EinschreiberBis]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[EinschreiberWiederholungenTage]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberWiederholungenAnz]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberEndeBeiZielmenge]", OleDbType.Boolean);
                dbCmd.Parameters.Add("[EinschreiberArtRelevanz]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberAufstocken]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinschreiberAufstockfaktor]", OleDbType.Decimal, 5) { Precision = 5, Scale = 5 });
                dbCmd.Parameters.Add("[EinschreiberZielmenge]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();

                // Every parameter is overwritten for each poco, so no value leaks from the
                // previous item.
                foreach (var poco in pocos)
                {
                    dbCmd.Parameters["[ZuKontraktPosition_Id]"].Value = (object)poco.ZuKontraktPosition?.Id ?? DBNull.Value;
                    dbCmd.Parameters["[ZuMischgruppe_Id]"].Value = (object)poco.ZuMischgruppe?.Id ?? DBNull.Value;
                    dbCmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
                    dbCmd.Parameters["[GueltigBis]"].Value = (object)poco.GueltigBis ?? DBNull.Value;
                    dbCmd.Parameters["[Rabattform]"].Value = (int)poco.Rabattform;
                    dbCmd.Parameters["[EinschreiberSAPId]"].Value = (object)poco.EinschreiberSAPId ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberVon]"].Value = (object)poco.EinschreiberVon ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberBis]"].Value = (object)poco.EinschreiberBis ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberWiederholungenTage]"].Value = (object)poco.EinschreiberWiederholungenTage ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberWiederholungenAnz]"].Value = (object)poco.EinschreiberWiederholungenAnz ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberEndeBeiZielmenge]"].Value = (object)poco.EinschreiberEndeBeiZielmenge ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberArtRelevanz]"].Value = (object)(int?)poco.EinschreiberArtRelevanz ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberAufstocken]"].Value = (object)(int?)poco.EinschreiberAufstocken ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberAufstockfaktor]"].Value = (object)poco.EinschreiberAufstockfaktor ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberZielmenge]"].Value = (object)poco.EinschreiberZielmenge ?? DBNull.Value;
                    dbCmd.Parameters["[EinkaufMenge]"].Value = poco.EinkaufMenge;
                    dbCmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert;
                    dbCmd.Parameters["[EinkaufRabatt]"].Value = poco.EinkaufRabatt;
                    dbCmd.Parameters["[EinkaufMengeUeberweiser]"].Value = poco.EinkaufMengeUeberweiser;
                    dbCmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser;
                    dbCmd.Parameters["[EinkaufMengeOhneUeberweiser]"].Value = poco.EinkaufMengeOhneUeberweiser;
                    dbCmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser;
                    dbCmd.Parameters["[ZuAktionenSession_Id]"].Value = (object)poco.ZuAktionenSession?.Id ?? DBNull.Value;
                    // Each insert is a separate execution. Its reader must be disposed before the
                    // next ExecuteReader on the same command.
                    using (var reader = dbCmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    // Counts every poco whose insert returned, without checking affected rows.
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites all 23 data columns of the row whose [Id] equals poco.Id. It returns true
        /// when at least one row was affected, and false when no row has that Id.
        /// </summary>
        public bool Update(KonditionPoco poco)
        {
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Update [Kondition] Set [ZuKontraktPosition_Id]=?, [ZuMischgruppe_Id]=?, [GueltigVon]=?, [GueltigBis]=?, [Rabattform]=?, [EinschreiberSAPId]=?, [EinschreiberVon]=?, [EinschreiberBis]=?, [EinschreiberWiederholungenTage]=?, [EinschreiberWiederholungenAnz]=?, [EinschreiberEndeBeiZielmenge]=?, [EinschreiberArtRelevanz]=?, [EinschreiberAufstocken]=?, [EinschreiberAufstockfaktor]=?, [EinschreiberZielmenge]=?, [EinkaufMenge]=?, [EinkaufWert]=?, [EinkaufRabatt]=?, [EinkaufMengeUeberweiser]=?, [EinkaufWertUeberweiser]=?, [EinkaufMengeOhneUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?, [ZuAktionenSession_Id]=?
  Where [Id]=?"))
            {
                dbCmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer).Value = (object)poco.ZuKontraktPosition?.Id ?? DBNull.Value;
                dbCmd.Parameters.Add("[ZuMischgruppe_Id]", OleDbType.Integer).Value = (object)poco.ZuMischgruppe?.Id ?? DBNull.Value;
                dbCmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
                dbCmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = (object)poco.GueltigBis ?? DBNull.Value;
                dbCmd.Parameters.Add("[Rabattform]", OleDbType.Integer).Value = (int)poco.Rabattform;
                dbCmd.Parameters.Add("[EinschreiberSAPId]", OleDbType.VarWChar, 10).Value = (object)poco.EinschreiberSAPId ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberVon]", OleDbType.DBDate).Value = (object)poco.EinschreiberVon ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberBis]", OleDbType.DBDate).Value = (object)poco.EinschreiberBis ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberWiederholungenTage]", OleDbType.Integer).Value = (object)poco.EinschreiberWiederholungenTage ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberWiederholungenAnz]", OleDbType.Integer).Value = (object)poco.EinschreiberWiederholungenAnz ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberEndeBeiZielmenge]", OleDbType.Boolean).Value = (object)poco.EinschreiberEndeBeiZielmenge ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberArtRelevanz]", OleDbType.Integer).Value = (object)(int?)poco.EinschreiberArtRelevanz ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinschreiberAufstocken]", OleDbType.Integer).Value = (object)(int?)poco.EinschreiberAufstocken ?? DBNull.Value;
                dbCmd.Parameters.Add(new OleDbParameter("[EinschreiberAufstockfaktor]", OleDbType.Decimal, 5) { Value = (object)poco.EinschreiberAufstockfaktor ?? DBNull.Value, Precision = 5, Scale = 5 });
                dbCmd.Parameters.Add("[EinschreiberZielmenge]", OleDbType.Integer).Value = (object)poco.EinschreiberZielmenge ?? DBNull.Value;
                dbCmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer).Value = poco.EinkaufMenge;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Value = poco.EinkaufWert, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt]", OleDbType.Decimal, 15) { Value = poco.EinkaufRabatt, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeUeberweiser;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertUeberweiser, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer).Value = poco.EinkaufMengeOhneUeberweiser;
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Value = poco.EinkaufWertOhneUeberweiser, Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (object)poco.ZuAktionenSession?.Id ?? DBNull.Value;
                // [Id] is added last because the Where placeholder comes after the 23 Set
                // placeholders in the SQL text.
                dbCmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();

                // ExecuteNonQuery returns the number of affected rows. Anything above 0 counts as
                // success.
                return dbCmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Updates each poco with one prepared command. It returns how many updates affected a row,
        /// so pocos whose Id is not found do not count. For example, three pocos with one unknown
        /// Id return 2.
        /// </summary>
        public int Update(IEnumerable<KonditionPoco> pocos)
        {
            var result = 0;
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Update [Kondition] Set [ZuKontraktPosition_Id]=?, [ZuMischgruppe_Id]=?, [GueltigVon]=?, [GueltigBis]=?, [Rabattform]=?, [EinschreiberSAPId]=?, [EinschreiberVon]=?, [EinschreiberBis]=?, [EinschreiberWiederholungenTage]=?, [EinschreiberWiederholungenAnz]=?, [EinschreiberEndeBeiZielmenge]=?, [EinschreiberArtRelevanz]=?, [EinschreiberAufstocken]=?, [EinschreiberAufstockfaktor]=?, [EinschreiberZielmenge]=?, [EinkaufMenge]=?, [EinkaufWert]=?, [EinkaufRabatt]=?, [EinkaufMengeUeberweiser]=?, [EinkaufWertUeberweiser]=?, [EinkaufMengeOhneUeberweiser]=?, [EinkaufWertOhneUeberweiser]=?, [ZuAktionenSession_Id]=?
  Where [Id]=?"))
            {
                dbCmd.Parameters.Add("[ZuKontraktPosition_Id]", OleDbType.Integer);
                dbCmd.Parameters.Add("[ZuMischgruppe_Id]", OleDbType.Integer);
                dbCmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[Rabattform]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberSAPId]", OleDbType.VarWChar, 10);
                dbCmd.Parameters.Add("[EinschreiberVon]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[EinschreiberBis]", OleDbType.DBDate);
                dbCmd.Parameters.Add("[EinschreiberWiederholungenTage]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberWiederholungenAnz]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberEndeBeiZielmenge]", OleDbType.Boolean);
                dbCmd.Parameters.Add("[EinschreiberArtRelevanz]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinschreiberAufstocken]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinschreiberAufstockfaktor]", OleDbType.Decimal, 5) { Precision = 5, Scale = 5 });
                dbCmd.Parameters.Add("[EinschreiberZielmenge]", OleDbType.Integer);
                dbCmd.Parameters.Add("[EinkaufMenge]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufRabatt]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeUeberweiser]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[EinkaufMengeOhneUeberweiser]", OleDbType.Integer);
                dbCmd.Parameters.Add(new OleDbParameter("[EinkaufWertOhneUeberweiser]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
                dbCmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                // The [Id] parameter follows the Set parameters, matching the final ? of the Where
                // clause.
                dbCmd.Parameters.Add("[Id]", OleDbType.Integer);
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();

                foreach (var poco in pocos)
                {
                    dbCmd.Parameters["[ZuKontraktPosition_Id]"].Value = (object)poco.ZuKontraktPosition?.Id ?? DBNull.Value;
                    dbCmd.Parameters["[ZuMischgruppe_Id]"].Value = (object)poco.ZuMischgruppe?.Id ?? DBNull.Value;
                    dbCmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
                    dbCmd.Parameters["[GueltigBis]"].Value = (object)poco.GueltigBis ?? DBNull.Value;
                    dbCmd.Parameters["[Rabattform]"].Value = (int)poco.Rabattform;
                    dbCmd.Parameters["[EinschreiberSAPId]"].Value = (object)poco.EinschreiberSAPId ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberVon]"].Value = (object)poco.EinschreiberVon ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberBis]"].Value = (object)poco.EinschreiberBis ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberWiederholungenTage]"].Value = (object)poco.EinschreiberWiederholungenTage ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberWiederholungenAnz]"].Value = (object)poco.EinschreiberWiederholungenAnz ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberEndeBeiZielmenge]"].Value = (object)poco.EinschreiberEndeBeiZielmenge ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberArtRelevanz]"].Value = (object)(int?)poco.EinschreiberArtRelevanz ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberAufstocken]"].Value = (object)(int?)poco.EinschreiberAufstocken ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberAufstockfaktor]"].Value = (object)poco.EinschreiberAufstockfaktor ?? DBNull.Value;
                    dbCmd.Parameters["[EinschreiberZielmenge]"].Value = (object)poco.EinschreiberZielmenge ?? DBNull.Value;
                    dbCmd.Parameters["[EinkaufMenge]"].Value = poco.EinkaufMenge;
                    dbCmd.Parameters["[EinkaufWert]"].Value = poco.EinkaufWert;
                    dbCmd.Parameters["[EinkaufRabatt]"].Value = poco.EinkaufRabatt;
                    dbCmd.Parameters["[EinkaufMengeUeberweiser]"].Value = poco.EinkaufMengeUeberweiser;
                    dbCmd.Parameters["[EinkaufWertUeberweiser]"].Value = poco.EinkaufWertUeberweiser;
                    dbCmd.Parameters["[EinkaufMengeOhneUeberweiser]"].Value = poco.EinkaufMengeOhneUeberweiser;
                    dbCmd.Parameters["[EinkaufWertOhneUeberweiser]"].Value = poco.EinkaufWertOhneUeberweiser;
                    dbCmd.Parameters["[ZuAktionenSession_Id]"].Value = (object)poco.ZuAktionenSession?.Id ?? DBNull.Value;
                    dbCmd.Parameters["[Id]"].Value = poco.Id;
                    // Only updates that hit an existing row increase the count.
                    if (dbCmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the row with poco.Id. The affected-row count is discarded, so deleting a missing
        /// Id passes silently.
        /// </summary>
        public void Delete(KonditionPoco poco)
        {
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kondition]
  Where [Id]=?"))
            {
                dbCmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();

                dbCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes each poco's row by Id using one prepared command. It returns how many deletes
        /// removed a row, and 0 for an empty sequence.
        /// </summary>
        public int Delete(IEnumerable<KonditionPoco> pocos)
        {
            var result = 0;
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kondition]
  Where [Id]=?"))
            {
                dbCmd.Parameters.Add("[Id]", OleDbType.Integer);
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();

                foreach (var poco in pocos)
                {
                    dbCmd.Parameters["[Id]"].Value = poco.Id;
                    // An Id with no row yields 0 affected rows and is not counted.
                    if (dbCmd.ExecuteNonQuery() > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes every row in the table, since the statement has no Where clause.
        /// </summary>
        public void DeleteAll()
        {
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kondition]"))
            {
                dbCmd.CommandType = CommandType.Text;
                dbCmd.Prepare();
                dbCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the list unchanged. It is the step ReadAllFromCmd applies after reading all
        /// rows.
        /// </summary>
        private List<KonditionPoco> ReadAllFromCmdPostProcessRelations(List<KonditionPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Deletes all rows whose [ZuAktionenSession_Id] equals foreignKey.Id and returns the
        /// number removed. foreignKey is dereferenced directly, so passing null throws
        /// NullReferenceException.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            var result = 0;
            using (var dbCmd = _cmdFactory.CreateOleDbCommand(@"Delete From [Kondition]
  Where [ZuAktionenSession_Id]=?"))
            {
                // AddWithValue infers the OLE DB type from the Id value. Unlike the other write
                // methods, this command is executed without Prepare.
                dbCmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                dbCmd.CommandType = CommandType.Text;
                result = dbCmd.ExecuteNonQuery();
            }
            return result;
        }
        #endregion
 
        #region ColumnsOrdinals-Struct

        /// <summary>
        /// Maps each Kondition column to its position in a result set. A null field means that
        /// column is absent, and ReaderToPoco leaves the matching property untouched.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Field order mirrors _defaultSelectColumns. Any new field must also be added to the
            /// arrays in MaxOrdinal and MinOrdinal.
            /// </summary>
            public int? Id;
            public int? ZuKontraktPosition_Id;
            public int? ZuMischgruppe_Id;
            public int? GueltigVon;
            public int? GueltigBis;
            public int? Rabattform;
            public int? EinschreiberSAPId;
            public int? EinschreiberVon;
            public int? EinschreiberBis;
            public int? EinschreiberWiederholungenTage;
            public int? EinschreiberWiederholungenAnz;
            public int? EinschreiberEndeBeiZielmenge;
            public int? EinschreiberArtRelevanz;
            public int? EinschreiberAufstocken;
            public int? EinschreiberAufstockfaktor;
            public int? EinschreiberZielmenge;
            public int? EinkaufMenge;
            public int? EinkaufWert;
            public int? EinkaufRabatt;
            public int? EinkaufMengeUeberweiser;
            public int? EinkaufWertUeberweiser;
            public int? EinkaufMengeOhneUeberweiser;
            public int? EinkaufWertOhneUeberweiser;
            public int? ZuAktionenSession_Id;
            /// <summary>
            /// Largest set ordinal. LINQ Max over int? skips nulls, so only present columns count.
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    var maxOrdinal = new int?[] {
                        Id, ZuKontraktPosition_Id, ZuMischgruppe_Id, GueltigVon, GueltigBis, Rabattform, EinschreiberSAPId, EinschreiberVon, EinschreiberBis, EinschreiberWiederholungenTage, EinschreiberWiederholungenAnz, EinschreiberEndeBeiZielmenge, EinschreiberArtRelevanz, EinschreiberAufstocken, EinschreiberAufstockfaktor, EinschreiberZielmenge, EinkaufMenge, EinkaufWert, EinkaufRabatt, EinkaufMengeUeberweiser, EinkaufWertUeberweiser, EinkaufMengeOhneUeberweiser, EinkaufWertOhneUeberweiser, ZuAktionenSession_Id
                    }.Max();
                    // If every field is null, Max returns null and -1 is reported. With the
                    // default map the result is 23.
                    return maxOrdinal.HasValue ? maxOrdinal.Value : -1;
                }
            }

            /// <summary>
            /// Smallest set ordinal, found the same way. The default map gives 0, and a map with no
            /// fields set gives -1.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    var minOrdinal = new int?[] {
                        Id, ZuKontraktPosition_Id, ZuMischgruppe_Id, GueltigVon, GueltigBis, Rabattform, EinschreiberSAPId, EinschreiberVon, EinschreiberBis, EinschreiberWiederholungenTage, EinschreiberWiederholungenAnz, EinschreiberEndeBeiZielmenge, EinschreiberArtRelevanz, EinschreiberAufstocken, EinschreiberAufstockfaktor, EinschreiberZielmenge, EinkaufMenge, EinkaufWert, EinkaufRabatt, EinkaufMengeUeberweiser, EinkaufWertUeberweiser, EinkaufMengeOhneUeberweiser, EinkaufWertOhneUeberweiser, ZuAktionenSession_Id
                    }.Min();
                    return minOrdinal.HasValue ? minOrdinal.Value : -1;
                }
            }
        }

    #endregion
    }
}
