using System.ServiceModel;

namespace JALRINIX.Contracts.ERP.Service.v5
{
    /// <summary>
    /// Inherits the v4 article queries unchanged.
    /// </summary>
    [ServiceContract]
    public interface IArtikelServiceQuery : v4.IArtikelServiceQuery
    {
    }
}
