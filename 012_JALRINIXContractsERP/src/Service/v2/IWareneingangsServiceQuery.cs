using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v2
{
    /// <summary>
    /// Same goods-receipt queries as v1 on V1 DTOs; served under the v2 address.
    /// </summary>
    [ServiceContract]
    public interface IWareneingangsServiceQuery : v1.IWareneingangsServiceQuery
    {
    }
}
