// Stand-in for MS SQL Server (see ../../README.md): a small T-SQL batch interpreter for what SQLite
// can't run as one statement: DECLARE / SET / SELECT @v = .., IF / ELSE, WHILE, BEGIN..END,
// TRY / CATCH, RAISERROR / THROW, RETURN, cursors (DECLARE .. CURSOR FOR, OPEN, FETCH NEXT ..
// INTO, @@FETCH_STATUS), EXEC proc / EXEC(@sql) / sp_executesql, stored procedures (kept in the
// table __standin_procedures and run here) and the DDL of TSqlDdl. BEGIN TRAN / COMMIT / ROLLBACK
// inside a batch are accepted and do nothing: the connection's transaction is the one that counts.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal static partial class TSqlBatch
    {
        enum Flow { Normal, Break, Continue, Return }

        sealed class Stmt
        {
            public string Kind;              // BLOCK, IF, WHILE, TRY, NOOP, SQL
            public List<Tok> Toks;           // SQL: the statement; IF/WHILE: the condition
            public List<Stmt> Body;          // BLOCK, TRY (try part)
            public Stmt Then, Else;          // IF, WHILE (Then = body)
            public List<Stmt> Catch;         // TRY
            public string Text => TSqlTokens.Join(Toks).Trim();
            public string First => Toks.FirstOrDefault(x => !x.IsTrivia)?.Text.ToUpperInvariant();
        }

        sealed class Scope
        {
            public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> StringVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
            public readonly List<ResultSet> Results = new List<ResultSet>();
            public int Affected = -1;
            public object ReturnValue = 0;
            public int Timeout;
            public bool Positional;

            public void Declare(string name, string type, object value)
            {
                name = name.ToLowerInvariant();
                Types[name] = type;
                Type clr = TypeMap.ClrTypeOf(type);
                if (clr == typeof(string)) StringVars.Add(name);
                Vars[name] = Convert(value, type);
            }

            public void Assign(string name, object value)
            {
                name = name.ToLowerInvariant();
                if (!Vars.ContainsKey(name)) throw new StandInSqlError("Must declare the scalar variable \"" + name + "\".", 137);
                Vars[name] = Types.TryGetValue(name, out string type) ? Convert(value, type) : value;
            }

            static object Convert(object value, string type)
            {
                if (value == null || value is DBNull) return DBNull.Value;
                Type clr = TypeMap.ClrTypeOf(type);
                if (clr == null || clr.IsInstanceOfType(value)) return value;
                return TypeMap.FromSqlite(TypeMap.ToSqlite(value), clr);
            }

            public void AddAffected(int n)
            {
                if (n < 0) return;
                Affected = Affected < 0 ? n : Affected + n;
            }
        }

        sealed class Cursor
        {
            public string Query;
            public ResultSet Rows;
            public int Position = -1;
        }

        static readonly HashSet<string> StatementKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DECLARE", "IF", "WHILE", "BEGIN", "EXEC", "EXECUTE", "PRINT", "RAISERROR", "THROW", "RETURN", "OPEN", "CLOSE",
            "DEALLOCATE", "FETCH", "BREAK", "CONTINUE", "COMMIT", "ROLLBACK", "USE", "GO", "CREATE", "ALTER", "DROP",
            "TRUNCATE", "GRANT", "DENY", "REVOKE", "DBCC", "BACKUP", "RESTORE", "MERGE", "CHECKPOINT"
        };

        /// <summary>True where the text needs more than SQLite's own statements.</summary>
        public static bool NeedsInterpreter(string text)
        {
            var toks = TSqlTokens.Tokenize(text ?? "").Where(x => !x.IsTrivia).ToList();
            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                if (t.Kind != TokKind.Word) continue;
                if (StatementKeywords.Contains(t.Text) && !(i > 0 && toks[i - 1].IsSym("."))) return true;
                // SET @var = ..  /  SELECT @var = ..
                if ((t.IsWord("SET") || t.IsWord("SELECT")) && i + 2 < toks.Count && toks[i + 1].Kind == TokKind.Variable
                    && !toks[i + 1].Text.StartsWith("@@") && (toks[i + 2].IsSym("=") || toks[i + 2].IsSym("+=") || toks[i + 2].IsSym("-="))) return true;
                if (t.IsWord("UPDATE") && toks.Skip(i).Any(x => x.IsWord("FROM"))) return true;
            }
            return false;
        }

        /// <summary>'?' markers become @__p0, @__p1, .. over the whole batch.</summary>
        static string NumberMarkers(string text)
        {
            var toks = TSqlTokens.Tokenize(text);
            int p = 0;
            foreach (Tok t in toks) if (t.IsSym("?")) { t.Kind = TokKind.Variable; t.Text = "@__p" + p++; }
            return TSqlTokens.Join(toks);
        }

        public static List<ResultSet> Run(Session s, string text, IList<BoundParameter> parameters, bool positional, int timeout, out int affected)
        {
            var scope = new Scope { Timeout = timeout, Positional = positional };
            foreach (var kv in Session.Variables(parameters, positional))
            {
                scope.Vars[kv.Key.ToLowerInvariant()] = kv.Value;
                if (kv.Value is string) scope.StringVars.Add(kv.Key.ToLowerInvariant());
            }
            RunText(s, scope, positional ? NumberMarkers(text) : text);
            // output parameters of a plain batch (SET @out = ..)
            if (parameters != null)
                foreach (var bp in parameters)
                    if (bp.Name != null && (bp.Direction == ParameterDirection.Output || bp.Direction == ParameterDirection.InputOutput)
                        && scope.Vars.TryGetValue(bp.Name, out object v)) bp.SetOutput?.Invoke(v);
            affected = scope.Affected;
            return scope.Results;
        }

        static void RunText(Session s, Scope scope, string text)
        {
            var toks = TSqlTokens.Tokenize(text);
            int pos = 0;
            var stmts = new List<Stmt>();
            while (true)
            {
                Stmt st = Parse(toks, ref pos);
                if (st == null) break;
                stmts.Add(st);
            }
            foreach (Stmt st in stmts)
            {
                if (Exec(s, scope, st) == Flow.Return) break;
            }
        }

        #region parser
        static int SkipTrivia(List<Tok> t, int pos)
        {
            while (pos < t.Count && (t[pos].IsTrivia || t[pos].IsSym(";"))) pos++;
            return pos;
        }

        static Stmt Parse(List<Tok> t, ref int pos)
        {
            pos = SkipTrivia(t, pos);
            if (pos >= t.Count) return null;
            Tok first = t[pos];
            if (first.IsWord("BEGIN"))
            {
                int n = TSqlTokens.Next(t, pos + 1);
                if (n > 0 && (t[n].IsWord("TRAN") || t[n].IsWord("TRANSACTION") || t[n].IsWord("DISTRIBUTED")))
                {
                    int end = n;
                    if (t[n].IsWord("DISTRIBUTED")) end = TSqlTokens.Next(t, n + 1);
                    int name = TSqlTokens.Next(t, end + 1);
                    if (name > 0 && (t[name].Kind == TokKind.Word && !IsStart(t[name]) || t[name].Kind == TokKind.Variable)) end = name;
                    pos = end + 1;
                    return new Stmt { Kind = "NOOP", Toks = new List<Tok>() };
                }
                if (n > 0 && t[n].IsWord("TRY"))
                {
                    pos = n + 1;
                    var body = ParseUntilEnd(t, ref pos, "TRY");
                    pos = SkipTrivia(t, pos);
                    var catchBody = new List<Stmt>();
                    int b = TSqlTokens.Next(t, pos);
                    int c = b >= 0 ? TSqlTokens.Next(t, b + 1) : -1;
                    if (b >= 0 && t[b].IsWord("BEGIN") && c > 0 && t[c].IsWord("CATCH"))
                    {
                        pos = c + 1;
                        catchBody = ParseUntilEnd(t, ref pos, "CATCH");
                    }
                    return new Stmt { Kind = "TRY", Body = body, Catch = catchBody, Toks = new List<Tok>() };
                }
                pos++;
                return new Stmt { Kind = "BLOCK", Body = ParseUntilEnd(t, ref pos, null), Toks = new List<Tok>() };
            }
            if (first.IsWord("IF") || first.IsWord("WHILE"))
            {
                pos++;
                var cond = ParseCondition(t, ref pos);
                Stmt then = Parse(t, ref pos);
                Stmt els = null;
                if (first.IsWord("IF"))
                {
                    int e = TSqlTokens.Next(t, SkipTrivia(t, pos));
                    if (e >= 0 && t[e].IsWord("ELSE"))
                    {
                        pos = e + 1;
                        els = Parse(t, ref pos);
                    }
                }
                return new Stmt { Kind = first.IsWord("IF") ? "IF" : "WHILE", Toks = cond, Then = then, Else = els };
            }
            if (first.IsWord("GO"))
            {
                pos++;
                return new Stmt { Kind = "NOOP", Toks = new List<Tok>() };
            }
            if ((first.IsWord("CREATE") || first.IsWord("ALTER")) && IsModule(t, pos))
            {
                var all = t.GetRange(pos, t.Count - pos);
                pos = t.Count;
                return new Stmt { Kind = "SQL", Toks = all };
            }
            return new Stmt { Kind = "SQL", Toks = ParseGeneric(t, ref pos) };
        }

        static bool IsModule(List<Tok> t, int pos)
        {
            int n = TSqlTokens.Next(t, pos + 1);
            if (n > 0 && t[n].IsWord("OR")) { n = TSqlTokens.Next(t, n + 1); n = n > 0 ? TSqlTokens.Next(t, n + 1) : -1; }
            return n > 0 && (t[n].IsWord("PROCEDURE") || t[n].IsWord("PROC") || t[n].IsWord("FUNCTION") || t[n].IsWord("TRIGGER") || t[n].IsWord("VIEW"));
        }

        static List<Stmt> ParseUntilEnd(List<Tok> t, ref int pos, string endWord)
        {
            var list = new List<Stmt>();
            while (true)
            {
                pos = SkipTrivia(t, pos);
                if (pos >= t.Count) break;
                if (t[pos].IsWord("END"))
                {
                    pos++;
                    if (endWord != null)
                    {
                        int n = TSqlTokens.Next(t, pos);
                        if (n > 0 && t[n].IsWord(endWord)) pos = n + 1;
                    }
                    break;
                }
                var st = Parse(t, ref pos);
                if (st == null) break;
                list.Add(st);
            }
            return list;
        }

        static bool IsStart(Tok tok) => tok.Kind == TokKind.Word && (StatementStarts.Contains(tok.Text));

        static List<Tok> ParseCondition(List<Tok> t, ref int pos)
        {
            var cond = new List<Tok>();
            int depth = 0, caseDepth = 0;
            for (; pos < t.Count; pos++)
            {
                Tok k = t[pos];
                if (k.IsSym("(")) depth++;
                else if (k.IsSym(")")) depth--;
                else if (depth == 0 && k.IsWord("CASE")) caseDepth++;
                else if (depth == 0 && k.IsWord("END") && caseDepth > 0) caseDepth--;
                else if (depth == 0 && caseDepth == 0 && IsStart(k) && cond.Any(x => !x.IsTrivia)) break;
                cond.Add(k);
            }
            return cond;
        }

        static List<Tok> ParseGeneric(List<Tok> t, ref int pos)
        {
            var list = new List<Tok>();
            int depth = 0, caseDepth = 0, words = 0;
            string kind = t[pos].Text.ToUpperInvariant();
            bool selectSeen = false, setSeen = false, alterClause = false, cteBody = false, cteMerge = false;
            Tok prev = null;
            for (; pos < t.Count; pos++)
            {
                Tok k = t[pos];
                if (k.IsTrivia) { list.Add(k); continue; }
                if (k.IsSym("(")) depth++;
                else if (k.IsSym(")")) depth--;
                else if (depth == 0 && k.IsSym(";")) { pos++; break; }
                else if (depth == 0 && k.IsWord("CASE")) caseDepth++;
                else if (depth == 0 && caseDepth > 0 && k.IsWord("END")) caseDepth--;
                else if (depth == 0 && caseDepth > 0 && k.IsWord("ELSE")) { }
                else if (depth == 0 && words > 0 && IsStart(k))
                {
                    string w = k.Text.ToUpperInvariant();
                    bool cont = false;
                    string p = prev?.Text.ToUpperInvariant();
                    switch (w)
                    {
                        case "SELECT":
                            cont = p == "UNION" || p == "ALL" || p == "EXCEPT" || p == "INTERSECT" || p == "FOR"
                                || ((kind == "INSERT" || kind == "DECLARE" || kind == "WITH") && !selectSeen);
                            break;
                        case "SET":
                            cont = (kind == "UPDATE" && !setSeen) || kind == "MERGE" || cteMerge || kind == "ALTER" || (cteBody && !setSeen);
                            break;
                        case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                            cont = kind == "MERGE" || cteMerge || (kind == "WITH" && !cteBody) || (kind == "GRANT" || kind == "DENY" || kind == "REVOKE");
                            if (kind == "WITH" && !cont) { }
                            // WITH cte AS (..) MERGE cte ..: the MERGE's WHEN .. THEN UPDATE / INSERT / DELETE belong to it
                            if (kind == "WITH" && cont && !cteBody && w == "MERGE") cteMerge = true;
                            if (kind == "WITH" && cont) cteBody = true;
                            break;
                        case "WITH":
                            cont = true;
                            break;
                        case "EXEC": case "EXECUTE":
                            cont = p == "GRANT" || p == "DENY" || p == "REVOKE" || kind == "INSERT";
                            if (kind == "INSERT") selectSeen = true;
                            break;
                        case "ALTER": case "DROP":
                            cont = kind == "ALTER" && !alterClause;
                            if (cont) alterClause = true;
                            break;
                        case "OPEN": case "CLOSE":
                            cont = false;
                            break;
                    }
                    if (kind == "WITH" && (w == "SELECT") && !selectSeen) { cont = true; cteBody = true; }
                    if (!cont) break;
                }
                if (depth == 0 && (k.IsWord("SELECT") || k.IsWord("VALUES"))) selectSeen = true;
                if (depth == 0 && k.IsWord("SET")) setSeen = true;
                if (depth == 0 && kind == "ALTER" && (k.IsWord("ADD") || k.IsWord("NOCHECK") || k.IsWord("CHECK"))) alterClause = true;
                list.Add(k);
                prev = k;
                words++;
            }
            return list;
        }
        #endregion

        #region execution
        static Flow Exec(Session s, Scope scope, Stmt st)
        {
            if (st == null) return Flow.Normal;
            switch (st.Kind)
            {
                case "NOOP": return Flow.Normal;
                case "BLOCK":
                    foreach (var x in st.Body)
                    {
                        Flow f = Exec(s, scope, x);
                        if (f != Flow.Normal) return f;
                    }
                    return Flow.Normal;
                case "IF":
                    return Condition(s, scope, st.Toks) ? Exec(s, scope, st.Then) : Exec(s, scope, st.Else);
                case "WHILE":
                    for (int guard = 0; Condition(s, scope, st.Toks); guard++)
                    {
                        if (guard > 1000000) throw new StandInSqlError("WHILE loop did not end.");
                        Flow f = Exec(s, scope, st.Then);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    return Flow.Normal;
                case "TRY":
                    try
                    {
                        foreach (var x in st.Body)
                        {
                            Flow f = Exec(s, scope, x);
                            if (f != Flow.Normal) return f;
                        }
                    }
                    catch (Exception e) when (e is SqliteException || e is StandInSqlError)
                    {
                        scope.Vars["@__g_error_message"] = e.Message;
                        scope.Vars["@__g_error_number"] = e is StandInSqlError se ? se.Number : ((SqliteException)e).SqliteErrorCode;
                        scope.StringVars.Add("@__g_error_message");
                        foreach (var x in st.Catch)
                        {
                            Flow f = Exec(s, scope, x);
                            if (f != Flow.Normal) return f;
                        }
                    }
                    return Flow.Normal;
                default:
                    return ExecSql(s, scope, st.Toks);
            }
        }

        static bool Condition(Session s, Scope scope, List<Tok> cond)
        {
            object v = Scalar(s, scope, "SELECT CASE WHEN " + TSqlTokens.Join(cond) + " THEN 1 ELSE 0 END");
            return v is int i ? i != 0 : v is long l && l != 0;
        }

        static object Scalar(Session s, Scope scope, string sql)
        {
            var sets = s.ExecuteSimple(sql, scope.Vars, false, scope.Timeout, out _, scope.StringVars);
            return sets.Count > 0 && sets[0].Rows.Count > 0 ? sets[0].Rows[0][0] : DBNull.Value;
        }

        static Flow ExecSql(Session s, Scope scope, List<Tok> toks)
        {
            var words = toks.Where(x => !x.IsTrivia).ToList();
            if (words.Count == 0) return Flow.Normal;
            string first = words[0].Text.ToUpperInvariant();
            string text = TSqlTokens.Join(toks);
            switch (first)
            {
                case "DECLARE": Declare(s, scope, toks, words); return Flow.Normal;
                case "SET":
                    if (words.Count > 4 && words[1].Kind == TokKind.Variable && words[2].IsSym("=") && words[3].IsWord("CURSOR"))
                    {
                        int f = words.FindIndex(4, w => w.IsWord("FOR"));
                        scope.Cursors[words[1].Text] = new Cursor { Query = TSqlTokens.Join(toks.Skip(toks.IndexOf(words[f]) + 1)) };
                        return Flow.Normal;
                    }
                    if (words.Count > 2 && words[1].Kind == TokKind.Variable && !words[1].Text.StartsWith("@@"))
                    {
                        string op = words[2].Text;
                        int at = toks.IndexOf(words[2]);
                        string expr = TSqlTokens.Join(toks.GetRange(at + 1, toks.Count - at - 1));
                        if (op == "+=" || op == "-=") expr = words[1].Text + " " + op[0] + " (" + expr + ")";
                        scope.Assign(words[1].Text, Scalar(s, scope, "SELECT " + expr));
                        return Flow.Normal;
                    }
                    break;   // SET options: the rewriter drops them
                case "SELECT":
                    if (words.Count > 2 && words[1].Kind == TokKind.Variable && words[2].IsSym("=")) { SelectAssign(s, scope, toks); return Flow.Normal; }
                    break;
                case "PRINT": return Flow.Normal;
                case "GO": return Flow.Normal;
                case "BREAK": return Flow.Break;
                case "CONTINUE": return Flow.Continue;
                case "RETURN":
                    if (words.Count > 1) scope.ReturnValue = Scalar(s, scope, "SELECT " + TSqlTokens.Join(toks.Skip(toks.IndexOf(words[1]))));
                    return Flow.Return;
                case "BACKUP":
                    TSqlAdmin.Backup(s, scope.Vars, words, scope.Timeout);
                    return Flow.Normal;
                case "RESTORE":
                    {
                        if (words.Count > 2 && words[1].IsWord("DATABASE")) s.DetachCatalog(words[2].Name);
                        var rs = TSqlAdmin.Restore(s, scope.Vars, words, scope.Timeout);
                        if (rs != null) scope.Results.Add(rs);
                        TSqlAdmin.RefreshDatabases(s);
                        return Flow.Normal;
                    }
                case "INSERT":
                    {
                        int ex = words.FindIndex(x => x.IsWord("EXEC") || x.IsWord("EXECUTE"));
                        if (ex > 0)
                        {
                            // INSERT INTO t [(cols)] EXEC proc ..: the procedure's first result set is inserted
                            var inner = new Scope { Timeout = scope.Timeout };
                            foreach (var kv in scope.Vars) inner.Vars[kv.Key] = kv.Value;
                            foreach (var sv in scope.StringVars) inner.StringVars.Add(sv);
                            int at = toks.IndexOf(words[ex]);
                            ExecStatement(s, inner, toks.Skip(at).ToList(), words.Skip(ex).ToList());
                            string head = TSqlTokens.Join(toks.Take(at));
                            if (inner.Results.Count > 0)
                                foreach (object[] row in inner.Results[0].Rows)
                                {
                                    var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                                    for (int c = 0; c < row.Length; c++) vars["@__c" + c] = row[c];
                                    s.ExecuteSimple(head + " VALUES (" + string.Join(", ", Enumerable.Range(0, row.Length).Select(c => "@__c" + c)) + ")", vars, false, scope.Timeout, out int n, null);
                                    scope.AddAffected(n);
                                }
                            return Flow.Normal;
                        }
                        break;
                    }
                case "COMMIT": case "ROLLBACK": case "SAVE": case "CHECKPOINT": case "DBCC":
                case "GRANT": case "DENY": case "REVOKE":
                    return Flow.Normal;
                case "USE":
                    s.ChangeCatalog(words[1].Name);
                    return Flow.Normal;
                case "RAISERROR": Raise(s, scope, toks, words); return Flow.Normal;
                case "THROW":
                    if (words.Count == 1) throw new StandInSqlError(scope.Vars.TryGetValue("@__g_error_message", out object m) ? m as string : "THROW");
                    {
                        var args = SplitArgs(toks.Skip(toks.IndexOf(words[1])).ToList());
                        object num = Scalar(s, scope, "SELECT " + TSqlTokens.Join(args[0]));
                        object msg = args.Count > 1 ? Scalar(s, scope, "SELECT " + TSqlTokens.Join(args[1])) : "";
                        throw new StandInSqlError(Convert.ToString(msg, CultureInfo.InvariantCulture), Convert.ToInt32(num, CultureInfo.InvariantCulture));
                    }
                case "OPEN":
                    {
                        Cursor c = GetCursor(scope, words[1].Name);
                        c.Rows = s.ExecuteSimple(c.Query, scope.Vars, false, scope.Timeout, out _, scope.StringVars).FirstOrDefault() ?? new ResultSet { Names = new string[0], Types = new Type[0], DataTypeNames = new string[0] };
                        c.Position = -1;
                        return Flow.Normal;
                    }
                case "FETCH": Fetch(scope, words); return Flow.Normal;
                case "CLOSE": return Flow.Normal;
                case "DEALLOCATE": scope.Cursors.Remove(words[words.Count - 1].Name); return Flow.Normal;
                case "EXEC":
                case "EXECUTE":
                    ExecStatement(s, scope, toks, words);
                    return Flow.Normal;
                case "TRUNCATE":
                    text = "DELETE FROM " + TSqlTokens.Join(toks.Skip(toks.IndexOf(words[2])));
                    break;
                case "CREATE": case "ALTER": case "DROP":
                    if (TSqlDdl.Execute(s, scope.Vars, toks, words, scope.Timeout)) return Flow.Normal;
                    break;
                case "MERGE":
                    scope.AddAffected(TSqlDdl.Merge(s, scope.Vars, toks, scope.Timeout, scope.StringVars));
                    return Flow.Normal;
                case "UPDATE":
                    text = TSqlDdl.UpdateFrom(toks, words) ?? text;
                    break;
                case "WITH":
                    {
                        // WITH cte AS (..) UPDATE | DELETE | MERGE cte ..: SQLite can't write through a CTE;
                        // with no rows in it there is nothing to write
                        int depth = 0, verb = -1;
                        var cteNames = new List<string>();
                        for (int i = 1; i < words.Count; i++)
                        {
                            if (words[i].IsSym("(")) depth++;
                            else if (words[i].IsSym(")")) depth--;
                            else if (depth == 0 && i + 1 < words.Count && words[i].IsIdent && words[i + 1].IsWord("AS")) cteNames.Add(words[i].Name);
                            else if (depth == 0 && (words[i].IsWord("UPDATE") || words[i].IsWord("DELETE") || words[i].IsWord("MERGE") || words[i].IsWord("SELECT") || words[i].IsWord("INSERT"))) { verb = i; break; }
                        }
                        if (verb > 0 && !words[verb].IsWord("SELECT") && !words[verb].IsWord("INSERT"))
                        {
                            int ti = verb + 1;
                            while (ti < words.Count && (words[ti].IsWord("INTO") || words[ti].IsWord("FROM") || words[ti].IsWord("TOP"))) ti++;
                            string target = ti < words.Count ? words[ti].Name : null;
                            if (target != null && cteNames.Contains(target, StringComparer.OrdinalIgnoreCase))
                            {
                                string cte = TSqlTokens.Join(toks.Take(toks.IndexOf(words[verb])));
                                object n = Scalar(s, scope, cte + " SELECT COUNT(*) FROM " + Session.Quote(target));
                                if (Convert.ToInt64(n, CultureInfo.InvariantCulture) == 0) { scope.AddAffected(0); return Flow.Normal; }
                                throw new StandInSqlError(words[verb].Text.ToUpperInvariant() + " through a common table expression is not supported by the SQL Server stand-in.");
                            }
                            if (words[verb].IsWord("MERGE"))
                            {
                                // WITH cte AS (..) MERGE table USING (.. cte ..): each branch's statement carries the WITH
                                string cte = TSqlTokens.Join(toks.Take(toks.IndexOf(words[verb])));
                                scope.AddAffected(TSqlDdl.Merge(s, scope.Vars, toks.Skip(toks.IndexOf(words[verb])).ToList(), scope.Timeout, scope.StringVars, cte + " "));
                                return Flow.Normal;
                            }
                        }
                        break;
                    }
            }
            var sets = s.ExecuteSimple(text, scope.Vars, false, scope.Timeout, out int affected, scope.StringVars);
            scope.Results.AddRange(sets);
            scope.AddAffected(affected);
            scope.Vars["@__g_rowcount"] = affected < 0 ? (sets.Count > 0 ? sets[sets.Count - 1].Rows.Count : 0) : affected;
            return Flow.Normal;
        }

        static Cursor GetCursor(Scope scope, string name)
        {
            if (!scope.Cursors.TryGetValue(name, out Cursor c)) throw new StandInSqlError("A cursor with the name '" + name + "' does not exist.", 16916);
            return c;
        }

        static void Declare(Session s, Scope scope, List<Tok> toks, List<Tok> words)
        {
            // DECLARE @c CURSOR  (a cursor variable, set by SET @c = CURSOR .. FOR select)
            if (words.Count == 3 && words[1].Kind == TokKind.Variable && words[2].IsWord("CURSOR"))
            {
                scope.Cursors[words[1].Text] = new Cursor();
                return;
            }
            // DECLARE name CURSOR [LOCAL|GLOBAL|FAST_FORWARD|...] FOR select
            if (words.Count > 2 && words[1].Kind != TokKind.Variable && words[2].IsWord("CURSOR"))
            {
                int f = words.FindIndex(3, w => w.IsWord("FOR"));
                scope.Cursors[words[1].Name] = new Cursor { Query = TSqlTokens.Join(toks.Skip(toks.IndexOf(words[f]) + 1)) };
                return;
            }
            // DECLARE @a [AS] type [= expr], @b type ...
            var parts = SplitArgs(words.Skip(1).ToList());
            foreach (var part in parts)
            {
                var w = part.Where(x => !x.IsTrivia).ToList();
                if (w.Count < 2) continue;
                int ti = w[1].IsWord("AS") ? 2 : 1;
                if (w[ti].IsWord("TABLE")) throw new StandInSqlError("Table variables are not supported by the stand-in.");
                int eq = w.FindIndex(x => x.IsSym("="));
                string type = string.Join("", w.Skip(ti).Take((eq < 0 ? w.Count : eq) - ti).Select(x => x.Text));
                object value = eq < 0 ? DBNull.Value : Scalar(s, scope, "SELECT " + string.Join(" ", w.Skip(eq + 1).Select(x => x.Text)));
                scope.Declare(w[0].Text, type, value);
            }
        }

        /// <summary>Splits at top-level commas.</summary>
        static List<List<Tok>> SplitArgs(List<Tok> toks)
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

        static void SelectAssign(Session s, Scope scope, List<Tok> toks)
        {
            // SELECT @a = expr, @b = expr [FROM ...]: the last row's values are assigned
            int sel = toks.FindIndex(x => x.IsWord("SELECT"));
            var rest = toks.Skip(sel + 1).ToList();
            int depth = 0, end = rest.Count;
            for (int i = 0; i < rest.Count; i++)
            {
                if (rest[i].IsSym("(")) depth++;
                else if (rest[i].IsSym(")")) depth--;
                else if (depth == 0 && (rest[i].IsWord("FROM") || rest[i].IsWord("WHERE") || rest[i].IsWord("ORDER") || rest[i].IsWord("GROUP"))) { end = i; break; }
            }
            var items = SplitArgs(rest.Take(end).ToList());
            var targets = new List<string>();
            var exprs = new List<string>();
            foreach (var item in items)
            {
                var w = item.Where(x => !x.IsTrivia).ToList();
                int eq = item.IndexOf(w[1]);
                targets.Add(w[0].Text);
                exprs.Add(TSqlTokens.Join(item.Skip(eq + 1)));
            }
            string sql = "SELECT " + string.Join(", ", exprs) + " " + TSqlTokens.Join(rest.Skip(end));
            var sets = s.ExecuteSimple(sql, scope.Vars, false, scope.Timeout, out _, scope.StringVars);
            if (sets.Count > 0 && sets[0].Rows.Count > 0)
            {
                object[] row = sets[0].Rows[sets[0].Rows.Count - 1];
                for (int i = 0; i < targets.Count; i++) scope.Assign(targets[i], row[i]);
            }
            scope.Vars["@__g_rowcount"] = sets.Count > 0 ? sets[0].Rows.Count : 0;
        }

        static void Fetch(Scope scope, List<Tok> words)
        {
            // FETCH [NEXT] FROM name INTO @a, @b
            int from = words.FindIndex(w => w.IsWord("FROM"));
            int into = words.FindIndex(w => w.IsWord("INTO"));
            Cursor c = GetCursor(scope, words[from + 1].Name);
            c.Position++;
            if (c.Rows == null || c.Position >= c.Rows.Rows.Count)
            {
                scope.Vars["@__g_fetch_status"] = -1;
                return;
            }
            scope.Vars["@__g_fetch_status"] = 0;
            var targets = words.Skip(into + 1).Where(w => w.Kind == TokKind.Variable).ToList();
            for (int i = 0; i < targets.Count && i < c.Rows.Names.Length; i++) scope.Assign(targets[i].Text, c.Rows.Rows[c.Position][i]);
        }

        static void Raise(Session s, Scope scope, List<Tok> toks, List<Tok> words)
        {
            int open = toks.FindIndex(x => x.IsSym("("));
            int close = TSqlTokens.MatchParen(toks, open);
            var args = SplitArgs(toks.GetRange(open + 1, close - open - 1));
            var values = args.Select(a => Scalar(s, scope, "SELECT " + TSqlTokens.Join(a))).ToList();
            string msg = Convert.ToString(values[0], CultureInfo.InvariantCulture);
            int severity = values.Count > 1 ? Convert.ToInt32(values[1], CultureInfo.InvariantCulture) : 16;
            // printf-style %s / %d with the remaining arguments
            int arg = 3;
            msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[sdi]", m => arg < values.Count ? Convert.ToString(values[arg++], CultureInfo.InvariantCulture) : m.Value);
            if (severity >= 11) throw new StandInSqlError(msg, 50000);
        }

        static void ExecStatement(Session s, Scope scope, List<Tok> toks, List<Tok> words)
        {
            // EXEC ( 'sql' + @x )  -> dynamic SQL in its own scope
            if (words.Count > 1 && words[1].IsSym("("))
            {
                int open = toks.IndexOf(words[1]);
                int close = TSqlTokens.MatchParen(toks, open);
                string sql = Convert.ToString(Scalar(s, scope, "SELECT " + TSqlTokens.Join(toks.GetRange(open + 1, close - open - 1))), CultureInfo.InvariantCulture);
                RunNested(s, scope, sql, new Dictionary<string, object>());
                return;
            }
            // EXEC [@ret =] name args
            int k = 1;
            string retVar = null;
            if (words.Count > 3 && words[1].Kind == TokKind.Variable && words[2].IsSym("=")) { retVar = words[1].Text; k = 3; }
            if (words.Count > k && words[k].Kind == TokKind.Variable && retVar == null)
            {
                // EXEC @sql (a variable holding a procedure name)
                RunNested(s, scope, Convert.ToString(scope.Vars[words[k].Text.ToLowerInvariant()], CultureInfo.InvariantCulture), new Dictionary<string, object>());
                return;
            }
            int nameStart = toks.IndexOf(words[k]);
            int i = nameStart;
            var nameParts = new List<string>();
            while (i < toks.Count)
            {
                if (toks[i].IsIdent) { nameParts.Add(toks[i].Name); i++; }
                if (i < toks.Count && toks[i].IsSym(".")) { i++; continue; }
                break;
            }
            string name = nameParts.Last();
            var args = SplitArgs(toks.Skip(i).ToList()).Where(a => a.Any(x => !x.IsTrivia)).ToList();
            var call = new List<ProcArg>();
            foreach (var a in args)
            {
                var w = a.Where(x => !x.IsTrivia).ToList();
                var arg = new ProcArg();
                int from = 0;
                if (w.Count > 2 && w[0].Kind == TokKind.Variable && w[1].IsSym("=")) { arg.Name = w[0].Text.ToLowerInvariant(); from = 2; }
                int to = w.Count;
                if (w[to - 1].IsWord("OUTPUT") || w[to - 1].IsWord("OUT")) { arg.Output = true; to--; }
                if (arg.Output && to - from == 1 && w[from].Kind == TokKind.Variable) arg.OutputVar = w[from].Text;
                arg.Value = Scalar(s, scope, "SELECT " + string.Join(" ", w.Skip(from).Take(to - from).Select(x => x.Text)));
                call.Add(arg);
            }
            object ret = CallByName(s, scope, name, call, out int affected);
            scope.AddAffected(affected);
            foreach (var a in call) if (a.OutputVar != null) scope.Assign(a.OutputVar, a.Value);
            if (retVar != null) scope.Assign(retVar, ret);
        }

        static void RunNested(Session s, Scope outer, string sql, Dictionary<string, object> vars)
        {
            var inner = new Scope { Timeout = outer.Timeout };
            foreach (var kv in vars)
            {
                inner.Vars[kv.Key.ToLowerInvariant()] = kv.Value;
                if (kv.Value is string) inner.StringVars.Add(kv.Key.ToLowerInvariant());
            }
            RunText(s, inner, sql);
            outer.Results.AddRange(inner.Results);
            outer.AddAffected(inner.Affected);
        }

        sealed class ProcArg
        {
            public string Name;
            public object Value;
            public bool Output;
            public string OutputVar;
        }
        #endregion
    }
}
