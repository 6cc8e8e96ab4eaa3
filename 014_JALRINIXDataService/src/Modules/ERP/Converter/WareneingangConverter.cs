/*
 * Converts versioned incoming-goods DTOs into WareneingangPoco headers with their position lists.
 * Each header overload normalizes the text fields, stamps the local creation time and flattens its
 * positions through a position overload. It then sums the position quantities into the header.
 * Each position overload picks ordered or received quantity by isRueckstand. It then splits the
 * position into one row per further batch, so the rows' quantities and values still add up to the
 * source position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class WareneingangConverter
    {
        public static WareneingangPoco Convert(WareneingangDtoV3 dto, bool isRueckstand)
        {
            // Null supplier, IDF or GHKennung become empty strings; GHKennung is also upper-cased
            // with invariant culture. DatumErstellt is the local clock at conversion time, not a
            // DTO value.
            WareneingangPoco we = new WareneingangPoco()
            {
                Vorgangsnummer = dto.VorgangsNummer,
                DatumErstellt = DateTime.Now,
                WawiBearbeitetAm = dto.BearbeitetAm,
                LieferantenName = dto.Lieferant?.Trim() ?? String.Empty,
                IDF = dto.IDF?.Trim() ?? String.Empty,
                GHKennung = dto.GHKennung?.Trim().ToUpperInvariant() ?? String.Empty,
                IstDirektbestellung = dto.IstDirektbestellung,
                Positionen = dto.Positionen.SelectMany(d => Convert(d, isRueckstand)).ToList(),
                Auftragsnummer = dto.AuftragsNummer
            };

            // With no positions, Menge and Wert are not set here and keep the poco's own defaults.
            // Because position rows come from splits, this sum equals the summed source
            // quantities.
            if (we.Positionen.Any())
            {
                we.Menge = we.Positionen.Sum(wep => wep.Menge);
                we.Wert = -1;
            }

            return we;
        }

        /// <summary>
        /// Same as the V3 header except that no Auftragsnummer is set.
        /// </summary>
        public static WareneingangPoco Convert(WareneingangDtoV1 dto, bool isRueckstand)
        {
            WareneingangPoco we = new WareneingangPoco()
            {
                Vorgangsnummer = dto.VorgangsNummer,
                DatumErstellt = DateTime.Now,
                WawiBearbeitetAm = dto.BearbeitetAm,
                LieferantenName = dto.Lieferant?.Trim() ?? String.Empty,
                IDF = dto.IDF?.Trim() ?? String.Empty,
                GHKennung = dto.GHKennung?.Trim().ToUpperInvariant() ?? String.Empty,
                IstDirektbestellung = dto.IstDirektbestellung,
                Positionen = dto.Positionen.SelectMany(d => Convert(d, isRueckstand)).ToList()
            };

            if (we.Positionen.Any())
            {
                we.Menge = we.Positionen.Sum(wep => wep.Menge);
                we.Wert = -1;
            }

            return we;

        }

        /// <summary>
        /// Same as the V3 header, including Auftragsnummer.
        /// </summary>
        public static WareneingangPoco Convert(WareneingangDtoV2 dto, bool isRueckstand)
        {
            WareneingangPoco we = new WareneingangPoco()
            {
                Vorgangsnummer = dto.VorgangsNummer,
                DatumErstellt = DateTime.Now,
                WawiBearbeitetAm = dto.BearbeitetAm,
                LieferantenName = dto.Lieferant?.Trim() ?? String.Empty,
                IDF = dto.IDF?.Trim() ?? String.Empty,
                GHKennung = dto.GHKennung?.Trim().ToUpperInvariant() ?? String.Empty,
                IstDirektbestellung = dto.IstDirektbestellung,
                Positionen = dto.Positionen.SelectMany(d => Convert(d, isRueckstand)).ToList(),
                Auftragsnummer = dto.AuftragsNummer
            };

            if (we.Positionen.Any())
            {
                we.Menge = we.Positionen.Sum(wep => wep.Menge);
                we.Wert = -1;
            }

            return we;

        }

        /// <summary>
        /// Example: Menge 10, rabatt 2, WertAep 80, batches [A, (B,3), (C,4)]. The divisor is 8. B
        /// gets Menge 3, rabatt 2 and value (3-2)*80/8=10, leaving the first row at 7/0/70. C gets
        /// Menge 4, rabatt 0 and value 40, leaving the first row at 3/0/30. Totals stay 10 and 80.
        /// </summary>
        public static List<WareneingangPositionPoco> Convert(WareneingangPositionDtoV3 dto, bool isRueckstand)
        {
            List<WareneingangPositionPoco> result = new List<WareneingangPositionPoco>();
            // For a backlog (isRueckstand) the ordered quantity is used and natural rabatt is
            // forced to 0; otherwise the received quantity is used. A null quantity becomes 0.
            // Charge is the first batch's id, or null when the batch list is null or empty.
            WareneingangPositionPoco wep = new WareneingangPositionPoco()
            {
                PZN = dto.PZN,
                Bezeichnung = dto.Bezeichnung,
                Menge = isRueckstand ? dto.MengeBestellt ?? 0 : dto.MengeWareneingang ?? 0,
                NaturalrabattMenge = isRueckstand ? 0 : dto.MengeWeDavonNaturalrabatt ?? 0,
                MWSt = (MWStEnum)dto.MWSt,
                PosNr = dto.VorgangsPositionNummer,

                NettoPreis = -1,
                Wert = -1,

                WertAep = dto.WertAep,
                WertKonditioniert = dto.WertKonditioniert,

                Charge = dto.ChargenMitMengen?.FirstOrDefault()?.Item1,
            };

            // Computed once before any split mutates wep, so every split is priced against the
            // original paid quantity.
            decimal modifiedNoNaturalrabatt = wep.Menge - wep.NaturalrabattMenge;
            if (modifiedNoNaturalrabatt <= 0) modifiedNoNaturalrabatt = 1; // Value; prevent division by zero
            // Captured because the loop reduces wep.WertAep and wep.WertKonditioniert; later
            // splits would otherwise be priced from the shrinking remainder.
            var originalWertAep = wep.WertAep;
            var originalWertKonditioniert = wep.WertKonditioniert;

            result.Add(wep);

            if (dto.ChargenMitMengen != null)
            {
                // The first batch stays on wep and its own quantity is never read. The first row
                // ends up with whatever quantity and value remain after all later batches are
                // taken out.
                foreach (var charge in dto.ChargenMitMengen.Skip(1))
                {
                    var splitWep = wep.Copy();

                    splitWep.Charge = charge.Item1;
                    splitWep.Menge = charge.Item2;
                    // This uses wep's already reduced rabatt, so free units go to the earliest
                    // split batches first.
                    splitWep.NaturalrabattMenge = Math.Min(wep.NaturalrabattMenge, splitWep.Menge);
                    splitWep.WertAep = (splitWep.Menge - splitWep.NaturalrabattMenge) * originalWertAep / modifiedNoNaturalrabatt;

                    splitWep.WertKonditioniert = (splitWep.Menge - splitWep.NaturalrabattMenge) * originalWertKonditioniert / modifiedNoNaturalrabatt;

                    // These subtractions keep the first row and the splits summing to the source
                    // figures. If the batch quantities exceed Menge, the first row goes negative.
                    wep.Menge -= splitWep.Menge;
                    wep.NaturalrabattMenge -= splitWep.NaturalrabattMenge;
                    wep.WertAep -= splitWep.WertAep;
                    wep.WertKonditioniert -= splitWep.WertKonditioniert;

                    result.Add(splitWep);
                }
            }

            return result;
        }

        /// <summary>
        /// Same splitting as the V3 overload. Here WertAep and WertKonditioniert both start from
        /// AEPWert, so they split identically.
        /// </summary>
        public static List<WareneingangPositionPoco> Convert(WareneingangPositionDtoV1 dto, bool isRueckstand)
        {
            var result = new List<WareneingangPositionPoco>();

            var wep = new WareneingangPositionPoco
            {

                PZN = dto.PZN,
                Bezeichnung = dto.Bezeichnung,
                Menge = isRueckstand ? dto.MengeBestellt ?? 0 : dto.MengeWareneingang ?? 0,
                NaturalrabattMenge = isRueckstand ? 0 : dto.MengeWeDavonNatrabatt ?? 0,
                MWSt = (MWStEnum)dto.MWSt,
                PosNr = dto.VorgangsPositionNummer,

                NettoPreis = -1,
                Wert = -1,

                WertAep = dto.AEPWert,
                WertKonditioniert = dto.AEPWert,
                Charge = dto.ChargenMitMengen?.FirstOrDefault()?.Item1,
            };

            decimal modifiedNoNaturalrabatt = wep.Menge - wep.NaturalrabattMenge;
            if (modifiedNoNaturalrabatt <= 0) modifiedNoNaturalrabatt = 1; // Value; prevent division by zero
            var originalWertAep = wep.WertAep;
            var originalWertKonditioniert = wep.WertKonditioniert;

            result.Add(wep);
            if (dto.ChargenMitMengen != null)
            {
                foreach (var charge in dto.ChargenMitMengen.Skip(1))
                {
                    var splitWep = wep.Copy();
                    splitWep.Charge = charge.Item1;
                    splitWep.Menge = charge.Item2;
                    splitWep.NaturalrabattMenge = Math.Min(wep.NaturalrabattMenge, splitWep.Menge);
                    splitWep.WertAep = (splitWep.Menge - splitWep.NaturalrabattMenge) * originalWertAep / modifiedNoNaturalrabatt;
                    splitWep.WertKonditioniert = (splitWep.Menge - splitWep.NaturalrabattMenge) * originalWertKonditioniert / modifiedNoNaturalrabatt;

                    wep.Menge -= splitWep.Menge;
                    wep.NaturalrabattMenge -= splitWep.NaturalrabattMenge;
                    wep.WertAep -= splitWep.WertAep;
                    wep.WertKonditioniert -= splitWep.WertKonditioniert;

                    result.Add(splitWep);
                }
            }

            return result;
        }
    }
}
