/*
 * Runs a command-line tool that sets up logging, Sentry reporting and a Unity container with
 * database services, then dispatches on the first argument to choose a scanner, scan pages from a
 * WIA scanner, or import a file or zip archive, returning an integer exit code. Scanning and
 * import both build ScanData entries, take a rotation angle and identifiers from non-eroded
 * barcodes, turn images by 180 degrees when that angle lies between 160 and 200, and upload the
 * list with the connection string decoded in Main. WIA failures become exit codes through
 * ToExitCode. Sentry shutdown and logging shutdown run in Main's finally block.
 */
#region Using

using QUAVABEX.Unity;
using Microsoft.Extensions.Logging;
using ScanDAL;
using ScanDAL.HDScan;
using ScanWIA;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Unity;

#endregion

namespace JALRINIX.Scan
{
  /// <summary>
  /// Holds the logger factory and logger used by the command handlers; Main creates an instance
  /// only after checking that arguments exist.
  /// </summary>
  public class Program
  {
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    /// <summary>
    /// Registry subkey under the current user where the chosen default scanner is stored; it is
    /// also handed to scanner initialization in ScanLogic.
    /// </summary>
    private const string REGPATH = "Software\\Obleza Telnovia Apotheker-AG\\Obleza Digital";

    [STAThread]
    public static int Main(string[] args)
    {
      // Declared outside the try block so the finally block can reach it; it stays null if
      // compartment creation throws, which is why StopLogging is called null-conditionally.
      QUAVABEX.Logging.LogCompartment loggingCompartment = null;
      try
      {
        JALRINIX.Common.Module.EventReporter.SentryReporter sentryReporter;
        (loggingCompartment, sentryReporter) = JALRINIX.Common.Module.Logging.LoggerHelper.CreateLoggingCompartment("HDScan", JALRINIX.Common.Module.EventReporter.SentryReporter.Project.HD_Scan);

        // The category is built from nameof parts and evaluates to "JALRINIX.Scan.Program.Main".
        var logger = loggingCompartment!.LoggerFactory.CreateLogger($"{nameof(JALRINIX)}.{nameof(Scan)}.{nameof(Program)}.{nameof(Main)}");

        var container = new UnityContainer();
        container.AddExtension(new RegistrationTrackingExtension(loggingCompartment!.LoggerFactory));

        // Needed for DI of the logger factory of compartment
        container.AddExtension(new Unity.Microsoft.Logging.LoggingExtension(loggingCompartment.LoggerFactory));
        container.AddNewExtension<Unity.Interception.ContainerIntegration.Interception>();
        // Registering the factory instance lets services resolved from the container receive this
        // compartment's ILoggerFactory.
        container.RegisterInstance(loggingCompartment.LoggerFactory);
        // ScanService has an optional dependency on JALRINIX DLLs
        // That's why we have to switch the config paths to the JALRINIX dlls but we need the connection string before that
        JALRINIX.Common.ConfigMgmt.FindDBAndSetConnStrFromFile(logger);
        JALRINIX.Common.ContainerSetup.ConfigureMsSQL(container, loggingCompartment!.LoggerFactory);    // we need to use LoggerFactory in service instances
        JALRINIX.Common.ContainerSetup.ConfigureServices(container);

        // The lambdas defer resolving the settings service and reading the captured sentryReporter
        // until InitSentryWithDb invokes them, after the container has been configured above.
        JALRINIX.Common.Module.Logging.LoggerHelper.InitSentryWithDb(logger, () => container.Resolve<JALRINIX.Common.Services.IEinstellungenService>(), () => sentryReporter);

        // parse argument
        if (args.Length == 0)
        {
          // With no arguments no Program instance is created and usage is logged before returning.
          logger.LogError("Das Programm kann nicht ohne Argumente aufgerufen werden.");
          PrintUsage(logger);
          return ScanExitCode.INVALID_ARGUMENTS;
        }

        var program = new Program(loggingCompartment.LoggerFactory, loggingCompartment.LoggerFactory.CreateLogger<Program>());
        // Lower-casing makes commands case-insensitive, so the usage text's "--selectDevice"
        // matches the "--selectdevice" comparison.
        var command = args[0].ToLowerInvariant();
        if (command == "/?" || command == "--help")
        {
          PrintUsage(logger);
          return 0;
        }
        else if (command == "/selectdevice" || command == "--selectdevice")
        {
          return program.DoSelectDevice();
        }
        else
        {
          var con = "";
          // Since zero arguments were already rejected, this means two or more; with exactly one
          // argument con stays empty and the length checks in DoScan and DoFile reject the call.
          if (args.Length != 0 && args.Length != 1)
          {
            try
            {
              // Any exception from decoding index 1 is reported as INVALID_ARGUMENTS before any
              // command runs.
              con = ScanDAL.ScanDALUtils.DecodeFrom64(args[1]);
            }
            catch (Exception)
            {
              logger.LogError("Das Programm konnte das Argumente auf Index 1 nicht parsen.");
              PrintUsage(logger);
              return ScanExitCode.INVALID_ARGUMENTS;
            }
          }

          if (command == "/scan" || command == "--scan")
          {
            return program.DoScan(args, con);
          }
          else if (command == "/file" || command == "--file")
          {
            return program.DoFile(args, con);
          }
          else
          {
            logger.LogError("Das Programm konnte die Argumente nicht verarbeiten.");
            PrintUsage(logger);
            return ScanExitCode.INVALID_ARGUMENTS;
          }
        }
      }
      finally
      {
        // Runs on every return and on exceptions, including the early argument-error returns,
        // closing the Sentry session as Exited.
        Sentry.SentrySdk.EndSession(Sentry.SessionEndStatus.Exited);
        Sentry.SentrySdk.Close();
        loggingCompartment?.StopLogging();
      }
    }

