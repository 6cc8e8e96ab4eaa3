using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Print options of the recall check list.
    /// </summary>
    public partial class RueckrufePrintOptionsView : BaseUserControl
    {
        public RueckrufePrintOptionsView()
        {
            InitializeComponent();
        }
    }
}
