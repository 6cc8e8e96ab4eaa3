/*
 * Connects the document-and-queue control to the view model's document load, scan and
 * queue-selection requests, and plays the Belegkette animation when a start event carries an
 * Alphaschein. Loaded wires the view-model events and the aggregator subscription, and Unloaded
 * removes them, so this wiring holds only while the view is loaded. The document list's
 * ItemsSource is bound to the view model's Dokumente both when the view model changes and on every
 * load.
 */
using JALRINIX.Client.Data;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model.Data;
using System.Windows.Controls;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Interaction logic for AlphascheinView.xaml
    /// </summary>
    public partial class AlphascheinView : QUAVABEX.UI.Base.Views.BaseUserControl
    {
        /// <summary>
        /// Yields null when ViewModel is not an AlphascheinViewModel; the Loaded and Unloaded
        /// handlers use the result without a null check.
        /// </summary>
        private AlphascheinViewModel ViewModelTyped
        {
            get { return ViewModel as AlphascheinViewModel; }
        }

        private BelegketteAnimationHelper _belegketteAnimationHelper;
        private bool _initialLoad = true;

        public AlphascheinView(QUAVABEX.UI.Base.IZoomService zoomService)
        {
            InitializeComponent();

            HDDocumentManagerService s = new HDDocumentManagerService();
            this.docAndQueue.InitControl(s);

            this.Loaded += StartPageView_Loaded;
            this.Unloaded += StartPageView_Unloaded;

            base.ViewModelChangedAdd<AlphascheinViewModel>(ViewModelChangedHandler);
            _belegketteAnimationHelper = new BelegketteAnimationHelper(this, this.AlphascheinRibbon.btnBelegkette);
        }

        private void ViewModelChangedHandler(AlphascheinViewModel vm)
        {
            this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = vm });
        }

        private void StartPageView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AlphascheinViewModel vm = ViewModelTyped;
            // Removing each handler before adding it keeps exactly one registration per event,
            // even when Loaded fires more than once.
            vm.DocumentLoad -= this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentLoad += this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= this.docAndQueue.DoScan;
            vm.DocumentScan += this.docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= this.docAndQueue.GetQueueSelectedItem;
            vm.GetQueueSelectedItem += this.docAndQueue.GetQueueSelectedItem;
            this.EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StartBelegkette);

            this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = this.DataContext });
            vm.IsDataGridFocused = true;

            _initialLoad = false;
        }

        private void StartPageView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AlphascheinViewModel vm = ViewModelTyped;
            vm.DocumentLoad -= this.docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= this.docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= this.docAndQueue.GetQueueSelectedItem;
            // Matches the subscription made in Loaded, so a view that is no longer loaded does not
            // react to Belegkette start events.
            this.EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StartBelegkette);
        }

        private void StartBelegkette(BelegketteInfo info)
        {
            // Events without an Alphaschein are ignored.
            if (info.Alphaschein != null)
                _belegketteAnimationHelper.AnimateBelegkette();
        }
    }
}
