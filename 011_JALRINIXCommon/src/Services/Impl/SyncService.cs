/*
 * Tracks how up to date the background synchronisations are, lets callers start them, answers
 * capability queries per sync action, and exports agenda entries through a sync. Subscribing to
 * SyncStatusChanged starts a one-minute timer that calls TryUpdateState. That method reads the
 * last success date of every sync type, folds the dates into oldest-per-group values and per-type
 * staleness flags, and publishes a new SyncState only when it differs from CurrentState.
 * HasSyncIssues reads that cached state. Capabilities come from the remote sync client, are cached
 * per action for an hour, and fall back to a table keyed by the Wawi type on communication errors.
 * ExportAgenda reloads and marks agenda rows in one transaction, commits, runs the sync, then
 * reloads and finalises the rows in a second transaction.
 */
using QUAVABEX.Collections;
using QUAVABEX.Threading;
using Obleza.DB;
using Obleza.DB.DAO;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Ermöglicht einen Sync-Aufruf sowie das Abfragen des aktuellen Stati der Synchronisierung
    /// </summary>
    public class SyncService : ISyncService
    {
        /// <summary>
        /// Wenn ein Sync mehr als die angegebenen Stunden zurück liegt, wird der Sync Zeitpunkt als veraltet angesehen.
        /// </summary>
        private static readonly TimeSpan _syncTimeout = new TimeSpan(hours: 4, minutes: 0, seconds: 0);

        /// <summary>
        /// Ab der gegebenen Zeitspanne wird der Sync-Status als veraltet angesehen.
        /// </summary>
        private static readonly TimeSpan _updateStateTimeout = new TimeSpan(hours: 0, minutes: 5, seconds: 0);

        /// <summary>
        /// Alle wie lange soll eine Aktualisierung des Sync-Status stattfinden.
        /// </summary>
        private static readonly TimeSpan _updateStateInterval = new TimeSpan(hours: 0, minutes: 1, seconds: 0);

        /// <summary>
        /// Stellt alle SAP-Entities dar
        /// </summary>
        public static IImmutableList<SynchronizedEntityEnum> SapEntities { get; } = new List<SynchronizedEntityEnum>
        {
            SynchronizedEntityEnum.Holidays,
            SynchronizedEntityEnum.HolidayJurisdictions,
            SynchronizedEntityEnum.Artikellizenzen,
            SynchronizedEntityEnum.SapSubstitutionen,
            SynchronizedEntityEnum.SapPreisgruppenArtikelPreise,
            SynchronizedEntityEnum.EKAnritzErmittlungenAbrufen,
            SynchronizedEntityEnum.ErhalteImportVorgaenge,
        }.ToImmutableList();

        /// <summary>
        /// Stellt alle Wawi-Entities dar
        /// </summary>
        public static IImmutableList<SynchronizedEntityEnum> ErpEntities { get; } = new List<SynchronizedEntityEnum>
        {
            SynchronizedEntityEnum.BackorderErpPull,
            SynchronizedEntityEnum.BackorderCancelErp,
            SynchronizedEntityEnum.AktionenErpPull,
            SynchronizedEntityEnum.BatchRecalls,
            SynchronizedEntityEnum.BackorderErp,
            SynchronizedEntityEnum.BatchRecallPull,
            SynchronizedEntityEnum.BackorderCancelErpPull,
            SynchronizedEntityEnum.Aktionen,
            SynchronizedEntityEnum.Retouren,
            SynchronizedEntityEnum.AblaeufePruefen,
        }.ToImmutableList();

        /// <summary>
        /// Stellt alle ePharm-Entities dar
        /// </summary>
        public static IImmutableList<SynchronizedEntityEnum> EPharmGhEntities { get; } = new List<SynchronizedEntityEnum>
        {
            SynchronizedEntityEnum.EPharmGhHerDeliveries,
            SynchronizedEntityEnum.EPharmGhHerDocuments,
            SynchronizedEntityEnum.EPharmGhJgmDeliveries,
            SynchronizedEntityEnum.EPharmGhJgmDocuments,
            SynchronizedEntityEnum.EPharmGhKwiDeliveries,
            SynchronizedEntityEnum.EPharmGhKwiDocuments,
            SynchronizedEntityEnum.EPharmGhPhoDeliveries,
            SynchronizedEntityEnum.EPharmGhPhoDocuments,
            SynchronizedEntityEnum.EPharmGhRicDeliveries,
            SynchronizedEntityEnum.EPharmGhRicDocuments,
        }.ToImmutableList();

        /// <summary>
        /// Maximales Alter eines erfolgreichen Syncs je Sync-Typ.
        /// </summary>
        private static ImmutableDictionary<SyncStatePoco.SyncTypeEnum, TimeSpan> _syncTypeConfig { get; set; }

        /// <summary>
        /// Stellt alle Matching-Entities dar
        /// </summary>
        public static IImmutableList<SynchronizedEntityEnum> MatchEntities { get; } = new List<SynchronizedEntityEnum>
        {
            SynchronizedEntityEnum.Matching,
        }.ToImmutableList();

        static SyncService()
        {
            // Only these two sync types get a maximum age other than the default _syncTimeout of
            // four hours.
            var syncTypeConfigNonDefault = new Dictionary<SyncStatePoco.SyncTypeEnum, TimeSpan>
            {
                { SyncStatePoco.SyncTypeEnum.Tech_ClearOldSessions, TimeSpan.FromHours(50) },
                { SyncStatePoco.SyncTypeEnum.Tech_AutoFreigabeReko, TimeSpan.FromHours(50) },
            };
            // Builds an entry for every value of SyncTypeEnum, so the _syncTypeConfig[type.Typ]
            // lookup in TryUpdateState cannot miss a key. For example, Tech_ClearOldSessions maps
            // to 50 hours, and any value missing from the dictionary above maps to 4 hours.
            _syncTypeConfig = Enum.GetValues(typeof(SyncStatePoco.SyncTypeEnum))
                .Cast<SyncStatePoco.SyncTypeEnum>()
                .ToImmutableDictionary(e => e, e => syncTypeConfigNonDefault.GetValueOrDefault(e, _syncTimeout));
        }

        private readonly ISyncStateDao _syncStateDao;

        private readonly ILogger _logger;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IDateService _systemClock;
        private readonly Func<ISyncServiceClient> _syncServiceClient;
        private readonly IFeatureService _featureService;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAgendaDao _agendaDao;
        private readonly Func<IAgendaService> _agendaService;
        /// <summary>
        /// Holds, per sync action, the capability last returned by the server and the local time of
        /// that query. GetVersionedCapsErpAsync writes to it, GetVersionedCapsCached reads it, and
        /// ResetCapabilityCache empties it.
        /// </summary>
        private readonly IDictionary<SynchronizedEntityEnum, (SyncActionSupportEnum Caps, DateTime LastQuery)> _capabilityCache = new Dictionary<SynchronizedEntityEnum, (SyncActionSupportEnum, DateTime)>();

        /// <summary>
        /// Aktueller Synchronisierungsstati.
        /// </summary>
        public SyncState CurrentState { get; private set; } = new SyncState(null, null, null, null, null, null, null, null, null);

        /// <summary>
        /// Created by Start when the first handler subscribes. It stays null until then, which is
        /// how the add accessor tells that no timer exists yet.
        /// </summary>
        private Timer _syncStatusTimer;

        /// <summary>
        /// Backing delegate that TryUpdateState invokes with the new state. It is kept separate
        /// from the public event so that the custom add accessor can start the timer.
        /// </summary>
        private event EventHandler<SyncState> _syncStatusChanged;

        /// <summary>
        /// Stellt den Event dar, der bei einer Änderung des aktuellen SyncStates ausgelöst wird. Der Handler wird sofort mit einem ersten und dem dann gültigen neu
        /// berechneten SyncStates aufgerufen.
        /// </summary>
        public event EventHandler<SyncState> SyncStatusChanged
        {
            add
            {
                _syncStatusChanged += value;
                // The first subscription starts the timer, and its first tick runs at once. The
                // new handler is called only if the state computed on that tick differs from
                // CurrentState.
                if (_syncStatusTimer == null)
                {
                    Start();
                }
            }
            remove
            {
                // Removing a handler, even the last one, does not stop or dispose the timer, so
                // updates keep running.
                _syncStatusChanged -= value;
            }
        }

        /// <summary>
        /// Registriert einen Handler für Änderungen des Nachtmodus über eine schwache Referenz, damit der Service
        /// nicht durch den Einstellungen-Service am Leben gehalten wird.
        /// </summary>
        /// <param name="einstellungenService">Der Service welcher die Einstellungen hält.</param>
        private static void AddHandlerEinstellungenServiceOnNachtmodusChanged(IEinstellungenService einstellungenService, SyncService thiz)
        {
            // The handler holds the service only weakly, so the settings service's event list does
            // not keep this instance alive.
            var weakRef = new WeakReference<SyncService>(thiz);
            einstellungenService.NachtmodusChanged += Handler;

            void Handler(object sender, bool isNachtmodus)
            {
                // While the service is still alive, the notification is forwarded to it.
                if (weakRef.TryGetTarget(out var thizz))
                {
                    thizz.EinstellungenServiceOnNachtmodusChanged(isNachtmodus);
                }
                else
                {
                    // Once the service has been collected, the next notification unsubscribes this
                    // handler so the closure does not linger.
                    einstellungenService.NachtmodusChanged -= Handler;
                }
            }
        }

        #region Instanz

        public SyncService(ISyncStateDao syncStateDao, ILogger logger, IEinstellungenService einstellungenService, IDateService systemClock, IFeatureService featureService, Func<ISyncServiceClient> syncServiceClient, ITransactionManagerSingleDS txManager, IAgendaDao agendaDao, Func<IAgendaService> agendaService)
        {
            _syncStateDao = syncStateDao ?? throw new ArgumentNullException(nameof(syncStateDao));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _einstellungenService = einstellungenService ?? throw new ArgumentException(nameof(einstellungenService));
            _systemClock = systemClock ?? throw new ArgumentException(nameof(systemClock));
            _syncServiceClient = syncServiceClient ?? throw new ArgumentException(nameof(syncServiceClient));
            _featureService = featureService ?? throw new ArgumentException(nameof(featureService));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _agendaDao = agendaDao ?? throw new ArgumentNullException(nameof(agendaDao));
            _agendaService = agendaService ?? throw new ArgumentNullException(nameof(agendaService));
            // Registers on each construction, so every instance gets its own weakly bound
            // night-mode handler.
            AddHandlerEinstellungenServiceOnNachtmodusChanged(_einstellungenService, this);
        }

        /// <summary>
        /// Update des Caches bei Änderung der Nachtmodus-Einstellung.
        /// </summary>
        /// <param name="isNachtmodus">IsNachmodus.</param>
        private void EinstellungenServiceOnNachtmodusChanged(bool isNachtmodus)
        {
            // Clearing the cache makes the next capability query for each action go to the server
            // again instead of using a value cached under the previous night-mode setting.
            ResetCapabilityCache();
        }

        /// <summary>
        /// Three-valued result. Null means no statement can be made: a webservice or ePharm
        /// connection is off, or the cached state has not been refreshed recently. False means
        /// night mode is active. Otherwise the result is true if any group date is missing or any
        /// status entry is flagged.
        /// </summary>
        public bool? HasSyncIssues
        {
            get
            {
                var einstellungen = _einstellungenService.GetEinstellungen();
                var (einHasPharmGhPartner, einIsEPharmGhActive, ePharmGh) = IsEPharmGhAktiv();

                var now = _systemClock.Now;
                var startToday = now.Date;
                // With no ePharm partners configured, einIsEPharmGhActive is true (All over an
                // empty list), so only the two webservice flags decide.
                if (!(einstellungen.SapWebserviceActive && einstellungen.ErpWebserviceActive && einIsEPharmGhActive))
                {
                    return null;
                }
                else
                {
                    // Example: with From at 10:00 and now at 10:06, From is older than now minus
                    // five minutes, so the result is null. The one-minute timer normally keeps
                    // From fresher than that.
                    if (CurrentState.From == null || CurrentState.From.Value < now - _updateStateTimeout)
                    {
                        // Wenn das Update des Sync-Stati zu lange zurückliegt wird ein 'Null'-Wert zurückgegeben da die Aussage nicht gültig ist.
                        return null;
                    }
                    else if (_einstellungenService.IsNachtmodus)
                    {
                        // Während des Nachtmodus ist von einem Fehler nicht auszugehen.
                        return false;
                    }
                    else
                    {
                        // Wenn ein FromDatum existiert und dies in einem gültigen Zeitfenster besteht werden alle anderen Eigenschaften bzgl. des syncs geprüft.
                        // Ein Sync-Issue existiert sobald eine Eigenschaft 'Null' ist oder ein Sync-Issue existiert.
                        return CurrentState.LastFullSyncObleza == null
                            || CurrentState.LastFullSyncWawi == null
                            || CurrentState.LastFullSyncTech == null
                            || (CurrentState.LastFullSyncEPharmGh == null && einHasPharmGhPartner)
                            || CurrentState.Status.Any(x => x.disabled);
                    }
                }
            }
        }

        public (bool HasPharmGhPartner, bool IsEPharmGhAktiv, List<ArchiveNodePoco> PharmGhPartner) IsEPharmGhAktiv()
        {
            // A partner counts only if it has a rechnungskontrolle configuration of type ePharmGH
            // with a webservice start date set. Nodes without a configuration are filtered out
            // first, so the later RekoLieferantConfig accesses are non-null.
            var pharmGhPartner = _einstellungenService.GetArchiveTreeModel(false).RekoLiefNodes
                .Where(r => r.RekoLieferantConfig != null && r.RekoLieferantConfig.RekoTyp == RechnungsKontrolleTyp.ePharmGH && r.RekoLieferantConfig.WebserviceStartDatum != null).ToList();
            // All over an empty list is true, so having no partners reports ePharm as active.
            // Callers distinguish that case with HasPharmGhPartner.
            var einIsEPharmGhActive = pharmGhPartner.All(r => r.RekoLieferantConfig.WebserviceActive);
            var einHasPharmGhPartner = pharmGhPartner.Any();
            return (einHasPharmGhPartner, einIsEPharmGhActive, pharmGhPartner);
        }

        /// <summary>
        /// Prüft ob die Synchronisierung aktiv ist oder durch den Standort Inaktiv geschaltet.
        /// </summary>
        public bool IsSyncEnabled
        {
            get
            {
                // Reloads settings and the archive tree on every read, because both properties
                // recompute from the settings service.
                return IsSapAndWawiSyncEnabled && IsEPharmGhAktiv().IsEPharmGhAktiv;
            }
        }

        /// <summary>
        /// Prüft ob die SAP- und Wawi-Synchronisation aktiv ist.
        /// </summary>
        public bool IsSapAndWawiSyncEnabled
        {
            get
            {
                var einstellungen = _einstellungenService.GetEinstellungen();
                return einstellungen.SapWebserviceActive && einstellungen.ErpWebserviceActive;
            }
        }

        /// <summary>
        /// Startet den Timer, der den Sync-Status minütlich aktualisiert.
        /// </summary>
        private void Start()
        {
            // The callback runs on a thread-pool thread, immediately (due time zero) and then
            // every minute. Invalidating the settings cache first makes TryUpdateState see current
            // flags and night-mode times.
            _syncStatusTimer = new Timer(
                _ =>
                {
                    _einstellungenService.InvalidateCache();
                    TryUpdateState();
                },
                null,
                TimeSpan.Zero,
                TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Startet einen Sync für alle SAP- und WaWi-Entities.
        /// </summary>
        public async Task SyncAll()
        {
            try
            {
                // Each call creates a new client from the factory and disposes it when the method
                // leaves. WCF communication failures are rethrown as
                // CommunicationWithServerException so callers handle a single exception type.
                using var client = _syncServiceClient();
                await client.SyncAllAsync();
            }
            catch (CommunicationException x)
            {
                throw new CommunicationWithServerException("Fehler bei SyncAll.", x);
            }
        }

        /// <summary>
        /// Startet den Sync für die Obleza nötigen Entities.
        /// </summary>
        public async Task SyncOblezaPull()
        {
            try
            {
                using var client = _syncServiceClient();
                // Pulls only these three entities rather than the whole SapEntities list.
                await client.SyncAsync(new[]
                {
                    SynchronizedEntityEnum.Holidays,
                    SynchronizedEntityEnum.HolidayJurisdictions,
                    SynchronizedEntityEnum.Artikellizenzen
                }.ToList());
            }
            catch (CommunicationException x)
            {
                throw new CommunicationWithServerException("Fehler bei SyncAll.", x);
            }
        }

        /// <summary>
        /// Startet den Pull-Sync für die WaWi.
        /// </summary>
        public async Task SyncWawiPull()
        {
            try
            {
                using var client = _syncServiceClient();
                // Pulls only the two ERP pull entities, not the full ErpEntities list.
                await client.SyncAsync(new[]
                {
                    SynchronizedEntityEnum.AktionenErpPull,
                    SynchronizedEntityEnum.BackorderErpPull
                }.ToList());
            }
            catch (CommunicationException x)
            {
                throw new CommunicationWithServerException("Fehler bei SyncAll.", x);
            }
        }

        /// <summary>
        /// Startet den Sync mit der übergegebenen Enities.
        /// </summary>
        public async Task Sync(IEnumerable<SynchronizedEntityEnum> entitiesToSync)
        {
            try
            {
                using var client = _syncServiceClient();
                // Materialises the sequence once, so a lazy enumerable is evaluated a single time
                // before being sent.
                await client.SyncAsync(entitiesToSync.ToList());
            }
            catch (CommunicationException x)
            {
                throw new CommunicationWithServerException("Fehler bei SyncAll.", x);
            }
        }

        /// <summary>
        /// Rebuilds the whole SyncState from the database on each call and raises SyncStatusChanged
        /// only on a change. Any exception is logged and leaves CurrentState as it was, so the
        /// timer simply retries a minute later.
        /// </summary>
        public void TryUpdateState()
        {
            try
            {
                // Daten von letztem erfolgreichen Sync holen
                var datumSapTypen = GetAllSyncTypes();
                // These types are dropped before any evaluation, so they affect neither the group
                // dates nor the status list.
                datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.Obleza_Backorder);
                datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.Obleza_BackorderCancel);
                datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.WaWi_Rueckstaende);
                datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.Obleza_Aktionen);
                datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.WaWi_Aktionen);
                // Batch recall dates count only while the Rueckrufe feature is enabled.
                if (!_featureService.IsEnabled(FeatureFlag.Rueckrufe))
                {
                    datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.Obleza_BatchRecall);
                }

                // Returns dates count only while rechnungskontrolle is active in the settings.
                if (!_einstellungenService.GetEinstellungen().RechnungskontrolleAktiv)
                {
                    datumSapTypen.RemoveAll(r => r.Typ == SyncStatePoco.SyncTypeEnum.WaWi_Retouren);
                }

                // Alle Zeitpunkte sammeln
                var sapTypen = datumSapTypen
                    .Where(t => t.Typ.ToString().StartsWith("Obleza_"))
                    .Select(t => t.Datum);
                // Types are grouped by the prefix of their enum name. A type with any other
                // prefix, such as the EPharmGH_ ones, falls into none of these three groups.
                var erpTypen = datumSapTypen
                    .Where(t => t.Typ.ToString().StartsWith("WaWi_"))
                    .Select(t => t.Datum);
                var techTypen = datumSapTypen
                    .Where(t => t.Typ.ToString().StartsWith("Tech_"))
                    .Select(t => t.Datum);

                // Älteste Zeitpunkt für Obleza & ERP bestimmen
                var sapSync = sapTypen.Aggregate((a, d) => a != null && d != null ? (a > d ? d : a) : null);
                // Each fold yields the oldest date, or null as soon as any date in the group is
                // null. Example: 08:00, 06:00, 07:00 gives 06:00, while 08:00, null, 06:00 gives
                // null because the null result carries through all later steps.
                var erpSync = erpTypen.Aggregate((a, d) => a != null && d != null ? (a > d ? d : a) : null);
                var techSync = techTypen.Aggregate((a, d) => a != null && d != null ? (a > d ? d : a) : null);

                var (einHasPharmGhPartner, einIsEPharmGhActive, pharmGhPartner) = IsEPharmGhAktiv();

                // Collects, per partner, that partner's oldest ePharm date, and in
                // allActiveLiefEnums the sync types belonging to recognised partners.
                var ePharmGhPartnerSync = new List<(ArchiveNodePoco Node, DateTime? LastSync)>();
                DateTime? ePharmGhSync = null;
                var allActiveLiefEnums = new List<SyncStatePoco.SyncTypeEnum>();
                if (einHasPharmGhPartner)
                {
                    foreach (var ghPartner in pharmGhPartner)
                    {
                        var liefEnums = new List<SyncStatePoco.SyncTypeEnum>();
                        // Each known partner GUID maps to one deliveries type and one documents
                        // type. A partner whose GUID matches none of these adds nothing and is
                        // left out of ePharmGhPartnerSync.
                        if (ghPartner.SystemGuid == ArchiveTreeService.GhOblezaGuid00.Guid)
                        {
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_HER_Delivieries);
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_HER_Documents);
                        }
                        else if (ghPartner.SystemGuid == ArchiveTreeService.GhJacobyGuid.Guid)
                        {
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_JGM_Delivieries);
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_JGM_Documents);
                        }
                        else if (ghPartner.SystemGuid == ArchiveTreeService.GhKwizdaGuid.Guid)
                        {
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_KWI_Delivieries);
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_KWI_Documents);
                        }
                        else if (ghPartner.SystemGuid == ArchiveTreeService.GhPhoenixGuid.Guid)
                        {
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_PHO_Delivieries);
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_PHO_Documents);
                        }
                        else if (ghPartner.SystemGuid == ArchiveTreeService.GhRichterGuid.Guid)
                        {
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_RIC_Delivieries);
                            liefEnums.Add(SyncStatePoco.SyncTypeEnum.EPharmGH_RIC_Documents);
                        }

                        if (liefEnums.Any())
                        {
                            allActiveLiefEnums.AddRange(liefEnums);
                            // The partner's date is the older of its two types, or null if either
                            // has never succeeded.
                            var update = datumSapTypen
                                .Where(j => liefEnums.Contains(j.Typ))
                                .Select(j => j.Datum)
                                .Aggregate((a, d) => a != null && d != null ? (a > d ? d : a) : null);

                            ePharmGhPartnerSync.Add((ghPartner, update));
                        }
                    }
                    // Enumerable.Min over nullable values skips nulls and returns null only when
                    // every value is null or the list is empty. Example: partners at 09:00, null
                    // and 07:00 give 07:00.
                    ePharmGhSync = ePharmGhPartnerSync.Min(s => s.LastSync);
                }
                // Drops the ePharm types of partners that are not configured, so they cannot show
                // up as stale in the status list.
                datumSapTypen.RemoveAll(r => r.Typ.ToString().StartsWith("EPharmGH_") && !allActiveLiefEnums.Contains(r.Typ));

                // Prüfung Matching
                var matchingErfolgreich = datumSapTypen.SingleOrDefault(x => x.Typ == SyncStatePoco.SyncTypeEnum.Tech_Matching).Datum;

                // The overall last-sync date is the oldest non-null value among the ERP, main,
                // ePharm and matching dates. Tech dates are not included, and a null entry does
                // not make the result null.
                var lastSyncDate = new List<DateTime?>() { erpSync, sapSync, ePharmGhSync, matchingErfolgreich }.Min();

                var now = _systemClock.Now;
                var today = now.Date;
                // Night-mode start and end are offsets from midnight, turned into today's absolute
                // times for the staleness check.
                var startToday = today + _einstellungenService.NachtmodusStart;
                var endeToday = today + _einstellungenService.NachtmodusEnde;
                // Builds one entry per remaining type, pairing the type's date with whether it is
                // older than the type's configured maximum age. The query is deferred and runs
                // when ToImmutableList is called below.
                var status = datumSapTypen.Select(type =>
                {
                    // Zeitangabe aus der Config je Sync-Typ
                    var syncTimeout = _syncTypeConfig[type.Typ];

                    // True means the last success is missing or too old. The name reads the other
                    // way round.
                    var success = IsSuccessObsolete(type.Datum, now, startToday, endeToday, syncTimeout);

                    return (type.Typ, type.Datum, success);
                });
                var stateNext = new SyncState(
                    _systemClock.Now,
                    IsSyncEnabled,
                    erpSync,
                    sapSync,
                    techSync,
                    ePharmGhSync,
                    lastSyncDate,
                    ePharmGhPartnerSync.ToImmutableList(),
                    status.ToImmutableList());
                // Relies on SyncState's Equals. Only a differing state replaces CurrentState and
                // notifies subscribers, so handlers run only on changes.
                if (!stateNext.Equals(CurrentState))
                {
                    CurrentState = stateNext;
                    _syncStatusChanged?.Invoke(this, CurrentState);
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Konnte Sync-Status nicht aktualisieren");
            }
        }

        /// <summary>
        /// Returns one entry per SyncTypeEnum value, ordered by enum value, with the last success
        /// date from the stored rows or null if the type has no row. Two rows with the same type
        /// make SingleOrDefault throw, and TryUpdateState logs that.
        /// </summary>
        private List<(SyncStatePoco.SyncTypeEnum Typ, DateTime? Datum)> GetAllSyncTypes()
        {
            var poco = _syncStateDao.ReadAll(true);

            return Enum.GetValues(typeof(SyncStatePoco.SyncTypeEnum))
                .Cast<SyncStatePoco.SyncTypeEnum>()
                .Select(type => (Typ: type, Datum: poco.SingleOrDefault(p => p.Typ == type)?.DatumErfolgreich))
                .OrderBy(x => x.Typ)
                .ToList();
        }

        /// <summary>
        /// Decides whether a success date counts as stale, given the type's maximum age. The length
        /// of today's night-mode window can be granted as extra time.
        /// </summary>
        private bool IsSuccessObsolete(DateTime? datumErfolgreich, DateTime now, DateTime startToday, DateTime endeToday, TimeSpan syncTimeout)
        {
            if (datumErfolgreich == null)
            {
                return true;
            }

            // The extra time applies when now is later than yesterday's night-mode start and the
            // success happened no later than today's night-mode end.
            var beforeNachtmodus = startToday.AddDays(-1) <= now && endeToday >= datumErfolgreich;
            if (beforeNachtmodus)
            {
                // Example: night mode 01:00 to 05:00 (window of 4 hours), timeout 4 hours, now
                // 10:00, success 03:00. The limit is 10:00 − 4h − 4h = 02:00. 03:00 is not before
                // 02:00, so it is not stale. Without the window the limit would be 06:00 and it
                // would be stale.
                var time = now - syncTimeout - (endeToday - startToday);
                return datumErfolgreich < time;
            }
            else
            {
                var time = now - syncTimeout;
                return datumErfolgreich < time;
            }
        }

        /// <summary>
        /// Liefert die unterstützten Capabilities für eine SyncAction.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        public SyncActionSupportEnum GetVersionedCapsErp(SynchronizedEntityEnum syncAction)
        {
            // Blocking wrapper. Task.Run keeps the async call off the caller's synchronisation
            // context, and a failure surfaces through Result wrapped in an AggregateException.
            return Task.Run(() => GetVersionedCapsErpAsync(syncAction)).Result;
        }

        /// <summary>
        /// Liefert die unterstützten Capabilities für eine SyncAction.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        public async Task<SyncActionSupportEnum> GetVersionedCapsErpAsync(SynchronizedEntityEnum syncAction)
        {
            // A cached value younger than one hour is returned without contacting the server.
            var cachedCaps = GetVersionedCapsCached(syncAction);
            if (cachedCaps != null)
            {
                return cachedCaps.Value;
            }

            // A server failure throws here before the cache is written, so errors are never cached
            // and the next call tries the server again.
            var versionedCapsErp = await GetVersionedCapsErpOnline(syncAction);
            _capabilityCache[syncAction] = (versionedCapsErp, DateTime.Now);

            return versionedCapsErp;
        }

        /// <summary>
        /// Liefert die unterstützten Capabilities für eine SyncAction vom Server bzw. Fallback
        /// auf WaWi-Capabilities.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        public SyncActionSupportEnum GetVersionedCapsErpOrErpTypeCaps(SynchronizedEntityEnum syncAction)
        {
            // Blocking wrapper around the fallback-capable query, with the same AggregateException
            // wrapping of failures as GetVersionedCapsErp.
            return Task.Run(() => GetVersionedCapsErpOrErpTypeCapsAsync(syncAction)).Result;
        }

        /// <summary>
        /// Liefert die unterstützten Capabilities für eine SyncAction vom Server bzw. Fallback
        /// auf WaWi-Capabilities.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        public async Task<SyncActionSupportEnum> GetVersionedCapsErpOrErpTypeCapsAsync(SynchronizedEntityEnum syncAction)
        {
            try
            {
                // Only CommunicationWithServerException triggers the fallback. Other exceptions
                // propagate to the caller.
                return await GetVersionedCapsErpAsync(syncAction);
            }
            catch (CommunicationWithServerException ex)
            {
                _logger.LogWarning(ex.InnerException, "Fehler beim Abfragen der GetVersionedCapsErpAsync, Fähigkeiten werden nur aufgrund des WaWi-Typs ermittelt.", ex);
            }

            // The fallback value is not cached, so each call after a communication failure asks
            // the server again.
            return GetVersionedCapsFallback(syncAction);
        }

        /// <summary>
        /// Liefert die zwischengespeicherten Capabilities für eine SyncAction, sofern sie nicht älter als eine Stunde sind.
        /// </summary>
        /// <param name="syncAction">Die Aktion.</param>
        /// <returns>Die Capability oder null.</returns>
        private SyncActionSupportEnum? GetVersionedCapsCached(SynchronizedEntityEnum syncAction)
        {
            // Compares against the local machine clock. Example: a value stored at 10:00 is still
            // returned at 10:59 and treated as missing from 11:00 plus a moment on.
            bool ValueExpired(DateTime lastQuery) => DateTime.Now - lastQuery > TimeSpan.FromHours(1);

            if (_capabilityCache.TryGetValue(syncAction, out var value))
            {
                if (!ValueExpired(value.LastQuery))
                {
                    return value.Caps;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fragt die unterstützten Capabilities für eine SyncAction beim Server ab.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        private async Task<SyncActionSupportEnum> GetVersionedCapsErpOnline(SynchronizedEntityEnum syncAction)
        {
            try
            {
                // Creates and disposes a client per query and translates WCF communication errors,
                // so GetVersionedCapsErpOrErpTypeCapsAsync can catch them.
                using var client = _syncServiceClient();
                return await client.GetVersionedCapsAsync(syncAction);
            }
            catch (CommunicationException x)
            {
                throw new CommunicationWithServerException("Fehler beim Abfragen der GetVersionedCapsErpAsync.", x);
            }
        }

        /// <summary>
        /// Ermittelt die Capabilities für eine SyncAction anhand des WaWi-Typs.
        /// </summary>
        /// <param name="syncAction">Die ERP-Aktion.</param>
        /// <returns>Die unterstützte Capability.</returns>
        private SyncActionSupportEnum GetVersionedCapsFallback(SynchronizedEntityEnum syncAction)
        {
            // The lists are checked in this order, so an action present in SapEntities gets ErpHCL
            // even if a later switch also names it.
            if (SapEntities.Contains(syncAction))
            {
                return SyncActionSupportEnum.ErpHCL;
            }

            if (EPharmGhEntities.Contains(syncAction))
            {
                return SyncActionSupportEnum.ErpHCL;
            }

            if (MatchEntities.Contains(syncAction))
            {
                return SyncActionSupportEnum.ErpHCL;
            }
            else if (ErpEntities.Contains(syncAction))
            {
                // ERP actions depend on the Wawi type stored in the settings.
                var wawiTyp = _einstellungenService.GetEinstellungen().WawiTyp;
                switch (wawiTyp)
                {
                    case WawiTyp.AIT2:
                        return SyncActionSupportEnum.ErpWawiPrio;

                    case WawiTyp.AIT:
                        _logger.LogUnexpectedValue(wawiTyp, "AIT1 sollte es nicht mehr als WaWi-Typen geben.");
                        return SyncActionSupportEnum.WawiAll;

                    // For AVS, Aktionen has its own capability and the listed actions get
                    // ErpWawiPrio. Other ERP actions, such as Retouren, are logged as unexpected
                    // and also get ErpWawiPrio.
                    case WawiTyp.AVS:
                        switch (syncAction)
                        {
                            case SynchronizedEntityEnum.Aktionen:
                                return SyncActionSupportEnum.ErpAvsAktionCancel;

                            case SynchronizedEntityEnum.AktionenErpPull:
                            case SynchronizedEntityEnum.BatchRecalls:
                            case SynchronizedEntityEnum.BackorderErp:
                            case SynchronizedEntityEnum.BatchRecallPull:
                            case SynchronizedEntityEnum.EKAnritzErmittlungenAbrufen:
                            case SynchronizedEntityEnum.BackorderCancelErp:
                            case SynchronizedEntityEnum.AblaeufePruefen:
                                return SyncActionSupportEnum.ErpWawiPrio;

                            // Reached by ERP actions not listed above, for example
                            // BackorderErpPull or Retouren.
                            default:
                                _logger.LogUnexpectedValue(syncAction, "Es müssen alle ERP-Aktionen welche bei GetVersionedCapsFallback unterstützt werden im switch behandelt werden.");
                                return SyncActionSupportEnum.ErpWawiPrio;
                        }

                    // For Apotronik, recalls, Aktionen and AblaeufePruefen get WawiAll, while the
                    // pull, backorder and cancel actions get ErpWawiPrio.
                    case WawiTyp.Apotronik:
                        switch (syncAction)
                        {
                            case SynchronizedEntityEnum.BatchRecalls:
                            case SynchronizedEntityEnum.BatchRecallPull:
                            case SynchronizedEntityEnum.Aktionen:
                            case SynchronizedEntityEnum.AblaeufePruefen:
                                return SyncActionSupportEnum.WawiAll;

                            case SynchronizedEntityEnum.AktionenErpPull:
                            case SynchronizedEntityEnum.BackorderErp:
                            case SynchronizedEntityEnum.EKAnritzErmittlungenAbrufen:
                            case SynchronizedEntityEnum.BackorderCancelErp:
                                return SyncActionSupportEnum.ErpWawiPrio;

                            default:
                                _logger.LogUnexpectedValue(syncAction, "Es müssen alle ERP-Aktionen welche bei GetVersionedCapsFallback unterstützt werden im switch behandelt werden.");
                                return SyncActionSupportEnum.ErpWawiPrio;
                        }

                    // An unset Wawi type is logged and treated like the most restrictive case,
                    // WawiAll.
                    case WawiTyp.Unbekannt:
                        _logger.LogUnexpectedValue(wawiTyp, "Sollte bei Installation bzw. Start des DataService gesetzt werden.");
                        return SyncActionSupportEnum.WawiAll;

                    default:
                        _logger.LogUnhandledValue(wawiTyp);
                        return SyncActionSupportEnum.WawiAll;
                }
            }
            else
            {
                // Actions in none of the four lists get None.
                _logger.LogUnhandledValue(syncAction, "Unbekannte Action in GetVersionedCapsFallback.");
                return SyncActionSupportEnum.None;
            }
        }

        /// <summary>
        /// Zum Leeren des internen Capability Cache.
        /// </summary>
        public void ResetCapabilityCache()
        {
            // Empties the whole cache, so every action is queried from the server on next use.
            _capabilityCache.Clear();
        }

        /// <summary>
        /// Exports agenda entries through one sync action. It validates them, reloads them, marks
        /// entries that cannot be auto-processed, and hands everything to the agenda service if the
        /// action's capability is not ErpHCL. Otherwise it marks the entries auto-processed,
        /// commits, runs the sync in a second transaction, and closes or resets each entry
        /// according to its reloaded state. It returns the entries freshly read from the database,
        /// except on the not-supported path, which returns the auto-processable entries as they
        /// were reloaded.
        /// </summary>
        public async Task<ImmutableList<AgendaPoco>> ExportAgenda(IReadOnlyCollection<AgendaPoco> agendas, UserPoco userToSetErledigtVon, Func<AgendaPoco, bool> checkRelationErrHas, string checkRelationErrMsg, SynchronizedEntityEnum syncAction, string agendaCannotAutoExecErrMsg, Action<ICollection<AgendaPoco>> preSyncCallback = null)
        {
            // Null-Checks
            if (userToSetErledigtVon == null)
            {
                throw new ArgumentNullException(nameof(userToSetErledigtVon));
            }

            if (checkRelationErrHas == null)
            {
                throw new ArgumentNullException(nameof(checkRelationErrHas));
            }

            if (checkRelationErrMsg == null)
            {
                throw new ArgumentNullException(nameof(checkRelationErrMsg));
            }

            // Argument-Checks
            if (agendas.Any(checkRelationErrHas))
            {
                throw new ArgumentException(checkRelationErrMsg, nameof(agendas));
            }

            // An empty input returns at once, after the argument checks, without a transaction or
            // a capability query.
            if (!agendas.Any())
            {
                return ImmutableList<AgendaPoco>.Empty;
            }

            return await Task.Run(() =>
            {
                // Capabilities vorab asynchron abfragen.
                var versionedCapsErpTask = GetVersionedCapsErpAsync(syncAction);

                try
                {
                    // RepeatableRead keeps the reloaded rows stable for the rest of this first
                    // transaction.
                    _txManager.BeginTransaction(IsolationLevel.RepeatableRead);

                    // Wir wollen mit unveränderlichen Daten arbeiten, daher zuerst Reload aus der Datenbank
                    var agendasReloaded = _agendaDao.FindByKey(agendas, true);

                    // A count mismatch means at least one key no longer exists. The outer catch
                    // rolls back.
                    if (agendasReloaded.Count != agendas.Count)
                    {
                        throw new ArgumentException("Mindestens ein Agendaeintrag wurde nicht mehr in der DB gefunden.", nameof(agendas));
                    }

                    if (agendasReloaded.Any(checkRelationErrHas))
                    {
                        throw new ArgumentException($"{checkRelationErrMsg} Nach dem DB-Reload.", nameof(agendas));
                    }

                    // Splits the entries into those whose status allows automatic processing and
                    // the rest.
                    var (agendasAuto, agendasNonAuto) = agendasReloaded.SplitBy(a => a.Status.CanBeAutoProcessed());

                    if (agendasNonAuto.Any())
                    {
                        _logger.LogWarning(
                            "Folgende Agendaeinträge können nicht automatisch ausgeführt werden wurden aber übergeben: {0}.",
                            string.Join(", ", agendasNonAuto.Select(r => r.Id.ToString())));
                        foreach (var agendaNonAuto in agendasNonAuto)
                        {
                            // Non-auto entries get both cannot-execute flags and the caller's
                            // error message. The change is saved in this first transaction.
                            agendaNonAuto.Status = agendaNonAuto.Status.ChangeToCannotGenerallyExecuteAction().ChangeToCannotExecuteAction();
                            agendaNonAuto.Fehlermeldung = agendaCannotAutoExecErrMsg;
                        }

                        _agendaDao.Update(agendasNonAuto);
                    }

                    if (agendasAuto.Any())
                    {
                        SyncActionSupportEnum versionedCapsErp;
                        try
                        {
                            // In diesem Fall werden die CAPS für die ErpAktion gebraucht
                            versionedCapsErp = versionedCapsErpTask.Result;
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "Fehler beim Abfragen der Capabilities.");
                            throw new CommunicationWithServerException("Wahrscheinlich ein Kommunikationsproblem siehe Inner-Exception.", e);
                        }

                        // Any capability other than ErpHCL means the action cannot be pushed. The
                        // agenda service handles the entries, this transaction commits with the
                        // non-auto updates, and the auto entries are returned as reloaded.
                        if (versionedCapsErp != SyncActionSupportEnum.ErpHCL)
                        {
                            var agendasAutoImmutable = agendasAuto.ToImmutableList();
                            _agendaService().HandlePushErpNotSupported(agendasAutoImmutable, versionedCapsErp);
                            _txManager.CommitTransaction(); // Agenda-Einträge haben sich nicht verändert.
                            return agendasAutoImmutable;
                        }

                        foreach (var agendaAuto in agendasAuto)
                        {
                            // Clears any earlier error so that, after the sync, a null
                            // Fehlermeldung means the sync itself set no error.
                            agendaAuto.Fehlermeldung = null;
                            agendaAuto.Status = agendaAuto.Status.ChangeToIsAutoProcessed();
                        }

                        // Saves all reloaded entries, including the non-auto ones changed above,
                        // before the callback runs and the transaction commits.
                        _agendaDao.Update(agendasReloaded);

                        // Runs while the first transaction is still open, so changes it makes to
                        // the entries are committed with them.
                        preSyncCallback?.Invoke(agendasAuto);

                        // Vor Aufruf des anderen Services Transaktion beenden.
                        _txManager.CommitTransaction();

                        // Past this point, the outer catch can only roll back this second
                        // transaction. The auto-processed marks committed above remain.
                        _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                        try
                        {
                            // Blocks until the remote sync of this single action finishes. It runs
                            // after the commit so the service can read the marked rows.
                            Sync(new List<SynchronizedEntityEnum> { syncAction }).Wait();

                            // Reload um Status-Neuerung zu sehen nach dem SYNC.
                            var agendasReloadedFinal = _agendaDao.FindByKey(agendasAuto, true);

                            // Entries without an error after the sync count as finished. Entries
                            // with an error are reset.
                            var (finished, reset) = agendasReloadedFinal.SplitBy(a => a.Fehlermeldung == null);

                            // Finished entries still marked auto-processable or auto-processed are
                            // closed. The rest are only reset.
                            var (final, abstieg) = finished.SplitBy(a => a.Status.Is(AgendaStatus.CanBeAutoProcessed) || a.Status.Is(AgendaStatus.AutoProcessed));

                            var finalizationDate = DateTime.Now;

                            // Closed entries get the executed flag, the given user and one shared
                            // timestamp for the whole batch.
                            foreach (var final1 in final)
                            {
                                final1.Status = final1.Status.ChangeToClosed().ChangeToIsnotAutoProcessed().ChangeToActionExecuted();
                                final1.ErledigtVon = userToSetErledigtVon;
                                final1.ErledigtAm = finalizationDate;
                            }

                            // Errored and unclosed entries only lose the auto-processed mark, so
                            // they can be processed again.
                            foreach (var rs in reset.Concat(abstieg))
                            {
                                rs.Status = rs.Status.ChangeToIsnotAutoProcessed();
                            }

                            // Saves the final states of the auto entries within the second
                            // transaction.
                            _agendaDao.Update(agendasReloadedFinal);
                        }
                        catch (Exception e)
                        {
                            // The sync error is logged and not rethrown, so the entries are marked
                            // and the method still returns results.
                            _logger.LogError(e, "Fehler beim Aufruf der Synchronisierung für {0}.", syncAction);

                            // Setzen des Agenda-Status als Fehler
                            var agendasWithError = _agendaDao.FindByKey(agendasAuto, true);
                            foreach (var agendas2 in agendasWithError)
                            {
                                agendas2.Status = agendas2.Status.ChangeToIsnotAutoProcessed();
                                agendas2.Fehlermeldung = "Der Export war momentan nicht möglich. Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.";
                            }

                            // Each auto entry is reset and gets a fixed error message shown to the
                            // user.
                            _agendaDao.Update(agendasWithError);
                        }
                    }
                    else
                    {
                        // Eventuelle Exceptions der nicht benötigten Abfrage protokollieren.
                        QUAVABEX.Threading.TaskTools.FireAndLogException(versionedCapsErpTask, _logger, "Fehler beim Abfragen der Capabilities, diese wurden aber gar nicht benötigt.", LogLevel.Debug);
                    }

                    // Reads every reloaded entry again, so the result reflects all status changes,
                    // including those the sync made.
                    var result = _agendaDao.FindByKey(agendasReloaded, true).ToImmutableList();

                    _txManager.CommitTransaction();

                    return result;
                }
                catch
                {
                    // Rolls back whichever transaction is open at that point and rethrows.
                    _txManager.RollbackTransaction();
                    throw;
                }
            });
        }

        #endregion
    }
}
