// Stand-in for Infragistics WPF (Infragistics.Windows.DataPresenter records and cells), written
// for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>A row of a data presenter, possibly with child rows.</summary>
    public abstract class Record : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _isSelected;

        protected Record(DataPresenterBase dataPresenter, Record parent, FieldLayout fieldLayout)
        {
            DataPresenter = dataPresenter;
            ParentRecord = parent;
            FieldLayout = fieldLayout;
            ChildRecords = this is ExpandableFieldRecord ? new DataRecordCollection() : new RecordCollection();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataPresenterBase DataPresenter { get; private set; }

        public Record ParentRecord { get; private set; }

        public FieldLayout FieldLayout { get; internal set; }

        public RecordCollection ChildRecords { get; private set; }

        /// <summary>The child records, in source order and as shown.</summary>
        public RecordManager ChildRecordManager => new RecordManager(ChildRecords, (this as ExpandableFieldRecord)?.Field);

        public bool IsDataRecord => this is DataRecord;

        /// <summary>Number of records above this one (0 for a top-level record).</summary>
        public int NestingDepth
        {
            get
            {
                int depth = 0;
                for (var parent = ParentRecord; parent != null; parent = parent.ParentRecord)
                    depth++;
                return depth;
            }
        }

        /// <summary>Child records that are not filtered out.</summary>
        public IEnumerable<Record> ViewableChildRecords => ChildRecords.Where(r => r.IsFilteredOut != true);

        public bool HasChildren => ChildRecords.Count > 0;

        /// <summary>Position among its siblings.</summary>
        public int Index => (ParentRecord?.ChildRecords ?? DataPresenter?.Records)?.IndexOf(this) ?? -1;

        /// <summary>Position among the visible siblings, -1 when filtered out.</summary>
        public int VisibleIndex
        {
            get
            {
                if (IsFilteredOut == true)
                    return -1;
                var siblings = (IEnumerable<Record>)ParentRecord?.ChildRecords ?? DataPresenter?.Records ?? Enumerable.Empty<Record>();
                return siblings.Where(r => r.IsFilteredOut != true).ToList().IndexOf(this);
            }
        }

        public bool? IsFilteredOut { get; internal set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                DataPresenter?.OnRecordExpandedChanged(this);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                DataPresenter?.OnRecordSelectionChanged(this, value);
            }
        }

        public bool IsActive
        {
            get { return DataPresenter != null && DataPresenter.ActiveRecord == this; }
            set
            {
                if (DataPresenter == null)
                    return;
                if (value)
                    DataPresenter.ActiveRecord = this;
                else if (DataPresenter.ActiveRecord == this)
                    DataPresenter.ActiveRecord = null;
            }
        }

        internal void RaiseIsActiveChanged() => OnPropertyChanged(nameof(IsActive));

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>A row showing one item of the data source.</summary>
    public class DataRecord : Record
    {
        public DataRecord(DataPresenterBase dataPresenter, Record parent, FieldLayout fieldLayout, object dataItem, int dataItemIndex)
            : base(dataPresenter, parent, fieldLayout)
        {
            DataItem = dataItem;
            DataItemIndex = dataItemIndex;
            Cells = new CellCollection(this);
        }

        public object DataItem { get; private set; }

        public int DataItemIndex { get; private set; }

        public CellCollection Cells { get; private set; }

        private bool _isEnabled = true;
        private System.Windows.Visibility _visibility = System.Windows.Visibility.Visible;

        /// <summary>The stand-in presenter has no add-new row: records always show an item.</summary>
        public bool IsAddRecord => false;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { if (_isEnabled != value) { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); } }
        }

        public System.Windows.Visibility Visibility
        {
            get { return _visibility; }
            set { if (_visibility != value) { _visibility = value; OnPropertyChanged(nameof(Visibility)); } }
        }

        /// <summary>The manager of the collection holding this record (with the expandable field of a child collection).</summary>
        public RecordManager RecordManager
            => ParentRecord != null ? ParentRecord.ChildRecordManager : new RecordManager(DataPresenter?.Records ?? new RecordCollection(), null);
    }

    /// <summary>A row heading the records of one value of a grouped field.</summary>
    public class GroupByRecord : Record
    {
        public GroupByRecord(DataPresenterBase dataPresenter, Record parent, FieldLayout fieldLayout, Field groupByField, object value)
            : base(dataPresenter, parent, fieldLayout)
        {
            GroupByField = groupByField;
            Value = value;
        }

        public Field GroupByField { get; private set; }

        public object Value { get; private set; }

        public string Description => $"{GroupByField?.Label}: {Value} ({ChildRecords.Count})";
    }

    /// <summary>A row standing for a collection property of its parent's item; its children are the collection's items.</summary>
    public class ExpandableFieldRecord : Record
    {
        public ExpandableFieldRecord(DataPresenterBase dataPresenter, Record parent, FieldLayout fieldLayout, Field field)
            : base(dataPresenter, parent, fieldLayout)
        {
            Field = field;
        }

        public Field Field { get; private set; }
    }

    /// <summary>Views of a record collection.</summary>
    public class RecordManager
    {
        private readonly RecordCollection _records;

        internal RecordManager(RecordCollection records, Field field)
        {
            _records = records;
            Field = field;
        }

        /// <summary>The expandable field whose child records these are (null at the top level).</summary>
        public Field Field { get; private set; }

        /// <summary>The data records not filtered out, as shown.</summary>
        public IEnumerable<DataRecord> GetFilteredInDataRecords() => _records.OfType<DataRecord>().Where(r => r.IsFilteredOut != true).ToList();

        /// <summary>The data records in the order of their data source.</summary>
        public IEnumerable<DataRecord> Unsorted => _records.OfType<DataRecord>().OrderBy(r => r.DataItemIndex).ToList();

        /// <summary>The records as shown (sorted).</summary>
        public IEnumerable<Record> Sorted => _records.ToList();
    }

    /// <summary>A row showing summaries.</summary>
    public class SummaryRecord : Record
    {
        public SummaryRecord(DataPresenterBase dataPresenter, Record parent, FieldLayout fieldLayout)
            : base(dataPresenter, parent, fieldLayout)
        {
        }
    }

    public class RecordCollectionBase : ObservableCollection<Record>
    {
        /// <summary>Expands every record; recursive also expands their descendants.</summary>
        public void ExpandAll(bool recursive) => SetExpanded(this, true, recursive ? int.MaxValue : 0);

        /// <summary>Expands every record and their descendants down to the given depth (0: only these records).</summary>
        public void ExpandAll(int recursionDepth) => SetExpanded(this, true, recursionDepth);

        public void CollapseAll(bool recursive) => SetExpanded(this, false, recursive ? int.MaxValue : 0);

        private static void SetExpanded(IEnumerable<Record> records, bool expanded, int depth)
        {
            foreach (var record in records.ToList())
            {
                record.IsExpanded = expanded;
                if (depth > 0)
                    SetExpanded(record.ChildRecords, expanded, depth - 1);
            }
        }
    }

    public class RecordCollection : RecordCollectionBase
    {
    }

    /// <summary>Records that each show a data item.</summary>
    public class DataRecordCollection : RecordCollection
    {
    }

    /// <summary>Group-by records heading groups of records.</summary>
    public class GroupByRecordCollection : RecordCollection
    {
    }

    /// <summary>The value of one field in one data record.</summary>
    public class Cell
    {
        private bool _isSelected;

        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; private set; }

        public Field Field { get; private set; }

        public object Value
        {
            get { return Field.GetValue(Record.DataItem); }
            set { Field.SetValue(Record.DataItem, value); }
        }

        public bool IsActive
        {
            get { return Record.DataPresenter?.ActiveCell == this; }
            set
            {
                if (Record.DataPresenter != null && value)
                    Record.DataPresenter.ActiveCell = this;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                var cells = Record.DataPresenter?.SelectedItems.Cells;
                if (cells != null)
                {
                    if (value && !cells.Contains(this))
                        cells.Add(this);
                    else if (!value)
                        cells.Remove(this);
                }
            }
        }
    }

    /// <summary>The cells of a record, one per field of its layout; reachable by index, name or field.</summary>
    public class CellCollection : IEnumerable<Cell>
    {
        private readonly DataRecord _record;
        private readonly Dictionary<Field, Cell> _cells = new Dictionary<Field, Cell>();

        internal CellCollection(DataRecord record)
        {
            _record = record;
        }

        private IList<Field> Fields => (IList<Field>)_record.FieldLayout?.Fields ?? new List<Field>();

        public int Count => Fields.Count;

        public Cell this[int index] => this[Fields[index]];

        public Cell this[string fieldName] => this[Fields.First(f => f.Name == fieldName)];

        public Cell this[Field field]
        {
            get
            {
                if (!_cells.TryGetValue(field, out var cell))
                    _cells[field] = cell = new Cell(_record, field);
                return cell;
            }
        }

        public IEnumerator<Cell> GetEnumerator() => Fields.Select(f => this[f]).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SelectedRecordCollection : ObservableCollection<Record>
    {
        public void AddRange(IEnumerable<Record> records)
        {
            foreach (var record in records)
                if (!Contains(record))
                    Add(record);
        }
    }

    public class SelectedCellCollection : ObservableCollection<Cell>
    {
        public void AddRange(IEnumerable<Cell> cells)
        {
            foreach (var cell in cells)
                if (!Contains(cell))
                    Add(cell);
        }
    }

    public class SelectedFieldCollection : ObservableCollection<Field>
    {
    }

    /// <summary>What is selected in a data presenter.</summary>
    public class SelectedItemHolder : IEnumerable<object>
    {
        /// <summary>The selected records, then cells, then fields.</summary>
        public IEnumerator<object> GetEnumerator() => Records.Cast<object>().Concat(Cells).Concat(Fields).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public SelectedRecordCollection Records { get; } = new SelectedRecordCollection();

        public SelectedCellCollection Cells { get; } = new SelectedCellCollection();

        public SelectedFieldCollection Fields { get; } = new SelectedFieldCollection();
    }
}
