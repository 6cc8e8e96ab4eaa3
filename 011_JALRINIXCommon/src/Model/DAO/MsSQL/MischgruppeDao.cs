/*
 * Reads and writes rows of the [Mischgruppe] table as MischgruppePoco objects over OLE DB, using
 * positional "?" parameters on commands from the injected factory. Read methods build a SELECT
 * from the inherited SelectColumns/SelectTables helpers and hand the command to ReadAllFromCmd,
 * which maps each row through a ColumnOrdinals map of column positions. Write methods bind poco
 * values in the same order as the SQL column list; batch variants prepare one command and
 * overwrite its parameter values for each poco. The contract and action-session references are
 * held as key-only stub pocos that carry just an Id. Relation reading is wired but inactive,
 * because GetJoinedOrdinals yields null and JoinedSelectReading is null.
 */
using Obleza.DB;
using Obleza.DB.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;


namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// The second generic argument tells the base class which ordinal map to pass into ReaderToPoco
    /// and ReadAllFromCmd.
    /// </summary>
    public sealed class MischgruppeDao : DaoBaseRange<MischgruppePoco, MischgruppeDao.ColumnOrdinals>, IMischgruppeDao
    {
        private const string _table = "[Mischgruppe]";
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// The column order here must match the positions 0 to 6 in _defaultSelectColumnsOrdinals,
        /// or values land in the wrong poco properties.
        /// </summary>
        private const string _defaultSelectColumns = @"[Id], [ZuKontrakt_Id], [Bezeichnung], [GueltigVon], [GueltigBis], [Ekf], [ZuAktionenSession_Id]";
        private readonly string _joinedSelectColumns;
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Only groups the key sequence during enumeration; DoFindByKey still issues one query per
        /// key.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		public override string Table { get { return _table; } }
		public override string TableQualifier { get { return _tableQualifier; } }
		public override string JoinedSelectTables { get { return _joinedSelectTables; } }
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

		#region Column Parameter Factory Methods

		/// <summary>
		/// With OleDb text commands the "?" markers bind by the order parameters are added, so the
		/// name only serves lookup; callers must add these in SQL column order.
		/// </summary>
		internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddZuKontrakt_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ZuKontrakt_Id]", OleDbType.Integer);
		}
		
		internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 100);
		}
		
		internal static OleDbParameter AddGueltigVon(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[GueltigVon]", OleDbType.DBDate);
		}
		
		internal static OleDbParameter AddGueltigBis(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[GueltigBis]", OleDbType.DBDate);
		}
		
		/// <summary>
		/// Precision 38 and scale 15 allow up to 23 digits before the decimal point and 15 after
		/// it.
		/// </summary>
		internal static OleDbParameter AddEkf(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(new OleDbParameter(paramName ?? "[Ekf]", OleDbType.Decimal, 38) {
				Precision = 38,
				Scale = 15
			});
		}
		
		internal static OleDbParameter AddZuAktionenSession_Id(OleDbParameterCollection dbParams, string paramName = null)
		{
			return dbParams.Add(paramName ?? "[ZuAktionenSession_Id]", OleDbType.Integer);
		}
		#endregion

		public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
		public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
		public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
		/// <summary>
		/// Invoked by ReadAllFromCmd only when relations are requested and joined ordinals exist;
		/// the constructor leaves it null.
		/// </summary>
		public Action<OleDbDataReader, MischgruppePoco, IntPtr> JoinedSelectReading { get; }
		/// <summary>
		/// Positions match the column order in _defaultSelectColumns, so Id is read from column 0
		/// and ZuAktionenSession_Id from column 6.
		/// </summary>
		protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
		{
			Id = 0,
			ZuKontrakt_Id = 1,
			Bezeichnung = 2,
			GueltigVon = 3,
			GueltigBis = 4,
			Ekf = 5,
			ZuAktionenSession_Id = 6
		};

		public MischgruppeDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
		{
			#region Constructor Code Template

			// Every query and command goes through the factory, so a null factory is rejected at
			// once.
			if (oleDbCmdFactory == null) throw new ArgumentNullException(nameof(oleDbCmdFactory));
			_cmdFactory = oleDbCmdFactory;
			_tableQualifier = "a";
			// With the alias "a" this yields "[Mischgruppe] a".
			_joinedSelectTables = string.Intern(Table + " " + TableQualifier);
			// Prefixes every bracketed name with the alias, so "[Id], [Ekf]" becomes "a.[Id],
			// a.[Ekf]".
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
			JoinedSelectReading = null;

			#endregion
		}

		/// <summary>
		/// Yields no joined ordinals, which keeps ReadAllFromCmd from calling JoinedSelectReading;
		/// maxOrdinal still comes from the map, so the default map gives 6.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			maxOrdinal = ordinals.MaxOrdinal;
			return null;
		}

        /// <summary>
        /// An unfiltered SELECT, so every row of the table is materialized.
        /// </summary>
        protected override ICollection<MischgruppePoco> DoReadAll(bool includeRelations)
		{
			string sql = "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations);
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
				return ReadAllFromCmd(cmd, includeRelations);
		}

		#region *** FindByKey ***
		/// <summary>
		/// Only poco.Id is used as the key. SingleOrDefault returns null when no row matches and
		/// throws if more than one row has that Id.
		/// </summary>
		public override MischgruppePoco FindOneByKey(MischgruppePoco poco, bool includeRelations = true)
		{
			string sql = "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) 
				+ "\r\n Where " + TableQualifier + ".[Id]=?"
			;
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary>
		/// Each key runs FindOneByKey separately, and a key with no row adds a null entry, so the
		/// result count always equals the key count.
		/// </summary>
		protected override ICollection<MischgruppePoco> DoFindByKey(IEnumerable<MischgruppePoco> primaryKeys, bool includeRelations)
		{
			var result = new List<MischgruppePoco>();
			foreach (var batch in primaryKeys.Batch(MischgruppeDao._findByKeyBatchSize))
			{
				foreach(var poco in batch)
				{
					result.Add(this.FindOneByKey(poco, includeRelations));
				}
			}
			return result;
		}
		#endregion

		#region *** Foreign Keys ***
        public ICollection<MischgruppePoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
		{
		    // The stub lets the Id lookup go through the same null-conditional path as Insert; a
		    // null foreignKey binds DBNull to the comparison.
		    var pocoStubSearch = new MischgruppePoco()
		    {
                ZuKontrakt = foreignKey
		    };
			string sql = "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) 
				+ "\r\n Where " + TableQualifier + ".[ZuKontrakt_Id]=?"
			;
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = pocoStubSearch.ZuKontrakt?.Id ?? (object)DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}

        public ICollection<MischgruppePoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
		{
		    var pocoStubSearch = new MischgruppePoco()
		    {
                ZuAktionenSession = foreignKey
		    };
			string sql = "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations) 
				+ "\r\n Where " + TableQualifier + ".[ZuAktionenSession_Id]=?"
			;
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = pocoStubSearch.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				return ReadAllFromCmd(cmd, includeRelations);
			}
		}
		#endregion

		#region *** ReadAllFromCmd ***
        /// <summary>
        /// Opens the reader, maps each row, and then passes the list through
        /// ReadAllFromCmdPostProcessRelations, which currently returns it unchanged.
        /// </summary>
        protected override List<MischgruppePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, MischgruppePoco, int> readCustomColumns = null)
		{
			var result = new List<MischgruppePoco>();
			using (var rdr = cmd.ExecuteReader())
			{
				IntPtr? joinedOrds = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
				while (rdr.Read())
				{
					// Rows for which the base mapping returns null are skipped and never reach the
					// custom-column callback.
					var poco = base.ReaderToPoco(rdr, includeRelations, ordinals);
					if (poco != null)
					{
						if(includeRelations && joinedOrds != null)
						{
							JoinedSelectReading(rdr, poco, joinedOrds.Value);
						}
						// maxOrdinal tells the callback where the mapped columns end, so extra
						// columns start at maxOrdinal + 1, e.g. at 7 with the default map.
						readCustomColumns?.Invoke(rdr, poco, maxOrdinal);
						result.Add(poco);
					}
				}
			} // using-Block

			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}
		#endregion

		#region *** ReaderToPoco ***
        /// <summary>
        /// Starts from key-only stubs for both references. Columns whose ordinal is null are
        /// skipped, leaving the poco's default values in place.
        /// </summary>
        protected override MischgruppePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
		{
			var poco = new MischgruppePoco()
			{
				ZuKontrakt = new KontraktPoco() { IsKeyOnly=true },
				ZuAktionenSession = new AktionenSessionPoco() { IsKeyOnly=true }
			};
			if(ordinals.Id != null)
			{
				// GetFieldValue<int> has no DBNull handling, so the Id column must be non-null and
				// of integer type.
				poco.Id = reader.GetFieldValue<int>((int)ordinals.Id);
			}

			// A NULL foreign key replaces the stub with null, so callers see null rather than a
			// stub with a default Id.
			if(ordinals.ZuKontrakt_Id != null && poco.ZuKontrakt != null)
			{
				object val = reader.GetValue((int)ordinals.ZuKontrakt_Id);
				if (val != null && val != DBNull.Value)
				{
					// Unboxing with (int) requires the provider to return exactly an Int32;
					// another numeric type would throw InvalidCastException.
					poco.ZuKontrakt.Id = (int)val;
				}
				else
				{
					poco.ZuKontrakt = null;
				}
			}
			
			if(ordinals.Bezeichnung != null)
			{
				poco.Bezeichnung = DataReaderValueTools.CheckForDBNull<string>(reader, (int)ordinals.Bezeichnung);
			}
			
			if(ordinals.GueltigVon != null)
			{
				// Unlike GueltigBis, this date is read without a DBNull check, in line with Insert
				// and Update binding GueltigVon without a DBNull fallback.
				poco.GueltigVon = DataReaderValueTools.GetDBDate(reader, (int)ordinals.GueltigVon);
			}
			
			if(ordinals.GueltigBis != null)
			{
				poco.GueltigBis = DataReaderValueTools.CheckForDBNullDBDate(reader, (int)ordinals.GueltigBis);
			}
			
			if(ordinals.Ekf != null)
			{
				poco.Ekf = DataReaderValueTools.CheckForDBNull<decimal?>(reader, (int)ordinals.Ekf);
			}
			
			// The same null-to-null stub rule as for ZuKontrakt applies to the session reference.
			if(ordinals.ZuAktionenSession_Id != null && poco.ZuAktionenSession != null)
			{
				object val = reader.GetValue((int)ordinals.ZuAktionenSession_Id);
				if (val != null && val != DBNull.Value)
				{
					poco.ZuAktionenSession.Id = (int)val;
				}
				else
				{
					poco.ZuAktionenSession = null;
				}
			}

			return poco;
		}
		#endregion


		/// <summary>
		/// OUTPUT INSERTED.[Id] returns the generated key as a one-row result, which is written
		/// back into poco.Id.
		/// </summary>
		public void Insert(MischgruppePoco poco)
		{
			string sql = "Insert into [Mischgruppe]([ZuKontrakt_Id], [Bezeichnung], [GueltigVon], [GueltigBis], [Ekf], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				// Parameters are added in the order of the INSERT column list because binding is
				// positional.
				cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
				cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = poco.GueltigBis ?? (object)DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Value = poco.Ekf ?? (object)DBNull.Value, Precision = 38, Scale = 15 });
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
			
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using (var rdr = cmd.ExecuteReader())
				{
                    // Read must come before GetInt32(0), which takes the single OUTPUT column.
                    rdr.Read();
				    poco.Id = rdr.GetInt32(0);
				}
			}
		}

		/// <summary>
		/// Parameters are created and prepared once; for each poco only the values change, and each
		/// poco receives its new Id. The return value counts the pocos inserted.
		/// </summary>
		public int Insert(IEnumerable<MischgruppePoco> pocos)
		{
			int result = 0;
			string sql = "Insert into [Mischgruppe]([ZuKontrakt_Id], [Bezeichnung], [GueltigVon], [GueltigBis], [Ekf], [ZuAktionenSession_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?)";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
				cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
				cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
				cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision = 38, Scale = 15 });
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
			
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(var poco in pocos)
				{
				// Name lookup only finds the parameter object; its position in the collection
				// still decides which "?" it fills.
				cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id ?? (object)DBNull.Value;
				cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
				cmd.Parameters["[GueltigBis]"].Value = poco.GueltigBis ?? (object)DBNull.Value;
				cmd.Parameters["[Ekf]"].Value = poco.Ekf ?? (object)DBNull.Value;
				cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				
					using (var rdr = cmd.ExecuteReader())
					{
                        rdr.Read();
						poco.Id = rdr.GetInt32(0);
					}
					// Counts every executed insert, since a failing insert throws rather than
					// returning zero.
					result++;
				}


			} // using-Block
			return result;
		}

		/// <summary>
		/// Returns true when at least one row had the given Id, and false when no row matched.
		/// </summary>
		public bool Update(MischgruppePoco poco)
		{
			string sql = @"Update [Mischgruppe] Set [ZuKontrakt_Id]=?, [Bezeichnung]=?, [GueltigVon]=?, [GueltigBis]=?, [Ekf]=?, [ZuAktionenSession_Id]=?
  Where [Id]=?";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer).Value = poco.ZuKontrakt?.Id ?? (object)DBNull.Value;
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate).Value = poco.GueltigVon;
				cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate).Value = poco.GueltigBis ?? (object)DBNull.Value;
				cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Value = poco.Ekf ?? (object)DBNull.Value, Precision = 38, Scale = 15 });
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer).Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				// Added last because the Id marker follows the six SET markers in the SQL text.
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return cmd.ExecuteNonQuery() > 0;
			} // using-Block
		}

		/// <summary>
		/// Returns how many pocos matched at least one row; pocos whose Id no longer exists are
		/// silently not counted.
		/// </summary>
		public int Update(IEnumerable<MischgruppePoco> pocos)
		{
			int result = 0;
			string sql = @"Update [Mischgruppe] Set [ZuKontrakt_Id]=?, [Bezeichnung]=?, [GueltigVon]=?, [GueltigBis]=?, [Ekf]=?, [ZuAktionenSession_Id]=?
  Where [Id]=?";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[ZuKontrakt_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
				cmd.Parameters.Add("[GueltigVon]", OleDbType.DBDate);
				cmd.Parameters.Add("[GueltigBis]", OleDbType.DBDate);
				cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision = 38, Scale = 15 });
				cmd.Parameters.Add("[ZuAktionenSession_Id]", OleDbType.Integer);
				cmd.Parameters.Add("[Id]", OleDbType.Integer);

				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(var poco in pocos)
				{
				cmd.Parameters["[ZuKontrakt_Id]"].Value = poco.ZuKontrakt?.Id ?? (object)DBNull.Value;
				cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
				cmd.Parameters["[GueltigVon]"].Value = poco.GueltigVon;
				cmd.Parameters["[GueltigBis]"].Value = poco.GueltigBis ?? (object)DBNull.Value;
				cmd.Parameters["[Ekf]"].Value = poco.Ekf ?? (object)DBNull.Value;
				cmd.Parameters["[ZuAktionenSession_Id]"].Value = poco.ZuAktionenSession?.Id ?? (object)DBNull.Value;
				cmd.Parameters["[Id]"].Value = poco.Id;
				
					if (cmd.ExecuteNonQuery() > 0) result++;
				}


			} // using-Block
			return result;
		}

		/// <summary>
		/// The affected-row count is discarded, so deleting a missing Id is not reported.
		/// </summary>
		public void Delete(MischgruppePoco poco)
		{
			string sql = @"Delete From [Mischgruppe]
  Where [Id]=?";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
				return;
			} // using-Block
		}

		/// <summary>Deletes rows from the database bound to the given POCO collection.</summary>
		/// <param name="pocos">The POCOs to delete from the database.</param>
		/// <returns>The number of rows affected.</returns>
		public int Delete(IEnumerable<MischgruppePoco> pocos)
		{
			// Counts only pocos whose Id actually deleted a row.
			int result = 0;
			string sql = @"Delete From [Mischgruppe]
  Where [Id]=?";
			using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
			{
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
				cmd.Parameters["[Id]"].Value = poco.Id;
				
					if (cmd.ExecuteNonQuery() > 0) result++;
				}


			} // using-Block
			return result;
		}

        /// <summary>
        /// No WHERE clause: every row of the table is removed in one statement.
        /// </summary>
        public void DeleteAll()
        {
            string sql = @"Delete From [Mischgruppe]";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
                return;
            } // using-Block
        } // DeleteAll

		/// <summary>
		/// Hook for relation post-processing; it passes the list back as it came in.
		/// </summary>
		private List<MischgruppePoco> ReadAllFromCmdPostProcessRelations(List<MischgruppePoco> result, bool includeRelations)
		{
			return result;
		} // ReadAllFromCmdPostProcessRelations

        /// <summary>
        /// Writes only the Ekf column, leaving all other columns of each row untouched; the return
        /// value counts pocos that matched a row.
        /// </summary>
        public int UpdateEkf(IEnumerable<MischgruppePoco> pocos)
        {
            int result = 0;
            string sql = @"Update [Mischgruppe] Set [Ekf]=?
  Where [Id]=?";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                cmd.Parameters.Add(new OleDbParameter("[Ekf]", OleDbType.Decimal, 38) { Precision = 38, Scale = 15 });
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Ekf]"].Value = poco.Ekf ?? (object)DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;
                    if (cmd.ExecuteNonQuery() > 0) result++;
                }
            } // using-Block
            return result;
        } // UpdateEkf

        /// <summary>
        /// Deletes every row tied to the session in one statement and returns the total rows
        /// removed, e.g. 3 if three groups referenced it.
        /// </summary>
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            int result = 0;
            string sql = @"Delete From [Mischgruppe]
  Where [ZuAktionenSession_Id]=?";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sql))
            {
                // AddWithValue infers the OLE DB type from the int Id; a null foreignKey throws
                // here before any SQL runs.
                cmd.Parameters.AddWithValue("[ZuAktionenSession_Id]", foreignKey.Id);
                cmd.CommandType = CommandType.Text;
                result = cmd.ExecuteNonQuery();
            } // using-Block
            return result;
        } // DeleteByFKeyZuAktionenSession

        /// <summary>
        /// Maps each column to its reader position; null means the column is not part of the query
        /// and is not read.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? ZuKontrakt_Id;
            public int? Bezeichnung;
            public int? GueltigVon;
            public int? GueltigBis;
            public int? Ekf;
            public int? ZuAktionenSession_Id;
            /// <summary>
            /// Max over nullable ints ignores nulls and is null only when all are null, giving -1;
            /// the default map yields 6.
            /// </summary>
            public int MaxOrdinal => new[] { Id, ZuKontrakt_Id, Bezeichnung, GueltigVon, GueltigBis, Ekf, ZuAktionenSession_Id }.Max() ?? -1;
            /// <summary>
            /// With the default map this is 0, and -1 when no column is selected.
            /// </summary>
            public int MinOrdinal => new[] { Id, ZuKontrakt_Id, Bezeichnung, GueltigVon, GueltigBis, Ekf, ZuAktionenSession_Id }.Min() ?? -1;
        }
    }
}
