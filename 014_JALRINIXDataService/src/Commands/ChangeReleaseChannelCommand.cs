/*
 * Forwards a release-channel change to the admin service client, passing the second command-line
 * argument through unchanged.
 */
using JALRINIX.Clients.SyncService;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command("/changereleasechannel", dependencyNeeds: Command.DependencyNeedsEnum.InternWCF)]
    internal class ChangeReleaseChannelCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public ChangeReleaseChannelCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            // With fewer than two arguments this indexing throws IndexOutOfRangeException before
            // the service is called.
            _adminService.ChangeReleaseChannelCommand(args[1]);
            return false;
        }
    }
}
