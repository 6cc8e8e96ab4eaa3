/*
 * Wraps a RechnungPoco in a bindable view model for checking invoices. Plain properties read and
 * write the poco directly. Linked documents are wrapped in their own view models when the object
 * is built, and are written back to the poco when they are replaced. Each changing setter stores
 * the value, calls UpdateCalcedFields and raises a notification. The override
 * UpdateCalcedFields_ManualPost derives the Status and Freigabe records, the storno remark and the
 * lowercase search text from the current values and positions. Positions are built lazily from
 * RechnungsPositionen and also receive the header's search text.
 */
using QUAVABEX.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using static JALRINIX.Client.Modules.Common.RechnungskontrolleCommon;
using System.Windows;
using QUAVABEX.DataModel;

namespace JALRINIX.Client.Modules.Common
{
    public class RechnungVM : BackedViewModel<RechnungPoco>
    , IFreigabeVM
    , IPinableVM
    , IRechnungVM
    , IIdentifyVM
    , IRekoElementVM
    {
        #region ***** Static *****

        /// <summary>
        /// Built once for the type in the static constructor and shared by every instance; the
        /// constructor attaches it to each instance's PropertyChanged.
        /// </summary>
        static readonly PropertyChangedEventHandler PropertyChangedHandler;

        #region ***** Constructors *****

        static RechnungVM()
        {
            PropertyChangedHandler = DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<RechnungVM>(DataDependencyTools.CollectDependencies<RechnungVM>());
        }

        #endregion

        #endregion

        #region ***** Constructors *****

        /// <summary>
        /// Starts from an empty poco, so every nested link is null and no wrapper view model is
        /// created.
        /// </summary>
        public RechnungVM()
            : this(new RechnungPoco())
        {

        }

        public RechnungVM(RechnungPoco poco)
            : base(poco)
        {
            // Each linked poco is wrapped only when present; a storno original becomes another
            // RechnungVM, so a chain of storno pocos turns into a chain of view models.
            _Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;
            _FreigegebenDurch = Poco.FreigegebenDurch != null ? new UserVM(Poco.FreigegebenDurch) : null;
            _TageslieferscheinFreigabeAufgehoben = Poco.TageslieferscheinFreigabeAufgehoben != null ? new TageslieferscheinVM(Poco.TageslieferscheinFreigabeAufgehoben) : null;
            _GutschriftFreigabeAufgehoben = Poco.GutschriftFreigabeAufgehoben != null ? new GutschriftVM(Poco.GutschriftFreigabeAufgehoben) : null;
            _StornoVonRechnung = Poco.StornoVonRechnung != null ? new RechnungVM(Poco.StornoVonRechnung) : null;
            _RekoLieferant = Poco.RekoLieferant != null ? new ArchiveNodeVM(Poco.RekoLieferant) : null;

            // The first calculation runs before either handler is attached, so the notifications
            // it raises reach neither RechnungVM_PropertyChanged nor the shared dependency
            // handler.
            UpdateCalcedFields();

            PropertyChanged += RechnungVM_PropertyChanged;
            PropertyChanged += PropertyChangedHandler;
        }

        #endregion

        #region ***** Poco-Getter *****

        /// <summary>
        /// Exposes the same poco through its interface type, for callers that work against
        /// IRechnungPoco.
        /// </summary>
        public IRechnungPoco PocoIRechnung { get { return Poco; } }

        #endregion

        #region ***** Felder *****

        /// <summary>
        /// Every poco-backed setter below follows one pattern: it does nothing when the value is
        /// unchanged, otherwise it writes the poco, recalculates and then notifies.
        /// </summary>
        public int Id { get { return Poco.Id; } set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } } }
        public string Belegnummer { get { return Poco.Belegnummer; } set { if (!Equals(Poco.Belegnummer, value)) { Poco.Belegnummer = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Belegnummer)); } } }
        public DateTime Belegdatum { get { return Poco.Belegdatum; } set { if (!Poco.Belegdatum.Equals(value)) { Poco.Belegdatum = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Belegdatum)); } } }
        VertriebswegVM _Vertriebsweg;
        public VertriebswegVM Vertriebsweg
        {
            get { return _Vertriebsweg; }
            // Private setter; the callback stores the wrapped poco, or null, back into the poco
            // and recalculates, so the view model and the poco stay in step.
            private set { SetProperty(ref _Vertriebsweg, value, () => { Poco.Vertriebsweg = _Vertriebsweg?.Poco; UpdateCalcedFields(); }); }
        }
        public RechnungTyp Typ { get { return Poco.Typ; } set { if (!Poco.Typ.Equals(value)) { Poco.Typ = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Typ)); } } }
        public decimal Wert { get { return Poco.Wert; } set { if (!Poco.Wert.Equals(value)) { Poco.Wert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Wert)); } } }
        public decimal? WertMWSt { get { return Poco.WertMWSt; } set { if (!Poco.WertMWSt.Equals(value)) { Poco.WertMWSt = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(WertMWSt)); } } }
        public decimal? WertBrutto { get { return Poco.WertBrutto; } set { if (!Poco.WertBrutto.Equals(value)) { Poco.WertBrutto = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(WertBrutto)); } } }
        public decimal? Matches_Wert { get { return Poco.Matches_Wert; } set { if (!Poco.Matches_Wert.Equals(value)) { Poco.Matches_Wert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Matches_Wert)); } } }
        public int EigeneDokumente {
            get { return Poco.EigeneDokumente; }
            set {
                if (!Poco.EigeneDokumente.Equals(value))
                {
                    Poco.EigeneDokumente = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EigeneDokumente));
                }
            }
        }

        UserVM _FreigegebenDurch;
        public UserVM FreigegebenDurch
        {
            get { return _FreigegebenDurch; }
            private set { SetProperty(ref _FreigegebenDurch, value, () => { Poco.FreigegebenDurch = _FreigegebenDurch?.Poco; UpdateCalcedFields(); }); }
        }

        public DateTime? FreigegebenAm { get { return Poco.FreigegebenAm; } set { if (!Poco.FreigegebenAm.Equals(value)) { Poco.FreigegebenAm = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FreigegebenAm)); } } }
        public int? FreigegebenNummer { get { return Poco.FreigegebenNummer; } set { if (!Poco.FreigegebenNummer.Equals(value)) { Poco.FreigegebenNummer = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FreigegebenNummer)); } } }
        public string FreigabeBemerkung { get { return Poco.FreigabeBemerkung; } set { if (!Equals(Poco.FreigabeBemerkung, value)) { Poco.FreigabeBemerkung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FreigabeBemerkung)); } } }
        public string Systembemerkung { get { return Poco.Systembemerkung; } set { if (!Equals(Poco.Systembemerkung, value)) { Poco.Systembemerkung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Systembemerkung)); } } }
        /// <summary>
        /// Equals compares list references here, so changing items inside the same list does not
        /// pass this check.
        /// </summary>
        public List<ISammelRechnungPositionPoco> RechnungsPositionen { get { return Poco.RechnungsPositionen; } set { if (!Equals(Poco.RechnungsPositionen, value)) { Poco.RechnungsPositionen = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(RechnungsPositionen)); } } }
        /// <summary>
        /// Also notifies the derived "Ja"/"Nein" text, because that property has no setter of its
        /// own to raise it.
        /// </summary>
        public bool Matches_HabenDifferenz { get { return Poco.Matches_HabenDifferenz; } set { if (!Poco.Matches_HabenDifferenz.Equals(value)) { Poco.Matches_HabenDifferenz = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Matches_HabenDifferenz)); RaisePropertyChanged(nameof(Matches_HabenDifferenz_EnumText)); } } }
        public string Matches_HabenDifferenz_EnumText => Matches_HabenDifferenz ? "Ja" : "Nein";
        public bool Matches_Freigegeben { get { return Poco.Matches_Freigegeben; } set { if (!Poco.Matches_Freigegeben.Equals(value)) { Poco.Matches_Freigegeben = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Matches_Freigegeben)); RaisePropertyChanged(nameof(Matches_Freigegeben_EnumText)); } } }
        public string Matches_Freigegeben_EnumText => Matches_Freigegeben ? "Ja" : "Nein";
        public bool MatchedFully { get { return Poco.MatchedFully; } set { if (!Poco.MatchedFully.Equals(value)) { Poco.MatchedFully = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(MatchedFully)); RaisePropertyChanged(nameof(MatchedFully_EnumText)); } } }
        public string MatchedFully_EnumText => MatchedFully ? "Ja" : "Nein";
        TageslieferscheinVM _TageslieferscheinFreigabeAufgehoben;
        public TageslieferscheinVM TageslieferscheinFreigabeAufgehoben
        {
            get { return _TageslieferscheinFreigabeAufgehoben; }
            private set { SetProperty(ref _TageslieferscheinFreigabeAufgehoben, value, () => { Poco.TageslieferscheinFreigabeAufgehoben = _TageslieferscheinFreigabeAufgehoben?.Poco; UpdateCalcedFields(); }); }
        }
        GutschriftVM _GutschriftFreigabeAufgehoben;
        public GutschriftVM GutschriftFreigabeAufgehoben
        {
            get { return _GutschriftFreigabeAufgehoben; }
            private set { SetProperty(ref _GutschriftFreigabeAufgehoben, value, () => { Poco.GutschriftFreigabeAufgehoben = _GutschriftFreigabeAufgehoben?.Poco; UpdateCalcedFields(); }); }
        }
        public DateTime? StorniertAm { get { return Poco.StorniertAm; } set { if (!Poco.StorniertAm.Equals(value)) { Poco.StorniertAm = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(StorniertAm)); } } }
        public bool IsStorno { get { return Poco.IsStorno; } set { if (!Poco.IsStorno.Equals(value)) { Poco.IsStorno = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(IsStorno)); RaisePropertyChanged(nameof(IsStorno_EnumText)); } } }
        public string IsStorno_EnumText  => IsStorno ? "Ja" : "Nein";
        public string StornoVonRechnungBelegnummer { get { return Poco.StornoVonRechnungBelegnummer; } set { if (!Equals(Poco.StornoVonRechnungBelegnummer, value)) { Poco.StornoVonRechnungBelegnummer = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(StornoVonRechnungBelegnummer)); } } }
        RechnungVM _StornoVonRechnung;
        /// <summary>
        /// Only set from the constructor or through SetRealStornoVonRechnung.
        /// </summary>
        public RechnungVM StornoVonRechnung
        {
            get { return _StornoVonRechnung; }
            private set { SetProperty(ref _StornoVonRechnung, value, () => { Poco.StornoVonRechnung = _StornoVonRechnung?.Poco; UpdateCalcedFields(); }); }
        }

        ArchiveNodeVM _RekoLieferant;
        public ArchiveNodeVM RekoLieferant
        {
            get { return _RekoLieferant; }
            private set { SetProperty(ref _RekoLieferant, value, () => { Poco.RekoLieferant = _RekoLieferant?.Poco; UpdateCalcedFields(); }); }
        }

        #endregion

        #region ***** Berechnete Felder *****

        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            // Berechnung StatusRechnung

            var status = Status;

            // Type rules: NormaleRechnung and GutschriftRechnungRekla need release, while
            // GutschriftRechnungRekla and ManuelleRechnung count as manual. So
            // GutschriftRechnungRekla is both, and NormaleRechnung is neither.
            status._istFreizugebenderBeleg = (Typ == RechnungTyp.NormaleRechnung || Typ == RechnungTyp.GutschriftRechnungRekla);
            status._istManuell = (Typ == RechnungTyp.GutschriftRechnungRekla || Typ == RechnungTyp.ManuelleRechnung);

            // Manual documents start with the release button greyed out. A ManuelleRechnung
            // re-enables it only when at least one position is not yet released. A
            // GutschriftRechnungRekla stays grey, and missing positions keep it grey.
            status._freigabeButtonGrau = status._istManuell;
            if (status._istManuell && Typ == RechnungTyp.ManuelleRechnung)
            {
                if (Positionen?.Any(a => !a.Match_Freigegeben) == true)
                {
                    status._freigabeButtonGrau = false;
                }
            }

            status._freigegeben = Freigegeben;
            status._freigegebenExplizit = Freigegeben && FreigegebenDurch != null;

            FreigabeStatus freigabe = Freigabe;

            // Example: Wert 100 and Matches_Wert 95 give Diff_Wert 5, which counts as a
            // difference. A null Matches_Wert gives Diff_Wert 100.
            status._hatDifferenz = Diff_Wert != default(decimal) || Matches_HabenDifferenz;
            // Each position that has a difference must have evidence or be a manual evidence
            // position, and at least one position must have evidence. An empty or missing list
            // therefore yields false.
            status._evidenzAngelegt = Positionen?.All(n => (n.Status.HatDifferenz ? n.Status.EvidenzAngelegt || n.IstManuelleEvidenzPosition : true)) == true
                && Positionen?.Any(n => n.Status.EvidenzAngelegt) == true;
            status._nochEtwasZuErledigen = Positionen?.Any(p => p.Status.NochEtwasZuErledigen) == true;

            // True only for GutschriftRechnungRekla, the one type that is both manual and needing
            // release.
            status._canViewOrEditEvidenzen = status._istManuell && status._istFreizugebenderBeleg;
            status._canViewOrEditBemerkung = true;
            status._canEditEvidenzenStreichen = false;

            status._istBeleg = true;
            status._istRechnungKopf = true;

            // The status is read, changed and written back through the setter, so bindings on
            // Status receive a change notification.
            Status = status;

            // The Freigabe fields are written only when their source is set; a null source leaves
            // the field as it was.
            if (FreigegebenDurch != null)
            {
                freigabe._freigegebenDurch = FreigabeBenutzer;
            }

            if (FreigegebenAm != null)
            {
                freigabe._freigegebenAm = FreigegebenAm.Value.ToString("dd.MM.yyyy") ?? "";
            }

            if (FreigegebenNummer != null)
            {
                freigabe._freigegebenNummer = FreigegebenNummer;
            }

            Freigabe = freigabe;
            StornoDifferenz = false;
            // A storno document is described by its original. The difference flag is set unless
            // Wert is exactly the negated original value: Wert -100 against an original of 100
            // gives no difference. Without a linked original, Wert is compared with itself, which
            // gives false.
            if (IsStorno)
            {
                Systembemerkung = StornoVonRechnung != null ? "Storniert " + StornoVonRechnung?.BelegnummerMitTyp : "Storno-Beleg";

                StornoDifferenz = Wert != (StornoVonRechnung?.Wert * (-1) ?? Wert);
                if (StornoDifferenz)
                {
                    Systembemerkung += " mit Differenz!";
                }
            }

            // A cancelled document is described by the document that cancelled it. When both this
            // branch and the one above apply, this one overwrites the remark and the difference
            // flag.
            if (StorniertAm != null)
            {
                Systembemerkung = StorniertVonRechnung != null ? "Storniert von " + StorniertVonRechnung?.BelegnummerMitTyp : "Beleg wurde storniert";

                StornoDifferenz = Wert != (StorniertVonRechnung?.Wert * (-1) ?? Wert);
                if (StornoDifferenz)
                {
                    Systembemerkung += " mit Differenz!";
                }
            }

            // These properties are computed or plain auto-properties with no notifying setter, so
            // their change is announced here after each recalculation.
            RaisePropertyChanged(nameof(StornoDifferenz));
            RaisePropertyChanged(nameof(Status_HatDifferenz));
            RaisePropertyChanged(nameof(Status_NochEtwasZuErledigen));
            RaisePropertyChanged(nameof(Diff_Wert));
            RaisePropertyChanged(nameof(EigeneDokumenteVorhanden));
            UpdateSuchtext();

        }

        /// <summary>
        /// Builds the header search text from the combined remark, the difference in two number
        /// formats (with and without group separators), the prefixed document number and every
        /// position's own text, then lowercases it.
        /// </summary>
        private void UpdateSuchtext()
        {
            List<string> bemerkungProWert = new List<string>() { BemerkungBeide };
            if (Diff_Wert != null)
            {
                bemerkungProWert.Add(Diff_Wert.Value.ToString("N2"));
                bemerkungProWert.Add(Diff_Wert.Value.ToString("0.00"));
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join(" ", bemerkungProWert));
            sb.Append(" ");
            sb.Append(BelegnummerText);

            // Header terms already found, case-insensitively, in some position's remark or
            // difference are dropped from the list. The header text given to the positions then
            // repeats only terms found nowhere among them. The header's own Suchtext was appended
            // before this and still holds every term.
            if (Positionen != null)
            {
                foreach (var p in Positionen)
                {
                    sb.Append(p.SuchtextPosition);
                    sb.Append(" ");

                    // The loop runs over a copy so that terms can be removed from the list while
                    // iterating.
                    foreach (var value in bemerkungProWert.ToList())
                    {
                        if (p.BemerkungBeide.ContainsIgnoreCase(value))
                        {
                            bemerkungProWert.Remove(value);
                        }
                        if (p.Diff_Wert != null)
                        {
                            if (p.Diff_Wert.Value.ToString("N2").ContainsIgnoreCase(value))
                            {
                                bemerkungProWert.Remove(value);
                            }
                            if (p.Diff_Wert.Value.ToString("0.00").ContainsIgnoreCase(value))
                            {
                                bemerkungProWert.Remove(value);
                            }
                        }
                    }
                }

                StringBuilder sbKopf = new StringBuilder();
                sbKopf.Append(BelegnummerText);
                sbKopf.Append(" ");
                sbKopf.Append(string.Join(" ", bemerkungProWert));
                var suchtextKopf = sbKopf.ToString().ToLower();

                foreach (var p in Positionen)
                {
                    p.SuchtextKopf = suchtextKopf;
                }
            }

            Suchtext = sb.ToString().ToLower();
        }

        /// <summary>
        /// Forwards notifications for derived properties: Freigegeben follows FreigegebenAm, and
        /// FreigabeBenutzer follows FreigegebenDurch.
        /// </summary>
        private void RechnungVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FreigegebenAm):
                    RaisePropertyChanged(nameof(Freigegeben));
                    break;
                case nameof(FreigegebenDurch):
                    RaisePropertyChanged(nameof(FreigabeBenutzer));
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Matches only objects of exactly the same runtime type, so a subclass never counts as
        /// equal; after that, the poco keys decide.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType() == GetType() && (other as RechnungVM).Poco.EqualsKey(Poco);
        }

        #region ***** UI-Eigenschaften, nicht persistent *****

        bool _editedWhileFilterActive;
        public bool EditedWhileFilterActive { get { return _editedWhileFilterActive; } set { SetProperty(ref _editedWhileFilterActive, value); } }

        BelegStatus _status;
        public BelegStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        FreigabeStatus _freigabe;
        public FreigabeStatus Freigabe
        {
            get { return _freigabe; }
            set { SetProperty(ref _freigabe, value); }
        }

        /// <summary>
        /// Depends only on the date: a release without a user still counts, whereas
        /// _freigegebenExplizit above also requires FreigegebenDurch.
        /// </summary>
        public bool Freigegeben
        {
            get { return FreigegebenAm != null; }
        }

        public string FreigabeBenutzer
        {
            get { return FreigegebenDurch?.LoginName; }
        }

        public string BemerkungBeide
        {
            get { return GetBemerkung(); }
        }

        /// <summary>
        /// Joins both remarks as "system | release" when both are present. Otherwise it returns
        /// whichever is present. It yields an empty string when both are null or empty.
        /// </summary>
        private string GetBemerkung()
        {
            string bemerkung = string.Empty;
            if (!string.IsNullOrEmpty(Systembemerkung))
            {
                bemerkung += Systembemerkung;
                if (!string.IsNullOrEmpty(FreigabeBemerkung))
                {
                    bemerkung += " | " + FreigabeBemerkung;
                }
            }
            else
            {
                bemerkung += FreigabeBemerkung;
            }
            return bemerkung;
        }

        public bool Status_HatDifferenz
        {
            get { return Status.HatDifferenz; }
        }

        public bool Status_NochEtwasZuErledigen
        {
            get { return Status.NochEtwasZuErledigen; }
        }

        /// <summary>
        /// Returns -1 for a number that does not parse as Int64, for example one with letters, or a
        /// null number.
        /// </summary>
        public long BelegnummerInt
        {
            get
            {
                long result;
                if (Int64.TryParse(Belegnummer, out result))
                {
                    return result;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// In ascending order, manual invoices sort after every parsed number below 10000000000,
        /// and unparseable numbers (-1) come first.
        /// </summary>
        public long Belegnummer_Sort
        {
            get
            {
                if (Typ != RechnungTyp.ManuelleRechnung)
                {
                    return BelegnummerInt;
                }
                else
                {
                    return 10000000000;
                }
            }
        }

        string _suchtext;
        public string Suchtext { get { return _suchtext; } set { SetProperty(ref _suchtext, value); } }

        public decimal? Expected_Wert
        {
            get { return Wert; }
        }

        /// <summary>
        /// Always has a value, because Wert is not nullable; a missing Matches_Wert counts as zero.
        /// </summary>
        public decimal? Diff_Wert
        {
            get { return Wert - (Matches_Wert ?? default(decimal)); }
        }

        public bool EigeneDokumenteVorhanden
        {
            // Only a positive count counts as present; zero or a negative count gives false.
            get { return EigeneDokumente > default(int); }
        }

        bool _isBelegPinned;
        public bool IsBelegPinned
        {
            get { return _isBelegPinned; }
            set { SetProperty(ref _isBelegPinned, value); }
        }

        /// <summary>
        /// These attributes name the properties this value is read from.
        /// </summary>
        [DataDependency(nameof(EigeneDokumente))]
        [DataDependency(nameof(IsBelegPinned))]
        public bool ShowDokumentStatusSymbol
        {
            get { return IsBelegPinned || EigeneDokumenteVorhanden; }
        }

        DataGridPositionList<IRechnungPositionVM, AlphascheinVM> _positionen;
        /// <summary>
        /// Built once, on the first read after RechnungsPositionen is set, and then reused. Each
        /// poco is mapped by its runtime type, and the first matching case wins. Unknown types and
        /// null entries become null elements.
        /// </summary>
        public DataGridPositionList<IRechnungPositionVM, AlphascheinVM> Positionen
        {
            get
            {
                if (_positionen == null && RechnungsPositionen != null)
                {
                    _positionen = new DataGridPositionList<IRechnungPositionVM, AlphascheinVM>(RechnungsPositionen.Select(pos => {
                        switch (pos)
                        {
                            case TageslieferscheinPoco x:
                                return (IRechnungPositionVM)new TageslieferscheinPositionVM(x);
                            case GutschriftPoco y:
                                return (IRechnungPositionVM)new GutschriftVM(y);
                            case AlphascheinPoco z:
                                return (IRechnungPositionVM)new AlphascheinVM(z);
                            default:
                                return null;
                        }
                    }));
                }
                return _positionen;
            }
        }

        DataGridPositionList<IRechnungPositionVM, AlphascheinVM> _sichtbarePositionen;
        /// <summary>
        /// Also computed only once. Manual and Rekla invoices show only the manual evidence
        /// positions; all other types show every position.
        /// </summary>
        public DataGridPositionList<IRechnungPositionVM, AlphascheinVM> SichtbarePositionen
        {
            get
            {
                if (_sichtbarePositionen == null && Positionen != null)
                {
                    if (Typ == RechnungTyp.ManuelleRechnung || Typ == RechnungTyp.GutschriftRechnungRekla)
                    {
                        _sichtbarePositionen = new DataGridPositionList<IRechnungPositionVM, AlphascheinVM>(Positionen.Where(p => p.IstManuelleEvidenzPosition));
                    }
                    else
                    {
                        _sichtbarePositionen = new DataGridPositionList<IRechnungPositionVM, AlphascheinVM>(Positionen);
                    }
                }
                return _sichtbarePositionen;
            }
        }

        /// <summary>
        /// These constant flags mark the object as an invoice header row and not a position.
        /// </summary>
        public bool HasBelegnummer { get { return true; } }

        public bool IsKopf { get { return true; } }

        public bool IsKopf_Rechnung { get { return true; } }

        public bool IsPosition { get { return false; } }

        /// <summary>
        /// Always uses the "SR " prefix, regardless of Typ, unlike BelegnummerText below.
        /// </summary>
        public string BelegnummerMitTyp { get { return "SR " + Belegnummer; } }
        public object BelegKopf { get { return null; } }

        /// <summary>
        /// For a ManuelleRechnung, the prefix follows the first position's poco: "SL " for a
        /// delivery note, "GU " for a ManuelleRekla credit, "LA " for other credits, and none
        /// otherwise. Every other type gets "RG ", so number 4711 becomes "RG 4711".
        /// </summary>
        public string BelegnummerText
        {
            get
            {
                if (Typ == RechnungTyp.ManuelleRechnung)
                {
                    var pos = RechnungsPositionen?.FirstOrDefault();
                    if (pos is TageslieferscheinPoco)
                    {
                        return "SL " + Belegnummer;
                    }
                    if (pos is GutschriftPoco gsp)
                    {
                        if (gsp.Typ == GutschriftTyp.ManuelleRekla)
                        {
                            return "GU " + Belegnummer;
                        }
                        else
                        {
                            return "LA " + Belegnummer;
                        }
                    }
                    return Belegnummer;
                }
                else
                {
                    return "RG " + Belegnummer;
                }
            }
        }

        #region Storno-Schnickschnack

        public IRechnungVM StornoVonIRechnungVM { get { return StornoVonRechnung; } }

        /// <summary>
        /// Plain auto-property set from outside. It raises no notification and is not stored in the
        /// poco; only the recalculation reads it.
        /// </summary>
        public RechnungVM StorniertVonRechnung
        { get; set; }

        /// <summary>
        /// Public route to the private setter, which also stores the original's poco and
        /// recalculates.
        /// </summary>
        public void SetRealStornoVonRechnung(RechnungVM storno)
        {
            StornoVonRechnung = storno;
        }

        public bool StornoDifferenz
        { get; set; }

        #endregion

        #endregion
    }
}
