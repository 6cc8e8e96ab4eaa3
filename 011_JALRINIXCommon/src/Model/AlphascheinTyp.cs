namespace JALRINIX.Common.Model
{
    public enum AlphascheinTyp
    {
        Expected,
        Received,
        InvoicePosition,
        InvoicePositionGutschrift,
        Manual
    }
}
