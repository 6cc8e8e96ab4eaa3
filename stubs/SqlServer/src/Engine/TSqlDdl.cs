// Stand-in for MS SQL Server (see ../../README.md): the DDL the upgrade chain sends, on SQLite.
// CREATE TABLE keeps the T-SQL column types as declared types (the readers map them back to CLR
// types); IDENTITY becomes INTEGER PRIMARY KEY AUTOINCREMENT (seeded), character columns compare
// case-insensitively (COLLATE NOCASE, as SQL Server's default collation), DEFAULTs are rewritten.
// ALTER TABLE ADD / ALTER COLUMN / DROP COLUMN and ADD CONSTRAINT .. DEFAULT rebuild the table where
// SQLite can't alter in place; PRIMARY KEY / UNIQUE constraints added later or named in CREATE TABLE
// become unique indexes named <table>$<constraint>; CREATE INDEX names are kept per table the same way. sp_rename renames
// tables, columns and indexes. CREATE / DROP SEQUENCE use __standin_sequences, CREATE / ALTER / DROP
// PROCEDURE __standin_procedures. CREATE DATABASE makes the catalog's file, DROP DATABASE deletes it.
// Accepted without effect, as nothing later relies on them: FOREIGN KEY and CHECK constraints (SQLite
// can't add them to an existing table; DROP CONSTRAINT of one is a no-op), ALTER DATABASE, logins,
// users, roles and GRANT / DENY / REVOKE, CREATE STATISTICS, ALTER INDEX (rebuild / reorganize).
// MERGE and UPDATE .. FROM are translated to SQLite UPDATE / INSERT / DELETE statements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal static class TSqlDdl
    {
        /// <summary>Runs a CREATE / ALTER / DROP statement; false where it is plain SQL for SQLite.</summary>
        public static bool Execute(Session s, IDictionary<string, object> vars, List<Tok> toks, List<Tok> w, int timeout)
        {
            string verb = w[0].Text.ToUpperInvariant();
            int k = 1;
            if (verb == "CREATE" && w.Count > 2 && w[1].IsWord("OR") && w[2].IsWord("ALTER")) { verb = "CREATE OR ALTER"; k = 3; }
            while (k < w.Count && (w[k].IsWord("UNIQUE") || w[k].IsWord("CLUSTERED") || w[k].IsWord("NONCLUSTERED"))) k++;
            string what = k < w.Count ? w[k].Text.ToUpperInvariant() : "";
            switch (what)
            {
                case "TABLE":
                    if (verb == "CREATE") { CreateTable(s, toks, w, k + 1, timeout); return true; }
                    if (verb == "ALTER") { AlterTable(s, toks, w, k + 1, timeout); return true; }
                    if (verb == "DROP")
                    {
                        int n = k + 1;
                        bool ifExists = w.Count > n + 1 && w[n].IsWord("IF") && w[n + 1].IsWord("EXISTS");
                        if (ifExists) n += 2;
                        foreach (var part in Split(w.Skip(n).ToList()))
                        {
                            string table = LastName(part);
                            Run(s, "DROP TABLE " + (ifExists ? "IF EXISTS " : "") + Session.Quote(table), timeout);
                            Run(s, "DELETE FROM sqlite_sequence WHERE name = '" + table.Replace("'", "''") + "'", timeout, ignoreErrors: true);
                        }
                        return true;
                    }
                    return false;
                case "INDEX":
                    if (verb == "CREATE") { CreateIndex(s, toks, w, timeout); return true; }
                    if (verb == "DROP")
                    {
                        // DROP INDEX name ON table  |  DROP INDEX table.name
                        int on = w.FindIndex(x => x.IsWord("ON"));
                        string table, index;
                        if (on > 0) { index = w[on - 1].Name; table = LastName(w.Skip(on + 1).ToList()); }
                        else { var names = w.Skip(k + 1).Where(x => x.IsIdent).Select(x => x.Name).ToList(); index = names.Last(); table = names[names.Count - 2]; }
                        Run(s, "DROP INDEX IF EXISTS " + Session.Quote(table + "$" + index), timeout);
                        return true;
                    }
                    if (verb == "ALTER") return true;   // REBUILD / REORGANIZE
                    return false;
                case "STATISTICS":
                    return true;
                case "SEQUENCE":
                    {
                        string name = DottedName(w, k + 1);
                        if (verb == "DROP") { Run(s, "DELETE FROM __standin_sequences WHERE name = @n COLLATE NOCASE", timeout, ("@n", name)); return true; }
                        long start = Number(w, "START", "WITH") ?? 1, inc = Number(w, "INCREMENT", "BY") ?? 1;
                        if (verb == "CREATE")
                            Run(s, "INSERT INTO __standin_sequences (name, current, increment) VALUES (@n, @c, @i)", timeout, ("@n", name), ("@c", start - inc), ("@i", inc));
                        else
                        {
                            long? restart = Number(w, "RESTART", "WITH");
                            if (restart != null) Run(s, "UPDATE __standin_sequences SET current = @c WHERE name = @n COLLATE NOCASE", timeout, ("@n", name), ("@c", restart.Value - inc));
                        }
                        return true;
                    }
                case "PROCEDURE":
                case "PROC":
                    {
                        string name = DottedName(w, k + 1);
                        if (verb == "DROP")
                        {
                            Run(s, "DELETE FROM __standin_procedures WHERE name = @n COLLATE NOCASE", timeout, ("@n", name));
                            return true;
                        }
                        if (verb == "CREATE")
                        {
                            var exists = s.ExecuteSimple("SELECT 1 FROM __standin_procedures WHERE name = @n COLLATE NOCASE", new Dictionary<string, object> { { "@n", name } }, false, timeout, out _, null);
                            if (exists[0].Rows.Count > 0) throw new StandInSqlError("There is already an object named '" + name + "' in the database.", 2714);
                        }
                        Run(s, "INSERT OR REPLACE INTO __standin_procedures (name, definition) VALUES (@n, @d)", timeout, ("@n", name), ("@d", TSqlTokens.Join(toks).Trim()));
                        return true;
                    }
                case "DATABASE":
                    {
                        string name = w[k + 1].Name;
                        if (verb == "CREATE" && w.Any(x => x.IsWord("ATTACH")))
                        {
                            TSqlAdmin.Attach(name, w);
                        }
                        else if (verb == "CREATE")
                        {
                            if (StandInSettings.CatalogExists(name)) throw new StandInSqlError("Database '" + name + "' already exists. Choose a different database name.", 1801);
                            using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = StandInSettings.CatalogFile(name), Pooling = false }.ToString()))
                            {
                                c.Open();
                                using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA user_version=1;"; cmd.ExecuteNonQuery(); }
                            }
                        }
                        else if (verb == "DROP")
                        {
                            int n = k + 1;
                            if (w.Count > n + 1 && w[n].IsWord("IF") && w[n + 1].IsWord("EXISTS")) { n += 2; name = w[n].Name; if (!StandInSettings.CatalogExists(name)) return true; }
                            if (!StandInSettings.CatalogExists(name)) throw new StandInSqlError("Cannot drop the database '" + name + "', because it does not exist or you do not have permission.", 3701);
                            s.DetachCatalog(name);
                            if (string.Equals(name, s.Catalog, StringComparison.OrdinalIgnoreCase)) throw new StandInSqlError("Cannot drop database \"" + name + "\" because it is currently in use.", 3702);
                            SqliteConnection.ClearAllPools();
                            string file = StandInSettings.CatalogFile(name);
                            foreach (string f in new[] { file, file + "-wal", file + "-shm", file + ".detached" }) if (File.Exists(f)) File.Delete(f);
                        }
                        if (verb != "ALTER") TSqlAdmin.RefreshDatabases(s);
                        return true;   // ALTER DATABASE: accepted
                    }
                case "LOGIN": case "USER": case "ROLE": case "SCHEMA": case "SYNONYM":
                    return true;
                case "VIEW":
                    {
                        string name = DottedName(w, k + 1);
                        if (verb == "DROP") { Run(s, "DROP VIEW IF EXISTS " + Session.Quote(name), timeout); return true; }
                        int asAt = w.FindIndex(k, x => x.IsWord("AS"));
                        string select = TSqlTokens.Join(toks.Skip(toks.IndexOf(w[asAt]) + 1));
                        if (verb != "CREATE") Run(s, "DROP VIEW IF EXISTS " + Session.Quote(name), timeout);
                        Run(s, "CREATE VIEW " + Session.Quote(name) + " AS " + TSqlRewriter.Rewrite(select, false, s.Catalog).Sql, timeout);
                        return true;
                    }
                case "TRIGGER": case "FUNCTION":
                    throw new StandInSqlError(what + " is not supported by the SQL Server stand-in.");
            }
            return false;
        }

        static long? Number(List<Tok> w, string a, string b)
        {
            int i = w.FindIndex(x => x.IsWord(a));
            if (i < 0 || i + 2 >= w.Count || !w[i + 1].IsWord(b)) return null;
            bool neg = w[i + 2].IsSym("-");
            return long.Parse(w[i + (neg ? 3 : 2)].Text, CultureInfo.InvariantCulture) * (neg ? -1 : 1);
        }

        /// <summary>The last part of a dotted name starting at w[start] (name, schema.name, db.schema.name).</summary>
        static string DottedName(List<Tok> w, int start)
        {
            string name = null;
            int i = start;
            if (i < w.Count && w[i].IsWord("IF") && i + 1 < w.Count && w[i + 1].IsWord("EXISTS")) i += 2;
            while (i < w.Count && w[i].IsIdent)
            {
                name = w[i].Name;
                if (i + 1 < w.Count && w[i + 1].IsSym(".")) { i += 2; continue; }
                break;
            }
            return name;
        }

        static string LastName(List<Tok> toks) => toks.Where(x => x.IsIdent).Select(x => x.Name).LastOrDefault();

        static List<List<Tok>> Split(List<Tok> toks)
        {
            var parts = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            foreach (Tok k in toks)
            {
                if (k.IsSym("(")) depth++;
                else if (k.IsSym(")")) depth--;
                if (depth == 0 && k.IsSym(",")) { parts.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(k);
            }
            if (cur.Any(x => !x.IsTrivia)) parts.Add(cur);
            return parts;
        }

        static int Run(Session s, string sql, int timeout, params (string, object)[] ps) => Run(s, sql, timeout, false, ps);

        static int Run(Session s, string sql, int timeout, bool ignoreErrors, params (string, object)[] ps)
        {
            using (var cmd = s.NewCommand(sql, timeout))
            {
                foreach (var (n, v) in ps) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
                try { return cmd.ExecuteNonQuery(); }
                catch (SqliteException) when (ignoreErrors) { return 0; }
            }
        }

        static List<object[]> Query(Session s, string sql, int timeout, params (string, object)[] ps)
        {
            var rows = new List<object[]>();
            using (var cmd = s.NewCommand(sql, timeout))
            {
                foreach (var (n, v) in ps) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        #region CREATE TABLE
        sealed class ColumnDef
        {
            public string Name;
            public string Sql;
            public bool Identity;
            public long Seed = 1;
        }

        static readonly HashSet<string> ConstraintWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOT", "NULL", "CONSTRAINT", "PRIMARY", "UNIQUE", "REFERENCES", "CHECK", "IDENTITY", "COLLATE", "DEFAULT",
            "ROWGUIDCOL", "SPARSE", "FOREIGN", "CLUSTERED", "NONCLUSTERED", "FILESTREAM", "MASKED", "PERSISTED", "WITH", "ON"
        };

        static bool IsTableConstraint(List<Tok> w) =>
            w.Count > 0 && (w[0].IsWord("CONSTRAINT") || w[0].IsWord("PRIMARY") || w[0].IsWord("UNIQUE") || w[0].IsWord("FOREIGN") || w[0].IsWord("CHECK") || w[0].IsWord("INDEX"));

        /// <summary>One T-SQL column definition as SQLite's; pkByTable: the table's PRIMARY KEY is this column alone.</summary>
        static ColumnDef ConvertColumn(List<Tok> w, string catalog)
        {
            var c = new ColumnDef { Name = w[0].Name };
            int i = 1;
            // type name and (size | max | p,s)
            string type = "";
            bool computed = w.Count > 1 && w[1].IsWord("AS");
            if (computed) return new ColumnDef { Name = c.Name, Sql = Session.Quote(c.Name) };   // computed column: kept as a plain column
            if (i < w.Count && w[i].IsIdent && !ConstraintWords.Contains(w[i].Name))
            {
                type = w[i].Name;
                i++;
                if (i < w.Count && w[i].IsSym("."))  // sys.type
                {
                    type = w[i + 1].Name; i += 2;
                }
                if (i < w.Count && w[i].IsSym("("))
                {
                    int close = i;
                    while (close < w.Count && !w[close].IsSym(")")) close++;
                    string args = string.Join("", w.Skip(i + 1).Take(close - i - 1).Select(x => x.Text));
                    if (!args.Equals("max", StringComparison.OrdinalIgnoreCase)) type += "(" + args + ")";
                    i = close + 1;
                }
            }
            bool notNull = false, pk = false, unique = false, textual = TypeMap.ClrTypeOf(type) == typeof(string) || TypeMap.ClrTypeOf(type) == typeof(Guid);
            string def = null, collate = textual ? "NOCASE" : null;
            for (; i < w.Count; i++)
            {
                Tok t = w[i];
                if (t.IsWord("IDENTITY"))
                {
                    c.Identity = true;
                    if (i + 1 < w.Count && w[i + 1].IsSym("("))
                    {
                        int close = i + 1;
                        while (!w[close].IsSym(")")) close++;
                        var nums = string.Join("", w.Skip(i + 2).Take(close - i - 2).Select(x => x.Text)).Split(',');
                        c.Seed = long.Parse(nums[0], CultureInfo.InvariantCulture);
                        i = close;
                    }
                }
                else if (t.IsWord("NOT") && i + 1 < w.Count && w[i + 1].IsWord("NULL")) { notNull = true; i++; }
                else if (t.IsWord("NOT") && i + 1 < w.Count && w[i + 1].IsWord("FOR")) { i += 2; }   // NOT FOR REPLICATION
                else if (t.IsWord("NULL")) { }
                else if (t.IsWord("PRIMARY")) { pk = true; i++; }
                else if (t.IsWord("UNIQUE")) unique = true;
                else if (t.IsWord("COLLATE")) { collate = w[i + 1].Name.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 || w[i + 1].Name.EndsWith("_BIN", StringComparison.OrdinalIgnoreCase) || w[i + 1].Name.EndsWith("_BIN2", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE"; i++; }
                else if (t.IsWord("CONSTRAINT")) { i++; }
                else if (t.IsWord("DEFAULT"))
                {
                    var expr = new List<Tok>();
                    int depth = 0;
                    for (i++; i < w.Count; i++)
                    {
                        if (w[i].IsSym("(")) depth++;
                        else if (w[i].IsSym(")")) depth--;
                        else if (depth == 0 && w[i].Kind == TokKind.Word && ConstraintWords.Contains(w[i].Text)) break;
                        expr.Add(w[i]);
                        expr.Add(new Tok(TokKind.Space, " "));
                    }
                    i--;
                    if (expr.Count == 0 && i + 1 < w.Count && w[i + 1].IsWord("NULL")) { i++; continue; }   // DEFAULT NULL
                    def = TSqlRewriter.Rewrite(TSqlTokens.Join(expr), false, catalog).Sql.Trim();
                }
                else if (t.IsWord("REFERENCES") || t.IsWord("CHECK") || t.IsWord("FOREIGN"))
                {
                    // skip the reference / check up to the next constraint word
                    for (i++; i < w.Count; i++)
                    {
                        if (w[i].IsSym("(")) { i = IndexOfClose(w, i); continue; }
                        if (w[i].Kind == TokKind.Word && (w[i].IsWord("CONSTRAINT") || w[i].IsWord("DEFAULT") || w[i].IsWord("NOT") && !(i + 1 < w.Count && w[i + 1].IsWord("FOR")) || w[i].IsWord("NULL") || w[i].IsWord("PRIMARY") || w[i].IsWord("UNIQUE") || w[i].IsWord("IDENTITY"))) { i--; break; }
                    }
                }
                else if (t.IsSym("(")) i = IndexOfClose(w, i);
            }
            var sb = new System.Text.StringBuilder(Session.Quote(c.Name));
            if (c.Identity) sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
            else
            {
                // decimal/money get SQLite's REAL affinity ("Decimal REAL(15,2)"; TypeMap reads the first word), so whole
                // values stay REAL and SUM, MIN, a / b over them come back as fractions (decimal), as on SQL Server
                if (TypeMap.ClrTypeOf(type) == typeof(decimal)) type = type.Insert(type.IndexOf('(') < 0 ? type.Length : type.IndexOf('('), " REAL");
                if (type.Length > 0) sb.Append(' ').Append(type);
                if (pk) sb.Append(" PRIMARY KEY");
            }
            if (notNull) sb.Append(" NOT NULL");
            if (unique && !c.Identity && !pk) sb.Append(" UNIQUE");
            if (def != null) sb.Append(" DEFAULT (").Append(def).Append(')');
            if (collate != null && !c.Identity) sb.Append(" COLLATE ").Append(collate);
            c.Sql = sb.ToString();
            return c;
        }

        static int IndexOfClose(List<Tok> w, int open)
        {
            int depth = 0;
            for (int i = open; i < w.Count; i++)
            {
                if (w[i].IsSym("(")) depth++;
                else if (w[i].IsSym(")")) { depth--; if (depth == 0) return i; }
            }
            return w.Count - 1;
        }

        /// <summary>Column names of a (col [ASC|DESC], ..) list starting at the '('.</summary>
        static List<string> ColumnList(List<Tok> w, int open)
        {
            int close = IndexOfClose(w, open);
            return Split(w.GetRange(open + 1, close - open - 1)).Select(p => p.First(x => !x.IsTrivia).Name).ToList();
        }

        static void CreateTable(Session s, List<Tok> toks, List<Tok> w, int at, int timeout)
        {
            int open = w.FindIndex(at, x => x.IsSym("("));
            var nameParts = w.GetRange(at, open - at);
            string table = LastName(nameParts);
            // catalog.schema.table / catalog..table: the table goes into that catalog (attached)
            string prefix = "";
            string catalog = OtherCatalog(s, nameParts);
            if (catalog != null)
            {
                s.Attach(catalog);
                prefix = Session.Quote(catalog) + ".";
            }
            int close = IndexOfClose(w, open);
            var parts = Split(w.GetRange(open + 1, close - open - 1)).Select(p => p.Where(x => !x.IsTrivia).ToList()).ToList();
            var columns = new List<ColumnDef>();
            var constraints = new List<string>();
            var uniqueIndexes = new List<(string name, List<string> cols)>();
            List<string> pkCols = null;
            string pkName = null;
            foreach (var p in parts)
            {
                if (!IsTableConstraint(p)) { columns.Add(ConvertColumn(p, s.Catalog)); continue; }
                int i = 0;
                string cname = null;
                if (p[0].IsWord("CONSTRAINT")) { cname = p[1].Name; i = 2; }
                if (p[i].IsWord("PRIMARY") || p[i].IsWord("UNIQUE"))
                {
                    int paren = p.FindIndex(i, x => x.IsSym("("));
                    var cols = ColumnList(p, paren);
                    if (p[i].IsWord("PRIMARY")) { pkCols = cols; pkName = cname; }
                    // a named constraint becomes the index <table>$<name> (as ADD CONSTRAINT), so DROP CONSTRAINT finds it
                    else if (cname != null) uniqueIndexes.Add((cname, cols));
                    else constraints.Add("UNIQUE (" + string.Join(", ", cols.Select(Session.Quote)) + ")");
                }
                // FOREIGN KEY / CHECK: accepted (see the top comment)
            }
            ColumnDef identity = columns.FirstOrDefault(c => c.Identity);
            if (pkCols != null)
            {
                bool identityIsPk = identity != null && pkCols.Count == 1 && string.Equals(pkCols[0], identity.Name, StringComparison.OrdinalIgnoreCase);
                if (!identityIsPk && pkName != null) uniqueIndexes.Insert(0, (pkName, pkCols));
                else if (!identityIsPk)
                {
                    if (identity != null) constraints.Add("UNIQUE (" + string.Join(", ", pkCols.Select(Session.Quote)) + ")");
                    if (identity == null) constraints.Insert(0, "PRIMARY KEY (" + string.Join(", ", pkCols.Select(Session.Quote)) + ")");
                }
            }
            string sql = "CREATE " + (table.StartsWith("#") ? "TEMP " : "") + "TABLE " + prefix + Session.Quote(table) + " (\n  " + string.Join(",\n  ", columns.Select(c => c.Sql).Concat(constraints)) + "\n)";
            Run(s, sql, timeout);
            foreach (var (name, cols) in uniqueIndexes)
                Run(s, "CREATE UNIQUE INDEX " + prefix + Session.Quote(table + "$" + name) + " ON " + Session.Quote(table) + " (" + string.Join(", ", cols.Select(Session.Quote)) + ")", timeout);
            if (identity != null && identity.Seed != 1)
                Run(s, "INSERT INTO " + prefix + "sqlite_sequence (name, seq) VALUES (@n, @v)", timeout, ("@n", table), ("@v", identity.Seed - 1));
        }
        #endregion

        #region ALTER TABLE
        sealed class TableSql
        {
            public string Name;
            public List<string> Defs;
        }

        static TableSql ReadTable(Session s, string table, int timeout)
        {
            var rows = Query(s, "SELECT name, sql FROM sqlite_schema WHERE type = 'table' AND name = @n COLLATE NOCASE", timeout, ("@n", table));
            if (rows.Count == 0) throw new StandInSqlError("Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.", 4902);
            var t = TSqlTokens.Tokenize((string)rows[0][1]);
            int open = t.FindIndex(x => x.IsSym("("));
            int close = TSqlTokens.MatchParen(t, open);
            return new TableSql
            {
                Name = (string)rows[0][0],
                Defs = Split(t.GetRange(open + 1, close - open - 1)).Select(p => TSqlTokens.Join(p).Trim()).ToList()
            };
        }

        static string DefName(string def)
        {
            var t = TSqlTokens.Tokenize(def).FirstOrDefault(x => !x.IsTrivia);
            return t == null || IsTableConstraint(new List<Tok> { t }) ? null : t.Name;
        }

        /// <summary>Rebuilds a table with new definitions, copying the columns both have; renames map old -> new.</summary>
        static void Rebuild(Session s, TableSql t, List<string> newDefs, int timeout, Dictionary<string, string> renames = null)
        {
            var oldCols = t.Defs.Select(DefName).Where(n => n != null).ToList();
            var newCols = newDefs.Select(DefName).Where(n => n != null).ToList();
            var pairs = new List<(string from, string to)>();
            foreach (string o in oldCols)
            {
                string target = renames != null && renames.TryGetValue(o, out string r) ? r : o;
                if (newCols.Contains(target, StringComparer.OrdinalIgnoreCase)) pairs.Add((o, target));
            }
            var indexes = Query(s, "SELECT name, sql FROM sqlite_schema WHERE type = 'index' AND tbl_name = @n COLLATE NOCASE AND sql IS NOT NULL", timeout, ("@n", t.Name));
            var seq = Query(s, "SELECT seq FROM sqlite_sequence WHERE name = @n", timeout, ("@n", t.Name));
            string tmp = "__standin_rebuild_" + t.Name;
            Run(s, "CREATE TABLE " + Session.Quote(tmp) + " (\n  " + string.Join(",\n  ", newDefs) + "\n)", timeout);
            if (pairs.Count > 0)
                Run(s, "INSERT INTO " + Session.Quote(tmp) + " (" + string.Join(", ", pairs.Select(p => Session.Quote(p.to))) + ") SELECT "
                    + string.Join(", ", pairs.Select(p => Session.Quote(p.from))) + " FROM " + Session.Quote(t.Name), timeout);
            Run(s, "DROP TABLE " + Session.Quote(t.Name), timeout);
            Run(s, "ALTER TABLE " + Session.Quote(tmp) + " RENAME TO " + Session.Quote(t.Name), timeout);
            if (seq.Count > 0) Run(s, "UPDATE sqlite_sequence SET seq = max(seq, @v) WHERE name = @n", timeout, ("@n", t.Name), ("@v", seq[0][0]));
            foreach (var ix in indexes)
            {
                string sql = (string)ix[1];
                if (renames != null) foreach (var kv in renames) sql = sql.Replace(Session.Quote(kv.Key), Session.Quote(kv.Value));
                Run(s, sql, timeout, ignoreErrors: true);   // an index on a dropped column goes with it
            }
        }

        /// <summary>The catalog of a catalog.schema.table / catalog..table name when it is not the session's, else null.</summary>
        static string OtherCatalog(Session s, List<Tok> nameParts)
        {
            var idents = nameParts.Where(x => x.IsIdent).Select(x => x.Name).ToList();
            return (idents.Count >= 3 || nameParts.Count(x => x.IsSym(".")) >= 2) && !string.Equals(idents[0], s.Catalog, StringComparison.OrdinalIgnoreCase) ? idents[0] : null;
        }

        static void AlterTable(Session s, List<Tok> toks, List<Tok> w, int at, int timeout)
        {
            int i = at;
            var nameToks = new List<Tok>();
            while (i < w.Count && (w[i].IsIdent && !w[i].IsWord("ADD") && !w[i].IsWord("ALTER") && !w[i].IsWord("DROP") && !w[i].IsWord("WITH") && !w[i].IsWord("NOCHECK") && !w[i].IsWord("CHECK") && !w[i].IsWord("SET") || w[i].IsSym("."))) nameToks.Add(w[i++]);
            string table = LastName(nameToks);
            // catalog.schema.table of another catalog: altered on a connection of its own to that catalog
            string catalog = OtherCatalog(s, nameToks);
            if (catalog != null)
            {
                using (var other = new Session(catalog)) AlterTable(other, toks, w, at, timeout);
                return;
            }
            // WITH CHECK | WITH NOCHECK  ADD ..., NOCHECK / CHECK CONSTRAINT ...
            if (i < w.Count && w[i].IsWord("WITH")) i += 2;
            if (i >= w.Count || w[i].IsWord("NOCHECK") || w[i].IsWord("CHECK") || w[i].IsWord("SET") || w[i].IsWord("ENABLE") || w[i].IsWord("DISABLE")) return;
            string action = w[i].Text.ToUpperInvariant();
            var rest = w.Skip(i + 1).ToList();
            if (action == "ADD")
            {
                var parts = Split(rest).Select(part => part.Where(x => !x.IsTrivia).ToList()).ToList();
                // DEFAULT .. FOR col of a column added by the same statement belongs to that column's
                // definition (SQL Server adds both at once, so existing rows get the default)
                foreach (var p in parts.ToList())
                {
                    if (!IsTableConstraint(p)) continue;
                    int d = p.FindIndex(x => x.IsWord("DEFAULT")), f = p.FindLastIndex(x => x.IsWord("FOR"));
                    if (d < 0 || f < d || f + 1 >= p.Count) continue;
                    var col = parts.FirstOrDefault(c => c.Count > 0 && !IsTableConstraint(c) && string.Equals(c[0].Name, p[f + 1].Name, StringComparison.OrdinalIgnoreCase));
                    if (col == null || col.Any(x => x.IsWord("DEFAULT"))) continue;
                    col.AddRange(p.Skip(d).Take(f - d));
                    parts.Remove(p);
                }
                foreach (var p in parts)
                {
                    if (IsTableConstraint(p)) AddConstraint(s, table, p, timeout);
                    else AddColumn(s, table, p, timeout);
                }
            }
            else if (action == "DROP")
            {
                if (rest.Count > 0 && rest[0].IsWord("CONSTRAINT"))
                {
                    foreach (var part in Split(rest.Skip(1).ToList()))
                    {
                        var p = part.Where(x => !x.IsTrivia).ToList();
                        if (p.Count > 1 && p[0].IsWord("IF") && p[1].IsWord("EXISTS")) p = p.Skip(2).ToList();
                        Run(s, "DROP INDEX IF EXISTS " + Session.Quote(table + "$" + p[0].Name), timeout);
                    }
                    return;
                }
                var cols = rest.Where(x => x.IsIdent && !x.IsWord("COLUMN") && !x.IsWord("IF") && !x.IsWord("EXISTS")).Select(x => x.Name).ToList();
                TableSql t = ReadTable(s, table, timeout);
                if (!rest[0].IsWord("COLUMN") && cols.All(c => !t.Defs.Any(d => string.Equals(DefName(d), c, StringComparison.OrdinalIgnoreCase))))
                {
                    // ALTER TABLE t DROP name: a constraint
                    foreach (string c in cols) Run(s, "DROP INDEX IF EXISTS " + Session.Quote(table + "$" + c), timeout);
                    return;
                }
                var missing = cols.Where(c => !t.Defs.Any(d => string.Equals(DefName(d), c, StringComparison.OrdinalIgnoreCase))).ToList();
                if (missing.Count > 0 && !rest.Any(x => x.IsWord("EXISTS")))
                    throw new StandInSqlError("ALTER TABLE DROP COLUMN failed because column '" + missing[0] + "' does not exist in table '" + table + "'.", 4924);
                Rebuild(s, t, t.Defs.Where(d => !cols.Contains(DefName(d) ?? "", StringComparer.OrdinalIgnoreCase)).ToList(), timeout);
            }
            else if (action == "ALTER")
            {
                // ALTER COLUMN col type [NULL | NOT NULL]
                var p = rest.Where(x => !x.IsWord("COLUMN")).ToList();
                string col = p[0].Name;
                TableSql t = ReadTable(s, table, timeout);
                int idx = t.Defs.FindIndex(d => string.Equals(DefName(d), col, StringComparison.OrdinalIgnoreCase));
                if (idx < 0) throw new StandInSqlError("Cannot find the column '" + col + "' in table '" + table + "'.", 4924);
                string old = t.Defs[idx];
                if (old.Contains("AUTOINCREMENT")) return;
                ColumnDef c = ConvertColumn(p, s.Catalog);
                // keep the old DEFAULT
                var ot = TSqlTokens.Tokenize(old);
                int d = ot.FindIndex(x => x.IsWord("DEFAULT"));
                if (d >= 0 && !c.Sql.Contains(" DEFAULT "))
                {
                    int dn = TSqlTokens.Next(ot, d + 1);
                    int de = ot[dn].IsSym("(") ? TSqlTokens.MatchParen(ot, dn) : dn;
                    c.Sql = InsertBeforeCollate(c.Sql, " " + TSqlTokens.Join(ot.GetRange(d, de - d + 1)));
                }
                var defs = t.Defs.ToList();
                defs[idx] = c.Sql;
                Rebuild(s, t, defs, timeout);
            }
        }

        static string InsertBeforeCollate(string sql, string add)
        {
            int c = sql.LastIndexOf(" COLLATE ", StringComparison.Ordinal);
            return c < 0 ? sql + add : sql.Insert(c, add);
        }

        static void AddColumn(Session s, string table, List<Tok> p, int timeout)
        {
            ColumnDef c = ConvertColumn(p, s.Catalog);
            TableSql t = ReadTable(s, table, timeout);
            if (t.Defs.Any(d => string.Equals(DefName(d), c.Name, StringComparison.OrdinalIgnoreCase)))
                throw new StandInSqlError("Column names in each table must be unique. Column name '" + c.Name + "' in table '" + table + "' is specified more than once.", 2705);
            var defs = t.Defs.ToList();
            if (c.Identity)
            {
                // SQL Server lets an IDENTITY column join a table that has a primary key; here the
                // identity takes SQLite's one PRIMARY KEY, so the existing key stays as UNIQUE (as in CREATE TABLE).
                for (int k = 0; k < defs.Count; k++)
                {
                    var dt = TSqlTokens.Tokenize(defs[k]);
                    int pk = dt.FindIndex(x => x.IsWord("PRIMARY"));
                    int key = pk < 0 ? -1 : TSqlTokens.Next(dt, pk + 1);
                    if (key < 0 || !dt[key].IsWord("KEY")) continue;
                    if (DefName(defs[k]) == null)
                        defs[k] = "UNIQUE " + TSqlTokens.Join(dt.Skip(key + 1)).Trim();
                    else
                        defs[k] = defs[k].Replace(" PRIMARY KEY", " UNIQUE");
                }
            }
            int firstConstraint = defs.FindIndex(d => DefName(d) == null);
            if (firstConstraint < 0) defs.Add(c.Sql); else defs.Insert(firstConstraint, c.Sql);
            Rebuild(s, t, defs, timeout);
        }

        static void AddConstraint(Session s, string table, List<Tok> p, int timeout)
        {
            int i = 0;
            string name = null;
            if (p[0].IsWord("CONSTRAINT")) { name = p[1].Name; i = 2; }
            if (p[i].IsWord("PRIMARY") || p[i].IsWord("UNIQUE"))
            {
                var cols = ColumnList(p, p.FindIndex(i, x => x.IsSym("(")));
                TableSql t = ReadTable(s, table, timeout);
                bool identityPk = p[i].IsWord("PRIMARY") && cols.Count == 1 && t.Defs.Any(d => string.Equals(DefName(d), cols[0], StringComparison.OrdinalIgnoreCase) && d.Contains("PRIMARY KEY"));
                if (identityPk) return;
                Run(s, "CREATE UNIQUE INDEX " + Session.Quote(table + "$" + (name ?? "UQ_" + string.Join("_", cols))) + " ON " + Session.Quote(table) + " (" + string.Join(", ", cols.Select(Session.Quote)) + ")", timeout);
            }
            else if (p[i].IsWord("DEFAULT"))
            {
                // DEFAULT expr FOR col
                int f = p.FindLastIndex(x => x.IsWord("FOR"));
                string col = p[f + 1].Name;
                string expr = TSqlRewriter.Rewrite(string.Join(" ", p.Skip(i + 1).Take(f - i - 1).Select(x => x.Text)), false, s.Catalog).Sql.Trim();
                TableSql t = ReadTable(s, table, timeout);
                int idx = t.Defs.FindIndex(d => string.Equals(DefName(d), col, StringComparison.OrdinalIgnoreCase));
                if (idx < 0) throw new StandInSqlError("Invalid column name '" + col + "'.", 207);
                var ot = TSqlTokens.Tokenize(t.Defs[idx]);
                int d0 = ot.FindIndex(x => x.IsWord("DEFAULT"));
                if (d0 >= 0)
                {
                    int dn = TSqlTokens.Next(ot, d0 + 1);
                    int de = ot[dn].IsSym("(") ? TSqlTokens.MatchParen(ot, dn) : dn;
                    ot.RemoveRange(d0, de - d0 + 1);
                }
                var defs = t.Defs.ToList();
                defs[idx] = InsertBeforeCollate(TSqlTokens.Join(ot).TrimEnd(), " DEFAULT (" + expr + ")");
                Rebuild(s, t, defs, timeout);
            }
            // FOREIGN KEY / CHECK: accepted (see the top comment)
        }

        static void CreateIndex(Session s, List<Tok> toks, List<Tok> w, int timeout)
        {
            bool unique = w.Take(4).Any(x => x.IsWord("UNIQUE"));
            int ix = w.FindIndex(x => x.IsWord("INDEX"));
            string name = w[ix + 1].Name;
            int on = w.FindIndex(ix, x => x.IsWord("ON"));
            int open = w.FindIndex(on, x => x.IsSym("("));
            string table = LastName(w.GetRange(on + 1, open - on - 1));
            int close = IndexOfClose(w, open);
            string cols = string.Join(" ", w.Skip(open + 1).Take(close - open - 1).Select(x => x.Text));
            string where = "";
            int wh = w.FindIndex(close, x => x.IsWord("WHERE"));
            if (wh > 0)
            {
                var cond = new List<Tok>();
                int depth = 0;
                for (int i = wh + 1; i < w.Count; i++)
                {
                    if (w[i].IsSym("(")) depth++;
                    else if (w[i].IsSym(")")) depth--;
                    else if (depth == 0 && (w[i].IsWord("WITH") || w[i].IsWord("ON"))) break;
                    cond.Add(w[i]);
                }
                where = " WHERE " + TSqlRewriter.Rewrite(string.Join(" ", cond.Select(x => x.Text)), false, s.Catalog).Sql;
            }
            var exists = Query(s, "SELECT 1 FROM sqlite_schema WHERE type = 'index' AND name = @n COLLATE NOCASE", timeout, ("@n", table + "$" + name));
            if (exists.Count > 0) throw new StandInSqlError("The operation failed because an index or statistics with name '" + name + "' already exists on table '" + table + "'.", 1913);
            Run(s, "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Session.Quote(table + "$" + name) + " ON " + Session.Quote(table) + " (" + cols + ")" + where, timeout);
        }
        #endregion

        /// <summary>sp_rename 'Table', 'New' | 'Table.Column', 'New', 'COLUMN' | 'Table.Index', 'New', 'INDEX'.</summary>
        public static void Rename(Session s, string from, string to, string kind, int timeout)
        {
            var names = TSqlTokens.Tokenize(from ?? "").Where(x => x.IsIdent).Select(x => x.Name).Where(n => !n.Equals("dbo", StringComparison.OrdinalIgnoreCase)).ToList();
            kind = (kind ?? "").Trim().ToUpperInvariant();
            to = (to ?? "").Trim().Trim('[', ']');
            if (kind == "" && names.Count >= 2)
            {
                // no type given: 'table.column' names a column (else an index or constraint), as SQL Server finds it
                var isColumn = Query(s, "SELECT 1 FROM sqlite_schema t, pragma_table_info(t.name) c WHERE t.type = 'table' AND t.name = @t COLLATE NOCASE AND c.name = @c COLLATE NOCASE", timeout,
                    ("@t", names[names.Count - 2]), ("@c", names.Last()));
                if (isColumn.Count > 0) kind = "COLUMN";
                else if (Query(s, "SELECT 1 FROM sqlite_schema WHERE type = 'index' AND name = @n COLLATE NOCASE", timeout, ("@n", names[names.Count - 2] + "$" + names.Last())).Count > 0) kind = "INDEX";
            }
            if (kind == "COLUMN" && names.Count >= 2)
            {
                Run(s, "ALTER TABLE " + Session.Quote(names[names.Count - 2]) + " RENAME COLUMN " + Session.Quote(names.Last()) + " TO " + Session.Quote(to), timeout);
            }
            else if (kind == "INDEX" && names.Count >= 2)
            {
                string table = names[names.Count - 2];
                var rows = Query(s, "SELECT sql FROM sqlite_schema WHERE type = 'index' AND name = @n COLLATE NOCASE", timeout, ("@n", table + "$" + names.Last()));
                if (rows.Count == 0) return;
                Run(s, "DROP INDEX " + Session.Quote(table + "$" + names.Last()), timeout);
                string sql = ((string)rows[0][0]).Replace(Session.Quote(table + "$" + names.Last()), Session.Quote(table + "$" + to));
                Run(s, sql, timeout);
            }
            else if ((kind == "OBJECT" || kind == "") && names.Count > 0)
            {
                string old = names.Last();
                var isTable = Query(s, "SELECT name FROM sqlite_schema WHERE type = 'table' AND name = @n COLLATE NOCASE", timeout, ("@n", old));
                if (isTable.Count > 0)
                {
                    Run(s, "ALTER TABLE " + Session.Quote(old) + " RENAME TO " + Session.Quote(to), timeout);
                    Run(s, "UPDATE sqlite_sequence SET name = @t WHERE name = @o", timeout, true, ("@t", to), ("@o", old));
                }
                // a constraint: accepted
            }
            // no name (e.g. a default constraint looked up in sys.default_constraints, which the stand-in
            // does not name): nothing to rename
        }

        /// <summary>
        /// UPDATE target SET .. FROM sources WHERE .. (target named in FROM by name or alias) as
        /// SQLite UPDATE with correlated subqueries over the same FROM; null where there is no FROM.
        /// </summary>
        public static string UpdateFrom(List<Tok> toks, List<Tok> w)
        {
            int set = -1, from = -1, where = -1, depth = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                if (toks[i].IsSym("(")) depth++;
                else if (toks[i].IsSym(")")) depth--;
                else if (depth == 0 && set < 0 && toks[i].IsWord("SET")) set = i;
                else if (depth == 0 && set > 0 && from < 0 && toks[i].IsWord("FROM")) from = i;
                else if (depth == 0 && from > 0 && where < 0 && toks[i].IsWord("WHERE")) where = i;
            }
            if (set < 0 || from < 0) return null;
            var targetToks = toks.GetRange(1, set - 1).Where(x => !x.IsTrivia).ToList();
            int hint = targetToks.FindIndex(x => x.IsWord("WITH"));
            if (hint >= 0) targetToks = targetToks.Take(hint).ToList();
            string target = LastName(targetToks);
            var fromToks = toks.GetRange(from + 1, (where < 0 ? toks.Count : where) - from - 1);
            string whereText = where < 0 ? "1=1" : TSqlTokens.Join(toks.Skip(where + 1));
            // the FROM item that is the target: "<table> [AS] <alias>" with alias or table = target
            string table = target, alias = target;
            var ft = fromToks.Where(x => !x.IsTrivia).ToList();
            for (int i = 0; i < ft.Count; i++)
            {
                if (!ft[i].IsIdent || ft[i].Kind == TokKind.Word && (ft[i].IsWord("JOIN") || ft[i].IsWord("ON") || ft[i].IsWord("AS"))) continue;
                if (i + 1 < ft.Count && ft[i + 1].IsSym(".")) continue;
                int a = i + 1;
                if (a < ft.Count && ft[a].IsWord("AS")) a++;
                if (a < ft.Count && ft[a].IsIdent && !ft[a].IsWord("JOIN") && !ft[a].IsWord("INNER") && !ft[a].IsWord("LEFT") && !ft[a].IsWord("ON") && !ft[a].IsWord("WITH")
                    && !ft[a].IsWord("CROSS") && !ft[a].IsWord("RIGHT") && !ft[a].IsWord("FULL") && !ft[a].IsWord("OUTER")
                    && (string.Equals(ft[a].Name, target, StringComparison.OrdinalIgnoreCase)
                        // UPDATE t .. FROM t AS x: the one reference to the table in FROM is the target
                        || string.Equals(ft[i].Name, target, StringComparison.OrdinalIgnoreCase))) { table = ft[i].Name; alias = ft[a].Name; break; }
            }
            string fromText = TSqlTokens.Join(fromToks);
            var assigns = Split(toks.GetRange(set + 1, from - set - 1));
            bool targetInFrom = ft.Where((x, n) => x.IsIdent && string.Equals(x.Name, alias, StringComparison.OrdinalIgnoreCase) && !(n + 1 < ft.Count && ft[n + 1].IsSym("."))).Any();
            if (!targetInFrom)
            {
                // the target is not among the sources: SQLite's own UPDATE .. FROM
                var plain = assigns.Select(a =>
                {
                    int eq = a.FindIndex(x => x.IsSym("="));
                    return Session.Quote(LastName(a.Take(eq).ToList())) + " = " + TSqlTokens.Join(a.Skip(eq + 1));
                });
                return "UPDATE " + Session.Quote(table) + " SET " + string.Join(", ", plain) + " FROM " + fromText + (where < 0 ? "" : " WHERE " + whereText);
            }
            var sets = new List<string>();
            foreach (var a in assigns)
            {
                int eq = a.FindIndex(x => x.IsSym("="));
                string col = LastName(a.Take(eq).ToList());
                string expr = TSqlTokens.Join(a.Skip(eq + 1));
                sets.Add(Session.Quote(col) + " = (SELECT " + expr + " FROM " + fromText + " WHERE (" + whereText + ") AND " + Session.Quote(alias) + ".rowid = __upd.rowid LIMIT 1)");
            }
            return "UPDATE " + Session.Quote(table) + " AS __upd SET " + string.Join(", ", sets)
                + " WHERE __upd.rowid IN (SELECT " + Session.Quote(alias) + ".rowid FROM " + fromText + " WHERE " + whereText + ")";
        }

        /// <summary>
        /// MERGE target [AS T] USING source [AS S] ON cond WHEN MATCHED THEN UPDATE SET .. / DELETE,
        /// WHEN NOT MATCHED [BY TARGET] THEN INSERT (..) VALUES (..): one SQLite statement per branch.
        /// A target that is a CTE of the same batch is evaluated: with no rows nothing is merged.
        /// </summary>
        public static int Merge(Session s, IDictionary<string, object> vars, List<Tok> toks, int timeout, ICollection<string> stringVars, string with = "")
        {
            var w = toks.Where(x => !x.IsTrivia).ToList();
            int into = 1;
            if (w[into].IsWord("INTO")) into++;
            int usingAt = w.FindIndex(x => x.IsWord("USING"));
            var targetPart = w.GetRange(into, usingAt - into).Where(x => !x.IsWord("AS")).ToList();
            int hint = targetPart.FindIndex(x => x.IsWord("WITH"));
            if (hint >= 0) targetPart = targetPart.Take(hint).ToList();
            string targetTable = targetPart.Count > 1 && !targetPart[targetPart.Count - 2].IsSym(".") ? LastName(targetPart.Take(targetPart.Count - 1).ToList()) : LastName(targetPart);
            string targetAlias = LastName(targetPart);
            // USING (select) AS S  |  USING table AS S
            int onAt = -1, depth = 0;
            for (int i = usingAt + 1; i < w.Count; i++)
            {
                if (w[i].IsSym("(")) depth++;
                else if (w[i].IsSym(")")) depth--;
                else if (depth == 0 && w[i].IsWord("ON")) { onAt = i; break; }
            }
            var src = w.GetRange(usingAt + 1, onAt - usingAt - 1).ToList();
            string srcAlias = LastName(src.Skip(src.Count - 1).ToList());
            var srcBody = src.Take(src.Count - 1).ToList();
            if (srcBody.Count > 0 && srcBody[srcBody.Count - 1].IsWord("AS")) srcBody.RemoveAt(srcBody.Count - 1);
            string source = string.Join(" ", srcBody.Select(x => x.Text));
            int whenAt = w.FindIndex(onAt, x => x.IsWord("WHEN"));
            string on = string.Join(" ", w.Skip(onAt + 1).Take(whenAt - onAt - 1).Select(x => x.Text));
            int affected = 0;
            // branches
            var branches = new List<List<Tok>>();
            for (int i = whenAt; i < w.Count; i++)
            {
                if (w[i].IsWord("WHEN")) branches.Add(new List<Tok>());
                if (!w[i].IsSym(";")) branches[branches.Count - 1].Add(w[i]);
            }
            foreach (var b in branches)
            {
                int then = b.FindIndex(x => x.IsWord("THEN"));
                bool notMatched = b[1].IsWord("NOT");
                var action = b.Skip(then + 1).ToList();
                // WHEN [NOT] MATCHED [BY TARGET] AND cond THEN ..: the branch's own condition
                int and = b.FindIndex(x => x.IsWord("AND"));
                string cond = and > 0 && and < then ? " AND (" + string.Join(" ", b.Skip(and + 1).Take(then - and - 1).Select(x => x.Text)) + ")" : "";
                string matchExists = "EXISTS (SELECT 1 FROM " + source + " AS " + Session.Quote(srcAlias) + " WHERE " + on + cond + ")";
                string sql;
                if (action[0].IsWord("UPDATE"))
                {
                    var assigns = Split(action.Skip(2).ToList());
                    var sets = assigns.Select(a =>
                    {
                        int eq = a.FindIndex(x => x.IsSym("="));
                        return Session.Quote(LastName(a.Take(eq).ToList())) + " = (SELECT " + string.Join(" ", a.Skip(eq + 1).Select(x => x.Text))
                            + " FROM " + source + " AS " + Session.Quote(srcAlias) + " WHERE " + on + cond + " LIMIT 1)";
                    });
                    sql = "UPDATE " + Session.Quote(targetTable) + " AS " + Session.Quote(targetAlias) + " SET " + string.Join(", ", sets) + " WHERE " + matchExists;
                }
                else if (action[0].IsWord("DELETE"))
                    sql = "DELETE FROM " + Session.Quote(targetTable) + " AS " + Session.Quote(targetAlias) + " WHERE " + matchExists;
                else
                {
                    int values = action.FindIndex(x => x.IsWord("VALUES"));
                    string cols = string.Join(" ", action.Skip(1).Take(values - 1).Select(x => x.Text));
                    int vo = values + 1, vc = IndexOfClose(action, vo);
                    string vals = string.Join(" ", action.Skip(vo + 1).Take(vc - vo - 1).Select(x => x.Text));
                    sql = "INSERT INTO " + Session.Quote(targetTable) + " " + cols + " SELECT " + vals + " FROM " + source + " AS " + Session.Quote(srcAlias)
                        + " WHERE NOT EXISTS (SELECT 1 FROM " + Session.Quote(targetTable) + " AS " + Session.Quote(targetAlias) + " WHERE " + on + ")" + cond;
                }
                s.ExecuteSimple(with + sql, vars, false, timeout, out int n, stringVars);
                if (n > 0) affected += n;
            }
            return affected;
        }
    }
}
