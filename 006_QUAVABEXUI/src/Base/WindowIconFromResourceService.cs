/*
 * Loads window icons from URIs formed by joining a base URI and a path, using the first frame of
 * each decoded icon. It also keeps a default icon that a stack of overrides can temporarily
 * replace. The default is loaded in the constructor, so a bad default path fails construction.
 * Every other icon is decoded anew on each call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QUAVABEX.UI.Base
{
	public class WindowIconFromResourceService : IWindowIconService
	{
		private readonly string _baseUri;
		private readonly string _defaultIconPath;
		private readonly ILogger _logger;
		private readonly ImageSource _defaultIcon;
		private Stack<ImageSource> _overriddenDefaultIcons;

		public WindowIconFromResourceService(string baseUri, string defaultIcon, ILogger logger)
		{
			_baseUri = baseUri;
			_defaultIconPath = defaultIcon;
			_logger = logger;
			_defaultIcon = LoadIcon(_defaultIconPath);
			_overriddenDefaultIcons = new Stack<ImageSource>();
		}

		private ImageSource LoadIcon(string iconPath)
		{
			var icoBitmap = new IconBitmapDecoder(new Uri(_baseUri + iconPath, UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
			return icoBitmap.Frames[0];
		}

		public ImageSource GetDefaultIcon()
		{
			// A null pushed on top of the stack also falls back to the constructor's default.
			return (_overriddenDefaultIcons.Count > 0 ? _overriddenDefaultIcons.Peek() : null) ?? _defaultIcon;
		}

		public void PushOverrideDefaultIcon(ImageSource icon)
		{
			_overriddenDefaultIcons.Push(icon);
		}

		public ImageSource PopOverrideDefaultIcon()
		{
			if (_overriddenDefaultIcons.Count > 0)
			{
				return _overriddenDefaultIcons.Pop();
			}
			return null;
		}

		public ImageSource GetIcon(string name)
		{
			// An empty name yields the default, including any override on top of the stack.
			if (string.IsNullOrEmpty(name))
				return GetDefaultIcon();

			try
			{
				return LoadIcon(name);
			}
			catch (Exception ex)
			{
				// Load errors are wrapped as KeyNotFoundException so that GetIconOrDefault can
				// catch just these and fall back to the default.
				throw new KeyNotFoundException("Das Icon " + name + " konnte nicht geladen werden.", ex);
			}
		}

		public ImageSource GetIconOrDefault(string name)
		{
			try
			{
				return GetIcon(name);
			}
			catch (KeyNotFoundException ex)
			{
				_logger?.LogError(ex.InnerException, ex.Message);
				return GetDefaultIcon();
			}
		}
	}
}
