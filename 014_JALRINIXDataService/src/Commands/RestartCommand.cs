/*
 * Handles /restart by finding the data service among all installed Windows services. It stops the
 * service when it reports it can stop, then starts it and blocks until it runs. Progress goes to
 * the console log event. Any exception from the lookup, stop, start or wait is caught and its text
 * is logged to the output event instead of propagating, so Execute still returns true.
 */
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands;

[Command(@"/restart")]
internal class RestartCommand : ICommand
{
    private readonly ILogger _logger;

    public RestartCommand(ILogger logger)
    {
        _logger = logger;
    }

    public bool Execute(string[] args)
    {
        DoRestart();
        return true;
    }

    /// <summary>
    /// Stops the JALRINIX.DataService service if it can be stopped, then always issues a start,
    /// waiting without timeout for each state.
    /// </summary>
    private void DoRestart()
    {
        try
        {
            // GetServices enumerates every installed service. The name comparison is exact and
            // case-sensitive, and FirstOrDefault yields null when no service matches.
            var foundService =
                ServiceController.GetServices().Where(n => n.ServiceName == @"JALRINIX.DataService")
                    .FirstOrDefault();

            if (foundService != null)
            {
                // CanStop is false both for a stopped service and for one that does not accept a
                // stop; either way the stop is skipped and control still reaches Start.
                if (foundService.CanStop)
                {
                    _logger.LogInformation(Constants.LogEvent_Console, @"Dienst läuft, Stopbefehl wird gesetzt...");
                    foundService.Stop();
                    _logger.LogInformation(Constants.LogEvent_Console, @"Stopbefehl gesetzt...");
                    foundService.WaitForStatus(ServiceControllerStatus.Stopped);
                    _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wurde beendet!");
                }
                else
                {
                    _logger.LogInformation(Constants.LogEvent_Console, @"Dienst läuft nicht.");
                }

                _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wird gestartet...");
                foundService.Start();
                _logger.LogInformation(Constants.LogEvent_Console, @"Startbefehl gesetzt...");
                foundService.WaitForStatus(ServiceControllerStatus.Running);
                _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wurde gestartet!");
            }
            else
            {
                _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wurde nicht gefunden!");
            }
        }
        catch (Exception ex)
        {
            _logger.LogInformation(Constants.LogEvent_Out, ex.ToString());
        }
    }
}
