/*
 * Builds the inputs for the Ekf score of contract positions and computes that score.
 * PrepareForEkfKalkulation widens the contracts of one PZN by the contracts reachable through
 * mixed groups. BerechneKPMengen then fills the shared tables _pznInfos, _kpsByPZNAndQuantity and
 * _quantitiesByMgAndKP with stock and order quantities per PZN and position. GetEkf turns discount
 * increase, purchase value and stock reach into one number, bounded by MAX_EKF. TempModel holds
 * per-group and per-position picks of a Staffel and a planned discount in change-aware
 * dictionaries.
 */
using ElroZo;
using QUAVABEX.Collections;
using QUAVABEX.Logging;
using JALRINIX.Clients.SyncService;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace JALRINIX.Common.Services.Impl
{
//  ReSharper disable ClassCannotBeInstantiated

  public partial class AktionenService : IAktionenService
  {
    private partial class EkfAlgorithm
    {
      /// <summary>
      /// Upper bound returned in place of any larger computed score.
      /// </summary>
      private const decimal MAX_EKF = 1_000_000_000;
      /// <summary>
      /// Returned by GetEkf when the computation throws.
      /// </summary>
      private const decimal ERROR_EKF = -1_000_000_000;

      /// <summary>
      /// With no contracts for the PZN, returns the model's own contracts and the unchanged model;
      /// otherwise both results carry the widened contract list.
      /// </summary>
      private (ImmutableList<KontraktPoco> Kontrakte, AktionsModel AktionsModel) PrepareForEkfKalkulation(AktionsModel aktionsModel, int pzn)
      {
        if (!_pzn2Kontrakte.TryGetValue(pzn, out ImmutableList<KontraktPoco> kontrakte))
        {
          _logger.LogWarning($"PrepareForEkfKalkulation: Für PZN {pzn} wurden keine Kontrakte gefunden!");
          return (aktionsModel.Kontrakte, aktionsModel);
        }

        // The key comparer makes contracts equal by key count once, here and in the Union below.
        HashSet<KontraktPoco> mischgruppenKontrakte = new HashSet<KontraktPoco>(KontraktPoco.KeyEqComparer);
        // For every same-article entry that belongs to a mixed group, walks all positions of that
        // group and collects the contract of each of their same-article entries.
        foreach (var kp in kontrakte.SelectMany(k => k.KontraktPositionen).SelectMany(k => k.SameArtikel).Where(k => k.TeilVonMg!=null))
          foreach (var mgKp in kp.TeilVonMg.Positionen)
            foreach (var sameArtikel in mgKp.SameArtikel)
              mischgruppenKontrakte.Add(sameArtikel.ZuKontrakt);

        kontrakte = kontrakte.Union(mischgruppenKontrakte, KontraktPoco.KeyEqComparer).ToImmutableList();

        // Only the contract list changes; orders and order discounts are taken over from the given
        // model.
        AktionsModel newAktionsModel = new AktionsModel(kontrakte, aktionsModel.Auftraege, aktionsModel.Auftrag2AuftragRabatte);

        return (kontrakte, newAktionsModel);
      }

      private void BerechneKPMengen(AktionenSessionPoco session, ImmutableList<KontraktPoco> kontrakte,
        ImmutableDictionary<int, List<AbsatzstatistikPoco>> absatzstatistik,
        ImmutableDictionary<int, List<AktionenBestellInfoPoco>> bestellInfos,
        ImmutableDictionary<int, ImmutableList<KontraktPositionPoco>> pznsWithKPsForEkf,
        ImmutableDictionary<int, (AktionenAlternativeInSessionPoco Artikel, List<AktionenAlternativeInSessionPoco> Alternativen)> alternativen)
      {
        foreach (var pznWithKps in pznsWithKPsForEkf)
        {
          _kpsByPZNAndQuantity.Add(pznWithKps.Key, new Dictionary<int, List<KontraktPositionPoco>>());

          // Takes the stock of the first position for the PZN, or 0 when the list is empty.
          int aktuellerBestand = pznWithKps.Value.FirstOrDefault()?.Lagerstand ?? 0;

          if (bestellInfos.ContainsKey(pznWithKps.Key))
          {
            // Adds every order info not yet delivered, e.g. stock 10 with open orders of 5 and 3
            // gives 18.
            aktuellerBestand +=
              bestellInfos[pznWithKps.Key].Where(b => b.Typ != AktionenBestellInfoTyp.Geliefert)
                                          .Sum(b => b.Menge);
          }

          var alternativenPzns = new List<int>();
          if (alternativen.TryGetValue(pznWithKps.Key, out var alternativeInfo))
          {
            // Skips an entry for the PZN itself so its stock and orders are not counted twice.
            foreach (var alternative in alternativeInfo.Alternativen.Where(a => a.PZN != pznWithKps.Key))
            {
              aktuellerBestand += alternative.Lagerstand;
              if (bestellInfos.ContainsKey(alternative.PZN))
              {
                aktuellerBestand +=
                  bestellInfos[alternative.PZN].Where(b => b.Typ != AktionenBestellInfoTyp.Geliefert)
                                               .Sum(b => b.Menge);
              }

              alternativenPzns.Add(alternative.PZN);
            }
          }
          // The entry is built from the summed stock of the PZN and its alternatives.
          PZNInfoEntry pznInfoEntry = new PZNInfoEntry(pznWithKps.Key, _ekfEinstellungen, session.Start, absatzstatistik, aktuellerBestand, alternativenPzns.ToImmutableList());
          _pznInfos.Add(pznWithKps.Key, pznInfoEntry);
          foreach (var kp in pznWithKps.Value)
          {
            int qtyKp = 0;

            // The Staffel-based quantity wins; the stock-based quantity is only used when it is
            // zero or less.
            qtyKp = CalcBestellMengeWithKPStaffeln(kp);
            if (qtyKp <= 0)
            {
              qtyKp = CalcBestellMengeWithBevorratung(pznInfoEntry.MengeBevorratung, kp);
              // Positions in a mixed group get one unit more on the stock-based path, e.g. 4
              // becomes 5.
              if (kp.TeilVonMg != null && qtyKp > 0)
                qtyKp++;
            }

            // Positions with a positive quantity are grouped by PZN and quantity; the rest get an
            // Ekf of 0 and no group.
            if (qtyKp > 0)
              _kpsByPZNAndQuantity[kp.PZN].GetValueOrAddNew(qtyKp).Add(kp);
            else
              kp.Ekf = 0;

            // Mixed-group positions are recorded even with quantity 0, with value quantity times
            // AEP, e.g. 5 × 2.40 = 12.00.
            if (kp.TeilVonMg != null)
              _quantitiesByMgAndKP.GetValueOrAddNew(kp.TeilVonMg)[kp] = (qtyKp, qtyKp * kp.AEP);
          }
        }
      }

      /// <summary>
      /// Score = RSG·rabattsteigerung^RSE / (EWG·einkaufswert^EWE · LRG·lagerreichweite^LRE); 0 and
      /// -1 mark cases that are not computed.
      /// </summary>
      private decimal GetEkf(bool calcForMG, KontraktPositionPoco kp, MischgruppePoco mg, PZNInfoEntry pznInfoEntry, EinstellungenAktionenPoco ekfSetup, int menge, decimal rabattsteigerung, decimal einkaufswert, (bool hasValue, decimal lagerreichweite) lagerreichweite)
      {
        // A present reach of 0 becomes 0.001 so it passes the zero check below; only a missing
        // reach keeps 0.
        if (lagerreichweite.hasValue && lagerreichweite.lagerreichweite == decimal.Zero) {
          lagerreichweite.lagerreichweite = 0.001m;
        }
        // A zero result is given when the discount increase is not positive or the reach is zero,
        // each only while its exponent is non-zero.
        if ((rabattsteigerung <= decimal.Zero && ekfSetup.RSE != decimal.Zero) ||
            (lagerreichweite.lagerreichweite == decimal.Zero && ekfSetup.LRE != decimal.Zero))
          return decimal.Zero;

        // for mg: if parameter einkaufswert is 0 but settings ewe != 0 don't calc
        if (einkaufswert == decimal.Zero && ekfSetup.EWE != decimal.Zero && calcForMG)
        {
          _logger.LogInformation($"Ekf: Kontrakt: {kp.ZuKontrakt.Bezeichnung} MG: {mg?.Bezeichnung ?? "-"} Artikelbezeichnung: {kp.Bezeichnung} PZN: {kp.PZN} | Menge: {menge} | Vorrat: {pznInfoEntry.Vorrat} | Absatz (mit Steigerung): {pznInfoEntry.MengeAbsatzBevorratungszeitraum} | Rabattsteigerung: {rabattsteigerung} Einkaufswert: {einkaufswert}" + $" Lagerreichweite {lagerreichweite}");
          // Signals that a mixed-group score needs a purchase value that is missing.
          return -1M;
        }

        try
        {
          // Example with all factors and exponents 1: rabattsteigerung 0.1, einkaufswert 100,
          // reach 2 gives 0.1 / (100 · 2) = 0.0005.
          double rs = ((double)ekfSetup.RSG) * Math.Pow((double)rabattsteigerung, (double)ekfSetup.RSE);
          double ew = ((double)ekfSetup.EWG) * Math.Pow((double)einkaufswert, (double)ekfSetup.EWE);
          double lr = ((double)ekfSetup.LRG) * Math.Pow((double)lagerreichweite.lagerreichweite, (double)ekfSetup.LRE);
          double ekf = rs / (ew * lr);
          // Converting NaN, infinity or a value beyond the decimal range throws, so such results
          // end in the catch and yield ERROR_EKF.
          decimal result = (decimal)(ekf);
          // Only values above the bound are capped, and a warning logs all inputs and partial
          // terms.
          if (result > MAX_EKF) {
            _logger.LogWarning($"Ekf-Maximalwert überschritten: Kontrakt: {kp.ZuKontrakt.Bezeichnung} MG: {mg?.Bezeichnung ?? "-"} Artikelbezeichnung: {kp.Bezeichnung} PZN: {kp.PZN} | Menge: {menge} | Vorrat: {pznInfoEntry.Vorrat} | Absatz (mit Steigerung): {pznInfoEntry.MengeAbsatzBevorratungszeitraum} | Rabattsteigerung: {rabattsteigerung} Einkaufswert: {einkaufswert}" 
              + $" Lagerreichweite {lagerreichweite} | RS: {rs} EW: {ew} LR: {lr} ekf: {ekf}");
            return MAX_EKF;
          }
          return result;
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, $"Fehler bei Ekf-Berechnung: Kontrakt: {kp.ZuKontrakt.Bezeichnung} MG: {mg?.Bezeichnung ?? "-"} Artikelbezeichnung: {kp.Bezeichnung} PZN: {kp.PZN} | Menge: {menge} | Vorrat: {pznInfoEntry.Vorrat} | Rabattsteigerung: {rabattsteigerung} Einkaufswert: {einkaufswert}" + $" Lagerreichweite {lagerreichweite} | Setup: {ekfSetup}");
        }
        return ERROR_EKF;
      }
    }

    private partial class TempModel
    {
      private readonly bool _isInitialModel;
      /// <summary>
      /// Per mixed group, the chosen Staffel and the planned discount.
      /// </summary>
      private readonly DictionaryChangeAware<MischgruppePoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)> _mgModel;
      /// <summary>
      /// Per contract position, the chosen Staffel and the planned discount.
      /// </summary>
      private readonly DictionaryChangeAware<KontraktPositionPoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)> _kpModel;
      public ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>> Auftrag2AuftragRabatte { get; }

      /// <summary>
      /// Both dictionaries are wrapped for change tracking; a null for either of them or for the
      /// order discounts throws ArgumentNullException.
      /// </summary>
      private TempModel(bool isInitialModel, Dictionary<MischgruppePoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)> mgModel, 
        Dictionary<KontraktPositionPoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)> kpModel, 
        ImmutableDictionary<AktionenAuftragPoco, ImmutableList<AktionenAuftragRabattPoco>> auftrag2AuftragRabatte)
      {
        _isInitialModel = isInitialModel;
        _mgModel = new DictionaryChangeAware<MischgruppePoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)>(mgModel ?? throw new ArgumentNullException(nameof(mgModel)));
        _kpModel = new DictionaryChangeAware<KontraktPositionPoco, (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant)>(kpModel ?? throw new ArgumentNullException(nameof(kpModel)));
        Auftrag2AuftragRabatte = auftrag2AuftragRabatte ?? throw new ArgumentNullException(nameof(auftrag2AuftragRabatte));
      }
    }
  }

//  ReSharper restore ClassCannotBeInstantiated
}
