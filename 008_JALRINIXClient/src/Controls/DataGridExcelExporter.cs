/*
 * Exports the grid's records into a new Excel workbook through COM interop, but only when Excel is
 * registered on the machine. As the helper's callbacks run, they collect labels and values into an
 * array and format header cells and whole columns on the data sheet. Afterwards the array is
 * written in one block, the header row is frozen and filtered, and a pivot sheet and an empty
 * legend sheet are added. Excel is then shown and left running for the user while this code
 * releases its COM references. With no records, the workbook is closed unsaved and Excel quits.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;

namespace JALRINIX.Client.Controls
{
    public class DataGridExcelExporter : IDataGridExporter
    {
        public async Task Export(XamDataGrid dataGrid, List<object> toExport, Func<object, (object ValueRaw, string Text)> getCellValuelText)
        {
            // If the Excel ProgID is not registered, the method does nothing at all.
            if (Type.GetTypeFromProgID("Excel.Application") != null)
            {
                Excel.Application excelApp;
                Excel.Worksheet excelWorkSheetContent;
                Excel.Worksheet excelWorkSheetPivot;
                Excel.Worksheet excelWorkSheetLegende;
                Excel.Workbook excelWorkbook;

                excelApp = new Excel.Application();
                object missing = System.Reflection.Missing.Value;
                // Missing.Value tells COM that an optional argument is omitted.
                excelWorkbook = excelApp.Workbooks.Add(missing);

                excelWorkSheetContent = excelWorkbook.Worksheets.Add() as Excel.Worksheet;
                excelWorkSheetContent.Name = "Daten";

                object[,] data = null;
                Action<List<Field>, List<DataRecord>> initWrite =
                    (cols, records) =>
                    {
                        // Allocates one row more than there are records, for the header. This runs
                        // only when the helper found records, so otherwise data stays null.
                        data = new object[records.Count + 1, cols.Count];
                    };

                Action<int, Field, string> writeHeaderCell =
                    (columnIndex, field, lbl) =>
                    {
                        data[0, columnIndex] = lbl;

                        // Excel cells are 1-based, so grid column 0 is cell (1,1). The width is
                        // the grid's resolved width scaled by 0.12 and capped at 255, so a width
                        // of 300 becomes 36.
                        Excel.Range colof = excelWorkSheetContent.Cells[1, columnIndex + 1] as Excel.Range;
                        colof.ColumnWidth = Math.Min(field.CellWidthResolved * 0.12, 255);
                        colof.Interior.Color = Excel.XlRgbColor.rgbLightGray;
                    };

                // Builds column letters for the whole-column ranges below: A to Z, then a join on
                // a constant key that pairs every letter with every letter to give AA through ZZ.
                // That makes 702 names, so index 0 is A, 25 is Z, 26 is AA and 27 is AB.
                string[] spalten = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(x => x.ToString())
                    .Concat("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Join("ABCDEFGHIJKLMNOPQRSTUVWXYZ", x => 1, x => 1, (x, y) => x.ToString() + y.ToString()))
                    .ToArray();

                Action<(int Row, int Column), Cell, (object ValueRaw, string Text)> writeValueCell =
                    (rowColumn, cell, valueText) =>
                    {
                        // Each call sets the number format of the value's entire column, so in a
                        // column that holds different kinds of values, the format from the last
                        // row written remains. The formats are set before the array is written in
                        // one block, so they are in place when the values arrive.
                        switch (valueText.ValueRaw)
                        {
                            case float _:
                            case double _:
                            case decimal _:
                                data[rowColumn.Row + 1, rowColumn.Column] = valueText.ValueRaw;
                                excelWorkSheetContent.Range[spalten[rowColumn.Column] + ":" + spalten[rowColumn.Column], Type.Missing].NumberFormat = "#,##0.00";
                                break;
                            case int _:
                            case uint _:
                            case short _:
                            case ushort _:
                            case long _:
                            case ulong _:
                            case byte _:
                            case sbyte _:
                                data[rowColumn.Row + 1, rowColumn.Column] = valueText.ValueRaw;
                                excelWorkSheetContent.Range[spalten[rowColumn.Column] + ":" + spalten[rowColumn.Column], Type.Missing].NumberFormat = "#,##0";
                                break;
                            case TypeCode _ when (TypeCode)valueText.ValueRaw == TypeCode.DateTime:
                                data[rowColumn.Row + 1, rowColumn.Column] = valueText.ValueRaw;
                                break;
                            default:
                                // Any other value goes in as its display text. If its raw value is
                                // non-null, the column is marked as text ("@") so Excel keeps the
                                // text as given instead of converting it.
                                data[rowColumn.Row + 1, rowColumn.Column] = valueText.Text;
                                if (valueText.ValueRaw != null)
                                {
                                    excelWorkSheetContent.Range[spalten[rowColumn.Column] + ":" + spalten[rowColumn.Column], Type.Missing].NumberFormat = "@";
                                }
                                break;
                        }
                    };

                await DataGridExpoerterHelper.DoExport(dataGrid, null, getCellValuelText, initWrite, writeHeaderCell, writeValueCell);

                // With no records, closes the workbook unsaved, quits Excel and releases the
                // references before returning.
                if (data == null)
                {
                    excelWorkbook.Close(false, missing, missing);
                    excelApp.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkSheetContent);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
                    return;
                }

                // Writes the whole block in one call; cell-by-cell writes across COM would be far
                // slower. Data is never null here, because the no-records case returned above.
                excelWorkSheetContent.Range["A1", Type.Missing].Resize[data.GetLength(0), data.GetLength(1)].Value = data;
                // Splitting below row 1 and freezing panes keeps the header row visible while the
                // user scrolls.
                excelWorkSheetContent.Application.ActiveWindow.SplitRow = 1;
                excelWorkSheetContent.Application.ActiveWindow.FreezePanes = true;
                (excelWorkSheetContent.Rows[1, Type.Missing] as Excel.Range).AutoFilter(1, Type.Missing, Excel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
                excelWorkSheetContent.Columns.AutoFit();

                excelWorkSheetPivot = excelWorkbook.Worksheets.Add(missing, excelWorkSheetContent, Type.Missing, Type.Missing) as Excel.Worksheet;
                excelWorkSheetPivot.Name = "Pivot";

                var pivotNAME = "ArtikelPivotTable";
                string mykriterien = "A3";

                var p1 = excelWorkSheetContent.Cells[1, 1];
                // The pivot source spans the header and every data row, so 10 records in 4 columns
                // give A1 to D11.
                var p2 = excelWorkSheetContent.Cells[data.GetLength(0), data.GetLength(1)];
                Excel.Range oRange = excelWorkSheetContent.Range[p1, p2];
                Excel.Range PivotPosition = excelWorkSheetPivot.Range[mykriterien, missing];
                // The row count is always at least 1 because of the header, so this test fails
                // only when no column passed the helper's filters.
                if (data.GetLength(0) >= 1 && data.GetLength(1) >= 1)
                {
                    // Builds a pivot table named pivotNAME at A3 of the Pivot sheet from that
                    // range, and the name is then used to fetch the table.
                    excelWorkbook.PivotTableWizard(Excel.XlPivotTableSourceType.xlDatabase, oRange, PivotPosition, pivotNAME, true, true, true, true, missing, missing, false, false, Excel.XlOrder.xlDownThenOver, 0, missing, missing);
                    Excel.PivotTable pt = (Excel.PivotTable)excelWorkSheetPivot.PivotTables(pivotNAME);
                    pt.SmallGrid = false;
                    pt.DisplayImmediateItems = true;
                    excelWorkSheetPivot.Columns.AutoFit();
                }

                // The legend sheet is placed after the Pivot sheet and left empty.
                excelWorkSheetLegende = excelWorkbook.Worksheets.Add(missing, excelWorkSheetPivot, Type.Missing, Type.Missing) as Excel.Worksheet;
                excelWorkSheetLegende.Name = "Legende";

                excelApp.Windows.Application.ActiveWindow.DisplayGridlines = false;

                // Deletes every sheet other than the three created here, such as those the new
                // workbook started with.
                foreach (Excel.Worksheet ws in excelWorkbook.Worksheets)
                {
                    if (!ws.Name.Equals(excelWorkSheetContent.Name) && !ws.Name.Equals(excelWorkSheetPivot.Name) && !ws.Name.Equals(excelWorkSheetLegende.Name))
                    {
                        ws.Delete();
                    }
                }

                // Selecting the data sheet makes it the one the user sees when Excel appears.
                excelWorkSheetContent.Select(Type.Missing);

                // Excel stays open for the user, and only this code's references are released
                // below.
                excelApp.Visible = true;
                excelApp.WindowState = Excel.XlWindowState.xlMaximized;

                if (excelApp != null)
                {
                    if (excelWorkbook != null)
                    {
                        // Releasing the runtime-callable wrappers drops this process's hold on the
                        // COM objects, so Excel can end when the user closes it.
                        if (excelWorkSheetContent != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkSheetContent);
                        if (excelWorkSheetPivot != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkSheetPivot);
                        if (excelWorkSheetLegende != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkSheetLegende);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWorkbook);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
                }
                excelApp = null;
                missing = null;
                excelWorkbook = null;
            }
        }
    }
}
