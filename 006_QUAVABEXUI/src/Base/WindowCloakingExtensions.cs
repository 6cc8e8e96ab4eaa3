/*
 * Hides windows through Win32.CloakWindow and keeps each window's visibility, window state and
 * activation setting in a static map keyed by window handle, restoring them on Uncloak. Cloak
 * needs an existing handle, while ShowCloaked creates one and shows the window once while cloaked.
 * Uncloak throws for a handle with no saved state.
 */
using QUAVABEX.UI.Win32Api;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Interop;

namespace QUAVABEX.UI.Base
{
	public static class WindowCloakingExtensions
	{
		public static void Uncloak(this Window window)
		{
			var hwnd = GetHandleOrThrow(window);
			if (!_uncloakInfo.TryGetValue(hwnd.ToInt64(), out var uncloakInfo))
			{
				throw new InvalidOperationException("Für das Fenster " + hwnd.ToString("X") + " wurde keine Uncloak Information gefunden. Wurde es vorher eventuell gar nicht ge-cloaked?");
			}

			// The saved entry is not removed, so a later Uncloak of the same handle restores the
			// same state again.
			window.WindowState = uncloakInfo.windowState;
			window.ShowActivated = uncloakInfo.showActivated;
			window.Visibility = uncloakInfo.oldVisibility;

			Win32.CloakWindow(hwnd, false);
		}

		public static void ShowCloaked(this Window window)
		{
			var hwnd = new WindowInteropHelper(window).EnsureHandle();
			window.ShowActivated = false;
			// Visible and true are passed explicitly, so a later Uncloak shows and activates the
			// window even though it is hidden and non-activating now. The cleared ShowActivated
			// also makes CloakInternal reset the window state to Normal.
			CloakInternal(window, hwnd, visibility: Visibility.Visible, showActivated: true);
			window.Show();
			window.Visibility = Visibility.Hidden;
		}

		public static void Cloak(this Window window)
		{
			CloakInternal(window, GetHandleOrThrow(window));
		}

		private static IntPtr GetHandleOrThrow(Window window)
		{
			var hwnd = new WindowInteropHelper(window).Handle;
			if (hwnd == IntPtr.Zero)
			{
				throw new InvalidOperationException("Das Fenster hatte kein Handle.");
			}

			return hwnd;
		}

		private static readonly ConcurrentDictionary<long, CloakInfo> _uncloakInfo = new ConcurrentDictionary<long, CloakInfo>();

		private static void CloakInternal(Window window, IntPtr hwnd, Visibility? visibility = null, bool? showActivated = null)
		{
			// State is captured before any change, and a repeated cloak overwrites it; cloaking an
			// already hidden window and then uncloaking it therefore leaves it hidden.
			var myCloakInfo = new CloakInfo(visibility ?? window.Visibility, window.WindowState, showActivated ?? window.ShowActivated);
			_uncloakInfo[hwnd.ToInt64()] = myCloakInfo;
			if (!window.ShowActivated)
			{
				window.WindowState = WindowState.Normal;
			}
			window.Visibility = Visibility.Hidden;

			bool success = Win32.CloakWindow(hwnd, true);
			if (!success)
			{
				// On failure the visibility is put back and the saved entry dropped, so Uncloak
				// for this handle will throw.
				window.Visibility = myCloakInfo.oldVisibility;
				_uncloakInfo.TryRemove(hwnd.ToInt64(), out _);
				throw new Exception("Cloak konnte für das Fenster " + hwnd.ToString("X") + " nicht gesetzt werden.");
			}
		}

		private struct CloakInfo
		{
			public readonly Visibility oldVisibility;
			public readonly WindowState windowState;
			public readonly bool showActivated;

			public CloakInfo(Visibility oldVisibility, WindowState windowState, bool showActivated)
			{
				this.oldVisibility = oldVisibility;
				this.windowState = windowState;
				this.showActivated = showActivated;
			}
		}
	}
}
