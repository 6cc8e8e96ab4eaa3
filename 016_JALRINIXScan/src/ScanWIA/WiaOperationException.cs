using System;
using System.Runtime.InteropServices;

namespace ScanWIA
{
    /// <summary>
    /// A failed WIA operation; ErrorCode tells which scanner error the HRESULT of the inner
    /// COMException stands for.
    /// </summary>
    public class WiaOperationException : Exception
    {
        private const int WIA_ERROR_PAPER_JAM = unchecked((int)0x80210002);
        private const int WIA_ERROR_PAPER_EMPTY = unchecked((int)0x80210003);
        private const int WIA_ERROR_OFFLINE = unchecked((int)0x80210005);
        private const int WIA_ERROR_BUSY = unchecked((int)0x80210006);
        private const int WIA_ERROR_DEVICE_LOCKED = unchecked((int)0x8021000D);
        private const int WIA_S_NO_DEVICE_AVAILABLE = unchecked((int)0x80210015);
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private const int ERROR_INTERNET_CANNOT_CONNECT = unchecked((int)0x80072EFD);

        public WiaOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = ToError((innerException as COMException)?.ErrorCode);
        }

        public WiaOperationException(string message, WiaScannerError errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public WiaScannerError ErrorCode { get; }

        private static WiaScannerError ToError(int? hresult)
        {
            switch (hresult)
            {
                case WIA_ERROR_PAPER_JAM: return WiaScannerError.PaperJam;
                case WIA_ERROR_PAPER_EMPTY: return WiaScannerError.PaperEmpty;
                case WIA_ERROR_OFFLINE: return WiaScannerError.Offline;
                case WIA_ERROR_BUSY: return WiaScannerError.Busy;
                case WIA_ERROR_DEVICE_LOCKED: return WiaScannerError.DeviceLocked;
                case WIA_S_NO_DEVICE_AVAILABLE: return WiaScannerError.NoDeviceAvailable;
                case REGDB_E_CLASSNOTREG: return WiaScannerError.ClassNotRegistered;
                case ERROR_INTERNET_CANNOT_CONNECT: return WiaScannerError.NoInternetOnline;
                default: return WiaScannerError.Unknown;
            }
        }
    }
}
