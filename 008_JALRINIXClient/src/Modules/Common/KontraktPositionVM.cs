/*
 * Wraps one contract position record as a bindable view model that keeps its fields in step with
 * the underlying Poco and derives display, sort and search values from it. Construction links the
 * position to its KontraktVM and, when the record names a Mischgruppe, to that group's VM, then
 * builds one KonditionStaffelVM per Staffel and listens for their SessionRabatt changes. Each
 * property setter writes through to the Poco, reruns UpdateCalcedFields and raises change
 * notifications, while UpdateCalcedFields_ManualPost rebuilds the hint texts and the search
 * string. Status is recomputed on construction and on Staffel SessionRabatt changes; the Filter
 * flags change only when UpdateFilter is called.
 */
using QUAVABEX.UI;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using QUAVABEX.Text;
using System.Collections.ObjectModel;

namespace JALRINIX.Client.Modules.Common
{
    public class KontraktPositionVM : BackedViewModel<KontraktPositionPoco>, IKontraktZeileVM
    {
        /// <summary>
        /// Nicht verwenden, nur für DesignTimeData
        /// </summary>
        public KontraktPositionVM() : this(new KontraktPositionPoco()) { }

        /// <summary>
        /// Get-only and initialised to the empty list, so a position never has child rows of its
        /// own.
        /// </summary>
        public ImmutableList<KontraktPositionVM> Positionen { get; } = ImmutableList<KontraktPositionVM>.Empty;

        public KontraktPositionVM(KontraktPositionPoco poco) : base(poco)
        {
            throw new InvalidOperationException("Dieser Konstruktor führt zu StackOverflow wenn das Datenmodell komplett ist.");
        }

        /// <summary>
        /// The Kontrakt VM must wrap the same key as Poco.ZuKontrakt, or construction throws.
        /// alternativenGruppe, when given, becomes part of the search text.
        /// </summary>
        public KontraktPositionVM(KontraktPositionPoco poco, KontraktVM kontraktVM, int? alternativenGruppe) : base(poco)
        {
            if (!Poco.ZuKontrakt.EqualsKey(kontraktVM.Poco))
                throw new Exception("Poco and VM for Kontrakt does not match.");
            // Assigned to the field directly, bypassing the setter, because Poco.ZuKontrakt
            // already matches by key and the setter would write it back and recalculate too early.
            _ZuKontrakt = kontraktVM;


            Dictionary<KonditionPoco, KonditionVM> mgKondPoco2Vm;

            if (Poco.TeilVonMg != null)
            {
                // Single throws if the contract has no Mischgruppe with this key or more than one,
                // so the contract's Mischgruppen must be loaded before its positions.
                _TeilVonMg = kontraktVM.Mischgruppen.Single(x => x.Poco.EqualsKey(Poco.TeilVonMg));
                // ImmutableList.Add returns a new list, so the group's list is replaced by a copy
                // that contains this position.
                TeilVonMg.PositionenSetOnlyVm(TeilVonMg.Positionen.Add(this));
                // Maps each Mischgruppe condition Poco, compared by key, to its VM.
                // Distinct().Single() throws unless every Staffel of the group that points at the
                // same condition key holds the very same KonditionVM instance.
                mgKondPoco2Vm = TeilVonMg
                    .Staffeln
                    .Select(s => s.ZuMGKondition)
                    .GroupBy(x => x.Poco, KonditionPoco.KeyEqComparer)
                    .ToDictionary(x => x.Key, x => x.Distinct().Single(), KonditionPoco.KeyEqComparer);
            }
            else
            {
                // Without a Mischgruppe the map is empty but uses the same key comparer.
                mgKondPoco2Vm = new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer);
            }

            // The collections stay null when the Poco has none; otherwise each linked record gets
            // its own wrapper VM.
            Vorgaenger = Poco.Vorgaenger != null ? new ObservableCollection<AktionenProduktVerknuepfungVM>(Poco.Vorgaenger.Select(x => new AktionenProduktVerknuepfungVM(x))) : null;
            Nachfolger = Poco.Nachfolger != null ? new ObservableCollection<AktionenProduktVerknuepfungVM>(Poco.Nachfolger.Select(x => new AktionenProduktVerknuepfungVM(x))) : null;

