// Stand-in for the Vintasoft barcode reader (not served by the registry): the result of one read
// barcode, as the callers use it.
using Vintasoft.Barcode.BarcodeInfo;

namespace Vintasoft.Barcode
{
    public interface IBarcodeInfo
    {
        string Value { get; }

        BarcodeType BarcodeType { get; }

        /// <summary>0..1; 1 for a barcode whose checksum was verified.</summary>
        double ReadingQuality { get; }

        BarcodeRegion Region { get; }
    }
}

namespace Vintasoft.Barcode.BarcodeInfo
{
    /// <summary>
    /// Where a barcode lies in the image. Angle is the reading direction in degrees, clockwise
    /// in image coordinates (y down): 0 for an upright code, 180 for one upside down.
    /// </summary>
    public class BarcodeRegion
    {
        public BarcodeRegion(double angle)
        {
            Angle = angle;
        }

        public double Angle { get; }
    }

    internal class BarcodeInfoData : IBarcodeInfo
    {
        public string Value { get; set; }

        public BarcodeType BarcodeType { get; set; }

        public double ReadingQuality { get; set; }

        public BarcodeRegion Region { get; set; }
    }
}
