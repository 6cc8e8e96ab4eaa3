using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v2
{
    /// <summary>
    /// Same operation as v1, still returning ApothekenInfoDtoV1; served under the v2 address.
    /// </summary>
    [ServiceContract]
    public interface IApothekenInfoServiceQuery : v1.IApothekenInfoServiceQuery
    {
    }
}
