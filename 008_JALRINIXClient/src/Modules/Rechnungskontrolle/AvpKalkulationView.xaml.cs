using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Dialog of the retail price (AVP) calculation of an import: quantity, net price, import
    /// service and the foreign and domestic VAT give the prices and their difference.
    /// </summary>
    public partial class AvpKalkulationView : BaseUserControl
    {
        public AvpKalkulationView()
        {
            InitializeComponent();
        }
    }
}
