using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Ribbon strip of the Rechnungskontrolle tabs: the document-chain button (btnBelegkette,
    /// bound to the tab's ShowBelegketteMenuCommand and checked while a chain is active), then the
    /// tab's own elements. Dialogs that open above the document find it in the main window and
    /// stretch down to its top edge.
    /// </summary>
    public class RibbonBase : DockPanel
    {
        public static readonly DependencyProperty BezeichnungProperty = DependencyProperty.Register(nameof(Bezeichnung), typeof(string), typeof(RibbonBase), new PropertyMetadata(""));

        public readonly ToggleButton btnBelegkette;

        public RibbonBase()
        {
            LastChildFill = false;
            btnBelegkette = new ToggleButton { Content = "Belegkette" };
            btnBelegkette.SetBinding(ButtonBase.CommandProperty, new Binding("ShowBelegketteMenuCommand"));
            btnBelegkette.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsBelegketteActive") { Mode = BindingMode.OneWay });
            SetDock(btnBelegkette, Dock.Left);
            Children.Add(btnBelegkette);
        }

        public string Bezeichnung
        {
            get => (string)GetValue(BezeichnungProperty);
            set => SetValue(BezeichnungProperty, value);
        }
    }
}
