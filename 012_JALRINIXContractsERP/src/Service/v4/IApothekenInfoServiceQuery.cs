using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    /// <summary>
    /// Inherits the v3 pharmacy info query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IApothekenInfoServiceQuery : v3.IApothekenInfoServiceQuery
    {
    }
}
