using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ScanDAL;

namespace ScanWIA
{
    /// <summary>
    /// Wrapper of the WIA scanner: device selection, connecting the scanner of a run and scanning
    /// one page at a time.
    /// </summary>
    public static class Utils
    {
        /// <summary>Brightness step of the scanner for "dunkel" (1) and "hell" (2).</summary>
        private const int HELLIGKEIT_SCHRITT = 250;

        private static WIA.Device _device;

        /// <summary>
        /// Whether the connected scanner has a document feeder; set by InitScanner and each scan.
        /// </summary>
        public static bool HasFeeder { get; private set; }

        /// <summary>
        /// Shows the WIA device dialog. Returns the chosen device's id and name, or null when the
        /// dialog was cancelled. Without any scanner the COMException of WIA is passed on.
        /// </summary>
        public static Tuple<string, string> ShowDeviceSelection()
        {
            var device = new WIA.CommonDialog().ShowSelectDevice(WIA.WiaDeviceType.ScannerDeviceType, true, false);
            if (device == null)
            {
                return null;
            }
            return Tuple.Create(device.DeviceID, device.Name);
        }

        /// <summary>
        /// Connects the scanner with the given id; an unknown id (the client passes "1" when none
        /// is set) takes the DefaultScanner from the registry under REGPATH, else the first scanner.
        /// Returns false when the scanner cannot be connected.
        /// </summary>
        public static bool InitScanner(string scannerId, string REGPATH, bool bDuplex)
        {
            var scanners = new WIA.DeviceManager().DeviceInfos.Where(d => d.Type == WIA.WiaDeviceType.ScannerDeviceType).ToList();
            if (scanners.Count == 0)
            {
                throw new WiaOperationException("Es ist kein Scanner verfügbar.", WiaScannerError.NoDeviceAvailable);
            }

            var scanner = scanners.FirstOrDefault(d => d.DeviceID == scannerId);
            if (scanner == null)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(REGPATH))
                {
                    var defaultScanner = key?.GetValue("DefaultScanner") as string;
                    scanner = scanners.FirstOrDefault(d => d.DeviceID == defaultScanner) ?? scanners[0];
                }
            }

            try
            {
                _device = scanner.Connect();
            }
            catch (COMException ex)
            {
                throw new WiaOperationException($"Der Scanner '{scanner.Name}' konnte nicht verbunden werden.", ex);
            }
            HasFeeder = _device.HasFeeder;
            return true;
        }

        /// <summary>
        /// The scanner connected by InitScanner, for one page.
        /// </summary>
        public static IDisposable GetWiaScannerAdapter()
        {
            if (_device == null)
            {
                throw new InvalidOperationException("Der Scanner wurde nicht initialisiert.");
            }
            return new WiaScannerAdapter(_device);
        }

        /// <summary>
        /// Scans one page in the given format. iDark (0 normal, 1 dunkel, 2 hell) and
        /// iHelligkeitsOffset set the scanner's brightness, so no darkening is left for the post
        /// processing. WIA errors come as WiaOperationException.
        /// </summary>
        public static WiaScanResult ScanImage(IDisposable ScannerAdapter, ImageFormat imageFormat, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration)
        {
            var device = ((WiaScannerAdapter)ScannerAdapter).Device;
            var helligkeit = iDark == DocumentScan.SCAN_DUNKEL ? -HELLIGKEIT_SCHRITT : iDark == DocumentScan.SCAN_HELL ? HELLIGKEIT_SCHRITT : 0;
            try
            {
                device.Brightness = helligkeit + iHelligkeitsOffset;
                var image = device.Transfer(imageFormat.Guid.ToString("B"));
                HasFeeder = device.HasFeeder;
                return new WiaScanResult
                {
                    Image = image.BinaryData,
                    HasFeeder = HasFeeder,
                    PostProcessing_iDark = 0
                };
            }
            catch (COMException ex)
            {
                throw new WiaOperationException($"Fehler beim Scannen der Seite {iIteration}.", ex);
            }
        }

        private sealed class WiaScannerAdapter : IDisposable
        {
            public WiaScannerAdapter(WIA.Device device)
            {
                Device = device;
            }

            public WIA.Device Device { get; private set; }

            public void Dispose()
            {
                Device = null;
            }
        }
    }

    public class WiaScanResult
    {
        public byte[] Image { get; set; }

        public bool HasFeeder { get; set; }

        public int PostProcessing_iDark { get; set; }
    }
}
