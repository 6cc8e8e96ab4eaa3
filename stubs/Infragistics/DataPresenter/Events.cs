// Stand-in for Infragistics WPF (Infragistics.Windows.DataPresenter.Events), written for this
// project from its callers: the event arguments of the data presenter.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordActivatedEventArgs : RoutedEventArgs
    {
        public RecordActivatedEventArgs(Record record) { Record = record; }
        public Record Record { get; private set; }
    }

    public class CellActivatingEventArgs : RoutedEventArgs
    {
        public CellActivatingEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; private set; }
        public bool Cancel { get; set; }
    }

    public class CellActivatedEventArgs : RoutedEventArgs
    {
        public CellActivatedEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; private set; }
    }

    public class CellDeactivatingEventArgs : RoutedEventArgs
    {
        public CellDeactivatingEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; private set; }
        public bool Cancel { get; set; }
    }

    public class RecordExpandedEventArgs : RoutedEventArgs
    {
        public RecordExpandedEventArgs(Record record) { Record = record; }
        public Record Record { get; private set; }
    }

    public class RecordCollapsedEventArgs : RoutedEventArgs
    {
        public RecordCollapsedEventArgs(Record record) { Record = record; }
        public Record Record { get; private set; }
    }

    public class InitializeRecordEventArgs : RoutedEventArgs
    {
        public InitializeRecordEventArgs(Record record, bool reInitialize) { Record = record; ReInitialize = reInitialize; }
        public Record Record { get; private set; }
        public bool ReInitialize { get; private set; }
    }

    public class FieldLayoutInitializingEventArgs : RoutedEventArgs
    {
        public FieldLayoutInitializingEventArgs(FieldLayout fieldLayout) { FieldLayout = fieldLayout; }
        public FieldLayout FieldLayout { get; private set; }
    }

    /// <summary>NewSelection holds what would be selected; Cancel keeps the old selection.</summary>
    public class SelectedItemsChangingEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangingEventArgs(Type type, SelectedItemHolder newSelection) { Type = type; NewSelection = newSelection; }
        public Type Type { get; private set; }
        public SelectedItemHolder NewSelection { get; private set; }
        public bool Cancel { get; set; }
    }

    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemsChangedEventArgs(Type type) { Type = type; }
        public Type Type { get; private set; }
    }

    /// <summary>Groups holds the grouped fields as they would be after the change.</summary>
    public class GroupingEventArgs : RoutedEventArgs
    {
        public GroupingEventArgs(FieldLayout fieldLayout, FieldSortDescription[] groups) { FieldLayout = fieldLayout; Groups = groups; }
        public FieldLayout FieldLayout { get; private set; }
        public FieldSortDescription[] Groups { get; private set; }
        public bool Cancel { get; set; }
    }

    public class EditModeStartedEventArgs : RoutedEventArgs
    {
        public EditModeStartedEventArgs(Cell cell) { Cell = cell; }
        public Cell Cell { get; private set; }
    }

    public class EditModeEndedEventArgs : RoutedEventArgs
    {
        public EditModeEndedEventArgs(Cell cell, bool changesAccepted) { Cell = cell; ChangesAccepted = changesAccepted; }
        public Cell Cell { get; private set; }
        public bool ChangesAccepted { get; private set; }
    }
}

namespace Infragistics.Windows.DataPresenter.Events
{
    /// <summary>Asks for the value of a summary; a handler sets it with SetSummaryValue.</summary>
    public class QuerySummaryResultEventArgs : RoutedEventArgs
    {
        public QuerySummaryResultEventArgs(SummaryResult summary) { Summary = summary; }
        public SummaryResult Summary { get; private set; }
        public void SetSummaryValue(object value) => Summary.Value = value;
    }
}
