/*
 * Persists a window's position, size and maximized flag as DWORD values under one registry key per
 * window, loaded and stored for the WindowLocationService base class. The key path is built once
 * from a base path, an application name and a window name. Each part can be overridden in the
 * constructor and otherwise comes from the default constant, the window type's assembly name or
 * the window type's name. Read and write errors are logged, not thrown.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using Microsoft.Extensions.Logging;
using QUAVABEX.LoggingMS;

namespace QUAVABEX.UI.Base
{
	public class RegistryWindowLocationService : WindowLocationService
	{
		public const string DEFAULT_REGISTRY_BASE_PATH = @"HKEY_CURRENT_USER\Software\Sample Wholesale AG\AIT2\WindowLocations";

		private const string RegistryKeyWindowPositionX = "WindowPositionX";
		private const string RegistryKeyWindowPositionY = "WindowPositionY";
		private const string RegistryKeyWindowSizeX = "WindowSizeX";
		private const string RegistryKeyWindowSizeY = "WindowSizeY";
		private const string RegistryKeyWindowMaximized = "WindowMaximized";

		/// <summary>
		/// GetRegistryPath fills this cache on first use; the override fields it is built from
		/// never change afterwards.
		/// </summary>
		private string _registryPath;

		private readonly string _overrideRegistryBasePath;
		private readonly string _overrideRegistryApplicationName;
		private readonly string _overrideRegistryWindowName;

		public RegistryWindowLocationService(Window window, Func<bool> isEnabledCallback = null, Func<LocationInfo, LocationInfo> filterPostLoadLocationInfoCallback = null, Func<LocationInfo> fallbackLoadLocationInfoCallback = null, Func<LocationInfo, LocationInfo> filterPreStoreLocationInfoCallback = null, string overrideRegistryBasePath = null, string overrideRegistryApplicationName = null, string overrideRegistryWindowName = null)
			: base(window, isEnabledCallback, filterPostLoadLocationInfoCallback, fallbackLoadLocationInfoCallback, filterPreStoreLocationInfoCallback)
		{
			_overrideRegistryBasePath = overrideRegistryBasePath;
			_overrideRegistryApplicationName = overrideRegistryApplicationName;
			_overrideRegistryWindowName = overrideRegistryWindowName;
		}

		protected override LocationInfo LoadLocationInfo()
		{
			int? left = null;
			int? top = null;
			int? width = null;
			int? height = null;
			bool? maximized = null;
			try
			{
				string registryPath = GetRegistryPath();
				// A missing value, or one stored as a kind other than DWORD, becomes null through
				// the as int? cast.
				left = Registry.GetValue(registryPath, RegistryKeyWindowPositionX, null) as int?;
				top = Registry.GetValue(registryPath, RegistryKeyWindowPositionY, null) as int?;
				width = Registry.GetValue(registryPath, RegistryKeyWindowSizeX, null) as int?;
				height = Registry.GetValue(registryPath, RegistryKeyWindowSizeY, null) as int?;
				int? maximizedValue = Registry.GetValue(registryPath, RegistryKeyWindowMaximized, null) as int?;
				// Any stored value above zero counts as maximized, 0 counts as not maximized, and
				// a missing value stays null.
				maximized = maximizedValue.HasValue ? maximizedValue.Value > 0 : (bool?)null;
			}
			catch (Exception ex)
			{
				// Values read before a failure are kept: if reading the height throws, left, top
				// and width are still returned.
				BDSUILog.Logger.LogError(ex, "Fehler beim Lesen der Fensterparameter aus der Registry.");
			}

			return new LocationInfo(left, top, width, height, maximized);
		}

		protected override void StoreLocationInfo(LocationInfo info)
		{
			if (info.AreAllNull)
				return;

			try
			{
				string registryPath = GetRegistryPath();
				// Only present values are written; an absent one leaves whatever was stored before
				// in place.
				if (info.Left.HasValue)
					Registry.SetValue(registryPath, RegistryKeyWindowPositionX, info.Left.Value, RegistryValueKind.DWord);
				if (info.Top.HasValue)
					Registry.SetValue(registryPath, RegistryKeyWindowPositionY, info.Top.Value, RegistryValueKind.DWord);
				if (info.Width.HasValue)
					Registry.SetValue(registryPath, RegistryKeyWindowSizeX, info.Width.Value, RegistryValueKind.DWord);
				if (info.Height.HasValue)
					Registry.SetValue(registryPath, RegistryKeyWindowSizeY, info.Height.Value, RegistryValueKind.DWord);
				if (info.Maximized.HasValue)
					Registry.SetValue(registryPath, RegistryKeyWindowMaximized, info.Maximized.Value ? 1 : 0, RegistryValueKind.DWord);
			}
			catch (Exception ex)
			{
				BDSUILog.Logger.LogError(ex, "Fehler beim Schreiben der Fensterparameter in die Registry.");
			}
		}

		private string GetRegistryPath()
		{
			if (_registryPath == null)
			{
				string basePath = _overrideRegistryBasePath ?? DEFAULT_REGISTRY_BASE_PATH;
				string applicationName = _overrideRegistryApplicationName ?? Window.GetType().Assembly.GetName().Name;
				string windowName = _overrideRegistryWindowName ?? Window.GetType().Name;
				// Example: base " HKEY_CURRENT_USER\Soft\ ", application "App" and window "Main"
				// give "HKEY_CURRENT_USER\Soft\App\Main".
				basePath = basePath.Trim().Trim('\\') + "\\";
				// An empty application name, from an override of "", adds no level, so the window
				// name sits directly under the base path.
				if (!string.IsNullOrWhiteSpace(applicationName))
				{
					applicationName = applicationName.Trim().Trim('\\') + "\\";
				}
				windowName = windowName.Trim().Trim('\\');

				_registryPath = basePath + applicationName + windowName;
			}
			return _registryPath;
		}
	}
}
