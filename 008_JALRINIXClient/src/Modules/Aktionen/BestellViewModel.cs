/*
 * Holds the order-entry state for one contract row, which is either a single position or a
 * mixed-group header, and turns user actions into recalculations through the session's Berechnen.
 * The commands built in the constructor share a restore snapshot made of Menge/MengeOld, UserOld
 * and OldMgPositions. Approving stores the new values as that snapshot, and cancelling replays it.
 * OnPropertyChanged resets or records the snapshot when the row or the quantity changes. Before
 * confirmed mixed-group quantities are reset or overwritten, the user is asked through message
 * boxes. A yes suppresses further questions until the row changes or a mixed-group approval or
 * cancel completes.
 */
using QUAVABEX.DataModel;
using QUAVABEX.Disposable;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using IAktionenServiceData = JALRINIX.Common.Services.IAktionenServiceData;
using Infragistics;
using Microsoft.Extensions.Logging;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// View model for one contract row. It records the given user as approver and routes every
    /// calculation through the session, together with the current mixed-group distribution mode.
    /// </summary>
    public class BestellViewModel : BindableBase
    {
        #region Fields

        /// <summary>Der eingeloggte User, der ggf. freigibt</summary>
        private readonly UserPoco _user;

        /// <summary>für Berechnen-Abbruch beim Menge-Ändern aus dem Grid, MessageBoxen sollen nicht abgebrochen werden</summary>
        private CancellationTokenSource _berechnenCTS;

        /// <summary>Wird beim MG-Berechnen auf true gesetzt, wenn der User die MessageBox-Fragen bejaht hat, ob MG-Einzelpositionswerte evtl. zurückgesetzt werden sollen</summary>
        private bool _overrideQuestions;

        /// <summary>
        /// Backing field of the active row; a change resets the restore snapshot in
        /// OnPropertyChanged.
        /// </summary>
        private IKontraktZeileVM _currentKontraktZeile;

        /// <summary>
        /// Raw grid selection. It can hold objects that are not rows, so every command filters it
        /// for IKontraktZeileVM before use.
        /// </summary>
        private object[] _selectedOrActivePositionen;

        /// <summary>
        /// Hilfsvariable für das UI, dass eine Berechnung läuft.
        /// </summary>
        private bool _isCalculating;

        /// <summary>
        /// Backing field of the entered quantity; null means a mixed-group header with nothing
        /// entered yet.
        /// </summary>
        private int? _menge;

        /// <summary>
        /// Menge, die im explicitEditMode bei cancel rückgesetzt werden muss.
        /// </summary>
        private int? _mengeOld;

        /// <summary>
        /// Passed to every Session.Berechnen call. It is set only when MgAufteilungNachAbsatz or
        /// MgAufteilungNachEinschreibung changes, and holds the enum default before that.
        /// </summary>
        private IAktionenServiceData.MgOrderDistribution _mgAufteilungsart;

        /// <summary>
        /// Per-position snapshot of quantity and approver, taken by SetOldMGPositions and replayed
        /// entry by entry by AbbrechenCommand.
        /// </summary>
        private List<(KontraktPositionVM kpVM, int mengeBestCur, UserPoco user)> _oldMgPositions;

        /// <summary>
        /// Empty means no restore point exists; AbbrechenCommand is only enabled while it has a
        /// value.
        /// </summary>
        private OptionalValue<UserPoco> _userOld;

        /// <summary>
        /// Setting this flag does not clear MgAufteilungNachEinschreibung, so both flags can be
        /// true; in that case Absatz wins the mapping in OnPropertyChanged.
        /// </summary>
        private bool _mgAufteilungNachAbsatz;

        private bool _mgAufteilungNachEinschreibung;

        #endregion

        #region Constructor

        /// <summary>
        /// Both arguments are mandatory. The handlers and commands registered here all read and
        /// write the same snapshot fields, so they must stay consistent with OnPropertyChanged.
        /// </summary>
        public BestellViewModel(AktionenSessionViewModel session, UserPoco userForFreigabe)
        {
            this.Session = session ?? throw new ArgumentNullException(nameof(session));
            _user = userForFreigabe ?? throw new ArgumentNullException(nameof(userForFreigabe));

            // Relays the session event, then re-evaluates MindestmengeAufstockenCommand, because
            // its can-execute reads SessionRabatt.MindestmengeUnterschritten, which no
            // ObservesProperty watches.
            this.Session.RabattUpdated += () =>
            {
                this.RabattUpdated?.Invoke();

                this.MindestmengeAufstockenCommand?.RaiseCanExecuteChanged();
            };

            this.PropertyChanged += OnPropertyChanged;

            // The parameter quantity overrides Menge. In plain Freigabe mode the run first waits
            // so that a following command can abort it. It then asks the mixed-group questions and
            // recalculates the current row.
            BerechnenCommand = new (async (menge) =>
            {
                if (session.FreigabeArtPlanung == AktionenPlanungFreigabeArt.Freigabe)
                {
                    // A fresh token plus a 150 ms wait: any command that calls
                    // _berechnenCTS?.Cancel() within that window stops this run. The token is
                    // dropped before the message boxes, so those can no longer be cancelled.
                    _berechnenCTS = new ();
                    await Task.Delay(150);
                    if (_berechnenCTS.Token.IsCancellationRequested)
                    {
                        Session.Logger.LogInformation($"BerechnenCommand Ausführung wurde abgebrochen.");
                        return;
                    }
                }
                _berechnenCTS = null;
                // With neither a parameter nor an entered quantity, for example on a mixed-group
                // header, nothing happens.
                if (Menge != null || menge != null)
                {
                    // The quantity checked is the parameter, else Menge, else 0. A value of 0 can
                    // raise the reset question and a positive value the distribution question; a
                    // No to either aborts.
                    if (await CheckMGsZuruecksetzen(menge ?? Menge ?? 0) && await CheckMGAufteilen(menge ?? Menge ?? 0))
                    {
                        if (menge != null)
                        {
                            this.Menge = (int)menge;
                        }
                        // Skips the calculation when a single position already has that quantity
                        // confirmed, for example when MengeBestellungCurrent is 5 and Menge is 5.
                        // Mixed-group headers always recalculate.
                        if (Menge != CurrentKontraktZeile?.MengeBestellungCurrent || CurrentKontraktZeile is not KontraktPositionVM)
                        {
                            // IsCalculating stays true through the calculation and the following
                            // 200 ms wait, and is reset by Dispose even if an exception is thrown.
                            using (new ExecuteAroundLifetime(() => IsCalculating = true, () => IsCalculating = false))
                            {
                                bool explicitFreigabeArt = Session.FreigabeArtPlanung == AktionenPlanungFreigabeArt.FreigabeExplizit;
                                // In explicit mode the logged-in user is recorded as approver and
                                // the result is stored. In every other mode it is calculated
                                // without a user and without storing.
                                await Berechnen(CurrentKontraktZeile, Menge ?? 0, explicitFreigabeArt ? _user : null, explicitFreigabeArt);
                                // ein bisserl zum UI-Refreshen abwarten, gerade wenn's MGs sind
                                _overrideQuestions = true;
                                await Task.Delay(200);
                            }
                        }
                    }
                }
            });

            // Cancels a pending delayed calculation, then restores the snapshot: MengeOld and
            // UserOld for a position, or OldMgPositions for a mixed group.
            AbbrechenCommand = new AsyncDelegateCommand(async () =>
            {
                _berechnenCTS?.Cancel();
                if (Session.FreigabeArtPlanung == AktionenPlanungFreigabeArt.Freigabe || MengeOld != Menge || (UserOld.HasValue && !_user.EqualsKey(UserOld.Value)))
                {
                    // Menge is set equal to MengeOld first, so the Menge handler in
                    // OnPropertyChanged sees no difference and starts no calculation of its own.
                    Menge = MengeOld;
                    if (!Session.MGSelected)
                    {
                        // A single position is stored again with its old quantity and old
                        // approver.
                        await Berechnen(CurrentKontraktZeile, MengeOld ?? 0, UserOld.Value, true);
                    }
                    else
                    {
                        // Each mixed-group position gets back its own quantity and approver.
                        // Afterwards edit mode and question suppression are cleared.
                        foreach ((KontraktPositionVM kpVM, int mengeBestCur, UserPoco user) in OldMgPositions)
                        {
                            await Berechnen(kpVM, mengeBestCur, user, true);
                        }
                        Session.PlanungInExplicitEditMode = false;
                        _overrideQuestions = false;
                    }
                }
            },
            () => CurrentKontraktZeile != null 
                  && UserOld.HasValue 
                  && (Session.FreigabeArtPlanung == AktionenPlanungFreigabeArt.Freigabe || MengeOld != Menge || !_user.EqualsKey(UserOld.Value)))
            .ObservesProperty(() => CurrentKontraktZeile)
            .ObservesProperty(() => Menge)
            .ObservesProperty(() => UserOld)
            .ObservesProperty(() => MengeOld);

            // Approves with the logged-in user and stores the result. The approved quantity
            // becomes the new restore point, and UserOld is emptied.
            FreigabeCommand = new AsyncDelegateCommand<int?>(async (menge) =>
            {
                _berechnenCTS?.Cancel();
                if (Menge != null || menge != null)
                {
                    if (await CheckMGsZuruecksetzen(menge ?? Menge ?? 0) && await CheckMGAufteilen(menge ?? Menge ?? 0))
                    {
                        if (menge != null)
                        {
                            MengeOld = Menge = (int)menge;
                        }
                        else
                        {
                            MengeOld = Menge;
                        }
                        UserOld = OptionalValue<UserPoco>.Empty;
                        await Berechnen(CurrentKontraktZeile, Menge ?? 0, _user, true);
                        // After distributing onto a mixed group, the header goes back to having no
                        // quantity and a new per-position snapshot is taken.
                        if (Session.MGSelected)
                        {
                            MengeOld = Menge = null;
                            SetOldMGPositions();
                            _overrideQuestions = false;
                        }
                    }
                }
                else if (Menge == null)
                {
                    // With no quantity at all, a mixed-group header approves each of its positions
                    // with its current confirmed quantity unchanged.
                    if (CurrentKontraktZeile is MischgruppeVM mg)
                    {
                        UserOld = OptionalValue<UserPoco>.Empty;
                        foreach (KontraktPositionVM kpVM in mg.Positionen)
                        {
                            await Berechnen(kpVM, kpVM.MengeBestellungCurrent, _user, true);
                        }
                        if (Session.MGSelected)
                        {
                            MengeOld = Menge = null;
                            SetOldMGPositions();
                            _overrideQuestions = false;
                        }
                    }
                }
            },
            _ => CurrentKontraktZeile != null)
            .ObservesProperty(() => CurrentKontraktZeile);

            // Sets the current row to 0 and stores it without an approver; the 0 also becomes the
            // restore point.
            FreigabeAufhebenCommand = new AsyncDelegateCommand(async () =>
            {
                _berechnenCTS?.Cancel();
                MengeOld = Menge = 0;
                UserOld = OptionalValue<UserPoco>.Empty;
                await Berechnen(CurrentKontraktZeile, (int)Menge, null, true);
            },
            () => CurrentKontraktZeile != null)
            .ObservesProperty(() => CurrentKontraktZeile);

            // Handles the selected single positions whose minimum is not reached; mixed-group
            // headers in the selection are skipped.
            MindestmengeAufstockenCommand = new AsyncDelegateCommand(async () =>
            {
                _berechnenCTS?.Cancel();
                var selected = SelectedOrActivePositionen.Where(x => x is IKontraktZeileVM).Cast<IKontraktZeileVM>().Where(x => x.SessionRabatt.MindestmengeUnterschritten).ToList();
                foreach (IKontraktZeileVM kontraktzeile in selected)
                {
                    if (kontraktzeile is KontraktPositionVM posVM)
                    {
                        // Example: Mindestmenge 50 and EinkaufMenge 20 give 30. The position is
                        // raised only if its current MengeBestellung is below 30.
                        int mengeAufstocken = posVM.Mindestmenge - posVM.EinkaufMenge;
                        if (mengeAufstocken > posVM.SessionRabatt.MengeBestellung)
                        {
                            // For the active row, Menge and MengeOld are updated as well, so the
                            // input shows the raised quantity.
                            if (kontraktzeile == CurrentKontraktZeile)
                            {
                                Menge = MengeOld = mengeAufstocken;
                                UserOld = _user;
                            }
                            await Berechnen(kontraktzeile, mengeAufstocken, _user, true);
                        }
                    }
                }
            },
            () => SelectedOrActivePositionen != null && SelectedOrActivePositionen.Any(x => x is IKontraktZeileVM selectedZeile && selectedZeile.SessionRabatt.MindestmengeUnterschritten))
            .ObservesProperty(() => SelectedOrActivePositionen);

            // Moves the session to the row passed as parameter, expands selected mixed-group
            // headers into their positions, and approves each position with its current quantity.
            MultiFreigabeCommand = new AsyncDelegateCommand<IKontraktZeileVM>(async (kontraktParam) =>
            {
                _berechnenCTS?.Cancel();
                ChangePosition(kontraktParam);
                var selectedPositions = SelectedOrActivePositionen
                    .Where(x => x is IKontraktZeileVM)
                    .Cast<IKontraktZeileVM>()
                    .SelectMany(x => x is KontraktPositionVM pos ? Enumerable.Repeat(pos, 1) : x.Positionen)
                    .ToList();
                foreach (KontraktPositionVM kpVM in selectedPositions)
                {
                    await Berechnen(kpVM, kpVM.MengeBestellungCurrent, _user, true);
                }
            },
            (IKontraktZeileVM kontraktZeile) => MultiFreigabeCanExec(kontraktZeile))
            .ObservesProperty(() => SelectedOrActivePositionen)
            .ObservesProperty(() => Session.ProhibitZeileChange)
            .ObservesProperty(() => Session.IsLoadingPositionen);

            // After the reset question for quantity 0, stores every selected row as 0 without an
            // approver and then refreshes the mixed-group snapshot.
            MultiFreigabeAufhebenCommand = new AsyncDelegateCommand<IKontraktZeileVM>(async (kontraktParam) =>
            {
                _berechnenCTS?.Cancel();
                ChangePosition(kontraktParam);
                if (await CheckMGsZuruecksetzen(0))
                {
                    var selected = SelectedOrActivePositionen.Where(x => x is IKontraktZeileVM).Cast<IKontraktZeileVM>().ToList();
                    foreach (IKontraktZeileVM kontraktzeile in selected)
                    {
                        // Only the active row also updates the bound quantity and restore point.
                        if (kontraktzeile == CurrentKontraktZeile)
                        {
                            Menge = MengeOld = 0;
                            UserOld = OptionalValue<UserPoco>.Empty;
                        }
                        await Berechnen(kontraktzeile, 0, null, true);
                    }
                    SetOldMGPositions();
                }
            },
            (IKontraktZeileVM kontraktZeile) => MultiFreigabeCanExec(kontraktZeile))
            .ObservesProperty(() => SelectedOrActivePositionen)
            .ObservesProperty(() => Session.ProhibitZeileChange)
            .ObservesProperty(() => Session.IsLoadingPositionen);
        }

        #endregion

        #region Properties

        public event Action RabattUpdated;

        public AktionenSessionViewModel Session { get; }

        public AsyncDelegateCommand<int?> BerechnenCommand { get; }

        public ICommand AbbrechenCommand { get; }

        public AsyncDelegateCommand<int?> FreigabeCommand { get; }

        public ICommand FreigabeAufhebenCommand { get; }

        public AsyncDelegateCommand MindestmengeAufstockenCommand { get; }

        public ICommand MultiFreigabeCommand { get; }

        public ICommand MultiFreigabeAufhebenCommand { get; }

        /// <summary>
        /// Die aktuell ausgewählte/aktive Zeile. Kann sowohl Position (KontraktPositionVM) sein, als auch MG-Header-Zeile
        /// </summary>
        public IKontraktZeileVM CurrentKontraktZeile
        {
            get => _currentKontraktZeile;
            set => SetProperty(ref _currentKontraktZeile, value);
        }

        /// <summary>
        /// wird von grid.SelectedItems hochgereicht.
        /// </summary>
        public object[] SelectedOrActivePositionen
        {
            get => _selectedOrActivePositionen;
            set => SetProperty(ref _selectedOrActivePositionen, value);
        }

        /// <summary>
        /// Die eingegebene Bestellmenge der aktuellen Zeile. Bei Mischgruppen null, bis eine Menge eingegeben wird.
        /// </summary>
        public int? Menge
        {
            get => _menge;
            set => SetProperty(ref _menge, value);
        }

        /// <summary>
        /// Menge, die beim Abbrechen wiederhergestellt wird.
        /// </summary>
        public int? MengeOld
        {
            get => _mengeOld;
            set => SetProperty(ref _mengeOld, value);
        }

        /// <summary>Wird evtl. im explicit-Modus bei Cancel verwendet</summary>
        public List<(KontraktPositionVM kpVM, int mengeBestCur, UserPoco user)> OldMgPositions
        {
            get => _oldMgPositions;
            set => SetProperty(ref _oldMgPositions, value);
        }

        /// <summary><c>FreigegebenDurch</c>, die zurückgesetzt werden muss.</summary>
        public OptionalValue<UserPoco> UserOld
        {
            get => _userOld;
            set => SetProperty(ref _userOld, value);
        }

        /// <summary>
        /// Die Menge einer Mischgruppe wird nach Absatz auf die Positionen aufgeteilt.
        /// </summary>
        public bool MgAufteilungNachAbsatz
        {
            get => _mgAufteilungNachAbsatz;
            set => SetProperty(ref _mgAufteilungNachAbsatz, value);
        }

        /// <summary>
        /// Die Menge einer Mischgruppe wird nach Einschreibung auf die Positionen aufgeteilt.
        /// </summary>
        public bool MgAufteilungNachEinschreibung
        {
            get => _mgAufteilungNachEinschreibung;
            set => SetProperty(ref _mgAufteilungNachEinschreibung, value);
        }

        public bool IsCalculating
        {
            get => _isCalculating;
            set => SetProperty(ref _isCalculating, value);
        }

        /// <summary>
        /// False when no array is given, when there is no session, when row changes are prohibited
        /// or while positions are loading. The contents of the array are not examined.
        /// </summary>
        private bool UpdateMultiFreigabeCanExec(object[] positionsToCheckArray) => positionsToCheckArray != null && !(Session?.ProhibitZeileChange ?? true) && !(Session?.IsLoadingPositionen ?? true);

        /// <summary>
        /// A row passed as parameter takes precedence over the grid selection.
        /// </summary>
        private bool MultiFreigabeCanExec(IKontraktZeileVM kontraktZeile) => UpdateMultiFreigabeCanExec(kontraktZeile != null ? new object[] { kontraktZeile } : SelectedOrActivePositionen);

        /// <summary>
        /// Runs the session calculation synchronously and returns an already completed task.
        /// Storing also leaves the explicit edit mode.
        /// </summary>
        private Task Berechnen(IKontraktZeileVM kontraktZeile, int menge, UserPoco user, bool storeInDB)
        {
            Session.Berechnen(kontraktZeile, menge, user, storeInDB, _mgAufteilungsart);
            if (storeInDB)
            {
                Session.PlanungInExplicitEditMode = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fragt nach, ob Mischgruppen mit bereits bestätigten Bestellmengen zurückgesetzt werden sollen.
        /// </summary>
        private async Task<bool> CheckMGsZuruecksetzen(int menge)
        {
            // Asked only for a reset to 0 while questions are not suppressed. It collects the
            // selected mixed-group headers that have any position with a nonzero confirmed
            // quantity.
            if (!_overrideQuestions && menge == 0)
            {
                var mgsWithConfirmedOrders = SelectedOrActivePositionen.Where(x => x is MischgruppeVM mg && mg.Positionen.Any(kp => kp.MengeBestellungCurrent != 0)).Cast<MischgruppeVM>().ToList();
                MessageBoxButton answer = null;
                // The wording depends on whether the only affected group is the current row, a
                // single other group, or several groups. With none found, no box is shown and the
                // method returns true.
                if (mgsWithConfirmedOrders.Count == 1 && mgsWithConfirmedOrders.Single() == CurrentKontraktZeile)
                {
                    answer = await Session.ShowMessageBox("Für Artikel dieser Mischgruppe wurden bereits Bestellmengen bestätigt.\n\nWollen Sie dennoch die gesamte Mischgruppe zurücksetzen?", MessageType.Question, 
                        "Obleza Digital: Aktionen", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes);
                }
                else if (mgsWithConfirmedOrders.Count == 1)
                {
                    answer = await Session.ShowMessageBox("Für Artikel einer Mischgruppe wurden bereits Bestellmengen bestätigt.\n\nWollen Sie dennoch die gesamte Mischgruppe zurücksetzen?", MessageType.Question, 
                        "Obleza Digital: Aktionen", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes);
                }
                else if (mgsWithConfirmedOrders.Count > 1)
                {
                    answer = await Session.ShowMessageBox("Für Artikel mehrerer Mischgruppen wurden bereits Bestellmengen bestätigt.\n\nWollen Sie dennoch die gesamten Mischgruppen zurücksetzen?", MessageType.Question, 
                        "Obleza Digital: Aktionen", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes);
                }
                if (answer != null)
                {
                    if (answer == MessageBoxButton.ButtonNo) return false;
                    // Yes suppresses later questions, including the distribution check that the
                    // commands run right after this one.
                    if (answer == MessageBoxButton.ButtonYes) _overrideQuestions = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Bei MG-Zeilen erscheint eine Message, dass es bestätigte Bestellmengen in der MG gibt, wenn eine Menge auf die MG aufgeteilt werden soll.
        /// </summary>
        private async Task<bool> CheckMGAufteilen(int menge)
        {
            // Applies only to a positive quantity on the current mixed-group header that already
            // has confirmed position quantities.
            if (!_overrideQuestions && menge > 0)
            {
                if (CurrentKontraktZeile is MischgruppeVM mg)
                {
                    if (mg.Positionen.Any(kp => kp.MengeBestellungCurrent != 0))
                    {
                        var answer = await Session.ShowMessageBox("Für Artikel dieser Mischgruppe wurden bereits Bestellmengen bestätigt.\n\n"
                                + $"Wollen Sie dennoch die Menge von {menge} Stk auf die Positionen verteilen\n"
                                + "und damit die bereits bestätigten Mengen überschreiben?", MessageType.Question, "Obleza Digital: Aktionen", MessageBoxButton.ButtonsYesNo, MessageBoxButton.ButtonYes);
                        if (answer == MessageBoxButton.ButtonNo) return false;
                        if (answer == MessageBoxButton.ButtonYes) _overrideQuestions = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merkt sich die Positionen der aktuellen Mischgruppe mit Menge und Freigeber für das Abbrechen.
        /// </summary>
        private void SetOldMGPositions()
        {
            // For a single position, OldMgPositions keeps whatever it held before.
            if (CurrentKontraktZeile is MischgruppeVM mg)
            {
                OldMgPositions = mg.Positionen.Select(kpVM => (kpVM, kpVM.MengeBestellungCurrent, kpVM.Poco.FreigegebenDurch)).ToList();
            }
        }

        /// <summary>
        /// im Multi-Fall wird hierher 'gesprungen', im Single-oder ActivePos-Fall passiert selbiges eh schon, weil Selection changed ja die MG hochreicht
        /// </summary>
        protected void ChangePosition<T>(T position) where T : class, IKontraktZeileVM
        {
            // A null parameter leaves the session's current row unchanged.
            if (position != null)
            {
                Session.SetAktionenListeToKontraktZeile(position);
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Null and 0 count as equal, so a change from null to 0 triggers nothing. Example:
                // MengeOld 10 and Menge 12 first records the current approver as UserOld, if none
                // is set yet.
                case nameof(Menge):
                    if ((Menge ?? 0) != (MengeOld ?? 0))
                    {
                        if (!UserOld.HasValue)
                        {
                            // For a mixed group, the first position that has an approver is used.
                            if (CurrentKontraktZeile is MischgruppeVM mg1)
                            {
                                // Kann durchaus bei abgebrochenen Aktionen schon vorhandene FreigegebenDurch-Werte aufnehmen
                                UserOld = mg1.Poco.Positionen.FirstOrDefault(kp => kp.FreigegebenDurch != null)?.FreigegebenDurch;
                            }
                            else
                            {
                                UserOld = (CurrentKontraktZeile as KontraktPositionVM)?.Poco.FreigegebenDurch;
                            }
                        }
                        // In explicit mode a quantity change calculates at once; otherwise it only
                        // marks the session as being in edit mode.
                        if (Session.FreigabeArtPlanung == AktionenPlanungFreigabeArt.FreigabeExplizit)
                        {
                            BerechnenCommand.Execute(null);
                        }
                        else
                        {
                            Session.PlanungInExplicitEditMode = true;
                        }
                    }
                    break;
                
                case nameof(MgAufteilungNachAbsatz):
                case nameof(MgAufteilungNachEinschreibung):
                    // Absatz maps to Nachfrage; any other combination maps to Einschreibung.
                    _mgAufteilungsart = MgAufteilungNachAbsatz ? IAktionenServiceData.MgOrderDistribution.Nachfrage : IAktionenServiceData.MgOrderDistribution.Einschreibung;
                    break;

                // On a row change, the snapshot and question suppression are reset and the
                // quantity is reloaded from the new row.
                case nameof(CurrentKontraktZeile):
                    Session.MGSelected = CurrentKontraktZeile is MischgruppeVM;
                    if (Session.PlanungInExplicitEditMode)
                    {
                        Session.Logger.LogWarning($"Im expliziten Planungsmodus hat sich die KontraktZeile geändert, was nicht sein sollte.");
                    }
                    UserOld = OptionalValue<UserPoco>.Empty;
                    _overrideQuestions = false;
                    if (!Session.MGSelected)
                    {
                        // MengeOld is assigned before Menge, so the Menge handler sees equal
                        // values and starts no calculation.
                        MengeOld = CurrentKontraktZeile?.MengeBestellungCurrent ?? 0;
                        Menge = MengeOld;
                    }
                    else
                    {
                        // MG
                        MengeOld = null;
                        Menge = null;
                        SetOldMGPositions();
                        // Chooses the default distribution for the group through the flags, which
                        // in turn set _mgAufteilungsart.
                        if (!CurrentKontraktZeile.IsAbrufer)
                        {
                            MgAufteilungNachAbsatz = true;
                        }
                        else
                        {
                            MgAufteilungNachEinschreibung = true;
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
