using System.Windows;
using System.Windows.Input;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Attached property holder that carries a command onto InputBinding objects, such as a
    /// MouseBinding, where the command can then be supplied through data binding.
    /// </summary>
    public class AttachedMouseBinding
    {
        /// <summary>
        /// Provides an attachable command for InputBinding objects.
        /// The only reason to attach a command like this is to be able to
        /// data-bind to it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(AttachedMouseBinding),
            new FrameworkPropertyMetadata(CommandChanged));

        /// <summary>
        /// Gets the ICommand set as the AttachedMouseBinding.Command on the target object.
        /// </summary>
        public static ICommand GetCommand(DependencyObject obj) { return (ICommand)obj.GetValue(CommandProperty); }
        /// <summary>
        /// Sets the ICommand to be set as the InputBinding.Command on the target object.
        /// </summary>
        public static void SetCommand(DependencyObject obj, ICommand value) { obj.SetValue(CommandProperty, value); }

        /// <summary>
        /// Implements the property change events on the attached property
        /// to find and set the command on intended InputBinding objects.
        /// </summary>
        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InputBinding ib = d as InputBinding;
            ICommand command = e.NewValue as ICommand;

            // Targets other than an InputBinding are ignored. A null or non-ICommand value clears
            // the binding's command, because the "as" cast yields null.
            if (ib != null)
            {
                ib.Command = command;
            }
        }
    }
}
