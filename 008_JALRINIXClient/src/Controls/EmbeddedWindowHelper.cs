/*
 * Shows a hosted control in a borderless, transparent, modal child window laid over the owning
 * BaseWindow. The child's EmbeddedContainer grid leaves a rectangular hole over a chosen
 * wrap-around control, so that control stays visible. ShowEmbeddedWindow builds the window, wires
 * document-selection events when the hosted DataContext implements IDocumentSelectionInterface,
 * disables the parent and queues the first PositionWindow at Render priority. PositionWindow
 * covers the parent's first FrameworkElement child and sizes the grid's rows and columns from the
 * wrap-around control, keeping the result in _lastPosition for when that control can't be found.
 * Zoom, size and location changes rerun it; CloseEmbeddedWindow unhooks events, re-enables the
 * parent, then fades and closes the window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using QUAVABEX.Threading;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using Unity;

namespace JALRINIX.Client.Controls
{
  public class EmbeddedWindowHelper
  {
    /// <summary>
    /// Owning window, looked up once on the first show and reused on every later show and close.
    /// </summary>
    private BaseWindow _parent;
    /// <summary>
    /// The open child window; null when none is shown, which makes PositionWindow return at once
    /// and CloseEmbeddedWindow return after unhooking zoom.
    /// </summary>
    private EmptyWindow _childWindow;
    private IZoomService _zoomService;
    private FrameworkElement _wrapAroundElement;
    /// <summary>
    /// Only compared in PositionWindow's fallback branch: its size and _captureZoom must match the
    /// window and zoom before it is used as a background brush.
    /// </summary>
    private FixedPage _capture;
    private double _captureZoom;
    /// <summary>
    /// Guards against nested PositionWindow calls, since moving or resizing the window inside it
    /// can raise the handlers that call it again.
    /// </summary>
    private bool _isPositioning;
    /// <summary>
    /// Layout from the last complete positioning, replayed when the parent or wrap-around control
    /// can't be found.
    /// </summary>
    private EmbeddedWindowPosition? _lastPosition;
    private EmbeddedContainer _eContainer;
    /// <summary>
    /// DocAndQueue found under the parent on each show; its width sizes the right overlay column
    /// when the document area is shown.
    /// </summary>
    private DocAndQueue _docViewerParent;

    /// <summary>
    /// Function that calculates how much width, height and margins the embedded window should have for a given button width, width and height.
    /// </summary>
    /// <param name="windowWidth">the width of the window</param>
    /// <param name="holeWidth">the width of the hole in the window (determined by parent)</param>
    /// <param name="height">the height of the window (and of the hole)</param>
    private static void Adjust(ref double windowWidth, ref double holeWidth, ref double height, ref double marginLeft, ref double marginRight)
    {
    }

    /// <summary>
    /// Defines how to find the control that wraps around (that the hole is cut out for)
    /// </summary>
    public FindControlToWrapAroundDelegate FindControlToWrapAround { get; set; }

    /// <summary>
    /// Function that defines the placement of the window
    /// </summary>
    public WindowPlacementDelegate WindowPlacement { get; set; } = (c, e) => true;

    /// <summary>
    /// Function that defines whether a border should be drawn around the control.
    /// </summary>
    public bool BorderAroundControl { get; set; }

    /// <summary>
    /// Function that defines window width, width of the cutout and height depending on the window width and height.
    /// </summary>
    public AdjustWidthMarginLeftMarginRightDelegate AdjustMeasurements { get; set; } = Adjust;

    /// <summary>
    /// Copied from the hosted control's WindowWidth on show; when that has no value, the previous
    /// value is kept.
    /// </summary>
    public int? DesiredWindowWidth { get; internal set; }

    public EmbeddedWindowHelper(FrameworkElement wrapAroundElement)
    {
      _wrapAroundElement = wrapAroundElement;
      // By default the hole is cut for the element given here; callers may replace this delegate
      // to target another control.
      FindControlToWrapAround = () => _wrapAroundElement;
    }

    /// <summary>
    /// Zeigt ein eingebettetes Fenster an
    /// </summary>
    /// <param name="controlToHost">Steuerelement, das eingebettet werden soll</param>
    public void ShowEmbeddedWindow(BaseUserControl controlToHost, bool shouldAnimate)
    {
      // The hosted control's Unity container supplies both the EmptyWindow and the IZoomService.
      var ioc = controlToHost.UnityContainer;

      if (_parent == null)
      {
        _parent = _wrapAroundElement.FindVisualParent<BaseWindow>();
      }

      _docViewerParent = _parent.FindVisualChild<DocAndQueue>();

      // Passed to CaptureBackground once the deferred Render callback runs.
      var subGrid = _parent.FindVisualChild<Grid>();

      var window = ioc.Resolve<EmptyWindow>();

      _eContainer = new EmbeddedContainer();
      window.Content = _eContainer;

      _eContainer.InnerContainer.Child = controlToHost;

      // NaN makes the hosted control size automatically to the container column instead of keeping
      // a fixed width.
      controlToHost.Width = double.NaN;

      var docSelectionInterface = controlToHost?.DataContext as IDocumentSelectionInterface;
      if (docSelectionInterface != null)
      {
        // The document area is shown only when the view model can take part in document selection;
        // PositionWindow also checks this visibility before sizing the right overlay column.
        _eContainer.SetDocumentAreaVisible(true);
        // Bezeichner am UI registrieren
        docSelectionInterface.GetDocumentSelection += OnDsiOnGetDocumentSelection;
        // Object ans UI übergeben
        docSelectionInterface.SetQueueSelectedItem += DsiOnSetQueueSelectedItem;
        // Dokumente für das Object ans UI übergeben
        docSelectionInterface.SetDocumentsForViewModel += DsiOnSetDocumentsForViewModel;
      }
      else
      {
        _eContainer.SetDocumentAreaVisible(false);
      }

      if (controlToHost.WindowWidth.HasValue)
      {
        DesiredWindowWidth = controlToHost.WindowWidth;
      }

      window.Title = controlToHost.Title;

      window.IsSingleInstanceOnly = controlToHost.IsSingleInstanceOnly;
      window.WindowStartupLocation = WindowStartupLocation.Manual;
      window.WindowStyle = WindowStyle.None;
      window.AllowsTransparency = true;
      window.Background = Brushes.Transparent;
      window.ResizeMode = ResizeMode.NoResize;
      window.IsModal = true;
      window.ShowInTaskbar = false;
      // Owner is the parent, which CloseEmbeddedWindow uses again to re-enable it through
      // window.Owner.
      window.Owner = _parent;

      _childWindow = window;
      _zoomService = ioc.Resolve<IZoomService>();

      if (shouldAnimate)
      {
        // Starting fully transparent, with the inner content at 0.25, gives the fade-in below its
        // start values.
        window.Opacity = 0;
        _eContainer.InnerContainer.Opacity = 0.25;
      }

      // Queued rather than run now, so Show below happens first and positioning, the DataContext
      // and the fade-in run once the window exists and _childWindow is set.
      window.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(async () =>
        {
          PositionWindow();

          window.DataContext = controlToHost.DataContext;

          if (shouldAnimate)
          {
            // The window fades to opacity 1 over 0.2 s with ease-in; 100 ms later the inner
            // content fades from 0.25 to 1 over 0.2 s with ease-out, so the two overlap.
            await window.Dispatcher.BeginInvoke(DispatcherPriority.Render,
              new Action(async () =>
              {
                var dblAnimation = new DoubleAnimation(1, TimeSpan.FromSeconds(0.2));
                dblAnimation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
                window.BeginAnimation(UIElement.OpacityProperty, dblAnimation);

                await Task.Delay(100);

                dblAnimation = new DoubleAnimation(1, TimeSpan.FromSeconds(0.2));
                dblAnimation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                // Null-conditional because the container field may already be cleared or replaced
                // by the time this delayed step runs.
                _eContainer?.InnerContainer.BeginAnimation(UIElement.OpacityProperty, dblAnimation);
              }));
          }

          CaptureBackground(subGrid);
        }));

      // Any zoom, size or move of either window reruns PositionWindow so the hole keeps tracking
      // the wrap-around control.
      _zoomService.ZoomFactorChanged += RepositionWindow;
      window.SizeChanged += RepositionWindow;
      window.LocationChanged += RepositionWindow;
      _parent.SizeChanged += RepositionWindow;
      _parent.LocationChanged += RepositionWindow;

      // The parent stops taking mouse input and SetNativeEnabled(false) is called on it while the
      // overlay is shown; both are undone on close.
      _parent.IsHitTestVisible = false;
      _parent.SetNativeEnabled(false);

      window.Show();
    }

    /// <summary>
    /// Schließt ein eingebettetes Fenster
    /// </summary>
    /// <param name="shouldAnimate">Gibt an, ob das eingebettete Fenster ausgeblendet werden soll</param>
    public void CloseEmbeddedWindow(bool shouldAnimate)
    {
      // Zoom is unhooked before the null check, so calling this with no window open still detaches
      // it.
      if (_zoomService != null)
      {
        _zoomService.ZoomFactorChanged -= RepositionWindow;
      }

      _zoomService = null;

      var window = _childWindow;
      if (window == null)
      {
        return;
      }

      // Cleared before the fade-out, so repositioning events during the animation return early in
      // PositionWindow.
      _childWindow = null;

      _parent.IsHitTestVisible = true;
      _parent.SizeChanged -= RepositionWindow;
      _parent.LocationChanged -= RepositionWindow;

      // The container is read back from the window itself, as the one the DataContext handlers
      // were attached for.
      _eContainer = window.Content as EmbeddedContainer;
      if (_eContainer != null)
      {
        var docSelectionInterface = window.DataContext as IDocumentSelectionInterface;
        if (docSelectionInterface != null)
        {
          // Bezeichner am UI registrieren
          docSelectionInterface.GetDocumentSelection -= OnDsiOnGetDocumentSelection;

          // Object ans UI übergeben
          docSelectionInterface.SetQueueSelectedItem -= DsiOnSetQueueSelectedItem;

          // Dokumente für das Object ans UI übergeben
          docSelectionInterface.SetDocumentsForViewModel -= DsiOnSetDocumentsForViewModel;
        }

        // Blocks clicks on the fading content, since closing finishes only after the animation.
        _eContainer.IsHitTestVisible = false;
        window.Owner.SetNativeEnabled(true);

        // Run without awaiting; an exception in the close sequence is logged instead of reaching
        // the caller.
        CloseEmbeddedWindowInternal(window, _eContainer, shouldAnimate).FireAndLogException(BDSUILog.Logger, "Fehler bei CloseEmbeddedWindowInternal.");
      }
    }

    /// <summary>
    /// With animation, the window fades to 0 over 0.2 s, the inner content starts its own 0.2 s
    /// fade 100 ms later, and a further 200 ms wait lets it end before Close, about 300 ms in all.
    /// </summary>
    private static async Task CloseEmbeddedWindowInternal(EmptyWindow window, EmbeddedContainer econtainer, bool shouldAnimate)
    {
      if (shouldAnimate)
      {
        var dblAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.2));
        dblAnimation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn };
        window.BeginAnimation(UIElement.OpacityProperty, dblAnimation);

        await Task.Delay(100);

        dblAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.2));
        dblAnimation.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        econtainer.InnerContainer.BeginAnimation(UIElement.OpacityProperty, dblAnimation);

        await Task.Delay(200);
      }

      window.Close();
    }

    private void CaptureBackground(Grid subGrid)
    {
      // Capturing the window's background no longer works, because
      // the parent may be a compound control that has controls inside, that
      // are isolated inside (private) adorners on a private canvas in Z-Order.
    }

    /// <summary>
    /// Liefert den im UI selektierten Bezeichner.
    /// </summary>
    public string OnDsiOnGetDocumentSelection()
    {
      // Falls back to an empty string rather than null when no container or DocAndQueue is
      // present.
      return _eContainer?.docAndQueue?.GetDocumentSelectedText() ?? "";
    }

    /// <summary>
    /// Setzt das Object zum View Model im UI
    /// </summary>
    private void DsiOnSetQueueSelectedItem(object item)
    {
      if (_eContainer?.docAndQueue != null)
      {
        // A null item leaves the current queue selection unchanged, but document selection is
        // still turned off in both cases.
        if (item != null)
        {
          _eContainer.docAndQueue.SetQueueSelectedItem(item);
        }
        _eContainer.docAndQueue.IsDocumentSelectionEnabled = false;
      }
    }

    /// <summary>
    /// Setzt die Dokumente für das View Model im UI
    /// </summary>
    private void DsiOnSetDocumentsForViewModel(object vm)
    {
      if (_eContainer?.docAndQueue != null)
      {
        _eContainer.docAndQueue.ReferencedItem = new object();
        // Binds the document list to the view model's Dokumente property, so changes to that
        // property show up without another call.
        _eContainer.docAndQueue.pvLB.Dokumente.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Dokumente") { Source = vm });
      }
    }

    /// <summary>
    /// Shared handler for zoom, size and location events, whose arguments are ignored.
    /// </summary>
    private void RepositionWindow(object sender, EventArgs e)
    {
      PositionWindow();
    }

    public void PositionWindow()
    {
      if (_isPositioning ||
          _childWindow == null)
      {
        return;
      }

      var window = _childWindow;
      var eContainer = window.Content as EmbeddedContainer;

      // Unlike the cached _parent, the parent is looked up fresh on every call, so a detached
      // wrap-around element sends the code to the fallback branch.
      var parent = _wrapAroundElement.FindVisualParent<BaseWindow>();
      var ctw = FindControlToWrapAround();

      if (parent == null ||
          ctw == null)
      {
        // Nothing can be replayed before the first complete positioning, so the window is left
        // where it is.
        if (_lastPosition == null)
        {
          return;
        }

        var last = _lastPosition.Value;

        var mainGrid = last.parent.FindVisualChild<FrameworkElement>();

        window.Left = mainGrid.PointToScreenWithoutScaling(new Point()).X;
        window.Top = mainGrid.PointToScreenWithoutScaling(new Point()).Y;
        window.Width = mainGrid.ActualWidth;
        window.Height = mainGrid.ActualHeight;

        // Same row and height layout as the main branch below, but taken from the stored values
        // instead of measuring the wrap-around control.
        if (last.top)
        {
          eContainer.HoleTopHeight.Height = new GridLength(0);
          eContainer.HoleBottomHeight.Height = new GridLength(last.holeHeight);
          Grid.SetRow(eContainer.Container, 0);
          eContainer.Container.VerticalAlignment = VerticalAlignment.Bottom;
        }
        else
        {
          eContainer.HoleTopHeight.Height = new GridLength(last.holeHeight);
          eContainer.HoleBottomHeight.Height = new GridLength(0);
          Grid.SetRow(eContainer.Container, 2);
          eContainer.Container.VerticalAlignment = VerticalAlignment.Stretch;
        }

        eContainer.OverlayTop.Height = new GridLength(last.overlayTopHeight);
        eContainer.OverlayLeft.Width = new GridLength(last.overlayLeft);

        eContainer.InnerWindowWidth.Width = new GridLength(last.desiredWidth);

        // The zoom factor counts as 1 when no zoom service is set.
        if (_capture != null && _capture.Width == window.Width && _capture.Height == window.Height)
        {
          if (_captureZoom == (_zoomService?.ZoomFactor ?? 1))
          {
            eContainer.Background = new VisualBrush(_capture);
          }
        }

        return;
      }

      _isPositioning = true;

      var pos = new EmbeddedWindowPosition() { parent = parent };

      eContainer.Background = Brushes.Transparent;

      // The window covers this first FrameworkElement under the parent, in screen coordinates
      // taken without scaling.
      var dtw = parent.FindVisualChild<FrameworkElement>();

      window.Left = dtw.PointToScreenWithoutScaling(new Point()).X;
      window.Top = dtw.PointToScreenWithoutScaling(new Point()).Y;
      window.Width = dtw.ActualWidth;
      window.Height = dtw.ActualHeight;

      // True puts the hosted content in row 0, bottom-aligned above the hole; false puts it in row
      // 2, stretched below it. The default delegate always returns true.
      var reposition = WindowPlacement(eContainer, ctw);

      // With a border, a negative left margin widens the window: a 400-wide control gives
      // windowWidth 400 - (-13) - 0 = 413.
      double marginLeft = BorderAroundControl ? -13 : 0;

      double marginRight = 0;
      double ctwActualWidth = ctw.ActualWidth;
      double ctwActualHeight = ctw.ActualHeight;

      var windowWidth = ctw.ActualWidth - marginLeft - marginRight;

      // The delegate may change any of the five values by ref; the default Adjust leaves them
      // unchanged.
      AdjustMeasurements(ref windowWidth, ref ctwActualWidth, ref ctwActualHeight, ref marginLeft, ref marginRight);

      var innerWidth = windowWidth;

      eContainer.HoleWidth.Width = new GridLength(ctwActualWidth);

      pos.top = reposition;
      pos.holeHeight = ctwActualHeight;

      if (reposition)
      {
        eContainer.HoleTopHeight.Height = new GridLength(0);
        eContainer.HoleBottomHeight.Height = new GridLength(ctwActualHeight);
        Grid.SetRow(eContainer.Container, 0);
        eContainer.Container.VerticalAlignment = VerticalAlignment.Bottom;
      }
      else
      {
        eContainer.HoleTopHeight.Height = new GridLength(ctwActualHeight);
        eContainer.HoleBottomHeight.Height = new GridLength(0);
        Grid.SetRow(eContainer.Container, 2);
        eContainer.Container.VerticalAlignment = VerticalAlignment.Stretch;
      }

      var thisToMainGrid = ctw.TransformToAncestor(dtw).Transform(new Point());
      // The control's offset is divided by the zoom factor: an X offset of 240 at zoom 1.2 gives
      // 200, plus a margin of -13 makes overlayLeft 187.
      double overlayTopHeight = thisToMainGrid.Y / _zoomService.ZoomFactor;
      double overlayLeft = thisToMainGrid.X / _zoomService.ZoomFactor + marginLeft;

      pos.overlayTopHeight = overlayTopHeight;
      pos.overlayLeft = overlayLeft;
      pos.desiredWidth = innerWidth;

      eContainer.OverlayTop.Height = new GridLength(overlayTopHeight);
      eContainer.OverlayLeft.Width = new GridLength(overlayLeft);

      eContainer.InnerWindowWidth.Width = new GridLength(innerWidth);
      eContainer.BorderAroundHoleBottom.Visibility = BorderAroundControl ? Visibility.Visible : Visibility.Collapsed;

      // Wenn es einen DocViewer gibt, dann muss die rechte Overlay-Spalte die Breite des DocViewer abdecken
      if (_docViewerParent != null && _eContainer.DocumentArea.Visibility == Visibility.Visible)
      {
        // Without a DocAndQueue, or when the document area is hidden, the right overlay column
        // keeps its previous width.
        eContainer.OverlayRight.Width = new GridLength(_docViewerParent.ActualWidth);
      }

      _isPositioning = false;
      // Stored only after a full pass, so the fallback always replays measured values.
      _lastPosition = pos;
    }

    public delegate FrameworkElement FindControlToWrapAroundDelegate();

    /// <summary>
    /// Returns whether the hosted content goes above the hole (true) or below it (false).
    /// </summary>
    public delegate bool WindowPlacementDelegate(EmbeddedContainer container, FrameworkElement wrapAroundElement);

    public delegate string DocumentSelectionEvent();

    public delegate void SetQueueSelectedItemEvent(object item);

    public delegate void SetDocumentsForViewModelEvent(object viewModel);

    /// <summary>
    /// Ref parameters let an implementation rewrite window width, hole width, height and both
    /// margins together before they are applied.
    /// </summary>
    public delegate void AdjustWidthMarginLeftMarginRightDelegate(ref double windowWidth, ref double holeWidth, ref double height, ref double marginLeft, ref double marginRight);

    /// <summary>
    /// Snapshot of one positioning pass: the parent it measured against and the grid sizes it set.
    /// </summary>
    private struct EmbeddedWindowPosition
    {
      public BaseWindow parent;
      public double holeHeight;
      public bool top;
      public double overlayTopHeight;
      public double overlayLeft;
      public double desiredWidth;
    }

    public enum ResizeModeEnum
    {
      AdjustWidthToChild = 0,
      AdjustWidthToWrapAroundElement = 1
    }
  }
}
