/*
 * Deletes records older than one year in four separate passes: agendas, recalls, backlog sessions
 * and promotion sessions. Each pass runs in its own RepeatableRead transaction, which is committed
 * before the next one begins. DoExecute first declines to run outside server mode, before a stored
 * success date is known, between 07:00 and 20:00, or within 23 hours of the last success. In each
 * of these cases it returns an uncompleted JobResult. The agenda pass runs first because it
 * deletes or unlinks old agendas, and every later pass keeps any record that an agenda still
 * points at. The cutoff date and the last-success time are held as instance state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JALRINIX.Common;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Obleza.DB;
using Microsoft.Extensions.Logging;
// ReSharper disable LocalizableElement
#pragma warning disable 1591

namespace JALRINIX.DataService.Jobs
{
    public class ClearOldSessions : PeriodicJobBase
    {
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IDateService _dateService;

        private readonly IAgendaDao _agendaDao;
        private readonly IRueckrufDao _rueckrufDao;
        private readonly IRueckrufChargeDao _rueckrufChargeDao;
        private readonly IRueckstandSessionDao _rueckstandSessionDao;
        private readonly IRueckstandKopfDao _rueckstandKopfDao;
        private readonly IRueckstandSAPDao _rueckstandSAPDao;
        private readonly IRueckstandSAPInfoDao _rueckstandSAPInfoDao;
        private readonly IRueckstandWaWiDao _rueckstandWaWiDao;
        private readonly IArtikelNachfrageDao _artikelNachfrageDao;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IKontraktDao _kontraktDao;
        private readonly IKontraktPositionDao _kontraktPositionDao;
        private readonly IMischgruppeDao _mischgruppeDao;
        private readonly IKonditionDao _konditionDao;
        private readonly IKonditionStaffelDao _konditionStaffelDao;
        private readonly IAktionenBestellInfoDao _aktionenBestellInfoDao;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IAktionenProduktVerknuepfungDao _aktionenProduktVerknuepfungDao;
        private readonly IAktionenAlternativeInSessionDao _aktionenAlternativeInSessionDao;
        private readonly IAktionenAuftragDao _aktionenAuftragDao;
        private readonly IAktionenAuftragRabattDao _aktionenAuftragRabattDao;
        private readonly ISyncStateDao _syncStateDao;
        /// <summary>
        /// The cutoff is fixed once at construction as today minus one year, and records are only
        /// cleared up to it. It does not move while the instance lives, so a long-lived instance
        /// keeps the cutoff of the day it was created.
        /// </summary>
        private readonly DateTime _clearUntilDate;
        /// <summary>
        /// Last successful run, cached in memory. It is loaded from the sync state on first need
        /// and set after all four passes commit; null means it is not yet known.
        /// </summary>
        private DateTime? _lastSuccessfulRun;
        /// <summary>
        /// Minimum gap between successful runs. Example: a success at 21:00 allows the next run
        /// from 20:00 on the following day.
        /// </summary>
        private readonly TimeSpan _runAgainAfter = TimeSpan.FromHours(23);
        /// <summary>
        /// Runs are blocked from 07:00 inclusive until 20:00 exclusive, measured on the date
        /// service's clock, so only the hours outside that window are allowed.
        /// </summary>
        private readonly TimeSpan _forbiddenWindowStart = TimeSpan.FromHours(7);
        private readonly TimeSpan _forbiddenWindowEnd = TimeSpan.FromHours(20);

        public ClearOldSessions(ITransactionManagerSingleDS txManager, IDateService dateService, IAgendaDao agendaDao, IRueckrufDao rueckrufDao, IRueckrufChargeDao rueckrufChargeDao, IRueckstandSessionDao rueckstandSessionDao, IRueckstandKopfDao rueckstandKopfDao, IRueckstandSAPDao rueckstandSAPDao, IRueckstandSAPInfoDao rueckstandSAPInfoDao, IRueckstandWaWiDao rueckstandWaWiDao, IArtikelNachfrageDao artikelNachfrageDao, IAktionenSessionDao aktionenSessionDao, IKontraktDao kontraktDao, IKontraktPositionDao kontraktPositionDao, IMischgruppeDao mischgruppeDao, IKonditionDao konditionDao, IKonditionStaffelDao konditionStaffelDao, IAktionenBestellInfoDao aktionenBestellInfoDao, IAbsatzstatistikDao absatzstatistikDao, ISyncStateDao syncStateDao, IAktionenProduktVerknuepfungDao aktionenProduktVerknuepfungDao, IAktionenAlternativeInSessionDao aktionenAlternativeInSessionDao, IAktionenAuftragDao aktionenAuftragDao, IAktionenAuftragRabattDao aktionenAuftragRabattDao)
        {
            _txManager = txManager;
            _dateService = dateService;
            _agendaDao = agendaDao;
            _rueckrufDao = rueckrufDao;
            _rueckrufChargeDao = rueckrufChargeDao;
            _rueckstandSessionDao = rueckstandSessionDao;
            _rueckstandKopfDao = rueckstandKopfDao;
            _rueckstandSAPDao = rueckstandSAPDao;
            _rueckstandSAPInfoDao = rueckstandSAPInfoDao;
            _rueckstandWaWiDao = rueckstandWaWiDao;
            _artikelNachfrageDao = artikelNachfrageDao;
            _aktionenSessionDao = aktionenSessionDao;
            _kontraktDao = kontraktDao;
            _kontraktPositionDao = kontraktPositionDao;
            _mischgruppeDao = mischgruppeDao;
            _konditionDao = konditionDao;
            _konditionStaffelDao = konditionStaffelDao;
            _aktionenBestellInfoDao = aktionenBestellInfoDao;
            _absatzstatistikDao = absatzstatistikDao;
            _aktionenProduktVerknuepfungDao = aktionenProduktVerknuepfungDao;
            _aktionenAlternativeInSessionDao = aktionenAlternativeInSessionDao;
            _aktionenAuftragDao = aktionenAuftragDao;
            _aktionenAuftragRabattDao = aktionenAuftragRabattDao;
            _syncStateDao = syncStateDao;
            _clearUntilDate = _dateService.Today.AddYears(-1); //NIE verändern! Aufräumen nur für sessions/agenden, die Älter als ein Jahr sind
        }

        /// <summary>
        /// Key under which the date of the last successful run is looked up in the sync state
        /// store.
        /// </summary>
        protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.ClearOldSessions;

        /// <summary>
        /// The gates are checked in this order: server mode, known last success, forbidden window,
        /// 23-hour gap. The first one that fails returns a non-completed result and nothing is
        /// deleted. args is not read, so a forced run passes through the same gates.
        /// </summary>
        protected override JobResult DoExecute(PeriodicJobArgs args)
        {
            try
            {
                // für neue Datenbank ok. Alte DB kann mehrere Clients haben, daher nur am Server ausführen
                if (!Fixwerte.IsServerMode())
                {
                    // No NextEarliestExec is set in this result, unlike the other early returns.
                    return new JobResult
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = false,
                        Status = "Das Aufräumen der Sessions darf nur am Server passieren."
                    };
                }

                // One snapshot of the current time is used for every window check, so the checks
                // agree with each other.
                var now = _dateService.Now;

                // The window bounds are built from today's date. Example: with now at 14:30, From
                // is 07:00 and To is 20:00 of the same day.
                var todayForbiddenWindowTo = now.Date + _forbiddenWindowEnd;
                var todayForbiddenWindowFrom = now.Date + _forbiddenWindowStart;

                #region bereits gelaufen => zu früh für den nächsten lauf -> nicht ausführen

                if (_lastSuccessfulRun == null)
                {
                    // Only a call that finds the cache empty reads the store; later calls reuse
                    // the cached value. If FindOneByKey returns null, the ?. yields a null date
                    // instead of throwing.
                    _lastSuccessfulRun = _syncStateDao.FindOneByKey(new SyncStatePoco { Typ = SyncType!.Value })?.DatumErfolgreich;
                    // Without a recorded success the job clears nothing and asks to be retried ten
                    // minutes after today's window ends. Each call ends here until a success date
                    // is stored.
                    if (_lastSuccessfulRun == null)
                    {
                        return new JobResult
                        {
                            BeSilent = false,
                            ActionResult = false,
                            MarkAsCompleted = false,
                            NextEarliestExec = todayForbiddenWindowTo.AddMinutes(10),
                            Status = $"Das Aufräumen der Sessions wurde noch nie ausgeführt. Nächste früheste Ausführung: {todayForbiddenWindowTo.AddMinutes(10)}"
                        };
                    }
                }

                #endregion

                #region innerhalb des zeitfensters => zeitfenster nicht verwenden

                // From is inclusive and To is exclusive: 07:00 is blocked and 20:00 is allowed. A
                // blocked call asks to be retried at 20:10 of the same day.
                if (now >= todayForbiddenWindowFrom && now < todayForbiddenWindowTo)
                {
                    return new JobResult
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = false,
                        NextEarliestExec = todayForbiddenWindowTo.AddMinutes(10),
                        Status = $"Das Aufräumen der Sessions übersprungen, da im Zeitfenster von {_forbiddenWindowStart} bis {_forbiddenWindowEnd} nicht erlaubt."
                    };
                }

                #endregion

                #region Zeit noch nicht vorbei => nicht ausführen

                // Example: with a last success at 23:00 and now at 21:00 the next day, 23:00 plus
                // 23h gives 22:00, which is later than now, so the call is skipped and asks to be
                // retried at 22:00. At 22:30 the job runs.
                if (_lastSuccessfulRun != null && _lastSuccessfulRun + _runAgainAfter > now)
                {
                    return new JobResult
                    {
                        BeSilent = false,
                        ActionResult = false,
                        MarkAsCompleted = false,
                        NextEarliestExec = _lastSuccessfulRun + _runAgainAfter,
                        Status = $"Das Aufräumen der Sessions übersprungen. Letzter erfolgreicher Lauf: {_lastSuccessfulRun:g}"
                    };
                }

                #endregion

                // Each pass commits on its own, so a failure in a later pass leaves the deletions
                // of earlier passes in place. The agenda pass must come first because it removes
                // or unlinks the agendas that would otherwise stop recalls and backlog sessions
                // from being deleted.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                ClearAgendas();
                _txManager.CommitTransaction();

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                ClearRueckrufe();
                _txManager.CommitTransaction();

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                ClearRueckstaende();
                _txManager.CommitTransaction();

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                ClearAktionen();
                _txManager.CommitTransaction();
                
                // Set only after all four commits succeed, and taken from the system clock. The
                // returned next-earliest time is exactly 23 hours later.
                _lastSuccessfulRun = DateTime.Now;
                return JobResult.CreateSuccess(nextEarliestExec: _lastSuccessfulRun + _runAgainAfter);
            }
            catch (Exception e)
            {
                // The rollback affects only the transaction open when the failure occurred, and
                // passes already committed stay committed. _lastSuccessfulRun keeps its old value,
                // so the gates permit another attempt on the next call.
                Logger.LogError(e, "Fehler beim Aufräumen der Sessions!");
                _txManager.RollbackTransaction();
                return new JobResult
                {
                    BeSilent = false,
                    ActionResult = false,
                    MarkAsCompleted = false,
                    Status = "Fehler beim Aufräumen der Sessions: {" + e.Message + "}"
                };
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Handles the agendas FindAgendaErledigt returns up to the cutoff, with no lower date
        /// bound. Those without their own documents are deleted. The rest are kept, and their links
        /// to backlog heads, SAP and WaWi positions, ZuKP and recalls are cleared so the later
        /// passes no longer see them.
        /// </summary>
        private void ClearAgendas()
        {
            var allAgendas = _agendaDao.FindAgendaErledigt(null, _clearUntilDate).ToList();

            var deleteCount = 0;
            var nogDeleteCount = 0;            
            foreach (var agenda in allAgendas)
            {
                // Only an agenda whose EigeneDokumente is exactly zero is deleted.
                if (agenda.EigeneDokumente == 0)
                {
                    _agendaDao.Delete(agenda);
                    deleteCount++;
                }
                else
                {
                    // needsToUpdate avoids an Update call when all five links are already null.
                    var needsToUpdate = false;

                    //foreign key auf Null setzen, um verwaiste rows zu vermeiden.
                    if (agenda.ZuRueckstandNachbestellen != null)
                    {
                        agenda.ZuRueckstandNachbestellen = null;
                        needsToUpdate = true;
                    }
                    if (agenda.ZuRueckstandSAP != null)
                    {
                        agenda.ZuRueckstandSAP = null;
                        needsToUpdate = true;
                    }
                    if (agenda.ZuRueckstandWaWi != null)
                    {
                        agenda.ZuRueckstandWaWi = null;
                        needsToUpdate = true;
                    }
                    if (agenda.ZuKP != null)
                    {
                        agenda.ZuKP = null;
                        needsToUpdate = true;
                    }
                    if (agenda.ZuRueckruf != null)
                    {
                        agenda.ZuRueckruf = null;
                        needsToUpdate = true;
                    }

                    if (needsToUpdate)
                    {
                        _agendaDao.Update(agenda);
                    }

                    // Kept agendas are counted whether or not an update was needed.
                    nogDeleteCount++;
                }
            }

            if (deleteCount != 0)
            {
                Logger.LogDebug($"{deleteCount} Agenden gelöscht. {nogDeleteCount} Agenden hatten Dokumente und wurden nicht gelöscht.");
            }
            else
            {
                Logger.LogDebug($"Keine Agenden zu löschen vorhanden. {nogDeleteCount} Agenden hatten Dokumente und wurden nicht gelöscht.");
            }
        }

        /// <summary>
        /// Deletes each recall returned by FindBisEnde for the cutoff, but only if it has no
        /// documents of its own and no agenda refers to it. Its Chargen collection is deleted
        /// before the recall row.
        /// </summary>
        private void ClearRueckrufe()
        {
            bool CanDeleteRueckruf(RueckrufPoco rueckrufPoco)
            {
                var agenden = _agendaDao.FindByFKeyZuRueckruf(rueckrufPoco);
                if (agenden.Any())
                {
                    //es darf kein Eintrag in Agenda zu diesem Rückruf existieren
                    return false;
                }
                return true;
            }

            var toDelete = _rueckrufDao.FindBisEnde(_clearUntilDate);

            var deleteCount = 0;
            var keepOpenCount = 0;
            foreach (var rueckruf in toDelete)
            {
                // The && short-circuits, so the agenda lookup runs only for recalls that have no
                // documents.
                if (rueckruf.EigeneDokumente == 0 && CanDeleteRueckruf(rueckruf))
                {
                    // Chargen may be null, in which case only the recall row is deleted.
                    if (rueckruf.Chargen != null)
                    {
                        _rueckrufChargeDao.Delete(rueckruf.Chargen);
                    }

                    _rueckrufDao.Delete(rueckruf);
                    deleteCount++;
                }
                else
                {
                    keepOpenCount++;
                    Logger.LogTrace($"Rückruf {rueckruf.Id} hat {rueckruf.EigeneDokumente} Dokumente bzw. Agenden und wird nicht gelöscht!");
                }
            }

            if (deleteCount != 0)
            {
                Logger.LogDebug($"{deleteCount} Rückrufe gelöscht. {keepOpenCount} Rückrufe hatten Dokumente bzw. Agenden und wurden nicht gelöscht.");
            }
            else
            {
                Logger.LogDebug($"Keine Rückrufe zu löschen vorhanden. {keepOpenCount} Rückrufe hatten Dokumente bzw. Agenden und wurden nicht gelöscht.");
            }
        }

        /// <summary>
        /// Clears inactive backlog sessions up to the cutoff. For each session the heads are loaded
        /// eagerly with their SAP positions, WaWi positions and ArtikelNachfragen. The whole tree
        /// is deleted only if no agenda points at any head, SAP position or WaWi position.
        /// </summary>
        private void ClearRueckstaende()
        {
            // Returns false at the first agenda reference found. For each head it checks the head
            // itself, then its SAP positions, then its WaWi positions. A session with no heads
            // passes the check.
            bool CanDeleteRueckstandSession(RueckstandSessionPoco session, List<RueckstandKopfPoco> koepfe)
            {
                foreach (var rueckstandKopfPoco in koepfe)
                {
                    var agendenNB = _agendaDao.FindByFKeyZuRueckstandNachbestellen(rueckstandKopfPoco);
                    if (agendenNB.Any())
                    {
                        //es darf kein Eintrag in Agenda zur Session bzw. den Untereinträgen existieren
                        return false;
                    }

                    foreach (var rueckstandSAPPoco in rueckstandKopfPoco.PositionenSAP)
                    {
                        var agendenSAP = _agendaDao.FindByFKeyZuRueckstandSAP(rueckstandSAPPoco);
                        if (agendenSAP.Any())
                        {
                            //es darf kein Eintrag in Agenda zur Session bzw. den Untereinträgen existieren
                            return false;
                        }
                    }

                    foreach (var rueckstandWaWiPoco in rueckstandKopfPoco.PositionenWaWi)
                    {
                        var agendenWaWi = _agendaDao.FindByFKeyZuRueckstandWaWi(rueckstandWaWiPoco);
                        if (agendenWaWi.Any())
                        {
                            //es darf kein Eintrag in Agenda zur Session bzw. den Untereinträgen existieren
                            return false;
                        }
                    }
                }

                return true;
            }

            var toClear = _rueckstandSessionDao.GetInactiveSessions(null, _clearUntilDate);

            var deleteCount = 0;
            var keepOpenCount = 0;
            foreach (var session in toClear)
            {
                // ToList makes the check and the deletion work on the same loaded heads.
                var koepfe = _rueckstandKopfDao.FindByFKeyZuRueckstandSessionEager(session).ToList();

                if (CanDeleteRueckstandSession(session, koepfe))
                {
                    // Deletion runs from the leaves to the root: the SAP infos of each SAP
                    // position first, then the SAP and WaWi positions and the article demands,
                    // then the head. The session is deleted only after all its heads.
                    foreach (var rueckstandKopfPoco in koepfe)
                    {
                        foreach (var rueckstandSAPPoco in rueckstandKopfPoco.PositionenSAP)
                        {
                            _rueckstandSAPInfoDao.Delete(rueckstandSAPPoco.Infos);
                        }

                        _rueckstandSAPDao.Delete(rueckstandKopfPoco.PositionenSAP);
                        _rueckstandWaWiDao.Delete(rueckstandKopfPoco.PositionenWaWi);
                        _artikelNachfrageDao.Delete(rueckstandKopfPoco.ArtikelNachfragen);
                        _rueckstandKopfDao.Delete(rueckstandKopfPoco);
                    }
                    _rueckstandSessionDao.Delete(session);
                    deleteCount++;
                }
                else
                {
                    keepOpenCount++;
                }
            }

            if (deleteCount != 0)
            {
                Logger.LogDebug($"{deleteCount} Sessions für offene Lieferungen gelöscht. {keepOpenCount} Sessions hatten noch Agendaeinträge und wurden nicht gelöscht.");
            }
            else
            {
                Logger.LogDebug($"Keine Sessions für offene Lieferungen zu löschen vorhanden. {keepOpenCount} Sessions hatten noch Agendaeinträge und wurden nicht gelöscht.");
            }
        }

        /// <summary>
        /// Clears inactive promotion sessions up to the cutoff when no agenda refers to the
        /// session. Dependent rows are deleted by session key before the session row itself.
        /// </summary>
        private void ClearAktionen()
        {
            bool CanDeleteAktionenSession(AktionenSessionPoco session)
            {
                var agendenAktionen = _agendaDao.FindByFKeyZuAktionenSession(session);
                if (agendenAktionen.Any())
                {
                    //es darf kein Eintrag in Agenda zur Session bzw. den Untereinträgen existieren
                    return false;
                }

                return true;
            }

            var allAktionenSessions = _aktionenSessionDao.GetInactiveSessions(null, _clearUntilDate);

            var deleteCount = 0;
            var keepOpenCount = 0;
            foreach (var session in allAktionenSessions)
            {
                if (CanDeleteAktionenSession(session))
                {
                    // Each DAO here removes all rows of its table that are tied to this session,
                    // one table after another, and the session row is deleted last.
                    _aktionenAuftragRabattDao.DeleteByFKeyZuAktionenSession(session);
                    _aktionenAuftragDao.DeleteByFKeyZuAktionenSession(session);
                    _konditionStaffelDao.DeleteByFKeyZuAktionenSession(session);
                    _konditionDao.DeleteByFKeyZuAktionenSession(session);
                    _kontraktPositionDao.DeleteByFKeyZuAktionenSession(session);
                    _mischgruppeDao.DeleteByFKeyZuAktionenSession(session);
                    _kontraktDao.DeleteByFKeyZuAktionenSession(session);
                    _absatzstatistikDao.DeleteByFKeyZuAktionenSession(session);
                    _aktionenBestellInfoDao.DeleteByFKeyZuAktionenSession(session);
                    _aktionenProduktVerknuepfungDao.DeleteByFKeyZuAktionenSession(session);
                    _aktionenAlternativeInSessionDao.DeleteByFKeyZuAktionenSession(session);
                    _aktionenSessionDao.Delete(session);
                    deleteCount++;
                }
                else
                {
                    keepOpenCount++;
                }
            }


            // Counts are logged at debug level; a kept session is one blocked by an agenda
            // reference.
            if (deleteCount != 0)
            {
                Logger.LogDebug($"{deleteCount} Sessions für Aktionen gelöscht. {keepOpenCount} Aktions-Sessions hatten noch Agendaeinträge und wurden nicht gelöscht.");
            }
            else
            {
                Logger.LogDebug($"Keine Sessions für Aktionen zu löschen vorhanden. {keepOpenCount} Aktions-Sessions hatten noch Agendaeinträge und wurden nicht gelöscht.");
            }
        }
    }
}
