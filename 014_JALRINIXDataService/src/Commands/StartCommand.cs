/*
 * Handles /start by starting the data service only when its status is Stopped, then waiting
 * without a timeout until it runs. Any other status, a missing service or a caught exception only
 * logs and yields false. Execute turns a successful start into a CommandException carrying
 * EXITCODE_SERVICE_STARTED, so true is returned only when nothing was started.
 */
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands;

[Command(@"/start")]
internal class StartCommand : ICommand
{
    private readonly ILogger _logger;

    public StartCommand(ILogger logger)
    {
        _logger = logger;
    }

    public bool Execute(string[] args)
    {
        if (ExecuteInternal())
        {
            // A successful start is reported through this exception's exit code, not through the
            // return value.
            throw new CommandException(Constants.EXITCODE_SERVICE_STARTED);
        }

        return true;
    }

    private bool ExecuteInternal()
    {
        try
        {
            var foundService =
                ServiceController.GetServices().Where(n => n.ServiceName == @"JALRINIX.DataService")
                    .FirstOrDefault();

            if (foundService != null)
            {
                // Only Stopped qualifies; StartPending or Running, for example, fall through to
                // the status message and false.
                if (foundService.Status == ServiceControllerStatus.Stopped)
                {
                    _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wird gestartet...");
                    foundService.Start();
                    _logger.LogInformation(Constants.LogEvent_Console, @"Startbefehl gesetzt...");
                    foundService.WaitForStatus(ServiceControllerStatus.Running);
                    _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wurde gestartet!");
                    return true;
                }

                _logger.LogInformation(
                    Constants.LogEvent_Console, 
                    $"Dienst kann nicht gestartet werden. Der Status lautet: {foundService.Status}");
                return false;
            }

            _logger.LogInformation(Constants.LogEvent_Console, @"Dienst wurde nicht gefunden!");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Fehler beim Starten des Dienstes");
            return false;
        }
    }
}
