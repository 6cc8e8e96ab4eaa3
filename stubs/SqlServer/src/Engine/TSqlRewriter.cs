// Stand-in for MS SQL Server (see ../../README.md): rewrites the T-SQL that the code sends into
// SQLite's dialect. Bracketed names, '?' and '@name' parameters are SQLite's own; rewritten are:
// OUTPUT INSERTED.[col] (-> RETURNING), TOP (n) (-> LIMIT), NEXT VALUE FOR seq, CAST/CONVERT to
// T-SQL types, FORMAT(x,'Dn'), SCOPE_IDENTITY()/@@IDENTITY, GETDATE(), NEWID(), ISNULL, LEN,
// table hints WITH(...), the dbo schema and three-part names (-> attached catalogs), SET options.
// Also it notes the CLR type of result columns that are expressions (CAST(.. as Bit) -> Boolean).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn.Engine
{
    internal sealed class Rewritten
    {
        public string Sql;
        public int PositionalCount;
        public readonly List<string> Sequences = new List<string>();
        public readonly List<string> Catalogs = new List<string>();
        public readonly Dictionary<int, Type> ColumnHints = new Dictionary<int, Type>();
        public readonly List<string> Variables = new List<string>();
        /// <summary>A table hint asks for exclusive or update locks (TABLOCKX, XLOCK, UPDLOCK, HOLDLOCK).</summary>
        public bool WriteLock;
        /// <summary>SET LOCK_TIMEOUT n (ms), if the text sets it.</summary>
        public int? LockTimeout;
    }

    internal static class TSqlRewriter
    {
        static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "READPAST", "TABLOCK", "TABLOCKX", "HOLDLOCK", "UPDLOCK", "ROWLOCK", "XLOCK", "PAGLOCK",
            "NOWAIT", "READCOMMITTED", "READCOMMITTEDLOCK", "SERIALIZABLE", "REPEATABLEREAD", "READUNCOMMITTED", "INDEX", "FORCESEEK"
        };

        static readonly HashSet<string> SetOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "LOCK_TIMEOUT", "DEADLOCK_PRIORITY", "NOCOUNT", "XACT_ABORT", "ANSI_NULLS", "ANSI_PADDING", "ANSI_WARNINGS",
            "QUOTED_IDENTIFIER", "ARITHABORT", "CONCAT_NULL_YIELDS_NULL", "NUMERIC_ROUNDABORT", "DATEFORMAT", "LANGUAGE", "IMPLICIT_TRANSACTIONS"
        };

        public const string NowExpr = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        public const string UtcNowExpr = "strftime('%Y-%m-%d %H:%M:%f','now')";
        public const string NewIdExpr = "(upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-'||substr('89AB',1+(abs(random())%4),1)||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(6))))";

        /// <param name="positional">OleDb: '?' markers become @__p0, @__p1, ...</param>
        public static Rewritten Rewrite(string sql, bool positional, string currentCatalog, ICollection<string> stringVariables = null)
        {
            var r = new Rewritten();
            var t = TSqlTokens.Tokenize(sql);
            CollectHints(t, r);
            int p = 0;
            // markers and variables first, so that rewrites moving text (TOP, OUTPUT) keep them bound
            foreach (Tok tok in t)
            {
                if (positional && tok.IsSym("?"))
                {
                    tok.Kind = TokKind.Variable;
                    tok.Text = "@__p" + p++;
                }
                else if (tok.Kind == TokKind.Variable)
                {
                    if (string.Equals(tok.Text, "@@IDENTITY", StringComparison.OrdinalIgnoreCase)) { Replace(tok, "last_insert_rowid()"); continue; }
                    if (string.Equals(tok.Text, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) { Replace(tok, "changes()"); continue; }
                    if (string.Equals(tok.Text, "@@TRANCOUNT", StringComparison.OrdinalIgnoreCase)) { Replace(tok, "0"); continue; }
                    tok.Text = tok.Text.StartsWith("@@") ? "@__g_" + tok.Text.Substring(2).ToLowerInvariant() : tok.Text.ToLowerInvariant();
                }
                else continue;
                if (tok.Kind == TokKind.Variable && !r.Variables.Contains(tok.Text)) r.Variables.Add(tok.Text);
            }
            for (int i = 0; i < t.Count; i++)
            {
                Tok tok = t[i];
                if (tok.IsTrivia || tok.Kind == TokKind.Variable) continue;
                if (tok.IsIdent && string.Equals(tok.Name, "dbo", StringComparison.OrdinalIgnoreCase))
                {
                    int dot = TSqlTokens.Next(t, i + 1);
                    if (dot > 0 && t[dot].IsSym("."))
                    {
                        int before = TSqlTokens.Prev(t, i - 1);
                        Remove(t, i, dot);
                        if (before >= 0 && t[before].IsSym(".")) QualifyCatalog(t, before, r, currentCatalog);
                        continue;
                    }
                }
                if (tok.IsSym(".") && i + 1 < t.Count && t[i + 1].IsSym("."))
                {
                    Remove(t, i + 1, i + 1);
                    QualifyCatalog(t, i, r, currentCatalog);
                    continue;
                }
                if (tok.IsSym("("))
                {
                    int j = TSqlTokens.Next(t, i + 1);
                    if (j > 0 && t[j].IsWord("NOLOCK"))
                    {
                        int k = TSqlTokens.MatchParen(t, i);
                        if (k > 0) Remove(t, i, k);
                    }
                    continue;
                }
                if (tok.Kind != TokKind.Word) continue;
                if (tok.Text.StartsWith("#")) { tok.Text = "[" + tok.Text + "]"; tok.Kind = TokKind.Bracketed; continue; }
                string w = tok.Text.ToUpperInvariant();
                int nx = TSqlTokens.Next(t, i + 1);
                bool call = nx > 0 && t[nx].IsSym("(");
                switch (w)
                {
                    case "SELECT": AliasAssignments(t, i); break;
                    case "TOP": RewriteTop(t, i, nx); break;
                    case "SYS":
                    case "INFORMATION_SCHEMA":
                        {
                            int vn = nx > 0 && t[nx].IsSym(".") ? TSqlTokens.Next(t, nx + 1) : -1;
                            if (vn > 0 && t[vn].IsIdent)
                            {
                                string view = "[" + tok.Text.ToLowerInvariant().Replace("information_schema", "INFORMATION_SCHEMA") + "." + t[vn].Name + "]";
                                Remove(t, i, vn);
                                Replace(t[i], view);
                                int before = TSqlTokens.Prev(t, i - 1);
                                if (before >= 0 && t[before].IsSym(".")) QualifyCatalog(t, before, r, currentCatalog);
                            }
                        }
                        break;
                    case "OBJECT_ID":
                        if (call)
                        {
                            int k = TSqlTokens.MatchParen(t, nx), depth = 0, comma = k;
                            if (k < 0) break;
                            for (int m = nx + 1; m < k; m++)
                            {
                                if (t[m].IsSym("(")) depth++; else if (t[m].IsSym(")")) depth--;
                                else if (depth == 0 && t[m].IsSym(",")) { comma = m; break; }
                            }
                            string arg = TSqlTokens.Join(t.GetRange(nx + 1, comma - nx - 1));
                            Remove(t, i, k);
                            Replace(t[i], "(SELECT object_id FROM [sys.objects] WHERE name = replace(replace(replace(replace(" + arg + ",'[dbo].',''),'dbo.',''),'[',''),']','') COLLATE NOCASE)");
                        }
                        break;
                    case "OUTPUT": RewriteOutput(t, i, nx); break;
                    case "NEXT":
                        {
                            int v = nx, f = v > 0 ? TSqlTokens.Next(t, v + 1) : -1, s = f > 0 ? TSqlTokens.Next(t, f + 1) : -1;
                            if (v > 0 && t[v].IsWord("VALUE") && f > 0 && t[f].IsWord("FOR") && s > 0)
                            {
                                string seq = t[s].Name;
                                if (t.Count > s + 2 && t[s + 1].IsSym(".")) { Remove(t, s, s + 1); s = s + 2; seq = t[s].Name; }
                                r.Sequences.Add(seq);
                                Remove(t, i, s);
                                Replace(t[i], "@__seq" + (r.Sequences.Count - 1));
                            }
                            break;
                        }
                    case "GETDATE":
                    case "SYSDATETIME":
                    case "CURRENT_TIMESTAMP":
                        ReplaceCall(t, i, nx, call, NowExpr); break;
                    case "GETUTCDATE":
                    case "SYSUTCDATETIME":
                        ReplaceCall(t, i, nx, call, UtcNowExpr); break;
                    case "NEWID": ReplaceCall(t, i, nx, call, NewIdExpr); break;
                    case "SCOPE_IDENTITY": ReplaceCall(t, i, nx, call, "last_insert_rowid()"); break;
                    case "ISNULL": if (call) Replace(tok, "ifnull"); break;
                    case "OPTION":
                        if (call) { int k = TSqlTokens.MatchParen(t, nx); if (k > 0) Remove(t, i, k); }
                        break;
                    case "OUTER":
                    case "CROSS":
                        if (nx > 0 && t[nx].IsWord("APPLY")) RewriteApply(t, i, nx, w == "OUTER");
                        break;
                    case "SERVERPROPERTY":
                        if (call)
                        {
                            int k = TSqlTokens.MatchParen(t, nx);
                            string prop = TSqlTokens.Join(t.GetRange(nx + 1, k - nx - 1)).Trim().Trim('\'').ToLowerInvariant();
                            string value = prop == "machinename" || prop == "servername" ? "'" + Environment.MachineName.Replace("'", "''") + "'"
                                : prop == "productversion" ? "'13.0.0.0'" : prop == "edition" ? "'Express Edition (SQL Server stand-in)'" : "NULL";
                            Remove(t, i, k);
                            Replace(t[i], value);
                        }
                        break;
                    case "DB_ID":
                        if (call)
                        {
                            int k = TSqlTokens.MatchParen(t, nx);
                            string arg = TSqlTokens.Join(t.GetRange(nx + 1, k - nx - 1)).Trim();
                            Remove(t, i, k);
                            Replace(t[i], arg.Length == 0 ? "1" : "(SELECT database_id FROM [sys.databases] WHERE name = " + arg + ")");
                        }
                        break;
                    case "SCHEMA_NAME": if (call) ReplaceCall(t, i, nx, call, "'dbo'"); break;
                    case "COLLATE":
                        if (nx > 0 && t[nx].IsIdent)
                        {
                            string n = t[nx].Name;
                            Replace(t[nx], n.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 || n.EndsWith("_BIN", StringComparison.OrdinalIgnoreCase) || n.EndsWith("_BIN2", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE");
                        }
                        break;
                    case "DELETE":
                        // DELETE [TOP (n)] table WHERE .. (T-SQL's FROM is optional)
                        if (nx > 0 && !t[nx].IsWord("FROM") && !t[nx].IsWord("TOP") && t[nx].IsIdent && !(TSqlTokens.Prev(t, i - 1) >= 0 && t[TSqlTokens.Prev(t, i - 1)].IsWord("THEN")))
                            t[i].Text = "DELETE FROM";
                        break;
                    case "INSERT":
                        {
                            // INSERT INTO t (cols) ( SELECT .. ) -> without the outer parentheses
                            int k = nx;
                            if (k > 0 && t[k].IsWord("INTO")) k = TSqlTokens.Next(t, k + 1);
                            while (k > 0 && (t[k].IsIdent || t[k].IsSym("."))) k = TSqlTokens.Next(t, k + 1);
                            if (k > 0 && t[k].IsSym("(")) { int c = TSqlTokens.MatchParen(t, k); k = c > 0 ? TSqlTokens.Next(t, c + 1) : -1; }
                            if (k > 0 && t[k].IsSym("("))
                            {
                                int inner = TSqlTokens.Next(t, k + 1);
                                if (inner > 0 && (t[inner].IsWord("SELECT") || t[inner].IsWord("WITH")))
                                {
                                    int c = TSqlTokens.MatchParen(t, k);
                                    if (c > 0) { Remove(t, c, c); Remove(t, k, k); }
                                }
                            }
                            break;
                        }
                    case "ERROR_MESSAGE": ReplaceCall(t, i, nx, call, "@__g_error_message"); t[i].Kind = TokKind.Variable; break;
                    case "ERROR_NUMBER": ReplaceCall(t, i, nx, call, "@__g_error_number"); t[i].Kind = TokKind.Variable; break;
                    case "DB_NAME": ReplaceCall(t, i, nx, call, "'" + currentCatalog.Replace("'", "''") + "'"); break;
                    case "LEN": if (call) Replace(tok, "length"); break;
                    case "SUBSTRING": if (call) Replace(tok, "substr"); break;
                    case "WITH":
                        if (call)
                        {
                            int h = TSqlTokens.Next(t, nx + 1);
                            if (h > 0 && t[h].Kind == TokKind.Word && TableHints.Contains(t[h].Text))
                            {
                                int k = TSqlTokens.MatchParen(t, nx);
                                for (int q = nx; q < k; q++)
                                    if (t[q].IsWord("TABLOCKX") || t[q].IsWord("XLOCK") || t[q].IsWord("UPDLOCK") || t[q].IsWord("HOLDLOCK")) r.WriteLock = true;
                                if (k > 0) Remove(t, i, k);
                            }
                        }
                        break;
                    case "SET":
                        if (nx > 0 && t[nx].Kind == TokKind.Word && (SetOptions.Contains(t[nx].Text) || t[nx].IsWord("TRANSACTION")))
                        {
                            int end = nx;
                            if (t[nx].IsWord("TRANSACTION"))
                            {
                                // SET TRANSACTION ISOLATION LEVEL READ COMMITTED | SERIALIZABLE | ...
                                int k = nx;
                                for (int c = 0; c < 4; c++) { int q = TSqlTokens.Next(t, k + 1); if (q < 0) break; k = q; if (!(t[k].IsWord("ISOLATION") || t[k].IsWord("LEVEL") || t[k].IsWord("READ") || t[k].IsWord("REPEATABLE"))) break; }
                                end = k;
                            }
                            else
                            {
                                int q = TSqlTokens.Next(t, nx + 1);
                                if (t[nx].IsWord("LOCK_TIMEOUT") && q > 0)
                                {
                                    bool neg = t[q].IsSym("-");
                                    int vq = neg ? TSqlTokens.Next(t, q + 1) : q;
                                    if (vq > 0 && int.TryParse(t[vq].Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ms)) r.LockTimeout = neg ? -ms : ms;
                                }
                                if (q > 0 && (t[q].Kind != TokKind.Symbol || t[q].IsSym("-"))) end = t[q].IsSym("-") ? TSqlTokens.Next(t, q + 1) : q;
                            }
                            Remove(t, i, end);
                            int semi = TSqlTokens.Next(t, end + 1);
                            if (semi > 0 && t[semi].IsSym(";")) Remove(t, semi, semi);
                        }
                        break;
                }
            }
            // functions whose arguments are taken as text: innermost first (right to left)
            for (int i = t.Count - 1; i >= 0; i--)
            {
                Tok tok = t[i];
                if (tok.Kind != TokKind.Word) continue;
                int nx = TSqlTokens.Next(t, i + 1);
                if (nx < 0 || !t[nx].IsSym("(")) continue;
                switch (tok.Text.ToUpperInvariant())
                {
                    case "CAST": case "TRY_CAST": RewriteCast(t, i, nx, false); break;
                    case "CONVERT": RewriteCast(t, i, nx, true); break;
                    case "FORMAT": RewriteFormat(t, i, nx); break;
                    case "DATEADD": RewriteDateAdd(t, i, nx); break;
                    case "DATEDIFF": RewriteDateDiff(t, i, nx); break;
                    case "YEAR": RewriteDatePart(t, i, nx, "%Y"); break;
                    case "MONTH": RewriteDatePart(t, i, nx, "%m"); break;
                    case "DAY": RewriteDatePart(t, i, nx, "%d"); break;
                    case "CHARINDEX": SwapCharIndex(t, i, nx); break;
                }
            }
            ConcatStrings(t, stringVariables);

            r.PositionalCount = p;
            r.Sql = TSqlTokens.Join(t);
            return r;
        }

        /// <summary>T-SQL joins strings with '+', SQLite with '||': a '+' beside a string operand becomes '||'.</summary>
        static void ConcatStrings(List<Tok> t, ICollection<string> stringVariables)
        {
            bool IsString(int k)
            {
                if (k < 0 || k >= t.Count) return false;
                Tok x = t[k];
                if (x.Kind == TokKind.String) return true;
                if (x.Kind == TokKind.Variable && stringVariables != null && stringVariables.Contains(x.Text)) return true;
                if (x.Kind == TokKind.Word && x.Text.StartsWith("CAST(", StringComparison.Ordinal) && x.Text.EndsWith(" AS TEXT)", StringComparison.Ordinal)) return true;
                if (x.Kind == TokKind.Word && (x.Text.StartsWith("printf(", StringComparison.Ordinal) || x.Text.StartsWith("upper(hex", StringComparison.Ordinal))) return true;
                return false;
            }
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int i = 0; i < t.Count; i++)
                {
                    if (!t[i].IsSym("+")) continue;
                    int a = TSqlTokens.Prev(t, i - 1), b = TSqlTokens.Next(t, i + 1);
                    if (IsString(a) || IsString(b) || (a >= 0 && t[a].IsSym("||")) || (b >= 0 && IsConcatAfter(t, b)))
                    {
                        t[i].Text = "||";
                        changed = true;
                    }
                }
            }
        }

        static bool IsConcatAfter(List<Tok> t, int b)
        {
            int c = TSqlTokens.Next(t, b + 1);
            return c > 0 && t[c].IsSym("||");
        }

        static void Replace(Tok tok, string text) { tok.Text = text; tok.Kind = TokKind.Word; }

        static void Remove(List<Tok> t, int from, int to)
        {
            for (int i = from; i <= to && i < t.Count; i++) { t[i].Kind = TokKind.Space; t[i].Text = i == from ? " " : ""; }
        }

        static void ReplaceCall(List<Tok> t, int i, int nx, bool call, string expr)
        {
            if (call)
            {
                int k = TSqlTokens.MatchParen(t, nx);
                if (k > 0) Remove(t, nx, k);
            }
            Replace(t[i], expr);
        }

        /// <summary>catalog . table: the catalog is attached under its own name; the current one is dropped.</summary>
        static void QualifyCatalog(List<Tok> t, int dot, Rewritten r, string currentCatalog)
        {
            int c = TSqlTokens.Prev(t, dot - 1);
            if (c < 0 || !t[c].IsIdent) return;
            string catalog = t[c].Name;
            if (string.Equals(catalog, currentCatalog, StringComparison.OrdinalIgnoreCase)) Remove(t, c, dot);
            else if (!r.Catalogs.Contains(catalog, StringComparer.OrdinalIgnoreCase)) r.Catalogs.Add(catalog);
        }

        /// <summary>End of the statement scope from i on: a ')' closing the current level, ';' or the end.</summary>
        static int ScopeEnd(List<Tok> t, int i)
        {
            int depth = 0;
            for (int m = i; m < t.Count; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) { if (depth == 0) return m; depth--; }
                else if (depth == 0 && t[m].IsSym(";")) return m;
            }
            return t.Count;
        }

        static void AppendAtScopeEnd(List<Tok> t, int i, string text)
        {
            int end = ScopeEnd(t, i);
            if (end >= t.Count) t.Add(new Tok(TokKind.Word, text));
            else t.Insert(end, new Tok(TokKind.Word, text));
        }

        static void RewriteTop(List<Tok> t, int i, int nx)
        {
            if (nx < 0) return;
            string count;
            int last;
            if (t[nx].IsSym("("))
            {
                last = TSqlTokens.MatchParen(t, nx);
                if (last < 0) return;
                count = TSqlTokens.Join(t.GetRange(nx + 1, last - nx - 1)).Trim();
            }
            else
            {
                last = nx;
                count = t[nx].Text;
            }
            int pc = TSqlTokens.Next(t, last + 1);
            if (pc > 0 && t[pc].IsWord("PERCENT")) last = pc;
            int wt = TSqlTokens.Next(t, last + 1);
            if (wt > 0 && t[wt].IsWord("WITH"))
            {
                int ties = TSqlTokens.Next(t, wt + 1);
                if (ties > 0 && t[ties].IsWord("TIES")) last = ties;
            }
            Remove(t, i, last);
            AppendAtScopeEnd(t, last + 1, " LIMIT " + count);
        }

        static readonly HashSet<string> OutputEnds = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "VALUES", "SELECT", "WHERE", "FROM", "DEFAULT", "INTO", "EXEC", "EXECUTE" };

        static void RewriteOutput(List<Tok> t, int i, int nx)
        {
            if (nx < 0 || !(t[nx].IsWord("INSERTED") || t[nx].IsWord("DELETED"))) return;
            int depth = 0, end = nx;
            for (int m = nx; m < t.Count; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) { if (depth == 0) break; depth--; }
                else if (depth == 0 && (t[m].IsSym(";") || (t[m].Kind == TokKind.Word && OutputEnds.Contains(t[m].Text)))) break;
                if (!t[m].IsTrivia) end = m;
            }
            var cols = new List<Tok>();
            for (int m = nx; m <= end; m++)
            {
                if ((t[m].IsWord("INSERTED") || t[m].IsWord("DELETED")) && m + 1 <= end && t[m + 1].IsSym(".")) { m++; continue; }
                cols.Add(new Tok(t[m].Kind, t[m].Text));
            }
            Remove(t, i, end);
            AppendAtScopeEnd(t, end + 1, " RETURNING " + TSqlTokens.Join(cols).Trim());
        }

        /// <summary>SQLite type for a T-SQL CAST/CONVERT target; null where the value is kept as it is.</summary>
        static string SqliteCastType(string tsqlType)
        {
            switch (tsqlType.ToLowerInvariant())
            {
                case "bit": case "int": case "integer": case "bigint": case "smallint": case "tinyint": return "INTEGER";
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real": return "REAL";
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "uniqueidentifier": case "xml": return "TEXT";
                case "binary": case "varbinary": case "image": return "BLOB";
                default: return null;
            }
        }

        static void RewriteCast(List<Tok> t, int i, int open, bool convert)
        {
            int close = TSqlTokens.MatchParen(t, open);
            if (close < 0) return;
            int typeFrom, typeTo, exprFrom, exprTo;
            if (convert)
            {
                // CONVERT(type, expr [, style])
                int comma = -1, comma2 = -1, depth = 0;
                for (int m = open + 1; m < close; m++)
                {
                    if (t[m].IsSym("(")) depth++;
                    else if (t[m].IsSym(")")) depth--;
                    else if (depth == 0 && t[m].IsSym(",")) { if (comma < 0) comma = m; else if (comma2 < 0) comma2 = m; }
                }
                if (comma < 0) return;
                typeFrom = open + 1; typeTo = comma - 1; exprFrom = comma + 1; exprTo = (comma2 > 0 ? comma2 : close) - 1;
                if (comma2 > 0) Remove(t, comma2, close - 1);
            }
            else
            {
                int asAt = -1, depth = 0;
                for (int m = open + 1; m < close; m++)
                {
                    if (t[m].IsSym("(")) depth++;
                    else if (t[m].IsSym(")")) depth--;
                    else if (depth == 0 && t[m].IsWord("AS")) asAt = m;
                }
                if (asAt < 0) return;
                exprFrom = open + 1; exprTo = asAt - 1; typeFrom = asAt + 1; typeTo = close - 1;
            }
            int tn = TSqlTokens.Next(t, typeFrom);
            if (tn < 0 || tn > typeTo) return;
            string type = t[tn].Name.ToLowerInvariant();
            string expr = TSqlTokens.Join(t.GetRange(exprFrom, exprTo - exprFrom + 1));
            string replacement;
            if (type == "date") replacement = "date(" + expr + ")";
            else if (type == "datetime" || type == "datetime2" || type == "smalldatetime" || type == "datetimeoffset")
                replacement = "(" + expr + ")";
            else if (type == "time") replacement = "time(" + expr + ")";
            else
            {
                string st = SqliteCastType(type);
                if (st == null) return;
                replacement = "CAST(" + expr + " AS " + st + ")";
            }
            Remove(t, i, close);
            Replace(t[i], replacement);
        }

        static void RewriteFormat(List<Tok> t, int i, int open)
        {
            int close = TSqlTokens.MatchParen(t, open);
            if (close < 0) return;
            int comma = -1, depth = 0;
            for (int m = open + 1; m < close; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) depth--;
                else if (depth == 0 && t[m].IsSym(",")) { comma = m; break; }
            }
            if (comma < 0) return;
            int f = TSqlTokens.Next(t, comma + 1);
            if (f < 0 || t[f].Kind != TokKind.String) return;
            string fmt = t[f].Text.Trim('\'');
            string printf;
            if (fmt.Length > 1 && (fmt[0] == 'D' || fmt[0] == 'd') && int.TryParse(fmt.Substring(1), out int width)) printf = "%0" + width + "d";
            else if (fmt.Equals("D", StringComparison.OrdinalIgnoreCase)) printf = "%d";
            else return;
            string expr = TSqlTokens.Join(t.GetRange(open + 1, comma - open - 1));
            Remove(t, i, close);
            Replace(t[i], "printf('" + printf + "', " + expr + ")");
        }

        /// <summary>
        /// OUTER / CROSS APPLY (SELECT * FROM T a WHERE c1 [UNION SELECT * FROM T b WHERE c2 ..]) x
        /// -> LEFT / INNER JOIN T x ON (c1) OR (c2): SQLite has no lateral joins.
        /// </summary>
        static void RewriteApply(List<Tok> t, int i, int apply, bool outer)
        {
            int open = TSqlTokens.Next(t, apply + 1);
            if (open < 0 || !t[open].IsSym("(")) return;
            int close = TSqlTokens.MatchParen(t, open);
            int aliasAt = TSqlTokens.Next(t, close + 1);
            if (aliasAt > 0 && t[aliasAt].IsWord("AS")) aliasAt = TSqlTokens.Next(t, aliasAt + 1);
            if (close < 0 || aliasAt < 0 || !t[aliasAt].IsIdent) return;
            string alias = t[aliasAt].Name;
            // branches split at top-level UNION [ALL]
            var branches = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int m = open + 1; m < close; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) depth--;
                if (depth == 0 && t[m].IsWord("UNION"))
                {
                    branches.Add(cur);
                    cur = new List<Tok>();
                    int al = TSqlTokens.Next(t, m + 1);
                    if (al > 0 && t[al].IsWord("ALL")) m = al;
                    continue;
                }
                if (!t[m].IsTrivia) cur.Add(t[m]);
            }
            branches.Add(cur);
            string table = null;
            var conds = new List<string>();
            foreach (var b in branches)
            {
                // SELECT * FROM table [alias] [WHERE cond]
                if (b.Count < 4 || !b[0].IsWord("SELECT") || !b[1].IsSym("*") || !b[2].IsWord("FROM") || !b[3].IsIdent) return;
                if (table != null && !string.Equals(table, b[3].Name, StringComparison.OrdinalIgnoreCase)) return;
                table = b[3].Name;
                int k = 4;
                string inner = table;
                if (k < b.Count && b[k].IsWord("AS")) k++;
                if (k < b.Count && b[k].IsIdent && !b[k].IsWord("WHERE")) inner = b[k++].Name;
                if (k < b.Count && !b[k].IsWord("WHERE")) return;
                var cond = b.Skip(k + 1).ToList();
                var sb = new System.Text.StringBuilder();
                for (int q = 0; q < cond.Count; q++)
                {
                    if (cond[q].IsIdent && string.Equals(cond[q].Name, inner, StringComparison.OrdinalIgnoreCase) && q + 1 < cond.Count && cond[q + 1].IsSym("."))
                        sb.Append(Session.Quote(alias));
                    else sb.Append(cond[q].Text);
                    sb.Append(' ');
                }
                conds.Add(cond.Count == 0 ? "1" : "(" + sb.ToString().Trim() + ")");
            }
            Remove(t, i, aliasAt);
            Replace(t[i], (outer ? "LEFT JOIN " : "INNER JOIN ") + Session.Quote(table) + " AS " + Session.Quote(alias) + " ON " + string.Join(" OR ", conds));
        }

        static readonly HashSet<string> NotAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CASE", "NOT", "EXISTS", "DISTINCT", "ALL", "TOP", "NULL" };

        /// <summary>SELECT name = expr, .. (T-SQL's alias form) -> SELECT expr AS name, ..</summary>
        static void AliasAssignments(List<Tok> t, int select)
        {
            int depth = 0;
            int itemStart = TSqlTokens.Next(t, select + 1);
            while (itemStart > 0 && (t[itemStart].IsWord("DISTINCT") || t[itemStart].IsWord("ALL"))) itemStart = TSqlTokens.Next(t, itemStart + 1);
            for (int m = itemStart; m >= 0 && m <= t.Count; m++)
            {
                bool end = m == t.Count;
                Tok k = end ? null : t[m];
                if (!end && k.IsSym("(")) { depth++; continue; }
                if (!end && k.IsSym(")")) { if (depth == 0) end = true; else { depth--; continue; } }
                if (!end && depth == 0 && (k.IsWord("FROM") || k.IsWord("WHERE") || k.IsWord("INTO") || k.IsWord("UNION") || k.IsWord("ORDER") || k.IsWord("GROUP") || k.IsWord("HAVING") || k.IsSym(";"))) end = true;
                if (end || (depth == 0 && k.IsSym(",")))
                {
                    // item from itemStart to m - 1
                    int a = itemStart, eq = a >= 0 && a < m ? TSqlTokens.Next(t, a + 1) : -1;
                    if (a >= 0 && a < m && eq > 0 && eq < m && t[eq].IsSym("=") && t[a].IsIdent && !(t[a].Kind == TokKind.Word && NotAliases.Contains(t[a].Text)))
                    {
                        string alias = t[a].Kind == TokKind.Word ? Session.Quote(t[a].Text) : t[a].Text;
                        Remove(t, a, eq);
                        int last = TSqlTokens.Prev(t, m - 1);
                        t.Insert(last + 1, new Tok(TokKind.Word, " AS " + alias));
                        m++;
                    }
                    if (end) break;
                    itemStart = TSqlTokens.Next(t, m + 1);
                }
            }
        }

        static List<string> CallArgs(List<Tok> t, int open, out int close)
        {
            close = TSqlTokens.MatchParen(t, open);
            var args = new List<string>();
            if (close < 0) return args;
            int depth = 0, start = open + 1;
            for (int m = open + 1; m <= close; m++)
            {
                if (m == close || (depth == 0 && t[m].IsSym(",")))
                {
                    args.Add(TSqlTokens.Join(t.GetRange(start, m - start)).Trim());
                    start = m + 1;
                    continue;
                }
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) depth--;
            }
            return args;
        }

        static string DatePartUnit(string part, out int factor)
        {
            factor = 1;
            switch (part.Trim('\'', '[', ']').ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "years";
                case "quarter": case "qq": case "q": factor = 3; return "months";
                case "month": case "mm": case "m": return "months";
                case "week": case "wk": case "ww": factor = 7; return "days";
                case "hour": case "hh": return "hours";
                case "minute": case "mi": case "n": return "minutes";
                case "second": case "ss": case "s": return "seconds";
                default: return "days";
            }
        }

        static void RewriteDateAdd(List<Tok> t, int i, int open)
        {
            var a = CallArgs(t, open, out int close);
            if (a.Count != 3) return;
            string unit = DatePartUnit(a[0], out int factor);
            Remove(t, i, close);
            Replace(t[i], "strftime('%Y-%m-%d %H:%M:%f', " + a[2] + ", ((" + a[1] + ") * " + factor + ") || ' " + unit + "')");
        }

        static void RewriteDateDiff(List<Tok> t, int i, int open)
        {
            var a = CallArgs(t, open, out int close);
            if (a.Count != 3) return;
            string unit = DatePartUnit(a[0], out int factor);
            string expr;
            switch (unit)
            {
                case "years": expr = "(CAST(strftime('%Y', " + a[2] + ") AS INTEGER) - CAST(strftime('%Y', " + a[1] + ") AS INTEGER))"; break;
                case "months": expr = "(((CAST(strftime('%Y', " + a[2] + ") AS INTEGER) - CAST(strftime('%Y', " + a[1] + ") AS INTEGER)) * 12 + CAST(strftime('%m', " + a[2] + ") AS INTEGER) - CAST(strftime('%m', " + a[1] + ") AS INTEGER)) / " + factor + ")"; break;
                case "hours": expr = "CAST(round((julianday(" + a[2] + ") - julianday(" + a[1] + ")) * 24) AS INTEGER)"; break;
                case "minutes": expr = "CAST(round((julianday(" + a[2] + ") - julianday(" + a[1] + ")) * 1440) AS INTEGER)"; break;
                case "seconds": expr = "CAST(round((julianday(" + a[2] + ") - julianday(" + a[1] + ")) * 86400) AS INTEGER)"; break;
                default: expr = "(CAST(julianday(date(" + a[2] + ")) - julianday(date(" + a[1] + ")) AS INTEGER) / " + factor + ")"; break;
            }
            Remove(t, i, close);
            Replace(t[i], expr);
        }

        static void RewriteDatePart(List<Tok> t, int i, int open, string format)
        {
            var a = CallArgs(t, open, out int close);
            if (a.Count != 1) return;
            Remove(t, i, close);
            Replace(t[i], "CAST(strftime('" + format + "', " + a[0] + ") AS INTEGER)");
        }

        static void SwapCharIndex(List<Tok> t, int i, int open)
        {
            int close = TSqlTokens.MatchParen(t, open);
            if (close < 0) return;
            int comma = -1, depth = 0;
            for (int m = open + 1; m < close; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) depth--;
                else if (depth == 0 && t[m].IsSym(",")) { comma = m; break; }
            }
            if (comma < 0) return;
            string a = TSqlTokens.Join(t.GetRange(open + 1, comma - open - 1));
            string b = TSqlTokens.Join(t.GetRange(comma + 1, close - comma - 1));
            Remove(t, i, close);
            Replace(t[i], "instr(" + b + ", " + a + ")");
        }

        /// <summary>
        /// CLR types of result columns of the first top-level SELECT that SQLite can't name
        /// (expressions): CAST(.. as Bit) -> Boolean, CAST(.. as Date/DateTime) -> DateTime,
        /// FORMAT(..) -> String, COUNT(..) -> Int32, CAST(.. as int) -> Int32, decimal -> Decimal.
        /// </summary>
        static void CollectHints(List<Tok> t, Rewritten r)
        {
            int sel = -1, depth = 0;
            for (int m = 0; m < t.Count; m++)
            {
                if (t[m].IsSym("(")) depth++;
                else if (t[m].IsSym(")")) depth--;
                else if (depth == 0 && t[m].IsWord("SELECT")) { sel = m; break; }
            }
            if (sel < 0) return;
            var items = new List<List<Tok>>();
            var cur = new List<Tok>();
            depth = 0;
            for (int m = sel + 1; m < t.Count; m++)
            {
                Tok k = t[m];
                if (k.IsSym("(")) depth++;
                else if (k.IsSym(")")) { if (depth == 0) break; depth--; }
                if (depth == 0 && (k.IsWord("FROM") || k.IsWord("WHERE") || k.IsWord("UNION") || k.IsWord("ORDER") || k.IsWord("GROUP") || k.IsWord("INTO") || k.IsSym(";"))) break;
                if (depth == 0 && k.IsSym(",")) { items.Add(cur); cur = new List<Tok>(); continue; }
                if (!k.IsTrivia) cur.Add(k);
            }
            items.Add(cur);
            if (items.Count > 0 && items[0].Count > 0 && (items[0][0].IsWord("DISTINCT") || items[0][0].IsWord("ALL"))) items[0].RemoveAt(0);
            if (items.Count > 0 && items[0].Count > 0 && items[0][0].IsWord("TOP"))
            {
                // TOP n / TOP (n)
                var first = items[0];
                int skip = first.Count > 1 && first[1].IsSym("(") ? first.FindIndex(x => x.IsSym(")")) + 1 : 2;
                items[0] = first.Skip(skip).ToList();
            }
            for (int n = 0; n < items.Count; n++)
            {
                var item = items[n];
                if (item.Any(x => x.IsSym("*") && item.Count == 1) || item.Count >= 3 && item[item.Count - 1].IsSym("*")) return;   // SELECT *: ordinals unknown
                Type hint = HintOf(item);
                if (hint != null) r.ColumnHints[n] = hint;
            }
        }

        static Type HintOf(List<Tok> item)
        {
            for (int m = 0; m < item.Count; m++)
            {
                if ((item[m].IsWord("CAST") || item[m].IsWord("TRY_CAST")) || item[m].IsWord("CONVERT"))
                {
                    // the type is the word after the top-level AS (CAST) or the first word (CONVERT)
                    string type = null;
                    if (item[m].IsWord("CONVERT")) { if (m + 2 < item.Count) type = item[m + 2].Name; }
                    else
                    {
                        int depth = 0;
                        for (int q = m + 1; q < item.Count; q++)
                        {
                            if (item[q].IsSym("(")) depth++;
                            else if (item[q].IsSym(")")) { depth--; if (depth == 0) break; }
                            else if (depth == 1 && item[q].IsWord("AS") && q + 1 < item.Count) type = item[q + 1].Name;
                        }
                    }
                    Type ty = type == null ? null : TypeMap.ClrTypeOf(type);
                    if (ty != null) return ty;
                }
                if (item[m].IsWord("FORMAT")) return typeof(string);
                if (item[m].IsWord("COUNT") && m == 0) return typeof(int);
                if ((item[m].IsWord("GETDATE") || item[m].IsWord("SYSDATETIME")) && m == 0) return typeof(DateTime);
                if (item[m].IsWord("NEWID") && m == 0) return typeof(Guid);
            }
            return null;
        }
    }
}
