/*
 * Evidence kinds run in steps of ten from 10 to 40. EvidenzRetoure shares 20 with Gutschrift, and
 * Lieferung shares 10 with Nachlieferung.
 */
namespace JALRINIX.Common.Model
{
    public enum EvidenzArt
    {
        Nachlieferung = 10,
        Gutschrift = 20,
        Retoure = 30,
        Lastschrift = 40,
        EvidenzRetoure = Gutschrift,
        Alphaschein = 1000,
        BelegkorrekturStreichung = 1001,
        Call_Off = 1002,
        Lieferung = Nachlieferung,
        Retoureforderung = 1004,
        Retourenmeldung = 1005,
    }
}
