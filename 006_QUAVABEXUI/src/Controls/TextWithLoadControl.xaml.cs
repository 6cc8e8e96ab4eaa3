using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUAVABEX.UI.Controls;

/// <summary>
/// Interaction logic for TextWithLoadControl.xaml
/// </summary>
public partial class TextWithLoadControl
{
    /// <summary>
    /// The label text property, utilized by xaml.
    /// </summary>
    public static readonly DependencyProperty LabelTextProperty =
        DependencyProperty.Register(nameof(LabelText), typeof(string), typeof(TextWithLoadControl),
            new PropertyMetadata("[Text]"));

    /// <summary>
    /// The tool tip text property, utilized by xaml.
    /// </summary>
    public static readonly DependencyProperty ToolTipTextProperty =
        DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TextWithLoadControl),
            new PropertyMetadata(""));

    /// <summary>
    /// Initializes a new instance of the <see cref="TextWithLoadControl" /> class.
    /// </summary>
    public TextWithLoadControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the label text, utilized by xaml.
    /// </summary>
    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);

        set => SetValue(LabelTextProperty, value);
    }

    /// <summary>
    /// Gets or sets the tool tip text, utilized by xaml.
    /// </summary>
    public string ToolTipText
    {
        get => (string)GetValue(ToolTipTextProperty);

        set => SetValue(ToolTipTextProperty, value);
    }

    /// <summary>
    /// Mouse down delegate event, raised when the left mouse button is pressed on the control.
    /// </summary>
    public new event MouseButtonEventHandler? MouseDown;

    /// <summary>
    /// The panel's Transparent background lets its whole area take the press, not only the text.
    /// Only the left button is forwarded.
    /// </summary>
    private void Stp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The original args are passed on, so a handler that sets Handled also stops the routed
        // event. The sender is this control rather than the panel. Handlers on the inherited
        // UIElement.MouseDown belong to a separate event and are not raised here.
        MouseDown?.Invoke(this, e);
    }
}

/// <summary>
/// Event data carrying a text value entered by the user.
/// </summary>
public class TextExecuteEventArgs
{
    /// <summary>
    /// Gets the new value, that was set by the user.
    /// </summary>
    /// <value>
    /// The new value.
    /// </value>
    public string NewValue { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether return was pressed.
    /// </summary>
    /// <value>
    /// <c>true</c> if the user pressed return; otherwise, <c>false</c>.
    /// </value>
    public bool Return { get; internal set; }
}
