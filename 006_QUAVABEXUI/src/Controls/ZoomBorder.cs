using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// Rahmen, dessen Inhalt mit dem globalen Zoomfaktor skaliert wird. Der ZoomService setzt ZoomFactor; alle
	/// geladenen Rahmen übernehmen ihn.
	/// </summary>
	public class ZoomBorder : Border
	{
		private static readonly List<System.WeakReference<ZoomBorder>> _instances = new List<System.WeakReference<ZoomBorder>>();
		private static double _zoomFactor = 1d;

		private readonly ScaleTransform _transform = new ScaleTransform(_zoomFactor, _zoomFactor);

		public ZoomBorder()
		{
			LayoutTransform = _transform;
			lock (_instances)
				_instances.Add(new System.WeakReference<ZoomBorder>(this));
		}

		public static double ZoomFactor
		{
			get { return _zoomFactor; }
			set
			{
				_zoomFactor = value;
				List<ZoomBorder> borders;
				lock (_instances)
				{
					_instances.RemoveAll(r => !r.TryGetTarget(out _));
					borders = _instances.Select(r => r.TryGetTarget(out var b) ? b : null).Where(b => b != null).ToList();
				}
				foreach (var border in borders)
				{
					if (border.Dispatcher.CheckAccess())
						border.ApplyZoom();
					else
						border.Dispatcher.BeginInvoke(new System.Action(border.ApplyZoom));
				}
			}
		}

		private void ApplyZoom()
		{
			_transform.ScaleX = _zoomFactor;
			_transform.ScaleY = _zoomFactor;
		}
	}
}
