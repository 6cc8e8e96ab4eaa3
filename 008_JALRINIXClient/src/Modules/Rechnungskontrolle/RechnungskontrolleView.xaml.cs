/*
 * A WPF view for invoice control that wires the archive tree, the colour theme and the layout
 * width to its view model and Prism regions. The constructor limits which tree nodes are enabled.
 * Initialize applies the locally stored theme, computes the navigation bar width and, once the
 * control is loaded, navigates six review regions to their views. The width is computed again
 * whenever the tree is opened, pinned or resized by the splitter. Quick-select buttons hand their
 * node to the view model as the active supplier.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.Threading;
using QUAVABEX.UI;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Services;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.UI.Base.Views;
using Prism.Regions;

#nullable disable warnings

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary> View für Rechnungskontrolle. </summary>
    public partial class RechnungskontrolleView : BaseUserControl
    {
        /// <summary>
        /// Defaults to 0.0 until RecalculateNavigationBarWidth first runs in Initialize.
        /// </summary>
        public static readonly DependencyProperty NavigationBarWidthProperty =
            DependencyProperty.Register(nameof(NavigationBarWidth), typeof(double), typeof(RechnungskontrolleView), new PropertyMetadata(0.0));

        private readonly ILocalSettingsService _localSettingsService;

        /// <summary>
        /// Yields null when ViewModel is not a RechnungskontrolleViewModel.
        /// </summary>
        private RechnungskontrolleViewModel ViewModelTyped => ViewModel as RechnungskontrolleViewModel;

        /// <inheritdoc/>
        public RechnungskontrolleView(ILocalSettingsService localSettingsService)
        {
            InitializeComponent();
            // Only nodes accepted by EnableOnlyRekoLiefNodes can be selected in this tree.
            ArchiveTree.IsItemEnabledPredicate = ArchiveTree.EnableOnlyRekoLiefNodes;
            _localSettingsService = localSettingsService;
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();
            // Writes the theme brushes into the application-wide resources before the view is
            // shown.
            ApplyTheme(_localSettingsService.LoadArbeitsplatzEinstellungen());
            RecalculateNavigationBarWidth();

            // The handler is never removed, so region navigation runs again each time the control
            // raises Loaded.
            Loaded += (_, __) =>
            {
                // The region manager is read once here and captured by the dispatcher callback
                // below.
                var rm = base.RegionManager;
                // The navigation task is not awaited; it is passed to FireAndLogException together
                // with the UI logger and an error message.
                TaskTools.FireAndLogException(
                    Dispatcher.InvokeAsync(
                        () =>
                        {
                            // Send priority places this callback ahead of other queued dispatcher
                            // work.
                            rm.Regions["AlphascheinReviewRegion"].NavigationService.RequestNavigate("AlphascheinView");
                            rm.Regions["TageslieferscheinReviewRegion"].NavigationService.RequestNavigate("TageslieferscheinView");
                            rm.Regions["GutschriftReviewRegion"].NavigationService.RequestNavigate("GutschriftView");
                            rm.Regions["LastschriftReviewRegion"].NavigationService.RequestNavigate("GutschriftView");
                            rm.Regions["RechnungReviewRegion"].NavigationService.RequestNavigate("RechnungView");
                            rm.Regions["EvidenzReviewRegion"].NavigationService.RequestNavigate("EvidenzReviewView");
                            return Task.CompletedTask;
                        },
                        DispatcherPriority.Send)
                        .Task
                        .Unwrap(),
                    BDSUILog.Logger,
                    $"{nameof(RechnungskontrolleView)} fehler beim Navigieren zu den Views der Tabs.");
            };
        }

        /// <summary> Breite der Navigationsleiste + des Baumes (wenn dieser sichtbar ist). </summary>
        public double NavigationBarWidth
        {
            get => (double)GetValue(NavigationBarWidthProperty);
            set => SetValue(NavigationBarWidthProperty, value);
        }

        /// <summary>
        /// Berechnet <see cref="NavigationBarWidth"/> neu.
        /// </summary>
        private void RecalculateNavigationBarWidth()
        {
            // Uses the numeric column widths; for example, a nav bar of 48 plus an open, pinned
            // tree of 250 gives 298, and 48 when the tree is not pinned.
            var w = ColNavBar.Width.Value;
            if (ArchiveTree.IsOpenAndPinned)
            {
                w += ColTree.Width.Value;
            }

            NavigationBarWidth = w;
        }

        private void ArchiveTree_OnIsOpenOrPinnedChanged(object sender, RoutedEventArgs e)
        {
            RecalculateNavigationBarWidth();
        }

        private void SchnellwahlItemButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Ignores clicks whose sender is not a Button or whose DataContext is not an
            // ArchiveNodeVM.
            if (!(sender is Button b && b.DataContext is ArchiveNodeVM vm))
            {
                return;
            }

            ViewModelTyped.RekoTreeActiveLieferant = vm;
        }

        /// <summary>
        /// A splitter drag can change the column widths, so the stored width is recomputed.
        /// </summary>
        private void GridSplitter_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            RecalculateNavigationBarWidth();
        }

        /// <summary>
        /// Swaps two shared brush keys in Application.Current.Resources, so every consumer that
        /// resolves them dynamically picks up the new colours.
        /// </summary>
        public static void ApplyTheme(EinstellungenLokalPoco poco)
        {
            switch (poco.RechnungskontrolleTheme)
            {
                case GuiThemeEnum.Light:
                    Application.Current.Resources["FreizugebenderBelegBrush"] = Application.Current.Resources["FreizugebenderBelegBrushLight"];
                    Application.Current.Resources["StreichenderBelegBrush"] = Application.Current.Resources["StreichenderBelegBrushLight"];
                    break;
                case GuiThemeEnum.Medium:
                    Application.Current.Resources["FreizugebenderBelegBrush"] = Application.Current.Resources["FreizugebenderBelegBrushMedium"];
                    Application.Current.Resources["StreichenderBelegBrush"] = Application.Current.Resources["StreichenderBelegBrushMedium"];
                    break;
                case GuiThemeEnum.Dark:
                    Application.Current.Resources["FreizugebenderBelegBrush"] = Application.Current.Resources["FreizugebenderBelegBrushDark"];
                    Application.Current.Resources["StreichenderBelegBrush"] = Application.Current.Resources["StreichenderBelegBrushDark"];
                    break;
                // Any other theme value falls back to the Light brushes.
                default:
                    Application.Current.Resources["FreizugebenderBelegBrush"] = Application.Current.Resources["FreizugebenderBelegBrushLight"];
                    Application.Current.Resources["StreichenderBelegBrush"] = Application.Current.Resources["StreichenderBelegBrushLight"];
                    break;
            }
        }

        private void ArchiveTree_OnPreviewKeyUpDown(object sender, KeyEventArgs e)
        {
            // While this view is not hit-test visible, key events from the archive tree are marked
            // handled so keyboard input cannot act on the tree.
            if (sender is ArchiveTree && !IsHitTestVisible)
            {
                e.Handled = true;
            }
        }
    }
}
