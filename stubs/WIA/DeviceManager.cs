// Stand-in for the WIA scanner device (Windows Image Acquisition), which exists only on Windows.
// Each folder named by the setting WIA.ImageFolder (app setting of the exe; the environment
// variable WIA_IMAGE_FOLDER overrides it; several folders separated by the path separator) is one scanner whose document
// feeder holds the image files of that folder, fed in name order.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace WIA
{
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0,
        ScannerDeviceType = 1,
        CameraDeviceType = 2,
        VideoDeviceType = 3
    }

    /// <summary>
    /// HRESULTs of the COMExceptions the devices throw.
    /// </summary>
    internal static class WiaHResult
    {
        public const int PaperEmpty = unchecked((int)0x80210003);
        public const int Offline = unchecked((int)0x80210005);
        public const int NoDeviceAvailable = unchecked((int)0x80210015);
        public const int Cancelled = unchecked((int)0x80210064);
    }

    /// <summary>
    /// Lists the scanners: one per configured folder.
    /// </summary>
    public class DeviceManager
    {
        public const string ImageFolderSetting = "WIA.ImageFolder";
        public const string ImageFolderVariable = "WIA_IMAGE_FOLDER";

        public IList<DeviceInfo> DeviceInfos
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable(ImageFolderVariable);
                if (string.IsNullOrWhiteSpace(setting))
                {
                    setting = ConfigurationManager.AppSettings[ImageFolderSetting];
                }
                if (string.IsNullOrWhiteSpace(setting))
                {
                    return new List<DeviceInfo>();
                }
                return setting.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(f => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f.Trim())))
                    .Select(f => new DeviceInfo(f))
                    .ToList();
            }
        }
    }

    public class DeviceInfo
    {
        internal DeviceInfo(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        public string DeviceID => "WIA-StandIn:" + Folder;

        public string Name => "Scanner " + Path.GetFileName(Folder.TrimEnd(Path.DirectorySeparatorChar));

        public WiaDeviceType Type => WiaDeviceType.ScannerDeviceType;

        /// <summary>
        /// A folder that does not exist is a scanner that is switched off.
        /// </summary>
        public Device Connect()
        {
            if (!Directory.Exists(Folder))
            {
                throw new System.Runtime.InteropServices.COMException($"Der Scanner '{Name}' ist offline.", WiaHResult.Offline);
            }
            return new Device(this);
        }
    }
}
