/*
 * Event handlers and helpers for the XamDataGrid inside this DataGrid control: they produce a
 * cell's display text, start and end cell edit mode, confirm on double click, compute footer
 * summaries over selected or marked items, show a drop area for a drag payload, and keep
 * MarkedItems in line with per-row mark checkboxes. Edit starts queued in PreLoad mode are tracked
 * in startEditModeCTS as pairs of a cancellation source and a cell, so CellDeactivating can cancel
 * one that has not run yet. The _markedItemsChanging flag lets MarkCheckbox_OnLoaded set a
 * checkbox's state without the Checked and Unchecked handlers rewriting MarkedItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using QUAVABEX.LoggingMS;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Client.Properties;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Logging;
using Polly;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Drawing.Point;
using Control = System.Windows.Controls.Control;
using Size = System.Drawing.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Interaction logic for DataGrid.xaml
    /// </summary>
    public partial class DataGrid : IEmbeddedWindowHost
    {
        #region Methods

        /// <summary>
        /// Returns the raw value together with its display text, found either from any visual
        /// element inside a cell presenter or from an Infragistics Cell; any other input yields
        /// (null, null).
        /// </summary>
        private (object, string) GetCellText(object cell)
        {
            // Precedence, first match wins: a value-to-text converter, then the field's format
            // string for IFormattable values, then fixed decimal and date formatting, then plain
            // ToString; null values give null.
            string Format(object value, string format, IFormatProvider formatProvider, IValueConverter valueToTextConverter,
                string name, string label)
            {
                if (valueToTextConverter != null)
                {
                    // The converter always gets the de-AT culture, whatever the field's
                    // FormatProvider is.
                    return (string) valueToTextConverter.Convert(value, typeof(string), null, new CultureInfo("de-AT"));
                }

                // A format string on a value that is not IFormattable falls through to the type
                // checks below.
                if (!string.IsNullOrEmpty(format))
                {
                    if (value is IFormattable f)
                    {
                        return f.ToString(format, formatProvider);
                    }
                }
                if (value is decimal d)
                {
                    // Grouped with exactly two decimals in the current culture, so 1234.5 becomes
                    // 1,234.50 with that culture's separators.
                    return d.ToString("#,0.00");
                }
                if (value is DateTime t)
                {
                    return t.ToShortDateString();
                }
                return value?.ToString();
            }

            switch (cell)
            {
                // Matches the cell's own presenter or any descendant of it, such as an editor
                // part, by walking up to the enclosing CellValuePresenter.
                case DependencyObject dp when dp.FindVisualParent<CellValuePresenter>() is CellValuePresenter cvp: 
                    return (cvp.Value, Format(cvp.Value, cvp.Field.Format, cvp.Field.FormatProvider, cvp.Field.ValueToTextConverter, cvp.Field.Name, cvp.Field.Label.ToString()));
                case Cell c: 
                    return (c.Value, Format(c.Value, c.Field.Format, c.Field.FormatProvider, c.Field.ValueToTextConverter, c.Field.Name, c.Field.Label.ToString()));
            }

            return (null, null);
        }
        #endregion
        
        #region xamDataGrid

        private void xamDataGrid_CellActivated(object sender, CellActivatedEventArgs e)
        {
            // In PreLoad mode the edit start is queued at Background priority with a token, so it
            // can be cancelled if the cell loses activation before the dispatcher reaches it.
            if (xamDataGrid.RecordContainerGenerationMode == ItemContainerGenerationMode.PreLoad)
            {
                var cts = new CancellationTokenSource();

                startEditModeCTS.Add((cts, e.Cell));

                try
                {
                    Dispatcher.Invoke(() => CellValuePresenter.FromCell(e.Cell)?.Editor.StartEditMode(), DispatcherPriority.Background, cts.Token);
                }
                catch (OperationCanceledException ocex)
                {
                    // Cancellation is expected when CellDeactivating fires first, so it is only
                    // logged at debug level.
                    _logger.LogDebug(ocex, "Starten des EditModes wurde abgebrochen.");
                }
            }
            else
            {
                CellValuePresenter.FromCell(e.Cell)?.Editor.StartEditMode();
            }

        }

        private void xamDataGrid_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            if (xamDataGrid.RecordContainerGenerationMode == ItemContainerGenerationMode.PreLoad)
            {
                // FirstOrDefault on the tuple list gives (null, null) when nothing is pending for
                // this cell, which the Item1 check below detects.
                var scheduledStartEditMode = startEditModeCTS.FirstOrDefault(t => t.Item2 == e.Cell);

                if (scheduledStartEditMode.Item1 != null)
                {
                    scheduledStartEditMode.Item1.Cancel();
                    // Removing the entry keeps later lookups from finding an already cancelled
                    // source for the same cell.
                    startEditModeCTS.Remove(scheduledStartEditMode);
                }
            }

            var editor = CellValuePresenter.FromCell(e.Cell)?.Editor;

            if (editor == null)
            {
                _logger.LogInformationWC("Editor für die Zelle konnte nicht gefunden werden.");
                return;
            }

            // Ends editing with the first argument set to true, so the edited value is kept rather
            // than discarded.
            editor.EndEditMode(true, false);
        }

        private void xamDataGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus landing on a child of a cell, such as the editor's inner text box, is traced
            // back to its CellValuePresenter so that cell's editor enters edit mode.
            if (!(e.NewFocus is CellValuePresenter))
            {
                var eFocus = e.NewFocus as DependencyObject;

                // VisualTreeHelper.GetParent only accepts Visual or Visual3D, so other focus
                // targets such as content elements are not walked.
                if(!(eFocus is Visual || eFocus is Visual3D))
                {
                    eFocus = null;
                }
                else
                {
                    // The walk stops at a cell presenter, at the grid itself (focus outside any
                    // cell), or at the tree root, where GetParent returns null.
                    while (eFocus != null && ((!(eFocus is CellValuePresenter)) && (!(eFocus is XamDataGrid))))
                    {
                        // bitte nicht ersetzen, try/catch muss in der Schleife bleiben, da sonst die Schleife endlos weiterläuft!
                        try
                        {
                            eFocus = VisualTreeHelper.GetParent(eFocus);
                        }
                        catch(Exception ex)
                        {
                            _logger.LogError(ex, "Fehler beim Raufgehen des Visual Trees.");
                            eFocus = null;
                        }
                    }
                }

                if (eFocus is CellValuePresenter cell)
                {
                    try
                    {
                        // Skipped when already editing, so focus moving within one cell does not
                        // restart edit mode.
                        if (!cell.Editor.IsInEditMode)
                        {
                            cell.Editor.StartEditMode();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Starten des EditModes wurde abgebrochen.");
                    }
                }
            }
        }
        /// <summary>
        /// Moves keyboard focus into the editing cell: the first focusable descendant whose type is
        /// not exactly Control gets focus at once, unless it is a TemplateEditor.
        /// </summary>
        private void xamDataGrid_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            TemplateEditor te = null;

            var children = CellValuePresenter.FromCell(e.Cell).FindVisualChildren<UIElement>();
            foreach (var c in children)
            {
                if (c.Focusable)
                {
                    if (c is TemplateEditor templateEditor)
                    {
                        // A TemplateEditor is only remembered; if no other focusable element
                        // follows, the last one found receives focus after the loop.
                        te = templateEditor;
                    }
                    else if (c.GetType() != typeof(Control))
                    {
                        // Clearing te keeps the remembered TemplateEditor from taking focus away
                        // from the element focused here.
                        te = null;
                        c.Focus();
                        break;
                    }
                }
            }

            te?.Focus();
        }

        private void xamDataGrid_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
        }

        private void DataRecordPresenter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var drp = sender as DataRecordPresenter;
            // Only data records react; double clicks on other record kinds, such as group-by rows,
            // do nothing here.
            if (drp?.Record.IsDataRecord == true)
            {
                if (!drp.IsSelected)
                {
                    // A record that is not yet selected becomes the grid's selected item before it
                    // is activated.
                    xamDataGrid.SelectedDataItem = (drp.Record as DataRecord)?.DataItem;
                }

                xamDataGrid.ActiveRecord = drp.Record;
                // The confirm command receives the active data item and runs only if it is set and
                // CanExecute allows it.
                if (_confirmCommand != null && _confirmCommand.CanExecute(xamDataGrid.ActiveDataItem))
                {
                    _confirmCommand.Execute(xamDataGrid.ActiveDataItem);
                }
            }

            foreach (var rec in xamDataGrid.Records)
            {
                if (rec is DataRecord)
                {
                    var c = rec.DataPresenter.FindVisualChild<CheckBox>();
                }
            }
        }

        #endregion

        #region XamDataGrid Sammelverarbeitung

        private void XamDataGrid_OnQuerySummaryResult(object sender, QuerySummaryResultEventArgs e)
        {
            decimal sum = 0;
            // With Sammelfreigabe active the summaries cover the marked checkbox items, otherwise
            // the selected or active items, or an empty array when that is null.
            var selectedItems = IsSammelfreigabeActive ? MarkedItems.ToArray() : SelectedOrActiveItems ?? Array.Empty<object>();
            // The PreSum summary shows a count text: 0 items give "0 Belege", 1 gives "1 Beleg", 3
            // give "3 Belege".
            if (e.Summary.SummaryDefinition.Key == "PreSum")
            {
                if (!selectedItems.Any())
                {
                    e.Handled = true;
                    e.SetSummaryValue("0 Belege");
                    e.Summary.ToolTip = "Keine Belege ausgewählt";
                }
                else
                {
                    var count = selectedItems.Length;
                    var pre = count == 1 ? "1 Beleg" : $"{count} Belege";
                    e.SetSummaryValue(pre);
                    e.Summary.ToolTip = pre;
                }
            }
            else
            {
                if (!selectedItems.Any())
                {
                    e.Handled = true;
                    e.SetSummaryValue(0);
                    // An empty selection turns the Diff_Wert background green, just as a zero sum
                    // does below.
                    if (e.Summary.SourceField.Name == "Diff_Wert")
                    {
                        xamDataGrid.Resources[_sumBackgroundResourceKey] = _sumBackgroundGreen;
                    }

                    return;
                }

                try
                {
                    foreach (var item in selectedItems)
                    {
                        // Each item's property is read by reflection using the field name; a
                        // missing property or a null value adds 0, and a value that is not a
                        // decimal throws and lands in the catch below. Example: Diff_Wert values
                        // 10 and -10 sum to 0, so the background turns green.
                        sum += (decimal?)item.GetType().GetProperty(e.Summary.SourceField.Name)?.GetValue(item) ?? 0;
                        e.SetSummaryValue(sum);
                    }
                    
                    // The background is swapped through a resource entry in the grid, so elements
                    // bound to that key pick up the change.
                    if (e.Summary.SourceField.Name == "Diff_Wert")
                    {
                        if (sum == 0)
                            xamDataGrid.Resources[_sumBackgroundResourceKey] = _sumBackgroundGreen;
                        else
                            xamDataGrid.Resources[_sumBackgroundResourceKey] = _sumBackgroundDefault;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Bilden der Summe für Feld " + e.Summary.SourceField.Name +
                        " | Key " + e.Summary.SummaryDefinition.Key);
                    // On any failure the summary shows 0 and the grid's own calculation is
                    // suppressed.
                    e.Handled = true;
                    e.SetSummaryValue(0);
                }
            }
        }
        
        /// <summary>
        /// Forces summaries of the first field layout to recompute, since they depend on the
        /// selection rather than only on the data.
        /// </summary>
        private void XamDataGrid_OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e) =>
            xamDataGrid.FieldLayouts[0].SummaryDefinitions.Refresh();
        #endregion

        #region Background

        private void Background_OnDragOver(object sender, DragEventArgs e)
        {
            // Dragging over the background itself is refused.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void Background_OnDragEnter(object sender, DragEventArgs e)
        {
            // The drop area appears only for a DragDropHelper carrying a DocumentAttached whose
            // DBBeleg is still null.
            if (e.Data.GetData(typeof(DragDropHelper)) is DragDropHelper helper && helper.Data is JALRINIX.Services.DocumentAttached dokumentattached && dokumentattached.DBBeleg == null)
            {
                DropArea.Visibility = Visibility.Visible;
            }
        }

        private void Background_OnDragLeave(object sender, DragEventArgs e)
        {
            DropArea.Visibility = Visibility.Collapsed;
        }

        private void Background_OnDrop(object sender, DragEventArgs e)
        {
            DropArea.Visibility = Visibility.Collapsed;
        }

        private void DropArea_OnDragOver(object sender, DragEventArgs e)
        {
            // Marks the event handled while leaving Effects unchanged.
            e.Handled = true;
        }

        private void DropArea_OnDrop(object sender, DragEventArgs e)
        {
            // Without a DataContext implementing IDnDBelegErstellen the drop does nothing;
            // otherwise the helper's data, possibly null, goes to BelegErstellenCommand.
            if (DataContext is IDnDBelegErstellen dbe)
            {
                var d = (e.Data.GetData(typeof(DragDropHelper)) as DragDropHelper)?.Data;

                dbe.BelegErstellenCommand.Execute(d);
            }
        }
        #endregion

        #region Markieren/Sammelfreigabe

        private void MarkCheckbox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is not marked handled, so the press continues to route after the state is
            // flipped.
            if (sender is CheckBox autoCheckbox)
            {
                //das innere Click-Event des CheckBox Controls wird nicht ausgelöst, daher muss dieser Code aufgerufen werden
                autoCheckbox.IsChecked = !autoCheckbox.IsChecked;
            }
        }

        private void MarkCheckbox_OnChecked(object sender, RoutedEventArgs e)
        {
            // The flag is set while MarkCheckbox_OnLoaded restores a checkbox's state, so syncing
            // does not change MarkedItems.
            if (_markedItemsChanging)
                return;

            if (sender is AutoCheckBox autoCheckbox)
            {
                if (autoCheckbox.FindVisualParent<DataRecordPresenter>() is DataRecordPresenter drp)
                {
                    // The item is appended first; if CanMarkPredicate rejects it, unchecking the
                    // box fires MarkCheckbox_OnUnchecked, which removes it again by key.
                    MarkedItems = MarkedItems.ConcatSingle(drp.DataRecord.DataItem).ToArray();

                    if (CanMarkPredicate?.Invoke(drp.DataRecord.DataItem) == false)
                    {
                        autoCheckbox.IsChecked = false;
                    }
                }
            }
        }

        private void MarkCheckbox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_markedItemsChanging)
                return;

            if (sender is AutoCheckBox autoCheckbox)
            {
                if (autoCheckbox.FindVisualParent<DataRecordPresenter>() is DataRecordPresenter drp)
                {
                    // Removal compares keys through IsEqualKey, so it also matches a different
                    // instance with the same key; only IIdentifyVM entries pass the OfType filter
                    // into the new array.
                    MarkedItems = MarkedItems.OfType<IIdentifyVM>().Where(x => !x.IsEqualKey(drp.DataRecord.DataItem as IIdentifyVM)).Cast<Object>().ToArray();
                }
            }
        }

        private void MarkCheckbox_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is AutoCheckBox cb)
            {
                var drp = cb.FindVisualParent<DataRecordPresenter>();
                if (drp != null)
                {
                    // The previous flag value is restored rather than cleared, so a surrounding
                    // sync that already set it stays in effect.
                    var wasChanging = _markedItemsChanging;
                    _markedItemsChanging = true;
                    try
                    {
                        cb.IsChecked = MarkedItems.OfType<IIdentifyVM>()
                            .Any(x => x.IsEqualKey(drp.DataRecord.DataItem as IIdentifyVM));
                    }
                    finally
                    {
                        _markedItemsChanging = wasChanging;
                    }
                    // Without a predicate every row can be marked.
                    cb.IsEnabled = CanMarkPredicate?.Invoke(drp.DataRecord.DataItem) ?? true;
                }

                // Detaching before attaching leaves exactly one subscription per checkbox when
                // Loaded fires again, for example after a row container is reloaded.
                cb.Checked -= MarkCheckbox_OnChecked;
                cb.Checked += MarkCheckbox_OnChecked;
                cb.Unchecked -= MarkCheckbox_OnUnchecked;
                cb.Unchecked += MarkCheckbox_OnUnchecked;
            }
        }

        #endregion
    }
}
