using System;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.DataService.Modules.Status
{
    /// <summary>
    /// Status of the running service: LoadingService until the start has finished, then Online,
    /// or Failing when the start failed.
    /// </summary>
    public class StatusHolder : IStatusHolder
    {
        private volatile ServiceStatusEnum _status = ServiceStatusEnum.LoadingService;

        public event Action<ServiceStatusEnum> OnStatusChanged;

        public ServiceStatusEnum GetStatus() => _status;

        public void SetInitializingFinished() => SetStatus(ServiceStatusEnum.Online);

        public void SetFailed() => SetStatus(ServiceStatusEnum.Failing);

        private void SetStatus(ServiceStatusEnum status)
        {
            _status = status;
            OnStatusChanged?.Invoke(status);
        }
    }
}
