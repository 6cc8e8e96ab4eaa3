/*
 * Wraps one AlphascheinPositionPoco as a bindable view model and derives display and status values
 * from it. Each plain property writes through to the poco, recalculates, and then raises
 * PropertyChanged. The head, the surcharge list and the releasing user are wrapped in their own
 * view models and kept in step with the poco. UpdateCalcedFields_ManualPost rebuilds the status,
 * the release info, the system remark, the formatted box and name, and finally the search text,
 * which depends on what was computed before it. KopfFull is set from outside after construction;
 * until then, the credit-note-dependent branches take their fallback paths. IsSamePosition and the
 * drag checks decide identity and whether a position may be moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALRINIX.Client.Behaviors;
using QUAVABEX.UI;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using Microsoft.CSharp.RuntimeBinder;
using System.Windows;

namespace JALRINIX.Client.Modules.Common
{
    /// <summary>
    /// Several interface members below are fixed constants for a position, such as IsKopf false,
    /// IsPosition true and IstZuschlag false.
    /// </summary>
    public class AlphascheinPositionVM : BackedViewModel<AlphascheinPositionPoco>, IFreigabeVM, IPinableVM, IGutschriftVM,
        IIdentifyVM, IAlphascheinPositionVM, IMarkableVM, IDragDropStaticVM, IPositionVM
    {
        #region CTOR
        /// <summary>
        /// Starts from a new, empty poco, so every wrapped reference begins as null.
        /// </summary>
        public AlphascheinPositionVM() : this(new AlphascheinPositionPoco()) { }
        public AlphascheinPositionVM(AlphascheinPositionPoco poco) : base(poco)
        {
            // Assigns the backing field directly rather than the private setter, so Poco.Kopf is
            // not rewritten and no recalculation runs during construction.
            _Kopf = Poco.Kopf != null ? new AlphascheinVM(Poco.Kopf) : null;
            // Goes through the private setter, which hooks CollectionChanged and rebuilds
            // Poco.Zuschlaege from the new view models; if the poco has no list, Zuschlaege stays
            // null.
            Zuschlaege = Poco.Zuschlaege != null
                ? new ObservableCollection<AlphascheinPositionZuschlagVM>(Poco.Zuschlaege.Select(x =>
                {
                    return new AlphascheinPositionZuschlagVM(x);
                }))
                : null;
            // Backing field is set directly for the same reason as _Kopf.
            _FreigegebenDurch = Poco.FreigegebenDurch != null ? new UserVM(Poco.FreigegebenDurch) : null;

            // Runs once all wrappers exist so derived values match the poco. KopfFull is still
            // null at this point, so the differences are judged by value and quantity rather than
            // by IstDifferenz.
            UpdateCalcedFields();
        }
        #endregion

        #region Props
        /// <summary>
        /// Pattern shared by the pass-through properties: an equal value is a no-op; otherwise the
        /// poco is updated, derived fields are recalculated, and only then is the change raised.
        /// String properties use static Equals, so null compares cleanly.
        /// </summary>
        public int Id { get { return Poco.Id; } set { if (!Poco.Id.Equals(value)) { Poco.Id = value; UpdateCalcedFields(); RaisePropertyChanged("Id"); } } }
        private AlphascheinVM _Kopf;
        public AlphascheinVM Kopf
        {
            get { return _Kopf; }
            private set
            {
                // The callback runs after the field changes, so the poco gets the newly wrapped
                // head's poco, or null when the head is cleared.
                SetProperty(ref _Kopf, value, () =>
                {
                    Poco.Kopf = _Kopf != null ? _Kopf.Poco : null;
                    UpdateCalcedFields();
                });
            }
        }
        public int PosNrSAP { get { return Poco.PosNrSAP; } set { if (!Poco.PosNrSAP.Equals(value)) { Poco.PosNrSAP = value; UpdateCalcedFields(); RaisePropertyChanged("PosNrSAP"); } } }
        public int PosNr { get { return Poco.PosNr; } set { if (!Poco.PosNr.Equals(value)) { Poco.PosNr = value; UpdateCalcedFields(); RaisePropertyChanged("PosNr"); } } }
        public string PosNrAnzeige { get { return Poco.PosNrAnzeige; } set { if (!Equals(Poco.PosNrAnzeige, value)) { Poco.PosNrAnzeige = value; UpdateCalcedFields(); RaisePropertyChanged("PosNrAnzeige"); } } }
        public decimal PosNrSort { get { return Poco.PosNrSort; } set { if (!Poco.PosNrSort.Equals(value)) { Poco.PosNrSort = value; UpdateCalcedFields(); RaisePropertyChanged("PosNrSort"); } } }
        public int? PZN { get { return Poco.PZN; } set { if (!Poco.PZN.Equals(value)) { Poco.PZN = value; UpdateCalcedFields(); RaisePropertyChanged("PZN"); } } }
        public string Bezeichnung { get { return Poco.Bezeichnung; } set { if (!Equals(Poco.Bezeichnung, value)) { Poco.Bezeichnung = value; UpdateCalcedFields(); RaisePropertyChanged("Bezeichnung"); } } }
        public DateTime BestellDatum { get { return Poco.BestellDatum; } set { if (!Poco.BestellDatum.Equals(value)) { Poco.BestellDatum = value; UpdateCalcedFields(); RaisePropertyChanged("BestellDatum"); } } }
        public string BestellNummer { get { return Poco.BestellNummer; } set { if (!Equals(Poco.BestellNummer, value)) { Poco.BestellNummer = value; UpdateCalcedFields(); RaisePropertyChanged("BestellNummer"); } } }
        public decimal NettoPreis { get { return Poco.NettoPreis; } set { if (!Poco.NettoPreis.Equals(value)) { Poco.NettoPreis = value; UpdateCalcedFields(); RaisePropertyChanged("NettoPreis"); } } }
        public decimal NettoWert { get { return Poco.NettoWert; } set { if (!Poco.NettoWert.Equals(value)) { Poco.NettoWert = value; UpdateCalcedFields(); RaisePropertyChanged("NettoWert"); } } }
        public MWStEnum MWSt { get { return Poco.MWSt; } set { if (!Poco.MWSt.Equals(value)) { Poco.MWSt = value; UpdateCalcedFields(); RaisePropertyChanged("MWSt"); } } }
        public decimal? UStInland { get { return Poco.UStInland; } set { if (!Poco.UStInland.Equals(value)) { Poco.UStInland = value; UpdateCalcedFields(); RaisePropertyChanged("UStInland"); } } }
        public decimal? UStAusland { get { return Poco.UStAusland; } set { if (!Poco.UStAusland.Equals(value)) { Poco.UStAusland = value; UpdateCalcedFields(); RaisePropertyChanged("UStAusland"); } } }
        public decimal? AVP { get { return Poco.AVP; } set { if (!Poco.AVP.Equals(value)) { Poco.AVP = value; UpdateCalcedFields(); RaisePropertyChanged("AVP"); } } }
        public decimal? AVPAusland { get { return Poco.AVPAusland; } set { if (!Poco.AVPAusland.Equals(value)) { Poco.AVPAusland = value; UpdateCalcedFields(); RaisePropertyChanged("AVPAusland"); } } }
        public decimal? ImportService { get { return Poco.ImportService; } set { if (!Poco.ImportService.Equals(value)) { Poco.ImportService = value; UpdateCalcedFields(); RaisePropertyChanged("ImportService"); } } }
        public decimal Menge { get { return Poco.Menge; } set { if (!Poco.Menge.Equals(value)) { Poco.Menge = value; UpdateCalcedFields(); RaisePropertyChanged("Menge"); } } }
        public decimal MengeApi { get { return Poco.MengeApi; } set { if (!Poco.MengeApi.Equals(value)) { Poco.MengeApi = value; UpdateCalcedFields(); RaisePropertyChanged("MengeApi"); } } }
        public decimal MengeEffektivApi { get { return Poco.MengeEffektivApi; } set { if (!Poco.MengeEffektivApi.Equals(value)) { Poco.MengeEffektivApi = value; UpdateCalcedFields(); RaisePropertyChanged("MengeEffektivApi"); } } }
        public string Typ { get { return Poco.Typ; } set { if (!Equals(Poco.Typ, value)) { Poco.Typ = value; UpdateCalcedFields(); RaisePropertyChanged("Typ"); } } }
        public string Kiste { get { return Poco.Kiste; } set { if (!Equals(Poco.Kiste, value)) { Poco.Kiste = value; UpdateCalcedFields(); RaisePropertyChanged("Kiste"); } } }
        public string Charge { get { return Poco.Charge; } set { if (!Equals(Poco.Charge, value)) { Poco.Charge = value; UpdateCalcedFields(); RaisePropertyChanged("Charge"); } } }
        public string Code { get { return Poco.Code; } set { if (!Equals(Poco.Code, value)) { Poco.Code = value; UpdateCalcedFields(); RaisePropertyChanged("Code"); } } }

        private ObservableCollection<AlphascheinPositionZuschlagVM> _Zuschlaege;
        public ObservableCollection<AlphascheinPositionZuschlagVM> Zuschlaege
        {
            get { return _Zuschlaege; }
            private set
            {
                // The previous collection is captured before SetProperty replaces the field, so
                // the callback can still refer to it.
                var oldObservable = _Zuschlaege;

                SetProperty(ref _Zuschlaege, value, () =>
                {
                    // Any add, remove or move rebuilds Poco.Zuschlaege wholesale from the view
                    // models, so the poco list follows the observable's order and content.
                    NotifyCollectionChangedEventHandler eventHandler = (sender, args) =>
                    {
                        Poco.Zuschlaege.Clear();
                        Poco.Zuschlaege.AddRange(_Zuschlaege.Select(x => x.Poco));
                        UpdateCalcedFields();
                    };

                    if (oldObservable != null)
                    {
                        oldObservable.CollectionChanged -= eventHandler;
                    }

                    _Zuschlaege.CollectionChanged += eventHandler;
                    // Invoked once right away, with null arguments the handler ignores, so the
                    // poco list mirrors the new collection before any change event fires.
                    eventHandler(null, null);
                });
            }
        }

        /// <summary>
        /// Boolean properties also raise their _EnumText companion, so text bindings refresh
        /// together with the flag.
        /// </summary>
        public bool HatUnerledigteEvidenzen { get { return Poco.HatUnerledigteEvidenzen; } set { if (!Poco.HatUnerledigteEvidenzen.Equals(value)) { Poco.HatUnerledigteEvidenzen = value; UpdateCalcedFields(); RaisePropertyChanged("HatUnerledigteEvidenzen"); RaisePropertyChanged("HatUnerledigteEvidenzen_EnumText"); } } }
        /// <summary>
        /// Yields "Ja" when the flag is true and "Nein" otherwise; the same mapping is used by
        /// every _EnumText property.
        /// </summary>
        public string HatUnerledigteEvidenzen_EnumText { get { if (!HatUnerledigteEvidenzen) return "Nein"; else return "Ja"; } }
        public bool HatErledigteEvidenzen { get { return Poco.HatErledigteEvidenzen; } set { if (!Poco.HatErledigteEvidenzen.Equals(value)) { Poco.HatErledigteEvidenzen = value; UpdateCalcedFields(); RaisePropertyChanged("HatErledigteEvidenzen"); RaisePropertyChanged("HatErledigteEvidenzen_EnumText"); } } }
        public string HatErledigteEvidenzen_EnumText { get { if (!HatErledigteEvidenzen) return "Nein"; else return "Ja"; } }

        public Decimal StueckFolgeevidenz { get { return Poco.StueckFolgeevidenz; } set { if (!Poco.StueckFolgeevidenz.Equals(value)) { Poco.StueckFolgeevidenz = value; UpdateCalcedFields(); RaisePropertyChanged("StueckFolgeevidenz"); } } }
        public Decimal BetragFolgeevidenz { get { return Poco.BetragFolgeevidenz; } set { if (!Poco.BetragFolgeevidenz.Equals(value)) { Poco.BetragFolgeevidenz = value; UpdateCalcedFields(); RaisePropertyChanged("BetragFolgeevidenz"); } } }

        public bool EvidenzVorschlaegeOffen { get { return Poco.EvidenzVorschlaegeOffen; } set { if (!Poco.EvidenzVorschlaegeOffen.Equals(value)) { Poco.EvidenzVorschlaegeOffen = value; UpdateCalcedFields(); RaisePropertyChanged("EvidenzVorschlaegeOffen"); RaisePropertyChanged("EvidenzVorschlaegeOffen_EnumText"); } } }
        public string EvidenzVorschlaegeOffen_EnumText { get { if (!EvidenzVorschlaegeOffen) return "Nein"; else return "Ja"; } }
        public bool EvidenzVorschlaegeBearbeitet { get { return Poco.EvidenzVorschlaegeBearbeitet; } set { if (!Poco.EvidenzVorschlaegeBearbeitet.Equals(value)) { Poco.EvidenzVorschlaegeBearbeitet = value; UpdateCalcedFields(); RaisePropertyChanged("EvidenzVorschlaegeBearbeitet"); RaisePropertyChanged("EvidenzVorschlaegeBearbeitet_EnumText"); } } }
        public string EvidenzVorschlaegeBearbeitet_EnumText { get { if (!EvidenzVorschlaegeBearbeitet) return "Nein"; else return "Ja"; } }

        public bool IstManuelleEvidenzPosition { get { return Poco.IstManuelleEvidenzPosition; } set { if (!Poco.IstManuelleEvidenzPosition.Equals(value)) { Poco.IstManuelleEvidenzPosition = value; UpdateCalcedFields(); RaisePropertyChanged("IstManuelleEvidenzPosition"); RaisePropertyChanged("IstManuelleEvidenzPosition_EnumText"); } } }
        public string IstManuelleEvidenzPosition_EnumText { get { if (!IstManuelleEvidenzPosition) return "Nein"; else return "Ja"; } }

        private UserVM _FreigegebenDurch;
        public UserVM FreigegebenDurch
        {
            get { return _FreigegebenDurch; }
            private set
            {
                SetProperty(ref _FreigegebenDurch, value, () =>
                {
                    // A null user clears the poco reference through the null-conditional.
                    Poco.FreigegebenDurch = _FreigegebenDurch?.Poco;
                    UpdateCalcedFields();
                });
            }
        }
        public DateTime? FreigegebenAm { get { return Poco.FreigegebenAm; } set { if (!Poco.FreigegebenAm.Equals(value)) { Poco.FreigegebenAm = value; UpdateCalcedFields(); RaisePropertyChanged("FreigegebenAm"); } } }
        public string FreigabeBemerkung { get { return Poco.FreigabeBemerkung; } set { if (!Equals(Poco.FreigabeBemerkung, value)) { Poco.FreigabeBemerkung = value; UpdateCalcedFields(); RaisePropertyChanged("FreigabeBemerkung"); } } }
        public decimal? Matches_Wert { get { return Poco.Matches_Wert; } set { if (!Poco.Matches_Wert.Equals(value)) { Poco.Matches_Wert = value; UpdateCalcedFields(); RaisePropertyChanged("Matches_Wert"); } } }
        public decimal Matches_Menge { get { return Poco.Matches_Menge; } set { if (!Poco.Matches_Menge.Equals(value)) { Poco.Matches_Menge = value; UpdateCalcedFields(); RaisePropertyChanged("Matches_Menge"); } } }
        public decimal Matches_Preis { get { return Poco.Matches_Preis; } set { if (!Poco.Matches_Preis.Equals(value)) { Poco.Matches_Preis = value; UpdateCalcedFields(); RaisePropertyChanged("Matches_Preis"); } } }
        public string Matches_Charge { get { return Poco.Matches_Charge; } set { if (!Equals(Poco.Matches_Charge, value)) { Poco.Matches_Charge = value; UpdateCalcedFields(); RaisePropertyChanged("Matches_Charge"); } } }
        public bool IstBeigabe { get { return Poco.IstBeigabe; } set { if (!Poco.IstBeigabe.Equals(value)) { Poco.IstBeigabe = value; UpdateCalcedFields(); RaisePropertyChanged("IstBeigabe"); RaisePropertyChanged("IstBeigabe_EnumText"); } } }
        public string IstBeigabe_EnumText { get { if (!IstBeigabe) return "Nein"; else return "Ja"; } }
        public bool IstDifferenz { get { return Poco.IstDifferenz; } set { if (!Poco.IstDifferenz.Equals(value)) { Poco.IstDifferenz = value; UpdateCalcedFields(); RaisePropertyChanged("IstDifferenz"); RaisePropertyChanged("IstDifferenz_EnumText"); } } }
        public string IstDifferenz_EnumText { get { if (!IstDifferenz) return "Nein"; else return "Ja"; } }
        public decimal? Ersparnisse { get { return Poco.Ersparnisse; } set { if (!Poco.Ersparnisse.Equals(value)) { Poco.Ersparnisse = value; UpdateCalcedFields(); RaisePropertyChanged("Ersparnisse"); } } }
        public int ErwarteteAlphaPosWepId { get { return Poco.ErwarteteAlphaPosWepId; } set { if (!Poco.ErwarteteAlphaPosWepId.Equals(value)) { Poco.ErwarteteAlphaPosWepId = value; UpdateCalcedFields(); RaisePropertyChanged("ErwarteteAlphaPosWepId"); } } }
        public bool IstErwarteteAlphaPos { get { return Poco.IstErwarteteAlphaPos; } set { if (!Poco.IstErwarteteAlphaPos.Equals(value)) { Poco.IstErwarteteAlphaPos = value; UpdateCalcedFields(); RaisePropertyChanged("IstErwarteteAlphaPos"); RaisePropertyChanged("IstErwarteteAlphaPos_EnumText"); } } }
        public string IstErwarteteAlphaPos_EnumText { get { if (!IstErwarteteAlphaPos) return "Nein"; else return "Ja"; } }
        public decimal? Rabatt { get { return Poco.Rabatt; } set { if (!Poco.Rabatt.Equals(value)) { Poco.Rabatt = value; UpdateCalcedFields(); RaisePropertyChanged("Rabatt"); } } }
        public AlphascheinPositionMatchTyp MatchTyp { get { return Poco.MatchTyp; } set { if (!Poco.MatchTyp.Equals(value)) { Poco.MatchTyp = value; UpdateCalcedFields(); RaisePropertyChanged("MatchTyp"); } } }
        public bool ExcludeFromMatching { get { return Poco.ExcludeFromMatching; } set { if (!Poco.ExcludeFromMatching.Equals(value)) { Poco.ExcludeFromMatching = value; UpdateCalcedFields(); RaisePropertyChanged("ExcludeFromMatching"); RaisePropertyChanged("ExcludeFromMatching_EnumText"); } } }
        public string ExcludeFromMatching_EnumText { get { if (!ExcludeFromMatching) return "Nein"; else return "Ja"; } }
        public bool IstDifferenzBuchungsdaten { get { return Poco.IstDifferenzBuchungsdaten; } set { if (!Poco.IstDifferenzBuchungsdaten.Equals(value)) { Poco.IstDifferenzBuchungsdaten = value; UpdateCalcedFields(); RaisePropertyChanged("IstDifferenzBuchungsdaten"); RaisePropertyChanged("IstDifferenzBuchungsdaten_EnumText"); } } }
        public string IstDifferenzBuchungsdaten_EnumText { get { if (!IstDifferenzBuchungsdaten) return "Nein"; else return "Ja"; } }
        #endregion
        #region Calced Props
        /// <summary>
        /// Recomputes every derived value in a fixed order. Status flags are computed first, then
        /// release info, then the system remark, the formatted box and name, and finally the search
        /// text. The status and release objects are read, their fields overwritten and then
        /// assigned back through their setters.
        /// </summary>
        public override void UpdateCalcedFields_ManualPost()
        {
            base.UpdateCalcedFields_ManualPost();

            var status = Status;

            status._freigegeben = Freigegeben;
            // Counts as released explicitly only when a release date and a releasing user are both
            // present.
            status._freigegebenExplizit = Freigegeben && FreigegebenDurch != null;
            status._evidenzAngelegt = HatUnerledigteEvidenzen || HatErledigteEvidenzen;
            // Reads Status.EvidenzAngelegt from the held Status, not the local copy's
            // _evidenzAngelegt field set just above.
            status._canViewOrEditEvidenzen = !Freigegeben || Status.EvidenzAngelegt;
            status._canViewOrEditBemerkung = true;
            status._kannEvidenzenStreichen = (EvidenzVorschlaegeOffen || EvidenzVorschlaegeBearbeitet) && !IstDifferenz;
            status._alleStreichungenVonEvidenzenDurchgefuehrt = EvidenzVorschlaegeBearbeitet;
            status._canEditEvidenzenStreichen = true;
            status._istBeleg = false;

            // With a credit note on the full head, the stored IstDifferenz flag decides; otherwise
            // the difference is computed from the matched values.
            if (KopfFull != null && KopfFull.Gutschrift != null)
            {
                status._hatDifferenz = IstDifferenz;
            }
            else
            {
                // Example: NettoWert 100 and Matches_Wert 90 give Diff_Wert 10. With Matches_Menge
                // equal to Menge, Diff_Menge is 0. If Ersparnisse is 10, the gap is fully
                // explained and there is no difference; if Ersparnisse is 5, there is one.
                status._hatDifferenz = (Diff_Wert.GetValueOrDefault() != 0 || Diff_Menge != 0) && !(Diff_Menge == 0 && Ersparnisse.GetValueOrDefault() == Diff_Wert.GetValueOrDefault());
            }

            // Because && binds tighter than ||, this reads as: (a difference with no evidence) or
            // a posting-data difference or (strikes possible but not all done). The whole result
            // then holds only while the position is not released.
            status._nochEtwasZuErledigen = (status._hatDifferenz && !status._evidenzAngelegt
                || IstDifferenzBuchungsdaten || status._kannEvidenzenStreichen && !status._alleStreichungenVonEvidenzenDurchgefuehrt)
                && !status._freigegebenExplizit && !status._freigegeben;
            // KopfFull is passed as it stands and may be null; the helper's tuple feeds the manual
            // and to-be-released flags.
            var (istManuell, istFreizugebenderBeleg) = AlphascheinVM.GetIstManuellUndIstFreizugebenderBeleg(KopfFull);
            status._istManuell = istManuell;
            // Taken before the override below, so a manual evidence position with all strikes done
            // keeps a grey release button even though _istManuell becomes false.
            status._freigabeButtonGrau = status._istManuell;
            status._istFreizugebenderBeleg = istFreizugebenderBeleg;

            // Runs after _nochEtwasZuErledigen was computed, so that flag still reflects the
            // difference value from before this override.
            if (IstManuelleEvidenzPosition)
            {
                status._hatDifferenz = false;
            }
            if(IstManuelleEvidenzPosition && status.AlleStreichungenVonEvidenzenDurchgefuehrt)
            {
                status._istManuell = false;
                status._evidenzAngelegt = false;
            }
            Status = status;


            var freigabe = Freigabe;

            if (FreigegebenDurch != null)
            {
                // Only the login name is kept, taken from FreigabeBenutzer.
                freigabe._freigegebenDurch = FreigabeBenutzer;
            }
            else
            {
                freigabe._freigegebenDurch = null;
            }

            if (FreigegebenAm != null)
            {
                // Formats the release date as day.month.year with four-digit year.
                freigabe._freigegebenAm = FreigegebenAm.Value.ToString("dd.MM.yyyy") ?? "";
            }
            else
            {
                freigabe._freigegebenAm = null;
            }

            Freigabe = freigabe;

            // Status_HatDifferenz and Status_NochEtwasZuErledigen read through Status, so they are
            // raised explicitly; the Status setter notifies only Status itself.
            RaisePropertyChanged(nameof(Status_HatDifferenz));
            RaisePropertyChanged(nameof(Status_NochEtwasZuErledigen));

            StringBuilder pushInfo = new StringBuilder();
            if (IstDifferenz)
            {
                if (KopfFull?.GutschriftFull != null)
                {
                    // For credit and debit notes, the head value is NettoPreis and the positions
                    // value is NettoPreis - NettoWert. For example, 120 and 20 give 120 and 100. A
                    // GutschriftTyp outside these two cases appends nothing.
                    switch (KopfFull.GutschriftFull.Typ)
                    {
                        case GutschriftTyp.Gutschrift:
                            pushInfo.AppendFormat("Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!\nWert laut Gutschrift: {0:#,0.00}\nWert laut Gutschriftpositionen: {1:#,0.00}\n \n", NettoPreis, (NettoPreis - NettoWert));
                            break;
                        case GutschriftTyp.Lastschrift:
                            pushInfo.AppendFormat("Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!\nWert laut Lastschrift: {0:#,0.00}\nWert laut Lastschriftpositionen: {1:#,0.00}\n \n", NettoPreis, (NettoPreis - NettoWert));
                            break;
                    }
                }
                else
                {
                    // Without a credit note on the full head, including when KopfFull is null, the
                    // delivery-note wording is used with the same two values.
                    pushInfo.AppendFormat("Bitte kontaktieren Sie Ihre Bridalin-Kundenbetreuer*in!\nWert laut Lieferscheinkopf: {0:#,0.00}\nWert laut Lieferscheinpositionen: {1:#,0.00}\n \n", NettoPreis, (NettoPreis - NettoWert));

                }
            }
            if (IstDifferenzBuchungsdaten)
            {
                if (KopfFull?.GutschriftFull != null)
                {
                    // Only applies when the full head carries a credit note; the amount shown is
                    // that credit note's Wert.
                    pushInfo.AppendFormat("Sofern EUR {0:#,0.00} der Nettosumme des Dokuments (rechts) entsprechen, können Sie den Beleg freigeben.\nDie Buchhaltung erhält das Dokument ohne Buchungssätze.\n\nAndernfalls wenden Sie sich bitte an die Bridalin.\n \n", KopfFull.GutschriftFull.Wert);
                }
            }
            // An amount takes precedence over a piece count. The count uses "#,#", so it prints
            // without decimals, for example 1500 as 1,500 in an English culture.
            if(BetragFolgeevidenz > 0)
            {
                pushInfo.Append("Folgeevidenz über € " + string.Format("{0:#,0.00}", BetragFolgeevidenz) + " angelegt | ");
            }
            else if (StueckFolgeevidenz > 0)
            {
                pushInfo.Append("Folgeevidenz über " + string.Format("{0:#,#}", StueckFolgeevidenz) + " Stk angelegt | ");
            }
            // Empty text yields null rather than an empty string. Otherwise the trailing separator
            // of the last segment is removed, for example "X | " becomes "X".
            Systembemerkung = pushInfo.Length > 0 ? pushInfo.Remove(pushInfo.Length - 3, 3).ToString() : null;

            // A purely numeric box loses leading zeros, for example "007" becomes "7". Any text
            // that int.TryParse rejects is shown unchanged, and that includes null.
            if(int.TryParse(Kiste, out int kisteInt))
            {
                KisteFormatted = kisteInt.ToString();
            }
            else
            {
                KisteFormatted = Kiste;
            }

            // IstZuschlag is always false here, so only IstDifferenz suppresses the PZN suffix.
            if(IstDifferenz || IstZuschlag)
            {
                BezeichnungMitPZN = Bezeichnung;
            }
            else
            {
                if(PZN != null)
                {
                    // Example: Bezeichnung "Foo" with PZN 1234 gives "Foo (PZN: 1234)"; a null PZN
                    // gives "Foo (keine PZN)".
                    BezeichnungMitPZN = Bezeichnung + " (PZN: " + PZN.ToString() + ")";
                }
                else
                {
                    BezeichnungMitPZN = Bezeichnung + " (keine PZN)";
                }
            }


            // Must come last because the search text includes Systembemerkung, which is computed
            // above.
            UpdateSuchtext();
        }

        /// <summary>
        /// Builds a space-separated, lower-cased search string from names, remarks, batches, PZN,
        /// the value difference and the surcharges. Null parts append nothing but still leave their
        /// separator. Two results are produced: one for the position alone and one that also
        /// includes the head.
        /// </summary>
        private void UpdateSuchtext()
        {
            const int splitByDecimalsGreaterThan = 1000;

            StringBuilder suchtext = new StringBuilder();
            {
                suchtext.Append(Bezeichnung);
                suchtext.Append(" ");
                suchtext.Append(FreigabeBemerkung);
                suchtext.Append(" ");
                suchtext.Append(Systembemerkung);
                suchtext.Append(" ");
                suchtext.Append(Charge);
                suchtext.Append(" ");
                suchtext.Append(Matches_Charge);
                suchtext.Append(" ");
                suchtext.Append(PZN);
                suchtext.Append(" ");

                if (Diff_Wert != null)
                {
                    suchtext.Append(Diff_Wert.Value.ToString("N2"));
                    suchtext.Append(" ");

                    // A difference of 1000 or more is added a second time with format "0.00", so
                    // it can be found both with and without group separators. For example, 1234.5
                    // yields both forms; negative values only get the N2 form.
                    if (Diff_Wert >= splitByDecimalsGreaterThan)
                    {
                        suchtext.Append(Diff_Wert.Value.ToString("0.00"));
                        suchtext.Append(" ");
                    }
                }

                if (Zuschlaege != null && Zuschlaege.Count > 0)
                {
                    // Each surcharge adds its name and its net value in N2 format.
                    Zuschlaege.ToList().ForEach(z => suchtext.Append(z.Bezeichnung + " " + z.NettoWert.ToString("N2") + " "));
                }

                // Taken before SuchtextKopf is appended, so SuchtextPosition holds only
                // position-level text while Suchtext also covers the head.
                SuchtextPosition = suchtext.ToString().ToLower();

                suchtext.Append(SuchtextKopf);
                suchtext.Append(" ");
            }

            Suchtext = suchtext.ToString().ToLower();
        }

        /// <summary>
        /// Falls back from AVP to AVPAusland and then to 0.
        /// </summary>
        public decimal AVPDisplay
        {
            get
            {
                return AVP ?? AVPAusland ?? 0;
            }
        }
        /// <summary>
        /// True whenever AVP is missing, because IstZuschlag is always false for this class.
        /// </summary>
        public bool IstAVPAusland
        {
            get
            {
                return AVP == null && IstZuschlag == false;
            }
        }
        /// <summary>
        /// Requires both the domestic and the foreign price to be present.
        /// </summary>
        public bool IstAvpKalkuliert
        {
            get
            {
                return (AVP != null && AVPAusland != null);
            }
        }
        public bool IstBilliger { get { return false; } }
        /// <summary>
        /// Matched minus expected quantity; for example, 8 matched against 10 ordered gives -2.
        /// </summary>
        public decimal Diff_Menge { get { return Matches_Menge - Menge; } }
        /// <summary>
        /// A missing matched value counts as 0, so an unmatched position's difference equals its
        /// NettoWert.
        /// </summary>
        public decimal? Diff_Wert { get { return NettoWert - Matches_Wert.GetValueOrDefault(); } }
        public decimal? Expected_Wert { get { return NettoWert; } }
        /// <summary>
        /// Release is judged by the date alone; the releasing user plays no part here.
        /// </summary>
        public bool Freigegeben { get { return FreigegebenAm != null; } }
        public string FreigabeBenutzer { get { return FreigegebenDurch?.LoginName; } }
        private bool _isBelegPinned;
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
        public bool EigeneDokumenteVorhanden
        {
            get
            {
                return false;
            }
        }
        public bool ShowDokumentStatusSymbol
        {
            get
            {
                return false;
            }
        }

        public string KisteFormatted { get; private set; }
        /// <summary>
        /// Recomputed on every read from the current system and release remarks.
        /// </summary>
        public string BemerkungBeide { get { return GetBemerkung(); } }
        public bool Status_HatDifferenz { get { return Status.HatDifferenz; } }
        public bool Status_NochEtwasZuErledigen { get { return Status.NochEtwasZuErledigen; } }

        public bool IsMergedManually
        {
            get
            {
                // True only for the two manual match types.
                return MatchTyp == AlphascheinPositionMatchTyp.ManuellerMatch_MultiAlpha
                    || MatchTyp == AlphascheinPositionMatchTyp.ManuellerMatch_DoppelterMatch;
            }
        }

        private string _suchtext;
        public string Suchtext { get { return _suchtext; } set { SetProperty(ref _suchtext, value); } }

        private string _suchtextPosition;
        public string SuchtextPosition
        {
            get { return _suchtextPosition; }
            private set { SetProperty(ref _suchtextPosition, value); }
        }

        /// <summary>
        /// Set from outside with the head's search text; a real change triggers recalculation,
        /// which rebuilds Suchtext.
        /// </summary>
        private string _suchtextKopf;
        public string SuchtextKopf
        {
            get { return _suchtextKopf; }
            set
            {
                if (SetProperty(ref _suchtextKopf, value))
                {
                    UpdateCalcedFields();
                }
            }
        }

        /// <summary>
        /// Exactly the value "0000000001" is shown as empty; any other batch is shown unchanged.
        /// </summary>
        public string ChargeDisplayed
        {
            get {
                if (Charge == "0000000001") return string.Empty;
                return Charge;
            }
        }

        /// <summary>
        /// Joins the two remarks with " | " only when both are present. For example, "A" and "B"
        /// give "A | B". With no system remark, the result is the release remark alone, or "" if
        /// that is null.
        /// </summary>
        private string GetBemerkung()
        {
            string tmp = String.Empty;
            if (!string.IsNullOrEmpty(Systembemerkung))
            {
                tmp += Systembemerkung;
                if(!string.IsNullOrEmpty(FreigabeBemerkung))
                    tmp += " | " + FreigabeBemerkung;
            }
            else
            {
                tmp += FreigabeBemerkung;
            }

            return tmp;
        }
        private string _systemBemerkung;
        public string Systembemerkung { get { return _systemBemerkung; } set { SetProperty(ref _systemBemerkung, value); } }

        private string _bezeichnungMitPZN;
        public string BezeichnungMitPZN { get { return _bezeichnungMitPZN; } set { SetProperty(ref _bezeichnungMitPZN, value); } }

        private RechnungskontrolleCommon.BelegStatus _status;
        public RechnungskontrolleCommon.BelegStatus Status { get { return _status; } set { SetProperty(ref _status, value); } }
        private RechnungskontrolleCommon.FreigabeStatus _freigabe;
        public RechnungskontrolleCommon.FreigabeStatus Freigabe { get { return _freigabe; } set { SetProperty(ref _freigabe, value); } }


        /// <summary>
        /// Decides whether two instances stand for the same position; the rule depends on ids and
        /// match types. Both instances need non-null pocos, and the head comparison in the unsaved
        /// and expected-position branches needs non-null Kopf on both.
        /// </summary>
        public bool IsSamePosition(AlphascheinPositionVM other)
        {
            // If either side is unsaved (Id 0), the position is identified by head id, PZN and
            // Typ.
            if (this.Poco.Id == 0 ||
                other.Poco.Id == 0)
            {
                return Poco.Kopf.Id == other.Poco.Kopf.Id && Poco.PZN == other.Poco.PZN && Poco.Typ == other.Poco.Typ;
            }

            bool bothOneToManyMatches = this.Poco.MatchTyp == AlphascheinPositionMatchTyp.ErweckterMatch
                && other.Poco.MatchTyp == AlphascheinPositionMatchTyp.ErweckterMatch;

            bool bothExpectedAlphaPositions = this.Poco.IstErwarteteAlphaPos && other.Poco.IstErwarteteAlphaPos
                && this.Poco.MatchTyp != AlphascheinPositionMatchTyp.ErweckterMatch
                && other.Poco.MatchTyp != AlphascheinPositionMatchTyp.ErweckterMatch;

            // Looks only at this instance's match type, so a.IsSamePosition(b) can differ from
            // b.IsSamePosition(a).
            bool oneToManyPosition = this.Poco.MatchTyp == AlphascheinPositionMatchTyp.ManuellerMatch_MultiAlpha;

            if (bothOneToManyMatches)
            {
                // Aggregierte One-To-Many Matches können sich mehrmals wiederholen
                // wenn z.B. die IST Menge nicht von mehr als einem Alpha abgedeckt wird.
                // Daher in diesem Fall noch PosNr abfragen.

                return this.Poco.PZN == other.Poco.PZN && this.Poco.PosNr == other.Poco.PosNr;
            }
            else if (bothExpectedAlphaPositions)
            {
                // Expected positions that are not ErweckterMatch are keyed like unsaved ones: head
                // id, PZN and Typ.
                return Poco.Kopf.Id == other.Poco.Kopf.Id && Poco.PZN == other.Poco.PZN && Poco.Typ == other.Poco.Typ;
            }
            else if(oneToManyPosition)
            {
                return this.Poco.PZN == other.Poco.PZN && this.Poco.PosNr == other.Poco.PosNr;
            }
            else
            {
                // In all other cases the same id must come with the same PZN, Typ and match type.
                return this.Poco.Id == other.Poco.Id && Poco.PZN == other.Poco.PZN && Poco.Typ == other.Poco.Typ && Poco.MatchTyp == other.Poco.MatchTyp;
            }
        }

        /// <summary>
        /// Requires the exact runtime type, so a derived class never compares equal to this one.
        /// </summary>
        public bool IsEqualKey(IIdentifyVM other)
        {
            if(other == null || other.GetType() != GetType())
            {
                return false;
            }

            return IsSamePosition((AlphascheinPositionVM)other);
        }

        /// <summary>
        /// Never allowed with evidences or after release. As a target (source false), only
        /// BestellMatch and ManuellerMatch_MultiAlpha qualify. As a source, some matched quantity
        /// must exist.
        /// </summary>
        public bool CanExecWeVerschieben(bool source)
        {
            return  !HatErledigteEvidenzen
                && !HatUnerledigteEvidenzen
                && FreigegebenAm == null

                &&  (!source
                     && (this.MatchTyp == AlphascheinPositionMatchTyp.BestellMatch || this.MatchTyp == AlphascheinPositionMatchTyp.ManuellerMatch_MultiAlpha)

                     || source
                     && Matches_Menge > 0);
        }

        /// <summary>
        /// Three outcomes: "" when nothing is matched, a message when evidences exist (checked
        /// before release) or the position is released, and null otherwise.
        /// </summary>
        public string CannotDrag()
        {
            if (Matches_Menge > 0)
            {
                if (HatErledigteEvidenzen || HatUnerledigteEvidenzen)
                {
                    return "Das Verschieben von Positionen mit Evidenzen ist nicht zulässig.";
                }
                else if (FreigegebenAm != null)
                {
                    return "Das Verschieben von bereits freigegebenen Positionen ist nicht zulässig.";
                }
            }
            else return "";

            return null;
        }

        public bool CanDrop()
        {
            // The drop check is the target-side variant of CanExecWeVerschieben.
            return CanExecWeVerschieben(false);
        }

        private bool _editedWhileFilterActive;
        public bool EditedWhileFilterActive
        {
            get { return _editedWhileFilterActive; }
            set { SetProperty(ref _editedWhileFilterActive, value); }
        }

        private AlphascheinVM _KopfFull;
        public AlphascheinVM KopfFull
        {
            get { return _KopfFull; }
            set
            {
                // Compares Kopf with the KopfFull held before this assignment, not with the
                // incoming value, and throws on an id mismatch.
                if (Kopf != null && KopfFull != null)
                {
                    if (Kopf.Id != KopfFull.Id)
                    {
                        throw new ArgumentException("ID von Kopf muss mit ID von KopfFull zusammenpassen.");
                    }
                }

                SetProperty(ref _KopfFull, value);
                // Recalculates even when the value did not change, since status and remarks depend
                // on the full head.
                UpdateCalcedFields_ManualPost();
            }
        }

        private bool _isMarked;
        public bool IsMarked
        {
            get
            {
                return _isMarked;
            }

            set
            {
                SetProperty(ref _isMarked, value);
            }
        }

        public string EvidenzText
        {
            get
            {
                return Bezeichnung;
            }
        }

        public bool IsKopf => false;
        public bool IsPosition => true;
        /// <summary>
        /// With no KopfFull, a position counts as a delivery-note position, not a credit-note one.
        /// </summary>
        public bool IsPosition_Alphaschein => KopfFull?.GutschriftFull == null;
        public bool IsPosition_Gutschrift => KopfFull?.GutschriftFull != null;
        public bool IstZuschlag => false;
        public bool HasBelegnummer => true;
        public string Belegnummer => Bezeichnung;
        public string BelegnummerMitTyp => Bezeichnung;
        public bool StreichPositionMarker => true;

        public bool HatVorgaenger => false;
        public JALRINIX.Client.Controls.MatchInfoTooltipContent MatchingInformation { get; set; }
        public string DataGridUseFieldLayout { get
            {
                // Manual evidence positions request a named grid layout; all others return null.
                if (IstManuelleEvidenzPosition)
                {
                    return "ManuelleEvidenzFieldLayout";
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// Prefers the full head's credit note and falls back to the full head itself; this is null
        /// when KopfFull is null.
        /// </summary>
        public IFreigabeVM BelegKopf => (IFreigabeVM)KopfFull?.GutschriftFull ?? KopfFull;
#endregion
    }
}
