/*
 * Matches open Alphaschein positions to Wareneingang positions, one RekoLieferant at a time, and
 * keeps the stored match rows, Alphascheine and Wareneingang headers in step with the in-memory
 * state. WeMatchLieferant first assigns a RekoLieferant to Wareneingang headers through
 * VerschiebeWeZuReko, which can also move an unreleased expected Alphaschein along with its
 * matches. PerformWareneingangspositionMatching then builds a per-supplier `_lieferant` state and
 * runs a chain of matchers for each PZN that both sides share. The matchers split quantities
 * through UpdateMatch, and the changes are written by PersistUpdatedMatchings. `_lieferant` is
 * shared by these methods and is valid only inside the per-supplier loop.
 */
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Services.Impl.AlphascheinServiceDetail;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService
    {

        public partial class MatchAlgorithm
        {
            private bool WeMatchLieferant(ICollection<AlphascheinMatchPoco> offeneWareneingangPositionen)
            {
                // An empty input returns false at once, so no finder is built and nothing is
                // moved.
                if (!offeneWareneingangPositionen.Any())
                {
                    return false;
                }
                // One finder serves both passes below, so each header's supplier is resolved from
                // the same settings.
                var gefundenLieferanten = new LieferantenFinder(_logger, alphaService._einstellungenService);

                var didMatch = false;
                // The first pass takes only entries with neither an Alphaschein nor a position,
                // grouped per header by key so each header is moved once; ToList snapshots the
                // input before headers are changed.
                foreach (var kvp in offeneWareneingangPositionen
                    .ToList()
                    .Where(m => m.Alphaschein == null && m.AlphascheinPosition == null)
                    .GroupBy(
                        m => m.WareneingangPosition.Kopf, WareneingangPoco.KeyEqComparer
                        ))
                {
                    // `_sonstLieferant` is passed as the fallback argument; the second pass later
                    // compares results against it.
                    var rekoLieferant = gefundenLieferanten.FindLieferantFor(kvp.Key.GHKennung, kvp.Key.LieferantenName, _sonstLieferant);

                    didMatch = true;
                    // The move persists the change, and the loop below mirrors it on the in-memory
                    // headers so the second pass's filter sees the new RekoLieferant.
                    VerschiebeWeZuReko(kvp.Key, rekoLieferant);
                    foreach (var m in kvp)
                    {
                        m.WareneingangPosition.Kopf.RekoLieferant = rekoLieferant;
                    }
                }

                // The second pass retries headers currently on `_sonstLieferant` that have no
                // position match, including those already tied to an expected Alphaschein.
                foreach (var kvp in offeneWareneingangPositionen
                    .ToList()
                    .Where(m => m.AlphascheinPosition == null)
                    .Where(m => m.WareneingangPosition.Kopf.RekoLieferant?.EqualsKey(_sonstLieferant) ?? false)
                    .GroupBy(
                        m => m.WareneingangPosition.Kopf,
                        WareneingangPoco.KeyEqComparer
                        ))
                {
                    var rekoLieferant = gefundenLieferanten.FindLieferantFor(kvp.Key.GHKennung, kvp.Key.LieferantenName, _sonstLieferant);
                    // A header is moved only when the finder now yields a supplier other than
                    // `_sonstLieferant`.
                    if (!rekoLieferant.EqualsKey(_sonstLieferant))
                        try
                        {
                            // didMatch is set before the move, so it stays true even when the move
                            // throws and the exception is only logged.
                            didMatch = true;
                            VerschiebeWeZuReko(kvp.Key, rekoLieferant);
                            foreach (var m in kvp)
                            {
                                m.WareneingangPosition.Kopf.RekoLieferant = rekoLieferant;
                            }
                        }
                        catch (WeMatchException ex)
                        {
                            // Only WeMatchException is caught here, logged at information level,
                            // and the loop goes on with the next header; any other exception
                            // propagates.
                            _logger.LogInformation(ex, $"Der Wareneingang konnte nicht mehr vom Sonstigen Lieferanten zu einem anderen verschoben werden.");
                        }
                }

                return didMatch;
            }

            private void VerschiebeWeZuReko(WareneingangPoco we, ArchiveNodePoco rekoLieferant)
            {
                rekoLieferant = rekoLieferant.CopyKeyOnly();
                // The header is reloaded by key, so every check below runs against stored state
                // rather than the caller's copy.
                we = _wareneingangDao.FindOneByKey(we);

                // Already on the target supplier: nothing is changed or written.
                if (rekoLieferant.EqualsKey(we.RekoLieferant))
                {
                    return;
                }


                // Collects every match row of every position under this header.
                var weMatche = _wareneingangPositionDao
                    .FindByFKeyKopf(we, false)
                    .SelectMany(p => _alphascheinMatchDao.FindByFKeyWareneingangPosition(p, false))
                    .ToList();

                // Once any row is tied to an Alphaschein position, the header can no longer move.
                if (weMatche.Any(m => m.AlphascheinPosition != null))
                {
                    throw new WeMatchException("Der Wareneingang wurde zu mindestens einer Alphascheinposition zugeordnet und kann daher nicht mehr verschoben werden.")
                    {
                        Data =
                            {
                                ["Wareneingang"] = we.ToString(),
                            }
                    };
                }

                // Distinct plus Skip(1).Any() is true when more than one distinct Alphaschein
                // appears among the rows.
                if (weMatche
                   .Select(m => m.Alphaschein)
                   .Distinct(AlphascheinPoco.KeyEqComparer)
                   .Skip(1)
                   .Any())
                {
                    throw new WeMatchException("Der Wareneingang wurde zu zwei unterschiedlichen Alphascheinen zugeordnet und kann daher nicht mehr verschoben werden.")
                    {
                        Data =
                            {
                                ["Wareneingang"] = we.ToString(),
                            }
                    };
                }

                // At this point at most one distinct Alphaschein remains, so SingleOrDefault
                // yields it or null.
                var alpha = weMatche
                    .Select(m => m.Alphaschein)
                    .Distinct(AlphascheinPoco.KeyEqComparer)
                    .SingleOrDefault();


                if (alpha != null)
                {
                    // The Alphaschein is reloaded so its Typ and FreigegebenAm are checked against
                    // stored values.
                    alpha = _alphascheinDao.FindOneByKey(alpha, false);

                    if (alpha.Typ != AlphascheinTyp.Expected)
                    {
                        throw new WeMatchException("Der Alphaschein für diesen Wareneingang ist KEIN erwarteter Alphaschein und daher kann der WE nicht mehr verschoben werden.")
                        {
                            Data =
                            {
                                ["Wareneingang"] = we.ToString(),
                                ["Alphaschein"] = alpha.ToString(),
                            }
                        };
                    }

                    if (alpha.FreigegebenAm.HasValue)
                    {
                        throw new WeMatchException("Der erwartete Alphaschein für diesen Wareneingang wurde bereits freigegeben und daher kann dieser nicht mehr verschoben werden.")
                        {
                            Data =
                            {
                                ["Wareneingang"] = we.ToString(),
                                ["Alphaschein"] = alpha.ToString(),
                            }
                        };
                    }

                    // The matches are deleted before the Alphaschein they reference, then the
                    // Alphaschein is written back by delete and insert with the new RekoLieferant
                    // instead of by an update.
                    _alphascheinMatchDao.Delete(weMatche);
                    _alphascheinDao.Delete(alpha);
                    alpha.RekoLieferant = rekoLieferant;
                    _alphascheinDao.Insert(alpha);
                    
                    // Each match is pointed at the reinserted Alphaschein before the rows are
                    // inserted again.
                    foreach(var m in weMatche)
                    {
                        m.Alphaschein = alpha.CopyKeyOnly();
                    }
                    _alphascheinMatchDao.Insert(weMatche);
                }

                we.RekoLieferant = rekoLieferant;
                // The tree node supplies the RekoLieferantConfig that the value recalculation
                // below uses.
                _archiveTreeModel.RekoLiefNodes.TryGetValue(rekoLieferant, out ArchiveNodePoco? rekoLieferantNode);

                // Item2 holds the positions whose value was changed; they are written in one call,
                // and only when there are any.
                var updatedPks = _wareneingangService.UpdateWertBasedOnLieferant(we, rekoLieferantNode.RekoLieferantConfig).Item2;
                if (updatedPks.Any())
                {
                    _wareneingangPositionDao.Update(updatedPks);
                }

                _wareneingangDao.Update(we);
            }

            private bool PerformWareneingangspositionMatching()
            {
                bool didUpdate = false;

                // Each supplier key is replaced by its tree node when one exists and ordered by
                // SortIndexGlobal, so suppliers are processed in a fixed order.
                foreach (var lieferant in offeneWareneingangPositionenPerLieferantPerPzn.Keys
                        .Select(n => _archiveTreeModel.RekoLiefNodes.TryGetValue(n, out ArchiveNodePoco? rlNode) ? rlNode : n)
                        .OrderBy(n => n.SortIndexGlobal)
                        .ToList())
                {
                    using var loggingScope = _logger.BeginScope(lieferant);
                    try
                    {
                        // `_lieferant` is rebuilt per supplier; UpdateMatch,
                        // PersistUpdatedMatchings and HandleLastWeMatchForErwartetealphaRemoved
                        // all read and change it.
                        _lieferant = new(lieferant, this);

                        _logger.LogDebug("Führe matching von {0} Alphaschein-PZNs und {1} Wareneingangs-PZNs durch.", _lieferant.offeneAlphascheinPositionenPerPzn.Count, _lieferant.offeneWareneingangPositionenPerPzn.Count);

                        foreach (var kvp in _lieferant.offeneAlphascheinPositionenPerPzn)
                        {
                            // Only PZNs that have open positions on both sides run the matcher
                            // chain.
                            if (_lieferant.offeneWareneingangPositionenPerPzn.TryGetValue(kvp.Key, out var WeMatchesOfPzn))
                            // Logik: exakte PZN übereinstimmung und Check  Menge, Preis pro Stuck, Chron
                            {
                                // match based on menge
                                var mBMenge = new MatchPositionenBasedOnMenge(this, onlyExactMengeMatch: false);
                                // Each stage below receives the previous composed stage, so
                                // refNrWithMulti is the outermost object and the only one executed
                                // directly.
                                var mBMengeLimited = new MatchPositionenBasedOnMenge(this, onlyExactMengeMatch: true);
                                // match based on menge(limited) and menge(exact)
                                var mbMengeWithMulti = new MultiPassMatch(mBMengeLimited, mBMenge);
                                // match based on preis pro stuck
                                var mbAvgPrice = new MatchBasedAvgWertGrouping(this, mbMengeWithMulti);
                                //match based on mbMenge/mbMengeLimited and avgPrice
                                var avgPriceWithMulti = new MultiPassMatch(mbAvgPrice, mbMengeWithMulti);
                                // match based on charge/pzn
                                var mbCharge = new MatchBasedCharge(avgPriceWithMulti);
                                // match based on cahrge/pzn and avg Preis 
                                var mbChargeWithMulti = new MultiPassMatch(mbCharge, avgPriceWithMulti);
                                // match based on  date
                                var mbChron = new MatchBasedChron(mbChargeWithMulti);
                                // match based on date and charge
                                var mbChronWithMulti = new MultiPassMatch(mbChron, mbChargeWithMulti);
                                // match based on bestellnummer
                                var mbRefNr = new MatchBasedBestellRefNr(mbChronWithMulti);
                                // match based on bestellnummer and chron
                                var refNrWithMulti = new MultiPassMatch(mbRefNr, mbChronWithMulti);

                                // Both sides are handed over as one-element collection arrays;
                                // UpdateMatch removes used-up entries from every collection passed
                                // along.
                                refNrWithMulti.Execute(new ICollection<AlphascheinMatchPoco>[] { kvp.Value }, new ICollection<AlphascheinMatchPoco>[] { WeMatchesOfPzn });
                            }
                        }

                        // Updated matches are persisted before expected Alphascheine are created
                        // and matched for this supplier.
                        PersistUpdatedMatchings();
                        CreateErwarteteAlphascheineAndMatch();

                        // A supplier counts as updated if it changed expected matches or created
                        // or updated any match; the flag is ORed across suppliers.
                        didUpdate |= _lieferant.changedErwarteteMatches.Any() || _lieferant.createdMatches.Any() || _lieferant.updatedMatches.Any();
                    }
                    catch (Exception ex)
                    {
                        // The supplier is added to the exception data, and `throw;` keeps the
                        // original stack trace.
                        ex.Data["Lieferant"] = lieferant.ToString();
                        throw;
                    }
                }

                // `_lieferant` is cleared only after every supplier has been processed.
                _lieferant = default!;

                return didUpdate;
            }

            /// <summary>
            /// True when the Alphaschein date is the same day as the Wareneingang or up to seven
            /// days before it, comparing dates only: day 10 against day 17 passes, day 18 fails,
            /// and day 9 fails because the Wareneingang comes first.
            /// </summary>
            internal static bool CheckChronologie(DateTime alphascheindatum, DateTime wareneingangdatum) =>
                 alphascheindatum.Date <= wareneingangdatum.Date
                && alphascheindatum.Date.AddDays(7) >= wareneingangdatum.Date;

            // Currency round wird erst nach der Division durchgeführt da im Berlin Alphascheine Cent beträge beihaltet hat das bei der Division alles durcheinader bringt.
            internal decimal AlphaPosWertPerStk(AlphascheinMatchPoco alphaPosMatch) => alphaPosMatch.AlphascheinPosition.Menge == decimal.Zero ? alphaPosMatch.AlphascheinPosition.NettoWert : _currencyService.Round(alphaPosMatch.AlphascheinPosition.NettoWert / alphaPosMatch.AlphascheinPosition.Menge);
            /// <summary>
            /// A zero Menge returns the whole Wert; otherwise the per-piece value is rounded after
            /// the division, for example Wert 10.00 and Menge 4 give 2.50.
            /// </summary>
            internal decimal WePosWertPerStk(AlphascheinMatchPoco wePosMatch) => wePosMatch.WareneingangPosition.Menge == decimal.Zero ? wePosMatch.WareneingangPosition.Wert : _currencyService.Round(wePosMatch.WareneingangPosition.Wert / wePosMatch.WareneingangPosition.Menge);

            

            /// <summary>
            /// For example, aPos 5 and wPos 3 give a match of 3, leaving aPos at 2 and wPos at 0.
            /// </summary>
            internal void UpdateMatch(AlphascheinMatchPoco aPos, AlphascheinMatchPoco wPos, IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections, IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
            {
                // Ein Match wird entweder mit der Ursprünglichen Menge oder der Restmenge 
                UpdateMatch(Math.Min(aPos.Menge, wPos.Menge), aPos, wPos, alphaPositionsCollections, wePositionsCollections);
            }

            private void UpdateMatch(decimal menge, AlphascheinMatchPoco aPos, AlphascheinMatchPoco wPos, IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections, IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
            {
                // A zero quantity creates and changes nothing.
                if (menge == decimal.Zero)
                {
                    return;
                }

                // create new match 
                var newMatch = aPos.Copy();
                // The new row copies the Alphaschein side and takes only the WE position and the
                // matched quantity from the other side.
                newMatch.WareneingangPosition = wPos.WareneingangPosition;
                newMatch.Menge = menge;

                _alphascheinMatchDao.Insert(mlh.LogInsert(MethodName(), LineNumber(), newMatch));
                // Rows created here are counted in the didUpdate check of the supplier loop.
                _lieferant.createdMatches.Add(newMatch);

                // decrement amount on matches
                aPos.Menge -= menge;
                wPos.Menge -= menge;

                // clean up 
                // gehen sicher, dass die Referenz der richtigen position gelöscht wird und nicht nur entfernt. Diese wird für die Datenbank Arbeiten später  genutzt
                if (aPos.Menge == decimal.Zero)
                {
                    // Save Deletion of Alpha position Match
                    _alphascheinMatchDao.Delete(mlh.LogDelete(MethodName(), LineNumber(), aPos));
                    // Removal from updatedMatches keeps PersistUpdatedMatchings from inserting the
                    // deleted row again.
                    _lieferant.updatedMatches.Remove(mlh.RemoveMatchToUpdate(MethodName(), LineNumber(), aPos));

                    // remove position
                    _lieferant.offeneAlphascheinPositionen.Remove(aPos);
                    foreach (var collection in alphaPositionsCollections)
                    {
                        collection.Remove(aPos);
                    }
                }
                else
                {
                    // A partly used entry is written later by PersistUpdatedMatchings with its
                    // reduced Menge.
                    _lieferant.updatedMatches.Add(mlh.AddMatchToUpdate(MethodName(), LineNumber(), aPos));
                }

                if (wPos.Menge == decimal.Zero)
                {
                    // save deletion of Wareneingang position
                    _alphascheinMatchDao.Delete(mlh.LogDelete(MethodName(), LineNumber(), wPos));
                    _lieferant.updatedMatches.Remove(mlh.RemoveMatchToUpdate(MethodName(), LineNumber(), wPos));

                    _lieferant.offeneWareneingangPositionen.Remove(wPos);
                    foreach (var collection in wePositionsCollections)
                    {
                        collection.Remove(wPos);
                    }

                    // Only the Wareneingang side being used up can leave an expected Alphaschein
                    // without matches.
                    HandleLastWeMatchForErwartetealphaRemoved(wPos);
                }
                else
                {
                    _lieferant.updatedMatches.Add(mlh.AddMatchToUpdate(MethodName(), LineNumber(), wPos));
                }
            }

            /// <summary>
            /// Handles the case in which the specified Wareneingang position has been matched to an erwartete Alphaschein. If this match is the last one, then the corresponding Alphaschein will be deleted.
            /// </summary>
            /// <param name="weMatchPos"></param>
            private void HandleLastWeMatchForErwartetealphaRemoved(AlphascheinMatchPoco weMatchPos)
            {
                // Zunächst muss geklärt werden, ob der angegebene Wareneingang überhaupt einem erwarteten Alphaschein zugeordnet war. Wenn nicht, taucht der gleiche Alphaschein nämlich erneut hier auf.
                if (weMatchPos.Alphaschein != null)
                {
                    // Single throws unless exactly one open Alphaschein of the supplier has this
                    // key.
                    var offenerAlphaschein = _lieferant.offene.Where(a => a.EqualsKey(weMatchPos.Alphaschein)).Single();
                    if (offenerAlphaschein.Typ == AlphascheinTyp.Expected)
                    {
                        // The remaining match rows and the positions of this Alphaschein are read
                        // from storage to decide whether it is now empty.
                        var positions = _alphascheinMatchDao.FindByFKeyAlphaschein(offenerAlphaschein, false).ToList();
                        var alphaschein = _alphascheinPositionDao.FindByFKeyKopf(offenerAlphaschein, false).ToList();

                        // SingleOrDefault throws if more than one stored row has the same key as
                        // this match.
                        var entferungsKandidat = positions.SingleOrDefault(m => m.EqualsKey(weMatchPos));

                        if (!positions.Remove(entferungsKandidat) && weMatchPos.Menge != decimal.Zero)
                        {
                            _logger.LogError("Match {match} konnte nicht aus dem Alphaschein {alphaschein} entfernt werden da nicht vorhanden. Die Daten sind wahrscheinlich inkonsistent.",
                                weMatchPos.DataToString(),
                                offenerAlphaschein.DataToString());
                        }

                        // Es gibt entweder ein matching zur offenen Position oder es gehört zur Alphaschein-Position; wenn nicht handelt es sich um einen erledigten Algorithmus
                        if (!positions.Any() && !alphaschein.Any())
                        {

                            _lieferant.offene.Remove(offenerAlphaschein);

                            alphaService.ReQueueDocumentsForExpectedAlphaschein(offenerAlphaschein);
                            _alphascheinDao.Delete(offenerAlphaschein);
                        }
                    }
                }
            }

            private void PersistUpdatedMatchings()
            {
                // Only rows with a positive Menge are logged for the bulk rewrite.
                var matchesToCreate = _lieferant.updatedMatches.Where(m => m.Menge > decimal.Zero).ToList();

                mlh.LogBulkDelete(MethodName(), LineNumber(), matchesToCreate);
                mlh.LogBulkInsert(MethodName(), LineNumber(), matchesToCreate);

                // Each updated row is written by deleting and inserting it; rows with zero or
                // negative Menge are skipped with a warning.
                foreach (var match in _lieferant.updatedMatches)
                {
                    if (match.Menge <= decimal.Zero)
                    {
                        _logger.LogWarning("Die Menge des Matches {0} ist kleiner gleich 0, aber er befindet sicht in updatedMatches.", match.DataToString());
                        continue;
                    }

                    _alphascheinMatchDao.Delete(match);
                    _alphascheinMatchDao.Insert(match);
                }
            }
        }
    }
}
