/*
 * Abstract base for the data-contract objects. Each subclass supplies key equality, full equality
 * and a factory, and may override the copy hooks, the change listing and the serialization hooks,
 * whose base versions do nothing or return an empty list.
 */
using QUAVABEX.DataModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
  [DataContract]
  public abstract class BasePoco : IEqualityKey, ICopyable, ISelfFactory, ICopyIntoAble
  {
    public abstract ISelfFactory CreateInstanceInternal();

    public abstract bool EqualsKey(object obj);

    public abstract bool EqualsFull(object obj);

    /// <summary>
    /// This property has no DataMember attribute, so a data-contract serializer leaves it out.
    /// </summary>
    public bool IsKeyOnly { get; set; }

    public virtual void CopyIntoInternal(ICopyable destination)
    {
    }

    public virtual void CopyDeepIntoInternal(ICopyable destination)
    {
    }


    public virtual List<ChangedPropertyPoco> GetChangedProperties(BasePoco old, ChangedPropertyInclusionEnum eHideFields)
    {
      return new List<ChangedPropertyPoco>();
    }

    public virtual void PreSerialization()
    {
    }

    public virtual void PostDeserialization()
    {
    }

    public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

    public class KeyEqualityComparer : IEqualityComparer<BasePoco>
    {
      /// <summary>
      /// Delegates to x's EqualsKey, so each subclass's own key rule decides equality.
      /// </summary>
      public bool Equals(BasePoco x, BasePoco y)
      {
        return x.EqualsKey(y);
      }


      public int GetHashCode(BasePoco obj)
      {
        return obj.GetHashCode();
      }
    }


  }
}
