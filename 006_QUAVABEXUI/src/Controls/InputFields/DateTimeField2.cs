/*
 * A date input built on the Infragistics XamDateTimeInput. It selects its whole text on focus and
 * on F2, opens its drop-down on Down, and closes an open drop-down on Escape. It can also move
 * focus onward on Return, depending on EmulateTabOnEnter. Escape is checked in the control's own
 * PreviewKeyDown and in a handler passed to BaseWindow.AddPreKeyDownHandler while the control is
 * loaded.
 */
namespace QUAVABEX.UI.Controls.InputFields;

using Infragistics.Controls.Editors;

using Base.Views;

using System.Windows;
using System.Windows.Input;

public class DateTimeField2 : XamDateTimeInput, IEmulateTabOnEnterInputField
{
    public static readonly DependencyProperty EmulateTabOnEnterProperty;

    static DateTimeField2()
    {
        // The default comes from Configuration.EmulateTabOnEnterDefault, so a field that never
        // sets the property follows that setting.
        EmulateTabOnEnterProperty = DependencyProperty.Register(
            nameof(EmulateTabOnEnter),
            typeof(bool), typeof(DateTimeField2),
            new PropertyMetadata(Configuration.EmulateTabOnEnterDefault));

        // ReSharper disable once RedundantNameQualifier
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimeField2), new FrameworkPropertyMetadata(typeof(DateTimeField2)));
    }

    public DateTimeField2()
    {
        PromptChar = '\0';
        // Entry is restricted to the date mask, and unfilled positions use the '\0' prompt
        // character.
        Mask = "{date}";

        TooltipUserControl.ConfigureTooltip(this);

        // Adding the BaseWindow handler on Loaded and removing it on Unloaded keeps one
        // registration per time the control is in the tree.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        PreviewKeyDown += PreviewKeyDownHandler;
        KeyDown += KeyDownHandler;
        GotFocus += GotFocusHandler;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        BaseWindow.RemovePreKeyDownHandler(this, PreviewEscapeKeyHandler);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        BaseWindow.AddPreKeyDownHandler(this, PreviewEscapeKeyHandler);
    }

    public bool EmulateTabOnEnter
    {

        get => (bool)GetValue(EmulateTabOnEnterProperty);
        set => SetValue(EmulateTabOnEnterProperty, value);
    }

    private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
    {
        // Marking F2 handled stops the editor from acting on it after the select-all.
        if (e.Key == Key.F2)
        {
            SelectAll();
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Down)
        {
            // An already open drop-down leaves Down unhandled, so the key still reaches the
            // editor.
            if (!IsDropDownOpen)
            {
                IsDropDownOpen = true;
                e.Handled = true;
            }
        }
        else
        {
            // Every key other than F2 and Down, Escape included, goes through the same check the
            // BaseWindow registration uses.
            PreviewEscapeKeyHandler(sender, e);
        }
    }

    private void PreviewEscapeKeyHandler(object sender, KeyEventArgs e)
    {
        // Escape is marked handled only when it actually closed the drop-down. With the drop-down
        // closed, it keeps propagating.
        if (e.Key == Key.Escape & IsDropDownOpen)
        {
            IsDropDownOpen = false;
            e.Handled = true;
        }
    }

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
        this.EmulateTabOnEnterIfConfigured(e);
    }

    private void GotFocusHandler(object sender, RoutedEventArgs e)
    {
        // Typing right after focusing replaces the whole date instead of inserting into it.
        SelectAll();
    }
}
