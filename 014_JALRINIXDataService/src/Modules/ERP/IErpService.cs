/*
 * Abstraction over the ERP system. It reads pharmacy info, goods receipts, returns, backorders,
 * suppliers, articles, inventory and sales data, and writes supplier returns, credit markings and
 * orders back. Many operations have a matching _IsSupported method returning
 * OperationSupportedEnum. That lets a caller tell an available operation from one this ERP kind or
 * version lacks, or one that needs no action in this ERP type. The two backorder write operations
 * also report whether batch mode is required.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP
{
    public interface IErpService
    {
        ApothekenInfoDtoV4 GetApothekenInfo();
        List<WareneingangPoco> GetWareneingaengeModifiedSince(DateTime since);
        List<RetourePoco> GetRetourenModifiedSince(DateTime since);
        List<WareneingangPoco> GetRueckstaende();
        /// <summary>
        /// Capability check for GetRueckstaende.
        /// </summary>
        OperationSupportedEnum GetRueckstaende_IsSupported();

        /// <summary>
        /// The two supplier-return creators take the same inputs and return
        /// IErpServiceData.RetoureCreated. Each has its own support check.
        /// </summary>
        IErpServiceData.RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId);
        OperationSupportedEnum CreateLieferantenRetoureOhneEntgelt_IsSupported();

        IErpServiceData.RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId);
        OperationSupportedEnum CreateLieferantenRetoureRueckruf_IsSupported();

        /// <summary>
        /// Marks a single return position as credited, using the given document number and amount.
        /// </summary>
        void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWaWiPk, string erpUserId, string belegnummer, decimal wert);
        OperationSupportedEnum SetRetourenPositionAsGutgeschrieben_IsSupported();

        /// <summary>
        /// Because it is marked Obsolete, every call site compiles with a warning carrying this
        /// message. It has no support check.
        /// </summary>
        [Obsolete("Gibt wahrscheinlich doch keinen vernünftige Verwendung dafür!")]
        WareneingangPoco FindOneByKey(WareneingangPoco wareneingang);

        List<LieferantPoco> GetAllGrosshandelsLieferanten();

        OperationSupportedEnum GetAllGrosshandelsLieferanten_IsSupported();

        List<ArtikelDtoV2> FindArtikelByKey(List<ArtikelKeyDtoV1> artikel);
        OperationSupportedEnum FindArtikelByKey_IsSupported();

        List<ArtikelNachfragePoco> OffeneArtikelNachfragenFor(List<ArtikelKeyDtoV1> artikel);
        OperationSupportedEnum OffeneArtikelNachfragenFor_IsSupported();

        List<InventoryInfoDtoV1> InventoryInfoForArtikel(List<ArtikelChargeKeyDtoV1> infosFor);
        OperationSupportedEnum InventoryInfoForArtikel_IsSupported();

        //Für befüllung Rueckstande
        bool CreateOrderForRueckstand_IsBatchModeRequired();
        /// <summary>
        /// Together with the line above, this tells whether entries must be passed to the ERP in
        /// batch mode rather than individually.
        /// </summary>
        bool UpdateRueckstand_IsBatchModeRequired();
        
        /// <summary>
        /// Updating backorders and creating orders from them are gated by separate checks. The ERP
        /// may support one without the other.
        /// </summary>
        OperationSupportedEnum UpdateRueckstand_IsSupported();
        OperationSupportedEnum UpdateRueckstandCreateOrder_IsSupported();
        /// <summary>
        /// Besides the backorder entries, this takes agenda positions, an ERP user id and a note
        /// text for the positions.
        /// </summary>
        void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz);
        void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId);

        //Für Aktionen
        Dictionary<(int ArtikelKey, int Jahr), AbsatzstatistikPoco> GetAbsatzstatistik(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum);
        List<AktionenBestellInfoPoco> GetBestellInfo(List<ArtikelKeyDtoV1> artikel, DateTime startDatum, DateTime endDatum);
        OperationSupportedEnum AktionsInfos_IsSupported();
        /// <summary>
        /// Mirrors CreateOrderForRueckstand but takes order infos instead of backorder entries.
        /// </summary>
        void CreateOrderForAktionen(IList<BestellInfoDtoV1> createOrder, IList<AgendaPoco> agendaPositions, string erpUserId, string positionsNotiz);
        OperationSupportedEnum CreateOrderForAktionen_IsSupported();
    }
}
