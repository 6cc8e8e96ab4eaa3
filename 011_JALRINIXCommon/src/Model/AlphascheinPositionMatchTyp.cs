namespace JALRINIX.Common.Model
{
    public enum AlphascheinPositionMatchTyp
    {
        Expected,
        Merge,
        DisplayBelow,
        MergedManually,
        ExpectedManually
    }
}
