using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// Strike dialog of an evidence (or of the evidences of a delivery note line): the documents
    /// matched against it, which can be removed, and the search for more, which closes the dialog
    /// with ShouldOpenSearch so the caller searches and opens it again. What is left over
    /// becomes the follow-up evidence; with nothing left the evidence is done (Fertig). Saving
    /// stores the matches and the follow-up evidence.
    /// </summary>
    public class EvidenzStreichenViewModel : EditReadonlyViewModel<EvidenzStreichenNotification>
    {
        private readonly IEvidenzService _evidenzService;
        private ObservableCollection<EvidenzMatchVM> _matches = new ObservableCollection<EvidenzMatchVM>();

        public EvidenzStreichenViewModel(IEvidenzService evidenzService)
        {
            _evidenzService = evidenzService;
            SuchenCommand = new AsyncDelegateCommand(ExecuteSuchen, () => IsEditable);
            EntfernenCommand = new AsyncDelegateCommand<EvidenzMatchVM>(ExecuteEntfernen, m => IsEditable && m != null);
        }

        public AsyncDelegateCommand SuchenCommand { get; }

        public AsyncDelegateCommand<EvidenzMatchVM> EntfernenCommand { get; }

        public string SuchHeader => NotificationTyped?.SearchHeader;

        public ObservableCollection<EvidenzMatchVM> Matches
        {
            get => _matches;
            private set => SetProperty(ref _matches, value);
        }

        public EvidenzVM Folgeevidenz => NotificationTyped?.Folgeevidenz;

        /// <summary>The matches cover the evidence: no follow-up evidence remains.</summary>
        public bool Fertig => Folgeevidenz == null || Folgeevidenz.Poco.IsZeroEvidenz;

        public bool CanSave => IsEditable && (Matches.Count > 0 || (NotificationTyped?.DeletedPositionen?.Count ?? 0) > 0);

        /// <summary>Every match shown has been decided on (none is a mere suggestion any more).</summary>
        public bool IsSelectionComplete => Matches.All(m => m.Status != EvidenzMatchStatus.Vorschlag);

        /// <summary>After a search the newly added matches are at the end of the list.</summary>
        public bool ShouldScrollToBottom => Matches.Count > 0;

        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            var n = NotificationTyped;
            if (n.MatchPositionen == null)
            {
                n.MatchPositionen = (n.Evidenz != null
                                     ? _evidenzService.FindEvidenzMatchings(n.Evidenz.Poco)
                                     : n.AlphascheinPosition != null
                                       ? _evidenzService.FindEvidenzMatchings(n.AlphascheinPosition.Poco)
                                       : Enumerable.Empty<EvidenzMatchPoco>()).ToList();
            }
            n.DeletedPositionen = n.DeletedPositionen ?? new List<EvidenzMatchPoco>();
            n.ShouldOpenSearch = false;

            Recalculate();

            if (!n.IsReadonly)
                StartEdit();
        }

        private void Recalculate()
        {
            var n = NotificationTyped;
            Matches = new ObservableCollection<EvidenzMatchVM>(n.MatchPositionen.Select(m => new EvidenzMatchVM(m)));
            n.Folgeevidenz = n.Evidenz != null
                             ? Wrap(_evidenzService.CalculateFolgeevidenz(n.Evidenz.Poco, n.MatchPositionen))
                             : n.AlphascheinPosition != null
                               ? Wrap(_evidenzService.CalculateFolgeevidenz(n.AlphascheinPosition.Poco, n.MatchPositionen))
                               : null;
            RaisePropertyChanged(nameof(Folgeevidenz));
            RaisePropertyChanged(nameof(Fertig));
            RaisePropertyChanged(nameof(CanSave));
            RaisePropertyChanged(nameof(IsSelectionComplete));
        }

        private static EvidenzVM Wrap(EvidenzPoco poco) => poco == null ? null : new EvidenzVM(poco);

        private Task ExecuteSuchen()
        {
            NotificationTyped.ShouldOpenSearch = true;
            return CloseView(CloseContentReason.OnOk);
        }

        private Task ExecuteEntfernen(EvidenzMatchVM match)
        {
            var n = NotificationTyped;
            n.MatchPositionen.Remove(match.Poco);
            match.Poco.Status = EvidenzMatchStatus.Abgelehnt;
            n.DeletedPositionen.Add(match.Poco);
            Recalculate();
            return Task.CompletedTask;
        }

        protected override Task<ValidationError> OnValidate()
        {
            return Task.FromResult<ValidationError>(null);
        }

        /// <summary>
        /// Stores the accepted and the removed matches with the follow-up evidence.
        /// </summary>
        protected override void OnSave()
        {
            var n = NotificationTyped;
            var vorschlaege = n.MatchPositionen.Concat(n.DeletedPositionen).ToList();
            if (n.Evidenz != null)
            {
                n.Result = Wrap(_evidenzService.UpdateEvidenzVorschlaege(n.Evidenz.Poco, vorschlaege, n.Folgeevidenz?.Poco));
            }
            else if (n.AlphascheinPosition != null)
            {
                _evidenzService.UpdateEvidenzVorschlaege(n.AlphascheinPosition.Poco, vorschlaege, n.Folgeevidenz?.Poco);
            }
            n.FolgeevidenzAngelegt = n.Folgeevidenz != null && !n.Folgeevidenz.Poco.IsZeroEvidenz;
            n.ShouldOpenSearch = false;
            n.Confirmed = true;
            EndEdit();
        }

        protected override bool IsSaveRequiredImpl() => CanSave;

        protected override void OnCancel()
        {
            // Leaving through the search keeps the dialog's state for the next round.
            if (!NotificationTyped.ShouldOpenSearch)
                NotificationTyped.Confirmed = false;
            if (IsEditable)
                EndEdit();
        }

        protected override void OnStartEdit()
        {
        }

        protected override void OnEndEdit(bool saved)
        {
        }
    }
}
