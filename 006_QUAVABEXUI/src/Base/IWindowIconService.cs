using System.Windows.Media;

namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Liefert die Icons der Fenster.
	/// </summary>
	public interface IWindowIconService
	{
		ImageSource GetDefaultIcon();
		void PushOverrideDefaultIcon(ImageSource icon);
		ImageSource PopOverrideDefaultIcon();
		ImageSource GetIcon(string name);
		ImageSource GetIconOrDefault(string name);
	}
}
