/*
 * Presents an AlphascheinPositionZuschlagPoco as a bindable view model for a surcharge row that
 * sits in the same list as document positions. Scalar properties read and write straight through
 * to the POCO. On a real change, each setter updates the POCO, recalculates derived fields through
 * UpdateCalcedFields and raises change notifications. The parent position and the approving user
 * are held as wrapper view models, built in the constructor and written back to the POCO when
 * replaced. The remaining list-only members derive value comparisons from NettoWert and IsMatched,
 * and IsEqualKey decides whether two rows denote the same surcharge.
 */
using QUAVABEX.Logging;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Windows;

namespace JALRINIX.Client.Modules.Common
{
    public class AlphascheinPositionZuschlagVM : BackedViewModel<AlphascheinPositionZuschlagPoco>, IAlphascheinPositionVM, IIdentifyVM, IFreigabeVM, IPinableVM
    {

        #region "Aus der POCO ViewModel Generator Ausgabe des Tools"
        #region "Poco View Model Generator Code, das die Felder der POCO wie ein ViewModel darstellt"
        /// <summary>
        /// Wrapper for Poco.Position; the Position setter keeps the two in step.
        /// </summary>
        AlphascheinPositionVM _Position;
        /// <summary>
        /// Starts from a fresh, empty POCO, so all wrapped references begin null.
        /// </summary>
        public AlphascheinPositionZuschlagVM() : this(new AlphascheinPositionZuschlagPoco()) { } // leeres VM
        public AlphascheinPositionZuschlagVM(AlphascheinPositionZuschlagPoco poco) : base(poco) // Übergabe POCO Instanz vom Typ Alphaschein Position Zuschlag
        {
            // Nested POCOs are wrapped in their own view models here, and a null nested POCO stays
            // null instead of getting an empty wrapper.
            _Position = poco.Position != null ? new AlphascheinPositionVM(Poco.Position) : null;
            _FreigegebenDurch = poco.FreigegebenDurch != null ? new UserVM(Poco.FreigegebenDurch) : null;
            // Called after both wrapper fields are assigned, so the first calculation already has
            // them.
            UpdateCalcedFields();
            // Starts with empty tooltip content; the public setter lets the matching logic replace
            // it later.
            MatchingInformation = Controls.MatchInfoTooltipContent.GetEmptyContent();
        }

        public int Id // vorhandene Eigenschaft

