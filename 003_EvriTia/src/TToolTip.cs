/*
 * Tooltip scaled by one static ZoomFactor shared by all instances. The factor is read on every
 * opening, so a change shows next time.
 */
using QUAVABEX.UI;
using System.Windows;

namespace EvriTia
{
    public class TToolTip : System.Windows.Controls.ToolTip
    {
        public static double ZoomFactor { get; set; }

        public override void OnApplyTemplate()
        {
            Opened += TToolTip_Opened;
            base.OnApplyTemplate();
        }

        private void TToolTip_Opened(object sender, RoutedEventArgs e)
        {
            LayoutTransform = new System.Windows.Media.ScaleTransform(ZoomFactor, ZoomFactor);
        }
    }
}
