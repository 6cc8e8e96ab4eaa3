/*
 * Forwards /listsql to IAdminServiceClient.ListSQL and returns false.
 */
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/listsql")]
    class ListSqlCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public ListSqlCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _adminService.ListSQL();            
            return false;
        }
    }
}
