/*
 * Code-behind for KonditionenView. A double left-click on an element whose DataContext is a
 * StaffelDispVM runs the view model's BerechnenDoubleClickCommand with that entry.
 * SetGridHeightAuto sizes the first row of ZeilenGrid to its content.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using QUAVABEX.UI.Base.Views;

using JALRINIX.Client.Modules.Common;

using Unity;

namespace JALRINIX.Client.Modules.Aktionen
{
    public partial class KonditionenView : BaseUserControl
    {
        public KonditionenView(IUnityContainer unity)
        {
            InitializeComponent();
        }

        #region Mouse-Events

        void Staffel_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount 2 keeps only double clicks. Single clicks, senders with another
            // DataContext and a ViewModel that is not a KonditionenViewModel do nothing.
            if (e.ClickCount == 2)
            {
                var element = sender as FrameworkElement;

                if (element != null)
                {
                    var staffel = element.DataContext as KonditionenViewModel.StaffelDispVM;

                    if (staffel != null)
                        (ViewModel as KonditionenViewModel)?.BerechnenDoubleClickCommand.Execute(staffel);
                }
            }
        }
        #endregion

        /// <summary>
        /// Höhe muss auf auto gesetzt sein, damit die Zeilen sichtbar sind
        /// </summary>
        public void SetGridHeightAuto()
        {
            ZeilenGrid.RowDefinitions[0].Height = GridLength.Auto;
        }
    }
}
