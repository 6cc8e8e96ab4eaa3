namespace JALRINIX.Common.Model
{
    public enum AktionenBestellInfoTyp
    {
        Bestellt,
        Unterwegs,
        OffeneLieferung,
        Geliefert
    }
}
