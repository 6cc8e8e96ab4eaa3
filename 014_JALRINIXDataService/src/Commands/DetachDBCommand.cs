/*
 * Detaches every database of the local SQL Server instance, the update database included. Before
 * that, it checks elevation, checks that MSSQL$HD runs on this machine and asks for explicit
 * confirmation. It then stops the update service, prints which databases must be copied back and
 * reattached, and removes the ReleaseChannel registry value. The command is registered with
 * DependencyNeeds None.
 */
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Win32;

namespace JALRINIX.DataService.Commands
{
    [Command("/detachdb", dependencyNeeds: Command.DependencyNeedsEnum.None)]
    internal class DetachDBCommand : DBCommand
    {
        public DetachDBCommand(ILogger logger) : base(logger)
        {
        }

        public override bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            CheckIsElevated();
            // Auf lokalem, aktiven SQL Server prüfen
            ServiceController ctrlSql = GetSQLService(true);
            // Fails with 89000 when the service is missing or not Running, or when the SQL host
            // name differs from this machine's name, ignoring case.
            if (ctrlSql == null ||
                 ctrlSql.Status != ServiceControllerStatus.Running ||
                 string.Compare(DataService.DAL.DBM.DB.GetSQLHostName(), System.Environment.MachineName, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new CommandException(89000, "Das Trennen von Datenbanken kann nur direkt am Server ausgeführt werden und der SQL-Server-Dienst MSSQL$HD muss gestartet sein!");
            }

            WriteLine("");
            WriteLine("Sind Sie sicher, dass Sie alle Datenbanken TRENNEN möchten? (j/n)");
            // Only j, in either case, proceeds; any other input, or end of input, throws 89001
            // before any service is touched.
            if ((System.Console.ReadLine() ?? "").ToLower() != "j")
            {
                throw new CommandException(89001);
            }

            // The update service is stopped before detaching. Passing true to DetachAllDBs also
            // detaches databases whose names start with Consts.DB_NAME_HD_Upd.
            StopUpdateService();
            DetachAllDBs(true);
            WriteLine("!!!!!!Achtung!!!!!!");
            WriteLine("Entfernen Sie jetzt bitte sämtliche nicht mehr benötigte Datenbankdateien aus dem Datenbankverzeichnis, ");
            WriteLine("da ansonsten möglicherweise die zukünftige Anlage von Dokumentendatenbanken nicht automatisch funktioniert.");
            WriteLine("Damit \"Obleza Digital\" anschließend wieder funktioniert, müssen zumindest die Datenbanken:");
            WriteLine(Consts.DB_NAME_HD);
            WriteLine(Consts.DB_NAME_HD_Upd);
            WriteLine("sowie allfällig zugehörige Dokumentendatenbanken wieder ins Verzeichnis kopiert werden,");
            WriteLine("und mittels /attachdb angehängt werden!");
            WriteLine("Der RegistryKey des ReleaseChannels wird zurückgesetzt.");
            try
            {
                // A failure while removing the registry value is logged and does not stop the
                // command from finishing.
                var regKey1 = Fixwerte.GetOblezaDigitalKeyWriteable();
                // With false, a value that does not exist raises no error.
                regKey1.DeleteValue("ReleaseChannel", false);
                regKey1.Close();
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Löschen vom Wert des ReleaseChannels RegistryKey");
            }

            WriteLine("--");
            WriteLine("Alle Operationen erfolgreich abgeschlossen! Beende Programm...");
            WriteLine("--");
            return false;
        }

        /// <summary>
        /// Logs under the Out event, like the base class helpers.
        /// </summary>
        private void WriteLine(string text)
        {
            _logger.LogInformation(Constants.LogEvent_Out, text);
        }
    }
}
