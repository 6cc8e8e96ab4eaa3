/*
 * Copies an article's yearly sales statistics DTO into the POCO field by field: the year, the PZN
 * and the twelve monthly values. The DTO's Monat1 to Monat12 land on the POCO's two-digit Monat01
 * to Monat12.
 */
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using System;

namespace JALRINIX.DataService.Modules.ERP.Converter
{
    public class AbsatzstatistikConverter
    {
        /// <summary>
        /// dto is read without a null check, so it must not be null.
        /// </summary>
        public static AbsatzstatistikPoco Convert(ArtikelAbsatzstatistikDtoV1 dto)
        {
            return new AbsatzstatistikPoco
            {
                Jahr = dto.Jahr,
                PZN = dto.PZN,
                Monat01 = dto.Monat1,
                Monat02 = dto.Monat2,
                Monat03 = dto.Monat3,
                Monat04 = dto.Monat4,
                Monat05 = dto.Monat5,
                Monat06 = dto.Monat6,
                Monat07 = dto.Monat7,
                Monat08 = dto.Monat8,
                Monat09 = dto.Monat9,
                Monat10 = dto.Monat10,
                Monat11 = dto.Monat11,
                Monat12 = dto.Monat12,
            };
        }
    }
}
