using System;
using System.Collections.Generic;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.ERP.Converter;

namespace JALRINIX.DataService.Services
{
    /// <summary>
    /// Side information from the ERP system: the wholesalers it knows.
    /// </summary>
    public class SideInfoService : ISideInfoService
    {
        private readonly IErpService _erpService;

        public SideInfoService(IErpService erpService)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
        }

        public (SyncActionSupportEnum, List<LieferantDtoV1>) ReadAllGHLieferanten()
        {
            var support = ToSyncActionSupport(_erpService.GetAllGrosshandelsLieferanten_IsSupported());
            if (support != SyncActionSupportEnum.Supported)
            {
                return (support, new List<LieferantDtoV1>());
            }
            return (support, LieferantConverter.Convert(_erpService.GetAllGrosshandelsLieferanten()));
        }

        internal static SyncActionSupportEnum ToSyncActionSupport(OperationSupportedEnum support)
        {
            switch (support)
            {
                case OperationSupportedEnum.Yes:
                    return SyncActionSupportEnum.Supported;
                case OperationSupportedEnum.No_NotByThisKind:
                    return SyncActionSupportEnum.NoNotInThisErpType;
                case OperationSupportedEnum.No_NotByThisVersion:
                    return SyncActionSupportEnum.NoNotInThisErpVersion;
                case OperationSupportedEnum.No_NoOpInThisErpType:
                    return SyncActionSupportEnum.NoOpInThisErpType;
                default:
                    return SyncActionSupportEnum.NoNotPossible;
            }
        }
    }
}
