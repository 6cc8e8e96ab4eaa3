/*
 * Tab indices 0 to 6. Only Rückstände carries a DescriptionAttribute with display text.
 */
using System.ComponentModel;

namespace JALRINIX.Common.Model
{
    public enum RechnungskontrolleTab
    {
        Alphascheine = 0,

        Tageslieferscheine = 1,

        Gutschriften = 2,

        Lastschriften = 3,

        Rechnungen = 4,

        Evidenzen = 5,

        [Description("offene Lieferungen")]
        Rückstände = 6
    }
}
