using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AlternativenListView.xaml
    /// </summary>
    public partial class AlternativenListView
    {
        /// <summary>
        /// Layout only; the grid and buttons get their behaviour from the bound view model.
        /// </summary>
        public AlternativenListView()
        {
            InitializeComponent();
        }
    }
}