    /// <summary>
    /// On the command-line, "/?" will print a usage synopsis.
    /// </summary>
    /// <param name="logger">The logger object.</param>
    private static void PrintUsage(ILogger logger)
    {
      // Argument positions here match the index checks in DoScan and DoFile; the first <?> is
      // index 1, decoded in Main, and the file command's second <?> is the upload argument at
      // index 3.
      logger.LogInformation("Usage: JALRINIX.Scan.exe <command> [<args] , where the following commands are supported\r\n" +
        "      --selectDevice    : Shows a dialog to choose the scanner.\r\n" +
        "      --scan <?> <QueueId> <AliveId> <ScannerId> <Dark> <Rotate> <BrightnessOffset>    : Scans images from the scanner and stores it in the queue.\r\n" +
        "      --file <?> <FilePath> <?> <QueueId> <AliveId> <Rotate> [--moveBackup]    : Reads the file from the filesystem and stores it in the queue.\r\n");
    }

    public Program(ILoggerFactory loggerFactory, ILogger logger)
    {
      // Both dependencies are mandatory; null fails construction immediately.
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    private int DoSelectDevice()
    {
      try
      {
        _logger.LogInformation("SelectDevice Dialog wird angezeigt.");
        // A null result skips the registry write and still returns 0.
        var selectDeviceResult = Utils.ShowDeviceSelection();
        if (selectDeviceResult != null)
        {
          try
          {
            _logger.LogInformation("SelectDevice Dialog hat ein Ergebnis geliefert, dies wird in die Registry übernommen.");
            // change according to https://visualstudio.microsoft.com/de/security-update-ms16-111/
            var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REGPATH);
            registryKey.SetValue("DefaultScanner", selectDeviceResult.Item1);
            registryKey.SetValue("DefaultScannerName", selectDeviceResult.Item2);
          }
          catch (Exception ex)
          {
            _logger.LogError(ex, "Fehler beim Speichern des ausgewählten Scanners in der Registry (Current User).");
            return ScanExitCode.GENERIC_ERROR;
          }
        }

        _logger.LogInformation("SelectDevice erfolgreich ausgeführt, beende Programm.");
        return 0;
      }
      catch (COMException ex)
      {
        // Wrapping the COMException lets the same WIA-error-to-exit-code mapping used for scanning
        // apply here.
        var exitCode = new WiaOperationException("", ex).ToExitCode();
        _logger.LogError(ex, "Fehler bei SelectDevice. " + exitCode.Message);
        return exitCode.Code;
      }
    }

