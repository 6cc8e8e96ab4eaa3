/*
 * Moves a quantity of goods-receipt matches from one Alphaschein position (von) to another
 * position (nach), or to an expected Alphaschein when nach is null. It gathers the matches on both
 * sides, including head-level matches reached through the expected goods-receipt positions, and
 * turns each into delete and insert lists, splitting matches whose quantity is only partly moved.
 * In preview mode nothing is written and display rows showing the target state are returned.
 * Otherwise equal matches are merged and the changes are written in one serializable transaction,
 * which is rolled back on any exception.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Logging;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl.AlphascheinServiceDetail;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using JALRINIX.Common.Model;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AlphascheinService : IAlphascheinService
    {
        #region Matching

        /// <summary>
        /// Returns display rows only when preview is true and null after a committed move. menge is
        /// the quantity taken from von's matches; createPosBelow marks the moved matches with
        /// DisplayBelow so they appear as separate rows below nach instead of being counted into
        /// it.
        /// </summary>
        public List<AlphascheinPositionPoco> VerschiebeWareneingang(AlphascheinPositionPoco von, AlphascheinPositionPoco nach, int menge, bool createPosBelow, bool preview = false)
        {
            // A null nach is allowed and sends the goods receipt to an expected Alphaschein; a
            // non-null nach must already have a database Id.
            if (nach?.Id == 0)
                throw new ArgumentException("Ziel (nach) muss in DB persistiert sein.");

            try
            {
                // Preview reads the same data but never opens a transaction, which is why the
                // catch block only rolls back outside preview.
                if (!preview)
                    _txManager.BeginTransaction(IsolationLevel.Serializable);

                // Keeps only matches of the same kind as von: the DisplayBelow bit of the match
                // must agree with whether von is a DisplayBelow row. For a DisplayBelow row the
                // goods-receipt PZN must also equal von.PZN, so a match with no goods-receipt
                // position passes only when von.PZN is null.
                var matchesVon = _alphascheinMatchDao.FindByFKeyAlphascheinPosition(von, true)
                    .Where(m => (m.Art & AlphascheinMatchArt.DisplayBelow) != 0 == (von.MatchTyp == AlphascheinPositionMatchTyp.DisplayBelow))
                    .Where(m => von.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow || m.WareneingangPosition?.PZN == von.PZN)
                    // am Ende muss die Menge gelegt werden die draufsteht (zumindestens wenn create below nicht gesetzt ist)
                    .ToList();
                var matchesNach = nach != null ? _alphascheinMatchDao.FindByFKeyAlphascheinPosition(nach).ToList() : new List<AlphascheinMatchPoco>();

                // Auch bei den Matchings die über die erwartete Alphascheinposition gehen die Matchings benutzen können
                // wichtig: es wird keine Menge mehr vom Ziel subtrahiert, da sonst kann es zu negativen Mengen kommen
                List<AlphascheinMatchPoco> ueberWePositionenVon = new List<AlphascheinMatchPoco>();
                // Resolves von to its entry in the eagerly loaded head: a persisted von by key,
                // ignoring DisplayBelow rows, an unsaved one by PZN, Typ, Charge and expected
                // goods-receipt id. Single throws if no entry or several entries fit.
                var erwartetVon = von.Id != 0 ? FindByPkEager(von.Kopf).AlphascheinPositionen.Single(x => x.EqualsKey(von) && x.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow) : FindByPkEager(von.Kopf).AlphascheinPositionen.Single(m => m.Id == 0 && m.PZN == von.PZN && m.Typ == von.Typ && m.Charge == von.Charge && m.ErwarteteAlphaPosWepId == von.ErwarteteAlphaPosWepId);

                if (erwartetVon.ErwarteteAlphaPosWepId != 0)
                {
                    // Collects head-level matches (no position set, same head as von) on the
                    // goods-receipt position that von is expected to receive, so they can also
                    // supply the quantity being moved.
                    ueberWePositionenVon.AddRange(_alphascheinMatchDao.FindByFKeyWareneingangPosition(new WareneingangPositionPoco{ Id = erwartetVon.ErwarteteAlphaPosWepId }, true).Where(m => m.AlphascheinPosition == null && m.Alphaschein.EqualsKey(von.Kopf)));
                }

                // Overdeliveries of von add their own expected goods-receipt positions; only those
                // with a non-zero id are queried.
                if (erwartetVon.Ueberlieferungen != null)
                    foreach (var ap in erwartetVon.Ueberlieferungen.Where(ap => ap.ErwarteteAlphaPosWepId != 0))
                    {
                        ueberWePositionenVon.AddRange(_alphascheinMatchDao.FindByFKeyWareneingangPosition(new WareneingangPositionPoco{ Id = ap.ErwarteteAlphaPosWepId }, true).Where(m => m.AlphascheinPosition == null && m.Alphaschein.EqualsKey(von.Kopf)));
                    }

                List<AlphascheinMatchPoco> ueberWePositionenNach = new List<AlphascheinMatchPoco>();

                if (nach != null)
                {
                    var erwartetNach = FindByPkEager(nach.Kopf);
                    // Only the overdeliveries of the target are searched, not the target's own
                    // expected goods-receipt position.
                    var posNach = nach.Id != 0 ? erwartetNach.AlphascheinPositionen.Single(x => x.EqualsKey(nach) && x.MatchTyp != AlphascheinPositionMatchTyp.DisplayBelow) : throw new Exception("WE-verschieben darf nur Alphascheinpositionen als Ziel haben.");
                    foreach (var ap in (posNach.Ueberlieferungen ?? new List<AlphascheinPositionPoco>()).Where(ap => ap.ErwarteteAlphaPosWepId != 0))
                    {
                        ueberWePositionenNach.AddRange(_alphascheinMatchDao.FindByFKeyWareneingangPosition(new WareneingangPositionPoco{ Id = ap.ErwarteteAlphaPosWepId }, true).Where(m => m.AlphascheinPosition == null && m.Alphaschein.EqualsKey(nach.Kopf)));
                    }
                }

                // fuer den FIFO Fall
                var toDelete = new List<AlphascheinMatchPoco>();
                // toInsert holds every match to write; toInsertBelow holds only the newly created
                // target matches and feeds the preview rows.
                var toInsert = new List<AlphascheinMatchPoco>();
                var toInsertBelow = new List<AlphascheinMatchPoco>();

                int rest = menge;
                // Quantity matched on von beyond von's own Menge, never negative. Example: matches
                // of 10 and 5 on a position with Menge 12 give 3.
                int overMatchedEsRest = Math.Max(matchesVon.Sum(m => (int)m.Menge) - (int)von.Menge, 0);
                // The helper records each planned insert and delete together with a method name
                // and line tag for logging and the final error check.
                var matchLogHelper = new MatchLogHelper(_logger, _alphascheinMatchDao, _einstellungenService);
                foreach (var match in ueberWePositionenVon)
                {
                    // Head-level matches are used first, before von's own matches, until rest
                    // reaches zero.
                    if (rest > 0)
                    {
                        // Example: rest 7 and a match of 10 create a target match of 7, keep a
                        // remainder of 3 and set rest to 0.
                        int toMatchNach = Math.Min((int)match.Menge, rest);
                        var newMatchNachPos = new AlphascheinMatchPoco();
                        newMatchNachPos.Art = createPosBelow ? AlphascheinMatchArt.DisplayBelow | AlphascheinMatchArt.ManuallyMatched : AlphascheinMatchArt.ManuallyMatched;
                        newMatchNachPos.AlphascheinPosition = nach;
                        newMatchNachPos.WareneingangPosition = match.WareneingangPosition;
                        newMatchNachPos.Menge = toMatchNach;

                        toInsertBelow.Add(newMatchNachPos);
                        toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1616), newMatchNachPos));

                        // The unmoved part is re-inserted as a new row with Id 0, since the
                        // original row is always deleted below.
                        if (match.Menge > toMatchNach)
                        {
                            var otherPartOfSplittedMatch = match.Copy();
                            otherPartOfSplittedMatch.Id = 0;
                            otherPartOfSplittedMatch.Menge -= toMatchNach;
                            otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;
                            // For a persisted von the remainder leaves the head and is bound to
                            // von's position.
                            if (von.Id != 0)
                            {
                                otherPartOfSplittedMatch.Alphaschein = null;
                                otherPartOfSplittedMatch.AlphascheinPosition = von;
                            }

                            toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1631), otherPartOfSplittedMatch));
                        }

                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1634), match));
                        rest -= toMatchNach;
                    }
                    else
                    {
                        // Once rest is used up the match is still replaced by a copy flagged
                        // ManuallyMatched and, for a persisted von, bound to von.
                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1639), match));
                        var newMatchVonPos = match.Copy();
                        newMatchVonPos.Id = 0;
                        newMatchVonPos.Art = newMatchVonPos.Art | AlphascheinMatchArt.ManuallyMatched;
                        if (von.Id != 0)
                        {
                            newMatchVonPos.Alphaschein = null;
                            newMatchVonPos.AlphascheinPosition = von;
                        }

                        toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1648), newMatchVonPos));
                    }
                }

                foreach (var match in matchesVon)
                {
                    // Matches without a goods-receipt position carry no goods to move and always
                    // fall to the else branch.
                    if (rest > 0 && match.WareneingangPosition != null)
                    {
                        int toMatchNach = Math.Min((int)match.Menge, rest);
                        var newMatchNachPos = new AlphascheinMatchPoco();
                        newMatchNachPos.Art = createPosBelow?AlphascheinMatchArt.DisplayBelow | AlphascheinMatchArt.ManuallyMatched: AlphascheinMatchArt.ManuallyMatched;
                        newMatchNachPos.AlphascheinPosition = nach;
                        newMatchNachPos.WareneingangPosition = match.WareneingangPosition;
                        newMatchNachPos.Menge = toMatchNach;

                        toInsertBelow.Add(newMatchNachPos);
                        toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1665), newMatchNachPos));

                        // merken aber schon am Quell-Kopf matchen da es sonst zum Verschwinden bzw zu einer negativen Menge kommt
                        int toMatchVon = Math.Min(overMatchedEsRest, toMatchNach);
                        // Moved quantity not covered by the over-matched surplus is kept on von as
                        // a match without goods-receipt position. Example: surplus 3 and
                        // toMatchNach 5 give toMatchVon 3, a placeholder of 2, and a surplus of 0
                        // for later matches.
                        if (toMatchNach > toMatchVon)
                        {
                            var otherPartOfSplittedMatch = match.Copy();
                            otherPartOfSplittedMatch.Id = 0;
                            otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;
                            otherPartOfSplittedMatch.WareneingangPosition = null;
                            otherPartOfSplittedMatch.Menge = toMatchNach - toMatchVon;

                            toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1676), otherPartOfSplittedMatch));
                        }

                        overMatchedEsRest -= toMatchVon;

                        // Unlike the head-level loop, this remainder keeps the match's own
                        // position, which is von.
                        if (match.Menge > toMatchNach)
                        {
                            var otherPartOfSplittedMatch = match.Copy();
                            otherPartOfSplittedMatch.Id = 0;
                            otherPartOfSplittedMatch.Menge -= toMatchNach;
                            otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;

                            toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1687), otherPartOfSplittedMatch));
                        }

                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1690), match));
                        rest -= toMatchNach;
                    }
                    else
                    {
                        // noch nicht gematchter Rest der von muss auf am Quell-Kopf gematched werden.
                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1695), match));
                        // Unmoved matches are deleted and re-inserted as copies flagged
                        // ManuallyMatched, so every match of von ends up with that flag.
                        var newMatchVonPos = match.Copy();
                        newMatchVonPos.Id = 0;
                        newMatchVonPos.Art |= AlphascheinMatchArt.ManuallyMatched;
                        toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1699), newMatchVonPos));
                    }
                }

                // Throws if von's matches held less than menge; a negative menge also ends here
                // because no branch then lowers rest.
                if (rest != 0)
                    throw new InvalidOperationException("Die gewünschte Menge konnte nicht aus der Alphascheinposition gelöst werden.");
                // Warenausgänge

                if (nach != null && !von.EqualsKey(nach))
                {
                    // When nach is a different position, its placeholder matches without
                    // goods-receipt position are reduced by the moved quantity; with
                    // createPosBelow nothing is reduced because the moved matches stay below nach.
                    rest = createPosBelow ? 0 : menge;
                    foreach (var match in matchesNach)
                    {
                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1713), match));
                        // Every target match is deleted; placeholders are consumed in order until
                        // rest is zero, and all other matches come back as ManuallyMatched copies.
                        if (rest > 0 && match.WareneingangPosition == null)
                        {
                            var eq = Math.Min((int)match.Menge, rest);
                            rest -= eq;

                            // Example: a placeholder of 8 and rest 5 leave a re-inserted
                            // placeholder of 3 and rest 0; a placeholder of 5 is removed entirely.
                            if ((decimal)eq != match.Menge)
                            {
                                var otherPartOfSplittedMatch = match.Copy();
                                otherPartOfSplittedMatch.Id = 0;
                                otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;
                                otherPartOfSplittedMatch.Menge -= eq;
                                toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1726), otherPartOfSplittedMatch));
                            }
                        }
                        else
                        {
                            var otherPartOfSplittedMatch = match.Copy();
                            otherPartOfSplittedMatch.Id = 0;
                            otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;
                            toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1734), otherPartOfSplittedMatch));
                        }
                    }

                    // Head-level matches of the target's overdeliveries are rebound from the head
                    // to nach itself.
                    foreach (var match in ueberWePositionenNach)
                    {
                        var otherPartOfSplittedMatch = match.Copy();
                        otherPartOfSplittedMatch.Id = 0;
                        otherPartOfSplittedMatch.Art |= AlphascheinMatchArt.ManuallyMatched;
                        otherPartOfSplittedMatch.Alphaschein = null;
                        otherPartOfSplittedMatch.AlphascheinPosition = nach;
                        toInsert.Add(matchLogHelper.AddMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1745), otherPartOfSplittedMatch));

                        toDelete.Add(matchLogHelper.AddMatchToDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1746), match));
                    }
                }

                // Preview builds display rows from toInsertBelow only and returns before anything
                // is deleted, inserted or committed.
                if (preview)
                {
                    var items = new List<AlphascheinPositionPoco> (toInsertBelow.Count);
                    foreach (var match in toInsertBelow)
                    {
                        // Reloads each goods-receipt position and its head so the rows below can
                        // show name, document number and supplier.
                        var wE = _wareneingangPositionDao.FindOneByKey(match.WareneingangPosition); // Refesh des Wareneingangsdaten 
                        var wEKopf = _wareneingangDao.FindOneByKey(wE.Kopf);
                        match.WareneingangPosition = wE;
                        wE.Kopf = wEKopf;
                    }

                    // Every entry in toInsertBelow was given nach as its position, so this loop
                    // yields a single group, keyed null when the move goes to an expected
                    // Alphaschein, and no rows when nothing was moved.
                    foreach (var matchGroupByErwarteterAlphaschein in toInsertBelow.GroupBy(m => m.AlphascheinPosition))
                    {
                        if (matchGroupByErwarteterAlphaschein.Key == null)
                        {
                            // Wenn wir zu einem erwarteten Alphaschein springen, dann unser Matches_Menge etwas ungenau:
                            // matchGroupByAlphascheinPosition wird hier unsere Strukur anzeigen, wie er im Alphaschein sein sollte, aber nicht das wie er im Alphaschein ist.
                            // D.h. wir zeigen hier nicht die Menge, die wirklich am erwarteten Alphaschein gesetzt ist, sondern die Menge, die wir auf ihmn setzen
                            // Deswegen nehmen wir hier auch immer die Menge unsere Wareneingangsposition.
                            // Problem: wenn wir dann z.B. an ein Ziel in eine Alphascheinseite springen, dann wird der DataProvider nur in die Alphascheinposition schauen und die All-Matches
                            // nicht behutsam auf die nach und ap, die over-matchted und under-matchted sind auflösen, sondern explizite Paare finden, den dieses wird bei der Unschärfe der Matches oftmals
                            // nicht möglich sein. Wenn man die Werte am Ende merkwürdig findet und sowas wie überdeckt <Some value> in den Ersparnissen auftaucht, dann werden eigentlich die Werte in den Matched jederzeit
                            // stimmen, diese im Alpha + alle über gültigen Matches aufgelöst werden.
                            foreach (var eMatchGroupByWePosition in matchGroupByErwarteterAlphaschein.GroupBy(m => m.WareneingangPosition, WareneingangPositionPoco.KeyEqComparer))
                            {
                                var matches_menge = eMatchGroupByWePosition.Sum(m => m.Menge);
                                // Value is the unit price of the goods receipt times the matched
                                // quantity, 0 when Wert is not positive. Example: Wert 20, Menge
                                // 10 and a match of 4 give 8.
                                var matches_wert = eMatchGroupByWePosition.Sum(m => m.WareneingangPosition.Wert > 0 ? m.WareneingangPosition.Wert / m.WareneingangPosition.Menge * m.Menge : 0);

                                // One row per goods-receipt position under a display-only head
                                // with Id -1 typed Expected, filled from the goods-receipt head.
                                items.Add(new AlphascheinPositionPoco
                                {
                                    Bezeichnung = eMatchGroupByWePosition.Key.Bezeichnung,
                                    PosNrAnzeige = "",
                                    Menge = 0,
                                    NettoWert = 0,
                                    Matches_Menge = matches_menge,
                                    Matches_Wert = matches_wert,
                                    Kopf = new AlphascheinPoco
                                    {
                                        Id = -1,
                                        Pos = 1,
                                        Menge = 0,
                                        Wert = 0,
                                        Matches_Menge = matches_menge,
                                        Matches_Wert = matches_wert,
                                        Belegnummer = eMatchGroupByWePosition.Key.Kopf.Vorgangsnummer,
                                        Belegdatum =  eMatchGroupByWePosition.Key.Kopf.WawiBearbeitetAm,
                                        Typ = AlphascheinTyp.Expected,
                                        Auftragsnummer = eMatchGroupByWePosition.Key.Kopf.Auftragsnummer,
                                        LieferantenName = eMatchGroupByWePosition.Key.Kopf.LieferantenName,
                                    },
                                });
                            }

                            continue;
                        }

                        var matches_menge2 = matchGroupByErwarteterAlphaschein.Sum(m => m.Menge);
                        var matches_wert2 = matchGroupByErwarteterAlphaschein.Sum(m => m.WareneingangPosition.Wert > 0 ? m.WareneingangPosition.Wert / m.WareneingangPosition.Menge * m.Menge : 0);


                        // Kopie um referenzproblem bei copy zu umgehen
                        AlphascheinPoco alphascheinPocoCopy = _alphascheinDao.FindEager(nach.Kopf, (l, a) => null);
                        // The target head is loaded again so the preview changes its matched
                        // totals on a separate object; savings are cleared on this copy.
                        alphascheinPocoCopy.Ersparnisse = null;
                        alphascheinPocoCopy.ErsparnisseNR = null;

                        // hier ist ein workaround in der UI nötig
                        if (von.Kopf.EqualsKey(nach.Kopf) && von.Zuschlaege != null)
                        {
                            foreach (var zuschlag in von.Zuschlaege)
                            {
                                // When von is emptied completely (its matched quantity equals
                                // menge) within the same head, its matched surcharges no longer
                                // count towards the head's matched value.
                                if (zuschlag.IsMatched && von.Matches_Menge - menge == 0)
                                {
                                    alphascheinPocoCopy.Matches_Wert -= zuschlag.NettoWert;
                                }
                            }
                        }

                        // With createPosBelow the preview shows the target position followed by
                        // one new row per PZN of the moved goods.
                        if (createPosBelow)
                        {
                            var zielPosition = nach.Copy();
                            zielPosition.Kopf = alphascheinPocoCopy;

                            // On a move onto the same position with equal PZN and MatchTyp, the
                            // moved totals are subtracted from the target so they are not counted
                            // on it and again in the rows below.
                            if (von.EqualsKey(nach) && von.PZN == nach.PZN && von.MatchTyp == nach.MatchTyp)
                            {
                                zielPosition.Matches_Menge -= matches_menge2;
                                zielPosition.Matches_Wert = (zielPosition.Matches_Wert ?? 0) - matches_wert2;
                            }

                            items.Add(zielPosition);

                            // Name and totals of each row come from the first and from all matches
                            // sharing a goods-receipt PZN.
                            foreach (var eMatchGroupByPZN in matchGroupByErwarteterAlphaschein.GroupBy(m => m.WareneingangPosition.PZN))
                            {
                                var matches_menge_new = eMatchGroupByPZN.Sum(m => m.Menge);
                                var matches_wert_new = eMatchGroupByPZN.Sum(m => m.WareneingangPosition.Wert > 0 ? m.WareneingangPosition.Wert / m.WareneingangPosition.Menge * m.Menge : 0);
                                var newAlphaschein = new AlphascheinPositionPoco
                                {
                                    Bezeichnung = eMatchGroupByPZN.First().WareneingangPosition.Bezeichnung,
                                    PosNrAnzeige = "",
                                    Menge = 0,
                                    NettoWert = 0,
                                    Matches_Menge = matches_menge_new,
                                    Matches_Wert = matches_wert_new,
                                    Kopf = nach.Kopf, // wichtig: diese verwenden und nicht die AlphascheinPosition.Kopf wegen Referenzthings in der NavigationObject get das sonst anders aussieht
                                };
                                // All rows, the target row included, share this one head copy, so
                                // the increments below add up across every PZN group.
                                newAlphaschein.Kopf = alphascheinPocoCopy;

                                if (!(von.Kopf.EqualsKey(nach.Kopf) && von.PZN == nach.PZN && von.MatchTyp == nach.MatchTyp)) // ansonsten matching auf sich selbst was bei z.B. einen Zuschlag zu Problemen führt.
                                {
                                    newAlphaschein.Kopf.Matches_Menge += matches_menge_new;
                                    newAlphaschein.Kopf.Matches_Wert = (newAlphaschein.Kopf.Matches_Wert ?? 0) + matches_wert_new;
                                }

                                items.Add(newAlphaschein);
                            }

                            continue;
                        }
                        // Without createPosBelow the moved totals are added straight onto a deep
                        // copy of the target.
                        var alphascheinPos = nach.CopyDeep();

                        if (!(von.EqualsKey(nach) && von.PZN == nach.PZN && von.MatchTyp == nach.MatchTyp)) // ansonsten matching auf sich selbst was bei z.B. einen Zuschlag zu Problemen führt.
                        {
                            alphascheinPos.Matches_Menge += matches_menge2;
                            alphascheinPos.Matches_Wert = (alphascheinPos.Matches_Wert ?? 0) + matches_wert2;

                            if (alphascheinPos.Zuschlaege != null)
                            {
                                // noch matchen
                                foreach (var zuschlag in alphascheinPos.Zuschlaege)
                                {
                                    // Surcharges of the target not yet matched are shown as
                                    // matched, and their net value is added to the head copy.
                                    if (!zuschlag.IsMatched)
                                    {
                                        zuschlag.IsMatched = true;
                                        alphascheinPocoCopy.Matches_Wert += zuschlag.NettoWert;
                                    }
                                }
                            }
                        }

                        alphascheinPos.Kopf = alphascheinPocoCopy;

                        // The head total only grows when the goods leave a different head; within
                        // one head the quantity only changes position.
                        if (!von.Kopf.EqualsKey(nach.Kopf))
                        {
                            alphascheinPos.Kopf.Matches_Menge += matches_menge2;
                            alphascheinPos.Kopf.Matches_Wert = (alphascheinPos.Kopf.Matches_Wert ?? 0) + matches_wert2;
                        }

                        items.Add(alphascheinPos);
                    }

                    // Empty when toInsertBelow is empty, that is when menge was 0.
                    return items;
                }

                // gleichartige Matches zusammenfassen
                var (mitPosition, ohnePosition) = toInsert.SplitBy(m => m.AlphascheinPosition != null);
                var ohnePositionGruppen = new List<IEnumerable<AlphascheinMatchPoco>>();
                ohnePositionGruppen.AddRange(ohnePosition.GroupBy(m => m.Alphaschein != null));
                foreach (var grpByPosition in ohnePositionGruppen.Concat(mitPosition.GroupBy(m => m.AlphascheinPosition, AlphascheinPositionPoco.KeyEqComparer)).ToList())
                {
                    foreach (var grpByWePosition in grpByPosition.GroupBy(m => m.WareneingangPosition, WareneingangPositionPoco.NullKeyEqComparer).ToList())
                    {
                        foreach (var grpByArt in grpByWePosition.GroupBy(m => m.Art & AlphascheinMatchArt.DisplayBelow).ToList())
                        {
                            // Example: two matches of 3 and 2 in one group leave the first with 5,
                            // and the second is dropped from toInsert.
                            if (grpByArt.Skip(1).Any())
                            {
                                var add = grpByArt.First();
                                foreach (var toMerge in grpByArt.Skip(1))
                                {
                                    add.Menge += toMerge.Menge;
                                    toInsert.Remove(matchLogHelper.RemoveMatchToInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1907), toMerge));
                                }
                            }
                        }
                    }
                }

                var deletedAlphascheinPositions = new List<AlphascheinPositionPoco>();

                // Moving to no position means the goods go to an expected Alphaschein;
                // goods-receipt positions are reloaded with their heads first.
                if (nach == null)
                {
                    foreach (var match in toInsert.Where(m => m.WareneingangPosition != null))
                    {
                        var wE = _wareneingangPositionDao.FindOneByKey(match.WareneingangPosition);
                        var wEKopf = _wareneingangDao.FindOneByKey(wE.Kopf);
                        match.WareneingangPosition = wE;
                        wE.Kopf = wEKopf;
                    }

                    // erwarteten Alphaschein erstellen oder im DAO finden
                    var ohneAlphaschein = toInsert.Where(m => m.Alphaschein == null && m.AlphascheinPosition == null).ToList();
                    // Only matches with neither head nor position are passed on; the loop below
                    // compares each one's Alphaschein with existing matches.
                    CreateOrFindErwartetenAlphascheinFor(ohneAlphaschein, null);

                    foreach (var match in ohneAlphaschein)
                    {
                        // Finds existing matches of the same goods-receipt position on that
                        // expected head, bound either to the head or to one of its positions.
                        var alleDieAmAlphaMatchedErwartetenWEPosHaben = _alphascheinMatchDao.FindByFKeyWareneingangPosition(match.WareneingangPosition, true).Where(m => match.Alphaschein.EqualsKey(m.Alphaschein) || match.Alphaschein.EqualsKey(m.AlphascheinPosition?.Kopf)).ToList();
                        if (alleDieAmAlphaMatchedErwartetenWEPosHaben.Count > 1)
                            throw new WeMatchException("Bei einem erwartetem Alphaschein Kopf gab es für eine Wareneingangsposition mehr als ein Matching, was niemals passieren dürfte.") { Data = { { "Wareneingang", match.WareneingangPosition.Kopf.ToString() }, { "Alphaschein", match.Alphaschein.ToString() } } };

                        // An existing match is replaced: the new match takes its position and adds
                        // its quantity. Example: new 4 plus existing 6 insert one match of 10.
                        if (alleDieAmAlphaMatchedErwartetenWEPosHaben.Count == 1)
                        {
                            var existingMatch = alleDieAmAlphaMatchedErwartetenWEPosHaben.Single();
                            toDelete.Add(existingMatch);
                            if (existingMatch.AlphascheinPosition?.FreigegebenAm != null)
                                deletedAlphascheinPositions.Add(existingMatch.AlphascheinPosition);
                            match.AlphascheinPosition = existingMatch.AlphascheinPosition;
                            match.Menge += existingMatch.Menge;
                        }
                    }
                }

                // All deletions are written before all insertions, both passing through the
                // helper's bulk logging.
                _alphascheinMatchDao.Delete(matchLogHelper.LogBulkDelete(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1969), toDelete));
                _alphascheinMatchDao.Insert(matchLogHelper.LogBulkInsert(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1970), toInsert));

                if (deletedAlphascheinPositions.Any())
                {
                    _logger.LogInformation("Die nachfolgenden Alphascheinpositionen müssen am Ziel fürs WE-Verschieben aufgehoben werden. {alphaPos}", string.Join(", ", deletedAlphascheinPositions.Select(ap => ap.DataToString())));
                    // Z.B. wenn ein Alphaschein für freigegeben markiert wurde, dann müssen wir diesen wieder Aufmachen zum Verschieben
                    //      der hier aufgelösten Matches.
                    foreach (var grpByAlpaschein in deletedAlphascheinPositions.GroupBy(ap => ap.Kopf, AlphascheinPoco.KeyEqComparer))
                    {
                        // Positions are grouped by head key so UpdateFreigabe runs once per head
                        // with all of its affected positions.
                        var alphascheinPositions = grpByAlpaschein;
                        UpdateFreigabe(alphascheinPositions, null, null);
                    }
                }

                // Erwarteter Alphaschein löschen
                von.Kopf = _alphascheinDao.FindOneByKey(von.Kopf);// wegen NullReferenceExceptions
                // The head is reloaded from the database before its type is read.
                if (von.Kopf.Typ == AlphascheinTyp.Expected)
                {
                    var hasMatchesOnKopf = _alphascheinMatchDao.FindByFKeyAlphaschein(von.Kopf).Any();
                    if (!_alphascheinPositionDao.FindByFKeyKopf(von.Kopf).Any() && !hasMatchesOnKopf)
                    {
                        // An expected head left with no positions and no head-level matches has
                        // its documents requeued before the head itself is deleted.
                        ReQueueDocumentsForExpectedAlphaschein(von.Kopf);
                        _alphascheinDao.Delete(von.Kopf);
                    }
                }
                    

                // Runs after all writes but before commit, so an exception here reaches the catch
                // block and rolls the transaction back.
                matchLogHelper.CheckMatchError(MethodName(nameof(VerschiebeWareneingang)), LineNumber(1994));

                _txManager.CommitTransaction();
                return null;
            }
            catch(Exception e)
            {
                // Rollback only happens outside preview because preview never begins a
                // transaction; the exception is rethrown unchanged.
                if (!preview)
                {
                    _logger.LogWarning(e, "Machting-Transaktion wird zurückgenommen da es während des Matchings einen Fehler gab.");
                    _txManager.RollbackTransaction();
                }
                throw;
            }
        }
        #endregion
    }
}
