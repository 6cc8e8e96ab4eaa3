using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    /// <summary>
    /// Inherits the v5 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v5.IRetourenServiceQuery
    {
    }
}
