/*
 * Wraps an IAdminService instance so that every administrative call made through one client runs
 * one at a time. Each operation comes as a blocking method and a Task-returning twin, and both
 * forward to the same synchronous base method. Both also take the same single-slot semaphore, so a
 * blocking call and an async call on the same client exclude each other as well. The async twins
 * move the blocking base call onto a thread-pool thread with Task.Run, so an awaiting caller holds
 * no thread while it waits for the semaphore. Dispose passes disposal on to the wrapped service
 * when that service supports it.
 */
namespace JALRINIX.Clients.SyncService
{
    using System;
    using System.ServiceModel.Security;
    using System.Threading.Tasks;
    using JALRINIX.Contracts.SyncService.Service;

    /// <summary>
    /// Implements both the client interface and the plain contract, so an instance can be passed
    /// wherever an IAdminService is expected while still offering the async twins and Dispose.
    /// </summary>
    public class AdminServiceClient : IAdminServiceClient, IAdminService
    {
        /// <summary>
        /// Wrapped service; every method here forwards its arguments and result unchanged. The
        /// constructor does not check it for null, so a null service surfaces as a
        /// NullReferenceException on the first forwarded call, and the finally block still releases
        /// the semaphore.
        /// </summary>
        private readonly IAdminService _baseService;
        /// <summary>
        /// With an initial and maximum count of 1, the first caller takes the count to 0 and any
        /// second caller, blocking or async, waits until Release returns it to 1. SemaphoreSlim is
        /// not re-entrant, so a nested call into this same client made while the slot is held would
        /// wait indefinitely. The field is per instance, so two clients wrapping the same base
        /// service do not exclude each other.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim invocationMutex = new System.Threading.SemaphoreSlim(1, 1);

        /// <summary>
        /// Stores the service without validation; disposing this client also disposes the service,
        /// so it should not be used directly after that.
        /// </summary>
        public AdminServiceClient(IAdminService baseService)
        {
            _baseService = baseService;
        }

        public string FindSQL()
        {
            // Blocks the calling thread until the slot is free; there is no timeout or
            // cancellation token, so a base call that hangs stalls every later caller on this
            // client.
            invocationMutex.Wait();
            try
            {
                return _baseService.FindSQL();
            }
            finally
            {
                // Releasing in finally returns the slot even when the base call throws, while the
                // exception still propagates; without it the count would stay at 0 and every later
                // call would block.
                invocationMutex.Release();
            }
        }
        public async Task<string> FindSQLAsync()
        {
            // Task.Run with an async lambda unwraps to the inner task, so awaiting it yields the
            // base result or rethrows the base call's exception.
            return await Task.Run(async () =>
            {
                // Waits on the same semaphore as FindSQL without holding a thread; the base call
                // that follows is still synchronous and occupies the pool thread for its whole
                // duration.
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.FindSQL();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// Same acquire, forward and release pattern as FindSQL; each remaining pair below differs
        /// only in the base member called and its argument and return types.
        /// </summary>
        public string ListSQL()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ListSQL();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<string> ListSQLAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ListSQL();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public string DoWork()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.DoWork();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<string> DoWorkAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.DoWork();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public string ForceDoWork()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ForceDoWork();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<string> ForceDoWorkAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ForceDoWork();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public string UpgradeDB()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.UpgradeDB();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<string> UpgradeDBAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.UpgradeDB();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// The boolean comes straight from the base service; this wrapper gives no meaning of its
        /// own to true or false.
        /// </summary>
        public bool ForceGetUpdate()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ForceGetUpdate();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<bool> ForceGetUpdateAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ForceGetUpdate();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public bool ForceAutoFreigabeSonstige()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ForceAutoFreigabeSonstige();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<bool> ForceAutoFreigabeSonstigeAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ForceAutoFreigabeSonstige();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// Nothing is returned, so only an exception from the base call tells the caller that the
        /// operation failed.
        /// </summary>
        public void ChangeReleaseChannelCommand(string channel)
        {
            invocationMutex.Wait();
            try
            {
                _baseService.ChangeReleaseChannelCommand(channel);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        /// <summary>
        /// The returned Task completes once the base call has run and the slot is released, or
        /// faults with the base call's exception.
        /// </summary>
        public async Task ChangeReleaseChannelCommandAsync(string channel)
        {
            await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    // The channel captured by the lambda is passed on as given, including null or
                    // empty.
                    _baseService.ChangeReleaseChannelCommand(channel);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// The session id is not range-checked here, so zero or negative values reach the base
        /// service as given.
        /// </summary>
        public bool ForceUpdate(int userSessionId)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ForceUpdate(userSessionId);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<bool> ForceUpdateAsync(int userSessionId)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ForceUpdate(userSessionId);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public bool TryUpdateIgnoring(string hostname)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.TryUpdateIgnoring(hostname);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<bool> TryUpdateIgnoringAsync(string hostname)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.TryUpdateIgnoring(hostname);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public bool ForceBackup()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ForceBackup();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<bool> ForceBackupAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ForceBackup();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// The tuple is returned from the base service unchanged; this wrapper reads neither
        /// element.
        /// </summary>
        public Tuple<bool, int> TestSicherungsstrecke()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.TestSicherungsstrecke();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<Tuple<bool, int>> TestSicherungsstreckeAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.TestSicherungsstrecke();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// The file name is forwarded as given; this wrapper neither checks nor opens the file.
        /// </summary>
        public string ImportUpdateZIP(string filename)
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ImportUpdateZIP(filename);
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<string> ImportUpdateZIPAsync(string filename)
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ImportUpdateZIP(filename);
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        public int ResetUpdFlag()
        {
            invocationMutex.Wait();
            try
            {
                return _baseService.ResetUpdFlag();
            }
            finally
            {
                invocationMutex.Release();
            }
        }
        public async Task<int> ResetUpdFlagAsync()
        {
            return await Task.Run(async () =>
            {
                await invocationMutex.WaitAsync();
                try
                {
                    return _baseService.ResetUpdFlag();
                }
                finally
                {
                    invocationMutex.Release();
                }
            });
        }
        /// <summary>
        /// Disposes the wrapped service only when it implements IDisposable and otherwise does
        /// nothing; it does not wait for or stop calls already in progress.
        /// </summary>
        public void Dispose()
        {
            (_baseService as IDisposable)?.Dispose();
        }
    }

    /// <summary>
    /// Client-side contract: the full IAdminService plus Dispose and a Task-returning twin for each
    /// operation.
    /// </summary>
    public interface IAdminServiceClient : IAdminService, IDisposable
    {
        /// <summary>
        /// The new modifier hides any same-signature member inherited from IAdminService. Because
        /// the class implements both interfaces implicitly, each public async method there
        /// satisfies every matching declaration.
        /// </summary>
        new Task<string> FindSQLAsync();
        new Task<string> ListSQLAsync();
        new Task<string> DoWorkAsync();
        new Task<string> ForceDoWorkAsync();
        new Task<string> UpgradeDBAsync();
        new Task<bool> ForceGetUpdateAsync();
        new Task<bool> ForceAutoFreigabeSonstigeAsync();
        new Task ChangeReleaseChannelCommandAsync(string channel);
        new Task<bool> ForceUpdateAsync(int userSessionId);
        new Task<bool> TryUpdateIgnoringAsync(string hostname);
        new Task<bool> ForceBackupAsync();
        new Task<Tuple<bool, int>> TestSicherungsstreckeAsync();
        new Task<string> ImportUpdateZIPAsync(string filename);
        new Task<int> ResetUpdFlagAsync();
    }
}
