/*
 * Wraps an ISyncService so that synchronisation requests made through one client run one at a
 * time: a full sync, a sync of chosen entities, and a query of what a given entity supports. Each
 * has a blocking method and a Task-returning twin, and both hold the same single-slot semaphore
 * around the synchronous base call. For example, a SyncAllAsync started while Sync is running
 * waits until Sync releases the semaphore, and only then runs on a pool thread.
 */
namespace JALRINIX.Clients.SyncService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JALRINIX.Contracts.SyncService.Data;
    using JALRINIX.Contracts.SyncService.Service;

    public class SyncServiceClient : ISyncServiceClient, ISyncService
    {
        private readonly ISyncService _baseService;
        private readonly System.Threading.SemaphoreSlim invocationMutex = new System.Threading.SemaphoreSlim(1, 1);

        public SyncServiceClient(ISyncService baseService)
        {
            _baseService = baseService;
        }

        /// <summary>
        /// Blocks the caller for the whole base sync, plus any time spent waiting for an earlier
        /// call on this client to finish.
        /// </summary>
        public void SyncAll()
        {
            invocationMutex.Wait();
            try
            {
                _baseService.SyncAll();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task SyncAllAsync()
        {
            await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    _baseService.SyncAll();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// The list is forwarded by reference without checks, so an empty or null list reaches the
        /// base service as given.
        /// </summary>
        public void Sync(List<SynchronizedEntityEnum> entitiesToSync)
        {
            invocationMutex.Wait();
            try
            {
                _baseService.Sync(entitiesToSync);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        /// <summary>
        /// The lambda captures the list reference, so the base call sees its contents as they are
        /// when the semaphore is acquired, not when SyncAsync was called.
        /// </summary>
        public async Task SyncAsync(List<SynchronizedEntityEnum> entitiesToSync)
        {
            await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    _baseService.Sync(entitiesToSync);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// Also takes the semaphore, so a capability query waits behind a sync that is running on
        /// the same client.
        /// </summary>
        public SyncActionSupportEnum GetVersionedCaps(SynchronizedEntityEnum syncAction)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.GetVersionedCaps(syncAction);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<SyncActionSupportEnum> GetVersionedCapsAsync(SynchronizedEntityEnum syncAction)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.GetVersionedCaps(syncAction);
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

    /// <summary>
    /// The new modifier hides same-signature members inherited from ISyncService; the class's
    /// public async methods satisfy every matching declaration.
    /// </summary>
    public interface ISyncServiceClient : ISyncService, IDisposable
    {
        new Task SyncAllAsync();
        new Task SyncAsync(List<SynchronizedEntityEnum> entitiesToSync);
        new Task<SyncActionSupportEnum> GetVersionedCapsAsync(SynchronizedEntityEnum syncAction);
    }
}
