/*
 * Order-info states for an Aktion; TatsaechlichBestellt is another name for Bestellt, value 0.
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenBestellInfoTyp
    {
        Bestellt,
        Unterwegs,
        OffeneLieferung,
        Geliefert,
        TatsaechlichBestellt = Bestellt,
        VeraltetBestellt,
        VereinbarterPreis,
        NichtErfüllt,
        Abgelehnt,
        Unbekannt,
    }
}
