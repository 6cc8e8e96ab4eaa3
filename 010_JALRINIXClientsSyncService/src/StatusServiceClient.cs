/*
 * Wraps an IStatusService and forwards mode and status queries to it, letting only one call reach
 * the wrapped service at a time per wrapper instance. The synchronous methods block on a shared
 * one-slot semaphore. The async variants make the same call on the thread pool and wait for the
 * semaphore asynchronously. Dispose passes through to the wrapped service when it is disposable.
 */
using System;
using JALRINIX.Contracts.SyncService.StatusService;
using JALRINIX.Contracts.SyncService.Data;
using System.Threading;
using System.Threading.Tasks;

namespace JALRINIX.Clients.SyncService
{
    public class StatusServiceClient : IStatusServiceClient, JALRINIX.Contracts.SyncService.StatusService.IStatusService, IDisposable
    {
        #region Private

        readonly JALRINIX.Contracts.SyncService.StatusService.IStatusService _baseService;
        /// <summary>
        /// Initial and maximum count of 1 make this a single slot shared by all four query methods,
        /// so a GetMode and a GetStatus on one instance never overlap.
        /// </summary>
        readonly SemaphoreSlim invocationMutex = new SemaphoreSlim(1, 1);
        #endregion

        #region Interface Implementierung

        public StatusServiceClient(JALRINIX.Contracts.SyncService.StatusService.IStatusService baseService)
        {
            _baseService = baseService;
        }

        public ServiceModeEnum GetMode()
        {
            // Releasing in finally frees the slot even when the base call throws, so later calls
            // are not left waiting.
            invocationMutex.Wait();
            try
            {
                return _baseService.GetMode();
            }
            finally
            {
                invocationMutex.Release();
            }
        }

        public async Task<ServiceModeEnum> GetModeAsync()
        {
            // The base call is synchronous, so Task.Run moves both the wait and the call off the
            // caller's thread. Awaiting the task yields the mode or rethrows the base service's
            // exception.
            return await Task.Run(async () =>
           {
               await invocationMutex.WaitAsync();
               try
               {
                   return _baseService.GetMode();
               }
               finally
               {
                   invocationMutex.Release();
               }
           });
        }

        public ServiceStatusEnum GetStatus()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.GetStatus();
            }
            finally
            {
                invocationMutex.Release();
            }
        }

        public async Task<ServiceStatusEnum> GetStatusAsync()
        {
            // Follows the same pattern as GetModeAsync, sharing the same semaphore slot.
            return await Task.Run(async () =>
           {
               await invocationMutex.WaitAsync();
               try
               {
                   return _baseService.GetStatus();
               }
               finally
               {
                   invocationMutex.Release();
               }
           });
        }

        /// <summary>
        /// The cast yields null when the wrapped service does not implement IDisposable, and then
        /// nothing is disposed.
        /// </summary>
        public void Dispose()
        {
            (_baseService as IDisposable)?.Dispose();
        }
        #endregion
    }
}
