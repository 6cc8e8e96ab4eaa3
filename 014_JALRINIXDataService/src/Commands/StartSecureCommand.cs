/*
 * Handles /starts, which tries repeatedly to bring the data service to Running and records the
 * outcome in the event log. Each attempt issues Start, then refreshes the status once per second
 * for up to 45 seconds, logging a dot per poll or an exclamation mark on success. Reaching Running
 * ends the loop and writes event 5001 with the remaining attempt count and that trail. A status
 * other than Stopped, a missing service or any exception is only logged, and Execute returns false
 * in every case.
 */
using System.ServiceProcess;
using JALRINIX.DataService.Modules.Legacy;

namespace JALRINIX.DataService.Commands;

[Command(@"/starts")]
internal class StartSecureCommand : ICommand
{
    private readonly ILogger _logger;

    public StartSecureCommand(ILogger logger)
    {
        _logger = logger;
    }

    public bool Execute(string[] args)
    {
        DoStartS();
        return false;
    }

    /// <summary>
    /// Starts JALRINIX.DataService with up to 50 attempts, each polling status for up to 45
    /// seconds.
    /// </summary>
    private void DoStartS()
    {
        try
        {
            var foundService =
                ServiceController
                    .GetServices()
                    .Where(n => n.ServiceName == @"JALRINIX.DataService").FirstOrDefault();

            if (foundService is not null)
            {
                if (foundService.Status == ServiceControllerStatus.Stopped)
                {
                    // The test num-- > 0 compares before decrementing, so 50 gives attempts with
                    // num running from 49 down to 0 inside the loop. The event text shows that
                    // remaining count: 49 after a success on the first attempt.
                    var num = 50;
                    while (num-- > 0)
                    {
                        _logger.LogInformation(Constants.LogEvent_Out, @"Dienst wird gestartet...");
                        foundService.Start();
                        _logger.LogInformation(Constants.LogEvent_Out, @"Startbefehl gesetzt...");
                        _logger.LogInformation(Constants.LogEvent_Out,
                            foundService.Status.ToString());
                        var text = "";
                        for (var i = 0; i < 45; i++)
                        {
                            Thread.Sleep(1000);
                            // Refresh is needed because ServiceController caches its status;
                            // without it each poll would keep reading the old value.
                            foundService.Refresh();
                            _logger.LogInformation(Constants.LogEvent_Out, @"Dienstart: ");
                            if (foundService.Status == ServiceControllerStatus.Running)
                            {
                                _logger.LogInformation(Constants.LogEvent_Out, @"!");
                                text += "!";
                                break;
                            }

                            _logger.LogInformation(Constants.LogEvent_Out, @".");
                            text += ".";
                        }

                        _logger.LogInformation(Constants.LogEvent_Out, "");
                        // The status is checked again after the poll loop; if 45 polls pass
                        // without Running, the next attempt issues Start again.
                        if (foundService.Status != ServiceControllerStatus.Running)
                        {
                            continue;
                        }

                        foundService.Refresh();
                        _logger.LogInformation(Constants.LogEvent_Out, @"Dienst läuft...");

                        QUAVABEXEventlog.WriteInfo(5001, @"Dienststart: " + num + "\r\n" + text);
                        break;
                    }
                }
                else
                {
                    _logger.LogInformation(
                        Constants.LogEvent_Out, 
                        $"Dienst kann nicht gestartet werden. Der Status lautet: {foundService.Status}");
                }
            }
            else
            {
                _logger.LogInformation(Constants.LogEvent_Out, @"Dienst wurde nicht gefunden!");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler beim Starten des Dienstes (/starts)");
        }
    }
}
