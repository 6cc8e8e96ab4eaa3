/*
 * Presents one proposed pairing between an evidence entry and either a document position line or a
 * return evidence, wrapping an EvidenzMatchPoco for data binding. The constructor wraps the POCO's
 * three related records in child view models, and each flag or relation setter writes back into
 * the POCO and then calls UpdateCalcedFields. InfoType picks which side of the pairing the display
 * strings (article, quantity or amount, date, tooltips) describe. The
 * UpdateCalcedFields_ManualPost override derives the match flags and the warning text, while four
 * toggle commands and UpdateStatus keep Status in step with the OK and NOK buttons, all gated by
 * IsOKEnabled.
 */
using QUAVABEX.UI.Base;
using QUAVABEX.UI.Base.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;
using System.Threading.Tasks;
using JALRINIX.Client.Converter;

namespace JALRINIX.Client.Modules.Common
{
    public class EvidenzMatchVM : BackedViewModel<EvidenzMatchPoco>
    {
        #region Fields
        /// <summary>
        /// Child view models wrapping the POCO's relations; each stays null when the POCO has no
        /// such record, and the relation setters copy the child's Poco back so both views agree.
        /// </summary>
        private EvidenzVM _Evidenz;
        private AlphascheinPositionVM _AlphascheinPosition;
        private EvidenzVM _EvidenzRetoure;
        /// <summary>
        /// Holds the open remainder text set from outside; nothing in this class computes it.
        /// </summary>
        private string _forderungMengeBetragOffen;
        /// <summary>
        /// Check states of the OK and NOK toggles; UpdateStatus turns them into Status and
        /// InitStatus sets them from it.
        /// </summary>
        private bool _OKButtonIsChecked = false;
        private bool _NOKButtonIsChecked = false;
        private EvidenzMatchInfoType _infoType;
        private string _tooltipWarning;

        /// <summary>
        /// Bound to the checked and unchecked events of the two toggles; all four use IsOKEnabled
        /// as their can-execute test.
        /// </summary>
        public AsyncDelegateCommand OKButtonCheckedCommand { get; }
        public AsyncDelegateCommand OKButtonUncheckedCommand { get; }
        public AsyncDelegateCommand NOKButtonCheckedCommand { get; }
        public AsyncDelegateCommand NOKButtonUncheckedCommand { get; }
        #endregion
        #region Contructor
        /// <summary>
        /// Starts from an empty POCO, so all three relations begin as null.
        /// </summary>
        public EvidenzMatchVM() : this(new EvidenzMatchPoco())
        {
        }
        public EvidenzMatchVM(EvidenzMatchPoco poco)
           : base(poco)
        {
            // Wraps only the relations that exist, so later code must handle a null position or
            // return evidence.
            _Evidenz = Poco.Evidenz != null ? new EvidenzVM(Poco.Evidenz) : null;
            _AlphascheinPosition = Poco.AlphascheinPosition != null ? new AlphascheinPositionVM(Poco.AlphascheinPosition) : null;
            _EvidenzRetoure = Poco.EvidenzRetoure != null ? new EvidenzVM(Poco.EvidenzRetoure) : null;
            // Computes the derived fields once before the commands are created, so a freshly built
            // match already has its flags filled.
            UpdateCalcedFields();

            OKButtonCheckedCommand = new AsyncDelegateCommand(ExecuteOKChecked, CanExecuteOK);
            OKButtonUncheckedCommand = new AsyncDelegateCommand(ExecuteOKUnchecked, CanExecuteOK);
            NOKButtonCheckedCommand = new AsyncDelegateCommand(ExecuteNOKChecked, CanExecuteNOK);
            NOKButtonUncheckedCommand = new AsyncDelegateCommand(ExecuteNOKUnchecked, CanExecuteNOK);
        }
        #endregion
        #region Primitive Properties
        public int Id
        {
            get { return Poco.Id; }
            set
            {
                // Writes and notifies only on a real change, so setting the same Id again costs
                // nothing and fires no event.
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
        }

        public EvidenzMatchStatus Status
        {
            get { return Poco.Status; }
            set
            {
                if (!EqualityComparer<EvidenzMatchStatus>.Default.Equals(Poco.Status, value))
                {
                    // UpdateStatus goes through this setter, so every button toggle that changes
                    // the status also refreshes the derived fields.
                    Poco.Status = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Status");
                }
            }
        }
        #endregion
        #region Single Relations

        public EvidenzVM Evidenz
        {
            get { return _Evidenz; }
            private set
            {
                // SetProperty runs the callback after storing the new child, so the POCO relation
                // follows it; assigning null clears the POCO relation too.
                SetProperty(ref _Evidenz, value,
                () =>
                {
                    Poco.Evidenz = _Evidenz?.Poco;
                    UpdateCalcedFields();
                }, () => Evidenz);                
            }
        }

        public AlphascheinPositionVM AlphascheinPosition
        {
            get { return _AlphascheinPosition; }
            private set {
                SetProperty(ref _AlphascheinPosition, value,
                () =>
                {
                    Poco.AlphascheinPosition = _AlphascheinPosition?.Poco;
                    UpdateCalcedFields();
                }, () => AlphascheinPosition);
            }
        }

        public EvidenzVM EvidenzRetoure
        {
            get { return _EvidenzRetoure; }
            private set
            {
                SetProperty(ref _EvidenzRetoure, value,
                () =>
                {
                    Poco.EvidenzRetoure = _EvidenzRetoure?.Poco;
                    UpdateCalcedFields();
                }, () => EvidenzRetoure);
            }
        }
        #endregion
        #region Calculated Properties
        public EvidenzMatchArt Art
        {
            get { return Poco.Art; }
            set
            {
                if (!EqualityComparer<EvidenzMatchArt>.Default.Equals(Poco.Art, value))
                {
                    // Like the other flag setters, this stores into the POCO first and only then
                    // recalculates and notifies.
                    Poco.Art = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Art");
                }
            }
        }

        public bool IsValidMatch
        {
            get { return Poco.IsValidMatch; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IsValidMatch, value))
                {
                    Poco.IsValidMatch = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IsValidMatch");
                    // The text twin is raised here as well, because it has no setter of its own
                    // and would otherwise keep showing the old value.
                    RaisePropertyChanged("IsValidMatch_EnumText");
                }
            }
        }

