/*
 * Scales a context menu by a shared static zoom factor each time it opens, building a new
 * ScaleTransform only when the factor has changed or none is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElroZo.UI
{
    public class TContextMenu : ContextMenu
    {
        public static double ZoomFactor { get; set; }

        public override void OnApplyTemplate()
        {
            Opened += TContextMenu_Opened;
        }
        private double OldZoom = 1;
        private void TContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            e.Handled = false;
            // On first open the LayoutTransform is not yet a ScaleTransform, so one is built even
            // when ZoomFactor equals the initial 1.
            if (OldZoom != ZoomFactor || !(LayoutTransform is ScaleTransform))
            {
                LayoutTransform = new ScaleTransform(ZoomFactor, ZoomFactor, 0, 0);
            
                OldZoom = ZoomFactor;
            }
        }
    }
}
