namespace JALRINIX.Common.Model
{
    public enum AktionenPlanungFreigabeArt
    {
        FreigabeExplizit,
        FreigabePositionswechsel,
        Freigabe = 1000,
        ORIGINAL = 1001,
    }
}
