/*
 * WCF query contract whose GetGeneralInfo returns the ApothekenInfoDtoV2 shape.
 */
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    [ServiceContract]
    public interface IApothekenInfoServiceQuery
    {
        [OperationContract]
        ApothekenInfoDtoV2 GetGeneralInfo();
    }
}
