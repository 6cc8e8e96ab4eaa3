/*
 * A mutable holder for Name, Description and IsWertdifferenz.
 */
namespace JALRINIX.Common.Services
{
	public class ReklamationsGrund
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public bool IsWertdifferenz { get; set; }

		public ReklamationsGrund()
		{

		}

		/// <summary>
		/// Copies the same text into Name and Description, and IsWertdifferenz stays false.
		/// </summary>
		public ReklamationsGrund(string nameAndDescription)
		{
			this.Name = nameAndDescription;
			this.Description = nameAndDescription;
		}
	}
}
