/*
 * Bit flags that combine with OR; for example Quelle | Position gives 0x101. Value 2 has no
 * member.
 */
using System;

namespace JALRINIX.Common.Model
{
    [Flags]
    public enum LieferscheinHerausloesenArt
    {
        None = 0,
        /// <summary>
        /// Teilmenge bei Sammellieferschein
        /// </summary>
        Quelle = 1,
        AbgerechnetVon = 4,
        WareneingangBei = 8,
        RgPrRe = 16,
        RgPrReStorno = 32,
        Belegkopf = 0x40,
        Manuell = 0x80,
        Position = 0x100,
    }
}
