using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using JALRINIX.Common.Model.DAO.Memory.Sources;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace JALRINIX.Common.Tests
{
    public class ExcelHelperTests
    {
        /// <summary>
        /// Writes a workbook with a shared string, a number, a date-formatted cell and a gap in
        /// the columns of the data row.
        /// </summary>
        private static string WriteWorkbook()
        {
            var path = Path.Combine(Path.GetTempPath(), "excelhelper_" + Guid.NewGuid().ToString("N") + ".xlsx");
            using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook();
                var styles = wb.AddNewPart<WorkbookStylesPart>();
                styles.Stylesheet = new Stylesheet(
                    new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()),
                    new CellFormats(new CellFormat(), new CellFormat { NumberFormatId = 14, ApplyNumberFormat = true }));
                var strings = wb.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable(new SharedStringItem(new Text("PZN")), new SharedStringItem(new Text("Aspirin")));

                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new Worksheet(new SheetData(
                    new Row(new Cell { CellReference = "A1", DataType = CellValues.SharedString, CellValue = new CellValue("0") }) { RowIndex = 1 },
                    new Row(
                        new Cell { CellReference = "A2", DataType = CellValues.SharedString, CellValue = new CellValue("1") },
                        new Cell { CellReference = "C2", CellValue = new CellValue("12.5") },
                        new Cell { CellReference = "D2", StyleIndex = 1, CellValue = new CellValue(new DateTime(2026, 12, 14).ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture)) })
                    { RowIndex = 2 }));
                wb.Workbook.AppendChild(new Sheets(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Daten" }));
                wb.Workbook.Save();
            }
            return path;
        }

        [Fact]
        public void ReadXlsx_reads_texts_numbers_dates_and_keeps_column_positions()
        {
            var path = WriteWorkbook();
            try
            {
                var rows = new List<List<string>>();
                ExcelHelper.ReadXlsx(NullLogger.Instance, path, "Daten", rows);

                Assert.Equal(2, rows.Count);
                Assert.Equal(new[] { "PZN" }, rows[0]);
                Assert.Equal(new[] { "Aspirin", "", 12.5m.ToString(), "14.12.2026" }, rows[1]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WriteXlsx_keeps_a_value_for_a_column_the_template_row_leaves_out()
        {
            var path = WriteWorkbook();
            try
            {
                ExcelHelper.WriteXlsx(path, "Daten", new List<List<string>> { new List<string> { "Aspirin", "20", "12.5" } });

                var rows = new List<List<string>>();
                ExcelHelper.ReadXlsx(NullLogger.Instance, path, "Daten", rows);
                Assert.Equal(new[] { "Aspirin", "20", 12.5m.ToString() }, rows[1].GetRange(0, 3));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
