/*
 * WCF status contract that reports the service mode, the current ServiceStatusEnumV1 value, and
 * read-only lists of supported version numbers, one for status contracts and one for the other
 * contracts.
 */
using JALRINIX.Contracts.ERP.Data;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.StatusService.v1
{
  [ServiceContract]
  public interface IStatusService
  {
    [OperationContract]
    ServiceModeEnumV1 GetMode();

    [OperationContract]
    ReadOnlyCollection<int> GetSupportedStatusContractVersions();

    [OperationContract]
    ReadOnlyCollection<int> GetSupportedContractVersions();

    [OperationContract]
    ServiceStatusEnumV1 GetStatus();
  }
}
