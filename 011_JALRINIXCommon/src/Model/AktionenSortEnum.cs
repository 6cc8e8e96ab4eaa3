namespace JALRINIX.Common.Model
{
    public enum AktionenSortEnum
    {
        Ekf,
        Ende,
        Aktion,
        Alphabetisch
    }
}
