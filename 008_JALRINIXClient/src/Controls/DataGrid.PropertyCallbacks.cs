using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Extensions.Logging;
using QUAVABEX.UI;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Constructor, state and property-change handlers of the grid: each bound property is
    /// passed on to the inner XamDataGrid or to the elements of DataGrid.xaml, and the empty and
    /// filter displays are brought up to date.
    /// </summary>
    public partial class DataGrid
    {
        private readonly ILogger _logger = BDSUILog.Logger;
        private readonly List<Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>> _deltaFilters = new List<Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>>();
        private readonly List<Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>> _noDeltaFilters = new List<Tuple<CrossFieldRecordFilterCollection, CrossFieldRecordFilterBase>>();
        private readonly List<Tuple<RecordFilterCollection, RecordFilter>> _sucheFilter = new List<Tuple<RecordFilterCollection, RecordFilter>>();
        private readonly List<(CancellationTokenSource, Cell)> startEditModeCTS = new List<(CancellationTokenSource, Cell)>();
        private const string _sumBackgroundResourceKey = "SummaryBackground";
        private List<LabelPresenter> _visualFieldLabels;
        private int _groupActiveRecordIndexBefore = -1;

        public DataGrid()
        {
            InitializeComponent();

            _sumBackgroundDefault = Brushes.Transparent;
            _sumBackgroundGreen = new SolidColorBrush(Color.FromRgb(0xC8, 0xF0, 0xC8));
            xamDataGrid.Resources[_sumBackgroundResourceKey] = _sumBackgroundDefault;

            _noFilterTooltipLegendText = "Alle Zeilen werden angezeigt.";
            _positiveFilterTooltipLegendText = "Nur offene bzw. geänderte Zeilen werden angezeigt.";
            _negativeFilterTooltipLegendText = "Nur unveränderte Zeilen werden angezeigt.";

            _embeddedWindowHelper = new EmbeddedWindowHelper(this);

            Loaded += DataGrid_Loaded;
            Unloaded += DataGrid_Unloaded;
        }

        private static DataGrid Grid(DependencyObject d) => (DataGrid)d;

        private void UpdateSelectedOrActiveItems()
        {
            var selected = SelectedItems ?? Array.Empty<object>();
            SelectedOrActiveItems = ActiveItem == null || selected.Contains(ActiveItem)
                                    ? (selected.Length > 0 ? selected : (ActiveItem == null ? Array.Empty<object>() : new[] { ActiveItem }))
                                    : (selected.Length > 0 ? selected : new[] { ActiveItem });
        }

        private static void DataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            grid.xamDataGrid.DataSource = e.NewValue as IEnumerable;
            if (grid._loaded)
            {
                grid.ReApplySuchtextFilter();
                grid.CheckEmpty();
            }
        }

        private static void SelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).UpdateSelectedOrActiveItems();
        }

        /// <summary>
        /// An item set from outside becomes the active record of the inner grid.
        /// </summary>
        private static void ActiveItemChangedEx(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            grid.UpdateSelectedOrActiveItems();
            if (!grid._isPositioning && e.NewValue != null && !Equals(grid.xamDataGrid.ActiveDataItem, e.NewValue))
            {
                grid._isPositioning = true;
                try
                {
                    grid.xamDataGrid.ActiveDataItem = e.NewValue;
                }
                finally
                {
                    grid._isPositioning = false;
                }
            }
            grid.RaiseActiveItemChangedEvent();
        }

        private static void MarkedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if (!grid._markedItemsChanging)
                UpdateVisibleMarkCheckBoxes(grid);
        }

        /// <summary>
        /// Ticks the mark check boxes of the visible rows according to MarkedItems.
        /// </summary>
        private static void UpdateVisibleMarkCheckBoxes(DataGrid grid)
        {
            var marked = grid.MarkedItems ?? Array.Empty<object>();
            grid._markedItemsChanging = true;
            try
            {
                foreach (var presenter in grid.FindVisualChildren<DataRecordPresenter>())
                {
                    var checkBox = presenter.FindVisualChildren<CheckBox>().FirstOrDefault(c => c.Name == "MarkCheckbox");
                    if (checkBox != null)
                        checkBox.IsChecked = marked.Contains(presenter.DataRecord?.DataItem);
                }
            }
            finally
            {
                grid._markedItemsChanging = false;
            }
        }

        private static void CellHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).xamDataGrid.Resources["CellHeight"] = e.NewValue;
        }

        private static void EmptyContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => SetEmptyContent(Grid(d).EmptyContentContainer, e.NewValue);

        private static void EmptyContentLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => SetEmptyContent(Grid(d).EmptyContentLoadingContainerContainer, e.NewValue);

        private static void EmptyContentFilteredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => SetEmptyContent(Grid(d).EmptyContentFilteredContainer, e.NewValue);

        private static void EmptyContentDeltaFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => SetEmptyContent(Grid(d).EmptyContentDeltaFilterContainer, e.NewValue);

        private static void EmptyContentNoDeltaFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => SetEmptyContent(Grid(d).EmptyContentNoDeltaFilterContainer, e.NewValue);

        /// <summary>
        /// A given element replaces the default text of the container.
        /// </summary>
        private static void SetEmptyContent(System.Windows.Controls.Grid container, object content)
        {
            if (content is UIElement element)
            {
                container.Children.Clear();
                container.Children.Add(element);
            }
        }

        private static void IsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if (grid._loaded)
                grid.CheckEmpty();
        }

        /// <summary>
        /// true shows the changed rows, null the unchanged ones, false all.
        /// </summary>
        private static void DeltaFilterActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            grid.ArtikelDataGridDeltaFilterButton.IsChecked = (bool?)e.NewValue;
            if (!grid._loaded)
                return;
            switch ((bool?)e.NewValue)
            {
                case true:
                    grid.EnableDeltaFilter();
                    break;
                case false:
                    grid.DisableDeltaFilter();
                    break;
                default:
                    grid.NoDiffDeltaFilter();
                    break;
            }
        }

        private static void FilterActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if (grid._loaded)
                grid.CheckEmpty();
        }

        private static void IsDataGridFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if ((bool)e.NewValue)
            {
                grid.xamDataGrid.Focus();
                grid.IsDataGridFocused = false;
            }
        }

        private static void IsSearchFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if ((bool)e.NewValue)
            {
                grid.TextBoxSuchtext.Focus();
                grid.IsSearchFocused = false;
            }
        }

        private static void SearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if (grid.TextBoxSuchtext.Text != (string)e.NewValue)
                grid.TextBoxSuchtext.Text = (string)e.NewValue;
            if (grid._loaded)
                grid.Search();
        }

        private static void SearchTextDesiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            if (grid._loaded && e.NewValue != null)
                grid.SearchText = (string)e.NewValue;
        }

        private static void SearchTooltipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).TextBoxSuchtext.ToolTip = e.NewValue;
        }

        private static void LeftRightMarginPerLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).xamDataGrid.Resources["LeftRightMarginPerLevel"] = e.NewValue;
        }

        private static void IsMenuVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).HamburgerMenu.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void IsReloadEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Grid(d).RefreshButton.IsEnabled = (bool)e.NewValue;
        }

        /// <summary>
        /// Bulk approval shows the mark column; leaving it clears the marks.
        /// </summary>
        private static void IsSammelfreigabeActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = Grid(d);
            foreach (var layout in grid.xamDataGrid.FieldLayouts)
            {
                var markField = layout.Fields.FirstOrDefault(f => f.Name == MARKED_RECORDS_S);
                if (markField != null)
                    markField.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
            if (!(bool)e.NewValue)
                grid.MarkedItems = Array.Empty<object>();
        }
    }
}
