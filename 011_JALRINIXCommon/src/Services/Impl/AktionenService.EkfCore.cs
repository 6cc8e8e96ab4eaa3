/*
 * Projects how many units of an article, keyed by PZN, are needed for a stock-up period and how
 * many months a stock lasts. Both use monthly sales from the month one year before the base date
 * through the base month, scaled by a growth factor and merged with the sales of alternative PZNs.
 * PZNInfoEntry builds that series lazily on first access and caches it together with the derived
 * stock-up quantity. EkfAlgorithm groups contract positions by PZN, runs the position steps once
 * and the Mischgruppe steps per group, and returns its PZNInfoEntry map; it also works out how
 * much more must be bought to reach a position's next tier.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        public class PZNInfoEntry
        {
            private readonly int _PZN;
            private readonly EinstellungenAktionenPoco _ekfEinstellungen;
            private readonly DateTime _ekfBasisDatum;
            /// <summary>
            /// Sales records per PZN; each record covers one year, and its monthly values are read
            /// by month number 1 to 12.
            /// </summary>
            private readonly ImmutableDictionary<int, List<AbsatzstatistikPoco>> _absatzstatistik;
            /// <summary>
            /// Further PZNs whose sales are added into this article's monthly series; null means
            /// none are added.
            /// </summary>
            private readonly ImmutableList<int>? _alternativenPZNListe;

            public PZNInfoEntry(int pzn, EinstellungenAktionenPoco ekfEinstellungen, DateTime ekfBasisDatum, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, int vorrat, ImmutableList<int>? alternativenPZNListe)
            {
                this._PZN = pzn;
                this._ekfEinstellungen = ekfEinstellungen;
                this._ekfBasisDatum = ekfBasisDatum;
                this._absatzstatistik = absatzstatistik;
                this.Vorrat = vorrat;
                this._alternativenPZNListe = alternativenPZNListe;
                // Null marks both cached values as not yet computed; the getters fill them on
                // first read and keep them for the object's lifetime.
                _mengeAbsatzBevorratungszeitraum = null;
                _absatzMitSteigerung = null;
            }

            public int Vorrat { get; }
            private ImmutableDictionary<int, decimal>? _absatzMitSteigerung;

            /// <summary>
            /// Monthly sales keyed as year*100+month, each already multiplied by
            /// Absatzsteigerungsfaktor; months with no statistic record are absent, so the map can
            /// hold fewer than 13 entries or none.
            /// </summary>
            public ImmutableDictionary<int, decimal> AbsatzMitSteigerung
            {
                get
                {
                    if (this._absatzMitSteigerung is null)
                        _absatzMitSteigerung = this.GetAbsatzMitSteigerung(this._absatzstatistik);
                    return _absatzMitSteigerung;
                }
            }
            private int? _mengeAbsatzBevorratungszeitraum;
            public int MengeAbsatzBevorratungszeitraum
            {
                get
                {
                    if (_mengeAbsatzBevorratungszeitraum is null)
                        _mengeAbsatzBevorratungszeitraum = this.GetAbsatzForBevorratung();

                    return _mengeAbsatzBevorratungszeitraum.Value;
                }
            }

            /// <summary>
            /// Berechnung der benötigten Bevorratungsmenge aus Absatzwerten der Vergangenheit.
            /// </summary>
            /// <returns>Bevorratungsmenge.</returns>
            public int MengeBevorratung
            {
                // Demand not covered by the current stock, floored at 0: a projected demand of 40
                // with Vorrat 25 gives 15, and with Vorrat 55 gives 0.
                get { return Math.Max(0, this.MengeAbsatzBevorratungszeitraum - this.Vorrat); }
            }

            /// <summary>
            /// Berechnet die Lagerreichweite.
            /// </summary>
            /// <param name="zusatzMenge">Die zusätzliche Menge (des Kontrakts) zum Vorrat.</param>        
            /// <param name="forEkfCalculation">Ob die Berechnung für die Ekf-Berechnung ist (wenn false und Vorrat negativ wird 0 zurückgegeben).</param>
            /// <returns>Lagerreichweite und ob aus die Absatz-Daten von den letzte 12 Monaten Daten hat.</returns>
            public (bool HasAbsatzInfo, decimal Lagerreichweite) GetLagerreichweite(int zusatzMenge, bool forEkfCalculation)
            {
                // For the Ekf calculation a negative stock is ignored, so only the additional
                // quantity is measured.
                if (forEkfCalculation && this.Vorrat < 0)
                    return GetLagerreichweiteFor(zusatzMenge);

                // If stock plus addition is 0 or less the walk does not run, giving (true, 0)
                // whenever any sales exist.
                return GetLagerreichweiteFor(this.Vorrat + zusatzMenge);
            }

            private (bool HasAbsatzInfo, decimal Lagerreichweite) GetLagerreichweiteFor(decimal calcVorrat)
            {
                // Without positive total sales no coverage can be measured, so the result is
                // flagged as having no sales info.
                if (AbsatzMitSteigerung.Sum(a => a.Value) <= 0m)
                    return (false, 0);

                decimal mengeIm1Jahr = 0m;

                var yearBefore = _ekfBasisDatum.AddYears(-1);
                var fromYear = yearBefore.Year;
                var fromMonth = yearBefore.Month;

                // Share of the base month already elapsed, e.g. day 15 of a 30-day month gives
                // 0.5.
                decimal anteilAktMonat = Convert.ToDecimal(_ekfBasisDatum.Day) /
                                         Convert.ToDecimal(DateTime.DaysInMonth(_ekfBasisDatum.Year, _ekfBasisDatum.Month));

                var counter = 0;
                // Consumes the stock month by month and counts covered months; the 10000 cap ends
                // the loop when consumption per cycle is zero.
                while (calcVorrat > 0m && counter < 10000)
                {
                    // Walks the entries in the dictionary's enumeration order and wraps around
                    // with the modulo once all have been used.
                    var val = this.AbsatzMitSteigerung.ElementAt(counter % AbsatzMitSteigerung.Count).Value;
                    decimal anteilMengeIm1Jahr = 1m;

                    // The first month counts only its remaining share, both in quantity consumed
                    // and in months credited.
                    if (counter == 0)
                    {
                        val *= (1 - anteilAktMonat);
                        anteilMengeIm1Jahr = (1 - anteilAktMonat);
                    }

                    if (calcVorrat >= val)
                        calcVorrat -= val;
                    else
                    {
                        // The month that exhausts the stock is credited only for the fraction the
                        // remaining stock covers.
                        anteilMengeIm1Jahr *= (calcVorrat / val);
                        calcVorrat = 0;
                    }

                    counter++;

                    mengeIm1Jahr += anteilMengeIm1Jahr;
                }

                // Example with share 0.5, every month 10 and stock 22: first month consumes 5 (0.5
                // months), second 10 (1.5), third covers 7 of 10, giving 2.2.
                return (true, Math.Round(mengeIm1Jahr, 3));
            }

            private int GetAbsatzForBevorratung()
            {
                // A stock-up time of zero needs no quantity, and the sales series is then never
                // built here.
                if (_ekfEinstellungen.Bevorratungszeit == 0m)
                    return 0;

                decimal mengeIm1Jahr = 0m;

                var yearBefore = this._ekfBasisDatum.AddYears(-1);
                // The period starts one year before the base date and spans Bevorratungszeit
                // months counted as 30 days each; fractional values are allowed.
                var bevorratungszeitraum = yearBefore.AddDays((double)(_ekfEinstellungen.Bevorratungszeit * 30));

                // Keys use the same year*100+month form as AbsatzMitSteigerung so ranges can be
                // compared numerically.
                var fromMonthKey = (yearBefore.Year * 100) + yearBefore.Month;
                var toMonthKey = (bevorratungszeitraum.Year * 100) + bevorratungszeitraum.Month;

                if (fromMonthKey != toMonthKey)
                {
                    // Example: base date 10 March, Bevorratungszeit 2 gives 10 March to 9 May of
                    // the prior year; March counts 21/31, April fully, May 9/31.
                    decimal anteilAktMonat = 1m - (Convert.ToDecimal(_ekfBasisDatum.Day) /
                                              Convert.ToDecimal(DateTime.DaysInMonth(_ekfBasisDatum.Year, _ekfBasisDatum.Month)));

                    mengeIm1Jahr += this.AbsatzMitSteigerung.Where(x => x.Key == fromMonthKey).Sum(val => val.Value * anteilAktMonat);
                    // Months strictly between the first and last month count in full.
                    mengeIm1Jahr += this.AbsatzMitSteigerung.Where(x => x.Key > fromMonthKey && x.Key < toMonthKey).Sum(val => val.Value);

                    var anteilLetztesMonat = Convert.ToDecimal(bevorratungszeitraum.Day) / Convert.ToDecimal(DateTime.DaysInMonth(bevorratungszeitraum.Year, bevorratungszeitraum.Month));
                    mengeIm1Jahr += this.AbsatzMitSteigerung.Where(x => x.Key == toMonthKey).Sum(val => val.Value * anteilLetztesMonat);
                }
                else
                {
                    // When the period lies within one month, only the covered share counts, which
                    // is the remaining share plus the elapsed share minus one.
                    var anteilAktMonat = 1 - Convert.ToDecimal(this._ekfBasisDatum.Day) / Convert.ToDecimal(DateTime.DaysInMonth(this._ekfBasisDatum.Year, this._ekfBasisDatum.Month));
                    var anteilLetztesMonat = Convert.ToDecimal(bevorratungszeitraum.Day) /
                                             Convert.ToDecimal(DateTime.DaysInMonth(bevorratungszeitraum.Year, bevorratungszeitraum.Month));

                    // For a period within one month the weight reduces to the end day's share
                    // minus the start day's share of that month.
                    mengeIm1Jahr += this.AbsatzMitSteigerung.Where(x => x.Key == fromMonthKey).Sum(val => val.Value * (anteilAktMonat + anteilLetztesMonat - 1));
                }

                // Math.Round uses banker's rounding by default, so an exact .5 rounds to the even
                // integer.
                return (int)Math.Round(mengeIm1Jahr);
            }

            private ImmutableDictionary<int, decimal> GetAbsatzMitSteigerung(ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik)
            {
                var pzn = this._PZN;
                var eDate = this._ekfBasisDatum.AddYears(-1);

                // Example: base date June 2024 gives keys 202306 through 202406, thirteen months
                // inclusive.
                var fromMonthKey = (eDate.Year * 100) + eDate.Month;
                var toMonthKey = (this._ekfBasisDatum.Year * 100) + this._ekfBasisDatum.Month;

                var valuesDict = new Dictionary<int, decimal>(13);
                // The main PZN is added first, then each alternative; values for the same month
                // key are summed.
                AddAbsatzToValuesDict(ref valuesDict, pzn, eDate, fromMonthKey, toMonthKey, absatzstatistik);
                // Add all alternativ PZNs to valuesDict
                if (this._alternativenPZNListe is not null)
                {
                    foreach (var altPzn in this._alternativenPZNListe)
                        AddAbsatzToValuesDict(ref valuesDict, altPzn, eDate, fromMonthKey, toMonthKey, absatzstatistik);
                }

                return valuesDict.ToImmutableDictionary();
            }

            private void AddAbsatzToValuesDict(ref Dictionary<int, decimal> valuesDict, int pzn, DateTime startDate, int fromMonthKey, int toMonthKey, ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik)
            {
                // A PZN without statistics contributes nothing.
                if (absatzstatistik.ContainsKey(pzn))
                {
                    // Only records from the start year onward are used; the key range check below
                    // trims months outside the window.
                    var absStat = absatzstatistik[pzn].Where(a => a.Jahr >= startDate.Year).OrderBy(a => a.Jahr).ToList();
                    for (int i = 0; i < absStat.Count; i++)
                    {
                        var val = absStat[i];
                        for (int a = 1; a <= 12; a++)
                        {
                            var key = (val.Jahr * 100) + a;
                            if (key >= fromMonthKey && key <= toMonthKey)
                            {
                                // Accumulates rather than overwrites, so duplicate year records
                                // and alternative PZNs add up per month.
                                if (valuesDict.TryGetValue(key, out var currVal))
                                    valuesDict[key] = currVal + (decimal)val.GetAbsatzForMonth(a).GetValueOrDefault() * this._ekfEinstellungen.Absatzsteigerungsfaktor;
                                else
                                    valuesDict.Add(key, (decimal)val.GetAbsatzForMonth(a).GetValueOrDefault() * this._ekfEinstellungen.Absatzsteigerungsfaktor);
                            }
                        }
                    }
                }
            }
        }

        private partial class EkfAlgorithm
        {
            private readonly ILogger _logger;
            private readonly EinstellungenAktionenPoco _ekfEinstellungen;
            private readonly Func<ImmutableList<KontraktPoco>, int, TempModel, HashSet<AktionenAuftragPoco>> _calculateRabatt;
            private readonly Action<AktionsModel, TempModel, HashSet<AktionenAuftragPoco>> _determineGlobalRabatt;

            private readonly Dictionary<int, Dictionary<int, List<KontraktPositionPoco>>> _kpsByPZNAndQuantity = new();
            private readonly Dictionary<MischgruppePoco, Dictionary<KontraktPositionPoco, (int quantity, decimal value)>> _quantitiesByMgAndKP = new();
            /// <summary>
            /// Returned by CalculateEkf as this same instance, not a copy.
            /// </summary>
            private readonly Dictionary<int, PZNInfoEntry> _pznInfos = new();

            private ImmutableDictionary<int, ImmutableList<KontraktPoco>> _pzn2Kontrakte = ImmutableDictionary<int, ImmutableList<KontraktPoco>>.Empty;

            public EkfAlgorithm(ILogger logger, EinstellungenAktionenPoco ekfEinstellungen, Func<ImmutableList<KontraktPoco>, int, TempModel, HashSet<AktionenAuftragPoco>> calculateRabatt, Action<AktionsModel, TempModel, HashSet<AktionenAuftragPoco>> determineGlobalRabatt)
            {
                this._logger = logger;
                this._ekfEinstellungen = ekfEinstellungen;
                this._calculateRabatt = calculateRabatt;
                this._determineGlobalRabatt = determineGlobalRabatt;
            }

            public Dictionary<int, PZNInfoEntry> CalculateEkf(AktionenSessionPoco session, AktionsModel aktionsModel,
                ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik, ImmutableDictionary<int, List<AktionenBestellInfoPoco>> bestellInfos,
                ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Haupt, List<AktionenAlternativeInSessionPoco> Alternativen)> alternativen)
            {
                // Maps each PZN to the distinct contracts that contain a position for it; assigned
                // before the steps below so they can read it.
                _pzn2Kontrakte = aktionsModel.Kontrakte.SelectMany(k => k.KontraktPositionen).GroupBy(kp => kp.PZN)
                    .ToImmutableDictionary(k => k.Key, k => k.Select(kp => kp.ZuKontrakt).Distinct().ToImmutableList());
                var kpsByPZN = aktionsModel.Kontrakte.SelectMany(k => k.KontraktPositionen).GroupBy(kp => kp.PZN)
                    .ToImmutableDictionary(k => k.Key, k => k.ToImmutableList());

                // The position steps run once for all contracts before any Mischgruppe is
                // processed.
                BerechneKPMengen(session, aktionsModel.Kontrakte, absatzstatistik, bestellInfos, kpsByPZN, alternativen);
                BerechneKPEkf(aktionsModel);

                // Each Mischgruppe is processed in turn, quantities first and then its Ekf, in
                // contract order.
                foreach (var mg in aktionsModel.Kontrakte.SelectMany(k => k.Mischgruppen))
                {
                    BerechneMGMengen(mg, kpsByPZN);
                    BerechneMGEkf(aktionsModel, mg);
                }

                return this._pznInfos;
            }



            private int CalcBestellMengeWithKPStaffeln(KontraktPositionPoco kp)
            {
                int staffelErfüllungsMenge = 0;

                // For contracts of period Auftrag the already purchased quantity and value are
                // ignored, so every tier is measured from zero.
                var einkaufFaktor = kp.ZuKontrakt.Periode == KontraktPeriodeEnum.Auftrag ? 0 : 1;
                // Only tiers of the position itself count; tiers bound to a Mischgruppe condition
                // or valid only for the session are skipped.
                var staffeln = kp.Staffeln.Where(s => s.ZuMGKondition == null && !s.OnlyForSession).ToList();

                // Picks the smallest quantity tier still above what was bought; tiers without a
                // Staffelmenge never match because the lifted comparison with null is false.
                var staff = staffeln.Where(s => s.Staffelmenge > (s.ZuKPKondition.EinkaufMenge * einkaufFaktor))
                    .OrderBy(s => s.Staffelmenge.Value).FirstOrDefault();

                // Value tiers are considered only when no quantity tier remains.
                if (staff is null)
                    staff = staffeln.Where(s => s.Staffelwert > (s.ZuKPKondition.EinkaufWert * einkaufFaktor))
                    .OrderBy(s => s.Staffelwert.Value).FirstOrDefault();

                if (staff is { })
                {
                    // Quantity tiers need the missing units directly; value tiers divide the
                    // missing value by AEP and round up, e.g. 500 minus 120 over AEP 40 is 9.5,
                    // giving 10, and an AEP of zero makes the decimal division throw.
                    if (staff.Staffelmenge != null)
                        staffelErfüllungsMenge = staff.Staffelmenge.Value - staff.ZuKPKondition.EinkaufMenge * einkaufFaktor;
                    else if (staff.Staffelwert != null)
                        staffelErfüllungsMenge = (int)Math.Ceiling((staff.Staffelwert.Value - staff.ZuKPKondition.EinkaufWert * einkaufFaktor) /
                                                      kp.AEP);

                    // Staffel nur erfüllen, wenn Maximalmenge nicht überschritten wird
                    // -> 0 zurückgeben, da dann die Staffel nicht erfüllt wird
                    // Staffelerfüllung wäre durch die KP-Maximalmenge sowieso nicht möglich
                    if (kp.Maximalmenge.HasValue && staffelErfüllungsMenge + kp.EinkaufMenge > kp.Maximalmenge.Value)
                        staffelErfüllungsMenge = 0;
                }

                // Zero means no reachable tier, either because none is left or because meeting it
                // would exceed the position's Maximalmenge.
                return staffelErfüllungsMenge;
            }
        }
    }
}
