using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Microsoft.Logging;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// A server-mode installation (the README's registry steps, its InstallationFolder the Import's folder) with the
    /// stand-in stubs/HttpServers on a free port and its sample data: the settings row and the Obleza wholesaler row
    /// point the data service at it, the appSetting UpdateServerUrl of its .config the update downloads.
    /// </summary>
    public sealed class OutsideServers : ServerInstallation, IDisposable
    {
        public readonly string Url;
        public readonly UnityContainer Daos = new UnityContainer();
        private readonly Process _servers;
        private readonly string _config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe.config");
        private readonly string _configText;

        public OutsideServers()
        {
            var repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "JALRINIX.sln")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            }
            var values = Path.Combine(RegistryKeyFolder, "values.xml");
            File.WriteAllText(values, File.ReadAllText(values).Replace(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(repo, "015_JALRINIXImport", "bin", "Debug")));

            var port = DataServicePortCollection.FreePort();
            Url = "http://localhost:" + port;
            var stub = Path.Combine(repo, "stubs", "HttpServers");
            _servers = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(stub, "bin", "Debug", "HttpServers.exe")}\" {port} \"{Path.Combine(stub, "data")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.Contains("listening", _servers.StandardOutput.ReadLine());
            _servers.StandardOutput.ReadToEndAsync();

            _configText = File.ReadAllText(_config);
            File.WriteAllText(_config, _configText.Replace("</appSettings>", $"<add key=\"UpdateServerUrl\" value=\"{Url}\" /></appSettings>"));
            Sql("UPDATE [Einstellungen] SET [AVSRestUrl] = @url, [AVSUser] = 'avs', [AVSPassword] = 'avs-passwort', [AVSTraceEnabled] = 1, [WebserviceIDF] = '4711000'", ("@url", Url));
            Sql("UPDATE [RekoLieferantConfig] SET [WebserviceActive] = 1, [WebserviceURL] = @url, [WebserviceUser] = 'apotheke', [WebservicePassword] = 'geheim', [WebserviceCustomerId] = '4711000' WHERE [Name] = 'Obleza'", ("@url", Url));

            Fixwerte.SetConnStr($@"Data Source=(localdb)\JALRINIX;Initial Catalog={Consts.DB_NAME_HD};Integrated Security=True");
            var loggerFactory = new LoggerFactory();
            Daos.AddExtension(new LoggingExtension(loggerFactory));
            ContainerSetup.ConfigureMsSQL(Daos, loggerFactory);
        }

        /// <summary>
        /// Runs the data service in a time zone in which it is about noon now: the ePharmGH jobs do not run in
        /// the night mode, which follows the local clock.
        /// </summary>
        public (int ExitCode, string Output) RunAtNoon(params string[] args)
        {
            return RunIn(null, DataServicePortCollection.TimeZoneWhereItIs(12), args);
        }

        /// <summary>The DAOs read the stand-in's data folder of the test process: this installation's.</summary>
        public T Dao<T>()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", DataFolder);
            return Daos.Resolve<T>();
        }

        public void Dispose()
        {
            File.WriteAllText(_config, _configText);
            _servers.Kill();
            _servers.WaitForExit();
            Daos.Dispose();
        }
    }

    /// <summary>
    /// The commands that reach ePharmGH, AVS REST and the update servers, run as the user runs them
    /// (JALRINIX.DataService.exe as a process), against the stand-ins.
    /// </summary>
    [Collection("DataService port")]
    public class OutsideServersTests : IClassFixture<OutsideServers>
    {
        private readonly OutsideServers _s;

        public OutsideServersTests(OutsideServers servers) => _s = servers;

        [Fact]
        public void Getepharmgh_stores_the_deliveries_of_the_days_and_their_documents()
        {
            var (code, output) = _s.RunAtNoon("/getepharmgh", "HER", "2025-03-03", "2025-03-04", "da");

            Assert.True(code == 0, output);
            var lieferscheine = _s.Dao<IAlphascheinDao>().ReadAll(true).Where(a => a.Typ == AlphascheinTyp.Lieferschein).OrderBy(a => a.Belegnummer).ToList();
            Assert.Equal(new[] { "LS-1001", "LS-1002" }, lieferscheine.Select(a => a.ExternalSystemRef));
            Assert.Equal(new DateTime(2025, 3, 3), lieferscheine[0].Belegdatum);
            Assert.Equal(39.20m, lieferscheine[0].Wert);
            var positionen = _s.Dao<IAlphascheinPositionDao>().FindByFKeyKopf(lieferscheine[0]).OrderBy(p => p.PosNr).ToList();
            Assert.Equal(new int?[] { 4400, 916638 }, positionen.Select(p => p.PZN));
            Assert.Equal(new[] { 3m, 2m }, positionen.Select(p => p.Menge));
            Assert.Equal(MWStEnum.MWSt20, _s.Dao<IAlphascheinPositionDao>().FindByFKeyKopf(lieferscheine[1]).Single().MWSt);
            var dokumente = _s.Dao<IDokumentDao>().ReadAll(true).ToList();
            Assert.Equal(new[] { "LS-1001", "LS-1002", "SG-1001" }, dokumente.Select(d => d.EPharmGhDocumentRef).OrderBy(r => r));
            Assert.All(dokumente, d => Assert.NotNull(d.DokumentdatenId));
        }

        [Fact]
        public void Getepharmgh_with_a_wrong_password_ends_unauthorized_and_stores_nothing()
        {
            _s.Sql("UPDATE [RekoLieferantConfig] SET [WebservicePassword] = 'falsch' WHERE [Name] = 'Obleza'");
            try
            {
                var (code, output) = _s.RunAtNoon("/getepharmgh", "HER", "2025-03-10", "a");

                Assert.True(code == 0, output);
                Assert.Contains("Task 'SyncEPharmGhDeliveries' => JobResult Status = Fehler - ", output);
                Assert.Contains("Unauthorized bei ePharmGH-Abruf", output);
                Assert.DoesNotContain(_s.Dao<IAlphascheinDao>().ReadAll(true), a => a.ExternalSystemRef == "LS-1003");
            }
            finally
            {
                _s.Sql("UPDATE [RekoLieferantConfig] SET [WebservicePassword] = 'geheim' WHERE [Name] = 'Obleza'");
            }
        }

        [Fact]
        public void Avsresttest_calls_each_operation_and_stores_the_first_Mandant()
        {
            var start = DateTime.UtcNow;
            var (code, output) = _s.Run("/avsresttest");

            Assert.True(code == 0, output);
            Assert.Equal(1, _s.Dao<IEinstellungenDao>().ReadAll(true).Single().AVSMandantId);
            // AVSTraceEnabled: each answer lies in the log folder's jsonAVS as response_data_v1_<operation>_<time>.json
            var answers = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "jsonAVS"), "response_data_v1_*.json")
                .Where(f => File.GetLastWriteTimeUtc(f) >= start)
                .GroupBy(f => Path.GetFileName(f).Split('_')[3])
                .ToDictionary(g => g.Key, g => File.ReadAllText(g.OrderBy(File.GetLastWriteTimeUtc).Last()));
            foreach (var operation in new[] { "GetMandantIds", "FindArtikelByKey", "GetAbsatzstatistik", "ReadAllGH", "GetGeneralInfo", "GetBestellInfo", "GetRetourenModifiedSince", "GetRueckstaende", "GetWareneingaengeModifiedSince", "InventoryInfoFor", "OffeneNachfragenFor" })
            {
                Assert.True(answers.ContainsKey(operation), operation + " missing in " + string.Join(", ", answers.Keys));
                Assert.StartsWith("{\"ReturnValue\":1,", answers[operation]);
            }
            Assert.Contains("\"GHKennung\":\"KWI\"", answers["ReadAllGH"]);
            Assert.Contains("\"PZN\":916638", answers["FindArtikelByKey"]);
            Assert.DoesNotContain("\"PZN\":2229907", answers["FindArtikelByKey"]);
        }

        [Fact]
        public void Avsresttest_with_a_wrong_password_ends_with_the_error_of_AVS()
        {
            _s.Sql("UPDATE [Einstellungen] SET [AVSPassword] = 'falsch', [AVSMandantId] = NULL");
            try
            {
                var (code, output) = _s.Run("/avsresttest");

                Assert.True(code == (int)HDExitCodes.UnhandledException, output);
                Assert.Contains("WebException: AVSRest: Benutzername oder Passwort ung", output);
                Assert.Null(_s.Dao<IEinstellungenDao>().ReadAll(true).Single().AVSMandantId);
            }
            finally
            {
                _s.Sql("UPDATE [Einstellungen] SET [AVSPassword] = 'avs-passwort'");
            }
        }

        [Fact]
        public void Checkddhttps_stores_the_Datendienst_file_that_checkddlocal_then_imports()
        {
            var (code, output) = _s.Run("/checkddhttps");

            Assert.True(code == 0, output);
            Assert.Contains("Task 'CheckNewDatendienstHTTPs' => JobResult Status = HD_Datendienst_Excel erfolgreich in den Datenspeicher eingespielt", output);

            (code, output) = _s.Run("/checkddlocal");

            Assert.True(code == 0, output);
            Assert.Contains("Task 'CheckForDatendienst_InLocalDB' => JobResult Status = Datendienst erfolgreich importiert", output);
        }

        [Fact]
        public void Forcegetupdate_downloads_the_update_and_stops_at_the_signature_check()
        {
            using (var service = _s.Start(null, null))
            {
                var log = new List<string>();
                service.OutputDataReceived += (_, e) => { lock (log) log.Add(e.Data); };
                service.ErrorDataReceived += (_, e) => { };
                service.BeginOutputReadLine();
                service.BeginErrorReadLine();
                try
                {
                    Assert.True(Seen(log, "WCF-Dienste auf"), string.Join("\n", log));

                    int before;
                    lock (log) before = log.Count;
                    var (code, output) = _s.Run("/forcegetupdate");

                    Assert.True(code == 0, output);
                    Assert.True(Seen(log, "Task 'CheckNewVersionHTTPs' => JobResult Status = Fehler bei der Hashpr", before), string.Join("\n", log));
                    Assert.True(Seen(log, "{MSI-File besch", before), string.Join("\n", log));
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
        }

        /// <summary>Whether the service's output shows the text after its first lines, waiting up to a minute.</summary>
        private static bool Seen(List<string> log, string text, int from = 0)
        {
            var started = Stopwatch.StartNew();
            do
            {
                lock (log)
                {
                    if (log.Skip(from).Any(l => l != null && l.Contains(text)))
                    {
                        return true;
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
            while (started.Elapsed < TimeSpan.FromSeconds(60));
            return false;
        }
    }

    /// <summary>
    /// A Jacoby fetch (/getepharmgh JGM): its own installation, as it adds documents and delivery notes.
    /// </summary>
    [Collection("DataService port")]
    public class JacobyEPharmGhTests : IClassFixture<OutsideServers>
    {
        private readonly OutsideServers _s;

        public JacobyEPharmGhTests(OutsideServers servers) => _s = servers;

        [Fact]
        public void Getepharmgh_files_a_Jacoby_narcotic_note_under_the_number_of_the_delivery_note_it_references()
        {
            _s.Sql("UPDATE [RekoLieferantConfig] SET [GHKennungen] = 'JGM80', [WebserviceActive] = 1, [WebserviceURL] = @url, [WebserviceUser] = 'apotheke', [WebservicePassword] = 'geheim', [WebserviceCustomerId] = '4711000' WHERE [Name] = 'Jacoby'", ("@url", _s.Url));

            var (code, output) = _s.RunAtNoon("/getepharmgh", "JGM", "2025-03-05", "da");

            Assert.True(code == 0, output);
            // SG-2001 references LS-2001, stored under its SuppDocInfo J-2001
            Assert.Equal("J-2001", _s.Sql("SELECT b.[Bezeichnung] FROM [Beleg] b JOIN [Dokument] d ON d.[Beleg_Id] = b.[Id] WHERE d.[EPharmGhDocumentRef] = 'SG-2001'"));
        }
    }
}
