using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v3
{
    /// <summary>
    /// Inherits the v2 returns commands unchanged, with the same fault contracts.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v2.IRetourenServiceCommand
    {
    }
}
