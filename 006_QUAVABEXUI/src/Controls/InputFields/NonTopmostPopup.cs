using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace QUAVABEX.UI.Controls.InputFields
{
	/// <summary>
	/// Feste Lage des Popups zu seinem PlacementTarget.
	/// </summary>
	public enum FixedPlacementMode
	{
		None,
		Bottom,
		Top,
		Left,
		Right
	}

	/// <summary>
	/// Popup, das (solange IsTopmost false ist) nicht über allen Fenstern liegt, sondern nur über seinem eigenen: beim
	/// Öffnen und beim Aktivieren des Fensters wird es aus der Topmost-Ebene genommen.
	/// </summary>
	public class NonTopmostPopup : Popup
	{
		public static readonly DependencyProperty IsTopmostProperty =
			DependencyProperty.Register(nameof(IsTopmost), typeof(bool), typeof(NonTopmostPopup), new PropertyMetadata(false, OnIsTopmostChanged));

		public static readonly DependencyProperty FixedPlacementProperty =
			DependencyProperty.Register(nameof(FixedPlacement), typeof(FixedPlacementMode), typeof(NonTopmostPopup), new PropertyMetadata(FixedPlacementMode.None, OnFixedPlacementChanged));

		/// <summary>
		/// Liegt das Popup im gezoomten Bereich eines Fensters, wird der Zoom des Fensters für seinen Inhalt aufgehoben.
		/// </summary>
		public static readonly DependencyProperty IsInZoomAreaProperty =
			DependencyProperty.Register(nameof(IsInZoomArea), typeof(bool), typeof(NonTopmostPopup), new PropertyMetadata(false));

		private Window _hostWindow;

		public bool IsTopmost
		{
			get { return (bool)GetValue(IsTopmostProperty); }
			set { SetValue(IsTopmostProperty, value); }
		}

		public FixedPlacementMode FixedPlacement
		{
			get { return (FixedPlacementMode)GetValue(FixedPlacementProperty); }
			set { SetValue(FixedPlacementProperty, value); }
		}

		public bool IsInZoomArea
		{
			get { return (bool)GetValue(IsInZoomAreaProperty); }
			set { SetValue(IsInZoomAreaProperty, value); }
		}

		/// <summary>
		/// Schließt und öffnet ein offenes Popup, damit es neu platziert wird (z. B. nach einer Zoomänderung).
		/// </summary>
		public void ReOpen()
		{
			if (!IsOpen)
				return;
			IsOpen = false;
			IsOpen = true;
		}

		private static void OnIsTopmostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var popup = (NonTopmostPopup)d;
			if (popup.IsOpen)
				popup.SetTopmost((bool)e.NewValue);
		}

		private static void OnFixedPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var popup = (NonTopmostPopup)d;
			switch ((FixedPlacementMode)e.NewValue)
			{
				case FixedPlacementMode.Bottom: popup.Placement = PlacementMode.Bottom; break;
				case FixedPlacementMode.Top: popup.Placement = PlacementMode.Top; break;
				case FixedPlacementMode.Left: popup.Placement = PlacementMode.Left; break;
				case FixedPlacementMode.Right: popup.Placement = PlacementMode.Right; break;
			}
		}

		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);
			SetTopmost(IsTopmost);
			if (IsInZoomArea && Child is FrameworkElement child && Window.GetWindow(PlacementTarget ?? this)?.Content is FrameworkElement windowContent
				&& windowContent.LayoutTransform is System.Windows.Media.ScaleTransform zoom && zoom.ScaleX != 0 && zoom.ScaleY != 0)
				child.LayoutTransform = new System.Windows.Media.ScaleTransform(1 / zoom.ScaleX, 1 / zoom.ScaleY);
			var window = Window.GetWindow(PlacementTarget ?? this);
			if (window != _hostWindow)
			{
				if (_hostWindow != null)
					_hostWindow.Activated -= HostWindow_Activated;
				_hostWindow = window;
				if (_hostWindow != null)
					_hostWindow.Activated += HostWindow_Activated;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			if (_hostWindow != null)
				_hostWindow.Activated -= HostWindow_Activated;
			_hostWindow = null;
			base.OnClosed(e);
		}

		private void HostWindow_Activated(object sender, EventArgs e)
		{
			if (IsOpen)
				SetTopmost(IsTopmost);
		}

		private void SetTopmost(bool topmost)
		{
			if (Child == null || !(PresentationSource.FromVisual(Child) is HwndSource source))
				return;
			var hwnd = source.Handle;
			if (!GetWindowRect(hwnd, out var rect))
				return;
			SetWindowPos(hwnd, topmost ? HWND_TOPMOST : HWND_NOTOPMOST, rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top, SWP_NOACTIVATE | SWP_NOOWNERZORDER | SWP_NOSIZE | SWP_NOMOVE);
		}

		private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
		private const uint SWP_NOSIZE = 0x0001;
		private const uint SWP_NOMOVE = 0x0002;
		private const uint SWP_NOACTIVATE = 0x0010;
		private const uint SWP_NOOWNERZORDER = 0x0200;

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
	}
}
