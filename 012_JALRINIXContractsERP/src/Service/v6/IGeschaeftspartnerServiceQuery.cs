using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    /// <summary>
    /// Inherits the v5 supplier lookups unchanged.
    /// </summary>
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery : v5.IGeschaeftspartnerServiceQuery
    {
    }
}
