/*
 * WCF query contract whose GetGeneralInfo returns the ApothekenInfoDtoV3 shape.
 */
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    [ServiceContract]
    public interface IApothekenInfoServiceQuery
    {
        [OperationContract]
        ApothekenInfoDtoV3 GetGeneralInfo();
    }
}
