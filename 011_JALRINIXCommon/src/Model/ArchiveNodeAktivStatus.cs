namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Aktiv-Status beschreibt ob ein Node im Archiv angezeigt werden soll
    /// </summary>
    public enum ArchiveNodeAktivStatus
    {
        /// <summary>
        /// ReadOnly is a third state, besides shown and hidden.
        /// </summary>
        Aktiv = 1,
        Ausgeblendet = 2,
        ReadOnly = 3,
        Aktiviert = Aktiv,
        Hidden = Ausgeblendet,
        Inaktiv = 4,
        Deaktiviert,
        NieGefued,
        Delete,
        Nicht_aktiv_FiBu_Export,
        Nicht_aktiv_FiBu_Export_MV,
        Archiviert = 1000,
        POTENZIELLE_LIEFERANT = 1001,
    }
}
