using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    /// <summary>
    /// Inherits the v3 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v3.IRetourenServiceQuery
    {
    }
}
