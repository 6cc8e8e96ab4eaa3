using System;

namespace JALRINIX.Common.Model
{
    /// <summary>
    /// Values are powers of two so that they can be combined and used for sorting.
    /// </summary>
    [Flags]
    public enum AlphascheinMatchArt
    {
        //alle Flags sollen an einer Stelle verdoppelt werden können um die Sortierung anzupassen
        Standard = 0x00000000,

        [Obsolete]
        TimeTravel = 0x00000001,

        ManuallyMatched = 0x00000002,

        DisplayBelow = 0x0000004
    }
}
