/*
 * Manages Aktionen sessions and works out contract rebates for them. Starting a session first
 * rejects an active session or a refused sync capability. It then closes sessions left in Prepare,
 * inserts a new Prepare session and runs the Aktionen sync. Deleting a session removes every row
 * tied to it in one transaction. CalculateRabatt recomputes rebates for all ordered articles, and
 * UpdateRabatt does so for one article after its order quantity changes; both store the resulting
 * order-to-rebate map on the AktionsModel. DumpModel later renders that map as tab-separated text.
 */
#pragma warning disable format
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        /// <summary>
        /// Gueltigkeitszeitraum and Auftrag contracts pass unchanged and come first in the result.
        /// Each Einschreibung contract loses every position whose current condition has no
        /// EinschreiberSAPId, and is kept only if at least one position remains. Contracts with any
        /// other Periode are dropped. The input contracts themselves are modified. Example: an
        /// Einschreibung contract with three positions, two without an id, is kept with one
        /// position.
        /// </summary>
        private List<KontraktPoco> FilterEinschreiber(List<KontraktPoco> alleKontrakte) {
            List<KontraktPoco> filtered = new List<KontraktPoco>();
            filtered.AddRange(alleKontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Gueltigkeitszeitraum || k.Periode == KontraktPeriodeEnum.Auftrag));
            foreach (KontraktPoco kontrakt in alleKontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Einschreibung)) {
                bool nichtLeer = false;
                // The loop walks a snapshot while KontraktPositionen is reassigned after each
                // removal, so removing entries does not disturb the enumeration.
                foreach (KontraktPositionPoco position in kontrakt.KontraktPositionen.ToImmutableList()) {
                    if (String.IsNullOrEmpty(position.CurrentKondition.EinschreiberSAPId)) {
                        kontrakt.KontraktPositionen = kontrakt.KontraktPositionen.Remove(position);
                    }
                    else {
                        nichtLeer = true;
                    }
                }
                if (nichtLeer)
                    filtered.Add(kontrakt);
            }
            return filtered;
        }

        /// <summary>
        /// All deletes share one RepeatableRead transaction, so a failure in any DAO rolls back
        /// every earlier delete and the exception is rethrown. Rows that point to the session are
        /// removed first and the session row itself last.
        /// </summary>
        public void DeleteAktionenSessionCascading(AktionenSessionPoco sessionPoco) {
            try {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _aktionenAuftragRabattDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _aktionenAuftragDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _konditionStaffelDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _konditionDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _kontrakPositionDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _mischgruppeDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _kontraktDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _absatzstatistikDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _bestellInfoDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _aktionenProduktVerknuepfungDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _aktionenAlternativeInSessionDao.DeleteByFKeyZuAktionenSession(sessionPoco);
                _aktionenSessionDao.Delete(sessionPoco);
                _txManager.CommitTransaction();
            }
            catch {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// The active-session check sits outside the try, so it surfaces as an
        /// InvalidOperationException instead of a Failed result.
        /// </summary>
        public async Task<(AktionenSessionPoco? session, SyncActionSupportEnum? retPushCap)> StartNewWithFreshAktionenData(DateTime syncDate) {
            AktionenSessionPoco? session = GetActiveSession();
            if (session != null) {
                _logger.LogError("Bevor eine neue Session angelegt werden kann, muss die aktive Session abgeschlossen werden.");
                throw new InvalidOperationException("Bevor eine neue Session angelegt werden kann, muss die aktive Session abgeschlossen werden.");
            }
            try {
                // When sync is switched off, nothing is written to the database and the caller
                // gets SyncNotActive.
                if (!_syncService.IsSapAndWawiSyncEnabled) {
                    _logger.LogWarning("Sync ist nicht aktiv");
                    return (session: null, refusal: SyncActionSupportEnum.SyncNotActive);
                }

                // Any capability other than Supported is logged with a matching message and handed
                // back unchanged as the refusal value.
                SyncActionSupportEnum supported = await _syncService.GetVersionedCapsErpAsync(SynchronizedEntityEnum.Aktionen);
                if (supported != SyncActionSupportEnum.Supported) {
                    switch (supported) {
                        case SyncActionSupportEnum.ERPTypeNotSupported:
                            _logger.LogWarning("ERP-Typ nicht kompatibel");
                            break;
                        case SyncActionSupportEnum.ERPVersionNotSupported:
                            _logger.LogWarning("ERP-Version nicht unterstützt");
                            break;
                        case SyncActionSupportEnum.CallNotSupportedInNightMode:
                            _logger.LogWarning("Abrufen der Aktionen funktioniert im Nachtmodus nicht");
                            break;
                        case SyncActionSupportEnum.SyncNotActive:
                            _logger.LogWarning("Bitte Sync-Einstellungen überprüfen");
                            break;
                        default:
                            _logger.LogWarning("Problem, SyncActionSupportEnum Wert war {0}.", supported);
                            break;
                    }
                    return (session: null, refusal: supported);
                }

                // Leftover Prepare sessions are closed in their own transaction, committed before
                // the new session is inserted. A failure here rolls back, rethrows and ends up in
                // the outer catch as Failed.
                try {
                    _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                    foreach (AktionenSessionPoco prepareSession in _aktionenSessionDao.GetAllSessionsWithState(AktionenSessionStatus.Prepare)) {
                        prepareSession.Status = AktionenSessionStatus.Closed;
                        _aktionenSessionDao.Update(prepareSession);
                        _logger.LogWarning(String.Format("Session {0} auf Status {1} gesetzt!", prepareSession.Id, AktionenSessionStatus.Closed));
                    }
                    _txManager.CommitTransaction();
                }
                catch (Exception) {
                    _txManager.RollbackTransaction();
                    throw;
                }

                // The new session starts in Prepare at loading step VorSyncStart and records the
                // sync date passed in as SAPCalculationTime.
                session = new AktionenSessionPoco {
                    Start = DateTime.Now,
                    Status = AktionenSessionStatus.Prepare,
                    AngelegtVon = _loginService.LoggedInUser,
                    SAPCalculationTime = syncDate,
                    SessionLadeschritt = SessionLadeschritt.VorSyncStart,
                    LadeStart = DateTime.Now,
                };
                _aktionenSessionDao.Insert(session);
                // Both SAPAktionen and Aktionen are synchronized after the insert, so the sync
                // runs with the new session already stored.
                await _syncService.Sync(new List<SynchronizedEntityEnum> {
                    SynchronizedEntityEnum.SAPAktionen,
                    SynchronizedEntityEnum.Aktionen,
                });
                // The session is read again after the sync so the caller gets the stored state,
                // not the object built above.
                session = GetActiveSession();
                return (session: session, refusal: null);
            }
            catch (Exception e) {
                // Session is non-null here only once the insert has happened, because the check
                // before the try guarantees null. Only that fresh session is closed. A failure while
                // closing is logged so the original error still produces the Failed result.
                if (session != null) {
                    try {
                        CloseSession(session);
                    }
                    catch (Exception CloseException) {
                        _logger.LogError(CloseException, "Fehler beim Richtigstellen der Datenbank nach einer Fehlersituation.");
                    }
                }

                _logger.LogError(e, "Fehler beim Aufruf der Synchronisierung für Aktionen aus dem ERP-System.");
                return (session: null, refusal: SyncActionSupportEnum.Failed);
            }
        }

        public IOrderedEnumerable<KontraktPositionPoco> SortDefault(IEnumerable<KontraktPositionPoco> source) {
            return SortDefault<KontraktPositionPoco>(source);
        }

        public IOrderedEnumerable<MischgruppePoco> SortDefault(IEnumerable<MischgruppePoco> source) {
            return SortDefault<MischgruppePoco>(source);
        }

        /// <summary>
        /// The identity accessor lets a sequence of positions or Mischgruppen be sorted on its own
        /// items.
        /// </summary>
        public IOrderedEnumerable<KpMgT> SortDefault<KpMgT>(IEnumerable<KpMgT> source) where KpMgT : class {
            return SortDefault<KpMgT, KpMgT>(source, (x) => x);
        }

        public IOrderedEnumerable<ItemT> SortDefault<ItemT, KpMgT>(IEnumerable<ItemT>source, Func<ItemT,KpMgT> accessor) where KpMgT : class {
            // Items are ranked by Wirksamkeit * 100 + Bekanntheit, highest first, with ties
            // ordered by Bezeichnung. Members are resolved at runtime through dynamic, so any type
            // with these members can be sorted. Example: Wirksamkeit 3 and Bekanntheit 20 give
            // 320, which ranks ahead of 2 and 90 giving 290.
            return source.OrderByDescending((x) => { dynamic? kpMg = accessor(x); return (decimal)(kpMg?.Wirksamkeit * 100 + kpMg?.Bekanntheit); })
                         .ThenBy((x) => (string)((dynamic?)accessor(x))?.Bezeichnung);
        }

        public IAktionenServiceData.RabattUpdate CalculateRabatt(AktionsModel aktionsModel)
        {
            ImmutableList<KontraktPoco> kontrakte = aktionsModel.Kontrakte;
            if (kontrakte == null)
                throw new ArgumentNullException(nameof(kontrakte));

            TempModel model = TempModel.CreateInit(aktionsModel);
            // Only positions with an order or purchase quantity take part, grouped by article
            // number (PZN).
            List<IGrouping<int, KontraktPositionPoco>> positionGroupsByPZN = kontrakte.SelectMany(k => k.KontraktPositionen).Where(kp => kp.MengeBestellung > 0 || kp.EinkaufMenge > 0).GroupBy(kp => kp.PZN).ToList();

            foreach (IGrouping<int, KontraktPositionPoco> grp in positionGroupsByPZN)
            {
                // Only the first position of each article feeds the session order with its
                // MengeBestellung.
                KontraktPositionPoco cur = grp.First();
                UpdateSessionAuftragWithMengeWert(cur.MengeBestellung, cur, model);
            }

            // A second pass runs after every session order has been updated, so each article's
            // rebate is computed against the full set of new quantities. The orders whose rebates
            // change are collected across all articles.
            HashSet<AktionenAuftragPoco> rabatteTauschen = new HashSet<AktionenAuftragPoco>();
            foreach(IGrouping<int, KontraktPositionPoco> grp in positionGroupsByPZN)
            {
                HashSet<AktionenAuftragPoco>? auftraege = UpdateRabattInternal(kontrakte, grp.Key, model);
                if (auftraege != null)
                    rabatteTauschen.UnionWith(auftraege);
            }

            // The global rebate is worked out once over all collected orders, followed by the
            // warnings.
            DetermineGlobalRabatt(aktionsModel, model, rabatteTauschen);
            DetermineWarningsFor(kontrakte, model);

            // This pass looks at all positions, including those without a quantity, and keeps
            // articles where any position has an approving user.
            List<IGrouping<int, KontraktPositionPoco>> changed = kontrakte.SelectMany(k => k.KontraktPositionen).GroupBy(kp => kp.PZN)
                                                                  .Where((g) => g.Any((kp) => kp.FreigegebenDurch != null)).ToList();

            foreach (IGrouping<int,KontraktPositionPoco> grp in changed)
            {
                // Two or more distinct approving users for one article are only logged. The first
                // position's user is applied to the whole group below.
                if (grp.Select(kp => kp.FreigegebenDurch).Distinct(UserPoco.KeyEqComparer).Skip(1).Any())
                {
                    _logger.LogError($"In der Datenbank stand für den Artikel ${grp.Key} mehr als ein Benutzer als FreigegebenDurch.");
                }
            }

            var freigabeDurchInfo = changed.Select((a) => (
                    updateFreigabeDurch: a.First().FreigegebenDurch,
                    kontraktPositions: a.AsEnumerable()
                ));

            SetFreigabeDurch(freigabeDurchInfo, model);

            // The computed map is kept on the model for DumpModel to read.
            aktionsModel.Auftrag2AuftragRabatteCalced = model.Auftrag2AuftragRabatte;

            return model.CalculateRabattUpdate();
        }

        public string DumpModel(AktionsModel aktionsModel) {
            ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>?> auftr2Rabatt = aktionsModel.Auftrag2AuftragRabatteCalced;

            StringBuilder sb = new StringBuilder();
            // Orders are grouped by document date and number so that lines of one document appear
            // together.
            var grouped = auftr2Rabatt.Keys.GroupBy(a => (a.BelegDatum, a.BelegNummer)).ToDictionary(a => a.Key, a => a.ToList());
            // The header is a plain string, so its braces are written out as they stand.
            sb.AppendLine("{auftrag.Key.BelegDatum}\t{auftrag.Key.BelegNummer}\t{auftragPoco.PZN}\t{auftragPoco.Menge}\t{auftragPoco.Wert}\t{auftragPoco.OnlyForSession}\t{rabatt.ZuKontraktPosition.Bezeichnung}\t{rabatt.ZuKontrakt.Bezeichnung}\t{rabatt.OnlyForSession}\t{rabatt.RabattBisher}\t{rabatt.RabattBereitsAusbezahlt}\t{rabatt.RabattCalc}\t{rabatt.RabattGlobal}\tDelta\t{rabatt.FillupAbzug}\t{rabatt.BisherKorrektur}");

            foreach (var auftrag in grouped)
            {
                foreach (AktionenAuftragPoco auftragPoco in auftrag.Value)
                {
                    // Orders with no entry in the map produce no lines.
                    if (auftr2Rabatt.TryGetValue(auftragPoco, out var rabattList))
                    {
                        foreach (AktionenAuftragRabattPoco rabatt in rabattList)
                        {
                            // The Delta column is RabattGlobal minus (RabattBisher +
                            // RabattBisherKorrektur), plus RabattBereitsAusbezahlt and
                            // RabattFillupAbzug. Example: 50 - (30 + 5) + 10 + 2 = 27.
                            sb.AppendLine($"{auftrag.Key.BelegDatum}\t{auftrag.Key.BelegNummer} {auftragPoco.BelegPositionNummer} {auftrag.Key.BelegDatum:yyyy-MM-dd} {(auftragPoco.Ueberweiser ? "Üb" : "")}\t{auftragPoco.PZN}\t{auftragPoco.Menge}\t{auftragPoco.Wert}\t{auftragPoco.OnlyForSession}\t{rabatt.ZuKontraktPosition.Bezeichnung}\t{rabatt.ZuKontrakt.Bezeichnung} {rabatt.ZuKontrakt.Ueberschneidung} {rabatt.ZuKontrakt.SAPId}\t{rabatt.OnlyForSession}\t{rabatt.RabattBisher}\t{rabatt.RabattBereitsAusbezahlt}\t{rabatt.RabattCalc}\t{rabatt.RabattGlobal}\t{rabatt.RabattGlobal - (rabatt.RabattBisher + rabatt.RabattBisherKorrektur) + rabatt.RabattBereitsAusbezahlt + rabatt.RabattFillupAbzug}\t{rabatt.RabattFillupAbzug}\t{rabatt.RabattBisherKorrektur}");
                        }
                    }
                }
            }
            return sb.ToString();
        }

        public IAktionenServiceData.RabattReplacement UpdateRabatt(AktionsModel aktionsModel, KontraktPositionPoco position, int newMenge, UserPoco user, bool storeInDB) {
            ImmutableList<KontraktPoco> kontrakte = aktionsModel.Kontrakte;
            if (kontrakte == null)
                throw new ArgumentNullException(nameof(kontrakte));

            if (position == null)
                throw new ArgumentNullException(nameof(position));

            if (newMenge < 0)
                throw new ArgumentException("Die Bestellmenge darf nicht negativ sein.", nameof(newMenge));

            if (storeInDB) {
                // Each position of the same article is written when its quantity differs from the
                // new one. It is also written when its quantity is zero, so that a zero order
                // still records the approving user. Every position is stored with its own DAO
                // update.
                foreach (KontraktPositionPoco pos in position.SameArtikel.Where((kp) => kp.MengeBestellung != newMenge || kp.MengeBestellung == 0)) {
                    pos.MengeBestellung = newMenge;
                    pos.FreigegebenDurch = user;
                    _kontrakPositionDao.Update(pos);
                }
            }

            // Unlike CalculateRabatt, the temporary model is built from the contracts alone.
            TempModel model = TempModel.CreateFrom(kontrakte);
            // Recalculation runs only when some position's session rebate holds a different order
            // quantity. Otherwise the earlier rebates stand and only the approval is applied.
            if (position.SameArtikel.Any((kp) => kp.SessionRabatt.MengeBestellung != newMenge)) {
                UpdateSessionAuftragWithMengeWert(newMenge, position, model);
                var rabatteToUpdate = UpdateRabattInternal(kontrakte, position.PZN, model);
                DetermineGlobalRabatt(aktionsModel, model, rabatteToUpdate);
                DetermineWarningsFor(kontrakte, model);
            }

            // The approving user is set for all positions of the article whether or not rebates
            // were recalculated.
            SetFreigabeDurch(new [] { (updateFreigabeDurch: user, kontraktPositions: (IEnumerable<KontraktPositionPoco>) position.SameArtikel) }, model);

            aktionsModel.Auftrag2AuftragRabatteCalced = model.Auftrag2AuftragRabatte;

            return model.CalculateRabattReplacement();
        }
    }
}
