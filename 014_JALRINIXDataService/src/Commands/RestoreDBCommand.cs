/*
 * Handles /restoredb as an interactive restore that runs only on the server itself. It first
 * checks elevation and that the running SQL Server host is this machine, then stops the update
 * service. After each Enter prompt it detaches the databases, stops SQL Server, moves the data and
 * log files aside, and restores the backups the operator copies in. Helpers such as DetachAllDBs,
 * RestoreDB and RepairUserPermissions come from the base class or the statically imported DB
 * members. A null from Console.ReadLine ends the run with a long sleep and false instead of
 * continuing.
 */
using System.Diagnostics;
using System.ServiceProcess;
using static JALRINIX.DataService.DAL.DBM.DB;

namespace JALRINIX.DataService.Commands;

[Command(@"/restoredb")]
internal class RestoreDBCommand : DBCommand
{
    public RestoreDBCommand(ILogger logger) : base(logger)
    {}

    /// <summary>
    /// Detaches all databases, moves their JALRINIX*.ldf and JALRINIX*.mdf files into a timestamped
    /// backup folder, then restores every JALRINIX*.bak dropped into a timestamped restore folder.
    /// </summary>
    public override bool Execute(string[] args)
    {
        ConfigMgmt.FindDBAndSetConnStrFromFile();
        WriteLine("\r\n");
        WriteLine(@"Willkommen bei der Datenbankrücksicherung von ""Obleza Digital""!");

        CheckIsElevated();
        var sqlServiceController = GetSQLService(true);
        // The case-insensitive compare of the SQL host name with the machine name restricts the
        // command to the server. A remote instance, a missing service or a stopped one all end in
        // CommandException 88000.
        if (sqlServiceController is null ||
            sqlServiceController.Status != ServiceControllerStatus.Running ||
            string.Compare(GetSQLHostName(), Environment.MachineName, true) != 0)
        {
            throw new CommandException(88000,
                @"Das Wiederherstellen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$HD muss gestartet sein!");
        }

        var sqlServerInstallationPath = GetSQLServerPath();
        StopUpdateService();

        WriteLine(@"");
        WriteLine(@"Bitte bestätigen Sie, jetzt mittels ENTER, dass");
        WriteLine(@"alle Datenbanken ABGEHÄNGT werden sollen!");
        WriteLine(@"");
        WriteLine(@"Warte auf (Enter) ...", ConsoleColor.Yellow);

        // The Ctrl+C handler is attached before the first prompt, and from here on a null from
        // ReadLine is treated as an abort.
        Console.CancelKeyPress += CtrlCHandler;

        if (Console.ReadLine() is null)
        {
            // Sleeps 200000 ms (200 seconds) and returns false before any folder is created or any
            // database is touched.
            Thread.Sleep(200000);
            return false;
        }

        // One timestamp feeds both folder names so they pair up; for example, a time of 14:05:09
        // gives the suffix _140509 after the date in both restore_ and backup_.
        var now = DateTime.Now;
        var restoreFolderName = @"restore_" + now.ToString("yyyyMMdd_HHmmss");
        var backupFolderName = @"backup_" + now.ToString("yyyyMMdd_HHmmss");
        // Both folders are created inside the SQL Server path that the later file scans and the
        // restore use.
        Directory.CreateDirectory(sqlServerInstallationPath + @"\" + backupFolderName);
        Directory.CreateDirectory(sqlServerInstallationPath + @"\" + restoreFolderName);
        // Detaching comes before the file moves, because SQL Server keeps attached database files
        // locked.
        DetachAllDBs(false);

        _logger.LogInformation("Der RegistryKey des ReleaseChannels wird zurückgesetzt.");
        // A registry failure here is only logged, so the restore continues. DeleteValue with false
        // does not throw when the value is absent.
        try
        {
            var oblezaKey = Fixwerte.GetOblezaDigitalKeyWriteable();
            oblezaKey.DeleteValue(@"ReleaseChannel", false);
            oblezaKey.Close();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler beim Löschen vom Wert des ReleaseChannels RegistryKey");
        }

        // The controller is replaced by the one StopSQLService returns, and a fixed 5-second pause
        // follows before the files are moved.
        sqlServiceController = StopSQLService();
        WriteLine(@"Warte 5 Sekunden...");
        Thread.Sleep(5000);

        // The DB_NAME_HD + "*.ldf" pattern matches every log file starting with that prefix. Files
        // that also start with DB_NAME_HD_Upd are skipped, so they stay where they are.
        foreach (var file in new DirectoryInfo(sqlServerInstallationPath).GetFiles(Consts.DB_NAME_HD + "*.ldf"))
        {
            var oldPath = file.FullName;
            var newPath = Path.GetDirectoryName(oldPath) + @"\" + backupFolderName + @"\" + file.Name;
            if (file.Name.StartsWith(Consts.DB_NAME_HD_Upd))
            {
                continue;
            }

            WriteLine(@"Verschiebe ... " + oldPath);
            WriteLine(@" nach: " + newPath);
            File.Move(oldPath, newPath);
        }

        // The same filter applies to data files. Together the two loops move every matching .ldf
        // and .mdf into the backup folder except those with the DB_NAME_HD_Upd prefix.
        foreach (var file in new DirectoryInfo(sqlServerInstallationPath).GetFiles(Consts.DB_NAME_HD + "*.mdf"))
        {
            var oldPath = file.FullName;
            var newPath = Path.GetDirectoryName(oldPath) + @"\" + backupFolderName + @"\" + file.Name;
            if (file.Name.StartsWith(Consts.DB_NAME_HD_Upd))
            {
                continue;
            }

            WriteLine(@"Verschiebe ... " + oldPath);
            WriteLine(@" nach: " + newPath);
            File.Move(oldPath, newPath);
        }

        WriteLine(@"");
        WriteLine(@"Bitte kopieren Sie jetzt ALLE rückzusichernden Datenbanksicherungen nach:
", ConsoleColor.Yellow);
        WriteLine(@"""" + sqlServerInstallationPath + @"\" + restoreFolderName + @"""", ConsoleColor.Yellow);
        WriteLine(@"");
        WriteLine(@"Und bestätigen Sie danach mittels Enter!");
        WriteLine(@"");
        WriteLine(@"Warte auf (Enter) ...", ConsoleColor.Yellow);
        try
        {
            // Opening Explorer on the restore folder is only a convenience; any failure to launch
            // it is swallowed and the prompt still waits for Enter.
            Process.Start("explorer.exe", "/e,\"" + sqlServerInstallationPath + @"\" + restoreFolderName + "\"");
        }
        catch
        {}

        if (Console.ReadLine() is null)
        {
            Thread.Sleep(200000);
            return false;
        }

        // Re-scans the restore folder after each Enter until it holds at most one backup per
        // database name.
        while (true)
        {
            var stringList = new List<string>();
            foreach (var file in new DirectoryInfo(sqlServerInstallationPath + @"\" + restoreFolderName).GetFiles(Consts.DB_NAME_HD + "*.bak"))
            {
                if (file.Name.Contains("_at_"))
                {
                    // The database name is the part before the first "_at_"; for example,
                    // PREFIX_Daten_at_stamp.bak yields PREFIX_Daten.
                    var databaseName = file.Name.Split(new[] {@"_at_"}, StringSplitOptions.None)[0];
                    stringList.Add(databaseName);
                }
            }

            // A list count above its distinct count means two files map to the same database:
            // names A, A, B give 3 > 2. Files without "_at_" are not counted here.
            if (stringList.Count > stringList.Distinct().Count())
            {
                WriteLine(
                    @"FEHLER: Bitte kopieren Sie in den Ordner nur eine Sicherungsdatei pro Datenbank,",
                    ConsoleColor.Red);
                WriteLine(@"da sonst ein inkonsistenter Zustand entstehen könnte.", ConsoleColor.Red);
                WriteLine(@"");
                WriteLine(@"Und bestätigen Sie danach mittels Enter!");
                WriteLine(@"");
                WriteLine(@"Warte auf (Enter) ...", ConsoleColor.Yellow);
                if (Console.ReadLine() is not null)
                {
                    continue;
                }

                Thread.Sleep(200000);
                return false;
            }

            break;
        }

        // SQL Server is started again only after the backup set has passed the duplicate check,
        // since restores need a running instance.
        StartSQLAndListDBs();

        foreach (var file in new DirectoryInfo(sqlServerInstallationPath + @"\" + restoreFolderName).GetFiles(Consts.DB_NAME_HD + "*.bak"))
        {
            if (file.Name.Contains("_at_"))
            {
                var databaseName = file.Name.Split(new[] {@"_at_"}, StringSplitOptions.None)[0];
                WriteLine(@"Stelle Datei wieder her:
");
                WriteLine(Convert.ToString(databaseName + @": """ + file.FullName + @""""));
                WriteLine(@"");
                // Each file is restored into the database named by its prefix, and the result text
                // that RestoreDB returns is written out.
                WriteLine(RestoreDB(databaseName, file.FullName, sqlServerInstallationPath, false));
                WriteLine(@"");
            }
            else
            {
                // JALRINIX*.bak files without "_at_" are reported and skipped, not restored.
                WriteLine(@"Unbekanntes Dateiformat: """ + file.FullName + @"""", ConsoleColor.Red);
            }
        }

        WriteLine(@"--");
        // After the restores, every database the server lists gets its user permissions repaired,
        // not only the restored ones.
        foreach (var dsqlDatabase in GetSQLDatabases())
        {
            WriteLine(@"Prüfe Berechtigungen für DB: " + dsqlDatabase.Name + @"");

            RepairUserPermissions(dsqlDatabase.Name);
        }

        WriteLine(@"--");
        WriteLine(@"Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
        WriteLine(@"--");

        // The update service stopped at the beginning is started again at the end of this path.
        StartUpdateService();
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
