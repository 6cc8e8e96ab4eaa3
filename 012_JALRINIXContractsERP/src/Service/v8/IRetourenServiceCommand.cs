using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    /// <summary>
    /// Inherits the v7 returns commands unchanged.
    /// </summary>
    [ServiceContract]
    public interface IRetourenServiceCommand : v7.IRetourenServiceCommand
    {
    }
}
