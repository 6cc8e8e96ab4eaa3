using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using QUAVABEX.UI.Base.Views;

namespace QUAVABEX.UI
{
  /// <summary>
  /// Helpers for windows and their elements that go past WPF to the native window.
  /// </summary>
  public static class WindowExtension
  {
    /// <summary>
    /// Enables or disables the native window, so it takes no input at all while disabled (as under a
    /// modal dialog). A window without a handle yet is left alone.
    /// </summary>
    public static void SetNativeEnabled(this Window window, bool enabled)
    {
      if (window == null)
        return;
      var handle = new WindowInteropHelper(window).Handle;
      if (handle != System.IntPtr.Zero)
        BaseWindow.EnableWindow(handle, enabled);
    }

    /// <summary>
    /// The screen position of a point of the element in device-independent units (as Window.Left and
    /// Top take them), unlike PointToScreen, which gives device pixels.
    /// </summary>
    public static Point PointToScreenWithoutScaling(this Visual element, Point point)
    {
      var screenPoint = element.PointToScreen(point);
      var source = PresentationSource.FromVisual(element);
      return source?.CompositionTarget == null ? screenPoint : source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
    }
  }
}
