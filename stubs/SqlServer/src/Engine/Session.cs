// Stand-in for MS SQL Server (see ../../README.md): one open "server connection" = one SQLite
// connection on the file of the current catalog (StandInSettings). Runs the rewritten T-SQL with
// its parameters, keeps sequences in the table __standin_sequences and hands statements that
// SQLite can't run (procedures, DDL, control flow) to TSqlBatch.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    /// <summary>A parameter as the façades hand it over.</summary>
    internal sealed class BoundParameter
    {
        public string Name;          // with '@', or null for positional
        public object Value;
        public bool DateOnly;
        public ParameterDirection Direction = ParameterDirection.Input;
        public Action<object> SetOutput;
    }

    /// <summary>A DBDate / SqlDbType.Date value: bound as 'yyyy-MM-dd'.</summary>
    internal sealed class DateOnlyValue
    {
        public readonly DateTime Value;
        public DateOnlyValue(DateTime value) { Value = value; }
    }

    internal sealed class Session : IDisposable
    {
        static readonly object InitLock = new object();
        static bool _initialized;

        public SqliteConnection Connection { get; private set; }
        public string Catalog { get; private set; }
        public SqliteTransaction Transaction { get; set; }
        /// <summary>A RepeatableRead transaction is open whose SQLite transaction begins with its first write.</summary>
        public bool BeginPending { get; set; }
        public bool InTransaction => Transaction != null || BeginPending;
        static readonly System.Text.RegularExpressions.Regex ReadOnly = new System.Text.RegularExpressions.Regex(
            @"^\s*(SELECT|WITH)\b(?![\s\S]*\b(INSERT|UPDATE|DELETE|REPLACE|CREATE|DROP|ALTER|INTO)\b)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        readonly HashSet<string> _attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static void Init()
        {
            lock (InitLock)
            {
                if (_initialized) return;
                SQLitePCL.Batteries_V2.Init();
                AppDomain.CurrentDomain.ProcessExit += CloseAll;
                AppDomain.CurrentDomain.DomainUnload += CloseAll;
                _initialized = true;
            }
        }

        static readonly List<WeakReference<Session>> Live = new List<WeakReference<Session>>();

        public Session(string catalog)
        {
            Init();
            Open(catalog);
            lock (Live)
            {
                Live.RemoveAll(w => !w.TryGetTarget(out _));
                Live.Add(new WeakReference<Session>(this));
            }
        }

        /// <summary>
        /// At exit, sessions still open are closed here (open transactions rolled back): left to
        /// the finalizers, SQLite's rollback callback would run on an already released handle.
        /// </summary>
        static void CloseAll(object sender, EventArgs e)
        {
            List<Session> open;
            lock (Live) open = Live.Select(w => w.TryGetTarget(out Session s) ? s : null).Where(s => s != null).ToList();
            foreach (var s in open)
            {
                try { s.Dispose(); } catch (Exception) { }
            }
        }

        void Open(string catalog)
        {
            Catalog = string.IsNullOrWhiteSpace(catalog) ? "master" : catalog.Trim().Trim('[', ']');
            if (File.Exists(TSqlAdmin.DetachedMarker(Catalog)))
                throw new StandInSqlError("Cannot open database \"" + Catalog + "\" requested by the login. The login failed.", 4060);
            var csb = new SqliteConnectionStringBuilder
            {
                DataSource = StandInSettings.CatalogFile(Catalog),
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false,
                DefaultTimeout = 60
            };
            Connection = new SqliteConnection(csb.ToString());
            Connection.Open();
            // T-SQL's CONCAT (older SQLite lacks it): NULL arguments count as empty strings
            Connection.CreateFunction("concat", (object[] args) => string.Concat(args.Select(a => a is byte[] || a == null || a is DBNull ? "" : Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))), true);
            foreach (string pragma in new[] { "PRAGMA busy_timeout=60000", "PRAGMA journal_mode=WAL", "PRAGMA foreign_keys=OFF" })
            {
                using (var cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = pragma;
                    cmd.ExecuteNonQuery();
                }
            }
            SchemaViews.Register(this);
            _attached.Clear();
        }

        public void ChangeCatalog(string catalog)
        {
            string c = (catalog ?? "").Trim().Trim('[', ']');
            if (string.Equals(c, Catalog, StringComparison.OrdinalIgnoreCase)) return;
            if (InTransaction) throw new InvalidOperationException("USE / ChangeDatabase inside a transaction is not supported by the stand-in.");
            // as on SQL Server, USE / ChangeDatabase don't make a catalog (master is always there)
            if (!string.Equals(c, "master", StringComparison.OrdinalIgnoreCase) && !StandInSettings.CatalogExists(c)) throw new StandInSqlError("Database '" + c + "' does not exist. Make sure that the name is entered correctly.", 911);
            Connection.Dispose();
            Open(c);
        }

        public void Attach(string catalog)
        {
            if (string.Equals(catalog, Catalog, StringComparison.OrdinalIgnoreCase) || _attached.Contains(catalog)) return;
            if (string.Equals(catalog, "msdb", StringComparison.OrdinalIgnoreCase)) TSqlAdmin.EnsureMsdb();
            if (!StandInSettings.CatalogExists(catalog)) throw new StandInSqlError("Database '" + catalog + "' does not exist. Make sure that the name is entered correctly.", 911);
            SchemaViews.EnsureViews(StandInSettings.CatalogFile(catalog));
            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "ATTACH DATABASE $file AS " + Quote(catalog);
                cmd.Parameters.AddWithValue("$file", StandInSettings.CatalogFile(catalog));
                cmd.ExecuteNonQuery();
            }
            _attached.Add(catalog);
        }

        /// <summary>Detaches an attached catalog (before it is dropped, restored or detached).</summary>
        public void DetachCatalog(string catalog)
        {
            if (!_attached.Contains(catalog)) return;
            using (var cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "DETACH DATABASE " + Quote(catalog);
                cmd.ExecuteNonQuery();
            }
            _attached.Remove(catalog);
        }

        public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        public SqliteCommand NewCommand(string sql, int timeout)
        {
            if (BeginPending && !ReadOnly.IsMatch(sql))
            {
                BeginPending = false;
                Transaction = Connection.BeginTransaction(IsolationLevel.Serializable, deferred: false);
            }
            var cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = Transaction;
            // 0 (wait without end) is capped: SQLite reports a lock conflict between two writers as
            // busy, which a SQL Server would end as a deadlock
            cmd.CommandTimeout = timeout <= 0 ? 120 : timeout;
            return cmd;
        }

        /// <summary>Next value of a sequence made by CREATE SEQUENCE.</summary>
        public long NextSequenceValue(string name)
        {
            using (var cmd = NewCommand("UPDATE __standin_sequences SET current = current + increment WHERE name = $n COLLATE NOCASE RETURNING current", 60))
            {
                cmd.Parameters.AddWithValue("$n", name);
                object v = cmd.ExecuteScalar();
                if (v == null) throw new SqliteException("Invalid object name '" + name + "'.", 1);
                return (long)v;
            }
        }

        /// <summary>
        /// Runs text and returns its result sets (affected: rows changed). Procedures and
        /// statements SQLite lacks (DDL, control flow) go through TSqlBatch.
        /// </summary>
        public List<ResultSet> Execute(string text, CommandType type, IList<BoundParameter> parameters, bool positional, int timeout, out int affected)
        {
            affected = -1;
            if (type == CommandType.StoredProcedure || TSqlBatch.IsBareProcedureName(text))
            {
                return TSqlBatch.CallProcedure(this, text.Trim(), parameters, positional, timeout, out affected);
            }
            if (type == CommandType.Text && TSqlBatch.StartsWithProcedureCall(text)) text = "EXEC " + text;
            if (type == CommandType.TableDirect) text = "SELECT * FROM " + text;
            if (TSqlBatch.NeedsInterpreter(text))
            {
                return TSqlBatch.Run(this, text, parameters, positional, timeout, out affected);
            }
            return ExecuteSimple(text, Variables(parameters, positional), positional, timeout, out affected, null);
        }

        /// <summary>The command's parameters as variables: @__p0.. for '?' markers, else by name.</summary>
        public static Dictionary<string, object> Variables(IList<BoundParameter> parameters, bool positional)
        {
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (parameters == null) return vars;
            int p = 0;
            foreach (var bp in parameters)
            {
                if (bp.Direction == ParameterDirection.ReturnValue) continue;
                if (positional) vars["@__p" + p++] = bp.Value;
                else if (!string.IsNullOrEmpty(bp.Name) && !vars.ContainsKey(bp.Name)) vars[bp.Name] = bp.DateOnly && bp.Value is DateTime d ? (object)new DateOnlyValue(d) : bp.Value;
            }
            if (positional)
            {
                p = 0;
                foreach (var bp in parameters)
                {
                    if (bp.Direction == ParameterDirection.ReturnValue) continue;
                    if (bp.DateOnly && bp.Value is DateTime d) vars["@__p" + p] = new DateOnlyValue(d);
                    p++;
                }
            }
            return vars;
        }

        /// <summary>Runs one DML batch after rewriting it; variables are bound by name.</summary>
        public List<ResultSet> ExecuteSimple(string text, IDictionary<string, object> vars, bool positional, int timeout,
            out int affected, ICollection<string> stringVariables)
        {
            Rewritten rw = TSqlRewriter.Rewrite(text, positional, Catalog, stringVariables);
            affected = -1;
            if (string.IsNullOrWhiteSpace(rw.Sql.Replace(";", ""))) return new List<ResultSet>();
            foreach (string c in rw.Catalogs) Attach(c);
            if (rw.LockTimeout != null)
            {
                using (var pragma = Connection.CreateCommand())
                {
                    pragma.CommandText = "PRAGMA busy_timeout=" + (rw.LockTimeout < 0 ? 60000 : rw.LockTimeout.Value);
                    pragma.ExecuteNonQuery();
                }
            }
            if (rw.WriteLock && InTransaction)
            {
                // TABLOCKX / XLOCK / UPDLOCK / HOLDLOCK: the transaction takes SQLite's write lock now and
                // keeps it until it ends, so others wait here as they would for SQL Server's lock
                using (var lockCmd = NewCommand("DELETE FROM __standin_meta WHERE 0", timeout)) lockCmd.ExecuteNonQuery();
            }
            using (var cmd = NewCommand(rw.Sql, timeout))
            {
                for (int s = 0; s < rw.Sequences.Count; s++) cmd.Parameters.AddWithValue("@__seq" + s, NextSequenceValue(rw.Sequences[s]));
                foreach (string v in rw.Variables)
                {
                    if (v.StartsWith("@__seq", StringComparison.Ordinal)) continue;
                    if (vars != null && vars.TryGetValue(v, out object value))
                        cmd.Parameters.AddWithValue(v, value is DateOnlyValue dv ? TypeMap.ToSqlite(dv.Value, true) : TypeMap.ToSqlite(value));
                    else if (v.StartsWith("@__g_", StringComparison.Ordinal))
                        cmd.Parameters.AddWithValue(v, DBNull.Value);
                    else
                        throw new StandInSqlError("Must declare the scalar variable \"" + v + "\".", 137);
                }
                return ResultSet.ReadAll(cmd.ExecuteReader(), rw.ColumnHints, out affected);
            }
        }

        /// <summary>Application locks (sp_getapplock) held by this session: resource -> (lock connection, owned by the transaction).</summary>
        readonly Dictionary<string, (SqliteConnection lockConnection, bool transactionOwned)> _appLocks = new Dictionary<string, (SqliteConnection, bool)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// sp_getapplock: an open IMMEDIATE transaction on the file &lt;catalog&gt;.applock-&lt;resource&gt;
        /// holds the lock, across processes. 0 granted, 1 granted after waiting, -1 timeout,
        /// -999 a transaction-owned lock requested outside a transaction.
        /// </summary>
        public int GetAppLock(string resource, bool transactionOwned, int timeoutMs)
        {
            if (transactionOwned && !InTransaction) return -999;
            if (_appLocks.ContainsKey(resource)) return 0;
            string name = new string(resource.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_').ToArray());
            string file = StandInSettings.CatalogFile(Catalog) + ".applock-" + name;
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            c.Open();
            var started = DateTime.UtcNow;
            using (var pragma = c.CreateCommand())
            {
                pragma.CommandText = "PRAGMA busy_timeout=" + (timeoutMs < 0 ? int.MaxValue : timeoutMs);
                pragma.ExecuteNonQuery();
            }
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "BEGIN IMMEDIATE";
                cmd.CommandTimeout = timeoutMs < 0 ? 0 : Math.Max(1, (timeoutMs + 999) / 1000);
                try { cmd.ExecuteNonQuery(); }
                catch (SqliteException e) when (e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6)
                {
                    c.Dispose();
                    return -1;
                }
            }
            _appLocks[resource] = (c, transactionOwned);
            return (DateTime.UtcNow - started).TotalMilliseconds > 50 ? 1 : 0;
        }

        public int ReleaseAppLock(string resource)
        {
            if (!_appLocks.TryGetValue(resource, out var l)) return -999;
            l.lockConnection.Dispose();
            _appLocks.Remove(resource);
            return 0;
        }

        public void ReleaseAppLocks(bool transactionOwned)
        {
            foreach (var kv in _appLocks.Where(kv => !transactionOwned || kv.Value.transactionOwned).ToList())
            {
                kv.Value.lockConnection.Dispose();
                _appLocks.Remove(kv.Key);
            }
        }

        public void Dispose()
        {
            ReleaseAppLocks(false);
            Transaction?.Dispose();
            Transaction = null;
            Connection?.Dispose();
        }
    }
}
