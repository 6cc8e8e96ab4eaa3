using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v7
{
    /// <summary>
    /// Inherits the v6 supplier lookups unchanged.
    /// </summary>
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery : v6.IGeschaeftspartnerServiceQuery
    {
    }
}
