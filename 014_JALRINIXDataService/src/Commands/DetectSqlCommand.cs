/*
 * Asks the admin service client to look for SQL Server and logs the returned text. A progress line
 * goes out first under the Console event; the result is logged without an event id.
 */
using JALRINIX.Clients.SyncService;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/detectsql", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class DetectSqlCommand : ICommand
    {
        private readonly ILogger _logger;
        private readonly IAdminServiceClient _adminService;

        public DetectSqlCommand(
            ILogger logger,
            IAdminServiceClient adminService)
        {
            _logger = logger;
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _logger.LogInformation(Constants.LogEvent_Console, "Kontaktiere Dienst...");
            var ret = _adminService.FindSQL();

            _logger.LogInformation(ret);
            return false;
        }

    }
}
