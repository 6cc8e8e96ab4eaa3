/*
 * Drives a settings window with tabs for general settings, the archive tree, Fibu accounting,
 * e-mail, scanner, workstation, backup and channel/WaWi options. OnLoadContent reads the global
 * settings, the archive tree model, the Fibu parameters, the scanner values and the workstation
 * settings, and wraps each in its own view model. Groups of bool "IsChecked" properties act as
 * radio buttons: they are seeded from the loaded enums, and EinstellungenViewModel_PropertyChanged
 * writes the chosen value back into Data or LocalData. OKCommand_Execute validates the edited
 * archive tree, saves it in a transaction, can run supplier matching, and then stores all other
 * settings before closing. Closing for any reason other than OK writes back snapshots of the
 * default scanner and the workstation settings taken at load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ElroZo;
using EvriTia;
using QUAVABEX.Text;
using QUAVABEX.Threading;
using QUAVABEX.UI.Base.Commands;
using JALRINIX.Client.App_.Events;
using Obleza.DB;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Client.Services;
using JALRINIX.Client.Services.Impl;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Exceptions;
using JALRINIX.Common.Services.Impl;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using QUAVABEX.DataModel;
using Unity;

namespace JALRINIX.Client.Modules.Einstellungen
{
    public class EinstellungenViewModel : WindowViewModel<EinstellungenNotification>
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;

        private readonly IEinstellungenService _einstellungenService;
        private readonly ILoginService _loginService;
        private readonly IServiceInteropHelperService _serviceInteropHelperService;
        private readonly ISyncService _syncService;
        private readonly ISystemFileService _systemFileService;
        private readonly ISqlPathAccess _sqlPathAccess;
        private readonly IRechnungskontrolleService _rechnungskontrolleService;
        private readonly ILocalSettingsService _localSettingsService;
        private readonly IAlphascheinService _alphascheinService;

        /// <summary>
        /// Copy of the scanner settings taken at load. OnCloseContent hands it to
        /// SaveDefaultScanner when the dialog is left without OK.
        /// </summary>
        private EinstellungenScannerPoco _oldEinstellungenScanner;
        /// <summary>
        /// View model over a copy of the workstation settings taken at load. Edits to LocalData
        /// never reach it, so it can replace LocalData on a close that is not OK.
        /// </summary>
        private EinstellungenLokalVM _localDataOld;

        /// <summary>
        /// Placeholder shown in place of any stored password that is not blank, so the real value
        /// is never put into the view model. On OK, a field that still equals this text is replaced
        /// with the stored value fetched again from the service. Any value equal to it counts as
        /// unchanged.
        /// </summary>
        private const string PWD_GESETZT = "(gesetzt)";

        private bool _isBridalinUser;

        private bool _permissionToEdit;

        /// <summary>
        /// Only logger, txManager and einstellungenService are null-checked. loginService is used
        /// at once for IsBridalinUser and PermissionToEdit. The interop helper is created here
        /// rather than injected, and it only gets its event aggregator in OnInitialize.
        /// </summary>
        public EinstellungenViewModel(ILogger logger, ITransactionManagerSingleDS txManager,
            [Dependency("CacheAware")] IEinstellungenService einstellungenService,
            ILoginService loginService,
            ISyncService syncService, ISystemFileService systemFileService, ISqlPathAccess sqlPathAccess,
            IRechnungskontrolleService rechnungskontrolleService,
            ILocalSettingsService localSettingsService, IAlphascheinService alphascheinService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _einstellungenService = einstellungenService ?? throw new ArgumentNullException(nameof(einstellungenService));
            _loginService = loginService;
            _serviceInteropHelperService = new ServiceInteropHelperService(_logger);
            _syncService = syncService;
            _systemFileService = systemFileService;
            _sqlPathAccess = sqlPathAccess;
            _rechnungskontrolleService = rechnungskontrolleService;
            _localSettingsService = localSettingsService;
            IsBridalinUser = _loginService.GetIsBridalinUser();
            // Editing rights come straight from the superuser flag of the logged-in user.
            PermissionToEdit = _loginService.LoggedInUser.IstSuperuser;
            _alphascheinService = alphascheinService;
        }

        /// <summary>
        /// Data must be set before the LoadContent helpers run, because they read from it. The
        /// PropertyChanged handlers are attached only after every IsChecked flag has been seeded,
        /// so seeding the radio groups does not write anything back into Data or LocalData.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            var allSettings = _einstellungenService.GetEinstellungen();

            Data = new EinstellungenVM(allSettings);
            LoadContentArchiveTree();
            LoadContentDatensicherung();
            LoadContentEMail();
            LoadContentFibuKontierung();
            LoadContentBridalin();
            LoadContentScanner();
            LoadContentArbeitsplatz();

            // If StornierenArt is neither Smallest nor Youngest, neither radio is checked.
            if (Data.StornierenArt == RueckstandStornierenArt.Smallest)
            {
                SmallestRueckstandIsChecked = true;
            }
            else if (Data.StornierenArt == RueckstandStornierenArt.Youngest)
            {
                YoungestRueckstandIsChecked = true;
            }
            
            if (Data.AktionenPlanungFreigabeArt == AktionenPlanungFreigabeArt.FreigabeExplizit)
            {
                FreigabeExplizitIsChecked = true;
            }
            else if (Data.AktionenPlanungFreigabeArt == AktionenPlanungFreigabeArt.FreigabePositionswechsel)
            {
                FreigabePositionswechselIsChecked = true;
            }
            // Masks each stored password with PWD_GESETZT. A null or blank password stays as it
            // is, so the field shows empty.
            if (!string.IsNullOrWhiteSpace(Data.WebservicePassword))
            {
                Data.WebservicePassword = PWD_GESETZT;
            }
            if (!string.IsNullOrWhiteSpace(Data.OblezaPointPassword))
            {
                Data.OblezaPointPassword = PWD_GESETZT;
            }
            if (!string.IsNullOrWhiteSpace(Data.AVSPassword))
            {
                Data.AVSPassword = PWD_GESETZT;
            }

            PropertyChanged += EinstellungenViewModel_PropertyChanged;
            Data.PropertyChanged += Data_PropertyChanged;

            // The tab index is the numeric value of SettingTab. A notification without OpenTab
            // opens Allgemein (0), and OpenTab FibuKontierung gives index 2.
            if (NotificationTyped != null)
            {
                ActiveTabIndex = (int) (NotificationTyped.OpenTab ?? SettingTab.Allgemein);
            }
        }




        #region Allgemein

        public EinstellungenVM Data { get; set; }

        public bool IsBridalinUser
        {
            get => _isBridalinUser;
            set => SetProperty(ref _isBridalinUser, value);
        }    
        
        public bool PermissionToEdit
        {
            get => _permissionToEdit;
            set => SetProperty(ref _permissionToEdit, value);
        }

        #endregion Allgemein



        #region Datensicherung

        /// <summary>
        /// Set from outside before use. The backup path commands call it with the SQL path access
        /// and the current path. It returns whether a path was chosen and which one.
        /// </summary>
        public Func<ISqlPathAccess, string, (bool success, string path)> SelectSqlBackupPathRequest { get; set; }

        #endregion Datensicherung



        #region Scanner

        public EinstellungenScannerVM ScannerData { get; set; }

        #endregion Scanner



        #region Arbeitsplatz
        
        private EinstellungenLokalVM _localData;
        public EinstellungenLokalVM LocalData
        {
            get => _localData;
            set => SetProperty(ref _localData, value);
        }
        #endregion Arbeitsplatz

        #region Tab Selection

        /// <summary>
        /// The declaration order gives the integers used for ActiveTabIndex. OKCommand_Execute uses
        /// (int)FibuKontierung to jump to the Fibu tab.
        /// </summary>
        public enum SettingTab
        {
            Allgemein,
            ArchiveTree,
            FibuKontierung,
            EMail,
            Scanner,
            Arbeitsplatz,
            Datensicherung,
            Obleza,
            Bridalin
        }

        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get => _activeTabIndex;
            set => SetProperty(ref _activeTabIndex, value);
        }

        #endregion Tab Selection

        #region Allgemein

        private bool _youngestRueckstandIsChecked;

        public bool YoungestRueckstandIsChecked
        {
            get => _youngestRueckstandIsChecked;
            set => SetProperty(ref _youngestRueckstandIsChecked, value);
        }

        private bool _smallestRueckstandIsChecked;

        public bool SmallestRueckstandIsChecked
        {
            get => _smallestRueckstandIsChecked;
            set => SetProperty(ref _smallestRueckstandIsChecked, value);
        }

        private bool _freigabeExplizitIsChecked;

        public bool FreigabeExplizitIsChecked
        {
            get => _freigabeExplizitIsChecked;
            set => SetProperty(ref _freigabeExplizitIsChecked, value);
        }

        private bool _freigabePositionswechselIsChecked;

        public bool FreigabePositionswechselIsChecked
        {
            get => _freigabePositionswechselIsChecked;
            set => SetProperty(ref _freigabePositionswechselIsChecked, value);
        }

        #endregion Allgemein

        #region Archive Tree Tab

        /// <summary>
        /// The model is fetched a second time and never edited. Validation and saving compare it
        /// with the edited tree under _fullArchiveTreeRootVm.
        /// </summary>
        private ArchiveTreeModel _archiveTreeModelOld;

        /// <summary>
        /// Next id for a node added in this session. It is always negative and below every stored
        /// id, and it is decremented once for each new node or child node.
        /// </summary>
        private int _newNodeIndex;

        /// <summary>
        /// View model over the complete tree, including the nodes hidden from the settings tab. Its
        /// Poco is what gets validated and saved.
        /// </summary>
        private ArchiveNodeVM _fullArchiveTreeRootVm;

        /// <summary>
        /// Root of the filtered settings tree that the tab shows. Its DisplayedChildren are
        /// mirrored by ArchiveTreeTopItems.
        /// </summary>
        private ArchiveNodeSettingsVM _filteredArchiveTreeRootVm;

        #region Properties

        private ObservableCollection<ArchiveNodeSettingsVM> _archiveTreeTopItems;

        public ObservableCollection<ArchiveNodeSettingsVM> ArchiveTreeTopItems
        {
            get => _archiveTreeTopItems;
            set => SetProperty(ref _archiveTreeTopItems, value);
        }

        private ArchiveNodeSettingsVM _archiveTreeActive;

        /// <summary>
        /// A null value falls back to the first top-level item. The Typ-change subscription moves
        /// from the old node to the new one only when the value really changes. ArchiveTreeSelected
        /// is then forced to the one-element array [active], unless it already is that.
        /// </summary>
        public ArchiveNodeSettingsVM ArchiveTreeActive
        {
            get => _archiveTreeActive;
            set
            {
                var oldValue = _archiveTreeActive;
                value ??= ArchiveTreeTopItems.FirstOrDefault();
                if (SetProperty(ref _archiveTreeActive, value))
                {
                    if (oldValue != null) { oldValue.Node.PropertyChanged -= ArchiveTreeActiveNodePropertyChanged; }
                    if (value != null) { value.Node.PropertyChanged += ArchiveTreeActiveNodePropertyChanged; }
                }
                if (ArchiveTreeSelected?.Length != 1 || ArchiveTreeSelected[0] != value)
                {
                    ArchiveTreeSelected = new object?[] { value };
                }
            }
        }

        private object[] _archiveTreeSelected;

        /// <summary>
        /// One item makes that item the active node. Null, an empty array, or several items that
        /// include the active node collapse the selection back to [active]. Several items without
        /// the active node make the first of them active through ChangeNode. For example, selecting
        /// [X, Y] while A is active makes X active and the selection [X].
        /// </summary>
        public object[] ArchiveTreeSelected
        {
            get => _archiveTreeSelected;
            set
            {
                if (value != null && value.Length == 1)
                {
                    SetProperty(ref _archiveTreeSelected, value);
                    if (ArchiveTreeActive != value[0])
                    {
                        // This does not loop with the ArchiveTreeActive setter: that setter only
                        // reassigns the selection when it is not already exactly [value].
                        ArchiveTreeActive = (ArchiveNodeSettingsVM) value[0];
                    }
                }
                else if (value == null || value.Length == 0 || value.Length > 1 && value.Contains(ArchiveTreeActive))
                {
                    SetProperty(ref _archiveTreeSelected, new object?[] { ArchiveTreeActive });
                }
                else
                {
                    ChangeNode((ArchiveNodeSettingsVM) value.First());
                }
            }
        }

        private object[] _archiveTreeSelectedOrActive;

        public object[] ArchiveTreeSelectedOrActive
        {
            get => _archiveTreeSelectedOrActive;
            set => SetProperty(ref _archiveTreeSelectedOrActive, value);
        }

        /// <summary>
        /// AddNodeCanExec depends on the node type through CanBeSubNodeOf, so a type change on the
        /// active node has to re-query the add command.
        /// </summary>
        private void ArchiveTreeActiveNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ArchiveNodeVM.Typ)) { AddNodeCommand.RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// Flat pre-order list of the Pocos of the full tree, hidden nodes included.
        /// </summary>
        private List<ArchiveNodePoco> FullArchiveTreeVms => ArchiveTreeModel.PreOrderList(_fullArchiveTreeRootVm.Poco);

        #endregion Properties


        #region Button Commands

        public DelegateCommandBase AddNodeCommand { get; set; }

        public ICommand ImportRekoLieferantenCommand { get; set; }

        public ICommand RemoveNodeCommand { get; set; }

        /// <summary>
        /// Values start at 1. The command parameter is nullable, and AddNodeCanExec returns false
        /// for null.
        /// </summary>
        public enum NodeAdd
        {
            /// <summary>Add before the active node</summary>
            Before = 1,
            /// <summary>Add after the active node</summary>
            After = 2,
            /// <summary>Add as child of the active node</summary>
            AsSubNode = 3
        }

        public ICommand MoveNodeUpCommand { get; set; }

        public ICommand MoveNodeDownCommand { get; set; }

        #endregion Button Commands

        /// <summary>
        /// Builds the editable tree, the baseline model and the tree commands. The commands are
        /// created here rather than in OnInitialize because their CanExecute reads the tree state
        /// set up just above.
        /// </summary>
        private void LoadContentArchiveTree()
        {
            ArchiveTreeTopItems = new ObservableCollection<ArchiveNodeSettingsVM>();

            _archiveTreeModelOld = _einstellungenService.GetArchiveTreeModel();

            var archiveTreeModel = _einstellungenService.GetArchiveTreeModel();

            _fullArchiveTreeRootVm = new ArchiveNodeVM(archiveTreeModel.RootNode);

            // Picks the start id for new nodes. With stored ids 1..40 it gives min(0, -1) = -1.
            // With a smallest id of -3 it gives -4. Min throws if AllNodes is empty.
            _newNodeIndex = Math.Min(archiveTreeModel.AllNodes.Min(n => n.Id) - 1, -1);


            // Keeps the nodes the tab may show: no special Reko leaves, no migration-error node,
            // and none of the types RekoLieferantProdukt, Fibu or Scanner. model2Subtree is keyed
            // by Poco. The excluded nodes stay in the full tree and are saved with it.
            archiveTreeModel.GetInducedRootedSubtree(
                archiveTreeModel.AllNodes.Where(n => !n.IsRekoLieferantSpecialLeaf)
                    .Where(n => n.SystemGuid != ArchiveTreeService.MigrationsfehlerGuid)
                    .Where(n => n.Typ != ArchiveNodeTyp.RekoLieferantProdukt
                                && n.Typ != ArchiveNodeTyp.Fibu
                                && n.Typ != ArchiveNodeTyp.Scanner),
                out var model2Subtree);

            // Builds the settings view model only over the full-tree VMs whose Poco is in the kept
            // subtree. Hidden nodes therefore have no settings view model and cannot be selected.
            _filteredArchiveTreeRootVm = ArchiveNodeSettingsVM.Create(_fullArchiveTreeRootVm,
                ArchiveTreeModel
                    .PreOrderList(_fullArchiveTreeRootVm, p => p.Children)
                    .Where(n => model2Subtree.ContainsKey(n.Poco)),
                IsBridalinUser);
            // The filtered root is not shown; its displayed children are the top-level items.
            // MoveNodeExec, AddNodeExec and RemoveNodeExec keep this list in step with those
            // children by hand.
            ArchiveTreeTopItems = new ObservableCollection<ArchiveNodeSettingsVM>(_filteredArchiveTreeRootVm.DisplayedChildren);
            // Throws if the filtered tree has no top-level item.
            ChangeNode(ArchiveTreeTopItems[0]);

            // ObservesProperty re-evaluates AddNodeCanExec and, below, RemoveNodeCanExec each time
            // ArchiveTreeActive changes.
            AddNodeCommand = new AsyncDelegateCommand<NodeAdd?>(AddNodeExec, AddNodeCanExec)
                .ObservesProperty(() => ArchiveTreeActive);
            // The import command is enabled only while IsBridalinUser is true.
            ImportRekoLieferantenCommand = new AsyncDelegateCommand(ImportRekoLieferantenExec)
                .ObservesCanExecute(() => IsBridalinUser);
            RemoveNodeCommand = new AsyncDelegateCommand(RemoveNodeExec, RemoveNodeCanExec)
                .ObservesProperty(() => ArchiveTreeActive);
            MoveNodeUpCommand = new DelegateCommand(() => MoveNodeExec(true));
            MoveNodeDownCommand = new DelegateCommand(() => MoveNodeExec(false));
        }

        /// <summary>
        /// The service signals problems by throwing. A UserFriendlyErrorException yields its own
        /// message, and any other exception yields a generic one. Both are titled "Archivstruktur",
        /// and null means the tree is valid.
        /// </summary>
        private async Task<ValidationError> OnValidateArchiveTree()
        {
            try
            {
                _einstellungenService.UpdateArchiveTreeModelValidate(_archiveTreeModelOld, _fullArchiveTreeRootVm.Poco);
                return null;
            }
            catch (UserFriendlyErrorException e)
            {
                Logger.LogInformation(e, "Validierung des Archivbaums hat fehler zurückgemeldet.");
                return new ValidationError(e.UserFriendlyMessage, "Archivstruktur");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Validierung des Archivbaums hat unerwartete Fehler zurückgemeldet.");
                return new ValidationError("Beim überprüfen der Archivstruktur ist ein Fehler aufgetreten.", "Archivstruktur");
            }
        }

        /// <summary>
        /// Must run inside the transaction that OKCommand_Execute opens. The returned flag decides
        /// whether supplier matching runs afterwards.
        /// </summary>
        private bool OnSaveArchiveTree()
        {
            return _einstellungenService.UpdateArchiveTreeModel(_archiveTreeModelOld, _fullArchiveTreeRootVm.Poco);
        }

        /// <summary>
        /// Sets the selection before the active node, so the ArchiveTreeActive setter finds the
        /// selection already matching. A null position changes nothing and returns the current
        /// active node.
        /// </summary>
        private ArchiveNodeSettingsVM ChangeNode(ArchiveNodeSettingsVM position)
        {
            if (position != null)
            {
                ArchiveTreeSelected = new object[] { position };
                ArchiveTreeActive = position;
            }

            return ArchiveTreeActive;
        }

        /// <summary>
        /// Checks CanExec again, so a call with a bad argument does nothing. For Before and After
        /// the new node goes under the active node's parent; for AsSubNode it goes under the active
        /// node itself.
        /// </summary>
        private Task AddNodeExec(NodeAdd? arg)
        {
            if (!AddNodeCanExec(arg))
            {
                return Task.CompletedTask;
            }

            // Cannot be null when AddNodeCanExec returns true
            ArchiveNodeSettingsVM target = arg == NodeAdd.AsSubNode
                ? ArchiveTreeActive
                : ArchiveTreeActive!.Parent!;

            // New nodes start active, of type Lieferanten, with the default Reko supplier
            // configuration and the next negative id.
            var newNode = new ArchiveNodePoco
                              {
                                  Id = _newNodeIndex--,
                                  AktivStatus = ArchiveNodeAktivStatus.Aktiv,
                                  AktivStatusCoerced = ArchiveNodeAktivStatus.Aktiv,
                                  Typ = ArchiveNodeTyp.Lieferanten,
                                  RekoLieferantConfig = RekoLieferantConfigPoco.CreateDefault()
                              };
            // The generated sub nodes also get fresh negative ids. With _newNodeIndex at -4, the
            // node gets -4 and its children -5, -6 and so on in order.
            newNode.CreateRekoSubNodes(false, false, true, true);

            foreach (var child in newNode.Children)
            {
                child.Id = _newNodeIndex--;
            }

            var newVm = new ArchiveNodeVM(newNode);
            // Special Reko leaves are left out of the new settings view model, as they are in the
            // filtered tree, so the user cannot select them.
            var newSettingsVm = ArchiveNodeSettingsVM.Create(newVm,
                ArchiveTreeModel.PreOrderList(newVm, p => p.Children).Where(n => !n.Poco.IsRekoLieferantSpecialLeaf), IsBridalinUser);
            newSettingsVm.IsNewlyAddedNode = true;

            switch (arg)
            {
                case NodeAdd.Before:
                {
                    // The second argument of AddAsChild is the sibling to insert after, and null
                    // puts the node first, as the move helpers also use it. Before takes the last
                    // displayed sibling ahead of the active node; if the active node is first,
                    // that is null.
                    newSettingsVm.AddAsChild(target, target.DisplayedChildren.TakeWhile(x => x != ArchiveTreeActive).LastOrDefault());
                    break;
                }
                case NodeAdd.After:
                {
                    newSettingsVm.AddAsChild(target, ArchiveTreeActive);
                    break;
                }
                case NodeAdd.AsSubNode:
                {
                    // As a sub node, the new node is appended after the active node's last
                    // displayed child.
                    newSettingsVm.AddAsChild(target, target.DisplayedChildren.LastOrDefault());
                    break;
                }
            }

            // Under a RekoGenericOrdnerArchiv parent, Lieferanten is preferred; elsewhere
            // RekoGenericOrdnerRechnung. If the preferred type is not offered, the first offered
            // type is used, and if none is offered, Migrationsfehler.
            newSettingsVm.Node.Typ = (newSettingsVm.Parent!.Node.Typ == ArchiveNodeTyp.RekoGenericOrdnerArchiv
                    ? newSettingsVm.ListArchiveNodeTyp.FirstOrDefault(x => x.Item1 == ArchiveNodeTyp.Lieferanten)?.Item1
                    : newSettingsVm.ListArchiveNodeTyp.FirstOrDefault(x => x.Item1 == ArchiveNodeTyp.RekoGenericOrdnerRechnung)?.Item1)
                    ?? newSettingsVm.ListArchiveNodeTyp.FirstOrDefault()?.Item1
                    ?? ArchiveNodeTyp.Migrationsfehler;

            // A node placed directly under the filtered root must also be inserted into
            // ArchiveTreeTopItems, at the same index it has among the root's displayed children.
            if (newSettingsVm.Parent == _filteredArchiveTreeRootVm)
            {
                ArchiveTreeTopItems.Insert(_filteredArchiveTreeRootVm.DisplayedChildren.IndexOf(newSettingsVm), newSettingsVm);
            }
            ChangeNode(newSettingsVm);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Adding is allowed only where a RekoGenericOrdnerRechnung node could be a sub node of the
        /// would-be parent. That parent is the active node's parent for Before/After and the active
        /// node for AsSubNode. With no active node, null is passed to CanBeSubNodeOf.
        /// </summary>
        private bool AddNodeCanExec(NodeAdd? arg)
        {
            return arg switch
            {
                null => false,
                NodeAdd.Before or NodeAdd.After =>
                    ArchiveNodePoco.CanBeSubNodeOf(ArchiveNodeTyp.RekoGenericOrdnerRechnung, ArchiveTreeActive?.Parent?.Node.Poco),
                NodeAdd.AsSubNode =>
                    ArchiveNodePoco.CanBeSubNodeOf(ArchiveNodeTyp.RekoGenericOrdnerRechnung, ArchiveTreeActive?.Node.Poco),
                _ => throw new ArgumentOutOfRangeException(nameof(arg), arg, null)
            };
        }

        /// <summary>
        /// Only nodes with a parent can be removed, and only if every child in the full tree is a
        /// special Reko leaf. A node with no children passes, because All is true on an empty set.
        /// </summary>
        private bool RemoveNodeCanExec()
        {
            var activeNode = ArchiveTreeActive;
            return activeNode?.Parent != null && activeNode.Node.Children.All(c => c.Poco.IsRekoLieferantSpecialLeaf);
        }

        /// <summary>
        /// The service returns a message when the node must stay, and that message is shown.
        /// Otherwise the parent becomes active first, so the removed node is no longer selected.
        /// Then a top-level node is taken out of ArchiveTreeTopItems, and finally the node is
        /// removed from the tree.
        /// </summary>
        private async Task RemoveNodeExec()
        {
            var activeNode = ArchiveTreeActive;
            try
            {
                var msg = _einstellungenService.CanRemoveNodeFromArchiveTreeModel(activeNode.Node.Poco);
                if (msg != null)
                {
                    await this.ShowMessageBox(msg, MessageType.Info, null);
                    return;
                }

                ChangeNode(activeNode.Parent!
                    ?? ArchiveTreeTopItems.FirstOrDefault(x => x != activeNode));

                // Parent.Parent is null only when the parent is the filtered root, which means the
                // node is a top-level item.
                if (activeNode.Parent!.Parent == null)
                {
                    ArchiveTreeTopItems.Remove(activeNode);
                }

                activeNode.Remove();
            }
            catch (UserFriendlyErrorException e)
            {
                await this.HandleUserFriendlyErrorException(e);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unerwarteter Fehler beim Validieren des Archivbaums.");
                await this.ShowMessageBox("Beim Überprüfen der Archivstruktur ist ein Fehler aufgetreten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Info, null);
            }
        }

        /// <summary>
        /// The file must exist and the user must confirm before the import runs. On success the
        /// helper calls OkAndClose, which closes the window without going through OK, so other
        /// unsaved edits are dropped, as the prompt says.
        /// </summary>
        private async Task ImportRekoLieferantenExec()
        {
            var filePath = ImportChooseFile();
            if (filePath == null || !File.Exists(filePath))
            {
                return;
            }

            var result = await this.ShowMessageBox("Sollen die Lieferanten aus der gewählten Datei importiert\nwerden und die Einstellungen dafür geschlossen (verworfen) werden?", MessageType.Question, null, MessageBoxButton.ButtonsYesNo);
            if (result != MessageBoxButton.ButtonYes)
            {
                return;
            }
            try
            {
                await _serviceInteropHelperService.ImportAddDirektlieferanten(OkAndClose, filePath);
                _logger.LogInformation(new EventId(0, "DatenImport"), "Daten wurden Importiert => ImportAddDirektlieferanten: " + filePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Beim Import der Daten ist ein Fehler aufgetreten.");
                await this.ShowMessageBox("Beim Import der Daten ist ein Fehler aufgetreten, Logfiles prüfen.", MessageType.Error, "Obleza Digital");
            }
            return;
            // Queues the publish and the close on CurrentDispatcher, whatever thread the helper
            // calls from. Exceptions from that queued work are logged by FireAndLogException.
            void OkAndClose()
            {
                TaskTools.FireAndLogException(CurrentDispatcher.InvokeAsync(() =>
                {
                    EventAggregator.GetEvent<SettingsChangedEvent>().Publish();
                    CloseCommand.Execute();
                }).Task, Logger);
            }
        }

        /// <summary>
        /// Returns the chosen file path, or null when the dialog is cancelled.
        /// </summary>
        internal static string? ImportChooseFile()
        {
            var openFileDialog = new OpenFileDialog
                                     {
                                         Title = "Direktlieferanten Import Datei",
                                         CheckFileExists = true,
                                         CheckPathExists = true,
                                         DefaultExt = "xlsx",
                                         Filter = "xlsx files (*.xlsx)|*.xlsx",
                                         FilterIndex = 2,
                                         RestoreDirectory = true,
                                         ReadOnlyChecked = true,
                                         ShowReadOnly = true
                                     };
            return openFileDialog.ShowDialog() == true ? openFileDialog.FileName : null;
        }

        /// <summary>
        /// Moves the active node one step up or down among its displayed siblings. If the neighbour
        /// can hold it, the node moves into that neighbour. At the end of its sibling list it moves
        /// out to the grandparent, just before or just after its old parent.
        /// </summary>
        private void MoveNodeExec(bool upward)
        {
            #region Local helper methods

            // Example: for siblings [A, B, C], moving C up looks at B. If C can be a sub node of
            // B, C becomes B's last child. Otherwise C is removed and reinserted after
            // DisplayedChildren[index-1] = A, giving [A, C, B].
            bool moveInsideCurrentSubtree(ArchiveNodeSettingsVM node, bool up)
            {
                var parent = node.Parent!;
                var index = parent.DisplayedChildren.IndexOf(node);
                if (index == -1)
                {
                    throw new InvalidOperationException("Child was not found in its parent, therefore the tree is broken.");
                }
                if (up && index <= 0 || !up && index >= parent.DisplayedChildren.Length - 1)
                {
                    // Would move out of current subtree. Caller has to move/readd next
                    // item to higher parent, which might mean leaving the subtree frame
                    return false;
                }
                index = up ? index - 1 : index + 1;

                var newSibling = parent.DisplayedChildren[index];

                if (node.Node.Poco.CanBeSubNodeOf(newSibling.Node.Poco))
                {
                    // Swap is within the current subtree
                    node.Remove();
                    // Moving up, the node becomes the new sibling's last child. Moving down, null
                    // makes it the first child.
                    node.AddAsChild(newSibling, up ? newSibling.DisplayedChildren.LastOrDefault() : null);
                }
                else
                {
                    node.Remove();
                    // This reads the list after the node was removed. Moving down, A in [A, B, C]
                    // gives index 1; after removal the list is [B, C], so index-1 picks B and the
                    // result is [B, A, C]. Moving up, C gives index 1; after removal the list is
                    // [A, B], so index-1 picks A and the result is [A, C, B].
                    var prevSibling = index == 0
                        ? null
                        : parent.DisplayedChildren[index - 1];
                    node.AddAsChild(parent, prevSibling);
                }

                return true;
            }

            // Example: the grandparent has [P, Q] and the node is the last child of P. Moving down
            // leaves index 0, so the node goes after P: [P, node, Q]. Moving up from P's first
            // child gives index -1, so null puts it before P: [node, P, Q].
            void reParentToAncestor(ArchiveNodeSettingsVM node, bool up)
            {
                var grandParent = node.Parent!.Parent!;

                var index = grandParent.DisplayedChildren.IndexOf(node.Parent);
                if (index == -1)
                {
                    throw new InvalidOperationException("Child was not found in its parent, therefore the tree is broken.");
                }

                index = up
                    ? index - 1
                    : index;
                node.Remove();
                var prevSibling = index == -1
                    ? null
                    : grandParent.DisplayedChildren[index];
                node.AddAsChild(grandParent, prevSibling);
            }

            #endregion Local helper methods

            try
            {
                var node = ArchiveTreeActive;
                // The root node has no parent, so it cannot move.
                if (node?.Parent == null)
                {
                    // No selection or root node: nothing to move
                    return;
                }

                // Remember whether the node was a top-level item before moving
                var oldIsChildOfRootNode = node.Parent?.Parent == null;

                if (!moveInsideCurrentSubtree(node, upward))
                {
                    // The node is already at the edge of the top-level list. A top-level node has
                    // no grandparent to move to, so it stays where it is.
                    if (node.Parent.Parent == null)
                    {
                        // Abort, because the node cannot be moved beyond the root node
                        return;
                    }

                    reParentToAncestor(node, upward);
                }

                if (node.Parent == null)
                {
                    // We just moved the node above, which should never move it beyond
                    // the root level. So we just verify that we haven't broken the tree.
                    throw new Exception("Der verschobene Knoten ist zur Wurzel geworden, was niemals möglich sein sollte.");
                }

                // Check whether the node is a top-level item after moving ...
                var isChildOfRootNode = node.Parent?.Parent == null;

                // ... and update the top-level items list accordingly
                if (oldIsChildOfRootNode && isChildOfRootNode)
                {
                    // Shuffle node inside the top level items collection to "simulate"
                    // movement of the node inside the tree.
                    ArchiveTreeTopItems.Remove(node);
                    // Example: top-level [A, B, C] where B moves up and A cannot hold B. The
                    // root's children become [B, A, C], so B is removed from the list and
                    // reinserted at index 0.
                    ArchiveTreeTopItems.Insert(_filteredArchiveTreeRootVm.DisplayedChildren.IndexOf(node), node);
                }
                else if (oldIsChildOfRootNode != isChildOfRootNode)
                {
                    // A former top-level item is now nested below another item, so it
                    // has to leave the top-level collection to avoid repetitions.
                    if (oldIsChildOfRootNode)
                    {
                        ArchiveTreeTopItems.Remove(node);
                    }

                    // A nested item became a top-level item, so it has to be added
                    // to the top-level collection.
                    else
                    {
                        ArchiveTreeTopItems.Insert(_filteredArchiveTreeRootVm.DisplayedChildren.IndexOf(node), node);
                    }
                }

                ChangeNode(node);
                GC.Collect(1, GCCollectionMode.Optimized, false, false);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Fehler beim Verschieben des Knoten.");
            }
        }

        #endregion Tab: Archiv-Struktur

        #region Tab: Arbeitsplatz

        /// <summary>
        /// Radio group for the workstation theme, linked to LocalData.RechnungskontrolleTheme
        /// through EinstellungenViewModel_PropertyChanged.
        /// </summary>
        private bool _lightModeIsChecked;

        private bool _mediumModeIsChecked;

        private bool _darkModeIsChecked;

        public bool LightModeIsChecked
        {
            get => _lightModeIsChecked;
            set => SetProperty(ref _lightModeIsChecked, value);
        }

        public bool MediumModeIsChecked
        {
            get => _mediumModeIsChecked;
            set => SetProperty(ref _mediumModeIsChecked, value);
        }

        public bool DarkModeIsChecked
        {
            get => _darkModeIsChecked;
            set => SetProperty(ref _darkModeIsChecked, value);
        }

        /// <summary>
        /// Persists the workstation settings currently held in LocalData. It is called by
        /// OKCommand_Execute after the archive tree has been saved.
        /// </summary>
        private void SaveArbeitsplatzEinstellungen()
        {
            _localSettingsService.SaveArbeitsplatzEinstellungen(LocalData.Poco);
        }

        /// <summary>
        /// LocalData wraps the loaded object, and _localDataOld wraps a separate copy for restoring
        /// on cancel. For a theme outside the three known values only the Light radio is checked:
        /// the handler is attached later, so LocalData keeps its theme until the user picks one.
        /// </summary>
        private void LoadContentArbeitsplatz()
        {
            var poco = _localSettingsService.LoadArbeitsplatzEinstellungen();
            LocalData = new EinstellungenLokalVM(poco);
            _localDataOld = new EinstellungenLokalVM(poco.Copy());
            
            if (LocalData.RechnungskontrolleTheme == GuiThemeEnum.Light)
            {
                LightModeIsChecked = true;
            }
            else if (LocalData.RechnungskontrolleTheme == GuiThemeEnum.Medium)
            {
                MediumModeIsChecked = true;
            }
            else if (LocalData.RechnungskontrolleTheme == GuiThemeEnum.Dark)
            {
                DarkModeIsChecked = true;
            }
            else
            {
                LightModeIsChecked = true;
            }
        }

        #endregion Tab: Arbeitsplatz

        #region Tab: Datensicherung

        /// <summary>
        /// The backup-route password gets the same masking as the other passwords.
        /// OKCommand_Execute encrypts a newly typed one.
        /// </summary>
        private void LoadContentDatensicherung()
        {
            if (!string.IsNullOrWhiteSpace(Data.SicherungsstreckeKennwort))
            {
                Data.SicherungsstreckeKennwort = PWD_GESETZT;
            }
        }

        public DelegateCommand SelectSicherungsstreckePathCommand { get; set; }

        private void SelectSicherungsstreckePathCommand_Execute()
        {
            // Writes the path back only when a path was chosen, with surrounding whitespace
            // trimmed.
            var (success, path) = SelectSqlBackupPathRequest(_sqlPathAccess, Data.SicherungsstreckePfad);
            if (success)
            {
                Data.SicherungsstreckePfad = path.Trim();
            }
        }

        public DelegateCommand SelectDatensicherungPathCommand { get; set; }

        private void SelectDatensicherungPathCommand_Execute()
        {
            var (success, path) = SelectSqlBackupPathRequest(_sqlPathAccess, Data.BackupPath);
            if (success)
            {
                Data.BackupPath = path.Trim();
            }
        }

        #endregion Tab: Datensicherung

        #region Tab: E-Mail

        private bool _mailAutoIsChecked;

        public bool MailAutoIsChecked
        {
            get => _mailAutoIsChecked;
            set => SetProperty(ref _mailAutoIsChecked, value);
        }

        private bool _mailOutlookIsChecked;

        public bool MailOutlookIsChecked
        {
            get => _mailOutlookIsChecked;
            set => SetProperty(ref _mailOutlookIsChecked, value);
        }

        private bool _mailOwaIsChecked;

        public bool MailOwaIsChecked
        {
            get => _mailOwaIsChecked;
            set => SetProperty(ref _mailOwaIsChecked, value);
        }

        private bool _mailThunderBirdIsChecked;

        public bool MailThunderBirdIsChecked
        {
            get => _mailThunderBirdIsChecked;
            set => SetProperty(ref _mailThunderBirdIsChecked, value);
        }

        /// <summary>
        /// If EmailDienst is none of the four listed modes, no radio is checked.
        /// </summary>
        private void LoadContentEMail()
        {
            if (Data.EmailDienst == ExchangeMode.Auto)
            {
                MailAutoIsChecked = true;
            }
            else if (Data.EmailDienst == ExchangeMode.Outlook)
            {
                MailOutlookIsChecked = true;
            }
            else if (Data.EmailDienst == ExchangeMode.OWA)
            {
                MailOwaIsChecked = true;
            }
            else if (Data.EmailDienst == ExchangeMode.Thunderbird)
            {
                MailThunderBirdIsChecked = true;
            }
        }

        #endregion Tab: E-Mail

        #region Tab: Fibu-Kontierung

        /// <summary>
        /// Single throws unless the list holds exactly one parameter set for each of the
        /// Vertriebsweg ids 0, 10, 20 and 30.
        /// </summary>
        private void LoadContentFibuKontierung()
        {
            var list = _einstellungenService.GetFibuParameter();

            Fibu0 = new FibuParameterVM(list.Single(v => v.Vertriebsweg.Id == 0));
            Fibu10 = new FibuParameterVM(list.Single(v => v.Vertriebsweg.Id == 10));
            Fibu20 = new FibuParameterVM(list.Single(v => v.Vertriebsweg.Id == 20));
            Fibu30 = new FibuParameterVM(list.Single(v => v.Vertriebsweg.Id == 30));

            if (Data.FibuExportEntwurf == FibuExportEntwurfEnum.Sofort)
            {
                FibuExportEntwurfSofortIsChecked = true;
            }
            else if (Data.FibuExportEntwurf == FibuExportEntwurfEnum.Keinen)
            {
                FibuExportEntwurfKeinenIsChecked = true;
            }
            else if (Data.FibuExportEntwurf == FibuExportEntwurfEnum.Agendaeintrag)
            {
                FibuExportEntwurfAgendaeintragIsChecked = true;
            }
        }

        public FibuParameterVM Fibu0 { get; set; }

        public FibuParameterVM Fibu10 { get; set; }

        public FibuParameterVM Fibu20 { get; set; }

        public FibuParameterVM Fibu30 { get; set; }

        /// <summary>
        /// Set to true by OKCommand_Execute when the Fibu export path fails its check, so the view
        /// can move focus to that field.
        /// </summary>
        private bool? _isExportFibuPathFocused;

        public bool? IsExportFibuPathFocused
        {
            get => _isExportFibuPathFocused;
            set => SetProperty(ref _isExportFibuPathFocused, value);
        }

        private bool _fibuExportEntwurfSofortIsChecked;

        public bool FibuExportEntwurfSofortIsChecked
        {
            get => _fibuExportEntwurfSofortIsChecked;
            set => SetProperty(ref _fibuExportEntwurfSofortIsChecked, value);
        }

        private bool _fibuExportEntwurfKeinenIsChecked;

        public bool FibuExportEntwurfKeinenIsChecked
        {
            get => _fibuExportEntwurfKeinenIsChecked;
            set => SetProperty(ref _fibuExportEntwurfKeinenIsChecked, value);
        }

        private bool _fibuExportEntwurfAgendaeintragIsChecked;

        public bool FibuExportEntwurfAgendaeintragIsChecked
        {
            get => _fibuExportEntwurfAgendaeintragIsChecked;
            set => SetProperty(ref _fibuExportEntwurfAgendaeintragIsChecked, value);
        }


        public DelegateCommand OpenFileBrowserCommand { get; set; }

        /// <summary>
        /// Opens in the current export path only if that path checks as valid. A chosen folder that
        /// fails VerifyPath shows an error and leaves Data.FibuExportPath unchanged.
        /// </summary>
        private async void OpenFileBrowserCommand_Execute()
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (_systemFileService.VerifyPath(Data.FibuExportPath) == PathEnum.ValidPath)
                {
                    fbd.SelectedPath = Data.FibuExportPath;
                }
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (_systemFileService.VerifyPath(fbd.SelectedPath) == PathEnum.ValidPath)
                    {
                        Data.FibuExportPath = fbd.SelectedPath;
                        return;
                    }
                    await this.ShowMessageBox("Der angegebene Pfad kann nicht verwendet werden.", MessageType.Error, "Obleza Digital");
                }
            }
        }

        public ICommand OpenSaveFileBrowserCommand { get; set; }

        private void OpenSaveFileBrowserCommand_Execute()
        {
            var dlg = GetExportFileFromDialog();
            if (dlg.ShowDialog() == true)
            {
                Data.ExportStandardPfad = dlg.FileName;
            }
        }

        /// <summary>
        /// IfEmptyThen(null) turns an empty stored path into null, so the file name falls back to
        /// "Export". The initial directory comes from the directory part of the stored path. The
        /// path is only stored, so overwriting is not prompted.
        /// </summary>
        private SaveFileDialog GetExportFileFromDialog()
        {
            var saveFileDialog = new SaveFileDialog
                                     {
                                         Title = "Export Datei",
                                         CheckPathExists = true,
                                         OverwritePrompt = false,
                                         FileName = Data.ExportStandardPfad.IfEmptyThen(null) ?? "Export",
                                         DefaultExt = "csv",
                                         Filter = "csv files (*.csv)|*.csv",
                                         FilterIndex = 2,
                                         RestoreDirectory = true,
                                         InitialDirectory = Path.GetDirectoryName(Data.ExportStandardPfad.IfEmptyThen(null))
                                     };
            return saveFileDialog;
        }


        public DelegateCommand OKCommand { get; set; }


        /// <summary>
        /// Only the archive tree is validated before saving.
        /// </summary>
        protected async Task<ValidationError> OnValidate()
        {
            return await OnValidateArchiveTree();
        }

        /// <summary>
        /// The order is: validate, prepare passwords, save the archive tree in a transaction,
        /// optionally run matching, store the settings, Fibu, scanner and workstation data, then
        /// close. A validation error with a null message aborts without showing anything.
        /// </summary>
        private async void OKCommand_Execute()
        {
            var validationErrors = await OnValidate();
            if (validationErrors != null)
            {
                if (validationErrors.Message != null)
                {
                    await this.ShowMessageBox(validationErrors.Message, MessageType.Error, validationErrors.Title);
                }
                return;
            }

            // Works on a copy, so Data keeps showing the placeholder while trimming and encryption
            // happen only in the copy that gets saved.
            var newData = Data.Poco.Copy();
            newData.WebserviceIDF = newData.WebserviceIDF?.Trim();
            newData.WebserviceUser = newData.WebserviceUser?.Trim();

            // Example: a password field still showing "(gesetzt)" is replaced with the stored
            // password read again from the service. A newly typed value is trimmed, and null stays
            // null.
            if (newData.WebservicePassword == PWD_GESETZT)
            {
                newData.WebservicePassword = _einstellungenService.GetEinstellungen().WebservicePassword;
            }
            else
            {
                newData.WebservicePassword = newData.WebservicePassword?.Trim();
            }
            if (newData.OblezaPointPassword == PWD_GESETZT)
            {
                newData.OblezaPointPassword = _einstellungenService.GetEinstellungen().OblezaPointPassword;
            }
            else
            {
                newData.OblezaPointPassword = newData.OblezaPointPassword?.Trim();
            }
            if (newData.AVSPassword == PWD_GESETZT)
            {
                newData.AVSPassword = _einstellungenService.GetEinstellungen().AVSPassword;
            }
            else
            {
                newData.AVSPassword = newData.AVSPassword?.Trim();
            }

            // Same placeholder rule for the backup-route password. A new value that is not blank
            // is trimmed and then encrypted before saving. A blank value is saved as it is.
            if (newData.SicherungsstreckeKennwort == PWD_GESETZT)
            {
                newData.SicherungsstreckeKennwort = _einstellungenService.GetEinstellungen().SicherungsstreckeKennwort;
            }
            else if (!string.IsNullOrWhiteSpace(newData.SicherungsstreckeKennwort))
            {
                newData.SicherungsstreckeKennwort = newData.SicherungsstreckeKennwort.Trim();
                // Hartverdrahteter IV und Schlüssel - auch im Installer, bitte bei Anpassungen beachten
                var IV = new byte[16];
                var key = new byte[32];
                // The text is encrypted and decrypted again. Only if the round trip gives back the
                // same text is the ciphertext kept. Otherwise an error is shown and saving stops
                // before any transaction is opened.
                using (var aesCrypt = new RijndaelHelper(key, IV))
                {
                    var encrypted = aesCrypt.Encrypt(newData.SicherungsstreckeKennwort);
                    if (aesCrypt.Decrypt(encrypted) != newData.SicherungsstreckeKennwort)
                    {
                        await MessageBoxRequest.Raise(new MessageBoxNotification("Fehler beim Speichern des Passworts der Sicherungsstrecke!", MessageType.Error));
                        return;
                    }
                    newData.SicherungsstreckeKennwort = encrypted;
                }
            }

            var matchingNecessary = false;

            // The transaction covers only the archive tree save. All settings written after the
            // commit are stored outside it.
            _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
            try
            {
                matchingNecessary = OnSaveArchiveTree();
                _txManager.CommitTransaction();
            }
            catch (UserFriendlyErrorException e)
            {
                // The rollback is passed as a callback to the error handler, which is left to run
                // it. The method then returns without saving anything else.
                await this.HandleUserFriendlyErrorException(e, () => { _txManager.RollbackTransaction(); });
                return;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fehler beim Speichern der Einstellungen.");
                _txManager.RollbackTransaction();
                await this.ShowMessageBox("Fehler beim Speichern der Einstellungen.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Info, null);
                return;
            }

            if (matchingNecessary)
            {
                // Runs matching in a wait dialog that cannot be cancelled. A failure is reported,
                // but saving continues, since the archive tree is already committed.
                var matchingWithErrorsNotification = await WaitDialogRequest.Raise(new WaitViewNotification
                {
                    Content = "Die Zuordnung der Wareneingänge und Evidenzen zu Lieferanten wird durchgeführt.",
                    Title = "Zuordnung der Wareneingänge und Evidenzen",
                    Work = (_, _) => _alphascheinService.PerformWareneingangAndEvidenzMatching(),
                    CanCancel = false,
                });
                if (matchingWithErrorsNotification.Exception != null)
                {
                    await this.ShowMessageBox(
                        "Fehler bei der Zuordnung der Wareneingänge und Evidenzen zu Lieferanten. Versuchen Sie es später erneut, indem Sie eine manuelle Synchronisation starten.\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                        MessageType.Error,
                        "Obleza Digital");
                }
            }

            // After the settings are stored, the sync service refreshes its state and clears its
            // capability cache, so it picks up the new values.
            _einstellungenService.Set(newData);
            _syncService.TryUpdateState();
            _syncService.ResetCapabilityCache();

            // Turning off Rechnungskontrolle triggers the service's cleanup at once during saving.
            if (!newData.RechnungskontrolleAktiv)
            {
                _rechnungskontrolleService.CleanUpRechnungskontrolle();
            }

            _einstellungenService.Set(Fibu0.Poco);
            _einstellungenService.Set(Fibu10.Poco);
            _einstellungenService.Set(Fibu20.Poco);
            _einstellungenService.Set(Fibu30.Poco);

            SaveEinstellungenScanner(ScannerData.Poco);

            SaveArbeitsplatzEinstellungen();

            // An invalid Fibu export path while file export is active blocks only the closing.
            // Everything above is already saved. The user is sent to the Fibu tab and the path
            // field is focused.
            if (!Data.FibuDateiExportAktiv || _systemFileService.VerifyPath(Data.FibuExportPath) == PathEnum.ValidPath)
            {
                EventAggregator.GetEvent<SettingsChangedEvent>().Publish();
                await CloseView(CloseContentReason.OnOk);
            }
            else
            {
                ActiveTabIndex = (int)SettingTab.FibuKontierung;
                await this.ShowMessageBox("Der angegebene Pfad für den Fibu-Export ist nicht gültig.", MessageType.Error, "Obleza Digital");
                IsExportFibuPathFocused = true;
            }
        }

        #endregion Tab: Fibu-Kontierung

        #region Tab: Bridalin

        private void LoadContentBridalin()
        {
            // ReleaseChannel has no change notification, so it keeps the value read here.
            // ChangeChannelCommand_Execute does not update it and shuts the application down
            // instead.
            ReleaseChannel = Data.Channel;
            WaWiTyp = Data.WawiTyp.ToString();
        }

        public string ReleaseChannel { get; set; }

        private string _waWiTyp;

        public string WaWiTyp
        {
            get => _waWiTyp;
            set => SetProperty(ref _waWiTyp, value); 
        }
        private bool? _isStartDatumFocused;

        public bool? IsStartDatumFocused
        {
            get => _isStartDatumFocused;
            set => SetProperty(ref _isStartDatumFocused, value);
        }


        public DelegateCommand ResetCommand { get; set; }

        /// <summary>
        /// Three confirmations, where the third defaults to Yes, meaning keep the data.
        /// ResetDataEvent is published only for Yes, Yes, No. Cancel at any step returns. Every
        /// other path, including a No at the first or second prompt, focuses the start date.
        /// </summary>
        private async void ResetCommand_Execute()
        {
            var btnResult = await this.ShowMessageBox("Möchten Sie die Rechnungskontrolle zurücksetzen? Dabei gehen alle Daten verloren!", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonNo, MessageBoxButton.ButtonCancel);
            if (btnResult == MessageBoxButton.ButtonYes)
            {
                btnResult = await this.ShowMessageBox("Möchten Sie die Daten wirklich zurücksetzen?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonNo, MessageBoxButton.ButtonCancel);
                if (btnResult == MessageBoxButton.ButtonYes)
                {
                    btnResult = await this.ShowMessageBox("Möchten Sie ihre Daten behalten?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonYes, MessageBoxButton.ButtonCancel);
                    if (btnResult == MessageBoxButton.ButtonNo)
                    {
                        EventAggregator.GetEvent<ResetDataEvent>().Publish();
                    }
                    else if (btnResult == MessageBoxButton.ButtonCancel)
                    {
                        return;
                    }
                }
                else if (btnResult == MessageBoxButton.ButtonCancel)
                {
                    return;
                }
            }
            else if (btnResult == MessageBoxButton.ButtonCancel)
            {
                return;
            }
            IsStartDatumFocused = true;
        }

        public DelegateCommand ChangeChannelCommand { get; set; }

        /// <summary>
        /// Refused on a client installation. The chosen button is mapped by its position in the
        /// list to a channel string, for example "Präsentation" to "Praes" and "Produktiv" to
        /// "Prod". The last button cancels.
        /// </summary>
        private async void ChangeChannelCommand_Execute()
        {
            if (Fixwerte.IsClientInstallation())
            {
                await this.ShowMessageBox("Der Channel kann nur direkt am Server geändert werden. Bitte melden Sie sich direkt am Server an.", MessageType.Error, "Obleza Digital");
                return;
            }

            var lst = new List<MessageBoxButton> {
                new MessageBoxButton("Dev", 0),
                new MessageBoxButton("Test", 0),
                new MessageBoxButton("Beta", 0),
                new MessageBoxButton("Präsentation", 0),
                new MessageBoxButton("Produktiv", 1),
                new MessageBoxButton("Abbrechen", 0)
            };

            var btnResult = await this.ShowMessageBox("Welchen Channel möchten Sie zukünftig verwenden?", MessageType.Question, "Obleza Digital", lst, lst.Last(), lst.Last());

            var bDelete = false;
            if (btnResult != lst.Last())
            {
                string newChannel;

                if (btnResult == lst[0])
                {
                    newChannel = "Dev";
                }
                else if (btnResult == lst[1])
                {
                    newChannel = "Test";
                }
                else if (btnResult == lst[2])
                {
                    newChannel = "Beta";
                }
                else if (btnResult == lst[3])
                {
                    newChannel = "Praes";
                }
                else if (btnResult == lst[4])
                {
                    newChannel = "Prod";
                }
                else
                {
                    return;
                }

                // Same three-step confirmation as ResetCommand_Execute. Only Yes, Yes, No sets
                // bDelete, and Cancel at any step aborts the channel change.
                btnResult = await this.ShowMessageBox("Möchten Sie die Datenbank zurücksetzen? Dabei gehen alle Daten verloren!", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonNo, MessageBoxButton.ButtonCancel);
                if (btnResult == MessageBoxButton.ButtonYes)
                {
                    btnResult = await this.ShowMessageBox("Möchten Sie die Daten wirklich zurücksetzen?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonNo, MessageBoxButton.ButtonCancel);
                    if (btnResult == MessageBoxButton.ButtonYes)
                    {
                        btnResult = await this.ShowMessageBox("Möchten Sie ihre Daten behalten?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNoCancel, MessageBoxButton.ButtonYes, MessageBoxButton.ButtonCancel);
                        if (btnResult == MessageBoxButton.ButtonNo)
                        {
                            bDelete = true;
                        }
                        else if (btnResult == MessageBoxButton.ButtonCancel)
                        {
                            return;
                        }
                    }
                    else if (btnResult == MessageBoxButton.ButtonCancel)
                    {
                        return;
                    }
                }
                else if (btnResult == MessageBoxButton.ButtonCancel)
                {
                    return;
                }

                try
                {
                    // Shutdown runs first, then the optional table drop and the channel change.
                    // The application then exits after the info message. Any failure is logged and
                    // shown, and the application keeps running.
                    DocumentManager.ClientAliveSystem_Shutdown();

                    if (bDelete)
                    {
                        await _serviceInteropHelperService.DropDBTables();
                    }

                    await _serviceInteropHelperService.ChangeReleaseChannel(newChannel);

                    await this.ShowMessageBox("Die Anwendung wird jetzt beendet, um den Channel zu wechseln.\nDieser Vorgang dauert einige Minuten. Dabei wird Obleza Digital automatisch neu installiert.\nDer Vorgang ist abgeschlossen, wenn das Obleza Digital neu installiert wurde\nund der Obleza Digital Datendienst wieder läuft.", MessageType.Info, "Obleza Digital");
                    System.Windows.Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Beim Wechseln des Release-Channels ist ein Fehler aufgetreten.");
                    await this.ShowMessageBox("Beim Wechseln des Release-Channels ist ein Fehler aufgetreten.", MessageType.Error, "Obleza Digital");
                }
            }
        }

        public DelegateCommand ChangeWaWiTypCommand { get; set; }

        /// <summary>
        /// The buttons are compared by instance to find the answer. The new WaWi type goes only
        /// into Data and is stored with OK. The restart notice appears only when the type differs
        /// from the one before the prompt.
        /// </summary>
        private async void ChangeWaWiTypCommand_Execute()
        {
            var wawiTypOld = Data.WawiTyp;

            var btnAIT1 = new MessageBoxButton("AIT1", -1);
            var btnAIT2 = new MessageBoxButton("AIT2", -1);
            var btnAvs = new MessageBoxButton("AVS", -1);
            var btnApotronik = new MessageBoxButton("Apotronik", -1);
            var btnUnknown = new MessageBoxButton("Unbekannt", -1);
            var lst = new List<MessageBoxButton>
                          {
                              btnAIT1,
                              btnAIT2,
                              btnAvs,
                              btnApotronik,
                              btnUnknown,
                              MessageBoxButton.ButtonCancel
                          };

            var btnResult = await this.ShowMessageBox("Welchen WaWi-Typ möchten Sie verwenden?", MessageType.Question, "Obleza Digital", lst, lst.Last(), lst.Last());

            if (btnResult != MessageBoxButton.ButtonCancel)
            {
                if (btnResult == btnAIT1)
                {
                    Data.WawiTyp = WawiTyp.AIT1_10;
                }
                else if (btnResult == btnAIT2)
                {
                    Data.WawiTyp = WawiTyp.AIT2;
                }
                else if (btnResult == btnAvs)
                {
                    Data.WawiTyp = WawiTyp.AVS;
                }
                else if (btnResult == btnApotronik)
                {
                    Data.WawiTyp = WawiTyp.Apotronik;
                }
                else if (btnResult == btnUnknown)
                {
                    Data.WawiTyp = WawiTyp.Unbekannt;
                }
            }
            // Refreshed on every path, including cancel, where it just shows the unchanged type
            // again.
            WaWiTyp = Data.WawiTyp.ToString();

            if (wawiTypOld != Data.WawiTyp)
            {
                await this.ShowMessageBox(
                    "Bitte starten Sie nach dem Übernehmen der Einstellungen den Dienst\n\"Obleza Digital Datendienst\" am Server neu und starten Sie danach\nalle Clients neu, auf denen Obleza Digital installiert ist.",
                    MessageType.Info,
                    "Obleza Digital");
            }
        }

        #endregion Tab: Bridalin

        #region Tab: Scanner

        private void LoadContentScanner()
        {
            // The scanner values come from the static DocumentConsts and ScanConsts. The load-time
            // copy is kept for restoring the default scanner on cancel.
            ScannerData = LoadEinstellungenScanner();
            _oldEinstellungenScanner = ScannerData.Poco.Copy();

            // Needs the lists built in OnInitialize, so OnInitialize must run before
            // OnLoadContent. A value with no matching entry leaves the selection null.
            SelectedRotateAuswahl = ListRotateAuswahl.FirstOrDefault(a => a.Item1 == ScannerData.RotateEnumValue);
            SelectedDocumentHandlingAuswahl = ListDocumentHandlingAuswahl.FirstOrDefault(a => a.Item1 == ScannerData.DokumentenEinzug);
        }

        public Prism.Commands.DelegateCommand SelectScannerCommand { get; set; }

        private async void SelectScannerCommand_Execute()
        {
            // The default scanner is reloaded even when selection fails, so ScannerData always
            // shows the current saved default.
            var cmdResult = await ScanDAL.HDScan.ScanProcessHelper.DoScannerSelectionAsync(System.Threading.CancellationToken.None);
            if (!cmdResult.IsSuccess)
            {
                await this.ShowMessageBox(cmdResult.Message, MessageType.Error, cmdResult.Title);
            }
            RelaodDefaultScanner();
        }

        public DelegateCommand ResetHelligkeitCommand { get; set; }

        /// <summary>
        /// Restores the brightness offsets 0, -70 and 100. The change notification for ScannerData
        /// makes bindings read its values again.
        /// </summary>
        private void ResetHelligkeitCommand_Execute()
        {
            ScannerData.HelligkeitOffset = 0;
            ScannerData.HelligkeitOffsetDark = -70;
            ScannerData.HelligkeitOffsetLight = 100;
            RaisePropertyChanged(nameof(ScannerData));
        }

        List<Tuple<ElroZo.DocumentConsts.DocumentRotateAuswahl, string>> _listRotateAuswahl;

        public List<Tuple<ElroZo.DocumentConsts.DocumentRotateAuswahl, string>> ListRotateAuswahl
        {
            get => _listRotateAuswahl;
            set => SetProperty(ref _listRotateAuswahl, value);
        }

        Tuple<ElroZo.DocumentConsts.DocumentRotateAuswahl, string> _selectedRotateAuswahl;

        /// <summary>
        /// The chosen display text is looked up among the dictionary values and its key is stored.
        /// If the text is not found, FirstOrDefault returns the default pair, and its key is
        /// stored.
        /// </summary>
        public Tuple<ElroZo.DocumentConsts.DocumentRotateAuswahl, string> SelectedRotateAuswahl
        {
            get => _selectedRotateAuswahl;
            set
            {
                if (SetProperty(ref _selectedRotateAuswahl, value))
                {
                    ScannerData.RotateEnumValue = EinstellungenScannerVM
                                                      .ScannerRotateFilterDictionary
                                                      .FirstOrDefault(x => x.Value == SelectedRotateAuswahl.Item2)
                                                      .Key;
                }
            }
        }

        List<Tuple<int, string>> _listDocumentHandlingAuswahl;

        public List<Tuple<int, string>> ListDocumentHandlingAuswahl
        {
            get => _listDocumentHandlingAuswahl;
            set => SetProperty(ref _listDocumentHandlingAuswahl, value);
        }

        Tuple<int, string> _selectedDocumentHandlingAuswahl;

        /// <summary>
        /// Same reverse lookup for the document feed: the selected text is mapped back to its key
        /// in ScannerDocumentHandlingFilterDictionary.
        /// </summary>
        public Tuple<int, string> SelectedDocumentHandlingAuswahl
        {
            get => _selectedDocumentHandlingAuswahl;
            set
            {
                if (SetProperty(ref _selectedDocumentHandlingAuswahl, value))
                {
                    ScannerData.DokumentenEinzug =
                        EinstellungenScannerVM.ScannerDocumentHandlingFilterDictionary.FirstOrDefault(
                            x => x.Value == SelectedDocumentHandlingAuswahl.Item2).Key;
                }
            }
        }

        #endregion Tab: Scanner

        #region Tab: Scanner Logic

        /// <summary>
        /// The values are read from the static DocumentConsts and ScanConsts right after
        /// LoadScannerSettings(false), so that call must come first.
        /// </summary>
        private EinstellungenScannerVM LoadEinstellungenScanner()
        {
            _localSettingsService.LoadScannerSettings(false);
            return new EinstellungenScannerVM(new EinstellungenScannerPoco
                                                {
                                                    DefaultScanner = DocumentConsts.DefaultScanner,
                                                    DefaultScannerName = DocumentConsts.DefaultScannerName,
                                                    Rotate = (int) DocumentConsts.Rotate,
                                                    HelligkeitOffset = ScanConsts.HelligkeitOffset,
                                                    HelligkeitOffsetDark = ScanConsts.HelligkeitOffsetDark,
                                                    HelligkeitOffsetLight = ScanConsts.HelligkeitOffsetLight,
                                                    DokumentenEinzug = DocumentConsts.DokumentenEinzug
                                                });
        }

        /// <summary>
        /// Reloads with the true flag and copies only the default scanner id and name into
        /// ScannerData. The other scanner edits stay as they are.
        /// </summary>
        private void RelaodDefaultScanner()
        {
            _localSettingsService.LoadScannerSettings(true);
            ScannerData.DefaultScannerName = DocumentConsts.DefaultScannerName;
            ScannerData.DefaultScanner = DocumentConsts.DefaultScanner;
            RaisePropertyChanged(nameof(ScannerData));
        }

        /// <summary>
        /// Writes every scanner field into the static constants first, because
        /// SaveScannerSettings(false) takes no values and is called after them.
        /// </summary>
        private void SaveEinstellungenScanner(EinstellungenScannerPoco poco)
        {
            DocumentConsts.DefaultScanner = poco.DefaultScanner;
            DocumentConsts.DefaultScannerName = poco.DefaultScannerName;
            DocumentConsts.Rotate = (ElroZo.DocumentConsts.DocumentRotateAuswahl)poco.Rotate;
            ScanConsts.HelligkeitOffset = poco.HelligkeitOffset;
            ScanConsts.HelligkeitOffsetDark = poco.HelligkeitOffsetDark;
            ScanConsts.HelligkeitOffsetLight = poco.HelligkeitOffsetLight;
            DocumentConsts.DokumentenEinzug = poco.DokumentenEinzug;

            _localSettingsService.SaveScannerSettings(false);
        }

        /// <summary>
        /// Writes back only the default scanner id and name, and saves with the true flag.
        /// </summary>
        private void SaveDefaultScanner(EinstellungenScannerPoco poco)
        {
            DocumentConsts.DefaultScanner = poco.DefaultScanner;
            DocumentConsts.DefaultScannerName = poco.DefaultScannerName;
            _localSettingsService.SaveScannerSettings(true);
        }

        #endregion Tab: Scanner Logic

        #region Window Events

        /// <summary>
        /// When closing without OK, the default scanner from the load-time snapshot is saved again
        /// and LocalData is replaced by its load-time copy.
        /// </summary>
        protected override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (reason != CloseContentReason.OnOk)
            {
                SaveDefaultScanner(_oldEinstellungenScanner);
                LocalData = _localDataOld;
            }

            return base.OnCloseContent(reason);
        }

        /// <summary>
        /// Creates the commands that do not depend on loaded data. It also gives the interop helper
        /// its event aggregator and builds the rotate and feed lists that LoadContentScanner
        /// searches.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            OKCommand = new DelegateCommand(OKCommand_Execute);
            ResetCommand = new DelegateCommand(ResetCommand_Execute);

            _serviceInteropHelperService.SetEventAggregator(EventAggregator);
            OpenFileBrowserCommand = new DelegateCommand(OpenFileBrowserCommand_Execute);
            OpenSaveFileBrowserCommand = new DelegateCommand(OpenSaveFileBrowserCommand_Execute);
            SelectDatensicherungPathCommand = new DelegateCommand(SelectDatensicherungPathCommand_Execute);
            SelectSicherungsstreckePathCommand = new DelegateCommand(SelectSicherungsstreckePathCommand_Execute);
            ChangeChannelCommand = new DelegateCommand(ChangeChannelCommand_Execute);
            ChangeWaWiTypCommand = new DelegateCommand(ChangeWaWiTypCommand_Execute);
            SelectScannerCommand = new DelegateCommand(SelectScannerCommand_Execute);
            ResetHelligkeitCommand = new DelegateCommand(ResetHelligkeitCommand_Execute);

            
            ListRotateAuswahl = EinstellungenScannerVM.ScannerRotateFilterDictionary.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToList();
            ListDocumentHandlingAuswahl = EinstellungenScannerVM.ScannerDocumentHandlingFilterDictionary.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToList();
        }

        /// <summary>
        /// Applies a radio group to the model. Only a flag turning true writes its value, so the
        /// false notification from the radio that was unchecked is ignored.
        /// </summary>
        private void EinstellungenViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MailAutoIsChecked):
                    if (MailAutoIsChecked)
                    {
                        Data.EmailDienst = ExchangeMode.Auto;
                    }
                    break;
                case nameof(MailOutlookIsChecked):
                    if (MailOutlookIsChecked)
                    {
                        Data.EmailDienst = ExchangeMode.Outlook;
                    }
                    break;
                case nameof(MailOwaIsChecked):
                    if (MailOwaIsChecked)
                    {
                        Data.EmailDienst = ExchangeMode.OWA;
                    }
                    break;
                case nameof(MailThunderBirdIsChecked):
                    if (MailThunderBirdIsChecked)
                    {
                        Data.EmailDienst = ExchangeMode.Thunderbird;
                    }
                    break;

                case nameof(SmallestRueckstandIsChecked):
                    if (SmallestRueckstandIsChecked)
                    {
                        Data.StornierenArt = RueckstandStornierenArt.Smallest;
                    }
                    break;
                case nameof(YoungestRueckstandIsChecked):
                    if (YoungestRueckstandIsChecked)
                    {
                        Data.StornierenArt = RueckstandStornierenArt.Youngest;
                    }
                    break;

                case nameof(FibuExportEntwurfSofortIsChecked):
                    if (FibuExportEntwurfSofortIsChecked)
                    {
                        Data.FibuExportEntwurf = FibuExportEntwurfEnum.Sofort;
                    }
                    break;
                case nameof(FibuExportEntwurfKeinenIsChecked):
                    if (FibuExportEntwurfKeinenIsChecked)
                    {
                        Data.FibuExportEntwurf = FibuExportEntwurfEnum.Keinen;
                    }
                    break;
                case nameof(FibuExportEntwurfAgendaeintragIsChecked):
                    if (FibuExportEntwurfAgendaeintragIsChecked)
                    {
                        Data.FibuExportEntwurf = FibuExportEntwurfEnum.Agendaeintrag;
                    }
                    break;

                case nameof(FreigabeExplizitIsChecked):
                    if (FreigabeExplizitIsChecked)
                    {
                        Data.AktionenPlanungFreigabeArt = AktionenPlanungFreigabeArt.FreigabeExplizit;
                    }
                    break;

                case nameof(FreigabePositionswechselIsChecked):
                    if (FreigabePositionswechselIsChecked)
                    {
                        Data.AktionenPlanungFreigabeArt = AktionenPlanungFreigabeArt.FreigabePositionswechsel;
                    }
                    break;

                case nameof(LightModeIsChecked):
                    if (LightModeIsChecked)
                    {
                        LocalData.RechnungskontrolleTheme = GuiThemeEnum.Light;
                    }
                    break;
                case nameof(MediumModeIsChecked):
                    if (MediumModeIsChecked)
                    {
                        LocalData.RechnungskontrolleTheme = GuiThemeEnum.Medium;
                    }
                    break;
                case nameof(DarkModeIsChecked):
                    if (DarkModeIsChecked)
                    {
                        LocalData.RechnungskontrolleTheme = GuiThemeEnum.Dark;
                    }
                    break;
            }
        }

        /// <summary>
        /// Turning a Sap or Erp webservice back on while a deactivation reason is stored asks the
        /// user first. Yes clears the reason. No sets the flag back to false, and that raises this
        /// handler again without a prompt. The prompt is queued on the dispatcher rather than shown
        /// inside the change notification.
        /// </summary>
        private void Data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Data.SapWebserviceActive):
                    if (!string.IsNullOrWhiteSpace(Data.SapWebserviceDeactivationField) && Data.SapWebserviceActive)
                    {
                        CurrentDispatcher.InvokeAsync(async () =>
                        {
                            if (await this.ShowMessageBox("Das Abrufen wurde aus folgendem Grund deaktiviert: \n" + Data.SapWebserviceDeactivationField + "\n" + "Sind Sie sicher, dass Sie den Abruf aktivieren wollen?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonYes)
                            {
                                Data.SapWebserviceDeactivationField = null;
                            }
                            else
                            {
                                Data.SapWebserviceActive = false;
                            }
                        });
                    }
                    break;

                case nameof(Data.ErpWebserviceActive):
                    if (!string.IsNullOrWhiteSpace(Data.ErpWebserviceDeactivationField) && Data.ErpWebserviceActive)
                    {
                        CurrentDispatcher.InvokeAsync(async () =>
                        {
                            if (await this.ShowMessageBox("Das Abrufen wurde aus folgendem Grund deaktiviert: \n" + Data.ErpWebserviceDeactivationField + "\n" + "Sind Sie sicher, dass Sie den Abruf aktivieren wollen?", MessageType.Warning, "Obleza Digital", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonNo) == MessageBoxButton.ButtonYes)
                            {
                                Data.ErpWebserviceDeactivationField = null;
                            }
                            else
                            {
                                Data.ErpWebserviceActive = false;
                            }
                        });
                    }
                    break;

                case nameof(Data.AVSTraceEnabled):
                    if (Data.AVSTraceEnabled)
                    {
                        // Shown each time the AVS trace flag turns true.
                        this.ShowMessageBox("Nicht vergessen, das Trace-Log nach Gebrauch wieder zu deaktivieren!", MessageType.Info, "Achtung");
                    }
                    break;
            }
        }

        #endregion Window Events
    }
}