        /// <summary>
        /// Display form of the flag: false gives "Nein", true gives "Ja". The other _EnumText
        /// properties below follow the same rule.
        /// </summary>
        public string IsValidMatch_EnumText
        {
            get
            {
                if (IsValidMatch == false)
                    return "Nein";
                else
                    return "Ja";
            }
        }

        public bool ArtikelMatches
        {
            get { return Poco.ArtikelMatches; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.ArtikelMatches, value))
                {
                    Poco.ArtikelMatches = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ArtikelMatches");
                    RaisePropertyChanged("ArtikelMatches_EnumText");
                }
            }
        }

        public string ArtikelMatches_EnumText
        {
            get
            {
                if (ArtikelMatches == false)
                    return "Nein";
                else
                    return "Ja";
            }
        }

        public bool ArtMatches
        {
            get { return Poco.ArtMatches; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.ArtMatches, value))
                {
                    // UpdateCalcedFields_ManualPost assigns this flag, so when the value changes
                    // the setter triggers UpdateCalcedFields again from inside that method.
                    Poco.ArtMatches = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ArtMatches");
                    RaisePropertyChanged("ArtMatches_EnumText");
                }
            }
        }

        public string ArtMatches_EnumText
        {
            get
            {
                if (ArtMatches == false)
                    return "Nein";
                else
                    return "Ja";
            }
        }

        public bool IsNonNB
        {
            get { return Poco.IsNonNB; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IsNonNB, value))
                {
                    Poco.IsNonNB = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IsNonNB");
                    RaisePropertyChanged("IsNonNB_EnumText");
                }
            }
        }

        public string IsNonNB_EnumText
        {
            get
            {
                if (IsNonNB == false)
                    return "Nein";
                else
                    return "Ja";
            }
        }

        public bool IsMengeBetragOffenOk
        {
            get { return Poco.IsMengeBetragOffenOk; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IsMengeBetragOffenOk, value))
                {
                    Poco.IsMengeBetragOffenOk = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("IsMengeBetragOffenOk");
                    RaisePropertyChanged("IsMengeBetragOffenOk_EnumText");
                }
            }
        }

        public string IsMengeBetragOffenOk_EnumText
        {
            get
            {
                if (IsMengeBetragOffenOk == false)
                    return "Nein";
                else
                    return "Ja";
            }
        }

        /// <summary>
        /// These shortcuts read Evidenz directly and therefore assume the match always carries an
        /// evidence.
        /// </summary>
        public int EvidenzId => Evidenz.Id;

        /// <summary>
        /// Formats the evidence date as day.month.year, e.g. 5 March 2024 becomes "05.03.2024".
        /// </summary>
        public string EvidenzAngelegtAm => Evidenz.Datum.ToString("dd.MM.yyyy");
        

        public string Belegnummer => Evidenz.BelegnummerMitTyp;

        public string Bemerkung
        {
            get
            {
                // The evidence side shows the evidence's remark; the document side prefers the
                // position's remark and falls back to the return evidence; any other case gives
                // null.
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        return Evidenz.BemerkungBeide;
                    case EvidenzMatchInfoType.Beleg:
                        if (AlphascheinPosition != null)
                        {
                            return AlphascheinPosition.BemerkungBeide;
                        }
                        else if(EvidenzRetoure != null)
                        {
                            return EvidenzRetoure.BemerkungBeide;
                        }
                        break;
                }

                return null;
            }
        }

        public string BemerkungTrimmed
        {
            get
            {
                // Splits on CRLF before CR and LF, so a Windows line break counts as a single
                // break; "a\r\nb" gives ["a","b"] and the result "a...". A null remark fails the
                // pattern and is returned as null.
                if (Bemerkung?.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None) is string[] bemerkung)
                {
                    // A single line is shown unchanged, an empty remark included.
                    if (bemerkung.Length > 1)
                    {
                        return $"{bemerkung[0]}...";
                    }
                    else
                    {
                        return bemerkung[0];
                    }
                }

                return Bemerkung;
            }
        }

        public string Artikel
        {
            get
            {
                switch(InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        // On the evidence side a missing article is replaced by a placeholder
                        // text.
                        return Evidenz.Artikel ?? "(unbekannter Artikel)";
                    case EvidenzMatchInfoType.Beleg:
                        // On the document side the position's name comes first, then the return
                        // evidence's article, and last the evidence's own article.
                        return AlphascheinPosition?.Bezeichnung ??
                               EvidenzRetoure?.Artikel ??
                               Evidenz.Artikel;
                }

                return null;
            }
        }

        public string ForderungMengeBetrag
        {
            get
            {
                // The switch picks quantity, amount and the special flag from the side InfoType
                // names; the second switch then decides by the evidence type whether pieces or an
                // amount are shown.
                decimal? Menge;
                decimal? Betrag;
                bool IstGrossverteilerSpecial;
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        Menge = Evidenz.Menge;
                        Betrag = Evidenz.Betrag;
                        // With no return evidence and a credit note on the position's head, the
                        // amount is shown only if the evidence has no ZuRetoure; otherwise only if
                        // the evidence has no quantity.
                        IstGrossverteilerSpecial = EvidenzRetoure == null && AlphascheinPosition.Kopf?.Gutschrift != null ? Evidenz.ZuRetoure == null : Evidenz.Menge == null; 
                        break;
                    case EvidenzMatchInfoType.Beleg:
                        if (AlphascheinPosition?.Kopf != null)
                        {
                            // For an NL position both values are made positive from the API
                            // quantity: MengeApi -3 at NettoPreis 2.50 gives 3 pieces and 7.50.
                            if(AlphascheinPosition.Poco.IsNLPosition)
                            {
                                Menge = Math.Abs(AlphascheinPosition.MengeApi);
                                Betrag = Math.Abs(AlphascheinPosition.MengeApi * AlphascheinPosition.NettoPreis);
                            }
                            else
                            {
                                Menge = AlphascheinPosition.Menge;
                                Betrag = AlphascheinPosition.NettoWert;
                            }
                            // An amount is shown on the document side only for a credit-note head
                            // whose evidence has no ZuRetoure and whose net value is not zero.
                            IstGrossverteilerSpecial = AlphascheinPosition.Kopf.Gutschrift != null && Evidenz.ZuRetoure == null && AlphascheinPosition.NettoWert != 0;
                        }
                        else if (EvidenzRetoure != null)
                        {
                            Menge = EvidenzRetoure.Menge;
                            // A return evidence carries no amount here, so this path always shows
                            // pieces.
                            Betrag = null;
                            IstGrossverteilerSpecial = false;
                        }
                        else
                        {
                            return null;
                        }
                        break;
                    default:
                        return null;
                }

                switch (Evidenz.Art)
                {
                    case EvidenzArt.Lieferung:
                    case EvidenzArt.Retoure:
                        // The "#,#" format uses the current culture's group separator and prints
                        // nothing for zero or null, so such a quantity appears as " Stk".
                        return $"{Menge:#,#} Stk";
                    case EvidenzArt.Lastschrift:
                    case EvidenzArt.Gutschrift:
                        if (IstGrossverteilerSpecial)
                        {
                            // Amounts get the euro sign in front and two decimals, e.g. 1234.5
                            // becomes "€ 1,234.50" in an English culture; RestWertTooltip tests
                            // this "€" prefix to tell amounts from quantities.
                            return $"€ {Betrag:#,0.00}";
                        }
                        else
                        {
                            return $"{Menge:#,#} Stk";
                        }
                }

                return null;
            }
        }

        public string ForderungMengeBetragOffen
        {
            get { return _forderungMengeBetragOffen; }
            set
            {
                SetProperty(ref _forderungMengeBetragOffen, value);
            }
        }

        public string RestWertTooltip
        {
            get
            {
                var text = "";
                // The list of other struck evidences is added only when AndereEvidenzen is
                // non-null and has items; otherwise the extra text stays empty.
                if(AndereEvidenzen?.Any() ?? false)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("Die Position streicht auch:");
                    foreach (var eve in AndereEvidenzen)
                    {
                        sb.AppendLine($" • {eve.ForderungMengeBetrag} {eve.Artikel}, {eve.ForderungArt ?? "???"}");
                    }
                    text = sb.ToString().TrimEnd();
                }
                // IsMengeBetragOffenOk decides whether the shown figure is the remainder or the
                // remainder cannot be computed, and the "€" prefix of ForderungMengeBetrag decides
                // between value and quantity wording.
                return $"Mit dieser Position wurden auch andere Evidenzen gestrichen, {(IsMengeBetragOffenOk ? (ForderungMengeBetrag.StartsWith("€") ? "der angezeigte Wert ist der Restwert." : "die angezeigte Menge ist die Restmenge.") : (ForderungMengeBetrag.StartsWith("€") ? "der Restwert kann nicht berechnet werden." : "die Restmenge kann jedoch nicht berechnet werden."))}{text}";
            }
        }

        public string ForderungArt
        {
            get
            {
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        // On the evidence side the wording follows the evidence type; a credit
                        // note is also described by its return, its process number and, if known,
                        // the supplier name.
                        switch (Evidenz.Art)
                        {
                            case EvidenzArt.Lieferung:
                                return $"Evidenz {Evidenz.Id} über kostenlose Nachlieferung";
                            case EvidenzArt.Gutschrift:
                                // Without a matched return evidence, a credit note with no
                                // ZuRetoure is named as a plain credit note; with a matched return
                                // evidence the return is expected, so "???" marks the missing
                                // ZuRetoure.
                                if (EvidenzRetoure == null)
                                {
                                    if (Evidenz.ZuRetoure != null)
                                    {
                                        if(!string.IsNullOrEmpty(Evidenz.ZuRetoure.LieferantenName))
                                        {
                                            return $"Evidenz {Evidenz.Id} über Gutschrift für Retoure {Evidenz.ZuRetoure.Vorgangsnummer} an {Evidenz.ZuRetoure.LieferantenName}";
                                        }
                                        return $"Evidenz {Evidenz.Id} über Gutschrift für Retoure {Evidenz.ZuRetoure.Vorgangsnummer}";
                                    }
                                    else
                                    {
                                        return $"Evidenz {Evidenz.Id} über Gutschrift";
                                    }
                                }
                                else
                                {
                                    if (Evidenz.ZuRetoure != null)
                                    {
                                        if (!string.IsNullOrEmpty(Evidenz.ZuRetoure.LieferantenName))
                                        {
                                            return $"Evidenz {Evidenz.Id} über Gutschrift für Retoure {Evidenz.ZuRetoure.Vorgangsnummer} an {Evidenz.ZuRetoure.LieferantenName}";
                                        }
                                        return $"Evidenz {Evidenz.Id} über Gutschrift für Retoure {Evidenz.ZuRetoure.Vorgangsnummer}";
                                    }
                                    else
                                    {
                                        return $"Evidenz {Evidenz.Id} über Gutschrift für Retoure ???";
                                    }
                                }
                            case EvidenzArt.Retoure:
                                return $"Evidenz {Evidenz.Id} über Retoure ohne Entgelt";
                            case EvidenzArt.Lastschrift:
                                return $"Evidenz {Evidenz.Id} über Lastschrift";
                        }
                        break;
                    case EvidenzMatchInfoType.Beleg:
                        // On the document side a credit-note head gives "GU" or "LA" by its type,
                        // any other head is a delivery note "LS", and a return evidence is
                        // described as a return without charge; a credit-note type not listed
                        // yields null.
                        if(AlphascheinPosition?.Kopf?.Gutschrift != null)
                        {
                            var gutschrift = AlphascheinPosition.Kopf?.Gutschrift;
                            switch (gutschrift.Typ)
                            {
                                case GutschriftTyp.VorlaeufigeGutschrift:
                                case GutschriftTyp.VorlaeufigeGutschriftStorno:
                                    return $"GU {gutschrift.Belegnummer}";
                                case GutschriftTyp.VorlaeufigeLastschrift:
                                case GutschriftTyp.VorlaeufigeLastschriftStorno:
                                    return $"LA {gutschrift.Belegnummer}";
                            }
                        }
                        else if(AlphascheinPosition?.Kopf != null)
                        {
                            var lieferschein = AlphascheinPosition.Kopf;
                            return $"LS {lieferschein.Belegnummer}";
                        }
                        else if(EvidenzRetoure != null)
                        {
                            return $"Evidenz {EvidenzRetoure.Id} über Retoure ohne Entgelt";
                        }
                        else
                        {
                            break;
                        }
                        break;
                }
                return null;
            }
        }

        public string EvidenzAngelegtVon => Evidenz.AngelegtVonLoginName;

        /// <summary>
        /// Null when the evidence has no deadline, because of the null-conditional call.
        /// </summary>
        public string EvidenzTermin => Evidenz.Termin?.ToString("dd.MM.yyyy");

        public string InfoToolTip
        {
            get
            {
                // Local helper for the short type name; a credit note counts as a return credit as
                // soon as either a matched return evidence or the evidence's ZuRetoure exists.
                string GetForderungArt(EvidenzArt art)
                {
                    switch (art)
                    {
                        case EvidenzArt.Lieferung:
                            return "kostenlose Nachlieferung";
                        case EvidenzArt.Gutschrift:
                            return EvidenzRetoure == null && Evidenz.ZuRetoure == null ? "Gutschrift" : "Gutschrift für Retoure";
                        case EvidenzArt.Retoure:
                            return "Retoure ohne Entgelt";
                        case EvidenzArt.Lastschrift:
                            return "Lastschrift";
                    }
                    return null;
                }
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        // The evidence-side tooltip joins its lines with Environment.NewLine,
                        // while the document-side tooltips below use "\n".
                        return $"Evidenz #{EvidenzId}" + Environment.NewLine +
                            ForderungMengeBetrag + " " + Artikel + Environment.NewLine +
                            "Art: " + (GetForderungArt(Evidenz.Art) ?? "???") + Environment.NewLine +
                            "------------------" + Environment.NewLine +
                            "Auslösender Beleg: " + Belegnummer + Environment.NewLine +
                            "Angelegt: " + EvidenzAngelegtAm + " " + EvidenzAngelegtVon + Environment.NewLine +
                            "Termin: " + EvidenzTermin;
                    case EvidenzMatchInfoType.Beleg:
                        
                        // Block listing the other evidences the same position strikes, appended to
                        // whichever document tooltip is built below.
                        string Additional = "";
                        if (AndereEvidenzen?.Any() ?? false)
                        {
                            var sb = new StringBuilder();
                            sb.AppendLine();
                            sb.AppendLine("------------------");
                            sb.AppendLine("Streicht auch:");
                            foreach (var eve in AndereEvidenzen)
                            {
                                sb.AppendLine($" • {eve.ForderungMengeBetrag} {eve.Artikel}, {eve.ForderungArt ?? "???"}");
                            }
                            Additional = sb.ToString().TrimEnd();
                        }
                        if (AlphascheinPosition?.Kopf?.Gutschrift != null)
                        {
                            var gutschrift = AlphascheinPosition.Kopf?.Gutschrift;
                            // Set to "GU" or "LA" by the credit-note type; it stays empty for any
                            // other type.
                            string Art = "";
                            switch (gutschrift.Typ)
                            {
                                case GutschriftTyp.VorlaeufigeGutschrift:
                                case GutschriftTyp.VorlaeufigeGutschriftStorno:
                                    Art = "GU";
                                    break;
                                case GutschriftTyp.VorlaeufigeLastschrift:
                                case GutschriftTyp.VorlaeufigeLastschriftStorno:
                                    Art = "LA";
                                    break;
                            }
                            return
                                $"{Art} {gutschrift.Belegnummer}, Pos #{AlphascheinPosition.PosNrAnzeige}\n" +
                                $"{AlphascheinPosition.Menge:#,#} Stk {Artikel}\n" +
                                $"Wert: {AlphascheinPosition.NettoWert:#,0.00}\n" +
                                (AlphascheinPosition.Rabatt != null ? $"Rabatt: {AlphascheinPosition.Rabatt:0.##}%\n" : "") +
                                "------------------\n" +
                                (AlphascheinPosition.BestellNummer != null ? $"Retoure: {AlphascheinPosition.BestellNummer}\n" : "") +
                                $"Datum: {gutschrift.Belegdatum:dd.MM.yyyy}" +
                                Additional;
                        }
                        else if(AlphascheinPosition?.Kopf != null)
                        {
                            var lieferschein = AlphascheinPosition.Kopf;
                            // The converter turns the position's type code into text; a result
                            // with line breaks is joined with ", ", and an empty result falls back
                            // to the raw code.
                            var Art = new CodeToBedeutungConverter().Convert(AlphascheinPosition.Typ, typeof(string), null, null)?.ToString();
                            return
                                $"LS {lieferschein.Belegnummer}, Pos #{AlphascheinPosition.PosNrAnzeige}\n" +
                                $"{Artikel}\n" +
                                $"Datum: {AlphascheinPosition.Kopf.Belegdatum:dd.MM.yyyy}\n" +
                                $"----------------------------\n" +
                                $"Menge LS: \t{AlphascheinPosition.Menge:#,#}\n" + 
                                $"Menge WE:\t{AlphascheinPosition.Matches_Menge:#,0}\n" +
                                $"Diff:\t\t{AlphascheinPosition.Diff_Menge:#,0}\n" +
                                $"----------------------------\n" +
                                $"Wert LS:\t\t{AlphascheinPosition.NettoWert:#,0.00}\n" +
                                $"Wert WE:\t{AlphascheinPosition.Matches_Wert.GetValueOrDefault():#,0.00}\n" +
                                $"Diff:\t\t{AlphascheinPosition.Diff_Wert:#,0.00}\n" +
                                $"----------------------------\n" +
                                $"AEP LS:\t\t{AlphascheinPosition.Matches_Preis:#,0.00}\n" +
                                $"AEP WE:\t\t{AlphascheinPosition.NettoPreis:#,0.00}\n" +
                                $"----------------------------\n" +
                                (AlphascheinPosition.Typ != null ? $"{(!string.IsNullOrEmpty(Art)? $"Typ: {Art.Replace("\n", ", ")}" : $"Typ: {AlphascheinPosition.Typ}")}" : "") +
                                Additional;
                        }
                        else if(EvidenzRetoure != null)
                        {
                            // Mirrors the evidence-side tooltip but for the matched return
                            // evidence, which this branch tests for null first.
                            return $"Evidenz #{EvidenzRetoure.Id}" + Environment.NewLine +
                                $"{EvidenzRetoure.Menge:#,0} Stk {EvidenzRetoure.Artikel}" + Environment.NewLine +
                                $"Art: Retoure ohne Entgelt" + Environment.NewLine +
                                $"------------------" + Environment.NewLine +
                                "Auslösender Beleg: " + EvidenzRetoure.BelegnummerMitTyp + Environment.NewLine +
                                $"Angelegt: {EvidenzRetoure.Datum:dd.MM.yyyy} " + EvidenzRetoure.AngelegtVonLoginName + Environment.NewLine +
                                $"Termin: {EvidenzRetoure.Termin:dd.MM.yyyy}";
                        }
                        break;
                }
                return null;
            }
        }
        public string Termin
        {
            get
            {
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        return $"Termin: {Evidenz.Termin:dd.MM.yyyy}";
                    case EvidenzMatchInfoType.Beleg:
                        // With a position, the credit note's date is used if the head has one,
                        // otherwise the head's own date; without a position the return evidence's
                        // deadline is shown.
                        return AlphascheinPosition != null ? 
                            $"Datum: {AlphascheinPosition.Kopf?.Gutschrift?.Belegdatum ?? AlphascheinPosition.Kopf?.Belegdatum:dd.MM.yyyy}" 
                                : $"Termin: {EvidenzRetoure.Termin:dd.MM.yyyy}";
                }
                return null;
            }
        }

        public bool TerminAbgelaufen
        {
            get
            {
                switch (InfoType)
                {
                    case EvidenzMatchInfoType.Evidenz:
                        // An overdue deadline is flagged only while the match is not accepted, so
                        // accepting it removes the mark.
                        return Evidenz.TerminAbgelaufen && Status != EvidenzMatchStatus.Akzeptiert;
                    case EvidenzMatchInfoType.Beleg:
                        // Document positions carry no deadline and are never marked overdue; only
                        // a matched return evidence can be.
                        if (AlphascheinPosition != null) 
                            return false;
                        else if (EvidenzRetoure != null)
                            return EvidenzRetoure.TerminAbgelaufen && Status != EvidenzMatchStatus.Akzeptiert;
                        break;
                }
                return false;
            }
        }

        public bool OKButtonIsChecked
        {
            get { return _OKButtonIsChecked; }
            set
            {
                SetProperty(ref _OKButtonIsChecked, value);
            }
        }
        public bool NOKButtonIsChecked
        {
            get { return _NOKButtonIsChecked; }
            set
            {
                SetProperty(ref _NOKButtonIsChecked, value);
            }
        }

        /// <summary>
        /// Lock flags set from outside; when any of them or IstGestrichen is true, unchecking a
        /// button snaps it back, and CommonToolTip explains the lock.
        /// </summary>
        public bool IstFolgeevidenzGestrichen { get; set; }

        public bool IstFolgeevidenzBelegGestrichen { get; set; }

        public bool IstFreigegeben { get; set; } = false;

        /// <summary>
        /// Only code in the same assembly may change the side; each change recalculates the derived
        /// fields.
        /// </summary>
        public EvidenzMatchInfoType InfoType
        {
            get { return _infoType; }
            internal set
            {
                _infoType = value;
                UpdateCalcedFields();
            }
        }

        public string TooltipWarning 
        {
            get
            {
                return _tooltipWarning;
            }
            set
            {
                SetProperty(ref _tooltipWarning, value);
            }
        }

        /// <summary>
        /// Other matches struck by the same position, listed in RestWertTooltip and the
        /// document-side InfoToolTip.
        /// </summary>
        public List<EvidenzMatchVM> AndereEvidenzen { get; set; }
        
        public EvidenzPoco FolgeevidenzBefore { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Expects OKButtonIsChecked to already hold the new checked state; clearing NOK first
        /// keeps the two buttons exclusive, so UpdateStatus sets Akzeptiert.
        /// </summary>
        private Task ExecuteOKChecked()
        {
            NOKButtonIsChecked = false;
            UpdateStatus();

            return Task.CompletedTask;
        }
        private Task ExecuteOKUnchecked()
        {
            // With no lock in place the status follows the buttons, which with both unchecked
            // gives Vorschlag; with any lock the button is checked again and Status is not
            // touched.
            if (IstFreigegeben == false && IstGestrichen == false && IstFolgeevidenzGestrichen == false && IstFolgeevidenzBelegGestrichen == false)
            {
                UpdateStatus();
            }
            else
            {
                OKButtonIsChecked = true;
            }
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same as the OK case with the roles swapped: clearing OK first makes UpdateStatus set
        /// Abgelehnt.
        /// </summary>
        private Task ExecuteNOKChecked()
        {
            OKButtonIsChecked = false;
            UpdateStatus();

            return Task.CompletedTask;
        }

        private Task ExecuteNOKUnchecked()
        {
            if (IstFreigegeben == false && IstGestrichen == false && IstFolgeevidenzGestrichen == false && IstFolgeevidenzBelegGestrichen == false)
            {
                UpdateStatus();
            }
            else
            {
                NOKButtonIsChecked = true;
            }
            
            return Task.CompletedTask;
        }

        private bool CanExecuteOK()
        {
            return IsOKEnabled;
        }

        /// <summary>
        /// Uses the same IsOKEnabled gate as OK, so both buttons are enabled and disabled together.
        /// </summary>
        private bool CanExecuteNOK()
        {
            return IsOKEnabled;
        }

        private void UpdateStatus()
        {
            // OK wins over NOK; if neither is checked the match falls back to Vorschlag.
            if (OKButtonIsChecked)
                Status = EvidenzMatchStatus.Akzeptiert;
            else if (NOKButtonIsChecked)
                Status = EvidenzMatchStatus.Abgelehnt;
            else
                Status = EvidenzMatchStatus.Vorschlag;
        }

        /// <summary>
        /// Reverse of UpdateStatus: sets the button states from the stored Status, e.g. after
        /// loading.
        /// </summary>
        public void InitStatus()
        {
            if (Status == EvidenzMatchStatus.Akzeptiert)
            {
                OKButtonIsChecked = true;
            }
            else if (Status == EvidenzMatchStatus.Abgelehnt)
            {
                NOKButtonIsChecked = true;
            }
            else
            {
                OKButtonIsChecked = false;
                NOKButtonIsChecked = false;
            }
        }

        public bool IsOKEnabled
        {
            get
            {
                // Editing is allowed while the evidence is not done, the position is not released
                // and the return evidence is not done, or when this match is the one that settled
                // the evidence.
                bool EvidenzErledigt = Evidenz.ErledigtAm != null;
                bool PosFreigegeben = AlphascheinPosition?.Freigegeben ?? false;
                bool RetourFreigegeben = EvidenzRetoure?.ErledigtAm != null;
                // A match without a position line never counts as the selected position.
                bool isSelectedPos = AlphascheinPosition != null && AlphascheinPosition.Id == Evidenz.ErledigtDurch?.Id;
                // True only when the return evidence was settled by this very evidence; a null
                // return evidence gives a null Id and so false.
                bool isSelectedRetoure = Evidenz.Id == EvidenzRetoure?.ErledigtDurchEvidenz?.Id;
                // The && parts bind tighter than ||, so either selection test alone enables the
                // buttons even after the evidence is done.
                return EvidenzErledigt == false && PosFreigegeben == false && RetourFreigegeben == false || isSelectedPos || isSelectedRetoure;
            }
        }
        /// <summary>
        /// A match is treated as struck exactly when its buttons are disabled.
        /// </summary>
        public bool IstGestrichen => !IsOKEnabled;

        public string CommonToolTip
        {
            get
            {
                // The checks run in order and the first hit wins, so a released match shows the
                // release hint even when it is also struck or its follow-up evidence was struck.
                bool IstBelegOderRetoure = InfoType == EvidenzMatchInfoType.Beleg || EvidenzRetoure != null;
                if (IstFreigegeben && IstBelegOderRetoure)
                    return "Heben Sie die Streichung der Evidenz auf, um die Einträge zu bearbeiten";
                else if (IstFreigegeben)
                    return "Die Position wurde bereits freigegeben, eine Änderung ist nicht mehr möglich";
                else if (IstGestrichen && IstBelegOderRetoure)
                    return "Die Position wurde bereits freigegeben, eine Änderung ist nicht mehr möglich";
                else if (IstGestrichen)
                    return "Die Evidenz wurde bereits gestrichen";
                else if (IstFolgeevidenzGestrichen)
                    return "Die Folgeevidenz wurde bereits gestrichen, eine Änderung ist nicht mehr möglich.";
                else if (IstFolgeevidenzBelegGestrichen && EvidenzRetoure != null)
                    return "Die Folgeevidenz wurde bereits gestrichen, eine Änderung ist nicht mehr möglich.";
                else if (IstFolgeevidenzBelegGestrichen)
                    return "Die Folgeevidenz des Belegs wurde bereits gestrichen, eine Änderung ist nicht mehr möglich.";
                return null;
            }
        }

        public string OKButtonToolTip
        {
            get
            {
                // A lock reason from CommonToolTip takes priority over the action text.
                var common = CommonToolTip;
                if (common != null)
                    return common;
                // The action text names the partner of the match: a return evidence, a document
                // position, or otherwise a proposed evidence.
                if (EvidenzRetoure != null)
                    return "Evidenz mit vorgeschlagener Evidenz streichen";
                if (InfoType == EvidenzMatchInfoType.Beleg)
                    return "Evidenz mit vorgeschlagenem Beleg streichen";
                return "vorgeschlagene Evidenz streichen";
            }
        }

        public string NOKButtonToolTip
        {
            get
            {
                var common = CommonToolTip;
                if (common != null)
                    return common;
                return IstGestrichen ? "" : "Vorschlag ablehnen";
            }
        }

        public override void UpdateCalcedFields_ManualPost()
        {
            // Runs the base post-calculation first, then derives the match flags from whichever
            // partner exists: a position, else a return evidence, else none.
            base.UpdateCalcedFields_ManualPost();
            if (AlphascheinPosition != null)
            {
                bool IsNL = false;
                EvidenzArt? evidenzart = null;

                // Derives the expected evidence type from the position's head: a credit-note head
                // by its type, an NL position without a credit note as a credit, otherwise a
                // delivery; without a head the type stays null.
                if (AlphascheinPosition?.Kopf != null)
                {
                    if (AlphascheinPosition.Kopf?.Gutschrift != null)
                    {
                        if (AlphascheinPosition.Kopf.Gutschrift.Typ == GutschriftTyp.VorlaeufigeGutschrift || AlphascheinPosition.Kopf.Gutschrift.Typ == GutschriftTyp.VorlaeufigeGutschriftStorno)
                        {
                            evidenzart = EvidenzArt.Gutschrift;
                        }
                        else if (AlphascheinPosition.Kopf.Gutschrift.Typ == GutschriftTyp.VorlaeufigeLastschrift || AlphascheinPosition.Kopf.Gutschrift.Typ == GutschriftTyp.VorlaeufigeLastschriftStorno)
                        {
                            evidenzart = EvidenzArt.Lastschrift;
                        }
                        // Any credit-note head counts as NL, which later keeps IsNonNB false.
                        IsNL = true;
                    }
                    else if(AlphascheinPosition.Poco.IsNLPosition)
                    {
                        evidenzart = EvidenzArt.Gutschrift;
                        IsNL = true;
                    }
                    else
                    {
                        evidenzart = EvidenzArt.Lieferung;
                    }
                }
                
                // A missing type or evidence always makes the type check fail.
                ArtMatches = evidenzart != null && Evidenz != null && evidenzart.Value == Evidenz.Art;
                // An evidence with no article matches any position; otherwise equal PZN or equal
                // name is enough.
                ArtikelMatches =
                    Evidenz?.Artikel == null
                    || AlphascheinPosition != null && ((AlphascheinPosition.PZN == Evidenz.PZN) || (AlphascheinPosition.Bezeichnung == Evidenz.Artikel));
                // Only non-NL positions can be flagged, and only when their type code is not "NB".
                IsNonNB = !IsNL && AlphascheinPosition != null && AlphascheinPosition.Typ != "NB";
                // A credit on a non-NL position with net value zero counts as nothing credited and
                // makes the match invalid.
                var IsGrossverteilerSpecial = AlphascheinPosition.NettoWert == 0 && AlphascheinPosition.Poco.IsNLPosition == false && evidenzart == EvidenzArt.Gutschrift;
                // The && chain binds tighter than ||, so a manual evidence position is always
                // valid; otherwise, e.g., an evidence Betrag of 10.00 against a position value of
                // 9.50 fails the last test.
                IsValidMatch =
                    ArtMatches &&
                    ArtikelMatches && 
                    IsNonNB == false &&
                    IsMengeBetragOffenOk &&
                    !IsGrossverteilerSpecial &&
                    !(Evidenz?.Betrag != null && AlphascheinPosition.NettoWert != (Evidenz.Betrag.Value))
                    || AlphascheinPosition == null || AlphascheinPosition.IstManuelleEvidenzPosition;
                if (!IsValidMatch)
                {
                    var sb = new StringBuilder();

                    // A type, article or NB problem yields one sentence contrasting what was
                    // received with what was expected; only if none of these applies is the
                    // nothing-credited warning used.
                    if (ArtMatches == false || ArtikelMatches == false || IsNonNB)
                    {
                        sb.Append("Achtung: Sie haben");
                        if (evidenzart != null && Evidenz != null)
                        {
                            if (!IsNonNB)
                            {
                                // With an NB problem the received item is called a charged
                                // delivery instead of its derived type.
                                sb.Append($" eine {EvidenzArtToString(evidenzart.Value)}");
                            }
                            else
                            {
                                sb.Append(" eine berechnete Lieferung");
                            }
                            // The article names are added only when they differ, joined with "für"
                            // or "von" from EvidenzArtAdverb.
                            if (ArtikelMatches == false)
                            {
                                sb.Append($" {EvidenzArtAdverb(evidenzart.Value)}");
                                sb.Append($" '{AlphascheinPosition.Bezeichnung}'");
                            }
                        }
                        sb.Append(" erhalten, erwarten aber");
                        if (Evidenz != null)
                        {
                            sb.Append($" eine {EvidenzArtToString(Evidenz.Art)}");
                            if (ArtikelMatches == false)
                            {
                                sb.Append($" {EvidenzArtAdverb(Evidenz.Art)}");
                                sb.Append($" '{Evidenz.Artikel}'");
                            }
                        }
                        sb.AppendLine(".");
                    }
                    else if(IsGrossverteilerSpecial)
                    {
                        sb.AppendLine($"Achtung: Sie erwarten eine Gutschrift über {ForderungMengeBetrag}, jedoch wurde nichts gutgeschrieben.");
                    }

                    // The remainder and value-difference warnings are added independently of the
                    // sentence above, each on its own line.
                    if (IsMengeBetragOffenOk == false)
                    {
                        sb.AppendLine($"Achtung: {RestWertTooltip}");
                    }

                    if (Evidenz?.Betrag != null && AlphascheinPosition.NettoWert != (Evidenz.Betrag.Value)) 
                    {
                        // The enum value is interpolated by its name, e.g. "Gutschrift".
                        sb.AppendLine($"Achtung: Die streichende {evidenzart} weist eine Wertdifferenz mit der Evidenz auf.");
                    }

                    // Trailing line breaks are trimmed so the tooltip ends on its last sentence.
                    TooltipWarning = sb.ToString().TrimEnd();
                }
            }
            else if (EvidenzRetoure != null)
            {
                // For a return pairing a missing article on either side counts as a match, as do
                // equal PZNs or equal names.
                ArtikelMatches =
                    Evidenz?.Artikel == null
                    || EvidenzRetoure?.Artikel == null
                    || (Evidenz.PZN == EvidenzRetoure.PZN)
                    || Evidenz.Artikel == EvidenzRetoure.Artikel;

                // Type and amount are not compared for returns; only the article and the open
                // remainder matter.
                IsValidMatch = ArtikelMatches && IsMengeBetragOffenOk;

                if (!IsValidMatch)
                {
                    var sb = new StringBuilder();

                    // The sentence order flips with the side: the evidence view leads with what
                    // was returned, the document view with what was expected.
                    if (InfoType == EvidenzMatchInfoType.Evidenz)
                        sb.AppendLine($"Achtung: Sie haben {Evidenz.Artikel} retourniert, erwarten aber eine Retoure ohne Entgelt von {EvidenzRetoure.Artikel}.");
                    else
                        sb.AppendLine($"Achtung: Sie erwarten eine Retoure ohne Entgelt von {EvidenzRetoure.Artikel}, haben aber {Evidenz.Artikel} retourniert.");

                    if (IsMengeBetragOffenOk == false)
                    {
                        sb.AppendLine($"Achtung: {RestWertTooltip}");
                    }

                    TooltipWarning = sb.ToString().TrimEnd();
                }
            }
            else
            {
                // A match with neither a position nor a return evidence is always invalid.
                IsValidMatch = false;
            }
        }

        /// <summary>
        /// Wording for the warning sentences; any unlisted type gives an empty string.
        /// </summary>
        private string EvidenzArtToString(EvidenzArt art)
        {
            switch (art)
            {
                case EvidenzArt.Gutschrift: return "Gutschrift";
                case EvidenzArt.Lastschrift: return "Lastschrift";
                case EvidenzArt.Lieferung: return "kostenlose Lieferung";
                case EvidenzArt.Retoure: return "Retoure ohne Entgelt";

            }
            return "";
        }

        /// <summary>
        /// Preposition placed before the article name: "für" for credits and debits, "von" for
        /// deliveries and returns, empty otherwise.
        /// </summary>
        private string EvidenzArtAdverb(EvidenzArt art)
        {
            switch (art)
            {
                case EvidenzArt.Gutschrift: return "für";
                case EvidenzArt.Lastschrift: return "für";
                case EvidenzArt.Lieferung: return "von";
                case EvidenzArt.Retoure: return "von";
            }
            return "";
        }

        public bool IsManPos => Art == EvidenzMatchArt.ManPos;
        
        #endregion

        #region Types
        /// <summary>
        /// Which side of the pairing the display properties describe: the evidence itself or the
        /// document or return evidence matched to it.
        /// </summary>
        public enum EvidenzMatchInfoType
        {
            Evidenz,
            Beleg,
        }
        #endregion
    }
}
