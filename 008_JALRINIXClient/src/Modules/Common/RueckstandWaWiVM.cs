/*
 * Presents one backlog position from the merchandise management side, tagged "Apo", as a bindable
 * view model over a RueckstandWaWiPoco. It mirrors the SAP position view model but has no info
 * list or article text, and it reports its quantity on the Apo side instead of HC. Scalar setters
 * write through to the poco only on change and then refresh derived fields. The
 * UpdateCalcedFields_ManualPost override recomputes the backlog quantity and the status flags. A
 * command helper is created only by the constructor that takes the owning
 * OffeneLieferungenViewModel.
 */
using JALRINIX.Client.Modules.OffeneLieferungen;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static JALRINIX.Client.Modules.Common.RueckstandKopfVM;

namespace JALRINIX.Client.Modules.Common
{
    public class RueckstandWaWiVM : BackedViewModel<RueckstandWaWiPoco>, IRueckstandActivePosVM, IRueckstandPositionVM
    {
        public RueckstandVMCommandHelper VMCommandHelper { get; private set; }

        public RueckstandWaWiVM()
            : this(new RueckstandWaWiPoco())
        { }
        /// <summary>
        /// Kopf is the only nested object. It is assigned to its backing field so the poco sync
        /// callback doesn't run, and a single UpdateCalcedFields call then derives the computed
        /// values.
        /// </summary>
        public RueckstandWaWiVM(RueckstandWaWiPoco poco)
            : base(poco)
        {
            _Kopf = Poco.Kopf != null ? new RueckstandKopfVM(Poco.Kopf) : null;
            UpdateCalcedFields();
        }
        /// <summary>
        /// Chains to the poco constructor, then builds the command helper around the fully set-up
        /// instance. The other constructors leave VMCommandHelper null.
        /// </summary>
        public RueckstandWaWiVM(RueckstandWaWiPoco poco, OffeneLieferungenViewModel rueckstandViewModel)
            : this(poco)
        {
            VMCommandHelper = new RueckstandVMCommandHelper(this, rueckstandViewModel);
        }

        /// <summary>
        /// This is the pattern for all poco-backed scalar properties in this class: the value is
        /// written only when it differs, then derived fields are refreshed and a change
        /// notification is raised under the property's name.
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

        public string ErpVorgangsnummer
        {
            get { return Poco.ErpVorgangsnummer; }
            set
            {
                if (!EqualityComparer<string>.Default.Equals(Poco.ErpVorgangsnummer, value))
                {
                    Poco.ErpVorgangsnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ErpVorgangsnummer");
                }
            }
        }

        public int ErpPosNr
        {
            get { return Poco.ErpPosNr; }
            set
            {
                if (!EqualityComparer<int>.Default.Equals(Poco.ErpPosNr, value))
                {
                    Poco.ErpPosNr = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("ErpPosNr");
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

        public DateTime? EntstandenAm
        {
            get { return Poco.EntstandenAm; }
            set
            {
                if (!EqualityComparer<DateTime?>.Default.Equals(Poco.EntstandenAm, value))
                {
                    Poco.EntstandenAm = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged("EntstandenAm");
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
                // Replacing the wrapper copies its poco, or null, into Poco.Kopf and refreshes
                // derived fields.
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
        /// <summary>
        /// Always empty: this position type has no info entries to build an article text from.
        /// </summary>
        public string Artikelinfo { get { return ""; } }
        private string _isStornierbarText;
        /// <summary>
        /// Unlike the SAP position, this setter does not trigger UpdateCalcedFields.
        /// </summary>
        public string IsStornierbarText { get { return _isStornierbarText; } set { SetProperty(ref _isStornierbarText, value); } }

        /// <summary>
        /// Mirrors the SAP calculation on the other side: RueckstandHC is always cleared, and
        /// RueckstandApo takes MengeBearbeitet if set, otherwise Menge. With Menge 8 and
        /// MengeBearbeitet 0, RueckstandApo is 0 and the position counts as explicitly released.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            RueckstandKopfVM.RueckstandStatus status;

            RueckstandHC = null;
            RueckstandApo = MengeBearbeitet ?? Menge;
            // The status is copied into a local, changed, and written back through the Status
            // setter. nochEtwasZuErledigen is taken from FreigegebenExplizit after that flag has
            // been set just above.
            status = Status;
            status._hasDiff = false;
            status._freigegebenExplizit = MengeBearbeitet != null;
            status._nochEtwasZuErledigen = !status.FreigegebenExplizit;
            Status = status;

            // Reset to an empty string on every recalculation, whatever the position's values are.
            IsStornierbarText = "";
        }

        public bool IsWaWiPos { get { return true; } }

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
        /// Always the fixed text "Apo"; no order number or date is used.
        /// </summary>
        public string Auftrag
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Apo");
                return sb.ToString();
            }
        }

        /// <summary>
        /// The quantity appears only on the Apo side: MengeHC and MengeDiff are always null.
        /// </summary>
        public decimal? MengeHC { get { return null; } }

        public decimal? MengeApo { get { return Menge; } }

        public decimal? MengeDiff { get { return null; } }

        public bool EditedWhileFilterActive { get; set; }

        public bool IsSAPPos => false;

        #region IRueckstandActivePosVM
        public bool IsNachbestellen { get { return false; } }

        /// <summary>
        /// Matches only another instance of exactly this runtime type whose poco agrees by
        /// EqualsKey.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType().Equals(this.GetType()) && ((RueckstandWaWiVM)other).Poco.EqualsKey(Poco);
        }

        /// <summary>
        /// Detaches the helper's CanExecuteChanged handlers and drops it. Repeated calls are
        /// harmless.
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
