/*
 * A ListBox that can draw a red guide line marking where a moved item would be inserted, with
 * helpers to find item containers by index or by hit-test point. Callers place the line with
 * SetPoints and remove it with ClearPoints. OnRender treats both points at (1,1) as "no line".
 * Insert position, original position and the add, remove and move delegates are only stored here
 * for callers. The list box itself only tracks the left button and releases mouse capture while it
 * is held.
 */
using QUAVABEX.UI;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ElroZo.UI
{
	/// <summary>
	/// ListBox mit Hilfslinie zur Anzeige der Einfügeposition beim Verschieben
	/// </summary>
	public class TListBox : ListBox
	{
		public 	delegate bool ChangeOneItem(object collection, object Item, object ListBox, object PreviewListBox, object otherListbox, Dispatcher disp);
		public 	delegate bool dlgCanAdd();

		/// <summary>
		/// True between a left-button down and up seen by this list box.
		/// </summary>
		bool IsMousePressed = false;

		protected Point dragHelperPoint1; // The beginning of the line
		protected Point dragHelperPoint2; // The end of the line
		private int _insertPos = 0;
		/// <summary>
		/// Fallback width used until a first item container has been generated.
		/// </summary>
		private double _itemWidth = 40d;
		/// <summary>
		/// -1 means no original position has been set.
		/// </summary>
		private int _origPos = -1;

		public TListBox()
		{
			this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ListBox_PreviewMouseLeftButtonDown);
			this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ListBox_PreviewMouseLeftButtonUp);
			this.PreviewMouseMove += new MouseEventHandler(ListBox_PreviewMouseMove);
		}

		private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			IsMousePressed = true;
		}

		private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			IsMousePressed = false;
		}

		private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// While the left button is held, every mouse move releases this list box's mouse
			// capture.
			if (IsMousePressed)
			{
				(sender as System.Windows.Controls.ListBox).ReleaseMouseCapture();
			}
		}

		public ChangeOneItem RemoveItem { get; set; }
		public ChangeOneItem AddOneItem { get; set; }
		public ChangeOneItem MoveOneItem { get; set; }

		public bool IsTrash { get; set; }
		public bool IsBeleg { get; set; }
		public bool IsQueue { get; set; }

		public void SetBackground(SolidColorBrush solidColorBrush)
		{
			Background = solidColorBrush;
		}

		public PreviewListBox plbParent
		{
			get
			{
				return this.FindVisualParent<PreviewListBox>();
			}
		}

		public ListBoxItem GetSelectedItem()
		{
			if (SelectedIndex == -1)
				return null;

			// ContainerFromIndex returns null when the container for that index has not been
			// generated.
			return (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(SelectedIndex);
		}

		public ListBoxItem GetCurrentItem(Point point)
		{
			UIElement element = InputHitTest(point) as UIElement;

			if (element != null)
			{
				object data = DependencyProperty.UnsetValue;

				// Walks up the visual tree from the hit element until an element maps to an item.
				// It returns null on reaching the list box itself.
				while (data == DependencyProperty.UnsetValue)
				{
					data = ItemContainerGenerator.ItemFromContainer(element);
					if (data == DependencyProperty.UnsetValue)
					{
						element = VisualTreeHelper.GetParent(element) as UIElement;
					}
					else
					{
						return element as ListBoxItem;
					}

					if (element == this)
						return null;
				}
			}
			return null;
		}

		public ListBoxItem GetItemFromIndex(int idx)
		{
			return (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(idx);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// (1,1) for both points is the marker ClearPoints sets, so nothing is drawn then.
			if ((dragHelperPoint1.X == 1.0) && (dragHelperPoint1.Y == 1.0) && (dragHelperPoint2.X == 1.0) && (dragHelperPoint2.Y == 1.0)) return;
			Pen myPen = new Pen(new SolidColorBrush(Color.FromRgb(192, 0, 0)), 3.0);
			drawingContext.DrawLine(myPen, dragHelperPoint1, dragHelperPoint2);
		}

		public double ItemWidth
		{
			get
			{
				// Width comes from the first item's container when it exists; otherwise the last
				// known value (initially 40) is returned.
				if (Items.Count>0)
				{
					ListBoxItem lbi = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(0);
					if (lbi != null)
						_itemWidth = lbi.ActualWidth;
				}
				return _itemWidth;
			}
		}

		public int InsertPos
		{
			get
			{
				return _insertPos;
			}
			set
			{
				_insertPos = value;
			}
		}

		public int OrigPos
		{
			get
			{
				return _origPos;
			}
			set
			{
				_origPos = value;
			}
		}

		public dlgCanAdd CanAddToSource { get; set; }

		public void SetPoints(Point p1, Point p2)
		{
			dragHelperPoint1 = p1;
			dragHelperPoint2 = p2;
			InvalidateVisual();
		}

		/// <summary>
		/// Depth-first search that returns the first ScrollViewer found, checking each child before
		/// its descendants.
		/// </summary>
		private static ScrollViewer FindScrollViewer(DependencyObject parent)
		{
			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < numVisuals; i++)
			{    // Retrieve child visual at specified index value.
			    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is ScrollViewer)
				{
					return (ScrollViewer)child;
				}
				ScrollViewer retval = FindScrollViewer(child);
				if (retval != null)
				{
					return retval;
				}
			}
			return null;
		
		}

		public void ClearPoints()
		{
			dragHelperPoint1 = new Point(1.0, 1.0);
			dragHelperPoint2 = new Point(1.0, 1.0);
			InvalidateVisual();
		}

		public double GetPoint()
		{
			ScrollViewer sv = FindScrollViewer(this);

			// Returns the horizontal scroll offset of the first ScrollViewer inside this list box.
			return sv.HorizontalOffset;
		}
	}
}
