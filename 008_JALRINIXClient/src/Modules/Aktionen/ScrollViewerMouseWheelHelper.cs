using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Attached properties that let nested ScrollViewers hand wheel scrolling on to their parents.
    /// </summary>
    public static class ScrollViewerMouseWheelHelper
    {
        public static readonly DependencyProperty FixMouseWheelProperty = DependencyProperty.RegisterAttached("FixMouseWheel", typeof(bool), typeof(ScrollViewerMouseWheelHelper), new PropertyMetadata(OnFixMouseWheelChanged));
        public static readonly DependencyProperty FixMouseWheelAdvancedProperty = DependencyProperty.RegisterAttached("FixMouseWheelAdvanced", typeof(bool), typeof(ScrollViewerMouseWheelHelper), new PropertyMetadata(OnFixMouseWheelAdvancedChanged));

        public static bool GetFixMouseWheel(ScrollViewer scrollViewer)
        {
            // The getters unbox the result directly, so a null scrollViewer throws instead of
            // returning false.
            return (bool)scrollViewer?.GetValue(FixMouseWheelProperty);
        }

        public static void SetFixMouseWheel(ScrollViewer scrollViewer, bool value)
        {
            scrollViewer?.SetValue(FixMouseWheelProperty, value);
        }

        public static bool GetFixMouseWheelAdvanced(ScrollViewer scrollViewer)
        {
            return (bool)scrollViewer?.GetValue(FixMouseWheelAdvancedProperty);
        }

        public static void SetFixMouseWheelAdvanced(ScrollViewer scrollViewer, bool value)
        {
            scrollViewer?.SetValue(FixMouseWheelAdvancedProperty, value);
        }

        /// <summary>
        /// Marks every mouse wheel event, also already handled ones, as unhandled, so it keeps bubbling to the parent.
        /// TIP: You can raise it with code:
        /// ((DependencyObject)element).RaiseEvent(new MouseWheelEventArgs(Mouse.PrimaryDevice, Environment.TickCount, e.Delta) { RoutedEvent = ScrollViewer.MouseWheelEvent, });
        /// </summary>
        private static void OnFixMouseWheelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScrollViewer)?.AddHandler(ScrollViewer.MouseWheelEvent,
                    new RoutedEventHandler((sender, args) =>
                    {
                        // The handler is registered with handledEventsToo = true, so it also runs
                        // after the inner ScrollViewer has consumed the event. It is added on
                        // every value change, including a change to false, and is never removed.
                        args.Handled = false;
                    })
                  , true);
        }

        /// <summary>
        /// Captures mouse wheel event from scroll viewer only if it is hit top or bottom and passes to the parent.
        /// Purpose of this is to prevent scroll event "captured" by inner scroll viewer in case parent not scrolled to the end of outer scroll viewer.
        /// </summary>
        private static void OnFixMouseWheelAdvancedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            if (scrollViewer == null)
                return;

            // Runs in the preview phase, before the inner ScrollViewer scrolls, so the boundary
            // check sees the offset before this wheel step.
            scrollViewer.PreviewMouseWheel +=
                (s2, e2) =>
                {
                    // bubble event
                    var parent = (scrollViewer.Parent as UIElement);
                    // Positive Delta means wheel up.
                    var shouldPassScrollToParent = HitTopOrBottom(e2.Delta, scrollViewer);

                    if (parent == null || !shouldPassScrollToParent)
                        return;

                    var eventArg = Copy(e2);
                    // The original event is left unhandled as well, so the inner viewer still
                    // receives it. Only the logical Parent is used; a null parent, for example
                    // inside a template, stops the pass-on.
                    parent.RaiseEvent(eventArg);
                };
        }

        private static bool HitTopOrBottom(double delta, ScrollViewer scrollViewer)
        {
            var hitTop = scrollViewer.ContentVerticalOffset == 0;
            var deltaPositive = delta > 0;
            var hitTopAndScrollingUp = hitTop && deltaPositive;

            // Exact comparison of doubles: a fractional offset just short of ScrollableHeight does
            // not count as the bottom. When the content does not scroll, both values are 0, so the
            // viewer counts as top and bottom at once and every wheel event is passed on.
            var hitBottom = scrollViewer.ContentVerticalOffset == scrollViewer.ScrollableHeight;
            var deltaNegative = delta < 0;
            var hitBottomAndScrollingDown = hitBottom && deltaNegative;

            var shouldPassScrollToParent = hitTopAndScrollingUp || hitBottomAndScrollingDown;
            return shouldPassScrollToParent;
        }

        /// <summary>
        /// A new args object is needed because a routed event's args can not be raised a second
        /// time once routing has started. The copy uses the bubbling MouseWheelEvent so that parent
        /// ScrollViewers handle it.
        /// </summary>
        private static MouseWheelEventArgs Copy(MouseWheelEventArgs e) =>
            new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = e.Source,
            };
    }
}
