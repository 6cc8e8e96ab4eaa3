using JALRINIX.Client.Modules.Common;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Remark dialog: the remark (read-only when the notification says so) and the system remark.
    /// </summary>
    public class BemerkungViewModel : NotificationDialogViewModel<BemerkungNotification>
    {
    }
}
