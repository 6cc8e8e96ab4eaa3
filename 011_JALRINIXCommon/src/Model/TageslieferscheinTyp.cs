/*
 * Daily delivery note types 0 to 7. Filler, Fsr and Icr reuse 2, 3 and 1, and further kinds run
 * from 1000 to 1018.
 */
namespace JALRINIX.Common.Model
{
    public enum TageslieferscheinTyp
    {
        Expected = 0,
        Received = 1, 
        Invoiced = 2,
        InvoicePosition = 3, 
        Manual = 4,
        ExpectedInvoice = 5,
        Tageslieferschein = 6,
        Rechnung = 7,
        Filler = Invoiced,
        Fsr = InvoicePosition,
        Icr = Received,
        Abrufschein = 1000,
        Alphaschein = 1001,
        ErwarteterSammellieferschein = 1002,
        FremdGutschrift = 1003,
        FremdLieferschein = 1004,
        Gutschrift = 1005,
        Kommiband = 1006,
        Lieferschein = 1007,
        ManuelleEvidenz = 1008,
        Papierpost = 1009,
        Rechnungskorrektur = 1010,
        Retourenabrufschein = 1011,
        SammelTageslieferschein = 1012,
        /// <summary>
        /// Sammellieferschein aliases Manual with value 4, so 1013 has no member.
        /// </summary>
        Sammellieferschein = Manual,
        Sammelrechnung = 1014,
        Schlussrechnung = 1015,
        StornoLieferschein = 1016,
        Tagesrechnung = 1017,
        Unbekannt = 1018,
    };
}
