/*
 * Credit and debit note types. Codes 1 to 6 pair a Gutschrift with a Lastschrift variant for
 * received, invoice-position and manual notes, and 1000 to 1018 add further kinds.
 */
namespace JALRINIX.Common.Model
{
    public enum GutschriftTyp
    {
        GutschriftReceived = 1,
        LastschriftReceived =2,
        GutschriftInvoicePosition = 3,
        LastschriftInvoicePosition = 4,
        GutschriftManual = 5,
        LastschriftManual  = 6,
        Gutschrift = GutschriftReceived,
        Lastschrift = LastschriftReceived,
        /// <summary>
        /// Belastung resolves to 2, like Lastschrift, so both read back as the same value.
        /// </summary>
        Belastung = LastschriftReceived,
        Gutschrift2 = GutschriftInvoicePosition,
        Lastschrift2 = LastschriftInvoicePosition,
        Angleichung = 1000,
        BdrGutschrift = 1001,
        BdrLastschrift = 1002,
        EvidenzbueroAbrechnung = 1003,
        EvidenzbueroBelastung = 1004,
        Haengeware = 1005,
        KaufmaennischeGutschrift = 1006,
        ManuelleGutschriftAufEvidenz = 1007,
        ManuelleLastschriftAufEvidenz = 1008,
        ManuelleRekla = 1009,
        Retourengutschrift = 1010,
        SammelGutschrift = 1011,
        SammelLastschrift = 1012,
        Streitig = 1013,
        VorlaeufigeGutschrift = 1014,
        VorlaeufigeGutschriftStorno = 1015,
        VorlaeufigeLastschrift = 1016,
        VorlaeufigeLastschriftStorno = 1017,
        Zeit = 1018,
        /// <summary>
        /// StornoGutschrift and StornoLastschrift are not codes of their own; they equal 5 and 6,
        /// the manual kinds.
        /// </summary>
        StornoGutschrift = GutschriftManual,
        StornoLastschrift = LastschriftManual,
    }


}
