/*
 * Runs the elevation check and stops the update service and then the SQL service. It logs a
 * completion banner and afterwards starts the update service again, then returns false.
 */
using System;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/uninstallrelated")]
    internal class UninstallRelatedComamnd : DBCommand
    {

        public UninstallRelatedComamnd(ILogger logger) : base(logger)
        {

        }


        public override bool Execute(string[] args)
        {
            _logger.LogInformation(Constants.LogEvent_Out, "\r\n");
            _logger.LogInformation(Constants.LogEvent_Out, "Branchwechsel - Deinstallation \"Obleza Digital\"!");

            CheckIsElevated();
            StopUpdateService();
            StopSQLService();
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            // The success banner is logged before StartUpdateService runs, so it is shown even if
            // the restart later fails.
            _logger.LogInformation(Constants.LogEvent_Out, "Alle Operationen erfolgreich abgeschlossen! Beende Programm...", ConsoleColor.DarkGreen);
            _logger.LogInformation(Constants.LogEvent_Out, "--");
            // Restarts only the update service. The SQL service stopped above stays stopped.
            StartUpdateService();
            return false;
        }

       


        

    }
}
