using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Evidence dialog: kind, quantity, amount, due date and remark.
    /// </summary>
    public partial class EvidenzErstellenView : BaseUserControl
    {
        public EvidenzErstellenView()
        {
            InitializeComponent();
        }
    }
}
