/*
 * Quick filters for the Aktionen list; the first five take values 0 to 4, and the rest take fixed
 * values from 1000 upward.
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenSchnellfilterEnum
    {
        Alle,
        NichtFreigegeben,
        Freigegeben,
        MitWarnung,
        Mindestmenge,
        ERLEDIGT = 1000,
        Kein = 1002,
        MIT_FREIGABE = 1003,
        MIT_HINWEISEN = 1004,
        MindestmengeUnveraendert = 1005,
        MitGueltigerMindestmenge = 1006,
        Offen = 1008,
        RUECKSTAENDE_AM_FOLGETAG = 1009,
        UEBERFAELLIGE = 1010,
    }
}
