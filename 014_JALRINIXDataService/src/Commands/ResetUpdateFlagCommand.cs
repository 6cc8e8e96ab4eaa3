/*
 * Handles the /resetupdflag console command by asking the injected admin service client to reset
 * its update flag, then returns false.
 */
using JALRINIX.Clients.SyncService;
using JALRINIX.Contracts.SyncService.Service;

namespace JALRINIX.DataService.Commands;

[Command(@"/resetupdflag")]
internal class ResetUpdateFlagCommand : ICommand
{
    private readonly IAdminServiceClient _adminService;

    public ResetUpdateFlagCommand(IAdminServiceClient adminService)
    {
        _adminService = adminService;
    }

    public bool Execute(string[] args)
    {
        _adminService.ResetUpdFlag();
        return false;
    }
}
