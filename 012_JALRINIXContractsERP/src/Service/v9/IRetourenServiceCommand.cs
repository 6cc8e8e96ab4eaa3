using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Inherits the v8 returns commands unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v8.IRetourenServiceCommand
    {
    }
}
