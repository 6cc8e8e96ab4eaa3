/*
 * Copies a grid's export to the clipboard as tab-separated text. DataGridExpoerterHelper.DoExport
 * drives the work through three callbacks: one allocates a table sized from the columns and
 * records, one writes header labels into row zero, and one writes each cell's text one row lower.
 * Each table row then becomes one line, with a tab after every cell, and the text goes to the
 * clipboard through the grid's dispatcher.
 */
using JALRINIX.Client.Modules.Common;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Text;

namespace JALRINIX.Client.Controls
{
    public class DataGridClipboardExporter : IDataGridExporter
    {
        private List<Object> _dataItemsToExport;
        public DataGridClipboardExporter(List<Object> dataItemsToExport)
        {
            _dataItemsToExport = dataItemsToExport;
        }
        public async Task Export(Infragistics.Windows.DataPresenter.XamDataGrid dataGrid, List<Object> toExport, Func<object, (object, string)> getCellValuelText)
        {
            StringBuilder clipboardText = new StringBuilder();
            object[,] data = null;
            // One extra row holds the headers, so 3 records and 2 columns give a 4 by 2 table.
            Action<List<Field>, List<DataRecord>> addDataArray = (cols, records) => data = new object[records.Count + 1, cols.Count];
            Action<int, Field, string> setColumnHeaderText = (columnIndex, field, lbl) => data[0, columnIndex] = lbl;
            // Tabs and line breaks become spaces so a cell cannot split its row or line; null text
            // becomes empty.
            Action<(int row, int column), Cell, (object value, string text)> setCellText = (rowColumn, cell, valueText) => data[rowColumn.row + 1, rowColumn.column] = valueText.text?.Replace('\t', ' ').Replace('\n', ' ').Replace('\r',' ') ?? String.Empty;

            // The items exported are the ones given to the constructor.
            await DataGridExpoerterHelper.DoExport(dataGrid, _dataItemsToExport, getCellValuelText, addDataArray, setColumnHeaderText, setCellText);

            // The data array only exists if DoExport invoked addDataArray; without it there is
            // nothing to copy.
            if (data == null)
                return;
            for (int i = 0; i < data.GetLength(0); i++)
            {
                StringBuilder line = new StringBuilder();
                for(int j = 0; j < data.GetLength(1); j++)
                {
                    line.Append(data[i, j]?.ToString() + '\t');
                }
                clipboardText.AppendLine(line.ToString());
            } 
            // Invoke runs the clipboard call on the grid's UI thread.
            dataGrid.Dispatcher.Invoke(() => QUAVABEX.UI.Helper.TrySetClipboard(clipboardText.ToString(), true));
        }
    }
}
