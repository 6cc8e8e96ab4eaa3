/*
 * A text field whose typing, pasting and Back/Space/Delete keys never change its text directly;
 * they are all routed to the bound Command. Typed characters are passed as a string, and the three
 * editing keys pass null. A paste shorter than two characters is passed on later through the
 * Dispatcher. Any other paste is cancelled.
 */
namespace QUAVABEX.UI.Controls.InputFields;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

/// <summary>
/// This control was made to solve an issue with buildin typing behaviour.
/// If a TextBox is inside a dockcontrols docwindow we must give command the ability to handle PreviewKeyDown
/// </summary>
public class HotkeyTextField : TextField
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(HotkeyTextField));

    public HotkeyTextField()
    {
        DataObject.AddPastingHandler(this, HotKeyNrPasteHandler);
        PreviewTextInput += HotKeyNr_PreviewTextInput;
        PreviewKeyDown += HotKeyNr_PreviewKeyDown;
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    private void HotKeyNr_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Handled is set before Command runs, so the TextBox never inserts the character. With no
        // Command bound, the input is simply dropped.
        e.Handled = true;
        Command?.Execute(e.Text);
    }

    private void HotKeyNr_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // These keys are handled in preview so they never edit the text themselves, and
            // Command receives null for each of them.
            case Key.Back:
            case Key.Space:
            case Key.Delete:
                e.Handled = true;
                Command?.Execute(null);
                break;
        }
    }

    private void HotKeyNrPasteHandler(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetDataPresent(typeof(string)))
        {
            var pasteText = e.DataObject.GetData(typeof(string)) as string;
            // For example, pasting "7" goes to Command, while pasting "42" is cancelled.
            if (pasteText.Length < 2)
            {
                e.Handled = true;
                // BeginInvoke runs Command after the pasting event has finished instead of inside
                // it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Command?.Execute(pasteText);
                }));
            }
            else e.CancelCommand();
        }
        else e.CancelCommand();
    }
}
