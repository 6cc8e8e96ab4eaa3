/*
 * Shows a scanned document either in an embedded PDF viewer or, for images, as a one-page XPS
 * document in a document viewer. Setting CurrentDocument runs RefreshDocument, which passes the
 * document to pdfViewer or clears the view. DisplayImage builds an in-memory XPS package from
 * BitmapImage and assigns it through the Document property. That setter records zoom and scroll
 * offsets, and the DocumentChanged and LayoutUpdated handlers restore them once the new layout
 * exists. CheckToolbar, run from the size-changed handler, adds paging, zoom, rotate and print
 * controls to the viewer's toolbar once. Two debounce timers refresh the zoom text and paging
 * state, and static lists track viewer windows and child processes opened through "open in new
 * window".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Reflection;

using EvriTia;
using QUAVABEX.Threading;

using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;

using Microsoft.Extensions.Logging;

using ScanDAL;

namespace ElroZo.UI {
	/// <summary>
	/// Interaktionslogik für TDocumentViewer.xaml
	/// </summary>
	public partial class TDocumentViewer : UserControl {
		/// <summary>
		/// Target of all user-facing error messages. It is dereferenced without a null check in
		/// PrintOnDefaultPrinter and openDoc_Click, so InitMessageboxConnector must run before
		/// either can report a problem.
		/// </summary>
		private AIT2MessageBoxConnector _connector;
		private readonly ILogger _logger;

		/// <summary>
		/// Marker values compared against CurrentDocument.NAR in RefreshDocument. A document
		/// carrying either marker is still handed to the PDF viewer even when it has no image
		/// bytes.
		/// </summary>
		public const string NO_SYNC = "@@NO_SYNC@@";
		public const string ERR_SYNC = "@@ERR_SYNC@@";

		public KeyValuePair<XpsDocument, Uri>? KVP;

		public void InitMessageboxConnector(AIT2MessageBoxConnector connector) {
			_connector = connector;
			return;
		}

		/// <summary>
		/// Invoked with the owning window just before PrintOnDefaultPrinter submits the job. If it
		/// is null, that step is skipped.
		/// </summary>
		public delegate void dlgShowWirdGedruckt(Window owner);
		public dlgShowWirdGedruckt ShowWirdGedruckt { get; set; }

		public delegate string dlgGetString();
		/// <summary>
		/// Supplies the printer name for PrintOnDefaultPrinter. The call has no null check, so an
		/// unassigned delegate throws inside that method's try block and is shown as a print error.
		/// A null or empty result is reported as "no default printer".
		/// </summary>
		public dlgGetString GetDefaultPrinterName { get; set; }

		/// <summary>
		/// Per-instance GUID string that makes the pack URI in DisplayImage unique to this control,
		/// so two viewers never replace each other's package in PackageStore.
		/// </summary>
		private string _InternalGuid;
		public TDocumentViewer() {
			Guid guid = Guid.NewGuid();
			_InternalGuid = guid.ToString();
			// Seed for the comparison in DisplayZoomImpl. The zoom text is only rewritten when
			// Zoom differs from this value.
			_LastDisplayedZoom = 99;

			_logger = ElroZoUIConfig.LoggerFactory.CreateLogger<TDocumentViewer>();

			InitializeComponent();

			// Mirrors pdfViewer's ErrorText one way into PDFViewerErrorText. Any non-blank value
			// fires WebView2ErrorHandler, which tears down the PDF viewer and shows the fallback
			// container.
			Binding binding = new Binding("ErrorText");
			binding.Mode = BindingMode.OneWay;
			binding.Source = pdfViewer;

			BindingOperations.SetBinding(
				this,
				PDFViewerErrorTextProperty,
				binding);

			//Der Dispatcher feuert den Handler NICHT nach jeder einzelnen Änderung
			//Zoom... lediglich nach 300ms ins Nichts auslöst
			//Dies scheint zu funktionieren wie eine Resourceverwaltung -
			//in Wahrheit würde doas Einstellen der Werte eine Vielzahl von Zoom... Events
			//auslösen
			dtZoom = new DispatcherTimer(
				TimeSpan.FromMilliseconds(300),
				DispatcherPriority.Normal,
				new EventHandler(DisplayZoomImpl),
				this.Dispatcher);

			// The static tick handler reaches this instance only through this weak reference. Once
			// the control has been collected, the timer stops itself instead of holding the
			// control alive.
			dtZoom.Tag = new WeakReference<TDocumentViewer>(this);

			// Registered with handledEventsToo set to true, so the selection handlers still run
			// when the document viewer has already handled the mouse event.
			this.AddHandler(MouseDownEvent, new MouseButtonEventHandler(MyOnMouseDown), true);
			this.AddHandler(MouseUpEvent, new MouseButtonEventHandler(MyOnMouseUp), true);
			this.AddHandler(MouseMoveEvent, new MouseEventHandler(MyOnMouseMove), true);
			this.PreviewMouseDown += new MouseButtonEventHandler(TDocumentViewer_PreviewMouseDown);

			this.Loaded += new RoutedEventHandler(TDocumentViewer_Loaded);

			// Art is read during construction, so only a value already present at this point hides
			// the not-assigned marker. Later changes to Art are not re-evaluated here.
			if (Art == "0" || Art == "1") {
				nichtZugeordnet.Visibility = Visibility.Hidden;
			}

			docViewer.PageViewsChanged += new EventHandler(docViewer_PageViewsChanged);

			docViewer.DocumentChanged += new EventHandler(docViewer_DocumentChanged);
			// Vertical scrolling changes which page is current, so this handler recomputes the
			// paging state.
			docViewer.VerticalChanged += new PropertyChangedEventHandler(docViewer_HorizontalChanged);

			// The zoom handlers mark the event handled only while IsDisplayingDocument is true.
			// Otherwise the event keeps routing to other handlers.
			BaseWindow.AddZoomInHandler(this, docViewer_ZoomIn);
			BaseWindow.AddZoomOutHandler(this, docViewer_ZoomOut);
		}

		private void docViewer_ZoomIn(object sender, RoutedEventArgs e) {
			if (IsDisplayingDocument()) {
				docViewer.IncreaseZoom();
				e.Handled = true;
			}
		}

		private void docViewer_ZoomOut(object sender, RoutedEventArgs e) {
			if (IsDisplayingDocument()) {
				docViewer.DecreaseZoom();
				e.Handled = true;
			}
		}

		public void Print() {
			docViewer.Print();
		}

		/// <summary>
		/// Ctrl1 to Ctrl4 map to the viewer's fit modes: one page across, page width, page height
		/// and two pages across.
		/// </summary>
		public void Ctrl1() {
			docViewer.FitToMaxPagesAcross(1);
		}

		public void Ctrl2() {
			docViewer.FitToWidth();
		}

		public void Ctrl3() {
			docViewer.FitToHeight();
		}

		public void Ctrl4() {
			docViewer.FitToMaxPagesAcross(2);
		}

		public void CtrlMinus() {
			docViewer.DecreaseZoom();
		}

		public void CtrlPlus() {
			docViewer.IncreaseZoom();
		}

		/// <summary>
		/// Swallows presses below the toolbar that hit a Rectangle or Path lying inside the
		/// viewer's ScrollContentPresenter, so the viewer never receives them. Presses within the
		/// toolbar's height, or with no toolbar found, pass through untouched.
		/// </summary>
		private void TDocumentViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			ToolBar tb = docViewer.FindVisualChild<ToolBar>();
			Point pt = e.GetPosition(docViewer);

			// pt is relative to docViewer, so comparing its Y with the toolbar height limits the
			// check to the area under the toolbar.
			if (tb != null && pt.Y >= docViewer.FindVisualChild<ToolBar>().ActualHeight) {
				var element = this.InputHitTest(e.GetPosition(this));

				if (element is Rectangle || element is System.Windows.Shapes.Path) {
					ScrollContentPresenter sc = docViewer.FindVisualChild<ScrollContentPresenter>();

					if (sc != null && sc.InputHitTest(e.GetPosition(this)) != null) {
						e.Handled = true;
					}
				}
			}
		}

		private void docViewer_HorizontalChanged(object sender, PropertyChangedEventArgs args) {
			UpdatePaging();
		}

		/// <summary>
		/// Only acts after the Document setter has set bSetZoom. A background thread posts back to
		/// the UI thread to attach TDocumentViewer_LayoutUpdated, so the restore runs on a layout
		/// pass that follows the document change. The nested call with null arguments returns at
		/// once because of the null checks.
		/// </summary>
		private void docViewer_DocumentChanged(object sender, EventArgs e) {
			if (bSetZoom && sender != null && e != null) {
				Thread thread = new Thread(new ThreadStart(() => {
					//wait for the next layout update
					this.Dispatcher.Invoke(new Action(() => {
						docViewer.GetScrollViewer().LayoutUpdated += new EventHandler(TDocumentViewer_LayoutUpdated);

						docViewer_DocumentChanged(null, null);

					}));

				}));

				thread.Start2("docViewer_DocumentChanged");
			}
		}

		/// <summary>
		/// Restores state in two phases. While bSetZoom is set, it reapplies MaxPagesAcross (only
		/// when it is not 1) and the saved zoom. If the offsets already match, it detaches;
		/// otherwise it sets bSetPos. On a later pass with bSetPos set, it detaches and scrolls to
		/// the saved offsets. While either initial-size flag is still set, those flags are cleared
		/// and bSetPos stays true.
		/// </summary>
		private void TDocumentViewer_LayoutUpdated(object sender, EventArgs e) {
			if (bSetZoom) {
				if (_maxPagesAcross != 1) {
					docViewer.MaxPagesAcross = _maxPagesAcross;
				}
				Zoom = _tZoom;

				if (Top == _tTop && Left == _tLeft) {
					Top = _tTop;
					Left = _tLeft;
					// Removing a new delegate instance works because delegates compare equal by
					// target and method.
					docViewer.GetScrollViewer().LayoutUpdated -= new EventHandler(TDocumentViewer_LayoutUpdated);
				}
				else {
					bSetPos = true;
				}

				bSetZoom = false;
			}
			else if (bSetPos) {
				docViewer.GetScrollViewer().LayoutUpdated -= new EventHandler(TDocumentViewer_LayoutUpdated);
				Top = _tTop;
				Left = _tLeft;

				if (_bSizeInitTop || _bSizeInitLeft)
					_bSizeInitLeft = _bSizeInitTop = false;
				else
					bSetPos = false;
			}

			DisplayZoom();
			UpdatePaging();
		}

		/// <summary>
		/// Tick handler for dtZoom. It is static so the timer holds no strong reference to the
		/// control.
		/// </summary>
		private static void DisplayZoomImpl(object sender, EventArgs e) {
			DispatcherTimer dtZoom = sender as DispatcherTimer;

			if (dtZoom != null) {
				WeakReference<TDocumentViewer> wr = dtZoom.Tag as WeakReference<TDocumentViewer>;

				if (wr != null) {
					TDocumentViewer tdvZoom;
					if (wr.TryGetTarget(out tdvZoom)) {
						tdvZoom.DisplayZoomImpl();
					}
					else {
						dtZoom.Stop();
					}
				}
			}
		}

		/// <summary>
		/// Stops the timer first, so each DisplayZoom call causes at most one update. Zoom 133.333
		/// is rounded to one decimal and shown as "133.3%", using the current culture's decimal
		/// separator.
		/// </summary>
		private void DisplayZoomImpl() {
			dtZoom.Stop();

			if (_LastDisplayedZoom != this.Zoom && txtZoom != null) {
				txtZoom.Text = (Math.Round(Zoom, 1)).ToString() + "%";
				_LastDisplayedZoom = this.Zoom;
			}
		}

		private DispatcherTimer dtZoom;
		/// <summary>
		/// Set by the Document setter and cleared by the first LayoutUpdated pass. While it is
		/// true, DocumentChanged hooks the layout restore.
		/// </summary>
		private bool bSetZoom;
		/// <summary>
		/// Zoom and scroll offsets captured before a document change, then reapplied by
		/// TDocumentViewer_LayoutUpdated.
		/// </summary>
		private double _tZoom;
		private double _tLeft;
		private double _tTop;
		/// <summary>
		/// Requests a further scroll to _tTop/_tLeft on a later layout pass, for when the offsets
		/// did not match after the zoom restore.
		/// </summary>
		private bool bSetPos = false;

		private double _LastDisplayedZoom;

		/// <summary>
		/// Restarts the 300 ms timer, so a burst of calls produces a single text update 300 ms
		/// after the last call.
		/// </summary>
		private void DisplayZoom() {
			dtZoom.Stop();
			dtZoom.Start();
		}

		/// <summary>
		/// Any mouse movement restarts the zoom-text debounce. Zoom changes that are not routed
		/// through DisplayZoom therefore still appear 300 ms after the pointer stops.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			DisplayZoom();
		}


		private void docViewer_PageViewsChanged(object sender, EventArgs e) {
			UpdatePaging();
		}


		/// <summary>
		/// _VisualHost is the overlay the selection handlers draw into and measure against. It is
		/// created here on Loaded.
		/// </summary>
		private void TDocumentViewer_Loaded(object sender, RoutedEventArgs e) {
			docViewer._VisualHost = new VisualHost();
		}

		/// <summary>
		/// The setter captures zoom and, only when a document is already shown, the scroll offsets,
		/// before the assignment replaces them. Otherwise the previously saved offsets are kept. It
		/// then sets bSetZoom so DocumentChanged and LayoutUpdated reapply those values to the new
		/// document.
		/// </summary>
		private IDocumentPaginatorSource Document {
			get {
				return docViewer.Document;
			}
			set {
				_tZoom = Zoom;

				if (docViewer != null && docViewer.Document != null) {
					_tLeft = Left;
				}

				if (docViewer != null && docViewer.Document != null) {
					_tTop = Top;
				}

				docViewer.IgnoreZoom = false;
				bSetZoom = true;

				if (docViewer != null) {
					docViewer.Document = value;
				}

				UpdateBarcodeRotate();
				UpdatePaging();
			}
		}

		/// <summary>
		/// Maps degrees to a Rotation value. Any value other than 0, 90, 180 or 270, such as 45 or
		/// 450, yields Rotate0. RotateImpl keeps document rotations in the range 0 to 359 with %
		/// 360.
		/// </summary>
		private Rotation GetRotation(int rotation) {
			if (rotation == 0)
				return Rotation.Rotate0;
			else if (rotation == 90)
				return Rotation.Rotate90;
			else if (rotation == 180)
				return Rotation.Rotate180;
			else if (rotation == 270) {
				return Rotation.Rotate270;
			}

			return Rotation.Rotate0;
		}

		public bool IsImage_CanRotate {
			get { return _IsImage_CanRotate; }
		}

		/// <summary>
		/// Prefers BitmapHighRes over ImageBytes. Rotation is allowed only when
		/// DocumentManager.IsResizeType accepts the document type. The method resets XPSBytes and
		/// the XPS view, then either hands CurrentDocument to pdfViewer (when it has bytes or a
		/// sync marker) or calls Clear.
		/// </summary>
		private void RefreshDocument() {
			_logger.LogTrace("RefreshDocument: " + (CurrentDocument?.Filename ?? "-1"));

			var imgBytes = CurrentDocument?.BitmapHighRes;
			if (imgBytes is null)
				imgBytes = CurrentDocument?.ImageBytes;
			var existsDocBytes = CurrentDocument!=null && DocumentManager.IsResizeType(CurrentDocument.Typ);
			_IsImage_CanRotate = existsDocBytes;

			XPSBytes = null;

			Document = null;

			// pdfViewer is null after WebView2ErrorHandler has removed it. The fallback then shows
			// noDoc when there is no document, otherwise the open button and the error message.
			if (this.pdfViewer != null) {
				pdfViewer.Visibility = Visibility.Visible;
			} else {
				if (CurrentDocument == null) {
					openDoc.Visibility = Visibility.Collapsed;
					errorMessage.Visibility = Visibility.Collapsed;
					noDoc.Visibility = Visibility.Visible;
				} else {
					openDoc.Visibility = Visibility.Visible;
					errorMessage.Visibility = Visibility.Visible;
					noDoc.Visibility = Visibility.Collapsed;
				}
			}
			// The XPS viewer stays collapsed here; the PDF viewer or fallback is the visible
			// surface after a refresh.
			docViewer.Visibility = Visibility.Collapsed;
			if (imgBytes != null || CurrentDocument?.NAR==NO_SYNC || CurrentDocument?.NAR == ERR_SYNC) {
				if (pdfViewer != null) {
					_logger.LogTrace("RefreshDocument: setting DocumentProperty to " + (CurrentDocument?.Filename ?? "-1") + ".");
					pdfViewer.SetValue(WebView2Viewer.DocumentProperty, CurrentDocument);
				} else {
					_logger.LogDebug("RefreshDocument: kein pdfViewer verfügbar.");
				}
			}
			else {
				Clear();
			}
			UpdateBarcodeRotate();
			UpdatePaging();
		}

		/// <summary>
		/// Rotation in degrees used by DisplayImage when CurrentDocument is null.
		/// </summary>
		public int RotateOverride { get; set; }

		public Byte[] ImageData {
			get;
			private set;
		}

		public Byte[] ImageDataShow {
			get;
			private set;
		}

		/// <summary>
		/// The setter always refreshes, even when the same instance is assigned again.
		/// </summary>
		public ScanData CurrentDocument {
			get { return _currentDocument; }
			set {
				_currentDocument = value;
				RefreshDocument();
			}
		}

		/// <summary>
		/// Builds a one-page XPS document in memory. It registers a package under this control's
		/// pack URI and writes a FixedPage holding the bitmap, scaled down to fit 810 by 1140 and
		/// rotated by the document's rotation. The result is shown through the Document property,
		/// which triggers the zoom and scroll restore. Without a BitmapImage nothing happens.
		/// </summary>
		public void DisplayImage() {
			if (BitmapImage == null) return;

			Uri uri = new Uri("pack://beleg_" + this._InternalGuid + ".xps");
			XpsDocument xd = null;


			_ms = new MemoryStream();
			Package package = Package.Open(_ms, FileMode.Create);
			try {
				// Drops the package an earlier call registered under the same URI, because
				// AddPackage rejects a URI that is already registered. Any error here, such as on
				// the first call, is ignored.
				PackageStore.RemovePackage(uri);
			}
			catch {
			}
			PackageStore.AddPackage(uri, package);

			xd = new XpsDocument(package, CompressionOption.NotCompressed, uri.AbsoluteUri);
			//--  Create the XpsDocumentWriter object from XpsDocument object,
			//--  passing it a DocumentPaginator object from a FixedDocument object.
			XpsDocumentWriter xdw = XpsDocument.CreateXpsDocumentWriter(xd);

			//Create the paginator for the writer object to use.
			FixedDocument fixedDoc = new FixedDocument();
			fixedDoc.DocumentPaginator.PageSize = new Size(BitmapImage.Width, BitmapImage.Height);

			//Create a new PageContent object.
			FixedPage fixedPage1 = new FixedPage();

			Image bitPic = new Image();
			BitmapImage bi1 = new BitmapImage();
			bi1.BeginInit();

			if (CurrentDocument != null) {
				bi1.Rotation = GetRotation(this.CurrentDocument.Rotation);
			}
			else {
				bi1.Rotation = GetRotation(this.RotateOverride);
			}

			double wFrame, hFrame;
			wFrame = hFrame = 0;

			double hMax, wMax;
			wFrame = BitmapImage.Width;
			hFrame = BitmapImage.Height;

			hMax = MAX_HEIGHT;
			wMax = MAX_WIDTH;

			// The smaller ratio fits the image inside both limits. For 2480 by 3508: ratioh =
			// 1140/3508 ≈ 0.325 and ratiow = 810/2480 ≈ 0.327, so ratio ≈ 0.325 gives a height of
			// 1140 and a width of ≈ 805.9, truncated to 805 below.
			double ratioh = hMax / hFrame;
			double ratiow = wMax / wFrame;
			double ratio = Math.Min(ratioh, ratiow);

			double newH = ratio * hFrame;
			double newW = ratio * wFrame;

			// Images already smaller than both limits keep their size, so 600 by 400 stays 600 by
			// 400 and is never enlarged.
			if ((hFrame < MAX_HEIGHT) && wFrame < MAX_WIDTH) {
				newH = hFrame;
				newW = wFrame;
			}

			bi1.DecodePixelWidth = (int)newW;
			bi1.DecodePixelHeight = (int)newH;

			// For a quarter turn the page takes swapped dimensions, so the rotated image fits the
			// page.
			if (bi1.Rotation == Rotation.Rotate90 || bi1.Rotation == Rotation.Rotate270) {
				fixedPage1.Width = newH;
				fixedPage1.Height = newW;
			}
			else {
				fixedPage1.Width = newW;
				fixedPage1.Height = newH;

			}

			// The shared stream is rewound so decoding reads the image from its first byte,
			// whatever earlier reads left its position at.
			BitmapImage.StreamSource.Seek(0, System.IO.SeekOrigin.Begin);
			bi1.StreamSource = BitmapImage.StreamSource;
			bi1.EndInit();
			bitPic.Source = bi1;

			bitPic.HorizontalAlignment = HorizontalAlignment.Center;
			bitPic.VerticalAlignment = VerticalAlignment.Center;

			fixedPage1.Children.Add(bitPic);
			PageContent pageContent1 = new PageContent();
			//Add the page element to the paginator.
			((IAddChild)pageContent1).AddChild(fixedPage1);

			fixedDoc.Pages.Add(pageContent1);


			//Write the fixed document into the XpsDocument.
			xdw.Write(fixedDoc, this.DefaultPrintTicket);
			// The fixed document sequence is taken before xd is closed.
			this.Document = xd.GetFixedDocumentSequence();
			xd.Close();
		}


		public void FitToMaxPagesAcross(int i) {
			docViewer.FitToMaxPagesAcross(i);
		}

		/// <summary>
		/// Scales Selection from page coordinates to bitmap pixels. With a bitmap 2480 wide and
		/// PageWidth 806, the factor is ≈ 3.08, so a selection X of 100 becomes ≈ 308. Selection
		/// must be set, or Value throws.
		/// </summary>
		public Rect GetSelection() {
			var ziel_x = BitmapImage.Width / docViewer.PageWidth;
			var ziel_y = BitmapImage.Height / docViewer.PageHeight;

			return new Rect(
				  Selection.Value.X * ziel_x,
				  Selection.Value.Y * ziel_y,
				  Selection.Value.Width * ziel_x,
				  Selection.Value.Height * ziel_y);
		}

		/// <summary>
		/// First restores the vertical offset recorded on the last mouse move. It then starts a
		/// drag only for a left press inside the bounds of the FixedPage hosting the overlay.
		/// </summary>
		protected void MyOnMouseDown(object sender, MouseButtonEventArgs e) {
			docViewer.VerticalOffset = _tempVerticalOffset;

			if (AllowSelection &&
				 e.LeftButton == MouseButtonState.Pressed) {
				// Capture and track the mouse.
				_StartPoint = e.GetPosition(docViewer._VisualHost);

				if (docViewer._VisualHost.Parent is FixedPage fixedPage &&
					_StartPoint.X >= 0 && _StartPoint.Y >= 0 && _StartPoint.X <= fixedPage.Width && _StartPoint.Y <= fixedPage.Height) {
					_IsUserDrawing = true;
				}
			}
		}

		/// <summary>
		/// Records the vertical offset on every move for MyOnMouseDown. While dragging, it replaces
		/// the overlay content with a dashed rectangle from the start point to the pointer.
		/// </summary>
		protected void MyOnMouseMove(object sender, MouseEventArgs e) {
			_tempVerticalOffset = docViewer.VerticalOffset;
			if (AllowSelection &&
				 _IsUserDrawing) {
				Point p = e.GetPosition(docViewer._VisualHost);

				Rect rect = new Rect(GetRectangleUpperLeftCorner(_StartPoint, p),
											GetRectangleSize(_StartPoint, p));

				docViewer._VisualHost.Clear();
				docViewer._VisualHost.AddVisual(CreateDrawingVisual(rect, DashStyles.Dash));
			}
		}

		/// <summary>
		/// Stores the final rectangle, in overlay coordinates, as Selection and redraws it solid.
		/// Selection keeps that value until the next completed drag.
		/// </summary>
		protected void MyOnMouseUp(object sender, MouseButtonEventArgs e) {
			if (AllowSelection &&
				 _IsUserDrawing) {
				Point pt = e.GetPosition(docViewer._VisualHost);
				this.Selection = new Rect(GetRectangleUpperLeftCorner(_StartPoint, pt),
											  GetRectangleSize(_StartPoint, pt));
				docViewer._VisualHost.Clear();
				docViewer._VisualHost.AddVisual(CreateDrawingVisual(Selection.Value, DashStyles.Solid));

				_IsUserDrawing = false;
			}
		}

		/// <summary>
		/// Picks the corner from the two drag points. With p1 (50,80) and p2 (10,20), the second
		/// case returns (10,20). With p1 (10,80) and p2 (50,20), the third case returns (10,20).
		/// With p1 (50,20) and p2 (10,80), the last case returns (10,20).
		/// </summary>
		private static Point GetRectangleUpperLeftCorner(Point p1, Point p2) {
			// Down left
			if (p1.X < p2.X && p1.Y < p2.Y) { return p1; }

			// Up right
			if (p1.X > p2.X && p1.Y > p2.Y) { return p2; }

			// Down right
			if (p1.X < p2.X && p1.Y > p2.Y) { return new Point(p1.X, p2.Y); }

			// Up left
			return new Point(p2.X, p1.Y);
		}

		private static Size GetRectangleSize(Point p1, Point p2) {
			return new Size(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
		}

		/// <summary>
		/// Outline only, with no fill: a red 2-unit pen, dashed while dragging and solid once
		/// released.
		/// </summary>
		private Visual CreateDrawingVisual(Rect rect,
													  DashStyle ds) {
			DrawingVisual dsv = new DrawingVisual();

			using (DrawingContext dc = dsv.RenderOpen()) {
				Pen p = new Pen(Brushes.Red, 2);
				p.DashStyle = ds;
				dc.DrawRectangle(null, p, rect);
			}

			return dsv;
		}

		public bool? IsLoading {
			get {
				return GetValue(IsLoadingProperty) as bool?;
			}
			set {
				SetValue(IsLoadingProperty, value);
			}
		}
		/// <summary>
		/// Nullable flag with a null default, so "not set" can be told apart from false.
		/// </summary>
		public static readonly DependencyProperty IsLoadingProperty =
			DependencyProperty.Register("IsLoading", typeof(bool?), typeof(TDocumentViewer), new PropertyMetadata(null));

		public string JobName { get; set; }

		public IDocumentPaginatorSource OriginalPaginatorSource {
			get;
			set;
		}

		public PrintTicket DefaultPrintTicket {
			get;
			set;
		}


		public int CopyCount {
			get;
			set;
		}

		/// <summary>
		/// Stores the current offsets so the Left and Top getters keep reporting them while no
		/// document is shown. _tTop and _tLeft are only overwritten by positive values, so a zero
		/// offset does not erase a remembered position.
		/// </summary>
		public void Clear() {
			_TopOffsetStore = this.Top;
			_LeftOffsetStore = this.Left;

			if (this.Top > 0) {
				_tTop = Top;
			}

			if (this.Left > 0) {
				_tLeft = Left;
			}

			this.docViewer.Document = null;
			this.ImageData = null;
			this.ImageDataShow = null;

			// Clearing the document also disables rotation until RefreshDocument re-evaluates the
			// type.
			_IsImage_CanRotate = false;

			if (pdfViewer != null) {
				_logger.LogTrace("RefreshDocument: setting DocumentProperty to null.");
				pdfViewer.SetValue(WebView2Viewer.DocumentProperty, null);
			} else {
				_logger.LogDebug("RefreshDocument: kein pdfViewer verfügbar.");
			}
		}

		/// <summary>
		/// Switches the PDF viewer's default page and the placeholder text between "no document
		/// assigned" and "no document assignable".
		/// </summary>
		public void SetDocumentAllowed(bool documentsAllowed) {
			if (documentsAllowed) {
				if (pdfViewer != null) {
					pdfViewer.SetDefaultPage(true);
				}
				noDoc.Text = "Kein Dokument zugeordnet";
			}
			else {
				if (pdfViewer != null) {
					pdfViewer.SetDefaultPage(false);
				}
				noDoc.Text = "Kein Dokument zuordenbar";

			}
		}



		/// <summary>
		/// Returns false when the marker's visibility equals the control's own, for example both
		/// Visible. A Hidden marker on a visible control gives true.
		/// </summary>
		public bool GetSource_Zugeordnet() {
			if (nichtZugeordnet.Visibility == this.Visibility) return false;

			return true;
		}

		public void SetSource(
			bool bNichtZugeordnet,
			bool bKeineVorschau,
			bool bGeloescht,
			bool bOnlyViewing
			) {
			if (bNichtZugeordnet) {
				nichtZugeordnet.Visibility = Visibility.Visible;
			}
			else {
				nichtZugeordnet.Visibility = Visibility.Hidden;
			}


			// Rotation is permitted when the not-assigned marker is shown or the view is not
			// view-only. It still also needs _IsImage_CanRotate and a BitmapImage in
			// UpdateBarcodeRotate.
			_canRotate = bNichtZugeordnet || !bOnlyViewing;

			UpdateBarcodeRotate();
		}

		public void ClearZugeordnet() {
			nichtZugeordnet.Visibility = Visibility.Hidden;
		}

		private void docViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
			CheckToolbar();
		}

		/// <summary>
		/// Runs its main block once, guarded by ToolBarSet, after the viewer's template has
		/// produced a ToolBar. The named template buttons are fetched with "as" and used directly,
		/// so the template must contain them. Rotate buttons are added only when Art is "2". The
		/// open-in-new-window button is added only when the control is not inside a
		/// TDocumentViewerWindow.
		/// </summary>
		private void CheckToolbar() {
			if (ToolBarSet == false && this.FindVisualChildren<ToolBar>().Any()) {
				var tb = this.FindVisualChildren<ToolBar>().FirstOrDefault();

				Button twoPagesButton = tb.FindName("TwoPagesButton") as Button;
				twoPagesButton.Click += new RoutedEventHandler(cmdTwoPagesButton_Click);
				Button wholePageButton = tb.FindName("WholePageButton") as Button;
				wholePageButton.Click += new RoutedEventHandler(cmdWholePageButton_Click);

				cmdActualSizeButton = tb.FindName("ActualSizeButton") as Button;
				cmdPageWidthButton = tb.FindName("PageWidthButton") as Button;
				cmdTwoPagesButton = tb.FindName("TwoPagesButton") as Button;
				cmdWholePageButton = tb.FindName("WholePageButton") as Button;
				cmdZoomInButton = tb.FindName("ZoomInButton") as Button;
				cmdZoomOutButton = tb.FindName("ZoomOutButton") as Button;
				txtFindTextBox = this.FindVisualChildren<TextBox>().FirstOrDefault((TextBox n) => n.Name == "FindTextBox");
				cmdFindPreviousButton = this.FindVisualChildren<Button>().FirstOrDefault((Button n) => n.Name == "FindPreviousButton");
				cmdFindNextButton = this.FindVisualChildren<Button>().FirstOrDefault((Button n) => n.Name == "FindNextButton");

				// Template buttons are made non-focusable, and every zoom-related click restarts
				// the zoom-text debounce.
				cmdActualSizeButton.Focusable = false;
				cmdPageWidthButton.Focusable = false;
				cmdTwoPagesButton.Focusable = false;
				cmdWholePageButton.Focusable = false;
				cmdZoomInButton.Focusable = false;
				cmdZoomOutButton.Focusable = false;

				cmdActualSizeButton.Click += new RoutedEventHandler(cmdZoom_Click);
				cmdPageWidthButton.Click += new RoutedEventHandler(cmdZoom_Click);
				cmdTwoPagesButton.Click += new RoutedEventHandler(cmdZoom_Click);
				cmdWholePageButton.Click += new RoutedEventHandler(cmdZoom_Click);
				cmdZoomInButton.Click += new RoutedEventHandler(cmdZoom_Click);
				cmdZoomOutButton.Click += new RoutedEventHandler(cmdZoom_Click);

				cmdFirstPage = this.FindResource("cmdFirst") as Button;
				cmdFirstPage.Click += new RoutedEventHandler(cmdFirstPage_Click);
				cmdFirstPage.ToolTip = GetTooltip("Zur ersten Seite blättern");
				tb.Items.Add(cmdFirstPage);

				cmdPreviousPage = this.FindResource("cmdPrev") as Button;
				cmdPreviousPage.Click += new RoutedEventHandler(cmdPreviousPage_Click);
				cmdPreviousPage.ToolTip = GetTooltip("Zur vorigen Seite blättern");
				tb.Items.Add(cmdPreviousPage);

				txtZoom = this.FindResource("txtZoom") as TextBox;
				txtZoom.KeyDown += new KeyEventHandler(txtZoom_KeyDown);
				txtZoom.LostFocus += new RoutedEventHandler(txtZoom_LostFocus);
				txtZoom.GotFocus += new RoutedEventHandler(txtZoom_GotFocus);
				// Places the zoom box two items after ZoomInButton: with ZoomInButton at index 5,
				// txtZoom goes in at 7.
				tb.Items.Insert(tb.Items.IndexOf(tb.FindName("ZoomInButton")) + 2, txtZoom);

				txtPage = this.FindResource("txtPage") as TextBox;
				txtPage.PreviewKeyDown += new KeyEventHandler(cmdNextPage_PreviewKeyDown);
				txtPage.GotFocus += new RoutedEventHandler(txtPage_GotFocus);
				txtPage.KeyDown += new KeyEventHandler(txtPage_KeyDown);
				tb.Items.Add(txtPage);

				cmdNextPage = this.FindResource("cmdNext") as Button;
				cmdNextPage.Click += new RoutedEventHandler(cmdNextPage_Click);
				cmdNextPage.ToolTip = GetTooltip("Zur nächsten Seite blättern");
				tb.Items.Add(cmdNextPage);

				cmdLastPage = this.FindResource("cmdLast") as Button;
				cmdLastPage.Click += new RoutedEventHandler(cmdLastPage_Click);
				cmdLastPage.ToolTip = GetTooltip("Zur letzten Seite blättern");
				tb.Items.Add(cmdLastPage);

				if (Art == "2") {
					cmdRotate = this.FindResource("cmdRotate") as Button;
					cmdRotate.Click += new RoutedEventHandler(cmdRotate_Click);
					cmdRotate.ToolTip = GetTooltip("Bild um 180° drehen");
					tb.Items.Add(cmdRotate);

					cmdRotate90Right = this.FindResource("cmdRotate90Right") as Button;
					cmdRotate90Right.Click += new RoutedEventHandler(cmdRotate90Right_Click);
					cmdRotate90Right.ToolTip = GetTooltip("Bild um 90° im Uhrzeigersinn drehen");
					tb.Items.Add(cmdRotate90Right);
					cmdRotate90Left = this.FindResource("cmdRotate90Left") as Button;
					cmdRotate90Left.Click += new RoutedEventHandler(cmdRotate90Left_Click);
					cmdRotate90Left.ToolTip = GetTooltip("Bild um 90° gegen den Uhrzeigersinn drehen");
					tb.Items.Add(cmdRotate90Left);

					//hide the original find toolbar
					ContentControl cc = this.FindVisualChildren<ContentControl>().FirstOrDefault((ContentControl n) => n.Name == "PART_FindToolBarHost");
					cc.Visibility = Visibility.Collapsed;
				}

				cmdPrintDefault = this.FindResource("cmdPrintDefault") as Button;
				cmdPrintDefault.Click += new RoutedEventHandler(cmdPrintDefault_Click);
				cmdPrintDefault.ToolTip = GetTooltip("Auf Standarddrucker ausdrucken");

				Image img = new Image();
				img.Width = 22;
				img.Height = 22;
				BitmapImage image = new BitmapImage();
				image.BeginInit();
				image.UriSource = new Uri(@"pack://application:,,,/ElroZo.UI;component/Images/DefaultPrinter.png");
				image.EndInit();

				img.Source = image;
				cmdPrintDefault.Content = img;

				cmdPrintDefault.Padding = new Thickness(2, 2, 0, 0);
				cmdPrintDefault.Height = 24;
				cmdPrintDefault.Width = 24;
				// Inserted at index 0, so the default-printer button comes first in the toolbar.
				tb.Items.Insert(0, cmdPrintDefault);

				if (this.FindVisualParent<TDocumentViewerWindow>() == null) {
					Image imgOpenInNewWindow = new Image();
					imgOpenInNewWindow.Width = 17;
					imgOpenInNewWindow.Height = 17;
					BitmapImage imageOpenInNewWindow = new BitmapImage();
					imageOpenInNewWindow.BeginInit();
					imageOpenInNewWindow.UriSource = new Uri(@"pack://application:,,,/ElroZo.UI;component/Images/AppWindow.png");
					imageOpenInNewWindow.EndInit();

					imgOpenInNewWindow.Source = imageOpenInNewWindow;
					cmdOpenInNewWindow = this.FindResource("cmdOpenInNewWindow") as Button;
					cmdOpenInNewWindow.Content = imgOpenInNewWindow;
					cmdOpenInNewWindow.ToolTip = GetTooltip("Aktuelles Bild/Dokument in neuem Fenster öffnen ...");
					cmdOpenInNewWindow.Click += new RoutedEventHandler(cmdOpenInNewWindow_Click);

					tb.Items.Add(cmdOpenInNewWindow);
				}

				var optionsMenus = this.FindVisualChildren<Menu>().Where(n => n.Name == "OptionsMenu");
				if (optionsMenus.Any()) {
					var mnu = optionsMenus.FirstOrDefault();
					mnu.Visibility = Visibility.Collapsed;
				}

				ToolBarSet = true;
				UpdateBarcodeRotate();
				UpdatePaging();
			}

			//Fix focus problems with the find toolbar
			if (focusManager == null && txtFindTextBox != null) {
				focusManager = QUAVABEXFocusManager.CreateManager(false);
				focusManager.MainWindow = this.FindVisualParent<Window>();
				focusManager.Add(this.txtFindTextBox);
				focusManager.Add(this.cmdFindPreviousButton);
				focusManager.Add(this.cmdFindNextButton);
			}
		}

		private void txtPage_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				txtPage.MoveFocus(new TraversalRequest(
								   FocusNavigationDirection.Next));
			}
		}

		private void txtPage_GotFocus(object sender, RoutedEventArgs e) {
			txtPage.SelectAll();
		}

		private void txtZoom_GotFocus(object sender, RoutedEventArgs e) {
			txtZoom.SelectAll();
		}

		private void txtZoom_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				txtZoom.MoveFocus(new TraversalRequest(
								   FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// Keeps only digits, '.' and ',', so "125 %" becomes "125" and gives 125. Text with no
		/// digits leaves val at 0, because TryParse overwrites the initial 100 on failure, and that
		/// 0 is passed to Zoom.
		/// </summary>
		private void txtZoom_LostFocus(object sender, RoutedEventArgs e) {
			var text = txtZoom.Text;

			double val = 100;
			double.TryParse(String.Join("", text.ToCharArray().Where(n => Char.IsNumber(n) || n == '.' || n == ',')), out val);

			this.Zoom = val;
			DisplayZoom();
		}

		private void cmdZoom_Click(object sender, System.EventArgs e) {
			DisplayZoom();
		}

		private void CommandBinding_CanExecutePrint(object sender, CanExecuteRoutedEventArgs e) {
			e.Handled = true;
		}

		/// <summary>
		/// Lets digits, arrows, Backspace, Delete and Tab through and swallows every other key, so
		/// only numbers can be typed. Return is not marked handled, so it jumps to the page and
		/// then still reaches txtPage_KeyDown, which moves focus on.
		/// </summary>
		private void cmdNextPage_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.NumPad2 ||
				e.Key == Key.NumPad3 || e.Key == Key.NumPad4 || e.Key == Key.NumPad5 ||
				e.Key == Key.NumPad6 || e.Key == Key.NumPad7 || e.Key == Key.NumPad8 ||
				e.Key == Key.NumPad9 || e.Key == Key.D0 || e.Key == Key.D1 ||
				e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4 ||
				e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 ||
				e.Key == Key.D9 || e.Key == Key.Left || e.Key == Key.Right ||
				e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab)
				e.Handled = false;
			else if (e.Key == Key.Return || e.Key == Key.Return) {
				GoToPage();
			}
			else {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Non-numeric text is ignored. Any parsed number, including one outside the page range,
		/// goes to the viewer as is.
		/// </summary>
		private void GoToPage() {
			int iPage = 1;

			if (int.TryParse(txtPage.Text, out iPage)) {
				docViewer.GoToPage(iPage);
			}
		}

		private ToolTip GetTooltip(string sContent) {
			return new TToolTip()
			{
				Content = sContent
			};
		}

		private void cmdPrintDefault_Click(object sender, RoutedEventArgs e) {
			PrintOnDefaultPrinter();
		}

		/// <summary>
		/// Rejects an empty printer name or an empty preview. A name containing a backslash, such
		/// as \\srv\Laser, is first looked up on the server named by the part before the last
		/// backslash (\\srv). Otherwise it is looked up on the local print server. Queues match on
		/// a case-insensitive FullName, and the last match wins. If no queue is found, an exception
		/// is thrown and shown by the catch below. The whole document is printed with a fresh
		/// PrintTicket.
		/// </summary>
		public void PrintOnDefaultPrinter() {
			try {
				string name = GetDefaultPrinterName();

				if (String.IsNullOrEmpty(name)) {
					_connector.ShowError("Sie haben keinen Standarddrucker gewählt. Dies können Sie links oben im Menüpunkt \"Parameter\" erledigen!");
				}
				else if (Document == null) {
					_connector.ShowError("Die Vorschau ist leer - Sie können momentan nichts ausdrucken!");
				}
				else {
					PrintQueue queue = null;

					if (name.Contains("\\")) {
						//Warning you have to cast the servername to a substring
						var p = new PrintServer(name.Substring(0, name.LastIndexOf('\\')));
						foreach (var pq in p.GetPrintQueues()) {
							if (String.Compare(pq.FullName, name, true) == 0) {
								queue = pq;
							}
						}
					}

					if (queue == null) {
						var p = new PrintServer();
						foreach (var pq in p.GetPrintQueues()) {
							if (String.Compare(pq.FullName, name, true) == 0) {
								queue = pq;
							}
						}
					}

					if (queue != null) {
						queue.CurrentJobSettings.CurrentPrintTicket.CopyCount = 1;
						var writer = PrintQueue.CreateXpsDocumentWriter(queue);
					}
					else {
						throw new Exception("Überprüfen Sie ob der gewählte Drucker korrekt und eingeschaltet ist!\r\n");
					}

					var owner = this.FindVisualParent<Window>();

					if (ShowWirdGedruckt != null) {
						ShowWirdGedruckt(owner);
					}

					for (int i = 0; i < 1; i++) {
						TDocumentViewerControl.DoPrint(new PrintTicket(), default(PageRange), queue,
							 PageRangeSelection.AllPages, Document.DocumentPaginator, JobName);
					}
				}
			}
			catch (Exception ex) {
				_connector.ShowError(ex, "Fehler beim Drucken");
			}
		}


		/// <summary>
		/// Checks XpsDocument and ImageData only, not the Document property or the PDF viewer. It
		/// gates the zoom shortcuts and "open in new window".
		/// </summary>
		public bool IsDisplayingDocument() {
			return XpsDocument != null || ImageData != null;
		}

		/// <summary>
		/// Packs the view into a DocumentShare: Mode 1 carries image bytes, Mode 2 carries XPS or
		/// image bytes plus scroll geometry and pages across. It saves the share under an id, then
		/// starts another copy of the current executable with "/doc" and that id. The process is
		/// tracked for IsSubWindowOpen and CloseSubWindows.
		/// </summary>
		private void cmdOpenInNewWindow_Click(object sender, RoutedEventArgs e) {
			if (!IsDisplayingDocument()) {
				return;
			}

			var share = new DocumentShare();
			var dlg = new TDocumentViewerWindow(AIT2MessageBoxConnector.AppTitle);
			share.JobName = JobName;

			if (CurrentDocument != null) {
				share.Rotation = CurrentDocument.Rotation;
			}

			share.Zoom = docViewer.Zoom;

			if (XpsDocument == null) {
				share.Mode = 1;

				if (CurrentDocument == null) {
					share.Data1 = ImageDataShow;
					share.Data2 = ImageData;
				}
				else {
					share.Data1 = CurrentDocument.BitmapHighRes;
					share.Data2 = CurrentDocument.ImageBytes;
				}
			}
			else {
				share.Mode = 2;
				share.Data1 = XPSBytes != null ? XPSBytes : ImageData;

				var sc = this.docViewer.GetScrollViewer();

				share.HorizontalOffset = sc.HorizontalOffset;
				share.VerticalOffset = sc.VerticalOffset;
				share.ScrollableHeight = sc.ScrollableHeight;
				share.ScrollableWidth = sc.ScrollableWidth;
				share.ActualHeight = sc.ActualHeight;
				share.ActualWidth = sc.ActualWidth;

				share.MaxPagesAcross = this._maxPagesAcross;
			}

			string _id = DocumentShareMgr.Save(share);

			Process process = new Process();
			process.StartInfo = new ProcessStartInfo();
			// The executable path is the entry assembly's directory plus the current process name
			// and ".exe".
			string fileName = GetAssemblyPath() + "\\" + Process.GetCurrentProcess().ProcessName + ".exe";
			process.StartInfo.FileName = fileName;
			process.StartInfo.Arguments = "/doc \"" + _id + "\"";
			process.EnableRaisingEvents = true;
			_lstDokViewerProcesses.Add(process);
			process.Start();
		}

		public static string GetAssemblyPath() {
			return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
		}

		/// <summary>
		/// Static and shared by all instances. Closed windows are replaced by null rather than
		/// removed, so the list only grows, and every check ignores the null entries.
		/// </summary>
		private static List<Window> _lstDokViewerWindows = new List<Window>();

		private static List<Process> _lstDokViewerProcesses = new List<Process>();

		public event EventHandler OnRotateDone;

		private void cmdRotate_Click(object sender, RoutedEventArgs e) {
			RotateImpl(180);
		}

		private void cmdRotate90Right_Click(object sender, RoutedEventArgs e) {
			RotateImpl(90);
		}

		private void cmdRotate90Left_Click(object sender, RoutedEventArgs e) {
			RotateImpl(270);
		}

		/// <summary>
		/// Requires a rotatable type, ImageDataShow and BitmapImage. The angle is added modulo 360,
		/// so 270 plus 180 gives 90. OnRotateDone receives the document as its sender before
		/// DisplayImage redraws with the new rotation.
		/// </summary>
		private void RotateImpl(int angle) {
			if (!_IsImage_CanRotate)
				return;

			if (ImageDataShow == null || BitmapImage == null) {
				return;
			}

			CurrentDocument.Rotation = (CurrentDocument.Rotation + angle) % 360;

			if (OnRotateDone != null) {
				OnRotateDone(CurrentDocument, new EventArgs());
			}
			DisplayImage();
		}

		/// <summary>
		/// Recording the pages-across value lets the layout restore reapply it and lets Mode 2
		/// sharing pass it on.
		/// </summary>
		private void cmdTwoPagesButton_Click(object sender, RoutedEventArgs e) {
			_maxPagesAcross = 2;
		}

		private void cmdWholePageButton_Click(object sender, RoutedEventArgs e) {
			_maxPagesAcross = 1;
		}

		public event EventHandler RecognizeBarcodeClicked;

		private void cmdRecognizeBarcode_Click(object sender, RoutedEventArgs e) {
			if (RecognizeBarcodeClicked != null) {
				RecognizeBarcodeClicked(this, EventArgs.Empty);
			}
		}

		private void cmdPreviousPage_Click(object sender, RoutedEventArgs e) {
			docViewer.PreviousPage();
			UpdatePaging();
		}

		private void cmdNextPage_Click(object sender, RoutedEventArgs e) {
			docViewer.NextPage();
			UpdatePaging();
		}

		private void cmdFirstPage_Click(object sender, RoutedEventArgs e) {
			docViewer.FirstPage();
			UpdatePaging();
		}

		private void cmdLastPage_Click(object sender, RoutedEventArgs e) {
			docViewer.LastPage();
			UpdatePaging();
		}

		public int CurrentPageNumber { get; set; }

		/// <summary>
		/// Updates at once, then restarts a 1 s background timer for a second pass once the layout
		/// has settled. A burst of calls yields one delayed pass.
		/// </summary>
		private void UpdatePaging() {
			UpdatePagingImpl();

			if (dtPaging == null) {
				dtPaging = new DispatcherTimer(
					TimeSpan.FromSeconds(1),
					DispatcherPriority.Background,
					new EventHandler(UpdatePagingHandler), this.Dispatcher);

				dtPaging.Tag = new WeakReference<TDocumentViewer>(this);
			}
			dtPaging.Stop();
			dtPaging.Start();
		}

		/// <summary>
		/// Static tick handler for dtPaging, matching DisplayZoomImpl: it reaches the control
		/// through the weak reference and stops the timer once the control is gone.
		/// </summary>
		private static void UpdatePagingHandler(object sender, EventArgs e) {
			DispatcherTimer dtPaging = sender as DispatcherTimer;

			if (dtPaging != null) {
				WeakReference<TDocumentViewer> wr = dtPaging.Tag as WeakReference<TDocumentViewer>;

				if (wr != null) {
					TDocumentViewer tdvPaging;
					if (wr.TryGetTarget(out tdvPaging)) {
						tdvPaging.UpdatePagingImpl();
					}
					else {
						dtPaging.Stop();
					}
				}
			}
		}

		private DispatcherTimer dtPaging;

		/// <summary>
		/// The initial-size flags start true and are lowered by the second restore phase. The
		/// offset stores use -1 to mean "nothing stored yet".
		/// </summary>
		private bool _bSizeInitLeft = true;
		private double _LeftOffsetStore = -1;
		private bool _bSizeInitTop = true;
		private double _TopOffsetStore = -1;

		/// <summary>
		/// Estimates the current page as the extent divided evenly by PageCount. The 200 offset
		/// makes a page current once its top is within 200 units of the view's top. Extent 3000
		/// over 3 pages gives 1000 per page, and offset 850 gives (1050/1000) + 1 = page 2. With
		/// PageCount 0 and a positive extent, the estimate is 1, which fails the range check and
		/// lands in the reset branch.
		/// </summary>
		private void UpdatePagingImpl() {
			if (cmdPreviousPage != null && cmdNextPage != null) {
				var sc = docViewer.GetScrollViewer();

				if (sc != null) {
					double top = sc.VerticalOffset;

					double topScrollableHeight = sc.ExtentHeight;

					double Pageheight = (topScrollableHeight / docViewer.PageCount);
					int iCurrentPage = (int)((top + 200) / Pageheight) + 1;

					if (iCurrentPage > 0 && iCurrentPage <= docViewer.PageCount) {
						this.CurrentPageNumber = iCurrentPage;
						txtPage.Text = iCurrentPage.ToString();
						cmdPreviousPage.IsEnabled = iCurrentPage > 1;
						cmdFirstPage.IsEnabled = iCurrentPage > 1;
						cmdNextPage.IsEnabled = iCurrentPage < docViewer.PageCount;
						cmdLastPage.IsEnabled = iCurrentPage < docViewer.PageCount;
					}
					else {
						this.CurrentPageNumber = 1;
						txtPage.Text = "1";
						cmdPreviousPage.IsEnabled = false;
						cmdFirstPage.IsEnabled = false;
						cmdNextPage.IsEnabled = docViewer.PageCount > 1;
						cmdLastPage.IsEnabled = docViewer.PageCount > 1;
					}
				}
				else {
					// Without a scroll viewer the position is unknown, so all four navigation
					// buttons stay enabled.
					cmdNextPage.IsEnabled = true;
					cmdPreviousPage.IsEnabled = true;
					cmdFirstPage.IsEnabled = true;
					cmdLastPage.IsEnabled = true;
				}
			}

			// Every paging update also schedules a zoom-text refresh.
			DisplayZoom();
		}

		/// <summary>
		/// The same condition drives every button. Buttons that were never created, such as the
		/// rotate buttons when Art is not "2", are skipped.
		/// </summary>
		private void UpdateBarcodeRotate() {
			if (cmdRecognizeBarcode != null) {
				cmdRecognizeBarcode.IsEnabled =
						 (BitmapImage != null && _IsImage_CanRotate && _canRotate);
			}

			if (cmdRotate != null) {
				cmdRotate.IsEnabled =
						 (BitmapImage != null && _IsImage_CanRotate && _canRotate);
			}

			if (cmdRotate90Left != null) {
				cmdRotate90Left.IsEnabled =
						 (BitmapImage != null && _IsImage_CanRotate && _canRotate);
			}

			if (cmdRotate90Right != null) {
				cmdRotate90Right.IsEnabled =
						 (BitmapImage != null && _IsImage_CanRotate && _canRotate);
			}
		}

		public double Zoom {
			get {
				return docViewer.Zoom;
			}
			set {
				docViewer.Zoom = value;
			}
		}
		/// <summary>
		/// The getter returns the stored value when there is no scroll viewer, or when no document
		/// is shown and a value was stored (the store is not -1). The setter ignores 0. The first
		/// non-zero value while the store is -1 also seeds _tLeft and raises _bSizeInitLeft. It
		/// scrolls to the right end before the requested offset.
		/// </summary>
		public double Left {
			get {
				var scrollViewer = docViewer.GetScrollViewer();

				if (scrollViewer == null || (docViewer.Document == null && _LeftOffsetStore != -1)) {
					return _LeftOffsetStore;
				}

				return scrollViewer.HorizontalOffset;
			}
			set {
				if (value == 0)
					return;

				if (_LeftOffsetStore == -1) {
					_tLeft = value;
					_bSizeInitLeft = true;
				}

				_LeftOffsetStore = value;

				var scrollViewer = docViewer.GetScrollViewer();

				if (scrollViewer == null) {
					return;
				}

				scrollViewer.ScrollToRightEnd();
				scrollViewer.ScrollToHorizontalOffset(value);
			}
		}
		/// <summary>
		/// Same rules as Left for the vertical offset: 0 is ignored, the first value seeds _tTop
		/// and raises _bSizeInitTop, and the stored value stands in while no document is shown.
		/// </summary>
		public double Top {
			get {
				var scrollViewer = docViewer.GetScrollViewer();

				if (scrollViewer == null || (docViewer.Document == null && _TopOffsetStore != -1)) {
					return _TopOffsetStore;
				}

				return scrollViewer.VerticalOffset;
			}
			set {
				if (value == 0)
					return;

				if (_TopOffsetStore == -1) {
					_bSizeInitTop = true;
					_tTop = value;
				}

				_TopOffsetStore = value;

				var scrollViewer = docViewer.GetScrollViewer();

				if (scrollViewer == null) {
					return;
				}

				scrollViewer.ScrollToVerticalOffset(value);
			}
		}

		/// <summary>
		/// True when an XPS view is assigned or image data is present.
		/// </summary>
		public bool CanSavePosition() {
			return this.Document != null || this.ImageData != null;
		}

		#region public XpsDocument XpsDocument

		/// <summary>
		/// Assigning a new value closes the previous document first. Assigning the same instance
		/// again closes it.
		/// </summary>
		public XpsDocument XpsDocument {
			get {
				return _XpsDocument;
			}
			set {
				if (_XpsDocument != null) {
					_XpsDocument.Close();
				}

				_XpsDocument = value;
			}
		}
		#endregion

		internal void SetMaxPagesAcross(int MaxPagesAcross) {
			_maxPagesAcross = MaxPagesAcross;
		}

		/// <summary>
		/// Writes the zero offsets directly into the saved and stored fields, bypassing the Top and
		/// Left setters, which ignore 0. Later restores and the getters then report 0.
		/// </summary>
		public void ScrollToTop() {
			_tTop = 0;
			_tLeft = 0;
			_TopOffsetStore = 0;
			_LeftOffsetStore = 0;

			var scrollViewer = docViewer.GetScrollViewer();

			if (scrollViewer != null) {
				scrollViewer.ScrollToTop();
			}
		}

		private int _maxPagesAcross = 1;
		private bool _IsImage_CanRotate;
		private MemoryStream _ms;
		/// <summary>
		/// Limits used by DisplayImage both for the decode size and for the page size of the
		/// generated XPS page.
		/// </summary>
		private const int MAX_HEIGHT = 1140;
		private const int MAX_WIDTH = 810;
		private Point _StartPoint;
		private double _tempVerticalOffset;
		private bool _canRotate;

		/// <summary>
		/// True while any same-process viewer window is open, or while any tracked child process
		/// has not exited.
		/// </summary>
		public static bool IsSubWindowOpen() {
			if (_lstDokViewerWindows.ToList().Any(n => n != null)) {
				return true;
			}
			else {
				return _lstDokViewerProcesses.Any(n => n.HasExited == false);
			}
		}

		public static bool IsSubWindowOpenSameProcess() {
			return _lstDokViewerWindows.ToList().Any(n => n != null);
		}

		/// <summary>
		/// Closes same-process windows and ignores their errors. For processes, it only asks them
		/// to close their main window, and they stay in the list.
		/// </summary>
		public static void CloseSubWindows() {
			foreach (var window in _lstDokViewerWindows.ToList()) {
				try {
					if (window != null) {
						window.Close();
					}
				}
				catch {
				}
			}

			foreach (var process in _lstDokViewerProcesses) {
				try {
					process.CloseMainWindow();
				}
				catch {
				}
			}
		}

		/// <summary>
		/// Registers a window in the shared list; its Closed event nulls its slot again.
		/// </summary>
		public static void AddSubWindow(Window w) {
			_lstDokViewerWindows.Add(w);
			w.Closed += new EventHandler(w_Closed);
		}

		public byte[] XPSBytes { get; set; }

		/// <summary>
		/// IndexOf finds the first matching entry, and setting it to null keeps the other indices
		/// stable.
		/// </summary>
		private static void w_Closed(object sender, EventArgs e) {
			var idx = _lstDokViewerWindows.IndexOf(sender as Window);
			_lstDokViewerWindows[idx] = null;
		}

		/// <summary>
		/// Writes the document bytes to a read-only temp file named by a new GUID and opens it with
		/// the system's file association. XLX maps to .xlsx, DOX maps to .docx, and other types are
		/// used as the extension unchanged. Executable-like types are refused before anything is
		/// written.
		/// </summary>
		private void openDoc_Click(object sender, RoutedEventArgs e) {
			if (CurrentDocument != null) {
				string file = "";

				if (CurrentDocument.Typ == "XLX")
					file = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".xlsx";
				else if (CurrentDocument.Typ == "DOX")
					file = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".docx";
				else if (IsExecutableType(CurrentDocument.Typ)) {
					_connector.ShowError("Dieser Dateityp kann nicht geöffnet werden.");
					return;
				}
				else
					file = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + "." + CurrentDocument.Typ;

				try {
					System.IO.File.WriteAllBytes(file, CurrentDocument.ImageBytes);
					File.SetAttributes(file, FileAttributes.ReadOnly);

					Process.Start(file);
				}
				catch (System.Exception ex) {
					_logger.LogError(ex, "Fehler beim Öffnen der Datei.");
					_connector.ShowError("Fehler beim Öffnen der Datei.");
				}
			}
		}

		/// <summary>
		/// Empty types, or types with any character that is not a letter or digit (such as
		/// "pdf.exe"), count as executable. The list comparison is case-insensitive, so "EXE"
		/// returns true.
		/// </summary>
		private static bool IsExecutableType(string typ) {
			if (string.IsNullOrEmpty(typ) || !typ.All(char.IsLetterOrDigit))
				return true;

			return new[] { "exe", "com", "bat", "cmd", "scr", "pif", "vbs", "vbe", "js", "jse", "wsf", "wsh",
				"ps1", "psm1", "msi", "msp", "hta", "cpl", "lnk", "reg", "jar", "dll", "url", "inf", "scf",
				"msc", "application", "gadget", "sct", "xbap" }.Contains(typ.ToLowerInvariant());
		}

		public const string IMGURI = @"pack://application:,,,/ElroZo.UI;component/Images/";

		/// <summary>
		/// Defaults to "0". The constructor hides the not-assigned marker for "0" and "1", and
		/// CheckToolbar adds the rotate buttons only for "2".
		/// </summary>
		public static readonly DependencyProperty ArtProperty = DependencyProperty.Register("Art", typeof(string), typeof(TDocumentViewer), new PropertyMetadata("0"));
		private static readonly ResourceKey _ControlTemplateKey
			= new ComponentResourceKey(typeof(TDocumentViewer), "TDocumentViewerOCRControlTemplate");
		public string Art {
			get { return (string)GetValue(ArtProperty); }
			set { SetValue(ArtProperty, value); }
		}

		/// <summary>
		/// Once the PDF viewer reports any non-blank error, it is removed from its container and
		/// the field is set to null, and the fallback container is shown. From then on,
		/// RefreshDocument and Clear take their pdfViewer-null branches.
		/// </summary>
		private static void WebView2ErrorHandler(
			DependencyObject d, DependencyPropertyChangedEventArgs e) {
			TDocumentViewer viewer = d as TDocumentViewer;

			if (viewer != null) {
				if (!string.IsNullOrWhiteSpace(e.NewValue as string)) {
					viewer.pdfViewContainer.Children.Clear();
					viewer.pdfViewer = null;
					viewer.pdfViewContainer.Background = null;
					viewer.fallBackPdfViewContainer.Visibility = Visibility.Visible;
				}
			}
		}

		public static readonly DependencyProperty PDFViewerErrorTextProperty =
		 DependencyProperty.Register("PDFViewerErrorText", typeof(string), typeof(TDocumentViewer),
		 new PropertyMetadata(string.Empty, WebView2ErrorHandler));

		public string PDFViewerErrorText {
			get { return (string)GetValue(PDFViewerErrorTextProperty); }
			set { SetValue(PDFViewerErrorTextProperty, value); }
		}
		ScanData _currentDocument = null;

		/// <summary>
		/// Enabling selection switches the control template to the OCR template from the
		/// application resources; disabling it sets the template to null.
		/// </summary>
		public bool AllowSelection {
			get { return _AllowSelection; }
			set
			{
				this.Template = value ? System.Windows.Application.Current.Resources[_ControlTemplateKey] as ControlTemplate : null;
				_AllowSelection = value;
			}
		}

		public string SelectedText { get; set; }

		/// <summary>
		/// Rectangle in overlay coordinates from the last completed drag. It is null until then,
		/// and GetSelection needs it set.
		/// </summary>
		private Rect? Selection {
			get;

			set;
		}

		public BitmapImage BitmapImage { get; private set; }

		private bool _IsUserDrawing = false;
		private bool _AllowSelection = false;
		/// <summary>
		/// Set after the toolbar has been extended, so CheckToolbar does not add the controls a
		/// second time.
		/// </summary>
		private bool ToolBarSet = false;
		private XpsDocument _XpsDocument;

		Button cmdRecognizeBarcode, cmdRotate, cmdRotate90Left, cmdRotate90Right, cmdNextPage, cmdPreviousPage, cmdFirstPage, cmdLastPage, cmdPrintDefault,
			cmdActualSizeButton, cmdPageWidthButton, cmdTwoPagesButton, cmdWholePageButton, cmdZoomInButton, cmdZoomOutButton, cmdFindPreviousButton,
			cmdFindNextButton, cmdOpenInNewWindow;

		TextBox txtFindTextBox, txtPage, txtZoom;

		QUAVABEXFocusManager focusManager;
	}
}
