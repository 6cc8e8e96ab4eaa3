/*
 * Wraps a GutschriftPoco credit or debit note for the client UI. Its scalar fields become
 * change-notifying properties and its nested pocos become child view models. Each setter backed by
 * a field of this poco writes into the poco, calls UpdateCalcedFields, and only then notifies.
 * UpdateCalcedFields_ManualPost derives the BelegStatus, the FreigabeStatus, the Systembemerkung
 * text and the search strings from that state. Search text flows both ways: this object pushes a
 * header text into each position's SuchtextKopf, and a header text set here through SuchtextKopf
 * triggers a fresh recomputation.
 */
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Sentry;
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
    /// Depending on Typ, the same object acts as a header (IsKopf) or as a position (IsPosition).
    /// For GutschriftTyp values outside both groups, neither flag is true.
    /// </summary>
    public class GutschriftVM : BackedViewModel<GutschriftPoco>, IGutschriftVM, IRechnungPositionVM, IFreigabeVM, IPinableVM, IPositionVM, IIdentifyVM, IRekoElementVM
    {
        #region --- IDataModel Template ---

        /// <summary>
        /// Built once for the type and shared by all instances. It is produced from the
        /// dependencies collected on GutschriftVM, so a change to one property can raise
        /// notifications for the properties declared as depending on it.
        /// </summary>
        private static readonly PropertyChangedEventHandler PropertyChangedHandler = DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<GutschriftVM>(DataDependencyTools.CollectDependencies<GutschriftVM>());


        /// <summary>
        /// Starts from an empty poco, so the view model exists before any data is loaded.
        /// </summary>
        public GutschriftVM() : this(new GutschriftPoco())
        {

        }

        /// <summary>
        /// Child view models go straight into their backing fields, bypassing the private setters,
        /// so there is no write-back into the poco and no recomputation per field. Only Positionen
        /// goes through its setter, which hooks the collection-sync handler. Nested GutschriftPocos
        /// are wrapped recursively, as deep as that chain goes, and a null nested poco gives a null
        /// child.
        /// </summary>
        public GutschriftVM(GutschriftPoco poco) : base(poco)
        {
            _Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;
            _Kopf = Poco.Kopf != null ? new RechnungVM(Poco.Kopf) : null;
            Positionen = Poco.Positionen != null ? new ObservableCollection<AlphascheinPositionVM>(Poco.Positionen.Select(x => new AlphascheinPositionVM(x))) : null;
            _Alphaschein = Poco.Alphaschein != null ? new AlphascheinVM(Poco.Alphaschein) : null;
            _GutschriftFreigabeAufgehoben = Poco.GutschriftFreigabeAufgehoben != null ? new GutschriftVM(Poco.GutschriftFreigabeAufgehoben) : null;
            _StornoVonGutschrift = Poco.StornoVonGutschrift != null ? new GutschriftVM(Poco.StornoVonGutschrift) : null;
            _AlreadyMatchedSammelrechnung = Poco.AlreadyMatchedSammelrechnung != null ? new RechnungVM(Poco.AlreadyMatchedSammelrechnung) : null;
            _RekoLieferant = Poco.RekoLieferant != null ? new ArchiveNodeVM(Poco.RekoLieferant) : null;

            // One recomputation runs after all children exist, because the status logic reads
            // Kopf, Alphaschein and Positionen.
            UpdateCalcedFields();

            // Subscribed after the initial computation, so dependency notifications only follow
            // changes made after construction.
            PropertyChanged += PropertyChangedHandler;
        }

        public int Id
        {
            get { return Poco.Id; }
            // Every scalar poco property below follows this pattern. An equal value is a no-op;
            // otherwise the poco is written, derived fields are recomputed, and only then is the
            // change raised, so listeners read updated status and search text.
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public GutschriftTyp Typ
        {
            get { return Poco.Typ; }
            set
            {
                if (!EqualityComparer<GutschriftTyp>.Default.Equals(Poco.Typ, value))
                {
                    Poco.Typ = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Typ));
                }
            }
        }

        public bool Fakturiert
        {
            get { return Poco.Fakturiert; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.Fakturiert, value))
                {
                    Poco.Fakturiert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Fakturiert));
                    // The text property is derived from the flag, so it needs its own notification
                    // whenever the flag changes.
                    RaisePropertyChanged(nameof(Fakturiert_EnumText));
                }
            }
        }

        /// <summary>
        /// Display text for the flag: true gives "Ja", false gives "Nein"; the other _EnumText
        /// properties work the same way.
        /// </summary>
        public string Fakturiert_EnumText => Fakturiert ? "Ja" : "Nein";

        public string Belegnummer
        {
            get { return Poco.Belegnummer; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.Belegnummer, value))
                {
                    Poco.Belegnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Belegnummer));
                }
            }
        }

        public DateTime Belegdatum
        {
            get { return Poco.Belegdatum; }
            set
            {
                if (!EqualityComparer<DateTime>.Default.Equals(Poco.Belegdatum, value))
                {
                    Poco.Belegdatum = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Belegdatum));
                }
            }
        }

        private VertriebswegVM _Vertriebsweg;

        public VertriebswegVM Vertriebsweg
        {
            get { return _Vertriebsweg; }
            // Private, so outside code cannot swap the child. The callback given to SetProperty
            // mirrors the child's poco, or null, into the parent poco before recomputing; the
            // other child setters below do the same.
            private set
            {
                SetProperty(ref _Vertriebsweg, value, () =>
                {
                    Poco.Vertriebsweg = _Vertriebsweg?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        public decimal Wert
        {
            get { return Poco.Wert; }
            set
            {
                if (!EqualityComparer<decimal>.Default.Equals(Poco.Wert, value))
                {
                    Poco.Wert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Wert));
                }
            }
        }

        public decimal? WertMWSt
        {
            get { return Poco.WertMWSt; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.WertMWSt, value))
                {
                    Poco.WertMWSt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(WertMWSt));
                }
            }
        }

        public decimal? WertBrutto
        {
            get { return Poco.WertBrutto; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.WertBrutto, value))
                {
                    Poco.WertBrutto = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(WertBrutto));
                }
            }
        }

        /// <summary>
        /// Subtracted from Expected_Wert to give Diff_Wert; a null value leaves Diff_Wert null.
        /// </summary>
        public decimal? Matches_Wert
        {
            get { return Poco.Matches_Wert; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.Matches_Wert, value))
                {
                    Poco.Matches_Wert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Matches_Wert));
                }
            }
        }

        public int EigeneDokumente
        {
            get { return Poco.EigeneDokumente; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.EigeneDokumente, value))
                {
                    Poco.EigeneDokumente = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EigeneDokumente));
                }
            }
        }

        public RechnungAuftragsartEnum Auftragsart
        {
            get { return Poco.Auftragsart; }
            set
            {
                if (!EqualityComparer<RechnungAuftragsartEnum>.Default.Equals(Poco.Auftragsart, value))
                {
                    Poco.Auftragsart = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Auftragsart));
                }
            }
        }

        private RechnungVM _Kopf;

        /// <summary>
        /// Whether Kopf is set selects which of the two branches of the status computation runs.
        /// </summary>
        public RechnungVM Kopf
        {
            get { return _Kopf; }
            private set
            {
                SetProperty(ref _Kopf, value, () =>
                {
                    Poco.Kopf = _Kopf?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        private ObservableCollection<AlphascheinPositionVM> _Positionen;

        public ObservableCollection<AlphascheinPositionVM> Positionen
        {
            get { return _Positionen; }
            private set
            {
                // The old collection is captured before SetProperty replaces the field.
                var oldObservable = _Positionen;
                SetProperty(ref _Positionen, value, () =>
                {
                    // Rebuilds Poco.Positionen from the view-model collection on every change.
                    // Adds, removes and moves therefore reach the poco in the collection's order,
                    // and the status is recomputed afterwards.
                    NotifyCollectionChangedEventHandler collectionChangedHandler =
                        (sender, args) =>
                        {
                            Poco.Positionen.Clear();
                            Poco.Positionen.AddRange(_Positionen.Select(x => x.Poco));
                            UpdateCalcedFields();
                        };
                    if (oldObservable != null)
                        oldObservable.CollectionChanged -= collectionChangedHandler;
                    _Positionen.CollectionChanged += collectionChangedHandler;
                    // Called directly once, with null arguments the handler never reads, so the
                    // poco matches the new collection immediately.
                    collectionChangedHandler(null, null);
                });
            }
        }


        private AlphascheinVM _Alphaschein;

        public AlphascheinVM Alphaschein
        {
            get { return _Alphaschein; }
            private set
            {
                SetProperty(ref _Alphaschein, value, () =>
                {
                    Poco.Alphaschein = _Alphaschein?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        /// <summary>
        /// Read only in the Kopf branch of the status computation, where an unreleased match counts
        /// as open work.
        /// </summary>
        public bool Match_Freigegeben
        {
            get { return Poco.Match_Freigegeben; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.Match_Freigegeben, value))
                {
                    Poco.Match_Freigegeben = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Match_Freigegeben));
                    RaisePropertyChanged(nameof(Match_Freigegeben_EnumText));
                }
            }
        }

        public string Match_Freigegeben_EnumText => Match_Freigegeben ? "Ja" : "Nein";

        public bool DidMatchRechnung
        {
            get { return Poco.DidMatchRechnung; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.DidMatchRechnung, value))
                {
                    Poco.DidMatchRechnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(DidMatchRechnung));
                    RaisePropertyChanged(nameof(DidMatchRechnung_EnumText));
                }
            }
        }

        public string DidMatchRechnung_EnumText => DidMatchRechnung ? "Ja" : "Nein";

        public bool EvidenzAngelegt
        {
            get { return Poco.EvidenzAngelegt; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.EvidenzAngelegt, value))
                {
                    Poco.EvidenzAngelegt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(EvidenzAngelegt));
                    RaisePropertyChanged(nameof(EvidenzAngelegt_EnumText));
                }
            }
        }

        public string EvidenzAngelegt_EnumText => EvidenzAngelegt ? "Ja" : "Nein";

        private GutschriftVM _GutschriftFreigabeAufgehoben;

        public GutschriftVM GutschriftFreigabeAufgehoben
        {
            get { return _GutschriftFreigabeAufgehoben; }
            private set
            {
                SetProperty(ref _GutschriftFreigabeAufgehoben, value, () =>
                {
                    Poco.GutschriftFreigabeAufgehoben = _GutschriftFreigabeAufgehoben?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        /// <summary>
        /// When true and a Kopf is set, the note counts as having something left to do, and the
        /// system remark explains the booking-data difference. BelegnummerRechnung also shows a
        /// warning instead of the number.
        /// </summary>
        public bool IstDifferenzBuchungsdaten
        {
            get { return Poco.IstDifferenzBuchungsdaten; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IstDifferenzBuchungsdaten, value))
                {
                    Poco.IstDifferenzBuchungsdaten = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(IstDifferenzBuchungsdaten));
                    RaisePropertyChanged(nameof(IstDifferenzBuchungsdaten_EnumText));
                }
            }
        }

        public string IstDifferenzBuchungsdaten_EnumText => IstDifferenzBuchungsdaten ? "Ja" : "Nein";

        /// <summary>
        /// Any value marks this note as cancelled; the remark then names StorniertVonGutschrift if
        /// it has a number.
        /// </summary>
        public DateTime? StorniertAm
        {
            get { return Poco.StorniertAm; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.StorniertAm, value))
                {
                    Poco.StorniertAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(StorniertAm));
                }
            }
        }

        /// <summary>
        /// Marks this note as a storno of StornoVonGutschrift; the remark and the StornoDifferenz
        /// check depend on it.
        /// </summary>
        public bool IsStorno
        {
            get { return Poco.IsStorno; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IsStorno, value))
                {
                    Poco.IsStorno = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(IsStorno));
                    RaisePropertyChanged(nameof(IsStorno_EnumText));
                }
            }
        }

        public string IsStorno_EnumText => IsStorno ? "Ja" : "Nein";

        public string StornoVonGutschriftBelegnummer
        {
            get { return Poco.StornoVonGutschriftBelegnummer; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.StornoVonGutschriftBelegnummer, value))
                {
                    Poco.StornoVonGutschriftBelegnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(StornoVonGutschriftBelegnummer));
                }
            }
        }

        private GutschriftVM _StornoVonGutschrift;

        public GutschriftVM StornoVonGutschrift
        {
            get { return _StornoVonGutschrift; }
            // Reachable from outside only through SetRealStornoVonGutschrift.
            private set
            {
                SetProperty(ref _StornoVonGutschrift, value, () =>
                {
                    Poco.StornoVonGutschrift = _StornoVonGutschrift?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        public bool ReceivedMatchesWertAlreadyUsed
        {
            get { return Poco.ReceivedMatchesWertAlreadyUsed; }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.ReceivedMatchesWertAlreadyUsed, value))
                {
                    Poco.ReceivedMatchesWertAlreadyUsed = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(ReceivedMatchesWertAlreadyUsed));
                    RaisePropertyChanged(nameof(ReceivedMatchesWertAlreadyUsed_EnumText));
                }
            }
        }

        public string ReceivedMatchesWertAlreadyUsed_EnumText => ReceivedMatchesWertAlreadyUsed ? "Ja" : "Nein";

        private RechnungVM _AlreadyMatchedSammelrechnung;

        /// <summary>
        /// When set, its BelegnummerText is appended to the system remark.
        /// </summary>
        public RechnungVM AlreadyMatchedSammelrechnung
        {
            get { return _AlreadyMatchedSammelrechnung; }
            private set
            {
                SetProperty(ref _AlreadyMatchedSammelrechnung, value, () =>
                {
                    Poco.AlreadyMatchedSammelrechnung = _AlreadyMatchedSammelrechnung?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        private ArchiveNodeVM _RekoLieferant;

        public ArchiveNodeVM RekoLieferant
        {
            get { return _RekoLieferant; }
            private set
            {
                SetProperty(ref _RekoLieferant, value, () =>
                {
                    Poco.RekoLieferant = _RekoLieferant?.Poco;
                    UpdateCalcedFields();
                });
            }
        }

        #endregion

        #region Zu setzende Felder

        /// <summary>
        /// Recomputes status, approval info, system remark, the storno difference flag and search
        /// text from the current state. Later steps read values earlier steps produced, so their
        /// order matters.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            // Sign factor, because a storno is expected to carry the negated value. Example:
            // original 100 and storno -100 gives 100 * -1 = -100, which is equal, so no
            // difference; a storno of -90 sets the flag.
            int alt = -1;
            base.UpdateCalcedFields_ManualPost();

            // Status fields are changed on a local copy and assigned back through the Status
            // setter at the end.
            var tmpStatus = Status;
            // Only the two manual-on-evidence types count as manual. For them the approval button
            // is greyed out and cancelling evidence is editable.
            tmpStatus._istManuell = Typ == GutschriftTyp.ManuelleGutschriftAufEvidenz || Typ == GutschriftTyp.ManuelleLastschriftAufEvidenz;
            tmpStatus._freigabeButtonGrau = tmpStatus._istManuell;
            tmpStatus._freigegeben = Freigegeben;
            // Explicit approval needs both an approval date (Freigegeben) and a recorded approving
            // user on the Alphaschein.
            tmpStatus._freigegebenExplizit = Freigegeben && Alphaschein?.FreigegebenDurch != null;
            // Without positions, this flag keeps the value already held in Status.
            if (Positionen != null)
                tmpStatus._kannEvidenzenStreichen = Positionen.Any(pos => pos.Status.KannEvidenzenStreichen) || tmpStatus.IstManuell;
            tmpStatus._canEditEvidenzenStreichen = tmpStatus._istManuell;
            // A null Alphaschein yields false.
            tmpStatus._alleStreichungenVonEvidenzenDurchgefuehrt = Alphaschein?.EvidenzVorschlaegeBearbeitet ?? false;

            tmpStatus._istBeleg = true;
            // Remarks are only available while Id is non-zero.
            tmpStatus._canViewOrEditBemerkung = Id != 0;

            // With a Kopf, difference and open work come from this note's own values. Without one,
            // they are aggregated from the positions and the Alphaschein.
            if (Kopf != null)
            {
                // A null Diff_Wert (no Matches_Wert) counts as no difference. Example:
                // GutschriftManual with Wert 50 expects -50; Matches_Wert -50 gives 0, while -40
                // gives -10 and a difference.
                tmpStatus._hatDifferenz = Diff_Wert.GetValueOrDefault() != 0;
                tmpStatus._evidenzAngelegt = EvidenzAngelegt;
                tmpStatus._canViewOrEditEvidenzen = true;
                // A booking-data difference always counts as open. Otherwise, a difference without
                // evidence or an unreleased match counts only while the note is not approved.
                tmpStatus._nochEtwasZuErledigen = (
                    IstDifferenzBuchungsdaten ||
                    (((tmpStatus.HatDifferenz && !tmpStatus.EvidenzAngelegt) || !Match_Freigegeben) &&
                    !tmpStatus.Freigegeben && !tmpStatus.FreigegebenExplizit));
            }
            else
            {
                // True only if at least one position has evidence, and every position either has
                // no difference, has evidence, or the note is manual. An empty list gives false:
                // All succeeds but Any fails.
                tmpStatus._evidenzAngelegt = 
                    Positionen != null &&
                    Positionen.All(n => (n.Status.HatDifferenz && n.Status.EvidenzAngelegt) || !n.Status.HatDifferenz || tmpStatus._istManuell) && 
                    Positionen.Any(n => n.Status.EvidenzAngelegt);
                tmpStatus._hatDifferenz = Alphaschein?.Matches_HabenDifferenz ?? false;
                // Reads _istFreizugebenderBeleg as held in Status before this pass, because that
                // flag is set further down.
                tmpStatus._canViewOrEditEvidenzen = tmpStatus._istManuell && tmpStatus._istFreizugebenderBeleg;
                tmpStatus._nochEtwasZuErledigen = Positionen?.Any(p => p.Status.NochEtwasZuErledigen) ?? false;
            }

            // A Rueckfuehrung invoice turns off evidence viewing and editing, whichever branch ran
            // above.
            if (RechnungFull is RechnungVM rechnung && rechnung.Typ == RechnungTyp.Rueckfuehrung)
            {
                tmpStatus._canViewOrEditEvidenzen = false;
            }

            // This only ever sets the flag to true; otherwise the earlier value stays.
            if (IsKopf || RechnungFull is RechnungVM rechnung2 && rechnung2.Typ == RechnungTyp.Kreditor)
            {
                tmpStatus._istFreizugebenderBeleg = true;
            }

            Status = tmpStatus;

            // These two are computed from Status, so they need explicit notifications after it
            // changes.
            RaisePropertyChanged(nameof(Status_HatDifferenz));
            RaisePropertyChanged(nameof(Status_NochEtwasZuErledigen));

            // The storno and matching rules below overwrite or append to this text, so their order
            // decides what is shown.
            string systembemerkung = "";
            if (Kopf != null)
            {
                if (IstDifferenzBuchungsdaten)
                {
                    // A null RechnungFull leaves the amount empty in the interpolated text.
                    systembemerkung = $"Sofern EUR {RechnungFull?.Wert:#,0.00} der Nettosumme des Dokuments (rechts) entsprechen, können Sie den Beleg freigeben.\n" +
                        $"Die Buchhaltung erhält das Dokument ohne Buchungssätze.\n\nAndernfalls wenden Sie sich bitte an die Bridalin.\n \n";
                }
            }

            // Copied to a local, filled from the Alphaschein, and assigned back like Status.
            var freigabe = Freigabe;
            if (Alphaschein?.FreigegebenDurch != null)
            {
                freigabe._freigegebenDurch = Alphaschein.FreigabeBenutzer;
            }

            // Only set when a date exists, formatted as dd.MM.yyyy; otherwise the previous text
            // stays.
            if (Alphaschein?.FreigegebenAm is DateTime freigegebenAm)
            {
                freigabe._freigegebenAm = freigegebenAm.ToString("dd.MM.yyyy") ?? "";
            }

            Freigabe = freigabe;

            // Reset on every pass, so a flag from an earlier state does not survive.
            StornoDifferenz = false;
            if (IsStorno)
            {
                // A storno note replaces any earlier remark. With a known source number it names
                // it; otherwise it uses the generic text.
                systembemerkung = (StornoVonGutschrift?.Belegnummer is string belegnummer)
                    ? "Storniert " + StornoVonGutschrift.BelegnummerText
                    : "Stornobeleg";
                // With no source note, ?? Wert compares Wert with itself, so no difference is
                // reported.
                StornoDifferenz = Wert != ((StornoVonGutschrift?.Wert * alt) ?? Wert);
                if (StornoDifferenz)
                {
                    systembemerkung += " mit Differenz!";
                }
            }
            // Runs after the storno check, so a note that is both a storno and itself cancelled
            // ends up with this text and this difference result.
            if (StorniertAm is DateTime haveStorniertAm)
            {
                systembemerkung = (StorniertVonGutschrift?.Belegnummer is string stornoBelegnummer)
                    ? "Storniert von " + StorniertVonGutschrift.BelegnummerText 
                    : "Beleg wurde storniert";
                StornoDifferenz = Wert != ((StorniertVonGutschrift?.Wert * alt) ?? Wert);
                if (StornoDifferenz)
                {
                    systembemerkung += " mit Differenz!";
                }
            }

            var typeText = Poco.IsGutschriftTyp ? "Gutschrift" : "Lastschrift";
            if (AlreadyMatchedSammelrechnung != null)
            {
                // Appended without a separator to whatever remark comes before it.
                systembemerkung += $"Die {typeText} ist bereits {AlreadyMatchedSammelrechnung.BelegnummerText} zugeordnet.";
            }

            Systembemerkung = systembemerkung;
            RaisePropertyChanged(nameof(StornoDifferenz));
            RaisePropertyChanged(nameof(EigeneDokumenteVorhanden));
            // Runs on every recompute, so the search text follows each change.
            UpdateSuchtext();
        }

        #region Suchtext

        /// <summary>
        /// Builds SuchtextPosition from this note's own data and its positions, then Suchtext,
        /// which also appends the externally set SuchtextKopf; both are lowercased. It also hands
        /// each position a header text without the words that position group already carries.
        /// </summary>
        private void UpdateSuchtext()
        {
            StringBuilder s = new StringBuilder();
            s.Append(Belegnummer); s.Append(" ");
            s.Append(BemerkungKopf); s.Append(" ");
            // N2 uses the current culture's grouping, so 1234.5 gives "1.234,50" under German
            // culture. For values of 1000 or more the ungrouped form is added as well, so either
            // spelling matches.
            s.Append(Wert.ToString("N2")); s.Append(" ");
            if (Wert >= 1000)
            {
                s.Append(Wert.ToString("0.00")); s.Append(" ");
            }
            // The type marker is appended without a trailing space, so it joins the next token.
            if (Typ == GutschriftTyp.GutschriftManual)
                s.Append("GU");
            if (Typ == GutschriftTyp.LastschriftManual)
                s.Append("LA");
            // Difference tokens are added only for the two manual position types, and only when
            // Diff_Wert has a value.
            if (Diff_Wert.HasValue)
            {
                if (Typ == GutschriftTyp.GutschriftManual || Typ == GutschriftTyp.LastschriftManual)
                {
                    s.Append(Diff_Wert.Value.ToString("0.00")); s.Append(Diff_Wert.Value.ToString("N2"));
                }
            }
            if (Positionen != null)
            {
                // Starts with every header word plus the formatted values. Any entry found in some
                // position's BemerkungBeide is dropped, leaving only header words no position
                // already carries.
                List<string> toSkipList = new List<string>();
                if (BemerkungKopf != null)
                    toSkipList.AddRange(BemerkungKopf.Split(' ').ToList());
                toSkipList.Add(Wert.ToString("N2"));
                if (Wert >= 1000)
                    toSkipList.Add(Wert.ToString("0.00"));
                foreach (var pos in Positionen)
                {
                    s.Append(pos.SuchtextPosition); s.Append(" ");
                    // Iterates over a copy, because removing from the list being enumerated would
                    // throw InvalidOperationException.
                    foreach (var skip in toSkipList.ToList())
                        if (pos.BemerkungBeide.Contains(skip))
                            toSkipList.Remove(skip);
                }
                StringBuilder sKopf = new StringBuilder();
                sKopf.Append(Belegnummer); sKopf.Append(" ");
                foreach (string text in toSkipList)
                {
                    sKopf.Append(text); sKopf.Append(" ");
                }
                // Every position receives the same lowercased header text.
                string textKopf = sKopf.ToString().ToLower();
                foreach (var pos in Positionen)
                {
                    pos.SuchtextKopf = textKopf;
                }
            }

            // Stored before the header text is appended, so SuchtextPosition never contains
            // SuchtextKopf.
            SuchtextPosition = s.ToString().ToLower();
            s.Append(SuchtextKopf); s.Append(" ");
            Suchtext = s.ToString().ToLower();
        }

        public bool IsEqualKey(IIdentifyVM other)
        {
            // Equal only for the exact same runtime type with pocos that match by EqualsKey; a
            // null argument gives false.
            return other != null && other.GetType() == GetType() && ((GutschriftVM)other).Poco.EqualsKey(Poco);
        }

        #endregion

        #endregion

        #region Zusätzliche Felder

        private bool _editedWhileFilterActive;

        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set { SetProperty(ref _editedWhileFilterActive, value); }
        }

        public long BelegnummerInt
        {
            get
            {
                // A null or non-numeric number gives -1, so in Belegnummer_Sort it sorts ahead of
                // any non-negative number.
                if (long.TryParse(Belegnummer, out long result))
                    return result;
                return -1;
            }
        }

        public long Belegnummer_Sort => BelegnummerInt;

        public string BelegnummerText
        {
            get
            {
                // Credit types get the "GU" prefix and debit types "LA"; any other type shows
                // "???".
                switch (Typ)
                {
                    case GutschriftTyp.EvidenzbueroAbrechnung: return "GU " + Belegnummer;
                    case GutschriftTyp.EvidenzbueroBelastung: return "LA " + Belegnummer;
                    case GutschriftTyp.ManuelleGutschriftAufEvidenz: return "GU " + Belegnummer;
                    case GutschriftTyp.GutschriftManual: return "GU " + Belegnummer;
                    case GutschriftTyp.ManuelleLastschriftAufEvidenz: return "LA " + Belegnummer;
                    case GutschriftTyp.LastschriftManual: return "LA " + Belegnummer;
                    default: return "???";
                }
            }
        }

        public string FreigabeBenutzer => Alphaschein?.FreigegebenDurch?.LoginName;

        public string BemerkungKopf => Alphaschein?.FreigabeBemerkung;

        public bool EigeneDokumenteVorhanden => this == null ? false : EigeneDokumente > 0;

        private bool _isBelegPinned;
        public bool IsBelegPinned
        {
            get { return _isBelegPinned; }
            set { SetProperty(ref _isBelegPinned, value); }
        }

        /// <summary>
        /// Lists EigeneDokumente and IsBelegPinned as the inputs of this value, for the dependency
        /// collection behind the static handler.
        /// </summary>
        [DataDependency(nameof(EigeneDokumente))]
        [DataDependency(nameof(IsBelegPinned))]
        public bool ShowDokumentStatusSymbol => IsBelegPinned || EigeneDokumenteVorhanden;

        public string Vereinbarung => Alphaschein?.Vereinbarung;


        /// <summary>
        /// Approval is read only from the Alphaschein's approval date; with no Alphaschein, the
        /// note is not approved.
        /// </summary>
        public bool Freigegeben
        {
            get
            {
                var alphaschein = Alphaschein;
                if (alphaschein == null)
                    return false;
                return alphaschein.FreigegebenAm.HasValue;
            }
        }

        private string _suchtext;

        public string Suchtext
        {
            get { return _suchtext; }
            set { SetProperty(ref _suchtext, value); }
        }

        private string _suchtextPosition;

        public string SuchtextPosition
        {
            get { return _suchtextPosition; }
            private set { SetProperty(ref _suchtextPosition, value); }
        }

        private string _suchtextKopf;

        /// <summary>
        /// Set from outside. A real change, as SetProperty reports it, triggers a full
        /// recomputation so that Suchtext includes the new header text.
        /// </summary>
        public string SuchtextKopf
        {
            get { return _suchtextKopf; }
            set
            {
                if (SetProperty(ref _suchtextKopf, value))
                    UpdateCalcedFields();
            }
        }

        /// <summary>
        /// Replaced as a whole by the status computation rather than changed field by field from
        /// outside.
        /// </summary>
        private RechnungskontrolleCommon.BelegStatus _status;

        public RechnungskontrolleCommon.BelegStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private RechnungskontrolleCommon.FreigabeStatus _freigabe;

        public RechnungskontrolleCommon.FreigabeStatus Freigabe
        {
            get { return _freigabe; }
            set { SetProperty(ref _freigabe, value); }
        }

        private string _systembemerkung;

        public string Systembemerkung
        {
            get { return _systembemerkung; }
            set { SetProperty(ref _systembemerkung, value); }
        }

        /// <summary>
        /// Joins the system remark and the header remark with " | " when both exist. If
        /// Systembemerkung is empty and BemerkungKopf is null, the result is "", because appending
        /// null to a string adds nothing.
        /// </summary>
        private string GetBemerkung()
        {
            var bemerkung = string.Empty;
            if (!string.IsNullOrEmpty(Systembemerkung))
            {
                bemerkung += Systembemerkung;
                if (!string.IsNullOrEmpty(BemerkungKopf))
                    bemerkung += $" | {BemerkungKopf}";
            }
            else
            {
                bemerkung += BemerkungKopf;
            }
            return bemerkung;
        }

        public string BemerkungBeide => GetBemerkung();

        /// <summary>
        /// These flatten two Status flags into properties of their own, so the notifications raised
        /// in the status computation can reach them.
        /// </summary>
        public bool Status_HatDifferenz => Status.HatDifferenz;
        public bool Status_NochEtwasZuErledigen => Status.NochEtwasZuErledigen;

        /// <summary>
        /// Sign convention: a manual credit expects the negated value, a manual debit the value
        /// itself, and every other type 0. Example: GutschriftManual with Wert 20 gives -20.
        /// </summary>
        public decimal? Expected_Wert => Typ == GutschriftTyp.GutschriftManual ? Wert * -1 : Typ == GutschriftTyp.LastschriftManual ? Wert : 0;

        /// <summary>
        /// Null whenever Matches_Wert is null, because nullable subtraction propagates null.
        /// </summary>
        public decimal? Diff_Wert => Expected_Wert - Matches_Wert;

        #endregion

        #region IRechnungPositionVM

        public bool RechnungPositionsMarker => true;

        public string BelegnummerRechnung
        {
            get
            {
                // When booking data differ, the warning replaces the typed number.
                if (IstDifferenzBuchungsdaten)
                    return "Wertdifferenz in den Buchungsdaten!";

                switch (Typ)
                {
                    case GutschriftTyp.EvidenzbueroAbrechnung: return "GU " + Belegnummer;
                    case GutschriftTyp.EvidenzbueroBelastung: return "LA " + Belegnummer;
                    case GutschriftTyp.ManuelleGutschriftAufEvidenz: return "GU " + Belegnummer;
                    case GutschriftTyp.GutschriftManual: return "GU " + Belegnummer;
                    case GutschriftTyp.ManuelleLastschriftAufEvidenz: return "LA " + Belegnummer;
                    case GutschriftTyp.LastschriftManual: return "LA " + Belegnummer;
                    default: return "???";
                }
            }
        }

        private IRechnungVM _rechnungFull;

        public IRechnungVM RechnungFull
        {
            get { return _rechnungFull; }
            // There is no equality check and no notification. Every assignment recomputes, because
            // the Rueckfuehrung and Kreditor checks and the amount in the remark read this value.
            set
            {
                _rechnungFull = value;
                UpdateCalcedFields();
            }
        }

        private ObservableCollection<AlphascheinPositionVM> _sichtbarePositionen;

        public ObservableCollection<AlphascheinPositionVM> SichtbarePositionen
        {
            get
            {
                // Built lazily on first read, then cached. It is a separate collection, so later
                // changes to Positionen or Typ do not show up in it.
                if (_sichtbarePositionen == null && Positionen != null)
                {
                    if (Typ == GutschriftTyp.ManuelleLastschriftAufEvidenz || Typ == GutschriftTyp.ManuelleGutschriftAufEvidenz)
                    {
                        // For manual-on-evidence types, only positions flagged as manual evidence
                        // positions are visible.
                        _sichtbarePositionen = new ObservableCollection<AlphascheinPositionVM>(Positionen.Where(p => p.IstManuelleEvidenzPosition));
                    }
                    else
                    {
                        _sichtbarePositionen = new ObservableCollection<AlphascheinPositionVM>(Positionen);
                    }
                }
                return _sichtbarePositionen;
            }
        }

        #region


        public UserVM FreigegebenDurch => Alphaschein?.FreigegebenDurch;

        public DateTime? FreigegebenAm
        {
            get { return Alphaschein?.FreigegebenAm; }
            // Needs a non-null Alphaschein, otherwise the assignment throws
            // NullReferenceException. Nothing here recomputes after the write.
            set { Alphaschein.FreigegebenAm = value; }
        }

        #endregion

        #endregion

        #region IRechnungPositionVM - übersetzt

        public IRechnungPositionPoco RechnungPositionPoco => Poco;

        public bool IstDifferenz => false;

        /// <summary>
        /// The evidence-bureau types and the manual-on-evidence types are headers; IsPosition
        /// covers the two purely manual types.
        /// </summary>
        public bool IsKopf => Typ == GutschriftTyp.EvidenzbueroAbrechnung || Typ == GutschriftTyp.EvidenzbueroBelastung || Typ == GutschriftTyp.ManuelleGutschriftAufEvidenz || Typ == GutschriftTyp.ManuelleLastschriftAufEvidenz;

        public bool IsKopf_Gutschrift => IsKopf;

        public bool IsPosition => Typ == GutschriftTyp.GutschriftManual || Typ == GutschriftTyp.LastschriftManual;
        public bool IsPosition_Rechnung => IsPosition;
        public bool HasBelegnummer => true;
        public string BelegnummerMitTyp => BelegnummerRechnung;
        /// <summary>
        /// A predecessor exists only for a position that has matched an invoice.
        /// </summary>
        public bool HatVorgaenger => IsPosition && DidMatchRechnung;

        /// <summary>
        /// Set from outside. Setting it does not recompute, so the "Storniert von" remark only
        /// appears on the next recompute.
        /// </summary>
        public GutschriftVM StorniertVonGutschrift { get; set; }

        public void SetRealStornoVonGutschrift(GutschriftVM storno)
        {
            // Goes through the private setter, which writes the poco and recomputes.
            StornoVonGutschrift = storno;
        }

        /// <summary>
        /// Reset and recomputed on each pass of the status computation, which also raises its
        /// notification.
        /// </summary>
        public bool StornoDifferenz { get; set; } = false;

        public bool IstManuelleEvidenzPosition => Poco.IstManuelleEvidenzPosition;

        /// <summary>
        /// Exposes the attached invoice as the approval header; it is null until RechnungFull is
        /// set.
        /// </summary>
        public IFreigabeVM BelegKopf => RechnungFull;

        #endregion
    }
}
