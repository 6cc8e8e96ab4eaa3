using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Document dialog for creating or editing a document (Beleg) with its archive node.
    /// CanEditBaseData and CanChangeType unlock the base data and the document type;
    /// SelectedDocument is the scan queue entry to attach. DocumentsChanged reports attachments
    /// changed in the dialog, which need a reload even when the dialog was cancelled.
    /// </summary>
    public class BelegNotification : Confirmation
    {
        public BelegPoco Beleg { get; set; }
        public object SelectedDocument { get; set; }
        public bool CanEditBaseData { get; set; } = true;
        public bool CanChangeType { get; set; } = true;
        public bool DocumentsChanged { get; set; }
    }
}
