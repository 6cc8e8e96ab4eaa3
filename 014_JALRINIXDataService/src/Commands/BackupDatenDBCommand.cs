/*
 * Backs up the main data database to a timestamped .bak file, and only on the SQL Server machine
 * itself. Execute first resolves the connection string and checks elevation. It then requires the
 * MSSQL$HD service to be running and the SQL host name to equal this machine's name. Next it reads
 * the data directory through GetSQLServerPath, stops the update service and backs up only the
 * exact Consts.DB_NAME_HD .mdf found there. All output goes to the logger under the Out event.
 */
using Microsoft.Extensions.Logging;
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;
using System;
using System.IO;
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands
{
    [Command("/backupdatendb", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class BackupDatenDBCommand : DBCommand
    {
        public BackupDatenDBCommand(ILogger logger) : base(logger)
        {
        }

        public override bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            WriteLine("\r\n");
            WriteLine("Willkommen bei der Datenbanksicherung von \"Obleza Digital\"!");
            CheckIsElevated();

            // Auf lokalem, aktiven SQL Server prüfen
            ServiceController ctrlSql = GetSQLService(true);
            // A missing service, any status other than Running, or an SQL host name that differs
            // from Environment.MachineName (case ignored) ends the command with exit code 88000.
            if (ctrlSql == null ||
                 ctrlSql.Status != ServiceControllerStatus.Running ||
                 !string.Equals(DataService.DAL.DBM.DB.GetSQLHostName(), Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new CommandException(88000, "Das Sichern von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$HD muss gestartet sein!");
            }

            string sqlpath = GetSQLServerPath();

            StopUpdateService();

            // The time is read once, so every name built below carries the same stamp: eight date
            // digits, an underscore, then six time digits.
            var now = DateTime.Now;
            var path = @"C:\Temp";

            var pathdir1 = new DirectoryInfo(sqlpath);
            // The wildcard also matches files whose names merely start with the database name. The
            // exact-name check below limits the backup to the single main .mdf. When that file is
            // absent, nothing is backed up and Execute still returns true.
            FileInfo[] files1 = pathdir1.GetFiles(Consts.DB_NAME_HD + "*.mdf");
            foreach (var file in files1)
            {
                if (file.Name == Consts.DB_NAME_HD + ".mdf")
                {
                    string dbname = Consts.DB_NAME_HD;
                    string dbfilename = dbname + "_Backup_" + now.ToString("yyyyMMdd_HHmmss") + ".bak";
                    string fullpath = path + "\\" + dbname + "_Backup_" + now.ToString("yyyyMMdd_HHmmss") + ".bak";

                    DataService.DAL.DBM.DB.BackupDB(dbname, fullpath);
                    WriteLine("Backup (" + dbfilename + ") der Datenbank '" + dbname + "' erstellt und im Verzeichnis '" + path + "' abgelegt.");
                }
            }

            return true;
        }

        private void WriteLine(string text)
        {
            _logger.LogInformation(Constants.LogEvent_Out, text);
        }

        private void WriteLine(string text, ConsoleColor? color)
        {
            WriteLine(text);
        }
    }
}
