namespace QUAVABEX.UI.Base.Interactions
{
	/// <summary>
	/// Gemeinsames der Aktionen, die eine View außerhalb einer Region zeigen (eigenes Fenster, eingebettet): ob die View
	/// den Container bzw. den EventAggregator der umgebenden View teilt.
	/// </summary>
	public abstract class BaseWindowAction : ViewAction
	{
		/// <summary>
		/// true: die View wird im Container der umgebenden View aufgelöst; sonst in einem Kind-Container.
		/// </summary>
		public bool ShareContainer { get; set; }

		/// <summary>
		/// Nur ohne ShareContainer: der Kind-Container bekommt den EventAggregator der umgebenden View.
		/// </summary>
		public bool ShareEventAggregator { get; set; }
	}
}
