using System;
using System.Threading.Tasks;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using Microsoft.Extensions.Logging;
using Prism.Interactivity.InteractionRequest;
using JALRINIX.Common.Services.Exceptions;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// Extension methods : ViewModel
    /// </summary>
    public static class ViewModelExtensions
    {
        /// <summary>
        /// Centralized handling of known HD error exceptions. Log actual exception and release the UI
        /// message about the error.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="ex">Exception to be processed</param>
        /// <param name="customCode">Option to handle actions after exception, provide code block</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static Task HandleUserFriendlyErrorException<TNotification, TRegionContext>(this WindowViewModel<TNotification, TRegionContext> vm, UserFriendlyErrorException ex, Action customCode)
            where TNotification : Confirmation
        {
            // Forwards with no title. The overload with an Action parameter is chosen when one is
            // passed positionally.
            return HandleUserFriendlyErrorException(vm, vm.Logger, ex, null, customCode);
        }

        /// <summary>
        /// Centralized handling of known HD error exceptions. Log actual exception and release the UI
        /// message about the error.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="ex">Exception to be processed</param>
        /// <param name="title">Title of MessagBox</param>
        /// <param name="customCode">Option to handle actions after exception, provide code block</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static Task HandleUserFriendlyErrorException<TNotification, TRegionContext>(this WindowViewModel<TNotification, TRegionContext> vm, UserFriendlyErrorException ex, string title = null, Action customCode = null)
            where TNotification : Confirmation
        {
            // Uses the view model's own logger instead of one passed in.
            return HandleUserFriendlyErrorException(vm, vm.Logger, ex, title, customCode);
        }

        /// <summary>
        /// Centralized handling of known HD error exceptions. Log actual exception and release the UI
        /// message about the error.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="logger">Instance of logger to log exceptions with</param>
        /// <param name="ex">Exception to be processed</param>
        /// <param name="customCode">Option to handle actions after exception, provide code block</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static Task HandleUserFriendlyErrorException(this IWindowViewModel vm, ILogger logger, UserFriendlyErrorException ex, Action customCode)
        {
            // Forwards with a null title, so the message box uses its default.
            return HandleUserFriendlyErrorException(vm, logger, ex, null, customCode);
        }

        /// <summary>
        /// Centralized handling of known HD error exceptions. Log actual exception and release the UI
        /// message about the error.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="logger">Instance of logger to log exceptions with</param>
        /// <param name="ex">Exception to be processed</param>
        /// <param name="title">Title of MessagBox</param>
        /// <param name="customCode">Option to handle actions after exception, provide code block</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static Task HandleUserFriendlyErrorException(this IWindowViewModel vm, ILogger logger, UserFriendlyErrorException ex, string title = null, Action customCode = null)
        {
            // The arguments are checked before anything is logged or shown; the view model itself
            // is not null-checked.
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (ex == null)
                throw new ArgumentNullException(nameof(ex));

            // Logging uses the exception's log level, while the icon below uses its separate user
            // level.
            logger.Log(ex.LogLevel, ex, ex.Message);

            // customCode runs before the message box is shown; if it throws, the box is not shown.
            if (customCode != null)
                customCode();

            MessageType iconType;
            // Error and Critical map to the error icon, Warning to the warning icon, and every
            // lower level, including None below Warning, maps to info.
            if (ex.UserLevel >= LogLevel.Error)
                iconType = MessageType.Error;
            else if (ex.UserLevel == LogLevel.Warning)
                iconType = MessageType.Warning;
            else
                iconType = MessageType.Info;

            // The returned task completes with the message box, so callers can await its
            // dismissal.
            return vm.ShowMessageBox(ex.UserFriendlyMessage, iconType, title);
        }
    }
}
