/*
 * Shared base for commands that manage the local SQL Server instance and the update service
 * directly through Windows service control. Subclasses call the helpers in a fixed order.
 * CheckIsElevated asks the user before anything privileged runs, and GetSQLService and
 * GetUpdateService find services by exact name. The Stop and Start helpers wait without a timeout
 * until the target state is reached, while DetachAllDBs and StartSQLAndListDBs work through the DB
 * class. Errors surface as CommandException with distinct exit codes, and the only shared state is
 * a static flag that makes StartUpdateService non-reentrant.
 */
using Microsoft.Extensions.Logging;
using JALRINIX.Common;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.DAL.DBM;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using static JALRINIX.Common.Helper.PlatFormDetect;

namespace JALRINIX.DataService.Commands
{
    internal abstract class DBCommand : ICommand
    {
        /// <summary>
        /// Static, so every DBCommand instance shares it; it is true only while StartUpdateService
        /// is running its body.
        /// </summary>
        static private bool _isInStartUpdateService = false;
        protected readonly ILogger _logger;

        public abstract bool Execute(string[] args);

        public DBCommand(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Searches all installed services for the one named MSSQL$HD. When it is absent, returns
        /// null if bIgnoreError is true and otherwise throws exit code 2.
        /// </summary>
        protected ServiceController GetSQLService(bool bIgnoreError = false)
        {
            var sqlController = ServiceController.GetServices().Where(n => n.ServiceName == "MSSQL$HD").FirstOrDefault();
            if (sqlController == null)
            {
                if (bIgnoreError)
                {
                    return sqlController;
                }
                else
                {
                    throw new CommandException(2, "Fehler: Datenbank-Dienst nicht gefunden! Ist \"Obleza Digital\" korrekt als Server- oder Einzelplatzversion installiert?");
                }
            }
            return sqlController;

        }

        /// <summary>
        /// A run without elevation is not refused outright: the user is asked, and only an answer
        /// of j in either case continues. Any other answer, or end of input where ReadLine yields
        /// null, throws exit code 5.
        /// </summary>
        protected void CheckIsElevated()
        {
            // https://stackoverflow.com/questions/95595/can-a-process-tell-if-it-has-administrator-privilege-on-the-local-windows-machin
            if (!Helper.IsElevated)
            {
                _logger.LogInformation(Constants.LogEvent_Out, "" +
                    "Achtung! Zur Ausführung des Programms werden Administrator-Rechte benötigt,\r\n" +
                    " welche Sie derzeit nicht besitzen. Möchten Sie trotzdem fortfahren? (j/n)", ConsoleColor.Yellow
                );
                var sResponse = (Console.ReadLine() ?? "").ToLower();
                if (sResponse != "j")
                {
                    throw new CommandException(5);
                }
            }
        }

        /// <summary>
        /// Stops the update service only when it is Running; any other status, including a pending
        /// one, is reported as already stopped. WaitForStatus has no timeout, so this blocks until
        /// Stopped is reached.
        /// </summary>
        protected ServiceController StopUpdateService()
        {

            var serviceController = GetUpdateService();
            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Beende Update-Dienst ...");
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                _logger.LogInformation(Constants.LogEvent_Out, "Update-Dienst beendet.");
            }
            else
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Update-Dienst bereits beendet!");
            }

            return serviceController;
        }

        /// <summary>
        /// Throws exit code 2 when no service with that exact name is installed, so callers never
        /// receive null.
        /// </summary>
        protected ServiceController GetUpdateService()
        {
            var serviceController = ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault();
            if (serviceController == null)
            {
                throw new CommandException(2, "Fehler: Update-Dienst nicht gefunden! Ist \"Obleza Digital\" korrekt installiert?");
            }
            return serviceController;
        }

