/*
 * Runs SQL Server administration and bookkeeping for the data service as static methods. The two
 * internal history methods work on a connection the caller passes in. Every other database method
 * opens its own SqlConnection from Fixwerte.GetConnString, runs one batch or stored procedure, and
 * disposes connection, command and reader before returning, so calls share no connection or
 * transaction state. The ClientAliveSystem methods check whether other clients are connected and
 * register or remove update lock nodes. The DDL methods (drop, attach, detach, backup, restore,
 * user mode) build their SQL text from bracket-quoted names, doubled quotes or parameters. The
 * rest read or write backup settings, backup file lists, copy history and download records and map
 * result rows into the nested record classes.
 */
using JALRINIX.Common;
using Dal = JALRINIX.Common.DB.DALH;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Holds no connection or transaction between calls; the logger stored by Init is the only
    /// static field.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Database index of the file store (update files): the _Upd catalog.
        /// </summary>
        public static class CONNSTR
        {
            public const int FILESTORE = Fixwerte.UPD;
        }

        /// <summary>
        /// One download check record: GetLastDownloadInfo fills every property, while
        /// SetLastDownloadInfo sends all of them except DownloadInfoId, so the stored procedure
        /// decides which row is written.
        /// </summary>
        public class DDownloadInfo
        {
            public int DownloadInfoId { get; set; }
            public char Typ { get; set; }
            public long FileSize { get; set; }
            public DateTime LastModifiedDate { get; set; }
            public DateTime CheckedTime { get; set; }
            public string ResultText { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Shared by two readers that fill different subsets: GetBackupHistory sets DBName and
        /// LastBackup, GetSicherungsstreckeToDo sets DBName, FromPath, ToPath and
        /// SicherungsstreckeHistoryNr; the rest keep their defaults (null or 0).
        /// </summary>
        public class DBBackupStatus
        {
            public string DBName { get; set; }
            public DateTime? LastBackup { get; set; }
            public DateTime? DBCreateDate { get; set; }
            public string FromPath { get; set; }
            public string ToPath { get; set; }
            public int SicherungsstreckeHistoryNr { get; set; }
        }

        /// <summary>
        /// Filled by GetBackupSettings, which leaves SicherungsstreckeKennwort holding the
        /// decrypted text, or an empty string when the stored value is null or whitespace.
        /// </summary>
        public class BackupSettings
        {
            public DateTime? Time { get; set; }
            public string Path { get; set; }
            public int Generations { get; set; }
            public bool SicherungsstreckeAktiv { get; set; }
            public string SicherungsstreckePfad { get; set; }
            public string SicherungsstreckeBenutzer { get; set; }
            public string SicherungsstreckeKennwort { get; set; }
        }

        /// <summary>
        /// GetBackupFiles sets only Name; DBName and the two date fields stay unset until Parse
        /// succeeds. Parse itself never changes Parsed.
        /// </summary>
        public class DSQLBackupFile
        {
            // Zustand vor dem Parsen:
            // DBName_Date_Time.bak

            // Nach dem Parsen:
            // DBName       ergibt den Name der Datenbank
            // DateTime     ergibt den Zeitpunkt des Backups

            public bool Parsed { get; set; }
            public string Name { get; set; }
            public string DBName { get; set; }
            public string DateTime_String { get; set; }
            public DateTime DateTime_DateTime { get; set; }

            //
            // SEPERATOR  = der Name der Datenbank vor dem DATETIME-Teil,
            //              zumeist _ (Underscore)
            //
            // DT_FORMATSTRING = Das Format, in dem der Zeit/Datumsteil des Dateinamens vorliegt,
            //                   ansonsten kann das Backup nicht zeitlich zugeordnet werden
            //
            public bool Parse(string SEPERATOR, string DT_FORMATSTRING)
            {
                // The separator must occur exactly once. With "_" as separator, "Shop_X.bak"
                // splits into "Shop" and "X.bak", but "My_Shop_X.bak" yields three parts and
                // returns false. So database names that contain the separator cannot be parsed,
                // and a name without the separator yields one part and fails too.
                string[] parts = Name.Split(new string[] { SEPERATOR }, StringSplitOptions.None);
                if (parts.Length != 2) return false;

                // DBName is set before the extension and date checks, so a later false return
                // still leaves DBName, and possibly DateTime_String, overwritten on this instance.
                DBName = parts[0];

                // EndsWith is case-sensitive here, so ".BAK" fails. On success the last four
                // characters (".bak") are cut off, leaving only the date/time text.
                if (parts[1].EndsWith(".bak"))
                    parts[1] = parts[1].Substring(0, parts[1].Length - 4);
                else
                    return false;

                DateTime_String = parts[1];
                DateTime result;
                // The exact parse uses German culture for month names and separators in the
                // format, and DateTimeStyles.None rejects any leading or trailing whitespace
                // around the date part.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("de-DE");
                if (!DateTime.TryParseExact(DateTime_String, DT_FORMATSTRING, ci, System.Globalization.DateTimeStyles.None, out result))
                    return false;

                DateTime_DateTime = result;
                
                return true;
            }
        }

        /// <summary>
        /// One entry per database from GetSQLDatabases: the Mdf fields come from its ROWS file and
        /// the Ldf fields from its LOG file; with several files of one type, the last row read
        /// wins.
        /// </summary>
        public class DSQLDatabase
        {
            public string Name { get; set; }
            public string MdfPath { get; set; }
            public string LdfPath { get; set; }
            public string MdfName { get; set; }
            public string LdfName { get; set; }
        }

        /// <summary>
        /// Set only through Init.
        /// </summary>
        private static ILogger _logger;

        public static void Init(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Wraps the name in brackets and doubles every closing bracket so it stays one delimited
        /// identifier, e.g. a]b becomes [a]]b]; null becomes [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles embedded ones, e.g. it's becomes 'it''s';
        /// null becomes ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Returns true while at least one non-update client row is registered; with bLock true and
        /// no such row it also registers this process as an update node.
        /// </summary>
        public static bool IsUserInDBActive(bool bLock, string hostnameToIgnore)
        {
            return IsUserInDBActiveImpl(bLock, hostnameToIgnore);
        }

        /// <summary>
        /// Uses two separate connections. The cleanup procedure commits on its own before the count
        /// runs, so the count sees the cleaned table. On the second connection the transaction is
        /// committed only when the lock node is inserted. On every other path, including a true
        /// result, disposal rolls it back, which loses nothing because only a SELECT ran.
        /// </summary>
        private static bool IsUserInDBActiveImpl(bool bLock, string hostnameToIgnore)
        {
            int mode = 1;

            // Wir ermitteln alle aktiven Programme:

            using (var cn = new SqlConnection(Fixwerte.GetConnString(mode)))

            {
                cn.Open();
                using (var tx = cn.BeginTransaction())
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.Transaction = tx;

                        // Runs and commits in its own transaction so that stale rows are gone
                        // before the count below.
                        cmd.CommandText = "exec spClientAliveSystem_CleanupThreads 0";
                        cmd.ExecuteNonQuery();
                        tx.Commit();
                    }
                }
            }

            using (var cn = new SqlConnection(Fixwerte.GetConnString(mode)))
            {
                cn.Open();
                using (var tx = cn.BeginTransaction())
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        cmd.Transaction = tx;

                        if (hostnameToIgnore != null)
                        {
                            // Rows whose Node contains "_UPD_" belong to update processes and are
                            // not counted as users. The own host is skipped through the "host_..."
                            // prefix, and the escaped "\_%" pattern needs a literal underscore
                            // after the host name.
                            cmd.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node NOT LIKE @Node ESCAPE '\\' AND Node NOT LIKE '%_UPD_%'";
                            // The escaped pattern matches only the host followed by a literal
                            // underscore. For host PC1 the value is PC1\_%, so PC1_... rows are
                            // skipped while PC10_... rows are still counted.
                            cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = hostnameToIgnore + "\\_%";
                        }
                        else
                        {
                            cmd.CommandText = "SELECT COUNT(*) FROM ClientAliveSystem WHERE Node NOT LIKE '%_UPD_%'";
                        }

                        int i = (int)cmd.ExecuteScalar();

                        if (i == 0)
                        {
                            if (bLock)
                            {
                                // Registers this process under machine name + "_UPD_" + process id
                                // with a fresh GUID as thread id, so later counts drop this row
                                // through the '%_UPD_%' filter; the insert commits in the same
                                // transaction that did the count.
                                cmd.CommandText = "exec spClientAliveSystem_GetId @ThreadId, @Node, @KillOther, @Scan";
                                cmd.Parameters.Add("@ThreadId", SqlDbType.NVarChar, 50).Value = Guid.NewGuid().ToString();
                                cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName + "_UPD_" + Process.GetCurrentProcess().Id.ToString();
                                cmd.Parameters.Add("@KillOther", SqlDbType.Bit).Value = false;
                                cmd.Parameters.Add("@Scan", SqlDbType.Bit).Value = false;
                                cmd.ExecuteNonQuery();
                                tx.Commit();
                            }

                            // False means no other client was counted, whether or not a lock was
                            // taken.
                            return false;
                        }
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the update lock rows for this machine by passing only Environment.MachineName to
        /// the procedure. Any exception, including a failed connection, is swallowed, so the caller
        /// gets no sign of failure.
        /// </summary>
        public static void ClearOwnUpdateTransaction(bool bUebungsmodus)
        {
            try
            {
                int mode = 1;
                using (var cn = new SqlConnection(Fixwerte.GetConnString(mode)))
                {
                    cn.Open();
                    using (var tx = cn.BeginTransaction())
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.Connection = cn;
                            cmd.CommandText = "exec spClientAliveSystem_DeleteDBUpdLock @Node";
                            cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = Environment.MachineName;
                            cmd.ExecuteNonQuery();
                        }
                        tx.Commit();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A name with a space or semicolon is rejected with a console message and no exception; a
        /// null name throws at Contains. Otherwise the database is dropped through a bracket-quoted
        /// name and "OK" is printed.
        /// </summary>
        public static void DeleteDB(string name)
        {
            if (name.Contains(" ") || name.Contains(";"))
            {
                Console.WriteLine("Name enthielt ungültige Zeichen!");
                return;
            }

            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("DROP DATABASE " + QuoteIdentifier(name)))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                    Console.WriteLine("OK");
                }
            }
        }

        /// <summary>
        /// Empties a database while keeping it: after switching the connection to it, one script
        /// drops all foreign keys first, since DROP TABLE fails on a table still referenced by one,
        /// then every table, then every sequence. The same name check as DeleteDB applies.
        /// </summary>
        public static void DropDBTables(string name)
        {
            if (name.Contains(" ")|| name.Contains(";"))
            {
                Console.WriteLine("Name enthielt ungültige Zeichen!");
                return;
            }
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                cn.ChangeDatabase(name);
                // The whole script runs in one serializable transaction; if ExecuteNonQuery
                // throws, Commit is skipped and disposing the transaction rolls back.
                using (SqlTransaction tx = cn.BeginTransaction(IsolationLevel.Serializable))
                {
                    using (SqlCommand cmd = new SqlCommand(
                    @"
----------------------------------------
-- Drop REFERENTIAL_CONSTRAINTS
----------------------------------------
DECLARE @Sql NVARCHAR(500) DECLARE @Cursor CURSOR

SET @Cursor = CURSOR FAST_FORWARD FOR
SELECT DISTINCT sql = 'ALTER TABLE [' + tc2.TABLE_SCHEMA + '].[' +  tc2.TABLE_NAME + '] DROP [' + rc1.CONSTRAINT_NAME + '];'
  FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc1
    LEFT JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc2 ON tc2.CONSTRAINT_NAME =rc1.CONSTRAINT_NAME

OPEN @Cursor FETCH NEXT FROM @Cursor INTO @Sql

WHILE (@@FETCH_STATUS = 0)
BEGIN
Exec sp_executesql @Sql
FETCH NEXT FROM @Cursor INTO @Sql
END

CLOSE @Cursor DEALLOCATE @Cursor


----------------------------------------
-- Drop TABLES
----------------------------------------

EXEC sp_MSforeachtable 'DROP TABLE ?'


----------------------------------------
-- Drop SEQUENCES
----------------------------------------

PRINT 'Dropping all sequences'

DECLARE @DropSeqSql varchar(500)
DECLARE DropSeqCursor CURSOR FOR
SELECT DISTINCT 'DROP SEQUENCE ' + s.SEQUENCE_SCHEMA + '.' + s.SEQUENCE_NAME
  FROM INFORMATION_SCHEMA.SEQUENCES s

OPEN DropSeqCursor FETCH NEXT FROM DropSeqCursor INTO @DropSeqSql

WHILE ( @@FETCH_STATUS = 0 )
BEGIN
  -- PRINT @DropSeqSql
  EXECUTE( @DropSeqSql )
  FETCH NEXT FROM DropSeqCursor INTO @DropSeqSql
END

CLOSE DropSeqCursor DEALLOCATE DropSeqCursor

"))
                    {
                        cmd.Connection = cn;
                        cmd.Transaction = tx;

                        cmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Passes "%" as the node to the lock-removal procedure and returns ExecuteNonQuery's row
        /// count, which is -1 if the procedure reports no counts. Any exception is swallowed and
        /// yields 0.
        /// </summary>
        public static int ClearAllUpdTransactions()
        {
            try
            {
                int mode = 1;
                int r = 0;
                using (var cn = new SqlConnection(Fixwerte.GetConnString(mode)))
                {
                    cn.Open();
                    using (var tx = cn.BeginTransaction())
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.Connection = cn;
                            cmd.CommandText = "exec spClientAliveSystem_DeleteDBUpdLock @Node";
                            cmd.Parameters.Add("@Node", SqlDbType.NVarChar, 25).Value = "%";
                            r = cmd.ExecuteNonQuery();
                        }
                        tx.Commit();
                    }
                }
                return r;
            }
            catch
            {
            }
            return 0;
        }
        
        /// <summary>
        /// Returns the server's own machine name from SERVERPROPERTY, which
        /// IsProgramRunningOnServer compares with the local one.
        /// </summary>
        public static string GetSQLHostName()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('MachineName')", cn))
                {
                    return cmd.ExecuteScalar().ToString();
                }
            }
        }

        /// <summary>
        /// Reads only the first row's Datum column; without a row it returns the fixed fallback
        /// built below, so callers must treat that value as "none". A NULL Datum would fail the
        /// cast.
        /// </summary>
        public static DateTime GetLastDatendienstInfo()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spGetLastEingespieltenDatendienst", cn))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                            return (DateTime)rdr["Datum"];
                    }
                }
            }
            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// The return value is always the same fixed fallback and says nothing about whether a row
        /// was deleted.
        /// </summary>
        public static DateTime DeleteDownloadInfo(int DownloadInfoId)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spDeleteDownloadInfo @DownloadInfoId", cn))
                {
                    cmd.Parameters.Add("@DownloadInfoId", SqlDbType.Int).Value = DownloadInfoId;
                    cmd.ExecuteNonQuery();
                }
            }
            return new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Maps only the first row and returns null when there is none. Typ takes the first
        /// character of the column, and a null column becomes a space; an empty string would throw
        /// at the index.
        /// </summary>
        public static DDownloadInfo GetLastDownloadInfo(char Typ)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spGetLastDownloadInfo @Typ", cn))
                {
                    cmd.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = Typ;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                            return new DDownloadInfo
                            {
                                DownloadInfoId = Dal.GetValue<int>(rdr, "DownloadInfoId"),
                                Typ = (Dal.GetValue<string>(rdr, "Typ") ?? " ")[0],
                                FileSize = Dal.GetValue<long>(rdr, "FileSize"),
                                FileName = Dal.GetValue<string>(rdr, "FileName"),
                                LastModifiedDate = Dal.GetValue<DateTime>(rdr, "LastModifiedDate"),
                                CheckedTime = Dal.GetValue<DateTime>(rdr, "CheckedTime"),
                                ResultText = Dal.GetValueLeerstring<string>(rdr, "ResultText")
                            };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the record's fields without DownloadInfoId, so which row is inserted or updated is
        /// up to spSetLastDownloadInfo.
        /// </summary>
        public static void SetLastDownloadInfo(DDownloadInfo di)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spSetLastDownloadInfo @Typ, @FileSize, @FileName, @LastModifiedDate, @CheckedTime, @ResultText", cn))
                {
                    cmd.Parameters.Add("@Typ", SqlDbType.Char, 1).Value = di.Typ;
                    cmd.Parameters.Add("@FileSize", SqlDbType.Int).Value = di.FileSize;
                    cmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 100).Value = di.FileName;
                    cmd.Parameters.Add("@LastModifiedDate", SqlDbType.DateTime).Value = di.LastModifiedDate;
                    cmd.Parameters.Add("@CheckedTime", SqlDbType.DateTime).Value = di.CheckedTime;
                    cmd.Parameters.Add("@ResultText", SqlDbType.NVarChar, 255).Value = di.ResultText;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns one entry per row with only DBName and LastBackup set, or an empty list when the
        /// procedure returns no rows.
        /// </summary>
        public static List<DBBackupStatus> GetBackupHistory()
        {
            List<DBBackupStatus> rc = new List<DBBackupStatus>();

            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spBackup_GetBackupHistory ", cn))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            DBBackupStatus item = new DBBackupStatus();
                            item.DBName = Dal.GetValueLeerstring<string>(rdr, "DBName");
                            item.LastBackup = Dal.GetValue<DateTime?>(rdr, "LastBackup");
                            rc.Add(item);
                        }
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// Each entry is a pending copy job; its SicherungsstreckeHistoryNr is the kind of number
        /// FinishSicherungsstreckeHistory takes to close a job.
        /// </summary>
        public static List<DBBackupStatus> GetSicherungsstreckeToDo()
        {
            List<DBBackupStatus> rc = new List<DBBackupStatus>();

            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spGetSicherungsstreckeToDo ", cn))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            DBBackupStatus item = new DBBackupStatus();
                            item.DBName = Dal.GetValueLeerstring<string>(rdr, "DBName");
                            item.FromPath = Dal.GetValueLeerstring<string>(rdr, "FromPath");
                            item.ToPath = Dal.GetValueLeerstring<string>(rdr, "ToPath");
                            item.SicherungsstreckeHistoryNr = Dal.GetValue<int>(rdr, "SicherungsstreckeHistoryNr");
                            rc.Add(item);
                        }
                    }
                }
            }

            return rc;
        }


        /// <summary>
        /// Maps only the first settings row and returns null when there is none.
        /// </summary>
        public static BackupSettings GetBackupSettings()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spBackup_GetSettings ", cn))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            BackupSettings item = new BackupSettings();
                            item.Path = Dal.GetValueLeerstring<string>(rdr, "BackupPath");
                            item.Time = Dal.GetValue<DateTime?>(rdr, "BackupTime");
                            item.Generations = Dal.GetValue<int>(rdr, "BackupGenerations");
                            item.SicherungsstreckeAktiv = Dal.GetValueLeerstring<bool>(rdr, "SicherungsstreckeAktiv");
                            item.SicherungsstreckePfad = Dal.GetValue<string>(rdr, "SicherungsstreckePfad");
                            item.SicherungsstreckeBenutzer = Dal.GetValue<string>(rdr, "SicherungsstreckeBenutzer");
                            item.SicherungsstreckeKennwort = Dal.GetValue<string>(rdr, "SicherungsstreckeKennwort");

                            // A stored password is decrypted with the fixed key and IV arrays
                            // below; an absent or whitespace-only value is replaced by an empty
                            // string, so callers never see null here.
                            if (!string.IsNullOrWhiteSpace(item.SicherungsstreckeKennwort))
                            {
                                byte[] key =
                                {
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                                };
                                byte[] iv =
                                {
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                };
                                // The helper is disposed right after the single Decrypt call.
                                using (RijndaelHelper rm = new RijndaelHelper(key, iv))
                                {
                                    item.SicherungsstreckeKennwort = rm.Decrypt(item.SicherungsstreckeKennwort);
                                }
                            }
                            else                                                    
                                item.SicherungsstreckeKennwort = "";

                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lists backup file names through a stored procedure for the given path; each item holds
        /// only Name, and Parse must be called on it to get the database name and backup time.
        /// </summary>
        public static List<DSQLBackupFile> GetBackupFiles(string sPath)
        {
            List<DSQLBackupFile> rc = new List<DSQLBackupFile>();

            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spBackup_GetBackupFiles @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            DSQLBackupFile item = new DSQLBackupFile();
                            item.Name = Dal.GetValueLeerstring<string>(rdr, "Name");
                            rc.Add(item);
                        }
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// sys.master_files returns one row per physical file, so rows are merged per database
        /// name: a database with a ROWS file and a LOG file gives one entry with both path pairs.
        /// Other file types such as FILESTREAM are ignored. System databases are excluded.
        /// </summary>
        public static List<DSQLDatabase> GetSQLDatabases()
        {
            List<DSQLDatabase> rc = new List<DSQLDatabase>();

            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(
@"SELECT db.name as DBName, files.name as FileName, files.physical_name as FilePath, files.type_desc as Type
                                                 FROM sys.master_files files INNER JOIN sys.databases db ON db.database_id = files.database_id
                                                 WHERE db.Name NOT IN('master', 'model', 'msdb', 'tempdb')"
                    , cn))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string strDBName = Dal.GetValueLeerstring<string>(rdr, "DBName");
                            string strName = Dal.GetValueLeerstring<string>(rdr, "FileName");
                            string strFilePath = Dal.GetValueLeerstring<string>(rdr, "FilePath");
                            string strType = Dal.GetValueLeerstring<string>(rdr, "Type");

                            // Linear search over the list built so far, which is fine for the
                            // small number of databases on an instance.
                            DSQLDatabase item = rc.FirstOrDefault(n => n.Name == strDBName);

                            if (item == null)
                            {
                                item = new DSQLDatabase();
                                item.Name = strDBName;
                                rc.Add(item);
                            }

                            if (strType == "ROWS")
                            {
                                item.MdfPath = strFilePath;
                                item.MdfName = strName;
                            }
                            else
                                if (strType == "LOG")
                            {
                                item.LdfPath = strFilePath;
                                item.LdfName = strName;
                            }
                        }
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// Returns ApothekenName and Ort of the first row joined by a space, or null when the table
        /// is empty. If either column is NULL the concatenation is NULL and the string cast throws.
        /// </summary>
        public static string GetApoSummary()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(
@"SELECT ApothekenName + ' ' + Ort as Apo FROM Einstellungen",cn))
                {
                    return (string)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Attaches existing files as a new database. Both paths are quoted as string literals and
        /// are resolved on the SQL Server machine, not on the caller's.
        /// </summary>
        public static void AttachDB(string strDBName, string strMDF, string strLDF)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("CREATE DATABASE " + QuoteIdentifier(strDBName) + " ON PRIMARY ( FILENAME = " + QuoteLiteral(strMDF) + ") LOG ON ( FILENAME = " + QuoteLiteral(strLDF) + " ) FOR ATTACH", cn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Single-user mode with ROLLBACK IMMEDIATE first cuts off other sessions, because
        /// sp_detach_db fails while the database is in use. If the detach then fails, the database
        /// stays in single-user mode.
        /// </summary>
        public static void DetachDB(string strDBName)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("ALTER DATABASE " + QuoteIdentifier(strDBName) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new SqlCommand("EXEC master.dbo.sp_detach_db @DBName"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@DBName", SqlDbType.NVarChar, 255).Value = strDBName;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the logical file list from the backup and moves each file into targetPath: data
        /// files (type D) go to DBName.mdf, all others to DBName_log.ldf. For name Shop with files
        /// ShopData (D) and ShopLog (L), this gives MOVE 'ShopData' TO 'T\Shop.mdf', MOVE 'ShopLog'
        /// TO 'T\Shop_log.ldf'.
        /// </summary>
        public static string RestoreDB(string strDBName, string BackupFileName, string targetPath, bool withReplace)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();

                string strMoveto = "";

                // FILELISTONLY only reads the backup header and restores nothing; the same
                // connection is reused for the restore below.
                using (var cmd = new SqlCommand("RESTORE FILELISTONLY FROM DISK = @Path"))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 500).Value = BackupFileName;
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (strMoveto != "")
                                strMoveto += ", ";
                            // Logical names and the target path are spliced in as literals, so
                            // single quotes are doubled by hand.
                            strMoveto += " MOVE '" + rdr["LogicalName"].ToString().Replace("'", "''") + "' TO '" + (targetPath + "\\" + strDBName.ToString()).Replace("'", "''");

                            if (rdr["Type"].ToString() ==  "D")
                                strMoveto += ".mdf";
                            else
                                strMoveto += "_log.ldf";

                            strMoveto += "'";
                        }
                    }
                }

                // REPLACE lets the restore overwrite an existing database of the same name.
                if (withReplace)
                    strMoveto = "REPLACE, " + strMoveto;

                // FILE = 1 restores the first backup set on the media; the path stays a parameter
                // in both commands.
                strMoveto = "RESTORE DATABASE " + QuoteIdentifier(strDBName) + " FROM DISK = @Path WITH FILE = 1, " + strMoveto;

                using (var cmd = new SqlCommand(strMoveto))
                {
                    cmd.Connection = cn;
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 500).Value = BackupFileName;
                    cmd.ExecuteNonQuery();
                }

                // Returns the executed command text, which still holds the @Path placeholder
                // rather than the backup file name.
                return strMoveto;
            }
        }


        /// <summary>
        /// The backup path is written by the SQL Server service on its own machine. The returned
        /// string is for display only and is unquoted, so it can differ from the executed text.
        /// </summary>
        public static string BackupDB(string strDBName, string targetPath)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();

                string sCmd = "BACKUP DATABASE " + QuoteIdentifier(strDBName) + " TO DISK = " + QuoteLiteral(targetPath);
                using (var cmd = new SqlCommand(sCmd))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }

                return "BACKUP DATABASE [" + strDBName + "] TO DISK = " + targetPath;
            }
        }

        /// <summary>
        /// Maps the database users in strDBName to the server logins of the same name. USE in its
        /// own command changes the connection's current database, so the following procedure calls
        /// run inside strDBName.
        /// </summary>
        public static void RepairUserPermissions(string strDBName)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                // Wir wiederholen den USE Versuch, weil die DB evtl. Garade einen
                // Neustart hinter sich bringt. spätestens nach 15 Sekunden ist das
                // aber durch, irgendwas ist dann falsch, wenn das schiefgeht.
                bool retry = true;
                int retries = 0;
                while (retry)
                {
                    retry = false;
                    try
                    {
                        using (var cmd = new SqlCommand(
    @"USE " + QuoteIdentifier(strDBName), cn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException e)
                    {
                        // A SqlException with this ErrorCode makes the loop sleep 500 ms and
                        // retry, up to 50 attempts, which is about 25 seconds of waiting. Any
                        // other SqlException, or the fiftieth failure, ends the loop silently, and
                        // the remaining calls then run in whatever database the connection is
                        // still on.
                        if (e.ErrorCode == -2146232060)
                        {
                            Thread.Sleep(500);
                            retries++;
                            if (retries < 50)
                                retry = true;
                        }
                    }
                }

                // Databases whose name ends in "_Upd" (case-sensitive) skip the first user
                // mapping; the other two mappings run for every database.
                if (!strDBName.EndsWith("_Upd"))
                {
                    using (var cmd = new SqlCommand(
                    @"exec sp_change_users_login 'Update_One', 'ProgHD', 'ProgHD'", cn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                using (var cmd = new SqlCommand(
                @"exec sp_change_users_login 'Update_One', 'ProgAdminHD', 'ProgAdminHD'", cn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = new SqlCommand(
                @"exec sp_change_users_login 'Update_One', 'Sanodat', 'Sanodat'", cn))
                {
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// Deletes the file through a stored procedure on the server side, so the path is whatever
        /// that procedure resolves, not a local file of this process.
        /// </summary>
        public static void DeleteFile(string sPath)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec spBackup_DeleteBackupFile @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// xp_create_subdir creates the folder on the SQL Server machine under the service account.
        /// The method returns true or throws, never false.
        /// </summary>
        public static bool CreateSubFolder(string sPath)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand("exec master.dbo.xp_create_subdir @Path", cn))
                {
                    cmd.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    cmd.ExecuteNonQuery();
                    // Reaching this line means the procedure did not throw.
                    return true;
                }
            }
        }

        /// <summary>
        /// Writes a copy history row on the caller's open connection and never opens or closes it.
        /// The command is not enlisted in any transaction, so the connection must not have a
        /// pending local transaction.
        /// </summary>
        internal static void InsSicherungsstreckeHistory(SqlConnection cn, string DBName, string FromPath, string ToPath, DateTime When, int Result)
        {
            using (var cmd = new SqlCommand("exec spInsSicherungsstreckeHistory @DBName, @FromPath, @ToPath, @CopyWhen, @CopyStatus", cn))
            {
                cmd.Parameters.Add("@DBName", SqlDbType.NVarChar, 500).Value = DBName;
                cmd.Parameters.Add("@FromPath", SqlDbType.NVarChar, 500).Value = FromPath;
                cmd.Parameters.Add("@ToPath", SqlDbType.NVarChar, 500).Value = ToPath;
                cmd.Parameters.Add("@CopyWhen", SqlDbType.DateTime).Value = When;
                cmd.Parameters.Add("@CopyStatus", SqlDbType.Int).Value = Result;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Closes a copy job by its history number on the caller's connection; the parameters bind
        /// by name, so their order here differs from InsSicherungsstreckeHistory without effect.
        /// </summary>
        internal static void FinishSicherungsstreckeHistory(SqlConnection cn, int SicherungsstreckeHistoryNr, DateTime dt, int Result)
        {
            using (var cmd = new SqlCommand("exec spFinishSicherungsstreckeToDo @SicherungsstreckeHistoryNr, @CopyStatus, @CopyWhen", cn))
            {
                cmd.Parameters.Add("@SicherungsstreckeHistoryNr", SqlDbType.Int).Value = SicherungsstreckeHistoryNr;
                cmd.Parameters.Add("@CopyStatus", SqlDbType.Int).Value = Result;
                cmd.Parameters.Add("@CopyWhen", SqlDbType.DateTime).Value = dt;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Compares the server's machine name with the local one ignoring case, so "SRV" and "srv"
        /// count as the same host.
        /// </summary>
        public static bool IsProgramRunningOnServer()
        {
            return string.Compare(GetSQLHostName(), Environment.MachineName, true) == 0;
        }

        // Sorgt dafür, daß die SQL Berechtigungen auch dann noch stimmen, wenn man
        // die Datenbank nachträglich in die Instanz importiert.
        public static void ChangeUserFromDB(string strDBName)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                // USE and both ALTER USER statements run as one batch, so the ALTERs take effect
                // inside strDBName.
                using (var cmd = new SqlCommand(
@"USE " + QuoteIdentifier(strDBName) + @" ALTER user ProgAdminHD WITH login = ProgAdminHD; ALTER user ProgHD WITH login = ProgHD; "))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// USE runs first in the same batch so that the ALTER runs inside the target database;
        /// ROLLBACK IMMEDIATE disconnects other sessions. Once this connection closes, the single
        /// slot is open to whichever session connects next.
        /// </summary>
        public static void SetSingleUserMode(string strDBName)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(@"USE " + QuoteIdentifier(strDBName) + @" ALTER DATABASE " + QuoteIdentifier(strDBName) + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// USE needs the single-user slot to be free; if another session holds it, the batch fails
        /// before MULTI_USER is set.
        /// </summary>
        public static void SetMultiUserMode(string strDBName)
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(@"USE " + QuoteIdentifier(strDBName) + @" ALTER DATABASE " + QuoteIdentifier(strDBName) + " SET MULTI_USER"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears the four web-service columns in every row of Einstellungen in the database named
        /// by Consts.DB_NAME_HD, because the UPDATE has no WHERE clause.
        /// </summary>
        public static void ResetSAPZugangsdaten()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.MASTER, true)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(@"USE " + QuoteIdentifier(Consts.DB_NAME_HD) + @" UPDATE Einstellungen SET WebserviceURL = null, WebserviceUser = null, WebservicePassword = null, WebserviceIDF = null"))
                {
                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Switches to the database named by Consts.DB_NAME_HD and returns Channel from the first
        /// row, or null when the table is empty; a NULL Channel makes the string cast throw.
        /// </summary>
        public static string GetReleaseChannel()
        {
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM)))
            {
                cn.Open();
                using (var cmd = new SqlCommand(@"USE " + QuoteIdentifier(Consts.DB_NAME_HD) + @" SELECT Channel FROM Einstellungen"))
                {
                    cmd.Connection = cn;
                    return (string)cmd.ExecuteScalar();
                }
            }
        }

    }
}
