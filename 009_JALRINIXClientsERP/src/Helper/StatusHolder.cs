/*
 * Turns the status reported by an IStatusService into either a normal return or an exception, so a
 * caller can refuse to use a data service that is not ready.
 */
using JALRINIX.Clients.ERP.Exceptions;
using JALRINIX.Contracts.ERP.StatusService.v1;

namespace JALRINIX.Clients.ERP.Helper
{
	internal class StatusHolder : IStatusHolder
	{
		private readonly IStatusService _statusService;

		public StatusHolder(IStatusService statusService)
		{
			_statusService = statusService;
		}

		public void EnsureConnected()
		{
			var status = _statusService.GetStatus();
			switch (status)
			{
				// The three startup and not-connected states throw the loading exception, while
				// RedundandService and any unlisted value throw the not-ready exception, so
				// callers can tell the two cases apart.
				case Contracts.ERP.Data.ServiceStatusEnumV1.NotIntialized:
				case Contracts.ERP.Data.ServiceStatusEnumV1.Intitializing:
				case Contracts.ERP.Data.ServiceStatusEnumV1.NotConnected:
					throw new ErpDataServiceLoadingException(string.Format("Das DataService ist noch nicht bereit ({0}).", status));
				// Synching counts as usable, just like Connected.
				case Contracts.ERP.Data.ServiceStatusEnumV1.Connected:
				case Contracts.ERP.Data.ServiceStatusEnumV1.Synching:
					return;
				case Contracts.ERP.Data.ServiceStatusEnumV1.RedundandService:
				default:
					throw new ErpDataServiceNotReadyException(string.Format("Das DataService befindet sich in einem ungültigen Zustand: {0}", status));
			}
		}
	}
}
