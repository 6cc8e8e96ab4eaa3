/*
 * Attaches expected Alphascheine to matches, decides whether two positions may be paired by hand,
 * gathers matching details per position and collects the Tageslieferscheine and Rechnungen that
 * follow given Alphascheine. Manual matching tries an import rule first and then a no-PZN rule.
 * Each rule first decides which of the two positions plays the Alphaschein role and which the
 * Wareneingang role, so argument order does not matter. FindFolgebelegeFreigabe first gathers
 * successor documents, then prunes any whose other predecessors are not released or included in
 * the input list.
 */
using QUAVABEX.Collections;
using Obleza.DB.DAO;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        /// <summary>
        /// Gives every match an expected Alphaschein, keyed by the Vorgangsnummer of its
        /// Wareneingang Kopf. A caller may pass the cache to share it across calls; null gives a
        /// fresh cache for this call only. Example: three matches with the same Vorgangsnummer and
        /// nothing stored cause one Insert, and the second and third matches reuse that object from
        /// the cache.
        /// </summary>
        private void CreateOrFindErwartetenAlphascheinFor(IEnumerable<AlphascheinMatchPoco> matches, Dictionary<string, AlphascheinPoco> vorgnrToErwarteteAlphaCache = null)
        {
            vorgnrToErwarteteAlphaCache = vorgnrToErwarteteAlphaCache ?? new Dictionary<string, AlphascheinPoco>();
            foreach (var m in matches)
            {
                var wepos = m.WareneingangPosition;
                var wekopf = wepos.Kopf;
                var vnr = wekopf.Vorgangsnummer;
                // On a cache miss TryGetValue leaves eAlphaschein null, which triggers the DAO
                // lookup below.
                vorgnrToErwarteteAlphaCache.TryGetValue(vnr, out var eAlphaschein);
                if (eAlphaschein == null)
                {
                    // Released expected Alphascheine are only counted for the warning; only the
                    // open ones can be reused.
                    var (freigegebeneEAlphascheine, offeneEAlphascheine) = _alphascheinDao.FindExpectedFor(wekopf).SplitBy(a => a.FreigegebenAm.HasValue);


                    // This only logs: with 0 released and 2 open, the warning is written and
                    // processing continues with one of the open ones.
                    if (freigegebeneEAlphascheine.Count > 0 || offeneEAlphascheine.Count > 1)
                    {
                        _logger.LogWarning("Für den Wareneingang {0} wurden {1} freigegeben erwartete Alphascheine und {2} erwartete Alphascheine gefunden.", wekopf.ToString(), freigegebeneEAlphascheine.Count, offeneEAlphascheine.Count);
                    }

                    // Taking the lowest Id makes the choice repeatable when several open expected
                    // Alphascheine exist.
                    eAlphaschein = offeneEAlphascheine.OrderBy(a => a.Id).FirstOrDefault();
                    if (eAlphaschein != null)
                    {
                        // Only a found Alphaschein is cached here; a newly created one is cached
                        // after its Insert.
                        vorgnrToErwarteteAlphaCache.Add(vnr, eAlphaschein);
                    }
                }
                if (eAlphaschein == null)
                {
                    // keiner passende erwarteten Alphascheine gefunden - dann neu anlegen
                    eAlphaschein = new AlphascheinPoco()
                    {
                        Belegnummer = vnr,
                        Belegdatum = wekopf.WawiBearbeitetAm,
                        Typ = AlphascheinTyp.Expected,
                        RekoLieferant = wekopf.RekoLieferant.CopyKeyOnly(),
                        Auftragsnummer = wekopf.Auftragsnummer,
                        LieferantenName = wekopf.LieferantenName
                    };
                    // The new Alphaschein is stored before caching, so later matches with the same
                    // Vorgangsnummer reuse it rather than inserting again.
                    _alphascheinDao.Insert(eAlphaschein);
                    vorgnrToErwarteteAlphaCache.Add(vnr, eAlphaschein);
                }

                // Every match leaves the loop with a non-null Alphaschein, either reused or newly
                // inserted.
                m.Alphaschein = eAlphaschein;
            }
        }

        /// <summary>
        /// The role assignments produced by the check are discarded; only the yes/no answer is
        /// returned.
        /// </summary>
        public bool CanMatchManually(AlphascheinPositionPoco pos1, AlphascheinPositionPoco pos2)
        {
            AlphascheinPositionPoco _, __;
            return CanMatchManuallyInternal(pos1, pos2, out _, out __);
        }

        public AlphascheinPositionPoco FindManualMatch(AlphascheinPositionPoco pos, List<AlphascheinPositionPoco> list)
        {
            // The no-PZN search runs only when the import search returns null.
            return FindManualMatchImport(pos, list) ?? FindManualMatchNoPZN(pos, list);
        }

        private AlphascheinPositionPoco FindManualMatchImport(AlphascheinPositionPoco pos, List<AlphascheinPositionPoco> list)
        {
            // These queries are lazy and are re-run on each Count and Single call. The candidates
            // are counted over the whole list, independent of pos.
            var possibleWE = list.Where(p => IsWEMatchManualImport(p));
            var alphaPos = list.Where(p => IsAlphaMatchManualImport(p));

            // Example: a list with exactly one open AVPAusland position and one zero-quantity
            // position whose PZN starts with 8 lets either of them find the other. With two of
            // either kind, null is returned.
            if (alphaPos.Count() == 1 && possibleWE.Count() == 1)
            {
                if (IsAlphaMatchManualImport(pos))
                {
                    if (CanMatchManuallyImport(pos, possibleWE.Single(), out var _, out var __))
                    {
                        return possibleWE.Single();
                    }
                }

                if (IsWEMatchManualImport(pos))
                {
                    if (CanMatchManuallyImport(pos, alphaPos.Single(), out var _, out var __))
                    {
                        return alphaPos.Single();
                    }
                }
            }

            return null;
        }

        private AlphascheinPositionPoco FindManualMatchNoPZN(AlphascheinPositionPoco pos, List<AlphascheinPositionPoco> list)
        {
            if (IsAlphaMatchManualNoPZN(pos))
            {
                // Candidates must also have an equal Bezeichnung according to
                // MatchAlgorithm.BezeichnungEq. Two or more equal candidates count as ambiguous
                // and yield null.
                var possibleWE = list.Where(p => IsWEMatchManualNoPZN(p) && MatchAlgorithm.BezeichnungEq(p, pos));

                // eindeutiges Pendant gefunden
                if (possibleWE.Count() == 1)
                {
                    return possibleWE.Single();
                }

                return null;
            }

            // Reached only when pos does not qualify for the Alphaschein role under the no-PZN
            // rule.
            if (IsWEMatchManualNoPZN(pos))
            {
                var alphaPos = list.Where(p => IsAlphaMatchManualNoPZN(p) && MatchAlgorithm.BezeichnungEq(p, pos));

                // eindeutiges Pendant gefunden
                if (alphaPos.Count() == 1)
                {
                    return alphaPos.Single();
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The out values are overwritten by the second check when the first fails, so on a false
        /// result they hold the no-PZN role assignment.
        /// </summary>
        private bool CanMatchManuallyInternal(AlphascheinPositionPoco pos1, AlphascheinPositionPoco pos2, out AlphascheinPositionPoco posAlphaschein, out AlphascheinPositionPoco posWareneingang)
        {
            if (CanMatchManuallyImport(pos1, pos2, out posAlphaschein, out posWareneingang))
            {
                return true;
            }


            if (CanMatchManuallyNoPZN(pos1, pos2, out posAlphaschein, out posWareneingang))
            {
                return true;
            }

            return false;
        }

        private bool CanMatchManuallyImport(AlphascheinPositionPoco pos1, AlphascheinPositionPoco pos2, out AlphascheinPositionPoco posAlphaschein, out AlphascheinPositionPoco posWareneingang)
        {
            // If pos1 does not qualify, pos2 is assumed to be the Alphaschein side. Both roles are
            // then verified, so swapped arguments still work and a pair where neither qualifies is
            // rejected.
            if (IsAlphaMatchManualImport(pos1))
            {
                posAlphaschein = pos1;
                posWareneingang = pos2;
            }
            else
            {
                posAlphaschein = pos2;
                posWareneingang = pos1;
            }

            if (!IsWEMatchManualImport(posWareneingang))
            {
                return false;
            }

            if (!IsAlphaMatchManualImport(posAlphaschein))
            {
                return false;
            }

            // A position with FreigegebenAm set on either side blocks manual matching.
            if (posAlphaschein.FreigegebenAm.HasValue || posWareneingang.FreigegebenAm.HasValue)
            {
                return false;
            }

            return true;
        }

        private bool CanMatchManuallyNoPZN(AlphascheinPositionPoco pos1, AlphascheinPositionPoco pos2, out AlphascheinPositionPoco posAlphaschein, out AlphascheinPositionPoco posWareneingang)
        {
            if (IsAlphaMatchManualNoPZN(pos1))
            {
                posAlphaschein = pos1;
                posWareneingang = pos2;
            }
            else
            {
                posAlphaschein = pos2;
                posWareneingang = pos1;
            }

            if (!IsWEMatchManualNoPZN(posWareneingang))
            {
                return false;
            }

            if (!IsAlphaMatchManualNoPZN(posAlphaschein))
            {
                return false;
            }

            if (posAlphaschein.FreigegebenAm.HasValue || posWareneingang.FreigegebenAm.HasValue)
            {
                return false;
            }

            return true;
        }

        private bool IsAlphaMatchManualImport(AlphascheinPositionPoco pos)
        {
            // Requires an open quantity. Example: Menge 10 with Matches_Menge 4 qualifies; Menge
            // 10 with Matches_Menge 10 does not.
            return pos.AVPAusland != null
                && pos.Menge > pos.Matches_Menge;
        }

        private bool IsWEMatchManualImport(AlphascheinPositionPoco pos)
        {
            // The PZN's decimal text must start with the character 8 and Menge must be exactly
            // zero.
            return pos.PZN.HasValue
                && pos.PZN.Value.ToString().StartsWith("8")
                && pos.Menge == decimal.Zero;
        }

        private bool IsAlphaMatchManualNoPZN(AlphascheinPositionPoco pos)
        {
            // Excluding import-qualified positions keeps the two rules disjoint for the
            // Alphaschein role. The position must also have no PZN and a nonzero Id.
            return !IsAlphaMatchManualImport(pos)
                && pos.PZN == null
                && pos.Menge > pos.Matches_Menge
                && pos.Id != 0;
        }

        private bool IsWEMatchManualNoPZN(AlphascheinPositionPoco pos)
        {
            // Requires zero Menge but a positive Matches_Menge, and the position must not already
            // qualify under the import rule.
            return !IsWEMatchManualImport(pos)
                && pos.Menge == decimal.Zero
                && pos.Matches_Menge > decimal.Zero;
        }

        /// <inheritdoc />
        public AlphascheinPoco FindByGutschrift(GutschriftPoco poco)
        {
            // Reads all Alphascheine and filters in memory. Those without a Gutschrift compare as
            // null and are skipped, and only the first hit is returned.
            return _alphascheinDao.ReadAll().FirstOrDefault(a => a.Gutschrift?.Id == poco.Id);
        }

        /// <inheritdoc />
        public List<AlphascheinPositionPoco> FindPositionenByKopf(AlphascheinPoco poco)
        {
            // Loads all positions and filters them in memory by the Id of their Kopf.
            return _alphascheinPositionDao.ReadAll().Where(p => p.Kopf.Id.Equals(poco.Id)).ToList();
        }

        public List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos)
        {
            try
            {
                // The second argument is false for the position itself and true for each of its
                // Ueberlieferungen below.
                var information = _alphascheinMatchDao.GetMatchingInformation(pos, false, pos.IstErwarteteAlphaPos);
                if (pos.Ueberlieferungen != null)
                {
                    foreach (var ueberlieferung in pos.Ueberlieferungen)
                    {
                        information.AddRange(_alphascheinMatchDao.GetMatchingInformation(ueberlieferung, true, pos.IstErwarteteAlphaPos));
                    }
                }

                // Informationen zum Beleg werden immer nur einmalig hinzugefügt, obwohl beispielsweise bei einer Ware mit 2 Chargen dasselbe WE bei beiden Chargen auftaucht.
                // Deshalb werden Chargen, die zum selben WE gehören zusammengefasst und die Menge manuell berechnet
                return information
                    .GroupBy(g => (g.BelegDatum, g.Vorgangsnummer, g.Charge, g.Menge))
                    .Select(s => new AlphaPosMatchInformation { BelegDatum = s.Key.Item1, Charge = s.Key.Item3, Menge = s.Key.Item4, Vorgangsnummer = s.Key.Item2, MengeZugeordnet = s.Sum(b => b.MengeZugeordnet) })
                    .ToList();
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; other exceptions propagate. The caller then gets
                // one placeholder row marked Unbekannt instead of an empty list.
                _logger.LogError(ex, $"Fehler beim Ermitteln der Matchinginformationen bei Alphascheinposition {pos.Id} {pos.Bezeichnung}");
                return
                    new List<AlphaPosMatchInformation>
                    {
                        new AlphaPosMatchInformation("Unbekannt", pos.BestellDatum, 0, 0, "")
                    };
            }
        }

        public Dictionary<AlphascheinPositionPoco, List<AlphaPosMatchInformation>> GetMatchingInformation(List<AlphascheinPositionPoco> alphaPositionen)
        {
            // A position that appears twice, under the dictionary's equality for the poco, is
            // queried once and the repeat is logged.
            var positionToMatchingInformation = new Dictionary<AlphascheinPositionPoco, List<AlphaPosMatchInformation>>(alphaPositionen.Count);
            foreach (var pos in alphaPositionen)
            {
                if (!positionToMatchingInformation.ContainsKey(pos))
                {
                    positionToMatchingInformation.Add(pos, GetMatchingInformation(pos));
                }
                else
                {
                    _logger.LogWarning($"Matching-Informationen für Alphascheinposition {pos.Id} mehrfach abgerufen!");
                }
            }

            return positionToMatchingInformation;
        }

        /// <inheritdoc />
        public (List<TageslieferscheinPoco> tagesLiFoundInWA, List<RechnungPoco> rechFoundInWA) FindFolgebelegeFreigabe(List<AlphascheinPoco> alphascheine)
        {
            var tl = new List<TageslieferscheinPoco>();
            var r = new List<RechnungPoco>();
            // Expected Alphascheine are skipped, so they never contribute successor documents.
            foreach (var alpha in alphascheine.Where(x => x.Typ != AlphascheinTyp.Expected))
            {
                // Successors are looked up one Alphaschein at a time.
                var nachfolger = FindNachfolger(new List<AlphascheinPoco> { alpha });
                foreach (var tag in nachfolger.Item1)
                {
                    var alphaTag = _tageslieferscheinDao.FindOneByKey(tag);
                    // A Tageslieferschein is kept only when it is found and
                    // AlphascheinFreigabeAufgehoben is set.
                    if (alphaTag != null && alphaTag.AlphascheinFreigabeAufgehoben != null)
                    {
                        tl.Add(alphaTag);
                    }
                }
                foreach (var tag in nachfolger.Item2)
                {
                    var alphaTag = _tageslieferscheinDao.FindOneByKey(tag);
                    if (alphaTag != null && alphaTag.AlphascheinFreigabeAufgehoben != null)
                    {
                        tl.Add(alphaTag);
                    }
                }
            }
            // Rechnungen are derived from the collected Tageslieferscheine, which replaces the
            // empty list created above.
            r = _tageslieferscheinService.Value.FindFolgebelegeFreigabe(tl);

            // With nothing found, the deduplication and pruning steps are skipped.
            if (!tl.Any() && !r.Any())
            {
                return (tl, r);
            }

            // The same Tageslieferschein or Rechnung can be reached from several Alphascheine, so
            // both lists are reduced to one entry per key.
            tl = tl.Distinct(TageslieferscheinPoco.KeyEqComparer).ToList();
            r = r.Distinct(RechnungPoco.KeyEqComparer).ToList();
            // Iterating over a copy allows removing entries from tl inside the loop.
            foreach (var tageslieferschein in tl.ToList())
            {
                // doppelt vorhandene Alphascheine in der Übergabeliste sollten dazu führen, dass diese Beziehung parallel vorhanden ist. Es sollen also mindestens 2 exakt gleiche Alphas vorhanden sein, damit dieses Problem entsteht
                if (_alphascheinDao.FindByKey(_tageslieferscheinService.Value.FindVorgaenger(new[] { tageslieferschein }), true).Where(a => !a.FreigegebenAm.HasValue).Except(alphascheine.Select(a => a), AlphascheinPoco.KeyEqComparer).Any())
                {
                    // The Tageslieferschein is dropped because an unreleased predecessor
                    // Alphaschein is missing from the input. Its Rechnung, found by matching the
                    // Tageslieferschein's Kopf key, is dropped with it.
                    tl.Remove(tageslieferschein);
                    var rechnung = r.SingleOrDefault(x => tageslieferschein.Kopf?.EqualsKey(x) ?? false);
                    if (rechnung != null)
                    {
                        r.Remove(rechnung);
                    }
                }
            }

            foreach (var rechnung in r.ToList())
            {
                // Predecessors are split into Tageslieferscheine (Item1) and Item2 entries, which
                // are divided by IsGutschriftTyp into Gutschriften and Retouren. Both groups are
                // loaded through _gutschriftDao.
                var tlVorgaenger = _tageslieferscheinDao.FindByKey(_rechnungService.Value.FindVorgaenger(new[] { rechnung }).Item1, true);
                var rVorgaengerRechnungen = _gutschriftDao.FindByKey(_rechnungService.Value.FindVorgaenger(new[] { rechnung }).Item2.Where(x => x.IsGutschriftTyp), true);
                var rVorgaengerRetouren = _gutschriftDao.FindByKey(_rechnungService.Value.FindVorgaenger(new[] { rechnung }).Item2.Where(x => !x.IsGutschriftTyp), true);

                // Tageslieferscheine still in tl are being released together with this Rechnung,
                // so they are left out of the release check.
                var wTageslieferscheine = tlVorgaenger.Except(tl, TageslieferscheinPoco.KeyEqComparer);

                // All is true on an empty sequence, so a Rechnung with, for example, no Retouren
                // passes that part of the check.
                if (rVorgaengerRechnungen.All(g => g.FreigegebenAm.HasValue) && rVorgaengerRetouren.All(l => l.FreigegebenAm.HasValue) && wTageslieferscheine.All(a => a.FreigegebenAm.HasValue))
                {
                    continue;
                }

                // The Rechnung is removed when any remaining predecessor still lacks
                // FreigegebenAm.
                r.Remove(rechnung);
            }

            // Both lists are key-distinct after the pruning above.
            return (tl, r);
        }
    }
}
