// Stand-in for the Vintasoft barcode reader (not served by the registry): the setting enums the
// callers name.
using System;

namespace Vintasoft.Barcode
{
    /// <summary>Barcode symbologies to search for; combined as flags.</summary>
    [Flags]
    public enum BarcodeType
    {
        None = 0,
        Code128 = 1,
        DataMatrix = 2,
        QRCode = 4
    }

    /// <summary>Directions the image is searched in; combined as flags.</summary>
    [Flags]
    public enum ScanDirection
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Angle45and135 = 4
    }

    /// <summary>How grey values are split into dark and light.</summary>
    public enum ThresholdMode
    {
        /// <summary>One threshold for the whole image.</summary>
        Global,
        /// <summary>A threshold taken from each pixel's neighbourhood.</summary>
        Bernsen
    }
}
