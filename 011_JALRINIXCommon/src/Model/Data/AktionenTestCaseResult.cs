/*
 * Plain record of one expected result for a KpId and order quantity: expected Rabatt,
 * Naturalrabatt and a global-applicability flag.
 */
namespace JALRINIX.Common.Model.Data
{
	public class AktionenTestCaseResult
	{
		public int KpId { get; set; }
		public int MengeBestellung { get; set; }
		public decimal ExpectedRabatt { get; set; }
		public int ExpectedNaturalrabatt { get; set; }
		public bool IsApplicableGlobally { get; set; }
	}
}
