/*
 * Wraps an Infragistics XamDataGrid in a WPF user control and exposes its data, selection, filter,
 * search and empty-state settings as dependency properties. Search and the delta filter both work
 * by clearing the filters on every field layout and re-adding prepared (collection, filter) pairs
 * from the lists _sucheFilter, _deltaFilters and _noDeltaFilters. IsDeltaFilterActive has three
 * states: true for the delta filter, null for the no-delta filter and false for off. After a
 * filter changes, CheckSelection, CheckForParentWithoutChildren and CheckEmpty run in that order.
 * Together they fix the selection, hide parents whose children are all filtered out, choose one
 * empty-state placeholder and restore keyboard focus.
 */
using QUAVABEX.UI;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using XamDataGrid = Infragistics.Windows.DataPresenter.XamDataGrid;
using XamTextEditor = Infragistics.Windows.Editors.XamTextEditor;
using ComparisonCondition = Infragistics.Windows.Controls.ComparisonCondition;
using ComparisonOperator = Infragistics.Windows.Controls.ComparisonOperator;
using MessageBox = QUAVABEX.UI.Controls.Dialogs.MessageBox;

namespace JALRINIX.Client.Controls
{
    public partial class DataGrid : UserControl, QUAVABEX.UI.Base.Views.IEmbeddedWindowHost
    {
        #region Public Properties

        /// <summary>
        /// Returns the inner grid's own collection, and Content serialization lets layouts declared
        /// on this control in XAML be added straight into the XamDataGrid.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<FieldLayout> FieldLayouts => xamDataGrid.FieldLayouts;

        public ICommand ExportSichtInfoCommand
        {
            get => (ICommand)GetValue(ExportSichtInfoCommandProperty);
            set => SetValue(ExportSichtInfoCommandProperty, value);
        }
        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }
        public ICommand ConfirmCommand
        {
            get => (ICommand)GetValue(ConfirmCommandProperty);
            set => SetValue(ConfirmCommandProperty, value);
        }
        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>
        /// Evaluated lazily, so each enumeration reflects the filters in effect at that moment, not
        /// when the property was read.
        /// </summary>
        public IEnumerable DataSourceFilteredAndSorted
        {
            get => xamDataGrid.RecordManager.GetFilteredInDataRecords().Select(r => r.DataItem);
        }

        public object[] SelectedItems
        {
            get => (object[])GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public object ActiveItem
        {
            get => GetValue(ActiveItemProperty);
            set => SetValue(ActiveItemProperty, value);
        }

        public object[] MarkedItems
        {
            get => (object[])GetValue(MarkedItemsProperty);
            // Assigning null through this property stores an empty array instead.
            set => SetValue(MarkedItemsProperty, value ?? Array.Empty<object>());
        }

        public double CellHeight
        {
            get => (double)GetValue(CellHeightProperty);
            set => SetValue(CellHeightProperty, value);
        }

        public DelegateCommand CopyDatensatzCommand { get; }

        public UIElement EmptyContent
        {
            get => (UIElement)GetValue(EmptyContentProperty);
            set => SetValue(EmptyContentProperty, value);
        }

        public UIElement EmptyContentLoading
        {
            get => (UIElement)GetValue(EmptyContentLoadingProperty);
            set => SetValue(EmptyContentLoadingProperty, value);
        }

        public UIElement EmptyContentFiltered
        {
            get => (UIElement)GetValue(EmptyContentFilteredProperty);
            set => SetValue(EmptyContentFilteredProperty, value);
        }

        public UIElement EmptyContentDeltaFilter
        {
            get => (UIElement)GetValue(EmptyContentDeltaFilterProperty);
            set => SetValue(EmptyContentDeltaFilterProperty, value);
        }

        public UIElement EmptyContentNoDeltaFilter
        {
            get => (UIElement)GetValue(EmptyContentNoDeltaFilterProperty);
            set => SetValue(EmptyContentNoDeltaFilterProperty, value);
        }

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public string? DataSourceErrorMsg
        {
            get => (string?)GetValue(DataSourceErrorMsgProperty);
            set => SetValue(DataSourceErrorMsgProperty, value);
        }

        public FrameworkElement? MenuAreaLeftUI
        {
            get => GetValue(MenuAreaLeftUIProperty) as FrameworkElement;
            set => SetValue(MenuAreaLeftUIProperty, value);
        }

        public bool? IsDeltaFilterActive
        {
            get => (bool?)GetValue(IsDeltaFilterActiveProperty);
            set => SetValue(IsDeltaFilterActiveProperty, value);
        }

