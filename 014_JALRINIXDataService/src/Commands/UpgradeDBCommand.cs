/*
 * Triggers a database upgrade through the admin service client. Nothing is caught, so any
 * exception from UpgradeDB propagates. Otherwise Execute returns false.
 */
using System.ServiceProcess;
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command("/upgradedb")]
    internal class UpgradeDBCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public UpgradeDBCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _adminService.UpgradeDB();
            return false;
        }
    }
}
