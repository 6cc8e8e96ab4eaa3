/*
 * Defines two serializable backlog records, each keyed by an integer Id and holding a header
 * object in Kopf. Both follow the same pattern over a shared base class. Key identity (EqualsKey,
 * CompareKey, GetHashCode and a key comparer) looks only at Id. EqualsFull and
 * GetChangedProperties compare every persistent property, including a deep comparison of Kopf.
 * Copying goes through overrides that take the base interface: the shallow copy shares the Kopf
 * instance with the source, while the deep copy clones it. A new property must be added to the
 * change list, the full comparison and both copy methods to keep them consistent.
 */
using System;
using System.Collections.Generic;
using QUAVABEX.DataModel;
using System.Collections.Immutable;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
  #region RueckstandNachbestellenPoco

  /// <summary>
  /// Record with an Id, a processed quantity, two nullable backlog amounts and a header reference.
  /// DataMember puts each property in the serialized contract, and Key marks Id as the key.
  /// </summary>
  [DataContract]
  public class RueckstandNachbestellenPoco : BasePoco
  {
    #region persistent structure

    /// <summary>
    /// Id is the only field used by key identity, hashing and the key comparer, so it should not
    /// change while an instance sits in a hash-based set or dictionary.
    /// </summary>
    [DataMember]
    [Key]
    public virtual int Id
    {
      get;
      set;
    }

    /// <summary>
    /// Nullable decimals: null and 0 are distinct values here. The lifted comparison operators
    /// treat null == null as equal and null != 0 as a difference.
    /// </summary>
    [DataMember]
    public virtual decimal? MengeBearbeitet
    {
      get;
      set;
    }

    [DataMember]
    public virtual RueckstandKopfPoco Kopf
    {
      get;
      set;
    }

    [DataMember]
    public virtual decimal? RueckstandHC
    {
      get;
      set;
    }

    [DataMember]
    public virtual decimal? RueckstandApo
    {
      get;
      set;
    }

    #endregion // persistent structure

    #region object identity

    /// <summary>
    /// True for the same reference, false for null or any other runtime type (subclasses included),
    /// and otherwise equal exactly when the Ids match; no other property is looked at.
    /// </summary>
    public override bool EqualsKey(
      object obj)
    {
      if (ReferenceEquals(this, obj)) return true;
      if (obj == null || GetType() != obj.GetType()) return false;

      var toInstance = obj as RueckstandNachbestellenPoco;
      return true && 
        toInstance.Id == this.Id;
    }
    
    
    /// <summary>
    /// Orders by Id and returns a negative, zero or positive result, e.g. Ids 3 and 7 give a
    /// negative value. The ints are lifted to int? for Nullable.Compare but are never null, so it
    /// acts as a plain int comparison. Both arguments must be non-null because Id is read directly.
    /// </summary>
    public static int CompareKey(
      RueckstandNachbestellenPoco x,
      RueckstandNachbestellenPoco y)
    {
      int ret = 0;

      ret = Nullable.Compare<int>(x.Id, y.Id);

      return ret;
    }

    /// <summary>
    /// Hashes only Id, so instances equal under EqualsKey land in the same bucket; two objects with
    /// the same Id but different amounts hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return Id.GetHashCode(); // should be unique
    }

    /// <summary>
    /// Shared instance for dictionaries, sets or LINQ Distinct when objects should be matched by Id
    /// rather than by reference.
    /// </summary>
    public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
    
    public class KeyEqualityComparer : IEqualityComparer<RueckstandNachbestellenPoco>
    {
      public bool Equals(
        RueckstandNachbestellenPoco obj1, RueckstandNachbestellenPoco obj2)
      {
        // Two nulls, or the same instance, count as equal. Exactly one null counts as different
        // and is settled before EqualsKey is called.
        if (ReferenceEquals(obj1, obj2))
          return true;

        if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
          return false;

        return obj1.EqualsKey(obj2);
      }

      public int GetHashCode(
        RueckstandNachbestellenPoco obj)
      {
        return obj.GetHashCode();
      }
    }

    #endregion
    #region compare/equals

    /// <summary>
    /// Lists each persistent property whose value differs from oldObj, tagging every entry with
    /// class name, property name, both values and the current Id as key. A null oldObj is replaced
    /// by a fresh default instance, so every non-default property is reported; e.g. Id 5 against
    /// the default 0 yields an Id entry with OldValue 0. An oldObj of another type throws
    /// ArgumentException.
    /// </summary>
    public override List<ChangedPropertyPoco> GetChangedProperties(
      BasePoco oldObj,
      ChangedPropertyInclusionEnum propertyInclusion)
    {
      RueckstandNachbestellenPoco oldPoco = oldObj as RueckstandNachbestellenPoco;
      if (oldPoco == null && oldObj != null)
        throw new ArgumentException("Das Argument muss vom Typ RueckstandNachbestellenPoco sein.", "oldObj");

      List<ChangedPropertyPoco> res = new List<ChangedPropertyPoco>();

      if (oldPoco == null)
        oldPoco = new RueckstandNachbestellenPoco();

      if (oldPoco.Id != this.Id)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandNachbestellenPoco",
          Property = "Id",
          NewValue = this.Id,
          OldValue = oldPoco.Id,
          Key = Id.ToString()
        });

      if (oldPoco.MengeBearbeitet != this.MengeBearbeitet)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandNachbestellenPoco",
          Property = "MengeBearbeitet",
          NewValue = this.MengeBearbeitet,
          OldValue = oldPoco.MengeBearbeitet,
          Key = Id.ToString()
        });

      // When the old Kopf is non-null, its EqualsFull decides deep equality and the result is
      // negated. When it is null, the null-conditional yields null and ?? falls back to a
      // reference test, so a change is reported only if the new Kopf is non-null.
      if (!oldPoco.Kopf?.EqualsFull(this.Kopf) ?? oldPoco.Kopf != this.Kopf)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandNachbestellenPoco",
          Property = "Kopf",
          NewValue = this.Kopf,
          OldValue = oldPoco.Kopf,
          Key = Id.ToString()
        });

      if (oldPoco.RueckstandHC != this.RueckstandHC)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandNachbestellenPoco",
          Property = "RueckstandHC",
          NewValue = this.RueckstandHC,
          OldValue = oldPoco.RueckstandHC,
          Key = Id.ToString()
        });

      if (oldPoco.RueckstandApo != this.RueckstandApo)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandNachbestellenPoco",
          Property = "RueckstandApo",
          NewValue = this.RueckstandApo,
          OldValue = oldPoco.RueckstandApo,
          Key = Id.ToString()
        });

      return res;
    }

    #endregion
    #region other

    /// <summary>
    /// Compares property by property in the same order as GetChangedProperties and returns false at
    /// the first difference. Unlike EqualsKey it accepts subclasses through the as cast; a null or
    /// other-typed argument gives false.
    /// </summary>
    public override bool EqualsFull(
      object obj)
    {
      RueckstandNachbestellenPoco oldPoco = obj as RueckstandNachbestellenPoco;
      if (oldPoco == null)
        return false;

      if (oldPoco.Id != this.Id)
        return false;

      if (oldPoco.MengeBearbeitet != this.MengeBearbeitet)
        return false;

      if (!oldPoco.Kopf?.EqualsFull(this.Kopf) ?? oldPoco.Kopf != this.Kopf)
        return false;

      if (oldPoco.RueckstandHC != this.RueckstandHC)
        return false;

      if (oldPoco.RueckstandApo != this.RueckstandApo)
        return false;

      return true;
    }

    /// <summary>
    /// Returns a default instance of this exact type, the only type CopyIntoInternal and
    /// CopyDeepIntoInternal accept as destination.
    /// </summary>
    public override ISelfFactory CreateInstanceInternal()
    {
      return new RueckstandNachbestellenPoco();
    }

    /// <summary>
    /// Shallow copy: base state is copied first, then each property. The target ends up referring
    /// to the same Kopf object as the source, so edits to that header show in both.
    /// </summary>
    public override void CopyIntoInternal(
      ICopyable destination)
    {
      RueckstandNachbestellenPoco target = destination as RueckstandNachbestellenPoco;
      if (target == null)
        throw new ArgumentException(string.Format("Argument is not of required type RueckstandNachbestellenPoco but of type {0}.", destination.GetType()), "destination");

      base.CopyIntoInternal(target);
      target.Id = this.Id;
      target.MengeBearbeitet = this.MengeBearbeitet;
      target.Kopf = this.Kopf;
      target.RueckstandHC = this.RueckstandHC;
      target.RueckstandApo = this.RueckstandApo;
    }

    public override void CopyDeepIntoInternal(
      ICopyable destination)
    {
      RueckstandNachbestellenPoco target = destination as RueckstandNachbestellenPoco;
      if (target == null)
        throw new ArgumentException(string.Format("Argument is not of required type RueckstandNachbestellenPoco but of type {0}.", destination.GetType()), "destination");

      base.CopyDeepIntoInternal(target);
      target.Id = this.Id;
      target.MengeBearbeitet = this.MengeBearbeitet;
      // Kopf is cloned through CopyableTrait.CopyDeep so source and target no longer share the
      // header; a null Kopf stays null instead of being passed to the copier.
      target.Kopf = this.Kopf == null ? null : CopyableTrait.CopyDeep<RueckstandKopfPoco>(this.Kopf);
      target.RueckstandHC = this.RueckstandHC;
      target.RueckstandApo = this.RueckstandApo;
    }

    #endregion
  }
  #endregion // RueckstandNachbestellenPoco

  #region RueckstandSAPInfoPoco

  /// <summary>
  /// Record for one position under a header: a position number, a code, a text and four external
  /// texts. It is keyed by Id with the same identity, comparison and copy pattern as the class
  /// above.
  /// </summary>
  [DataContract]
  public class RueckstandSAPInfoPoco : BasePoco
  {
    #region persistent structure

    [DataMember]
    [Key]
    public virtual int Id
    {
      get;
      set;
    }

    [DataMember]
    public virtual RueckstandSAPPoco Kopf
    {
      get;
      set;
    }

    /// <summary>
    /// PosNr is a plain int, so a default instance holds 0 and change detection against a null
    /// oldObj reports any non-zero position.
    /// </summary>
    [DataMember]
    public virtual int PosNr
    {
      get;
      set;
    }

    /// <summary>
    /// Strings are compared with ==, which is ordinal value equality; null and an empty string
    /// count as different.
    /// </summary>
    [DataMember]
    public virtual string Code
    {
      get;
      set;
    }

    [DataMember]
    public virtual string Text
    {
      get;
      set;
    }

    [DataMember]
    public virtual string ExternalText1
    {
      get;
      set;
    }

    [DataMember]
    public virtual string ExternalText2
    {
      get;
      set;
    }

    [DataMember]
    public virtual string ExternalText3
    {
      get;
      set;
    }

    [DataMember]
    public virtual string ExternalText4
    {
      get;
      set;
    }

    #endregion // persistent structure

    #region object identity

    /// <summary>
    /// Same rule as the other class: exact runtime type and equal Id.
    /// </summary>
    public override bool EqualsKey(
      object obj)
    {
      if (ReferenceEquals(this, obj)) return true;
      if (obj == null || GetType() != obj.GetType()) return false;

      var toInstance = obj as RueckstandSAPInfoPoco;
      return true && 
        toInstance.Id == this.Id;
    }
    
    
    public static int CompareKey(
      RueckstandSAPInfoPoco x,
      RueckstandSAPInfoPoco y)
    {
      int ret = 0;

      // Behaves like an int comparison because Id is never null; e.g. Ids 9 and 2 give a positive
      // result, so sorting puts 2 first.
      ret = Nullable.Compare<int>(x.Id, y.Id);

      return ret;
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode(); // should be unique
    }

    public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();
    
    public class KeyEqualityComparer : IEqualityComparer<RueckstandSAPInfoPoco>
    {
      public bool Equals(
        RueckstandSAPInfoPoco obj1, RueckstandSAPInfoPoco obj2)
      {
        // Same null handling as the other comparer: both null is equal, one null is unequal,
        // otherwise EqualsKey decides.
        if (ReferenceEquals(obj1, obj2))
          return true;

        if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
          return false;

        return obj1.EqualsKey(obj2);
      }

      public int GetHashCode(
        RueckstandSAPInfoPoco obj)
      {
        return obj.GetHashCode();
      }
    }

    #endregion
    #region compare/equals

    /// <summary>
    /// Builds the change list for Id, Kopf, PosNr, Code, Text and the four external texts in
    /// declaration order. With a null oldObj, every non-null string appears as a change from null.
    /// </summary>
    public override List<ChangedPropertyPoco> GetChangedProperties(
      BasePoco oldObj,
      ChangedPropertyInclusionEnum propertyInclusion)
    {
      RueckstandSAPInfoPoco oldPoco = oldObj as RueckstandSAPInfoPoco;
      if (oldPoco == null && oldObj != null)
        throw new ArgumentException("Das Argument muss vom Typ RueckstandSAPInfoPoco sein.", "oldObj");

      List<ChangedPropertyPoco> res = new List<ChangedPropertyPoco>();

      if (oldPoco == null)
        oldPoco = new RueckstandSAPInfoPoco();

      if (oldPoco.Id != this.Id)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "Id",
          NewValue = this.Id,
          OldValue = oldPoco.Id,
          Key = Id.ToString()
        });

      // Same null-aware test as for the other header: a deep EqualsFull when the old Kopf exists,
      // reference inequality otherwise.
      if (!oldPoco.Kopf?.EqualsFull(this.Kopf) ?? oldPoco.Kopf != this.Kopf)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "Kopf",
          NewValue = this.Kopf,
          OldValue = oldPoco.Kopf,
          Key = Id.ToString()
        });

      if (oldPoco.PosNr != this.PosNr)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "PosNr",
          NewValue = this.PosNr,
          OldValue = oldPoco.PosNr,
          Key = Id.ToString()
        });

      if (oldPoco.Code != this.Code)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "Code",
          NewValue = this.Code,
          OldValue = oldPoco.Code,
          Key = Id.ToString()
        });

      if (oldPoco.Text != this.Text)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "Text",
          NewValue = this.Text,
          OldValue = oldPoco.Text,
          Key = Id.ToString()
        });

      if (oldPoco.ExternalText1 != this.ExternalText1)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "ExternalText1",
          NewValue = this.ExternalText1,
          OldValue = oldPoco.ExternalText1,
          Key = Id.ToString()
        });

      if (oldPoco.ExternalText2 != this.ExternalText2)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "ExternalText2",
          NewValue = this.ExternalText2,
          OldValue = oldPoco.ExternalText2,
          Key = Id.ToString()
        });

      if (oldPoco.ExternalText3 != this.ExternalText3)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "ExternalText3",
          NewValue = this.ExternalText3,
          OldValue = oldPoco.ExternalText3,
          Key = Id.ToString()
        });

      if (oldPoco.ExternalText4 != this.ExternalText4)
        res.Add(new ChangedPropertyPoco
        {
          Class = "RueckstandSAPInfoPoco",
          Property = "ExternalText4",
          NewValue = this.ExternalText4,
          OldValue = oldPoco.ExternalText4,
          Key = Id.ToString()
        });

      return res;
    }

    #endregion
    #region other

    /// <summary>
    /// Stops at the first differing property. Keep its property set in step with
    /// GetChangedProperties so both agree on what counts as different.
    /// </summary>
    public override bool EqualsFull(
      object obj)
    {
      RueckstandSAPInfoPoco oldPoco = obj as RueckstandSAPInfoPoco;
      if (oldPoco == null)
        return false;

      if (oldPoco.Id != this.Id)
        return false;

      if (!oldPoco.Kopf?.EqualsFull(this.Kopf) ?? oldPoco.Kopf != this.Kopf)
        return false;

      if (oldPoco.PosNr != this.PosNr)
        return false;

      if (oldPoco.Code != this.Code)
        return false;

      if (oldPoco.Text != this.Text)
        return false;

      if (oldPoco.ExternalText1 != this.ExternalText1)
        return false;

      if (oldPoco.ExternalText2 != this.ExternalText2)
        return false;

      if (oldPoco.ExternalText3 != this.ExternalText3)
        return false;

      if (oldPoco.ExternalText4 != this.ExternalText4)
        return false;

      return true;
    }

    public override ISelfFactory CreateInstanceInternal()
    {
      return new RueckstandSAPInfoPoco();
    }

    public override void CopyIntoInternal(
      ICopyable destination)
    {
      // Only this exact type or a subclass is accepted as target; anything else throws
      // ArgumentException naming the actual type.
      RueckstandSAPInfoPoco target = destination as RueckstandSAPInfoPoco;
      if (target == null)
        throw new ArgumentException(string.Format("Argument is not of required type RueckstandSAPInfoPoco but of type {0}.", destination.GetType()), "destination");

      base.CopyIntoInternal(target);
      target.Id = this.Id;
      target.Kopf = this.Kopf;
      target.PosNr = this.PosNr;
      target.Code = this.Code;
      target.Text = this.Text;
      target.ExternalText1 = this.ExternalText1;
      target.ExternalText2 = this.ExternalText2;
      target.ExternalText3 = this.ExternalText3;
      target.ExternalText4 = this.ExternalText4;
    }

    public override void CopyDeepIntoInternal(
      ICopyable destination)
    {
      RueckstandSAPInfoPoco target = destination as RueckstandSAPInfoPoco;
      if (target == null)
        throw new ArgumentException(string.Format("Argument is not of required type RueckstandSAPInfoPoco but of type {0}.", destination.GetType()), "destination");

      base.CopyDeepIntoInternal(target);
      target.Id = this.Id;
      // The header is deep-copied so later edits to the target's Kopf do not reach the source; a
      // null Kopf is kept as null.
      target.Kopf = this.Kopf == null ? null : CopyableTrait.CopyDeep<RueckstandSAPPoco>(this.Kopf);
      target.PosNr = this.PosNr;
      target.Code = this.Code;
      target.Text = this.Text;
      target.ExternalText1 = this.ExternalText1;
      target.ExternalText2 = this.ExternalText2;
      target.ExternalText3 = this.ExternalText3;
      target.ExternalText4 = this.ExternalText4;
    }

    #endregion
  }
  #endregion // RueckstandSAPInfoPoco

}
