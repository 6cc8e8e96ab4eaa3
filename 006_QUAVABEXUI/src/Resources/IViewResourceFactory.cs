using System.Windows.Media;

namespace QUAVABEX.UI.Resources
{
	/// <summary>
	/// Liefert Ressourcen der Oberfläche nach Schlüssel, ohne WPF-Typen zu verlangen.
	/// </summary>
	public interface IViewResourceFactory
	{
		object Brush(string key);
		object Geometry(string key);
	}

	/// <summary>
	/// Liefert Ressourcen der Oberfläche nach Schlüssel als WPF-Typen (und damit auch als IViewResourceFactory).
	/// </summary>
	public interface IViewResourceFactoryWPF : IViewResourceFactory
	{
		new Brush Brush(string key);
		new Geometry Geometry(string key);
	}
}
