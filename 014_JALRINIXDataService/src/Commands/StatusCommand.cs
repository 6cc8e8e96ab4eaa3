/*
 * Looks for the Windows service named JALRINIX.DataService among the installed services and logs
 * its current status to the console log event, or a not-found message. Execute returns false in
 * every case.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// Reports the state of the JALRINIX.DataService Windows service. Any failure while querying is
    /// logged and never rethrown.
    /// </summary>
    [Command("/status")]
    internal class StatusCommand : ICommand
    {
        private readonly ILogger _logger;
        public StatusCommand(ILogger logger)
        {
            _logger = logger;
        }

        public bool Execute(string[] args)
        {
            Status();
            return false;
        }

        /// <summary>
        /// Status des Windowsdienstes ermitteln und ausgeben
        /// </summary>
        private void Status()
        {
            try
            {
                // GetServices enumerates every installed service. The == comparison is ordinal and
                // case-sensitive, so a service registered with different casing is reported as not
                // found.
                ServiceController sc = ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault();
                if (sc != null)
                {
                    _logger.LogInformation(Constants.LogEvent_Console,"Status des Dienstes JALRINIX.DataService: " + sc.Status.ToString());
                }
                else
                {
                    _logger.LogInformation(Constants.LogEvent_Console, "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so Execute still returns false after a failed query.
                _logger.LogError(exception: ex, message: "Fehler beim Abfragen des Dienststatus");
            }
        }
    }
}
