/*
 * Extension methods that let any IWindowViewModel show a message box through its MessageBoxRequest
 * and run work on the thread of its CurrentDispatcher. ShowMessageBox waits for the raised request
 * to finish and returns the button the user chose.
 */
using QUAVABEX.UI.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace QUAVABEX.UI.Base.ViewModels
{
    public static class WindowViewModelExtensions
    {
        #region MessageBox

        /// <summary>
        /// Anzeigen einer ModalView
        /// </summary>
        public static async Task<MessageBoxButton> ShowMessageBox(this IWindowViewModel vm, string content, MessageType messageType = MessageType.Info,
            string title = null, System.Collections.Generic.List<MessageBoxButton> buttons = null, 
            MessageBoxButton defaultButton = null, MessageBoxButton cancelButton = null, MessageTextFormat format = MessageTextFormat.Plain, 
            MessageBoxStyle style = MessageBoxStyle.Default, Orientation buttonPanelOrientation = Orientation.Horizontal,
            double maxButtonWidth = double.PositiveInfinity, bool disableEnter = false, MessageBoxButton defaultDialogResult = null)
        {
            // defaultButton takes precedence, and defaultDialogResult is used only when
            // defaultButton is null.
            var notification = new MessageBoxNotification(content, messageType, title, buttons, defaultButton ?? defaultDialogResult, cancelButton, format, style, buttonPanelOrientation, maxButtonWidth, disableEnter);

            var result = await vm.MessageBoxRequest.Raise(notification);

            // The completed notification carries the pressed button in Result.
            return result.Result;

        }
        #endregion

        #region Thread
        /// <summary>
        /// Ausführung eines Threads auf dem UIThread
        /// </summary>
        public static async Task RunOnGuiThreadAsync(this IWindowViewModel vm, Func<Task> action)
        {
            // The returned task completes when the async lambda itself has finished on the UI thread.
            await vm.CurrentDispatcher.InvokeAsync((Func<Task>)(async () => await action())).Task.Unwrap();
        }

        /// <summary>
        /// Ausführung eines Threads auf dem UIThread
        /// </summary>
        public static void RunOnGuiThread(this IWindowViewModel vm, Action action)
        {
            // Dispatcher.Invoke runs the action synchronously, so the caller blocks until the
            // action finishes on the UI thread, and exceptions from the action are rethrown to the
            // caller.
            vm.CurrentDispatcher.Invoke(action);
        }
        #endregion

    }
}
