/*
 * Declares an empty generic class that holds no members or behavior.
 */
namespace QUAVABEX.UI.Controls
{
    internal class ShellProperty<T>
    {
    }
}
