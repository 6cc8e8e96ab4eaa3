/*
 * Maps rows of the [WareneingangPosition] table to WareneingangPositionPoco objects and writes
 * pocos back, running SQL text with positional "?" parameters through OLE DB commands from the
 * injected factory. Every read builds a Select from the inherited SelectColumns and SelectTables
 * helpers and executes it in ReadAllFromCmd, which turns each row into a poco in ReaderToPoco.
 * ReaderToPoco finds each column by the indices held in a ColumnOrdinals value. Insert, Update and
 * Delete each come as a single-poco form and a sequence form; the sequence forms declare the
 * parameters once, prepare once and rebind the values for each poco. Insert copies the key the
 * database generates into poco.Id, and the constructor must set the table alias before it builds
 * the aliased table and column strings.
 */
namespace JALRINIX.Common.Model.DAO.MsSQL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using QUAVABEX.Collections;
    using JALRINIX.Common.Model.Poco;
    using Obleza.DB;
    using Obleza.DB.DAO;
    using IDbCommand = Obleza.DB.IDbCommand;

    /// <summary>
    /// Data access object for WareneingangPositionDao
    /// </summary>
    public sealed class WareneingangPositionDao : DaoBaseRange<WareneingangPositionPoco, WareneingangPositionDao.ColumnOrdinals>, IWareneingangPositionDao
    {
        #region SQL based meta data

        // Qualified table name: [WareneingangPosition]
        private const string _table = "[WareneingangPosition]";

        /// <summary> Actual table alias. </summary>
        private readonly string _tableQualifier;

        /// <summary> Tables joined by this data table when selecting. </summary>
        private readonly string _joinedSelectTables;

        // Select columns for the table [WareneingangPosition]. Used when reading a poco without relations.
        private const string _defaultSelectColumns = "[Kopf_Id], [Id], [PosNr], [Menge], [NaturalrabattMenge], [Wert], [WertAep], [WertKonditioniert], [PZN], [Bezeichnung], [Charge], " +
           "[NettoPreis], [MWSt], [FreigabeBemerkung]";

        /// <summary> Select columns used when reading a poco including all (n:m-, n:1-, 1:n- and 1:1-) relations. </summary>
        private readonly string _joinedSelectColumns;

        /// <summary> Number of keys processed per batch when finding by keys. </summary>
        private const int _findByKeyBatchSize = 500;

        /// <summary> Factory for creating OleDbCommands. </summary>
        protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

        // _defaultSelectColumns range ordinal (0-based indices of column ranges).
        protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals
        {
            Kopf_Id = 0,
            Id = 1,
            PosNr = 2,
            Menge = 3,
            NaturalrabattMenge = 4,
            Wert = 5,
            WertAep = 6,
            WertKonditioniert = 7,
            PZN = 8,
            Bezeichnung = 9,
            Charge = 10,
            NettoPreis = 11,
            MWSt = 12,
            FreigabeBemerkung = 13
        };

        #region Add...-methods: Add an OleDbParameter to the parameter collection for a certain column

        /// <summary>
        /// Builds a parameter definition for the [Kopf_Id] column without a value, and paramName
        /// replaces the default bracketed column name. The types and sizes in these Add methods
        /// match the inline definitions in Insert and Update, so a change to a column's type or
        /// size has to be made in both places.
        /// </summary>
        internal static OleDbParameter AddKopf_Id(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Kopf_Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
        }

        internal static OleDbParameter AddPosNr(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[PosNr]", OleDbType.Integer);
        }

        internal static OleDbParameter AddMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            // Precision 15 with scale 2 allows 13 digits before the decimal point and 2 after, so
            // 9999999999999.99 is the largest value. Every quantity, value and price column in
            // this class uses the same shape.
            return dbParams.Add(new OleDbParameter(paramName ?? "[Menge]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddNaturalrabattMenge(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[NaturalrabattMenge]", OleDbType.Decimal, 15)
                {
                    Precision = 15, Scale = 2
                });
        }

        internal static OleDbParameter AddWert(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[Wert]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddWertAep(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertAep]", OleDbType.Decimal, 15) { Precision = 15, Scale = 2 });
        }

        internal static OleDbParameter AddWertKonditioniert(OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[WertKonditioniert]", OleDbType.Decimal, 15)
                {
                    Precision = 15, Scale = 2
                });
        }

        internal static OleDbParameter AddPZN(OleDbParameterCollection dbParams, string paramName = null)
        {
            // PZN is bound as a 32-bit integer, so it is passed to the database as a number and
            // not as text.
            return dbParams.Add(paramName ?? "[PZN]", OleDbType.Integer);
        }

        internal static OleDbParameter AddBezeichnung(OleDbParameterCollection dbParams, string paramName = null)
        {
            // VarWChar sizes count characters: 255 here, 100 for Charge and 1000 for
            // FreigabeBemerkung. These must stay equal to the sizes used in Insert and Update.
            return dbParams.Add(paramName ?? "[Bezeichnung]", OleDbType.VarWChar, 255);
        }

        internal static OleDbParameter AddCharge(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(paramName ?? "[Charge]", OleDbType.VarWChar, 100);
        }

        internal static OleDbParameter AddNettoPreis(OleDbParameterCollection dbParams, string paramName = null)
        {
            return dbParams.Add(new OleDbParameter(paramName ?? "[NettoPreis]", OleDbType.Decimal, 15)
                {
                    Precision = 15, Scale = 2
                });
        }

        internal static OleDbParameter AddMWSt(OleDbParameterCollection dbParams, string paramName = null)
        {
            // MWSt travels as a plain integer; Insert and Update cast the MWStEnum to int before
            // binding it.
            return dbParams.Add(paramName ?? "[MWSt]", OleDbType.Integer);
        }

        internal static OleDbParameter AddFreigabeBemerkung(OleDbParameterCollection dbParams,
            string paramName = null)
        {
            return dbParams.Add(paramName ?? "[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
        }

        #endregion

        /// <summary> Structure containing 0-based indices of result set columns </summary>
        public struct ColumnOrdinals
        {
            /// <summary>
            /// Each field holds the 0-based result-set index of its column, or null when the column
            /// is not part of the select. ReaderToPoco skips a null field and leaves that poco
            /// property at its default.
            /// </summary>
            public int? Kopf_Id;
            public int? Id;
            public int? PosNr;
            public int? Menge;
            public int? NaturalrabattMenge;
            public int? Wert;
            public int? WertAep;
            public int? WertKonditioniert;
            public int? PZN;
            public int? Bezeichnung;
            public int? Charge;
            public int? NettoPreis;
            public int? MWSt;
            public int? FreigabeBemerkung;

            /// <summary>
            /// Enumerable.Max over nullable ints ignores nulls. With the default ordinals 0 to 13
            /// it yields 13; with every field null it yields null, which the ?? turns into -1.
            /// </summary>
            public int MaxOrdinal
            {
                get
                {
                    return new[]
                    {
                        Kopf_Id,
                        Id,
                        PosNr,
                        Menge,
                        NaturalrabattMenge,
                        Wert,
                        WertAep,
                        WertKonditioniert,
                        PZN,
                        Bezeichnung,
                        Charge,
                        NettoPreis,
                        MWSt,
                        FreigabeBemerkung
                    }.Max() ?? -1;
                }
            }

            /// <summary>
            /// Works like MaxOrdinal but with Min: the default ordinals yield 0, and a struct whose
            /// fields are all null yields -1.
            /// </summary>
            public int MinOrdinal
            {
                get
                {
                    return new[]
                    {
                        Kopf_Id,
                        Id,
                        PosNr,
                        Menge,
                        NaturalrabattMenge,
                        Wert,
                        WertAep,
                        WertKonditioniert,
                        PZN,
                        Bezeichnung,
                        Charge,
                        NettoPreis,
                        MWSt,
                        FreigabeBemerkung
                    }.Min() ?? -1;
                }
            }
        }

        /// <inheritdoc />
        public override string Table
        {
            get { return _table; }
        }

        /// <inheritdoc />
        public override string TableQualifier
        {
            // Returns the alias "wep" set in the constructor; the find methods use it to qualify
            // the columns in their Where clauses.
            get { return _tableQualifier; }
        }

        /// <inheritdoc />
        public override string JoinedSelectTables
        {
            // Holds "[WareneingangPosition] wep", which is the table name followed by its alias.
            get { return _joinedSelectTables; }
        }

        /// <inheritdoc />
        public override string DefaultSelectColumns
        {
            get { return _defaultSelectColumns; }
        }

        /// <inheritdoc />
        public override string JoinedSelectColumns
        {
            // Holds the default column list with each column qualified by the alias, e.g.
            // "wep.[Kopf_Id], wep.[Id], wep.[PosNr], ...".
            get { return _joinedSelectColumns; }
        }

        /// <inheritdoc />
        public override ColumnOrdinals DefaultSelectOrdinals
        {
            // ColumnOrdinals is a struct, so callers receive a copy and cannot change the stored
            // indices through this property.
            get { return _defaultSelectColumnsOrdinals; }
        }

        /// <inheritdoc />
        public override int DefaultSelectMaxOrdinal
        {
            // Computed anew on each call from the fixed default ordinals 0 to 13, so the result is
            // 13.
            get { return _defaultSelectColumnsOrdinals.MaxOrdinal; }
        }

        /// <summary>
        /// Set once by GetJoinedOrdinals in the constructor. Because no joined columns follow the
        /// regular ones, it equals DefaultSelectMaxOrdinal, which is 13.
        /// </summary>
        private readonly int _defaultJoinedSelectMaxOrdinal;

        /// <inheritdoc />
        public override int DefaultJoinedSelectMaxOrdinal
        {
            get { return _defaultJoinedSelectMaxOrdinal; }
        }

        #endregion

        /// <summary> Configurable action delegate for code customization when reading extended columns </summary>
        public Action<OleDbDataReader, WareneingangPositionPoco, IntPtr> JoinedSelectReading { get; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="oleDbCmdFactory">Factory for creating OleDbCommands</param>
        public WareneingangPositionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
        {
            // Fails at construction, so no later command method can run with a null factory.
            if (oleDbCmdFactory == null) throw new ArgumentNullException("oleDbCmdFactory");
            _cmdFactory = oleDbCmdFactory;

            // string.Intern returns the pooled instance, so equal alias strings share one object.
            _tableQualifier = string.Intern("wep");

            // This reads TableQualifier, so _tableQualifier must be assigned first. Otherwise the
            // null alias would concatenate to "[WareneingangPosition] " with nothing after the
            // space.
            _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
            // Every "[" is prefixed with the alias, so "[Kopf_Id], [Id]" becomes "wep.[Kopf_Id],
            // wep.[Id]". The column list must therefore contain brackets only around column names.
            _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));

            // The field initializer of _defaultSelectColumnsOrdinals has already run before this
            // constructor body, so DefaultSelectOrdinals is usable here. The returned index is
            // discarded and only the out maximum ordinal is kept.
            GetJoinedOrdinals(true, DefaultSelectOrdinals, out _defaultJoinedSelectMaxOrdinal);

            // ReadAllFromCmd calls this delegate only when GetJoinedOrdinals yields an index.
            // GetJoinedOrdinals yields null here, so the null delegate is not invoked.
            JoinedSelectReading = null;
        }

        /// <summary>
        /// Helper method to get result set column ordinals for client side (0-based) indexed access to column values.
        /// </summary>
        /// <param name="includeRelations">True, if some joined select including relations ist used. Enables reading of additional joined columns in derived classes.</param>
        /// <param name="ordinals">For internal use only (for implementation of derived classes)</param>
        /// <param name="maxOrdinal">Out parameter, returns the maximum 0-based ordinal.</param>
        /// <returns>0-based index of some extended custom closing columns or null, if these columns are not included.</returns>
        private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
        {
            // maxOrdinal is the highest column index of the given ordinals, 13 for the default
            // set. ReadAllFromCmd passes this value on to custom column readers.
            maxOrdinal = ordinals.MaxOrdinal;
            // Returning null tells ReadAllFromCmd that no extra joined columns follow the regular
            // ones.
            return null;
        }

        /// <inheritdoc />
        protected override ICollection<WareneingangPositionPoco> DoReadAll(bool includeRelations)
        {
            // The using block disposes the command after all rows are in the returned collection,
            // so the result does not depend on an open command.
            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
                                                                   + " From " + SelectTables(includeRelations)))
            {
                // This two-argument call does not match the override below, which requires
                // ordinals, so it resolves to an overload of the base class.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }

        /// <inheritdoc />
        public override WareneingangPositionPoco FindOneByKey(WareneingangPositionPoco poco, bool includeRelations = true)
        {
            // Only poco.Id serves as the key and the other properties of the passed poco are
            // ignored. A null poco throws when Id is read.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) +
                                                            " From " + SelectTables(includeRelations)
                                                            + "\r\n Where " + TableQualifier + ".[Id]=?"))
            {
                // OLE DB binds "?" placeholders by position, not by name. The parameter name is
                // only a label, and the order of the Add calls must follow the order of "?" in the
                // SQL.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
                // SingleOrDefault yields null when no row has that Id and throws if more than one
                // row matches.
                return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
            }
        }

        /// <inheritdoc />
        protected override ICollection<WareneingangPositionPoco> DoFindByKey(IEnumerable<WareneingangPositionPoco> primaryKeys,
            bool includeRelations)
        {
            // Collects one entry per key, in the order of the input keys.
            var result = new List<WareneingangPositionPoco>();

            // Keys are grouped into batches of 500, but every key still runs its own query through
            // FindOneByKey. For example, 1200 keys mean 1200 round trips, spread over batches of
            // 500, 500 and 200.
            foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            {
                foreach (var key in batch)
                {
                    // A key with no matching row adds null, so the result keeps the same count and
                    // positions as the input keys.
                    result.Add(FindOneByKey(key, includeRelations));
                }
            }

            return result;
        }
        /// <summary>
        /// Ermittelt die zu <paramref name="foreignKey">foreignKey</paramref> gehörigen Datensätze über die Spalte [Kopf_Id].
        /// </summary>
        /// <param name="foreignKey">Poco mit allen Fremdschlüsseln (notwendig ist aber immer nur eine Beziehung).</param>
        /// <param name="includeRelations">Flag ob in abhängigen Tabellen auf Datensätze geprüft werden soll.</param>
        public ICollection<WareneingangPositionPoco> FindByFKeyKopf(WareneingangPoco foreignKey,
            bool includeRelations)
        {
            // Wraps the header poco so the foreign key is taken through Kopf?.Id, the same way
            // Insert and Update read it.
            var batchPoco = new WareneingangPositionPoco
            {
#pragma warning disable 168
                Kopf = foreignKey,
#pragma warning restore 168
            };

            using (var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations) +
                                                            " From " + SelectTables(includeRelations)
                                                            + "\r\n Where " + TableQualifier + ".[Kopf_Id]=?"))
            {
                // A null foreignKey binds DBNull. Under standard SQL comparison "Kopf_Id = NULL"
                // is not true for any row, so no rows come back.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = batchPoco.Kopf?.Id ?? (object)DBNull.Value;
                // Returns every position whose Kopf_Id equals the header's Id, or an empty list
                // when there are none.
                return ReadAllFromCmd(cmd, includeRelations);
            }
        }


        /// <inheritdoc />
        protected override List<WareneingangPositionPoco> ReadAllFromCmd(IDbCommand cmd, bool includeRelations,
            ColumnOrdinals ordinals, Action<OleDbDataReader, WareneingangPositionPoco, int> readCustomColumns = null)
        {
            // Rows are added in reader order; a row for which ReaderToPoco returns null is left
            // out.
            var result = new List<WareneingangPositionPoco>();

            // The reader is disposed before the post-processing step runs, so that step works only
            // on the finished list.
            using (var reader = cmd.ExecuteReader())
            {
                int customOrdinal;
                // customOrdinal receives the highest regular column index (13 for the default
                // set), and that index is what readCustomColumns gets. joinedOrdinal is null here.
                var joinedOrdinal = GetJoinedOrdinals(includeRelations, ordinals, out customOrdinal);

                while (reader.Read())
                {
                    var poco = ReaderToPoco(reader, includeRelations, ordinals);

                    if (poco != null)
                    {
                        /* if joined columns for relations foreigners exist, call joined reading */
                        if (includeRelations && joinedOrdinal.HasValue)
                        {
                            // Runs only when relations were requested and GetJoinedOrdinals
                            // reported where extra joined columns begin.
                            JoinedSelectReading(reader, poco, joinedOrdinal.Value);
                        }

                        if (readCustomColumns != null)
                        {
                            // Lets a caller read further columns from the same row. The index
                            // passed is that of the last regular column, so any extra columns
                            // start right after it.
                            readCustomColumns(reader, poco, customOrdinal);
                        }

                        result.Add(poco);
                    }
                }
            }

            // The post-processing step returns the list unchanged.
            return ReadAllFromCmdPostProcessRelations(result, includeRelations);
        }

        /// <inheritdoc />
        #pragma warning disable 168
        protected override WareneingangPositionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
        {
            var poco = new WareneingangPositionPoco();
            // Kopf starts as a key-only stub, so only its Id needs to be filled from this row.
            poco.Kopf = new WareneingangPoco { IsKeyOnly = true };
            // When the select has no Kopf_Id column, Kopf stays the stub with its default Id
            // instead of becoming null.
            if (ordinals.Kopf_Id != null && poco.Kopf != null)
            {
                var obj = reader.GetValue(ordinals.Kopf_Id.Value);
                // A NULL Kopf_Id makes Kopf null. Insert and Update write a null Kopf back as
                // DBNull through Kopf?.Id, so a NULL survives a read and write cycle.
                if (obj != null && obj != DBNull.Value)
                {
                    // The unboxing cast requires the column to come back as a 32-bit integer; any
                    // other type throws an InvalidCastException.
                    poco.Kopf.Id = (int)obj;
                }
                else
                {
                    // Replaces the stub so that a row without a header reads as no header, not as
                    // a header with Id 0.
                    poco.Kopf = null;
                }
            }

            // Numeric columns are read with GetFieldValue for a non-nullable type, so a NULL in
            // any of them throws instead of giving a default.
            if (ordinals.Id != null)
                poco.Id = reader.GetFieldValue<Int32>(ordinals.Id.Value);

            if (ordinals.PosNr != null)
                poco.PosNr = reader.GetFieldValue<Int32>(ordinals.PosNr.Value);

            if (ordinals.Menge != null)
                poco.Menge = reader.GetFieldValue<Decimal>(ordinals.Menge.Value);

            if (ordinals.NaturalrabattMenge != null)
                poco.NaturalrabattMenge = reader.GetFieldValue<Decimal>(ordinals.NaturalrabattMenge.Value);

            if (ordinals.Wert != null)
                poco.Wert = reader.GetFieldValue<Decimal>(ordinals.Wert.Value);

            if (ordinals.WertAep != null)
                poco.WertAep = reader.GetFieldValue<Decimal>(ordinals.WertAep.Value);

            if (ordinals.WertKonditioniert != null)
                poco.WertKonditioniert = reader.GetFieldValue<Decimal>(ordinals.WertKonditioniert.Value);

            if (ordinals.PZN != null)
                poco.PZN = reader.GetFieldValue<Int32>(ordinals.PZN.Value);

            // Text columns go through CheckForDBNull, unlike the numeric columns above, which use
            // GetFieldValue.
            if (ordinals.Bezeichnung != null)
                poco.Bezeichnung = reader.CheckForDBNull<String>(ordinals.Bezeichnung.Value);

            if (ordinals.Charge != null)
                poco.Charge = reader.CheckForDBNull<String>(ordinals.Charge.Value);

            if (ordinals.NettoPreis != null)
                poco.NettoPreis = reader.GetFieldValue<Decimal>(ordinals.NettoPreis.Value);

            // The enum cast does not check that the number is a defined MWStEnum member, so an
            // unknown number from the database comes through unchanged.
            if (ordinals.MWSt != null)
                poco.MWSt = (MWStEnum)reader.GetFieldValue<Int32>(ordinals.MWSt.Value);

            if (ordinals.FreigabeBemerkung != null)
                poco.FreigabeBemerkung = reader.CheckForDBNull<String>(ordinals.FreigabeBemerkung.Value);

            return poco;
        }
        #pragma warning restore 168

        /// <summary>
        /// Fügt das angegebene WareneingangPositionPoco-Objekt in der Tabelle WareneingangPosition ein. Mit dem Aufruf
        /// dieser Methode geht der Besitz der Daten auf das WareneingangPositionPoco-Objekt über. Beispielsweise wird
        /// der Wert des automatisch generierten Primärschlüssels 'Id' bzw. des Datenbank generated Property 'Id'
        /// nachträglich in den poco geschrieben.
        /// </summary>
        /// <remarks>
        /// SQL insert code:
        /// <code>
        /// Insert into [WareneingangPosition](
        ///     [Kopf_Id], 
        ///     [PosNr], 
        ///     [Menge], 
        ///     [NaturalrabattMenge], 
        ///     [Wert], 
        ///     [WertAep], 
        ///     [WertKonditioniert], 
        ///     [PZN], 
        ///     [Bezeichnung], 
        ///     [Charge], 
        ///     [NettoPreis], 
        ///     [MWSt], 
        ///     [FreigabeBemerkung]
        /// ) OUTPUT INSERTED.[Id] Values (
        ///     ?, -- [Kopf_Id]
        ///     ?, -- [PosNr]
        ///     ?, -- [Menge]
        ///     ?, -- [NaturalrabattMenge]
        ///     ?, -- [Wert]
        ///     ?, -- [WertAep]
        ///     ?, -- [WertKonditioniert]
        ///     ?, -- [PZN]
        ///     ?, -- [Bezeichnung]
        ///     ?, -- [Charge]
        ///     ?, -- [NettoPreis]
        ///     ?, -- [MWSt]
        ///     ?  -- [FreigabeBemerkung]
        /// )
        /// </code>
        /// </remarks>
        public void Insert(WareneingangPositionPoco poco)
        {
            // OUTPUT INSERTED.[Id] makes the Insert return a one-row result holding the key the
            // database assigned, which is why the command runs with ExecuteReader.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [WareneingangPosition]([Kopf_Id], [PosNr], [Menge], [NaturalrabattMenge], [Wert], [WertAep], [WertKonditioniert], [PZN], [Bezeichnung], [Charge], [NettoPreis], [MWSt], [FreigabeBemerkung]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // A null Kopf writes NULL into Kopf_Id; otherwise the header's Id is written.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
#pragma warning disable 168
                // Parameters are added in the order of the column list because OLE DB binds "?" by
                // position. Moving one line here shifts every later value into the wrong column.
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15)
                {
                    Value = poco.Menge,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[NaturalrabattMenge]", OleDbType.Decimal, 15)
                {
                    Value = poco.NaturalrabattMenge,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                {
                    Value = poco.Wert,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[WertAep]", OleDbType.Decimal, 15)
                {
                    Value = poco.WertAep,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[WertKonditioniert]", OleDbType.Decimal, 15)
                {
                    Value = poco.WertKonditioniert,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                // Null strings are mapped to DBNull.Value, so the column is stored as SQL NULL.
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100).Value = (object)poco.Charge ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15)
                {
                    Value = poco.NettoPreis,
                    Precision = 15,
                    Scale = 2
                });
                // The enum is stored as its underlying integer, which ReaderToPoco casts back to
                // MWStEnum.
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer).Value = (int)poco.MWSt;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
#pragma warning restore 168

                // CommandType.Text makes the provider treat the string as SQL and not as a
                // procedure name.
                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    // Read moves to the single OUTPUT row, and GetInt32(0) takes the new Id from
                    // its only column, so the poco holds its database key after the call.
                    reader.Read();
                    poco.Id = reader.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Fügt die in <paramref name="pocos"/> enthaltenen Daten in der Tabelle WareneingangPosition ein.
        /// </summary>
        /// <remarks>
        /// SQL insert code:
        /// <code>
        /// Insert into [WareneingangPosition](
        ///     [Kopf_Id], 
        ///     [PosNr], 
        ///     [Menge], 
        ///     [NaturalrabattMenge], 
        ///     [Wert], 
        ///     [WertAep], 
        ///     [WertKonditioniert], 
        ///     [PZN], 
        ///     [Bezeichnung], 
        ///     [Charge], 
        ///     [NettoPreis], 
        ///     [MWSt], 
        ///     [FreigabeBemerkung]
        /// ) OUTPUT INSERTED.[Id] Values (
        ///     ?, -- [Kopf_Id]
        ///     ?, -- [PosNr]
        ///     ?, -- [Menge]
        ///     ?, -- [NaturalrabattMenge]
        ///     ?, -- [Wert]
        ///     ?, -- [WertAep]
        ///     ?, -- [WertKonditioniert]
        ///     ?, -- [PZN]
        ///     ?, -- [Bezeichnung]
        ///     ?, -- [Charge]
        ///     ?, -- [NettoPreis]
        ///     ?, -- [MWSt]
        ///     ?  -- [FreigabeBemerkung]
        /// )
        /// </code>
        /// </remarks>
        public int Insert(IEnumerable<WareneingangPositionPoco> pocos)
        {
            int count = 0;

            using (IDbCommand cmd = _cmdFactory.CreateOleDbCommand("Insert into [WareneingangPosition]([Kopf_Id], [PosNr], [Menge], [NaturalrabattMenge], [Wert], [WertAep], [WertKonditioniert], [PZN], [Bezeichnung], [Charge], [NettoPreis], [MWSt], [FreigabeBemerkung]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)"))
            {
                // Parameters are declared once, without values and in positional order. The loop
                // below only replaces their Value, so this declaration order must match the column
                // list.
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NaturalrabattMenge]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[WertAep]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[WertKonditioniert]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);

                cmd.CommandType = CommandType.Text;
                // The command is prepared once and then run again for each poco.
                cmd.Prepare();
                // Each poco is a separate statement, and no transaction is shown here. If one
                // insert throws, the rows inserted before it remain and the count is not returned.
                foreach (WareneingangPositionPoco poco in pocos)
                {
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[PosNr]"].Value = poco.PosNr;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    cmd.Parameters["[NaturalrabattMenge]"].Value = poco.NaturalrabattMenge;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertAep]"].Value = poco.WertAep;
                    cmd.Parameters["[WertKonditioniert]"].Value = poco.WertKonditioniert;
                    cmd.Parameters["[PZN]"].Value = poco.PZN;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[Charge]"].Value = (object)poco.Charge ?? DBNull.Value;
                    cmd.Parameters["[NettoPreis]"].Value = poco.NettoPreis;
                    cmd.Parameters["[MWSt]"].Value = (int)poco.MWSt;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;

                    // Each run returns its own OUTPUT row, which is read and disposed before the
                    // next poco rebinds the parameters.
                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        reader.Read();
                        poco.Id = reader.GetInt32(0);
                    }

                    // Each run either inserts one row or throws, so a completed loop counts every
                    // poco; for example, 3 pocos give 3.
                    ++count;
                }
            }

            // An empty sequence returns 0 without running any statement.
            return count;
        }


        /// <summary>
        /// Aktualisiert die Datensätze von WareneingangPosition auf die Werte geäendert in 'poco'. Die Menge der betroffenen
        /// Datensätze wird auf einen oder kein Datensatz eingeschränkt über den Primärschlüssel 'Id'.
        /// </summary>
        /// <remarks>
        /// SQL update code:
        /// <code>
        /// Update [WareneingangPosition] Set 
        ///     [Kopf_Id]=?, -- [Kopf_Id]
        ///     [PosNr]=?, -- [PosNr]
        ///     [Menge]=?, -- [Menge]
        ///     [NaturalrabattMenge]=?, -- [NaturalrabattMenge]
        ///     [Wert]=?, -- [Wert]
        ///     [WertAep]=?, -- [WertAep]
        ///     [WertKonditioniert]=?, -- [WertKonditioniert]
        ///     [PZN]=?, -- [PZN]
        ///     [Bezeichnung]=?, -- [Bezeichnung]
        ///     [Charge]=?, -- [Charge]
        ///     [NettoPreis]=?, -- [NettoPreis]
        ///     [MWSt]=?, -- [MWSt]
        ///     [FreigabeBemerkung]=?  -- [FreigabeBemerkung]
        ///  Where [Id]=? -- [Id]
        /// </code>
        /// </remarks>
        public bool Update(WareneingangPositionPoco poco)
        {
            // Every data column is overwritten from the poco, including Kopf_Id, and only Id
            // selects the row.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [WareneingangPosition] Set [Kopf_Id]=?, [PosNr]=?, [Menge]=?, [NaturalrabattMenge]=?, [Wert]=?, [WertAep]=?, [WertKonditioniert]=?, [PZN]=?, [Bezeichnung]=?, [Charge]=?, [NettoPreis]=?, [MWSt]=?, [FreigabeBemerkung]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer).Value = poco.Kopf?.Id ?? (object)DBNull.Value;
#pragma warning disable 168
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer).Value = poco.PosNr;
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15)
                {
                    Value = poco.Menge,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[NaturalrabattMenge]", OleDbType.Decimal, 15)
                {
                    Value = poco.NaturalrabattMenge,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15)
                {
                    Value = poco.Wert,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[WertAep]", OleDbType.Decimal, 15)
                {
                    Value = poco.WertAep,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add(new OleDbParameter("[WertKonditioniert]", OleDbType.Decimal, 15)
                {
                    Value = poco.WertKonditioniert,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add("[PZN]", OleDbType.Integer).Value = poco.PZN;
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255).Value = (object)poco.Bezeichnung ?? DBNull.Value;
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100).Value = (object)poco.Charge ?? DBNull.Value;
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15)
                {
                    Value = poco.NettoPreis,
                    Precision = 15,
                    Scale = 2
                });
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer).Value = (int)poco.MWSt;
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000).Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                // Id is bound last because its "?" sits in the Where clause after the Set list.
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
#pragma warning restore 168


                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // Returns true when at least one row changed and false when no row has that Id.
                return (cmd.ExecuteNonQuery() > 0);
            }
        }

        /// <summary>
        /// Aktualisiert die Datensätze von WareneingangPositions auf die Werte geäendert in 'poco'. Die Menge der betroffenen
        /// Datensätze wird auf einen oder kein Datensatz eingeschränkt über den Primärschlüssel 'Id'.
        /// </summary>
        /// <remarks>
        /// SQL update code:
        /// <code>
        /// Update [WareneingangPosition] Set 
        ///     [Kopf_Id]=?, -- [Kopf_Id]
        ///     [PosNr]=?, -- [PosNr]
        ///     [Menge]=?, -- [Menge]
        ///     [NaturalrabattMenge]=?, -- [NaturalrabattMenge]
        ///     [Wert]=?, -- [Wert]
        ///     [WertAep]=?, -- [WertAep]
        ///     [WertKonditioniert]=?, -- [WertKonditioniert]
        ///     [PZN]=?, -- [PZN]
        ///     [Bezeichnung]=?, -- [Bezeichnung]
        ///     [Charge]=?, -- [Charge]
        ///     [NettoPreis]=?, -- [NettoPreis]
        ///     [MWSt]=?, -- [MWSt]
        ///     [FreigabeBemerkung]=?  -- [FreigabeBemerkung]
        ///  Where [Id]=? -- [Id]
        /// </code>
        /// </remarks>
        public int Update(IEnumerable<WareneingangPositionPoco> pocos)
        {
            // Counts only the pocos whose Id matched a row.
            int count = 0;

            using (var cmd = _cmdFactory.CreateOleDbCommand("Update [WareneingangPosition] Set [Kopf_Id]=?, [PosNr]=?, [Menge]=?, [NaturalrabattMenge]=?, [Wert]=?, [WertAep]=?, [WertKonditioniert]=?, [PZN]=?, [Bezeichnung]=?, [Charge]=?, [NettoPreis]=?, [MWSt]=?, [FreigabeBemerkung]=?\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Kopf_Id]", OleDbType.Integer);
                cmd.Parameters.Add("[PosNr]", OleDbType.Integer);
                cmd.Parameters.Add(new OleDbParameter("[Menge]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[NaturalrabattMenge]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[Wert]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[WertAep]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add(new OleDbParameter("[WertKonditioniert]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add("[PZN]", OleDbType.Integer);
                cmd.Parameters.Add("[Bezeichnung]", OleDbType.VarWChar, 255);
                cmd.Parameters.Add("[Charge]", OleDbType.VarWChar, 100);
                cmd.Parameters.Add(new OleDbParameter("[NettoPreis]", OleDbType.Decimal, 15){Precision = 15, Scale = 2});
                cmd.Parameters.Add("[MWSt]", OleDbType.Integer);
                cmd.Parameters.Add("[FreigabeBemerkung]", OleDbType.VarWChar, 1000);
                // Declared last to match the trailing Where placeholder.
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (WareneingangPositionPoco poco in pocos)
                {
                    cmd.Parameters["[Kopf_Id]"].Value = poco.Kopf?.Id ?? (object)DBNull.Value;
                    cmd.Parameters["[PosNr]"].Value = poco.PosNr;
                    cmd.Parameters["[Menge]"].Value = poco.Menge;
                    cmd.Parameters["[NaturalrabattMenge]"].Value = poco.NaturalrabattMenge;
                    cmd.Parameters["[Wert]"].Value = poco.Wert;
                    cmd.Parameters["[WertAep]"].Value = poco.WertAep;
                    cmd.Parameters["[WertKonditioniert]"].Value = poco.WertKonditioniert;
                    cmd.Parameters["[PZN]"].Value = poco.PZN;
                    cmd.Parameters["[Bezeichnung]"].Value = (object)poco.Bezeichnung ?? DBNull.Value;
                    cmd.Parameters["[Charge]"].Value = (object)poco.Charge ?? DBNull.Value;
                    cmd.Parameters["[NettoPreis]"].Value = poco.NettoPreis;
                    cmd.Parameters["[MWSt]"].Value = (int)poco.MWSt;
                    cmd.Parameters["[FreigabeBemerkung]"].Value = (object)poco.FreigabeBemerkung ?? DBNull.Value;
                    cmd.Parameters["[Id]"].Value = poco.Id;

                    // Pocos whose Id matches no row are skipped in the count; for example, three
                    // pocos with one unknown Id give 2.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++count;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Löscht den Datensatz von WareneingangPosition. Die Menge der betroffenen Datensätze wird auf einen
        /// oder kein Datensatz eingeschränkt über den Primärschlüssel 'Id'.
        /// </summary>
        /// <remarks>
        /// SQL delete code:
        /// <code>
        /// Delete From [WareneingangPosition]
        ///  Where [Id]=? -- [Id]
        /// </code>
        /// </remarks>
        public void Delete(WareneingangPositionPoco poco)
        {
            // Removes at most the one row whose key equals poco.Id.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [WareneingangPosition]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                // The affected-row count is discarded, so deleting an Id that does not exist
                // returns with no sign of it.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Löscht die in <paramref name="pocos"/> enthaltenen Datensätze.
        /// </summary>
        /// <remarks>
        /// SQL delete code:
        /// <code>
        /// Delete From [WareneingangPosition]
        ///  Where [Id]=? -- [Id]
        /// </code>
        /// </remarks>
        public int Delete(IEnumerable<WareneingangPositionPoco> pocos)
        {
            int count = 0;

            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [WareneingangPosition]\r\n  Where [Id]=?"))
            {
                cmd.Parameters.Add("[Id]", OleDbType.Integer);

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                foreach (WareneingangPositionPoco poco in pocos)
                {
                    // Only the Id is rebound for each poco on the prepared command.
                    cmd.Parameters["[Id]"].Value = poco.Id;

                    // Counts actual deletions. A repeated Id in the sequence counts once, because
                    // the second run finds no row.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ++count;
                    }
                }

            }

            return count;
        }

        /// <summary>
        /// Löscht alle Datensätze.
        /// </summary>
        /// <remarks>
        /// SQL delete code:
        /// <code>
        /// Delete From [WareneingangPosition]
        /// </code>
        /// </remarks>
        public void DeleteAll()
        {
            // Without a Where clause this removes every row of the table.
            using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [WareneingangPosition]"))
            {

                cmd.CommandType = CommandType.Text;
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        #region Post conditioning of relation done by ReadAllFromCmd(...)

        // Nothing to do here!
        private List<WareneingangPositionPoco> ReadAllFromCmdPostProcessRelations(List<WareneingangPositionPoco> result,
            bool includeRelations)
        {
            // Returns the same list instance unchanged, whatever includeRelations is.
            return result;
        }

        #endregion
    }
}
