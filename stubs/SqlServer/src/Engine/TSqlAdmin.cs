// Stand-in for MS SQL Server (see ../../README.md): the server administration the code sends.
// BACKUP DATABASE x TO DISK = 'file' (name and file also as variables) writes a copy of the
// catalog's file (VACUUM INTO, then copied to the file with the program's own path mapping, as the
// code's own file calls see it) and notes it in msdb's backupset; RESTORE FILELISTONLY lists the data and log file of a backup;
// RESTORE DATABASE x FROM DISK = 'file' [WITH MOVE ..] puts the copy in place of the catalog.
// sp_detach_db leaves the file where sys.master_files says it is and marks the catalog detached
// (<catalog>.mdf.detached); CREATE DATABASE .. FOR ATTACH takes the file given back (a copy when
// it lies elsewhere). sys.databases and sys.master_files list the catalog files <name>.mdf of the
// data folder (the log file <name>_log.ldf beside it is only named: the catalog file holds everything). xp_dirtree lists a folder, xp_delete_file deletes a file,
// xp_fixeddrives reports the drive of the data folder, SERVERPROPERTY('MachineName') this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn.Engine
{
    internal static class TSqlAdmin
    {
        public static string DetachedMarker(string catalog) => StandInSettings.CatalogFile(catalog) + ".detached";

        /// <summary>(Re)fills the TEMP tables sys.databases and sys.master_files of a session.</summary>
        public static void RefreshDatabases(Session s)
        {
            using (var cmd = s.Connection.CreateCommand())
            {
                cmd.CommandText = @"
CREATE TEMP TABLE IF NOT EXISTS [sys.databases] (name TEXT COLLATE NOCASE, database_id INTEGER, state INTEGER, state_desc TEXT, create_date TEXT, user_access_desc TEXT, recovery_model_desc TEXT);
CREATE TEMP TABLE IF NOT EXISTS [sys.master_files] (database_id INTEGER, file_id INTEGER, name TEXT COLLATE NOCASE, physical_name TEXT, type INTEGER, type_desc TEXT, size INTEGER);
DELETE FROM [sys.databases]; DELETE FROM [sys.master_files];";
                cmd.ExecuteNonQuery();
            }
            int id = 0;
            foreach (string file in Directory.GetFiles(StandInSettings.DataFolder, "*.mdf").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (File.Exists(file + ".detached")) continue;
                string name = Path.GetFileNameWithoutExtension(file);
                id++;
                using (var cmd = s.Connection.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO [sys.databases] VALUES ($n, $id, 0, 'ONLINE', $d, 'MULTI_USER', 'SIMPLE');
INSERT INTO [sys.master_files] VALUES ($id, 1, $n, $f, 0, 'ROWS', $size), ($id, 2, $n || '_log', $l, 1, 'LOG', 0);";
                    cmd.Parameters.AddWithValue("$n", name);
                    cmd.Parameters.AddWithValue("$id", id);
                    cmd.Parameters.AddWithValue("$d", File.GetCreationTime(file).ToString(TypeMap.DateTimeFormat, CultureInfo.InvariantCulture));
                    cmd.Parameters.AddWithValue("$f", file);
                    cmd.Parameters.AddWithValue("$l", Path.Combine(Path.GetDirectoryName(file), name + "_log.ldf"));
                    cmd.Parameters.AddWithValue("$size", new FileInfo(file).Length / 8192);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>msdb is made on first use with the backupset table the code reads.</summary>
        public static void EnsureMsdb()
        {
            if (StandInSettings.CatalogExists("msdb")) return;
            using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = StandInSettings.CatalogFile("msdb"), Pooling = false }.ToString()))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS backupset (backup_set_id INTEGER PRIMARY KEY AUTOINCREMENT, database_name nvarchar(128) COLLATE NOCASE, backup_start_date datetime, backup_finish_date datetime, type char(1), physical_device_name nvarchar(260))";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        static string Literal(Session s, IDictionary<string, object> vars, List<Tok> w, int at, int timeout)
        {
            // a string literal or a variable
            Tok t = w[at];
            if (t.Kind == TokKind.String) return t.Text.Substring(1, t.Text.Length - 2).Replace("''", "'");
            if (t.Kind == TokKind.Variable && vars != null && vars.TryGetValue(t.Text, out object v)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            throw new StandInSqlError("Incorrect syntax near '" + t.Text + "'.", 102);
        }

        /// <summary>BACKUP DATABASE name TO DISK = 'file' [WITH ...]</summary>
        public static void Backup(Session s, IDictionary<string, object> vars, List<Tok> w, int timeout)
        {
            if (!w[1].IsWord("DATABASE")) return;   // BACKUP LOG: accepted
            string name = w[2].Kind == TokKind.Variable ? Literal(s, vars, w, 2, timeout) : w[2].Name;
            int disk = w.FindIndex(x => x.IsWord("DISK"));
            string target = Literal(s, vars, w, disk + 2, timeout);
            if (!StandInSettings.CatalogExists(name)) throw new StandInSqlError("Database '" + name + "' does not exist. Make sure that the name is entered correctly.", 911);
            string folder = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                throw new StandInSqlError("Cannot open backup device '" + target + "'. Operating system error 3(The system cannot find the path specified.).", 3201);
            string start = DateTime.Now.ToString(TypeMap.DateTimeFormat, CultureInfo.InvariantCulture);
            string copy = StandInSettings.CatalogFile(name) + ".backup-" + Guid.NewGuid().ToString("N");
            try
            {
                using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = StandInSettings.CatalogFile(name), Pooling = false, Mode = SqliteOpenMode.ReadOnly }.ToString()))
                {
                    c.Open();
                    using (var cmd = c.CreateCommand())
                    {
                        cmd.CommandText = "VACUUM INTO $f";
                        cmd.Parameters.AddWithValue("$f", copy);
                        cmd.ExecuteNonQuery();
                    }
                }
                File.Copy(copy, target, true);
            }
            finally
            {
                File.Delete(copy);
            }
            EnsureMsdb();
            using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = StandInSettings.CatalogFile("msdb"), Pooling = false }.ToString()))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO backupset (database_name, backup_start_date, backup_finish_date, type, physical_device_name) VALUES ($n, $s, $e, 'D', $f)";
                    cmd.Parameters.AddWithValue("$n", name);
                    cmd.Parameters.AddWithValue("$s", start);
                    cmd.Parameters.AddWithValue("$e", DateTime.Now.ToString(TypeMap.DateTimeFormat, CultureInfo.InvariantCulture));
                    cmd.Parameters.AddWithValue("$f", target);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>RESTORE FILELISTONLY FROM DISK = .. | RESTORE DATABASE name FROM DISK = .. [WITH ..]</summary>
        public static ResultSet Restore(Session s, IDictionary<string, object> vars, List<Tok> w, int timeout)
        {
            int disk = w.FindIndex(x => x.IsWord("DISK"));
            string source = Literal(s, vars, w, disk + 2, timeout);
            if (!File.Exists(source)) throw new StandInSqlError("Cannot open backup device '" + source + "'. Operating system error 2(The system cannot find the file specified.).", 3201);
            if (w[1].IsWord("FILELISTONLY") || w[1].IsWord("HEADERONLY"))
            {
                string logical = Path.GetFileNameWithoutExtension(source);
                var rs = new ResultSet { Names = new[] { "LogicalName", "PhysicalName", "Type", "FileGroupName", "Size" }, Types = new[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(long) }, DataTypeNames = new string[5] };
                rs.Rows.Add(new object[] { logical, source, "D", "PRIMARY", new FileInfo(source).Length });
                rs.Rows.Add(new object[] { logical + "_log", source, "L", DBNull.Value, 0L });
                return rs;
            }
            if (!w[1].IsWord("DATABASE")) return null;
            string name = w[2].Name;
            bool replace = w.Any(x => x.IsWord("REPLACE"));
            string file = StandInSettings.CatalogFile(name);
            if (StandInSettings.CatalogExists(name) && !replace && !File.Exists(file + ".detached"))
                throw new StandInSqlError("The backup set holds a backup of a database other than the existing '" + name + "' database.", 3154);
            SqliteConnection.ClearAllPools();
            foreach (string f in new[] { file + "-wal", file + "-shm", file + ".detached" }) if (File.Exists(f)) File.Delete(f);
            File.Copy(source, file, true);
            return null;
        }

        public static void Detach(string name)
        {
            if (!StandInSettings.CatalogExists(name) || File.Exists(DetachedMarker(name))) throw new StandInSqlError("The database '" + name + "' does not exist. Supply a valid database name.", 15010);
            SqliteConnection.ClearAllPools();
            // the file on its own holds everything afterwards (no -wal beside it)
            using (var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = StandInSettings.CatalogFile(name), Pooling = false }.ToString()))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA busy_timeout=60000";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
                    cmd.ExecuteNonQuery();
                }
            }
            File.WriteAllText(DetachedMarker(name), DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>CREATE DATABASE name ON (FILENAME = 'x') .. FOR ATTACH</summary>
        public static void Attach(string name, List<Tok> w)
        {
            string file = StandInSettings.CatalogFile(name);
            int fn = w.FindIndex(x => x.IsWord("FILENAME"));
            string source = fn > 0 && w[fn + 2].Kind == TokKind.String ? w[fn + 2].Text.Substring(1, w[fn + 2].Text.Length - 2).Replace("''", "'") : file;
            if (File.Exists(file) && !File.Exists(DetachedMarker(name))) throw new StandInSqlError("Database '" + name + "' already exists. Choose a different database name.", 1801);
            if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase))
            {
                if (!File.Exists(source)) throw new StandInSqlError("Unable to open the physical file \"" + source + "\". Operating system error 2.", 5120);
                File.Copy(source, file, true);
            }
            if (File.Exists(DetachedMarker(name))) File.Delete(DetachedMarker(name));
        }

        /// <summary>xp_dirtree path [, depth [, files]]: subdirectory, depth (, file).</summary>
        public static ResultSet DirTree(string path, int depth, bool files)
        {
            var rs = new ResultSet
            {
                Names = files ? new[] { "subdirectory", "depth", "file" } : new[] { "subdirectory", "depth" },
                Types = files ? new[] { typeof(string), typeof(int), typeof(int) } : new[] { typeof(string), typeof(int) },
                DataTypeNames = new string[files ? 3 : 2]
            };
            void Walk(string dir, int level)
            {
                if (depth > 0 && level > depth) return;
                foreach (string d in Directory.GetDirectories(dir).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    rs.Rows.Add(files ? new object[] { Path.GetFileName(d), level, 0 } : new object[] { Path.GetFileName(d), level });
                    Walk(d, level + 1);
                }
                if (files)
                    foreach (string f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                        rs.Rows.Add(new object[] { Path.GetFileName(f), level, 1 });
            }
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) Walk(path, 1);
            return rs;
        }

        public static ResultSet FixedDrives()
        {
            var rs = new ResultSet { Names = new[] { "drive", "MB free" }, Types = new[] { typeof(string), typeof(int) }, DataTypeNames = new string[2] };
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(StandInSettings.DataFolder)));
            rs.Rows.Add(new object[] { "C", (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / (1024 * 1024)) });
            return rs;
        }
    }
}
