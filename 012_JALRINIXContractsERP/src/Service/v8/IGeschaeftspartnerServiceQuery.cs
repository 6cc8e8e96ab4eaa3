using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    /// <summary>
    /// Inherits the v7 supplier lookups unchanged.
    /// </summary>
    [ServiceContract]
    public interface IGeschaeftspartnerServiceQuery : v7.IGeschaeftspartnerServiceQuery
    {
    }
}
