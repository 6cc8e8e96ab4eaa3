/*
 * Works out how much more of a mixed group (Mischgruppe) or a single contract position must be
 * ordered to reach the next price tier, and computes Ekf values for groups and for positions.
 * Session quantities and values are kept per group and position in _quantitiesByMgAndKP.
 * BerechneMGMengen reads that table, asks CalcFehlendeMengeForMG for the gap to the next tier, and
 * hands it to VerteileFehlendeMenge or VerteileFehlendenWert. Extra amounts are written back only
 * when the gap is fully covered, so BerechneMGMengen changes the quantities that BerechneMGEkf
 * later prices. BerechneMGEkf and BerechneKPEkf run the discount calculation on a TempModel and
 * then call GetEkf per position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using static JALRINIX.Common.Services.Impl.AktionenService;

namespace JALRINIX.Common.Services.Impl
{
	public partial class AktionenService
	{
		private partial class EkfAlgorithm
		{
			#region Gestaffeltes EKF

			/// <summary>
			/// Returns the extra quantity a single position needs to reach the nearest group tier
			/// above what it has already bought. It returns 0 when no such tier exists or when the
			/// quantity would exceed Maximalmenge.
			/// </summary>
			private int CalcBestellMengeWithMGStaffeln(KontraktPositionPoco kp)
			{
				var result = 0;
				// For contracts with the Auftrag period, earlier purchases do not count toward
				// tiers, so the factor zeroes them out.
				int einkaufFaktor = kp.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag ? 0 : 1;
				var mgStaffeln = kp.Staffeln
					.Where(s => s.ZuMGKondition != null && !s.OnlyForSession)
					.ToList();

				// Quantity tiers are tried first, and a tier with a null Staffelmenge never passes
				// that comparison. Value tiers are used only when no quantity tier lies above the
				// amount already bought.
				var nearestStaffel =
					mgStaffeln.Where(s => s.Staffelmenge > s.ZuMGKondition.EinkaufMenge * einkaufFaktor).OrderBy(s => s.Staffelmenge.Value).FirstOrDefault()
					??
					mgStaffeln.Where(s => s.Staffelwert > s.ZuMGKondition.EinkaufWert * einkaufFaktor).OrderBy(s => s.Staffelwert.Value).FirstOrDefault();
				if (nearestStaffel != null)
				{
					if (nearestStaffel.Staffelmenge != null)
						result = nearestStaffel.Staffelmenge.Value - nearestStaffel.ZuMGKondition.EinkaufMenge * einkaufFaktor;
					else if (nearestStaffel.Staffelwert != null)
					{
						// A value gap is turned into units by rounding up, e.g. tier 500, bought
						// 200, AEP 40 gives 300/40 = 7.5, so 8.
						result = (int)Math.Ceiling((nearestStaffel.Staffelwert.Value - nearestStaffel.ZuMGKondition.EinkaufWert * einkaufFaktor) / kp.AEP);
					}

					// All or nothing: a quantity that would go past Maximalmenge is dropped
					// entirely rather than trimmed.
					if (kp.Maximalmenge != null)
					{
						if (result + kp.EinkaufMenge > kp.Maximalmenge.Value)
							result = 0;
					}
				}

				return result;
			}

			/// <summary>
			/// Takes the stock-up quantity as it is and, when it is positive and a maximum is set,
			/// trims it to the room left under Maximalmenge.
			/// </summary>
			private int CalcBestellMengeWithBevorratung(int mengeBevorratung, KontraktPositionPoco kp)
			{
				int result = mengeBevorratung;
				if (result > 0)
				{
					if (kp.Maximalmenge != null)
					{
						result = Math.Min(result, kp.Maximalmenge.Value - kp.EinkaufMenge);
					}
				}

				return result;
			}

			/// <summary>
			/// Gives the gap to the nearest group tier above what was bought plus the session
			/// amounts passed in. Either the quantity or the value part is non-zero, never both,
			/// and (0, 0) means no higher tier exists.
			/// </summary>
			private (int fehlendeMenge, decimal fehlenderWert) CalcFehlendeMengeForMG(MischgruppePoco mg, int bisherigeMenge, decimal bisherigerWert)
			{
				int einkaufFaktor = mg.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag ? 0 : 1;
				var mgStaffeln = mg.Staffeln
					.Where(s => s.ZuMGKondition != null && !s.OnlyForSession)
					.ToList();

				// Same tier search as for a single position, except the current session quantity
				// or value is added to what was already bought.
				var nearestStaffel =
					mgStaffeln.Where(s => s.Staffelmenge > s.ZuMGKondition.EinkaufMenge * einkaufFaktor + bisherigeMenge).OrderBy(s => s.Staffelmenge.Value).FirstOrDefault()
					??
					mgStaffeln.Where(s => s.Staffelwert > s.ZuMGKondition.EinkaufWert * einkaufFaktor + bisherigerWert).OrderBy(s => s.Staffelwert.Value).FirstOrDefault();
				if (nearestStaffel != null)
				{
					if (nearestStaffel.Staffelmenge != null)
						return (nearestStaffel.Staffelmenge.Value - (nearestStaffel.ZuMGKondition.EinkaufMenge * einkaufFaktor + bisherigeMenge), 0);
					if (nearestStaffel.Staffelwert != null)
					{
						return (0, nearestStaffel.Staffelwert.Value - (nearestStaffel.ZuMGKondition.EinkaufWert * einkaufFaktor + bisherigerWert));
					}
				}

				return (0, decimal.Zero);
			}

			/// <summary>
			/// Spreads a missing quantity over the group's positions in passes and records the
			/// extra units per position in zusatzMengeProKP. It returns 0 once the gap is covered,
			/// or the rest when a pass makes no progress.
			/// </summary>
			private int VerteileFehlendeMenge(
				MischgruppePoco mg,
				Dictionary<KontraktPositionPoco, int> zusatzMengeProKP,
				int fehlendeMenge,
				Func<KontraktPositionPoco, decimal> faktor,
				decimal gesamtFaktor,
				ImmutableDictionary<int, ImmutableList<KontraktPositionPoco>> pznsWithKPsForEkf)
			{
				int fehlendeMengeAlt = fehlendeMenge;
				int startMenge = fehlendeMenge;
				do
				{
					// verwende die günstigsten Produkte, ziehe beim ersten mal die schon vorhandene Menge ab, ...
					fehlendeMengeAlt = fehlendeMenge;
					// Positions whose PZN has the fewest candidate positions come first, and ties
					// go to the lowest AEP.
					foreach (var kp in mg.Positionen.OrderBy(p => pznsWithKPsForEkf[p.PZN].Count).ThenBy(p => p.AEP))
					{
						int qZusatz = zusatzMengeProKP.GetValueOrDefault(kp);
						int q = _quantitiesByMgAndKP[mg][kp].quantity + qZusatz;
						// Each pass gives every position its share of the starting gap, not of the
						// remaining gap, e.g. 10 missing over three equal positions gives
						// ceil(3.33) = 4, so 4, 4 and then 2 after the cap below.
						int wertFuerDiesePos = (int)Math.Ceiling(startMenge * (faktor(kp) / gesamtFaktor));
						wertFuerDiesePos = Math.Min(wertFuerDiesePos, fehlendeMenge);
						if (kp.Maximalmenge != null)
						{
							// q already includes extras from earlier passes, so the room under
							// Maximalmenge shrinks on each pass, and the Math.Max below keeps a
							// full position at 0.
							wertFuerDiesePos = Math.Min(wertFuerDiesePos, kp.Maximalmenge.Value - kp.EinkaufMenge - q);
						}

						wertFuerDiesePos = Math.Max(0, wertFuerDiesePos);
						qZusatz = qZusatz + wertFuerDiesePos;
						zusatzMengeProKP[kp] = qZusatz;
						fehlendeMenge -= wertFuerDiesePos;
						if (fehlendeMenge <= 0)
							return 0;
					}
				} while (fehlendeMenge > 0 && fehlendeMengeAlt != fehlendeMenge);

				return fehlendeMenge;
			}

			/// <summary>
			/// Works like VerteileFehlendeMenge, but the gap is a value, so shares are counted in
			/// units and their cost (units × AEP) is subtracted.
			/// </summary>
			private decimal VerteileFehlendenWert(
				MischgruppePoco mg,
				Dictionary<KontraktPositionPoco, int> zusatzMengeProKP,
				decimal fehlenderWert,
				Func<KontraktPositionPoco, decimal> faktor, decimal gesamtFaktor, ImmutableDictionary<int, ImmutableList<KontraktPositionPoco>> pznsWithKPsForEkf)
			{
				// Positions with the largest stock-up quantity are filled first, then those whose
				// PZN has the fewest candidate positions, then the cheapest.
				var kps = mg.Positionen
					.OrderByDescending(p => _pznInfos[p.PZN].MengeBevorratung)
					.ThenBy(p => pznsWithKPsForEkf[p.PZN].Count)
					.ThenBy(p => p.AEP)
					.ToList();

				var durchschnittsWert = mg.Positionen.Sum(p => p.AEP) / mg.Positionen.Count;
				decimal fehlendeWertAlt = fehlenderWert;
				// Turns the value gap into a rough unit count using the average AEP, e.g. gap 100
				// with AEPs 20 and 30 gives an average of 25, so 4 units.
				decimal startWert = fehlenderWert / durchschnittsWert;
				do
				{
					// verwende die günstigsten Produkte, ziehe beim ersten mal die schon vorhandene Bevorratungmenge ab, ...
					fehlendeWertAlt = fehlenderWert;
					foreach (var kp in kps)
					{
						int qZusatz = zusatzMengeProKP.GetValueOrDefault(kp);
						int q = _quantitiesByMgAndKP[mg][kp].quantity + qZusatz;
						int wertFuerDiesePos = (int) Math.Ceiling(startWert * (faktor(kp) / gesamtFaktor));
						// No position takes more units than needed to cover what is left, e.g. 60
						// left at AEP 30 allows at most 2.
						wertFuerDiesePos = Math.Min(wertFuerDiesePos, (int)Math.Ceiling(fehlenderWert / kp.AEP));
						if (kp.Maximalmenge != null)
						{
							wertFuerDiesePos = Math.Min(wertFuerDiesePos, kp.Maximalmenge.Value - kp.EinkaufMenge - q);
						}

						wertFuerDiesePos = Math.Max(0, wertFuerDiesePos);
						qZusatz = qZusatz + wertFuerDiesePos;
						zusatzMengeProKP[kp] = qZusatz;
						fehlenderWert -= wertFuerDiesePos * kp.AEP;
						if (fehlenderWert <= 0)
							return 0;
					}
				} while (fehlenderWert > 0 && fehlendeWertAlt != fehlenderWert);

				return fehlenderWert;
			}

			/// <summary>
			/// Computes each position's Ekf and the group's combined Ekf from discounts worked out
			/// on the group's total session quantities.
			/// </summary>
			private void BerechneMGEkf(AktionsModel aktionsModel, MischgruppePoco mg)
			{
				// An empty group returns early and mg.Ekf keeps its old value.
				if (!mg.Positionen.Any())
				{
					return;
				}

				// bestimme die relevanten Kontrakte naeher, in denen die erste KP, welche nicht im Bezug zum anderen Mandanten steht enthalten ist inkl. dessen Bezugskontrakte
				(var kontraktePoolWithCorrectMandt, var newAktionsModel) = PrepareForEkfKalkulation(aktionsModel, mg.Positionen[0].PZN);
				// The contract pool and model are chosen from the first position's PZN and then
				// used for every position in the group.
				TempModel tempModel = TempModel.CreateInit(newAktionsModel);
				var overallAktionenAuftrege = new HashSet<AktionenAuftragPoco>();
				decimal mgEkfZusatzFaktor = 1;

				foreach (var kp in mg.Positionen)
				{
					var q = _quantitiesByMgAndKP[mg][kp].quantity;
					UpdateSessionAuftragWithMengeWert(q, kp, tempModel);

					// Session quantities are entered one position at a time before each discount
					// calculation, and the resulting orders are merged.
					var pznAktionenAuftrege = _calculateRabatt(kontraktePoolWithCorrectMandt, kp.PZN, tempModel);
					if (pznAktionenAuftrege != null)
					{
						overallAktionenAuftrege.UnionWith(pznAktionenAuftrege);
					}
				}

				// in der Funktion werden die globalen Rabatte hinzugefuegt und das Ergebnis ist eine Hashmengenvereinigung aller vorherigen Hashmengen vorherigen Aufrufe
				_determineGlobalRabatt(newAktionsModel, tempModel, overallAktionenAuftrege);

				// Global discounts are applied once over the merged orders, so every position is
				// priced with the whole group in view.
				mg.Ekf = 0;
				foreach (var kp in mg.Positionen)
				{
					var rabattGeplant = tempModel.Get(kp).rabattGeplant;

					var pznInfoDiesePZN = _pznInfos[kp.PZN];
					var mengeFuerSessionAuftrag = _quantitiesByMgAndKP[mg][kp].quantity;

					var ekf = GetEkf(true, kp, mg, pznInfoDiesePZN, _ekfEinstellungen, mengeFuerSessionAuftrag, rabattGeplant.RabattGlobally, Convert.ToDecimal(mengeFuerSessionAuftrag) * kp.AEP, pznInfoDiesePZN.GetLagerreichweite(mengeFuerSessionAuftrag, true));
					// A result of -1 counts as 0 for that position, and each such position raises
					// the group factor by 0.1, e.g. two of them turn a sum of 10 into 12.
					if (ekf == -1)
					{
						kp.Ekf = 0;
						mgEkfZusatzFaktor += 0.1M;
					}
					else
					{
						kp.Ekf = ekf;
						// ERROR_EKF marks the whole group. It replaces the sum and is kept
						// unscaled by the check below.
						if (ekf == ERROR_EKF)
						{
							mg.Ekf = ekf;
						}
						else if (mg.Ekf != ERROR_EKF) mg.Ekf += kp.Ekf;
					}
				}

				if(mg.Ekf != ERROR_EKF)
				{
					mg.Ekf *= mgEkfZusatzFaktor;
				}

				// Caps the result at MAX_EKF after scaling by mgEkfZusatzFaktor.
				if (mg.Ekf > MAX_EKF)
				{
					_logger.LogWarning(
						$"Ekf-Maximalwert für Mischgruppe überschritten: Kontrakt: {mg.ZuKontrakt.Bezeichnung} MG: {mg.Bezeichnung ?? "-"} mgEkfZusatzFaktor: {mgEkfZusatzFaktor} ekf: {mg.Ekf}");
					mg.Ekf = MAX_EKF;
				}
			}

			/// <summary>
			/// Fills the gap to the next group tier when the current session quantity and value
			/// reach no active tier.
			/// </summary>
			private void BerechneMGMengen(MischgruppePoco mg, ImmutableDictionary<int, ImmutableList<KontraktPositionPoco>> pznsWithKPsForEkf)
			{
				// bestimme, um wieviel die Menge zu niedrig ist
				var menge = _quantitiesByMgAndKP[mg].Sum(p => p.Value.quantity);
				var wert = _quantitiesByMgAndKP[mg].Sum(p => p.Value.value);
				var staffel = MischgruppePoco.GetActiveStaffelFor(menge, wert, mg.Staffeln.Where(s => !s.OnlyForSession).ToList());

				if (staffel == null)
				{
					// bestimme die fehlende Menge für den nächsten Mengenpreis in der mg
					var fehlend = CalcFehlendeMengeForMG(mg, menge, wert);
					var zusatzMengeProKP = new Dictionary<KontraktPositionPoco, int>();

					// verteile die fehlende Menge oder den fehlenden Wert prop rata auf die Kontrakte, die die Produkte mit Bevorratung liefern
					if (fehlend.fehlendeMenge > 0)
					{
						// Shares follow each PZN's stock-up quantity. When no position has any,
						// every position gets an equal share (factor 1 over the position count).
						decimal gesamtMengeBevorratung = mg.Positionen.Sum(p => _pznInfos[p.PZN].MengeBevorratung);
						if (gesamtMengeBevorratung != 0)
						{
							fehlend.fehlendeMenge = VerteileFehlendeMenge(mg, zusatzMengeProKP, fehlend.fehlendeMenge,
								poco => _pznInfos[poco.PZN].MengeBevorratung, gesamtMengeBevorratung, pznsWithKPsForEkf);
						}
						else
						{
							fehlend.fehlendeMenge = VerteileFehlendeMenge(mg, zusatzMengeProKP, fehlend.fehlendeMenge,
								poco => 1, mg.Positionen.Count, pznsWithKPsForEkf);
						}
					}
					else if (fehlend.fehlenderWert > decimal.Zero)
					{
						decimal gesamtMengeBevorratung = mg.Positionen.Sum(p => _pznInfos[p.PZN].MengeBevorratung);
						if (gesamtMengeBevorratung != 0)
						{
							fehlend.fehlenderWert = VerteileFehlendenWert(mg, zusatzMengeProKP, fehlend.fehlenderWert,
								poco => _pznInfos[poco.PZN].MengeBevorratung, gesamtMengeBevorratung, pznsWithKPsForEkf);
						}
						else
						{
							fehlend.fehlenderWert = VerteileFehlendenWert(mg, zusatzMengeProKP, fehlend.fehlenderWert,
								poco => 1, mg.Positionen.Count, pznsWithKPsForEkf);
						}
					}

					// Extras are committed only when the gap is fully covered, and otherwise the
					// session quantities stay as they were. When no higher tier exists, the
					// dictionary is empty and nothing changes.
					if (fehlend.fehlendeMenge <= 0 && fehlend.fehlenderWert <= decimal.Zero)
					{
						foreach (var kpMenge in zusatzMengeProKP)
						{
							// The entry is read, changed and stored back so the table holds the
							// new quantity and its value at AEP.
							var s = _quantitiesByMgAndKP[mg][kpMenge.Key];
							s.quantity += kpMenge.Value;
							s.value += kpMenge.Value * kpMenge.Key.AEP;
							_quantitiesByMgAndKP[mg][kpMenge.Key] = s;
						}
					}
				}
			}

			#endregion

			/// <summary>
			/// Computes the Ekf of single positions grouped by PZN, and within a PZN by the
			/// quantity to order.
			/// </summary>
			private void BerechneKPEkf(AktionsModel aktionsModel)
			{
				foreach (var pznWithQuantitiesToOrder in _kpsByPZNAndQuantity.Where(q => q.Value.Count > 0))
				{
					var pznInfo = _pznInfos[pznWithQuantitiesToOrder.Key];
					// One contract pool and TempModel are prepared per PZN and reused for every
					// quantity group of that PZN.
					var (kontraktePoolWithCorrectMandt, newAktionsModel) = PrepareForEkfKalkulation(aktionsModel, pznWithQuantitiesToOrder.Key);
					TempModel tempModel = TempModel.CreateInit(newAktionsModel);

					foreach (var kpsToOrder in pznWithQuantitiesToOrder.Value)
					{
						var quantityToOrder = kpsToOrder.Key;
						foreach (var kp in kpsToOrder.Value)
						{
							UpdateSessionAuftragWithMengeWert(quantityToOrder, kp, tempModel);
						}
						// Discounts, including global ones, are recomputed after each quantity
						// group is entered, before its positions are priced.
						var overallAktionenAuftrege = _calculateRabatt(kontraktePoolWithCorrectMandt, pznWithQuantitiesToOrder.Key, tempModel);

						// Globale Rabatte hinzufuegen
						_determineGlobalRabatt(newAktionsModel, tempModel, overallAktionenAuftrege);

						foreach (var kp in kpsToOrder.Value)
						{
							var rabattGeplant = tempModel.Get(kp).rabattGeplant;

							// No group is passed here, unlike the group case in BerechneMGEkf.
							kp.Ekf = GetEkf(false, kp, null, pznInfo, _ekfEinstellungen, quantityToOrder, rabattGeplant.RabattGlobally, Convert.ToDecimal(quantityToOrder) * kp.AEP, pznInfo.GetLagerreichweite(quantityToOrder, true));
						}
					}
				}
			}
		}
	}
}
