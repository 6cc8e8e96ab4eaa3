using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Inherits the v8 supplier lookups unchanged.
    /// </summary>
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery : v8.IGeschaeftspartnerServiceQuery
    {
    }
}
