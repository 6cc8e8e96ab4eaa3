using Prism.Interactivity.InteractionRequest;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Dialog that shows and edits the fields of its notification (Data): OK stores what the
    /// dialog does (OnConfirmed) and closes confirmed, Abbrechen closes unconfirmed.
    /// </summary>
    public abstract class NotificationDialogViewModel<TNotification> : SelectWindowViewModel<TNotification>
        where TNotification : Confirmation
    {
        public TNotification Data => NotificationTyped;

        protected override void OnConfirmed()
        {
        }
    }
}
