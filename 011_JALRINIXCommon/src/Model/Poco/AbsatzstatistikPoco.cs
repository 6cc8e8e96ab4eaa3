/*
 * A serializable record keyed by Id that holds a reference to an AktionenSessionPoco, an integer
 * PZN, a year and twelve nullable month values. Key identity (EqualsKey, CompareKey, GetHashCode,
 * KeyEqualityComparer) looks at Id alone, while EqualsFull and GetChangedProperties compare every
 * property and delegate to the session's own EqualsFull. CopyIntoInternal shares the session
 * reference and CopyDeepIntoInternal deep-copies it; both run the base copy before setting their
 * own properties. GetAbsatzForMonth maps a month number to its property, and IsAbsatzVorhanden
 * uses it to test whether any month holds a nonzero value.
 */
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco {
  /// <summary>
  /// Only members marked DataMember take part in data-contract serialization, so a new property
  /// needs the attribute to travel with the object.
  /// </summary>
  [DataContract]
  public class AbsatzstatistikPoco : BasePoco {
    /// <summary>
    /// Id is the only value used by EqualsKey, CompareKey and GetHashCode, so two objects with the
    /// same Id count as the same key whatever their other values.
    /// </summary>
    [DataMember, Key] // Primary key

    public virtual int Id { get; set; }
    [DataMember]
    public virtual AktionenSessionPoco ZuAktionenSession { get; set; }
    [DataMember]
    public virtual int PZN { get; set; }
    [DataMember]
    public virtual int Jahr { get; set; }
    [DataMember]
    public virtual int? Monat01 { get; set; }
    [DataMember]
    public virtual int? Monat02 { get; set; }
    [DataMember]
    public virtual int? Monat03 { get; set; }
    [DataMember]
    public virtual int? Monat04 { get; set; }
    [DataMember]
    public virtual int? Monat05 { get; set; }
    [DataMember]
    public virtual int? Monat06 { get; set; }
    [DataMember]
    public virtual int? Monat07 { get; set; }
    [DataMember]
    public virtual int? Monat08 { get; set; }
    [DataMember]
    public virtual int? Monat09 { get; set; }
    [DataMember]
    public virtual int? Monat10 { get; set; }
    [DataMember]
    public virtual int? Monat11 { get; set; }
    [DataMember]
    public virtual int? Monat12 { get; set; }

    /// <summary>
    /// Gives collections key semantics: the same reference (including two nulls) is equal, one null
    /// is unequal, otherwise EqualsKey decides, which needs the same runtime type and the same Id.
    /// </summary>
    public class KeyEqualityComparer : IEqualityComparer<AbsatzstatistikPoco> {
      public bool Equals(AbsatzstatistikPoco obj1, AbsatzstatistikPoco obj2) {
        if (object.ReferenceEquals(obj1, obj2)) return true;
        if (obj1 == null || obj2 == null) return false;
        //Two items are equal if their keys are equal.
        return obj1.EqualsKey(obj2);
      }

      /// <summary>
      /// Delegates to the overridden GetHashCode, which hashes Id only, so objects this comparer
      /// calls equal get equal hashes.
      /// </summary>
      public int GetHashCode(AbsatzstatistikPoco obj) {
        return obj.GetHashCode();
      }
    }
    /// <summary>
    /// The comparer holds no state, so one shared instance serves every caller.
    /// </summary>
    public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

    /// <summary>
    /// Requires the exact same runtime type, so a subclass instance with the same Id is not
    /// key-equal here, unlike the type test in EqualsFull.
    /// </summary>
    public override bool EqualsKey(object obj) {
      if (ReferenceEquals(this, obj)) return true;
      if (obj == null || this.GetType() != obj.GetType()) return false;
      return ((AbsatzstatistikPoco)obj).Id == Id;
    }

    /// <summary>
    /// Both int Ids convert implicitly to int?, so this is a plain integer ordering: x.Id 3 and
    /// y.Id 7 give a negative result. It fits a Comparison delegate, e.g. for List.Sort.
    /// </summary>
    public static int CompareKey(AbsatzstatistikPoco x, AbsatzstatistikPoco y) {
      int result = 0;
      result = Nullable.Compare<int>(x.Id, y.Id);
      return result;
    }

    /// <summary>
    /// Hashes Id only, matching EqualsKey.
    /// </summary>
    public override int GetHashCode() {
      return Id.GetHashCode();
    }

    /// <summary>
    /// Liefert die Liste der geänderten Werte im Vergleich mit einem anderen POCO.
    /// </summary>
    /// <param name="oldObj">Das POCO des zu vergleichenden Objektes.</param>
    /// <param name="propertyInclusion">Gibt an, wie Properties ausgewählt werden.</param>
    /// <returns>Liste, die für jede geänderte Property ein ChangedProperty enthält.</returns>
    public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion) {
      // An old object of another type is rejected, while null is allowed and replaced by a default
      // instance. Against null, every non-default value is reported: a new object with Id 5, Jahr
      // 2 and Monat03 7 yields entries for Id, Jahr and Monat03.
      AbsatzstatistikPoco realOldObj = oldObj as AbsatzstatistikPoco;
      if (realOldObj == null && oldObj != null) {
        throw new ArgumentException("Das Argument muss vom Typ AbsatzstatistikPoco sein.", nameof(oldObj));
      }

      var res = new List<ChangedPropertyPoco>();

      if (realOldObj == null) {
        realOldObj = new AbsatzstatistikPoco();
      }

      // Each entry's Key is this object's Id as a string, even when the Id itself is the changed
      // value.
      if(realOldObj.Id != this.Id) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Id), NewValue = this.Id, OldValue = realOldObj.Id, Key = Id.ToString() });
      }
      // If the old session exists, its EqualsFull decides. If it is null, the ?? falls back to a
      // reference check, which is true only when both are null. So old null and new non-null
      // records a change.
      if((realOldObj.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (realOldObj.ZuAktionenSession==this.ZuAktionenSession)) == false) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.ZuAktionenSession), NewValue = this.ZuAktionenSession, OldValue = realOldObj.ZuAktionenSession, Key = Id.ToString() });
      }
      if(realOldObj.PZN != this.PZN) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.PZN), NewValue = this.PZN, OldValue = realOldObj.PZN, Key = Id.ToString() });
      }
      if(realOldObj.Jahr != this.Jahr) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Jahr), NewValue = this.Jahr, OldValue = realOldObj.Jahr, Key = Id.ToString() });
      }
      // Lifted comparison on int?: null against 0 is a change, null against null is not.
      if (realOldObj.Monat01 != this.Monat01) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat01), NewValue = this.Monat01, OldValue = realOldObj.Monat01, Key = Id.ToString() });
      }
      if (realOldObj.Monat02 != this.Monat02) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat02), NewValue = this.Monat02, OldValue = realOldObj.Monat02, Key = Id.ToString() });
      }
      if (realOldObj.Monat03 != this.Monat03) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat03), NewValue = this.Monat03, OldValue = realOldObj.Monat03, Key = Id.ToString() });
      }
      if (realOldObj.Monat04 != this.Monat04) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat04), NewValue = this.Monat04, OldValue = realOldObj.Monat04, Key = Id.ToString() });
      }
      if (realOldObj.Monat05 != this.Monat05) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat05), NewValue = this.Monat05, OldValue = realOldObj.Monat05, Key = Id.ToString() });
      }
      if (realOldObj.Monat06 != this.Monat06) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat06), NewValue = this.Monat06, OldValue = realOldObj.Monat06, Key = Id.ToString() });
      }
      if (realOldObj.Monat07 != this.Monat07) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat07), NewValue = this.Monat07, OldValue = realOldObj.Monat07, Key = Id.ToString() });
      }
      if (realOldObj.Monat08 != this.Monat08) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat08), NewValue = this.Monat08, OldValue = realOldObj.Monat08, Key = Id.ToString() });
      }
      if (realOldObj.Monat09 != this.Monat09) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat09), NewValue = this.Monat09, OldValue = realOldObj.Monat09, Key = Id.ToString() });
      }
      if (realOldObj.Monat10 != this.Monat10) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat10), NewValue = this.Monat10, OldValue = realOldObj.Monat10, Key = Id.ToString() });
      }
      if (realOldObj.Monat11 != this.Monat11) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat11), NewValue = this.Monat11, OldValue = realOldObj.Monat11, Key = Id.ToString() });
      }
      if (realOldObj.Monat12 != this.Monat12) {
        res.Add(new ChangedPropertyPoco() { Class = "AbsatzstatistikPoco", Property = nameof(this.Monat12), NewValue = this.Monat12, OldValue = realOldObj.Monat12, Key = Id.ToString() });
      }
      return res;
    }

    /// <summary>
    /// The type pattern rejects null and unrelated types but accepts subclasses. Checks run in
    /// declaration order and return false at the first difference.
    /// </summary>
    public override bool EqualsFull(Object obj) {
      if (!(obj is AbsatzstatistikPoco a)) return false;
      if (a.Id != this.Id) {
        return false;
      }
      // Same null handling as in GetChangedProperties: a null session on a equals only a null
      // session on this object.
      if ((a.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? (a.ZuAktionenSession == this.ZuAktionenSession)) == false) {
        return false;
      }
      if (a.PZN != this.PZN) {
        return false;
      }
      if (a.Jahr != this.Jahr) {
        return false;
      }
      if (a.Monat01 != this.Monat01) {
        return false;
      }
      if (a.Monat02 != this.Monat02) {
        return false;
      }
      if (a.Monat03 != this.Monat03) {
        return false;
      }
      if (a.Monat04 != this.Monat04) {
        return false;
      }
      if (a.Monat05 != this.Monat05) {
        return false;
      }
      if (a.Monat06 != this.Monat06) {
        return false;
      }
      if (a.Monat07 != this.Monat07) {
        return false;
      }
      if (a.Monat08 != this.Monat08) {
        return false;
      }
      if (a.Monat09 != this.Monat09) {
        return false;
      }
      if (a.Monat10 != this.Monat10) {
        return false;
      }
      if (a.Monat11 != this.Monat11) {
        return false;
      }
      if (a.Monat12 != this.Monat12) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Supplies a fresh empty instance of this type.
    /// </summary>
    public override ISelfFactory CreateInstanceInternal() {
      return new AbsatzstatistikPoco();
    }

    /// <summary>
    /// Shallow copy. The destination must be an AbsatzstatistikPoco, otherwise an ArgumentException
    /// names its actual type.
    /// </summary>
    public override void CopyIntoInternal(ICopyable destination) {
      AbsatzstatistikPoco eDestination = destination as AbsatzstatistikPoco;
      if (eDestination == null) {
        throw new ArgumentException(string.Format("Argument is not of required type AbsatzstatistikPoco but of type {0}.", destination.GetType()), nameof(destination));
      }

      // The base state is copied first, then the properties of this type.
      base.CopyIntoInternal(eDestination);
      eDestination.Id = Id;
      // The reference is shared, so later changes inside the session show through both objects.
      eDestination.ZuAktionenSession = ZuAktionenSession;
      eDestination.PZN = PZN;
      eDestination.Jahr = Jahr;
      eDestination.Monat01 = Monat01;
      eDestination.Monat02 = Monat02;
      eDestination.Monat03 = Monat03;
      eDestination.Monat04 = Monat04;
      eDestination.Monat05 = Monat05;
      eDestination.Monat06 = Monat06;
      eDestination.Monat07 = Monat07;
      eDestination.Monat08 = Monat08;
      eDestination.Monat09 = Monat09;
      eDestination.Monat10 = Monat10;
      eDestination.Monat11 = Monat11;
      eDestination.Monat12 = Monat12;
    }

    /// <summary>
    /// Deep copy; it differs from CopyIntoInternal only in how the session is copied.
    /// </summary>
    public override void CopyDeepIntoInternal(ICopyable destination) {
      AbsatzstatistikPoco eDestination = destination as AbsatzstatistikPoco;
      if (eDestination == null) {
        throw new ArgumentException(string.Format("Argument is not of required type AbsatzstatistikPoco but of type {0}.", destination.GetType()), nameof(destination));
      }

      base.CopyDeepIntoInternal(eDestination);
      eDestination.Id = Id;
      // The session is copied with CopyDeep; a null session stays null.
      eDestination.ZuAktionenSession = ZuAktionenSession?.CopyDeep();
      eDestination.PZN = PZN;
      eDestination.Jahr = Jahr;
      eDestination.Monat01 = Monat01;
      eDestination.Monat02 = Monat02;
      eDestination.Monat03 = Monat03;
      eDestination.Monat04 = Monat04;
      eDestination.Monat05 = Monat05;
      eDestination.Monat06 = Monat06;
      eDestination.Monat07 = Monat07;
      eDestination.Monat08 = Monat08;
      eDestination.Monat09 = Monat09;
      eDestination.Monat10 = Monat10;
      eDestination.Monat11 = Monat11;
      eDestination.Monat12 = Monat12;
    }

    /// <summary>
    /// Months 1 to 12 map to Monat01 to Monat12. Any other number returns null, which cannot be
    /// told apart from an unset month.
    /// </summary>
    public int? GetAbsatzForMonth(int monat) {
      switch (monat) {
        case 1: return Monat01;
        case 2: return Monat02;
        case 3: return Monat03;
        case 4: return Monat04;
        case 5: return Monat05;
        case 6: return Monat06;
        case 7: return Monat07;
        case 8: return Monat08;
        case 9: return Monat09;
        case 10: return Monat10;
        case 11: return Monat11;
        case 12: return Monat12;
        default: return null;
      }
    }

    /// <summary>
    /// Scans months 1 to 12 and stops at the first value that is neither null nor 0. With Monat05 0
    /// and Monat09 3 it returns true at month 9. All null or zero gives false. Negative values
    /// count as present.
    /// </summary>
    public bool IsAbsatzVorhanden() {
      for (int i = 1; i<=12;i++) {
        // GetAbsatzForMonth is called twice per month, once for each check; both calls read the
        // same property.
        if (GetAbsatzForMonth(i)!=null && GetAbsatzForMonth(i)!=0) {
          return true;
        }
      }
      return false;
    }

  }
}
