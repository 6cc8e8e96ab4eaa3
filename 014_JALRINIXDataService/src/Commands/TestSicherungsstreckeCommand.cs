/*
 * Asks the admin service to test the backup route and reports the outcome only by throwing
 * CommandException on every path, success included. The exception carries an exit code that
 * distinguishes success, a reported failure and no answer.
 */
using System;
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command("/testsicherungsstrecke")]
    internal class TestSicherungsstreckeCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;
        public TestSicherungsstreckeCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            
            try
            {
                var retBesonders = _adminService.TestSicherungsstrecke();
                // Item1 true means success. Even then a CommandException with the OK code is
                // thrown, so Execute never returns normally.
                if (retBesonders.Item1 == true)
                { //success
                    throw new CommandException(Consts.EXITCODE_SICHERUNGSSTRECKETEST_OK);
                }else
                {
                    throw new CommandException(Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR2 + retBesonders.Item2);
                }
            }
            catch (CommandException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other exception, for example failing to reach the service, maps to the ERROR
                // code plus a message.
                throw new CommandException(
                        Consts.EXITCODE_SICHERUNGSSTRECKETEST_ERROR, 
                        "Keine Antwort erhalten! Dienst nicht gestartet?"
                    );
            }
        }
    }
}
