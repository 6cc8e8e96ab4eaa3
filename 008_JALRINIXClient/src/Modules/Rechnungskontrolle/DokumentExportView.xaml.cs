using System.Windows.Controls;
using QUAVABEX.UI;
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Infragistics;
using QUAVABEX.UI.Base.Infragistics.ioc;
using QUAVABEX.UI.Base.Views;
using QUAVABEX.UI.Extensions;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    /// <summary>
    /// Interaktionslogik für DokumentExportView.xaml
    /// </summary>
    public partial class DokumentExportView : BaseUserControl {
        /// <summary>
        /// Layout only; the date range and path bind to DokumentExportViewModel.
        /// </summary>
        public DokumentExportView() {
            InitializeComponent();
        }
    }
}
