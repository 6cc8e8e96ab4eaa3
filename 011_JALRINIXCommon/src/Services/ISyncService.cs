using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service to trigger the latest SyncBackgroundService to act, eg. start the process immediately,
    /// as well as to get the current state of the sync services progress (uptodate, aborted, pending, etc).
    /// </summary>
    public interface ISyncService
    {
        /// <summary>
        /// Latest known state; changes are raised through SyncStatusChanged.
        /// </summary>
        SyncState CurrentState { get; }
        /// <summary>
        /// Null means the state is not yet known, not that there are no issues.
        /// </summary>
        bool? HasSyncIssues { get; }
        /// <summary>
        /// SAP and WaWi share one switch, separate from the general IsSyncEnabled.
        /// </summary>
        bool IsSapAndWawiSyncEnabled { get; }
        bool IsSyncEnabled { get; }
        event EventHandler<SyncState> SyncStatusChanged;

        /// <summary>
        /// Pull variants sync only one source; Sync takes an explicit set of entities.
        /// </summary>
        Task SyncAll();
        Task SyncWawiPull();
        Task SyncOblezaPull();
        Task Sync(IEnumerable<SynchronizedEntityEnum> entitiesToSync);

        /// <summary>
        /// Sync state will changed by sync service automatically after sync completed or failed;
        /// However, in some cases automatic state update might not happened and trigger state update manually is required.
        /// </summary>
        void TryUpdateState();


        /// <summary>
        /// Capabilities the ERP actually supports for the action; the async form below returns the
        /// same value without blocking.
        /// </summary>
        SyncActionSupportEnum GetVersionedCapsErp(SynchronizedEntityEnum syncAction);

        Task<SyncActionSupportEnum> GetVersionedCapsErpAsync(SynchronizedEntityEnum syncAction);

        /// <summary>
        /// Refers to the attribute "KonfiguriertesErpTypKapazitaet" configured to a specific ERP-Type.
        /// May be different from the consistently available capabilities.
        /// Use this to decide rather between differing deployments (and SAP implementations) for the
        /// same ERP.
        /// </summary>
        SyncActionSupportEnum GetVersionedCapsErpOrErpTypeCaps(SynchronizedEntityEnum syncAction);

        /// <summary>
        /// Async counterpart of GetVersionedCapsErpOrErpTypeCaps.
        /// </summary>
        Task<SyncActionSupportEnum> GetVersionedCapsErpOrErpTypeCapsAsync(
            SynchronizedEntityEnum syncAction);

        /// <summary>
        /// Drops cached capabilities so the next call queries them again, e.g. after the ERP
        /// configuration changed.
        /// </summary>
        void ResetCapabilityCache();

        /// <summary>
        /// Shared export path: agendas failing checkRelationErrHas get checkRelationErrMsg,
        /// preSyncCallback runs before the sync, and the result lists exported agendas with their
        /// errors.
        /// </summary>
        Task<ImmutableList<AgendaPoco>> ExportAgenda(
            IReadOnlyCollection<AgendaPoco> agendas,
            UserPoco userToSetErledigtVon,
            Func<AgendaPoco, bool> checkRelationErrHas,
            string checkRelationErrMsg,
            SynchronizedEntityEnum syncAction,
            string agendaCannotAutoExecErrMsg,
            Action<ICollection<AgendaPoco>> preSyncCallback = null);

        /// <summary>
        /// Prüft, ob der Lieferant an sich vom Typ EPHARM_GH (diese EPharm-Variante unterstützt noch
        /// mehrere Archive-Nodes für einen Eintrag in der Tabelle Lieferant (Artikelstamm).
        /// Außerdem wird geprüft, ob auch an einem Archive-Node dieser Einstellungswert gesetzt ist.
        /// Falls dies nicht der Fall ist, leiten wir diese Einstellung aus den Lieferanten ab,
        /// die der Lieferantnummer im jeweiligen Lieferanten entsprechen.
        /// 
        /// Wenn kein RekoLieferantConfig existiert, das die Voraussetzung erfüllt, gebe ich aktiv null zurück,
        /// das ist in Zusammenhang mit einem ERP einmalig nach Installation der Fall.
        /// </summary>
        /// <returns>IstSAP, IstApogeeVariante, RekoLieferantenAlleEphGh</returns>
        (bool HasPharmGhPartner, bool IsEPharmGhAktiv, List<ArchiveNodePoco> PharmGhPartner) IsEPharmGhAktiv();
    }
}