        public bool IsFilterActive
        {
            get => (bool)GetValue(IsFilterActiveProperty);
            set => SetValue(IsFilterActiveProperty, value);
        }

        public FrameworkElement FilterUI
        {
            get => (FrameworkElement)GetValue(FilterUIProperty);
            set => SetValue(FilterUIProperty, value);
        }

        public FrameworkElement SortUI
        {
            get => (FrameworkElement)GetValue(SortUIProperty);
            set => SetValue(SortUIProperty, value);
        }

        public ICommand FilterUIToggleCommand
        {
            get => (ICommand)GetValue(FilterUIToggleCommandProperty);
            set => SetValue(FilterUIToggleCommandProperty, value);
        }

        public bool IsDataGridFocused
        {
            get => (bool)GetValue(IsDataGridFocusedProperty);
            set => SetValue(IsDataGridFocusedProperty, value);
        }

        public bool IsKeyboardCaptureForSearchEnabled
        {
            get => (bool)GetValue(IsKeyboardCaptureForSearchEnabledProperty);
            set => SetValue(IsKeyboardCaptureForSearchEnabledProperty, value);
        }

        public bool IsSearchFocused
        {
            get => (bool)GetValue(IsSearchFocusedProperty);
            set => SetValue(IsSearchFocusedProperty, value);
        }

