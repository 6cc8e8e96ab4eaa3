/*
 * Exposes the data service's configured mode and current status. The constructor rejects null
 * dependencies and any mode outside the four known HDDataServiceMode values. GetMode maps the
 * stored mode to ServiceModeEnum on each call, and GetStatus defers to the status holder.
 */
using JALRINIX.Contracts.SyncService.StatusService;
using QUAVABEX.WCF.Config;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.Status;
using Microsoft.Extensions.Logging;
using System;
using JALRINIX.Contracts.SyncService.Data;

namespace JALRINIX.DataService.Services {
    public class StatusService : IStatusService {
        private readonly ILogger _logger;
        private readonly IDataServiceMode _dataServiceMode;
        private readonly IStatusHolder _statusHolder;

        public StatusService(ILogger logger, IDataServiceMode dataServiceMode, IStatusHolder statusHolder) {
            // Assigned first because EnumFromInstance, called next, logs through it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dataServiceMode = dataServiceMode ?? throw new ArgumentNullException(nameof(dataServiceMode));
            // A bad mode throws here, before statusHolder is null-checked, so an unknown mode is
            // reported even when the holder is also null.
            if (EnumFromInstance(_dataServiceMode) == ServiceModeEnum.Unknown)
                throw new ArgumentException("Ubekannter DataServiceModus");

            _statusHolder = statusHolder ?? throw new ArgumentNullException(nameof(statusHolder));
        }

        public ServiceModeEnum GetMode () => EnumFromInstance(_dataServiceMode);
        /// <summary>
        /// Tests the known modes with == in turn and returns the first match; with no match it logs
        /// an error and returns Unknown.
        /// </summary>
        ServiceModeEnum EnumFromInstance(IDataServiceMode mode) {
            if (mode == HDDataServiceMode.AIT1)
                return ServiceModeEnum.AIT1;
            if (mode == HDDataServiceMode.AIT2)
                return ServiceModeEnum.AIT2;
            if (mode == HDDataServiceMode.AVS)
                return ServiceModeEnum.AVS;
            if (mode == HDDataServiceMode.Apotronik)
                return ServiceModeEnum.Apotronik;
            _logger.LogError("Unbekannter Mouds {0}.", mode);
            return ServiceModeEnum.Unknown;
        }
        public ServiceStatusEnum GetStatus() => _statusHolder.GetStatus();
    }
}
