using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v6
{
    /// <summary>
    /// Inherits the v5 article queries unchanged; v7 adds sales statistics.
    /// </summary>
    [ServiceContract]
    public interface IArtikelServiceQuery : v5.IArtikelServiceQuery
    {
    }
}
