/*
 * Triggers AutoFreigabeSonstige once from the command line, under either of the two registered
 * switches. With --force it goes through the admin service client, otherwise through the local job
 * scheduler, and then logs which call completed.
 */
using System.Linq;
using JALRINIX.Clients.SyncService;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/autofreigabesonstige")]
    [Command("--autofreigabesonstige")]
    internal class AutoFreigabeSonstigeCommand : ICommand
    {
        private readonly ILogger _logger;
        private readonly IJobScheduler _hdJobScheduler;
        private readonly IAdminServiceClient _adminService;

        public AutoFreigabeSonstigeCommand(ILogger logger, IJobScheduler hdJobScheduler, IAdminServiceClient adminService)
        {
            _logger = logger;
            _hdJobScheduler = hdJobScheduler;
            _adminService = adminService;
        }
        
        public bool Execute(string[] args)
        {
            // Contains compares whole arguments with case-sensitive equality, so "--Force" or
            // "--force=1" take the scheduler path.
            if (args.Contains("--force"))
            {
                _adminService.ForceAutoFreigabeSonstige();
                _logger.LogInformation("\n---> ForceAutoFreigabeSonstige abgeschlossen");
            }
            else
            {
                _hdJobScheduler.AutoFreigabeSonstige();
                _logger.LogInformation("\n---> AutoFreigabeSonstige abgeschlossen");
            }
            
            // Returns false on both paths; exceptions from either call are not caught here.
            return false;
        }
    }
}
