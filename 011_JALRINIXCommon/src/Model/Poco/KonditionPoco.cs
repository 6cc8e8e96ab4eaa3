/*
 * Holds one discount condition as a serializable data-contract record, linked to a contract
 * position, a mix group and an optional action session, with its validity dates, discount form,
 * enrollment settings and purchase totals. Identity rests on Id alone: key equality, the hash
 * code, key ordering and the nested key comparer all look only at that value. Full equality, the
 * change list and both copy routines each walk the same property set in the same order. When
 * adding a property, all four of these must be extended together, or copies, diffs and comparisons
 * will silently ignore it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

#nullable enable

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Kondition .
    /// </summary>
    [DataContract]
    public class KonditionPoco: BasePoco
    {
        #region Eigenschaften

        /// <summary>
        /// Technischer Key (TT SAP-Interface 2.1.17).
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende KontraktPosition 
        /// </summary>
        [DataMember]
        public virtual KontraktPositionPoco ZuKontraktPosition { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende Mischgruppe 
        /// </summary>
        [DataMember]
        public virtual MischgruppePoco ZuMischgruppe { get; set; }

        /// <summary>
        /// Anfangsdatum/ Anpreissdatum (TT SAP-Interface 2.1.18.1).
        /// </summary>
        [DataMember]
        public virtual DateTime GueltigVon { get; set; }

        /// <summary>
        /// Widerrufsdatum (leer wenn Preis bis auf Weiteres gültig) (TT SAP-Interface 2.1.18.2).
        /// </summary>
        [DataMember]
        public virtual DateTime? GueltigBis { get; set; }

        /// <summary>
        /// Welche Rabattform ist hinterlegt: Prozent, Absolut, Aktion (TT 10943007).
        /// </summary>
        [DataMember]
        public virtual RabattformEnum Rabattform { get; set; }

        /// <summary>
        /// SAP-ID des zugrunde liegenden Einschreibers 
        /// </summary>
        [DataMember]
        public virtual String EinschreiberSAPId { get; set; }

        /// <summary>
        /// Beginn der Einschreibung 
        /// </summary>
        [DataMember]
        public virtual DateTime? EinschreiberVon { get; set; }

        /// <summary>
        /// Ende der Einschreibung 
        /// </summary>
        [DataMember]
        public virtual DateTime? EinschreiberBis { get; set; }

        /// <summary>
        /// Wiederholungen in Tagen 
        /// </summary>
        [DataMember]
        public virtual Int32? EinschreiberWiederholungenTage { get; set; }

        /// <summary>
        /// Wiederholungen Anzahl 
        /// </summary>
        [DataMember]
        public virtual Int32? EinschreiberWiederholungenAnz { get; set; }

        /// <summary>
        /// Beenden bei Zielmenge 
        /// </summary>
        [DataMember]
        public virtual Boolean? EinschreiberEndeBeiZielmenge { get; set; }

        /// <summary>
        /// Artikel-Relevanz: "Produkt", "Packung", "Doppelpackung" 
        /// </summary>
        [DataMember]
        public virtual EinschreiberRelevanzEnum? EinschreiberArtRelevanz { get; set; }

        /// <summary>
        /// Am Ende aufstocken auf 
        /// </summary>
        [DataMember]
        public virtual EinschreiberAufstockungEnum? EinschreiberAufstocken { get; set; }

        /// <summary>
        /// Aufstockfaktor 
        /// </summary>
        [DataMember]
        public virtual Decimal? EinschreiberAufstockfaktor { get; set; }

        /// <summary>
        /// Menge für Zielmenge 
        /// </summary>
        [DataMember]
        public virtual Int32? EinschreiberZielmenge { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser 
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMenge { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser 
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWert { get; set; }

        /// <summary>
        /// "Einkauf" nur Material-Einkauf oder inkl Ueberweiser 
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufRabatt { get; set; }

        /// <summary>
        /// nur Ueberweiser des Einkaufes 
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMengeUeberweiser { get; set; }

        /// <summary>
        /// nur Ueberweiser des Einkaufes 
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertUeberweiser { get; set; }

        /// <summary>
        /// EinkaufMengeOhneUeberweiser 
        /// </summary>
        [DataMember]
        public virtual Int32 EinkaufMengeOhneUeberweiser { get; set; }

        /// <summary>
        /// EinkaufWertOhneUeberweiser 
        /// </summary>
        [DataMember]
        public virtual Decimal EinkaufWertOhneUeberweiser { get; set; }

        /// <summary>
        /// Bezug auf die zugrunde liegende AktionenSession 
        /// </summary>
        [DataMember]
        public virtual AktionenSessionPoco? ZuAktionenSession { get; set; }
        #endregion
        #region Überschreibungen

        /// <summary>
        /// Key equality: true for the same instance; otherwise the argument must have exactly this
        /// runtime type and the same Id. Every other property is ignored, so two objects with Id 7
        /// and different dates are key-equal.
        /// </summary>
        public override Boolean EqualsKey(Object? obj)
        {
            // Because obj is typed Object, this is a reference comparison, a shortcut for
            // comparing an instance with itself.
            if (this == obj)
                return true;
            // An exact type match is required here, so an instance of a derived type never equals
            // a KonditionPoco by key, even with the same Id.
            if (obj == null || GetType() != obj.GetType())
                return false;
            // The earlier type check guarantees the cast succeeds, which is why the result is
            // dereferenced with the null-forgiving operator.
            var c = obj as KonditionPoco;
            return (c!.Id == this.Id);
        }

        /// <summary>
        /// Führt einen Schlüsselvergleich zwischen den übergebenen Objekten x und y durch.
        /// </summary>
        /// <param name="x">KonditionPoco</param>
        /// <param name="y">KonditionPoco</param>
        /// <returns>0, wenn beide Objekte gleich sind, größer 0 oder kleiner 0 andernfalls.</returns>
        public static Int32 CompareKey(KonditionPoco x, KonditionPoco y)
        {
            // The initial 0 is overwritten at once; the result comes solely from the Id
            // comparison.
            Int32 cmp = 0;
            // Both Ids widen implicitly to non-null Int32?, so this behaves like an ordinary
            // integer comparison: Id 3 against Id 8 gives a negative value, 8 against 3 a positive
            // one, equal Ids give 0. Passing a null x or y throws when its Id is read.
            cmp = Nullable.Compare<Int32>(x.Id, y.Id);
            return cmp;
        }

        /// <summary>
        /// The hash depends only on Id, which keeps it consistent with EqualsKey and the key
        /// comparer. Changing Id while the object sits in a hash-based collection makes it
        /// unfindable there.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one ChangedPropertyPoco per property whose old value differs from the current
        /// one, in declaration order, each tagged with the class name and this object's Id as Key.
        /// An empty list means nothing differs.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj,
            ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and handled below; only a non-null object of another type
            // is rejected with an ArgumentException.
            KonditionPoco oldPoco = oldObj as KonditionPoco;
            if ((oldPoco == null) && (oldObj != null))
                throw new ArgumentException("Das Argument muss vom Typ KonditionPoco sein.", "oldObj");
        
            List<ChangedPropertyPoco> changed = new List<ChangedPropertyPoco>();
        
            // With no old object, comparison is made against a freshly constructed default
            // instance. Every property that differs from its default is then reported: an object
            // with Id 5 yields an Id entry with OldValue 0, while a null GueltigBis yields
            // nothing.
            if (oldPoco == null)
                oldPoco = new KonditionPoco();
        
            // Key is taken from the current Id, so when Id itself changed, the entry carries the
            // new key value.
            if (oldPoco.Id != this.Id)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "Id", NewValue = this.Id, OldValue = oldPoco.Id, Key = Id.ToString() });
        
            // For related objects, a non-null old value decides through its own EqualsFull. A null
            // old value makes the null-conditional yield null, so the fallback compares
            // references, which is true only when the new value is null as well. Example: old
            // null, new set gives false, negated to true, and the change is recorded.
            if (!(oldPoco.ZuKontraktPosition?.EqualsFull(this.ZuKontraktPosition) ?? (oldPoco.ZuKontraktPosition == this.ZuKontraktPosition)))
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "ZuKontraktPosition", NewValue = this.ZuKontraktPosition, OldValue = oldPoco.ZuKontraktPosition, Key = Id.ToString() });
        
            if (!(oldPoco.ZuMischgruppe?.EqualsFull(this.ZuMischgruppe) ?? (oldPoco.ZuMischgruppe == this.ZuMischgruppe)))
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "ZuMischgruppe", NewValue = this.ZuMischgruppe, OldValue = oldPoco.ZuMischgruppe, Key = Id.ToString() });
        
            // Value-type and nullable properties use the built-in equality operators. For nullable
            // ones, null against a value counts as a change, null against null does not.
            if (oldPoco.GueltigVon != this.GueltigVon)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "GueltigVon", NewValue = this.GueltigVon, OldValue = oldPoco.GueltigVon, Key = Id.ToString() });
        
            if (oldPoco.GueltigBis != this.GueltigBis)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "GueltigBis", NewValue = this.GueltigBis, OldValue = oldPoco.GueltigBis, Key = Id.ToString() });
        
            if (oldPoco.Rabattform != this.Rabattform)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "Rabattform", NewValue = this.Rabattform, OldValue = oldPoco.Rabattform, Key = Id.ToString() });
        
            // String == compares content, so two distinct string instances with the same
            // characters are not reported.
            if (oldPoco.EinschreiberSAPId != this.EinschreiberSAPId)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberSAPId", NewValue = this.EinschreiberSAPId, OldValue = oldPoco.EinschreiberSAPId, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberVon != this.EinschreiberVon)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberVon", NewValue = this.EinschreiberVon, OldValue = oldPoco.EinschreiberVon, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberBis != this.EinschreiberBis)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberBis", NewValue = this.EinschreiberBis, OldValue = oldPoco.EinschreiberBis, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberWiederholungenTage != this.EinschreiberWiederholungenTage)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberWiederholungenTage", NewValue = this.EinschreiberWiederholungenTage, OldValue = oldPoco.EinschreiberWiederholungenTage, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberWiederholungenAnz != this.EinschreiberWiederholungenAnz)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberWiederholungenAnz", NewValue = this.EinschreiberWiederholungenAnz, OldValue = oldPoco.EinschreiberWiederholungenAnz, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberEndeBeiZielmenge != this.EinschreiberEndeBeiZielmenge)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberEndeBeiZielmenge", NewValue = this.EinschreiberEndeBeiZielmenge, OldValue = oldPoco.EinschreiberEndeBeiZielmenge, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberArtRelevanz != this.EinschreiberArtRelevanz)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberArtRelevanz", NewValue = this.EinschreiberArtRelevanz, OldValue = oldPoco.EinschreiberArtRelevanz, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberAufstocken != this.EinschreiberAufstocken)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberAufstocken", NewValue = this.EinschreiberAufstocken, OldValue = oldPoco.EinschreiberAufstocken, Key = Id.ToString() });
        
            // Decimal equality ignores scale: 1.0 and 1.00 compare equal, so a change of scale
            // alone produces no entry.
            if (oldPoco.EinschreiberAufstockfaktor != this.EinschreiberAufstockfaktor)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberAufstockfaktor", NewValue = this.EinschreiberAufstockfaktor, OldValue = oldPoco.EinschreiberAufstockfaktor, Key = Id.ToString() });
        
            if (oldPoco.EinschreiberZielmenge != this.EinschreiberZielmenge)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinschreiberZielmenge", NewValue = this.EinschreiberZielmenge, OldValue = oldPoco.EinschreiberZielmenge, Key = Id.ToString() });
        
            if (oldPoco.EinkaufMenge != this.EinkaufMenge)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufMenge", NewValue = this.EinkaufMenge, OldValue = oldPoco.EinkaufMenge, Key = Id.ToString() });
        
            if (oldPoco.EinkaufWert != this.EinkaufWert)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufWert", NewValue = this.EinkaufWert, OldValue = oldPoco.EinkaufWert, Key = Id.ToString() });
        
            if (oldPoco.EinkaufRabatt != this.EinkaufRabatt)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufRabatt", NewValue = this.EinkaufRabatt, OldValue = oldPoco.EinkaufRabatt, Key = Id.ToString() });
        
            if (oldPoco.EinkaufMengeUeberweiser != this.EinkaufMengeUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufMengeUeberweiser", NewValue = this.EinkaufMengeUeberweiser, OldValue = oldPoco.EinkaufMengeUeberweiser, Key = Id.ToString() });
        
            if (oldPoco.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufWertUeberweiser", NewValue = this.EinkaufWertUeberweiser, OldValue = oldPoco.EinkaufWertUeberweiser, Key = Id.ToString() });
        
            if (oldPoco.EinkaufMengeOhneUeberweiser != this.EinkaufMengeOhneUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufMengeOhneUeberweiser", NewValue = this.EinkaufMengeOhneUeberweiser, OldValue = oldPoco.EinkaufMengeOhneUeberweiser, Key = Id.ToString() });
        
            if (oldPoco.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "EinkaufWertOhneUeberweiser", NewValue = this.EinkaufWertOhneUeberweiser, OldValue = oldPoco.EinkaufWertOhneUeberweiser, Key = Id.ToString() });
        
            // The optional action session is compared with the same pattern as the other related
            // objects.
            if (!(oldPoco.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (oldPoco.ZuAktionenSession == this.ZuAktionenSession)))
                changed.Add(new ChangedPropertyPoco { Class = "KonditionPoco", Property = "ZuAktionenSession", NewValue = this.ZuAktionenSession, OldValue = oldPoco.ZuAktionenSession, Key = Id.ToString() });
            
            // The caller receives a new list; entries hold the property values themselves, so
            // related objects are referenced rather than copied.
            return changed;
        }

        /// <summary>
        /// Full value equality: false for null or a non-KonditionPoco. Otherwise it checks Id
        /// first, then every property, returning false at the first difference.
        /// </summary>
        public override Boolean EqualsFull(Object? obj)
        {
            // Unlike EqualsKey, this uses a type-test cast, so an object of a derived type can
            // still compare equal here.
            var rhs = obj as KonditionPoco;
            if (rhs == null)
                return false;
            // Id is checked first, so objects with different keys are rejected before any related
            // object is compared.
            if (rhs!.Id != this.Id)
                return false;
            // Related objects compare by the other side's EqualsFull when it is set; when it is
            // null, the result is equal only if this side is null too.
            if (!(rhs!.ZuKontraktPosition?.EqualsFull(this.ZuKontraktPosition) ?? (rhs!.ZuKontraktPosition == this.ZuKontraktPosition)))
                return false;
            if (!(rhs!.ZuMischgruppe?.EqualsFull(this.ZuMischgruppe) ?? (rhs!.ZuMischgruppe == this.ZuMischgruppe)))
                return false;
            // The remaining scalar checks mirror those in GetChangedProperties, so for a non-null
            // KonditionPoco argument this returns true exactly when that method, given the same
            // pair, would report no change.
            if (rhs!.GueltigVon != this.GueltigVon)
                return false;
            if (rhs!.GueltigBis != this.GueltigBis)
                return false;
            if (rhs!.Rabattform != this.Rabattform)
                return false;
            if (rhs!.EinschreiberSAPId != this.EinschreiberSAPId)
                return false;
            if (rhs!.EinschreiberVon != this.EinschreiberVon)
                return false;
            if (rhs!.EinschreiberBis != this.EinschreiberBis)
                return false;
            if (rhs!.EinschreiberWiederholungenTage != this.EinschreiberWiederholungenTage)
                return false;
            if (rhs!.EinschreiberWiederholungenAnz != this.EinschreiberWiederholungenAnz)
                return false;
            if (rhs!.EinschreiberEndeBeiZielmenge != this.EinschreiberEndeBeiZielmenge)
                return false;
            if (rhs!.EinschreiberArtRelevanz != this.EinschreiberArtRelevanz)
                return false;
            if (rhs!.EinschreiberAufstocken != this.EinschreiberAufstocken)
                return false;
            if (rhs!.EinschreiberAufstockfaktor != this.EinschreiberAufstockfaktor)
                return false;
            if (rhs!.EinschreiberZielmenge != this.EinschreiberZielmenge)
                return false;
            if (rhs!.EinkaufMenge != this.EinkaufMenge)
                return false;
            if (rhs!.EinkaufWert != this.EinkaufWert)
                return false;
            if (rhs!.EinkaufRabatt != this.EinkaufRabatt)
                return false;
            if (rhs!.EinkaufMengeUeberweiser != this.EinkaufMengeUeberweiser)
                return false;
            if (rhs!.EinkaufWertUeberweiser != this.EinkaufWertUeberweiser)
                return false;
            if (rhs!.EinkaufMengeOhneUeberweiser != this.EinkaufMengeOhneUeberweiser)
                return false;
            if (rhs!.EinkaufWertOhneUeberweiser != this.EinkaufWertOhneUeberweiser)
                return false;
            // The action session is the last check; reaching the return means every property
            // matched.
            if (!(rhs!.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (rhs!.ZuAktionenSession == this.ZuAktionenSession)))
                return false;
            return true;
        }

        /// <summary>
        /// Supplies a new default-valued instance of this type through the ISelfFactory hook.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new KonditionPoco();
        }

        /// <summary>
        /// Shallow copy of every property into an existing KonditionPoco; base-class state is
        /// copied first by the base implementation.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as KonditionPoco;
            // Any destination that is not a KonditionPoco is rejected, and the message names its
            // actual type.
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KonditionPoco but of type {0}.", destination.GetType()), "destination");
        
            base.CopyIntoInternal(dest);
            dest.Id = this.Id;
            // The related objects are assigned by reference, so source and destination share the
            // same KontraktPosition, Mischgruppe and AktionenSession instances, and a change made
            // through one is visible through the other.
            dest.ZuKontraktPosition = this.ZuKontraktPosition;
            dest.ZuMischgruppe = this.ZuMischgruppe;
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Rabattform = this.Rabattform;
            dest.EinschreiberSAPId = this.EinschreiberSAPId;
            dest.EinschreiberVon = this.EinschreiberVon;
            dest.EinschreiberBis = this.EinschreiberBis;
            dest.EinschreiberWiederholungenTage = this.EinschreiberWiederholungenTage;
            dest.EinschreiberWiederholungenAnz = this.EinschreiberWiederholungenAnz;
            dest.EinschreiberEndeBeiZielmenge = this.EinschreiberEndeBeiZielmenge;
            dest.EinschreiberArtRelevanz = this.EinschreiberArtRelevanz;
            dest.EinschreiberAufstocken = this.EinschreiberAufstocken;
            dest.EinschreiberAufstockfaktor = this.EinschreiberAufstockfaktor;
            dest.EinschreiberZielmenge = this.EinschreiberZielmenge;
            dest.EinkaufMenge = this.EinkaufMenge;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.EinkaufMengeUeberweiser = this.EinkaufMengeUeberweiser;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufMengeOhneUeberweiser = this.EinkaufMengeOhneUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
            // After this, the destination is EqualsFull to the source, since shared references
            // compare equal by the reference fallback or by their own EqualsFull.
            dest.ZuAktionenSession = this.ZuAktionenSession;
        }

        /// <summary>
        /// Deep variant of the copy: scalars and strings are assigned as in the shallow copy, while
        /// each related object is replaced by its own CopyDeep result.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as KonditionPoco;
            if (dest == null)
                throw new System.ArgumentException(string.Format("Argument is not of required type KonditionPoco but of type {0}.", destination.GetType()), "destination");
        
            // Base-class state is deep-copied first, before this class's properties are written.
            base.CopyDeepIntoInternal(dest);
            dest.Id = this.Id;
            // A null related object stays null; otherwise the destination receives a separate deep
            // copy, so later edits to the copy's related objects do not touch the source.
            dest.ZuKontraktPosition = this.ZuKontraktPosition?.CopyDeep();
            dest.ZuMischgruppe = this.ZuMischgruppe?.CopyDeep();
            // Value types, nullable values and immutable strings need no cloning; plain assignment
            // already gives the destination independent values.
            dest.GueltigVon = this.GueltigVon;
            dest.GueltigBis = this.GueltigBis;
            dest.Rabattform = this.Rabattform;
            dest.EinschreiberSAPId = this.EinschreiberSAPId;
            dest.EinschreiberVon = this.EinschreiberVon;
            dest.EinschreiberBis = this.EinschreiberBis;
            dest.EinschreiberWiederholungenTage = this.EinschreiberWiederholungenTage;
            dest.EinschreiberWiederholungenAnz = this.EinschreiberWiederholungenAnz;
            dest.EinschreiberEndeBeiZielmenge = this.EinschreiberEndeBeiZielmenge;
            dest.EinschreiberArtRelevanz = this.EinschreiberArtRelevanz;
            dest.EinschreiberAufstocken = this.EinschreiberAufstocken;
            dest.EinschreiberAufstockfaktor = this.EinschreiberAufstockfaktor;
            dest.EinschreiberZielmenge = this.EinschreiberZielmenge;
            dest.EinkaufMenge = this.EinkaufMenge;
            dest.EinkaufWert = this.EinkaufWert;
            dest.EinkaufRabatt = this.EinkaufRabatt;
            dest.EinkaufMengeUeberweiser = this.EinkaufMengeUeberweiser;
            dest.EinkaufWertUeberweiser = this.EinkaufWertUeberweiser;
            dest.EinkaufMengeOhneUeberweiser = this.EinkaufMengeOhneUeberweiser;
            dest.EinkaufWertOhneUeberweiser = this.EinkaufWertOhneUeberweiser;
            // As with the other related objects, a missing action session is copied as null.
            dest.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
        }
        #endregion

        #region Basis-Methoden

        /// <summary>
        /// Zeigt an ob GueltigBis nicht gesetzt ist.
        /// </summary>
        public Boolean GueltigBisWiderruf
        {
            // Derived on every read from GueltigBis and never stored, so it cannot drift from the
            // date.
            get
            {
                // True when no end date is set, which the GueltigBis documentation treats as valid
                // until further notice. For example, GueltigBis null gives true, and any date
                // gives false.
                return !GueltigBis.HasValue;
            }
        }

        /// <summary>
        /// Short text form listing only the key, the two related objects, the validity dates and
        /// the derived revocation flag. Enrollment and purchase figures are left out.
        /// </summary>
        public override String ToString()
        {
            // Placeholders alternate name and value: even indexes hold names, odd ones values.
            // Related objects appear through their own ToString, and a null GueltigBis or related
            // object prints as an empty string.
            return String.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}, {10}: {11}",
                                 nameof(Id), this.Id,
                                 "ZuKontraktPosition", this.ZuKontraktPosition,
                                 "ZuMischgruppe", this.ZuMischgruppe,
                                 nameof(GueltigVon), this.GueltigVon,
                                 nameof(GueltigBis), this.GueltigBis,
                                 nameof(GueltigBisWiderruf), this.GueltigBisWiderruf);
        }

        #endregion
     
        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
        
        /// <summary>
        /// Vergleich lediglich anhand der unveränderlichen Schlüssel.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<KonditionPoco>
        {
            /// <summary>
            /// Treats two nulls as equal and one null as unequal; any other pair is judged by
            /// EqualsKey, so the runtime type must match exactly and the Ids must be equal.
            /// </summary>
            public Boolean Equals(KonditionPoco? obj1, KonditionPoco? obj2)
            {
                // This catches the same instance and the case where both arguments are null.
                if (obj1 == obj2)
                    return true;
                if (obj1 == null || obj2 == null)
                    return false;
        
                // Key-only equality, so the comparer can be used in dictionaries or distinct-style
                // operations to merge records that share an Id.
                return obj1.EqualsKey(obj2);
            }
        
            /// <summary>
            /// Reuses the Id-based hash, matching the key equality above, so objects that EqualsKey
            /// treats as equal land in the same hash bucket.
            /// </summary>
            public Int32 GetHashCode(KonditionPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
