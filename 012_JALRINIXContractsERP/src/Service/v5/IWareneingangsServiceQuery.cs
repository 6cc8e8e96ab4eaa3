using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    /// <summary>
    /// Inherits the v4 goods-receipt queries unchanged.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery : v4.IWareneingangsServiceQuery
    {
    }
}
