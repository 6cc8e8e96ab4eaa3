/*
 * Reads and writes rows of the AktionenAlternative table through OLE DB commands, mapping each row
 * to an AktionenAlternativePoco with the five columns Id, Typ, Gruppe, PZN and Bezeichnung. Every
 * command comes from the injected command factory, and SQL uses positional "?" placeholders, so
 * parameters must be added in the same order as they appear in the text. Reads go through
 * ReadAllFromCmd, which walks a data reader and builds each poco through ReaderToPoco using a
 * ColumnOrdinals map of column positions. Writes run as single statements or as loops over one
 * prepared command, with Insert reading back the generated Id. Extra queries filter or delete by
 * Typ and list the distinct Gruppe values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using System.Collections.Immutable;

namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed class AktionenAlternativeDao : DaoBaseRange<AktionenAlternativePoco, AktionenAlternativeDao.ColumnOrdinals>, IAktionenAlternativeDao
    {
        /// <summary>
        /// Bracketed table name reused as-is by Table, JoinedSelectTables and DeleteWithTyp.
        /// </summary>
        const string _table = "[AktionenAlternative]";
        public override String Table => _table;
        readonly String _tableQualifier;
        public override String TableQualifier => _tableQualifier;
        readonly String _joinedSelectTables;
        public override String JoinedSelectTables => _joinedSelectTables;

        /// <summary>
        /// Maps each column to its position in a reader row; a null entry means the column was not
        /// selected, and ReaderToPoco then leaves that property unset.
        /// </summary>
        public struct ColumnOrdinals
        {
            public int? Id;
            public int? Typ;
            public int? Gruppe;
            public int? PZN;
            public int? Bezeichnung;

            /// <summary>
            /// LINQ Max and Min over nullable ints skip nulls and yield null only when every entry
            /// is null, giving -1 here. With Typ = 1 and PZN = 3 and the rest null, MaxOrdinal is 3
            /// and MinOrdinal is 1.
            /// </summary>
            public int MaxOrdinal =>
                new int?[] { Id, Typ, Gruppe, PZN, Bezeichnung }.Max() ?? -1;
            public int MinOrdinal =>
                new int?[] { Id, Typ, Gruppe, PZN, Bezeichnung }.Min() ?? -1;
        }


        /// <summary>
        /// Column order here must match _defaultSelectColumnsOrdinals, which reads Id from position
        /// 0 through Bezeichnung at position 4.
        /// </summary>
        const String _defaultSelectColumns = "[Id], [Typ], [Gruppe], [PZN], [Bezeichnung]";

        readonly String _joinedSelectColumns;

        readonly int _defaultJoinedSelectMaxOrdinal;

        public override string DefaultSelectColumns => _defaultSelectColumns;

        public override String JoinedSelectColumns => _joinedSelectColumns;

        /// <summary>
        /// These helpers add a typed parameter under the bracketed column name unless paramName is
        /// given; with OLE DB only the order of addition binds a value to its "?", not the name.
        /// </summary>
        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddTyp(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Typ]", OleDbType.Integer);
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
            // Size 100 caps Bezeichnung as a variable-length Unicode parameter, matching the size
            // used in Insert and Update.
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 100);
        }

        /// <summary>
        /// Default select columns for ColumnOrdinals
        /// </summary>
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals =
            new ColumnOrdinals
            {
                Id = 0,
                Typ = 1,
                Gruppe = 2,
                PZN = 3,
                Bezeichnung = 4
            };

        /// <summary>
        ///  Default select columns for DataReader
        /// </summary>
        public override ColumnOrdinals DefaultSelectOrdinals => _defaultSelectColumnsOrdinals;

        /// <summary>
        /// With the default map this is 4, the position of Bezeichnung.
        /// </summary>
        public override int DefaultSelectMaxOrdinal => _defaultSelectColumnsOrdinals.MaxOrdinal;

        public override int DefaultJoinedSelectMaxOrdinal => _defaultJoinedSelectMaxOrdinal;

        public Action<OleDbDataReader, AktionenAlternativePoco, IntPtr> JoinedSelectReading { get; }

        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        /// <summary>
        /// Throws ArgumentNullException when no factory is given, so every later method can use
        /// _cmdFactory without a check.
        /// </summary>
        public AktionenAlternativeDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            _cmdFactory = oleDbCmdFactory ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
            _tableQualifier = "a";
            // Gives "[AktionenAlternative] a", so the alias a can prefix columns.
            _joinedSelectTables = Table + " " + TableQualifier;
            // Prefixes each bracketed name with the alias: "[Id], [Typ]" becomes "a.[Id], a.[Typ]"
            // and so on for all five columns.
            _joinedSelectColumns = _defaultSelectColumns.Replace("[", TableQualifier + ".[");


            JoinedSelectReading = null;

        }

        #region Joined select
        /// <summary>
        /// Always returns null, so ReadAllFromCmd never calls JoinedSelectReading; the out value is
        /// the highest selected ordinal of the given map.
        /// </summary>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            maxOrdinal = ordinals.MaxOrdinal;

            return null;
        }
        #endregion

        /// <summary>
        /// Select text is built from SelectColumns and SelectTables for the given includeRelations
        /// flag, with no filter, so every row of the table is read.
        /// </summary>
        protected override ICollection<AktionenAlternativePoco> DoReadAll(bool includeRelations)
        {
            using (var cmd = _cmdFactory.CreateOleDbCommand($@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}"))
                return ReadAllFromCmd(cmd, includeRelations);
        }

        /// <summary>
        /// Looks up one row by poco.Id. The where clause qualifies Id with the alias a, so the from
        /// text must declare that alias. SingleOrDefault returns null when no row matches and
        /// throws if more than one does.
        /// </summary>
        public override AktionenAlternativePoco FindOneByKey(AktionenAlternativePoco poco, bool includeRelations = true)
        {
            var sqlQuery =
$@"Select {SelectColumns(includeRelations)} From {SelectTables(includeRelations)}
 Where {TableQualifier}.[Id]=?";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <summary>
        /// Number of keys taken per batch in DoFindByKey.
        /// </summary>
        private const int _findByKeyBatchSize = 500;
        /// <summary>
        /// Splits the keys into groups of 500, but each key still runs its own FindOneByKey query,
        /// so n keys cost n round trips. A key with no row adds a null entry, keeping the result
        /// aligned with the input order.
        /// </summary>
        protected override ICollection<AktionenAlternativePoco> DoFindByKey(IEnumerable<AktionenAlternativePoco> primaryKeys,
           bool includeRelations)
        {
            var result = new List<AktionenAlternativePoco>();
            foreach (var pocoBatch in primaryKeys.Batch(_findByKeyBatchSize))
                foreach (var poco in pocoBatch)
                    result.Add(FindOneByKey(poco, includeRelations));

            return result;
        }


        /// <summary>
        /// Runs the command and turns each row into a poco via ReaderToPoco. Custom column reading
        /// starts at the ordinal from GetJoinedOrdinals, which is the map's MaxOrdinal, 4 for the
        /// default map. The reader is disposed before the list is handed to post-processing.
        /// </summary>
        protected override List<AktionenAlternativePoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, 
            bool includeRelations, 
            ColumnOrdinals ordinals, 
            Action<OleDbDataReader, AktionenAlternativePoco, int> readCustomColumns = null)
        {
            var result = new List<AktionenAlternativePoco>();

            using (var reader = cmd.ExecuteReader())
            {
                // Computed once per command, before the first row, since the ordinal layout is the
                // same for all rows.
                IntPtr? joinedOrdinals = GetJoinedOrdinals(includeRelations, ordinals, out int customReadStartOrdinal);

                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);
                    // Rows for which ReaderToPoco yields null are skipped rather than added.
                    if (poco != null)
                    {
                        if (includeRelations && joinedOrdinals.HasValue)
                            JoinedSelectReading(reader, poco, joinedOrdinals.Value);

                        // Custom reading
                        readCustomColumns?.Invoke(reader, poco, customReadStartOrdinal);

                        // Rows are added in the order the reader returns them; no ordering is
                        // applied here or in the SQL.
                        result.Add(poco);
                    }
                }
            }

            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }



        /// <summary>
        /// Creates new instance of AktionenAlternativePoco from Reader 
        /// </summary>
        protected override AktionenAlternativePoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            // Reads only the columns whose ordinal is set. Typ is read as an integer and cast to
            // AktionenAlternativeTyp without a range check, and Bezeichnung goes through
            // CheckForDBNull because it may be NULL in the database.
            var newPoco = new AktionenAlternativePoco();
            if (ordinals.Id.HasValue)
                newPoco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);
            if (ordinals.Typ.HasValue)
                newPoco.Typ = (AktionenAlternativeTyp)reader.GetFieldValue<Int32>(ordinals.Typ.Value);
            if (ordinals.Gruppe.HasValue)
                newPoco.Gruppe = reader.GetFieldValue<Int32>(ordinals.Gruppe.Value);
            if (ordinals.PZN.HasValue)
                newPoco.PZN = reader.GetFieldValue<Int32>(ordinals.PZN.Value);
            if (ordinals.Bezeichnung.HasValue)
                newPoco.Bezeichnung = reader.CheckForDBNull<String>(ordinals.Bezeichnung.Value);
            return newPoco;
        }


        /// <summary>
        /// Id is left out of the column list because the database assigns it. The OUTPUT clause
        /// sends back the new Id as a one-row result, which is why the command runs through
        /// ExecuteReader and writes that value into poco.Id.
        /// </summary>
        public void Insert(AktionenAlternativePoco poco)
        {
            const string insertQueryPostfix = "OUTPUT INSERTED.[Id]";
            var sqlQuery = string.Concat(
$@"Insert into [AktionenAlternative]([Typ], [Gruppe], [PZN], [Bezeichnung]) {insertQueryPostfix} Values (?, ?, ?, ?)");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                // Parameters are added in the order Typ, Gruppe, PZN, Bezeichnung to match the
                // four placeholders in Values.
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Gruppe]", OleDbType.Integer).Value = poco.Gruppe;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                // A null Bezeichnung is sent as DBNull, since a null parameter value is not taken
                // as SQL NULL by ADO.NET.
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (var dr = cmd.ExecuteReader())
                {
                    dr.Read();
                    poco.Id = dr.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Parameters are created and the command prepared once, and each poco reuses them with new
        /// values. Every row is a separate statement, so a failure partway leaves earlier rows
        /// inserted with their Ids already set. The returned count is the number of pocos
        /// processed; an empty sequence returns 0.
        /// </summary>
        public int Insert(IEnumerable<AktionenAlternativePoco> pocos)
        {
            int recordsAffected = 0;
            const string insertQueryPostfix = "OUTPUT INSERTED.[Id]";
            var sqlQuery = string.Concat(
$@"Insert into [AktionenAlternative]([Typ], [Gruppe], [PZN], [Bezeichnung]) {insertQueryPostfix} Values (?, ?, ?, ?)");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Gruppe]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ; ;
                    cmd.Parameters["[Gruppe]"].Value = poco.Gruppe; ;
                    cmd.Parameters["[PZN]"].Value = poco.PZN; ;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;

                    using (var dr = cmd.ExecuteReader())
                    {
                        dr.Read();
                        poco.Id = dr.GetInt32(0);
                    }
                    recordsAffected++;
                }
            }
            return recordsAffected;
        }

        /// <summary>
        /// Returns true when at least one row has the given Id. The Id parameter is added last
        /// because its "?" comes after the four Set placeholders.
        /// </summary>
        public bool Update(AktionenAlternativePoco poco)
        {
            const string whereClause = "Where [Id]=?";
            var sqlQuery = string.Concat(
$@"Update [AktionenAlternative] Set [Typ]=?, [Gruppe]=?, [PZN]=?, [Bezeichnung]=?
  {whereClause}");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = (int)poco.Typ;
                cmd.Parameters.Add("[Gruppe]", OleDbType.Integer).Value = poco.Gruppe;
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100).Value = poco.Bezeichnung ?? (object)DBNull.Value;
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Counts only pocos whose Id matched a row, so a missing Id lowers the count instead of
        /// throwing. For three pocos where one Id is unknown, the result is 2.
        /// </summary>
        public int Update(IEnumerable<AktionenAlternativePoco> pocos)
        {
            int recordsAffected = 0;
            const string whereClause = "Where [Id]=?";
            var sqlQuery = string.Concat(
$@"Update [AktionenAlternative] Set [Typ]=?, [Gruppe]=?, [PZN]=?, [Bezeichnung]=?
  {whereClause}");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer);
                cmd.Parameters.Add("[Gruppe]", OleDbType.Integer);
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 100);
                // Added last to match the order of the "?" marks: four Set values, then the where
                // clause.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Typ]"].Value = (int)poco.Typ; ;
                    cmd.Parameters["[Gruppe]"].Value = poco.Gruppe; ;
                    cmd.Parameters["[PZN]"].Value = poco.PZN; ;
                    cmd.Parameters["[Bezeichnung]"].Value = poco.Bezeichnung ?? (object)DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id; ;
                    if (cmd.ExecuteNonQuery() > 0)
                        recordsAffected++;
                }
            }
            return recordsAffected;
        }

        /// <summary>
        /// The affected row count is discarded, so deleting an Id that does not exist passes
        /// without notice.
        /// </summary>
        public void Delete(AktionenAlternativePoco poco)
        {
            const string whereClause = "Where [Id]=?";

            var sqlQuery = string.Concat(
$@"Delete From [AktionenAlternative]
  {whereClause}");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// One prepared command is rerun per poco. The result counts pocos whose delete removed at
        /// least one row.
        /// </summary>
        public int Delete(IEnumerable<AktionenAlternativePoco> pocos)
        {
            int recordsAffected = 0;
            const string whereClause = "Where [Id]=?";

            var sqlQuery = string.Concat(
$@"Delete From [AktionenAlternative]
  {whereClause}");

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();

                foreach (var poco in pocos)
                {
                    cmd.Parameters["[Id]"].Value = poco.Id; ;
                    if (cmd.ExecuteNonQuery() > 0)
                        recordsAffected++;
                }
            }
            return recordsAffected;
        }

        /// <summary>
        /// No where clause, so every row of the table is removed.
        /// </summary>
        public void DeleteAll()
        {
            var sqlQuery =
$@"Delete From [AktionenAlternative]";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hands back the list unchanged; it is the single step every ReadAllFromCmd result passes
        /// through before being returned.
        /// </summary>
        private List<AktionenAlternativePoco> ReadAllFromCmdPostProcessRelations(List<AktionenAlternativePoco> result, bool includeRelations)
        {
            return result;
        }


        /// <summary>
        /// Deletes every row with the given type and returns how many were removed, 0 when none
        /// match. The enum is assigned as the parameter value of an Integer parameter.
        /// </summary>
        public int DeleteWithTyp(AktionenAlternativeTyp typ)
        {
            var sqlQuery =
$@"Delete From {_table}
  Where [Typ]=?";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = typ;
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses the unaliased default columns and table with the default ordinal map, and passes
        /// includeRelations as false, so only the five base columns are read.
        /// </summary>
        public List<AktionenAlternativePoco> FindByTyp(AktionenAlternativeTyp typ)
        {
            var sqlQuery =
$@"Select {_defaultSelectColumns} From {_table}
 Where Typ = ?";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                cmd.Parameters.Add("[Typ]", OleDbType.Integer).Value = typ;
                return ReadAllFromCmd(cmd, false, _defaultSelectColumnsOrdinals);
            }
        }

        /// <summary>
        /// DISTINCT already removes duplicates in SQL, and collecting into a HashSet keeps the set
        /// unique before it becomes an immutable result. An empty table gives an empty set.
        /// </summary>
        public ImmutableHashSet<int> GetGroups()
        {
            var sqlQuery = $"Select distinct Gruppe From [AktionenAlternative]";

            using (var cmd = _cmdFactory.CreateOleDbCommand(sqlQuery))
            {
                var l = new HashSet<int>();
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                        l.Add(rdr.GetInt32(0));
                }

                return l
                    .ToImmutableHashSet();
            }
        }
    }
}
