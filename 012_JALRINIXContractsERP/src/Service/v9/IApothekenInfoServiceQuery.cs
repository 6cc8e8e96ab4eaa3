/*
 * WCF query contract whose GetGeneralInfo returns the ApothekenInfoDtoV4 shape.
 */
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    [ServiceContract]
    public interface IApothekenInfoServiceQuery
    {
        [OperationContract]
        ApothekenInfoDtoV4 GetGeneralInfo();
    }
}
