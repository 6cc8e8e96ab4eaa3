using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JALRINIX.Client.Data;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model.Data;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Tab of the credit and debit notes (Gutschrift- and LastschriftReviewRegion): the list, and
    /// the documents of the active note with the scan queue.
    /// </summary>
    public partial class GutschriftView : BaseUserControl
    {
        private readonly BelegketteAnimationHelper _belegketteAnimationHelper;

        public GutschriftView(IZoomService zoomService)
        {
            InitializeComponent();

            docAndQueue.InitControl(new HDDocumentManagerService());

            Loaded += GutschriftView_Loaded;
            Unloaded += GutschriftView_Unloaded;
            ViewModelChangedAdd<GutschriftViewModel>(vm => docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = vm }));

            _belegketteAnimationHelper = new BelegketteAnimationHelper(this, GutschriftRibbon.btnBelegkette);
        }

        private void GutschriftView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as GutschriftViewModel;
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentLoad += docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
            vm.DocumentScan += docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
            vm.GetQueueSelectedItem += docAndQueue.GetQueueSelectedItem;

            EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StartBelegkette);
            docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = DataContext });
            vm.IsDataGridFocused = true;
        }

        private void GutschriftView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as GutschriftViewModel;
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
            EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StartBelegkette);
        }

        private void StartBelegkette(BelegketteInfo info)
        {
            if (info.Gutschrift != null)
                _belegketteAnimationHelper.AnimateBelegkette();
        }
    }
}
