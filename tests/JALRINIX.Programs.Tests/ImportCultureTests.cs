using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace JALRINIX.Programs.Tests
{
    /// <summary>
    /// JALRINIX.Import.exe in its users' culture (de_AT, as CI runs it): dates dd.MM.yyyy with days above 12,
    /// prices with a decimal comma.
    /// </summary>
    [Collection("Programs")]
    public class ImportCultureTests
    {
        private readonly Programs _p;

        public ImportCultureTests(Programs p)
        {
            _p = p;
        }

        private (int, string) Import(params string[] args) => _p.Run(_p.ImportExe, args);

        /// <summary>
        /// A copy of an example workbook with one number changed, so that /import adds it beside what other tests stored.
        /// </summary>
        private string Renumbered(string example, string number, string newNumber)
        {
            var path = Path.Combine(_p.Work, Guid.NewGuid().ToString("N") + "_" + example);
            File.Copy(_p.Example("import", example), path);
            using (var doc = SpreadsheetDocument.Open(path, true))
            {
                doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Descendants<Text>().Single(t => t.Text == number).Text = newNumber;
            }
            return path;
        }

        [Fact]
        public void Import_StoresTheDateCellsOfBelegAndWareneingangAsWritten()
        {
            var (code, output) = Import("/import", Renumbered("Beleg.xlsx", "4711000001", "4711001503"), Renumbered("Wareneingang.xlsx", "WE-0001", "WE-1503"));

            Assert.True(code == 0, output);
            Assert.Equal(new DateTime(2024, 3, 15), Convert.ToDateTime(_p.Scalar("SELECT [Belegdatum] FROM [Alphaschein] WHERE [Belegnummer] = @nr AND [Typ] = 1", ("@nr", "4711001503"))));
            Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), Convert.ToDateTime(_p.Scalar("SELECT [WawiBearbeitetAm] FROM [Wareneingang] WHERE [Vorgangsnummer] = @nr", ("@nr", "WE-1503"))));
        }

        [Fact]
        public void Export_WritesTheBelegdatumWithATimeAsADayNumberWithADecimalPoint()
        {
            var (code, output) = Import("/import", Renumbered("Beleg.xlsx", "4711000001", "4711001504"));
            Assert.True(code == 0, output);
            _p.Execute("UPDATE [Alphaschein] SET [Belegdatum] = @d WHERE [Belegnummer] = @nr", ("@d", new DateTime(2024, 3, 15, 18, 0, 0)), ("@nr", "4711001504"));
            var exportDir = Path.GetDirectoryName(_p.ImportExe);
            var before = Directory.GetFiles(exportDir, "Beleg_Daten_*.xlsx");

            (code, output) = Import("/export");

            Assert.True(code == 0, output);
            var written = Directory.GetFiles(exportDir, "Beleg_Daten_*.xlsx").Except(before).Single();
            try
            {
                Assert.Equal("45366.75", Programs.Sheet(written, "Alpha_Köpfe").First(row => row.FirstOrDefault() == "4711001504")[1]);
            }
            finally
            {
                File.Delete(written);
            }
        }

        [Fact]
        public void ConvertAktionen_WritesPricesAndDatesOfTheMergeAndTextFile_AndTheWorkbookImportsAgain()
        {
            var target = Path.Combine(_p.Work, Guid.NewGuid().ToString("N") + "_Aktionen.xlsx");

            var (code, output) = Import("/convertaktionen", _p.Example("aktionen", "Aktionen.txt"), _p.Example("aktionen", "Merge.tsv"), target);

            Assert.True(code == 0, output);
            var positionen = Programs.Sheet(target, "KontraktPosition");
            var aep = positionen[0].IndexOf("AEP");
            Assert.Equal(new[] { "3.20", "2.10", "1.50" }, positionen.Skip(1).Select(r => r[aep]).ToArray());
            Assert.Equal(new[] { "15.03.2024", "31.05.2024" }, Programs.Sheet(target, "Kontrakt")[1].Skip(3).Take(2).ToArray());

            (code, output) = Import("/import", "_", "_", "_", "_", target);

            Assert.True(code == 0, output);
            Assert.Equal(new DateTime(2024, 3, 15), Convert.ToDateTime(_p.Scalar("SELECT [GueltigVon] FROM [Kontrakt] WHERE [Bezeichnung] = @b", ("@b", "Fruehjahrsaktion Schmerzmittel"))));
            Assert.Equal(3.2m, Convert.ToDecimal(_p.Scalar("SELECT [AEP] FROM [KontraktPosition] WHERE [PZN] = @pzn", ("@pzn", 1234567))));
        }
    }
}
