using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class RetoureConverter
    {
        /// <summary>
        /// V1: Wird verwendet wenn der WawiConnector die neuen Daten noch NICHT geliefert hat.
        /// </summary>
        public static List<RetourePoco> Convert(RetoureDtoV1 dto)
        {
            // One record per position; fields of the transaction head are repeated on every
            // record. A null Positionen throws.
            List<RetourePoco> pocos = new List<RetourePoco>();
            foreach (var pos in dto.Positionen)
            {
                pocos.Add(new RetourePoco
                {
                    Vorgangsnummer = dto.VorgangsNummer,
                    ExterneNummer = string.IsNullOrWhiteSpace(dto.ExterneNummer) ? null : "Ext. Ref. Nr. " + dto.ExterneNummer,
                    Positionsnummer = pos.VorgangsPositionNummer,
                    DatumErstellt = pos.ErstelltAm,
                    WawiBearbeitetAm = pos.BearbeitetAm,
                    LieferantenName = dto.Lieferant?.Trim() ?? "",
                    GHKennung = dto.GHKennung?.Trim().ToUpperInvariant() ?? "",
                    IDF = dto.IDF,
                    Menge = pos.MengeRetoure ?? 0,
                    PZN = pos.PZN,
                    Bezeichnung = pos.Bezeichnung,
                    IstGutgeschrieben = pos.IstGutgeschrieben,
                });
            }
            return pocos;
        }
        /// <summary>
        /// Das ist die aktuelle Version, welche der WawiConnector verwendet.
        /// </summary>
        public static List<RetourePoco> Convert(RetoureDtoV2 dto)
        {
            // Same as the V1 path, except that a null IDF becomes an empty string here.
            List<RetourePoco> pocos = new List<RetourePoco>();
            foreach (var pos in dto.Positionen)
            {
                pocos.Add(new RetourePoco
                {
                    Vorgangsnummer = dto.VorgangsNummer,
                    ExterneNummer = string.IsNullOrWhiteSpace(dto.ExterneNummer) ? null : "Ext. Ref. Nr. " + dto.ExterneNummer,
                    Positionsnummer = pos.VorgangsPositionNummer,
                    DatumErstellt = pos.ErstelltAm,
                    WawiBearbeitetAm = pos.BearbeitetAm,
                    LieferantenName = dto.Lieferant?.Trim() ?? "",
                    GHKennung = dto.GHKennung?.Trim().ToUpperInvariant() ?? "",
                    IDF = dto.IDF ?? "",
                    Menge = pos.MengeRetoure ?? 0,
                    PZN = pos.PZN,
                    Bezeichnung = pos.Bezeichnung,
                    IstGutgeschrieben = pos.IstGutgeschrieben,
                });
            }
            return pocos;
        }
        /// <summary>
        /// Konvertiert eine Liste von Retouren Datensätzen zu DTOV2.<br/>
        /// Hier wird die Liste absichtlich gruppiert weil der WawiConnector diese für DTOV2 erwartet.<br/>
        /// Die UI Roh Daten bleiben unberührt, da sie durch die normale Kommunikationsroute mit der ERPSchnittstelle verarbeitet werden.
        /// </summary>
        /// <param name="retourePocos">Positionsliste von Retouren. Es ist wahrscheinlich, dass diese Liste nicht schon gruppiert angelegt wird.</param>
        /// <exception cref="ArgumentException">Wenn eine Menge keine Ganzzahl ist.</exception>
        public static List<RetoureDtoV2> Convert(IEnumerable<RetourePoco> retourePocos)
        {
            List<RetoureDtoV2> retoureDtoV2s = new List<RetoureDtoV2>();
            //Hier wird die Liste in Vorgangsnummer gruppiert
            foreach (var grp in retourePocos.GroupBy(x => x.Vorgangsnummer ?? ""))
            {
                // Head fields are taken from the first record only; differing IDF, key or external
                // number on later records of the group are ignored.
                var head = grp.First();
                var dto = new RetoureDtoV2
                {
                    VorgangsNummer = head.Vorgangsnummer,
                    IDF = head.IDF,
                    GHKennung = head.GHKennung,
                    ExterneNummer = head.ExterneNummer,
                };
                // The DTO is added before the quantity check, but the exception leaves the whole
                // result unreturned.
                retoureDtoV2s.Add(dto);
                // Menge must be whole because the contract carries an int; 2.0 passes and becomes
                // 2, while 2.5 throws for the whole call.
                if (grp.Any(p => p.Menge != (int)p.Menge))
                {
                    throw new ArgumentException("Die Menge der Retoure ist");
                }
                else
                {
                    // Quantities with discount or exchange share, reason and total value are not
                    // known here and are sent as zero or empty.
                    dto.Positionen = grp.Select(p =>
                        new RetourePositionDtoV2
                        {
                            VorgangsPositionNummer = p.Positionsnummer,
                            ErstelltAm = p.DatumErstellt,
                            BearbeitetAm = p.WawiBearbeitetAm,
                            IstGutgeschrieben = p.IstGutgeschrieben,
                            ArtikelTypNr = null,// derzeit noch nicht in der UI unterstützt.
                            PZN = p.PZN,
                            Bezeichnung = p.Bezeichnung,
                            MengeRetoure = (int)p.Menge,
                            MengeRetoureDavonNaturalrabatt = 0,
                            MengeRetoureDavonUEV = 0,
                            Grund = "",
                            GesamtWert = 0,
                        }).ToList();
                }
            }
            return retoureDtoV2s;
        }
    }
}
