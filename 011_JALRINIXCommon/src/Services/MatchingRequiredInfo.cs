/*
 * A mutable pair of flags, TlMatch and ReMatch, both false by default.
 */
namespace JALRINIX.Common.Services
{
	public struct MatchingRequiredInfo
	{
		public bool TlMatch { get; set; }
		public bool ReMatch { get; set; }
	}
}
