using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Document dialog: number, date, remark, quantity and value.
    /// </summary>
    public partial class BelegView : BaseUserControl
    {
        public BelegView()
        {
            InitializeComponent();
        }
    }
}
