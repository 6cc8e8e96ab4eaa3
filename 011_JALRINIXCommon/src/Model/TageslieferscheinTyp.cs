namespace JALRINIX.Common.Model
{
    public enum TageslieferscheinTyp
    {
        /// <summary>
        /// Expected is zero, so a delivery note with no type set counts as expected.
        /// </summary>
        Expected = 0,
        Received = 1, 
        Invoiced = 2,
        InvoicePosition = 3, 
        Manual = 4,
        ExpectedInvoice = 5,
        Tageslieferschein = 6,
        Rechnung,
        Filler,
        Fsr,
        Icr,
    };
}
