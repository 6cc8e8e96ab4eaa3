/*
 * AgendaPoco is a serializable entity keyed by an integer Id. It carries an agenda entry's dates,
 * texts, status and kind, plus optional references to related POCOs. Identity uses Id alone:
 * EqualsKey, CompareKey, GetHashCode and KeyEqComparer look at nothing else. EqualsFull and
 * GetChangedProperties compare every property, and they call EqualsFull on referenced POCOs.
 * CopyIntoInternal shares referenced POCOs with the destination, while CopyDeepIntoInternal
 * replaces them with CopyDeep results. Each of these methods lists the properties explicitly, so a
 * new property must be added to all four to be compared, diffed and copied.
 */
#pragma warning disable 1591

namespace JALRINIX.Common.Model.Poco
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Runtime.Serialization;
	using QUAVABEX.DataModel;

	#region AgendaPoco

	/// <summary>
	/// Under DataContract serialization only members marked DataMember are written, and every
	/// property below carries that attribute.
	/// </summary>
	[DataContract]
	public class AgendaPoco : BasePoco
	{
		/// <summary>
		/// Primary key, and the only value used by EqualsKey, CompareKey and both hash functions.
		/// Changing it while the instance sits in a hashed collection leaves the instance under its
		/// old bucket.
		/// </summary>
		[DataMember]
		[Key]
		public virtual int Id
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.ArchiveNodePoco ArchiveNode
		{
			get;
			set;
		}

		/// <summary>
		/// Non-nullable, so a fresh instance holds default(DateTime). A diff against a blank
		/// instance reports Datum whenever it has been set to anything else.
		/// </summary>
		[DataMember]
		public virtual System.DateTime Datum
		{
			get;
			set;
		}

		[DataMember]
		public virtual string Aufgabe
		{
			get;
			set;
		}

		[DataMember]
		public virtual string Bemerkung
		{
			get;
			set;
		}

		[DataMember]
		public virtual string Systembemerkung
		{
			get;
			set;
		}

		[DataMember]
		public virtual string SystembemerkungFK
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable. The lifted != treats two nulls as equal and null against a value as different,
		/// and ErledigtAm behaves the same way.
		/// </summary>
		[DataMember]
		public virtual System.DateTime? Termin
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.AgendaStatus Status
		{
			get;
			set;
		}

		[DataMember]
		public virtual string Fehlermeldung
		{
			get;
			set;
		}

		[DataMember]
		public virtual string Referenz
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.UserPoco AngelegtVon
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.UserPoco ErledigtVon
		{
			get;
			set;
		}

		[DataMember]
		public virtual int EigeneDokumente
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.AgendaArt Art
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.EvidenzPoco ZuEvidenz
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.RueckstandSAPPoco ZuRueckstandSAP
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.RueckstandWaWiPoco ZuRueckstandWaWi
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.RueckstandKopfPoco ZuRueckstandNachbestellen
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.RetourePoco ZuRetoure
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.RueckrufPoco ZuRueckruf
		{
			get;
			set;
		}

		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.FibuExportPoco ZuFibuExport
		{
			get;
			set;
		}

		[DataMember]
		public virtual System.DateTime? ErledigtAm
		{
			get;
			set;
		}
		[DataMember]
		public virtual JALRINIX.Common.Model.Poco.KontraktPositionPoco ZuKP
		{
			get;
			set;
		}
		[DataMember]
		public virtual AktionenSessionPoco ZuAktionenSession
		{
			get;
			set;
		}

		/// <summary>
		/// Requires the exact same runtime type, so an instance of a derived type with the same Id
		/// is not key-equal. A null argument returns false.
		/// </summary>
		public override bool EqualsKey(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			if (obj == null || GetType() != obj.GetType()) return false;
			return (((AgendaPoco)obj).Id == this.Id);
		}


		/// <summary>
		/// Declared with new, so it hides the base member rather than overriding it. The int Ids
		/// convert to int? without null, so this is a plain int comparison: Ids 3 and 5 give a
		/// negative result, and equal Ids give 0. A null x or y throws when its Id is read.
		/// </summary>
		public static new int CompareKey(AgendaPoco x, AgendaPoco y)
		{
			int rslt = 0;



			rslt = Nullable.Compare<int>(x.Id, y.Id);

			return rslt;
		}

		/// <summary>
		/// Hashes only Id, which keeps equal hashes for instances that EqualsKey treats as equal.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		/// <summary>
		/// Shared comparer for hashed collections or Distinct calls that should treat entries with
		/// the same Id as one.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		public class KeyEqualityComparer : IEqualityComparer<AgendaPoco>
		{
			/// <summary>
			/// Two nulls, or the same reference, are equal. Exactly one null is unequal. Anything
			/// else defers to EqualsKey, including its exact-type rule.
			/// </summary>
			public bool Equals(AgendaPoco obj1, AgendaPoco obj2)
			{
				if (ReferenceEquals(obj1, obj2)) return true;
				if (obj1 == null || obj2 == null) return false;
				return obj1.EqualsKey(obj2);
			}
			/// <summary>
			/// Calls the instance's GetHashCode directly, so a null argument throws instead of
			/// returning a hash.
			/// </summary>
			public int GetHashCode(AgendaPoco obj)
			{
				return obj.GetHashCode();
			}
		}

		/// <summary>
		/// Builds one ChangedPropertyPoco for each property whose old and new values differ.
		/// Properties are checked in declaration order, and each entry carries the class name, the
		/// property name, both values and this instance's Id as text.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			var oldObjCasted = oldObj as AgendaPoco;

			// A null oldObj is accepted, but a non-null object of another type throws
			// ArgumentException.
			if (oldObjCasted == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ AgendaPoco sein.", "oldObj");

			var changedProps = new List<ChangedPropertyPoco>();

			// With no old object, the comparison runs against a blank instance, so every property
			// that differs from its default is reported. For example, a new entry with Id 7 and
			// Aufgabe "x" yields at least Id 0→7 and Aufgabe null→"x".
			if (oldObjCasted == null) oldObjCasted = new AgendaPoco();

			if (oldObjCasted.Id != this.Id)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Id", NewValue = Id, OldValue = oldObjCasted.Id, Key = this.Id.ToString() });

			// Reference properties use one pattern throughout. If the old value is non-null, its
			// EqualsFull decides. If the old value is null, the ?? falls back to reference
			// equality, which is true only when the new value is null as well, so null→object is
			// always reported.
			if (!(oldObjCasted.ArchiveNode?.EqualsFull(this.ArchiveNode) ?? oldObjCasted.ArchiveNode == this.ArchiveNode))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ArchiveNode", NewValue = ArchiveNode, OldValue = oldObjCasted.ArchiveNode, Key = this.Id.ToString() });

			if (oldObjCasted.Datum != this.Datum)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Datum", NewValue = Datum, OldValue = oldObjCasted.Datum, Key = this.Id.ToString() });

			// String != compares contents, so equal text in different instances is no change, but
			// null and an empty string count as different.
			if (oldObjCasted.Aufgabe != this.Aufgabe)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Aufgabe", NewValue = Aufgabe, OldValue = oldObjCasted.Aufgabe, Key = this.Id.ToString() });

			if (oldObjCasted.Bemerkung != this.Bemerkung)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Bemerkung", NewValue = Bemerkung, OldValue = oldObjCasted.Bemerkung, Key = this.Id.ToString() });

			if (oldObjCasted.Systembemerkung != this.Systembemerkung)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Systembemerkung", NewValue = Systembemerkung, OldValue = oldObjCasted.Systembemerkung, Key = this.Id.ToString() });

			if (oldObjCasted.SystembemerkungFK != this.SystembemerkungFK)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "SystembemerkungFK", NewValue = SystembemerkungFK, OldValue = oldObjCasted.SystembemerkungFK, Key = this.Id.ToString() });

			if (oldObjCasted.Termin != this.Termin)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Termin", NewValue = Termin, OldValue = oldObjCasted.Termin, Key = this.Id.ToString() });

			// Enum values are compared by underlying value, and Art is handled the same way.
			if (oldObjCasted.Status != this.Status)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Status", NewValue = Status, OldValue = oldObjCasted.Status, Key = this.Id.ToString() });

			if (oldObjCasted.Fehlermeldung != this.Fehlermeldung)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Fehlermeldung", NewValue = Fehlermeldung, OldValue = oldObjCasted.Fehlermeldung, Key = this.Id.ToString() });

			if (oldObjCasted.Referenz != this.Referenz)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Referenz", NewValue = Referenz, OldValue = oldObjCasted.Referenz, Key = this.Id.ToString() });

			if (!(oldObjCasted.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? oldObjCasted.AngelegtVon == this.AngelegtVon))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "AngelegtVon", NewValue = AngelegtVon, OldValue = oldObjCasted.AngelegtVon, Key = this.Id.ToString() });

			if (!(oldObjCasted.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? oldObjCasted.ErledigtVon == this.ErledigtVon))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ErledigtVon", NewValue = ErledigtVon, OldValue = oldObjCasted.ErledigtVon, Key = this.Id.ToString() });

			// Plain int comparison, and a fresh instance holds 0.
			if (oldObjCasted.EigeneDokumente != this.EigeneDokumente)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "EigeneDokumente", NewValue = EigeneDokumente, OldValue = oldObjCasted.EigeneDokumente, Key = this.Id.ToString() });

			if (oldObjCasted.Art != this.Art)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "Art", NewValue = Art, OldValue = oldObjCasted.Art, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuEvidenz?.EqualsFull(this.ZuEvidenz) ?? oldObjCasted.ZuEvidenz == this.ZuEvidenz))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuEvidenz", NewValue = ZuEvidenz, OldValue = oldObjCasted.ZuEvidenz, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuRueckstandSAP?.EqualsFull(this.ZuRueckstandSAP) ?? oldObjCasted.ZuRueckstandSAP == this.ZuRueckstandSAP))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuRueckstandSAP", NewValue = ZuRueckstandSAP, OldValue = oldObjCasted.ZuRueckstandSAP, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuRueckstandWaWi?.EqualsFull(this.ZuRueckstandWaWi) ?? oldObjCasted.ZuRueckstandWaWi == this.ZuRueckstandWaWi))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuRueckstandWaWi", NewValue = ZuRueckstandWaWi, OldValue = oldObjCasted.ZuRueckstandWaWi, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuRueckstandNachbestellen?.EqualsFull(this.ZuRueckstandNachbestellen) ?? oldObjCasted.ZuRueckstandNachbestellen == this.ZuRueckstandNachbestellen))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuRueckstandNachbestellen", NewValue = ZuRueckstandNachbestellen, OldValue = oldObjCasted.ZuRueckstandNachbestellen, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuRetoure?.EqualsFull(this.ZuRetoure) ?? oldObjCasted.ZuRetoure == this.ZuRetoure))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuRetoure", NewValue = ZuRetoure, OldValue = oldObjCasted.ZuRetoure, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuRueckruf?.EqualsFull(this.ZuRueckruf) ?? oldObjCasted.ZuRueckruf == this.ZuRueckruf))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuRueckruf", NewValue = ZuRueckruf, OldValue = oldObjCasted.ZuRueckruf, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuFibuExport?.EqualsFull(this.ZuFibuExport) ?? oldObjCasted.ZuFibuExport == this.ZuFibuExport))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuFibuExport", NewValue = ZuFibuExport, OldValue = oldObjCasted.ZuFibuExport, Key = this.Id.ToString() });

			if (oldObjCasted.ErledigtAm != this.ErledigtAm)
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ErledigtAm", NewValue = ErledigtAm, OldValue = oldObjCasted.ErledigtAm, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuKP?.EqualsFull(this.ZuKP) ?? oldObjCasted.ZuKP == this.ZuKP))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuKP", NewValue = ZuKP, OldValue = oldObjCasted.ZuKP, Key = this.Id.ToString() });

			if (!(oldObjCasted.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? oldObjCasted.ZuAktionenSession == this.ZuAktionenSession))
				changedProps.Add(new ChangedPropertyPoco() { Class = "AgendaPoco", Property = "ZuAktionenSession", NewValue = ZuAktionenSession, OldValue = oldObjCasted.ZuAktionenSession, Key = this.Id.ToString() });

			// Returns an empty list, never null, when nothing differs.
			return changedProps;
		}

		/// <summary>This works like <see cref="EqualsKey"><c>EqualsKey()</c></see> but instead of comparing the key, all properties included are compared. This can be useful to check if two POCOs of the same type with the same key contain the same data.</summary>
		public override bool EqualsFull(object obj)
		{
			// Unlike EqualsKey, the as cast accepts derived types. A null or unrelated object
			// returns false. The checks stop at the first differing property and follow the same
			// order and rules as GetChangedProperties.
			var other = obj as AgendaPoco;
			if (other == null) return false;

			if (other.Id != this.Id)
				return false;

			// Calls EqualsFull on the other object's reference, not this one's, with the same null
			// fallback as in GetChangedProperties.
			if (!(other.ArchiveNode?.EqualsFull(this.ArchiveNode) ?? other.ArchiveNode == this.ArchiveNode))
				return false;

			if (other.Datum != this.Datum)
				return false;

			if (other.Aufgabe != this.Aufgabe)
				return false;

			if (other.Bemerkung != this.Bemerkung)
				return false;

			if (other.Systembemerkung != this.Systembemerkung)
				return false;

			if (other.SystembemerkungFK != this.SystembemerkungFK)
				return false;

			if (other.Termin != this.Termin)
				return false;

			if (other.Status != this.Status)
				return false;

			if (other.Fehlermeldung != this.Fehlermeldung)
				return false;

			if (other.Referenz != this.Referenz)
				return false;

			if (!(other.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? other.AngelegtVon == this.AngelegtVon))
				return false;

			if (!(other.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? other.ErledigtVon == this.ErledigtVon))
				return false;

			if (other.EigeneDokumente != this.EigeneDokumente)
				return false;

			if (other.Art != this.Art)
				return false;

			if (!(other.ZuEvidenz?.EqualsFull(this.ZuEvidenz) ?? other.ZuEvidenz == this.ZuEvidenz))
				return false;

			if (!(other.ZuRueckstandSAP?.EqualsFull(this.ZuRueckstandSAP) ?? other.ZuRueckstandSAP == this.ZuRueckstandSAP))
				return false;

			if (!(other.ZuRueckstandWaWi?.EqualsFull(this.ZuRueckstandWaWi) ?? other.ZuRueckstandWaWi == this.ZuRueckstandWaWi))
				return false;

			if (!(other.ZuRueckstandNachbestellen?.EqualsFull(this.ZuRueckstandNachbestellen) ?? other.ZuRueckstandNachbestellen == this.ZuRueckstandNachbestellen))
				return false;

			if (!(other.ZuRetoure?.EqualsFull(this.ZuRetoure) ?? other.ZuRetoure == this.ZuRetoure))
				return false;

			if (!(other.ZuRueckruf?.EqualsFull(this.ZuRueckruf) ?? other.ZuRueckruf == this.ZuRueckruf))
				return false;

			if (!(other.ZuFibuExport?.EqualsFull(this.ZuFibuExport) ?? other.ZuFibuExport == this.ZuFibuExport))
				return false;

			if (other.ErledigtAm != this.ErledigtAm)
				return false;

			if (!(other.ZuKP?.EqualsFull(this.ZuKP) ?? other.ZuKP == this.ZuKP))
				return false;

			if (!(other.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? other.ZuAktionenSession == this.ZuAktionenSession))
				return false;

			return true;
		}


		/// <summary>
		/// Returns a new instance in default state through the ISelfFactory interface.
		/// </summary>
		public override ISelfFactory CreateInstanceInternal()
		{
			return new AgendaPoco();
		}

		/// <summary>
		/// Shallow copy. Scalars and strings are assigned, and referenced POCOs are shared, so
		/// changing destination.ZuEvidenz afterwards also changes what this instance sees.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination)
		{
			var destinationTyped = destination as AgendaPoco;

			// A destination of any other type throws ArgumentException naming its actual type.
			if (destinationTyped == null) throw new ArgumentException(string.Format("Argument is not of required type AgendaPoco but of type {0}.", destination.GetType()), "destination");

			// The base class copies its own state before this type's properties are assigned.
			base.CopyIntoInternal(destinationTyped);

			destinationTyped.Id = this.Id;
			destinationTyped.ArchiveNode = this.ArchiveNode;
			destinationTyped.Datum = this.Datum;
			destinationTyped.Aufgabe = this.Aufgabe;
			destinationTyped.Bemerkung = this.Bemerkung;
			destinationTyped.Systembemerkung = this.Systembemerkung;
			destinationTyped.SystembemerkungFK = this.SystembemerkungFK;
			destinationTyped.Termin = this.Termin;
			destinationTyped.Status = this.Status;
			destinationTyped.Fehlermeldung = this.Fehlermeldung;
			destinationTyped.Referenz = this.Referenz;
			destinationTyped.AngelegtVon = this.AngelegtVon;
			destinationTyped.ErledigtVon = this.ErledigtVon;
			destinationTyped.EigeneDokumente = this.EigeneDokumente;
			destinationTyped.Art = this.Art;
			destinationTyped.ZuEvidenz = this.ZuEvidenz;
			destinationTyped.ZuRueckstandSAP = this.ZuRueckstandSAP;
			destinationTyped.ZuRueckstandWaWi = this.ZuRueckstandWaWi;
			destinationTyped.ZuRueckstandNachbestellen = this.ZuRueckstandNachbestellen;
			destinationTyped.ZuRetoure = this.ZuRetoure;
			destinationTyped.ZuRueckruf = this.ZuRueckruf;
			destinationTyped.ZuFibuExport = this.ZuFibuExport;
			destinationTyped.ErledigtAm = this.ErledigtAm;
			destinationTyped.ZuKP = this.ZuKP;
			destinationTyped.ZuAktionenSession = this.ZuAktionenSession;
		}

		/// <summary>
		/// Deep copy. Each referenced POCO is replaced by its CopyDeep result, and strings, dates,
		/// enums and ints are assigned directly.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			var destinationTyped = destination as AgendaPoco;

			// Same type check as the shallow copy.
			if (destinationTyped == null) throw new ArgumentException(string.Format("Argument is not of required type AgendaPoco but of type {0}.", destination.GetType()), "destination");

			// Base state is deep-copied first, mirroring the order in CopyIntoInternal.
			base.CopyDeepIntoInternal(destinationTyped);

			destinationTyped.Id = this.Id;
			// A null reference stays null because of ?., and a non-null one becomes a separate
			// copy that no longer shares state with this instance.
			destinationTyped.ArchiveNode = this.ArchiveNode?.CopyDeep();
			destinationTyped.Datum = this.Datum;
			destinationTyped.Aufgabe = this.Aufgabe;
			destinationTyped.Bemerkung = this.Bemerkung;
			destinationTyped.Systembemerkung = this.Systembemerkung;
			destinationTyped.SystembemerkungFK = this.SystembemerkungFK;
			destinationTyped.Termin = this.Termin;
			destinationTyped.Status = this.Status;
			destinationTyped.Fehlermeldung = this.Fehlermeldung;
			destinationTyped.Referenz = this.Referenz;
			destinationTyped.AngelegtVon = this.AngelegtVon?.CopyDeep();
			destinationTyped.ErledigtVon = this.ErledigtVon?.CopyDeep();
			destinationTyped.EigeneDokumente = this.EigeneDokumente;
			destinationTyped.Art = this.Art;
			destinationTyped.ZuEvidenz = this.ZuEvidenz?.CopyDeep();
			destinationTyped.ZuRueckstandSAP = this.ZuRueckstandSAP?.CopyDeep();
			destinationTyped.ZuRueckstandWaWi = this.ZuRueckstandWaWi?.CopyDeep();
			destinationTyped.ZuRueckstandNachbestellen = this.ZuRueckstandNachbestellen?.CopyDeep();
			destinationTyped.ZuRetoure = this.ZuRetoure?.CopyDeep();
			destinationTyped.ZuRueckruf = this.ZuRueckruf?.CopyDeep();
			destinationTyped.ZuFibuExport = this.ZuFibuExport?.CopyDeep();
			destinationTyped.ErledigtAm = this.ErledigtAm;
			destinationTyped.ZuKP = this.ZuKP?.CopyDeep();
			destinationTyped.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
		}

		#region Storno/Create-Konstruktor

		/// <summary>
		/// Leaves every property at its default: Id 0, references and strings null, and Datum at
		/// default(DateTime). This is the blank state that CreateInstanceInternal returns and that
		/// GetChangedProperties compares against when no old object is given.
		/// </summary>
		public AgendaPoco()
		{
		}
		#endregion
	}

	#endregion

}

#pragma warning restore 1591
