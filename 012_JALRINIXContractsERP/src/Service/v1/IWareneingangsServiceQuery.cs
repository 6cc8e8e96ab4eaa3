/*
 * WCF query contract for V1 Wareneingang DTOs: a change feed since a DateTime, and a single lookup
 * keyed by a DTO instance.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;


namespace JALRINIX.Contracts.ERP.Service.v1
{
    [ServiceContract]
    public interface IWareneingangsServiceQuery
    {
        [OperationContract]
        List<WareneingangDtoV1> GetWareneingaengeModifiedSince(DateTime since);

        [OperationContract]
        WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang);
    }
}
