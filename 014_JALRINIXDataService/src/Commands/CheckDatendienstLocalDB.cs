/*
 * Runs the scheduler's local-database check once under either the --checkddlocal or the
 * /checkddlocal switch, then logs a completion line. Arguments are ignored and Execute returns
 * false.
 */
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("--checkddlocal", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    [Command("/checkddlocal", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class CheckDatendienstLocalDB : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        public CheckDatendienstLocalDB(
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
            _hdJobScheduler.CheckForDatendienstInLocalDB();
            _logger.LogInformation("\n---> CheckDatendienstLocalDB abgeschlossen");
            return false;
        }
    }
}
