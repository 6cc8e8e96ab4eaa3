/*
 * Links open Wareneingang match records of one supplier to a fitting received Alphaschein, or to
 * an expected Alphaschein created on demand, and bundles that supplier's working data.
 * CreateErwarteteAlphascheineAndMatch first loads Alphascheine that are held only as keys. It then
 * picks one candidate per (Vorgangsnummer, PZN, WE day) through a filter and a ranked ordering,
 * caches it, and rewrites each changed match row in the DAO by deleting it and inserting it again.
 * The Bezeichnung helpers compare names ignoring case and outer whitespace, either in full or by
 * their first five characters. LieferantenDaten gathers the supplier's open Alphascheine and open
 * positions, and holds the sets that changed matches are added to, such as
 * changedErwarteteMatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using QUAVABEX.Collections;
using ScanDAL;
using Sentry;
using Polly;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl.AlphascheinServiceDetail;
using System.Data;

namespace JALRINIX.Common.Services.Impl;
public partial class AlphascheinService : IAlphascheinService
{
    public partial class MatchAlgorithm
    {
        /// <summary>
        /// Returns true when at least one match row was rewritten. Matches without an Alphaschein
        /// come first, because OrderByDescending on a bool puts true before false. So the first
        /// visit to a key can create an expected Alphaschein and cache it, and later matches with
        /// the same key reuse the cached value instead of searching again.
        /// </summary>
        private bool CreateErwarteteAlphascheineAndMatch()
        {
            var changed = false;
            var erwarteteAlphascheine = new Dictionary<string, AlphascheinPoco>();
            // Cache keyed by (Vorgangsnummer, PZN, WE day). A null value is cached too, when the
            // first match for a key already has an Alphaschein and no received one fits, so the
            // search runs once per key.
            var erzeugerInhaberWeOffen = new Dictionary<(string vorgangsnummer, int pzn, DateTime datumWe), AlphascheinPoco>();
            // find WAPs for which we don't even have an expected Alphaschein
            foreach (var ap in _lieferant.offeneWareneingangPositionen.Where(m => m.Alphaschein?.IsKeyOnly ?? false))
            {
                // Replaces the key-only placeholder with the full record, so that Typ and
                // Belegnummer can be read further down.
                ap.Alphaschein = _alphascheinDao.FindOneByKey(ap.Alphaschein);
            }

            // Only Received Alphascheine are candidates; they are loaded once and reused for every
            // match in the loop.
            var offeneExpected = alphaService.FindOffene(_lieferant.RekoLieferant,
                                                         [AlphascheinTyp.Received]).ToList();
            // Reconsiders only matches without a position, without an Alphaschein, or still on an
            // Expected one; matches already on a non-Expected Alphaschein are left alone.
            foreach (var match in _lieferant.offeneWareneingangPositionen
                .Where(m => m.AlphascheinPosition == null || m.Alphaschein == null || m.Alphaschein.Typ == AlphascheinTyp.Expected)
                .OrderByDescending(m => m.Alphaschein == null))
            {
                var weKopf = match.WareneingangPosition.Kopf;
                var vorgangsnummer = weKopf.Vorgangsnummer;
                var pzn = match.WareneingangPosition.PZN;
                // Uses the date part only, so all Wareneingang processed on the same day share a
                // cache key.
                var datumWe = weKopf.WawiBearbeitetAm.Date;
                var hatAlphaschein = match.Alphaschein != null;
                if (!erzeugerInhaberWeOffen.TryGetValue((vorgangsnummer, pzn, datumWe), out var eiWeOffen))
                {
                    var bezeichnung = match.WareneingangPosition.Bezeichnung;
                    // A split means the match covers only part of the WE position, e.g. position
                    // Menge 10 with match Menge 4.
                    var splitWePos = match.WareneingangPosition.Menge != match.Menge;
                    // Finds the received Alphaschein closest in date that carries this
                    // Vorgangsnummer as a BestellNummer; its Belegdatum serves below as a second
                    // accepted date for PZN or name hits.
                    var alphaKopfByBestellNummer = offeneExpected
                                                   .Where(a => a.Typ == AlphascheinTyp.Received)
                                                   .Where(a => CheckChronologie(a.Belegdatum, weKopf.WawiBearbeitetAm))
                                                   .Where(a => a.AlphascheinPositionen.Where(p => !p.IstErwarteteAlphaPos)
                                                               .Any(p => p.BestellNummer == vorgangsnummer))
                                                   .OrderBy(a => Math.Abs((a.Belegdatum.Date - weKopf.WawiBearbeitetAm.Date).TotalSeconds))
                                                   .FirstOrDefault();
                    // Keeps Received Alphascheine with a usable position (not expected, not
                    // excluded) that matches by BestellNummer, or by PZN or name prefix under the
                    // rule below. Because && binds tighter than ||, every position with this PZN
                    // must also be unreleased and have no settled or unsettled evidences;
                    // positions with other PZNs do not block. Ranking then prefers a PZN hit, an
                    // exact name, a name prefix with open quantity, any name prefix, the
                    // Vorgangsnummer, the smallest date gap, and finally the Belegnummer.
                    eiWeOffen = offeneExpected
                                .Where(a => a.Typ == AlphascheinTyp.Received)
                                .Where(a => CheckChronologie(a.Belegdatum, weKopf.WawiBearbeitetAm))
                                .Where(a => a.AlphascheinPositionen.Where(p => !p.IstErwarteteAlphaPos && !p.ExcludeFromMatching)
                                    .Any(p =>
                                    {
                                        if (p.BestellNummer == vorgangsnummer)
                                        {
                                            return true;
                                        }

                                        if (p.PZN == pzn
                                            || BezeichnungStartsEq(p, bezeichnung))
                                        {
                                            // Rejects a PZN or name hit when its position is fully
                                            // matched and the WE position is not split, unless the
                                            // Alphaschein is dated on the WE day or on the day of
                                            // alphaKopfByBestellNummer. Example: Menge 10,
                                            // Matches_Menge 10, WE on the 5th, Belegdatum the 4th
                                            // and no Bestellnummer head on the 4th gives false;
                                            // with Matches_Menge 4 it gives true.
                                            if (!(p.Matches_Menge < p.Menge || splitWePos)
                                                && datumWe != a.Belegdatum.Date
                                                && alphaKopfByBestellNummer?.Belegdatum.Date != a.Belegdatum.Date)
                                            {
                                                return false;
                                            }

                                            return true;
                                        }

                                        return false;
                                    }))
                                .Where(a => a.AlphascheinPositionen.All(p => p.PZN != pzn
                                                     || p.FreigegebenAm == null
                                                     && !p.HatErledigteEvidenzen
                                                     && !p.HatUnerledigteEvidenzen))
                                // priorisieren: PZN, Bezeichnung usw.
                                .OrderBy(a => a.AlphascheinPositionen.Any(p => !p.IstErwarteteAlphaPos && p.PZN == pzn) ? 0 : 1) // 1. nach PZN matchen (auch wenn Bezeichnung komplett anders ist
                                .ThenBy(a => a.AlphascheinPositionen.Any(p => !p.IstErwarteteAlphaPos && BezeichnungEq(p, bezeichnung)) ? 0 : 1) // 2. nach Bezeichnung matchen (PZN egal)
                                .ThenBy(a => a.AlphascheinPositionen.Any(p => !p.IstErwarteteAlphaPos && BezeichnungStartsEq(p, bezeichnung) && p.Matches_Menge < p.Menge) ? 0 : 1) // 3. nach Bezeichnung-Startet-Mit matchen (PZN egal)
                                .ThenBy(a => a.AlphascheinPositionen.Any(p => !p.IstErwarteteAlphaPos && BezeichnungStartsEq(p, bezeichnung)) ? 0 : 1) // 3. nach Bezeichnung-Startet-Mit matchen (PZN egal)
                                .ThenBy(a => a.AlphascheinPositionen.Any(p => !p.IstErwarteteAlphaPos && p.BestellNummer == vorgangsnummer) ? 0 : 1) // 4. nach Vorgangsnr. matchen (PZN egal)
                                .ThenBy(a => Math.Abs((a.Belegdatum.Date - weKopf.WawiBearbeitetAm.Date).TotalSeconds)) // 5. nach Bestelldatum suchen
                                .ThenBy(a => a.Belegnummer) // 6. nach Belegnummer suchen (um konsistente Reihenfolge sicherzustellen
                                .FirstOrDefault();

                    // Only a match without any Alphaschein triggers creation; a match already on
                    // an Expected Alphaschein keeps it when no received one fits.
                    if (!hatAlphaschein && eiWeOffen == null)
                    {
                        // wenn wir nix passendes finden, dann legen wir einen neuen an (und speichern [nach Vorgangsnummer und Belegdatum der WE] ab)

                        // set matched alphaschein in memory value, but save to db afterwards --> cached Alphascheinposition.Alphaschein in db is not changed
                        alphaService.CreateOrFindErwartetenAlphascheinFor([match], erwarteteAlphascheine);
                        // Takes the Alphaschein that CreateOrFindErwartetenAlphascheinFor set on
                        // the match; the erwarteteAlphascheine dictionary is shared by every call
                        // in this run.
                        eiWeOffen = match.Alphaschein;
                    }

                    // Add cannot hit a duplicate key here, since the TryGetValue check above
                    // guards it.
                    erzeugerInhaberWeOffen.Add((vorgangsnummer, pzn, datumWe), eiWeOffen);
                }

                if (!hatAlphaschein)
                {
                    // The stored row is deleted before the in-memory Alphaschein changes and
                    // inserted afterwards, so the DAO holds the new assignment.
                    _alphascheinMatchDao.Delete(mlh.LogDelete(MethodName(), LineNumber(639), match));
                    match.Alphaschein = eiWeOffen;
                    _alphascheinMatchDao.Insert(mlh.LogInsert(MethodName(), LineNumber(641), match));
                    changed = true;
                    _lieferant.changedErwarteteMatches.Add(match);
                } else if (eiWeOffen != null)
                {
                    // Switches only to a Received Alphaschein with a different Belegnummer; a
                    // cached Expected one or the same Belegnummer leaves the row untouched.
                    if (eiWeOffen.Typ == AlphascheinTyp.Received && eiWeOffen.Belegnummer != match.Alphaschein.Belegnummer)
                    {
                        _alphascheinMatchDao.Delete(mlh.LogDelete(MethodName(), LineNumber(648), match));
                        // Runs after the delete but before the reassignment, while
                        // match.Alphaschein still refers to the previous Alphaschein.
                        HandleLastWeMatchForErwartetealphaRemoved(match);
                        match.Alphaschein = eiWeOffen;
                        _alphascheinMatchDao.Insert(mlh.LogInsert(MethodName(), LineNumber(651), match));
                        changed = true;
                        _lieferant.changedErwarteteMatches.Add(match);
                    }
                }
            }

            return changed;
        }

        public static string BezeichnungCanonical(string bezeichnung)
        {
            // Null stays null; e.g. " Aspirin " becomes "ASPIRIN".
            return bezeichnung?.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Two null names compare equal here.
        /// </summary>
        public static bool BezeichnungEq(AlphascheinPositionPoco x, AlphascheinPositionPoco y) =>
            BezeichnungCanonical(x.Bezeichnung) == BezeichnungCanonical(y.Bezeichnung);

        public static bool BezeichnungEq(AlphascheinPositionPoco x, string y) =>
            BezeichnungCanonical(x.Bezeichnung) == BezeichnungCanonical(y);

        public static bool BezeichnungStartsEq(AlphascheinPositionPoco x, AlphascheinPositionPoco y) => BezeichnungStartsEq(x, y.Bezeichnung);

        public static bool BezeichnungStartsEq(AlphascheinPositionPoco x, string y)
        {
            var ba = BezeichnungCanonical(x.Bezeichnung);
            var bb = BezeichnungCanonical(y);
            // Compares at most the first five characters of each canonical name. "Aspirin 500" and
            // "ASPIRIN forte" both give "ASPIR", so the result is true; "ABC" and "ABCDEF" give
            // "ABC" and "ABCDE", so it is false. Both names must be non-null, because Length is
            // read on the canonical values.
            return ba.Substring(0, Math.Min(ba.Length, 5)) == bb.Substring(0, Math.Min(bb.Length, 5));
        }

        /// <summary>
        /// Per-supplier working set built from the MatchAlgorithm. The struct is readonly, but the
        /// collections it refers to stay mutable, so the match sets can still be filled.
        /// </summary>
        private readonly struct LieferantenDaten
        {
            public readonly ICollection<AlphascheinPoco> offene;
            public readonly ICollection<AlphascheinMatchPoco> offeneWareneingangPositionen;
            public readonly ICollection<AlphascheinMatchPoco> offeneAlphascheinPositionen;

            /// <summary>
            /// Open positions grouped by PZN together with a flag named pzn14.
            /// </summary>
            public readonly
                Dictionary<(int pzn, bool pzn14), List<AlphascheinMatchPoco>>
                offeneAlphascheinPositionenPerPzn;

            public readonly
                Dictionary<(int pzn, bool pzn14), List<AlphascheinMatchPoco>>
                offeneWareneingangPositionenPerPzn;

            /// <summary>
            /// Each instance starts with empty sets.
            /// </summary>
            public readonly ISet<AlphascheinMatchPoco> createdMatches;
            public readonly ISet<AlphascheinMatchPoco> updatedMatches;
            public readonly ISet<AlphascheinMatchPoco> changedErwarteteMatches;

            public readonly ArchiveNodePoco RekoLieferant;

            public LieferantenDaten(ArchiveNodePoco rekoLieferant, AlphascheinService.MatchAlgorithm algorithm)
            {
                // Throws for any node that is not a RekoLieferantNode, and puts the node's text
                // into the exception's Data.
                if (rekoLieferant.Typ != ArchiveNodeTyp.RekoLieferantNode)
                {
                    throw new ArgumentException("Der Lieferant muss vom Typ RekoLieferantNode sein.", nameof(rekoLieferant))
                    {
                        Data = { [nameof(rekoLieferant)] = rekoLieferant.ToString() }
                    };
                }

                if (algorithm is null)
                {
                    throw new ArgumentNullException(nameof(algorithm));
                }

                RekoLieferant = rekoLieferant;
                // Unlike the matching method above, this loads both Received and Expected
                // Alphascheine.
                offene = algorithm.alphaService
                                  .FindOffene(RekoLieferant,
                                              [AlphascheinTyp.Received, AlphascheinTyp.Expected])
                                  .ToList();
                offeneWareneingangPositionenPerPzn = algorithm
                    .offeneWareneingangPositionenPerLieferantPerPzn
                    .GetValueOrNew(RekoLieferant);
                offeneAlphascheinPositionenPerPzn = algorithm
                    .offeneAlphascheinPositionenPerLieferantPerPzn
                    .GetValueOrNew(RekoLieferant);
                // Flattened lists taken at construction; later changes to the per-PZN lists do not
                // show up here.
                offeneWareneingangPositionen = offeneWareneingangPositionenPerPzn.Values.SelectMany(x => x).ToList();
                offeneAlphascheinPositionen = offeneAlphascheinPositionenPerPzn.Values.SelectMany(x => x).ToList();

                createdMatches = new HashSet<AlphascheinMatchPoco>();
                updatedMatches = new HashSet<AlphascheinMatchPoco>();
                changedErwarteteMatches = new HashSet<AlphascheinMatchPoco>();
            }
        }
    }
}
