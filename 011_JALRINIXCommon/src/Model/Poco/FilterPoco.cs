/*
 * FilterPoco holds a serializable date filter: three flags, an explicit from/to date pair, and
 * five FilterPresetPoco presets for days, weeks, months, quarters and years. GetDateRange calls
 * GetSelected to pick the first checked preset. It turns that preset's Period and
 * InklusivAktuellem into a calendar-aligned begin and end relative to DateTime.Today, then
 * stretches the result to whole days. EqualsFull, EqualsDefault, GetChangedProperties and the two
 * copy methods all walk the same ten properties and compare presets through the preset's own
 * methods. GetSelected and GetDateRange read the presets directly, so they expect all five to be
 * non-null, as CreateDefault sets them.
 */
using System;
using QUAVABEX.DataModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

#region Usings


// ReSharper disable EqualExpressionComparison
// ReSharper disable RedundantNameQualifier
// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable SuggestVarOrType_DynamicTypes
// ReSharper disable RedundantStringFormatCall

#endregion

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Marked as a data contract so that only the properties tagged DataMember below are
    /// serialized.
    /// </summary>
    [DataContract]
    public class FilterPoco : BasePoco
    {
        /// <summary>
        /// Erzeugt ein neues default Objekt des Typs <see cref="FilterPoco"/>.
        /// </summary>
        public static FilterPoco CreateDefault()
        {
            // The default has the date filter marked disabled and five empty presets, each with
            // IsChecked false and Period null; both dates stay null. A plain new FilterPoco()
            // leaves the presets null instead. For this default, GetSelected finds nothing
            // checked, so GetDateRange returns (null, null).
            return new FilterPoco
                {
                    DateFilterDisabledIsChecked = true,
                    Jahre                       = new FilterPresetPoco(),
                    Quartale                    = new FilterPresetPoco(),
                    Wochen                      = new FilterPresetPoco(),
                    Monate                      = new FilterPresetPoco(),
                    Tage                        = new FilterPresetPoco()
                };
        }
        /// <summary>
        /// GetDateRange does not read this flag; it is only compared and copied like the other
        /// properties.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public virtual bool DateFilterDisabledIsChecked { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual bool CustomFilter1IsChecked { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual bool CustomFilter2IsChecked { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual Nullable<System.DateTime> VonDatum { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual Nullable<System.DateTime> BisDatum { get; set; }
        /// <summary>
        /// GetSelected tests these presets in the order Tage, Wochen, Monate, Quartale, Jahre, so
        /// if several are checked the earliest one in that order wins.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public virtual FilterPresetPoco Tage { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual FilterPresetPoco Wochen { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual FilterPresetPoco Monate { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual FilterPresetPoco Quartale { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual FilterPresetPoco Jahre { get; set; }

        ///<summary>
        ///Gibt an, ob das angegebenen Objekt mit der aktuellen Instanz (nach Schlüsselwerten) übereinstimmt.
        ///</summary>
        ///
        ///<returns>
        ///true, wenn das angegebene Objekt und die aktuelle Instanz übereinstimmen, andernfalls false.
        ///</returns>
        ///
        ///<param name="obj">Das Objekt, das mit der aktuellen Instanz verglichen werden soll.</param>
        public override bool EqualsKey(Object obj)
        {
            // Wenn es sich um die selbe Referenz handel muss nichts weiter geprüft werden
            if (ReferenceEquals(this, obj))
            {
                // The same reference is trivially equal, so no property needs to be compared.
                return true;
            }

            // Prüfen ob die Typen übereinstimmen
            if (obj == null || GetType() != obj.GetType())
            {
                // The runtime types must match exactly, so a FilterPoco and an instance of a
                // derived type are never key-equal.
                return false;
            }


            FilterPoco other = obj as FilterPoco;


            // There is no separate key, so key equality is full equality over all ten properties;
            // other is non-null here because the type check above passed.
            return EqualsFull(other);
        }

        /// <summary>
        /// Ermittelt die Eigenschaften, die unterschiedliche Werte im Vergleich zu dem übergebenen Objekt aufweisen.
        /// </summary>
        /// <param name="oldObj">Das Objekt, für das die geänderten Eigenschaften ermittelt werden sollen.</param>
        /// <param name="propertyInclusion">Gibt an ob alle Eigenschaften angezeigt werden sollen wo unterschiede bestehen (<see cref="ChangedPropertyInclusionEnum.All"/>) oder nur die Eigenschaften bei denen der Schlüssel die Abweichung erklärt (<see cref="ChangedPropertyInclusionEnum.Key"/>).</param>
        /// <returns>Eine Liste mit den geänderten Eigenschaften.</returns>
        /// <exception cref="ArgumentException">Im Fall, dass das die Vergleichsobjekt nicht vom Typ <see cref="FilterPoco"/> ist.</exception>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // The cast yields null both for a null argument and for an argument of another type;
            // the next check tells these two cases apart.
            FilterPoco castedOldObj = oldObj as FilterPoco;

            // Prüfen ob die Typen übereinstimmen
            if (castedOldObj == null &&
                oldObj          != null)
            {
                // Only a non-null argument of the wrong type is rejected; a null oldObj is
                // accepted and handled below.
                throw new ArgumentException("Das Argument muss vom Typ FilterPoco sein.", nameof(oldObj));
            }


            List<ChangedPropertyPoco> result = new List<ChangedPropertyPoco>();


            if (castedOldObj == null)
            {
                // A null old object is compared against a fresh instance with false flags, null
                // dates and null presets. For example, comparing a CreateDefault object against
                // null reports DateFilterDisabledIsChecked and all five presets as changed.
                castedOldObj = new FilterPoco();
            }


            // Each differing property adds one entry carrying both values, and every entry gets
            // "?" as its Key.
            if (castedOldObj.DateFilterDisabledIsChecked != DateFilterDisabledIsChecked)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "DateFilterDisabledIsChecked",
                        NewValue = DateFilterDisabledIsChecked,
                        OldValue = castedOldObj.DateFilterDisabledIsChecked,
                        Key      = "?"
                    });
            }
            if (castedOldObj.CustomFilter1IsChecked != CustomFilter1IsChecked)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "CustomFilter1IsChecked",
                        NewValue = CustomFilter1IsChecked,
                        OldValue = castedOldObj.CustomFilter1IsChecked,
                        Key      = "?"
                    });
            }
            if (castedOldObj.CustomFilter2IsChecked != CustomFilter2IsChecked)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "CustomFilter2IsChecked",
                        NewValue = CustomFilter2IsChecked,
                        OldValue = castedOldObj.CustomFilter2IsChecked,
                        Key      = "?"
                    });
            }
            // The lifted != on Nullable<DateTime> treats two nulls as equal and null against a
            // value as different; it compares full date-times, including the time of day.
            if (castedOldObj.VonDatum != VonDatum)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "VonDatum",
                        NewValue = VonDatum,
                        OldValue = castedOldObj.VonDatum,
                        Key      = "?"
                    });
            }
            if (castedOldObj.BisDatum != BisDatum)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "BisDatum",
                        NewValue = BisDatum,
                        OldValue = castedOldObj.BisDatum,
                        Key      = "?"
                    });
            }
            // If the old preset is non-null, the test is the negated EqualsFull, which also counts
            // a null new preset as a change. If the old preset is null, the negation yields null
            // and ?? falls back to a reference comparison. That comparison is true unless both
            // presets are null.
            if (!castedOldObj.Tage?.EqualsFull(Tage) ?? castedOldObj.Tage != Tage)
            {
                // NewValue and OldValue hold the preset references themselves, so a later change
                // to a preset also shows through these entries.
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "Tage",
                        NewValue = Tage,
                        OldValue = castedOldObj.Tage,
                        Key      = "?"
                    });
            }
            if (!castedOldObj.Wochen?.EqualsFull(Wochen) ?? castedOldObj.Wochen != Wochen)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "Wochen",
                        NewValue = Wochen,
                        OldValue = castedOldObj.Wochen,
                        Key      = "?"
                    });
            }
            if (!castedOldObj.Monate?.EqualsFull(Monate) ?? castedOldObj.Monate != Monate)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "Monate",
                        NewValue = Monate,
                        OldValue = castedOldObj.Monate,
                        Key      = "?"
                    });
            }
            if (!castedOldObj.Quartale?.EqualsFull(Quartale) ?? castedOldObj.Quartale != Quartale)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "Quartale",
                        NewValue = Quartale,
                        OldValue = castedOldObj.Quartale,
                        Key      = "?"
                    });
            }
            if (!castedOldObj.Jahre?.EqualsFull(Jahre) ?? castedOldObj.Jahre != Jahre)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPoco",
                        Property = "Jahre",
                        NewValue = Jahre,
                        OldValue = castedOldObj.Jahre,
                        Key      = "?"
                    });
            }




            return result;
        }

        /// <summary>
        ///Gibt an, ob das angegebenen Objekt mit der aktuellen Instanz (nach Vollständigkeit) übereinstimmt.
        /// </summary>
        /// <param name="obj">Das Objekt, das mit der aktuellen Instanz verglichen werden soll.</param>
        ///<returns>
        ///true, wenn das angegebene Objekt und die aktuelle Instanz übereinstimmen, andernfalls false.
        ///</returns>
        public override bool EqualsFull(Object obj)
        {
            // The as cast accepts FilterPoco and derived types; null or any other type is simply
            // unequal.
            FilterPoco other = obj as FilterPoco;

            // Prüfen ob das Objekt vom richtigen Typ ist
            if (other == null)
            {
                return false;
            }


            // The scalar properties are checked first and the presets last, and the first
            // difference found ends the comparison.
            if (other.DateFilterDisabledIsChecked != DateFilterDisabledIsChecked)
            {
                return false;
            }
            if (other.CustomFilter1IsChecked != CustomFilter1IsChecked)
            {
                return false;
            }
            if (other.CustomFilter2IsChecked != CustomFilter2IsChecked)
            {
                return false;
            }
            if (other.VonDatum != VonDatum)
            {
                return false;
            }
            if (other.BisDatum != BisDatum)
            {
                return false;
            }
            // This uses the same null pattern as GetChangedProperties: two null presets count as
            // equal, one null preset counts as a difference, and two non-null presets are compared
            // with EqualsFull.
            if (!other.Tage?.EqualsFull(Tage) ?? other.Tage != Tage)
            {
                return false;
            }
            if (!other.Wochen?.EqualsFull(Wochen) ?? other.Wochen != Wochen)
            {
                return false;
            }
            if (!other.Monate?.EqualsFull(Monate) ?? other.Monate != Monate)
            {
                return false;
            }
            if (!other.Quartale?.EqualsFull(Quartale) ?? other.Quartale != Quartale)
            {
                return false;
            }
            if (!other.Jahre?.EqualsFull(Jahre) ?? other.Jahre != Jahre)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Erzeugt ein neues Objekt vom Typ <see cref="FilterPoco"/>.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            // This returns a bare instance with null presets, not the CreateDefault shape.
            return new FilterPoco();
        }

        /// <summary>
        /// Kopiert das aktuelle Objekt in das übergebene.
        /// </summary>
        /// <param name="destination">Das Zielobjekt.</param>
        public override void CopyIntoInternal(ICopyable destination)
        {
            FilterPoco typedDestination = destination as FilterPoco;


            // Prüfen ob das Objekt vom richtigen Typ ist
            if (typedDestination == null)
            {
                // The exception message includes the actual runtime type of the rejected
                // destination.
                throw new ArgumentException(string.Format("Argument is not of required type FilterPoco but of type {0}.", destination.GetType()), nameof(destination));
            }


            // The base class copies its own state first; the ten FilterPoco properties are
            // assigned afterwards.
            base.CopyIntoInternal(typedDestination);


            typedDestination.DateFilterDisabledIsChecked = DateFilterDisabledIsChecked;
            typedDestination.CustomFilter1IsChecked      = CustomFilter1IsChecked;
            typedDestination.CustomFilter2IsChecked      = CustomFilter2IsChecked;
            typedDestination.VonDatum                    = VonDatum;
            typedDestination.BisDatum                    = BisDatum;
            // The presets are assigned by reference here, so the source and the destination share
            // the same FilterPresetPoco instances. Setting IsChecked on one filter's preset
            // therefore also changes the other filter's preset.
            typedDestination.Tage                        = Tage;
            typedDestination.Wochen                      = Wochen;
            typedDestination.Monate                      = Monate;
            typedDestination.Quartale                    = Quartale;
            typedDestination.Jahre                       = Jahre;
        }

        /// <summary>
        /// Kopiert das aktuelle Objekt in das übergebene, inklusive aller Fremdschlüssel.
        /// </summary>
        /// <param name="destination">Das Zielobjekt.</param>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            FilterPoco typedDestination = destination as FilterPoco;


            // Prüfen ob das Objekt vom richtigen Typ ist
            if (typedDestination == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type FilterPoco but of type {0}.", destination.GetType()), nameof(destination));
            }


            base.CopyDeepIntoInternal(typedDestination);


            typedDestination.DateFilterDisabledIsChecked = DateFilterDisabledIsChecked;
            typedDestination.CustomFilter1IsChecked      = CustomFilter1IsChecked;
            typedDestination.CustomFilter2IsChecked      = CustomFilter2IsChecked;
            typedDestination.VonDatum                    = VonDatum;
            typedDestination.BisDatum                    = BisDatum;
            // Each preset is replaced by the result of its CopyDeep instead of the shared
            // reference, and ?. keeps a null preset null.
            typedDestination.Tage                        = Tage?.CopyDeep();
            typedDestination.Wochen                      = Wochen?.CopyDeep();
            typedDestination.Monate                      = Monate?.CopyDeep();
            typedDestination.Quartale                    = Quartale?.CopyDeep();
            typedDestination.Jahre                       = Jahre?.CopyDeep();
        }

        /// <summary>
        /// Gibt den gewählten Datumsbereich zurück.
        /// </summary>
        public (DateTime? begin, DateTime? end) GetDateRange()
        {
            // Both values stay null when no preset is checked or the checked preset has no Period,
            // which leads to the (null, null) return below.
            DateTime? begin = null;
            DateTime? end   = null;

            // DateTime.Today is the local date at midnight, so every preset range is relative to
            // the day the method runs.
            DateTime today = DateTime.Today;


            FilterPresetPoco        selected        = GetSelected();
            int?                    period          = selected?.Period;
            // inclusive is 1 only when the selected preset includes the current unit; a null
            // selection gives 0.
            int                     inclusive       = selected?.InklusivAktuellem == true ? 1 : 0;


            if (period != null)
            {
                // 1.1.1 Wenn l. 30 Tage,
                // dann NUR bis gestern gesucht werden (inklusiver heute x Tage)
                if (Tage.IsChecked)
                {
                    // For Period 30 with inclusive 0, from is -30 and to is -1, so the range is
                    // today-30 through yesterday. With inclusive 1, from is -29 and to is 0, so
                    // the range is today-29 through today. Both ranges span 30 days.
                    var from = inclusive - period.Value;
                    var to   = inclusive - 1;


                    begin = today.AddDays(from);
                    end   = today.AddDays(to);
                }


                // 1.1.2 Wenn l. 5 Wochen,
                // dann NUR bis letzten Sonntag gesucht werden (inklusive aktueller Woche x Wochen)
                else if (Wochen.IsChecked)
                {
                    // For Period 5 with inclusive 0, from is -35 and to is -7. begin is the Monday
                    // five weeks before this week's Monday, and end is Monday+6-7, the Sunday just
                    // past. With inclusive 1, from is -28 and end is this week's Sunday.
                    var from = inclusive == 1 ? (period.Value - 1) * -7 : period.Value * -7;
                    var to   = inclusive == 1 ? 0 : -7;

                    // Weeks are aligned to Monday, so every week range runs from a Monday through
                    // a Sunday.
                    var startOfWeek = StartOfWeek(today, DayOfWeek.Monday);


                    begin = startOfWeek.AddDays(from);
                    end   = startOfWeek.AddDays(6).AddDays(to);
                }


                // 1.1.3 Wenn l. 5 Monate,
                // dann NUR bis letzten Monat gesucht werden (inklusive aktueller Monat x Monate)
                else if (Monate.IsChecked)
                {
                    // For Period 3 with inclusive 0 and today in May, from is -3 and to is -1, so
                    // the range covers February through April. With inclusive 1 it covers March
                    // through May.
                    var firstOfMonth = new DateTime(today.Year, today.Month, 1);
                    var from = inclusive == 1 ? -(period.Value - 1) : -period.Value;
                    var to = inclusive == 1 ? 0 : -1;


                    begin = firstOfMonth.AddMonths(from);
                    // Moving to the first day of the month after the target and subtracting one
                    // day gives the target month's last day, whatever its length.
                    end   = firstOfMonth.AddMonths(to).AddMonths(1).AddDays(-1);
                }


                // 1.1.4 Wenn l. 3 Quartale,
                // dann NUR bis letztes Quartal gesucht werden (inklusive aktuellem Quartal x Quartale)
                else if (Quartale.IsChecked)
                {
                    var quarter = GetQuarter(today);


                    // 3*quarter-2 is the quarter's first month, so quarter 1 gives January and
                    // quarter 4 gives October.
                    var firstDayOfTheQuarter = new DateTime(today.Year, (3 * quarter) - 2, 1);
                    var lastDayOfTheQuarter = firstDayOfTheQuarter.AddMonths(3).AddDays(-1);

                    // For today in the third quarter with Period 2 and inclusive 0, from is -6, so
                    // begin is January 1. to is -3, and AddMonths(0) minus one day ends on June
                    // 30, covering the first two quarters. With inclusive 1, from is -3 and the
                    // range runs through September 30.
                    var from = inclusive == 1 ? -(period.Value - 1) * 3 : -period.Value * 3;
                    var to = inclusive == 1 ? 0 : -3;


                    begin = firstDayOfTheQuarter.AddMonths(from);
                    end   = firstDayOfTheQuarter.AddMonths(to + 3).AddDays(-1);
                }


                // 1.1.5 Wenn l. 5 Jahre,
                // dann NUR bis letztes Jahr gesucht werden (inklusive aktuellem Jahr x Jahre)
                else if (Jahre.IsChecked)
                {
                    // For Period 5 with inclusive 0, begin is January 1 five years back and end is
                    // December 31 of last year. With inclusive 1, begin is January 1 four years
                    // back and end is December 31 of this year.
                    var firstDayOfTheYear = new DateTime(today.Year, 1, 1);
                    var lastDayOfTheYear  = firstDayOfTheYear.AddYears(1).AddDays(-1);

                    var from = inclusive == 1 ? -(period.Value - 1) : -period.Value;
                    var to = inclusive == 1 ? 0 : -1;

                    begin = firstDayOfTheYear.AddYears(from);
                    end   = lastDayOfTheYear.AddYears(to);
                }


                // 1.1.6 Wenn Zeitraum
                // dann (inklusion vorhanden)
                else
                {
                    begin = VonDatum;
                    end   = BisDatum;
                }
            }


            // With no bound at all, the method returns (null, null), which callers can take as an
            // unbounded range.
            if (begin == null && end == null)
            {
                return (null, null);
            }


            // The remaining branches normalise to whole days: a begin is cut to midnight, and an
            // end is pushed to its last tick. A missing side stays null, leaving that side open.
            if (begin == null &&
                end   != null)
            {
                begin = null;
                // Adding 24 hours minus one tick to the date gives 23:59:59.9999999, so a
                // timestamp anywhere on the end day still satisfies <= end.
                end   = end.Value.Date.Add(TimeSpan.FromHours(24) - TimeSpan.FromTicks(1));
            }
            else if (begin != null &&
                     end   == null)
            {
                begin = begin.Value.Date;
                end   = null;


            }


            else if (begin != null &&
                     end   != null)
            {
                // When both bounds exist, both are normalised, so a begin and end on the same day
                // cover that entire day.
                begin = begin.Value.Date;
                end   = end.Value.Date.Add(TimeSpan.FromHours(24) - TimeSpan.FromTicks(1));
            }


            return (begin, end);
        }

        /// <summary>
        /// This returns the first checked preset in fixed priority order, or null when none is
        /// checked. It dereferences every preset it reaches, so those presets must not be null.
        /// </summary>
        private FilterPresetPoco GetSelected()
        {
            FilterPresetPoco filter = null;

            if (Tage.IsChecked)
            {
                filter = Tage;
            }
            else if (Wochen.IsChecked)
            {
                filter = Wochen;
            }
            else if (Monate.IsChecked)
            {
                filter = Monate;
            }
            else if (Quartale.IsChecked)
            {
                filter = Quartale;
            }
            else if (Jahre.IsChecked)
            {
                filter = Jahre;
            }

            return filter;
        }

        private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // DayOfWeek runs from Sunday as 0 to Saturday as 6. Adding 7 before % keeps the
            // difference non-negative. For a Sunday with a Monday start, (7 + (0 - 1)) % 7 = 6
            // days back; a Wednesday gives 2, and a Monday gives 0.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // .Date drops any time of day, so the week start is always at midnight.
            return dt.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// This maps months 1–3, 4–6 and 7–9 to quarters 1 to 3; every other month falls through to
        /// quarter 4.
        /// </summary>
        public int GetQuarter(DateTime date)
        {
            if (date.Month >= 1 && date.Month <= 3)
            {
                return 1;
            }

            if (date.Month >= 4 && date.Month <= 6)
            {
                return 2;
            }

            if (date.Month >= 7 && date.Month <= 9)
            {
                return 3;
            }
            return 4;
        }

        /// <summary>
        /// EqualsDefault checks the same properties as EqualsFull but compares presets with
        /// FilterPresetPoco.EqualsDefault, which ignores IsFocused. Two filters that differ only in
        /// a preset's focus are therefore equal here but not under EqualsFull.
        /// </summary>
        public bool EqualsDefault(Object obj)
        {
            FilterPoco other = obj as FilterPoco;

            // A null argument or one of an unrelated type is never equal.
            if (other == null)
            {
                return false;
            }


            if (other.DateFilterDisabledIsChecked != DateFilterDisabledIsChecked)
            {
                return false;
            }
            if (other.CustomFilter1IsChecked != CustomFilter1IsChecked)
            {
                return false;
            }
            if (other.CustomFilter2IsChecked != CustomFilter2IsChecked)
            {
                return false;
            }
            if (other.VonDatum != VonDatum)
            {
                return false;
            }
            if (other.BisDatum != BisDatum)
            {
                return false;
            }
            // Two null presets count as equal and one null preset counts as a difference. Two
            // non-null presets must agree on IsChecked, Period and InklusivAktuellem.
            if (!other.Tage?.EqualsDefault(Tage) ?? other.Tage != Tage)
            {
                return false;
            }
            if (!other.Wochen?.EqualsDefault(Wochen) ?? other.Wochen != Wochen)
            {
                return false;
            }
            if (!other.Monate?.EqualsDefault(Monate) ?? other.Monate != Monate)
            {
                return false;
            }
            if (!other.Quartale?.EqualsDefault(Quartale) ?? other.Quartale != Quartale)
            {
                return false;
            }
            if (!other.Jahre?.EqualsDefault(Jahre) ?? other.Jahre != Jahre)
            {
                return false;
            }

            return true;
        }
    }
}

// ReSharper restore EqualExpressionComparison
// ReSharper restore RedundantNameQualifier
// ReSharper restore SuggestVarOrType_Elsewhere
// ReSharper restore SuggestVarOrType_BuiltInTypes
// ReSharper restore SuggestVarOrType_DynamicTypes
// ReSharper restore RedundantStringFormatCall
