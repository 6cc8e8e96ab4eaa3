/*
 * Loads the promotion ("Aktionen") data for one prepared session from the SAP agreement service
 * and stores it in the database. FetchData takes the newest session in state Prepared and uses its
 * SAPCalculationTime as the key date for every SAP request. It fetches seven entity sets first,
 * then inserts them inside one transaction in parent-before-child order. Each Process step returns
 * a dictionary keyed by a private key struct, and the later steps use those dictionaries to
 * resolve their parent references. Inheriting mix-group conditions, removing empty positions and
 * mix groups, generating sums and recalculating call-off discounts follow in the same transaction,
 * and a second transaction stores the extract timestamp on the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.DataService.Modules.SAP;
using JALRINIX.DataService.Modules.SAP.Agreement;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Sync job registered under OblezaSyncTypeEnum.Aktionen. It does not work in day spans:
    /// FetchSpan always throws, and the whole run happens in FetchData for the single key date of
    /// the prepared session.
    /// </summary>
    public class SyncOblezaAktionen : SyncOblezaJob
    {
        /// <summary>
        /// Data access objects for each stored entity. In FetchData every insert and update made
        /// through them happens between BeginTransaction and CommitTransaction on this manager, so
        /// a failure can roll the whole import back.
        /// </summary>
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAktionenSessionDao _aktionenSessionDao;
        private readonly IKontraktDao _kontraktDao;
        private readonly IMischgruppeDao _mischgruppeDao;
        private readonly IKontraktPositionDao _kontraktPositionDao;
        private readonly IKonditionDao _konditionDao;
        private readonly IKonditionStaffelDao _konditionStaffelDao;
        private readonly IAktionenService _aktionenService;
        private readonly IAktionenProduktVerknuepfungDao _produktVerknuepfungDao;
        private readonly IAktionenAuftragDao _aktionenAuftragDao;
        private readonly IAktionenAuftragRabattDao _aktionenAuftragRabattDao;

        /// <summary>
        /// Prescription codes (HV_Rezeptz) that cause GetKontraktPosition to set
        /// SuchtgiftKennzeichenEnum.B on a position. Any other value, including null, leaves the
        /// marker unset.
        /// </summary>
        private readonly string[] _suchtgiftKZ = {"P1", "P5", "PV", "S1", "S5", "SG"};

        /// <summary>
        /// Created in OblezaInit from Einstellungen. FetchFromSAP dereferences it, so it stays null
        /// and unusable until OblezaInit has run.
        /// </summary>
        private AgreementClient _agreementClient;
        /// <summary>
        /// Key date sent with every SAP request. FetchData sets it from the session before the
        /// first fetch, and all seven fetches in one run share it.
        /// </summary>
        private DateTime _abrufDatum;

        protected override OblezaSyncTypeEnum OblezaSyncType => OblezaSyncTypeEnum.Aktionen;

        protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

        /// <summary>
        /// Only stores the injected dependencies. The SAP client needs Einstellungen and is created
        /// later in OblezaInit.
        /// </summary>
        public SyncOblezaAktionen(ITransactionManagerSingleDS txManager, IAktionenSessionDao aktionenSessionDao, IKontraktDao kontraktDao, IMischgruppeDao mischgruppeDao, IKontraktPositionDao kontraktPositionDao, IKonditionDao konditionDao, IKonditionStaffelDao konditionStaffelDao, IAktionenService aktionenService, IAktionenProduktVerknuepfungDao produktVerknuepfungDao, IAktionenAuftragDao aktionenAuftragDao, IAktionenAuftragRabattDao aktionenAuftragRabattDao)
        {
            _txManager = txManager;
            _aktionenSessionDao = aktionenSessionDao;
            _kontraktDao = kontraktDao;
            _mischgruppeDao = mischgruppeDao;
            _kontraktPositionDao = kontraktPositionDao;
            _konditionDao = konditionDao;
            _konditionStaffelDao = konditionStaffelDao;
            _aktionenService = aktionenService;
            _produktVerknuepfungDao = produktVerknuepfungDao;
            _aktionenAuftragDao = aktionenAuftragDao;
            _aktionenAuftragRabattDao = aktionenAuftragRabattDao;
        }

        /// <summary>
        /// Builds the SAP agreement client from the job settings. FetchFromSAP relies on it having
        /// been set here.
        /// </summary>
        protected override void OblezaInit()
        {
            _agreementClient = new AgreementClient(Einstellungen);
        }

        /// <summary>
        /// The job holds nothing that needs releasing here.
        /// </summary>
        public override void Dispose()
        {
        }

        // Aktionen are fetched per key date in FetchData, not per day span.
        protected override bool FetchSpan(DateTime from, DateTime to) => throw new NotSupportedException();

        /// <summary>
        /// Runs the whole import for one session and returns success or failure as a JobResult. All
        /// SAP calls come first, so no transaction is open while the service is being queried. The
        /// Process steps then run in a fixed order because each one reads the dictionaries built by
        /// the steps before it.
        /// </summary>
        protected override JobResult FetchData()
        {
            // Only the newest Prepared session is processed. This check sits outside the try
            // block, so a missing session throws to the caller instead of producing a failed
            // JobResult, and the catch block does not close anything.
            var prepSession = _aktionenSessionDao.GetNewestSessionWithState(AktionenSessionStatus.Prepared);
            if (prepSession == null)
            {
                Logger.LogError("Keine prepared-Session gefunden.");
                throw new InvalidOperationException("Keine prepared-Session für Aktionen gefunden.");
            }

            try
            {
                // Every request must use this date, so it is set before the first FetchFromSAP
                // call.
                _abrufDatum = prepSession.SAPCalculationTime;

                // Records the progress step on the session before any SAP call is made.
                _aktionenService.UpdateSessionLadeschritt(prepSession, SessionLadeschritt.FetchSAPContracts);

                // extractDateTime is the SAP extraction time, or DateTime.MinValue when the
                // response does not specify one. It becomes the session's new SAPCalculationTime
                // at the end.
                var (respContracts, extractDateTime) = FetchContracts();
                // With no contracts, nothing else is fetched or written: no transaction is begun,
                // and the session keeps its state and calculation time while the run counts as
                // successful.
                if (respContracts == null)
                {
                    Logger.LogWarning($"Für {prepSession.SAPCalculationTime:d} wurden keine Kontrakte vom SAP geliefert!");
                    return JobResult.CreateSuccess();
                }
                
                // The remaining entity sets are fetched before BeginTransaction. A failing fetch
                // therefore reaches the catch with no open transaction and leaves the database
                // untouched.
                var respMixGroups = FetchMixGroups();
                var respContractPositions = FetchContractPositions();
                var respConditions = FetchConditions();
                var respConditionScales = FetchConditionScales();
                var respReplacements = FetchReplacements();
                var respSalesOrders = FetchSalesOrders();

                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                // Collects the keys of conditions dropped by ProcessConditions.
                // ProcessConditionScales then reads it to drop the scales that belong to those
                // conditions.
                var verworfeneKonditionen = new HashSet<ConditionKey>();

                // The order matters. Mix groups look up contracts, positions look up contracts and
                // mix groups, conditions look up all three, and scales look up conditions.
                // Swapping two steps would make the dictionary lookups throw KeyNotFoundException.
                var kontrakte = ProcessContracts(respContracts, prepSession);
                var mischgruppen = ProcessMixGroups(respMixGroups, kontrakte, prepSession);
                var kontraktPositionen = ProcessContractPositions(respContractPositions, kontrakte, mischgruppen, prepSession);
                // abrufer2ContractDict maps each call-off contract id (EinschreiberSAPId) to the
                // id of the contract whose condition named it. ProcessSalesOrders uses it to
                // attach orders to that contract.
                var (konditionen, abrufer2ContractDict) = ProcessConditions(respConditions, kontrakte, mischgruppen, kontraktPositionen, verworfeneKonditionen, prepSession);
                var staffeln = ProcessConditionScales(respConditionScales, kontrakte, mischgruppen, kontraktPositionen, konditionen, verworfeneKonditionen, prepSession);
                ProcessReplacements(respReplacements, prepSession);
                var (auftraege, auftragRabatte) = ProcessSalesOrders(respSalesOrders, kontrakte, kontraktPositionen, abrufer2ContractDict, prepSession);

                // Runs after all inserts so that positions, mix groups and conditions already
                // exist in the database. GenerateSums and RepairAbruferRabatte come afterwards and
                // so see the inherited conditions and the deletions made here.
                PostProcessData(kontrakte, mischgruppen, kontraktPositionen, konditionen, verworfeneKonditionen, staffeln);
                GenerateSums(prepSession, auftraege, auftragRabatte);
                RepairAbruferRabatte(prepSession, extractDateTime);

                // One commit covers every insert, the post-processing, the sums and the discount
                // recalculation. An exception anywhere before this point rolls back all of them
                // together.
                _txManager.CommitTransaction();

                // The session is updated in a separate transaction and is reloaded by key first,
                // so the update starts from its stored state. If SAP gave no extraction time,
                // DateTime.MinValue is written here.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                prepSession = _aktionenSessionDao.FindOneByKey(prepSession);
                prepSession.SAPCalculationTime = extractDateTime;
                _aktionenSessionDao.Update(prepSession);

                _txManager.CommitTransaction();

                return JobResult.CreateSuccess();
            }
            catch (Exception ex)
            {
                // A transaction is open only if the failure came after BeginTransaction. Errors
                // thrown during the SAP fetches reach this point with nothing to roll back.
                if (_txManager.GetCurrentTransaction() != null)
                    _txManager.RollbackTransaction();

                // The session is closed after any failure, including a partial run. The exception
                // is logged and returned as a failed JobResult rather than rethrown.
                if (prepSession != null)
                    _aktionenService.CloseSession(prepSession);

                Logger.LogError(ex, "Fehler beim Abrufen der Aktionsdaten aus SAP.");
                return JobResult.CreateFailed(ex, "Fehler beim Abrufen der Aktionsdaten aus SAP.");
            }
        }

        /// <summary>
        /// Recalculates the discounts of Einschreibung contracts after import. The service computes
        /// per-object deltas (RabattGlobally), and this method adds each non-zero delta to the
        /// matching conditions, positions and order allocations. It then sets the contract's
        /// EinkaufRabatt to the sum of the current condition discounts. Example: a contract without
        /// mix groups whose two positions end with condition discounts of 5 and 3 gets an
        /// EinkaufRabatt of 8.
        /// </summary>
        private void RepairAbruferRabatte(AktionenSessionPoco prepSession, DateTime extractDateTime)
        {
            Logger.LogInformation("Berechnung der Abruferrabatte ...");

            // The full session model is loaded and CalculateRabatt is applied through ApplyUpdate.
            // The SessionRabatt values read below are taken from this same sessionModel.
            var sessionModel = _aktionenService.GetFullDataFor(prepSession);
            _aktionenService.ApplyUpdate(_aktionenService.CalculateRabatt(sessionModel));

            // Only contracts in the Einschreibung period are touched. Order and collective
            // contracts keep the discounts written during import.
            var abrufkontrakte = sessionModel.Kontrakte.Where(o => o.Periode == KontraktPeriodeEnum.Einschreibung);
            foreach (var kontrakt in abrufkontrakte)
            {
                var sumRabatt = 0.0M;

                // When the contract has mix groups, only positions reached through mg.Positionen
                // are visited. Otherwise the else branch walks kontrakt.KontraktPositionen
                // directly.
                if (kontrakt.Mischgruppen.Any())
                {
                    foreach (var mg in kontrakt.Mischgruppen)
                    {
                        foreach (var kp in mg.Positionen)
                        {
                            // The position's delta is added to its current condition, so the
                            // stored condition discount grows by RabattGlobally. Example: 2.5 +
                            // 1.5 = 4.0.
                            if (kp.SessionRabatt.RabattGlobally != decimal.Zero)
                            {
                                Logger.LogInformation($"Kondition: {kp.CurrentKondition.Id} Rabatt neu: {kp.SessionRabatt.RabattGlobally}");

                                kp.CurrentKondition.EinkaufRabatt += kp.SessionRabatt.RabattGlobally;
                                _konditionDao.Update(kp.CurrentKondition);
                            }

                            // The same delta is then added to the position's own EinkaufRabatt,
                            // and its order allocations are refreshed.
                            if (kp.SessionRabatt.RabattGlobally != decimal.Zero)
                            {
                                Logger.LogInformation($"Kontraktposition: {kp.Id} Rabatt neu: {kp.SessionRabatt.RabattGlobally}");

                                kp.EinkaufRabatt += kp.SessionRabatt.RabattGlobally;
                                _kontraktPositionDao.Update(kp);

                                if (kp.AuftragZuordnungen.Any())
                                {
                                    var sumAuftragRabatt = 0.0M;
                                    // Allocations flagged OnlyForSession are skipped. For each
                                    // other allocation, RabattBisher takes RabattGlobal from the
                                    // matching session entry, or keeps its old value when that is
                                    // null. Single throws unless exactly one entry has the
                                    // allocation's Id.
                                    foreach (var auftragRabatt in kp.AuftragZuordnungen.Where(a => !a.OnlyForSession))
                                    {
                                        auftragRabatt.RabattBisher = kp.SessionRabatt.AuftragRabatte.Single(a => a.Id == auftragRabatt.Id).RabattGlobal ?? auftragRabatt.RabattBisher;
                                        _aktionenAuftragRabattDao.Update(auftragRabatt);

                                        sumAuftragRabatt += auftragRabatt.RabattBisher;
                                    }

                                    Logger.LogInformation($"Aufträge: {kp.Id} Rabatt neu: {sumAuftragRabatt}");
                                }
                            }
                        }

                        // The mix group's own condition receives the mix group's delta, separately
                        // from the deltas of its positions.
                        if (mg.SessionRabatt.RabattGlobally != decimal.Zero)
                        {
                            Logger.LogInformation($"Mischgruppe: {mg.Id} Rabatt neu: {mg.SessionRabatt.RabattGlobally}");

                            mg.CurrentKondition.EinkaufRabatt += mg.SessionRabatt.RabattGlobally;
                            _konditionDao.Update(mg.CurrentKondition);
                        }

                        // In this branch the contract sum adds only the mix groups' condition
                        // discounts. Example: mix groups at 4 and 6 give 10, whatever their
                        // positions hold.
                        sumRabatt += mg.CurrentKondition.EinkaufRabatt;
                    }
                }
                else
                {
                    // Contract without mix groups: each position is handled exactly as in the
                    // mix-group branch, but here the position discounts feed the contract sum.
                    foreach (var kp in kontrakt.KontraktPositionen)
                    {
                        if (kp.SessionRabatt.RabattGlobally != decimal.Zero)
                        {
                            Logger.LogInformation($"Kondition: {kp.CurrentKondition.Id} Rabatt neu: {kp.SessionRabatt.RabattGlobally}");

                            kp.CurrentKondition.EinkaufRabatt += kp.SessionRabatt.RabattGlobally;
                            _konditionDao.Update(kp.CurrentKondition);
                        }

                        if (kp.SessionRabatt.RabattGlobally != decimal.Zero)
                        {
                            Logger.LogInformation($"Kontraktposition: {kp.Id} Rabatt neu: {kp.SessionRabatt.RabattGlobally}");

                            kp.EinkaufRabatt += kp.SessionRabatt.RabattGlobally;
                            _kontraktPositionDao.Update(kp);

                            if (kp.AuftragZuordnungen.Any())
                            {
                                var sumAuftragRabatt = 0.0M;
                                foreach (var auftragRabatt in kp.AuftragZuordnungen.Where(a => !a.OnlyForSession))
                                {
                                    auftragRabatt.RabattBisher = kp.SessionRabatt.AuftragRabatte.Single(a => a.Id == auftragRabatt.Id).RabattGlobal ?? auftragRabatt.RabattBisher;
                                    _aktionenAuftragRabattDao.Update(auftragRabatt);

                                    sumAuftragRabatt += auftragRabatt.RabattBisher;
                                }

                                Logger.LogInformation($"Aufträge: {kp.Id} Rabatt neu: {sumAuftragRabatt}");
                            }
                        }

                        // Every position's current condition discount is added, including those
                        // whose delta was zero.
                        sumRabatt += kp.CurrentKondition.EinkaufRabatt;
                    }
                }

                // A sum of zero leaves the contract's stored EinkaufRabatt unchanged instead of
                // overwriting it with zero.
                if (sumRabatt != decimal.Zero)
                {
                    Logger.LogInformation($"Kontrakt: {kontrakt.Id} neu: {sumRabatt}");

                    kontrakt.EinkaufRabatt = sumRabatt;
                    _kontraktDao.Update(kontrakt);
                }
            }
        }

        /// <summary>
        /// Closes gaps that SAP leaves in the structure. For each contract, positions are grouped
        /// by their mix group, with a null group for positions outside any mix group. A position
        /// with no condition of its own receives a copy of its mix group's condition. Without one,
        /// it is deleted if its Mindestmenge is 0. Mix groups left without positions in the
        /// database are deleted.
        /// </summary>
        private void PostProcessData(Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, Dictionary<ContractPositionKey, KontraktPositionPoco> kontraktPositionen, Dictionary<ConditionKey, KonditionPoco> konditionen, HashSet<ConditionKey> verworfeneKonditionen, List<KonditionStaffelPoco> staffeln)
        {
            Logger.LogInformation($"Abschlussverarbeitung ...");

            //Mischgruppen ohne Konditionen ==> Konditionen die von Mischgruppe geerbt werden
            //Kontraktpositionen ohne Konditionen ==> Konditionen die von Mischgruppe geerbt werden oder ggf positionen entfernen!
            //Kontraktpositionen ohne Konditionen und ohne Mindestmenge ==> immer Position löschen!
            foreach (var kontrakt in kontrakte)
            {
                // Scans all positions once per contract and keeps those of the current contract,
                // grouping them by mix group with MischgruppePoco.KeyEqComparer.
                foreach (var mgkp in kontraktPositionen.Where(p => p.Value.ZuKontrakt.EqualsKey(kontrakt.Value)).GroupBy(p => p.Value.TeilVonMg, p => p, MischgruppePoco.KeyEqComparer))
                {
                    KeyValuePair<ConditionKey, KonditionPoco>? conditionForMg = null;
                    if (mgkp.Key != null)
                        conditionForMg = konditionen.SingleOrDefault(k => k.Value.ZuMischgruppe != null && k.Value.ZuMischgruppe.EqualsKey(mgkp.Key));

                    foreach (var kp in mgkp)
                    {
                        // Positions that already have a condition of their own keep it and are
                        // skipped.
                        if (!konditionen.Any(k => k.Value.ZuKontraktPosition != null && k.Value.ZuKontraktPosition.EqualsKey(kp.Value)))
                        {
                            if (conditionForMg?.Value != null)
                            {
                                // The copy gets Id 0 so that Insert creates a new row. It is
                                // detached from the mix group and attached to this position. It is
                                // not added to konditionen.
                                var kondition = conditionForMg.Value.Value.Copy();
                                kondition.Id = 0;
                                kondition.ZuMischgruppe = null;
                                kondition.ZuKontraktPosition = kp.Value;
                                // Only for Einschreibung contracts whose target quantity is
                                // calculated per contract (P_Kontrakt) is the copied
                                // EinschreiberZielmenge reset to 0.
                                if (kontrakt.Value.Periode == KontraktPeriodeEnum.Einschreibung && kontrakt.Value.AbruferZielmengenBerechnung == AbruferZielmengenBerechnungEnum.P_Kontrakt)
                                {
                                    kondition.EinschreiberZielmenge = 0;
                                }

                                _konditionDao.Insert(kondition);
                                Logger.LogTrace($"Kontraktposition {kp.Key} ID: {kp.Value.Id} hat Kondition von MG {mgkp.Key.Id} erhalten!");
                            }
                            else
                            {
                                // A position with neither its own nor an inherited condition is
                                // removed only when its Mindestmenge is 0. Positions with a
                                // minimum quantity stay without a condition.
                                if (kp.Value.Mindestmenge == 0)
                                {
                                    Logger.LogWarning($"Kontraktposition ID: {kp.Key} ID: {kp.Value.Id} ohne Kondition wird entfernt!");
                                    _kontraktPositionDao.Delete(kp.Value);
                                }
                            }
                        }
                    }

                    // This uses a database query issued after the deletions above, so a mix group
                    // whose positions were all just removed is deleted as well. Mix groups that
                    // never had a position form no group and are not reached here.
                    if (mgkp.Key != null && !_kontraktPositionDao.FindByFKeyTeilVonMg(mgkp.Key).Any())
                    {
                        Logger.LogWarning($"Mischgruppe {mgkp.Key.Id} [{mgkp.Key.Bezeichnung}] hat keine Kontraktpositionen und wird entfernt.");
                        _mischgruppeDao.Delete(mgkp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the static AktionenService.GenerateAktionsSums with the imported orders,
        /// order discounts and this job's DAOs. It runs inside the import transaction.
        /// </summary>
        private void GenerateSums(AktionenSessionPoco session, List<AktionenAuftragPoco> auftraege, List<AktionenAuftragRabattPoco> auftragRabatte)
        {
            AktionenService.GenerateAktionsSums(session, auftraege, auftragRabatte, _kontraktDao, _kontraktPositionDao, _konditionDao, _mischgruppeDao, _konditionStaffelDao, Logger);
        }

        /// <summary>
        /// Builds one agreement request with the configured webservice customer id, the shared key
        /// date and the requested entity. The call is wrapped in DoRetry, labelled by entity name.
        /// Each caller reads a single array from the returned response.
        /// </summary>
        private AgreementResponseComplexType FetchFromSAP(AgreementRequestComplexTypeEntity type)
        {
            var req = new AgreementRequestComplexType()
            {
                CustomerId = Einstellungen.WebserviceIDF,
                KeyDate = _abrufDatum,
                Entity = type
            };
            Logger.LogInformation($"Lade {type} für CustomerId {req.CustomerId} KeyDate {req.KeyDate:d}...");
            return DoRetry( type.ToString(), () => _agreementClient.Agreement_O(req));
        }

        /// <summary>
        /// ExtractedOn is used only when the response marks it as specified. Otherwise
        /// DateTime.MinValue is returned.
        /// </summary>
        private (ContractComplexType[] contracts, DateTime extractDateTime) FetchContracts()
        {
            var response = FetchFromSAP(AgreementRequestComplexTypeEntity.Contract);
            return (response.Contracts, response.ExtractedOnSpecified ? response.ExtractedOn : DateTime.MinValue);
        }

        /// <summary>
        /// Inserts each contract and indexes it by ContractKey. The array is non-null here because
        /// FetchData returns early on null. A repeated ConditionContract/KeyDate pair makes Add
        /// throw ArgumentException after the row was inserted, which fails the run and rolls it
        /// back.
        /// </summary>
        private Dictionary<ContractKey, KontraktPoco> ProcessContracts(ContractComplexType[] contracts, AktionenSessionPoco session)
        {
            Logger.LogInformation("Verarbeite Kontrakte...");

            var result = new Dictionary<ContractKey, KontraktPoco>(contracts.Length);
            foreach (var respCont in contracts)
            {
                var kontrakt = GetKontrakt(respCont, session);
                var key = new ContractKey(respCont);

                _kontraktDao.Insert(kontrakt);
                result.Add(key, kontrakt);
            }
            return result;
        }

        /// <summary>
        /// Identifies a contract by ConditionContract and KeyDate. One constructor per SAP type
        /// pulls these two fields, so child records can find their parent contract in the
        /// dictionary built by ProcessContracts.
        /// </summary>
        private readonly struct ContractKey
        {
            private readonly string _conditionContract;
            private readonly DateTime _keyDate;

            public ContractKey(ContractComplexType c)
            {
                _conditionContract = c.ConditionContract;
                _keyDate = c.KeyDate;
            }

            public ContractKey(MixGroupComplexType m)
            {
                _conditionContract = m.ConditionContract;
                _keyDate = m.KeyDate;
            }

            public ContractKey(ContractPositionComplexType contractPosition)
            {
                _conditionContract = contractPosition.ConditionContract;
                _keyDate = contractPosition.KeyDate;
            }

            public ContractKey(ConditionComplexType condition)
            {
                _conditionContract = condition.ConditionContract;
                _keyDate = condition.KeyDate;
            }

            public ContractKey(SalesOrdersComplexType order)
            {
                _conditionContract = order.ConditionContract;
                _keyDate = order.KeyDate;
            }

            public bool Equals(ContractKey other)
            {
                // Strings are compared with ==, which is ordinal and case-sensitive. Two null ids
                // compare equal.
                return _conditionContract == other._conditionContract && _keyDate.Equals(other._keyDate);
            }

            public override bool Equals(object? obj)
            {
                return obj is ContractKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                // unchecked lets the multiply-by-397 combination wrap on overflow instead of
                // throwing in a checked build.
                unchecked
                {
                    return ((_conditionContract != null ? _conditionContract.GetHashCode() : 0) * 397) ^ _keyDate.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Maps one SAP contract onto a new KontraktPoco tied to the session. Any unknown code in
        /// the category, transferer, payout, call-off target or overlap fields throws
        /// FormatException from the decoders, which aborts the whole import.
        /// </summary>
        private KontraktPoco GetKontrakt(ContractComplexType respCont, AktionenSessionPoco session)
        {
            var kontrakt = new KontraktPoco
            {
                ZuAktionenSession = session,
                SAPId = respCont.ConditionContract,
                Bezeichnung = respCont.ExternalNumber,
                GueltigVon = respCont.DateFrom,
                GueltigBis = respCont.DateTo
            };

            // Repeated contracts are stored as open-ended, so GueltigBis becomes null and DateTo
            // is discarded.
            if (respCont.Repeated)
                kontrakt.GueltigBis = null;

            kontrakt.Periode = DecodePeriode(respCont.ContractCategory, respCont.GroupKey);

            if (respCont.CallOffMaxStartSpecified)
                kontrakt.AbruferEinschreibungBis = respCont.CallOffMaxStart;

            // A missing or non-numeric RepeatAllowed leaves repeats at 0, so "" results in zero
            // repetitions. The same applies to CollectionPeriod below.
            _ = int.TryParse(respCont.RepeatAllowed, out var repeats);
            kontrakt.AbruferWiederholungen = repeats;
            kontrakt.AbruferZielmengenBerechnung = DecodeAbruferZielmengenBerechnung(respCont.CallOfTargets);
            kontrakt.Ueberweiser = DecodeUeberweiser(respCont.Transferer);
            kontrakt.NaechsteEndabrechnung = respCont.SettlDate;
            _ = int.TryParse(respCont.CollectionPeriod, out var maxDur);
            kontrakt.AbruferMaximaldauer = maxDur;
            kontrakt.Auszahlung = DecodeAuszahlung(respCont.Payout);


            // The purchase value includes the transferer share only for the Ignorieren and Pharma
            // transferer types. The default arm cannot be reached with values that
            // DecodeUeberweiser returns.
            switch (kontrakt.Ueberweiser)
            {
                case KontraktUeberweiserEnum.Keiner:
                    kontrakt.EinkaufWert = kontrakt.EinkaufWertOhneUeberweiser;
                    break;
                case KontraktUeberweiserEnum.Ignorieren:
                case KontraktUeberweiserEnum.Pharma:
                    kontrakt.EinkaufWert = kontrakt.EinkaufWertOhneUeberweiser + kontrakt.EinkaufWertUeberweiser;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            kontrakt.Mindestwert = respCont.MinPurchasingAmount;
            kontrakt.Text = respCont.Text;
            kontrakt.Ueberschneidung = DecodeUeberschneidung(respCont.OverlapRule);

            // Without an external number the name is built from the period and the SAP id.
            // Example: Periode Einschreibung with SAPId "X" becomes "Einschreibung X".
            if (string.IsNullOrEmpty(kontrakt.Bezeichnung))
            {
                switch (kontrakt.Periode)
                {
                    case KontraktPeriodeEnum.Auftragskontrakt:
                        kontrakt.Bezeichnung = "Auftragskontrakt " + kontrakt.SAPId;
                        break;
                    case KontraktPeriodeEnum.Sammelkontrakt:
                        kontrakt.Bezeichnung = "Sammelkontrakt " + kontrakt.SAPId;
                        break;
                    case KontraktPeriodeEnum.Einschreibung:
                        kontrakt.Bezeichnung = "Einschreibung " + kontrakt.SAPId;
                        break;
                }
            }

            return kontrakt;
        }

        /// <summary>
        /// Maps ContractCategory to a period. CI and VI are order contracts. VJ and VP are order
        /// contracts only when GroupKey is "1", and otherwise they leave the switch and become
        /// Sammelkontrakt; for example VP with GroupKey "2" gives Sammelkontrakt. VA is
        /// Einschreibung. Any other category, including null, throws.
        /// </summary>
        private KontraktPeriodeEnum DecodePeriode(string respContContractCategory, string respContGroupKey)
        {
            switch (respContContractCategory)
            {
                case "CI":
                    return KontraktPeriodeEnum.Auftragskontrakt;
                case "VI":
                    return KontraktPeriodeEnum.Auftragskontrakt;
                case "VJ":
                case "VP":
                    if (respContGroupKey == "1")
                        return KontraktPeriodeEnum.Auftragskontrakt;
                    break;
                case "VA":
                    return KontraktPeriodeEnum.Einschreibung;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodePeriode: " + respContContractCategory);
            }

            return KontraktPeriodeEnum.Sammelkontrakt;
        }
        
        /// <summary>
        /// Payout must be "A" or "E". Null and "" both reach the default branch and throw.
        /// </summary>
        private KontraktAuszahlungEnum DecodeAuszahlung(string respContPayout)
        {
            switch (respContPayout)
            {
                case "A":
                    return KontraktAuszahlungEnum.Abscannung;
                case "E":
                    return KontraktAuszahlungEnum.Einlösung;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeAuszahlung: " + respContPayout);
            }
        }
        
        /// <summary>
        /// "03" and "04" both mean no overlap. Every other code, including null, throws.
        /// </summary>
        private KontraktUeberschneidungEnum DecodeUeberschneidung(string respContOverlapRule)
        {
            switch (respContOverlapRule)
            {
                case "01":
                    return KontraktUeberschneidungEnum.Zuerst;
                case "02":
                    return KontraktUeberschneidungEnum.Eindeutig;
                case "03":
                case "04":
                    return KontraktUeberschneidungEnum.Keine;
                case "05":
                    return KontraktUeberschneidungEnum.Zulässig;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeUeberschneidung: " + respContOverlapRule);
            }
        }
        /// <summary>
        /// An empty, null or "1" transferer all mean no transferer. This decides which purchase
        /// sums are combined into EinkaufMenge and EinkaufWert for the contract, its positions and
        /// its conditions.
        /// </summary>
        private KontraktUeberweiserEnum DecodeUeberweiser(string respContTransferer)
        {
            switch (respContTransferer)
            {
                case "":
                case null:
                case "1":
                    return KontraktUeberweiserEnum.Keiner;
                case "2":
                    return KontraktUeberweiserEnum.Ignorieren;
                case "3":
                    return KontraktUeberweiserEnum.Pharma;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeUeberweiser: " + respContTransferer);
            }
        }

        /// <summary>
        /// A missing value defaults to per-contract target calculation (P_Kontrakt), which
        /// PostProcessData checks when it copies conditions.
        /// </summary>
        private AbruferZielmengenBerechnungEnum? DecodeAbruferZielmengenBerechnung(string respContCallOfTargets)
        {
            switch (respContCallOfTargets)
            {
                case "":
                case null:
                    return AbruferZielmengenBerechnungEnum.P_Kontrakt;
                case "1":
                    return AbruferZielmengenBerechnungEnum.P_Kontrakt_Position;
                case "2":
                    return AbruferZielmengenBerechnungEnum.Positionsgenau;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeAbruferZielmengenBerechnung: " + respContCallOfTargets);
            }
        }

        private JALRINIX.DataService.Modules.SAP.Agreement.MixGroupComplexType[] FetchMixGroups()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.MixGroup).MixGroups;
        }

        /// <summary>
        /// Inserts each mix group and indexes it by MixGroupKey. Unlike the contract positions,
        /// conditions and scales, a null array is accepted here and yields an empty dictionary. A
        /// duplicate key throws ArgumentException.
        /// </summary>
        private Dictionary<MixGroupKey, MischgruppePoco> ProcessMixGroups(MixGroupComplexType[] mixGroups, Dictionary<ContractKey, KontraktPoco> kontrakte, AktionenSessionPoco session)
        {
            Logger.LogInformation("Verarbeite Mischgruppen...");

            var result = new Dictionary<MixGroupKey, MischgruppePoco>(mixGroups?.Length ?? 0);

            if (mixGroups == null)
                return result;

            foreach (var respMg in mixGroups)
            {
                var mischgruppe = GetMischgruppe(respMg, kontrakte, session);
                var key = new MixGroupKey(respMg);

                _mischgruppeDao.Insert(mischgruppe);
                result.Add(key, mischgruppe);
            }
            return result;
        }

        /// <summary>
        /// Identifies a mix group by contract, key date and mix-group name. Conditions and contract
        /// positions build the same key from their own fields to find their mix group.
        /// </summary>
        private readonly struct MixGroupKey
        {
            private readonly string _conditionContract;
            private readonly DateTime _keyDate;
            private readonly string _mixGroup;

            public MixGroupKey(MixGroupComplexType m)
            {
                _conditionContract = m.ConditionContract;
                _keyDate = m.KeyDate;
                _mixGroup = m.MixGroup;
            }

            public MixGroupKey(ConditionComplexType condition)
            {
                _conditionContract = condition.ConditionContract;
                _keyDate = condition.KeyDate;
                _mixGroup = condition.MixGroup;
            }

            public MixGroupKey(ContractPositionComplexType contractPosition)
            {
                _conditionContract = contractPosition.ConditionContract;
                _keyDate = contractPosition.KeyDate;
                _mixGroup = contractPosition.MixGroup;
            }

            public override string ToString() => $"[Kontrakt {_conditionContract} KeyDate {_keyDate:d} MixGroup {_mixGroup}]";


            public bool Equals(MixGroupKey other)
            {
                return _conditionContract == other._conditionContract && _keyDate.Equals(other._keyDate) && _mixGroup == other._mixGroup;
            }

            public override bool Equals(object? obj)
            {
                return obj is MixGroupKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (_conditionContract != null ? _conditionContract.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ _keyDate.GetHashCode();
                    hashCode = (hashCode * 397) ^ (_mixGroup != null ? _mixGroup.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when a mix group names a contract/key date that
        /// was not among the delivered contracts. Repeated mix groups get an open end date.
        /// </summary>
        private MischgruppePoco GetMischgruppe(JALRINIX.DataService.Modules.SAP.Agreement.MixGroupComplexType respMg, Dictionary<ContractKey, KontraktPoco> kontrakte, AktionenSessionPoco session)
        {
            var mischgruppe = new MischgruppePoco
            {
                ZuAktionenSession = session,
                ZuKontrakt = kontrakte[new ContractKey(respMg)],
                Bezeichnung = respMg.MixGroup,
                GueltigVon = respMg.DateFrom,
                GueltigBis = respMg.DateTo,
            };

            if (respMg.Repeated)
                mischgruppe.GueltigBis = null;

            return mischgruppe;
        }

        private ContractPositionComplexType[] FetchContractPositions()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.ContractPosition).ContractPositions;
        }

        /// <summary>
        /// Inserts each position and indexes it by contract, key date and material number. A
        /// repeated key throws ArgumentException after the insert.
        /// </summary>
        private Dictionary<ContractPositionKey, KontraktPositionPoco> ProcessContractPositions(ContractPositionComplexType[] contractPositions, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, AktionenSessionPoco session)
        {
            Logger.LogInformation("Verarbeite Kontraktpositionen...");

            var result = new Dictionary<ContractPositionKey, KontraktPositionPoco>(contractPositions.Length);
            foreach (var respKp in contractPositions)
            {
                var kontraktPosition = GetKontraktPosition(respKp, kontrakte, mischgruppen, session);
                var key = new ContractPositionKey(respKp);
                _kontraktPositionDao.Insert(kontraktPosition);
                result.Add(key, kontraktPosition);
            }

            return result;
        }

        /// <summary>
        /// Identifies a contract position by contract, key date and material number. Conditions and
        /// sales orders read their Matnr field into the same slot to match positions.
        /// </summary>
        private readonly struct ContractPositionKey
        {
            private readonly string _conditionContract;
            private readonly DateTime _keyDate;
            private readonly string _matNr;

            public ContractPositionKey(ContractPositionComplexType c)
            {
                _conditionContract = c.ConditionContract;
                _keyDate = c.KeyDate;
                _matNr = c.MatNr;
            }

            public ContractPositionKey(ConditionComplexType condition)
            {
                _conditionContract = condition.ConditionContract;
                _keyDate = condition.KeyDate;
                _matNr = condition.Matnr;
            }

            public ContractPositionKey(SalesOrdersComplexType order)
            {
                _conditionContract = order.ConditionContract;
                _keyDate = order.KeyDate;
                _matNr = order.Matnr;
            }

            public override string ToString() => $"[Kontrakt {_conditionContract} KeyDate {_keyDate:d} MatNr {_matNr}]";

            public bool Equals(ContractPositionKey other)
            {
                return _conditionContract == other._conditionContract && _keyDate.Equals(other._keyDate) && _matNr == other._matNr;
            }

            public override bool Equals(object? obj)
            {
                return obj is ContractPositionKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (_conditionContract != null ? _conditionContract.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ _keyDate.GetHashCode();
                    hashCode = (hashCode * 397) ^ (_matNr != null ? _matNr.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Builds a position tied to its contract and, when MixGroup is non-empty, to its mix
        /// group. Both lookups use the indexer and throw if the parent is missing. int.Parse throws
        /// on a non-numeric PZN.
        /// </summary>
        private KontraktPositionPoco GetKontraktPosition(ContractPositionComplexType respKp, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, AktionenSessionPoco session)
        {
            var kontraktPosition = new KontraktPositionPoco
            {
                ZuAktionenSession = session,
                ZuKontrakt = kontrakte[new ContractKey(respKp)],
                PZN = int.Parse(respKp.PZN)
            };

            if (!string.IsNullOrEmpty(respKp.MixGroup))
                kontraktPosition.TeilVonMg = mischgruppen[new MixGroupKey(respKp)];

            kontraktPosition.GueltigVon = respKp.DateFrom;
            kontraktPosition.GueltigBis = respKp.DateTo;

            // SAP quantities are decimal and are truncated toward the lower integer, so 2.9
            // becomes 2. When the quantity is not specified, the property keeps its default.
            if (respKp.QuantitySpecified)
                kontraktPosition.Mindestmenge = (int) Math.Floor(respKp.Quantity);

            if (respKp.MaxQuantitySpecified)
                kontraktPosition.Maximalmenge = (int) Math.Floor(respKp.MaxQuantity);

            kontraktPosition.Text = respKp.Text;
            kontraktPosition.Bezeichnung = respKp.Maktx;
            kontraktPosition.Hersteller = respKp.ManufactName;

            if (_suchtgiftKZ.Contains(respKp.HV_Rezeptz))
                kontraktPosition.SuchtgiftKennzeichen = SuchtgiftKennzeichenEnum.B;

            kontraktPosition.Lagerhinweis = DecodeLagerhinweis(respKp.TempB);
            kontraktPosition.Kodex = DecodeKodex(respKp.HV_Eko);
            kontraktPosition.KodexFolgemonat = DecodeKodex(respKp.HV_Eko_Next);
            kontraktPosition.AEP = respKp.AEP;

            if (respKp.AEP_NewSpecified)
                kontraktPosition.AEPFolgemonat = respKp.AEP_New;

            // Uses the parent contract's transferer type so that the position sums follow the same
            // rule as in GetKontrakt.
            switch (kontraktPosition.ZuKontrakt.Ueberweiser)
            {
                case KontraktUeberweiserEnum.Keiner:
                    kontraktPosition.EinkaufMenge = kontraktPosition.EinkaufMengeOhneUeberweiser;
                    kontraktPosition.EinkaufWert = kontraktPosition.EinkaufWertOhneUeberweiser;
                    break;
                case KontraktUeberweiserEnum.Ignorieren:
                case KontraktUeberweiserEnum.Pharma:
                    kontraktPosition.EinkaufMenge = kontraktPosition.EinkaufMengeOhneUeberweiser + kontraktPosition.EinkaufMengeUeberweiser;
                    kontraktPosition.EinkaufWert = kontraktPosition.EinkaufWertOhneUeberweiser + kontraktPosition.EinkaufWertUeberweiser;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return kontraktPosition;
        }

        /// <summary>
        /// Empty or null maps to no code. Each known letter maps to one colour value or
        /// NichtKodiert, and any other letter throws. The same decoder serves both the current and
        /// the next month's field.
        /// </summary>
        private ArtikelKodexEnum? DecodeKodex(string respKpHvEko)
        {
            switch (respKpHvEko)
            {
                case "":
                case null:
                    return null;
                case "G":
                    return ArtikelKodexEnum.Gruen;
                case "Y":
                    return ArtikelKodexEnum.Gelb;
                case "R":
                    return ArtikelKodexEnum.Rot;
                case "N":
                    return ArtikelKodexEnum.NichtKodiert;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeKodex: " + respKpHvEko);
            }
        }

        /// <summary>
        /// "M", "T" and "U" all map to Tiefkuehl. Empty or null means no storage note.
        /// </summary>
        private ArtikelLagerhinweisEnum? DecodeLagerhinweis(string respKpTempB)
        {
            switch (respKpTempB)
            {
                case "":
                case null:
                    return null;
                case "K":
                    return ArtikelLagerhinweisEnum.Kuehl;
                case "E":
                    return ArtikelLagerhinweisEnum.LagerungEilig;
                case "M":
                case "T":
                case "U":
                    return ArtikelLagerhinweisEnum.Tiefkuehl;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeLagerhinweis: " + respKpTempB);
            }
        }

        private ConditionComplexType[] FetchConditions()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.Condition).Conditions;
        }

        /// <summary>
        /// Builds the conditions and the map from call-off contract ids to contracts. A condition
        /// that GetKondition rejects is recorded in verworfeneKonditionen and skipped. For a
        /// repeated key only the first condition is inserted and later ones are just logged.
        /// </summary>
        private (Dictionary<ConditionKey, KonditionPoco>, Dictionary<string, string>) ProcessConditions(ConditionComplexType[] conditions, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, Dictionary<ContractPositionKey, KontraktPositionPoco> kontraktPositionen, HashSet<ConditionKey> verworfeneKonditionen, AktionenSessionPoco session)
        {
            Logger.LogInformation("Verarbeite Konditionen...");

            var result = new Dictionary<ConditionKey, KonditionPoco>(conditions.Length);
            var abrufer2ContractDict = new Dictionary<string, string>();
            foreach (var respKond in conditions)
            {
                var kondition = GetKondition(respKond, kontrakte, mischgruppen, kontraktPositionen, session);
                var key = new ConditionKey(respKond);

                if (kondition == null)
                {
                    Logger.LogInformation($"Kondition {key} ungültig und wird verworfen!");
                    if (!verworfeneKonditionen.Contains(key))
                    {
                        verworfeneKonditionen.Add(key);
                    }
                    else
                    {
                        Logger.LogWarning("Kondition war mehrfach vorhanden!");
                    }
                    continue;
                }

                // Only the first contract seen for a call-off id is kept. The mapping is recorded
                // before the duplicate check, so a condition that is skipped as a duplicate can
                // still supply it.
                if (!string.IsNullOrEmpty(kondition.EinschreiberSAPId) && !abrufer2ContractDict.ContainsKey(kondition.EinschreiberSAPId))
                    abrufer2ContractDict.Add(kondition.EinschreiberSAPId, respKond.ConditionContract);

                if (!result.ContainsKey(key))
                {
                    result.Add(key, kondition);
                    _konditionDao.Insert(kondition);
                }
                else
                {
                    Logger.LogWarning($"Kondition {key} mehrfach vorhanden!");
                }
            }
            return (result, abrufer2ContractDict);
        }

        /// <summary>
        /// Identifies a condition by six fields. For a scale to find its condition, the condition's
        /// unused Matnr or MixGroup must be "" rather than null, because the scale constructor sets
        /// the unused one to "" and == treats null and "" as different.
        /// </summary>
        private readonly struct ConditionKey
        {
            private readonly string _conditionContract;
            private readonly DateTime _keyDate;
            private readonly string _matNr;
            private readonly string _mixGroup;
            private readonly DateTime _dateFrom;
            private readonly DateTime _dateTo;

            public ConditionKey(ConditionComplexType condition)
            {
                _conditionContract = condition.ConditionContract;
                _keyDate = condition.KeyDate;
                _matNr = condition.Matnr;
                _mixGroup = condition.MixGroup;
                _dateFrom = condition.DateFrom;
                _dateTo = condition.DateTo;
            }

            /// <summary>
            /// Scales carry both Matnr and MixGroup. This constructor builds either the
            /// position-level or the mix-group-level condition key by blanking the other field.
            /// GetKonditionStaffel builds both variants and looks each one up.
            /// </summary>
            public ConditionKey(ConditionScaleComplexType conditionScale, ConditionScaleKeyType keyType)
            {
                _conditionContract = conditionScale.ConditionContract;
                _keyDate = conditionScale.KeyDate;
                switch (keyType)
                {
                    case ConditionScaleKeyType.ContractPosition:
                        _matNr = conditionScale.Matnr;
                        _mixGroup = "";
                        break;
                    case ConditionScaleKeyType.MixGroup:
                        _matNr = "";
                        _mixGroup = conditionScale.MixGroup;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(keyType), keyType, null);
                }

                _dateFrom = conditionScale.DateFrom;
                _dateTo = conditionScale.DateTo;
            }

            public override string ToString() => $"[Kontrakt {_conditionContract} KeyDate {_keyDate:d} MatNr {_matNr} MixGroup {_mixGroup} DateFrom {_dateFrom:d} DateTo {_dateTo:d}]";

            public bool Equals(ConditionKey other)
            {
                return _conditionContract == other._conditionContract && _keyDate.Equals(other._keyDate) && _matNr == other._matNr && _mixGroup == other._mixGroup && _dateFrom.Equals(other._dateFrom) && _dateTo.Equals(other._dateTo);
            }

            public override bool Equals(object? obj)
            {
                return obj is ConditionKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (_conditionContract != null ? _conditionContract.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ _keyDate.GetHashCode();
                    hashCode = (hashCode * 397) ^ (_matNr != null ? _matNr.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (_mixGroup != null ? _mixGroup.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ _dateFrom.GetHashCode();
                    hashCode = (hashCode * 397) ^ _dateTo.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Builds a condition tied to a contract position and/or a mix group. A missing contract
        /// throws, but a missing position or mix group returns null so the caller discards the
        /// condition. The contract's transferer type selects the purchase sums as elsewhere.
        /// </summary>
        private KonditionPoco? GetKondition(ConditionComplexType respKond, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, Dictionary<ContractPositionKey, KontraktPositionPoco> kontraktPositionen, AktionenSessionPoco session)
        {
            var kondition = new KonditionPoco
            {
                ZuAktionenSession = session
            };

            var kontrakt = kontrakte[new ContractKey(respKond)];

            if (!string.IsNullOrEmpty(respKond.Matnr))
            {
                var kpKey = new ContractPositionKey(respKond);
                if (kontraktPositionen.TryGetValue(kpKey, out var kp))
                {
                    kondition.ZuKontraktPosition = kp;
                }
                else
                {
                    Logger.LogError($"Kontraktposition {kpKey} für aktuelle Kondition nicht gefunden!");
                    return null;
                }
            }

            if (!string.IsNullOrEmpty(respKond.MixGroup))
            {
                var mgKey = new MixGroupKey(respKond);
                if (mischgruppen.TryGetValue(mgKey, out var mischgruppe))
                {
                    kondition.ZuMischgruppe = mischgruppe;
                }
                else
                {
                    Logger.LogError($"Mischgruppe {mgKey} für aktuelle Kondition nicht gefunden!");
                    return null;
                }
            }

            // When both references resolve, the position wins. Clearing MixGroup on the response
            // object matters because ProcessConditions builds the ConditionKey afterwards, so the
            // key then has MixGroup "" and matches position-level scale keys.
            if (kondition.ZuKontraktPosition != null && kondition.ZuMischgruppe != null)
            {
                Logger.LogError($"Kondition {new ConditionKey(respKond)} hat Referenz auf KP und MG!");
                respKond.MixGroup = string.Empty;
                kondition.ZuMischgruppe = null;
            }

            kondition.GueltigVon = respKond.DateFrom;
            kondition.GueltigBis = respKond.DateTo;
            // Repeated conditions have no end date.
            if (respKond.Repeated)
                kondition.GueltigBis = null;

            kondition.Rabattform = DecodeRabattform(respKond.DiscountType);

            kondition.EinschreiberSAPId = respKond.Sub_ConditionContract;


            // Optional numeric fields that are missing or non-numeric leave their properties
            // unset. The same rule applies to the repeat day and repeat count below.
            if (int.TryParse(respKond.CallOffQtyTotal, out var einschreiberZielmenge))
                kondition.EinschreiberZielmenge = einschreiberZielmenge;

            if (respKond.Sub_DateFromSpecified)
                kondition.EinschreiberVon = respKond.Sub_DateFrom;

            if (respKond.Sub_DateToSpecified)
                kondition.EinschreiberBis = respKond.Sub_DateTo;

            if (int.TryParse(respKond.RepeatMinDays, out var einschreiberWiederholungenTage))
                kondition.EinschreiberWiederholungenTage = einschreiberWiederholungenTage;

            if (int.TryParse(respKond.RepeatCount, out var einschreiberWiederholungenAnz))
                kondition.EinschreiberWiederholungenAnz = einschreiberWiederholungenAnz;

            if (respKond.AutoCloseSpecified)
                kondition.EinschreiberEndeBeiZielmenge = respKond.AutoClose;

            kondition.EinschreiberArtRelevanz = DecodeEinschreiberArtRelevanz(respKond.CallOffMatnr);
            kondition.EinschreiberAufstocken = DecodeEinschreiberAufstocken(respKond.StockUpRules);
            kondition.EinschreiberAufstockfaktor = respKond.StockUpFactor;

            switch (kontrakt.Ueberweiser)
            {
                case KontraktUeberweiserEnum.Keiner:
                    kondition.EinkaufMenge = kondition.EinkaufMengeOhneUeberweiser;
                    kondition.EinkaufWert = kondition.EinkaufWertOhneUeberweiser;
                    break;
                case KontraktUeberweiserEnum.Ignorieren:
                case KontraktUeberweiserEnum.Pharma:
                    kondition.EinkaufMenge = kondition.EinkaufMengeOhneUeberweiser + kondition.EinkaufMengeUeberweiser;
                    kondition.EinkaufWert = kondition.EinkaufWertOhneUeberweiser + kondition.EinkaufWertUeberweiser;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return kondition;
        }

        /// <summary>
        /// The SAP discount type must be BR, NR, SP or ZU. Any other value throws FormatException.
        /// </summary>
        private RabattformEnum DecodeRabattform(ConditionComplexTypeDiscountType discountType)
        {
            switch (discountType)
            {
                case ConditionComplexTypeDiscountType.BR:
                    return RabattformEnum.Brutto;
                case ConditionComplexTypeDiscountType.NR:
                    return RabattformEnum.Naturalrabatt;
                case ConditionComplexTypeDiscountType.SP:
                    return RabattformEnum.Preis;
                case ConditionComplexTypeDiscountType.ZU:
                    return RabattformEnum.PreiszuschussProz;
                default:
                    throw new FormatException($"Unbekannter Wert bei DecodeRabattform: {discountType}");
            }
        }

        /// <summary>
        /// "1" and "2" select the two stock-up rules. Empty or null means none.
        /// </summary>
        private EinschreiberAufstockungEnum? DecodeEinschreiberAufstocken(string respKondStockUpRules)
        {
            switch (respKondStockUpRules)
            {
                case "1":
                    return EinschreiberAufstockungEnum.Pack_Anbruchpack_7;
                case "2":
                    return EinschreiberAufstockungEnum.Pack_Anbruchpack_2;
                case "":
                case null:
                    return null;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeEinschreiberAufstocken: " + respKondStockUpRules);
            }
        }

        /// <summary>
        /// Unlike the other decoders, null and "" differ here. Null means no value, while "" means
        /// PZN is not relevant.
        /// </summary>
        private EinschreiberRelevanzEnum? DecodeEinschreiberArtRelevanz(string respKondCallOffMatnr)
        {
            switch (respKondCallOffMatnr)
            {
                case null:
                    return null;
                case "":
                    return EinschreiberRelevanzEnum.OhnePZNRelevant;
                case "1":
                    return EinschreiberRelevanzEnum.PZNRelevant;
                default:
                    throw new FormatException("Unbekannter Wert bei DecodeEinschreiberArtRelevanz: " + respKondCallOffMatnr);
            }
        }

        private ConditionScaleComplexType[] FetchConditionScales()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.ConditionScale).ConditionScales;
        }

        /// <summary>
        /// Inserts scales that belong to surviving conditions. A scale is dropped when its
        /// condition was discarded, or when both Staffelmenge and Staffelwert are missing or zero.
        /// Example: quantity unset and value 0 drops the scale; quantity 0 and value 5 keeps it.
        /// </summary>
        private List<KonditionStaffelPoco> ProcessConditionScales(ConditionScaleComplexType[] conditionScales, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, Dictionary<ContractPositionKey, KontraktPositionPoco> kontraktPositionen, Dictionary<ConditionKey, KonditionPoco> konditionen, HashSet<ConditionKey> verworfeneKonditionen, AktionenSessionPoco session)
        {
            Logger.LogInformation("Verarbeite Staffeln...");
            var result = new List<KonditionStaffelPoco>(conditionScales.Length);

            foreach (var respStaffel in conditionScales)
            {
                var staffel = GetKonditionStaffel(respStaffel, kontrakte, mischgruppen, kontraktPositionen, konditionen, verworfeneKonditionen, session);

                if (staffel == null)
                {
                    Logger.LogInformation("Staffel zu verworfener Kondition wird ebenfalls verworfen! " + GetStaffelInfo(respStaffel));
                    continue;
                }

                if (staffel.Staffelmenge.GetValueOrDefault() == 0)
                {
                    if (staffel.Staffelwert.GetValueOrDefault() == 0.0M)
                    {
                        Logger.LogWarning("Staffel " + GetStaffelInfo(respStaffel) + " hat weder Staffelmenge noch -wert und wird verworfen.");
                        continue;
                    }
                }

                result.Add(staffel);
                _konditionStaffelDao.Insert(staffel);
            }
            return result;
        }

        private enum ConditionScaleKeyType
        {
            ContractPosition,
            MixGroup
        }


        /// <summary>
        /// Builds both candidate condition keys. If either key was discarded, the scale is skipped.
        /// If neither key matches an imported condition, FormatException aborts the run. When both
        /// match, the scale is linked to both conditions.
        /// </summary>
        private KonditionStaffelPoco? GetKonditionStaffel(ConditionScaleComplexType respStaffel, Dictionary<ContractKey, KontraktPoco> kontrakte, Dictionary<MixGroupKey, MischgruppePoco> mischgruppen, Dictionary<ContractPositionKey, KontraktPositionPoco> kontraktPositionen, Dictionary<ConditionKey, KonditionPoco> konditionen, HashSet<ConditionKey> verworfeneKonditionen, AktionenSessionPoco session)
        {
            var kpKey = new ConditionKey(respStaffel, ConditionScaleKeyType.ContractPosition);
            var mgKey = new ConditionKey(respStaffel, ConditionScaleKeyType.MixGroup);

            if (verworfeneKonditionen.Contains(kpKey) || verworfeneKonditionen.Contains(mgKey))
                return null;

            var staffel = new KonditionStaffelPoco
            {
                ZuAktionenSession = session
            };

            staffel.ZuKPKondition = konditionen.GetValueOrDefault(kpKey);
            staffel.ZuMGKondition = konditionen.GetValueOrDefault(mgKey);
            if (staffel.ZuKPKondition == null && staffel.ZuMGKondition == null)
                throw new FormatException("Keine Kondition zu Staffel gefunden: " + GetStaffelInfo(respStaffel));

            if (respStaffel.DiscountFactorSpecified)
                staffel.FaktorRabatt = respStaffel.DiscountFactor;

            if (respStaffel.DiscountFixedPriceSpecified)
                staffel.FixPreis = respStaffel.DiscountFixedPrice;

            // Free-goods and scale quantities are truncated, so 3.7 becomes 3.
            if (respStaffel.FreeGoodsQtySpecified)
                staffel.NaturalrabattMenge = (int) Math.Floor(respStaffel.FreeGoodsQty);

            if (respStaffel.DiscountAmountSpecified)
                staffel.PreisZuschuss = respStaffel.DiscountAmount;

            if (respStaffel.ScaleQuantitySpecified)
                staffel.Staffelmenge = (int) Math.Floor(respStaffel.ScaleQuantity);

            if (respStaffel.ScaleValueSpecified)
                staffel.Staffelwert = respStaffel.ScaleValue;

            // A discount factor is kept only when none of amount, free goods or fixed price is
            // specified. Otherwise it is reset to its default.
            if (respStaffel.DiscountAmountSpecified || respStaffel.FreeGoodsQtySpecified || respStaffel.DiscountFixedPriceSpecified)
                staffel.FaktorRabatt = default;

            return staffel;
        }

        /// <summary>
        /// Describes a scale by its key fields plus LineNumber for log messages, so that scales
        /// sharing a key can be told apart.
        /// </summary>
        private static string GetStaffelInfo(ConditionScaleComplexType respStaffel)
        {
            return $"[Kontrakt {respStaffel.ConditionContract} KeyDate {respStaffel.KeyDate:d} MatNr {respStaffel.Matnr} MixGroup {respStaffel.MixGroup} DateFrom {respStaffel.DateFrom:d} DateTo {respStaffel.DateTo:d} LineNumber {respStaffel.LineNumber} ]";
        }

        private ReplacementComplexType[] FetchReplacements()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.Replacement).Replacements;
        }

        /// <summary>
        /// Inserts one product link per SAP replacement. A null array is treated as no
        /// replacements.
        /// </summary>
        private List<AktionenProduktVerknuepfungPoco> ProcessReplacements(ReplacementComplexType[] replacements, AktionenSessionPoco session)
        {
            if (replacements == null)
                return new List<AktionenProduktVerknuepfungPoco>();

            var result = new List<AktionenProduktVerknuepfungPoco>(replacements.Length);
            foreach (var respReplacement in replacements)
            {
                var prodVerknuepf = GetProduktVerknuepfung(respReplacement, session);
                _produktVerknuepfungDao.Insert(prodVerknuepf);
                result.Add(prodVerknuepf);
            }
            return result;
        }

        /// <summary>
        /// Both PZNs are parsed with int.Parse and throw on non-numeric text. Type V maps to
        /// Vorkauf and N to OhneVorkauf, and any other type throws.
        /// </summary>
        private AktionenProduktVerknuepfungPoco GetProduktVerknuepfung(ReplacementComplexType respReplacement, AktionenSessionPoco session)
        {
            var result = new AktionenProduktVerknuepfungPoco
            {
                Id = 0,
                PZN = int.Parse(respReplacement.PZN_entered),
                RefPZN = int.Parse(respReplacement.PZN_found),
                RefBezeichnung = respReplacement.ArticleFoundText,
                ZuAktionenSession = session
            };

            switch (respReplacement.Type)
            {
                case ReplacementComplexTypeType.V:
                    result.Satzart = ProduktVerknuepfungSatzartEnum.Vorkauf;
                    break;
                case ReplacementComplexTypeType.N:
                    result.Satzart = ProduktVerknuepfungSatzartEnum.OhneVorkauf;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        private SalesOrdersComplexType[] FetchSalesOrders()
        {
            return FetchFromSAP(AgreementRequestComplexTypeEntity.SalesOrder).SalesOrders;
        }

        /// <summary>
        /// salesOrders must not be null. Rows ordered after their key date are ignored. The rest
        /// are grouped by order date, number and position: each group yields one order from its
        /// first row, plus one discount record per row. Example: two rows for the same order line
        /// under two contracts give one AktionenAuftragPoco and two AktionenAuftragRabattPoco.
        /// </summary>
        private (List<AktionenAuftragPoco> auftraege, List<AktionenAuftragRabattPoco> auftragRabatte) ProcessSalesOrders(SalesOrdersComplexType[] salesOrders, Dictionary<ContractKey, KontraktPoco> kontraktDict, Dictionary<ContractPositionKey, KontraktPositionPoco> kpDict, Dictionary<string, string> abrufer2ContractDict, AktionenSessionPoco session)
        {
            var auftraegeList = new List<AktionenAuftragPoco>();
            var auftragRabatteList = new List<AktionenAuftragRabattPoco>();
            var salesOrderGroups = salesOrders.Where(o => o.OrderDate <= o.KeyDate).GroupBy(o => (o.OrderDate, o.OrderNumber, o.OrderPosition)).ToDictionary(o => o.Key, o => o.ToList());

            foreach (var auftragGroup in salesOrderGroups)
            {
                var respOrder = auftragGroup.Value.First();
                var auftrag = GetAuftrag(respOrder, session);
                // The order is inserted before its discounts so the discount records can reference
                // it.
                _aktionenAuftragDao.Insert(auftrag);
                auftraegeList.Add(auftrag);

                foreach (var order in auftragGroup.Value)
                {
                    var auftragRabatt = GetAuftragRabatt(order, auftrag, kontraktDict, kpDict, abrufer2ContractDict, session);
                    _aktionenAuftragRabattDao.Insert(auftragRabatt);
                    auftragRabatteList.Add(auftragRabatt);
                }
            }

            return (auftraegeList, auftragRabatteList);
        }

        /// <summary>
        /// Quantity is truncated to an integer. The order counts as transferred only when
        /// Transferer is exactly "X".
        /// </summary>
        private AktionenAuftragPoco GetAuftrag(SalesOrdersComplexType respOrder, AktionenSessionPoco session)
        {
            return new AktionenAuftragPoco()
            {
                Id = 0,

                BelegDatum = respOrder.OrderDate,
                BelegNummer = respOrder.OrderNumber,
                BelegPositionNummer = respOrder.OrderPosition,

                Menge = (int) Math.Floor(respOrder.BilledQty),
                PZN = int.Parse(respOrder.PZN),
                Wert = respOrder.PurchasingAmount,
                Ueberweiser = respOrder.Transferer == "X",
                ZuAktionenSession = session
            };
        }

        /// <summary>
        /// Links one order row to its contract and, when found, its position. If the row names a
        /// call-off contract, ConditionContract is first replaced on the row itself, so both keys
        /// built next use the parent contract id. A missing contract throws; a missing position
        /// only logs a warning and leaves ZuKontraktPosition unset.
        /// </summary>
        private AktionenAuftragRabattPoco GetAuftragRabatt(SalesOrdersComplexType order, AktionenAuftragPoco auftrag, Dictionary<ContractKey, KontraktPoco> kontraktDict, Dictionary<ContractPositionKey, KontraktPositionPoco> kpDict, Dictionary<string, string> abrufer2ContractDict, AktionenSessionPoco session)
        {
            if (abrufer2ContractDict.TryGetValue(order.ConditionContract, out var contract))
                order.ConditionContract = contract;

            var contractKey = new ContractKey(order);
            var kpKey = new ContractPositionKey(order);

            // RabattBisher is 0 when SAP does not specify a purchasing discount.
            // RabattBereitsAusbezahlt is copied as delivered.
            var auftragRabatt = new AktionenAuftragRabattPoco()
            {
                Id = 0,
                ZuAktionenSession = session,
                ZuAktionenAuftrag = auftrag,
                ZuKontrakt = kontraktDict[contractKey],
                RabattBisher = order.PurchasingDiscountSpecified ? order.PurchasingDiscount : 0.0M,
                RabattBereitsAusbezahlt = order.PurchasingDiscount_Settled
            };

            if (kpDict.TryGetValue(kpKey, out var kp))
            {
                auftragRabatt.ZuKontraktPosition = kp;
            }
            else
            {
                Logger.LogWarning($"Auftrag [Id {auftrag.Id} Nummer {auftrag.BelegNummer} Position {auftrag.BelegPositionNummer} PZN {auftrag.PZN}] konnte zu keiner Kontraktposition zugeordnet werden!");
            }

            return auftragRabatt;
        }
    }
}
