/*
 * Maps rows of the [AktionenAuftrag] table to AktionenAuftragPoco objects and back over OLE DB,
 * writing out the SQL for each operation and binding values to positional ? markers. Every command
 * comes from the injected command factory. Reads go through ReadAllFromCmd, which runs
 * ReaderToPoco on each row, using a ColumnOrdinals map that says which result column holds which
 * field, and then passes the list to ReadAllFromCmdPostProcessRelations. The default column list
 * and the default ordinal map name the same nine columns in the same order and must change
 * together. The batch insert, update and delete methods prepare one command and reuse its
 * parameters for each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using System.Linq.Expressions;
using Obleza.DB.DAO;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Data access for AktionenAuftrag records: the reads are selected by primary key, by session
    /// foreign key or over the whole table, and writes go one poco at a time or as a sequence that
    /// reuses a single prepared command.
    /// </summary>
    public sealed class AktionenAuftragDao : DaoBaseRange<Poco.AktionenAuftragPoco, AktionenAuftragDao.ColumnOrdinals>, IAktionenAuftragDao
    {
        #region Constants

            private const string _table = "[AktionenAuftrag]";
            
            /// <summary>
            /// The position of each name here is its result ordinal: [Id] is 0 and [Ueberweiser] is
            /// 8, matching _defaultSelectColumnsOrdinals. Reordering, adding or removing a column
            /// here without changing that map makes ReaderToPoco read the wrong fields.
            /// </summary>
            private const string _defaultSelectColumns = "[Id], [ZuAktionenSession_Id], [BelegNummer], [BelegPositionNummer], [BelegDatum], [PZN], [Menge], [Wert], [Ueberweiser]";
        
            /// <summary>
            /// Alias for the table in joined selects, set to "a" in the constructor and used in the
            /// WHERE clauses of the find methods as a.[Id] or a.[ZuAktionenSession_Id].
            /// </summary>
            private readonly string _tableQualifier;
            /// <summary>
            /// Holds "[AktionenAuftrag] a", so the alias used in the qualified columns and WHERE
            /// clauses is declared in the FROM part.
            /// </summary>
            private readonly string _joinedSelectTables;
            /// <summary>
            /// The default column list with each name prefixed by the alias, e.g. "a.[Id],
            /// a.[ZuAktionenSession_Id], …". It is built by text replacement, which only works
            /// while every "[" in the default list opens a column name.
            /// </summary>
            private readonly string _joinedSelectColumns;
            private readonly int _defaultJoinedSelectMaxOrdinal;
            
            /// <summary>
            /// Number of keys that DoFindByKey takes from the input per batch; inside a batch each
            /// key is still looked up with its own query.
            /// </summary>
            private const int _findByKeyBatchSize = 500;
        
        #endregion
        
        #region Data

            /// <summary>
            /// Source of every OleDbCommand this class runs; the constructor rejects null, so each
            /// method can use it without a check.
            /// </summary>
            protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
            
            public override string Table => _table;
            public override string TableQualifier => _tableQualifier;
            
        #endregion
        
        #region Ctor

            public AktionenAuftragDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
            {
                // Fails at construction rather than at the first query when no factory is given.
                _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
                // Must be assigned before the next two lines, because the TableQualifier property
                // they call returns this field and would be null earlier.
                _tableQualifier = "a";
                
                _joinedSelectTables = $"{Table} {TableQualifier}";
                // Replacing "[" with "a.[" turns "[Id], [PZN]" into "a.[Id], a.[PZN]"; the ordinal
                // order stays the same as in the default list.
                _joinedSelectColumns = _defaultSelectColumns.Replace("[", $"{TableQualifier}.[");
                
                // With no reader callback set, ReadAllFromCmd never calls JoinedSelectReading;
                // GetJoinedOrdinals also returns null, so this path is not taken anyway.
                JoinedSelectReading = null;
            }
            
            /// <summary>
            /// Hook to provide different SELECT statements.
            /// </summary>
            public override string JoinedSelectTables => _joinedSelectTables;
            /// <summary>
            /// For derived DAOs, determine the number of relations
            /// </summary>
            /// <param name="includeRelations">
            /// Specifies whether <see cref="ReaderToPoco(System.Data.OleDb.OleDbDataReader,bool,int)"/> 
            /// method will populate the relations of the wanted poco
            /// </param>
            private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
            {
                // The out value is the highest ordinal in the given map, e.g. 8 for the default
                // map. ReadAllFromCmd passes it on to its readCustomColumns callback.
                maxOrdinal = ordinals.MaxOrdinal;
                               
                // A null result tells ReadAllFromCmd that there are no joined columns to read,
                // whatever includeRelations is.
                return null;
            }

            
            public override string DefaultSelectColumns => _defaultSelectColumns;
            public override string JoinedSelectColumns => _joinedSelectColumns;
        
        #endregion

        #region Column Helpers

            /// <summary>
            /// Parameter factories that use the same OLE DB types and sizes as the inline
            /// parameters of the commands below; the name defaults to the bracketed column name
            /// when paramName is null. A type change to a column needs to be made both here and in
            /// those commands.
            /// </summary>
            internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
            internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer); }
            /// <summary>
            /// VarWChar with size 100 declares the parameter as Unicode text of up to 100
            /// characters.
            /// </summary>
            internal static OleDbParameter AddBelegNummer(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[BelegNummer]", OleDbType.VarWChar, 100); }
            internal static OleDbParameter AddBelegPositionNummer(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[BelegPositionNummer]", OleDbType.VarWChar, 100); }
            /// <summary>
            /// DBDate declares a date value for the parameter.
            /// </summary>
            internal static OleDbParameter AddBelegDatum(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[BelegDatum]", OleDbType.DBDate); }
            internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer); }
            internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Menge]", OleDbType.Integer); }
            /// <summary>
            /// Precision 15 with scale 2 allows up to 13 digits before the decimal point and 2
            /// after it, e.g. 1234567890123.45.
            /// </summary>
            internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 }); }
            internal static OleDbParameter AddUeberweiser(OleDbParameterCollection dbParams, string paramName = null) { return dbParams.Add(paramName ?? "[Ueberweiser]", OleDbType.Boolean); }
        #endregion

        #region Column Struct

            /// <summary>
            /// Maps each poco field to the result column that holds it. A null entry means the
            /// column is not in the result, and ReaderToPoco then leaves that field at its default.
            /// </summary>
            public struct ColumnOrdinals
            {
                public int? Id;
                public int? ZuAktionenSession_Id;
                public int? BelegNummer;
                public int? BelegPositionNummer;
                public int? BelegDatum;
                public int? PZN;
                public int? Menge;
                public int? Wert;
                public int? Ueberweiser;
                public int MaxOrdinal
                {
                    get
                    {
                        // Max over int? skips nulls, so only the selected columns count. With the
                        // default map (0 to 8) the result is 8.
                        int? result = new int?[] {
                            this.Id,
                            this.ZuAktionenSession_Id,
                            this.BelegNummer,
                            this.BelegPositionNummer,
                            this.BelegDatum,
                            this.PZN,
                            this.Menge,
                            this.Wert,
                            this.Ueberweiser
                        }.Max();
                        // When every entry is null, Max yields null and the property reports -1
                        // instead.
                        return !result.HasValue ? -1 : result.GetValueOrDefault();
                    }
                }
                public int MinOrdinal
                {
                    get
                    {
                        int? result = new int?[] {
                            this.Id,
                            this.ZuAktionenSession_Id,
                            this.BelegNummer,
                            this.BelegPositionNummer,
                            this.BelegDatum,
                            this.PZN,
                            this.Menge,
                            this.Wert,
                            this.Ueberweiser
                        }.Min();
                        // Same rule as MaxOrdinal: nulls are ignored, the default map yields 0,
                        // and an all-null map yields -1.
                        return !result.HasValue ? -1 : result.GetValueOrDefault();
                    }
                }
            }

            /// <summary>
            /// Exposes the fixed 0 to 8 map that matches _defaultSelectColumns.
            /// </summary>
            public override ColumnOrdinals DefaultSelectOrdinals { get { return this._defaultSelectColumnsOrdinals; } }
            public override int DefaultSelectMaxOrdinal { get { return this._defaultSelectColumnsOrdinals.MaxOrdinal; } }


            public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }

            /// <summary>
            /// Read additional database columns. Creation of related poco objects
            /// </summary>
            public Action<OleDbDataReader, Poco.AktionenAuftragPoco, IntPtr> JoinedSelectReading { get; }
            /// <summary>
            /// Ordinals in the same order as _defaultSelectColumns: Id at 0 up to Ueberweiser at 8.
            /// Each index must equal the column's position in that string.
            /// </summary>
            protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals() { Id = 0, ZuAktionenSession_Id = 1, BelegNummer = 2, BelegPositionNummer = 3, BelegDatum = 4, PZN = 5, Menge = 6, Wert = 7, Ueberweiser = 8 };
        #endregion

        #region Find

            protected override ICollection<Poco.AktionenAuftragPoco> DoReadAll(bool includeRelations)
            {
                // Reads every row of the table with no WHERE clause; the column and table lists
                // depend on includeRelations through the inherited SelectColumns and SelectTables.
                using (var cmd = _cmdFactory.CreateOleDbCommand($"Select { SelectColumns(includeRelations)} From { SelectTables(includeRelations) }"))
                {
                    return ReadAllFromCmd(cmd, includeRelations);
                }
            }

            public override Poco.AktionenAuftragPoco FindOneByKey(Poco.AktionenAuftragPoco poco, bool includeRelations = true)
            {
                // The WHERE clause names the column through the alias, e.g. a.[Id]=?, so the table
                // list returned by SelectTables must declare that alias.
                using (var cmd = _cmdFactory.CreateOleDbCommand($"Select { SelectColumns(includeRelations)} From { SelectTables(includeRelations)}\r\n Where { TableQualifier}.[Id]=?"))
                {
                    // OLE DB binds ? markers by position, so the name given here is only a label;
                    // only poco.Id is read from the key poco.
                    cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                    // Returns null when no row has this Id. SingleOrDefault throws if more than
                    // one row comes back.
                    return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
                }
            }

            protected override ICollection<Poco.AktionenAuftragPoco> DoFindByKey(IEnumerable<Poco.AktionenAuftragPoco> primaryKeys, bool includeRelations)
            {
                List<Poco.AktionenAuftragPoco> result = new List<Poco.AktionenAuftragPoco>();
                // Splits the keys into groups of 500, e.g. 1200 keys give groups of 500, 500 and
                // 200, but each key in a group still runs its own FindOneByKey query.
                foreach (var primaryKeySubSet in primaryKeys.Batch(_findByKeyBatchSize))
                {
                    foreach (var primaryKey in primaryKeySubSet)
                    {
                        // A key with no matching row adds null, so the result has one entry per
                        // input key, in input order, and the caller has to expect null items.
                        result.Add(FindOneByKey(primaryKey, includeRelations));
                    }
                }
                return result;
            }

            public ICollection<Poco.AktionenAuftragPoco> FindByFKeyZuAktionenSession(Poco.AktionenSessionPoco foreignKey, bool includeRelations)
            {
                // Wraps the foreign key in a poco only so that the same null-conditional Id lookup
                // as in the write methods can be used.
                var keyPoco = new Poco.AktionenAuftragPoco() { ZuAktionenSession = foreignKey };
                
                using (var cmd = _cmdFactory.CreateOleDbCommand($"Select { SelectColumns(includeRelations)} From { SelectTables(includeRelations)}\r\n Where { TableQualifier}.[ZuAktionenSession_Id]=?"))
                {
                    // A null foreignKey binds DBNull instead of throwing.
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (keyPoco.ZuAktionenSession?.Id) ?? (object)DBNull.Value;
                    return ReadAllFromCmd(cmd, includeRelations);
                }
            }

            // Read many

            protected override List<Poco.AktionenAuftragPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, Poco.AktionenAuftragPoco, int> readCustomColumns = null)
            {
                // The result list starts empty, so a query with no rows returns an empty list, not
                // null.
                var result = new List<Poco.AktionenAuftragPoco>();
                using (var reader = cmd.ExecuteReader())
                {
                    // Asked once before the loop, since the joined ordinal and the custom start
                    // ordinal depend only on the map and not on each row.
                    var joinedOrdinal = GetJoinedOrdinals(includeRelations, ordinals, out int customOrdinal);
                    while (reader.Read())
                    {
                        var item = ReaderToPoco(reader, includeRelations, ordinals);
                        // Checks for null from ReaderToPoco; rows that give null are skipped.
                        if (item != null)
                        {
                            if (includeRelations && joinedOrdinal.HasValue)
                            {
                                JoinedSelectReading(reader, item, joinedOrdinal.Value);
                            }
                            // Gets the highest standard ordinal (8 for the default map) along with
                            // the reader and the new poco, so the caller can read extra columns of
                            // the same row.
                            readCustomColumns?.Invoke(reader, item, customOrdinal);
                            result.Add(item);
                        }
                    }
                }
                // Runs after the reader is disposed; the hook currently returns the list as it is.
                return ReadAllFromCmdPostProcessRelations(result, includeRelations);
            }
            // Read one

            protected override Poco.AktionenAuftragPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
            {
                Poco.AktionenAuftragPoco result = new Poco.AktionenAuftragPoco();
                
                // Every poco gets a key-only session placeholder first, which the foreign-key read
                // below fills or clears. If that column is not selected, the placeholder stays
                // with its default Id.
                result.ZuAktionenSession = new Poco.AktionenSessionPoco() { IsKeyOnly = true };
                
                if (ordinals.Id.HasValue)
                {
                    result.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
                }

                if (ordinals.ZuAktionenSession_Id.HasValue && result.ZuAktionenSession != null)
                {
                    // Read as an untyped object so that a database NULL can be detected before the
                    // cast to int.
                    var tempValue = reader.GetValue(ordinals.ZuAktionenSession_Id.Value);
                    if(tempValue != null && !tempValue.Equals(DBNull.Value))
                    {
                        result.ZuAktionenSession.Id = (int)tempValue;
                    }
                    else
                    {
                        // A NULL foreign key leaves the poco with no session at all, not with a
                        // placeholder.
                        result.ZuAktionenSession = null;
                    }
                }
                
                if (ordinals.BelegNummer.HasValue)
                {
                    // The text columns go through CheckForDBNull, unlike the int, decimal and bool
                    // columns below, which are read with GetFieldValue and would fail on a NULL
                    // value.
                    result.BelegNummer = reader.CheckForDBNull<string>(ordinals.BelegNummer.Value);
                }
                
                if (ordinals.BelegPositionNummer.HasValue)
                {
                    result.BelegPositionNummer = reader.CheckForDBNull<string>(ordinals.BelegPositionNummer.Value);
                }
                
                if (ordinals.BelegDatum.HasValue)
                {
                    result.BelegDatum = reader.GetDBDate(ordinals.BelegDatum.Value);
                }
                
                if (ordinals.PZN.HasValue)
                {
                    result.PZN = reader.GetFieldValue<int>(ordinals.PZN.Value);
                }
                
                if (ordinals.Menge.HasValue)
                {
                    result.Menge = reader.GetFieldValue<int>(ordinals.Menge.Value);
                }
                
                if (ordinals.Wert.HasValue)
                {
                    result.Wert = reader.GetFieldValue<decimal>(ordinals.Wert.Value);
                }
                
                if (ordinals.Ueberweiser.HasValue)
                {
                    result.Ueberweiser = reader.GetFieldValue<bool>(ordinals.Ueberweiser.Value);
                }

                return result;
            }
        #endregion
        #region Insert

            public void Insert(Poco.AktionenAuftragPoco poco)
            {
                // OUTPUT INSERTED.[Id] makes the insert return the generated key as a one-row
                // result, which is why the command is run with ExecuteReader and not
                // ExecuteNonQuery.
                using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [AktionenAuftrag]([ZuAktionenSession_Id], [BelegNummer], [BelegPositionNummer], [BelegDatum], [PZN], [Menge], [Wert], [Ueberweiser]) " + 
                    "OUTPUT INSERTED.[Id] " + 
                    "Values (?, ?, ?, ?, ?, ?, ?, ?)"))
                {
                    // The parameters must be added in the order of the column list, because the ?
                    // markers are bound by position. A missing session binds DBNull.
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (poco.ZuAktionenSession?.Id) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegNummer]", OleDbType.VarWChar, 100).Value = (poco.BelegNummer) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegPositionNummer]", OleDbType.VarWChar, 100).Value = (poco.BelegPositionNummer) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegDatum]", OleDbType.DBDate).Value = poco.BelegDatum;
                    cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                    cmd.Parameters.Add("[Menge]", OleDbType.Integer).Value = poco.Menge;
                    cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                    cmd.Parameters.Add("[Ueberweiser]", OleDbType.Boolean).Value = poco.Ueberweiser;
                    
                    cmd.CommandType = CommandType.Text;
                    // Prepares the command before it runs; the batch overload below prepares once
                    // and reuses the command for every item.
                    cmd.Prepare();
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        // Writes the database-generated key back into the given poco, replacing
                        // any Id it had before.
                        poco.Id = reader.GetInt32(0); //[Id]
                    }
                }
            }

            public int Insert(IEnumerable<Poco.AktionenAuftragPoco> pocos)
            {
                int result = 0;
                // Same statement as the single insert, but built once for the whole sequence.
                using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [AktionenAuftrag]([ZuAktionenSession_Id], [BelegNummer], [BelegPositionNummer], [BelegDatum], [PZN], [Menge], [Wert], [Ueberweiser]) " + 
                    "OUTPUT INSERTED.[Id] " +
                    "Values (?, ?, ?, ?, ?, ?, ?, ?)"))
                {
                    // Parameters are created once without values. Their types and sizes must match
                    // the single insert, since only the values change per item.
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                    cmd.Parameters.Add("[BelegNummer]", OleDbType.VarWChar, 100);
                    cmd.Parameters.Add("[BelegPositionNummer]", OleDbType.VarWChar, 100);
                    cmd.Parameters.Add("[BelegDatum]", OleDbType.DBDate);
                    cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                    cmd.Parameters.Add("[Menge]", OleDbType.Integer);
                    // The decimal settings are set once here; the loop only assigns Value, so each
                    // row keeps precision 15 and scale 2.
                    cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2 });
                    cmd.Parameters.Add("[Ueberweiser]", OleDbType.Boolean);
                    
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    // An empty sequence runs no statement and returns 0.
                    foreach (var poco in pocos)
                    {
                        cmd.Parameters["[ZuAktionenSession_Id]"].Value = (poco.ZuAktionenSession?.Id) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegNummer]"].Value = (poco.BelegNummer) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegPositionNummer]"].Value = (poco.BelegPositionNummer) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegDatum]"].Value = poco.BelegDatum;
                        cmd.Parameters["[PZN]"].Value = poco.PZN;
                        cmd.Parameters["[Menge]"].Value = poco.Menge;
                        cmd.Parameters["[Wert]"].Value = poco.Wert;
                        cmd.Parameters["[Ueberweiser]"].Value = poco.Ueberweiser;

                        using (var reader = cmd.ExecuteReader())
                        {
                            reader.Read();
                            // Each poco receives its own generated Id before the next row is
                            // inserted.
                            poco.Id = reader.GetInt32(0);
                        }
                        // Counts every poco that is inserted; an exception ends the loop and
                        // reaches the caller without a count.
                        result++;
                    }
                }
                return result;
            }
        #endregion
        #region Update

            public bool Update(Poco.AktionenAuftragPoco poco)
            {
                // Overwrites every non-key column of the row with the poco's values; there is no
                // partial update.
                using(var cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenAuftrag] Set [ZuAktionenSession_Id]=?, [BelegNummer]=?, [BelegPositionNummer]=?, [BelegDatum]=?, [PZN]=?, [Menge]=?, [Wert]=?, [Ueberweiser]=?\r\n" + 
                    "  Where [Id]=?"))
                {
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = (poco.ZuAktionenSession?.Id) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegNummer]", OleDbType.VarWChar, 100).Value = (poco.BelegNummer) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegPositionNummer]", OleDbType.VarWChar, 100).Value = (poco.BelegPositionNummer) ?? (object)DBNull.Value;
                    cmd.Parameters.Add("[BelegDatum]", OleDbType.DBDate).Value = poco.BelegDatum;
                    cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                    cmd.Parameters.Add("[Menge]", OleDbType.Integer).Value = poco.Menge;
                    cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) { Value = poco.Wert, Precision = 15, Scale = 2 });
                    cmd.Parameters.Add("[Ueberweiser]", OleDbType.Boolean).Value = poco.Ueberweiser;
                    // Added last because the Id marker comes last in the text, after the eight SET
                    // markers.
                    cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                    
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    // Returns false when no row has this Id, so a missing row is reported rather
                    // than thrown.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
            
            public int Update(IEnumerable<Poco.AktionenAuftragPoco> pocos)
            {
                int result = 0;
                using(var cmd = _cmdFactory.CreateOleDbCommand("Update [AktionenAuftrag] Set [ZuAktionenSession_Id]=?, [BelegNummer]=?, [BelegPositionNummer]=?, [BelegDatum]=?, [PZN]=?, [Menge]=?, [Wert]=?, [Ueberweiser]=?\r\n" +
                    "  Where [Id]=?"))
                {
                    cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
                    cmd.Parameters.Add("[BelegNummer]", OleDbType.VarWChar, 100);
                    cmd.Parameters.Add("[BelegPositionNummer]", OleDbType.VarWChar, 100);
                    cmd.Parameters.Add("[BelegDatum]", OleDbType.DBDate);
                    cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                    cmd.Parameters.Add("[Menge]", OleDbType.Integer);
                    cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15) {Precision = 15, Scale = 2 });
                    cmd.Parameters.Add("[Ueberweiser]", OleDbType.Boolean);
                    // The key parameter again comes ninth, matching the marker order of the
                    // statement.
                    cmd.Parameters.Add("[Id]", OleDbType.Integer);
                    
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();

                    foreach(var poco in pocos)
                    {
                        cmd.Parameters["[ZuAktionenSession_Id]"].Value = (poco.ZuAktionenSession?.Id) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegNummer]"].Value = (poco.BelegNummer) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegPositionNummer]"].Value = (poco.BelegPositionNummer) ?? (object)DBNull.Value;
                        cmd.Parameters["[BelegDatum]"].Value = poco.BelegDatum;
                        cmd.Parameters["[PZN]"].Value = poco.PZN;
                        cmd.Parameters["[Menge]"].Value = poco.Menge;
                        cmd.Parameters["[Wert]"].Value = poco.Wert;
                        cmd.Parameters["[Ueberweiser]"].Value = poco.Ueberweiser;
                        cmd.Parameters["[Id]"].Value = poco.Id;

                        // Only pocos whose Id matched a row are counted, e.g. three pocos with one
                        // unknown Id return 2.
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            result++;
                        }
                        
                    }
                }
                return result;
            }

            #endregion
        #region Delete

            public void Delete(Poco.AktionenAuftragPoco poco)
            {
                using(var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftrag]\r\n" + 
                    "  Where [Id]=?"))
                {
                    // Only the Id of the poco is used; whether a row was deleted is not reported.
                    cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                    
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
            }

            public int Delete(IEnumerable<Poco.AktionenAuftragPoco> pocos)
            {
                int result = 0;
                using(var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftrag]\r\n" + 
                    "  Where [Id]=?"))
                {
                    cmd.Parameters.Add("[Id]", OleDbType.Integer);
                    
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    foreach(var poco in pocos)
                    {
                        cmd.Parameters["[Id]"].Value = poco.Id;
                        // Only deletions that removed a row are counted, so unknown or repeated
                        // Ids add nothing.
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            result++;
                        }
                    }
                }
                return result;
            }
            
            public void DeleteAll()
            {
                // Removes every row of the table, since there is no WHERE clause.
                using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftrag]"))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
            }
        #endregion

        List<AktionenAuftragPoco> ReadAllFromCmdPostProcessRelations(List<AktionenAuftragPoco> result, bool includeRelations)
        {
            // Receives the list built by ReadAllFromCmd and returns it unchanged, so reads add no
            // relation data after the rows are mapped.
            return result;
        }
        #region FK Deletes

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            int result = 0;
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [AktionenAuftrag]\r\n" + 
                    "  Where [ZuAktionenSession_Id]=?"))
            {
                // AddWithValue takes the parameter type from the runtime value of foreignKey.Id. A
                // null foreignKey throws when Id is read, unlike FindByFKeyZuAktionenSession,
                // which binds DBNull.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                
                cmd.CommandType = CommandType.Text;
                // Returns the number of rows removed for this session, 0 when none matched.
                result = cmd.ExecuteNonQuery();
            }
            return result;
        }
        #endregion
    }
}
