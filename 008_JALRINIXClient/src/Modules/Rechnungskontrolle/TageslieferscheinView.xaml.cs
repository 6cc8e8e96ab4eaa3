/*
 * Code-behind for a view that connects its view model to an embedded document and queue control.
 * The control's document list is bound to the view model's Dokumente. While the view is loaded,
 * the view model's load, scan and queue-selection events are routed to that control. A Belegkette
 * start event received from the event aggregator animates the ribbon's Belegkette button.
 */
using System.Windows;
using System.Windows.Controls;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Data;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model.Data;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public partial class TageslieferscheinView : BaseUserControl
    {
        #region Data

        private bool                     _initialLoad = true;
        /// <summary>
        /// Created once in the constructor and reused for every animation of the ribbon button.
        /// </summary>
        private BelegketteAnimationHelper _belegketteAnimationHelper;

        #endregion

        #region Constructor

        public TageslieferscheinView(IZoomService zoomService)
        {
            InitializeComponent();

            var documentManager = new HDDocumentManagerService();
            docAndQueue.InitControl(documentManager);

            Loaded            += StartPageView_Loaded;
            Unloaded          += StartPageView_Unloaded;
            // Rebinds the document list whenever a new view model is assigned, so the list never
            // shows the previous model's documents.
            ViewModelChangedAdd<TageslieferscheinViewModel>(ViewModelChangedHandler);

            _belegketteAnimationHelper = new BelegketteAnimationHelper(this, TageslieferscheinRibbon.btnBelegkette);
        }


        #endregion

        #region Event-Handler

        private void ViewModelChangedHandler(TageslieferscheinViewModel vm)
        {
            // Binding zu den Dokumenten aufbauen
            this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = vm, Path = new PropertyPath("Dokumente") });
        }

        private void StartPageView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as TageslieferscheinViewModel;
            // Removing each handler before adding it keeps it attached only once when Loaded fires
            // more than once.
            vm.DocumentLoad     -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentLoad     += docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan     -= docAndQueue.DoScan;
            vm.DocumentScan     += docAndQueue.DoScan;
            vm.GetQueueSelectedItem -= docAndQueue.GetQueueSelectedItem;
            vm.GetQueueSelectedItem += docAndQueue.GetQueueSelectedItem;

            // Balanced by the Unsubscribe in Unloaded, so a reloaded view does not handle the
            // event twice.
            EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StartBelegkette);

            // Only the first load binds directly to DataContext. Later changes go through
            // ViewModelChangedHandler.
            if (_initialLoad)
            {
                //initial hinzufügen um keinen Flackern zu erzeugen
                this.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = DataContext, Path = new PropertyPath("Dokumente") });
            }

            vm.IsDataGridFocused = true;

            // Cleared here so that later Loaded events skip the initial binding.
            _initialLoad        = false;           
        }

        private void StartPageView_Unloaded(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel as TageslieferscheinViewModel;
            vm.DocumentLoad     -= docAndQueue.DoLoadDocumentFromFile;
            vm.DocumentScan     -= docAndQueue.DoScan;

            EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StartBelegkette);
        }

        private void StartBelegkette(BelegketteInfo info)
        {
            // Start events whose info has no Tageslieferschein are ignored, and no animation runs.
            if (info.Tageslieferschein != null)
            {
                _belegketteAnimationHelper.AnimateBelegkette();
            }
        }


        #endregion
    }
}
