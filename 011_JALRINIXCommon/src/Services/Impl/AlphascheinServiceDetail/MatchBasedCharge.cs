/*
 * Groups the current alpha and goods-receipt positions by shared non-empty charge and runs the
 * wrapped match operation once per charge that occurs on both sides. Only the last collection of
 * each incoming sequence is the working set. Each batch is passed on with the outer collections
 * through ConcatSingle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    /// Eine Operation bestehend aus Mustererkennungserweitung für Chargen und einen weiterer inter operation.
    /// Zuordnen der wareneingangspositionen zu den alphapositionen via charge erweiterung.Zunächst muss die eindeutige Chargenzuordnung vorgenommen werden.
    /// Anhand der ChargenZuordnung kann eine seperate Matchingoperation ausgeführt werden.
    public class MatchBasedCharge : IMatchOp
    {

        private readonly IMatchOp _innerOp;

        public MatchBasedCharge(IMatchOp innerOp)
        {
            _innerOp = innerOp ?? throw new ArgumentNullException(nameof(innerOp));
        }

        public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections, IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
        {
            // Last() throws on an empty sequence, so each side needs at least one collection.
            ICollection<AlphascheinMatchPoco> alphaPositions = alphaPositionsCollections.Last();
            ICollection<AlphascheinMatchPoco> wePositions = wePositionsCollections.Last();
            if (!alphaPositions.Any() || !wePositions.Any())
            {
                return;
            }

            // Null and empty charges are dropped on both sides. GroupJoin pairs each alpha charge
            // group with the receipt positions of the same charge, or with an empty group if there
            // are none. Example: alpha charges A, A, B and receipt charge A give one batch of two
            // alpha positions and one receipt position; B is skipped below.
            var joinedBatchedGroups = alphaPositions.Where(a => (a.AlphascheinPosition.Charge ?? "") != "").GroupBy(a => a.AlphascheinPosition.Charge)
                .GroupJoin(wePositions.Where(w => (w.WareneingangPosition.Charge ?? "") != ""), aGroup => aGroup.Key, w => w.WareneingangPosition.Charge,
                    (aGroup, wGroup) => (aGroup.Key, (IEnumerable<AlphascheinMatchPoco>)aGroup, wGroup));

            foreach (var (_, alphaGroup, weGroup) in joinedBatchedGroups)
            {
                var aPositionsBatched = alphaGroup.ToList();
                var wePositionsBatched = weGroup.ToList();
                if (aPositionsBatched.Any() && wePositionsBatched.Any())
                {
                    _innerOp.Execute(alphaPositionsCollections.ConcatSingle(aPositionsBatched), wePositionsCollections.ConcatSingle(wePositionsBatched));
                }
            }
        }

    }
}
