using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

namespace JALRINIX.Contracts.SyncService.Service
{
    [ServiceContract]
    public interface ISyncService
    {
        /// <summary>
        /// Failures of individual entities are collected into one SyncException fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SyncException))]
        void SyncAll();

        /// <summary>
        /// Only the listed entities are synced; errors are reported per entity in the fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SyncException))]
        void Sync(List<SynchronizedEntityEnum> entitiesToSync);

        /// <summary>
        /// Gets current sync action support state of the eph environment, implementing this service.
        /// May or may not instantiate expensive API connections on the other endpoint.
        /// </summary>
        /// <param name="syncAction">What type of sync action, of interest.</param>
        /// <returns>An enum, telling whether some sync action is supported or not as well as, why this may be.</returns>
        [OperationContract]
        SyncActionSupportEnum GetVersionedCaps(SynchronizedEntityEnum syncAction);
    }
}
