using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Inherits the v8 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v8.IRetourenServiceQuery
    {
    }
}
