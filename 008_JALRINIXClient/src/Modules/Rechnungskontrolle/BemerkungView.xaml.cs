using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Remark dialog: the remark and the system remark of the notification.
    /// </summary>
    public partial class BemerkungView : BaseUserControl
    {
        public BemerkungView()
        {
            InitializeComponent();
        }
    }
}
