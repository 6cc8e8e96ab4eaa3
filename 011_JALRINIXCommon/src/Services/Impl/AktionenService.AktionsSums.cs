/*
 * Recomputes the purchase totals (value, quantity and discount) of a session's contracts, contract
 * positions and mixing-group conditions from the order-discount rows, and writes each changed
 * record back through its DAO. Contracts are summed first. Positions follow and take their
 * Ueberweiser setting from the contract instances loaded in the first pass. Mixing-group
 * conditions come last and add up the position totals stored in the second pass, so the passes
 * must keep this order. Where a position or mixing group has several conditions, the one with the
 * latest GueltigVon is kept and the others are deleted together with their Staffeln.
 */
#pragma warning disable 1591

namespace JALRINIX.Common.Services.Impl
{
    using QUAVABEX.Collections;
    using JALRINIX.Common.Model;
    using JALRINIX.Common.Model.DAO;
    using JALRINIX.Common.Model.Poco;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    public partial class AktionenService : IAktionenService
    {

        public static void GenerateAktionsSums(
    AktionenSessionPoco session,
    List<AktionenAuftragPoco> auftraege,
    List<AktionenAuftragRabattPoco> auftragRabatte,
    IKontraktDao kontraktDao,
    IKontraktPositionDao kontraktPositionDao,
    IKonditionDao konditionDao,
    IMischgruppeDao mischgruppeDao,
    IKonditionStaffelDao konditionStaffelDao,
    ILogger logger)
        {
            // Groups the discount rows by contract using KontraktPoco.KeyEqComparer. A contract
            // with no rows has no entry, so GetValueOrDefault returns null and the ?? 0m below
            // turns every sum into zero.
            Dictionary<KontraktPoco, ImmutableList<AktionenAuftragRabattPoco>> aktionenToKontrakt = auftragRabatte
                .GroupBy(a => a.ZuKontrakt, KontraktPoco.KeyEqComparer)
                .ToDictionary(a => a.Key, a => a.ToImmutableList(), KontraktPoco.KeyEqComparer);

            List<KontraktPoco> kontrakte = kontraktDao.FindByFKeyZuAktionenSession(session, false).ToList();
            foreach (KontraktPoco kontrakt in kontrakte)
            {
                // Adds up Wert only for orders not flagged Ueberweiser. For example, rows worth
                // 100 (not flagged) and 40 (flagged) give 100 here and 40 in the next sum.
                decimal einkaufWertOhneUeberweiser = aktionenToKontrakt.GetValueOrDefault(kontrakt)
                    ?.Where(a => !a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Wert) ?? 0m;
                kontrakt.EinkaufWertOhneUeberweiser = einkaufWertOhneUeberweiser;

                decimal einkaufWertUeberweiser = aktionenToKontrakt.GetValueOrDefault(kontrakt)
                    ?.Where(a => a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Wert) ?? 0m;
                kontrakt.EinkaufWertUeberweiser = einkaufWertUeberweiser;

                // With the 100/40 example, NichtBeruecksichtigten yields 100 and the other two
                // settings yield 140. Any other enum value throws, which stops the method after
                // the contracts already passed to Update.
                kontrakt.EinkaufWert = kontrakt.Ueberweiser switch
                {
                    KontraktUeberweiserEnum.NichtBeruecksichtigten => einkaufWertOhneUeberweiser,
                    KontraktUeberweiserEnum.Beruecksichtigen => einkaufWertOhneUeberweiser + einkaufWertUeberweiser,
                    KontraktUeberweiserEnum.BeruecksichtigenRabatt => einkaufWertOhneUeberweiser + einkaufWertUeberweiser,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // The discount sums RabattBisher over all rows of the contract, whatever the
                // Ueberweiser flag or the contract's setting.
                kontrakt.EinkaufRabatt = aktionenToKontrakt.GetValueOrDefault(kontrakt)?.Sum(a => a.RabattBisher) ?? 0m;

                kontraktDao.Update(kontrakt);
            }

            // Builds the same grouping per contract position, so a position's sums cover only the
            // rows pointing at that position.
            Dictionary<KontraktPositionPoco, ImmutableList<AktionenAuftragRabattPoco>> aktionenToKontraktPosition = auftragRabatte
                .GroupBy(a => a.ZuKontraktPosition, KontraktPositionPoco.KeyEqComparer)
                .ToDictionary(a => a.Key, a => a.ToImmutableList(), KontraktPositionPoco.KeyEqComparer);

            List<KontraktPositionPoco> kontraktPositionen = kontraktPositionDao.FindByFKeyZuAktionenSession(session, false).ToList();
            // Conditions are loaded once and split into two maps: conditions linked to a position
            // and conditions linked to a mixing group. A condition carrying both links lands in
            // both maps.
            List<KonditionPoco> kondition = konditionDao.FindByFKeyZuAktionenSession(session, false).ToList();
            Dictionary<KontraktPositionPoco, List<KonditionPoco>> konditionToKontraktPosition = kondition
                .Where(k => k.ZuKontraktPosition != null).GroupBy(k => k.ZuKontraktPosition, KontraktPositionPoco.KeyEqComparer)
                .ToDictionary(k => k.Key, k => k.ToList(), KontraktPositionPoco.KeyEqComparer);
            Dictionary<MischgruppePoco, List<KonditionPoco>> konditionToMischgruppe = kondition
                .Where(k => k.ZuMischgruppe != null).GroupBy(k => k.ZuMischgruppe, MischgruppePoco.KeyEqComparer)
                .ToDictionary(k => k.Key, k => k.ToList(), MischgruppePoco.KeyEqComparer);
            foreach (KontraktPositionPoco kontraktPosition in kontraktPositionen)
            {
                // Swaps the position's contract reference for the instance in kontrakte, so the
                // switches below read that instance's Ueberweiser setting. Single throws if the id
                // is missing from the session's contracts or occurs twice.
                kontraktPosition.ZuKontrakt = kontrakte.Single(k => k.Id == kontraktPosition.ZuKontrakt.Id);
                decimal einkaufWertOhneUeberweiser = aktionenToKontraktPosition.GetValueOrDefault(kontraktPosition)
                    ?.Where(a => !a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Wert) ?? 0m;
                kontraktPosition.EinkaufWertOhneUeberweiser = einkaufWertOhneUeberweiser;

                decimal einkaufWertUeberweiser = aktionenToKontraktPosition.GetValueOrDefault(kontraktPosition)
                    ?.Where(a => a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Wert) ?? 0m;
                kontraktPosition.EinkaufWertUeberweiser = einkaufWertUeberweiser;

                decimal einkaufWert = kontraktPosition.ZuKontrakt.Ueberweiser switch
                {
                    KontraktUeberweiserEnum.NichtBeruecksichtigten => einkaufWertOhneUeberweiser,
                    KontraktUeberweiserEnum.Beruecksichtigen => einkaufWertOhneUeberweiser + einkaufWertUeberweiser,
                    KontraktUeberweiserEnum.BeruecksichtigenRabatt => einkaufWertOhneUeberweiser + einkaufWertUeberweiser,
                    _ => throw new ArgumentOutOfRangeException()
                };
                kontraktPosition.EinkaufWert = einkaufWert;


                // Quantities follow the same flagged/unflagged split as values. The int Sum from
                // LINQ throws OverflowException if a total exceeds int range.
                int einkaufMengeOhneUeberweiser = aktionenToKontraktPosition.GetValueOrDefault(kontraktPosition)
                    ?.Where(a => !a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Menge) ?? 0;
                kontraktPosition.EinkaufMengeOhneUeberweiser = einkaufMengeOhneUeberweiser;

                int einkaufMengeUeberweiser = aktionenToKontraktPosition.GetValueOrDefault(kontraktPosition)
                    ?.Where(a => a.ZuAktionenAuftrag.Ueberweiser).Sum(a => a.ZuAktionenAuftrag.Menge) ?? 0;
                kontraktPosition.EinkaufMengeUeberweiser = einkaufMengeUeberweiser;

                int einkaufMenge = kontraktPosition.ZuKontrakt.Ueberweiser switch
                {
                    KontraktUeberweiserEnum.NichtBeruecksichtigten => einkaufMengeOhneUeberweiser,
                    KontraktUeberweiserEnum.Beruecksichtigen => einkaufMengeOhneUeberweiser + einkaufMengeUeberweiser,
                    KontraktUeberweiserEnum.BeruecksichtigenRabatt => einkaufMengeOhneUeberweiser + einkaufMengeUeberweiser,
                    _ => throw new ArgumentOutOfRangeException()
                };
                kontraktPosition.EinkaufMenge = einkaufMenge;

                decimal einkaufRabatt = aktionenToKontraktPosition.GetValueOrDefault(kontraktPosition)?.Sum(a => a.RabattBisher) ?? 0m;
                kontraktPosition.EinkaufRabatt = einkaufRabatt;
                // The position is saved before its condition is handled, and its stored totals
                // feed the mixing-group pass later on.
                kontraktPositionDao.Update(kontraktPosition);

                KonditionPoco konditionToUpdate = null;
                if (konditionToKontraktPosition.TryGetValue(kontraktPosition, out List<KonditionPoco> konditionsList))
                {
                    // For duplicates, the conditions are ordered newest GueltigVon first. The
                    // first is kept. For each later one, the Staffeln returned by
                    // FindByFKeyZuKPKondition are deleted first, then the condition itself.
                    if (konditionsList.Count > 1)
                    {
                        bool first = true;
                        foreach (var konditions in konditionsList.OrderByDescending(k => k.GueltigVon))
                        {
                            // The warning is logged once per condition in the list, the kept one
                            // included, so three conditions produce three warnings.
                            logger.LogWarning($"Zur Kontraktposition {konditions.ZuKontraktPosition} gibt es mehrere Konditionen, nur die neueste wird behalten. {konditions}");

                            if (first)
                            {
                                konditionToUpdate = konditions;
                                first = false;
                            }
                            else
                            {
                                List<KonditionStaffelPoco> oldStaffeln = konditionStaffelDao.FindByFKeyZuKPKondition(konditions, false).ToList();
                                konditionStaffelDao.Delete(oldStaffeln);
                                konditionDao.Delete(konditions);
                            }
                        }
                    }
                    else
                    {
                        // Exactly one condition exists, so it is taken as is without logging.
                        konditionToUpdate = konditionsList[0];
                    }
                }

                // The position's condition receives exactly the figures just computed for the
                // position; nothing is aggregated here.
                if (konditionToUpdate != null)
                {
                    konditionToUpdate.EinkaufWertOhneUeberweiser = einkaufWertOhneUeberweiser;

                    konditionToUpdate.EinkaufWertUeberweiser = einkaufWertUeberweiser;

                    konditionToUpdate.EinkaufWert = einkaufWert;

                    konditionToUpdate.EinkaufMengeOhneUeberweiser = einkaufMengeOhneUeberweiser;

                    konditionToUpdate.EinkaufMengeUeberweiser = einkaufMengeUeberweiser;

                    konditionToUpdate.EinkaufMenge = einkaufMenge;

                    konditionToUpdate.EinkaufRabatt = einkaufRabatt;

                    konditionDao.Update(konditionToUpdate);
                }
            }

            // This pass runs only when the session has mixing groups and at least one position has
            // TeilVonMg set. Otherwise, duplicate mixing-group conditions are neither pruned nor
            // updated.
            List<MischgruppePoco> mischgruppen = mischgruppeDao.FindByFKeyZuAktionenSession(session, false).ToList();
            if (mischgruppen.Any())
            {
                if (kontraktPositionen.Any(k => k.TeilVonMg != null))
                {
                    // Groups positions by their mixing group. The positions already carry the
                    // totals stored in the loop above.
                    Dictionary<MischgruppePoco, List<KontraktPositionPoco>> kpsToMg = kontraktPositionen
                        .Where(k => k.TeilVonMg != null)
                        .GroupBy(k => k.TeilVonMg, MischgruppePoco.KeyEqComparer)
                        ?.ToDictionary(k => k.Key, k => k.ToList(), MischgruppePoco.KeyEqComparer);

                    foreach (MischgruppePoco mischgruppe in mischgruppen)
                    {
                        KonditionPoco konditionToUpdate = null;
                        // Duplicate handling mirrors the position case: keep the newest
                        // GueltigVon, and delete older conditions after their Staffeln.
                        if (konditionToMischgruppe.TryGetValue(mischgruppe, out List<KonditionPoco> konditionsList))
                        {
                            if (konditionsList.Count > 1)
                            {
                                bool first = true;
                                foreach (var konditions in konditionsList.OrderByDescending(k => k.GueltigVon))
                                {
                                    logger.LogWarning($"Zur Mischgruppe {konditions.ZuMischgruppe} gibt es mehrere Konditionen, nur die neueste wird behalten. {konditions} ");

                                    if (first)
                                    {
                                        konditionToUpdate = konditions;
                                        first = false;
                                    }
                                    else
                                    {
                                        List<KonditionStaffelPoco> oldStaffeln = konditionStaffelDao.FindByFKeyZuKPKondition(konditions, false).ToList();
                                        konditionStaffelDao.Delete(oldStaffeln);
                                        konditionDao.Delete(konditions);
                                    }
                                }
                            }
                            else
                            {
                                konditionToUpdate = konditionsList[0];
                            }
                        }

                        // Duplicates are pruned even when no position belongs to the group. In
                        // that case the surviving condition is not updated and keeps its previous
                        // totals.
                        if (konditionToUpdate != null && kpsToMg.TryGetValue(mischgruppe, out List<KontraktPositionPoco> kontraktPositionenInMg))
                        {
                            // Totals are plain sums of the positions' stored fields. For example,
                            // positions with EinkaufMenge 5 and 7 give 12. Each position's
                            // EinkaufMenge and EinkaufWert were already chosen by its own
                            // contract's Ueberweiser setting, so no switch is applied here.
                            int einkaufMengeOhneUeberweiser = 0;
                            int einkaufMengeUeberweiser = 0;
                            decimal einkaufWertOhneUeberweiser = 0;
                            decimal einkaufWertUeberweiser = 0;
                            decimal einkaufRabatt = 0;
                            int einkaufMenge = 0;
                            decimal einkaufWert = 0;
                            foreach (KontraktPositionPoco kontraktPositionInMg in kontraktPositionenInMg)
                            {
                                einkaufMengeOhneUeberweiser += kontraktPositionInMg.EinkaufMengeOhneUeberweiser;
                                einkaufMengeUeberweiser += kontraktPositionInMg.EinkaufMengeUeberweiser;
                                einkaufWertOhneUeberweiser += kontraktPositionInMg.EinkaufWertOhneUeberweiser;
                                einkaufWertUeberweiser += kontraktPositionInMg.EinkaufWertUeberweiser;
                                einkaufRabatt += kontraktPositionInMg.EinkaufRabatt;
                                einkaufMenge += kontraktPositionInMg.EinkaufMenge;
                                einkaufWert += kontraktPositionInMg.EinkaufWert;
                            }

                            konditionToUpdate.EinkaufWertOhneUeberweiser = einkaufWertOhneUeberweiser;

                            konditionToUpdate.EinkaufWertUeberweiser = einkaufWertUeberweiser;

                            konditionToUpdate.EinkaufWert = einkaufWert;

                            konditionToUpdate.EinkaufMengeOhneUeberweiser = einkaufMengeOhneUeberweiser;

                            konditionToUpdate.EinkaufMengeUeberweiser = einkaufMengeUeberweiser;

                            konditionToUpdate.EinkaufMenge = einkaufMenge;

                            konditionToUpdate.EinkaufRabatt = einkaufRabatt;
                            // Each group's condition is written only after all its positions have
                            // been summed.
                            konditionDao.Update(konditionToUpdate);
                        }
                    }
                }
            }
        }
    }
}
