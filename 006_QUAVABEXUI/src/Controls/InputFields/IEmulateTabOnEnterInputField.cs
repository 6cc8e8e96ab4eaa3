/*
 * Controls expose EmulateTabOnEnter, and their key handlers call EmulateTabOnEnterIfConfigured. On
 * Return, when the flag is on, that method moves keyboard focus to the next element as Tab would
 * and reports true.
 */
using System.Windows;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls.InputFields
{
    public interface IEmulateTabOnEnterInputField
    {
        bool EmulateTabOnEnter { get; set; }
    }

    public static class IEmulateTabOnEnterInputFieldExtensions
    {
        public static bool EmulateTabOnEnterIfConfigured(
            this IEmulateTabOnEnterInputField control,
            KeyEventArgs eventArgs
        )
        {
            // For any other key, or when the flag is off, it returns false and leaves the event
            // untouched.
            if (eventArgs.Key != Key.Return || !control.EmulateTabOnEnter)
                return false;

            var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // Focus moves from the element that currently has keyboard focus, and Handled is set
            // even when that element isn't a UIElement.
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
                keyboardFocus.MoveFocus(tRequest);
            eventArgs.Handled = true;

            return true;
        }
    }
}
