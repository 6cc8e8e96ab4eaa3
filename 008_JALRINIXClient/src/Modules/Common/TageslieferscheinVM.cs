/*
 * Wraps a day delivery-note record (TageslieferscheinPoco) in a bindable view model that writes
 * every edit straight into the record and raises change notifications. Nested records (user,
 * invoice head, positions, surcharge, storno links) are wrapped in their own view models on
 * construction, and their private setters keep the record's references in step. After any change,
 * UpdateCalcedFields_ManualPost rebuilds the derived Status and Freigabe values, the system remark
 * and the search texts. The search text is built here and the shared head part is pushed into
 * every child position. Positions get a back-reference to this object whenever Alphascheine is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;

using QUAVABEX.Text;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

using QUAVABEX.DataModel;

namespace JALRINIX.Client.Modules.Common
{
public class TageslieferscheinVM : BackedViewModel<TageslieferscheinPoco>
            , IFreigabeVM, IPinableVM, IIdentifyVM, IRekoElementVM, IPositionVM
{
    #region Property-Changed-Event-Mechanism

    // statische Member des Delegaten
    private static readonly PropertyChangedEventHandler PropertyChangedHandler;

    // static Konstruktor
    static TageslieferscheinVM()
    {
        // jede Member-Function, die mit "DataDependencyAttribute"
        // annotiert ist, fuer den automatisch generierten Raise-Mechanismus
        // bei Property-Changed-Events persistieren.
        PropertyChangedHandler =
                QUAVABEX.DataModel.DataDependencyTools
                    .PropertyChangedFromDependenciesForRaisePropertyChangedMethod<TageslieferscheinVM>(
                        QUAVABEX.DataModel.DataDependencyTools
                            .CollectDependencies<TageslieferscheinVM>());
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Default-Konstruktor.
    /// </summary>
    public TageslieferscheinVM() : this(new TageslieferscheinPoco())
    {
    }

    /// <summary>
    /// Konstruktor, der alle Felder und Variablen des Objekts
    /// mit den im Poco vorhandenen Daten initialisiert.
    /// </summary>
    /// <param name="poco">Das initialisierende POCO.</param>
    public TageslieferscheinVM(TageslieferscheinPoco poco) : base(poco)
    {
        // Poco zuweisen
        _Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;

        _FreigegebenDurch = Poco.FreigegebenDurch != null ? new UserVM(Poco.FreigegebenDurch) : null;

        _Kopf = Poco.Kopf != null ? new RechnungVM(Poco.Kopf) : null;

        // Unlike the other nested members, the position list goes through its private setter, so
        // the collection-changed hook is installed and the record's list is rebuilt from the
        // wrapped items at once.
        TageslieferscheinPositionen = Poco.TageslieferscheinPositionen != null ? new ObservableCollection<AlphascheinVM>(Poco.TageslieferscheinPositionen.Select(x =>
                {
                    return new AlphascheinVM(x);
                })) : null;

        _AlphascheinFreigabeAufgehoben = Poco.AlphascheinFreigabeAufgehoben != null ? new AlphascheinVM(Poco.AlphascheinFreigabeAufgehoben) : null;

        _TageslieferscheinFreigabeAufgehoben = Poco.TageslieferscheinFreigabeAufgehoben != null ? new TageslieferscheinVM(Poco.TageslieferscheinFreigabeAufgehoben) : null;

        _TageslieferscheinPositionZuschlag = Poco.TageslieferscheinPositionZuschlag != null ? new TageslieferscheinPositionZuschlagVM(Poco.TageslieferscheinPositionZuschlag) : null;

        _StornoVonTageslieferschein = Poco.StornoVonTageslieferschein != null ? new TageslieferscheinVM(Poco.StornoVonTageslieferschein) : null;

        _AlreadyMatchedSammelrechnung = Poco.AlreadyMatchedSammelrechnung != null ? new RechnungVM(Poco.AlreadyMatchedSammelrechnung) : null;

        _RekoLieferant = Poco.RekoLieferant != null ? new ArchiveNodeVM(Poco.RekoLieferant) : null;

        // Derived state is computed before any handler is attached, so this first pass raises
        // notifications with no listeners.
        UpdateCalcedFields();

        // PropertyChanged in TageslieferscheinVM_PropertyChanged ausloesen
        this.PropertyChanged += TageslieferscheinVM_PropertyChanged;
        // aus dem SDB die Member als Listener hinzufuegen,
        // die auf Property-Changed-Events reagieren sollen
        this.PropertyChanged += PropertyChangedHandler;
    }

    #endregion

    #region Properties

    public int Id
    {
        get { return Poco.Id; }
        set
        {
            // The equality check means recalculation and notification run only on a real change.
            // Assigning the same Id again does nothing.
            if( !Object.Equals(Poco.Id, value) )
            {
                Poco.Id = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public TageslieferscheinTyp Typ
    {
        get { return Poco.Typ; }
        set
        {
            if( !Object.Equals(Poco.Typ, value) )
            {
                Poco.Typ = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public string Belegnummer
    {
        get { return Poco.Belegnummer; }
        set
        {
            if( !Object.Equals(Poco.Belegnummer, value) )
            {
                Poco.Belegnummer = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public DateTime Belegdatum
    {
        get { return Poco.Belegdatum; }
        set
        {
            if( !Object.Equals(Poco.Belegdatum, value) )
            {
                Poco.Belegdatum = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    private VertriebswegVM _Vertriebsweg;

    public VertriebswegVM Vertriebsweg
    {
        get { return _Vertriebsweg; }
        private set
        {
            // SetProperty stores the new wrapper. The callback then points the record at the
            // wrapper's inner record, or at null when the wrapper is cleared, and recalculates.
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
            if( !Object.Equals(Poco.Wert, value) )
            {
                Poco.Wert = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public decimal? WertMWSt
    {
        get { return Poco.WertMWSt; }
        set
        {
            if( !Object.Equals(Poco.WertMWSt, value) )
            {
                Poco.WertMWSt = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public decimal? WertBrutto
    {
        get { return Poco.WertBrutto; }
        set
        {
            if( !Object.Equals(Poco.WertBrutto, value) )
            {
                Poco.WertBrutto = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public decimal? Matches_Wert
    {
        get { return Poco.Matches_Wert; }
        set
        {
            if( !Object.Equals(Poco.Matches_Wert, value) )
            {
                Poco.Matches_Wert = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public bool Matches_HabenDifferenz
    {
        get { return Poco.Matches_HabenDifferenz; }
        set
        {
            if( !Object.Equals(Poco.Matches_HabenDifferenz, value) )
            {
                Poco.Matches_HabenDifferenz = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                // The Ja/Nein display text has no stored value of its own, so it must be raised
                // explicitly next to the flag it mirrors.
                RaisePropertyChanged(() => Matches_HabenDifferenz_EnumText);
            }
        }
    }

    public string Matches_HabenDifferenz_EnumText
    {
        get
        {
            // Fixed German display labels are used for grid columns in place of the raw boolean.
            return Matches_HabenDifferenz ? "Ja" : "Nein";
        }

    }

    public bool Matches_Freigegeben
    {
        get { return Poco.Matches_Freigegeben; }
        set
        {
            if( !Object.Equals(Poco.Matches_Freigegeben, value) )
            {
                Poco.Matches_Freigegeben = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => Matches_Freigegeben_EnumText);
            }
        }
    }

    public string Matches_Freigegeben_EnumText
    {
        get
        {
            return Matches_Freigegeben ? "Ja" : "Nein";
        }

    }

    public int EigeneDokumente
    {
        get { return Poco.EigeneDokumente; }
        set
        {
            if( !Object.Equals(Poco.EigeneDokumente, value) )
            {
                Poco.EigeneDokumente = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public RechnungAuftragsartEnum Auftragsart
    {
        get { return Poco.Auftragsart; }
        set
        {
            if( !Object.Equals(Poco.Auftragsart, value) )
            {
                Poco.Auftragsart = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    private UserVM _FreigegebenDurch;

    public UserVM FreigegebenDurch
    {
        get { return _FreigegebenDurch; }
        private set
        {
            SetProperty(ref _FreigegebenDurch, value, () =>
            {
                Poco.FreigegebenDurch = _FreigegebenDurch?.Poco;

                UpdateCalcedFields();
            });
        }
    }

    public DateTime? FreigegebenAm
    {
        get { return Poco.FreigegebenAm; }
        set
        {
            if( !Object.Equals(Poco.FreigegebenAm, value) )
            {
                Poco.FreigegebenAm = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public int? FreigegebenNummer
    {
        get { return Poco.FreigegebenNummer; }
        set
        {
            if( !Object.Equals(Poco.FreigegebenNummer, value) )
            {
                Poco.FreigegebenNummer = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public string FreigabeBemerkung
    {
        get { return Poco.FreigabeBemerkung; }
        set
        {
            if( !Object.Equals(Poco.FreigabeBemerkung, value) )
            {
                Poco.FreigabeBemerkung = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public string Systembemerkung
    {
        get { return Poco.Systembemerkung; }
        set
        {
            if( !Object.Equals(Poco.Systembemerkung, value) )
            {
                Poco.Systembemerkung = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    private RechnungVM _Kopf;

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

    private ObservableCollection<AlphascheinVM> _TageslieferscheinPositionen;

    public ObservableCollection<AlphascheinVM> TageslieferscheinPositionen
    {
        get { return _TageslieferscheinPositionen; }
        private set
        {
            // The previous collection is captured before SetProperty replaces the field, so the
            // handler can be detached from it afterwards.
            var oldObservable = _TageslieferscheinPositionen;

            SetProperty(ref _TageslieferscheinPositionen, value, () =>
            {
                // Every change of the observable collection, of any kind, clears the record's list
                // and rebuilds it from the wrapped items. The list is mirrored as a whole rather
                // than per item.
                NotifyCollectionChangedEventHandler handler = (sender, args) =>
                {
                    Poco.TageslieferscheinPositionen.Clear();
                    Poco.TageslieferscheinPositionen.AddRange(_TageslieferscheinPositionen.Select(x => x.Poco));

                    UpdateCalcedFields();
                };

                if(oldObservable != null)
                {
                    oldObservable.CollectionChanged -= handler;
                }

                _TageslieferscheinPositionen.CollectionChanged += handler;

                // The handler is invoked once by hand, so the record's list matches the newly
                // assigned collection before any collection event fires.
                handler(null, null);
            });
        }
    }

    public decimal? ZuschlaegeTageslieferschein
    {
        get { return Poco.ZuschlaegeTageslieferschein; }
        set
        {
            if( !Object.Equals(Poco.ZuschlaegeTageslieferschein, value) )
            {
                Poco.ZuschlaegeTageslieferschein = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public bool MatchedFully
    {
        get { return Poco.MatchedFully; }
        set
        {
            if( !Object.Equals(Poco.MatchedFully, value) )
            {
                Poco.MatchedFully = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => MatchedFully_EnumText);
            }
        }
    }

    public string MatchedFully_EnumText
    {
        get
        {
            return MatchedFully ? "Ja" : "Nein";
        }

    }

    public bool IstDifferenz
    {
        get { return Poco.IstDifferenz; }
        set
        {
            if( !Object.Equals(Poco.IstDifferenz, value) )
            {
                Poco.IstDifferenz = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => IstDifferenz_EnumText);
            }
        }
    }

    public string IstDifferenz_EnumText
    {
        get
        {
            return IstDifferenz ? "Ja" : "Nein";
        }

    }

    public bool EvidenzAngelegt
    {
        get { return Poco.EvidenzAngelegt; }
        set
        {
            if( !Object.Equals(Poco.EvidenzAngelegt, value) )
            {
                Poco.EvidenzAngelegt = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => EvidenzAngelegt_EnumText);
            }
        }
    }

    public string EvidenzAngelegt_EnumText
    {
        get
        {
            return EvidenzAngelegt ? "Ja" : "Nein";
        }

    }

    public bool IstManuelleEvidenzPosition
    {
        get { return Poco.IstManuelleEvidenzPosition; }
        set
        {
            if( !Object.Equals(Poco.IstManuelleEvidenzPosition, value) )
            {
                Poco.IstManuelleEvidenzPosition = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => IstManuelleEvidenzPosition_EnumText);
            }
        }
    }

    public string IstManuelleEvidenzPosition_EnumText
    {
        get
        {
            return IstManuelleEvidenzPosition ? "Ja" : "Nein";
        }

    }

    private AlphascheinVM _AlphascheinFreigabeAufgehoben;

    public AlphascheinVM AlphascheinFreigabeAufgehoben
    {
        get { return _AlphascheinFreigabeAufgehoben; }
        private set
        {
            SetProperty(ref _AlphascheinFreigabeAufgehoben, value, () =>
            {
                Poco.AlphascheinFreigabeAufgehoben = _AlphascheinFreigabeAufgehoben?.Poco;

                UpdateCalcedFields();
            });
        }
    }

    private TageslieferscheinVM _TageslieferscheinFreigabeAufgehoben;

    public TageslieferscheinVM TageslieferscheinFreigabeAufgehoben
    {
        get { return _TageslieferscheinFreigabeAufgehoben; }
        private set
        {
            SetProperty(ref _TageslieferscheinFreigabeAufgehoben, value, () =>
            {
                Poco.TageslieferscheinFreigabeAufgehoben = _TageslieferscheinFreigabeAufgehoben?.Poco;

                UpdateCalcedFields();
            });
        }
    }

    private TageslieferscheinPositionZuschlagVM _TageslieferscheinPositionZuschlag;

    public TageslieferscheinPositionZuschlagVM TageslieferscheinPositionZuschlag
    {
        get { return _TageslieferscheinPositionZuschlag; }
        private set
        {
            SetProperty(ref _TageslieferscheinPositionZuschlag, value, () =>
            {
                Poco.TageslieferscheinPositionZuschlag = _TageslieferscheinPositionZuschlag?.Poco;

                UpdateCalcedFields();
            });
        }
    }

    public bool IstDifferenzBuchungsdaten
    {
        get { return Poco.IstDifferenzBuchungsdaten; }
        set
        {
            if( !Object.Equals(Poco.IstDifferenzBuchungsdaten, value) )
            {
                Poco.IstDifferenzBuchungsdaten = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => IstDifferenzBuchungsdaten_EnumText);
            }
        }
    }

    public string IstDifferenzBuchungsdaten_EnumText
    {
        get
        {
            return IstDifferenzBuchungsdaten ? "Ja" : "Nein";
        }

    }

    public DateTime? StorniertAm
    {
        get { return Poco.StorniertAm; }
        set
        {
            if( !Object.Equals(Poco.StorniertAm, value) )
            {
                Poco.StorniertAm = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    public bool IsStorno
    {
        get { return Poco.IsStorno; }
        set
        {
            if( !Object.Equals(Poco.IsStorno, value) )
            {
                Poco.IsStorno = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => IsStorno_EnumText);
            }
        }
    }

    public string IsStorno_EnumText
    {
        get
        {
            return IsStorno ? "Ja" : "Nein";
        }

    }

    public string StornoVonTageslieferscheinBelegnummer
    {
        get { return Poco.StornoVonTageslieferscheinBelegnummer; }
        set
        {
            if( !Object.Equals(Poco.StornoVonTageslieferscheinBelegnummer, value) )
            {
                Poco.StornoVonTageslieferscheinBelegnummer = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
            }
        }
    }

    private TageslieferscheinVM _StornoVonTageslieferschein;

    public TageslieferscheinVM StornoVonTageslieferschein
    {
        get { return _StornoVonTageslieferschein; }
        private set
        {
            SetProperty(ref _StornoVonTageslieferschein, value, () =>
            {
                Poco.StornoVonTageslieferschein = _StornoVonTageslieferschein?.Poco;

                UpdateCalcedFields();
            });
        }
    }

    public bool ReceivedMatchesWertAlreadyUsed
    {
        get { return Poco.ReceivedMatchesWertAlreadyUsed; }
        set
        {
            if( !Object.Equals(Poco.ReceivedMatchesWertAlreadyUsed, value) )
            {
                Poco.ReceivedMatchesWertAlreadyUsed = value;
                UpdateCalcedFields();
                RaisePropertyChanged();
                RaisePropertyChanged(() => ReceivedMatchesWertAlreadyUsed_EnumText);
            }
        }
    }

    public string ReceivedMatchesWertAlreadyUsed_EnumText
    {
        get
        {
            return ReceivedMatchesWertAlreadyUsed ? "Ja" : "Nein";
        }

    }

    private RechnungVM _AlreadyMatchedSammelrechnung;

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

    /// <summary>
    /// Overrides a base hook and calls the base version first. It then rebuilds Status, Freigabe,
    /// StornoDifferenz and Systembemerkung from the current values, and at the end refreshes the
    /// search texts.
    /// </summary>
    public override void UpdateCalcedFields_ManualPost()
    {
        // A storno document is expected to carry the negated value of the document it reverses.
        // Multiplying by -1 turns 100 into -100 for the comparison further down.
        int multi = -1;

        base.UpdateCalcedFields_ManualPost();

        // The current Status is read into a local, its fields are set one by one, and the result
        // is written back through the Status setter further down.
        RechnungskontrolleCommon.BelegStatus status = Status;
        string systembemerkung = "";

        status._istBeleg = true;
        // The head invoice may be an IRechnungVM that is not a RechnungVM. The cast then yields
        // null, and only the document's own type decides this test.
        if(this.Typ == TageslieferscheinTyp.Alphaschein || this.Typ == TageslieferscheinTyp.Sammelrechnung || this.Typ == TageslieferscheinTyp.Sammellieferschein || (this.RechnungFull as RechnungVM)?.Typ == RechnungTyp.Sammelrechnung)
        {
            status._istFreizugebenderBeleg = true;
        }
        status._istManuell = this.Typ == TageslieferscheinTyp.Sammellieferschein || this.Typ == TageslieferscheinTyp.Rechnung || this.Typ == TageslieferscheinTyp.Tagesrechnung;
        // For manual documents the release button starts greyed. Rechnung and Tagesrechnung enable
        // it again as soon as one position is not yet released.
        status._freigabeButtonGrau = status._istManuell;
        if(status._istManuell)
        {
            if(this.Typ == TageslieferscheinTyp.Rechnung || this.Typ == TageslieferscheinTyp.Tagesrechnung)
            {
                if(Alphascheine?.Any(a => !a.Match_Freigegeben) == true)
                {
                    status._freigabeButtonGrau = false;
                }
            }
        }
        status._freigegeben = Freigegeben;
        status._freigegebenExplizit = Freigegeben && this.FreigegebenDurch != null;
        // A value gap counts as a difference unless the surcharges explain it exactly. With Wert
        // 120, Matches_Wert 100 and surcharges 20, Diff_Wert is 20, which equals the surcharge, so
        // there is no difference unless Matches_HabenDifferenz is set.
        status._hatDifferenz = (this.Diff_Wert != 0 && this.Diff_Wert != this.ZuschlaegeTageslieferschein) || this.Matches_HabenDifferenz;
        status._canViewOrEditBemerkung = this.Typ != TageslieferscheinTyp.Rechnung;
        status._canEditEvidenzenStreichen = false;

        if(this.Kopf != null)
        {
            status._canViewOrEditEvidenzen = this.Typ != TageslieferscheinTyp.Rechnung;
            status._evidenzAngelegt = this.EvidenzAngelegt;
            // Because && binds tighter than ||, there is work left in three cases: booking-data
            // differences, a difference without evidence, or a full match that is neither released
            // nor a difference. A released document never has work left.
            status._nochEtwasZuErledigen = (IstDifferenzBuchungsdaten || (status.HatDifferenz && !status.EvidenzAngelegt || !Matches_Freigegeben && !IstDifferenz && MatchedFully)) && !status.Freigegeben;
        }
        else
        {
            // Without a head invoice, the state comes from the positions instead of from this
            // document's own match flags.
            status._canViewOrEditEvidenzen = status._istFreizugebenderBeleg && status._istManuell;
            // Evidence counts as created only if every position with a difference has evidence or
            // is a manual evidence position, and at least one position has evidence. An empty list
            // gives false because Any fails.
            status._evidenzAngelegt = (this.TageslieferscheinPositionen != null) ? this.TageslieferscheinPositionen.All(n =>
            {
                if(n.Status.HatDifferenz)
                {
                    if(!n.Status.EvidenzAngelegt)
                    {
                        return n.IstManuelleEvidenzPosition;
                    }
                }

                return true;
            }) && this.TageslieferscheinPositionen.Any(n => n.Status.EvidenzAngelegt) : false;
            // Outstanding work bubbles up from the positions, surcharge entries included, since
            // Alphascheine also holds the surcharge view models.
            status._nochEtwasZuErledigen = (Alphascheine != null) ? Alphascheine.Any(a => a.Status.NochEtwasZuErledigen) : false;
        }

        Status = status;

        // The remark messages overwrite each other in order: value difference, then booking-data
        // difference, then storno, then cancelled, so the last case that applies wins.
        if(this.Kopf != null)
        {
            if(IstDifferenz)
            {
                // The second value is the gap between invoice and single documents. With an
                // invoice Wert of 500 and this Wert of 480, it shows 500.00 and 20.00. Without
                // RechnungFull both placeholders format null and stay empty.
                systembemerkung = string.Format
                ("Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!\n" +
                "Wert laut Rechnung: {0:#,0.00}\n" +
                "Wert laut Einzelbelegen: {1:#,0.00}\n" +
                "Die Rechnung ist inkonsistent.",

                RechnungFull?.Wert,

                RechnungFull?.Wert - Wert);
            }

            if (IstDifferenzBuchungsdaten)
            {
                systembemerkung = string.Format("Sofern EUR {0:#,0.00} der Nettosumme des Dokuments (rechts) entsprechen, können Sie den Beleg freigeben.\nDie Buchhaltung erhält das Dokument ohne Buchungssätze.\n\nAndernfalls wenden Sie sich bitte an die Bridalin.",
                RechnungFull?.Wert);
            }
        }

        // Fields are written only when their source is set. A cleared FreigegebenDurch,
        // FreigegebenAm or FreigegebenNummer leaves the value from an earlier pass in Freigabe.
        RechnungskontrolleCommon.FreigabeStatus freigabe = Freigabe;
        if(FreigegebenDurch != null)
        {
            freigabe._freigegebenDurch = FreigabeBenutzer;
        }
        if(FreigegebenAm != null)
        {
            freigabe._freigegebenAm = FreigegebenAm.Value.ToString("dd.MM.yyyy") ?? "";
        }
        if(FreigegebenNummer != null)
        {
            freigabe._freigegebenNummer = FreigegebenNummer;
        }
        Freigabe = freigabe;

        // StornoDifferenz is reset on every pass so that it never keeps a value from an earlier
        // storno state.
        this.StornoDifferenz = false;
        if(IsStorno)
        {
            systembemerkung = this.StornoVonTageslieferschein?.Belegnummer != null ? ("Storniert " + this.StornoVonTageslieferschein.BelegnummerText) : ("Stornobeleg");

            // When the reversed document is unknown, the fallback compares Wert with itself and
            // yields false. Original 100 and storno -100 give no difference, while storno -90
            // gives one.
            this.StornoDifferenz = this.Wert != (this.StornoVonTageslieferschein?.Wert * multi ?? this.Wert);

            if(this.StornoDifferenz)
            {
                systembemerkung += " mit Differenz!";
            }
        }
        // This branch runs after the storno branch. For a document that is both a storno and
        // cancelled, it replaces that remark and the StornoDifferenz result.
        if(StorniertAm != null)
        {
            // StorniertVonTageslieferschein is a plain auto-property, so its value comes only from
            // outside this class.
            systembemerkung = this.StorniertVonTageslieferschein?.Belegnummer != null ? ("Storniert von " + this.StorniertVonTageslieferschein.BelegnummerText) : ("Beleg wurde storniert");

            this.StornoDifferenz = this.Wert != (this.StorniertVonTageslieferschein?.Wert * multi ?? this.Wert);

            if(this.StornoDifferenz)
            {
                systembemerkung += " mit Differenz!";
            }
        }

        if(this.AlreadyMatchedSammelrechnung != null)
        {
            // The text is appended to any earlier remark with no separator in between.
            systembemerkung += "Der Sammellieferschein ist bereits " + this.AlreadyMatchedSammelrechnung.BelegnummerMitTyp + " zugeordnet.";
        }

        // This goes through the setter, which recalculates again only if the text differs from the
        // stored one.
        this.Systembemerkung = systembemerkung;

        // None of these computed members have a setter that notifies, so each is raised by hand
        // after every recalculation.
        RaisePropertyChanged(() => StornoDifferenz);
        RaisePropertyChanged(() => Status_HatDifferenz);
        RaisePropertyChanged(() => Status_NochEtwasZuErledigen);
        RaisePropertyChanged(() => Diff_Wert);
        RaisePropertyChanged(() => EigeneDokumenteVorhanden);

        // Search texts are built last because they read BemerkungBeide and Diff_Wert, both fixed
        // only by the steps above.
        UpdateSuchtext();
    }

    /// <summary>
    /// Builds three search texts. SuchtextPosition holds this document's own terms plus the
    /// positions' texts. Suchtext adds SuchtextKopf to that. Each position's SuchtextKopf receives
    /// the shared head terms that the position does not already contain.
    /// </summary>
    private void UpdateSuchtext()
    {
        List<string> terms = new List<string>()
        {
           BemerkungBeide
        };
        // Diff_Wert is never null here, since Wert is not nullable and the missing match value
        // counts as 0. Both formats are added so that searches match either form: 1234.5 gives
        // 1234.50 and the current culture's N2 form, for example 1,234.50.
        if (Diff_Wert != null)
        {
            terms.Add(((decimal)Diff_Wert).ToString("N2"));
            terms.Add(((decimal)Diff_Wert).ToString("0.00"));
        }

        StringBuilder sb = new StringBuilder();
        sb.Append(string.Join(" ", terms));
        sb.Append(" ");

        // Rechnung documents are listed under a fixed label. Documents with a head invoice use
        // BelegnummerRechnung, which may be a difference warning, and all others use their own
        // Belegnummer.
        string belegnummerSuchtext = Typ == TageslieferscheinTyp.Rechnung ? "Erwarteter Sammellieferschein"
            : Kopf != null ? BelegnummerRechnung : Belegnummer;

        sb.Append(belegnummerSuchtext);
        if(Typ == TageslieferscheinTyp.Tageslieferschein || Typ == TageslieferscheinTyp.Rechnung)
        {
            // SL is appended right after the number with no space in between.
            sb.Append("SL");
        }

        if (this.TageslieferscheinPositionen != null)
        {
            // Each read of Alphascheine rebuilds the list and resets the positions'
            // back-references. This loop and the one below each build their own list.
            foreach(ITageslieferscheinPositionVM pos in Alphascheine)
            {
                sb.Append(pos.SuchtextPosition);
                sb.Append(" ");

                //remove part from terms to make them unique
                foreach(var term in terms.ToList())
                {
                    if (pos.BemerkungBeide.ContainsIgnoreCase(term))
                    {
                        terms.Remove(term);
                    }
                    if (pos.Diff_Wert != null)
                    {
                        if (((decimal)pos.Diff_Wert).ToString("N2").ContainsIgnoreCase(term))
                        {
                            terms.Remove(term);
                        }
                        if (((decimal)pos.Diff_Wert).ToString("0.00").ContainsIgnoreCase(term))
                        {
                            terms.Remove(term);
                        }
                    }
                }
            }
            StringBuilder sb_ = new StringBuilder();
            sb_.Append(belegnummerSuchtext);
            sb_.Append(" ");
            sb_.Append(string.Join(" ", terms));
            // The head part is lowercased like the other search texts, which keeps the comparison
            // free of case.
            string commonBelegPositionSuchtext = sb_.ToString().ToLower();

            foreach(ITageslieferscheinPositionVM p in Alphascheine)
            {
                // In this class the SuchtextKopf setter recalculates on a real change, so
                // reassigning an unchanged text causes no extra work.
                p.SuchtextKopf = commonBelegPositionSuchtext;
            }
        }
        SuchtextPosition = sb.ToString().ToLower();

        // The own SuchtextKopf is appended only after SuchtextPosition has been taken, so the
        // position text leaves out the head part.
        sb.Append(SuchtextKopf);
        sb.Append(" ");

        Suchtext = sb.ToString().ToLower();
    }

    private DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM> _alphascheine;
    /// <summary>
    /// Flattens the positions into one list. The head surcharge comes first, then each position
    /// followed by its own surcharge. Without a position collection, the list built on the last
    /// read is returned, which stays null if none was ever built.
    /// </summary>
    public DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM> Alphascheine
    {
        get {
            if(TageslieferscheinPositionen != null)
            {
                List<ITageslieferscheinPositionVM> ign = new List<ITageslieferscheinPositionVM>();
                if(TageslieferscheinPositionZuschlag != null)
                {
                    // Surcharge entries copy the status of the position they belong to and point
                    // back to this document, so grids and the outstanding-work check treat them
                    // like that position.
                    TageslieferscheinPositionZuschlag.Status = TageslieferscheinPositionZuschlag.Position.Status;
                    TageslieferscheinPositionZuschlag.TageslieferscheinFull = this;
                    ign.Add(TageslieferscheinPositionZuschlag);
                }
                foreach(AlphascheinVM k in TageslieferscheinPositionen)
                {
                    ign.Add(k);
                    k.TageslieferscheinFull = this;

                    if(k.TageslieferscheinPositionZuschlag != null)
                    {
                        k.TageslieferscheinPositionZuschlag.Status = k.TageslieferscheinPositionZuschlag.Position.Status;
                        k.TageslieferscheinPositionZuschlag.TageslieferscheinFull = this;
                        ign.Add(k.TageslieferscheinPositionZuschlag);
                    }
                }
                _alphascheine = new DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM>(ign);
            }
          return _alphascheine;
        } 
    }

    private DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM> _sichtbarePositionen;
    public DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM> SichtbarePositionen
    {
        get {
            // This is computed once, on the first read that finds positions, and cached. Later
            // changes to Typ or to the positions do not rebuild it.
            if(_sichtbarePositionen == null && Alphascheine != null)
            {
                if(Typ == TageslieferscheinTyp.Sammellieferschein || Typ == TageslieferscheinTyp.Rechnung || Typ == TageslieferscheinTyp.Tagesrechnung)
                {
                    // These document types show only manual evidence positions, so a
                    // Sammellieferschein with no such positions shows an empty grid.
                    _sichtbarePositionen = new DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM>(Alphascheine.Where(p => p.IstManuelleEvidenzPosition));
                }
                else
                {
                    _sichtbarePositionen = new DataGridPositionList<ITageslieferscheinPositionVM, AlphascheinVM>(Alphascheine);
                }
            }

            return _sichtbarePositionen;
        } 
    }


    /// <summary>
    /// Freigegeben and FreigabeBenutzer are read from stored properties and have no setters of
    /// their own, so their notifications are raised here when the stored ones change.
    /// </summary>
    private void TageslieferscheinVM_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
        switch(e.PropertyName)
        {
            case nameof(FreigegebenAm):
                RaisePropertyChanged(() => Freigegeben);
                break;
            case nameof(FreigegebenDurch):
                RaisePropertyChanged(() => FreigabeBenutzer);
                break;
            default:

                break;
        }
    }

    #endregion

    #region Computed properties

    private RechnungskontrolleCommon.BelegStatus _status;
    /// <summary>
    /// A new value notifies through SetProperty. Status_HatDifferenz and
    /// Status_NochEtwasZuErledigen only read from it and are raised by hand during recalculation.
    /// </summary>
    public RechnungskontrolleCommon.BelegStatus Status { get { return _status; } set { SetProperty(ref _status, value); } }

    private RechnungskontrolleCommon.FreigabeStatus _freigabe;
    public RechnungskontrolleCommon.FreigabeStatus Freigabe { get { return _freigabe; } set { SetProperty(ref _freigabe, value); } }

    /// <summary>
    /// Having a release date is all that counts here. A date without a releasing user still counts
    /// as released, and then only _freigegebenExplizit stays false.
    /// </summary>
    public bool Freigegeben { get { return FreigegebenAm != null; } }
    public string FreigabeBenutzer { get { return FreigegebenDurch?.LoginName; } }

    public bool Status_HatDifferenz { get { return Status.HatDifferenz; } }
    public bool Status_NochEtwasZuErledigen { get { return Status.NochEtwasZuErledigen; } }

    public long BelegnummerInt {
       get {
            // A Belegnummer that is not a pure integer sorts as -1. For example "0042" gives 42,
            // while "A12", null or an empty string give -1.
            if ( Int64.TryParse(Belegnummer, out var value) )
            {
                return value;
            }
            return -1;
        } 
       
    }

    public long Belegnummer_Sort
    {
        get
        {
            if (Typ == TageslieferscheinTyp.Rechnung || Typ == TageslieferscheinTyp.Tagesrechnung)
            {
                // Rechnung and Tagesrechnung get this fixed key, so in an ascending sort they come
                // after every number below 10000000000.
                return 10000000000;
            }
            else
            {
                return BelegnummerInt;
            }
        }
    }

    private string _suchtext;
    public string Suchtext { get { return _suchtext; } set { SetProperty(ref _suchtext, value); } }

    private string _suchtextPosition;
    public string SuchtextPosition { get { return _suchtextPosition; } private set { SetProperty(ref _suchtextPosition, value); } }

    private string _suchtextKopf;
    public string SuchtextKopf {
        get { return _suchtextKopf; }
        set
        {
            // Only a real change triggers recalculation. UpdateSuchtext sets this value on the
            // positions, so an unchanged head text does not recalculate each position again.
            if(SetProperty(ref _suchtextKopf, value))
            {
                UpdateCalcedFields();
            }
        }
    }

    public string Vereinbarung { get { return Auftragsart == RechnungAuftragsartEnum.Hkp ? "FRAB" : ""; } }

    public string BemerkungBeide { get { return GetBemerkung(); } }

    /// <summary>
    /// Joins the system remark and the release remark with " | ". If only one of them is set, it is
    /// returned alone, and if neither is set the result is an empty string.
    /// </summary>
    private string GetBemerkung()
    {
        string bemerkung = string.Empty;
        if(!string.IsNullOrEmpty(Systembemerkung))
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

    public bool IsEqualKey(IIdentifyVM other)
    {
        // The runtime types must match exactly, so a subclass instance with the same Id is not
        // treated as the same key.
        return other != null && other.GetType() == this.GetType() && ((TageslieferscheinVM)other).Id == this.Id;
    }

    private bool _editedWhileFilterActive;
    public bool EditedWhileFilterActive { get { return _editedWhileFilterActive; } set { SetProperty(ref _editedWhileFilterActive, value); } }

    public decimal? Expected_Wert { get { return Wert; } }
    /// <summary>
    /// A missing match value counts as zero. Wert 250 with no match gives a difference of 250.
    /// </summary>
    public decimal? Diff_Wert { get { return Wert - Matches_Wert.GetValueOrDefault(); } }
    /// <summary>
    /// Null surcharges compare as false, so there is no surcharge flag.
    /// </summary>
    public bool Hat_Zuschlag { get { return ZuschlaegeTageslieferschein > 0; } }

    public bool EigeneDokumenteVorhanden { get { return EigeneDokumente > 0; } }

    private bool _isBelegPinned;
    public bool IsBelegPinned { get { return _isBelegPinned; } set { SetProperty(ref _isBelegPinned, value); } }

    [DataDependency(nameof(EigeneDokumente))]
    [DataDependency(nameof(IsBelegPinned))]
    public bool ShowDokumentStatusSymbol { get { return IsBelegPinned || EigeneDokumenteVorhanden; } }

    /// <summary>
    /// Difference warnings take the place of the number. The invoice difference wins when both
    /// difference flags are set.
    /// </summary>
    public string BelegnummerRechnung { 
        get{
            if(IstDifferenz)
            {
                return "Wertdifferenz auf der Rechnung";
            }
            else if (IstDifferenzBuchungsdaten)
            {
                return "Wertdifferenz in den Buchungsdaten!";
            }
            else
            {
                return "SL " + Belegnummer;
            }

            
        } 
    }
    public IRechnungVM RechnungFull
    {
        get {
            return _rechnungFull;
        }
        // There is no equality check, so every assignment recalculates, even with the same
        // invoice.
        set {
            _rechnungFull = value;
            this.UpdateCalcedFields();
        } 
    }
    private IRechnungVM _rechnungFull;

    public bool Match_Freigegeben { get { return Matches_Freigegeben; } }

    public IRechnungPositionPoco RechnungPositionPoco {
        get {
            return Poco;
        }
    }

    public bool DidMatchRechnung { get { return MatchedFully; } }
    public bool HasBelegnummer { get { return true; } }

    public bool IsKopf
    {
        get
        {
            // Tageslieferschein is the only type that is not a head, and IsPosition is true for
            // exactly that type.
            return Typ == TageslieferscheinTyp.Rechnung || Typ == TageslieferscheinTyp.Sammelrechnung || Typ == TageslieferscheinTyp.Alphaschein
                || Typ == TageslieferscheinTyp.Sammellieferschein || Typ == TageslieferscheinTyp.Tagesrechnung;
        }
    }
    public bool IsKopf_Tageslieferschein { get { return IsKopf; } }

    public bool IsPosition
    {
        get { return Typ == TageslieferscheinTyp.Tageslieferschein; }
    }
    public bool IsPosition_Rechnung { get { return IsPosition; } }

    public string BelegnummerText
    {
        get
        {
            // Rechnung and Tagesrechnung share the LS prefix. Every type not listed,
            // Tageslieferschein included, falls through to SL.
            switch(Typ)
            {
                case TageslieferscheinTyp.Rechnung:
                case TageslieferscheinTyp.Tagesrechnung:
                    return "LS " + Belegnummer;
                case TageslieferscheinTyp.Sammelrechnung:
                    return "RG " + Belegnummer;
            }
            return "SL " + Belegnummer;
        }
    }

    public bool HatVorgaenger { get { return IsPosition && DidMatchRechnung; } }

    public override string ToString()
    {
        return base.ToString() + " ID: " + Id.ToString();
    }

    public TageslieferscheinVM StorniertVonTageslieferschein { get; set; }

    /// <summary>
    /// A public way to set the reversed document through the private setter, which also writes its
    /// record into Poco and recalculates.
    /// </summary>
    public void SetRealStornoVonTageslieferschein(TageslieferscheinVM storno)
    {
        this.StornoVonTageslieferschein = storno;
    }

    public bool StornoDifferenz { get; set; }

    public string DataGridUseFieldLayout
    {
        get
        {
            // Names the grid field layout for manual evidence rows. Null lets the grid use its
            // default layout.
            return IstManuelleEvidenzPosition ? "ManuelleEvidenzFieldLayout " : null;
        }
    }

    public IFreigabeVM BelegKopf
    {
        get
        {
            return Kopf;
        }
    }

    #endregion // Computed properties
}

} // namespace