    private int DoScan(string[] args, string con)
    {
      // Exactly eight arguments are required; the || chain stops at the first failure, e.g.
      // "--scan x 5 7 dev 0 abc 2" fails on Rotate at index 6.
      if (args.Length != 8 ||
          !int.TryParse(args[2], out var queueId) ||
          !long.TryParse(args[3], out var aliveId) ||
          !int.TryParse(args[5], out var dark) ||
          !int.TryParse(args[6], out var rotate) ||
          !int.TryParse(args[7], out var helligkeitsOffset))
      {
        _logger.LogError("Die angegebenen Argumente passen nicht für das Scannen.");
        PrintUsage(_logger);
        return ScanExitCode.INVALID_ARGUMENTS_SCAN;
      }
      // The scanner id is passed through as text without validation.
      var scannerId = args[4];
      try
      {
        _logger.LogInformation("Beginne mit dem Scannen und Abspeichern der Datei.");
        // bDuplex is false, so DoBelegScan stops only when the device has no feeder or a WIA
        // exception ends the batch.
        var exitCode = ScanLogic.DoScan(_loggerFactory, con, queueId, aliveId, scannerId, REGPATH, dark, rotate, helligkeitsOffset, bDuplex: false);
        if (exitCode.IsSuccess)
        {
          _logger.LogInformation("Das Scannen und Abspeichern der Datei war erfolgreich.");
        }
        else
        {
          _logger.LogInformation("Das Scannen und Abspeichern der Datei war nicht erfolgreich. " + exitCode.Message);
        }
        return exitCode.Code;
      }
      catch (WiaOperationException ex)
      {
        // WiaOperationException is caught first so WIA error codes map to specific exit codes
        // instead of the generic SCAN_GENERIC_ERROR below.
        var exitCode = ex.ToExitCode();
        _logger.LogError(ex, exitCode.Message);
        return exitCode.Code;
      }
      catch (System.IO.FileNotFoundException ex)
      {
        _logger.LogError(ex, "Fehler beim Scannen, die Exception weist auf ein Problem mit dem Scannertreiber oder dem Scanner hin. --> Neustart/Neuinstallation des Treibers probieren?");
        return ScanExitCode.SCAN_MAYBE_DRIVER;  // neuer return code für File not Found Exception
      }
      catch (InvalidOperationException ex)
      {
        // InvalidOperationException gets the same driver-related code as FileNotFoundException.
        _logger.LogError(ex, "Fehler beim Scannen, die Exception weist auf ein Problem mit dem Scannertreiber oder dem Scanner hin. --> Neustart/Neuinstallation des Treibers probieren?");
        return ScanExitCode.SCAN_MAYBE_DRIVER;  // neuer return code für Invalid Operation Exception
      }
      catch (Exception ex)
      {
        // The general handler must stay last; placed earlier it would hide the specific mappings
        // above.
        _logger.LogError(ex, "Fehler beim Scannen.");
        return ScanExitCode.SCAN_GENERIC_ERROR;
      }
    }

    private int DoFile(string[] args, string con)
    {
      // The backup switch is recognized only as the eighth argument; any other eighth value fails
      // the validation that follows.
      var moveImportedFilesToBackupFolder = args.Length == 8 && (args[7].ToLowerInvariant() == "/movebackup" || args[7].ToLowerInvariant() == "--movebackup");

      // Example: seven numeric-valid arguments import without moving; eight with "--moveBackup"
      // also move the source afterwards; eight with anything else are rejected.
      if ((args.Length != 7 && args.Length != 8) ||
          (args.Length == 8 && !moveImportedFilesToBackupFolder) ||
          !int.TryParse(args[3], out var uploadArg) ||
          !int.TryParse(args[4], out var queueId) ||
          !long.TryParse(args[5], out var aliveId) ||
          !int.TryParse(args[6], out var rotate))
      {
        _logger.LogError("Die angegebenen Argumente passen nicht für das Einlesen von Dateien.");
        PrintUsage(_logger);
        return ScanExitCode.INVALID_ARGUMENTS_FILE;
      }

      var path = args[2];
      try
      {
        _logger.LogInformation("Beginne mit dem Einlesen und Abspeichern der Datei.");
        // The same two library initializations ScanLogic.Init performs before scanning.
        ScanData.InitLibs();
        ScanData.InitLibsX86Only();
        List<ScanData> lstSD;
        // Lower-casing makes the extension test case-insensitive, so "SCANS.ZIP" is read as an
        // archive.
        if (path.ToLower().EndsWith(".zip"))
        {
          lstSD = DocumentScan.DoLoadDokumentsFromZipArchive(path);
        }
        else
        {
          lstSD = DocumentScan.DoLoadDokumentFromFile(path);
        }
        foreach (var sd in lstSD)
        {
          double Angle = 0;
          // Besides returning the angle, GetRotation writes SgNr, SvNr, NAR and HERNAR into sd.
          Angle = ScanLogic.GetRotation(sd.lstBarcodes, sd, Angle);
          // Thumbnail bitmaps are created only for non-binary entries, from the low- and
          // high-resolution byte arrays.
          if (!sd.IsBinaryFile())
          {
            var ms = new System.IO.MemoryStream(sd.BitmapLowRes);
            sd.docScan.Thumb1_BMP = new System.Drawing.Bitmap(ms);
            ms = new System.IO.MemoryStream(sd.BitmapHighRes);
            sd.docScan.Thumb2_BMP = new System.Drawing.Bitmap(ms);
          }
          sd.docScan.SetData(sd.ImageBytes);
          // The same DocumentScan is passed as both docScan and ds, so rotated thumbnails and data
          // come from one object.
          ScanLogic.CheckAngleRotate(sd.docScan, sd.docScan, sd, Angle);
        }
        // Upload happens once after all entries are processed; an exception in any entry skips
        // upload and the backup move.
        ScanData.UploadImages(lstSD, con, uploadArg, queueId, aliveId);
        if (moveImportedFilesToBackupFolder)
        {
          // Reached only after a successful upload, so the source file stays in place when import
          // fails.
          MoveToBackupFolder(path);
        }
        _logger.LogInformation("Das Einlesen und Abspeichern der Datei war erfolgreich.");
      }
      catch (NotSupportedImageException ex)
      {
        // Caught before the general handler so unsupported formats get their own exit code.
        _logger.LogError(ex, "Fehler beim Verarbeiten der Datei '{path}'.", new[] { (object)path });
        return ScanExitCode.FILE_NOT_SUPPORTED_FORMAT;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Fehler beim Verarbeiten der Datei '{path}'.", new[] { (object)path });
        return ScanExitCode.FILE_GENERIC_ERROR;
      }
      return 0;
    }

