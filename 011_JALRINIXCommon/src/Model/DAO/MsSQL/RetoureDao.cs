namespace JALRINIX.Common.Model.DAO.MsSQL
{
    using QUAVABEX.Collections;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Obleza.DB;
    using Obleza.DB.DAO;
    using JALRINIX.Common.Model.Poco;

    
    
    ///<summary>Specifies a DAO (Data Access Object) class to operate on the database table 
    ///'Retoure' on a Microsoft SQL Server 7.0 or higher (OLEDB.2 provider).</summary>
    ///<remarks>We recommend SQL Server 2005 (Compatibility mode 7.0) or higher.
    ///The only exception is Yukon and the use of nested Selects( (Select ...),(Select ...),...).
    ///They should be avoided on SQL Server versions prior to SQL 2005.</remarks>
    public sealed class RetoureDao
        : DaoBaseRange<RetourePoco, RetoureDao.ColumnOrdinals>, IRetoureDao
    {
        #region Constants and fields (6)

        private const string _table = "[Retoure]";

        private readonly string _tableQualifier;

        private readonly string _joinedSelectTables;

        /// <summary>
        /// The order of these columns defines the ordinals in _defaultSelectColumnsOrdinals. Adding
        /// or reordering a column requires changing both.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Vorgangsnummer], [ExterneNummer], [Positionsnummer], [DatumErstellt], [WawiBearbeitetAm]" + 
            ", [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [Menge], [PZN], [Bezeichnung]";

        private readonly string _joinedSelectColumns;

        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <summary>
        /// Number of keys handled per group in DoFindByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        ///<summary>The factory to create OleDb commands.</summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        ///<summary>The OleDb transaction manager to enlist queries in a local transaction.</summary>
        protected readonly ITransactionManagerSingleDS _txManager;

        #endregion Constants and fields

        #region Properties (18)

        ///<summary>Physical OLE DB Database Table that serves as data source.</summary>
        public override string Table
        {
            [DebuggerStepThrough]get { return _table; }
        }
    
        ///<summary>Qualifier of the database table in SQL expressions ("[tableName]" is not correct).</summary>
        public override string TableQualifier
        {
            [DebuggerStepThrough]get { return _tableQualifier; }
        }
        
        ///<summary>The Table (including qualifier) to use in a Select expression for OleDB.</summary>
        ///<remarks>Provided to make it easier to work with "inner join" and similar constructs.</remarks>
        public override string JoinedSelectTables
        {
            [DebuggerStepThrough]get { return _joinedSelectTables; }
        }

        ///<summary>The database columns that will be queried when 
        ///building the default Select SQL statement.</summary>
        public override string DefaultSelectColumns 
        {
            [DebuggerStepThrough]get { return _defaultSelectColumns; }
        }

        ///<summary>The database columns that will be queried when 
        ///building the default Select SQL statement.</summary>
        ///<remarks>Provided to make it easier to use with join constructs.</remarks>
        public override string JoinedSelectColumns 
        {
            [DebuggerStepThrough]get { return _joinedSelectColumns; }
        }

        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Without an explicit name, the bracketed column name doubles as the parameter name,
            // matching the names used in the write methods.
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddVorgangsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The sizes given here (60, 255, 10, 7) must match those used in the Insert and Update
            // parameters.
            return dbParams.Add(paramName ?? "[Vorgangsnummer]", OleDbType.VarWChar, 60);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddExterneNummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ExterneNummer]", OleDbType.VarWChar, 60);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddPositionsnummer(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Positionsnummer]", OleDbType.Integer);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddDatumErstellt(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[DatumErstellt]", OleDbType.Date);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddWawiBearbeitetAm(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[WawiBearbeitetAm]", OleDbType.Date);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddLieferantenName(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[LieferantenName]", OleDbType.VarWChar, 255);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddIDF(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[IDF]", OleDbType.VarWChar, 10);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddGHKennung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[GHKennung]", OleDbType.VarWChar, 7);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Size, precision and scale (15, 2) match the Menge parameters of the write methods.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) 
                {Precision = 15, Scale = 2});
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }
        
        ///<summary>Creates a new OleDbParameter for the associated property.</summary>
        ///<param name="dbParams">The parameter collection to add the parameter to.</param>
        ///<param name="paramName">The name of the parameter to create. 
        ///If it is null, the default name of the field will be used.</param>
        ///<returns>The new OleDbParameter.</returns>
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 255);
        }

        ///<summary>Gets the Ordinals of the default selected columns in the select query.</summary>
        ///<value>Record with the constant Ordinals of all default selected columns. 
        ///Note that this value is dependent on the number and order of columns in the select query.</value>
        ///<remarks>Note that this value is determined at design-time by the Codemaker and cannot be changed at run-time.
        ///If this is required (for example if the count or order of columns in the queries is changed), 
        ///please use the custom templates shipped with this tool as a base for your customizations.</remarks>
        public override RetoureDao.ColumnOrdinals DefaultSelectOrdinals
        {
            [DebuggerStepThrough, DebuggerHidden]get { return _defaultSelectColumnsOrdinals; }
        }

        ///<summary>Gets the Maximum Ordinal of the default selected columns in the select query.</summary>
        ///<value>Maximum value with the constant Ordinals of all default selected columns. 
        ///Note that this value is dependent on the number and order of columns in the 
        ///Select query.</value>
        ///<remarks>Note that this value is determined at design-time by the Codemaker and cannot be changed at run-time.
        ///If this is required (for example if the count or order of columns in the queries is changed), 
        ///please use the custom templates shipped with this tool as a base for your customizations.</remarks>
        public override int DefaultSelectMaxOrdinal
        {
            [DebuggerStepThrough, DebuggerHidden]get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }

        ///<summary>Gets the Maximum Ordinal of the default selected columns in the joined select query.</summary>
        ///<value>Maximum value with the constant Ordinals of all default selected columns in the joined select. 
        ///Note that this value is dependent on the number and order of columns in the Select query.</value>
        ///<remarks>Note that this value is determined at design-time by the Codemaker and cannot be changed at run-time.
        ///If this is required (for example if the count or order of columns in the queries is changed), 
        ///please use the custom templates shipped with this tool as a base for your customizations.</remarks>
        public override int DefaultJoinedSelectMaxOrdinal
        {
            [DebuggerStepThrough, DebuggerHidden]get { return _defaultJoinedSelectMaxOrdinal; }
        }

        ///<summary>Gets a delegate method that should be called to read 
        ///extended properties of the specified object from the specified reader 
        ///in joined select queries. Note that this property should not be used externally 
        ///directly but only be handled to instances of this interface.</summary>
        ///<value>Reader delegate that either contains the code to read the specified columns of 
        ///the reader or null, if the default Ordinals should be used.</value>
        ///<remarks>Note that this value is determined at design-time by the Codemaker and cannot be changed at run-time.
        ///If this is required (for example if the count or order of columns in the queries is changed), 
        ///please use the custom templates shipped with this tool as a base for your customizations.</remarks>
        public Action<OleDbDataReader, RetourePoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>A record that contains the constant ordinals of all default selected columns.</summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = 
            new ColumnOrdinals() {Id = 0, Vorgangsnummer = 1, ExterneNummer = 2, Positionsnummer = 3, DatumErstellt = 4, WawiBearbeitetAm = 5, LieferantenName = 6, IDF = 7, GHKennung = 8, RekoLieferant_Id = 9, Menge = 10, PZN = 11, Bezeichnung = 12};
        
        #endregion Properties

        #region Constructors (1)

        /// <summary>Initializes a new instance of the <see cref="RetoureDao" /> class.</summary>
        /// <param name="oleDbCmdFactory">The factory to create OleDb commands. Mustn't be null.</param>
        /// <param name="txManager">The Oledb transaction manager to enlist queries in a local transaction scenario.</param>
        /// <exception cref="ArgumentNullException">Provided factory 'oleDbCmdFactory' is null.</exception>
        public RetoureDao(IOleDbCommandFactorySingleDS oleDbCmdFactory, ITransactionManagerSingleDS txManager)
        {
            // A command factory is mandatory. The transaction manager may be null, but only
            // InsertWithUniquePosNr uses it.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory)); 
            _txManager = txManager;
            // The alias "r" must stay in sync with _joinedSelectColumns and the Where clauses that
            // use TableQualifier.
            _tableQualifier = string.Intern("r");
            // Produces "[Retoure] r", the table followed by its alias, for use in FROM clauses of
            // joined selects.
            _joinedSelectTables = string.Intern(this.Table + " " + this.TableQualifier);
            // Prefixes every bracketed column with the table alias, for example "[Id],
            // [Vorgangsnummer]" becomes "r.[Id], r.[Vorgangsnummer]". This only works because the
            // column list contains "[" solely at column starts.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", 
                this.TableQualifier + ".["));
            
            // With no relations this only copies DefaultSelectOrdinals.MaxOrdinal, which is 12 for
            // the thirteen default columns at ordinals 0 to 12.
            GetJoinedOrdinals(true, this.DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            // Null means no extra relation columns are read. ReadAllFromCmd only calls this
            // delegate when GetJoinedOrdinals returns a value, which it never does here.
            this.JoinedSelectReading = null;
        }

        #endregion Constructors

        ///<summary>Determines the ordinals of joined relation columns.</summary>
        ///<param name="includeRelations">Specifies whether relations are included in the query.</param>
        ///<param name="ordinals">The ordinals of the default selected columns.</param>
        ///<param name="maxOrdinal">Receives the highest ordinal of the selected columns.</param>
        ///<returns>A pointer to the joined ordinals or null, if there are none.</returns>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            // There are no joined relation columns, so the highest ordinal is that of the default
            // columns. The null return tells callers that no joined ordinals exist.
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        
        #region IReadOnlyDAO Methods (3)

        ///<inheritdoc/>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        protected override ICollection<RetourePoco> DoReadAll(bool includeRelations)
        {
            // Without a Where clause every row is read. SelectColumns and SelectTables choose
            // between the plain and the joined forms depending on includeRelations.
            using (var oleDbCmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)}"
                + $" From {SelectTables(includeRelations)}"))
            {
                return this.ReadAllFromCmd(oleDbCmd, includeRelations);
            }
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory returned null. This time isn't supported sorry.</exception>
        public override RetourePoco FindOneByKey(RetourePoco poco, bool includeRelations = true)
        {
            using (var oleDbCmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)}"
                + $" From {SelectTables(includeRelations)}"
                + $"\r\n Where {TableQualifier}.[Id]=?"))
            {
                // OLE DB ignores parameter names and binds by order. The name only serves as a key
                // in the Parameters collection.
                oleDbCmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                // SingleOrDefault returns null when no row has this Id and throws if more than one
                // row does.
                return this.ReadAllFromCmd(oleDbCmd, includeRelations).SingleOrDefault();
            }
        }

        ///<inheritdoc />
        protected override ICollection<RetourePoco> DoFindByKey(IEnumerable<RetourePoco> primaryKeys, 
            bool includeRelations)
        {
            var result = new List<RetourePoco>();

            // The keys are walked in groups of _findByKeyBatchSize (500), but each key still runs
            // its own single-row query. The batching only groups the iteration.
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var poco in batch)
                {
                    // A key with no matching row adds a null entry, so the result keeps one entry
                    // per requested key, in input order.
                    result.Add(this.FindOneByKey(poco, includeRelations));
                }
            }

            return result;
        }

        ///<summary>Retrieves a specific set of database records from the Retoure
        /// table, using a particular Rekoling. </summary>
        ///<param name="foreignKey">Specifies the foreign key to search for.</param>
        ///<param name="includeRelations">Specifies whether relations to other tables 
        ///should be fetched at the same time.</param>
        ///<returns>A set of records that match the specified Rekoling, or a 
        ///zero-length set if no records match.</returns>
        public ICollection<RetourePoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            // A temporary POCO carries the foreign key so the same null-safe Id access as in the
            // write methods can be used.
            var poco = new RetourePoco {RekoLieferant = foreignKey};

            using (var oleDbCmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)}" + 
                $" From {SelectTables(includeRelations)}" + 
                $"\r\n Where {TableQualifier}.[RekoLieferant_Id]=?"))
            {
                // With no foreign key the parameter is DBNull. "= ?" bound to NULL matches no rows
                // in SQL, so the result is then an empty list.
                oleDbCmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer)
                     .Value = poco.RekoLieferant?.Id ?? (object)DBNull.Value;

                return this.ReadAllFromCmd(oleDbCmd, includeRelations);
            }
        }
        #endregion

        #region TDbReaderDAO Methods (1)

        /// <summary>Creates and executes a select command that satisfies the specified conditions.</summary>
        /// <param name="cmd">OLE DB command to execute. Mustn't be null.</param>
        /// <param name="includeRelations">Specifies whether relations to other tables 
        /// should be fetched at the same time.</param>
        /// <param name="ordinals">Specifies the ordinals the POCO instance should use.</param>
        /// <param name="readCustomColumns">Specifies an optional delegate method to use for 
        /// reading custom columns. May be null</param>
        /// <returns>A set of records that match the provided conditions, or a 
        /// zero-length set if no records match.</returns>
        protected override List<RetourePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, 
            ColumnOrdinals ordinals, Action<OleDbDataReader, RetourePoco, int> readCustomColumns = null)
        {
            var result = new List<RetourePoco>();
       
            // The reader is disposed before post-processing, so all rows are materialised first.
            using (var reader = cmd.ExecuteReader())
            {
                // Determined once per command, not per row. maxOrdinal is passed to
                // readCustomColumns so custom readers know where the default columns end.
                var joinedOrdinalsPtr = GetJoinedOrdinals(includeRelations, 
                    ordinals, out var maxOrdinal);

                while (reader.Read())
                {
                    var poco = this.ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco returns null are skipped and not added to the
                    // result.
                    if (poco != null)
                    {
                        if (includeRelations && null != joinedOrdinalsPtr)
                        {
                            // Only reached when joined ordinals exist. The null check guards the
                            // delegate, which is null in this class.
                            this.JoinedSelectReading(reader, poco, joinedOrdinalsPtr.Value);
                        }

                        // allow user to read custom columns (e.g. group by merged fields)
                        readCustomColumns?.Invoke(reader, poco, maxOrdinal);

                        result.Add(poco);
                    }
                }
            }
            
            // Relation post-processing currently returns the list unchanged.
            return this.ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }


        ///<summary>Uses the provided OleDb data reader to read the columns of the
        /// default select ordinals and creates a correspondingly filled POCO.</summary>
        ///<param name="reader">The reader to read the ordinals from.</param>
        ///<param name="ordinals">Specifies the ordinals the POCO instance should 
        ///use to read the provided columns.</param>
        ///<returns>POCO instance with all provided columns filled.</returns>
        protected override RetourePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // The foreign-key reference starts as a key-only placeholder that gets only its Id
            // from the row. It is replaced by null further down when the column is DBNull.
            var poco = new RetourePoco {
                RekoLieferant = new ArchiveNodePoco {IsKeyOnly = true}, 
            };
            // Each column is read only when its ordinal is set, so a partial ordinal record reads
            // only the columns it names and leaves the rest at their defaults.
            if (ordinals.Id.HasValue)
                poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            if (ordinals.Vorgangsnummer.HasValue)
                poco.Vorgangsnummer = reader.CheckForDBNull<String>(ordinals.Vorgangsnummer.Value);
            if (ordinals.ExterneNummer.HasValue)
                poco.ExterneNummer = reader.CheckForDBNull<String>(ordinals.ExterneNummer.Value);
            if (ordinals.Positionsnummer.HasValue)
                poco.Positionsnummer = reader.GetFieldValue<Int32>(ordinals.Positionsnummer.Value);
            if (ordinals.DatumErstellt.HasValue)
                poco.DatumErstellt = reader.GetFieldValue<DateTime>(ordinals.DatumErstellt.Value);
            if (ordinals.WawiBearbeitetAm.HasValue)
                poco.WawiBearbeitetAm = reader.GetFieldValue<DateTime>(ordinals.WawiBearbeitetAm.Value);
            if (ordinals.LieferantenName.HasValue)
                poco.LieferantenName = reader.CheckForDBNull<String>(ordinals.LieferantenName.Value);
            if (ordinals.IDF.HasValue)
                poco.IDF = reader.CheckForDBNull<String>(ordinals.IDF.Value);
            if (ordinals.GHKennung.HasValue)
                poco.GHKennung = reader.CheckForDBNull<String>(ordinals.GHKennung.Value);
            if (ordinals.RekoLieferant_Id.HasValue && null != poco.RekoLieferant)
            {
                // Read as object so that DBNull can be told apart from a value before casting. The
                // unboxing cast requires the column to be a 32-bit integer.
                var aFKeyValue = reader.GetValue(ordinals.RekoLieferant_Id.Value);
                if (aFKeyValue != null && aFKeyValue != DBNull.Value)
                {
                    poco.RekoLieferant.Id = (Int32)aFKeyValue;
                }
                else
                {
                    // A NULL foreign key yields no relation object at all, rather than a
                    // placeholder with a default Id.
                    poco.RekoLieferant = null;
                }
            }

            if (ordinals.Menge.HasValue)
                poco.Menge = reader.GetFieldValue<Decimal>(ordinals.Menge.Value);
            if (ordinals.PZN.HasValue)
                poco.PZN = reader.GetFieldValue<Int32>(ordinals.PZN.Value);
            if (ordinals.Bezeichnung.HasValue)
                poco.Bezeichnung = reader.CheckForDBNull<String>(ordinals.Bezeichnung.Value);
            return poco;
        }

        #endregion ITDbReaderDAO Methods

        #region IWriteDAO Methods (8)

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory returned no identity!!!.</exception>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!.</exception>
        public void Insert(RetourePoco poco)
        {
            // OUTPUT INSERTED.[Id] returns the identity generated for the new row as a one-row
            // result set, which is why the statement is executed as a reader. The order of the Add
            // calls below must match the column list, because OLE DB binds by position.
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Insert into [Retoure]([Vorgangsnummer], [ExterneNummer]" + 
                    ", [Positionsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung]" + 
                    ", [RekoLieferant_Id], [Menge], [PZN], [Bezeichnung]) " + 
                    "OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Null strings must be sent as DBNull.Value, because a parameter whose Value is
                // null is not sent as SQL NULL.
                cmdObj.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                cmdObj.Parameters.Add("[ExterneNummer]", OleDbType.VarWChar, 60).Value = (object)poco.ExterneNummer ?? DBNull.Value;
                cmdObj.Parameters.Add("[Positionsnummer]", OleDbType.Integer).Value = poco.Positionsnummer;
                cmdObj.Parameters.Add("[DatumErstellt]", OleDbType.Date).Value = poco.DatumErstellt;
                cmdObj.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date).Value = poco.WawiBearbeitetAm;
                cmdObj.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = (object)poco.LieferantenName ?? DBNull.Value;
                cmdObj.Parameters.Add("[IDF]", OleDbType.VarWChar, 10).Value = (object)poco.IDF ?? DBNull.Value;
                cmdObj.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7).Value = (object)poco.GHKennung ?? DBNull.Value;
                // A missing relation is stored as NULL in RekoLieferant_Id.
                cmdObj.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = 
                      (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                // Precision 15 and scale 2 define the decimal sent. For example, 12.5 is passed as
                // 12.50, and values with more than two decimals are fitted to two places by the
                // provider.
                cmdObj.Parameters.Add(
                    new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Value = poco.Menge, Precision =15, Scale =2});
                cmdObj.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmdObj.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmdObj.CommandType = CommandType.Text;
                // Preparing requires every parameter to have a type, and variable-length ones a
                // size, which is why the sizes are given explicitly.
                cmdObj.Prepare();
            
                using (var reader = cmdObj.ExecuteReader())
                {
                    // The OUTPUT clause produces exactly one row per inserted record. Column 0
                    // holds the new Id, which is written back to the POCO.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory returned no identity!!!.</exception>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!.</exception>
        public int Insert(IEnumerable<RetourePoco> pocos)
        {
            // Counts the inserted records. An exception part-way through leaves the earlier rows
            // inserted unless a surrounding transaction rolls them back.
            var result = 0;
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Insert into [Retoure]([Vorgangsnummer], [ExterneNummer]" + 
                    ", [Positionsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung]" + 
                    ", [RekoLieferant_Id], [Menge], [PZN], [Bezeichnung]) " + 
                    "OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once, in placeholder order, and the prepared command is
                // reused for every record. Only the values change per iteration.
                cmdObj.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60);
                cmdObj.Parameters.Add("[ExterneNummer]", OleDbType.VarWChar, 60);
                cmdObj.Parameters.Add("[Positionsnummer]", OleDbType.Integer);
                cmdObj.Parameters.Add("[DatumErstellt]", OleDbType.Date);
                cmdObj.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date);
                cmdObj.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255);
                cmdObj.Parameters.Add("[IDF]", OleDbType.VarWChar, 10);
                cmdObj.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7);
                cmdObj.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmdObj.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Precision =15, Scale =2});
                cmdObj.Parameters.Add("[PZN]", OleDbType.Integer);
                cmdObj.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                foreach (var poco in pocos)
                {
                    cmdObj.Parameters["[Vorgangsnummer]"].Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                    cmdObj.Parameters["[ExterneNummer]"].Value = (object)poco.ExterneNummer ?? DBNull.Value;
                    cmdObj.Parameters["[Positionsnummer]"].Value = poco.Positionsnummer;
                    cmdObj.Parameters["[DatumErstellt]"].Value = poco.DatumErstellt;
                    cmdObj.Parameters["[WawiBearbeitetAm]"].Value = poco.WawiBearbeitetAm;
                    cmdObj.Parameters["[LieferantenName]"].Value = (object)poco.LieferantenName ?? DBNull.Value;
                    cmdObj.Parameters["[IDF]"].Value = (object)poco.IDF ?? DBNull.Value;
                    cmdObj.Parameters["[GHKennung]"].Value = (object)poco.GHKennung ?? DBNull.Value;
                    cmdObj.Parameters["[RekoLieferant_Id]"].Value = 
                        (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                    cmdObj.Parameters["[Menge]"].Value = poco.Menge;
                    cmdObj.Parameters["[PZN]"].Value = poco.PZN;
                    cmdObj.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    // Each execution returns the Id of its own row, so every POCO receives its
                    // generated Id in input order.
                    using (var reader = cmdObj.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }
                    result++;
                }
            }
            return result;
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public bool Update(RetourePoco poco)
        {
            // [Id] is the last placeholder, so it must also be the last parameter added.
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Update [Retoure] Set [Vorgangsnummer]=?, [ExterneNummer]=?, [Positionsnummer]=?" + 
                    ", [DatumErstellt]=?, [WawiBearbeitetAm]=?, [LieferantenName]=?, [IDF]=?, [GHKennung]=?, [RekoLieferant_Id]=?" + 
                    ", [Menge]=?, [PZN]=?, [Bezeichnung]=?\r\n  Where [Id]=?"))
            {
                cmdObj.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                cmdObj.Parameters.Add("[ExterneNummer]", OleDbType.VarWChar, 60).Value = (object)poco.ExterneNummer ?? DBNull.Value;
                cmdObj.Parameters.Add("[Positionsnummer]", OleDbType.Integer).Value = poco.Positionsnummer;
                cmdObj.Parameters.Add("[DatumErstellt]", OleDbType.Date).Value = poco.DatumErstellt;
                cmdObj.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date).Value = poco.WawiBearbeitetAm;
                cmdObj.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255).Value = (object)poco.LieferantenName ?? DBNull.Value;
                cmdObj.Parameters.Add("[IDF]", OleDbType.VarWChar, 10).Value = (object)poco.IDF ?? DBNull.Value;
                cmdObj.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7).Value = (object)poco.GHKennung ?? DBNull.Value;
                cmdObj.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = 
                    (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                cmdObj.Parameters.Add(
                    new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Value = poco.Menge, Precision =15, Scale =2});
                cmdObj.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmdObj.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                // Added after all Set values to match the position of the Where placeholder.
                cmdObj.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                // False when no row has this Id, since then zero rows are affected.
                return cmdObj.ExecuteNonQuery() > 0;
            }
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public int Update(IEnumerable<RetourePoco> pocos)
        {
            // Counts the records whose Id matched a row. Unknown Ids add nothing and raise no
            // error.
            int result = 0;
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Update [Retoure] Set [Vorgangsnummer]=?, [ExterneNummer]=?, [Positionsnummer]=?" + 
                    ", [DatumErstellt]=?, [WawiBearbeitetAm]=?, [LieferantenName]=?, [IDF]=?, [GHKennung]=?, [RekoLieferant_Id]=?" + 
                    ", [Menge]=?, [PZN]=?, [Bezeichnung]=?\r\n  Where [Id]=?"))
            {
                // Declared once, in the same order as the placeholders, with [Id] last for the
                // Where clause. The prepared command is then reused for every record.
                cmdObj.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60);
                cmdObj.Parameters.Add("[ExterneNummer]", OleDbType.VarWChar, 60);
                cmdObj.Parameters.Add("[Positionsnummer]", OleDbType.Integer);
                cmdObj.Parameters.Add("[DatumErstellt]", OleDbType.Date);
                cmdObj.Parameters.Add("[WawiBearbeitetAm]", OleDbType.Date);
                cmdObj.Parameters.Add("[LieferantenName]", OleDbType.VarWChar, 255);
                cmdObj.Parameters.Add("[IDF]", OleDbType.VarWChar, 10);
                cmdObj.Parameters.Add("[GHKennung]", OleDbType.VarWChar, 7);
                cmdObj.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
                cmdObj.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Precision =15, Scale =2});
                cmdObj.Parameters.Add("[PZN]", OleDbType.Integer);
                cmdObj.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmdObj.Parameters.Add("[Id]", OleDbType.Integer);
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                foreach (var poco in pocos)
                {
                    cmdObj.Parameters["[Vorgangsnummer]"].Value = (object)poco.Vorgangsnummer ?? DBNull.Value;
                    cmdObj.Parameters["[ExterneNummer]"].Value = (object)poco.ExterneNummer ?? DBNull.Value;
                    cmdObj.Parameters["[Positionsnummer]"].Value = poco.Positionsnummer;
                    cmdObj.Parameters["[DatumErstellt]"].Value = poco.DatumErstellt;
                    cmdObj.Parameters["[WawiBearbeitetAm]"].Value = poco.WawiBearbeitetAm;
                    cmdObj.Parameters["[LieferantenName]"].Value = (object)poco.LieferantenName ?? DBNull.Value;
                    cmdObj.Parameters["[IDF]"].Value = (object)poco.IDF ?? DBNull.Value;
                    cmdObj.Parameters["[GHKennung]"].Value = (object)poco.GHKennung ?? DBNull.Value;
                    cmdObj.Parameters["[RekoLieferant_Id]"].Value = 
                        (object)poco.RekoLieferant?.Id ?? DBNull.Value;
                    cmdObj.Parameters["[Menge]"].Value = poco.Menge;
                    cmdObj.Parameters["[PZN]"].Value = poco.PZN;
                    cmdObj.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmdObj.Parameters["[Id]"].Value = poco.Id;
                    // Each matching Id counts as one, even if the statement affected more rows.
                    result += cmdObj.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }
            return result;
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public void Delete(RetourePoco poco)
        {
            // Deleting an Id that does not exist is not an error. The affected-row count is
            // discarded.
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Delete From [Retoure]\r\n  Where [Id]=?"))
            {
                cmdObj.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                cmdObj.ExecuteNonQuery();
            }
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public int Delete(IEnumerable<RetourePoco> pocos)
        {
            // Counts only the Ids that actually removed a row.
            int result = 0;
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Delete From [Retoure]\r\n  Where [Id]=?"))
            {
                cmdObj.Parameters.Add("[Id]", OleDbType.Integer);
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                foreach (var poco in pocos)
                {
                    cmdObj.Parameters["[Id]"].Value = poco.Id;
                    result += cmdObj.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }
            return result;
        }

        ///<inheritdoc />
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public void DeleteAll()
        {
            // Removes every row of the table without a Where clause.
            using (var cmdObj = _cmdFactory.CreateOleDbCommand("Delete From [Retoure]"))
            {
                cmdObj.CommandType = CommandType.Text;
                cmdObj.Prepare();
            
                cmdObj.ExecuteNonQuery();
            }
        }

        ///<summary>Performs additional post-processing on all items that were read 
        /// by a ReadAllFromCmd()-Call.</summary>
        ///<remarks>The method tries to get all relations in a single query by
        /// using joins. This method ensures that all relations are 
        /// instantiated correctly. </remarks>
        ///<param name="result">The list of all read POCO items.</param>
        ///<param name="includeRelations">Defines if relations should be populated.</param>
        ///<returns>An enumeration of all results. Must not be null.</returns>
        private List<RetourePoco> ReadAllFromCmdPostProcessRelations(List<RetourePoco> result, bool includeRelations)
        {
            // With no relation columns there is nothing to post-process, so the list is returned
            // as read.
            return result;
        }
        #endregion IWriteDAO Methods

        #region Non-Interface Methods (2)

        
        ///<summary>Retrieves a specific database record from the Retoure
        /// table, using a particular Vorgangsnummer and a particular
        /// Positionsnummer. </summary>
        ///<param name="vorgangsnummer">Specifies the key to search for.</param>
        ///<param name="positionsnummer">Specifies the key to search for.</param>
        ///<returns>A single record matching the Vorgangsnummer and Positionsnummer or null if 
        ///no matching record could be found.</returns>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public RetourePoco FindOneByVorgangsnummerAndPositionsnummer(string vorgangsnummer, int positionsnummer)
        {
            using (var cmdObj = _cmdFactory.CreateOleDbCommand($"Select " +
                $"[Id], [Vorgangsnummer], [ExterneNummer], [Positionsnummer], [DatumErstellt], [WawiBearbeitetAm], [LieferantenName], [IDF], [GHKennung], [RekoLieferant_Id], [Menge], [PZN], [Bezeichnung] From [Retoure]" + 
                $"\r\nWhere [Vorgangsnummer] {(vorgangsnummer == null ? " is NULL" : " = ? ") }" +
                $"\r\n  AND [Positionsnummer] = ?"))
            {
                // OLE DB binds "?" placeholders by position, not by name. This Add must come
                // before the Positionsnummer parameter, and it must be skipped when the
                // placeholder was not emitted.
                if (null != vorgangsnummer)
                    cmdObj.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = vorgangsnummer;
                cmdObj.Parameters.Add("[Positionsnummer]", OleDbType.Integer).Value = positionsnummer;
                // The column list above is written out in the same order as
                // _defaultSelectColumnsOrdinals, so the ordinals 0 to 12 line up with it.
                // FirstOrDefault returns null when nothing matches and the first row when several
                // do.
                return this.ReadAllFromCmd(cmdObj, true, _defaultSelectColumnsOrdinals).FirstOrDefault();
            }
        }
        
        
        ///<summary>Retrieves a specific database field from the Retoure
        /// table, using a specific query. </summary>
        ///<returns>The specific database field or null if no
        ///matching result could be found.</returns>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public DateTime? FindNewestWawiBearbeitetAm()
        {
            // MAX ignores NULLs and yields NULL for an empty table.
            const string sql = "Select max(WawiBearbeitetAm) From [Retoure]";
            using (var cmdObj = _cmdFactory.CreateOleDbCommand(sql))
            {
                // The "as" cast turns DBNull, and anything that is not a DateTime, into null. The
                // method therefore returns null when there are no rows.
                return cmdObj.ExecuteScalar() as DateTime?;
            }
        }

        ///<summary>for internal use only</summary>
        ///<param name="newRetoure">Specifies the Retour to insert.</param>
        ///<exception cref="InvalidOperationException">OleDbCommandFactory did not return an OleDbCommand ?!?!</exception>
        public void InsertWithUniquePosNr(RetourePoco newRetoure)
        {
            // Saved so the caller's value can be put back if anything below fails.
            var newPosNo = newRetoure.Positionsnummer;
            try
            {
                // Repeatable Read holds shared locks on the rows read by the MAX query until the
                // transaction ends, so those rows cannot change between reading the highest
                // position and inserting the new one. Only _txManager is used here, and the
                // constructor accepts it without a null check, so this method requires a non-null
                // transaction manager.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                // The command is created after BeginTransaction so that, if the factory enlists
                // commands in the current local transaction, the MAX read and the following insert
                // share that transaction.
                // UPDLOCK and HOLDLOCK lock the key range of this Vorgangsnummer until the
                // transaction ends, so a concurrent caller waits instead of reading the same maximum.
                using (var cmd = this._cmdFactory.CreateOleDbCommand($"Select Max(Positionsnummer) From [Retoure] WITH (UPDLOCK, HOLDLOCK)" +
                                                                     $"\r\nWhere [Vorgangsnummer] {(newRetoure.Vorgangsnummer == null ? "is NULL" : "= ?")}"))
                {
                    // OLE DB parameters are positional. The parameter count must match the number
                    // of "?" placeholders, which is why the parameter is added only when the
                    // placeholder was emitted.
                    if (null != newRetoure.Vorgangsnummer)
                        cmd.Parameters.Add("[Vorgangsnummer]", OleDbType.VarWChar, 60).Value = newRetoure.Vorgangsnummer;
                    object result = null;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The aggregate yields exactly one row. The loop simply keeps the last
                        // value read and leaves result null if no row arrives.
                        while (reader.Read())
                        {
                            result = reader.GetValue(0);
                        }
                    }
                    // MAX over no matching rows still returns one row holding DBNull, so the first
                    // position of a Vorgangsnummer becomes 1. Otherwise the number is the highest
                    // stored value plus one: with positions 1, 2 and 4 present, the new position
                    // is 5. A non-integer value would also fall back to 0 and give 1.
                    newRetoure.Positionsnummer = (result == System.DBNull.Value ? 0 : result as int? ?? 0) + 1;
                }
                // The insert runs before the commit, so a failed insert rolls back together with
                // the position lookup.
                this.Insert(newRetoure);
                this._txManager.CommitTransaction();
            }
            catch
            {
                // Any exception from the lookup, the insert or the commit ends up here. The
                // transaction is rolled back and the exception is rethrown unchanged.
                _txManager.RollbackTransaction();
                // Restores the caller's original Positionsnummer, so a failed call leaves the
                // object as it was passed in, apart from any Id that Insert may already have set.
                newRetoure.Positionsnummer = newPosNo;
                throw;
            }
        }

        #endregion

        ///<summary>Provides access to the known constant ordinals of all columns in the default select statement 
        /// and provides access to row-independent metadata values that describe the columns in a particular table.</summary>
        [DebuggerNonUserCode, DebuggerStepThrough]
        public struct ColumnOrdinals
        {
            #region Properties (5)

            ///<summary>The ordinal of the Id column.</summary>
            public int? Id;
            
            ///<summary>Gets the highest constant ordinal of all columns.</summary>
            ///<value>The highest ordinal of all columns which may be null.</value>
            public int MaxOrdinal { get {
                // Unset ordinals are ignored by Max. With the default ordinals 0 to 12 the result
                // is 12, and if every ordinal is null the result is -1.
                return Enumerable.Max(new [] {Id, Vorgangsnummer, ExterneNummer, Positionsnummer, DatumErstellt, WawiBearbeitetAm, LieferantenName, IDF, GHKennung, RekoLieferant_Id, Menge, PZN, Bezeichnung}) ?? -1;
            } } 
            ///<summary>Gets the lowest constant ordinal of all columns.</summary>
            ///<value>The lowest ordinal of all columns which may be null.</value>
            public int MinOrdinal { get {
                // With the default ordinals the result is 0. If every ordinal is null the result
                // is -1.
                return Enumerable.Min(new [] {Id, Vorgangsnummer, ExterneNummer, Positionsnummer, DatumErstellt, WawiBearbeitetAm, LieferantenName, IDF, GHKennung, RekoLieferant_Id, Menge, PZN, Bezeichnung}) ?? -1;
            } } 

            /// <summary>The ordinal of the Vorgangsnummer column.</summary>
            public int? Vorgangsnummer;

            /// <summary>The ordinal of the ExterneNummer column.</summary>
            public int? ExterneNummer;

            /// <summary>The ordinal of the Positionsnummer column.</summary>
            public int? Positionsnummer;

            /// <summary>The ordinal of the DatumErstellt column.</summary>
            public int? DatumErstellt;

            /// <summary>The ordinal of the WawiBearbeitetAm column.</summary>
            public int? WawiBearbeitetAm;

            /// <summary>The ordinal of the LieferantenName column.</summary>
            public int? LieferantenName;

            /// <summary>The ordinal of the IDF column.</summary>
            public int? IDF;

            /// <summary>The ordinal of the GHKennung column.</summary>
            public int? GHKennung;

            /// <summary>The ordinal of the RekoLieferant_Id column.</summary>
            public int? RekoLieferant_Id;

            /// <summary>The ordinal of the Menge column.</summary>
            public int? Menge;

            /// <summary>The ordinal of the PZN column.</summary>
            public int? PZN;

            /// <summary>The ordinal of the Bezeichnung column.</summary>
            public int? Bezeichnung;

            #endregion Properties
        }
    }
}
