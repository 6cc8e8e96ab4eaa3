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
        Original,
        Lieferschein,
        Tageslieferschein,
        Gutschrift,
    }
}
