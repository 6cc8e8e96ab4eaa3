using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common;
using JALRINIX.Common.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Unity;
using Xunit;

namespace JALRINIX.DataService.Tests
{
    /// <summary>
    /// An installation with WawiTyp AVS: its own stand-in data folder (/createtables, /reset), the AVS
    /// stand-in (stubs/AVS/avs.sh: PostgreSQL behind pgbouncer on a free port) with its sample rows,
    /// and the settings pointing at it (AVSTNS); the DAOs of 011 read back what the jobs store.
    /// </summary>
    public sealed class AvsInstallation : IDisposable
    {
        public readonly CreatedDatabase Db = new CreatedDatabase();
        public readonly IUnityContainer Services = new UnityContainer();
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/AVS"));
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "JALRINIX.AvsStandIn." + Guid.NewGuid().ToString("N"));

        public AvsInstallation()
        {
            int port = DataServicePortCollection.FreePort();
            var (exitCode, output) = Execute("bash", $"\"{Stubs}/avs.sh\" start \"{Folder}\" {port}", null);
            if (exitCode != 0)
                throw new InvalidOperationException($"The AVS stand-in did not start (stubs/AVS/avs.sh needs postgresql, pgbouncer, odbc-postgresql, unixodbc, postgresql-server-dev-all, gcc, python3): {output}");
            try
            {
                Install(port);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        void Install(int port)
        {
            var reset = Db.Run("/reset");
            Assert.True(reset.ExitCode == 0, reset.Output);
            var loggerFactory = new LoggerFactory();
            Services.AddExtension(new Unity.Microsoft.Logging.LoggingExtension(loggerFactory));
            ContainerSetup.ConfigureServices(Services);
            ContainerSetup.ConfigureMsSQL(Services, loggerFactory);
            var einstellungen = Einstellungen.GetEinstellungen();
            einstellungen.WawiTyp = WawiTyp.AVS;
            einstellungen.AVSTNS = $"127.0.0.1;Port={port};Database=avs";
            einstellungen.WebserviceIDF = "1234567";
            einstellungen.ErpWebserviceActive = true;
            Einstellungen.Set(einstellungen);
        }

        public IEinstellungenService Einstellungen => Services.Resolve<IEinstellungenService>();

        public T Resolve<T>() => Services.Resolve<T>();

        /// <summary>
        /// The data service with the AVS driver mapping (ODBCSYSINI, LC_NUMERIC); the jobs pause at night
        /// (22:45 to 06:45), so it runs in the time zone where it is noon now (same date as UTC).
        /// </summary>
        public Process Start(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALRINIX.DataService.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            var env = new Dictionary<string, string>
            {
                ["SQLSERVER_STANDIN_DATA"] = Db.DataFolder,
                ["MONO_IOMAP"] = "all",
                ["ODBCSYSINI"] = Stubs,
                // the PostgreSQL ODBC driver writes decimals with the C library's separator (de_AT: a comma), Mono's reader parses them invariantly
                ["LC_NUMERIC"] = "C",
                ["TZ"] = DataServicePortCollection.TimeZoneWhereItIs(12),
            };
            return StartProcess(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args), env);
        }

        public (int ExitCode, string Output) Run(params string[] args) => Wait(Start(args));

        static Process StartProcess(string file, string arguments, IDictionary<string, string> env)
        {
            var startInfo = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            foreach (var e in env ?? new Dictionary<string, string>()) startInfo.EnvironmentVariables[e.Key] = e.Value;
            return Process.Start(startInfo);
        }

        static (int ExitCode, string Output) Wait(Process process)
        {
            using (process)
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        static (int ExitCode, string Output) Execute(string file, string arguments, IDictionary<string, string> env) => Wait(StartProcess(file, arguments, env));


        public void Dispose()
        {
            Execute("bash", $"\"{Stubs}/avs.sh\" stop \"{Folder}\"", null);
            Services.Dispose();
            try { Directory.Delete(Folder, true); } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
        }
    }

    [Collection("DataService port")]
    public class AvsErpTests : IClassFixture<AvsInstallation>
    {
        private readonly AvsInstallation _avs;

        public AvsErpTests(AvsInstallation avs) => _avs = avs;

        private void SetMandant(int? mandantId)
        {
            var einstellungen = _avs.Einstellungen.GetEinstellungen();
            einstellungen.AVSMandantId = mandantId;
            _avs.Einstellungen.Set(einstellungen);
        }

        [Fact]
        public void Geterp_iwrb_with_the_mandant_unset_stores_pharmacy_goods_receipts_returns_and_backorders()
        {
            SetMandant(null);
            // the backorders go into the active session of the wholesaler, as the client opens it
            var obleza = _avs.Einstellungen.GetArchiveTreeModel().GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00);
            _avs.Resolve<IRueckstandSessionDao>().Insert(new RueckstandSessionPoco
            {
                Start = DateTime.Now, Status = RueckstandSessionStatus.Active, Vertriebsweg = new VertriebswegPoco { Id = 0 }, RekoLieferant = obleza
            });

            var (exitCode, output) = _avs.Run("/geterp", "iwrb");

            Assert.True(exitCode == 0, output);
            var einstellungen = _avs.Einstellungen.GetEinstellungen();
            Assert.Equal(1, einstellungen.AVSMandantId);
            Assert.Equal(("Stadt-Apotheke Musterstadt", "Hauptplatz 5", "Wien (1010)"), (einstellungen.ApothekenName, einstellungen.Strasse, einstellungen.Ort));

            var wareneingaenge = _avs.Resolve<IWareneingangDao>().ReadAll(true).OrderBy(w => w.Vorgangsnummer).ToList();
            Assert.Equal(new[] { "100", "101" }, wareneingaenge.Select(w => w.Vorgangsnummer));
            Assert.Equal(("2000001", "HER", false, 17, 97.80m), (wareneingaenge[0].IDF, wareneingaenge[0].GHKennung, wareneingaenge[0].IstDirektbestellung, wareneingaenge[0].Menge, wareneingaenge[0].Wert));
            // the direct supplier has no IDF of its own: the mandant's IDF stands in
            Assert.Equal(("1234567", true), (wareneingaenge[1].IDF, wareneingaenge[1].IstDirektbestellung));

            var retoure = Assert.Single(_avs.Resolve<IRetoureDao>().ReadAll(true));
            Assert.Equal(("200", 1234567, 2, "HER"), (retoure.Vorgangsnummer, retoure.PZN, retoure.Menge, retoure.GHKennung));

            var rueckstaende = _avs.Resolve<IRueckstandWaWiDao>().ReadAll(true).OrderBy(r => r.PZN).ToList();
            Assert.Equal(new[] { ("1234567", 4m), ("2345678", 1m) }, rueckstaende.Select(r => (r.PZN, r.Menge ?? 0)));
            var nachfrage = Assert.Single(_avs.Resolve<IArtikelNachfrageDao>().ReadAll(true));
            Assert.Equal(("Maria Muster", "holt morgen ab", 1), (nachfrage.Kunde, nachfrage.Bemerkung, nachfrage.Menge));
            // the proxy names derived tables only, not the bracketed joins of the ODBC driver's own queries
            Assert.DoesNotContain("invalid reference to FROM-clause", File.ReadAllText(Path.Combine(_avs.Folder, "postgresql.log")));
        }

        /// <summary>An active promotions session, as the import leaves it: one contract with two positions.</summary>
        private (AktionenSessionPoco Session, KontraktPositionPoco[] Positionen) ActiveAktionenSession()
        {
            var session = new AktionenSessionPoco { Start = DateTime.Now, SAPCalculationTime = DateTime.Now, Status = AktionenSessionStatus.Active };
            _avs.Resolve<IAktionenSessionDao>().Insert(session);
            var kontrakt = new KontraktPoco { ZuAktionenSession = session, Bezeichnung = "Schmerzmittel", Periode = KontraktPeriodeEnum.Gueltigkeitszeitraum, GueltigVon = DateTime.Today.AddDays(-30), NaechsteEndabrechnung = DateTime.Today.AddDays(60) };
            _avs.Resolve<IKontraktDao>().Insert(kontrakt);
            var positionen = new[] { 1234567, 2345678 }.Select(pzn => new KontraktPositionPoco
            {
                ZuKontrakt = kontrakt, ZuAktionenSession = session, PZN = pzn, GueltigVon = DateTime.Today.AddDays(-30), Mindestmenge = 1, AEP = 3.90m, MengeBestellung = 5
            }).ToArray();
            foreach (var kp in positionen) _avs.Resolve<IKontraktPositionDao>().Insert(kp);
            return (session, positionen);
        }

        [Fact]
        public void Getaktionenerp_force_loads_sales_orders_and_stock_into_the_active_session()
        {
            SetMandant(1);
            var (session, _) = ActiveAktionenSession();

            var (exitCode, output) = _avs.Run("/getaktionenerp", "force");

            Assert.True(exitCode == 0, output);
            Assert.Equal(AktionenSessionStatus.Active, _avs.Resolve<IAktionenSessionDao>().FindOneByKey(session).Status);
            var lagerstand = _avs.Resolve<IKontraktPositionDao>().FindByFKeyZuAktionenSession(session, false).ToDictionary(kp => kp.PZN, kp => kp.Lagerstand);
            Assert.Equal(12, lagerstand[1234567]);
            var absatz = _avs.Resolve<IAbsatzstatistikDao>().FindByFKeyZuAktionenSession(session, false).Where(a => a.PZN == 1234567).ToList();
            Assert.Contains(absatz, a => a.Jahr == DateTime.Today.Year);
            var bestellInfos = _avs.Resolve<IAktionenBestellInfoDao>().FindByFKeyZuAktionenSession(session, false).Where(b => b.PZN == 1234567).ToList();
            Assert.Equal(new[] { ("100", 10), ("300", 10), ("WAFO", 4) }, bestellInfos.Select(b => (b.Vorgangsnummer, b.Menge)).OrderBy(b => b.Vorgangsnummer));
        }

        [Fact]
        public void Promotion_order_pushed_through_the_running_services_sync_becomes_an_export_task_for_the_wawi()
        {
            SetMandant(1);
            var (session, positionen) = ActiveAktionenSession();
            var agendaDao = _avs.Resolve<IAgendaDao>();
            var bestellen = new AgendaPoco
            {
                ArchiveNode = _avs.Einstellungen.GetArchiveTreeModel().GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00),
                Datum = DateTime.Now, Termin = DateTime.Now.AddDays(7), Art = AgendaArt.AktionenBestellen, ZuKP = positionen[0], ZuAktionenSession = session,
                Aufgabe = "Bestellung von 5 x Aspirin", Status = default(AgendaStatus).ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction().ChangeToCanBeAutoProcessed().ChangeToIsAutoProcessed()
            };
            agendaDao.Insert(bestellen);

            using (var service = _avs.Start())
            {
                try
                {
                    var clients = DataServicePortCollection.ClientsOfStarted(service);
                    using (var sync = clients.Resolve<ISyncServiceClient>())
                    {
                        sync.Sync(new List<SynchronizedEntityEnum> { SynchronizedEntityEnum.AktionenBestellenPush });
                    }
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }

            // AVS takes no orders: its answer is a task with the orders as a file to import in the WaWi
            var agenden = agendaDao.FindAgendaEintraege();
            var export = Assert.Single(agenden, a => a.Art == AgendaArt.DatenexportBestellInfo);
            Assert.Equal("Dateiexport mit den Bestellungen für Import im WaWi-System erstellen.", export.Aufgabe);
            var pushed = agenden.Single(a => a.Id == bestellen.Id);
            Assert.False(pushed.Status.IsAutoProcessed());
            Assert.Null(pushed.Fehlermeldung);
        }
    }
}
