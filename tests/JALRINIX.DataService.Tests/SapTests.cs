using System;
using System.Data.SqlClient;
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
    /// The SAP stand-in (stubs/SapSoap) on a free port with its sample data, the data service's settings row
    /// pointing at it, and one <c>/getsap 02.11.2026 03.11.2026 adrcbfk</c> run; the rows are read back through
    /// the DAOs.
    /// </summary>
    public sealed class SapStandIn : IDisposable
    {
        public const string User = "T_APO1234567", Password = "geheim";
        public readonly CreatedDatabase Db = new CreatedDatabase();
        public readonly string RecordFolder;
        public readonly (int ExitCode, string Output) GetSap;
        public readonly IUnityContainer Daos = new UnityContainer();
        private readonly Process _sap;

        public SapStandIn()
        {
            RecordFolder = Path.Combine(Db.DataFolder, "sap");
            var port = DataServicePortCollection.FreePort();

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var mono = Type.GetType("Mono.Runtime") != null;
            var exe = Path.Combine(baseDir, "SapSoap.exe");
            var settings = $"Port={port} \"DataFolder={Path.Combine(baseDir, "data")}\" \"RecordFolder={RecordFolder}\" User={User} Password={Password}";
            _sap = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + settings)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            _sap.StandardOutput.ReadLine();

            Db.Run("/reset");
            SetEinstellungen($"http://localhost:{port}/sap", Password);
            GetSap = Db.Run("/getsap", "02.11.2026", "03.11.2026", "adrcbfk");

            var loggerFactory = new LoggerFactory();
            Daos.AddExtension(new LoggingExtension(loggerFactory));
            ContainerSetup.ConfigureMsSQL(Daos, loggerFactory);
        }

        public void SetEinstellungen(string url, string password)
        {
            Execute("UPDATE [Einstellungen] SET [WebserviceURL]=@url, [WebserviceUser]=@user, [WebservicePassword]=@password, " +
                "[WebserviceIDF]='1234567', [Channel]='Test', [SapWebserviceActive]=1, [SapWebserviceDeactivationField]=NULL",
                ("@url", url), ("@user", User), ("@password", password));
        }

        public object Execute(string sql, params (string Name, object Value)[] parameters) => Execute(Fixwerte.GetConnString(Fixwerte.NORM, true), sql, parameters);

        public static object Execute(string connectionString, string sql, params (string Name, object Value)[] parameters)
        {
            using (var cn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, cn))
            {
                cn.Open();
                foreach (var (name, value) in parameters)
                    cmd.Parameters.AddWithValue(name, value);
                return cmd.ExecuteScalar();
            }
        }

        public string SapUrl => (string)Execute("SELECT [WebserviceURL] FROM [Einstellungen]");

        public void Dispose()
        {
            _sap.Kill();
            _sap.WaitForExit();
            Daos.Dispose();
        }
    }

    [Collection("DataService port")]
    public class SapTests : IClassFixture<SapStandIn>
    {
        private readonly SapStandIn _sap;

        public SapTests(SapStandIn sap) => _sap = sap;

        private T Dao<T>() => _sap.Daos.Resolve<T>();

        [Fact]
        public void Getsap_stores_deliveries_invoices_documents_backorders_recalls_and_agreements_of_the_days()
        {
            Assert.True(_sap.GetSap.ExitCode == 0, _sap.GetSap.Output);

            var alphaschein = Dao<IAlphascheinDao>().ReadAll(false).Single(a => a.Belegnummer == "8100004711" && a.Typ == AlphascheinTyp.Original);
            Assert.Equal(new DateTime(2026, 11, 2), alphaschein.Belegdatum);
            Assert.Equal(2, alphaschein.Pos);
            Assert.Contains(Dao<ITageslieferscheinDao>().ReadAll(false), t => t.Belegnummer == "9300001234");

            var dokumente = Dao<IDokumentDao>().ReadAll(true).Where(d => d.OblezaDokument != null && d.DokumentdatenId != null).ToList();
            Assert.Equal(2, dokumente.Count);
            var lieferschein = dokumente.Single(d => Dao<IOblezaDokumentDao>().FindOneByKey(d.OblezaDokument, true).ArchiveDocumentId == "LS8100004711");
            var dokumentDb = Dao<IDokumentDBInfoDao>().ReadAll(false).Single(d => d.DokumentDBInfoNr == lieferschein.DokumentDBInfoNr);
            var catalog = new SqlConnectionStringBuilder(Fixwerte.GetConnString(Fixwerte.NORM, true)) { InitialCatalog = dokumentDb.Name };
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "1234567", "LS8100004711.pdf")),
                (byte[])SapStandIn.Execute(catalog.ToString(), "SELECT Daten FROM DokumentDaten WHERE DokumentDatenNr=@nr", ("@nr", lieferschein.DokumentdatenId)));

            var rueckstaende = Dao<IRueckstandSAPDao>().ReadAll(false);
            Assert.Equal(new[] { "000010", "000020" }, rueckstaende.Where(r => r.BestellnummerSAP == "4500012345").Select(r => r.BestellPosNrSAP).OrderBy(p => p));
            Assert.Contains(Dao<IRueckstandSessionDao>().ReadAll(false), s => s.Status == RueckstandSessionStatus.Aktiv);
            Assert.Contains(Dao<IRueckrufDao>().ReadAll(false), r => r.PZN == 5678901 && r.DatumBis == new DateTime(2026, 12, 31));
            Assert.Contains(Dao<IKontraktDao>().ReadAll(false), k => k.SAPId == "7000001");
        }

        [Fact]
        public void Getsap_stores_the_other_deliveries_of_a_day_with_a_delivery_without_positions()
        {
            // 8100004800's detail row has no Positions element
            var (exitCode, output) = _sap.Db.Run("/getsap", "23.11.2026", "a");

            Assert.True(exitCode == 0, output);
            Assert.Contains(Dao<IAlphascheinDao>().ReadAll(false), a => a.Belegnummer == "8100004801" && a.Typ == AlphascheinTyp.Original);
        }

        [Fact]
        public void Getsapbeleginfo_prints_the_delivery_details()
        {
            var (exitCode, output) = _sap.Db.Run("/getsapbeleginfo", "8100004711");

            Assert.True(exitCode == 0, output);
            Assert.Contains("8100004711 -> 02.11.2026 - Alphaschein - 1 Dokument(e)", output);
        }

        [Fact]
        public void RueckstandAbsagen_sends_the_cancellation_and_closes_its_agenda_entry()
        {
            var rueckstand = Dao<IRueckstandSAPDao>().ReadAll(false).Single(r => r.BestellnummerSAP == "4500012345" && r.BestellPosNrSAP == "000010");

            var (exitCode, output) = _sap.Db.Run("/rueckstandAbsagen", rueckstand.Id.ToString(), "x");

            Assert.True(exitCode == 0, output);
            var sent = Directory.GetFiles(_sap.RecordFolder, "*-BackorderCancel_O.xml").Select(File.ReadAllText).Single();
            Assert.Contains("<OrderNumber>4500012345</OrderNumber>", sent);
            Assert.Contains("<OrderPosition>000010</OrderPosition>", sent);
            var agenda = Dao<IAgendaDao>().ReadAll(false).Single(a => a.ZuRueckstandSAP?.Id == rueckstand.Id);
            Assert.True(agenda.Status.IsClosed(), output);
        }

        [Fact]
        public void Wrong_credentials_abort_the_sync_and_switch_the_SAP_fetch_off_in_the_test_channel()
        {
            var url = _sap.SapUrl;
            _sap.SetEinstellungen(url, "falsch");
            try
            {
                var (exitCode, output) = _sap.Db.Run("/getsap", "02.11.2026", "a");

                Assert.True(exitCode == 0, output);
                Assert.Contains("Task 'SyncOblezaDeliveries' => JobResult Status = Wegen Fehlern abgebrochen", output);
                Assert.False(Convert.ToBoolean(_sap.Execute("SELECT [SapWebserviceActive] FROM [Einstellungen]")));
                Assert.Equal("Der Benutzername oder das Passwort für den SAP Abruf ist nicht korrekt.", _sap.Execute("SELECT [SapWebserviceDeactivationField] FROM [Einstellungen]"));
            }
            finally
            {
                _sap.SetEinstellungen(url, SapStandIn.Password);
            }
        }
    }

    /// <summary>
    /// A second backorder fetch (/getsap b) after the fixture's: its own installation, as it adds a session of backorders.
    /// </summary>
    [Collection("DataService port")]
    public class SecondGetsapTests : IClassFixture<SapStandIn>
    {
        private readonly SapStandIn _sap;

        public SecondGetsapTests(SapStandIn sap) => _sap = sap;

        [Fact]
        public void Second_getsap_b_stores_the_backorders_again_in_its_new_session()
        {
            var (exitCode, output) = _sap.Db.Run("/getsap", "02.11.2026", "b");

            Assert.True(exitCode == 0, output);
            // DBVersion077 dropped the constraint Rueckstand_UQ: each session holds its own rows of an order position
            Assert.Equal(4, _sap.Daos.Resolve<IRueckstandSAPDao>().ReadAll(false).Count(r => r.BestellnummerSAP == "4500012345"));
        }
    }
}
