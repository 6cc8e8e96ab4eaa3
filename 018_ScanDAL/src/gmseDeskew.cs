using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ScanDAL
{
    /// <summary>
    /// Finds the skew of a scanned page from its text lines and form rules: the dark pixels are
    /// projected onto rows for each candidate angle, and the angle whose projection is sharpest
    /// (the largest sum of squared row counts) is the angle the lines run at.
    /// </summary>
    public class gmseDeskew
    {
        private const double MaxAngle = 20.0;
        private const double Step = 0.2;
        private const int DarkLimit = 140;

        private readonly Bitmap _bmp;

        public gmseDeskew(Bitmap bmp)
        {
            _bmp = bmp;
        }

        /// <summary>
        /// Degrees, clockwise with y pointing down: a positive angle means the lines fall to the
        /// right, and rotating the page by the negative angle straightens them. 0 when the page
        /// has no dark pixels.
        /// </summary>
        public double GetSkewAngle()
        {
            List<Point> dark = GetDarkPixels();
            if (dark.Count == 0)
                return 0;

            int diag = (int)Math.Ceiling(Math.Sqrt(_bmp.Width * (double)_bmp.Width + _bmp.Height * (double)_bmp.Height));
            int[] bins = new int[2 * diag + 1];
            double bestAngle = 0;
            double bestScore = -1;
            int steps = (int)Math.Round(MaxAngle / Step);
            for (int s = -steps; s <= steps; s++)
            {
                double angle = s * Step;
                double rad = angle * Math.PI / 180.0;
                double sin = Math.Sin(rad);
                double cos = Math.Cos(rad);
                Array.Clear(bins, 0, bins.Length);
                foreach (Point p in dark)
                {
                    int row = (int)Math.Round(p.Y * cos - p.X * sin) + diag;
                    bins[row]++;
                }
                double score = 0;
                foreach (int b in bins)
                    score += (double)b * b;
                // Of equally sharp angles the one closest to 0 is kept.
                if (score > bestScore || (score == bestScore && Math.Abs(angle) < Math.Abs(bestAngle)))
                {
                    bestScore = score;
                    bestAngle = angle;
                }
            }
            return bestAngle;
        }

        private List<Point> GetDarkPixels()
        {
            List<Point> dark = new List<Point>();
            using (Bitmap copy = new Bitmap(_bmp.Width, _bmp.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.Clear(Color.White);
                    g.DrawImage(_bmp, 0, 0, _bmp.Width, _bmp.Height);
                }
                BitmapData data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] bytes = new byte[data.Stride * copy.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                int stride = data.Stride;
                copy.UnlockBits(data);

                for (int y = 0; y < copy.Height; y++)
                {
                    for (int x = 0; x < copy.Width; x++)
                    {
                        int i = y * stride + x * 4;
                        if ((bytes[i] + bytes[i + 1] + bytes[i + 2]) / 3 < DarkLimit)
                            dark.Add(new Point(x, y));
                    }
                }
            }
            return dark;
        }
    }
}
