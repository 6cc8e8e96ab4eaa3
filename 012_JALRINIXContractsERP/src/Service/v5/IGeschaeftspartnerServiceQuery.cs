using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    /// <summary>
    /// Inherits the v4 supplier lookups unchanged.
    /// </summary>
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery : v4.IGeschaeftspartnerServiceQuery
    {
    }
}
