/*
 * Wraps a MischgruppePoco as a bindable view model for a mixed group of contract positions,
 * forwarding its scalar properties to the poco and keeping derived display, search, sort and
 * filter values. The usable constructor links the group to its KontraktVM, builds a
 * KonditionStaffelVM for each poco Staffel, and subscribes to each so that a new session discount
 * refreshes Status and the dependent properties. Setters of poco-backed properties call
 * UpdateCalcedFields after writing, and the ManualPost override then recomputes AktionArtikel,
 * Hersteller, Bezeichnung and Suchtext from the contract and the positions. One static handler,
 * built once from the type's collected data dependencies, is attached to every instance.
 */
using QUAVABEX.DataModel;
using QUAVABEX.UI;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace JALRINIX.Client.Modules.Common
{
	public class MischgruppeVM : BackedViewModel<MischgruppePoco>, IKontraktZeileVM
	{
		private static readonly PropertyChangedEventHandler PropertyChangedHandler;

		static MischgruppeVM()
		{
			// Built once per type from the dependencies collected for MischgruppeVM, so every
			// instance shares the same handler instead of rebuilding it.
			PropertyChangedHandler = DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<MischgruppeVM>(DataDependencyTools.CollectDependencies<MischgruppeVM>());
		}

		/// <summary>
		/// Chains into the poco-only constructor, which throws unconditionally, so neither this
		/// constructor nor that one yields an instance; only the (poco, kontraktVM) overload does.
		/// </summary>
		public MischgruppeVM() : this(new MischgruppePoco())
		{
		}

		public MischgruppeVM(MischgruppePoco poco) : base(poco)
		{
			throw new InvalidOperationException("Dieser Konstruktor führt zu StackOverflow wenn das Datenmodell komplett ist.");
		}

		public MischgruppeVM(MischgruppePoco poco, KontraktVM kontraktVM) : base(poco)
		{
			// Precondition: the poco's own ZuKontrakt must have the same key as the given
			// KontraktVM's poco, otherwise construction fails; kontraktVM is dereferenced here, so
			// a null argument also fails.
			if(!Poco.ZuKontrakt.EqualsKey(kontraktVM.Poco))
			{
				throw new Exception("Poco and VM for Kontrakt does not match.");
			}
			// Assigned to the field directly rather than through the private setter, so
			// Poco.ZuKontrakt is not overwritten and no change notification is raised during
			// construction.
			_ZuKontrakt = kontraktVM;
			_Positionen = ImmutableList<KontraktPositionVM>.Empty;

			// One dictionary, compared with KonditionPoco.KeyEqComparer, is handed to every
			// KonditionStaffelVM, so all Staffeln of this group share a single poco-to-VM lookup.
			var mgKondPoco2Vm = new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer);
			_Staffeln = Poco.Staffeln.Select(s => new KonditionStaffelVM(s, this, mgKondPoco2Vm)).ToImmutableList();
			foreach (var s in Staffeln)
			{
				s.PropertyChanged += (_, e) =>
				{
					// An empty or null property name means all properties changed, so it is
					// treated like a SessionRabatt change; changes where the Staffel's
					// SessionRabatt has no value are ignored.
					if(string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(SessionRabatt))
					{
						if(s.SessionRabatt.HasValue)
						{
							UpdateStatus();
							// These names are raised after UpdateStatus so bindings that re-read
							// them already see the new Status; the values themselves are read from
							// this group's poco, not from the Staffel.
							base.RaisePropertyChanged(nameof(SessionRabatt));
							base.RaisePropertyChanged(nameof(SessionRabattStaffel));
							base.RaisePropertyChanged(nameof(RabattGloballyCurrent));
							base.RaisePropertyChanged(nameof(MengeBestellungCurrent));
							base.RaisePropertyChanged(nameof(BestellWertCurrent));
							base.RaisePropertyChanged(nameof(BereitsAusbezahltAnzeige));
						}
					}
				};
			}

			// Runs after _ZuKontrakt and the empty _Positionen are set, because the calculated
			// fields read both; with no positions yet, Hersteller falls back to the contract text.
			UpdateCalcedFields();
			UpdateStatus();
			base.PropertyChanged += PropertyChangedHandler;
		}

		// Properties
		#region int Id
		public int Id
		{
			get { return Poco.Id; }
			// Writes only when the value actually differs, so assigning the same value neither
			// recomputes the calculated fields nor raises a notification.
			set { if(!Object.Equals(Poco.Id, value)) { Poco.Id = value; UpdateCalcedFields(); base.RaisePropertyChanged(nameof(Id)); } }
		}
		#endregion

		#region KontraktVM ZuKontrakt
		private KontraktVM _ZuKontrakt;

		public KontraktVM ZuKontrakt
		{
			get { return _ZuKontrakt; }
			// The callback copies the new VM's poco back into Poco.ZuKontrakt, or null when the VM
			// is cleared, and then recomputes the calculated fields.
			private set { SetProperty(ref _ZuKontrakt, value, () => { Poco.ZuKontrakt = _ZuKontrakt?.Poco; UpdateCalcedFields(); }); }
		}
		#endregion

		#region string Bezeichnung
		public string Bezeichnung
		{
			get { return Poco.Bezeichnung; }
			set { if(!Object.Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); base.RaisePropertyChanged(nameof(Bezeichnung)); } }
		}
		#endregion

		#region DateTime GueltigVon
		public DateTime GueltigVon
		{
			get { return Poco.GueltigVon; }
			set { if(!Object.Equals(Poco.GueltigVon, value)) { Poco.GueltigVon = value; UpdateCalcedFields(); base.RaisePropertyChanged(nameof(GueltigVon)); } }
		}
		#endregion

		#region DateTime? GueltigBis
		public DateTime? GueltigBis
		{
			get { return Poco.GueltigBis; }
			set { if(!Object.Equals(Poco.GueltigBis, value)) { Poco.GueltigBis = value; UpdateCalcedFields(); base.RaisePropertyChanged(nameof(GueltigBis)); } }
		}
		#endregion

		#region decimal? Ekf
		public decimal? Ekf
		{
			get { return Poco.Ekf; }
			set { if(!Object.Equals(Poco.Ekf, value)) { Poco.Ekf = value; UpdateCalcedFields(); base.RaisePropertyChanged(nameof(Ekf)); } }
		}
		#endregion

        #region Miis Positionen

        private System.Collections.Immutable.ImmutableList<KontraktPositionVM> _Positionen;
        public System.Collections.Immutable.ImmutableList<KontraktPositionVM> Positionen
        {
            get { return _Positionen; }
        }

        /// <summary>
        /// Diese Methode setzt die enthaltenen Positionen, sie aktualisiert gleichzeitig die entsprechende PocoListe
        /// </summary>
        public void PositionenSetUpdatePoco(System.Collections.Immutable.ImmutableList<KontraktPositionVM> value)
        {
            SetProperty(ref _Positionen, value, () =>
            {
                // Replaces the poco's list with the pocos of the new VMs in the same order;
                // PositionenSetOnlyVm skips this, after which VM and poco lists can differ.
                Poco.Positionen = _Positionen.Select(x => x.Poco).ToImmutableList();
                UpdateCalcedFields();
            },
                        nameof(Positionen));
        }

        /// <summary>
        /// Diese Methode setzt die enthaltenen Positionen, sie aktualisiert die entsprechende PocoListe NICHT
        /// </summary>
        public void PositionenSetOnlyVm(System.Collections.Immutable.ImmutableList<KontraktPositionVM> value)
        {
            SetProperty(ref _Positionen, value, () =>
            {
                UpdateCalcedFields();
            },
                        nameof(Positionen));
        }
        #endregion

        #region Miis Staffeln
        private ImmutableList<KonditionStaffelVM> _Staffeln;

        public ImmutableList<KonditionStaffelVM> Staffeln
        {
            get { return _Staffeln; }
        }

        /// <summary>
		/// Diese Methode setzt die enthaltenen Staffeln, sie aktualisiert gleichzeitig die entsprechende PocoListe
		/// </summary>
		public void StaffelnSetUpdatePoco(ImmutableList<KonditionStaffelVM> value)
        {
            SetProperty(ref _Staffeln, value, () =>
            {
                // Same pattern as Positionen: the poco's Staffeln list is rebuilt from the VMs,
                // whereas StaffelnSetOnlyVm leaves it unchanged.
                Poco.Staffeln = _Staffeln.Select(x => x.Poco).ToImmutableList();
                UpdateCalcedFields();
            },
                        nameof(Staffeln));
        }

        /// <summary>
        /// Diese Methode setzt die enthaltenen Staffeln, sie aktualisiert die entsprechende PocoListe NICHT
        /// </summary>
        public void StaffelnSetOnlyVm(ImmutableList<KonditionStaffelVM> value)
        {
            SetProperty(ref _Staffeln, value, () =>
            {
                UpdateCalcedFields();
            },
                        nameof(Staffeln));
        }
        #endregion

        #region AktionenSessionVM ZuAktionenSession
        private AktionenSessionVM _ZuAktionenSession;

        public AktionenSessionVM ZuAktionenSession
        {
            get { return _ZuAktionenSession; }
            // Mirrors ZuKontrakt: the poco reference is kept in step with the VM, null when the VM
            // is null.
            private set { SetProperty(ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco; UpdateCalcedFields(); }); }
        }
        #endregion


        // CalcedFields
        public override void UpdateCalcedFields_ManualPost()
		{
			base.UpdateCalcedFields_ManualPost();

			AktionArtikel = ZuKontrakt?.Bezeichnung ?? "";
			// Hersteller comes from the first position only; with no positions, or an empty value,
			// it becomes "Kontrakt: " followed by the contract's SAPId, which is blank when there
			// is no contract.
			Hersteller = Positionen?.FirstOrDefault()?.Hersteller ?? "";
			if(Hersteller.IsNullOrEmpty())
			{
				Hersteller = $"Kontrakt: {ZuKontrakt?.SAPId}";
			}
			if(ZuKontrakt?.Periode == KontraktPeriodeEnum.Einschreibung)
			{
				// Goes through the Bezeichnung setter, which recomputes only when the text
				// differs, so a repeated pass with the same article text does nothing more.
				Bezeichnung = AktionArtikel;
			}

			// The HashSet drops duplicate terms across the group and all positions; its
			// enumeration order is not defined, so the order of words in Suchtext is not fixed.
			// Example: group terms "abc", "abc", "x" contribute only "abc" and "x".
			var hashSet = new HashSet<string>(GetSuchtextMischgruppeList());
			if(Positionen != null)
			{
				foreach (var zeile in Positionen)
				{
					hashSet.UnionWith(zeile.GetSuchtextPositionenList());
				}
			}

			Suchtext = String.Join(" ", hashSet);
		}

		public IEnumerable<string> GetSuchtextMischgruppeList()
		{
			// Empty entries are removed before lowercasing, so the group contributes at most three
			// terms.
			var collection =  new List<string>
			{
				BezeichnungMischgruppe,
				AktionArtikel,
				Hersteller
			}.Where(w => !w.IsNullOrEmpty());
			return collection.Select(s => s?.ToLower());
		}
		#region AktionenStatus Status
		private void UpdateStatus()
		{
			var status = new KontraktPositionVM.AktionenStatus()
			{
				FreigegebenDurch = SessionRabatt.FreigegebenDurch,
			};
			// A warning only counts when the status also reports the group as released; an
			// unreleased group with a warning gets HatWarnung false.
			status.HatWarnung = SessionRabatt.Warning != AktionWarning.None && status.IstFreigegeben;
			Status = status;
		}

		#endregion

		#region SpezialFelder
		// SAp-Bezeichnung
		public string BezeichnungArtikel =>
			"";

		public string Text =>
			"";

		/// <summary>
		/// For Einschreibung contracts the group is labelled by Hersteller, otherwise by its own
		/// Bezeichnung.
		/// </summary>
		public string BezeichnungMischgruppe =>
			ZuKontrakt?.Periode == KontraktPeriodeEnum.Einschreibung ? Hersteller : Bezeichnung;

		public string BezeichnungTooltipText =>
			$"Mischgruppe {Bezeichnung}";

		public string MischgruppeSortText =>
			"Mischgruppe";

		/// <summary>
		/// Missing end dates count as DateTime.MaxValue so they sort last. Abrufer groups use
		/// EinschreiberBis; Sammelkontrakt groups use the earlier of NaechsteEndabrechnung and
		/// GueltigBis, e.g. a settlement date with no GueltigBis yields the settlement date; others
		/// use GueltigBis. ZuKontrakt must be non-null here.
		/// </summary>
		public DateTime SortAktionsende =>
			IsAbrufer ?
				CurrentKondition.EinschreiberBis ?? DateTime.MaxValue :
				ZuKontrakt.Periode == KontraktPeriodeEnum.Sammelkontrakt ?
				ZuKontrakt.NaechsteEndabrechnung < (CurrentKondition.GueltigBis ?? DateTime.MaxValue) ?
					ZuKontrakt.NaechsteEndabrechnung :
					CurrentKondition.GueltigBis ?? DateTime.MaxValue
				: CurrentKondition.GueltigBis ?? DateTime.MaxValue;
		#endregion

		#region String Suchtext
		private string _suchtext;

		public string Suchtext
		{
			get { return _suchtext; }
			set { SetProperty(ref _suchtext, value); }
		}
		#endregion

		#region AktionenStatus Status
		private KontraktPositionVM.AktionenStatus _status;

		public KontraktPositionVM.AktionenStatus Status
		{
			get { return _status; }
			set { SetProperty(ref _status, value); }
		}
		#endregion

		#region Filter
		public bool FilterIstFreigegeben { get; private set; }

		public bool FilterIstNichtFreigegeben { get; private set; }

		public bool FilterHatWarnung { get; private set; }

		public bool FilterMindestmengeUnterschritten { get; private set; }


		public void UpdateFilter()
		{
			// Each flag combines the group's own Status with any of its positions, so
			// FilterIstFreigegeben and FilterIstNichtFreigegeben can both be true when the group
			// is released but one position is not. These values change only when UpdateFilter is
			// called, and the private setters raise no notification.
			FilterIstFreigegeben = Status.IstFreigegeben || Positionen.Any(p => p.Status.IstFreigegeben);
			FilterIstNichtFreigegeben = !Status.IstFreigegeben || Positionen.Any(p => !p.Status.IstFreigegeben);
			FilterHatWarnung = Status.HatWarnung || Positionen.Any(p => p.Status.HatWarnung);
			// With no positions this is false, because only positions carry the minimum-quantity
			// check.
			FilterMindestmengeUnterschritten = Positionen.Any(p => p.SessionRabatt.MindestmengeUnterschritten);
		}
		#endregion

		#region Neuer KontraktMischgruppe in Abrufer
		private string _aktionArtikel;

		public string AktionArtikel
		{
			get { return _aktionArtikel; }
			set { SetProperty(ref _aktionArtikel, value); }
		}

		#region Bindings in der Maske
		public bool GueltigBisWiderruf => Poco.GueltigBisWiderruf;

		public int MengeBestellungCurrent => SessionRabatt.MengeBestellung;

		/// <summary>
		/// AEP is not derived here and must be set from outside; e.g. 10 ordered units at an AEP of
		/// 2.50 give 25.00.
		/// </summary>
		public decimal BestellWertCurrent => MengeBestellungCurrent * AEP;
		#endregion

		public decimal RabattGloballyCurrent => SessionRabatt.RabattGlobally;
        #endregion

        #region MischKontrakt Felder
        public bool IsKontraktPosition => false;

		/// <summary>
		/// Reads ZuKontrakt without a null check, so it requires the contract link set by the
		/// constructor.
		/// </summary>
		public bool IsAbrufer => ZuKontrakt.Periode == KontraktPeriodeEnum.Einschreibung;

		private string _hersteller;

		public string Hersteller
		{
			get { return _hersteller; }
			set { SetProperty(ref _hersteller, value); }
		}

		private decimal _aep;

		public decimal AEP
		{
			get { return _aep; }
			set { SetProperty(ref _aep, value); }
		}

		private int _pzn;

		public int PZN
		{
			get { return _pzn; }
			set { SetProperty(ref _pzn, value); }
		}

		public bool HatNachfolger => false;
		#endregion

		#region Alternativenfilter

		public string AlternativenSuchtext => string.Empty;
		#endregion

		#region SGmitLagerhinweis

		private string _sGmitLagerhinweis;
		public string SGmitLagerhinweis
		{
			get { return _sGmitLagerhinweis; }
			set { SetProperty(ref _sGmitLagerhinweis, value); }
		}

		#endregion

		#region Folgemonatstexte

		#region AEPFolgemonatText

		private string _aEPFolgemonatText;

		public string AEPFolgemonatText
		{
			get { return _aEPFolgemonatText; }
			set { SetProperty(ref _aEPFolgemonatText, value); }
		}
		#endregion

		#region KodexText

		private string _kodexText;

		public string KodexText
		{
			get { return _kodexText; }
			set { SetProperty(ref _kodexText, value); }
		}
		#endregion

		#region KodexFolgemonatText

		private string _kodexFolgemonatText;

		public string KodexFolgemonatText
		{
			get { return _kodexFolgemonatText; }
			set { SetProperty(ref _kodexFolgemonatText, value); }
		}
		#endregion


		#endregion

		// RabattExt Felder
		public RabattGeplant SessionRabatt => Poco.SessionRabatt;
		public KonditionStaffelPoco SessionRabattStaffel => Poco.SessionRabattStaffel;
		public KonditionPoco CurrentKondition => Poco.CurrentKondition;

		public string BereitsAusbezahltAnzeige
		{
			get
			{
				// Adds already-paid and fill-up deductions over all positions and flips the sign
				// for display; e.g. a sum of -12.5 is shown as 12.50 in N format. Null positions
				// or a zero total give an empty string.
				var summe = Positionen?.Sum(p => p.SessionRabatt.RabattBereitsAusbezahlt + p.SessionRabatt.RabattFillupAbzug) ?? 0m;

				var ausGesamt = summe * -1;
				if(ausGesamt != 0)
				{
					return $" € {ausGesamt:N} werden oder wurden bereits mit einer anderen Aktion ausbezahlt.";
				}

				return "";
			}
		}

		/// <summary>
		/// Declared as depending on SessionRabatt, so a SessionRabatt notification also announces
		/// this sum; an empty position list yields 0.
		/// </summary>
		[DataDependency(nameof(SessionRabatt))]
		public decimal RabattGloballyCurrentSumPositionen =>
			Positionen.Any() ? Positionen.Sum(a => a.SessionRabatt.RabattGlobally) : 0;

		public bool EditedWhileFilterActive { get; set; }
		#region IIdentifyVM

		public bool IsEqualKey(IIdentifyVM other)
		{
			// Requires the exact same runtime type, so a derived class never matches a
			// MischgruppeVM, and then compares the two pocos by key.
			return other != null && other.GetType() == GetType() && other is MischgruppeVM vm && vm.Poco.EqualsKey(Poco);
		}

		#endregion

	}
}
