using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace JALRINIX.Programs.Tests
{
    /// <summary>
    /// JALRINIX.Import.exe, one test per command, on the sample inputs under examples/.
    /// </summary>
    [Collection("Programs")]
    public class ImportTests
    {
        private readonly Programs _p;

        public ImportTests(Programs p)
        {
            _p = p;
        }

        private (int, string) Import(params string[] args) => _p.Run(_p.ImportExe, args);

        private string Out(string name) => Path.Combine(_p.Work, Guid.NewGuid().ToString("N") + "_" + name);

        [Fact]
        public void ImportFresh_StoresBelegAndWareneingang_AndMatchMatchesThem()
        {
            var (code, output) = Import("/importfresh", _p.Example("import", "Beleg.xlsx"), _p.Example("import", "Wareneingang.xlsx"), "/match");

            Assert.True(code == 0, output);
            // the Beleg as received (Typ 1), beside the invoice copy the import makes for its Tageslieferschein
            Assert.Equal(1L, Convert.ToInt64(_p.Scalar("SELECT COUNT(*) FROM [Alphaschein] WHERE [Belegnummer] = @nr AND [Typ] = 1", ("@nr", "4711000001"))));
            Assert.Equal(2L, Convert.ToInt64(_p.Scalar("SELECT COUNT(*) FROM [WareneingangPosition]")));
            Assert.Equal(2L, Convert.ToInt64(_p.Scalar("SELECT COUNT(*) FROM [AlphascheinMatch] WHERE [AlphascheinPosition_Id] IS NOT NULL AND [WareneingangPosition_Id] IS NOT NULL")));
        }

        [Fact]
        public void Import_OfAMatchSheet_MatchesPositionsStoredByAnEarlierImport()
        {
            var (code, output) = Import("/importfresh", _p.Example("import", "Beleg.xlsx"), _p.Example("import", "Wareneingang.xlsx"));
            Assert.True(code == 0, output);
            var match = Out("Match.xlsx");
            WriteSheet(match, "AlphaPosMatch", new[] { "Belegnummer", "PosNrSAP", "Vorgangsnummer", "PosNr", "Menge" }, new[] { "4711000001", "10", "WE-0001", "1", "5" });

            (code, output) = Import("/import", "_", "_", match);

            Assert.True(code == 0, output);
            Assert.Equal(1L, Convert.ToInt64(_p.Scalar(@"SELECT COUNT(*) FROM [AlphascheinMatch] m
                JOIN [AlphascheinPosition] a ON a.[Id] = m.[AlphascheinPosition_Id] JOIN [WareneingangPosition] w ON w.[Id] = m.[WareneingangPosition_Id]
                WHERE a.[PosNrSAP] = 10 AND w.[PosNr] = 1")));
        }

        private static void WriteSheet(string path, string name, params string[][] rows)
        {
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet();
                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new Worksheet(new SheetData(rows.Select((r, i) => new Row(r.Select((v, j) =>
                    new Cell { CellReference = (char)('A' + j) + (i + 1).ToString(), DataType = CellValues.InlineString, InlineString = new InlineString(new Text(v)) })))));
                wb.Workbook = new Workbook(new Sheets(new Sheet { Name = name, SheetId = 1, Id = wb.GetIdOfPart(ws) }));
            }
        }

        [Fact]
        public void Export_WritesTheAlphascheineTheDaosReadBack()
        {
            var (code, output) = Import("/importfresh", _p.Example("import", "Beleg.xlsx"));
            Assert.True(code == 0, output);
            var exportDir = Path.GetDirectoryName(_p.ImportExe);
            var before = Directory.GetFiles(exportDir, "Beleg_Daten_*.xlsx");

            (code, output) = Import("/export");

            Assert.True(code == 0, output);
            var written = Directory.GetFiles(exportDir, "Beleg_Daten_*.xlsx").Except(before).Single();
            try
            {
                Assert.Contains(Programs.Sheet(written, "Alpha_Köpfe"), row => row.FirstOrDefault() == "4711000001");
                Assert.Contains(Programs.Sheet(written, "Alpha_Positionen"), row => row.Contains("Aspirin 500mg Tabletten"));
            }
            finally
            {
                foreach (var f in Directory.GetFiles(exportDir, "*_Daten_*.xlsx").Concat(Directory.GetFiles(exportDir, "Rückrufe_*.xlsx")).Except(before))
                {
                    File.Delete(f);
                }
            }
        }

        [Fact]
        public void ConvertAktionen_WritesTheContractOfTheTextFile()
        {
            var target = Out("Aktionen.xlsx");

            var (code, output) = Import("/convertaktionen", _p.Example("aktionen", "Aktionen.txt"), _p.Example("aktionen", "Merge.tsv"), target);

            Assert.True(code == 0, output);
            Assert.Contains(Programs.Sheet(target, "Kontrakt"), row => row.ElementAtOrDefault(2) == "Fruehjahrsaktion Schmerzmittel");
            Assert.Equal(new[] { "1234567", "2345678", "3456789" }, Programs.Sheet(target, "KontraktPosition").Skip(1).Select(r => r[2]).ToArray());
        }

        [Fact]
        public void ImportAlternativen_ThenExportFavAltAlt_GivesThemBack()
        {
            var (code, output) = Import("/importalternativen", "Manuell", _p.Example("import", "Alternativen.xlsx"));
            Assert.True(code == 0, output);
            var target = Out("Alternativen.xlsx");

            (code, output) = Import("/exportfavalt", "alt", "Manuell", target);

            Assert.True(code == 0, output);
            Assert.Contains(Programs.Sheet(target, "Alternativen"), row => row.ElementAtOrDefault(2) == "3456789");
        }

        [Fact]
        public void ImportDatendienst_ThenExportFavAltFav_GivesTheFavoritBack()
        {
            var (code, output) = Import("/importdatendienst", _p.Example("import", "Datendienst.xlsx"));
            Assert.True(code == 0, output);
            var target = Out("Favoriten.xlsx");

            (code, output) = Import("/exportfavalt", "fav", target);

            Assert.True(code == 0, output);
            Assert.Contains(Programs.Sheet(target, "Favoriten"), row => row.FirstOrDefault() == "Alle Aktionen");
        }

        [Fact]
        public void ExportFavAltBoth_WritesTheDatendienstFileInTheHomeFolder()
        {
            var (code, output) = Import("/exportfavalt", "both");

            Assert.True(code == 0, output);
            Assert.Equal(new[] { "Typ", "Gruppe", "PZN", "Bezeichnung" }, Programs.Sheet(Path.Combine(_p.Work, "HD_Datendienst_v2.hdt"), "Alternativen")[0].ToArray());
        }

        [Fact]
        public void ImportAddDirektlieferanten_AddsTheSupplierNode()
        {
            var (code, output) = Import("/importadddirektlieferanten", _p.Example("import", "Direktlieferanten.xlsx"));

            Assert.True(code == 0, output);
            Assert.Equal(1L, Convert.ToInt64(_p.Scalar("SELECT COUNT(*) FROM [ArchiveNode] WHERE [Name] = @n", ("@n", "Direkt Pharma"))));
        }

        [Fact]
        public void MissingOrWrongArguments_GiveTheMessageAndExitCode1()
        {
            var (code, output) = Import("/importalternativen", "Manuell");
            Assert.Equal(1, code);
            Assert.Contains("2 Parameter erforderlich <Typ (Automatisch|Manuell)> <AlternativenPfad>", output);

            (code, output) = Import("/exportfavalt", "fav");
            Assert.Equal(1, code);
            Assert.Contains("2 Parameter erforderlich <fav|alt|both>", output);

            (code, output) = Import("/convertaktionen", _p.Example("aktionen", "Aktionen.txt"), "fehlt.tsv", Out("x.xlsx"));
            Assert.Equal(1, code);
            Assert.Contains("<EingabeMergedatei> ist nicht vorhanden!", output);

            (code, output) = Import("/unbekannt");
            Assert.Equal(0, code);
            Assert.Contains("Unbekannter Befehl.", output);
        }
    }
}
