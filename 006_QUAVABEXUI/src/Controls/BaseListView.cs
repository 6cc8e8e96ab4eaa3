/*
 * A ListView that takes over parts of the mouse and keyboard handling. Mouse-down on an item is
 * swallowed unless it hits a Button or a TextBlock tagged TEXTBLOCK_WHICH_SHOULD_BE_A_BUTTON_TAG.
 * Mouse-up then selects the clicked item itself and raises Click on Buttons by hand.
 * EnableSlowScroll opts in to one-line wheel scrolling and to arrow, page, Home and End keys
 * routed through DoNavigate. For paging, DoNavigate finds the first and last visible rows by hit
 * testing points inside the list. OnInitialized hooks each generated container so that a
 * double-click runs ItemDoubleClickedCommand on the selected item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using QUAVABEX.UI.Base.Views;

namespace QUAVABEX.UI.Controls
{
    public class BaseListView : ListView
    {
        /// <summary>
        /// Wenn die ListView und damit ein Button auf OnPreviewMouseDown gesetzt wird
        /// dann soll es nicht e.Handled gesetzt werden, wenn ein TextBlock mit diesem TAG gefunden wird.
        /// </summary>
        public const string TEXTBLOCK_WHICH_SHOULD_BE_A_BUTTON_TAG = "IsAButton";

        /// <summary>
        /// Defaults to null, and while it is null a double-click does nothing.
        /// </summary>
        public static readonly DependencyProperty ItemDoubleClickedCommandProperty = DependencyProperty.Register("ItemDoubleClickedCommand", typeof(ICommand), typeof(BaseListView), new PropertyMetadata(null));
        public ICommand ItemDoubleClickedCommand
        {
            get => (ICommand)GetValue(ItemDoubleClickedCommandProperty); set => SetValue(ItemDoubleClickedCommandProperty, value);
        }

        /// <summary>
        /// Set on mouse-down over a tagged TextBlock; OnMouseUp clears that block's local
        /// Foreground and resets the field.
        /// </summary>
        TextBlock _pressedTextBlock;

        public BaseListView()
        {
        }

        public void EnableSlowScroll()
        {
            PreviewMouseWheel += ListView_PreviewMouseWheel;
            BaseWindow.AddPreKeyDownHandler(this, BaseListView_PreviewKeyDown);
        }

        void BaseListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each handled key is marked Handled so ListView's own selection movement does not
            // also run.
            if (e.Key == System.Windows.Input.Key.Down)
            {
                DoNavigate(NavigationCommand.NavigateDown);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Next)
            {
                // I don't know why but when done with one event of the context menu with logging
                // instead of Delay this does not work
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { DoNavigate(NavigationCommand.NavigatePageDown); }));
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                DoNavigate(NavigationCommand.NavigateUp);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Prior)
            {
                DoNavigate(NavigationCommand.NavigatePageUp);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Home)
            {
                DoNavigate(NavigationCommand.NavigateFirst);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.End)
            {
                DoNavigate(NavigationCommand.NavigateLast);
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // The TextBlock is looked for in order: the hit element itself, then its first
            // TextBlock descendant, then its nearest TextBlock ancestor.
            TextBlock tb = e.OriginalSource as TextBlock;
            Button bt = null;
            if (e.OriginalSource is FrameworkElement fe)
            {
                if (tb == null)
                {
                    tb = fe.FindVisualChildren<TextBlock>().FirstOrDefault();
                }

                if (tb == null)
                {
                    tb = fe.FindVisualParent<TextBlock>();
                }

                bt = fe.FindVisualParent<Button>();
            }
            bool testButton = tb?.Tag?.ToString() == TEXTBLOCK_WHICH_SHOULD_BE_A_BUTTON_TAG;
            // Swallows presses on an item container, so the item does not select itself on
            // mouse-down, unless the TextBlock carries the button tag.
            if (ContainerFromElement(e.OriginalSource as DependencyObject) != null && !testButton)
            {
                e.Handled = true;
            }
            // Runs after the check above, so a press inside a Button always reaches the Button.
            if (bt != null)
            {
                e.Handled = false;
            }

            if (testButton)
            {
                _pressedTextBlock = tb;
            }

            base.OnPreviewMouseDown(e);

            if (!IsFocused)
            {
                Focus();
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            Button bt = null;
            // Raises Click only when the left button is reported pressed at the moment of this
            // mouse-up.
            bt = (e.OriginalSource as FrameworkElement).FindVisualParent<Button>();
            if (bt != null && e.LeftButton == MouseButtonState.Pressed)
            {
                RoutedEventArgs evt = new RoutedEventArgs(Button.ClickEvent, bt);
                bt.RaiseEvent(evt);
            }

            base.OnPreviewMouseUp(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The preview mouse-down was marked handled, so the item did not select itself;
                // selection happens here from the container's DataContext.
                var item = ContainerFromElement(e.OriginalSource as DependencyObject);
                if (item != null)
                {
                    if (item is FrameworkElement feEle && feEle is ListViewItem listView)
                    {
                        SelectedItem = listView.DataContext;
                    }
                }
            }

            if (_pressedTextBlock != null)
            {
                // Clearing the local value lets the block's Foreground fall back to its style or
                // inherited value.
                _pressedTextBlock.ClearValue(TextBlock.ForegroundProperty);
                _pressedTextBlock = null;
            }
        }

        public double GetScrollbarWidth()
        {
            // Takes the widest ScrollBar whose Width lies strictly between 0 and 50; unset widths
            // (NaN) fail the test, and Max throws if no bar qualifies.
            return GetScrollViewer().FindVisualChildren<ScrollBar>().Where(n => n.Width > 0 && n.Width < 50).Max(n => n.Width);
        }

        void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sv = GetScrollViewer(true);
            if (sv != null)
            {
                // A standard notch of 120 gives 1, so one line per notch; 240 still scrolls one
                // line; deltas below 100 in size (for example 30) give 0 and do not scroll. The
                // event is always handled, so the default scrolling never runs.
                int t = e.Delta / 100;
                if (t < 0)
                {
                    sv.LineDown();
                }
                else if (t > 0)
                {
                    sv.LineUp();
                }
            }
            e.Handled = true;
        }

        public ScrollViewer GetScrollViewer(bool bThrowAssert = true)
        {
            return this.FindVisualChildEx<ScrollViewer>();
        }

        public void DoNavigate(NavigationCommand navigate)
        {
            ScrollViewer sv = GetScrollViewer(true);
            if (sv != null)
            {
                switch (navigate)
                {
                    case NavigationCommand.NavigateDown:
                        // Stops at the last item; it does not wrap around.
                        if (SelectedIndex + 1 < Items.Count)
                        {
                            SelectedIndex++;
                            ScrollIntoView(SelectedItem);
                        }

                        break;
                    case NavigationCommand.None:
                        break;
                    // Scrolls to the top first, then selects index 0 only if the list has items.
                    case NavigationCommand.NavigateFirst:
                        sv.ScrollToHome();
                        if (Items.Count > 0)
                        {
                            SelectedIndex = 0;
                        }

                        break;
                    case NavigationCommand.NavigateLast:
                        sv.ScrollToEnd();
                        sv.ScrollToEnd();
                        if (Items.Count > 0)
                        {
                            SelectedIndex = Items.Count - 1;
                        }

                        break;
                    case NavigationCommand.NavigatePageDown:
                        // First press: if the selection is above the last visible row, only the
                        // selection moves there, for example from 5 to 18, with no scrolling.
                        int lastVisibleIndex = GetLastVisibleIndex(sv);
                        if (lastVisibleIndex != -1)
                        {
                            if (SelectedIndex < lastVisibleIndex)
                            {
                                if (SelectedIndex == lastVisibleIndex)
                                {
                                    break;
                                }
                                SelectedIndex = lastVisibleIndex;
                                break;
                            }
                        }

                        // Otherwise the list scrolls a page, steps back two lines unless it is at
                        // the bottom, and selects the new last visible row; UpdateLayout makes the
                        // hit tests see the new offset.
                        sv.PageDown();
                        sv.UpdateLayout();
                        if (sv.VerticalOffset != sv.ScrollableHeight)
                        {
                            sv.LineUp();
                            sv.LineUp();
                        }

                        sv.UpdateLayout();
                        SelectedIndex = GetLastVisibleIndex(sv);

                        break;
                    case NavigationCommand.NavigatePageUp:
                        // Any selection other than the first visible row, above or below it, first
                        // jumps to that row; only a second press scrolls up a page.
                        int firstVisibleIndex = GetFirstVisibleIndex(sv);
                        if (firstVisibleIndex != -1)
                        {
                            if (SelectedIndex != firstVisibleIndex)
                            {
                                if (SelectedIndex == firstVisibleIndex)
                                {
                                    break;
                                }
                                SelectedIndex = firstVisibleIndex;
                                break;
                            }
                        }

                        // Mirrors page-down: scroll up a page, step forward two lines unless at
                        // the top, then select the new first visible row.
                        sv.PageUp();
                        sv.UpdateLayout();
                        if (sv.VerticalOffset != 0)
                        {
                            sv.LineDown();
                            sv.LineDown();
                        }

                        sv.UpdateLayout();
                        SelectedIndex = GetFirstVisibleIndex(sv);

                        break;
                    case NavigationCommand.NavigateUp:
                        if (SelectedIndex > 0)
                        {
                            SelectedIndex--;
                            ScrollIntoView(SelectedItem);
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the index of the last visible item, or -1 if unknown.
        /// </summary>
        int GetLastVisibleIndex(ScrollViewer sv)
        {
            // Probes from 10 above the height of the tallest ScrollBar upward over 55 points, in
            // ListView coordinates; with a 400-high bar that is y from 390 up to 336.
            ListViewItem item = GetListViewItem(sv, new Point(10, GetHorizontalScrollbarHeight(sv) - 10), -55);
            if (item != null)
            {
                int index = ItemContainerGenerator.IndexFromContainer(item);

                // Steps back one row, except for the first and the final item.
                if (index > 0 && index < Items.Count - 1)
                {
                    index--;
                }

                return index;
            }

            // von unten kommend und nachpageup, kommt man so noch halbwegs auf den ersten Eintrag ???
            return Items.Count - 1;
        }

        /// <summary>
        /// A positive ColumnHeaderHeight h probes y from atPoint.Y - h to atPoint.Y - 1 downward; a
        /// negative one probes from atPoint.Y upward over |h| points. Each probe recurses with 0,
        /// which means a single hit test, and the first row found wins before a final test at
        /// atPoint.
        /// </summary>
        ListViewItem GetListViewItem(ScrollViewer sv, Point atPoint, double ColumnHeaderHeight = 0)
        {
            if (ColumnHeaderHeight > 0)
            {
                ListViewItem lvi = null;
                for (double d = 0; d < ColumnHeaderHeight; d++)
                {
                    lvi = GetListViewItem(sv, new Point(atPoint.X, atPoint.Y - ColumnHeaderHeight + d), 0);
                    if (lvi != null) { return lvi; }
                }
            }
            else if (ColumnHeaderHeight < 0)
            {
                ColumnHeaderHeight = Math.Abs(ColumnHeaderHeight);
                ListViewItem lvi = null;
                for (double d = 0; d < ColumnHeaderHeight; d++)
                {
                    lvi = GetListViewItem(sv, new Point(atPoint.X, atPoint.Y - d), 0);
                    if (lvi != null) { return lvi; }
                }
            }

            var element = (DependencyObject)InputHitTest(atPoint);
            var lviRetn = element.FindVisualParent<ListViewItem>();
            if (lviRetn == null)
            {
                // If the hit lands on the ScrollViewer itself, the test is repeated on that
                // ScrollViewer at the same point.
                if (element is ScrollViewer scrollViewer)
                {
                    element = scrollViewer.InputHitTest(atPoint) as DependencyObject;
                    lviRetn = element.FindVisualParent<ListViewItem>();
                }
            }

            return lviRetn;
        }

        int GetFirstVisibleIndex(ScrollViewer sv)
        {
            // Uses the smallest GridViewColumnHeader height between 0 and 50; Min throws when no
            // such header exists.
            double columnHeaderheight = sv.FindVisualChildren<GridViewColumnHeader>().Where(n => n.ActualHeight > 0 && n.ActualHeight < 50).Min(n => n.ActualHeight);

            // With a 25-high header this probes y from 10 to 34, and then 35.
            ListViewItem item = GetListViewItem(sv, new Point(10, 10 + columnHeaderheight), columnHeaderheight);
            if (item != null)
            {
                int index = ItemContainerGenerator.IndexFromContainer(item);
                // Steps forward one row, except for index 0 and the final item.
                if (index < Items.Count - 1 && index != 0)
                {
                    index++;
                }

                return index;
            }

            return 0;
        }

        static double GetHorizontalScrollbarHeight(ScrollViewer sv)
        {
            // Returns the greatest ActualHeight among the ScrollBars that have one, or 0 when none
            // is laid out.
            var lst = sv.FindVisualChildren<ScrollBar>().Where(n => n.ActualHeight > 0).ToList();
            if (lst.Count == 0)
            {
                return 0;
            }

            return lst.Max(n => n.ActualHeight);
        }

        void BaseListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Executes with SelectedItem, not the item under the cursor, and marks the event
            // handled only when the command actually ran.
            if (ItemDoubleClickedCommand != null)
            {
                if (SelectedItem != null)
                {
                    if (ItemDoubleClickedCommand.CanExecute(SelectedItem))
                    {
                        ItemDoubleClickedCommand.Execute(SelectedItem);
                        e.Handled = true;
                    }
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // StatusChanged fires repeatedly; each time containers are ready, every realized
            // container is hooked, and removing before adding keeps an already-hooked container
            // from getting a second handler. Items without a container get none.
            ItemContainerGenerator.StatusChanged += (s, args) =>
            {
                if (ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    return;
                }

                foreach (var o in ItemContainerGenerator.Items)
                {
                    Control c = ItemContainerGenerator.ContainerFromItem(o) as Control;
                    if (c != null)
                    {
                        c.PreviewMouseDoubleClick -= BaseListView_PreviewMouseDoubleClick;
                        c.PreviewMouseDoubleClick += BaseListView_PreviewMouseDoubleClick;
                    }
                }
            };
        }
    }
}
