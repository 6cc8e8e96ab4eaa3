/*
 * Prints a short help text to the console. It covers only the database management commands
 * /detachdb, /attachdb and /restoredb, not the other commands in this folder. It returns false.
 */
using System;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/?")]
    internal class HelpCommand : ICommand
    {
        public bool Execute(string[] args)
        {
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("Kurzdokumentation für die Datenbankverwaltung:");
            Console.WriteLine("/detachdb ... Entfernt alle Datenbanken aus dem SQL-Server.");
            Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
            Console.WriteLine("                Ausführung auf ALTEM Server.");
            Console.WriteLine("/attachdb ... Hängt alle nicht vorhandenen Datenbanken im SQL-Server ein.");
            Console.WriteLine("                Einsatzbeispiel: Migration von einem alten Server.");
            Console.WriteLine("                Ausführung auf NEUEM Server.");
            Console.WriteLine("/restoredb ... Hängt alle Datenbanken ab, verschiebt die Dateien und");
            Console.WriteLine("                stellt Sicherungsdateien wieder her.");
            Console.WriteLine("                Einsatzbeispiel: Restore aus einer Backupdatei.");

            return false;
        }
    }
}
