/*
 * Code-behind of the goods-receipt move dialog. On first load it places the hosting window over
 * the main window's document area and sizes it to reach the ribbon. It pulls the window back if it
 * runs past the main window's right edge. The two handlers below swallow key presses for the data
 * grid they are attached to.
 */
using QUAVABEX.UI.Base.Views;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.MainWindow;
using System.Windows;
using System;
using Xceed.Wpf.Toolkit.Core.Utilities;
using QUAVABEX.UI;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public partial class WareneingangVerschiebenView : BaseUserControl {

        public WareneingangVerschiebenView() {
            InitializeComponent();
            Loaded += WareneingangVerschiebenView_Loaded;
        }

        private void WareneingangVerschiebenView_Loaded(object sender, RoutedEventArgs e) {
            // Removed after the first run, so the placement is not repeated when Loaded fires
            // again.
            Loaded -= WareneingangVerschiebenView_Loaded;
            if (Parent is Window w && w.Owner is Window parentWindow) {
                Action zoomAndMove = () => {
                    if (parentWindow is HDMainWindowView v) {
                        var docControl = VisualTreeHelperEx.FindDescendantByType<DocAndQueue>(v);
                        var ribbon = VisualTreeHelperEx.FindDescendantByType<RibbonBase>(v);
                        if (docControl != null && ribbon != null) {
                            var docTopLeft = docControl.PointToScreenWithoutScaling(new Point(0, 0));
                            w.Left = docTopLeft.X - 6;
                            // Starts 52 pixels below the document area's top, unlike the supplier
                            // dialog, which sits 10 pixels above it.
                            w.Top = docTopLeft.Y + 52;
                            // At zoom factor 1.0 the width is 780. At 1.25 it is 975.
                            w.Width = 780 * v.ZoomService.ZoomFactor;
                            var ribbonTopLeft = ribbon.PointToScreenWithoutScaling(new Point(0, 0));
                            // The bottom edge lines up with the ribbon's top edge.
                            w.Height = ribbonTopLeft.Y - w.Top;

                            var hdMainTopLeft = v.PointToScreenWithoutScaling(new Point(0, 0));
                            var overflow = (hdMainTopLeft.X + v.ActualWidth) - (w.Left + w.Width);
                            if (overflow < 0) {
                                // The extra 8 pixels keep a small gap to the main window's right
                                // edge after shifting left.
                                w.Left += overflow - 8;
                            }
                        }
                    }
                };
                zoomAndMove();
            }
        }

        /// <summary>
        /// Preview events tunnel from the outside in, so marking them handled stops the grid and
        /// its cells from reacting to any key, such as arrows, Enter or typing.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Key-up is swallowed as well, so no key release reaches the grid either.
        /// </summary>
        private void DataGrid_PreviewKeyUp(object sender, KeyEventArgs e) {
            e.Handled = true;
        }
    }
}
