/*
 * Keeps the state of one Aktionen tab (search text, sort order, quick filter, selected favorite
 * and its rows) and mirrors part of it into a shared AktionenSessionViewModel. The setters of
 * SearchText and SelectedFavorit, and the private SortOrder setter, write the new value to the
 * session. UpdateSearchTextForTab, UpdateSelectedFavoritForTab and UpdateSortOrderForTab only set
 * the backing field, so a value set from outside is not written back. A PropertyChanged handler on
 * the tab deselects the session's favorite once this tab's values differ from those the favorite
 * stores. SessionViewModel must be assigned before any of these properties change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.CommonViewModels;
using JALRINIX.Common.Model;
using Unity.Interception.Utilities;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class AktionenTabViewModel : TabViewModel
    {
        private IReadOnlyList<IKontraktZeileVM> _data;
        private string _searchText;
        private AktionenSessionViewModel _sessionViewModel;
        private FavoritenVM _selectedFavorit;
        private AktionenSchnellfilterEnum _schnellfilter;
        /// <summary>
        /// Index of the current sort within the list that GetOrderList returns for this tab.
        /// </summary>
        private int _orderIndex;
        /// <summary>
        /// Sort cycle for the Sammelrabatte and Auftragsrabatte tabs, wrapping from Rabatt back to
        /// Default.
        /// </summary>
        private readonly AktionenSortEnum[] _standardSortOrderList = {AktionenSortEnum.Default, AktionenSortEnum.Produkt, AktionenSortEnum.Laufzeit, AktionenSortEnum.Rabatt};
        /// <summary>
        /// Sort cycle for the Abrufer tab; it has no Default, so index 0 is Laufzeit.
        /// </summary>
        private readonly AktionenSortEnum[] _abruferSortOrderList = {AktionenSortEnum.Laufzeit, AktionenSortEnum.Produkt, AktionenSortEnum.Rabatt};
        private AktionenSortEnum _sortOrder;
        private IReadOnlyCollection<AktionenTabViewModel> _otherTabs;
        private AktionenTab _tabType;

        public AktionenTabViewModel()
        {
            PropertyChanged += AktionenTabViewModel_PropertyChanged;
        }

        /// <summary>
        /// Each tab compares against the favorite's fields for its own type, e.g. the Abrufer tab
        /// checks SuchbegriffAbrufer, SortierungAbrufer and SchnellfilterAbrufer. A single mismatch
        /// clears FavoritIsSelected, while a full match or no selected favorite leaves it alone.
        /// The favorite compared is the session's SelectedFavorit, not this tab's.
        /// </summary>
        private void AktionenTabViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchText) ||
                e.PropertyName == nameof(SortOrder) ||
                e.PropertyName == nameof(Schnellfilter))
            {
                switch (TabType)
                {
                    case AktionenTab.Sammelrabatte:
                        if (SessionViewModel.FavoritIsSelected && (SessionViewModel.SelectedFavorit.SuchbegriffSammelrabatte != SearchText ||
                                                                   SessionViewModel.SelectedFavorit.SortierungSammelrabatte != SortOrder ||
                                                                   SessionViewModel.SelectedFavorit.SchnellfilterSammelrabatte != Schnellfilter))
                        {
                            SessionViewModel.FavoritIsSelected = false;
                        }

                        break;
                    case AktionenTab.Auftragsrabatte:
                        if (SessionViewModel.FavoritIsSelected && (SessionViewModel.SelectedFavorit.SuchbegriffAuftragsrabatte != SearchText ||
                                                                   SessionViewModel.SelectedFavorit.SortierungAuftragsrabatte != SortOrder ||
                                                                   SessionViewModel.SelectedFavorit.SchnellfilterAuftragsrabatte != Schnellfilter))
                        {
                            SessionViewModel.FavoritIsSelected = false;
                        }

                        break;
                    case AktionenTab.Abrufer:
                        if (SessionViewModel.FavoritIsSelected && (SessionViewModel.SelectedFavorit.SuchbegriffAbrufer != SearchText ||
                                                                   SessionViewModel.SelectedFavorit.SortierungAbrufer != SortOrder ||
                                                                   SessionViewModel.SelectedFavorit.SchnellfilterAbrufer != Schnellfilter))
                        {
                            SessionViewModel.FavoritIsSelected = false;
                        }
                        break;
                }
            }
        }

        public IReadOnlyCollection<AktionenTabViewModel> OtherTabs
        {
            get => _otherTabs;
            set => SetProperty(ref _otherTabs, value);
        }

        public AktionenTab TabType
        {
            get => _tabType;
            set
            {
                SetProperty(ref _tabType, value);
                // Bezeichnung becomes the enum member's name, e.g. AktionenTab.Abrufer gives
                // "Abrufer".
                Bezeichnung = _tabType.ToString();
            }
        }

        public bool ShowEkf => TabType != AktionenTab.Abrufer;

        public IReadOnlyList<IKontraktZeileVM> Data
        {
            get => _data;
            // SetProperty runs PrepareSchnellfilter only when a different list is assigned.
            set => SetProperty(ref _data, value, PrepareSchnellfilter);
        }

        public AktionenSessionViewModel SessionViewModel
        {
            get => _sessionViewModel;
            set => SetProperty(ref _sessionViewModel, value);
        }

        public string SearchText
        {
            get => _searchText;
            // SessionViewModel must already be set, since the callback writes to it.
            set => SetProperty(ref _searchText, value, () =>
                                                       {
                                                           SessionViewModel.SearchText = _searchText;
                                                       });
        }

        public FavoritenVM SelectedFavorit
        {
            get => _selectedFavorit;
            set => SetProperty(ref _selectedFavorit, value, () =>
                                                            {
                                                                SessionViewModel.SelectedFavorit = _selectedFavorit;
                                                            });
        }

        /// <summary>
        /// Leaves the session untouched, but SetProperty still raises PropertyChanged, so the
        /// favorite check above runs.
        /// </summary>
        public void UpdateSearchTextForTab(string suchText)
        {
            SetProperty(ref _searchText, suchText);
        }

        public void UpdateSelectedFavoritForTab(FavoritenVM favorit)
        {
            SetProperty(ref _selectedFavorit, favorit);
        }

        private AktionenSortEnum[] GetOrderList()
        {
            if (TabType == AktionenTab.Abrufer)
            {
                return _abruferSortOrderList;
            }

            return _standardSortOrderList;
        }

        /// <summary>
        /// Index 0 gives Default on standard tabs and Laufzeit on the Abrufer tab; the SortOrder
        /// setter then writes it to the session, except on the Abrufer tab.
        /// </summary>
        public void SetDefaultSortOrder()
        {
            _orderIndex = 0;
            var sortOrders = GetOrderList();
            SortOrder = sortOrders[_orderIndex];
        }

        /// <summary>
        /// Realigns _orderIndex so the next NextSort continues from the given sort. If the value is
        /// not in this tab's list, e.g. Default on the Abrufer tab, IndexOf returns -1 and
        /// _orderIndex stays unchanged.
        /// </summary>
        public void UpdateSortOrderForTab(AktionenSortEnum sortOrder)
        {
            SetProperty(ref _sortOrder, sortOrder);
            var sortOrders = GetOrderList();
            var foundIndex = System.Array.IndexOf(sortOrders, SortOrder);
            if (foundIndex >= 0 && foundIndex < sortOrders.Length)
            {
                _orderIndex = foundIndex;
            }
        }

        /// <summary>
        /// On the Abrufer tab, index 2 (Rabatt) becomes 3, which equals the length 3, so it wraps
        /// to 0 and Laufzeit is chosen.
        /// </summary>
        public void NextSort()
        {
            var sortOrders = GetOrderList();
            _orderIndex++;
            if (_orderIndex >= sortOrders.Length)
            {
                _orderIndex = 0;
            }
            SortOrder = sortOrders[_orderIndex];
        }

        public AktionenSortEnum SortOrder
        {
            get => _sortOrder;
            private set => SetProperty(ref _sortOrder, value, () =>
                                                               {
                                                                   // The Abrufer tab never writes its sort order to the
                                                                   // session.
                                                                   if(TabType != AktionenTab.Abrufer)
                                                                   {
                                                                       SessionViewModel.SortOrder = _sortOrder;
                                                                   }
                                                               });
        }

        /// <summary>
        /// Uses the private setter, so all rows are re-evaluated; nothing reaches the session.
        /// </summary>
        public void UpdateSchnellfilterForTab(AktionenSchnellfilterEnum filter)
        {
            Schnellfilter = filter;
        }

        /// <summary>
        /// The cursor reset is queued at Background priority, so it runs only after the synchronous
        /// loop below and higher-priority dispatcher work, keeping the wait cursor visible
        /// meanwhile.
        /// </summary>
        public void PrepareSchnellfilter()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                                                                                                        {
                                                                                                            Mouse.OverrideCursor = null;
                                                                                                        }));
            // jede Position _und_ jede Zeile auswerten, damit es später gleich schnell
            // geht
            var allZeilen = Data;
            // A null Data is skipped; each row's positions are updated before the row itself.
            allZeilen?.ForEach(d =>
                               {
                                   d.Positionen.ForEach(p => p.UpdateFilter());
                                   d.UpdateFilter();
                               });
        }

        public void NextSchnellfilter()
        {
            // Steps through the integer values 0 to 4: (4 + 1) % 5 is 0, so the last filter wraps
            // back to the first.
            Schnellfilter = (AktionenSchnellfilterEnum) (((int) Schnellfilter + 1) % 5);
        }

        public AktionenSchnellfilterEnum Schnellfilter
        {
            get => _schnellfilter;
            private set
            {
                // Rows are re-evaluated before the new value is stored, and even when the value is
                // unchanged.
                PrepareSchnellfilter();
                SetProperty(ref _schnellfilter, value);
            }
        }
    }
}
