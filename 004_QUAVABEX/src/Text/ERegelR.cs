/*
 * Enumerates two rule choices, Immer7 and NurImAnlaut7.
 */
namespace QUAVABEX.Text
{
    public enum ERegelR
    {
        Immer7,
        NurImAnlaut7
    }
}
