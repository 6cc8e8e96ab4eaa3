using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using ZXing;
using ZXing.Common;

namespace JALRINIX.Programs.Tests
{
    /// <summary>
    /// JALRINIX.Scan with several pages in one input, each stored with its own barcode. The pages are drawn
    /// here: a prescription number as Code 128 on a white sheet. The program runs as in ScanTests.
    /// </summary>
    [Collection("Programs")]
    public class ScanPagesTests
    {
        private static readonly string[] Rezepte = { "2135792468016", "2246813579021", "2314159265356" };
        private readonly Programs _p;

        public ScanPagesTests(Programs p)
        {
            _p = p;
        }

        private int Scan(params string[] args)
        {
            var domain = AppDomain.CreateDomain("JALRINIX.Scan", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(_p.ScanExe), ConfigurationFile = _p.ScanExe + ".config" });
            try
            {
                return domain.ExecuteAssembly(_p.ScanExe, args);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private string Con => ScanDAL.ScanDALUtils.EncodeTo64(_p.ConnectionString);

        /// <summary>
        /// The prescription numbers of the queue's pages, and how many different images they have.
        /// </summary>
        private (List<string>, int) Queue(int queue)
        {
            using (var cn = new SqlConnection(_p.ConnectionString))
            using (var cmd = new SqlCommand("SELECT [RezeptNr], [ImageBytes] FROM [TemporaryScan] WHERE [QueueId] = @q ORDER BY [SortOrderId], [TemporaryScanId]", cn))
            {
                cn.Open();
                cmd.Parameters.AddWithValue("@q", queue);
                var rezepte = new List<string>();
                var images = new HashSet<string>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rezepte.Add(reader[0] as string);
                        images.Add(Convert.ToBase64String((byte[])reader[1]));
                    }
                }
                return (rezepte, images.Count);
            }
        }

        private static Bitmap Page(string rezept)
        {
            var page = new Bitmap(850, 1100, PixelFormat.Format24bppRgb);
            var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 500, Height = 120, PureBarcode = true } };
            using (var barcode = writer.Write(rezept))
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.DrawImage(barcode, 100, 80, barcode.Width, barcode.Height);
                g.DrawRectangle(Pens.Black, 50, 250, 750, 800);
            }
            return page;
        }

        /// <summary>
        /// A TIFF of the pages, 8-bit grey and uncompressed, written here: libgdiplus cannot add pages to a TIFF.
        /// </summary>
        private static byte[] Tiff(IEnumerable<Bitmap> pages)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                long link = ms.Position;
                w.Write(0);
                foreach (var page in pages)
                {
                    var bits = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    var rgb = new byte[bits.Stride * page.Height];
                    Marshal.Copy(bits.Scan0, rgb, 0, rgb.Length);
                    page.UnlockBits(bits);
                    var strip = ms.Position;
                    for (var y = 0; y < page.Height; y++)
                    {
                        for (var x = 0; x < page.Width; x++)
                        {
                            w.Write(rgb[y * bits.Stride + 3 * x]);
                        }
                    }
                    var ifd = ms.Position;
                    ms.Position = link;
                    w.Write((int)ifd);
                    ms.Position = ifd;
                    // tag, type (3 short, 4 long), value: width, height, 8 bits, no compression, black is zero,
                    // strip offset, one sample, rows per strip, strip bytes
                    var tags = new[] { (256, 4, page.Width), (257, 4, page.Height), (258, 3, 8), (259, 3, 1), (262, 3, 1), (273, 4, (int)strip), (277, 3, 1), (278, 4, page.Height), (279, 4, page.Width * page.Height) };
                    w.Write((short)tags.Length);
                    foreach (var (tag, type, value) in tags)
                    {
                        w.Write((short)tag);
                        w.Write((short)type);
                        w.Write(1);
                        w.Write(type == 3 ? value & 0xFFFF : value);
                    }
                    link = ms.Position;
                    w.Write(0);
                }
                return ms.ToArray();
            }
        }

        [Fact]
        public void File_StoresEachPageOfAThreePageTiffWithItsOwnBarcode()
        {
            var path = Path.Combine(_p.Work, "Rezepte.tif");
            File.WriteAllBytes(path, Tiff(Rezepte.Select(Page)));

            var code = Scan("--file", Con, path, "0", "73", "1", "0");

            Assert.Equal(0, code);
            var (rezepte, images) = Queue(73);
            Assert.Equal(Rezepte, rezepte);
            Assert.Equal(3, images);
        }

        [Fact]
        public void File_StoresEachImageOfAZipWithItsOwnBarcode()
        {
            var path = Path.Combine(_p.Work, "Rezepte.zip");
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                for (var i = 0; i < 2; i++)
                {
                    using (var page = Page(Rezepte[i]))
                    using (var png = new MemoryStream())
                    using (var entry = zip.CreateEntry("Seite" + i + ".png").Open())
                    {
                        page.Save(png, ImageFormat.Png);
                        png.WriteTo(entry);
                    }
                }
            }

            var code = Scan("--file", Con, path, "0", "75", "1", "0");

            Assert.Equal(0, code);
            var (rezepte, images) = Queue(75);
            Assert.Equal(Rezepte.Take(2), rezepte);
            Assert.Equal(2, images);
        }

        [Fact]
        public void Scan_StoresAllPagesOfTheFeeder_AlsoJpegsWithoutResolution()
        {
            // System.Drawing under Mono saves a JPEG without a resolution (0 dpi), as many programs do.
            var feeder = Directory.CreateDirectory(Path.Combine(_p.Work, "Einzug")).FullName;
            for (var i = 0; i < 2; i++)
            {
                using (var page = Page(Rezepte[i]))
                {
                    page.Save(Path.Combine(feeder, "Seite" + i + ".jpg"), ImageFormat.Jpeg);
                }
            }
            Environment.SetEnvironmentVariable("WIA_IMAGE_FOLDER", feeder);

            var code = Scan("--scan", Con, "74", "1", "1", "0", "0", "0");

            Assert.Equal(0, code);
            Assert.Equal(Rezepte.Take(2), Queue(74).Item1);
        }
    }
}
