/*
 * Maps the [RueckstandSession] SQL table to RueckstandSessionPoco objects through OleDb commands
 * from the injected command factory. Reads build SQL text from the select column list, bind values
 * as positional ? parameters, and pass the command to ReadAllFromCmd, which turns each row into a
 * poco via ReaderToPoco using a ColumnOrdinals map of column positions. Writes bind every non-key
 * column in one fixed order, and the batch variants prepare a single command once and rebind it
 * for each item. Foreign keys come back as key-only placeholder pocos holding just an Id, or as
 * null when the column is NULL. Extra queries pick active, prepared or non-active sessions by
 * status and start time.
 */
namespace JALRINIX.Common.Model.DAO.MsSQL;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using QUAVABEX.Collections;
using Obleza.DB;
using Obleza.DB.DAO;
using Common;
using Poco;

/// <summary>
/// The DaoBaseRange overrides expose the table layout (name, alias, column lists, ordinals), while
/// the query and write methods below build their own SQL text.
/// </summary>
public class RueckstandSessionDao
    : DaoBaseRange<RueckstandSessionPoco, RueckstandSessionDao.ColumnOrdinals>
    , IRueckstandSessionDao
{
    /// <summary>
    /// Bracketed so SQL Server reads the name as a quoted identifier; it is used by Table and by
    /// the aliased table list built in the constructor.
    /// </summary>
    private const string _table = "[RueckstandSession]";
    private readonly string _tableQualifier;
    private readonly string _joinedSelectTables;
    /// <summary>
    /// This order sets the reader positions. It must stay aligned with
    /// _defaultSelectColumnsOrdinals, where [Id] is 0 and [RekoLieferant_Id] is 7, because
    /// ReaderToPoco reads by position, not by name.
    /// </summary>
    private const string _defaultSelectColumns 
        = "[Id], [Start], [ErledigtAm], [Status], [Vertriebsweg_Id], [AngelegtVon_Id], [ErledigtVon_Id], [RekoLieferant_Id]";
    private readonly string _joinedSelectColumns;
    /// <summary>
    /// Set once by the constructor through GetJoinedOrdinals; with the shown implementation it
    /// equals the default MaxOrdinal, 7.
    /// </summary>
    private readonly int _defaultJoinedSelectMaxOrdinal;
    /// <summary>
    /// Group size DoFindByKey walks the keys in; each key still runs its own query.
    /// </summary>
    private const int _findByKeyBatchSize = 500;

    public override string Table
    {
        get
        {
            return _table;
        }
    }

    public override string TableQualifier
    {
        get
        {
            return _tableQualifier;
        }
    }

    public override string JoinedSelectTables
    {
        get
        {
            return _joinedSelectTables;
        }
    }

    public override string DefaultSelectColumns
    {
        get
        {
            return _defaultSelectColumns;
        }
    }

    public override string JoinedSelectColumns
    {
        get
        {
            return _joinedSelectColumns;
        }
    }

    /// <summary>
    /// Each Add* helper appends one typed parameter named after its column unless paramName is
    /// given. OleDb binds ? placeholders by position, so callers must add parameters in the order
    /// the ? marks appear in their SQL; the name only serves lookups in the collection.
    /// </summary>
    internal static OleDbParameter AddId(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[Id]", OleDbType.Integer);
    }

    /// <summary>
    /// Uses OleDbType.Date, as Insert and Update do for this column.
    /// </summary>
    internal static OleDbParameter AddStart(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[Start]", OleDbType.Date);
    }

    internal static OleDbParameter AddErledigtAm(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[ErledigtAm]", OleDbType.Date);
    }

    /// <summary>
    /// Bound as an integer, the underlying value of RueckstandSessionStatus as cast in Insert and
    /// Update.
    /// </summary>
    internal static OleDbParameter AddStatus(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[Status]", OleDbType.Integer);
    }

    internal static OleDbParameter AddVertriebsweg_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[Vertriebsweg_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddAngelegtVon_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[AngelegtVon_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddErledigtVon_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[ErledigtVon_Id]", OleDbType.Integer);
    }

    internal static OleDbParameter AddRekoLieferant_Id(OleDbParameterCollection dbParams, string paramName = null)
    {
        return dbParams.Add(paramName ?? "[RekoLieferant_Id]", OleDbType.Integer);
    }

    public override RueckstandSessionDao.ColumnOrdinals DefaultSelectOrdinals
    {
        get
        {
            return _defaultSelectColumnsOrdinals;
        }
    }

    /// <summary>
    /// For the default ordinals 0 to 7 this yields 7.
    /// </summary>
    public override int DefaultSelectMaxOrdinal
    {
        get
        {
            return _defaultSelectColumnsOrdinals.MaxOrdinal;
        }
    }

    public override int DefaultJoinedSelectMaxOrdinal
    {
        get
        {
            return _defaultJoinedSelectMaxOrdinal;
        }
    }

    /// <summary>
    /// Only ever assigned null in the constructor.
    /// </summary>
    public Action<OleDbDataReader, RueckstandSessionPoco, IntPtr> JoinedSelectReading { get; }

    /// <summary>
    /// Position of each column in _defaultSelectColumns; a null field would mean the column is
    /// absent, and ReaderToPoco would skip it.
    /// </summary>
    protected readonly ColumnOrdinals _defaultSelectColumnsOrdinals = new ColumnOrdinals()
    {
        Id = 0
        , Start = 1
        , ErledigtAm = 2
        , Status = 3
        , Vertriebsweg_Id = 4
        , AngelegtVon_Id = 5
        , ErledigtVon_Id = 6
        , RekoLieferant_Id = 7
    };

    /// <summary>
    /// Supplies every OleDb command this class runs.
    /// </summary>
    protected readonly IOleDbCommandFactorySingleDS _cmdFactory;

    /// <summary>
    /// Rejects a null factory, then derives the aliased table and column strings used for joined
    /// selects.
    /// </summary>
    public RueckstandSessionDao(IOleDbCommandFactorySingleDS oleDbCmdFactory)
    {
        _cmdFactory = oleDbCmdFactory
            ?? throw new ArgumentNullException(nameof(oleDbCmdFactory));
        // Must be assigned before the next two lines, because the TableQualifier property reads
        // this field.
        _tableQualifier = string.Intern("rs");
        // Produces "[RueckstandSession] rs".
        _joinedSelectTables = string.Intern(Table + " " + TableQualifier);
        // Prefixes each bracketed column with the alias, so "[Id], [Start], ..." becomes "rs.[Id],
        // rs.[Start], ...". Interning keeps one shared copy of each string.
        _joinedSelectColumns = string.Intern(_defaultSelectColumns.Replace("[", TableQualifier + ".["));
        #region create_joined_ordinals_if_needed
        // Fills _defaultJoinedSelectMaxOrdinal; the returned value is discarded here.
        GetJoinedOrdinals(includeRelations: true, ordinals: DefaultSelectOrdinals, maxOrdinal: out _defaultJoinedSelectMaxOrdinal);
        #endregion create_joined_ordinals_if_needed
        #region create_ReadSetter_if_needed
        JoinedSelectReading = null;
        #endregion create_ReadSetter_if_needed
    }



    /// <summary>
    /// Reports ordinals.MaxOrdinal as the last used position and returns null, meaning no
    /// joined-column reader exists; ReadAllFromCmd checks for that null before it would call
    /// JoinedSelectReading.
    /// </summary>
    private IntPtr? GetJoinedOrdinals(bool includeRelations, ColumnOrdinals ordinals, out int maxOrdinal)
    {
        maxOrdinal = ordinals.MaxOrdinal;
        return null;
    }


    /// <summary>
    /// Selects every row; the column and table lists come from SelectColumns and SelectTables for
    /// the given includeRelations flag.
    /// </summary>
    protected override ICollection<RueckstandSessionPoco> DoReadAll(bool includeRelations)
    {
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations));
        return ReadAllFromCmd(cmd, includeRelations);
    }

    public override RueckstandSessionPoco FindOneByKey(RueckstandSessionPoco poco, bool includeRelations = true)
    {
        // The filter names the column through TableQualifier, so it relies on the selected tables
        // carrying that alias.
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations)
            + "\r\n Where " + TableQualifier + ".[Id]=?");
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        // SingleOrDefault returns null when no row has the Id and throws if more than one does.
        return ReadAllFromCmd(cmd, includeRelations).SingleOrDefault();
    }

    /// <summary>
    /// Looks up each given poco by its Id in input order; a key with no row adds a null entry, so
    /// the result keeps one entry per input key.
    /// </summary>
    protected override ICollection<RueckstandSessionPoco> DoFindByKey(IEnumerable<RueckstandSessionPoco> primaryKeys, bool includeRelations)
    {
        var result = new List<RueckstandSessionPoco>();
        // Keys are walked in groups of _findByKeyBatchSize, but each key is still fetched by its
        // own FindOneByKey query.
        foreach (var batch in primaryKeys.Batch(_findByKeyBatchSize))
            foreach (var p in batch)
                result.Add(FindOneByKey(p, includeRelations));
        return result;
    }



    /// <summary>
    /// Returns sessions whose Vertriebsweg_Id equals the given poco's Id. The temporary poco only
    /// carries the key into the same null-safe expression the writes use. A null foreignKey binds
    /// DBNull, and because "= NULL" is not true under standard SQL comparison, no row matches.
    /// </summary>
    public ICollection<RueckstandSessionPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
    {
        var poco = new RueckstandSessionPoco()
        {
            Vertriebsweg = foreignKey
        };
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations)
            + "\r\n Where " + TableQualifier + ".[Vertriebsweg_Id]=?");
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
    }

    /// <summary>
    /// Same pattern as FindByFKeyVertriebsweg, filtering on the creating user's Id in
    /// [AngelegtVon_Id].
    /// </summary>
    public ICollection<RueckstandSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
    {
        var poco = new RueckstandSessionPoco()
        {
            AngelegtVon = foreignKey
        };
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations)
            + "\r\n Where " + TableQualifier + ".[AngelegtVon_Id]=?");
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
    }

    /// <summary>
    /// Same pattern, filtering on [ErledigtVon_Id]; a null user binds DBNull.
    /// </summary>
    public ICollection<RueckstandSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
    {
        var poco = new RueckstandSessionPoco()
        {
            ErledigtVon = foreignKey
        };
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations)
            + "\r\n Where " + TableQualifier + ".[ErledigtVon_Id]=?");
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
    }

    /// <summary>
    /// Same pattern, filtering on the archive node Id in [RekoLieferant_Id].
    /// </summary>
    public ICollection<RueckstandSessionPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
    {
        var poco = new RueckstandSessionPoco()
        {
            RekoLieferant = foreignKey
        };
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + SelectColumns(includeRelations)
            + " From " + SelectTables(includeRelations)
            + "\r\n Where " + TableQualifier + ".[RekoLieferant_Id]=?");
        cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, includeRelations);
    }



    /// <summary>
    /// Runs the command and maps each row. readCustomColumns lets a caller read extra columns and
    /// receives maxOrdinal, so it knows where the known columns end.
    /// </summary>
    protected override List<RueckstandSessionPoco> ReadAllFromCmd(Obleza.DB.IDbCommand cmd, bool includeRelations, ColumnOrdinals ordinals
        , Action<OleDbDataReader, RueckstandSessionPoco, int>? readCustomColumns = null)
    {
        var result = new List<RueckstandSessionPoco>();
        using (var cmdr = cmd.ExecuteReader())
        {
            // Computed after the reader opens but before the first row; with the shown
            // GetJoinedOrdinals it is null, and maxOrdinal is the highest ordinal, 7 for the
            // defaults.
            var readSetter = GetJoinedOrdinals(includeRelations, ordinals, out int maxOrdinal);
            while (cmdr.Read())
            {
                var rv = ReaderToPoco(cmdr, includeRelations, ordinals);
                // Rows for which ReaderToPoco yields null are left out of the result.
                if (rv != null)
                {
                    #region JoinedSelectColumns
                    // Joined columns are read only when relations were requested and a setter
                    // exists.
                    if (includeRelations && readSetter != null)
                        JoinedSelectReading(cmdr, rv, readSetter.Value);
                    #endregion JoinedSelectColumns
                    readCustomColumns?.Invoke(cmdr, rv, maxOrdinal);
                    result.Add(rv);
                }
            }
        }
        return ReadAllFromCmdPostProcessRelations(result, includeRelations); //Just to be safe for all variations, call always
    }

    /// <summary>
    /// Each relation starts as a key-only placeholder; its Id is then set from the foreign-key
    /// column, or the relation is set to null when that column is NULL. Example: [Vertriebsweg_Id]
    /// = 12 gives a Vertriebsweg with IsKeyOnly true and Id 12, while NULL gives Vertriebsweg null.
    /// </summary>
    protected override RueckstandSessionPoco ReaderToPoco(OleDbDataReader reader, ColumnOrdinals ordinals)
    {
        var poco = new RueckstandSessionPoco();
        poco.Vertriebsweg = new VertriebswegPoco() { IsKeyOnly = true };
        poco.AngelegtVon = new UserPoco() { IsKeyOnly = true };
        poco.ErledigtVon = new UserPoco() { IsKeyOnly = true };
        poco.RekoLieferant = new ArchiveNodePoco() { IsKeyOnly = true };
        // Columns whose ordinal is null are not read and keep their default values.
        if (ordinals.Id.HasValue)
            poco.Id = reader.GetFieldValue<int>(ordinals.Id.Value);
        if (ordinals.Start.HasValue)
            poco.Start = reader.CheckForDBNull<DateTime?>(ordinals.Start.Value);
        if (ordinals.ErledigtAm.HasValue)
            poco.ErledigtAm = reader.CheckForDBNull<DateTime?>(ordinals.ErledigtAm.Value);
        // The integer is cast to the nullable enum; a number with no named member still casts
        // without error.
        if (ordinals.Status.HasValue)
            poco.Status = (RueckstandSessionStatus?)reader.CheckForDBNull<int?>(ordinals.Status.Value);
        if (ordinals.Vertriebsweg_Id.HasValue && poco.Vertriebsweg != null)
        {
            #pragma warning disable S1066 // Mergeable if statements should be combined (as they can only be when using the same reader twice)
            // The value is read once and tested for both null and DBNull before the cast; the
            // (int) cast unboxes, so the column must come back as Int32.
            var v = reader.GetValue(ordinals.Vertriebsweg_Id.Value);
            if (v != null && v != DBNull.Value)
                poco.Vertriebsweg.Id = (int)v;
            else
                poco.Vertriebsweg = null;
            #pragma warning restore S1066 // Mergeable if statements should be combined
        }
        if (ordinals.AngelegtVon_Id.HasValue && poco.AngelegtVon != null)
        {
            #pragma warning disable S1066 // Mergeable if statements should be combined (as they can only be when using the same reader twice)
            var v = reader.GetValue(ordinals.AngelegtVon_Id.Value);
            if (v != null && v != DBNull.Value)
                poco.AngelegtVon.Id = (int)v;
            else
                poco.AngelegtVon = null;
            #pragma warning restore S1066 // Mergeable if statements should be combined
        }
        if (ordinals.ErledigtVon_Id.HasValue && poco.ErledigtVon != null)
        {
            #pragma warning disable S1066 // Mergeable if statements should be combined (as they can only be when using the same reader twice)
            var v = reader.GetValue(ordinals.ErledigtVon_Id.Value);
            if (v != null && v != DBNull.Value)
                poco.ErledigtVon.Id = (int)v;
            else
                poco.ErledigtVon = null;
            #pragma warning restore S1066 // Mergeable if statements should be combined
        }
        if (ordinals.RekoLieferant_Id.HasValue && poco.RekoLieferant != null)
        {
            #pragma warning disable S1066 // Mergeable if statements should be combined (as they can only be when using the same reader twice)
            var v = reader.GetValue(ordinals.RekoLieferant_Id.Value);
            if (v != null && v != DBNull.Value)
                poco.RekoLieferant.Id = (int)v;
            else
                poco.RekoLieferant = null;
            #pragma warning restore S1066 // Mergeable if statements should be combined
        }
        return poco;
    }

    /// <summary>
    /// Inserts one row and writes the generated key back to poco.Id. OUTPUT INSERTED.[Id] makes SQL
    /// Server return that key as a one-row result, so ExecuteReader is used instead of
    /// ExecuteNonQuery.
    /// </summary>
    public void Insert(RueckstandSessionPoco poco)
    {
        using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSession]([Start], [ErledigtAm], [Status], [Vertriebsweg_Id], [AngelegtVon_Id], [ErledigtVon_Id], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?)"))
        {
            // Parameters follow the order of the seven ? marks; a null property or relation binds
            // DBNull. [Id] is not sent because the database generates it.
            cmd.Parameters.Add("[Start]", OleDbType.Date).Value = (object?)poco.Start ?? DBNull.Value;
            cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = (object?)poco.ErledigtAm ?? DBNull.Value;
            // Cast to int? first, so a null status binds DBNull and any other value binds its
            // integer.
            cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = (object?)((int?)poco.Status) ?? DBNull.Value;
            cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
            cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
            cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
            cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            using (var rdr = cmd.ExecuteReader())
            {
                // Reads the single OUTPUT row; column 0 is the new Id.
                rdr.Read();
                poco.Id = rdr.GetInt32(0);
            }
        }
    }

    /// <summary>
    /// Inserts each poco with one prepared command, rebinding the seven values per item and
    /// assigning each returned Id; returns how many pocos were inserted.
    /// </summary>
    public int Insert(IEnumerable<RueckstandSessionPoco> pocos)
    {
        int rv = 0;
        using (var cmd = _cmdFactory.CreateOleDbCommand("Insert into [RueckstandSession]([Start], [ErledigtAm], [Status], [Vertriebsweg_Id], [AngelegtVon_Id], [ErledigtVon_Id], [RekoLieferant_Id]) OUTPUT INSERTED.[Id] Values (?, ?, ?, ?, ?, ?, ?)"))
        {
            // Declared once in ? order; only their values change per poco, which lets the prepared
            // command be reused.
            cmd.Parameters.Add("[Start]", OleDbType.Date);
            cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
            cmd.Parameters.Add("[Status]", OleDbType.Integer);
            cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            foreach (var poco in pocos)
            {
                cmd.Parameters["[Start]"].Value = (object?)poco.Start ?? DBNull.Value;
                cmd.Parameters["[ErledigtAm]"].Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                cmd.Parameters["[Status]"].Value = (object?)((int?)poco.Status) ?? DBNull.Value;
                cmd.Parameters["[Vertriebsweg_Id]"].Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters["[AngelegtVon_Id]"].Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                cmd.Parameters["[ErledigtVon_Id]"].Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                cmd.Parameters["[RekoLieferant_Id]"].Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
                using (var rdr = cmd.ExecuteReader())
                {
                    rdr.Read();
                    poco.Id = rdr.GetInt32(0);
                }
                // Counted for each poco once its new Id has been read.
                rv++;
            }
        }
        return rv;
    }

    /// <summary>
    /// Overwrites all non-key columns of the row with poco.Id; returns true when at least one row
    /// was affected and false when no row has that Id.
    /// </summary>
    public bool Update(RueckstandSessionPoco poco)
    {
        using var cmd = _cmdFactory.CreateOleDbCommand("Update [RueckstandSession]"
            + " Set [Start]=?, [ErledigtAm]=?, [Status]=?, [Vertriebsweg_Id]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [RekoLieferant_Id]=?\r\n"
            + "  Where [Id]=?");
        cmd.Parameters.Add("[Start]", OleDbType.Date).Value = (object?)poco.Start ?? DBNull.Value;
        cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date).Value = (object?)poco.ErledigtAm ?? DBNull.Value;
        cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = (object?)((int?)poco.Status) ?? DBNull.Value;
        cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer).Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer).Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer).Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
        cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
        // Added last because [Id] is the last ? in the statement.
        cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.Prepare();
        return cmd.ExecuteNonQuery() > 0;
    }

    /// <summary>
    /// The statement is prepared once and rebound per poco; the result counts the pocos whose Id
    /// matched a row.
    /// </summary>
    public int Update(IEnumerable<RueckstandSessionPoco> pocos)
    {
        int rv = 0;
        using (var cmd = _cmdFactory.CreateOleDbCommand("Update [RueckstandSession]"
            + " Set [Start]=?, [ErledigtAm]=?, [Status]=?, [Vertriebsweg_Id]=?, [AngelegtVon_Id]=?, [ErledigtVon_Id]=?, [RekoLieferant_Id]=?\r\n"
            + "  Where [Id]=?"))
        {
            cmd.Parameters.Add("[Start]", OleDbType.Date);
            cmd.Parameters.Add("[ErledigtAm]", OleDbType.Date);
            cmd.Parameters.Add("[Status]", OleDbType.Integer);
            cmd.Parameters.Add("[Vertriebsweg_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[AngelegtVon_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[ErledigtVon_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer);
            cmd.Parameters.Add("[Id]", OleDbType.Integer);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            foreach (var poco in pocos)
            {
                cmd.Parameters["[Start]"].Value = (object?)poco.Start ?? DBNull.Value;
                cmd.Parameters["[ErledigtAm]"].Value = (object?)poco.ErledigtAm ?? DBNull.Value;
                cmd.Parameters["[Status]"].Value = (object?)((int?)poco.Status) ?? DBNull.Value;
                cmd.Parameters["[Vertriebsweg_Id]"].Value = (object?)poco.Vertriebsweg?.Id ?? DBNull.Value;
                cmd.Parameters["[AngelegtVon_Id]"].Value = (object?)poco.AngelegtVon?.Id ?? DBNull.Value;
                cmd.Parameters["[ErledigtVon_Id]"].Value = (object?)poco.ErledigtVon?.Id ?? DBNull.Value;
                cmd.Parameters["[RekoLieferant_Id]"].Value = (object?)poco.RekoLieferant?.Id ?? DBNull.Value;
                cmd.Parameters["[Id]"].Value = poco.Id;
                if (cmd.ExecuteNonQuery() > 0)
                    rv++;
            }
        }
        return rv;
    }

    /// <summary>
    /// Deletes the row with poco.Id; the affected-row count is not returned, so an absent Id passes
    /// without notice.
    /// </summary>
    public void Delete(RueckstandSessionPoco poco)
    {
        using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSession]\r\n  Where [Id]=?"))
        {
            cmd.Parameters.Add("[Id]", OleDbType.Integer).Value = poco.Id;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns how many of the given Ids matched a row.
    /// </summary>
    public int Delete(IEnumerable<RueckstandSessionPoco> pocos)
    {
        int rv = 0;
        using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSession]\r\n  Where [Id]=?"))
        {
            cmd.Parameters.Add("[Id]", OleDbType.Integer);
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            foreach (var poco in pocos)
            {
                cmd.Parameters["[Id]"].Value = poco.Id;
                if (cmd.ExecuteNonQuery() > 0)
                    rv++;
            }
        }
        return rv;
    }

    /// <summary>
    /// Removes every row of the table, with no filter.
    /// </summary>
    public void DeleteAll()
    {
        using (var cmd = _cmdFactory.CreateOleDbCommand("Delete From [RueckstandSession]"))
        {
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Prepare();
            cmd.ExecuteNonQuery();
        }
    }


    /// <summary>
    /// Runs after every read and returns the list unchanged.
    /// </summary>
    private List<RueckstandSessionPoco> ReadAllFromCmdPostProcessRelations(List<RueckstandSessionPoco> result
        , bool includeRelations) => result; //Just to be safe for all variations

    /// <summary>
    /// Returns the node's active session only when it is also the node's latest one: the subquery
    /// takes the highest [Start] among rows with the same [RekoLieferant_Id]. If the latest row has
    /// another status, the result is null even when an older active row exists, and SingleOrDefault
    /// throws if two active rows share that start. The status is written into the text as an
    /// integer literal; the node Id is the only ?.
    /// </summary>
    public RueckstandSessionPoco GetActiveSession(ArchiveNodePoco rekoLieferant)
    {
        using var cmd = _cmdFactory.CreateOleDbCommand("Select " + _defaultSelectColumns + @" From [RueckstandSession] r
  Where ([Status]=" + ((int)RueckstandSessionStatus.Aktiv).ToString() + ") AND [RekoLieferant_Id]=?\r\n" +
@"    AND ([Start] = (SELECT max([Start]) From [RueckstandSession] rInner WHERE rInner.[RekoLieferant_Id]=r.[RekoLieferant_Id]))");
        cmd.Parameters.Add("[RekoLieferant_Id]", OleDbType.Integer).Value = (object?)rekoLieferant?.Id ?? DBNull.Value;
        return ReadAllFromCmd(cmd, false).SingleOrDefault();
    }

    /// <summary>
    /// The subquery takes the highest [Start] across the whole table, not per node, so only Prepare
    /// rows sharing that single newest timestamp are returned; the list is empty unless one of the
    /// newest rows is Prepare.
    /// </summary>
    public ICollection<RueckstandSessionPoco> GetPreparedSessions()
    {
        using var cmd = _cmdFactory.CreateOleDbCommand($"Select {_defaultSelectColumns} From [RueckstandSession]\r\n Where ([Status]={(int)RueckstandSessionStatus.Prepare}) AND ([Start] = (SELECT max([Start]) From [RueckstandSession]))");
        return ReadAllFromCmd(cmd, false);
    }

    /// <summary>
    /// Returns sessions whose status is anything but Aktiv, optionally limited by from and to on
    /// [Start], both bounds inclusive.
    /// </summary>
    public ICollection<RueckstandSessionPoco> GetInactiveSessions(DateTime? from, DateTime? to)
    {
        string cmdTextColumns = _defaultSelectColumns;
        var cmdText = $"Select {cmdTextColumns} From [RueckstandSession] r \r\n" +
                      "Where [Status] <> ?";
        // Filter text and parameters are appended under the same HasValue tests, so the ? marks
        // and bound values keep one order: status, then from, then to.
        if (from.HasValue)
            cmdText += $" and [Start] >= ?";
        if (to.HasValue)
            cmdText += $" and [Start] <= ?";
        using var cmd = _cmdFactory.CreateOleDbCommand(cmdText);
        cmd.Parameters.Add("[Status]", OleDbType.Integer).Value = RueckstandSessionStatus.Aktiv;
        if (from.HasValue)
            cmd.Parameters.Add("von", OleDbType.DBDate).Value = from.Value;
        if (to.HasValue)
            cmd.Parameters.Add("bis", OleDbType.DBDate).Value = to.Value;
        return ReadAllFromCmd(cmd, false);
    }





    #region Nested types

    /// <summary>
    /// Reader positions for one select list; each field holds that column's ordinal, or null when
    /// the column is not selected.
    /// </summary>
    public struct ColumnOrdinals
    {
        public int? Id;
        public int? Start;
        public int? ErledigtAm;
        public int? Status;
        public int? Vertriebsweg_Id;
        public int? AngelegtVon_Id;
        public int? ErledigtVon_Id;
        public int? RekoLieferant_Id;

        public int MaxOrdinal
        {
            get
            {
                // LINQ Max over nullable ints ignores nulls and yields null only when every field
                // is null, which becomes -1. For the defaults 0 to 7 it gives 7.
                return new[] { Id, Start, ErledigtAm, Status, Vertriebsweg_Id, AngelegtVon_Id, ErledigtVon_Id, RekoLieferant_Id }.Max() ?? -1;
            }
        }

        public int MinOrdinal
        {
            get
            {
                // Smallest set position by the same rule: 0 for the defaults, -1 when no field is
                // set.
                return new[] { Id, Start, ErledigtAm, Status, Vertriebsweg_Id, AngelegtVon_Id, ErledigtVon_Id, RekoLieferant_Id }.Min() ?? -1;
            }
        }
    }
    #endregion Nested types
}
