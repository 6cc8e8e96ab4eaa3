using QUAVABEX.UI.Base.Views;
namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AktionsInfoView.xaml
    /// </summary>
    public partial class AktionsInfoView
    {
        /// <summary>
        /// Creates the view for the offer information.
        /// </summary>
        public AktionsInfoView()
        {
            InitializeComponent();
        }
    }
}
