namespace JALRINIX.Common.Model
{
    public enum AktionenPlanungFreigabeArt
    {
        FreigabeExplizit,
        FreigabePositionswechsel
    }
}
