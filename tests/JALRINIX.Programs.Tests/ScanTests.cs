using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace JALRINIX.Programs.Tests
{
    /// <summary>
    /// JALRINIX.Scan, one test per command. The program runs in this process, in an application domain
    /// of its own with its output folder and config, since its exit codes (-1024 and below) do not fit
    /// into a Linux process exit status; the device dialog runs here, where the test can answer it.
    /// </summary>
    [Collection("Programs")]
    public class ScanTests
    {
        private const string REGPATH = "Software\\Obleza Telnovia Apotheker-AG\\Obleza Digital";
        private const string Rezept = "2123456789010";
        private readonly Programs _p;

        public ScanTests(Programs p)
        {
            _p = p;
            Environment.SetEnvironmentVariable("WIA_IMAGE_FOLDER", _p.Example("scan"));
        }

        private int Scan(params string[] args)
        {
            var domain = AppDomain.CreateDomain("JALRINIX.Scan", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(_p.ScanExe), ConfigurationFile = _p.ScanExe + ".config" });
            try
            {
                return domain.ExecuteAssembly(_p.ScanExe, args);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private string Con => ScanDAL.ScanDALUtils.EncodeTo64(_p.ConnectionString);

        private object RezeptNrInQueue(int queue) => _p.Scalar("SELECT [RezeptNr] FROM [TemporaryScan] WHERE [QueueId] = @q", ("@q", queue));

        [Fact]
        public void File_PutsThePageWithItsBarcodeIntoTheQueue()
        {
            var page = Path.Combine(_p.Work, "Seite.png");
            File.Copy(_p.Example("scan", "Rezept_" + Rezept + ".png"), page, true);

            var code = Scan("--file", Con, page, "0", "71", "1", "0", "--moveBackup");

            Assert.Equal(0, code);
            Assert.Equal(Rezept, RezeptNrInQueue(71));
            Assert.True(File.Exists(Path.Combine(_p.Work, "Obleza Digital Importiert", "Seite.png")));
        }

        [Fact]
        public void Scan_PutsThePagesOfTheScannerWithTheirBarcodesIntoTheQueue()
        {
            var code = Scan("--scan", Con, "72", "1", "1", "0", "0", "0");

            Assert.Equal(0, code);
            Assert.Equal(Rezept, RezeptNrInQueue(72));
        }

        [Fact]
        public void SelectDevice_StoresTheChosenScannerInTheRegistry()
        {
            using (var xvfb = Display())
            {
                var ok = new Thread(() =>
                {
                    // Chooses the preselected scanner once the dialog is up.
                    for (var i = 0; i < 600 && Application.OpenForms.Count == 0; i++) Thread.Sleep(50);
                    var form = Application.OpenForms.Cast<Form>().First();
                    form.BeginInvoke(new Action(() => ((Button)form.AcceptButton).PerformClick()));
                });
                ok.Start();

                var code = JALRINIX.Scan.Program.Main(new[] { "--selectdevice" });

                ok.Join();
                Assert.Equal(0, code);
                using (var key = Registry.CurrentUser.OpenSubKey(REGPATH))
                {
                    Assert.Equal("WIA-StandIn:" + Path.GetFullPath(_p.Example("scan")), key.GetValue("DefaultScanner"));
                    Assert.Equal("Scanner scan", key.GetValue("DefaultScannerName"));
                }
            }
        }

        [Fact]
        public void MissingOrWrongArguments_GiveTheExitCodesOfTheProgram()
        {
            Assert.Equal(-1024, Scan());
            Assert.Equal(-1024, Scan("--scan", "kein Base64!"));
            Assert.Equal(-1024, Scan("--drucken", Con));
            Assert.Equal(-1025, Scan("--scan", Con, "72", "1", "1", "0", "0"));
            Assert.Equal(-1026, Scan("--file", Con, "x.png", "0", "71", "1", "0", "--kopieren"));
            Assert.Equal(-3072, Scan("--file", Con, Path.Combine(_p.Work, "fehlt.png"), "0", "71", "1", "0"));
        }

        /// <summary>
        /// An X display for the dialog: the one of the session, else an Xvfb of its own.
        /// </summary>
        private static IDisposable Display()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return null;
            }
            var display = ":" + (90 + new Random().Next(100));
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", display + " -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false });
            Thread.Sleep(1500);
            Environment.SetEnvironmentVariable("DISPLAY", display);
            return new Stopper(() => { xvfb.Kill(); xvfb.WaitForExit(); Environment.SetEnvironmentVariable("DISPLAY", null); });
        }

        private sealed class Stopper : IDisposable
        {
            private readonly Action _stop;
            public Stopper(Action stop) { _stop = stop; }
            public void Dispose() => _stop();
        }
    }
}
