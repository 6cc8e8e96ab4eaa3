using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Return dialog of a recall: quantity and supplier.
    /// </summary>
    public partial class RetoureView : BaseUserControl
    {
        public RetoureView()
        {
            InitializeComponent();
        }
    }
}
