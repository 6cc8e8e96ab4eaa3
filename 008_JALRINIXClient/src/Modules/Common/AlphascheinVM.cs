/*
 * Wraps an AlphascheinPoco so it can be bound and edited, and derives display and workflow state
 * from it: remark text, status flags, approval info, search strings and a flattened row list of
 * positions and their surcharges. Setters write straight into the poco, or, for nested objects,
 * replace the wrapper and store its poco, and then call UpdateCalcedFields. The override
 * UpdateCalcedFields_ManualPost rebuilds Systembemerkung, then Status and Freigabe, then the
 * search text, in that order. The header and the surcharge rows handed to Positionen share status
 * and search text. TageslieferscheinFull, RechnungFull and GutschriftFull are supplied from
 * outside, and several derived values depend on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using QUAVABEX.Text;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Client.Modules.Common
{
	// ReSharper disable ExplicitCallerInfoArgument
	// ReSharper disable UnusedMember.Global
	public class AlphascheinVM : BackedViewModel<AlphascheinPoco>, IFreigabeVM, IPinableVM, IIdentifyVM, IRechnungPositionVM, IPositionVM,
	                             ITageslieferscheinPositionVM
	{
		/// <summary>
		/// Built once per type in the static constructor and shared by every instance; each
		/// constructor subscribes it to its own PropertyChanged.
		/// </summary>
		private static readonly PropertyChangedEventHandler PropertyChangedHandler;

		/// <summary>
		/// Feeds the dependencies gathered by DataDependencyTools.CollectDependencies into a
		/// handler factory, so the dependency scan runs once rather than per instance.
		/// </summary>
		static AlphascheinVM()
		{
			PropertyChangedHandler =
				DataDependencyTools.PropertyChangedFromDependenciesForRaisePropertyChangedMethod<AlphascheinVM>(
					DataDependencyTools.CollectDependencies<AlphascheinVM>());
		}

		public AlphascheinVM()
			: this(new AlphascheinPoco())
		{
		}

		/// <summary>
		/// Each nested poco gets its own wrapper VM; a null poco reference stays a null wrapper.
		/// Most backing fields are assigned directly, which skips SetProperty and its change
		/// callbacks during construction.
		/// </summary>
		public AlphascheinVM(AlphascheinPoco poco)
			: base(poco)
		{
			this._Vertriebsweg = this.Poco.Vertriebsweg == null ? null : new VertriebswegVM(this.Poco.Vertriebsweg);
			this._FreigegebenDurch = this.Poco.FreigegebenDurch == null ? null : new UserVM(this.Poco.FreigegebenDurch);
			// The private setter is used here instead of the field so that its callback wires the
			// collection handler and rewrites the poco list from the new wrappers.
			this.AlphascheinPositionen = this.Poco.AlphascheinPositionen == null
				? null
				: new ObservableCollection<AlphascheinPositionVM>(this.Poco.AlphascheinPositionen.Select(x => new AlphascheinPositionVM(x)));
			this._Tageslieferschein = this.Poco.Tageslieferschein == null ? null : new TageslieferscheinVM(this.Poco.Tageslieferschein);
			this._Gutschrift = this.Poco.Gutschrift == null ? null : new GutschriftVM(this.Poco.Gutschrift);
			// Constructs another AlphascheinVM, so construction recurses as deep as the
			// AlphascheinFreigabeAufgehoben and HerausgeloestVon chain in the poco graph.
			this._AlphascheinFreigabeAufgehoben = this.Poco.AlphascheinFreigabeAufgehoben == null
				? null
				: new AlphascheinVM(this.Poco.AlphascheinFreigabeAufgehoben);
			this._TageslieferscheinPositionZuschlag = this.Poco.TageslieferscheinPositionZuschlag == null
				? null
				: new TageslieferscheinPositionZuschlagVM(this.Poco.TageslieferscheinPositionZuschlag);
			this._AlreadyMatchedTageslieferschein = this.Poco.AlreadyMatchedTageslieferschein == null
				? null
				: new TageslieferscheinVM(this.Poco.AlreadyMatchedTageslieferschein);
			this._RekoLieferant = this.Poco.RekoLieferant == null ? null : new ArchiveNodeVM(this.Poco.RekoLieferant);
			this._HerausgeloestVon = this.Poco.HerausgeloestVon == null ? null : new AlphascheinVM(this.Poco.HerausgeloestVon);

			// Runs after all wrappers exist, so the derived fields can see the nested VMs.
			this.UpdateCalcedFields();

			// Subscribed after the first recompute, so the initial UpdateCalcedFields does not
			// pass through these handlers.
			PropertyChanged += AlphascheinVM_PropertyChanged;
			PropertyChanged += PropertyChangedHandler;
		}

		/// <summary>
		/// Value properties share one pattern: object.Equals skips unchanged writes, the poco is
		/// updated, derived fields are recomputed, then the change is raised. Because the recompute
		/// runs before the notification, listeners read fresh derived values.
		/// </summary>
		public int Id
		{
			get { return this.Poco.Id; }
			set
			{
				if (!object.Equals(this.Poco.Id, value))
				{
					this.Poco.Id = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Id));
				}
			}
		}

		public AlphascheinTyp Typ
		{
			get { return this.Poco.Typ; }
			set
			{
				if (!object.Equals(this.Poco.Typ, value))
				{
					this.Poco.Typ = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Typ));
				}
			}
		}

		public string Belegnummer
		{
			get { return this.Poco.Belegnummer; }
			set
			{
				if (!object.Equals(this.Poco.Belegnummer, value))
				{
					this.Poco.Belegnummer = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Belegnummer));
				}
			}
		}

		public DateTime Belegdatum
		{
			get { return this.Poco.Belegdatum; }
			set
			{
				if (!object.Equals(this.Poco.Belegdatum, value))
				{
					this.Poco.Belegdatum = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Belegdatum));
				}
			}
		}

		private VertriebswegVM _Vertriebsweg;

		/// <summary>
		/// Nested-object setters are private; the SetProperty callback keeps the poco reference in
		/// step with the wrapper, storing null when the wrapper is null, and then recomputes.
		/// </summary>
		public VertriebswegVM Vertriebsweg
		{
			get { return this._Vertriebsweg; }
			private set
			{
				SetProperty(ref _Vertriebsweg, value, () =>
				{
					this.Poco.Vertriebsweg = this._Vertriebsweg?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		public int Pos
		{
			get { return this.Poco.Pos; }
			set
			{
				if (!object.Equals(this.Poco.Pos, value))
				{
					this.Poco.Pos = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Pos));
				}
			}
		}

		public decimal? Menge
		{
			get { return this.Poco.Menge; }
			set
			{
				if (!object.Equals(this.Poco.Menge, value))
				{
					this.Poco.Menge = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Menge));
				}
			}
		}

		public decimal? Matches_Menge
		{
			get { return this.Poco.Matches_Menge; }
			set
			{
				if (!object.Equals(this.Poco.Matches_Menge, value))
				{
					this.Poco.Matches_Menge = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Matches_Menge));
				}
			}
		}

		public decimal Wert
		{
			get { return this.Poco.Wert; }
			set
			{
				if (!object.Equals(this.Poco.Wert, value))
				{
					this.Poco.Wert = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Wert));
				}
			}
		}

		public decimal WertRechnung
		{
			get { return this.Poco.WertRechnung; }
			set
			{
				if (!object.Equals(this.Poco.WertRechnung, value))
				{
					this.Poco.WertRechnung = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(WertRechnung));
				}
			}
		}

		public decimal? Matches_Wert
		{
			get { return this.Poco.Matches_Wert; }
			set
			{
				if (!object.Equals(this.Poco.Matches_Wert, value))
				{
					this.Poco.Matches_Wert = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Matches_Wert));
				}
			}
		}

		/// <summary>
		/// Boolean properties also raise their companion _EnumText property, because that property
		/// only reads this flag and has no setter of its own to raise it.
		/// </summary>
		public bool Matches_HabenDifferenz
		{
			get { return this.Poco.Matches_HabenDifferenz; }
			set
			{
				if (!object.Equals(this.Poco.Matches_HabenDifferenz, value))
				{
					this.Poco.Matches_HabenDifferenz = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Matches_HabenDifferenz));
					RaisePropertyChanged(nameof(Matches_HabenDifferenz_EnumText));
				}
			}
		}

		/// <summary>
		/// Maps the flag to the "Ja"/"Nein" display strings; the other _EnumText properties follow
		/// the same rule.
		/// </summary>
		public string Matches_HabenDifferenz_EnumText => this.Matches_HabenDifferenz ? "Ja" : "Nein";

		public bool Match_Freigegeben
		{
			get { return this.Poco.Match_Freigegeben; }
			set
			{
				if (!object.Equals(this.Poco.Match_Freigegeben, value))
				{
					this.Poco.Match_Freigegeben = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Match_Freigegeben));
					RaisePropertyChanged(nameof(Match_Freigegeben_EnumText));
				}
			}
		}

		public string Match_Freigegeben_EnumText => this.Match_Freigegeben ? "Ja" : "Nein";

		public int EigeneDokumente
		{
			get { return this.Poco.EigeneDokumente; }
			set
			{
				if (!object.Equals(this.Poco.EigeneDokumente, value))
				{
					this.Poco.EigeneDokumente = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(EigeneDokumente));
				}
			}
		}

		public AlphascheinAuftragsartEnum Auftragsart
		{
			get { return this.Poco.Auftragsart; }
			set
			{
				if (!object.Equals(this.Poco.Auftragsart, value))
				{
					this.Poco.Auftragsart = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Auftragsart));
				}
			}
		}

		private UserVM _FreigegebenDurch;

		public UserVM FreigegebenDurch
		{
			get { return this._FreigegebenDurch; }
			private set
			{
				SetProperty(ref _FreigegebenDurch, value, () =>
				{
					this.Poco.FreigegebenDurch = this._FreigegebenDurch?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		public DateTime? FreigegebenAm
		{
			get { return this.Poco.FreigegebenAm; }
			set
			{
				if (!object.Equals(this.Poco.FreigegebenAm, value))
				{
					this.Poco.FreigegebenAm = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(FreigegebenAm));
				}
			}
		}

		public int? FreigegebenNummer
		{
			get { return this.Poco.FreigegebenNummer; }
			set
			{
				if (!object.Equals(this.Poco.FreigegebenNummer, value))
				{
					this.Poco.FreigegebenNummer = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(FreigegebenNummer));
				}
			}
		}

		public string FreigabeBemerkung
		{
			get { return this.Poco.FreigabeBemerkung; }
			set
			{
				if (!object.Equals(this.Poco.FreigabeBemerkung, value))
				{
					this.Poco.FreigabeBemerkung = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(FreigabeBemerkung));
				}
			}
		}

		private ObservableCollection<AlphascheinPositionVM> _AlphascheinPositionen;

		public ObservableCollection<AlphascheinPositionVM> AlphascheinPositionen
		{
			get { return this._AlphascheinPositionen; }
			private set
			{
				// The previous collection is captured before SetProperty overwrites the field, so
				// the callback can still reach it.
				var oldObservable = this._AlphascheinPositionen;
				SetProperty(ref _AlphascheinPositionen, value, () =>
				{
					// On every collection change the poco list is emptied and refilled from the
					// wrappers' pocos in the current order, and then the derived fields are
					// recomputed.
					NotifyCollectionChangedEventHandler handler = (sender, args) =>
					{
						this.Poco.AlphascheinPositionen.Clear();
						this.Poco.AlphascheinPositionen.AddRange(this._AlphascheinPositionen.Select(x => x.Poco));
						UpdateCalcedFields();
					};
					if (oldObservable != null)
						oldObservable.CollectionChanged -= handler;
					this._AlphascheinPositionen.CollectionChanged += handler;
					// Called once by hand so the poco list matches the new collection right away,
					// before any change event fires; it needs a non-null poco list.
					handler(null, null);
				});
			}
		}

		public decimal? Ersparnisse
		{
			get { return this.Poco.Ersparnisse; }
			set
			{
				if (!object.Equals(this.Poco.Ersparnisse, value))
				{
					this.Poco.Ersparnisse = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(Ersparnisse));
				}
			}
		}

		public decimal? ErsparnisseNR
		{
			get { return this.Poco.ErsparnisseNR; }
			set
			{
				if (!object.Equals(this.Poco.ErsparnisseNR, value))
				{
					this.Poco.ErsparnisseNR = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ErsparnisseNR));
				}
			}
		}

		public bool ReceivedAlphMatchesWertAlreadyUsed
		{
			get { return this.Poco.ReceivedAlphMatchesWertAlreadyUsed; }
			set
			{
				if (!object.Equals(this.Poco.ReceivedAlphMatchesWertAlreadyUsed, value))
				{
					this.Poco.ReceivedAlphMatchesWertAlreadyUsed = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ReceivedAlphMatchesWertAlreadyUsed));
					RaisePropertyChanged(nameof(ReceivedAlphMatchesWertAlreadyUsed_EnumText));
				}
			}
		}

		public string ReceivedAlphMatchesWertAlreadyUsed_EnumText => this.ReceivedAlphMatchesWertAlreadyUsed ? "Ja" : "Nein";

		public bool ReceivedAlphHasMorePositions
		{
			get { return this.Poco.ReceivedAlphHasMorePositions; }
			set
			{
				if (!object.Equals(this.Poco.ReceivedAlphHasMorePositions, value))
				{
					this.Poco.ReceivedAlphHasMorePositions = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ReceivedAlphHasMorePositions));
					RaisePropertyChanged(nameof(ReceivedAlphHasMorePositions_EnumText));
				}
			}
		}

		public string ReceivedAlphHasMorePositions_EnumText => this.ReceivedAlphHasMorePositions ? "Ja" : "Nein";

		private TageslieferscheinVM _Tageslieferschein;

		public TageslieferscheinVM Tageslieferschein
		{
			get { return this._Tageslieferschein; }
			private set
			{
				SetProperty(ref _Tageslieferschein, value, () =>
				{
					this.Poco.Tageslieferschein = this._Tageslieferschein?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		private GutschriftVM _Gutschrift;

		public GutschriftVM Gutschrift
		{
			get { return this._Gutschrift; }
			private set
			{
				SetProperty(ref _Gutschrift, value, () =>
				{
					this.Poco.Gutschrift = this._Gutschrift?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		public bool EvidenzVorschlaegeOffen
		{
			get { return this.Poco.EvidenzVorschlaegeOffen; }
			set
			{
				if (!object.Equals(this.Poco.EvidenzVorschlaegeOffen, value))
				{
					this.Poco.EvidenzVorschlaegeOffen = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(EvidenzVorschlaegeOffen));
					RaisePropertyChanged(nameof(EvidenzVorschlaegeOffen_EnumText));
				}
			}
		}

		public string EvidenzVorschlaegeOffen_EnumText => this.EvidenzVorschlaegeOffen ? "Ja" : "Nein";

		public bool EvidenzVorschlaegeBearbeitet
		{
			get { return this.Poco.EvidenzVorschlaegeBearbeitet; }
			set
			{
				if (!object.Equals(this.Poco.EvidenzVorschlaegeBearbeitet, value))
				{
					this.Poco.EvidenzVorschlaegeBearbeitet = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(EvidenzVorschlaegeBearbeitet));
					RaisePropertyChanged(nameof(EvidenzVorschlaegeBearbeitet_EnumText));
				}
			}
		}

		public string EvidenzVorschlaegeBearbeitet_EnumText => this.EvidenzVorschlaegeBearbeitet ? "Ja" : "Nein";

		public bool EvidenzAngelegt
		{
			get { return this.Poco.EvidenzAngelegt; }
			set
			{
				if (!object.Equals(this.Poco.EvidenzAngelegt, value))
				{
					this.Poco.EvidenzAngelegt = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(EvidenzAngelegt));
					RaisePropertyChanged(nameof(EvidenzAngelegt_EnumText));
				}
			}
		}

		public string EvidenzAngelegt_EnumText => this.EvidenzAngelegt ? "Ja" : "Nein";

		public bool IstManuelleEvidenzPosition
		{
			get { return this.Poco.IstManuelleEvidenzPosition; }
			set
			{
				if (!object.Equals(this.Poco.IstManuelleEvidenzPosition, value))
				{
					this.Poco.IstManuelleEvidenzPosition = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(IstManuelleEvidenzPosition));
					RaisePropertyChanged(nameof(IstManuelleEvidenzPosition_EnumText));
				}
			}
		}

		public string IstManuelleEvidenzPosition_EnumText => this.IstManuelleEvidenzPosition ? "Ja" : "Nein";

		public decimal? ZuschlaegeTageslieferschein
		{
			get { return this.Poco.ZuschlaegeTageslieferschein; }
			set
			{
				if (!object.Equals(this.Poco.ZuschlaegeTageslieferschein, value))
				{
					this.Poco.ZuschlaegeTageslieferschein = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ZuschlaegeTageslieferschein));
				}
			}
		}

		public bool DidMatchTageslieferschein
		{
			get { return this.Poco.DidMatchTageslieferschein; }
			set
			{
				if (!object.Equals(this.Poco.DidMatchTageslieferschein, value))
				{
					this.Poco.DidMatchTageslieferschein = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(DidMatchTageslieferschein));
					RaisePropertyChanged(nameof(DidMatchTageslieferschein_EnumText));
				}
			}
		}

		public string DidMatchTageslieferschein_EnumText => this.DidMatchTageslieferschein ? "Ja" : "Nein";

		public int PosNrSAP
		{
			get { return this.Poco.PosNrSAP; }
			set
			{
				if (!object.Equals(this.Poco.PosNrSAP, value))
				{
					this.Poco.PosNrSAP = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(PosNrSAP));
				}
			}
		}

		public bool IstDifferenz
		{
			get { return this.Poco.IstDifferenz; }
			set
			{
				if (!object.Equals(this.Poco.IstDifferenz, value))
				{
					this.Poco.IstDifferenz = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(IstDifferenz));
					RaisePropertyChanged(nameof(IstDifferenz_EnumText));
				}
			}
		}

		public string IstDifferenz_EnumText => this.IstDifferenz ? "Ja" : "Nein";

		public ZuschlagTyp ZuschlagTyp
		{
			get { return this.Poco.ZuschlagTyp; }
			set
			{
				if (!object.Equals(this.Poco.ZuschlagTyp, value))
				{
					this.Poco.ZuschlagTyp = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ZuschlagTyp));
				}
			}
		}

		private AlphascheinVM _AlphascheinFreigabeAufgehoben;

		public AlphascheinVM AlphascheinFreigabeAufgehoben
		{
			get { return this._AlphascheinFreigabeAufgehoben; }
			private set
			{
				SetProperty(ref _AlphascheinFreigabeAufgehoben, value, () =>
				{
					this.Poco.AlphascheinFreigabeAufgehoben = this._AlphascheinFreigabeAufgehoben?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		private TageslieferscheinPositionZuschlagVM _TageslieferscheinPositionZuschlag;

		public TageslieferscheinPositionZuschlagVM TageslieferscheinPositionZuschlag
		{
			get { return this._TageslieferscheinPositionZuschlag; }
			private set
			{
				SetProperty(ref _TageslieferscheinPositionZuschlag, value, () =>
				{
					this.Poco.TageslieferscheinPositionZuschlag = this._TageslieferscheinPositionZuschlag?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		public bool IstDifferenzBuchungsdaten
		{
			get { return this.Poco.IstDifferenzBuchungsdaten; }
			set
			{
				if (!object.Equals(this.Poco.IstDifferenzBuchungsdaten, value))
				{
					this.Poco.IstDifferenzBuchungsdaten = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(IstDifferenzBuchungsdaten));
					RaisePropertyChanged(nameof(IstDifferenzBuchungsdaten_EnumText));
				}
			}
		}

		public string IstDifferenzBuchungsdaten_EnumText => this.IstDifferenzBuchungsdaten ? "Ja" : "Nein";

		private TageslieferscheinVM _AlreadyMatchedTageslieferschein;

		public TageslieferscheinVM AlreadyMatchedTageslieferschein
		{
			get { return this._AlreadyMatchedTageslieferschein; }
			private set
			{
				SetProperty(ref _AlreadyMatchedTageslieferschein, value, () =>
				{
					this.Poco.AlreadyMatchedTageslieferschein = _AlreadyMatchedTageslieferschein?.Poco;
					UpdateCalcedFields();
				});
			}
		}

        public string Auftragsnummer
        {
            get { return this.Poco.Auftragsnummer; }
            set
            {
                if (!object.Equals(this.Poco.Auftragsnummer, value))
                {
                    this.Poco.Auftragsnummer = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(Auftragsnummer));
                }
            }
        }

        public string LieferantenName
        {
            get { return this.Poco.LieferantenName; }
            set
            {
                if (!object.Equals(this.Poco.LieferantenName, value))
                {
                    this.Poco.LieferantenName = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LieferantenName));
                }
            }
        }

		private ArchiveNodeVM _RekoLieferant;

		public ArchiveNodeVM RekoLieferant
		{
			get { return this._RekoLieferant; }
			private set
			{
				SetProperty(ref _RekoLieferant, value, () =>
				{
					this.Poco.RekoLieferant = this._RekoLieferant?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		public bool LieferscheinIstRechnung
		{
			get { return this.Poco.LieferscheinIstRechnung; }
			set
			{
				if (!object.Equals(this.Poco.LieferscheinIstRechnung, value))
				{
					this.Poco.LieferscheinIstRechnung = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(LieferscheinIstRechnung));
					RaisePropertyChanged(nameof(LieferscheinIstRechnung_EnumText));
				}
			}
		}

		public string LieferscheinIstRechnung_EnumText => this.LieferscheinIstRechnung ? "Ja" : "Nein";

		private AlphascheinVM _HerausgeloestVon;

		public AlphascheinVM HerausgeloestVon
		{
			get { return this._HerausgeloestVon; }
			private set
			{
				SetProperty(ref _HerausgeloestVon, value, () =>
				{
					this.Poco.HerausgeloestVon = this._HerausgeloestVon?.Poco;
					UpdateCalcedFields();
				});
			}
		}

		/// <summary>
		/// Held only on the VM, not in the poco, and its setter raises nothing and recomputes
		/// nothing; the new text reaches Systembemerkung only at the next
		/// UpdateCalcedFields_ManualPost.
		/// </summary>
		public string HerausgeloestSystembemerkung { get; set; }

		public bool HerausgeloestReduziertAusgangswert
		{
			get { return this.Poco.HerausgeloestReduziertAusgangswert; }
			set
			{
				if (!object.Equals(this.Poco.HerausgeloestReduziertAusgangswert, value))
				{
					this.Poco.HerausgeloestReduziertAusgangswert = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(HerausgeloestReduziertAusgangswert));
					RaisePropertyChanged(nameof(HerausgeloestReduziertAusgangswert_EnumText));
				}
			}
		}

		public string HerausgeloestReduziertAusgangswert_EnumText => this.HerausgeloestReduziertAusgangswert ? "Ja" : "Nein";

		public LieferscheinHerausloesenArt HerausloesenArt
		{
			get { return this.Poco.HerausloesenArt; }
			set
			{
				if (!object.Equals(this.Poco.HerausloesenArt, value))
				{
					this.Poco.HerausloesenArt = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(HerausloesenArt));
				}
			}
		}

		public string ExternalSystemRef
		{
			get
			{
				return Poco.ExternalSystemRef;
			}
			set
			{
				if (!object.Equals(this.Poco.ExternalSystemRef, value))
				{
					this.Poco.ExternalSystemRef = value;
					UpdateCalcedFields();
					RaisePropertyChanged(nameof(ExternalSystemRef));
				}
			}
		}


		#region Calculated fields

		/// <summary>
		/// Read-only and taken straight from the poco; Status, the search text, BelegnummerTL and
		/// IsEqualKey all branch on it.
		/// </summary>
		public bool IstZuschlag => this.Poco.IstZuschlag;

		/// <summary>
		/// Called after the base recompute. The order inside matters: Systembemerkung must be built
		/// before UpdateSuchtext, which reads it, and Status before the Status_* notifications at
		/// the end.
		/// </summary>
		public override void UpdateCalcedFields_ManualPost()
		{
			base.UpdateCalcedFields_ManualPost();

			// The remark is built up in this StringBuilder; only the first of the three outer
			// branches that applies adds text.
			StringBuilder sbb = new StringBuilder();

			if (this.Tageslieferschein != null)
			{
				// The first placeholder is the value of TageslieferscheinFull, the second is that
				// value minus this.Wert; for example 1000 and 950 give 1,000.00 and 50.00, with
				// separators from the current culture. If TageslieferscheinFull is not set, both
				// placeholders print empty.
				if (this.IstDifferenz)
				{
					sbb.AppendFormat("Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!\n" +
					                 "Wert laut Sammellieferschein: {0:#,0.00}\n" +
					                 "Wert laut Lieferscheinköpfen: {1:#,0.00}\n" +
					                 (this.TageslieferscheinFull?.Typ == TageslieferscheinTyp.Rechnung
						                 ? "Die Rechnung ist inkonsistent.\n"
						                 : "Der Sammellieferschein ist inkonsistent.\n"), this.TageslieferscheinFull?.Wert,
						this.TageslieferscheinFull?.Wert - this.Wert);
				}

				// The note about missing positions takes precedence: the "already assigned" text
				// appears only when this flag is false.
				if (this.ReceivedAlphHasMorePositions)
					sbb.AppendFormat("Diese SL-Position enthält nicht alle Positionen des Lieferscheins. " +
					                 "Vermutlich ist der Lieferschein mit den Restpositionen auch in anderen Sammellieferscheinen enthalten.");
				else if (this.AlreadyMatchedTageslieferschein != null)
					sbb.AppendFormat("Der Lieferschein ist bereits {0} zugeordnet.", this.AlreadyMatchedTageslieferschein.BelegnummerText);

				// The amount placeholder is again the value of TageslieferscheinFull, not of this
				// entry.
				if (this.IstDifferenzBuchungsdaten)
					sbb.AppendFormat("Sofern EUR {0:#,0.00} der Nettosumme des Dokuments (rechts) entsprechen, " +
					                 "können Sie den Beleg freigeben.\n" +
					                 "Die Buchhaltung erhält das Dokument ohne Buchungssätze.\n\n" +
					                 "Andernfalls wenden Sie sich bitte an die Bridalin.\n \n", this.TageslieferscheinFull?.Wert);
			}
			else if (this.Typ == AlphascheinTyp.Rechnung && !string.IsNullOrWhiteSpace(this.LieferantenName))
			{
				sbb.Append("Geliefert von " + this.LieferantenName);
			}
			else if (this.LieferscheinIstRechnung)
			{
				sbb.Append("Lieferschein = Rechnung");
			}

			// The detach remark is appended in every branch, after a comma when text already
			// exists, or alone when the builder is still empty.
			if (!string.IsNullOrEmpty(this.HerausgeloestSystembemerkung))
			{
				if (sbb.Length == 0)
					sbb.Append(this.HerausgeloestSystembemerkung);
				else
					sbb.Append(", " + this.HerausgeloestSystembemerkung);
			}

			// TrimEnd strips the trailing newlines and spaces that the message templates above end
			// with.
			this.Systembemerkung = sbb.ToString().TrimEnd();

			//Status

			#region Status

			var status = this.Status;
			// Yields whether the entry counts as manual and whether it must be approved; see
			// GetIstManuellUndIstFreizugebenderBeleg for how both are decided.
			var (istManuell, istFreizugebenderBeleg) = AlphascheinVM.GetIstManuellUndIstFreizugebenderBeleg(this);
			status._istManuell = istManuell;
			// The approval button is greyed out exactly when the entry counts as manual.
			status._freigabeButtonGrau = status._istManuell;
			status._istFreizugebenderBeleg = istFreizugebenderBeleg;
			status._freigegeben = this.Freigegeben;
			status._freigegebenExplizit = this.Freigegeben && this.FreigegebenDurch != null;
			// Evidence can be struck when proposals are open or already processed, or when a
			// manual entry must be approved.
			status._kannEvidenzenStreichen = this.EvidenzVorschlaegeOffen ||
			                                 this.EvidenzVorschlaegeBearbeitet ||
			                                 (status._istManuell && status._istFreizugebenderBeleg);
			// The branch below reads status.Freigegeben, so _freigegeben has to be assigned above
			// before these branches run.
			status._alleStreichungenVonEvidenzenDurchgefuehrt = this.EvidenzVorschlaegeBearbeitet;

			// With a poco daily slip, a difference counts only for non-surcharges whose Diff_Wert
			// is non-zero and not fully covered by surcharges: Diff_Wert 12 with surcharges 12
			// counts as none, with 0 it counts. The to-do flag parses as (surcharge, no evidence,
			// not approved) OR (difference or booking-data case, in both cases not approved).
			// Without a daily slip, difference, evidence and to-do are taken from Diff_Menge,
			// Ersparnisse and Matches_HabenDifferenz and from the positions' own Status, so those
			// must be current.
			if (this.Poco.Tageslieferschein != null)
			{
				// Hat Differenz
				status._hatDifferenz =
					!this.IstZuschlag &&
					this.Diff_Wert.GetValueOrDefault() != 0 &&
					this.ZuschlaegeTageslieferschein.GetValueOrDefault() != this.Diff_Wert.GetValueOrDefault();
				// Hat Evidenz
				status._evidenzAngelegt = this.EvidenzAngelegt;
				// Kann Evidenzen anlegen
				status._canViewOrEditEvidenzen = (this.IstZuschlag || this.IstDifferenz || this.TageslieferscheinFull?.Typ != TageslieferscheinTyp.Gutschrift);
				// Kann Bemerkung editieren
				status._canViewOrEditBemerkung = this.TageslieferscheinFull?.Typ != TageslieferscheinTyp.Gutschrift
				                                 && (this.Typ != AlphascheinTyp.Rechnung || this.IstManuelleEvidenzPosition);
				// Hat etwas zu erledigen
				status._nochEtwasZuErledigen =
					//bei Zuschlägen
					this.IstZuschlag && !this.EvidenzAngelegt && !status.Freigegeben
					// bei Differenzen
					|| ((status._hatDifferenz && !this.EvidenzAngelegt) || this.IstDifferenzBuchungsdaten
					                                                    || (!this.Match_Freigegeben && !this.IstDifferenz &&
					                                                        this.DidMatchTageslieferschein))
					&& !status.Freigegeben;
				// Kann Evidenzen streichen
				status._canEditEvidenzenStreichen = false;
			}
			else
			{
				// Hat Differenz
				status._hatDifferenz = (this.Diff_Wert.GetValueOrDefault() != 0 || this.Diff_Menge.GetValueOrDefault() != 0) &&
				                       (this.Diff_Menge.GetValueOrDefault() != 0 ||
				                        this.Ersparnisse.GetValueOrDefault() != this.Diff_Wert.GetValueOrDefault()) ||
				                       this.Matches_HabenDifferenz;
				// Kann Evidenzen anlegen
				status._canViewOrEditEvidenzen = status._istManuell && status._istFreizugebenderBeleg;
				// Hat Evidenz
				status._evidenzAngelegt = this.AlphascheinPositionen != null && this.AlphascheinPositionen.Any(n => n.Status.EvidenzAngelegt);
				// Hat etwas zu erledigen
				status._nochEtwasZuErledigen = this.AlphascheinPositionen != null &&
				                               this.AlphascheinPositionen.Any(p => p.Status.NochEtwasZuErledigen);
				// Kann Bemerkung editieren
				status._canViewOrEditBemerkung = true;
                // Kann Evidenzen streichen
                status._canEditEvidenzenStreichen = status._istManuell && status._istFreizugebenderBeleg;
            }

			// A credit-note or correction invoice supplied as RechnungFull turns evidence editing
			// off, overriding whichever branch ran above.
			if (this.RechnungFull is TageslieferscheinVM { Typ: TageslieferscheinTyp.Gutschrift } 
			    or TageslieferscheinVM { Typ: TageslieferscheinTyp.Rechnungskorrektur })
			{
				status._canViewOrEditEvidenzen = false;
			}

			// Marks the status as belonging to a document entry, and the setter then stores the
			// updated status.
			status._istBeleg = true;
			this.Status = status;

			#endregion //Status

			//Freigabe

			#region Freigabe

			var freigabe = this.Freigabe;
			// Each approval field is written only when its source has a value; otherwise the value
			// already held by Freigabe is kept.
			if (this.FreigegebenDurch != null)
				freigabe._freigegebenDurch = this.FreigabeBenutzer;
			if (this.FreigegebenAm != null)
				freigabe._freigegebenAm = this.FreigegebenAm.Value.ToString("dd.MM.yyyy") ?? "";
			if (this.FreigegebenNummer != null)
				freigabe._freigegebenNummer = this.FreigegebenNummer.Value;
			this.Freigabe = freigabe;

			#endregion //Freigabe

			// Runs after Systembemerkung has been set, because the search text includes it.
			this.UpdateSuchtext();

			// These three are derived from Status or EigeneDokumente, have no setter of their own,
			// and are raised here by hand.
			RaisePropertyChanged(nameof(Status_HatDifferenz));
			RaisePropertyChanged(nameof(Status_NochEtwasZuErledigen));
			RaisePropertyChanged(nameof(EigeneDokumenteVorhanden));
		}

		/// <summary>
		/// Builds SuchtextPosition, this entry's own terms, and Suchtext, those terms plus
		/// SuchtextKopf, all lower-cased. It also pushes an aggregated header text into every
		/// position.
		/// </summary>
		private void UpdateSuchtext()
		{
			var sb = new StringBuilder();

			// Uses the daily-slip label when TageslieferscheinFull is set, else the invoice label
			// when RechnungFull is set, else the raw Belegnummer.
			sb.Append(TageslieferscheinFull != null ? BelegnummerTL : RechnungFull != null ? BelegnummerRechnung : Belegnummer);
			sb.Append(" ");
			sb.Append(this.FreigabeBemerkung);
			sb.Append(" ");
			sb.Append(this.Systembemerkung);
			sb.Append(" ");

			// A null Diff_Wert, possible for non-delivery-note types without matches, adds no
			// number at all.
			if (this.Diff_Wert != null)
			{
				sb.Append(this.Diff_Wert.Value.ToString("N2"));
				sb.Append(" ");

				// Amounts of 1000 and above are added a second time without group separators, so a
				// search typed without them still matches; for example 1234.5 yields 1,234.50
				// (separators from the current culture) and 1234.50.
				if (this.Diff_Wert.Value >= 1000m)
				{
					sb.Append(this.Diff_Wert.Value.ToString("0.00"));
					sb.Append(" ");
				}
			}

			if (this.Typ == AlphascheinTyp.Lieferschein)
			{
				sb.Append("LS");
			}

			if (this.AlphascheinPositionen != null)
			{
				// pre collect additional terms for positions to search in.
				// note: cause we cannot easily decide in InsertRemaining_regarding_ItemSource
				// not to do the insert, we need to remove duplicates within position search
				var positionSearchTerms = new List<string>();
				// Header terms are split on single spaces; consecutive spaces produce empty
				// strings, which are kept in the list.
				if (this.FreigabeBemerkung is {})
				{
					positionSearchTerms.AddRange(this.FreigabeBemerkung.Split(' ').ToList());
				}

				if (this.Systembemerkung is { })
				{
					positionSearchTerms.AddRange(this.Systembemerkung.Split(' ').ToList());
				}

				if (this.Diff_Wert is { })
				{
					positionSearchTerms.Add(this.Diff_Wert.Value.ToString("N2"));
					if (this.Diff_Wert.Value >= 1000m)
					{
						positionSearchTerms.Add(this.Diff_Wert.Value.ToString("0.00"));
					}
				}
				
				// Each position's own search text is appended to the header's position text.
				foreach (var apvm in this.AlphascheinPositionen)
				{
					sb.Append(apvm.SuchtextPosition);
					sb.Append(" ");
					// Iterates over a copy because terms are removed from the list inside the
					// loop. A term found in any position's combined remark or formatted Diff_Wert
					// is dropped, so it does not repeat in the header text given to the positions.
					foreach (var term in positionSearchTerms.ToList())
					{
						if (apvm.BemerkungBeide.ContainsIgnoreCase(term))
						{
							positionSearchTerms.Remove(term);
						}

						if (apvm.Diff_Wert is { })
						{
							if (apvm.Diff_Wert.Value.ToString("N2").ContainsIgnoreCase(term))
							{
								positionSearchTerms.Remove(term);
							}

							if (apvm.Diff_Wert.Value >= 1000m)
							{
								if (apvm.Diff_Wert.Value.ToString("0.00").ContainsIgnoreCase(term))
								{
									positionSearchTerms.Remove(term);
								}
							}
						}
					}
				}

				// Header text for the positions: Belegnummer, Auftragsnummer and the remaining
				// terms, each followed by a space.
				var sbKopf = new StringBuilder();
				sbKopf.Append(this.Belegnummer);
				sbKopf.Append(" ");
				sbKopf.Append(this.Auftragsnummer);
				sbKopf.Append(" ");
				foreach (var term in positionSearchTerms)
				{
					sbKopf.Append(term);
					sbKopf.Append(" ");
				}

				// Lower-cased once, and the same string is assigned to every position.
				var aggregatedSuchtextKopf = sbKopf.ToString().ToLower();

				foreach (var apvm in this.AlphascheinPositionen)
				{
					apvm.SuchtextKopf = aggregatedSuchtextKopf;
				}
			}

			// Surcharge entries are also searchable by their full tooltip label, which contains
			// the untruncated number.
			if (this.IstZuschlag)
				sb.Append(this.BelegnummerTLTooltip);

			// Captured before SuchtextKopf is appended, so SuchtextPosition holds only this
			// entry's own terms.
			this.SuchtextPosition = sb.ToString().ToLower();
			sb.Append(this.SuchtextKopf);
			sb.Append(" ");

			// SuchtextKopf is set from outside; its setter recomputes, so this text follows it.
			this.Suchtext = sb.ToString().ToLower();
		}

		private DataGridPositionList<IAlphascheinPositionVM, AlphascheinPositionVM> _positionen;

		/// <summary>
		/// Lazily builds the grid rows on the first read while AlphascheinPositionen is non-null,
		/// then keeps returning that same list. Each position is followed by its surcharges.
		/// </summary>
		public DataGridPositionList<IAlphascheinPositionVM, AlphascheinPositionVM> Positionen
		{
			get
			{
				if (this._positionen == null && this.AlphascheinPositionen != null)
				{
					var allPositionen = new List<IAlphascheinPositionVM>();
					foreach (var ap in this.AlphascheinPositionen)
					{
						allPositionen.Add(ap);
						if (ap.Zuschlaege != null)
						{
							// The first item of SplitBy holds the Rabatt and Skonto surcharges and
							// the second holds all others; the split on the next line separates
							// Rabatt from Skonto the same way.
							var aufsplitten =
								ap.Zuschlaege.SplitBy(z => z.TypZuschlag == ZuschlagTyp.Rabatt || z.TypZuschlag == ZuschlagTyp.Skonto);
							var zuschlaegeOrRestzuschlag = aufsplitten.Item2;
							var (matches, rest) = aufsplitten.Item1.SplitBy(z => z.TypZuschlag == ZuschlagTyp.Rabatt);
							var rabatte = matches;
							var skontos = rest;

							// All discounts collapse into one row: a copy of the first discount's
							// poco whose NettoWert is the sum of all of them. For example,
							// discounts 3 and 2 give 5.
							if (rabatte.Any())
							{
								var erster = rabatte.First();
								var aggregiert = new AlphascheinPositionZuschlagVM(erster.Poco.Copy());
								aggregiert.NettoWert = rabatte.Sum(s => s.NettoWert);
								// With cash discounts present the sum is capped by the smallest of
								// their values, for example min(5, 4) = 4. The Skonto rows
								// themselves are never added to the grid.
								if (skontos.Any())
									aggregiert.NettoWert = Math.Min(aggregiert.NettoWert, skontos.Min(m => m.NettoWert));
								zuschlaegeOrRestzuschlag.Add(aggregiert);
							}

							// Each surcharge row takes its position's header, edit flag, status,
							// sort key and search texts, so filtering and sorting keep it next to
							// its position.
							foreach (var zuschlag in zuschlaegeOrRestzuschlag)
							{
								zuschlag.Position.KopfFull = ap.KopfFull;
								zuschlag.EditedWhileFilterActive = ap.EditedWhileFilterActive;
								zuschlag.Status = ap.Status;
								zuschlag.PosNrSort = ap.PosNrSort;
								zuschlag.Suchtext = ap.Suchtext;
								zuschlag.SuchtextKopf = ap.SuchtextKopf;
								zuschlag.SuchtextPosition = ap.SuchtextPosition;

								allPositionen.Add(zuschlag);
							}
						}
					}

					this._positionen = new DataGridPositionList<IAlphascheinPositionVM, AlphascheinPositionVM>(allPositionen);
				}

				return this._positionen;
			}
		}

		/// <summary>
		/// Returns -1 when Belegnummer is null, empty, non-numeric or outside the long range;
		/// "00123" gives 123 and "A12" gives -1.
		/// </summary>
		public long BelegnummerInt
		{
			get
			{
				long val;
				if (long.TryParse(this.Belegnummer, out val))
					return val;
				return -1L;
			}
		}

		/// <summary>
		/// Invoices are multiplied by 10^10 so they sort after delivery notes with smaller numbers;
		/// invoice 123 becomes 1230000000000, and an unparsable invoice number becomes
		/// -10000000000.
		/// </summary>
		public long Belegnummer_Sort
		{
			get
			{
				if (this.Typ == AlphascheinTyp.Rechnung)
					return BelegnummerInt * 10000000000;
				return BelegnummerInt;
			}
		}

		/// <summary>
		/// Never null despite the nullable type, because missing values count as 0; Matches_Menge
		/// 10 and Menge 12 give -2.
		/// </summary>
		public decimal? Diff_Menge => Matches_Menge.GetValueOrDefault() - Menge.GetValueOrDefault();

		public decimal? Expected_Wert => Typ == AlphascheinTyp.Rechnung ? null : (decimal?)Wert;

		/// <summary>
		/// Amount difference Wert - Matches_Wert; Wert 100 and Matches_Wert 95 give 5.
		/// </summary>
		public decimal? Diff_Wert
		{
			get
			{
				// A cancelled daily slip, whether flagged as storno or carrying a cancellation
				// date, always yields 0, which also removes the difference from Status.
				if (this.TageslieferscheinFull is { IsStorno: true } or { StorniertAm: { } })
				{
					return 0m;
				}

				// For types other than delivery note, a missing match means "not yet compared" and
				// yields null.
				if (Typ != AlphascheinTyp.Lieferschein)
				{
					var wert = Wert;
					var matchesWert = Matches_Wert;
					if (matchesWert == null)
						return null;
					return wert - matchesWert.GetValueOrDefault();
				}
				else
				{
					// A delivery note treats a missing match as 0, so the whole Wert becomes the
					// difference.
					var wert = Wert;
					var matchesWert = Matches_Wert;
					return wert - matchesWert.GetValueOrDefault();
				}
			}
		}

		/// <summary>
		/// Approval is defined only by the presence of an approval date, whoever approved.
		/// </summary>
		public bool Freigegeben => this.FreigegebenAm.HasValue;

		/// <summary>
		/// Null when no approving user is set.
		/// </summary>
		public string FreigabeBenutzer => this.FreigegebenDurch?.LoginName;

		/// <summary>
		/// Returns a short code for the two listed agreement types and null for every other
		/// Auftragsart.
		/// </summary>
		public string Vereinbarung
		{
			get
			{
				switch (Auftragsart)
				{
					case AlphascheinAuftragsartEnum.FestpreisRahmenVertrag:
						return "FRAB";
					case AlphascheinAuftragsartEnum.Uebereinkommen:
						return "Ü";
				}

				return null;
			}
		}

		public bool EigeneDokumenteVorhanden => this.EigeneDokumente > 0;

		/// <summary>
		/// View-only pin state: not stored in the poco and does not trigger a recompute.
		/// </summary>
		private bool _isBelegPinned = false;

		public bool IsBelegPinned
		{
			get { return this._isBelegPinned; }
			set
			{
				if (SetProperty(ref _isBelegPinned, value))
				{
				}
			}
		}

		/// <summary>
		/// These attributes name the properties this value is derived from; the shared static
		/// handler uses them when it is built.
		/// </summary>
		[DataDependency(nameof(IsBelegPinned))]
		[DataDependency(nameof(EigeneDokumente))]
		public bool ShowDokumentStatusSymbol => this.IsBelegPinned || this.EigeneDokumenteVorhanden;

		/// <summary>
		/// Constant; no price comparison is made for this entry.
		/// </summary>
		public bool Matches_Billiger => false;

		/// <summary>
		/// False when ZuschlaegeTageslieferschein is null, because the lifted comparison with null
		/// is false.
		/// </summary>
		public bool Hat_Zuschlag => ZuschlaegeTageslieferschein > 0;

		public string BemerkungBeide => GetBemerkung();

		/// <summary>
		/// Invoices use Auftragsnummer and fall back to Belegnummer only when it is null; an empty
		/// Auftragsnummer yields just "WE ", whereas the tooltip below also falls back on an empty
		/// one.
		/// </summary>
		public string BelegnummerText
		{
			get
			{
				if (Typ == AlphascheinTyp.Rechnung)
					return "WE " + (Auftragsnummer ?? Belegnummer);
				return "LS " + Belegnummer;
			}
		}

		public string BelegnummerTooltipText
		{
			get
			{
				if (Typ == AlphascheinTyp.Rechnung)
				{
					if (string.IsNullOrEmpty(Auftragsnummer))
						return "WE " + Belegnummer;
					return "WE " + Auftragsnummer + " (" + Belegnummer + ")";
				}
				return Belegnummer;
			}
		}

		public string BelegnummerEvidenz
		{
			get
			{
				if (Typ == AlphascheinTyp.Rechnung)
				{
					if (string.IsNullOrEmpty(Auftragsnummer))
						return "WE " + Belegnummer;
					return "WE " + Auftragsnummer + " (" + Belegnummer + ")";
				}

				return "LS " + Belegnummer;
			}
		}

		/// <summary>
		/// Checked in order: value difference, booking-data difference, Blitzservice surcharge, any
		/// non-surcharge as "LS" plus the number, and finally other surcharge types with the bare
		/// Belegnummer.
		/// </summary>
		public string BelegnummerTL
		{
			get
			{
				if (this.IstDifferenz)
					return "Wertdifferenz am Sammellieferschein";
				if (this.IstDifferenzBuchungsdaten)
					return "Wertdifferenz in den Buchungsdaten!";

				if (this.IstZuschlag)
					switch (this.ZuschlagTyp)
					{
						case ZuschlagTyp.Blitzservice:
							// Only the last three characters of the number are shown. A shorter or
							// missing Belegnummer is shown as it is.
							return "Blitzservice LS ..." + (Belegnummer?.Length >= 3 ? Belegnummer.Substring(Belegnummer.Length - 3) : Belegnummer);
					}

				if (!this.IstZuschlag)
					return "LS " + Belegnummer;

				return Belegnummer;
			}
		}

		/// <summary>
		/// Same order as BelegnummerTL, but the Blitzservice label shows the full Belegnummer.
		/// </summary>
		public string BelegnummerTLTooltip
		{
			get
			{
				if (this.IstDifferenz)
					return "Wertdifferenz am Sammellieferschein";
				if (this.IstDifferenzBuchungsdaten)
					return "Wertdifferenz in den Buchungsdaten!";

				if (this.IstZuschlag)
					switch (this.ZuschlagTyp)
					{
						case ZuschlagTyp.Blitzservice:
							return "Blitzservice LS " + Belegnummer;
					}

				if (!this.IstZuschlag)
					return "LS " + Belegnummer;

				return Belegnummer;
			}
		}

		private string _systembemerkung;

		/// <summary>
		/// Written by UpdateCalcedFields_ManualPost; its setter only stores and notifies and does
		/// not recompute.
		/// </summary>
		public string Systembemerkung
		{
			get { return this._systembemerkung; }
			set
			{
				if (SetProperty(ref _systembemerkung, value))
				{
				}
			}
		}

		public bool Status_HatDifferenz => this.Status.HatDifferenz;

		public bool Status_NochEtwasZuErledigen => this.Status.NochEtwasZuErledigen;

		private string _suchtext;

		/// <summary>
		/// Combined search text, written by UpdateSuchtext.
		/// </summary>
		public string Suchtext
		{
			get { return this._suchtext; }
			set
			{
				if (SetProperty(ref _suchtext, value)) { }
			}
		}

		private string _suchtextPosition;

		public string SuchtextPosition
		{
			get { return this._suchtextPosition; }
			private set
			{
				if (SetProperty(ref _suchtextPosition, value)) { }
			}
		}

		private string _suchtextKopf;

		/// <summary>
		/// Unlike the other search texts, a change here triggers a full recompute, so Suchtext
		/// picks up the new header text.
		/// </summary>
		public string SuchtextKopf
		{
			get { return this._suchtextKopf; }
			set
			{
				if (SetProperty(ref _suchtextKopf, value))
				{
					this.UpdateCalcedFields();
				}
			}
		}

		/// <summary>
		/// Joins the system remark and the approval remark with " | " when both exist, otherwise
		/// returns whichever one exists; never null, because appending a null string leaves the
		/// empty string.
		/// </summary>
		private string GetBemerkung()
		{
			string bemerkung = string.Empty;
			if (!string.IsNullOrEmpty(this.Systembemerkung))
			{
				bemerkung += this.Systembemerkung;
				if (!string.IsNullOrEmpty(this.FreigabeBemerkung))
					bemerkung = bemerkung + " | " + this.FreigabeBemerkung;
			}
			else
				bemerkung += this.FreigabeBemerkung;
			return bemerkung;
		}

		/// <summary>
		/// Forwards changes of the underlying properties to the derived Freigegeben and
		/// FreigabeBenutzer, which have no setters of their own to raise them.
		/// </summary>
		private void AlphascheinVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "FreigegebenAm":
					this.RaisePropertyChanged(nameof(Freigegeben));
					break;
				case "FreigegebenDurch":
					this.RaisePropertyChanged(nameof(FreigabeBenutzer));
					break;
			}
		}


		/// <summary>
		/// Replaced as a whole by UpdateCalcedFields_ManualPost after its fields have been filled.
		/// </summary>
		public RechnungskontrolleCommon.BelegStatus Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}

		public RechnungskontrolleCommon.FreigabeStatus Freigabe
		{
			get { return _freigabe; }
			set { SetProperty(ref _freigabe, value); }
		}

		/// <summary>
		/// The recompute runs on every assignment, even when SetProperty finds the value unchanged.
		/// </summary>
		public TageslieferscheinVM TageslieferscheinFull
		{
			get => _tageslieferscheinFull;
			set
			{
				SetProperty(ref _tageslieferscheinFull, value);
				UpdateCalcedFields();
			}
		}

		public bool EditedWhileFilterActive
		{
			get { return _editedWhileFilterActive; }
			set { SetProperty(ref _editedWhileFilterActive, value); }
		}

		/// <summary>
		/// Surcharge entries are identified by the key of the single surcharge on their single
		/// position; Single throws unless there is exactly one of each on both sides. The runtime
		/// types must match exactly, so a subclass instance never compares equal.
		/// </summary>
		public bool IsEqualKey(IIdentifyVM other)
		{
			if (IstZuschlag)
			{
				if (other != null && other.GetType() == this.GetType())
				{
					var otherApVM = (other as AlphascheinVM);
					if (!otherApVM.IstZuschlag)
						return false;
					return this.AlphascheinPositionen.Single().Zuschlaege
						.Single().Poco.EqualsKey(
							otherApVM.AlphascheinPositionen.Single().Zuschlaege.Single().Poco);
				}
				return false;
			}
			// Non-surcharge entries compare by poco key; a surcharge on the other side is not
			// rejected by this branch.
			return other != null && other.GetType() == this.GetType() && ((AlphascheinVM)other).Poco.EqualsKey(this.Poco);
		}

		public bool RechnungPositionsMarker => true;

		#region zum Sichten: Dopplungen oben; Darunter wieder speziell

		/// <summary>
		/// Label used for the first search term when only RechnungFull is set.
		/// </summary>
		public string BelegnummerRechnung
		{
			get
			{
				if (this.IstDifferenz)
					return "Wertdifferenz auf der Rechnung";
				if (this.IstDifferenzBuchungsdaten)
					return "Wertdifferenz in den Buchungsdaten!";

				return "LS " + Belegnummer;
			}
		}

		/// <summary>
		/// Assigned without change notification, then a recompute runs so Status and the search
		/// text take the invoice into account.
		/// </summary>
		public IRechnungVM RechnungFull
		{
			get => _rechnungFull;
			set
			{
				_rechnungFull = value;
				UpdateCalcedFields();
			}
		}

		public IRechnungPositionPoco RechnungPositionPoco => Poco;

		public bool DidMatchRechnung => DidMatchTageslieferschein;

		/// <summary>
		/// Plain property: setting it does not recompute; it affects only the approval decision at
		/// the next recompute.
		/// </summary>
		public GutschriftVM GutschriftFull { get; set; }

		/// <summary>
		/// Header types and position types are disjoint; a type outside both sets is neither header
		/// nor position.
		/// </summary>
		public bool IsKopf
			=> this.Typ is AlphascheinTyp.Rechnung or AlphascheinTyp.Gutschrift or AlphascheinTyp.TageslicheinerAlphaschein;

		public bool IsKopf_Alphaschein => IsKopf;

		public bool IsPosition => this.Typ is AlphascheinTyp.Lieferschein or AlphascheinTyp.AlphaschPosition;

		/// <summary>
		/// Prefers the daily slip over the invoice when both are set; BelegKopf below follows the
		/// same order.
		/// </summary>
		public object RechnungKopf => TageslieferscheinFull ?? (object) RechnungFull;

		public bool IsPosition_Tageslieferschein => IsPosition && TageslieferscheinFull != null;

		public bool IsPosition_Rechnung => IsPosition && RechnungFull != null;

		public bool HasBelegnummer => this.Typ != AlphascheinTyp.Rechnung;

		public string BelegnummerMitTyp => "LS " + Belegnummer;

		public bool HatVorgaenger => IsPosition && DidMatchTageslieferschein;

		public bool IsKopf_Tageslieferschein => false;

		public bool IsPosition_Gutschrift => false;

		public bool IsKopf_Gutschrift => false;

		public bool IsPosition_Alphaschein => false;

		public bool IsKopf_Rechnung => false;

		public bool IsStornoPos  => TageslieferscheinFull?.IsStorno == true;

		public IFreigabeVM BelegKopf => ((IFreigabeVM) TageslieferscheinFull ?? RechnungFull);

		private RechnungskontrolleCommon.BelegStatus _status;
		private RechnungskontrolleCommon.FreigabeStatus _freigabe;
		private TageslieferscheinVM _tageslieferscheinFull;
		private bool _editedWhileFilterActive;
		private IRechnungVM _rechnungFull;

		/// <summary>
		/// Null input yields (false, false). Daily slip types are always manual. An invoice is
		/// manual only when its supplier's reco config is the default paper-invoice type, and a
		/// missing node or config means not manual.
		/// </summary>
		public static (bool istManuellAngelegteRechnung, bool istFreizugebenderBeleg) GetIstManuellUndIstFreizugebenderBeleg(AlphascheinVM ls)
		{
			if (ls == null) return (false, false);

			var result = (istManuellAngelegteRechnung: false, istFreizugebenderBeleg: false);

			if (ls.Typ == AlphascheinTyp.TageslicheinerAlphaschein)
			{
				result.istManuellAngelegteRechnung = true;
			}
			else if (ls.Typ == AlphascheinTyp.Rechnung)
			{
				result.istManuellAngelegteRechnung =
					ls.RekoLieferant?.RekoLieferantConfig?.RekoTyp == RechnungsKontrolleTyp.DefaultPapierrechnung;
			}
			else
				result.istManuellAngelegteRechnung = false;

			// The need for approval is decided by the first of these that is set:
			// TageslieferscheinFull (only for delivery note, invoice and final invoice types),
			// then GutschriftFull (always), then the entry's own Typ. For example, an invoice with
			// neither set must not be approved.
			if (ls.TageslieferscheinFull != null)
				result.istFreizugebenderBeleg = ls.TageslieferscheinFull.Typ == TageslieferscheinTyp.Lieferschein ||
				                                ls.TageslieferscheinFull.Typ == TageslieferscheinTyp.Rechnung ||
				                                ls.TageslieferscheinFull.Typ == TageslieferscheinTyp.Schlussrechnung;
			else if (ls.GutschriftFull != null)
				result.istFreizugebenderBeleg = true;
			else
			{
				switch (ls.Typ)
				{
					case AlphascheinTyp.Rechnung:
						result.istFreizugebenderBeleg = false;
						break;
					case AlphascheinTyp.TageslicheinerAlphaschein:
						result.istFreizugebenderBeleg = true;
						break;
					case AlphascheinTyp.Lieferschein:
						result.istFreizugebenderBeleg = true;
						break;
					case AlphascheinTyp.AlphaschPosition:
						result.istFreizugebenderBeleg = true;
						break;
					case AlphascheinTyp.Gutschrift:
						result.istFreizugebenderBeleg = true;
						break;
					// Reached only when neither full document is set and Typ is outside the five
					// handled values.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return result;
		}

		#endregion //zum Sichten: Dopplungen oben; Darunter wieder speziell

		/// <summary>
		/// Manual evidence positions request a named field layout; every other entry gets null.
		/// </summary>
		public string DataGridUseFieldLayout => this.IstManuelleEvidenzPosition ? "ManuelleEvidenzFieldLayout " : default;

		#endregion //Calculated fields
	}
}
