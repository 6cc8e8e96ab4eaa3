/*
 * Makes the drag indicator copy of a field label three-quarters opaque once it loads; ordinary
 * labels keep their opacity.
 */
using JALRINIX.Client.Modules;
using Infragistics.Windows.DataPresenter;
using Microsoft.Extensions.Logging;
using System.Windows;



namespace JALRINIX.Client.Resources
{
    public partial class HDDataGridStyles
    {
        private void OnLabelLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is LabelPresenter lp && lp.IsDragIndicator)
            {
                lp.Opacity = 0.75;
            }
        }
    }
}
