using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v4
{
    /// <summary>
    /// Inherits the v3 goods-receipt queries, including backorders.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery : v3.IWareneingangsServiceQuery
    {
    }
}
