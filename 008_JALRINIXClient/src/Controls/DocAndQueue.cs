using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ElroZo;
using ElroZo.UI;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using Microsoft.Win32;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Views;
using ScanDAL;
using ScanDAL.HDScan;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Document panel of a screen: the documents attached to the active row (pvLB) and the scan
    /// queue of this workstation. Documents come into the queue by scanning (normal, dark or
    /// light, with the scanner settings of DocumentConsts / ScanConsts) or from a file, both done
    /// by the scan program; the queue is read again once it has finished. The selected queue
    /// entry is what a new document is created from.
    /// </summary>
    public class DocAndQueue : UserControl
    {
        public static readonly DependencyProperty IsDocumentSelectionEnabledProperty =
            DependencyProperty.Register(nameof(IsDocumentSelectionEnabled), typeof(bool), typeof(DocAndQueue), new PropertyMetadata(true));

        public static readonly DependencyProperty ReferencedItemProperty =
            DependencyProperty.Register(nameof(ReferencedItem), typeof(object), typeof(DocAndQueue), new PropertyMetadata(null));

        /// <summary>
        /// Shows the screen ruler over the documents; bound to the view model's IsRulerShown.
        /// </summary>
        public static readonly DependencyProperty IsRulerShownProperty =
            DependencyProperty.Register(nameof(IsRulerShown), typeof(bool), typeof(DocAndQueue),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DocAndQueue)d).OnIsRulerShownChanged((bool)e.NewValue)));

        private BildschirmLinealViewModel _lineal;

        private readonly ListBox _queue;
        private IDocumentManagerService _documentManagerService;

        public DocAndQueue()
        {
            pvLB = new PreviewListBox();
            _queue = new ListBox { DisplayMemberPath = nameof(DTemporaryScan.Typ) };
            _queue.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(nameof(IsDocumentSelectionEnabled)) { Source = this });

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(pvLB, 0);
            Grid.SetRow(_queue, 1);
            grid.Children.Add(pvLB);
            grid.Children.Add(_queue);
            Content = grid;

            SetBinding(IsRulerShownProperty, new System.Windows.Data.Binding("IsRulerShown"));
            Unloaded += (s, e) => _lineal?.Hide();
        }

        public bool IsRulerShown
        {
            get => (bool)GetValue(IsRulerShownProperty);
            set => SetValue(IsRulerShownProperty, value);
        }

        private void OnIsRulerShownChanged(bool show)
        {
            if (!show)
            {
                _lineal?.Hide();
                return;
            }

            if (_lineal == null)
            {
                _lineal = new BildschirmLinealViewModel(this.FindVisualParent<BaseWindow>()?.ZoomService);
                // Closing the ruler with its own button switches the view model's flag off too.
                _lineal.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(BildschirmLinealViewModel.IsShown) && !_lineal.IsShown)
                        IsRulerShown = false;
                };
            }
            _lineal.Show(pvLB, new Thickness(0), 40);
        }

        /// <summary>
        /// The documents of the active row; the views bind its list to their view model's Dokumente.
        /// </summary>
        public PreviewListBox pvLB { get; }

        /// <summary>
        /// Queue of the scan program this panel shows.
        /// </summary>
        public int QueueId { get; set; }

        public bool IsDocumentSelectionEnabled
        {
            get => (bool)GetValue(IsDocumentSelectionEnabledProperty);
            set => SetValue(IsDocumentSelectionEnabledProperty, value);
        }

        /// <summary>
        /// The item the shown documents belong to.
        /// </summary>
        public object ReferencedItem
        {
            get => GetValue(ReferencedItemProperty);
            set => SetValue(ReferencedItemProperty, value);
        }

        public void InitControl(IDocumentManagerService documentManagerService)
        {
            _documentManagerService = documentManagerService;
            RefreshQueue();
        }

        /// <summary>
        /// Reads the queue again; the selected entry stays selected when it is still there.
        /// </summary>
        public void RefreshQueue()
        {
            if (_documentManagerService == null)
                return;

            var selectedId = (_queue.SelectedItem as DTemporaryScan)?.TemporaryScanId;
            List<DTemporaryScan> entries = _documentManagerService.GetDocumentQueue(QueueId) ?? new List<DTemporaryScan>();
            _queue.ItemsSource = entries.OrderBy(e => e.SortOrderId).ToList();
            _queue.SelectedItem = entries.FirstOrDefault(e => e.TemporaryScanId == selectedId);
        }

        /// <summary>
        /// Lets the user choose a file and has the scan program put it into the queue. Returns
        /// false when no file was chosen.
        /// </summary>
        public bool DoLoadDocumentFromFile(int iMode)
        {
            var dialog = new OpenFileDialog { CheckFileExists = true, Multiselect = false };
            if (dialog.ShowDialog() != true)
                return false;

            var sortId = (_queue.ItemsSource as IEnumerable<DTemporaryScan>)?.Select(e => e.SortOrderId).DefaultIfEmpty(0).Max() + 1 ?? 1;
            RefreshWhenDone(ScanProcessHelper.DoFromFileAsync(DocumentManagerConnector.ConnStr, dialog.FileName, sortId, QueueId, AliveId(), false));
            return true;
        }

        /// <summary>
        /// Scans into the queue with the default scanner; iMode 0 scans normally, 1 dark, 2 light,
        /// each with its brightness offset.
        /// </summary>
        public bool DoScan(int iMode)
        {
            int helligkeit = iMode == ScanConsts.SCAN_DUNKEL ? ScanConsts.HelligkeitOffsetDark
                             : iMode == ScanConsts.SCAN_HELL ? ScanConsts.HelligkeitOffsetLight
                             : ScanConsts.HelligkeitOffset;
            RefreshWhenDone(ScanProcessHelper.DoBelegScanAsync(DocumentManagerConnector.ConnStr, QueueId, AliveId(), DocumentConsts.DefaultScanner, iMode, (int)DocumentConsts.Rotate, helligkeit));
            return true;
        }

        public object GetQueueSelectedItem() => _queue.SelectedItem;

        public void SetQueueSelectedItem(object item)
        {
            _queue.SelectedItem = item;
        }

        /// <summary>
        /// The recognised texts of the selected queue entry (type, SV, prescription and
        /// vignette numbers); empty without a selection.
        /// </summary>
        public string GetDocumentSelectedText()
        {
            if (!(_queue.SelectedItem is DTemporaryScan scan))
                return "";
            return string.Join(" ", new[] { scan.Typ, scan.SVNummer, scan.RezeptNummer, scan.VignetteNummer }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        private static long AliveId() => DocumentManager.ClientAliveSystem_GetId_ForScan() ?? 0;

        private void RefreshWhenDone(Task<ScanExitCode> scan)
        {
            scan.ContinueWith(_ => Dispatcher.BeginInvoke(new Action(RefreshQueue)));
        }
    }
}
