/*
 * Binds the second type argument of WindowViewModel to object, so subclasses only supply the
 * notification type.
 */
using System.Linq.Expressions;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;

namespace QUAVABEX.UI.Base.ViewModels
{
    public abstract class WindowViewModel<TNotification> : WindowViewModel<TNotification, object>
        where TNotification : Confirmation
    { }
}
