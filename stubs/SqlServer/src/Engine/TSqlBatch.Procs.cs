// Stand-in for MS SQL Server (see ../../README.md): stored procedures. CREATE / ALTER PROCEDURE keep
// the definition in the catalog's table __standin_procedures; a call binds the arguments (by
// position or by @name), runs the body in the batch interpreter and hands back OUTPUT parameters
// and the RETURN value. System procedures the code calls: sp_rename, sp_executesql,
// sp_MSforeachtable, xp_create_subdir, xp_dirtree, xp_delete_file, xp_fixeddrives, sp_detach_db
// do their work (TSqlAdmin); sp_getapplock / sp_releaseapplock hold an application lock across
// processes (Session.GetAppLock); logins, users and roles are accepted without effect (nothing
// later relies on them).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SqlServerStandIn.Engine
{
    internal static partial class TSqlBatch
    {
        sealed class ProcParam
        {
            public string Name;
            public string Type;
            public string Default;
            public bool Output;
        }

        public static List<ResultSet> CallProcedure(Session s, string name, IList<BoundParameter> parameters, bool positional, int timeout, out int affected)
        {
            var toks = TSqlTokens.Tokenize(name).Where(t => t.IsIdent).ToList();
            string proc = toks.Count > 0 ? toks.Last().Name : name;
            var call = new List<ProcArg>();
            var map = new List<(BoundParameter bp, ProcArg arg)>();
            BoundParameter ret = null;
            foreach (var bp in parameters ?? new List<BoundParameter>())
            {
                if (bp.Direction == ParameterDirection.ReturnValue) { ret = bp; continue; }
                var arg = new ProcArg
                {
                    Name = positional ? null : bp.Name?.ToLowerInvariant(),
                    Value = bp.DateOnly && bp.Value is DateTime d ? (object)d.Date : bp.Value ?? DBNull.Value,
                    Output = bp.Direction == ParameterDirection.Output || bp.Direction == ParameterDirection.InputOutput
                };
                call.Add(arg);
                map.Add((bp, arg));
            }
            var scope = new Scope { Timeout = timeout };
            object rv = CallByName(s, scope, proc, call, out affected, scope.Results);
            foreach (var (bp, arg) in map) if (arg.Output) bp.SetOutput?.Invoke(arg.Value);
            ret?.SetOutput?.Invoke(rv);
            return scope.Results;
        }

        static object CallByName(Session s, Scope caller, string name, List<ProcArg> call, out int affected) =>
            CallByName(s, caller, name, call, out affected, caller.Results);

        static object CallByName(Session s, Scope caller, string name, List<ProcArg> call, out int affected, List<ResultSet> results)
        {
            affected = -1;
            string lower = name.ToLowerInvariant();
            string Arg(int i) => i < call.Count ? Convert.ToString(call[i].Value, CultureInfo.InvariantCulture) : null;
            switch (lower)
            {
                case "sp_getapplock":
                    {
                        // @Resource, @LockMode, @LockOwner = 'Transaction' | 'Session', @LockTimeout (ms, -1: no end)
                        ProcArg Named(string n, int pos) => call.FirstOrDefault(c => c.Name == n) ?? (pos < call.Count && call[pos].Name == null ? call[pos] : null);
                        string resource = Convert.ToString(Named("@resource", 0)?.Value, CultureInfo.InvariantCulture);
                        string owner = Convert.ToString(Named("@lockowner", 2)?.Value ?? "Transaction", CultureInfo.InvariantCulture);
                        object timeout = Named("@locktimeout", 3)?.Value;
                        int ms = timeout == null || timeout is DBNull ? -1 : Convert.ToInt32(timeout, CultureInfo.InvariantCulture);
                        return s.GetAppLock(resource, !string.Equals(owner, "Session", StringComparison.OrdinalIgnoreCase), ms);
                    }
                case "sp_releaseapplock":
                    return s.ReleaseAppLock(Convert.ToString((call.FirstOrDefault(c => c.Name == "@resource") ?? call.FirstOrDefault())?.Value, CultureInfo.InvariantCulture));
                case "sp_rename":
                    TSqlDdl.Rename(s, Arg(0), Arg(1), Arg(2), caller.Timeout);
                    return 0;
                case "sp_executesql":
                    {
                        var inner = new Scope { Timeout = caller.Timeout };
                        var outputs = new List<(string name, ProcArg arg)>();
                        if (call.Count > 1)
                        {
                            // N'@a int, @b nvarchar(10) OUTPUT' then the values, by position or @name =
                            var decl = SplitArgs(TSqlTokens.Tokenize(Arg(1) ?? "")).Select(p => p.Where(x => !x.IsTrivia).ToList()).Where(p => p.Count > 0).ToList();
                            for (int i = 0; i < decl.Count; i++)
                            {
                                string pn = decl[i][0].Text.ToLowerInvariant();
                                ProcArg a = call.Skip(2).FirstOrDefault(c => c.Name == pn) ?? (i + 2 < call.Count && call[i + 2].Name == null ? call[i + 2] : null);
                                string type = string.Join("", decl[i].Skip(1).Where(x => !x.IsWord("OUTPUT") && !x.IsWord("OUT")).Select(x => x.Text));
                                inner.Declare(pn, type, a?.Value ?? DBNull.Value);
                                if (a != null && decl[i].Any(x => x.IsWord("OUTPUT") || x.IsWord("OUT"))) outputs.Add((pn, a));
                            }
                        }
                        RunText(s, inner, Arg(0) ?? "");
                        foreach (var (outName, a) in outputs) a.Value = inner.Vars[outName];
                        results.AddRange(inner.Results);
                        affected = inner.Affected;
                        return 0;
                    }
                case "sp_msforeachtable":
                    {
                        var tables = s.ExecuteSimple("SELECT name FROM [sys.tables] ORDER BY name", null, false, caller.Timeout, out _, null)[0].Rows.Select(r => (string)r[0]).ToList();
                        string cmd = (call.FirstOrDefault(c => c.Name == "@command1") ?? call.FirstOrDefault())?.Value as string ?? "";
                        foreach (string t in tables) RunNested(s, caller, cmd.Replace("?", "[dbo].[" + t + "]"), new Dictionary<string, object>());
                        return 0;
                    }
                case "xp_create_subdir":
                    Directory.CreateDirectory(Arg(0));
                    return 0;
                case "xp_dirtree":
                    results.Add(TSqlAdmin.DirTree(Arg(0), call.Count > 1 ? Convert.ToInt32(call[1].Value, CultureInfo.InvariantCulture) : 0, call.Count > 2 && Convert.ToInt32(call[2].Value, CultureInfo.InvariantCulture) != 0));
                    return 0;
                case "xp_fixeddrives":
                    results.Add(TSqlAdmin.FixedDrives());
                    return 0;
                case "xp_delete_file":
                    {
                        string path = Arg(1);
                        if (File.Exists(path)) File.Delete(path);
                        return 0;
                    }
                case "sp_detach_db":
                    s.DetachCatalog((call.FirstOrDefault(c => c.Name == "@dbname") ?? call[0]).Value as string);
                    TSqlAdmin.Detach((call.FirstOrDefault(c => c.Name == "@dbname") ?? call[0]).Value as string);
                    TSqlAdmin.RefreshDatabases(s);
                    return 0;
                case "sp_attach_db":
                case "sp_change_users_login":
                case "sp_changedbowner":
                case "sp_addrolemember":
                case "sp_droprolemember":
                case "sp_addlogin":
                case "sp_droplogin":
                case "sp_adduser":
                case "sp_dropuser":
                case "sp_grantdbaccess":
                case "sp_grantlogin":
                case "sp_defaultdb":
                case "sp_configure":
                case "sp_addsrvrolemember":
                    return 0;
            }

            string definition = null;
            var found = s.ExecuteSimple("SELECT definition FROM __standin_procedures WHERE name = @__n COLLATE NOCASE",
                new Dictionary<string, object> { { "@__n", name } }, false, caller.Timeout, out _, null);
            if (found.Count > 0 && found[0].Rows.Count > 0) definition = (string)found[0].Rows[0][0];
            if (definition == null) throw new StandInSqlError("Could not find stored procedure '" + name + "'.", 2812);

            ParseProcedure(definition, out List<ProcParam> pars, out string body);
            var scope = new Scope { Timeout = caller.Timeout };
            int position = 0;
            var bindings = new List<(ProcParam p, ProcArg a)>();
            foreach (ProcParam p in pars)
            {
                ProcArg a = call.FirstOrDefault(c => c.Name != null && string.Equals(c.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                if (a == null)
                {
                    while (position < call.Count && call[position].Name != null) position++;
                    if (position < call.Count) a = call[position++];
                }
                object value;
                if (a != null) value = a.Value;
                else if (p.Default != null) value = s.ExecuteSimple("SELECT " + p.Default, null, false, caller.Timeout, out _, null)[0].Rows[0][0];
                else if (p.Output) value = DBNull.Value;
                else throw new StandInSqlError("Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.", 201);
                scope.Declare(p.Name, p.Type, value);
                if (a != null && p.Output) bindings.Add((p, a));
            }
            RunText(s, scope, body);
            foreach (var (p, a) in bindings)
            {
                if (a.Output) a.Value = scope.Vars[p.Name.ToLowerInvariant()];
            }
            results.AddRange(scope.Results);
            affected = scope.Affected;
            return scope.ReturnValue;
        }

        static void ParseProcedure(string definition, out List<ProcParam> pars, out string body)
        {
            var t = TSqlTokens.Tokenize(definition);
            pars = new List<ProcParam>();
            int i = TSqlTokens.Next(t, 0);
            // CREATE | ALTER | CREATE OR ALTER  PROC | PROCEDURE  name
            while (i >= 0 && !(t[i].IsWord("PROC") || t[i].IsWord("PROCEDURE"))) i = TSqlTokens.Next(t, i + 1);
            i = TSqlTokens.Next(t, i + 1);
            while (i >= 0 && (t[i].IsIdent || t[i].IsSym(".")) && !t[i].IsWord("AS")) i = TSqlTokens.Next(t, i + 1);
            if (i >= 0 && t[i].IsSym(";")) i = TSqlTokens.Next(t, TSqlTokens.Next(t, i + 1) + 1);
            int asAt;
            List<Tok> header;
            if (i >= 0 && t[i].IsSym("("))
            {
                int close = TSqlTokens.MatchParen(t, i);
                header = t.GetRange(i + 1, close - i - 1);
                asAt = close + 1;
            }
            else
            {
                int depth = 0, k = i;
                for (; k < t.Count; k++)
                {
                    if (t[k].IsSym("(")) depth++;
                    else if (t[k].IsSym(")")) depth--;
                    else if (depth == 0 && (t[k].IsWord("AS") || t[k].IsWord("WITH"))) break;
                }
                header = t.GetRange(i, k - i);
                asAt = k;
            }
            while (asAt < t.Count && !t[asAt].IsWord("AS")) asAt++;
            body = TSqlTokens.Join(t.Skip(asAt + 1));
            foreach (var part in SplitArgs(header))
            {
                var w = part.Where(x => !x.IsTrivia).ToList();
                if (w.Count == 0 || w[0].Kind != TokKind.Variable) continue;
                var p = new ProcParam { Name = w[0].Text };
                int k = w[1].IsWord("AS") ? 2 : 1;
                var type = new List<Tok>();
                for (; k < w.Count && !w[k].IsSym("=") && !w[k].IsWord("OUTPUT") && !w[k].IsWord("OUT") && !w[k].IsWord("READONLY") && !w[k].IsWord("VARYING"); k++) type.Add(w[k]);
                p.Type = string.Join("", type.Select(x => x.Text));
                for (; k < w.Count; k++)
                {
                    if (w[k].IsSym("="))
                    {
                        var def = new List<Tok>();
                        for (k++; k < w.Count && !w[k].IsWord("OUTPUT") && !w[k].IsWord("OUT") && !w[k].IsWord("READONLY"); k++) def.Add(w[k]);
                        p.Default = string.Join(" ", def.Select(x => x.Text));
                        k--;
                    }
                    else if (w[k].IsWord("OUTPUT") || w[k].IsWord("OUT")) p.Output = true;
                }
                pars.Add(p);
            }
        }
    }
}
