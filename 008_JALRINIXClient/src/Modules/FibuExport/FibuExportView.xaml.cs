/*
 * Connects this view's document-and-queue control to its FibuExportViewModel. The constructor sets
 * the control up with a document manager service and rebinds the control's document list to the
 * view model's Dokumente whenever the view model changes. Each Loaded event routes the view
 * model's DocumentLoad and DocumentScan events to the control, and each Unloaded event detaches
 * them again.
 */
using JALRINIX.Client.Controls;
using System.Windows;

namespace JALRINIX.Client.Modules.FibuExport
{
    /// <summary>
    /// Interaktionslogik für FibuExportView.xaml
    /// </summary>
    public partial class FibuExportView
    {
        /// <summary>
        /// Stays true until the first Loaded event finishes, so the fallback Dokumente binding is
        /// only attempted on the first load.
        /// </summary>
        private bool _initialLoad = true;

        public FibuExportView()
        {
            InitializeComponent();

            docAndQueue.InitControl(new Data.HDDocumentManagerService());

            Loaded += FibuExportView_Loaded;
            Unloaded += FibuExport_Unloaded;

            // The handler runs for every new view model, so the list follows the current view
            // model rather than the one present at construction.
            ViewModelChangedAdd<FibuExportViewModel>(ViewModelChangedHandler);
        }

        private void ViewModelChangedHandler(FibuExportViewModel vm)
        {
            docAndQueue.pvLB.Dokumente.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Dokumente") { Source = vm });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FibuExport_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as FibuExportViewModel;

            // Detaching mirrors the subscriptions made in Loaded, so the view model stops calling
            // into this control once the view is gone.
            viewModel.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            viewModel.DocumentScan -= docAndQueue.DoScan;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FibuExportView_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as FibuExportViewModel;

            // Removing before adding keeps a handler from being subscribed twice when Loaded fires
            // again after an Unloaded.
            viewModel.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            viewModel.DocumentLoad += docAndQueue.DoLoadDocumentFromFile;

            viewModel.DocumentScan -= docAndQueue.DoScan;
            viewModel.DocumentScan += docAndQueue.DoScan;

            // Fallback for when ViewModelChangedHandler has not yet set ItemsSource before the
            // first load; later loads skip it.
            if (_initialLoad && docAndQueue.pvLB.Dokumente.ItemsSource == null)
            {
                docAndQueue.pvLB.Dokumente.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty,
                    new System.Windows.Data.Binding("Dokumente") { Source = DataContext });
            }

            viewModel.IsDataGridFocused = true;

            _initialLoad = false;
        }

    }
}
