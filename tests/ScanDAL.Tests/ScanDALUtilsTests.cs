using System;
using ScanDAL.HDScan;
using Xunit;

namespace ScanDAL.Tests
{
    public class ScanDALUtilsTests
    {
        [Fact]
        public void ConnectionString_SurvivesTheBase64CommandLineArgument()
        {
            const string con = "Data Source=localhost\\SQL;Initial Catalog=Dokumente;User Id=ä;Password=p=\"x; y\"";

            string arg = ScanDALUtils.EncodeTo64(con);

            Assert.DoesNotContain(" ", arg);
            Assert.DoesNotContain("\"", arg);
            Assert.Equal(con, ScanDALUtils.DecodeFrom64(arg));
            // HD.Scan answers an undecodable argument with exit code -1024.
            Assert.Throws<FormatException>(() => ScanDALUtils.DecodeFrom64("kein Base64!"));
        }

        [Fact]
        public void ScanExitCode_UnknownCodesGetTheGenericMessage()
        {
            var known = new ScanExitCode(ScanExitCode.SCAN_PAPER_JAM);
            var unknown = (ScanExitCode)42;

            Assert.Equal("Fehler beim Scannen", known.Title);
            Assert.False(known.IsUnknownCode);
            Assert.True(unknown.IsUnknownCode);
            Assert.Equal(ScanExitCode.GENERIC_ERROR_MESSAGE, unknown.Message);
            Assert.Equal("", unknown.Title);
        }
    }
}