            if (alternativenGruppe != null)
            {
                // The group number is zero-padded to eight digits, e.g. 42 gives
                // "Alternative:00000042". It is set before UpdateCalcedFields so it is already
                // part of the first search text.
                AlternativenSuchtext = $"Alternative:{alternativenGruppe:00000000}";
            }

            // One dictionary instance is passed to every KonditionStaffelVM built here, so
            // whatever those constructors put into it is shared by all Staffeln of this position.
            Dictionary<KonditionPoco, KonditionVM> kpKondPoco2Vm = new Dictionary<KonditionPoco, KonditionVM>(KonditionPoco.KeyEqComparer);

            _Staffeln = Poco.Staffeln.Select(s => new KonditionStaffelVM(s, this, mgKondPoco2Vm, kpKondPoco2Vm)).ToImmutableList();

            foreach (var s in Staffeln)
            {
                // An empty or null property name means all properties changed, so that case is
                // treated like a SessionRabatt change. Nothing is raised while the Staffel's
                // SessionRabatt is null.
                s.PropertyChanged += (_, e) => {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(s.SessionRabatt))
                        if (s.SessionRabatt != null)
                        {
                            // Status is refreshed first so listeners reacting to the following
                            // notifications already see the new status.
                            UpdateStatus();
                            RaisePropertyChanged(nameof(SessionRabatt));
                            RaisePropertyChanged(nameof(SessionRabattStaffel));
                            RaisePropertyChanged(nameof(RabattGloballyCurrent));
                            RaisePropertyChanged(nameof(RabattGloballyCurrentSumPositionen));
                            RaisePropertyChanged(nameof(MengeBestellungCurrent));
                            RaisePropertyChanged(nameof(BestellWertCurrent));
                            RaisePropertyChanged(nameof(BereitsAusbezahltAnzeige));
                        }
                };
            }

