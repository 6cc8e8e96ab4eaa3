/*
 * Overlap rules are numbered 1 to 8. The enum default, 0, matches no member.
 */
namespace JALRINIX.Common.Model
{
    public enum KontraktUeberschneidungEnum
    {
        BestOf = 1,
        OnlyThis = 2,
        AddOn = 3,
        FillUp = 4,
        Zuerst = 5,
        Eindeutig = 6,
        Keine = 7,
        Zulässig = 8,
    }
}
