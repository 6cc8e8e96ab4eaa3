using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    /// <summary>
    /// Inherits the v5 goods-receipt queries unchanged; v7 adds order info.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery : v5.IWareneingangsServiceQuery
    {
    }
}
