using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ScanDAL.Tests
{
    public class DocumentScanTests
    {
        private static DocumentScan WithBarcodes(params Barcode[] barcodes)
        {
            var ds = new DocumentScan();
            typeof(DocumentScan).GetProperty(nameof(DocumentScan.Barcodes)).SetValue(ds, barcodes.ToList());
            return ds;
        }

        private static Barcode Code(string code, BarcodeTyp typ, bool erode = false) => new Barcode { Code = code, Typ = typ, Erode = erode };

        [Fact]
        public void DoBarcodeVerarbeitung_PlainReadsWinAndValidRezeptNrAreJoined()
        {
            var ds = WithBarcodes(
                Code("2999990123456", BarcodeTyp.RezeptId, erode: true),
                Code("2198765432100", BarcodeTyp.RezeptId),
                Code("2198765432101", BarcodeTyp.RezeptId),      // wrong check digit
                Code("2999990123456", BarcodeTyp.RezeptId),
                Code("SG1234567890", BarcodeTyp.SGVignette, erode: true),
                Code("1237010180", BarcodeTyp.SVNr, erode: true),
                Code("1238010180", BarcodeTyp.SVNr),             // wrong check digit
                Code("NAR1", BarcodeTyp.NAR),
                Code("NAR2", BarcodeTyp.NAR, erode: true));
            var sd = new ScanData();

            DocumentScan.DoBarcodeVerarbeitung(ds, sd);

            Assert.Equal("2198765432100,2999990123456", sd.RezeptNr);
            Assert.Equal("SG1234567890", sd.SgNr);
            Assert.Equal("1237010180", sd.SvNr);
            Assert.Equal("NAR1", sd.NAR);
            Assert.Null(sd.HERNAR);
        }

        [Fact]
        public void DoLoadDokumentFromFile_KeepsOfficeFilesAsTheyAre()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".DOCX");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            try
            {
                ScanData sd = Assert.Single(DocumentScan.DoLoadDokumentFromFile(file));

                Assert.Equal("DOX", sd.Typ);
                Assert.True(sd.IsBinaryFile());
                Assert.Equal(new byte[] { 1, 2, 3 }, sd.ImageBytes);
                Assert.Null(sd.BitmapLowRes);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DoLoadDokumentFromFile_PdfNeedsALicensedQuickPdf()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllBytes(file, new byte[] { 0x25, 0x50, 0x44, 0x46 });
            try
            {
                var ex = Assert.Throws<Exception>(() => DocumentScan.DoLoadDokumentFromFile(file));
                Assert.Equal("QuickPDF nicht registriert", ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DoLoadDokumentsFromZipArchive_TypesEachEntryByItsName()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("liste.txt").Open())) w.Write("a;b");
                using (var w = new StreamWriter(zip.CreateEntry("Tabelle.XLSX").Open())) w.Write("x");
            }
            try
            {
                List<ScanData> res = DocumentScan.DoLoadDokumentsFromZipArchive(file);

                Assert.Equal(new[] { "TXT", "XLX" }, res.Select(s => s.Typ).ToArray());
                Assert.Equal("a;b", System.Text.Encoding.UTF8.GetString(res[0].ImageBytes));
                Assert.Throws<ArgumentException>(() => DocumentScan.DoLoadDokumentsFromZipArchive("a.rar"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
