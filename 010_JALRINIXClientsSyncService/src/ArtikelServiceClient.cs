/*
 * Wraps an IArtikelService so that article lookups made through one client run one at a time. The
 * blocking and Task-returning variants of each lookup share a single-slot semaphore that is
 * released in finally. The async variants run the synchronous base call on the thread pool so that
 * the caller can await instead of blocking.
 */
namespace JALRINIX.Clients.SyncService
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel.Security;
    using System.Threading.Tasks;
    using JALRINIX.Contracts.ERP.Data;
    using JALRINIX.Contracts.SyncService.Service;

    public class ArtikelServiceClient : IArtikelServiceClient, IArtikelService
    {
        private readonly IArtikelService _baseService;
        private readonly System.Threading.SemaphoreSlim invocationMutex = new System.Threading.SemaphoreSlim(1, 1);

        public ArtikelServiceClient(IArtikelService baseService)
        {
            _baseService = baseService;
        }

        /// <summary>
        /// The keys are forwarded as given, and an empty or null list reaches the base service
        /// unchanged.
        /// </summary>
        public List<ArtikelDtoV1> FindErpInfoByKey(List<int> pzns)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.FindErpInfoByKey(pzns);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        /// <summary>
        /// The lambda captures the list reference, so changes the caller makes before the semaphore
        /// is acquired are seen by the base call.
        /// </summary>
        public async Task<List<ArtikelDtoV1>> FindErpInfoByKeyAsync(List<int> pzns)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.FindErpInfoByKey(pzns);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public ArtikelDtoV1 FindOneErpInfoByKey(int pzn)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.FindOneErpInfoByKey(pzn);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        /// <summary>
        /// The key is not checked here, and whatever the base service returns for an unknown key is
        /// passed back as is.
        /// </summary>
        public async Task<ArtikelDtoV1> FindOneErpInfoByKeyAsync(int pzn)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.FindOneErpInfoByKey(pzn);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// Disposes the wrapped service only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            (_baseService as IDisposable)?.Dispose();
        }
    }

    public interface IArtikelServiceClient : IArtikelService, IDisposable
    {
        new Task<List<ArtikelDtoV1>> FindErpInfoByKeyAsync(List<int> pzns);
        new Task<ArtikelDtoV1> FindOneErpInfoByKeyAsync(int pzn);
    }
}
