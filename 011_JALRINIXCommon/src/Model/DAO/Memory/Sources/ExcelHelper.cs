/*
 * Reads one named worksheet of an .xlsx workbook into a list of string rows, and writes string
 * rows back into a named worksheet by using its second row as a template. Reading goes through
 * ReadXlsx, which picks a format string from each cell's style and passes it to ReadExcelCell, so
 * dates, times and numbers come out as text. Writing goes through WriteXlsx, which clones the
 * template row for each data row and fills it with WriteExcelCell. Both paths use
 * GetExcelCellEnumerator, which pads skipped columns so that a position in a list matches a column
 * position. Shared-string inserts go through a static text-to-index cache that stays bound to the
 * shared string part it was last built for.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace JALRINIX.Common.Model.DAO.Memory.Sources
{
    /// <summary>
    /// Instances exist only to carry the logger used by the reading path; the static ReadXlsx
    /// creates one per call, and the static writing path uses no logger.
    /// </summary>
    public class ExcelHelper
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Text-to-index cache for the shared string table, shared by all callers.
        /// InsertSharedStringItem rebuilds it whenever it gets a part other than _sharedStringPart,
        /// and it matches the table only while new strings are added through that method.
        /// </summary>
        private static Dictionary<string, int> _lstDict;
        /// <summary>
        /// The part that _lstDict was built from; comparing against it by reference decides whether
        /// the cache is reused.
        /// </summary>
        private static SharedStringTablePart _sharedStringPart;

        private ExcelHelper(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Entry point for reading: wraps the logger in a short-lived instance so ReadExcelCell can
        /// log cell failures. Rows are appended to lstData; what it already holds is kept.
        /// </summary>
        public static void ReadXlsx(ILogger logger, string path, string SheetName, List<List<string>> lstData)
        {
            new ExcelHelper(logger).ReadXlsx(path, SheetName, lstData);
        }

        public void ReadXlsx(string path, string SheetName, List<List<string>> lstData)
        {
            _logger.LogInformation("Lese Excel Sheet {0} ein.", SheetName);
            // FileShare.ReadWrite lets the workbook be read while another process has it open for
            // writing, and the package itself is opened non-editable.
            using (var myWorkbook = SpreadsheetDocument.Open(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), isEditable: false))
            {
                WorkbookPart workbookPart = myWorkbook.WorkbookPart;
                var stylesheet = myWorkbook.WorkbookPart.WorkbookStylesPart.Stylesheet;
                CellFormats cf = workbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
                NumberingFormats nf = workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;

                // Find the sheet with the supplied name

                List<Sheet> theSheets = workbookPart.Workbook.Sheets.Cast<Sheet>().ToList();
                // Worksheet parts are matched to sheet entries by relationship id, because only
                // the Sheet element carries the display name. Every sheet with that name is read,
                // and each row is appended to lstData in document order.
                foreach (var item in workbookPart.WorksheetParts)
                {
                    string partRelationshipId = workbookPart.GetIdOfPart(item);
                    Sheet theSheet = theSheets.FirstOrDefault(s => (s.Id).HasValue && (s.Id).Value == partRelationshipId);

                    if (SheetName == theSheet.Name)
                    {
                        _logger.LogInformation("Lese Excel Sheet {0} Daten ein.", SheetName);
                        var sheetData = item.Worksheet.Elements<SheetData>();

                        foreach (var sheetDatum in sheetData)
                        {
                            var rows = sheetDatum.Elements<Row>();
                            foreach (var row in rows)
                            {
                                List<string> innerlistValue = new List<string>();
                                // The enumerator adds empty cells for skipped columns, so a row
                                // with values in A and C gives three strings, the middle one
                                // empty. Columns after the last stored cell are not padded, so
                                // rows can differ in length.
                                var cells = GetExcelCellEnumerator(row);
                                while (cells.MoveNext())
                                {
                                    Cell cell = cells.Current;
                                    string value;
                                    if (cell.StyleIndex != null)
                                    {
                                        // StyleIndex is a position in the stylesheet's CellFormats
                                        // list, and that format's NumberFormatId picks the format
                                        // string for ReadExcelCell; id 0 or a cell without a style
                                        // reads the raw value.
                                        int styleIndex = (int)cell.StyleIndex.Value;
                                        CellFormat cellFormat = (CellFormat)cf.ElementAt(styleIndex);
                                        if (cellFormat.NumberFormatId != null && cellFormat.NumberFormatId != 0)
                                        {
                                            uint formatid = cellFormat.NumberFormatId.Value;
                                            // Custom formats live in NumberingFormats, which is
                                            // absent when the workbook defines none, hence the
                                            // null-conditional.
                                            var excelNumberingFormat = nf?.Cast<NumberingFormat>().FirstOrDefault(f => f.NumberFormatId.Value == formatid);
                                            // NumberFormatId 14 ist ein internation anderes Formatstring
                                            // NumberFormatId 165 ist für time

                                            if (cellFormat.NumberFormatId == 165)
                                            {
                                                // Id 165 is tested before the custom lookup, so it
                                                // is read as a time even when the workbook defines
                                                // its own format 165; "HH:mm:ss" selects the time
                                                // branch of ReadExcelCell.
                                                value = ReadExcelCell(cell, workbookPart, "HH:mm:ss").Trim();
                                            }
                                            else if (excelNumberingFormat != null)
                                            {
                                                string formatString = excelNumberingFormat.FormatCode.Value;
                                                value = ReadExcelCell(cell, workbookPart, formatString).Trim();
                                            }
                                            else if (cellFormat.NumberFormatId == 14)
                                            {
                                                // This pattern contains "d/", so ReadExcelCell
                                                // converts the serial date and prints it as
                                                // dd.MM.yyyy; the pattern itself is never applied.
                                                value = ReadExcelCell(cell, workbookPart, "d/m/yyyy").Trim();
                                            }
                                            else if (cellFormat.NumberFormatId == 1)
                                            {
                                                // Ids 1 to 4 are the built-in number formats, and
                                                // their patterns go to decimal.ToString; under id 4
                                                // the stored 1234.5 becomes 1,234.50 with English
                                                // separators or 1.234,50 with German ones, since the
                                                // output uses the current culture.
                                                value = ReadExcelCell(cell, workbookPart, "0").Trim();
                                            }
                                            else if (cellFormat.NumberFormatId == 2)
                                            {
                                                value = ReadExcelCell(cell, workbookPart, "0.00").Trim();
                                            }
                                            else if (cellFormat.NumberFormatId == 3)
                                            {
                                                value = ReadExcelCell(cell, workbookPart, "#,##0").Trim();
                                            }
                                            else if (cellFormat.NumberFormatId == 4)
                                            {
                                                value = ReadExcelCell(cell, workbookPart, "#,##0.00").Trim();
                                            }
                                            else
                                            {
                                                // Other ids without a custom entry fall back to
                                                // plain decimal text.
                                                value = ReadExcelCell(cell, workbookPart, null).Trim();
                                            }
                                        }
                                        else
                                        {
                                            value = ReadExcelCell(cell, workbookPart, null).Trim();
                                        }
                                    }
                                    else
                                    {
                                        value = ReadExcelCell(cell, workbookPart, null).Trim();
                                    }
                                    innerlistValue.Add(value);
                                }
                                lstData.Add(innerlistValue);
                            }
                        }
                    }
                }
            }

            _logger.LogInformation("Excel Sheet {0} erfolgreich eingelesen.", SheetName);
        }

        /// <summary>
        /// The sheet's first row is left alone, the second row is the template whose cells, styles
        /// and data types every written row copies, and all rows below it are deleted before
        /// writing. Data row i lands on the template's row index plus i. The file is opened for
        /// editing, and the workbook and shared string table are saved in place.
        /// </summary>
        public static void WriteXlsx(string path, string SheetName, List<List<string>> lstData)
        {
            using (var myWorkbook = SpreadsheetDocument.Open(path, true))
            {
                WorkbookPart workbookPart = myWorkbook.WorkbookPart;
                var stylesheet = myWorkbook.WorkbookPart.WorkbookStylesPart.Stylesheet;
                CellFormats cf = workbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
                NumberingFormats nf = workbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;

                // Find the sheet with the supplied name

                List<Sheet> theSheets = workbookPart.Workbook.Sheets.Cast<Sheet>().ToList();
                foreach (WorksheetPart item in workbookPart.WorksheetParts)
                {
                    string partRelationshipId = workbookPart.GetIdOfPart(item);
                    Sheet theSheet = theSheets.FirstOrDefault(s => s.Id.HasValue && s.Id.Value == partRelationshipId);

                    // Prints the name of every sheet visited, not only the matching one.
                    Console.WriteLine(theSheet.Name);
                    if (SheetName == theSheet.Name)
                    {
                        var sheetData = item.Worksheet.Elements<SheetData>();

                        foreach (var sheetDatum in sheetData)
                        {
                            // rowTemplate must exist, since the filter on the next line and
                            // CopyToLine dereference it; a sheet with fewer than two rows throws.
                            Row rowTemplate = sheetDatum.Elements<Row>().Skip(1).FirstOrDefault();//ist die Struktur
                            sheetDatum.Elements<Row>().Where(n => n.RowIndex > rowTemplate.RowIndex).ToList().ForEach(n => n.Remove());

                            for (int i = 0; i < lstData.Count; i++)
                            {
                                //Struktur kopiern
                                var rowOldTemplate = rowTemplate;
                                // The template moves down one line on each pass: a clone is
                                // inserted after it and becomes the next template, while the row
                                // it was cloned from is filled with data. With the template on row
                                // 2 and three data rows, rows 2, 3 and 4 get data and the spare
                                // clone on row 5 is removed after the loop.
                                rowTemplate = CopyToLine(rowTemplate, rowTemplate.RowIndex.Value + 1, sheetDatum);
                                List<string> values = lstData[i];
                                var newline = rowOldTemplate;

                                List<Cell> cells = new List<Cell>();

                                var excelRows = GetExcelCellEnumerator(newline);
                                while (excelRows.MoveNext())
                                {
                                    cells.Add(excelRows.Current);
                                }

                                for (int j = 0; j < values.Count; j++)
                                {
                                    // Padding cells from the enumerator have no parent; a padding
                                    // cell that receives a value gets a reference such as C5 and
                                    // is inserted before the next cell already in the row, and
                                    // First throws if there is none. The template must yield at
                                    // least as many cells as the longest data row, or cells[j] is
                                    // out of range.
                                    if (cells[j].Parent == null && values[j] != null)
                                    {
                                        cells[j].CellReference = ConvertNumberToColumnName(j) + newline.RowIndex.Value;
                                        newline.InsertBefore(cells[j], cells.Skip(j + 1).First(c => c.Parent != null));
                                    }
                                    WriteExcelCell(cells[j], workbookPart, values[j], null);
                                }
                                // Template cells beyond the supplied values are cleared, so a
                                // shorter data row keeps no template content.
                                for (int j = values.Count; j < cells.Count; j++)
                                {
                                    WriteExcelCell(cells[j], workbookPart, null, null);
                                }
                            }
                            rowTemplate.Remove();
                        }
                        // SharedStringTablePart is dereferenced here, so the workbook must already
                        // contain a shared string table part; the save runs once per matching
                        // sheet.
                        workbookPart.SharedStringTablePart.SharedStringTable.Save();
                    }
                }

                workbookPart.Workbook.Save();
                myWorkbook.Close();
            }
        }

        /// <summary>
        /// Clones the row with all its cells and inserts the clone right after refRow. The new
        /// index is the clone's own index plus one, and in each cell reference the old row number
        /// is replaced, so B7 in row 7 becomes B8. Rows after it are not renumbered.
        /// </summary>
        internal static Row CopyToLine(Row refRow, uint rowIndex, SheetData sheetData)
        {
            uint newRowIndex;

            var newRow = (Row)refRow.CloneNode(true);

            // Insert the new row into the sheet.
            sheetData.InsertAfter(newRow, refRow);

            newRowIndex = Convert.ToUInt32(newRow.RowIndex.Value + 1);

            foreach (Cell cell in newRow.Elements<Cell>())
            {
                string cellReference = cell.CellReference.Value;

                cell.CellReference = new StringValue(cellReference.Replace(newRow.RowIndex.Value.ToString(), newRowIndex.ToString()));
            }

            newRow.RowIndex = new UInt32Value(newRowIndex);
            return newRow;
        }

        /// <summary>
        /// Returns the cell's display text: the stored value, or the shared string it points to,
        /// reformatted by the format string. Numbers are parsed with en-US rules, so the stored
        /// decimal point is '.', while output uses fixed dd.MM.yyyy-style patterns or the current
        /// culture for numbers. Text that does not parse comes back trimmed and unchanged.
        /// </summary>
        private string ReadExcelCell(Cell cell, WorkbookPart workbookPart, string formatstring = null)
        {
            try
            {
                var cellValue = cell.CellValue;
                // Cells without a value element fall back to their inner text.
                var text = (cellValue == null) ? cell.InnerText : cellValue.Text;
                if (cell.DataType != null && cell.DataType == CellValues.SharedString && cell.CellValue.Text != "")
                {
                    // For shared strings the value is a zero-based index into the shared string
                    // table, so "3" selects the fourth item.
                    text = workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(Convert.ToInt32(cell.CellValue.Text)).InnerText;
                }
                try
                {
                    // "dd/" is tested before "d/" because every pattern containing "dd/" also
                    // contains "d/". This branch keeps the time of day, so the serial 2.5 gives
                    // 01.01.1900 12:00:00.
                    if (formatstring != null && formatstring.Contains("dd/"))
                    {
                        if (double.TryParse(text, NumberStyles.Any, new CultureInfo("en-US"), out double respVal))
                        {
                            DateTime dateValue = DateTime.FromOADate(respVal);
                            return dateValue.ToString("dd.MM.yyyy HH:mm:ss");
                        }
                        else
                        {
                            return (text ?? string.Empty).Trim();
                        }
                    }
                    else if (formatstring != null && formatstring.Contains("d/"))
                    {
                        // Date-only branch, reached for example by built-in id 14: the serial 2
                        // becomes 01.01.1900.
                        if (double.TryParse(text, NumberStyles.Any, new CultureInfo("en-US"), out double respVal))
                        {
                            DateTime dateValue = DateTime.FromOADate(respVal);
                            return dateValue.ToString("dd.MM.yyyy");
                        }
                        else
                        {
                            return (text ?? string.Empty).Trim();
                        }
                    }
                    else if (formatstring != null && formatstring.Contains("HH:"))
                    {
                        if (double.TryParse(text, NumberStyles.Any, new CultureInfo("en-US"), out double respVal))
                        {
                            // A time is a fraction of a day, so 0.75 becomes 18 hours and prints
                            // as 18:00:00; an integer part adds whole days, which the output
                            // drops.
                            DateTime dateValue = DateTime.Today.Date.AddHours(respVal * 24);
                            return dateValue.ToString("HH:mm:ss");
                        }
                        else
                        {
                            return (text ?? string.Empty).Trim();
                        }
                    }
                    else if (formatstring != null)
                    {
                        // Any other pattern, including a custom Excel format code, is applied as a
                        // .NET numeric format string to the parsed decimal.
                        if (decimal.TryParse(text, NumberStyles.Any, new CultureInfo("en-US"), out decimal respVal))
                        {
                            return respVal.ToString(formatstring);
                        }
                        else
                        {
                            return (text ?? string.Empty).Trim();
                        }
                    }
                    else
                    {
                        if (decimal.TryParse(text, NumberStyles.Any, new CultureInfo("en-US"), out decimal respVal))
                        {
                            return respVal.ToString();
                        }
                        else
                        {
                            return (text ?? string.Empty).Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After this warning with the text and pattern, the rethrown exception reaches
                    // the outer handler, which logs a second warning with the cell reference and
                    // rethrows, so one failed cell ends the whole ReadXlsx call.
                    _logger.LogWarning(ex, "Text '{0}' konnte nicht mit dem Formatstring '{1}' einglesen werden. Cell {2}", text ?? "<NULL>", formatstring ?? "<NULL>", cell.CellReference.Value);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Also catches failures that happen before formatting, such as a shared string
                // index beyond the table.
                _logger.LogWarning(ex, "Wert konnte nicht aus der Excel-Cell {0} einglesen werden.", cell.CellReference.Value);
                throw;
            }
        }

        /// <summary>
        /// The cell's existing DataType decides how the value is stored: shared-string cells get
        /// the index of the value in the shared string table, and all other cells get the text
        /// directly as their value.
        /// </summary>
        private static void WriteExcelCell(Cell cell, WorkbookPart workbookPart, string value, string formatstring = null)
        {
            if (value != null && cell.DataType != null && cell.DataType == CellValues.SharedString)
            {
                cell.CellValue.Text = InsertSharedStringItem(value, workbookPart.SharedStringTablePart).ToString();
            }
            else
            {
                // Clearing a cell that has no value element leaves it untouched instead of
                // creating one.
                if (cell.CellValue == null && value == null)
                {
                    return;
                }
                else if (cell.CellValue == null && value != null)
                {
                    cell.CellValue = new CellValue(value);
                }
                else
                {
                    // A null value on a cell that has a value element empties its text; a
                    // shared-string cell given null also ends up here.
                    cell.CellValue.Text = value;
                }
            }
        }

        /// <summary>
        /// Returns the zero-based index of text in the table, appending it when absent. The first
        /// call for a part scans the whole table into _lstDict, and later calls for the same part
        /// are dictionary lookups.
        /// </summary>
        private static int InsertSharedStringItem(string text, SharedStringTablePart sharedStringPart)
        {
            if (_sharedStringPart != sharedStringPart)
            {
                _lstDict = null;
            }
            // If the part does not contain a SharedStringTable, create one. 
            if (sharedStringPart.SharedStringTable == null)
            {
                sharedStringPart.SharedStringTable = new SharedStringTable();
            }
            int i = 0;
            if (_lstDict == null)
            {
                _lstDict = new Dictionary<string, int>();
                _sharedStringPart = sharedStringPart;
                foreach (SharedStringItem item in sharedStringPart.SharedStringTable.Elements<SharedStringItem>())
                {
                    // If the table holds the same text twice, the first index is kept.
                    if (!_lstDict.ContainsKey(item.InnerText))
                    {
                        _lstDict.Add(item.InnerText, i);
                    }
                    i++;
                }
            }

            if (_lstDict.TryGetValue(text, out int readedIndex))
            {
                return readedIndex;
            }

            // Insert the new shared string item.
            sharedStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            // The new item is last, so the backward scan matches on its first step; with three
            // existing items the new text gets index 3, which is cached for later calls.
            var s = sharedStringPart.SharedStringTable.Elements<SharedStringItem>().Reverse();
            i = s.Count() - 1;
            foreach (var item in s)
            {
                if (item.InnerText == text)
                {
                    _lstDict.Add(text, i);
                    return i;
                }
                else
                {
                    i--;
                }
            }
            return 0;
        }

        /// <summary>
        /// Yields the row's cells in column order and makes a new, detached cell with an empty
        /// value for each skipped column. currentCount holds the zero-based column expected next,
        /// so a row with cells at B and D yields padding, B, padding, D.
        /// </summary>
        private static IEnumerator<Cell> GetExcelCellEnumerator(Row row)
        {
            int currentCount = 0;
            foreach (Cell cell in row.Descendants<Cell>())
            {
                string columnName = GetColumnName(cell.CellReference);

                int currentColumnIndex = ConvertColumnNameToNumber(columnName);

                for (; currentCount < currentColumnIndex; currentCount++)
                {
                    var emptyCell = new Cell()
                    {
                        DataType = null,
                        CellValue = new CellValue(string.Empty)
                    };
                    yield return emptyCell;
                }

                yield return cell;
                currentCount++;
            }
        }

        /// <summary>
        /// Returns the letters of a reference, so "AB12" gives "AB".
        /// </summary>
        private static string GetColumnName(string cellReference)
        {
            Regex regexCharacters = new Regex("[A-Za-z]+");

            return regexCharacters.Match(cellReference).Value;
        }

        /// <summary>
        /// Turns a zero-based column number into letters: 0 gives A and 25 gives Z, while 27 runs n
        /// = 28, which gives B, then n = 1, which gives A, so the result is AB.
        /// </summary>
        private static string ConvertNumberToColumnName(int columnNumber)
        {
            string columnName = string.Empty;
            for (int n = columnNumber + 1; n > 0; n = (n - 1) / 26)
            {
                columnName = (char)('A' + (n - 1) % 26) + columnName;
            }
            return columnName;
        }

        /// <summary>
        /// Inverse of ConvertNumberToColumnName, also zero-based; only uppercase letters are
        /// accepted, and anything else throws ArgumentException.
        /// </summary>
        private static int ConvertColumnNameToNumber(string columnName)
        {
            Regex alpha = new Regex("^[A-Z]+$");
            if (!alpha.IsMatch(columnName)) throw new ArgumentException();

            char[] colLetters = columnName.ToCharArray();
            Array.Reverse(colLetters);

            int convertedValue = 0;
            for (int i = 0; i < colLetters.Length; i++)
            {
                char letter = colLetters[i];
                // The lowest letter counts from 0 and the higher ones from 1, which turns the
                // letter sequence into a zero-based index: AA gives 0 + 1·26 = 26.
                int current = i == 0 ? letter - 65 : letter - 64; // ASCII 'A' = 65
                convertedValue += current * (int)Math.Pow(26, i);
            }

            return convertedValue;
        }
    }
}
