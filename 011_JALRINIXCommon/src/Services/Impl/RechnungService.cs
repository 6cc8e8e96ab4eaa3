/*
 * Reconciles supplier invoices (Rechnung) against received delivery notes (Tageslieferschein) and
 * credit or debit notes (Gutschrift), and manages the release (Freigabe) of invoices and their
 * positions. When a document is received, CreateErwartetePosition stores an "expected" invoice as
 * a placeholder; PerformMatching later replaces it with real invoice positions that carry the same
 * trimmed document number, or links those positions to a received document with zero value.
 * Cancellation invoices are handled first, in their own pass, which unlinks the cancelled
 * invoice's matches and re-homes their values. Release methods set or clear release date, user and
 * collective release number on headers and positions, and may set matchInfo.ReMatch to tell the
 * caller to run matching again. Every write goes through the shared transaction manager, and
 * nested helpers open their own transactions while an outer one is active.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.DataModel;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Services.Impl
{
	/// <inheritdoc cref="IRechnungService"/>
	public class RechnungService : IRechnungService
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Shared by every write method; each one begins, commits or rolls back through this
		/// manager, including helpers called while a caller's transaction is open.
		/// </summary>
		private readonly ITransactionManagerSingleDS _txManager;
		/// <summary>
		/// Source of Today and Now for matching windows and single releases; some methods read
		/// DateTime.Now or DateTime.Today directly instead.
		/// </summary>
		private readonly IDateService _systemClock;
		private readonly IRechnungDao _rechnungDao;
		private readonly IRechnungMatchDao _rechnungMatchDao;
		private readonly ITageslieferscheinDao _tageslieferscheinDao;
		private readonly IGutschriftDao _gutschriftDao;
		private readonly IAlphascheinDao _alphascheinDao;
		private readonly IEvidenzDao _evidenzDao;

		/// <summary>
		/// Resolved only on the first .Value access, in the release, release-undo and
		/// document-chain methods.
		/// </summary>
		private readonly Lazy<ITageslieferscheinService> _tageslieferscheinService;
		private readonly Lazy<IGutschriftService> _gutschriftService;
		private readonly IEinstellungenService _einstellungenService;

		/// <summary>
		/// Erstellt eine neue Instanz von <see cref="RechnungService"/>.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="txManager"></param>
		/// <param name="systemClock"></param>
		/// <param name="rechnungDao"></param>
		/// <param name="rechnungMatchDao"></param>
		/// <param name="tageslieferscheinDao"></param>
		/// <param name="gutschriftDao"></param>
		/// <param name="alphascheinDao"></param>
		/// <param name="evidenzDao"></param>
		/// <param name="tageslieferscheinService"></param>
		/// <param name="gutschriftService"></param>
		/// <param name="einstellungenService"></param>
		public RechnungService(ILogger logger,
			ITransactionManagerSingleDS txManager,
			IDateService systemClock,
			IRechnungDao rechnungDao,
			IRechnungMatchDao rechnungMatchDao,
			ITageslieferscheinDao tageslieferscheinDao,
			IGutschriftDao gutschriftDao,
			IAlphascheinDao alphascheinDao,
			IEvidenzDao evidenzDao,
			Lazy<ITageslieferscheinService> tageslieferscheinService, Lazy<IGutschriftService> gutschriftService,
			IEinstellungenService einstellungenService)
		{
			_logger = logger;
			_txManager = txManager;
			// Only the clock is null-checked; a missing other dependency surfaces at its first
			// use.
			_systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
			_rechnungDao = rechnungDao;
			_rechnungMatchDao = rechnungMatchDao;
			_tageslieferscheinDao = tageslieferscheinDao;
			_gutschriftDao = gutschriftDao;
			_alphascheinDao = alphascheinDao;
			_evidenzDao = evidenzDao;
			_tageslieferscheinService = tageslieferscheinService;
			_gutschriftService = gutschriftService;
			_einstellungenService = einstellungenService;
		}

		/// <inheritdoc />
		public bool PerformMatching()
		{
			// Both passes always run, because each result is stored before the OR. The
			// cancellation pass goes first so that invoices it marks with StorniertAm are already
			// excluded when the normal pass loads its candidates.
			var changedStorno = PerformMatchingStorno();
			var changedNormal = PerformMatchingNormal();
			return changedStorno || changedNormal;
		}

		/// <summary>
		/// Links each unlinked cancellation invoice to the invoice it cancels, deletes that
		/// invoice's matches and redistributes them; each cancellation is handled in its own
		/// serializable transaction.
		/// </summary>
		private bool PerformMatchingStorno()
		{
			// Candidates are invoiced documents dated from 14 days before today onward that are
			// cancellations without a linked original. Example: if today is the 20th, the date
			// bound is the 6th.
			var needsMatchingStorno = _rechnungDao.FindEager(null, new[] { RechnungTyp.Invoiced }, null, _systemClock.Today.AddDays(-14), null, null).Where(tl => tl.IsStorno && tl.StornoVonRechnung == null).ToList();

			// Handles one deleted match that pointed to a delivery note; the remaining matches of
			// that note decide whether a new expected invoice is needed or whether the value
			// moves.
			void stornoPosTl(RechnungMatchPoco stornoMatch)
			{
				var match = _rechnungMatchDao.FindByFKeyTageslieferschein(stornoMatch.Tageslieferschein, false);

				// No match is left for the delivery note, so it counts as unbilled again and gets
				// a fresh expected invoice with its full value.
				if (match.Count == 0)
				{
					var tlStorno = _tageslieferscheinDao.FindOneByKey(stornoMatch.Tageslieferschein, true);
					CreateErwartetePosition(tlStorno);
				}
				else
				{
					// The position of the cancelled invoice that this deleted match belonged to.
					var tlPos = _tageslieferscheinDao.FindOneByKey(stornoMatch.RechnungPositionTl, true);
					// A set flag means this position's match carried 0, so the value already sits
					// on another match and only the flag needs clearing.
					if (tlPos.ReceivedMatchesWertAlreadyUsed)
					{
						tlPos.ReceivedMatchesWertAlreadyUsed = false;
						_tageslieferscheinDao.Update(tlPos);
					}
					else
					{
						// The cancelled position carried the value, so the first remaining match
						// takes over its amount, and that match's position has its flag cleared to
						// mark it as the value carrier.
						var matchFirst = match.OrderBy(r => r.Tageslieferschein.Id).First();
						var tlPosOrg = _tageslieferscheinDao.FindOneByKey(matchFirst.RechnungPositionTl, true);
						matchFirst.Wert = stornoMatch.Wert;
						tlPosOrg.ReceivedMatchesWertAlreadyUsed = false;
						_tageslieferscheinDao.Update(tlPosOrg);
						_rechnungMatchDao.Update(matchFirst);
					}
				}
			}

			// Same steps as stornoPosTl, but for a match that pointed to a credit or debit note.
			void stornoPosGu(RechnungMatchPoco stornoMatch)
			{
				var match = _rechnungMatchDao.FindByFKeyGutschrift(stornoMatch.Gutschrift, false);

				if (match.Count == 0)
				{
					var guStorno = _gutschriftDao.FindOneByKey(stornoMatch.Gutschrift, true);
					CreateErwartetePosition(guStorno);
				}
				else
				{
					var tlPos = _gutschriftDao.FindOneByKey(stornoMatch.RechnungPositionGu, true);
					if (tlPos.ReceivedMatchesWertAlreadyUsed)
					{
						tlPos.ReceivedMatchesWertAlreadyUsed = false;
						_gutschriftDao.Update(tlPos);
					}
					else
					{
						var matchFirst = match.OrderBy(y => y.Gutschrift.Id).First();
						var tlPosOrg = _gutschriftDao.FindOneByKey(matchFirst.RechnungPositionGu, true);
						matchFirst.Wert = stornoMatch.Wert;
						tlPosOrg.ReceivedMatchesWertAlreadyUsed = false;
						_gutschriftDao.Update(tlPosOrg);
						_rechnungMatchDao.Update(matchFirst);
					}
				}
			}

			var changed = false;
			// Grouping by supplier only orders the work; each cancellation still gets its own
			// transaction, so earlier ones stay committed if a later one fails.
			foreach (var group in needsMatchingStorno.GroupBy(t => t.RekoLieferant, ArchiveNodePoco.KeyEqComparer))
			{
				foreach (var tl in group)
				{
					try
					{
						_txManager.BeginTransaction(IsolationLevel.Serializable);
						// The original is searched by the cancellation's reference number, as an
						// invoiced document of the same supplier dated no more than 14 days before
						// the cancellation.
						var matching = _rechnungDao.FindByBelegnummer(tl.StornoVonRechnungBelegnummer, new[] { RechnungTyp.Invoiced }, tl.RekoLieferant, tl.Belegdatum.AddDays(-14), null);

						// Only an unambiguous hit is linked; zero or several hits are logged and
						// the empty transaction is committed, so processing moves on to the next
						// cancellation.
						if (matching.Count == 1)
						{
							changed = true;
							matching.Single().StorniertAm = tl.Belegdatum;
							_rechnungDao.Update(matching.Single());
							tl.StornoVonRechnung = matching.Single();
							_rechnungDao.Update(tl);

							// The matches are read before they are deleted, and this in-memory
							// list is walked afterwards, so the helpers see only the other matches
							// that remain in the database.
							var matchings = _rechnungMatchDao.FindByFKeyRechnung(matching.Single(), false);
							// Dependents löschen
							_rechnungMatchDao.Delete(matchings);
							// Storno-Positionen matchen
							foreach (var match in matchings)
							{
								// A match must point to either a delivery note or a credit note;
								// anything else throws, which rolls back this cancellation and
								// aborts the whole pass.
								if (match.Tageslieferschein != null)
									stornoPosTl(match);
								else if (match.Gutschrift != null)
									stornoPosGu(match);
								else
									throw new NotSupportedException("Unbekannter Typ einer Rechnungsposition.");
							}
						}
						else if (matching.Count == 0)
							_logger.LogWarning(new EventId(9, "Storno zu unbekannter Rechnung"), "Storno " + tl.Belegnummer + " zu unbekannter Rechnung: " + tl.StornoVonRechnungBelegnummer);
						else
							_logger.LogWarning(new EventId(9, "Storno zu mehrdeutiger Rechnung"), "Storno " + tl.Belegnummer + " zu mehrdeutiger Rechnung: " + tl.StornoVonRechnungBelegnummer);

						_txManager.CommitTransaction();
					}
					catch (Exception ex)
					{
						_logger.LogError(ex, "Fehler beim Storno-Matching von Rechnungen.");
						_txManager.RollbackTransaction();
						// Wraps and rethrows, so PerformMatching stops before the normal pass
						// runs.
						throw new Exception("Fehler beim Storno-Matching von Rechnungen.", ex);
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// Matches all open, non-cancelled invoice positions against expected placeholders or
		/// received documents, for every supplier inside one serializable transaction.
		/// </summary>
		private bool PerformMatchingNormal()
		{
			bool changed = false;

			// Single throws unless the expected invoice has exactly one delivery-note position of
			// type InvoicePosition.
			TageslieferscheinPoco invoicePositionTl(RechnungPoco rechnung)
			{
				return rechnung.RechnungsPositionen.OfType<TageslieferscheinPoco>().Single(a => a.Typ == TageslieferscheinTyp.InvoicePosition);
			}

			// An expected credit-note invoice must hold exactly one position of either
			// invoice-position credit type, otherwise Single throws.
			GutschriftPoco invoicePositionGu(RechnungPoco rechnung)
			{
				return rechnung.RechnungsPositionen.OfType<GutschriftPoco>().Single(a => a.Typ == GutschriftTyp.GutschriftInvoicePosition ||
																						 a.Typ == GutschriftTyp.LastschriftInvoicePosition);
			}

			// For each document number, one of three cases applies: several expected placeholders
			// (log and skip), one placeholder (replace it with the real positions), or none (look
			// for a received delivery note).
			void matchTl(ILookup<string, (RechnungPoco, TageslieferscheinPoco)> tlNeedsMatching, ILookup<string, (RechnungPoco, TageslieferscheinPoco)> tlNrToExpected, ArchiveNodePoco lieferant)
			{
				foreach (var tlGroup in tlNeedsMatching)
				{
					// Sort: Zunächst ist die Rechnungsposition mit dem ältesten Rechnungsdatum, bei gleichem Rechnungsdatum nach der niedrigsten Rechnungsnummer
					var sortedItems = tlGroup.OrderBy(x => x.Item1.Belegdatum).ThenBy(x => x.Item1.Belegnummer);
					// An ILookup returns an empty sequence for an unknown key, so numbers without
					// a placeholder fall through to the received-document search.
					var expected = tlNrToExpected[tlGroup.Key].ToList();
					if (expected.Count > 1)
					{
						_logger.LogError(
							"Für die Tageslieferscheinnummer {0} wurden mehrere erwartete Rechnungspositionen gefunden, daher wird kein Matching gemacht.",
							tlGroup.Key);
						continue;
					}

					// The placeholder header, its position and its match are deleted, and its
					// value moves to the earliest real position. Example: positions on invoices
					// dated day 3 (number R-7), day 3 (R-9) and day 5; R-7 gets the expected
					// value, for example 120.00, with its flag cleared, while R-9 and the day-5
					// position get 0.00 with the flag set.
					if (expected.Count == 1)
					{
						// Wert für den ersten Match aus Expected
						var expectedMatch = _rechnungMatchDao.FindByFKeyRechnungPositionTl(expected[0].Item2, false).Single();
						// Den Match, den Expected-TL und die Expected-Rechnung löschen
						_rechnungMatchDao.Delete(expectedMatch);
						_tageslieferscheinDao.Delete(expected[0].Item2);
						_rechnungDao.Delete(expected[0].Item1);
						changed = true;
						var isFirst = true;
						foreach (var tl in sortedItems)
						{
							var kopf = tl.Item1;
							var erwartePosition = tl.Item2;
							// A set flag means this position already has a zero-value match from
							// the received-document path, so that match is updated instead of
							// inserting a second one.
							if (erwartePosition.ReceivedMatchesWertAlreadyUsed)
							{
								// Korrekturmatching
								var matchDisplayedInvoiced = _rechnungMatchDao
									.FindByFKeyRechnungPositionTl(erwartePosition, false).Single();
								matchDisplayedInvoiced.Wert = isFirst ? expectedMatch.Wert : 0.0m;
								_rechnungMatchDao.Update(matchDisplayedInvoiced);
							}
							else
							{
								// Normal matchen
								var newMatch = new RechnungMatchPoco()
								{
									Tageslieferschein = expectedMatch.Tageslieferschein,
									Rechnung = kopf,
									RechnungPositionTl = erwartePosition,
									Wert = isFirst ? expectedMatch.Wert : 0.0m
								};
								_rechnungMatchDao.Insert(newMatch);
							}

							// The flag marks a position whose match does not carry the value; only
							// the first, value-carrying position ends up with false.
							erwartePosition.ReceivedMatchesWertAlreadyUsed = !isFirst;
							_tageslieferscheinDao.UpdateRgPosMatchFields(erwartePosition);
							isFirst = false;
						}
						continue;
					}

					// Without a placeholder, received delivery notes are searched from 60 days
					// before the earliest invoice date up to one day after the latest. Example:
					// invoice dates on day d and day d+5 give the window d−60 to d+6.
					var min = tlGroup.Min(x => x.Item1.Belegdatum) - TimeSpan.FromDays(60);
					var max = tlGroup.Max(x => x.Item1.Belegdatum) + TimeSpan.FromDays(1);
					var tlAlt = _tageslieferscheinDao.FindByBelegnummer(tlGroup.Key, new[] { TageslieferscheinTyp.Received }, lieferant, min, max).ToList();
					// Precondition: 0 / 1 / mehr 
					if (tlAlt.Count > 1)
					{
						// An ambiguous number is logged only; no match is made for this group.
						_logger.LogWarning("Es wurden mehr als 1 empfangener Tageslieferschein mit der Belegnummer {0} gefunden. Die gefunden Tageslieferscheine hatten die PKs: {1}.", tlGroup.Key, string.Join(", ", tlAlt.Select(a => a.Id)));
					}
					else if (tlAlt.Count == 1)
					{
						// Each unmatched position receives a match with value 0 to this received
						// note and has its flag set, so later passes treat it as already matched.
						var tagesliefererscheinPoco = tlAlt[0];
						// Erstelle für jede Rechnung einen Match
						foreach (var tl in sortedItems)
						{
							var kopf = tl.Item1;
							var erwartePosition = tl.Item2;

							// Etwas komisch aufgebaut, da vorher gedacht, dass mehrere Matches existieren können; wird aber
							// an einer anderen Stelle auf das Existieren gecheckt. Dennoch ein Check, falls dies mal erweitert
							// wird, sodass mehrere Matches existieren können.
							if (!erwartePosition.ReceivedMatchesWertAlreadyUsed)
							{
								changed = true;
								var newMatch = new RechnungMatchPoco()
								{
									Tageslieferschein = tagesliefererscheinPoco,
									Rechnung = kopf,
									RechnungPositionTl = erwartePosition,
									Wert = 0.00m
								};

								_rechnungMatchDao.Insert(newMatch);
								erwartePosition.ReceivedMatchesWertAlreadyUsed = true;
								_tageslieferscheinDao.UpdateRgPosMatchFields(erwartePosition);
							}
						}
					}
				}
			}

			// The credit- and debit-note counterpart of matchTl; the same three cases apply,
			// searching both received credit and received debit types.
			void matchGu(ILookup<string, (RechnungPoco, GutschriftPoco)> guNeedsMatching, ILookup<string, (RechnungPoco, GutschriftPoco)> guNrToExpected, ArchiveNodePoco lieferant)
			{
				foreach (var guGroup in guNeedsMatching)
				{
					// Sort: Zunächst ist die Rechnungsposition mit dem ältesten Rechnungsdatum, bei gleichem Rechnungsdatum nach der niedrigsten Rechnungsnummer
					var sortedItems = guGroup.OrderBy(x => x.Item1.Belegdatum).ThenBy(x => x.Item1.Belegnummer);
					// A missing key again yields an empty list.
					var expected = guNrToExpected[guGroup.Key].ToList();
					if (expected.Count > 1)
					{
						_logger.LogError(
							"Für die Gutschrift-/Lastschrift-Nr {0} wurden mehrere erwartete Rechnungspositionen gefunden, daher wird kein Matching gemacht.",
							guGroup.Key);
						continue;
					}

					if (expected.Count == 1)
					{
						// Wert für den ersten Match aus Expected
						var expectedMatch = _rechnungMatchDao.FindByFKeyRechnungPositionGu(expected[0].Item2, false).Single();
						// Den Match, die Alphascheine, die Expected-Gu und die Expected-Rechnung löschen
						_rechnungMatchDao.Delete(expectedMatch);
						// The alpha documents created with the placeholder position are removed
						// before that position, then the placeholder header is removed.
						_alphascheinDao.Delete(_alphascheinDao.FindByFKeyGutschrift(expected[0].Item2, false));
						_gutschriftDao.Delete(expected[0].Item2);
						_rechnungDao.Delete(expected[0].Item1);
						changed = true;
						var isFirst = true;
						foreach (var gu in sortedItems)
						{
							var kopf = gu.Item1;
							var erwartePosition = gu.Item2;
							// As for delivery notes, a set flag means an existing zero-value match
							// is updated rather than a new one inserted.
							if (erwartePosition.ReceivedMatchesWertAlreadyUsed)
							{
								// Korrekturmatching
								var matchDisplayedInvoiced = _rechnungMatchDao
									 .FindByFKeyRechnungPositionGu(erwartePosition, false).Single();
								matchDisplayedInvoiced.Wert = isFirst ? expectedMatch.Wert : 0.0m;
								_rechnungMatchDao.Update(matchDisplayedInvoiced);
							}
							else
							{
								// Normal matchen
								var newMatch = new RechnungMatchPoco()
								{
									Gutschrift = expectedMatch.Gutschrift,
									Rechnung = kopf,
									RechnungPositionGu = erwartePosition,
									Wert = isFirst ? expectedMatch.Wert : 0.0m
								};
								_rechnungMatchDao.Insert(newMatch);
							}

							// Only the first position by date and number holds the value; all
							// others are flagged.
							erwartePosition.ReceivedMatchesWertAlreadyUsed = !isFirst;
							_gutschriftDao.UpdateRgPosMatchFields(erwartePosition);
							isFirst = false;
						}
						continue;
					}

					// The same window as for delivery notes: 60 days before the earliest to one
					// day after the latest invoice date.
					var min = guGroup.Min(x => x.Item1.Belegdatum) - TimeSpan.FromDays(60);
					var max = guGroup.Max(x => x.Item1.Belegdatum) + TimeSpan.FromDays(1);
					var guAlt = _gutschriftDao.FindByBelegnummer(guGroup.Key, new[] { GutschriftTyp.GutschriftReceived, GutschriftTyp.LastschriftReceived }, lieferant, min, max).ToList();
					// Precondition: 0 / 1 / mehr 
					if (guAlt.Count > 1)
					{
						_logger.LogWarning("Es wurden mehr als 1 empfangene Gutschrift/Lastschrift mit der Belegnummer {0} gefunden. Die gefunden Gutschriften/Lastschriften hatten die PKs: {1}.", guGroup.Key, string.Join(", ", guAlt.Select(g => g.Id)));
					}
					else if (guAlt.Count == 1)
					{
						// A unique received credit or debit note gets a zero-value match to every
						// position of the group that is not flagged yet.
						var gutschriftPoco = guAlt[0];
						// Erstelle für jede Rechnung einen Match
						foreach (var gu in sortedItems)
						{
							var kopf = gu.Item1;
							var erwartePosition = gu.Item2;

							// Etwas komisch aufgebaut, da vorher gedacht, dass mehrere Matches existieren können; wird aber
							// an einer anderen Stelle auf das Existieren gecheckt. Dennoch ein Check, falls dies mal erweitert
							// wird, sodass mehrere Matches existieren können.
							if (!erwartePosition.ReceivedMatchesWertAlreadyUsed)
							{
								// Marked as changed only when a match is actually inserted.
								changed = true;
								var newMatch = new RechnungMatchPoco()
								{
									Gutschrift = gutschriftPoco,
									Rechnung = kopf,
									RechnungPositionGu = erwartePosition,
									Wert = 0.00m
								};

								_rechnungMatchDao.Insert(newMatch);
								erwartePosition.ReceivedMatchesWertAlreadyUsed = true;
								_gutschriftDao.UpdateRgPosMatchFields(erwartePosition);
							}
						}
					}
				}
			}

			// Any exception in any supplier group rolls back the whole normal pass, then is
			// wrapped and rethrown.
			try
			{
				// Candidates are expected and invoiced headers loaded with their positions,
				// unreleased, and neither cancellations nor cancelled.
				_txManager.BeginTransaction(IsolationLevel.Serializable);

				// get all dependants
				var needsMatching = _rechnungDao.FindEager(null, new[] { RechnungTyp.Expected, RechnungTyp.Invoiced }, false, null, null, null).Where(tl => !tl.IsStorno && !tl.StorniertAm.HasValue).ToList();

				foreach (var byLieferant in needsMatching.GroupBy(t => t.RekoLieferant, ArchiveNodePoco.KeyEqComparer))
				{
					// Splits the supplier's headers by the predicate into expected placeholders
					// and real invoices.
					var (expectedRechnungen, rechnungen) = byLieferant.SplitBy(t => t.Typ == RechnungTyp.Expected);
					// An expected header is classed by the type of its first position; First
					// throws on a header without positions.
					var (expectedLieferscheine, expectedGutschriften) = expectedRechnungen.SplitBy(r => r.RechnungsPositionen.First() is TageslieferscheinPoco);
					// A real position is a match candidate only when it has a non-blank number, a
					// zero or missing matched value, no release date, and, for delivery notes, is
					// not a difference position. The lookups built next keep flagged positions or
					// positions without any match, keyed by the trimmed number, so " 4711" and
					// "4711" fall into the same group.
					var (erRechnungen, erGutschriften) = rechnungen.SelectMany(srKopf => srKopf.RechnungsPositionen.Where(srPos =>
						!string.IsNullOrWhiteSpace(srPos.Belegnummer) &&
						(srPos.Matches_Wert ?? 0) == 0 &&
						!srPos.FreigegebenAm.HasValue &&
						(srPos as TageslieferscheinPoco)?.IstDifferenz != true
					).Select(srPos => (srKopf, srPos)))
						.SplitBy(x => x.Item2 is TageslieferscheinPoco);

					// Lookup: Belegnummer -> 0 oder mehr zu matchende Rechnungspositionen
					var tlNeedsMatching =
						erRechnungen.Select(x => (x.Item1, (TageslieferscheinPoco)x.Item2))
									.Where(x => x.Item2.ReceivedMatchesWertAlreadyUsed
												|| _rechnungMatchDao.FindByFKeyRechnungPositionTl(x.Item2, false).Count == 0)
									.ToList()
									.ToLookup(x => x.Item2.Belegnummer.Trim());
					// Lookup: Belegnummer -> 0 oder mehr zu matchende Rechnungspositionen
					var guNeedsMatching =
						erGutschriften.Select(x => (x.Item1, (GutschriftPoco)x.Item2))
									.Where(x => x.Item2.ReceivedMatchesWertAlreadyUsed
												|| _rechnungMatchDao.FindByFKeyRechnungPositionGu(x.Item2, false).Count == 0)
									.ToList()
									.ToLookup(x => x.Item2.Belegnummer.Trim());

					// Placeholders whose source delivery note is of Manual type are excluded;
					// Single throws if a placeholder does not have exactly one match.
					var erRechnungenNotManual = expectedLieferscheine.Where(r =>
					{
						var match = _rechnungMatchDao.FindByFKeyRechnung(r, false).Single();
						var tls = _tageslieferscheinDao.FindOneByKey(match.Tageslieferschein, false);
						return tls.Typ != TageslieferscheinTyp.Manual;
					}).ToList();
					// Excludes placeholders whose source note is a manual credit or manual debit
					// note.
					var erGutschriftenNotManual = expectedGutschriften.Where(r =>
					{
						var match = _rechnungMatchDao.FindByFKeyRechnung(r, false).Single();
						var gu = _gutschriftDao.FindOneByKey(match.Gutschrift, false);
						return gu.Typ != GutschriftTyp.GutschriftManual && gu.Typ != GutschriftTyp.LastschriftManual;
					}).ToList();

					// Lookup: Belegnummer -> 0 oder mehr erwartete Rechnungspositionen
					var tlNrToExpected = erRechnungenNotManual.ToLookup(r => invoicePositionTl(r).Belegnummer.Trim(), r => (r, invoicePositionTl(r)));
					// Lookup: Belegnummer -> 0 oder mehr erwartete Rechnungspositionen
					var guNrToExpected = erGutschriftenNotManual.ToLookup(r => invoicePositionGu(r).Belegnummer.Trim(), r => (r, invoicePositionGu(r)));

					// Delivery notes are matched before credit notes for each supplier; both write
					// into the shared changed flag.
					matchTl(tlNeedsMatching, tlNrToExpected, byLieferant.Key);
					matchGu(guNeedsMatching, guNrToExpected, byLieferant.Key);
				}

				_txManager.CommitTransaction();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Matching von Rechnungen.");
				_txManager.RollbackTransaction();
				throw new Exception("Fehler beim Matching von Rechnungen.", ex);
			}

			return changed;
		}

		/// <inheritdoc />
		public IEnumerable<IRechnungPoco> Find(ArchiveNodePoco rekoLieferant, bool? nurFreigegeben = false, DateTime? vonDatum = null, DateTime? bisDatum = null, bool? nurMitDiff = null)
		{
			// Combines collective invoices with delivery notes that act as single invoices in one
			// list of the common interface.
			var erstellteRechnungen = new List<IRechnungPoco>();

			// Invoiced, manual and expected headers are loaded with their positions and passed all
			// filters unchanged.
			erstellteRechnungen.AddRange(_rechnungDao.FindEager(rekoLieferant, new[] { RechnungTyp.Invoiced, RechnungTyp.Manual, RechnungTyp.Expected }, nurFreigegeben, vonDatum, bisDatum, nurMitDiff));

			var einzelRechnungen = _tageslieferscheinDao.FindEager(rekoLieferant, new[] { TageslieferscheinTyp.Invoiced, TageslieferscheinTyp.Expected, TageslieferscheinTyp.ExpectedInvoice }, nurFreigegeben, vonDatum, bisDatum, nurMitDiff);
			// With any date bound set, only invoiced and expected-invoice delivery notes, plus
			// expected ones without a release date, are kept; without date bounds every loaded
			// delivery note is included.
			if (vonDatum != null || bisDatum != null)
			{
				erstellteRechnungen.AddRange(einzelRechnungen.Where(s => s.Typ == TageslieferscheinTyp.Invoiced ||
																		s.Typ == TageslieferscheinTyp.ExpectedInvoice ||
																		((s.Typ == TageslieferscheinTyp.Expected) && !s.FreigegebenAm.HasValue)));
			}
			else
			{
				erstellteRechnungen.AddRange(einzelRechnungen);
			}

			return erstellteRechnungen;
		}

		/// <inheritdoc />
		public ICollection<(ArchiveNodePoco, VariantValue<RechnungTyp, TageslieferscheinTyp>, int)> CountOffene(ArchiveNodePoco rekoLieferant)
		{
			// The first two counts are per given supplier and cover unreleased invoiced and manual
			// documents.
			var tlTyp = new[] { TageslieferscheinTyp.Invoiced };
			var rgTyp = new[] { RechnungTyp.Invoiced, RechnungTyp.Manual };
			var tlCounts = _tageslieferscheinDao.Count(rekoLieferant, tlTyp, false);
			var rgCounts = _rechnungDao.Count(rekoLieferant, rgTyp, false);

			// The expected counts ignore the supplier argument (null) and are limited by the
			// month-based filter date.
			tlTyp = new[] { TageslieferscheinTyp.Expected };
			rgTyp = new[] { RechnungTyp.Expected };
			// Es gibt nur für einen Client die Einstellung "FIL-Filter Datum in Statistik (Monat)".
			// Um das Verhalten konsistent über die Clients zu implementieren, wird dieser Filter für alle Clients eingebaut.
			var filterDate = GetBommelFilterDate();
			var tlCountsAll = _tageslieferscheinDao.Count(null, tlTyp, false, null, filterDate);
			var rgCountsAll = _rechnungDao.Count(null, rgTyp, false, null, filterDate);

			// The four count lists are concatenated into one list of (supplier, invoice or
			// delivery-note type, count), wrapping each type in a VariantValue.
			return tlCounts.Select(x => (x.Item1, (VariantValue<RechnungTyp, TageslieferscheinTyp>)x.Item2, x.Item3))
							.Concat(rgCounts.Select(x => (x.Item1, (VariantValue<RechnungTyp, TageslieferscheinTyp>)x.Item2, x.Item3)))
							.Concat(tlCountsAll.Select(x => (x.Item1, (VariantValue<RechnungTyp, TageslieferscheinTyp>)x.Item2, x.Item3)))
							.Concat(rgCountsAll.Select(x => (x.Item1, (VariantValue<RechnungTyp, TageslieferscheinTyp>)x.Item2, x.Item3)))
							.ToList();
		}

		/// <summary>
		/// Returns the last second of the previous month. Example: on any day of a month, the first
		/// of that month at 00:00:00 minus one second is 23:59:59 on the last day of the prior
		/// month; being static, it reads DateTime.Today instead of the injected clock.
		/// </summary>
		public static DateTime GetBommelFilterDate()
		{
			var date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			return date.AddSeconds(-1);
		}

		/// <summary>
		/// Liefert die Rechnung für einen PK mit Rechnungspositionen.
		/// </summary>
		public RechnungPoco FindByPkEager(RechnungPoco primaryKey)
		{
			// Loads the header together with its positions by key.
			return _rechnungDao.FindEager(primaryKey);
		}

		/// <inheritdoc />
		public void FillBelegkette(BelegketteCache belegkette, IRechnungPoco[] startBelege)
		{
			// Kopf von Startbelegen mitnehmen
			foreach (var ir in startBelege)
			{
				// Start documents are sorted into the collective set (invoice headers) or the
				// single-invoice set (delivery notes); other types are ignored.
				if (ir is RechnungPoco rp)
					belegkette.SammelRechnungIds.Add(rp);
				else if (ir is TageslieferscheinPoco tp)
					belegkette.EinzelRechnungIds.Add(tp);
			}

			// Kopfköpfe finden
			var (rechnungen, rechnungNrs) = _rechnungDao.FindKeysSammelfreigabe(belegkette.SammelRechnungIds, true);
			// Each call returns the keys of headers sharing a collective release number with the
			// given ones, plus those numbers.
			var (tageslieferscheine, tageslieferscheinNrs) = _tageslieferscheinDao.FindKeysSammelfreigabe(belegkette.EinzelRechnungIds, true);

			belegkette.SammelRechnungIds.UnionWith(rechnungen);
			belegkette.SammelRechnungIds.UnionWith(_rechnungDao.FindKeysFreigegebenNummern(tageslieferscheinNrs));

			belegkette.EinzelRechnungIds.UnionWith(tageslieferscheine);
			belegkette.EinzelRechnungIds.UnionWith(_tageslieferscheinDao.FindKeysFreigegebenNummern(rechnungNrs));

			// Vorgänger von Klumpen holen
			var (vorgaengerTageslieferscheine, vorgaengerGutschriften) = FindVorgaenger(belegkette.SammelRechnungIds);
			// Predecessors are found from the already widened invoice set, so this order of steps
			// matters; credit notes are then widened by shared release number and split into
			// credit and debit notes.
			var vorgaengerGutschriftenFreigegebene = _gutschriftDao.FindKeysSammelfreigabe(vorgaengerGutschriften, true);
			var (gutschriften, lastschriften) =
				_gutschriftService.Value.SplitGutschriftenLastschriften(vorgaengerGutschriftenFreigegebene);
			belegkette.GutschriftIds.UnionWith(gutschriften);
			belegkette.LastschriftIds.UnionWith(lastschriften);
			belegkette.TageslieferscheinIds.UnionWith(vorgaengerTageslieferscheine);
			// Item1 holds the keys of delivery notes released together with the predecessor notes.
			belegkette.TageslieferscheinIds.UnionWith(_tageslieferscheinDao.FindKeysSammelfreigabe(belegkette.TageslieferscheinIds, true).Item1);

			// Vorgänger von Einzels holen
			belegkette.AlphascheinIds.UnionWith(_tageslieferscheinService.Value.FindVorgaenger(belegkette.EinzelRechnungIds));
			// Alpha documents are collected from both single invoices and predecessor delivery
			// notes, then widened by shared release number.
			belegkette.AlphascheinIds.UnionWith(_tageslieferscheinService.Value.FindVorgaenger(belegkette.TageslieferscheinIds));
			belegkette.AlphascheinIds.UnionWith(_alphascheinDao.FindKeysSammelfreigabe(belegkette.AlphascheinIds));
		}

		/// <inheritdoc />
		public (ICollection<TageslieferscheinPoco> tageslieferscheinPocos, ICollection<GutschriftPoco> gutschriftPocos) FindVorgaenger(ICollection<RechnungPoco> primaryKeys)
		{
			// Collects the received documents that the given invoices' matches point to; a match
			// naming neither kind is skipped.
			var gutschriftBelege = new HashSet<GutschriftPoco>();
			var tls = new HashSet<TageslieferscheinPoco>();
			foreach (var poco in primaryKeys)
			{
				var match = _rechnungMatchDao.FindByFKeyRechnung(poco, false);
				foreach (var rechnungMatchPoco in match)
				{
					if (rechnungMatchPoco.Tageslieferschein != null)
						tls.Add(rechnungMatchPoco.Tageslieferschein);
					else if (rechnungMatchPoco.Gutschrift != null)
						gutschriftBelege.Add(rechnungMatchPoco.Gutschrift);
				}
			}

			return (tls, gutschriftBelege);
		}

		/// <inheritdoc />
		public void UpdateBemerkung(RechnungPoco poco)
		{
			try
			{
				// Reads the stored row and copies only the remark onto it, so other fields of the
				// passed object are never written.
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);
				var persistedPoco = _rechnungDao.FindOneByKey(poco, true);

				persistedPoco.FreigabeBemerkung = poco.FreigabeBemerkung;

				_rechnungDao.Update(persistedPoco);

				_txManager.CommitTransaction();
			}
			catch
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public void FreigebenLieferscheinIstRechnung(TageslieferscheinPoco erwRechnung, RechnungPoco rechnung, UserPoco user, ref MatchingRequiredInfo matchInfo)
		{
			// Both documents are reloaded with their positions, because the release helpers
			// require loaded positions.
			rechnung = _rechnungDao.FindEager(rechnung);
			erwRechnung = _tageslieferscheinDao.FindEager(erwRechnung);

			// Releases the invoice and the expected delivery note together under one collective
			// release number.
			SammelFreigeben(new[] { rechnung }, new List<TageslieferscheinPoco>(), new[] { erwRechnung }, user, ref matchInfo);
		}

		/// <inheritdoc />
		public RechnungPoco Freigeben(RechnungPoco poco, UserPoco user, ref MatchingRequiredInfo matchInfo)
		{
			// A single release uses the clock's current time and no collective number.
			return UpdateFreigabe(poco, _systemClock.Now, user, null, ref matchInfo);
		}

		/// <summary>
		/// Gibt die Rechnungsköpfe <see cref="IRechnungPoco"/> der übergebenen Rechnungspositionen <see cref="IRechnungPositionPoco"/> frei.
		/// </summary>
		/// <param name="positionen">Die freizugebenden Rechnungspositionen.</param>
		/// <param name="user"></param>
		/// <param name="matchInfo"></param>
		/// <returns>Die freigegebenen Rechnungsköpfe/Rechnungen.</returns>
		public ISet<IRechnungPoco> Freigeben(ICollection<IRechnungPositionPoco> positionen, UserPoco user, ref MatchingRequiredInfo matchInfo)
		{
			// One timestamp is used for all positions and headers released in this call.
			var freigabeDatum = _systemClock.Now;

			var alleRechnungen = new HashSet<IRechnungPoco>(RechnungPoco.KeyTypeEqComparer);
			try
			{
				_txManager.BeginTransaction();

				// Positions are released first, so the header checks below see them as released.
				UpdateFreigabe(positionen, freigabeDatum, user, ref matchInfo);

				// Each distinct header of the credit and delivery positions is reloaded; a
				// vanished header throws and rolls back everything.
				foreach (var r in positionen.Select(p =>
				{
					return (p as TageslieferscheinPoco)?.Kopf ?? (p as GutschriftPoco)?.Kopf;
				}).Where(k => k != null).Distinct(RechnungPoco.KeyEqComparer))
				{
					var ri = _rechnungDao.FindEager(r);
					if (ri == null)
						throw new Exception(string.Format("Die Sammelrechnung mit Id {0} wurde nicht mehr in der Datenbank gefunden.", r.Id));
					alleRechnungen.Add(ri);
					// Expected placeholders are never released here; any other header is released
					// only once all of its positions carry a release date.
					if (ri.Typ != RechnungTyp.Expected)
					{
						if (ri.RechnungsPositionen.All(ap => ap.FreigegebenAm.HasValue))
							UpdateFreigabe(ri, freigabeDatum, user, null, ref matchInfo);
					}
				}

				// Alpha-document positions belong to a delivery note acting as a single invoice,
				// which is handled the same way.
				foreach (var r in positionen.Select(p =>
				{
					return (p as AlphascheinPoco)?.Tageslieferschein;
				}).Where(k => k != null).Distinct(TageslieferscheinPoco.KeyEqComparer))
				{
					var ti = _tageslieferscheinDao.FindEager(r);
					if (ti == null)
						throw new Exception(string.Format("Die Einzelrechnung mit Id {0} wurde nicht mehr in der Datenbank gefunden.", r.Id));
					alleRechnungen.Add(ti);
					// Headers that stay partly released are still returned in the set, together
					// with the released ones.
					if (ti.Typ != TageslieferscheinTyp.Expected)
					{
						if (ti.TageslieferscheinPositionen.All(a => a.FreigegebenAm.HasValue))
						{
							bool invoicePosition = ti.Typ == TageslieferscheinTyp.Expected;
							_tageslieferscheinService.Value.UpdateFreigabeInternal(ti, freigabeDatum, user, invoicePosition, null, ref matchInfo);
						}
					}
				}

				_txManager.CommitTransaction();
				return alleRechnungen;
			}
			catch (Exception)
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public void SammelFreigeben(IEnumerable<RechnungPoco> pocos, IEnumerable<TageslieferscheinPoco> tlER, IEnumerable<TageslieferscheinPoco> tlErw, UserPoco user, ref MatchingRequiredInfo matchInfo)
		{
			try
			{
				_txManager.BeginTransaction();
				// One collective number from the alpha-document sequence ties every header of this
				// release together.
				var freigabeNr = _alphascheinDao.GetNextFreigegebenNummer();
				// All documents share this timestamp, taken from DateTime.Now rather than the
				// injected clock.
				var freigabeDatum = DateTime.Now;

				foreach (var rechnung in pocos)
				{
					UpdateFreigabe(rechnung, freigabeDatum, user, freigabeNr, ref matchInfo);
				}

				foreach (var tageslieferscheinPoco in tlER)
				{
					// Single-invoice delivery notes are released with the invoice-position flag
					// false, the expected ones below with true.
					_tageslieferscheinService.Value.UpdateFreigabeInternal(tageslieferscheinPoco, freigabeDatum, user, false, freigabeNr,
						ref matchInfo);
				}

				foreach (var tageslieferscheinPoco in tlErw)
				{
					_tageslieferscheinService.Value.UpdateFreigabeInternal(tageslieferscheinPoco, freigabeDatum, user, true, freigabeNr,
						ref matchInfo);
				}

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Sets or clears, when freigabeDatum is null, the release of one header and its open
		/// positions, and returns a key-only reference to the header.
		/// </summary>
		private RechnungPoco UpdateFreigabe(RechnungPoco rechnung, DateTime? freigabeDatum, UserPoco freigegebenDurch, int? sammelFreigabeNummer, ref MatchingRequiredInfo matchInfo)
		{
			// Precondition: positions must be loaded in full; key-only positions are rejected
			// before any transaction opens.
			if (rechnung.RechnungsPositionen == null || rechnung.RechnungsPositionen.Any(m => m.IsKeyOnly))
				throw new ArgumentException("Die Rechnungspositionen müssen gesetzt sein.");

			_txManager.BeginTransaction();

			try
			{
				// Only positions without a releasing user are touched; they get the date but a
				// null user, while the header records the user.
				var pos = rechnung.RechnungsPositionen.Where(ap => ap.FreigegebenDurch == null).Cast<IRechnungPositionPoco>().ToList();
				// Rechnung freigeben
				UpdateFreigabe(pos, freigabeDatum, null, ref matchInfo);
				var clone = rechnung.Copy();

				clone.FreigegebenAm = freigabeDatum;
				clone.FreigegebenDurch = freigegebenDurch;
				clone.FreigegebenNummer = sammelFreigabeNummer;

				// A real release clears both release-cancelled markers; undoing a release leaves
				// them as they are.
				if (freigabeDatum != null)
				{
					clone.TageslieferscheinFreigabeAufgehoben = null;
					clone.GutschriftFreigabeAufgehoben = null;
				}

				_rechnungDao.Update(clone);

				// When an expected placeholder is un-released, any other match to the same source
				// document whose position is still unreleased asks the caller to re-run matching.
				if (rechnung.Typ == RechnungTyp.Expected && freigabeDatum == null)
				{
					// Prüfen, ob das Matching nochmal ausgeführt werden muss, weil Matching noch nicht freigegeben sind
					var currentMatch = _rechnungMatchDao.FindByFKeyRechnung(rechnung, false).SingleOrDefault();
					if (currentMatch != null)
					{
						foreach (var match in _rechnungMatchDao.FindByFKeyTageslieferschein(currentMatch.Tageslieferschein, false)
							.Where(m => !m.EqualsKey(currentMatch))
							.ToList())
						{
							var posTl = _tageslieferscheinDao.FindOneByKey(match.RechnungPositionTl, true);
							if (posTl.FreigegebenAm == null)
								matchInfo.ReMatch = true;
						}

						foreach (var match in _rechnungMatchDao.FindByFKeyGutschrift(currentMatch.Gutschrift, false)
							.Where(m => !m.EqualsKey(currentMatch))
							.ToList())
						{
							var posTl = _gutschriftDao.FindOneByKey(match.RechnungPositionGu, true);
							// Single throws unless the credit position has exactly one alpha
							// document.
							posTl.Alphaschein = _alphascheinDao.FindByFKeyGutschrift(posTl, false).Single();
							if (posTl.FreigegebenAm == null)
								matchInfo.ReMatch = true;
						}
					}
				}

				_txManager.CommitTransaction();
			}
			catch
			{
				_txManager.RollbackTransaction();
				throw;
			}

			// The caller gets only the key, not the updated entity.
			return new RechnungPoco() { Id = rechnung.Id, IsKeyOnly = true };
		}

		/// <summary>
		/// Writes the release fields of mixed positions, with each DAO receiving only its own type;
		/// other types are ignored.
		/// </summary>
		private void UpdateFreigabe(ICollection<IRechnungPositionPoco> positionen, DateTime? freigabeDatum, UserPoco freigegebenDurch, ref MatchingRequiredInfo matchInfo)
		{
			_txManager.BeginTransaction();
			try
			{
				var gu = positionen.OfType<GutschriftPoco>();
				var tl = positionen.OfType<TageslieferscheinPoco>();
				var alphascheine = positionen.OfType<AlphascheinPoco>();

				if (freigabeDatum == null)
				{
					// On undo, a flagged position means its value sits on another match, so
					// matching has to run again.
					if (tl.Any(t => t.ReceivedMatchesWertAlreadyUsed) || gu.Any(g => g.ReceivedMatchesWertAlreadyUsed))
						matchInfo.ReMatch = true;
				}

				// Freigeben
				_gutschriftDao.UpdateFreigabe(gu, freigabeDatum, freigegebenDurch);
				_tageslieferscheinDao.UpdateFreigabe(tl, freigabeDatum, freigegebenDurch);
				_alphascheinDao.UpdateFreigabe(alphascheine, freigabeDatum, freigegebenDurch);

				_txManager.CommitTransaction();
			}
			catch (Exception)
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public RechnungPoco FreigabeAufheben(RechnungPoco rechnungPoco, ref MatchingRequiredInfo matchInfo)
		{
			// Wraps the header in a one-element list and returns the first element of the
			// resulting set.
			var positionen = new List<IRechnungPoco> { rechnungPoco };
			return (RechnungPoco)FreigabeAufheben(positionen, ref matchInfo).First();
		}

		/// <summary>
		/// Hebt die Rechnungsköpfe für die übergebenen Rechnungen auf.
		/// </summary>
		/// <param name="rechnungen">Die <see cref="IRechnungPoco"/> deren Freigaben aufgehoben werden soll.</param>
		/// <param name="matchInfo"></param>
		/// <returns>Die Rechnungsköpfe mit ihren Rechnungstypen und Ids <see cref="RechnungPoco"/></returns>
		public ISet<IRechnungPoco> FreigabeAufheben(ICollection<IRechnungPoco> rechnungen, ref MatchingRequiredInfo matchInfo)
		{
			// Inhalte finden
			// Inhalte + Kopfbelege + deren Inhalte wegen #10222 wieder benötigt
			var (sammelRechnungen, einzelRechnungen) = FindZusammenhaengendeBelegeFreigabeAufheben(rechnungen, true);

			// Related collective and single invoices are joined with the given documents; those
			// without a release number are added directly, since the release-number search cannot
			// reach them.
			var alleRechnungen = new HashSet<IRechnungPoco>(RechnungPoco.KeyTypeEqComparer);
			alleRechnungen.UnionWith(sammelRechnungen);
			alleRechnungen.UnionWith(einzelRechnungen);
			alleRechnungen.UnionWith(rechnungen.Where(x => !x.FreigegebenNummer.HasValue));

			// Freigaben aufheben
			foreach (var grp in alleRechnungen.GroupBy(x => (x.FreigegebenNummer, x.FreigegebenNummer == null ? x : null)))
			{
				// Documents that share a release number are undone in one transaction; each
				// unnumbered document forms its own group, because the document itself is part of
				// the key. Example: A and B with number 5 share a group, while C and D without a
				// number get one group each.
				try
				{
					_txManager.BeginTransaction();
					foreach (var rechnung in grp)
					{
						// Invoice headers are undone here; every other document is treated as a
						// delivery note and handed to its service.
						if (rechnung is RechnungPoco rp)
						{
							UpdateFreigabe(rp, null, null, null, ref matchInfo);
						}
						else
						{
							_tageslieferscheinService.Value.FreigabeAufheben((TageslieferscheinPoco)rechnung, ref matchInfo);
						}
					}

					_txManager.CommitTransaction();
				}
				catch (Exception)
				{
					_txManager.RollbackTransaction();
					throw;
				}
			}

			return alleRechnungen;
		}

		/// <summary>
		/// Hebt die Rechnungskopf-Freigaben der übergebenen Rechnungspositionen im undefinierten Zustand auf.
		/// Die Freigaben für Rechnungspositionen, deren Rechnungsköpfe nicht mehr freigegeben ist nur dann aufgehoben, wenn zuvor <see cref="FindZusammenhaengendeBelegeFreigabeAufheben(ICollection{IRechnungPoco}, bool)"/> auf den Positionen aufgerufen wurde.
		/// </summary>
		/// <param name="positionen">Die <see cref="IRechnungPoco"/> deren Freigaben aufgehoben werden soll.</param>
		/// <param name="matchInfo"></param>
		/// <returns>Die Rechnungsköpfe mit ihren Rechnungstypen und Ids <see cref="RechnungPoco"/></returns>
		public ISet<IRechnungPoco> FreigabeAufheben(ICollection<IRechnungPositionPoco> positionen, ref MatchingRequiredInfo matchInfo)
		{
			// An empty input returns an empty set without opening a transaction.
			if (positionen.Count == 0)
				return new HashSet<IRechnungPoco>(RechnungPoco.KeyTypeEqComparer);

			try
			{
				_txManager.BeginTransaction();

				// Alle Positionen müssen von gleichem Typ sein. Das gemischte Aufheben wird nicht unterstützt.
				var positionenAreGutschriftOrRechnung = positionen.All(x => x is GutschriftPoco || x is TageslieferscheinPoco);
				// Either all positions are credit or delivery positions, or all are alpha
				// documents; a mix throws.
				var positionenAreAlphaschein = positionen.All(x => x is AlphascheinPoco);
				if (!positionenAreGutschriftOrRechnung && !positionenAreAlphaschein)
					throw new NotSupportedException("Das gemischte Aufheben von Sammelsammelrechnungsköpfen und Einzelrechnungsköpfen über die Positionen wird nicht unterstützt.");

				// All credit and delivery positions must belong to the same header.
				RechnungPoco[] sammelRechnungen = positionen.Where(rp => rp is GutschriftPoco || rp is TageslieferscheinPoco)
															.Select(rp => (rp as GutschriftPoco)?.Kopf ?? (rp as TageslieferscheinPoco)?.Kopf)
															.Distinct(RechnungPoco.KeyEqComparer)
															.ToArray();
				if (sammelRechnungen.Length > 1)
				{
					throw new NotSupportedException("Das Aufheben von unterschiedlichen Sammelrechnungsköpfen über die Positionen wird nicht unterstützt.");
				}
				// All alpha documents must belong to the same delivery note.
				TageslieferscheinPoco[] einzelRechnungen = positionen.OfType<AlphascheinPoco>()
																		.Select(x => x.Tageslieferschein)
																		.Distinct(TageslieferscheinPoco.KeyEqComparer)
																		.ToArray();

				if (einzelRechnungen.Length > 1)
				{
					throw new NotSupportedException("Das Aufheben von unterschiedlichen Einzelrechnungsköpfen über die Positionen wird nicht unterstützt.");
				}

				// Freigabe der Positionen aufheben.
				UpdateFreigabe(positionen, null, null, ref matchInfo);

				// Die Köpfe dazu holen, Belege finden
				// Inhalte + deren Kopfbelege + deren Inhalte wegen #10222 wieder benötigt
				var alleRechnungen = new List<IRechnungPoco>();

				// Headers that are still released after their positions were undone are reloaded
				// with positions and undone through the collection overload.
				IEnumerable<RechnungPoco> rechnungenQuery = _rechnungDao.FindByKey(sammelRechnungen, true).Where(a => a.FreigegebenAm != null);
				alleRechnungen.AddRange(_rechnungDao.FindEager(rechnungenQuery.ToArray()));

				IEnumerable<TageslieferscheinPoco> tageslieferscheinQuery = _tageslieferscheinDao.FindByKey(einzelRechnungen, true).Where(a => a.FreigegebenAm != null);
				alleRechnungen.AddRange(_tageslieferscheinDao.FindEager(tageslieferscheinQuery.ToArray()));

				// The result always includes the positions' headers, even those that were not
				// released.
				var alleFreigabenAufgehoben = new HashSet<IRechnungPoco>(RechnungPoco.KeyTypeEqComparer);
				alleFreigabenAufgehoben.UnionWith(sammelRechnungen);
				alleFreigabenAufgehoben.UnionWith(einzelRechnungen);

				alleFreigabenAufgehoben.UnionWith(FreigabeAufheben(alleRechnungen, ref matchInfo));

				_txManager.CommitTransaction();
				return alleFreigabenAufgehoben;
			}
			catch (Exception)
			{
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <summary>
		/// Findet alle für das Aufheben der Freigabe zusammenhängenden Rechnungen. Wird diese Methode nicht mit den Ergebnisssen für übergebenen Belege in <see cref="IRechnungPoco"/> immer vor dem Aufruf von <see cref="FreigabeAufheben(ICollection{IRechnungPositionPoco}, ref MatchingRequiredInfo)"/> aufgerufen, besteht die Möglichkeit dass Löcher hinterlassen werden.
		/// </summary>
		/// <param name="rechnungPocos">Die Köpfe, deren zusammenghörige Rechnungen gesucht werden sollen.</param>
		/// <param name="includePositionen">Schließt die Inhalte der zusammenhängenden Köpfe (<see cref="IInhaltPoco"/>) mit ein.</param>
		/// <returns>Ein <see cref="ValueTuple"/>, das die zusammengehörigen Sammelrechnungen auf der ersten Position enthält sowie die Einzelrechnungen auf der zweiten.</returns>
		public (ISet<RechnungPoco>, ISet<TageslieferscheinPoco>) FindZusammenhaengendeBelegeFreigabeAufheben(ICollection<IRechnungPoco> rechnungPocos, bool includePositionen)
		{
			// Alle Gutschriften- und Rechnungen-Köpfe, deren Dependencies eine Freigabe der übergebenen Köpfe unmöglich machen.
			var kopfSammelfreigaben = _rechnungDao.FindKeysSammelfreigabe(rechnungPocos.OfType<RechnungPoco>().Where(x => x.FreigegebenNummer != null).ToArray(), false);
			// Only headers with a collective release number are widened; FindKeysSammelfreigabe
			// returns their keys and numbers.
			var kopfEinzelfreigaben = _tageslieferscheinDao.FindKeysSammelfreigabe(rechnungPocos.OfType<TageslieferscheinPoco>().Where(x => x.FreigegebenNummer != null).ToArray(), false);

			// Alle zusammengehörigen Freigaben in Betracht ziehen
			var rechnungFreigegebeneNummern = _tageslieferscheinDao.FindKeysFreigegebenNummern(kopfSammelfreigaben.freigegebeneNummern);
			// Delivery notes released under the invoices' numbers join the single-invoice keys,
			// and invoices released under the delivery notes' numbers join the collective keys.
			var gutschriftFreigegebeneNummern = _rechnungDao.FindKeysFreigegebenNummern(kopfEinzelfreigaben.freigegebeneNummern);

			kopfEinzelfreigaben.keys.AddRange(rechnungFreigegebeneNummern);
			kopfSammelfreigaben.keys.AddRange(gutschriftFreigegebeneNummern);

			// With includePositionen the headers come with their positions; otherwise they are
			// loaded by key.
			var rechnungen = includePositionen ? _rechnungDao.FindEager(kopfSammelfreigaben.keys) : _rechnungDao.FindByKey(kopfSammelfreigaben.keys, true);
			var lieferscheine = includePositionen ? _tageslieferscheinDao.FindEager(kopfEinzelfreigaben.keys) : _tageslieferscheinDao.FindByKey(kopfEinzelfreigaben.keys, true);
			return (new HashSet<RechnungPoco>(rechnungen, RechnungPoco.KeyEqComparer), new HashSet<TageslieferscheinPoco>(lieferscheine, TageslieferscheinPoco.KeyEqComparer));
		}

		/// <inheritdoc />
		public ICollection<RechnungPoco> FindByPkEager(ICollection<RechnungPoco> primaryKeys)
		{
			return _rechnungDao.FindEager(primaryKeys);
		}

		/// <inheritdoc />
		public RechnungPoco GetStornoBelegZu(RechnungPoco rechnung)
		{
			// Returns the first cancellation that references this invoice, or null when there is
			// none.
			return _rechnungDao.FindByFKeyStornoVonRechnung(rechnung, false).FirstOrDefault();
		}

		/// <inheritdoc />
		public void HandleReceivedTageslieferschein(TageslieferscheinPoco tls)
		{
			CreateErwartetePosition(tls);
		}

		/// <summary>
		/// Builds the placeholder that matchTl later replaces: an expected header worth 0, a
		/// zero-value copy of the delivery note as its invoice position, and a match carrying the
		/// note's value. Example: a note worth 250.00 gives header 0, position 0 and match 250.00.
		/// </summary>
		private void CreateErwartetePosition(TageslieferscheinPoco tls)
		{
			try
			{
				// Rechnung, Rechnungsposition und Match anlegen
				_txManager.BeginTransaction();
				var rechnungPoco = new RechnungPoco
				{
					Typ = RechnungTyp.Expected,
					Belegdatum = tls.Belegdatum,
					Belegnummer = tls.Belegnummer,
					Wert = 0,
					RekoLieferant = tls.RekoLieferant
				};
				_rechnungDao.Insert(rechnungPoco);

				// Cancellation links are cleared on the copy so the position never counts as a
				// cancellation itself.
				var positionPoco = tls.Copy();
				positionPoco.Wert = 0;
				positionPoco.Typ = TageslieferscheinTyp.InvoicePosition;
				positionPoco.StornoVonTageslieferschein = null;
				positionPoco.IsStorno = false;
				positionPoco.StornoVonTageslieferscheinBelegnummer = null;
				positionPoco.Kopf = rechnungPoco;
				_tageslieferscheinDao.Insert(positionPoco);

				var matchPoco = new RechnungMatchPoco
				{
					Rechnung = rechnungPoco,
					RechnungPositionTl = positionPoco,
					Tageslieferschein = tls,
					Wert = tls.Wert
				};
				// All three rows are committed together or rolled back together.
				_rechnungMatchDao.Insert(matchPoco);
				_txManager.CommitTransaction();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Anlegen der erwarteten Rechnung für Tageslieferschein {0}.", tls.Belegnummer);
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public void HandleReceivedGuLa(GutschriftPoco g)
		{
			// Wenn die Gutschrift bereits fakturiert wurde, dann kann sie ignoriert werden
			if (g.Fakturiert)
				return;

			// Only credit or debit notes that are not yet invoiced get a placeholder.
			CreateErwartetePosition(g);
		}

		/// <summary>
		/// Builds the same placeholder as for delivery notes, and also adds an alpha document at
		/// position 0 that references the placeholder position.
		/// </summary>
		private void CreateErwartetePosition(GutschriftPoco g)
		{
			try
			{
				// Rechnung, Rechnungsposition und Match anlegen
				_txManager.BeginTransaction();
				var rechnungPoco = new RechnungPoco
				{
					Typ = RechnungTyp.Expected,
					Belegdatum = g.Belegdatum,
					Belegnummer = g.Belegnummer,
					Wert = 0,
					RekoLieferant = g.RekoLieferant
				};
				_rechnungDao.Insert(rechnungPoco);

				var positionPoco = g.Copy();
				positionPoco.Wert = 0;
				// The position type must be one of the two invoice-position types, otherwise
				// invoicePositionGu cannot find it.
				var typ = g.IsGutschriftTyp ? GutschriftTyp.GutschriftInvoicePosition : GutschriftTyp.LastschriftInvoicePosition;
				positionPoco.Typ = typ;
				positionPoco.Kopf = rechnungPoco;
				positionPoco.StornoVonGutschrift = null;
				positionPoco.IsStorno = false;
				positionPoco.StornoVonGutschriftBelegnummer = null;
				_gutschriftDao.Insert(positionPoco);

				var alphascheinPoco = new AlphascheinPoco
				{
					Gutschrift = positionPoco,
					Wert = positionPoco.Wert,
					Typ = AlphascheinTyp.InvoicePositionGutschrift,
					Pos = 0,
					Belegnummer = positionPoco.Belegnummer,
					Belegdatum = positionPoco.Belegdatum,
					RekoLieferant = positionPoco.RekoLieferant
				};
				_alphascheinDao.Insert(alphascheinPoco);

				var matchPoco = new RechnungMatchPoco
				{
					Rechnung = rechnungPoco,
					RechnungPositionGu = positionPoco,
					Gutschrift = g,
					Wert = g.Wert
				};
				_rechnungMatchDao.Insert(matchPoco);
				_txManager.CommitTransaction();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Anlegen der erwarteten Rechnung für Gutschrift {0}.", g.Belegnummer);
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public RechnungPoco CreateRechnungForBeleg(BelegPoco beleg)
		{
			try
			{
				_txManager.BeginTransaction();

				// A manual invoice takes number, date, remark and value from the document, using 0
				// when the document has no value; the supplier is the parent of the document's
				// archive node.
				var rechnungPoco = new RechnungPoco
				{
					Typ = RechnungTyp.Manual,
					Belegdatum = beleg.Belegdatum,
					Wert = beleg.BelegWert ?? 0,
					Belegnummer = beleg.Bezeichnung,
					FreigabeBemerkung = beleg.Bemerkung,
					RekoLieferant = beleg.ArchiveNode.Parent
				};
				_rechnungDao.Insert(rechnungPoco);

				// Each manual invoice gets exactly one delivery-note position, which
				// DeleteRechnungForBeleg later expects through Single.
				var positionPoco = new TageslieferscheinPoco()
				{
					Typ = TageslieferscheinTyp.InvoicePosition,
					Belegdatum = rechnungPoco.Belegdatum,
					Belegnummer = rechnungPoco.Belegnummer,
					RekoLieferant = rechnungPoco.RekoLieferant,
					Kopf = rechnungPoco
				};
				_tageslieferscheinDao.Insert(positionPoco);

				_txManager.CommitTransaction();
				return rechnungPoco;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Anlegen einer Rechnung für Beleg {0}.", beleg.Bezeichnung);
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public void UpdateRechnungForBeleg(BelegPoco beleg)
		{
			try
			{
				_txManager.BeginTransaction();

				// The stored invoice is reloaded and replaces the document's reference before five
				// fields are overwritten from the document.
				beleg.Rechnung = _rechnungDao.FindOneByKey(beleg.Rechnung, false);
				beleg.Rechnung.Belegnummer = beleg.Bezeichnung;
				beleg.Rechnung.Belegdatum = beleg.Belegdatum;
				beleg.Rechnung.Wert = beleg.BelegWert ?? 0;
				beleg.Rechnung.FreigabeBemerkung = beleg.Bemerkung;
				beleg.Rechnung.RekoLieferant = beleg.ArchiveNode.Parent;

				_rechnungDao.Update(beleg.Rechnung);
				_txManager.CommitTransaction();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Ändern einer Rechnung für Beleg {0}.", beleg.Bezeichnung);
				_txManager.RollbackTransaction();
				throw;
			}
		}

		/// <inheritdoc />
		public void DeleteRechnungForBeleg(BelegPoco beleg, bool forBelegRelocation)
		{
			try
			{
				_txManager.BeginTransaction();

				beleg.Rechnung = _rechnungDao.FindOneByKey(beleg.Rechnung, true);

				// Only manual invoices may be removed; any other type throws and rolls back.
				if (beleg.Rechnung.Typ != RechnungTyp.Manual)
				{
					throw new InvalidOperationException($"Rechnung mit Id {beleg.Rechnung.Id} kann nicht gelöscht werden, da Typ ({beleg.Rechnung.Typ}) nicht {RechnungTyp.Manual} ist!");
				}

				var papierkorb = _einstellungenService.GetArchiveTreeModel(false).GetRekoWithGuid(ArchiveTreeService.PapierkorbGuid);
				// Outside a relocation, header and position are not deleted: they are moved to the
				// recycle-bin node and stamped as released now.
				if (!forBelegRelocation)
				{
					beleg.Rechnung.RekoLieferant = papierkorb;
					beleg.Rechnung.FreigegebenAm = DateTime.Now;
					_rechnungDao.Update(beleg.Rechnung);
				}

				// Single throws unless the manual invoice has exactly one position.
				var position = _tageslieferscheinDao.FindByFKeyKopf(beleg.Rechnung, false).Single();
				if (!forBelegRelocation)
				{
					position.RekoLieferant = papierkorb;
					position.FreigegebenAm = DateTime.Now;
					_tageslieferscheinDao.Update(position);
				}

				_rechnungMatchDao.FindByFKeyRechnung(beleg.Rechnung, false);

				// For a relocation, the position is deleted before the header it references.
				if (forBelegRelocation)
				{
					_tageslieferscheinDao.Delete(position);
					_rechnungDao.Delete(beleg.Rechnung);
				}

				_txManager.CommitTransaction();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Fehler beim Löschen eines Gutschrift für Beleg {0} (ID: {1}).", beleg.Bezeichnung, beleg.Id);
				_txManager.RollbackTransaction();
				throw;
			}
		}
	}
}
