/*
 * Matches unmatched goods receipt positions against delivery note positions. A static helper
 * returns the index of the last delivery note position that fits an expected position, trying
 * progressively looser criteria. MatchAlgorithm borrows its DAOs, services and logger from the
 * owning AlphascheinService. Its entry point loads the archive tree and the unmatched records,
 * first moves goods receipts to other suppliers and reloads them if that changed anything, and
 * then indexes both sides by supplier and by (PZN, Naturalrabatt flag) before running the position
 * matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl.AlphascheinServiceDetail;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService
    {
        /// <summary>
        /// Tries five criteria in order: same PZN with the same NR type, same PZN, identical
        /// Bezeichnung, BezeichnungEq, and BezeichnungStartsEq. Each criterion returns the last
        /// index that fits. Example: for positions [PZN 1 "NR", PZN 1 normal], a normal position
        /// with PZN 1 gets index 1, while an "NR" position with PZN 1 gets index 0.
        /// </summary>
        private static readonly Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt = (alphaPositionen, erwPos) =>
        {
            // Versuche, überarbeitete Positionen zu matchen. Alle folgenden Matches sind immer lockerer.
            int ixLetzteBestuecktePos = alphaPositionen.FindLastIndex(p => p.PZN == erwPos.PZN && (p.Typ == "NR") == (erwPos.Typ == "NR"));
            if (ixLetzteBestuecktePos == -1)
            {
                ixLetzteBestuecktePos = alphaPositionen.FindLastIndex(p => p.PZN == erwPos.PZN);
            }
            if (ixLetzteBestuecktePos == -1)
            {
                ixLetzteBestuecktePos = alphaPositionen.FindLastIndex(p => p.Bezeichnung == erwPos.Bezeichnung);
            }
            if (ixLetzteBestuecktePos == -1)
            {
                ixLetzteBestuecktePos = alphaPositionen.FindLastIndex(p => MatchAlgorithm.BezeichnungEq(p, erwPos));
            }
            if (ixLetzteBestuecktePos == -1)
            {
                ixLetzteBestuecktePos = alphaPositionen.FindLastIndex(p => MatchAlgorithm.BezeichnungStartsEq(p, erwPos));
            }


            // Null means that none of the five criteria found a position; the caller decides what
            // to do in that case.
            if (ixLetzteBestuecktePos == -1)
            {
                // Alphaschein-Üpos nicht gefunden
                return (int?)null;
            }

            return ixLetzteBestuecktePos;
        };

        public partial class MatchAlgorithm
        {
            /// <summary>
            /// All DAO, service and logger properties below read from this instance, so the
            /// algorithm shares them with the owning service.
            /// </summary>
            private readonly AlphascheinService alphaService;
            /// <summary>
            /// May be null, as the constructor accepts null for it.
            /// </summary>
            private readonly MatchLogHelper mlh;

            private ILogger _logger => alphaService._logger;

            private IAlphascheinDao _alphascheinDao => alphaService._alphascheinDao;
            private IAlphascheinPositionDao _alphascheinPositionDao => alphaService._alphascheinPositionDao;
            private IWareneingangDao _wareneingangDao => alphaService._wareneingangDao;
            private IWareneingangPositionDao _wareneingangPositionDao => alphaService._wareneingangPositionDao;
            private IAlphascheinMatchDao _alphascheinMatchDao => alphaService._alphascheinMatchDao;

            private ICurrencyService _currencyService => alphaService._currencyService;

            private IWareneingangService _wareneingangService => alphaService._wareneingangService;

            /// <summary>
            /// This field and _sonstLieferant are assigned at the start of
            /// PerformWareneingangMatching, so they are set only after that call.
            /// </summary>
            private ArchiveTreeModel _archiveTreeModel;

            private ArchiveNodePoco _sonstLieferant;

            // Lieferant -> (PZN, NR-Flag) -> Alphaschein-Daten
            private Dictionary<ArchiveNodePoco, Dictionary<(int pzn, bool), List<AlphascheinMatchPoco>>>
                offeneAlphascheinPositionenPerLieferantPerPzn;
            // Auch hier: Key enthält neben der PZN das Naturalrabatt-Flag
            private Dictionary<ArchiveNodePoco, Dictionary<(int pzn, bool), List<AlphascheinMatchPoco>>>
                offeneWareneingangPositionenPerLieferantPerPzn;

            private LieferantenDaten _lieferant;

            internal MatchAlgorithm(AlphascheinService alphaService, MatchLogHelper mlh)
            {
                this.alphaService = alphaService ?? throw new ArgumentNullException(nameof(alphaService));
                this.mlh = mlh; // Nullable
            }

            public bool PerformWareneingangMatching()
            {
                // The tree is loaded again on each run, without configuration names.
                _archiveTreeModel = alphaService._einstellungenService.GetArchiveTreeModel(withConfigNames: false);
                _sonstLieferant = _archiveTreeModel.GetRekoWithGuid(ArchiveTreeService.SonstLiefGuid);

                ArchiveNodePoco papierkorb = _archiveTreeModel.GetRekoWithGuid(ArchiveTreeService.PapierkorbGuid);

                var wareneingaenge = _alphascheinMatchDao.FindUnmatchedWareneingaenge(papierkorb);
                // Die Wareneingänge können sich ändern, wenn es Loglieferant-Regeln gibt. Da diese nur auf Lieferant
                // und WENR basieren, reicht es ja aus, einmalig den Wareneingangs-Lieferanten auszutauschen.
                // Mit den neuen Lieferanten betreffl. müssen wir dann aber ein globales Update auf den neuesten Stand
                // machen.
                bool weLieferantMatched = WeMatchLieferant(wareneingaenge);
                // Goods receipts are read a second time only when supplier reassignment actually
                // moved something.
                if (weLieferantMatched)
                {
                    _logger.LogDebug("Wareneingänge wurden zu anderen Lieferanten verschoben und werden neu eingelesen.");
                    wareneingaenge = _alphascheinMatchDao.FindUnmatchedWareneingaenge(papierkorb);
                }

                var alphascheine = _alphascheinMatchDao.FindUnmatchedAlphascheine(papierkorb);

                // Delivery note positions without a PZN are left out. The rest are grouped by
                // supplier using key equality and then by (PZN, Typ == "NR"), e.g. supplier A →
                // (4711, true) → [all "NR" positions with PZN 4711].
                offeneAlphascheinPositionenPerLieferantPerPzn = alphascheine
                                                               .Where(a => a.AlphascheinPosition.PZN != null)
                                                               .GroupBy(m => m.AlphascheinPosition.Kopf.RekoLieferant,
                                                                        ArchiveNodePoco.KeyEqComparer)
                                                               .ToDictionary(g => g.Key,
                                                                             e => e
                                                                                 .GroupBy(a => (pzn: a.AlphascheinPosition.PZN.Value, nrFlag: a.AlphascheinPosition.Typ == "NR"))
                                                                                 .ToDictionary(g => g.Key,
                                                                                               g => new List<AlphascheinMatchPoco>(g)),
                                                                             ArchiveNodePoco.KeyEqComparer);

                // Receipts without a supplier are left out. The NR flag here comes from
                // NaturalrabattMenge > 0 rather than from Typ, so a receipt position with 2 free
                // units is keyed (PZN, true) and lines up with "NR" delivery note positions.
                offeneWareneingangPositionenPerLieferantPerPzn = wareneingaenge
                                                                .Where(m => m.WareneingangPosition.Kopf.RekoLieferant != null)
                                                                .GroupBy(m => m.WareneingangPosition.Kopf.RekoLieferant,
                                                                         ArchiveNodePoco.KeyEqComparer)
                                                                .ToDictionary(g => g.Key,
                                                                              e => e
                                                                                  .GroupBy(w => (pzn: w.WareneingangPosition.PZN, nrFlag: w.WareneingangPosition.NaturalrabattMenge > 0))
                                                                                  .ToDictionary(g => g.Key,
                                                                                                g => new List<AlphascheinMatchPoco>(g)),
                                                                              ArchiveNodePoco.KeyEqComparer);
                // Position matching is the left operand, so it always runs; the result is true
                // when either the matching or the supplier reassignment changed data.
                return PerformWareneingangspositionMatching() || weLieferantMatched;
            }
        }
    }
}
