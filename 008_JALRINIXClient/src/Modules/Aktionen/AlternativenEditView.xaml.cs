/*
 * Code-behind for the alternative edit dialog; when the Gruppe element gains focus, focus is
 * passed straight on to the PznArtikel input.
 */
using System.Windows;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AlternativenEditView.xaml
    /// </summary>
    public partial class AlternativenEditView
    {
        public AlternativenEditView()
        {
            InitializeComponent();
        }

        private void Gruppe_OnGotFocus(object sender, RoutedEventArgs e)
        {
            PznArtikel.Focus();
        }
    }

}
