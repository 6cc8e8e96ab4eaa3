/*
 * Wraps a surcharge line poco in a view model. Its editable fields write through to the poco,
 * recompute calculated fields and raise change notifications. Most list-facing members required by
 * ITageslieferscheinPositionVM are read from the wrapped Position view model, so they need
 * Position to be non-null. The constructor wraps the poco's Position and FreigegebenDurch
 * references, computes calculated fields and only then attaches a shared handler. That handler is
 * built from DataDependency attributes and raises notifications for dependent properties when
 * their sources change.
 */
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using static JALRINIX.Client.Modules.Common.RechnungskontrolleCommon;
using System;
using System.ComponentModel;

namespace JALRINIX.Client.Modules.Common
{
    public class TageslieferscheinPositionZuschlagVM : BackedViewModel<TageslieferscheinPositionZuschlagPoco>, ITageslieferscheinPositionVM
    {
        /// <summary>
        /// Built once per type from the collected DataDependency attributes and shared by every
        /// instance, so dependency metadata is gathered only once.
        /// </summary>
        private static readonly PropertyChangedEventHandler PropertyChangedHandler = DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<TageslieferscheinPositionZuschlagVM>(DataDependencyTools.CollectDependencies<TageslieferscheinPositionZuschlagVM>());

        public TageslieferscheinPositionZuschlagVM() : this(new TageslieferscheinPositionZuschlagPoco()) { }

        public TageslieferscheinPositionZuschlagVM(TageslieferscheinPositionZuschlagPoco poco) : base(poco) 
        {
            // Assigns the backing fields directly instead of the private setters, so construction
            // neither raises notifications nor writes the references back to the poco. A null poco
            // reference leaves the field null.
            _Position = Poco.Position != null ? new AlphascheinVM(Poco.Position) : default;
            _FreigegebenDurch = Poco.FreigegebenDurch != null ? new UserVM(Poco.FreigegebenDurch) : default;
            UpdateCalcedFields();
            // Subscribed after UpdateCalcedFields, so any notification raised during construction
            // does not reach the dependency handler.
            PropertyChanged += PropertyChangedHandler;
        }