    private static void MoveToBackupFolder(string importedFilePath)
    {
      // The backup folder is a fixed-name subfolder of the imported file's own directory, created
      // on demand.
      var containingFolder = System.IO.Directory.GetParent(importedFilePath);
      var backupFolderName = "Obleza Digital Importiert";
      var backupFolderPath = System.IO.Path.Combine(containingFolder.ToString(), backupFolderName);
      var fileName = System.IO.Path.GetFileName(importedFilePath);
      var targetPath = System.IO.Path.Combine(backupFolderPath, fileName);
      if (!System.IO.Directory.Exists(backupFolderPath))
      {
        System.IO.Directory.CreateDirectory(backupFolderPath);
      }
      if (System.IO.File.Exists(targetPath))
      {
        // Numbering starts at 2: if "a.pdf" exists, candidates are "a (2).pdf", "a (3).pdf" and so
        // on until one is free; D1 only sets a minimum of one digit.
        int suffix = 1;
        bool exists;
        var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
        var extension = System.IO.Path.GetExtension(fileName);
        do
        {
          int newSuffix = suffix + 1;
          var newFileName = $"{fileNameWithoutExtension} ({newSuffix:D1}){extension}";
          targetPath = System.IO.Path.Combine(backupFolderPath, newFileName);
          exists = System.IO.File.Exists(targetPath);
          suffix++;
        }
        while (exists);
      }
      // The target name was checked as free just above; File.Move fails if a file appears there in
      // between.
      System.IO.File.Move(importedFilePath, targetPath);
    }
  }

  /// <summary>
  /// Maps a WiaOperationException's error code to a ScanExitCode, folding related WIA errors into
  /// one code and anything unlisted into SCAN_GENERIC_ERROR.
  /// </summary>
  public static class ScanExitCodeExtensions
  {
    public static ScanExitCode ToExitCode(this WiaOperationException exception)
    {
      int num;
      switch (exception.ErrorCode)
      {
        case WiaScannerError.Offline:
        case WiaScannerError.NoDeviceAvailable:
          num = ScanExitCode.SCAN_NO_DEVICE_AVAILABLE;
          break;
        case WiaScannerError.Busy:
        case WiaScannerError.DeviceLocked:
          num = ScanExitCode.SCAN_DEVICE_BUSY;
          break;
        case WiaScannerError.ClassNotRegistered:
          num = ScanExitCode.SCAN_WIA_LIB_MISSING;
          break;
        case WiaScannerError.PaperJam:
          num = ScanExitCode.SCAN_PAPER_JAM;
          break;
        case WiaScannerError.PaperEmpty:
          num = ScanExitCode.SCAN_PAPER_EMPTY;
          break;
        // Mapped to SCAN_CANCELLED, which DoBelegScan treats like an empty feeder, as the normal
        // end of a batch.
        case WiaScannerError.NoInternetOnline:
          num = ScanExitCode.SCAN_CANCELLED;
          break;
        default:
          num = ScanExitCode.SCAN_GENERIC_ERROR;
          break;
      }
      return new ScanExitCode(num);
    }
  }

