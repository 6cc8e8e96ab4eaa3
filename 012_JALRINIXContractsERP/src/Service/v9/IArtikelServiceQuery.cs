using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v9
{
    /// <summary>
    /// Inherits the v8 article queries (ArtikelDtoV2) unchanged.
    /// </summary>
    [ServiceContract]
    public interface IArtikelServiceQuery : v8.IArtikelServiceQuery
    {
    }
}
