/*
 * Connects the document-and-queue control to the Rechnung view model while the view is loaded. On
 * each load it hooks the control's load, scan and queue-selection handlers to the view model's
 * events, and it subscribes to the Belegkette start event. On unload it removes the load and scan
 * handlers and that subscription. The control's Dokumente list is bound to the view model's
 * Dokumente collection.
 */
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Data;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model.Data;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Interaction logic for RechnungView.xaml
    /// </summary>
    public partial class RechnungView : BaseUserControl
    {
        /// <summary>
        /// Stays true only until the first Loaded event finishes, so the DataContext binding below
        /// is set only once.
        /// </summary>
        private bool _initialLoad = true;
        private BelegketteAnimationHelper _belegketteAnimationHelper;

        public RechnungView(IZoomService zoomService)
        {
            InitializeComponent();

            // The control gets its document manager service before any view model events are wired
            // to it.
            HDDocumentManagerService dms = new HDDocumentManagerService();
            this.docAndQueue.InitControl(dms);

            this.Loaded += new RoutedEventHandler(StartPageView_Loaded);
            this.Unloaded += new RoutedEventHandler(StartPageView_Unloaded);
            ViewModelChangedAdd<RechnungViewModel>(ViewModelChangedHandler);

            _belegketteAnimationHelper = new BelegketteAnimationHelper(this, RechnungRibbon.btnBelegkette);
        }

        private void ViewModelChangedHandler(RechnungViewModel vm)
        {
            // Runs whenever the view model is replaced, so the list follows the new model's
            // Dokumente.
            this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Dokumente") { Source = vm });
        }

        private void StartPageView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.ViewModel as RechnungViewModel;
            // Removing before adding means a view that loads again does not subscribe the same
            // handler twice.
            vm.DocumentLoad -= this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentLoad += this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= this.docAndQueue.DoScan;
            vm.DocumentScan += this.docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= this.docAndQueue.GetQueueSelectedItem;
            vm.GetQueueSelectedItem += this.docAndQueue.GetQueueSelectedItem;

            // Paired with the Unsubscribe in the Unloaded handler.
            EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StartBelegkette);

            if (_initialLoad)
            {
                // On the first load the source is the DataContext rather than the view model
                // passed to the change handler.
                this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Dokumente") { Source = this.DataContext });
            }

            vm.IsDataGridFocused = true;
            _initialLoad = false;
        }

        private void StartPageView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = this.ViewModel as RechnungViewModel;
            vm.DocumentLoad -= this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= this.docAndQueue.DoScan;
            EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StartBelegkette);
        }

        private void StartBelegkette(BelegketteInfo info)
        {
            // The animation plays only if the info holds a Rechnung or a Tageslieferschein.
            if (info.Rechnung != null || info.Tageslieferschein != null)
            {
                _belegketteAnimationHelper.AnimateBelegkette();
            }
        }
    }
}
