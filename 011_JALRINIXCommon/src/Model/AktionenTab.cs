/*
 * Tabs of the Aktionen view, numbered 0 to 2 in declaration order.
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenTab
    {
        Sammelrabatte,
        Auftragsrabatte,
        Abrufer
    }
}
