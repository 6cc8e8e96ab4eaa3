/*
 * Presents a BelegPoco to WPF bindings. Scalar properties read and write the poco directly, while
 * each optional child poco (Alphaschein, Agenda, Gutschrift, Rechnung and the others) is wrapped
 * once in its own view model by the constructor. Every value setter compares the old and new
 * value, writes the poco, calls UpdateCalcedFields and then raises PropertyChanged. The overridden
 * pre and post hooks seed the date entry buffer and rebuild a lower-case search string from the
 * display name, date, amounts, invoicing flag, remark and folder tooltip. One static handler,
 * built once from DataDependencyTools.CollectDependencies<BelegVM>(), is attached to every
 * instance's PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Model;
using QUAVABEX.DataModel;
using JALRINIX.Common;
using EvriTia;
using Visibility = System.Windows.Visibility;

namespace JALRINIX.Client.Modules.Common
{
    public class BelegVM : BackedViewModel<BelegPoco>, IIdentifyVM, IPinableVM
    {
        /// <summary>
        /// Shared by all instances: the static constructor builds it once, and every instance
        /// constructor attaches this same delegate.
        /// </summary>
        private static readonly PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Child view models for the poco's optional sub-documents. A field is null exactly when
        /// the matching poco property was null at construction, and the private setters keep Poco
        /// pointing at the wrapped child poco.
        /// </summary>
        private AlphascheinVM _Alphaschein;
        private AgendaVM _Agenda;
        private GutschriftVM _Gutschrift;
        private RechnungVM _Rechnung;
        private TageslieferscheinVM _Tageslieferschein;
        private RueckrufVM _Rueckruf;
        private EvidenzVM _Evidenz;
        private FibuExportVM _FibuExport;
        private ArchiveNodeVM _ArchiveNode;

        //Nachfolgende Properties werden benötigt, wenn auf dem Sumarycontrol eine Accordion eingesetzt wird und das jeweilige Element fokusiert werden soll.
        private bool? _bezeichnungFocus;
        private bool? _belegMengeFocus;
        private bool? _belegWertFocus;
        private bool? _belegWertRechnungFocus;
        private bool? _anzahlPositionenFocus;

        private bool? _belegDatumFocus; //Wird 1:1 von XamMaskedInput übernommen
        /// <summary>
        /// Buffer behind BelegDatumEingabe. It is seeded from Belegdatum only while it is null, so
        /// once assigned it can hold a value different from Belegdatum.
        /// </summary>
        private DateTime? _belegDatumEingabe;

        private int _sortOrderTyp;
        private string _treePath; // alle Ordner in denen der Datensatz gefunden wurde getrennt durch Slashes
        private string _treePathTooltip; // alle Ordner ohne Archiv und ohne Slashes als irgendein lesbares Gedöns FürDenMenschen
        private bool _isBelegPinned;

        /// <summary>
        /// Lower-cased concatenation built by UpdateSuchtext from several display values.
        /// </summary>
        private string _suchtext;

        /// <summary>
        /// Runs once per type before first use, so PropertyChangedHandler is ready before any
        /// instance constructor attaches it.
        /// </summary>
        static BelegVM()
        {
            PropertyChangedHandler =
                DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<BelegVM>(
                    DataDependencyTools.CollectDependencies<BelegVM>());
        }

        /// <summary>
        /// Starts from a new BelegPoco and then takes the same wrapping and calculation path as the
        /// poco constructor.
        /// </summary>
        public BelegVM() : this(new BelegPoco())
        { }

        /// <summary>
        /// The visibility flags and the caption below are plain auto-properties defaulting to
        /// Collapsed and "Belegwert"; assigning them raises no PropertyChanged of their own.
        /// </summary>
        public Visibility BelegWertVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;

        public Visibility BelegWertRechnungVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;

        public Visibility BelegMengeVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;

        public Visibility AnzahlPositionenVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;

        public Visibility BelegFakturiertVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;

        public Visibility BelegLieferscheinIstRechnungVisibility
        {
            get;
            set;
        } = Visibility.Collapsed;
    
        public string BelegWertCaption
        {
            get;
            set;
        } = "Belegwert";

        /// <summary>
        /// Child view models are created before UpdateCalcedFields runs, so any calculation that
        /// reads the child properties, such as BezeichnungMitTyp for the search text, sees the
        /// wrappers. The shared handler is attached last.
        /// </summary>
        public BelegVM(BelegPoco poco) : base(poco)
        {
            _Alphaschein = Poco.Alphaschein != null ? new AlphascheinVM(Poco.Alphaschein) : null;
            _Agenda = Poco.Agenda != null ? new AgendaVM(Poco.Agenda) : null;
            _Gutschrift = Poco.Gutschrift != null ? new GutschriftVM(Poco.Gutschrift) : null;
            _Rechnung = Poco.Rechnung != null ? new RechnungVM(Poco.Rechnung) : null;
            _Tageslieferschein = Poco.Tageslieferschein != null ? new TageslieferscheinVM(Poco.Tageslieferschein) : null;
            _Rueckruf = Poco.Rueckruf != null ? new RueckrufVM(Poco.Rueckruf) : null;
            _Evidenz = Poco.Evidenz != null ? new EvidenzVM(Poco.Evidenz) : null;
            _FibuExport = Poco.FibuExport != null ? new FibuExportVM(Poco.FibuExport) : null;
            _ArchiveNode = Poco.ArchiveNode != null ? new ArchiveNodeVM(Poco.ArchiveNode) : null;

            UpdateCalcedFields();
            // dieser Eventhandler feuert wenn sich irgendein Feld am Datenobjekt ändert und sorgt dafür, dass bei Datenbindungen die GUI aktualisiert wird
            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Like every scalar property here, the setter does nothing when the value is equal, so
        /// reassigning the same Id triggers neither recalculation nor notification. Poco is written
        /// first so that UpdateCalcedFields and listeners read the new value.
        /// </summary>
        public int Id
        {
            get
            {
                return Poco.Id;
            }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The private setter passes SetProperty a callback that stores the wrapped poco, or null,
        /// back into Poco.Alphaschein and recalculates, keeping the view model and poco trees
        /// aligned. The other child properties follow the same pattern.
        /// </summary>
        public AlphascheinVM Alphaschein
        {
            get
            {
                return _Alphaschein;
            }
            private set
            {
                SetProperty(ref _Alphaschein, value, () =>
                {
                    Poco.Alphaschein = _Alphaschein?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public AgendaVM Agenda
        {
            get
            {
                return _Agenda;
            }
            private set
            {
                SetProperty(ref _Agenda, value, () =>
                {
                    Poco.Agenda = _Agenda?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public GutschriftVM Gutschrift
        {
            get
            {
                return _Gutschrift;
            }
            private set
            {
                SetProperty(ref _Gutschrift, value, () =>
                {
                    Poco.Gutschrift = _Gutschrift?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public RechnungVM Rechnung
        {
            get
            {
                return _Rechnung;
            }
            private set
            {
                SetProperty(ref _Rechnung, value, () =>
                {
                    Poco.Rechnung = _Rechnung?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public TageslieferscheinVM Tageslieferschein
        {
            get
            {
                return _Tageslieferschein;
            }
            private set
            {
                SetProperty(ref _Tageslieferschein, value, () =>
                {
                    Poco.Tageslieferschein = _Tageslieferschein?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public RueckrufVM Rueckruf
        {
            get
            {
                return _Rueckruf;
            }
            private set
            {
                SetProperty(ref _Rueckruf, value, () =>
                {
                    Poco.Rueckruf = _Rueckruf?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public EvidenzVM Evidenz
        {
            get
            {
                return _Evidenz;
            }
            private set
            {
                SetProperty(ref _Evidenz, value, () =>
                {
                    Poco.Evidenz = _Evidenz?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public FibuExportVM FibuExport
        {
            get
            {
                return _FibuExport;
            }
            private set
            {
                SetProperty(ref _FibuExport, value, () =>
                {
                    Poco.FibuExport = _FibuExport?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        public string Bezeichnung
        {
            get
            {
                return Poco.Bezeichnung;
            }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.Bezeichnung, value))
                {
                    Poco.Bezeichnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Also written by BelegDatumEingabe, which forwards the masked input's value here, so the
        /// poco write, recalculation and notification all go through this setter.
        /// </summary>
        public DateTime Belegdatum
        {
            get
            {
                return Poco.Belegdatum;
            }
            set
            {
                if (!EqualityComparer<DateTime>.Default.Equals(Poco.Belegdatum, value))
                {
                    Poco.Belegdatum = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public string Bemerkung
        {
            get
            {
                return Poco.Bemerkung;
            }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.Bemerkung, value))
                {
                    Poco.Bemerkung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public DateTime Zeitpunkt
        {
            get
            {
                return Poco.Zeitpunkt;
            }
            set
            {
                if (!EqualityComparer<DateTime>.Default.Equals(Poco.Zeitpunkt, value))
                {
                    Poco.Zeitpunkt = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public ArchiveNodeVM ArchiveNode
        {
            get
            {
                return _ArchiveNode;
            }
            private set
            {
                SetProperty(ref _ArchiveNode, value, () =>
                {
                    Poco.ArchiveNode = _ArchiveNode?.Poco;
                    UpdateCalcedFields();

                });
            }
        }


        /// <summary>
        /// Nullable amounts treat null as a value of its own: going from null to 0 counts as a
        /// change and is written and notified.
        /// </summary>
        public decimal? BelegMenge
        {
            get
            {
                return Poco.BelegMenge;
            }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.BelegMenge, value))
                {
                    Poco.BelegMenge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public decimal? BelegWert
        {
            get
            {
                return Poco.BelegWert;
            }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.BelegWert, value))
                {
                    Poco.BelegWert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public decimal? BelegWertRechnung
        {
            get
            {
                return Poco.BelegWertRechnung;
            }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.BelegWertRechnung, value))
                {
                    Poco.BelegWertRechnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        public int? AnzahlPositionen
        {
            get
            {
                return Poco.AnzahlPositionen;
            }
            set
            {
                if (!EqualityComparer<int?>.Default.Equals(Poco.AnzahlPositionen, value))
                {
                    Poco.AnzahlPositionen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Besides its own name, it raises BelegFakturiert_EnumText, because that text is computed
        /// from this value and has no setter that could notify.
        /// </summary>
        public bool? BelegFakturiert
        {
            get
            {
                return Poco.BelegFakturiert;
            }
            set
            {
                if (!EqualityComparer<bool?>.Default.Equals(Poco.BelegFakturiert, value))
                {
                    Poco.BelegFakturiert = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                    RaisePropertyChanged("BelegFakturiert_EnumText");
                }
            }
        }

        /// <summary>
        /// Maps the three states to display text: null gives an empty string, false gives "Nein"
        /// and true gives "Ja".
        /// </summary>
        public string BelegFakturiert_EnumText
        {
            get
            {
                if (!BelegFakturiert.HasValue)
                {
                    return "";
                }
                else if (!BelegFakturiert.Value)
                {
                    return "Nein";
                }

                return "Ja";
            }
        }

        /// <summary>
        /// Follows the same pattern as BelegFakturiert and also raises its _EnumText companion,
        /// which has the same null/false/true mapping.
        /// </summary>
        public bool? RekoFreigegeben
        {
            get
            {
                return Poco.RekoFreigegeben;
            }
            set
            {
                if (!EqualityComparer<bool?>.Default.Equals(Poco.RekoFreigegeben, value))
                {
                    Poco.RekoFreigegeben = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                    RaisePropertyChanged("RekoFreigegeben_EnumText");
                }
            }
        }

        public string RekoFreigegeben_EnumText
        {
            get
            {
                if (!RekoFreigegeben.HasValue)
                {
                    return "";
                }
                else if (!RekoFreigegeben.Value)
                {
                    return "Nein";
                }

                return "Ja";
            }
        }

        public bool IsDeleted
        {
            get
            {
                return Poco.IsDeleted;
            }
            set
            {
                if (!EqualityComparer<bool>.Default.Equals(Poco.IsDeleted, value))
                {
                    Poco.IsDeleted = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged();
                    RaisePropertyChanged("IsDeleted_EnumText");
                }
            }
        }

        /// <summary>
        /// IsDeleted is non-nullable, so unlike the other _EnumText properties this one has no
        /// empty case.
        /// </summary>
        public string IsDeleted_EnumText
        {
            get
            {
                if (!IsDeleted)
                {
                    return "Nein";
                }

                return "Ja";
            }
        }


        /// <summary>
        /// The base hook runs first. The date buffer is then seeded from Belegdatum only while it
        /// is null; after that it keeps whatever was last entered or seeded.
        /// </summary>
        public override void UpdateCalcedFields_ManualPre()
        {
            base.UpdateCalcedFields_ManualPre();

            if (!_belegDatumEingabe.HasValue)
            {
                _belegDatumEingabe = Belegdatum;
            }
        }

        /// <summary>
        /// Base post-processing runs before the search text is rebuilt.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            UpdateSuchtext();
        }

        /// <summary>
        /// The focus properties are notified flags only: they neither touch the poco nor trigger
        /// recalculation.
        /// </summary>
        public bool? BezeichnungFocus
        {
            get
            {
                return _bezeichnungFocus;
            }
            set
            {
                SetProperty(ref _bezeichnungFocus, value);
            }
        }

        public bool? BelegMengeFocus
        {
            get
            {
                return _belegMengeFocus;
            }
            set
            {
                SetProperty(ref _belegMengeFocus, value);
            }
        }

        public bool? BelegWertFocus
        {
            get
            {
                return _belegWertFocus;
            }
            set
            {
                SetProperty(ref _belegWertFocus, value);
            }
        }


        public bool? BelegWertRechnungFocus
        {
            get
            {
                return _belegWertRechnungFocus;
            }
            set
            {
                SetProperty(ref _belegWertRechnungFocus, value);
            }
        }

        public bool? AnzahlPositionenFocus
        {
            get
            {
                return _anzahlPositionenFocus;
            }
            set
            {
                SetProperty(ref _anzahlPositionenFocus, value);
            }
        }

        public bool? BelegDatumFocus
        {
            get
            {
                return _belegDatumFocus;
            }
            set
            {
                SetProperty(ref _belegDatumFocus, value);
            }
        }

        /// <summary>
        /// Inside the callback the field may be overwritten after SetProperty has stored the value.
        /// The result is then passed to Belegdatum, whose own setter does the poco write,
        /// recalculation and notification, and stops there if the date is unchanged.
        /// </summary>
        public DateTime? BelegDatumEingabe
        {
            get
            {
                return _belegDatumEingabe;
            }
            set
            {
                SetProperty(ref _belegDatumEingabe, value, () =>
                {
                    // nix eingetragen? Dann wieder Heute
                    if (!_belegDatumEingabe.HasValue)
                    {
                        _belegDatumEingabe = DateTime.Today;
                    }

                    Belegdatum = _belegDatumEingabe.Value;


                }
                );
            }
        }

        /// <summary>
        /// The first non-null of Alphaschein, Tageslieferschein, Gutschrift and Rechnung supplies
        /// its BelegnummerText. Agenda, Rueckruf, Evidenz, FibuExport and ArchiveNode are not
        /// consulted, so such documents fall back to Bezeichnung. For example, a Beleg with both a
        /// Gutschrift and a Rechnung shows the Gutschrift number.
        /// </summary>
        public string BezeichnungMitTyp
        {
            get
            {
                if (Alphaschein != null)
                {
                    return Alphaschein.BelegnummerText;
                }
                else if (Tageslieferschein != null)
                {
                    return Tageslieferschein.BelegnummerText;
                }
                else if (Gutschrift != null)
                {
                    return Gutschrift.BelegnummerText;
                }
                else if (Rechnung != null)
                {
                    return Rechnung.BelegnummerText;
                }

                return Bezeichnung;
            }
        }

        public int SortOrderTyp
        {
            get
            {
                return _sortOrderTyp;
            }
            set
            {
                SetProperty(ref _sortOrderTyp, value);
            }
        }

        public string TreePath
        {
            get
            {
                return _treePath;
            }
            set
            {
                SetProperty(ref _treePath, value);
            }
        }

        /// <summary>
        /// Feeds the search text only when UpdateSuchtext next runs; setting it on its own does not
        /// rebuild Suchtext.
        /// </summary>
        public string TreePathTooltip
        {
            get
            {
                return _treePathTooltip;
            }
            set
            {
                SetProperty(ref _treePathTooltip, value);
            }
        }

        public bool IsBelegPinned
        {
            get
            {
                return _isBelegPinned;
            }
            set
            {
                SetProperty(ref _isBelegPinned, value);
            }
        }

        /// <summary>
        /// Always false for this type; nothing here sets it.
        /// </summary>
        public bool EigeneDokumenteVorhanden => false;

        /// <summary>
        /// Mirrors IsBelegPinned. Because this getter has no setter to raise its own notification,
        /// the attribute names IsBelegPinned as its source for the dependency collection in the
        /// static constructor.
        /// </summary>
        [DataDependency("IsBelegPinned")]
        public bool ShowDokumentStatusSymbol
        {
            get
            {
                return IsBelegPinned;
            }
        }

        public string Suchtext
        {
            get
            {
                return _suchtext;
            }
            set
            {
                SetProperty(ref _suchtext, value);
            }
        }

        /// <summary>
        /// Each part is followed by a space, a null name or remark appends nothing, and N2 follows
        /// the current culture. For example, with no children, Bezeichnung "Lieferung", BelegWert
        /// 10, invoiced true, Bemerkung "Eilt" and no tooltip, en-US gives "lieferung
        /// &lt;dd.MM.yyyy&gt; 10.00 rechnung fakturiert eilt ".
        /// </summary>
        private void UpdateSuchtext()
        {
            StringBuilder suchtextBuilder = new StringBuilder();
            suchtextBuilder.Append(BezeichnungMitTyp);
            suchtextBuilder.Append(" ");
            suchtextBuilder.Append(Belegdatum.ToString("dd.MM.yyyy"));
            suchtextBuilder.Append(" ");
            if (this.BelegWert.HasValue)
            {
                suchtextBuilder.Append(this.BelegWert.Value.ToString("N2"));
                suchtextBuilder.Append(" ");
            }
            if (this.BelegWertRechnung.HasValue)
            {
                suchtextBuilder.Append(this.BelegWertRechnung.Value.ToString("N2"));
                suchtextBuilder.Append(" ");
            }
            // Only an explicit true adds the marker; false and null add nothing.
            if (this.BelegFakturiert.HasValue && this.BelegFakturiert == true)
            {
                suchtextBuilder.Append("Rechnung Fakturiert");
                suchtextBuilder.Append(" ");
            }
            suchtextBuilder.Append(Bemerkung);
            suchtextBuilder.Append(" ");
            // A null or empty tooltip is skipped entirely, including its trailing space.
            if (!string.IsNullOrEmpty(TreePathTooltip))
            {
                suchtextBuilder.Append(TreePathTooltip);
                suchtextBuilder.Append(" ");
            }

            // wird nur gemacht wenn sich auch wirklich was geändert hat
            Suchtext = suchtextBuilder.ToString().ToLower();
        }

        /// <summary>
        /// Requires the exact same runtime type, so a BelegVM never matches an instance of a
        /// subclass or the reverse. Only then is the cast done and key equality handed to the
        /// pocos; null gives false.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType() == GetType() && ((BelegVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// A notified flag only: it is not stored in the poco and triggers no recalculation.
        /// </summary>
        private bool _editedWhileFilterActive;
        public bool EditedWhileFilterActive
        {
            get
            {
                return _editedWhileFilterActive;
            }
            set
            {
                SetProperty(ref _editedWhileFilterActive, value);
            }
        }

    }
}
