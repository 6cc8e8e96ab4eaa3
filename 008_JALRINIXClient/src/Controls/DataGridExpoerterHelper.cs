/*
 * Gathers the records to export from a grid and passes them to three callbacks in a fixed order.
 * initWrite runs once with the chosen columns and records, then writeHeaderCell runs once per
 * column with its label, then writeValueCell runs for every record and column, row by row. Records
 * are read on the grid's dispatcher. If none qualify, the method returns before any callback runs,
 * which is what leaves the exporters' arrays null.
 */
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using QUAVABEX.Collections;
using Field = Infragistics.Windows.DataPresenter.Field;

namespace JALRINIX.Client.Controls
{
    public static class DataGridExpoerterHelper
    {
        public static async Task DoExport(XamDataGrid dataGrid, List<object> toExport, Func<object, (object ValueRaw, string Text)> getCelValuelText,
            Action<List<Field>, List<DataRecord>> initWrite, Action<int, Field, string> writeHeaderCell, Action<(int Row, int Column), Cell, (object ValueRaw, string Text)> writeValueCell)
        {
            // With no selection list every record qualifies; otherwise a record qualifies when its
            // data item is, by reference, one of the listed objects.
            bool IsSelectable(DataRecord record) => toExport == null || toExport.Any(x => x == record.DataItem);

            var records = new List<DataRecord>();
            // The grid's records are enumerated on its own dispatcher at Background priority.
            await dataGrid.Dispatcher.InvokeAsync(() =>
            {
                foreach (var record in dataGrid.RecordManager.GetFilteredInDataRecords())
                {
                    if (IsSelectable(record))
                    {
                        records.Add(record);
                    }

                    if (toExport != null)
                    {
                        // With a selection list, grandchild data records (the children of each
                        // record's child records) are checked as well.
                        foreach (var subRecord in record.ChildRecords.SelectMany(r => r.ChildRecords).Where(x => x is DataRecord).Cast<DataRecord>().Where(IsSelectable))
                        {
                            records.Add(subRecord);
                        }
                    }                    
                }
            }, DispatcherPriority.Background);

            if (!records.Any())
                return;

            var fieldLayout = records[0].FieldLayout;
            // Keeps only records that share the first record's field layout, so every row matches
            // the same columns.
            records = records.Where(r => r.FieldLayout == fieldLayout).ToList();

            // Keeps visible, non-expandable fields without FieldToNullTextConverter, ordered by
            // where they end (Column + ColumnSpan) and then by row. A field at column 0 spanning 2
            // and one at column 1 spanning 1 both end at 2, so they are ordered by row.
            List<Field> cols = fieldLayout.Fields
                .Where(f => f.Visibility == Visibility.Visible && !f.IsExpandableResolved && !(f.ValueToTextConverter is Converter.FieldToNullTextConverter))
                .OrderBy(f => f.ActualPosition.Column + f.ActualPosition.ColumnSpan).ThenBy(f => f.ActualPosition.Row).ToList();

            initWrite(cols, records);

            foreach (var (col, columnIndex) in cols.WithIndex())
            {
                string lbl;
                // A label is chosen in this order: a string Tag on a TextBlock label, a non-empty
                // string label, the TextBlock's non-empty text, and otherwise the field name.
                switch (col.Label)
                {
                    case System.Windows.Controls.TextBlock t when t.Tag is string tt:
                        lbl = tt;
                        break;
                    case string s when !string.IsNullOrEmpty(s):
                        lbl = s;
                        break;
                    case System.Windows.Controls.TextBlock t when !string.IsNullOrEmpty(t.Text):
                        lbl = t.Text;
                        break;
                    default:
                        lbl = col.Name;
                        break;
                }

                // Line breaks become spaces so each header stays on one line.
                lbl = lbl.Replace('\n', ' ');
                writeHeaderCell(columnIndex, col, lbl);
            }

            foreach (var (record, rowIndex) in records.WithIndex())
            {
                foreach (var (col, columnIndex) in cols.WithIndex())
                {
                    // rowIndex is 0-based, and the exporters add 1 to leave row 0 for the header.
                    var cell = record.Cells[col];
                    writeValueCell((rowIndex, columnIndex), cell, getCelValuelText(cell));
                }
            }
        }
    }
}
