using System;

namespace JALRINIX.Common.Services.Impl
{
    public class CurrencyService : ICurrencyService
    {
        /// <summary>
        /// Rundet einen Dezimalbetrag
        /// </summary>
        /// <param name="value">der Wert der gerundet werden soll</param>
        /// <returns>der gerundete Wert</returns>
        public decimal Round(decimal value)
        {
            // Two decimals with halves rounded away from zero: 2.345 gives 2.35 and -2.345 gives
            // -2.35, unlike the default banker's rounding, which gives 2.34.
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
