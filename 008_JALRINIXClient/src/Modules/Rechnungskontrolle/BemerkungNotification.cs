using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Remark dialog: the user's remark to edit (Bemerkung, handed back when confirmed) beside the
    /// system's remark, which is only shown. IsReadonly shows both without editing.
    /// </summary>
    public class BemerkungNotification : Confirmation
    {
        public string Bemerkung { get; set; }
        public string Systembemerkung { get; set; }
        public bool IsReadonly { get; set; }
    }
}
