using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic für FavoritenListView.xaml
    /// </summary>
    public partial class FavoritenListView : BaseUserControl
    {
        /// <summary>
        /// Plain view; its behaviour lives in the bound view model and in BaseUserControl.
        /// </summary>
        public FavoritenListView()
        {
            InitializeComponent();
        }
    }
}
