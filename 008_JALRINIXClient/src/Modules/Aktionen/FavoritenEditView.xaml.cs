using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Dialog for a favourite of the promotions screen: its name and, per tab, the search text,
    /// quick filter and sort order.
    /// </summary>
    public partial class FavoritenEditView : BaseUserControl
    {
        public FavoritenEditView()
        {
            InitializeComponent();
        }
    }
}
