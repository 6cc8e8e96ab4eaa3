/*
 * Configuration entity with an Id identity, scalar settings, a list of RekoLieferantConfigNamePoco
 * entries and a nested FibuParameterPoco, plus the BasePoco hooks for key equality, change
 * tracking and copying. The key members (EqualsKey, GetHashCode, CompareKey, KeyEqualityComparer)
 * look only at Id. EqualsFull and GetChangedProperties walk every property and defer to EqualsFull
 * of each list entry and of FibuParameter. Shallow copies share the list entries and
 * FibuParameter, while deep copies rebuild them through CopyableTrait.CopyDeep. GHKennungen is
 * kept as one semicolon-separated string, and static helpers split it into a trimmed upper-case
 * array or join a sequence back into that form.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using QUAVABEX.DataModel;

#nullable enable

namespace JALRINIX.Common.Model.Poco
{

    [DataContract]
    public class RekoLieferantConfigPoco : BasePoco
    {

        /// <summary>
        /// Shared comparer instance for LINQ calls or collections that take an IEqualityComparer of
        /// this type.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Key-only comparer by Id for hash sets, Distinct or dictionaries. Its hash comes from the
        /// Id-based override, which keeps it consistent with EqualsKey.
        /// </summary>
        public class KeyEqualityComparer: IEqualityComparer<RekoLieferantConfigPoco>
        {

            public bool Equals(RekoLieferantConfigPoco? obj1, RekoLieferantConfigPoco? obj2)
            {
                if (obj1 == obj2) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(RekoLieferantConfigPoco obj)
            {
                return obj.GetHashCode();
            }

        }

        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual string Name { get; set; }

        [DataMember]
        public virtual RechnungsKontrolleTyp RekoTyp { get; set; }

        [DataMember]
        public virtual string? GHKennungen { get; set; }

        [DataMember]
        public virtual List<RekoLieferantConfigNamePoco>? Names { get; set; }

        [DataMember]
        public virtual string? ForderungMailAdresse { get; set; }

        [DataMember]
        public virtual bool OffeneLieferungen { get; set; }

        [DataMember]
        public virtual FibuParameterPoco? FibuParameter { get; set; }

        [DataMember]
        public virtual bool LieferscheinIstRechnungErlaubt { get; set; }

        [DataMember]
        public virtual bool LieferscheinIstRechnungStd { get; set; }

        [DataMember]
        public virtual bool WeWertKonditioniert { get; set; }

        [DataMember]
        public virtual bool WebserviceActive { get; set; }

        [DataMember]
        public virtual DateTime? WebserviceStartDatum { get; set; }

        [DataMember]
        public virtual string? WebserviceURL { get; set; }

        [DataMember]
        public virtual string? WebserviceUser { get; set; }

        [DataMember]
        public virtual string? WebservicePassword { get; set; }

        [DataMember]
        public virtual string? WebserviceCustomerId { get; set; }

        [DataMember]
        public virtual DateTime? WebserviceLastFetchDatum { get; set; }

        /// <summary>
        /// Requires an exact runtime type match and an equal Id; all other properties are ignored.
        /// </summary>
        public override bool EqualsKey(object? obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj == null || this.GetType() != obj.GetType()) return false;
            return ((RekoLieferantConfigPoco)obj).Id == this.Id;
        }

        /// <summary>
        /// Ascending order by Id for use as a Comparison delegate. For example, Id 10 against Id 2
        /// gives a positive result, so 2 sorts first.
        /// </summary>
        public static int CompareKey(RekoLieferantConfigPoco x, RekoLieferantConfigPoco y)
        {
            var r = 0;
            r = Nullable.Compare<int>(x.Id, y.Id);
            return r;
        }

        /// <summary>
        /// Hashes only Id, matching EqualsKey; changing Id while the object sits in a hash-based
        /// collection leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds the list of differing properties, each keyed by this Id as a string. A null
        /// oldObj becomes a default instance, so a brand-new object reports every property that is
        /// not at its default value.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco? oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var oldInstance = oldObj as RekoLieferantConfigPoco;
            // A value of the wrong type throws, while null is accepted and means there is no
            // previous state.
            if (oldInstance == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ RekoLieferantConfigPoco sein.", nameof(oldObj));

            var propList = new List<ChangedPropertyPoco>();
            if (oldInstance == null) oldInstance = new RekoLieferantConfigPoco();
            if (oldInstance.Id != this.Id) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "Id", NewValue = this.Id, OldValue = oldInstance.Id, Key = this.Id.ToString() }); }
            if (oldInstance.Name != this.Name) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "Name", NewValue = this.Name, OldValue = oldInstance.Name, Key = this.Id.ToString() }); }
            if (oldInstance.RekoTyp != this.RekoTyp) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "RekoTyp", NewValue = this.RekoTyp, OldValue = oldInstance.RekoTyp, Key = this.Id.ToString() }); }
            if (oldInstance.GHKennungen != this.GHKennungen) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "GHKennungen", NewValue = this.GHKennungen, OldValue = oldInstance.GHKennungen, Key = this.Id.ToString() }); }
            // Names is checked in two stages. First the counts are compared with null counted as
            // zero, so null against an empty list counts as unchanged. Only when the counts match
            // and the old list is non-null is each entry compared with the one at the same index
            // through EqualsFull. Order matters: [A,B] against [B,A] is reported. A change always
            // records the whole old and new lists, and this.Names is dereferenced only when both
            // counts are above zero.
            if ((oldInstance.Names?.Count ?? 0) != (this.Names?.Count ?? 0)) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "Names", NewValue = this.Names, OldValue = oldInstance.Names, Key = this.Id.ToString() }); }
            else if (oldInstance.Names != null && oldInstance.Names.Where((w1, index) => !w1.EqualsFull(this.Names![index])).Any()) propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "Names", NewValue = this.Names, OldValue = oldInstance.Names, Key = this.Id.ToString() });
            if (oldInstance.ForderungMailAdresse != this.ForderungMailAdresse) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "ForderungMailAdresse", NewValue = this.ForderungMailAdresse, OldValue = oldInstance.ForderungMailAdresse, Key = this.Id.ToString() }); }
            if (oldInstance.OffeneLieferungen != this.OffeneLieferungen) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "OffeneLieferungen", NewValue = this.OffeneLieferungen, OldValue = oldInstance.OffeneLieferungen, Key = this.Id.ToString() }); }
            // If the old parameter is non-null, its EqualsFull decides; otherwise a reference
            // check holds only if the new parameter is also null.
            if (!(oldInstance.FibuParameter?.EqualsFull(this.FibuParameter) ?? oldInstance.FibuParameter == this.FibuParameter)) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "FibuParameter", NewValue = this.FibuParameter, OldValue = oldInstance.FibuParameter, Key = this.Id.ToString() }); }
            if (oldInstance.LieferscheinIstRechnungErlaubt != this.LieferscheinIstRechnungErlaubt) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "LieferscheinIstRechnungErlaubt", NewValue = this.LieferscheinIstRechnungErlaubt, OldValue = oldInstance.LieferscheinIstRechnungErlaubt, Key = this.Id.ToString() }); }
            if (oldInstance.LieferscheinIstRechnungStd != this.LieferscheinIstRechnungStd) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "LieferscheinIstRechnungStd", NewValue = this.LieferscheinIstRechnungStd, OldValue = oldInstance.LieferscheinIstRechnungStd, Key = this.Id.ToString() }); }
            if (oldInstance.WeWertKonditioniert != this.WeWertKonditioniert) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WeWertKonditioniert", NewValue = this.WeWertKonditioniert, OldValue = oldInstance.WeWertKonditioniert, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceActive != this.WebserviceActive) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceActive", NewValue = this.WebserviceActive, OldValue = oldInstance.WebserviceActive, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceStartDatum != this.WebserviceStartDatum) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceStartDatum", NewValue = this.WebserviceStartDatum, OldValue = oldInstance.WebserviceStartDatum, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceURL != this.WebserviceURL) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceURL", NewValue = this.WebserviceURL, OldValue = oldInstance.WebserviceURL, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceUser != this.WebserviceUser) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceUser", NewValue = this.WebserviceUser, OldValue = oldInstance.WebserviceUser, Key = this.Id.ToString() }); }
            if (oldInstance.WebservicePassword != this.WebservicePassword) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebservicePassword", NewValue = this.WebservicePassword, OldValue = oldInstance.WebservicePassword, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceCustomerId != this.WebserviceCustomerId) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceCustomerId", NewValue = this.WebserviceCustomerId, OldValue = oldInstance.WebserviceCustomerId, Key = this.Id.ToString() }); }
            if (oldInstance.WebserviceLastFetchDatum != this.WebserviceLastFetchDatum) { propList.Add(new ChangedPropertyPoco { Class = "RekoLieferantConfigPoco", Property = "WebserviceLastFetchDatum", NewValue = this.WebserviceLastFetchDatum, OldValue = oldInstance.WebserviceLastFetchDatum, Key = this.Id.ToString() }); }
            return propList;
        }

        /// <summary>
        /// Compares every property and returns false for null, for another type, or at the first
        /// difference found.
        /// </summary>
        public override bool EqualsFull(object? obj)
        {
            var changedObj = obj as RekoLieferantConfigPoco;
            if (changedObj == null) return false;
            if (changedObj.Id != this.Id) return false;
            if (changedObj.Name != this.Name) return false;
            if (changedObj.RekoTyp != this.RekoTyp) return false;
            if (changedObj.GHKennungen != this.GHKennungen) return false;
            // Compares the nullable counts, so null against an empty list (null versus 0) counts
            // as a difference here, unlike in GetChangedProperties. Past this point both lists are
            // null or have equal length.
            if (changedObj.Names?.Count != this.Names?.Count) return false;
            // Entries are compared pairwise by index. Reaching this line with a non-null
            // changedObj.Names means the counts matched, so this.Names is non-null too.
            if (changedObj.Names != null && changedObj.Names.Where((w1, index) => !w1.EqualsFull(this.Names![index])).Any()) return false;
            if (changedObj.ForderungMailAdresse != this.ForderungMailAdresse) return false;
            if (changedObj.OffeneLieferungen != this.OffeneLieferungen) return false;
            if (!(changedObj.FibuParameter?.EqualsFull(this.FibuParameter) ?? changedObj.FibuParameter == this.FibuParameter)) return false;
            if (changedObj.LieferscheinIstRechnungErlaubt != this.LieferscheinIstRechnungErlaubt) return false;
            if (changedObj.LieferscheinIstRechnungStd != this.LieferscheinIstRechnungStd) return false;
            if (changedObj.WeWertKonditioniert != this.WeWertKonditioniert) return false;
            if (changedObj.WebserviceActive != this.WebserviceActive) return false;
            if (changedObj.WebserviceStartDatum != this.WebserviceStartDatum) return false;
            if (changedObj.WebserviceURL != this.WebserviceURL) return false;
            if (changedObj.WebserviceUser != this.WebserviceUser) return false;
            if (changedObj.WebservicePassword != this.WebservicePassword) return false;
            if (changedObj.WebserviceCustomerId != this.WebserviceCustomerId) return false;
            if (changedObj.WebserviceLastFetchDatum != this.WebserviceLastFetchDatum) return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new RekoLieferantConfigPoco();
        }

        /// <summary>
        /// Shallow copy after the base state. Names gets a new list holding the same entry objects,
        /// so adding or removing entries on the copy leaves the source list alone, but editing an
        /// entry affects both; FibuParameter is shared.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var obj = destination as RekoLieferantConfigPoco;
            if (obj == null) throw new ArgumentException($"Argument is not of required type RekoLieferantConfigPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyIntoInternal(obj);
            obj.Id = this.Id;
            obj.Name = this.Name;
            obj.RekoTyp = this.RekoTyp;
            obj.GHKennungen = this.GHKennungen;
            obj.Names = this.Names?.ToList();
            obj.ForderungMailAdresse = this.ForderungMailAdresse;
            obj.OffeneLieferungen = this.OffeneLieferungen;
            obj.FibuParameter = this.FibuParameter;
            obj.LieferscheinIstRechnungErlaubt = this.LieferscheinIstRechnungErlaubt;
            obj.LieferscheinIstRechnungStd = this.LieferscheinIstRechnungStd;
            obj.WeWertKonditioniert = this.WeWertKonditioniert;
            obj.WebserviceActive = this.WebserviceActive;
            obj.WebserviceStartDatum = this.WebserviceStartDatum;
            obj.WebserviceURL = this.WebserviceURL;
            obj.WebserviceUser = this.WebserviceUser;
            obj.WebservicePassword = this.WebservicePassword;
            obj.WebserviceCustomerId = this.WebserviceCustomerId;
            obj.WebserviceLastFetchDatum = this.WebserviceLastFetchDatum;
        }

        /// <summary>
        /// Deep copy: every Names entry and FibuParameter are cloned through
        /// CopyableTrait.CopyDeep, so the copy shares no nested poco objects with the source. A
        /// null list or null parameter stays null.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var obj = destination as RekoLieferantConfigPoco;
            if (obj == null) throw new ArgumentException($"Argument is not of required type RekoLieferantConfigPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(obj);
            obj.Id = this.Id;
            obj.Name = this.Name;
            obj.RekoTyp = this.RekoTyp;
            obj.GHKennungen = this.GHKennungen;
            obj.Names = this.Names?.Select(n => CopyableTrait.CopyDeep(n)).ToList();
            obj.ForderungMailAdresse = this.ForderungMailAdresse;
            obj.OffeneLieferungen = this.OffeneLieferungen;
            obj.FibuParameter = this.FibuParameter != null? CopyableTrait.CopyDeep(this.FibuParameter) : null;
            obj.LieferscheinIstRechnungErlaubt = this.LieferscheinIstRechnungErlaubt;
            obj.LieferscheinIstRechnungStd = this.LieferscheinIstRechnungStd;
            obj.WeWertKonditioniert = this.WeWertKonditioniert;
            obj.WebserviceActive = this.WebserviceActive;
            obj.WebserviceStartDatum = this.WebserviceStartDatum;
            obj.WebserviceURL = this.WebserviceURL;
            obj.WebserviceUser = this.WebserviceUser;
            obj.WebservicePassword = this.WebservicePassword;
            obj.WebserviceCustomerId = this.WebserviceCustomerId;
            obj.WebserviceLastFetchDatum = this.WebserviceLastFetchDatum;
        }

        /// <summary>
        /// Starting values for a new configuration: RekoTyp Manual, delivery-note-as-invoice
        /// allowed but not the default, WeWertKonditioniert on, OffeneLieferungen off, and an empty
        /// Names list so callers can add entries without a null check. Id and Name keep their type
        /// defaults.
        /// </summary>
        public static RekoLieferantConfigPoco CreateDefault()
        {
            return new RekoLieferantConfigPoco
            {
                RekoTyp = RechnungsKontrolleTyp.Manual,
                LieferscheinIstRechnungErlaubt = true,
                LieferscheinIstRechnungStd = false,
                WeWertKonditioniert = true,
                OffeneLieferungen = false,
                Names = new List<RekoLieferantConfigNamePoco>()
            };
        }

        public ImmutableArray<string> GetGHKennungen()
        {
            return GetGHKennungen(GHKennungen);
        }

        /// <summary>
        /// Splits on ';', drops empty or whitespace-only parts, then trims and upper-cases each
        /// part with the current culture. Null gives an empty array; for example, "ab; cd;;" gives
        /// ["AB", "CD"].
        /// </summary>
        public static ImmutableArray<string> GetGHKennungen(string? ghKennungen)
        {
            return (ghKennungen ?? string.Empty).Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim().ToUpper()).ToImmutableArray();
        }

        /// <summary>
        /// Normalizes and stores the values through CreateGHKennungen, so a later GetGHKennungen
        /// returns them trimmed and upper-cased.
        /// </summary>
        public void SetGHKennungen(IEnumerable<string>? ghKennungen)
        {
            this.GHKennungen = CreateGHKennungen(ghKennungen);
        }

        /// <summary>
        /// Joins the cleaned values with ';', the format that GetGHKennungen reads back. For
        /// example, ["ab", " cd ", ""] gives "AB;CD", and an empty sequence gives an empty string.
        /// A null sequence reaches Where and throws ArgumentNullException.
        /// </summary>
        public static string? CreateGHKennungen(IEnumerable<string>? ghKennungen)
        {
            return String.Join(";", ghKennungen!.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim().ToUpper()));
        }

    }

}
