/*
 * Shows an archive tree of nodes and the Belege filed under them, and keeps the visible list in
 * step with the tree selection and the filter. The tree is rebuilt off the UI thread from the
 * settings service, and the previous selection is mapped onto the new node view models. All Belege
 * are loaded once into a dictionary grouped by node. Each later selection or filter change
 * refilters that cached dictionary in the background instead of reading again. A selection change
 * is debounced for 50 ms before the breadcrumb and the list update, and the documents pane follows
 * the active position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ElroZo;
using System.Windows.Threading;
using QUAVABEX.Disposable;
using QUAVABEX.Logging;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.App_.Events;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Modules.Filter;
using Prism.Regions;
using Unity;
using Unity.Resolution;

namespace JALRINIX.Client.Modules.Archive
{
  public class ArchiveViewModel :
    WindowViewModelWithDocuments<Prism.Interactivity.InteractionRequest.Confirmation, IWindowViewModel, BelegVM, BelegVM>
  {
    private readonly IEinstellungenService _einstellungenService;
    private readonly IFeatureService _featureService;
    private readonly ILoginService _loginService;
    private readonly IBelegService _belegService;
    private readonly IDocumentHelperService _dokumentHelperService;

    /// <summary>
    /// Cache of every loaded BelegVM grouped by its archive node, with keys compared by
    /// ArchiveNodePoco.KeyEqComparer. LoadPositionen replaces it as a whole and
    /// FilterLoadedDataInsteadOfReloading only reads it.
    /// </summary>
    private ImmutableDictionary<ArchiveNodePoco, ImmutableList<BelegVM>> _allPositionen;
    /// <summary>
    /// Created in OnLoadContent and disposed in OnUnloadContent. Each new filter run cancels,
    /// disposes and replaces this source, and the delayed-filter source below is handled the same
    /// way.
    /// </summary>
    private CancellationTokenSource _filterLoadDelayedCts;
    private CancellationTokenSource _delayedFilterCts;
    /// <summary>
    /// The filter seen by the last ReloadForFilter, which decides whether the tree itself must be
    /// rebuilt.
    /// </summary>
    private FilterPoco _oldFilterApplied;
    private bool _oldFilterActive;

    private ArchiveTreeModel _archiveTreeModel;
    private ArchiveNodeVM _archiveTreeRootVm;
    /// <summary>
    /// Maps a node poco to its view model in the current tree, so selections held from an earlier
    /// tree can be mapped onto the new instances.
    /// </summary>
    private ImmutableDictionary<ArchiveNodePoco, ArchiveNodeVM> _idToArchiveTree;
    private ImmutableList<ArchiveNodeVM> _archiveTreeTopItems;
    private ArchiveNodeVM _archiveTreeActive;
    private object[] _archiveTreeSelected;
    /// <summary>
    /// ChangeNode is what sets this. Any change to it starts the debounced breadcrumb and list
    /// update in ArchiveViewModel_PropertyChanged.
    /// </summary>
    private object[] _archiveTreeSelectedOrActive;

    public ImmutableList<ArchiveNodeVM> ArchiveTreeTopItems
    {
      get => _archiveTreeTopItems;
      set => SetProperty(ref _archiveTreeTopItems, value);
    }

    public ArchiveNodeVM ArchiveTreeActive
    {
      get => _archiveTreeActive;
      set => SetProperty(ref _archiveTreeActive, value);
    }


    public object[] ArchiveTreeSelected
    {
      get => _archiveTreeSelected;

      set => SetProperty(ref _archiveTreeSelected, value);
    }

    public object[] ArchiveTreeSelectedOrActive
    {
      get => _archiveTreeSelectedOrActive;
      set => SetProperty(ref _archiveTreeSelectedOrActive, value);
    }

    /// <summary>
    /// Only acts while a position is active, and passes that position's poco to the helper.
    /// </summary>
    protected override void HandleDokumenteCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (ActivePosition != null)
        _dokumentHelperService.CheckAddDocument(e, ActivePosition?.Poco);
    }

    /// <summary>
    /// Always reports true, with the active position's id or null when none is active.
    /// </summary>
    protected override (bool, int?) GetActiveKopfId()
      => (true, ActivePosition?.Id);

    protected override void LoadDokumente()
    {
      if (ActivePosition is { } beleg)
        LoadDokumente(beleg);
      else
        LoadDokumente(null);
    }

    /// <summary>
    /// With no Beleg, or a deleted one, the pane is disabled with a reason text, and the helper is
    /// still called with false.
    /// </summary>
    private void LoadDokumente(BelegVM beleg)
    {
      if (beleg == null || beleg.IsDeleted)
      {
        DokumenteEnabled = false;
        DokumenteDisabledText = beleg == null ? "Kein Beleg ausgewählt" : "Beleg ist gelöscht";
        _dokumentHelperService.LoadDokumente(Dokumente, beleg?.Poco, false);
      }
      else
      {
        DokumenteEnabled = true;
        DokumenteDisabledText = String.Empty;
        _dokumentHelperService.LoadDokumente(Dokumente, beleg.Poco);
      }
    }

    /// <summary>
    /// The document helper is resolved with a "typ" override of ZuordnungsTyp.Beleg, so its
    /// assignments are made against Belege.
    /// </summary>
    public ArchiveViewModel(IEinstellungenService einstellungenService, IFeatureService featureService,
                            ILoginService loginService, IBelegService belegService,
                            IUnityContainer container)
    {
      _einstellungenService = einstellungenService;
      _featureService = featureService;
      _loginService = loginService;
      _belegService = belegService;
      _dokumentHelperService = container.Resolve<IDocumentHelperService>(
        new ParameterOverride("typ", DocumentHelperService.ZuordnungsTyp.Beleg));
    }

    /// <summary>
    /// Both token sources must exist before the PropertyChanged handler is attached, because that
    /// handler cancels _delayedFilterCts. The current selection and active node are passed in, so
    /// reloading content restores them when they still exist.
    /// </summary>
    protected override async void OnLoadContent(bool initialLoad)
    {
      base.OnLoadContent(initialLoad);

      _filterLoadDelayedCts = new CancellationTokenSource();
      _delayedFilterCts = new CancellationTokenSource();
      PropertyChanged += ArchiveViewModel_PropertyChanged;
      EventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged);

      await LoadArchiveTree(_archiveTreeSelected, _archiveTreeActive?.Poco);
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      base.OnNavigatedTo(navigationContext);
      UpdateBreadcrumb();
    }

    /// <summary>
    /// Handlers are detached before the token sources are disposed, so no later event touches a
    /// disposed source.
    /// </summary>
    protected override void OnUnloadContent()
    {
      base.OnUnloadContent();

      PropertyChanged -= ArchiveViewModel_PropertyChanged;
      EventAggregator.GetEvent<SettingsChangedEvent>().Unsubscribe(SettingsChanged);

      _filterLoadDelayedCts.Cancel();
      _filterLoadDelayedCts.Dispose();
      _delayedFilterCts.Cancel();
      _delayedFilterCts.Dispose();
    }

    /// <summary>
    /// The tree reload runs through the dispatcher. The lambda returns a Task, so Unwrap is needed
    /// to observe and log its failure. The data reload is then started independently.
    /// </summary>
    private void SettingsChanged()
    {
      CurrentDispatcher.InvokeAsync(() => LoadArchiveTree(_archiveTreeSelected, _archiveTreeActive?.Poco),
                                     DispatcherPriority.Normal)
                        .Task
                        .Unwrap()
                        .FireAndLogException(Logger);

      ReloadDataAsyncFire();
    }

    /// <summary>
    /// Builds the tree in the background as the subtree induced by the kept nodes. The
    /// migration-error and Fibu-export system nodes are always dropped. Inactive nodes are dropped
    /// unless the filter is on with CustomFilter1 checked, and in that case the trash node is
    /// removed from the top level.
    /// </summary>
    private async Task LoadArchiveTree(object[] selectedNodes, ArchiveNodePoco activeNode)
    {
      ArchiveTreeTopItems = null; // Trigger update control
      var archiveTreeModel = _einstellungenService.GetArchiveTreeModel(false);
      var loadArchiveModelTask = Task.Run(() =>
      {
        var archiveTreeModelInducedSubtree = archiveTreeModel.GetInducedRootedSubtree(
          archiveTreeModel.AllNodes.Where(n => n.SystemGuid != ArchiveTreeService.MigrationsfehlerGuid && n.SystemGuid != ArchiveTreeService.FibuExportGuid && ((IsFiltered && FilterApplied.CustomFilter1IsChecked) || n.AktivStatusCoerced != ArchiveNodeAktivStatus.Inaktiv)));
        if (IsFiltered && FilterApplied.CustomFilter1IsChecked)
        {
          var trash = archiveTreeModelInducedSubtree.Children.SingleOrDefault(n => n.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid);
          if (trash != null)
            archiveTreeModelInducedSubtree.Children = archiveTreeModelInducedSubtree.Children.Remove(trash, ArchiveNodePoco.KeyEqComparer);
        }
        var archiveTreeRootVm = new ArchiveNodeVM(archiveTreeModelInducedSubtree);
        var idToArchiveTree = ArchiveTreeModel.PreOrderList(archiveTreeRootVm, p => p.Children)
                                             .ToImmutableDictionary(p => p.Poco, p => p,
                                                                    ArchiveNodePoco.KeyEqComparer);
        return (archiveTreeRootVm, idToArchiveTree);
      });


      // Fields are assigned only after the background build finishes, so readers never see a
      // half-built tree.
      var (archiveTreeRootVm, idToArchiveTree) = await loadArchiveModelTask;
      _archiveTreeModel = archiveTreeModel;
      _archiveTreeRootVm = archiveTreeRootVm;
      _idToArchiveTree = idToArchiveTree;
      ArchiveTreeTopItems = _archiveTreeRootVm.Children;

      // A selected node that no longer exists in the new tree is dropped. For example, with [A, B]
      // selected and B now hidden, the selection becomes [A].
      var selectedList = new List<object>();
      if (selectedNodes != null && selectedNodes.Any())
        foreach (var r in selectedNodes)
          if (r is ArchiveNodeVM node && _idToArchiveTree.TryGetValue(node.Poco, out var vm))
            selectedList.Add(vm);

      ArchiveTreeSelected = selectedList.ToArray();

      // The previous active node wins, then the first surviving selection, then the model's
      // default node. The indexer requires that default node to be in the rebuilt tree.
      if (activeNode != null)
        if (_idToArchiveTree.TryGetValue(activeNode, out var activeVm))
          ArchiveTreeActive = activeVm;
        else if (selectedList.Any())
          ArchiveTreeActive = (ArchiveNodeVM)selectedList.First();
        else
          ChangeNode(_idToArchiveTree[_archiveTreeModel.DefaultRekoLiefNode]);
      else
        ChangeNode(_idToArchiveTree[_archiveTreeModel.DefaultRekoLiefNode]);
    }

    /// <summary>
    /// A null argument changes nothing and returns the current active node. Otherwise the selection
    /// becomes just this node.
    /// </summary>
    protected ArchiveNodeVM ChangeNode(ArchiveNodeVM position)
    {
      if (position != null)
      {
        ArchiveTreeSelected = new object[] { position };
        ArchiveTreeSelectedOrActive = ArchiveTreeSelected;
        ArchiveTreeActive = position;
      }

      return ArchiveTreeActive;
    }

    /// <summary>
    /// Debounce: each change cancels the pending 50 ms delay. The continuation runs only when the
    /// delay completes, and on the synchronization context captured here, so if two changes arrive
    /// 20 ms apart, only the second updates.
    /// </summary>
    private void ArchiveViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // When one of the selected nodes or the active node changes, break delayed filter
      if (e.PropertyName == nameof(ArchiveTreeSelectedOrActive))
      {
        _delayedFilterCts.Cancel();
        _delayedFilterCts.Dispose();
        _delayedFilterCts = new CancellationTokenSource();
        var token = _delayedFilterCts.Token;
        Task.Delay(50, token).ContinueWith(task =>
        {
          UpdateBreadcrumb();
          // reload data acc. to new selection
          FilterLoadedDataInsteadOfReloading().FireAndLogException(Logger);
        }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()).FireAndLogException(Logger);
      }
    }

    /// <summary>
    /// Does nothing until a region context and a tree exist. The active node falls back to the
    /// first selected node and then to the root.
    /// </summary>
    public void UpdateBreadcrumb()
    {
      if (RegionContext == null || _archiveTreeRootVm == null)
      return;
      var active = ArchiveTreeActive ?? ArchiveTreeSelected?.FirstOrDefault() as ArchiveNodeVM ?? _archiveTreeRootVm;
      var multipleSelected = ArchiveTreeSelectedOrActive?.Length > 1;

      // The ancestor names are reversed, their first entry dropped, and "Archiv" prefixed. For
      // example, ancestors [X, Y, R] become ["Archiv", "Y", "X"]. The array always holds at least
      // "Archiv", so the last index is valid.
      var upper = new[] { "Archiv" }.Concat(ArchiveTreeModel.GetAncestors(active.Poco, true).Select(n => n.Name).Reverse().Skip(1)).ToArray();
      if (multipleSelected)
        upper[upper.Length-1] = upper[upper.Length - 1] + " et al.";
      EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(new BreadcrumbStatus
      {
        Breadcrumb = upper,
        ShowHome = true,
      });
    }

    /// <summary>
    /// CustomFilter1 shows inactive nodes in LoadArchiveTree. CustomFilter2 keeps deleted Belege,
    /// and DateFilterDisabled lifts the date range in FilterLoadedDataInsteadOfReloading.
    /// </summary>
    protected override FilterNotification CreateFilterNotification() => new FilterNotification
    {
      CustomFilter1Enabled = true,
      CustomFilter1Text = "ausgeblendete Fächer/Ordner anzeigen",
      CustomFilter2Enabled = true,
      CustomFilter2Text = "gelöschte Belege anzeigen",
      DateFilterDisabledText = "gesamten Archivzeitraum anzeigen"
    };

    /// <summary>
    /// The loading flag is set on entry and cleared when the using block ends, even if loading
    /// fails. This reads _archiveTreeModel, so LoadArchiveTree must have run before it.
    /// </summary>
    private async Task LoadPositionen()
    {
      using (new ExecuteAroundLifetime(
        () =>
        {
          IsLoadingPositionen = true;
          LoadingErrorMessage = null;
        },
        () => { IsLoadingPositionen = false; }))
      {
        await DataGridLoadingPolicy.ExecuteAsync(async _ =>
        {
          _allPositionen = await Task.Run(() =>
          {
            // Belege without a node are skipped. Those whose node is missing from the tree model
            // keep their default sort order and path.
            return _belegService.ReadAllBelege().Where(b => b.ArchiveNode != null).Select(p => new BelegVM(p))
                                .GroupBy(b => b.ArchiveNode.Poco, ArchiveNodePoco.KeyEqComparer)
                                .ToImmutableDictionary(b => b.Key, b =>
                                {
                                  // click through to access derivatives (that are not loadable from the nodes)
                                  var backbone = b.ToImmutableList();
                                  if (_archiveTreeModel.AllNodes.TryGetValue(b.Key, out var treeNode))
                                  {
                                    var (parentName, grandParentName) = CalculateTreePath(treeNode, ArchiveTreeModel.RekoDocumentTypes);
                                    foreach (var bel in backbone)
                                    {
                                      bel.SortOrderTyp = treeNode.SortIndexGlobal;
                                      // The path strings repeat for every Beleg of a node, so they
                                      // are interned.
                                      bel.TreePath = String.Intern(parentName);
                                      bel.TreePathTooltip = String.Intern(grandParentName);
                                      bel.UpdateCalcedFields_ManualPost();
                                    }
                                  }
                                  return backbone;
                                }, ArchiveNodePoco.KeyEqComparer);
          });
          // Once the cache is replaced, the current selection is refiltered against it.
          await FilterLoadedDataInsteadOfReloading();
        }, CancellationToken.None, true);
      }
    }

    /// <summary>
    /// Does nothing for filter-sync calls. The tree is rebuilt when CustomFilter1 changed, when it
    /// was checked but filtering is now off, or whenever it is checked with filtering on.
    /// </summary>
    protected override async Task ReloadForFilter(bool fromFilterSync)
    {
      if (!fromFilterSync)
      {
        if (_oldFilterApplied?.CustomFilter1IsChecked != FilterApplied?.CustomFilter1IsChecked ||
            ((_oldFilterApplied?.CustomFilter1IsChecked ?? false) && !IsFiltered) ||
            ((FilterApplied?.CustomFilter1IsChecked ?? false) && IsFiltered))
          await LoadArchiveTree(_archiveTreeSelected, _archiveTreeActive?.Poco);
        await FilterLoadedDataInsteadOfReloading();

        _oldFilterApplied = FilterApplied;
        _oldFilterActive = IsFiltered;
      }
    }

    /// <summary>
    /// The short path is the first two ancestor names reversed and joined, or "Unbekannt" if there
    /// are none. The tooltip is the full reversed list minus its first entry. For example, [A, B,
    /// C, D] gives "B &gt; A" and "C &gt; B &gt; A".
    /// </summary>
    private static (string parent, string grandParent) CalculateTreePath(ArchiveNodePoco archiveNodeDb, ImmutableDictionary<ArchiveNodeTyp, int> belegartenAuswahl)
    {
      var ancestorNameList = ArchiveTreeModel.GetAncestors(archiveNodeDb, true).Select(n => n.Name).ToArray();
      string parentName;
      var orgParentNames = ancestorNameList.Take(2).Reverse();
      if (orgParentNames.Any())
      {
        parentName = String.Join(" > ", orgParentNames);
      }
      else
      {
        parentName = "Unbekannt";
      }
      var grandParentName = String.Join(" > ", ancestorNameList.AsEnumerable().Reverse().Skip(1));
      return (parentName, grandParentName);
    }

    /// <summary>
    /// The filter, its flag, the cache and the token are captured before the background work
    /// starts, so later changes do not alter this run.
    /// </summary>
    private async Task FilterLoadedDataInsteadOfReloading()
    {
      // if there is currently delayed loading going on, cancel these and restart a new task
      _filterLoadDelayedCts.Cancel();
      _filterLoadDelayedCts.Dispose();
      _filterLoadDelayedCts = new CancellationTokenSource();
      var filterIsEnabled = IsFiltered;
      var filter = FilterApplied;
      var token = _filterLoadDelayedCts.Token;
      var allPos = _allPositionen;
      // Without a selection or with an empty cache, Positionen is left unchanged.
      if (ArchiveTreeSelectedOrActive is { } selection &&
          _allPositionen?.Any() == true)
      {
        Positionen = await Task.Run(() =>
        {
          // Each selected element must be an ArchiveNodeVM. Each selected node contributes itself
          // and every node below it.
          var selected = selection.Cast<ArchiveNodeVM>().SelectMany(vm => ArchiveTreeModel.PreOrderList(vm.Poco)).ToImmutableHashSet(ArchiveNodePoco.KeyEqComparer);
          bool isFiltered = filterIsEnabled;
          Thread.Sleep(50);
          //delayed execution of the filter, to allow responsive dual selection afterwards

          IEnumerable<BelegVM> unsorted = null;
          // When filtered, deleted Belege stay only with CustomFilter2, and the date check is
          // inclusive on both ends of the day-only Belegdatum. When unfiltered, deleted Belege are
          // excluded and there is no date limit.
          if (isFiltered)
            unsorted =
              selected.Intersect(allPos.Keys).SelectMany(r =>
                allPos[r].Where(p => 
                  (filter.CustomFilter2IsChecked || !p.IsDeleted)
                  && (filter.DateFilterDisabledIsChecked || (p.Belegdatum.Date >= filter.VonDatum && p.Belegdatum.Date <= filter.BisDatum)))
                );
          else
            unsorted = selected.Intersect(allPos.Keys).SelectMany(r => allPos[r].Where(p => !p.IsDeleted));

          // The newest Belegdatum comes first, then SortOrderTyp, then BezeichnungMitTyp.
          return new ObservableCollection<BelegVM>(unsorted.OrderByDescending(r => r.Belegdatum).ThenBy(r => r.SortOrderTyp).ThenBy(r => r.BezeichnungMitTyp));
        }, token);
      }
    }

    /// <summary>
    /// The base reload finishes before the Belege are read again.
    /// </summary>
    protected override async Task ReloadData()
    {
      await base.ReloadData();
      await LoadPositionen();
    }
  }
}
