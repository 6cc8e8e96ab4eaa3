/*
 * Wraps a backorder header record (RueckstandKopfPoco) for the UI, exposing its fields as
 * change-notifying properties and mirroring three child lists (SAP positions, WaWi positions,
 * article requests) as observable collections that write back into the poco whenever they change.
 * Most setters write the poco and then call UpdateCalcedFields, while
 * UpdateCalcedFields_ManualPost recomputes the derived values: article name, summed quantities,
 * PZN check and info text, backlog totals, status flags, request summary and search text. A
 * PropertyChanged subscription rebuilds the cached flat position list for the grid whenever the
 * SAP list, WaWi list or reorder quantity is announced as changed. The second constructor also
 * hands the owning list view model to the positions and creates a command helper, which
 * ClearVMCommandHelper later tears down.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Client.Modules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using QUAVABEX.Collections;
using JALRINIX.Client.Modules.OffeneLieferungen;

namespace JALRINIX.Client.Modules.Common
{
    //ViewModel für einen Rückstand-Kopf. 1 Kopf hat viele Artikel (s. "PositionenWaWi") und auch viele SAP-Rückstände (s. "PositionenSAP").
    //Bezeichnungen von Eigenschaften entsprechen denen der Datenbankobjekte.
    public class RueckstandKopfVM : BackedViewModel<RueckstandKopfPoco>, IRueckstandActivePosVM, IIdentifyVM
    {
        /// <summary>
        /// Only set by the constructor that receives the owning OffeneLieferungenViewModel; with
        /// the parameterless or poco-only constructor it stays null, and ClearVMCommandHelper
        /// resets it to null again.
        /// </summary>
        public RueckstandVMCommandHelper VMCommandHelper { get; private set; }
        #region Backing Fields
        private UserVM _ErledigtDurch;
        private RueckstandSessionVM _ZuRueckstandSession;
        private ObservableCollection<RueckstandSAPVM> _PositionenSAP;
        private ObservableCollection<RueckstandWaWiVM> _PositionenWaWi;
        private ObservableCollection<ArtikelNachfrageVM> _ArtikelNachfragen;
        private string _artikel;
        private string _nachfragenText;
        private bool _hasValidPZN;
        private string _artikelMitPZN;
        private decimal _summeMengeArtikelNachfragen;
        #endregion
        /// <summary>
        /// Starts from an empty poco, so all child lists are taken from whatever the new
        /// RueckstandKopfPoco holds.
        /// </summary>
        public RueckstandKopfVM() : this(new RueckstandKopfPoco())
        { }
        #region Abhängigkeiten Positionen
        /// <summary>
        /// Property names whose change notification invalidates the cached Positionen list; they
        /// match the inputs that PositionenAsFlatList reads.
        /// </summary>
        private ISet<string> PositionenDataDependencies { get; } = new HashSet<string>
        {
            "PositionenSAP",
            "PositionenWaWi",
            "MengeNachbestellen"
        };
        /// <summary>
        /// Listens to this object's own PropertyChanged events and rebuilds the flat position list
        /// only for the names in PositionenDataDependencies; all other properties pass through
        /// unchanged.
        /// </summary>
        private void RueckstandKopfVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PositionenDataDependencies.Contains(e.PropertyName))
            {
                PositionenUpdateCached();
            }
        }
        #endregion
        public RueckstandKopfVM(RueckstandKopfPoco poco) : base(poco)
        {
            // Subscribed before the collection properties are assigned below, so change
            // notifications raised by those assignments already reach the handler and fill the
            // cached position list.
            PropertyChanged += RueckstandKopfVM_PropertyChanged;
            // The backing field is written directly because the poco already holds this user;
            // going through the private setter would only write the same value back.
            _ErledigtDurch = Poco.ErledigtDurch != null ? new UserVM(Poco.ErledigtDurch) : null;
            _ZuRueckstandSession = Poco.ZuRueckstandSession != null ? new RueckstandSessionVM(Poco.ZuRueckstandSession) : null;
            // Each poco child gets its own wrapper view model, and the list is wrapped in an
            // ObservableCollection whose setter links it back to the poco list.
            PositionenSAP = Poco.PositionenSAP != null
                ? new ObservableCollection<RueckstandSAPVM>(Poco.PositionenSAP.Select(x => new RueckstandSAPVM(x)))
                : null;
            PositionenWaWi = Poco.PositionenWaWi != null
                ? new ObservableCollection<RueckstandWaWiVM>(Poco.PositionenWaWi.Select(x => new RueckstandWaWiVM(x)))
                : null;
            ArtikelNachfragen = Poco.ArtikelNachfragen != null
                ? new ObservableCollection<ArtikelNachfrageVM>(Poco.ArtikelNachfragen.Select(x => new ArtikelNachfrageVM(x)))
                : null;
            // Computes the derived fields once after all child collections exist, so totals and
            // texts are valid right after construction.
            UpdateCalcedFields();
        }
        /// <summary>
        /// Same as the poco-only constructor, except that SAP and WaWi positions receive the owning
        /// list view model and a command helper is created for this header.
        /// </summary>
        public RueckstandKopfVM(RueckstandKopfPoco poco, OffeneLieferungenViewModel rueckstandViewModel) : base(poco)
        {
            PropertyChanged += RueckstandKopfVM_PropertyChanged;
            _ErledigtDurch = Poco.ErledigtDurch != null ? new UserVM(Poco.ErledigtDurch) : null;
            _ZuRueckstandSession = Poco.ZuRueckstandSession != null ? new RueckstandSessionVM(Poco.ZuRueckstandSession) : null;
            PositionenSAP = Poco.PositionenSAP != null
                ? new ObservableCollection<RueckstandSAPVM>(Poco.PositionenSAP.Select(x => new RueckstandSAPVM(x, rueckstandViewModel)))
                : null;
            PositionenWaWi = Poco.PositionenWaWi != null
                ? new ObservableCollection<RueckstandWaWiVM>(Poco.PositionenWaWi.Select(x => new RueckstandWaWiVM(x, rueckstandViewModel)))
                : null;
            ArtikelNachfragen = Poco.ArtikelNachfragen != null
                ? new ObservableCollection<ArtikelNachfrageVM>(Poco.ArtikelNachfragen.Select(x => new ArtikelNachfrageVM(x)))
                : null;
            // Created after the collections are set, so the helper is built on a fully populated
            // header.
            VMCommandHelper = new RueckstandVMCommandHelper(this, rueckstandViewModel);
            UpdateCalcedFields();
        }
        #region Daten der Poco
        public int Id
        {
            get => Poco.Id;
            set
            {
                // The equality check skips the write, the recalculation and the notification when
                // the value is unchanged; the same pattern repeats in the other poco-backed
                // setters.
                if (!Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    // Derived values are recalculated before the change is announced, so listeners
                    // reacting to the notification see updated totals and texts.
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Id));
                }

            }
        }
        public string PZN
        {
            get => Poco.PZN;
            set
            {
                if (!Equals(Poco.PZN, value))
                {
                    // The PZN feeds the validity check, ArtikelMitPZN and the search text in
                    // UpdateCalcedFields_ManualPost.
                    Poco.PZN = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(PZN));
                }
            }
        }
        public decimal? MengeBearbeitet
        {
            get => Poco.MengeBearbeitet;
            set
            {
                if (!Equals(Poco.MengeBearbeitet, value))
                {
                    Poco.MengeBearbeitet = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeBearbeitet));
                }
            }
        }
        public UserVM ErledigtDurch
        {
            get => _ErledigtDurch;
            // After the field changes, the poco reference is updated (null when the user is
            // cleared) and the derived fields are recalculated, because ErledigtDurch decides
            // whether the status counts as explicitly released.
            private set => SetProperty(ref _ErledigtDurch, value, () => { Poco.ErledigtDurch = _ErledigtDurch?.Poco; UpdateCalcedFields(); });
        }
        public decimal? MengeNachbestellen
        {
            get => Poco.MengeNachbestellen;
            set
            {
                if (!Equals(Poco.MengeNachbestellen, value))
                {
                    // Besides the recalculation, its notification name is listed in
                    // PositionenDataDependencies, so the reorder row of the flat position list is
                    // rebuilt too.
                    Poco.MengeNachbestellen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeNachbestellen));
                }
            }
        }
        public RueckstandSessionVM ZuRueckstandSession
        {
            get => _ZuRueckstandSession;
            private set => SetProperty(ref _ZuRueckstandSession, value, () => { Poco.ZuRueckstandSession = _ZuRueckstandSession?.Poco; UpdateCalcedFields(); });
        }
        public ObservableCollection<RueckstandSAPVM> PositionenSAP
        {
            get => _PositionenSAP;
            private set
            {
                // The previous collection is captured before SetProperty replaces the field, so
                // the callback can still refer to it.
                var oldObservable = _PositionenSAP;
                SetProperty(ref _PositionenSAP, value, () =>
                {
                    // Mirrors the view model collection into the poco list: the poco list is
                    // cleared and refilled with each wrapper's Poco in the current order, then
                    // derived values are recalculated. Adding, removing or moving a position in
                    // the UI is therefore reflected in the persisted data.
                    NotifyCollectionChangedEventHandler handler = (sender, args) =>
                    {
                        Poco.PositionenSAP.Clear();
                        Poco.PositionenSAP.AddRange(_PositionenSAP.Select(x => x.Poco));
                        UpdateCalcedFields();
                    };
                    if (oldObservable != null)
                    {
                        oldObservable.CollectionChanged -= handler;
                    }

                    _PositionenSAP.CollectionChanged += handler;
                    // Called once right away so the poco list and the derived values match the
                    // newly assigned collection even before the first CollectionChanged event.
                    handler(null, null);
                });
            }
        }
        public ObservableCollection<RueckstandWaWiVM> PositionenWaWi
        {
            get => _PositionenWaWi;
            private set
            {
                // Same mirroring scheme as PositionenSAP, applied to the WaWi positions and the
                // poco's WaWi list.
                var oldObservable = _PositionenWaWi;
                SetProperty(ref _PositionenWaWi, value, () =>
                {
                    NotifyCollectionChangedEventHandler handler = (sender, args) =>
                    {
                        Poco.PositionenWaWi.Clear();
                        Poco.PositionenWaWi.AddRange(_PositionenWaWi.Select(x => x.Poco));
                        UpdateCalcedFields();
                    };
                    if (oldObservable != null)
                    {
                        oldObservable.CollectionChanged -= handler;
                    }

                    _PositionenWaWi.CollectionChanged += handler;
                    // Initial synchronisation of the poco list with the new collection.
                    handler(null, null);
                });
            }
        }
        /// <summary>
        /// Normally overwritten by UpdateCalcedFields_ManualPost with the sum of the WaWi
        /// positions' MengeApo, so a value set from outside holds only until the next
        /// recalculation.
        /// </summary>
        public decimal? MengeApo
        {
            get => Poco.MengeApo;
            set
            {
                if (!Equals(Poco.MengeApo, value))
                {
                    Poco.MengeApo = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeApo));
                }
            }
        }
        /// <summary>
        /// Recomputed as the sum of MengeHC over the SAP positions whenever the derived fields are
        /// updated.
        /// </summary>
        public decimal? MengeHC
        {
            get => Poco.MengeHC;
            set
            {
                if (!Equals(Poco.MengeHC, value))
                {
                    Poco.MengeHC = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeHC));
                }
            }
        }
        /// <summary>
        /// Recomputed as MengeHC minus MengeApo with missing values treated as 0; the status flag
        /// HasDiff depends on it.
        /// </summary>
        public decimal? MengeDiff
        {
            get => Poco.MengeDiff;
            set
            {
                if (!Equals(Poco.MengeDiff, value))
                {
                    Poco.MengeDiff = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(MengeDiff));
                }
            }
        }
        /// <summary>
        /// Rebuilt during recalculation from the PZN check and the SAP positions' own Artikelinfo
        /// values.
        /// </summary>
        public string Artikelinfo
        {
            get => Poco.Artikelinfo;
            set
            {
                if (!Equals(Poco.Artikelinfo, value))
                {
                    Poco.Artikelinfo = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Artikelinfo));
                }
            }
        }
        /// <summary>
        /// Recomputed as the SAP positions' RueckstandHC total plus the reorder quantity.
        /// </summary>
        public decimal? RueckstandHC
        {
            get => Poco.RueckstandHC;
            set
            {
                if (!Equals(Poco.RueckstandHC, value))
                {
                    Poco.RueckstandHC = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(RueckstandHC));
                }
            }
        }
        /// <summary>
        /// Recomputed as the WaWi positions' RueckstandApo total plus the reorder quantity.
        /// </summary>
        public decimal? RueckstandApo
        {
            get => Poco.RueckstandApo;
            set
            {
                if (!Equals(Poco.RueckstandApo, value))
                {
                    Poco.RueckstandApo = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(RueckstandApo));
                }
            }
        }
        public ObservableCollection<ArtikelNachfrageVM> ArtikelNachfragen
        {
            get => _ArtikelNachfragen;
            private set
            {
                // Same mirroring scheme as the position lists; request changes also update the
                // request summary text and the search text.
                var oldObservable = _ArtikelNachfragen;
                SetProperty(ref _ArtikelNachfragen, value, () =>
                {
                    NotifyCollectionChangedEventHandler handler = (sender, args) =>
                    {
                        Poco.ArtikelNachfragen.Clear();
                        Poco.ArtikelNachfragen.AddRange(_ArtikelNachfragen.Select(x => x.Poco));
                        UpdateCalcedFields();
                    };
                    if (oldObservable != null)
                    {
                        oldObservable.CollectionChanged -= handler;
                    }

                    _ArtikelNachfragen.CollectionChanged += handler;
                    handler(null, null);
                });
            }
        }
        #endregion
        #region Sonstige, nur in der ViewModel vorkommende Daten

        /// <summary>
        /// Filled from the poco's positions during recalculation; unlike most setters this one does
        /// not start a recalculation itself.
        /// </summary>
        public string Artikel
        {
            get => _artikel;
            set
            {
                if (!Equals(_artikel, value))
                {
                    _artikel = value;
                    RaisePropertyChanged(nameof(Artikel));
                }
            }
        }
        public string NachfragenText
        {
            get => _nachfragenText;
            set
            {
                // SetProperty's return value gates the recalculation, so it only runs when the
                // text actually changed.
                if (SetProperty(ref _nachfragenText, value))
                {
                    UpdateCalcedFields();
                }
            }
        }
        public bool HasValidPZN
        {
            get => _hasValidPZN;
            set
            {
                // Set during recalculation from the PZN check; a changed value starts another
                // recalculation through UpdateCalcedFields.
                if (SetProperty(ref _hasValidPZN, value))
                {
                    UpdateCalcedFields();
                }
            }
        }
        #endregion
        /// <summary>
        /// Constant flags that mark this row as the header in the shared position interface: it is
        /// never marked, never a reorder row and never a position.
        /// </summary>
        public bool IsKopf => true;
        public bool IsMarked => false;
        public bool IsNachbestellen => false;
        public bool IsPos => false;
        public string IsStornierbarText => "";
        /// <summary>
        /// Lifted decimal? arithmetic yields null when either side is null; for example
        /// RueckstandApo 5 and MengeBearbeitet 3 give 2.
        /// </summary>
        public decimal? DiffMengeBearRueckstandApo => RueckstandApo - MengeBearbeitet;
        public decimal? DiffMengeBearRueckstandHC => RueckstandHC - MengeBearbeitet;
        /// <summary>
        /// Display text combining article name and PZN, for example "Aspirin (PZN: 1234567)", or
        /// with "-" when the PZN counts as missing.
        /// </summary>
        public string ArtikelMitPZN { get => _artikelMitPZN; set => SetProperty(ref _artikelMitPZN, value); }
        public decimal SummeMengeArtikelNachfragen { get => _summeMengeArtikelNachfragen; set => SetProperty(ref _summeMengeArtikelNachfragen, value); }
        /// <summary>
        /// Liefert einen formatierte Zusammenfassung zu allen Informationen,
        /// die der Rückstand über eine Position besitzt.
        /// </summary>
        /// <param name="infoPoco">Info von welcher Pos. man Infos braucht</param>
        private string GetArtikelinfo(RueckstandSAPInfoPoco infoPoco)
        {
            // Without info the result is an empty string rather than null.
            if (infoPoco == null)
            {
                return String.Empty;
            }

            var result = new StringBuilder();

            // The info text goes on its own line, followed by the cause line built from
            // ExternalText1.
            result.AppendLine(infoPoco.Text);

            result.Append("Grund / Ursache: ");
            result.Append(infoPoco.ExternalText1);

            return result.ToString();
        }

        /// <summary>
        /// The base implementation runs first; then the values below are recomputed in dependency
        /// order, because MengeDiff needs MengeApo and MengeHC, and ArtikelMitPZN needs Artikel.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            Artikel = Poco.GetBezeichnungFromPositionen();
            // The ?. operator leaves the value null when the collection is null; Sum over decimal?
            // skips null entries.
            MengeApo = PositionenWaWi?.Sum(p => p.MengeApo);
            MengeHC = PositionenSAP?.Sum(p => p.MengeHC);
            MengeDiff = (MengeHC ?? 0) - (MengeApo ?? 0);

            int pznInt;
            // When parsing fails (null, empty or non-numeric PZN), TryParse leaves pznInt at 0,
            // which the second branch below then treats as missing.
            bool result = Int32.TryParse(PZN, out pznInt);

            ArtikelMitPZN = $"{Artikel} (PZN: {PZN})";
            // Assumed valid first; the branches below downgrade it.
            HasValidPZN = true;

            // For example "8012345" parses to 8012345, which is at least 8000000, so HasValidPZN
            // becomes false and the import-article note is used while ArtikelMitPZN keeps the
            // number.
            if (pznInt >= 8000000)
            {
                HasValidPZN = false;
                Artikelinfo = "8er-PZN. Vermutlich Importartikel. ";
            }
            else if (PZN == "" || pznInt == 0 || String.IsNullOrWhiteSpace((PZN)))
            {
                HasValidPZN = false;
                ArtikelMitPZN = $"{Artikel} (PZN: -)";
                Artikelinfo = "Keine PZN. Vermutlich Importartikel. ";
            }
            else
            {
                Artikelinfo = String.Empty;
            }

            // Gets the SAP positions' common article info: one distinct value is taken as is, two
            // or more collapse to "mehrere". Null counts as a distinct value, so null plus "x"
            // also yields "mehrere".
            string artikelinfomehrereauftraege = null;
            if (PositionenSAP != null && PositionenSAP.Any())
            {
                var i = PositionenSAP.Select(sap => sap.Artikelinfo).Distinct().ToList();
                if (i.Count >= 2)
                {
                    artikelinfomehrereauftraege = "mehrere";
                }
                else
                {
                    artikelinfomehrereauftraege = i.FirstOrDefault();
                }
            }
            if (!String.IsNullOrWhiteSpace(artikelinfomehrereauftraege))
            {
                // Appended after the PZN note on a new line, or used alone when no note was set.
                Artikelinfo = Artikelinfo + (!String.IsNullOrWhiteSpace(Artikelinfo)
                    ? Environment.NewLine + artikelinfomehrereauftraege
                    : artikelinfomehrereauftraege);
            }

            // Null entries are filtered before summing; if PositionenWaWi itself is null the whole
            // sum is null and adding the reorder quantity keeps it null. For example positions 3
            // and 2 plus reorder 1 give 6.
            RueckstandApo = PositionenWaWi?.Where(p => p.RueckstandApo != null).Sum(p => p.RueckstandApo) + (MengeNachbestellen ?? 0);
            RueckstandHC = PositionenSAP?.Where(p => p.RueckstandHC != null).Sum(p => p.RueckstandHC) + (MengeNachbestellen ?? 0);
            #region Status
            // RueckstandStatus is a struct, so a copy is modified and assigned back as a whole
            // value through the Status setter.
            var tmpStatus = Status;
            // For example MengeHC 10 and MengeApo 8 give MengeDiff 2, so HasDiff is true.
            tmpStatus._hasDiff = MengeDiff != 0;
            // A stored finisher counts as an explicit release only while the processed quantity
            // has not been edited since.
            tmpStatus._freigegebenExplizit = ErledigtDurch != null && !MengeBearbeitetIsModified;
            // With a difference and no explicit release, the header still needs work; a release
            // clears this even when a difference remains.
            tmpStatus._nochEtwasZuErledigen = tmpStatus.HasDiff && !tmpStatus.FreigegebenExplizit;
            Status = tmpStatus;
            #endregion


            if (ArtikelNachfragen != null && ArtikelNachfragen.Any())
            {
                var anzahlNachfragen = ArtikelNachfragen.Count();
                // Sum of the requested quantities over all requests.
                SummeMengeArtikelNachfragen = ArtikelNachfragen.Sum(n => n.Menge);
                if (anzahlNachfragen == 1)
                {
                    // decimal.ToInt32 truncates toward zero; for example a single request of 2.5
                    // packs gives "1 Nachfrage (2 Pkg.)".
                    NachfragenText = anzahlNachfragen.ToString() + " Nachfrage (" + decimal.ToInt32(SummeMengeArtikelNachfragen).ToString() + " Pkg.)";
                }
                else
                {
                    // Plural wording; for example requests of 1.5 and 2 packs sum to 3.5 and give
                    // "2 Nachfragen (3 Pkg.)".
                    NachfragenText = anzahlNachfragen.ToString() + " Nachfragen (" + decimal.ToInt32(SummeMengeArtikelNachfragen).ToString() + " Pkg.)";
                }
            }
            else
            {
                NachfragenText = "";
            }

            // Runs last because the search text uses Artikel, which was set above.
            UpdateSuchtext();
        }
        #region Readonly Properties
        /// <summary>
        /// Status snapshot with public fields so UpdateCalcedFields_ManualPost can fill a copy; the
        /// read-only properties are the names the UI binds to.
        /// </summary>
        public struct RueckstandStatus
        {
            public bool _hasDiff;
            public bool _nochEtwasZuErledigen;
            public bool _freigegebenExplizit;
            public bool HasDiff => _hasDiff;
            public bool NochEtwasZuErledigen => _nochEtwasZuErledigen;
            public bool FreigegebenExplizit => _freigegebenExplizit;

            /// <summary>
            /// Builds a short status text such as "Offen, Differenz" or "Bearbeitet".
            /// </summary>
            public override string ToString()
            {
                var result = new StringBuilder();
                if (FreigegebenExplizit)
                {
                    result.Append("Bearbeitet, ");
                }
                else
                {
                    result.Append("Offen, ");
                }
                if (HasDiff)
                {
                    result.Append("Differenz, ");
                }
                // Removes the trailing ", " from the last part; at least one part is always
                // appended, so the text is never shorter than two characters.
                return result.Remove(result.Length - 2, 2).ToString();
            }

            /// <summary>
            /// Constant false for the header status.
            /// </summary>
            public bool IstManuell => false;
            public bool IstStreichBeleg => false;
            public bool IstFreizugebenderBeleg => false;
            public bool FreigabeButtonGrau => false;
        }
        private RueckstandStatus _status;
        public RueckstandStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        #region Voraggregierung der Positionen
        /// <summary>
        /// Folge der Daten, die für die Anzeige als TreeView/DataGrid relevant sind.
        /// </summary>
        public DataGridPositionList<IRueckstandPositionVM, RueckstandSAPVM> Positionen
        {
            // Built lazily on first access and afterwards replaced only by PositionenUpdateCached.
            get
            {
                if (_positionen == null)
                {
                    _positionen = PositionenAsFlatList();
                }
                return _positionen;
            }
        }
        private DataGridPositionList<IRueckstandPositionVM, RueckstandSAPVM> _positionen;
        /// <summary>
        /// Rebuilds the list and announces Positionen, so bindings receive the new instance instead
        /// of a changed one.
        /// </summary>
        private void PositionenUpdateCached()
        {
            _positionen = PositionenAsFlatList();
            RaisePropertyChanged(nameof(Positionen));
        }
        /// <summary>
        /// Flattens the data into one sequence for the grid: SAP positions ordered by Auftrag, then
        /// WaWi positions ordered by Auftrag, then one synthetic reorder row.
        /// </summary>
        private DataGridPositionList<IRueckstandPositionVM, RueckstandSAPVM> PositionenAsFlatList()
        {
            IOrderedEnumerable<RueckstandSAPVM> sap = PositionenSAP?.OrderBy(p => p.Auftrag);
            IOrderedEnumerable<RueckstandWaWiVM> waWi = PositionenWaWi?.OrderBy(w => w.Auftrag);

            return new DataGridPositionList<IRueckstandPositionVM, RueckstandSAPVM>((sap
                .ConcatNullAsEmpty<IRueckstandPositionVM>(waWi))
                .ConcatSingle<IRueckstandPositionVM>(
                    new RueckstandNachbestellenVM
                    {
                        Id = 1,
                        MengeBearbeitet = MengeNachbestellen
                    }));
        }
        /// <summary>
        /// Lets other classes announce that the computed IsSmallestSumAbgesagt may have changed,
        /// since the header gets no automatic notice when SAP positions change their quantities.
        /// </summary>
        internal void RaisedIsSmallestSumAbgesagtChanged()
        {
            RaisePropertyChanged(nameof(IsSmallestSumAbgesagt));
        }
        /// <summary>
        /// Same as above for IsYoungestAbgesagt.
        /// </summary>
        internal void RaisedIsYoungestAbgesagtChanged()
        {
            RaisePropertyChanged(nameof(IsYoungestAbgesagt));
        }
        #endregion
        /// <summary>
        /// Im Kopf sind alle relevanten Daten dieses Rueckstands als Zeichenkette vorhaden.
        /// Diese dient als Grundlage für einen Volltextfilter.
        /// </summary>
        public string Suchtext
        {
            get => _suchtext;
            set => SetProperty(ref _suchtext, value);
        }

        /// <summary>
        /// Builds the lowercased full-text filter basis from Artikel, PZN and each request's own
        /// Suchtext, each request followed by a space.
        /// </summary>
        private void UpdateSuchtext()
        {
            var result = new StringBuilder();
            result.Append(Artikel);
            result.Append(" ");
            result.Append(PZN);
            if (ArtikelNachfragen != null)
            {
                foreach (var artikelNachfrage in ArtikelNachfragen)
                {
                    result.Append(artikelNachfrage.Suchtext);
                    result.Append(" ");
                }
            }
            // ToLower uses the current culture, so the filter has to compare against lowercased
            // input as well.
            Suchtext = result.ToString().ToLower();

            //An die Kindknoten gibt es typbedingt keine Notification
            foreach (var pos in Positionen)
            {
                // Every flat position, including the reorder row, gets the header's text, so a
                // filter match on the header also matches its children.
                pos.Suchtext = Suchtext;
            }
        }
        private string _suchtext;
        #endregion

        #region Zustände UI
        private bool _isMengeBearbeitetFocusedWithin;
        public bool IsMengeBearbeitetFocusedWithin { get => _isMengeBearbeitetFocusedWithin; set => SetProperty(ref _isMengeBearbeitetFocusedWithin, value); }
        private bool _isMengeBearbeitetFocused;
        public bool IsMengeBearbeitetFocused { get => _isMengeBearbeitetFocused; set => SetProperty(ref _isMengeBearbeitetFocused, value); }
        public bool EditedWhileFilterActive { get; set; }
        /// <summary>
        /// Set to true after the processed quantity has been edited; while true, a stored finisher
        /// no longer counts as an explicit release.
        /// </summary>
        public bool _mengeBearbeitetIsModified;
        public bool MengeBearbeitetIsModified
        {
            get => _mengeBearbeitetIsModified;
            set
            {
                // A real change recalculates the status, because FreigegebenExplizit depends on
                // this flag.
                if (SetProperty(ref _mengeBearbeitetIsModified, value))
                {
                    UpdateCalcedFields();
                }
            }
        }

        /// <summary>
        /// True when every SAP position marked IsSmallestSum has processed quantity 0 and every
        /// other position has a non-zero one; with no SAP positions, All returns true.
        /// </summary>
        public bool IsSmallestSumAbgesagt
        {
            get
            {
                return PositionenSAP.All(p => p.IsSmallestSum && p.MengeBearbeitet == 0 || !p.IsSmallestSum && p.MengeBearbeitet != 0);
            }
        }
        public bool IsYoungestAbgesagt
        {
            get
            {
                // Same rule as IsSmallestSumAbgesagt, using the IsYoungest mark instead.
                return PositionenSAP.All(p => p.IsYoungest && p.MengeBearbeitet == 0 || !p.IsYoungest && p.MengeBearbeitet != 0);
            }
        }
        #endregion

        /// <summary>
        /// Two headers are the same entity when their runtime types match and their pocos report
        /// equal keys through EqualsKey; the cast is only reached after the type check.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType() == GetType() && ((RueckstandKopfVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// Does nothing when no helper exists, as with the constructors that create none.
        /// </summary>
        public void ClearVMCommandHelper()
        {
            if (VMCommandHelper!=null)
            { 
                // Detaches the helper's CanExecuteChanged handlers before dropping the reference,
                // then passes the cleanup on to every SAP and WaWi position.
                VMCommandHelper.RemoveCanExecuteChangedHandlers();
                VMCommandHelper = null;

                foreach (var rueckstandSAP in PositionenSAP)
                {
                    rueckstandSAP.ClearVMCommandHelper();
                }
                foreach (var rueckstandWaWi in PositionenWaWi)
                {
                    rueckstandWaWi.ClearVMCommandHelper();
                }
            }
        }
    }
}
