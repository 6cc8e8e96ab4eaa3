/*
 * Straightens scanned pages by rotating bitmaps. ProcessImage asks gmseDeskew for the skew angle
 * of one bitmap and rotates a second bitmap back by that angle with the GDI+ based RotateImage. It
 * returns the result encoded as GIF bytes. RotateImageBilinear is a separate per-pixel rotation
 * that samples the source with bilinear interpolation into a larger square canvas, and
 * ProcessImage does not call it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace ScanDAL
{
   public class DeSkew
   {
        /// <summary>
        /// Uses inverse mapping: for every destination pixel it computes where that point falls in
        /// the source, so the destination has no holes. The destination is a square whose side is
        /// the source diagonal plus 20, so a 100x50 source gives ceil(111.8) + 20 = 132 pixels with
        /// center 66. That is large enough for any angle.
        /// </summary>
        public static Bitmap RotateImageBilinear(Bitmap bm, double angle)
        {
            double theta = -angle * Math.PI / 180.0;

            int w = bm.Width;
            int h = bm.Height;

            int newSize = (int)Math.Ceiling(Math.Sqrt(bm.Width * bm.Width + bm.Height * bm.Height)) + 20;
            int cx = bm.Width / 2; // x center of original image
            int cy = bm.Height / 2; // y center of original image
            int newSizeCenter = newSize / 2; // center of the new image

            // Every pixel starts black, and destination pixels whose source point lies outside the
            // image keep this color.
            Bitmap dest = new Bitmap(newSize, newSize);
            for (int i = 0; i < newSize; i++)
            {
                for (int j = 0; j < newSize; j++)
                {
                    dest.SetPixel(j, i, Color.Black);
                }
            }

            for (int i = 0; i < newSize; i++)
            {
                for (int j = 0; j < newSize; j++)
                {
                    int distX = j - newSizeCenter; // the x distance between the new px and the center of the NEW image
                    int distY = newSizeCenter - i; // the y distance between the new px and the center of the NEW image

                    double distance = Math.Sqrt(distX * distX + distY * distY);
                    double newAngle = 0.0;
                    if (distX == 0)
                    {
                        if (distY == 0)
                        {
                            dest.SetPixel(j, i, bm.GetPixel(cx, cy));
                            continue;
                        }
                        if (distY < 0) newAngle = 3.0 * Math.PI / 2.0;
                        else newAngle = Math.PI / 2.0;
                    }
                    else
                    {
                        newAngle = Math.Atan2(distY, distX);
                    }
                    // Subtracting theta, which is -angle in radians, adds the rotation angle to
                    // the destination point's polar angle, giving its position before rotation.
                    newAngle = newAngle - theta;

                    // calculate real x and y axis of the rotated px
                    double x = distance * Math.Cos(newAngle);
                    double y = distance * Math.Sin(newAngle);

                    x = x + (double)cx;
                    // Converts back to image coordinates relative to the source center, flipping y
                    // because image rows grow downward.
                    y = (double)cy - y;

                    // Bilinear Interpolation
                    int Fx1 = (int)Math.Floor(x);
                    int Fy1 = (int)Math.Floor(y);
                    int Cx1 = (int)Math.Ceiling(x);
                    int Cy1 = (int)Math.Ceiling(y);

                    // All four neighbouring pixels must lie inside the source, so pixels along the
                    // border stay black instead of reading outside the bitmap.
                    if (Fx1 >= 0 && Cx1 >= 0 && Fx1 < w && Cx1 < w && Fy1 >= 0 && Cy1 >= 0 && Fy1 < h && Cy1 < h)
                    {
                        double dx = (x - Fx1);
                        double dy = (y - Fy1);

                        Color C11 = bm.GetPixel(Fx1, Fy1);
                        Color C21 = bm.GetPixel(Cx1, Fy1);
                        Color C12 = bm.GetPixel(Fx1, Cy1);
                        Color C22 = bm.GetPixel(Cx1, Cy1);

                        // Interpolation of red
                        double red1 = (1 - dx) * (C11.R) + dx * (C21.R);
                        double green1 = (1 - dx) * (C11.G) + dx * (C21.G);
                        double blue1 = (1 - dx) * (C11.B) + dx * (C21.B);

                        double red2 = (1 - dx) * (C12.R) + dx * (C22.R);
                        double green2 = (1 - dx) * (C12.G) + dx * (C22.G);
                        double blue2 = (1 - dx) * (C12.B) + dx * (C22.B);

                        // For example, dx = 0.25 with C11.R = 100 and C21.R = 200 gives red1 =
                        // 0.75*100 + 0.25*200 = 125, and the same blend then runs vertically with
                        // dy. When x or y is whole, floor and ceiling coincide and the weight
                        // falls on a single pixel.
                        int red = (int)Math.Round((1 - dy) * red1 + dy * (red2));
                        int green = (int)Math.Round((1 - dy) * green1 + dy * (green2));
                        int blue = (int)Math.Round((1 - dy) * blue1 + dy * (blue2));

                        // Clamping keeps rounded results within the 0-255 range that
                        // Color.FromArgb requires.
                        if (red < 0) red = 0;
                        if (red > 255) red = 255;
                        if (green < 0) green = 0;
                        if (green > 255) green = 255;
                        if (blue < 0) blue = 0;
                        if (blue > 255) blue = 255;


                        dest.SetPixel(j, i, Color.FromArgb(red, green, blue));
                    }


                }
            }
            return dest;
        }
        /// <summary>
        /// Deskews the supplied bitmap..
        /// </summary>
        /// <param name="bmp">Bitmap to deskew</param>
        /// <returns>Deskewed image as GIF bytes</returns>
        public static byte[] ProcessImage(Bitmap bmp, Bitmap bmpIn)
        {

            // The angle is measured on bmpIn but applied to bmp, so both are expected to show the
            // same page. Neither input is disposed here.
            gmseDeskew skew = new gmseDeskew(bmpIn);
            double angle = skew.GetSkewAngle();

            //Rotate the original image by the given rotation angle
            using (Bitmap src = RotateImage(bmp, -angle))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    src.Save(ms, ImageFormat.Gif);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// The output keeps the source size, so rotated content that leaves the canvas is cropped
        /// and uncovered areas stay white. correction is a vertical shift computed from the width
        /// and the absolute angle. For example, width 1000 at 2 degrees gives 1000 * tan(0.0349) ≈
        /// 34.9, drawn as 34 pixels down, whichever way the rotation goes.
        /// </summary>
        public static Bitmap RotateImage(Bitmap bmp, double angle)
        {
            Graphics g = null;
            Bitmap canvas = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppRgb);

            //Get the size of the side bars with the given rotation angle
            double correction = bmp.Width * Math.Tan(Math.Abs(angle) * Math.PI / 180);

            //Set the resolution as the same as the original image
            canvas.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);

            g = Graphics.FromImage(canvas);
            try
            {
                g.FillRectangle(Brushes.White, 0, 0, bmp.Width, bmp.Height + (int)correction);
                // GDI+ rotates by angle in degrees around the canvas origin, its top-left corner.
                g.RotateTransform((float)angle, MatrixOrder.Append);
                g.DrawImage(bmp, 0, (int)(correction));
            }
            finally
            {
                g.Dispose();
            }

            return canvas;
        }

        public DeSkew()
        {
        }

   }
}
