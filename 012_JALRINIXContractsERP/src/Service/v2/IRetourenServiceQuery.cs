/*
 * WCF query contract like its v1 counterpart, but it returns RetoureDtoV2 items.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v2
{
    [ServiceContract]
    public interface IRetourenServiceQuery
    {
        [OperationContract]
        List<RetoureDtoV2> GetRetourenModifiedSince(DateTime since);
    }
}