        {
            get { return Poco.Id; }
            set
            {
                // The equality check skips the write, the recalculation and both notifications
                // when the value is unchanged; every scalar setter below follows the same pattern.
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public AlphascheinPositionVM Position // vorhandene Eigenschaft
        {
            get => _Position;
            // The callback writes the new wrapper's POCO, or null when the wrapper is null, back
            // into the POCO and refreshes calculated fields, so the wrapper and the POCO reference
            // the same position.
            private set { SetProperty(ref _Position, value, () => { Poco.Position = _Position?.Poco; UpdateCalcedFields(); }); }
        }

        public ZuschlagTyp TypZuschlag // vorhandene Eigenschaft
        {
            get { return Poco.TypZuschlag; }
            set { if (!EqualityComparer<ZuschlagTyp>.Default.Equals(Poco.TypZuschlag, value)) { Poco.TypZuschlag = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(TypZuschlag)); } }
        }

        public string Bezeichnung // vorhandene Eigenschaft
        {
            get { return Poco.Bezeichnung; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Bezeichnung)); } }
        }

        public decimal NettoWert // vorhandene Eigenschaft
        {
            get { return Poco.NettoWert; }
            set { if (!EqualityComparer<decimal>.Default.Equals(Poco.NettoWert, value)) { Poco.NettoWert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(NettoWert)); } }
        }

        UserVM _FreigegebenDurch;
        public UserVM FreigegebenDurch // vorhandene Eigenschaft
        {
            get => _FreigegebenDurch;
            // Same write-back as for Position: the POCO receives the user's POCO, or null.
            private set { SetProperty(ref _FreigegebenDurch, value, () => { Poco.FreigegebenDurch = _FreigegebenDurch?.Poco; UpdateCalcedFields(); }); }
        }

        public DateTime? FreigegebenAm // vorhandene Eigenschaft
        {
            get { return Poco.FreigegebenAm; }
            set { if (!EqualityComparer<DateTime?>.Default.Equals(Poco.FreigegebenAm, value)) { Poco.FreigegebenAm = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FreigegebenAm)); } }
        }

        public string FreigabeBemerkung // vorhandene Eigenschaft
        {
            get { return Poco.FreigabeBemerkung; }
            set { if (!EqualityComparer<string>.Default.Equals(Poco.FreigabeBemerkung, value)) { Poco.FreigabeBemerkung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(FreigabeBemerkung)); } }
        }

        public bool IstAnwendbar // vorhandene Eigenschaft
        {
            get { return Poco.IstAnwendbar; }
            // IstAnwendbar_EnumText has no field of its own, so its change must be raised here or
            // bound text would stay stale.
            set { if (!EqualityComparer<bool>.Default.Equals(Poco.IstAnwendbar, value)) { Poco.IstAnwendbar = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(IstAnwendbar)); RaisePropertyChanged(nameof(IstAnwendbar_EnumText)); } }
        }
        /// <summary>
        /// true gives "Ja", false gives "Nein"; IsMatched_EnumText works the same way.
        /// </summary>
        public string IstAnwendbar_EnumText => IstAnwendbar ? "Ja" : "Nein";
        public bool IsMatched // vorhandene Eigenschaft
        {
            get { return Poco.IsMatched; }
            set { if (!EqualityComparer<bool>.Default.Equals(Poco.IsMatched, value)) { Poco.IsMatched = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(IsMatched)); RaisePropertyChanged(nameof(IsMatched_EnumText)); } }
        }
        public string IsMatched_EnumText => IsMatched ? "Ja" : "Nein";
        #endregion "Poco View Model Generator Code, das die Felder der POCO wie ein ViewModel darstellt"
        #endregion "Aus der POCO ViewModel Generator Ausgabe des Tools"
        /// <summary>
        /// List-View NUR Eigenschaften
        /// nimmt NICHT an der Speicherung teil
        /// werden NICHTS belegt, wenn man in der Liste ein neues Objekt mit "Neu" hinzufügt
        /// wenn man sie mal VM-Eigenschaft nennt, gibt es beim Laden im Grid eine Unschärfe mit der PocoEigenschaft
        /// </summary>


        public string Typ => null; // Enum-Typname, der nicht für den Enum verwendet wird, aber irgendwo benötigt wird
        public string Suchtext { get; set; } //Belegcode Position/Zuschlag
        public string SuchtextPosition { get; set; } //PosNrAnzeige
        public string SuchtextKopf { get; set; } // Belegcode Alphaschein für Zuschlag/Position
        /// <summary>
        /// Forwards the flag of the current Status object.
        /// </summary>
        public bool Status_NochEtwasZuErledigen => Status.NochEtwasZuErledigen;
        /// <summary>
        /// Plain view state with change notification; it is not copied to the POCO.
        /// </summary>
        bool _editedWhileFilterActive = false;
        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set
            {
                SetProperty(ref _editedWhileFilterActive, value);
            }
        }
        /// <summary>
        /// Sort key set from outside; nothing in this class computes it.
        /// </summary>
        public decimal PosNrSort { get; set; }
        public string PosNrAnzeige => "";
        RechnungskontrolleCommon.BelegStatus _status;
        public RechnungskontrolleCommon.BelegStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
        /// <summary>
        /// For a surcharge, the expected value is simply its net value.
        /// </summary>
        public decimal? Expected_Wert => NettoWert;
        /// <summary>
        /// A surcharge has no quantity, so both quantity members are zero and Diff_Menge is always
        /// 0 - 0 = 0.
        /// </summary>
        public decimal Menge => 0m;
        public decimal Matches_Menge => 0m;
        public decimal Diff_Menge => Matches_Menge - Menge;
        /// <summary>
        /// Matched surcharges count with their full net value. With NettoWert 12.50 and IsMatched
        /// true, this gives 12.50; with IsMatched false, it gives 0.
        /// </summary>
        public decimal? Matches_Wert => IsMatched ? (decimal?)NettoWert : 0m;
        /// <summary>
        /// Continuing the example: matched gives 12.50 - 12.50 = 0, and unmatched leaves the whole
        /// 12.50 as difference.
        /// </summary>
        public decimal? Diff_Wert => NettoWert-Matches_Wert;
        /// <summary>
        /// Price, charge, code and document members return fixed zero, false or empty values, so
        /// these columns stay blank for every surcharge row.
        /// </summary>
        public decimal NettoPreis => 0m;
        public bool IstBilliger => false;
        public decimal Matches_Preis => 0m;
        public decimal AVPDisplay => 0m;
        public bool IstAVPAusland => false;
        public string Code => "";
        public string KisteFormatted => "";
        public string Charge => "";
        public string ChargeDisplayed => "";
        public string Matches_Charge => "";
        public string BemerkungBeide => "";
        public bool IstDifferenz => false;
        /// <summary>
        /// Always true for this type.
        /// </summary>
        public bool IstZuschlag => true;
        /// <summary>
        /// Approval depends only on the date; FreigegebenDurch is not consulted.
        /// </summary>
        public bool Freigegeben => FreigegebenAm.HasValue;
        /// <summary>
        /// Null when no approving user is set.
        /// </summary>
        public string FreigabeBenutzer => FreigegebenDurch?.LoginName;
        bool _isBelegPinned;
        public bool IsBelegPinned
        {
            get { return _isBelegPinned; }
            set
            {
                SetProperty(ref _isBelegPinned, value);
            }
        }
        public bool EigeneDokumenteVorhanden => false;
        public bool ShowDokumentStatusSymbol => false;
        /// <summary>
        /// Requires Position to be set; with a null Position, reading Kopf or KopfFull throws.
        /// </summary>
        public AlphascheinVM Kopf => Position.KopfFull;
        public AlphascheinVM KopfFull => Position.KopfFull; // Pseudo-Eigenschaft der Sortierungsmanagement-View
        public bool IsMergedManually => false;
        public bool IsEqualKey(IIdentifyVM other)
        {
            // The exact runtime type must match, so a derived type never counts as equal.
            if (other == null || other.GetType() != this.GetType())
                return false;
            var otherTyped = (AlphascheinPositionZuschlagVM)other;
            // Before the server assigns an Id, two surcharges count as the same entry when they
            // share the parent position Id and the description; a missing parent position counts
            // as having no Id.
            if (Id == 0 || otherTyped.Id == 0) // noch nicht in der DB (= keine Daten vom Server geladen)
                return Position?.Id == otherTyped.Position?.Id && Bezeichnung == otherTyped.Bezeichnung;
            // Once both sides have a database Id, the comparison is left to the POCO's own key
            // check.
            return otherTyped.Poco.EqualsKey(Poco);
        }
        /// <summary>
        /// Content for the matching tooltip, initialised empty in the constructor.
        /// </summary>
        public Controls.MatchInfoTooltipContent MatchingInformation { get; set; }
    }
}
