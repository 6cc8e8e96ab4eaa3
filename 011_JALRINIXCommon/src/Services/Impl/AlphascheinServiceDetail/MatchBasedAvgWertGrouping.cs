/*
 * Matches alpha and WE positions that share the same per-piece value. The last collection of each
 * sequence is taken as the pool of unmatched positions. Alpha positions are grouped by per-piece
 * value, and WE positions with an equal value are joined to each group. Each group whose quantity
 * totals agree is passed on to the inner match operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail {
  public class MatchBasedAvgWertGrouping : IMatchOp {
    private readonly AlphascheinService.MatchAlgorithm _matchAlgorithm;
    private readonly IMatchOp _innerOp;

    [Obsolete("current impl")]
    public MatchBasedAvgWertGrouping(AlphascheinService.MatchAlgorithm matchAlgorithm) {
      _matchAlgorithm = matchAlgorithm ?? throw new ArgumentNullException(nameof(matchAlgorithm));
      // Default inner op: a MultiPassMatch over two MatchPositionenBasedOnMenge passes, built with
      // true first and false second.
      _innerOp = new MultiPassMatch(
        new MatchPositionenBasedOnMenge(_matchAlgorithm, true),
        new MatchPositionenBasedOnMenge(_matchAlgorithm, false)
      );
    }

    public MatchBasedAvgWertGrouping(AlphascheinService.MatchAlgorithm matchAlgorithm, IMatchOp innerOp) {
      _matchAlgorithm = matchAlgorithm ?? throw new ArgumentNullException(nameof(matchAlgorithm));
      _innerOp = innerOp ?? throw new ArgumentNullException(nameof(innerOp));
    }

    public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections,
      IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections) {
      var unmatchedA = alphaPositionsCollections.Last();
      var unmatchedW = wePositionsCollections.Last();

      if (!unmatchedA.Any() || !unmatchedW.Any()) {
        return;
      }

      foreach (var i in unmatchedA.GroupBy(_matchAlgorithm.AlphaPosWertPerStk)
        .GroupJoin(unmatchedW,
          aGroup => aGroup.Key,
          _matchAlgorithm.WePosWertPerStk,
          (aGroup, wGroup) => (key: aGroup.Key, hitsA: aGroup.AsEnumerable(), hitsW: wGroup)
        )
        .Where(x => x.hitsA.Sum(a => a.Menge) == x.hitsW.Sum(w => w.Menge))) {
        var aKollektion = i.hitsA.ToList();
        var wKollektion = i.hitsW.ToList();

        // An alpha group with no WE partner passes the Menge filter when its own total is zero, so
        // it is dropped here.
        if (aKollektion.Any() && wKollektion.Any()) {
          _innerOp.Execute(
            alphaPositionsCollections.ConcatSingle(aKollektion),
            wePositionsCollections.ConcatSingle(wKollektion)
          );
        }
      }
    }
  }
}
