/*
 * Manages the column layout of the wrapped xamDataGrid. On the first load it snapshots each
 * field's width, position and visibility for every field layout, pulls the search and delta record
 * filters out into lists, and wires drag-and-drop. Grouping fixes star widths and hides newly
 * grouped fields, and an undo path shows them again. Header label presenters are found in the
 * visual tree and given a mouse-down handler that starts a column drag; releasing the drag outside
 * the header or group-by area hides that column through RemoveField. Reset and grouping read the
 * snapshot, so DataGrid_Loaded must have run first, and both rely on fields being enumerated in
 * the same order as when the snapshot was taken.
 */
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using QUAVABEX.Threading;
using QUAVABEX.Tools;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Common;
using Infragistics.DragDrop;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using static Infragistics.Windows.DataPresenter.DataPresenterCommands;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Infragistics.Windows.Controls.Events;
using System.Windows.Interop;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using static JALRINIX.Client.Controls.DataGrid;
using JALRINIX.Client.Modules.Einstellungen;
using JALRINIX.Client.Documents;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace JALRINIX.Client.Controls
{
    public partial class DataGrid : System.Windows.Controls.UserControl, IEmbeddedWindowHost
    {
        private void AIT2DataGrid_Grouping(object sender, GroupingEventArgs e)
        {
            // While Sammelfreigabe is active, the handler returns at once: no cursor change, no
            // width or visibility change and no undo bookkeeping.
            if (IsSammelfreigabeActive) return;
            var tm = new TimeMeasure();
            // The reset of the wait cursor is queued at Input priority, so the cursor stays until
            // the dispatcher reaches that queued item after the current grouping work.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Dispatcher.BeginInvoke(new Action(() => System.Windows.Input.Mouse.OverrideCursor = null), DispatcherPriority.Input);

            // _groupIsUndoing chooses between applying a grouping change and undoing the field
            // hiding of the previous one.
            if (_groupIsUndoing == false)
            {
                // Restore des Layouts wenn gruppiert wird 
                if (e.Groups.Count() > 0)
                {
                    // Alle Felder der Felderlayouts als fixiert und konstant groß setzen
                    for (int i = 0; i < _defaultLayouts.Length; i++)
                    {
                        // j walks the snapshot in step with the field enumeration, so the layout's
                        // fields must have the same count and order as when DataGrid_Loaded
                        // recorded them.
                        var j = 0;
                        foreach (Field field in xamDataGrid.FieldLayouts[i].Fields)
                        {
                            HDFieldLayout layout = _defaultLayouts[i][j];

                            // Only fields whose snapshot width was star-sized are touched.
                            // Assigning double.MaxValue first makes the second assignment a real
                            // change even when the target equals the current width.
                            if (layout.Width is {} lwd && lwd.IsStar)
                            {
                                field.Width = new FieldLength(double.MaxValue);
                                // The star width is replaced by a fixed length that carries the
                                // same numeric value as the star factor.
                                field.Width = new FieldLength(lwd.Value);
                            }

                            j++;
                        }
                    }
                }
                else
                {
                    // When no groups remain, every field that was star-sized in the snapshot goes
                    // back to 1*, whatever its original factor. For example, a 2* column ends up
                    // as 1*.
                    for (int i = 0; i < _defaultLayouts.Length; i++)
                    {
                        var j = 0;
                        foreach (Field field in xamDataGrid.FieldLayouts[i].Fields)
                        {
                            HDFieldLayout layout = _defaultLayouts[i][j];

                            if (layout.Width is { } lwd && lwd.IsStar)
                            {
                                field.Width = new FieldLength(double.MaxValue);
                                field.Width = new FieldLength(1, FieldLengthUnitType.Star);
                            }

                            j++;
                        }
                    }
                }

                // With either Ctrl key held, no field is hidden and the previous _groupUndoFields
                // list is kept.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // newGroups holds the event's groups minus those already group-by in the first
                    // layout's SortedFields. Example: grouped by A, the user adds B, so e.Groups
                    // is {A,B}, the existing set is {A}, and only B is collapsed.
                    var newGroups = e.Groups.Except(FieldLayouts[0].SortedFields.Where(field => field.IsGroupBy)).ToList(); // neu hinzugefügt 
                    // bis zu diesem Zeitpunkt werden nur die noch nicht gruppierten Felder versteckt
                    foreach (var groupField in newGroups)
                        groupField.Field.Visibility = Visibility.Collapsed;

                    // Remembered so that the undo branch can make exactly these fields visible
                    // again.
                    _groupUndoFields = newGroups;
                }

                // Stores the data item index of the active data record. The value is -1 when the
                // active record is a group row or there is none.
                if (xamDataGrid.ActiveRecord is DataRecord)
                    _groupActiveRecordIndexBefore = (xamDataGrid.ActiveRecord as DataRecord).DataItemIndex;
                else
                    _groupActiveRecordIndexBefore = -1;

            }
            else
            {
                // The undo branch shows again the fields hidden by the last grouping, then clears
                // the list so a repeated undo has no effect.
                if (_groupUndoFields != null)
                {
                    // bis zu diesem Zeitpunkt werden nur die gruppierten Felder sichtbar gemacht
                    foreach (FieldSortDescription fsd in _groupUndoFields)
                    {
                        fsd.Field.Visibility = Visibility.Visible;
                    }

                    _groupUndoFields = null;
                }
            }

            // Logs the time measured since the handler started.
            tm.Log("AIT2DataGrid_Grouping");
        }

        /// <summary>
        /// Returns the selected items plus the active item when it is not already among them, and
        /// never returns null. Example: selected [a,b] with active c gives [a,b,c]. Selected [a,b]
        /// with active a returns the selected array itself. With no active item it returns the
        /// selection or an empty array.
        /// </summary>
        private object[] UnionSelectedAndActiveItems()
        {
            if (ActiveItem == null)
                return SelectedItems ?? Array.Empty<object>();

            if (SelectedItems == null)
                return new[] { ActiveItem };

            if (SelectedItems!.Any(x => x == ActiveItem))
                return SelectedItems!;

            return SelectedItems!.ConcatSingle(ActiveItem!).ToArray();
        }

        /// <summary>
        /// The work is deferred to ContextIdle so the header area exists in the visual tree. The
        /// PropertyChanged subscription moves from the old header layout to the new one, so only
        /// one layout stays hooked.
        /// </summary>
        private void XamDataGrid_FieldLayoutInitializing(object sender, FieldLayoutInitializingEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // im FieldLayout muss das Ereignis sein, um die Breiten zu erwischen
                // direkt im Grid waren es falsche Breiten
                if (_headerLabelArea != null && _headerLabelArea.FieldLayout != null)
                    _headerLabelArea.FieldLayout.PropertyChanged -= FieldLayout_PropertyChanged;

                _headerLabelArea = this.FindVisualChild<HeaderLabelArea>();
                if (_headerLabelArea != null && _headerLabelArea.FieldLayout != null)
                {
                    _headerLabelArea.FieldLayout.PropertyChanged += FieldLayout_PropertyChanged;
                    UpdateHeaderFieldDragHandlers();
                }
            }), DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// After these two version properties change, the label presenters are rescanned so that
        /// every visible header label carries the drag handler.
        /// </summary>
        private void FieldLayout_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LayoutManagerVersion" ||
                e.PropertyName == "GridColumnWidthVersion")
            {
                UpdateHeaderFieldDragHandlers();
            }
        }

        /// <summary>
        /// Runs on every Loaded. Window positioning, the scrollbar setting and the desired search
        /// text are applied each time; everything after the _loaded guard runs only once.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            _embeddedWindowHelper.PositionWindow();

            // setzt die Scrollbarsituation auf immer vorhanden
            var scrollViewer = GetChildOfType<ScrollViewer>(this, "");
            if (scrollViewer != null)
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            // setze den Suchtext von außen (z.B. von einem alten Suchtext aus der Historie)
            if (SearchTextDesired != null)
                SearchText = SearchTextDesired;

            // nach diesem Zeitpunkt: Daten sind geladen.
            if (_loaded)
                return;

            // Set before the one-time setup, so a later reload keeps the snapshot and filters from
            // the first load.
            _loaded = true;

            // Because of the guard, the scroll handler is attached only once.
            if (scrollViewer != null)
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

            // One snapshot list per field layout, index-aligned with xamDataGrid.FieldLayouts.
            // Grouping and Reset index into it as [layout][field].
            _defaultLayouts = new List<HDFieldLayout>[xamDataGrid.FieldLayouts.Count];

            _deltaFilters.Clear();
            _sucheFilter.Clear();

            for (int i = 0; i < xamDataGrid.FieldLayouts.Count; i++)
            {
                FieldLayout fieldLayout = xamDataGrid.FieldLayouts[i];
                List<HDFieldLayout> list = new();

                foreach (Field field in fieldLayout.Fields)
                {
                    HDFieldLayout layout = new();
                    layout.Name = field.Name;
                    layout.Width = field.Width;
                    layout.Row = field.Row;

                    // A field that is hidden at load is recorded with Column -1. Reset uses that
                    // marker to skip its position and keep it collapsed.
                    if (field.Visibility == Visibility.Visible)
                        layout.Column = field.Column;
                    else
                        layout.Column = -1;

                    layout.RowSpan = field.RowSpan;
                    layout.ColumnSpan = field.ColumnSpan;
                    layout.FixedLocation = field.FixedLocation;
                    list.Add(layout);
                }

                _defaultLayouts[i] = list;

                // ermittelt den Standard-Filter
                if (fieldLayout.RecordFilters != null && Filter.HasFlag(FilterTyp.Suche))
                {
                    // With the Suche flag set, the first record filter is taken as the search
                    // filter. First throws if the collection is empty. The filter is stored with
                    // its collection so it can be re-added, and is then removed from the grid.
                    RecordFilter filter = fieldLayout.RecordFilters.First();
                    _sucheFilter.Add(new Tuple<RecordFilterCollection, RecordFilter>(fieldLayout.RecordFilters, filter));

                    // löscht den Feld-Filter, der durch Filter-Eigenschaft als erster Filter gesetzt wurde
                    fieldLayout.RecordFilters.Remove(filter);
                }

                // This is checked after each layout, so the search area is collapsed whenever no
                // search filter has been collected up to that layout.
                if (!_sucheFilter.Any())
                {
                    SearchTextArea.Visibility = Visibility.Collapsed;
                }

                // With the Differenz flag set, the first cross-field filter is the delta rule, the
                // second is the no-delta rule, and an optional third rule joins both lists.
                // Example: filters [D,N,O] give _deltaFilters [D,O] and _noDeltaFilters [N,O].
                // Skip(1).First() throws when fewer than two filters exist.
                if (fieldLayout.CrossFieldRecordFilters != null && Filter.HasFlag(FilterTyp.Differenz))
                {
                    // Filter 1: Kein Delta (Werden nur aus gefiltert, wenn Suchtext gesetzt)
                    CrossFieldRecordFilterBase overridingRule = fieldLayout.CrossFieldRecordFilters.Filters.Skip(2).FirstOrDefault();
                    CrossFieldRecordFilterBase targetRule = fieldLayout.CrossFieldRecordFilters.Filters.First();
                    _deltaFilters.Add(new Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>(fieldLayout.CrossFieldRecordFilters.Filters, targetRule));
                    if (overridingRule != null)
                        _deltaFilters.Add(new Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>(fieldLayout.CrossFieldRecordFilters.Filters, overridingRule));

                    // Filter 2: Kein Delta-Fall, nicht herausfiltern
                    targetRule = fieldLayout.CrossFieldRecordFilters.Filters.Skip(1).First();
                    _noDeltaFilters.Add(new Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>(fieldLayout.CrossFieldRecordFilters.Filters, targetRule));
                    if (overridingRule != null)
                        _noDeltaFilters.Add(new Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>(fieldLayout.CrossFieldRecordFilters.Filters, overridingRule));

                    // Feldfilter wegnehmen damit er im Grid nicht sichbar ist
                    // bug: er verschwindet auch aus der ActiveCell

                    // Dieses Workaround verwendet einen neuen Filter, der nur Zellen ausfiltert, deren erstes Feld ':-)' ist.
                    foreach (var item in fieldLayout.CrossFieldRecordFilters.Filters.ToList())
                    {
                        // Each original filter is swapped for a new NotEquals filter on the first
                        // field with a fixed operand. The filter count stays the same, and the
                        // original rules are kept only in the tuple lists.
                        fieldLayout.CrossFieldRecordFilters.Filters.Remove(item);
                        fieldLayout.CrossFieldRecordFilters.Filters.Add(new CrossFieldRecordFilter(fieldLayout.Fields[0])
                        { Operator = ComparisonOperator.NotEquals, Operand = ":-)" });
                    }
                }
            }

            // The delta button is hidden when no layout produced delta filters.
            if (!_deltaFilters.Any())
            {
                ArtikelDataGridDeltaFilterButton.Visibility = Visibility.Collapsed;
            }

            // Search runs only after the filters have been extracted into the lists.
            Search();

            // Drag&Drop für dragging positionen aus Datagrid
            if (DataContext is IDnDBelegErstellen)
            {

                // Each handler is removed before it is added, so repeated setup never attaches it
                // twice.
                DragAndDropBackground.AllowDrop = true;
                DragAndDropBackground.DragEnter -= Background_OnDragEnter;
                DragAndDropBackground.DragEnter += Background_OnDragEnter;
                DragAndDropBackground.DragOver -= Background_OnDragOver;
                DragAndDropBackground.DragOver += Background_OnDragOver;
                DragAndDropBackground.DragLeave -= Background_OnDragLeave;
                DragAndDropBackground.DragLeave += Background_OnDragLeave;
                DragAndDropBackground.Drop -= Background_OnDrop;
                DragAndDropBackground.Drop += Background_OnDrop;
            }
        }

        /// <summary>
        /// Nothing is undone on unload: handlers, the snapshot and the _loaded flag all stay in
        /// place.
        /// </summary>
        private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only horizontal scrolling matters. Each change stops and restarts the 100 ms timer, so
        /// the first tick comes 100 ms after the last change. The timer is created once. Because
        /// the tick never stops it, it then keeps firing every 100 ms.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Das Update passiert im DispatcherTimer, da das Layout nur geskrollt wird aber nicht geändert wird.
            if (Math.Abs(e.HorizontalChange) > 0)
            {
                if (_dtUpdateFieldDragHandlersAfterScroll != null)
                    _dtUpdateFieldDragHandlersAfterScroll.Stop();
                else
                {
                    _dtUpdateFieldDragHandlersAfterScroll = new DispatcherTimer();
                    _dtUpdateFieldDragHandlersAfterScroll.Interval = TimeSpan.FromMilliseconds(100);
                    _dtUpdateFieldDragHandlersAfterScroll.Tick += _dtUpdateFieldDragHandlersAfterScroll_Tick;
                }

                _dtUpdateFieldDragHandlersAfterScroll.Start();
            }
        }

        /// <summary>
        /// Runs in onlyDetectNew mode, so handlers are rewired only when the number of header label
        /// presenters has changed.
        /// </summary>
        private void _dtUpdateFieldDragHandlersAfterScroll_Tick(object? sender, EventArgs e)
        {
            UpdateHeaderFieldDragHandlers(true);
        }

        /// <summary>
        /// Returns the index-th (zero-based) descendant of type T whose Name matches exactly,
        /// searched depth-first in child order, or null.
        /// </summary>
        public static T? GetChildOfType<T>(DependencyObject depObj, string name, int index = 0) where T : FrameworkElement
        {
            int currentIndex = 0;
            return GetChildOfType<T>(depObj, name, index, ref currentIndex);
        }

        public static T? GetChildOfType<T>(DependencyObject depObj, string name, int index, ref int currentIndex) where T : FrameworkElement
        {
            if (depObj == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                // A child that is already a T is not searched below. A T child whose name does not
                // match is skipped along with its subtree.
                var result = (child as T) ?? GetChildOfType<T>(child, name, index, ref currentIndex);
                if (result != null && result.Name == name)
                {
                    // currentIndex is shared by ref across the recursion and counts matches before
                    // the wanted one. Example: with index 1, the first match raises the count to 1
                    // and the second match is returned.
                    if (currentIndex < index)
                        currentIndex++;
                    else
                        return result;
                }
            }
            // Null when no matching descendant exists, including when depObj has no children.
            return null;
        }

        /// <summary>
        /// Rescans the header area for label presenters, removes the drag handler from the previous
        /// set and attaches it to the new one. Removing first keeps presenters that appear in both
        /// sets at a single subscription.
        /// </summary>
        private void UpdateHeaderFieldDragHandlers(bool onlyDetectNew = false)
        {
            _headerLabelArea = this.FindVisualChild<HeaderLabelArea>();
            var fieldPresenters = _headerLabelArea?
                .FindVisualChildren<LabelPresenter>()
                .ToList();

            // The shortcut compares only counts. A set with the same number of presenters but
            // different instances is not rewired in this mode.
            if (onlyDetectNew && fieldPresenters != null && _visualFieldLabels != null && fieldPresenters.Count == _visualFieldLabels.Count)
                return;

            if (_visualFieldLabels != null)
            {
                foreach (var fieldPresenter in _visualFieldLabels)
                {
                    fieldPresenter.PreviewMouseLeftButtonDown -= MouseLeftButtonDown_DragLabel;
                }
            }

            if (fieldPresenters != null)
            {
                foreach (var fieldPresenter in fieldPresenters)
                {
                    fieldPresenter.PreviewMouseLeftButtonDown += MouseLeftButtonDown_DragLabel;
                }
            }

            // The stored list is what the next call unsubscribes from.
            _visualFieldLabels = fieldPresenters; // ggf. wegwerfen beim nächsten Intervall
        }

        /// <summary>
        /// Starts a pending column drag by recording the pressed header field and this grid as the
        /// source. The handler is attached only to LabelPresenter instances.
        /// </summary>
        private void MouseLeftButtonDown_DragLabel(object sender, MouseButtonEventArgs e)
        {
            LabelPresenter headerLabelArea = sender as LabelPresenter;
            DragDropField = new AIT2DragDropField();
            DragDropField.Field = headerLabelArea.Field;
            DragDropField.Sender = this;
            DragDropField.DragedFromDataGridArea = true;
            DragDropField.DragedFromDataGridHeaderArea = true;
        }

        /// <summary>
        /// Completes a drag only if a header press recorded DragDropField. The element under the
        /// mouse decides whether the source column is hidden.
        /// </summary>
        private void MouseLeftButtonUp_Drop(object sender, MouseButtonEventArgs e)
        {
            if (DragDropField == null)
                return;
            UIElement pointedElement = System.Windows.Input.Mouse.DirectlyOver as UIElement;

            // A Run under the mouse is not a UIElement, so its parent is used for the tree
            // searches.
            if (pointedElement == null && Mouse.DirectlyOver is Run run)
            {
                // Label don't have its own position and dimension, therefore we have to use its parent
                pointedElement = run.Parent as UIElement;
            }

            // !!! Nur Spalten löschen !!!

            // Source-Spalte kann nur gelöscht werden wenn nicht in den HeaderLabelArea oder in GroupByArea Area gezogen wird.
            var targetParentHeaderLabelArea = pointedElement.FindVisualParent<HeaderLabelArea>();
            var targetChildHeaderLabelArea = pointedElement.FindVisualChild<HeaderLabelArea>();
            var targetHeaderLabelArea = targetParentHeaderLabelArea != null || targetChildHeaderLabelArea != null;
            var targetParentGroupByArea = pointedElement.FindVisualParent<GroupByAreaMulti>();
            var targetParentDataGrid = pointedElement.FindVisualParent<DataGrid>();
            // The column is hidden when the drop lands in a DataGrid outside its header label and
            // group-by areas, outside any DataGrid, or on another grid instance. In every case the
            // field must allow hiding and the event must still be unhandled.
            if (pointedElement != null && e.Handled == false && DragDropField.DragedFromDataGridHeaderArea)
            {
                if ((targetParentDataGrid != null && targetParentGroupByArea == null && !targetHeaderLabelArea) || targetParentDataGrid == null || DragDropField.Sender != this)
                {
                    if (DragDropField.Field.Settings.AllowHiding != AllowFieldHiding.Never)
                        RemoveField(DragDropField.Field);
                }
            }

            // Cleared on every path past the null check, so a later mouse-up without a header
            // press does nothing.
            DragDropField = null;
        }

        /// <summary>
        /// Finds the layout that holds the field (First throws if none does) and counts its visible
        /// fields. The field is hidden only when at least two are visible, so one column always
        /// remains. Example: with one visible field the call does nothing.
        /// </summary>
        public void RemoveField(Field field)
        {
            int countShown = xamDataGrid.FieldLayouts
                .First(f => f.Fields.Contains(field))!.Fields
                .Where(f => f.Visibility == Visibility.Visible).Count();
            if (countShown > 1) // nur verbergen, wenn min. zwei geladen
            {
                field.Visibility = Visibility.Collapsed;
                // Header handlers are rewired after the hide has been processed, at Input
                // priority.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => UpdateHeaderFieldDragHandlers()));
            }
        }

        /// <summary>
        /// Resets immediately and again through a queued call. Exceptions from the queued run are
        /// logged rather than lost.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset(true, true, true, true);

            Dispatcher.CurrentDispatcher.InvokeAsync(() => Reset(true, true, true, true)).Task.FireAndLogException(_logger);
        }

        /// <summary>
        /// Restores each field from the snapshot; each flag enables one part: grouping, sorting,
        /// visibility and position. Widths are always restored.
        /// </summary>
        private void Reset(bool grouping = true, bool sorting = true, bool hidden = true, bool position = true)
        {
            var i = 0;
            foreach (FieldLayout layouts in xamDataGrid.FieldLayouts)
            {
                var fieldCollection = layouts.Fields;

                var j = 0;
                foreach (Field field in fieldCollection)
                {
                    // The marked-records field is pinned to the near edge in column 0 with its
                    // fixed width. j is not advanced for it, so the snapshot is indexed as if this
                    // field were absent.
                    if (field.Name == MARKED_RECORDS_S)
                    {
                        field!.FixedLocation = FixedFieldLocation.FixedToNearEdge;
                        field.Width = new FieldLength(double.MaxValue);
                        field.Width = new FieldLength(MARKED_RECORDS_WIDTH);
                        field.Column = 0;

                        // Die ActualPosition explizit setzen, denn sonst ist diese DEPRECATED und wird überschrieben von der Position, falls der Benutzer das Layout verändert hat.
                        // Das ist ein Datagrid-Bug. Siehe https://forums.infragistics.com/forums/p/108008/594755.aspx#594755
                        field.ActualPosition = new FieldPosition(field.Column, field.Row, field.ColumnSpan, field.RowSpan);
                        continue;
                    }


                    HDFieldLayout defaultLayout = _defaultLayouts[i][j];

                    field.Width = new FieldLength(double.MaxValue);
                    field.Width = defaultLayout.Width;

                    // Positions are restored only when requested and only for fields that were
                    // visible in the snapshot. While Sammelfreigabe is active the column shifts by
                    // one, so default column 3 becomes 4.
                    if (position && defaultLayout.Column != -1)
                    {
                        field.FixedLocation = defaultLayout.FixedLocation;
                        field.Row = defaultLayout.Row;
                        field.Column = defaultLayout.Column + (IsSammelfreigabeActive ? 1 : 0); // Sammelfreigabe-Checkbox-Feld, welche am Anfang eingefügt ist; wird ignoriert (bzw.  bereits abgezogen)
                        field.RowSpan = defaultLayout.RowSpan;
                        field.ColumnSpan = defaultLayout.ColumnSpan;

                        // Die ActualPosition explizit setzen, denn sonst ist diese DEPRECATED und wird überschrieben von der Position, falls der Benutzer das Layout verändert hat.
                        // Das ist ein Datagrid-Bug. Siehe https://forums.infragistics.com/forums/p/108008/594755.aspx#594755
                        field.ActualPosition = new FieldPosition(field.Column, defaultLayout.Row, defaultLayout.ColumnSpan, defaultLayout.RowSpan);
                    }

                    // Showing every field first and then re-collapsing those marked -1 keeps
                    // load-time hidden fields hidden even when hidden is false.
                    if (hidden)
                        field.Visibility = Visibility.Visible;

                    if (defaultLayout.Column == -1)
                        field.Visibility = Visibility.Collapsed;

                    j++;
                }

                // ClearGrouping walks all layouts, so inside this loop it runs once per layout.
                if (grouping)
                    ClearGrouping();

                // Clearing SortedFields removes plain sorts and group-by entries alike.
                if (sorting)
                    layouts.SortedFields.Clear();

                i++;
            }

            // Raised once, after all layouts have been restored.
            RaiseResetFinishedEvent();
        }

        private void ClearGrouping_Click(object sender, RoutedEventArgs e)
        {
            ClearGrouping();
        }

        /// <summary>
        /// Keeps the non-group-by sort descriptions in their order and drops the grouping. They are
        /// copied into a list before Clear because the Where query reads the collection lazily and
        /// would see it emptied.
        /// </summary>
        private void ClearGrouping()
        {
            foreach (FieldLayout layout in xamDataGrid.FieldLayouts)
            {
                // Sorting wird ohne die Gruppierung neu gesetzt 
                var AllLayoutSorts = layout.SortedFields.AsEnumerable().Where(field => !field.IsGroupBy);
                var NewLayoutSortList = new List<FieldSortDescription>();
                foreach (var Sort in AllLayoutSorts)
                {
                    NewLayoutSortList.Add(Sort);
                }
                layout.SortedFields.Clear();
                foreach (var Sort in NewLayoutSortList)
                {
                    layout.SortedFields.Add(Sort);
                }
            }
        }

        private void PerformAutoSize_Click(object sender, RoutedEventArgs e)
        {
            // Auto-size is skipped while Sammelfreigabe is active.
            if (IsSammelfreigabeActive)
                return;

            // With every flag false, only widths go back to the snapshot, load-time hidden fields
            // are re-collapsed and the marked-records field is re-pinned, before PerformAutoSize
            // runs.
            Reset(false, false, false, false);
            PerformAutoSize();
        }
    }
}
