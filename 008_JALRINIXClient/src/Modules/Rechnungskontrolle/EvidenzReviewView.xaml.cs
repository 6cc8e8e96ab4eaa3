/*
 * Code-behind for the evidence review view. The constructor hands a new document manager to the
 * embedded document-and-queue control and registers a handler for view-model changes. Loaded
 * routes the view model's DocumentLoad and DocumentScan events to that control, and Unloaded
 * removes them again. F5 triggers the position refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Data;
using Prism.Unity;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Interaktionslogik für EvidenzReviewView.xaml
    /// </summary>
    public partial class EvidenzReviewView : BaseUserControl
    {
        private bool _initialLoad = true;
        private readonly BelegketteAnimationHelper _belegketteAnimationHelper;

        public EvidenzReviewView(IZoomService zoomService)
        {
            InitializeComponent();

            HDDocumentManagerService documentManagerService = new HDDocumentManagerService();
            // docAndQueue is created by InitializeComponent, so this call has to come after it.
            this.docAndQueue.InitControl(documentManagerService);

            this.Loaded += this.StartPageView_Loaded;
            this.Unloaded += StartPageView_Unloaded;

            this.ViewModelChangedAdd<EvidenzReviewViewModel>(this.ViewModelChangedHandler);
            this._belegketteAnimationHelper = new BelegketteAnimationHelper(this, this.btnBelegkette);
        }

        private void ViewModelChangedHandler(EvidenzReviewViewModel vm)
        {
            // The view model gets a delegate instead of a copy, so it reads the grid's currently
            // filtered and sorted rows whenever it calls it.
            vm.GetFilteredAndSortedDataItems = () => this.DataGridEvidenzen.DataSourceFilteredAndSorted;
            // This binding is rebuilt on every view-model change so the document list follows the
            // new instance.
            this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(EvidenzReviewViewModel.Dokumente)) { Source = vm });
        }

        private void StartPageView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = this.ViewModel as EvidenzReviewViewModel;

            // Detaching stops the view model from calling into the control after the view has been
            // unloaded.
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
        }

        void StartPageView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.ViewModel as EvidenzReviewViewModel;

            // bei jedem erneuten Aufruf die Delegates vorher wieder entsorgen 
            vm.DocumentLoad -= docAndQueue.DoLoadDocumentFromFile;
            // Without the preceding removal, each repeated Loaded would add another handler, and
            // one load request would then run the control's handler several times.
            vm.DocumentLoad += docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan -= docAndQueue.DoScan;
            vm.DocumentScan += docAndQueue.DoScan;

            docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = this.DataContext });
            vm.IsDataGridFocused = true;
            this._initialLoad = false;
        }

        private void BaseUserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vm = this.ViewModel as EvidenzReviewViewModel;
            switch (e.Key)
            {
                //Positionen aktualisieren auf F5
                case Key.F5:
                    // The `== true` check treats a missing view model or command as not
                    // executable.
                    if (vm?.RefreshPositionenCommand?.CanExecute() == true)
                        vm?.RefreshPositionenCommand?.Execute();
                    break;
            }
        }
    }
}
