using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Services;
using JALRINIX.Services;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Document dialog: number, date, remark, quantity and value of the document; OK creates it
    /// with the document of its folder's kind (and the selected scan), or stores the changes of an
    /// existing one.
    /// </summary>
    public class BelegViewModel : NotificationDialogViewModel<BelegNotification>
    {
        private readonly IBelegService _belegService;

        public BelegViewModel(IBelegService belegService)
        {
            _belegService = belegService;
        }

        protected override void OnConfirmed()
        {
            var beleg = Data.Beleg;
            var files = Data.SelectedDocument is DocumentAttached d ? new List<DocumentAttached> { d } : null;
            if (beleg.Id != 0)
                _belegService.UpdateBelegAndRekoBeleg(beleg);
            else if (beleg.ArchiveNode?.Typ == ArchiveNodeTyp.SammelLieferschein)
                _belegService.CreateBelegAndSammelLieferschein(beleg, files);
            else if (beleg.ArchiveNode?.Typ == ArchiveNodeTyp.Rechnung)
                _belegService.CreateBelegAndRechnung(beleg, files);
            else if (beleg.ArchiveNode?.Typ == ArchiveNodeTyp.Gutschrift)
                _belegService.CreateBelegAndGutschrift(beleg, files);
            else if (beleg.ArchiveNode?.Typ == ArchiveNodeTyp.Lastschrift)
                _belegService.CreateBelegAndLastschrift(beleg, files);
            else
                _belegService.CreateBelegAndLieferschein(beleg, files);
        }
    }
}