  public class ScanLogic
  {
    private readonly ILogger _logger;

    /// <summary>
    /// Creates a ScanLogic, initializes libraries and scanner, scans, sorts by ScanId and uploads
    /// with upload argument 0; the scan's exit code is returned even when pages were uploaded, and
    /// a failed Init returns GENERIC_ERROR without scanning.
    /// </summary>
    internal static ScanExitCode DoScan(ILoggerFactory loggerFactory, string ConnectionString, int iQueue, long lAliveId, string scannerId, string REGPATH, int iDark, int iRotate, int iHelligkeitsOffset, bool bDuplex)
    {
      var scanLogic = new ScanLogic(loggerFactory.CreateLogger<ScanLogic>());
      if (!scanLogic.Init(scannerId, REGPATH, bDuplex))
      {
        return new ScanExitCode(ScanExitCode.GENERIC_ERROR);
      }
      var (lstScanDaten, exitCode) = scanLogic.DoBelegScan(iDark, iRotate, iHelligkeitsOffset, bDuplex);
      // Bilder für Upload sortieren
      if (lstScanDaten.Count > 0)
      {
        // Pages are added by ScanFinished callbacks in completion order; sorting by ScanId
        // restores scan order before upload.
        lstScanDaten = lstScanDaten.OrderBy(n => n.ScanId).ToList();
        ScanData.UploadImages(lstScanDaten, ConnectionString, 0, iQueue, lAliveId);
      }
      return exitCode;
    }

