/*
 * Maps rows of the FibuExport table to FibuExportPoco objects and back, using OLE DB commands with
 * positional "?" parameters. Reads build a SELECT from a column list and a table source, run it,
 * and turn each row into a poco in ReaderToPoco. ReaderToPoco finds each column by its position in
 * a ColumnOrdinals value. Inserts, updates and deletes work on single pocos or on sequences; the
 * sequence variants prepare one command and rebind its parameter values for each item. FindEager
 * is the richer read: it starts at FibuExportBeleg, joins exports, documents and users, groups the
 * rows per export, and computes totals filtered by FibuParameter settings. The related DAOs are
 * created lazily and supply the column sets for that joined query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;
using System.Runtime.CompilerServices;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model.DAO.MsSQL;
using JALRINIX.Common.Services;
using static JALRINIX.Common.DaoHelper;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
    {

    /// <summary>
    /// Implements the DaoBaseRange hooks for FibuExport, with ColumnOrdinals as the map from each
    /// column to its position in the reader for a given query.
    /// </summary>
    public sealed class FibuExportDao : DaoBaseRange<FibuExportPoco, FibuExportDao.ColumnOrdinals>, IFibuExportDao
        {

        #region Table and columns descripton
        //
        // Tabellenname der Tabelle "FibuExport":
        // 
        private const string _table = "[FibuExport]";
        /// <summary>
        /// The name is already bracketed, so it is concatenated directly into SQL; Insert, Update,
        /// Delete and GetMaxNummer use it without the alias.
        /// </summary>
        public override string Table => _table;

        /// <summary>
        /// Alias "fe", set once in the constructor. Every finder WHERE clause prefixes its column
        /// with it, so it must match the alias in JoinedSelectTables and the literal "fe" used
        /// throughout FindEager's SQL.
        /// </summary>
        private readonly string _tableQualifier;
        public override string TableQualifier => _tableQualifier;

        /// <summary>
        /// Table name followed by the alias, i.e. "[FibuExport] fe", for queries that use qualified
        /// columns.
        /// </summary>
        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables => _joinedSelectTables;


        // 
        // Alle Spalten der Tabelle "FibuExport":
        //
        private const string _defaultSelectColumns = "[Id], [Nummer], [Status], [ExportiertDurch_Id], [ExportiertAm], [AufgehobenDurch_Id], [AufgehobenAm], [Bemerkung]";
        /// <summary>
        /// The order of this list fixes the positions in _defaultSelectColumnsOrdinals (Id at 0
        /// through Bemerkung at 7); adding or reordering a column means changing both together.
        /// </summary>
        public override string DefaultSelectColumns => _defaultSelectColumns;

        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;

        // 
        // Feldnummern für die Spalten der Tabelle FibuExport:
        //
        public struct ColumnOrdinals
            {
            /// <summary>
            /// Each field holds the reader position of its column, or null when the query does not
            /// select that column; ReaderToPoco then skips it and leaves the property at its
            /// default.
            /// </summary>
            public int? Id;
            public int? Nummer;
            public int? Status;
            public int? ExportiertDurch_Id;
            public int? ExportiertAm;
            public int? AufgehobenDurch_Id;
            public int? AufgehobenAm;
            public int? Bemerkung;

            /// <summary>
            /// Highest position that is set. Max over nullable ints ignores nulls and yields null
            /// when every field is null, which becomes -1; with the default ordinals 0..7 the
            /// result is 7.
            /// </summary>
            public int MaxOrdinal { get { return new int?[] { Id, Nummer, Status, ExportiertDurch_Id, ExportiertAm, AufgehobenDurch_Id, AufgehobenAm, Bemerkung }.Max() ?? -1; } }
            /// <summary>
            /// Lowest position that is set, with the same -1 result when no field is set.
            /// </summary>
            public int MinOrdinal { get { return new int?[] { Id, Nummer, Status, ExportiertDurch_Id, ExportiertAm, AufgehobenDurch_Id, AufgehobenAm, Bemerkung }.Min() ?? -1; } }
            }

        // 
        // Standardparameter der Tabelle FibuExport:
        //
        #region Add parameter methods
        internal static OleDbParameter AddId( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[Id]", OleDbType.Integer); }
        /// <summary>
        /// These helpers add a parameter typed for its column. The name defaults to the bracketed
        /// column name but is only a label, because OLE DB binds "?" placeholders by the order in
        /// which parameters are added.
        /// </summary>
        internal static OleDbParameter AddNummer( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[Nummer]", OleDbType.Integer); }
        internal static OleDbParameter AddStatus( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[Status]", OleDbType.Integer); }
        internal static OleDbParameter AddExportiertDurch_Id( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[ExportiertDurch_Id]", OleDbType.Integer); }
        /// <summary>
        /// Date type for the nullable timestamp columns ExportiertAm and AufgehobenAm.
        /// </summary>
        internal static OleDbParameter AddExportiertAm( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[ExportiertAm]", OleDbType.Date); }
        internal static OleDbParameter AddAufgehobenDurch_Id( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[AufgehobenDurch_Id]", OleDbType.Integer); }
        internal static OleDbParameter AddAufgehobenAm( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[AufgehobenAm]", OleDbType.Date); }
        /// <summary>
        /// Size 1000, the same length Insert and Update use for Bemerkung.
        /// </summary>
        internal static OleDbParameter AddBemerkung( OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add( paramName ?? "[Bemerkung]", OleDbType.VarWChar, 1000); }
        #endregion

        // 
        // Feldnummern für die meisten verwendeten Spalten:
        //
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
            new ColumnOrdinals()
                {
                Id = 0,
                Nummer = 1, 
                Status = 2, 
                ExportiertDurch_Id = 3, 
                ExportiertAm = 4, 
                AufgehobenDurch_Id = 5, 
                AufgehobenAm = 6, 
                Bemerkung = 7 
                };
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        /// <summary>
        /// The highest default position, 7; ReadAllFromCmd hands its own maximum to custom column
        /// readers so they can read columns placed after the table columns.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        //
        // Feldnummern (Ordinalwerte) für die Spalten wenn diese mit Beziehungen gelesen werden,
        // liegen jetzt erst ab Anzahl der Felder der unmittelbaren Tabelle.
        // Die Felder (Ordinalzahlen) der Beziehungen liegen immer nach den Feldern der eigentlichen Tabelle der
        // Untertabellen (Felder des übergeordneten Objektes). Die Spalten in den Select Anweisungen müssen trotzdem
        // in der richtigen Reihenfolge und eindeutig definiert werden. 
        //

        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Set once in the constructor through GetJoinedOrdinals. That method adds no relation
        /// columns, so this ends up equal to DefaultSelectMaxOrdinal.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Reader for relation columns. The constructor sets it to null, and ReadAllFromCmd only
        /// calls it when GetJoinedOrdinals returns a start position, which it never does because it
        /// always returns null.
        /// </summary>
        public Action<OleDbDataReader, FibuExportPoco, IntPtr> JoinedSelectReading { get; }

        #endregion //Table and columns descripton

        #region Related DAOs

        /// <summary>
        /// Keys per batch in DoFindByKey; for example, 1,200 keys form batches of 500, 500 and 200.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>
        /// Lazy wrappers defer creating each related DAO until its Value is first read, which
        /// happens in FindEager when the joined column sets are built.
        /// </summary>
        private readonly Lazy<IRechnungDao> _rechnungDao;
        private readonly Lazy<IGutschriftDao> _gutschriftDao;
        private readonly Lazy<ITageslieferscheinDao> _tageslieferscheinDao;
        private readonly Lazy<IFibuExportBelegDao> _fibuExportBelegDao;
        private readonly Lazy<IUserDao> _fibuExportUserDao;
        /// <summary>
        /// Supplies the default Bemerkung for Belege that are not yet exported and the
        /// FibuParameter list that filters the totals in FindEager.
        /// </summary>
        private readonly IEinstellungenService _einstellungenService;

        /// <summary>
        /// These casts expect the injected interfaces to be implemented by the concrete MsSQL DAO
        /// classes; any other implementation throws InvalidCastException on first access.
        /// </summary>
        private RechnungDao RechnungDao => (RechnungDao)_rechnungDao.Value;
        private GutschriftDao GutschriftDao => (GutschriftDao)_gutschriftDao.Value;
        private TageslieferscheinDao TageslieferscheinDao => (TageslieferscheinDao)_tageslieferscheinDao.Value;
        private FibuExportBelegDao FibuExportBelegDao => (FibuExportBelegDao)_fibuExportBelegDao.Value;
        private UserDao FibuExportUserDao => (UserDao)_fibuExportUserDao.Value;

        #endregion // Related DAOs

        #region Constructor

        /// <summary>
        /// All dependencies are injected. Only the command factory is checked for null; the others
        /// are stored as given and fail later, on first use, if missing.
        /// </summary>
        public FibuExportDao( IOleDbCommandFactorySingleDS oleDbCmdFactory,
            Lazy<IFibuExportBelegDao> fibuExportBelegDao,
            Lazy<IUserDao> userDao,
            Lazy<IRechnungDao> rechnungDao,
            Lazy<IGutschriftDao> gutschriftDao,
            Lazy<ITageslieferscheinDao> tageslieferscheinDao,
            IEinstellungenService einstellungenService)
            {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            this._fibuExportBelegDao = fibuExportBelegDao;
            this._fibuExportUserDao = userDao;
            this._rechnungDao = rechnungDao;
            this._gutschriftDao = gutschriftDao;
            this._tageslieferscheinDao = tageslieferscheinDao;
            this._einstellungenService = einstellungenService;

            // The alias, table source and qualified column list are computed once per instance and
            // interned, so equal strings from several instances share one copy.
            _tableQualifier = string.Intern("fe");
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Every "[" gets the alias in front, so "[Id], [Nummer]" becomes "fe.[Id],
            // fe.[Nummer]".
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));


            // Ermittle MaxOrdinal für DefaultJoinedSelectMaxOrdinal wenn Beziehungen gelesen werden
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            JoinedSelectReading = null;
            }

        /// <summary>
        /// Feldnummern für die Spalten der Beziehungen, sowie höchste Feldnummer setzen
        /// </summary>
        /// <param name="includeRelations">Bei true werden die Spalten der Beziehungen gelesen.</param>
        /// <param name="ordinals">Feldnummern der Spalten der eigentlichen Tabelle</param>
        /// <param name="maxOrdinal">Ausgelesen wird die höchste Feldnummer die von den eigentlichen Spalten (die nicht zu den Beziehungen gehören) verwendet wird.</param>
        /// <returns>NULL wenn die Beziehungen nicht gelesen werden</returns>
        private IntPtr? GetJoinedOrdinals( bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal )
            {
            // The maximum is the table's own highest position whatever includeRelations says.
            // Returning null tells callers that no relation columns follow, so they skip
            // JoinedSelectReading.
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
            }

        #endregion // Constructor



        #region DaoBase overrides

        /// <summary>
        /// Creates every command this DAO runs; the constructor requires it to be non-null.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;


        /// <summary>
        /// Read all FibuExportPoco. DO NOT USE THIS UNLESS YOU REALLY DO NEED ALL FibuExportPoco.
        /// </summary>
        /// <param name="includeRelations">Bei true werden die Spalten der Beziehungen gelesen.</param>
        /// <returns></returns>
        protected override ICollection<FibuExportPoco> DoReadAll( bool includeRelations )
            {
            // There is no WHERE clause, so every row of the table is loaded into memory at once.
            string cmdSelect = "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations);
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand( cmdSelect ) )
                {

                return ReadAllFromCmd( cmd, includeRelations, null);
                }
            }

        public override FibuExportPoco FindOneByKey( FibuExportPoco poco, bool includeRelations = true)
            {
            // The condition is written against the fe alias, like the FindByFKey queries.
            string cmdWhereFindByKey = "Where " + TableQualifier + ".[Id]=?"; // WHERE-Klausel für Key Attribute
            using( IDbCommand cmd = 
                _cmdFactory.CreateOleDbCommand( "Select "+ SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) + "\r\n "+
                cmdWhereFindByKey ) )
                {
                // Only poco.Id is read from the argument; none of its other properties affect the
                // query.
                cmd.Parameters.Add( "[Id]", OleDbType.Integer ).Value = poco.Id; // Parameter für WHERE-Klausel in der Reihenfolge der Key Attribute laut HintList
                // SingleOrDefault returns null when no row has this Id and throws
                // InvalidOperationException if more than one does.
                return ReadAllFromCmd( cmd, includeRelations, null).SingleOrDefault(); // Rückgabe eines einzelnen Datensatzes
                }
            }

        /// <summary>
        /// Liest alle FibuExportPoco welche über referenzierenden Schlüssel mit dem übergebenen Parameter korrelieren.
        /// </summary>              
        /// <param name="primaryKeys">primaryKeys basieren auf HintList</param>
        /// <returns>Alle gelesenen FibuExportPoco</returns>
        protected override ICollection<FibuExportPoco> DoFindByKey( IEnumerable<FibuExportPoco> primaryKeys, bool includeRelations)
            {
            List<FibuExportPoco> pocos = new List<FibuExportPoco>();
            // Batching only groups the keys; each key is still fetched by its own query in
            // FindOneByKey, so n keys cost n round trips.
            foreach( var keySet in primaryKeys.Batch( _findByKeyBatchSize ) ) // große IN( {list of keys ...}) Sets vermeiden
                {
                foreach( var poco in keySet )
                    {
                    // A key with no matching row adds null, so the result keeps one entry per
                    // input key, in input order.
                    pocos.Add( FindOneByKey( poco, includeRelations ) ); // Parameter in der Reihenfolge der Key Attribute laut HintList
                    }
                }
            return pocos;
            }

        /// <summary>
        /// Liest alle FibuExportPoco welche über angegebene Schlüssel mit dem übergebenen Parameter korrelieren
        /// </summary>
        public ICollection<FibuExportPoco> FindByFKeyExportiertDurch( UserPoco foreignKey, bool includeRelations)
            {
            // The foreign key is wrapped in a temporary poco, and the parameter value is taken
            // from its ExportiertDurch.
            FibuExportPoco poco = new FibuExportPoco { ExportiertDurch = foreignKey };
            string cmdOrderByFKey = "Where " + TableQualifier + ".[ExportiertDurch_Id]=?";
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand( "Select " + SelectColumns( includeRelations ) + " From " + SelectTables( includeRelations ) + "\r\n " + cmdOrderByFKey ) )
                {
                // A null user binds DBNull. In SQL a comparison "= NULL" is never true, so such a
                // call returns no rows instead of exports without an exporter.
                cmd.Parameters.Add( "[ExportiertDurch_Id]", OleDbType.Integer ).Value = poco.ExportiertDurch?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd( cmd, includeRelations, null);
                }
            }

                

        /// <summary>
        /// Liest alle FibuExportPoco welche über angegebene Schlüssel mit dem übergebenen Parameter korrelieren
        /// </summary>
        public ICollection<FibuExportPoco> FindByFKeyAufgehobenDurch( UserPoco foreignKey, bool includeRelations)
            {
            FibuExportPoco poco = new FibuExportPoco { AufgehobenDurch = foreignKey };
            string cmdOrderByFKey = "Where " + TableQualifier + ".[AufgehobenDurch_Id]=?";
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand( "Select " + SelectColumns( includeRelations ) + " From " + SelectTables( includeRelations ) + "\r\n " + cmdOrderByFKey ) )
                {
                // Same binding as in FindByFKeyExportiertDurch, applied to the AufgehobenDurch
                // column.
                cmd.Parameters.Add( "[AufgehobenDurch_Id]", OleDbType.Integer ).Value = poco.AufgehobenDurch?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd( cmd, includeRelations, null);
                }
            }

                
        /// <summary>
        /// Liest alle FibuExportPoco welche über referenzierenden Schlüssel mit dem übergebenen Parameter korrelieren.
        /// Wird in Basisklasse FindAll, sowie allen FindByFKey* Prozeduren verwendet.
        /// </summary>
        protected override List<FibuExportPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, FibuExportPoco,int> readCustomColumns = null)
            {
            List<FibuExportPoco> result = new List<FibuExportPoco>();
            // The reader is disposed before ReadAllFromCmdPostProcessRelations runs, so any
            // relation work there cannot use it.
            using( OleDbDataReader dataReader = cmd.ExecuteReader() )
                {
                // Worked out once per command, not once per row.
                IntPtr? joinedOrdinalBegin = GetJoinedOrdinals( includeRelations, ordinals, out int maxOrdinal);
                while( dataReader.Read() )
                    {
                    FibuExportPoco poco = ReaderToPoco(dataReader, includeRelations, ordinals);
                    if( poco == null )
                        {
                        continue;
                        }
                    if( includeRelations && joinedOrdinalBegin != null )
                        {
                        // Skipped in practice, because joinedOrdinalBegin is always null.
                        JoinedSelectReading.Invoke(dataReader, poco, (IntPtr)joinedOrdinalBegin);
                        }
                    if( readCustomColumns != null )
                        {
                        // The callback gets the table's highest position, so columns appended
                        // after the table columns start at maxOrdinal + 1; with the default
                        // ordinals that is position 8.
                        readCustomColumns.Invoke(dataReader, poco, maxOrdinal);
                        }
                    
                    result.Add( poco );
                    }
                }
            return ReadAllFromCmdPostProcessRelations( result, includeRelations );
            }

        /// <summary>
        /// Builds one poco from the current row. Both user references start as key-only
        /// placeholders that receive just the foreign Id. A DBNull foreign key replaces the
        /// placeholder with null, so callers can tell "no user" apart from "user not loaded".
        /// </summary>
        protected override FibuExportPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
            {
            FibuExportPoco poco = new FibuExportPoco();
            poco.ExportiertDurch = new UserPoco { IsKeyOnly = true };
            poco.AufgehobenDurch = new UserPoco { IsKeyOnly = true };
            if( ordinals.Id != null )
                {
                // GetFieldValue<int> throws when the value is DBNull, so Id, Nummer and Status
                // must never be NULL in the selected rows.
                poco.Id = reader.GetFieldValue<int>( (int)ordinals.Id );
                }
            if( ordinals.Nummer != null )
                {
                poco.Nummer = reader.GetFieldValue<int>( (int)ordinals.Nummer );
                }
            if( ordinals.Status != null )
                {
                // The stored int is cast to the enum as it is; values without a named member are
                // accepted without complaint.
                poco.Status = (FibuExportStatusEnum)reader.GetFieldValue<int>( (int)ordinals.Status );
                }
            // The placeholder was created a few lines above, so the second check always passes
            // here.
            if( ordinals.ExportiertDurch_Id != null && poco.ExportiertDurch != null )
                {
                var tmpVal = reader.GetValue( (int)ordinals.ExportiertDurch_Id );
                if( tmpVal != null && !(tmpVal is DBNull) )
                    {
                    // The cast unboxes directly, so the provider must deliver this column as an
                    // int.
                    poco.ExportiertDurch.Id = (int)tmpVal;
                    }
                else
                    {
                    poco.ExportiertDurch = null;
                    }
                }
            if( ordinals.ExportiertAm != null )
                {
                poco.ExportiertAm = reader.CheckForDBNull<DateTime?>( (int)ordinals.ExportiertAm );
                }
            if( ordinals.AufgehobenDurch_Id != null && poco.AufgehobenDurch != null )
                {
                var tmpVal = reader.GetValue( (int)ordinals.AufgehobenDurch_Id );
                if( tmpVal != null && !(tmpVal is DBNull) )
                    {
                    poco.AufgehobenDurch.Id = (int)tmpVal;
                    }
                else
                    {
                    poco.AufgehobenDurch = null;
                    }
                }
            if( ordinals.AufgehobenAm != null )
                {
                poco.AufgehobenAm = reader.CheckForDBNull<DateTime?>( (int)ordinals.AufgehobenAm );
                }
            if( ordinals.Bemerkung != null )
                {
                poco.Bemerkung = reader.CheckForDBNull<string>( (int)ordinals.Bemerkung );
                }
            return poco;
            }

        #endregion // DaoBase Overrides

        #region IDataAccess implementation

        //
        // Insert, Update, Delete Prozeduren
        //

       public void Insert(FibuExportPoco poco)
            {
            // OUTPUT INSERTED.[Id] makes SQL Server return the generated key as a one-row result.
            // That is why the command runs with ExecuteReader rather than ExecuteNonQuery, and why
            // Id is absent from the column list.
            const string cmdInsert = "Insert into " +
                _table +
                "([Nummer], [Status], [ExportiertDurch_Id], [ExportiertAm], [AufgehobenDurch_Id], [AufgehobenAm], [Bemerkung])" +
                "" +
                " OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?)";

            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand( cmdInsert ) )
                {
                // Parameters must be added in the order of the "?" placeholders: Nummer, Status,
                // ExportiertDurch_Id, ExportiertAm, AufgehobenDurch_Id, AufgehobenAm, Bemerkung.
                cmd.Parameters.Add( "[Nummer]", OleDbType.Integer ).Value = poco.Nummer;
                cmd.Parameters.Add( "[Status]", OleDbType.Integer ).Value = (int)poco.Status;
                // The cast to object lets ?? fall back to DBNull.Value, which ADO.NET sends as SQL
                // NULL; a missing user or date is stored as NULL.
                cmd.Parameters.Add( "[ExportiertDurch_Id]", OleDbType.Integer ).Value = (object)poco.ExportiertDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add( "[ExportiertAm]", OleDbType.Date ).Value = (object)poco.ExportiertAm ?? DBNull.Value;
                cmd.Parameters.Add( "[AufgehobenDurch_Id]", OleDbType.Integer ).Value = (object)poco.AufgehobenDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add( "[AufgehobenAm]", OleDbType.Date ).Value = (object)poco.AufgehobenAm ?? DBNull.Value;
                cmd.Parameters.Add( "[Bemerkung]", OleDbType.VarWChar, 1000 ).Value = (object)poco.Bemerkung ?? DBNull.Value;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using(var reader = cmd.ExecuteReader() )
                    {
                    reader.Read();
                    // The new key is written back into the caller's poco, so the same poco can
                    // afterwards be passed to Update or Delete.
                    poco.Id = reader.GetInt32( 0 );
                    }

                }
            }


       /// <summary>
       /// Prepares the statement once and only rebinds values for each poco. No transaction is
       /// opened here, so an exception partway through leaves the earlier rows inserted, with their
       /// Ids already set.
       /// </summary>
       public int Insert(IEnumerable<FibuExportPoco> pocos)
            {
            int count = 0;

            const string cmdInsert = "Insert into " +
                _table +
                "([Nummer], [Status], [ExportiertDurch_Id], [ExportiertAm], [AufgehobenDurch_Id], [AufgehobenAm], [Bemerkung])" +
                "" +
                " OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?)";
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand( cmdInsert ) )
                {
                // The parameters are created once, in placeholder order, and only their Value
                // changes inside the loop.
                OleDbParameter paramNummer = cmd.Parameters.Add( "[Nummer]", OleDbType.Integer );
                OleDbParameter paramStatus = cmd.Parameters.Add( "[Status]", OleDbType.Integer );
                OleDbParameter paramExportiertDurch_Id = cmd.Parameters.Add( "[ExportiertDurch_Id]", OleDbType.Integer );
                OleDbParameter paramExportiertAm = cmd.Parameters.Add( "[ExportiertAm]", OleDbType.Date );
                OleDbParameter paramAufgehobenDurch_Id = cmd.Parameters.Add( "[AufgehobenDurch_Id]", OleDbType.Integer );
                OleDbParameter paramAufgehobenAm = cmd.Parameters.Add( "[AufgehobenAm]", OleDbType.Date );
                OleDbParameter paramBemerkung = cmd.Parameters.Add( "[Bemerkung]", OleDbType.VarWChar, 1000 );

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach( var poco in pocos )
                    {
                    paramNummer.Value = poco.Nummer;
                    paramStatus.Value = (int)poco.Status;
                    paramExportiertDurch_Id.Value = (object)poco.ExportiertDurch?.Id ?? DBNull.Value;
                    paramExportiertAm.Value = (object)poco.ExportiertAm ?? DBNull.Value;
                    paramAufgehobenDurch_Id.Value = (object)poco.AufgehobenDurch?.Id ?? DBNull.Value;
                    paramAufgehobenAm.Value = (object)poco.AufgehobenAm ?? DBNull.Value;
                    paramBemerkung.Value = (object)poco.Bemerkung ?? DBNull.Value;
    
                    using( var reader = cmd.ExecuteReader() )
                        {
                        reader.Read();
                        // Each poco gets its own generated Id back, one result read per insert.
                        poco.Id = reader.GetInt32(0);
                        }

                    // Counts the pocos inserted; it equals the number of items enumerated unless
                    // an exception ends the loop.
                    ++count;
                    }
                }

            return count;
            }


       /// <summary>
       /// Overwrites every column except Id with the poco's current values, so properties that were
       /// never loaded are written as their defaults or NULL. Returns true when at least one row
       /// had this Id.
       /// </summary>
       public bool Update(FibuExportPoco poco)
            {
            const string cmdUpdate =  "Update " +
                _table +
                " Set " +
                "[Nummer]=?, [Status]=?, [ExportiertDurch_Id]=?, [ExportiertAm]=?, [AufgehobenDurch_Id]=?, [AufgehobenAm]=?, [Bemerkung]=?" +
                "\r\n  Where " +
                "[Id]=?";
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdUpdate) )
                {
                cmd.Parameters.Add( "[Nummer]", OleDbType.Integer ).Value = poco.Nummer;
                cmd.Parameters.Add( "[Status]", OleDbType.Integer ).Value = (int)poco.Status;
                cmd.Parameters.Add( "[ExportiertDurch_Id]", OleDbType.Integer ).Value = (object)poco.ExportiertDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add( "[ExportiertAm]", OleDbType.Date ).Value = (object)poco.ExportiertAm ?? DBNull.Value;
                cmd.Parameters.Add( "[AufgehobenDurch_Id]", OleDbType.Integer ).Value = (object)poco.AufgehobenDurch?.Id ?? DBNull.Value;
                cmd.Parameters.Add( "[AufgehobenAm]", OleDbType.Date ).Value = (object)poco.AufgehobenAm ?? DBNull.Value;
                cmd.Parameters.Add( "[Bemerkung]", OleDbType.VarWChar, 1000 ).Value = (object)poco.Bemerkung ?? DBNull.Value;
                // Id comes last because its placeholder sits in the WHERE clause, after the seven
                // SET placeholders.
                cmd.Parameters.Add( "[Id]", OleDbType.Integer ).Value = poco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
                }
            }


       /// <summary>
       /// Counts only pocos whose Id matched a row; for example, three pocos where one Id no longer
       /// exists return 2.
       /// </summary>
       public int Update(IEnumerable<FibuExportPoco> pocos)
            {
            int count = 0;

            const string cmdUpdate =  "Update " +
                _table +
                " Set " +
                "[Nummer]=?, [Status]=?, [ExportiertDurch_Id]=?, [ExportiertAm]=?, [AufgehobenDurch_Id]=?, [AufgehobenAm]=?, [Bemerkung]=?" +
                "\r\n  Where " +
                "[Id]=?";
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdUpdate ) )
                {
                OleDbParameter paramNummer = cmd.Parameters.Add( "[Nummer]", OleDbType.Integer );
                OleDbParameter paramStatus = cmd.Parameters.Add( "[Status]", OleDbType.Integer );
                OleDbParameter paramExportiertDurch_Id = cmd.Parameters.Add( "[ExportiertDurch_Id]", OleDbType.Integer );
                OleDbParameter paramExportiertAm = cmd.Parameters.Add( "[ExportiertAm]", OleDbType.Date );
                OleDbParameter paramAufgehobenDurch_Id = cmd.Parameters.Add( "[AufgehobenDurch_Id]", OleDbType.Integer );
                OleDbParameter paramAufgehobenAm = cmd.Parameters.Add( "[AufgehobenAm]", OleDbType.Date );
                OleDbParameter paramBemerkung = cmd.Parameters.Add( "[Bemerkung]", OleDbType.VarWChar, 1000 );
                OleDbParameter paramId = cmd.Parameters.Add( "[Id]", OleDbType.Integer );

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos )
                    {
                    paramNummer.Value = poco.Nummer;
                    paramStatus.Value = (int)poco.Status;
                    paramExportiertDurch_Id.Value = (object)poco.ExportiertDurch?.Id ?? DBNull.Value;
                    paramExportiertAm.Value = (object)poco.ExportiertAm ?? DBNull.Value;
                    paramAufgehobenDurch_Id.Value = (object)poco.AufgehobenDurch?.Id ?? DBNull.Value;
                    paramAufgehobenAm.Value = (object)poco.AufgehobenAm ?? DBNull.Value;
                    paramBemerkung.Value = (object)poco.Bemerkung ?? DBNull.Value;
                    // Bound last, matching the WHERE placeholder that follows the SET list.
                    paramId.Value = poco.Id;

                    if( cmd.ExecuteNonQuery() > 0)
                        {
                        count++;
                        } // if rows affected
                    } // foreach poco in collection pocos
                } // using cmd

            return count;
            }


       /// <summary>
       /// The affected-row count is discarded, so deleting an Id that does not exist passes
       /// silently.
       /// </summary>
       public void Delete(FibuExportPoco poco)
            {
            const string cmdDelete =  "Delete From " +
                _table +
                "\r\n  Where " +
                "[Id]=?" ;
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdDelete) )
                {
                cmd.Parameters.Add( "[Id]", OleDbType.Integer ).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                } 
            }

            
       /// <summary>
       /// Returns how many rows were actually removed; Ids with no row add nothing.
       /// </summary>
       public int Delete(IEnumerable<FibuExportPoco> pocos)
            {
            int count = 0;

            const string cmdDelete =  "Delete From " +
                _table +
                "\r\n  Where " +
                "[Id]=?" ;
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdDelete) )
                {
                OleDbParameter paramId = cmd.Parameters.Add( "[Id]", OleDbType.Integer );

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (var poco in pocos )
                    {
                    paramId.Value = poco.Id;
                    if( cmd.ExecuteNonQuery() > 0)
                        {
                        count++;
                        } // if rows affected
                    } // foreach poco in collection pocos
                } // using cmd

            return count;
            }


       /// <summary>
       /// Removes every row of the table, without any condition.
       /// </summary>
       public void DeleteAll()
            {
            const string   cmdDelete         = "Delete From " + _table;
            using( IDbCommand cmd = _cmdFactory.CreateOleDbCommand(cmdDelete) )
                {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                } 
            }



        /// <summary>
        /// Setze die Beziehungen für die mit ReadAllFromCmd gelesenen Pocos
        /// </summary>
        private List<FibuExportPoco> ReadAllFromCmdPostProcessRelations( List<FibuExportPoco> result, bool includeRelations )
            {
            // Returns the list unchanged; nothing is attached to the pocos at this stage.
            return result;
            }

        #endregion // IDataAccess implementation

        /// <summary>
        /// With an empty WhereClause, FindEager returns every export with its Belege, plus one open
        /// placeholder export for Belege not exported yet.
        /// </summary>
        public List<FibuExportPoco> FindAll()
            {
            var where = new WhereClause();
            return FindEager(where);
            }

        /// <summary>
        /// Returns the highest Nummer, or 0 when the table is empty, because MAX over no rows
        /// yields DBNull.
        /// </summary>
        public int GetMaxNummer()
            {
            string sql = "Select Max(Nummer) From " + Table;
            using(IDbCommand cmd = _cmdFactory.CreateOleDbCommand(sql))
                {
                object retVal = null;

                using( IDataReader reader = cmd.ExecuteReader() )
                    {
                    while( reader.Read() )
                        {
                        retVal = reader.GetValue( 0 ) ;
                        }
                    }

                // A value that is not a boxed int also gives 0, because the as cast to int? yields
                // null for it.
                return retVal == DBNull.Value ? 0 : (retVal as int?).GetValueOrDefault();
                }
            }

        /// <summary>
        /// Selects Belege whose Alphaschein, Rechnung or Tageslieferschein was released, plus every
        /// Beleg already in an export. The open argument then narrows the result: true keeps only
        /// unexported Belege (fe.Id NULL), false only exported ones, and null keeps both.
        /// </summary>
        public List<FibuExportPoco> FindEagerWithClosedBelegeForExpectedExport(bool? open, DateTime? von, DateTime? bis)
            {
            var where = new WhereClause();

            where.AddCNFClause(

                       "(a.FreigegebenDurch_Id IS NOT NULL OR a.FreigegebenAm IS NOT NULL or (r.FreigegebenDurch_Id IS NOT NULL OR r.FreigegebenAm IS NOT NULL) or (t.FreigegebenDurch_Id IS NOT NULL OR t.FreigegebenAm IS NOT NULL))" +
                       "or fe.Id IS NOT NULL --Bei einem exportierten FibuExport müssen alle Belege angezeigt werden, auch wenn diese wieder aufgehoben wurden.\r\n");

            where.AddCNFClauseDateTimeRangeOverlap("ExportiertAm", "ExportiertAm", von, true, bis, true);

            if (open == true)
                where.AddCNFClause("Fe.Id is NULL");
            else if (open == false)
                where.AddCNFClause("Fe.Id is not NULL");

            // The filtering happens in SQL; grouping and totals follow in FindEager.
            return FindEager(where);
            }


        /// <summary>
        /// Runs one joined query that starts at FibuExportBeleg, so each row carries one Beleg and
        /// at most one export. The rows become one poco each and are grouped by export with
        /// FibuExportPoco.KeyEqComparer; each group's Key then receives the merged Belege and the
        /// totals.
        /// </summary>
        private List<FibuExportPoco> FindEager( WhereClause where )
            {
            // The property names of the anonymous object match the table aliases in the SQL. ue
            // and ua both use the user DAO's columns, for the exporting and the cancelling user.
            // The EigeneDokumente subquery counts the export's own documents and is read at
            // custOrdinal.
            var list = 
                DaoHelper.CachedSelect(
                    _cmdFactory,
                    new {
                    fe = Columns( this ),
                    b = Columns( FibuExportBelegDao ),
                    r = Columns( RechnungDao ),
                    t = Columns( TageslieferscheinDao ),
                    g = Columns( GutschriftDao ),
                    ue = Columns( FibuExportUserDao ),
                    ua = Columns( FibuExportUserDao )
                    },
                    "SELECT #columns# , (SELECT COUNT(*) FROM Dokument INNER JOIN Beleg ON Dokument.Beleg_Id = Beleg.Id WHERE Beleg.FibuExport_Id = fe.Id AND Dokument.IstEigen = 1) as EigeneDokumente\r\n" +
                    "            FROM [FibuExportBeleg] b\r\n" +
                    "              LEFT JOIN [FibuExport] fe ON fe.Id = b.FibuExport_Id\r\n" +
                    "\t\t\t        LEFT JOIN [Rechnung] r ON b.Rechnung_Id = r.Id\r\n" +
                    "\t\t\t        LEFT JOIN \r\n" +
                    "              [Gutschrift] g LEFT JOIN Alphaschein a ON g.Id = a.Gutschrift_Id AND a.FreigegebenDurch_Id IS NOT NULL\r\n" +
                    "              ON b.Gutschrift_Id = g.Id\r\n" +
                    "\t\t\t        LEFT JOIN Tageslieferschein t ON b.Tageslieferschein_Id = t.Id\r\n" +
                    "              LEFT JOIN [User] ue ON fe.ExportiertDurch_Id = ue.Id \r\n" +
                    "              LEFT JOIN [User] ua ON fe.AufgehobenDurch_Id = ua.Id \r\n" +
                    "            #where#\r\n" +
                    "            ",
                    where,
                    ( cols, reader, custOrdinal ) =>
                        {
                        // Sign for MWSt and Brutto. Wert is negated by the literal -1, so all
                        // three values flip together; for example, Wert 100 becomes -100.
                        int sigGutschrift = -1;

                        var fe = cols.fe.GetPoco( reader );
                        var b = cols.b.GetPoco( reader );

                        var ue = cols.ue.GetPoco( reader );
                        var ua = cols.ua.GetPoco( reader );

                        // A row with no joined export is a Beleg not yet exported. It gets an open
                        // placeholder export with Id 0, so all such rows end up under one export.
                        if (fe == null)
                            {
                            fe = new FibuExportPoco();
                            fe.Status = FibuExportStatusEnum.Open;
                            fe.Id = 0;

                            fe.Bemerkung = _einstellungenService.GetErwartetFibuExportBemerkung();
                            }

                        // Replaces the key-only placeholders from ReaderToPoco with the joined
                        // users, or with null when the LEFT JOIN found no user.
                        fe.ExportiertDurch = ue;
                        fe.AufgehobenDurch = ua;

                        // Reads the subquery count placed after the joined columns.
                        fe.EigeneDokumente = reader.CheckForDBNull<int>(custOrdinal);

                        if (b != null)
                            {
                            // Each row yields a one-item list; the lists of a group are merged
                            // after grouping.
                            fe.Belege = new List<FibuExportBelegPoco>() { b };

                            b.Rechnung = cols.r.GetPoco(reader);
                            b.Tageslieferschein = cols.t.GetPoco(reader);

                            b.Gutschrift = cols.g.GetPoco(reader);
                            if (b.Gutschrift != null)
                                {
                                // Only received credit notes and invoice-position credit notes are
                                // turned negative; other Gutschrift types keep their sign.
                                if (b.Gutschrift.Typ == GutschriftTyp.GutschriftReceived ||
                                    b.Gutschrift.Typ == GutschriftTyp.GutschriftInvoicePosition)
                                    {
                                    b.Gutschrift.Wert *= -1;
                                    b.Gutschrift.WertMWSt *= sigGutschrift;
                                    b.Gutschrift.WertBrutto *= sigGutschrift;

                                    }
                                }
                            }

                        return fe;
                        }
                )
                .GroupBy( fe => fe, FibuExportPoco.KeyEqComparer )
                .ToList();


            List<FibuExportPoco> exports = new List<FibuExportPoco>();
            // Loaded once, not per group, and searched for each Beleg below.
            List<FibuParameterPoco> allFibuParameter = _einstellungenService.GetFibuParameter();           
            foreach ( var exportGrp in list)
                {
                // Keeps the Belege whose vendor's FibuParameter has ExportAktiv set. Single throws
                // when no parameter, or more than one, matches a Beleg's RekoLieferant.
                var belegFilterdType = exportGrp.SelectMany(fe => fe.Belege.Where(b => allFibuParameter.Single(fp=>fp.Vertriebsweg.EqualsKey(b.Beleg.RekoLieferant)).ExportAktiv)).ToList();

                // Belege holds every Beleg of the group, filtered or not, while the totals below
                // use only the filtered ones; BelegMenge therefore also counts Belege left out of
                // Netto.
                exportGrp.Key.Belege = exportGrp.SelectMany(fe => fe.Belege).ToList();
                exportGrp.Key.Netto = belegFilterdType.Sum(b => b.Beleg.Wert);
                // Brutto is null when any filtered Beleg lacks a gross value, otherwise the sum,
                // e.g. 119 and 238 give 357. With no filtered Belege at all the sum is 0.
                exportGrp.Key.Brutto = !belegFilterdType.Any(b => !b.Beleg.WertBrutto.HasValue) ? belegFilterdType.Sum(b => b.Beleg.WertBrutto) : null;
                // Same rule as Brutto, applied to the MWSt values.
                exportGrp.Key.USt = !belegFilterdType.Any(b => !b.Beleg.WertMWSt.HasValue) ? belegFilterdType.Sum(b => b.Beleg.WertMWSt) : null;
                exportGrp.Key.BelegMenge = exportGrp.Key.Belege.Count;

                exports.Add(exportGrp.Key);
                }

            return exports;
            }

        /// <summary>
        /// Loads one export with its Belege. The int Id is formatted directly into the clause, and
        /// SingleOrDefault returns null when no export group matches.
        /// </summary>
        public FibuExportPoco FindEager(FibuExportPoco primaryKey)
            {
            var where = new WhereClause();
            where.AddCNFClause($"fe.ID = {primaryKey.Id}");
            return FindEager(where).SingleOrDefault();
            }

        }
    }
