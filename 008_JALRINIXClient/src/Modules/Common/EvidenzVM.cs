/*
 * Wraps an EvidenzPoco as a bindable view model. Plain properties read and write the Poco
 * directly. Each referenced Poco is wrapped once in its own view model when the object is built.
 * The value setters write to the Poco, call UpdateCalcedFields and then raise their change
 * notification. The override UpdateCalcedFields_ManualPost rebuilds the EvidenzStatus, the system
 * remark and the lower-case search text. Display texts such as Artikel, BelegnummerMitTyp and
 * BemerkungBeide are computed on each read from Status and the wrapped references, so Status has
 * to be current before Suchtext is built.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml.Linq;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Plain properties have no backing fields of their own; only the wrapped references and the
    /// derived values are stored here.
    /// </summary>
    public class EvidenzVM : BackedViewModel<EvidenzPoco>, IIdentifyVM
    {
        /// <summary>
        /// Starts from a fresh EvidenzPoco, so every reference wrapper built by the other
        /// constructor is left null.
        /// </summary>
        public EvidenzVM() : this(new EvidenzPoco())
        {
        }

        public EvidenzVM(EvidenzPoco poco)
            : base(poco)
        {
            // The wrappers are assigned to their fields directly rather than through the private
            // setters, so the setter callbacks that write back into the Poco do not run while the
            // object is being built; a null reference in the Poco stays null here.
            _AngelegtVon = Poco.AngelegtVon == null ? null : new UserVM(Poco.AngelegtVon);
            _ErledigtVon = Poco.ErledigtVon == null ? null : new UserVM(Poco.ErledigtVon);
            _ErledigtDurch = Poco.ErledigtDurch == null ? null : new AlphascheinPositionVM(Poco.ErledigtDurch);
            // Referenced Evidenz entries go through this same constructor, so each one wraps its
            // own references and computes its own status in turn, following the
            // ErledigtDurchEvidenz and ZuEvidenz links through the Poco graph.
            _ErledigtDurchEvidenz = Poco.ErledigtDurchEvidenz == null ? null : new EvidenzVM(Poco.ErledigtDurchEvidenz);
            _ZuPosition = Poco.ZuPosition == null ? null : new AlphascheinPositionVM(Poco.ZuPosition);
            _ZuUeberlieferung = Poco.ZuUeberlieferung == null ? null : new AlphascheinPositionVM(Poco.ZuUeberlieferung);
            _ZuAlphaschein = Poco.ZuAlphaschein == null ? null : new AlphascheinVM(Poco.ZuAlphaschein);
            _ZuTageslieferschein = Poco.ZuTageslieferschein == null ? null : new TageslieferscheinVM(Poco.ZuTageslieferschein);
            _ZuGutschrift = Poco.ZuGutschrift == null ? null : new GutschriftVM(Poco.ZuGutschrift);
            _ZuRetoure = Poco.ZuRetoure == null ? null : new RetoureVM(Poco.ZuRetoure);
            _ZuEvidenz = Poco.ZuEvidenz == null ? null : new EvidenzVM(Poco.ZuEvidenz);
            _Vertriebsweg = Poco.Vertriebsweg == null ? null : new VertriebswegVM(Poco.Vertriebsweg);
            _RekoLieferant = Poco.RekoLieferant == null ? null : new ArchiveNodeVM(Poco.RekoLieferant);
            // Called once after all wrappers exist, because the status, Artikel and search text
            // read ZuPosition, ZuRetoure and the other wrapped references.
            UpdateCalcedFields();
        }

        #region Properties
        #region Normal Property
        public int Id
        {
            get { return Poco.Id; }
            set
            {
                // Equality is checked first, so assigning the same value again neither recomputes
                // the derived fields nor raises a notification; the plain properties below follow
                // the same write, recompute, notify order.
                if (EqualityComparer<int>.Default.Equals(Poco.Id, value) == false)
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
        }

        public System.DateTime Datum
        {
            get { return Poco.Datum; }
            set
            {
                if (EqualityComparer<System.DateTime>.Default.Equals(Poco.Datum, value) == false)
                {
                    Poco.Datum = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Datum");
                }
            }
        }

        public Nullable<System.DateTime> Termin
        {
            get { return Poco.Termin; }
            set
            {
                // The default comparer for a nullable treats two nulls as equal, so clearing an
                // already empty Termin does nothing.
                if (EqualityComparer<Nullable<System.DateTime>>.Default.Equals(Poco.Termin, value) == false)
                {
                    Poco.Termin = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Termin");
                }
            }
        }

        public EvidenzArt Art
        {
            get { return Poco.Art; }
            set
            {
                if (EqualityComparer<EvidenzArt>.Default.Equals(Poco.Art, value) == false)
                {
                    Poco.Art = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Art");
                }
            }
        }

        public Nullable<decimal> Menge
        {
            get { return Poco.Menge; }
            set
            {
                if (EqualityComparer<Nullable<decimal>>.Default.Equals(Poco.Menge, value) == false)
                {
                    Poco.Menge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Menge");
                }
            }
        }

        public Nullable<decimal> Betrag
        {
            get { return Poco.Betrag; }
            set
            {
                if (EqualityComparer<Nullable<decimal>>.Default.Equals(Poco.Betrag, value) == false)
                {
                    Poco.Betrag = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Betrag");
                }
            }
        }

        public string Bemerkung
        {
            get { return Poco.Bemerkung; }
            set
            {
                // String equality here is ordinal and case-sensitive, so changing only the case of
                // Bemerkung counts as a change.
                if (EqualityComparer<string>.Default.Equals(Poco.Bemerkung, value) == false)
                {
                    Poco.Bemerkung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Bemerkung");
                }
            }
        }

        public string Reklamationsgrund
        {
            get { return Poco.Reklamationsgrund; }
            set
            {
                if (EqualityComparer<string>.Default.Equals(Poco.Reklamationsgrund, value) == false)
                {
                    Poco.Reklamationsgrund = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Reklamationsgrund");
                }
            }
        }

        #endregion

        #region CompoundProperty

        private UserVM _AngelegtVon = null;
        public UserVM AngelegtVon
        {
            get { return _AngelegtVon; }
            // The callback mirrors the wrapper into the Poco, storing null when the wrapper is
            // cleared, and then recomputes; the setter is private, so from outside these
            // references only come in through the constructor.
            private set { SetProperty(ref _AngelegtVon, value, () => { Poco.AngelegtVon = _AngelegtVon?.Poco; UpdateCalcedFields(); }); }
        }

        private UserVM _ErledigtVon = null;
        public UserVM ErledigtVon
        {
            get { return _ErledigtVon; }
            private set { SetProperty(ref _ErledigtVon, value, () => { Poco.ErledigtVon = _ErledigtVon?.Poco; UpdateCalcedFields(); }); }
        }

        private AlphascheinPositionVM _ErledigtDurch = null;
        public AlphascheinPositionVM ErledigtDurch
        {
            get { return _ErledigtDurch; }
            private set { SetProperty(ref _ErledigtDurch, value, () => { Poco.ErledigtDurch = _ErledigtDurch?.Poco; UpdateCalcedFields(); }); }
        }

        private EvidenzVM _ErledigtDurchEvidenz = null;
        public EvidenzVM ErledigtDurchEvidenz
        {
            get { return _ErledigtDurchEvidenz; }
            private set { SetProperty(ref _ErledigtDurchEvidenz, value, () => { Poco.ErledigtDurchEvidenz = _ErledigtDurchEvidenz?.Poco; UpdateCalcedFields(); }); }
        }

        /// <summary>
        /// Drives IstGestrichen: any value, even a future one, marks the entry as struck, and
        /// ErledigtVonLoginName shows "(autom.)" when it is set without ErledigtVon.
        /// </summary>
        public Nullable<System.DateTime> ErledigtAm
        {
            get { return Poco.ErledigtAm; }
            set
            {
                if (EqualityComparer<Nullable<System.DateTime>>.Default.Equals(Poco.ErledigtAm, value) == false)
                {
                    Poco.ErledigtAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ErledigtAm");
                }
            }
        }

        private AlphascheinPositionVM _ZuPosition = null;
        public AlphascheinPositionVM ZuPosition
        {
            get { return _ZuPosition; }
            private set { SetProperty(ref _ZuPosition, value, () => { Poco.ZuPosition = _ZuPosition?.Poco; UpdateCalcedFields(); }); }
        }

        private AlphascheinPositionVM _ZuUeberlieferung = null;
        public AlphascheinPositionVM ZuUeberlieferung
        {
            get { return _ZuUeberlieferung; }
            private set { SetProperty(ref _ZuUeberlieferung, value, () => { Poco.ZuUeberlieferung = _ZuUeberlieferung?.Poco; UpdateCalcedFields(); }); }
        }

        private AlphascheinVM _ZuAlphaschein = null;
        public AlphascheinVM ZuAlphaschein
        {
            get { return _ZuAlphaschein; }
            private set { SetProperty(ref _ZuAlphaschein, value, () => { Poco.ZuAlphaschein = _ZuAlphaschein?.Poco; UpdateCalcedFields(); }); }
        }

        private TageslieferscheinVM _ZuTageslieferschein = null;
        public TageslieferscheinVM ZuTageslieferschein
        {
            get { return _ZuTageslieferschein; }
            private set { SetProperty(ref _ZuTageslieferschein, value, () => { Poco.ZuTageslieferschein = _ZuTageslieferschein?.Poco; UpdateCalcedFields(); }); }
        }

        private GutschriftVM _ZuGutschrift = null;
        public GutschriftVM ZuGutschrift
        {
            get { return _ZuGutschrift; }
            private set { SetProperty(ref _ZuGutschrift, value, () => { Poco.ZuGutschrift = _ZuGutschrift?.Poco; UpdateCalcedFields(); }); }
        }

        private RetoureVM _ZuRetoure = null;
        public RetoureVM ZuRetoure
        {
            get { return _ZuRetoure; }
            private set { SetProperty(ref _ZuRetoure, value, () => { Poco.ZuRetoure = _ZuRetoure?.Poco; UpdateCalcedFields(); }); }
        }

        private EvidenzVM _ZuEvidenz = null;
        public EvidenzVM ZuEvidenz
        {
            get { return _ZuEvidenz; }
            private set { SetProperty(ref _ZuEvidenz, value, () => { Poco.ZuEvidenz = _ZuEvidenz?.Poco; UpdateCalcedFields(); }); }
        }

        private VertriebswegVM _Vertriebsweg = null;
        public VertriebswegVM Vertriebsweg
        {
            get { return _Vertriebsweg; }
            private set { SetProperty(ref _Vertriebsweg, value, () => { Poco.Vertriebsweg = _Vertriebsweg?.Poco; UpdateCalcedFields(); }); }
        }
		
		#region BoolProperty
		public bool KannStreichen
        {
            get { return Poco.KannStreichen; }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(Poco.KannStreichen, value) == false)
                {
                    Poco.KannStreichen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("KannStreichen");
                    // The text is computed from the flag and has no setter, so it must be notified
                    // here as well; setting true makes it read "Ja".
                    RaisePropertyChanged("KannStreichen_EnumText");
                }
            }
        }
        public string KannStreichen_EnumText
        {
            get
            {
                return KannStreichen ? "Ja" : "Nein";
            }
        }
		#endregion
		
		#region BoolProperty
		public bool IstFolgeevidenz
        {
            get { return Poco.IstFolgeevidenz; }
            set
            {
                if (EqualityComparer<bool>.Default.Equals(Poco.IstFolgeevidenz, value) == false)
                {
                    Poco.IstFolgeevidenz = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IstFolgeevidenz");
                    RaisePropertyChanged("IstFolgeevidenz_EnumText");
                }
            }
        }
        public string IstFolgeevidenz_EnumText
        {
            get
            {
                return IstFolgeevidenz ? "Ja" : "Nein";
            }
        }
		#endregion
		
        public Nullable<ZuschlagTyp> ZuschlagTyp
        {
            get { return Poco.ZuschlagTyp; }
            set
            {
                if (EqualityComparer<Nullable<ZuschlagTyp>>.Default.Equals(Poco.ZuschlagTyp, value) == false)
                {
                    Poco.ZuschlagTyp = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ZuschlagTyp");
                }
            }
        }

        /// <summary>
        /// Any value above zero adds a sentence with this count to Systembemerkung on the next
        /// recompute.
        /// </summary>
        public decimal StueckFolgeevidenz
        {
            get { return Poco.StueckFolgeevidenz; }
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(Poco.StueckFolgeevidenz, value) == false)
                {
                    Poco.StueckFolgeevidenz = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("StueckFolgeevidenz");
                }
            }
        }

        /// <summary>
        /// EigeneDokumenteVorhanden depends on this count but is notified only inside
        /// UpdateCalcedFields_ManualPost, not by this setter.
        /// </summary>
        public int EigeneDokumente
        {
            get { return Poco.EigeneDokumente; }
            set
            {
                if (EqualityComparer<int>.Default.Equals(Poco.EigeneDokumente, value) == false)
                {
                    Poco.EigeneDokumente = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("EigeneDokumente");
                }
            }
        }

		
		private ArchiveNodeVM _RekoLieferant = null;
        public ArchiveNodeVM RekoLieferant
        {
            get { return _RekoLieferant; }
            private set { SetProperty(ref _RekoLieferant, value, () => { Poco.RekoLieferant = _RekoLieferant?.Poco; UpdateCalcedFields(); }); }
        }
		#endregion
		#endregion
		
		#region Calced Fields
        /// <summary>
        /// Rebuilds derived state in a fixed order: status first, then Systembemerkung, then the
        /// search text. Artikel and BemerkungBeide, which the search text reads, depend on both the
        /// new status and the new remark.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            // EvidenzStatus is a struct, so Status returns a copy. Its fields cannot be assigned
            // through the property. The flags are set on a local copy and written back in one
            // assignment, which raises a single Status notification.
            var status = Status;
            status._istGestrichen = ErledigtAm.HasValue;
            // Only these five count as a reference; ZuEvidenz, ZuUeberlieferung and Vertriebsweg
            // do not.
            status._hatReferenz = ZuPosition != null
                                  || ZuRetoure != null
                                  || ZuAlphaschein != null
                                  || ZuGutschrift != null
                                  || ZuTageslieferschein != null;
            status._vorschlagVorhanden = KannStreichen;
            // Needs both an end date and a linked closing document; an entry with ErledigtDurch
            // set but no ErledigtAm counts as neither struck nor assigned.
            status._erledigtZugeordnet = status._istGestrichen && (ErledigtDurch != null
                                                                   || ErledigtDurchEvidenz != null);
            // Id 0, as shown by IdLabel "Neu", or any negative Id blocks editing of the remark
            // and, through the next rule, of the entry itself.
            status._canViewOrEditBemerkung = Id > 0;
            // All three conditions must hold; for example a struck entry with Id 12 and no
            // reference may edit its remark but not the rest.
            status._canViewOrEditEvidenz = !status._hatReferenz
                                           && status._canViewOrEditBemerkung
                                           && !status._istGestrichen;
            Status = status;
            var sb = new StringBuilder();
            if (IstFolgeevidenz)
                sb.Append("Folgeevidenz | ");
            // The "#,#" format groups thousands by the current culture and shows no decimals, so
            // 2.6 pieces are written as 3.
            if (StueckFolgeevidenz > 0)
                sb.Append("Folgeevidenz über " + StueckFolgeevidenz.ToString("#,#") + " Stk angelegt | ");
            // Each part ends in " | ", and the last three characters are cut so no separator
            // trails. With both flags set and 1500 pieces, the result is "Folgeevidenz |
            // Folgeevidenz über 1.500 Stk angelegt" under dot grouping. An empty builder gives
            // null, not an empty string.
            Systembemerkung = sb.Length > 0 ? sb.Remove(sb.Length - 3, 3).ToString() : null;
            UpdateSuchtext();
            // Both properties are computed on read from values whose own setters do not notify
            // them, so they are raised here after every recompute.
            RaisePropertyChanged("IsActive");
            RaisePropertyChanged("EigeneDokumenteVorhanden");
        }

        /// <summary>
        /// Builds a lower-cased, space-separated text from the displayed columns. A Poco that holds
        /// only its key, or whose Art still has the enum's default value, gets an empty text.
        /// </summary>
        private void UpdateSuchtext()
        {
            var sb = new StringBuilder();
            if(!Poco.IsKeyOnly && Poco.Art != default)
            {
                // A null part appends nothing, but its following space is still added, so the text
                // can contain runs of spaces.
                sb.Append(Artikel);
                sb.Append(" ");
                sb.Append(BemerkungBeide);
                sb.Append(" ");
                sb.Append(Forderung);
                sb.Append(" ");
                if(Betrag.HasValue)
                {
                    // Two decimals with the current culture's separator, e.g. 12.5 becomes "12.50"
                    // or "12,50"; without a Betrag neither the number nor its space is added.
                    sb.Append(Betrag.Value.ToString("0.00"));
                    sb.Append(" ");
                }
                sb.Append(BelegnummerMitTyp);
                sb.Append(" ");
                sb.Append(ErledigtBelegnummerMitTyp);
                sb.Append(" ");
                sb.Append(ZuPosition?.PZN);
                sb.Append(" ");
            }
            // ToLower uses the current culture's casing rules.
            Suchtext = sb.ToString().ToLower();
        }
        #endregion
		
		#region IIdentifyVM

        /// <summary>
        /// Matches only when the runtime types are identical, so a subclass never equals an
        /// EvidenzVM; null gives false, and the key test itself is left to Poco.EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null
                   && other.GetType() == GetType()
                   && ((EvidenzVM)other).Poco.EqualsKey(Poco);
        }

        #endregion

        #region Zusatzfunktionalität

        private bool _editedWhileFilterActive = false;
        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set { SetProperty(ref _editedWhileFilterActive, value); }
        }

        /// <summary>
        /// Snapshot of the derived flags; the public fields are written in
        /// UpdateCalcedFields_ManualPost and read through the matching properties.
        /// </summary>
        public struct EvidenzStatus
        {
            public bool _istGestrichen;
            public bool IstGestrichen => _istGestrichen;

            public bool _hatReferenz;
            public bool HatReferenz => _hatReferenz;

            public bool _vorschlagVorhanden;
            public bool VorschlagVorhanden => _vorschlagVorhanden;

            public bool _erledigtZugeordnet;
            public bool ErledigtZugeordnet => _erledigtZugeordnet;

            public bool _canViewOrEditBemerkung;
            public bool CanViewOrEditBemerkung => _canViewOrEditBemerkung;

            public bool _canViewOrEditStreichen;
            public bool CanViewOrEditStreichen => _canViewOrEditStreichen;

            public bool _canViewOrEditEvidenz;
            public bool CanViewOrEditEvidenz => _canViewOrEditEvidenz;

            /// <summary>
            /// The text always starts with "Gestrichen, " or "Offen, ", so a trailing comma and
            /// space are always there to remove; a struck entry with a reference gives "Gestrichen,
            /// Auslösender Beleg vorhanden".
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                if (IstGestrichen)
                    sb.Append("Gestrichen, ");
                else
                    sb.Append("Offen, ");
                if (HatReferenz)
                    sb.Append("Auslösender Beleg vorhanden, ");
                if (VorschlagVorhanden)
                    sb.Append("Vorschlag vorhanden, ");
                if (ErledigtZugeordnet)
                    sb.Append("Streichender Beleg vorhanden, ");
                return sb.Remove(sb.Length - 2, 2).ToString();
            }
        }

        /// <summary>
        /// Falls back to Bemerkung and replaces it only when the status has a reference. Checks run
        /// in the order ZuPosition, ZuRetoure, ZuTageslieferschein, so a reference by ZuAlphaschein
        /// or ZuGutschrift alone keeps the Bemerkung.
        /// </summary>
        public string Artikel
        {
            get
            {
                var artikel = Bemerkung;
                if (Status.HatReferenz)
                {
                    if (ZuPosition != null)
                    {
                        artikel = ZuPosition?.Bezeichnung;
                    }
                    else if (ZuRetoure != null)
                    {
                        artikel = ZuRetoure?.Bezeichnung;
                    }
                    else if (ZuTageslieferschein != null)
                    {
                        if (ZuAlphaschein != null)
                        {
                            // With ZuschlagTyp null and Belegnummer "123456" the text is "  LS
                            // ...456"; a null ZuschlagTyp adds nothing, but the two spaces remain.
                            // An empty Belegnummer keeps the Bemerkung.
                            if (!string.IsNullOrEmpty(ZuAlphaschein.Belegnummer))
                            {
                                // This keeps only the last three characters of the document
                                // number; a shorter number is shown as it is. The two spaces after
                                // the surcharge type are part of the shown text.
                                artikel = ZuschlagTyp + "  LS ..." + (ZuAlphaschein.Belegnummer?.Length >= 3 ? ZuAlphaschein.Belegnummer.Substring(ZuAlphaschein.Belegnummer.Length - 3) : ZuAlphaschein.Belegnummer);
                            }
                        }
                        else
                        {
                            // Without a ZuAlphaschein only Mindermengenzuschlag gives a fixed
                            // text; any other type, or none, keeps the Bemerkung.
                            if(ZuschlagTyp != null)
                            {
                                if (ZuschlagTyp == JALRINIX.Common.Model.ZuschlagTyp.Mindermengenzuschlag)
                                {
                                    artikel = "Mindermengenzuschlag";
                                }
                            }
                        }
                    }
                }
                return artikel;
            }
        }

        public string Bestellnummer => ZuPosition?.BestellNummer;

        public string Belegnummer
        {
            get
            {
                // The comparison with false is true both when the text is null and when it starts
                // with "Retoure", and both give "". Otherwise the last space-separated part is
                // returned, e.g. "GU 4711" gives "4711" and "???" stays "???".
                if (BelegnummerMitTyp?.StartsWith("Retoure") != false)
                    return "";
                return BelegnummerMitTyp.Split(' ').Last();
            }
        }

        /// <summary>
        /// Takes the first set reference in the order ZuEvidenz, ZuPosition, ZuAlphaschein,
        /// ZuTageslieferschein, ZuGutschrift, ZuRetoure and prefixes its number with a type code.
        /// "???" marks a case with no code, and no reference gives "".
        /// </summary>
        public string BelegnummerMitTyp
        {
            get
            {
                if (ZuEvidenz != null)
                {
                    return "Evidenz " + ZuEvidenz.Id.ToString();
                }
                if (ZuPosition != null)
                {
                    // A position whose head belongs to a Gutschrift takes its code from the
                    // Gutschrift type but its number from the head.
                    if (ZuPosition.Kopf?.Gutschrift != null)
                    {
                        switch (ZuPosition.Kopf.Gutschrift.Typ)
                        {
                            case GutschriftTyp.Angleichung:
                            case GutschriftTyp.Zeit:
                                return "GU " + ZuPosition.Kopf.Belegnummer;
                            case GutschriftTyp.Haengeware:
                            case GutschriftTyp.Streitig:
                                return "LA " + ZuPosition.Kopf.Belegnummer;
                            default:
                                return "???";
                        }
                    }
                    // If Kopf is null this returns null, which Belegnummer turns into "".
                    return ZuPosition.Kopf?.BelegnummerEvidenz;
                }
                if (ZuAlphaschein != null)
                {
                    // Only Rechnung gets "RG", Unbekannt gives "???" and any other type "SL"; a
                    // ZuAlphaschein without Tageslieferschein also gives "???".
                    if (ZuAlphaschein?.Tageslieferschein != null)
                    {
                        if (ZuAlphaschein.Tageslieferschein.Typ == TageslieferscheinTyp.Rechnung)
                            return "RG " + ZuAlphaschein.Tageslieferschein.Belegnummer;
                        if (ZuAlphaschein.Tageslieferschein.Typ == TageslieferscheinTyp.Unbekannt)
                            return "???";
                        return "SL " + ZuAlphaschein.Tageslieferschein.Belegnummer;
                    }
                    return "???";
                }
                if (ZuTageslieferschein != null)
                {
                    // A non-Rechnung Tageslieferschein with a Kopf is still shown as "RG" with the
                    // Kopf's number; only one without a Kopf gets "SL" and its own number.
                    if (ZuTageslieferschein.Typ == TageslieferscheinTyp.Rechnung)
                        return "RG " + ZuTageslieferschein.Belegnummer;
                    else if (ZuTageslieferschein.Kopf != null)
                        return "RG " + ZuTageslieferschein.Kopf.Belegnummer;
                    return "SL " + ZuTageslieferschein.Belegnummer;
                }
                if (ZuGutschrift != null)
                {
                    switch(ZuGutschrift.Typ)
                    {
                        case GutschriftTyp.Angleichung:
                        case GutschriftTyp.Zeit:
                            return "GU " + ZuGutschrift.Belegnummer;
                        case GutschriftTyp.Haengeware:
                        case GutschriftTyp.Streitig:
                            return "LA " + ZuGutschrift.Belegnummer;
                        default:
                            return "???";
                    }
                }
                if (ZuRetoure != null)
                {
                    // Vorgangsnummer 77 and ExterneNummer "A12" give "Retoure 77 (A12)"; a null
                    // external number is left out, but an empty one still adds " ()".
                    return "Retoure " + ZuRetoure.Vorgangsnummer +
                        (ZuRetoure.ExterneNummer != null ? " (" + ZuRetoure.ExterneNummer + ")" : "");
                }

                return "";
            }
        }

        /// <summary>
        /// ErledigtBelegnummerMitTyp returns a string on every path, so Split never sees null; "GU
        /// 815" gives "815" and "" gives "".
        /// </summary>
        public string ErledigtBelegnummer => ErledigtBelegnummerMitTyp.Split(' ').Last();

        public string ErledigtBelegnummerMitTyp
        {
            get
            {
                // ErledigtDurch takes precedence over ErledigtDurchEvidenz when both are set.
                if (ErledigtDurch != null)
                {
                    if (ErledigtDurch.Kopf?.Gutschrift != null)
                    {
                        switch (ErledigtDurch.Kopf.Gutschrift.Typ)
                        {
                            case GutschriftTyp.Angleichung:
                            case GutschriftTyp.Zeit:
                                // Unlike BelegnummerMitTyp, the number here is the Gutschrift's
                                // own, not the position head's.
                                return "GU " + ErledigtDurch?.Kopf?.Gutschrift?.Belegnummer;
                            case GutschriftTyp.Haengeware:
                            case GutschriftTyp.Streitig:
                                return "LA " + ErledigtDurch?.Kopf?.Gutschrift?.Belegnummer;
                            default:
                                return "???";
                        }
                    }
                    // With Kopf null the result is just "LS ", whose last part is empty.
                    return "LS " + ErledigtDurch?.Kopf?.Belegnummer;
                }
                if (ErledigtDurchEvidenz != null)
                {
                    return "Evidenz " + ErledigtDurchEvidenz.Id.ToString();
                }
                return "";
            }
        }

        public string Forderung => Poco.Forderung;

        public string AngelegtVonLoginName => AngelegtVon?.LoginName;
        public string ErledigtVonLoginName
        {
            get
            {
                // A struck entry with no user shows "(autom.)", an open one "".
                var erledigtVonLoginName = ErledigtVon?.LoginName;
                return erledigtVonLoginName!=null
                    ? erledigtVonLoginName
                    : (ErledigtAm.HasValue ? "(autom.)" : "");
            }
        }

        public string ArtikelMitPZN
        {
            get
            {
                if (PZN.HasValue)
                    return Artikel + " (PZN: " + PZN.ToString() + ")";
                else
                    return Artikel + " (keine PZN)";
            }
        }

        /// <summary>
        /// The position's PZN is preferred; the return's is used only when there is no position or
        /// its PZN is null.
        /// </summary>
        public int? PZN => ZuPosition?.PZN ?? ZuRetoure?.PZN;

        public string BemerkungBeide => GetBemerkung();

        private string _systembemerkung;
        public string Systembemerkung
        {
            get => _systembemerkung;
            set => SetProperty(ref _systembemerkung, value);
        }

        /// <summary>
        /// With a reference, Artikel shows the referenced item, so the user remark is joined to the
        /// system remark with " | ". Without one, Artikel already shows Bemerkung, so only
        /// Systembemerkung is returned, possibly null. "Folgeevidenz" and "bitte prüfen" give
        /// "Folgeevidenz | bitte prüfen".
        /// </summary>
        private string GetBemerkung()
        {
            if (Status.HatReferenz)
            {
                var combinedBemerkung = string.Empty;
                if (!string.IsNullOrEmpty(Systembemerkung))
                {
                    combinedBemerkung += Systembemerkung;
                    if (!string.IsNullOrEmpty(Bemerkung))
                        combinedBemerkung += " | " + Bemerkung;
                }
                else
                {
                    // Appending a null Bemerkung leaves an empty string rather than null.
                    combinedBemerkung += Bemerkung;
                }

                return combinedBemerkung;
            }

            return Systembemerkung;
        }

        public bool EigeneDokumenteVorhanden => EigeneDokumente > 0;

        private string _suchtext;
        public string Suchtext
        {
            get => _suchtext;
            set => SetProperty(ref _suchtext, value);
        }

        /// <summary>
        /// Replaced as a whole by UpdateCalcedFields_ManualPost; a default value has every flag
        /// false.
        /// </summary>
        private EvidenzStatus _status;
        public EvidenzStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// The lifted comparison is false for a null Termin, so an entry without a date is never
        /// overdue. A Termin earlier today is compared with midnight and is not overdue either.
        /// </summary>
        public bool TerminAbgelaufen => !Status.IstGestrichen && Termin < DateTime.Today;

        public string IdLabel => Id == 0 ? "Neu" : Id.ToString();

        /// <summary>
        /// A whitespace-only Bemerkung counts as empty; Art, Id and the references are not checked.
        /// </summary>
        public bool IsCompletelyEmpty => !Menge.HasValue && !Betrag.HasValue && string.IsNullOrWhiteSpace(Bemerkung) && !Termin.HasValue;

        private bool _isEditable = true;
        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        private bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                // SetProperty reports whether the value changed, and IsActive, which depends on
                // this flag, is re-raised only then.
                if (SetProperty(ref _isHighlighted, value))
                    RaisePropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Null amounts count as zero: Menge 0 with Betrag null is inactive unless highlighted,
        /// while Betrag -5 is active.
        /// </summary>
        public bool IsActive => IsHighlighted || Menge.GetValueOrDefault() != 0 || Betrag.GetValueOrDefault() != 0;

        public string DisabledTooltip { get; internal set; }

        #endregion
    }
}
