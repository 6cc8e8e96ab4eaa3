using System;
using Unity;
using JALRINIX.Contracts.ERP.Service.v8;
using Unity.Lifetime;
using Unity.Injection;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.ERP.Service.v7;
using JALRINIX.Contracts.ERP.Service.v6;
using JALRINIX.Contracts.ERP.StatusService.v1;
using JALRINIX.Clients.ERP.Helper;

namespace JALRINIX.Clients.ERP.StatusService.v1
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("QuabeTro.HD.Generator", "0.1")]
	[System.Diagnostics.DebuggerStepThrough]

	public class DataServiceClients
	{
		public static void SetupContainer(IUnityContainer container, string uri, bool withCurrentMapping)
		{
			if (withCurrentMapping)
			{
				throw new Exception("Currently not supported");
			}
			if (!container.IsRegistered<IStatusHolder>())
			{
				container.RegisterType<IStatusHolder, StatusHolder>(new SingletonLifetimeManager());
			}

			container.RegisterType<StatusServiceV1BaseClient>(new TransientLifetimeManager(), new InjectionConstructor(uri));



			container.RegisterType<IStatusService, StatusServiceV1BaseClient>();

		}
	}

}
