/*
 * BelegPoco is a serializable record whose identity is its integer Id alone, while its full
 * comparison, change-list and copy methods cover every property. EqualsKey, CompareKey,
 * GetHashCode and the nested KeyEqualityComparer look only at Id. EqualsFull and
 * GetChangedProperties check the same properties in the same order: referenced records go through
 * their own EqualsFull, and nullable values must match in both value and HasValue.
 * CopyIntoInternal shares referenced records, and CopyDeepIntoInternal replaces each non-null one
 * with a CopyDeep copy; both run the base copy first. A property left out of any of these four
 * methods is silently ignored by it.
 */
using QUAVABEX.DataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Beleg
    /// </summary>
    [DataContract]
    public class BelegPoco : BasePoco
    {
        /// <summary>
        /// One shared comparer instance for hash-based collections or Distinct calls. It treats two
        /// BelegPoco objects with the same Id as one entry, so records with Id 7 but different
        /// Bezeichnung collapse into a single key.
        /// </summary>
        public static BelegPoco.KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Identifikation
        /// </summary>
        [DataMember, Key]
        public virtual int Id { get; set; }

        /// <summary>
        /// Alphaschein
        /// </summary>
        [DataMember]
        public virtual AlphascheinPoco Alphaschein { get; set; }
        /// <summary>
        /// Agenda
        /// </summary>
        [DataMember]
        public virtual AgendaPoco Agenda { get; set; }
        /// <summary>
        /// Gutschrift
        /// </summary>
        [DataMember]
        public virtual GutschriftPoco Gutschrift { get; set; }
        /// <summary>
        /// Rechnung
        /// </summary>
        [DataMember]
        public virtual RechnungPoco Rechnung { get; set; }
        /// <summary>
        /// Tageslieferschein
        /// </summary>
        [DataMember]
        public virtual TageslieferscheinPoco Tageslieferschein { get; set; }
        /// <summary>
        /// Rueckruf
        /// </summary>
        [DataMember]
        public virtual RueckrufPoco Rueckruf { get; set; }
        /// <summary>
        /// Evidenz
        /// </summary>
        [DataMember]
        public virtual EvidenzPoco Evidenz { get; set; }
        /// <summary>
        /// FibuExport
        /// </summary>
        [DataMember]
        public virtual FibuExportPoco FibuExport { get; set; }
        /// <summary>
        /// Bezeichnung
        /// </summary>
        [DataMember]
        public virtual string Bezeichnung { get; set; }
        /// <summary>
        /// Belegdatum
        /// </summary>
        [DataMember]
        public virtual System.DateTime Belegdatum { get; set; }
        /// <summary>
        /// Bemerkung
        /// </summary>
        [DataMember]
        public virtual string Bemerkung { get; set; }
        /// <summary>
        /// Zeitpunkt
        /// </summary>
        [DataMember]
        public virtual System.DateTime Zeitpunkt { get; set; }
        /// <summary>
        /// ArchiveNode
        /// </summary>
        [DataMember]
        public virtual ArchiveNodePoco ArchiveNode { get; set; }
        /// <summary>
        /// BelegMenge
        /// </summary>
        [DataMember]
        public virtual System.Nullable<decimal> BelegMenge { get; set; }
        /// <summary>
        /// BelegWert
        /// </summary>
        [DataMember]
        public virtual System.Nullable<decimal> BelegWert { get; set; }
        /// <summary>
        /// BelegWertRechnung
        /// </summary>
        [DataMember]
        public virtual System.Nullable<decimal> BelegWertRechnung { get; set; }
        /// <summary>
        /// AnzahlPositionen
        /// </summary>
        [DataMember]
        public virtual System.Nullable<int> AnzahlPositionen { get; set; }
        /// <summary>
        /// BelegFakturiert
        /// </summary>
        [DataMember]
        public virtual System.Nullable<bool> BelegFakturiert { get; set; }
        /// <summary>
        /// RekoFreigegeben
        /// </summary>
        [DataMember]
        public virtual System.Nullable<bool> RekoFreigegeben { get; set; }
        /// <summary>
        /// IsDeleted
        /// </summary>
        [DataMember]
        public virtual bool IsDeleted { get; set; }

        /// <summary>
        /// Compares the primary key (PK) of this object with PK of other object.
        /// </summary>
        /// <param name="obj">Other object to compare with.</param>
        /// <returns>True if both objects have identicall PK, otherwise false.</returns>
        public override bool EqualsKey(object obj)
        {
            // The same reference, including both being this, is equal without any further checks.
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so an instance of a subclass with the same Id is
            // not key-equal, and neither is null.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // The cast cannot yield null here because the type check above passed. Example:
            // this.Id 7 and obj.Id 7 gives true, whatever the other properties hold.
            return (obj as BelegPoco).Id == this.Id;
        }

        /// <summary>
        /// Compare using key which is sufficient and is a prerequisity for equals.
        /// </summary>
        /// <param name="x">First item</param>
        /// <param name="y">Secondo item</param>
        /// <returns></returns>
        public static int CompareKey(BelegPoco x, BelegPoco y)
        {
            int result = 0;
            // Both Id values are plain ints lifted to int?, so the null handling of
            // Nullable.Compare never applies and this is an ordinary integer order. Example: x.Id
            // 3 and y.Id 5 gives a negative result. A null x or y throws when its Id is read.
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        /// <summary>
        /// Returns the hashcode of the primary key (PK).
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash comes only from Id, which keeps it consistent with EqualsKey and
            // KeyEqualityComparer. Changing Id while the object sits in a hash-based set or
            // dictionary leaves it under the old bucket.
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Gets the Changed Properties between current object (this) and old object with PropertyName, OldValue and NewValue. Also contains the PK.
        /// </summary>
        /// <param name="oldObj">object to compare to.</param>
        /// <param name="propertyInclusion">Level of attribute inclusion (PropertyName, OldValue, NewValue).</param>
        /// <returns></returns>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and handled below; a non-null object of another type fails
            // the as-cast and is rejected with an ArgumentException.
            BelegPoco oldA = oldObj as BelegPoco;
            if (oldA == null && oldObj != null)
            throw new ArgumentException($"Das Argument muss vom Typ BelegPoco sein.", nameof(oldObj));

            List<ChangedPropertyPoco> change = new();
            // With no old object, the new record is compared against a blank one. Every property
            // that differs from its default is reported, so a new record with Id 12 and
            // Bezeichnung "A" yields entries for Id and Bezeichnung, plus any other set values.
            if (oldA == null) oldA = new();

            // Each entry's Key is the current Id as text, even for the entry that reports a
            // changed Id. For example, Id changing from 4 to 9 gets Key "9".
            if (oldA.Id != this.Id)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Id), NewValue = this.Id, OldValue = oldA.Id, Key = this.Id.ToString()});
            // If the old reference is non-null, its EqualsFull decides. If it is null, the ??
            // fallback compares references, which is true only when the new one is null too. So
            // null to set, set to null, and set to a differing record each add an entry.
            if (!(oldA.Alphaschein?.EqualsFull(this.Alphaschein) ?? oldA.Alphaschein == this.Alphaschein))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Alphaschein), NewValue = this.Alphaschein, OldValue = oldA.Alphaschein, Key = this.Id.ToString()});
            if (!(oldA.Agenda?.EqualsFull(this.Agenda) ?? oldA.Agenda == this.Agenda))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Agenda), NewValue = this.Agenda, OldValue = oldA.Agenda, Key = this.Id.ToString()});
            if (!(oldA.Gutschrift?.EqualsFull(this.Gutschrift) ?? oldA.Gutschrift == this.Gutschrift))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Gutschrift), NewValue = this.Gutschrift, OldValue = oldA.Gutschrift, Key = this.Id.ToString()});
            if (!(oldA.Rechnung?.EqualsFull(this.Rechnung) ?? oldA.Rechnung == this.Rechnung))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Rechnung), NewValue = this.Rechnung, OldValue = oldA.Rechnung, Key = this.Id.ToString()});
            if (!(oldA.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? oldA.Tageslieferschein == this.Tageslieferschein))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Tageslieferschein), NewValue = this.Tageslieferschein, OldValue = oldA.Tageslieferschein, Key = this.Id.ToString()});
            if (!(oldA.Rueckruf?.EqualsFull(this.Rueckruf) ?? oldA.Rueckruf == this.Rueckruf))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Rueckruf), NewValue = this.Rueckruf, OldValue = oldA.Rueckruf, Key = this.Id.ToString()});
            if (!(oldA.Evidenz?.EqualsFull(this.Evidenz) ?? oldA.Evidenz == this.Evidenz))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Evidenz), NewValue = this.Evidenz, OldValue = oldA.Evidenz, Key = this.Id.ToString()});
            if (!(oldA.FibuExport?.EqualsFull(this.FibuExport) ?? oldA.FibuExport == this.FibuExport))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.FibuExport), NewValue = this.FibuExport, OldValue = oldA.FibuExport, Key = this.Id.ToString()});
            // Strings are compared by value; null and an empty string count as different and
            // produce an entry.
            if (oldA.Bezeichnung != this.Bezeichnung)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Bezeichnung), NewValue = this.Bezeichnung, OldValue = oldA.Bezeichnung, Key = this.Id.ToString()});
            // DateTime equality compares ticks only, so a value that differs only in Kind is not
            // reported.
            if (oldA.Belegdatum != this.Belegdatum)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Belegdatum), NewValue = this.Belegdatum, OldValue = oldA.Belegdatum, Key = this.Id.ToString()});
            if (oldA.Bemerkung != this.Bemerkung)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Bemerkung), NewValue = this.Bemerkung, OldValue = oldA.Bemerkung, Key = this.Id.ToString()});
            if (oldA.Zeitpunkt != this.Zeitpunkt)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.Zeitpunkt), NewValue = this.Zeitpunkt, OldValue = oldA.Zeitpunkt, Key = this.Id.ToString()});
            if (!(oldA.ArchiveNode?.EqualsFull(this.ArchiveNode) ?? oldA.ArchiveNode == this.ArchiveNode))
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.ArchiveNode), NewValue = this.ArchiveNode, OldValue = oldA.ArchiveNode, Key = this.Id.ToString()});
            // Nullable values need both the same underlying value and the same HasValue. Example:
            // old null and new 0m both default to 0, but HasValue differs, so an entry is added.
            // Decimal equality ignores scale, so 1.0m to 1.00m is not reported.
            if (oldA.BelegMenge.GetValueOrDefault() != this.BelegMenge.GetValueOrDefault() || oldA.BelegMenge.HasValue != this.BelegMenge.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.BelegMenge), NewValue = this.BelegMenge, OldValue = oldA.BelegMenge, Key = this.Id.ToString()});
            if (oldA.BelegWert.GetValueOrDefault() != this.BelegWert.GetValueOrDefault() || oldA.BelegWert.HasValue != this.BelegWert.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.BelegWert), NewValue = this.BelegWert, OldValue = oldA.BelegWert, Key = this.Id.ToString()});
            if (oldA.BelegWertRechnung.GetValueOrDefault() != this.BelegWertRechnung.GetValueOrDefault() || oldA.BelegWertRechnung.HasValue != this.BelegWertRechnung.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.BelegWertRechnung), NewValue = this.BelegWertRechnung, OldValue = oldA.BelegWertRechnung, Key = this.Id.ToString()});
            if (oldA.AnzahlPositionen.GetValueOrDefault() != this.AnzahlPositionen.GetValueOrDefault() || oldA.AnzahlPositionen.HasValue != this.AnzahlPositionen.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.AnzahlPositionen), NewValue = this.AnzahlPositionen, OldValue = oldA.AnzahlPositionen, Key = this.Id.ToString()});
            // For bool? the HasValue test is what separates null from false, since both default to
            // false.
            if (oldA.BelegFakturiert.GetValueOrDefault() != this.BelegFakturiert.GetValueOrDefault() || oldA.BelegFakturiert.HasValue != this.BelegFakturiert.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.BelegFakturiert), NewValue = this.BelegFakturiert, OldValue = oldA.BelegFakturiert, Key = this.Id.ToString()});
            if (oldA.RekoFreigegeben.GetValueOrDefault() != this.RekoFreigegeben.GetValueOrDefault() || oldA.RekoFreigegeben.HasValue != this.RekoFreigegeben.HasValue)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.RekoFreigegeben), NewValue = this.RekoFreigegeben, OldValue = oldA.RekoFreigegeben, Key = this.Id.ToString()});
            if (oldA.IsDeleted != this.IsDeleted)
            change.Add(new() { Class = "BelegPoco", Property = nameof(this.IsDeleted), NewValue = this.IsDeleted, OldValue = oldA.IsDeleted, Key = this.Id.ToString()});

            // Entries follow the property order above, and the list is empty when nothing differs.
            return change;
        }
        /// <summary>
        /// Compares equality of all properties of current object (this) with old. 
        /// </summary>
        /// <param name="obj">object to compare to.</param>
        /// <returns></returns>
        public override bool EqualsFull(object obj)
        {
            // Unlike EqualsKey, this uses an as-cast, so an instance of a subclass is accepted and
            // compared. Null or an unrelated type gives false.
            BelegPoco oldA = obj as BelegPoco;
            if (oldA == null)
            {
                return false;
            }
            // Returns at the first difference, starting with Id, so records with different keys
            // are rejected before any nested record is walked.
            if (oldA.Id != this.Id) return false;
            // Referenced records are compared by their own EqualsFull, so the check descends into
            // them and can cost as much as comparing the whole reachable graph. The null rule is
            // the same as in GetChangedProperties.
            if (!(oldA.Alphaschein?.EqualsFull(this.Alphaschein) ?? oldA.Alphaschein == this.Alphaschein)) return false;
            if (!(oldA.Agenda?.EqualsFull(this.Agenda) ?? oldA.Agenda == this.Agenda)) return false;
            if (!(oldA.Gutschrift?.EqualsFull(this.Gutschrift) ?? oldA.Gutschrift == this.Gutschrift)) return false;
            if (!(oldA.Rechnung?.EqualsFull(this.Rechnung) ?? oldA.Rechnung == this.Rechnung)) return false;
            if (!(oldA.Tageslieferschein?.EqualsFull(this.Tageslieferschein) ?? oldA.Tageslieferschein == this.Tageslieferschein)) return false;
            if (!(oldA.Rueckruf?.EqualsFull(this.Rueckruf) ?? oldA.Rueckruf == this.Rueckruf)) return false;
            if (!(oldA.Evidenz?.EqualsFull(this.Evidenz) ?? oldA.Evidenz == this.Evidenz)) return false;
            if (!(oldA.FibuExport?.EqualsFull(this.FibuExport) ?? oldA.FibuExport == this.FibuExport)) return false;
            // Strings compare by value, and DateTime by ticks.
            if (oldA.Bezeichnung != this.Bezeichnung) return false;
            if (oldA.Belegdatum != this.Belegdatum) return false;
            if (oldA.Bemerkung != this.Bemerkung) return false;
            if (oldA.Zeitpunkt != this.Zeitpunkt) return false;
            if (!(oldA.ArchiveNode?.EqualsFull(this.ArchiveNode) ?? oldA.ArchiveNode == this.ArchiveNode)) return false;
            // Same rule as in GetChangedProperties: an unset value and a value equal to the
            // default are not equal.
            if (oldA.BelegMenge.GetValueOrDefault() != this.BelegMenge.GetValueOrDefault() || oldA.BelegMenge.HasValue != this.BelegMenge.HasValue) return false;
            if (oldA.BelegWert.GetValueOrDefault() != this.BelegWert.GetValueOrDefault() || oldA.BelegWert.HasValue != this.BelegWert.HasValue) return false;
            if (oldA.BelegWertRechnung.GetValueOrDefault() != this.BelegWertRechnung.GetValueOrDefault() || oldA.BelegWertRechnung.HasValue != this.BelegWertRechnung.HasValue) return false;
            if (oldA.AnzahlPositionen.GetValueOrDefault() != this.AnzahlPositionen.GetValueOrDefault() || oldA.AnzahlPositionen.HasValue != this.AnzahlPositionen.HasValue) return false;
            if (oldA.BelegFakturiert.GetValueOrDefault() != this.BelegFakturiert.GetValueOrDefault() || oldA.BelegFakturiert.HasValue != this.BelegFakturiert.HasValue) return false;
            if (oldA.RekoFreigegeben.GetValueOrDefault() != this.RekoFreigegeben.GetValueOrDefault() || oldA.RekoFreigegeben.HasValue != this.RekoFreigegeben.HasValue) return false;
            // IsDeleted is part of full equality, so a soft-deleted copy of an otherwise identical
            // record is not equal.
            if (oldA.IsDeleted != this.IsDeleted) return false;
            return true;
        }

        /// <summary>
        /// Creates a new instance of requested type and returns it blank.
        /// </summary>
        /// <returns></returns>
        public override ISelfFactory CreateInstanceInternal()
        {
            // The new record holds only default values: Id 0, null references and strings,
            // DateTime.MinValue dates, unset nullables and IsDeleted false.
            return new BelegPoco();
        }

        /// <summary>
        /// Copies all properties over to destination. The property IsDeleted is updated from source. 
        /// </summary>
        /// <param name="destination">Target of copying process. Must be of same type as current object (this).</param>
        public override void CopyIntoInternal(ICopyable destination)
        {
            // A destination of another type fails the as-cast, and the exception message names
            // that type.
            BelegPoco dest = destination as BelegPoco;
            if (dest == null)
            {
                throw new ArgumentException($"Argument is not of required type BelegPoco but of type {destination.GetType()}.", nameof(destination));
            }

            // The base class copies its own state first; the assignments below then set every
            // property declared here.
            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            // Referenced records are assigned, not copied, so afterwards dest and this point to
            // the same Alphaschein and other related objects, and later edits to them show through
            // both.
            dest.Alphaschein = this.Alphaschein;
            dest.Agenda = this.Agenda;
            dest.Gutschrift = this.Gutschrift;
            dest.Rechnung = this.Rechnung;
            dest.Tageslieferschein = this.Tageslieferschein;
            dest.Rueckruf = this.Rueckruf;
            dest.Evidenz = this.Evidenz;
            dest.FibuExport = this.FibuExport;
            // Strings are immutable and the remaining properties are value types or nullables, so
            // direct assignment already gives dest its own values.
            dest.Bezeichnung = this.Bezeichnung;
            dest.Belegdatum = this.Belegdatum;
            dest.Bemerkung = this.Bemerkung;
            dest.Zeitpunkt = this.Zeitpunkt;
            dest.ArchiveNode = this.ArchiveNode;
            dest.BelegMenge = this.BelegMenge;
            dest.BelegWert = this.BelegWert;
            dest.BelegWertRechnung = this.BelegWertRechnung;
            dest.AnzahlPositionen = this.AnzahlPositionen;
            dest.BelegFakturiert = this.BelegFakturiert;
            dest.RekoFreigegeben = this.RekoFreigegeben;
            // IsDeleted is taken from the source as well, so copying a deleted record into a live
            // one marks the destination deleted.
            dest.IsDeleted = this.IsDeleted;
        }

        /// <summary>
        /// Copies all properties over to destination with a deep copy for complex relations. The property IsDeleted is updated from source. 
        /// </summary>
        /// <param name="destination">Target of copying process. Must be of same type as current object (this).</param>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            BelegPoco dest = destination as BelegPoco;
            if (dest == null)
            {
                // Same type check as the shallow copy.
                throw new ArgumentException($"Argument is not of required type BelegPoco but of type {destination.GetType()}.", nameof(destination));
            }

            // Base state is deep-copied first, matching the order of the shallow copy.
            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            // A null reference stays null; otherwise CopyDeep builds a separate instance, so dest
            // does not share this related record with the source. The same holds for each related
            // record below.
            dest.Alphaschein = this.Alphaschein == null ? null : this.Alphaschein.CopyDeep<AlphascheinPoco>();
            dest.Agenda = this.Agenda == null ? null : this.Agenda.CopyDeep<AgendaPoco>();
            dest.Gutschrift = this.Gutschrift == null ? null : this.Gutschrift.CopyDeep<GutschriftPoco>();
            dest.Rechnung = this.Rechnung == null ? null : this.Rechnung.CopyDeep<RechnungPoco>();
            dest.Tageslieferschein = this.Tageslieferschein == null ? null : this.Tageslieferschein.CopyDeep<TageslieferscheinPoco>();
            dest.Rueckruf = this.Rueckruf == null ? null : this.Rueckruf.CopyDeep<RueckrufPoco>();
            dest.Evidenz = this.Evidenz == null ? null : this.Evidenz.CopyDeep<EvidenzPoco>();
            dest.FibuExport = this.FibuExport == null ? null : this.FibuExport.CopyDeep<FibuExportPoco>();
            // Strings and values need no deep copy, so they are assigned exactly as in
            // CopyIntoInternal.
            dest.Bezeichnung = this.Bezeichnung;
            dest.Belegdatum = this.Belegdatum;
            dest.Bemerkung = this.Bemerkung;
            dest.Zeitpunkt = this.Zeitpunkt;
            // ArchiveNode is deep-copied like the other related records, even though it sits among
            // the plain properties.
            dest.ArchiveNode = this.ArchiveNode == null ? null : this.ArchiveNode.CopyDeep<ArchiveNodePoco>();
            dest.BelegMenge = this.BelegMenge;
            dest.BelegWert = this.BelegWert;
            dest.BelegWertRechnung = this.BelegWertRechnung;
            dest.AnzahlPositionen = this.AnzahlPositionen;
            dest.BelegFakturiert = this.BelegFakturiert;
            dest.RekoFreigegeben = this.RekoFreigegeben;
            dest.IsDeleted = this.IsDeleted;
        }
        #region Helper class for CompareKey methode
        /// <summary>
        /// Helper class for CompareKey methode
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<BelegPoco>
        {
            /// <summary>
            /// ReferenceEquals also covers the case of both arguments being null, which counts as
            /// equal.
            /// </summary>
            public bool Equals(BelegPoco obj1, BelegPoco obj2)
            {
                if (object.ReferenceEquals(obj1, obj2)) return true;
                // Exactly one null argument is never equal.
                if (obj1 == null || obj2 == null) return false;
                // Delegates to EqualsKey, so exact type and Id both have to match.
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(BelegPoco obj)
            {
                // Uses the Id-based hash, matching Equals above; a null argument throws here
                // rather than returning a hash.
                return obj.GetHashCode();
            }
        }
                #endregion
    }
}
