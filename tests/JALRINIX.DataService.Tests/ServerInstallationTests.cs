using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.DataService.DAL.DBM;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// A server-mode installation set up with the README's steps: the registry values in values.xml
    /// under MONO_REGISTRY_PATH, the catalogs built by /createtables and the settings row by /reset;
    /// every folder of its own.
    /// </summary>
    public class ServerInstallation
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "JALRINIX.DataService.Tests.Installation." + Guid.NewGuid().ToString("N"));

        public ServerInstallation()
        {
            Directory.CreateDirectory(RegistryKeyFolder);
            File.WriteAllText(Path.Combine(RegistryKeyFolder, "values.xml"),
                "<values>\n" +
                "<value name=\"SetupTypeServer\" type=\"int\">1</value>\n" +
                "<value name=\"SetupTypeClient\" type=\"int\">0</value>\n" +
                "<value name=\"SetupTypeSingle\" type=\"int\">0</value>\n" +
                "<value name=\"ReleaseChannel\" type=\"string\">Prod</value>\n" +
                $"<value name=\"InstallationFolder\" type=\"string\">{AppDomain.CurrentDomain.BaseDirectory}</value>\n" +
                "</values>\n");
            foreach (var command in new[] { "/createtables", "/reset" })
            {
                var (exitCode, output) = Run(command);
                Assert.True(exitCode == 0, output);
            }
        }

        public string DataFolder => Path.Combine(Folder, "db");

        public string RegistryKeyFolder => Path.Combine(Folder, "registry", "LocalMachine", "software", "example vendor", "example suite");

        /// <summary>Starts the data service's exe, optionally under a wrapper (xvfb-run) and in a time zone.</summary>
        public Process Start(string wrapper, string timeZone, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe");
            var command = (wrapper == null ? "" : wrapper + " ") + "mono \"" + exe + "\" " + string.Join(" ", args);
            var startInfo = new ProcessStartInfo(command.Substring(0, command.IndexOf(' ')), command.Substring(command.IndexOf(' ') + 1))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            startInfo.EnvironmentVariables["SQLSERVER_STANDIN_DATA"] = DataFolder;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (timeZone != null)
            {
                startInfo.EnvironmentVariables["TZ"] = timeZone;
            }
            var process = Process.Start(startInfo);
            process.StandardInput.Close();
            return process;
        }

        public (int ExitCode, string Output) Run(params string[] args) => RunIn(null, null, args);

        public (int ExitCode, string Output) RunIn(string wrapper, string timeZone, params string[] args)
        {
            using (var process = Start(wrapper, timeZone, args))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        /// <summary>One SQL statement on the data catalog, through the SQL Server stand-in.</summary>
        public object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", DataFolder);
            using (var cn = new SqlConnection($@"Data Source=(localdb)\JALRINIX;Initial Catalog={Consts.DB_NAME_HD};Integrated Security=True"))
            {
                cn.Open();
                using (var cmd = new SqlCommand(sql, cn))
                {
                    foreach (var (name, value) in parameters)
                    {
                        cmd.Parameters.AddWithValue(name, value);
                    }
                    return cmd.ExecuteScalar();
                }
            }
        }
    }

    /// <summary>
    /// The installation with the data service running in service mode; its output is collected.
    /// </summary>
    public sealed class RunningServer : ServerInstallation, IDisposable
    {
        private readonly StringBuilder _output = new StringBuilder();
        private readonly Process _service;

        public RunningServer()
        {
            _service = Start(null, null);
            _service.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _service.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _service.BeginOutputReadLine();
            _service.BeginErrorReadLine();
            WaitFor("WCF-Dienste auf");
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public void WaitFor(string text)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            while (!Output.Contains(text))
            {
                Assert.True(DateTime.UtcNow < until && !_service.HasExited, "'" + text + "' not seen:\n" + Output);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            if (!_service.HasExited)
            {
                _service.Kill();
            }
            _service.WaitForExit();
            _service.Dispose();
        }
    }

    [Collection("DataService port")]
    public class ServerInstallationCommandTests : IClassFixture<ServerInstallation>
    {
        private readonly ServerInstallation _installation;

        public ServerInstallationCommandTests(ServerInstallation installation) => _installation = installation;

        [Fact]
        public void GetSap_with_dates_runs_the_delivery_sync_although_the_SAP_flag_is_off()
        {
            var (exitCode, output) = _installation.Run("/getsap", "2026-12-01", "2026-12-02", "a");

            Assert.True(exitCode == 0, output);
            // The settings the command overrode reached the job: it got past the flag to the IDF.
            Assert.Contains("Task 'SyncOblezaDeliveries' => JobResult Status = Fehler - Einstellungen WebserviceIDF ist nicht gesetzt.", output);
        }

        [Fact]
        public void ClearOldSessions_deletes_an_agenda_entry_done_more_than_a_year_ago()
        {
            var old = new DateTime(2000, 1, 3);
            _installation.Sql("DELETE FROM SyncState WHERE Typ = @t", ("@t", (int)SyncStatePoco.SyncTypeEnum.ClearOldSessions));
            _installation.Sql("INSERT INTO SyncState (Typ, DatumErfolgreich) VALUES (@t, @d)", ("@t", (int)SyncStatePoco.SyncTypeEnum.ClearOldSessions), ("@d", old));
            _installation.Sql("INSERT INTO Agenda (Datum, Aufgabe, Status, Art, ErledigtAm) VALUES (@d, 'ClearOldSessions', 1, 0, @d)", ("@d", old));
            // The job runs only outside 07:00-20:00 local time: a time zone in which it is 02:00 now.
            var (exitCode, output) = _installation.RunIn(null, DataServicePortCollection.TimeZoneWhereItIs(2), "/clearoldsessions");

            Assert.True(exitCode == 0, output);
            Assert.Contains("Task 'ClearOldSessions' => JobResult Status = OK", output);
            Assert.Equal(0, Convert.ToInt32(_installation.Sql("SELECT COUNT(*) FROM Agenda WHERE Aufgabe = 'ClearOldSessions'")));
        }

        [Fact]
        public void IsUserInDBActive_ignores_the_own_hosts_clients_but_not_those_of_a_host_whose_name_starts_alike()
        {
            _installation.Sql("DELETE FROM ClientAliveSystem");
            _installation.Sql("exec spClientAliveSystem_GetId 'a', 'PC1_11', 0, 0");
            Fixwerte.SetConnStr($@"Data Source=(localdb)\JALRINIX;Initial Catalog={Consts.DB_NAME_HD};Integrated Security=True");

            Assert.False(DB.IsUserInDBActive(false, "PC1"));
            _installation.Sql("exec spClientAliveSystem_GetId 'b', 'PC10_22', 0, 0");
            Assert.True(DB.IsUserInDBActive(false, "PC1"));
        }

        [Fact]
        public void DropDBTables_with_the_clients_catalog_name_drops_the_tables_the_programs_use()
        {
            try
            {
                var (exitCode, output) = _installation.Run("/dropdbtables", Consts.DB_NAME_HD);

                Assert.True(exitCode == 0, output);
                Assert.Equal(0, Convert.ToInt32(_installation.Sql("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'Einstellungen'")));
            }
            finally
            {
                // /reset builds the tables and the settings row again for the other tests.
                Assert.Equal(0, _installation.Run("/reset").ExitCode);
            }
        }

        [Fact]
        public void DropDBTables_with_a_missing_catalog_reports_it_and_makes_no_catalog()
        {
            var (exitCode, output) = _installation.Run("/dropdbtables", "HD");

            Assert.True(exitCode != 0, output);
            Assert.Contains("Database 'HD' does not exist.", output);
            Assert.False(File.Exists(Path.Combine(_installation.DataFolder, "HD.mdf")));
        }

        [Fact]
        public void ShowUpdateUI_keeps_its_window_open()
        {
            var (exitCode, output) = _installation.RunIn("xvfb-run -a timeout 5", null, "/showupdateui");

            // 124: still running when timeout ended it.
            Assert.True(exitCode == 124, output);
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Collection("DataService port")]
    public class RunningServerTests : IClassFixture<RunningServer>
    {
        private readonly RunningServer _server;

        public RunningServerTests(RunningServer server) => _server = server;

        [Fact]
        public void Loop_runs_the_sync_jobs_which_report_their_flags_off()
        {
            _server.WaitFor("Task 'SyncOblezaDocuments' => JobResult Status = Sync (SAP Webservice-Abruf) deaktiviert");
            Assert.Contains("Task 'SyncWareneingaenge' => JobResult Status = Sync (ERP Webservice-Abruf) deaktiviert", _server.Output);
            Assert.Contains("SyncRetourenPush nicht ausgef", _server.Output);
        }

        [Fact]
        public void ChangeReleaseChannel_writes_the_channel_through_the_service()
        {
            var (exitCode, output) = _server.Run("/changereleasechannel", "Test");

            Assert.True(exitCode == 0, output);
            Assert.Contains("type=\"string\">Test</value>", File.ReadAllText(Path.Combine(_server.RegistryKeyFolder, "values.xml")));
        }

        [Fact]
        public void Command_ending_with_exit_code_0_logs_no_exception()
        {
            var (exitCode, output) = _server.Run("/testsicherungsstrecke");

            Assert.True(exitCode == 0, output);
            Assert.DoesNotContain("CommandException", output);
        }
    }
}
