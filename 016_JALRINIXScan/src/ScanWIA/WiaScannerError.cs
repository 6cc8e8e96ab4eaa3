namespace ScanWIA
{
    /// <summary>
    /// Errors of the WIA scanner, taken from the HRESULT of its COMException.
    /// </summary>
    public enum WiaScannerError
    {
        Unknown,
        PaperJam,
        PaperEmpty,
        Offline,
        Busy,
        DeviceLocked,
        NoDeviceAvailable,
        ClassNotRegistered,
        NoInternetOnline
    }
}
