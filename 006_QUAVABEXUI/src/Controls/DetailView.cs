/*
 * Base for detail views that scale their scrollView content to the hosting window. On load the
 * view reads IsOwnWindow from its view model, subscribes to the parent BaseWindow's size and zoom
 * events and calls RecalcZoom, which computes a factor, stores it in ZoomFactorExtra and applies
 * it as a ScaleTransform. Unload removes the handlers and restores the zoom captured at load.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Base.ViewModels;
using System.Windows.Media;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls
{
  public class DetailView : BaseUserControl
  {
    #region Member

    private bool? _isOwnWindow;
    private BaseWindow _parentWindow;

    private double _originalWidth;
    private double _zoomFactorExtraBase;
    #endregion

    public override void Initialize()
    {
      base.Initialize();
      // The wait cursor stays until the dispatcher reaches Input priority, after pending
      // higher-priority work such as loading and rendering.
      Mouse.OverrideCursor = Cursors.Wait;
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        Mouse.OverrideCursor = null;
      }), DispatcherPriority.Input);
      this.Loaded += this.DetailView_Loaded;
      this.Unloaded += this.DetailView_Unloaded;
      this.SnapsToDevicePixels = true;
    }


    public override void EndInit()
    {
      base.EndInit();
      // Width from markup is captured once so each rescale multiplies the original width instead
      // of compounding.
      _originalWidth = this.Width;
    }


    private void DetailView_Loaded(object sender, RoutedEventArgs e)
    {
      IWindowViewModel vm = this.DataContext as IWindowViewModel;
      ((this.FindVisualParent<Window>() as BaseWindow))?.RecalcWindowSize(false);

      // DataContext must implement IWindowViewModel here, or vm is null and this line throws.
      _isOwnWindow = vm.IsOwnWindow;



      _parentWindow = this.FindVisualParent<BaseWindow>(); ;
      _parentWindow.SizeChanged += this._parentWindow_SizeChanged;
      _parentWindow.ZoomChanged += this._parentWindow_ZoomChanged;
      // The zoom in effect at load is the starting factor for every recalculation and the value
      // restored on unload.
      _zoomFactorExtraBase = ZoomFactorExtra;

      this.RecalcZoom();

    }

    private void _parentWindow_ZoomChanged()
    {
      this.RecalcZoom();
    }

    private void _parentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.RecalcZoom();
    }

    private void RecalcZoom()
    {
      FrameworkElement scrollView = FindName("scrollView") as FrameworkElement;
      if (scrollView != null)
      {
        var screen = WpfScreen.GetScreenFrom(_parentWindow);

        double factor = _zoomFactorExtraBase;

        if (_isOwnWindow is false)
        {
          var windowWidth = _parentWindow.ActualWidth;
          // Embedded views scale with window width, clamped to 1.0 to 1.3: a 1600-wide window
          // gives 1.25, 1000 gives 1.0, 2000 gives 1.3.
          factor = Math.Max(1.0, Math.Min(windowWidth / 1280.0, 1.3));
          this.Width = this._originalWidth * factor;
        }
        else
        {
          if (factor != 1)
          {
            var window = this.FindVisualParent<Window>();
            if (_isOwnWindow is true && window is not null && window.WindowState == WindowState.Maximized)
            {
              // A maximized own window can raise the factor to working-area width over 1280, so
              // 1920 gives 1.5.
              factor = Math.Max(factor, screen.WorkingArea.Width / 1280.0);
            }
          }

          // Screens at most 1024 wide get an extra 0.2.
          if (screen.WorkingArea.Width <= 1024)
          {
            factor += 0.2;
          }
        }

        this.ZoomFactorExtra = factor;
        scrollView.LayoutTransform = new ScaleTransform();
        (scrollView.LayoutTransform as ScaleTransform).ScaleX = ZoomFactorExtra;
        (scrollView.LayoutTransform as ScaleTransform).ScaleY = ZoomFactorExtra;
      }


      // Runs after every recalculation, even when no scrollView was found, so subclasses can
      // adjust their own layout.
      this.AfterRecalcZoom();
    }

    public virtual void AfterRecalcZoom()
    {

    }
    private void DetailView_Unloaded(object sender, RoutedEventArgs e)
    {
      if (_parentWindow is not null)
      {
        _parentWindow.SizeChanged -= this._parentWindow_SizeChanged;
        _parentWindow.ZoomChanged -= this._parentWindow_ZoomChanged;
        this.ZoomFactorExtra = _zoomFactorExtraBase;
      }
    }


    public double GetHeightOfButtonView()
    {
      var buttonView = this.FindVisualChild<DetailButtonView>();
      if (buttonView is not null)
      {
        return buttonView.ActualHeight;
      }
      // Zero when no DetailButtonView is in the visual tree.
      return 0;
    }

  }
}
