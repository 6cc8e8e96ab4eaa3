// Stand-in for the Windows Service Control Manager (see ServiceFolder.cs): installutil's
// ManagedInstallerClass.InstallHelper. It runs the [RunInstaller(true)] installers of the assembly
// given ("/u" uninstalls; "/name=value" options reach the installers' Context as name -> value, "/name"
// as name -> ""), then registers in ServiceFolder, or removes from it, each ServiceInstaller's service
// with the process installer's account. As .NET's Installer, OnBeforeInstall and OnAfterInstall (or
// OnBeforeUninstall and OnAfterUninstall) run before and after that; Mono's Installer calls neither.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using ServiceControlStandIn;

namespace System.Configuration.Install
{
    public static class ManagedInstallerClass
    {
        public static void InstallHelper(string[] args)
        {
            bool uninstall = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase) || a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase));
            string[] options = args.Where(IsOption).ToArray();
            string path = args.LastOrDefault(a => !IsOption(a));
            if (path == null) throw new ArgumentException("Es wurde keine Assembly angegeben.");
            if (!File.Exists(path) && File.Exists(path.Replace('\\', '/'))) path = path.Replace('\\', '/');
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && string.Equals(a.Location, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                ?? Assembly.LoadFrom(path);

            foreach (Type type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
            {
                var installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext();
                foreach (string option in options)
                {
                    int eq = option.IndexOf('=');
                    installer.Context.Parameters[eq < 0 ? option.Substring(1) : option.Substring(1, eq - 1)] = eq < 0 ? "" : option.Substring(eq + 1);
                }
                var all = Flatten(installer).ToList();
                var process = all.OfType<ServiceProcessInstaller>().FirstOrDefault();
                if (uninstall)
                {
                    Call(installer, "OnBeforeUninstall", null);
                    installer.Uninstall(null);
                    foreach (var service in all.OfType<ServiceInstaller>()) ServiceFolder.Uninstall(service.ServiceName);
                    Call(installer, "OnAfterUninstall", null);
                    continue;
                }
                var state = new Hashtable();
                Call(installer, "OnBeforeInstall", state);
                installer.Install(state);
                foreach (var service in all.OfType<ServiceInstaller>())
                {
                    ServiceFolder.Install(service.ServiceName, new Dictionary<string, string>
                    {
                        ["DisplayName"] = service.DisplayName,
                        ["ImagePath"] = "\"" + assembly.Location + "\"",
                        ["StartType"] = service.StartType.ToString(),
                        ["DependsOn"] = string.Join(",", service.ServicesDependedOn ?? new string[0]),
                        ["Account"] = process?.Account.ToString() ?? "",
                        ["UserName"] = process?.Username ?? "",
                    });
                }
                Call(installer, "OnAfterInstall", state);
            }
        }

        static void Call(Installer installer, string method, IDictionary state) =>
            typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });

        static bool IsOption(string arg) => Regex.IsMatch(arg, @"^[/-]\w+(=.*)?$");

        static IEnumerable<Installer> Flatten(Installer installer) => new[] { installer }.Concat(installer.Installers.Cast<Installer>().SelectMany(Flatten));
    }
}
