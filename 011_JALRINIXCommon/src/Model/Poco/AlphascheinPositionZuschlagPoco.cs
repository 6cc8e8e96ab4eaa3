/*
 * A data record for a Zuschlag attached to a Position, serializable through its DataMember
 * properties and identified only by Id. KeyEqualityComparer, EqualsKey, CompareKey and GetHashCode
 * all look at Id alone, so collections treat two instances with the same Id as one item whatever
 * their other fields hold. EqualsFull and GetChangedProperties compare every property instead,
 * including the nested Position and FreigegebenDurch objects. CopyIntoInternal shares those nested
 * references, while CopyDeepIntoInternal clones them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using QUAVABEX.DataModel;


namespace JALRINIX.Common.Model.Poco {
    /// <summary>
    ///  Alphascheinposition Zuschlag
    /// </summary>
    /// <remarks>
    ///  Alphascheinposition Zuschlag
    /// </remarks>
[DataContract]
	public class AlphascheinPositionZuschlagPoco : BasePoco {
		/// <summary>
		///  Alphascheinposition Zuschlag
		/// </summary>
		/// <remarks>
		///  Alphascheinposition Zuschlag
		/// </remarks>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		/// <summary>
		///  Alphascheinposition Zuschlag
		/// </summary>
		/// <remarks>
		///  Alphascheinposition Zuschlag
		/// </remarks>
		public class KeyEqualityComparer : IEqualityComparer<AlphascheinPositionZuschlagPoco> {
			/// <summary>
			/// Two nulls, or the same reference, count as equal and a single null as unequal, so
			/// EqualsKey is only reached with two non-null objects.
			/// </summary>
			public bool Equals(AlphascheinPositionZuschlagPoco obj1, AlphascheinPositionZuschlagPoco obj2) {
				if (object.ReferenceEquals(obj1, obj2)) return true;
				if (obj1 is null || obj2 is null) return false;
				return obj1.EqualsKey(obj2);
			}
			/// <summary>
			/// Returns Id through the override below, which keeps the hash consistent with Equals
			/// because equal keys always have equal Id.
			/// </summary>
			public int GetHashCode(AlphascheinPositionZuschlagPoco obj) {
				return obj.GetHashCode();
			}
		}

    /// <summary>
    /// The only key field. Changing it on an instance already stored in a hash-based collection
    /// changes its hash and its key equality.
    /// </summary>
    [DataMember]
    [Key]
    public virtual int Id { get; set; }

    [DataMember]
    public virtual AlphascheinPositionPoco Position { get; set; }

    [DataMember]
    public virtual ZuschlagTyp TypZuschlag { get; set; }

    [DataMember]
    public virtual string Bezeichnung { get; set; }

    [DataMember]
    public virtual decimal NettoWert { get; set; }

    [DataMember]
    public virtual UserPoco FreigegebenDurch { get; set; }

    [DataMember]
    public virtual DateTime? FreigegebenAm { get; set; }

    [DataMember]
    public virtual string FreigabeBemerkung { get; set; }

    [DataMember]
    public virtual bool IstAnwendbar { get; set; }

    [DataMember]
    public virtual bool IsMatched { get; set; }

    /// <summary>
    /// Requires the exact same runtime type, so a subclass instance with an equal Id is not
    /// key-equal.
    /// </summary>
    public override bool EqualsKey(object obj) {
      if (this == obj) return true;
      if (obj == null || GetType() != obj.GetType()) return false;
      var other = obj as AlphascheinPositionZuschlagPoco;
      return Id == other.Id;
    }
    
    /// <summary>
    /// Orders by Id ascending and fits a Comparison delegate for sorting. For example, Id 3 against
    /// Id 7 gives a negative result, and equal Ids give 0.
    /// </summary>
    public static int CompareKey(AlphascheinPositionZuschlagPoco x, AlphascheinPositionZuschlagPoco y) {
      var r = 0;
          r = Nullable.Compare<int>(x.Id, y.Id);
      return r;
    }

    public override int GetHashCode() {
      return Id;
    }

    /// <summary>
    /// An old object of the wrong type throws. A null old object is replaced by a fresh default
    /// instance, so every non-default field is reported as a change. Each entry carries the current
    /// Id as its Key.
    /// </summary>
    public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion) {
      
      var old = oldObj as AlphascheinPositionZuschlagPoco;
      if (old == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ AlphascheinPositionZuschlagPoco sein.", nameof(oldObj));
      var r = new List<ChangedPropertyPoco>();
      // For example, a new record with Id 5 and NettoWert 12.50 and all else default yields two
      // entries: Id 0→5 and NettoWert 0→12.50.
      if (old == null) old = new AlphascheinPositionZuschlagPoco();
        if (old.Id != Id)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "Id"
            , NewValue = Id
            , OldValue = old.Id
            , Key = this.Id.ToString()
          });
        // When the old Position is non-null it is compared by EqualsFull, so another instance with
        // equal contents is not a change. When the old Position is null, reference comparison
        // decides, so null against null is unchanged and null against an instance is a change.
        if (!(old.Position?.EqualsFull(Position) ?? old.Position == Position))
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "Position"
            , NewValue = Position
            , OldValue = old.Position
            , Key = this.Id.ToString()
          });
        if (old.TypZuschlag != TypZuschlag)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "TypZuschlag"
            , NewValue = TypZuschlag
            , OldValue = old.TypZuschlag
            , Key = this.Id.ToString()
          });
        if (old.Bezeichnung != Bezeichnung)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "Bezeichnung"
            , NewValue = Bezeichnung
            , OldValue = old.Bezeichnung
            , Key = this.Id.ToString()
          });
        if (old.NettoWert != NettoWert)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "NettoWert"
            , NewValue = NettoWert
            , OldValue = old.NettoWert
            , Key = this.Id.ToString()
          });
        if (!(old.FreigegebenDurch?.EqualsFull(FreigegebenDurch) ?? old.FreigegebenDurch == FreigegebenDurch))
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "FreigegebenDurch"
            , NewValue = FreigegebenDurch
            , OldValue = old.FreigegebenDurch
            , Key = this.Id.ToString()
          });
        // The lifted comparison on DateTime? reports a change when exactly one side is null or
        // both values differ.
        if (old.FreigegebenAm != FreigegebenAm)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "FreigegebenAm"
            , NewValue = FreigegebenAm
            , OldValue = old.FreigegebenAm
            , Key = this.Id.ToString()
          });
        if (old.FreigabeBemerkung != FreigabeBemerkung)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "FreigabeBemerkung"
            , NewValue = FreigabeBemerkung
            , OldValue = old.FreigabeBemerkung
            , Key = this.Id.ToString()
          });
        if (old.IstAnwendbar != IstAnwendbar)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "IstAnwendbar"
            , NewValue = IstAnwendbar
            , OldValue = old.IstAnwendbar
            , Key = this.Id.ToString()
          });
        if (old.IsMatched != IsMatched)
          r.Add(new ChangedPropertyPoco() { 
            Class="AlphascheinPositionZuschlagPoco"
            , Property = "IsMatched"
            , NewValue = IsMatched
            , OldValue = old.IsMatched
            , Key = this.Id.ToString()
          });
      return r;
    }      

    /// <summary>
    /// Checks the same fields as GetChangedProperties and returns false for null. Unlike EqualsKey
    /// it accepts subclasses, because it uses a cast rather than a type check. Nested objects are
    /// compared from the other object's side.
    /// </summary>
    public override bool EqualsFull(object obj) {
      var other = obj as AlphascheinPositionZuschlagPoco;
      if (other == null) return false;
        if (other.Id != Id) return false;
        if (!(other.Position?.EqualsFull(Position) ?? other.Position == Position)) return false;
        if (other.TypZuschlag != TypZuschlag) return false;
        if (other.Bezeichnung != Bezeichnung) return false;
        if (other.NettoWert != NettoWert) return false;
        if (!(other.FreigegebenDurch?.EqualsFull(FreigegebenDurch) ?? other.FreigegebenDurch == FreigegebenDurch)) return false;
        if (other.FreigegebenAm != FreigegebenAm) return false;
        if (other.FreigabeBemerkung != FreigabeBemerkung) return false;
        if (other.IstAnwendbar != IstAnwendbar) return false;
        if (other.IsMatched != IsMatched) return false;

      return true;
    }


		/// <summary>
		/// Supplies a new default instance of this exact type.
		/// </summary>
		public override ISelfFactory CreateInstanceInternal() { return new AlphascheinPositionZuschlagPoco(); }

		/// <summary>
		/// Copies the base fields first and then this type's fields. Position and FreigegebenDurch
		/// are assigned by reference, so a later change made through the destination's nested
		/// objects is also seen by the source.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination) { 
      var srcDest = destination as AlphascheinPositionZuschlagPoco;
      if (srcDest == null) throw new ArgumentException($"Argument is not of required type AlphascheinPositionZuschlagPoco but of type {destination.GetType()}.", nameof(destination));
      base.CopyIntoInternal(srcDest);
        srcDest.Id = Id;
        srcDest.Position = Position;
        srcDest.TypZuschlag = TypZuschlag;
        srcDest.Bezeichnung = Bezeichnung;
        srcDest.NettoWert = NettoWert;
        srcDest.FreigegebenDurch = FreigegebenDurch;
        srcDest.FreigegebenAm = FreigegebenAm;
        srcDest.FreigabeBemerkung = FreigabeBemerkung;
        srcDest.IstAnwendbar = IstAnwendbar;
        srcDest.IsMatched = IsMatched;
		}

		/// <summary>
		/// Nested objects are replaced by their CopyDeep clones, and a null stays null. The
		/// remaining fields are value types or strings, so after this copy the destination shares
		/// no mutable state with the source at this level.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination){ 
      var srcDest = destination as AlphascheinPositionZuschlagPoco;
      if (srcDest == null) throw new ArgumentException($"Argument is not of required type AlphascheinPositionZuschlagPoco but of type {destination.GetType()}.", nameof(destination));
			base.CopyDeepIntoInternal(srcDest);
			srcDest.Id = Id;
			srcDest.Position = Position == null ? null : Position.CopyDeep();
			srcDest.TypZuschlag = TypZuschlag;
			srcDest.Bezeichnung = Bezeichnung;
			srcDest.NettoWert = NettoWert;
			srcDest.FreigegebenDurch = FreigegebenDurch == null ? null : FreigegebenDurch.CopyDeep();
			srcDest.FreigegebenAm = FreigegebenAm;
			srcDest.FreigabeBemerkung = FreigabeBemerkung;
			srcDest.IstAnwendbar = IstAnwendbar;
			srcDest.IsMatched = IsMatched;
		}

	}

}
