/*
 * Matches alpha positions to goods-receipt positions by quantity. Each alpha line in sorted order
 * is paired with receipt lines in sorted order. Pairs are filtered by zero quantity, by optional
 * exact quantity and by a chronology check; the actual match is handed to
 * MatchAlgorithm.UpdateMatch. Only the last collection of each input sequence is treated as the
 * available pool, while the full sequences are passed on to UpdateMatch.
 */
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Linq;
using static JALRINIX.Common.Services.Impl.AlphascheinService;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    public class MatchPositionenBasedOnMenge : IMatchOp
    {
        private readonly MatchAlgorithm _matchAlgorithm;
        private readonly bool _onlyExactMengeMatch;

        private readonly Func<ICollection<AlphascheinMatchPoco>,
                IEnumerable<AlphascheinMatchPoco>> aPosListSort;
        private readonly Func<ICollection<AlphascheinMatchPoco>,
                IEnumerable<AlphascheinMatchPoco>> wePosListSort;

        /// <summary>
        /// Default ordering: lowest value per piece first, then smaller quantity, then the earlier
        /// order date or WaWi processing date.
        /// </summary>
        public MatchPositionenBasedOnMenge(MatchAlgorithm matchAlgorithm, bool onlyExactMengeMatch)
        {
            _matchAlgorithm = matchAlgorithm ?? throw new ArgumentNullException(nameof(matchAlgorithm));
            _onlyExactMengeMatch = onlyExactMengeMatch;
            aPosListSort =
                x => x.OrderBy(_matchAlgorithm.AlphaPosWertPerStk)
                    .ThenBy(a => a.Menge)
                    .ThenBy(a => a.AlphascheinPosition.BestellDatum);
            wePosListSort =
                x => x.OrderBy(_matchAlgorithm.WePosWertPerStk)
                    .ThenBy(w => w.Menge)
                    .ThenBy(w => w.WareneingangPosition.Kopf.WawiBearbeitetAm);
        }

        /// <summary>
        /// Lets callers supply their own orderings; null sort functions are rejected.
        /// </summary>
        public MatchPositionenBasedOnMenge(MatchAlgorithm matchAlgorithm,
            bool onlyExactMengeMatch,
            Func<ICollection<AlphascheinMatchPoco>, IEnumerable<AlphascheinMatchPoco>> aPosListSort,
            Func<ICollection<AlphascheinMatchPoco>, IEnumerable<AlphascheinMatchPoco>> wePosListSort)
        {
            _matchAlgorithm = matchAlgorithm ?? throw new ArgumentNullException(nameof(matchAlgorithm));
            _onlyExactMengeMatch = onlyExactMengeMatch;
            this.aPosListSort = aPosListSort ?? throw new ArgumentNullException(nameof(aPosListSort));
            this.wePosListSort = wePosListSort ?? throw new ArgumentNullException(nameof(wePosListSort));
        }

        public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections,
            IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
        {
            // Last() throws on an empty sequence, so each sequence must hold at least one
            // collection. That last collection is the pool of positions still available.
            var alphaAvailablePositions = alphaPositionsCollections.Last();
            var weAvailablePositions = wePositionsCollections.Last();
            if (!alphaAvailablePositions.Any() || !weAvailablePositions.Any())
            {
                return;
            }

            // ToList materializes the sorted order, so adding to or removing from the underlying
            // collection inside the loop would not invalidate the enumeration. The receipt list is
            // re-sorted for every alpha position.
            foreach (var aPos in aPosListSort(alphaAvailablePositions).ToList())
            {
                foreach (var wePos in wePosListSort(weAvailablePositions).ToList())
                {
                    // Checked before each receipt line, so it takes effect as soon as the alpha
                    // position's quantity becomes zero during this inner loop.
                    if (aPos.Menge == 0)
                    {
                        break;
                    }

                    if (wePos.Menge == 0)
                    {
                        // A receipt line with zero quantity is skipped, and the receipt lines
                        // after it in sort order are still tried.
                        continue;
                    }

                    // With exact matching on, an alpha quantity of 5 skips receipt lines of 3 or 7
                    // and only pairs with 5.
                    if (_onlyExactMengeMatch && wePos.Menge != aPos.Menge) continue;
                    // A pair is skipped unless the check accepts the alpha header's Belegdatum
                    // against the receipt header's WawiBearbeitetAm.
                    if (!MatchAlgorithm.CheckChronologie(aPos.AlphascheinPosition.Kopf.Belegdatum, wePos.WareneingangPosition.Kopf.WawiBearbeitetAm))
                        continue;

                    _matchAlgorithm.UpdateMatch(aPos, wePos, alphaPositionsCollections, wePositionsCollections);
                }
            }
        }
    }
}
