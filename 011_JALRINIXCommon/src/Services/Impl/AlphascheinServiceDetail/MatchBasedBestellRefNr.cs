/*
 * Matches alpha positions to WE positions by order number. Alpha positions are grouped by their
 * BestellNummer, and WE positions are joined on the Vorgangsnummer of their header. Each group
 * found on both sides goes to the inner match operation together with the given collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail {
  public class MatchBasedBestellRefNr : IMatchOp {
    private readonly IMatchOp _innerOp;

    public MatchBasedBestellRefNr(IMatchOp innerOp) {
      _innerOp = innerOp ?? throw new ArgumentNullException(nameof(innerOp));
    }

    public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections,
      IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections) {
      var unmatchedA = alphaPositionsCollections.Last();
      var unmatchedW = wePositionsCollections.Last();

      if (!unmatchedA.Any() || !unmatchedW.Any()) {
        return;
      }

      foreach (var i in unmatchedA
        .Where(a => (a.AlphascheinPosition.BestellNummer ?? "") != "")
        .GroupBy(a => a.AlphascheinPosition.BestellNummer)
        .GroupJoin(unmatchedW.Where(w => (w.WareneingangPosition.Kopf.Vorgangsnummer ?? "") != ""),
          aGroup => aGroup.Key,
          w => w.WareneingangPosition.Kopf.Vorgangsnummer,
          (aGroup, wGroup) => (key: aGroup.Key, hitsA: aGroup.AsEnumerable(), hitsW: wGroup)
        )) {
        var aKollektion = i.hitsA.ToList();
        var wKollektion = i.hitsW.ToList();

        // Order numbers present only on the alpha side give an empty WE group and are skipped.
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
