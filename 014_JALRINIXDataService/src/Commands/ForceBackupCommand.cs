/*
 * Requests a backup from the admin service client in a single call, ignoring any arguments and
 * returning false. Unlike BackupDatenDBCommand, it runs no local SQL or service checks.
 */
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command("/forcebackup", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class ForceBackupCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public ForceBackupCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _adminService.ForceBackup();
            return false;
        }
    }
}
