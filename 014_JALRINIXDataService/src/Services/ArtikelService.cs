using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.Exceptions;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.Modules.ERP;
using JALRINIX.DataService.Modules.ERP.Converter;
using System.ServiceModel;

namespace JALRINIX.DataService.Services
{
    /// <summary>
    /// Article data from the ERP system for the clients; an ERP system that cannot answer gives
    /// an ErpSystemQueryException fault with the reason.
    /// </summary>
    public class ArtikelService : IArtikelService
    {
        private readonly IErpService _erpService;

        public ArtikelService(IErpService erpService)
        {
            _erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
        }

        public List<ArtikelDtoV1> FindErpInfoByKey(List<int> pzns)
        {
            var support = SideInfoService.ToSyncActionSupport(_erpService.FindArtikelByKey_IsSupported());
            if (support != SyncActionSupportEnum.Supported)
            {
                throw new FaultException<ErpSystemQueryException>(new ErpSystemQueryException(support));
            }

            return _erpService.FindArtikelByKey(pzns.Select(p => new ArtikelKeyDtoV1 { PZN = p }).ToList())
                .Select(ArtikelConverter.ConvertToV1)
                .ToList();
        }

        public ArtikelDtoV1 FindOneErpInfoByKey(int pzn)
        {
            return FindErpInfoByKey(new List<int> { pzn }).FirstOrDefault();
        }
    }
}
