using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Start page in the main region: module buttons, the agenda and its commands. The module
    /// buttons open their screens in the main region, the settings as a dialog.
    /// </summary>
    public partial class StartPageView : BaseUserControl
    {
        public StartPageView()
        {
            InitializeComponent();
        }
    }
}
