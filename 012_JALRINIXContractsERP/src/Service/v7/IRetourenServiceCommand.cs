using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v7
{
    /// <summary>
    /// Inherits the v6 returns commands (result DTOs, same fault contracts) unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v6.IRetourenServiceCommand
    {
    }
}
