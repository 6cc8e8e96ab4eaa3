/*
 * Manages the lifecycle of promotion sessions. It looks up the newest session in a given state,
 * records a session's loading step, and closes sessions, either directly or after turning their
 * ordered contract positions into agenda tasks. Each write opens a RepeatableRead transaction on
 * the shared transaction manager, commits on success, and rolls back and rethrows on any
 * exception. CloseSession and UpdateSessionLadeschritt reload the session by key inside the
 * transaction before changing it. EnterSessionData changes the instance it was given.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Data;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        private readonly ILogger _logger;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IKontraktDao _kontraktDao;
        private readonly IMischgruppeDao _mischgruppeDao;
        private readonly IKontraktPositionDao _kontrakPositionDao;
        private readonly IKonditionDao _konditionDao;
        private readonly IKonditionStaffelDao _konditionStaffelDao;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IEinstellungenAktionenService _einstellungenAktionenService;
        private readonly IAktionenBestellInfoDao _bestellInfoDao;
        private readonly ILoginService _loginService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IAgendaDao _agendaDao;
        private readonly ISyncService _syncService;
        private readonly IAktionenProduktVerknuepfungDao _aktionenProduktVerknuepfungDao;
        private readonly IAktionenAlternativeInSessionDao _aktionenAlternativeInSessionDao;
        private readonly IAktionenAuftragDao _aktionenAuftragDao;
        private readonly IAktionenAuftragRabattDao _aktionenAuftragRabattDao;
        private readonly ICurrencyService _currencyService;

        /// <summary>
        /// Every dependency is mandatory: a null argument throws ArgumentNullException here, so
        /// later methods use the fields without null checks.
        /// </summary>
        public AktionenService(ILogger logger, IAktionenSessionDao aktionenSessionDao, IKontraktDao kontraktDao, IMischgruppeDao mischgruppeDao, IKontraktPositionDao kontrakPositionDao, IKonditionDao konditionDao, IKonditionStaffelDao konditionStaffelDao, IAbsatzstatistikDao absatzstatistikDao, IEinstellungenAktionenService einstellungenAktionenService, IAktionenBestellInfoDao bestellInfoDao, ILoginService loginService, ITransactionManagerSingleDS txManager, IEinstellungenService einstellungenService, IAgendaDao agendaDao, ISyncService syncService, IAktionenProduktVerknuepfungDao aktionenProduktVerknuepfungDao, IAktionenAlternativeInSessionDao aktionenAlternativeInSessionDao, IAktionenAuftragDao aktionenAuftragDao, IAktionenAuftragRabattDao aktionenAuftragRabattDao, ICurrencyService currencyService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._aktionenSessionDao = aktionenSessionDao ?? throw new ArgumentNullException(nameof(aktionenSessionDao));
            this._kontraktDao = kontraktDao ?? throw new ArgumentNullException(nameof(kontraktDao));
            this._mischgruppeDao = mischgruppeDao ?? throw new ArgumentNullException(nameof(mischgruppeDao));
            this._kontrakPositionDao = kontrakPositionDao ?? throw new ArgumentNullException(nameof(kontrakPositionDao));
            _konditionDao = konditionDao ?? throw new ArgumentNullException(nameof(konditionDao));
            _konditionStaffelDao = konditionStaffelDao ?? throw new ArgumentNullException(nameof(konditionStaffelDao));
            _absatzstatistikDao = absatzstatistikDao ?? throw new ArgumentNullException(nameof(absatzstatistikDao));
            _einstellungenAktionenService = einstellungenAktionenService ?? throw new ArgumentNullException(nameof(einstellungenAktionenService));
            _bestellInfoDao = bestellInfoDao ?? throw new ArgumentNullException(nameof(bestellInfoDao));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
            _syncService = syncService ?? throw new ArgumentNullException(nameof(syncService));
            _aktionenProduktVerknuepfungDao = aktionenProduktVerknuepfungDao ?? throw new ArgumentNullException(nameof(aktionenProduktVerknuepfungDao));
            _aktionenAlternativeInSessionDao = aktionenAlternativeInSessionDao ?? throw new ArgumentNullException(nameof(aktionenAlternativeInSessionDao));
            _aktionenAuftragDao = aktionenAuftragDao ?? throw new ArgumentNullException(nameof(aktionenAuftragDao));
            _aktionenAuftragRabattDao = aktionenAuftragRabattDao ?? throw new ArgumentNullException(nameof(aktionenAuftragRabattDao));
            this._currencyService = currencyService ?? throw new ArgumentNullException(nameof(currencyService));
        }

        /// <summary>
        /// The three lookups differ only in the status handed to the DAO, which picks the newest
        /// session in that state.
        /// </summary>
        public AktionenSessionPoco GetActiveSession()
        {
            return this._aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Aktiv);
        }

        public AktionenSessionPoco GetPrepairedSession()
        {
            return this._aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Prepare);
        }

        public AktionenSessionPoco GetNewestClosedSession()
        {
            return this._aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Closed);
        }

        public void CloseSession(AktionenSessionPoco session)
        {
            try
            {
                _logger.LogInformation($"Aktions-Session {session.Id} wird geschlossen.");

                // RepeatableRead keeps the reloaded session row stable until commit, so the status
                // change is based on current data rather than the caller's copy.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // Reload session in neuer Transaktion
                session = this._aktionenSessionDao.FindOneByKey(session, includeRelations: true);
                // Only the local parameter points at the reloaded instance, so the caller's object
                // keeps its old status and completion fields after this method returns.
                session.Status = AktionenSessionStatus.Closed;
                session.ErledigtAm = DateTime.Now;
                session.ErledigtVon = this._loginService.LoggedInUser;
                this._aktionenSessionDao.Update(session);
                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Rollback comes first so the transaction is released before logging; the bare
                // throw keeps the original exception and stack trace for the caller.
                _txManager.RollbackTransaction();
                _logger.LogError(ex, $"Fehler beim Schließen der Session {session.Id}!");
                throw;
            }
        }

        public void UpdateSessionLadeschritt(AktionenSessionPoco session, SessionLadeschritt ladeschritt)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // Reload session in neuer Transaktion
                session = this._aktionenSessionDao.FindOneByKey(session, includeRelations: true);

                // A loading step may only be set while the session is in Prepare. This exception
                // is thrown inside the try, so the catch below rolls back the open transaction
                // before rethrowing it.
                if (session.Status != AktionenSessionStatus.Prepare)
                {
                    throw new InvalidOperationException($"Das Setzen des Ladeschrittes {ladeschritt} in Session {session.Id} kann nicht durchgeführt werden, da die Session den Status {session.Status} hat!");
                }

                session.SessionLadeschritt = ladeschritt;

                this._aktionenSessionDao.Update(session);
                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                // Covers both DAO failures and the status check above; unlike CloseSession,
                // nothing is logged here before rethrowing.
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Creates one agenda task per distinct product among the session's released, ordered
        /// positions, then closes the session. All of this happens in one transaction and the
        /// created tasks are returned.
        /// </summary>
        public async Task<List<AgendaPoco>> EnterSessionData(AktionenSessionPoco activeSession)
        {
            List<AgendaPoco> agendaAkt = new List<AgendaPoco>();
            EinstellungenPoco einstellungen = _einstellungenService.GetEinstellungen();
            int agendaTage = einstellungen.AgendaTage;
            // The settings read and the capability query run before the transaction starts, so the
            // await never holds it open. If either fails, the exception propagates without any
            // rollback.
            var isAutoProcessCapSupported = (await _syncService.GetVersionedCapsErpAsync(SynchronizedEntityEnum.ProductUpdate)).IsSupported();

            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                var time = DateTime.Now;
                // The due date is the same time of day, AgendaTage days later; for example, with
                // AgendaTage = 3 and time Monday 10:00, every task is due Thursday 10:00.
                var termin = time.AddDays(agendaTage);
                // Flattens the positions of all contracts and keeps only released ones
                // (FreigegebenDurch set) with a positive ordered quantity. Unreleased positions
                // and positions with zero quantity never produce a task.
                var kontraktData = GetFullDataFor(activeSession).Kontrakte.SelectMany(k => k.KontraktPositionen).Where(kp => kp.FreigegebenDurch != null && kp.MengeBestellung > 0).ToList();

                // Prüfen auf Produkte die zweimal in der Liste sind
                var doublerPzn = kontraktData.GroupBy(kp => kp.PZN).ToList();

                // Each PZN group yields exactly one task built from its first position only;
                // quantities are not summed. For example, two positions for the same PZN with 5
                // and 3 units give a single task reading 5 units.
                foreach (var p in doublerPzn)
                {
                    var kontrPos = p.First();
                    var agendaEintrag = new AgendaPoco
                    {
                        ArchiveNode = _einstellungenService.GetArchiveTreeModel().GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00),
                        Datum = time,
                        AngelegtVon = _loginService.LoggedInUser,
                        Art = AgendaArt.AktionenBestellen,
                        Termin = termin,
                        Aufgabe = $"Bestellung von {kontrPos.MengeBestellung:N0} x {kontrPos.Bezeichnung}, PZN {kontrPos.PZN} bei Nordstern Pharmahandel in der WaWi anlegen.",
                        ZuKP = kontrPos,
                        ZuAktionenSession = kontrPos.ZuAktionenSession
                    };

                    // The three status changes are applied only when the ERP reports the
                    // ProductUpdate capability as supported; otherwise the task keeps its default
                    // status.
                    if (isAutoProcessCapSupported)
                    {
                        agendaEintrag.Status = agendaEintrag.Status.ChangeToCanGenerallyExecuteAction().ChangeToCanExecuteAction().ChangeToCanBeAutoProcessed();
                    }

                    // Tasks are inserted inside the open transaction, so a later failure rolls
                    // back every insert and the list is never returned.
                    _agendaDao.Insert(agendaEintrag);
                    agendaAkt.Add(agendaEintrag);
                }

                // The passed session is updated directly without a reload, unlike CloseSession. It
                // is closed even when no position qualified, in which case an empty list is
                // returned.
                activeSession.Status = AktionenSessionStatus.Closed;
                activeSession.ErledigtVon = _loginService.LoggedInUser;
                // This reads the clock again, so ErledigtAm can be slightly later than the Datum
                // stamped on the tasks.
                activeSession.ErledigtAm = DateTime.Now;
                _aktionenSessionDao.Update(activeSession);
                _txManager.CommitTransaction();
                return agendaAkt;
            }
            catch
            {
                // Any failure after BeginTransaction, including in the data load or an insert,
                // undoes all inserted tasks and the session update before rethrowing.
                _txManager.RollbackTransaction();
                throw;
            }
        }

    }
}
