/*
 * Code-behind of the move-to-supplier dialog. It limits which archive-tree nodes are enabled. On
 * first load it places and sizes the hosting window between the main window's document area and
 * its ribbon. It also hides empty header and footer rows.
 */
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.MainWindow;
using System.Windows;
using System;
using Xceed.Wpf.Toolkit.Core.Utilities;
using QUAVABEX.UI;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public partial class VerschiebenZuLieferantView : BaseUserControl {

        public VerschiebenZuLieferantView() {
            InitializeComponent();
            // Nodes the tree's own EnableOnlyRekoLiefNodes predicate rejects stay disabled, so
            // they can't be chosen as target.
            ArchiveTree.IsItemEnabledPredicate = ArchiveTree.EnableOnlyRekoLiefNodes;

            Loaded += VerschiebenZuLieferantView_Loaded;
        }

        private void VerschiebenZuLieferantView_Loaded(object sender, RoutedEventArgs e) {
            // Unsubscribing makes the placement run only once, even if Loaded fires again after
            // the view is re-attached.
            Loaded -= VerschiebenZuLieferantView_Loaded;
            // Everything below, including hiding header and footer, is skipped unless the view is
            // the direct content of a window that has an owner window.
            if (Parent is Window w && w.Owner is Window parentWindow) {
                Action zoomAndMove = () => {
                    if (parentWindow is HDMainWindowView v) {
                        var docControl = VisualTreeHelperEx.FindDescendantByType<DocAndQueue>(v);
                        var ribbon = VisualTreeHelperEx.FindDescendantByType<RibbonBase>(v);
                        if (docControl != null && ribbon != null) {
                            var docTopLeft = docControl.PointToScreenWithoutScaling(new Point(0, 0));
                            w.Left = docTopLeft.X - 6;
                            w.Top = docTopLeft.Y - 10;
                            w.Width = 525 * v.ZoomService.ZoomFactor;
                            var ribbonTopLeft = ribbon.PointToScreenWithoutScaling(new Point(0, 0));
                            // The height runs from the dialog's top down to the ribbon's top edge,
                            // so the dialog never covers the ribbon.
                            w.Height = ribbonTopLeft.Y - w.Top;

                            var hdMainTopLeft = v.PointToScreenWithoutScaling(new Point(0, 0));
                            // Worked example: main window right edge at 1900 and dialog right edge
                            // at 1950 gives overflow -50, so Left moves 58 to the left, leaving an
                            // 8-pixel gap.
                            var overflow = (hdMainTopLeft.X + v.ActualWidth) - (w.Left + w.Width);
                            if (overflow < 0) {
                                w.Left += overflow - 8;
                            }
                        }
                    }
                };
                zoomAndMove();

                // Checked once at load, so text set later will not make a collapsed row visible
                // again.
                if (HeaderTextBlock.Text == String.Empty) {
                    HeaderGrid.Visibility = Visibility.Collapsed;
                }
                if (FooterTextBlock.Text == String.Empty) {
                    FooterGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
