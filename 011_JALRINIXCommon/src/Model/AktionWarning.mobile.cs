/*
 * Bit flags for order warnings on an Aktion; they can be combined, and None (0) means no warning.
 */
using System;

namespace JALRINIX.Common.Model
{
    [Flags]
    public enum AktionWarning
    {
        None = 0x0,
        MindestbestellmengeKontrakt = 0x0001,
        MindestbestellwertKontrakt = 0x0002,
        Mindestbestellmenge = 0x0004,
        Maximalbestellmenge = 0x0008,
        KeineRabattsteigerung = 0x0010,
        MindestmengeNichtVerfuegbar = 0x20,
        MindestwertNichtVerfuegbar = 0x40,
    }
}
