/*
 * Restyles the scroll bars under a WPF element with compact styles looked up by resource key, and
 * can hide a ScrollViewer's horizontal bar. ApplySmallScrollBars styles each ScrollBar it finds by
 * orientation, then hooks the element's ScrollViewer so each ScrollChanged reruns the same styling
 * on that viewer with the same border choice.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QUAVABEX.UI.Controls
{
    public static class ScrollHelper
    {
        public static void HideHorizontalScrollBars(FrameworkElement control)
        {
            var scrollViewer = control.FindVisualChild<ScrollViewer>();
            // Hidden hides the bar but still lets content scroll sideways; without a ScrollViewer
            // nothing changes.
            if (scrollViewer != null) scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        public static void ApplySmallScrollBars(FrameworkElement control, bool bNoBorder = false)
        {
            // FindResource throws if either key is missing from the element's resource scope.
            var scrollStyleH = (Style)control.FindResource(bNoBorder ? "DALTATRO2SmallScrollBarStyleHNoBorder" : "DALTATRO2SmallScrollBarStyleH");
            var scrollStyleV = (Style)control.FindResource(bNoBorder ? "DALTATRO2SmallScrollBarStyleVNoBorder" : "DALTATRO2SmallScrollBarStyleV");
            foreach (var scrollBar in control.FindVisualChildren<ScrollBar>().ToList())
                if (scrollBar.Orientation == Orientation.Vertical)
                {
                    // Assigning only on difference lets reruns from ScrollChanged skip bars
                    // already styled.
                    if (scrollBar.Style != scrollStyleV) scrollBar.Style = scrollStyleV;
                }
                else if (scrollBar.Style != scrollStyleH) scrollBar.Style = scrollStyleH;

            var sv = control.FindVisualChild<ScrollViewer>();
            if (sv != null)
            {
                if (bNoBorder)
                {
                    // Removing before adding keeps one handler per viewer, however often this
                    // runs.
                    sv.ScrollChanged -= ScrollViewer_ScrollChanged_NoBorder;
                    sv.ScrollChanged += ScrollViewer_ScrollChanged_NoBorder;
                }
                else
                {
                    sv.ScrollChanged -= ScrollViewer_ScrollChanged_Border;
                    sv.ScrollChanged += ScrollViewer_ScrollChanged_Border;
                }
            }
        }

        private static void ScrollViewer_ScrollChanged_NoBorder(object sender, ScrollChangedEventArgs e)
        {
            // sender is the ScrollViewer, so bars inside it are restyled whenever it scrolls or
            // its extent or viewport changes.
            ApplySmallScrollBars(sender as FrameworkElement, true);
        }

        private static void ScrollViewer_ScrollChanged_Border(object sender, ScrollChangedEventArgs e)
        {
            ApplySmallScrollBars(sender as FrameworkElement, false);
        }
    }
}
