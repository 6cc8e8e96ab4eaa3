/*
 * Computes the planned Rabatt of each KontraktPositionPoco for one PZN, and of the Mischgruppe
 * those positions belong to, and writes the results into a TempModel. UpdateRabattInternal drives
 * the work. It first runs UpdateRabattForKpNew on every matching position, which calls
 * UpdateStaffelBasisForKp to fill each order's calculated and Staffel amounts, picks the active
 * Staffel and prices it through GetRabattForKpPosition. It then rebuilds the Staffel basis across
 * each Mischgruppe and applies a group Staffel to an order only where that beats the order's own
 * Rabatt. It finishes with a group-level total. Amounts on the AktionenAuftragRabattPoco objects
 * are changed in place, so later steps read what earlier steps wrote and the call order matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Obleza.DB;
using QUAVABEX.Collections;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using ScanDAL;

namespace JALRINIX.Common.Services.Impl
{
   public partial class AktionenService : IAktionenService
   {
      /// <summary>
      /// Recomputes RabattCalc for every entry of one position and stores a new RabattGeplant plus
      /// the chosen session Staffel in the model. A position whose entries all carry a RabattCalc
      /// already is skipped, so UpdateRabattInternal can call this again for SameArtikel positions
      /// without redoing them.
      /// </summary>
      private void UpdateRabattForKpNew(TempModel model, KontraktPositionPoco kp, ref HashSet<AktionenAuftragPoco> auftraegeProcessed)
      {
         var rabattModel = model.Get(kp);
         if (rabattModel.Item2.AuftragRabatte.All(r => r.RabattCalc.HasValue))
            return;
         KontraktBerechnungTyp kontraktBerechnungTyp = kp.ZuKontrakt.BerechnungTyp;
         AktionenAuftragRabattPoco naturalrabattAuftrag = null;
         KonditionStaffelPoco naturalrabattStaffel = null;
         // Only the position's own Staffeln count here; Mischgruppe Staffeln (ZuMGKondition set)
         // and the session-only placeholder are left out.
         List<KonditionStaffelPoco> realKpStaffeln = kp.Staffeln.Where(s => s.ZuMGKondition == null && s.OnlyForSession == false).ToList();

         //schaue erst einmal alle Staffel-relevanten Sachen an, wenn es Sofortrabatt ist, autraege einzeln betrachten
         var staffelBasisProAuftrag = new Dictionary<string, (int, decimal, bool)>();
         (int menge, decimal wert) = UpdateStaffelBasisForKp(kp, rabattModel.Item2, ref staffelBasisProAuftrag);

         // The call above has already set MengeCalc and WertCalc on each entry and filled the
         // per-BelegNummer basis; this loop reads both.
         foreach (var auftragRabatt in rabattModel.Item2.AuftragRabatte)
         {
            switch (kontraktBerechnungTyp)
            {
               // Every order is graded on the position-wide totals, e.g. orders of 30 and 50 give
               // each entry a MengeStaffel of 80.
               case KontraktBerechnungTyp.Sammelrabatt:
                  auftragRabatt.MengeStaffel = menge; //wichtig, damit die Werte in der GUI nicht anderst angezeigt werden, als sie dann tatsächlich berechnet werden
                  auftragRabatt.WertStaffel = wert;
                  break;
               case KontraktBerechnungTyp.Auftragsrabatt:
               // Each order is graded on its own BelegNummer entry. The key exists because
               // UpdateStaffelBasisForKp wrote one for every entry of this same list, and it is
               // (0, 0) when a Pos-Mindestmenge was missed.
               case KontraktBerechnungTyp.Sofortrabatt:
                  (auftragRabatt.MengeStaffel, auftragRabatt.WertStaffel, _) = staffelBasisProAuftrag[auftragRabatt.ZuAktionenAuftrag.BelegNummer];
                  break;
               case KontraktBerechnungTyp.Einschreiber:
                  auftragRabatt.MengeStaffel = 0;
                  auftragRabatt.WertStaffel = 0;
                  break;
               // Any other BerechnungTyp throws.
               default:
                  throw new ArgumentOutOfRangeException();
            }


            KonditionStaffelPoco staffel = KontraktPositionPoco.GetActiveStaffelFor(auftragRabatt.MengeStaffel, auftragRabatt.WertStaffel, realKpStaffeln);
            // Single below throws unless the position holds exactly one OnlyForSession Staffel.
            if (staffel == null)
            {
               //es wurde keine Staffel gefunden, die die aktuelle Menge abdeckt, wird also die OnlyForSession Staffel verwendet
               staffel = kp.Staffeln.Single(s => s.OnlyForSession);
            }

            //sollte der Auftrag ein Überweiser sein und alle Rabatte müssen bewertet werden, dann sollte es so sein, dass im Zuge der Bewertung dies auf null gesetzt werden
            //im gesamten Verlauf, der nicht Freigabe initialisert wird, sollten diese Werte gerade nicht gezogen werden
            if (auftragRabatt.ZuAktionenAuftrag.Ueberweiser && kp.ZuKontrakt.Ueberweiser != KontraktUeberweiserEnum.BeruecksichtigenRabatt)
            {
               // UpdateStaffelBasisForKp dropped an Ueberweiser only under NichtBeruecksichtigten.
               // Here any setting other than BeruecksichtigenRabatt zeroes its amounts after the
               // basis was taken, so such an order may still help reach a Staffel but earns
               // nothing itself.
               auftragRabatt.MengeCalc = 0;
               auftragRabatt.WertCalc = 0m;
            }

            (decimal rabatt, int naturalRabattMenge) naturalrabatt;
            // Negative Menge keeps the previous RabattBisher instead of recalculating, with no
            // natural quantity.
            if (auftragRabatt.ZuAktionenAuftrag.Menge < 0)
            {
               naturalrabatt = (auftragRabatt.RabattBisher, 0); //wird verwendet, um Retourware zu buchen, dies auf null setzen macht die curr. Tests kaputt
            }
            else
            {
               // The Staffel was chosen from the Staffel basis, but the Rabatt is priced on the
               // capped MengeCalc and WertCalc.
               naturalrabatt = GetRabattForKpPosition(auftragRabatt.MengeCalc, auftragRabatt.WertCalc, staffel, kp, realKpStaffeln);
            }
            auftragRabatt.RabattCalc = naturalrabatt.rabatt;
            // Collects every order that received a RabattCalc; UpdateRabattInternal returns this
            // set.
            auftraegeProcessed.Add(auftragRabatt.ZuAktionenAuftrag);
            // The OnlyForSession entry (the last one, if several) supplies Menge, Wert and the
            // natural quantity for the new RabattGeplant.
            if (auftragRabatt.OnlyForSession)
            {
               naturalrabattAuftrag = auftragRabatt;
               naturalrabattAuftrag.MengeNaturalRabatt = naturalrabatt.naturalRabattMenge;
               naturalrabattStaffel = staffel;
            }
         }



         // Built from the session entry's order and the full AuftragRabatte list, now carrying the
         // updated values.
         var newRabattGeplant = new RabattGeplant(
            naturalrabattAuftrag.ZuAktionenAuftrag.Menge,
            naturalrabattAuftrag.ZuAktionenAuftrag.Wert,
            0,
            rabattModel.Item2.FreigegebenDurch,
            rabattModel.Item2.AuftragRabatte,
            naturalrabattAuftrag.MengeNaturalRabatt
         );

         model.Update(kp, naturalrabattStaffel, newRabattGeplant);
      }

      /// <summary>
      /// Berechnet die Menge und den Wert für die Staffelbasis
      /// </summary>
      private static (int menge, decimal wert) UpdateStaffelBasisForKp(KontraktPositionPoco kp, RabattGeplant oldRabattGeplant, ref Dictionary<string, (int, decimal, bool)> staffelBasisProAuftrag)
      {
         KontraktBerechnungTyp kontraktBerechnungTyp = kp.ZuKontrakt.BerechnungTyp;
         int menge = 0;
         decimal wert = 0;

         // A null Maximalmenge means no cap.
         int? nochZugewieseneMenge = kp.Maximalmenge;
         foreach (AktionenAuftragRabattPoco auftragRabatt in oldRabattGeplant.AuftragRabatte)
         {
            bool hasPosMindestmenge = false;
            if (auftragRabatt.ZuAktionenAuftrag.Ueberweiser && (kp.ZuKontrakt.Ueberweiser == KontraktUeberweiserEnum.NichtBeruecksichtigten))
            {
               auftragRabatt.MengeCalc = 0;
            }
            else
            {
               auftragRabatt.MengeCalc = auftragRabatt.ZuAktionenAuftrag.Menge;
            }


            if (nochZugewieseneMenge.HasValue)
            {
               // Sofortrabatt caps each order on its own at Maximalmenge and does not use up the
               // quota.
               if (kontraktBerechnungTyp == KontraktBerechnungTyp.Sofortrabatt)
               {
                  auftragRabatt.MengeCalc = Math.Min(auftragRabatt.MengeCalc, nochZugewieseneMenge.Value);
               }
               else
               {
                  //Fall 1: die Allokation viel zu groß und viel zu viel zugewiesen
                  int diffMenge = auftragRabatt.MengeCalc - nochZugewieseneMenge.Value;
                  // The other types share the quota in list order. With Maximalmenge 100 and
                  // orders of 60 and 70, the first keeps 60 and leaves 40. The second has a diff
                  // of 30 and gets 40, leaving 0, and a third order is clamped to 0 by Math.Max.
                  if (diffMenge > 0)
                  {
                     auftragRabatt.MengeCalc = Math.Max(0, auftragRabatt.MengeCalc - diffMenge);
                  }
                  // A negative MengeCalc raises the remaining quota again.
                  nochZugewieseneMenge -= auftragRabatt.MengeCalc;
               }
            }


            //bei Granulaten ist der Auftragswert u.U. falsch (im Test Erstellung von Granulat Neuanlage ist Wert vom Granulat -> Fehler, gilt nur im Regionalfall)
            auftragRabatt.WertCalc = auftragRabatt.OnlyForSession ? (decimal) auftragRabatt.MengeCalc * kp.AEP : auftragRabatt.MengeCalc * (auftragRabatt.ZuAktionenAuftrag.Wert / auftragRabatt.ZuAktionenAuftrag.Menge);

            // WertCalc above prices session entries at AEP and others at their order's unit value,
            // e.g. Menge 10, Wert 50, MengeCalc 4 gives 20. The Staffel fields are cleared here
            // and set again by the callers.
            auftragRabatt.MengeStaffel = 0;
            auftragRabatt.WertStaffel = 0;
            //bei Sammelrabatt bestimmen die Mengen/Werte aller Aufträge den Staffelbasiswert auf KP-Ebene
            if (kontraktBerechnungTyp == KontraktBerechnungTyp.Sammelrabatt)
            {
               // Only Sammelrabatt adds to the returned totals; every other type returns (0, 0).
               menge += auftragRabatt.MengeCalc;
               wert += auftragRabatt.WertCalc;
            }

            //Einschreiber haben kein Mindestmenge und maximalMenge. Absichtlich eingeschränkt auf !OnlyForSession, ohne die Einschränkung taucht der Artikel im GG immer auf auch wenn in keinem Artikel ein Gratis aufschien (machte die Natural Rabatt Tests kaputt)

            if (!auftragRabatt.OnlyForSession && auftragRabatt.RabattBisher == 0)
            {
               // For non-session entries without a previous Rabatt, the BelegNummer is flagged in
               // two cases. One is an order below this position's Mindestmenge. The other is any
               // contract position with a Mindestmenge that either has no assignment for this
               // BelegNummer or whose assigned order falls short.
               if (kp.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Auftragsrabatt
                  || kp.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt
               )
               {
                  if (kp.Mindestmenge != 0)
                  {
                     if (auftragRabatt.ZuAktionenAuftrag.Menge < kp.Mindestmenge) hasPosMindestmenge = true;
                  }
                  foreach (KontraktPositionPoco kpa in kp.ZuKontrakt.KontraktPositionen.Where(p => p.Mindestmenge != 0))
                  {
                     // SingleOrDefault throws if one position has more than one assignment for the
                     // same BelegNummer.
                     var aaaZ = kpa.AuftragZuordnungen.SingleOrDefault(az => az.ZuAktionenAuftrag.BelegNummer == auftragRabatt.ZuAktionenAuftrag.BelegNummer);
                     if (aaaZ == null)
                     {
                        hasPosMindestmenge = true;
                     }
                     else
                     {
                        if (aaaZ.ZuAktionenAuftrag.Menge < kpa.Mindestmenge) hasPosMindestmenge = true;
                     }
                  }
               }
            }

            (int menge, decimal wert, bool hasPosMindestmenge) auftragStaffelbasis = staffelBasisProAuftrag.GetValueOrAddNew(auftragRabatt.ZuAktionenAuftrag.BelegNummer);
            // Entries sharing a BelegNummer add up. Because UpdateRabattInternal passes one
            // dictionary for a whole Mischgruppe, these sums also span its positions.
            auftragStaffelbasis.menge += auftragRabatt.MengeCalc;
            auftragStaffelbasis.wert += auftragRabatt.WertCalc;

            // OR, so one shortfall marks the whole Beleg.
            auftragStaffelbasis.hasPosMindestmenge |= hasPosMindestmenge;

            staffelBasisProAuftrag[auftragRabatt.ZuAktionenAuftrag.BelegNummer] = auftragStaffelbasis;
         }

         //alle Rabatte nicht vergeben wenn Pos-Mindestmege nicht erreicht wird
         foreach (string key in staffelBasisProAuftrag.Where(s => s.Value.Item3).Select(s => s.Key).ToList())
         {
            // A flagged Beleg keeps its flag, but its Menge and Wert basis become zero.
            staffelBasisProAuftrag[key] = (0, 0, true);
         }

         return (menge, wert);
      }

      private (decimal rabatt, int naturalRabattMenge) GetRabattForKpPosition(int newMenge, decimal newWert, KonditionStaffelPoco staffel, KontraktPositionPoco kp, List<KonditionStaffelPoco> realKpStaffeln)
      {
         // The placeholder Staffel yields no Rabatt.
         if (staffel.OnlyForSession)
         {
            //Wenn es eine nicht existierende Staffel, z.B. nonStaffelStaffel ist, wird 0 zurückgeliefert
            return (0, 0);
         }
         // Natural Rabatt applies only to Sofortrabatt with a Naturalrabatt KP condition. Any
         // other Naturalrabatt case reaches GetRabattForStaffel, whose switch throws for it.
         if (kp.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt)
         {
            if (staffel.ZuKPKondition?.Rabattform == RabattformEnum.Naturalrabatt)
            {
               return GetRabattForKpNaturalRabatt(newMenge, kp, staffel, realKpStaffeln);
            }
         }
         return (GetRabattForStaffel(newMenge, newWert, staffel), 0);
      }

      private (decimal rabatt, int naturalRabattMenge) GetRabattForKpNaturalRabatt(int newMenge, KontraktPositionPoco kp, KonditionStaffelPoco newStaffel, List<KonditionStaffelPoco> realKpStaffeln)
      {
         int naturalRabattMenge = 0;
         KonditionStaffelPoco next = newStaffel;

         int leftMenge = newMenge;
         // Works greedily. For newMenge 23 and a Staffel with Staffelmenge 10 and
         // NaturalrabattMenge 2, multiplikator is 2, so 4 free units are granted and 3 are left
         // over. It then looks up the Staffel for the remaining 3 and repeats until
         // GetActiveStaffelFor returns null.
         while (next != null)
         {
            var staffelmenge = next.Staffelmenge.Value;
            var multiplikator = leftMenge / staffelmenge;
            leftMenge = leftMenge % staffelmenge;

            naturalRabattMenge += multiplikator * next.NaturalrabattMenge.Value;
            next = KontraktPositionPoco.GetActiveStaffelFor(leftMenge, leftMenge * kp.AEP, realKpStaffeln);
         }

         // Free units are valued at AEP and rounded by the currency service.
         decimal rabatt = naturalRabattMenge * kp.AEP;
         rabatt = _currencyService.Round(rabatt);
         return (rabatt, naturalRabattMenge);
      }

      private decimal GetRabattForStaffel(int newMenge, decimal newWert, KonditionStaffelPoco newStaffel)
      {
         decimal rabatt = new Func<decimal>(() =>
         {
            // A Mischgruppe condition's form takes precedence over the KP condition.
            var rabattform = newStaffel.ZuMGKondition?.Rabattform ?? newStaffel.ZuKPKondition.Rabattform;

            switch (rabattform)
            {
               // Share of the value, e.g. Wert 200 with FaktorRabatt 0.05 gives 10.
               case RabattformEnum.Barrabatt:
                  return newWert * newStaffel.FaktorRabatt.Value;
               // Difference to the fixed unit price, e.g. 10 units worth 50 at FixPreis 4 give 10.
               case RabattformEnum.Sonderpreis:
                  return newWert - newMenge * newStaffel.FixPreis.Value;
               // Fixed amount per unit.
               case RabattformEnum.Zuschuss:
                  return newMenge * newStaffel.PreisZuschuss.Value;
               default:
                  throw new ArgumentOutOfRangeException("form", $"Rabattform darf nur Barrabatt, Sonderpreis, oder Zuschuss sein, es war aber {rabattform}.");
            }
         }).Invoke();

         return _currencyService.Round(rabatt);
      }

      private HashSet<AktionenAuftragPoco> UpdateRabattInternal(ImmutableList<KontraktPoco> kontrakte, int pzn, TempModel currentModel)
      {
         var auftraegeProcessed = new HashSet<AktionenAuftragPoco>();
         // Positions from all given contracts that match the PZN.
         ImmutableList<KontraktPositionPoco> kps = kontrakte.SelectMany(k => k.KontraktPositionen).Where(e => e.PZN == pzn).ToImmutableList();
         foreach (KontraktPositionPoco kp in kps)
         {
            UpdateRabattForKpNew(currentModel, kp, ref auftraegeProcessed);
         }

         // Second phase, run for each matching position that belongs to a Mischgruppe.
         foreach (KontraktPositionPoco mgKp in kps.Where(x => x.TeilVonMg != null))
         {
            int mgMenge = 0;
            int sessionMenge = 0;
            decimal mgWert = 0;
            decimal sessionWert = 0;
            var staffelBasisProAuftrag = new Dictionary<string, (int, decimal, bool)>();

            // Refreshes the SameArtikel positions, then rebuilds the basis of every group
            // position. This rewrites their MengeCalc and WertCalc and clears their Staffel
            // fields. mgMenge and mgWert sum only Sammelrabatt positions.
            foreach (KontraktPositionPoco position in mgKp.TeilVonMg.Positionen)
            {
               foreach (KontraktPositionPoco sameArtikel in position.SameArtikel)
               {
                  UpdateRabattForKpNew(currentModel, sameArtikel, ref auftraegeProcessed);
               }
               (int menge, decimal wert) = UpdateStaffelBasisForKp(position, currentModel.Get(position).Item2, ref staffelBasisProAuftrag);
               mgMenge += menge;
               mgWert += wert;
            }

            foreach (KontraktPositionPoco position in mgKp.TeilVonMg.Positionen)
            {
               RabattGeplant rabattGeplant = currentModel.Get(position).Item2;
               // Only this position's Mischgruppe Staffeln, without the placeholder.
               List<KonditionStaffelPoco> mgStaffeln = position.Staffeln.Where(s => s.ZuMGKondition != null && !s.OnlyForSession).ToList();
               KonditionStaffelPoco staffel = null;
               KonditionStaffelPoco usedStaffel = null;
               // Sammelrabatt and Einschreiber look up one Staffel from the group totals.
               if (position.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sammelrabatt
                  || position.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Einschreiber)
               {
                  staffel = MischgruppePoco.GetActiveStaffelFor(mgMenge, mgWert, mgStaffeln);
               }

               AktionenAuftragRabattPoco sessionRabatt = null;
               bool changed = false;
               foreach (AktionenAuftragRabattPoco auftragRabatt in rabattGeplant.AuftragRabatte)
               {
                  int staffelMenge = mgMenge;
                  decimal staffelWert = mgWert;
                  // Auftrags- and Sofortrabatt use the per-BelegNummer basis summed across the
                  // group.
                  if (position.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Auftragsrabatt
                     || position.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt)
                  {
                     (staffelMenge, staffelWert, _) = staffelBasisProAuftrag[auftragRabatt.ZuAktionenAuftrag.BelegNummer];
                     staffel = MischgruppePoco.GetActiveStaffelFor(staffelMenge, staffelWert, mgStaffeln);
                  }

                  if (auftragRabatt.ZuAktionenAuftrag.Ueberweiser && mgKp.ZuKontrakt.Ueberweiser != KontraktUeberweiserEnum.BeruecksichtigenRabatt)
                  {
                     auftragRabatt.MengeCalc = 0;
                     auftragRabatt.WertCalc = 0m;
                  }

                  // Session amounts from all group positions add up to the group-level
                  // RabattGeplant below.
                  if (auftragRabatt.OnlyForSession)
                  {
                     sessionRabatt = auftragRabatt;
                     sessionMenge += auftragRabatt.MengeCalc;
                     sessionWert += auftragRabatt.WertCalc;
                  }

                  if (staffel != null)
                  {
                     // A Mischgruppe Staffel with any form other than Barrabatt throws.
                     if (staffel.ZuMGKondition.Rabattform != RabattformEnum.Barrabatt)
                     {
                        throw new Exception("Mischgruppen dürfen nur Barrabatt als Rabattform haben.");
                     }
                     (decimal rabatt, _) = GetRabattForKpPosition(auftragRabatt.MengeCalc, auftragRabatt.WertCalc, staffel, mgKp, mgStaffeln);
                     // For Barrabatt the result is WertCalc times FaktorRabatt, e.g. 300 * 0.03 =
                     // 9. It replaces the entry's own RabattCalc only when larger, so the better
                     // Rabatt wins, and the Staffel fields then show the group basis.
                     if (rabatt > auftragRabatt.RabattCalc.GetValueOrDefault())
                     {
                        auftragRabatt.RabattCalc = rabatt;
                        auftragRabatt.MengeStaffel = staffelMenge;
                        auftragRabatt.WertStaffel = staffelWert;
                        changed = true;
                        usedStaffel = staffel;
                        auftraegeProcessed.Add(auftragRabatt.ZuAktionenAuftrag);
                     }
                  }
               }

               // The model is written only when some entry improved; usedStaffel is the Staffel of
               // the last improving entry.
               if (changed)
               {
                  var newRabattGeplant = new RabattGeplant(
                     sessionRabatt.ZuAktionenAuftrag.Menge,
                     sessionRabatt.ZuAktionenAuftrag.Wert,
                     0,
                     rabattGeplant.FreigegebenDurch,
                     rabattGeplant.AuftragRabatte,
                     0
                  );
                  currentModel.Update(position, usedStaffel, newRabattGeplant);
               }
            }

            MischgruppePoco mischgruppe = mgKp.TeilVonMg;
            List<KonditionStaffelPoco> mischgruppeStaffeln = mischgruppe.Staffeln.Where(s => s.ZuMGKondition != null && !s.OnlyForSession).ToList();
            // The group-level Staffel comes from the totals and falls back to the single
            // OnlyForSession Staffel.
            KonditionStaffelPoco mischgruppeStaffel = MischgruppePoco.GetActiveStaffelFor(mgMenge, mgWert, mischgruppeStaffeln);
            if (mischgruppeStaffel == null)
            {
               mischgruppeStaffel = mischgruppe.Staffeln.Single(s => s.OnlyForSession);
            }

            RabattGeplant oldMischgruppeRabatt = currentModel.Get(mischgruppe).Item2;
            // Carries the summed session Menge and Wert, with no AuftragRabatte.
            var newMischgruppeRabatt = new RabattGeplant(
               sessionMenge,
               sessionWert,
               0,
               oldMischgruppeRabatt.FreigegebenDurch,
               null,
               0
            );
            // Writes only when the new value compares unequal to the stored one.
            if (oldMischgruppeRabatt != newMischgruppeRabatt)
            {
               currentModel.Update(mischgruppe, mischgruppeStaffel, newMischgruppeRabatt);
            }
         }

         return auftraegeProcessed;
      }

      /// <summary>
      /// Treats the order of the last assignment as the session order and sets its Wert at AEP,
      /// e.g. 12 units at AEP 2.50 give 30. PrepareCalculationFor is called whether or not such an
      /// order exists.
      /// </summary>
      private static void UpdateSessionAuftragWithMengeWert(int newMenge, KontraktPositionPoco kp, TempModel rabattModel)
      {
         var sessionAuftrag = kp.AuftragZuordnungen?.LastOrDefault()?.ZuAktionenAuftrag;
         if (sessionAuftrag != null)
         {
            sessionAuftrag.Menge = newMenge;
            sessionAuftrag.Wert = newMenge * kp.AEP;
         }

         rabattModel.PrepareCalculationFor(kp);
      }
   }
}