        public string? SearchText
        {
            get => (string?)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public string? SearchTextDesired
        {
            get => (string?)GetValue(SearchTextDesiredProperty);
            set => SetValue(SearchTextDesiredProperty, value);
        }

        public object? SearchFieldTooltip
        {
            get => GetValue(SearchFieldTooltipProperty);
            set => SetValue(SearchFieldTooltipProperty, value);
        }

        public double[] LeftRightMarginPerLevel
        {
            get => (double[])GetValue(LeftRightMarginPerLevelProperty);
            set => SetValue(LeftRightMarginPerLevelProperty, value);
        }

        public string? ActiveCellText
        {
            get => (string?)GetValue(ActiveCellTextProperty);
            // Read-only to outside code: the value is written only through the private setter via
            // the property key.
            private set => SetValue(ActiveCellTextPropertyKey, value);
        }

        public FilterTyp Filter
        {
            get => (FilterTyp)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        public bool IsMenuVisible
        {
            get => (bool)GetValue(IsMenuVisibleProperty);
            set => SetValue(IsMenuVisibleProperty, value);
        }

        public bool AreNewItemsExpanded
        {
            get => (bool)GetValue(AreNewItemsExpandedProperty);
            set => SetValue(AreNewItemsExpandedProperty, value);
        }

        public bool IsAutoScrolling
        {
            get => (bool)GetValue(IsAutoScrollingProperty);
            set => SetValue(IsAutoScrollingProperty, value);
        }

        public bool IsReloadEnabled
        {
            get => (bool)GetValue(IsReloadEnabledProperty);
            set => SetValue(IsReloadEnabledProperty, value);
        }

        public MarginModi MarginModusPositionen
        {
            get => (MarginModi)GetValue(MarginModusPositionenProperty);
            set => SetValue(MarginModusPositionenProperty, value);
        }

        public bool IsSammelfreigabeActive
        {
            get => (bool)GetValue(IsSammelfreigabeModusActiveProperty);
            set => SetValue(IsSammelfreigabeModusActiveProperty, value);
        }

        public Func<object, bool>? CanMarkPredicate
        {
            get => (Func<object, bool>?)GetValue(CanMarkPredicateProperty);
            set => SetValue(CanMarkPredicateProperty, value);
        }
        public object?[] SelectedOrActiveItems
        {
            get => (object?[])GetValue(SelectedOrActiveItemsProperty);
            // Written through the property key, so the registered property is read-only to
            // bindings even though this CLR setter is public.
            set => SetValue(SelectedOrActiveItemsPropertyKey, value);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Runs the same three checks, in the same order, that follow every filter change, for
        /// callers that changed the visible records themselves.
        /// </summary>
        public void CheckVisibleRecords()
        {
            CheckSelection();
            CheckForParentWithoutChildren();
            CheckEmpty();
        }

        #endregion
        #region Private Methods

        private void CheckForParentWithoutChildren()
        {
            // Runs only while some filter is in effect: the general filter, search text, or a
            // delta state of true or null. With everything off, visibility set by an earlier run
            // is left unchanged.
            if (IsFilterActive || IsDeltaFilterActive != false || !string.IsNullOrWhiteSpace(SearchText))
            {
                if (xamDataGrid.Records.Any())
                {
                    var parents = new List<DataRecord>();
                    // Only top-level data records that pass the filter are candidates; group-by
                    // rows and filtered-out records are skipped.
                    foreach (Record record in xamDataGrid.Records)
                        if (record is DataRecord)
                        {
                            var parent = record as DataRecord;
                            if (parent.IsFilteredOut == false)
                                parents.Add(parent);
                        }

                    foreach (DataRecord parent in parents)
                        if (parent.ChildRecords?.Count > 0)
                        {
                            // The first child collection of a parent holds its data children;
                            // parents without such grandchildren keep their visibility.
                            if (parent.ChildRecords[0].ChildRecords?.Count > 0)
                            {
                                // Every child must be a DataRecord for this cast. Example: a
                                // parent whose three children are all filtered out is collapsed,
                                // but if one still passes, the parent is shown again.
                                if (new List<DataRecord>(parent.ChildRecords[0].ChildRecords.Select(r => (DataRecord)r)).All(b => b.IsFilteredOut == true))
                                {
                                    parent.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    parent.Visibility = Visibility.Visible;
                                }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Turns the general filter off by clearing IsFilterActive only; nothing else is reset
        /// here.
        /// </summary>
        private void DisableFilterHyperlink_Click(object sender, RoutedEventArgs e)
        {
            IsFilterActive = false;
        }

        private void DisableDeltaFilterHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Switches the delta filter off by unchecking the toggle button rather than calling
            // DisableDeltaFilter directly.
            ArtikelDataGridDeltaFilterButton.IsChecked = false;
        }

        /// <summary>
        /// Flattens records to data records in display grouping. Group-by collections are walked
        /// recursively, data collections are yielded as they are, and an empty collection or any
        /// other collection type yields nothing. Child records of data records are not included.
        /// </summary>
        public static IEnumerable<DataRecord> GetDataRecords(RecordCollectionBase recordsBase)
        {
            if (recordsBase.Any())
            {
                if (recordsBase is GroupByRecordCollection groups)
                {
                    foreach (GroupByRecord group in groups)
                        foreach (DataRecord childRecord in GetDataRecords(group))
                            yield return childRecord;
                    yield break;
                }

                if (!(recordsBase is DataRecordCollection datas))
                    yield break;

                foreach (DataRecord childRecord in datas)
                    yield return childRecord;
            }
        }

        /// <summary>
        /// Descends through nested group-by levels of any depth; children that are neither groups
        /// nor data records are skipped.
        /// </summary>
        public static IEnumerable<DataRecord> GetDataRecords(GroupByRecord gr)
        {
            foreach (Record childRecord in gr.ChildRecords)
                if (childRecord is GroupByRecord childGroup)
                {
                    foreach (DataRecord childDataRecord in GetDataRecords(childGroup))
                        yield return childDataRecord;
                }
                else if (childRecord is DataRecord dr)
                {
                    yield return dr;
                }
        }

        public void ClearEditFlag()
        {
            if (xamDataGrid.Records.Any())
            {
                // The list is built once because it is read twice: first to check the type of the
                // first item, then to reset every record.
                var entityRecords = new List<DataRecord>(GetDataRecords(xamDataGrid.Records));
                var evm = entityRecords.FirstOrDefault()?.DataItem;
                // The first record's item decides for all records: if it is not an IIdentifyVM, no
                // flags are touched.
                if (!(evm is IIdentifyVM))
                    return;

                foreach (var record in entityRecords)
                {
                    (record.DataItem as IIdentifyVM).EditedWhileFilterActive = false;

                    if (record.HasChildren)
                    {
                        // Clears the flag on the data children in the first child collection as
                        // well; deeper levels are not visited.
                        var innerRecords = record.ChildRecords[0]?.ChildRecords?.Cast<DataRecord>().ToList();

                        foreach (var innerRecord in innerRecords)
                        {
                            (innerRecord.DataItem as IIdentifyVM).EditedWhileFilterActive = false;
                        }
                    }
                }
            }
        }

        private void EnableDeltaFilter()
        {
            // Edit flags are reset before the delta filters are rebuilt, and the tooltip changes
            // only after the checks have run.
            ClearEditFlag();

            ReApplyDeltaFilter();

            IsDeltaFilterActive = true;

            CheckSelection();
            CheckForParentWithoutChildren();
            CheckEmpty();

            DeltaFilterToolTip.ToolTipText = _positiveFilterTooltipLegendText;
        }

        private void DisableDeltaFilter()
        {
            ClearEditFlag();

            // Instead of removing the cross-field filters entirely, each layout gets one NotEquals
            // condition on its first field with a constant operand.
            for (int i = 0; i < xamDataGrid.FieldLayouts.Count; i++)
            {
                var fl = xamDataGrid.FieldLayouts[i];

                if (fl.CrossFieldRecordFilters != null)
                {
                    fl.CrossFieldRecordFilters.Filters.Clear();
                    fl.CrossFieldRecordFilters.Filters.Add(new CrossFieldRecordFilter(fl.Fields[0])
                    {
                        Operator = ComparisonOperator.NotEquals,
                        Operand = ":-)"
                    });
                }
            }

            // Unlike the other two delta modes, this path does not call CheckSelection.
            IsDeltaFilterActive = false;

            CheckForParentWithoutChildren();
            CheckEmpty();

            DeltaFilterToolTip.ToolTipText = _noFilterTooltipLegendText;
        }

        /// <summary>
        /// Selects the third delta state (null), which applies the filters from _noDeltaFilters.
        /// </summary>
        private void NoDiffDeltaFilter()
        {
            ClearEditFlag();

            ReApplyNoDeltaFilter();

            IsDeltaFilterActive = null;

            CheckSelection();
            CheckForParentWithoutChildren();
            CheckEmpty();

            DeltaFilterToolTip.ToolTipText = _negativeFilterTooltipLegendText;
            IsDeltaFilterActive = null;
        }

        private void XamDataGrid_RecordExpanded(object sender, RecordExpandedEventArgs e)
        {
            // When a record expands, the active delta mode's filters are rebuilt; in the off state
            // (false) nothing is re-applied.
            if (IsDeltaFilterActive == true)
            {
                ReApplyDeltaFilter();
            }
            else if (!IsDeltaFilterActive.HasValue)
            {
                ReApplyNoDeltaFilter();
            }
        }

        private void ReApplyDeltaFilter()
        {
            // Every layout's cross-field filters are cleared first, so repeated calls never add
            // the same stored filter twice.
            for (int i = 0; i < xamDataGrid.FieldLayouts.Count; i++)
            {
                var fl = xamDataGrid.FieldLayouts[i];

                if (fl.CrossFieldRecordFilters != null)
                {
                    fl.CrossFieldRecordFilters.Filters.Clear();
                }
            }

            // Each stored pair names the filter collection to add to and the filter itself.
            foreach (var filterPair in _deltaFilters)
            {
                var filters = filterPair.Item1;
                var filter = filterPair.Item2;

                filters.Add(filter);
            }
        }

        private void ReApplyNoDeltaFilter()
        {
            // Same clear-then-add pattern as ReApplyDeltaFilter, but fed from _noDeltaFilters.
            for (int i = 0; i < xamDataGrid.FieldLayouts.Count; i++)
            {
                var fl = xamDataGrid.FieldLayouts[i];

                if (fl.CrossFieldRecordFilters != null)
                {
                    fl.CrossFieldRecordFilters.Filters.Clear();
                }
            }

            foreach (var filterPair in _noDeltaFilters)
            {
                var filters = filterPair.Item1;
                var filter = filterPair.Item2;

                filters.Add(filter);
            }
        }

        private void Search()
        {
            // Ignored until the control has loaded, so text changes during initialization do not
            // rebuild filters.
            if (!_loaded) return;

            // Recorded before filtering because CheckEmpty later moves focus either to the grid or
            // back to the search box based on this flag.
            IsFocusInSearchUI = TextBoxSuchtext.IsKeyboardFocusWithin;

            ReApplySuchtextFilter();

            CheckSelection();
            CheckForParentWithoutChildren();
            CheckEmpty();

            if (xamDataGrid.ActiveRecord != null)
            {
                // Clearing and reassigning the same active record makes the grid process the
                // active record again after the filter has changed the visible rows.
                var activeRecord = xamDataGrid.ActiveRecord;
                xamDataGrid.ActiveRecord = null;
                xamDataGrid.ActiveRecord = activeRecord;
            }
        }

        private void ReApplySuchtextFilter()
        {
            // Only the per-layout RecordFilters are cleared; the cross-field delta filters are
            // left untouched.
            for (int i = 0; i < xamDataGrid.FieldLayouts.Count; i++)
            {
                var fl = xamDataGrid.FieldLayouts[i];

                if (fl.RecordFilters != null)
                {
                    fl.RecordFilters.Clear();
                }
            }

            foreach (var filterPair in _sucheFilter)
            {
                var filters = filterPair.Item1;
                var filter = filterPair.Item2;

                // Each stored filter object is reused, so its old conditions must be removed
                // before the new words are added.
                filter.Conditions.Clear();

                // Splits on single spaces only, so consecutive spaces produce empty words, which
                // are skipped. Example: "Foo  bar" becomes "Foo", "", "bar", giving Contains
                // conditions "foo" and "bar".
                var words = (SearchText ?? "").Split(' ');
                foreach (var word in words)
                {
                    if (word != "")
                    {
                        var comp = new ComparisonCondition
                        {
                            Operator = ComparisonOperator.Contains,
                            Value = word.ToLower()
                        };

                        filter.Conditions.Add(comp);
                    }
                }

                // Added even with no conditions, for example when SearchText is null or only
                // spaces.
                filters.Add(filter);
            }
        }

        private void CheckEmpty(bool forceLoading = false)
        {
            // nofilter means no search text; datasource means the bound source has at least one
            // item.
            bool nofilter = string.IsNullOrWhiteSpace(SearchText);
            var datasource = DataSource?.Cast<object>().Any() == true;

            bool filterDataRecordsFound;

            // With a delta state of true or null, or with search text, only records passing the
            // filters count; otherwise any top-level record counts. IsFilterActive alone does not
            // switch to the filtered count.
            if (IsDeltaFilterActive != false || !nofilter)
                filterDataRecordsFound = xamDataGrid.RecordManager.GetFilteredInDataRecords().Any();
            else
                filterDataRecordsFound = xamDataGrid.Records.Any();

            // The placeholder area is shown whenever nothing is found or loading is still in
            // progress.
            EmptyContentMain.Visibility = filterDataRecordsFound && !IsLoading
                ? Visibility.Collapsed
                : Visibility.Visible;

            (Grid EmptyContentContainer, bool IsVisible)[] emptyContentContainers = new[]
            {
                (EmptyContentLoadingContainerContainer, IsLoading),
                (EmptyContentErrorContainer,            DataSourceErrorMsg != null),
                (EmptyContentFilteredContainer,         IsFilterActive && datasource == false),
                (EmptyContentContainer,                 datasource == false),
                (EmptyContentSearchContainer,           filterDataRecordsFound == false && nofilter == false),
                (EmptyContentDeltaFilterContainer,      !filterDataRecordsFound && IsDeltaFilterActive == true),
                (EmptyContentNoDeltaFilterContainer,    !filterDataRecordsFound && IsDeltaFilterActive == null),
            };

            // The placeholders are ordered by priority and only the first one whose condition
            // holds is shown. Example: while loading with an error message set, only the loading
            // container is visible.
            var hasVisible = false;
            foreach (var container in emptyContentContainers)
            {
                container.EmptyContentContainer.Visibility = !hasVisible && container.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                hasVisible = hasVisible || container.IsVisible;
            }

            // Focus is moved only when the hosting window is active, so a window in the background
            // does not take keyboard focus.
            var isMainWindowActive = this.FindVisualParent<Window>()?.IsActive ?? false;
            if (isMainWindowActive)
            {
                if (IsFocusInSearchUI == false)
                    xamDataGrid.Focus();
                else
                {
                    TextBoxSuchtext.Focus();
                    // The search-focus flag is used once and then reset, so later checks return
                    // focus to the grid.
                    IsFocusInSearchUI = false;
                }
            }
        }

        private async void ExportPDFButton_Click()
        {
        }

        /// <summary>
        /// Each export button passes its own exporter to Export; the clipboard exporter copies the
        /// selected-or-active items.
        /// </summary>
        private async void ExportExcelButton_Click() => await Export(new DataGridExcelExporter());
        private async void ExportCSVButton_Click() => await Export(new DataGridCSVExporter());
        private async void ExportClipboardButton_Click() => await Export(new DataGridClipboardExporter(SelectedOrActiveItems.ToList()));
        /// <summary>
        /// Copies only the active item, wrapped in a one-element list.
        /// </summary>
        private async void DatensatzCopy_Click() => await Export(new DataGridClipboardExporter(new List<object>() { ActiveItem }));

        /// <summary>
        /// Shows a wait cursor while the exporter reads the inner grid, using GetCellText to format
        /// cell values. Any exception is shown in an error dialog owned by the hosting window. The
        /// finally block closes the hamburger menu and restores the cursor whether the export
        /// succeeded or failed.
        /// </summary>
        private async Task Export(IDataGridExporter exporter)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await exporter.Export(xamDataGrid, null, GetCellText);
            }
            catch (Exception exception)
            {
                MessageBox.Show(this.FindVisualParent<Window>(), exception.Message, MessageType.Error, "Fehler beim Exportieren");
            }
            finally
            {
                HamburgerMenu.IsChecked = false;
                Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
