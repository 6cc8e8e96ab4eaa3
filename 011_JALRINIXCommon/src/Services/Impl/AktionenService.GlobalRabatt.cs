/*
 * These methods adjust discount figures in a TempModel after orders are processed.
 * DetermineGlobalRabatt applies overlap rules to each order's contract discounts and writes
 * RabattGlobal, fill-up deductions and corrections onto the discount objects. It then recomputes
 * each contract position's planned discount from those objects and sums positions into their
 * Mischgruppen. DetermineWarningsFor rebuilds warning flags per position and copies non-empty
 * warnings to the Mischgruppe. SetFreigabeDurch records an approver per position and derives one
 * for each affected Mischgruppe. All three read values with rabattModel.Get, replace them through
 * Set calls, and store them with Update, so later steps see earlier updates.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using QUAVABEX.Collections;
using System;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        /// <summary>
        /// Three phases run in order: overlap rules on each order's discount objects, position
        /// totals built from those objects, then Mischgruppe totals built from the positions just
        /// updated. Reordering them would make a later phase read stale values. A null set returns
        /// before any phase runs, so no position or Mischgruppe is recomputed.
        /// </summary>
        private void DetermineGlobalRabatt(AktionsModel aktionsModel, TempModel rabattModel, HashSet<AktionenAuftragPoco> auftraegeProcessed)
        {
            if (auftraegeProcessed == null)
            {
                return;
            }

            foreach (var auftrag in auftraegeProcessed)
            {
                // Orders without an entry in Auftrag2AuftragRabatte are logged and skipped, and
                // their discounts keep their earlier values.
                if (!rabattModel.Auftrag2AuftragRabatte.TryGetValue(auftrag, out ImmutableList<AktionenAuftragRabattPoco> rabattList))
                {
                    _logger.LogWarning($"DetermineGlobalRabatt hat für einen Auftrag keine Zuordnungen im Modell gefunden: Id: {auftrag.Id}");
                    continue;
                }

                foreach (var rabatt in rabattList)
                {
                    // Each discount starts again from its calculated value with deduction and
                    // correction cleared, so running the rules twice on one order does not
                    // accumulate.
                    rabatt.RabattGlobal = rabatt.RabattCalc;
                    rabatt.RabattFillupAbzug = 0m;
                    rabatt.RabattBisherKorrektur = 0m;
                    // With a non-negative RabattGlobal, BereitsAusbezahlt is raised so their sum
                    // is not negative: Global 5 with Ausbezahlt -8 sums to -3, so Ausbezahlt
                    // becomes -5. A null or negative RabattGlobal fails the >= test, because
                    // lifted comparisons with null are false, and Ausbezahlt is set to 0.
                    if (rabatt.RabattGlobal >= 0)
                    {
                        if (rabatt.RabattGlobal + rabatt.RabattBereitsAusbezahlt < 0)
                        {
                            rabatt.RabattBereitsAusbezahlt = -(rabatt.RabattGlobal.Value);
                        }
                    }
                    else
                    {
                        rabatt.RabattBereitsAusbezahlt = 0m;
                    }
                }

                // Overlap rules run only for a non-negative Menge; for a negative Menge only the
                // reset above applies.
                if (auftrag.Menge >= 0)
                {
                    // Sofortrabatt contracts are left out here and handled separately below. Of
                    // the SplitBy result, only the second part is used and the first is discarded.
                    var (_, rabatteOhneAddOn) = rabattList
                        .Where(k => !(k.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt))
                        .SplitBy(k => k.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.AddOn);

                    var rabatte = rabatteOhneAddOn;
                    ICollection<AktionenAuftragRabattPoco> rabatteFillUpList = null;

                    // SingleOrDefault throws if more than one of these discounts is OnlyThis. An
                    // OnlyThis discount wins outright. Fill-up handling is then skipped because
                    // rabatteFillUpList stays null, and rabatte still holds the FillUp and BestOf
                    // entries, which the loop below zeroes.
                    var onlyThis = rabatte?
                        .SingleOrDefault(z => z.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.OnlyThis);
                    AktionenAuftragRabattPoco rabattMax;
                    if (onlyThis != null)
                    {
                        rabattMax = onlyThis;
                    }
                    else
                    {
                        var (rabatteFillUp, rabatteOhneFillUp)
                            = rabatte
                                .SplitBy(k => k.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.FillUp);

                        rabatteFillUpList = rabatteFillUp;
                        rabatte = rabatteOhneFillUp;

                        // Without OnlyThis, FillUp discounts are set aside and rabattMax is chosen
                        // among BestOf entries by RabattGlobal, with null counted as 0. If no
                        // discount is chosen, nothing is zeroed and the fill-up keeps its value.
                        rabattMax = rabatte?
                            .Where(z => z.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.BestOf)
                            .OrderByDescending(z => z.RabattBisher)
                            .ArgMaxOrDefault(z => z.RabattGlobal.GetValueOrDefault());
                    }

                    // SingleOrDefault throws if two FillUp discounts are present.
                    var rabattFillupMax = rabatteFillUpList?.SingleOrDefault();

                    if (rabattFillupMax != null)
                    {
                        // Korrektur was reset to 0 above, so this sets it to the amount already
                        // paid.
                        rabattFillupMax.RabattBisherKorrektur += rabattFillupMax.RabattBereitsAusbezahlt;
                    }

                    if (rabattMax != null)
                    {
                        if (rabattFillupMax != null)
                        {
                            // The fill-up counts only beyond the best regular discount. For
                            // example, a fill-up of 10 against a maximum of 4 gets FillupAbzug -4,
                            // which is also booked into the correction unless the order is
                            // session-only. Otherwise the fill-up is dropped: its RabattBisher is
                            // reversed through the correction, and RabattGlobal is set to 0 if it
                            // has a value.
                            if (rabattFillupMax.RabattGlobal.GetValueOrDefault() > rabattMax.RabattGlobal.GetValueOrDefault())
                            {
                                // The negation keeps null, so a null maximum yields a deduction of
                                // 0.
                                rabattFillupMax.RabattFillupAbzug = -rabattMax.RabattGlobal ?? 0m;
                                if (!auftrag.OnlyForSession)
                                {
                                    rabattFillupMax.RabattBisherKorrektur += rabattFillupMax.RabattFillupAbzug;
                                }
                            }
                            else
                            {
                                rabattFillupMax.RabattBisherKorrektur += -rabattFillupMax.RabattBisher;
                                if (rabattFillupMax.RabattGlobal.HasValue)
                                {
                                    rabattFillupMax.RabattGlobal = 0m;
                                }
                            }
                        }

                        // Every other entry left in rabatte loses its global value. Null values
                        // stay null, so they still count as 0 in the global sums below.
                        foreach (var rabatt in rabatte)
                        {
                            if (!rabatt.EqualsKey(rabattMax) && rabatt.RabattGlobal.HasValue)
                            {
                                rabatt.RabattGlobal = 0m;
                            }
                        }
                    }

                    var rabatteSofortList = rabattList
                        .Where(z => z.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt)
                        .ToList();

                    // More than two Sofort contracts are only logged, and processing goes on.
                    if (rabatteSofortList.Count > 2)
                    {
                        _logger.LogError($"Bei der Auswertung der Überschneidungsregeln für Auftrag {auftrag.BelegNummer} {auftrag.BelegPositionNummer} gab es mehr als 2 Sofortkontrakte!");
                    }

                    // An Einschreiber contract with OnlyThis cancels every Sofort discount of the
                    // order, and continue skips the Sofort rule for that order.
                    if (rabattList.Any(z => z.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Einschreiber
                        && z.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.OnlyThis))
                    {
                        foreach (var rabatt in rabatteSofortList)
                        {
                            if (rabatt.RabattGlobal.HasValue)
                            {
                                rabatt.RabattGlobal = 0m;
                            }
                        }

                        continue;
                    }

                    // Each SingleOrDefault throws if two Sofort discounts share the same overlap
                    // type. When an OnlyThis and a BestOf Sofort discount are both present, the
                    // BestOf one is zeroed.
                    var rabatteSofortEx = rabatteSofortList.SingleOrDefault(s => s.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.OnlyThis);
                    var rabatteSofortInc = rabatteSofortList.SingleOrDefault(s => s.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.BestOf);

                    if (rabatteSofortEx != null && rabatteSofortInc != null && rabatteSofortInc.RabattGlobal.HasValue)
                    {
                        rabatteSofortInc.RabattGlobal = 0m;
                    }
                }
            }

            var kontrakte = aktionsModel.Kontrakte;

            // Positions of every Kontrakt in the model are recomputed, not only those touched by
            // processed orders. Positions whose discounts all lack RabattCalc are left unchanged.
            foreach (var kontraktPos in kontrakte.SelectMany(k => k.KontraktPositionen))
            {
                var (staffel, staffelGeplant) = rabattModel.Get(kontraktPos);

                if (staffelGeplant.AuftragRabatte
                    .Any(r => r.RabattCalc != null))
                {
                    // The net amount per discount is the value minus (Bisher + Korrektur), plus
                    // Ausbezahlt, plus FillupAbzug. For example, Calc 10, Bisher 3, Korrektur 0,
                    // Ausbezahlt 0 and Abzug -4 give 3. rabattForKontrakt uses RabattCalc,
                    // rabattGlobally uses RabattGlobal, and null values count as 0.
                    var rabattForKontrakt = staffelGeplant.AuftragRabatte
                        .Sum(r => r.RabattCalc == null ?
                            0m : (r.RabattCalc.Value - (r.RabattBisher + r.RabattBisherKorrektur) + r.RabattBereitsAusbezahlt + r.RabattFillupAbzug));

                    var rabattGlobally = staffelGeplant.AuftragRabatte
                        .Sum(r => r.RabattGlobal == null ? 0m :
                        (r.RabattGlobal.Value - (r.RabattBisher + r.RabattBisherKorrektur) + r.RabattBereitsAusbezahlt + r.RabattFillupAbzug));

                    // Paid amounts and corrections count only discounts that are not session-only.
                    // Session-only discounts add just their fill-up deduction, to a separate
                    // total.
                    var rabattBereitsAusbezahlt = staffelGeplant.AuftragRabatte
                        .Where(a => !a.OnlyForSession)
                        .Sum(a => (a.RabattBereitsAusbezahlt + a.RabattFillupAbzug));

                    var rabattKorrektSession = staffelGeplant.AuftragRabatte
                        .Where(a => a.OnlyForSession)
                        .Sum(a => a.RabattFillupAbzug);
                    var rabattKorrekt = staffelGeplant.AuftragRabatte
                        .Where(a => !a.OnlyForSession)
                        .Sum(a => a.RabattBisherKorrektur);

                    // The global total replaces the calculated one whenever it is non-zero, and
                    // the same test is passed on as a flag. A global total that nets to exactly 0
                    // falls back to the calculated total.
                    var staffelGeplantNew = new RabattGeplant(
                        staffelGeplant.MengeBestellung,
                        staffelGeplant.WertBestellung,
                        rabattGlobally != 0 ? rabattGlobally : rabattForKontrakt,
                        staffelGeplant.FreigegebenDurch,
                        staffelGeplant.AuftragRabatte,
                        staffelGeplant.RabattNaturalDraufgabe,
                        staffelGeplant.Warning,
                        staffelGeplant.MindestmengeUnterschritten,
                        rabattGlobally != 0,
                        rabattBereitsAusbezahlt,
                        rabattKorrektSession,
                        rabattKorrekt);

                    // Update runs only when one of the five recomputed values differs, so
                    // unchanged positions are not rewritten.
                    var former = rabattModel.Get(kontraktPos).Item2;
                    if (former.RabattForKontrakt != staffelGeplantNew.RabattForKontrakt
                        || former.RabattGlobally != staffelGeplantNew.RabattGlobally
                        || former.RabattBereitsAusbezahlt != staffelGeplantNew.RabattBereitsAusbezahlt
                        || former.RabattFillupAbzug != staffelGeplantNew.RabattFillupAbzug
                        || former.RabattBisherKorrektur != staffelGeplantNew.RabattBisherKorrektur)
                    {
                        rabattModel.Update(kontraktPos, staffel, staffelGeplantNew);
                    }
                }
            }

            // Mischgruppen are rebuilt after the position loop, so they read its updates. Only
            // positions with IsMgStaffel and IsApplicableGlobally add their discount, and any such
            // position marks the group as global. Paid amounts, deductions and corrections are
            // summed over all positions.
            foreach (var mg in kontrakte.SelectMany(k => k.Mischgruppen))
            {
                var (mgStaffel, rabattModelMg) = rabattModel.Get(mg);

                var anyGlobal = false;
                var rabattGlobal = 0m;
                var abzugFillup = 0m;
                var rabattBereitsAusbezahlt = 0m;
                var kor = 0m;
                foreach (var p in mg.Positionen)
                {
                    var (staffelPos, rabatteCalcPos) = rabattModel.Get(p);
                    if (staffelPos.IsMgStaffel && rabatteCalcPos.IsApplicableGlobally)
                    {
                        anyGlobal = true;
                        rabattGlobal += rabatteCalcPos.RabattForKontrakt;
                    }
                    rabattBereitsAusbezahlt += rabatteCalcPos.RabattBereitsAusbezahlt;
                    abzugFillup += rabatteCalcPos.RabattFillupAbzug;
                    kor += rabatteCalcPos.RabattBisherKorrektur;
                }
                // Each Set call returns a value that is reassigned, and a single Update stores the
                // combined result only if something changed.
                var didUpdate = false;
                if (rabattModelMg.IsApplicableGlobally != anyGlobal)
                {
                    rabattModelMg = rabattModelMg.SetIsApplicableGlobally(anyGlobal);
                    didUpdate = true;
                }
                if (rabattModelMg.RabattForKontrakt != rabattGlobal)
                {
                    rabattModelMg = rabattModelMg.SetRabatt(rabattGlobal);
                    didUpdate = true;
                }
                if (rabattModelMg.RabattBereitsAusbezahlt != rabattBereitsAusbezahlt)
                {
                    rabattModelMg = rabattModelMg.SetRabattBereitsAusbezahlt(rabattBereitsAusbezahlt);
                    didUpdate = true;
                }
                if (rabattModelMg.RabattFillupAbzug != abzugFillup)
                {
                    rabattModelMg = rabattModelMg.SetRabattFillupAbzug(abzugFillup);
                    didUpdate = true;
                }
                if (rabattModelMg.RabattBisherKorrektur != kor)
                {
                    rabattModelMg = rabattModelMg.SetRabattBisherKorrektur(kor);
                    didUpdate = true;
                }
                if (didUpdate)
                {
                    rabattModel.Update(mg, mgStaffel, rabattModelMg);
                }
            }
        }

        /// <summary>
        /// Warnings per position are built from Kontrakt-level minimum checks and from the set of
        /// PZNs that have a discount.
        /// </summary>
        private void DetermineWarningsFor(ImmutableList<KontraktPoco> kontrakte, TempModel rabattModel)
        {
            var pznsWithRabatt = GetPznsWithRabatt(kontrakte, rabattModel);

            foreach (var kontraktPoco in kontrakte)
            {
                var (mindestwertUnterschrittenKontrakt, mindestmengeUnterschrittenKontrakt) = CheckMindestwertMindestmenge(kontraktPoco, rabattModel);

                foreach (var pos in kontraktPoco.KontraktPositionen)
                {
                    var (staffel, rabatt) = rabattModel.Get(pos);
                    var newRabatt = rabatt;
                    // IsMindestmengeUnterschritten takes rabatt by ref, so the comparison below
                    // uses whatever value it leaves in rabatt.
                    if (IsMindestmengeUnterschritten(ref rabatt, pos)) { newRabatt = rabatt.SetMindestmengeUnterschritten(true); }

                    newRabatt = SetWarningsForPosition(kontraktPoco, pos, newRabatt, mindestwertUnterschrittenKontrakt, mindestmengeUnterschrittenKontrakt, pznsWithRabatt);
                    // Only changed positions are stored. A non-None warning is copied to the
                    // Mischgruppe when it differs, so the last changed position with a warning
                    // sets the group's warning, and None never clears it.
                    if (newRabatt != rabatt)
                    {
                        rabattModel.Update(pos, staffel, newRabatt);

                        if (pos.TeilVonMg != null)
                        {
                            if (newRabatt.Warning != AktionWarning.None)
                            {
                                var (mgStaffelModel, rabattModelMg) = rabattModel.Get(pos.TeilVonMg);
                                if (rabattModelMg.Warning != newRabatt.Warning)
                                {
                                    rabattModelMg = rabattModelMg.SetWarning(newRabatt.Warning);
                                    rabattModel.Update(pos.TeilVonMg, mgStaffelModel, rabattModelMg);
                                }
                            }
                        }
                    }
                }
            }

            // Flags are rebuilt from None on each call, so flags that no longer apply are dropped.
            // Kontrakt minimum flags apply when ordered plus purchased quantity is non-zero. When
            // that quantity is zero, only Mindestbestellmenge can be set, and only if the Kontrakt
            // minimum is also missed. Maximum and KeineRabattsteigerung checks need a non-zero
            // MengeBestellung; KeineRabattsteigerung applies to PZNs outside pznsWithRabatt whose
            // Mindestmenge is 0.
            RabattGeplant SetWarningsForPosition(KontraktPoco kontraktPoco, KontraktPositionPoco pos, RabattGeplant rabatt,
                bool mindestwertUnterschrittenKontrakt, bool mindestmengeUnterschrittenKontrakt, HashSet<int> pznsWithRabatt)
            {
                var warning = AktionWarning.None;

                if (rabatt.MengeBestellung + pos.EinkaufMenge != 0)
                {
                    if (mindestmengeUnterschrittenKontrakt)
                    {
                        warning = warning | AktionWarning.MindestbestellmengeKontrakt;
                    }
                    if (mindestwertUnterschrittenKontrakt)
                    {
                        warning = warning | AktionWarning.MindestbestellwertKontrakt;
                    }
                }
                else if (mindestmengeUnterschrittenKontrakt && IsMindestmengeUnterschritten(ref rabatt, pos))
                {
                    warning = warning | AktionWarning.Mindestbestellmenge;
                }

                if (rabatt.MengeBestellung != 0)
                {
                    if (IsMaximalbestellmengeErreicht(ref rabatt, pos))
                    {
                        warning = warning | AktionWarning.Maximalbestellmenge;
                    }
                    if (!pznsWithRabatt.Contains(pos.PZN) && pos.Mindestmenge == 0)
                    {
                        warning = warning | AktionWarning.KeineRabattsteigerung;
                    }
                }

                if (warning != rabatt.Warning)
                {
                    rabatt = rabatt.SetWarning(warning);
                }

                return rabatt;
            }
        }

        private void SetFreigabeDurch(IEnumerable<(UserPoco Freigeber, IEnumerable<KontraktPositionPoco> Positionen)> changedArtikel,
            TempModel rabattModel)
        {
            // KeyEqComparer merges groups with equal keys, so each Mischgruppe is recomputed once.
            HashSet<MischgruppePoco> mgsPossiblyChanged = new HashSet<MischgruppePoco>(MischgruppePoco.KeyEqComparer);
            foreach (var (freigeber, kontraktPositionPocoChanged) in changedArtikel)
            {
                foreach (var kp in kontraktPositionPocoChanged)
                {
                    var (kontraktStaffelModel, rabattModelZuArtikel) = rabattModel.Get(kp);
                    var freigebenDurch = freigeber;
                    // The approver counts as unchanged if both references are the same, including
                    // both null, or if the keys are equal. Only a real change triggers Update and
                    // marks the group. If a position appears in several tuples, the last tuple
                    // wins.
                    if (!(ReferenceEquals(rabattModelZuArtikel.FreigegebenDurch, freigebenDurch)
                        || (freigebenDurch != null && freigebenDurch.EqualsKey(rabattModelZuArtikel.FreigegebenDurch))))
                    {
                        rabattModelZuArtikel = rabattModelZuArtikel.SetFreigegebenDurch(freigebenDurch);
                        rabattModel.Update(kp, kontraktStaffelModel, rabattModelZuArtikel);
                        if (kp.TeilVonMg != null)
                        {
                            mgsPossiblyChanged.Add(kp.TeilVonMg);
                        }
                    }
                }
            }

            foreach (var mg in mgsPossiblyChanged)
            {
                var (kontraktStaffelModel, rabattModelMg) = rabattModel.Get(mg);
                // The Aggregate yields null if any position lacks an approver, otherwise the last
                // position's approver: [A, B, C] gives C, while [A, null, C] and [A, B, null] give
                // null. Without a seed it throws on a Mischgruppe that has no positions.
                var freigebenDurch = mg.Positionen
                    .Select(kp => rabattModel.Get(kp))
                    .Select(a => a.Item2.FreigegebenDurch)
                    .Aggregate((u1, u2) => u1 != null ? u2 : null);

                // The same comparison as for positions is used, so the group is updated only on a
                // real change.
                if (!(ReferenceEquals(rabattModelMg.FreigegebenDurch, freigebenDurch)
                    || (freigebenDurch != null && freigebenDurch.EqualsKey(rabattModelMg.FreigegebenDurch))))
                {
                    rabattModelMg = rabattModelMg.SetFreigegebenDurch(freigebenDurch);
                    rabattModel.Update(mg, kontraktStaffelModel, rabattModelMg);
                }
            }
        }
    }
}
