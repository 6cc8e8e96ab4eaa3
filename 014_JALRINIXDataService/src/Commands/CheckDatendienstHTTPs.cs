/*
 * Runs the scheduler's HTTPS check once under either the --checkddhttps or the /checkddhttps
 * switch, then logs a completion line. Arguments are ignored and Execute returns false.
 */
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("--checkddhttps", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    [Command("/checkddhttps", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class CheckDatendienstHTTPs : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        public CheckDatendienstHTTPs(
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
            _hdJobScheduler.CheckForDatendienstHTTPs();
            _logger.LogInformation("\n---> CheckDatendienstHTTPs abgeschlossen");
            return false;
        }
    }
}
