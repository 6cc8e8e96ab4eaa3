using ScanDAL;

using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    public interface IEinstellungenAktionenService
    {
        /// <summary>
        /// Abruf der Einstellungen der Aktionsübersicht
        /// </summary>
        /// <returns></returns>
        EinstellungenAktionenPoco GetEinstellungen();

        /// <summary>
        /// Persistent die übergebenen Einstellungen und aktualisiert die internen Caches.
        /// </summary>
        /// <param name="data">EinstellungenPoco</param>
        void Set(EinstellungenAktionenPoco data);

        /// <summary>
        /// Gibt den initialen Wert der Einstellungen der Aktionsübersicht zurück
        /// </summary>
        /// <returns></returns>
        EinstellungenAktionenPoco GetDefaultEinstellungen();
    }
}
