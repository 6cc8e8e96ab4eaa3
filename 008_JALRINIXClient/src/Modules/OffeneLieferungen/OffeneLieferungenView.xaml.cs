/*
 * Code-behind for a view with the DataGridRueckstand grid. Its StatusFilter dependency property is
 * bound two-way to the view model's StatusFilter, and each value is turned into a cross-field
 * record filter on that grid. The constructor sets up the docAndQueue control and hands the view
 * model a delegate that reads the grid's filtered and sorted items. While the view is loaded, it
 * listens to the view model's PropertyChanged. A UserNotification then appears in a popup next to
 * the focused element and closes after ten seconds, on a mouse-up or on Return. F5 runs the
 * refresh command, and the filter button and grid toggle step through four filter values.
 */
using Prism.Commands;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JALRINIX.Client.Data;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle;

namespace JALRINIX.Client.Modules.OffeneLieferungen
{
    /// <summary>
    /// Interaction logic for OffeneLieferungenView.xaml
    /// </summary>
    public partial class OffeneLieferungenView : BaseUserControl
    {
        /// <summary>
        /// Defaults to 0. WPF calls StatusFilterChanged only when the value really changes, so
        /// setting the current value again does not rebuild the filter.
        /// </summary>
        public static DependencyProperty StatusFilterProperty = DependencyProperty.Register("StatusFilter", typeof(int), typeof(OffeneLieferungenView), new PropertyMetadata(0, new PropertyChangedCallback(StatusFilterChanged)));

        /// <summary>
        /// Closes the notification popup. It is stopped before each new notification and started
        /// again, so every message gets a fresh ten seconds.
        /// </summary>
        private readonly DispatcherTimer _popupAutoClose;

        /// <summary>
        /// Stays true until the first Loaded has run, so the Dokumente binding to DataContext is
        /// made only on that first load.
        /// </summary>
        private bool _initialLoad = true;

        public OffeneLieferungenView(IZoomService zoomService)
        {
            InitializeComponent();

            // A binding without a Source resolves against the view's DataContext. A change on
            // either side therefore reaches StatusFilterChanged.
            Binding bind = new Binding("StatusFilter");
            bind.Mode = BindingMode.TwoWay;
            this.SetBinding(StatusFilterProperty, bind);

            var dms = new HDDocumentManagerService();
            docAndQueue.InitControl(dms);
            Loaded += StartPageView_Loaded;
            Unloaded += StartPageView_Unloaded;

            ViewModelChangedAdd<OffeneLieferungenViewModel>(ViewModelChangedHandler);

            DataGridRueckstand.FilterUIToggleCommand = new DelegateCommand(()=> SwitchToNextStatusFilter());
            _popupAutoClose = new DispatcherTimer {
                Interval = TimeSpan.FromSeconds(10)
            };
            // The timer is stopped on its first tick, so it closes the popup once per start rather
            // than every ten seconds.
            _popupAutoClose.Tick += (_, __) => {
                _popupAutoClose.Stop();
                popup_mngBearb.IsOpen = false;
            };
        }