    public ScanLogic(ILogger logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    private bool Init(string scannerId, string REGPATH, bool bDuplex)
    {
      ScanData.InitLibs();
      ScanData.InitLibsX86Only();
      return Utils.InitScanner(scannerId, REGPATH, bDuplex);
    }

    /// <summary>
    /// Each loop pass starts one asynchronous page scan and waits until the in-flight counter i
    /// returns to zero; the handler builds the ScanData, adds it under _lock and decrements i via
    /// Interlocked, then the loop continues while a feeder is present.
    /// </summary>
    private (List<ScanData>, ScanExitCode) DoBelegScan(int iDark, int iRotate, int iHelligkeitsOffset, bool bDuplex)
    {
      _logger.LogDebug("Starte DoBelegScan mit Endlosschleife.");
      var lst = new List<ScanData>();
      int i = 0, iPages = 0;
      var _lock = new object();
      int iCount = 1;
      while (true)
      {
        try
        {
          var docScan = new DocumentScan();
          docScan.ScanId = iCount++;
          docScan.Dark = iDark;
          docScan.Rotate = iRotate;
          docScan.HelligkeitsOffset = iHelligkeitsOffset;
          docScan.ScanFinished += ds =>
          {
            // The handler polls every 50 ms until barcode recognition has filled Barcodes; there
            // is no timeout.
            while (ds.Barcodes == null)
            {
              Thread.Sleep(50);
            }

            var sd = new ScanData();
            sd.ScanId = ds.ScanId;
            sd.Typ = "GIF";
            sd.ImageBytes = ds.Data;
            sd.BitmapLowRes = ds.BitmapThumb;
            sd.BitmapHighRes = ds.BitmapHighRes;
            DocumentScan.DoBarcodeVerarbeitung(ds, sd);
            double Angle = 0;
            Angle = GetRotation(ds.Barcodes.Where(b => b.Erode == false).ToList(), sd, Angle);
            CheckAngleRotate(docScan, ds, sd, Angle);
            lock (_lock)
            {
              lst.Add(sd);
            }
            Interlocked.Increment(ref iPages);
            Interlocked.Decrement(ref i);
          };
          docScan.ScanAsync(Utils.GetWiaScannerAdapter, ScanImageConv, iDark, iRotate, iHelligkeitsOffset, docScan.ScanId);
          Interlocked.Increment(ref i);

          while (i != 0)
          {
            Thread.Sleep(50);
          }

          // Without a feeder the method returns after one page; with bDuplex, iCount is 3 after
          // the second page, so two pages are taken. Otherwise scanning continues until a WIA
          // exception.
          if (!Utils.HasFeeder || (bDuplex && iCount > 2))
          {
            return (lst, new ScanExitCode(0));
          }
        }
        catch (WiaOperationException ex)
        {
          var exitCode = ex.ToExitCode();
          // End of paper or cancellation ends the batch: outstanding handlers are awaited, then
          // success is returned if any page was collected, else the code, e.g. SCAN_PAPER_EMPTY
          // for an empty feeder on the first page.
          if (exitCode.Code == ScanExitCode.SCAN_PAPER_EMPTY || exitCode.Code == ScanExitCode.SCAN_CANCELLED)
          {
            _logger.LogInformation(ex, "Scanner hat das Ende der Scans gemeldet. " + exitCode.Message);

            while (i != 0)
            {
              Thread.Sleep(50);
            }
            return (lst, lst.Any() ? new ScanExitCode(0) : exitCode);
          }
          else
          {
            _logger.LogError(ex, "Fehler beim Scannen. " + exitCode.Message);
            // Other WIA errors return the pages gathered so far, and DoScan still uploads them.
            return (lst, exitCode);
          }
        }
      }
    }

    /// <summary>
    /// Adapts Utils.ScanImage's result to DocumentScan.WiaScanResult2 by copying HasFeeder, Image
    /// and PostProcessing_iDark.
    /// </summary>
    public static DocumentScan.WiaScanResult2 ScanImageConv(IDisposable ScannerAdapter, ImageFormat imageFormat, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration)
    {
      var wiaScanResult = Utils.ScanImage(ScannerAdapter, imageFormat, iDark, iRotate, iHelligkeitsOffset, iIteration);
      return new DocumentScan.WiaScanResult2
      {
        HasFeeder = wiaScanResult.HasFeeder,
        Image = wiaScanResult.Image,
        PostProcessing_iDark = wiaScanResult.PostProcessing_iDark,
      };
    }

    /// <summary>
    /// Walks non-eroded barcodes in list order; each matching medication, SVNR, NAR or HERNAR
    /// barcode overwrites Angle, so the last match wins, while SG_Alt sets only SgNr. With no match
    /// the incoming Angle is returned unchanged.
    /// </summary>
    public static double GetRotation(List<Barcode> lstBarcodes, ScanData sd, double Angle)
    {
      foreach (var b in lstBarcodes.Where(b => b.Erode == false))
      {
        if (b.Typ == BarcodeTyp.Medikament && Barcode.IsAufgedruckteRezeptNummer(b.Code))
        {
          Angle = b.Angle;
        }
        if (b.Typ == BarcodeTyp.SG_Alt && Barcode.IsSGNummer(b.Code))
        {
          sd.SgNr = b.Code;
        }
        if (b.Typ == BarcodeTyp.SVNR && Barcode.IsSvnr(b.Code))
        {
          sd.SvNr = b.Code;
          Angle = b.Angle;
        }
        if (b.Typ == BarcodeTyp.NAR)
        {
          sd.NAR = b.Code;
          Angle = b.Angle;
        }
        if (b.Typ == BarcodeTyp.HERNAR)
        {
          sd.HERNAR = b.Code;
          Angle = b.Angle;
        }
      }
      return Angle;
    }

    public static void CheckAngleRotate(DocumentScan docScan, DocumentScan ds, ScanData sd, double Angle)
    {
      // A page counts as upside down for angles from 160 to 200 inclusive; 175 triggers rotation,
      // 90 or 270 do not.
      if (Angle != 0 && Angle >= 160 && Angle <= 200)
      {
        docScan.Thumb1_BMP.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
        docScan.Thumb2_BMP.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
        // Thumbnails are rotated and saved before sd copies BitmapThumb and BitmapHighRes from ds.
        docScan.SaveThumbs();
        sd.BitmapLowRes = ds.BitmapThumb;
        sd.BitmapHighRes = ds.BitmapHighRes;
        // The full image is decoded from ds.Data, turned 180 degrees and re-encoded as GIF to
        // replace sd.ImageBytes.
        using var ms = new System.IO.MemoryStream(ds.Data);
        var bmp = new System.Drawing.Bitmap(ms);
        bmp.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
        using var msGif = new System.IO.MemoryStream();
        bmp.Save(msGif, ImageFormat.Gif);
        sd.ImageBytes = msGif.ToArray();
      }
    }
  }
}
