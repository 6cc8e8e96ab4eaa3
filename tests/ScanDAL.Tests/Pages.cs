using System.Drawing;
using ZXing;
using ZXing.Common;

namespace ScanDAL.Tests
{
    /// <summary>Builds white test pages carrying barcodes drawn by ZXing.Net.</summary>
    internal static class Pages
    {
        public static Bitmap Code(BarcodeFormat format, string text, int width, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = format,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 2, PureBarcode = true }
            };
            return writer.Write(text);
        }

        /// <summary>A page with the given codes placed one below the other.</summary>
        public static Bitmap Page(params Bitmap[] codes)
        {
            var page = new Bitmap(900, 1100);
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                int y = 60;
                foreach (Bitmap c in codes)
                {
                    g.DrawImage(c, 80, y, c.Width, c.Height);
                    y += c.Height + 80;
                    c.Dispose();
                }
            }
            return page;
        }
    }
}
