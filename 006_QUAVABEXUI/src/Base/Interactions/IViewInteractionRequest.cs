using System;
using System.Threading.Tasks;

namespace QUAVABEX.UI.Base.Interactions
{
	/// <summary>
	/// Anfrage, eine View zu zeigen oder zu schließen, unabhängig vom Typ ihrer Notification.
	/// </summary>
	public interface IViewInteractionRequest
	{
		bool IsOpen { get; }

		event EventHandler<EventArgs> Closed;

		Task Raise(object context);

		Task<bool> Close();
	}
}
