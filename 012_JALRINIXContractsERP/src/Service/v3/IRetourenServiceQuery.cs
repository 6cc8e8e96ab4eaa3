using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v3
{
    /// <summary>
    /// Inherits the v2 returns query unchanged (RetoureDtoV2).
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceQuery : v2.IRetourenServiceQuery
    {
    }
}
