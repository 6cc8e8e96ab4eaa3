/*
 * Installs the program as a Windows service and then sets its startup type and dependencies.
 * Installation is skipped when a service of that name already exists. Failures in either step are
 * logged rather than thrown.
 */
using JALRINIX.DataService;
using Microsoft.Extensions.Logging;
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/install")]
    internal class InstallCommand : ICommand
    {
        private ILogger _logger;

        public InstallCommand(ILogger logger)
        {
            _logger = logger;
        }

        public bool Execute(string[] args)
        {
            // SetServiceMode runs even when installation was skipped or failed, so an existing
            // service still gets its startup settings.
            DoInstall(args);
            SetServiceMode();
            return false;
        }

        private void DoInstall(string[] args)
        {
            try
            {
                string[] insSettings = null;
                // With at least three arguments, args[1] and args[2] are passed as the service
                // account user name and password. Otherwise the service is installed with
                // /LOCAL=TRUE. The empty /LogFile= value is passed through to the installer
                // unchanged.
                if (args.Length >= 3)
                {
                    insSettings = new[]{
                        "/LogFile=",
                        "/username=" + args[1],
                        "/password=" + args[2],
                        Constants.BaseDir + "\\JALRINIX.DataService.exe"};
                }
                else
                {
                    insSettings = new[] { "/LogFile=", "/LOCAL=TRUE", Constants.BaseDir + "\\JALRINIX.DataService.exe" };
                }

                // The service is looked up by exact, case-sensitive name comparison.
                if (ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault() == null)
                {
                    _logger.LogInformation("Dienst wird installiert...");
                    ManagedInstallerClass.InstallHelper(insSettings);
                    _logger.LogInformation("Installationsvorgang des Dienstes beendet");
                }
                else
                {
                    _logger.LogError("Dienst ist bereits im Dienstmanager gelistet und wird daher nicht erneut installiert!");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Installieren des Dienstes");
            }
        }

        private void SetServiceMode()
        {
            // The service list is queried again, so a service installed by DoInstall just before
            // is found here.
            if (ServiceController.GetServices().Where(n => n.ServiceName == "JALRINIX.DataService").FirstOrDefault() != null)
            {
                try
                {
                    SVCInstaller.SetStartupTypeAndDependencies();
                    _logger.LogInformation(Constants.LogEvent_Out, "ServiceMode gesetzt!");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Ändern des Startmodus");
                }
            }
            else
            {
                _logger.LogInformation(Constants.LogEvent_Out, "Der Dienst ist nicht im Dienstmanager gelistet und kann daher nicht geändert werden!");
            }
        }
    }
}
