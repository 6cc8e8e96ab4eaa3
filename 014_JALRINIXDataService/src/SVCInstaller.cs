using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace JALRINIX.DataService
{
    /// <summary>
    /// Installer that /install runs through ManagedInstallerClass: installs JALRINIX.DataService
    /// as Windows service, under LocalSystem or under the account given by /username and
    /// /password.
    /// </summary>
    [RunInstaller(true)]
    public class SVCInstaller : Installer
    {
        private readonly ServiceProcessInstaller _processInstaller;

        public SVCInstaller()
        {
            _processInstaller = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
            var serviceInstaller = new ServiceInstaller
            {
                ServiceName = DataServiceHost.SERVICENAME,
                DisplayName = DataServiceHost.SERVICENAME,
                StartType = ServiceStartMode.Automatic,
                ServicesDependedOn = new[] { "MSSQL$HD" },
            };
            Installers.Add(_processInstaller);
            Installers.Add(serviceInstaller);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            var username = Context.Parameters["username"];
            if (!string.IsNullOrEmpty(username))
            {
                _processInstaller.Account = ServiceAccount.User;
                _processInstaller.Username = username;
                _processInstaller.Password = Context.Parameters["password"];
            }
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Delayed automatic start, after the SQL Server instance of the program.
        /// </summary>
        public static void SetStartupTypeAndDependencies()
        {
            using (var process = Process.Start(new ProcessStartInfo("sc.exe", $"config {DataServiceHost.SERVICENAME} start= delayed-auto depend= MSSQL$HD")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            }))
            {
                process.WaitForExit();
            }
        }
    }
}
