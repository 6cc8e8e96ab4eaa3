using System;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Contracts.ERP.StatusService.v1;
using JALRINIX.DataService.Modules.ERP.AIT2_AIT;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Resolution;

namespace JALRINIX.DataService.Modules.ERP
{
    /// <summary>
    /// ERP service for AIT2: asks the ERP system's status service which contract versions both
    /// sides support and calls the adapter of the highest one (AIT2AITErpServiceV1 ... V6).
    /// </summary>
    public class AIT2ErpService : ErpServiceBaseImpl
    {
        private const int MaxErpContractVersion = 6;

        private readonly IUnityContainer _container;

        public AIT2ErpService(ILogger logger, IUnityContainer container) : base(logger)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        protected override int GetMaxUseableErpServiceVersion()
        {
            var statusService = new StatusServiceInternal(_logger, (1, 1), (1, MaxErpContractVersion), _container.Resolve<IStatusService>());
            return statusService.ConnectToServer().ErpContractVersions.Max();
        }

        protected override IErpService GetSpecificImpForVersion(int version)
        {
            var implType = typeof(AIT2AITErpServiceV1).Assembly.GetType($"{typeof(AIT2AITErpServiceV1).Namespace}.AIT2AITErpServiceV{version}")
                ?? throw new NoSupportedVersionException($"Keine Implementierung für die ERP-Version {version}.");
            return (IErpService)_container.Resolve(implType, new ParameterOverride("erpType", WawiTyp.AIT2));
        }
    }
}
