namespace QUAVABEX.UI.Base
{
	/// <summary>
	/// Merkt sich Lage und Größe eines Fensters und stellt sie wieder her.
	/// </summary>
	public interface IWindowLocationService
	{
		bool WasAlreadyRestored { get; }

		void RestoreWindowLocation();

		void SaveWindowLocation();
	}
}
