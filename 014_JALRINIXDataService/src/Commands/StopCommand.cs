/*
 * Finds the JALRINIX.DataService Windows service by exact name and stops it. It logs each step to
 * the output log event and blocks until the service reports Stopped. A missing service, a service
 * that cannot be stopped, and any exception are only logged. Execute therefore always returns
 * false.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// Stops the JALRINIX.DataService Windows service and waits until it has stopped.
    /// </summary>
    [Command("/stop")]
    internal class StopCommand : ICommand
    {
        private readonly ILogger _logger;
        public StopCommand(ILogger logger)
        {
            _logger = logger;
        }

        public bool Execute(string[] args)
        {
            DoStop();
            return false;
        }

        /// <summary>
        /// Dienst beenden
        /// </summary>
        private void DoStop()
        {
            try
            {
                ServiceController sc = ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault();
                if (sc != null)
                {
                    // CanStop is false for a service that does not accept a stop request, for
                    // example one that is already stopped. In that case only the current status is
                    // logged.
                    if (sc.CanStop)
                    {
                        _logger.LogInformation(Constants.LogEvent_Out, "Dienst wird beendet...");
                        sc.Stop();
                        _logger.LogInformation(Constants.LogEvent_Out, "Stopbefehl gesetzt...");
                        // WaitForStatus is called without a timeout, so this call blocks until the
                        // service reports Stopped.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                        _logger.LogInformation(Constants.LogEvent_Out, "Dienst wurde beendet!");
                    }
                    else
                    {
                        _logger.LogInformation(Constants.LogEvent_Out, "Dienst kann nicht beendet werden. Status lautet: " + sc.Status.ToString());
                    }
                }
                else
                {
                    _logger.LogInformation(Constants.LogEvent_Out, "Dienst wurde nicht gefunden!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, Stop or the wait end up here and are not rethrown.
                _logger.LogError(exception: ex, message: "Fehler beim Beenden des Dienstes");
            }
        }
    }
}
