// Stand-in for the EO.Pdf library (not served by the registry): sizes, images and the
// placement matrix, all in PDF points (1/72 inch).
using System.Drawing.Imaging;
using System.IO;

namespace EO.Pdf.Drawing
{
    public class PdfSize
    {
        public PdfSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }

        public float Height { get; }
    }

    /// <summary>An image kept as JPEG bytes for embedding.</summary>
    public class PdfImage
    {
        public PdfImage(System.Drawing.Image image)
        {
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            using (var bmp = new System.Drawing.Bitmap(image))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                JpegBytes = ms.ToArray();
            }
        }

        internal int PixelWidth { get; }

        internal int PixelHeight { get; }

        internal byte[] JpegBytes { get; }
    }

    /// <summary>
    /// Affine matrix [A B C D E F] as in PDF. Each operation is applied before the ones already
    /// set, so Translate followed by Scale first scales the unit image and then moves it.
    /// </summary>
    public class PdfMatrix
    {
        public float A { get; private set; } = 1;
        public float B { get; private set; }
        public float C { get; private set; }
        public float D { get; private set; } = 1;
        public float E { get; private set; }
        public float F { get; private set; }

        public void Translate(float x, float y)
        {
            E = A * x + C * y + E;
            F = B * x + D * y + F;
        }

        public void Scale(float x, float y)
        {
            A *= x;
            B *= x;
            C *= y;
            D *= y;
        }
    }
}

namespace EO.Pdf
{
    using EO.Pdf.Drawing;

    public static class PdfPageSizes
    {
        /// <summary>210 x 297 mm.</summary>
        public static PdfSize A4 { get; } = new PdfSize(595.27f, 841.88f);
    }
}
