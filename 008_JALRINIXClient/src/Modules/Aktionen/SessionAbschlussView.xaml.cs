/*
 * Code-behind for the session-closing dialog view; its only job is to load the content defined in
 * XAML through InitializeComponent.
 */
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Base.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for SessionAbschlussView.xaml
    /// </summary>
    public partial class SessionAbschlussView : BaseUserControl
    {
        public SessionAbschlussView() : base()
        {
            InitializeComponent();
        }
    }

}
