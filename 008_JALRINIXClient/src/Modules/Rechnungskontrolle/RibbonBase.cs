using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Ribbon strip of the Rechnungskontrolle tabs: the document-chain button (btnBelegkette,
    /// bound to the tab's ShowBelegketteMenuCommand and checked while a chain is active), the
    /// document button with its load/scan popup (DocumentPopupCommand), the bulk-approval toggle
    /// (checked while it is on), the commands every document tab offers (the ones on a position act on the active position),
    /// then the tab's own elements. Dialogs that open above the document find it in the main window and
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
            var btnDokumente = new ToggleButton { Content = "Dokumente" };
            btnDokumente.SetBinding(ButtonBase.CommandProperty, new Binding("DocumentPopupCommand"));
            btnDokumente.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsDocumentScanPopupOpen") { Mode = BindingMode.OneWay });
            SetDock(btnDokumente, Dock.Left);
            Children.Add(btnDokumente);
            Children.Add(new JALRINIX.Client.Controls.DocumentPopup { PlacementTarget = btnDokumente });
            var btnSammelfreigabe = new ToggleButton { Content = "Sammelfreigabe" };
            btnSammelfreigabe.SetBinding(ButtonBase.CommandProperty, new Binding("ToggleSammelfreigabeModusCommand"));
            btnSammelfreigabe.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSammelfreigabeActive") { Mode = BindingMode.OneWay });
            btnSammelfreigabe.SetBinding(ToolTipProperty, new Binding("SammelfreigabeButtonTooltip"));
            SetDock(btnSammelfreigabe, Dock.Left);
            Children.Add(btnSammelfreigabe);
            foreach (var (text, command, parameter) in new[] {
                ("Freigabe", "FreigabeCommand", null), ("Freigabe aufheben", "FreigabeAufhebenCommand", null),
                ("Freigabe umschalten", "FreigabeOrAufhebenCommand", null), ("Bemerkung", "BemerkungCommand", null),
                ("Belegkette starten", "StarteBelegketteCommand", null), ("Zum Vorgänger", "StarteBelegketteCommand", "ZuVorgaenger"),
                ("Zu erledigt", "StarteBelegketteCommand", "ZuErledigt"), ("Beleg bearbeiten", "BelegBearbeitenCommand", null),
                ("Beleg löschen", "BelegLoeschenCommand", null), ("Wareneingang aufteilen", "BelegAufteilenCommandWarenEingang", null),
                ("Abrechnung aufteilen", "BelegAufteilenCommandAbrechnung", null), ("Beleg zu Lieferant", "BelegVerschiebenZuLieferantCommand", null),
                ("Wareneingang verschieben", "WareneingangVerschiebenCommand", null), ("Wareneingang zu Lieferant", "WareneingangVerschiebenZuLieferantCommand", null),
                ("Evidenz", "CreateEvidenzCommand", null), ("Evidenz zur Position", "CreateEvidenzForPosCommand", "."),
                ("Evidenz streichen", "EvidenzStreichenCommand", null), ("Position streichen", "EvidenzStreichenForPosCommand", "."),
                ("Lieferanten anlegen", "CreateLieferantenCommand", null), ("Dokumente exportieren", "DokumentExportCommand", null), ("Lineal", "ShowDocumentRulerCommand", null) })
            {
                var button = new Button { Content = text, CommandParameter = parameter };
                button.SetBinding(ButtonBase.CommandProperty, new Binding(command));
                if (parameter == ".")
                    button.SetBinding(ButtonBase.CommandParameterProperty, new Binding("ActivePosition"));
                SetDock(button, Dock.Left);
                Children.Add(button);
            }
        }

        public string Bezeichnung
        {
            get => (string)GetValue(BezeichnungProperty);
            set => SetValue(BezeichnungProperty, value);
        }
    }
}
