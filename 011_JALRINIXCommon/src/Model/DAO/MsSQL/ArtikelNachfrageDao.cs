/*
 * Maps rows of the ArtikelNachfrage table to ArtikelNachfragePoco objects and back through OLE DB
 * commands taken from the injected command factory. Reads build a SELECT from column and table
 * text, run it through ReadAllFromCmd, which turns each row into a poco by column ordinals, and
 * return the list. Writes bind poco fields to positional ? parameters; insert reads back the
 * generated Id, and the batch variants prepare one command and rebind it per poco. The qualifier,
 * joined strings and ordinals are set once at construction and shared by every query.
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
using Unity;
using IDbCommand = Obleza.DB.IDbCommand;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    ///<summary>DataAccessObject für die Tabelle "ArtikelNachfrage".</summary>
    /// <seealso cref="ArtikelNachfragePoco"/>
    public sealed class ArtikelNachfrageDao : DaoBaseRange<ArtikelNachfragePoco, ArtikelNachfrageDao.ColumnOrdinals>, IArtikelNachfrageDao
    {
        #region Fields

        ///<summary>Name der Datenbank-Tabelle als SQL-Statement.</summary>
        private const string _table = "[ArtikelNachfrage]";

        ///<summary>Qualifier des Tabellennamens der SQL-SELECT-Abfragen. (siehe overrides)</summary>
        private readonly string _tableQualifier;

        ///<summary>Mit Join-Tabellen ergänzte Bezeichner der Tabellen für die Datenabfrage als SQL-Statement (ohne vorangestelltem "Select"). (siehe overrides)</summary>
        private readonly string _joinedSelectTables;

        ///<summary>SQL-Bezeichner für die von SELECT-Abfragen abgefragten Spalten der Datenbank-Tabelle. (siehe overrides)</summary>
        private const string _defaultSelectColumns = "[Id], [Datum], [Menge], [Kunde], [Bemerkung], [Kopf_Id]";

        ///<summary>Mit Join-Tabellen ergänzte Bezeichner der Spalten für die von SELECT-Abfragen abgefragten Spalten der Datenbank-Tabelle. (siehe overrides)</summary>
        private readonly string _joinedSelectColumns;

        ///<summary>Höchste Ordinal-Wert der gelesenen Spalten bei einer JOIN-Abfrage. (siehe overrides)</summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        ///<summary>Mögliche Anzahl der zu verwendenden Ergebnisse im Default-Range-Select.</summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary>Factory für die Erstellung von ODBC-Commands.</summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;
        #endregion


        #region Overrides

        /*Primitive Typen sind als string bzw. als interpolierter string includiert.*/
        public override string Table
            => ArtikelNachfrageDao._table;
        /// <summary>
        /// Returns the alias "an" set in the constructor; FindOneByKey and FindByFKeyKopf prefix
        /// their WHERE columns with it, so it must match the alias in JoinedSelectTables.
        /// </summary>
        public override string TableQualifier
            => _tableQualifier;
        public override string JoinedSelectTables
            => _joinedSelectTables;
        public override string DefaultSelectColumns
            => _defaultSelectColumns;
        public override string JoinedSelectColumns
            => _joinedSelectColumns;
        #endregion
        #region Parameter för kolumner

        /// <summary>
        /// Static helpers that add a parameter typed like the matching column, named after the
        /// column unless paramName is given; the types and sizes match those used inline by Insert
        /// and Update. Because OLE DB binds ? placeholders by position, the name only serves
        /// lookups in the collection.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        internal static OleDbParameter AddDatum(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Datum]", OleDbType.Date);
        /// <summary>
        /// Menge is declared as a decimal with precision 15 and scale 2.
        /// </summary>
        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        /// <summary>
        /// Kunde and Bemerkung are Unicode strings of up to 40 characters.
        /// </summary>
        internal static OleDbParameter AddKunde(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Kunde]", OleDbType.VarWChar, 40);
        internal static OleDbParameter AddBemerkung(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Bemerkung]", OleDbType.VarWChar, 40);
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
            => dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        public override ColumnOrdinals DefaultSelectOrdinals
            => _defaultSelectColumnsOrdinals;
        /// <summary>
        /// Derived from the default ordinals: the highest of 0 to 5 gives 5.
        /// </summary>
        public override int DefaultSelectMaxOrdinal
            => _defaultSelectColumnsOrdinals.MaxOrdinal;
        /// <summary>
        /// Filled by GetJoinedOrdinals in the constructor; with the default ordinals it equals
        /// DefaultSelectMaxOrdinal, 5.
        /// </summary>
        public override int DefaultJoinedSelectMaxOrdinal
            => _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Möglicher Zusatz zum Auslesen der per Join abgefragten Relationen.
        /// </summary>
        public Action<OleDbDataReader, ArtikelNachfragePoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Default positions of the six columns in a SELECT result; they follow the order in
        /// _defaultSelectColumns, so both must change together. As a field initializer it is set
        /// before the constructor body, which reads it through DefaultSelectOrdinals.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
            new ColumnOrdinals()
            {
                Id = 0,
                Datum = 1,
                Menge = 2,
                Kunde = 3,
                Bemerkung = 4,
                Kopf_Id = 5,
            };
        #endregion
        /// <summary>
        /// Throws ArgumentNullException for a null factory; every command of this class comes from
        /// it.
        /// </summary>
        public ArtikelNachfrageDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            
			// The qualifier is set first, because the next two lines read it through
			// TableQualifier and _tableQualifier.
			_tableQualifier = string.Intern("an");
			// Yields "[ArtikelNachfrage] an", the FROM text for joined reads.
			_joinedSelectTables = string.Intern($"{Table} {TableQualifier}");
			// Prefixing every "[" turns "[Id], [Datum], ..." into "an.[Id], an.[Datum], ...,
			// an.[Kopf_Id]", so each column refers to the an alias.
			_joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", _tableQualifier + ".["));
			// Only the out value is used here; it fixes _defaultJoinedSelectMaxOrdinal at 5.
			GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            /*Keine JoinedSelectRelated Zusätze.*/
            JoinedSelectReading = null;
        }
		/// <summary>
		/// Returns null, so no offset for joined relation columns exists, and reports the highest
		/// given ordinal through maxOrdinal; includeRelations is not consulted.
		/// </summary>
		private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
		{
			IntPtr? result = null;
			maxOrdinal = ordinals.MaxOrdinal;
			return result;
		}
        #region IDaoBase
        /// <summary>
        /// Reads every row of the table; includeRelations chooses the column and table text through
        /// SelectColumns and SelectTables.
        /// </summary>
        protected override ICollection<ArtikelNachfragePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                          $"Select {SelectColumns(includeRelations)}"
                        + $" From {SelectTables(includeRelations)}"))
                return ReadAllFromCmd(cmd, includeRelations);
        }

        /// <summary>
        /// Looks up one row by poco.Id, the only field of the argument that is used.
        /// SingleOrDefault gives null when no row matches and throws InvalidOperationException when
        /// more than one does.
        /// </summary>
        public override ArtikelNachfragePoco FindOneByKey(ArtikelNachfragePoco poco, bool includeRelations = true)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand(
                          $"Select {SelectColumns(includeRelations)}"
                        + $" From {SelectTables(includeRelations)}"
                        + $"\r\n Where {_tableQualifier}.[Id]=?" ))
            {
                cmd.Parameters
                       .Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Splits the keys into groups of 500, yet still runs one FindOneByKey query per key, so n
        /// keys cost n queries. Results keep the input order, and a key with no row adds a null
        /// entry.
        /// </summary>
        protected override ICollection<ArtikelNachfragePoco> DoFindByKey(IEnumerable<ArtikelNachfragePoco> primaryKeys, bool includeRelations)
        {
            var list = new List<ArtikelNachfragePoco>();
            foreach(var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var primKey in batch)
                {
                    list.Add(FindOneByKey(primKey, includeRelations));
                }
            }
            return list;
        }
        #endregion
        #region IUd_1nCollectionParentDao
        #region Methoden IF (da Kopf==FKey ist)

        /// <summary>
        /// Returns all rows whose Kopf_Id equals foreignKey.Id; the key is carried through a query
        /// poco whose Kopf is the given header.
        /// </summary>
        public ICollection<ArtikelNachfragePoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations)
        {
            var query = new ArtikelNachfragePoco() { Kopf = foreignKey };

            using (var cmd = _cmdFactory.CreateOleDbCommand(
                          $"Select {SelectColumns(includeRelations)}"
                        + $" From {SelectTables(includeRelations)}"
                        + $"\r\n Where {_tableQualifier}.[Kopf_Id]=?"))
            {
                // A null foreignKey leaves Kopf null, so the parameter is bound as DBNull.
                cmd.Parameters
                       .Add("[Kopf_Id]", OleDbType.Integer).Value = (object)query.Kopf?.Id ?? DBNull.Value;
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        #endregion
        #endregion
        #region ADO.NET-Privatmembers

        #region ReadAllFromCmd
        /// <summary>
        /// Runs the command and maps each row: ReaderToPoco fills the base columns by ordinal,
        /// JoinedSelectReading would read joined columns when relations are requested and join
        /// offsets exist, and readCustomColumns receives the highest ordinal so it can read columns
        /// after it. Rows for which the mapper returns null are skipped.
        /// </summary>
        protected override List<ArtikelNachfragePoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, ArtikelNachfragePoco, int> readCustomColumns = null)
        {
            var list = new List<ArtikelNachfragePoco>();
			
            using (OleDbDataReader reader = cmd.ExecuteReader())
            {
				// maxOrdinalOffset is the highest used ordinal, 5 with the defaults; joinedIndizes
				// is null, so the JoinedSelectReading call below is not taken.
				IntPtr? joinedIndizes = GetJoinedOrdinals(includeRelations, ordinals, out var maxOrdinalOffset);
				while (reader.Read())
				{
					ArtikelNachfragePoco poco = ReaderToPoco(reader, includeRelations, ordinals);
					if (poco != null)
					{
						if(includeRelations && joinedIndizes.HasValue)
							JoinedSelectReading(reader, poco, joinedIndizes.Value);

						// With the default ordinals a custom column selected after the six
						// defaults sits at index 6, one past the 5 passed in.
						readCustomColumns?.Invoke(reader, poco, maxOrdinalOffset);

						list.Add(poco);
					}
				}
                
			}
            // Returns the list unchanged, as the post-processing step does no work on relations.
            return ReadAllFromCmdPostProcessRelations(list, includeRelations);
        }
        #endregion

        #region ReaderToPoco
        /// <summary>
        /// Aus der reader Spalte kann ein C#-WertTyp bereitgestellt werden (ggf. <see cref="System.Data.SqlTypes.INullable"/> bzw. <see cref="System.Nullable{T}"/>).
        /// </summary>
        protected override ArtikelNachfragePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals )
        {
            // Each poco starts with a key-only Kopf stub so the Kopf_Id value can be kept in
            // Kopf.Id without loading the header row.
            var kunde = new ArtikelNachfragePoco();
            kunde.Kopf = new RueckstandKopfPoco() { IsKeyOnly = true };

            // A column is read only when its ordinal is set, so a caller can map a partial SELECT
            // by leaving ordinals null.
            if (ordinals.Id != null)
                kunde.Id //[NN]
                       = reader.GetFieldValue<int>(ordinals.Id.GetValueOrDefault());
            // Id and Menge, marked [NN], are read with GetFieldValue without a DBNull check, while
            // Datum, Kunde and Bemerkung go through CheckForDBNull into values that may be null.
            if (ordinals.Datum != null)
                kunde.Datum
                       = reader.CheckForDBNull<DateTime?>(ordinals.Datum.GetValueOrDefault());
            if (ordinals.Menge != null)
                kunde.Menge //[NN]
                       = reader.GetFieldValue<Decimal>(ordinals.Menge.GetValueOrDefault());
            if (ordinals.Kunde != null)
                kunde.Kunde
                       = reader.CheckForDBNull<String>(ordinals.Kunde.GetValueOrDefault());
            if (ordinals.Bemerkung != null)
                kunde.Bemerkung
                       = reader.CheckForDBNull<String>(ordinals.Bemerkung.GetValueOrDefault());
            // kunde.Kopf is never null here, so the check depends only on the ordinal. A Kopf_Id
            // of 17 becomes Kopf.Id = 17; a DBNull Kopf_Id sets Kopf to null. If Kopf_Id is not
            // selected, the key-only stub stays with its default Id.
            if (ordinals.Kopf_Id != null && kunde.Kopf != null)/*Kopf==Key*/
            {
                if (reader.GetValue(ordinals.Kopf_Id.GetValueOrDefault()) is object objkopf_id && objkopf_id != DBNull.Value)
                    kunde.Kopf.Id //[NN]
                           = (int)objkopf_id;
                else kunde.Kopf = null;
            }
            return kunde;
        }
        #endregion
        #region Insert
        /// <summary>
        /// Inserts one row and writes the generated key back: OUTPUT INSERTED.[Id] makes SQL Server
        /// return the new Id as a one-column result, so it is read through a data reader rather
        /// than ExecuteNonQuery. Id itself is not sent.
        /// </summary>
        public void Insert(ArtikelNachfragePoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 "Insert into [ArtikelNachfrage]([Datum], [Menge], [Kunde], [Bemerkung], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
            {
				// Parameters are added in the order of the ? placeholders, since OLE DB binds by
				// position; null values are sent as DBNull.
				cmd.Parameters
				   .Add("[Datum]", OleDbType.Date).Value = (object)poco.Datum ?? DBNull.Value;
				// Menge is not nullable and is bound directly.
				cmd.Parameters
				   .Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = poco.Menge, Precision = 15, Scale = 2 });
				cmd.Parameters
				   .Add("[Kunde]", OleDbType.VarWChar, 40).Value = (object)poco.Kunde ?? DBNull.Value;
				cmd.Parameters
				   .Add("[Bemerkung]", OleDbType.VarWChar, 40).Value = (object)poco.Bemerkung ?? DBNull.Value;
				cmd.Parameters
				   .Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				using (OleDbDataReader reader = cmd.ExecuteReader())
				{
					reader.Read();
					poco.Id = reader.GetInt32(0);
				}
			}
        }
        /// <summary>
        /// Prepares the command once and rebinds its values for each poco, running one insert per
        /// poco and storing each new Id back. Returns the number of pocos inserted; an empty
        /// sequence gives 0.
        /// </summary>
        public int Insert(IEnumerable<ArtikelNachfragePoco> pocos)
        {
            int anzahl = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 "Insert into [ArtikelNachfrage]([Datum], [Menge], [Kunde], [Bemerkung], [Kopf_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?)"))
            {
				cmd.Parameters
				   .Add("[Datum]", OleDbType.Date);
				cmd.Parameters
				   .Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters
				   .Add("[Kunde]", OleDbType.VarWChar, 40);
				cmd.Parameters
				   .Add("[Bemerkung]", OleDbType.VarWChar, 40);
				cmd.Parameters
				   .Add("[Kopf_Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					// Values are set by the names given when the parameters were added; their
					// positions stay fixed.
					cmd.Parameters["[Datum]"].Value = (object)poco.Datum ?? DBNull.Value;
					cmd.Parameters["[Menge]"].Value = poco.Menge;
					cmd.Parameters["[Kunde]"].Value = (object)poco.Kunde ?? DBNull.Value;
					cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
					cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;

					using (OleDbDataReader reader = cmd.ExecuteReader())
					{
						reader.Read();
						poco.Id = reader.GetInt32(0);
					}
					anzahl++;
				}
			}
            return anzahl;
        }
        #endregion
        #region Update
        /// <summary>
        /// Overwrites all five data columns of the row with poco.Id and returns true when at least
        /// one row was affected, false when no row has that Id.
        /// </summary>
        public bool Update(ArtikelNachfragePoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 @"Update [ArtikelNachfrage] Set [Datum]=?, [Menge]=?, [Kunde]=?, [Bemerkung]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
				cmd.Parameters
				   .Add("[Datum]", OleDbType.Date).Value = (object)poco.Datum ?? DBNull.Value;
				cmd.Parameters
				   .Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Value = poco.Menge, Precision = 15, Scale = 2 });
				cmd.Parameters
				   .Add("[Kunde]", OleDbType.VarWChar, 40).Value = (object)poco.Kunde ?? DBNull.Value;
				cmd.Parameters
				   .Add("[Bemerkung]", OleDbType.VarWChar, 40).Value = (object)poco.Bemerkung ?? DBNull.Value;
				cmd.Parameters
				   .Add("[Kopf_Id]", OleDbType.Integer).Value = (object)poco.Kopf?.Id ?? DBNull.Value;
				// Id is added last because its ? comes last, in the WHERE clause.
				cmd.Parameters
				   .Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return cmd.ExecuteNonQuery() > 0;

			}
        }

        /// <summary>
        /// Uses the same rebinding scheme as the batch insert, but counts only pocos whose update
        /// affected a row, so Ids without a row lower the total.
        /// </summary>
        public int Update(IEnumerable<ArtikelNachfragePoco> pocos)
        {
            int anzahl = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 @"Update [ArtikelNachfrage] Set [Datum]=?, [Menge]=?, [Kunde]=?, [Bemerkung]=?, [Kopf_Id]=?
  Where [Id]=?"))
            {
				cmd.Parameters
				   .Add("[Datum]", OleDbType.Date);
				cmd.Parameters
				   .Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
				cmd.Parameters
				   .Add("[Kunde]", OleDbType.VarWChar, 40);
				cmd.Parameters
				   .Add("[Bemerkung]", OleDbType.VarWChar, 40);
				cmd.Parameters
				   .Add("[Kopf_Id]", OleDbType.Integer);
				cmd.Parameters
				   .Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Datum]"].Value = (object)poco.Datum ?? DBNull.Value;
					cmd.Parameters["[Menge]"].Value = poco.Menge;
					cmd.Parameters["[Kunde]"].Value = (object)poco.Kunde ?? DBNull.Value;
					cmd.Parameters["[Bemerkung]"].Value = (object)poco.Bemerkung ?? DBNull.Value;
					cmd.Parameters["[Kopf_Id]"].Value = (object)poco.Kopf?.Id ?? DBNull.Value;
					cmd.Parameters["[Id]"].Value = poco.Id;

					if (cmd.ExecuteNonQuery() > 0)
						anzahl++;
				}

			}
            return anzahl;
        }
        #endregion
        #region Delete
        /// <summary>
        /// Deletes the row with poco.Id; a missing row is not reported because the affected count
        /// is ignored.
        /// </summary>
        public void Delete(ArtikelNachfragePoco poco)
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 @"Delete From [ArtikelNachfrage]
  Where [Id]=?"))
            {
				cmd.Parameters
				   .Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();

			}
        }

        /// <summary>
        /// Returns how many of the given Ids matched a row; a duplicate Id counts once, since its
        /// second delete finds nothing.
        /// </summary>
        public int Delete(IEnumerable<ArtikelNachfragePoco> pocos)
        {
            int anzahl = 0;
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 @"Delete From [ArtikelNachfrage]
  Where [Id]=?"))
            {
				cmd.Parameters
				   .Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach (var poco in pocos)
				{
					cmd.Parameters["[Id]"].Value = poco.Id;

					if (cmd.ExecuteNonQuery() > 0)
						anzahl++;
				}

			}
            return anzahl;
        }
        #endregion
        #region DeleteAll
        /// <summary>
        /// Removes every row of the table, with no filter.
        /// </summary>
        public void DeleteAll()
        {
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand(
                 "Delete From [ArtikelNachfrage]"))
            {
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
        }
        #endregion
        #endregion

        #region Reopen & Virtuals

		
		/// <summary>
		/// Ermöglicht ein Postprocessing für Relations.
		/// </summary>
		private List<ArtikelNachfragePoco> ReadAllFromCmdPostProcessRelations(List<ArtikelNachfragePoco> result, bool includeRelations)
		{

			// Returns the list unchanged; no relation post-processing is done.
			return result;
        }
        #endregion


		#region Reopen Overrides


		/*ODBC-ColumnIndize der abgefragten Spalten*/
		public struct ColumnOrdinals
		{
		  /// <summary>
		  /// Each field holds the column index in the reader, or null when the column is not
		  /// selected.
		  /// </summary>
		  public int? Id;
		  public int? Datum;
		  public int? Menge;
		  public int? Kunde;
		  public int? Bemerkung;
		  public int? Kopf_Id;
		
		  /// <summary>
		  /// Max and Min on nullable ints skip nulls: with only Id=0 and Menge=2 set, MaxOrdinal is
		  /// 2 and MinOrdinal 0; with all null both fall back to -1.
		  /// </summary>
		  public int MaxOrdinal  => new int?[] {Id, Datum, Menge, Kunde, Bemerkung, Kopf_Id}
											.Max()?? -1;
		  public int MinOrdinal  => new int?[] {Id, Datum, Menge, Kunde, Bemerkung, Kopf_Id}
											.Min()?? -1;
		
		}
		#endregion
	}
}
