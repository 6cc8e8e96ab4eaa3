/*
 * Declares the status client contract: all status-service members plus Dispose and awaitable mode
 * and status queries.
 */
namespace JALRINIX.Clients.SyncService
{
    using System;
    using System.Threading.Tasks;
    using JALRINIX.Contracts.SyncService.Data;
    using JALRINIX.Contracts.SyncService.StatusService;

    public interface IStatusServiceClient : IStatusService, IDisposable
    {
        new Task<ServiceModeEnum> GetModeAsync();
        new Task<ServiceStatusEnum> GetStatusAsync();
    }
}
