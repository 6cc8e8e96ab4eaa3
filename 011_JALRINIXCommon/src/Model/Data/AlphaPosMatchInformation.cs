/*
 * Mutable value type holding one match for a position: Vorgangsnummer, Belegdatum, Menge, assigned
 * Menge and Charge. Being a struct, assignment copies it, so setting a property on a copy leaves
 * the original unchanged.
 */
using System;

namespace JALRINIX.Common.Model.Data
{
	public struct AlphaPosMatchInformation
	{
		public AlphaPosMatchInformation(string vorgangsnummer, DateTime belegDatum, decimal menge, decimal mengeZugeordnet, string charge)
		{
			Vorgangsnummer = vorgangsnummer;
			BelegDatum = belegDatum;
			Menge = menge;
			MengeZugeordnet = mengeZugeordnet;
			Charge = charge;
		}

		public string Vorgangsnummer { get; set; }

		public DateTime BelegDatum { get; set; }

		public decimal Menge { get; set; }

		public decimal MengeZugeordnet { get; set; }

		public string Charge { get; set; }

		/// <summary>
		/// Lists each property as name: value, formatting BelegDatum and the decimals with the
		/// current culture.
		/// </summary>
		public override string ToString()
		{
			return $"{nameof(Vorgangsnummer)}: {Vorgangsnummer}, {nameof(BelegDatum)}: {BelegDatum}, {nameof(Menge)}: {Menge}, {nameof(MengeZugeordnet)}: {MengeZugeordnet}, {nameof(Charge)}: {Charge}";
		}
	}
}
