/*
 * Base of a version chain of ERP service implementations: each object holds the implementation for
 * the version just below it and, by default, forwards each IErpService call to it unchanged. A
 * subclass overrides only the members whose behaviour differs in its version, so a call travels
 * down the chain until some version handles it. The constructor enforces the chain: version 1
 * needs no predecessor, and any other version must receive one whose version number is exactly one
 * lower. The two batch-mode queries are non-virtual and return false, and
 * UpdateRueckstand_IsSupported by default gives the answer of
 * UpdateRueckstandCreateOrder_IsSupported on the same object.
 */
using QUAVABEX.Logging;
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;
using System.Collections.Generic;

#nullable enable
namespace JALRINIX.DataService.Modules.ERP
{
    public abstract class IErpServiceAbstract : IErpService
    {
        /// <summary>
        /// Position of this object in the chain; the constructor compares it with the predecessor's
        /// value.
        /// </summary>
        protected readonly int _version;
        protected readonly WawiTyp _erpType;
        /// <summary>
        /// Next lower version, to which every non-overridden member forwards. It may be null only
        /// for version 1, so a version-1 object built without a predecessor has to override each
        /// forwarded member it will be called with, otherwise the call meets a null reference.
        /// </summary>
        protected readonly IErpService? _previousVersionImpl;

        /// <summary>
        /// Examples: version 3 with a version-2 predecessor is accepted; version 3 with a version-1
        /// predecessor throws ArgumentException; version 3 with null throws ArgumentNullException.
        /// Version 1 skips both checks.
        /// </summary>
        protected IErpServiceAbstract(int version, IErpServiceAbstract? previousVersionImpl, WawiTyp erpType)
        {
            _version = version;
            _erpType = erpType;
            _previousVersionImpl = previousVersionImpl;

            if (_version != 1)
            {
                if (previousVersionImpl == null)
                {
                    throw new ArgumentNullException(nameof(previousVersionImpl));
                }
                // Reading the predecessor's protected _version is why the parameter is typed
                // IErpServiceAbstract, although the field keeps only the IErpService view of it.
                if ((_version - 1) != previousVersionImpl._version)
                {
                    throw new ArgumentException("Version number does not indicate that the previous version was supplied.", nameof(previousVersionImpl));
                }
            }
        }

        /// <summary>
        /// Not virtual, so no version in the chain can change this false answer; the same holds for
        /// UpdateRueckstand_IsBatchModeRequired.
        /// </summary>
        public bool CreateOrderForRueckstand_IsBatchModeRequired()
        {
            return false;
        }

        public bool UpdateRueckstand_IsBatchModeRequired()
        {
            return false;
        }

        /// <summary>
        /// Calls UpdateRueckstandCreateOrder_IsSupported on this object, not on the predecessor.
        /// Through virtual dispatch it therefore follows the most derived override of that method,
        /// unless this method is itself overridden.
        /// </summary>
        public virtual OperationSupportedEnum UpdateRueckstand_IsSupported()
        {
            return UpdateRueckstandCreateOrder_IsSupported();
        }

        /// <summary>
        /// From here on, each member passes its arguments unchanged to the predecessor and returns
        /// its result, so the newest version that overrides a member decides its behaviour.
        /// </summary>
        public virtual void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco>? agendaPositions, string erpUserId, string? positionsNotiz)
        {
            _previousVersionImpl!.CreateOrderForRueckstand(createOrder, agendaPositions, erpUserId, positionsNotiz);
        }

