using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v7
{
    /// <summary>
    /// Inherits the v6 pharmacy info query (ApothekenInfoDtoV3) unchanged.
    /// </summary>
    [ServiceContract]
    public interface IApothekenInfoServiceQuery : v6.IApothekenInfoServiceQuery
    {
    }
}
