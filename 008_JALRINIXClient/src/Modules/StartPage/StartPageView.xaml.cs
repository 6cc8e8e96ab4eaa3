using System.Linq;
using System.Windows.Controls;
using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Start page in the main region: module buttons, the agenda and its commands. The module
    /// buttons open their screens in the main region, the settings and the user administration through the main menu.
    /// </summary>
    public partial class StartPageView : BaseUserControl
    {
        public StartPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list's selection is the agenda's SelectedPositionen (a ListView cannot bind it).
        /// </summary>
        private void AgendaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is StartPageViewModel vm)
                vm.SelectedPositionen = AgendaList.SelectedItems.Cast<object>().ToArray();
        }
    }
}