        public virtual Dictionary<(int, int), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            return _previousVersionImpl!.GetAbsatzstatistik(artikel, startDatum, endDatum);
        }

        public virtual List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum)
        {
            return _previousVersionImpl!.GetBestellInfo(artikel, startDatum, endDatum);
        }

        /// <summary>
        /// Support queries forward the same way, so a version that changes whether an operation is
        /// supported has to override the matching _IsSupported method as well.
        /// </summary>
        public virtual OperationSupportedEnum AktionsInfos_IsSupported()
        {
            return _previousVersionImpl!.AktionsInfos_IsSupported();
        }

        public virtual void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco>? agendaPositions, string erpUserId, string? positionsNotiz)
        {
            _previousVersionImpl!.CreateOrderForAktionen(createOrder, agendaPositions, erpUserId, positionsNotiz);
        }

        public virtual OperationSupportedEnum CreateOrderForAktionen_IsSupported()
        {
            return _previousVersionImpl!.CreateOrderForAktionen_IsSupported();
        }

        public virtual void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWawiPK, string erpUserId, string belegnummer, decimal wert)
        {
            _previousVersionImpl!.SetRetourenPositionAsGutgeschrieben(retoureWawiPK, erpUserId, belegnummer, wert);
        }

        public virtual OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported()
        {
            return _previousVersionImpl!.SetRetourenPositionAsGutgeschrieben_IsSupported();
        }

        public virtual OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported()
        {
            return _previousVersionImpl!.UpdateRueckstandCreateOrder_IsSupported();
        }

        public virtual void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
        {
            _previousVersionImpl!.UpdateRueckstand(updateRueckstand, erpUserId);
        }

        public virtual OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported()
        {
            return _previousVersionImpl!.CreateLieferantenRetoureRueckruf_IsSupported();
        }

        public virtual IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
        {
            return _previousVersionImpl!.CreateLieferantenRetoureRueckruf(retoure, erpUserId);
        }

        public virtual List<LieferantPoco> GetAllGrosshandelsLieferanten()
        {
            return _previousVersionImpl!.GetAllGrosshandelsLieferanten();
        }

        public virtual OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported()
        {
            return _previousVersionImpl!.GetAllGrosshandelsLieferanten_IsSupported();
        }

        public virtual List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel)
        {
            return _previousVersionImpl!.FindArtikelByKey(artikel);
        }

        public virtual OperationSupportedEnum FindArtikelByKey_IsSupported()
        {
            return _previousVersionImpl!.FindArtikelByKey_IsSupported();
        }

        public virtual List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel)
        {
            return _previousVersionImpl!.OffeneArtikelNachfragenFor(artikel);
        }

        public virtual OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported()
        {
            return _previousVersionImpl!.OffeneArtikelNachfragenFor_IsSupported();
        }

        public virtual List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            return _previousVersionImpl!.InventoryInfoForArtikel(infosFor);
        }

        public virtual OperationSupportedEnum InventoryInfoForArtikel_IsSupported()
        {
            return _previousVersionImpl!.InventoryInfoForArtikel_IsSupported();
        }

        /// <summary>
        /// Unlike most operations here, GetApothekenInfo has no _IsSupported counterpart in this
        /// class; the same holds for FindOneByKey, GetRetourenModifiedSince and
        /// GetWareneingaengeModifiedSince.
        /// </summary>
        public virtual ApothekenInfoDtoV4 GetApothekenInfo()
        {
            return _previousVersionImpl!.GetApothekenInfo();
        }

        public virtual IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId)
        {
            return _previousVersionImpl!.CreateLieferantenRetoureOhneEntgelt(retoure, erpUserId);
        }

        public virtual OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported()
        {
            return _previousVersionImpl!.CreateLieferantenRetoureOhneEntgelt_IsSupported();
        }

        public virtual WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
        {
            return _previousVersionImpl!.FindOneByKey(wareneingang);
        }

        public virtual List<RetourePoco> GetRetourenModifiedSince(DateTime since)
        {
            return _previousVersionImpl!.GetRetourenModifiedSince(since);
        }

        public virtual List<WareneingangPoco> GetRueckstaende()
        {
            return _previousVersionImpl!.GetRueckstaende();
        }

        public virtual OperationSupportedEnum GetRueckstaende_IsSupported()
        {
            return _previousVersionImpl!.GetRueckstaende_IsSupported();
        }

        /// <summary>
        /// As with every forwarding member, exceptions from lower versions reach the caller
        /// unchanged, since none is caught here.
        /// </summary>
        public virtual List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since)
        {
            return _previousVersionImpl!.GetWareneingaengeModifiedSince(since);
        }

    }
}
