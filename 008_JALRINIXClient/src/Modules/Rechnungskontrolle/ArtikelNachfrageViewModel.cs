/*
 * Shows a read-only list of article requests passed in through the notification, sorted newest
 * first, and builds a tab title from their count and total quantity. OnLoadContent drives the
 * flow: it takes the list from NotificationTyped, has ReloadData fill Positionen with fresh
 * wrappers, then sums Menge and formats TabTitle. Saving and the edit hooks do nothing, so no data
 * leaves this view model.
 */
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Services;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class ArtikelNachfrageViewModel : EditReadonlyViewModel<ArtikelNachfrageNotification>, INavigationAware
    {
        IRueckstandService _rueckstandService;

        string _tabTitle;
        RueckstandKopfVM _kopf;
        List<ArtikelNachfrageVM> _listArtikelNachfragen;
        ObservableCollection<ArtikelNachfrageVM> _positionen;
        decimal _summeMengeArtikelNachfragen;

        public ArtikelNachfrageVM avmeee;

        public ArtikelNachfrageViewModel(IRueckstandService rueckstandService)
        {
            _rueckstandService = rueckstandService;
        }

        public string TabTitle
        {
            get { return _tabTitle; }
            set { SetProperty(ref _tabTitle, value); }
        }
        public RueckstandKopfVM Kopf
        {
            get { return _kopf; }
            set { SetProperty(ref _kopf, value); }
        }
        public List<ArtikelNachfrageVM> ListArtikelNachfragen
        {
            get { return _listArtikelNachfragen; }
            set { SetProperty(ref _listArtikelNachfragen, value); }
        }
        public ObservableCollection<ArtikelNachfrageVM> Positionen
        {
            get { return _positionen; }
            set { SetProperty(ref _positionen, value); }
        }

        public decimal SummeMengeArtikelNachfragen
        {
            get { return _summeMengeArtikelNachfragen; }
            set { SetProperty(ref _summeMengeArtikelNachfragen, value); }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Gives the bound view an empty collection before OnLoadContent replaces it with the
            // loaded entries.
            Positionen = new ObservableCollection<ArtikelNachfrageVM>();
        }

        protected override async void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            // The list must not be null, because ReloadData and the Sum below both enumerate it
            // and would throw.
            ListArtikelNachfragen = NotificationTyped.nachfrageVM;

            await ReloadData();

            // Sums over the original notification entries, not over the copies held in Positionen.
            SummeMengeArtikelNachfragen = ListArtikelNachfragen.Sum(n => n.Menge);

            // Only a count of exactly one uses the singular; zero and larger counts use
            // "Nachfragen". Convert.ToInt32 rounds the decimal sum to the nearest whole number,
            // with ties going to the even one: quantities 2, 4 and 1.5 sum to 7.5 and give "3
            // offene Nachfragen (8 Pkg.)".
            if (ListArtikelNachfragen.Count() == 1)
            {
                TabTitle = $"{ListArtikelNachfragen.Count().ToString() } offene Nachfrage " + $"({ System.Convert.ToInt32(SummeMengeArtikelNachfragen).ToString()} Pkg.)";
            }
            else
            {
                TabTitle = $"{ListArtikelNachfragen.Count().ToString() } offene Nachfragen ({ System.Convert.ToInt32(SummeMengeArtikelNachfragen).ToString()} Pkg.)";
            }
        }

        private async Task ReloadData()
        {
            // Sorts by Datum descending and wraps each entry's Poco in a new ArtikelNachfrageVM,
            // so Positionen holds view models separate from those in ListArtikelNachfragen.
            List<ArtikelNachfrageVM> sortList = ListArtikelNachfragen.OrderByDescending(nachfrage => nachfrage.Datum).ToList();
            IEnumerable<ArtikelNachfrageVM> uiListe = await Task.Run(() => sortList.Select(nachfrage => new ArtikelNachfrageVM(nachfrage.Poco)));
            Positionen = new ObservableCollection<ArtikelNachfrageVM>(uiListe);
        }

        protected override async Task<ValidationError> OnValidate()
        {
            return null;
        }

        protected override void OnSave()
        {
            return;
        }
        protected override bool IsSaveRequiredImpl()
        {
            return true;
        }

        protected override void OnCancel()
        {
        }

        protected override void OnStartEdit()
        {
        }

        protected override void OnEndEdit(bool saved)
        {
        }
    }
}
