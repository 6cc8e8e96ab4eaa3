using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using JALRINIX.Common;
using Microsoft.Data.Sqlite;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// A new installation as the README sets it up, in folders of its own: the SQL Server instance
    /// (its registry key with the data path, the stand-in's data folder), the catalogs from
    /// /createtables and /reset, the data service registered with /install; a network host with the
    /// share \\host\backup for the account backup/geheim. Commands run from a working folder that
    /// holds C:\Temp (Mono's path mapping).
    /// </summary>
    public sealed class InstalledDataService : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "JALRINIX.HostStandIn." + Guid.NewGuid().ToString("N"));
        public readonly string Host = "jalrinix-nas-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public string DataFolder => Path.Combine(Root, "db");
        public string ServiceFolder => Path.Combine(Root, "services");
        public string WorkFolder => Path.Combine(Root, "work");
        public string ShareFolder => Path.Combine(Root, "net", Host, "backup");
        public string BackupFolder => Path.Combine(Root, "backup");

        public InstalledDataService()
        {
            var sqlKey = Path.Combine(Root, "registry", "LocalMachine", "software", "microsoft", "microsoft sql server", "mssql16.hd", "mssqlserver");
            foreach (var folder in new[] { DataFolder, ServiceFolder, Path.Combine(WorkFolder, "C:", "Temp"), ShareFolder, BackupFolder, sqlKey })
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(Path.Combine(sqlKey, "values.xml"),
                $"<values>\n<value name=\"DefaultData\" type=\"string\">{DataFolder}</value>\n<value name=\"DefaultLog\" type=\"string\">{DataFolder}</value>\n</values>\n");
            File.WriteAllText(Path.Combine(Root, "net", Host, ".users"), "backup geheim\n");
            foreach (var command in new[] { "/createtables", "/reset", "/install" })
            {
                var (exitCode, output) = Run(command);
                Assert.True(exitCode == 0, output);
            }
        }

        public (int ExitCode, string Output) Run(params string[] args) => RunWithInput("", args);

        public (int ExitCode, string Output) RunWithInput(string input, params string[] args)
        {
            using (var process = Start(args))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        public Process Start(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            var startInfo = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = WorkFolder,
            };
            startInfo.EnvironmentVariables["SQLSERVER_STANDIN_DATA"] = DataFolder;
            startInfo.EnvironmentVariables["SERVICECONTROL_STANDIN_FOLDER"] = ServiceFolder;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            startInfo.EnvironmentVariables["NETSHARE_STANDIN_ROOT"] = Path.Combine(Root, "net");
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["PATH"] = AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(startInfo);
        }

        /// <summary>/start, then wait until the started service has opened its WCF services.</summary>
        public void StartService()
        {
            var (exitCode, output) = Run("/start");
            Assert.True(exitCode == 1, output);
            var log = Path.Combine(ServiceFolder, "JALRINIX.DataService.log");
            for (var i = 0; i < 240 && !(File.Exists(log) && ReadShared(log).Contains("WCF-Dienste auf")); i++)
            {
                Thread.Sleep(250);
            }
            Assert.Contains("WCF-Dienste auf", ReadShared(log));
        }

        private static string ReadShared(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public string Status() => Run("/status").Output;

        /// <summary>A statement on the data catalog's file, beside the programs.</summary>
        public object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(DataFolder, Consts.DB_NAME_HD + ".mdf"), Pooling = false, DefaultTimeout = 30 }.ToString()))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var (name, value) in parameters)
                    {
                        command.Parameters.AddWithValue(name, value);
                    }
                    return command.ExecuteScalar();
                }
            }
        }

        public void Dispose()
        {
            if (File.Exists(Path.Combine(ServiceFolder, "JALRINIX.DataService.pid")))
            {
                Run("/stop");
            }
            Directory.Delete(Root, true);
        }
    }

    [Collection("DataService port")]
    public class HostStandInTests : IClassFixture<InstalledDataService>
    {
        private const string Running = "Status des Dienstes JALRINIX.DataService: Running";
        private const string Stopped = "Status des Dienstes JALRINIX.DataService: Stopped";
        private readonly InstalledDataService _installation;

        public HostStandInTests(InstalledDataService installation) => _installation = installation;

        [Fact]
        public void Start_runs_the_service_in_the_background_until_stop()
        {
            Assert.Contains(Stopped, _installation.Status());

            _installation.StartService();
            Assert.Contains(Running, _installation.Status());

            var (exitCode, output) = _installation.Run("/stop");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Dienst wurde beendet!", output);
            Assert.Contains(Stopped, _installation.Status());
        }

        [Fact]
        public void Restart_and_restarts_stop_the_running_service_and_start_it_again()
        {
            _installation.StartService();

            var (exitCode, output) = _installation.Run("/restart");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Dienst wurde beendet!", output);
            Assert.Contains("Dienst wurde gestartet!", output);
            Assert.Contains(Running, _installation.Status());

            (exitCode, output) = _installation.Run("/restarts");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Dienst wurde beendet!", output);
            Assert.Contains("Startbefehl gesetzt...", output);
            Assert.Contains(Running, _installation.Status());

            _installation.Run("/stop");
            (exitCode, output) = _installation.Run("/starts");
            Assert.True(exitCode == 0, output);
            Assert.Contains(Running, _installation.Status());
            _installation.Run("/stop");
        }

        [Fact]
        public void Stopall_startall_and_uninstallrelated_switch_the_sql_server_and_the_data_service()
        {
            var (exitCode, output) = _installation.Run("/stopall");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Datenbank-Dienst beendet.", output);
            // a stopped SQL Server instance: the database commands refuse
            Assert.Equal(89000 & 0xFF, _installation.Run("/detachdb").ExitCode & 0xFF);

            (exitCode, output) = _installation.Run("/startall");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Starte Datenbank-Dienst...", output);
            Assert.Contains(Running, _installation.Status());

            (exitCode, output) = _installation.Run("/uninstallrelated");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Datenbank-Dienst beendet.", output);
            Assert.Contains("Starte Update-Dienst ...", output);
            Assert.Equal(89000 & 0xFF, _installation.Run("/detachdb").ExitCode & 0xFF);

            _installation.Run("/stop");
            _installation.Run("/startall");
            _installation.Run("/stop");
        }

        [Fact]
        public void Uninstall_removes_the_service_and_install_registers_it_again()
        {
            var (exitCode, output) = _installation.Run("/uninstall");
            Assert.True(exitCode == 0, output);
            Assert.Contains("Dienst wurde nicht gefunden!", _installation.Status());

            (exitCode, output) = _installation.Run("/install", "Apotheke", "Geheim");
            Assert.True(exitCode == 0, output);
            Assert.Contains(Stopped, _installation.Status());
            var registration = File.ReadAllText(Path.Combine(_installation.ServiceFolder, "JALRINIX.DataService.service"));
            Assert.Contains("Account=User", registration);
            Assert.Contains("UserName=Apotheke", registration);
        }

        [Fact]
        public void Restoredatendb_brings_back_the_backup_of_backupdatendb()
        {
            _installation.Sql("UPDATE Einstellungen SET ApothekenName = 'Vor der Sicherung'");
            var (exitCode, output) = _installation.Run("/backupdatendb");
            Assert.True(exitCode == 0, output);
            var backup = Directory.GetFiles(Path.Combine(_installation.WorkFolder, "C:", "Temp"), Consts.DB_NAME_HD + "_Backup_*.bak").Single();

            _installation.Sql("UPDATE Einstellungen SET ApothekenName = 'Nach der Sicherung'");
            // a server installation: the program's registry key, whose ReleaseChannel the restore writes
            var key = Directory.CreateDirectory(Path.Combine(_installation.Root, "registry", "LocalMachine", "software", "example vendor", "example suite"));
            File.WriteAllText(Path.Combine(key.FullName, "values.xml"), "<values>\n<value name=\"ReleaseChannel\" type=\"string\">Prod</value>\n</values>\n");
            (exitCode, output) = _installation.RunWithInput("\n", "/restoredatendb", backup);
            var status = _installation.Status();
            _installation.Run("/stop");
            key.Delete(true);

            Assert.True(exitCode == 0, output);
            Assert.Contains("Alle Operationen erfolgreich abgeschlossen!", output);
            Assert.Contains(Running, status);
            Assert.Equal("Vor der Sicherung", _installation.Sql("SELECT ApothekenName FROM Einstellungen"));
            File.Delete(backup);
        }

        [Fact]
        public void Restoredb_restores_the_backups_put_into_its_restore_folder()
        {
            _installation.Sql("UPDATE Einstellungen SET Strasse = 'Vor der Sicherung'");
            var (exitCode, output) = _installation.Run("/backupdatendb");
            Assert.True(exitCode == 0, output);
            var backup = Directory.GetFiles(Path.Combine(_installation.WorkFolder, "C:", "Temp"), Consts.DB_NAME_HD + "_Backup_*.bak").Max();
            _installation.Sql("UPDATE Einstellungen SET Strasse = 'Nach der Sicherung'");

            using (var process = _installation.Start("/restoredb"))
            {
                var error = process.StandardError.ReadToEndAsync();
                var read = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.WriteLine();
                process.StandardInput.Flush();
                string restore = null;
                for (var i = 0; i < 240 && restore == null; i++)
                {
                    Thread.Sleep(250);
                    restore = Directory.GetDirectories(_installation.DataFolder, "restore_*").FirstOrDefault();
                }
                Assert.NotNull(restore);
                File.Copy(backup, Path.Combine(restore, Consts.DB_NAME_HD + "_at_20260101120000.bak"));
                process.StandardInput.WriteLine();
                process.StandardInput.Close();
                process.WaitForExit();
                _installation.Run("/stop");
                Assert.True(process.ExitCode == 0, read.Result + error.Result);
            }
            Assert.Equal("Vor der Sicherung", _installation.Sql("SELECT Strasse FROM Einstellungen"));
            File.Delete(backup);
        }

        [Fact]
        public void Detachdb_then_attachdb_keeps_the_data_and_listdbs_lists_the_catalogs()
        {
            _installation.Sql("UPDATE Einstellungen SET Ort = 'Vor dem Trennen'");
            var (exitCode, output) = _installation.RunWithInput("j\n", "/detachdb");
            Assert.True(exitCode == 0, output);
            Assert.DoesNotContain("DB: " + Consts.DB_NAME_HD, _installation.Run("/listdbs").Output);

            (exitCode, output) = _installation.RunWithInput("\n", "/attachdb");
            _installation.Run("/stop");
            Assert.True(exitCode == 0, output);

            (exitCode, output) = _installation.Run("/listdbs");
            Assert.True(exitCode == 0, output);
            Assert.Contains("DB: " + Consts.DB_NAME_HD + Environment.NewLine, output);
            Assert.Contains(Path.Combine(_installation.DataFolder, Consts.DB_NAME_HD_Upd + ".mdf"), output);
            Assert.Equal("Vor dem Trennen", _installation.Sql("SELECT Ort FROM Einstellungen"));
        }

        [Fact]
        public void Setsqlpath_sets_the_data_path_of_the_instance()
        {
            var other = Path.Combine(_installation.Root, "anderer Pfad");
            var (exitCode, output) = _installation.Run("/setsqlpath", other);
            Assert.True(exitCode == 0, output);

            (exitCode, output) = _installation.Run("/setsqlpath", _installation.DataFolder);
            Assert.True(exitCode == 0, output);
            Assert.Contains("Datenpfad:" + Environment.NewLine + other, string.Join(Environment.NewLine, output.Split('\n').Select(l => l.Substring(l.IndexOf(']') + 1).Trim())));
        }

        private void SetBackupRoute(string path, string user)
        {
            string password;
            using (var rijndael = new RijndaelHelper(new byte[32], new byte[16]))
            {
                password = rijndael.Encrypt("geheim");
            }
            _installation.Sql("UPDATE Einstellungen SET BackupPath = $p, BackupTime = '2000-01-01 02:00:00.000', BackupGenerations = 3, SicherungsstreckeAktiv = 1, SicherungsstreckePfad = $s, SicherungsstreckeBenutzer = $u, SicherungsstreckeKennwort = $k",
                ("$p", _installation.BackupFolder), ("$s", path), ("$u", user), ("$k", password));
        }

        [Fact]
        public void Forcebackup_through_the_running_service_backs_up_and_copies_to_the_share()
        {
            SetBackupRoute(@"\\" + _installation.Host + @"\backup", "backup");
            _installation.StartService();
            try
            {
                var (exitCode, output) = _installation.Run("/forcebackup");
                Assert.True(exitCode == 0, output);
            }
            finally
            {
                _installation.Run("/stop");
            }

            var backup = Path.GetFileName(Directory.GetFiles(_installation.BackupFolder, Consts.DB_NAME_HD + "_at_*.bak").Single());
            Assert.True(File.Exists(Path.Combine(_installation.ShareFolder, backup)), backup);
            Assert.False(Directory.Exists("/" + _installation.Host));
        }

        [Fact]
        public void Testsicherungsstrecke_through_the_running_service_copies_to_the_share_or_reports_the_unreachable_route()
        {
            _installation.StartService();
            try
            {
                SetBackupRoute(@"\\" + _installation.Host + @"\backup", @"WORKGROUP\backup");
                var (exitCode, output) = _installation.Run("/testsicherungsstrecke");
                Assert.True(exitCode == 0, output);

                SetBackupRoute(@"\\" + _installation.Host + "-fehlt\\backup", "");
                (exitCode, output) = _installation.Run("/testsicherungsstrecke");
                Assert.True(exitCode == 103, output);
                Assert.Contains(Running, _installation.Status());
            }
            finally
            {
                _installation.Run("/stop");
            }
        }
    }
}