        public Int32 Id
        { 
                get => Poco.Id; 
                // Setters compare first, so assigning the current value raises nothing. The poco
                // is written before UpdateCalcedFields, so calculated fields see the new value
                // before listeners are notified.
                set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(Id)); } } 
        }
        
        private AlphascheinVM? _Position = default;
        public AlphascheinVM? Position
        { 
                get => _Position; 
                // The SetProperty callback keeps Poco.Position pointing at the wrapped poco, or
                // null when Position is cleared.
                private set { SetProperty(ref _Position, value, () => { Poco.Position = _Position?.Poco; UpdateCalcedFields(); }); } 
        }
        
        public ZuschlagTyp TypZuschlag
        { 
                get => Poco.TypZuschlag; 
                set { if (!Poco.TypZuschlag.Equals(value)) { Poco.TypZuschlag = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(TypZuschlag)); } } 
        }
        
        public String Bezeichnung
        { 
                get =>  Poco.Bezeichnung; 
                // The static String.Equals treats two nulls as equal and accepts null on either
                // side.
                set { if (!String.Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(Bezeichnung)); } } 
        }
        
        public Decimal NettoWert
        { 
                get => Poco.NettoWert; 
                set { if (!Poco.NettoWert.Equals(value)) { Poco.NettoWert = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(NettoWert)); } } 
        }
        
        private UserVM? _FreigegebenDurch = default;
        public UserVM? FreigegebenDurch
        { 
                get => _FreigegebenDurch; 
                private set { SetProperty(ref _FreigegebenDurch, value, () => { Poco.FreigegebenDurch = _FreigegebenDurch?.Poco; UpdateCalcedFields(); }); } 
        }
        
        public DateTime? FreigegebenAm
        { 
                get => Poco.FreigegebenAm; 
                set { if (!Poco.FreigegebenAm.Equals(value)) { Poco.FreigegebenAm = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(FreigegebenAm)); } } 
        }
        
        public String FreigabeBemerkung
        { 
                get => Poco.FreigabeBemerkung; 
                set { if (!String.Equals(Poco.FreigabeBemerkung, value)) { Poco.FreigabeBemerkung = value; UpdateCalcedFields();  RaisePropertyChanged(nameof(FreigabeBemerkung)); } } 
        }

        public Boolean IsEqualKey(IIdentifyVM other)
        {
            // Requires the exact runtime type, so an instance of a derived class never matches.
            if (other == null || other.GetType() != GetType())
                return false;
            var o = (TageslieferscheinPositionZuschlagVM)other;
            // The key is Id together with TypZuschlag. For example, two lines with Id 5 but
            // different surcharge types are different keys.
            return o.Poco.Id == Poco.Id && o.Poco.TypZuschlag == Poco.TypZuschlag;
        }

        #region ITageslieferscheinPositionVM
        private bool _editedWhileFilterActive;

        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set { SetProperty(ref _editedWhileFilterActive, value); }
        }

        /// <summary>
        /// This and the following forwarding members read Position directly and need it to be set.
        /// </summary>
        public string Belegnummer => Position.Belegnummer;

        public long Belegnummer_Sort => Position.Belegnummer_Sort;

        public string BelegnummerTLTooltip => Position.BelegnummerTLTooltip;

        public string BelegnummerTL => Position.BelegnummerTL;

        public DateTime Belegdatum => Position.Belegdatum;

        public decimal? Expected_Wert => Position.Expected_Wert;

        public decimal? Matches_Wert => Position.Matches_Wert;

        public decimal? Diff_Wert => Position.Diff_Wert;

        /// <summary>
        /// A surcharge line has no agreement text, so this is always empty.
        /// </summary>
        public string Vereinbarung => "";

        public string BemerkungBeide => Position.BemerkungBeide;

        public FreigabeStatus Freigabe => Position.Freigabe;

        public bool EigeneDokumenteVorhanden => Position.EigeneDokumenteVorhanden;

        private bool _isBelegPinned;
        public bool IsBelegPinned
        {
            get { return _isBelegPinned; }
            set { SetProperty(ref _isBelegPinned, value); }
        }

        [DataDependency(nameof(Position))]
        [DataDependency(nameof(IsBelegPinned))]
        public bool ShowDokumentStatusSymbol => IsBelegPinned || EigeneDokumenteVorhanden;

        public string Suchtext => Position.Suchtext;

        public string SuchtextKopf
        {
            get => Position.SuchtextKopf;
            // Writes through to Position, not to this view model's poco.
            set => Position.SuchtextKopf = value;
        }
        public string SuchtextPosition => Position.SuchtextPosition;

        public string FreigabeBenutzer => Position.FreigabeBenutzer;

        /// <summary>
        /// Stored locally and independent of Position.Status, which supplies the two flags below.
        /// </summary>
        private BelegStatus _status;
        public BelegStatus Status 
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        public bool Status_HatDifferenz => Position.Status.HatDifferenz;
        public bool Status_NochEtwasZuErledigen => Position.Status.NochEtwasZuErledigen;
        /// <summary>
        /// Read from this view model's own poco, unlike the neighbouring flags.
        /// </summary>
        public bool IstZuschlag => Poco.IstZuschlag;
        public bool Freigegeben => Position.Freigegeben;
        public bool Match_Freigegeben => Position.Match_Freigegeben;
        public bool IstDifferenz => Position.IstDifferenz;
        public bool DidMatchTageslieferschein => Position.DidMatchTageslieferschein;
        public bool EvidenzAngelegt => Position.EvidenzAngelegt;

        public TageslieferscheinVM Tageslieferschein => Position.Tageslieferschein;

        private TageslieferscheinVM _tageslieferscheinFull;
        public TageslieferscheinVM TageslieferscheinFull 
        {
            get { return _tageslieferscheinFull; }
            // UpdateCalcedFields runs even when the value did not change.
            set { SetProperty(ref _tageslieferscheinFull, value); UpdateCalcedFields(); }
        }

        /// <summary>
        /// Surcharge lines are never manual evidence positions.
        /// </summary>
        public bool IstManuelleEvidenzPosition => false;
        /// <summary>
        /// Returns TageslieferscheinFull rather than Position.Tageslieferschein, so it stays null
        /// until that property is assigned.
        /// </summary>
        public IFreigabeVM BelegKopf => TageslieferscheinFull;
        #endregion


    }
}
