/*
 * Whether an alternative is chosen automatically (0) or manually (1).
 */
namespace JALRINIX.Common.Model
{
    public enum AktionenAlternativeTyp
    {
        Automatisch,
        Manuell
    }
}
