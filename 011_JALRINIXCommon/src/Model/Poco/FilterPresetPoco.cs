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
    /// One preset: the last Period units of one granularity. IsChecked selects it, and
    /// InklusivAktuellem includes the current unit.
    /// </summary>
    [DataContract]
    public class FilterPresetPoco : BasePoco
    {
        [System.Runtime.Serialization.DataMember]
        public virtual bool IsChecked { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual bool IsFocused { get; set; }
        /// <summary>
        /// Nullable. A checked preset with a null Period makes FilterPoco.GetDateRange return no
        /// range.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public virtual Nullable<int> Period { get; set; }
        [System.Runtime.Serialization.DataMember]
        public virtual bool InklusivAktuellem { get; set; }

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
                return true;
            }

            // Prüfen ob die Typen übereinstimmen
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }


            // The exact type check above means a subclass instance never reaches this point, so
            // the cast cannot yield null.
            FilterPresetPoco other = obj as FilterPresetPoco;


            // Key equality for this type means equality of every compared field.
            return EqualsFull(other);
        }

        /// <summary>
        /// Ermittelt die Eigenschaften, die unterschiedliche Werte im Vergleich zu dem übergebenen Objekt aufweisen.
        /// </summary>
        /// <param name="oldObj">Das Objekt, für das die geänderten Eigenschaften ermittelt werden sollen.</param>
        /// <param name="propertyInclusion">Gibt an ob alle Eigenschaften angezeigt werden sollen wo unterschiede bestehen (<see cref="ChangedPropertyInclusionEnum.All"/>) oder nur die Eigenschaften bei denen der Schlüssel die Abweichung erklärt (<see cref="ChangedPropertyInclusionEnum.Key"/>).</param>
        /// <returns>Eine Liste mit den geänderten Eigenschaften.</returns>
        /// <exception cref="ArgumentException">Im Fall, dass das die Vergleichsobjekt nicht vom Typ <see cref="FilterPresetPoco"/> ist.</exception>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and is compared against a fresh instance. Any other type
            // than FilterPresetPoco is rejected.
            FilterPresetPoco castedOldObj = oldObj as FilterPresetPoco;

            // Prüfen ob die Typen übereinstimmen
            if (castedOldObj == null &&
                oldObj          != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ FilterPresetPoco sein.", nameof(oldObj));
            }


            List<ChangedPropertyPoco> result = new List<ChangedPropertyPoco>();


            if (castedOldObj == null)
            {
                // With no old object, every field that differs from a new instance's values
                // (false, null Period) is reported as changed.
                castedOldObj = new FilterPresetPoco();
            }


            if (castedOldObj.IsChecked != IsChecked)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPresetPoco",
                        Property = "IsChecked",
                        NewValue = IsChecked,
                        OldValue = castedOldObj.IsChecked,
                        Key      = "?"
                    });
            }
            if (castedOldObj.IsFocused != IsFocused)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPresetPoco",
                        Property = "IsFocused",
                        NewValue = IsFocused,
                        OldValue = castedOldObj.IsFocused,
                        Key      = "?"
                    });
            }
            if (castedOldObj.Period != Period)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPresetPoco",
                        Property = "Period",
                        NewValue = Period,
                        OldValue = castedOldObj.Period,
                        Key      = "?"
                    });
            }
            if (castedOldObj.InklusivAktuellem != InklusivAktuellem)
            {
                result.Add(new ChangedPropertyPoco
                    {
                        Class    = "FilterPresetPoco",
                        Property = "InklusivAktuellem",
                        NewValue = InklusivAktuellem,
                        OldValue = castedOldObj.InklusivAktuellem,
                        Key      = "?"
                    });
            }




            // Key is always "?" because this type has no key fields.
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
            // A null or foreign-typed argument is simply unequal here, unlike
            // GetChangedProperties, which throws.
            FilterPresetPoco other = obj as FilterPresetPoco;

            // Prüfen ob das Objekt vom richtigen Typ ist
            if (other == null)
            {
                return false;
            }


            if (other.IsChecked != IsChecked)
            {
                return false;
            }
            if (other.IsFocused != IsFocused)
            {
                return false;
            }
            if (other.Period != Period)
            {
                return false;
            }
            if (other.InklusivAktuellem != InklusivAktuellem)
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Erzeugt ein neues Objekt vom Typ <see cref="FilterPresetPoco"/>.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new FilterPresetPoco();
        }

        /// <summary>
        /// Kopiert das aktuelle Objekt in das übergebene.
        /// </summary>
        /// <param name="destination">Das Zielobjekt.</param>
        public override void CopyIntoInternal(ICopyable destination)
        {
            FilterPresetPoco typedDestination = destination as FilterPresetPoco;


            // Prüfen ob das Objekt vom richtigen Typ ist
            if (typedDestination == null)
            {
                // This message reads destination.GetType(), so a null destination ends in a
                // NullReferenceException rather than this ArgumentException.
                throw new ArgumentException(string.Format("Argument is not of required type FilterPresetPoco but of type {0}.", destination.GetType()), nameof(destination));
            }


            base.CopyIntoInternal(typedDestination);


            typedDestination.IsChecked          = IsChecked;
            typedDestination.IsFocused          = IsFocused;
            typedDestination.Period             = Period;
            typedDestination.InklusivAktuellem  = InklusivAktuellem;
        }

        /// <summary>
        /// Kopiert das aktuelle Objekt in das übergebene, inklusive aller Fremdschlüssel.
        /// </summary>
        /// <param name="destination">Das Zielobjekt.</param>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            FilterPresetPoco typedDestination = destination as FilterPresetPoco;


            // Prüfen ob das Objekt vom richtigen Typ ist
            if (typedDestination == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type FilterPresetPoco but of type {0}.", destination.GetType()), nameof(destination));
            }


            base.CopyDeepIntoInternal(typedDestination);


            // All fields are value types or nullable value types, so the deep copy assigns the
            // same values as the shallow one.
            typedDestination.IsChecked          = IsChecked;
            typedDestination.IsFocused          = IsFocused;
            typedDestination.Period             = Period;
            typedDestination.InklusivAktuellem  = InklusivAktuellem;
        }

        /// <summary>
        /// Ignores IsFocused, so two presets that differ only in focus count as equal. A null or
        /// foreign-typed argument gives false.
        /// </summary>
        public bool EqualsDefault(Object obj)
        {
            FilterPresetPoco other = obj as FilterPresetPoco;

            if (other == null)
            {
                return false;
            }


            if (other.IsChecked != IsChecked)
            {
                return false;
            }
            if (other.Period != Period)
            {
                return false;
            }
            if (other.InklusivAktuellem != InklusivAktuellem)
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
