/*
 * Code-behind for the Aktionen settings view; the constructor only builds the XAML-defined
 * component tree through InitializeComponent.
 */
using System.Windows.Controls;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for EinstellungenAktionenView.xaml
    /// </summary>
    public partial class EinstellungenAktionenView : BaseUserControl
    {
        public EinstellungenAktionenView()
        {
            this.InitializeComponent();
        }
    }
}
