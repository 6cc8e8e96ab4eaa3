using System.Windows;
using System.Windows.Controls;

namespace QUAVABEX.UI.Controls
{
	/// <summary>
	/// UserControl der Eingabefelder: Tooltips erscheinen auch an deaktivierten Feldern und bleiben lesbar lange stehen.
	/// </summary>
	public class TooltipUserControl : UserControl
	{
		public TooltipUserControl()
		{
			ConfigureTooltip(this);
		}

		/// <summary>
		/// Stellt die Tooltip-Anzeige eines Elements wie bei den Eingabefeldern ein.
		/// </summary>
		public static void ConfigureTooltip(DependencyObject element)
		{
			ToolTipService.SetShowOnDisabled(element, true);
			ToolTipService.SetShowDuration(element, 60000);
			ToolTipService.SetInitialShowDelay(element, 500);
		}
	}
}
