/*
 * Turns an ERP order-info DTO into the promotions order-info POCO. It copies the process and
 * position numbers, order time, PZN, quantity and AEP value, flattens the supplier into two fields
 * and reduces the order status to a three-way type.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class AktionenBestellInfoConverter
    {
        public static AktionenBestellInfoPoco Convert(BestellInfoDtoV1 dto)
        {
            // Only two statuses have a counterpart: ROT_BESTELLT becomes NichtErfüllt and
            // GELB_ABGELEHNT becomes Abgelehnt, and every other status becomes Unbekannt.
            // dto.Lieferant must be non-null because both its GHKennung and its Name are read.
            return new AktionenBestellInfoPoco
            {
                Vorgangsnummer = dto.VorgangsNummer,
                VorgangsPosNr = dto.VorgangsPositionNummer,
                Typ = dto.Status == BestellStatusV1.ROT_BESTELLT
                    ? AktionenBestellInfoTyp.NichtErfüllt
                    : dto.Status == BestellStatusV1.GELB_ABGELEHNT
                        ? AktionenBestellInfoTyp.Abgelehnt
                        : AktionenBestellInfoTyp.Unbekannt,
                BestellZeitpunkt = dto.BestellZeitpunkt,
                GHKennung = dto.Lieferant.GHKennung,
                LieferantName = dto.Lieferant.Name,
                PZN = dto.PZN,
                Menge = dto.Menge,
                Wert = dto.AEPWert,
            };
        }
    }
}
