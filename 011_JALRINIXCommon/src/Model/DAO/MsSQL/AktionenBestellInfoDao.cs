/*
 * Maps rows of the [AktionenBestellInfo] table to AktionenBestellInfoPoco objects and back through
 * OLE DB commands from the injected factory. Reads build a Select text and pass it to
 * ReadAllFromCmd, which runs ReaderToPoco on each row using a ColumnOrdinals map of column
 * positions. Writes bind values to positional "?" placeholders, so the order of Parameters.Add
 * calls must match the order of columns in the SQL text. The list overloads of Insert, Update and
 * Delete build and prepare one command, then rebind its values for each poco.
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
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// DAO class for table [AktionenBestellInfo].
    /// </summary>
    public sealed class AktionenBestellInfoDao : DaoBaseRange<AktionenBestellInfoPoco, AktionenBestellInfoDao.ColumnOrdinals>, IAktionenBestellInfoDao
    {
        /// <summary>
        /// Bracketed table name, used as-is in the write statements and joined with the alias to
        /// form the joined table list.
        /// </summary>
        private const string _table = "[AktionenBestellInfo]";
        /// <summary>
        /// Alias for the table in joined selects. It is set once in the constructor to "a", and key
        /// lookups filter on it as "a.[Id]".
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Joined table list, built in the constructor as "[AktionenBestellInfo] a".
        /// </summary>
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here must match _defaultSelectColumnsOrdinals: [Id] is position 0 and
        /// [Wert] is 12. If a column is reordered or inserted here without updating that map,
        /// ReaderToPoco reads the wrong fields.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [ZuAktionenSession_Id], [Typ], [Unguenstig], [Vorgangsnummer], [VorgangsPosNr], [BestellZeitpunkt], [IDF], [GHKennung], [LieferantName], [PZN], [Menge], [Wert]";
        /// <summary>
        /// Same column list as _defaultSelectColumns, with every name prefixed by the alias, for
        /// example "a.[Id], a.[ZuAktionenSession_Id], ...".
        /// </summary>
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Size of the groups DoFindByKey splits keys into. Each key in a group still runs its own
        /// single-row query, so this value changes only how the loop groups its work.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Provides access to the database.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        /// <inheritdoc/>
        public override string Table
        {
            get { return _table; }
        }
        /// <inheritdoc/>
        public override string TableQualifier
        {
            get { return _tableQualifier; }
        }
        /// <inheritdoc/>
        public override string JoinedSelectTables
        {
            get { return _joinedSelectTables; }
        }
        /// <inheritdoc/>
        public override string DefaultSelectColumns
        {
            get { return _defaultSelectColumns; }
        }
        /// <inheritdoc/>
        public override string JoinedSelectColumns
        {
            get { return _joinedSelectColumns; }
        }
        /// <summary>
        /// Each AddX helper appends one parameter whose OLE DB type and size match the write
        /// statements below, and returns it so the caller can set Value. The parameter is named
        /// after the bracketed column unless paramName is given.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
        }
        internal static OleDbParameter AddUnguenstig(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Unguenstig]", OleDbType.Boolean);
        }
        internal static OleDbParameter AddVorgangsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Size 30 matches the [Vorgangsnummer] parameter used by Insert and Update.
            return dbParams.Add(paramName ?? "[Vorgangsnummer]", OleDbType.VarWChar, 30);
        }
        internal static OleDbParameter AddVorgangsPosNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[VorgangsPosNr]", OleDbType.Integer);
        }
        internal static OleDbParameter AddBestellZeitpunkt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[BestellZeitpunkt]", OleDbType.Date);
        }
        internal static OleDbParameter AddIDF(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Size 7 matches the [IDF] parameter used by Insert and Update.
            return dbParams.Add(paramName ?? "[IDF]", OleDbType.VarWChar, 7);
        }
        internal static OleDbParameter AddGHKennung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[GHKennung]", OleDbType.VarWChar, 10);
        }
        internal static OleDbParameter AddLieferantName(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[LieferantName]", OleDbType.VarWChar, 100);
        }
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Menge]", OleDbType.Integer);
        }
        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Decimal with precision 15 and scale 2 allows at most 13 digits before the point and
            // 2 after, for example 1234567890123.45.
            return dbParams.Add(
              new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15)
              { Precision = 15, Scale = 2 });
        }
        /// <inheritdoc/>
        public override AktionenBestellInfoDao.ColumnOrdinals DefaultSelectOrdinals
        {
            // Ordinal map for the default column list; row values are read by these positions.
            get { return _defaultSelectColumnsOrdinals; }
        }
        /// <inheritdoc/>
        public override int DefaultSelectMaxOrdinal
        {
            // For the default map this is 12, the position of [Wert]. MaxOrdinal ignores unset
            // ordinals.
            get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }
        /// <inheritdoc/>
        public override int DefaultJoinedSelectMaxOrdinal
        {
            get { return _defaultJoinedSelectMaxOrdinal; }
        }
        /// <summary>
        /// Delegate that initializes joined objects from a reader for the <see cref="ReaderToPoco(OleDbDataReader,bool,AktionenBestellInfoDao.ColumnOrdinals)"/> method.
        /// </summary>
        public Action<OleDbDataReader, AktionenBestellInfoPoco, IntPtr> JoinedSelectReading { get; }
        /// <summary>
        /// Knows the ordinals of the default select columns.
        /// </summary>
        protected readonly AktionenBestellInfoDao.ColumnOrdinals _defaultSelectColumnsOrdinals = new AktionenBestellInfoDao.ColumnOrdinals() { Id = 0, ZuAktionenSession_Id = 1, Typ = 2, Unguenstig = 3, Vorgangsnummer = 4, VorgangsPosNr = 5, BestellZeitpunkt = 6, IDF = 7, GHKennung = 8, LieferantName = 9, PZN = 10, Menge = 11, Wert = 12 };
        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <param name="oleDbCmdFactory">Provides access to the database</param>
        public AktionenBestellInfoDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // A null factory is rejected at once, so every later command creation can rely on
            // _cmdFactory.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException("oleDbCmdFactory");
            _tableQualifier = "a";
            // Uses the Table and TableQualifier properties, so TableQualifier must be assigned on
            // the line above before this runs.
            _joinedSelectTables = Table + " " + TableQualifier;
            // Every "[" in the default list gets the alias in front, so "[Id]" becomes "a.[Id]".
            // This works only because the column names contain no other "[" characters.
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            // No joined reader is set. ReadAllFromCmd calls this delegate only when
            // GetJoinedOrdinals returns a value, and that method always returns null, so the null
            // delegate is never invoked.
            JoinedSelectReading = null;
        }
        /// <summary>
        /// Returns no joined ordinals, so no extra joined columns are read. maxOrdinal is set to
        /// the highest mapped ordinal of the given map, and ReadAllFromCmd passes it on to
        /// readCustomColumns.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, AktionenBestellInfoDao.ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        /// <inheritdoc/>
        protected override ICollection<AktionenBestellInfoPoco> DoReadAll(bool includeRelations)
        {
            // Selects every row of the table with no filter. The column list and table list both
            // depend on includeRelations, and the rows are read through ReadAllFromCmd.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)))
            { return ReadAllFromCmd(cmd, includeRelations); }
        }
        /// <inheritdoc/>
        public override AktionenBestellInfoPoco FindOneByKey(AktionenBestellInfoPoco poco, bool includeRelations = true)
        {
            // The filter refers to the alias "a", so it relies on the table list that SelectTables
            // returns carrying that alias.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[Id]=?"))
            {
                // Only poco.Id is used from the passed poco; none of its other fields affect the
                // query.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row has this Id and throws if more than one
                // row comes back.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }
        /// <inheritdoc/>
        protected override ICollection<AktionenBestellInfoPoco> DoFindByKey(IEnumerable<AktionenBestellInfoPoco> primaryKeys, bool includeRelations)
        {
            // Results keep the order of primaryKeys. A key with no matching row adds a null entry,
            // because FindOneByKey returns null for it, so the count equals the number of keys.
            var result = new List<AktionenBestellInfoPoco>();
            // Batch groups keys into runs of at most 500. An empty key sequence gives an empty
            // list without touching the database.
            foreach (IEnumerable<AktionenBestellInfoPoco> batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (AktionenBestellInfoPoco pk in batch)
                { result.Add(FindOneByKey(pk, includeRelations)); }
            }
            return result;
        }
        /// <summary>
        /// Returns Pocos read from the database by their foreign keys.
        /// </summary>
        /// <param name="foreignKey">Foreign key poco</param>
        /// <param name="includeRelations">Flag that indicates whether to load related objects</param>
        /// <returns>Pocos read from the database</returns>
        public ICollection<AktionenBestellInfoPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Wraps the session in a poco so the key is read the same way as in the write methods.
            var fkPoco = new AktionenBestellInfoPoco() { ZuAktionenSession = foreignKey };
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"))
            {
                // A null session or session Id binds DBNull. Under standard SQL null comparison,
                // "= NULL" matches no rows, so the result is then an empty list.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = fkPoco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <inheritdoc/>
        protected override List<AktionenBestellInfoPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, AktionenBestellInfoDao.ColumnOrdinals ordinals, Action<System.Data.OleDb.OleDbDataReader, AktionenBestellInfoPoco, int> readCustomColumns = null)
        {
            // Rows are collected in reader order. The reader is disposed before post-processing,
            // so nothing after the using block may touch it.
            var result = new List<AktionenBestellInfoPoco>();
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
                // Called once per query, not once per row. With the current GetJoinedOrdinals,
                // joinedOrdinals is always null and maxOrdinal is the highest set ordinal of the
                // map.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
                while (reader.Read())
                {
                    // A null result skips the row entirely, so that row is neither passed to
                    // readCustomColumns nor added to the list.
                    AktionenBestellInfoPoco poco = ReaderToPoco(reader, includeRelations, ordinals);
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinals.HasValue)
                        { JoinedSelectReading(reader, poco, joinedOrdinals.Value); }
                        // Lets a caller read extra columns placed after the mapped ones. It
                        // receives the highest mapped ordinal so it can index past it.
                        readCustomColumns?.Invoke(reader, poco, maxOrdinal);
                        result.Add(poco);
                    }
                }
            }
            // The post-processing step returns the list unchanged, so the caller gets exactly the
            // rows read above.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }
        /// <inheritdoc/>
        protected override AktionenBestellInfoPoco ReaderToPoco(OleDbDataReader reader, AktionenBestellInfoDao.ColumnOrdinals ordinals)
        {
            // Builds one poco from the current reader row. A field is filled only when its ordinal
            // is set, so a select with fewer columns leaves the other fields at their defaults.
            var poco = new AktionenBestellInfoPoco();
            // A key-only session placeholder is created first so the foreign key can be stored on
            // it. If the ZuAktionenSession_Id ordinal is unset, the placeholder stays with its
            // default Id.
            poco.ZuAktionenSession = new AktionenSessionPoco() { IsKeyOnly = true };
            if (ordinals.Id.HasValue)
            { poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value); }
            if (ordinals.ZuAktionenSession_Id.HasValue && poco.ZuAktionenSession != null)
            {
                // Read as an object rather than with GetFieldValue so a NULL foreign key can be
                // detected before casting.
                object pkVal = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                // A NULL key removes the placeholder, which leaves ZuAktionenSession null. The
                // write methods turn that null back into DBNull.
                if (pkVal != null && pkVal != DBNull.Value)
                { poco.ZuAktionenSession.Id = (System.Int32)pkVal; }
                else
                { poco.ZuAktionenSession = null; }
            }
            // The stored integer is cast straight to the enum, so a value with no named member
            // still loads without an error.
            if (ordinals.Typ.HasValue)
            { poco.Typ = (AktionenBestellInfoTyp)reader.GetFieldValue<Int32>(ordinals.Typ.Value); }
            if (ordinals.Unguenstig.HasValue)
            { poco.Unguenstig = reader.GetFieldValue<System.Boolean>(ordinals.Unguenstig.Value); }
            // String columns go through CheckForDBNull; the value-type columns use GetFieldValue
            // directly.
            if (ordinals.Vorgangsnummer.HasValue)
            { poco.Vorgangsnummer = reader.CheckForDBNull<System.String>(ordinals.Vorgangsnummer.Value); }
            if (ordinals.VorgangsPosNr.HasValue)
            { poco.VorgangsPosNr = reader.GetFieldValue<Int32>(ordinals.VorgangsPosNr.Value); }
            // GetFieldValue with a value type throws on a NULL column, so these columns are
            // expected to be non-null.
            if (ordinals.BestellZeitpunkt.HasValue)
            { poco.BestellZeitpunkt = reader.GetFieldValue<System.DateTime>(ordinals.BestellZeitpunkt.Value); }
            if (ordinals.IDF.HasValue)
            { poco.IDF = reader.CheckForDBNull<System.String>(ordinals.IDF.Value); }
            if (ordinals.GHKennung.HasValue)
            { poco.GHKennung = reader.CheckForDBNull<System.String>(ordinals.GHKennung.Value); }
            if (ordinals.LieferantName.HasValue)
            { poco.LieferantName = reader.CheckForDBNull<System.String>(ordinals.LieferantName.Value); }
            if (ordinals.PZN.HasValue)
            { poco.PZN = reader.GetFieldValue<Int32>(ordinals.PZN.Value); }
            if (ordinals.Menge.HasValue)
            { poco.Menge = reader.GetFieldValue<Int32>(ordinals.Menge.Value); }
            if (ordinals.Wert.HasValue)
            { poco.Wert = reader.GetFieldValue<System.Decimal>(ordinals.Wert.Value); }
            return poco;
        }
        /// <inheritdoc/>
        public void Insert(AktionenBestellInfoPoco poco)
        {
            // [Id] is left out of the column list. OUTPUT INSERTED.[Id] returns the generated key
            // as a one-row result, which is why this statement runs with ExecuteReader instead of
            // ExecuteNonQuery.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [AktionenBestellInfo]([ZuAktionenSession_Id], [Typ], [Unguenstig], [Vorgangsnummer], [VorgangsPosNr], [BestellZeitpunkt], [IDF], [GHKennung], [LieferantName], [PZN], [Menge], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // A missing session or session Id is written as NULL. The cast to object lets the
                // int? value and DBNull share one type.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Unguenstig]", OleDbType.Boolean).Value = poco.Unguenstig;
                // The cast to object is needed because string and DBNull have no common type for
                // the ?? operator. A null string is stored as NULL.
                cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 30).Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                cmd.Parameters.Add("[VorgangsPosNr]", OleDbType.Integer).Value = poco.VorgangsPosNr;
                cmd.Parameters.Add("[BestellZeitpunkt]", OleDbType.Date).Value = poco.BestellZeitpunkt;
                cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 7).Value = (object)poco.IDF ?? DBNull.Value;
                cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 10).Value = (object)poco.GHKennung ?? DBNull.Value;
                cmd.Parameters.Add("[LieferantName]", OleDbType.VarWChar, 100).Value = (object)poco.LieferantName ?? DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmd.Parameters.Add("[Menge]", OleDbType.Integer).Value = poco.Menge;
                // Built as a full OleDbParameter so Precision 15 and Scale 2 can be set, matching
                // the AddWert helper.
                cmd.Parameters.Add(
                  new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                  { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.CommandType = CommandType.Text;
                // Preparing requires the declared types and sizes on the parameters above.
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // The Read result is not checked, so GetInt32 throws if the statement returns
                    // no row. On success the new key is written back to poco.Id.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }
        /// <inheritdoc/>
        public int Insert(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            // Counts every poco processed, not the affected rows. The first failing row throws,
            // and any rows inserted before it are not counted in a return value.
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [AktionenBestellInfo]([ZuAktionenSession_Id], [Typ], [Unguenstig], [Vorgangsnummer], [VorgangsPosNr], [BestellZeitpunkt], [IDF], [GHKennung], [LieferantName], [PZN], [Menge], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once with types only and given values per poco below.
                // Their order must follow the "?" placeholders, and values are set by name, so the
                // names here must match the lookups in the loop.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Unguenstig]", OleDbType.Boolean);
                cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 30);
                cmd.Parameters.Add("[VorgangsPosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[BestellZeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[LieferantName]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Menge]", OleDbType.Integer);
                cmd.Parameters.Add(
                  new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                  { Precision = 15, Scale = 2 });
                cmd.CommandType = CommandType.Text;
                // Prepared once for the whole sequence. An empty sequence still prepares the
                // command and returns 0.
                cmd.Prepare();
                foreach (AktionenBestellInfoPoco poco in pocos)
                {
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Unguenstig]"].Value = poco.Unguenstig;
                    cmd.Parameters["[Vorgangsnummer]"].Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                    cmd.Parameters["[VorgangsPosNr]"].Value = poco.VorgangsPosNr;
                    cmd.Parameters["[BestellZeitpunkt]"].Value = poco.BestellZeitpunkt;
                    cmd.Parameters["[IDF]"].Value = (object)poco.IDF ?? DBNull.Value;
                    cmd.Parameters["[GHKennung]"].Value = (object)poco.GHKennung ?? DBNull.Value;
                    cmd.Parameters["[LieferantName]"].Value = (object)poco.LieferantName ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = poco.PZN;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    // Precision and scale from the declaration above stay in effect; only the
                    // Value changes for each row.
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        // Each poco receives its own generated Id before the next row is bound.
                        poco.Id = reader.GetInt32(0);
                    }
                    result++;
                }
            }
            return result;
        }
        /// <inheritdoc/>
        public bool Update(AktionenBestellInfoPoco poco)
        {
            // The Set placeholders come first and the Where placeholder last, so the [Id]
            // parameter must be added after [Wert].
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenBestellInfo] Set [ZuAktionenSession_Id]=?, [Typ]=?, [Unguenstig]=?, [Vorgangsnummer]=?, [VorgangsPosNr]=?, [BestellZeitpunkt]=?, [IDF]=?, [GHKennung]=?, [LieferantName]=?, [PZN]=?, [Menge]=?, [Wert]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (Int32)poco.Typ;
                cmd.Parameters.Add("[Unguenstig]", OleDbType.Boolean).Value = poco.Unguenstig;
                cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 30).Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                cmd.Parameters.Add("[VorgangsPosNr]", OleDbType.Integer).Value = poco.VorgangsPosNr;
                cmd.Parameters.Add("[BestellZeitpunkt]", OleDbType.Date).Value = poco.BestellZeitpunkt;
                cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 7).Value = (object)poco.IDF ?? DBNull.Value;
                cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 10).Value = (object)poco.GHKennung ?? DBNull.Value;
                cmd.Parameters.Add("[LieferantName]", OleDbType.VarWChar, 100).Value = (object)poco.LieferantName ?? DBNull.Value;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmd.Parameters.Add("[Menge]", OleDbType.Integer).Value = poco.Menge;
                cmd.Parameters.Add(
                  new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                  { Value = poco.Wert, Precision = 15, Scale = 2 });
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Returns false when no row has poco.Id, for example a poco that was never
                // inserted and still has Id 0.
                return cmd.ExecuteNonQuery() > 0;
            }
        }
        /// <inheritdoc/>
        public int Update(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            // Counts only updates that changed at least one row. Pocos whose Id matches nothing
            // are skipped silently.
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenBestellInfo] Set [ZuAktionenSession_Id]=?, [Typ]=?, [Unguenstig]=?, [Vorgangsnummer]=?, [VorgangsPosNr]=?, [BestellZeitpunkt]=?, [IDF]=?, [GHKennung]=?, [LieferantName]=?, [PZN]=?, [Menge]=?, [Wert]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Unguenstig]", OleDbType.Boolean);
                cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 30);
                cmd.Parameters.Add("[VorgangsPosNr]", OleDbType.Integer);
                cmd.Parameters.Add("[BestellZeitpunkt]", OleDbType.Date);
                cmd.Parameters.Add("[IDF]", OleDbType.VarWChar, 7);
                cmd.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 10);
                cmd.Parameters.Add("[LieferantName]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Menge]", OleDbType.Integer);
                cmd.Parameters.Add(
                  new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                  { Precision = 15, Scale = 2 });
                // Added last so it binds to the Where placeholder that follows the twelve Set
                // placeholders.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (AktionenBestellInfoPoco poco in pocos)
                {
                    cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[Typ]"].Value = (Int32)poco.Typ;
                    cmd.Parameters["[Unguenstig]"].Value = poco.Unguenstig;
                    cmd.Parameters["[Vorgangsnummer]"].Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                    cmd.Parameters["[VorgangsPosNr]"].Value = poco.VorgangsPosNr;
                    cmd.Parameters["[BestellZeitpunkt]"].Value = poco.BestellZeitpunkt;
                    cmd.Parameters["[IDF]"].Value = (object)poco.IDF ?? DBNull.Value;
                    cmd.Parameters["[GHKennung]"].Value = (object)poco.GHKennung ?? DBNull.Value;
                    cmd.Parameters["[LieferantName]"].Value = (object)poco.LieferantName ?? DBNull.Value;
                    cmd.Parameters["[PZN]"].Value = poco.PZN;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    // With 3 pocos where one Id no longer exists, the method returns 2.
                    if (cmd.ExecuteNonQuery() > 0)
                    { result++; }
                }
            }
            return result;
        }
        /// <inheritdoc/>
        public void Delete(AktionenBestellInfoPoco poco)
        {
            // Deletes by primary key only. The affected-row count is discarded, so deleting a
            // missing row raises no error.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenBestellInfo]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <inheritdoc/>
        public int Delete(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            // Returns how many of the given Ids actually removed a row. Duplicate pocos count only
            // once, because the second delete finds nothing.
            int result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenBestellInfo]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (AktionenBestellInfoPoco poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0)
                    { result++; }
                }
            }
            return result;
        }
        /// <inheritdoc/>
        public void DeleteAll()
        {
            // No Where clause, so every row in the table is removed regardless of session.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenBestellInfo]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns the list unchanged; no related objects are loaded after reading.
        /// </summary>
        private List<AktionenBestellInfoPoco> ReadAllFromCmdPostProcessRelations(List<AktionenBestellInfoPoco> result, bool includeRelations)
        { return result; }
        /// <summary>
        /// Deletes Pocos of their foreign keys.
        /// </summary>
        /// <param name="foreignKey">Foreign key poco</param>
        /// <returns>Number of affected rows</returns>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            // Returns the number of rows removed for the session, or 0 when it had none.
            var result = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenBestellInfo]\r\n  Where [ZuAktionenSession_Id]=?"))
            {
                // AddWithValue infers the parameter type from the value, unlike the typed
                // parameters elsewhere. A null foreignKey throws before the command runs, because
                // its Id is read directly.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                cmd.CommandType = CommandType.Text;
                // Runs without Prepare, unlike the other delete methods.
                result = cmd.ExecuteNonQuery();
            }
            return result;
        }
        /// <summary>
        /// Column ordinals for the select columns of AktionenBestellInfoDao.
        /// </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Id]
            /// </summary>
            public int? Id;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[ZuAktionenSession_Id]
            /// </summary>
            public int? ZuAktionenSession_Id;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Typ]
            /// </summary>
            public int? Typ;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Unguenstig]
            /// </summary>
            public int? Unguenstig;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Vorgangsnummer]
            /// </summary>
            public int? Vorgangsnummer;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[VorgangsPosNr]
            /// </summary>
            public int? VorgangsPosNr;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[BestellZeitpunkt]
            /// </summary>
            public int? BestellZeitpunkt;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[IDF]
            /// </summary>
            public int? IDF;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[GHKennung]
            /// </summary>
            public int? GHKennung;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[LieferantName]
            /// </summary>
            public int? LieferantName;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[PZN]
            /// </summary>
            public int? PZN;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Menge]
            /// </summary>
            public int? Menge;
            /// <summary>
            /// Ordinal related to database column [AktionenBestellInfo].[Wert]
            /// </summary>
            public int? Wert;
            /// <summary>
            /// Gets the maximum existing ordinal.
            /// </summary>
            public int MaxOrdinal
            {
                // Each field holds the reader position of one column, and a null field means that
                // column is not in the select. ReaderToPoco skips null fields.
                get
                {
                    // Max over nullable ints ignores nulls, so with the default map it yields 12.
                    int? result = new int?[] { Id, ZuAktionenSession_Id, Typ, Unguenstig, Vorgangsnummer, VorgangsPosNr, BestellZeitpunkt, IDF, GHKennung, LieferantName, PZN, Menge, Wert }.Max();
                    // If no ordinal is set, Max yields null and the property returns -1.
                    return result ?? -1;
                }
            }
            /// <summary>
            /// Gets the minimum existing ordinal.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    // Min also ignores nulls; the default map yields 0.
                    int? result = new int?[] { Id, ZuAktionenSession_Id, Typ, Unguenstig, Vorgangsnummer, VorgangsPosNr, BestellZeitpunkt, IDF, GHKennung, LieferantName, PZN, Menge, Wert }.Min();
                    // All ordinals unset gives -1 here as well, so -1 means the map is empty.
                    return result ?? -1;
                }
            }
        }
    }
}
