/*
 * Prism Confirmation that also carries an ArchiveNodePoco as RekoLieferant.
 */
using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class RechnungskontrolleNotification : Confirmation
    {
        public ArchiveNodePoco RekoLieferant { get; set; }
    }
}
