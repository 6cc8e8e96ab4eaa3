/*
 * Wraps another IErpService so that every call that reads or writes ERP data is handed to an
 * executor created per instance and named as a worker thread, and the calling thread blocks until
 * that work finishes. The result or exception then comes back to the caller. The *_IsSupported and
 * *_IsBatchModeRequired queries skip the executor and call the wrapped service directly on the
 * caller's thread. Both private helpers log cancellation and aggregate failures as warnings and
 * rethrow them unchanged. Because each wrapper owns its own executor, calls are ordered only among
 * callers that share the same wrapper instance.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRINIX.Common;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Threading;
using JALRINIX.DataService.Modules.ERP.IErpServiceData;
using static JALRINIX.DataService.Threading.SingleThreadExecutor;

namespace JALRINIX.DataService.Modules.ERP
{
    /// <summary>
    /// Wrapper für ERPService. Serialisiert alle Anfrage, so das die methoden von <see cref="IErpService"/> vom Prinzip her nur
    /// sequenziell aufgerufen werden können.
    /// </summary>
    public class ERPServiceSerialized : IErpService
    {
        /// <summary>
        /// Used only to log warnings when queued work ends in cancellation or an aggregate failure.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The service that does the actual work; every member here forwards to it, queued or not.
        /// </summary>
        private readonly IErpService _erpService;
        /// <summary>
        /// Built by this class in the constructor, so it is never shared with another wrapper.
        /// </summary>
        private readonly IExecutor _singleThreadExecutor;

        /// <summary>
        /// Throws ArgumentNullException if either argument is null, before any executor is created.
        /// </summary>
        public ERPServiceSerialized(ILogger log, IErpService erpService)
        {
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));

            // A second wrapper around the same service gets a separate executor, so the two
            // wrappers' calls are not ordered against each other.
            _singleThreadExecutor = new SingleThreadExecutor(log, "ERPService Worker Thread");
        }

        /// <summary>
        /// Queues the function and waits for its value. A caller that is itself running on the
        /// executor would therefore wait on its own queue.
        /// </summary>
        private T ExecERPReadWriteAction<T>(Func<T> toExec)
        {
            try
            {
                // Reading Result blocks the current thread until the queued function has produced
                // its value or failed.
                return _singleThreadExecutor.Queue(toExec).Result;
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException || ex is AggregateException)
            {
                // The bare throw below rethrows the same exception object with its stack trace
                // kept. Exception types outside this filter pass through without a log entry.
                _logger.LogWarning(ex, "Die Ausführung des ERPServices wurde beendet.");
                throw;
            }
        }

        /// <summary>
        /// Void counterpart of the helper above, used by members that return nothing; it waits in
        /// the same way and logs the same exception types.
        /// </summary>
        private void ExecERPReadWriteAction(Action toExec)
        {
            try
            {
                _singleThreadExecutor.Queue(toExec).Wait();
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException || ex is AggregateException)
            {
                _logger.LogWarning(ex, "Die Ausführung des ERPServices wurde beendet.");
                throw;
            }
        }

        #region IErpService Impl

        /// <summary>
        /// Passed as a method group, which binds to the Func&lt;T&gt; helper because
        /// GetApothekenInfo returns a value.
        /// </summary>
        public ApothekenInfoDtoV4 GetApothekenInfo() => ExecERPReadWriteAction(_erpService.GetApothekenInfo);

        /// <summary>
        /// The lambda captures since, so the queued call uses the caller's argument even though it
        /// runs later on the executor.
        /// </summary>
        public List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since) => ExecERPReadWriteAction(() => _erpService.GetWareneingaengeModifiedSince(since));

        public List<RetourePoco> GetRetourenModifiedSince(DateTime since) => ExecERPReadWriteAction(() => _erpService.GetRetourenModifiedSince(since));

        public List<WareneingangPoco> GetRueckstaende() => ExecERPReadWriteAction(_erpService.GetRueckstaende);
        /// <summary>
        /// Not queued, so this query can run at the same time as a queued read or write.
        /// </summary>
        public OperationSupportedEnum GetRueckstaende_IsSupported() => _erpService.GetRueckstaende_IsSupported();

        public RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId) => ExecERPReadWriteAction(() => _erpService.CreateLieferantenRetoureOhneEntgelt(retoure, erpUserId));
        public OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported() => _erpService.CreateLieferantenRetoureOhneEntgelt_IsSupported();

        public RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId) => ExecERPReadWriteAction(() => _erpService.CreateLieferantenRetoureRueckruf(retoure, erpUserId));
        public OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported() => _erpService.CreateLieferantenRetoureRueckruf_IsSupported();


        /// <summary>
        /// Blocks until the credit has been recorded or has failed.
        /// </summary>
        public void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWaWiPk, string erpUserId, string belegnummer, decimal wert)
        {
            ExecERPReadWriteAction(() => _erpService.SetRetourenPositionAsGutgeschrieben(retoureWaWiPk, erpUserId, belegnummer, wert));
        }

        public OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported()
        {
            return _erpService.SetRetourenPositionAsGutgeschrieben_IsSupported();
        }

        public WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
        {
            return ExecERPReadWriteAction(() => _erpService.FindOneByKey(wareneingang));
        }

        public List<LieferantPoco> GetAllGrosshandelsLieferanten()
        {
            return ExecERPReadWriteAction(() => _erpService.GetAllGrosshandelsLieferanten());
        }
        public OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported() => _erpService.GetAllGrosshandelsLieferanten_IsSupported();

        public List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel)
        {
            return ExecERPReadWriteAction(() => _erpService.FindArtikelByKey(artikel));
        }
        public OperationSupportedEnum FindArtikelByKey_IsSupported() => _erpService.FindArtikelByKey_IsSupported();


        public List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            return ExecERPReadWriteAction(() => _erpService.OffeneArtikelNachfragenFor(artikel));
        }
        public OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported() => _erpService.OffeneArtikelNachfragenFor_IsSupported();

        public List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            return ExecERPReadWriteAction(() => _erpService.InventoryInfoForArtikel(infosFor));
        }
        public OperationSupportedEnum InventoryInfoForArtikel_IsSupported() => _erpService.InventoryInfoForArtikel_IsSupported();

        /// <summary>
        /// The batch-mode queries are also answered directly by the wrapped service, without the
        /// executor.
        /// </summary>
        public bool CreateOrderForRueckstand_IsBatchModeRequired() => _erpService.CreateOrderForRueckstand_IsBatchModeRequired();
        public bool UpdateRueckstand_IsBatchModeRequired() => _erpService.UpdateRueckstand_IsBatchModeRequired();

        public OperationSupportedEnum UpdateRueckstand_IsSupported() => _erpService.UpdateRueckstand_IsSupported();
        public OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported() => _erpService.UpdateRueckstandCreateOrder_IsSupported();

        /// <summary>
        /// The argument lists are captured by reference, so the caller should not change them until
        /// this call has returned.
        /// </summary>
        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            ExecERPReadWriteAction(() => _erpService.CreateOrderForRueckstand(createOrder, agendaPositions, erpUserId, positionsNotiz));
        }

        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            ExecERPReadWriteAction(() => _erpService.UpdateRueckstand(updateRueckstand, erpUserId));
        }

        public Dictionary<(int, int), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            return ExecERPReadWriteAction(() => _erpService.GetAbsatzstatistik(artikel, startDatum, endDatum));
        }

        public List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            return ExecERPReadWriteAction(() => _erpService.GetBestellInfo(artikel, startDatum, endDatum));
        }

        public OperationSupportedEnum AktionsInfos_IsSupported() => _erpService.AktionsInfos_IsSupported();

        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz)
        {
            ExecERPReadWriteAction(() => _erpService.CreateOrderForAktionen(createOrder, agendaPositions, erpUserId, positionsNotiz));
        }

        public OperationSupportedEnum CreateOrderForAktionen_IsSupported() => _erpService.CreateOrderForAktionen_IsSupported();

        #endregion IErpService Impl
    }
}
