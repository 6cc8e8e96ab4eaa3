/*
 * Handles /restoredatendb, which restores only the data database named by Consts.DB_NAME_HD. The
 * backup comes from the path in args[1] or, failing that, the newest matching .bak in C:\Temp. It
 * runs the same elevation and server-local checks as the full restore and stops the update
 * service. It then keeps the database in single-user mode around the restore, user change and
 * credential reset before returning it to multi-user mode. A null console read throws
 * CommandException 88007 through WaitForEnterToConfirm instead of sleeping.
 */
using System.ServiceProcess;
using JALRINIX.Common.Services;
using static JALRINIX.DataService.DAL.DBM.DB;

namespace JALRINIX.DataService.Commands;

[Command(
    @"/restoredatendb", 
    cmdParameters: "[pathToFile]",
    cmdDescription: 
        @"Stellt die angegebene Datenbank wieder her.
Ansonsten Die aktuellste Daten-Datenbank '" + Consts.DB_NAME_HD + @"' (höchstes aus Max(Creation-Time, Write-Time) wird aus dem C:\\Temp-Verzeichnis wiederhergestellt.
Für das Restore sollte sich die '.bak'-Datei somit im C:\\Temp-Verzeichnis befinden.",
    dependencyNeeds: Command.DependencyNeedsEnum.Full
)]
internal class RestoreDatenDBCommand : DBCommand
{
    private readonly IEinstellungenService _einstellungenService;

    public RestoreDatenDBCommand(ILogger logger, IEinstellungenService einstellungenService) : base(logger)
    {
        _einstellungenService = einstellungenService;
    }

    /// <summary>
    /// Restores the 'JALRINIX' data database from an explicit file or the newest matching backup in
    /// C:\Temp.
    /// </summary>
    public override bool Execute(string[] args)
    {
        ConfigMgmt.FindDBAndSetConnStrFromFile();
        WriteLine("\r\n");
        WriteLine(@"Willkommen bei der Datenbankrücksicherung der Daten-Datenbank '" + Consts.DB_NAME_HD + @"' von ""Obleza Digital""!");

        CheckIsElevated();
        var sqlServiceController = GetSQLService(true);
        if (sqlServiceController is null ||
            sqlServiceController.Status != ServiceControllerStatus.Running ||
            string.Compare(GetSQLHostName(), Environment.MachineName, true) != 0)
        {
            throw new CommandException(88000,
                @"Das Wiederherstellen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$HD muss gestartet sein!");
        }

        var sqlServerInstallationPath = GetSQLServerPath();
        StopUpdateService();
        var sourcePath = @"C:\Temp";
        Console.CancelKeyPress += CtrlCHandler;

        string backupFile;
        // With more than one argument, args[1] is taken as the backup path. A path that does not
        // exist throws FileNotFoundException before any database work.
        if (args.Length > 1)
        {
            if (!File.Exists(args[1]))
            {
                throw new FileNotFoundException(@"File not found.", args[1]);
            }
            backupFile = args[1];
        }
        else
        {
            _logger.LogInformation(
                $"");
            _logger.LogInformation(
                $"Bitte kopieren Sie die zu wiederherstellenden Datenbanken jetzt nach");
            _logger.LogInformation(
                $"\"{sourcePath}\"");
            _logger.LogInformation(
                $"und bestätigen Sie den Abschluss mittels Enter!");
            _logger.LogInformation(
                $"");
            WaitForEnterToConfirm();
            // Ranks files by the later of write time and creation time, so a freshly copied file
            // with an old write time still counts as new: ticks of 100 and 250 rank at 250. No
            // match throws FileNotFoundException.
            var foundBackupFile = new DirectoryInfo(
                    sourcePath)
                .GetFiles(Consts.DB_NAME_HD + "*.bak")
                .OrderByDescending(
                    f => Math.Max(f.LastWriteTime.Ticks, f.CreationTime.Ticks))
                .FirstOrDefault();
            if (foundBackupFile is null)
            {
                throw new FileNotFoundException($"No matching file was found in {sourcePath}.");
            }
            backupFile = foundBackupFile.FullName;
        }

        StartSQLAndListDBs();

        WriteLine(@"Stelle Datei wieder her:
");
        WriteLine(@"Restore der Daten-Datenbank '" + Consts.DB_NAME_HD + @"': """ + backupFile + @"""");

        // A second Enter confirms the chosen file before the database is switched to single-user
        // mode.
        WaitForEnterToConfirm();

        // Single-user mode spans the restore, ChangeUserFromDB and ResetSAPZugangsdaten, and is
        // lifted only after all three have run.
        SetSingleUserMode(Consts.DB_NAME_HD);

        WriteLine(RestoreDB(Consts.DB_NAME_HD, backupFile, sqlServerInstallationPath, true));

        ChangeUserFromDB(Consts.DB_NAME_HD);

        ResetSAPZugangsdaten();

        SetMultiUserMode(Consts.DB_NAME_HD);

        // The release channel value is written only when the process is elevated; otherwise a
        // warning is logged and the remaining steps still run.
        if (!Common.Helper.IsElevated)
        {
            _logger.LogInformation(Constants.LogEvent_Out,
                @"Achtung! Für das Aktualisieren des ReleaseChannels in der Registry werden Administrator-Rechte benötigt,
welche Sie derzeit nicht besitzen.
===> Dieser Schritt wird somit übersprungen! ");
        }
        else
        {
            var oblezaKey = Fixwerte.GetOblezaDigitalKeyWriteable();
            // GetOblezaDigitalKeyWriteable may return null; the null-conditional calls skip the write
            // silently in that case.
            oblezaKey?.SetValue(@"ReleaseChannel", GetReleaseChannel());
            oblezaKey?.Close();
        }

        WriteLine(@"");
        WriteLine(@"--");
        // Permissions are repaired on every database on the server, not only on 'JALRINIX'.
        foreach (var databaseFromSystem in GetSQLDatabases())
        {
            WriteLine(@"Prüfe Berechtigungen für DB: " + databaseFromSystem.Name + @"");
            RepairUserPermissions(databaseFromSystem.Name);
        }

        WriteLine(@"--");
        WriteLine(@"Alle Operationen erfolgreich abgeschlossen! Beende Programm ...", ConsoleColor.DarkGreen);
        WriteLine(@"--");

        StartUpdateService();
        return true;
    }

    /// <summary>
    /// Logs the prompt and blocks on ReadLine. A null read, as after Ctrl+C or closed input, aborts
    /// the whole command with CommandException 88007.
    /// </summary>
    private void WaitForEnterToConfirm(string msg = @"Warte auf (Enter) ...")
    {
        _logger.LogInformation(msg, ConsoleColor.Yellow);
        var read = Console.ReadLine();
        if (read is null)
        {
            throw new CommandException(88007, @"Strg+C erhalten ... Programm wird beendet!");
        }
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
