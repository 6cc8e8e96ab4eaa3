/*
 * Steps are not declared in numeric order. Values 11 to 14 and 30 appear after SyncAbgeschlossen =
 * 100, so comparing steps by value (14 < 30 < 90 < 100) differs from the listed order.
 */
namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Die einzelnen Ladeschritte für die Session.
    /// </summary>
    public enum SessionLadeschritt
    {
        VorSyncStart = 0,
        LadeAktionsdaten = 10,
        LadeLagerstaende = 20,
        LadeAbsatzstatistiken = 21,
        LadeBestellungen = 22,
        BerechneErfolgskoeffizient = 23,
        SyncAbgeschlossen = 100,
        FetchSAPContracts = 11,
        ResponseFromErpErhalten = 12,
        ArtikelInformationenAbgefragt = 13,
        AbsatzstatistikAbgefragt = 14,
        DatenfilterungAbgeschlossen = 30,
        SessionErzeugungAbgeschlossen = 90,
    }
}
