/*
 * Two article enums with 1-based codes. Each adds German or alternate aliases that reuse the
 * values of earlier members.
 */
namespace JALRINIX.Common.Model
{
    public enum ArtikelKodexEnum
    {
        GreenBox = 1,
        YellowBox = 2,
        RedBox = 3,
        NoBox = 4,
        Gruen = GreenBox,
        Gelb = YellowBox,
        Rot = RedBox,
        NichtKodiert = NoBox,
    }

    public enum ArtikelLagerhinweisEnum
    {
        Kalt = 1,
        Kuehl = 2,
        Tiefgekuehlt = 3,
        Tiefkuehl = Tiefgekuehlt,
        LagerungEilig = 4,
        /// <summary>
        /// The Lagerungstemperatur members start at 1000, apart from the 1 to 4 codes.
        /// </summary>
        Lagerungstemperatur1 = 1000,
        Lagerungstemperatur2 = 1001,
        Lagerungstemperatur3 = 1002,
    }
}
