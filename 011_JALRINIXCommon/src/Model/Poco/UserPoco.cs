/*
 * Represents a user account with login data, name parts, an active flag, a superuser flag,
 * per-area permission flags and last-login information. Each Has* property combines the superuser
 * flag with one permission flag and returns false for an instance the base marks as key-only.
 * Identity is the Id alone: EqualsKey, GetHashCode, CompareKey and the nested KeyEqualityComparer
 * all use only it. EqualsFull, GetChangedProperties and the two copy methods walk every data
 * member. Since all members are strings, value types or a nullable date, deep and shallow copy
 * assign the same values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using QUAVABEX.DataModel;
using System.ComponentModel.DataAnnotations;

namespace JALRINIX.Common.Model.Poco
{
	/// <summary>
	/// Poco für Tabelle JALRINIX.HmSachbearbeiter
	/// </summary>
	[DataContract]
	public class UserPoco : BasePoco
	{
		/// <summary>
		/// Sets the name and login strings to empty and Aktiv to true, while PasswordHashed, Salt
		/// and LastLoginHDVersion stay null. These defaults are what GetChangedProperties compares
		/// against when no old object is passed.
		/// </summary>
		public UserPoco()
		{
			Vorname = "";
			Nachname = "";
			Titel = "";
			Aktiv = true;
			LoginName = "";
		}

		#region properties

		/// <summary>
		/// [Key] from DataAnnotations marks Id as the key; Id is also the only field used for key
		/// equality and hashing.
		/// </summary>
		[DataMember]
		[Key]
		public virtual Int32 Id { get; set; }
		[DataMember]
		public virtual String LoginName { get; set; }
		[DataMember]
		public virtual String PasswordHashed { get; set; }
		[DataMember]
		public virtual String Vorname { get; set; }
		[DataMember]
		public virtual String Nachname { get; set; }
		[DataMember]
		public virtual String Titel { get; set; }
		[DataMember]
		public virtual Boolean Aktiv { get; set; }
		[DataMember]
		public virtual String Salt { get; set; }
		[DataMember]
		public virtual Boolean IstSuperuser { get; set; }
		[DataMember]
		public virtual Boolean Rechnungskontrolle { get; set; }
		[DataMember]
		public virtual Boolean Rueckstaende { get; set; }
		[DataMember]
		public virtual Boolean Rueckrufe { get; set; }
		[DataMember]
		public virtual Boolean Aktionen { get; set; }
		[DataMember]
		public virtual string LastLoginHDVersion { get; set; }
		/// <summary>
		/// Null means no recorded login; the change and equality methods compare it with lifted
		/// equality, so null against a value differs.
		/// </summary>
		[DataMember]
		public virtual DateTime? LastLoginTimestamp { get; set; }

		#endregion

		#region Accessrights

		/// <summary>
		/// True, wenn der User Zugriff auf die Rechnungskontrolle hat
		/// </summary>
		public bool HasAccessRechnungskontrolle
		{
			// Example: IstSuperuser false and Rechnungskontrolle true gives true, unless the
			// instance is key-only, which overrides both flags.
			get { return !base.IsKeyOnly && (this.IstSuperuser || this.Rechnungskontrolle); }
		}
		/// <summary>
		/// True, wenn der User Zugriff auf das Archiv hat
		/// </summary>
		public bool HasAccessArchive
		{
			// Granted by the same two flags and key-only check as HasAccessRechnungskontrolle, so
			// the two properties always agree.
			get { return !base.IsKeyOnly && (this.IstSuperuser || this.Rechnungskontrolle); }
		}

		/// <summary>
		/// True, wenn der User Zugriff auf die Rückstände hat
		/// </summary>
		public bool HasAccessRueckstaende
		{
			get { return !base.IsKeyOnly && (this.IstSuperuser || this.Rueckstaende); }
		}

		/// <summary>
		/// True, wenn der User Zugriff auf die Rückrufe hat
		/// </summary>
		public bool HasAccessRueckrufe 
		{
			get { return !base.IsKeyOnly && (this.IstSuperuser || this.Rueckrufe); }
		}

		/// <summary>
		/// True, wenn der User Zugriff auf die Aktionen (Meilensteine) hat
		/// </summary>
		public bool HasAccessAktionen 
		{
			get { return !base.IsKeyOnly && (this.IstSuperuser || this.Aktionen); }
		}


	#endregion

	#region overrides

		/// <summary>
		/// Shared comparer instance for collections that should treat users with equal Id as one
		/// entry.
		/// </summary>
		public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

		public class KeyEqualityComparer : IEqualityComparer<UserPoco>
		{
			public bool Equals(UserPoco obj1, UserPoco obj2)
			{
				// ReferenceEquals treats two nulls as equal before the one-null check, so
				// EqualsKey is only reached with two non-null users.
				if (ReferenceEquals(obj1, obj2))
					return true;
				if (obj1 == null || obj2 == null)
					return false;

				return obj1.EqualsKey(obj2);
			}

			public int GetHashCode(UserPoco obj)
			{
				// Delegates to the Id-based GetHashCode override, which keeps hashing consistent
				// with EqualsKey; passing null raises NullReferenceException.
				return obj.GetHashCode();
			}
		}

        /// <summary>
        /// Zwei Objekte sind gleich, wenn der Schlüssel gleich ist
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
			// The cast cannot fail after the exact-type check. Only Id is compared, so users that
			// differ in any other field are still key-equal.
			return ((UserPoco)obj).Id == this.Id;
		}

		public static int CompareKey(UserPoco x, UserPoco y)
		{
			int ret = 0;
			// Both ints convert implicitly to int?, so this is an ordinary ascending order by Id:
			// Id 3 against 8 gives a negative result.
			ret = Nullable.Compare<int>(x.Id, y.Id);
			return ret;
		}

		public override int GetHashCode()
		{
			// Matches EqualsKey: equal Ids give equal hash codes.
			return Id.GetHashCode();
		}

		/// <summary>
		/// Emits one ChangedPropertyPoco per differing member, keyed by this.Id as text; an oldObj
		/// of another type throws, and null is replaced by a new UserPoco. Example: a new user with
		/// Id 12, LoginName "abc" and Aktiv true, compared against null, yields Id and LoginName
		/// records but no Aktiv record, since the constructor default is also true.
		/// </summary>
		public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
		{
			UserPoco old = oldObj as UserPoco;
			if (old == null && oldObj != null)
			{
				throw new ArgumentException("Das Argument muss vom Typ UserPoco sein.", nameof(oldObj));
			}

			List<ChangedPropertyPoco> l = new List<ChangedPropertyPoco>();

			if (old == null)
				old = new UserPoco();

			if (old.Id != this.Id)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Id",
					NewValue = this.Id,
					OldValue = old.Id,
					Key = this.Id.ToString()
				});
			}
			if (old.LoginName != this.LoginName)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "LoginName",
					NewValue = this.LoginName,
					OldValue = old.LoginName,
					Key = this.Id.ToString()
				});
			}
			// Hash and salt values go into the change records as plain strings, the same way as
			// every other string member.
			if (old.PasswordHashed != this.PasswordHashed)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "PasswordHashed",
					NewValue = this.PasswordHashed,
					OldValue = old.PasswordHashed,
					Key = this.Id.ToString()
				});
			}
			if (old.Vorname != this.Vorname)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Vorname",
					NewValue = this.Vorname,
					OldValue = old.Vorname,
					Key = this.Id.ToString()
				});
			}
			if (old.Nachname != this.Nachname)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Nachname",
					NewValue = this.Nachname,
					OldValue = old.Nachname,
					Key = this.Id.ToString()
				});
			}
			if (old.Titel != this.Titel)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Titel",
					NewValue = this.Titel,
					OldValue = old.Titel,
					Key = this.Id.ToString()
				});
			}
			if (old.Aktiv != this.Aktiv)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Aktiv",
					NewValue = this.Aktiv,
					OldValue = old.Aktiv,
					Key = this.Id.ToString()
				});
			}
			if (old.Salt != this.Salt)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Salt",
					NewValue = this.Salt,
					OldValue = old.Salt,
					Key = this.Id.ToString()
				});
			}
			if (old.IstSuperuser != this.IstSuperuser)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "IstSuperuser",
					NewValue = this.IstSuperuser,
					OldValue = old.IstSuperuser,
					Key = this.Id.ToString()
				});
			}
			if (old.Rechnungskontrolle != this.Rechnungskontrolle)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Rechnungskontrolle",
					NewValue = this.Rechnungskontrolle,
					OldValue = old.Rechnungskontrolle,
					Key = this.Id.ToString()
				});
			}
			if (old.Rueckstaende != this.Rueckstaende)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Rueckstaende",
					NewValue = this.Rueckstaende,
					OldValue = old.Rueckstaende,
					Key = this.Id.ToString()
				});
			}
			if (old.Rueckrufe != this.Rueckrufe)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Rueckrufe",
					NewValue = this.Rueckrufe,
					OldValue = old.Rueckrufe,
					Key = this.Id.ToString()
				});
			}
			if (old.Aktionen != this.Aktionen)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "Aktionen",
					NewValue = this.Aktionen,
					OldValue = old.Aktionen,
					Key = this.Id.ToString()
				});
			}
			if (old.LastLoginHDVersion != this.LastLoginHDVersion)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "LastLoginHDVersion",
					NewValue = this.LastLoginHDVersion,
					OldValue = old.LastLoginHDVersion,
					Key = this.Id.ToString()
				});
			}
			if (old.LastLoginTimestamp != this.LastLoginTimestamp)
			{
				l.Add(new ChangedPropertyPoco()
				{
					Class = "UserPoco",
					Property = "LastLoginTimestamp",
					NewValue = this.LastLoginTimestamp,
					OldValue = old.LastLoginTimestamp,
					Key = this.Id.ToString()
				});
			}

			return l;
		}

		/// <summary>
		/// Field-by-field comparison that stops at the first difference. String comparisons are
		/// ordinal and case-sensitive, so "Admin" and "admin" differ.
		/// </summary>
		public override bool EqualsFull(object obj)
		{
			UserPoco other = obj as UserPoco;
			if (other == null)
				return false;
			if (other.Id != this.Id)
				return false;
			if (other.LoginName != this.LoginName)
				return false;
			if (other.PasswordHashed != this.PasswordHashed)
				return false;
			if (other.Vorname != this.Vorname)
				return false;
			if (other.Nachname != this.Nachname)
				return false;
			if (other.Titel != this.Titel)
				return false;
			if (other.Aktiv != this.Aktiv)
				return false;
			if (other.Salt != this.Salt)
				return false;
			if (other.IstSuperuser != this.IstSuperuser)
				return false;
			if (other.Rechnungskontrolle != this.Rechnungskontrolle)
				return false;
			if (other.Rueckstaende != this.Rueckstaende)
				return false;
			if (other.Rueckrufe != this.Rueckrufe)
				return false;
			if (other.Aktionen != this.Aktionen)
				return false;
			if (other.LastLoginHDVersion != this.LastLoginHDVersion)
				return false;
			if (other.LastLoginTimestamp != this.LastLoginTimestamp)
				return false;
			return true;
		}

		public override ISelfFactory CreateInstanceInternal() => new UserPoco();

		public override void CopyIntoInternal(ICopyable destination)
		{
			// The pattern match type-checks and binds the destination in one step; anything that
			// is not a UserPoco throws ArgumentException.
			if (!(destination is UserPoco typedDestination))
			{
				throw new ArgumentException($"Argument is not of required type UserPoco but of type {destination.GetType()}.", nameof(destination));
			}

			// Base state is copied before this type's members are assigned.
			base.CopyIntoInternal(typedDestination);

			typedDestination.Id = this.Id;
			typedDestination.LoginName = this.LoginName;
			typedDestination.PasswordHashed = this.PasswordHashed;
			typedDestination.Vorname = this.Vorname;
			typedDestination.Nachname = this.Nachname;
			typedDestination.Titel = this.Titel;
			typedDestination.Aktiv = this.Aktiv;
			typedDestination.Salt = this.Salt;
			typedDestination.IstSuperuser = this.IstSuperuser;
			typedDestination.Rechnungskontrolle = this.Rechnungskontrolle;
			typedDestination.Rueckstaende = this.Rueckstaende;
			typedDestination.Rueckrufe = this.Rueckrufe;
			typedDestination.Aktionen = this.Aktionen;
			typedDestination.LastLoginHDVersion = this.LastLoginHDVersion;
			typedDestination.LastLoginTimestamp = this.LastLoginTimestamp;
		}

		/// <summary>
		/// Makes the same assignments as CopyIntoInternal: strings are immutable and the rest are
		/// value types, so sharing them cannot be told apart from copying them.
		/// </summary>
		public override void CopyDeepIntoInternal(ICopyable destination)
		{
			if (!(destination is UserPoco typedDestination))
			{
				throw new ArgumentException($"Argument is not of required type UserPoco but of type {destination.GetType()}.", nameof(destination));
			}

			base.CopyDeepIntoInternal(typedDestination);

			typedDestination.Id = this.Id;
			typedDestination.LoginName = this.LoginName;
			typedDestination.PasswordHashed = this.PasswordHashed;
			typedDestination.Vorname = this.Vorname;
			typedDestination.Nachname = this.Nachname;
			typedDestination.Titel = this.Titel;
			typedDestination.Aktiv = this.Aktiv;
			typedDestination.Salt = this.Salt;
			typedDestination.IstSuperuser = this.IstSuperuser;
			typedDestination.Rechnungskontrolle = this.Rechnungskontrolle;
			typedDestination.Rueckstaende = this.Rueckstaende;
			typedDestination.Rueckrufe = this.Rueckrufe;
			typedDestination.Aktionen = this.Aktionen;
			typedDestination.LastLoginHDVersion = this.LastLoginHDVersion;
			typedDestination.LastLoginTimestamp = this.LastLoginTimestamp;
		}

		#endregion
	}
}
