/*
 * Asks the user for a target file, collects the grid's records through
 * DataGridExpoerterHelper.DoExport into a two-dimensional array whose row 0 holds the column
 * labels, and writes that array as tab-separated lines in UTF-16. Nothing is written if the dialog
 * is cancelled or the helper finds no records.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace JALRINIX.Client.Controls
{
    public class DataGridCSVExporter : IDataGridExporter
    {
        public async Task Export(XamDataGrid dataGrid, List<object> toExport, Func<object, (object ValueRaw, string Text)> getCellValuelText)
        {
            var fileName = GetFileName("CSV-Export", "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*");
            if (fileName != null)
            {
                object[,] data = null;
                // Passing null as the selection makes the helper take every record the grid
                // reports as filtered in, without child records. The three callbacks fill data,
                // which stays null when there are no records.
                await DataGridExpoerterHelper.DoExport(dataGrid, null, getCellValuelText,
                    (cols, records) =>
                    {
                        data = new object[records.Count + 1, cols.Count];
                    },
                    (columnIndex, field, lbl) =>
                    {
                        data[0, columnIndex] = lbl;
                    },
                    ((int Row, int Column) rowColumn, Cell cell, (object ValueRaw, string Text) valueText) =>
                    {
                        // Tabs and line breaks become spaces, so a value can neither split a cell
                        // nor start a new line, and null text becomes an empty cell. The row is
                        // shifted by one because row 0 holds the header.
                        data[rowColumn.Row + 1, rowColumn.Column] = valueText.Text?.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ') ?? string.Empty;
                    });

                if (data == null)
                    return;

                // Any existing file is overwritten, and Encoding.Unicode writes UTF-16
                // little-endian with a byte order mark.
                using (StreamWriter outputFile = new StreamWriter(fileName, false, Encoding.Unicode))
                {
                    for (int i = 0; i < data.GetLength(0); i++)
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        for (int j = 0; j < data.GetLength(1); j++)
                        {
                            // Every value, the last included, is followed by a tab, so a row of a,
                            // b and c is written as a, tab, b, tab, c, tab.
                            stringBuilder.Append(data[i, j]?.ToString() + "\t");
                        }
                        outputFile.WriteLine(stringBuilder);
                    }
                }
            }
        }

        private string GetFileName(string title, string filterText)
        {
            var saveFileDialog = new SaveFileDialog { Title = title, Filter = filterText };
            // ShowDialog returns a nullable bool, and anything other than true (a cancel or a
            // closed dialog) yields null.
            var result = saveFileDialog.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                return saveFileDialog.FileName;
            }
            return null;
        }
    }
}
