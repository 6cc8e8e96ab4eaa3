/*
 * Declares one WCF operation that returns a support state together with a list of LieferantDtoV1
 * as a value tuple.
 */
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Data;
using System.Collections.Generic;
using System.ServiceModel;

namespace JALRINIX.Contracts.SyncService.Service
{
    [ServiceContract]
    public interface ISideInfoService
    {
        [OperationContract]
        (SyncActionSupportEnum, List<LieferantDtoV1>) ReadAllGHLieferanten();
    }
}
