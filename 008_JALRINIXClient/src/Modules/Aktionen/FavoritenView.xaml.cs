/*
 * Code-behind for the favourites view; its constructor only loads the XAML-defined content.
 */
using System.Windows;

using QUAVABEX.UI.Base.Views;

namespace JALRINIX.Client.Modules.Aktionen
{
    public partial class FavoritenView : BaseUserControl
    {
        private static bool _regionsRegistered = false;
        public FavoritenView()
        {
            InitializeComponent();
        }
    }
}
