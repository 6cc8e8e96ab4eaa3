namespace JALRINIX.Common.Model
{
    public enum GutschriftTyp
    {
        /// <summary>
        /// Odd values are credit notes and even values are debit notes, one pair for each source.
        /// </summary>
        GutschriftReceived = 1,
        LastschriftReceived =2,
        GutschriftInvoicePosition = 3,
        LastschriftInvoicePosition = 4,
        GutschriftManual = 5,
        LastschriftManual  = 6,
        Gutschrift = GutschriftReceived,
        Lastschrift = LastschriftReceived,
        Belastung = LastschriftReceived,
        Gutschrift2 = GutschriftInvoicePosition,
        Lastschrift2 = LastschriftInvoicePosition,
    }


}
