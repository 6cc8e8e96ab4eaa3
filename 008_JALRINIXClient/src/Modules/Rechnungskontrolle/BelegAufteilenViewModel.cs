using System.Collections.Generic;
using System.Linq;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Services;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Split dialog of a delivery note: target supplier and value of each part; OK splits the
    /// note into the parts that have either, and removes the stored parts left empty.
    /// </summary>
    public class BelegAufteilenViewModel : NotificationDialogViewModel<BelegAufteilenNotification>
    {
        private readonly IAlphascheinService _alphascheinService;
        private readonly IEinstellungenService _einstellungenService;
        private ArchiveTreeModel _treeModel;

        public BelegAufteilenViewModel(IAlphascheinService alphascheinService, IEinstellungenService einstellungenService)
        {
            _alphascheinService = alphascheinService;
            _einstellungenService = einstellungenService;
        }

        public List<ArchiveNodeVM> Lieferanten { get; private set; }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            _treeModel = _einstellungenService.GetArchiveTreeModel();
            Lieferanten = _treeModel.AllNodes.Where(n => n.Typ == ArchiveNodeTyp.RekoLieferantNode).Select(n => new ArchiveNodeVM(n)).ToList();
        }

        protected override void OnConfirmed()
        {
            _alphascheinService.ProcessLieferscheinSplit(Data.Quelle.Poco,
                Data.Teile.Where(t => t.IstAktiv).Select(t => t.GetZielPoco()).ToList(),
                Data.Teile.Where(t => !t.IstAktiv && t.Ziel.Poco.Id != 0).Select(t => t.Ziel.Poco).ToList(),
                Data.LoggedInUser, _treeModel);
        }
    }
}
