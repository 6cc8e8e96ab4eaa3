using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Split dialog of a delivery note: supplier and value of each part.
    /// </summary>
    public partial class BelegAufteilenView : BaseUserControl
    {
        public BelegAufteilenView()
        {
            InitializeComponent();
        }
    }
}
