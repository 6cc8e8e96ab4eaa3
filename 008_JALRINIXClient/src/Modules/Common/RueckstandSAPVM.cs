/*
 * Presents one backlog position that comes from SAP as a bindable view model over a
 * RueckstandSAPPoco, and the poco holds all stored values. Scalar properties read and write the
 * poco directly. Nested objects (Vertriebsweg, Alphaschein, Kopf and the Infos list) are wrapped
 * in their own view models, and their pocos are written back into this poco when they are
 * replaced. Most setters call UpdateCalcedFields, and the UpdateCalcedFields_ManualPost override
 * recomputes the backlog quantities, the status flags, the article info text and the cancel text
 * from the current values. A command helper exists only when the constructor is given the owning
 * OffeneLieferungenViewModel.
 */
using JALRINIX.Client.Modules.OffeneLieferungen;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using static JALRINIX.Client.Modules.Common.RueckstandKopfVM;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Implements both position interfaces as the SAP side: IsSAPPos is true, IsWaWiPos is false,
    /// and the quantity appears on the HC side only.
    /// </summary>
    public class RueckstandSAPVM : BackedViewModel<RueckstandSAPPoco>, IRueckstandActivePosVM, IRueckstandPositionVM
    {
        /// <summary>
        /// Stays null for instances built by the one- and zero-argument constructors, and becomes
        /// null again after ClearVMCommandHelper.
        /// </summary>
        public RueckstandVMCommandHelper VMCommandHelper { get; private set; }

        public RueckstandSAPVM()
            : this(new RueckstandSAPPoco())
        { }
        /// <summary>
        /// Nested pocos are wrapped by assigning the backing fields directly, so the setter
        /// callbacks that write back into the poco don't run during construction. Infos is the
        /// exception: it goes through its setter, which hooks the collection and copies it into
        /// Poco.Infos. A single UpdateCalcedFields call at the end derives the computed fields from
        /// the loaded data.
        /// </summary>
        public RueckstandSAPVM(RueckstandSAPPoco poco)
            : base(poco)
        {
            _Vertriebsweg = Poco.Vertriebsweg != null ? new VertriebswegVM(Poco.Vertriebsweg) : null;
            _Alphaschein = Poco.Alphaschein != null ? new AlphascheinVM(Poco.Alphaschein) : null;
            // A null Poco.Infos leaves Infos null, so the setter sees no change and never touches
            // CollectionChanged on a null collection.
            Infos = Poco.Infos != null ? new ObservableCollection<RueckstandSAPInfoVM>(Poco.Infos.Select(x => new RueckstandSAPInfoVM(x))) : null;
            _Kopf = Poco.Kopf != null ? new RueckstandKopfVM(Poco.Kopf) : null;
            UpdateCalcedFields();
        }

        /// <summary>
        /// Chains to the poco constructor first, so every field is set up before the command helper
        /// is given this instance.
        /// </summary>
        public RueckstandSAPVM(RueckstandSAPPoco poco, OffeneLieferungenViewModel rueckstandViewModel)
            : this(poco)
        {
            VMCommandHelper = new RueckstandVMCommandHelper(this, rueckstandViewModel);
        }

        /// <summary>
        /// This is the pattern for the poco-backed scalar properties below: the value is written to
        /// the poco only when it differs from the stored one, then derived fields are refreshed and
        /// a change notification is raised under the property's name.
        /// </summary>
        public int Id
        {
            get { return Poco.Id; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.Id, value))
                {
                    Poco.Id = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Id");
                }
            }
        }

        public RueckstandSAPTyp Typ
        {
            get { return Poco.Typ; }
            set
            {
                if (!EqualityComparer<RueckstandSAPTyp>.Default.Equals(Poco.Typ, value))
                {
                    Poco.Typ = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Typ");
                }
            }
        }

        public string BestellnummerSAP
        {
            get { return Poco.BestellnummerSAP; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.BestellnummerSAP, value))
                {
                    Poco.BestellnummerSAP = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("BestellnummerSAP");
                }
            }
        }

        public string BestellPosNrSAP
        {
            get { return Poco.BestellPosNrSAP; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.BestellPosNrSAP, value))
                {
                    Poco.BestellPosNrSAP = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("BestellPosNrSAP");
                }
            }
        }

        public DateTime EntstandenAm
        {
            get { return Poco.EntstandenAm; }
            set
            {
                if (!EqualityComparer<DateTime>.Default.Equals(Poco.EntstandenAm, value))
                {
                    Poco.EntstandenAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("EntstandenAm");
                }
            }
        }

        public string Bestellnummer
        {
            get { return Poco.Bestellnummer; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.Bestellnummer, value))
                {
                    Poco.Bestellnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Bestellnummer");
                }
            }
        }

        private VertriebswegVM _Vertriebsweg;
        /// <summary>
        /// The callback passed to SetProperty copies the new wrapper's poco into this poco (or
        /// null) and refreshes derived fields, which keeps the view model and the poco pointing at
        /// the same Vertriebsweg.
        /// </summary>
        public VertriebswegVM Vertriebsweg { get { return _Vertriebsweg; } private set { SetProperty(ref _Vertriebsweg, value, () => { Poco.Vertriebsweg = (_Vertriebsweg != null) ? _Vertriebsweg.Poco : null; UpdateCalcedFields(); }, "Vertriebsweg"); } }

        public string Bezeichnung
        {
            get { return Poco.Bezeichnung; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.Bezeichnung, value))
                {
                    Poco.Bezeichnung = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Bezeichnung");
                }
            }
        }

        public string PZN
        {
            get { return Poco.PZN; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.PZN, value))
                {
                    Poco.PZN = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("PZN");
                }
            }
        }

        public decimal? Menge
        {
            get { return Poco.Menge; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.Menge, value))
                {
                    Poco.Menge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Menge");
                }
            }
        }

        public decimal? Matches_Menge
        {
            get { return Poco.Matches_Menge; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.Matches_Menge, value))
                {
                    Poco.Matches_Menge = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("Matches_Menge");
                }
            }
        }
        private AlphascheinVM _Alphaschein;
        public AlphascheinVM Alphaschein
        {
            get { return _Alphaschein; }
            private set
            {
                // As with Vertriebsweg, the poco's reference follows the wrapper; a null wrapper
                // clears Poco.Alphaschein.
                SetProperty(ref _Alphaschein, value, () => { Poco.Alphaschein = _Alphaschein?.Poco; UpdateCalcedFields(); }, "Alphaschein");
            }
        }

        private ObservableCollection<RueckstandSAPInfoVM> _Infos;
        public ObservableCollection<RueckstandSAPInfoVM> Infos
        {
            get { return _Infos; }
            private set
            {
                // The previous collection is captured before SetProperty replaces _Infos, so the
                // callback can still reach it.
                var oldObservable = _Infos;
                SetProperty(ref _Infos, value, () => {
                    // On any add, remove or reorder in the observable collection, the handler
                    // rebuilds Poco.Infos in the same order from the item pocos, so the poco list
                    // mirrors the UI list.
                    NotifyCollectionChangedEventHandler handler =
                        (sender, args) =>
                        {
                            Poco.Infos.Clear();
                            Poco.Infos.AddRange(_Infos.Select(x => x.Poco));
                            UpdateCalcedFields();
                        };
                    if (oldObservable != null)
                        oldObservable.CollectionChanged -= handler;
                    _Infos.CollectionChanged += handler;
                    // Invoking the handler once right away fills Poco.Infos from the newly
                    // assigned collection, before any change event has fired.
                    handler(null, null);
                }, "Infos");
            }
        }
        public string TooltipText
        {
            get { return Poco.TooltipText; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.TooltipText, value))
                {
                    Poco.TooltipText = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("TooltipText");
                }
            }
        }

        public decimal? MengeBearbeitet
        {
            get { return Poco.MengeBearbeitet; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.MengeBearbeitet, value))
                {
                    Poco.MengeBearbeitet = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("MengeBearbeitet");
                }
            }
        }
        private RueckstandKopfVM _Kopf;
        public RueckstandKopfVM Kopf
        {
            get { return _Kopf; }
            private set
            {
                SetProperty(ref _Kopf, value, () => { Poco.Kopf = _Kopf?.Poco; UpdateCalcedFields(); }, "Kopf");
            }
        }
        public decimal? RueckstandHC
        {
            get { return Poco.RueckstandHC; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.RueckstandHC, value))
                {
                    Poco.RueckstandHC = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("RueckstandHC");
                }
            }
        }

        public decimal? RueckstandApo
        {
            get { return Poco.RueckstandApo; }
            set
            {
                if (!EqualityComparer<decimal?>.Default.Equals(Poco.RueckstandApo, value))
                {
                    Poco.RueckstandApo = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("RueckstandApo");
                }
            }
        }
        private string _artikelInfo;
        /// <summary>
        /// Artikelinfo is held only in this view model and not in the poco;
        /// UpdateCalcedFields_ManualPost sets it from the first info entry.
        /// </summary>
        public string Artikelinfo { get { return _artikelInfo; } set { if (SetProperty(ref _artikelInfo, value)) UpdateCalcedFields(); } }
        private string _isStornierbarText;
        public string IsStornierbarText { get { return _isStornierbarText; } set { if (SetProperty(ref _isStornierbarText, value)) UpdateCalcedFields(); } }


        /// <summary>
        /// Builds the display text from one info entry. For example, Text "A", ExternalText2 "B",
        /// ExternalText1 "C" and an empty ExternalText3 give "A -&gt; B" followed by a new line and
        /// "Grund / Ursache: C". Blank or whitespace-only external texts add nothing. A null entry
        /// gives an empty string.
        /// </summary>
        private string GetArtikelinfo(RueckstandSAPInfoPoco infoPoco)
        {
            if (infoPoco == null)
                return string.Empty;

            var sb = new StringBuilder();
            sb.Append(infoPoco.Text);

            if (!string.IsNullOrWhiteSpace(infoPoco.ExternalText2))
                sb.Append(" -> ").Append(infoPoco.ExternalText2);

            if (!string.IsNullOrWhiteSpace(infoPoco.ExternalText1))
                sb.AppendLine().Append("Grund / Ursache: ").Append(infoPoco.ExternalText1);

            if (!string.IsNullOrWhiteSpace(infoPoco.ExternalText3))
                sb.AppendLine().Append("Kontakt: ").Append(infoPoco.ExternalText3);

            return sb.ToString();
        }

        /// <summary>
        /// Recomputes the derived values after the base class's own post step. Each value is
        /// assigned through its property, so the change notifications go out.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            RueckstandKopfVM.RueckstandStatus status;

            // The SAP position carries its backlog on the HC side only: with Menge 10 and no
            // MengeBearbeitet, RueckstandHC is 10; once MengeBearbeitet is 4, it is 4.
            // RueckstandApo is always cleared.
            RueckstandHC = MengeBearbeitet ?? Menge;
            RueckstandApo = null;
            // The status is copied into a local, its fields are changed, and the result is written
            // back through the Status setter.
            status = Status;
            status._hasDiff = false;
            // A position counts as explicitly released as soon as any processed quantity is
            // entered, zero included. Whether anything is left to do is then taken from the
            // status's FreigegebenExplizit after this field is set.
            status._freigegebenExplizit = MengeBearbeitet != null;
            status._nochEtwasZuErledigen = !status.FreigegebenExplizit;
            Status = status;
            // Only the first info entry feeds Artikelinfo; a null or empty Infos gives an empty
            // string.
            Artikelinfo = GetArtikelinfo(Infos?.FirstOrDefault()?.Poco);

            // For the SAP_Freigabe type the text is left as it was, and this method never resets
            // it.
            if (Typ != RueckstandSAPTyp.SAP_Freigabe)
                IsStornierbarText = "nicht stornierbar";
        }

        /// <summary>
        /// Fixed type markers: this class always reports itself as an SAP position.
        /// </summary>
        public bool IsSAPPos { get { return true; } }

        private RueckstandKopfVM.RueckstandStatus _status;
        public RueckstandKopfVM.RueckstandStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetProperty(ref _status, value);
            }
        }
        public string Suchtext { get; set; }

        /// <summary>
        /// Combines the SAP order number with the creation date as day.month.four-digit year,
        /// separated by " / ". A null BestellnummerSAP leaves only the separator and the date.
        /// </summary>
        public string Auftrag
        {
            get
            {
                var sb = new StringBuilder(BestellnummerSAP);
                sb.Append(" / ").Append(EntstandenAm.ToString("dd.MM.yyyy"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The quantity is reported on the HC side only; MengeApo and MengeDiff are always null
        /// here.
        /// </summary>
        public decimal? MengeHC { get { return Menge; } }

        public decimal? MengeApo { get { return null; } }

        public decimal? MengeDiff { get { return null; } }

        public bool EditedWhileFilterActive { get; set; }
        /// <summary>
        /// True only when a processed quantity exists and is exactly zero; a null MengeBearbeitet
        /// counts as not cancelled.
        /// </summary>
        public bool IsAbgesagt => MengeBearbeitet != null ? MengeBearbeitet.Value == 0 : false;

        private bool _isSmallestSum = false;
        public bool IsSmallestSum { get { return _isSmallestSum; } set { if (SetProperty(ref _isSmallestSum, value)) UpdateCalcedFields(); } }
        private bool _isYoungest;
        public bool IsYoungest { get { return _isYoungest; } set { if (SetProperty(ref _isYoungest, value)) UpdateCalcedFields(); } }
        private RueckstandKopfVM _kopfFull;

        /// <summary>
        /// Unlike the other setters, this one calls UpdateCalcedFields on every assignment, whether
        /// the value changed or not.
        /// </summary>
        public RueckstandKopfVM KopfFull { get => _kopfFull; set { SetProperty(ref _kopfFull, value); UpdateCalcedFields(); } }
        public bool IsWaWiPos => false;

        #region IRueckstandActivePosVM
        public bool IsNachbestellen { get { return false; } }

        /// <summary>
        /// Two positions match only if they have the same runtime type and their pocos agree by
        /// EqualsKey, so an instance of a subclass never matches this class.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType().Equals(this.GetType()) && ((RueckstandSAPVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// Detaches the helper's CanExecuteChanged handlers before dropping it. Later calls do
        /// nothing because the helper is already null.
        /// </summary>
        public void ClearVMCommandHelper()
        {
            if (VMCommandHelper != null)
            {
                VMCommandHelper.RemoveCanExecuteChangedHandlers();
                VMCommandHelper = null;
            }
        }

        #endregion
    }
}
