/*
 * Splits a new order quantity for a Mischgruppe across its contract positions, writes the amounts,
 * recalculates discounts and returns the resulting RabattReplacement; the file also wraps EKF
 * calculation and persistence, agenda status changes and ERP export. UpdateRabatt chooses a split
 * either by sales (Absatz) or by enrolment targets (Einschreibung), and GetFallbackList then
 * covers any shortfall, first by sales and then evenly. Both splits floor proportional shares and
 * pass the fractional remainders to MgRestAufteilen. All discount work runs on one TempModel built
 * from the contracts, and global discount and warnings are computed once, after every position has
 * been updated.
 */
using Obleza.DB.DAO;
using Unity.Resolution;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Caching;
using Polly.Registry;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.IAktionenServiceData;
using JALRINIX.Contracts.SyncService.Data;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services.Impl
{
	public partial class AktionenService : IAktionenService
	{
		#region Public Methods

		/// <summary>
		/// Throws on null contracts, null mg or a negative quantity. Otherwise the distribution is
		/// built first, then each position is written and recalculated, and finally the computed
		/// Auftrag discounts are stored on the model.
		/// </summary>
		public RabattReplacement UpdateRabatt(AktionsModel aktionsModel, MischgruppePoco mg, int newMenge, UserPoco user, MgOrderDistribution art, bool storeInDB, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativenDictionary)
		{
			ImmutableList<KontraktPoco> kontrakte = aktionsModel.Kontrakte;
			if (kontrakte == null)
			{
				throw new ArgumentNullException(nameof(kontrakte));
			}
			if (mg is null)
			{
				throw new ArgumentNullException(nameof(mg));
			}
			if (newMenge < 0)
			{
				throw new ArgumentException("Die Bestellmenge darf nicht negativ sein.", nameof(newMenge));
			}

			List<(KontraktPositionPoco Kp, int Menge)> kpAndNewMengeForPzn;
			if (art == MgOrderDistribution.Absatz)
			{
				// Sales-based split returns either every position or an empty list, so the Uniform
				// fallback below covers a zero sales history.
				kpAndNewMengeForPzn = MgAufteilungNachAbsatz(mg, newMenge, absatzstatistik, alternativenDictionary);
			} else
			{
				kpAndNewMengeForPzn = MgAufteilungNachEinschreibung(mg, newMenge);
				// An empty list or a sum that misses newMenge from the target-based split is
				// topped up by the sales-based split of the difference.
				kpAndNewMengeForPzn = GetFallbackList(kpAndNewMengeForPzn, MgFallbackMethod.Absatz, mg, newMenge, absatzstatistik, alternativenDictionary);
			}

			// Runs for both methods and evenly spreads whatever is still missing, so the final
			// amounts should add up to newMenge.
			kpAndNewMengeForPzn = GetFallbackList(kpAndNewMengeForPzn, MgFallbackMethod.Uniform, mg, newMenge, absatzstatistik, alternativenDictionary);

			TempModel tmodel = TempModel.CreateFrom(kontrakte);
			HashSet<AktionenAuftragPoco> auftraegeWithChanges = new();

			//Write new Menge and recalculates Rabatt for each kp
			foreach ((KontraktPositionPoco kp, int menge) in kpAndNewMengeForPzn)
			{
				HashSet<AktionenAuftragPoco>? auftraege;

				if (storeInDB)
				{
					// Also picks positions already at zero so that they are written and stamped
					// with the user; amounts that already match and are non-zero are left alone.
					foreach (KontraktPositionPoco current in kp.SameArtikel.Where(kp => kp.MengeBestellung != menge || kp.MengeBestellung == 0))
					{
						current.MengeBestellung = menge;
						current.FreigegebenDurch = user;
						_kontrakPositionDao.Update(current);
					}
				}

				UpdateSessionAuftragWithMengeWert(menge, kp, tmodel);

				// Uses the shared tmodel, so later positions see the session state changed by
				// earlier ones; changed Auftraege are collected for the single global discount
				// pass.
				auftraege = UpdateRabattInternal(kontrakte, kp.PZN, tmodel);
				if (auftraege != null)
				{
					auftraegeWithChanges.UnionWith(auftraege);
				}
			}

			//Calculate Global Rabatt once after recalculations and set rabatts from included kps 
			DetermineGlobalRabatt(aktionsModel, tmodel, auftraegeWithChanges);
			//Determine Auftrags which need a Mengenempfehlung Warning
			DetermineWarningsFor(kontrakte, tmodel);

			//set Freigegeben durch
			HashSet<int> changedPZNs = new(mg.Positionen.Select(kp => kp.PZN));
			// Limits the Freigabe update to positions of any contract whose PZN belongs to this
			// Mischgruppe, grouped per PZN.
			IEnumerable<IGrouping<int, KontraktPositionPoco>> kpsGroupedByPZN = kontrakte.SelectMany(k => k.KontraktPositionen).GroupBy(kp => kp.PZN).Where(g => changedPZNs.Contains(g.Key));
			SetFreigabeDurch(kpsGroupedByPZN.Select(a => new ValueTuple<UserPoco, IEnumerable<KontraktPositionPoco>>(user, a)), tmodel);

			aktionsModel.Auftrag2AuftragRabatteCalced = tmodel.Auftrag2AuftragRabatte;
			return tmodel.CalculateRabattReplacement();
		}

		private List<(KontraktPositionPoco Kp, int Menge)> GetFallbackList(List<(KontraktPositionPoco Kp, int Menge)> kpAndMenge, MgFallbackMethod fallbackMethod, MischgruppePoco mg, int newMenge, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativenDictionary)
		{
			int mengeSum = kpAndMenge.Sum(x => x.Menge);
			List<(KontraktPositionPoco Kp, int Menge)> resultList = new();

			// Acts only when the list is empty or its sum differs from newMenge; the fallback
			// divides just the difference newMenge - mengeSum.
			if (kpAndMenge.Count == 0 || mengeSum != newMenge)
			{
				if (fallbackMethod == MgFallbackMethod.Absatz)
				{
					resultList = MgAufteilungNachAbsatz(mg, newMenge - mengeSum, absatzstatistik, alternativenDictionary);
				} else if (fallbackMethod == MgFallbackMethod.Uniform)
				{
					// Example: a difference of 7 over 3 positions gives 2 each with remainder 1,
					// so the position with the highest Ekf gets 3 and the result is 3, 2, 2.
					int newMengeProPosition = (newMenge - mengeSum) / mg.Positionen.Count;
					int mengePlusOneForFirstN = (newMenge - mengeSum) % mg.Positionen.Count;
					resultList = mg.Positionen.OrderByDescending(x => x.Ekf).Select((kp, idx) => (kp, newMengeProPosition + (idx < mengePlusOneForFirstN ? 1 : 0))).ToList();
				}

				if (kpAndMenge.Count == 0)
				{
					kpAndMenge = resultList;
				} else
				{
					// Adds the fallback amount for the same position; a position missing from
					// resultList gets the default tuple and so adds 0.
					kpAndMenge = kpAndMenge.Select(x => (x.Kp, x.Menge + resultList.SingleOrDefault(a => a.Kp == x.Kp).Menge)).ToList();
				}
			}

			return kpAndMenge;
		}

		/// <summary>
		/// Shares follow each position's remaining gap to its Einschreiber target. When the group
		/// target equals the sum of the position targets it is the reference; otherwise the sum is
		/// used.
		/// </summary>
		private List<(KontraktPositionPoco Kp, int Menge)> MgAufteilungNachEinschreibung(MischgruppePoco mg, int newMenge)
		{
			//inspired by: https://codereview.stackexchange.com/questions/287007/split-value-into-shares-and-consider-rest

			try
			{

				var ziel = mg.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault();
				var zielSum = mg.Positionen.Sum(x => x.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault());
				var einkaufSum = mg.Positionen.Sum(x => x.EinkaufMenge);
				List<(KontraktPositionPoco kp, int share, decimal remainder)> liste = new();
				foreach (var item in mg.Positionen)
				{
					decimal share;
					// Shares are gap / total gap while the total gap is positive, e.g. targets 60
					// and 40 with purchases 20 and 0 give 40/80 each; once the target is reached
					// they fall back to target / total target.
					if (ziel == zielSum)
					{
						if (ziel - einkaufSum > 0)
						{
							share = (item.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault() - item.EinkaufMenge) / ((decimal)ziel - einkaufSum);
						} else
						{
							//if already arrived own Ziel -> 0 in that case would lead to a -1 increase
							share = item.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault() / ((decimal)ziel);
						}

					} else
					{
						if (zielSum - einkaufSum > 0)
						{
							share = (item.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault() - item.EinkaufMenge) / ((decimal)zielSum - einkaufSum);
						} else
						{
							//if already arrived other Ziel -> 0 in that case would lead to a -1 increase
							share = item.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault() / (decimal)zielSum;
						}
					}
					decimal res;
					// With differing targets and a quantity larger than the total gap, each
					// position is only filled up to its own target, and the rest is left to the
					// fallbacks.
					if (ziel != zielSum && zielSum - einkaufSum < newMenge)
					{
						res = (decimal)(item.CurrentKondition.EinschreiberZielmenge.GetValueOrDefault() - item.EinkaufMenge);
					} else
					{
						res = share * newMenge;
					}

					// Keeps the integer part as the share and the fraction for remainder ordering,
					// e.g. 5.5 becomes share 5 and remainder 0.5.
					var down = (int)Math.Floor(res);
					liste.Add((item, down, res - down));
				}
				// Remainders are forced out only when group and summed targets match.
				return MgRestAufteilen(newMenge, liste, ziel == zielSum);
			} catch (DivideByZeroException)
			{
				//if Einschreiberziel is never set (absolute i.f.), 0 is returned
				return new();
			}
		}

		private List<(KontraktPositionPoco Kp, int Menge)> MgAufteilungNachAbsatz(MischgruppePoco mg, int newMenge, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativenDictionary)
		{
			EinstellungenAktionenPoco ekfEinstellungen;
			try
			{
				ekfEinstellungen = _einstellungenAktionenService.GetEinstellungen();
				// Sales for each position are taken over the Bevorratungszeitraum from the current
				// EKF settings, including alternatives.
				List<(KontraktPositionPoco, int)> absaetze = mg.Positionen.Select((kp, menge) => (kp, GetAbsatzInBevorratungsZeitraum(kp, ekfEinstellungen, absatzstatistik, alternativenDictionary))).ToList();
				//inspired by: https://codereview.stackexchange.com/questions/287007/split-value-into-shares-and-consider-rest
				int sumOfAbsatz = absaetze.Sum((x) => x.Item2);
				List<(KontraktPositionPoco kp, int share, decimal remainder)> liste = new();
				// Without any sales the list stays empty and the result is empty, which lets the
				// Uniform fallback take over.
				if (sumOfAbsatz > 0)
				{
					foreach (var item in absaetze)
					{
						// Example: sales 3 and 1 with newMenge 10 give 7.5 and 2.5, floored to 7
						// and 2 with one unit left over.
						var res = ((decimal)item.Item2 / sumOfAbsatz) * newMenge;
						var down = (int)Math.Floor(res);
						liste.Add((item.Item1, down, res - down));
					}
				}
				return MgRestAufteilen(newMenge, liste, true);
			} catch (DivideByZeroException)
			{
				return new();
			}
		}

		/// <summary>
		/// Returns the positions in descending remainder order, not in their original order.
		/// </summary>
		private List<(KontraktPositionPoco Kp, int Menge)> MgRestAufteilen(int newMenge, List<(KontraktPositionPoco kp, int share, decimal remainder)> restAbsaetze, bool shouldAufteilenRest)
		{
			var contractsWithCorrectedValues = new List<(KontraktPositionPoco, int)>();
			int resultSum = restAbsaetze.Sum(x => x.share);
			int anzahl = restAbsaetze.Count;
			int restToSplit = newMenge - resultSum;
			// The leftover is handed out only when it is smaller than the number of positions. A
			// larger leftover, as with fill-to-target amounts, stays undistributed for
			// GetFallbackList to add.
			bool restZwangsweiseAufteilen = shouldAufteilenRest && restToSplit < anzahl;

			// Each position with the highest remainder gets one extra unit until the leftover is
			// used up; in the 7 and 2 example both remainders are 0.5, and the stable sort gives
			// the first position 8.
			foreach (var restAbsatz in restAbsaetze.OrderByDescending(x => x.remainder))
			{
				if (restToSplit > 0 & restZwangsweiseAufteilen)
				{
					contractsWithCorrectedValues.Add((restAbsatz.kp, restAbsatz.share + 1));
					restToSplit--;
				} else
				{
					contractsWithCorrectedValues.Add((restAbsatz.kp, restAbsatz.share));
				}
			}

			return contractsWithCorrectedValues;
		}

		public void ApplyUpdate(RabattUpdate update)
		{
			// Removals run first, so an entry in both collections ends up with its added value.
			foreach (var item in update.ToRemove)
			{
				item.Key.SessionRabatt = null;
			}

			foreach (var item in update.ToAdd)
			{
				item.Key.SessionRabatt = item.Value;
			}
		}

		/// <summary>
		/// Calculates and then writes EKF values for every contract position and Mischgruppe in the
		/// model.
		/// </summary>
		public void CalculateEkf(AktionenSessionPoco session, AktionsModel aktionsModel, EinstellungenAktionenPoco ekfEinstellungen, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, List<AktionenBestellInfoPoco>> bestellInfos, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativen)
		{
			CalculateEkfInternal(session, aktionsModel, ekfEinstellungen, absatzstatistik, bestellInfos, alternativen);
			PersistEkf(aktionsModel.Kontrakte);
		}

		public Dictionary<int, PZNInfoEntry> CalculateEkfInternal(AktionenSessionPoco session, AktionsModel aktionsModel, EinstellungenAktionenPoco ekfEinstellungen, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, List<AktionenBestellInfoPoco>> bestellInfos, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Parent, List<AktionenAlternativeInSessionPoco> Children)> alternativen)
		{
			// The algorithm gets the service's discount recalculation and global discount methods
			// as callbacks; nothing is persisted here.
			EkfAlgorithm algo = new(_logger, ekfEinstellungen, UpdateRabattInternal, DetermineGlobalRabatt);
			return algo.CalculateEkf(session, aktionsModel, absatzstatistik, bestellInfos, alternativen);
		}

		public void PersistEkf(ImmutableList<KontraktPoco> kontrakte)
		{
			#region Persist changes

			// Passes all positions of all contracts to the DAO, not just the changed ones;
			// Mischgruppen follow the same way.
			IEnumerable<KontraktPositionPoco> kps = kontrakte.SelectMany(k => k.KontraktPositionen);
			_kontrakPositionDao.UpdateEkf(kps);

			var mgs = kontrakte.SelectMany(k => k.Mischgruppen);
			_mischgruppeDao.UpdateEkf(mgs);
			#endregion


		}

		public List<AktionenBestellInfoPoco> GetBestellInfosBySession(AktionenSessionPoco session)
		{
			return _bestellInfoDao.FindByFKeyZuAktionenSession(session).ToList();
		}

		public void AgendaErpChangeToManual(AgendaPoco agenda)
		{
			// The chained calls return a status value, so the result must be assigned back to the
			// agenda.
			agenda.Status = agenda.Status.ChangeToCannotGenerallyExecuteAction()
										 .ChangeToCannotExecuteAction()
										 .ChangeToCannotBeAutoProcessed()
										 .ChangeToIsnotAutoProcessed();
		}

		public Task<ImmutableList<AgendaPoco>> AktionenBestellenERP(IEnumerable<AgendaPoco> aktionenPositionen, UserPoco userToSetErledigtVon)
		{
			// Passes the agenda list with the user, a check for entries without ZuKP plus its
			// message, the AktionBestellung entity type and a second message to the sync service
			// export.
			return _syncService.ExportAgenda(
				aktionenPositionen.ToList(),
				userToSetErledigtVon,
				x => x.ZuKP == null,
				"Mindestens ein Agendaeintrag hat keine Kontraktposition gesetzt.",
				SynchronizedEntityEnum.AktionBestellung,
				"Aktionsbestellung kann nicht automatisch im ERP angelegt werden."
				);
		}
		#endregion


	}
}
