// Stand-in for the Windows Service Control Manager: the installed services of this machine.
// Each service installed with ManagedInstallerClass is a file <folder>/<ServiceName>.service (lines
// Key=Value: DisplayName, ImagePath, StartType, DependsOn, Account, UserName); a started service is
// its program running in the background (a .exe under Mono through the runtime), its process id in
// <ServiceName>.pid and its console output (of the last start) in <ServiceName>.log; stopping ends
// the program (SIGTERM, after 60 s SIGKILL). The SQL Server instances are those whose key
// Software\Microsoft\Microsoft SQL Server\MSSQL<version>.<instance> the registry holds (their setup);
// each is the service MSSQL$<INSTANCE>, running unless <folder>/MSSQL$<INSTANCE>.stopped exists.
// The folder is the environment variable SERVICECONTROL_STANDIN_FOLDER, else the appSettings key
// ServiceControlStandIn.Folder, else the folder ServiceControlStandIn beside the program.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ServiceControlStandIn
{
    internal static class ServiceFolder
    {
        public const string EnvironmentVariable = "SERVICECONTROL_STANDIN_FOLDER";
        public const string AppSettingsKey = "ServiceControlStandIn.Folder";
        const string SqlServerKey = @"Software\Microsoft\Microsoft SQL Server";

        static bool IsMono => Type.GetType("Mono.Runtime") != null;

        public static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (string.IsNullOrWhiteSpace(folder))
                {
                    try { folder = ConfigurationManager.AppSettings[AppSettingsKey]; }
                    catch (ConfigurationErrorsException) { folder = null; }
                }
                if (string.IsNullOrWhiteSpace(folder)) folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceControlStandIn");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string FileOf(string serviceName, string extension) => Path.Combine(Folder, serviceName + extension);

        /// <summary>The names of the installed services and of the SQL Server instances.</summary>
        public static List<string> ServiceNames()
        {
            var names = Directory.GetFiles(Folder, "*.service").Select(Path.GetFileNameWithoutExtension).ToList();
            names.AddRange(SqlServerInstances().Select(i => "MSSQL$" + i));
            return names.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        static IEnumerable<string> SqlServerInstances()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SqlServerKey))
            {
                if (key == null) return new string[0];
                return key.GetSubKeyNames().Select(n => Regex.Match(n, @"^MSSQL\d+(_\d+)?\.(.+)$", RegexOptions.IgnoreCase))
                    .Where(m => m.Success).Select(m => m.Groups[2].Value.ToUpperInvariant()).ToList();
            }
        }

        static bool IsSqlServer(string serviceName) => !File.Exists(FileOf(serviceName, ".service")) && serviceName.StartsWith("MSSQL$", StringComparison.OrdinalIgnoreCase);

        public static Dictionary<string, string> Read(string serviceName)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = FileOf(serviceName, ".service");
            if (!File.Exists(file)) return values;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return values;
        }

        public static bool IsInstalled(string serviceName) => File.Exists(FileOf(serviceName, ".service"));

        public static void Install(string serviceName, IDictionary<string, string> values)
        {
            if (IsInstalled(serviceName)) throw new InvalidOperationException($"Der angegebene Dienst ist bereits vorhanden: {serviceName}");
            Write(serviceName, values);
        }

        public static void Write(string serviceName, IDictionary<string, string> values) => File.WriteAllLines(FileOf(serviceName, ".service"), values.Select(v => v.Key + "=" + v.Value));

        public static void Uninstall(string serviceName)
        {
            if (!IsInstalled(serviceName)) throw new InvalidOperationException($"Der angegebene Dienst ist nicht installiert: {serviceName}");
            if (Status(serviceName) == ServiceControllerStatus.Running)
            {
                Stop(serviceName);
                while (Status(serviceName) != ServiceControllerStatus.Stopped) System.Threading.Thread.Sleep(250);
            }
            File.Delete(FileOf(serviceName, ".service"));
            File.Delete(FileOf(serviceName, ".pid"));
            File.Delete(FileOf(serviceName, ".log"));
        }

        public static ServiceControllerStatus Status(string serviceName)
        {
            if (IsSqlServer(serviceName))
                return File.Exists(FileOf(serviceName, ".stopped")) ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;
            return RunningProcess(serviceName) != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        /// <summary>The process id of the service's program while it runs (a reused id does not count).</summary>
        static int? RunningProcess(string serviceName)
        {
            string pidFile = FileOf(serviceName, ".pid");
            if (!File.Exists(pidFile) || !int.TryParse(File.ReadAllText(pidFile).Trim(), out int pid)) return null;
            string program = Path.GetFileName(Program(Read(serviceName)).Item1);
            bool alive;
            if (Directory.Exists("/proc"))
            {
                // (an empty command line: the process is just starting its program)
                try
                {
                    string commandLine = File.ReadAllText($"/proc/{pid}/cmdline");
                    alive = !File.ReadAllText($"/proc/{pid}/stat").Split(')').Last().TrimStart().StartsWith("Z") && (commandLine.Length == 0 || commandLine.Contains(program));
                }
                catch (IOException)
                {
                    alive = false;
                }
            }
            else
            {
                try { alive = !System.Diagnostics.Process.GetProcessById(pid).HasExited; }
                catch (ArgumentException) { alive = false; }
            }
            return alive ? pid : (int?)null;
        }

        /// <summary>The program and its arguments from ImagePath ("program" args).</summary>
        static Tuple<string, string> Program(IDictionary<string, string> values)
        {
            values.TryGetValue("ImagePath", out string image);
            image = (image ?? "").Trim();
            if (image.StartsWith("\""))
            {
                int end = image.IndexOf('"', 1);
                return Tuple.Create(image.Substring(1, end - 1), image.Substring(end + 1).Trim());
            }
            int space = image.IndexOf(' ');
            return space < 0 ? Tuple.Create(image, "") : Tuple.Create(image.Substring(0, space), image.Substring(space + 1).Trim());
        }

        static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        public static void Start(string serviceName)
        {
            if (Status(serviceName) == ServiceControllerStatus.Running) throw new InvalidOperationException($"Eine Instanz des Dienstes {serviceName} wird bereits ausgeführt.");
            if (IsSqlServer(serviceName))
            {
                File.Delete(FileOf(serviceName, ".stopped"));
                return;
            }
            var program = Program(Read(serviceName));
            if (!File.Exists(program.Item1)) throw new InvalidOperationException($"Der Dienst {serviceName} kann nicht gestartet werden: {program.Item1} fehlt.");
            ProcessStartInfo start;
            if (IsMono)
            {
                // in the background, detached from the caller's console: output to the log file
                string runtime = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                string command = (program.Item1.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Quote(runtime) + " " : "") + Quote(program.Item1) + " " + program.Item2;
                start = new ProcessStartInfo("/bin/sh", $"-c \"exec {command} > {Quote(FileOf(serviceName, ".log"))} 2>&1 < /dev/null\"");
            }
            else
            {
                start = new ProcessStartInfo(program.Item1, program.Item2) { CreateNoWindow = true };
            }
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(program.Item1));
            using (var process = System.Diagnostics.Process.Start(start))
            {
                File.WriteAllText(FileOf(serviceName, ".pid"), process.Id.ToString());
            }
        }

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int signal);

        public static void Stop(string serviceName)
        {
            if (Status(serviceName) != ServiceControllerStatus.Running) throw new InvalidOperationException($"Der Dienst {serviceName} wurde nicht gestartet.");
            if (IsSqlServer(serviceName))
            {
                File.WriteAllText(FileOf(serviceName, ".stopped"), DateTime.Now.ToString("s"));
                return;
            }
            int pid = RunningProcess(serviceName).Value;
            if (!IsMono)
            {
                System.Diagnostics.Process.GetProcessById(pid).Kill();
                return;
            }
            // the stop request: SIGTERM (Mono takes no Ctrl+C without a terminal, and a caller started
            // in the background hands its programs SIGINT ignored); after 60 s SIGKILL
            kill(pid, 15);
            for (int i = 0; i < 240 && RunningProcess(serviceName) == pid; i++) System.Threading.Thread.Sleep(250);
            if (RunningProcess(serviceName) == pid) kill(pid, 9);
        }
    }
}
