// Stand-in for the WIA scanner device: a connected scanner with a document feeder holding the
// image files of its folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WIA
{
    public class Device
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff" };

        /// <summary>
        /// The pages left in each feeder: filled when a scanner is first connected in this process,
        /// emptied by Transfer, so a new run of the program feeds the folder's pages again.
        /// </summary>
        private static readonly Dictionary<string, Queue<string>> Feeders = new Dictionary<string, Queue<string>>();

        private readonly DeviceInfo _info;

        internal Device(DeviceInfo info)
        {
            _info = info;
            lock (Feeders)
            {
                if (!Feeders.ContainsKey(info.Folder))
                {
                    Feeders[info.Folder] = new Queue<string>(Directory.GetFiles(info.Folder)
                        .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .OrderBy(f => f, StringComparer.Ordinal));
                }
            }
        }

        public string DeviceID => _info.DeviceID;

        public string Name => _info.Name;

        public bool HasFeeder => true;

        /// <summary>
        /// Brightness from -1000 (dark) to 1000 (bright), applied to the next transfers.
        /// </summary>
        public int Brightness { get; set; }

        /// <summary>
        /// Takes the next page from the feeder and returns it in the format given by the GUID of a
        /// System.Drawing ImageFormat; an empty feeder throws the paper-empty error.
        /// </summary>
        public ImageFile Transfer(string formatID)
        {
            string page;
            lock (Feeders)
            {
                var feeder = Feeders[_info.Folder];
                if (feeder.Count == 0)
                {
                    throw new COMException("Im Einzug liegt kein Papier.", WiaHResult.PaperEmpty);
                }
                page = feeder.Dequeue();
            }

            var format = new[] { ImageFormat.Bmp, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Tiff }
                .FirstOrDefault(f => f.Guid == new Guid(formatID)) ?? ImageFormat.Bmp;
            using (var source = new Bitmap(page))
            using (var scanned = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb))
            using (var ms = new MemoryStream())
            {
                // A scanner delivers its pages at a resolution: that of the file, else 300 dpi.
                scanned.SetResolution(source.HorizontalResolution > 0 ? source.HorizontalResolution : 300,
                    source.VerticalResolution > 0 ? source.VerticalResolution : 300);
                using (var g = Graphics.FromImage(scanned))
                using (var attributes = new ImageAttributes())
                {
                    var shift = Math.Max(-1000, Math.Min(1000, Brightness)) / 1000f;
                    attributes.SetColorMatrix(new ColorMatrix(new[]
                    {
                        new float[] { 1, 0, 0, 0, 0 },
                        new float[] { 0, 1, 0, 0, 0 },
                        new float[] { 0, 0, 1, 0, 0 },
                        new float[] { 0, 0, 0, 1, 0 },
                        new float[] { shift, shift, shift, 0, 1 }
                    }));
                    g.Clear(Color.White);
                    g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                }
                scanned.Save(ms, format);
                return new ImageFile(ms.ToArray());
            }
        }
    }

    public class ImageFile
    {
        internal ImageFile(byte[] binaryData)
        {
            BinaryData = binaryData;
        }

        public byte[] BinaryData { get; }
    }
}
