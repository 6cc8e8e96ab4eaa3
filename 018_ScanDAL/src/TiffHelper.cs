using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ScanDAL
{
    /// <summary>
    /// Splits a multi-page TIFF into single-page TIFFs.
    /// </summary>
    public static class TiffHelper
    {
        /// <summary>
        /// Returns one TIFF per page, in page order, saved with the given compression. Pages the
        /// compression cannot take (CCITT needs 1 bpp) are saved with LZW instead.
        /// </summary>
        public static List<byte[]> SplitTiffImage(Func<Image> getImage, EncoderValue compression)
        {
            List<byte[]> result = new List<byte[]>();
            using (Image image = getImage())
            {
                ImageCodecInfo tiffCodec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Tiff.Guid);
                int pages = image.GetFrameCount(FrameDimension.Page);
                for (int i = 0; i < pages; i++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, i);
                    // The page is copied into an image of its own before saving: libgdiplus
                    // saves every frame of a multi-page image, not the active one.
                    using (Bitmap page = ((Bitmap)image).Clone(new Rectangle(0, 0, image.Width, image.Height), image.PixelFormat))
                    {
                        result.Add(SavePage(page, tiffCodec, compression));
                    }
                }
            }
            return result;
        }

        private static byte[] SavePage(Image page, ImageCodecInfo tiffCodec, EncoderValue compression)
        {
            try
            {
                return Save(page, tiffCodec, compression);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is ExternalException)
            {
                return Save(page, tiffCodec, EncoderValue.CompressionLZW);
            }
        }

        private static byte[] Save(Image page, ImageCodecInfo tiffCodec, EncoderValue compression)
        {
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream ms = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Compression, (long)compression);
                page.Save(ms, tiffCodec, parameters);
                return ms.ToArray();
            }
        }
    }
}
