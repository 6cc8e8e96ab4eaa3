/*
 * Loads the open deliveries of one supplier node as a session of head view models, lets the user
 * edit processed quantities per head and per position, and ends the session by booking or
 * discarding it. Nearly every edit command follows the same path: select the item with
 * ChangePosition, write through _rueckstandService, rebuild the head with ReloadKopf, and, for
 * head commands, re-select it with SelectAgain. Positionen, activeKopf, CurrentSession and
 * SessionRemainingTime are shared between the commands, the property-changed handlers and a
 * one-minute timer. The timer, together with UpdateBreadcrumb, publishes the session's remaining
 * time as a breadcrumb.
 */
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Rechnungskontrolle;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.SyncService.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.SyncService;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace JALRINIX.Client.Modules.OffeneLieferungen
{
    using QUAVABEX.UI.Base.ViewModels;
    using JALRINIX.Contracts.ERP;
    using Prism.Interactivity.InteractionRequest;

    /// <summary>
    /// Positionen, ActivePosition, FilteredAndSortedDataItems, ChangePosition, IsLoadingPositionen,
    /// ShowMessageBox, EventAggregator, Logger and ReloadData all come from the generic base class.
    /// </summary>
    public class OffeneLieferungenViewModel : WindowViewModelWithGrid<Confirmation, IWindowViewModel, RueckstandKopfVM, IRueckstandActivePosVM>
    {
        #region Private Fields

        /// <summary>
        /// Follows ActivePosition only while the active item is a head; the ActivePosition case of
        /// RueckstandViewModel_PropertyChanged moves ActiveKopfPropChangeHandler so that it is
        /// attached to at most one head at a time.
        /// </summary>
        private RueckstandKopfVM activeKopf; // Der aktuell bearbeitete Rückstand
        private readonly IRueckstandService _rueckstandService;
        private readonly IFeatureService _featureService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly ILoginService _loginService;
        private readonly IAgendaService _agendaService;
        private readonly IRegionManager _regionManager;

        private string _dokumenteDisabledText;
        private ArchiveNodeVM _rekoLieferant;
        private string _userNotification;
        private RueckstandKopfVM.RueckstandStatus _status;
        private RueckstandSessionPoco _currentSession;
        private TimeSpan? _sessionRemainingTime;
        private bool _sessionVeraltet;
        /// <summary>
        /// ExecuteAbfragen resets this to 0 before it loads new data.
        /// </summary>
        private int _statusFilter;
        /// <summary>
        /// Set in LoadPositionen from whether any open agenda entry of the two backorder kinds
        /// exists.
        /// </summary>
        private bool _anyRueckAgendas;
        /// <summary>
        /// Stays true while ExecuteSessionBeenden books a session; every change is published
        /// through SyncInProgressEvent.
        /// </summary>
        private bool _isVerbucheRueckstaende;
        /// <summary>
        /// Ticks once a minute to recompute SessionRemainingTime; it runs only while the view is
        /// navigated to.
        /// </summary>
        private readonly DispatcherTimer _sessionTimer;
        /// <summary>
        /// Two hours; SessionRemainingTime is counted down from this value. It is separate from the
        /// 48-hour limit in IsSessionVeraltet.
        /// </summary>
        private readonly TimeSpan SessionTimeout = new TimeSpan(2, 0, 0);

        #endregion Private Fields

        #region Public commands + Dialog requests

        public ICommand SessionBeendenCommand { get; }
        public ICommand AbfragenCommand { get; }
        public AsyncDelegateCommand KopfBearbeitetActiveCommand { get; }
        public AsyncDelegateCommand<IRueckstandActivePosVM> KopfBearbeitetCommand { get; }
        public AsyncDelegateCommand<RueckstandKopfVM> KopfBearbeitetImplicitCommand { get; }
        public AsyncDelegateCommand<RueckstandKopfVM> KopfBearbeitetAndNextCommand { get; }
        public AsyncDelegateCommand AbsagenActiveCommand { get; }
        public AsyncDelegateCommand<IRueckstandActivePosVM> AbsagenCommand { get; }
        public AsyncDelegateCommand AufhebenActiveCommand { get; }
        public AsyncDelegateCommand<IRueckstandActivePosVM> AufhebenCommand { get; }
        /// <summary>
        /// The three Freigabe names are aliases; FreigabeOrAufhebenCommand resolves to the same
        /// command as FreigabeCommand.
        /// </summary>
        public ICommand FreigabeCommand => KopfBearbeitetActiveCommand;
        public ICommand FreigabeAufhebenCommand => AufhebenActiveCommand;
        public ICommand FreigabeOrAufhebenCommand => KopfBearbeitetActiveCommand;
        public AsyncDelegateCommand ShowArtikelNachfragenActiveCommand { get; }
        public AsyncDelegateCommand<IRueckstandActivePosVM> ShowArtikelNachfragenCommand { get; }
        public DialogInteractionRequest<ArtikelNachfrageNotification> ArtikelNachfrageViewRequest { get; private set; }
        public AsyncDelegateCommand<object> PlusForPosCommand { get; }
        public AsyncDelegateCommand<object> MinusForPosCommand { get; }
        public AsyncDelegateCommand<object> SmallestForPosCommand { get; }
        public AsyncDelegateCommand<object> YoungestForPosCommand { get; }
        public ICommand ResetMengeBearbeitetCommand { get; private set; }

        /// <summary>
        /// These two are synchronous and only raise change notifications on the head; they write
        /// nothing.
        /// </summary>
        public ICommand SmallestForPosUncheckCommand { get; }
        public ICommand YoungestForPosUncheckCommand { get; }

        public ICommand GoToRueckAgendasCommand { get; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion Public commands + Dialog requests

        #region Properties

        /// <summary>
        /// Starts as true, but the constructor immediately sets it to false with an explanatory
        /// text.
        /// </summary>
        private bool _dokumenteEnabled = true;
        public bool DokumenteEnabled
        {
            get { return _dokumenteEnabled; }
            set { SetProperty(ref _dokumenteEnabled, value); }
        }

        public string DokumenteDisabledText
        {
            get { return _dokumenteDisabledText; }
            set { SetProperty(ref _dokumenteDisabledText, value); }
        }

        protected override void HandleActivePositionChangeDelayed()
        {

        }

        public ArchiveNodeVM RekoLieferant
        {
            get { return _rekoLieferant; }
            set
            {
                SetProperty(ref _rekoLieferant, value);
            }
        }

        public string UserNotification
        {
            get { return _userNotification; }
            set
            {
                SetProperty(ref _userNotification, value);
            }
        }

        public RueckstandKopfVM.RueckstandStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public RueckstandSessionPoco CurrentSession
        {
            get { return _currentSession; }
            set { SetProperty(ref _currentSession, value);  }
        }

        public TimeSpan? SessionRemainingTime
        {
            get { return _sessionRemainingTime; }
            // The breadcrumb is republished whenever the remaining time actually changes.
            set { SetProperty(ref _sessionRemainingTime, value, UpdateBreadcrumb); }
        }

        public bool SessionVeraltet
        {
            get { return _sessionVeraltet; }
            // While true, SessionBeendenCommand cannot execute.
            set { SetProperty(ref _sessionVeraltet, value); }
        }

        public int StatusFilter
        {
            get { return _statusFilter; }
            set { SetProperty(ref _statusFilter, value); }
        }

        public bool AnyRueckAgendas
        {
            get { return _anyRueckAgendas; }
            set { SetProperty(ref _anyRueckAgendas, value); }
        }

        public bool IsVerbucheRueckstaende
        {
            get => _isVerbucheRueckstaende;
            // The callback runs after the value changes, so subscribers receive the new value.
            set => SetProperty(ref _isVerbucheRueckstaende, value, () => EventAggregator.GetEvent<SyncInProgressEvent>().Publish(IsVerbucheRueckstaende));
        }

        #endregion Properties

        #region Konstruktoren

        public OffeneLieferungenViewModel(IRueckstandService rueckstandService, IFeatureService featureService, IEinstellungenService einstellungenService, ILoginService loginService, IAgendaService agendaService, IRegionManager regionManager)
        {
            // Only this dependency is checked for null; _einstellungenService is dereferenced a
            // few lines below, so passing null for it fails with a NullReferenceException.
            _rueckstandService = rueckstandService ?? throw new ArgumentNullException(nameof(rueckstandService));
            _featureService = featureService;
            _einstellungenService = einstellungenService;
            _loginService = loginService;
            _agendaService = agendaService;
            _regionManager = regionManager;

            DokumenteEnabled = false;
            DokumenteDisabledText = "Anhang für offene Lieferungen nicht möglich";

            ArtikelNachfrageViewRequest = new DialogInteractionRequest<ArtikelNachfrageNotification>(new CloseViewStrategy());

            var archiveTree = _einstellungenService.GetArchiveTreeModel(false);
            // Fixes the supplier node by a constant key from the archive tree; its Poco selects
            // which session is loaded or started, and its Name is the first breadcrumb entry.
            RekoLieferant = new ArchiveNodeVM(archiveTree.GetRekoWithGuid(ArchiveTreeService.GhOblezaGuid00));

            // Ending a session requires one to be loaded and not older than 48 hours;
            // ObservesProperty re-evaluates this when either property changes.
            SessionBeendenCommand = new AsyncDelegateCommand(ExecuteSessionBeenden, () => !SessionVeraltet && CurrentSession != null)
                .ObservesProperty(() => SessionVeraltet)
                .ObservesProperty(() => CurrentSession);

            AbfragenCommand = new AsyncDelegateCommand(ExecuteAbfragen);

            (KopfBearbeitetActiveCommand, KopfBearbeitetCommand) = CreateSubtypeAsyncCmdAndAlsoForActivePos<IRueckstandActivePosVM, RueckstandKopfVM>(async (p) =>
            {
                // The factory returns two commands that share this body and KopfBearbeitenCanExec:
                // one without a parameter and one that takes a position.
                await KopfBearbeitenExec(p);
                // ErledigeKopf may have replaced the head object through ReloadKopf, and
                // SelectAgain looks the head up again by Id, so focus lands on the new instance.
                await SelectAgain(p);
            }, KopfBearbeitenCanExec);

            // No CanExecute is given; KopfBearbeitetImplicitExec filters for itself.
            KopfBearbeitetImplicitCommand = new AsyncDelegateCommand<RueckstandKopfVM>(KopfBearbeitetImplicitExec);

            KopfBearbeitetAndNextCommand = new AsyncDelegateCommand<RueckstandKopfVM>(async p =>
            {
                // Moves on only when the quantity was accepted; on rejection ErledigeKopf has
                // already re-selected the head with the corrected quantity.
                if (await KopfBearbeitenExec(p))
                {
                    await SelectNext(p);
                }
            }, KopfBearbeitenCanExec);

            (AbsagenActiveCommand, AbsagenCommand) = CreateAsyncCmdAndAlsoForActivePos<IRueckstandActivePosVM>(async (p) =>
            {
                // Re-selecting matters only when p is a head; for positions SelectAgain does
                // nothing.
                await AbsagenExec(p);
                await SelectAgain(p);
            }, AbsagenCanExec);

            (AufhebenActiveCommand, AufhebenCommand) = CreateAsyncCmdAndAlsoForActivePos<IRueckstandActivePosVM>(async (p) =>
            {
                await AufhebenExec(p);
                await SelectAgain(p);
            }, AufhebenCanExec);

            (ShowArtikelNachfragenActiveCommand, ShowArtikelNachfragenCommand) = CreateAsyncCmdAndAlsoForActivePos<IRueckstandActivePosVM>(ShowArtikelNachfragenExec, ShowArtikelNachfragenCanExec);

            // These take object and act only when the argument is of the matching position type;
            // other arguments are ignored.
            PlusForPosCommand = new AsyncDelegateCommand<object>(PlusForPosExec, PlusForPosCanExec);
            MinusForPosCommand = new AsyncDelegateCommand<object>(MinusForPosExec, MinusForPosCanExec);
            SmallestForPosCommand = new AsyncDelegateCommand<object>(SmallestForPosExec, SmallestForPosCanExec);
            YoungestForPosCommand = new AsyncDelegateCommand<object>(YoungestForPosExec, YoungestForPosCanExec);
            SmallestForPosUncheckCommand = new DelegateCommand<object>(SmallestForPosUncheckExec);
            YoungestForPosUncheckCommand = new DelegateCommand<object>(YoungestForPosUncheckExec);

            // Discards unsaved edits by reloading the head from the service, then re-selects and
            // focuses the new head object.
            ResetMengeBearbeitetCommand = new AsyncDelegateCommand<RueckstandKopfVM>(async (p) =>
            {
                await ResetMengeBearbeitetExec(p);
                await SelectAgain(p);
            }, ResetMengeBearbeitetCanExec);

            GoToRueckAgendasCommand = new AsyncDelegateCommand(SwitchToRueckAgendas);
            // The view model listens to its own property changes to re-wire handlers whenever
            // Positionen, ActivePosition or the session changes.
            PropertyChanged += RueckstandViewModel_PropertyChanged;
            // The Tick handler is static and reaches the view model only through the WeakReference
            // in Tag, so the running timer does not keep the view model reachable.
            _sessionTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1), Tag = new WeakReference<OffeneLieferungenViewModel>(this) };
            _sessionTimer.Tick += SessionTimer_Tick;
            _sessionTimer.Start();
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Runs the base load first, then reloads positions and session; as async void, exceptions
        /// from ReloadData are not returned to the caller.
        /// </summary>
        protected override async void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            await ReloadData();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            _sessionTimer.Start();
            // Publishes the breadcrumb immediately instead of waiting up to a minute for the next
            // tick.
            UpdateBreadcrumb();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            // Stopped so that the countdown is not recomputed while the view is not shown.
            _sessionTimer.Stop();
        }

        /// <summary>
        /// Works only with the timer and the weak reference kept in Tag; if either is missing the
        /// tick is ignored.
        /// </summary>
        private static void SessionTimer_Tick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            if (timer is null)
            {
                return;
            }

            if (timer.Tag is not WeakReference<OffeneLieferungenViewModel> viewmodelRef)
            {
                return;
            }

            if (!viewmodelRef.TryGetTarget(out var viewmodel))
            {
                // Once the view model has been collected, the timer stops itself for good.
                timer.Stop();
                return;
            }

            // Nullable arithmetic: a session that started 30 minutes ago gives 2:00 - 0:30 = 1:30
            // remaining; with no session or no Start the result is null, and UpdateBreadcrumb then
            // shows only the plain title.
            viewmodel.SessionRemainingTime = viewmodel.SessionTimeout - (DateTime.Now - viewmodel.CurrentSession?.Start);
        }

        /// <summary>
        /// A session counts as stale when it started more than 48 hours ago, for example 50 hours;
        /// a missing Start counts as now, so such a session is never stale, and a null session is
        /// not stale.
        /// </summary>
        private bool IsSessionVeraltet(RueckstandSessionPoco session)
        {
            return session != null
                   && DateTime.Now - (session.Start ?? DateTime.Now) > TimeSpan.FromHours(48);
        }
        #endregion

        private bool KopfBearbeitenCanExec(RueckstandKopfVM p)
        {
            // Heads without a valid PZN can neither be completed nor skipped to by SelectNext.
            return p is not null && p.HasValidPZN;

        }

        /// <summary>
        /// Selects p first; ErledigeKopf then works on the head that ChangePosition returns.
        /// </summary>
        private Task<bool> KopfBearbeitenExec(RueckstandKopfVM p)
        {
            RueckstandKopfVM kopfVM = ChangePosition(p);

            return ErledigeKopf(kopfVM);
        }

        /// <summary>
        /// Acts only on a head that is already completed while a correction notice is still shown;
        /// it then submits the head again, and in every other case it does nothing.
        /// </summary>
        private Task KopfBearbeitetImplicitExec(RueckstandKopfVM p)
        {
            if (p.ErledigtDurch != null)
            {
                if (UserNotification != null)
                {
                    return KopfBearbeitenExec(p);
                }

                return Task.CompletedTask;
            }

            return Task.CompletedTask;
        }

        private bool AbsagenCanExec(IRueckstandActivePosVM p)
        {
            // A position of this type can be cancelled only when its head is completed with a
            // quantity, the position is of type Rueckstand, and its own MengeBearbeitet is not 0.
            if (p is RueckstandSAPVM sapVM)
            {
                var kopf = GetKopf(sapVM);
                if (kopf.ErledigtDurch == null || kopf.MengeBearbeitet == null)
                {
                    return false;
                }
                
                if (sapVM.Typ != RueckstandSAPTyp.Rueckstand)
                {
                    return false;
                }

                if (sapVM.MengeBearbeitet == 0)
                {
                    return false;
                }
                return true;
            }

            if (p is RueckstandKopfVM kopfVM)
            {
                // A head can always be cancelled when it has a valid PZN; cancelling it means
                // completing it with quantity 0.
                return kopfVM.HasValidPZN;
            }

            if (p is RueckstandWaWiVM waWiVM)
            {
                var kopf = GetKopf(waWiVM);
                // A WaWi position needs only a processed quantity on its head.
                return !(kopf.MengeBearbeitet == null);
            }

            return false;
        }

        private Task AbsagenExec(IRueckstandActivePosVM p)
        {
            ChangePosition(p);

            if (p is RueckstandKopfVM kopfVM)
            {
                // Setting 0 and then going through ErledigeKopf lets the service check whether 0
                // is reachable; if it is not, the head keeps the corrected quantity.
                kopfVM.MengeBearbeitet = 0;
                return ErledigeKopf(kopfVM);
            }

            if (p is RueckstandSAPVM sap)
            {
                // The service returns the updated head, which is used directly to replace the view
                // model.
                return ReloadKopf(() => Task.Run(() => _rueckstandService.Absagen(sap.Poco)));
            }
            
            if (p is RueckstandWaWiVM waWiVM)
            {
                waWiVM.MengeBearbeitet = 0;
                // Persisted synchronously on the calling thread before the head is reloaded from
                // the service.
                _rueckstandService.UpdateRueckstaendeWaWi(waWiVM.Poco);
                return ReloadKopf(waWiVM);
            }

            return Task.CompletedTask;
        }

        private bool AufhebenCanExec(IRueckstandActivePosVM p)
        {
            // Every head, SAP position and WaWi position can be restored; CanExecute checks only
            // the type.
            switch (p)
            {
                case RueckstandSAPVM _:
                case RueckstandKopfVM _:
                case RueckstandWaWiVM _:
                    return true;
                default:
                    return false;
            }
        } 
        
        private async Task AufhebenExec(IRueckstandActivePosVM p)
        {
            // The head branch runs whenever ChangePosition yields a head view model; otherwise the
            // position type of p decides.
            if (ChangePosition(p) is RueckstandKopfVM kopfVM)
            {
                var kopf = kopfVM.Poco;
                // Clearing both fields makes the head uncompleted; the Smallest suggestion then
                // refills the position quantities before the head is saved.
                kopf.ErledigtDurch = null;
                kopf.MengeBearbeitet = null;
                kopf = _rueckstandService.Suggestions(kopf, RueckstandStornierenArt.Smallest);
                _rueckstandService.UpdateRueckstand(kopf);
                await ReloadKopf(kopf);
            }
            else if (p is RueckstandSAPVM sap)
            {
                await ReloadKopf(() => Task.Run(() => _rueckstandService.AbsagenAufheben(sap.Poco)));
            }
            else if (p is RueckstandWaWiVM waWiVM)
            {
                // Restoring a WaWi position sets its processed quantity back to the full Menge.
                waWiVM.MengeBearbeitet = waWiVM.Menge;
                _rueckstandService.UpdateRueckstaendeWaWi(waWiVM.Poco);
                await ReloadKopf(waWiVM);
            }
        }

        private bool PlusForPosCanExec(object arg)
        {
            // For WaWi positions, +/- is offered only on a completed head with a quantity; any
            // other argument enables the command, but the Exec then ignores it.
            if (arg is RueckstandWaWiVM waWiVM)
            {
                var kopf = GetKopf(waWiVM);
                if (kopf.ErledigtDurch == null || kopf.MengeBearbeitet == null)
                {
                    return false;
                }
            }

            return true;
        }

        private async Task PlusForPosExec(object arg)
        {
            if (arg is RueckstandWaWiVM waWiVM)
            {
                ChangePosition(waWiVM);
                // An unset quantity starts from MengeApo, so MengeApo 3 with no quantity gives 4.
                waWiVM.MengeBearbeitet = (waWiVM.MengeBearbeitet ?? waWiVM.MengeApo) + 1;
                _rueckstandService.UpdateRueckstaendeWaWi(waWiVM.Poco);
                await ReloadKopf(waWiVM);
            }
        }

        private bool MinusForPosCanExec(object arg)
        {
            if (arg is RueckstandWaWiVM waWiVM)
            {
                var kopf = GetKopf(waWiVM);
                if (kopf.ErledigtDurch == null || kopf.MengeBearbeitet == null)
                {
                    return false;
                }
            }

            return true;
        }

        private async Task MinusForPosExec(object arg)
        {
            if (arg is RueckstandWaWiVM waWiVM)
            {
               ChangePosition(waWiVM);
               // With quantity 0 the result is -1, which the next line clamps to 0, so the value
               // never goes below zero.
               waWiVM.MengeBearbeitet = (waWiVM.MengeBearbeitet ?? waWiVM.MengeApo) - 1;
               waWiVM.MengeBearbeitet = waWiVM.MengeBearbeitet < 0 ? 0 : waWiVM.MengeBearbeitet;
               _rueckstandService.UpdateRueckstaendeWaWi(waWiVM.Poco);
               await ReloadKopf(waWiVM);
            }
        }

        private bool SmallestForPosCanExec(object arg)
        {
            return true;
        }

        private async Task SmallestForPosExec(object arg)
        {
            // Re-plans the whole head with the Smallest strategy and saves it; actKopf is then
            // used only as the key to read the saved head back.
            if (arg is RueckstandSAPVM sapVM)
            {
                var actKopf = GetKopf(sapVM);
                var kopf = _rueckstandService.Suggestions(actKopf, RueckstandStornierenArt.Smallest);
                _rueckstandService.UpdateRueckstand(kopf);
                await ReloadKopf(actKopf);
            }
        }

        private void SmallestForPosUncheckExec(object arg)
        {
            if (arg is RueckstandSAPVM sapVM)
            {
                // Writes nothing: the head only re-raises the change notification for the
                // smallest-sum state, so bindings read it again.
                sapVM.KopfFull.RaisedIsSmallestSumAbgesagtChanged();
            }
        }

        private bool YoungestForPosCanExec(object arg)
        {
            return true;
        }

        private async Task YoungestForPosExec(object arg)
        {
            if (arg is RueckstandSAPVM sapVM)
            {
                // The same as SmallestForPosExec, but it re-plans with the Youngest strategy.
                var kopf = GetKopf(sapVM);
                var newKopf = _rueckstandService.Suggestions(kopf, RueckstandStornierenArt.Youngest);
                _rueckstandService.UpdateRueckstand(newKopf);
                await ReloadKopf(kopf);
            }
        }

        private void YoungestForPosUncheckExec(object arg)
        {
            if (arg is RueckstandSAPVM sapVM)
            {
                sapVM.KopfFull.RaisedIsYoungestAbgesagtChanged();
            }

        }

        private bool ResetMengeBearbeitetCanExec(object arg)
        {
            return true;
        }

        private async Task ResetMengeBearbeitetExec(object arg)
        {
            // Only heads are reloaded; any other argument does nothing.
            if (arg is RueckstandKopfVM kopf)
            await ReloadKopf(kopf);
        }

        private bool ShowArtikelNachfragenCanExec(IRueckstandActivePosVM p)
        {
            if (p is RueckstandKopfVM kopfVM)
            {
                // A head offers the dialog only when it has non-empty NachfragenText.
                return !string.IsNullOrEmpty(kopfVM.NachfragenText);
            }
            
            if (p is IRueckstandPositionVM posVM)
            {
                if (posVM.Kopf == null)
                {
                    return false;
                }
                // For a position, the head is found in Positionen by key, and its text decides; no
                // match counts as no text.
                return !string.IsNullOrEmpty(Positionen.FirstOrDefault(key => key.Poco.EqualsKey(posVM.Kopf.Poco))?.NachfragenText);
            }

            return false;
        }

        private async Task ShowArtikelNachfragenExec(IRueckstandActivePosVM p)
        {
            // For a head, the dialog lists the ArtikelNachfragen of activeKopf, the field that the
            // ActivePosition case below sets, and not of p itself.
            ChangePosition(p);
            if (p is RueckstandKopfVM)
            {
                RueckstandKopfVM kopfVM = activeKopf;
                await ArtikelNachfrageViewRequest.Raise(new ArtikelNachfrageNotification()
                {
                    nachfrageVM = kopfVM.ArtikelNachfragen.ToList()
                });
            }
            else if (p is IRueckstandPositionVM posVM)
            {
                // For a position, the head is found by key and selected, so the dialog always
                // belongs to an active head.
                var kopfVM = Positionen.FirstOrDefault(k => k.Poco.EqualsKey(posVM.Kopf.Poco));
                ChangePosition(kopfVM);
                await ArtikelNachfrageViewRequest.Raise(new ArtikelNachfrageNotification()
                {
                    nachfrageVM = kopfVM.ArtikelNachfragen.ToList()
                });
            }
        }

        private void RueckstandViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Positionen):
                    if (Positionen != null)
                    {
                        // Removing before adding keeps a single subscription even when the same
                        // collection is assigned again.
                        Positionen.CollectionChanged -= Positionen_CollectionChanged;
                        Positionen.CollectionChanged += Positionen_CollectionChanged;
                    }

                    RaisePropertyChanged(nameof(KeyboardInputForSearchEnabled));
                    break;
                case nameof(ActivePosition):
                    // The handler is detached from the previous head first; if the new active item
                    // is not a head, activeKopf stays null.
                    if (activeKopf != null)
                    {
                        activeKopf.PropertyChanged -= ActiveKopfPropChangeHandler;
                        activeKopf = null;
                    }

                    if (ActivePosition is RueckstandKopfVM kopf)
                    {
                        activeKopf = kopf;
                        activeKopf.PropertyChanged += ActiveKopfPropChangeHandler;
                    }

                    break;
                case nameof(SessionRemainingTime):
                    UpdateBreadcrumb();
                    break;
                case nameof(CurrentSession):
                    // A new or cleared session recomputes the countdown at once instead of waiting
                    // for the next tick; with no session it becomes null.
                    SessionRemainingTime = SessionTimeout - (DateTime.Now - CurrentSession?.Start);
                    break;
            }
        }

        /// <summary>
        /// Does nothing while RegionContext is null. Otherwise it publishes the supplier name plus
        /// a title that shows the session start and the rounded-up minutes left.
        /// </summary>
        public void UpdateBreadcrumb()
        {
            if (RegionContext is null)
                return;

            var rekoText = RekoLieferant.Name;
            // For example, with a session started today at 09:15 and 89.5 minutes left, this gives
            // "von 09:15 - noch 90 Minuten"; 0.4 minutes rounds up to "noch 1 Minute" without the
            // n, 0 or less gives "Zeit abgelaufen", a start on another day uses the "g" format,
            // and a missing Start shows "<unbekannt>".
            var breadcrumb = SessionRemainingTime is not null && CurrentSession is not null
                ? $"offene Lieferungen von {(DateTime.Today == CurrentSession.Start?.Date ? $"{CurrentSession.Start:HH:mm}" : CurrentSession.Start != null ? $"{CurrentSession.Start:g}" : "<unbekannt>")}{(SessionRemainingTime.Value.TotalMinutes <= 0 ? " - Zeit abgelaufen" : $" - noch {Math.Ceiling(SessionRemainingTime.Value.TotalMinutes)} Minute" + (Math.Ceiling(SessionRemainingTime.Value.TotalMinutes) > 1 ? "n" : ""))}"
                : $"offene Lieferungen";

            EventAggregator.GetEvent<BreadcrumbChangedEvent>()
                .Publish(new BreadcrumbStatus() { ShowHome = true, Breadcrumb = new[] { rekoText, breadcrumb } });
        }

        private void Positionen_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adding, removing or replacing a head can change whether any quantity field has
            // focus.
            RaisePropertyChanged(nameof(KeyboardInputForSearchEnabled));
        }

        /// <summary>
        /// Search keyboard input is allowed when the list is empty or no head has focus inside its
        /// quantity field.
        /// </summary>
        public bool KeyboardInputForSearchEnabled => Positionen?.Any() != true || !Positionen.Any(k => k.IsMengeBearbeitetFocusedWithin);

        private void ActiveKopfPropChangeHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RueckstandKopfVM.MengeBearbeitet) && sender is RueckstandKopfVM kopfVM)
            {
                // Any change to the active head's quantity marks it as modified, and
                // Kopf_PropertyChanged uses that mark when focus leaves the field.
                kopfVM.MengeBearbeitetIsModified = true;
            }
        }

        private Task SelectNext(object arg)
        {
            if (arg is RueckstandKopfVM kopf)
            {
                kopf.IsMengeBearbeitetFocused = false;
                // Walks the heads after the current one, then the whole list from the start, and
                // takes the first with a valid PZN. With A, B, C and B current, the order is C, A,
                // B, C; if C has no valid PZN, A is chosen, and if only B is valid, B is selected
                // again. A head missing from the filtered list falls back to the first valid head.
                var nextKopf = FilteredAndSortedDataItems.SkipWhile(p => !p.Poco.EqualsKey(kopf.Poco)).Skip(1).Concat(FilteredAndSortedDataItems).FirstOrDefault(p => p.HasValidPZN);
                if (nextKopf != null)
                {
                    ChangePosition(nextKopf);
                    ((RueckstandKopfVM)ActivePosition).IsMengeBearbeitetFocused = true;
                }
            }

            return Task.CompletedTask;
        }

        private Task SelectAgain(object arg)
        {
            if (arg is RueckstandKopfVM kopf)
            {
                kopf.IsMengeBearbeitetFocused = false;
                // Single requires exactly one head with this Id in Positionen and throws
                // otherwise; the lookup finds the new object created by ReloadKopf.
                var nextKopf = Positionen.Where(p => p.Id == kopf.Id).Single();
                ChangePosition(nextKopf);
                nextKopf.IsMengeBearbeitetFocused = true;
            }

            return Task.CompletedTask;
        }

        private async Task ExecuteAbfragen()
        {
            // The loading flag is set for the whole query and reset on every return path through
            // the disposable.
            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
            {
                StatusFilter = 0;

                var agendaPocos = await GetOpenAgendas();

                // New data is loaded only after the agenda entries left from the last booking have
                // been worked off; the user is sent to them instead.
                if (agendaPocos.Any())
                {
                    await ShowMessageBox("Bearbeiten Sie zunächst die Agenden der letzten offenen Lieferungsberarbeitung,\nbevor Sie neue offene Lieferungen laden.");
                    await SwitchToRueckAgendas();
                    return;
                }

                if (_currentSession != null)
                {
                    // A stale session is marked as expired and cleared from the view instead of
                    // blocking the reload.
                    if (IsSessionVeraltet(_currentSession))
                    {
                        _rueckstandService.SetSessionAbgelaufen(CurrentSession);
                        Positionen = new ObservableCollection<RueckstandKopfVM>();
                        CurrentSession = null;
                    }
                    else if (_rueckstandService.GetRueckstandKopfPocos(_currentSession).Any(r => r.ErledigtDurch != null))
                    {
                        await ShowMessageBox("Schließen Sie zunächst die aktuellen offenen Lieferungsberarbeitung ab,\nbevor Sie die offenen Lieferungen neu laden.");
                        return;
                    }
                }

                var (session, status) = await Task.Run(async () =>
                {
                    // Any active session of the supplier is deleted with its data before a new one
                    // is started from fresh data on the thread pool.
                    var oldSession = _rueckstandService.GetActiveSession(RekoLieferant.Poco);
                    if (oldSession != null)
                    {
                        _rueckstandService.DeleteSessionCascading(oldSession);
                    }
                    return await _rueckstandService.StartNewWithFreshData(RekoLieferant.Poco);
                });
                
                // A null session means the fetch failed; the data is reloaded first, then status
                // picks the message, and any status without its own case gets the generic message.
                if (session is null)
                {
                    await ReloadData();
                    if (status == SyncActionSupportEnum.NACHTMODUSAKTIV)
                    {
                        await ShowMessageBox("Beim Abrufen der offenen Lieferungen gab es Probleme.\n\n" +
                                             "Das Abrufen der offenen Lieferungen funktioniert nicht, da der Nachtmodus aktiv ist.");
                    }
                    else if (status == SyncActionSupportEnum.DISABLED)
                    {
                        await ShowMessageBox("Beim Abrufen der offenen Lieferungen gab es Probleme.\n\n" +
                                             "Bitte überprüfen Sie Ihre Einstellungen und wenden Sie sich ggf. an Ihre Bridalin-Kundenbetreuer*in.");
                    }
                    else if (status == SyncActionSupportEnum.PARAMETERERROR)
                    {
                        await ShowMessageBox("Beim Abrufen der offenen Lieferungen gab es Probleme.\n\n" +
                                             $"Der Abruf von {_einstellungenService.GetEinstellungen().WawiTyp} wird nicht unterstützt.");
                    }
                    else if (status == SyncActionSupportEnum.NOTSUPPORTED)
                    {
                        await ShowMessageBox(
                            $"Das Abrufen der offenen Lieferungen funktioniert nicht mit der installierten Version von  {_einstellungenService.GetEinstellungen().WawiTyp}.\n\n" +
                            "Bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.");
                    }
                    else
                    {
                        await ShowMessageBox(
                            "Beim Abrufen der offenen Lieferungen gab es Probleme.\n\n" +
                            "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                    }
                    return;
                }

                await ReloadData();
                // A fresh session with no heads is ended right away; with nothing completed and an
                // empty list, ExecuteSessionBeenden deletes it without a message.
                if (!Positionen.Any())
                {
                    await ExecuteSessionBeenden();
                }
            }
        }

        private async Task SwitchToRueckAgendas()
        {
            // Navigates the main region to the start page, filtered to open agenda entries with
            // the date filter off, and records the navigation in the region journal.
            var agendenNavigationService = _regionManager.Regions["MainRegion"].NavigationService;

            var navigationParameters = new NavigationParameters
            {
                { "AgendaStatusFilter", (int)JALRINIX.Client.Modules.StartPage.SearchAgendaStatus.Offen },
                { "DatumFilterAus", true }
            };

            var path = new Uri("StartPageView", UriKind.Relative);
            agendenNavigationService.RequestNavigate(path, navigationParameters);
            agendenNavigationService.Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = path }, true);
        }

        private async Task ExecuteSessionBeenden()
        {
            // With no session, only the data is reloaded.
            if (_currentSession != null)
            {
                // Completed heads require a choice: book, discard, or cancel and return to
                // editing.
                if (_rueckstandService.GetRueckstandKopfPocos(_currentSession).Any(r => r.ErledigtDurch != null))
                {

                    var buttonVerbuchen = new MessageBoxButton("Verbuchen", -1, MessageBoxButtonIcon.Positive);
                    var buttonVerwerfen = new MessageBoxButton("Verwerfen", -1, MessageBoxButtonIcon.Negative, iconKey: "AufhebenSymbol");

                    var buttons = new List<MessageBoxButton>
                    {
                        buttonVerbuchen,
                        buttonVerwerfen,
                        MessageBoxButton.ButtonCancel
                    };

                    var result = await ShowMessageBox("Wollen Sie die Bearbeitungen der offenen Lieferungen verbuchen,\nverwerfen oder abbrechen und zurück in die Bearbeitungsansicht?", buttons: buttons,
                        defaultButton: buttons.First(), cancelButton: buttons.Last());
                    if (result == buttonVerbuchen)
                    {
                        // Both flags are set and cleared together; the IsVerbucheRueckstaende
                        // setter publishes SyncInProgressEvent each time.
                        using (new ExecuteAroundLifetime(() => IsLoadingPositionen = IsVerbucheRueckstaende = true, () => IsLoadingPositionen = IsVerbucheRueckstaende = false))
                        {
                            var (exception, AbsagenSAPEx, AnpassenERPEx, NachbestellenEx) = await Task.Run(async () =>
                            {
                                List<AgendaPoco> agenda;
                                try
                                {
                                    // If entering the session data fails, the error is logged and
                                    // returned, and none of the three exports runs.
                                    agenda = await _rueckstandService.EnterSessionData(_currentSession);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, "Fehler beim Verbuchen der Rückstände.");
                                    return (e, null as Exception, null as Exception, null as Exception);
                                }

                                Exception AbsagenSAPEx = null;
                                Exception AnpassenERPEx = null;
                                Exception NachbestellenEx = null;
                                try
                                {
                                    // Each export gets only the agenda entries that point to its
                                    // kind of backorder; each runs in its own try, so one failure
                                    // neither skips nor undoes the other two.
                                    await _rueckstandService.RueckstandAbsagenSAP(agenda.Where(r => r.ZuRueckstandSAP != null), _loginService.LoggedInUser);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, "Fehler beim Exportieren der Rückstände in das SAP System.");
                                    AbsagenSAPEx = e;
                                }

                                try
                                {
                                    await _rueckstandService.RueckstandAnpassenERP(agenda.Where(r => r.ZuRueckstandWaWi != null), _loginService.LoggedInUser);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, "Fehler beim Exportieren der Rückstände-Anpassungen in das ERP-System.");
                                    AnpassenERPEx = e;
                                }

                                try
                                {
                                    await _rueckstandService.RueckstandNachbestellen(agenda.Where(r => r.ZuRueckstandNachbestellen != null), _loginService.LoggedInUser);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, "Fehler beim Exportieren der Rückstände-Nachbestellungen in das ERP-System.");
                                    NachbestellenEx = e;
                                }
                                return (null as Exception, AbsagenSAPEx, AnpassenERPEx, NachbestellenEx);
                            });
                            // A failure while entering the session data takes precedence; export
                            // failures lead to a hint and to the agenda view, where the export can
                            // be retried.
                            if (exception != null)
                            {
                                await ShowMessageBox("Beim Abschließen der offenen Lieferungen gab es Probleme.\n\nSollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", type:MessageType.Error);
                            }
                            else if (new[] { AbsagenSAPEx, AnpassenERPEx, NachbestellenEx }.Any(x => x != null))
                            {
                                await ShowMessageBox("Beim Absagen der offenen Lieferungen im SAP oder dem Anpassen/Nachbestellen im ERP ist ein Fehler aufgetreten.\n" +
                                                     "Bitte probieren Sie den Export über die Agenda erneut.\n\n" +
                                                     "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.");
                                await SwitchToRueckAgendas();
                            }
                        }
                    }
                    else if (result == buttonVerwerfen)
                    {
                        _rueckstandService.DeleteSessionCascading(_currentSession);
                    }

                    // Runs after every choice, including cancel, so the view shows the service's
                    // current state.
                    await ReloadData();
                    return;
                }

                // Nothing was completed, so the session is deleted without asking; the message
                // appears only if heads were shown.
                _rueckstandService.DeleteSessionCascading(_currentSession);

                if (Positionen.Any())
                {
                    await ShowMessageBox("Da keine offenen Lieferungen bearbeitet wurden, werden die Daten verworfen.");
                }
            }
            await ReloadData();
            return;
        }

        /// <summary>
        /// Asks the service for a plan that matches the configured cancel strategy. If the planned
        /// quantity equals the entered one, the head is completed for the logged-in user, saved and
        /// reloaded, and true is returned. Otherwise the VM takes the service's quantity: for
        /// example, 5 entered and 6 planned leaves 6 in the field, shows the notice, and returns
        /// false.
        /// </summary>
        private async Task<bool> ErledigeKopf(RueckstandKopfVM kopfVM)
        {
            var stornoArt = _einstellungenService.GetEinstellungen().StornierenArt;
            var mengeAb = kopfVM.MengeBearbeitet;
            var kopf = _rueckstandService.Suggestions(kopfVM.Poco, stornoArt);
            if (kopf.MengeBearbeitet == mengeAb)
            {
                kopf.ErledigtDurch = _loginService.LoggedInUser;
                _rueckstandService.UpdateRueckstand(kopf);
                UserNotification = null;
                await ReloadKopf(kopfVM);
                return true;
            }

            kopfVM.MengeBearbeitet = kopf.MengeBearbeitet;
            // The head object is not replaced on rejection; it is only re-selected and focused so
            // the user can edit again.
            await SelectAgain(kopfVM);
            UserNotification = "Das für die gewünschte Menge erforderliche Storno kann nicht\ndurchgeführt werden. Das mögliche Minimum wurde gesetzt.";
            return false;
        }

        /// <summary>
        /// Gives the Id of the active head, or of the head of the active position; it is null for
        /// anything else, and the flag is always true.
        /// </summary>
        protected (bool, int?) GetActiveKopfId()
        {
            int? kopfId = null;
            if (ActivePosition is IRueckstandPositionVM posVM)
            {
                kopfId = posVM.Kopf?.Id;
            }

            if (ActivePosition is RueckstandKopfVM kopfVM)
            {
                kopfId = kopfVM.Id;
            }

            return (true, kopfId);
        }

        /// <summary>
        /// Runs on the thread pool and keeps only the two backorder agenda kinds.
        /// </summary>
        private Task<List<AgendaPoco>> GetOpenAgendas() => Task.Run(() => _agendaService.FindAgendaEintraege(false)
            .Where(a => a.Art == AgendaArt.RueckstandsBuchungObleza || a.Art == AgendaArt.RueckstandsAbsageObleza).ToList());

        private async Task LoadPositionen()
        {
            // With the feature disabled, Positionen and the session are left unchanged.
            if (!_featureService.IsEnabled(FeatureFlag.OffeneLieferungen))
            {
                return;
            }

            if (Positionen != null)
            {
                // The old head view models release their command helpers before the collection is
                // replaced.
                foreach (var k in Positionen)
                {
                    k.ClearVMCommandHelper();
                }
            }

            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => IsLoadingPositionen = false))
            {
                // The agenda query starts before the positions are loaded and is awaited
                // afterwards, so both run at the same time.
                var agendasTask = GetOpenAgendas();
                var (currentSession, newPositionen, vedraltet) = await Task.Run(async () =>
                {
                    var sessionPoco = _rueckstandService.GetActiveSession(RekoLieferant.Poco);
                    var veraltet = IsSessionVeraltet(sessionPoco);
                    // A stale session yields an empty list but is still returned, so
                    // SessionVeraltet is set and ending the session stays disabled.
                    if (!veraltet)
                    {
                        var positionenPoco = _rueckstandService.GetRueckstandKopfPocos(sessionPoco);
                        if (positionenPoco != null && positionenPoco.Any())
                        {
                            var newPositionen = positionenPoco.Select(p => new RueckstandKopfVM(p, this));
                            // Heads are sorted by Artikel.
                            return (sessionPoco, new ObservableCollection<RueckstandKopfVM>(newPositionen.OrderBy(p => p.Artikel)), veraltet);
                        }
                    }
                    return (sessionPoco, new ObservableCollection<RueckstandKopfVM>(), veraltet);
                });
                // Setting CurrentSession recomputes SessionRemainingTime through the
                // property-changed handler.
                CurrentSession = currentSession;
                SessionVeraltet = vedraltet;
                foreach (var kopf in newPositionen)
                {
                    // Each head is wired and flagged before Positionen is assigned, so the
                    // collection is complete when it is published.
                    PostProcessNewPositionen(kopf);
                }
                Positionen = newPositionen;

                var agendaPocos = await agendasTask;
                AnyRueckAgendas = agendaPocos.Any();
            }
        }

        private void Kopf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Subscribed on every head by PostProcessNewPositionen; besides refreshing the search
            // flag, leaving a modified quantity field re-submits the head through
            // KopfBearbeitetImplicitExec, whose task is not awaited.
            if (e.PropertyName == nameof(RueckstandKopfVM.IsMengeBearbeitetFocusedWithin))
            {
                RaisePropertyChanged(nameof(KeyboardInputForSearchEnabled));

                if (sender is RueckstandKopfVM kopf)
                {
                    if (!kopf.IsMengeBearbeitetFocusedWithin)
                    {
                        if (kopf.MengeBearbeitetIsModified)
                        {
                            KopfBearbeitetImplicitExec(kopf);
                        }
                    }
                }
            }
        }

        private Task ReloadKopf(RueckstandKopfPoco rueckstand)
        {
            // Reads the current state of the head from the service on the thread pool.
            return ReloadKopf(() => Task.Run(() => _rueckstandService.GetRueckstandKopfPoco(rueckstand)));
        }

        private async Task ReloadKopf(Func<Task<RueckstandKopfPoco>> reload)
        {
            var kopf = await reload();
            // The head must already be in Positionen exactly once: with no match IndexOf returns
            // -1 and the indexer below throws, and a duplicate key makes SingleOrDefault throw.
            var oldKopfVM = Positionen.Where(p => p.Poco.EqualsKey(kopf)).SingleOrDefault();
            var activeIndex = Positionen.IndexOf(oldKopfVM);
            oldKopfVM?.ClearVMCommandHelper();
            var kopfVM = new RueckstandKopfVM(kopf, this);
            PostProcessNewPositionen(kopfVM);
            // Every rebuilt head is marked as edited while a filter is active.
            kopfVM.EditedWhileFilterActive = true;
            // Replacing by index keeps the head's place in the list and raises a collection
            // change, which refreshes KeyboardInputForSearchEnabled.
            Positionen[activeIndex] = kopfVM;
        }

        /// <summary>
        /// Attaches Kopf_PropertyChanged, links each SAP position back to its head, and for heads
        /// with a quantity marks positions from both strategies. For example, if the Smallest plan
        /// gives 0, 4, 2 for three positions, only the first becomes IsSmallestSum.
        /// </summary>
        private void PostProcessNewPositionen(RueckstandKopfVM kopf)
        {
            kopf.PropertyChanged += Kopf_PropertyChanged;
            foreach (var sapVM in kopf.PositionenSAP)
            {
                sapVM.KopfFull = kopf;
            }

            if (kopf.MengeBearbeitet != null)
            {
                var min = _rueckstandService.Suggestions(kopf.Poco, RueckstandStornierenArt.Smallest);
                var max = _rueckstandService.Suggestions(kopf.Poco, RueckstandStornierenArt.Youngest);
                // The flags are set by index, so they are set only when both plans have as many
                // positions as the head.
                if (kopf.PositionenSAP.Count == min.PositionenSAP.Count && kopf.PositionenSAP.Count == max.PositionenSAP.Count)
                {
                    for (int i = 0; i < kopf.PositionenSAP.Count; i++)
                    {
                        kopf.PositionenSAP[i].IsSmallestSum = min.PositionenSAP[i].MengeBearbeitet == 0;
                        kopf.PositionenSAP[i].IsYoungest = max.PositionenSAP[i].MengeBearbeitet == 0;
                    }
                }
            }
        }

        /// <summary>
        /// A head maps to its own Poco, a position to the Poco of its head in Positionen; anything
        /// else, or a position with no matching head, gives null.
        /// </summary>
        private RueckstandKopfPoco GetKopf(IRueckstandActivePosVM activePosVM)
        {
            if (activePosVM is RueckstandKopfVM kopf)
            {
                return kopf.Poco;
            }
            if (activePosVM is IRueckstandPositionVM posVM)
            {
                return Positionen.Where(p => p.IsEqualKey(posVM.Kopf)).SingleOrDefault()?.Poco;
            }
            return null;
        }

        private async Task ReloadKopf(IRueckstandActivePosVM activePosVM)
        {
            var kopf = GetKopf(activePosVM);
            await ReloadKopf(kopf);
        }

        /// <summary>
        /// The base reload runs before positions and session are loaded again.
        /// </summary>
        protected override async Task ReloadData()
        {
            await base.ReloadData();
            await LoadPositionen();
        }
    }
}
