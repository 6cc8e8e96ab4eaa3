using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    /// <summary>
    /// Inherits the v7 returns query unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v7.IRetourenServiceQuery
    {
    }
}
