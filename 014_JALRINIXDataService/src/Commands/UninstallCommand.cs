/*
 * Uninstalls the JALRINIX.DataService Windows service through the InstallUtil machinery, but only
 * when a service with that exact name is registered. The executable is taken from
 * Constants.BaseDir. Failures and the not-registered case are only logged, and Execute returns
 * false.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands
{
    [Command("/uninstall")]
    internal class UninstallCommand : ICommand
    {
        private ILogger _logger;
        public UninstallCommand(ILogger logger)
        {
            _logger = logger;
        }

        public bool Execute(string[] args)
        {
            DoUnInstall();
            return false;
        }

        /// <summary>
        /// Deinstallationsvorgang des Windowsdienstes
        /// </summary>
        private void DoUnInstall()
        {
            try
            {
                // The same exact, case-sensitive name lookup as the other service commands. An
                // unregistered service gives a warning instead of an uninstall attempt.
                if (ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault() != null)
                {
                    // /u selects uninstall. /LogFile= with an empty value keeps the installer from
                    // writing a log file. The last entry is the full path of the service
                    // executable to remove.
                    string[] installParms = { "/LogFile=", "/u", $"{Constants.BaseDir}\\JALRINIX.DataService.exe" };
                    _logger.LogInformation("Dienst wird deinstalliert...");
                    ManagedInstallerClass.InstallHelper(installParms);
                    _logger.LogInformation("Deinstallationsvorgang des Dienstes beendet");
                }
                else
                {
                    _logger.LogWarning("Der Dienst ist nicht mehr im Dienstmanager gelistet und kann daher nicht deinstalliert werden!");
                }

            }
            catch (Exception ex)
            {
                // Installer exceptions are logged and swallowed.
                _logger.LogError(exception: ex, message: "Fehler beim Deinstallieren des Dienstes");
            }

        }
    }
}
