using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace ScanDAL.Tests
{
    public class DeskewTests
    {
        /// <summary>A page of horizontal rules, 500 pixels long.</summary>
        private static Bitmap Rules()
        {
            var b = new Bitmap(800, 1000);
            b.SetResolution(200, 200);
            using (var g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                for (int y = 150; y < 850; y += 60)
                    g.FillRectangle(Brushes.Black, 150, y, 500, 6);
            }
            return b;
        }

        /// <summary>The most dark pixels found in any one row.</summary>
        private static int LongestDarkRow(Bitmap b)
        {
            int best = 0;
            for (int y = 0; y < b.Height; y++)
            {
                int n = 0;
                for (int x = 0; x < b.Width; x++)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.R + c.G + c.B < 300) n++;
                }
                best = Math.Max(best, n);
            }
            return best;
        }

        [Fact]
        public void ProcessImage_StraightensASkewedPage()
        {
            using (var page = Rules())
            using (var skewed = DeSkew.RotateImage(page, 4))
            using (var small = (Bitmap)skewed.GetThumbnailImage(200, 250, null, IntPtr.Zero))
            {
                Assert.True(LongestDarkRow(skewed) < 150);

                byte[] gif = DeSkew.ProcessImage(skewed, small);

                using (var result = new Bitmap(new MemoryStream(gif)))
                    Assert.True(LongestDarkRow(result) >= 490);
            }
        }

        [Fact]
        public void RotateImageBilinear_TurnsAboutTheCentreOntoALargerSquare()
        {
            using (var src = new Bitmap(100, 100))
            {
                using (var g = Graphics.FromImage(src))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, 50, 50);
                }

                using (var res = DeSkew.RotateImageBilinear(src, 180))
                {
                    Assert.Equal(162, res.Width);
                    Assert.Equal(Color.Black.ToArgb(), res.GetPixel(106, 106).ToArgb());   // top-left quarter now bottom-right
                    Assert.Equal(Color.White.ToArgb(), res.GetPixel(56, 56).ToArgb());
                }
            }
        }
    }
}
