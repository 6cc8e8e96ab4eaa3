/*
 * Code-behind of the export dialog view that only loads its XAML; its behaviour lives in the view
 * model.
 */
using System.Windows.Controls;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    /// <summary>
    /// Interaktionslogik für DokumentExportView.xaml
    /// </summary>
    public partial class DokumentExportView : BaseUserControl {
        public DokumentExportView() {
            InitializeComponent();
        }
    }
}
