/*
 * Unbekannt = 0 is the default. AIT is marked Obsolete, and AIT1_10 jumps to 1000 after EUROPHARM
 * = 6.
 */
namespace JALRINIX.Common.Model
{
    public enum WawiTyp
    {
        /// <summary>
        /// Default bei neuen Anlegen
        /// </summary>
        Unbekannt = 0,

        [System.Obsolete("Unterstützung für AIT1 wurde nie vollständig implementiert und ging auch nie in einen Beta-Betrieb.")]
        AIT = 1,

        AIT2 = 2,

        AVS = 3,

        Apotronik = 4,
        AIT8 = 5,
        EUROPHARM = 6,
        AIT1_10 = 1000,
    }
}
