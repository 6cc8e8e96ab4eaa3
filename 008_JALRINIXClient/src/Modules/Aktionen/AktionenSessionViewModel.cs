/*
 * Drives the Aktionen screen. It loads one session of promotion contracts, with its sales
 * statistics, alternatives and order infos, on a worker thread. It turns these into row view
 * models and hands them to three tabs that share search, sort and favourite settings. Two
 * dispatcher timers run alongside: one counts down the four-hour session time shown in the
 * breadcrumb, the other polls the database at most every 5 seconds while a new session is prepared
 * and reloads once it is active or has failed. Quantity changes go through Berechnen, whose
 * discount replacements are pushed into the staffel view models, and the RabattUpdated event then
 * recomputes the totals. Closing a session books and exports its released positions, or discards
 * the session when nothing was released.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using QUAVABEX.Collections;
using QUAVABEX.Disposable;
using QUAVABEX.Threading;
using QUAVABEX.UI;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.App_.Events;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using IAktionenServiceData = JALRINIX.Common.Services.IAktionenServiceData;
using JALRINIX.Contracts.ERP;
using JALRINIX.Contracts.SyncService;
using JALRINIX.Contracts.SyncService.Data;
using Microsoft.Extensions.Logging;
using Polly;
using Prism.Regions;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Window view model holding the loaded session, its contracts and lookup dictionaries, and
    /// coordinating the three tab view models that FillMenuButtons creates.
    /// </summary>
    public class AktionenSessionViewModel : WindowViewModel<AktionenNotification, IWindowViewModel>
    {
        private readonly ILoginService _loginService;
        private readonly IAktionenService _aktionenService;
        private readonly IEinstellungenService _einstellungenService;
        private readonly IFavoritenService _favoritenService;
        private readonly IAbsatzstatistikService _absatzstatistikService;
        private readonly IEinstellungenAktionenService _einstellungenAktionenService;
        private readonly IAgendaService _agendaService;
        private readonly IAlternativenService _alternativenService;
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// The three tab view models in fixed order: 0 Sammelrabatte, 1 Auftragsrabatte, 2 Abrufer.
        /// ActiveTabIndex indexes into this array, and the numeric tab choices in
        /// AktionAbschliessen rely on this order. It is null until FillMenuButtons runs in
        /// OnLoadContent.
        /// </summary>
        private AktionenTabViewModel[] _tabs;
        private string[] _breadcrumb;

        #region TimeIt DB Auslese & Timestamp
        /// <summary>
        /// Start of the preparation of the new session, as read from LadeStart in the database. The
        /// sync timer uses it to show elapsed time and to abort after 30 minutes.
        /// NeueSessionExecute resets it to null.
        /// </summary>
        private DateTime? _lastSessionLoadStart;
        /// <summary>
        /// Time of the sync timer's last database read. It limits polling to one read per 5
        /// seconds, and null forces a read on the next tick.
        /// </summary>
        private DateTime? _lastSessionDBRead;

        #endregion

        public ICommand AktionenNeuLadenCommand { get; private set; }
        public ICommand AktionenAbschliessenCommand { get; private set; }

        /// <summary>
        /// Leads to the start page filtered to open agendas, the same target that
        /// NeueSessionExecute and the ERP export failure path use.
        /// </summary>
        public ICommand GoToAktionenAgendaCommand { get; }

        /// <summary>
        /// Dialog request for the session closing summary; it is created in OnInitialize and is
        /// null before that.
        /// </summary>
        public DialogInteractionRequest<SessionAbschlussNotification> SessionAbschlussViewViewRequest { get; private set; }

        public AktionenSessionViewModel(ILoginService loginService, IAktionenService aktionenService, IEinstellungenService einstellungenService,
            IFavoritenService favoritenService, IAbsatzstatistikService absatzstatistikService, IEinstellungenAktionenService einstellungenAktionenService,
            IAgendaService agendaService, IAlternativenService alternativenService, IRegionManager regionManager)
        {
            _loginService = loginService;
            _aktionenService = aktionenService;
            _einstellungenService = einstellungenService;
            _favoritenService = favoritenService;
            _absatzstatistikService = absatzstatistikService;
            _einstellungenAktionenService = einstellungenAktionenService;
            _agendaService = agendaService;
            _alternativenService = alternativenService;
            _regionManager = regionManager;

            // The reload, EKF recalculation and new-session commands share one guard. They are
            // disabled while a row is in explicit edit mode, while another Aktionen view is open,
            // or while positions are loading. ObservesProperty re-queries the guard whenever one
            // of these properties changes.
            RefreshPositionenCommand = new AsyncDelegateCommand(ReloadData, () => !ProhibitZeileChange && !IsLoadingPositionen)
                .ObservesProperty(() => ProhibitZeileChange)
                .ObservesProperty(() => IsLoadingPositionen);

            RecalcEkfCommand = new AsyncDelegateCommand(RecalcEkf, () => !ProhibitZeileChange && !IsLoadingPositionen)
                .ObservesProperty(() => ProhibitZeileChange)
                .ObservesProperty(() => IsLoadingPositionen);

            AktionenNeuLadenCommand = new AsyncDelegateCommand(NeueSessionExecute, () => !ProhibitZeileChange && !IsLoadingPositionen)
                .ObservesProperty(() => ProhibitZeileChange)
                .ObservesProperty(() => IsLoadingPositionen);

            // Closing additionally needs a loaded session that is not past the 48-hour limit
            // checked by IsSessionVeraltet.
            AktionenAbschliessenCommand = new AsyncDelegateCommand(AktionAbschliessen, () => !ProhibitZeileChange && !IsLoadingPositionen && !SessionVeraltet && Session != null)
                .ObservesProperty(() => ProhibitZeileChange)
                .ObservesProperty(() => IsLoadingPositionen)
                .ObservesProperty(() => SessionVeraltet)
                .ObservesProperty(() => Session);

            GoToAktionenAgendaCommand = new AsyncDelegateCommand(SwitchToAktionenAgendas);

            // Every RabattUpdated raise, whether from ApplyUpdate or LoadPositionen, recomputes
            // the totals through UpdateErfolgsanzeige.
            RabattUpdated += UpdateErfolgsanzeige;

            // The timer keeps only a weak reference to this view model in its Tag and calls a
            // static handler, so a running timer does not keep a discarded view model alive. The
            // handler stops the timer once the target has been collected. It ticks every minute to
            // refresh the remaining session time.
            _sessionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(1),
                Tag = new WeakReference<AktionenSessionViewModel>(this)
            };
            _sessionTimer.Tick += SessionTimer_Tick;
            _sessionTimer.Start();

            // Ticks every 500 ms but is only started while a new session is prepared, by
            // OnLoadContent or NeueSessionExecute. It is stopped again by its own tick handler, by
            // NeueSessionExecute and on unload.
            _aktionenSyncTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500),
                Tag = new WeakReference<AktionenSessionViewModel>(this)
            };
            _aktionenSyncTimer.Tick += AktionenSyncTimerTick;
        }

        private int _activeTabIndex;
        public int ActiveTabIndex
        {
            get => _activeTabIndex;
            set
            {
                // The old index is captured before SetProperty overwrites the field, so the
                // callback can move the header subscription from the previous tab to the new one.
                // Both indexes point into _tabs, which must already exist.
                var oldTabIndex = _activeTabIndex;
                SetProperty(ref _activeTabIndex, value, () =>
                {
                    UpdateBreadcrumb();
                    _tabs[_activeTabIndex].PropertyChanged += ActiveTabHeader_ChangedHandler;
                    _tabs[oldTabIndex].PropertyChanged -= ActiveTabHeader_ChangedHandler;
                });
            }
        }

        #region Session Handling

        /// <summary>
        /// Raised by SetAktionenListeToKontraktZeile so that a subscriber can bring the given row
        /// into its list.
        /// </summary>
        public event Action<IKontraktZeileVM> SetKontraktZeileInListe;

        public void SetAktionenListeToKontraktZeile(IKontraktZeileVM toKontraktZeile) =>
            SetKontraktZeileInListe?.Invoke(toKontraktZeile);

        private AktionenSessionVM _session;
        public AktionenSessionVM Session
        {
            get {
                return _session;
            }
            set {
                SetProperty(ref _session, value);
                // Recomputes the remaining time at once. Example: a start 3 h 10 min ago gives 4 h
                // minus 3 h 10 min, which is 50 min. With no session, Session?.Start is null, the
                // whole expression lifts to null, and the breadcrumb drops its time part.
                SessionRemainingTime = SessionTimeout - (DateTime.Now - Session?.Start);
            }
        }

        private TimeSpan? _sessionRemainingTime;
        public TimeSpan? SessionRemainingTime
        {
            get => _sessionRemainingTime;
            // Each change rebuilds the breadcrumb, whose time text is derived from this value.
            set => SetProperty(ref _sessionRemainingTime, value, UpdateBreadcrumb);
        }

        /// <summary>
        /// Time part appended to the active tab's breadcrumb label; it is empty when no remaining
        /// time is known.
        /// </summary>
        private string _sessionTimeBreadcrumb;
        public string SessionTimeBreadcrumb
        {
            get => _sessionTimeBreadcrumb;
            set => SetProperty(ref _sessionTimeBreadcrumb, value);
        }

        private readonly DispatcherTimer _sessionTimer;
        /// <summary>
        /// Session lifetime counted from Session.Start. In this class, running past it only changes
        /// the breadcrumb text to the expired wording.
        /// </summary>
        private readonly TimeSpan SessionTimeout = new TimeSpan(4, 0, 0);

        /// <summary>
        /// Static so that the timer holds no strong reference to the instance; the weak reference
        /// in the Tag supplies the target.
        /// </summary>
        private static void SessionTimer_Tick(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer timer &&
                timer.Tag is WeakReference<AktionenSessionViewModel> weakTarget)
            {
                if (weakTarget.TryGetTarget(out var target))
                {
                    target.SessionRemainingTime = target.SessionTimeout - (DateTime.Now - target.Session?.Start);
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        private readonly DispatcherTimer _aktionenSyncTimer;

        /// <summary>
        /// Elapsed time of the current session preparation; each change is reformatted into
        /// AktionenSyncTimeString. A null value leaves the previous string unchanged.
        /// </summary>
        public TimeSpan? AktionenSyncTime
        {
            get {
                return _aktionenSyncTime;
            }
            set
            {
                SetProperty(ref _aktionenSyncTime, value, UpdateSyncTime);
            }
        }
        private TimeSpan? _aktionenSyncTime;

        /// <summary>
        /// Shown elapsed-preparation text in minutes and seconds; it is empty when the elapsed time
        /// is zero.
        /// </summary>
        public string AktionenSyncTimeString
        {
            get {
                return _aktionenSyncTimeString;
            }
            set {
                SetProperty(ref _aktionenSyncTimeString, value);
            }
        }
        private string _aktionenSyncTimeString;

        /// <summary>
        /// Maps a preparation step to the German wait text shown while a new session is prepared.
        /// Each known step gets the common prefix plus its own line. Null, and any step without a
        /// case here such as SyncAbgeschlossen, falls through to the error text.
        /// </summary>
        public static string SessionSyncSchrittTexte(SessionLadeschritt? sessionLadeschritt)
        {
            const string prefix = "Eine neue Sitzung wird vorbereitet. Bitte warten ...\n";
            if (sessionLadeschritt != null)
            {
                switch (sessionLadeschritt ?? SessionLadeschritt.VorSyncStart)
                {
                    case SessionLadeschritt.VorSyncStart:
                        return prefix + "Warte auf Beginn der Synchronisation ...";
                    case SessionLadeschritt.LadeAktionsdaten:
                        return prefix + "Lade Aktionsdaten aus SAP ...";
                    case SessionLadeschritt.LadeLagerstaende:
                        return prefix + "Lade Lagerstände ...";
                    case SessionLadeschritt.LadeAbsatzstatistiken:
                        return prefix + "Lade Absatzstatistiken ...";
                    case SessionLadeschritt.LadeBestellungen:
                        return prefix + "Lade Bestellungen ...";
                    case SessionLadeschritt.BerechneErfolgskoeffizient:
                        return prefix + "Berechne Erfolgskoeffizient ...";
                    default:
                        break;
                }
            }

            // Reached both for a null step and for any step outside the listed cases.
            return "Es ist ein Fehler beim Vorbereiten einer neuen Sitzung aufgetreten.\n" +
                   "Wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in";
        }

        /// <summary>
        /// Runs only as the change callback of AktionenSyncTime; null values are skipped so the
        /// last shown time remains visible.
        /// </summary>
        private void UpdateSyncTime()
        {
            if (AktionenSyncTime != null)
                AktionenSyncTimeString = FormatTimeSpan((TimeSpan)AktionenSyncTime);
        }

        /// <summary>
        /// Formats minutes and seconds only. For example, 65 s becomes 01:05, while 1 h 2 min 3 s
        /// shows 02:03 because hours are not part of the pattern.
        /// </summary>
        private string FormatTimeSpan(TimeSpan time)
        {
            // Exclude display when 0
            if (time == TimeSpan.Zero)
                return "";
            return time.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Poll loop while a new session is prepared. Between database reads it only updates the
        /// elapsed time. It stops itself and reloads when the session has become active, when
        /// preparation has run over 30 minutes, or when the newest closed session ended before
        /// SyncAbgeschlossen. The active-session and closed-session checks only run while
        /// TimerResponsibleForSessionActive is set; the 30-minute check always runs.
        /// </summary>
        private static void AktionenSyncTimerTick(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer timer &&
                timer.Tag is WeakReference<AktionenSessionViewModel> weakTarget)
            {
                if (weakTarget.TryGetTarget(out var target))
                {
                    try
                    {
                        // Example: with the last read 3 s ago, no query happens on this tick and
                        // only AktionenSyncTime is refreshed. At 5 s or more, or before the first
                        // read, the session tables are queried.
                        if (target._lastSessionDBRead == null ||
                            (DateTime.Now - target._lastSessionDBRead.Value) >= TimeSpan.FromSeconds(5))
                        {
                            AktionenSessionPoco currentSession = null;
                            // While NeueSessionExecute awaits the preparation this flag is false,
                            // so the timer only reports progress and leaves the reload to that
                            // method.
                            if (target.TimerResponsibleForSessionActive)
                            {
                                // An active session means preparation has finished, so polling
                                // stops, the loading flag is cleared and the session's data is
                                // loaded.
                                currentSession = target._aktionenService.GetActiveSession();
                                if (currentSession != null)
                                {
                                    timer.Stop();
                                    target.IsNewSessionLoading = false;
                                    target.ReloadData();
                                    return;
                                }
                            }

                            currentSession = target._aktionenService.GetPrepairedSession();
                            if (currentSession != null)
                            {
                                // A missing LadeStart becomes DateTime.MinValue, which puts the
                                // elapsed time far above 30 minutes, so such a session is closed
                                // on this same tick.
                                target._lastSessionLoadStart = currentSession.LadeStart ?? DateTime.MinValue;
                                target.SyncAktionenSchrittText =
                                    SessionSyncSchrittTexte(currentSession.SessionLadeschritt);
                                target._lastSessionDBRead = DateTime.Now;

                                // Example: a LadeStart 31 minutes ago gives a span above 30
                                // minutes, and the preparation is aborted; at 29 minutes polling
                                // continues.
                                var timeSpanSinceStart = (DateTime.Now - target._lastSessionLoadStart);

                                if (timeSpanSinceStart > TimeSpan.FromMinutes(30))
                                {
                                    // Es hat ungewöhnlich lange gedauert, schließe die Session sicherheitshalber
                                    target._aktionenService.CloseSession(currentSession);
                                    // The error is logged and shown to the user, and then the
                                    // timer stops and the screen reloads, as on the other exit
                                    // paths.
                                    target.Logger.LogError(
                                        $"Das Vorbereiten der Sitzung {currentSession.Id} hat länger als 30 Minuten gedauert und wurde abgebrochen!");

                                    target.ShowMessageBox(
                                        $"Das Vorbereiten der neuen Sitzung hat zu lange gedauert und wurde abgebrochen.\n" +
                                        $"Sie können versuchen, nochmal eine neue Sitzung zu starten.\n" +
                                        $"Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);

                                    timer.Stop();
                                    target.IsNewSessionLoading = false;
                                    target.ReloadData();
                                    return;
                                }
                            }
                            else
                            {
                                // No prepared session is left. If this instance is responsible,
                                // the newest closed session tells whether the preparation ended
                                // normally; any step other than SyncAbgeschlossen is reported as a
                                // failure.
                                if (target.TimerResponsibleForSessionActive)
                                {
                                    currentSession = target._aktionenService.GetNewestClosedSession();
                                    if (currentSession != null &&
                                        currentSession.SessionLadeschritt != SessionLadeschritt.SyncAbgeschlossen)
                                    {
                                        // Beim Vorbereiten der Sitzung dürfte wohl was schiefgegangen sein
                                        target.Logger.LogError(
                                            $"Beim Vorbereiten der Sitzung {currentSession.Id} dürfte ein Fehler passiert sein!");
                                        target.ShowMessageBox(
                                            $"Beim Abrufen der Aktionen gab es Probleme.\n\n" +
                                            $"Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);

                                        timer.Stop();
                                        target.IsNewSessionLoading = false;
                                        target.ReloadData();
                                        return;
                                    }
                                }
                            }
                        }

                        // Runs on every tick, including ticks without a database read. While
                        // _lastSessionLoadStart is still null the result is null, and the
                        // displayed time stays as it was.
                        target.AktionenSyncTime = DateTime.Now - target._lastSessionLoadStart;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and kept inside the handler; the timer is not
                        // stopped on this path, so the next tick tries again.
                        target.Logger.LogError(ex, $"Fehler beim Verarbeiten des {nameof(AktionenSyncTimerTick)}");
                    }
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        #endregion

        #region City-Pane Data

        /// <summary>
        /// All contract view models of the loaded session, later split into the tabs by period;
        /// empty when no session or an expired one was loaded.
        /// </summary>
        public ImmutableList<KontraktVM> Kontrakte
        {
            get => _kontrakte;
            set => SetProperty(ref _kontrakte, value);
        }

        private ImmutableList<KontraktVM> _kontrakte;

        /// <summary>
        /// Lookup from each staffel POCO to the view model built for it in the last load.
        /// ApplyUpdate uses it to route service results, so it must come from the same load as
        /// _aktionsModel.
        /// </summary>
        private ImmutableDictionary<KonditionStaffelPoco, KonditionStaffelVM> StaffelMappingPoco2Vm { get; set; }

        #endregion

        #region Spalten-Header

        /// <summary>
        /// Read from the logged-in user on every access; FillMenuButtons copies the value into each
        /// tab.
        /// </summary>
        public bool HasAccessToAktionen => _loginService.LoggedInUser.HasAccessAktionen;

        public bool ShowMessageFirstOfMonth
        {
            get => _showMessageFirstOfMonth;
            set => SetProperty(ref _showMessageFirstOfMonth, value);
        }

        private bool _showMessageFirstOfMonth;

        public AktionenTabViewModel SammelrabatteHeader
        {
            get => _sammelrabatteHeader;
            set => SetProperty(ref _sammelrabatteHeader, value);
        }


        public AktionenTabViewModel AbruferHeader
        {
            get => _abruferHeader;
            set => SetProperty(ref _abruferHeader, value);
        }

        public AktionenTabViewModel AuftragsrabatteHeader
        {
            get => _auftragsrabatteHeader;
            set => SetProperty(ref _auftragsrabatteHeader, value);
        }


        public bool IsSpecialHeaderMode
        {
            get => _isSpecialHeaderMode;
            set
            {
                SetProperty(ref _isSpecialHeaderMode, value);
            }
        }


        /// <summary>
        /// One search text for all three tabs. Before FillMenuButtons has run, _tabs is null and
        /// only the field is set.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);

                // Update search field values for each tab
                if (_tabs != null)
                {
                    foreach (var tab in _tabs)
                        tab.UpdateSearchTextForTab(_searchText);
                }
            }
        }


        public bool AnyAktionAgendas
        {
            get => _anyAktionAgendas;
            set => SetProperty(ref _anyAktionAgendas, value);
        }

        public bool IsAktionenAbschliessen
        {
            get => _isAktionenAbschliessen;
            // Each change publishes SyncInProgressEvent with the new value, marking the start and
            // end of closing and ERP export.
            set => SetProperty(ref _isAktionenAbschliessen, value, () => { EventAggregator.GetEvent<SyncInProgressEvent>().Publish(IsAktionenAbschliessen); });
        }

        private AktionenTabViewModel _sammelrabatteHeader;
        private AktionenTabViewModel _abruferHeader;
        private AktionenTabViewModel _auftragsrabatteHeader;
        private bool _isSpecialHeaderMode;
        private string _searchText;
        private bool _anyAktionAgendas;
        private bool _isAktionenAbschliessen;
        private bool _isNewSessionLoading;
        /// <summary>
        /// True while a new session is prepared. It is set by OnLoadContent when a prepared session
        /// exists and by NeueSessionExecute for its duration, and it is cleared by the sync timer
        /// when preparation ends.
        /// </summary>
        public bool IsNewSessionLoading
        {
            get => _isNewSessionLoading;
            set => SetProperty(ref _isNewSessionLoading, value);
        }

        private bool _timerResponsibleForSessionActive;

        /// <summary>
        /// Set when this instance is expected to pick up the prepared session once it turns active;
        /// the sync timer checks it before looking for active or failed sessions.
        /// </summary>
        public bool TimerResponsibleForSessionActive
        {
            get => _timerResponsibleForSessionActive;
            set => SetProperty(ref _timerResponsibleForSessionActive, value);
        }

        private string _syncAktionenSchrittText;

        /// <summary>
        /// Progress text produced by SessionSyncSchrittTexte for the current preparation step.
        /// </summary>
        public string SyncAktionenSchrittText
        {
            get { return _syncAktionenSchrittText; }
            set { SetProperty(ref _syncAktionenSchrittText, value); }
        }


        #endregion

        #region Data to Calculate 

        /// <summary>
        /// Sales statistics per PZN, each list ordered newest year first as grouped in
        /// LoadPositionen. They are passed to EKF calculation and to Mischgruppe discount updates.
        /// </summary>
        private ImmutableDictionary<int, List<AbsatzstatistikPoco>> _absatzDictionary;
        public ImmutableDictionary<int, List<AbsatzstatistikPoco>> AbsatzDictionary 
        {
            get => _absatzDictionary;
            set => SetProperty(ref _absatzDictionary, value);
        }

        /// <summary>
        /// Result of the alternatives service for the loaded session. It is passed to KontraktVM
        /// construction, EKF calculation and Mischgruppe discount updates.
        /// </summary>
        private ImmutableDictionary<int, (AktionenAlternativeInSessionPoco aktionen, List<AktionenAlternativeInSessionPoco> all)> _alternativenDictionary;
        public ImmutableDictionary<int, (AktionenAlternativeInSessionPoco aktionen, List<AktionenAlternativeInSessionPoco> all)> AlternativenDictionary
        {
            get => _alternativenDictionary;
            set => SetProperty(ref _alternativenDictionary, value);
        }

        /// <summary>
        /// Order infos per PZN for the loaded session, grouped in LoadPositionen and used by EKF
        /// calculation.
        /// </summary>
        private ImmutableDictionary<int, List<AktionenBestellInfoPoco>> _bestellInfoDictionary;
        public ImmutableDictionary<int, List<AktionenBestellInfoPoco>> BestellInfoDictionary
        {
            get => _bestellInfoDictionary;
            set => SetProperty(ref _bestellInfoDictionary, value);
        }

        /// <summary>
        /// Full data model from the last load. Berechnen hands it to the service for every discount
        /// update, and DumpModelToClipboard serialises it. An empty AktionsModel is kept when no
        /// session or an expired one was loaded.
        /// </summary>
        private AktionsModel _aktionsModel;

        /// <summary>
        /// Settings for EKF calculation and highlighting. They are refreshed in OnLoadContent,
        /// LoadPositionen and RecalcEkf, and they are null after loading no session or an expired
        /// one.
        /// </summary>
        private EinstellungenAktionenPoco _ekfEinstellungen;
        public EinstellungenAktionenPoco EkfEinstellungen
        {
            get => _ekfEinstellungen;
            set => SetProperty(ref _ekfEinstellungen, value);
        }

        #endregion

        #region Favoriten Filter

        private FavoritenVM _selectedFavorit;

        public FavoritenVM SelectedFavorit
        {
            get => _selectedFavorit;
            // Applying the favourite is posted to the current thread's dispatcher rather than run
            // inside the setter, and any exception is logged instead of escaping.
            set => SetProperty(ref _selectedFavorit, value,
                () => TaskTools.FireAndLogException(Dispatcher.CurrentDispatcher.InvokeAsync(() => ChangeFavorit(_selectedFavorit), DispatcherPriority.Normal).Task, Logger));
        }

        /// <summary>
        /// Copies the favourite's search text, quick filter and sort order into each tab
        /// separately; null is ignored. FavoritIsSelected ends up false for EmptyFavorit, whose
        /// Bezeichnung is empty.
        /// </summary>
        private void ChangeFavorit(FavoritenVM selectedFavorit)
        {
            if (selectedFavorit == null)
                return;

            SammelrabatteHeader.UpdateSelectedFavoritForTab(selectedFavorit);
            AuftragsrabatteHeader.UpdateSelectedFavoritForTab(selectedFavorit);
            AbruferHeader.UpdateSelectedFavoritForTab(selectedFavorit);

            SammelrabatteHeader.UpdateSchnellfilterForTab(selectedFavorit.SchnellfilterSammelrabatte);
            AuftragsrabatteHeader.UpdateSchnellfilterForTab(selectedFavorit.SchnellfilterAuftragsrabatte);
            AbruferHeader.UpdateSchnellfilterForTab(selectedFavorit.SchnellfilterAbrufer);

            SammelrabatteHeader.UpdateSearchTextForTab(selectedFavorit.SuchbegriffSammelrabatte);
            AuftragsrabatteHeader.UpdateSearchTextForTab(selectedFavorit.SuchbegriffAuftragsrabatte);
            AbruferHeader.UpdateSearchTextForTab(selectedFavorit.SuchbegriffAbrufer);

            SammelrabatteHeader.UpdateSortOrderForTab(selectedFavorit.SortierungSammelrabatte);
            AuftragsrabatteHeader.UpdateSortOrderForTab(selectedFavorit.SortierungAuftragsrabatte);
            AbruferHeader.UpdateSortOrderForTab(selectedFavorit.SortierungAbrufer);

            FavoritIsSelected = !selectedFavorit.Bezeichnung.IsNullOrEmpty();
        }

        public List<FavoritenVM> FavoritenListe 
        {
            get => _favoritenListe;
            set => SetProperty(ref _favoritenListe, value);
        }

        private List<FavoritenVM> _favoritenListe;

        public bool FavoritIsSelected
        {
            get => _favoritIsSelected;
            set => SetProperty(ref _favoritIsSelected, value);
        }
        private bool _favoritIsSelected;

        /// <summary>
        /// Default entry that is inserted at the top of FavoritenListe after each load and selected
        /// when no stored favourite matches. Its empty Bezeichnung marks it as no favourite. The
        /// Abrufer tab sorts by PZN, the other tabs by planned quantity.
        /// </summary>
        public FavoritenVM EmptyFavorit { get; } = new FavoritenVM
        {
            Bezeichnung = "",
            SuchbegriffSammelrabatte = null,
            SchnellfilterSammelrabatte = AktionenSchnellfilterEnum.Kein,
            SortierungSammelrabatte = AktionenSortEnum.PLANMENGE,
            SuchbegriffAuftragsrabatte = null,
            SchnellfilterAuftragsrabatte = AktionenSchnellfilterEnum.Kein,
            SortierungAuftragsrabatte = AktionenSortEnum.PLANMENGE,
            SuchbegriffAbrufer = null,
            SchnellfilterAbrufer = AktionenSchnellfilterEnum.Kein,
            SortierungAbrufer = AktionenSortEnum.PZN,
            IstBridalinFavorit = false
        };

        public string PlaceholderTextFavorit => "Favoriten";

        #endregion
        #region Breadcrumb Data

        public decimal? GesamtWarenwert
        {
            get => _gesamtWarenwert;
            set => SetProperty(ref _gesamtWarenwert, value);
        }

        private decimal? _gesamtWarenwert;


        public decimal? GesamtRabattWertBestellung
        {
            get => _gesamtRabattWertBestellung;
            set => SetProperty(ref _gesamtRabattWertBestellung, value);
        }

        private decimal? _gesamtRabattWertBestellung;


        /// <summary>
        /// Discount total divided by goods value, computed in UpdateErfolgsanzeige; it is 0 when
        /// the goods value is 0.
        /// </summary>
        public decimal? GesamtRabattZusaetzlichFaktor
        {
            get => _gesamtRabattZusaetzlichFaktor;
            set => SetProperty(ref _gesamtRabattZusaetzlichFaktor, value);
        }

        private decimal? _gesamtRabattZusaetzlichFaktor;

        #endregion

        #region Sort Data

        public AktionenSortEnum SortOrder
        {
            get => _sortOrder;
            set
            {
                SetProperty(ref _sortOrder, value);

                // Update sort order values for each tab
                if (_tabs != null)
                {
                    // The Abrufer tab keeps its own sort order; only tabs whose Bezeichnung
                    // differs from the Abrufer name receive the shared one.
                    foreach (var tab in _tabs.Where(t => t.Bezeichnung != nameof(AktionenTab.Abrufer)))
                        tab.UpdateSortOrderForTab(_sortOrder);
                }
            }
        }

        private AktionenSortEnum _sortOrder;

        private bool _showHome = true;

        private bool _planungInExplicitEditMode;
        private bool _andereAktionenOffen;
        private bool _sessionVeraltet;
        private bool _mGSelected;

        /// <summary>
        /// True while either flag is set. Both setters raise a change for it explicitly because it
        /// has no backing field, which lets the commands that observe it re-evaluate.
        /// </summary>
        public bool ProhibitZeileChange => PlanungInExplicitEditMode || AndereAktionenOffen;

        public bool PlanungInExplicitEditMode
        {
            get => _planungInExplicitEditMode;
            set => SetProperty(ref _planungInExplicitEditMode, value, () => RaisePropertyChanged(nameof(ProhibitZeileChange)));
        }

        public bool AndereAktionenOffen
        {
            get => _andereAktionenOffen;
            set => SetProperty(ref _andereAktionenOffen, value, () => RaisePropertyChanged(nameof(ProhibitZeileChange)));
        }

        /// <summary>
        /// Set by LoadPositionen; while true, the close command is disabled.
        /// </summary>
        public bool SessionVeraltet
        {
            get => _sessionVeraltet;
            set => SetProperty(ref _sessionVeraltet, value);
        }

        /// <summary>
        /// With a Mischgruppe selected the release mode is always ORIGINAL; otherwise it is read
        /// from the general settings on every access.
        /// </summary>
        public AktionenPlanungFreigabeArt FreigabeArtPlanung => MGSelected ? AktionenPlanungFreigabeArt.ORIGINAL : _einstellungenService.GetEinstellungen().AktionenPlanungFreigabeArt;

        public bool MGSelected
        {
            get => _mGSelected;
            set => SetProperty(ref _mGSelected, value);
        }

        /// <summary>
        /// Both commands are created in the constructor with the shared guard.
        /// </summary>
        public AsyncDelegateCommand RefreshPositionenCommand { get; }
        public AsyncDelegateCommand RecalcEkfCommand { get; }

        #endregion

        #region Calculate Handling

        //event for Summe-Rabatte-Berechnung
        public event Action RabattUpdated;

        #endregion

        #region Methods

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Created here so the request exists before AktionAbschliessen can raise it.
            SessionAbschlussViewViewRequest = new DialogInteractionRequest<SessionAbschlussNotification>(new KeepOpenStrategy());
        }

        /// <summary>
        /// Order matters here: FillMenuButtons creates _tabs before the header subscription and
        /// UpdateBreadcrumb index into it. If a prepared session exists, the sync timer takes over
        /// and positions stay marked as loading. Otherwise the active session is loaded directly.
        /// </summary>
        protected override async void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            EkfEinstellungen = _einstellungenAktionenService.GetEinstellungen();
            PlanungInExplicitEditMode = false;
            FillMenuButtons();
            _tabs[ActiveTabIndex].PropertyChanged += ActiveTabHeader_ChangedHandler;
            UpdateBreadcrumb();
            EventAggregator.GetEvent<ReloadEvent>().Subscribe(ReloadDataAsyncFire);
            SelectedFavorit = EmptyFavorit;

            if (_aktionenService.GetPrepairedSession() != null)
            {
                // If a new session is already loading, the flags stay as they are. Otherwise this
                // instance becomes responsible for picking up the prepared session when it turns
                // active.
                if (!IsNewSessionLoading)
                {
                    TimerResponsibleForSessionActive = true;
                    IsNewSessionLoading = true;
                }

                IsLoadingPositionen = true;

                _aktionenSyncTimer.Start();
            }
            else
            {
                this.IsNewSessionLoading = false;
                await ReloadData();
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The countdown runs only while this view is navigated to; OnNavigatedFrom stops it.
            this._sessionTimer.Start();
            this.UpdateBreadcrumb();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);

            this._sessionTimer.Stop();
        }

        /// <summary>
        /// Undoes what OnLoadContent set up: the sync timer, the header subscription on the active
        /// tab and the ReloadEvent subscription.
        /// </summary>
        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            this._aktionenSyncTimer.Stop();
            _tabs[ActiveTabIndex].PropertyChanged -= ActiveTabHeader_ChangedHandler;
            EventAggregator.GetEvent<ReloadEvent>().Unsubscribe(ReloadDataAsyncFire);
        }

        /// <summary>
        /// A session older than 48 hours counts as expired unless the fixed-value switch disables
        /// expiry, and null is never expired. Example: a session started 50 h ago gives true; one
        /// started 47 h ago gives false.
        /// </summary>
        private bool IsSessionVeraltet(AktionenSessionPoco session) => 
            !Fixwerte.KeinAktionenSessionAblauf() && session != null && (DateTime.Now - session.Start) > TimeSpan.FromHours(48);


        /// <summary>
        /// Builds the rows of one tab. Each contract contributes its Mischgruppen plus only those
        /// positions that belong to no Mischgruppe, so grouped positions appear through their
        /// group. The service sorts the rows, and GetPoco reads Poco at runtime from either row
        /// type.
        /// </summary>
        public List<IKontraktZeileVM> GetKontraktZeilen(IEnumerable<KontraktVM> kontrakte)
        {
            IEnumerable<IKontraktZeileVM> children = null;
            children = kontrakte.SelectMany(k => k.Mischgruppen.Concat<IKontraktZeileVM>(k.KontraktPositionen.Where(kp => kp.TeilVonMg == null)));

            object GetPoco(dynamic vm) => vm.Poco;
            return _aktionenService.SortDefault(children, GetPoco).ToList();
        }

        /// <summary>
        /// Returns the other positions with the same PZN in any contract, leaving out the given
        /// position by key. It returns an empty list for null and for Mischgruppe rows.
        /// </summary>
        public List<KontraktPositionVM> GetKontraktZeilenWithKP(IEnumerable<KontraktVM> kontrakte, IKontraktZeileVM onlyForItem)
        {
            var retval = new List<KontraktPositionVM>();

            if (onlyForItem != null && onlyForItem is KontraktPositionVM kontraktPosition)
            {
                retval = kontrakte.SelectMany(k => k.KontraktPositionen.Where(kp => kp.PZN == kontraktPosition.PZN && !kp.Poco.EqualsKey(kontraktPosition.Poco))).ToList();
            }

            return retval;
        }

        /// <summary>
        /// Uses the same match as GetKontraktZeilenWithKP but only answers whether any exists,
        /// stopping at the first hit.
        /// </summary>
        public bool CanGetKontraktZeilenWithKP(IEnumerable<KontraktVM> kontrakte, IKontraktZeileVM onlyForItem)
        {
            var retval = false;

            if (onlyForItem != null && onlyForItem is KontraktPositionVM kontraktPosition)
            {
                retval = kontrakte.Any(k => k.KontraktPositionen.Any(kp => kp.PZN == kontraktPosition.PZN && !kp.Poco.EqualsKey(kontraktPosition.Poco)));
            }

            return retval;
        }

        /// <summary>
        /// For each changed position and Mischgruppe, a plan that moved to another staffel first
        /// clears the old staffel's session discount, and then the new staffel receives the new
        /// plan. The mapping indexer fails for a staffel POCO that is not in the mapping.
        /// RabattUpdated refreshes the totals once for the whole update.
        /// </summary>
        private void ApplyUpdate(ImmutableList<KontraktVM> vms, ImmutableDictionary<KonditionStaffelPoco, KonditionStaffelVM> mappingPoco2Vm, IAktionenServiceData.RabattReplacement update)
        {
            foreach (var replacement in update.KpReplacements.Values.Concat(update.MgReplacements.Values))
            {
                // A reference comparison: the same staffel object means only the plan changed, so
                // nothing is cleared.
                if (ReferenceEquals(replacement.OldKs, replacement.NewKs) == false)
                {
                    mappingPoco2Vm[replacement.OldKs].SessionRabatt_SetPoco(null);
                }

                mappingPoco2Vm[replacement.NewKs].SessionRabatt_SetPoco(replacement.NewPlan);
            }

            RabattUpdated?.Invoke();
        }

        /// <summary>
        /// Loads the session from getSession, and everything derived from it, on a worker thread,
        /// then assigns the results on the calling thread. IsLoadingPositionen stays true for the
        /// whole block, which keeps the commands disabled.
        /// </summary>
        private async Task LoadPositionen(Func<AktionenSessionPoco> getSession)
        {
            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = true, () => { IsLoadingPositionen = false; }))
            {
                // Started first so that the agenda query runs in parallel with the session load;
                // it is awaited at the end.
                var agendasTask = GetOpenAktionAgendas();

                (var loadedSessionVm, 
                    var loadedModel,
                    var loadedKontrakte, 
                    var loadedStaffelMapping, 
                    var loadedFavoriten, 
                    var loadedAbsatzDictionary, 
                    var loadedAlternativenDict, 
                    var (loadedBestellInfoDictionary, loadedEinstellungen, loadedSessionVeraltet)) = await Task.Run(() =>
                {
                    // Lade die Session
                    var dbsession = getSession();

                    // No session: empty collections and null settings are returned, so the tabs
                    // become empty and Session becomes null.
                    if (dbsession == null)
                    {
                        return (
                            null,
                            new AktionsModel(),
                            ImmutableList<KontraktVM>.Empty, 
                            ImmutableDictionary<KonditionStaffelPoco, KonditionStaffelVM>.Empty,
                            new List<FavoritenVM>(),
                            ImmutableDictionary<int, List<AbsatzstatistikPoco>>.Empty,
                            ImmutableDictionary<int, (AktionenAlternativeInSessionPoco aktionen, List<AktionenAlternativeInSessionPoco> all)>.Empty,
                            (ImmutableDictionary<int, List<AktionenBestellInfoPoco>>.Empty, (EinstellungenAktionenPoco)null, false));
                    }

                    var sessionVeraltet = IsSessionVeraltet(dbsession); // Prüfe schon hier, ob spätere Prozesse überhaupt noch sinnvoll sind!

                    // An expired session keeps only its session view model, so the screen can show
                    // its state. No data is loaded, and the flag in the last tuple element is
                    // true.
                    if (sessionVeraltet)
                    {
                        return (
                            new AktionenSessionVM(dbsession),
                            new AktionsModel(), // Wird nicht verwendet, als Dummy für die anderen Objekte
                            ImmutableList<KontraktVM>.Empty, 
                            ImmutableDictionary<KonditionStaffelPoco, KonditionStaffelVM>.Empty,
                            new List<FavoritenVM>(),
                            ImmutableDictionary<int, List<AbsatzstatistikPoco>>.Empty,
                            ImmutableDictionary<int, (AktionenAlternativeInSessionPoco aktionen, List<AktionenAlternativeInSessionPoco> all)>.Empty,
                            (ImmutableDictionary<int, List<AktionenBestellInfoPoco>>.Empty, (EinstellungenAktionenPoco)null, true));
                    }


                    // Lade primären Kontext
                    var absatzDictionary = _absatzstatistikService.GetAbsatzstatistikBySession(dbsession)
                        .GroupBy(a => a.PZN)
                        .ToImmutableDictionary(p => p.Key, p => p.OrderByDescending(x => x.Jahr).ToList());
                    // Alternatives, order infos and sales statistics are loaded before the model
                    // because the EKF calculation below needs all three.
                    var alternativenDict = _alternativenService.GetAlternativenInSession(dbsession);

                    var GetBestellInfoDictionary = _aktionenService.GetBestellInfosBySession(dbsession)
                        .GroupBy(i => i.PZN)
                        .ToImmutableDictionary(i => i.Key, i => i.ToList());

                    // Lade die Session-Daten
                    var model = _aktionenService.GetFullDataFor(dbsession);


                    // Einstellungen laden für Hervorhebung EKF abhängig vom Schwellwert
                    var einstellungenAktionenPoco = _einstellungenAktionenService.GetEinstellungen();

                    // EKF nachberechnen, wenn noch keine Position einen EKF hat
                    if (model.Kontrakte.SelectMany(k => k.KontraktPositionen).All(p => p.Ekf == null))
                    {
                        // Runs only when no position has an EKF at all. Example: 120 positions
                        // without EKF trigger a full calculation, while a single position with an
                        // EKF skips it, and RecalcEkf is then the way to recompute.
                        _aktionenService.CalculateEkf(dbsession, model, einstellungenAktionenPoco, absatzDictionary, GetBestellInfoDictionary, alternativenDict);

                        // Model neu laden um die EKF-Werte zu int umzurechnen in DB-Model!
                        model = _aktionenService.GetFullDataFor(dbsession);
                    }

                    // Summe-Rabatt berechnen
                    _aktionenService.ApplyUpdate(_aktionenService.CalculateRabatt(model));


                    // UI-Model aufbauen
                    var sessionVm = new AktionenSessionVM(dbsession);

                    // Every KontraktVM is built against the same session view model and the same
                    // alternatives lookup.
                    var Kontrakte = model.Kontrakte.Select(x => new KontraktVM(x, sessionVm, alternativenDict)).ToImmutableList();
                    
                    // Suchstrukturen
                    var StaffelMappingPoco2Vm = Kontrakte.SelectMany(k => k.Mischgruppen.SelectMany(mg => mg.Staffeln)).Concat(Kontrakte.SelectMany(k => k.KontraktPositionen.SelectMany(kp => kp.Staffeln)))
                        .ToImmutableDictionary(s => s.Poco, s => s);

                    // Favoriten lesen
                    var favoriten = _favoritenService.GetFavoriten().Select(f => new FavoritenVM(f)).OrderBy(f => f.Bezeichnung).ToList();


                    // The eighth element is a nested tuple of order infos, settings and the
                    // expired flag, matched by the nested deconstruction above.
                    return (sessionVm,
                        model,
                        Kontrakte, StaffelMappingPoco2Vm, favoriten,
                        absatzDictionary,
                        alternativenDict,
                        (GetBestellInfoDictionary, einstellungenAktionenPoco, sessionVeraltet));
                });

                // Results are assigned back on the calling thread. The expired flag and Session
                // both feed the close command's guard.
                SessionVeraltet = loadedSessionVeraltet;
                _aktionsModel = loadedModel;
                Session = loadedSessionVm;
                Kontrakte = loadedKontrakte;
                StaffelMappingPoco2Vm = loadedStaffelMapping;

                // Einstellungen laden
                EkfEinstellungen = loadedEinstellungen;

                // |===================================================================
                // | Tabs befüllen
                // |===================================================================
                void UpdateTab(AktionenTabViewModel tab, IEnumerable<KontraktVM> kontrakte) => 
                    tab.Data = GetKontraktZeilen(kontrakte);

                // EmptyFavorit is always the first entry. The previously selected favourite is
                // re-selected by key if it still exists, otherwise EmptyFavorit is selected.
                // SingleOrDefault throws if two loaded favourites match the same key.
                loadedFavoriten.Insert(0, EmptyFavorit);

                FavoritenListe = loadedFavoriten;
                SelectedFavorit = loadedFavoriten.SingleOrDefault(f => SelectedFavorit?.Poco.EqualsKey(f.Poco) ?? false) ?? EmptyFavorit;

                AbsatzDictionary = loadedAbsatzDictionary;
                AlternativenDictionary = loadedAlternativenDict;
                BestellInfoDictionary = loadedBestellInfoDictionary;

                // Raised after Kontrakte has been replaced, so UpdateErfolgsanzeige sums the new
                // positions.
                RabattUpdated?.Invoke();
                // Contracts are split by period: Sammelkontrakt goes to tab 0, Auftrag to tab 1
                // and Einschreibung to the Abrufer tab.
                UpdateTab(SammelrabatteHeader, Kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Sammelkontrakt));
                UpdateTab(AuftragsrabatteHeader, Kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Auftrag));
                UpdateTab(AbruferHeader, Kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Einschreibung));

                //==============================prüfung aktionenagenda
                var agendas = await agendasTask; 

                // True when at least one open agenda entry of kind AktionenBestellen exists.
                AnyAktionAgendas = agendas.Any();
            }
        }

        /// <summary>
        /// Default load source: the session the service currently reports as active.
        /// </summary>
        private async Task LoadPositionen()
        {
            await this.LoadPositionen(() => {
                return _aktionenService.GetActiveSession();
            });
        }

        #region IsLoading

        private bool _isLoadingPositionen = true; // muss true bleiben, bis die Session komplett geladen ist!
        public bool IsLoadingPositionen
        {
            get => _isLoadingPositionen;
            // Setting true delays the change notification: a Loaded-priority dispatcher call waits
            // 50 ms before raising it. Setting false raises it at once, and setting the same value
            // does nothing.
            protected set
            {
                if (_isLoadingPositionen != value)
                {
                    _isLoadingPositionen = value;

                    if (_isLoadingPositionen)
                    {
                        this.CurrentDispatcher.Invoke(async () =>
                        {
                            // Einen Zyklus UI verfügbar machen, damit UI gezeichnet wird!
                            await Task.Delay(50);
                            // UI gezeichnet?
                            this.RaisePropertyChanged(nameof(IsLoadingPositionen));
                        }, DispatcherPriority.Loaded);
                    }
                    else
                    {
                        this.RaisePropertyChanged(nameof(IsLoadingPositionen));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Single reload entry point for the commands, the timer and the session flows; it always
        /// reloads the active session.
        /// </summary>
        private Task ReloadData()
        {
            return LoadPositionen();
        }

        /// <summary>
        /// Queues the reload on this view model's dispatcher. Unwrap turns the queued
        /// Task&lt;Task&gt; into one task that completes when the reload does.
        /// </summary>
        private Task ReloadDataAsync(DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return this.CurrentDispatcher.InvokeAsync(ReloadData, priority).Task.Unwrap();
        }

        /// <summary>
        /// Handler for ReloadEvent: it starts the reload without waiting for it and logs a failure
        /// instead of throwing.
        /// </summary>
        public void ReloadDataAsyncFire()
        {
            TaskTools.FireAndLogException(ReloadDataAsync(), Logger);
        }

        /// <summary>
        /// Runs the agenda query on the thread pool and keeps only entries of kind
        /// AktionenBestellen.
        /// </summary>
        private Task<List<AgendaPoco>> GetOpenAktionAgendas()
        {
            return Task.Run(() =>
                _agendaService.FindAgendaEintraege(false, null, null, false)
                    .Where(a => a.Art == AgendaArt.AktionenBestellen)
                    .ToList());
        }

        /// <summary>
        /// Navigates the main region to the start page with the agenda status filter set to open
        /// and the date filter switched off, and records the target in the navigation journal.
        /// </summary>
        private async Task SwitchToAktionenAgendas()
        {
            var regionManager = _regionManager.Regions["MainRegion"].NavigationService;
            var navigationParameter = new NavigationParameters();
            navigationParameter.Add("AgendaStatusFilter", (int)JALRINIX.Client.Modules.StartPage.SearchAgendaStatus.Offen);
            navigationParameter.Add("DatumFilterAus", true);

            var uriStart = new Uri("StartPageView", UriKind.Relative);
            regionManager.RequestNavigate(uriStart, navigationParameter);
            regionManager.Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = uriStart }, true);
        }

        /// <summary>
        /// The settings are refreshed first because the work delegate reads EkfEinstellungen when
        /// it runs; the wait dialog cannot be cancelled.
        /// </summary>
        private async Task RecalcEkf()
        {
            EkfEinstellungen = _einstellungenAktionenService.GetEinstellungen();

            await WaitDialogRequest.Raise(new WaitViewNotification
            {
                Content = $"Berechne Erfolgskoeffizient...",
                Title = "Berechnung des Erfolgskoeffizienten",
                Work = Ekf_AbsatzHandlerFunx(),
                CanCancel = false
            });
        }

        /// <summary>
        /// Creates the three tabs in the fixed index order and assigns them to the header
        /// properties inside the array initializer. Each tab gets the region context, this view
        /// model and a read-only list of the other two tabs, and then its default sort. Calling
        /// this again replaces all tabs and their settings.
        /// </summary>
        private void FillMenuButtons()
        {
            _tabs = new[]
            {
                SammelrabatteHeader = new AktionenTabViewModel
                {
                    TabType = AktionenTab.Sammelrabatte,
                    HasAccess = HasAccessToAktionen
                },

                AuftragsrabatteHeader = new AktionenTabViewModel
                {
                    TabType = AktionenTab.Auftragsrabatte,
                    HasAccess = HasAccessToAktionen
                },

                AbruferHeader = new AktionenTabViewModel
                {
                    TabType = AktionenTab.Abrufer,
                    HasAccess = HasAccessToAktionen
                }
            };

            foreach (var tab in _tabs)
            {
                tab.RegionContext = RegionContext;
                tab.SessionViewModel = this;
                tab.OtherTabs =
                    new ReadOnlyCollection<AktionenTabViewModel>(_tabs.Where(t => t != tab).ToList());

                // Sortierung bearbeiten
                tab.SetDefaultSortOrder();
            }
        }

        /// <summary>
        /// Publishes the breadcrumb Services, Aktionen, active tab label, with the session time
        /// appended when known. Example: a start today at 08:00 with 90.4 minutes left gives "von
        /// 08:00 - noch 91 Minuten". With 0.6 minutes left it gives "1 Minute" without the plural
        /// n, and zero or less shows the expired wording. A start on another day uses the general
        /// date-time format.
        /// </summary>
        private void UpdateBreadcrumb()
        {
            if (_activeTabIndex >= 0)
            {
                if (this.SessionRemainingTime == null)
                {
                    this.SessionTimeBreadcrumb = string.Empty;
                }
                else
                {
                    // Session is not null here, because in this class SessionRemainingTime is only
                    // given a value computed from Session?.Start.
                    var formatSessionStart = (DateTime.Today == this.Session.Start.Date ? $"{this.Session.Start:HH:mm}" : $"{this.Session.Start:g}");

                    if (this.SessionRemainingTime.Value.TotalMinutes <= 0)
                    {
                        this.SessionTimeBreadcrumb = " von " + formatSessionStart + " - Zeit abgelaufen";
                    }
                    else
                    {
                        this.SessionTimeBreadcrumb = " von " + formatSessionStart + $" - noch {Math.Ceiling(this.SessionRemainingTime.Value.TotalMinutes)} Minute" + (Math.Ceiling(this.SessionRemainingTime.Value.TotalMinutes) > 1 ? "n" : "");
                    }
                }

                if (!this.SessionTimeBreadcrumb.IsNullOrEmpty())
                {
                    base.EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(new BreadcrumbStatus {Breadcrumb = this._breadcrumb ?? new[] {"Services", "Aktionen", this._tabs[this.ActiveTabIndex].ExtendedBezeichnung + this.SessionTimeBreadcrumb}});
                }
                else
                {
                    base.EventAggregator.GetEvent<BreadcrumbChangedEvent>().Publish(new BreadcrumbStatus {Breadcrumb = this._breadcrumb ?? new[] {"Services", "Aktionen", this._tabs[this.ActiveTabIndex].ExtendedBezeichnung}});
                }
            }
        }

        #region Erfolgsanzeige

        /// <summary>
        /// Computes the totals for the closing summary. Discounts are summed over every position,
        /// while the goods value counts each PZN once through its first position, so an article
        /// listed in several contracts is not doubled. Example: a discount total of 12 against a
        /// goods value of 40 gives a factor of 0.3.
        /// </summary>
        private void UpdateErfolgsanzeige()
        {
            var alleKontraktPos = this.Kontrakte.SelectMany(k => k.KontraktPositionen).ToList();

            //Summe Rabatt (Hinweis: Faktor mit rechnenn)
            //zusaetzlichKostenfreieWarenFaktor wird in CalculateRabatt() schon berücksichtigt

            this.GesamtRabattWertBestellung = 0.0m;
            this.GesamtWarenwert = 0.0m;
            this.GesamtRabattWertBestellung = alleKontraktPos.Sum(k => k.SessionRabatt.RabattGlobally);

            this.GesamtWarenwert = alleKontraktPos
                .GroupBy(k => k.PZN)
                .Sum(k => k.First().SessionRabatt.WertBestellung);

            //Geschäftsvorfall indirekter Gegenbeweis:
            //Artikel mit Bestell-Rabatt 4.9 und 5, bestellt zu jeweils 3 Packungen (5 ist Master)
            //Wie heißt der absolute Warenwert und wie der Rabatt?
            //Antwort: Warenwert 30, Rabatt 15+12=27 --> 90%

            if (this.GesamtWarenwert != 0.0m)
                this.GesamtRabattZusaetzlichFaktor = this.GesamtRabattWertBestellung / this.GesamtWarenwert;
            else
                this.GesamtRabattZusaetzlichFaktor = 0.0m;
        }

        #endregion

        /// <summary>
        /// Only ExtendedBezeichnung matters, because it is the tab part of the breadcrumb.
        /// </summary>
        private void ActiveTabHeader_ChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AktionenTabViewModel.ExtendedBezeichnung))
            {
                this.UpdateBreadcrumb();
            }
        }

        /// <summary>
        /// Any close other than navigation marks the window notification as confirmed before the
        /// base class handles the close.
        /// </summary>
        protected override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (reason != CloseContentReason.Navigation)
            {
                this.NotificationTyped.Confirmed = true;
            }

            return base.OnCloseContent(reason);
        }

        /// <summary>
        /// Applies a new quantity to a position or Mischgruppe through the service and pushes the
        /// resulting replacements into the view models. Mischgruppen also pass the distribution
        /// mode and the sales and alternatives lookups. A null row is logged and shown as an error,
        /// and any other row type throws.
        /// </summary>
        public void Berechnen(IKontraktZeileVM kontraktZeile, int menge, UserPoco user, bool storeInDB, IAktionenServiceData.MgOrderDistribution art)
        {
            if (kontraktZeile == null)
            {
                this.Logger.LogError($"{nameof(AktionenSessionViewModel)}.{nameof(Berechnen)} mit kontraktZeile = NULL und Menge {menge} aufgerufen. storeInDB:{storeInDB} MGOrderDistribution:{art}");
                this.ShowMessageBox("Beim Berechnen des Rabattes ist ein Fehler aufgetreten.\n" +
                                    "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                return;
            }

            IAktionenServiceData.RabattReplacement update;
            
            if (kontraktZeile is KontraktPositionVM kontraktposition)
            {
                update = _aktionenService.UpdateRabatt(_aktionsModel, kontraktposition.Poco, menge, user, storeInDB);
            }
            else if (kontraktZeile is MischgruppeVM mgVM)
            {
                update = _aktionenService.UpdateRabatt(_aktionsModel, mgVM.Poco, menge, user, art, storeInDB,
                    AbsatzDictionary, AlternativenDictionary);
            }
            else
            {
                throw new ArgumentException("Unerwarteter Typ wurde übergeben.", nameof(kontraktZeile));
            }

            ApplyUpdate(this.Kontrakte, this.StaffelMappingPoco2Vm, update);
        }

        /// <summary>
        /// Replaces the current session with a freshly prepared one. Open order agendas block the
        /// start and lead to the agenda view. An old session is deleted when it is empty, deleted
        /// after confirmation when it has released quantities, and closed otherwise. The
        /// preparation is awaited while the sync timer shows progress, then the new active session
        /// is loaded, and a session without contracts is deleted again.
        /// </summary>
        public async Task NeueSessionExecute()
        {
            if (this.Session != null)
            {
                // An expired session is marked as expired and dropped from the screen before
                // anything else happens.
                if (IsSessionVeraltet(this.Session.Poco))
                {
                    // Schließe, falls Session veraltet ist
                    this._aktionenService.SetSessionAbgelaufen(this.Session.Poco);

                    this.Kontrakte = ImmutableList<KontraktVM>.Empty;
                    this.Session = null;
                }
            }

            // Resets the progress display and timestamps so the sync timer starts clean; a null
            // read time makes its first tick query the database.
            SyncAktionenSchrittText = SessionSyncSchrittTexte(SessionLadeschritt.VorSyncStart);
            AktionenSyncTime = TimeSpan.Zero;
            _lastSessionLoadStart = null;
            _lastSessionDBRead = null;

            // The fetch date comes from the registry setting, or today if none is set.
            var datum = Fixwerte.GetAktionenAbrufDatumFromReg();
            var abrufDatum = datum ?? DateTime.Today;

            // Both loading flags are true for the whole block and false afterwards, which keeps
            // the commands disabled meanwhile.
            using (new ExecuteAroundLifetime(() => IsLoadingPositionen = IsNewSessionLoading = true, () => IsLoadingPositionen = IsNewSessionLoading = false))
            {
                ResetAllTabs();

                if ((await GetOpenAktionAgendas()).Any())
                {
                    await this.ShowMessageBox(
                        "Bearbeiten Sie zunächst die Agenden der letzten Bestellungen von Aktionen,\nbevor Sie neue Aktionen laden.", MessageType.Warning);

                    // Returning here, and on Cancel below, leaves the method before the reload at
                    // its end.
                    await SwitchToAktionenAgendas();
                    return;
                }

                //erst noch prüfen ist alte aktion raus
                if (this.Session != null)
                {
                    // The full data is read on the thread pool to decide how to dispose of the old
                    // session.
                    var fullData = await Task.Run(() => _aktionenService.GetFullDataFor(this.Session.Poco));

                    if (!fullData.Kontrakte.Any())
                    {
                        this.Logger.LogWarning($"Session vom {this.Session.Start} ohne Kontrakte wird gelöscht!");
                        this._aktionenService.DeleteAktionenSessionCascading(this.Session.Poco);
                    }
                    else if (fullData.Kontrakte.SelectMany(k => k.KontraktPositionen).Any(kp =>
                        kp.MengeBestellung != 0 && kp.FreigegebenDurch != null))
                    {
                        // Released quantities exist. OK deletes the old session with its data,
                        // while Cancel keeps it and aborts; Cancel is the default button.
                        var retCode = await this.ShowMessageBox(
                            "In dieser Sitzung wurden bereits Bestellmengen freigegeben.\n" +
                            "Mit der Erstellung einer neuen Sitzung werden diese verworfen.", MessageType.Warning,
                            "Obleza Digital", MessageBoxButton.ButtonsOKCancel, MessageBoxButton.ButtonCancel,
                            MessageBoxButton.ButtonCancel);

                        if (retCode == MessageBoxButton.ButtonCancel)
                        {
                            return;
                        }
                        else if (retCode == MessageBoxButton.ButtonOK)
                        {
                            this._aktionenService.DeleteAktionenSessionCascading(this.Session.Poco);
                        }
                    }
                    else
                    {
                        // A session with contracts but no released quantities is only closed.
                        _aktionenService.CloseSession(this.Session.Poco);
                    }
                }

                // Clears the visible data before preparing, so old rows are not shown while the
                // new session loads.
                this.Kontrakte = ImmutableList<KontraktVM>.Empty;
                this.SammelrabatteHeader.Data = null;
                this.AuftragsrabatteHeader.Data = null;
                this.AbruferHeader.Data = null;

                // The flag is off while the preparation is awaited, so the timer does not reload
                // on its own. It is set again once the await returns or throws.
                this.TimerResponsibleForSessionActive = false;

                //lege neue Session und entsprechende Freigabedaten an
                _aktionenSyncTimer.Start();
                try
                {
                    (var newSession, var syncRetVal) = await _aktionenService.StartNewWithFreshAktionenData(abrufDatum);

                    _aktionenSyncTimer.Stop();
                    this.TimerResponsibleForSessionActive = true;

                    // No session came back, so the sync result selects the message. Night mode,
                    // fetch not possible and unsupported Wawi type each have their own text.
                    if (newSession == null)
                    {
                        if (syncRetVal == SyncActionSupportEnum.NachtmodusAktiv)
                        {
                            await this.ShowMessageBox($"Beim Abrufen der Aktionen gab es Probleme.\n" +
                                                $"\n" +
                                                $"Das Abrufen der Aktionen funktioniert nicht, da der Nachtmodus aktiv ist.", MessageType.Warning);
                        }

                        else if (syncRetVal == SyncActionSupportEnum.AbrufenNichtMoeglich)
                        {
                            await this.ShowMessageBox($"Beim Abrufen der Aktionen gab es Probleme.\n" +
                                                $"\n" +
                                                $"Bitte überprüfen Sie Ihre Einstellungen und wenden Sie sich ggf. an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Warning);
                        }

                        else if (syncRetVal == SyncActionSupportEnum.WawiNichtUnterstuetzt)
                        {
                            await this.ShowMessageBox($"Beim Abrufen der Aktionen gab es Probleme.\n" +
                                                $"\n" +
                                                $"Der Abruf von {_einstellungenService.GetEinstellungen().WawiTyp} wird nicht unterstützt.", MessageType.Warning);
                        }

                        else if(syncRetVal == SyncActionSupportEnum.WawiNichtUnterstuetztAberUpdateVerfuegbar)
                        {
                            await this.ShowMessageBox($"Das Abrufen der Aktionen funktioniert nicht mit der installierten Version von {_einstellungenService.GetEinstellungen().WawiTyp}.\n\n" +
                               $"Bitte wenden Sie sich an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Warning);
                        }
                        else
                        {
                            await this.ShowMessageBox("Beim Abrufen der Aktionen gab es Probleme.\n\n" +
                                                "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Warning);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // Only InvalidOperationException is caught here. The timer is stopped and
                    // responsibility restored, as in the normal path.
                    _aktionenSyncTimer.Stop();
                    this.TimerResponsibleForSessionActive = true;
                    await this.ShowMessageBox("Beim Abrufen der Aktionen gab es Probleme.\n\n" +
                                        "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Warning);
                }
            }

            // Loads whatever session is now active, which is the new one if preparation succeeded.
            await ReloadData();

            // A session without any contract is discarded. Example: if the fetch date is the 1st
            // of the current month, only ShowMessageFirstOfMonth is set and no message box
            // appears. Any other date shows that the session was discarded.
            if (!this.Kontrakte.Any() && this.Session != null)
            {
                this._aktionenService.DeleteAktionenSessionCascading(this.Session.Poco);
                this.Session = null;
                await ReloadData();

                if (abrufDatum == new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1))
                {
                    ShowMessageFirstOfMonth = true;
                }
                else
                {
                    ShowMessageFirstOfMonth = false;
                    await this.ShowMessageBox("Da keine Aktionsdaten abgerufen wurden, wurde die Sitzung verworfen.");
                }
            }
        }

        public void DumpModelToClipboard()
        {
            // Writes the service's dump of the current model to the clipboard through
            // ClipboardSafe with this view model's logger.
            var code = _aktionenService.DumpModel(this._aktionsModel);
            ClipboardSafe.SetText(Logger, code);
        }

        /// <summary>
        /// Shows the closing dialog with the current totals and acts on the follow-up chosen there.
        /// The choices are to close and order, to filter warnings or released rows in a chosen tab,
        /// or to show the Abrufer tab by end date. Unknown results are logged.
        /// </summary>
        public async Task AktionAbschliessen()
        {
            if (this._session != null)
            {
                var result = await this.SessionAbschlussViewViewRequest.Raise(new SessionAbschlussNotification
                {
                    Kontrakte = this.Kontrakte,
                    Session = this.Session,
                    GesamtWarenwert = this.GesamtWarenwert,
                    GesamtRabattWertBestellung = this.GesamtRabattWertBestellung,
                    GesamtRabattZusaetzlichFaktor = this.GesamtRabattZusaetzlichFaktor,
                });

                // The tab indices 0, 1 and 2 match the order that FillMenuButtons creates.
                switch (result.DoAfterCloseAction)
                {
                    case AfterCloseAction.None:
                        break;
                    case AfterCloseAction.CloseSession:
                        this.ResetAllTabs();
                        await AktionenAbschliessenUndBestellenERP();
                        break;
                    case AfterCloseAction.FilterSammelrabattWarnung:
                        FilterWarnungen();
                        ActiveTabIndex = 0;
                        break;
                    case AfterCloseAction.FilterAuftragsWarnung:
                        FilterWarnungen();
                        ActiveTabIndex = 1;
                        break;
                    case AfterCloseAction.FilterAbruferWarnung:
                        FilterWarnungen();
                        ActiveTabIndex = 2;
                        break;
                    case AfterCloseAction.FilterNextWarnung:
                        FilterWarnungen();
                        ActiveTabIndex = GetTabWithNextWarningAfterCurrentOne(result);
                        break;
                    case AfterCloseAction.ZeigeAbruferEnde:
                        ZeigeAbruferEnde();
                        break;
                    case AfterCloseAction.FilterFreigegeben:
                        FilterFreigegeben();
                        ActiveTabIndex = GetTabWithNextBestellmengeAfterCurrentOne(result);
                        break;
                    default:
                        this.Logger.LogError($"Dialog für Aktionen abschließen hat unbekanntes Ergebnis {result.DoAfterCloseAction} zurückgeliefert!");
                        break;
                }
            }
        }

        /// <summary>
        /// If the current tab still has warnings, it stays active. Otherwise the next tab in the
        /// cycle 0, 1, 2, 0 with warnings is chosen, falling back to the tab after that one.
        /// Example: tab 0 active with no warnings in tabs 0 and 1 returns 2 even if tab 2 has none.
        /// </summary>
        private int GetTabWithNextWarningAfterCurrentOne(SessionAbschlussNotification result)
        {
            if (this.ActiveTabIndex == 0 && !result.SammelHatWarnungen)
            {
                return result.AuftragHatWarnungen ? 1 : 2;
            }
            else if (this.ActiveTabIndex == 1 && !result.AuftragHatWarnungen)
            {
                return result.AbruferHatWarnungen ? 2 : 0;
            }
            else if (this.ActiveTabIndex == 2 && !result.AbruferHatWarnungen)
            {
                return result.SammelHatWarnungen ? 0 : 1;
            }

            return this.ActiveTabIndex;
        }

        /// <summary>
        /// Works like the warning variant, but stays on the current tab when no other tab has
        /// released quantities. Example: with tab 1 active, nothing released in tabs 1 and 2 and
        /// releases in tab 0, it returns 0; with no releases anywhere it returns 1.
        /// </summary>
        private int GetTabWithNextBestellmengeAfterCurrentOne(SessionAbschlussNotification result)
        {
            if (this.ActiveTabIndex == 0 && !result.SammelFreigegeben)
            {
                return result.AuftragFreigegeben ? 1 : (result.AbruferFreigegeben ? 2 : this.ActiveTabIndex);
            }
            else if (this.ActiveTabIndex == 1 && !result.AuftragFreigegeben)
            {
                return result.AbruferFreigegeben ? 2 : (result.SammelFreigegeben ? 0 : this.ActiveTabIndex);
            }
            else if (this.ActiveTabIndex == 2 && !result.AbruferFreigegeben)
            {
                return result.SammelFreigegeben ? 0 : (result.AuftragFreigegeben ? 1 :this.ActiveTabIndex);
            }

            return this.ActiveTabIndex;
        }

        /// <summary>
        /// Clears the search text and shows only rows with hints in all three tabs; the caller
        /// picks the tab to show.
        /// </summary>
        private void FilterWarnungen()
        {
            this.SammelrabatteHeader.UpdateSearchTextForTab("");
            this.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_HINWEISEN);

            this.AuftragsrabatteHeader.UpdateSearchTextForTab("");
            this.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_HINWEISEN);

            this.AbruferHeader.UpdateSearchTextForTab("");
            this.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_HINWEISEN);
        }

        /// <summary>
        /// Clears the search text and shows only released rows in all three tabs; the caller picks
        /// the tab to show.
        /// </summary>
        private void FilterFreigegeben()
        {
            this.SammelrabatteHeader.UpdateSearchTextForTab("");
            this.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_FREIGABE);

            this.AuftragsrabatteHeader.UpdateSearchTextForTab("");
            this.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_FREIGABE);

            this.AbruferHeader.UpdateSearchTextForTab("");
            this.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MIT_FREIGABE);
        }

        /// <summary>
        /// Shows the Abrufer tab unfiltered and sorted by end date, and switches to it.
        /// </summary>
        private void ZeigeAbruferEnde()
        {
            this.AbruferHeader.UpdateSearchTextForTab("");
            this.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            this.AbruferHeader.UpdateSortOrderForTab(AktionenSortEnum.Ende);
            this.ActiveTabIndex = 2;
        }

        /// <summary>
        /// Clears the search and quick filter and restores the default sort in every tab. It uses
        /// the header properties, so FillMenuButtons must have run first.
        /// </summary>
        public void ResetAllTabs()
        {
            this.SammelrabatteHeader.UpdateSearchTextForTab("");
            this.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            this.SammelrabatteHeader.SetDefaultSortOrder();
            
            this.AuftragsrabatteHeader.UpdateSearchTextForTab("");
            this.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            this.AuftragsrabatteHeader.SetDefaultSortOrder();
            
            this.AbruferHeader.UpdateSearchTextForTab("");
            this.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            this.AbruferHeader.SetDefaultSortOrder();
        }

        /// <summary>
        /// Reads the session fresh from the service. If a released position with quantity above 0
        /// exists, the session data is booked and the resulting agenda entries are ordered in the
        /// ERP, both on the thread pool. Failures come back as a pair, booking first and export
        /// second, so each gets its own message. Without such positions the session is deleted.
        /// </summary>
        private async Task AktionenAbschliessenUndBestellenERP()
        {
            var session = _aktionenService.GetFullDataFor(Session.Poco);
            if (session.Kontrakte.SelectMany(k => k.KontraktPositionen).Any(kp => kp.FreigegebenDurch != null && kp.MengeBestellung > 0))
            {
                using (new ExecuteAroundLifetime(() => IsLoadingPositionen = IsAktionenAbschliessen = true, () => IsLoadingPositionen = IsAktionenAbschliessen = false))
                {
                    var res = await Task.Run<(Exception, Exception)>(async () =>
                    {
                        try
                        {
                            // Read inside the worker; Session is only set to null after this task
                            // has finished.
                            var sessionOnWork = _session.Poco;
                            var agendas = await _aktionenService.EnterSessionData(sessionOnWork);
                            try
                            {
                                // Only agenda entries tied to a position are exported.
                                await _aktionenService.AktionenBestellenERP(agendas.Where(r => r.ZuKP != null), this._loginService.LoggedInUser);
                                return (null, null);
                            }
                            catch (Exception ex)
                            {
                                this.Logger.LogError(ex, $"Fehler beim Exportieren der Bestellung in das ERP-System.");

                                return (null, ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Logger.LogError(ex, $"Fehler beim Verbuchen der Aktionen.");

                            return (ex, null);
                        }
                    });


                    this.Session = null; // D.h. am TaskScheduler hängen lassen, bis DB-Write auch fertig ist!
                    await this.ReloadData();

                    if (res.Item1 != null)
                    {
                        await this.ShowMessageBox("Beim Abschließen der Aktionen gab es Probleme.\n\n" +
                                            "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Error);
                    }
                    else if (res.Item2 != null)
                    {
                        // The export failed after booking succeeded, so the user is sent to the
                        // agenda to retry the export there.
                        await this.ShowMessageBox("Beim Anlegen der Aktionsbestellung in der Warenwirtschaft gab es ein Verbindungsproblem zum Server\n" +
                                            "Bitte probieren Sie den Export über die Agenda erneut.\n" +
                                            "\n" +
                                            "Sollte dieser Fehler wiederholt auftreten, wenden Sie sich bitte an Ihre Bridalin-Kundenbetreuer*in.", MessageType.Warning);
                        await SwitchToAktionenAgendas();
                    }
                }
            }
            else
            {
                // Nothing was released, so the session is deleted with its data before the reload.
                this._aktionenService.DeleteAktionenSessionCascading(Session.Poco);

                await this.ShowMessageBox("Da keine Positionen mit einer Bestellmenge > 0 bearbeitet wurden, werden die Daten verworfen.", MessageType.Warning);

                await this.ReloadData();
            }
        }

        #region Hintergrundprozesse

        /// <summary>
        /// Work for the EKF wait dialog. It reloads the active session's model and recalculates EKF
        /// with the settings and lookups held from the last load. Without an active session it does
        /// nothing.
        /// </summary>
        private Action<CancellationToken, IProgressViewModel> Ekf_AbsatzHandlerFunx()
        {
            return (token, status) =>
            {
                var session = _aktionenService.GetActiveSession();

                if (session == null)
                {
                    return;
                }

                // EKF
                var model = _aktionenService.GetFullDataFor(session);
                _aktionenService.CalculateEkf(session, model, EkfEinstellungen, AbsatzDictionary, BestellInfoDictionary, AlternativenDictionary);
            };
        }
        #endregion

        #endregion
    }
}
