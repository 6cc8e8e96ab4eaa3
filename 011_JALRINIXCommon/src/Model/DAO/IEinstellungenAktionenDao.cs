using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO
{
    /// <summary>
    /// Data access for the [EinstellungenAktionen] table (settings of the Aktionen module).
    /// </summary>
    public interface IEinstellungenAktionenDao
        : IDataAccess<EinstellungenAktionenPoco>
    {
    }
}
