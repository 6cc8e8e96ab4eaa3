using QUAVABEX.UI.Controls.InputFields;
using Infragistics.Controls.Editors;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interactivity;

namespace JALRINIX.Client.Behaviors
{
    /// <summary>
    /// Setzt den Fokus auf das Element
    /// </summary>
    public class InitialFocusBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is deferred to Loaded priority so it is set after layout has finished.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                new System.Action(async () =>
                {

                    AssociatedObject.Focus();

                    if (AssociatedObject is IntegerField f)
                    {
                        // Im IntegerField wird der Cursor an den Anfang gesetzt. Dies spiegelt meist nicht
                        // den Erwartungshaltung des Bedieners wieder, daher wird dieser am Ende gesetzt.
                        await Task.Delay(50);
                        // Focus is set again after the 50 ms wait. Because the await resumes on
                        // the dispatcher thread, this still runs on the UI thread.
                        AssociatedObject.Focus();

                        if (f.FindName("XamNumericInput") is XamNumericInput amnipulator)
                        {
                            // Setting SelectionStart to TextLength puts the caret after the last
                            // character, so "123" gives 3.
                            amnipulator.SelectionStart = amnipulator.TextLength;
                        }
                    }

                }));
        }
    }
}
