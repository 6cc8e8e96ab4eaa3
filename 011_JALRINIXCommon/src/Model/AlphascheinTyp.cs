/*
 * Document kinds. Expected to Manual count 0 to 4 and Alphaschein is 10. Wareneingang, Original
 * and Lieferschein alias Received (1), Tageslieferschein and Service alias Manual (4), and
 * Gutschrift aliases InvoicePositionGutschrift (3). The remaining names take explicit values from
 * 1000 upward, so an int read back may match any name that shares its value.
 */
namespace JALRINIX.Common.Model
{
    public enum AlphascheinTyp
    {
        Expected,
        Received,
        InvoicePosition,
        InvoicePositionGutschrift,
        Manual,
        Wareneingang = Received,
        Alphaschein = 10,
        Original = Received,
        Lieferschein = Received,
        Tageslieferschein = Manual,
        Gutschrift = InvoicePositionGutschrift,
        AlphaschPosition = 1000,
        ErwarteterLieferschein = 1001,
        Evidenz = 1002,
        Freigabe = 1003,
        Nl = 1004,
        Physisch = 1005,
        Provisionsberechnung = 1006,
        Rechnung = 1007,
        Rechnungskontrolle = 1008,
        Regulaer = 1009,
        Service = Manual,
        Sonstige = 1011,
        TageslicheinerAlphaschein = 1012,
        Unvollständig = 1013,
        WARENEINGANGSJOURNAL = 1014,
    }
}
