/*
 * Maps rows of the [RechnungMatch] table to RechnungMatchPoco objects and back, using OleDb
 * commands from the injected factory with positional "?" parameters. Reads put together a SELECT
 * from the base class's SelectColumns and SelectTables and run it through ReadAllFromCmd, which
 * turns each row into a poco by fixed column ordinals. The five foreign-key columns become
 * key-only stub pocos that carry just an Id, or null when the column holds DBNull. Writes send
 * those stub Ids back, or DBNull for a missing stub. The multi-item writes prepare one command and
 * only rebind parameter values for each item; joined reading is switched off here because
 * GetJoinedOrdinals returns null.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;

using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    ///     Database table access for [RechnungMatch]
    /// </summary>
    public sealed class RechnungMatchDao : DaoBaseRange<RechnungMatchPoco, RechnungMatchDao.ColumnOrdinals>, IRechnungMatchDao
    {
        #region CTors + Fields
        /// <summary>
        /// Bracketed table name used by the Table property. The write methods below repeat
        /// [RechnungMatch] literally in their SQL, so a rename has to touch both places.
        /// </summary>
        private const string _table = "[RechnungMatch]";
        public override string Table => _table;
        /// <summary>
        /// Alias for the table in joined selects, set to "a" in the constructor.
        /// </summary>
        private readonly string _tableQualifier;
        public override string TableQualifier => _tableQualifier;
        /// <summary>
        /// Becomes "[RechnungMatch] a" in the constructor, i.e. the table followed by its alias.
        /// </summary>
        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables => _joinedSelectTables;
        /// <summary>
        /// The order of this list must match _defaultSelectColumnsOrdinals: [Id] is column 0 and
        /// [Wert] is column 6. Reordering one without the other makes ReaderToPoco read the wrong
        /// fields.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [Rechnung_Id], [RechnungPositionTl_Id], [Tageslieferschein_Id], [RechnungPositionGu_Id], [Gutschrift_Id], [Wert]";
        public override string DefaultSelectColumns => _defaultSelectColumns;
        /// <summary>
        /// Derived by putting the alias in front of every opening bracket, giving "a.[Id],
        /// a.[Rechnung_Id], ..., a.[Wert]".
        /// </summary>
        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;
        /// <summary>
        /// Not assigned in the constructor, so it keeps the int default of 0, and
        /// DefaultJoinedSelectMaxOrdinal reports that value.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Chunk size DoFindByKey uses when it walks the keys. Each key is still queried on its
        /// own.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Source of every command this class runs. The constructor rejects null for it.
        /// </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        #endregion CTors + Fields

        #region Param-Helpers
        /// <summary>
        /// Each helper adds a typed parameter whose name defaults to the bracketed column name.
        /// OleDb binds text-command parameters by position and not by name, so the order of Add
        /// calls must follow the order of the "?" placeholders.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        internal static OleDbParameter AddRechnung_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Rechnung_Id]", OleDbType.Integer);
        internal static OleDbParameter AddRechnungPositionTl_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[RechnungPositionTl_Id]", OleDbType.Integer);
        internal static OleDbParameter AddTageslieferschein_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Tageslieferschein_Id]", OleDbType.Integer);
        internal static OleDbParameter AddRechnungPositionGu_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[RechnungPositionGu_Id]", OleDbType.Integer);
        internal static OleDbParameter AddGutschrift_Id(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(paramName ?? "[Gutschrift_Id]", OleDbType.Integer);
        /// <summary>
        /// Declares precision 15 and scale 2, which allows at most 13 digits before the decimal
        /// point and 2 after it. The same settings are repeated inline in Insert and Update.
        /// </summary>
        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null) => dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        #endregion Param-Helpers

        public override RechnungMatchDao.ColumnOrdinals DefaultSelectOrdinals => this._defaultSelectColumnsOrdinals;
        /// <summary>
        /// For the default ordinals this is 6, the position of [Wert].
        /// </summary>
        public override int DefaultSelectMaxOrdinal => this._defaultSelectColumnsOrdinals.MaxOrdinal;
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Set to null in the constructor and get-only. ReadAllFromCmd invokes it only when joined
        /// ordinals exist, which GetJoinedOrdinals never produces here.
        /// </summary>
        public Action<OleDbDataReader, RechnungMatchPoco, IntPtr> JoinedSelectReading { get; }
        /// <summary>
        /// Positions of each column in _defaultSelectColumns. A null field in a ColumnOrdinals
        /// value means that column was not selected, and ReaderToPoco then leaves the matching
        /// property untouched.
        /// </summary>
        protected readonly RechnungMatchDao.ColumnOrdinals _defaultSelectColumnsOrdinals = new RechnungMatchDao.ColumnOrdinals
        {
            Id = 0,
            Rechnung_Id = 1,
            RechnungPositionTl_Id = 2,
            Tageslieferschein_Id = 3,
            RechnungPositionGu_Id = 4,
            Gutschrift_Id = 5,
            Wert = 6
        };

        /// <summary>
        /// The order of assignments matters here: _tableQualifier has to be set before the next two
        /// lines read TableQualifier, or the alias would be null in the joined table and column
        /// text.
        /// </summary>
        public RechnungMatchDao(IOleDbCommandFactorySingleDS oleDbCmdFactory) 
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _tableQualifier = "a";
            _joinedSelectTables = $"{this.Table} {this.TableQualifier}";
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", this.TableQualifier+".[");
            JoinedSelectReading = null;
        }
        #region Read methdos
        #region Manual Joins

        /// <summary>
        /// Returns no joined ordinals, so the joined-reading branch in ReadAllFromCmd never runs.
        /// maxOrdinal passes on the highest selected column position, which ReadAllFromCmd hands to
        /// readCustomColumns (6 for the default ordinals).
        /// </summary>
        private IntPtr? GetJoinedOrdinals(
            bool includeRelations,
            RechnungMatchDao.ColumnOrdinals ordinals,
            out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }
        #endregion Manual Joins
        protected override ICollection<RechnungMatchPoco> DoReadAll(bool includeRelations)
        {
           
            // The column and table text come from the base class's SelectColumns and SelectTables,
            // chosen by includeRelations. The statement has no WHERE clause, so every row of the
            // table is read.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)))
            {
                return this.ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <summary>
        /// Only poco.Id is used from the argument, so a null poco throws a NullReferenceException
        /// before any query runs. The WHERE clause uses the alias, so it expects the selected table
        /// text to declare that alias.
        /// </summary>
        public override RechnungMatchPoco FindOneByKey(RechnungMatchPoco poco, bool includeRelations=true)
        {
            var pocoId = poco.Id;
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = pocoId;
                
                // SingleOrDefault returns null when no row has this Id, and it throws if more than
                // one row comes back.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Produces one entry per key, in key order. A key with no matching row adds a null entry
        /// rather than being skipped, so callers must allow for nulls in the result.
        /// </summary>
        protected override ICollection<RechnungMatchPoco> DoFindByKey(IEnumerable<RechnungMatchPoco> primaryKeys, bool includeRelations)
        {
            var batched = new List<RechnungMatchPoco>();
            // The inner loop runs a separate FindOneByKey query for each key in a batch, so the
            // batch size does not reduce the number of queries.
            foreach (var keyBatch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in keyBatch)
                {
                    batched.Add(this.FindOneByKey(key, includeRelations));
                }
            }
            return batched;
        }


        
        // NonPK FKeys
        public ICollection<RechnungMatchPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            // A throwaway poco wraps foreignKey only so the parameter line can read its Id. A null
            // foreignKey binds DBNull.Value, and under standard SQL null handling "= NULL" is
            // never true, so expect no rows in that case.
            var searchFKeyPoco = new RechnungMatchPoco { Rechnung = foreignKey };
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[Rechnung_Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)(searchFKeyPoco.Rechnung?.Id) ?? DBNull.Value;
                
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// Takes a TageslieferscheinPoco, the same type as FindByFKeyTageslieferschein, but filters
        /// on [RechnungPositionTl_Id] instead of [Tageslieferschein_Id].
        /// </summary>
        public ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionTl(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var searchFKeyPoco = new RechnungMatchPoco { RechnungPositionTl = foreignKey };
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[RechnungPositionTl_Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[RechnungPositionTl_Id]", OleDbType.Integer).Value = (object)(searchFKeyPoco.RechnungPositionTl?.Id) ?? DBNull.Value;
                
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// Filters on [Tageslieferschein_Id]. Null handling is the same as in FindByFKeyRechnung.
        /// </summary>
        public ICollection<RechnungMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            var searchFKeyPoco = new RechnungMatchPoco { Tageslieferschein = foreignKey };
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[Tageslieferschein_Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)(searchFKeyPoco.Tageslieferschein?.Id) ?? DBNull.Value;
                
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// Takes a GutschriftPoco, the same type as FindByFKeyGutschrift, but filters on the
        /// [RechnungPositionGu_Id] column.
        /// </summary>
        public ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionGu(GutschriftPoco foreignKey, bool includeRelations)
        {
            var searchFKeyPoco = new RechnungMatchPoco { RechnungPositionGu = foreignKey };
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[RechnungPositionGu_Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[RechnungPositionGu_Id]", OleDbType.Integer).Value = (object)(searchFKeyPoco.RechnungPositionGu?.Id) ?? DBNull.Value;
                
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }
        /// <summary>
        /// Filters on [Gutschrift_Id]. A null foreignKey binds DBNull and, like the other
        /// foreign-key lookups, returns whatever ReadAllFromCmd collects.
        /// </summary>
        public ICollection<RechnungMatchPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            var searchFKeyPoco = new RechnungMatchPoco { Gutschrift = foreignKey };
            // Command
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select "+SelectColumns(includeRelations)+" From "+SelectTables(includeRelations)+"\r\n"+$" Where {TableQualifier}.[Gutschrift_Id]=?"))
            {
                // Dao Params
                var p0 = cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)(searchFKeyPoco.Gutschrift?.Id) ?? DBNull.Value;
                
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        
        /// <summary>
        /// Runs the command once and reads the rows one at a time. Each row becomes a poco through
        /// the base class's ReaderToPoco overload. Optional joined reading and the caller's
        /// readCustomColumns callback then fill extra data into that same poco before it is added
        /// to the list.
        /// </summary>
        protected override List<RechnungMatchPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, RechnungMatchDao.ColumnOrdinals ordinals, Action<OleDbDataReader, RechnungMatchPoco, int> readCustomColumns = null)
        {
            
            var result = new List<RechnungMatchPoco>();
            using (var reader = cmd.ExecuteReader())
            {
                // Worked out once per reader, not once per row. customColumnOrdinals receives
                // ordinals.MaxOrdinal.
                var joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out var customColumnOrdinals);
                while (reader.Read())
                {
                    // A null result from the base conversion drops that row: it is neither
                    // enriched nor added to the result.
                    var pocoOrNull = base.ReaderToPoco(reader, includeRelations, ordinals);
                    
                    if (pocoOrNull != null)
                    {
                        // Both conditions are needed. Here joinedOrdinals is always null, so
                        // JoinedSelectReading, which is also null, is never called.
                        if (includeRelations && joinedOrdinals != null)
                        {
                            this.JoinedSelectReading(reader, pocoOrNull, joinedOrdinals.Value);
                        }
                        if (readCustomColumns != null)
                        {
                            // The callback gets the highest table-column ordinal, e.g. 6 with the
                            // default ordinals, so it knows where the table's own columns end.
                            readCustomColumns(reader, pocoOrNull, customColumnOrdinals);
                        }
                        result.Add(pocoOrNull);
                    }
                }
            }
            // The post-processing step returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <summary>
        /// First creates a key-only stub for every foreign key, then fills in each stub's Id or
        /// replaces the stub with null when the column is DBNull. A stub whose ordinal is null
        /// stays with its default Id. Example with the default ordinals: the row (7, 12, NULL, 3,
        /// NULL, NULL, 19.90) gives Id 7, a Rechnung stub with Id 12, a Tageslieferschein stub with
        /// Id 3, null for the other three references, and Wert 19.90.
        /// </summary>
        protected override RechnungMatchPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new RechnungMatchPoco();
            poco.Rechnung = new RechnungPoco { IsKeyOnly = true };
            poco.RechnungPositionTl = new TageslieferscheinPoco { IsKeyOnly = true };
            poco.Tageslieferschein = new TageslieferscheinPoco { IsKeyOnly = true };
            poco.RechnungPositionGu = new GutschriftPoco { IsKeyOnly = true };
            poco.Gutschrift = new GutschriftPoco { IsKeyOnly = true };
            
            // For non null columns (PKeys, timestamps, etc) we can simply use "GetFieldValue<>" without checking for DBNull
            if (ordinals.Id != null)
            {
                // Throws if the column holds DBNull or a value that is not an Int32.
                poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            }
            // poco.Rechnung is always non-null at this point because it was created above, so only
            // the ordinal decides whether the column is read.
            if (ordinals.Rechnung_Id != null && poco.Rechnung != null)
            {
                var dbValueRechnung_Id = reader.GetValue(ordinals.Rechnung_Id.Value);
                // Denormalization on columns that contain "default prototypes"
                if (dbValueRechnung_Id != null && dbValueRechnung_Id != DBNull.Value)
                {
                    // This is an unboxing cast, so it needs the provider to return a boxed Int32.
                    // A value of any other numeric type, such as Int64 or Int16, throws an
                    // InvalidCastException.
                    poco.Rechnung.Id = (Int32)dbValueRechnung_Id;
                }
                else
                {
                    poco.Rechnung = null;
                }
            }
            // Same pattern as Rechnung: a DBNull value removes the stub, and any other value sets
            // its Id.
            if (ordinals.RechnungPositionTl_Id != null && poco.RechnungPositionTl != null)
            {
                var dbValueRechnungPositionTl_Id = reader.GetValue(ordinals.RechnungPositionTl_Id.Value);
                // Denormalization on columns that contain "default prototypes"
                if (dbValueRechnungPositionTl_Id != null && dbValueRechnungPositionTl_Id != DBNull.Value)
                {
                    poco.RechnungPositionTl.Id = (Int32)dbValueRechnungPositionTl_Id;
                }
                else
                {
                    poco.RechnungPositionTl = null;
                }
            }
            // Same pattern for Tageslieferschein.
            if (ordinals.Tageslieferschein_Id != null && poco.Tageslieferschein != null)
            {
                var dbValueTageslieferschein_Id = reader.GetValue(ordinals.Tageslieferschein_Id.Value);
                // Denormalization on columns that contain "default prototypes"
                if (dbValueTageslieferschein_Id != null && dbValueTageslieferschein_Id != DBNull.Value)
                {
                    poco.Tageslieferschein.Id = (Int32)dbValueTageslieferschein_Id;
                }
                else
                {
                    poco.Tageslieferschein = null;
                }
            }
            // Same pattern for RechnungPositionGu.
            if (ordinals.RechnungPositionGu_Id != null && poco.RechnungPositionGu != null)
            {
                var dbValueRechnungPositionGu_Id = reader.GetValue(ordinals.RechnungPositionGu_Id.Value);
                // Denormalization on columns that contain "default prototypes"
                if (dbValueRechnungPositionGu_Id != null && dbValueRechnungPositionGu_Id != DBNull.Value)
                {
                    poco.RechnungPositionGu.Id = (Int32)dbValueRechnungPositionGu_Id;
                }
                else
                {
                    poco.RechnungPositionGu = null;
                }
            }
            // Same pattern for Gutschrift.
            if (ordinals.Gutschrift_Id != null && poco.Gutschrift != null)
            {
                var dbValueGutschrift_Id = reader.GetValue(ordinals.Gutschrift_Id.Value);
                // Denormalization on columns that contain "default prototypes"
                if (dbValueGutschrift_Id != null && dbValueGutschrift_Id != DBNull.Value)
                {
                    poco.Gutschrift.Id = (Int32)dbValueGutschrift_Id;
                }
                else
                {
                    poco.Gutschrift = null;
                }
            }
            if (ordinals.Wert != null)
            {
                // Unlike the foreign keys, this column is not checked for DBNull, so a NULL Wert
                // throws here.
                poco.Wert = reader.GetFieldValue<Decimal>(ordinals.Wert.Value);
            }
            return poco;
        }

        #endregion Read methods 

        #region Write methods

		/// <summary>
		/// OUTPUT INSERTED.[Id] makes SQL Server return the generated Id as a one-row result, which
		/// is why the command runs through ExecuteReader instead of ExecuteNonQuery. The parameters
		/// are added in the same order as the column list.
		/// </summary>
		public void Insert(RechnungMatchPoco poco)
		{
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RechnungMatch]([Rechnung_Id], [RechnungPositionTl_Id], [Tageslieferschein_Id], [RechnungPositionGu_Id], [Gutschrift_Id], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)"))
            {
            // Dao-Params
                    var p0 = cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)(poco.Rechnung?.Id) ?? DBNull.Value; 
            var p1 = cmd.Parameters.Add("[RechnungPositionTl_Id]", OleDbType.Integer).Value = (object)(poco.RechnungPositionTl?.Id) ?? DBNull.Value; 
            var p2 = cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)(poco.Tageslieferschein?.Id) ?? DBNull.Value; 
            var p3 = cmd.Parameters.Add("[RechnungPositionGu_Id]", OleDbType.Integer).Value = (object)(poco.RechnungPositionGu?.Id) ?? DBNull.Value; 
            var p4 = cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)(poco.Gutschrift?.Id) ?? DBNull.Value; 
            // Built with an explicit OleDbParameter so that precision 15 and scale 2 are set on
            // it.
            var p5 = cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = (byte)15, Scale = (byte)2 });
            
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
            // Prepare returning identity
            using (var reader = cmd.ExecuteReader())
            {
                // The return value of Read is not checked. GetInt32(0) reads the first column of
                // the OUTPUT row, i.e. the new Id, and writes it back into the caller's poco.
                reader.Read();
                poco.Id = reader.GetInt32(0);
            }
                
            }
		}

		/// <summary>
		/// Creates the parameters once without values and prepares the command once, then rebinds
		/// the values and executes for each poco. The count goes up by one for every poco inserted,
		/// so an empty sequence returns 0 without executing any insert.
		/// </summary>
		public int Insert(IEnumerable<RechnungMatchPoco> pocos)
		{
			var rowsAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RechnungMatch]([Rechnung_Id], [RechnungPositionTl_Id], [Tageslieferschein_Id], [RechnungPositionGu_Id], [Gutschrift_Id], [Wert]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)"))
            {
            // Dao-Params
            var p0 = cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p1 = cmd.Parameters.Add("[RechnungPositionTl_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p2 = cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p3 = cmd.Parameters.Add("[RechnungPositionGu_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p4 = cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p5 = cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
                  
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
                
                // Save each entity to the database by calling Execute.
                foreach (var poco in pocos)
                {
                    // A null stub becomes DBNull.Value. The (object) cast is needed so the
                    // null-coalescing operator can mix the boxed int? with DBNull.
                    p0.Value = (object)(poco.Rechnung?.Id) ?? DBNull.Value;
                    p1.Value = (object)(poco.RechnungPositionTl?.Id) ?? DBNull.Value;
                    p2.Value = (object)(poco.Tageslieferschein?.Id) ?? DBNull.Value;
                    p3.Value = (object)(poco.RechnungPositionGu?.Id) ?? DBNull.Value;
                    p4.Value = (object)(poco.Gutschrift?.Id) ?? DBNull.Value;
                    p5.Value = poco.Wert;
                
                    // Prepare returning identity
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                    // Each poco gets its own new Id, in the order of the input sequence.
                    poco.Id = reader.GetInt32(0);
                }
                  
                    // This counts executions, not the rows the database reports as affected.
                    rowsAffected += 1;
                }
            }
            
			return rowsAffected;
		}

		/// <summary>
		/// The Id parameter comes last because "Where [Id]=?" is the last placeholder in the SQL
		/// text. Returns false when no row has poco.Id, and every column apart from Id is
		/// overwritten.
		/// </summary>
		public bool Update(RechnungMatchPoco poco)
		{
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RechnungMatch] Set [Rechnung_Id]=?, [RechnungPositionTl_Id]=?, [Tageslieferschein_Id]=?, [RechnungPositionGu_Id]=?, [Gutschrift_Id]=?, [Wert]=?\r\n"+"  Where [Id]=?"))
            {
            // Dao-Params
            var p0 = cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer).Value = (object)(poco.Rechnung?.Id) ?? DBNull.Value; 
            var p1 = cmd.Parameters.Add("[RechnungPositionTl_Id]", OleDbType.Integer).Value = (object)(poco.RechnungPositionTl?.Id) ?? DBNull.Value; 
            var p2 = cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer).Value = (object)(poco.Tageslieferschein?.Id) ?? DBNull.Value; 
            var p3 = cmd.Parameters.Add("[RechnungPositionGu_Id]", OleDbType.Integer).Value = (object)(poco.RechnungPositionGu?.Id) ?? DBNull.Value; 
            var p4 = cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer).Value = (object)(poco.Gutschrift?.Id) ?? DBNull.Value; 
            var p5 = cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = (byte)15, Scale = (byte)2 });
            // The value is the poco's current Id, so it must already hold a database Id, such as
            // one set by Insert or ReaderToPoco.
            var p6 = cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
            
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
                  
                return cmd.ExecuteNonQuery() > 0;
            }
		}

		/// <summary>
		/// Adds one to the count for each poco whose Update touched at least one row. For example,
		/// three pocos of which one has an Id that is not in the table give 2.
		/// </summary>
		public int Update(IEnumerable<RechnungMatchPoco> pocos)
		{
			var rowsAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RechnungMatch] Set [Rechnung_Id]=?, [RechnungPositionTl_Id]=?, [Tageslieferschein_Id]=?, [RechnungPositionGu_Id]=?, [Gutschrift_Id]=?, [Wert]=?\r\n"+"  Where [Id]=?"))
            {
            // Dao-Params
            var p0 = cmd.Parameters.Add("[Rechnung_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p1 = cmd.Parameters.Add("[RechnungPositionTl_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p2 = cmd.Parameters.Add("[Tageslieferschein_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p3 = cmd.Parameters.Add("[RechnungPositionGu_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p4 = cmd.Parameters.Add("[Gutschrift_Id]", OleDbType.Integer); // Denormalization on columns that contain "default prototypes" 
            var p5 = cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Precision = (byte)15, Scale = (byte)2 });
            var p6 = cmd.Parameters.Add("[Id]", OleDbType.Integer);
                  
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
                
                // Save each entity to the database by calling Execute.
                foreach (var poco in pocos)
                {
                    p0.Value = (object)(poco.Rechnung?.Id) ?? DBNull.Value;
                    p1.Value = (object)(poco.RechnungPositionTl?.Id) ?? DBNull.Value;
                    p2.Value = (object)(poco.Tageslieferschein?.Id) ?? DBNull.Value;
                    p3.Value = (object)(poco.RechnungPositionGu?.Id) ?? DBNull.Value;
                    p4.Value = (object)(poco.Gutschrift?.Id) ?? DBNull.Value;
                    p5.Value = poco.Wert;
                    p6.Value = poco.Id;
                
                  
                    // Any positive row count counts as one, so the result never exceeds the number
                    // of pocos.
                    rowsAffected += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
                }
            }
            
			return rowsAffected;
						
		}

		/// <summary>
		/// The result of ExecuteNonQuery is ignored, so deleting an Id that does not exist finishes
		/// without any sign.
		/// </summary>
		public void Delete(RechnungMatchPoco poco)
		{
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RechnungMatch]\r\n  Where [Id]=?"))
            {
            // Dao-Params
            var p0 = cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
            
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
            
                cmd.ExecuteNonQuery();
            }
		}

		/// <summary>
		/// Returns how many pocos matched a row. Missing Ids add 0 to the count.
		/// </summary>
		public int Delete(IEnumerable<RechnungMatchPoco> pocos)
		{
			var rowsAffected = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RechnungMatch]\r\n  Where [Id]=?"))
            {
            // Dao-Params
            var p0 = cmd.Parameters.Add("[Id]", OleDbType.Integer);
            
            cmd.CommandType = CommandType.Text;
            cmd.Prepare();
                
                // Save each entity to the database by calling Execute.
                foreach (var poco in pocos)
                {
                    p0.Value = poco.Id;
                
                  
                    // As in the multi-item Update, a positive row count counts as one.
                    rowsAffected += cmd.ExecuteNonQuery() > 0 ? 1: 0;
                }
            }
            
			return rowsAffected;
		}

		/// <summary>
		/// Has no WHERE clause, so it removes every row of [RechnungMatch].
		/// </summary>
		public void DeleteAll()
		{
			using (Obleza.DB.IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Delete From [RechnungMatch]"))
			{
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}

		#endregion Write methods

		/// <summary>
		/// Returns the list unchanged. It is the last step of ReadAllFromCmd.
		/// </summary>
		private List<RechnungMatchPoco> ReadAllFromCmdPostProcessRelations(List<RechnungMatchPoco> result, bool includeRelations)
		{
		
			return result;
		}

        /// <summary>
        /// Holds a nullable column position for each table column. A null field means the column is
        /// not in the SELECT.
        /// </summary>
        public struct ColumnOrdinals
        {
            #region MyRegion
            public Int32? Id;
            public Int32? Rechnung_Id;
            public Int32? RechnungPositionTl_Id;
            public Int32? Tageslieferschein_Id;
            public Int32? RechnungPositionGu_Id;
            public Int32? Gutschrift_Id;
            public Int32? Wert;
            #endregion MyRegion 

            /// <summary>
            /// LINQ's Max over nullable ints skips nulls and returns null when all of them are
            /// null, which ?? turns into -1. For example, the defaults give 6, only Id=0 and Wert=3
            /// set gives 3, and all null gives -1.
            /// </summary>
            public int MaxOrdinal => new [] { Id, Rechnung_Id, RechnungPositionTl_Id, Tageslieferschein_Id, RechnungPositionGu_Id, Gutschrift_Id, Wert }.Max() ?? -1;
            /// <summary>
            /// Same rule with Min: the defaults give 0, and all null gives -1.
            /// </summary>
            public int MinOrdinal => new [] { Id, Rechnung_Id, RechnungPositionTl_Id, Tageslieferschein_Id, RechnungPositionGu_Id, Gutschrift_Id, Wert }.Min() ?? -1;
        }

    }
}
