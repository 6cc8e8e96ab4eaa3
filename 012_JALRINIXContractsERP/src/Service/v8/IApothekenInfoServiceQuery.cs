using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    /// <summary>
    /// Inherits the v7 pharmacy info query (ApothekenInfoDtoV3) unchanged.
    /// </summary>
    [ServiceContract]
    public interface IApothekenInfoServiceQuery : v7.IApothekenInfoServiceQuery
    {
    }
}