        /// <summary>
        /// Follows the same pattern as StopUpdateService, applied to the SQL service. Passing false
        /// makes a missing service throw instead of returning null.
        /// </summary>
        protected ServiceController StopSQLService()
        {

            var serviceController = GetSQLService(false);
            if (serviceController.Status == ServiceControllerStatus.Running)
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Beende Datenbank-Dienst...");
                serviceController.Stop();
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                _logger.LogInformation(Constants.LogEvent_Out, "Datenbank-Dienst beendet.");
            }
            else
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Datenbank-Dienst bereits beendet!");
            }

            return serviceController;
        }

        /// <summary>
        /// Lists the databases, then detaches them. With bUpdateDB false, databases whose names
        /// start with Consts.DB_NAME_HD_Upd stay attached; with true, every listed database is
        /// detached. The returned list is the full listing, including any that were skipped.
        /// </summary>
        protected List<DB.DSQLDatabase> DetachAllDBs(bool bUpdateDB)
        {
            var dbList = ShowCurrentDatabases();

            _logger.LogInformation(Constants.LogEvent_Out, "Trenne Datebanken...");
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            foreach (var db in dbList)
            {
                if (!db.Name.StartsWith(Consts.DB_NAME_HD_Upd) || bUpdateDB)
                {
                    _logger.LogInformation(Constants.LogEvent_Out, "Trenne Datenbank: " + db.Name);
                    DB.DetachDB(db.Name);
                }
            }
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            return dbList;
        }

        /// <summary>
        /// Fetches the databases once and logs each one's name, data file and log file, with a
        /// blank line between entries but none before the first. The same list is returned, so
        /// callers act on exactly what was shown.
        /// </summary>
        protected List<DB.DSQLDatabase> ShowCurrentDatabases()
        {
            _logger.LogInformation(Constants.LogEvent_Out, "Liste der bestehenden Datenbanken:");
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            var dbList = DB.GetSQLDatabases();
            bool bFirst = true;
            foreach (var db in dbList)
            {
                if (!bFirst)
                {
                    _logger.LogInformation(Constants.LogEvent_Out, "");
                }

                _logger.LogInformation(Constants.LogEvent_Out, "DB: " + db.Name);
                _logger.LogInformation(Constants.LogEvent_Out, " " + db.MdfName + " ... ");
                _logger.LogInformation(Constants.LogEvent_Out, "  " + db.MdfPath);
                _logger.LogInformation(Constants.LogEvent_Out, " " + db.LdfName + " ... ");
                _logger.LogInformation(Constants.LogEvent_Out, "  " + db.LdfPath);

                bFirst = false;
            }
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            return dbList;
        }

        /// <summary>
        /// Starts the SQL service unless it is already Running, then waits without a timeout;
        /// nothing is logged when the service was already running.
        /// </summary>
        protected ServiceController StartSQLService()
        {

            var serviceController = GetSQLService(false);
            if (serviceController.Status != ServiceControllerStatus.Running)
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Starte Datenbank-Dienst...");
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running);
                _logger.LogInformation(Constants.LogEvent_Out, "Datenbank-Dienst läuft.");
            }
            return serviceController;
        }

        protected List<DB.DSQLDatabase> StartSQLAndListDBs()
        {
            StartSQLService();

            // da der Dienst zwar als "Running" aufscheint, aber tatsächlich noch nicht bereit ist, 
            // warten wir bis der dort ist ...
            List<DB.DSQLDatabase> dbs = null;
            // Any exception from the listing triggers a 10-second pause and a fresh attempt, even
            // one raised after some lines were already logged. There is no retry limit, so this
            // loops until the server answers.
            while (dbs == null)
            {
                try
                {
                    dbs = ShowCurrentDatabases();
                }
                catch (Exception ex)
                {
                    dbs = null;
                    _logger.LogInformation(Constants.LogEvent_Out, "Ausnahme beim Abfragen der Datenbanken ... vermutlich ist der SQL-Server noch nicht bereit.");
                    _logger.LogInformation(Constants.LogEvent_Out, "Detaillierte Fehlermeldung:");
                    _logger.LogInformation(Constants.LogEvent_Out, "");
                    _logger.LogInformation(Constants.LogEvent_Out, ex.ToString());
                    _logger.LogInformation(Constants.LogEvent_Out, "");
                    _logger.LogInformation(Constants.LogEvent_Out, "");
                    _logger.LogInformation(Constants.LogEvent_Out, "Warte 10 Sekunden, bis SQL-Server bereit ist ...");

                    Thread.Sleep(10000);
                }
            }
            return dbs;
        }

        /// <summary>
        /// Reads the instance's default data and log directories from HKLM, requires them to be
        /// identical and returns that single directory.
        /// </summary>
        protected string GetSQLServerPath()
        {
            // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL10_50.HD\MSSQLServer
            Microsoft.Win32.RegistryKey ramhkMachine = null;
            // The Unix and Windows64 platform types open the 64-bit registry view; every other
            // type opens the 32-bit view.
            if (Helper.PlatFormDetect.PlatformType == EPlatformType.Unix || Helper.PlatFormDetect.PlatformType == EPlatformType.Windows64)
            {
                ramhkMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                ramhkMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            }

            if (ramhkMachine == null)
            {
                throw new CommandException(88001, "Fehler beim Auslesen des SQL-Server-Pfades!");
            }

            Microsoft.Win32.RegistryKey key = null;
            // Instance keys are tried in this fixed order and the first one that exists wins; if
            // none exists, the command ends with 88002.
            key = ramhkMachine.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL16.HD\MSSQLServer");
            if (key == null)
            {
                key = ramhkMachine.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL12.HD\MSSQLServer");
                if (key == null)
                {
                    key = ramhkMachine.OpenSubKey(@"Software\Microsoft\Microsoft SQL Server\MSSQL10_50.HD\MSSQLServer");
                    if (key == null)
                    {
                        throw new CommandException(88002, "Fehler 2 beim Auslesen des SQL-Server-Pfades!");
                    }
                }
            }
            // Missing values default to an empty string, which the checks below turn into 88003
            // for the data path and 88004 for the log path.
            var dataPath = key.GetValue("DefaultData", "").ToString();
            var logPath = key.GetValue("DefaultLog", "").ToString();

            if (string.IsNullOrEmpty(dataPath))
            {
                throw new CommandException(88003, "Fehler 3 beim Auslesen des SQL-Server-Pfades!");
            }

            if (string.IsNullOrEmpty(logPath))
            {
                throw new CommandException(88004, "Fehler 4 beim Auslesen des SQL-Server-Pfades!");
            }

            _logger.LogInformation(Constants.LogEvent_Out, "");
            _logger.LogInformation(Constants.LogEvent_Out, "SQL-Server-Daten-Pfad ermittelt: ");
            _logger.LogInformation(Constants.LogEvent_Out, dataPath);

            // The comparison is exact and case-sensitive, so D:\Data and D:\Data\ count as
            // different and end with 88005. The data path has already been logged by this point.
            if (dataPath != logPath)
            {
                throw new CommandException(88005, "Abweichenden SQL-Server-Log-Pfad ermittelt:\r\n " + logPath + "\r\nFehler 5 beim Auslesen des SQL-Server-Pfades!");
            }

            return dataPath;

        }

        /// <summary>
        /// Matches the ConsoleCancelEventHandler signature and turns Ctrl+C into a CommandException
        /// with exit code 88007.
        /// </summary>
        protected void CtrlCHandler(object sender, ConsoleCancelEventArgs args)
        {
            throw new CommandException(88007, "Strg+C erhalten ... Programm wird beendet!");
        }

        /// <summary>
        /// Dies startet den Update Service.
        /// </summary>
        protected ServiceController StartUpdateService()
        {
            // A call made while another call is still inside the try block returns null at once
            // instead of starting the service again.
            if (_isInStartUpdateService)
            {
                // um unnötige Reetries zu verhindern ...
                return null;
            }

            try
            {
                _isInStartUpdateService = true;

                var serviceController = GetUpdateService();
                if (serviceController.Status != ServiceControllerStatus.Running)
                {
                    _logger.LogInformation(Constants.LogEvent_Out, "Starte Update-Dienst ...");
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    _logger.LogInformation(Constants.LogEvent_Out, "Update-Dienst läuft.");

                }
                return serviceController;
            }
            finally
            {
                // Cleared in finally, so a failure from GetUpdateService or Start does not leave
                // the guard set and block later calls.
                _isInStartUpdateService = false;

            }

        }

    }
}
