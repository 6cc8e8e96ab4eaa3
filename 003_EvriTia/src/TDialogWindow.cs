using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvriTia
{
	/// <summary>
	/// Dialogfenster: zentriert auf dem Besitzer, Escape schließt; Strg + Mausrad zoomt den Inhalt über LayoutTransform,
	/// außer NoZoomWithMouseWheel ist gesetzt.
	/// </summary>
	public class TDialogWindow : Window
	{
		private readonly ScaleTransform _zoom = new ScaleTransform(1, 1);

		public TDialogWindow()
		{
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ShowInTaskbar = false;
			LayoutTransform = _zoom;
		}

		/// <summary>
		/// Strg + Mausrad zoomt nicht (z. B. weil der Inhalt selbst zoomt).
		/// </summary>
		public bool NoZoomWithMouseWheel { get; set; }

		/// <summary>
		/// Der Zoomfaktor des Inhalts (1 = 100 %).
		/// </summary>
		public double ZoomFactor
		{
			get { return _zoom.ScaleX; }
			set
			{
				var factor = Math.Max(0.5, Math.Min(3, value));
				_zoom.ScaleX = factor;
				_zoom.ScaleY = factor;
			}
		}

		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			if (!NoZoomWithMouseWheel && Keyboard.Modifiers == ModifierKeys.Control)
			{
				ZoomFactor += e.Delta > 0 ? 0.1 : -0.1;
				e.Handled = true;
				return;
			}
			base.OnPreviewMouseWheel(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape && !e.Handled)
			{
				e.Handled = true;
				Close();
				return;
			}
			base.OnPreviewKeyDown(e);
		}
	}
}
