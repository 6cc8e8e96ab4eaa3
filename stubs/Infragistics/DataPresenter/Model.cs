// Stand-in for Infragistics WPF (Infragistics.Windows.DataPresenter object model), written for
// this project from its callers: fields and field layouts, records and cells over the items of a
// data source, sorting and filter descriptions, and the selection of a data presenter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public enum SelectionType
    {
        Default,
        None,
        Single,
        Extended,
        Multiple,
        Range
    }

    public enum FixedFieldLocation
    {
        Scrollable,
        FixedToNearEdge,
        FixedToFarEdge
    }

    public enum FieldLengthUnitType
    {
        Auto,
        Pixel,
        Star
    }

    /// <summary>Width of a field: a number of pixels, a share of the free space (Star), or Auto.</summary>
    public struct FieldLength
    {
        public FieldLength(double value)
            : this(value, FieldLengthUnitType.Pixel)
        {
        }

        public FieldLength(double value, FieldLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; private set; }

        public FieldLengthUnitType UnitType { get; private set; }

        public bool IsAuto => UnitType == FieldLengthUnitType.Auto;

        public bool IsStar => UnitType == FieldLengthUnitType.Star;

        public static FieldLength Auto => new FieldLength(0, FieldLengthUnitType.Auto);

        public static implicit operator FieldLength(double value) => new FieldLength(value);

        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "*" : Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public enum AllowFieldHiding
    {
        Default,
        Never,
        ViaFieldChooserOnly,
        Always
    }

    /// <summary>Place of a field in the cell grid of its layout.</summary>
    public struct FieldPosition
    {
        public FieldPosition(int column, int row, int columnSpan, int rowSpan)
        {
            Column = column;
            Row = row;
            ColumnSpan = columnSpan;
            RowSpan = rowSpan;
        }

        public int Column { get; private set; }
        public int Row { get; private set; }
        public int ColumnSpan { get; private set; }
        public int RowSpan { get; private set; }
    }

    /// <summary>Settings that apply to the fields of a layout or a presenter.</summary>
    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public bool? AllowRecordFiltering { get; set; }
        public bool? AllowResize { get; set; }
        public AllowFieldHiding? AllowHiding { get; set; }
        public FieldLength? CellWidth { get; set; }
        public Style CellValuePresenterStyle { get; set; }
        public Style LabelPresenterStyle { get; set; }
    }

    /// <summary>Settings of a field layout (or the presenter's default for all layouts).</summary>
    public class FieldLayoutSettings
    {
        public SelectionType SelectionTypeCell { get; set; } = SelectionType.Default;
        public SelectionType SelectionTypeRecord { get; set; } = SelectionType.Default;
        public SelectionType SelectionTypeField { get; set; } = SelectionType.Default;
        public bool? AutoGenerateFields { get; set; }
        public bool? AllowFieldMoving { get; set; }
    }

    /// <summary>One column of a field layout; Name is the property of the data item it shows.</summary>
    public class Field : INotifyPropertyChanged
    {
        private object _label;
        private Visibility _visibility = Visibility.Visible;
        private FieldLength? _width;
        private FixedFieldLocation _fixedLocation;

        public Field() { }

        public Field(string name)
        {
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public object Label
        {
            get { return _label ?? Name; }
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; OnPropertyChanged(nameof(Visibility)); }
        }

        public FieldLength? Width
        {
            get { return _width; }
            set { _width = value; OnPropertyChanged(nameof(Width)); }
        }

        public FixedFieldLocation FixedLocation
        {
            get { return _fixedLocation; }
            set { _fixedLocation = value; OnPropertyChanged(nameof(FixedLocation)); }
        }

        public FieldSettings Settings { get; set; } = new FieldSettings();

        public FieldLayout Owner { get; internal set; }

        public bool? AllowResize { get; set; }

        public int Column { get; set; }

        public int Row { get; set; }

        public int ColumnSpan { get; set; } = 1;

        public int RowSpan { get; set; } = 1;

        private FieldPosition? _actualPosition;

        /// <summary>Where the field is shown; Column/Row/spans unless set explicitly.</summary>
        public FieldPosition ActualPosition
        {
            get { return _actualPosition ?? new FieldPosition(Column, Row, ColumnSpan, RowSpan); }
            set { _actualPosition = value; OnPropertyChanged(nameof(ActualPosition)); }
        }

        /// <summary>Format string for the shown values.</summary>
        public string Format { get; set; }

        public IFormatProvider FormatProvider { get; set; }

        /// <summary>Turns a value into the shown text (null: the value's own text).</summary>
        public System.Windows.Data.IValueConverter ValueToTextConverter { get; set; }

        /// <summary>The field holds child records (explicitly marked so).</summary>
        public bool? IsExpandable { get; set; }

        public bool IsExpandableResolved => IsExpandable ?? false;

        /// <summary>Nominal width of a column whose width is not given in pixels.</summary>
        private const double DefaultCellWidth = 100;

        /// <summary>The width the cells get: the field's pixel width, else the settings' cell width, else the default.</summary>
        public double CellWidthResolved
        {
            get
            {
                if (Width is FieldLength width && width.UnitType == FieldLengthUnitType.Pixel)
                    return width.Value;
                var cellWidth = Settings?.CellWidth ?? Owner?.FieldSettings?.CellWidth ?? Owner?.DataPresenter?.FieldSettings?.CellWidth;
                if (cellWidth is FieldLength settingsWidth && settingsWidth.UnitType == FieldLengthUnitType.Pixel)
                    return settingsWidth.Value;
                return DefaultCellWidth;
            }
        }

        /// <summary>
        /// The width the label and the shown values of the data items need (measured with the
        /// presenter's font and a cell padding); NaN when the field is not in a presenter.
        /// </summary>
        public double CalculateAutoSizeExtent()
        {
            var presenter = Owner?.DataPresenter;
            if (presenter == null)
                return double.NaN;
            var typeface = new System.Windows.Media.Typeface(presenter.FontFamily, presenter.FontStyle, presenter.FontWeight, presenter.FontStretch);
            double Measure(string text) => new System.Windows.Media.FormattedText(text ?? string.Empty,
                System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, presenter.FontSize,
                System.Windows.Media.Brushes.Black, 1.0).WidthIncludingTrailingWhitespace;
            double extent = Measure(Convert.ToString(Label, System.Globalization.CultureInfo.CurrentCulture));
            foreach (var record in presenter.GetAllRecords().OfType<DataRecord>().Where(r => r.FieldLayout == Owner && r.IsFilteredOut != true))
                extent = Math.Max(extent, Measure(GetText(GetValue(record.DataItem))));
            return extent + 8;
        }

        /// <summary>The shown text of a value: through ValueToTextConverter, else formatted with Format.</summary>
        private string GetText(object value)
        {
            var culture = FormatProvider as System.Globalization.CultureInfo ?? System.Globalization.CultureInfo.CurrentCulture;
            if (ValueToTextConverter != null)
                return Convert.ToString(ValueToTextConverter.Convert(value, typeof(string), null, culture), culture);
            if (!string.IsNullOrEmpty(Format) && value is IFormattable formattable)
                return formattable.ToString(Format, FormatProvider ?? culture);
            return Convert.ToString(value, culture);
        }

        /// <summary>Position in the layout's field collection.</summary>
        public int Index => Owner?.Fields.IndexOf(this) ?? -1;

        /// <summary>The field is grouped by in its layout.</summary>
        public bool IsGroupBy => Owner?.SortedFields.Any(s => s.IsGroupBy && s.Field == this) ?? false;

        /// <summary>The value this field shows for a data item.</summary>
        public object GetValue(object dataItem)
        {
            if (dataItem == null || string.IsNullOrEmpty(Name))
                return null;
            var property = TypeDescriptor.GetProperties(dataItem)[Name];
            return property?.GetValue(dataItem);
        }

        internal void SetValue(object dataItem, object value)
        {
            var property = dataItem == null || string.IsNullOrEmpty(Name) ? null : TypeDescriptor.GetProperties(dataItem)[Name];
            if (property == null || property.IsReadOnly)
                throw new InvalidOperationException($"Das Feld {Name} kann nicht geschrieben werden.");
            property.SetValue(dataItem, value);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Owner?.OnFieldPropertyChanged(name);
        }

        public override string ToString() => Name;
    }

    public class FieldCollection : ObservableCollection<Field>
    {
        private readonly FieldLayout _owner;

        internal FieldCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        public Field this[string name] => this.FirstOrDefault(f => f.Name == name);

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>Sorts (and with IsGroupBy groups) the records of a layout by a field.</summary>
    public class FieldSortDescription
    {
        public FieldSortDescription() { }

        public FieldSortDescription(string fieldName, ListSortDirection direction, bool isGroupBy)
        {
            FieldName = fieldName;
            Direction = direction;
            IsGroupBy = isGroupBy;
        }

        private Field _field;
        private string _fieldName;

        public Field Field
        {
            get { return _field; }
            set { _field = value; if (value != null) _fieldName = value.Name; }
        }

        public string FieldName
        {
            get { return _field?.Name ?? _fieldName; }
            set { _fieldName = value; }
        }

        public ListSortDirection Direction { get; set; }

        public bool IsGroupBy { get; set; }
    }

    public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription>
    {
    }

    /// <summary>Filter of one field: a record passes when the field's value meets the conditions.</summary>
    public class RecordFilter
    {
        public RecordFilter() { }

        public RecordFilter(Field field)
        {
            Field = field;
        }

        public Field Field { get; set; }

        public string FieldName
        {
            get { return Field?.Name ?? _fieldName; }
            set { _fieldName = value; }
        }

        private string _fieldName;

        public ConditionGroup Conditions { get; } = new ConditionGroup();

        public bool IsMatch(object value) => Conditions.Count == 0 || Conditions.IsMatch(value);
    }

    public class RecordFilterCollection : ObservableCollection<RecordFilter>
    {
        public RecordFilter this[string fieldName] => this.FirstOrDefault(f => f.FieldName == fieldName);
    }

    /// <summary>The fields, sorting and filters for the items of one kind.</summary>
    public class FieldLayout : INotifyPropertyChanged
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
            Fields.CollectionChanged += (s, e) => LayoutManagerVersion++;
            SortedFields = new FieldSortDescriptionCollection();
            RecordFilters = new RecordFilterCollection();
            SummaryDefinitions = new SummaryDefinitionCollection(this);
        }

        public SummaryDefinitionCollection SummaryDefinitions { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private int _layoutManagerVersion;
        private int _gridColumnWidthVersion;

        /// <summary>Counts the changes of the fields' arrangement (fields added, removed, moved, shown or hidden).</summary>
        public int LayoutManagerVersion
        {
            get { return _layoutManagerVersion; }
            private set { _layoutManagerVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LayoutManagerVersion))); }
        }

        /// <summary>Counts the changes of the fields' widths.</summary>
        public int GridColumnWidthVersion
        {
            get { return _gridColumnWidthVersion; }
            private set { _gridColumnWidthVersion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GridColumnWidthVersion))); }
        }

        internal void OnFieldPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Field.Width))
                GridColumnWidthVersion++;
            else if (propertyName == nameof(Field.Visibility) || propertyName == nameof(Field.ActualPosition) || propertyName == nameof(Field.FixedLocation))
                LayoutManagerVersion++;
        }

        private CrossFieldRecordFilterGroup _crossFieldRecordFilters;

        /// <summary>Conditions over several fields a record must meet; setting them filters the records again.</summary>
        public CrossFieldRecordFilterGroup CrossFieldRecordFilters
        {
            get { return _crossFieldRecordFilters; }
            set
            {
                if (_crossFieldRecordFilters != null)
                    _crossFieldRecordFilters.Filters.CollectionChanged -= CrossFieldRecordFilters_CollectionChanged;
                _crossFieldRecordFilters = value;
                if (value != null)
                    value.Filters.CollectionChanged += CrossFieldRecordFilters_CollectionChanged;
                DataPresenter?.RebuildRecords();
            }
        }

        private void CrossFieldRecordFilters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DataPresenter?.RebuildRecords();
        }

        public FieldCollection Fields { get; private set; }

        public FieldSortDescriptionCollection SortedFields { get; private set; }

        public RecordFilterCollection RecordFilters { get; private set; }

        public FieldLayoutSettings Settings { get; set; } = new FieldLayoutSettings();

        public FieldSettings FieldSettings { get; set; } = new FieldSettings();

        public object Key { get; set; }

        public string Description { get; set; }

        public DataPresenterBase DataPresenter { get; internal set; }

        public int Index => DataPresenter?.FieldLayouts.IndexOf(this) ?? -1;

        /// <summary>Whether the data item passes every record filter of the layout.</summary>
        internal bool PassesFilters(object dataItem)
        {
            foreach (var filter in RecordFilters)
            {
                var field = filter.Field ?? Fields[filter.FieldName];
                if (field != null && !filter.IsMatch(field.GetValue(dataItem)))
                    return false;
            }
            return CrossFieldRecordFilters == null || CrossFieldRecordFilters.IsMatch(this, dataItem);
        }
    }

    public class FieldLayoutCollection : ObservableCollection<FieldLayout>
    {
        private readonly DataPresenterBase _owner;

        internal FieldLayoutCollection(DataPresenterBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, FieldLayout item)
        {
            item.DataPresenter = _owner;
            base.InsertItem(index, item);
        }
    }
}

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>How record containers are created: all up front, or reused while scrolling.</summary>
    public enum ItemContainerGenerationMode
    {
        Virtualize,
        Recycle,
        PreLoad,
        LazyLoad
    }
}

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>A summary over a field of a layout (its value comes from the QuerySummaryResult handlers).</summary>
    public class SummaryDefinition
    {
        public string Key { get; set; }

        public string SourceFieldName { get; set; }
    }

    /// <summary>The value of one summary definition, as shown.</summary>
    public class SummaryResult : INotifyPropertyChanged
    {
        private object _value;
        private object _toolTip;

        public SummaryResult(SummaryDefinition definition, Field sourceField)
        {
            SummaryDefinition = definition;
            SourceField = sourceField;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SummaryDefinition SummaryDefinition { get; private set; }

        public Field SourceField { get; private set; }

        public object Value
        {
            get { return _value; }
            set { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); }
        }

        public object ToolTip
        {
            get { return _toolTip; }
            set { _toolTip = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ToolTip))); }
        }
    }

    /// <summary>The summaries of a layout; Refresh computes their results again.</summary>
    public class SummaryDefinitionCollection : ObservableCollection<SummaryDefinition>
    {
        private readonly FieldLayout _owner;

        internal SummaryDefinitionCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        public List<SummaryResult> Results { get; } = new List<SummaryResult>();

        /// <summary>Asks the layout's presenter for the value of each summary.</summary>
        public void Refresh()
        {
            Results.Clear();
            foreach (var definition in this)
            {
                var result = new SummaryResult(definition, _owner.Fields[definition.SourceFieldName]);
                Results.Add(result);
                _owner.DataPresenter?.OnQuerySummaryResult(result);
            }
        }
    }
}
