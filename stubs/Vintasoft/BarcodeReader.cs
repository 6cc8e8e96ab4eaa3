// Stand-in for the Vintasoft barcode reader (not served by the registry): reads Code128,
// DataMatrix and QR codes from an image by handing the decoding on to ZXing.Net. The settings
// the callers use are applied to the grey image before decoding (speck removal, erosion) or
// mapped onto the ZXing options (types, directions, binarizer, result limit).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Vintasoft.Barcode.BarcodeInfo;
using ZXing;
using ZXing.Common;

namespace Vintasoft.Barcode
{
    public class BarcodeReader
    {
        private const char GS = (char)29;

        public BarcodeReader()
        {
            Settings = new ReaderSettings();
        }

        public ReaderSettings Settings { get; }

        public IBarcodeInfo[] ReadBarcodes(Image image)
        {
            if (image == null)
                throw new ArgumentNullException(nameof(image));

            int width = image.Width;
            int height = image.Height;
            byte[] grey = ToGrey(image);

            if (Settings.RemovePeas)
                grey = RemoveSpecks(grey, width, height);
            if (Settings.Erode)
                grey = GrowDark(grey, width, height);

            var formats = new List<BarcodeFormat>();
            if ((Settings.ScanBarcodeTypes & BarcodeType.Code128) != 0) formats.Add(BarcodeFormat.CODE_128);
            if ((Settings.ScanBarcodeTypes & BarcodeType.DataMatrix) != 0) formats.Add(BarcodeFormat.DATA_MATRIX);
            if ((Settings.ScanBarcodeTypes & BarcodeType.QRCode) != 0) formats.Add(BarcodeFormat.QR_CODE);
            if (formats.Count == 0)
                return new IBarcodeInfo[0];

            Func<LuminanceSource, Binarizer> binarizer;
            if (Settings.ThresholdMode == ThresholdMode.Bernsen)
                binarizer = src => new HybridBinarizer(src);
            else
                binarizer = src => new GlobalHistogramBinarizer(src);

            var reader = new BarcodeReaderGeneric(null, binarizer, null);
            reader.Options.PossibleFormats = formats;
            reader.Options.TryHarder = true;
            // Anything beyond horizontal lets 1D codes be found turned by 90 degrees as well.
            bool turn = (Settings.ScanDirection & ~ScanDirection.Horizontal) != 0;

            var found = new List<IBarcodeInfo>();
            // The whole image first, then each cluster of dark pixels on its own: the 2D
            // detectors look for one symbol around the middle of what they are given, so a code
            // near the edge of a full page is found only in its own cut-out.
            var windows = new List<Rectangle> { new Rectangle(0, 0, width, height) };
            windows.AddRange(FindClusters(grey, width, height));
            foreach (Rectangle w in windows)
            {
                byte[] part = Crop(grey, width, w);
                Result[] results = reader.DecodeMultiple(new RGBLuminanceSource(part, w.Width, w.Height, RGBLuminanceSource.BitmapFormat.Gray8)) ?? new Result[0];
                double turnedBy = 0;
                if (results.Length == 0 && turn)
                {
                    // Turned a quarter clockwise; angles measured there are 90 degrees ahead.
                    results = reader.DecodeMultiple(new RGBLuminanceSource(TurnClockwise(part, w.Width, w.Height), w.Height, w.Width, RGBLuminanceSource.BitmapFormat.Gray8)) ?? new Result[0];
                    turnedBy = 90;
                }
                foreach (Result r in results)
                {
                    var info = new BarcodeInfoData
                    {
                        Value = Settings.TryTransmitGS1Value ? r.Text : r.Text.Replace(GS.ToString(), "<FNC1>"),
                        BarcodeType = ToBarcodeType(r.BarcodeFormat),
                        // ZXing hands on only codes whose checksum or error correction agreed.
                        ReadingQuality = 1.0,
                        Region = new BarcodeRegion((GetAngle(r) - turnedBy + 360) % 360)
                    };
                    if (info.ReadingQuality * 100 < Settings.MinConfidence)
                        continue;
                    // One code is found again in its own cut-out.
                    if (found.Any(f => f.Value == info.Value && f.BarcodeType == info.BarcodeType))
                        continue;
                    found.Add(info);
                    if (Settings.ExpectedBarcodes > 0 && found.Count >= Settings.ExpectedBarcodes)
                        return found.ToArray();
                }
            }
            return found.ToArray();
        }

        private const int Cell = 8;
        private const int MinClusterSize = 24;

