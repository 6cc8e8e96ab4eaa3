/*
 * Base view model for document screens that builds the shared commands and dialog requests and
 * leaves the real work to subclasses through abstract and virtual hooks. Each command's
 * can-execute check combines the same guards (no dialog open, positions not loading, navigation
 * enabled) with a hook. Most hooks default to a disabled no-op, so a subclass turns a feature on
 * by overriding that pair. The command handlers finish by setting IsDataGridFocused. Two helpers
 * hold the shared flows: creating a document through a placeholder row and dialog, and moving
 * documents to another supplier while navigation is blocked.
 */
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services;
using JALRINIX.Services;
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Rechnungskontrolle
{
    /// <summary>
    /// PosVM is the row type handed to the base class. Rows are also treated as IFreigabeVM
    /// wherever commands receive them or ExecuteCreateBeleg casts the placeholder.
    /// </summary>
    public abstract class BelegBaseViewModel<PosVM> : RechnungskontrolleBaseViewModel<PosVM, IFreigabeVM>
    {
        /// <summary>
        /// All commands are built here. Their predicates read base-class state, so each
        /// ObservesProperty chain names the properties whose change notifications make the command
        /// re-query its can-execute state. A property that changes without being listed here does
        /// not refresh the button until something else triggers a re-query.
        /// </summary>
        public BelegBaseViewModel(IEinstellungenService einstellungenService) : base(einstellungenService)
        {
            // Approval stays possible while IsSammelfreigabeActive is set, because the predicate
            // does not test it. After the async work, IsDataGridFocused is set to true so the grid
            // gets focus back.
            FreigabeCommand = new AsyncDelegateCommand<IFreigabeVM>(
                async x => { await Freigabe(x); IsDataGridFocused = true; },
                x => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && FreigabeCanExec(x)
            ).ObservesProperty(() => SelectedOrActivePositionen).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);
            // Unlike approval, revoking is blocked outright while IsSammelfreigabeActive is true,
            // even if FreigabeAufhebenCanExec would allow it.
            FreigabeAufhebenCommand = new AsyncDelegateCommand<IFreigabeVM>(
                async x => { await FreigabeAufheben(x); IsDataGridFocused = true; },
                x => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && !IsSammelfreigabeActive && FreigabeAufhebenCanExec(x)
            ).ObservesProperty(() => SelectedOrActivePositionen).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);
            // This is a single toggle command. Its enabled state and its action both come from the
            // FreigabeOrAufheben pair below, so the button is only enabled when one of the two
            // actions would actually run.
            FreigabeOrAufhebenCommand = new AsyncDelegateCommand<IFreigabeVM>(
                async x => { await FreigabeOrAufhebenExec(x); IsDataGridFocused = true; },
                x => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && FreigabeOrAufhebenCanExec(x)
            ).ObservesProperty(() => SelectedOrActivePositionen).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);

            // This command has no parameter and passes null to the hook. The ForPos variant below
            // passes the command parameter instead. Both re-query on ActivePosition rather than
            // SelectedOrActivePositionen.
            CreateEvidenzCommand = new AsyncDelegateCommand(
                () => ExecuteCreateEvidenz(null),
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteCreateEvidenz(null)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);
            CreateEvidenzForPosCommand = new AsyncDelegateCommand<IFreigabeVM>(
                ExecuteCreateEvidenz,
                x => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteCreateEvidenz(x)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);

            EvidenzStreichenCommand = new AsyncDelegateCommand(
                () => ExecuteShowEvidenzStreichen(null),
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteShowEvidenzStreichen(null)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);
            EvidenzStreichenForPosCommand = new AsyncDelegateCommand<IFreigabeVM>(
                ExecuteShowEvidenzStreichen,
                x => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteShowEvidenzStreichen(x)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);


            // The remark command takes no parameter and depends only on the abstract
            // ShowBemerkungCanExec beside the shared guards.
            BemerkungCommand = new AsyncDelegateCommand(
                ShowBemerkungExecute,
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && ShowBemerkungCanExec()
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);

            // The command parameter is forwarded as the document to ExecuteCreateBeleg(object).
            // CanExecuteCreateBeleg ignores it, so enablement never depends on which document is
            // passed.
            BelegErstellenCommand = new AsyncDelegateCommand<object>(
                ExecuteCreateBeleg,
                document => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteCreateBeleg()
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);
            BelegBearbeitenCommand = new AsyncDelegateCommand(
                ExecuteModifyBeleg,
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteModifyBeleg()
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);
            BelegLoeschenCommand = new AsyncDelegateCommand(
                ExecuteDeleteBeleg,
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteDeleteBeleg()
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);

            // Each of the three move commands is disabled while IsSammelfreigabeActive is true.
            // Each one forwards the raw command parameter to its hook.
            WareneingangVerschiebenCommand = new AsyncDelegateCommand<object>(
                WareneingangVerschieben,
                w => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && !IsSammelfreigabeActive && CanExecuteWeVerschieben(w)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);
            WareneingangVerschiebenZuLieferantCommand = new AsyncDelegateCommand<object>(
                ExecuteWeVerschiebenZuLieferant,
                w => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && !IsSammelfreigabeActive && CanExecuteWeVerschiebenZuLieferant(w)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);
            BelegVerschiebenZuLieferantCommand = new AsyncDelegateCommand<object>(
                ExecuteBelegVerschiebenZuLieferant,
                b => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && !IsSammelfreigabeActive && CanExecuteBelegVerschiebenZuLieferant(b)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);
            // The two split commands share the same hooks and differ only in the
            // LieferscheinHerausloesenArt they pass: Position here and Belegkopf for the billing
            // variant.
            BelegAufteilenCommandWarenEingang = new AsyncDelegateCommand(
                () => ExecuteBelegAufteilen(LieferscheinHerausloesenArt.Position),
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteBelegAufteilen(LieferscheinHerausloesenArt.Position)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);
            BelegAufteilenCommandAbrechnung = new AsyncDelegateCommand(
                () => ExecuteBelegAufteilen(LieferscheinHerausloesenArt.Belegkopf),
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && CanExecuteBelegAufteilen(LieferscheinHerausloesenArt.Belegkopf)
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled);

            // Creating suppliers is also blocked during Sammelfreigabe. Its hook defaults to
            // false, so the command stays disabled unless a subclass overrides it.
            CreateLieferantenCommand = new AsyncDelegateCommand(
                ExecuteCreateLieferanten,
                () => !IsDialog && !IsLoadingPositionen && IsNavigationEnabled && !IsSammelfreigabeActive && CanExecuteCreateLieferanten()
            ).ObservesProperty(() => ActivePosition).ObservesProperty(() => IsDialog).ObservesProperty(() => IsLoadingPositionen).ObservesProperty(() => IsNavigationEnabled).ObservesProperty(() => IsSammelfreigabeActive);

            // Dialog requests are created once and raised by the helpers below. Only
            // VerschiebenZuLieferantViewRequest uses CloseContentStrategy; all the others use
            // CloseViewStrategy.
            CreateEvidenzViewRequest = new DialogInteractionRequest<EvidenzNotification>(new CloseViewStrategy());
            BemerkungViewRequest = new DialogInteractionRequest<BemerkungNotification>(new CloseViewStrategy());
            EvidenzStreichenViewRequest = new DialogInteractionRequest<EvidenzStreichenNotification>(new CloseViewStrategy());
            BelegErstellenViewRequest = new DialogInteractionRequest<BelegNotification>(new CloseViewStrategy());
            VerschiebenZuLieferantViewRequest = new DialogInteractionRequest<VerschiebenZuLieferantNotification>(new CloseContentStrategy());
            BelegAufteilenViewRequest = new DialogInteractionRequest<BelegAufteilenNotification>(new CloseViewStrategy());
        }

        /// <summary>
        /// These abstract hooks for approval, revoke and remark have no default, so every concrete
        /// subclass must supply them.
        /// </summary>
        protected abstract Task Freigabe(IFreigabeVM freigabeVM);
        protected abstract bool FreigabeCanExec(IFreigabeVM freigabeVM);

        protected abstract Task FreigabeAufheben(IFreigabeVM freigabeVM);
        protected abstract bool FreigabeAufhebenCanExec(IFreigabeVM freigabeVM);

        protected abstract bool ShowBemerkungCanExec();
        protected abstract Task ShowBemerkungExecute();

        /// <summary>
        /// Approval takes priority. If FreigabeCanExec returns true, Freigabe runs even when revoke
        /// would also be allowed. Otherwise FreigabeAufheben runs only when Sammelfreigabe is
        /// inactive and FreigabeAufhebenCanExec is true. When neither applies, the result is a
        /// completed task and nothing happens.
        /// </summary>
        protected Task FreigabeOrAufhebenExec(IFreigabeVM freigabeVM)
            => FreigabeCanExec(freigabeVM) ? Freigabe(freigabeVM) : (!IsSammelfreigabeActive && FreigabeAufhebenCanExec(freigabeVM) ? FreigabeAufheben(freigabeVM) : Task.CompletedTask);
        /// <summary>
        /// This must stay logically identical to the branch conditions in FreigabeOrAufhebenExec.
        /// If they differ, the toggle button could be enabled while its action silently does
        /// nothing.
        /// </summary>
        protected bool FreigabeOrAufhebenCanExec(IFreigabeVM freigabeVM) => FreigabeCanExec(freigabeVM) || (!IsSammelfreigabeActive && FreigabeAufhebenCanExec(freigabeVM));

        public ICommand FreigabeCommand { get; }
        public ICommand FreigabeAufhebenCommand { get; }
        public ICommand FreigabeOrAufhebenCommand { get; }

        /// <summary>
        /// The virtual hooks default to doing nothing, and their can-execute partners return false,
        /// which keeps the matching commands disabled. CanExecuteCreateBeleg is the exception: it
        /// returns true, so document creation is enabled by the shared guards alone.
        /// </summary>
        protected virtual Task ExecuteCreateEvidenz(IFreigabeVM freigabeVM) => Task.CompletedTask;
        protected virtual bool CanExecuteCreateEvidenz(IFreigabeVM freigabeVM) => false;
        protected virtual Task ExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM) => Task.CompletedTask;
        protected virtual bool CanExecuteShowEvidenzStreichen(IFreigabeVM freigabeVM) => false;
        protected virtual Task ExecuteCreateBeleg(object document) => Task.CompletedTask;
        protected virtual bool CanExecuteCreateBeleg() => true;
        protected virtual Task ExecuteModifyBeleg() => Task.CompletedTask;
        protected virtual bool CanExecuteModifyBeleg() => false;
        protected virtual Task ExecuteDeleteBeleg() => Task.CompletedTask;
        protected virtual bool CanExecuteDeleteBeleg() => false;

        protected virtual Task WareneingangVerschieben(object parameter) => Task.CompletedTask;

        protected virtual bool CanExecuteWeVerschieben(object parameter) => false;

        protected virtual Task ExecuteWeVerschiebenZuLieferant(object parameter) => Task.CompletedTask;
        protected virtual bool CanExecuteWeVerschiebenZuLieferant(object parameter) => false;

        protected virtual Task ExecuteBelegVerschiebenZuLieferant(object parameter) => Task.CompletedTask;
        protected virtual bool CanExecuteBelegVerschiebenZuLieferant(object parameter) => false;

        protected virtual Task ExecuteBelegAufteilen(LieferscheinHerausloesenArt art) => Task.CompletedTask;
        protected virtual bool CanExecuteBelegAufteilen(LieferscheinHerausloesenArt art) => false;


        protected virtual bool CanExecuteCreateLieferanten() => false;
        protected virtual Task ExecuteCreateLieferanten() => Task.CompletedTask;

        public ICommand CreateEvidenzCommand { get; }
        public ICommand CreateEvidenzForPosCommand { get; }
        public ICommand BemerkungCommand { get; }
        public ICommand EvidenzStreichenCommand { get; }
        public ICommand EvidenzStreichenForPosCommand { get; }
        public ICommand BelegErstellenCommand { get; }
        public ICommand BelegBearbeitenCommand { get; }
        public ICommand BelegLoeschenCommand { get; }
        public ICommand WareneingangVerschiebenCommand { get; }
        public ICommand WareneingangVerschiebenZuLieferantCommand { get; }
        public ICommand BelegVerschiebenZuLieferantCommand { get; }
        public ICommand BelegAufteilenCommandWarenEingang { get; }
        public ICommand BelegAufteilenCommandAbrechnung { get; }
        public ICommand CreateLieferantenCommand { get; }
        public DialogInteractionRequest<EvidenzNotification> CreateEvidenzViewRequest { get; private set; }
        public DialogInteractionRequest<BemerkungNotification> BemerkungViewRequest { get; private set; }
        public DialogInteractionRequest<EvidenzStreichenNotification> EvidenzStreichenViewRequest { get; private set; }
        public DialogInteractionRequest<BelegNotification> BelegErstellenViewRequest { get; private set; }
        public DialogInteractionRequest<VerschiebenZuLieferantNotification> VerschiebenZuLieferantViewRequest { get; private set; }
        public DialogInteractionRequest<BelegAufteilenNotification> BelegAufteilenViewRequest { get; private set; }

        /// <summary>
        /// The notification is stored through SetProperty so bindings are notified. Nothing in this
        /// class reads it.
        /// </summary>
        private EvidenzStreichenNotification _currentStreichenNotification;
        public EvidenzStreichenNotification CurrentStreichenNotification
        {
            get { return _currentStreichenNotification; }
            set { SetProperty(ref _currentStreichenNotification, value); }
        }


        /// <summary>
        /// This and the following Hide/Show flags are plain bindable switches. This class only
        /// stores them, and none of its commands or helpers consult them.
        /// </summary>
        private bool _hideZusammenfuehren;
        public bool HideZusammenfuehren
        {
            get { return _hideZusammenfuehren; }
            set { SetProperty(ref _hideZusammenfuehren, value); }
        }

        private bool _hideEvidenzStreichen;
        public bool HideEvidenzStreichen
        {
            get { return _hideEvidenzStreichen; }
            set { SetProperty(ref _hideEvidenzStreichen, value); }
        }

        private bool _hideSammelfreigabe;
        public bool HideSammelfreigabe
        {
            get { return _hideSammelfreigabe; }
            set { SetProperty(ref _hideSammelfreigabe, value); }
        }

        private bool _hideAvpKalkulieren;
        public bool HideAvpKalkulieren
        {
            get { return _hideAvpKalkulieren; }
            set { SetProperty(ref _hideAvpKalkulieren, value); }
        }

        private bool _showBelegBearbeitung;
        public bool ShowBelegBearbeitung
        {
            get { return _showBelegBearbeitung; }
            set { SetProperty(ref _showBelegBearbeitung, value); }
        }

        /// <summary>
        /// This method creates a document in five steps: insert a placeholder row, open the create
        /// dialog, then roll back, jump elsewhere, or adopt the saved id. The placeholder is newVm
        /// itself and becomes the real row if the document stays in the current tab. The two
        /// callbacks run only on cancel or on the same-tab confirm path respectively.
        /// </summary>
        protected async Task ExecuteCreateBeleg(PosVM newVm, ArchiveNodeTyp archiveNodeTyp, ArchiveTreeModel archiveTreeModel, object document, Action onConfirmedAction = null, Action onNotConfirmedAction = null)
        {
            // The search text and delta filter are cleared before the placeholder is inserted, so
            // the list is unfiltered while the new row sits at the top.
            SearchText = "";
            IsDeltaFilterActive = false;

            // The default target node is the child of the current RekoLieferant for the given node
            // type. The dialog may change it, and the result is compared against the current tab
            // afterwards.
            ArchiveNodePoco targetReko = archiveTreeModel.GetRekoChildForType(RekoLieferant, archiveNodeTyp);

            // The previous active position is kept so a cancelled dialog can restore the
            // selection.
            var backupPosition = ActivePosition;
            var dummyFreigabeVM = (IFreigabeVM)newVm;
            // The placeholder goes to index 0 and is made active. The cancel path removes it with
            // RemoveAt(0), which assumes nothing else was inserted ahead of it while the dialog
            // was open.
            Positionen.Insert(0, newVm);
            ChangePosition(dummyFreigabeVM);

            var beleg = new BelegPoco()
            {
                Bezeichnung = "",
                Belegdatum = DateTime.Today,
                ArchiveNode = targetReko
            };

            // The document argument is used only if it is a DocumentAttached. Any other value,
            // including null from a command without a parameter, falls back to the queue's
            // selected item.
            var selectedDocument = document is DocumentAttached docAtt ? document : DoGetQueueSelectedItem();

            var notification = new BelegNotification() { Beleg = beleg, SelectedDocument = selectedDocument };
            BelegNotification response = await BelegErstellenViewRequest.Raise(notification);
            if (!response.Confirmed)
            {
                // On cancel, the placeholder row is removed, the previous position is restored,
                // and onNotConfirmedAction runs.
                Positionen?.RemoveAt(0);
                ChangePosition(backupPosition);
                onNotConfirmedAction?.Invoke();
            }
            else if (!RegionContext.RekoTab.Poco.EqualsKey(response.Beleg.ArchiveNode) ||
                     !RegionContext.RekoLieferant.Poco.EqualsKey(response.Beleg.ArchiveNode.Parent))
            {
                // The saved document belongs to another tab or supplier when its archive node
                // differs from the current tab's node, or that node's parent differs from the
                // current supplier. In that case the view navigates there. The placeholder is left
                // in Positionen, and neither ReloadData nor onConfirmedAction runs.
                JumpToResultBeleg(response);
            }
            else
            {
                // When the document stays in the current tab, the placeholder takes the id of the
                // record created for its VM type. For example, a RechnungVM placeholder gets
                // response.Beleg.Rechnung.Id. An unrecognised VM type is logged as a warning and
                // keeps its old id, but the reload still follows.
                switch (newVm)
                {
                    case AlphascheinVM alpha:
                        dummyFreigabeVM.Id = response.Beleg.Alphaschein.Id;
                        break;
                    case TageslieferscheinVM tagesls:
                        dummyFreigabeVM.Id = response.Beleg.Tageslieferschein.Id;
                        break;
                    case GutschriftVM gutsch:
                        dummyFreigabeVM.Id = response.Beleg.Gutschrift.Id;
                        break;
                    case RechnungVM rechn:
                        dummyFreigabeVM.Id = response.Beleg.Rechnung.Id;
                        break;
                    default:
                        LoggerHelper.LogUnhandledValue(newVm, logLevel: LogLevel.Warning, logger: Logger);
                        break;
                }

                // Data is reloaded after the id is set, and onConfirmedAction runs only once the
                // reload has finished.
                await ReloadData();

                onConfirmedAction?.Invoke();
            }
        }

        /// <summary>
        /// Navigation happens only when the region context is a RechnungskontrolleViewModel;
        /// otherwise the call does nothing. A row VM is built to match the node type, and both
        /// Gutschrift node types map to GutschriftVM. For any other type freigabeVM stays null, and
        /// GoToLieferantTabEntry is still called with null.
        /// </summary>
        protected void JumpToResultBeleg(BelegNotification res)
        {
            if (RegionContext.RegionContext is RechnungskontrolleViewModel vm)
            {
                IFreigabeVM freigabeVM = null;
                switch (res.Beleg.ArchiveNode.Typ)
                {
                    case ArchiveNodeTyp.Alphascheine:
                        freigabeVM = new AlphascheinVM(res.Beleg.Alphaschein);
                        break;
                    case ArchiveNodeTyp.Tageslieferscheine:
                        freigabeVM = new TageslieferscheinVM(res.Beleg.Tageslieferschein);
                        break;
                    case ArchiveNodeTyp.GutschriftFaktura:
                    case ArchiveNodeTyp.GutschriftEinkauf:
                        freigabeVM = new GutschriftVM(res.Beleg.Gutschrift);
                        break;
                    case ArchiveNodeTyp.RechnungFaktura:
                        freigabeVM = new RechnungVM(res.Beleg.Rechnung);
                        break;
                }
                vm.GoToLieferantTabEntry(res.Beleg.ArchiveNode.Parent, res.Beleg.ArchiveNode.Typ, freigabeVM);
            }
        }

        /// <summary>
        /// This method moves the given document heads to another supplier. It opens the dialog with
        /// the current supplier as the source, runs onConfirmedActionInTask with the dialog result,
        /// reloads, and then publishes the target supplier. The callback runs through Task.Run, so
        /// it executes on a thread-pool thread and not on the UI thread.
        /// </summary>
        protected async Task ExecuteBelegVerschiebenZuLieferant(ICollection<IFreigabeVM> kopfVMs, Action<VerschiebenZuLieferantNotification> onConfirmedActionInTask, ArchiveNodeTyp belegTyp)
        {
            try
            {
                // The whole flow, including the dialog, sits between SetNavigationEnabled(false)
                // and SetNavigationEnabled(true). Clearing IsNavigationEnabled also fails the
                // shared guard of every command here.
                using (new ExecuteAroundLifetime(() => SetNavigationEnabled(false), () => SetNavigationEnabled(true)))
                {
                    var notification = new VerschiebenZuLieferantNotification()
                    {
                        Typ = VerschiebenZuLieferantTyp.Beleg,
                        ArchiveNodeTyp = belegTyp,
                        QuellLieferant = RekoLieferant,
                        ZuVerschieben = kopfVMs
                    };
                    var res = await VerschiebenZuLieferantViewRequest.Raise(notification);
                    // A cancelled dialog returns at once without moving anything or reloading.
                    if (!res.Confirmed) { return; }
                    // IsLoadingPositionen is true during the move and the reload, which disables
                    // every command through the shared guard.
                    using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
                    {
                        await Task.Run(() => onConfirmedActionInTask(res));

                        await ReloadData();

                        // Once the reload has completed, ReloadTreeCountOffeneEvent is published
                        // with res.ZielLieferant, the target supplier chosen in the dialog.
                        EventAggregator.GetEvent<ReloadTreeCountOffeneEvent>().Publish(res.ZielLieferant);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, the move callback or the reload ends here. It is
                // logged and shown to the user as an error message box, not rethrown, so callers
                // see the task complete normally.
                Logger.LogError(ex, "Fehler beim Verschieben von Belegen zu einem anderen Lieferanten");
                await this.ShowMessageBox("Fehler beim Verschieben von Belegen zu einem anderen Lieferanten\n" +
                                          "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.",
                                          MessageType.Error, "Obleza Digital");
            }
        }
    }
}
