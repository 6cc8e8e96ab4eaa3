/*
 * Values are not sequential: Left is 0 and the default, Right is 10 and Center is 30.
 */
namespace JALRINIX.Common.Model
{
    public enum HorizontalAlignment
    {
        Right = 10,
        Left = 0,
        Center = 30
    }
}
