/*
 * Planning release kinds; Freigabe is an alias of FreigabeExplizit, value 0.
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenPlanungFreigabeArt
    {
        FreigabeExplizit,
        FreigabePositionswechsel,
        Freigabe = FreigabeExplizit,
        ORIGINAL = 1001,
    }
}
