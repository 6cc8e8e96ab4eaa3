using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.StartPage
{
    /// <summary>
    /// Agenda entry dialog: task, due date and remark.
    /// </summary>
    public partial class AgendaView : BaseUserControl
    {
        public AgendaView()
        {
            InitializeComponent();
        }
    }
}
