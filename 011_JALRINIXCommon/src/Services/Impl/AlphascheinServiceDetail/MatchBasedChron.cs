/*
 * Pairs alpha positions with goods-receipt positions by day and runs the wrapped operation once
 * per day pair. An alpha document date may lie up to seven days before a receipt's processing
 * date. Only the last collection on each side is used. A first pass collects every (alpha day,
 * receipt day) pair where both days have positions. A second pass builds the batches and passes
 * them on with the outer collections through ConcatSingle.
 */
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    /// <summary>
    /// Eine Operation bestehend aus zeitlichen Einfassungen um Ungenauigkeiten und den internen Algorithmus
    /// </summary>
    public class MatchBasedChron : IMatchOp
    {

        private readonly IMatchOp _innerOp;

        public MatchBasedChron(IMatchOp innerOp)
        {
            _innerOp = innerOp ?? throw new ArgumentNullException(nameof(innerOp));
        }

        public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections, IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
        {
            ICollection<AlphascheinMatchPoco> alphaPositions = alphaPositionsCollections.Last();
            ICollection<AlphascheinMatchPoco> wePositions = wePositionsCollections.Last();
            if (!alphaPositions.Any() || !wePositions.Any())
            {
                return;
            }
            // Only the date part counts; times of day are dropped on both sides.
            DateTime alphaRangeFrom = alphaPositions.Min(a => a.AlphascheinPosition.Kopf.Belegdatum.Date);
            DateTime weRangeFrom = wePositions.Min(w => w.WareneingangPosition.Kopf.WawiBearbeitetAm.Date);
            DateTime weRangeTo = wePositions.Max(w => w.WareneingangPosition.Kopf.WawiBearbeitetAm.Date);

            var rangeTuples = new List<(DateTime AlphaFrom, DateTime WeTo)>();
            // For each receipt day d, the alpha window runs from the later of d minus 7 and the
            // earliest alpha day up to d inclusive, so alpha days after d are never paired.
            // Example: receipt days 10 and 12 with alpha days 5 and 11 give (5,10), (5,12) and
            // (11,12); day 11 has no receipts and adds nothing. An alpha batch can therefore reach
            // the inner operation more than once.
            for (DateTime datumWe = weRangeFrom; datumWe <= weRangeTo; datumWe = datumWe.AddDays(1))
            {
                var rangeFrom = datumWe.AddDays(-7);
                var alphaFromWithOffset = alphaRangeFrom > rangeFrom ? alphaRangeFrom : rangeFrom;
                var weRangeTo0 = datumWe;
                var hasNewWe = wePositions.Any(w => w.WareneingangPosition.Kopf.WawiBearbeitetAm.Date == datumWe);
                for (DateTime datumAlpha = alphaFromWithOffset; datumAlpha <= weRangeTo0; datumAlpha = datumAlpha.AddDays(1))
                {
                    var hasNewAlpha = alphaPositions.Any(a => a.AlphascheinPosition.Kopf.Belegdatum.Date == datumAlpha);
                    if (hasNewWe && hasNewAlpha)
                    {
                        rangeTuples.Add((datumAlpha, datumWe));
                    }
                }
            }

            foreach ((DateTime alphaDate, DateTime weDate) in rangeTuples)
            {
                var aPositionsBatched = alphaPositions.Where(a => a.AlphascheinPosition.Kopf.Belegdatum.Date == alphaDate).ToList();
                var wePositionsBatched = wePositions.Where(w => w.WareneingangPosition.Kopf.WawiBearbeitetAm.Date == weDate).ToList();
                if (aPositionsBatched.Any() && wePositionsBatched.Any())
                {
                    _innerOp.Execute(alphaPositionsCollections.ConcatSingle(aPositionsBatched), wePositionsCollections.ConcatSingle(wePositionsBatched));
                }
            }
        }

    }
}
