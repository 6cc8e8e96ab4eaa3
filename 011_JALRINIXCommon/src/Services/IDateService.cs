using System;

namespace JALRINIX.Common.Services
{
    /// <summary>
    /// Service zum Lesen und Überschreiben des aktuellen Datums.
    /// </summary>
    public interface IDateService
    {
        /// <summary>
        /// Aktuelles Datum/Uhrzeit
        /// </summary>
        DateTime Now { get; }

        /// <summary>
        /// Aktuelles Tagesdatum
        /// </summary>
        DateTime Today { get; }

        /// <summary>
        /// Aktuelles Datum/Uhrzeit systemweit überschreiben.
        /// </summary>
        /// <param name="dateTime"></param>
        void Override(DateTime dateTime);
    }
}
