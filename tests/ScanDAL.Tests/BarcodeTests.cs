using System.Drawing;
using System.Linq;
using Xunit;
using ZXing;

namespace ScanDAL.Tests
{
    public class BarcodeTests
    {
        private static Bitmap FormPage() => Pages.Page(
            Pages.Code(BarcodeFormat.CODE_128, "2198765432100", 500, 120),
            Pages.Code(BarcodeFormat.QR_CODE, "SG1234567890", 200, 200),
            Pages.Code(BarcodeFormat.DATA_MATRIX, "NAR1234567", 150, 150));

        [Fact]
        public void GetBarcodes_ReadsEachCodeOfAPageWithItsType()
        {
            var res = Barcode.GetBarcodes(FormPage());

            Assert.Equal(
                new[] { ("2198765432100", BarcodeTyp.RezeptId), ("NAR1234567", BarcodeTyp.NAR), ("SG1234567890", BarcodeTyp.SGVignette) },
                res.Select(b => (b.Code, b.Typ)).OrderBy(t => t.Code).ToArray());
            Assert.All(res, b => Assert.False(b.Erode));
            Assert.All(res, b => Assert.True(b.Angle < 2 || b.Angle > 358));
        }

        [Fact]
        public void GetBarcodes_UpsideDownPage_ReportsAngleOf180()
        {
            var page = FormPage();
            page.RotateFlip(RotateFlipType.Rotate180FlipNone);

            var res = Barcode.GetBarcodes(page);

            Assert.Equal(3, res.Count);
            Assert.All(res, b => Assert.InRange(b.Angle, 178, 182));
        }

        [Fact]
        public void GetBarcodes_SecondErodedPassOnlyWithoutUsableCombination()
        {
            var onlySg = Barcode.GetBarcodes(Pages.Page(Pages.Code(BarcodeFormat.QR_CODE, "SG1234567890", 200, 200)));
            var withNar = Barcode.GetBarcodes(Pages.Page(Pages.Code(BarcodeFormat.DATA_MATRIX, "NAR1234567", 150, 150)));

            Assert.Equal(new[] { false, true }, onlySg.Select(b => b.Erode).OrderBy(e => e).ToArray());
            Assert.All(onlySg, b => Assert.Equal("SG1234567890", b.Code));
            Assert.Single(withNar);
        }

        [Theory]
        [InlineData("SG1234567890", BarcodeTyp.SGVignette)]
        [InlineData("2099999123456", BarcodeTyp.RezeptId)]
        [InlineData("2012345000018", BarcodeTyp.SVNr)]
        [InlineData("2012999123453", BarcodeTyp.RezeptId)]
        [InlineData("2198765432100", BarcodeTyp.RezeptId)]
        [InlineData("NAR1234567", BarcodeTyp.NAR)]
        [InlineData("HERNAR1234", BarcodeTyp.HERNAR)]
        [InlineData("9783161484100", null)]
        public void GetBarcode_ClassifiesByPrefix(string code, BarcodeTyp? expected)
        {
            Assert.Equal(expected, Barcode.GetBarcode(code)?.Typ);
        }

        [Fact]
        public void NumberChecks_FollowCheckDigitAndPrefixRules()
        {
            Assert.True(Barcode.IsSvnr("1237010180"));
            Assert.False(Barcode.IsSvnr("1238010180"));   // wrong check digit
            Assert.False(Barcode.IsSvnr("123701018"));    // too short

            Assert.True(Barcode.IsRezeptNummer("2198765432100"));
            Assert.False(Barcode.IsRezeptNummer("2198765432101"));   // wrong EAN check digit
            Assert.False(Barcode.IsRezeptNummer("4006381333931"));   // valid EAN, not starting with 2

            Assert.True(Barcode.IsAufgedruckteRezeptNummer("2198765432100"));
            Assert.False(Barcode.IsAufgedruckteRezeptNummer("2999990123456"));   // excluded prefix
            Assert.False(Barcode.IsAufgedruckteRezeptNummer("2012999123453"));   // seventh digit 9

            Assert.True(Barcode.IsSGNummer("SG1234567890"));
            Assert.False(Barcode.IsSGNummer("SG12345678X0"));
        }
    }
}
