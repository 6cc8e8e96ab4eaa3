/*
 * Answers calendar questions based on Austrian public holidays: the fixed and Easter-based
 * holidays of a year, whether a date is a workday for a chosen set of weekdays, and the last
 * workday of a month. GetUltimoFor starts at GetLastOfMonth and steps back through IsWorkday,
 * which checks the weekday first and then IsFeiertag. IsFeiertag rebuilds the year's holiday table
 * on every call. The WorkWeek arrays are ready-made sets for the workWeek argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAVABEX.Time
{
    public class DateTools
    {
        #region Static: Public methods
        public static readonly DayOfWeek[] WorkWeekMoSo = {
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
        };
        public static readonly DayOfWeek[] WorkWeekMoSa = {
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday
        };
        public static readonly DayOfWeek[] WorkWeekMoFr = {
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
        };

        public static bool IsFeiertag(DateTime dateTime)
        {
            // Comparing against the Date part ignores the time of day, so 25 December 14:00 still
            // counts as a holiday.
            return GetFeiertage(dateTime.Year).ContainsValue(dateTime.Date);
        }
        #endregion

        #region Feiertage
        /// <summary>
        /// Gibt die österreichischen Feiertage für das gegebene Jahr zurück.
        /// </summary>
        /// <param name="jahr">2020</param>
        public static Dictionary<string, DateTime> GetFeiertage(int jahr)
        {
            var feiertage = new Dictionary<string, DateTime>()
            {
                {"Neujahr",               new DateTime( jahr,  1,  1) },
                {"Heilige Drei Könige",   new DateTime( jahr,  1,  6) },
                {"Staatsfeiertag",        new DateTime( jahr,  5,  1) },
                {"Mariä Himmelfahrt",     new DateTime( jahr,  8, 15) },
                {"Nationalfeiertag",      new DateTime( jahr, 10, 26) },
                {"Allerheiligen",         new DateTime( jahr, 11,  1) },
                {"Mariä Empfängnis",      new DateTime( jahr, 12,  8) },
                {"Weihnachten",           new DateTime( jahr, 12, 25) },
                {"Stefanitag",            new DateTime( jahr, 12, 26) },
            };

            // Movable holidays are offsets from Easter Sunday; for 2020 (Easter on 12 April) they
            // fall on 13 April, 21 May, 1 June and 11 June.
            var ostersonntag = GetOstersonntag(jahr);

            feiertage.Add("Ostermontag",          ostersonntag.AddDays(  1));
            feiertage.Add("Christi Himmelfahrt",  ostersonntag.AddDays( 39));
            feiertage.Add("Pfingstmontag",        ostersonntag.AddDays( 50));
            feiertage.Add("Fronleichnam",         ostersonntag.AddDays( 60));

            return feiertage;
        }


        /// <summary>
        /// Ermittelt den Ostersonntag im gegebenen Jahr.
        /// Quelle: http://www.codeproject.com/Articles/10738/Easter-Calculation-Made-Simple
        /// </summary>
        /// <param name="jahr">2020</param>
        public static DateTime GetOstersonntag(int jahr)
        {
            var Y = jahr;
            var C = Y / 100;
            var H = 15 + (3 * C + 3) / 4 - (8 * C + 13) / 25;

            var S = 2 - (3 * C + 3) / 4;
            var A = Y % 19;
            var M = (19 * A + H) % 30;

            var R = (M + A / 11) / 29;
            var OG = 21 + M - R;

            var SZ = 7 - (Y + Y / 4 + S) % 7;
            var OE = 7 - (OG - SZ) % 7;
            var OS = OG + OE;

            // OS counts days as if March went on, so day 32 is 1 April; M2 becomes 3 for OS up to
            // 31 and 4 above it. For 2020: C=20, H=24, S=-13, A=6, M=18, R=0, OG=39, SZ=1, OE=4,
            // OS=43, giving M2=4 and T=43-31=12.
            var M2 = 2 + (OS + 30) / 31;
            var T = OS - 31 * (M2 / 4);

            return new DateTime(jahr, M2, T);
        }
        #endregion

        /// <summary>
        ///     Für einen Arbeitstag. Gibt <see cref="false"/> zurück, falls der Tag an einem Feiertag liegt; wie Weihnachten, Ostern, Neujahr, ... oder nicht im <paramref name="workWeek"/> liegt.
        /// </summary>
        /// <param name="workWeek">null => Montag bis Freitag</param>
        public static bool IsWorkday(DateTime day, IEnumerable<DayOfWeek> workWeek)
        {
            if (workWeek != null)
            {
                // A supplied workWeek replaces the Saturday/Sunday rule entirely, so with
                // WorkWeekMoSa a Saturday can be a workday.
                if (!workWeek.Contains(day.DayOfWeek))
                    return false;
            }
            else if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                return false;

            if (IsFeiertag(day))
                return false;

            return true;
        }

        /// <summary>Gibt den letzten Arbeitstag des Monats für den angegebenen Monat und das angegebenen Arbeits-Wochenschema zurück.</summary>
        /// <param name="monthAndYear">Z.B. 2020-03-01 (Macht <see cref="System.DateTime.Month"/>)</param>
        /// <param name="workWeek"><see cref="WorkWeekMoFr"/></param>
        /// <returns>Der Tag mit der Uhrzeit 00:00.</returns>
        public static DateTime GetUltimoFor(DateTime monthAndYear, IEnumerable<DayOfWeek> workWeek)
        {
            var ultimo = GetLastOfMonth(monthAndYear);
            // Walks backwards from the month's last day; for example, if that day is a Sunday
            // outside workWeek, the Saturday is tried next, then the Friday, and so on.
            while(!IsWorkday(ultimo, workWeek))
                ultimo -= TimeSpan.FromDays(1);

            return ultimo;
        }

        public static DateTime GetLastOfMonth(DateTime monthAndYear)
        {
            return GetFirstOfNextMonth(monthAndYear).AddDays(-1);
        }

        public static DateTime GetFirstOfNextMonth(DateTime monthAndYear)
        {
            var next = monthAndYear.AddMonths(1);
            // Rebuilding from year and month drops the day and the time, so 31 January 15:30 gives
            // 1 February 00:00. AddMonths also moves December into January of the next year.
            return new DateTime(next.Year, next.Month, 1);
        }
    }
}
