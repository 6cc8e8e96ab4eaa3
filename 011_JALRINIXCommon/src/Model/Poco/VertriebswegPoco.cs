/*
 * Models a named entry with an integer Id and a Name, carried as a data contract and extended by a
 * separate partial part. Id alone drives key equality, hashing, ordering and the nested comparer.
 * EqualsFull, GetChangedProperties and both copy methods cover Id and Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
	[DataContract]
	public partial class VertriebswegPoco : BasePoco
	{
		#region Properties

		[Key]
		[DataMember]
		public virtual int Id { get; set; }

		[DataMember]
		public virtual string Name { get; set; }

		#endregion

		#region Overrides

		/// <summary>
		/// Die Schlüsselfelder vom <see cref="Id"/>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
		public override bool EqualsKey(object obj)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(this, obj))
				return true;
			// If parameter is null or not the same typ, return false.
			if (obj == null || this.GetType() != obj.GetType())
				return false;
			// Only Id matters, so two entries with Id 4 and different names are key-equal.
			return ((VertriebswegPoco)obj).Id == this.Id;
		}

		public static int CompareKey(VertriebswegPoco x, VertriebswegPoco y)
		{
			int ret = 0;
            // Orders ascending by Id through the int? comparison; both values are non-null, so no
            // null ordering applies.
            ret = Nullable.Compare<int>(x.Id, y.Id);
			return ret;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		/// <summary>
		/// Against null it compares with a new instance: Id 2 and Name "X" give records for both,
		/// each keyed "2". An oldObj of another type throws ArgumentException.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			VertriebswegPoco old = oldObj as VertriebswegPoco;
			if (old == null && oldObj != null)
			{
				throw new ArgumentException("Das Argument muss vom Typ VertriebswegPoco sein.", nameof(oldObj));
			}

			List<ChangedPropertyPoco> l = new List<ChangedPropertyPoco>();

			if (old == null)
				old = new VertriebswegPoco();

			if (old.Id != this.Id)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "VertriebswegPoco",
					Property = "Id",
					NewValue = this.Id,
					OldValue = old.Id,
					Key = this.Id.ToString()
				});
			}
			if (old.Name != this.Name)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "VertriebswegPoco",
					Property = "Name",
					NewValue = this.Name,
					OldValue = old.Name,
					Key = this.Id.ToString()
				});
			}

			return l;
		}

		public override bool EqualsFull(object obj)
		{
			VertriebswegPoco other = obj as VertriebswegPoco;
			if (other == null)
				return false;
			if (other.Id != this.Id)
				return false;
			// String equality is ordinal, so names differing only in case are unequal.
			if (other.Name != this.Name)
				return false;
			return true;
		}

		public override ISelfFactory CreateInstanceInternal() => new VertriebswegPoco();

		/// <summary>
		/// NoDeliveryChannel from the partial extension is not copied here or in the deep copy.
		/// </summary>
		public override void CopyIntoInternal(ICopyable destination)
		{
			if (!(destination is VertriebswegPoco typedDestination))
			{
				throw new ArgumentException($"Argument is not of required type VertriebswegPoco but of type {destination.GetType()}.", nameof(destination));
			}

			base.CopyIntoInternal(typedDestination);

			typedDestination.Id = this.Id;
			typedDestination.Name = this.Name;
		}

		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			if (!(destination is VertriebswegPoco typedDestination))
			{
				throw new ArgumentException($"Argument is not of required type VertriebswegPoco but of type {destination.GetType()}.", nameof(destination));
			}

			base.CopyDeepIntoInternal(typedDestination);

			// With only an int and a string, the deep copy makes the same assignments as the
			// shallow one.
			typedDestination.Id = this.Id;
			typedDestination.Name = this.Name;
		}


        #endregion

        #region KeyEquality

        /// <summary>
        /// Vergleich der Schlüsselfelder. Da die Id der KeyEquliaty ist, einmal anhand des Schlüssels (enthält die Id)
        /// verglichen werden.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		#endregion

        public class KeyEqualityComparer : IEqualityComparer<VertriebswegPoco>
		{
			public bool Equals(VertriebswegPoco obj1, VertriebswegPoco obj2)
			{
				// Two nulls count as equal and one null as unequal; EqualsKey is reached only with
				// two non-null entries.
				if (ReferenceEquals(obj1, obj2))
					return true;
				if (obj1 == null || obj2 == null)
					return false;

				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(VertriebswegPoco obj)
			{
				// Uses the Id-based override, so equal Ids hash alike and the hash stays
				// consistent with Equals.
				return obj.GetHashCode();
			}
		}
	}
}
