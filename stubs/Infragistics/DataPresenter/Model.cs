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

    /// <summary>Width of a field: a number of pixels, or Auto.</summary>
    public struct FieldLength
    {
        public FieldLength(double value)
        {
            Value = value;
            IsAuto = false;
        }

        public double Value { get; private set; }

        public bool IsAuto { get; private set; }

        public static FieldLength Auto => new FieldLength { IsAuto = true };

        public static implicit operator FieldLength(double value) => new FieldLength(value);

        public override string ToString() => IsAuto ? "Auto" : Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Settings that apply to the fields of a layout or a presenter.</summary>
    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public bool? AllowRecordFiltering { get; set; }
        public bool? AllowResize { get; set; }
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

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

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
    public class FieldLayout
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
            SortedFields = new FieldSortDescriptionCollection();
            RecordFilters = new RecordFilterCollection();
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
            return true;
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
