/*
 * A WPF view model that shows the Staffel rows of one IKontraktZeileVM and lets the user order up
 * to a chosen row. The line comes either from a KonditionenNotification or from
 * RegionContext.CurrentKontraktZeile. Each assignment rewires PropertyChanged handlers, recomputes
 * flags and the validity period, and rebuilds Staffeln through BuildStaffelnFor, which wraps every
 * row in a StaffelDispVM. The commands created in OnLoadContent either steer the
 * AktionenViewModel's session tabs and headers, open an info dialog, or run
 * BestellViewModel.BerechnenCommand with a computed quantity. OnLoadContent must run before any
 * command is used, and OnUnloadContent undoes its subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using QUAVABEX.Collections;
using QUAVABEX.UI.Base.CloseStrategies;
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.Interactions;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Contracts.SyncService;
using Prism.Commands;
using Prism.Mvvm;

namespace JALRINIX.Client.Modules.Aktionen
{
    /// <summary>
    /// Bound to one contract line at a time; every recomputation starts from the KontraktZeile
    /// setter or from a SessionRabatt change on that line or its Mischgruppe.
    /// </summary>
    public class KonditionenViewModel : WindowViewModel<KonditionenNotification, AktionContext>
    {
        /// <summary>
        /// Read only in SessionRabattChanged, where its AktionTage setting sets the look-ahead for
        /// EndabrechnungWarning and AktionWarning.
        /// </summary>
        private readonly IEinstellungenService _einstellungenService;


        /// <summary>
        /// SessionRabattChanged replaces this collection through the property, which raises a
        /// change notification. When the line is null, the same instance is cleared in place
        /// instead.
        /// </summary>
        private ObservableCollection<StaffelDispVM> _staffeln = new ObservableCollection<StaffelDispVM>();
        public ObservableCollection<StaffelDispVM> Staffeln { get => _staffeln; set => SetProperty( ref _staffeln, value ); }

        /// <summary>
        /// Holds the row ordered by OrderStaffelExec until RabattUpdated fires. The rebuild creates
        /// new StaffelDispVM instances, so this reference is used to find the matching new row
        /// again.
        /// </summary>
        private StaffelDispVM _selectedStaffelOld;

        private StaffelDispVM _selectedStaffel;
        public StaffelDispVM SelectedStaffel { get => _selectedStaffel; set => SetProperty( ref _selectedStaffel, value ); }

        /// <summary>
        /// Assigned in OnLoadContent from the notification or the region context. The navigation,
        /// filter and ordering handlers go through it to reach the session view model and
        /// BestellViewModel.
        /// </summary>
        private AktionenViewModel _aktionenViewModel;

        /// <summary>
        /// The Can* methods and the ObservesProperty expressions read this property. OnLoadContent
        /// writes the backing field directly, so no PropertyChanged is raised for it there.
        /// </summary>
        [Obsolete("Intern, sollte nicht verwendet werden")]
        public AktionenViewModel AktionenViewModel { get => _aktionenViewModel; set => SetProperty( ref _aktionenViewModel, value ); }

        /// <summary>
        /// The line whose handlers are currently attached. It is needed because SetProperty has
        /// already overwritten _kontraktZeile by the time KontraktZeileChanged runs.
        /// </summary>
        private IKontraktZeileVM _kontraktZeileOld;

        private IKontraktZeileVM _kontraktZeile;
        /// <summary>
        /// Only a different value passes SetProperty. The state is recomputed first, and only then
        /// are the computed text properties notified, so they read the new values.
        /// </summary>
        public IKontraktZeileVM KontraktZeile { get => _kontraktZeile; set { if ( SetProperty( ref _kontraktZeile, value ) ) { KontraktZeileChanged(); AktionChanged(); } } }

        private bool _isAlleAktionen;
        /// <summary>
        /// Set to true only when the view model was opened through a KonditionenNotification; it is
        /// never reset here.
        /// </summary>
        public bool IsAlleAktionen { get => _isAlleAktionen; set => SetProperty(ref _isAlleAktionen, value); }

        private bool _isAbrufer;
        /// <summary>
        /// Written by UpdateKontraktZeilePeriode (true only for Einschreibung). BuildStaffelnFor
        /// reads it, so UpdateKontraktZeilePeriode must run first.
        /// </summary>
        public bool IsAbrufer { get => _isAbrufer; set => SetProperty(ref _isAbrufer, value); }

        private bool _isAuftrag;
        /// <summary>
        /// True only for Sammelkontrakt or Auftrag lines whose BerechnungTyp is Sofortabrechnung;
        /// false for Einschreibung.
        /// </summary>
        public bool IsAuftrag { get => _isAuftrag; set => SetProperty(ref _isAuftrag, value); }

        /// <summary>
        /// Formats ZeitRaumVon with the current culture's short date. When an Einschreibung line
        /// has no conditions, ZeitRaumVon is DateTime.MaxValue.
        /// </summary>
        public string LeitsatzVon => "Von " + ZeitRaumVon.ToShortDateString();

        /// <summary>
        /// GueltigBisWiderruf takes precedence over any end date. A null ZeitRaumBis without that
        /// flag gives an empty string.
        /// </summary>
        public string LeitsatzBis => GueltigBisWiderruf ? "bis auf Widerruf" : ZeitRaumBis == null ? "" : "bis " + ZeitRaumBis.Value.ToShortDateString();

        public string Leitsatz => "erhält ein Einkauf pro";

        /// <summary>
        /// Maps the three known periods to text. A null line or any other period gives an empty
        /// string.
        /// </summary>
        public string PeriodeText => 
            KontraktZeile == null ? ""
            : KontraktZeile.ZuKontrakt.Periode == KontraktPeriodeEnum.Sammelkontrakt ? "Endabrechnung" 
            : KontraktZeile.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag ? "Auftrag" 
            : KontraktZeile.ZuKontrakt.Periode == KontraktPeriodeEnum.Einschreibung ? "Einschreibung" 
            : "";

        /// <summary>
        /// Set to "ab" for Sammelkontrakt and Auftrag, and to "für" for Einschreibung, by
        /// UpdateKontraktZeilePeriode.
        /// </summary>
        private string _vorwort;
        public string Vorwort { get => _vorwort; set => SetProperty(ref _vorwort, value); }

        /// <summary>
        /// Holds the name of a RabattformEnum value. For a MischgruppeVM it is always Barrabatt;
        /// for other non-position lines it keeps its previous value.
        /// </summary>
        private string _rabattXaml;
        public string RabattXaml { get => _rabattXaml; set => SetProperty(ref _rabattXaml, value); }

        private string _rabattSofortText;
        public string RabattSofortText { get => _rabattSofortText; set => SetProperty(ref _rabattSofortText, value); }

        /// <summary>
        /// Reset to false on every recompute, then set true when every position of the whole
        /// Kontrakt has reached its minimum quantity.
        /// </summary>
        private bool _mindestBestellMengeErreicht;
        public bool MindestBestellMengeErreicht { get => _mindestBestellMengeErreicht; set => SetProperty(ref _mindestBestellMengeErreicht, value ); }

        private bool _mindestBestellWertErreicht;
        public bool MindestBestellWertErreicht { get => _mindestBestellWertErreicht; set => SetProperty(ref _mindestBestellWertErreicht, value ); }

        /// <summary>
        /// Mindestwert minus (sum of all positions' BestellWert plus the Kontrakt's EinkaufWert).
        /// Example: 500 − (300 + 150) = 50 means the minimum is not yet reached, while 500 − (400 +
        /// 150) = −50 means it is.
        /// </summary>
        private decimal? _mindestBestellWertDelta;
        public decimal? MindestBestellWertDelta { get => _mindestBestellWertDelta; set => SetProperty(ref _mindestBestellWertDelta, value ); }
        
        /// <summary>
        /// Lists every position of the whole Kontrakt, not just this line, that has not yet reached
        /// its minimum quantity. Example: ["2x A", "3x B", "1x C"] gives "…von 2x A, 3x B sowie 1x
        /// C."
        /// </summary>
        public string MindestBestellMengeText
        {
            get
            {
                if ( KontraktZeile == null )
                {
                    return "";
                }

                string begin = "Die gesamte Aktion gilt erst ab einem Mindesteinkauf von ";
                // Each entry is formatted as Mindestmenge, then "x ", then Bezeichnung, so
                // positions whose texts are identical produce identical strings.
                List<string> msgs = KontraktZeile.ZuKontrakt.Poco
                    .KontraktPositionen
                    .Where( kontraktPositionPoco => !kontraktPositionPoco.MindestBestellMengeErreicht )
                    .Select( kontraktPositionPoco => kontraktPositionPoco.Mindestmenge + "x " + kontraktPositionPoco.Bezeichnung )
                    .ToList();

                if ( !msgs.Any() )
                {
                    return "";
                }

                string end = msgs.Last() + ".";

                // True when exactly one entry exists; in that case no comma list or " sowie " is
                // needed.
                if ( !msgs.Skip(1).Any() )
                {
                    return begin + end;
                }

                // TakeWhile compares by string and stops at the first entry equal to the last one.
                // With duplicate texts, only the entries before that first match are joined.
                return begin + string.Join( ", ", msgs.TakeWhile( x => x != msgs.Last() ) ) + " sowie " + end;
            }
        }

        /// <summary>
        /// Non-empty only for a KontraktPositionVM whose Mindestmenge is non-zero and already
        /// reached; MischgruppeVM lines always get an empty string.
        /// </summary>
        public string MindestBestellMengeTextOhneKondition
        {
            get
            {
                var p = KontraktZeile as KontraktPositionVM;
                return p != null && p.Mindestmenge != 0 && p.Poco.MindestBestellMengeErreicht ? $"Der für diese Aktion erforderliche Mindesteinkauf von {p.Mindestmenge}x {p.Bezeichnung} wurde erreicht." : "";
            }
        }

        /// <summary>
        /// The text ends in "über " with the value formatted N2 in the current culture.
        /// </summary>
        public string MindestBestellWertText => 
            KontraktZeile == null ? "" : $"Die gesamte Aktion gilt erst ab einem Mindesteinkauf von € {KontraktZeile.ZuKontrakt.Mindestwert:N2} über ";

        private bool _hasMaximalmenge;
        /// <summary>
        /// Reset to false on every recompute and set true only for a position whose Maximalmenge is
        /// not null.
        /// </summary>
        public bool HasMaximalmenge { get => _hasMaximalmenge; set => SetProperty(ref _hasMaximalmenge, value); }

        private bool _hasExceededMaximalmenge;
        /// <summary>
        /// Written only by SessionRabattChanged, and only for a KontraktPositionVM with a
        /// Maximalmenge.
        /// </summary>
        public bool HasExceededMaximalmenge { get => _hasExceededMaximalmenge; set => SetProperty(ref _hasExceededMaximalmenge, value); }

        /// <summary>
        /// Built for any KontraktPositionVM, whether or not Maximalmenge is set. The second
        /// sentence is added only for a positive EinkaufMenge, with plural wording: 1 gives
        /// "wurde", 3 gives "wurden".
        /// </summary>
        public string MaximalmengeText
        {
            get
            {
                KontraktPositionVM p = KontraktZeile as KontraktPositionVM;
                if ( p != null )
                {
                    string txt = $"Maximal {p.Maximalmenge} Stück des Artikels {p.Bezeichnung} werden rabattiert.";
                    if ( p.EinkaufMenge > 0 )
                    {
                        txt += $" {p.EinkaufMenge} Stück wurde{(p.EinkaufMenge == 1 ? "" : "n")} in der aktuellen Abrechnungsperiode bisher bestellt.";
                    }

                    return txt;
                }

                return "";
            }
        }

        private bool _aktionWarning;
        /// <summary>
        /// Set to bis &gt; ZeitRaumBis. With a null ZeitRaumBis the lifted comparison is false, so
        /// there is no warning.
        /// </summary>
        public bool AktionWarning { get => _aktionWarning; set => SetProperty(ref _aktionWarning, value); }

        private DateTime _zeitRaumVon;
        /// <summary>
        /// This and the next two properties are written together by UpdateKontraktZeilePeriode on
        /// each recompute.
        /// </summary>
        public DateTime ZeitRaumVon { get => _zeitRaumVon; set => SetProperty(ref _zeitRaumVon, value); }

        private DateTime? _zeitRaumBis;
        public DateTime? ZeitRaumBis { get => _zeitRaumBis; set => SetProperty(ref _zeitRaumBis, value); }

        private bool _gueltigBisWiderruf;
        public bool GueltigBisWiderruf { get => _gueltigBisWiderruf; set => SetProperty(ref _gueltigBisWiderruf, value); }

        /// <summary>
        /// Reads the field through ?.; a null line compares null with the enum value and yields
        /// false.
        /// </summary>
        public bool ToolTipEndabrechnungVisible => _kontraktZeile?.ZuKontrakt.Periode == KontraktPeriodeEnum.Sammelkontrakt;

        private bool _endabrechnungWarning;
        /// <summary>
        /// True for a Sammelkontrakt whose NaechsteEndabrechnung falls before today plus
        /// AktionTage, or is missing entirely.
        /// </summary>
        public bool EndabrechnungWarning { get => _endabrechnungWarning; set => SetProperty(ref _endabrechnungWarning, value); }

        private bool _bestOf;
        /// <summary>
        /// BestOf, AddOn, FillUp and OnlyThis are all cleared on each recompute. At most one is
        /// then set from Ueberschneidung, except that a Mischgruppe line may set FillUp on its own.
        /// </summary>
        public bool BestOf { get => _bestOf; set => SetProperty(ref _bestOf, value); }

        private bool _addOn;
        public bool AddOn { get => _addOn; set => SetProperty(ref _addOn, value); }

        private bool _fillUp;
        public bool FillUp { get => _fillUp; set => SetProperty(ref _fillUp, value); }

        private bool _onlyThis;
        public bool OnlyThis { get => _onlyThis; set => SetProperty(ref _onlyThis, value); }

        /// <summary>
        /// This and the following commands stay null until OnLoadContent creates them, and they are
        /// recreated on every load.
        /// </summary>
        public DelegateCommand<StaffelDispVM> BerechnenDoubleClickCommand { get; private set; }

        public AsyncDelegateCommand ShowAktionsInfoCommand { get; private set; }

        public AsyncDelegateCommand FilterMindestmengePositionenCommand { get; private set; }

        public AsyncDelegateCommand FilterMindestwertPositionenCommand { get; private set; }

        public AsyncDelegateCommand ZuAktionCommand { get; private set; }

        public DialogInteractionRequest<AktionsInfoNotification> AktionsInfoViewRequest { get; private set; }

        /// <summary>
        /// Stores only the service and the dialog request. Commands and the line are set later, in
        /// OnLoadContent.
        /// </summary>
        public KonditionenViewModel( IEinstellungenService einstellungenService ) : base()
        {
            _einstellungenService = einstellungenService;
            AktionsInfoViewRequest = new DialogInteractionRequest<AktionsInfoNotification>(new CloseViewStrategy());
        }

        /// <summary>
        /// When AndereAktionenOffen is true, ShowAndereAktionenCommand is awaited first. The
        /// matching tab is then activated, all three headers are pointed at this Kontrakt's
        /// Bezeichnung with quick filters cleared, and finally the list is positioned on this line.
        /// </summary>
        private async Task ZuAktionExec()
        {
            if ( _aktionenViewModel.RegionContext.SessionViewModel.AndereAktionenOffen )
            {
                await _aktionenViewModel.ShowAndereAktionenCommand.ExecuteAsync();
            }
            // Called before the headers are updated, so the active tab already matches the line's
            // period.
            SwitchTabToKontraktZeile();

            var kontraktBezeichnung = KontraktZeile.ZuKontrakt.Bezeichnung;
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSortOrderForTab(AktionenSortEnum.Kein);

            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSortOrderForTab(AktionenSortEnum.Kein);

            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
            // Unlike the other two headers, the Abrufer header's sort order is set to Name rather
            // than Kein.
            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSortOrderForTab(AktionenSortEnum.Name);

            _aktionenViewModel.RegionContext.SessionViewModel.SetAktionenListeToKontraktZeile(KontraktZeile);
        }

        /// <summary>
        /// Tab indices 0, 1 and 2 correspond to Sammelkontrakt, Auftrag and Einschreibung. Any
        /// other period leaves ActiveTabIndex unchanged.
        /// </summary>
        private void SwitchTabToKontraktZeile()
        {
            switch ( KontraktZeile.ZuKontrakt.Periode )
            {
                case KontraktPeriodeEnum.Sammelkontrakt:
                    _aktionenViewModel.RegionContext.SessionViewModel.ActiveTabIndex = 0;
                    break;
                case KontraktPeriodeEnum.Auftrag:
                    _aktionenViewModel.RegionContext.SessionViewModel.ActiveTabIndex = 1;
                    break;
                case KontraktPeriodeEnum.Einschreibung:
                    _aktionenViewModel.RegionContext.SessionViewModel.ActiveTabIndex = 2;
                    break;
            }
        }

        /// <summary>
        /// Same preamble as ZuAktionExec. It sets the search text and the MindestmengeUnveraendert
        /// quick filter on all three headers, but leaves sort orders and the list position as they
        /// are.
        /// </summary>
        private async Task FilterPositionenToMindestmengeExec()
        {
            if ( _aktionenViewModel.RegionContext.SessionViewModel.AndereAktionenOffen )
            {
                await _aktionenViewModel.ShowAndereAktionenCommand.ExecuteAsync();
            }
            SwitchTabToKontraktZeile();

            var kontraktBezeichnung = KontraktZeile.ZuKontrakt.Bezeichnung;
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MindestmengeUnveraendert);

            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MindestmengeUnveraendert);

            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.MindestmengeUnveraendert);
        }

        /// <summary>
        /// Same as the Mindestmenge variant, except that the quick filter is reset to Kein, so only
        /// the search text narrows the lists.
        /// </summary>
        private async Task FilterPositionenToMindestwertExec()
        {
            if ( _aktionenViewModel.RegionContext.SessionViewModel.AndereAktionenOffen )
            {
                await _aktionenViewModel.ShowAndereAktionenCommand.ExecuteAsync();
            }
            SwitchTabToKontraktZeile();

            var kontraktBezeichnung = KontraktZeile.ZuKontrakt.Bezeichnung;
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.SammelrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);

            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AuftragsrabatteHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);

            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSearchTextForTab(kontraktBezeichnung);
            _aktionenViewModel.RegionContext.SessionViewModel.AbruferHeader.UpdateSchnellfilterForTab(AktionenSchnellfilterEnum.Kein);
        }
        
        /// <summary>
        /// Passes the current line to the info dialog and awaits the Task returned by Raise.
        /// </summary>
        private async Task ShowAktionsInfoExec()
        {
            await AktionsInfoViewRequest.Raise( new AktionsInfoNotification
            {
                KontraktZeile = this.KontraktZeile
            } );
        }

        /// <summary>
        /// Handles a double-click on a row. The quantity sent to BerechnenCommand is the row's
        /// target minus what has already been bought, minus what other members of the Mischgruppe
        /// have ordered in this session, clamped at zero.
        /// </summary>
        private void OrderStaffelExec( StaffelDispVM staffelDisplay )
        {
            // Rows with no Staffelmenge are ignored, so only quantity-based rows can be ordered
            // this way.
            if ( staffelDisplay == null || !staffelDisplay.Staffel.Staffelmenge.HasValue )
            {
                return;
            }

            int neueZielmenge = staffelDisplay.Staffel.KpThenMgKondition.EinschreiberZielmenge ?? 0;
            // Session-only rows can be ordered only when they are eingeschrieben and carry a
            // non-zero EinschreiberZielmenge.
            if ( staffelDisplay.Staffel.OnlyForSession && (!staffelDisplay.Staffel.IsEingeschrieben || neueZielmenge == 0) )
            {
                return;
            }

            // Remembered before the command runs, so SessionViewModelOnRabattUpdated can reselect
            // the equivalent row after the rebuild.
            _selectedStaffelOld = SelectedStaffel = staffelDisplay;

            int menge;
            var neuesEinkaufMenge = staffelDisplay.Staffel.MgThenKpKondition.EinkaufMenge;
            // For Auftrag, past purchases are not subtracted, so the full target quantity is
            // ordered.
            if ( staffelDisplay.Staffel.KontraktZeile.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag )
            {
                neuesEinkaufMenge = 0;
            }

            var bisher = 0;
            // Runs only for rows not marked IsMgArtikel. Example: Mischgruppe session quantity 15
            // and this position's 5 give bisher 10.
            if ( !staffelDisplay.IsMgArtikel )
            {
                KontraktPositionVM kp = KontraktZeile as KontraktPositionVM;
                if ( kp != null )
                {
                    bisher = (kp.TeilVonMg.SessionRabatt.MengeBestellung - kp.SessionRabatt.MengeBestellung);
                }
            }

            if ( staffelDisplay.Staffel.IsEingeschrieben )
            {
                // Example for an eingeschrieben row: Zielmenge 40, EinkaufMenge 12, bisher 10
                // gives 18. If the sum already exceeds 40, the result is 0.
                menge = Math.Max( 0, neueZielmenge - neuesEinkaufMenge - bisher );
            }
            else
            {
                // Example: Staffelmenge 24, EinkaufMenge 10, bisher 4 gives 10.
                menge = Math.Max( 0, staffelDisplay.Staffel.Staffelmenge.Value - neuesEinkaufMenge - bisher );
            }

            // The command is executed only if CanExecute accepts the computed quantity; otherwise
            // the double-click does nothing beyond changing the selection.
            if ( _aktionenViewModel.BestellViewModel.BerechnenCommand.CanExecute( menge ) )
            {
                _aktionenViewModel.BestellViewModel.BerechnenCommand.Execute( menge );
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old line to the new one, and also to the
        /// new line's TeilVonMg. A SessionRabatt change on either one then triggers a recompute.
        /// </summary>
        private void KontraktZeileChanged()
        {
            if ( _kontraktZeileOld != null )
            {
                _kontraktZeileOld.PropertyChanged -= KontraktZeileOnPropertyChanged;
                if ( _kontraktZeileOld is KontraktPositionVM kp && kp.TeilVonMg != null )
                {
                    kp.TeilVonMg.PropertyChanged -= KontraktZeileOnPropertyChanged;
                }
            }

            if ( _kontraktZeile != null )
            {
                _kontraktZeile.PropertyChanged += KontraktZeileOnPropertyChanged;
                if ( _kontraktZeile is KontraktPositionVM kp && kp.TeilVonMg != null )
                {
                    kp.TeilVonMg.PropertyChanged += KontraktZeileOnPropertyChanged;
                }
            }

            // Recording the new line here lets the next change detach exactly these handlers.
            // Clearing the selection first prevents it from pointing into the collection that is
            // about to be replaced.
            _kontraktZeileOld = _kontraktZeile;
            SelectedStaffel = null;
            SessionRabattChanged();
        }

        /// <summary>
        /// The listed getters are computed or depend on other state, so they need explicit
        /// notifications after each recompute.
        /// </summary>
        public void AktionChanged()
        {
            RaisePropertyChanged(nameof(Leitsatz));
            RaisePropertyChanged(nameof(PeriodeText));
            RaisePropertyChanged(nameof(LeitsatzVon));
            RaisePropertyChanged(nameof(LeitsatzBis));
            RaisePropertyChanged(nameof(AktionWarning));
            RaisePropertyChanged(nameof(MindestBestellMengeText));
            RaisePropertyChanged(nameof(MindestBestellWertText));
            RaisePropertyChanged(nameof(MaximalmengeText));
            RaisePropertyChanged(nameof(HasExceededMaximalmenge));
            RaisePropertyChanged(nameof(MindestBestellMengeTextOhneKondition));
        }

        /// <summary>
        /// Central recompute. A null line clears Staffeln and returns early, leaving every other
        /// flag and text at its last value.
        /// </summary>
        private void SessionRabattChanged()
        {
            if ( KontraktZeile == null )
            {
                Staffeln.Clear();
                return;
            }

            BestOf = false;
            OnlyThis = false;
            AddOn = false;
            FillUp = false;
            HasMaximalmenge = false;
            MindestBestellMengeErreicht = false;
            MindestBestellWertErreicht = false;

            // Must precede BuildStaffelnFor, because that method reads the IsAbrufer value set
            // here.
            UpdateKontraktZeilePeriode();

            Staffeln = BuildStaffelnFor(KontraktZeile);

            var kp = KontraktZeile as KontraktPositionVM;
            // The Ueberschneidung flags are set only when Poco.SameArtikel holds more than one
            // entry. An unlisted enum value throws.
            if ( kp != null && kp.Poco.SameArtikel.Count > 1 )
            {
                switch ( KontraktZeile.ZuKontrakt.Ueberschneidung )
                {
                    case KontraktUeberschneidungEnum.BestOf:
                        BestOf = true;
                        break;
                    case KontraktUeberschneidungEnum.OnlyThis:
                        OnlyThis = true;
                        break;
                    case KontraktUeberschneidungEnum.AddOn:
                        AddOn = true;
                        break;
                    case KontraktUeberschneidungEnum.FillUp:
                        FillUp = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // A Mischgruppe with FillUp sets the flag without the SameArtikel condition that
            // applies to positions.
            var mischgruppeZeile = KontraktZeile as MischgruppeVM;
            if ( mischgruppeZeile != null &&
                 mischgruppeZeile.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.FillUp )
            {
                FillUp = true;
            }

            // All over an empty position list is true, so a Kontrakt without positions counts as
            // having reached its minimum quantity.
            if ( KontraktZeile.ZuKontrakt.Poco.KontraktPositionen.All( kp3 => kp3.MindestBestellMengeErreicht ) )
            {
                MindestBestellMengeErreicht = true;
            }

            MindestBestellWertDelta = 
                KontraktZeile.ZuKontrakt.Mindestwert - (KontraktZeile.ZuKontrakt.Poco.KontraktPositionen.Sum(kp3 => kp3.BestellWert) + KontraktZeile.ZuKontrakt.EinkaufWert);

            // A null delta compares false against zero, so MindestBestellWertErreicht stays false.
            if ( MindestBestellWertDelta <= 0 )
            {
                MindestBestellWertErreicht = true;
            }

            KontraktPositionVM zeile = KontraktZeile as KontraktPositionVM;
            if ( zeile != null )
            {
                // Uses the first row's KP condition, or, if no row has one, the first row's MG
                // condition. First throws when the line has no Staffeln.
                KonditionVM k = KontraktZeile.Staffeln.FirstOrDefault(s => s.ZuKPKondition != null)?.ZuKPKondition
                                ?? KontraktZeile.Staffeln.First().ZuMGKondition;

                // Every row that has a KP condition must reference the same one, otherwise an
                // exception is thrown. If k came from the MG fallback, the filtered set is empty
                // and the check passes.
                if ( !KontraktZeile.Staffeln.Where( s => s.ZuKPKondition != null ).All( s => s.ZuKPKondition.Equals( k ) ) )
                {
                    throw new Exception( "Alle Staffeln einer Aktion(Kontraktposition) müssen auf die gleiche KPKondition verweisen." );
                }

                if ( zeile.Maximalmenge != null )
                {
                    HasMaximalmenge = true;
                    // Example: MengeBestellungCurrent 6 plus EinkaufMenge 5 is 11, which exceeds a
                    // Maximalmenge of 10; a total of exactly 10 does not count as exceeded.
                    int menge = zeile.MengeBestellungCurrent + zeile.EinkaufMenge;
                    HasExceededMaximalmenge = menge > zeile.Maximalmenge.GetValueOrDefault();
                }

                // Stores the enum name as a string, and any unlisted Rabattform throws. This
                // branch runs only for positions.
                RabattformEnum rabattform = k.Rabattform;
                switch ( rabattform )
                {
                    case RabattformEnum.Sonderpreis:
                        RabattXaml = RabattformEnum.Sonderpreis.ToString();
                        break;
                    case RabattformEnum.Naturalrabatt:
                        RabattXaml = RabattformEnum.Naturalrabatt.ToString();
                        break;
                    case RabattformEnum.Zuschuss:
                        RabattXaml = RabattformEnum.Zuschuss.ToString();
                        break;
                    case RabattformEnum.Barrabatt:
                        RabattXaml = RabattformEnum.Barrabatt.ToString();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // A Mischgruppe always shows Barrabatt, whatever its conditions say.
            if ( KontraktZeile is MischgruppeVM )
            {
                RabattXaml = RabattformEnum.Barrabatt.ToString();
            }

            if ( KontraktZeile.ZuKontrakt.Poco.BerechnungTyp == KontraktBerechnungTyp.Sofortabrechnung )
            {
                RabattSofortText = "als Sofortrabatt";
            }
            else
            {
                RabattSofortText = string.Empty;
            }

            DateTime jetzt = DateTime.Today;
            // Example: with AktionTage 14, bis is two weeks from today. Both warnings below
            // compare end dates against it.
            DateTime bis = jetzt.AddDays( _einstellungenService.GetEinstellungen().AktionTage );

            // A missing NaechsteEndabrechnung falls back to DateTime.MinValue, which any bis
            // exceeds, so such a Sammelkontrakt always shows the warning.
            if ( KontraktZeile?.ZuKontrakt?.Periode == KontraktPeriodeEnum.Sammelkontrakt &&
                 bis > (KontraktZeile?.ZuKontrakt?.NaechsteEndabrechnung ?? DateTime.MinValue) )
            {
                EndabrechnungWarning = true;
            }
            else
            {
                EndabrechnungWarning = false;
            }
            AktionWarning = bis > ZeitRaumBis;
        }

        /// <summary>
        /// Only a SessionRabatt change triggers a recompute; all other property changes of the line
        /// or its Mischgruppe are ignored.
        /// </summary>
        private void KontraktZeileOnPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == nameof(IKontraktZeileVM.SessionRabatt) )
            {
                SessionRabattChanged();
                AktionChanged();
            }
        }

        /// <summary>
        /// Builds the display rows for a line. It marks position-specific rows, picks the active MG
        /// and KP rows, fills their "bisher" values, and for a position inside a Mischgruppe splits
        /// the Mischgruppe's session rabatt between the two. It then returns a new sorted
        /// collection.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<StaffelDispVM> BuildStaffelnFor( IKontraktZeileVM kz )
        {
            IEnumerable<KonditionStaffelVM> onlyForSessionMg = Enumerable.Empty<KonditionStaffelVM>();
            var kontraktPositionVM = kz as KontraktPositionVM;
            // For a position inside a Mischgruppe, the Mischgruppe's own session-only row is
            // prepended. Single throws unless the Mischgruppe has exactly one such row.
            if ( kontraktPositionVM?.TeilVonMg != null )
            {
                onlyForSessionMg = new List<KonditionStaffelVM> { kontraktPositionVM.TeilVonMg.Staffeln.Single( s => s.OnlyForSession ) };
            }

            // Each row starts with its own SessionRabatt; the redistribution further down may
            // replace these values.
            var staffeln = onlyForSessionMg.Concat(kz.Staffeln).Select(x => new StaffelDispVM(x, x.SessionRabatt, kz)).ToList();

            var kp = kz as KontraktPositionVM;
            if ( kp != null )
            {
                // The position's own session-only rows and any row without an MG condition are
                // collected into a set, and the matching display rows get IsMgArtikel = true.
                var artikelStaffeln = kp.Staffeln.Where( s => s.OnlyForSession || s.ZuMGKondition == null )
                    .ToImmutableHashSet();
                foreach ( StaffelDispVM staffel in staffeln.Where( s => artikelStaffeln.Contains( s.Staffel ) ) )
                {
                    staffel.IsMgArtikel = true;
                }
            }

            // Session-only rows are excluded here and handled separately, as fallbacks, when no
            // active row is found.
            var (mgStaffeln, kpStaffeln) =
                staffeln.Where( s => !s.Staffel.OnlyForSession ).SplitBy( s => s.Staffel.Poco.IsMgStaffel );
            var onlyForSession = staffeln.Where( s => s.Staffel.OnlyForSession ).ToList();

            decimal bisherEinkaufWert = 0;
            int bisherEinkaufMenge = 0;
            decimal bisherMgEinkaufWert = 0;
            int bisherMgEinkaufMenge = 0;
            // Past purchases feed the active-row search only for EndabrechungKonsumation. For
            // every other BerechnungTyp the search runs with zero quantity and zero value.
            if ( kz.ZuKontrakt.Poco.BerechnungTyp == KontraktBerechnungTyp.EndabrechungKonsumation )
            {
                var zeile = kz as KontraktPositionVM;
                if ( zeile != null )
                {
                    bisherEinkaufMenge = zeile.CurrentKondition.EinkaufMenge;
                    bisherEinkaufWert = zeile.CurrentKondition.EinkaufWert;

                    if ( zeile.TeilVonMg != null )
                    {
                        bisherMgEinkaufMenge = zeile.TeilVonMg.CurrentKondition.EinkaufMenge;
                        bisherMgEinkaufWert = zeile.TeilVonMg.CurrentKondition.EinkaufWert;
                    }
                }
                else
                {
                    var mgZeile = kz as MischgruppeVM;
                    if ( mgZeile != null )
                    {
                        bisherMgEinkaufMenge = mgZeile.CurrentKondition.EinkaufMenge;
                        bisherMgEinkaufWert = mgZeile.CurrentKondition.EinkaufWert;
                    }
                }
            }

            // GetActiveStaffelFor chooses a row from the list based on the past quantity and
            // value; a null result is handled by the fallbacks below.
            var mgStaffel = MischgruppePoco.GetActiveStaffelFor( bisherMgEinkaufMenge, bisherMgEinkaufWert,
                mgStaffeln.ToList(), s => s.Staffel.Poco );

            var kpStaffel =
                KontraktPositionPoco.GetActiveStaffelFor( bisherEinkaufMenge, bisherEinkaufWert, 
                    kpStaffeln.ToList(), s => s.Staffel.Poco );

            // Fallback for a Mischgruppe line: use the display row of its own single session-only
            // row.
            if ( mgStaffel == null && kz is MischgruppeVM)
            {
                var mgOnlyForSession = kz.Staffeln.Single( s => s.OnlyForSession );
                mgStaffel = onlyForSession.Single( s => s.Staffel == mgOnlyForSession );
            }

            // Skip(1).Any() means at least two session-only rows, which happens when the
            // Mischgruppe's row was prepended. In that case the Mischgruppe's row becomes the MG
            // fallback.
            if ( mgStaffel == null && kz is KontraktPositionVM && onlyForSession.Skip(1).Any())
            {
                mgStaffel = onlyForSession.Single( s => s.Staffel == onlyForSessionMg.Single() );
            }

            // KP fallback: with two session rows, take the one that is not the Mischgruppe's.
            // Otherwise, take the only one; Single throws if there is not exactly one.
            if ( kpStaffel == null && kz is KontraktPositionVM )
            {
                if ( onlyForSession.Skip( 1 ).Any() )
                {
                    kpStaffel = onlyForSession.Single(s =>s.Staffel != onlyForSessionMg.Single());
                }
                else
                {
                    kpStaffel = onlyForSession.Single();
                }
            }

            // For Einschreibung, only the active MG and KP rows (whichever are not null) remain.
            // All later searches run against this reduced list.
            if ( IsAbrufer )
            {
                staffeln = new List<StaffelDispVM>
                {
                    mgStaffel,
                    kpStaffel
                }.Where( x => x != null ).ToList();
            }

            // The KP row's "bisher" values come from its KP condition, unless the line is settled
            // as Sofortabrechnung, in which case they are null.
            if ( kpStaffel != null && kpStaffel.Staffel.ZuKPKondition != null )
            {
                if ( kz.ZuKontrakt.Poco.BerechnungTyp == KontraktBerechnungTyp.Sofortabrechnung )
                {
                    kpStaffel.EinkaufMengeBisher = null;
                    kpStaffel.EinkaufWertBisher = null;
                    kpStaffel.EinkaufRabattBisher = null;
                }
                else
                {
                    kpStaffel.EinkaufMengeBisher = kpStaffel.Staffel.ZuKPKondition.EinkaufMenge;
                    kpStaffel.EinkaufWertBisher = kpStaffel.Staffel.ZuKPKondition.EinkaufWert;
                    kpStaffel.EinkaufRabattBisher = kpStaffel.Staffel.ZuKPKondition.EinkaufRabatt;

                    // The correction may lower the past rabatt; a negative result is clamped to
                    // zero.
                    kpStaffel.EinkaufRabattBisher += kz.SessionRabatt.RabattBisherKorrektur;
                    if ( kpStaffel.EinkaufRabattBisher < 0 )
                    {
                        kpStaffel.EinkaufRabattBisher = 0;
                    }
                }

                kpStaffel.UpdateValuesBasedOnBisher();
            }

            // For Auftrag, the MG row's "bisher" values are null; otherwise they hold the
            // Mischgruppe's totals.
            if ( mgStaffel != null )
            {
                if ( kz.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag )
                {
                    mgStaffel.EinkaufMengeBisher = null;
                    mgStaffel.EinkaufWertBisher = null;
                    mgStaffel.EinkaufRabattBisher = null;
                }
                else
                {
                    // The KP row's share is subtracted so the MG row shows only the rest. Example:
                    // Mischgruppe EinkaufMenge 40 and KP row 12 give 28.
                    mgStaffel.EinkaufMengeBisher = mgStaffel.Staffel.ZuMGKondition.EinkaufMenge - (kpStaffel?.EinkaufMengeBisher ?? 0);
                    mgStaffel.EinkaufWertBisher = mgStaffel.Staffel.ZuMGKondition.EinkaufWert - (kpStaffel?.EinkaufWertBisher ?? 0);
                    mgStaffel.EinkaufRabattBisher = mgStaffel.Staffel.ZuMGKondition.EinkaufRabatt - (kpStaffel?.EinkaufRabattBisher ?? 0);

                    // A position takes the correction from its Mischgruppe's SessionRabatt, and
                    // any other line from its own.
                    if ( kz is KontraktPositionVM kpMitMg && kpMitMg.TeilVonMg != null )
                    {
                        mgStaffel.EinkaufRabattBisher += kpMitMg.TeilVonMg.SessionRabatt.RabattBisherKorrektur;
                    }
                    else
                    {
                        mgStaffel.EinkaufRabattBisher += kz.SessionRabatt.RabattBisherKorrektur;
                    }

                    if ( mgStaffel.EinkaufRabattBisher < 0 )
                    {
                        mgStaffel.EinkaufRabattBisher = 0;
                    }
                }

                mgStaffel.UpdateValuesBasedOnBisher();
            }

            // For a position inside a Mischgruppe, the session rabatt is redistributed: the
            // position's share goes to its active KP row, and the remainder goes to the matching
            // MG row.
            var kpZeile = kz as KontraktPositionVM;
            if ( kpZeile != null && kpZeile.TeilVonMg != null )
            {
                decimal rabattGlobal = 0;
                int gesamtMenge = 0;
                KonditionStaffelPoco sessionRabattStaffelOhneBisherKorrektur = kpZeile.SessionRabattStaffel;
                // Applies only when the position's session rabatt comes from an MG condition.
                // Every row's SessionRabatt is then cleared before one row receives it again.
                if ( sessionRabattStaffelOhneBisherKorrektur.ZuMGKondition != null )
                {
                    foreach ( var m in staffeln )
                    {
                        m.SessionRabatt = null;
                    }

                    // Of the returned tuple, only the first element is used: the KP row active for
                    // the position's session quantity. .Value throws if SessionRabatt is null.
                    var (kpActiveStaffel, _, _) = kpZeile.Poco.GetActiveKpStaffelFor( sessionRabattStaffelOhneBisherKorrektur.SessionRabatt.Value.MengeBestellung );

                    // The row is found by reference equality of the Poco; Single throws if no row,
                    // or several, match.
                    StaffelDispVM kpActiveStaffelVm = staffeln.Single( x => x.Staffel.Poco == kpActiveStaffel );
                    kpActiveStaffelVm.SessionRabatt = sessionRabattStaffelOhneBisherKorrektur.SessionRabatt;
                    kpActiveStaffelVm.RealStaffelForKp = sessionRabattStaffelOhneBisherKorrektur;

                    rabattGlobal = sessionRabattStaffelOhneBisherKorrektur.SessionRabatt.Value.RabattGlobally;
                }

                // Taken from the position's session in every case, even when the rabatt did not
                // come from an MG condition.
                gesamtMenge = sessionRabattStaffelOhneBisherKorrektur.SessionRabatt.Value.MengeBestellung;

                KonditionStaffelPoco mgSessionStaffel = kpZeile.TeilVonMg.SessionRabattStaffel;
                int mgMenge = mgSessionStaffel.SessionRabatt.Value.MengeBestellung;
                // The Mischgruppe's global rabatt minus the position's share. Example: 30 − 12 =
                // 18. The results of SetRabatt and SetMengeBestellung are reassigned, so they are
                // used as return values.
                var mgSessionRabatt = mgSessionStaffel.SessionRabatt.Value.SetRabatt( mgSessionStaffel.SessionRabatt.Value.RabattGlobally - rabattGlobal );

                // Quantity and value are reduced the same way. Example: Mischgruppe quantity 20
                // minus the position's 5 gives 15.
                mgSessionRabatt = mgSessionRabatt.SetMengeBestellung( 
                    mgSessionRabatt.MengeBestellung - gesamtMenge,
                    mgSessionRabatt.WertBestellung - sessionRabattStaffelOhneBisherKorrektur.SessionRabatt.Value.WertBestellung );

                // Finds the MG display row, other than the position's own session-only row, whose
                // requirement equals the Mischgruppe's session row; Single throws otherwise.
                StaffelDispVM mgSessionStaffelVm = staffeln.Where( x => x.Staffel != kz.Staffeln.Single( y => y.OnlyForSession ))
                    .Single( x => x.Staffel.Poco.IsMgStaffel && x.Staffel.Poco.EqualsRequirement( mgSessionStaffel ) );
                mgSessionStaffelVm.SessionRabatt = mgSessionRabatt;

                // Receives the Mischgruppe's full session quantity, mgMenge, from before the
                // subtraction, not the reduced value.
                mgSessionStaffelVm.UpdateErreichtEinschreibung( mgMenge );
            }

            // For positions, MG rows come first, except the position's own session-only row, which
            // is sorted with the non-MG rows. Within each group, rows are ordered by Staffelwert,
            // then Staffelmenge.
            if ( kz is KontraktPositionVM )
            {
                return new ObservableCollection<StaffelDispVM>( staffeln
                    .OrderByDescending( s => s.Staffel.Poco.IsMgStaffel && 
                                             s.Staffel != kz.Staffeln.Single( y => y.OnlyForSession ) )
                    .ThenBy( s => s.Staffel.Poco.Staffelwert)
                    .ThenBy( s => s.Staffel.Poco.Staffelmenge ) );
            }

            return new ObservableCollection<StaffelDispVM>( staffeln.OrderByDescending( s => s.Staffel.Poco.IsMgStaffel )
                .ThenBy( s => s.Staffel.Poco.Staffelwert )
                .ThenBy( s => s.Staffel.Poco.Staffelmenge ) );
        }

        /// <summary>
        /// Gathers the distinct condition pocos of all rows, KP and MG alike, and from them derives
        /// the validity span, the GueltigBisWiderruf flag, IsAbrufer, IsAuftrag and Vorwort.
        /// </summary>
        private void UpdateKontraktZeilePeriode()
        {
            var kondition =
                KontraktZeile.Staffeln.SelectMany( s => new[] { s.ZuKPKondition?.Poco, s.ZuMGKondition?.Poco } )
                    .Where( x => x != null ).Distinct().ToList();

            var gueltigVon = DateTime.MaxValue;
            DateTime? gueltigBis = default( DateTime? );

            switch ( KontraktZeile.ZuKontrakt.Periode )
            {
                case KontraktPeriodeEnum.Sammelkontrakt:
                case KontraktPeriodeEnum.Auftrag:
                    // The span is the overlap of all conditions: latest GueltigVon and earliest
                    // GueltigBis. Bis auf Widerruf applies only if every condition has it.
                    GueltigBisWiderruf = kondition.All(s => s.GueltigBisWiderruf);
                    gueltigVon = kondition.Max( s => s.GueltigVon );
                    gueltigBis = kondition.Min( s => s.GueltigBis );

                    IsAbrufer = false;
                    IsAuftrag = KontraktZeile.ZuKontrakt.Poco.BerechnungTyp == KontraktBerechnungTyp.Sofortabrechnung;
                    Vorwort = "ab";
                    break;
                case KontraktPeriodeEnum.Einschreibung:

                    IsAbrufer = true;
                    IsAuftrag = false;

                    // With no conditions, ZeitRaumVon stays DateTime.MaxValue, ZeitRaumBis becomes
                    // null, and GueltigBisWiderruf keeps its previous value.
                    if ( kondition.Any() )
                    {
                        // Max over a nullable value ignores nulls, so the exception is thrown only
                        // when no condition has an EinschreiberVon.
                        var einschreiberVon = kondition.Max( s => s.EinschreiberVon );
                        if ( einschreiberVon == null )
                        {
                            throw new Exception( "Das von Datum muss immer gesetzt sein" );
                        }

                        gueltigVon = einschreiberVon.Value;
                        gueltigBis = kondition.Min( s => s.EinschreiberBis );
                        GueltigBisWiderruf = kondition.All( s => s.GueltigBisWiderruf );
                    }

                    Vorwort = "für";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            ZeitRaumVon = gueltigVon;
            ZeitRaumBis = gueltigBis;
        }

        /// <summary>
        /// Dialog mode takes the line and AktionenViewModel from the notification. Region mode
        /// follows RegionContext and keeps re-reading CurrentKontraktZeile. The line is assigned
        /// before _aktionenViewModel; the recompute it triggers does not use _aktionenViewModel.
        /// </summary>
        protected override void OnLoadContent( bool initialLoad )
        {
            KonditionenNotification notification = NotificationTyped;
            if ( notification != null )
            {
                KontraktZeile = notification.KontraktZeile;
                _aktionenViewModel = notification.AktionenViewModel;
                IsAlleAktionen = true;
            }
            else if ( RegionContext != null )
            {
                RegionContext.PropertyChanged += OnRegionContextOnPropertyChanged;
                KontraktZeile = RegionContext.CurrentKontraktZeile;
                _aktionenViewModel = RegionContext.AktionenViewModel;
            }

            if ( _aktionenViewModel != null )
            {
                // Subscribed so the row chosen by a double-click can be reselected after the
                // rebuild that follows a rabatt update.
                _aktionenViewModel.RegionContext.SessionViewModel.RabattUpdated += SessionViewModelOnRabattUpdated;
            }

            // CanExecute for the three navigation commands depends on PlanungInExplicitEditMode,
            // which each command is registered to observe.
            FilterMindestwertPositionenCommand = new AsyncDelegateCommand( FilterPositionenToMindestwertExec, CanFilterMindestwertPositionen )
                .ObservesProperty( () => AktionenViewModel.RegionContext.SessionViewModel.PlanungInExplicitEditMode );
            FilterMindestmengePositionenCommand = new AsyncDelegateCommand( FilterPositionenToMindestmengeExec, CanFilterMindestmengePositionen )
                .ObservesProperty( () => AktionenViewModel.RegionContext.SessionViewModel.PlanungInExplicitEditMode );
            ZuAktionCommand = new AsyncDelegateCommand( ZuAktionExec, CanZuAktion )
                .ObservesProperty( () => AktionenViewModel.RegionContext.SessionViewModel.PlanungInExplicitEditMode );
            ShowAktionsInfoCommand = new AsyncDelegateCommand( ShowAktionsInfoExec );
            BerechnenDoubleClickCommand = new DelegateCommand<StaffelDispVM>( OrderStaffelExec );
        }

        /// <summary>
        /// Removing the handlers and clearing the line detaches the line and Mischgruppe handlers,
        /// clears the selection and empties Staffeln through the setter chain.
        /// </summary>
        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();
            if ( RegionContext != null )
            {
                RegionContext.PropertyChanged -= OnRegionContextOnPropertyChanged;
            }

            if ( _aktionenViewModel != null )
            {
                _aktionenViewModel.RegionContext.SessionViewModel.RabattUpdated -= SessionViewModelOnRabattUpdated;
            }

            KontraktZeile = null;
        }

        /// <summary>
        /// Any RegionContext property change re-reads the current line; the setter ignores an
        /// unchanged value.
        /// </summary>
        private void OnRegionContextOnPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            KontraktZeile = RegionContext.CurrentKontraktZeile;
        }

        /// <summary>
        /// Reselects at most once per double-click; the remembered row is discarded afterwards.
        /// </summary>
        private void SessionViewModelOnRabattUpdated()
        {
            RestoreSelectedStaffel( _selectedStaffelOld );
            _selectedStaffelOld = null;
        }

        /// <summary>
        /// A null argument clears the selection. Otherwise the equivalent row is looked up in the
        /// rebuilt Staffeln; SingleOrDefault returns null if nothing matches and throws if several
        /// rows do.
        /// </summary>
        private void RestoreSelectedStaffel( StaffelDispVM staffelToSelect )
        {
            if ( staffelToSelect == null )
            {
                SelectedStaffel = null;
                return;
            }

            // Session-only rows have no distinguishing key, so they are matched by IsMgArtikel and
            // by reference to the same KP and MG conditions.
            if ( staffelToSelect.Staffel.OnlyForSession )
            {
                SelectedStaffel = Staffeln.SingleOrDefault( s => s.Staffel.OnlyForSession &&
                                                                 s.IsMgArtikel == staffelToSelect.IsMgArtikel &&
                                                                 s.Staffel.ZuKPKondition == staffelToSelect.Staffel.ZuKPKondition &&
                                                                 s.Staffel.ZuMGKondition == staffelToSelect.Staffel.ZuMGKondition );
                return;
            }

            // Ordinary rows are matched by EqualsKey on their Poco.
            SelectedStaffel = Staffeln.SingleOrDefault( s => s.Staffel.Poco.EqualsKey( staffelToSelect.Staffel.Poco ) );
        }

        private bool CanFilterMindestwertPositionen()
        {
            // When AktionenViewModel or RegionContext is missing, ?? true makes the result false,
            // so the command is disabled. The same rule applies to both methods below.
            return !(AktionenViewModel?.RegionContext?.SessionViewModel.PlanungInExplicitEditMode ?? true);
        }

        private bool CanFilterMindestmengePositionen()
        {
            return !(AktionenViewModel?.RegionContext?.SessionViewModel.PlanungInExplicitEditMode ?? true);
        }

        private bool CanZuAktion()
        {
            return !(AktionenViewModel?.RegionContext?.SessionViewModel.PlanungInExplicitEditMode ?? true);
        }

        /// <summary>
        /// Display wrapper for one KonditionStaffelVM. Its derived values are refreshed by
        /// UpdateValuesBasedOnSessionRabatt and UpdateValuesBasedOnBisher. The auto-properties
        /// raise no change notification; the parent replaces the whole Staffeln collection on each
        /// recompute.
        /// </summary>
        public class StaffelDispVM : BindableBase
        {
            public KonditionStaffelVM Staffel { get; }

            private RabattGeplant? _sessionRabatt;
            public RabattGeplant? SessionRabatt
            {
                get => _sessionRabatt;
                // SetProperty runs UpdateValuesBasedOnSessionRabatt only when the value actually
                // changes.
                set => SetProperty( ref _sessionRabatt, value, UpdateValuesBasedOnSessionRabatt );
            }

            public StaffelDispVM( KonditionStaffelVM staffel, RabattGeplant? sessionRabatt, IKontraktZeileVM kontraktZeile )
            {
                Staffel = staffel ?? throw new ArgumentNullException( nameof(staffel) );
                // Written to the field, bypassing SetProperty, with the derived values computed
                // explicitly on the next lines.
                _sessionRabatt = sessionRabatt;
                _kontraktZeile = kontraktZeile;

                UpdateValuesBasedOnSessionRabatt();
            }

            /// <summary>
            /// For eingeschrieben rows with a session rabatt, the purchases so far are projected
            /// over the whole EinschreiberVon–EinschreiberBis span. UpdateValuesBasedOnBisher
            /// always runs at the end.
            /// </summary>
            private void UpdateValuesBasedOnSessionRabatt()
            {
                PrognoseBisher = null;
                PrognoseSession = null;
                if ( Staffel.IsEingeschrieben && SessionRabatt != null )
                {
                    KonditionVM k = Staffel.MgThenKpKondition;

                    // Number of days in the span, counting both ends; .Value throws if either date
                    // is null.
                    int faktor = (k.EinschreiberBis.Value.Date - k.EinschreiberVon.Value.Date).Days + 1;
                    // The divisor is one on the first enrolment day, so it never reaches zero from
                    // today onward. If today lies before EinschreiberVon, the divisor is held at
                    // one, as on the first day.
                    int divisor = Math.Max( 1, (DateTime.Today - k.EinschreiberVon.Value.Date).Days + 1 );

                    // Integer division truncates. Example: span 30, 10 days elapsed, EinkaufMenge
                    // 20 gives 20 × 30 / 10 = 60; with a session quantity of 4, 24 × 30 / 10 = 72.
                    PrognoseBisher = k.EinkaufMenge * faktor / divisor;
                    PrognoseSession = (k.EinkaufMenge + SessionRabatt.Value.MengeBestellung) * faktor / divisor;

                    UpdateErreichtEinschreibung( SessionRabatt.Value.MengeBestellung );

                    // A projection of zero is turned into null.
                    if ( PrognoseSession == 0 )
                    {
                        PrognoseSession = null;
                    }

                    if ( PrognoseBisher == 0 )
                    {
                        PrognoseBisher = null;
                    }
                }

                UpdateValuesBasedOnBisher();
            }

            /// <summary>
            /// Checks the target both as reached now and as projected. The parent passes the
            /// Mischgruppe's full session quantity for the MG row.
            /// </summary>
            public void UpdateErreichtEinschreibung( int mengeBestellungBisher )
            {
                if ( Staffel.IsEingeschrieben )
                {
                    KonditionVM k = Staffel.KpThenMgKondition;

                    // Example: EinkaufMenge 20 plus 4 is 24, short of a Zielmenge of 25. A null
                    // Zielmenge makes the lifted comparison false.
                    AktuellErreichtEinschreibung = k.EinkaufMenge + mengeBestellungBisher >=
                                                   k.EinschreiberZielmenge;

                    int faktor = (k.EinschreiberBis.Value.Date - k.EinschreiberVon.Value.Date).Days + 1;
                    int divisor = Math.Max( 1, (DateTime.Today - k.EinschreiberVon.Value.Date).Days + 1 );

                    // Same truncating projection as above. With span 30 and 10 days elapsed, 24
                    // projects to 72, which meets a target of 25.
                    int prognoseAktuell = (k.EinkaufMenge + mengeBestellungBisher) * faktor / divisor;
                    PrognoseErreichtEinschreibung =
                        prognoseAktuell >= Staffel.MgThenKpKondition.EinschreiberZielmenge;
                }
            }

            /// <summary>
            /// Non-session rows are always shown. Session-only rows are shown only if some past or
            /// session activity or a Zielmenge exists. Mindestmenge dummy rows are always shown.
            /// </summary>
            public void UpdateValuesBasedOnBisher()
            {
                DisplayStaffel =
                    !(Staffel.OnlyForSession &&
                      !(EinkaufMengeBisher > 0) &&
                      !(EinkaufWertBisher > 0) &&
                      EinkaufRabattBisher == 0 &&
                      !(SessionRabatt?.MengeBestellung > 0) &&
                      !(SessionRabatt?.RabattGlobally > 0) &&
                      !(Staffel.KpThenMgKondition.EinschreiberZielmenge > 0)) ||
                    Staffel.Poco.IsMindestmengeDummyStaffel;
            }

            /// <summary>
            /// Used only by RabattAnzeigeTooltip to tell a Mischgruppe line apart.
            /// </summary>
            private readonly IKontraktZeileVM _kontraktZeile;

            /// <summary>
            /// Natural rabatt shows the amount plus the piece count, positive or negative amounts
            /// are shown signed, and a zero rabatt with an ordered quantity shows "+" followed by
            /// the zero amount.
            /// </summary>
            public string RabattAnzeige
            {
                get
                {
                    if ( SessionRabatt == null )
                    {
                        return "";
                    }
    
                    if ( SessionRabatt.Value.RabattNaturalDraufgabe > 0 )
                    {
                        return $"+{SessionRabatt.Value.RabattGlobally:N2} ({SessionRabatt.Value.RabattNaturalDraufgabeGlobally} Stk)";
                    }
                    if ( SessionRabatt.Value.RabattGlobally > 0 )
                    {
                        return $"+{SessionRabatt.Value.RabattGlobally:N2}";
                    }
                    if ( SessionRabatt.Value.RabattGlobally < 0 )
                    {
                        return $"{SessionRabatt.Value.RabattGlobally:N2}";
                    }
                    if ( SessionRabatt.Value.MengeBestellung != 0 )
                    {
                        return $"+{SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    return "";
                }
            }

            /// <summary>
            /// True when there is no session rabatt or the global rabatt is not positive.
            /// </summary>
            public bool RabattAnzeigeRot
            {
                get
                {
                    if ( SessionRabatt == null )
                    {
                        return true;
                    }

                    return SessionRabatt.Value.RabattGlobally <= 0;
                }
            }

            /// <summary>
            /// Checks run in order: negative, zero, Mischgruppe line, MG-only row, redistributed KP
            /// row, and then the rabatt kinds FaktorRabatt, Naturalrabatt, PreisZuschuss and
            /// FixPreis. The first match wins.
            /// </summary>
            public string RabattAnzeigeTooltip
            {
                get
                {
                    if ( SessionRabatt == null )
                    {
                        return "";
                    }

                    if ( SessionRabatt.Value.RabattGlobally < 0 )
                    {
                        return "Entfällt durch bessere Aktion. Siehe 'Andere Aktionen'";
                    }

                    if ( SessionRabatt.Value.RabattGlobally == 0 )
                    {
                        // A zero global rabatt with a zero Kontrakt rabatt means nothing is
                        // reached yet. A non-zero Kontrakt rabatt means another Aktion gives a
                        // better one.
                        if ( SessionRabatt.Value.RabattForKontrakt == 0 )
                        {
                            return "Derzeit wird noch kein Rabatt in dieser Aktion erreicht.";
                        }

                        return
                            "Es wird ein besserer Rabatt für diesen Artikel in einer anderen Aktion erzielt.\nSiehe 'Andere Aktionen'";
                    }

                    if ( _kontraktZeile is MischgruppeVM )
                    {
                        return $"Rabatt für alle Artikel in dieser Mischgruppe: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    if ( Staffel.ZuMGKondition != null && Staffel.ZuKPKondition == null )
                    {
                        return $"Rabatt für andere Artikel in dieser Mischgruppe: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    // Set only by the parent's redistribution for a position inside a Mischgruppe;
                    // the percentage shown comes from the Mischgruppe row.
                    if ( RealStaffelForKp != null )
                    {
                        return $"{RealStaffelForKp.FaktorRabatt:P2} Mischgruppenrabatt für diesen Artikel in dieser Aktion: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    if ( Staffel.FaktorRabatt != null )
                    {
                        return $"{Staffel.FaktorRabatt:P2} Rabatt für diesen Artikel in dieser Aktion: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    if ( Staffel.NaturalrabattMenge != null )
                    {
                        return $"{SessionRabatt.Value.RabattNaturalDraufgabeGlobally} Stück Naturalrabatt für diesen Artikel in dieser Aktion: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    // FindResource throws if "MoneyFormat" is missing. The TryFindResource calls
                    // further down return null instead, and a null format uses the default
                    // formatting.
                    string formatString = Application.Current.FindResource( "MoneyFormat" ) as string;

                    if ( Staffel.PreisZuschuss != null )
                    {
                        string betrag = Staffel.PreisZuschuss.Value.ToString( formatString );
                        return $"Rabatt aus {betrag} Zuschuss für diesen Artikel in dieser Aktion: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    if ( Staffel.FixPreis != null )
                    {
                        string betrag = Staffel.FixPreis.Value.ToString( formatString );
                        return $"Rabatt aus {betrag} Sonderpreis für diesen Artikel in dieser Aktion: {SessionRabatt.Value.RabattGlobally:N2}";
                    }

                    return this.RabattAnzeige;
                }
            }

            /// <summary>
            /// An ordered quantity is preferred. The value is shown only when there is no quantity,
            /// or when the row is not quantity-based.
            /// </summary>
            public string EinkaufZusaetzlichAnzeige
            {
                get
                {
                    if ( SessionRabatt == null )
                    {
                        return "";
                    }

                    if ( SessionRabatt.Value.MengeBestellung != 0 )
                    {
                        if ( Staffel.Staffelmenge != null || Staffel.Poco.IsMindestmengeDummyStaffel )
                        {
                            return $"+ {SessionRabatt.Value.MengeBestellung.ToString( Application.Current.TryFindResource( "QuantityFormatStk" ) as string )}";
                        }
                    }

                    if ( SessionRabatt.Value.WertBestellung != 0 )
                    {
                        if ( Staffel.Staffelwert != null )
                        {
                            return $"+{SessionRabatt.Value.WertBestellung.ToString( Application.Current.TryFindResource( "MoneyFormat" ) as string )}";
                        }
                    }

                    return "";
                }
            }

            /// <summary>
            /// True whenever a session rabatt is attached. After the parent's redistribution, that
            /// applies only to the rows given one again.
            /// </summary>
            public bool IsActiveRabattStaffel => SessionRabatt != null;

            public bool DisplayStaffel { get; set; }

            public bool DisplayStaffelAndEingeschrieben => DisplayStaffel && Staffel.IsEingeschrieben;

            public bool IsNaturalrabatt => Staffel.NaturalrabattMenge != null;

            /// <summary>
            /// Projections are null when the row is not eingeschrieben, has no session rabatt, or
            /// the projection is zero.
            /// </summary>
            public int? PrognoseSession { get; set; }

            public int? PrognoseBisher { get; set; }

            public bool PrognoseErreichtEinschreibung { get; set; }

            public bool AktuellErreichtEinschreibung { get; set; }

            /// <summary>
            /// The three "bisher" values are set by the parent's BuildStaffelnFor; they are null
            /// for Sofortabrechnung (KP row) or Auftrag (MG row).
            /// </summary>
            public decimal? EinkaufWertBisher { get; set; }

            public int? EinkaufMengeBisher { get; set; }

            public decimal? EinkaufRabattBisher { get; set; }

            /// <summary>
            /// The parent sets this true for a position's own session-only rows and rows without an
            /// MG condition. Bezeichnung maps true to "Artikel".
            /// </summary>
            public bool IsMgArtikel { get; set; }

            public KonditionStaffelPoco RealStaffelForKp { get; set; }

            public string Bezeichnung => IsMgArtikel ? "Artikel" : "Mischgruppe";

            public bool IsMindestmengeDummyStaffel => Staffel.Poco.IsMindestmengeDummyStaffel;
        }
    }
}
