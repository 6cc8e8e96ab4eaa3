/*
 * Maps rows of the [EinstellungenAktionen] table to EinstellungenAktionenPoco objects and writes
 * them back through OleDb commands created by one injected command factory. Reads build a Select
 * over a fixed list of ten columns with the table aliased as a, and fill each poco by column
 * position through a ColumnOrdinals struct, where a null ordinal means that column is not read.
 * Writes use positional ? placeholders, so parameters are added in exactly the order the
 * placeholders appear. The batch variants prepare one command, rebind its values for each poco and
 * count the rows the database reports as affected.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;

using QUAVABEX.Collections;

using Obleza.DB;
using Obleza.DB.DAO;

using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    /// <summary>
    /// Sealed DAO for one table keyed by the integer [Id]; all nine other columns are decimals
    /// stored with precision 15 and scale 3.
    /// </summary>
    public sealed class EinstellungenAktionenDao
        : DaoBaseRange<EinstellungenAktionenPoco, EinstellungenAktionenDao.ColumnOrdinals>
        , IEinstellungenAktionenDao
    {
        /// <summary>
        /// Bracketed table name; the Select builders, FindOneByKey and every write command use this
        /// same name.
        /// </summary>
        const string _table = "[EinstellungenAktionen]";
        private readonly string _tableQualifier;
        private readonly string _joinedSelectTables;
        /// <summary>
        /// Column order here must match _defaultSelectColumnsOrdinals, because rows are read by
        /// position: [Id] is ordinal 0 and [FiktiveLagerreichweite] is ordinal 9.
        /// </summary>
        const string _defaultSelectColumns = "[Id], [RSG], [RSE], [EWG], [EWE], [LRG], [LRE], [Absatzsteigerungsfaktor], [Bevorratungszeit], [FiktiveLagerreichweite]";
        /// <summary>
        /// Same list with every column prefixed by the alias, built in the constructor, e.g.
        /// "a.[Id], a.[RSG], ...".
        /// </summary>
        private readonly string _joinedSelectColumns;
        /// <summary>
        /// Filled once in the constructor through the out parameter of GetJoinedOrdinals; with the
        /// default ordinals it becomes 9.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;
        /// <summary>
        /// Number of keys DoFindByKey takes from the input per batch.
        /// </summary>
        private const int _findByKeyBatchSize = 500;

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

		public override string Table { get { return _table; } }
		public override string TableQualifier { get { return _tableQualifier; } }
        public override string JoinedSelectTables { get { return _joinedSelectTables; } }
		public override string DefaultSelectColumns { get { return _defaultSelectColumns; } }
		public override string JoinedSelectColumns { get { return _joinedSelectColumns; } }

        /// <summary>
        /// Each Add helper appends a parameter named either after its column or after the caller's
        /// paramName, and returns it so the caller can set Value; the caller must add them in
        /// placeholder order, because OleDb binds by position, not by name.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer); }
        /// <summary>
        /// Decimal parameters declare precision 15 and scale 3, which allows up to 12 digits before
        /// the decimal point and 3 after it.
        /// </summary>
        internal static OleDbParameter AddRSG(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[RSG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddRSE(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[RSE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddEWG(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EWG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddEWE(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[EWE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddLRG(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[LRG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddLRE(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[LRE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddAbsatzsteigerungsfaktor(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[Absatzsteigerungsfaktor]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddBevorratungszeit(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[Bevorratungszeit]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }
        internal static OleDbParameter AddFiktiveLagerreichweite(OleDbParameterCollection dbParams, string paramName = null)
        { return dbParams.Add(new OleDbParameter(paramName ?? "[FiktiveLagerreichweite]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 }); }

        /// <summary>
        /// Positions of each column in _defaultSelectColumns; a reader that gets these ordinals
        /// reads all ten columns, from index 0 to index 9.
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
        {
            Id = 0,
            RSG = 1,
            RSE = 2,
            EWG = 3,
            EWE = 4,
            LRG = 5,
            LRE = 6,
            Absatzsteigerungsfaktor = 7,
            Bevorratungszeit = 8,
            FiktiveLagerreichweite = 9,
        };
        public override ColumnOrdinals DefaultSelectOrdinals { get { return _defaultSelectColumnsOrdinals; } }
    	/// <summary>
    	/// Highest ordinal among the set ordinals, 9 for the default set; ColumnOrdinals.MaxOrdinal
    	/// returns -1 when no ordinal is set.
    	/// </summary>
    	public override int DefaultSelectMaxOrdinal { get { return _defaultSelectColumnsOrdinals.MaxOrdinal; } }
        public override int DefaultJoinedSelectMaxOrdinal { get { return _defaultJoinedSelectMaxOrdinal; } }
        /// <summary>
        /// Callback for reading columns from joined tables; it receives the reader, the poco being
        /// filled and the position returned by GetJoinedOrdinals.
        /// </summary>
        public Action<OleDbDataReader, EinstellungenAktionenPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// The factory is the only source of commands for every read and write in this class, so it
        /// is required.
        /// </summary>
        public EinstellungenAktionenDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
			if(oleDbCmdFactory == null) { throw new ArgumentNullException("oleDbCmdFactory"); }
            _cmdFactory = oleDbCmdFactory;

            // The qualifier must be assigned first, because the next two lines read it through the
            // TableQualifier property; without it they would build "[EinstellungenAktionen] " and
            // unqualified column names.
            _tableQualifier = "a";
            // Yields "[EinstellungenAktionen] a", so Where clauses can refer to a.[Id].
            _joinedSelectTables = Table + " " + TableQualifier;
            // Replacing every "[" with "a.[" qualifies each column in one pass, which works only
            // because no column name contains another "[".
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");
            // Called only for its out value; includeRelations is true here, but the returned
            // position is discarded.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);
            JoinedSelectReading = null;
        }
        /// <summary>
        /// Reports through maxOrdinal the last ordinal used by the given columns, so custom columns
        /// can start after it; with the default ordinals maxOrdinal is 9.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;
            // A null result tells ReadAllFromCmd that there are no joined columns to read.
            return null;
        }

        /// <summary>
        /// SelectColumns and SelectTables choose the column and table text for includeRelations;
        /// the query has no Where clause, so it returns every row.
        /// </summary>
        protected override ICollection<EinstellungenAktionenPoco> DoReadAll(bool includeRelations)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)
			)) {
                return ReadAllFromCmd(cmd, includeRelations);
			}
		}

		/// <summary>
		/// Looks up a row by poco.Id alone; the other fields of the passed poco are not used.
		/// </summary>
		public override EinstellungenAktionenPoco FindOneByKey(EinstellungenAktionenPoco poco, bool includeRelations = true)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand(
                "Select " + SelectColumns(includeRelations) + " From " + SelectTables(includeRelations)
                + "\r\n Where " + TableQualifier + ".[Id]=?"
			)) {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault returns null when no row matches and throws when more than one
                // row has the same Id.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
			}
		}

		/// <summary>
		/// Result order follows the input order, and the result has one entry for each key,
		/// including a null entry for each key that has no row.
		/// </summary>
		protected override ICollection<EinstellungenAktionenPoco> DoFindByKey(IEnumerable<EinstellungenAktionenPoco> primaryKeys, bool includeRelations)
		{
			var result = new List<EinstellungenAktionenPoco>();
			// Batching limits how many keys are taken at a time, but each key still runs its own
			// query; 1200 keys give batches of 500, 500 and 200 and 1200 queries in all.
			foreach(var batch in primaryKeys.Batch(_findByKeyBatchSize)) {
				foreach(var pk in batch) {
					result.Add(FindOneByKey(pk, includeRelations));
				}
			}
			return result;
		}

		/// <summary>
		/// Runs the command and turns every row into a poco using the given ordinals;
		/// readCustomColumns lets a caller read extra columns of the same row.
		/// </summary>
		protected override List<EinstellungenAktionenPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals, Action<OleDbDataReader, EinstellungenAktionenPoco, int> readCustomColumns = null)
		{
			var result = new List<EinstellungenAktionenPoco>();
			using(var reader = cmd.ExecuteReader()) {
                IntPtr? ordinalJoined;
                int ordinalMaxCustom;
                // ordinalMaxCustom receives the highest known ordinal, e.g. 9 for the default set,
                // so a custom reader finds its own columns at index 10 and above.
                ordinalJoined = GetJoinedOrdinals(includeRelations, ordinals, out ordinalMaxCustom);

				while(reader.Read()) {
                    // A null poco skips the whole row: no joined or custom reading takes place,
                    // and nothing is added.
                    var r = ReaderToPoco(reader, includeRelations, ordinals);
                    if(r != null) {
                        // Joined columns are read only when relations are wanted and
                        // GetJoinedOrdinals returned a position.
                        if(includeRelations && ordinalJoined.HasValue) { JoinedSelectReading(reader, r, ordinalJoined.Value); }
                        if(readCustomColumns != null) { readCustomColumns(reader, r, ordinalMaxCustom); }
                        result.Add(r);
                    }
				}
			}
			// The reader is disposed before the list is passed on for relation post-processing.
			return ReadAllFromCmdPostProcessRelations(result, includeRelations);
		}

        /// <summary>
        /// Sets only the fields whose ordinal is set and leaves the others at their default values;
        /// GetFieldValue throws when the value is a database NULL.
        /// </summary>
        protected override EinstellungenAktionenPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var result = new EinstellungenAktionenPoco();

            if (ordinals.Id != null) { result.Id = reader.GetFieldValue<int>(ordinals.Id.Value); }

            if (ordinals.RSG != null) { result.RSG = reader.GetFieldValue<decimal>(ordinals.RSG.Value); }
            if (ordinals.RSE != null) { result.RSE = reader.GetFieldValue<decimal>(ordinals.RSE.Value); }
            if (ordinals.EWG != null) { result.EWG = reader.GetFieldValue<decimal>(ordinals.EWG.Value); }
            if (ordinals.EWE != null) { result.EWE = reader.GetFieldValue<decimal>(ordinals.EWE.Value); }
            if (ordinals.LRG != null) { result.LRG = reader.GetFieldValue<decimal>(ordinals.LRG.Value); }
            if (ordinals.LRE != null) { result.LRE = reader.GetFieldValue<decimal>(ordinals.LRE.Value); }
            if (ordinals.Absatzsteigerungsfaktor != null) { result.Absatzsteigerungsfaktor = reader.GetFieldValue<decimal>(ordinals.Absatzsteigerungsfaktor.Value); }
            if (ordinals.Bevorratungszeit != null) { result.Bevorratungszeit = reader.GetFieldValue<decimal>(ordinals.Bevorratungszeit.Value); }
            if (ordinals.FiktiveLagerreichweite != null) { result.FiktiveLagerreichweite = reader.GetFieldValue<decimal>(ordinals.FiktiveLagerreichweite.Value); }

            return result;
        }

#pragma warning restore 1591

		// CRUD
		public void Insert(EinstellungenAktionenPoco poco)
		{
			// The ten placeholders are matched to parameters by position, so the parameters below
			// must follow the order of the column list in the SQL.
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [EinstellungenAktionen]([Id], [RSG], [RSE], [EWG], [EWE], [LRG], [LRE], [Absatzsteigerungsfaktor], [Bevorratungszeit], [FiktiveLagerreichweite]) Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)")) {
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.Parameters.Add(new OleDbParameter("[RSG]", OleDbType.Decimal, 15) { Value = poco.RSG, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[RSE]", OleDbType.Decimal, 15) { Value = poco.RSE, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[EWG]", OleDbType.Decimal, 15) { Value = poco.EWG, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[EWE]", OleDbType.Decimal, 15) { Value = poco.EWE, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[LRG]", OleDbType.Decimal, 15) { Value = poco.LRG, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[LRE]", OleDbType.Decimal, 15) { Value = poco.LRE, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[Absatzsteigerungsfaktor]", OleDbType.Decimal, 15) { Value = poco.Absatzsteigerungsfaktor, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[Bevorratungszeit]", OleDbType.Decimal, 15) { Value = poco.Bevorratungszeit, Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[FiktiveLagerreichweite]", OleDbType.Decimal, 15) { Value = poco.FiktiveLagerreichweite, Precision = 15, Scale = 3 });
				cmd.CommandType = CommandType.Text;
				// Prepare is called after every parameter has a type, precision and scale, because
				// the statement is compiled against those declarations.
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Prepares the Insert once and reruns it for each poco; returns how many executions
		/// reported at least one affected row, and 0 for an empty sequence.
		/// </summary>
		public int Insert(IEnumerable<EinstellungenAktionenPoco> pocos)
		{
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [EinstellungenAktionen]([Id], [RSG], [RSE], [EWG], [EWE], [LRG], [LRE], [Absatzsteigerungsfaktor], [Bevorratungszeit], [FiktiveLagerreichweite]) Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)")) {
				// Parameters are created here without values; the loop sets their Value by name on
				// each pass.
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.Parameters.Add(new OleDbParameter("[RSG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[RSE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[EWG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[EWE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[LRG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[LRE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[Absatzsteigerungsfaktor]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[Bevorratungszeit]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.Parameters.Add(new OleDbParameter("[FiktiveLagerreichweite]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(var poco in pocos) {
					cmd.Parameters["[Id]"].Value = poco.Id;
					cmd.Parameters["[RSG]"].Value = poco.RSG;
					cmd.Parameters["[RSE]"].Value = poco.RSE;
					cmd.Parameters["[EWG]"].Value = poco.EWG;
					cmd.Parameters["[EWE]"].Value = poco.EWE;
					cmd.Parameters["[LRG]"].Value = poco.LRG;
					cmd.Parameters["[LRE]"].Value = poco.LRE;
					cmd.Parameters["[Absatzsteigerungsfaktor]"].Value = poco.Absatzsteigerungsfaktor;
					cmd.Parameters["[Bevorratungszeit]"].Value = poco.Bevorratungszeit;
					cmd.Parameters["[FiktiveLagerreichweite]"].Value = poco.FiktiveLagerreichweite;
                    // An exception on any row ends the loop, and rows already inserted stay in the
                    // table.
                    if(cmd.ExecuteNonQuery() > 0) { ++result; }
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true when at least one row with poco.Id was changed, so false means no row has
		/// that Id.
		/// </summary>
		public bool Update(EinstellungenAktionenPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Update [EinstellungenAktionen] Set [RSG]=?, [RSE]=?, [EWG]=?, [EWE]=?, [LRG]=?, [LRE]=?, [Absatzsteigerungsfaktor]=?, [Bevorratungszeit]=?, [FiktiveLagerreichweite]=?\r\n  Where [Id]=?")) {
                cmd.Parameters.Add(new OleDbParameter("[RSG]", OleDbType.Decimal, 15) { Value = poco.RSG, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[RSE]", OleDbType.Decimal, 15) { Value = poco.RSE, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[EWG]", OleDbType.Decimal, 15) { Value = poco.EWG, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[EWE]", OleDbType.Decimal, 15) { Value = poco.EWE, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[LRG]", OleDbType.Decimal, 15) { Value = poco.LRG, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[LRE]", OleDbType.Decimal, 15) { Value = poco.LRE, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[Absatzsteigerungsfaktor]", OleDbType.Decimal, 15) { Value = poco.Absatzsteigerungsfaktor, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[Bevorratungszeit]", OleDbType.Decimal, 15) { Value = poco.Bevorratungszeit, Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[FiktiveLagerreichweite]", OleDbType.Decimal, 15) { Value = poco.FiktiveLagerreichweite, Precision = 15, Scale = 3 });
                // [Id] is added last because its placeholder sits in the Where clause, after the
                // nine Set placeholders.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				return cmd.ExecuteNonQuery() > 0;
			}
		}
		/// <summary>
		/// Batch form of Update that shares one prepared command; the result counts only the pocos
		/// whose Id matched a row.
		/// </summary>
		public int Update(IEnumerable<EinstellungenAktionenPoco> pocos)
		{
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Update [EinstellungenAktionen] Set [RSG]=?, [RSE]=?, [EWG]=?, [EWE]=?, [LRG]=?, [LRE]=?, [Absatzsteigerungsfaktor]=?, [Bevorratungszeit]=?, [FiktiveLagerreichweite]=?\r\n  Where [Id]=?")) {
                cmd.Parameters.Add(new OleDbParameter("[RSG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[RSE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[EWG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[EWE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[LRG]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[LRE]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[Absatzsteigerungsfaktor]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[Bevorratungszeit]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                cmd.Parameters.Add(new OleDbParameter("[FiktiveLagerreichweite]", OleDbType.Decimal, 15) { Precision = 15, Scale = 3 });
                // This must stay the tenth parameter to line up with "Where [Id]=?".
                cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(var poco in pocos) {
					cmd.Parameters["[RSG]"].Value = poco.RSG;
					cmd.Parameters["[RSE]"].Value = poco.RSE;
					cmd.Parameters["[EWG]"].Value = poco.EWG;
					cmd.Parameters["[EWE]"].Value = poco.EWE;
					cmd.Parameters["[LRG]"].Value = poco.LRG;
					cmd.Parameters["[LRE]"].Value = poco.LRE;
					cmd.Parameters["[Absatzsteigerungsfaktor]"].Value = poco.Absatzsteigerungsfaktor;
					cmd.Parameters["[Bevorratungszeit]"].Value = poco.Bevorratungszeit;
					cmd.Parameters["[FiktiveLagerreichweite]"].Value = poco.FiktiveLagerreichweite;
					// Setting the values by name leaves their position unchanged, so each value
					// still binds to its own placeholder.
					cmd.Parameters["[Id]"].Value = poco.Id;
                    if(cmd.ExecuteNonQuery() > 0) { ++result; }
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes by poco.Id and ignores the affected-row count, so a missing Id passes silently.
		/// </summary>
		public void Delete(EinstellungenAktionenPoco poco)
		{
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [EinstellungenAktionen]\r\n  Where [Id]=?")) {
				cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Returns how many pocos removed at least one row; repeated Ids count once, because a
		/// second delete finds no row.
		/// </summary>
		public int Delete(IEnumerable<EinstellungenAktionenPoco> pocos)
		{
			var result = 0;
			using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [EinstellungenAktionen]\r\n  Where [Id]=?")) {
				cmd.Parameters.Add("[Id]", OleDbType.Integer);
				cmd.CommandType = CommandType.Text;
				cmd.Prepare();
				foreach(var poco in pocos) {
					cmd.Parameters["[Id]"].Value = poco.Id;
                    if(cmd.ExecuteNonQuery() > 0) { ++result; }
				}
			}
			return result;
		}

        /// <summary>
        /// With no Where clause, this removes every row in the table.
        /// </summary>
        public void DeleteAll()
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [EinstellungenAktionen]"))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Receives the list built by ReadAllFromCmd and returns the same instance without changes.
        /// </summary>
        private List<EinstellungenAktionenPoco> ReadAllFromCmdPostProcessRelations(List<EinstellungenAktionenPoco> result, bool includeRelations)
        {
            return result;
        }

        /// <summary>
        /// Holds the reader position of each column; null leaves that column unread, which lets one
        /// reader handle both full and partial selects.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? RSG;
            public int? RSE;
            public int? EWG;
            public int? EWE;
            public int? LRG;
            public int? LRE;
            public int? Absatzsteigerungsfaktor;
            public int? Bevorratungszeit;
            public int? FiktiveLagerreichweite;

            public int MaxOrdinal { get {
                // Enumerable.Max over nullable ints skips nulls and returns null only when every
                // entry is null.
                var m = new int?[]{Id, RSG, RSE, EWG, EWE, LRG, LRE, Absatzsteigerungsfaktor, Bevorratungszeit, FiktiveLagerreichweite}.Max();
                // Maps "no column selected" to -1, so MaxOrdinal + 1 is 0, the first free
                // position.
                return m.HasValue ? m.Value : -1;
            } }
            public int MinOrdinal { get {
                // Like MaxOrdinal, nulls are ignored; the default ordinals give 0, and ordinals
                // that are all null give -1.
                var m = new int?[]{Id, RSG, RSE, EWG, EWE, LRG, LRE, Absatzsteigerungsfaktor, Bevorratungszeit, FiktiveLagerreichweite}.Min();
                return m.HasValue ? m.Value : -1;
            } }
        }
	}
}
