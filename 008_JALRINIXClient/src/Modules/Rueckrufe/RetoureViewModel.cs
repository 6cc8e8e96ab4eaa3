using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Modules.Rueckrufe
{
    /// <summary>
    /// Return dialog of a recall: quantity and the supplier it goes back to.
    /// </summary>
    public class RetoureViewModel : NotificationDialogViewModel<RetoureNotification>
    {
    }
}
