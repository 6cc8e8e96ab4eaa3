using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v3
{
    /// <summary>
    /// Inherits the v2 pharmacy info query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IApothekenInfoServiceQuery : v2.IApothekenInfoServiceQuery
    {
    }
}
