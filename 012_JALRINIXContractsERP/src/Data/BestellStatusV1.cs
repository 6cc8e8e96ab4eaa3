/*
 * Enumerates six named status values; their underlying ints follow declaration order, starting at
 * zero.
 */
namespace JALRINIX.Contracts.ERP.Data
{
    public enum BestellStatusV1
    {
        Geplant,
        Bestaetigt,
        Verbucht,
        OffeneLieferung,
        ROT_BESTELLT,
        GELB_ABGELEHNT
    }
}
