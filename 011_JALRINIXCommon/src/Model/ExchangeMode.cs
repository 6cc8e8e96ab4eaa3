/*
 * Values are implicit from Auto = 0 to 3, so inserting a member shifts the later ones.
 */
namespace JALRINIX.Common.Model
{
    public enum ExchangeMode
    {
        Auto = 0,
        Outlook,
        OWA,
        Thunderbird,
    }
}
