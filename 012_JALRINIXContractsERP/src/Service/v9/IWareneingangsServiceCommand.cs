using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Inherits the v8 goods-receipt commands (with positionsNotiz) unchanged.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceCommand : v8.IWareneingangsServiceCommand
    {
    }
}
