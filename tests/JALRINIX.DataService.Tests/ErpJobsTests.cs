using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using AIT2ErpStandIn;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Unity;
using Unity.Microsoft.Logging;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// The stand-in ERP system (stubs/AIT2Erp) in this process on a copy of its sample data, dated yesterday; the
    /// data service's .config points ErpServiceUri at it. The data service runs as the user starts it, on its own
    /// data folder, in a time zone where it is midday, so that the ERP jobs are outside the night mode; the settings
    /// carry the IDF, the WaWi type AIT2 and the switched-on ERP sync as the user enters them.
    /// </summary>
    public sealed class ErpStandIn : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "JALRINIX.ErpJobsTests." + Guid.NewGuid().ToString("N"));
        public readonly string ErpFolder;
        public readonly string ServiceFolder;
        private readonly ErpServer _server;

        public ErpStandIn()
        {
            ErpFolder = Path.Combine(DataFolder, "ERP");
            Directory.CreateDirectory(ErpFolder);
            ServiceFolder = Path.Combine(DataFolder, "Services");
            Directory.CreateDirectory(ServiceFolder);
            var yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), "*.json"))
            {
                File.WriteAllText(Path.Combine(ErpFolder, Path.GetFileName(file)), File.ReadAllText(file).Replace("2026-03-02T", yesterday + "T"));
            }

            var uri = "http://localhost:" + DataServicePortCollection.FreePort() + "/HD.DataService.WCF/ERP/";
            var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe.config");
            var xml = XDocument.Load(config);
            xml.Descendants("add").Single(a => (string)a.Attribute("key") == "ErpServiceUri").SetAttributeValue("value", uri);
            xml.Save(config);
            _server = ErpServer.Open(uri, ErpFolder);

            Run("/createtables");
            Run("/reset");
            Sql("UPDATE [Einstellungen] SET [WebserviceIDF]=@idf, [ErpWebserviceActive]=1, [WawiTyp]=@wawi", new SqlParameter("@idf", "1101010"), new SqlParameter("@wawi", (int)WawiTyp.AIT2));
        }

        public Process Start(params string[] args) => Start("JALRINIX.DataService.exe", args);

        public Process Start(string program, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(exe),
            };
            startInfo.EnvironmentVariables["SQLSERVER_STANDIN_DATA"] = DataFolder;
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["SERVICECONTROL_STANDIN_FOLDER"] = ServiceFolder;
            startInfo.EnvironmentVariables["TZ"] = DataServicePortCollection.TimeZoneWhereItIs(12);
            return Process.Start(startInfo);
        }

        public string Run(params string[] args) => RunProgram("JALRINIX.DataService.exe", args);

        public string RunProgram(string program, params string[] args)
        {
            using (var process = Start(program, args))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output + error.Result);
                return output + error.Result;
            }
        }

        /// <summary>The DAOs of 011 on the data service's catalog.</summary>
        public T Dao<T>()
        {
            UseDatabase();
            var loggerFactory = new NullLoggerFactory();
            var container = new UnityContainer();
            container.AddExtension(new LoggingExtension(loggerFactory));
            ContainerSetup.ConfigureMsSQL(container, loggerFactory);
            return container.Resolve<T>();
        }

        public void Sql(string sql, params SqlParameter[] parameters)
        {
            UseDatabase();
            using (var cn = new SqlConnection(Fixwerte.GetConnString(Fixwerte.NORM, true)))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                cmd.Parameters.AddRange(parameters);
                cmd.ExecuteNonQuery();
            }
        }

        private void UseDatabase()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_DATA", DataFolder);
            Fixwerte.SetConnStr(@"Data Source=(localdb)\JALRINIX;Initial Catalog=JALRINIX;Integrated Security=True");
        }

        public T ErpData<T>(string name) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(ErpFolder, name + ".json")));

        public void Dispose() => _server.Dispose();
    }

    [Collection("DataService port")]
    public class ErpJobsTests : IClassFixture<ErpStandIn>
    {
        private readonly ErpStandIn _erp;

        public ErpJobsTests(ErpStandIn erp) => _erp = erp;

        [Fact]
        public void Geterp_stores_pharmacy_info_goods_receipts_returns_and_backorders_of_the_ERP()
        {
            var output = _erp.Run("/geterp", "iwrb");

            Assert.Contains("Verwende Service Version 6", output);
            var einstellungen = _erp.Dao<IEinstellungenDao>().GetFirst();
            Assert.Equal("Apotheke Zum Goldenen Hirschen", einstellungen.ApothekenName);
            Assert.Equal(101010, einstellungen.Betriebsnummer);
            var wareneingang = _erp.Dao<IWareneingangDao>().FindOneByVorgangsnummer("WE000101");
            Assert.True(wareneingang != null, output);
            Assert.Equal("1101010", wareneingang.IDF);
            // a position of 10 worth 23.40 in batches of 4, 3 and 3: each batch its share of the whole value
            var chargen = _erp.Dao<IWareneingangPositionDao>().FindByFKeyKopf(wareneingang, false).Where(p => p.PZN == 1234567).ToDictionary(p => p.Charge, p => p.WertAep);
            Assert.Equal(new Dictionary<string, decimal> { ["CH2026A"] = 9.36m, ["CH2026B"] = 7.02m, ["CH2026C"] = 7.02m }, chargen);
            var retoure = _erp.Dao<IRetoureDao>().FindOneByVorgangsnummerAndPositionsnummer("R000001", 1);
            Assert.True(retoure != null, output);
            Assert.Equal(2345678, retoure.PZN);
            Assert.Contains(_erp.Dao<IRueckstandKopfDao>().ReadAll(), k => k.PZN == "3456789");
        }

        [Fact]
        public void Getaktionenerp_force_loads_the_ERP_stock_into_the_active_session()
        {
            _erp.Sql("INSERT INTO [AktionenSession]([Start],[Status],[SAPCalculationTime],[SessionLadeschritt]) VALUES (@start, @status, @start, 0)",
                new SqlParameter("@start", DateTime.Today.AddDays(-1)), new SqlParameter("@status", (int)AktionenSessionStatus.Aktiv));
            var session = _erp.Dao<IAktionenSessionDao>().GetNewestSessionWithState(AktionenSessionStatus.Aktiv);
            _erp.Sql("INSERT INTO [Kontrakt]([ZuAktionenSession_Id],[Bezeichnung],[GueltigVon],[Periode],[AbruferMaximaldauer],[AbruferWiederholungen],[Mindestwert],[Ueberweiser],[Auszahlung],[Ueberschneidung],[NaechsteEndabrechnung]) VALUES (@session, 'Winteraktion', @von, 1, 0, 0, 0, 0, 0, 0, @von)",
                new SqlParameter("@session", session.Id), new SqlParameter("@von", DateTime.Today));
            _erp.Sql("INSERT INTO [KontraktPosition]([ZuKontrakt_Id],[PZN],[GueltigVon],[Mindestmenge],[SuchtgiftKennzeichen],[AEP],[MengeBestellung],[ZuAktionenSession_Id]) SELECT MAX([Id]), 1234567, @von, 5, 0, 2.34, 0, @session FROM [Kontrakt]",
                new SqlParameter("@session", session.Id), new SqlParameter("@von", DateTime.Today));

            var output = _erp.Run("/getaktionenerp", "force");

            Assert.Contains("Task 'SyncAktionenERP' => JobResult Status = OK", output);
            var position = Assert.Single(_erp.Dao<IKontraktPositionDao>().FindByFKeyZuAktionenSession(session));
            Assert.Equal(14, position.Lagerstand);
            Assert.Equal(AktionenSessionStatus.Aktiv, _erp.Dao<IAktionenSessionDao>().FindOneByKey(session).Status);
        }

        [Fact]
        public void Getaktionenerp_adds_the_predecessors_stock_once_to_a_PZN_in_two_contracts()
        {
            _erp.Sql("INSERT INTO [AktionenSession]([Start],[Status],[SAPCalculationTime],[SessionLadeschritt]) VALUES (@start, @status, @start, 0)",
                new SqlParameter("@start", DateTime.Now), new SqlParameter("@status", (int)AktionenSessionStatus.Aktiv));
            var session = _erp.Dao<IAktionenSessionDao>().GetNewestSessionWithState(AktionenSessionStatus.Aktiv);
            try
            {
                foreach (var bezeichnung in new[] { "Winteraktion", "Fruehjahrsaktion" })
                {
                    _erp.Sql("INSERT INTO [Kontrakt]([ZuAktionenSession_Id],[Bezeichnung],[GueltigVon],[Periode],[AbruferMaximaldauer],[AbruferWiederholungen],[Mindestwert],[Ueberweiser],[Auszahlung],[Ueberschneidung],[NaechsteEndabrechnung]) VALUES (@session, @bezeichnung, @von, 1, 0, 0, 0, 0, 0, 0, @von)",
                        new SqlParameter("@session", session.Id), new SqlParameter("@bezeichnung", bezeichnung), new SqlParameter("@von", DateTime.Today));
                    _erp.Sql("INSERT INTO [KontraktPosition]([ZuKontrakt_Id],[PZN],[GueltigVon],[Mindestmenge],[SuchtgiftKennzeichen],[AEP],[MengeBestellung],[ZuAktionenSession_Id]) SELECT MAX([Id]), 1234567, @von, 5, 0, 2.34, 0, @session FROM [Kontrakt]",
                        new SqlParameter("@session", session.Id), new SqlParameter("@von", DateTime.Today));
                }
                // Satzart 0: 2345678 is the predecessor of 1234567
                _erp.Sql("INSERT INTO [AktionenProduktVerknuepfung]([ZuAktionenSession_Id],[PZN],[Satzart],[RefPZN]) VALUES (@session, 1234567, 0, 2345678)",
                    new SqlParameter("@session", session.Id));

                var output = _erp.Run("/getaktionenerp", "force");

                Assert.Contains("Task 'SyncAktionenERP' => JobResult Status = OK", output);
                // 14 of its own and 3 of the predecessor 2345678
                Assert.Equal(new[] { 17, 17 }, _erp.Dao<IKontraktPositionDao>().FindByFKeyZuAktionenSession(session).Select(p => p.Lagerstand));
            }
            finally
            {
                _erp.Sql("UPDATE [AktionenSession] SET [Status] = @status WHERE [Id] = @id",
                    new SqlParameter("@status", (int)AktionenSessionStatus.Geschlossen), new SqlParameter("@id", session.Id));
            }
        }

        [Fact]
        public void Getwawitype_finds_the_ERP_systems_running_service()
        {
            File.WriteAllText(Path.Combine(_erp.ServiceFolder, "AIT2DataService.service"),
                "DisplayName=AIT2 DataService\nImagePath=\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIT2Erp.exe") + "\"\n");
            _erp.RunProgram("sc.exe", "start", "AIT2DataService");
            try
            {
                var output = _erp.Run("/getwawitype");

                Assert.Contains("WaWi-Typ ermittelt: AIT2", output);
            }
            finally
            {
                _erp.RunProgram("sc.exe", "stop", "AIT2DataService");
            }
        }

        [Fact]
        public void Refused_contract_version_ends_the_job_with_the_version_message()
        {
            var status = Path.Combine(_erp.ErpFolder, "Status.json");
            var sample = File.ReadAllText(status);
            File.WriteAllText(status, sample.Replace("[ 1, 2, 3, 4, 5, 6 ]", "[ 7, 8, 9 ]"));
            try
            {
                var output = _erp.Run("/geterp", "w");

                Assert.Contains("wird eine Version im Bereich [1, 6] ben", output);
                Assert.Contains("nur folgende Versionen: 7, 8, 9", output);
            }
            finally
            {
                File.WriteAllText(status, sample);
            }
        }

        [Fact]
        public void Running_service_pushes_an_edited_backorder_to_the_ERP_and_answers_with_its_suppliers_and_articles()
        {
            _erp.Run("/geterp", "b");
            var rueckstandWaWiDao = _erp.Dao<IRueckstandWaWiDao>();
            var rueckstand = rueckstandWaWiDao.ReadAll().Where(r => r.ErpVorgangsnummer == "BE000077").OrderBy(r => r.Id).Last();
            rueckstand.MengeBearbeitet = 2;
            rueckstandWaWiDao.Update(rueckstand);
            _erp.Dao<IAgendaDao>().Insert(new AgendaPoco { Datum = DateTime.Today, Art = AgendaArt.RueckstandAnpassenERP, Status = AgendaStatus.AutoProcessed, ZuRueckstandWaWi = rueckstand });

            using (var service = _erp.Start())
            {
                try
                {
                    var clients = DataServicePortCollection.ClientsOfStarted(service);
                    using (var sync = clients.Resolve<ISyncServiceClient>())
                    {
                        sync.Sync(new List<SynchronizedEntityEnum> { SynchronizedEntityEnum.RueckstaendePushERP });
                    }
                    using (var sideInfo = clients.Resolve<ISideInfoServiceClient>())
                    {
                        var (support, lieferanten) = sideInfo.ReadAllGHLieferanten();
                        Assert.Equal(SyncActionSupportEnum.Supported, support);
                        Assert.Contains(lieferanten, l => l.GHKennung == "PHO80" && l.Name == "Phoenix Arzneiwarengroßhandlung");
                    }
                    using (var artikel = clients.Resolve<IArtikelServiceClient>())
                    {
                        Assert.Equal(3, artikel.FindOneErpInfoByKey(2345678).Lagerstand);
                    }
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }

            var position = _erp.ErpData<List<WareneingangDtoV1>>("Rueckstaende").Single(r => r.VorgangsNummer == "BE000077").Positionen.Single();
            Assert.Equal(2, position.MengeBestellt);
        }
    }
}
