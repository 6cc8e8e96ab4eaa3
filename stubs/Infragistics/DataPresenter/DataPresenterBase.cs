// Stand-in for Infragistics WPF (XamDataGrid / XamTreeGrid), written for this project from its
// callers: a plain WPF control that builds records from DataSource (field layouts, filters and
// sorting applied), shows the top-level records in a DataGrid, and keeps the active record and
// the selection with their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter.Events;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsPrefix("http://infragistics.com/DataPresenter", "igDP")]

namespace Infragistics.Windows.DataPresenter
{
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand CollapseRecord = new RoutedCommand("CollapseRecord", typeof(DataPresenterCommands));
        public static readonly RoutedCommand ExpandRecord = new RoutedCommand("ExpandRecord", typeof(DataPresenterCommands));
        public static readonly RoutedCommand RecordFirstOverall = new RoutedCommand("RecordFirstOverall", typeof(DataPresenterCommands));
        public static readonly RoutedCommand RecordLastOverall = new RoutedCommand("RecordLastOverall", typeof(DataPresenterCommands));
        public static readonly RoutedCommand RecordNext = new RoutedCommand("RecordNext", typeof(DataPresenterCommands));
        public static readonly RoutedCommand RecordPrevious = new RoutedCommand("RecordPrevious", typeof(DataPresenterCommands));
    }

    public abstract class DataPresenterBase : Control
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(DataPresenterBase), new PropertyMetadata(null, OnDataSourceChanged));

        public static readonly DependencyProperty ActiveRecordProperty =
            DependencyProperty.Register("ActiveRecord", typeof(Record), typeof(DataPresenterBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveRecordChanged));

        private readonly System.Windows.Controls.DataGrid _grid;
        private Cell _activeCell;
        private bool _syncingGrid;
        private INotifyCollectionChanged _observedSource;

        protected DataPresenterBase()
        {
            Records = new DataRecordCollection();
            FieldLayouts = new FieldLayoutCollection(this);
            SelectedItems = new SelectedItemHolder();
            FieldLayoutSettings = new FieldLayoutSettings();
            FieldSettings = new FieldSettings();
            _grid = new System.Windows.Controls.DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                HeadersVisibility = DataGridHeadersVisibility.Column
            };
            _grid.SelectionChanged += Grid_SelectionChanged;
            AddVisualChild(_grid);
            AddLogicalChild(_grid);
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.CollapseRecord, (s, e) => ExecuteCommand(DataPresenterCommands.CollapseRecord)));
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.ExpandRecord, (s, e) => ExecuteCommand(DataPresenterCommands.ExpandRecord)));
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.RecordFirstOverall, (s, e) => ExecuteCommand(DataPresenterCommands.RecordFirstOverall)));
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.RecordLastOverall, (s, e) => ExecuteCommand(DataPresenterCommands.RecordLastOverall)));
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.RecordNext, (s, e) => ExecuteCommand(DataPresenterCommands.RecordNext)));
            CommandBindings.Add(new CommandBinding(DataPresenterCommands.RecordPrevious, (s, e) => ExecuteCommand(DataPresenterCommands.RecordPrevious)));
        }

        #region layout of the inner grid

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _grid;

        protected override IEnumerator LogicalChildren => new List<object> { _grid }.GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            _grid.Measure(constraint);
            return _grid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _grid.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #endregion

        public event RoutedPropertyChangedEventHandler<IEnumerable> DataSourceChanged;
        public event EventHandler<RecordActivatedEventArgs> RecordActivated;
        public event EventHandler<CellActivatingEventArgs> CellActivating;
        public event EventHandler<CellActivatedEventArgs> CellActivated;
        public event EventHandler<CellDeactivatingEventArgs> CellDeactivating;
        public event EventHandler<RecordExpandedEventArgs> RecordExpanded;
        public event EventHandler<RecordCollapsedEventArgs> RecordCollapsed;
        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;

        /// <summary>Raised for every record as it is created, like InitializeRecord, on this presenter only.</summary>
        public event EventHandler<InitializeRecordEventArgs> InitializeRecordDirect;
        public event EventHandler<FieldLayoutInitializingEventArgs> FieldLayoutInitializing;
        public event EventHandler<SelectedItemsChangingEventArgs> SelectedItemsChanging;
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;
        public event EventHandler<GroupingEventArgs> Grouping;
        public event EventHandler<EditModeStartedEventArgs> EditModeStarted;
        public event EventHandler<EditModeEndedEventArgs> EditModeEnded;
        public event EventHandler<QuerySummaryResultEventArgs> QuerySummaryResult;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public RecordCollection Records { get; private set; }

        /// <summary>The top-level records, in source order and as shown.</summary>
        public RecordManager RecordManager => new RecordManager(Records, null);

        /// <summary>The items of the data source.</summary>
        public IList DataItems => DataSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The data item of the active record; setting it activates the item's record.</summary>
        public object ActiveDataItem
        {
            get { return (ActiveRecord as DataRecord)?.DataItem; }
            set { ActiveRecord = value == null ? null : GetRecordFromDataItem(value, true); }
        }

        /// <summary>The data item of the first selected record; setting it makes the item's record the only selected one.</summary>
        public object SelectedDataItem
        {
            get { return SelectedItems.Records.OfType<DataRecord>().FirstOrDefault()?.DataItem; }
            set
            {
                foreach (var record in SelectedItems.Records.ToList())
                    record.IsSelected = false;
                var selected = value == null ? null : GetRecordFromDataItem(value, true);
                if (selected != null)
                    selected.IsSelected = true;
                if (selected == null || selected.ParentRecord == null)
                {
                    _syncingGrid = true;
                    _grid.SelectedItem = value;
                    _syncingGrid = false;
                }
                SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs(typeof(Record)));
            }
        }

        public FieldLayoutCollection FieldLayouts { get; private set; }

        /// <summary>The layout of the top-level records (created on first use).</summary>
        public FieldLayout DefaultFieldLayout
        {
            get
            {
                if (FieldLayouts.Count == 0)
                    FieldLayouts.Add(new FieldLayout());
                return FieldLayouts[0];
            }
        }

        public FieldLayoutSettings FieldLayoutSettings { get; set; }

        public FieldSettings FieldSettings { get; set; }

        public SelectedItemHolder SelectedItems { get; private set; }

        public ItemContainerGenerationMode RecordContainerGenerationMode { get; set; } = ItemContainerGenerationMode.Recycle;

        public Record ActiveRecord
        {
            get { return (Record)GetValue(ActiveRecordProperty); }
            set { SetValue(ActiveRecordProperty, value); }
        }

        /// <summary>The active cell; activating one asks CellActivating first and makes its record active.</summary>
        public Cell ActiveCell
        {
            get { return _activeCell; }
            set
            {
                if (_activeCell == value)
                    return;
                if (_activeCell != null)
                {
                    var deactivating = new CellDeactivatingEventArgs(_activeCell);
                    CellDeactivating?.Invoke(this, deactivating);
                    if (deactivating.Cancel)
                        return;
                }
                if (value != null)
                {
                    var activating = new CellActivatingEventArgs(value);
                    CellActivating?.Invoke(this, activating);
                    if (activating.Cancel)
                        return;
                }
                _activeCell = value;
                if (value != null)
                {
                    ActiveRecord = value.Record;
                    CellActivated?.Invoke(this, new CellActivatedEventArgs(value));
                }
            }
        }

        /// <summary>All records, depth first.</summary>
        public IEnumerable<Record> GetAllRecords() => Flatten(Records);

        private static IEnumerable<Record> Flatten(IEnumerable<Record> records)
        {
            foreach (var record in records)
            {
                yield return record;
                foreach (var child in Flatten(record.ChildRecords))
                    yield return child;
            }
        }

        /// <summary>The data record showing the data item, or null.</summary>
        public DataRecord GetRecordFromDataItem(object dataItem, bool recursive)
        {
            var records = recursive ? GetAllRecords() : Records;
            return records.OfType<DataRecord>().FirstOrDefault(r => Equals(r.DataItem, dataItem));
        }

        /// <summary>Scrolls the record's row into view (top-level records only).</summary>
        public void BringRecordIntoView(Record record)
        {
            if (record is DataRecord dataRecord && record.ParentRecord == null)
                _grid.ScrollIntoView(dataRecord.DataItem);
        }

        /// <summary>Runs a data presenter command on the active record. False when it does not apply.</summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            var visible = Records.Where(r => r.IsFilteredOut != true).ToList();
            if (command == DataPresenterCommands.CollapseRecord)
            {
                if (ActiveRecord == null || !ActiveRecord.IsExpanded)
                    return false;
                ActiveRecord.IsExpanded = false;
                return true;
            }
            if (command == DataPresenterCommands.ExpandRecord)
            {
                if (ActiveRecord == null || ActiveRecord.IsExpanded || !ActiveRecord.HasChildren)
                    return false;
                ActiveRecord.IsExpanded = true;
                return true;
            }
            if (command == DataPresenterCommands.RecordFirstOverall)
            {
                if (visible.Count == 0)
                    return false;
                ActiveRecord = visible[0];
                return true;
            }
            if (command == DataPresenterCommands.RecordLastOverall)
            {
                if (visible.Count == 0)
                    return false;
                ActiveRecord = visible[visible.Count - 1];
                return true;
            }
            if (command == DataPresenterCommands.RecordNext || command == DataPresenterCommands.RecordPrevious)
            {
                int index = ActiveRecord == null ? -1 : visible.IndexOf(ActiveRecord);
                int next = command == DataPresenterCommands.RecordNext ? index + 1 : index - 1;
                if (next < 0 || next >= visible.Count)
                    return false;
                ActiveRecord = visible[next];
                return true;
            }
            return false;
        }

        #region records from the data source

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (DataPresenterBase)d;
            if (presenter._observedSource != null)
                presenter._observedSource.CollectionChanged -= presenter.DataSource_CollectionChanged;
            presenter._observedSource = e.NewValue as INotifyCollectionChanged;
            if (presenter._observedSource != null)
                presenter._observedSource.CollectionChanged += presenter.DataSource_CollectionChanged;
            presenter.RebuildRecords();
            presenter.DataSourceChanged?.Invoke(presenter, new RoutedPropertyChangedEventArgs<IEnumerable>((IEnumerable)e.OldValue, (IEnumerable)e.NewValue));
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RebuildRecords();
        }

        /// <summary>Builds the records again: fields of the default layout (generated from the first item if it has none), filters and sorting.</summary>
        public void RebuildRecords()
        {
            var activeItem = (ActiveRecord as DataRecord)?.DataItem;
            Records.Clear();
            SelectedItems.Records.Clear();
            SelectedItems.Cells.Clear();
            _activeCell = null;
            var items = DataSource?.Cast<object>().ToList() ?? new List<object>();
            var layout = DefaultFieldLayout;
            if (items.Count > 0)
                InitializeLayout(layout, items[0]);
            int index = 0;
            foreach (var item in Sort(layout, items))
                Records.Add(CreateDataRecord(null, layout, item, index++, 0));
            RebuildColumns(layout);
            _syncingGrid = true;
            _grid.ItemsSource = Records.OfType<DataRecord>().Where(r => r.IsFilteredOut != true).Select(r => r.DataItem).ToList();
            _syncingGrid = false;
            ActiveRecord = activeItem == null ? null : GetRecordFromDataItem(activeItem, false);
        }

        private const int MaxChildDepth = 8;

        /// <summary>Gives a layout without fields the item's properties as fields (collections excluded: they become child records).</summary>
        private void InitializeLayout(FieldLayout layout, object sampleItem)
        {
            if (layout.Fields.Count > 0 || FieldLayoutSettings.AutoGenerateFields == false)
                return;
            FieldLayoutInitializing?.Invoke(this, new FieldLayoutInitializingEventArgs(layout));
            if (layout.Fields.Count > 0)
                return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(sampleItem))
                if (!IsChildCollection(property))
                    layout.Fields.Add(new Field(property.Name));
        }

        private static bool IsChildCollection(PropertyDescriptor property)
            => property.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(property.PropertyType);

        /// <summary>
        /// A data record for the item; each collection property of the item becomes an expandable
        /// field record whose children are the collection's items.
        /// </summary>
        private DataRecord CreateDataRecord(Record parent, FieldLayout layout, object item, int index, int depth)
        {
            var record = new DataRecord(this, parent, layout, item, index);
            record.IsFilteredOut = !layout.PassesFilters(item);
            if (item != null && depth < MaxChildDepth)
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(item))
                {
                    if (!IsChildCollection(property) || !(property.GetValue(item) is IEnumerable children))
                        continue;
                    var field = new Field(property.Name);
                    var expandable = new ExpandableFieldRecord(this, record, layout, field);
                    var childItems = children.Cast<object>().ToList();
                    FieldLayout childLayout = null;
                    if (childItems.Count > 0)
                    {
                        var childType = childItems[0].GetType();
                        childLayout = FieldLayouts.FirstOrDefault(l => Equals(l.Key, childType));
                        if (childLayout == null)
                        {
                            childLayout = new FieldLayout { Key = childType };
                            FieldLayouts.Add(childLayout);
                            InitializeLayout(childLayout, childItems[0]);
                        }
                    }
                    int childIndex = 0;
                    foreach (var child in childLayout == null ? childItems : Sort(childLayout, childItems))
                        expandable.ChildRecords.Add(CreateDataRecord(expandable, childLayout, child, childIndex++, depth + 1));
                    record.ChildRecords.Add(expandable);
                }
            }
            var initializeArgs = new InitializeRecordEventArgs(record, false);
            InitializeRecordDirect?.Invoke(this, initializeArgs);
            InitializeRecord?.Invoke(this, initializeArgs);
            return record;
        }

        private static IEnumerable<object> Sort(FieldLayout layout, List<object> items)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (var description in layout.SortedFields)
            {
                var field = description.Field ?? layout.Fields[description.FieldName];
                if (field == null)
                    continue;
                Func<object, object> key = item => field.GetValue(item);
                bool descending = description.Direction == ListSortDirection.Descending;
                ordered = ordered == null
                    ? (descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                    : (descending ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }
            return (IEnumerable<object>)ordered ?? items;
        }

        private void RebuildColumns(FieldLayout layout)
        {
            _grid.Columns.Clear();
            foreach (var field in layout.Fields)
            {
                if (field.Visibility != Visibility.Visible)
                    continue;
                var column = new DataGridTextColumn { Header = field.Label, Binding = new Binding(field.Name) { Mode = BindingMode.OneWay } };
                if (field.Width.HasValue && field.Width.Value.IsStar)
                    column.Width = new DataGridLength(field.Width.Value.Value, DataGridLengthUnitType.Star);
                else if (field.Width.HasValue && !field.Width.Value.IsAuto)
                    column.Width = field.Width.Value.Value;
                _grid.Columns.Add(column);
            }
        }

        #endregion

        #region active record and selection

        private static void OnActiveRecordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (DataPresenterBase)d;
            (e.OldValue as Record)?.RaiseIsActiveChanged();
            var record = e.NewValue as Record;
            record?.RaiseIsActiveChanged();
            if (record is DataRecord dataRecord && record.ParentRecord == null && !presenter._syncingGrid)
            {
                presenter._syncingGrid = true;
                presenter._grid.SelectedItem = dataRecord.DataItem;
                presenter._syncingGrid = false;
            }
            if (record != null)
                presenter.RecordActivated?.Invoke(presenter, new RecordActivatedEventArgs(record));
        }

        private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_syncingGrid)
                return;
            var newSelection = new SelectedItemHolder();
            newSelection.Records.AddRange(_grid.SelectedItems.Cast<object>().Select(i => (Record)GetRecordFromDataItem(i, false)).Where(r => r != null));
            var changing = new SelectedItemsChangingEventArgs(typeof(Record), newSelection);
            SelectedItemsChanging?.Invoke(this, changing);
            if (changing.Cancel)
                return;
            _syncingGrid = true;
            foreach (var record in SelectedItems.Records.ToList())
                record.IsSelected = false;
            SelectedItems.Records.Clear();
            foreach (var record in newSelection.Records)
                record.IsSelected = true;
            SelectedItems.Records.AddRange(newSelection.Records);
            var active = GetRecordFromDataItem(_grid.SelectedItem, false);
            if (active != null)
                ActiveRecord = active;
            _syncingGrid = false;
            SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs(typeof(Record)));
        }

        internal void OnRecordSelectionChanged(Record record, bool selected)
        {
            if (_syncingGrid)
                return;
            if (selected && !SelectedItems.Records.Contains(record))
                SelectedItems.Records.Add(record);
            else if (!selected)
                SelectedItems.Records.Remove(record);
        }

        internal void OnRecordExpandedChanged(Record record)
        {
            if (record.IsExpanded)
                RecordExpanded?.Invoke(this, new RecordExpandedEventArgs(record));
            else
                RecordCollapsed?.Invoke(this, new RecordCollapsedEventArgs(record));
        }

        /// <summary>Raises Grouping for the grouped fields the layout would have; true when nobody cancels.</summary>
        protected bool OnGrouping(FieldLayout layout, FieldSortDescription[] groups)
        {
            var args = new GroupingEventArgs(layout, groups);
            Grouping?.Invoke(this, args);
            return !args.Cancel;
        }

        internal void OnQuerySummaryResult(SummaryResult result)
        {
            QuerySummaryResult?.Invoke(this, new QuerySummaryResultEventArgs(result));
        }

        #endregion
    }

    public class XamDataGrid : DataPresenterBase
    {
    }

    public class XamTreeGrid : DataPresenterBase
    {
    }

    /// <summary>The element that shows a record.</summary>
    public class RecordPresenter : ContentControl
    {
        public static readonly DependencyProperty RecordProperty =
            DependencyProperty.Register("Record", typeof(Record), typeof(RecordPresenter), new PropertyMetadata(null, OnRecordChanged));

        public Record Record
        {
            get { return (Record)GetValue(RecordProperty); }
            set { SetValue(RecordProperty, value); }
        }

        private static void OnRecordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (RecordPresenter)d;
            presenter.DataContext = (e.NewValue as DataRecord)?.DataItem;
        }
    }

    public class DataRecordPresenter : RecordPresenter
    {
        public DataRecord DataRecord => Record as DataRecord;

        public bool IsSelected => Record?.IsSelected ?? false;
    }

    /// <summary>The area showing the cells of a data record.</summary>
    public class DataRecordCellArea : Control
    {
        public static readonly DependencyProperty RecordProperty =
            DependencyProperty.Register("Record", typeof(Record), typeof(DataRecordCellArea));

        public Record Record
        {
            get { return (Record)GetValue(RecordProperty); }
            set { SetValue(RecordProperty, value); }
        }
    }

    /// <summary>The row of field labels (column headers).</summary>
    public class HeaderLabelArea : StackPanel
    {
        /// <summary>The layout whose labels the area shows.</summary>
        public FieldLayout FieldLayout { get; set; }
    }

    /// <summary>The area fields are dragged to for grouping.</summary>
    public class GroupByAreaMulti : Control
    {
    }

    /// <summary>The label (column header) of a field.</summary>
    public class LabelPresenter : ContentControl
    {
        /// <summary>The presenter is the image dragged along while a label is moved.</summary>
        public bool IsDragIndicator { get; set; }

        public static readonly DependencyProperty FieldProperty =
            DependencyProperty.Register("Field", typeof(Field), typeof(LabelPresenter), new PropertyMetadata(null, (d, e) => ((LabelPresenter)d).Content = (e.NewValue as Field)?.Label));

        public Field Field
        {
            get { return (Field)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }
    }

    /// <summary>The element that shows (and edits) one cell.</summary>
    public class CellValuePresenter : ContentControl
    {
        private static readonly List<WeakReference<CellValuePresenter>> _presenters = new List<WeakReference<CellValuePresenter>>();

        public CellValuePresenter()
        {
            lock (_presenters)
                _presenters.Add(new WeakReference<CellValuePresenter>(this));
        }

        public Cell Cell { get; set; }

        public Field Field => Cell?.Field;

        public Record Record => Cell?.Record;

        public Infragistics.Windows.Editors.ValueEditor Editor { get; set; }

        /// <summary>The value of the cell.</summary>
        public object Value
        {
            get { return Cell?.Value; }
            set { if (Cell != null) Cell.Value = value; }
        }

        /// <summary>The presenter currently showing the cell, or null when none is realized.</summary>
        public static CellValuePresenter FromCell(Cell cell)
        {
            lock (_presenters)
            {
                _presenters.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (var reference in _presenters)
                    if (reference.TryGetTarget(out var presenter) && presenter.Cell == cell)
                        return presenter;
            }
            return null;
        }
    }
}
