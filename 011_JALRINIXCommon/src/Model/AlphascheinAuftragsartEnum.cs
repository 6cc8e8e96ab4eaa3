/*
 * Order types numbered 0 to 8 explicitly; the unnumbered L through ZTS1 continue from there as 9
 * to 14, and Nicht_gesetzt and Undefined alias Unknown (0).
 */
namespace JALRINIX.Common.Model
{
    public enum AlphascheinAuftragsartEnum
    {
        Unknown = 0,
        ZTA1 = 1,
        ZSE1 = 2,
        ZFRB = 3,
        ZTUW = 4,
        ZTAS = 5,
        ZBP = 6,
        ZTA4 = 7,
        ZTS2 = 8,
        L,
        A,
        D,
        ZTS3,
        ZNR,
        ZTS1,
        Nicht_gesetzt = Unknown,
        Undefined = Unknown,
        OblezaBelastung = 100,
        FestpreisRahmenVertrag = 1000,
        Uebereinkommen = 1001,
    }
}
