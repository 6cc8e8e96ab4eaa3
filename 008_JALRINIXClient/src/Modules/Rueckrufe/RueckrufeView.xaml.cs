using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JALRINIX.Client.Data;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Recall screen in the main region: the current recalls with their batches, the commands on
    /// them, and the documents of the active recall with the scan queue.
    /// </summary>
    public partial class RueckrufeView : BaseUserControl
    {
        public RueckrufeView()
        {
            InitializeComponent();

            docAndQueue.InitControl(new HDDocumentManagerService());
            Loaded += RueckrufeView_Loaded;
            Unloaded += RueckrufeView_Unloaded;
        }

        private void RueckrufeView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as RueckrufeViewModel;
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentLoad += docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
            vm.DocumentScan += docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
            vm.GetQueueSelectedItem += docAndQueue.GetQueueSelectedItem;
            docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = DataContext });
            vm.IsDataGridFocused = true;
        }

        private void RueckrufeView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as RueckrufeViewModel;
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
        }
    }
}
