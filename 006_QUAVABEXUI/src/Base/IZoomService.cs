using System;

namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Service für den Zoomfaktor der Oberfläche.
	/// </summary>
	public interface IZoomService
	{
		/// <summary>
		/// Der Zoomfaktor; 1 ist 100 %.
		/// </summary>
		double ZoomFactor { get; set; }

		/// <summary>
		/// Tritt ein, nachdem sich der Zoomfaktor geändert hat.
		/// </summary>
		event EventHandler ZoomFactorChanged;
	}
}
