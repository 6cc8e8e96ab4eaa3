/*
 * Declares a WCF contract that reports the service's mode and status through the enums defined
 * alongside it.
 */
using JALRINIX.Contracts.SyncService.Data;
using System.ServiceModel;

namespace JALRINIX.Contracts.SyncService.StatusService
{
    [ServiceContract]
    public interface IStatusService
    {
        [OperationContract]
        ServiceModeEnum GetMode();

        [OperationContract]
        ServiceStatusEnum GetStatus();
    }
}
