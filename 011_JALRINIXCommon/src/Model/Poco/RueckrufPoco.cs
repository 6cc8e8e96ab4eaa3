/*
 * Holds one product recall and how its return was handled, as a serializable record keyed by the
 * integer Id. Key identity comes from EqualsKey, GetHashCode, CompareKey and the shared
 * KeyEqComparer, and all of them look only at Id. EqualsFull instead compares each of the 24
 * properties declared here, comparing the handling user through its own EqualsFull and the batch
 * list element by element. GetChangedProperties walks the same properties in the same order and
 * emits one ChangedPropertyPoco per difference from an older snapshot, or from a blank instance
 * when there is none. CopyIntoInternal and CopyDeepIntoInternal first let the base class copy its
 * part and then copy every property here; they differ only in whether the user and the batches are
 * shared or cloned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Serialization;

using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Marked as a data contract, so only the members tagged DataMember travel when it is
    /// serialized; the static comparer and the methods below carry no data of their own.
    /// </summary>
    [DataContract]
    public class RueckrufPoco : BasePoco
    {
        /// <summary>
        /// Interne Id. ist zugleich der identity-Wert der Tabelle
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// Zulassungsnummer
        /// </summary>
        [DataMember]
        public virtual string Zulassungsnummer { get; set; }
        /// <summary>
        /// PZN
        /// </summary>
        [DataMember]
        public virtual int? PZN { get; set; }
        /// <summary>
        /// Datum von
        /// </summary>
        [DataMember]
        public virtual DateTime? DatumVon { get; set; }
        /// <summary>
        /// Datum bis
        /// </summary>
        [DataMember]
        public virtual DateTime? DatumBis { get; set; }
        /// <summary>
        /// Code des Herstellers
        /// </summary>
        [DataMember]
        public virtual string HerstellerCode { get; set; }
        /// <summary>
        /// Bezeichnung des Herstellers
        /// </summary>
        [DataMember]
        public virtual string HerstellerBezeichnung { get; set; }
        /// <summary>
        /// Bezeichnung des Artikels
        /// </summary>
        [DataMember]
        public virtual string Artikel { get; set; }
        /// <summary>
        /// Typ des Rueckrufs
        /// </summary>
        [DataMember]
        public virtual RueckrufTyp Typ { get; set; }
        /// <summary>
        /// Text des Grundes des Rueckrufs
        /// </summary>
        [DataMember]
        public virtual string Grund { get; set; }
        /// <summary>
        /// Menge die zurueckgesendet werden soll
        /// </summary>
        [DataMember]
        public virtual int Retourenmenge { get; set; }
        /// <summary>
        /// Information, ob und wann die Ware an den Lieferanten retourniert wurde
        /// </summary>
        [DataMember]
        public virtual string RetoureAnLieferant { get; set; }
        /// <summary>
        /// Benutzer, der die Bearbeitung der Retoure abgeschlossen hat
        /// </summary>
        [DataMember]
        public virtual UserPoco ErledigtDurch { get; set; }
        /// <summary>
        /// Zeitpunkt, an dem die Bearbeitung der Retoure abgeschlossen wurde
        /// </summary>
        [DataMember]
        public virtual DateTime? ErledigtAm { get; set; }
        /// <summary>
        /// Bemerkung zur Retoure
        /// </summary>
        [DataMember]
        public virtual string Bemerkung { get; set; }
        /// <summary>
        /// Zeitpunkt, zu dem zuletzt Waren mit dieser Zulassungsnummer verkauft wurden
        /// </summary>
        [DataMember]
        public virtual DateTime? LetzterBezug { get; set; }
        /// <summary>
        /// Zeitpunkt, zu dem zuletzt Waren mit dieser Zulassungsnummer im Warenbestand bewegt wurden
        /// </summary>
        [DataMember]
        public virtual DateTime? LetzteBewegung { get; set; }
        /// <summary>
        /// Lieferant, von dem zuletzt Waren mit dieser Zulassungsnummer bezogen wurden
        /// </summary>
        [DataMember]
        public virtual string LetzterLieferant { get; set; }
        /// <summary>
        /// Aktuell vorrätige Menge an Waren mit dieser Zulassungsnummer
        /// </summary>
        [DataMember]
        public virtual int? Lagerstand { get; set; }
        /// <summary>
        /// Anzahl der RueckrufDokument-Eintraege, die mit diesem Rueckruf verknuepft sind
        /// </summary>
        [DataMember]
        public virtual int EigeneDokumente { get; set; }
        /// <summary>
        /// Die zugeordneten Chargen
        /// </summary>
        [DataMember]
        public virtual List<RueckrufChargePoco> Chargen { get; set; }
        /// <summary>
        /// Zeitpunkt der letzten Abfrage der WaWi-Daten für diese Retoure
        /// </summary>
        [DataMember]
        public virtual DateTime? WaWiQueryTime { get; set; }
        /// <summary>
        /// Waren, mit dieser ZNR liegen in diesem Lagerort rum
        /// </summary>
        [DataMember]
        public virtual string PrimaerLagerort { get; set; }
        /// <summary>
        /// Weitere Lager, in denen ebenfalls Waren mit dieser ZNR liegen
        /// </summary>
        [DataMember]
        public virtual string WeitereLagerorte { get; set; }

        /// <summary>
        /// One shared comparer for hashed collections and LINQ set operations that should treat two
        /// recalls with the same Id as the same item. Because it is a public static field and not
        /// readonly, code elsewhere can replace it for all callers.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Key equality: true only when obj is this very instance, or an object of exactly the same
        /// runtime type with the same Id. Every other property is ignored, so two records with Id 7
        /// count as equal even if all their texts differ.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            // This is a reference check, because obj is typed as object and no operator is
            // redefined for it here.
            if (this == obj)
                return true;
            // The exact GetType comparison means that an instance of a derived type never matches,
            // even when its Id is the same.
            if (obj == null || GetType() != obj.GetType())
                return false;
            // This cast cannot yield null at this point, because the runtime types were just shown
            // to be identical.
            var ret = obj as RueckrufPoco;
            return ret.Id == Id;
        }

        /// <summary>
        /// Orders two recalls by Id for sorting, returning a negative, zero or positive number.
        /// Each Id is lifted to int? for Nullable.Compare, but a lifted int is never null, so the
        /// result is plain integer order, for example Id 3 against Id 9 gives a negative value.
        /// Passing a null record throws a NullReferenceException when its Id is read.
        /// </summary>
        public static int CompareKey(RueckrufPoco x, RueckrufPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;

        }

        /// <summary>
        /// The comparer behind KeyEqComparer, which turns the instance method EqualsKey into an
        /// IEqualityComparer so collections can use key identity.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<RueckrufPoco>
        {
            /// <summary>
            /// Two null arguments, or the same instance twice, count as equal; exactly one null
            /// counts as unequal. Only after these checks is EqualsKey called, which keeps it from
            /// ever being called on a null reference.
            /// </summary>
            public bool Equals(RueckrufPoco obj1, RueckrufPoco obj2)
            {
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// This delegates to the overridden GetHashCode below and so hashes only Id, matching
            /// EqualsKey; equal keys therefore always land in the same bucket. A null argument
            /// throws a NullReferenceException.
            /// </summary>
            public int GetHashCode(RueckrufPoco obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// The hash depends only on Id, so it stays consistent with EqualsKey but not with
        /// EqualsFull. Changing Id while the object is held in a hash set or dictionary leaves it
        /// in the wrong bucket, where lookups miss it.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Lists the property differences between this object, as the new state, and oldObj, as the
        /// old state. Each entry records the class name, the property name, the new value, the old
        /// value and this object's Id as a string key. The order of the entries follows the order
        /// in which the properties are declared.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and means that there is no previous state; any other
            // non-RueckrufPoco argument is rejected on the next line.
            RueckrufPoco oldObjSpezial = oldObj as RueckrufPoco;
            if (oldObjSpezial == null && oldObj != null)
                throw new ArgumentException("Das Argument muss vom Typ RueckrufPoco sein.", nameof(oldObj));
            var result = new List<ChangedPropertyPoco>();
            // With no old object, the comparison runs against a blank instance, so every property
            // that differs from its default is reported. For example, a new record with Id 5 and
            // Retourenmenge 3 yields entries with old values 0 and 0, and an entry for each
            // non-null string.
            if(oldObjSpezial == null)
                oldObjSpezial = new RueckrufPoco();
            // Id itself is tracked too, so comparing two different recalls reports the Id change
            // along with the others. The Key built below, for example "5", always uses the new Id.
            if(oldObjSpezial.Id != Id)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Id),
                        NewValue = Id,
                        OldValue = oldObjSpezial.Id,
                        Key = ""+Id
                    }
                );
            }
            // The string operator compares the text, not the reference. A null and an empty string
            // still differ, so changing "" to null is reported.
            if(oldObjSpezial.Zulassungsnummer != Zulassungsnummer)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Zulassungsnummer),
                        NewValue = Zulassungsnummer,
                        OldValue = oldObjSpezial.Zulassungsnummer,
                        Key = ""+Id
                    }
                );
            }
            // Nullable ints are compared by value and by presence, so null against 0 counts as a
            // change while null against null does not.
            if(oldObjSpezial.PZN != PZN)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(PZN),
                        NewValue = PZN,
                        OldValue = oldObjSpezial.PZN,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.DatumVon != DatumVon)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(DatumVon),
                        NewValue = DatumVon,
                        OldValue = oldObjSpezial.DatumVon,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.DatumBis != DatumBis)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(DatumBis),
                        NewValue = DatumBis,
                        OldValue = oldObjSpezial.DatumBis,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.HerstellerCode != HerstellerCode)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(HerstellerCode),
                        NewValue = HerstellerCode,
                        OldValue = oldObjSpezial.HerstellerCode,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.HerstellerBezeichnung != HerstellerBezeichnung)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(HerstellerBezeichnung),
                        NewValue = HerstellerBezeichnung,
                        OldValue = oldObjSpezial.HerstellerBezeichnung,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.Artikel != Artikel)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Artikel),
                        NewValue = Artikel,
                        OldValue = oldObjSpezial.Artikel,
                        Key = ""+Id
                    }
                );
            }
            // Typ is compared as an enum value; the blank instance used for a missing old object
            // carries the enum's default value.
            if(oldObjSpezial.Typ != Typ)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Typ),
                        NewValue = Typ,
                        OldValue = oldObjSpezial.Typ,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.Grund != Grund)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Grund),
                        NewValue = Grund,
                        OldValue = oldObjSpezial.Grund,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.Retourenmenge != Retourenmenge)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Retourenmenge),
                        NewValue = Retourenmenge,
                        OldValue = oldObjSpezial.Retourenmenge,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.RetoureAnLieferant != RetoureAnLieferant)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(RetoureAnLieferant),
                        NewValue = RetoureAnLieferant,
                        OldValue = oldObjSpezial.RetoureAnLieferant,
                        Key = ""+Id
                    }
                );
            }
            // When the old user is present, its EqualsFull decides. When it is null, the ?? falls
            // back to a reference test, so the result is equal only if the new user is null as
            // well. A null user replaced by any user, or the reverse, is therefore reported.
            if(!(oldObjSpezial.ErledigtDurch?.EqualsFull(ErledigtDurch) ?? oldObjSpezial.ErledigtDurch == ErledigtDurch))
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(ErledigtDurch),
                        NewValue = ErledigtDurch,
                        OldValue = oldObjSpezial.ErledigtDurch,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.ErledigtAm != ErledigtAm)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(ErledigtAm),
                        NewValue = ErledigtAm,
                        OldValue = oldObjSpezial.ErledigtAm,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.Bemerkung != Bemerkung)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Bemerkung),
                        NewValue = Bemerkung,
                        OldValue = oldObjSpezial.Bemerkung,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.LetzterBezug != LetzterBezug)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(LetzterBezug),
                        NewValue = LetzterBezug,
                        OldValue = oldObjSpezial.LetzterBezug,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.LetzteBewegung != LetzteBewegung)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(LetzteBewegung),
                        NewValue = LetzteBewegung,
                        OldValue = oldObjSpezial.LetzteBewegung,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.LetzterLieferant != LetzterLieferant)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(LetzterLieferant),
                        NewValue = LetzterLieferant,
                        OldValue = oldObjSpezial.LetzterLieferant,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.Lagerstand != Lagerstand)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Lagerstand),
                        NewValue = Lagerstand,
                        OldValue = oldObjSpezial.Lagerstand,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.EigeneDokumente != EigeneDokumente)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(EigeneDokumente),
                        NewValue = EigeneDokumente,
                        OldValue = oldObjSpezial.EigeneDokumente,
                        Key = ""+Id
                    }
                );
            }
            // A null list counts as 0 elements here, so null against an empty list is not a
            // change. Different counts, for example 2 old batches against 3 new ones, report the
            // whole list once. Equal counts fall through to the index-wise check below, which runs
            // only when the old list exists.
            if((oldObjSpezial.Chargen?.Count ?? 0) != (Chargen?.Count ?? 0))
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Chargen),
                        NewValue = Chargen,
                        OldValue = oldObjSpezial.Chargen,
                        Key = ""+Id
                    }
                );
            }
            else if(oldObjSpezial.Chargen != null && oldObjSpezial.Chargen.Where((w1,index) => !w1.EqualsFull(Chargen[index])).Any())
            {
                // Reached when both lists have the same length and some batch differs by
                // EqualsFull from the one at the same index, so merely reordering the batches is
                // reported. The entry holds the two list references themselves, not copies of
                // them.
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(Chargen),
                        NewValue = Chargen,
                        OldValue = oldObjSpezial.Chargen,
                        Key = ""+Id
                    }
                );
            }
            // WaWiQueryTime is a tracked property like the others, so refreshing it alone still
            // produces a change entry.
            if(oldObjSpezial.WaWiQueryTime != WaWiQueryTime)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(WaWiQueryTime),
                        NewValue = WaWiQueryTime,
                        OldValue = oldObjSpezial.WaWiQueryTime,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.PrimaerLagerort != PrimaerLagerort)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(PrimaerLagerort),
                        NewValue = PrimaerLagerort,
                        OldValue = oldObjSpezial.PrimaerLagerort,
                        Key = ""+Id
                    }
                );
            }
            if(oldObjSpezial.WeitereLagerorte != WeitereLagerorte)
            {
                result.Add(
                    new ChangedPropertyPoco
                    {
                        Class = nameof(RueckrufPoco),
                        Property = nameof(WeitereLagerorte),
                        NewValue = WeitereLagerorte,
                        OldValue = oldObjSpezial.WeitereLagerorte,
                        Key = ""+Id
                    }
                );
            }
            // An empty list means that no property declared here differs; the method never returns
            // null.
            return result;
        }

        /// <summary>
        /// Value equality across the 24 properties declared here. It returns false for null and for
        /// objects that cannot be cast to RueckrufPoco, and it stops at the first difference.
        /// Properties inherited from BasePoco are not compared in this method.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var that = obj as RueckrufPoco;
            if(that == null)
                return false;
            // Id is checked first, so records with different keys fail without comparing any of
            // the remaining properties.
            if(that.Id != Id)
                return false;
            if(that.Zulassungsnummer != Zulassungsnummer)
                return false;
            if(that.PZN != PZN)
                return false;
            if(that.DatumVon != DatumVon)
                return false;
            if(that.DatumBis != DatumBis)
                return false;
            if(that.HerstellerCode != HerstellerCode)
                return false;
            if(that.HerstellerBezeichnung != HerstellerBezeichnung)
                return false;
            if(that.Artikel != Artikel)
                return false;
            if(that.Typ != Typ)
                return false;
            if(that.Grund != Grund)
                return false;
            if(that.Retourenmenge != Retourenmenge)
                return false;
            if(that.RetoureAnLieferant != RetoureAnLieferant)
                return false;
            // The same rule as in GetChangedProperties: the other object's user decides through
            // its EqualsFull, and when that user is null the two are equal only if this one is
            // null too.
            if(!(that.ErledigtDurch?.EqualsFull(ErledigtDurch) ?? that.ErledigtDurch == ErledigtDurch))
                return false;
            if(that.ErledigtAm != ErledigtAm)
                return false;
            if(that.Bemerkung != Bemerkung)
                return false;
            if(that.LetzterBezug != LetzterBezug)
                return false;
            if(that.LetzteBewegung != LetzteBewegung)
                return false;
            if(that.LetzterLieferant != LetzterLieferant)
                return false;
            if(that.Lagerstand != Lagerstand)
                return false;
            if(that.EigeneDokumente != EigeneDokumente)
                return false;
            // Both counts are nullable here, so a null list and an empty list differ: null against
            // 0 returns false. When the counts match and the other list exists, each batch is
            // compared with the one at the same index, so the same batches in a different order
            // are not equal.
            if(that.Chargen?.Count() != Chargen?.Count())
                return false;
            else if(that.Chargen != null && that.Chargen.Where((w1,index) => !w1.EqualsFull(Chargen[index])).Any())
                return false;
            if(that.WaWiQueryTime != WaWiQueryTime)
                return false;
            if(that.PrimaerLagerort != PrimaerLagerort)
                return false;
            if(that.WeitereLagerorte != WeitereLagerorte)
                return false;
            // Reached only when all compared properties match.
            return true;
        }

        /// <summary>
        /// Supplies a blank instance of this exact type through the ISelfFactory contract; every
        /// property holds its default value.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new RueckrufPoco();
        }

        /// <summary>
        /// Shallow copy into an existing RueckrufPoco: the base class copies its part first, then
        /// each property here is assigned. A destination of any other type is rejected with an
        /// ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destinationSpecial = destination as RueckrufPoco;
            if(destinationSpecial == null)
                throw new ArgumentException($"Argument is not of required type {nameof(RueckrufPoco)} but of type {destination.GetType()}.", nameof(destination));
            base.CopyIntoInternal(destinationSpecial);
            destinationSpecial.Id = Id;
            destinationSpecial.Zulassungsnummer = Zulassungsnummer;
            destinationSpecial.PZN = PZN;
            destinationSpecial.DatumVon = DatumVon;
            destinationSpecial.DatumBis = DatumBis;
            destinationSpecial.HerstellerCode = HerstellerCode;
            destinationSpecial.HerstellerBezeichnung = HerstellerBezeichnung;
            destinationSpecial.Artikel = Artikel;
            destinationSpecial.Typ = Typ;
            destinationSpecial.Grund = Grund;
            destinationSpecial.Retourenmenge = Retourenmenge;
            destinationSpecial.RetoureAnLieferant = RetoureAnLieferant;
            // The handling user is shared, not cloned, so changes made to it through either object
            // show up in both.
            destinationSpecial.ErledigtDurch = ErledigtDurch;
            destinationSpecial.ErledigtAm = ErledigtAm;
            destinationSpecial.Bemerkung = Bemerkung;
            destinationSpecial.LetzterBezug = LetzterBezug;
            destinationSpecial.LetzteBewegung = LetzteBewegung;
            destinationSpecial.LetzterLieferant = LetzterLieferant;
            destinationSpecial.Lagerstand = Lagerstand;
            destinationSpecial.EigeneDokumente = EigeneDokumente;
            // A new list is built, so adding or removing batches on one side leaves the other list
            // unchanged, but the batch objects themselves are shared between the two lists. A null
            // list stays null.
            destinationSpecial.Chargen = Chargen?.ToList();
            destinationSpecial.WaWiQueryTime = WaWiQueryTime;
            destinationSpecial.PrimaerLagerort = PrimaerLagerort;
            destinationSpecial.WeitereLagerorte = WeitereLagerorte;
        }

        /// <summary>
        /// Deep copy into an existing RueckrufPoco: like CopyIntoInternal, except that the user and
        /// each batch are cloned through CopyDeep. Strings, dates and numbers are assigned
        /// directly, because they are immutable or value types.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destinationSpecial = destination as RueckrufPoco;
            if(destinationSpecial == null)
                throw new ArgumentException($"Argument is not of required type {nameof(RueckrufPoco)} but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(destinationSpecial);
            destinationSpecial.Id = Id;
            destinationSpecial.Zulassungsnummer = Zulassungsnummer;
            destinationSpecial.PZN = PZN;
            destinationSpecial.DatumVon = DatumVon;
            destinationSpecial.DatumBis = DatumBis;
            destinationSpecial.HerstellerCode = HerstellerCode;
            destinationSpecial.HerstellerBezeichnung = HerstellerBezeichnung;
            destinationSpecial.Artikel = Artikel;
            destinationSpecial.Typ = Typ;
            destinationSpecial.Grund = Grund;
            destinationSpecial.Retourenmenge = Retourenmenge;
            destinationSpecial.RetoureAnLieferant = RetoureAnLieferant;
            // The null-conditional call keeps a missing user missing; otherwise the copy owns its
            // own user object.
            destinationSpecial.ErledigtDurch = ErledigtDurch?.CopyDeep();
            destinationSpecial.ErledigtAm = ErledigtAm;
            destinationSpecial.Bemerkung = Bemerkung;
            destinationSpecial.LetzterBezug = LetzterBezug;
            destinationSpecial.LetzteBewegung = LetzteBewegung;
            destinationSpecial.LetzterLieferant = LetzterLieferant;
            destinationSpecial.Lagerstand = Lagerstand;
            destinationSpecial.EigeneDokumente = EigeneDokumente;
            // Every batch is cloned one by one, keeping the list order, so the copy shares neither
            // the list nor its elements with the source.
            destinationSpecial.Chargen = Chargen?.Select(n => n.CopyDeep()).ToList();
            destinationSpecial.WaWiQueryTime = WaWiQueryTime;
            destinationSpecial.PrimaerLagerort = PrimaerLagerort;
            destinationSpecial.WeitereLagerorte = WeitereLagerorte;
        }
    }
}
