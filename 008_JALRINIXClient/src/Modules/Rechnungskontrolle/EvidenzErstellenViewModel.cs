using System;
using System.Collections.Generic;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Evidence dialog: creates an evidence for the position, delivery note, daily note or credit
    /// of the notification (or edits the free evidence it carries) with kind, quantity, amount,
    /// due date and remark; OK stores it and hands back the evidence and the agenda entries made.
    /// </summary>
    public class EvidenzErstellenViewModel : NotificationDialogViewModel<EvidenzNotification>
    {
        private readonly IEvidenzService _evidenzService;
        private readonly ILoginService _loginService;

        public EvidenzErstellenViewModel(IEvidenzService evidenzService, ILoginService loginService)
        {
            _evidenzService = evidenzService;
            _loginService = loginService;
        }

        public IEnumerable<EvidenzArt> Arten { get; } = new[] { EvidenzArt.Nachlieferung, EvidenzArt.Gutschrift, EvidenzArt.Retoure, EvidenzArt.Lastschrift };

        public EvidenzArt Art { get; set; } = EvidenzArt.Nachlieferung;

        public decimal? Menge { get; set; }

        public decimal? Betrag { get; set; }

        public DateTime? Termin { get; set; }

        public string Bemerkung { get; set; }

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            if (Data.FreieEvidenz?.Poco is EvidenzPoco e)
                (Art, Menge, Betrag, Termin, Bemerkung) = (e.Art, e.Menge, e.Betrag, e.Termin, e.Bemerkung);
        }

        protected override void OnConfirmed()
        {
            var evidenz = Data.FreieEvidenz?.Poco ?? new EvidenzPoco
            {
                Datum = DateTime.Now,
                AngelegtVon = _loginService.LoggedInUser,
                RekoLieferant = Data.RekoLieferant,
                ZuPosition = Data.Position?.Poco,
                ZuAlphaschein = Data.Alphaschein?.Poco,
                ZuTageslieferschein = Data.Tageslieferschein?.Poco,
                ZuGutschrift = Data.Gutschrift?.Poco,
            };
            (evidenz.Art, evidenz.Menge, evidenz.Betrag, evidenz.Termin, evidenz.Bemerkung) = (Art, Menge, Betrag, Termin, Bemerkung);
            Data.AgendaErstellt = _evidenzService.CreateUpdateDeleteEvidenz(evidenz);
            Data.EvidenzErstellt = evidenz;
        }
    }
}
