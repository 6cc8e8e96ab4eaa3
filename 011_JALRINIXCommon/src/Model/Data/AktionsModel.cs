/*
 * Bundles a list of Kontrakte, a set of Auftraege and a map from each Auftrag to its Rabatt list
 * into one model. Only Auftrag2AuftragRabatteCalced has a setter, so computed results are stored
 * by assigning a new immutable dictionary. Both constructors start that map empty.
 */
using JALRINIX.Common.Model.Poco;
using System.Collections.Immutable;

namespace JALRINIX.Common.Model.Data
{
	public class AktionsModel
	{
		public ImmutableList<KontraktPoco> Kontrakte { get; }

		public ImmutableHashSet<AktionenAuftragPoco> Auftraege { get; }

		public ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>> Auftrag2AuftragRabatte { get; }

		public ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>> Auftrag2AuftragRabatteCalced { get; set; }

		/// <summary>
		/// Stores the three given collections as passed, with no null checks.
		/// </summary>
		public AktionsModel(ImmutableList<KontraktPoco> kontrakte, ImmutableHashSet<AktionenAuftragPoco> auftraege, ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>> auftrag2AuftragRabatte)
		{
			Kontrakte = kontrakte;

			Auftraege = auftraege;

			Auftrag2AuftragRabatte = auftrag2AuftragRabatte;

			Auftrag2AuftragRabatteCalced = ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco >>.Empty;
		}

		/// <summary>
		/// Gives every collection its Empty instance, so no property starts out null.
		/// </summary>
		public AktionsModel()
		{
			Kontrakte = ImmutableList<KontraktPoco>.Empty;

			Auftraege = ImmutableHashSet<AktionenAuftragPoco>.Empty;

			Auftrag2AuftragRabatte = ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>>.Empty;

			Auftrag2AuftragRabatteCalced = ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>>.Empty;
		}
	}
}
