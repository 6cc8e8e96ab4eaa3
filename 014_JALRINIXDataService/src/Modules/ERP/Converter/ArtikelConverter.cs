/*
 * Converts article DTOs between contract versions V1 and V2 in both directions by copying the ten
 * fields the two versions share.
 */
using JALRINIX.Contracts.ERP.Data;
using System;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    /// <summary>
    /// Stateless: both methods are static and build a new DTO on each call.
    /// </summary>
    public class ArtikelConverter
    {
        /// <summary>
        /// Konvertiert ArtikelDtoV2 nach V1.
        /// </summary>
        /// <remarks>IsLagerartikel wird nicht konvertiert, da es in V1 nicht existiert.</remarks>
        /// <param name="v2">V2 Artikel Dto</param>
        /// <returns>Artikel Dto in V1</returns>
        public static ArtikelDtoV1 ConvertToV1(ArtikelDtoV2 v2)
        {
            return new ArtikelDtoV1
            {
                PZN = v2.PZN,
                Bezeichnung = v2.Bezeichnung,
                Menge = v2.Menge,
                Einheit = v2.Einheit,
                Darreichungsform = v2.Darreichungsform,
                Lagerstand = v2.Lagerstand,
                IsFMD = v2.IsFMD,
                IsSG = v2.IsSG,
                IsVeterinaer = v2.IsVeterinaer,
                Rezeptzeichen = v2.Rezeptzeichen,
            };
        }
        /// <summary>
        /// Konvertiert V1 nach V2
        /// </summary>
        public static ArtikelDtoV2 ConvertToV2(ArtikelDtoV1 v1)
        {
            // V1 has no stock-item flag, so every article converted up from V1 is marked as not a
            // stock article. For example, a V2 article with IsLagerartikel true that goes through
            // ConvertToV1 and then back through here comes out with false.
            return new ArtikelDtoV2
            {
                PZN = v1.PZN,
                Bezeichnung = v1.Bezeichnung,
                Menge = v1.Menge,
                Einheit = v1.Einheit,
                Darreichungsform = v1.Darreichungsform,
                Lagerstand = v1.Lagerstand,
                IsFMD = v1.IsFMD,
                IsSG = v1.IsSG,
                IsVeterinaer = v1.IsVeterinaer,
                Rezeptzeichen = v1.Rezeptzeichen,
                IsLagerartikel = false,
            };
        }
    }
}
