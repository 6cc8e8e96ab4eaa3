/*
 * Wraps a RueckrufPoco as a bindable view model. Each property reads and writes the Poco directly,
 * refreshes derived fields through UpdateCalcedFields and then raises change notification. The
 * completing user and the charges are held as their own view models, and the charge collection is
 * mirrored back into Poco.Chargen. A RueckrufStatus struct holds stock and ERP flags set in the
 * constructor, plus activity and completion flags recomputed in UpdateCalcedFields_ManualPost, and
 * turns them into a warning level and a status text. UpdateCalcedFields_ManualPost also builds the
 * lowercase search text and copies it onto every charge, so a charge row matches a search by its
 * recall's data.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// "View Model" für Rückrüfe
    /// Wir legen solche Typen gern getrennt von der View an, damit wir hier noch die Möglichkeit haben, VMs auch für nicht-UI zwecke zu nutzen – z.b. in unseren Unit-Test.
    /// </summary>
    public class RueckrufVM : BackedViewModel<RueckrufPoco>, IIdentifyVM
    {
        private UserVM _ErledigtDurch;
        private ObservableCollection<RueckrufChargeVM> _Chargen;
        private string _waWiQueryMessage;
        private string _suchtext;

        // Warte die Karenzzeit ab bevor wir Schlüsse auf die Lagerstandsveränderung basierend auf Wawi-Events ziehen.
        private static readonly TimeSpan _karenzzeit = TimeSpan.FromDays(365);

        /// <summary>
        /// Starts from an empty Poco, so every Poco-backed property begins at its default value and
        /// Chargen follows whatever the new Poco holds.
        /// </summary>
        public RueckrufVM() : this(new RueckrufPoco())
        {
        }

        public RueckrufVM(RueckrufPoco poco) : base(poco)
        {
            // Written to the field rather than through the private setter, so the Poco is not
            // written back and no notification is raised during construction.
            _ErledigtDurch = Poco.ErledigtDurch != null ? new UserVM(Poco.ErledigtDurch) : null;
            // Goes through the Chargen setter, whose callback hooks the collection and copies the
            // charge Pocos back into Poco.Chargen; a null Poco.Chargen leaves Chargen null.
            Chargen = Poco.Chargen != null ? new ObservableCollection<RueckrufChargeVM>(Poco.Chargen.Select(x => new RueckrufChargeVM(x))) : null;

            UpdateCalcedFields();

            // Lagerstand is nullable, and null > 0 is false, so an unknown stock counts the same
            // as no stock.
            _status._hasLagerstand = poco.Lagerstand > 0;
            // A null LetzteBewegung gives false, and a null DatumVon makes any movement count;
            // otherwise the movement must fall within the 365-day window before DatumVon, so a
            // movement 100 days before DatumVon counts and one 400 days before does not.
            _status._hasLagerstandChanged = poco.LetzteBewegung != null
                                        ? (poco.DatumVon != null ? poco.LetzteBewegung > poco.DatumVon - _karenzzeit : true)
                                        : false;
            // These four stock and ERP flags are set only here in this class, so later changes to
            // Lagerstand, LetzteBewegung, WaWiQueryTime or Chargen don't refresh them; only
            // IsActive and IsErledigt are recomputed in UpdateCalcedFields_ManualPost.
            _status._hasNoWawiData = poco.WaWiQueryTime == null;
            // True as soon as one charge has positive stock or any recorded movement; a null
            // charge list gives false.
            _status._chargeExistedInERP = poco.Chargen?.Any(c => c.Lagerstand > 0 || c.LetzteBewegung != null) ?? false;

            // Subscribes to its own notifications so that computed properties depending on a
            // single stored value are announced too.
            this.PropertyChanged += RueckrufVM_PropertyChanged;
        }

        public Int32 Id
        {
            get { return Poco.Id; }
            set
            {
                // Every Poco-backed setter in this class follows this pattern. An unchanged value
                // does nothing, and a changed value is written to the Poco and the derived fields
                // are recomputed before the notification is raised, so listeners already see the
                // new Suchtext and status.
                if (!EqualityComparer<Int32>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public String Zulassungsnummer
        {
            get { return Poco.Zulassungsnummer; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.Zulassungsnummer, value))
                {
                    Poco.Zulassungsnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Zulassungsnummer));
                }
            }
        }

        public Int32? PZN
        {
            get { return Poco.PZN; }
            set
            {
                if (!EqualityComparer<Int32?>.Default.Equals(Poco.PZN, value))
                {
                    Poco.PZN = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(PZN));
                }
            }
        }

        public DateTime? DatumVon
        {
            get { return Poco.DatumVon; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.DatumVon, value))
                {
                    Poco.DatumVon = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(DatumVon));
                }
            }
        }

        public DateTime? DatumBis
        {
            get { return Poco.DatumBis; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.DatumBis, value))
                {
                    Poco.DatumBis = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(DatumBis));
                }
            }
        }

        public String HerstellerCode
        {
            get { return Poco.HerstellerCode; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.HerstellerCode, value))
                {
                    Poco.HerstellerCode = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(HerstellerCode));
                }
            }
        }

        public String HerstellerBezeichnung
        {
            get { return Poco.HerstellerBezeichnung; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.HerstellerBezeichnung, value))
                {
                    Poco.HerstellerBezeichnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(HerstellerBezeichnung));
                }
            }
        }

        public String Artikel
        {
            get { return Poco.Artikel; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.Artikel, value))
                {
                    Poco.Artikel = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Artikel));
                }
            }
        }

        public RueckrufTyp Typ
        {
            get { return Poco.Typ; }
            set
            {
                if (!EqualityComparer<RueckrufTyp>.Default.Equals(Poco.Typ, value))
                {
                    Poco.Typ = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Typ));
                }
            }
        }

        public String Grund
        {
            get { return Poco.Grund; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.Grund, value))
                {
                    Poco.Grund = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Grund));
                }
            }
        }

        public Int32 Retourenmenge
        {
            get { return Poco.Retourenmenge; }
            set
            {
                if (!EqualityComparer<Int32>.Default.Equals(Poco.Retourenmenge, value))
                {
                    Poco.Retourenmenge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Retourenmenge));
                }
            }
        }

        public String RetoureAnLieferant
        {
            get { return Poco.RetoureAnLieferant; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.RetoureAnLieferant, value))
                {
                    Poco.RetoureAnLieferant = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(RetoureAnLieferant));
                }
            }
        }

        public UserVM ErledigtDurch
        {
            get { return _ErledigtDurch; }
            private set
            {
                // The callback stores only the wrapped UserVM's Poco, so a null user clears
                // Poco.ErledigtDurch as well.
                SetProperty(ref _ErledigtDurch, value, () =>
                {
                    Poco.ErledigtDurch = _ErledigtDurch?.Poco;
                    UpdateCalcedFields();
                }, nameof(ErledigtDurch));
            }
        }

        public DateTime? ErledigtAm
        {
            get { return Poco.ErledigtAm; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.ErledigtAm, value))
                {
                    Poco.ErledigtAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ErledigtAm));
                }
            }
        }

        public String Bemerkung
        {
            get { return Poco.Bemerkung; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.Bemerkung, value))
                {
                    Poco.Bemerkung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Bemerkung));
                }
            }
        }

        public DateTime? LetzterBezug
        {
            get { return Poco.LetzterBezug; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.LetzterBezug, value))
                {
                    Poco.LetzterBezug = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LetzterBezug));
                }
            }
        }

        public DateTime? LetzteBewegung
        {
            get { return Poco.LetzteBewegung; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.LetzteBewegung, value))
                {
                    Poco.LetzteBewegung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LetzteBewegung));
                }
            }
        }

        public String LetzterLieferant
        {
            get { return Poco.LetzterLieferant; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.LetzterLieferant, value))
                {
                    Poco.LetzterLieferant = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LetzterLieferant));
                }
            }
        }

        public Int32? Lagerstand
        {
            get { return Poco.Lagerstand; }
            set
            {
                if (!EqualityComparer<Int32?>.Default.Equals(Poco.Lagerstand, value))
                {
                    Poco.Lagerstand = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Lagerstand));
                }
            }
        }

        public Int32 EigeneDokumente
        {
            get { return Poco.EigeneDokumente; }
            set
            {
                if (!EqualityComparer<Int32>.Default.Equals(Poco.EigeneDokumente, value))
                {
                    Poco.EigeneDokumente = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EigeneDokumente));
                }
            }
        }

        public ObservableCollection<RueckrufChargeVM> Chargen
        {
            get { return _Chargen; }
            private set
            {
                // Kept before SetProperty replaces the field, so the callback can still reach the
                // previous collection.
                var oldObservable = _Chargen;
                SetProperty(ref _Chargen, value, () =>
                {
                    // AddRange reads from the view models in _Chargen, not from Poco.Chargen, so
                    // clearing the Poco list first loses no charges; each add, remove or reset
                    // then rebuilds the whole Poco list in the collection's order.
                    NotifyCollectionChangedEventHandler handler = (sender, args) =>
                    {
                        Poco.Chargen.Clear();
                        Poco.Chargen.AddRange(_Chargen.Select(x => x.Poco));
                        UpdateCalcedFields();
                    };
                    if (oldObservable != null)
                    {
                        oldObservable.CollectionChanged -= handler;
                    }
                    _Chargen.CollectionChanged += handler;
                    // Called once right away so the Poco list and the derived fields match the new
                    // collection before any change event fires.
                    handler(null, null);
                }, nameof(Chargen));
            }
        }

        public DateTime? WaWiQueryTime
        {
            get { return Poco.WaWiQueryTime; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.WaWiQueryTime, value))
                {
                    Poco.WaWiQueryTime = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(WaWiQueryTime));
                }
            }
        }

        public String PrimaerLagerort
        {
            get { return Poco.PrimaerLagerort; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.PrimaerLagerort, value))
                {
                    Poco.PrimaerLagerort = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(PrimaerLagerort));
                }
            }
        }

        public String WeitereLagerorte
        {
            get { return Poco.WeitereLagerorte; }
            set
            {
                if (!EqualityComparer<String>.Default.Equals(Poco.WeitereLagerorte, value))
                {
                    Poco.WeitereLagerorte = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(WeitereLagerorte));
                }
            }
        }

        public string WaWiQueryMessage
        {
            get { return _waWiQueryMessage; }
            // Not stored in the Poco; in this class it is written only in
            // UpdateCalcedFields_ManualPost.
            set { SetProperty(ref _waWiQueryMessage, value, nameof(WaWiQueryMessage)); }
        }

        private void RueckrufVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two computed properties are re-raised here; ArtikelMitPZN, Zeitraum and
            // GrundAggregated get no notification from this handler.
            switch (e.PropertyName)
            {
                case nameof(EigeneDokumente):
                    RaisePropertyChanged(nameof(EigeneDokumenteVorhanden));
                    break;
                case nameof(Retourenmenge):
                    RaisePropertyChanged(nameof(RetourenmengeText));
                    break;
                default:
                    break;
            }
        }

        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            this.Status = Status;

            // DatumVon is compared by its date part only, while DatumBis is compared as a full
            // timestamp against today at midnight. A DatumBis of today at any time keeps the
            // recall active, but one of yesterday at 23:59 does not.
            DateTime heute = DateTime.Now.Date;
            // The explicit null checks are needed because a lifted comparison with a null
            // DateTime? yields false, which would otherwise make an open-ended recall inactive.
            _status._isActive = (DatumVon == null || DatumVon.Value.Date <= heute) && (heute <= DatumBis || DatumBis == null);
            // A recall counts as done only when both the completion date and the completing user
            // are set; either one alone leaves it open.
            _status._isErledigt = ErledigtAm != null && ErledigtDurch != null;

            if(WaWiQueryTime == null)
            {
                WaWiQueryMessage = "Keine WaWi Daten vorhanden";
            }
            else
            {
                // Shows only the date of the last query in day.month.year form, dropping the time.
                WaWiQueryMessage = $"Letzter Abruf: {WaWiQueryTime:dd.MM.yyyy}";
            }

            // Runs last, after all the other derived values have been refreshed.
            UpdateSuchtext();
        }

        private void UpdateSuchtext()
        {
            // StringBuilder.Append appends nothing for a null string or a null boxed PZN, so
            // missing values leave only their separating space. For example, Artikel "Abc", PZN
            // 123, manufacturer "X" and one charge "L1" give "abc 123 x l1".
            StringBuilder sb = new StringBuilder();
            sb.Append(Artikel); sb.Append(" ");
            sb.Append(PZN); sb.Append(" ");
            sb.Append(HerstellerBezeichnung);
            if (Chargen != null)
            {
                foreach (RueckrufChargeVM charge in Chargen)
                {
                    sb.Append(" " + charge.Bezeichnung);
                }
            }
            // Lowercased with the current culture, so a search compared against this text should
            // be lowercased the same way.
            Suchtext = sb.ToString().ToLower();
            if (Chargen != null)
            {
                foreach (RueckrufChargeVM charge in Chargen)
                {
                    // Every charge receives the recall's full search text, not its own, so
                    // searching for one charge name matches all charges of that recall.
                    charge.Suchtext = Suchtext;
                }
            }
        }

        public string Suchtext
        {
            get { return _suchtext; }
            set { SetProperty(ref _suchtext, value, nameof(Suchtext)); }
        }

        public string ArtikelMitPZN
        {
            // Example: Artikel "Abc" with PZN 123 gives "Abc (PZN: 123)", and without a PZN gives
            // "Abc (keine PZN)".
            get { return Artikel + (PZN != null ? $" (PZN: {PZN})" : " (keine PZN)"); }
        }

        public string Zeitraum
        {
            // A null date formats as an empty string, so an open end shows as "01.02.2023 - " and
            // no dates at all show as " - ".
            get { return $"{DatumVon:dd.MM.yyyy} - {DatumBis:dd.MM.yyyy}"; }
        }

        public string GrundAggregated
        {
            // The recall's own reason wins; only when it is null is the first charge's reason
            // used, and with no charges the result is null.
            get { return Grund ?? Chargen?.FirstOrDefault()?.Grund; }
        }

        public string RetourenmengeText
        {
            // Zero and negative quantities both show as an empty string, so the column stays blank
            // instead of showing 0.
            get { return Retourenmenge > 0 ? Retourenmenge.ToString() : ""; }
        }

        /// <summary>
        /// Flag zum herausfinden ob der Rückruf bei der grundlegenden Filterung rausfällt
        /// </summary>
        public bool EditedWhileFilterActive { get; set; }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never matches, and then
        /// leaves the key comparison to the Pocos' EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            // Wenn GetType() == other, dann cast von other.
            return other != null && other.GetType() == GetType() && (other as RueckrufVM).Poco.EqualsKey(Poco);
        }

        // Ab hier nur Helfer zum Status des Rückrufs
        private RueckrufStatus _status;

        /// <summary>
        /// A value type, so the Status getter hands out a copy; setting IsErledigt or the public
        /// fields on that copy does not change _status, and only this class writes its fields
        /// directly.
        /// </summary>
        public struct RueckrufStatus
        {
            public bool _hasLagerstand;
            public bool _hasLagerstandChanged;
            public bool _chargeExistedInERP;
            public bool _hasNoWawiData;
            public bool _isActive;
            public bool _isErledigt;

            public bool HasLagerstand { get { return _hasLagerstand; } }
            public bool HasLagerstandChanged { get { return _hasLagerstandChanged; } }
            public bool ChargeExistedInERP { get { return _chargeExistedInERP; } }
            public bool HasNoWawiData { get { return _hasNoWawiData; } }
            public bool IsActive { get { return _isActive; } }

            public int WarningLevel
            {
                get
                {
                    // Hier noch keine sprechenden Namen (Enum) vergeben, das macht später die Mapping Schicht
                    if (ChargeExistedInERP) return 3;
                    // With no ERP charge, any current stock, a recent movement or missing WaWi
                    // data is enough for level 1. For example, stock 5 with no charges gives 1,
                    // and no stock, no movement and a known query time give 0.
                    if (HasLagerstand || HasLagerstandChanged || HasNoWawiData) return 1;
                    return 0;
                }
            }

            /// <summary>
            /// Derived from WarningLevel, so it is true for levels 1 and 3.
            /// </summary>
            public bool HasWarningLevel { get { return WarningLevel > 0; } }

            public bool IsErledigt { get => _isErledigt; set => _isErledigt = value; }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                
                // The first part is always written, and WarningLevel only yields 0, 1 or 3, so
                // exactly two parts end in ", " before the trailing separator is removed.
                if(IsErledigt)
                {
                    sb.Append("Erledigt, ");
                }
                else
                {
                    sb.Append("Offen, ");
                }
                
                if (WarningLevel == 0) sb.Append("Nicht betroffen, ");
                if (WarningLevel == 1) sb.Append("Möglicherweise betroffen, ");
                if (WarningLevel == 3) sb.Append("Betroffen, ");


                // Drops the last ", "; for example, an open recall at level 1 yields "Offen,
                // Möglicherweise betroffen".
                return sb.Remove(sb.Length - 2, 2).ToString();
            }
        }

        public RueckrufStatus Status
        {
            get { return _status; }
            set
            {
                // Replaces the whole struct at once, so all flags change together under a single
                // Status notification.
                SetProperty(ref _status, value, nameof(Status));
            }
        }

        public bool EigeneDokumenteVorhanden
        {
            // Zero or negative counts both mean no own documents; the value is re-announced
            // whenever EigeneDokumente changes.
            get { return EigeneDokumente > 0; }
        }
    }
}
