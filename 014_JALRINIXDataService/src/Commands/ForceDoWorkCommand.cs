/*
 * Maps four command-line switches onto calls of an admin service client that each command receives
 * through its constructor. Each Execute ignores its arguments and makes one service call, except
 * the ten-call variant, which repeats the same request in a loop. The return value differs per
 * class: false for both ForceDoWork commands, and true for the other two. Only the update command
 * reacts to a failed result, by showing a message box and then throwing.
 */
using System;
using System.Windows.Forms;
using JALRINIX.Clients.SyncService;

namespace JALRINIX.DataService.Commands
{
    [Command("/forcedowork10")]
    class ForceDoWork10Command : ICommand
    {
        private readonly IAdminServiceClient _adminService;

        public ForceDoWork10Command(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            // The calls run one after another on the same client, and an exception from any call
            // ends the loop and skips the remaining calls.
            for (int i = 0; i < 10; i++)
                _adminService.ForceDoWork();
            return false;
        }
    }


    [Command("/forcedowork")]
    class ForceDoWorkCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;
        
        public ForceDoWorkCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _adminService.ForceDoWork();
            return false;
        }
    }

    [Command("/forcegetupdate")]
    class ForceGetUpdateCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;
        
        public ForceGetUpdateCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            _adminService.ForceGetUpdate();
            return true;
        }
    }
    
        
    [Command("/forceupdate")]
    class ForceUpdateCommand : ICommand
    {
        private readonly IAdminServiceClient _adminService;
        
        public ForceUpdateCommand(IAdminServiceClient adminService)
        {
            _adminService = adminService;
        }

        public bool Execute(string[] args)
        {
            // The session id of the running process is passed to the service, and a false result
            // leads to the error path below.
            bool manualUpdate = _adminService.ForceUpdate(System.Diagnostics.Process.GetCurrentProcess().SessionId);
            if (!manualUpdate)
            {
                // The dialog blocks until the user dismisses it, and only then is CommandException
                // with code 50 thrown.
                MessageBox.Show("Fehler beim Update: Es ist keine aktuellere Version verfügbar! Bitte wenden Sie sich an den Kundendienst!", "Obleza Digital Datendienst", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                throw new CommandException(50, "Fehler beim Update: Es ist keine aktuellere Version verfügbar!");
            }

            return true;
        }
    }
}