        /// <summary>
        /// Bounding boxes (with a quiet-zone margin) of groups of dark pixels: the image is cut
        /// into 8x8 cells, cells holding a dark pixel are joined when at most one empty cell lies
        /// between them, and each joined group larger than a speck is one box.
        /// </summary>
        private static List<Rectangle> FindClusters(byte[] grey, int width, int height)
        {
            int cw = (width + Cell - 1) / Cell;
            int ch = (height + Cell - 1) / Cell;
            bool[] dark = new bool[cw * ch];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (grey[y * width + x] < 128)
                        dark[(y / Cell) * cw + x / Cell] = true;

            var boxes = new List<Rectangle>();
            bool[] seen = new bool[cw * ch];
            var queue = new Queue<int>();
            for (int start = 0; start < dark.Length; start++)
            {
                if (!dark[start] || seen[start])
                    continue;
                int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
                seen[start] = true;
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    int c = queue.Dequeue();
                    int cx = c % cw, cy = c / cw;
                    minX = Math.Min(minX, cx); maxX = Math.Max(maxX, cx);
                    minY = Math.Min(minY, cy); maxY = Math.Max(maxY, cy);
                    for (int dy = -2; dy <= 2; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            int nx = cx + dx, ny = cy + dy;
                            if (nx < 0 || ny < 0 || nx >= cw || ny >= ch)
                                continue;
                            int n = ny * cw + nx;
                            if (dark[n] && !seen[n])
                            {
                                seen[n] = true;
                                queue.Enqueue(n);
                            }
                        }
                    }
                }
                int left = Math.Max(0, minX * Cell - 2 * Cell);
                int top = Math.Max(0, minY * Cell - 2 * Cell);
                int right = Math.Min(width, (maxX + 1) * Cell + 2 * Cell);
                int bottom = Math.Min(height, (maxY + 1) * Cell + 2 * Cell);
                if (right - left >= MinClusterSize + 4 * Cell && bottom - top >= MinClusterSize + 4 * Cell
                    && (right - left < width || bottom - top < height))
                    boxes.Add(new Rectangle(left, top, right - left, bottom - top));
            }
            return boxes;
        }

        private static byte[] Crop(byte[] grey, int width, Rectangle r)
        {
            byte[] res = new byte[r.Width * r.Height];
            for (int y = 0; y < r.Height; y++)
                Array.Copy(grey, (r.Y + y) * width + r.X, res, y * r.Width, r.Width);
            return res;
        }

        /// <summary>Pixel (x, y) goes to (height - 1 - y, x) of a height x width image.</summary>
        private static byte[] TurnClockwise(byte[] grey, int width, int height)
        {
            byte[] res = new byte[grey.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    res[x * height + (height - 1 - y)] = grey[y * width + x];
            return res;
        }

        private static BarcodeType ToBarcodeType(BarcodeFormat format)
        {
            switch (format)
            {
                case BarcodeFormat.CODE_128: return BarcodeType.Code128;
                case BarcodeFormat.DATA_MATRIX: return BarcodeType.DataMatrix;
                case BarcodeFormat.QR_CODE: return BarcodeType.QRCode;
                default: return BarcodeType.None;
            }
        }

        /// <summary>
        /// Reading direction in degrees, clockwise with y down, in 0..360. 1D codes give the
        /// start and end of the scanned line; QR codes give bottom-left, top-left and top-right
        /// finder patterns; DataMatrix codes give their corners with the solid edge from
        /// bottom-left to bottom-right.
        /// </summary>
        private static double GetAngle(Result r)
        {
            ResultPoint[] p = r.ResultPoints;
            if (p == null || p.Length < 2)
                return 0;

            ResultPoint from, to;
            switch (r.BarcodeFormat)
            {
                case BarcodeFormat.QR_CODE when p.Length >= 3:
                    from = p[1];
                    to = p[2];
                    break;
                case BarcodeFormat.DATA_MATRIX when p.Length >= 3:
                    from = p[1];
                    to = p[2];
                    break;
                default:
                    from = p[0];
                    to = p[p.Length - 1];
                    break;
            }
            double angle = Math.Atan2(to.Y - from.Y, to.X - from.X) * 180.0 / Math.PI;
            if (angle < 0)
                angle += 360;
            return angle;
        }

        private static byte[] ToGrey(Image image)
        {
            using (var bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] bgra = new byte[data.Stride * bmp.Height];
                Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
                int stride = data.Stride;
                bmp.UnlockBits(data);

                byte[] grey = new byte[bmp.Width * bmp.Height];
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        int i = y * stride + x * 4;
                        grey[y * bmp.Width + x] = (byte)((bgra[i] * 114 + bgra[i + 1] * 587 + bgra[i + 2] * 299) / 1000);
                    }
                }
                return grey;
            }
        }

        /// <summary>A dark pixel whose eight neighbours are all light becomes light.</summary>
        private static byte[] RemoveSpecks(byte[] grey, int width, int height)
        {
            byte[] res = (byte[])grey.Clone();
            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int i = y * width + x;
                    if (grey[i] >= 128)
                        continue;
                    bool alone = true;
                    for (int dy = -1; dy <= 1 && alone; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                            if ((dx != 0 || dy != 0) && grey[i + dy * width + dx] < 128)
                            {
                                alone = false;
                                break;
                            }
                    if (alone)
                        res[i] = 255;
                }
            }
            return res;
        }

        /// <summary>Each pixel takes the darkest value of its 3x3 neighbourhood.</summary>
        private static byte[] GrowDark(byte[] grey, int width, int height)
        {
            byte[] res = new byte[grey.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte min = 255;
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int yy = y + dy;
                        if (yy < 0 || yy >= height) continue;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xx = x + dx;
                            if (xx < 0 || xx >= width) continue;
                            byte v = grey[yy * width + xx];
                            if (v < min) min = v;
                        }
                    }
                    res[y * width + x] = min;
                }
            }
            return res;
        }
    }
}
