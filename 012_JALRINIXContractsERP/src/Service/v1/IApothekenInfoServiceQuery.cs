/*
 * WCF query contract whose GetGeneralInfo returns the ApothekenInfoDtoV1 shape.
 */
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v1
{
    [ServiceContract]
    public interface IApothekenInfoServiceQuery
    {
        [OperationContract]
        ApothekenInfoDtoV1 GetGeneralInfo();
    }
}
