/*
 * Lets a control take over focus movement through a delegate that reports success in its out
 * parameter.
 */
using System.Windows;

namespace EvriTia
{
    public interface IFocusOverrideable
    {
        dlgMoveFocus MoveFocusEx { get; set; }
    }

    public delegate void dlgMoveFocus(FrameworkElement currentControl, bool bForward, out bool bSuccess);
}
