/*
 * WCF query contract that returns the V1 retoure DTOs modified after a given DateTime.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v1
{
    [ServiceContract]
    public interface IRetourenServiceQuery
    {
        [OperationContract]
        List<RetoureDtoV1> GetRetourenModifiedSince(DateTime since);
    }
}
