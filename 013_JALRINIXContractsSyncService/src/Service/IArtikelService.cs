using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

namespace JALRINIX.Contracts.SyncService.Service
{
    /// <summary>
    /// A (WCF) reserved service for fetching various infos pertaining to the entity "Artikel", sourced from the local ERP system.
    /// </summary>
    /// <remarks>
    /// Reserved means, that all methods needlessly declare [OperationContract]. This service is meant to be invoked
    /// by the same user as the EPAS backend process is running under.
    /// </remarks>
    [ServiceContract]
    public interface IArtikelService
    {
        /// <summary>
        /// Finds the current ERP-info for the given PZNs.
        /// </summary>
        /// <exception cref="ErpSystemQueryException">Use this on the client side to detect ERP-system limitations / failed to answer query.</exception>
        [OperationContract]
        [FaultContract(typeof(ErpSystemQueryException))]
        List<ArtikelDtoV1> FindErpInfoByKey(List<int> pzns);

        /// <summary>
        /// Single-PZN variant; ERP limitations arrive as the same fault type as in the list query.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ErpSystemQueryException))]
        ArtikelDtoV1 FindOneErpInfoByKey(int pzn);
    }
}
