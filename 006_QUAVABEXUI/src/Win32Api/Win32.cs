using System;
using System.Runtime.InteropServices;

namespace QUAVABEX.UI.Win32Api
{
	/// <summary>
	/// Aufrufe der Windows-API für Fensterlage und Cloaking.
	/// </summary>
	public static class Win32
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			/// <summary>Das Rechteck mit den (gerundeten) Kanten von rect.</summary>
			public RECT(System.Windows.Rect rect)
			{
				Left = (int)Math.Round(rect.Left);
				Top = (int)Math.Round(rect.Top);
				Right = (int)Math.Round(rect.Right);
				Bottom = (int)Math.Round(rect.Bottom);
			}

			public int Width => Right - Left;
			public int Height => Bottom - Top;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPLACEMENT
		{
			public int length;
			public int flags;
			public uint showCmd;
			public POINT ptMinPosition;
			public POINT ptMaxPosition;
			public RECT rcNormalPosition;
		}

		private const int DWMWA_CLOAK = 13;

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("dwmapi.dll")]
		private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

		/// <summary>
		/// Verbirgt das Fenster per DWM (es bleibt gerendert) bzw. zeigt es wieder. true bei Erfolg.
		/// </summary>
		public static bool CloakWindow(IntPtr hwnd, bool cloak)
		{
			int value = cloak ? 1 : 0;
			return DwmSetWindowAttribute(hwnd, DWMWA_CLOAK, ref value, sizeof(int)) == 0;
		}
	}
}
