/*
 * Runs the scheduler's ClearOldSessions job once under either the --clearoldsessions or the
 * /clearoldsessions switch, then logs a completion line. Arguments are ignored and Execute returns
 * false.
 */
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("--clearoldsessions", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    [Command("/clearoldsessions", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class ClearOldSessionsCommand : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        public ClearOldSessionsCommand(
            ILogger logger,
            IJobScheduler hdJobScheduler)
        {
            _logger = logger;
            _hdJobScheduler = hdJobScheduler;
        }

        public bool Execute(string[] args)
        {
            // The completion message is logged only after this call returns; an exception from the
            // scheduler skips it.
            _hdJobScheduler.ClearOldSessions();
            _logger.LogInformation("\n---> ClearOldSessions abgeschlossen");
            return false;

        }
    }
}
