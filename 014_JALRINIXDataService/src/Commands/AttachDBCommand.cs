/*
 * Walks an operator through attaching database files in a fixed order. It first checks elevation
 * and that it runs on the SQL host with the service running. It then stops the update and SQL
 * services, waits for Enter while files are copied into the folder from GetSQLServerPath, and
 * lists databases again through StartSQLAndListDBs. Each JALRINIX*.mdf without a same-named
 * database is attached, then permissions are repaired on all databases and the update service is
 * started again.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

// ReSharper disable LocalizableElement
namespace JALRINIX.DataService.Commands
{
    using System.ServiceProcess;
    using System.Threading;
    using QUAVABEX.LoggingMS;
    using Common;
    using DAL.DBM;
    using DB = DAL.DBM.DB;

    /// <summary>
    /// Console command that attaches copied JALRINIX*.mdf files to the local SQL Server instance
    /// and then repairs user permissions on every database.
    /// </summary>
    [Command("/attachdb", null, null, Command.DependencyNeedsEnum.None, null)]
    class AttachDBCommand : DBCommand
    {
        public AttachDBCommand(ILogger logger) : base(logger)
        {
        }

        public override bool Execute(string[] args)
        {
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            _logger.LogInformation(@"
");
            _logger.LogInformation("Willkommen bei der Datenbankmigration von \"Obleza Digital\"!");

            // Elevation is checked before any service is stopped.
            CheckIsElevated();
            var service = GetSQLService();
            // Any of three conditions aborts before anything is stopped: no SQL service, a service
            // that is not running, or a host name from DB.GetSQLHostName unequal to
            // Environment.MachineName. The names are compared ordinally, ignoring case, so "srv01"
            // matches "SRV01".
            if (service == null || service.Status != ServiceControllerStatus.Running || string.Compare(DB.GetSQLHostName(), Environment.MachineName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                _logger.LogError("Das Anfügen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$JALRINIX muss gestartet sein!");
                throw new CommandException(88000);
            }

            // The folder is read while SQL is still running, before both services are stopped
            // below.
            var sqlServerPath = GetSQLServerPath();

            StopUpdateService();
            service = StopSQLService();

            _logger.LogInformation(@"");
            _logger.LogInformation("Bitte kopieren Sie die zu übernehmenden Datenbanken jetzt nach");
            _logger.LogInformation("\"" + sqlServerPath + "\"");
            _logger.LogInformation("und bestätigen Sie den Abschluss mittels Enter!");
            _logger.LogInformation(@"");
            _logger.LogInformation("Warte auf (Enter) ...", ConsoleColor.Yellow);

            Console.CancelKeyPress += CtrlCHandler;

            // ReadLine returns null when standard input has reached its end, for example when
            // input comes from an empty file. The command then sleeps 200,000 ms (200 s) and
            // returns without attaching anything or starting the update service.
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(200000);
                return false;
            }

            var lstDatabases = StartSQLAndListDBs();

            var sqlServerBackupPath = new DirectoryInfo(sqlServerPath);
            // Keeps only files whose name, trimmed of .mdf, matches no existing database; == is
            // case-sensitive. With database JALRINIX_A present, JALRINIX_A.mdf is dropped and
            // JALRINIX_B.mdf is kept.
            var lstBackupFilesToAttach = sqlServerBackupPath.GetFiles("JALRINIX*.mdf").Where(n => !lstDatabases.Any(m => m.Name == Helper.TrimEnd(n.Name, ".mdf"))).ToList();

            // The ReleaseChannel reset and the attach loop run only when at least one new file
            // remains; the permission repair below runs either way.
            if (lstBackupFilesToAttach.Count > 0)
            {
                _logger.LogInformation("Der RegistryKey des ReleaseChannels wird zurückgesetzt.");
                try
                {
                    var hd = Fixwerte.GetOblezaDigitalKeyWriteable();
                    // Passing false means a missing ReleaseChannel value is not an error. Any
                    // other failure is only logged and the attach continues.
                    hd.DeleteValue("ReleaseChannel", false);
                    hd.Close();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Fehler beim Löschen vom Wert des ReleaseChannels RegistryKey");
                }
                
                _logger.LogInformation("Liste der anzuhängenden Datenbanken:");
                _logger.LogInformation("--");
                foreach (var dbFile in lstBackupFilesToAttach)
                {
                    _logger.LogInformation(Helper.TrimEnd(dbFile.Name, ".mdf") + " --> " + dbFile.FullName);
                }
                _logger.LogInformation("--");
                
                foreach (var dbFile in lstBackupFilesToAttach)
                {
                    var dbName = Helper.TrimEnd(dbFile.Name, ".mdf");

                    // A name containing a space, such as "JALRINIX Copy", is logged in red and
                    // skipped.
                    if (dbName.Contains(" "))
                    {
                        _logger.LogInformation("Datenbank '" + dbName + "' wird übersprungen, da ein Leerzeichen im Datenbank-Namen enthalten ist.", ConsoleColor.Red);
                        continue;
                    }

                    _logger.LogInformation("Hänge Datenbank an: " + dbName);

                    var dbPath = dbFile.FullName;
                    // The log file name is derived from the data file, e.g. JALRINIX_X.mdf becomes
                    // JALRINIX_X_log.ldf in the same folder. Replace acts on every ".mdf" in the
                    // full path.
                    var ldfPath = dbFile.FullName.Replace(".mdf", "_log.ldf");
                    _logger.LogInformation($"DBPath: {dbPath}");
                    _logger.LogInformation($"LogPath: {ldfPath}");

                    // An attach failure is not caught here, so it ends the command before the
                    // permission repair and the update service restart.
                    DB.AttachDB(dbName, dbPath, ldfPath);

                    _logger.LogInformation(Helper.TrimEnd(dbFile.Name, ".mdf") + " --> " + dbFile.FullName);
                }
            }

            _logger.LogInformation("--");
            // The list is read again so that databases attached above are included in the
            // permission repair.
            lstDatabases = DB.GetSQLDatabases();
            
            foreach (var db in lstDatabases)
            {
                _logger.LogInformation($"Prüfe Berechtigungen für DB: {db.Name}");
                DB.RepairUserPermissions(db.Name);
            }
            _logger.LogInformation("--");
            _logger.LogSuccess("Alle Operationen erfolgreich abgeschlossen! Beende Programm...");
            _logger.LogInformation("--");

            // The update service is started only on this successful path.
            StartUpdateService();

            return false;
        }
    }
}
