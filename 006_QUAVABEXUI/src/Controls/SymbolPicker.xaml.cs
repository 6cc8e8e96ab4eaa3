using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QUAVABEX.UI.Controls.Dialogs;
using Microsoft.Extensions.Logging;
using MessageBox = QUAVABEX.UI.Controls.Dialogs.MessageBox;

namespace QUAVABEX.UI.Controls;

/// <summary>
/// Interaction logic for SymbolPicker.xaml
/// </summary>
public partial class SymbolPicker
{
    /// <summary>
    /// The is open dependency property.
    /// </summary>
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(SymbolPicker),
            new UIPropertyMetadata(false));

    /// <summary>
    /// The standard symbols dependency property.
    /// </summary>
    public static readonly DependencyProperty StandardSymbolsProperty =
        DependencyProperty.Register(nameof(StandardSymbols), typeof(ObservableCollection<Run>), typeof(SymbolPicker),
            new UIPropertyMetadata(CreateStandardSymbols()));

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolPicker"/> class.
    /// </summary>
    public SymbolPicker()
    {
        InitializeComponent();
        // Assigned only here, so a StandardSymbols value set after construction, including one set
        // from XAML, never reaches the list.
        ListStandardSymbols.ItemsSource = StandardSymbols;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is open.
    /// </summary>
    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);

        set => SetValue(IsOpenProperty, value);
    }

    /// <summary>
    /// Gets or sets the standard symbols.
    /// </summary>
    public ObservableCollection<Run> StandardSymbols
    {
        get => (ObservableCollection<Run>)GetValue(StandardSymbolsProperty);

        set => SetValue(StandardSymbolsProperty, value);
    }

    // ListBox focus
    private void Popup_Opened(object sender, EventArgs e)
    {
        FocusOnListBoxItem(ListStandardSymbols);
    }

    /// <summary>
    /// ContainerFromItem returns null while containers are not yet generated or nothing is
    /// selected. In that case the first item is tried, and if it has no container either, nothing
    /// gets focus.
    /// </summary>
    private void FocusOnListBoxItem(ListBox listBox)
    {
        // Try to focus selected item
        var itemToFocus = (ListBoxItem?)listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem);

        // If no item is selected, try to focus the first item
        if (itemToFocus == null && listBox.Items.Count > 0)
        {
            itemToFocus = (ListBoxItem?)listBox.ItemContainerGenerator.ContainerFromItem(listBox.Items[0]);
        }

        // Set focus to the item
        itemToFocus?.Focus();
    }

    /// <summary>
    /// Closes the symbol picker.
    /// </summary>
    /// <param name="isFocusOnSymbolPicker">if set to true focus is on symbol picker.</param>
    private void CloseSymbolPicker(bool isFocusOnSymbolPicker)
    {
        if (IsOpen)
        {
            // IsOpen is bound two-way to the popup, so clearing it closes the popup.
            IsOpen = false;
        }

        ReleaseMouseCapture();

        if (isFocusOnSymbolPicker && SymbolPickerToggleButton != null)
        {
            SymbolPickerToggleButton.Focus();
        }
    }

    /// <summary>
    /// Runs are used rather than strings so an entry can carry its own font; the last entry only
    /// looks as intended in Wingdings. This is called once, at registration, so every picker
    /// without its own StandardSymbols shares this one collection.
    /// </summary>
    private static ObservableCollection<Run> CreateStandardSymbols()
    {
        return
        [
            new("€"),
            new("£"),
            new("¥"),
            new("©"),
            new("®"),
            new("™"),
            new("±"),
            new("≠"),
            new("≤"),
            new("≥"),
            new("÷"),
            new("×"),
            new("∞"),
            new("µ"),
            new("α"),
            new("β"),
            new("π"),
            new("Ω"),
            new("∑"),
            new("J") { FontFamily = new System.Windows.Media.FontFamily("Wingdings")} // Smiley
        ];
    }

    // Symbol Picker Properties
    // Opend/Closed
    private void SymbolPickerToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Sets the popup directly, and the two-way binding copies the state back into IsOpen.
        // Because StaysOpen is false, a click outside closes it again.
        if (SymbolPickerToggleButton.IsEnabled)
        {
            SymbolPickerPopup.IsOpen = true;
        }
        else
        {
            SymbolPickerPopup.IsOpen = false;
        }
    }

    // SymbolPicker-Values
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var contentRun = (sender as Button)!.Content as Run;
        // No previous pick is kept, so subscribers always get a null OldValue.
        Run? oldValue  = null;
        var newValue   = contentRun;
        RoutedPropertyChangedEventArgs<Run> eventArg =
            new(oldValue!, newValue!)
            {
                RoutedEvent = SelectedSymbolChangedEvent
            };
        // Bubbles up from this control, and handlers run before the popup closes.
        RaiseEvent(eventArg);
        // False leaves focus where it is instead of moving it to the toggle button.
        CloseSymbolPicker(false);
    }

    /// <summary>
    /// Selected symbol changed event handler
    /// </summary>
    public event RoutedPropertyChangedEventHandler<Run> SelectedSymbolChanged
    {
        add => AddHandler(SelectedSymbolChangedEvent, value);

        remove => RemoveHandler(SelectedSymbolChangedEvent, value);
    }

    /// <summary>
    /// The selected symbol changed event.
    /// </summary>
    public static readonly RoutedEvent SelectedSymbolChangedEvent = EventManager.RegisterRoutedEvent
        (nameof(SelectedSymbolChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Run>),
            typeof(SymbolPicker));

    /// <summary>
    /// Additional Symbols
    /// </summary>
    private void WeitereSymbole_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A failure to start, such as the program not being found, is caught below. The user
            // sees a message and the error is logged.
            Process.Start("charmap.exe"); // System Zeichentabelle
        }
        catch (Exception ex)
        {
            MessageBox.Show(Window.GetWindow(this), "Die Zeichentabelle konnte nicht gestartet werden!",
                MessageType.Error);

            BDSUILog.Logger.LogError(ex, "Die Zeichentabelle konnte nicht gestartet werden!");
        }
    }
}
