using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v7
{
    /// <summary>
    /// Inherits the v6 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v6.IRetourenServiceQuery
    {
    }
}
