/*
 * Wraps three data objects in view models whose properties read from the wrapped Poco and write
 * back into it through SetProperty: a saved favourite with search, filter and sort settings, an
 * export run (FibuExportVM), and the single documents it holds (FibuExportBelegVM). FibuExportVM
 * turns its Poco's document list into an ObservableCollection of FibuExportBelegVM and mirrors
 * every change of that collection back into the Poco's list. Each FibuExportBelegVM picks one of
 * its Tageslieferschein, Gutschrift or Rechnung as Beleg when constructed, and derives its type
 * code, amounts and search text from that choice. Search texts are rebuilt in
 * UpdateCalcedFields_ManualPost. IsEqualKey accepts only objects of exactly the same runtime type
 * with equal Poco keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Holds one saved favourite. All state lives in Poco, and apart from EditedWhileFilterActive
    /// this class keeps no fields of its own.
    /// </summary>
    public class FavoritenVM : BackedViewModel<FavoritenPoco>, IIdentifyVM
    {
        public FavoritenVM() : this(new FavoritenPoco())
        {
        }

        public FavoritenVM(FavoritenPoco poco) : base(poco)
        {
        }

        public int Id
        {
            get => Poco.Id;
            // Passes the current value, the new value and a write-back into Poco to SetProperty,
            // followed by the property names to notify; the other Poco-backed properties follow
            // the same pattern.
            set => SetProperty(Id, value, (_) => Poco.Id = _, nameof(Id));
        }

        public string Bezeichnung
        {
            get => Poco.Bezeichnung;
            set => SetProperty(Bezeichnung, value, (_) => Poco.Bezeichnung = _, nameof(Bezeichnung));
        }

        #region Sammelrabatteinstellungen

        /// <summary>
        /// Search term, quick filter and sort order are stored per list. These three belong to
        /// Sammelrabatte, and the next two groups repeat them for Auftragsrabatte and Abrufer.
        /// </summary>
        public string SuchbegriffSammelrabatte
        {
            get => Poco.SuchbegriffSammelrabatte;
            set => SetProperty(SuchbegriffSammelrabatte, value, (_) => Poco.SuchbegriffSammelrabatte = _, nameof(SuchbegriffSammelrabatte));
        }

        public AktionenSchnellfilterEnum SchnellfilterSammelrabatte
        {
            get => Poco.SchnellfilterSammelrabatte;
            set => SetProperty(SchnellfilterSammelrabatte, value, (_) => Poco.SchnellfilterSammelrabatte = _, nameof(SchnellfilterSammelrabatte));
        }

        public AktionenSortEnum SortierungSammelrabatte
        {
            get => Poco.SortierungSammelrabatte;
            set => SetProperty(SortierungSammelrabatte, value, (_) => Poco.SortierungSammelrabatte = _, nameof(SortierungSammelrabatte));
        }
        #endregion

        #region Auftragsrabatteinstellungen

        public string SuchbegriffAuftragsrabatte
        {
            get => Poco.SuchbegriffAuftragsrabatte;
            set => SetProperty(SuchbegriffAuftragsrabatte, value, (_) => Poco.SuchbegriffAuftragsrabatte = _, nameof(SuchbegriffAuftragsrabatte));
        }

        public AktionenSchnellfilterEnum SchnellfilterAuftragsrabatte
        {
            get => Poco.SchnellfilterAuftragsrabatte;
            set => SetProperty(SchnellfilterAuftragsrabatte, value, (_) => Poco.SchnellfilterAuftragsrabatte = _, nameof(SchnellfilterAuftragsrabatte));
        }

        public AktionenSortEnum SortierungAuftragsrabatte
        {
            get => Poco.SortierungAuftragsrabatte;
            set => SetProperty(SortierungAuftragsrabatte, value, (_) => Poco.SortierungAuftragsrabatte = _, nameof(SortierungAuftragsrabatte));
        }
        #endregion

        #region Abrufereinstellungen

        public string SuchbegriffAbrufer
        {
            get => Poco.SuchbegriffAbrufer;
            set => SetProperty(SuchbegriffAbrufer, value, (_) => Poco.SuchbegriffAbrufer = _, nameof(SuchbegriffAbrufer));
        }

        public AktionenSchnellfilterEnum SchnellfilterAbrufer
        {
            get => Poco.SchnellfilterAbrufer;
            set => SetProperty(SchnellfilterAbrufer, value, (_) => Poco.SchnellfilterAbrufer = _, nameof(SchnellfilterAbrufer));
        }

        public AktionenSortEnum SortierungAbrufer
        {
            get => Poco.SortierungAbrufer;
            set => SetProperty(SortierungAbrufer, value, (_) => Poco.SortierungAbrufer = _, nameof(SortierungAbrufer));
        }
        public bool IstBridalinFavorit
        {
            get => Poco.IstSanodatFavorit;
            // Stored in Poco.IstSanodatFavorit despite the property name.
            // IstSanodatFavorit_EnumText is passed as an extra name so its dependent text is
            // refreshed together with the flag.
            set => SetProperty(IstBridalinFavorit, value, (_) => Poco.IstSanodatFavorit = _, nameof(IstBridalinFavorit), nameof(IstSanodatFavorit_EnumText));
        }
        #endregion

        #region Translation
        /// <summary>
        /// Has no backing field: it yields "Ja" while IstBridalinFavorit is true and "Nein"
        /// otherwise.
        /// </summary>
        public string IstSanodatFavorit_EnumText => IstBridalinFavorit ? "Ja" : "Nein";
        #endregion

        /// <summary>
        /// Plain auto-property required by IIdentifyVM. Nothing in this class reads or writes it.
        /// </summary>
        public bool EditedWhileFilterActive { get; set; }

        /// <summary>
        /// Returns false for null and for any other runtime type, including subclasses. Otherwise
        /// the result depends only on Poco.EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
            => other != null && other.GetType() == GetType() && ((FavoritenVM)other).Poco.EqualsKey(Poco);

        /// <summary>
        /// Filled once, when the type is initialised, from application resources.
        /// Application.Current must exist at that moment, and FindResource throws for a missing
        /// key, which makes the type's initialisation fail. Looking up a filter value without an
        /// entry throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<AktionenSchnellfilterEnum, string> EnumResourceFilterDictionary = new Dictionary<AktionenSchnellfilterEnum, string>
        {
            { AktionenSchnellfilterEnum.Alle, Application.Current.FindResource("AktionenFilterAlle").ToString() },
            { AktionenSchnellfilterEnum.NichtFreigegeben, Application.Current.FindResource("AktionenFilterNichtFreigegeben").ToString() },
            { AktionenSchnellfilterEnum.Freigegeben, Application.Current.FindResource("AktionenFilterFreigegeben").ToString() },
            { AktionenSchnellfilterEnum.MitWarnung, Application.Current.FindResource("AktionenFilterMitWarnung").ToString() },
            { AktionenSchnellfilterEnum.Mindestmenge, Application.Current.FindResource("AktionenFilterMindestmenge").ToString() }
        };

        /// <summary>
        /// Same scheme as the filter texts, for the four listed sort values.
        /// </summary>
        public static Dictionary<AktionenSortEnum, string> EnumResourceSortDictionary = new Dictionary<AktionenSortEnum, string>
        {
            { AktionenSortEnum.Ekf, Application.Current.FindResource("AktionenSortEkf").ToString() },
            { AktionenSortEnum.Ende, Application.Current.FindResource("AktionenSortEnde").ToString() },
            { AktionenSortEnum.Aktion, Application.Current.FindResource("AktionenSortAktion").ToString() },
            { AktionenSortEnum.Alphabetisch, Application.Current.FindResource("AktionenSortAlphabetisch").ToString() }
        };
    }

    /// <summary>
    /// One document inside an export. It wraps whichever of Tageslieferschein, Gutschrift and
    /// Rechnung its Poco references and derives display, search and amount data from the one chosen
    /// as Beleg.
    /// </summary>
    public class FibuExportBelegVM : BackedViewModel<FibuExportBelegPoco>, IIdentifyVM
    {
        /// <summary>
        /// Every derived property reads from this. It is assigned only in the constructor; the
        /// private setters below leave it unchanged. When none of the three documents is present it
        /// stays null, and BelegNummer, Belegdatum, BelegTyp, DokumentTyp and the amounts then
        /// throw NullReferenceException.
        /// </summary>
        public IRekoElementVM Beleg;
        private FibuExportVM _FibuExport;
        private TageslieferscheinVM _Tageslieferschein;
        private GutschriftVM _Gutschrift;
        private RechnungVM _Rechnung;
        private string _suchtext;
        private bool _exportAktiv;
        private string _vertriebsweg;
        /// <summary>
        /// Export header assigned from outside. IsDeleted reads its Status, not FibuExport's.
        /// </summary>
        private FibuExportVM _KopfFull;

        public FibuExportBelegVM() : this(new FibuExportBelegPoco())
        {
        }

        public FibuExportBelegVM(FibuExportBelegPoco poco) : base(poco)
        {
            // A nested Poco gets a view model only if it is present; a missing reference stays
            // null.
            _FibuExport = Poco.FibuExport != null ? new FibuExportVM(Poco.FibuExport) : null;
            _Tageslieferschein = Poco.Tageslieferschein != null ? new TageslieferscheinVM(Poco.Tageslieferschein) : null;
            _Gutschrift = Poco.Gutschrift != null ? new GutschriftVM(Poco.Gutschrift) : null;
            _Rechnung = Poco.Rechnung != null ? new RechnungVM(Poco.Rechnung) : null;
            UpdateCalcedFields();

            // Priority is Tageslieferschein, then Gutschrift, then Rechnung. For example, a Poco
            // holding both a Gutschrift and a Rechnung is shown as the Gutschrift. Rechnung is
            // taken even when it is null.
            if(_Tageslieferschein != null)
            {
                Beleg = _Tageslieferschein;
            }
            else if(_Gutschrift != null)
            {
                Beleg = _Gutschrift;
            }
            else
            {
                Beleg = _Rechnung;
            }
        }
        
        public int Id
        {
            get => Poco.Id;
            set => SetProperty(Id, value, (_) => Poco.Id = _, nameof(Id));
        }

        public FibuExportVM FibuExport
        {
            get => _FibuExport;
            // Writes the new view model's Poco (or null) back into this Poco and recalculates. The
            // three setters below work the same way, and none of them reselects Beleg.
            private set => SetProperty(ref _FibuExport, value, () =>
            {
                Poco.FibuExport = _FibuExport?.Poco;
                UpdateCalcedFields();
            }, nameof(FibuExport));
        }

        public TageslieferscheinVM Tageslieferschein
        {
            get => _Tageslieferschein;
            private set => SetProperty(ref _Tageslieferschein, value, () =>
            {
                Poco.Tageslieferschein = _Tageslieferschein?.Poco;
                UpdateCalcedFields();
            }, nameof(Tageslieferschein));
        }

        public GutschriftVM Gutschrift
        {
            get => _Gutschrift;
            private set => SetProperty(ref _Gutschrift, value, () =>
            {
                Poco.Gutschrift = _Gutschrift?.Poco;
                UpdateCalcedFields();
            }, nameof(Gutschrift));
        }

        public RechnungVM Rechnung
        {
            get => _Rechnung;
            private set => SetProperty(ref _Rechnung, value, () =>
            {
                Poco.Rechnung = _Rechnung?.Poco;
                UpdateCalcedFields();
            }, nameof(Rechnung));
        }

        /// <summary>
        /// Adds the search-text rebuild to the base recalculation.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            UpdateSuchtext();
        }

        /// <summary>
        /// Builds the lower-cased search text from the type-prefixed number and the date. For
        /// example, BelegTyp "RG" with Belegnummer 4711 gives "rg 4711 " followed by the date and a
        /// trailing space. The date is formatted with DateTime.ToString() in the current culture.
        /// Without a Beleg the text is empty.
        /// </summary>
        private void UpdateSuchtext()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if(Beleg != null)
            {
                sb.Append(BelegNummer);
                sb.Append(" ");
                sb.Append(Belegdatum.ToString());
                sb.Append(" ");
            }

            Suchtext = sb.ToString().ToLower();
        }
        #region Calculated Fields

        /// <summary>
        /// The setter is public, and FibuExportVM.UpdateSuchtext also writes this value. It can
        /// therefore hold text other than what this class built.
        /// </summary>
        public string Suchtext
        {
            get => _suchtext;

            set => SetProperty(ref _suchtext, value);
        }

        /// <summary>
        /// Type code, a space, then the number; for example, "SR" and 12 give "SR 12".
        /// </summary>
        public string BelegNummer => BelegTyp + " " + Beleg.Belegnummer;

        public string Nummer => Beleg.Belegnummer;

        public DateTime Belegdatum => Beleg.Belegdatum;

        public bool ExportAktiv
        {
            get => _exportAktiv;
            set => SetProperty(ref _exportAktiv, value);
        }

        /// <summary>
        /// All three amounts are null while ExportAktiv is false, so the document shows no figures
        /// until it is activated.
        /// </summary>
        public decimal? Netto => ExportAktiv ? Beleg.Wert : (decimal?)null;

        public decimal? USt => ExportAktiv ? Beleg.WertMWSt : (decimal?)null;

        public decimal? Brutto => ExportAktiv ? Beleg.WertBrutto : (decimal?)null;

        /// <summary>
        /// Compares Beleg's exact runtime type: TageslieferscheinVM gives "RG" and RechnungVM gives
        /// "SR". GutschriftVM gives "GS" for Typ Gutschrift or Retourengutschrift and "LS" for any
        /// other Typ. Any other type, including a subclass, gives "". GetVertriebsweg switches on
        /// these strings, so any change here must be mirrored there.
        /// </summary>
        public string BelegTyp 
        {
            get
            {

                if (Beleg.GetType() == typeof(TageslieferscheinVM))
                {
                    return "RG";
                }

                if (Beleg.GetType() == typeof(RechnungVM))
                {
                    return "SR";
                }

                if (Beleg.GetType() == typeof(GutschriftVM))
                {
                    // Reads _Gutschrift rather than Beleg. The constructor picks a GutschriftVM as
                    // Beleg only from _Gutschrift, so both refer to the same object here.
                    GutschriftTyp gutschriftTyp = _Gutschrift.Typ;
                    if(gutschriftTyp == GutschriftTyp.Gutschrift || gutschriftTyp == GutschriftTyp.Retourengutschrift)
                    {
                        return "GS";
                    }
                    else
                    {
                        return "LS";
                    }
                    
                }

                return "";
            }
        }

        /// <summary>
        /// Plain field without change notification. Nothing in this class fills it; GetVertriebsweg
        /// resolves the Vertriebsweg separately.
        /// </summary>
        public string Vertriebsweg
        {
            get => _vertriebsweg;
            set => _vertriebsweg = value;
        }

        /// <summary>
        /// Taken from the Beleg's RekoLieferant, independently of the Vertriebsweg string above.
        /// </summary>
        public int VertriebswegId => Beleg.RekoLieferant.Id;

        /// <summary>
        /// Throws NullReferenceException while KopfFull has not been set.
        /// </summary>
        public bool IsDeleted => KopfFull.Status == FibuExportStatusEnum.Deleted ? true : false;

        public FibuExportVM KopfFull
        {
            get => _KopfFull;
            set
            {
                // Throws only when FibuExport and the KopfFull already stored are both set and
                // their Ids differ. While KopfFull is still null, the assignment passes.
                if (FibuExport != null && KopfFull != null && FibuExport.Id != KopfFull.Id)
                    throw new ArgumentException("ID von Kopf muss mit ID von KopfFull zusammenpassen.");
                SetProperty(ref _KopfFull, value);
                // Runs after every assignment, even one that SetProperty sees as unchanged, so
                // Suchtext is rebuilt each time.
                UpdateCalcedFields_ManualPost();
            }
        }
        /// <summary>
        /// Checks the same exact types as BelegTyp. Every Gutschrift maps to
        /// ZuordnungsTyp.Gutschrift, so "GS" and "LS" documents share one value. Any other type
        /// gives null.
        /// </summary>
        public JALRINIX.Common.Services.Impl.DocumentHelperService.ZuordnungsTyp? DokumentTyp
        {
            get
            {
                if (Beleg.GetType() == typeof(TageslieferscheinVM))
                {
                    return JALRINIX.Common.Services.Impl.DocumentHelperService.ZuordnungsTyp.Tageslieferschein;
                }

                if (Beleg.GetType() == typeof(RechnungVM))
                {
                    return JALRINIX.Common.Services.Impl.DocumentHelperService.ZuordnungsTyp.Rechnung;
                }

                if (Beleg.GetType() == typeof(GutschriftVM))
                {
                    return JALRINIX.Common.Services.Impl.DocumentHelperService.ZuordnungsTyp.Gutschrift;
                }

                return null;
            }
        }

        #endregion

        #region Service

        /// <summary>
        /// Resolves the Vertriebsweg through the property that matches BelegTyp's code and returns
        /// its Poco. For example, "LS" reads Gutschrift.Vertriebsweg. An empty code gives null, and
        /// a null Vertriebsweg on the matched view model throws.
        /// </summary>
        public VertriebswegPoco GetVertriebsweg()
        {
            switch (BelegTyp)
            {
                case "RG":
                    return Tageslieferschein.Vertriebsweg.Poco;
                case "SR":
                    return Rechnung.Vertriebsweg.Poco;
                case "GS":
                case "LS":
                    return Gutschrift.Vertriebsweg.Poco;
            }
            return null;
        }
        #endregion

        #region IIdentifyVM

        public bool EditedWhileFilterActive { get; set; }

        public bool IsEqualKey(IIdentifyVM other)
            => other != null && other.GetType() == GetType() && ((FibuExportBelegVM)other).Poco.EqualsKey(Poco);

        #endregion
    }

    /// <summary>
    /// One export run: number, status, totals, the users who exported or cancelled it with the
    /// dates, and its documents as an observable collection.
    /// </summary>
    public class FibuExportVM : BackedViewModel<FibuExportPoco>, IIdentifyVM
    {
        private ObservableCollection<FibuExportBelegVM> _Belege;
        private UserVM _ExportiertDurch;
        private UserVM _AufgehobenDurch;
        private string _suchtext;

        public FibuExportVM() : this(new FibuExportPoco())
        {
        }

        public FibuExportVM(FibuExportPoco poco) : base(poco)
        {
            // Assigns through the Belege setter rather than the field, so that setter's wiring
            // code handles the initial list. Each Poco in Poco.Belege gets its own
            // FibuExportBelegVM, in list order.
            Belege = Poco.Belege != null ? new ObservableCollection<FibuExportBelegVM>(Poco.Belege.Select(x => new FibuExportBelegVM(x))) : null;
            _ExportiertDurch = Poco.ExportiertDurch != null ? new UserVM(Poco.ExportiertDurch) : null;
            _AufgehobenDurch = Poco.AufgehobenDurch != null ? new UserVM(Poco.AufgehobenDurch) : null;
            UpdateCalcedFields();
        }


        #region Numerische Properties

        public int Id
        {
            get => Poco.Id;
            set => SetProperty(Id, value, (_) => Poco.Id = _, nameof(Id));
        }

        public int Nummer
        {
            get => Poco.Nummer;
            set => SetProperty(Nummer, value, (_) => Poco.Nummer = _, nameof(Nummer));
        }

        public FibuExportStatusEnum Status
        {
            get => Poco.Status;
            set => SetProperty(Status, value, (_) => Poco.Status = _,
                nameof(Status));
        }

        public int BelegMenge
        {
            get => Poco.BelegMenge;
            set => SetProperty(BelegMenge, value, (_) => Poco.BelegMenge = _, nameof(BelegMenge));
        }

        public ObservableCollection<FibuExportBelegVM> Belege
        {
            get => _Belege;
            // Remembers the outgoing collection so the handler can be detached from it before
            // being attached to the new one.
            private set
            {
                ObservableCollection<FibuExportBelegVM> oldObservable = _Belege;
                SetProperty(ref _Belege, value, () =>
                {
                    // On any collection change, empties Poco.Belege and refills it from the
                    // wrappers' Pocos in collection order, then recalculates. Every change
                    // therefore costs a full rebuild. Sender and args are ignored, which allows
                    // the direct call with nulls below.
                    NotifyCollectionChangedEventHandler handler = (sender, args) =>
                    {
                        Poco.Belege.Clear();
                        Poco.Belege.AddRange(_Belege.Select(x => x.Poco));

                        UpdateCalcedFields();
                    };
                    if (oldObservable != null)
                        oldObservable.CollectionChanged -= handler;
                    _Belege.CollectionChanged += handler;
                    // Runs the handler once right away, so Poco.Belege matches the new collection
                    // without waiting for a change.
                    handler(null, null);
                }, nameof(Belege));
            }
        }

        public decimal Netto
        {
            get => Poco.Netto;
            set => SetProperty(Netto, value, (_) => Poco.Netto = _,
                nameof(Netto));
        }

        public decimal? USt
        {
            get => Poco.USt;
            set => SetProperty(Poco.USt, value, (_) => Poco.USt = _,
                nameof(USt));
        }

        public decimal? Brutto
        {
            get => Poco.Brutto;
            set => SetProperty(Brutto, value, (_) => Poco.Brutto = _,
                nameof(Brutto));
        }

        #endregion

        #region Fremdschlüssel-Properties

        public UserVM ExportiertDurch
        {
            get => _ExportiertDurch;
            // The setter is private: it writes the user's Poco (or null) back and recalculates.
            // AufgehobenDurch works the same way.
            private set => SetProperty(ref _ExportiertDurch, value, () =>
            {
                Poco.ExportiertDurch = _ExportiertDurch?.Poco;
                UpdateCalcedFields();
            }, nameof(ExportiertDurch));
        }

        public DateTime? ExportiertAm
        {
            get => Poco.ExportiertAm;
            set => SetProperty(Poco.ExportiertAm, value, (_) => Poco.ExportiertAm = _,
                nameof(ExportiertAm));
        }

        public UserVM AufgehobenDurch
        {
            get => _AufgehobenDurch;
            private set => SetProperty(ref _AufgehobenDurch, value, () =>
            {
                Poco.AufgehobenDurch = _AufgehobenDurch?.Poco;
                UpdateCalcedFields();
            }, nameof(AufgehobenDurch));
        }

        public DateTime? AufgehobenAm
        {
            get => Poco.AufgehobenAm;
            set => SetProperty(Poco.AufgehobenAm, value, (_) => Poco.AufgehobenAm = _,
                nameof(AufgehobenAm));
        }

        public int EigeneDokumente
        {
            get => Poco.EigeneDokumente;
            set => SetProperty(EigeneDokumente, value, (_) => Poco.EigeneDokumente = _, nameof(EigeneDokumente));
        }

        public string Bemerkung
        {
            get => Poco.Bemerkung;
            set => SetProperty(Bemerkung, value, (_) => Poco.Bemerkung = _, nameof(Bemerkung));
        }

        #endregion

        #region Calculated Fields

        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            UpdateSuchtext();
        }

        /// <summary>
        /// Concatenates the number and date of every document into one lower-cased text. For
        /// example, documents "RG 1" and "SR 2" give "rg 1 &lt;date&gt; sr 2 &lt;date&gt; ". With
        /// Belege null the result is empty.
        /// </summary>
        private void UpdateSuchtext()
        {
            StringBuilder sb = new StringBuilder();
            if(Belege != null)
            {
                foreach (FibuExportBelegVM beleg in Belege)
                {
                    sb.Append(beleg.BelegNummer);
                    sb.Append(" ");
                    sb.Append(beleg.Belegdatum.ToString());
                    sb.Append(" ");

                    beleg.Suchtext = Suchtext;
                }
            }
            
            Suchtext = sb.ToString().ToLower();
        }

        public string Suchtext
        {
            get => _suchtext;

            set => SetProperty(ref _suchtext, value);
        }

        public FibuExportVM ThisVM => this;

        /// <summary>
        /// Maps Open to 1, Closed to 2 and Deleted to 3; any other status gives 0.
        /// </summary>
        public int StatusXaml
        {
            get
            {
                switch (this.Status)
                {
                    case FibuExportStatusEnum.Open:
                        return 1;
                    case FibuExportStatusEnum.Closed:
                        return 2;
                    case FibuExportStatusEnum.Deleted:
                        return 3;
                    default:
                        return 0;
                }
            }
        }

        public bool IsDeleted => Status == FibuExportStatusEnum.Deleted ? true : false;

        /// <summary>
        /// Null when no exporting user is set; AufgehobenDurchUI below behaves the same.
        /// </summary>
        public string ExportiertDurchUI => ExportiertDurch?.LoginName;

        public string AufgehobenDurchUI => AufgehobenDurch?.LoginName;

        /// <summary>
        /// No number while the export is Open; for every other status, Nummer is shown.
        /// </summary>
        public int? NummerDataGrid => Status == FibuExportStatusEnum.Open ? null : (int?)Nummer;
        #endregion

        #region IIdentifyVM

        public bool EditedWhileFilterActive { get; set; }

        /// <summary>
        /// Same rule as in the other view models: exact runtime type and equal Poco keys, with null
        /// giving false.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
            => other != null && other.GetType() == GetType() && ((FibuExportVM)other).Poco.EqualsKey(Poco);

        #endregion
    }
}
