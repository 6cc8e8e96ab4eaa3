using System;
using System.Collections.Generic;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP.AVSRest.Data
{
    // Request and result messages of the AVS REST interface (JSON), written from what
    // AVSRestService sends and reads.

    /// <summary>
    /// Credentials and client (Mandant) sent with every data request.
    /// </summary>
    public class BaseRequestDtoV1
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string MandantId { get; set; }
    }

    /// <summary>
    /// ReturnValue 1 means success; otherwise ErrorText says why.
    /// </summary>
    public class BaseResultDtoV1
    {
        public int ReturnValue { get; set; }
        public string ErrorText { get; set; }
    }

    public class GetSupportedStatusContractVersionsResultDtoV1 : BaseResultDtoV1
    {
        public List<int> SupportedStatusContractVersions { get; set; }
    }

    public class GetSupportedContractVersionsResultDtoV1 : BaseResultDtoV1
    {
        public List<int> SupportedContractVersions { get; set; }
    }

    public class GetMandantIdsResultDtoV1 : BaseResultDtoV1
    {
        public List<string> IDList { get; set; }
    }

    public class GetGeneralInfoResultDtoV1 : BaseResultDtoV1
    {
        public ApothekenInfoDtoV3 ApothekenInfoDto { get; set; }
    }

    public class WareneingangListResultDtoV1 : BaseResultDtoV1
    {
        public List<WareneingangDtoV2> WareneingangDtoV1List { get; set; }
    }

    public class GetWareneingaengeModifiedSinceRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public DateTime Since { get; set; }
    }

    public class GetRetourenModifiedSinceResultDtoV1 : BaseResultDtoV1
    {
        public List<RetoureDtoV2> RetoureDtoV2List { get; set; }
    }

    public class GetRetourenModifiedSinceRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public DateTime Since { get; set; }
    }

    public class CreateRetoureResultResultDtoV1 : BaseResultDtoV1
    {
        public CreateRetoureResultDtoV1 CreateRetoureDtoResult { get; set; }
    }

    public class CreateLieferantenRetoureOhneEntgeltRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public RetoureDtoV2 RetoureDto { get; set; }
        public string ErpUserId { get; set; }
    }

    public class CreateRueckrufRetoureRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public RetoureDtoV2 RetoureDto { get; set; }
        public string ErpUserId { get; set; }
    }

    public class ReadAllGHResultDtoV1 : BaseResultDtoV1
    {
        public List<LieferantDtoV1> LieferantDtoV1List { get; set; }
    }

    public class FindByKeyRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public List<ArtikelKeyDtoV1> Artikel { get; set; }
    }

    public class FindByKeyResultDtoV1 : BaseResultDtoV1
    {
        public List<ArtikelDtoV2> ArtikelDtoList { get; set; }
    }

    public class OffeneNachfragenForRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public List<ArtikelKeyDtoV1> Artikel { get; set; }
    }

    public class OffeneNachfragenForResultDtoV1 : BaseResultDtoV1
    {
        public List<ArtikelNachfrageDtoV1> ArtikelNachfrageDtoList { get; set; }
    }

    public class InventoryInfoForRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public List<ArtikelChargeKeyDtoV1> InfosFor { get; set; }
    }

    public class InventoryInfoForResultDtoV1 : BaseResultDtoV1
    {
        public List<InventoryInfoDtoV1> InventoryInfoDtoList { get; set; }
    }

    public class CreateOrderForRueckstandRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public IList<RueckstandEntryDtoV1> CreateOrder { get; set; }
        public string ErpUserId { get; set; }
        public string PositionsNotiz { get; set; }
    }

    public class UpdateRueckstandRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public IList<RueckstandEntryDtoV1> UpdateRueckstand { get; set; }
        public string ErpUserId { get; set; }
    }

    public class GetAbsatzstatistikRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public List<ArtikelKeyDtoV1> Artikel { get; set; }
        public DateTime StartDatum { get; set; }
        public DateTime EndDatum { get; set; }
    }

    public class GetAbsatzstatistikResultDtoV1 : BaseResultDtoV1
    {
        public List<ArtikelAbsatzstatistikDtoV1> ArtikelAbsatzstatistikDtoList { get; set; }
    }

    public class GetBestellInfoRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public List<ArtikelKeyDtoV1> Artikel { get; set; }
        public DateTime StartDatum { get; set; }
        public DateTime EndDatum { get; set; }
    }

    public class GetBestellInfoResultDtoV1 : BaseResultDtoV1
    {
        public List<BestellInfoDtoV1> BestellInfoDtoV1List { get; set; }
    }

    public class CreateOrderForAktionenRequestDtoV1
    {
        public BaseRequestDtoV1 BaseRequest { get; set; }
        public IList<BestellInfoDtoV1> CreateOrder { get; set; }
        public string ErpUserId { get; set; }
        public string PositionsNotiz { get; set; }
    }
}
