/*
 * Triggers DoWork on the admin service client once, ignores all arguments and returns false.
 */
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command("/dowork", dependencyNeeds: Command.DependencyNeedsEnum.Full)]
    internal class DoWorkCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public DoWorkCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;

        }

        public bool Execute(string[] args)
        {
            _adminService.DoWork();
            return false;
        }

    }
}
