/*
 * Code-behind for a year-by-month grid (Absatzstatistik) that keeps its cell selection a single
 * continuous month range and mirrors it into the view model and into read-only copy grids. Cell 0
 * of each row holds the year and field index 1..12 is the month, so every cell is ranked by the
 * key year*100+month. Selection flows two ways: view model changes (SelectionFromMonth,
 * SelectionToMonth) reselect cells through SetSelectionAbsatzstatistik, and user selection changes
 * write back through SetSelectionViewModel. Each direction detaches the other's handler while it
 * writes, so the two never trigger each other in a loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace JALRINIX.Client.Modules.Aktionen
{
    using QUAVABEX.UI;
    using QUAVABEX.UI.Base.Views;
    using JALRINIX.Client.Modules.Common;

    /// <summary>
    /// Interaction logic for AbsatzstatistikView.xaml
    /// </summary>
    public partial class AbsatzStatistikView 
    {
        /// <summary>
        /// Current view model; it is set only when a new AbsatzStatistikViewModel is attached, and
        /// SetSelectionAbsatzstatistik reads its dates when no cells are given.
        /// </summary>
        private AbsatzStatistikViewModel _context;
        /// <summary>
        /// The handlers attached here call SetSelectionAbsatzstatistik, which reads _context, so
        /// the view model must be attached before the grid's data or the view model's dates change.
        /// </summary>
        public AbsatzStatistikView()
        {
            this.InitializeComponent();
            this.Absatzstatistik.DataSourceChanged += this.AbsatzstatistikOnDataSourceChanged;
            this.Absatzstatistik.PreviewMouseLeftButtonDown += this.AbsatzstatistikOnPreviewMouseLeftButtonDown;
            this.ViewModelChanged += this.OnViewModelChanged;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old view model to the new one, so only
        /// the current view model drives the grid selection.
        /// </summary>
        private void OnViewModelChanged(QUAVABEX.UI.Base.ViewModels.IWindowViewModel oldValue, QUAVABEX.UI.Base.ViewModels.IWindowViewModel newValue)
        {

            if (newValue is AbsatzStatistikViewModel viewModel)
            {
                _context = viewModel;
                _context.PropertyChanged += this.OnViewModelPropertyChanged;
            }

            if (oldValue is AbsatzStatistikViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            switch (propertyName)
            {
                case "SelectionFromMonth":
                case "SelectionToMonth":
                    this.SetSelectionAbsatzstatistik();
                    break;
            }
        }

        /// <summary>
        /// New data replaces the records, so the view model's current month range is applied again
        /// to the new cells.
        /// </summary>
        private void AbsatzstatistikOnDataSourceChanged(object sender, RoutedPropertyChangedEventArgs<IEnumerable> e)
        {
            this.SetSelectionAbsatzstatistik();
        }

        /// <summary>
        /// Clicking a cell that is already selected reduces the selection to that single cell.
        /// </summary>
        private void AbsatzstatistikOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = sender as XamDataGrid;
            if (!(e.OriginalSource is DependencyObject original))
            {
                return;
            }
            var presenter = Utilities.GetAncestorFromType(original, typeof(CellValuePresenter), true) as CellValuePresenter;
            if (presenter == null)
            {
                return;
            }
            var des = (grid.Records[presenter.Record.Index] as DataRecord).Cells[presenter.Field.Index];
            if (grid.SelectedItems.Cells.Contains(des))
            {
                grid.FieldLayoutSettings.SelectionTypeCell = SelectionType.Multiple;
                // SelectedItemsChanging cancels any change that leaves no cells selected, so it is
                // detached while the selection is cleared and attached again before the cell is
                // added.
                grid.SelectedItemsChanging -= AbsatzstatistikOnSelectedItemsChanging;
                grid.SelectedItems.Cells.Clear();
                grid.SelectedItemsChanging += AbsatzstatistikOnSelectedItemsChanging;
                grid.SelectedItems.Cells.Add(des);
                grid.FieldLayoutSettings.SelectionTypeCell = SelectionType.Extended;
            }
        }

        /// <summary>
        /// Clicking the year cell (field 0) selects the whole year instead of activating the cell:
        /// the range runs from cell 1 to cell 12 of that row, for example 202001 to 202012.
        /// </summary>
        private void AbsatzstatistikOnCellActivating(object sender, CellActivatingEventArgs e)
        {
            if (e.Cell.Field.Index == 0)
            {
                e.Cancel = true;
                this.SetSelectionAbsatzstatistik(e.Cell.Record.Cells[1], e.Cell.Record.Cells[12]);
            }
        }

        /// <summary>
        /// Keeps the selection continuous. An empty new selection is refused. A single clicked cell
        /// at or before the latest selected cell replaces the selection as normal. A cell after it
        /// is not applied directly; instead every cell between the latest selected cell and the
        /// clicked cell is added. Example: with Jan–Mar 2021 selected, a click on Jun 2021 adds
        /// 202103 to 202106.
        /// </summary>
        private void AbsatzstatistikOnSelectedItemsChanging(object sender, SelectedItemsChangingEventArgs e)
        {
            if (e.NewSelection.Cells.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            var grid = e.OriginalSource as XamDataGrid;
            if (grid.SelectedItems.Cells.Count >= 1)
            {
                var youngest = this.GetYoungestCell(grid);
                if (e.NewSelection.Cells.Count == 1)
                {
                    if (this.isOlderThan(e.NewSelection.Cells[0], youngest))
                    {
                        return;
                    }

                    var toSelect = new List<Cell>();

                    foreach (var record in this.Absatzstatistik.Records)
                    {
                        foreach (var cell in ((DataRecord)record).Cells.Where(x => x.Field.Index > 0))
                        {
                            if (this.isOlderThan(youngest, cell) && this.isOlderThan(cell, e.NewSelection.Cells[0]))
                            {
                                toSelect.Add(cell);
                            }
                        }
                    }

                    // The original change is cancelled and the range is added instead; the grid is
                    // switched to Multiple during the add and then back to Extended for user
                    // clicks.
                    e.Cancel = true;
                    this.Absatzstatistik.FieldLayoutSettings.SelectionTypeCell = SelectionType.Multiple;
                    this.Absatzstatistik.SelectedItems.Cells.AddRange(toSelect.ToArray());
                    this.Absatzstatistik.FieldLayoutSettings.SelectionTypeCell = SelectionType.Extended;
                }
            }
        }

        /// <summary>
        /// Copies the selection to the copy grids only when the items control has items, then
        /// writes the range back to the view model.
        /// </summary>
        private void AbsatzstatistikOnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            if (this.alternativeItemControl.ItemContainerGenerator.Items.Count > 0)
            {
                this.SynchSelection();
            }

            this.SetSelectionViewModel();
        }

        /// <summary>
        /// Copy grids are created when their containers load, so each one copies the current
        /// selection once it is loaded and has data.
        /// </summary>
        private void alternativeAbsatzstatistikOnLoaded(object sender, RoutedEventArgs e)
        {
            var xamDataGrid = sender as XamDataGrid;
            if (xamDataGrid.DataSource != null)
            {
                this.SynchSelection(xamDataGrid);
            }
        }

        /// <summary>
        /// Copy grids only display the selection, so cell activation is always cancelled there.
        /// </summary>
        private void alternativeAbsatzstatistikOnCellActivating(object sender, CellActivatingEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Marks the wheel event as handled and raises a new MouseWheel event on the parent, so
        /// scrolling over an inner control scrolls the outer view instead.
        /// </summary>
        private void HandleOnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent, Source = sender };
                (((Control)sender).Parent as UIElement)?.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Selects every month cell whose key lies in the range, with both ends included. The ends
        /// come from the given cells, or from the view model's dates if no cells are given.
        /// Example: Nov 2020 to Feb 2021 gives 202011..202102, so Nov and Dec of 2020 and Jan and
        /// Feb of 2021 are selected.
        /// </summary>
        private void SetSelectionAbsatzstatistik(Cell fromMon = null, Cell toMon = null)
        {
            if (this.Absatzstatistik != null && this.Absatzstatistik.Records.Any())
            {
                int fromMonth = fromMon != null ? (int)fromMon.Record.Cells[0].Value * 100 + fromMon.Field.Index : this._context.SelectionFromMonth.Year * 100 + this._context.SelectionFromMonth.Month;
                int toMonth = toMon != null ? (int)toMon.Record.Cells[0].Value * 100 + toMon.Field.Index : this._context.SelectionToMonth.Year * 100 + this._context.SelectionToMonth.Month;

                var toSelect = new List<Cell>();

                foreach (var record in this.Absatzstatistik.Records)
                {
                    foreach (var cell in ((DataRecord)record).Cells.Where(x => x.Field.Index > 0))
                    {
                        int year = (int)cell.Record.Cells[0].Value * 100 + cell.Field.Index;
                        if (fromMonth <= year && year <= toMonth)
                        {
                            toSelect.Add(cell);
                        }
                    }
                }

                // Detaching SelectedItemsChanging around Clear stops its empty-selection check
                // from cancelling the clear.
                Absatzstatistik.FieldLayoutSettings.SelectionTypeCell = SelectionType.Multiple;
                Absatzstatistik.SelectedItemsChanging -= AbsatzstatistikOnSelectedItemsChanging;
                Absatzstatistik.SelectedItems.Cells.Clear();
                Absatzstatistik.SelectedItemsChanging += AbsatzstatistikOnSelectedItemsChanging;
                Absatzstatistik.SelectedItems.Cells.AddRange(toSelect.ToArray());
                Absatzstatistik.FieldLayoutSettings.SelectionTypeCell = SelectionType.Extended;
            }
        }

        /// <summary>
        /// Copies each selected cell to the target grid by record index and field index, which
        /// relies on the copy grids having the same rows and columns. With a grid given, only that
        /// grid is updated; otherwise every generated container in the items control is updated.
        /// SelectionType.None is set at the end so users cannot change the copies.
        /// </summary>
        private void SynchSelection(XamDataGrid grid = null)
        {
            if (grid != null)
            {
                grid.FieldLayoutSettings.SelectionTypeCell = SelectionType.Multiple;
                grid.SelectedItems.Cells.Clear();

                foreach (var item in this.Absatzstatistik.SelectedItems.Cells)
                {
                    var des = (grid.Records[item.Record.Index] as DataRecord).Cells[item.Field.Index];
                    grid.SelectedItems.Cells.Add(des);
                }

                grid.FieldLayoutSettings.SelectionTypeCell = SelectionType.None;
            }
            else
            {
                for (var i = 0; i < this.alternativeItemControl.ItemContainerGenerator.Items.Count; i++)
                {
                    // A container that has no XamDataGrid inside yet is skipped.
                    var child = (this.alternativeItemControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter).FindVisualChild<XamDataGrid>();
                    if (child != null)
                    {
                        child.FieldLayoutSettings.SelectionTypeCell = SelectionType.Multiple;
                        child.SelectedItems.Cells.Clear();

                        foreach (var item in this.Absatzstatistik.SelectedItems.Cells)
                        {
                            var des = (child.Records[item.Record.Index] as DataRecord).Cells[item.Field.Index];
                            child.SelectedItems.Cells.Add(des);
                        }

                        child.FieldLayoutSettings.SelectionTypeCell = SelectionType.None;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the earliest and latest selected cells to the view model as the first day of
        /// their months.
        /// </summary>
        private void SetSelectionViewModel()
        {
            if (this.Absatzstatistik.SelectedItems.Cells.Count > 0)
            {
                var oldestCell = this.GetOldestCell(Absatzstatistik);

                var youngestCell = this.GetYoungestCell(Absatzstatistik);

                // The field index is used as the month; a selected year cell (field 0) counts as
                // January of its year.
                DateTime oldest = new DateTime((int)oldestCell.Record.Cells[0].Value, Math.Max(1, oldestCell.Field.Index), 1);
                DateTime youngest = new DateTime((int)youngestCell.Record.Cells[0].Value, Math.Max(1, youngestCell.Field.Index), 1);
                // Unsubscribing here stops the two property sets from calling
                // SetSelectionAbsatzstatistik and reselecting the grid while the user's selection
                // is being saved.
                _context.PropertyChanged -= this.OnViewModelPropertyChanged;

                this._context.SelectionFromMonth = oldest;
                this._context.SelectionToMonth = youngest;

                _context.PropertyChanged += this.OnViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Returns true when a's key is less than or equal to b's, so a cell counts as older than
        /// itself; the year comes from the record's data item, not from cell 0.
        /// </summary>
        private bool isOlderThan(Cell a, Cell b)
        {
            int aDate = 0, bDate = 0;

            aDate = (a.Record.DataItem as AbsatzstatistikVM).Jahr * 100 + a.Field.Index;
            bDate = (b.Record.DataItem as AbsatzstatistikVM).Jahr * 100 + b.Field.Index;

            if (aDate <= bDate)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the selected cell with the highest key, or null if nothing is selected; on equal
        /// keys the later cell in the collection wins.
        /// </summary>
        private Cell GetYoungestCell(XamDataGrid grid)
        {
            if (grid.SelectedItems.Cells.Count == 0)
            {
                return null;
            }

            var youngest = grid.SelectedItems.Cells[0];
            foreach (var item in grid.SelectedItems.Cells)
            {
                if (this.isOlderThan(youngest, item))
                {
                    youngest = item;
                }
            }

            return youngest;
        }

        /// <summary>
        /// Returns the selected cell with the lowest key, or null if nothing is selected; on equal
        /// keys the later cell in the collection wins.
        /// </summary>
        private Cell GetOldestCell(XamDataGrid grid)
        {
            if (grid.SelectedItems.Cells.Count == 0)
            {
                return null;
            }

            var oldest = grid.SelectedItems.Cells[0];
            foreach (var item in grid.SelectedItems.Cells)
            {
                if (this.isOlderThan(item, oldest))
                {
                    oldest = item;
                }
            }

            return oldest;
        }

        /// <summary>
        /// A second handler for a data source change that scrolls the outer scroll viewer back to
        /// the top.
        /// </summary>
        private void Absatzstatistik_OnDataSourceChanged(object sender, RoutedPropertyChangedEventArgs<IEnumerable> e)
        {
            AbsatzstatistikScrollViewer.ScrollToTop();
        }
    }
}
