/*
 * Carries data between a caller and the move-to-supplier dialog. The caller fills Typ,
 * ZuVerschieben, ArchiveNodeTyp and QuellLieferant. The dialog's view model writes back
 * ZielLieferant and, when it applies, the two default-supplier fields.
 */
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;

namespace JALRINIX.Client.Modules.Rechnungskontrolle {
    public class VerschiebenZuLieferantNotification : Confirmation {
        public VerschiebenZuLieferantTyp Typ { get; set; }

        public ICollection<IFreigabeVM> ZuVerschieben { get; set; }
        public ArchiveNodeTyp ArchiveNodeTyp { get; set; }
        public ArchiveNodePoco QuellLieferant { get; set; }
        public ArchiveNodePoco ZielLieferant { get; set; }
        public bool SetDefaultLieferant { get; set; }

        public string DefaultLieferantNewName { get; set; }
    }
}
