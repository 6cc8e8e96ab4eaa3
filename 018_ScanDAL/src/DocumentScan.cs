/*
 * Turns scanner output and loaded files into DocumentScan objects and then into ScanData records.
 * Image input is decoded, reduced to 8-bit gray through a GDI DIB section, cropped to the area
 * bounded by pure black pixels, padded with a white margin and re-encoded as GIF with two preview
 * sizes, while PDF, XPS and office or text files keep their raw bytes under a three-letter type
 * code. For cropped images the barcode search runs on a separate thread that fills Barcodes, and
 * DocumentScanPostProcessing polls until that list is set before DoBarcodeVerarbeitung copies the
 * recognized numbers into the ScanData. Scans enter through ScanAsync, which gets the image from
 * caller-supplied delegates and finishes deskewing, cropping and preview encoding on another
 * thread before raising ScanFinished. Files and zip archives enter through DoLoadDokumentFromFile
 * and DoLoadDokumentsFromZipArchive, which pick a parser by extension in GetScanFromMemory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using QUAVABEX.Threading;
using ScanDAL;
using SoldaNia.norsaNex;

namespace ScanDAL
{
    /// <summary>
    /// Each instance carries one page or file through the pipeline. Data is replaced at each stage,
    /// from input bytes to deskewed image to cropped GIF, and BitmapThumb, BitmapHighRes, Viewport
    /// and Barcodes are filled along the way. CreateGifFile and CalcViewportFindBarcodes write to
    /// the instance they run on, so reusing one object for a second input overwrites the first
    /// result.
    /// </summary>
    public class DocumentScan
    {
        /// <summary>
        /// Type codes stored in ScanData.Typ. The XLSX and DOCX codes are XLX and DOX, three
        /// letters like the others. Images of every kind end up as GIF, which is the default in
        /// DocumentScanPostProcessing.
        /// </summary>
        public const String DOKUMENTTYP_PDF = "PDF";
        public const String DOKUMENTTYP_GIF = "GIF";
        public const String DOKUMENTTYP_XPS = "XPS";
        public const String DOKUMENTTYP_TXT = "TXT";
        public const String DOKUMENTTYP_DOC = "DOC";
        public const String DOKUMENTTYP_DOX = "DOX";
        public const String DOKUMENTTYP_XLS = "XLS";
        public const String DOKUMENTTYP_XLSX = "XLX";
        public const String DOKUMENTTYP_TIFF = "TIF";
        public const String DOKUMENTTYP_ZIP = "ZIP";
        public const String DOKUMENTTYP_BST = "BST";


        /// <summary>Scanner: Normal Helligkeit.</summary>
        public const int SCAN_NORMAL = 0;
        /// <summary>Scanner: Dunkler als normal.</summary>
        public const int SCAN_DUNKEL = 1;
        /// <summary>Scanner: Heller as normal.</summary>
        public const int SCAN_HELL = 2;

        // Scanner-Setup_Helligkeit

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);                                                                // binary only delete

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);                                                                        // binary only return device context

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);                                                                        // binary only return device context

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);                                                        // binary only release device context

        [DllImport("gdi32.dll")]
        public static extern int DeleteDC(IntPtr hdc);                                                                        // binary only release device context

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);                                                // binary only select object

        [DllImport("gdi32.dll")]
        public static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst, int w, int h, IntPtr hdcSrc, int xSrc, int ySrc, int rop);        // binary only BitBlt

        /// <summary>
        /// BitBlt raster operation that copies source pixels unchanged. The destination DIB's color
        /// table then decides how each color is stored in the new format.
        /// </summary>
        private static int SRCCOPY = 0x00CC0020;                                                                        // const

        /// <summary>
        /// Creates a DIB and returns its pixel memory through bits. CopyToBpp uses only the
        /// returned handle, which it selects into a memory DC as the BitBlt target.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern IntPtr CreateDIBSection(
            IntPtr hdc, ref BITMAPINFO bmi, uint Usage, out IntPtr bits,
            IntPtr hSection, uint dwOffset);                                                                            // binary only create do it yourself section

        // return hbitmap as IntPtr, bits array of pixels as native memory

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFO
        {
            /// <summary>
            /// A 40-byte BITMAPINFOHEADER followed inline by a 256-entry color table, so one ref
            /// parameter gives CreateDIBSection both the header and the palette. biSize stays 40
            /// because it counts only the header fields.
            /// </summary>
            public uint biSize;
            public int biWidth, biHeight;
            public short biPlanes, biBitCount;
            public uint biCompression, biSizeImage;
            public int biXPelsPerMeter, biYPelsPerMeter;
            public uint biClrUsed, biClrImportant;
            /// <summary>
            /// ByValArray marshals the palette in place rather than as a pointer. CopyToBpp
            /// allocates all 256 entries even for 1 bpp and fills only the first two.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }

        /// <summary>
        /// Packs a palette entry with b in bits 0-7, r in bits 8-15 and g in bits 16-23, each
        /// masked to one byte, so MAKERGB(1, 2, 3) is 0x00020103. CopyToBpp only passes three equal
        /// values, so the channel placement gives the same gray either way.
        /// </summary>
        private static uint MAKERGB(int r, int g, int b)
        {
            return (uint)(((b) & 0xff) | (((r) & 0xff) << 8) | (((g) & 0xff) << 16));
        }

        /// <summary>
        /// BI_RGB marks the pixels as uncompressed. DIB_RGB_COLORS tells CreateDIBSection that cols
        /// holds literal RGB values rather than palette indices.
        /// </summary>
        private static uint BI_RGB = 0;                                                                                        // const
        private static uint DIB_RGB_COLORS = 0;

        /// <summary>
        /// Handler type for ScanFinished. It receives the finished instance, with Data and both
        /// preview byte arrays already set.
        /// </summary>
        public delegate void ScanFinishedEvent(DocumentScan ds);

        public int Dark { get; set; }

        public int Rotate { get; set; }

        /// <summary>
        /// GDI+ bitmaps kept by RotateAndCropAndFinish, which SaveThumbs encodes into BitmapThumb
        /// and BitmapHighRes. Nothing in this class disposes them.
        /// </summary>
        public Bitmap Thumb1_BMP { get; set; }

        public Bitmap Thumb2_BMP { get; set; }

        public int HelligkeitsOffset { get; set; }

        public event ScanFinishedEvent ScanFinished;

        /// <summary>
        /// GIF bytes of the small preview, at most 750 pixels per side when the crop has a positive
        /// size. It is null for PDF and binary files, and for XPS it is the same array as
        /// BitmapHighRes.
        /// </summary>
        public byte[] BitmapThumb { get; private set; }

        /// <summary>
        /// GIF bytes of the larger preview. For cropped input it is twice the small preview's size;
        /// otherwise it is the full padded canvas.
        /// </summary>
        public byte[] BitmapHighRes { get; private set; }

        /// <summary>
        /// Crop rectangle in full-size pixel coordinates, as returned by CalcViewportFindBarcodes.
        /// It stays default on instances built by CreatePDfFile, CreateXPSFile and
        /// CreateBinaryFile.
        /// </summary>
        public Int32Rect Viewport { get; private set; }

        /// <summary>
        /// The current payload. It holds the raw file bytes for PDF, XPS and binary types and the
        /// cropped GIF after image processing. SetData lets callers replace it despite the private
        /// setter.
        /// </summary>
        public byte[] Data { get; private set; }
        public void SetData(byte[] bArr)
        {
            Data = bArr;
        }

        /// <summary>
        /// Set from the scan delegate's result in ScanAsync. It stays false for loaded files.
        /// </summary>
        public bool HasFeeder { get; private set; }

        /// <summary>
        /// Null until assigned. Image paths assign it from a separate thread after
        /// CalcViewportFindBarcodes, while other types assign a list at construction.
        /// DoBarcodeVerarbeitung enumerates it, so it must be non-null by then.
        /// </summary>
        public List<Barcode> Barcodes { get; private set; }

        /// <summary>
        /// Type code for inputs that are not decoded as images. Null or empty means Data is a GIF
        /// image.
        /// </summary>
        public string TypeOptional { get; private set; }

        public int ScanId { get; set; }

        /// <summary>
        /// Copies barcode values into sd in two passes. Non-eroded barcodes come first: valid
        /// prescription numbers are joined with commas in order, and the other fields take the last
        /// matching code. Eroded barcodes then fill only fields that are still empty, and the first
        /// match wins. For non-eroded prescription codes A and B plus an eroded C, RezeptNr becomes
        /// A,B and C is ignored. Values already in sd count as present, so the first pass appends
        /// to or overwrites them and the second pass leaves them alone.
        /// </summary>
        public static void DoBarcodeVerarbeitung(DocumentScan ds, ScanData sd)
        {
            //verarbeite Barcodes, die NICHT erodiert wurden
            foreach (Barcode barcode in ds.Barcodes.Where(b => !b.Erode))
            {
                if (barcode.Typ == BarcodeTyp.RezeptNr && Barcode.IsRezeptNummer(barcode.Code))
                {
                    if (string.IsNullOrWhiteSpace(sd.RezeptNr))
                    {
                        sd.RezeptNr = barcode.Code;
                    }
                    else
                    {
                        sd.RezeptNr = sd.RezeptNr + "," + barcode.Code;
                    }
                }

                if (barcode.Typ == BarcodeTyp.SGVignette && Barcode.IsSGNummer(barcode.Code))
                {
                    sd.SgNr = barcode.Code;
                }

                if (barcode.Typ == BarcodeTyp.SVNr && Barcode.IsSvnr(barcode.Code))
                {
                    sd.SvNr = barcode.Code;
                }

                // NAR and HERNAR get no validator, unlike the three types above, so any code of
                // these types is copied.
                if (barcode.Typ == BarcodeTyp.NAR)
                {
                    sd.NAR = barcode.Code;
                }

                if (barcode.Typ == BarcodeTyp.HERNAR)
                {
                    sd.HERNAR = barcode.Code;
                }

            }

            //verarbeite Barcodes, die erodiert wurden, aber nur wenn noch kein Barcode erkannt wurde
            foreach (Barcode barcode in ds.Barcodes.Where(b => b.Erode))
            {
                // A field is set here only if it is still empty, so an eroded reading never
                // replaces or extends a value from the first pass or from the caller.
                if (barcode.Typ == BarcodeTyp.RezeptNr && Barcode.IsRezeptNummer(barcode.Code))
                    if (string.IsNullOrEmpty(sd.RezeptNr))
                        sd.RezeptNr = barcode.Code;

                if (barcode.Typ == BarcodeTyp.SGVignette && Barcode.IsSGNummer(barcode.Code))
                    if (string.IsNullOrEmpty(sd.SgNr))
                        sd.SgNr = barcode.Code;


                if (barcode.Typ == BarcodeTyp.SVNr && Barcode.IsSvnr(barcode.Code))
                    if (string.IsNullOrEmpty(sd.SvNr))
                        sd.SvNr = barcode.Code;

                if (barcode.Typ == BarcodeTyp.NAR)
                {
                    if (string.IsNullOrEmpty(sd.NAR))
                        sd.NAR = barcode.Code;
                }

                if (barcode.Typ == BarcodeTyp.HERNAR)
                {
                    if (string.IsNullOrEmpty(sd.HERNAR))
                        sd.HERNAR = barcode.Code;
                }
            }
        }

        /// <summary>
        /// Result of a scan delegate. Image is the encoded page and HasFeeder is copied to the
        /// instance. PostProcessing_iDark is passed to CalcViewportFindBarcodes as iDarkDuplex.
        /// </summary>
        public class WiaScanResult2
        {
            public byte[] Image { get; set; }

            public bool HasFeeder { get; set; }

            public int PostProcessing_iDark { get; set; }
        }

        /// <summary>
        /// Supplies the disposable resource that dlgGetByteArray scans with. ScanAsync disposes it
        /// once the scan delegate has returned.
        /// </summary>
        public delegate IDisposable dlgGetIDisposable();
        /// <summary>
        /// Performs the scan with that resource, the requested image format, and the brightness,
        /// rotation and iteration values passed through from ScanAsync.
        /// </summary>
        public delegate WiaScanResult2 dlgGetByteArray(IDisposable param1, ImageFormat imageFormat, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration);

        /// <summary>Die Nachbearbeitung des Scans wird in einem Hintergrund-Thread ausgeführt.</summary>
        public void ScanAsync(dlgGetIDisposable dlgIDisposable, dlgGetByteArray dlgGetScan, int iDark, int iRotate, int iHelligkeitsOffset, int iIteration)
        {
            // If either delegate is missing, the call returns without scanning and without raising
            // ScanFinished.
            if (dlgIDisposable == null)
                return;

            if (dlgGetScan == null)
                return;

            using (IDisposable iDisp = dlgIDisposable())
            {
                // The scan is requested as GIF. Data and HasFeeder are set before the thread is
                // created, so post-processing starts from this image.
                WiaScanResult2 tup = dlgGetScan(iDisp, System.Drawing.Imaging.ImageFormat.Gif, iDark, iRotate,
                        iHelligkeitsOffset, iIteration);
                Data = tup.Image;
                HasFeeder = tup.HasFeeder;

                // Post-processing goes into a new thread's delegate, and ScanFinished is raised
                // from there. Handlers therefore run on that thread, not on the caller's. The
                // resource from dlgIDisposable is disposed when the using block ends, and the
                // delegate reads only Data and tup.
                Thread thr = new Thread(delegate ()
                {
                    RotateAndCropAndFinish(iRotate, tup.PostProcessing_iDark);
                });
                thr.Start2("RotateAndCropAndFinish");
            }
        }

        /// <summary>
        /// Optionally deskews Data, then crops it, builds both previews, encodes them through
        /// SaveThumbs and raises ScanFinished. Each step replaces Data, so deskewing works on the
        /// scanned bytes and cropping on the deskewed result. The barcode search runs on a further
        /// thread started inside CalcViewportFindBarcodes, so Barcodes can still be null when
        /// ScanFinished fires.
        /// </summary>
        private void RotateAndCropAndFinish(int iRotate, int postProcessing_iDark)
        {
            // Only iRotate 1 turns on deskewing. Any other value leaves the image as scanned.
            if (iRotate == 1)
            {
                { //DeSkew: Drehen
                    using (Bitmap b = XPSHelper.GetDrawingBitmapFromByteArray(Data))
                    {
                        int width = b.Width;
                        int height = b.Height;
                        // DeSkew.ProcessImage receives the full image and a quarter-size copy. A
                        // 2480 x 3508 page gives 620 x 877, with integer division dropping the
                        // remainders.
                        int processingScale = 4; // scale down the image to minimize time taken for processing
                        int scaleWidth = width / processingScale;
                        int scaleHeight = height / processingScale;
                        using (Bitmap scaled = (Bitmap)b.GetThumbnailImage(scaleWidth, scaleHeight, null, IntPtr.Zero))
                        {
                            Data = DeSkew.ProcessImage(b, scaled);
                            scaled.Dispose();
                        }
                        b.Dispose();
                    }
                }
            }

            // Releases the large deskewing bitmaps before the next full-size decode.
            GC.Collect();

            using (var ms = new System.IO.MemoryStream(Data))
            {
                byte[] result;
                Bitmap thumbnail;
                Bitmap thumbnail2;
                // zuschneiden is true here, so scanned pages are analysed at half size and the
                // high-res preview is twice the small one.
                CalcViewportFindBarcodes(ms, out result, out thumbnail, out thumbnail2, true, postProcessing_iDark);
                Data = result;
                Thumb1_BMP = thumbnail;
                Thumb2_BMP = thumbnail2;
            }

            // SaveThumbs must follow the Thumb assignments, and ScanFinished must follow
            // SaveThumbs, so handlers see BitmapThumb and BitmapHighRes filled.
            SaveThumbs();

            GC.Collect();

            // delegate aufruf um fertigstellung mitzuteilen
            if (ScanFinished != null)
                ScanFinished(this);
        }

        /// <summary>
        /// Both Thumb bitmaps must be set first, or Save throws NullReferenceException. The bitmaps
        /// are encoded but not disposed.
        /// </summary>
        public void SaveThumbs()
        {
            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                Thumb1_BMP.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                BitmapThumb = myMemoryStream.ToArray();
            }

            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                Thumb2_BMP.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                BitmapHighRes = myMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Only the file name's extension is checked, ignoring case. Each entry is parsed by a
        /// DocumentScan of its own, and its format is chosen from its own name.
        /// </summary>
        public static List<ScanData> DoLoadDokumentsFromZipArchive(string file)
        {
            // ZipArchive raises its own exception for a file that has the extension but is not a
            // valid archive.
            if (!file.ToLower().EndsWith(".zip"))
            {
                throw new ArgumentException("file", "The specified file must be a zip archive");
            }

            // A multi-page TIFF entry yields one DocumentScan per page, so lstDS can hold more
            // items than the archive has entries.
            List<DocumentScan> lstDS = new List<DocumentScan>();
            List<ScanData> lstResult = new List<ScanData>();

            //loop through all files and add them to result list
            DocumentScan docScan = new DocumentScan();
            // The FileStream goes to ZipArchive without leaveOpen, so disposing the archive also
            // closes the file.
            FileStream bstFile = File.OpenRead(file);
            using (var archive = new System.IO.Compression.ZipArchive(bstFile, System.IO.Compression.ZipArchiveMode.Read))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                {
                    // Each entry is copied into memory because GetScanFromMemory takes a byte
                    // array. An entry with an unrecognized extension or an empty name goes down
                    // the image path and throws NotSupportedImageException if it cannot be
                    // decoded.
                    using (var s = entry.Open())
                    using (var entryStream = new MemoryStream())
                    {
                        s.CopyTo(entryStream);
                        Byte[] entryBytes = entryStream.ToArray();

                        // The jpg/jpeg test sets zuschneiden, so JPEG entries are analysed at half
                        // size and other non-TIFF images at full size.
                        lstDS.AddRange(new DocumentScan().GetScanFromMemory(entryBytes, entry.Name.ToLower().EndsWith(".jpg") || entry.Name.ToLower().EndsWith(".jpeg"), entry.Name));
                    }
                }
            }

            // Runs after the archive is closed and waits for each entry's barcode thread. docScan
            // is the outer instance, and it is attached to every ScanData instead of the instance
            // that parsed the entry.
            docScan.DocumentScanPostProcessing(lstDS, docScan, lstResult);

            return lstResult;
        }

        /// <summary>
        /// Reads the whole file, parses it with GetScanFromMemory and converts each DocumentScan to
        /// a ScanData. For an image file the list holds docScan itself, because CreateGifFile
        /// returns this; TIFF, PDF, XPS and binary types produce new instances.
        /// </summary>
        public static List<ScanData> DoLoadDokumentFromFile(string file)
        {
            List<ScanData> lstResult = new List<ScanData>();

            DocumentScan docScan = new DocumentScan();
            List<DocumentScan> lstDS = docScan.GetScanFromMemory(File.ReadAllBytes(file),
                    file.ToLower().EndsWith(".jpg") || file.ToLower().EndsWith(".jpeg"), file);
            docScan.DocumentScanPostProcessing(lstDS, docScan, lstResult);

            return lstResult;
        }

        /// <summary>
        /// Builds one ScanData per DocumentScan, in order, with GIF as the default type. It then
        /// blocks in 50 ms steps until Barcodes is set. The wait has no timeout; it ends when the
        /// barcode thread assigns a list, which also happens when detection throws, because
        /// FindBarcodesSync then returns an empty list.
        /// </summary>
        private void DocumentScanPostProcessing(List<DocumentScan> lstDS, DocumentScan docScan, List<ScanData> lstResult)
        {
            for (int i = 0; i < lstDS.Count; i++)
            {
                ScanData sc = new ScanData();
                sc.BitmapLowRes = lstDS[i].BitmapThumb;
                sc.BitmapHighRes = lstDS[i].BitmapHighRes;
                sc.ImageBytes = lstDS[i].Data;
                sc.Viewport = lstDS[i].Viewport;

                if (!string.IsNullOrEmpty(lstDS[i].TypeOptional))
                    sc.Typ = lstDS[i].TypeOptional;
                else
                    sc.Typ = DOKUMENTTYP_GIF;

                //Warten bis die Barcodes ausgewertet wurden...
                while (lstDS[i].Barcodes == null)
                    System.Threading.Thread.Sleep(50);

                DocumentScan.DoBarcodeVerarbeitung(lstDS[i], sc);

                // The same list object is stored, so the ScanData and the DocumentScan share it.
                sc.lstBarcodes = lstDS[i].Barcodes;

                sc.docScan = docScan;

                lstResult.Add(sc);
            }
        }

        /// <summary>
        /// Erstellt eine Vorschau für einen Scan mit der Breite 400
        /// </summary>
        /// <param name="ImageBytes"></param>
        /// <returns></returns>
        public static byte[] CreatePreview400(byte[] ImageBytes)
        {
            // GetThumbnail fits the image into 400 x 400 while keeping its proportions. The
            // preview is encoded as PNG whatever the input format.
            using (MemoryStream ms = new System.IO.MemoryStream(ImageBytes))
            using (Image gifBild = GetThumbnail(ms, 400))
            using (MemoryStream ms2 = new MemoryStream())
            {
                gifBild.Save(ms2, ImageFormat.Png);

                return ms2.ToArray();
            }
        }

        /// <summary>
        /// Fits the image within MaxSize on both sides, keeping the aspect ratio through integer
        /// division; smaller images keep their size. For 1600 x 2400 and MaxSize 400, the width
        /// step gives 400 x 600 and the height step then gives 266 x 400. The returned thumbnail is
        /// a new image, independent of imageOrg, which is disposed here.
        /// </summary>
        private static Image GetThumbnail(MemoryStream ms, int MaxSize)
        {
            using (var imageOrg = Image.FromStream(ms))
            {
                int w = imageOrg.Width;
                int h = imageOrg.Height;
                if (w > MaxSize)
                {
                    h = (h * MaxSize) / w;
                    w = MaxSize;
                }
                if (h > MaxSize)
                {
                    w = (w * MaxSize) / h;
                    h = MaxSize;
                }
                return imageOrg.GetThumbnailImage(w, h, null, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Copy the inputStream directly to output Stream
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            // Rewinds input first, so input must be seekable and its earlier position is ignored.
            // It copies in 32 KB chunks until Read returns 0. Output is written from its current
            // position and left there.
            input.Position = 0;
            byte[] buffer = new byte[32768];

            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
            output.Flush();
        }

        /// <summary>
        /// Picks a parser from the lower-cased extension and returns one DocumentScan per page or
        /// file. Each TIFF page gets a new instance, and XPS, PDF and binary types each get one new
        /// instance. Every other name, JPEG and GIF included, is decoded by CreateGifFile on this
        /// instance, the only path that uses zuschneiden.
        /// </summary>
        public List<DocumentScan> GetScanFromMemory(byte[] data, bool zuschneiden, string fileName)
        {
            List<DocumentScan> lstResultList = new List<DocumentScan>();
            fileName = fileName.ToLower();
            if (fileName.EndsWith(".tif") || fileName.EndsWith(".tiff"))
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // ms is disposed when this block ends, so the image factory is usable only
                    // while CreateTiffFile runs.
                    List<DocumentScan> result = CreateTiffFile(() => System.Drawing.Image.FromStream(ms));
                    if (result.Any())
                        lstResultList.AddRange(result);
                }
            }
            else if (fileName.EndsWith(".xps"))
            {
                lstResultList.Add(CreateXPSFile(() => data));
            }
            else if (fileName.EndsWith(".pdf"))
            {
                DocumentScan wiaResult = CreatePDfFile(() => data);
                lstResultList.Add(wiaResult);
            }
            else if (fileName.EndsWith(".xls"))
            {
                // The .xls test does not match names ending in .xlsx, and .doc does not match
                // .docx, so the order of these checks does not change the result.
                lstResultList.Add(CreateBinaryFile(() => data, DocumentScan.DOKUMENTTYP_XLS));
            }
            else if (fileName.EndsWith(".xlsx"))
            {
                lstResultList.Add(CreateBinaryFile(() => data, DocumentScan.DOKUMENTTYP_XLSX));
            }
            else if (fileName.EndsWith(".doc"))
            {
                lstResultList.Add(CreateBinaryFile(() => data, DocumentScan.DOKUMENTTYP_DOC));
            }
            else if (fileName.EndsWith(".docx"))
            {
                lstResultList.Add(CreateBinaryFile(() => data, DocumentScan.DOKUMENTTYP_DOX));
            }
            else if (fileName.EndsWith(".txt"))
            {
                lstResultList.Add(CreateBinaryFile(() => data, DocumentScan.DOKUMENTTYP_TXT));
            }
            else
            {
                // Fallback for every other name, including names without an extension. Data that
                // cannot be decoded throws NotSupportedImageException.
                lstResultList.Add(CreateGifFile(() => data, zuschneiden));
            }

            return lstResultList;
        }

        /// <summary>
        /// Splits a multi-page TIFF through TiffHelper with CCITT4 compression and runs each page
        /// through the crop pipeline on a fresh DocumentScan, always with zuschneiden true. Each
        /// page's barcode search runs on its own thread and is awaited later in
        /// DocumentScanPostProcessing.
        /// </summary>
        private List<DocumentScan> CreateTiffFile(Func<System.Drawing.Image> getImage)
        {
            List<DocumentScan> docScanList = new List<DocumentScan>();
            List<byte[]> tiffTeile = TiffHelper.SplitTiffImage(getImage, EncoderValue.CompressionCCITT4);
            for (int i = 0; i < tiffTeile.Count; i++)
            {
                DocumentScan docScan = new DocumentScan();

                docScan.Data = tiffTeile[i];
                byte[] result;
                Bitmap thumbnail;
                Bitmap thumbnail2;
                using (var ms = new System.IO.MemoryStream(docScan.Data))
                {
                    // Calling on docScan rather than this makes the barcode thread fill that
                    // page's Barcodes.
                    docScan.Viewport = docScan.CalcViewportFindBarcodes(ms, out result, out thumbnail,
                        out thumbnail2, true);
                    docScan.Data = result;
                }

                using (MemoryStream myMemoryStream = new MemoryStream())
                {
                    thumbnail.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                    docScan.BitmapThumb = myMemoryStream.ToArray();
                }

                using (MemoryStream myMemoryStream = new MemoryStream())
                {
                    thumbnail2.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                    docScan.BitmapHighRes = myMemoryStream.ToArray();
                }

                // Both GDI+ thumbnails are released once their GIF bytes are stored, and
                // GC.Collect reclaims the page's memory before the next page.
                thumbnail.Dispose();
                thumbnail2.Dispose();
                GC.Collect();

                docScanList.Add(docScan);
            }

            return docScanList;
        }

        /// <summary>
        /// Keeps the PDF bytes unchanged, with no previews and an empty barcode list, but only when
        /// pdfConverter.Unlocked() returns 1; otherwise it throws a plain Exception. The list is
        /// created here so DocumentScanPostProcessing does not wait on it.
        /// </summary>
        private DocumentScan CreatePDfFile(Func<byte[]> getFileBytes)
        {
            QuickPDF pdfConverter = new QuickPDF();
            if (pdfConverter.Unlocked() == 1)
            {
                List<Barcode> lstResultBarcodes = new List<Barcode>();

                return new DocumentScan()
                {
                    BitmapHighRes = null,
                    BitmapThumb = null,
                    Data = getFileBytes(),
                    TypeOptional = DocumentScan.DOKUMENTTYP_PDF,
                    Barcodes = lstResultBarcodes
                };
            }
            else
            {
                throw new Exception("QuickPDF nicht registriert");
            }
        }

        /// <summary>
        /// Stores the XPS bytes on this instance and on the returned one. Pages are rendered one at
        /// a time and searched for barcodes synchronously, with all codes collected into one list,
        /// so no background thread is involved. One document-level preview serves as both
        /// BitmapThumb and BitmapHighRes. The Value half of tupleUriXps is released through
        /// ReleaseUri after that preview is taken.
        /// </summary>
        private DocumentScan CreateXPSFile(Func<byte[]> getFileBytes)
        {
            Data = getFileBytes();
            DocumentScan docScan = new DocumentScan();
            var tupleUriXps = XPSHelper.GetXpsFromByteArray(Data);
            List<Barcode> lstResultBarcodes = new List<Barcode>();

            // CurrentDispatcher returns the calling thread's dispatcher and creates one if the
            // thread has none. The same dispatcher serves the document and every page render.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            FixedDocumentSequence fixedDocumentSequence = XPSHelper.GetFixedDocumentSequence(tupleUriXps.Key, dispatcher);

            //alle Pages des fixedDocumentSequence pruefen

            for (int i = 0; i < fixedDocumentSequence.DocumentPaginator.PageCount; i++)
            {
                // Each page bitmap is disposed right after its barcodes are read, before the next
                // page is rendered.
                using (Bitmap tmp = XPSHelper.GetDrawingBitmapFromByteArray(XPSHelper.GetSinglePagesAsBitmapThumbFromXPS(fixedDocumentSequence,
                            dispatcher, i)))
                {
                    lstResultBarcodes.AddRange(FindBarcodesSync(tmp));
                }

                GC.Collect();
            }

            docScan.Barcodes = lstResultBarcodes;

            byte[] docScanImageBytes = XPSHelper.GetDocumentBitmapThumbFromXPS(tupleUriXps.Key);

            XPSHelper.ReleaseUri(tupleUriXps.Value);

            docScan.BitmapHighRes = docScanImageBytes;
            docScan.BitmapThumb = docScanImageBytes;
            docScan.Data = Data;
            docScan.TypeOptional = DocumentScan.DOKUMENTTYP_XPS;

            return docScan;
        }

        /// <summary>
        /// Wraps undecoded document bytes with the given type code, no previews and an empty
        /// barcode list, so DocumentScanPostProcessing does not wait. It is static, so it never
        /// touches the calling instance.
        /// </summary>
        private static DocumentScan CreateBinaryFile(Func<byte[]> getFileBytes, string typ)
        {
            List<Barcode> lstResultBarcodes = new List<Barcode>();

            return new DocumentScan()
            {
                BitmapHighRes = null,
                BitmapThumb = null,
                Data = getFileBytes(),
                TypeOptional = typ,
                Barcodes = lstResultBarcodes
            };
        }

        /// <summary>
        /// Runs the crop and preview pipeline on this instance and returns this. Data first holds
        /// the input bytes and then the cropped GIF. Viewport, BitmapThumb and BitmapHighRes are
        /// set here, and Barcodes is filled later by the thread started in
        /// CalcViewportFindBarcodes.
        /// </summary>
        private DocumentScan CreateGifFile(Func<byte[]> getFileBytes, bool zuschneiden)
        {
            Data = getFileBytes();

            byte[] bitmapArray;
            Bitmap thumbnail;
            Bitmap thumbnail2;

            using (var ms = new System.IO.MemoryStream(Data))
            {
                Viewport = CalcViewportFindBarcodes(ms, out bitmapArray, out thumbnail, out thumbnail2, zuschneiden);
            }
            Data = bitmapArray;
            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                thumbnail.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                BitmapThumb = myMemoryStream.ToArray();
            }
            // Bild-Ressoures freigeben f
            GC.Collect();

            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                thumbnail2.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                BitmapHighRes = myMemoryStream.ToArray();
            }
            thumbnail.Dispose();
            thumbnail2.Dispose();
            GC.Collect();

            return this;
        }

        /// <summary>
        /// Schneidet das eingelesene Bild zu
        /// Speichert das zugeschnittene Bild in bitmapOut_GIF
        /// Erstellt die Vorschaubilder in thumbnail_BMP und thumbnail2HighRes_BMP
        /// </summary>
        public Int32Rect CalcViewportFindBarcodes(Stream imageStream, out byte[] bitmapOut_GIF,
            out Bitmap thumbnail_BMP, out Bitmap thumbnail2HighRes_BMP, bool zuschneiden, int iDarkDuplex = 0)
        {
            // The Bitmap constructor raises ArgumentException for data it cannot read as an image,
            // and that case becomes NotSupportedImageException.
            Bitmap tmpBitmap;
            try
            {
                //verwende imageStream
                tmpBitmap = new Bitmap(imageStream, true);
            }
            catch (ArgumentException)
            {
                throw new NotSupportedImageException();
            }

            int width = tmpBitmap.Width;
            int height = tmpBitmap.Height;
            // With zuschneiden, the analysis copy is half size, and every edge found is multiplied
            // back by scale. A 2000 x 3000 input is analysed at 1000 x 1500.
            double scale = zuschneiden ? 2 : 1;
            int scaleWidth = (int)(width / scale);
            int scaleHeight = (int)(height / scale);

            Bitmap auswahl = (Bitmap)tmpBitmap.GetThumbnailImage(scaleWidth, scaleHeight, null, IntPtr.Zero);

            // The reduced copy is converted to 8-bit gray and then passed through
            // GetThumbnailImage again at the same size. The loops below read four bytes per pixel,
            // so they rely on this second copy being 32-bit.
            Bitmap auswahl8bpp = CopyToBpp(auswahl, 8);
            auswahl.Dispose();
            auswahl = auswahl8bpp;

            Bitmap auswahli = (Bitmap)auswahl.GetThumbnailImage(scaleWidth, scaleHeight, null, IntPtr.Zero);
            auswahl.Dispose();
            auswahl = auswahli;

            // The full-size image is also reduced to 8-bit gray, and this result is what gets
            // drawn into the cropped canvas. imageStream is disposed here, so the caller's stream
            // is closed on return.
            Bitmap result = CopyToBpp(tmpBitmap, 8);
            tmpBitmap.Dispose();
            imageStream.Dispose();

            // Each edge starts at its not-found value: top at scaleHeight, left at scaleWidth, and
            // bottom and right at 0. An edge is reset further down if no black pixel moves it.
            int top = scaleHeight;
            int bottom = 0;

            int left = scaleWidth;
            int right = 0;

            Rectangle r = new Rectangle(0, 0, auswahl.Width, auswahl.Height);
            BitmapData bd = auswahl.LockBits(r, ImageLockMode.ReadWrite, auswahl.PixelFormat);
            IntPtr scan0 = bd.Scan0;

            float[] histo = new float[30];
            // Rows are grouped into 30 bands for the brightness histogram. scaleHeight 1500 gives
            // 50 rows per band, and a height under 30 gives 1, so the division below never divides
            // by zero.
            int histoMod = scaleHeight / histo.Length;
            if (histoMod == 0)
                histoMod = 1;
            int histoIx = 0;
            int countRedundat = 0;
            // Four bytes per pixel with no row padding, since 32-bit rows are already 4-byte
            // aligned. After UnlockBits, only the managed copy in data is used.
            int histoCount = auswahl.Width * auswahl.Height * 4;
            byte[] data = new byte[histoCount];
            System.Runtime.InteropServices.Marshal.Copy(scan0, data, 0, histoCount);
            auswahl.UnlockBits(bd);
            int redundantPixel = 0;
            int redundantCount = 0;

            //von oben nach unten schauen
            for (int i = 0; i < histoCount; i += 4)
            {
                // A pixel counts as black only when its first three bytes are all 0, so dark gray
                // never sets an edge. After the loop, countRedundat tells the upward scan whether
                // any black was found.
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 0)
                {
                    countRedundat++;
                }

                // redundantPixel counts columns in the current row and wraps to 0 every scaleWidth
                // pixels. A row is counted as finished only at that wrap. top is taken from the
                // first finished row that holds at least one pure black pixel, so it is the row
                // index plus one.
                redundantPixel = (redundantPixel + 1) % scaleWidth;
                if (redundantPixel == 0)
                {
                    redundantCount++;
                    if (countRedundat != 0)
                    {
                        top = redundantCount;
                        break;
                    }
                }
            }

            // breakCount lets up to five rows with sparse black pass before bottom is fixed. Both
            // counters apply only to the upward scan from the last row.
            int breakCount = 5;
            int skipDist = 10;

            // The upward scan runs only when the downward scan met a black pixel. Otherwise bottom
            // stays 0 and is reset to the full height below.
            if (countRedundat > 0)
            {
                countRedundat = 0;
                //von unten nach oben schauen
                for (int ipY = scaleHeight - 1; ipY >= 0; ipY--)
                {
                    for (int ipX = 0; ipX < scaleWidth * 4; ipX += 4)
                    {
                        if (data[((ipY * scaleWidth) * 4) + ipX] == 0 &&
                            data[((ipY * scaleWidth) * 4) + ipX + 1] == 0 &&
                            data[((ipY * scaleWidth) * 4) + ipX + 2] == 0)
                            countRedundat++;
                    }

                    //Werte ab 20% Schwarz anderes, ergibt Umrandung
                    if (countRedundat != 0)
                    {
                        // A row counts as border when more than 20% of its pixels are black, for
                        // example more than 200 pixels when scaleWidth is 1000. Each border row
                        // spends one of the 10 skips, and the 11th border row fixes bottom
                        // there.
                        if (countRedundat > scaleWidth * 0.20)
                        {
                            skipDist--;

                            //wenn skip-Counter überschritten wird, dann wird die Zeile letztendlich als Scanbereich (Endbereich) verwendet
                            if (skipDist < 0)
                            {
                                bottom = ipY;
                                break;
                            }
                        }
                        else
                        {
                            // A row with some black but no more than 20% counts as content. If no
                            // border row has been seen, five such rows are passed over and the
                            // sixth sets bottom; after a border row, the first such row sets
                            // bottom. Rows with no black at all use up neither counter.
                            breakCount--;
                            if (breakCount < 0 || skipDist != 10)
                            {
                                bottom = ipY;
                                break;
                            }
                        }
                    }

                    countRedundat = 0;
                }
            }

            //Zuruecksetzen, falls nichts gefunden..
            countRedundat = 0;
            // If no black row was found from the top, the crop starts at row 0.
            if (top == scaleHeight)
                top = 0;

            if (bottom == 0)
                bottom = scaleHeight;

            // Adds ten reduced rows below the bottom edge, twenty full-size rows at scale 2,
            // clamped to scaleHeight. For scaleHeight 1500, bottom 1200 becomes 1210, and bottom
            // 1495 becomes 1500.
            if (bottom + 10 < scaleHeight)
                bottom += 10;
            else
                bottom = scaleHeight;

            // Columns are scanned only between top and bottom. The leftmost and rightmost
            // columns holding any black pixel become left and right.
            for (int ipX = 0; ipX < scaleWidth; ipX++)
            {
                for (int ipY = top; ipY < bottom; ipY++)
                {
                    Color c = Color.FromArgb(data[((ipY * scaleWidth) + ipX) * 4], data[((ipY * scaleWidth) + ipX) * 4 + 1],
                                    data[((ipY * scaleWidth) + ipX) * 4 + 2]);
                    if (c.B == 0 && c.G == 0 && c.R == 0)
                        countRedundat++;
                    // The band index is capped at 29, so leftover rows fall into the last band.
                    // With scaleHeight 1510 and 50 rows per band, row 1505 would give 30 and is
                    // counted in band 29.
                    histoIx = Math.Min(histo.Length - 1, ipY / histoMod);
                    histo[histoIx] += c.GetBrightness();
                }

                float hmin = 255;
                float hmax = 0;
                for (int i = 0; i < histo.Length; ++i)
                {
                    hmin = Math.Min(histo[i], hmin);
                    hmax = Math.Max(histo[i], hmax);
                }

                if (countRedundat != 0)
                {
                    if (ipX > right)
                        right = ipX;
                    if (ipX < left)
                        left = ipX;
                }

                // The histogram and black count are reset for every column, so each column is
                // judged on its own.
                histo = new float[histo.Length];
                countRedundat = 0;
            }
            auswahl.Dispose();
            //Zuruecksetzen falls nicht gefunden..
            if (left == scaleWidth)
                left = 0;
            // A right edge of 0 counts as not found and becomes scaleWidth, just as left becomes 0
            // when no column held black.
            if (right == 0)
                right = scaleWidth;


            //y/x Werte vom thumbnail zu originalem maßstab schieben
            int width_Viewport = right - left + 1;
            // Both sizes are inclusive counts. Left 10 and right 409 give 400 columns, which is
            // 800 full-size pixels at scale 2.
            int height_Viewport = bottom - top + 1;

            // Multiplying by scale maps the edges from the reduced image back to the full-size
            // result. With scale 2, top 37 becomes 74.
            top = (int)(top * scale);
            bottom = (int)(bottom * scale);
            right = (int)(right * scale);
            left = (int)(left * scale);
            width_Viewport = (int)(width_Viewport * scale);
            height_Viewport = (int)(height_Viewport * scale);

            // Size of the small preview: the larger side is capped at 750 and the ratio is kept.
            // An 800 x 1100 viewport first becomes 750 x 1031 and then 545 x 750.
            int wData = width_Viewport;
            int hData = height_Viewport;
            int breiteMax = 750;
            if (wData > breiteMax)
            {
                hData = (hData * breiteMax) / wData;
                wData = breiteMax;
            }
            if (hData > breiteMax)
            {
                wData = (wData * breiteMax) / hData;
                hData = breiteMax;
            }

            // The white margin is 5% of the mean viewport side, split evenly on both sides. For
            // 800 x 1100 the mean is 950 and the margin 47, so the canvas is 847 x 1147 with the
            // page offset by 23 pixels.
            int borderMargine = (int)(0.05 * ((width_Viewport + height_Viewport) / 2));
            Bitmap workbitmap = new Bitmap(width_Viewport + borderMargine, height_Viewport + borderMargine);
            Graphics workDocGraphics = Graphics.FromImage(workbitmap);
            workDocGraphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, workbitmap.Width, workbitmap.Height);
            // The gray image is drawn unscaled at a negative offset, so the viewport's top-left
            // corner lands at half the margin. The rectangle clips the drawing, and the white fill
            // shows in the margin and wherever the source does not reach.
            workDocGraphics.DrawImageUnscaledAndClipped(result, new System.Drawing.Rectangle(-left + (borderMargine / 2),
                    -top + (borderMargine / 2), width_Viewport + left + (borderMargine / 2),
                    height_Viewport + top));
            result.Dispose();
            using (MemoryStream myMemoryStream = new MemoryStream())
            {
                // ich machs jetzt anders, ich schrump beide Bilder wenn einer zu hoch ist, so das die seiten verhältnisse gleich bleiben
                if (wData > 0 && hData > 0)
                {
                    // Both previews come from the padded canvas. With zuschneiden the large one is
                    // twice the small one; without it, it is a full-size copy. If a preview
                    // dimension came out as 0, both outputs are the canvas itself.
                    thumbnail_BMP = (Bitmap)workbitmap.GetThumbnailImage(wData, hData, null, IntPtr.Zero);

                    if (zuschneiden)
                        thumbnail2HighRes_BMP = (Bitmap)workbitmap.GetThumbnailImage(wData * 2, hData * 2, null, IntPtr.Zero);
                    else
                        thumbnail2HighRes_BMP = new Bitmap(workbitmap);
                }
                else
                {
                    thumbnail_BMP = workbitmap;
                    thumbnail2HighRes_BMP = workbitmap;
                }

                // The full padded canvas, not a preview, is encoded as GIF into bitmapOut_GIF,
                // which callers store as Data.
                workbitmap.Save(myMemoryStream, System.Drawing.Imaging.ImageFormat.Gif);
                bitmapOut_GIF = myMemoryStream.ToArray();
            }

            workDocGraphics.Dispose();

            // workbitmap goes to the barcode thread and is not disposed here, since that thread
            // may still read it after return. The rectangle is in full-size coordinates and
            // excludes the margin.
            FindBarcodesAsync(workbitmap, this);
            return new Int32Rect(left, top, width_Viewport, height_Viewport);
        }

        /// <summary>
        /// Hands a new thread to Start2 that searches bmp and assigns the result to self.Barcodes.
        /// Callers learn that the search has finished only when Barcodes becomes non-null.
        /// </summary>
        private void FindBarcodesAsync(Bitmap bmp, DocumentScan self)
        {
            Thread thr = new Thread(() =>
            {
                self.Barcodes = FindBarcodesSync(bmp);
            });
            thr.Start2("DocumentScan.FindBarcodesSync");
        }

        /// <summary>
        /// Any exception from Barcode.GetBarcodes yields an empty list, so a failed search still
        /// ends the wait in DocumentScanPostProcessing.
        /// </summary>
        private List<Barcode> FindBarcodesSync(Bitmap bmp)
        {
            try
            {
                return Barcode.GetBarcodes(bmp);
            }
            catch
            {
                return new List<Barcode>();
            }
        }

        /// <summary>Gibt die Bilddaten unverändert als Vorschaubilder zurück.</summary>
        public static void Scale(byte[] data, out byte[] thumbnailSmall, out byte[] thumbnail2Large)
        {
            // Both outputs are the same array as data, with no copy made.
            thumbnailSmall = data;
            thumbnail2Large = data;
        }

        /// <summary>
        /// konvertiert eine Bitmap nach 1 bpp oder 8 bpp
        /// </summary>
        public static Bitmap CopyToBpp(Bitmap b, int bpp)
        {
            // Only 1 and 8 bits per pixel are accepted, matching a palette of two or 256 entries.
            // Any other value throws before a GDI handle is created.
            if (bpp != 1 && bpp != 8)
                throw new System.ArgumentException("1 or 8", "bpp");

            // Plan: built a complete bitmap header in memory, create a do it yourself
            // dib section from that, bitblt from the given bitmap into this new one,
            // the dib section wants 32 bit aligned scanlines upon create, but we
            // create a 8 bit one, since 1,4 and 8 bit are the same size it will
            // copy even when the scanlines are not aligned correctly..

            int width = b.Width;
            int height = b.Height;

            // GetHbitmap creates a new GDI bitmap, which DeleteObject frees at the end.
            IntPtr hbm = b.GetHbitmap();    // get handle to source

            BITMAPINFO bi = new BITMAPINFO();        // build a header

            bi.biSize = 40;
            bi.biWidth = width;
            bi.biHeight = height;
            bi.biPlanes = 1;
            bi.biBitCount = (short)bpp;                           // 1, 8
            bi.biCompression = BI_RGB;
            // The width is rounded up to a multiple of 8 at one bit per pixel. Width 1001 and
            // height 100 give 1008 * 100 / 8 = 12600.
            bi.biSizeImage = (uint)(((width + 7) & 0xFFFFFFF8) * height / 8);                        // width*height 1bpp
            bi.biXPelsPerMeter = 1000000;
            bi.biYPelsPerMeter = 1000000;

            // 1 bpp gets a black-and-white palette, and 8 bpp gets 256 gray levels where entry i
            // has all three channels equal to i. BitBlt maps each source color into this palette.
            uint ncols = (uint)1 << bpp;
            bi.biClrUsed = ncols;
            bi.biClrImportant = ncols;

            bi.cols = new uint[256];

            if (bpp == 1)
            {
                bi.cols[0] = MAKERGB(0, 0, 0);
                bi.cols[1] = MAKERGB(255, 255, 255);
            }
            else
            {

                for (int i = 0; i < ncols; i++)
                {
                    bi.cols[i] = MAKERGB(i, i, i);
                }
            }

            IntPtr ppvBits;
            // With no DC and DIB_RGB_COLORS, the DIB takes its colors from bi.cols. hdl is the
            // bitmap that BitBlt writes into.
            IntPtr hdl = CreateDIBSection(IntPtr.Zero, ref bi, DIB_RGB_COLORS, out ppvBits, IntPtr.Zero, 0);        // get a dib section from it

            // Two memory DCs compatible with the screen hold the source and destination bitmaps,
            // and BitBlt between them converts colors into the destination palette.
            IntPtr dc = GetDC(IntPtr.Zero);                            // handle to screen
            IntPtr dcSrc = CreateCompatibleDC(dc);                            // handle to memory from screen
            SelectObject(dcSrc, hbm);                                    // tell memory its with this

            IntPtr dcDst = CreateCompatibleDC(dc);                            // another memory from screen
            SelectObject(dcDst, hdl);                                    // tell this one its with our new bitmap

            BitBlt(dcDst, 0, 0, width, height, dcSrc, 0, 0, SRCCOPY);        // bitblt

            // FromHbitmap copies the DIB into a GDI+ bitmap, so hdl can be deleted right after.
            // The caller's Bitmap b is left open.
            Bitmap bmp = Bitmap.FromHbitmap(hdl);                        // copy the new one, releasing it later

            DeleteDC(dcSrc);
            DeleteDC(dcDst);                                    // delete memory, screen handles
            ReleaseDC(IntPtr.Zero, dc);
            DeleteObject(hbm);                                    // frees memory
            DeleteObject(hdl);

            return bmp;
        }

    }
}
