// Stand-in for the Vintasoft barcode reader (not served by the registry): the reader settings the
// callers set.
namespace Vintasoft.Barcode
{
    public class ReaderSettings
    {
        public BarcodeType ScanBarcodeTypes { get; set; }

        public ScanDirection ScanDirection { get; set; } = ScanDirection.Horizontal;

        /// <summary>Reading stops once this many barcodes were found; 0 means no limit.</summary>
        public int ExpectedBarcodes { get; set; }

        /// <summary>The ZXing decoder always chooses its thresholds itself.</summary>
        public bool AutomaticRecognition { get; set; }

        /// <summary>Distance between scanned lines; the ZXing decoder picks its own rows.</summary>
        public int ScanInterval { get; set; } = 5;

        /// <summary>Results below this confidence (0..100) are dropped.</summary>
        public int MinConfidence { get; set; }

        /// <summary>When false, GS1 group separators are handed on as the text "&lt;FNC1&gt;".</summary>
        public bool TryTransmitGS1Value { get; set; }

        /// <summary>Removes single dark specks before reading.</summary>
        public bool RemovePeas { get; set; }

        public ThresholdMode ThresholdMode { get; set; } = ThresholdMode.Global;

        /// <summary>Widens dark areas by one pixel before reading, closing gaps in weak prints.</summary>
        public bool Erode { get; set; }
    }
}
