/*
 * Position match types: five counted from 0, then distinct values from 1000 to 1005.
 */
namespace JALRINIX.Common.Model
{
    public enum AlphascheinPositionMatchTyp
    {
        Expected,
        Merge,
        DisplayBelow,
        MergedManually,
        ExpectedManually,
        ALPHASCHEIN = 1000,
        BestellMatch = 1001,
        ERP = 1002,
        ErweckterMatch = 1003,
        ManuellerMatch_DoppelterMatch = 1004,
        ManuellerMatch_MultiAlpha = 1005,
    }
}
