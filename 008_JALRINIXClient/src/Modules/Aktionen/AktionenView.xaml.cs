/*
 * Code-behind whose constructor only loads the components defined in AktionenView.xaml.
 */
using System.Windows;
using System.Windows.Controls;
using QUAVABEX.UI.Base.Views;
using JALRINIX.Common.Model;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Interaction logic for AktionenView.xaml
    /// </summary>
    public partial class AktionenView
    {
        public AktionenView()
        {
            InitializeComponent();
        }
    }
}
