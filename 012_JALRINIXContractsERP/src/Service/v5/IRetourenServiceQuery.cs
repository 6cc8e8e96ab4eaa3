using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    /// <summary>
    /// Inherits the v4 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v4.IRetourenServiceQuery
    {
    }
}
