/*
 * Holds a set of decimal settings for actions as a data-contract object identified by an integer
 * Id. Identity uses Id alone in EqualsKey, GetHashCode, CompareKey and the nested
 * KeyEqualityComparer, while EqualsFull and GetChangedProperties compare Id and all nine decimals
 * in one fixed order. Every property is a value type, so CopyIntoInternal and CopyDeepIntoInternal
 * assign the same values after their base calls and give identical results for this class's own
 * properties. ToString renders the decimals on one line for debugging.
 */
namespace JALRINIX.Common.Model.Poco
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    /// <summary>
    /// Hält die Datenbank-relevanten Einstellungen zu Aktionen. Die Datenbank-Tabelle soll immer nur eine Datenzeile haben.
    /// </summary>
    [DataContract]
    public class EinstellungenAktionenPoco : BasePoco
    {
        /// <summary>
        /// Die Id der Datenzeile.
        /// </summary>
        [Key]
        [DataMember]
        public virtual int Id { get; set; }

        /// <summary>
        /// Der aktuelle RSG-Wert.
        /// </summary>
        [DataMember]
        public virtual decimal RSG { get; set; }

        /// <summary>
        /// Der aktuelle RSE Wert.
        /// </summary>
        [DataMember]
        public virtual decimal RSE { get; set; }

        /// <summary>
        /// Der aktuelle EWG Wert.
        /// </summary>
        [DataMember]
        public virtual decimal EWG { get; set; }

        /// <summary>
        /// Der aktuelle EWE Wert.
        /// </summary>
        [DataMember]
        public virtual decimal EWE { get; set; }

        /// <summary>
        /// Der aktuelle LRG Wert.
        /// </summary>
        [DataMember]
        public virtual decimal LRG { get; set; }

        /// <summary>
        /// Der aktuelle LRE Wert.
        /// </summary>
        [DataMember]
        public virtual decimal LRE { get; set; }

        /// <summary>
        /// Der aktuelle Absatzsteigerungsfaktor.
        /// </summary>
        [DataMember]
        public virtual decimal Absatzsteigerungsfaktor { get; set; }

        /// <summary>
        /// Die aktuelle Bevorratungszeit.
        /// </summary>
        [DataMember]
        public virtual decimal Bevorratungszeit { get; set; }

        /// <summary>
        /// Gets or sets the fiktive Lagerreichweite. 
        /// </summary>
        [DataMember]
        public virtual decimal FiktiveLagerreichweite { get; set; }

        // Eine eigene Selection vergleicht Listen von Pococlassen nur nach ihrem Key (da Listenelemente von gleichem Typ sind)
        public static KeyEqualityComparer KeyEqComparer
            = new KeyEqualityComparer();

        /// <summary>
        /// Comparer for collections that treats two settings objects as equal when their Id values
        /// and runtime types match, ignoring all decimal values.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<EinstellungenAktionenPoco>
        {
            public bool Equals(EinstellungenAktionenPoco obj1, EinstellungenAktionenPoco obj2)
            {
                // The same instance or two nulls are equal; exactly one null is unequal, which
                // keeps EqualsKey from being called on null.
                if (obj1 == obj2)
                {
                    return true;
                }
                if ((obj1 == null) || (obj2 == null))
                {
                    return false;
                }
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Hashes by Id through the overridden GetHashCode, consistent with Equals; a null
            /// argument throws NullReferenceException.
            /// </summary>
            public int GetHashCode(EinstellungenAktionenPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Gets a value indicating whether equals key.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj) return true;
            // A null argument, or another runtime type including a subclass, never matches.
            if (obj == default || GetType() != obj.GetType()) return false;
            // Only Id decides: two objects with Id 1 but different RSG values are key-equal.
            return ((EinstellungenAktionenPoco)obj).Id == Id;
        }

        /// <summary>
        /// Checks if keys match.
        /// </summary>
        public static int CompareKey(EinstellungenAktionenPoco x, EinstellungenAktionenPoco y)
        {
            int result = 0;
            // Both ints are lifted to int? and are never null, so this is numeric order: Id 1
            // against 2 is negative, and equal Ids give zero. Null arguments throw on property
            // access.
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        /// <summary>
        /// Get hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses the key only, so changing Id on an object stored in a hash set leaves
            // it under its old hash.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Vergleicht jedes Attribut dieser Klasse, auch den möglichen Inhalt von Objektreferenzen wie ArtikelPoco.
        /// Mögliche Orders des Inhalts von Objektreferenzen werden dabei ignoriert!
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // Null or an EinstellungenAktionenPoco is accepted; any other type throws
            // ArgumentException.
            EinstellungenAktionenPoco oldEinstellungen = oldObj as EinstellungenAktionenPoco;
            if (oldEinstellungen == null && oldObj != null)
                throw new System.ArgumentException("Das Argument muss vom Typ EinstellungenAktionenPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> diffList = new List<ChangedPropertyPoco>();

            // Without an old object, each property is compared with a default instance whose Id
            // and decimals are all 0, so every nonzero value is reported.
            if (oldEinstellungen == null)
                oldEinstellungen = new EinstellungenAktionenPoco();

            // Key is this object's Id as text. For example, Id 1 with RSG changed from 2.5 to 3
            // adds one entry for RSG from 2.5 to 3 with Key "1".
            if (oldEinstellungen.Id != this.Id)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "Id", NewValue = this.Id, OldValue = oldEinstellungen.Id, Key = this.Id.ToString() });
            // Decimal comparison is by numeric value, so 1.0 and 1.00 differ only in scale and are
            // not reported as changed.
            if (oldEinstellungen.RSG != this.RSG)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "RSG", NewValue = this.RSG, OldValue = oldEinstellungen.RSG, Key = this.Id.ToString() });
            if (oldEinstellungen.RSE != this.RSE)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "RSE", NewValue = this.RSE, OldValue = oldEinstellungen.RSE, Key = this.Id.ToString() });
            if (oldEinstellungen.EWG != this.EWG)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "EWG", NewValue = this.EWG, OldValue = oldEinstellungen.EWG, Key = this.Id.ToString() });
            if (oldEinstellungen.EWE != this.EWE)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "EWE", NewValue = this.EWE, OldValue = oldEinstellungen.EWE, Key = this.Id.ToString() });
            if (oldEinstellungen.LRG != this.LRG)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "LRG", NewValue = this.LRG, OldValue = oldEinstellungen.LRG, Key = this.Id.ToString() });
            if (oldEinstellungen.LRE != this.LRE)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "LRE", NewValue = this.LRE, OldValue = oldEinstellungen.LRE, Key = this.Id.ToString() });
            if (oldEinstellungen.Absatzsteigerungsfaktor != this.Absatzsteigerungsfaktor)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "Absatzsteigerungsfaktor", NewValue = this.Absatzsteigerungsfaktor, OldValue = oldEinstellungen.Absatzsteigerungsfaktor, Key = this.Id.ToString() });
            if (oldEinstellungen.Bevorratungszeit != this.Bevorratungszeit)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "Bevorratungszeit", NewValue = this.Bevorratungszeit, OldValue = oldEinstellungen.Bevorratungszeit, Key = this.Id.ToString() });
            if (oldEinstellungen.FiktiveLagerreichweite != this.FiktiveLagerreichweite)
                diffList.Add(new ChangedPropertyPoco() { Class = "EinstellungenAktionenPoco", Property = "FiktiveLagerreichweite", NewValue = this.FiktiveLagerreichweite, OldValue = oldEinstellungen.FiktiveLagerreichweite, Key = this.Id.ToString() });
            // Entries appear in declaration order; an empty list means nothing differs.
            return diffList;
        }

        /// <summary>
        /// Checks if all members match.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            // Null, or an object that is not an EinstellungenAktionenPoco, gives false; subclasses
            // pass this cast.
            EinstellungenAktionenPoco other = obj as EinstellungenAktionenPoco;
            if (other == null) return false;
            // Returns at the first difference. Decimals compare by value, so scale alone, as in
            // 2.50 against 2.5, is no difference. Base members are not compared.
            if (other.Id != Id) return false;
            if (other.RSG != RSG) return false;
            if (other.RSE != RSE) return false;
            if (other.EWG != EWG) return false;
            if (other.EWE != EWE) return false;
            if (other.LRG != LRG) return false;
            if (other.LRE != LRE) return false;
            if (other.Absatzsteigerungsfaktor != Absatzsteigerungsfaktor) return false;
            if (other.Bevorratungszeit != Bevorratungszeit) return false;
            if (other.FiktiveLagerreichweite != FiktiveLagerreichweite) return false;
            return true;
        }

        /// <summary>
        /// Create instance internal.
        /// </summary>
        public override QUAVABEX.DataModel.ISelfFactory CreateInstanceInternal()
        {
            // Returns a fresh default instance of this type through ISelfFactory.
            return new EinstellungenAktionenPoco();
        }

        /// <summary>
        /// Copy into internal.
        /// </summary>
        public override void CopyIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            // A destination of the wrong type throws ArgumentException naming that type. A null
            // destination throws NullReferenceException from the GetType call in the message.
            var typedDestination = destination as EinstellungenAktionenPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type EinstellungenAktionenPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            // Base members are copied first, then every property of this class by value.
            base.CopyIntoInternal(typedDestination);
            typedDestination.Id = this.Id;
            typedDestination.RSG = this.RSG;
            typedDestination.RSE = this.RSE;
            typedDestination.EWG = this.EWG;
            typedDestination.EWE = this.EWE;
            typedDestination.LRG = this.LRG;
            typedDestination.LRE = this.LRE;
            typedDestination.Absatzsteigerungsfaktor = this.Absatzsteigerungsfaktor;
            typedDestination.Bevorratungszeit = this.Bevorratungszeit;
            typedDestination.FiktiveLagerreichweite = this.FiktiveLagerreichweite;
        }

        /// <summary>
        /// Copy deep into internal.
        /// </summary>
        public override void CopyDeepIntoInternal(QUAVABEX.DataModel.ICopyable destination)
        {
            // Same type check and exceptions as in CopyIntoInternal.
            var typedDestination = destination as EinstellungenAktionenPoco;
            if (typedDestination == null)
            {
                throw new ArgumentException(
                    string.Format("Argument is not of required type EinstellungenAktionenPoco but of type {0}.", destination.GetType()),
                    nameof(destination));
            }

            // Apart from this base call, the deep copy is identical to the shallow one, since the
            // int and decimals are copied by value anyway.
            base.CopyDeepIntoInternal(typedDestination);
            typedDestination.Id = this.Id;
            typedDestination.RSG = this.RSG;
            typedDestination.RSE = this.RSE;
            typedDestination.EWG = this.EWG;
            typedDestination.EWE = this.EWE;
            typedDestination.LRG = this.LRG;
            typedDestination.LRE = this.LRE;
            typedDestination.Absatzsteigerungsfaktor = this.Absatzsteigerungsfaktor;
            typedDestination.Bevorratungszeit = this.Bevorratungszeit;
            typedDestination.FiktiveLagerreichweite = this.FiktiveLagerreichweite;
        }

        /// <summary>
        /// Gibt den Inhalt im Debugger aus.
        /// </summary>
        public override string ToString()
        {
            // Id is left out of the text. The values are formatted with the current culture, so
            // the decimal separator depends on the machine's settings.
            return $"EinstellungenAktionenPoco: " +
                $"RSG {this.RSG} | " +
                $"RSE {this.RSE} | " +
                $"EWG {this.EWG} | " +
                $"EWE {this.EWE} | " +
                $"LRG {this.LRG} | " +
                $"LRE {this.LRE} | " +
                $"Absatzsteigerungsfaktor {this.Absatzsteigerungsfaktor} | Bevorratungszeit {this.Bevorratungszeit} | " +
                $"Fiktive Lagerreichw. {this.FiktiveLagerreichweite}";
        }
    }
}
