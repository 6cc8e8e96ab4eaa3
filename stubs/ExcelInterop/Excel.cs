// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel): Excel is a host
// program that is not installed here. Only the members the client calls exist. Workbooks,
// sheets and cells are kept in memory; nothing is shown. The client creates it only when the
// "Excel.Application" ProgID is registered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlRgbColor { rgbLightGray = 13882323 }

    public enum XlAutoFilterOperator { xlAnd = 1 }

    public enum XlPivotTableSourceType { xlDatabase = 1 }

    public enum XlOrder { xlDownThenOver = 1 }

    public enum XlWindowState { xlNormal = -4143, xlMaximized = -4137 }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            Windows = new Windows(this);
            ActiveWindow = new Window();
        }

        public Workbooks Workbooks { get; }
        public Windows Windows { get; }
        public Window ActiveWindow { get; }
        public bool Visible { get; set; }
        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;

        /// <summary>Ends the instance: its workbooks are closed unsaved.</summary>
        public void Quit() => Workbooks.Clear();
    }

    public class Windows
    {
        internal Windows(Application application) { Application = application; }
        public Application Application { get; }
    }

    public class Window
    {
        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
        public bool DisplayGridlines { get; set; } = true;
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal Workbooks(Application application) { _application = application; }

        public Workbook Add(object Template)
        {
            var wb = new Workbook(_application);
            wb.Worksheets.Add();
            _workbooks.Add(wb);
            return wb;
        }

        internal void Remove(Workbook workbook) => _workbooks.Remove(workbook);

        internal void Clear() => _workbooks.Clear();

        public IEnumerator GetEnumerator() => _workbooks.GetEnumerator();
    }

    public class Workbook
    {
        internal Workbook(Application application)
        {
            Application = application;
            Worksheets = new Sheets(this);
        }

        public Application Application { get; }
        public Sheets Worksheets { get; }

        /// <summary>Closes the workbook; nothing is saved to a file here.</summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook) => Application.Workbooks.Remove(this);

        /// <summary>Builds a pivot table on the sheet of the destination range.</summary>
        public object PivotTableWizard(object SourceType, object SourceData, object TableDestination, object TableName,
            object RowGrand, object ColumnGrand, object SaveData, object HasAutoFormat, object AutoPage, object Reserved,
            object BackgroundQuery, object OptimizeCache, object PageFieldOrder, object PageFieldWrapCount, object ReadData, object Connection)
        {
            var destination = (Range)TableDestination;
            var table = new PivotTable((string)TableName, (Range)SourceData);
            destination.Worksheet.PivotTableList.Add(table);
            return table;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Sheets(Workbook workbook) { _workbook = workbook; }

        public int Count => List.Count;

        /// <summary>Adds a sheet before the given one, after the given one, or at the front.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var ws = new Worksheet(_workbook, "Tabelle" + (List.Count + 1));
            if (After is Worksheet after && List.Contains(after))
                List.Insert(List.IndexOf(after) + 1, ws);
            else if (Before is Worksheet before && List.Contains(before))
                List.Insert(List.IndexOf(before), ws);
            else
                List.Insert(0, ws);
            return ws;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int Row, int Column), Range> CellMap = new Dictionary<(int Row, int Column), Range>();
        internal readonly Dictionary<int, Range> ColumnMap = new Dictionary<int, Range>();
        internal readonly List<PivotTable> PivotTableList = new List<PivotTable>();

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Cells = new Range(this, 1, 1, int.MaxValue, int.MaxValue);
            Rows = new Range(this, 1, 1, int.MaxValue, int.MaxValue) { RowMode = true };
            Columns = new Range(this, 1, 1, int.MaxValue, int.MaxValue) { ColumnMode = true };
            Range = new RangeAccessor(this);
        }

        public Workbook Workbook { get; }
        public Application Application => Workbook.Application;
        public string Name { get; set; }
        public Range Cells { get; }
        public Range Rows { get; }
        public Range Columns { get; }
        public RangeAccessor Range { get; }

        public object PivotTables(object Index) => PivotTableList.FirstOrDefault(p => Equals(p.Name, Index));

        public void Delete() => Workbook.Worksheets.List.Remove(this);

        public object Select(object Replace) => Workbook.Application.ActiveWindow;

        internal Range Cell(int row, int column)
        {
            if (!CellMap.TryGetValue((row, column), out var r))
                CellMap[(row, column)] = r = new Range(this, row, column, 1, 1);
            return r;
        }
    }

    /// <summary>Worksheet.Range[a, b]: "A1" or "A:A" addresses, or two corner cells.</summary>
    public class RangeAccessor
    {
        private readonly Worksheet _sheet;
        internal RangeAccessor(Worksheet sheet) { _sheet = sheet; }

        public Range this[object Cell1, object Cell2]
        {
            get
            {
                if (Cell1 is Range a && Cell2 is Range b)
                    return new Range(_sheet, a.Row, a.Column, b.Row - a.Row + 1, b.Column - a.Column + 1);
                var address = (string)Cell1;
                var parts = address.Split(':');
                var (r1, c1) = Parse(parts[0]);
                if (parts.Length == 1)
                    return new Range(_sheet, r1, c1, 1, 1);
                var (r2, c2) = Parse(parts[1]);
                return new Range(_sheet, r1, c1, r2 - r1 + 1, c2 - c1 + 1);
            }
        }

        /// <summary>"B3" gives (3, 2); a bare column "B" gives the whole column.</summary>
        private static (int Row, int Column) Parse(string address)
        {
            int column = 0, i = 0;
            while (i < address.Length && char.IsLetter(address[i]))
                column = column * 26 + (char.ToUpperInvariant(address[i++]) - 'A' + 1);
            int row = i < address.Length ? int.Parse(address.Substring(i)) : 1;
            return (row, column);
        }
    }

    public class ResizeAccessor
    {
        private readonly Range _range;
        internal ResizeAccessor(Range range) { _range = range; }

        public Range this[object RowSize, object ColumnSize]
            => new Range(_range.Worksheet, _range.Row, _range.Column, Convert.ToInt32(RowSize), Convert.ToInt32(ColumnSize));
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Range
    {
        internal Range(Worksheet sheet, int row, int column, int rows, int columns)
        {
            Worksheet = sheet;
            Row = row;
            Column = column;
            RowCount = rows;
            ColumnCount = columns;
        }

        internal bool RowMode;
        internal bool ColumnMode;
        internal int RowCount;
        internal int ColumnCount;
        private object _value;

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public int Row { get; }
        public int Column { get; }
        public Interior Interior { get; } = new Interior();
        public object ColumnWidth { get; set; }
        public object NumberFormat { get; set; }
        public object AutoFilterCriteria { get; private set; }
        public ResizeAccessor Resize => new ResizeAccessor(this);

        /// <summary>Rows[i], Columns[i] or Cells[row, column], counted from 1.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = Convert.ToInt32(RowIndex);
                if (RowMode)
                    return new Range(Worksheet, Row + r - 1, 1, 1, int.MaxValue);
                if (ColumnMode)
                    return new Range(Worksheet, 1, Column + r - 1, int.MaxValue, 1);
                return Worksheet.Cell(Row + r - 1, Column + Convert.ToInt32(ColumnIndex) - 1);
            }
        }

        /// <summary>A single cell holds one value; a block takes or gives a two-dimensional array.</summary>
        public object Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1)
                    return _value;
                var data = new object[RowCount, ColumnCount];
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        data[r, c] = Worksheet.Cell(Row + r, Column + c)._value;
                return data;
            }
            set
            {
                if (value is object[,] data)
                {
                    for (int r = 0; r < data.GetLength(0); r++)
                        for (int c = 0; c < data.GetLength(1); c++)
                            Worksheet.Cell(Row + r, Column + c)._value = data[r, c];
                }
                else
                    _value = value;
            }
        }

        public object AutoFilter(object Field, object Criteria1, XlAutoFilterOperator Operator, object Criteria2, object VisibleDropDown)
        {
            AutoFilterCriteria = Field;
            return true;
        }

        /// <summary>Sets each column's width to its longest text.</summary>
        public object AutoFit()
        {
            foreach (var group in Worksheet.CellMap.GroupBy(kv => kv.Key.Column))
            {
                var width = group.Max(kv => (kv.Value._value?.ToString() ?? "").Length);
                Worksheet.Cell(1, group.Key).ColumnWidth = Math.Max(width, 1);
            }
            return true;
        }
    }

    public class PivotTable
    {
        internal PivotTable(string name, Range source)
        {
            Name = name;
            SourceData = source;
        }

        public string Name { get; }
        public Range SourceData { get; }
        public bool SmallGrid { get; set; } = true;
        public bool DisplayImmediateItems { get; set; }
    }
}
