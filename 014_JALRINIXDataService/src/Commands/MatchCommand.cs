/*
 * Runs only the matching step of the job scheduler, without syncing any SAP data first.
 */
using JALRINIX.DataService.Jobs;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/match")]
    class MatchCommand : ICommand
    {
        private readonly IJobScheduler _hdJobScheduler;

        public MatchCommand(IJobScheduler hdJobScheduler)
        {
            _hdJobScheduler = hdJobScheduler;
        }

        public bool Execute(string[] args)
        {
            _hdJobScheduler.PerformMatching();
            return false;
        }
    }
}
