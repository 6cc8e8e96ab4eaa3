/*
 * Normal equals Manuell (1), and Automatisch, at zero, is the default.
 */
namespace JALRINIX.Common.Model
{
    public enum EvidenzMatchArt
    {
        Automatisch = 0,
        Manuell = 1,
        ManPos = 1000,
        Normal = Manuell,
    }
}
