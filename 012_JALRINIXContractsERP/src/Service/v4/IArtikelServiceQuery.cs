/*
 * WCF query contract for articles; each operation takes a whole list of keys, so one call covers a
 * batch and returns article DTOs, Nachfragen or inventory info.
 */
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    [ServiceContract]
    public interface IArtikelServiceQuery
    {
        [OperationContract]
        List<ArtikelDtoV1> FindByKey(List<ArtikelKeyDtoV1> artikel);

        [OperationContract]
        List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel);

        [OperationContract]
        List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor);
    }
}
