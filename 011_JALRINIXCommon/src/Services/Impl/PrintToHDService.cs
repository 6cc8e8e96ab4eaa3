/*
 * Sets up a virtual PDF printer profile in the current user's registry so print jobs sent to the
 * HD printer are saved automatically as PDFs into a fixed folder. It also watches that folder and
 * hands each file to a scan import, deleting the file when the import succeeds. Init makes sure
 * the folder and the printer's base settings exist. It then finds the printer mapping with the HD
 * printer name, finds or creates a conversion profile with the same name, and forces the required
 * values. StartWatcher imports files already in the folder and then, on pool threads, each file
 * created later. A counter shared by both gives every file its own number.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services.Impl
{
    public class PrintToHDService : IPrintToHDService
    {
        /// <summary>
        /// Matched against both the PrinterName of a printer mapping and the Name of a conversion
        /// profile.
        /// </summary>
        private const string HD_PRINTER_NAME = "Obleza Digital";

        /// <summary>
        /// The AutoSave target of the profile and the folder the watcher observes; Init and
        /// StartWatcher both create it when it is missing.
        /// </summary>
        private const string HD_PRINTER_TARGET_DIR = @"C:\ProgramData\Obleza Telnovia\Obleza Digital\PrintTo";

        private const string APPLICATION_SETTINGS = @"Software\clawSoft\clawPDF\Settings\ApplicationSettings";
        private readonly ILogger _logger;
        /// <summary>
        /// Shared by the startup scan and the watcher tasks; Interlocked.Increment gives each file
        /// a distinct number even when tasks run at once.
        /// </summary>
        private volatile int _fileCounter = 0;

        /// <summary>
        /// Set to true only when a matching profile is found or created; it stays false when Init
        /// logs an exception.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public PrintToHDService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        ///     <para>Initialisiert den Druckertreiber.</para>
        ///     <para>Da der Druckertreiber ClawPdf nicht über die Windows-API installiert werden kann, benötigt man folgendes Skript:</para>
        ///     <para>%ProgramFiles(x86)%\clawPDF\clawPDF.exe /InitializeSettings</para>
        ///     <para>Dieses Skript legt das Basis-Profil in der Registry an, das dann nur noch anzupassen ist.</para>
        /// </summary>
        public void Init()
        {
            // Every failure below, including the explicit throws, is logged here rather than
            // passed on, so callers learn the outcome only through IsInitialized.
            try
            {
                #region Pruefen, dass das Hin-Schreiben in C:\ProgramData\... gewaehrleistet ist
                if (!Directory.Exists(HD_PRINTER_TARGET_DIR))
                {
                    Directory.CreateDirectory(HD_PRINTER_TARGET_DIR);
                }
                #endregion

                // Must run before PrinterMappings is opened, because that key only exists once the
                // base settings have been created.
                InitClawPdf();

                // Profil suchen
                RegistryKey? printerSubkey = null;

                var PrinterMappingsRegistryKey = Registry.CurrentUser.OpenSubKey(APPLICATION_SETTINGS + @"\PrinterMappings", true);

                // Every mapping is visited, so if several carry the HD printer name, the last one
                // found is the one linked to the profile.
                foreach (var subKeyName in PrinterMappingsRegistryKey.GetSubKeyNames())
                {
                    var subKey_CurrentPrinterMapping = PrinterMappingsRegistryKey.OpenSubKey(subKeyName, true);
                    var PrinterName = subKey_CurrentPrinterMapping.GetValue("PrinterName").ToString();
                    var isMatch = PrinterName == HD_PRINTER_NAME;
                    if (isMatch)
                    {
                        printerSubkey = subKey_CurrentPrinterMapping;
                    }
                }
                if (printerSubkey is null)
                {
                    throw new Exception("Virtueller Drucker nicht gefunden.");
                }

                using (RegistryKey? cpRegKey = Registry.CurrentUser.OpenSubKey(@"Software\clawSoft\clawPDF\Settings\ConversionProfiles", true))
                {
                    // Each existing profile with the HD printer name has its values enforced and
                    // marks the service as initialized, so no new profile is created.
                    foreach (var subKeyName in cpRegKey.GetSubKeyNames())
                    {
                        using var subKey = cpRegKey.OpenSubKey(subKeyName, true);
                        var profileName = subKey.GetValue("Name").ToString();

                        if (profileName == HD_PRINTER_NAME)
                        {
                            CheckProfile(subKey, printerSubkey);
                            IsInitialized = true;
                        }
                    }

                    // Profil Erstellen
                    if (!IsInitialized)
                    {
                        // numClasses holds the profile count and doubles as the next free index:
                        // for "5", key "5" is created and numClasses becomes "6".
                        var numClasses = cpRegKey.GetValue("numClasses").ToString();

                        // tempRoot verwenden wir, da das Profil "Default" Abhängigkeiten hat
                        using (RegistryKey? defaultKey = cpRegKey.OpenSubKey(
                            "0"
                        ))
                        {
                            // Profile "0" is used as the template that the new profile is copied
                            // from.
                            var next = int.Parse(numClasses).ToString();
                            using (RegistryKey? newSubkey = cpRegKey.CreateSubKey(next, true))
                            {
                                cpRegKey.SetValue("numClasses", (int.Parse(numClasses) + 1).ToString());

                                newSubkey.SetValue("Name", HD_PRINTER_NAME);

                                // Default Profilinhalter überschreiben
                                CopySubtree(defaultKey, newSubkey);
                                // Name is written again because CopySubtree overwrites it with the
                                // template's Name; a fresh Guid keeps the new profile from sharing
                                // the template's identity.
                                newSubkey.SetValue("Name", HD_PRINTER_NAME);
                                newSubkey.SetValue("Guid", Guid.NewGuid());

                                // Applies the required values and points the printer mapping at
                                // the new profile's Guid.
                                CheckProfile(newSubkey, printerSubkey);
                            }
                        }
                        IsInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler bei der Initialisierung des Obleza Digital-Druckers.");
            }
        }

        /// <summary>
        /// Runs only when the base settings key is missing. It looks for the executable under
        /// Program Files (x86), then under Program Files, and starts it with /InitializeSettings.
        /// It waits at most 10000 ms, or 10 s, for it to exit and then checks the key again. Each
        /// failed step throws, and Init logs the exception.
        /// </summary>
        private void InitClawPdf()
        {
            if (!ClawPdfBaseKeyExists())
            {
                _logger.LogInformation("clawPDF Basiseinrichtung nicht gefunden. Versuche Initialisierung mittels clawpdf.exe /InitializeSettings");

                var clawPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    @"clawpdf\clawPDF.exe"
                    );

                if (!File.Exists(clawPath))
                {
                    clawPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        @"clawpdf\clawPDF.exe"
                        );
                }

                if (!File.Exists(clawPath))
                    throw new Exception("clawPDF.exe wurde nicht gefunden.");

                _logger.LogInformation($"clawPDF Basiseinrichtung wird gestartet von: {clawPath}");

                var clawProcess = Process.Start(new ProcessStartInfo(clawPath, "/InitializeSettings"));
                var finishedInTime = clawProcess.WaitForExit(10000);
                if (!finishedInTime)
                    throw new Exception("Timeout bei clawPDF Basiseinrichtung!");

                if (!ClawPdfBaseKeyExists())
                    throw new Exception("clawPDF Basiseinrichtung nach Initialisierung nicht gefunden!!");
            }
        }

        private bool ClawPdfBaseKeyExists()
        {
            using var clawBaseKey = Registry.CurrentUser.OpenSubKey(@"Software\clawSoft\clawPDF");
            return clawBaseKey != null;
        }

        /// <summary>
        /// Copies every value of the source key and then recurses into each subkey depth-first,
        /// creating the matching target subkey before filling it.
        /// </summary>
        private void CopySubtree(RegistryKey? from, RegistryKey? to)
        {
            foreach (var valueName in from.GetValueNames())
            {
                to.SetValue(valueName, from.GetValue(valueName));
            }

            foreach (var subkeyName in from.GetSubKeyNames())
            {
                using (var dst = to.CreateSubKey(subkeyName, true))
                {
                    CopySubtree(from.OpenSubKey(subkeyName), dst);
                }
            }
        }

        /// <summary>
        /// Writes a value only when the current one differs, so repeated Init calls leave an
        /// already correct profile unchanged. After the AutoSave and profile values, it links the
        /// printer mapping's ProfileGuid and the application's LastUsedProfileGuid to this
        /// profile's Guid.
        /// </summary>
        private void CheckProfile(RegistryKey? subKey, RegistryKey? printerSubkey)
        {
            var hdProfiles = new System.Collections.Generic.List<(string, string)>
            {
                ("OpenViewer", "False"),
                ("SkipPrintDialog", "True"),
                ("ShowProgress", "False"),
                ("FileNameTemplate", "HD_<PrintJobName>_<DateTime:yyyyMMdd_HHmmss>"),
                ("OutputFormat", "Pdf")
            };

            // https://www.clawsoft.com/clawpdf_settings/HKCU/Software/clawSoft/clawPDF/Settings/ConversionProfiles/ConversionProfile/AutoSave
            var autoSaveSettings = new System.Collections.Generic.List<(string, string)>
            {
                ("TargetDirectory", HD_PRINTER_TARGET_DIR.Replace(@"\", @"\\")),
                ("Enabled", "True"),
            };

            using (RegistryKey autoSaveKey = subKey.OpenSubKey("AutoSave", true))
            {
                foreach (var targetNameValue in autoSaveSettings)
                {
                    var currentValue = autoSaveKey.GetValue(targetNameValue.Item1).ToString();
                    if (currentValue != targetNameValue.Item2)
                    {
                        autoSaveKey.SetValue(targetNameValue.Item1, targetNameValue.Item2);
                    }
                }
            }

            foreach (var targetNameValue in hdProfiles)
            {
                var currentValue = subKey.GetValue(targetNameValue.Item1).ToString();
                if (currentValue != targetNameValue.Item2)
                {
                    subKey.SetValue(targetNameValue.Item1, targetNameValue.Item2);
                }
            }

            var profileGuid = subKey.GetValue("Guid").ToString();
            var printerProfileGuid = printerSubkey.GetValue("ProfileGuid").ToString();
            if (printerProfileGuid != profileGuid)
            {
                printerSubkey.SetValue("ProfileGuid", profileGuid);
            }

            using (RegistryKey appSettings =
                Registry.CurrentUser.OpenSubKey(APPLICATION_SETTINGS, true))
            {
                var lastUsedProfile = appSettings.GetValue(
                    "LastUsedProfileGuid").ToString();
                if (lastUsedProfile != profileGuid)
                {
                    appSettings.SetValue("LastUsedProfileGuid", profileGuid);
                }
            }
        }

        /// <summary>
        /// The Created handler is registered before existing files are listed, so files saved
        /// during the startup scan are still picked up by the watcher.
        /// </summary>
        public void StartWatcher()
        {
            if (!Directory.Exists(HD_PRINTER_TARGET_DIR))
            {
                Directory.CreateDirectory(HD_PRINTER_TARGET_DIR);
            }

            FileSystemWatcher watcher = new FileSystemWatcher(HD_PRINTER_TARGET_DIR);
            watcher.Created += new FileSystemEventHandler(Watcher_Created);
            watcher.EnableRaisingEvents = true;

            var files = Directory.GetFiles(HD_PRINTER_TARGET_DIR);
            foreach (var file in files)
            {
                // Existing files are handed on at once without the readiness wait used for newly
                // created files.
                ProcessFile(file, Interlocked.Increment(ref _fileCounter));
            }
        }

        /// <summary>
        /// Moves the work off the watcher's event thread, because waiting for the printer to
        /// release the file can take several polling rounds.
        /// </summary>
        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            var path = e.FullPath;
            Task.Run(() =>
            {
                if (WaitUntilFileReady(path))
                {
                    ProcessFile(path, Interlocked.Increment(ref _fileCounter));
                }
            });
        }

        /// <summary>
        /// Polls every 500 ms until the file can be opened with FileShare.None, which only succeeds
        /// once no other process holds it. It returns true at that point, or false if the file
        /// disappears first.
        /// </summary>
        private static bool WaitUntilFileReady(string path)
        {
            while (File.Exists(path))
            {
                try
                {
                    using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(500);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a client-alive id and starts the asynchronous import with the job number 400000 +
        /// 100 * fileNumber, so file number 3 gives 400300. On a successful result the continuation
        /// activates the documents under that id, ends the id and deletes the file. Exceptions
        /// thrown while starting the task are logged in the catch below.
        /// </summary>
        private void ProcessFile(string name, int fileNumber)
        {
            try
            {
                long? aliveId = ElroZo.DocumentManager.ClientAliveSystem_GetId_ForScan();
                Task<ScanDAL.HDScan.ScanExitCode> task = ScanDAL.HDScan.ScanProcessHelper.DoFromFileAsync(ElroZo.DocumentManagerConnector.ConnStr, name, 400000 + 100 * fileNumber, 1, (long)aliveId, false);
                task.ContinueWith((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        if (t.Result.IsSuccess)
                        {
                            ElroZo.DocumentManager.ActivateDokumentsWithClientAliveSystemId((long)aliveId);
                            ElroZo.DocumentManager.ClientAliveSystem_DieForScan((long)aliveId);
                            File.Delete(name);
                        }
                        else
                        {
                            // An unsuccessful result leaves the file in the folder, where the next
                            // StartWatcher startup scan picks it up again.
                            _logger.LogError("Fehler beim automatischen Einlesen in die Queue, Exit-Code {exitCode} Meldung {msg}", t.Result.Code, t.Result.Message);
                        }
                    }
                    else if (t.IsFaulted)
                    {
                        // A faulted task is logged with its AggregateException, and the file also
                        // stays in place.
                        _logger.LogError(t.Exception, "Fehler beim automatischen Einlesen in die Queue.");
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim automatischen Einlesen in die Queue.");
            }
        }

        public void StopWatcher()
        {
        }
    }
}
