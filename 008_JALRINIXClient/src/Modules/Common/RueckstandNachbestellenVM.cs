/*
 * Exposes, for one backlog position, parameterless copies of the parent list view model's position
 * commands, and models a position row that orders an item anew instead of mirroring an existing
 * order. RueckstandVMCommandHelper forwards each command's execution and CanExecute check to the
 * matching command on OffeneLieferungenViewModel, passing the position as the parameter. It also
 * re-raises the parent's CanExecuteChanged on its own wrapper. Once the helper is no longer
 * needed, RemoveCanExecuteChangedHandlers must be called to detach those handlers.
 * RueckstandNachbestellenVM derives its backlog quantities and status from MengeBearbeitet and
 * returns fixed values for the order-related members it lacks.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.UI.Base.Commands;
using JALRINIX.Client.Modules.OffeneLieferungen;
using Prism.Commands;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Binds one position to the parent's commands so each row can bind buttons without passing a
    /// command parameter.
    /// </summary>
    public class RueckstandVMCommandHelper
    {
        /// <summary>
        /// Leaves every command property null and subscribes to nothing; RueckstandNachbestellenVM
        /// uses this form.
        /// </summary>
        public RueckstandVMCommandHelper()
        {

        }

        /// <summary>
        /// Kept only so RemoveCanExecuteChangedHandlers can detach the handlers added in the
        /// constructor.
        /// </summary>
        private OffeneLieferungenViewModel _rueckstandViewModel;
        /// <summary>
        /// Each wrapper closes over vm and rueckstandViewModel, so later calls always target this
        /// position and this parent.
        /// </summary>
        public RueckstandVMCommandHelper(IRueckstandActivePosVM vm, OffeneLieferungenViewModel rueckstandViewModel)
        {
            _rueckstandViewModel = rueckstandViewModel;

            // Both delegates defer to the parent command at call time, so enablement reflects the
            // parent's current state rather than a snapshot.
            AbsagenCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.AbsagenCommand.ExecuteAsync(vm); },
                                                        () => { return rueckstandViewModel.AbsagenCommand.CanExecute(vm); });

            // The parent's event holds a reference to this helper until
            // RemoveCanExecuteChangedHandlers runs, which keeps the helper reachable from the
            // parent.
            rueckstandViewModel.AbsagenCommand.CanExecuteChanged += OnAbsagenCommandOnCanExecuteChanged;
            AufhebenCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.AufhebenCommand.ExecuteAsync(vm); },
                                                        () => { return rueckstandViewModel.AufhebenCommand.CanExecute(vm); });
            rueckstandViewModel.AufhebenCommand.CanExecuteChanged += OnAufhebenCommandOnCanExecuteChanged;
            KopfBearbeitetCommand = new AsyncDelegateCommand(() =>
                                                 { return rueckstandViewModel.KopfBearbeitetCommand.ExecuteAsync(vm); },
                                             () => { return rueckstandViewModel.KopfBearbeitetCommand.CanExecute(vm); });
            rueckstandViewModel.KopfBearbeitetCommand.CanExecuteChanged += OnKopfBearbeitetCommandOnCanExecuteChanged;

            SmallestForPosCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.SmallestForPosCommand.ExecuteAsync(vm); },
                                                        () => { return rueckstandViewModel.SmallestForPosCommand.CanExecute(vm); });
            rueckstandViewModel.SmallestForPosCommand.CanExecuteChanged += OnSmallestForPosCommandOnCanExecuteChanged;

            YoungestForPosCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.YoungestForPosCommand.ExecuteAsync(vm); },
                                                        () => { return rueckstandViewModel.YoungestForPosCommand.CanExecute(vm); });
            rueckstandViewModel.YoungestForPosCommand.CanExecuteChanged += OnYoungestForPosCommandOnCanExecuteChanged;


            // The uncheck commands have no CanExecute delegate and no relay handler, so they stay
            // enabled regardless of the parent's state.
            SmallestForPosUncheckCommand = new DelegateCommand(() => { rueckstandViewModel.SmallestForPosUncheckCommand.Execute(vm); });
            YoungestForPosUncheckCommand = new DelegateCommand(() => { rueckstandViewModel.YoungestForPosUncheckCommand.Execute(vm); });

            PlusForPosCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.PlusForPosCommand.ExecuteAsync(vm); },
                                                        () => { return rueckstandViewModel.PlusForPosCommand.CanExecute(vm); });
            rueckstandViewModel.PlusForPosCommand.CanExecuteChanged += OnPlusForPosCommandOnCanExecuteChanged;


            MinusForPosCommand = new AsyncDelegateCommand(() => { return rueckstandViewModel.MinusForPosCommand.ExecuteAsync(vm); },
                                            () => { return rueckstandViewModel.MinusForPosCommand.CanExecute(vm); });
            rueckstandViewModel.MinusForPosCommand.CanExecuteChanged += OnMinusForPosCommandOnCanExecuteChanged;

        }

        /// <summary>
        /// Detaches exactly the seven handlers subscribed in the constructor; the two uncheck
        /// commands were never subscribed and need no removal.
        /// </summary>
        public void RemoveCanExecuteChangedHandlers()
        {
            _rueckstandViewModel.AbsagenCommand.CanExecuteChanged -= OnAbsagenCommandOnCanExecuteChanged;
            _rueckstandViewModel.AufhebenCommand.CanExecuteChanged -= OnAufhebenCommandOnCanExecuteChanged;
            _rueckstandViewModel.KopfBearbeitetCommand.CanExecuteChanged -= OnKopfBearbeitetCommandOnCanExecuteChanged;
            _rueckstandViewModel.SmallestForPosCommand.CanExecuteChanged -= OnSmallestForPosCommandOnCanExecuteChanged;
            _rueckstandViewModel.YoungestForPosCommand.CanExecuteChanged -= OnYoungestForPosCommandOnCanExecuteChanged;
            _rueckstandViewModel.PlusForPosCommand.CanExecuteChanged -= OnPlusForPosCommandOnCanExecuteChanged;
            _rueckstandViewModel.MinusForPosCommand.CanExecuteChanged -= OnMinusForPosCommandOnCanExecuteChanged;
        }

        /// <summary>
        /// Each relay handler ignores sender and args and only tells bindings on the wrapper to
        /// query CanExecute again, which then asks the parent.
        /// </summary>
        private void OnMinusForPosCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            MinusForPosCommand.RaiseCanExecuteChanged();
        }

        private void OnPlusForPosCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            PlusForPosCommand.RaiseCanExecuteChanged();
        }

        private void OnYoungestForPosCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            YoungestForPosCommand.RaiseCanExecuteChanged();
        }

        private void OnSmallestForPosCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            SmallestForPosCommand.RaiseCanExecuteChanged();
        }

        private void OnKopfBearbeitetCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            KopfBearbeitetCommand.RaiseCanExecuteChanged();
        }

        private void OnAufhebenCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            AufhebenCommand.RaiseCanExecuteChanged();
        }

        private void OnAbsagenCommandOnCanExecuteChanged(object sender, EventArgs args)
        {
            AbsagenCommand.RaiseCanExecuteChanged();
        }

        public AsyncDelegateCommand AbsagenCommand { get; }
        public AsyncDelegateCommand AufhebenCommand { get; }
        public AsyncDelegateCommand KopfBearbeitetCommand { get; }

        public AsyncDelegateCommand SmallestForPosCommand { get; }
        public AsyncDelegateCommand YoungestForPosCommand { get; }

        /// <summary>
        /// Plain DelegateCommand, since the parent's uncheck commands are called synchronously
        /// through Execute.
        /// </summary>
        public DelegateCommand SmallestForPosUncheckCommand { get; }
        public DelegateCommand YoungestForPosUncheckCommand { get; }


        public AsyncDelegateCommand PlusForPosCommand { get; }
        public AsyncDelegateCommand MinusForPosCommand { get; }



    }

    /// <summary>
    /// A backlog row of kind reorder: it has only a processed quantity and a head, and answers
    /// order-related members with null, empty text or false.
    /// </summary>
    public class RueckstandNachbestellenVM : BackedViewModel<RueckstandNachbestellenPoco>, IRueckstandPositionVM
    {

        public RueckstandVMCommandHelper VMCommandHelper { get; }
        public RueckstandNachbestellenVM() : this(new RueckstandNachbestellenPoco()) { }

        public RueckstandNachbestellenVM(RueckstandNachbestellenPoco poco) : base(poco)
        {
            // A missing head in the POCO stays a null Kopf instead of an empty wrapper.
            _Kopf = Poco.Kopf == null ? null : new RueckstandKopfVM(Poco.Kopf);

            UpdateCalcedFields();
            // The empty helper means this row offers no working position commands.
            VMCommandHelper = new RueckstandVMCommandHelper();
        }

        public int Id
        {
            get { return Poco.Id; }
            set
            {
                // The setters write and notify only on a real change, which also ends the loop
                // when UpdateCalcedFields_ManualPost assigns the same values again.
                if (Poco.Id != value)
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public decimal? MengeBearbeitet
        {
            get { return Poco.MengeBearbeitet; }
            set
            {
                if (Poco.MengeBearbeitet != value)
                {
                    Poco.MengeBearbeitet = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeBearbeitet));
                }
            }
        }

        private RueckstandKopfVM _Kopf;
        public RueckstandKopfVM Kopf
        {
            get { return _Kopf; }
            // Keeps Poco.Kopf in sync with the wrapped head; a null head clears it through the
            // null-conditional access.
            private set { SetProperty(ref _Kopf, value, () => { Poco.Kopf = _Kopf?.Poco; UpdateCalcedFields(); }, nameof(Kopf)); }
        }

        public decimal? RueckstandHC
        {
            get { return Poco.RueckstandHC; }
            set
            {
                if (Poco.RueckstandHC != value)
                {
                    Poco.RueckstandHC = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(RueckstandHC));
                }
            }
        }
        public decimal? RueckstandApo
        {
            get { return Poco.RueckstandApo; }
            set
            {
                if (Poco.RueckstandApo != value)
                {
                    Poco.RueckstandApo = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(RueckstandApo));
                }
            }
        }

        /// <summary>
        /// Both backlog quantities simply mirror MengeBearbeitet, e.g. MengeBearbeitet 5 gives
        /// RueckstandHC 5 and RueckstandApo 5, while null gives null for both.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            RueckstandHC = MengeBearbeitet;
            RueckstandApo = MengeBearbeitet;


            // Status is read, changed and assigned back through its setter so that SetProperty can
            // raise the change.
            var status = Status;
            status._hasDiff = false;
            // A row counts as explicitly released as soon as any quantity is entered, even 0; only
            // null leaves it open, and _nochEtwasZuErledigen is then derived from that.
            status._freigegebenExplizit = MengeBearbeitet != null;
            status._nochEtwasZuErledigen = !status.FreigegebenExplizit;
            Status = status;
            // A reorder row never shows a cancellation hint.
            IsStornierbarText = "";
        }

        /// <summary>
        /// Fixed identity values: always a reorder, never a WaWi or SAP position, shown with the
        /// order text "Neu bestellen".
        /// </summary>
        public bool IsNachbestellen => true;

        public string Auftrag => "Neu bestellen";

        /// <summary>
        /// There is no ordered quantity to compare against, so the quantity and difference members
        /// are null.
        /// </summary>
        public decimal? MengeHC => null;


        public decimal? MengeApo => null;

        public decimal? MengeDiff => null;


        public string Suchtext { get; set; }

        private RueckstandKopfVM.RueckstandStatus _status;
        public RueckstandKopfVM.RueckstandStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public string Bezeichnung => null;

        public string Artikelinfo => "";


        private string _isStornierbarText;
        public string IsStornierbarText
        {
            get => _isStornierbarText;
            set => SetProperty(ref _isStornierbarText, value);
        }


        public bool EditedWhileFilterActive
        {
            get;
            set;
        }

        public bool IsWaWiPos => false;
        public bool IsSAPPos => false;

        /// <summary>
        /// Rows match only when both have exactly this runtime type and their POCOs agree by
        /// EqualsKey; a subclass instance never matches.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType() == GetType() && ((RueckstandNachbestellenVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// Both bulk actions throw NotSupportedException because a reorder row has no SAP or WaWi
        /// entries to cancel or mark as processed.
        /// </summary>
        public List<IRueckstandSapWaWi> SetAbsagen(Action<List<IRueckstandSapWaWi>> preUpdate = null)
        {
            throw new NotSupportedException();
        }

        public List<IRueckstandSapWaWi> SetBearbeitet(Action<List<IRueckstandSapWaWi>> preUpdate = null)
        {
            throw new NotSupportedException();
        }
    }
}
