/*
 * Wraps an ISideInfoService so that reads of the supplier list made through one client run one at
 * a time. The blocking variant and the Task-returning variant share one single-slot semaphore,
 * which is released in finally.
 */
namespace JALRINIX.Clients.SyncService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JALRINIX.Contracts.ERP.Data;
    using JALRINIX.Contracts.SyncService.Data;
    using JALRINIX.Contracts.SyncService.Service;

    public class SideInfoServiceClient : ISideInfoServiceClient, ISideInfoService
    {
        private readonly ISideInfoService _baseService;
        private readonly System.Threading.SemaphoreSlim invocationMutex = new System.Threading.SemaphoreSlim(1, 1);

        public SideInfoServiceClient(ISideInfoService baseService)
        {
            _baseService = baseService;
        }

        public (SyncActionSupportEnum, List<LieferantDtoV1>) ReadAllGHLieferanten()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ReadAllGHLieferanten();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        /// <summary>
        /// The returned tuple names its list element value while the base method's tuple is
        /// unnamed. Tuple element names are not part of the type, so the base result converts by
        /// identity.
        /// </summary>
        public async Task<(SyncActionSupportEnum, List<LieferantDtoV1> value)> ReadAllGHLieferantenAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    // The base call stays synchronous and occupies a pool thread for its whole
                    // duration.
                    return _baseService.ReadAllGHLieferanten();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public void Dispose()
        {
            (_baseService as IDisposable)?.Dispose();
        }
    }

    public interface ISideInfoServiceClient : ISideInfoService, IDisposable
    {
        new Task<(SyncActionSupportEnum, List<LieferantDtoV1> value)> ReadAllGHLieferantenAsync();
    }
}
