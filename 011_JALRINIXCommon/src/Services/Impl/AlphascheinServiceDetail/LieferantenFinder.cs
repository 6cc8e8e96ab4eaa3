/*
 * Picks the archive node of a supplier for a delivery. The constructor reads two mappings from the
 * settings once and buckets them by key prefix. FindLieferantFor then tries a GH-Kennung prefix
 * match, or else a supplier-name prefix match, and falls back to the given default node. Entries
 * whose GH-Kennung fails the GhKennung check are left out and only reported to the logger.
 */
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail {
  public class LieferantenFinder {
    /// <summary>
    /// Buckets keyed by the first three characters of each valid GH-Kennung. Each list is sorted
    /// longest key first, so the first StartsWith hit in a bucket is the longest matching prefix.
    /// </summary>
    private readonly Dictionary<string, ImmutableList<(string key, ArchiveNodePoco node)>> _ghKennungDict;
    /// <summary>
    /// Same layout for supplier names, except that names shorter than three characters are bucketed
    /// under the whole name.
    /// </summary>
    private readonly Dictionary<string, ImmutableList<(string key, ArchiveNodePoco node)>> _nameDict;

    public LieferantenFinder(ILogger logger, IEinstellungenService einstellungenService) {
      if (einstellungenService == null) {
        throw new ArgumentNullException(nameof(einstellungenService));
      }

      var model = einstellungenService.GetArchiveTreeModel(false);
      var (ghKennungToRekoLieferant, invalidGhKeys) = einstellungenService.GetGHKennungToRekoLieferant(model).SplitBy(x => IsGh(x.Key));

      // Invalid keys are only logged, and only when a logger was passed, so a null logger is
      // allowed.
      if (invalidGhKeys.Any() && logger != null) {
        logger.LogInformation("Folgende ungültige GH-Kennungen befinden sich in den Einstellungen: {0}", string.Join(", ", invalidGhKeys));
      }

      _ghKennungDict = ghKennungToRekoLieferant
        .Select(x => (
          firstThree:x.Key.Substring(0, 3),
          key:x.Key,
          value:x.Value
        ))
        .GroupBy(x=>x.firstThree)
        .ToDictionary(x=>x.Key, v=> v.Select(x=> (x.key,x.value)).OrderByDescending(x=>x.key.Length).ThenBy(x=>x.key).ThenBy(x=>x.value).ToImmutableList());

      _nameDict = einstellungenService.GetWawiNameToRekoLieferant(model)
        .Select(x => (
          firstThree: x.Key.Substring(0, Math.Min(3, x.Key.Length)),
          key: x.Key,
          value: x.Value
        ))
        .GroupBy(x => x.firstThree)
        .ToDictionary(x => x.Key, v => v.Select(x => (x.key, x.value)).OrderByDescending(x => x.key.Length).ThenBy(x => x.key).ThenBy(x => x.value).ToImmutableList());
    }

    private bool IsGh(string ghKennung) {
      return new GhKennung(ghKennung).IsValid;
    }

    /// <summary>
    /// Logic:
    /// 1. get longest matching GH-Kennung Lieferant from settings, return it (if matching)
    /// 2. (only if GH-Kennung not valid) get longest partially matching wawi lieferanten name from settings, return it (if matching)
    /// 3. at this point, return standardLieferant
    /// </summary>
    public ArchiveNodePoco FindLieferantFor(string ghKennung, string lieferantenName, ArchiveNodePoco standardLieferant) {
      // when no match can be found, return the standard lieferant

      (string key, ArchiveNodePoco node) matchingLieferant = (null, null);
      if (IsGh(ghKennung)) {
        matchingLieferant =
          (_ghKennungDict.GetValueOrDefault(ghKennung.Substring(0, 3))?.FirstOrDefault(x => ghKennung.StartsWith(x.key)) ?? default);
      } else if (!string.IsNullOrWhiteSpace(lieferantenName)) {
        var name = lieferantenName.Trim().ToUpperInvariant();

        // Tries the buckets for the 3-, 2- and 1-character prefix in turn, so short setting names
        // are found too. For example, "ABC GMBH" first checks bucket "ABC", then "AB", where a
        // setting "AB" would sit. The name is trimmed and upper-cased, so it only matches settings
        // keys written in upper case.
        for (int i = Math.Min(3, name.Length); i > 0; i--) {
          matchingLieferant = (_nameDict.GetValueOrDefault(name.Substring(0, i))?.FirstOrDefault(x => name.StartsWith(x.key)) ?? default);
          if (matchingLieferant.key != null) {
            break;
          }
        }
      }

      // A default tuple has a null key, which stands for no match.
      return matchingLieferant.key == null ? standardLieferant : matchingLieferant.node.CopyKeyOnly();
    }
  }
}
