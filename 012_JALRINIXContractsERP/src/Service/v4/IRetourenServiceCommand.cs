using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    /// <summary>
    /// Inherits the v3 returns commands unchanged; v5 adds recall returns.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v3.IRetourenServiceCommand
    {
    }
}