        private void ViewModelChangedHandler(OffeneLieferungenViewModel vm)
        {
            // A delegate rather than a snapshot: the view model gets the grid's current filtered
            // and sorted records each time it calls it.
            vm.GetFilteredAndSortedDataItems = () => DataGridRueckstand.DataSourceFilteredAndSorted;
            // Rebinds the document list with the new view model as its explicit Source, so it
            // follows view model changes after the first load.
            docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = vm });
        }

        private void Rueckstand_MngBearb_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var vm = ViewModel as OffeneLieferungenViewModel;
            var fe = Keyboard.FocusedElement as UIElement;

            // Acts only on a non-blank UserNotification while keyboard focus is on a UIElement.
            // Any other property change, or a notification with nothing focused, leaves the popup
            // and the text as they are.
            if(e.PropertyName == "UserNotification" && !string.IsNullOrWhiteSpace(vm.UserNotification) && fe != null) {
                // An open popup is closed first, so it can reopen at the newly focused element.
                if(popup_mngBearb.IsOpen) {
                    popup_mngBearb.IsOpen = false;
                }

                _popupAutoClose.Stop();
                tbPopup.Text = vm.UserNotification;
                popup_mngBearb.PlacementTarget = fe;
                popup_mngBearb.StaysOpen = true;
                popup_mngBearb.PopupAnimation = PopupAnimation.Fade;
                ((FrameworkElement)popup_mngBearb.Child).DataContext = vm.UserNotification;
                // Once the text has been moved into the popup it is cleared, so the same message
                // can be raised again. A null value never passes the blank check above.
                vm.UserNotification = null;
                popup_mngBearb.MouseUp += (_, __) => {
                    popup_mngBearb.IsOpen = false;
                };
                // The popup is kept out of keyboard focus, so typing stays with the focused
                // element.
                popup_mngBearb.Focusable = false;
                popup_mngBearb.IsOpen = true;
                _popupAutoClose.Start();
            }
        }

        private void StartPageView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as OffeneLieferungenViewModel;
            // Pairs with the subscription in Loaded. Without it, an unloaded view would keep
            // opening popups for the view model.
            vm.PropertyChanged -= Rueckstand_MngBearb_PropertyChanged;
        }

        private void StartPageView_Loaded(object sender, RoutedEventArgs e)
        {
            {
                var vm = ViewModel as OffeneLieferungenViewModel;
                // Subscribed on every Loaded and removed on every Unloaded, so repeated load
                // cycles leave one subscription.
                vm.PropertyChanged += Rueckstand_MngBearb_PropertyChanged;

                // Only the first load binds Dokumente to DataContext. Later loads rely on the
                // binding made in ViewModelChangedHandler.
                if(_initialLoad) {
                    docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") {Source = DataContext});
                }

                // Asks the view model to focus the grid each time the view is loaded.
                vm.IsDataGridFocused = true;
            }

            _initialLoad = false;
        }

        private void BaseUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            OffeneLieferungenViewModel vm = ViewModel as OffeneLieferungenViewModel;

            // F5 refreshes only when the command exists and CanExecute returns true. A missing
            // view model or command makes this a no-op.
            if(e.Key == Key.F5) {
                if(vm?.RefreshPositionenCommand?.CanExecute(null) == true) {
                    vm?.RefreshPositionenCommand?.Execute(null);
                }
            }

            // Return closes an open popup without marking the key handled, so the key still
            // reaches the grid.
            if(e.Key == Key.Return && popup_mngBearb.IsOpen) {
                popup_mngBearb.IsOpen = false;
            }
        }

        private void DataGridRueckstand_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The quantity field of a header lost focus: the view model completes the header
            // again where a corrected quantity asks for it.
            if(ViewModel is OffeneLieferungenViewModel vm && vm.ActivePosition is RueckstandKopfVM kopf) {
                vm.KopfBearbeitetImplicitCommand.Execute(kopf);
            }
        }

        public int StatusFilter
        {
            get
            {
                return (int)GetValue(StatusFilterProperty);
            }
            set
            {
                SetValue(StatusFilterProperty, value);
            }
        }

        /// <summary>
        /// Builds the grid filter for the new value: 0 and any value outside 1–3 remove the filter,
        /// and 1, 2 and 3 each build a filter group.
        /// </summary>
        static void StatusFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OffeneLieferungenView view = d as OffeneLieferungenView;
            if(view != null)
            {
                CrossFieldRecordFilterGroup filter;
                switch((int)e.NewValue)
                {
                    case 0: // Alle
                        filter = null;
                        break;
                    // A record passes if any one group matches. The first group is ErledigtDurch
                    // empty with MengeDiff not 0. The other two need ErledigtDurch and
                    // MengeBearbeitet set, plus DiffMengeBearRueckstandApo not 0 or
                    // DiffMengeBearRueckstandHC not 0.
                    case 1: // Unbearbeitet und offen
                        filter = new CrossFieldRecordFilterGroup() {
                            LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.Or,
                            Filters = {
                                new CrossFieldRecordFilterGroup() {
                                    LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                                    Filters = {
                                        new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.Equals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "MengeDiff", Operator = ComparisonOperator.NotEquals, Operand = 0 }
                                    }
                                },
                                new CrossFieldRecordFilterGroup() {
                                    LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                                    Filters = {
                                        new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "MengeBearbeitet", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "DiffMengeBearRueckstandApo", Operator = ComparisonOperator.NotEquals, Operand = 0 }
                                    }
                                },
                                new CrossFieldRecordFilterGroup() {
                                    LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                                    Filters = {
                                        new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "MengeBearbeitet", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "DiffMengeBearRueckstandHC", Operator = ComparisonOperator.NotEquals, Operand = 0 }
                                    }
                                }
                            }
                        };
                        break;
                    // Both conditions must hold: ErledigtDurch is empty and MengeDiff is 0. A row
                    // with MengeDiff 3 and no ErledigtDurch therefore shows under 1 but not under
                    // 2.
                    case 2: // Unbearbeitet
                        filter = new CrossFieldRecordFilterGroup {
                            LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                            Filters = {
                                new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.Equals, Operand = null },
                                new CrossFieldRecordFilter { FieldName = "MengeDiff", Operator = ComparisonOperator.Equals, Operand = 0 }
                            }
                        };
                        break;
                    // Passes rows with ErledigtDurch set where both difference fields are 0, or
                    // rows with ErledigtDurch set and MengeBearbeitet empty.
                    case 3: // Bearbeitet
                        filter = new CrossFieldRecordFilterGroup() {
                            LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.Or,
                            Filters = {
                                new CrossFieldRecordFilterGroup() {
                                    LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                                    Filters = {
                                        new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "DiffMengeBearRueckstandApo", Operator = ComparisonOperator.Equals, Operand = 0 },
                                        new CrossFieldRecordFilter { FieldName = "DiffMengeBearRueckstandHC", Operator = ComparisonOperator.Equals, Operand = 0 }
                                    }
                                },
                                new CrossFieldRecordFilterGroup() {
                                    LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.And,
                                    Filters = {
                                        new CrossFieldRecordFilter { FieldName = "ErledigtDurch", Operator = ComparisonOperator.NotEquals, Operand = null },
                                        new CrossFieldRecordFilter { FieldName = "MengeBearbeitet", Operator = ComparisonOperator.Equals, Operand = null }
                                    }
                                }
                            }
                        };
                        break;
                    default:
                        filter = null;
                        break;
                }

                // Any real filter is put in an OR with EditedWhileFilterActive = true, so a record
                // flagged as edited stays visible. For example, under filter 2 an edited row whose
                // MengeDiff becomes 5 is still shown.
                if(filter != null) {
                    var filter2 = new CrossFieldRecordFilterGroup() {
                        LogicalOperator = Infragistics.Windows.Controls.LogicalOperator.Or,
                        Filters =
                        {
                            new CrossFieldRecordFilter { FieldName = "EditedWhileFilterActive", Operator = ComparisonOperator.Equals, Operand = true },
                            filter
                        }
                    };
                    filter = filter2;
                }

                // Steps run in this order: clear the grid's edit flag, set the filter, set the
                // delta flag, then check the visible records.
                view.DataGridRueckstand.ClearEditFlag();
                // First() throws if the grid has no field layouts, so this needs the layout to
                // exist before StatusFilter changes.
                view.DataGridRueckstand.FieldLayouts.First().CrossFieldRecordFilters = filter;
                // Inside the callback StatusFilter already holds the new value. The delta flag is
                // off only for 0; for example, 5 clears the filter but sets the flag.
                view.DataGridRueckstand.IsDeltaFilterActive = view.StatusFilter != 0;
                view.DataGridRueckstand.CheckVisibleRecords();
            }
        }

        private void onFilterClicked(object sender, RoutedEventArgs e)
        {
            SwitchToNextStatusFilter();
        }

        private void SwitchToNextStatusFilter()
        {
            // Cycles 0→1→2→3→0; for example, 3 becomes (3 + 1) % 4 = 0.
            StatusFilter = (StatusFilter + 1) % 4;
        }

        private void DisableDeltaFilterHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Resets the filter to 0. If it is already 0, the change callback does not run and the
            // grid keeps its state.
            StatusFilter = 0;
        }
    }
}
