/*
 * Runs the Rechnungskontrolle window. It loads the archive tree from the settings service and
 * builds view models for the full tree and for the supplier subtree. It then builds six tab view
 * models for the selected RekoLieferant and keeps the tree selection, active tab, breadcrumb and
 * open-count badges in step. A supplier change travels from RekoTreeSelectedLieferant to
 * RekoTreeActiveLieferant to SetRekoLieferant, which pushes the supplier into each tab; the flags
 * _ignoreRekoLieferantChange and _isChangingLieferant stop these setters from calling each other
 * in a loop. Event-aggregator events start and end a Belegkette, change the search text, reload
 * counts and reload settings. A Belegkette or a tab dialog saves the view state and restores it
 * afterwards. OnLoadContent must call LoadArchiveTree before FillMenuButtons, because the tabs are
 * built from RekoLieferant.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using QUAVABEX.UI.Base;
using Prism.Regions;
using JALRINIX.Common.Services;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Common.Model.Poco;
using System.Windows.Input;
using JALRINIX.Common.Model;
using JALRINIX.Client.Modules.Rechnungskontrolle.Events;
using JALRINIX.Common.Model.Data;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Common;
using JALRINIX.Client.Modules.Common;
using System.Collections.ObjectModel;
using QUAVABEX.Collections;
using QUAVABEX.Disposable;
using JALRINIX.Client.App_.Events;
using QUAVABEX.Threading;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    public class RechnungskontrolleViewModel : WindowViewModel<RechnungskontrolleNotification, IWindowViewModel>
    {
        #region Attribute
        private readonly ILoginService _loginService;
        private readonly ILogger _logger;
        private readonly IEinstellungenService _einstellungsService;
        private readonly IRechnungskontrolleService _rechnungskontrolleService;
        /// <summary>
        /// True between StartBelegkette and EndBelegkette; while set, UpdateCanChangeLieferant
        /// blocks supplier changes and UpdateBreadcrumb shows the "Belegkette" icon.
        /// </summary>
        private bool _belegkette;
        /// <summary>
        /// Active tab index saved by StartBelegkette so that EndBelegkette can return to it.
        /// </summary>
        private int _tabBeforeBelegkette;
        /// <summary>
        /// When not null, replaces the default three-part breadcrumb (module, supplier name, tab).
        /// It is set by a Belegkette or by a tab dialog and cleared again when they end.
        /// </summary>
        private string[] _breadcrumb;
        /// <summary>
        /// Last search text received through RechnungskontrolleSearchTextChanged, kept so it can be
        /// saved and republished after a Belegkette or a dialog.
        /// </summary>
        private string _searchText;
        private string _searchTextBeforeBelegkette;
        /// <summary>
        /// While true, every write to RekoTreeActiveLieferant is dropped. LoadArchiveTree sets it
        /// around the reassignment of RekoTreeTopItems so that rebinding the tree view cannot push
        /// a stray selection into the supplier.
        /// </summary>
        private bool _ignoreRekoLieferantChange;
        private bool _isSpecialHeaderMode;
        /// <summary>
        /// False while a Belegkette or a tab dialog is shown; the breadcrumb then hides the home
        /// entry and shows an icon instead.
        /// </summary>
        private bool _showHome = true;

        /// <remarks> Sollte nur im Zusammenhang mit C&C in Belegkette benutzt werden! </remarks>
        private bool BelegketteDisableAlawysEmptyTabs => false;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Only stores the services. Trees and tabs are not loaded until OnLoadContent runs.
        /// </summary>
        public RechnungskontrolleViewModel(ILogger logger, ILoginService loginService, IEinstellungenService einstellungenService, IRechnungskontrolleService rechnungskontrolleService)
        {
            _logger = logger;
            _loginService = loginService;
            _einstellungsService = einstellungenService;
            _rechnungskontrolleService = rechnungskontrolleService;
        }
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Read from the logged-in user on each access and copied into each tab's HasAccess when
        /// FillMenuButtons builds the tabs.
        /// </summary>
        public bool HasAccessToRechnungskontrolle => _loginService.LoggedInUser.HasAccessRechnungskontrolle;


        /// <summary>ViewModels für die einzelnen RekoLieferant Tab Items</summary>
        private RechnungskontrolleTabViewModel[] _rekoLieferantTabs;

        /// <summary>
        /// Index into _rekoLieferantTabs in the order built by FillMenuButtons: 0 Alphascheine, 1
        /// Tageslieferscheine, 2 Gutschrift, 3 Lastschrift, 4 Rechnung, 5 Evidenz.
        /// </summary>
        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get => _activeTabIndex;
            set
            {
                // The old index is kept so that the breadcrumb handler can move from the previous
                // tab to the new one.
                int oldActiveTab = _activeTabIndex;
                // Rewiring happens only on a real change, so assigning the same index leaves the
                // handler attached once. The setter needs the tab array to exist and the value to
                // lie in 0..5.
                if (SetProperty(ref _activeTabIndex, value))
                {
                    UpdateBreadcrumb();
                    // Only the active tab carries ActiveTabHeader_ChangedHandler, so a change to
                    // ExtendedBezeichnung on a background tab does not rewrite the breadcrumb.
                    _rekoLieferantTabs[_activeTabIndex].PropertyChanged += ActiveTabHeader_ChangedHandler;
                    _rekoLieferantTabs[oldActiveTab].PropertyChanged -= ActiveTabHeader_ChangedHandler;
                }
            }
        }

        /// <summary>
        /// Each header property holds the same instance that FillMenuButtons places in
        /// _rekoLieferantTabs. The Belegkette code uses these properties to mark or disable a tab
        /// by its kind rather than by its index.
        /// </summary>
        private RechnungskontrolleTabViewModel _alphascheinHeader;
        public RechnungskontrolleTabViewModel AlphascheinHeader
        {
            get => _alphascheinHeader;
            set => SetProperty(ref _alphascheinHeader, value);
        }

        private RechnungskontrolleTabViewModel _tageslieferscheineHeader;
        public RechnungskontrolleTabViewModel TageslieferscheineHeader
        {
            get => _tageslieferscheineHeader;
            set => SetProperty(ref _tageslieferscheineHeader, value);
        }

        private RechnungskontrolleTabViewModel _gutschriftenHeader;
        public RechnungskontrolleTabViewModel GutschriftenHeader
        {
            get => _gutschriftenHeader;
            set => SetProperty(ref _gutschriftenHeader, value);
        }

        private RechnungskontrolleTabViewModel _lastschriftenHeader;
        public RechnungskontrolleTabViewModel LastschriftenHeader
        {
            get => _lastschriftenHeader;
            set => SetProperty(ref _lastschriftenHeader, value);
        }

        private RechnungskontrolleTabViewModel _rechnungenHeader;
        public RechnungskontrolleTabViewModel RechnungenHeader
        {
            get => _rechnungenHeader;
            set => SetProperty(ref _rechnungenHeader, value);
        }

        private RechnungskontrolleTabViewModel _evidenzenHeader;
        public RechnungskontrolleTabViewModel EvidenzenHeader
        {
            get => _evidenzenHeader;
            set => SetProperty(ref _evidenzenHeader, value);
        }

        private RechnungskontrolleTabViewModel _rueckstaendeHeader;
        public RechnungskontrolleTabViewModel RueckstaendeHeader
        {
            get => _rueckstaendeHeader;
            set => SetProperty(ref _rueckstaendeHeader, value);
        }

        /// <summary>
        /// True while a Belegkette or a tab dialog is running; the dialog code saves and restores
        /// it around its run.
        /// </summary>
        public bool IsSpecialHeaderMode
        {
            get => _isSpecialHeaderMode;
            set => SetProperty(ref _isSpecialHeaderMode, value);
        }
        #endregion

        #region Lieferantenbaum

        /// <summary>Archivbaum vom Server</summary>
        private ArchiveTreeModel _archiveTreeModel;

        /// <summary>ViewModel die eine kompletten Archivbaum umschliessen mit allen Ebenen</summary>
        private ArchiveNodeVM _treeRootVm;

        /// <summary>Baum mit allen Ebenen um durch alle RekoLieferanten hinddurch navigieren zu können</summary>
        private ArchiveNodeVM _rekoTreeRootVm;

        /// <summary>Ordnet allen Knoten auf dem kompletten Archivbaum ihr Poco-Object zu</summary>
        private ImmutableDictionary<ArchiveNodePoco, ArchiveNodeVM> _idToTree;

        /// <summary>Ordnet alle Knoten auf dem Lieferantenbaum ihr Poco-Object zu</summary>
        private ImmutableDictionary<ArchiveNodePoco, ArchiveNodeVM> _idToRekoTree;

        /// <summary>Aktuell ausgewählter RekoLieferant aus dem kompletten Archivbaum</summary>
        private ArchiveNodeVM _rekoLieferant;

        /// <summary>Aktuelle ViewModel des RekoLieferant Dokumentenbaumes vom Lieferantenbaum</summary>
        public ArchiveNodeVM RekoLieferant => _rekoLieferant;

        /// <summary>Hilfsfunktion welche den angemeldeten RekoLieferanten setzt</summary>
        private void SetRekoLieferant(ArchiveNodeVM rekoLieferant, ArchiveNodeTyp? goToTab, IFreigabeVM goToDataItem, bool fromSetRekoTreeActiveLieferant)
        {
            // Re-entry guard. Near its end this method assigns RekoTreeActiveLieferant, and that
            // setter calls back into this method.
            if (_isChangingLieferant)
                return;

            // The key comparer matches pocos by key, so a node taken from the supplier subtree
            // finds its counterpart in the full tree. The tabs get that full-tree view model. An
            // unknown poco is logged, and nothing changes.
            if (!_idToTree.TryGetValue(rekoLieferant.Poco, out ArchiveNodeVM myTreeVM))
            {
                Logger.LogError("Es wurde versucht den RekoLieferant auf einen Wert zu setzen der unbekannt ist. Es wurde kein VM-Object mit Id {0} gefunden.", rekoLieferant.Poco.Id);
                return;
            }

            _rekoLieferant = myTreeVM;

            // RekoLieferant has no setter, so the change is announced here by hand.
            RaisePropertyChanged(nameof(RekoLieferant));

            // The tab array is null before FillMenuButtons on first load and after
            // OnUnloadContent. In those cases only the field and the property notification are
            // updated.
            if (_rekoLieferantTabs != null)
            {
                foreach (var tabVM in _rekoLieferantTabs)
                {
                    // GoToRecord is set only on the tab whose type equals goToTab, and only when
                    // both a tab and a record are given. The other tabs just receive the new
                    // supplier.
                    if (goToTab.HasValue && goToDataItem != null)
                    {
                        if (tabVM.RekoTab.Typ == goToTab.GetValueOrDefault())
                            tabVM.GoToRecord = goToDataItem;
                    }

                    tabVM.SetRekoLieferant(myTreeVM);
                }

                UpdateBreadcrumb();

                // Opens the tab of type goToTab if it is visible; otherwise the first visible tab.
                SetActiveTab(goToTab);
            }

            // When the call comes from the RekoTreeActiveLieferant setter, the tree already shows
            // this supplier. Otherwise the tree selection is brought in line under
            // _isChangingLieferant, so that the setter's callback returns at once.
            if (!fromSetRekoTreeActiveLieferant)
            {
                using (new ExecuteAroundLifetime(() => _isChangingLieferant = true, () => _isChangingLieferant = false))
                {
                    // The indexer throws KeyNotFoundException if the supplier is not in the
                    // supplier subtree.
                    RekoTreeActiveLieferant = _idToRekoTree[rekoLieferant.Poco];
                }
            }
        }

        /// <summary>
        /// Bound to the tree; recomputed by UpdateCanChangeLieferant. It is false during a
        /// Belegkette, a Sammelfreigabe, or while a tab has navigation disabled.
        /// </summary>
        private bool _canChangeLieferant;
        private bool _isChangingLieferant;

        /// <summary>Bestimmt ob das Ändern des RekoLieferant über den Lieferantenbaum zulässig ist</summary>
        public bool CanChangeLieferant
        {
            get => _canChangeLieferant;
            set => SetProperty(ref _canChangeLieferant, value);
        }

        private ArchiveNodeVM _rekoTreeActiveLieferant;
        /// <summary>
        /// Selection as an object array, because the tree view binds its selected items as a list.
        /// It is mirrored against _rekoTreeActiveLieferant.
        /// </summary>
        private object[] _rekoTreeSelectedLieferant;
        private ImmutableList<ArchiveNodeVM> _rekoTreeTopItems;
        private ImmutableList<ArchiveNodeVM> _rekoTreeFlatRekoLieferanten;
        private bool _isRekoTreeOpen;
        /// <summary>
        /// Pane state. LoadArchiveTree clears this and _isRekoTreeOpen only on first load, not when
        /// settings change.
        /// </summary>
        private bool _isRekoTreePinned;

        /// <summary>Item das der Lieferanten-TreeView als aktiv markiert (in der UI sichtbar selektiert)
        /// (wird durch Änderung in <see cref="RekoTreeSelectedLieferant"/> getriggert)
        /// </summary>
        public ArchiveNodeVM RekoTreeActiveLieferant
        {
            get => _rekoTreeActiveLieferant;
            set
            {
                // Ignored while LoadArchiveTree reassigns RekoTreeTopItems.
                if (_ignoreRekoLieferantChange)
                    return;

                if (SetProperty(ref _rekoTreeActiveLieferant, value))
                {
                    if (value != null)
                    {
                        // Mirrors the choice into the selection array. The selection setter then
                        // finds value[0] equal to the active item and stops there.
                        RekoTreeSelectedLieferant = new[] { value };

                        // Passing true keeps SetRekoLieferant from writing back into this
                        // property.
                        SetRekoLieferant(value, null, null, true);
                    }
                    else
                    {
                        // Clearing the active item leaves the current supplier and the tabs
                        // unchanged; only the selection array is emptied.
                        RekoTreeSelectedLieferant = Array.Empty<object>();
                    }
                }
            }
        }
        /// <summary>Item das die Lieferanten-TreeView als ausgewählt markiert (in der UI keine Markierung)
        /// (wird durch Änderung in <see cref="RekoTreeActiveLieferant"/> getriggert)
        /// </summary>
        public object[] RekoTreeSelectedLieferant
        {
            get => _rekoTreeSelectedLieferant;
            set
            {
                // Stored before syncing, even when unchanged, so that the checks below can compare
                // against the active item.
                SetProperty(ref _rekoTreeSelectedLieferant, value);

                // An empty or null selection clears the active item, but only when one is set;
                // this ends the loop with the active setter.
                if (value == null || value.Length == 0)
                {
                    if (RekoTreeActiveLieferant != null)
                    {
                        RekoTreeActiveLieferant = null;
                    }
                }
                else if (value.Length != 1 || value[0] != RekoTreeActiveLieferant)
                {
                    RekoTreeActiveLieferant = value[0] as ArchiveNodeVM;
                }
            }
        }

        /// <summary>Eine Liste von Lieferanten für den Lieferantenbaum in der UI bei dem die Eltern-Item abgeschnitten sind</summary>
        public ImmutableList<ArchiveNodeVM> RekoTreeTopItems
        {
            get => _rekoTreeTopItems;
            set => SetProperty(ref _rekoTreeTopItems, value);
        }

        /// <summary>Eine flache Liste von Lieferanten für den Lieferantenbaum</summary>
        public ImmutableList<ArchiveNodeVM> RekoTreeFlatRekoLieferanten
        {
            get => _rekoTreeFlatRekoLieferanten;
            set => SetProperty(ref _rekoTreeFlatRekoLieferanten, value);
        }

        /// <summary>Eine überschaltung ob der Lieferanten-Tree-Pane ausfährt</summary>
        public bool IsRekoTreeOpen
        {
            get => _isRekoTreeOpen;
            set => SetProperty(ref _isRekoTreeOpen, value);
        }

        public bool IsRekoTreePinned
        {
            get => _isRekoTreePinned;
            set => SetProperty(ref _isRekoTreePinned, value);
        }
        #endregion

        #region Override
        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// The order matters. LoadArchiveTree sets RekoLieferant, FillMenuButtons builds the tabs
        /// from it, and only then can the active-tab handler, breadcrumb and tab selection use the
        /// tab array.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            // A supplier passed in the notification is preselected; without one, the default
            // supplier node is used.
            LoadArchiveTree(NotificationTyped?.RekoLieferant, true);
            FillMenuButtons();

            // The ActiveTabIndex setter attaches the handler only when the index changes, so the
            // tab active at load time is wired here by hand.
            _rekoLieferantTabs[ActiveTabIndex].PropertyChanged += ActiveTabHeader_ChangedHandler;

            UpdateBreadcrumb();
            SetActiveTab(null);
            CanChangeLieferant = true;

            // Each subscription here has a matching Unsubscribe in OnUnloadContent.
            EventAggregator.GetEvent<BelegketteStartEvent>().Subscribe(StartBelegkette);
            EventAggregator.GetEvent<BelegketteEndeEvent>().Subscribe(EndBelegkette);
            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Subscribe(UpdateSearchText);
            EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Subscribe(ReloadTreeCountOffene);
            EventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // UpdateBreadcrumb publishes only while IsActive, so the breadcrumb is published again
            // when the view is navigated to.
            UpdateBreadcrumb();
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            // The active tab's breadcrumb handler and all tab handlers are detached before the
            // array is dropped. After that, SetRekoLieferant and the count callbacks no longer
            // reach the tabs.
            _rekoLieferantTabs[ActiveTabIndex].PropertyChanged -= ActiveTabHeader_ChangedHandler;

            foreach (RechnungskontrolleTabViewModel tb in _rekoLieferantTabs)
            {
                tb.PropertyChanged -= HandleTabPropertyChanged;
            }

            _rekoLieferantTabs = null;

            EventAggregator.GetEvent<BelegketteStartEvent>().Unsubscribe(StartBelegkette);
            EventAggregator.GetEvent<BelegketteEndeEvent>().Unsubscribe(EndBelegkette);
            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Unsubscribe(UpdateSearchText);
            EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Unsubscribe(ReloadTreeCountOffene);
            EventAggregator.GetEvent<SettingsChangedEvent>().Unsubscribe(SettingsChanged);
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Rebuilds both tree view-model hierarchies from the settings service, selects a supplier,
        /// and starts a background count of open items.
        /// </summary>
        private void LoadArchiveTree(ArchiveNodePoco selectLieferant, bool resetOpenPinState)
        {
            // Cleared first, so the tree view drops its old nodes before the new dictionaries
            // exist.
            RekoTreeTopItems = null;

            _archiveTreeModel = _einstellungsService.GetArchiveTreeModel();
            _treeRootVm = new ArchiveNodeVM(_archiveTreeModel.RootNode);
            ArchiveNodePoco rekoTreeRoot = _archiveTreeModel.GetRekoLieferantenSubTree();
            _rekoTreeRootVm = new ArchiveNodeVM(rekoTreeRoot);

            // Both maps are keyed by poco with ArchiveNodePoco.KeyEqComparer, so that pocos from
            // different trees match. Two nodes with equal keys would make ToImmutableDictionary
            // throw.
            _idToTree = ArchiveTreeModel.PreOrderList(_treeRootVm, p => p.Children)
                .ToImmutableDictionary(p => p.Poco, p => p, ArchiveNodePoco.KeyEqComparer);

            _idToRekoTree = ArchiveTreeModel.PreOrderList(_rekoTreeRootVm, p => p.Children)
                .ToImmutableDictionary(p => p.Poco, p => p, ArchiveNodePoco.KeyEqComparer);

            if (resetOpenPinState)
            {
                IsRekoTreeOpen = false;
                IsRekoTreePinned = false;
            }

            // Non-hidden supplier nodes mapped to their supplier-tree view models;
            // GetValueOrDefault gives null for a node missing from that tree.
            RekoTreeFlatRekoLieferanten = _archiveTreeModel.RekoLiefNodesNotAusgeblendet
                .Select(p => DictionaryTools.GetValueOrDefault(_idToRekoTree, p))
                .ToImmutableList();

            // Assigned under _ignoreRekoLieferantChange, so a selection echoed by the tree view
            // during rebinding does not change the supplier.
            using (new ExecuteAroundLifetime(() => _ignoreRekoLieferantChange = true, () => _ignoreRekoLieferantChange = false))
            {
                RekoTreeTopItems = _rekoTreeRootVm.Children;
            }

            // A given supplier that is not found is logged and replaced by DefaultRekoLiefNode; no
            // supplier given also means the default. Setting RekoTreeActiveLieferant runs
            // SetRekoLieferant with fromSetRekoTreeActiveLieferant true.
            if (selectLieferant != null)
            {
                if (_idToRekoTree.TryGetValue(selectLieferant, out var selectedVm))
                {
                    RekoTreeActiveLieferant = selectedVm;
                }
                else
                {
                    Logger.LogWarning("Es wurde der Lieferant mit Id {0} mitgegeben, dieser wurde aber nicht im Lieferantenbaum wiedergefunden. Daher wird der Standardlieferant als Fallback verwendet.", selectLieferant.Id);
                    RekoTreeActiveLieferant = _idToRekoTree[_archiveTreeModel.DefaultRekoLiefNode];
                }
            }
            else
            {
                RekoTreeActiveLieferant = _idToRekoTree[_archiveTreeModel.DefaultRekoLiefNode];
            }

            // CountOffene runs off the UI thread. The continuation runs only if the count
            // succeeded, and it runs on the captured synchronization context, so it can touch the
            // bound counts. If the count faults, the old counts stay in place.
            Task.Run(() => _rechnungskontrolleService.CountOffene())
                .ContinueWith(t =>
                {
                    // Replaces the whole map of supplier to counts per document type.
                    _rekoLief2OffenCount = t.Result;

                    UpdateRekoTreeCount();
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext())
                .FireAndLogException(Logger);
        }

        private void SettingsChanged()
        {
            // Reloads with the current supplier, keeps the pane's open and pinned state, and does
            // not rebuild the tabs.
            LoadArchiveTree(RekoTreeActiveLieferant?.Poco, false);
        }

        private void UpdateSearchText(string searchText)
        {
            _searchText = searchText;
        }

        /// <summary>
        /// Enters Belegkette mode. It saves the active tab and the search text, marks the tab the
        /// chain starts from, sets a breadcrumb, switches the header mode after 750 ms, and may
        /// change tab before publishing the chain's search text.
        /// </summary>
        private async void StartBelegkette(BelegketteInfo info)
        {
            _showHome = false;
            _belegkette = true;
            _tabBeforeBelegkette = _activeTabIndex;
            _searchTextBeforeBelegkette = _searchText;
            // With _belegkette already true, this sets CanChangeLieferant to false whatever the
            // tab states are.
            UpdateCanChangeLieferant(null);
            string headerText;

            // Clears any start marker left over from an earlier chain.
            for (int i = 0; i < _rekoLieferantTabs.Length; i++)
            {
                _rekoLieferantTabs[i].IsBelegketteStart = false;
            }

            // The cases are tried in order: Alphaschein, Evidenz, Gutschrift, Rechnung,
            // Tageslieferschein. The first non-null property decides the text. Example: an
            // Alphaschein of type Wareneingang with Belegnummer 4711 gives the breadcrumb
            // "Belegkette ausgehend von Wareneingang 4711".
            switch (info)
            {
                case BelegketteInfo { Alphaschein: not null }:
                    {
                        // hier geht's los (Alphaschein)
                        AlphascheinHeader.IsBelegketteStart = true;

                        if (info.Alphaschein.Typ == AlphascheinTyp.Wareneingang)
                            headerText = "Wareneingang " + info.Alphaschein.Belegnummer;
                        else
                            headerText = "Lieferschein " + info.Alphaschein.Belegnummer;

                        break;
                    }

                case BelegketteInfo { Evidenz: not null }:
                    {
                        // hier geht's los (Evidenz)
                        EvidenzenHeader.IsBelegketteStart = true;

                        headerText = $"Evidenz {info.Evidenz.Id}";

                        break;
                    }

                // A Gutschrift of a type outside the four listed gets an empty header text and no
                // start marker.
                case BelegketteInfo { Gutschrift: not null }:
                    {
                        // hier geht's los (Gutschrift)
                        if (info.Gutschrift.Typ == GutschriftTyp.Gutschrift || info.Gutschrift.Typ == GutschriftTyp.BdrGutschrift)
                        {
                            GutschriftenHeader.IsBelegketteStart = true;

                            headerText = "Gutschrift " + info.Gutschrift.Belegnummer;
                        }
                        else if (info.Gutschrift.Typ == GutschriftTyp.Lastschrift || info.Gutschrift.Typ == GutschriftTyp.BdrLastschrift)
                        {
                            LastschriftenHeader.IsBelegketteStart = true;

                            headerText = "Lastschrift " + info.Gutschrift.Belegnummer;
                        }
                        else
                        {
                            headerText = "";
                        }

                        break;
                    }

                // The guard admits only RechnungPoco and TageslieferscheinPoco. Any other Rechnung
                // type falls through to the Tageslieferschein case or to default.
                case BelegketteInfo { Rechnung: not null } when info.Rechnung is RechnungPoco || info.Rechnung is TageslieferscheinPoco:
                    {
                        // hier geht's los (Rechnung)
                        if (info.Rechnung is RechnungPoco rk)
                        {
                            RechnungenHeader.IsBelegketteStart = true;

                            // For a Sammelrechnung, the first position sets the wording. A
                            // GutschriftPoco of type KaufmaennischeGutschrift gives "Gutschrift",
                            // any other Gutschrift type gives "Lastschrift", other positions give
                            // "Sammellieferschein", and no positions give "Beleg".
                            if (rk.Typ == RechnungTyp.Sammelrechnung)
                            {
                                var vmAnsch = rk.RechnungsPositionen?.FirstOrDefault();

                                if (vmAnsch != null)
                                {
                                    if (vmAnsch is GutschriftPoco vmGs)
                                    {
                                        string typText = vmGs.Typ == GutschriftTyp.KaufmaennischeGutschrift ? "Gutschrift" : "Lastschrift";
                                        headerText = "Rechnung für " + typText + " " + rk.Belegnummer;
                                    }
                                    else
                                    {
                                        headerText = "Rechnung für Sammellieferschein " + rk.Belegnummer;
                                    }
                                }
                                else
                                {
                                    headerText = "Rechnung für Beleg " + rk.Belegnummer;
                                }
                            }
                            else
                            {
                                headerText = "Rechnung " + rk.Belegnummer;
                            }
                        }
                        else if (info.Rechnung is TageslieferscheinPoco ts)
                        {
                            RechnungenHeader.IsBelegketteStart = true;

                            if (ts.Typ == TageslieferscheinTyp.SammelTageslieferschein)
                            {
                                headerText = "Rechnung für Lieferschein " + ts.Belegnummer;
                            }
                            else if (ts.Typ == TageslieferscheinTyp.Tageslieferschein)
                            {
                                // The helper builds its text from info.Tageslieferschein, not from
                                // ts.
                                SetRechnungFuerLieferscheinHeaderText(out headerText, info);
                            }
                            else
                            {
                                headerText = "Rechnung " + ts.Belegnummer;
                            }
                        }
                        else
                        {
                            headerText = "";
                        }

                        break;
                    }

                case BelegketteInfo { Tageslieferschein: not null }:
                    {
                        // hier geht's los (Tageslieferschein)
                        TageslieferscheineHeader.IsBelegketteStart = true;

                        if (info.Tageslieferschein.Typ == TageslieferscheinTyp.Tageslieferschein)
                            headerText = "Sammellieferschein für Lieferschein " + info.Tageslieferschein.Belegnummer;
                        else
                            headerText = "Sammellieferschein " + info.Tageslieferschein.Belegnummer;

                        break;
                    }
                // No matching document gives an empty text, so the breadcrumb reads "Belegkette
                // ausgehend von " with nothing after it.
                default:
                    headerText = "";
                    break;
            }

            // A single-entry breadcrumb replaces the usual module, supplier and tab path until
            // EndBelegkette clears it.
            _breadcrumb = new[] { "Belegkette ausgehend von " + headerText };
            UpdateBreadcrumb();

            // The special header mode is switched on 750 ms after the breadcrumb is updated.
            await Task.Delay(750);

            IsSpecialHeaderMode = true;

            // Alphaschein and Tageslieferschein share one case. Each branch here changes tab
            // enabled states only when BelegketteDisableAlawysEmptyTabs is true.
            switch (info)
            {
                case { Alphaschein: not null } or { Tageslieferschein: not null }:
                    // hier geht's los (Tageslieferschein oder Alphaschein abfrage erfolgreich)
                    {
                        if (BelegketteDisableAlawysEmptyTabs)
                        {
                            GutschriftenHeader.IsEnabled = false;
                            LastschriftenHeader.IsEnabled = false;
                        }
                        break;
                    }
                case { Rechnung: not null }:
                    {
                        // hier geht's los (Belegtyp Rechnung)
                        if (info.Rechnung is TageslieferscheinPoco)
                        {
                            if (BelegketteDisableAlawysEmptyTabs)
                            {
                                GutschriftenHeader.IsEnabled = false;
                                LastschriftenHeader.IsEnabled = false;
                                TageslieferscheineHeader.IsEnabled = false;
                            }
                        }

                        break;
                    }
                case { Gutschrift: not null }:
                    {
                        // hier geht's los (Gutschrift)
                        if (BelegketteDisableAlawysEmptyTabs)
                        {
                            AlphascheinHeader.IsEnabled = false;
                            TageslieferscheineHeader.IsEnabled = false;
                            RechnungenHeader.IsEnabled = !info.Gutschrift.Fakturiert;
                            GutschriftenHeader.IsEnabled = info.Gutschrift.Typ == GutschriftTyp.Gutschrift || info.Gutschrift.Typ == GutschriftTyp.BdrGutschrift;
                            LastschriftenHeader.IsEnabled = info.Gutschrift.Typ == GutschriftTyp.Lastschrift || info.Gutschrift.Typ == GutschriftTyp.BdrLastschrift;
                        }
                        break;
                    }
            }

            // ChangeToTab is an index into the tab array. A hidden target is logged, and the first
            // visible tab is used instead.
            if (info.ChangeToTab.HasValue)
            {
                if (_rekoLieferantTabs[info.ChangeToTab.Value].IsVisible)
                {
                    ActiveTabIndex = info.ChangeToTab.Value;
                }
                else
                {
                    _logger.LogWarning($"Die Belegkette wollte zu einem Tab wechseln, der ausgeblendet ist. Lieferant: {RekoLieferant.Name}, Tab: {_rekoLieferantTabs[info.ChangeToTab.Value]}");

                    // FirstOrDefault returns null when no tab is visible, and Array.IndexOf of
                    // null gives -1, which leads to the error box.
                    int newIndex = Array.IndexOf(_rekoLieferantTabs, _rekoLieferantTabs.FirstOrDefault(p => p.IsVisible));

                    if (newIndex < 0)
                    {
                        await this.ShowMessageBox("Dieser Vorgang kann aufgrund der Konfiguration der Rechnungskontrolle nicht durchgeführt werden.\nBitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!",
                            MessageType.Error);
                        // Returns before the search text is published. The chain stays active, and
                        // the earlier search text stays saved for EndBelegkette.
                        return;
                    }
                    else
                    {
                        ActiveTabIndex = newIndex;
                    }
                }
            }

            // Publishing also reaches this view model's own UpdateSearchText, so _searchText
            // follows the chain. The text saved before the chain is kept apart.
            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Publish(info.SearchText ?? "");
        }

        private static void SetRechnungFuerLieferscheinHeaderText(out string headerText, BelegketteInfo info)
        {
            headerText = "Rechnung für Lieferschein " + info.Tageslieferschein.Belegnummer;
        }

        /// <summary>
        /// Leaves Belegkette mode. _belegkette is cleared before UpdateCanChangeLieferant, so that
        /// the result depends only on the tab states. All tabs are enabled again, and the saved tab
        /// and search text are restored.
        /// </summary>
        private void EndBelegkette()
        {
            _showHome = true;
            _belegkette = false;
            _breadcrumb = null;
            UpdateCanChangeLieferant(null);
            UpdateBreadcrumb();

            for (int i = 0; i < _rekoLieferantTabs.Length; i++)
            {
                _rekoLieferantTabs[i].IsBelegketteStart = false;
                _rekoLieferantTabs[i].IsEnabled = true;
            }

            IsSpecialHeaderMode = false;
            ActiveTabIndex = _tabBeforeBelegkette;

            EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Publish(_searchTextBeforeBelegkette);
        }

        /// <summary>
        /// Open-item counts per supplier poco and per document type. It is fed by the service, by
        /// tab changes to OffeneElemente, and by ReloadTreeCountOffene, and it is read by
        /// UpdateRekoTreeCount.
        /// </summary>
        private Dictionary<ArchiveNodePoco, Dictionary<ArchiveNodeTyp, int>> _rekoLief2OffenCount =
            new Dictionary<ArchiveNodePoco, Dictionary<ArchiveNodeTyp, int>>(ArchiveNodePoco.KeyEqComparer);

        /// <summary>
        /// A null supplier recounts all suppliers and replaces the map. A given supplier updates
        /// only its own entry, or removes it when the result has none. All changes are made on the
        /// UI context after a successful count.
        /// </summary>
        private void ReloadTreeCountOffene(ArchiveNodePoco rekoLieferant)
        {
            Task.Run(() => _rechnungskontrolleService.CountOffene(rekoLieferant))
                .ContinueWith(t =>
                {
                    if (rekoLieferant == null)
                    {
                        _rekoLief2OffenCount = t.Result;
                    }
                    else
                    {
                        if (t.Result.TryGetValue(rekoLieferant, out var r))
                        {
                            _rekoLief2OffenCount[rekoLieferant] = r;
                        }
                        else
                        {
                            _rekoLief2OffenCount.Remove(rekoLieferant);
                        }
                    }

                    UpdateRekoTreeCount();
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext())
                .FireAndLogException(Logger);
        }

        /// <summary>
        /// Builds the command shared by all tabs for showing several tabs as one dialog, then
        /// rebuilds the six tab view models for the current supplier and wires them up.
        /// </summary>
        private void FillMenuButtons()
        {
            AsyncDelegateCommand<RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification>
                ShowTabsAsDialogCommand = new AsyncDelegateCommand<RechnungskontrolleTabViewModel.ShowTabsAsDialogNotification>(async args =>
                {
                    // args.EnabledTabs holds tab indices. Hidden tabs are dropped; when none
                    // remain, an error box is shown and nothing else is changed.
                    var enabledAndVisibleTabs = args.EnabledTabs.Where(t => _rekoLieferantTabs[t].IsVisible).ToList();
                    if (!enabledAndVisibleTabs.Any())
                    {
                        string enabledTabs = string.Join(", ", args.EnabledTabs.Select(t => _rekoLieferantTabs[t].Bezeichnung));
                        _logger.LogError("ShowTabsAsDialogCommand: Kein sichtbarer Rechnungskontrolltab gefunden für Auswahl: " + enabledTabs);

                        await this.ShowMessageBox("Dieser Vorgang kann aufgrund der Konfiguration der Rechnungskontrolle nicht durchgeführt werden.\nBitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!",
                            MessageType.Error);

                        return;
                    }

                    if (args.EnabledTabs.Length != enabledAndVisibleTabs.Count)
                    {
                        string enabledTabs = string.Join(", ", args.EnabledTabs.Select(t => _rekoLieferantTabs[t].Bezeichnung));
                        _logger.LogWarning("ShowTabsAsDialogCommand: Weniger sichtbare Rechnungskontrolltabs gefunden als verlangt für Auswahl: " + enabledTabs);
                    }

                    // Snapshot of every piece of view state the dialog mode changes, restored
                    // later through the dispatcher.
                    bool showHomeBefore = _showHome;
                    bool belegketteBefore = _belegkette;
                    string[] breadcrumbBefore = _breadcrumb;
                    bool isSpecialHeaderModeBefore = _isSpecialHeaderMode;
                    var tabsEnabledBefore = _rekoLieferantTabs.Select(t => t.IsEnabled).ToList();
                    var tabsSpecialHeaderModeCountBefore = _rekoLieferantTabs.Select(t => t.SpecialHeaderModeCount).ToList();
                    int activeTabBefore = ActiveTabIndex;
                    string searchTextBefore = _searchText;

                    _rekoLieferantTabs[activeTabBefore].ShowIconSuche = true;

                    // Every tab that is not part of the dialog is disabled for the duration.
                    for (int i = 0; i < _rekoLieferantTabs.Length; i++)
                    {
                        if (!enabledAndVisibleTabs.Contains(i))
                        {
                            _rekoLieferantTabs[i].IsEnabled = false;
                        }
                    }

                    IsSpecialHeaderMode = true;
                    _showHome = false;
                    _belegkette = false;
                    _breadcrumb = args.Breadcrumb;
                    UpdateBreadcrumb();

                    // Maps each dialog task to its tab index, so that the finished task can be
                    // traced back to a tab.
                    var tasks = new Dictionary<Task, int>();

                    foreach (int i in enabledAndVisibleTabs)
                    {
                        tasks.Add(_rekoLieferantTabs[i].ShowAsDialogCommand.ExecuteAsync(args), i);
                    }

                    // A hidden requested tab is logged, and the first enabled, visible tab is used
                    // instead.
                    if (_rekoLieferantTabs[args.ActiveTab].IsVisible)
                    {
                        ActiveTabIndex = args.ActiveTab;
                    }
                    else
                    {
                        _logger.LogWarning("ShowTabsAsDialogCommand: Geforderter ActiveTab ist nicht sichtbar: " + _rekoLieferantTabs[args.ActiveTab].Bezeichnung);
                        ActiveTabIndex =  enabledAndVisibleTabs.First();
                    }

                    EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Publish("");

                    if (tasks.Any())
                    {
                        // The first dialog to finish decides the result. Example: tabs 2 and 4
                        // run, and tab 4 finishes first, so args.Result becomes tab 4's
                        // DialogResult; a faulted first task gives null. Only tasks already
                        // faulted at that moment are logged.
                        Task finished = await Task.WhenAny(tasks.Keys.ToArray());

                        foreach (var errored in tasks.Keys.Where(t => t.IsFaulted))
                        {
                            _logger.LogError(errored.Exception, "Fehler beim Ausführen von ShowAsDialogCommand.");
                        }

                        if (finished.IsFaulted)
                        {
                            args.Result = null;
                        }
                        else
                        {
                            int tabIndex = tasks[finished];
                            args.Result = _rekoLieferantTabs[tabIndex].DialogResult;
                        }
                    }

                    // The restore is queued on the dispatcher at Normal priority, so it runs after
                    // the command's task has completed. It resets enabled flags, header counts,
                    // breadcrumb, search text and active tab, then closes the dialogs still open.
                    CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        for (int i = 0; i < _rekoLieferantTabs.Length; i++)
                        {
                            _rekoLieferantTabs[i].IsEnabled = tabsEnabledBefore[i];
                            _rekoLieferantTabs[i].SpecialHeaderModeCount = tabsSpecialHeaderModeCountBefore[i];
                        }

                        IsSpecialHeaderMode = isSpecialHeaderModeBefore;
                        _showHome = showHomeBefore;
                        _breadcrumb = breadcrumbBefore;
                        UpdateBreadcrumb();
                        _belegkette = belegketteBefore;

                        EventAggregator.GetEvent<RechnungskontrolleSearchTextChanged>().Publish(searchTextBefore);

                        ActiveTabIndex = activeTabBefore;

                        foreach (int i in enabledAndVisibleTabs)
                        {
                            _rekoLieferantTabs[activeTabBefore].ShowIconSuche = false;
                            _rekoLieferantTabs[i].CloseDialogCommand?.Execute(null);
                        }
                    }), DispatcherPriority.Normal);
                });

            // Handlers on the old tabs are removed before the array is replaced, so that rebuilt
            // tabs are not counted twice. On first load the array is null.
            foreach (RechnungskontrolleTabViewModel tab in _rekoLieferantTabs ?? Enumerable.Empty<RechnungskontrolleTabViewModel>())
            {
                tab.PropertyChanged -= HandleTabPropertyChanged;
            }

            // The array order fixes the tab indices used by ActiveTabIndex, ChangeToTab,
            // EnabledTabs and ActiveTab. Each tab's name and node come from the current supplier's
            // poco, indexed by document type.
            _rekoLieferantTabs = new RechnungskontrolleTabViewModel[]
            {
                AlphascheinHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Alphascheine].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Alphascheine]),
                },
                TageslieferscheineHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Tageslieferscheine].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Tageslieferscheine]),
                },
                GutschriftenHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Gutschrift].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Gutschrift]),
                },
                LastschriftenHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Lastschrift].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Lastschrift]),
                },
                RechnungenHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Rechnung].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Rechnung]),
                },
                EvidenzenHeader = new RechnungskontrolleTabViewModel()
                {
                    Bezeichnung = RekoLieferant.Poco[ArchiveNodeTyp.Evidenz].Name,
                    HasAccess = HasAccessToRechnungskontrolle,
                    RekoTab = new ArchiveNodeVM(RekoLieferant.Poco[ArchiveNodeTyp.Evidenz])
                },
            };

            // Each tab receives this view model as region context, the shared dialog command, a
            // command that publishes BelegketteEndeEvent, and the five other tabs.
            foreach (RechnungskontrolleTabViewModel tab in _rekoLieferantTabs)
            {
                tab.PropertyChanged += HandleTabPropertyChanged;
                tab.RegionContext = this;
                tab.ShowTabsAsDialogCommand = ShowTabsAsDialogCommand;
                tab.BelegketteAbbrechenCommand = new DelegateCommand(() => EventAggregator.GetEvent<BelegketteEndeEvent>().Publish());
                tab.OtherTabs = new ReadOnlyCollection<RechnungskontrolleTabViewModel>(_rekoLieferantTabs.Where(t => t != tab).ToList());
            }
        }

        private void HandleTabPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RechnungskontrolleTabViewModel tabVM = sender as RechnungskontrolleTabViewModel;

            switch (e.PropertyName)
            {
                // Stores the tab's open count under its supplier and type, creating the supplier's
                // entry if needed, then recomputes the tree badges.
                case nameof(RechnungskontrolleTabViewModel.OffeneElemente):
                    var d = _rekoLief2OffenCount.GetValueOrAddNew(tabVM.RekoLieferant.Poco);
                    d[tabVM.RekoTab.Typ] = tabVM.OffeneElemente;

                    UpdateRekoTreeCount();
                    break;
                case nameof(RechnungskontrolleTabViewModel.IsSammelfreigabeActive):
                    UpdateCanChangeLieferant(tabVM);
                    break;
                case nameof(RechnungskontrolleTabViewModel.IsNavigationEnabled):
                    UpdateCanChangeLieferant(tabVM);
                    break;
            }
        }

        /// <summary>
        /// With a tab given, only that tab's flags are checked. With null, every tab is checked,
        /// and any one with Sammelfreigabe active or navigation disabled blocks the change.
        /// Example: tab 4 starts a Sammelfreigabe, so CanChangeLieferant becomes false.
        /// </summary>
        private void UpdateCanChangeLieferant(RechnungskontrolleTabViewModel tabVM)
        {
            if (tabVM != null)
                CanChangeLieferant = tabVM.IsNavigationEnabled && !tabVM.IsSammelfreigabeActive && !_belegkette;
            else
                CanChangeLieferant = !_rekoLieferantTabs.Any(t => t.IsSammelfreigabeActive || !t.IsNavigationEnabled) && !_belegkette;
        }

        private void UpdateBreadcrumb()
        {
            // Publishes only while the view is active and a tab is selected. OnNavigatedTo
            // publishes again once the view becomes active.
            if (_activeTabIndex >= 0 && IsActive)
            {
                var ev = EventAggregator.GetEvent<BreadcrumbChangedEvent>();
                var be = new BreadcrumbStatus()
                {
                    Breadcrumb = _breadcrumb ?? new[] { "Rechnungskontrolle", RekoLieferant.Name, _rekoLieferantTabs[ActiveTabIndex].ExtendedBezeichnung },
                    ShowHome = _showHome,
                    Icon = _showHome ? null : (_belegkette ? "Belegkette" : "Suche"),
                    IsDisabled = !_showHome && !_belegkette,
                };
                ev.Publish(be);
            }
        }

        private void ActiveTabHeader_ChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RechnungskontrolleTabViewModel.ExtendedBezeichnung))
            {
                UpdateBreadcrumb();
            }
        }

        /// <summary>
        /// Picks the visible tab of the requested type, otherwise the first visible tab. If no tab
        /// is visible, First throws InvalidOperationException.
        /// </summary>
        private void SetActiveTab(ArchiveNodeTyp? goToTab)
        {
            var enumerable = _rekoLieferantTabs.WithIndex().Where(h => h.Item1.IsVisible).ToImmutableList();

            if (goToTab != null)
            {
                ActiveTabIndex = enumerable.FirstOrDefault(p => p.Item1.IsVisible && p.Item1.RekoTab.Typ == goToTab)?.Item2 ?? enumerable.First(p => p.Item1.IsVisible).Item2;
            }
            else
            {
                ActiveTabIndex = enumerable.First(p => p.Item1.IsVisible).Item2;
            }
        }

        protected override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (reason != CloseContentReason.TabClosing)
            {
                // Any close reason other than TabClosing marks the notification as confirmed.
                NotificationTyped.Confirmed = true;
            }

            return base.OnCloseContent(reason);
        }

        /// <summary>
        /// Recomputes the badge count on each supplier-tree node. Children are visited before their
        /// parents, so each parent can add up its children's totals.
        /// </summary>
        private void UpdateRekoTreeCount()
        {
            foreach (var nodeVM in ArchiveTreeModel.PostOrderList(_rekoTreeRootVm, p => p.Children))
            {
                if (nodeVM.AktivStatusCoerced == ArchiveNodeAktivStatus.Ausgeblendet)
                {
                    nodeVM.Count = 0;
                }
                else
                {
                    // A node's own count sums its types whose tab node is not hidden for that
                    // supplier, then adds its children. Example: Rechnung 3 and a hidden
                    // Gutschrift 2 give 3; a parent whose children have 3 and 4 and which has no
                    // entry of its own gives 7.
                    nodeVM.Count =
                        (_rekoLief2OffenCount.GetValueOrDefault(nodeVM.Poco)
                        ?.Where(v => _archiveTreeModel.RekoLiefNodes.TryGetValue(nodeVM.Poco, out var p) && p[v.Key].AktivStatusCoerced != ArchiveNodeAktivStatus.Ausgeblendet)
                        .Select(pair => pair.Value)
                        .Sum() ?? 0)
                        + nodeVM.Children.Sum(n => n.Count);
                }
            }
        }

        /// <summary>
        /// Jumps to a record in a supplier's tab. Types not in RekoDocumentTypes are ignored. An
        /// unknown supplier makes the indexer throw. Passing false makes the tree selection follow.
        /// </summary>
        public void GoToLieferantTabEntry(ArchiveNodePoco rekoLieferant, ArchiveNodeTyp goToTab, IFreigabeVM goToDataItem)
        {
            if (!ArchiveTreeModel.RekoDocumentTypes.ContainsKey(goToTab))
                return;

            SetRekoLieferant(_idToRekoTree[rekoLieferant], goToTab, goToDataItem, false);
        }
        #endregion
    }
}
