/*
 * Maps rows of the AktionenAlternativeInSession table to AktionenAlternativeInSessionPoco objects
 * and back, using OLE DB commands built by an injected command factory for reads, inserts, updates
 * and deletes. Read queries assemble their SQL from the select column and table strings and pass
 * the command to ReadAllFromCmd, which turns each row into a poco through ReaderToPoco and a
 * ColumnOrdinals set of reader positions. Writes bind positional "?" parameters in the same column
 * order as the SQL text, and inserts read back the generated Id through OUTPUT INSERTED. The list
 * variants of insert, update and delete prepare one command and reuse it for every element,
 * changing only the parameter values. The link to the owning session is held as a key-only
 * AktionenSessionPoco that carries just its Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using System.Data.OleDb;
using System.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    ///<summary>
    /// Datenzugriffsklasse für die Datenbanktabelle [dbo].[AktionenAlternativeInSession].
    /// </summary>
    public sealed class AktionenAlternativeInSessionDao : DaoBaseRange<AktionenAlternativeInSessionPoco, AktionenAlternativeInSessionDao.ColumnOrdinals>, IAktionenAlternativeInSessionDao
    {
        /// <summary>
        /// Holds, for each table column, its position in the current reader, or null when the
        /// column is not part of the select; ReaderToPoco reads only the columns whose position is
        /// set.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? ZuAktionenSession_Id;
            public int? Gruppe;
            public int? PZN;
            public int? Bezeichnung;
            public int? Lagerstand;
            public int? InPlanungVerwenden;
            public int? FromMonth;
            public int? ToMonth;
            public int? LagerKennzeichen;

            /// <summary>
            /// Max ignores null entries, so with the default positions 0 to 9 this yields 9, and
            /// with only Id=3 and PZN=5 set it yields 5; when every position is null, Max returns
            /// null and the property reports -1.
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    int? maxOrdinal = (new int?[] { Id, ZuAktionenSession_Id, Gruppe, PZN, Bezeichnung, Lagerstand, InPlanungVerwenden, FromMonth, ToMonth, LagerKennzeichen }).Max();

                    return (maxOrdinal == null) ? -1 : (int)maxOrdinal;
                }
            }

            /// <summary>
            /// Same rule as MaxOrdinal: with Id=3 and PZN=5 as the only set positions the result is
            /// 3, and -1 when no position is set.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    int? minOrdinal = (new int?[] { Id, ZuAktionenSession_Id, Gruppe, PZN, Bezeichnung, Lagerstand, InPlanungVerwenden, FromMonth, ToMonth, LagerKennzeichen }).Min();

                    return (minOrdinal == null) ? -1 : (int)minOrdinal;
                }
            }
        }

        #region Columns

        /// <summary>
        /// Write statements use this bare table name without an alias, so their Where clauses name
        /// columns unqualified.
        /// </summary>
        private const string _table = "[AktionenAlternativeInSession]";
        /// <summary>
        /// Alias for the table in read queries; it is fixed to "a" in the constructor and used in
        /// the Where clauses of FindOneByKey and FindByFKeyZuAktionenSession.
        /// </summary>
        private readonly string _tableQualifier;
        /// <summary>
        /// Die Tabelle für ein Select, ggf. inklusive Joins für Relationen. Wird von Select-Statements dynamisch aufgerufen. Abgeleitete Instanzen können diesen Wert überschreiben.
        /// </summary>
        public override string Table => _table;
        public override string TableQualifier => _tableQualifier;

        private readonly string _joinedSelectTables;
        public override string JoinedSelectTables => _joinedSelectTables;

        /// <summary>
        /// The column order here must match the positions in _defaultSelectColumnsOrdinals, because
        /// rows are read by position and not by name.
        /// </summary>
        private const string _defaultSelectColumns = "[Id], [ZuAktionenSession_Id], [Gruppe], [PZN], [Bezeichnung], [Lagerstand], [InPlanungVerwenden], [FromMonth], [ToMonth], [LagerKennzeichen]";
        public override string DefaultSelectColumns => _defaultSelectColumns;

        private readonly string _joinedSelectColumns;
        public override string JoinedSelectColumns => _joinedSelectColumns;

        /// <summary>
        /// Each Add helper appends a parameter typed like its column, named after the bracketed
        /// column unless another name is passed, and returns it so the caller can set its value.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
        }
        internal static OleDbParameter AddGruppe(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Gruppe]", OleDbType.Integer);
        }
        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }
        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            // The size of 100 limits the parameter to 100 characters, the same as in the Insert
            // and Update statements.
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 100);
        }
        internal static OleDbParameter AddLagerstand(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Lagerstand]", OleDbType.Integer);
        }
        internal static OleDbParameter AddInPlanungVerwenden(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[InPlanungVerwenden]", OleDbType.Boolean);
        }
        internal static OleDbParameter AddFromMonth(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FromMonth]", OleDbType.Date);
        }
        internal static OleDbParameter AddToMonth(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[ToMonth]", OleDbType.Date);
        }
        internal static OleDbParameter AddLagerKennzeichen(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[LagerKennzeichen]", OleDbType.Boolean);
        }

        /// <summary>
        /// Positions 0 to 9 follow the order of _defaultSelectColumns; moving a column in one
        /// requires the same change in the other.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            Id = 0,
            ZuAktionenSession_Id = 1,
            Gruppe = 2,
            PZN = 3,
            Bezeichnung = 4,
            Lagerstand = 5,
            InPlanungVerwenden = 6,
            FromMonth = 7,
            ToMonth = 8,
            LagerKennzeichen = 9,
        };

        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        /// <summary>
        /// With the default positions this is 9, the last column index of the default select.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        private readonly int _defaultJoinedSelectMaxOrdinal;
        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        #endregion

        #region Konstruktoren

        public AktionenAlternativeInSessionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // Every query and write goes through this factory, so a null factory is refused here
            // instead of failing at the first call.
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));

            _tableQualifier = "a";
            // Gives "[AktionenAlternativeInSession] a", the table followed by its alias.
            _joinedSelectTables = Table + " " + TableQualifier;
            // Prefixes each bracketed column with the alias, so "[Id], [ZuAktionenSession_Id]"
            // becomes "a.[Id], a.[ZuAktionenSession_Id]".
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            // The property has only a getter, so the constructor is the only place it can be set;
            // here it stays null.
            JoinedSelectReading = null;
        }
        #endregion

        #region Methoden

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Passes the highest column position back through maxOrdinal and returns no pointer, so
        /// ReadAllFromCmd does not call JoinedSelectReading.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            return null;
        }

        protected override ICollection<AktionenAlternativeInSessionPoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
            {
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }

        public override AktionenAlternativeInSessionPoco FindOneByKey(AktionenAlternativeInSessionPoco poco, bool includeRelations = true)
        {
            // The Where clause names the column through the alias "a", which the table text built
            // in the constructor declares.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row has this Id and throws if more than one
                // row is returned.
                return ReadAllFromCmd(cmd, includeRelations, null).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns one entry per requested key in input order; a key with no matching row adds a
        /// null entry, and a key given twice is looked up twice.
        /// </summary>
        protected override ICollection<AktionenAlternativeInSessionPoco> DoFindByKey(IEnumerable<AktionenAlternativeInSessionPoco> primaryKeys, bool includeRelations)
        {
            var col = new List<AktionenAlternativeInSessionPoco>();

            // Keys are grouped in batches of 500, but each key inside a batch still runs its own
            // single-row query through FindOneByKey.
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in batch)
                {
                    col.Add(FindOneByKey(key, includeRelations));
                }
            }
            return col;
        }

        const int _findByKeyBatchSize = 500;

        	        public ICollection<AktionenAlternativeInSessionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // The foreign key is wrapped in a poco so the parameter value is taken the same way as
            // in Insert and Update.
            var poco = new AktionenAlternativeInSessionPoco()
            {
            	                ZuAktionenSession = foreignKey,
            };
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}\r\n Where {TableQualifier}.[ZuAktionenSession_Id]=?"))
            {
                // With a null foreignKey the parameter becomes DBNull; under SQL Server's default
                // handling of NULL a comparison with "=" matches no row, so the result is then
                // empty.
                cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations, null);
            }
        }


        /// <summary>
        /// Executes the command, maps every row and returns the list after
        /// ReadAllFromCmdPostProcessRelations; the reader is disposed before that final step.
        /// </summary>
        protected override List<AktionenAlternativeInSessionPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, AktionenAlternativeInSessionPoco, int> readCustomColumns = null)
        {
            var col = new List<AktionenAlternativeInSessionPoco>();

            using (var reader = cmd.ExecuteReader())
            {
                // maxOrdinal is the highest mapped column position, passed on to readCustomColumns
                // below.
                var joinedOrdinalsPtr = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinal);

                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);

                    // Rows for which no poco is produced are skipped and not added to the result.
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinalsPtr != null)
                            JoinedSelectReading(reader, poco, (IntPtr)joinedOrdinalsPtr);

                        // The optional callback gets the reader, the new poco and the highest
                        // mapped position, so extra columns can be read after the mapped ones, for
                        // example from position 10 with the default ordinals.
                        readCustomColumns?.Invoke(reader, poco, maxOrdinal);

                        col.Add(poco);
                    }
                }
            }
            return ReadAllFromCmdPostProcessRelations(col, includeRelations);
        }

        /// <summary>
        /// Data Reader Mapping
        /// </summary>
        protected override AktionenAlternativeInSessionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Every property is filled only when its column position is set, so a narrower select
            // leaves the other properties at their defaults.
            var poco = new AktionenAlternativeInSessionPoco();
            // The session link starts as a key-only stub that only has its Id filled below; it
            // stays a stub with a default Id if the ZuAktionenSession_Id column is not selected.
            poco.ZuAktionenSession = new AktionenSessionPoco() { IsKeyOnly = true };

			if (ordinals.Id != null){ 

                		poco.Id = reader.GetFieldValue<System.Int32>((int)ordinals.Id); 
			}
			if (ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
			{
			
                    var zuAktionenSessionKeyObj = reader.GetValue((int)ordinals.ZuAktionenSession_Id);
                    if (zuAktionenSessionKeyObj != null && zuAktionenSessionKeyObj != DBNull.Value)
                    {
                        poco.ZuAktionenSession.Id = (Int32)zuAktionenSessionKeyObj;
                    }
                    else
                    {
                        // A NULL foreign key in the row removes the stub, so callers see a null
                        // ZuAktionenSession instead of a stub with no valid Id.
                        poco.ZuAktionenSession = null;
                    }


			}

			if (ordinals.Gruppe != null){ 

                		// Nullable columns such as Gruppe, Bezeichnung, FromMonth and ToMonth go
                		// through CheckForDBNull into nullable or reference types.
                		poco.Gruppe = reader.CheckForDBNull<System.Int32?>((int)ordinals.Gruppe); 
			}
			if (ordinals.PZN != null){ 

                		// Required columns use GetFieldValue with a non-nullable type, which
                		// throws if the row holds a database NULL.
                		poco.PZN = reader.GetFieldValue<System.Int32>((int)ordinals.PZN); 
			}
			if (ordinals.Bezeichnung != null){ 

                		poco.Bezeichnung = reader.CheckForDBNull<System.String>((int)ordinals.Bezeichnung); 
			}
			if (ordinals.Lagerstand != null){ 

                		poco.Lagerstand = reader.GetFieldValue<System.Int32>((int)ordinals.Lagerstand); 
			}
			if (ordinals.InPlanungVerwenden != null){ 

                		poco.InPlanungVerwenden = reader.GetFieldValue<System.Boolean>((int)ordinals.InPlanungVerwenden); 
			}
			if (ordinals.FromMonth != null){ 

                		poco.FromMonth = reader.CheckForDBNull<System.DateTime?>((int)ordinals.FromMonth); 
			}
			if (ordinals.ToMonth != null){ 

                		poco.ToMonth = reader.CheckForDBNull<System.DateTime?>((int)ordinals.ToMonth); 
			}
			if (ordinals.LagerKennzeichen != null){ 

                		poco.LagerKennzeichen = reader.GetFieldValue<System.Boolean>((int)ordinals.LagerKennzeichen); 
			}

            return poco;
        }

        /// <summary>
        /// Fügt den Datensatz der Datenbank hinzu und ermittelt den Key.
        /// </summary>
        public void Insert(AktionenAlternativeInSessionPoco poco)
        {
            // Id is left out of the column list because the database assigns it; OUTPUT
            // INSERTED.[Id] returns the new value as a one-row result.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Insert into {_table}([ZuAktionenSession_Id], [Gruppe], [PZN], [Bezeichnung], [Lagerstand], [InPlanungVerwenden], [FromMonth], [ToMonth], [LagerKennzeichen]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
				// OLE DB binds "?" placeholders by position, so these parameters must be added in
				// the same order as the columns in the SQL text; null values are sent as DBNull.
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Gruppe]", OleDbType.Integer).Value = poco.Gruppe ?? (object)DBNull.Value;
				cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = poco.Lagerstand;
				cmd.Parameters.Add("[InPlanungVerwenden]", OleDbType.Boolean).Value = poco.InPlanungVerwenden;
				cmd.Parameters.Add("[FromMonth]", OleDbType.Date).Value = poco.FromMonth ?? (object)DBNull.Value;
				cmd.Parameters.Add("[ToMonth]", OleDbType.Date).Value = poco.ToMonth ?? (object)DBNull.Value;
				cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean).Value = poco.LagerKennzeichen;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();
                
                // ExecuteReader is used instead of ExecuteNonQuery because the insert returns the
                // generated Id as a result row.
                using (var reader = cmd.ExecuteReader())
                {
                    reader.Read();
                
                    // The generated key is written back into the poco, so the caller can use it
                    // right after the insert.
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Fügt alle Datensätze der Liste in die Datenbank hinzu und ermittelt den Key.
        /// </summary>
        public int Insert(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            // Returns the number of pocos inserted; each one gets its new Id written back in the
            // loop.
            var count = 0;

            using (var cmd = _cmdFactory.CreateOleDbCommand($"Insert into {_table}([ZuAktionenSession_Id], [Gruppe], [PZN], [Bezeichnung], [Lagerstand], [InPlanungVerwenden], [FromMonth], [ToMonth], [LagerKennzeichen]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
				// Parameters are declared once without values and in placeholder order; the loop
				// then looks them up by these names and only replaces their values.
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gruppe]", OleDbType.Integer);
				cmd.Parameters.Add("[PZN]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
				cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
				cmd.Parameters.Add("[InPlanungVerwenden]", OleDbType.Boolean);
				cmd.Parameters.Add("[FromMonth]", OleDbType.Date);
				cmd.Parameters.Add("[ToMonth]", OleDbType.Date);
				cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                // This method itself opens no transaction, so pocos inserted before a failing one
                // remain inserted.
                foreach (var poco in pocos)
                {
					cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[Gruppe]"].Value = poco.Gruppe ?? (object)DBNull.Value;
					cmd.Parameters["[PZN]"].Value = poco.PZN;
					cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
					cmd.Parameters["[Lagerstand]"].Value = poco.Lagerstand;
					cmd.Parameters["[InPlanungVerwenden]"].Value = poco.InPlanungVerwenden;
					cmd.Parameters["[FromMonth]"].Value = poco.FromMonth ?? (object)DBNull.Value;
					cmd.Parameters["[ToMonth]"].Value = poco.ToMonth ?? (object)DBNull.Value;
					cmd.Parameters["[LagerKennzeichen]"].Value = poco.LagerKennzeichen;

                
                    using (var reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }

                    // Every executed insert is counted, since each produces exactly one row.
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Aktualisiert eine vorhandenen Datensatz in der Datenbank
        /// </summary>
        public bool Update(AktionenAlternativeInSessionPoco poco)
        {
            // The key column is excluded from the Set list and only used to find the row.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Update {_table} Set [ZuAktionenSession_Id]=?, [Gruppe]=?, [PZN]=?, [Bezeichnung]=?, [Lagerstand]=?, [InPlanungVerwenden]=?, [FromMonth]=?, [ToMonth]=?, [LagerKennzeichen]=?\r\n  Where [Id]=?"))
            {
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Gruppe]", OleDbType.Integer).Value = poco.Gruppe ?? (object)DBNull.Value;
				cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer).Value = poco.Lagerstand;
				cmd.Parameters.Add("[InPlanungVerwenden]", OleDbType.Boolean).Value = poco.InPlanungVerwenden;
				cmd.Parameters.Add("[FromMonth]", OleDbType.Date).Value = poco.FromMonth ?? (object)DBNull.Value;
				cmd.Parameters.Add("[ToMonth]", OleDbType.Date).Value = poco.ToMonth ?? (object)DBNull.Value;
				cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean).Value = poco.LagerKennzeichen;
				// Id is added last because its "?" is the last placeholder, in the Where clause.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                // Returns false when no row has this Id, for example after it was deleted.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Aktualisiert alle vorhandenen Datensatz in der Datenbank
        /// </summary>
        public int Update(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            var count = 0;
            // Counts only the pocos whose Id matched an existing row; unmatched pocos are skipped
            // without an error.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Update {_table} Set [ZuAktionenSession_Id]=?, [Gruppe]=?, [PZN]=?, [Bezeichnung]=?, [Lagerstand]=?, [InPlanungVerwenden]=?, [FromMonth]=?, [ToMonth]=?, [LagerKennzeichen]=?\r\n  Where [Id]=?"))
            {
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Gruppe]", OleDbType.Integer);
				cmd.Parameters.Add("[PZN]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
				cmd.Parameters.Add("[Lagerstand]", OleDbType.Integer);
				cmd.Parameters.Add("[InPlanungVerwenden]", OleDbType.Boolean);
				cmd.Parameters.Add("[FromMonth]", OleDbType.Date);
				cmd.Parameters.Add("[ToMonth]", OleDbType.Date);
				cmd.Parameters.Add("[LagerKennzeichen]", OleDbType.Boolean);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
					cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
					cmd.Parameters["[Gruppe]"].Value = poco.Gruppe ?? (object)DBNull.Value;
					cmd.Parameters["[PZN]"].Value = poco.PZN;
					cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
					cmd.Parameters["[Lagerstand]"].Value = poco.Lagerstand;
					cmd.Parameters["[InPlanungVerwenden]"].Value = poco.InPlanungVerwenden;
					cmd.Parameters["[FromMonth]"].Value = poco.FromMonth ?? (object)DBNull.Value;
					cmd.Parameters["[ToMonth]"].Value = poco.ToMonth ?? (object)DBNull.Value;
					cmd.Parameters["[LagerKennzeichen]"].Value = poco.LagerKennzeichen;
					cmd.Parameters["[Id]"].Value = poco.Id;

                    var recordsAffected = cmd.ExecuteNonQuery();

                    if (recordsAffected > 0)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Löscht einen Datensatz aus der Datenbank
        /// </summary>
        public void Delete(AktionenAlternativeInSessionPoco poco)
        {
            // Removing a row that does not exist is silent, since the affected row count is not
            // checked.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Delete From {_table}\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht alle Datensätze eines Enumerables aus der Datenbank
        /// </summary>
        public int Delete(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            var count = 0;

            // Returns how many pocos actually removed a row; an Id that does not exist, or the
            // same Id given a second time, adds nothing.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Delete From {_table}\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id;

                    var recordsAffected = cmd.ExecuteNonQuery();

                    if (recordsAffected > 0)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Entfernt alle Datensätze. ACHTUNG! Diese Methode löscht ohne Rückfrage die komplette Tabelle
        /// </summary>
        public void DeleteAll()
        {
            // Has no Where clause, so every row of the table is removed.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Delete From {_table}"))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Prepare();

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the list unchanged; ReadAllFromCmd passes every result through here before
        /// returning it.
        /// </summary>
        private List<AktionenAlternativeInSessionPoco> ReadAllFromCmdPostProcessRelations(List<AktionenAlternativeInSessionPoco> result, bool includeRelations)
        {
            return result;
        }

        	         /// <summary>
        /// Löscht alle Datensätze, die zur angegebene Instanz von AktionenSessionPoco im Beziehung stehen.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            var count = 0;
            // Removes every row linked to the given session and returns how many rows were
            // deleted.
            using (var cmd = _cmdFactory.CreateOleDbCommand($"Delete From [AktionenAlternativeInSession]\r\n  Where [ZuAktionenSession_Id]=?"))
            {
                // foreignKey must not be null, because its Id is read directly; unlike the other
                // writes, this command is executed without Prepare.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);

                cmd.CommandType = System.Data.CommandType.Text;
                count = cmd.ExecuteNonQuery();
            }
            return count;
        }

        /// <summary>
        /// Callback for reading joined relation columns from a row; ReadAllFromCmd calls it only
        /// when relations are requested and a joined-ordinals pointer exists.
        /// </summary>
        public Action<OleDbDataReader, AktionenAlternativeInSessionPoco, IntPtr> JoinedSelectReading { get; }

        #endregion

    }
}
