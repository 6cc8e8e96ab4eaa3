using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using QUAVABEX.UI.Controls;
using QUAVABEX.UI.Controls.InputFields;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Popup of the document button: load a document from a file, or scan it normally, dark or
    /// light. It is open while the view model's IsDocumentScanPopupOpen is set and runs the view
    /// model's document commands.
    /// </summary>
    public class DocumentPopup : NonTopmostPopup
    {
        public DocumentPopup()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
            SetBinding(IsOpenProperty, new Binding("IsDocumentScanPopupOpen") { Mode = BindingMode.TwoWay });

            var panel = new StackPanel();
            panel.Children.Add(CreateButton("Aus Datei laden", "DocumentLoadCommand"));
            panel.Children.Add(CreateButton("Scannen", "DocumentScanCommand"));
            panel.Children.Add(CreateButton("Scannen (dunkel)", "DocumentScanDarkCommand"));
            panel.Children.Add(CreateButton("Scannen (hell)", "DocumentScanLightCommand"));
            Child = new Border { Child = panel, Background = System.Windows.SystemColors.ControlBrush };
        }

        private static Button CreateButton(string text, string commandPath)
        {
            var button = new Button { Content = text };
            button.SetBinding(ButtonBase.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
