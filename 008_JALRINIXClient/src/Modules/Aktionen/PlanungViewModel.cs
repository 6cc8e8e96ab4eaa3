/*
 * Backs a planning view for one contract row: it shows stock, ordered, in-transit and
 * open-delivery quantities with tooltips, the stock reach before and after the current order
 * quantity, and the extra global discount that orders on this row add. Loading reads the tab name
 * and subscribes to the region context and the session's RabattUpdated event; unloading removes
 * both subscriptions. Assigning KontraktZeile, from load or from a region-context change, moves
 * the row subscriptions and reruns CalculateRabatt and then FillInfoFields or ClearInfoFields.
 * FillInfoFields builds and caches a PZNInfoEntry, so a later discount update can recompute only
 * the new stock reach.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using QUAVABEX.Collections;
using QUAVABEX.Text;
using QUAVABEX.UI.Base.ViewModels;
using JALRINIX.Client.Controls;
using JALRINIX.Client.Modules.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Client.Modules.Aktionen
{
    public class PlanungViewModel : WindowViewModel<AktionenNotification, AktionContext>
    {
        private readonly ILogger _logger;
        private readonly IAktionenService _aktionenService;
        private readonly IEinstellungenAktionenService _einstellungenAktionenService;

        /// <summary>
        /// Shown as the stock tooltip for a stock article, and also written into a tooltip's
        /// additional text by GetBestellInfoTooltip when a marked alternative is a stock article.
        /// </summary>
        private const string LAGERSTAND_TOOLTIP_TEXT_LAGERARTIKEL = "* = Lagerartikel";
        private const string LAGERSTAND_TOOLTIP_TEXT_KEIN_LAGERARTIKEL = "Kein Lagerartikel";

        private string _tabName;
        private string _bestellMengeLabel;

        private decimal? _rabattZusaetzlichFaktorArtikel;
        private decimal? _rabattZusaetzlichWertGesamt;
        private decimal? _rabattZusaetzlichWertArtikel;
        private decimal? _rabattZusaetzlichWertMischgruppe;
        private bool _rabattZusaetzlichWarnung;

        private int _mengeBestellt;
        private int _mengeUnterwegs;
        private int _mengeOffeneLieferung;
        private int _mengeUnguenstig;

        private bool _bestelltUnguenstigVorhanden;
        private bool _offeneLieferungUnguenstigVorhanden;
        private bool _unguenstigVorhanden;
        private bool _offeneLieferungenVorhanden;

        private int _lagerstand;

        private BestellInfoTooltipContent _lagerstandBestellInfo;
        private BestellInfoTooltipContent _bestelltBestellInfo;
        private BestellInfoTooltipContent _unterwegsBestellInfo;
        private BestellInfoTooltipContent _offeneLieferungBestellInfo;
        private BestellInfoTooltipContent _unguenstigBestellInfo;

        /// <summary>
        /// Built by FillInfoFields from the combined stock plus pending quantities.
        /// SessionViewModelOnRabattUpdated reuses it to recompute LagerreichweiteNeu without
        /// rebuilding it. It stays null until a position row has been filled.
        /// </summary>
        private AktionenService.PZNInfoEntry _pznInfoEntry;
        private decimal _lagerreichweiteAktuell;
        private decimal _lagerreichweiteNeu;

        /// <summary>
        /// Row that the row handlers are currently attached to, so that KontraktZeileChanged can
        /// detach them from it when the row is replaced.
        /// </summary>
        private IKontraktZeileVM _kontraktZeileOld;
        private IKontraktZeileVM _kontraktZeile;

        public PlanungViewModel(
            ILogger logger,
            IAktionenService aktionenService,
            IEinstellungenAktionenService einstellungenAktionenService)
        {
            _logger = logger;
            _aktionenService = aktionenService;
            _einstellungenAktionenService = einstellungenAktionenService;
            // Reacting to our own KontraktZeile notifications keeps the rewiring in one place,
            // whichever path assigns the row.
            PropertyChanged += PlanungViewModel_PropertyChanged;
        }


        protected override void OnLoadContent(bool initialLoad)
        {
            base.OnLoadContent(initialLoad);

            // The tab's Bezeichnung selects the quantity label. A name other than the three below
            // leaves BestellMengeLabel at its previous value.
            TabName = this.RegionContext.RegionContext.Bezeichnung;

            switch (TabName)
            {
                case "Auftragsrabatte":
                    BestellMengeLabel = "Bestellen";
                    break;
                case "Sammelrabatte":
                    BestellMengeLabel = "Zusätzlich bestellen";
                    break;
                case "Abrufer":
                    BestellMengeLabel = "Abrufen";
                    break;
            }

            // Subscribing before KontraktZeile is assigned means later row and alternatives
            // changes are also seen. Both subscriptions are removed again in OnUnloadContent.
            this.RegionContext.PropertyChanged += OnRegionContextOnPropertyChanged;

            this.RegionContext.RegionContext.SessionViewModel.RabattUpdated += SessionViewModelOnRabattUpdated;

            // Assigning the row raises KontraktZeile's change, which runs KontraktZeileChanged and
            // fills the fields for the initial row.
            this.KontraktZeile = this.RegionContext.CurrentKontraktZeile;
        }

        protected override void OnUnloadContent()
        {
            base.OnUnloadContent();

            this.RegionContext.PropertyChanged -= OnRegionContextOnPropertyChanged;

            this.RegionContext.RegionContext.SessionViewModel.RabattUpdated -= SessionViewModelOnRabattUpdated;
        }


        /// <summary>
        /// Follows the region context: a new current row replaces KontraktZeile, and a changed
        /// alternatives list refills the info fields, but only for a position row, because
        /// Mischgruppe rows have no stock data here.
        /// </summary>
        private void OnRegionContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(RegionContext.CurrentKontraktZeile):
                    KontraktZeile = this.RegionContext.CurrentKontraktZeile;
                    break;
                case nameof(RegionContext.AlternativenList):
                    if (KontraktZeile is KontraktPositionVM kontraktPosition)
                    {
                        FillInfoFields(kontraktPosition);
                    }
                    break;
            }
        }

        /// <summary>
        /// A session discount update changes discounts and may change the order quantity, so the
        /// discount figures are recomputed in full. The stock reach is recomputed from the cached
        /// _pznInfoEntry only, and LagerreichweiteAktuell is left as it is.
        /// </summary>
        private void SessionViewModelOnRabattUpdated()
        {
            CalculateRabatt();

            if (KontraktZeile is KontraktPositionVM && _pznInfoEntry != null)
            {
                // When RegionContext is null the quantity falls back to 0, so the new reach is
                // computed as if nothing were ordered.
                LagerreichweiteNeu = Math.Round(
                    _pznInfoEntry.GetLagerreichweite(RegionContext?.BestellViewModel.Menge ?? 0, false).Lagerreichweite, 2);
            }
        }


        public string TabName
        {
            get => _tabName;
            set => SetProperty(ref _tabName, value);
        }

        public string BestellMengeLabel
        {
            get => _bestellMengeLabel;
            set => SetProperty(ref _bestellMengeLabel, value);
        }

        public decimal? RabattZusaetzlichFaktorArtikel
        {
            get => _rabattZusaetzlichFaktorArtikel;
            set => SetProperty(ref _rabattZusaetzlichFaktorArtikel, value);
        }

        public decimal? RabattZusaetzlichWertGesamt
        {
            get => _rabattZusaetzlichWertGesamt;
            set => SetProperty(ref _rabattZusaetzlichWertGesamt, value);
        }

        public decimal? RabattZusaetzlichWertArtikel
        {
            get => _rabattZusaetzlichWertArtikel;
            set => SetProperty(ref _rabattZusaetzlichWertArtikel, value);
        }

        public decimal? RabattZusaetzlichWertMischgruppe
        {
            get => _rabattZusaetzlichWertMischgruppe;
            set => SetProperty(ref _rabattZusaetzlichWertMischgruppe, value);
        }

        public bool RabattZusaetzlichWarnung
        {
            get => _rabattZusaetzlichWarnung;
            set => SetProperty(ref _rabattZusaetzlichWarnung, value);
        }


        public int MengeBestellt
        {
            get => _mengeBestellt;
            set => SetProperty(ref _mengeBestellt, value);
        }

        public int MengeUnterwegs
        {
            get => _mengeUnterwegs;
            set => SetProperty(ref _mengeUnterwegs, value);
        }

        public int MengeOffeneLieferung
        {
            get => _mengeOffeneLieferung;
            set => SetProperty(ref _mengeOffeneLieferung, value);
        }

        public int MengeUnguenstig
        {
            get => _mengeUnguenstig;
            set => SetProperty(ref _mengeUnguenstig, value);
        }

        public bool BestelltUnguenstigVorhanden
        {
            get => _bestelltUnguenstigVorhanden;
            set => SetProperty(ref _bestelltUnguenstigVorhanden, value);
        }

        public bool OffeneLieferungUnguenstigVorhanden
        {
            get => _offeneLieferungUnguenstigVorhanden;
            set => SetProperty(ref _offeneLieferungUnguenstigVorhanden, value);
        }

        public bool UnguenstigVorhanden
        {
            get => _unguenstigVorhanden;
            set => SetProperty(ref _unguenstigVorhanden, value);
        }

        public bool OffeneLieferungenVorhanden
        {
            get => _offeneLieferungenVorhanden;
            set => SetProperty(ref _offeneLieferungenVorhanden, value);
        }

        public int Lagerstand
        {
            get => _lagerstand;
            set => SetProperty(ref _lagerstand, value);
        }

        public BestellInfoTooltipContent LagerstandBestellInfo
        {
            get => _lagerstandBestellInfo;
            set => SetProperty(ref _lagerstandBestellInfo, value);
        }

        public BestellInfoTooltipContent BestelltBestellInfo
        {
            get => _bestelltBestellInfo;
            set => SetProperty(ref _bestelltBestellInfo, value);
        }

        public BestellInfoTooltipContent UnterwegsBestellInfo
        {
            get => _unterwegsBestellInfo;
            set => SetProperty(ref _unterwegsBestellInfo, value);
        }

        public BestellInfoTooltipContent OffeneLieferungBestellInfo
        {
            get => _offeneLieferungBestellInfo;
            set => SetProperty(ref _offeneLieferungBestellInfo, value);
        }

        public BestellInfoTooltipContent UnguenstigBestellInfo
        {
            get => _unguenstigBestellInfo;
            set => SetProperty(ref _unguenstigBestellInfo, value);
        }

        public decimal LagerreichweiteAktuell
        {
            get => _lagerreichweiteAktuell;
            set => SetProperty(ref _lagerreichweiteAktuell, value);
        }

        public decimal LagerreichweiteNeu
        {
            get => _lagerreichweiteNeu;
            set => SetProperty(ref _lagerreichweiteNeu, value);
        }

        /// <summary>
        /// Fixed tooltip and explanation texts. The two "AdditionalText" strings are passed into
        /// GetBestellInfoTooltip for the ordered and in-transit tooltips.
        /// </summary>
        public string LagerreichweiteOffeneLieferungTooltip =>
            "Bei der Berechnung der Lagerreichweite wurden auch die offenen Lieferungen berücksichtigt.";

        public string WareUnterwegsAdditionalText =>
            "Die \"Ware unterwegs\" wurde vor Ermittlung der aktuellen Aktionsdaten bestellt und wird somit in den Aktionsdaten bereits berücksichtigt.\n\nDie \"Ware unterwegs\" ist noch nicht eingelangt und daher im Lagerstand noch nicht eingerechnet. In der Lagerreichweite wird sie bereits berücksichtigt.";

        public string WareBestelltAdditionalText =>
            "Die \"Ware bestellt\" wurde nach Ermittlung der aktuellen Aktionsdaten bestellt und wird somit in den Aktionsdaten noch nicht berücksichtigt.\n\nDie \"Ware bestellt\" ist noch nicht eingelangt und daher im Lagerstand noch nicht eingerechnet. In der Lagerreichweite wird sie bereits berücksichtigt.";


        /// <summary>
        /// Computed from the row's LagerKennzeichen and not stored in a field, so
        /// KontraktZeileChanged raises its change by hand whenever the row is replaced.
        /// </summary>
        public string LagerstandLabelText => _kontraktZeile is KontraktPositionVM kp && kp.LagerKennzeichen ? "Lagerstand *" : "Lagerstand";

        public string LagerstandTooltipText => _kontraktZeile is KontraktPositionVM kp && kp.LagerKennzeichen ? LAGERSTAND_TOOLTIP_TEXT_LAGERARTIKEL : LAGERSTAND_TOOLTIP_TEXT_KEIN_LAGERARTIKEL;

        #region KontraktZeile Property

        public IKontraktZeileVM KontraktZeile
        {
            get => _kontraktZeile;
            set => SetProperty(ref _kontraktZeile, value);
        }

        /// <summary>
        /// Runs for every property this view model raises; only a KontraktZeile change triggers the
        /// rewiring.
        /// </summary>
        private void PlanungViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(KontraktZeile))
            {
                KontraktZeileChanged();
            }
        }

        /// <summary>
        /// Moves the row handlers from the previous row to the current one. A position that belongs
        /// to a Mischgruppe also gets the handler on that group, so the group's notifications
        /// arrive as well. After that it refreshes the derived label texts, the discount and the
        /// info fields, in that order.
        /// </summary>
        public void KontraktZeileChanged()
        {
            if (_kontraktZeileOld != null)
            {
                _kontraktZeileOld.PropertyChanged -= KontraktZeileOnPropertyChanged;

                // The group is read from the old row as it is now, so the handler comes off the
                // same object it was added to only if TeilVonMg has not been replaced in between.
                if (_kontraktZeileOld is KontraktPositionVM kpOld && kpOld.TeilVonMg != null)
                {
                    kpOld.TeilVonMg.PropertyChanged -= KontraktZeileOnPropertyChanged;
                }
            }

            if (_kontraktZeile != null)
            {
                _kontraktZeile.PropertyChanged += KontraktZeileOnPropertyChanged;

                if (_kontraktZeile is KontraktPositionVM kp && kp.TeilVonMg != null)
                {
                    kp.TeilVonMg.PropertyChanged += KontraktZeileOnPropertyChanged;
                }
            }

            // Recorded before any recalculation, so the next row change detaches from this row.
            _kontraktZeileOld = _kontraktZeile;

            RaisePropertyChanged(nameof(LagerstandLabelText));
            RaisePropertyChanged(nameof(LagerstandTooltipText));

            // Runs for every row kind, including null, which nulls all discount values; the info
            // fields below apply only to position rows.
            CalculateRabatt();

            if (KontraktZeile is KontraktPositionVM kpVm)
            {
                FillInfoFields(kpVm);
            }
            else
            {
                ClearInfoFields();
            }
        }
        #endregion

        /// <summary>
        /// Fills the stock and pending-order figures for a position and its alternatives from the
        /// session's dictionaries, then builds _pznInfoEntry and both stock reach values. When no
        /// session is reachable it returns after updating Lagerstand only, and every other field
        /// keeps its previous value.
        /// </summary>
        private void FillInfoFields(KontraktPositionVM kp)
        {
            // Stock is the position's own stock plus the stock of each listed alternative, for
            // example 12 + 8 = 20.
            Lagerstand = kp.Lagerstand + RegionContext.AlternativenList.Sum(a => a.Alternative.Lagerstand);

            int lagerstandForReichweite = Lagerstand;

            AktionenSessionViewModel session = RegionContext?.RegionContext.SessionViewModel;

            if (session == null)
            {
                return;
            }


            // One entry per article with its stock as Menge, the position first, so the stock
            // tooltip can list each article with its share of the total.
            var alternativen = new List<AktionenBestellInfoPoco>
            {
                new AktionenBestellInfoPoco {PZN = kp.PZN, Menge = kp.Lagerstand}
            };
            alternativen.AddRange(RegionContext.AlternativenList.Select(a => new AktionenBestellInfoPoco
            {
                PZN = a.Pzn,
                Menge = a.Alternative.Lagerstand
            }));

            // Stock articles are marked with " *" in this tooltip, and the header stays empty
            // because the tooltip shows a breakdown and no list of purchases.
            LagerstandBestellInfo = GetBestellInfoTooltip(kp.PZN, alternativen,
                headerText: "", additionalText: LagerstandTooltipText, session.AlternativenDictionary, true);

            // Einstellungen are loaded once and kept on the shared session, so later rows and tabs
            // reuse them.
            if (session.EkfEinstellungen == null)
            {
                session.EkfEinstellungen = _einstellungenAktionenService.GetEinstellungen();
            }

            // Pending orders for the position and all its alternatives are merged, so each sum
            // below covers the whole article family.
            var allValues = new List<AktionenBestellInfoPoco>();

            List<AktionenBestellInfoPoco> addedValues =
                System.Collections.Immutable.ImmutableDictionary.GetValueOrDefault(session.BestellInfoDictionary, kp.PZN);

            if (addedValues != null)
            {
                allValues.AddRange(addedValues);
            }

            foreach (AlternativeStatistikVM a in RegionContext.AlternativenList)
            {
                if (session.BestellInfoDictionary.TryGetValue(a.Pzn, out List<AktionenBestellInfoPoco> tmp))
                {
                    allValues.AddRange(tmp);
                }
            }

            if (allValues.Any())
            {
                // Each order type is summed separately; the tooltips built from these lists list
                // only unfavourable purchases of the position's own PZN and add a per-article
                // breakdown.
                List<AktionenBestellInfoPoco> bestellungen = allValues.Where(b => b.Typ == AktionenBestellInfoTyp.Bestellt).ToList();
                MengeBestellt = bestellungen.Sum(b => b.Menge);

                BestelltBestellInfo =
                    GetBestellInfoTooltip(kp.PZN, bestellungen, "Davon ungünstige Einkäufe", WareBestelltAdditionalText, session.AlternativenDictionary);

                // The flag is true only when the tooltip exists and lists at least one
                // unfavourable purchase of the position's own PZN.
                BestelltUnguenstigVorhanden = BestelltBestellInfo?.TooltipEntries.Any() ?? false;

                List<AktionenBestellInfoPoco> unterwegs =
                    allValues.Where(b => b.Typ == AktionenBestellInfoTyp.Unterwegs).ToList();
                MengeUnterwegs = unterwegs.Sum(b => b.Menge);

                UnterwegsBestellInfo = GetBestellInfoTooltip(kp.PZN, unterwegs,
                    headerText: "Davon ungünstige Einkäufe",
                    additionalText: WareUnterwegsAdditionalText,
                    session.AlternativenDictionary);

                List<AktionenBestellInfoPoco> offeneLieferung =
                    allValues.Where(b => b.Typ == AktionenBestellInfoTyp.OffeneLieferung).ToList();
                MengeOffeneLieferung = offeneLieferung.Sum(b => b.Menge);

                OffeneLieferungBestellInfo = GetBestellInfoTooltip(kp.PZN, offeneLieferung,
                    headerText: "Davon ungünstige Einkäufe",
                    additionalText: null,
                    session.AlternativenDictionary);

                OffeneLieferungUnguenstigVorhanden = OffeneLieferungBestellInfo?.TooltipEntries.Any() ?? false;
                OffeneLieferungenVorhanden = MengeOffeneLieferung != 0;

                // The check window runs from the enrolment start, or else the validity start, to
                // the enrolment end, or else the validity end, or else open ended. When
                // GueltigBisWiderruf is set the upper bound is ignored.
                DateTime pruefZeitraumVon = kp.CurrentKondition.EinschreiberVon ?? kp.CurrentKondition.GueltigVon;
                DateTime pruefZeitraumBis = kp.CurrentKondition.EinschreiberBis ?? kp.CurrentKondition.GueltigBis ?? DateTime.MaxValue;

                // Only the position's own PZN counts as unfavourable here. Alternatives are left
                // out even though they are in allValues.
                List<AktionenBestellInfoPoco> unguenstiges =
                    allValues.Where(i => i.Unguenstig && i.BestellZeitpunkt >= pruefZeitraumVon && i.PZN == kp.PZN && (kp.CurrentKondition.GueltigBisWiderruf || i.BestellZeitpunkt <= pruefZeitraumBis)).ToList();
                MengeUnguenstig = unguenstiges.Sum(m => m.Menge);

                UnguenstigBestellInfo = GetBestellInfoTooltip(kp.PZN, unguenstiges,
                    headerText: "Ungünstige Einkäufe",
                    additionalText: null,
                    session.AlternativenDictionary);

                UnguenstigVorhanden = MengeUnguenstig != 0;

                // Ordered, in-transit and open-delivery quantities are added to stock for the
                // reach: stock 20 with 5 ordered, 3 in transit and 2 open gives 30.
                lagerstandForReichweite += MengeBestellt + MengeUnterwegs + MengeOffeneLieferung;
            }
            else
            {
                // With no pending orders at all, the fields are reset. The stock reach is still
                // computed below from plain stock, so it replaces the zeros set here.
                ClearInfoFields();
            }

            // Built with the alternatives' PZNs and the session start, so the reach takes the
            // sales of the whole family into account.
            _pznInfoEntry = new AktionenService.PZNInfoEntry(kp.PZN, session.EkfEinstellungen, session.Session.Start,
                session.AbsatzDictionary, lagerstandForReichweite, RegionContext.AlternativenList.Select(a => a.Pzn).ToImmutableList());

            (_, decimal lagerreichweite) = _pznInfoEntry.GetLagerreichweite(0, false);
            LagerreichweiteAktuell = Math.Round(lagerreichweite, 2);

            // An order quantity of 0 gives the same reach as the current one, so the second
            // computation is skipped. When RegionContext is null the comparison is false and the
            // else branch uses 0.
            if (RegionContext?.BestellViewModel.Menge == 0)
            {
                LagerreichweiteNeu = LagerreichweiteAktuell;
            }
            else
            {
                LagerreichweiteNeu = Math.Round(_pznInfoEntry.GetLagerreichweite(RegionContext?.BestellViewModel.Menge ?? 0, false).Lagerreichweite, 2);
            }
        }

        /// <summary>
        /// Resets the pending-order figures and tooltips and both reach values. Lagerstand and
        /// LagerstandBestellInfo keep whatever they held.
        /// </summary>
        private void ClearInfoFields()
        {
            BestelltBestellInfo = null;
            MengeBestellt = 0;
            BestelltUnguenstigVorhanden = false;

            UnterwegsBestellInfo = null;
            MengeUnterwegs = 0;

            OffeneLieferungBestellInfo = null;
            MengeOffeneLieferung = 0;
            OffeneLieferungUnguenstigVorhanden = false;
            OffeneLieferungenVorhanden = false;

            UnguenstigBestellInfo = null;
            MengeUnguenstig = 0;
            UnguenstigVorhanden = false;

            LagerreichweiteAktuell = decimal.Zero;
            LagerreichweiteNeu = decimal.Zero;
        }


        /// <summary>
        /// Builds the tooltip for one group of entries. Unfavourable purchases of pzn are listed
        /// newest first with at most ten rows, and a per-article breakdown of all entries follows.
        /// Returns null when there is no additional text, no purchase row and no breakdown row.
        /// </summary>
        private BestellInfoTooltipContent GetBestellInfoTooltip(int pzn, List<AktionenBestellInfoPoco> bestellInfo, string headerText,
            string additionalText, ImmutableDictionary<int, (AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)> alternativenDictionary, bool markLagerArtikel=false)
        {
            var tooltipEntries = new List<BestellInfoTooltipEntry>();
            int inList = 0;
            int ueber10 = 0;

            // Only unfavourable entries of the given PZN become purchase rows, and other articles
            // appear only in the breakdown below.
            IOrderedEnumerable<AktionenBestellInfoPoco> sortedAndFiltered =
                bestellInfo.Where(bi => bi.PZN == pzn && bi.Unguenstig).OrderByDescending(bi => bi.BestellZeitpunkt);

            foreach (AktionenBestellInfoPoco aktionenBestellInfoPoco in sortedAndFiltered)
            {
                // Rows past the tenth are merged into a single quantity: 13 purchases of 5 each
                // give ten rows plus a "..." row of 15.
                if (inList < 10)
                {
                    tooltipEntries.Add(new BestellInfoTooltipEntry(aktionenBestellInfoPoco.BestellZeitpunkt.ToShortDateString(),
                        aktionenBestellInfoPoco.LieferantName, aktionenBestellInfoPoco.Menge));
                    inList++;
                }
                else
                {
                    ueber10 += aktionenBestellInfoPoco.Menge;
                }
            }

            if (ueber10 > 0)
            {
                tooltipEntries.Add(new BestellInfoTooltipEntry("...", "...", ueber10));
            }

            bool currentPZNUsed = false;

            // Groups every entry by PZN and sums its Menge. A group is kept when it is the given
            // PZN or when its sum is not zero, so alternatives with nothing pending are dropped.
            List<AlternativenInfoTooltipEntry> alternativenInfoTooltipEntries = bestellInfo.GroupBy(b => b.PZN).Select(b =>
            {
                var name = "";

                if (alternativenDictionary.TryGetValue(b.Key, out var a))
                {
                    name = a.Item1.Bezeichnung;

                    if (markLagerArtikel && a.Item1.LagerKennzeichen)
                    {
                        name += " *";
                        // When any stock article is marked, the caller's additional text is
                        // replaced by the stock article note.
                        additionalText = LAGERSTAND_TOOLTIP_TEXT_LAGERARTIKEL;
                    }
                }

                // Set inside the lazy Select; the ToList below runs it, so the flag is final
                // before the check that follows.
                if (b.Key == pzn)
                {
                    currentPZNUsed = true;
                }

                return new AlternativenInfoTooltipEntry(b.Key, name, b.Sum(s => s.Menge));
            }).Where(w => w.PZN == pzn || w.Menge != 0).ToList();

            // When alternatives have entries but the position itself has none, the position is
            // still put first with quantity 0, so the breakdown always starts with it.
            if (!currentPZNUsed && alternativenInfoTooltipEntries.Any())
            {
                var name = "";

                if (alternativenDictionary.TryGetValue(pzn, out var a))
                {
                    name = a.Item1.Bezeichnung;

                    if (markLagerArtikel && a.Item1.LagerKennzeichen)
                    {
                        name += " *";
                    }
                }

                alternativenInfoTooltipEntries.Insert(0, new AlternativenInfoTooltipEntry(pzn, name, 0));
            }

            // IsNullOrOnlySpaces comes from QUAVABEX.Text; together with the two empty lists it
            // decides that no tooltip is shown.
            if (additionalText.IsNullOrOnlySpaces() && !tooltipEntries.Any() &&
                !alternativenInfoTooltipEntries.Any())
            {
                return null;
            }

            return new BestellInfoTooltipContent
            {
                AdditionalInfoText = additionalText,
                HeadlineText = headerText,
                TooltipEntries = tooltipEntries,
                AlternativenInfoTooltipEntries = alternativenInfoTooltipEntries
            };
        }


        private void KontraktZeileOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Computes the extra global discount for the current row: a single PZN for a position, all
        /// member PZNs for a Mischgruppe, and zeros for an empty group. With no row, all values
        /// become null so the view can tell "no row" from "zero discount".
        /// </summary>
        public void CalculateRabatt()
        {
            var kontraktZeile = KontraktZeile;

            if (kontraktZeile != null)
            {
                (decimal zusaetzlichGesamt, decimal zusaetzlichArtikel, decimal zusaetzlichMischgruppe) = 
                    (0m, 0m, 0m);

                if (kontraktZeile is KontraktPositionVM kp)
                {
                    (zusaetzlichGesamt, zusaetzlichArtikel, zusaetzlichMischgruppe) =
                        GetGlobalerRabattForArtikel(new HashSet<int>{kp.PZN});
                }
                else if (kontraktZeile is MischgruppeVM mg)
                {
                    if (mg.Positionen.Any())
                    {
                        (zusaetzlichGesamt, zusaetzlichArtikel, zusaetzlichMischgruppe) =
                            GetGlobalerRabattForArtikel(new HashSet<int>(mg.Positionen.Select(mgp => mgp.PZN)));
                    }
                }

                // If GetGlobalerRabattForArtikel finds no region context, its -1 values pass
                // through unchanged into all three values.
                RabattZusaetzlichWertGesamt = zusaetzlichGesamt;

                // Warns for a position that has a current order quantity, no minimum quantity and
                // no extra discount in total. Mischgruppe rows never warn.
                RabattZusaetzlichWarnung = kontraktZeile is KontraktPositionVM kpWarning && kpWarning.MengeBestellungCurrent != 0 && kpWarning.Mindestmenge == 0 && RabattZusaetzlichWertGesamt == 0;

                RabattZusaetzlichWertArtikel = zusaetzlichArtikel;
                RabattZusaetzlichWertMischgruppe = zusaetzlichMischgruppe;

                // Factor is the article share of the extra discount relative to the order value,
                // for example 12 / 400 = 0.03. A zero order value gives factor 0 instead of
                // dividing.
                if (kontraktZeile.SessionRabatt.WertBestellung == 0)
                {
                    RabattZusaetzlichFaktorArtikel = 0;
                }
                else
                {
                    RabattZusaetzlichFaktorArtikel = RabattZusaetzlichWertArtikel / kontraktZeile.SessionRabatt.WertBestellung;
                }
                
            }
            else
            {
                RabattZusaetzlichWertGesamt = null;
                RabattZusaetzlichWarnung = false;
                RabattZusaetzlichWertArtikel = null;
                RabattZusaetzlichWertMischgruppe = null;
                RabattZusaetzlichFaktorArtikel = null;
            }
        }

        /// <summary>
        /// Sums RabattGlobally across every contract in the session for the given PZNs and,
        /// separately, for the other members of their Mischgruppen. Offsetting negative discounts
        /// from overlapping AddOn or BestOf contracts are added in, each position at most once. The
        /// first value is the sum of the other two.
        /// </summary>
        private (decimal zusaetzlichGesamt, decimal zusaetzlichArtikel, decimal zusaetzlichMischgruppe) GetGlobalerRabattForArtikel(HashSet<int> pznsToCalc)
        {
            // Returns -1 for all three values when there is no outer region context; callers pass
            // these on as they are.
            if (RegionContext?.RegionContext == null)
            {
                return (-1,-1,-1);
            }

            var zusaetzlichArtikel = 0m;
            var zusaetzlichMischgruppe = 0m;

            // Key comparers make sure that a group reached from several positions, or an
            // overlapping position found several times, is counted only once.
            var mischgruppen = new HashSet<MischgruppePoco>(MischgruppePoco.KeyEqComparer);
            var alreadyUsedKps = new HashSet<KontraktPositionPoco>(KontraktPositionPoco.KeyEqComparer);

            ImmutableList<KontraktVM> kontrakts = RegionContext.RegionContext.SessionViewModel.Kontrakte;

            // add artikel/kp rabatte and collect mischgruppen
            foreach (var kp in kontrakts.SelectMany(kp => kp.KontraktPositionen).Where(kp => pznsToCalc.Contains(kp.PZN)))
            {
                // Positions of the requested PZNs are matched in every contract, so the same
                // article in several contracts adds up.
                if (kp.TeilVonMg != null)
                {
                    mischgruppen.Add(kp.TeilVonMg.Poco);
                }
                zusaetzlichArtikel += kp.SessionRabatt.RabattGlobally;
            }

            // add mischgruppen rabatte
            foreach (var mg in mischgruppen)
            {
                // Only group members outside the requested set that use the group tier add to the
                // Mischgruppe share, so requested articles are not counted twice.
                List<KontraktPositionPoco> mgps = mg.Positionen.Where(a => !pznsToCalc.Contains(a.PZN) && a.SessionRabattStaffel.IsMgStaffel).ToList();

                foreach (var kpInMischgruppe in mgps)
                {
                    var mgGlobRabatt = kpInMischgruppe.SessionRabatt.RabattGlobally;
                    zusaetzlichMischgruppe += mgGlobRabatt;
                    // A positive group discount on a member of an AddOn or BestOf contract is
                    // offset by that PZN's negative global discounts in AddOn or BestOf contracts:
                    // +4 with one overlapping -1.5 gives 2.5.
                    if (mgGlobRabatt > 0)
                    {
                        if (kpInMischgruppe.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.AddOn ||
                            kpInMischgruppe.ZuKontrakt.Ueberschneidung == KontraktUeberschneidungEnum.BestOf)
                        {
                            var overlappingKps = kontrakts.Where(k => k.Ueberschneidung == KontraktUeberschneidungEnum.AddOn ||
                                                                      k.Ueberschneidung ==
                                                                      KontraktUeberschneidungEnum.BestOf)
                                .SelectMany(kp => kp.KontraktPositionen)
                                .Where(kp => kpInMischgruppe.PZN == kp.PZN && kp.SessionRabatt.RabattGlobally < 0 &&
                                             !alreadyUsedKps.Contains(kp.Poco));

                            foreach (var overlappedKp in overlappingKps)
                            {
                                zusaetzlichMischgruppe += overlappedKp.SessionRabatt.RabattGlobally;
                                // Recorded once used, so another group member with the same PZN
                                // cannot subtract the same negative position again.
                                alreadyUsedKps.Add(overlappedKp.Poco);
                            }
                        }
                    }
                }
            }

            return (zusaetzlichArtikel + zusaetzlichMischgruppe, zusaetzlichArtikel, zusaetzlichMischgruppe);
        }
    }
}
