/*
 * Abstract base that implements every IErpService member the same way. It asks the subclass for
 * the highest usable service version and logs it. It then obtains the implementation for that
 * version from the subclass and forwards the call to it. The version is worked out again on every
 * call, including the *_IsSupported and *_IsBatchModeRequired queries. A change in what
 * GetMaxUseableErpServiceVersion returns therefore takes effect on the next call without a
 * restart. Subclasses supply only the two abstract methods; everything else is routing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Threading;
using JALRINIX.DataService.Modules.ERP.IErpServiceData;

namespace JALRINIX.DataService.Modules.ERP
{
    /// <summary>
    /// Can serve as the inner service of ERPServiceSerialized, which would then queue these
    /// versioned calls.
    /// </summary>
    public abstract class ErpServiceBaseImpl : IErpService
    {
        /// <summary>
        /// Protected so that subclasses log through the same logger; one information entry is
        /// written for each forwarded call.
        /// </summary>
        protected readonly ILogger _logger;

        /// <summary>
        /// Throws ArgumentNullException when logger is null, so the helpers can log without null
        /// checks.
        /// </summary>
        protected ErpServiceBaseImpl(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Called once at the start of every forwarded call; its result is passed straight to
        /// GetSpecificImpForVersion.
        /// </summary>
        protected abstract int GetMaxUseableErpServiceVersion();

        /// <summary>
        /// Receives whatever version GetMaxUseableErpServiceVersion returned; the implementation it
        /// returns is used for one call and not cached here.
        /// </summary>
        protected abstract IErpService GetSpecificImpForVersion(int version);

        /// <summary>
        /// Resolves the version, logs it, fetches the matching implementation and returns what
        /// actualCall yields on it. Exceptions from any of these steps reach the caller unhandled.
        /// </summary>
        private T ExecVersionedServiceCall<T>(Func<IErpService, T> actualCall)
        {
            var serviceVersion = GetMaxUseableErpServiceVersion();
            // Logged before the implementation is resolved, so the entry appears even if resolving
            // or calling then fails.
            _logger.LogInformation("Verwende Service Version {serviceVersion} für den Service Call.", serviceVersion);

            var versionedErpService = GetSpecificImpForVersion(serviceVersion);
            return actualCall(versionedErpService);
        }

        /// <summary>
        /// Void variant used by members that return nothing; it follows the same order of resolve,
        /// log, fetch and invoke.
        /// </summary>
        private void ExecVersionedServiceCall(Action<IErpService> actualCall)
        {
            var serviceVersion = GetMaxUseableErpServiceVersion();
            _logger.LogInformation("Verwende Service Version {serviceVersion} für den Service Call.", serviceVersion);

            var versionedErpService = GetSpecificImpForVersion(serviceVersion);
            actualCall(versionedErpService);
        }

        /// <summary>
        /// Each lambda takes the resolved implementation as impl and captures the caller's
        /// arguments, as in FindArtikelByKey below.
        /// </summary>
        public ApothekenInfoDtoV4 GetApothekenInfo() => ExecVersionedServiceCall(impl => impl.GetApothekenInfo());

        public List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel) => ExecVersionedServiceCall(impl => impl.FindArtikelByKey(artikel));
        /// <summary>
        /// Support queries also go through version resolution, so the answer reflects the version
        /// resolved for that call.
        /// </summary>
        public OperationSupportedEnum FindArtikelByKey_IsSupported() => ExecVersionedServiceCall(impl => impl.FindArtikelByKey_IsSupported());

        public List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel) => ExecVersionedServiceCall(impl => impl.OffeneArtikelNachfragenFor(artikel));
        public OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported() => ExecVersionedServiceCall(impl => impl.OffeneArtikelNachfragenFor_IsSupported());

        public List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor) => ExecVersionedServiceCall(impl => impl.InventoryInfoForArtikel(infosFor));
        public OperationSupportedEnum InventoryInfoForArtikel_IsSupported() => ExecVersionedServiceCall(impl => impl.InventoryInfoForArtikel_IsSupported());

        public List<LieferantPoco> GetAllGrosshandelsLieferanten() => ExecVersionedServiceCall(impl => impl.GetAllGrosshandelsLieferanten());
        public OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported() => ExecVersionedServiceCall(impl => impl.GetAllGrosshandelsLieferanten_IsSupported());

        public List<RetourePoco> GetRetourenModifiedSince(DateTime since) => ExecVersionedServiceCall(impl => impl.GetRetourenModifiedSince(since));

        public RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId) => ExecVersionedServiceCall(impl => impl.CreateLieferantenRetoureOhneEntgelt(retoure, erpUserId));
        public OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported() => ExecVersionedServiceCall(impl => impl.CreateLieferantenRetoureOhneEntgelt_IsSupported());

        public RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId) => ExecVersionedServiceCall(impl => impl.CreateLieferantenRetoureRueckruf(retoure, erpUserId));
        public OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported() => ExecVersionedServiceCall(impl => impl.CreateLieferantenRetoureRueckruf_IsSupported());

        public void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWaWiPk, string erpUserId, string belegnummer, decimal wert) => ExecVersionedServiceCall(impl => impl.SetRetourenPositionAsGutgeschrieben(retoureWaWiPk, erpUserId, belegnummer, wert));
        public OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported() => ExecVersionedServiceCall(impl => impl.SetRetourenPositionAsGutgeschrieben_IsSupported());

        public WareneingangPoco FindOneByKey(WareneingangPoco wareneingang) => ExecVersionedServiceCall(impl => impl.FindOneByKey(wareneingang));

        public List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since) => ExecVersionedServiceCall(impl => impl.GetWareneingaengeModifiedSince(since));

        /// <summary>
        /// The explicit type argument chooses the same Func overload that the other members reach
        /// by inference.
        /// </summary>
        public List<WareneingangPoco> GetRueckstaende() => ExecVersionedServiceCall<List<WareneingangPoco>>(impl => impl.GetRueckstaende());
        public OperationSupportedEnum GetRueckstaende_IsSupported() => ExecVersionedServiceCall(impl => impl.GetRueckstaende_IsSupported());

        /// <summary>
        /// Yields a bool from the resolved implementation, so the answer can differ when the
        /// resolved version changes.
        /// </summary>
        public bool CreateOrderForRueckstand_IsBatchModeRequired() => ExecVersionedServiceCall(impl => impl.CreateOrderForRueckstand_IsBatchModeRequired());
        public bool UpdateRueckstand_IsBatchModeRequired() => ExecVersionedServiceCall(impl => impl.UpdateRueckstand_IsBatchModeRequired());

        public OperationSupportedEnum UpdateRueckstand_IsSupported() => ExecVersionedServiceCall(impl => impl.UpdateRueckstand_IsSupported());
        public OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported() => ExecVersionedServiceCall(impl => impl.UpdateRueckstandCreateOrder_IsSupported());

        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz) => ExecVersionedServiceCall(impl => impl.CreateOrderForRueckstand(createOrder, agendaPositions, erpUserId, positionsNotiz));

        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId) => ExecVersionedServiceCall(impl => impl.UpdateRueckstand(updateRueckstand, erpUserId));

        public Dictionary<(int, int), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) => ExecVersionedServiceCall(impl => impl.GetAbsatzstatistik(artikel, startDatum, endDatum));

        public List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum) => ExecVersionedServiceCall(impl => impl.GetBestellInfo(artikel, startDatum, endDatum));
        public OperationSupportedEnum AktionsInfos_IsSupported() => ExecVersionedServiceCall(impl => impl.AktionsInfos_IsSupported());

        public void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz) => ExecVersionedServiceCall(impl => impl.CreateOrderForAktionen(createOrder, agendaPositions, erpUserId, positionsNotiz));
        public OperationSupportedEnum CreateOrderForAktionen_IsSupported() => ExecVersionedServiceCall(impl => impl.CreateOrderForAktionen_IsSupported());
    }
}
