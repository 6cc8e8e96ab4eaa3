using System.Windows;
using System.Windows.Interop;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Der Bildschirm, auf dem ein Fenster liegt, mit Arbeitsbereich in Bildschirmpunkten.
	/// </summary>
	public class WpfScreen
	{
		private readonly System.Windows.Forms.Screen _screen;

		private WpfScreen(System.Windows.Forms.Screen screen)
		{
			_screen = screen;
		}

		public static WpfScreen GetScreenFrom(Window window)
		{
			var handle = window != null ? new WindowInteropHelper(window).Handle : System.IntPtr.Zero;
			var screen = handle != System.IntPtr.Zero ? System.Windows.Forms.Screen.FromHandle(handle) : System.Windows.Forms.Screen.PrimaryScreen;
			return new WpfScreen(screen);
		}

		public Rect WorkingArea
		{
			get
			{
				var area = _screen.WorkingArea;
				return new Rect(area.X, area.Y, area.Width, area.Height);
			}
		}

		public Rect DeviceBounds
		{
			get
			{
				var bounds = _screen.Bounds;
				return new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			}
		}

		public bool IsPrimary => _screen.Primary;
	}
}
