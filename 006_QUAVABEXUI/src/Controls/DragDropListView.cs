/*
 * Provides a generic base list view that lets the user reorder items by dragging them, but only
 * while ModeName equals DialogMode.Move. On the first Loaded it hooks preview drag and mouse
 * events on the list and replaces the item container style with one that adds per-item mouse,
 * stylus, drop and feedback handlers. A press records the start point, and a move past the system
 * drag distance hands the item's DataContext to DoDragDrop after the subclass builds its drag
 * visual. Drag enter, over and leave show the named indicators and popups in the hovered item's
 * template and autoscroll near the edges. A drop on another item finds both indices in Items and
 * calls Move.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;

namespace QUAVABEX.UI.Controls
{
    /// <summary>
    /// T must be a reference type because the drop handler reads the dragged data and the target
    /// DataContext with an "as T" cast, and either becomes null when it is not a T.
    /// </summary>
    public abstract class DragDropListView<T> : ListView where T : class, IEqualityKey
    {
        /// <summary>
        /// Defaults to Select; every handler that starts or accepts a move first compares this
        /// value with _moveModeName and does nothing when they differ.
        /// </summary>
        public static readonly DependencyProperty ModeNameProperty = DependencyProperty.Register("ModeName", typeof(DialogMode),
            typeof(DragDropListView<T>),
            new PropertyMetadata(DialogMode.Select));

        /// <summary>
        /// Set to false when DoDragDrop returns, whether the drag ended in a drop or was cancelled,
        /// and again after a successful drop.
        /// </summary>
        public static readonly DependencyProperty PopupStaysOpenProperty = DependencyProperty.Register("PopupStaysOpen", typeof(bool),
            typeof(DragDropListView<T>),
            new PropertyMetadata(false));

        /// <summary>
        /// Recorded on mouse or stylus press via GetPosition(null), so it is relative to the root
        /// element, the same frame the mouse-move handler uses for comparison.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Always DialogMode.Move once constructed; the value ModeName must match before any drag
        /// is started or a drop is accepted.
        /// </summary>
        private DialogMode _moveModeName;
        /// <summary>
        /// The container under the pointer when the drag started; drag enter and over skip it so an
        /// item never shows indicators or popups for a drop onto itself.
        /// </summary>
        private ListViewItem _draggedItem;
        /// <summary>
        /// Set by drag enter when the pointer is over an item other than the dragged one, and
        /// cleared by drag leave or a successful drop; the default Move does nothing while it is
        /// null.
        /// </summary>
        public ListViewItem _currentHoverItem;
        /// <summary>
        /// Updated on every drag over an item with both indicators: true when the pointer is in the
        /// left half of that item, false otherwise.
        /// </summary>
        public bool _insertBefore;
        /// <summary>
        /// A borderless, transparent, topmost window that takes no input, created on the first
        /// Loaded; a successful drop hides it.
        /// </summary>
        public Window _dragdropWindow;

        public DragDropListView()
        {
            _moveModeName = DialogMode.Move;
            // Wiring is deferred to Loaded so the container style can be based on whatever
            // ItemContainerStyle XAML has set by then.
            Loaded += ListView_Loaded;
        }

        // Properties

        public DialogMode ModeName
        {
            get => (DialogMode) GetValue(ModeNameProperty);
            set => SetValue(ModeNameProperty, value);
        }

        public bool PopupStaysOpen
        {
            get => (bool) GetValue(PopupStaysOpenProperty);
            set => SetValue(PopupStaysOpenProperty, value);
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time, so the starting element itself is never
        /// tested; returns null once the root is passed without a match.
        /// </summary>
        private P FindVisualParent<P>(DependencyObject child) where P : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            if (parentObject is P parent)
                return parent;

            return FindVisualParent<P>(parentObject);
        }

        /// <summary>
        /// Depth-first search in child order: each child is tested before its own subtree, and the
        /// first match found anywhere is returned, or null if the subtree has none.
        /// </summary>
        private P FindVisualChild<P>(DependencyObject obj) where P : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is P) return (P) child;

                var childOfChild = FindVisualChild<P>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        /// <summary>
        /// Wiring happens on Loaded rather than in the constructor, so the container style can
        /// build on whatever ItemContainerStyle was set in XAML. It runs only on the first Loaded;
        /// a later Loaded, for example after re-parenting, does not repeat it.
        /// </summary>
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ListView_Loaded;
            PreviewMouseMove += ListView_PreviewMouseMove;
            PreviewDragEnter += ListView_PreviewDragEnter;
            PreviewDragLeave += ListView_PreviewDragLeave;
            PreviewDragOver += ListView_PreviewDragOver;

            // BasedOn keeps the XAML container style, and AllowDrop on each container lets drag
            // events such as PreviewDrop be raised on the item the pointer is over.
            var style = new Style(typeof(ListViewItem));
            style.BasedOn = ItemContainerStyle;
            style.Setters.Add(new Setter(AllowDropProperty, true));
            style.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            style.Setters.Add(new Setter(VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // EventSetters attach these handlers to every container the style is applied to,
            // including containers generated later.
            style.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(ListViewItem_PreviewMouseLeftButtonDown)));
            style.Setters.Add(new EventSetter(PreviewStylusDownEvent,
                new StylusDownEventHandler(ListViewItem_PreviewStylusButtonDown)));
            style.Setters.Add(new EventSetter(PreviewDropEvent,
                new DragEventHandler(ListViewItem_PreviewDrop)));
            style.Setters.Add(new EventSetter(PreviewGiveFeedbackEvent,
                new GiveFeedbackEventHandler(ListViewItem_OnPreviewGiveFeedback)));

            ItemContainerStyle = style;

            // Create drag drop window
            _dragdropWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                AllowDrop = false,
                Background = null,
                IsHitTestVisible = false,
                Focusable = false,
                IsEnabled = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false
            };

            ScrollHelper.ApplySmallScrollBars(this, true);
        }

        /// <summary>
        /// Pen input records the start point in the same way as a mouse press, and the event is
        /// marked handled.
        /// </summary>
        private void ListViewItem_PreviewStylusButtonDown(object sender, StylusEventArgs e)
        {
            if (ModeName != _moveModeName)
                return;
            _dragStartPoint = e.GetPosition(null);
            e.Handled = true;
        }

        /// <summary>
        /// Only the start point is recorded and the event stays unhandled, so a plain click still
        /// selects the item.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ModeName != _moveModeName)
                return;
            _dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Starts a drag once the left button is down and the pointer has moved more than the
        /// system minimum from the recorded start on either axis. For example, with a threshold of
        /// 4 on each axis, moving 3 right and 6 down passes on Y and starts the drag.
        /// </summary>
        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (ModeName != _moveModeName)
                return;

            var mousePos = e.GetPosition(null);
            var diff = _dragStartPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // OriginalSource is the element actually hit, so a drag beginning over empty
                    // list space finds no container and does not start.
                    var listViewItem = FindVisualParent<ListViewItem>((DependencyObject) e.OriginalSource);

                    if (listViewItem != null)
                    {
                        _draggedItem = listViewItem;
                        //Drag will begin.
                        var templateContent = listViewItem;
                        var dataIndex = Convert.ToInt32(templateContent.Tag);

                        // Create representative for moving item
                        CreateDragDropWindow(templateContent);
                        // The subclass's QueryContinueDrag handler is attached to the dragged
                        // container before the drag loop starts, so it runs while the drag is in
                        // progress.
                        DragDrop.AddQueryContinueDragHandler(templateContent, DragContinueHandler);

                        // DoDragDrop returns only after the drag ends. The payload is the item's
                        // DataContext, which the drop handler reads back with GetData(typeof(T)).
                        DragDrop.DoDragDrop(listViewItem, listViewItem.DataContext, DragDropEffects.Move);
                        PopupStaysOpen = false;
                    }
                }
        }

        private void ListView_PreviewDragOver(object sender, DragEventArgs e)
        {
            // update the drop indicators if another item is hit
            var pos = e.GetPosition(this);
            // Hit testing resolves the item under the pointer; a position over empty space or the
            // dragged item itself changes no indicators.
            var listViewItem = GetItemAt(this, pos);

            if (listViewItem != null && listViewItem != _draggedItem)
            {
                // The item's data template must contain DropIndicator elements named
                // DropIndicatorLeft and DropIndicatorRight; if FindName finds either missing,
                // indicators and _insertBefore stay unchanged.
                var contentPresenter = FindVisualChild<ContentPresenter>(listViewItem);
                var dataTemplate = contentPresenter.ContentTemplate;
                var dropIndicatorLeft = (DropIndicator) dataTemplate.FindName("DropIndicatorLeft", contentPresenter);
                var dropIndicatorRight = (DropIndicator) dataTemplate.FindName("DropIndicatorRight", contentPresenter);

                if (dropIndicatorLeft != null && dropIndicatorRight != null)
                {
                    var itemCenterPos = e.GetPosition(listViewItem);

                    // The item is split at half its width. For example, with ActualWidth 100, X =
                    // 30 shows the left indicator and sets _insertBefore true, while X = 70 shows
                    // the right one and sets it false.
                    if (itemCenterPos.X < listViewItem.ActualWidth / 2)
                    {
                        dropIndicatorRight.Visibility = Visibility.Collapsed;
                        dropIndicatorLeft.Visibility = Visibility.Visible;
                        _insertBefore = true;
                    }
                    else
                    {
                        dropIndicatorLeft.Visibility = Visibility.Collapsed;
                        dropIndicatorRight.Visibility = Visibility.Visible;
                        _insertBefore = false;
                    }
                }
            }

            // autoscroll
            var listView = sender as ListView;
            var scrollViewer = FindVisualChild<ScrollViewer>(this);
            var mousePos = e.GetPosition(listView);

            // Within 30 units of the top or bottom edge, each DragOver event scrolls 10 units. For
            // example, with ActualHeight 400, Y = 385 is beyond 370 and scrolls down by 10.
            var scrollMargin = 30.0;
            var offset = 10.0;

            if (mousePos.Y < scrollMargin)
            {
                // Vertical scroll up                
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
            }
            else if (mousePos.Y > listView.ActualHeight - scrollMargin)
            {
                // Vertical scroll down
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ListView_PreviewDragEnter(object sender, DragEventArgs e)
        {
            var pos = e.GetPosition(this);
            // The hover item is recorded only here, on enter, and not on drag over; an item
            // without both named popups is still recorded as the hover item.
            var listViewItem = GetItemAt(this, pos);

            if (listViewItem != null && listViewItem != _draggedItem)
            {
                // show popups
                var contentPresenter = FindVisualChild<ContentPresenter>(listViewItem);
                var dataTemplate = contentPresenter.ContentTemplate;
                var popupLeft = (Popup) dataTemplate.FindName("DropIndicatorLeftPopup", contentPresenter);
                var popupRight = (Popup) dataTemplate.FindName("DropIndicatorRightPopup", contentPresenter);

                if (popupLeft != null && popupRight != null)
                {
                    popupLeft.IsOpen = true;
                    popupRight.IsOpen = true;
                }


                _currentHoverItem = listViewItem;
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ListView_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // hide popups
            if (_currentHoverItem == null)
                return;

            var contentPresenter = FindVisualChild<ContentPresenter>(_currentHoverItem);
            var dataTemplate = contentPresenter.ContentTemplate;
            var popupLeft = (Popup) dataTemplate.FindName("DropIndicatorLeftPopup", contentPresenter);
            var popupRight = (Popup) dataTemplate.FindName("DropIndicatorRightPopup", contentPresenter);

            if (popupLeft != null && popupRight != null)
            {
                popupLeft.IsOpen = false;
                popupRight.IsOpen = false;
            }

            _currentHoverItem = null;
        }

        /// <summary>
        /// Hit tests at a position relative to the list and climbs visual parents until a
        /// ListViewItem is found. Returns null when nothing is hit or the hit element has no item
        /// container above it.
        /// </summary>
        public static ListViewItem GetItemAt(ListView listView, Point clientRelativePosition)
        {
            DependencyObject dependencyObject = listView.InputHitTest(clientRelativePosition) as DependencyObject;

            while (dependencyObject != null)
            {
                if (dependencyObject is ListViewItem)
                    break;

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject
                );
            }

            return (ListViewItem) dependencyObject;
        }

        /// <summary>
        /// Called with the dragged container just before DoDragDrop to build the drag
        /// representation.
        /// </summary>
        public abstract void CreateDragDropWindow(Visual dragElement);

        /// <summary>
        /// Attached to the dragged container as its QueryContinueDrag handler when a drag starts.
        /// </summary>
        public abstract void DragContinueHandler(object sender, QueryContinueDragEventArgs e);

        /// <summary>
        /// Attached to every item container through the EventSetter added on Loaded.
        /// </summary>
        public abstract void ListViewItem_OnPreviewGiveFeedback(object sender, GiveFeedbackEventArgs e);

        /// <summary>
        /// Accepts a drop only in move mode and only when the sender is an item container.
        /// </summary>
        private void ListViewItem_PreviewDrop(object sender, DragEventArgs e)
        {
            if (ModeName != _moveModeName || !(sender is ListViewItem))
                return;

            var sourceItem = e.Data.GetData(typeof(T)) as T;
            var targetItem = ((ListViewItem) sender).DataContext as T;

            // IndexOf gives -1 for an item that is not in Items, including a null from a failed
            // cast. Dropping an item onto itself gives equal indices, so neither case moves
            // anything. For example, dragging index 4 onto index 1 calls Move(item, 4, 1).
            var sourceIndex = Items.IndexOf(sourceItem);
            var targetIndex = Items.IndexOf(targetItem);

            if (sourceIndex != -1 && sourceIndex != targetIndex)
            {
                Move(sourceItem, sourceIndex, targetIndex);

                // After the move, stylus capture is released and the container that received the
                // drop is selected.
                ReleaseStylusCapture();
                ((ListViewItem) sender).IsSelected = true;


                // close popups und _currentHoverItem

                if (_currentHoverItem != null)
                {
                    var contentPresenter = FindVisualChild<ContentPresenter>(_currentHoverItem);
                    var dataTemplate = contentPresenter.ContentTemplate;
                    var popupLeft = (Popup) dataTemplate.FindName("DropIndicatorLeftPopup", contentPresenter);
                    var popupRight = (Popup) dataTemplate.FindName("DropIndicatorRightPopup", contentPresenter);

                    if (popupLeft != null && popupRight != null)
                    {
                        popupLeft.IsOpen = false;
                        popupRight.IsOpen = false;
                    }

                    _currentHoverItem = null;
                }

                PopupStaysOpen = false;

                // close dragdrop window
                _dragdropWindow.Hide();
            }
        }


        /// <summary>
        /// Forwards only the two indices to ItemsSource when it implements IMovableCollection and a
        /// hover item is recorded; otherwise nothing moves. Subclasses can override this to handle
        /// the move another way.
        /// </summary>
        public virtual void Move(object source, int sourceIndex, int targetIndex)
        {
            if (ItemsSource is IMovableCollection src && _currentHoverItem != null)
                src.Move(sourceIndex, targetIndex);
        }
    }
}
