/*
 * Drives the session-closing dialog. On load it reads the contracts, totals and session from the
 * typed notification, counts released and warned contract positions per period group, and builds
 * the warning and purchase-summary texts the view binds to. Each command writes an
 * AfterCloseAction, and for some commands extra flags, into that same notification and then closes
 * the view, so the opener reads the notification after closing to decide what happens next.
 * Closing by the window button or Escape resets the action to None. The settings service supplies
 * the day threshold for the Abrufer end warning.
 */
using QUAVABEX.UI.Base.Commands;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JALRINIX.Client.Modules.Aktionen
{
    internal class SessionAbschlussViewModel : WindowViewModel<SessionAbschlussNotification, IWindowViewModel>
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Read on each load to get the day threshold used by the Abrufer end check and its
        /// message.
        /// </summary>
        private readonly IEinstellungenService _einstellungenService;


        /// <summary>
        /// Backing fields for the bound properties below; OnLoadContent recomputes all of them, so
        /// these initial values only show before the first load.
        /// </summary>
        private int _sammelFreigegeben = 0;
        private int _sammelMitWarnung = 0;
        private bool _sammelHatWarnungen = false;
        private int _auftragFreigegeben = 0;
        private int _auftragMitWarnung = 0;
        private bool _auftragHatWarnungen = false;
        private int _abruferFreigegeben = 0;
        private int _abruferNichtFreigegeben = 0;
        private int _abruferMitWarnung = 0;
        private bool _abruferHatWarnungen = false;
        private bool _auftragMinWarnung = false;
        private bool _abruferEndeWarnung = false;
        private string _auftragWarnungText;
        private string _kaufuebersichtText;
        private string _abruferWarnungText;
        private bool _warnungenVorhanden;
        /// <summary>
        /// Each command below ends by closing the view; the value it leaves in
        /// NotificationTyped.DoAfterCloseAction is what the opener acts on.
        /// </summary>
        public ICommand WarnungSammelCommand { get; }

        public ICommand WarnungAuftragCommand { get; }

        public ICommand WarnungAbruferCommand { get; }

        public ICommand WarnungCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand ConfirmCommand { get; }

        public ICommand AbruferEndeCommand { get; }

        public ICommand KaufuebersichtCommand { get; }

        /// <summary>
        /// Wires each command to a private handler; the handlers differ only in which after-close
        /// action and flags they write before closing.
        /// </summary>
        public SessionAbschlussViewModel(ILogger logger, IEinstellungenService einstellungenService)
        {
            _logger = logger;
            _einstellungenService = einstellungenService;
            WarnungSammelCommand = new AsyncDelegateCommand(CloseAndFilterSammelWarningTab);
            WarnungAuftragCommand = new AsyncDelegateCommand(CloseAndFilterAuftragWarningTab);
            WarnungAbruferCommand = new AsyncDelegateCommand(CloseAndFilterAbruferWarningTab);
            WarnungCommand = new AsyncDelegateCommand(CloseAndFilterNextWarningTab);
            CancelCommand = new AsyncDelegateCommand(CloseOnly);
            ConfirmCommand = new AsyncDelegateCommand(CloseAndFinishSession);
            AbruferEndeCommand = new AsyncDelegateCommand(CloseAndShowAbruferEnde);
            KaufuebersichtCommand = new AsyncDelegateCommand(CloseAndFilterFreigegebenTab);
        }

        public int SammelFreigegeben
        {
            get => _sammelFreigegeben;
            set
            {
                SetProperty(ref _sammelFreigegeben, value);
            }
        }

        public int SammelMitWarnung
        {
            get => _sammelMitWarnung;
            set
            {
                SetProperty(ref _sammelMitWarnung, value);
            }
        }

        public bool SammelHatWarnungen
        {
            get => _sammelHatWarnungen;
            set
            {
                SetProperty(ref _sammelHatWarnungen, value);
            }
        }

        public int AuftragFreigegeben
        {
            get => _auftragFreigegeben;
            set
            {
                SetProperty(ref _auftragFreigegeben, value);
            }
        }

        public int AuftragMitWarnung
        {
            get => _auftragMitWarnung;
            set
            {
                SetProperty(ref _auftragMitWarnung, value);
            }
        }

        public bool AuftragHatWarnungen
        {
            get => _auftragHatWarnungen;
            set
            {
                SetProperty(ref _auftragHatWarnungen, value);
            }
        }

        public int AbruferFreigegeben
        {
            get => _abruferFreigegeben;
            set
            {
                SetProperty(ref _abruferFreigegeben, value);
            }
        }

        /// <summary>
        /// Counts Einschreibung positions that are not released; together with AbruferFreigegeben
        /// it covers every position in that list.
        /// </summary>
        public int AbruferNichtFreigegeben
        {
            get => _abruferNichtFreigegeben;
            set
            {
                SetProperty(ref _abruferNichtFreigegeben, value);
            }
        }

        public int AbruferMitWarnung
        {
            get => _abruferMitWarnung;
            set
            {
                SetProperty(ref _abruferMitWarnung, value);
            }
        }

        public bool AbruferHatWarnungen
        {
            get => _abruferHatWarnungen;
            set
            {
                SetProperty(ref _abruferHatWarnungen, value);
            }
        }

        /// <summary>
        /// True when a warned Auftrag position lacks its minimum value or minimum quantity; it also
        /// makes the generic warning command jump straight to the Auftrag tab.
        /// </summary>
        public bool AuftragMinWarnung
        {
            get => _auftragMinWarnung;
            set
            {
                SetProperty(ref _auftragMinWarnung, value);
            }
        }

        /// <summary>
        /// Set from GetAbruferEndeWarnung: an Abrufer target is not yet met and ends within the
        /// configured number of days.
        /// </summary>
        public bool AbruferEndeWarnung
        {
            get => _abruferEndeWarnung;
            set
            {
                SetProperty(ref _abruferEndeWarnung, value);
            }
        }

        public string AuftragWarnungText
        {
            get => _auftragWarnungText;
            set
            {
                SetProperty(ref _auftragWarnungText, value);
            }
        }

        public string KaufuebersichtText
        {
            get => _kaufuebersichtText;
            set
            {
                SetProperty(ref _kaufuebersichtText, value);
            }
        }

        public string AbruferWarnungText
        {
            get => _abruferWarnungText;
            set
            {
                SetProperty(ref _abruferWarnungText, value);
            }
        }

        /// <summary>
        /// True if any of the three groups has at least one warned position.
        /// </summary>
        public bool WarnungenVorhanden
        {
            get => _warnungenVorhanden;
            set
            {
                SetProperty(ref _warnungenVorhanden, value);
            }
        }

        /// <summary>
        /// Window close and Escape discard any action a command may have set, so the opener does
        /// nothing; other reasons keep the action the command wrote.
        /// </summary>
        protected override Task<bool> OnCloseContent(CloseContentReason reason)
        {
            if (reason == CloseContentReason.WindowClosed || reason == CloseContentReason.EscapePressed)
            {
                NotificationTyped.DoAfterCloseAction = AfterCloseAction.None;
            }
            return base.OnCloseContent(reason);
        }

        /// <summary>
        /// Recomputes every bound value from the notification each time content loads;
        /// NotificationTyped and its Kontrakte must be set beforehand, because Kontrakte is
        /// enumerated directly.
        /// </summary>
        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);
            var kontrakte = NotificationTyped.Kontrakte;
            // Positions are split by contract period: Mengenrahmen feeds the Sammel counts,
            // Einschreibung the Abrufer counts and Auftrag the Auftrag counts; contracts with any
            // other period are not counted.
            var mengenKontraktPositionen = kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Mengenrahmen).SelectMany(k => k.KontraktPositionen).ToList();
            var abrufKontraktPositionen = kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Einschreibung).SelectMany(k => k.KontraktPositionen).ToList();
            var auftragKontraktPositionen = kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Auftrag).SelectMany(k => k.KontraktPositionen).ToList();
            // Released and warned counts are independent, so one position can be in both: 4
            // positions with 3 released and 2 warned give 3 and 2.
            SammelFreigegeben = mengenKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben).Count() ?? 0;
            SammelMitWarnung = mengenKontraktPositionen?.Where(kp => kp.Status.HatWarnung).Count() ?? 0;
            SammelHatWarnungen = SammelMitWarnung > 0;
            AuftragFreigegeben = auftragKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben).Count() ?? 0;
            AuftragMitWarnung = auftragKontraktPositionen?.Where(kp => kp.Status.HatWarnung).Count() ?? 0;
            AuftragHatWarnungen = AuftragMitWarnung > 0;
            AbruferFreigegeben = abrufKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben).Count() ?? 0;
            AbruferNichtFreigegeben = abrufKontraktPositionen?.Where(kp => !kp.Status.IstFreigegeben).Count() ?? 0;
            AbruferMitWarnung = abrufKontraktPositionen?.Where(kp => kp.Status.HatWarnung).Count() ?? 0;
            AbruferHatWarnungen = AbruferMitWarnung > 0;
            WarnungenVorhanden = SammelHatWarnungen || AuftragHatWarnungen || AbruferHatWarnungen;
            // Only warned positions count here, and either missing-minimum flag on their
            // SessionRabatt.Warning is enough; the two results also pick which text
            // GetAuftragWarnungText returns.
            var auftragMinWertWarnung = auftragKontraktPositionen.Any(kp => kp.Status.HatWarnung && kp.SessionRabatt.Warning.HasFlag(AktionWarning.MindestwertNichtVerfuegbar));
            var auftragMinMengeWarnung = auftragKontraktPositionen.Any(kp => kp.Status.HatWarnung && kp.SessionRabatt.Warning.HasFlag(AktionWarning.MindestmengeNichtVerfuegbar));
            AuftragMinWarnung = auftragMinWertWarnung || auftragMinMengeWarnung;
            AuftragWarnungText = GetAuftragWarnungText(auftragMinWertWarnung, auftragMinMengeWarnung);
            var einstellungen = _einstellungenService.GetEinstellungen();
            AbruferEndeWarnung = GetAbruferEndeWarnung(kontrakte, einstellungen);
            AbruferWarnungText = GetAbruferWarnungText(AbruferEndeWarnung, einstellungen);
            // Collects released positions from all three groups for the package total in the
            // purchase summary.
            var freigegebene = new List<KontraktPositionVM>();
            freigegebene.AddRange(mengenKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben));
            freigegebene.AddRange(auftragKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben));
            freigegebene.AddRange(abrufKontraktPositionen?.Where(kp => kp.Status.IstFreigegeben));
            // Packages are counted once per PZN, using the largest MengeBestellungCurrent among
            // its released positions rather than their sum: PZN A with 5 and 3 plus PZN B with 2
            // gives 5 + 2 = 7.
            var packungen = freigegebene.GroupBy(kp => kp.PZN, (pzn, menge) => new { pzn, Menge = menge.Max(x => x.MengeBestellungCurrent) }).Sum(x => x.Menge);
            // Missing totals on the notification become 0 through GetValueOrDefault, so the
            // summary still formats.
            KaufuebersichtText = GetKaufuebersichtText(packungen, NotificationTyped.GesamtWarenwert.GetValueOrDefault(), NotificationTyped.GesamtRabattWertBestellung.GetValueOrDefault(), NotificationTyped.GesamtRabattZusaetzlichFaktor.GetValueOrDefault());
        }

        /// <summary>
        /// Returns true at the first Einschreibung contract with a unit still below its target
        /// quantity whose end date lies at most AktionenAbruferWarnungTage days after the session
        /// start. The unit is each mix group when the contract computes targets per
        /// P_Kontrakt_Position, otherwise each contract position.
        /// </summary>
        private bool GetAbruferEndeWarnung(IImmutableList<KontraktVM> kontrakte, EinstellungenPoco einstellungen)
        {
            foreach (var k in kontrakte.Where(k => k.Periode == KontraktPeriodeEnum.Einschreibung))
            {
                if (k.AbruferZielmengenBerechnung == AbruferZielmengenBerechnungEnum.P_Kontrakt_Position)
                {
                    // Check, ob KontraktMischgruppe mindestens bis X Tage nach Session beendet
                    foreach (var m in k.Mischgruppen)
                    {
                        // Mix group quantity is the group's session order quantity plus what its
                        // positions have already bought.
                        var menge = m.SessionRabatt.MengeBestellung + m.Positionen.Sum(p => p.CurrentKondition.EinkaufMenge);
                        // A missing EinschreiberBis becomes DateTime.MaxValue, which gives a huge
                        // day span, so that group never triggers. TimeSpan.Days drops the partial
                        // day: an end 9 days 20 hours after the start counts as 9, so with a
                        // threshold of 10 and a quantity below target this returns true. An end
                        // before the session start gives a negative span and also triggers.
                        if (menge < m.CurrentKondition.EinschreiberZielmenge && ((m.CurrentKondition.EinschreiberBis ?? DateTime.MaxValue) - NotificationTyped.Session.Start).Days <= einstellungen.AktionenAbruferWarnungTage)
                        {
                            return true;
                        }
                    }
                }
                // This condition is the exact opposite of the one above, so each contract goes
                // through exactly one of the two loops.
                if (k.AbruferZielmengenBerechnung != AbruferZielmengenBerechnungEnum.P_Kontrakt_Position)
                {
                    // Check, ob KontraktPosition mindestens bis X Tage nach Session beendet
                    foreach (var p in k.KontraktPositionen)
                    {
                        // Same test per position: session order quantity plus already bought
                        // quantity, checked against the position's own target and end date.
                        var menge = p.SessionRabatt.MengeBestellung + p.CurrentKondition.EinkaufMenge;
                        if (menge < p.CurrentKondition.EinschreiberZielmenge && ((p.CurrentKondition.EinschreiberBis ?? DateTime.MaxValue) - NotificationTyped.Session.Start).Days <= einstellungen.AktionenAbruferWarnungTage)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the combined, value-only or quantity-only message; with neither flag set the text
        /// is empty.
        /// </summary>
        private string GetAuftragWarnungText(bool auftragMinWertWarnung, bool auftragMinMengeWarnung)
        {
            if (auftragMinWertWarnung && auftragMinMengeWarnung)
            {
                return $"Der Abschluss ist nicht möglich, da die Auftragsrabatte freigegebene Positionen beinhalten, für welche der Mindestbestellwert ihrer Aktion oder deren Mindestbestellmenge nicht erreicht wurde.";
            }
            if (auftragMinWertWarnung)
            {
                return $"Der Abschluss ist nicht möglich, da die Auftragsrabatte freigegebene Positionen beinhalten, für welche der Mindestbestellwert ihrer Aktion nicht erreicht wurde.";
            }
            if (auftragMinMengeWarnung)
            {
                return $"Der Abschluss ist nicht möglich, da die Auftragsrabatte freigegebene Positionen beinhalten, deren Mindestbestellmenge nicht erreicht wurde.";
            }
            return "";
        }

        /// <summary>
        /// The package count uses group separators and no decimals, and money uses two decimals.
        /// The factor uses the percent format with one decimal, which multiplies by 100, so 0.125
        /// shows as 12.5 percent. Separators and symbols follow the current culture.
        /// </summary>
        private string GetKaufuebersichtText(int packungen, decimal gesWert, decimal gesRabatt, decimal gesProz)
        {
            return $"Mit einem Einkauf von {packungen:#,##0} Packungen zu einem Gesamtwert von EUR {gesWert:#,0.00} erzielen Sie einen Gesamtrabatt von EUR {gesRabatt:#,0.00} ({gesProz:P1}).";
        }

        /// <summary>
        /// Called with AbruferEndeWarnung; when that is true it puts the configured day count into
        /// the message, otherwise it returns an empty string.
        /// </summary>
        private string GetAbruferWarnungText(bool abruferMitWarnung, EinstellungenPoco einstellungen)
        {
            if (abruferMitWarnung)
            {
                return $"Mindestens ein Abrufer endet in weniger als {einstellungen.AktionenAbruferWarnungTage} Tagen.";
            }
            return "";
        }

        /// <summary>
        /// The action must be written before CloseView, because the opener reads the notification
        /// after the dialog closes.
        /// </summary>
        private Task CloseAndFilterSammelWarningTab()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.FilterSammelrabattWarnung;
            return CloseView();
        }

        private Task CloseAndFilterAuftragWarningTab()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.FilterAuftragsWarnung;
            return CloseView();
        }

        private Task CloseAndFilterAbruferWarningTab()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.FilterAbruferWarnung;
            return CloseView();
        }

        /// <summary>
        /// An Auftrag minimum warning takes priority and sends the user to the Auftrag tab.
        /// Otherwise the per-group warning flags are copied so the opener can pick the next tab
        /// that has warnings.
        /// </summary>
        private Task CloseAndFilterNextWarningTab()
        {
            if (AuftragMinWarnung)
            {
                return CloseAndFilterAuftragWarningTab();
            }
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.FilterNextWarnung;
            NotificationTyped.SammelHatWarnungen = SammelHatWarnungen;
            NotificationTyped.AuftragHatWarnungen = AuftragHatWarnungen;
            NotificationTyped.AbruferHatWarnungen = AbruferHatWarnungen;
            return CloseView();
        }

        /// <summary>
        /// CancelClicked goes on to OnCloseContent, which leaves the None set here unchanged.
        /// </summary>
        private Task CloseOnly()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.None;
            return CloseView(CloseContentReason.CancelClicked);
        }

        /// <summary>
        /// CloseClicked is not one of the reasons OnCloseContent resets, so CloseSession reaches
        /// the opener.
        /// </summary>
        private Task CloseAndFinishSession()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.CloseSession;
            return CloseView(CloseContentReason.CloseClicked);
        }

        private Task CloseAndShowAbruferEnde()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.ZeigeAbruferEnde;
            return CloseView();
        }

        /// <summary>
        /// Copies whether each group has at least one released position, for the opener's released
        /// filter.
        /// </summary>
        private Task CloseAndFilterFreigegebenTab()
        {
            NotificationTyped.DoAfterCloseAction = AfterCloseAction.FilterFreigegeben;
            NotificationTyped.SammelFreigegeben = SammelFreigegeben > 0;
            NotificationTyped.AuftragFreigegeben = AuftragFreigegeben > 0;
            NotificationTyped.AbruferFreigegeben = AbruferFreigegeben > 0;
            return CloseView();
        }
    }
}
