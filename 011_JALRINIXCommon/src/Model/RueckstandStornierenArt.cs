/*
 * Two choices, implicitly 0 and 1, so Smallest is the default.
 */
namespace JALRINIX.Common.Model
{
    public enum RueckstandStornierenArt
    {
        Smallest,

        Youngest
    }
}
