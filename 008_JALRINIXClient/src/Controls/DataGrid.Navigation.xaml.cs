using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.SyncService;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;
using JALRINIX.Client.Modules.Common;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaction logic for DataGrid.xaml
    /// 
    /// Code behind DataGrid.xaml for navigating in XamDataGrid, for searching for text in rows
    /// and for embedded window (to edit).
    ///
    /// </summary>
    public partial class DataGrid : UserControl, IEmbeddedWindowHost
    {
        /// <summary>
        /// Determines optimal width by using CalculateAutoExtent of Infragistics and
        /// which is below the visible width of the container.
        /// If the minWidth is under the width of the screen, the width for all columns will be choosen.
        /// The resizable part is a remnant.
        /// </summary>
        public void PerformAutoSize()
        {
            foreach (var fieldLayout in xamDataGrid.FieldLayouts)
            {
                // Both arrays are indexed in the same order as fieldLayout.Fields, which SetBreite
                // relies on when it walks the fields again.
                var extents = new double[fieldLayout.Fields.Count];
                var resizables = new double[fieldLayout.Fields.Count];
                var i = 0;
                foreach (Field field in fieldLayout.Fields)
                {
                    var extent = field.CalculateAutoSizeExtent();
                    extents[i] = extent;
                    // A NaN extent or one no wider than the current cell keeps the resolved width,
                    // so this pass never shrinks a column below its current size.
                    if (!double.IsNaN(extent) && field.CellWidthResolved < extent)
                    {
                        resizables[i] = extent;
                    }
                    else
                    {
                        resizables[i] = field.CellWidthResolved;
                    }

                    i++;
                }

                // When the widths that keep each column at least its current size overflow the
                // visible area but the pure content widths fit, the content widths are used so all
                // columns fit without horizontal scrolling; otherwise columns only ever grow to
                // their content.
                if (!CheckBreite(resizables) && CheckBreite(extents))
                {
                    SetBreite(fieldLayout, extents);
                }
                else
                {
                    SetBreite(fieldLayout, resizables);
                }
            }
        }

        /// <summary>
        /// It checks wether the minimal width of the value is less than the visible space.
        /// If it is like this it returns true.
        /// </summary>
        /// <param name="breiten">widths to check</param>
        /// <returns>true if sum is less than space</returns>
        public bool CheckBreite(double[] breiten)
        {
            double minWidth = 0;
            var actualWidth = ActualWidth;
            foreach (var breite in breiten)
            {
                // NaN entries are skipped so a field without a computable extent does not turn the
                // sum into NaN, which would make the comparison below always false.
                if (!double.IsNaN(breite))
                {
                    minWidth += breite;
                }
            }

            // A visible vertical scroll bar takes room from the content area, so a fixed 15 units
            // are subtracted before comparing.
            if (GetScrollViewer().ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                actualWidth -= 15;
            }

            // Strictly less: a sum exactly equal to the available width counts as not fitting.
            return minWidth < actualWidth;
        }

        private ScrollViewer GetScrollViewer()
        {
            return xamDataGrid.FindVisualChildEx<ScrollViewer>();
        }

        /// <summary>
        /// Sets the field width to the given.
        /// </summary>
        /// <param name="fieldLayout">Layout with fields</param>
        /// <param name="breite">breites to set</param>
        public void SetBreite(FieldLayout fieldLayout, double[] breite)
        {
            var i = 0;
            foreach (Field field in fieldLayout.Fields)
            {
                // The array must hold at least as many entries as the layout has fields, otherwise
                // indexing throws; NaN entries leave that field's width unchanged.
                if (!double.IsNaN(breite[i]))
                {
                    // AllowResize is nullable here, so both true and unset count as resizable;
                    // only an explicit false protects the field.
                    if (field.AllowResize != false)
                    {
                        // The width is first set to a different value, so that assigning the
                        // target below is always a change even if it equals the current width.
                        field.Width = new FieldLength(double.MaxValue);
                        field.Width = new FieldLength(breite[i]);
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Brings the surporting movin textbox into view, above the grid
        /// for editing.
        /// </summary>
        /// <param name="baseUserControl">baseusercontrol</param>
        /// <param name="shouldAnimate">window animation</param>
        public void ShowEmbeddedWindow(BaseUserControl baseUserControl, bool shouldAnimate)
        {
            // Invoke runs the helper on the UI thread and blocks the caller until it finishes, so
            // callers on other threads can use this method.
            Dispatcher.Invoke(
                delegate ()
                {
                    _embeddedWindowHelper.ShowEmbeddedWindow(baseUserControl, shouldAnimate);
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Closes the movin textbox to previous state.
        /// </summary>
        /// <param name="shouldAnimate">window animation</param>
        public void CloseEmbeddedWindow(bool shouldAnimate)
        {
            _embeddedWindowHelper.CloseEmbeddedWindow(shouldAnimate);
        }

        /// <summary>
        /// Check which action to undertake when a key is going to press.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">key event arguments</param>
        private void xamDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
            KeyboardKeyDown(sender, e);
        }

        /// <summary>
        /// Check which action to undertake when a key is pressed. 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">key event arguments</param>
        private void xamDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When search capture is on, keys are handled in the preview phase, before the grid's
            // own key handling; otherwise only keys the grid leaves unhandled reach
            // KeyboardKeyDown through KeyDown.
            if (IsKeyboardCaptureForSearchEnabled)
            {
                KeyboardKeyDown(sender, e);
            }
        }

        private void HandleEscape()
        {
            // Escape first leaves the marking mode and only on a later press clears the search
            // text.
            if (IsSammelfreigabeActive)
            {
                IsSammelfreigabeActive = false;
                return;
            }

            if (SearchText != "")
            {
                SearchText = "";
            }
        }

        private void HandleSpace()
        {
            // The first Space only turns the marking mode on; marks are toggled on later presses.
            if (!IsSammelfreigabeActive)
            {
                IsSammelfreigabeActive = true;
                return;
            }

            // A set keeps the active record from being toggled twice when it is also selected,
            // which would undo its own mark.
            var records = new HashSet<DataRecord>(this.xamDataGrid.SelectedItems.Records.OfType<DataRecord>());
            // Only a data record has a data item to mark; summary and group rows are left out.
            if (this.xamDataGrid.ActiveRecord is DataRecord activeRecord)
            {
                records.Add(activeRecord);
            }

            var markedItems = new List<IIdentifyVM>(this.MarkedItems.OfType<IIdentifyVM>());
            foreach (var dataItem in records.Select(x => x.DataItem).OfType<IIdentifyVM>())
            {
                // Marked items are matched by IsEqualKey rather than by reference, so a reloaded
                // item with the same key still counts as marked and is removed.
                var markedItem = markedItems.Where(x => x.IsEqualKey(dataItem)).ToList();
                if (markedItem.Any())
                {
                    markedItems = markedItems.Except(markedItem).ToList();
                }
                else
                {
                    // Without a predicate every item may be marked; with one, only items it
                    // accepts are added, while removing a mark is always allowed.
                    if ((this.CanMarkPredicate?.Invoke(dataItem)).GetValueOrDefault(true))
                    {
                        markedItems.Add(dataItem);
                    }
                }
            }

            // A new array is assigned instead of changing the old collection, so the property
            // setter sees a change.
            this.MarkedItems = markedItems.Cast<object>().ToArray();
            UpdateVisibleMarkCheckBoxes(this);
        }

        /// <summary>
        /// Proceeds the keyboard input on different possbilities.
        /// Since the DataGrid prints on a textbox instead of handling with the keyboard, this is permitted.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">keyevent arguments</param>
        private void KeyboardKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    HandleEscape();
                    e.Handled = true;
                    return;
                case Key.Enter:

                    // Execute ActiveDataItem on press of "Enter" if we have any.
                    if (_confirmCommand != null && _confirmCommand.CanExecute(this.xamDataGrid.ActiveDataItem))
                    {
                        _confirmCommand.Execute(this.xamDataGrid.ActiveDataItem);
                        // Enter stays unhandled when there is no command or it cannot execute, so
                        // the grid keeps its default Enter behaviour.
                        e.Handled = true;
                    }

                    return;
                case Key.Space:
                    HandleSpace();
                    e.Handled = true;
                    return;
                case Key.Left:
                    if (xamDataGrid.ActiveRecord != null)
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            // Ctrl+Left jumps two levels up because the direct parent of a nested
                            // record is the expandable field record, not the owning data record.
                            if (xamDataGrid.ActiveRecord.ParentRecord?.ParentRecord != null)
                            {
                                xamDataGrid.ActiveRecord = xamDataGrid.ActiveRecord.ParentRecord.ParentRecord;
                                xamDataGrid.SelectedItems.Records.Clear();
                                xamDataGrid.SelectedItems.Records.Add(xamDataGrid.ActiveRecord);
                                xamDataGrid.Records.CollapseAll(false);
                                // After collapsing everything the record's top-level ancestor is
                                // activated through the top-level collection, using its index there.
                                var topLevelRecord = xamDataGrid.ActiveRecord;
                                while (topLevelRecord.ParentRecord != null)
                                {
                                    topLevelRecord = topLevelRecord.ParentRecord;
                                }

                                xamDataGrid.Records[topLevelRecord.Index].IsActive = true;
                                xamDataGrid.BringRecordIntoView(xamDataGrid.ActiveRecord);
                            }
                            else
                            {
                                xamDataGrid.Records.CollapseAll(false);
                            }
                        }
                        else
                        {
                            xamDataGrid.ExecuteCommand(DataPresenterCommands.CollapseRecord);
                        }

                        xamDataGrid.Focus();
                        xamDataGrid.BringRecordIntoView(xamDataGrid.ActiveRecord);
                        e.Handled = true;
                    }

                    return;
                case Key.Right:
                    if (xamDataGrid.ActiveRecord != null)
                    {
                        if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                        {
                            xamDataGrid.Records.ExpandAll(false);
                        }

                        // Expansion is only triggered for top-level records; nested records are
                        // expanded only by Ctrl+Right's ExpandAll.
                        if (xamDataGrid.ActiveRecord?.ParentRecord == null)
                        {
                            xamDataGrid.ExecuteCommand(DataPresenterCommands.ExpandRecord);
                        }

                        xamDataGrid.Focus();
                        xamDataGrid.BringRecordIntoView(xamDataGrid.ActiveRecord);
                        e.Handled = true;
                    }

                    return;
                case Key.Up:
                case Key.Down:
                    // Up and Down are not handled; the key is remembered so the focus handlers
                    // below can repeat it when focus lands on an add row or an expandable field
                    // record.
                    _lastKey = e.Key;
                    return;
                case Key.A:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && xamDataGrid.ActiveRecord != null)
                    {
                        var depth = xamDataGrid.ActiveRecord.NestingDepth;
                        var records = new List<Record>();
                        // At top level all unfiltered data records are selected; inside a nesting
                        // only the visible siblings that carry a data item.
                        if (xamDataGrid.ActiveRecord.ParentRecord == null)
                        {
                            foreach (var record in xamDataGrid.Records)
                            {
                                if (record is DataRecord rec)
                                {
                                    if (!(rec.IsFilteredOut == true))
                                    {
                                        records.Add(rec);
                                    }
                                }
                            }
                        }
                        else if (xamDataGrid.ActiveRecord.ParentRecord != null)
                        {
                            foreach (var record in xamDataGrid.ActiveRecord.ParentRecord.ViewableChildRecords)
                            {
                                if (record is DataRecord rec && rec.DataItem != null)
                                {
                                    records.Add(rec);
                                }
                            }
                        }

                        xamDataGrid.SelectedItems.Records.Clear();
                        xamDataGrid.SelectedItems.Records.AddRange(records.ToArray());
                        // The active record must be part of the selection; if it is not, the first
                        // selected item becomes active.
                        if (records.Any() && xamDataGrid.SelectedItems.Any(s => s == xamDataGrid.ActiveRecord) == false)
                        {
                            xamDataGrid.ActiveRecord = xamDataGrid.SelectedItems.First() as Record;
                        }
                    }
                    return;
                case Key.Prior:
                case Key.Next:
                    // Ctrl+PageUp and Ctrl+PageDown are swallowed so the grid does not act on
                    // them; plain paging passes through.
                    if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control))
                    {
                        e.Handled = true;
                    }

                    return;
                case Key.Home:
                    // Ctrl+Home and Ctrl+End do nothing but are still marked handled.
                    if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        xamDataGrid.ExecuteCommand(DataPresenterCommands.RecordFirstOverall);
                    }

                    e.Handled = true;
                    return;
                case Key.End:
                    if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        xamDataGrid.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
                    }

                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Searches for items to select and checks wether the filter is possible.
        /// </summary>
        private void CheckSelection()
        {
            var records = new List<Record>();
            // With no active record the first unfiltered data record becomes active and solely
            // selected.
            if (xamDataGrid.ActiveRecord == null && xamDataGrid.Records.Any())
            {
                // First record in xamDataGrid if exist and not filtered (invisible)
                foreach (var rec in xamDataGrid.Records)
                {
                    if (rec is DataRecord)
                    {
                        // Must be deselected (IsFilteredOut) 
                        var record = rec as DataRecord;
                        if (!(record.IsFilteredOut == true))
                        {
                            xamDataGrid.ActiveRecord = record;
                            xamDataGrid.SelectedItems.Records.Clear();
                            xamDataGrid.SelectedItems.Records.Add(record);
                            break;
                        }
                    }
                }
            }

            if (xamDataGrid.ActiveRecord != null)
            {
                // First parent (no childParent) of xamDataGrid active
                if (xamDataGrid.ActiveRecord.ParentRecord == null)
                {
                    // IsFilteredOut must be false to be shown (status is visible)
                    foreach (var rec in xamDataGrid.Records)
                    {
                        if (rec is DataRecord)
                        {
                            var record = rec as DataRecord;
                            if (!(record.IsFilteredOut == true))
                            {
                                records.Add(record);
                            }
                        }
                    }

                    // If the active top-level record is filtered out, activation moves to the
                    // first visible one; with none visible the active record becomes null and the
                    // selection is emptied.
                    if (!records.Any(s => s == xamDataGrid.ActiveRecord))
                    {
                        xamDataGrid.ActiveRecord = records.FirstOrDefault();
                        xamDataGrid.SelectedItems.Records.Clear();
                        if (records.Any())
                        {
                            xamDataGrid.SelectedItems.Records.Add(records.First());
                        }
                    }
                }
                else if (xamDataGrid.ActiveRecord.ParentRecord != null)
                {
                    // Search the first parent (no childParent) in records
                    var found = false;
                    foreach (var rec in xamDataGrid.Records)
                    {
                        if (rec is DataRecord)
                        {
                            // Only not filtered datarecords (Must be IsFilteredOut false)
                            var record = rec as DataRecord;
                            if (!(record.IsFilteredOut == true))
                            {
                                records.Add(record);
                            }
                        }
                    }

                    // It checks if the first parent can also be select
                    var selectedRecords = new List<DataRecord>();

                    // List for selected records
                    foreach (var selItem in xamDataGrid.SelectedItems)
                    {
                        // Selected items that are not data records are skipped.
                        if (selItem is DataRecord rec && !(rec.IsFilteredOut == true))
                        {
                            selectedRecords.Add(rec);
                        }
                    }

                    // Filtered-out records are dropped from the selection and the first remaining
                    // one becomes active.
                    if (selectedRecords.Count > 0)
                    {
                        // One or more are selected
                        // Remove selected items from xamDataGrid
                        xamDataGrid.SelectedItems.Records.Clear();

                        // Add only the not filtered selected records again
                        xamDataGrid.SelectedItems.Records.AddRange(selectedRecords.ToArray());

                        // Set the active record to the first of them
                        xamDataGrid.ActiveRecord = selectedRecords.First();
                    }

                    // Select the first child (new ActiveRecord) if not one child is on selection
                    foreach (var children in xamDataGrid.ActiveRecord.ParentRecord.ViewableChildRecords)
                    {
                        // A child of the parent record of the ActiveRecord is selected
                        if (xamDataGrid.SelectedItems.Any(p => p == children))
                        {
                            found = true;
                            break;
                        }
                    }

                    // If no sibling of the active child is selected, activation falls back to the
                    // first visible top-level record.
                    if (found == false)
                    {
                        // the first is not selected but exist
                        xamDataGrid.ActiveRecord = records.FirstOrDefault();
                        xamDataGrid.SelectedItems.Records.Clear();

                        // Selection of the first in records if any exist
                        if (records.Any())
                        {
                            xamDataGrid.SelectedItems.Records.Add(records.First());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the event focus and the lost focus of the keyboard.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">keyboard focus changed event</param>
        private void DataRecordPresenter_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only reacts when focus leaves the add row for a cell area, which is where a
            // remembered Up or Down arrow would otherwise stop.
            if ((e.Source as DataRecordPresenter)?.DataContext is DataRecord record && record.IsAddRecord
                && e.NewFocus is DataRecordCellArea)
            {
                var key = this._lastKey;
                // The remembered key is cleared before replaying so the replayed key is used only
                // once.
                this._lastKey = null;

                if (key.HasValue && (key == Key.Up || key == Key.Down))
                {
                    // The same arrow key is raised again through the input manager so navigation
                    // continues past the row that took focus.
                    var args = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, Environment.TickCount, key.Value)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };

                    InputManager.Current.ProcessInput(args);
                }
            }
        }

        /// <summary>
        /// Handles the event focus and the lost focus of the keyboard.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">keyboard focus changed event</param>
        private void ExpandableFieldRecordPresenter_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var key = this._lastKey;
            this._lastKey = null;

            if (key.HasValue && (key == Key.Up || key == Key.Down))
            {
                var args = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, Environment.TickCount, key.Value)
                {
                    RoutedEvent = Keyboard.KeyDownEvent
                };

                InputManager.Current.ProcessInput(args);
            }
        }

        private void ExpandableFieldRecordPresenter_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the event of specific keystrokes in the textbox.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">key event arguments</param>
        private void TextBoxSuchtext_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    IsDataGridFocused = true;
                    e.Handled = true;
                    return;
                case Key.Escape:
                    SearchText = "";
                    IsDataGridFocused = true;
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Handles the event of different actions in the searchbox, while typing.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void handleSearchTypingTimerTimeout(object sender, EventArgs e)
        {
            // The timer is stopped so the search text is taken only once per typing pause.
            var timer = sender as DispatcherTimer;
            timer.Stop();
            SearchText = this.TextBoxSuchtext.Text;
        }

        /// <summary>
        /// Event handler for clear button of searchtextbox.
        /// Sets the searchtext to empty string.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routebasedevent arguments</param>
        private void TextBoxSuchtextClearButton_Click(object sender, RoutedEventArgs e)
        {
            SearchText = "";
        }

        /// <summary>
        /// Handles text keystrokes, if possible. Prepares for the search in the grid.
        /// Deletes everything before searching and focuses on the grid. 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">text keystroke arguments</param>
        private void xamDataGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Whitespace is ignored so Space keeps toggling the marking mode; visible text moves
            // focus to the search box while the event stays unhandled, so the typed character goes
            // on to the box.
            if (!string.IsNullOrWhiteSpace(e.Text) && IsKeyboardCaptureForSearchEnabled)
            {
                SearchText = "";
                TextBoxSuchtext.Focus();
                return;
            }
        }

        /// <summary>
        /// Event handler for DataRecordPresenter right button mouse down
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">routebasedevent arguments</param>
        private void DataRecordPresenter_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataRecordPresenter recordPresenter && recordPresenter.Record.IsDataRecord)
            {
                // A right-click on an unselected row selects it alone; on a row already in the
                // selection, that selection is kept.
                if (!recordPresenter.IsSelected)
                {
                    this.xamDataGrid.SelectedDataItem = (recordPresenter.Record as DataRecord).DataItem;
                }

                xamDataGrid.ActiveRecord = recordPresenter.Record;
                ActiveCellText = GetCellText(e.OriginalSource).Item2;
            }
        }
    }
}
