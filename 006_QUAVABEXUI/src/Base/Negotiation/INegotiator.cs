namespace QUAVABEX.UI.Base.Negotiation
{
	/// <summary>
	/// Vermittelt zwischen den ViewModels eines Containers (per Unity injiziert).
	/// </summary>
	public interface INegotiator
	{
	}

	public class Negotiator : INegotiator
	{
	}
}
