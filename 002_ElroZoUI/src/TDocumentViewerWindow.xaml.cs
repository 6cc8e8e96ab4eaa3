/*
 * Shows a document viewer in its own window, registers it with TDocumentViewer when loaded, and
 * releases the package and memory stream when closed. JumpToPosition waits half a second on a
 * worker thread, then on the UI thread resizes the window so its scroll viewer matches a given
 * size. It then drives three flags through the SizeChanged and LayoutUpdated handlers.
 * bSetMaxPages triggers fitting the page layout, bSetZoom applies the zoom, and bSetPosition
 * finally scrolls to the stored offsets and detaches both handlers.
 */
using EvriTia;
using QUAVABEX.Threading;
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;

namespace ElroZo.UI
{
	/// <summary>
	/// Interaction logic for TDocumentViewerWindow.xaml
	/// </summary>
	public partial class TDocumentViewerWindow : TDialogWindow
	{
		private bool bSetPosition = false;
		private double _top;
		private double _left;
		private double _zoom;
		private bool bSetZoom = false;
		/// <summary>
		/// Counts how many extra layout passes have reapplied the zoom in a multi-page layout; it
		/// is capped at 3 and reset whenever the zoom step is armed.
		/// </summary>
		private int zoomReapplyCount = 0;
		private bool bSetMaxPages = false;
		private int _MaxPagesAcross = 1;

		public TDocumentViewerWindow(string strAppTitle)
		{
			InitializeComponent();
			NoZoomWithMouseWheel = true;
			Title = strAppTitle + " - " + Title;
			Loaded += TDocumentViewerWindow_Loaded;
			ShowInTaskbar = true;
			Closed += TDocumentViewerWindow_Closed;
		}

		void TDocumentViewerWindow_Loaded(object sender, RoutedEventArgs e)
		{
			TDocumentViewer.AddSubWindow(this);
		}

		public MemoryStream MemoryStream { get; set; }
		public Uri DocumentUri { get; set; }

		void TDocumentViewerWindow_Closed(object sender, EventArgs e)
		{
			// Cleanup runs only when a stream was assigned. Each step ignores its own errors, so a
			// failed package removal still lets the stream be disposed.
			if (MemoryStream != null)
			{
				try
				{
					if (DocumentUri != null)
					{
						PackageStore.RemovePackage(DocumentUri);
					}
				}
				catch { }
				try
				{
					MemoryStream.Dispose();
				}
				catch { }
			}
		}

		public void JumpToPosition(double horizontalOffset, double verticalOffset, double ScrollableHeight, double ScrollableWidth, double zoom, double SVHeight, double SVWidth, int MaxPagesAcross)
		{
			// The 500 ms wait runs off the UI thread, and the work is then marshalled back through
			// Dispatcher.Invoke, because SetPositionAndZoom touches WPF elements.
			ThreadExtensions.Start2(new System.Threading.Thread(new System.Threading.ThreadStart(delegate
			{
				System.Threading.Thread.Sleep(500);
				Dispatcher.Invoke(new Action(
				() =>
				{
					SetPositionAndZoom(horizontalOffset, verticalOffset, ScrollableHeight, ScrollableWidth, zoom, SVHeight, SVWidth, MaxPagesAcross);
				}));
			})), "TDocumentViewerWindow.JumpToPosition");
		}

		void SetPositionAndZoom(double horizontalOffset, double verticalOffset, double ScrollableHeight, double ScrollableWidth, double zoom, double SVHeight, double SVWidth, int MaxPagesAcross)
		{
			var sv = docViewer.docViewer.GetScrollViewer();
			if (sv != null)
			{
				sv.SizeChanged += sv_SizeChanged;
				sv.LayoutUpdated += sv_LayoutUpdated; //zwecks Positionieren
				_MaxPagesAcross = MaxPagesAcross;

				//den vorigen Zoomwert setzen
				_zoom = zoom;
				bSetMaxPages = true;
				bSetPosition = true;
				//die Scrollposition setzen
				_top = verticalOffset;
				_left = horizontalOffset;
				// Target window size is the current window size plus the gap between the wanted
				// and the current scroll viewer size. For example, a window of 800, a viewer of
				// 700 and a wanted 750 give 850.
				double newHeight = ActualHeight + (SVHeight - sv.ActualHeight);
				double newWidth = ActualWidth + (SVWidth - sv.ActualWidth);

				// When the window is resized, sv_SizeChanged continues the sequence. Otherwise no
				// SizeChanged event would come, so the layout step runs here directly.
				if ((Height != newHeight) && (Width != newWidth))
				{
					Height = newHeight;
					Width = newWidth;
				}
				else
				{
					bSetMaxPages = false;
					bSetZoom = true;
					zoomReapplyCount = 0;
					if (_MaxPagesAcross > 1)
					{
						docViewer.docViewer.FitToMaxPagesAcross(_MaxPagesAcross);
					}
					else
					{
						docViewer.docViewer.GetScrollViewer().UpdateLayout();
					}
				}
			}
			// Pumps pending messages so the queued layout passes can run before this call returns.
			System.Windows.Forms.Application.DoEvents();
			System.Windows.Forms.Application.DoEvents();
			System.Windows.Forms.Application.DoEvents();
		}
		void sv_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (bSetMaxPages)
			{
				//lässt man das Layout und den Zoom gleichzeitig setzen,
				//kommt es zu vielen Fehlern in der Anzeige.
				//daher nach dem Ändern der Layouts, den zoom setzen
				bSetMaxPages = false;
				bSetZoom = true;
				zoomReapplyCount = 0;
				if (_MaxPagesAcross > 1)
				{
					docViewer.docViewer.FitToMaxPagesAcross(_MaxPagesAcross);
				}
				else
				{
					docViewer.docViewer.GetScrollViewer().UpdateLayout();
				}
			}
		}

		void sv_LayoutUpdated(object sender, EventArgs e)
		{
			if (bSetZoom)
			{
				bSetZoom = false;

				docViewer.Zoom = _zoom;
				docViewer.docViewer.GetScrollViewer().UpdateLayout();
			}
			else if (bSetPosition)
			{
				// With several pages across, the zoom is reapplied on up to three layout passes
				// before scrolling, as the layout can disturb it.
				if ((_MaxPagesAcross > 1) && (zoomReapplyCount < 3))
				{
					docViewer.Zoom = _zoom;
					zoomReapplyCount++;
				}
				else
				{

					bSetPosition = false;
					docViewer.Top = _top;
					docViewer.Left = _left;
					docViewer.docViewer.GetScrollViewer().ScrollToVerticalOffset(_top);
					docViewer.docViewer.GetScrollViewer().ScrollToHorizontalOffset(_left);
					// Both handlers are detached so later layout passes do not scroll the view
					// again.
					docViewer.docViewer.GetScrollViewer().LayoutUpdated -= sv_LayoutUpdated;
					docViewer.docViewer.GetScrollViewer().SizeChanged -= sv_SizeChanged;
					docViewer.docViewer.GetScrollViewer().InvalidateScrollInfo();
					docViewer.docViewer.GetScrollViewer().UpdateLayout();
				}
			}
		}
	}
}
