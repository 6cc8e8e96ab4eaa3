/*
 * Supplies the current time and date, which can be pinned with Override. Once it is set, Now
 * returns that value and Today returns its date part.
 */
using System;

namespace JALRINIX.Common.Services.Impl
{
    public class DateService : IDateService
    {
        private DateTime? _overriddenDate;

        /// <inheritdoc />
        public DateTime Now => _overriddenDate ?? DateTime.Now;

        /// <inheritdoc />
        public DateTime Today => _overriddenDate?.Date ?? DateTime.Today;

        public void Override(DateTime overriddenDate)
        {
            _overriddenDate = overriddenDate;
        }
    }
}
