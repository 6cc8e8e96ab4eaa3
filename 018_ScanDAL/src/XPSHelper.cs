using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

namespace ScanDAL
{
    /// <summary>
    /// Opens XPS documents held in memory and renders their pages to GIF images.
    /// </summary>
    public static class XPSHelper
    {
        /// <summary>Page renderings are made at this resolution.</summary>
        private const double RenderDpi = 96.0;

        /// <summary>Thumbnails are fitted into this many pixels on their longer side.</summary>
        private const int ThumbSize = 750;

        /// <summary>
        /// Copies the image, so the returned bitmap does not depend on a stream left open.
        /// </summary>
        public static System.Drawing.Bitmap GetDrawingBitmapFromByteArray(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
            {
                return new System.Drawing.Bitmap(img);
            }
        }

        /// <summary>
        /// Registers the bytes as a package under a new memory URI; the URI must be given to
        /// ReleaseUri when the document is no longer needed.
        /// </summary>
        public static KeyValuePair<XpsDocument, Uri> GetXpsFromByteArray(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            Package package = Package.Open(ms, FileMode.Open, FileAccess.Read);
            Uri uri = new Uri("memorystream://" + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(uri, package);
            XpsDocument xps = new XpsDocument(package, CompressionOption.Maximum, uri.AbsoluteUri);
            return new KeyValuePair<XpsDocument, Uri>(xps, uri);
        }

        public static void ReleaseUri(Uri uri)
        {
            Package package = PackageStore.GetPackage(uri);
            PackageStore.RemovePackage(uri);
            package?.Close();
        }

        public static FixedDocumentSequence GetFixedDocumentSequence(XpsDocument xps, Dispatcher dispatcher)
        {
            return dispatcher.Invoke(() => xps.GetFixedDocumentSequence());
        }

        /// <summary>Renders one page as a GIF fitted into the thumbnail size.</summary>
        public static byte[] GetSinglePagesAsBitmapThumbFromXPS(FixedDocumentSequence fds, Dispatcher dispatcher, int page)
        {
            return dispatcher.Invoke(() => RenderPage(fds.DocumentPaginator.GetPage(page), ThumbSize));
        }

        /// <summary>The first page as a GIF thumbnail; null for a document without pages.</summary>
        public static byte[] GetDocumentBitmapThumbFromXPS(XpsDocument xps)
        {
            FixedDocumentSequence fds = xps.GetFixedDocumentSequence();
            if (fds == null || fds.DocumentPaginator.PageCount == 0)
                return null;
            return RenderPage(fds.DocumentPaginator.GetPage(0), ThumbSize);
        }

        /// <summary>Every page as a full-size GIF, in page order.</summary>
        public static List<byte[]> GetAllPagesAsGIFFromXPS(XpsDocument xps, Dispatcher dispatcher)
        {
            return dispatcher.Invoke(() =>
            {
                List<byte[]> pages = new List<byte[]>();
                FixedDocumentSequence fds = xps.GetFixedDocumentSequence();
                for (int i = 0; i < fds.DocumentPaginator.PageCount; i++)
                {
                    pages.Add(RenderPage(fds.DocumentPaginator.GetPage(i), 0));
                }
                return pages;
            });
        }

        /// <summary>maxSize 0 keeps the page at its rendered size.</summary>
        private static byte[] RenderPage(DocumentPage page, int maxSize)
        {
            Size size = page.Size;
            double scale = 1.0;
            if (maxSize > 0)
            {
                scale = Math.Min(1.0, maxSize / Math.Max(size.Width, size.Height));
            }
            int width = Math.Max(1, (int)Math.Round(size.Width * scale));
            int height = Math.Max(1, (int)Math.Round(size.Height * scale));

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                dc.PushTransform(new ScaleTransform(scale, scale));
                dc.DrawRectangle(new VisualBrush(page.Visual), null, new Rect(new Point(0, 0), size));
                dc.Pop();
            }

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, RenderDpi, RenderDpi, PixelFormats.Pbgra32);
            bmp.Render(visual);

            GifBitmapEncoder encoder = new GifBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
