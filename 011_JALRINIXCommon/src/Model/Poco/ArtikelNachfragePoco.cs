/*
 * Holds a data-contract record keyed by Id, with an optional date, a decimal quantity, two strings
 * and a RueckstandKopfPoco reference. Key identity rests on Id alone: EqualsKey, the GetHashCode
 * override and the nested comparer all agree on it, so the comparer suits hash sets and
 * dictionaries. EqualsFull and GetChangedProperties instead compare every field, and both check
 * the header through its own EqualsFull. The copy methods fill an existing destination after the
 * base class has copied its part; the shallow copy shares the header, while the deep copy stores
 * the header's CopyDeep result.
 */
using System;
using QUAVABEX.DataModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
  [DataContract]
  public class ArtikelNachfragePoco : BasePoco
  {

    /// <summary>
    /// Sole key field, used by EqualsKey, CompareKey and GetHashCode; a freshly created instance
    /// has 0 here.
    /// </summary>
    [DataMember]
    [Key]
    public virtual int Id { get; set; } 

    [DataMember]
    public virtual Nullable<System.DateTime> Datum { get; set; } 

    [DataMember]
    public virtual decimal Menge { get; set; } 

    [DataMember]
    public virtual string Kunde { get; set; } 

    [DataMember]
    public virtual string Bemerkung { get; set; } 

    [DataMember]
    public virtual RueckstandKopfPoco Kopf { get; set; } 




    public override bool EqualsKey(object obj)
    {
      if (object.ReferenceEquals(this, obj))
      {
        return true;
      }

      // An exact runtime type match is required, so an instance of a derived type never key-equals
      // this one, even with the same Id.
      if (obj == null || this.GetType() != obj.GetType())
      {
        return false;
      }

      return (obj as ArtikelNachfragePoco).Id == this.Id;
    }


    /// <summary>
    /// Orders by Id. Both ints are lifted to int? with values, so this is a plain int comparison;
    /// for example, Id 3 against 7 gives a negative result.
    /// </summary>
    public static int CompareKey(ArtikelNachfragePoco x, ArtikelNachfragePoco y)
    {
      int i = 0;
      i = Nullable.Compare<int>(x.Id, y.Id);
      return i;
    }

    /// <summary>
    /// This field hides BasePoco.KeyEqComparer. Reaching it through ArtikelNachfragePoco gives the
    /// typed comparer below.
    /// </summary>
    public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

    public class KeyEqualityComparer : IEqualityComparer<ArtikelNachfragePoco>
    {
      public bool Equals(ArtikelNachfragePoco obj1, ArtikelNachfragePoco obj2)
      {
        if (object.ReferenceEquals(obj1, obj2))
        {
          return true;
        }

        if (obj1 == null || obj2 == null)
        {
          return false;
        }

        return obj1.EqualsKey(obj2);
      }


      /// <summary>
      /// Goes through the GetHashCode override, which hashes only Id, so items that Equals calls
      /// equal get equal hashes.
      /// </summary>
      public int GetHashCode(ArtikelNachfragePoco obj)
      {
        return obj.GetHashCode();
      }
    }

    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }

    /// <summary>
    /// Lists one entry per differing field, each keyed by this instance's Id. Any oldObj that is
    /// neither null nor an ArtikelNachfragePoco is rejected with an exception.
    /// </summary>
    public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
    {
      ArtikelNachfragePoco old = oldObj as ArtikelNachfragePoco;
      if (old == null && oldObj != null)
      {
        throw new ArgumentException("Das Argument muss vom Typ ArtikelNachfragePoco sein.", "oldObj");
      }

      List<ChangedPropertyPoco> properties = new List<ChangedPropertyPoco>();
      // A null oldObj is compared against a default instance. For example, Id 5, Menge 2.5, Kunde
      // set and everything else unset yields three entries: Id 0→5, Menge 0→2.5 and Kunde
      // null→value.
      if (old == null)
      {
        old = new ArtikelNachfragePoco();
      }

      if (old.Id != this.Id)
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Id",
          NewValue = this.Id,
          OldValue = old.Id,
          Key = this.Id.ToString(),
        });
      }

      if (old.Datum != this.Datum)
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Datum",
          NewValue = this.Datum,
          OldValue = old.Datum,
          Key = this.Id.ToString(),
        });
      }

      if (old.Menge != this.Menge)
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Menge",
          NewValue = this.Menge,
          OldValue = old.Menge,
          Key = this.Id.ToString(),
        });
      }

      // For strings, != compares content, not references.
      if (old.Kunde != this.Kunde)
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Kunde",
          NewValue = this.Kunde,
          OldValue = old.Kunde,
          Key = this.Id.ToString(),
        });
      }

      if (old.Bemerkung != this.Bemerkung)
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Bemerkung",
          NewValue = this.Bemerkung,
          OldValue = old.Bemerkung,
          Key = this.Id.ToString(),
        });
      }

      // When the old header exists, its EqualsFull decides. When it is null, the two headers count
      // as equal only if the new one is null too.
      if (!(old.Kopf?.EqualsFull(this.Kopf) ?? (old.Kopf == this.Kopf)))
      {
        properties.Add(new ChangedPropertyPoco()
        {
          Class = "ArtikelNachfragePoco",
          Property = "Kopf",
          NewValue = this.Kopf,
          OldValue = old.Kopf,
          Key = this.Id.ToString(),
        });
      }

      return properties;
    }

    /// <summary>
    /// Because this uses as, it also accepts derived types, unlike the exact type check in
    /// EqualsKey.
    /// </summary>
    public override bool EqualsFull(object obj)
    {
      ArtikelNachfragePoco other = obj as ArtikelNachfragePoco;
      if (other == null)
      {
        return false;
      }

      if (other.Id != this.Id) return false;
      if (other.Datum != this.Datum) return false;
      if (other.Menge != this.Menge) return false;
      if (other.Kunde != this.Kunde) return false;
      if (other.Bemerkung != this.Bemerkung) return false;
      if (!(other.Kopf?.EqualsFull(this.Kopf) ?? (other.Kopf == this.Kopf))) return false;

      return true;
    }


    public override ISelfFactory CreateInstanceInternal()
    {
      return new ArtikelNachfragePoco();
    }

    public override void CopyIntoInternal(ICopyable destination)
    {
      ArtikelNachfragePoco castedDestination = destination as ArtikelNachfragePoco;
      if (castedDestination == null)
      {
        throw new ArgumentException(string.Format("Argument is not of required type ArtikelNachfragePoco but of type {0}.", destination.GetType()), "destination");
      }

      // The base class copies its own part first, then this class's fields are assigned.
      base.CopyIntoInternal(castedDestination);
      castedDestination.Id = this.Id;
      castedDestination.Datum = this.Datum;
      castedDestination.Menge = this.Menge;
      castedDestination.Kunde = this.Kunde;
      castedDestination.Bemerkung = this.Bemerkung;
      // The shallow copy shares the same header object, so changes made through either instance
      // are visible in both.
      castedDestination.Kopf = this.Kopf;
    }


    public override void CopyDeepIntoInternal(ICopyable destination)
    {
      ArtikelNachfragePoco castedDestination = destination as ArtikelNachfragePoco;
      if (castedDestination == null)
      {
        throw new ArgumentException(string.Format("Argument is not of required type ArtikelNachfragePoco but of type {0}.", destination.GetType()), "destination");
      }

      base.CopyDeepIntoInternal(castedDestination);
      castedDestination.Id = this.Id;
      castedDestination.Datum = this.Datum;
      castedDestination.Menge = this.Menge;
      castedDestination.Kunde = this.Kunde;
      castedDestination.Bemerkung = this.Bemerkung;
      // The header is replaced by its own deep copy, and a null header stays null.
      castedDestination.Kopf = this.Kopf?.CopyDeep();
    }



  }
}