            // Derived texts are computed once the Staffeln, links and AlternativenSuchtext are in
            // place; UpdateStatus then reads SessionRabatt from the Poco.
            UpdateCalcedFields();
            UpdateStatus();
        }

        /// <summary>
        /// Setter pattern used by most properties below: it does nothing when the value is
        /// unchanged, otherwise it writes to the Poco, recalculates derived fields and raises the
        /// notification last, so listeners see the recalculated values.
        /// </summary>
        public int Id { get => Poco.Id; set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Id)); } } }
        KontraktVM _ZuKontrakt;
        /// <summary>
        /// Setting it writes the Kontrakt's Poco, or null, back into this position's Poco before
        /// recalculating.
        /// </summary>
        public KontraktVM ZuKontrakt { get => _ZuKontrakt; private set => SetProperty(ref _ZuKontrakt, value, () => { Poco.ZuKontrakt = _ZuKontrakt?.Poco; UpdateCalcedFields(); }); }
        public int PZN { get => Poco.PZN; set { if (!Poco.PZN.Equals(value)) { Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(PZN)); } } }
        MischgruppeVM _TeilVonMg;
        public MischgruppeVM TeilVonMg { get => _TeilVonMg; private set => SetProperty(ref _TeilVonMg, value, () => { Poco.TeilVonMg = _TeilVonMg?.Poco; UpdateCalcedFields(); }); }
        public DateTime GueltigVon { get => Poco.GueltigVon; set { if (!Poco.GueltigVon.Equals(value)) { Poco.GueltigVon = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(GueltigVon)); } } }
        public DateTime? GueltigBis { get => Poco.GueltigBis; set { if (!Poco.GueltigBis.Equals(value)) { Poco.GueltigBis = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(GueltigBis)); } } }


        ImmutableList<KonditionStaffelVM> _Staffeln;
        public int Mindestmenge { get => Poco.Mindestmenge; set { if (!Poco.Mindestmenge.Equals(value)) { Poco.Mindestmenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Mindestmenge)); } } }
        public int? Maximalmenge { get => Poco.Maximalmenge; set { if (!Poco.Maximalmenge.Equals(value)) { Poco.Maximalmenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Maximalmenge)); } } }
        /// <summary>
        /// string.Equals accepts null on either side, so assigning null over null counts as
        /// unchanged.
        /// </summary>
        public string Text { get => Poco.Text; set { if (!string.Equals(Poco.Text, value)) { Poco.Text = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Text)); } } }
        public string Bezeichnung { get => Poco.Bezeichnung; set { if (!string.Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Bezeichnung)); } } }
        public string Hersteller { get => Poco.Hersteller; set { if (!string.Equals(Poco.Hersteller, value)) { Poco.Hersteller = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Hersteller)); } } }

        public bool AblaufKennzeichen
        {
            get => Poco.AblaufKennzeichen; set
            {
                if (!Poco.AblaufKennzeichen.Equals(value))
                {
                    Poco.AblaufKennzeichen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(AblaufKennzeichen));
                    // The Ja/Nein text depends on the flag, so its notification is raised too.
                    RaisePropertyChanged(nameof(AblaufKennzeichen_EnumText));
                }
            }
        }
        public string AblaufKennzeichen_EnumText => AblaufKennzeichen ? "Ja" : "Nein";

        public SuchtgiftKennzeichenEnum SuchtgiftKennzeichen
        {
            get => Poco.SuchtgiftKennzeichen; set { if (!Poco.SuchtgiftKennzeichen.Equals(value)) { Poco.SuchtgiftKennzeichen = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(SuchtgiftKennzeichen)); } }
        }
        public ArtikelLagerhinweisEnum? Lagerhinweis { get => Poco.Lagerhinweis; set { if (!Poco.Lagerhinweis.Equals(value)) { Poco.Lagerhinweis = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Lagerhinweis)); } } }
        public ArtikelKodexEnum? Kodex { get => Poco.Kodex; set { if (!Poco.Kodex.Equals(value)) { Poco.Kodex = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Kodex)); } } }
        public ArtikelKodexEnum? KodexFolgemonat { get => Poco.KodexFolgemonat; set { if (!Poco.KodexFolgemonat.Equals(value)) { Poco.KodexFolgemonat = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(KodexFolgemonat)); } } }
        public decimal AEP { get => Poco.AEP; set { if (!Poco.AEP.Equals(value)) { Poco.AEP = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(AEP)); } } }
        public decimal? AEPFolgemonat { get => Poco.AEPFolgemonat; set { if (!Poco.AEPFolgemonat.Equals(value)) { Poco.AEPFolgemonat = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(AEPFolgemonat)); } } }
        public decimal? Ekf { get => Poco.Ekf; set { if (!Poco.Ekf.Equals(value)) { Poco.Ekf = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Ekf)); } } }
        public ImmutableList<KonditionStaffelVM> Staffeln { get => _Staffeln; }

        /// <summary>
        /// Replaces the Staffel VMs and rebuilds Poco.Staffeln from their Pocos, keeping both sides
        /// in step.
        /// </summary>
        public void StaffelnSetUpdatePoco(ImmutableList<KonditionStaffelVM> value)
        {
            SetProperty(ref _Staffeln, value, () => {
                Poco.Staffeln = _Staffeln.Select(x => x.Poco).ToImmutableList();
                UpdateCalcedFields();
            }, nameof(Staffeln));
        }

        /// <summary>
        /// Replaces only the VM list; Poco.Staffeln keeps its previous content.
        /// </summary>
        public void StaffelnSetOnlyVm(ImmutableList<KonditionStaffelVM> value) => SetProperty(ref _Staffeln, value, () => UpdateCalcedFields(), nameof(Staffeln));


        UserVM _FreigegebenDurch;
        /// <summary>
        /// Setting it writes the user's Poco, or null, into this position's Poco.
        /// </summary>
        public UserVM FreigegebenDurch { get => _FreigegebenDurch; private set => SetProperty(ref _FreigegebenDurch, value, () => { Poco.FreigegebenDurch = _FreigegebenDurch?.Poco; UpdateCalcedFields(); }); }
        public int EinkaufMenge { get => Poco.EinkaufMenge; set { if (!Poco.EinkaufMenge.Equals(value)) { Poco.EinkaufMenge = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufMenge)); } } }
        public decimal EinkaufWert { get => Poco.EinkaufWert; set { if (!Poco.EinkaufWert.Equals(value)) { Poco.EinkaufWert = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufWert)); } } }
        public decimal EinkaufRabatt { get => Poco.EinkaufRabatt; set { if (!Poco.EinkaufRabatt.Equals(value)) { Poco.EinkaufRabatt = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufRabatt)); } } }
        public int Lagerstand { get => Poco.Lagerstand; set { if (!Poco.Lagerstand.Equals(value)) { Poco.Lagerstand = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(Lagerstand)); } } }
        public int EinkaufMengeUeberweiser { get => Poco.EinkaufMengeUeberweiser; set { if (!Poco.EinkaufMengeUeberweiser.Equals(value)) { Poco.EinkaufMengeUeberweiser = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufMengeUeberweiser)); } } }
        public decimal EinkaufWertUeberweiser { get => Poco.EinkaufWertUeberweiser; set { if (!Poco.EinkaufWertUeberweiser.Equals(value)) { Poco.EinkaufWertUeberweiser = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufWertUeberweiser)); } } }
        public int EinkaufMengeOhneUeberweiser { get => Poco.EinkaufMengeOhneUeberweiser; set { if (!Poco.EinkaufMengeOhneUeberweiser.Equals(value)) { Poco.EinkaufMengeOhneUeberweiser = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufMengeOhneUeberweiser)); } } }
        public decimal EinkaufWertOhneUeberweiser { get => Poco.EinkaufWertOhneUeberweiser; set { if (!Poco.EinkaufWertOhneUeberweiser.Equals(value)) { Poco.EinkaufWertOhneUeberweiser = value; UpdateCalcedFields(); RaisePropertyChanged(nameof(EinkaufWertOhneUeberweiser)); } } }
        AktionenSessionVM _ZuAktionenSession;
        public AktionenSessionVM ZuAktionenSession { get => _ZuAktionenSession; private set => SetProperty(ref _ZuAktionenSession, value, () => { Poco.ZuAktionenSession = _ZuAktionenSession?.Poco; UpdateCalcedFields(); }); }
        public bool LagerKennzeichen
        {
            get => Poco.LagerKennzeichen; set
            {
                if (!Poco.LagerKennzeichen.Equals(value))
                {
                    Poco.LagerKennzeichen = value;
                    UpdateCalcedFields();
                    RaisePropertyChanged(nameof(LagerKennzeichen));
                    RaisePropertyChanged(nameof(LagerKennzeichen_EnumText));
                }
            }
        }
        public string LagerKennzeichen_EnumText => LagerKennzeichen ? "Ja" : "Nein";

        ObservableCollection<AktionenProduktVerknuepfungVM> _Vorgaenger;
        ObservableCollection<AktionenProduktVerknuepfungVM> _Nachfolger;
        public ObservableCollection<AktionenProduktVerknuepfungVM> Vorgaenger
        {
            get => _Vorgaenger; private set
            {
                var oldObservable = _Vorgaenger;
                // On a change, the handler detaches from the previous collection, attaches to the
                // new one and runs once right away, so the Poco list mirrors the new collection
                // immediately.
                SetProperty(ref _Vorgaenger, value, () =>
                {
                    void handler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
                    {
                        // The Poco list is cleared and refilled from the VMs on every collection
                        // change, so inserts, removals and moves are all reflected in order.
                        Poco.Vorgaenger.Clear();
                        Poco.Vorgaenger.AddRange(_Vorgaenger.Select(x => x.Poco));
                        UpdateCalcedFields();
                    }
                    if (oldObservable != null) oldObservable.CollectionChanged -= handler;
                    _Vorgaenger.CollectionChanged += handler;
                    handler(null, null);
                }, nameof(Vorgaenger));
            }
        }
        public ObservableCollection<AktionenProduktVerknuepfungVM> Nachfolger
        {
            get => _Nachfolger; private set
            {
                var oldObservable = _Nachfolger;
                SetProperty(ref _Nachfolger, value, () =>
                {
                    void handler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
                    {
                        Poco.Nachfolger.Clear();
                        Poco.Nachfolger.AddRange(_Nachfolger.Select(x => x.Poco));
                        UpdateCalcedFields();
                    }
                    if (oldObservable != null) oldObservable.CollectionChanged -= handler;
                    _Nachfolger.CollectionChanged += handler;
                    handler(null, null);
                }, nameof(Nachfolger));
            }
        }

        /// <summary>
        /// Override of the BackedViewModel hook that rebuilds the display texts and the search
        /// string after the base step.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();
            if (ZuKontrakt is object)
            {
                // Without a Kontrakt or a Kontrakt name, AktionArtikel becomes an empty string
                // rather than null.
                if (ZuKontrakt.Bezeichnung is object)
                    AktionArtikel = ZuKontrakt.Bezeichnung;
                else
                    AktionArtikel = "";
            }
            else
                AktionArtikel = "";
            // Without a Suchtgift flag, e.g. Lagerungstemperatur2 with AblaufKennzeichen set gives
            // "kühl, Ablauf < 2 J"; with no Lagerhinweis it gives just "Ablauf < 2 J". Null
            // interpolation holes render as nothing.
            if (SuchtgiftKennzeichen == SuchtgiftKennzeichenEnum.None)
                SGmitLagerhinweis = $"{LagerhinweiseTexte(Lagerhinweis)}{(AblaufKennzeichen ? $"{(Lagerhinweis.HasValue ? ", " : null)}Ablauf < 2 J" : null)}";
            else
                SGmitLagerhinweis = $"{SuchtgiftKennzeichen}{(Lagerhinweis.HasValue ? $", {LagerhinweiseTexte(Lagerhinweis)}" : null)}{(AblaufKennzeichen ? $", Ablauf < 2 J" : null)}";

            if (LagerKennzeichen)
            {
                // The separator is added only when there is already text, so a bare storage
                // article reads "Lagerartikel".
                if (SGmitLagerhinweis.IsNullOrOnlySpaces()) SGmitLagerhinweis = "Lagerartikel"; else SGmitLagerhinweis += ", Lagerartikel";
            }

            // Missing values show as "n/a". The enum names and the decimal are rendered with
            // ToString, the decimal in the current culture.
            KodexText = (Kodex == null ? "n/a" : Kodex.ToString());
            KodexFolgemonatText = (KodexFolgemonat == null ? "n/a" : KodexFolgemonat.ToString());
            AEPFolgemonatText = (AEPFolgemonat == null ? "n/a" : AEPFolgemonat.ToString());


            // The HashSet drops repeated terms between the position and its Mischgruppe; its order
            // is not guaranteed, so Suchtext word order can vary.
            var set = new HashSet<string>(GetSuchtextPositionenList());
            if (TeilVonMg != null)
                set.UnionWith(TeilVonMg.GetSuchtextMischgruppeList());

            Suchtext = string.Join(" ", set);
        }

        /// <summary>
        /// Collects this position's search terms, drops those that Helper.IsNullOrEmpty rejects and
        /// lowercases the rest.
        /// </summary>
        public IEnumerable<string> GetSuchtextPositionenList()
        {
            var list = new List<string>()
            {
                BezeichnungArtikel,
                AktionArtikel,
                SuchtgiftKennzeichen == SuchtgiftKennzeichenEnum.SG ? "Suchtgift" : "",
                Hersteller,
                SGmitLagerhinweis,
                PZN.ToString(),
                (ZuKontrakt?.Poco?.BerechnungTyp ?? KontraktBerechnungTyp.Abrechnung) == KontraktBerechnungTyp.Sofortrabatt ? "Sofortrabatt" : "",
                AlternativenSuchtext
            };
            return list.Where(w => !QUAVABEX.UI.Helper.IsNullOrEmpty(w)).Select(s => s?.ToLower());
        }

        /// <summary>
        /// Value type holding the release state. IstFreigegeben is derived from FreigegebenDurch
        /// being set, not stored.
        /// </summary>
        public struct AktionenStatus
        {
            public bool HatWarnung { get; set; }
            public bool IstFreigegeben { get => FreigegebenDurch != null; }
            public UserPoco FreigegebenDurch { get; set; }
            /// <summary>
            /// Warning plus release gives "Mit Warnung freigegeben", release alone "Freigegeben",
            /// anything else "Offen".
            /// </summary>
            public override string ToString()
            {
                if (HatWarnung && IstFreigegeben)
                    return "Mit Warnung freigegeben";
                if (IstFreigegeben)
                    return "Freigegeben";
                return "Offen";
            }
        }

        AktionenStatus _status;
        public AktionenStatus Status { get => _status; set => SetProperty(ref _status, value, nameof(Status)); }

        /// <summary>
        /// Builds the status from the Poco's SessionRabatt. HatWarnung requires a release as well,
        /// so an unreleased position with a warning still shows "Offen".
        /// </summary>
        private void UpdateStatus()
        {
            var s = new AktionenStatus();
            var sr = SessionRabatt;
            s.FreigegebenDurch = sr.FreigegebenDurch;
            s.HatWarnung = sr.Warning != AktionWarning.None && s.IstFreigegeben;
            Status = s;
        }

        /// <summary>
        /// Only the three listed temperature values have texts; null or any other value returns an
        /// empty string.
        /// </summary>
        public string LagerhinweiseTexte(ArtikelLagerhinweisEnum? artikelLagerhinweis)
        {
            if (artikelLagerhinweis != null)
            {
                switch (artikelLagerhinweis)
                {
                    case ArtikelLagerhinweisEnum.Lagerungstemperatur2:
                        return "kühl";

                    case ArtikelLagerhinweisEnum.Lagerungstemperatur3:
                        return "tiefkühlen";

                    case ArtikelLagerhinweisEnum.Lagerungstemperatur1:
                        return "kalt";
                }
            }
            return "";
        }

        /// <summary>
        /// False when Nachfolger is null or empty. It raises no notification of its own.
        /// </summary>
        public bool HatNachfolger { get => Nachfolger?.Any() == true; }


        /// <summary>
        /// Positions inside a Mischgruppe get a leading ", ", which is also how the name enters the
        /// search terms.
        /// </summary>
        public string BezeichnungArtikel
        {
            get
            {
                if (TeilVonMg != null)
                    return $", {Bezeichnung}";
                else
                    return Bezeichnung;
            }
        }
        public string BezeichnungMischgruppe
        {
            get
            {
                if (TeilVonMg == null)
                    return "";
                else
                    return TeilVonMg.BezeichnungMischgruppe;
            }
        }

        public string BezeichnungTooltipText => $"{Bezeichnung} (PZN: {PZN})";
        public string MischgruppeText => TeilVonMg == null ? null : "Mischgruppe";
        public string MischgruppeSortText => TeilVonMg == null ? "Artikel" : "Mischgruppe";

        /// <summary>
        /// Contracts with the Einschreibung period sort by EinschreiberBis. Others use GueltigBis,
        /// except that an UngerechnetesJahr contract takes NaechsteEndabrechnung when it comes
        /// earlier. A missing end maps to DateTime.MaxValue, so such rows sort last in ascending
        /// order. ZuKontrakt must be set.
        /// </summary>
        public DateTime SortAktionsende
        {
            get
            {
                if (IsAbrufer)
                    return CurrentKondition.EinschreiberBis ?? DateTime.MaxValue;
                if (ZuKontrakt.Periode == KontraktPeriodeEnum.UngerechnetesJahr && ZuKontrakt.NaechsteEndabrechnung < (CurrentKondition.GueltigBis ?? DateTime.MaxValue))
                    return ZuKontrakt.NaechsteEndabrechnung;
                return CurrentKondition.GueltigBis ?? DateTime.MaxValue;
            }
        }


        string _suchtext;
        public string Suchtext { get => _suchtext; set => SetProperty(ref _suchtext, value); }

        /// <summary>
        /// Copies the current Status and SessionRabatt into plain flags that raise no
        /// notifications; they stay as they are until this is called again.
        /// </summary>
        public void UpdateFilter()
        {
            FilterIstFreigegeben = Status.IstFreigegeben;
            FilterIstNichtFreigegeben = !Status.IstFreigegeben;
            FilterHatWarnung = Status.HatWarnung;
            FilterMindestmengeUnterschritten = SessionRabatt.MindestmengeUnterschritten;
        }

        public bool FilterIstFreigegeben { get; private set; }
        public bool FilterIstNichtFreigegeben { get; private set; }
        public bool FilterHatWarnung { get; private set; }
        public bool FilterMindestmengeUnterschritten { get; private set; }

        string _aktionArtikel;
        public string AktionArtikel { get => _aktionArtikel; set => SetProperty(ref _aktionArtikel, value); }

        public bool GueltigBisWiderruf => Poco.GueltigBisWiderruf;
        public int MengeBestellungCurrent => Poco.SessionRabatt.MengeBestellung;
        /// <summary>
        /// Ordered quantity times AEP, e.g. 12 × 3.50 gives 42.00.
        /// </summary>
        public decimal BestellWertCurrent => MengeBestellungCurrent * AEP;
        public decimal RabattGloballyCurrent => Poco.SessionRabatt.RabattGlobally;
        /// <summary>
        /// Same value as RabattGloballyCurrent, since a single position has no child rows to add
        /// up.
        /// </summary>
        public decimal RabattGloballyCurrentSumPositionen => RabattGloballyCurrent;
        public bool IsKontraktPosition => true;
        /// <summary>
        /// ZuKontrakt must be set, as it is dereferenced without a null check.
        /// </summary>
        public bool IsAbrufer => ZuKontrakt.Periode == KontraktPeriodeEnum.Einschreibung;

        /// <summary>
        /// Plain auto-property: changing it raises nothing and leaves Suchtext unchanged until
        /// fields are recalculated.
        /// </summary>
        public string AlternativenSuchtext { get; set; }

        string _sGmitLagerhinweis;
        public string SGmitLagerhinweis { get => _sGmitLagerhinweis; set => SetProperty(ref _sGmitLagerhinweis, value); }

        string _aEPFolgemonatText;
        public string AEPFolgemonatText { get => _aEPFolgemonatText; set => SetProperty(ref _aEPFolgemonatText, value); }

        string _kodexText;
        public string KodexText { get => _kodexText; set => SetProperty(ref _kodexText, value); }

        string _kodexFolgemonatText;
        public string KodexFolgemonatText { get => _kodexFolgemonatText; set => SetProperty(ref _kodexFolgemonatText, value); }
        public RabattGeplant SessionRabatt => Poco.SessionRabatt;
        public KonditionStaffelPoco SessionRabattStaffel => Poco.SessionRabattStaffel;
        public KonditionPoco CurrentKondition => Poco.CurrentKondition;

        public string BereitsAusbezahltAnzeige
        {
            get
            {
                // The sum of both amounts is negated, e.g. -30 and -5 give 35, shown with the N
                // format, which has two decimals in the current culture. A zero sum shows nothing.
                var wert = (SessionRabatt.RabattBereitsAusbezahlt + SessionRabatt.RabattFillupAbzug) * (-1);
                if (wert != 0m)
                {
                    return $" € {wert:N} werden oder wurden bereits mit einer anderen Aktion ausbezahlt.";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool EditedWhileFilterActive { get; set; }

        /// <summary>
        /// Matches only the exact same runtime type, not subclasses, and then compares the Poco
        /// keys; null never matches.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            return other != null && other.GetType() == GetType() && other is KontraktPositionVM oVm && oVm.Poco.EqualsKey(Poco);
        }
    }
}
