using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v8
{
    /// <summary>
    /// Inherits the v7 goods-receipt queries, including order info, unchanged.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery : v7.IWareneingangsServiceQuery
    {
    }
}
