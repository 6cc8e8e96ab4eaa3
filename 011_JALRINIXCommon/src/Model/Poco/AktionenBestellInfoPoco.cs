/*
 * Holds one order record tied to a session: type, flag, transaction number and position,
 * timestamp, identifiers, supplier name, article number, quantity and value. Identity is Id alone,
 * shared by EqualsKey, GetHashCode, CompareKey and KeyEqComparer. EqualsFull and
 * GetChangedProperties compare every data-member property in declaration order, recursing into the
 * linked session. Shallow and deep copy overrides fill an instance that CreateInstanceInternal
 * creates, and differ only in how the session link is carried over.
 */
using QUAVABEX.DataModel;
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Every property here carries DataMember, so all of them are serialized and all take part in
    /// comparison and copying.
    /// </summary>
    [DataContract]
    public class AktionenBestellInfoPoco : BasePoco
    {
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual AktionenSessionPoco ZuAktionenSession { get; set; }

        /// <summary>
        /// Typ is an enum, so it is compared by its underlying value in equality and change
        /// tracking.
        /// </summary>
        [DataMember]
        public virtual AktionenBestellInfoTyp Typ { get; set; }

        [DataMember]
        public virtual bool Unguenstig { get; set; }

        [DataMember]
        public virtual string Vorgangsnummer { get; set; }

        [DataMember]
        public virtual int VorgangsPosNr { get; set; }

        /// <summary>
        /// DateTime comparison with != looks only at ticks. Two timestamps at the same instant but
        /// with different Kind count as equal.
        /// </summary>
        [DataMember]
        public virtual DateTime BestellZeitpunkt { get; set; }

        [DataMember]
        public virtual string IDF { get; set; }

        [DataMember]
        public virtual string GHKennung { get; set; }

        [DataMember]
        public virtual string LieferantName { get; set; }

        [DataMember]
        public virtual int PZN { get; set; }

        [DataMember]
        public virtual int Menge { get; set; }

        [DataMember]
        public virtual decimal Wert { get; set; }

        /// <summary>
        /// Requires the exact runtime type and then an equal Id. A derived instance with the same
        /// Id is not key-equal.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj) return true;

            if ((obj == null) || (this.GetType() != obj.GetType())) return false;

            return ((AktionenBestellInfoPoco)obj).Id == this.Id;
        }

        /// <summary>
        /// Sorts ascending by Id. For example, Ids 9 and 2 give a positive value, placing 2 first.
        /// </summary>
        public static int CompareKey(AktionenBestellInfoPoco x, AktionenBestellInfoPoco y)
        {
            var compareValue = 0;

            compareValue = Comparer<int>
                .Default
                .Compare(x.Id, y.Id);
            return compareValue;
        }

        /// <summary>
        /// Hashing on Id matches EqualsKey. It does not reflect the other fields that EqualsFull
        /// checks.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Builds one entry per differing property, with Key set to this record's Id as text. A
        /// null oldObj is compared against a default instance, so for a new record each property
        /// with a non-default value is reported, e.g. Menge 0→5.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var obj = oldObj as AktionenBestellInfoPoco;
            if (obj == null && oldObj != null) throw new ArgumentException("Das Argument muss vom Typ AktionenBestellInfoPoco sein.", nameof(oldObj));
            List<ChangedPropertyPoco> changedProps = new List<ChangedPropertyPoco>();
            if (obj == null) obj = new AktionenBestellInfoPoco();
            if (obj.Id != this.Id) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Id), NewValue = this.Id, OldValue = obj.Id, Key = Id.ToString() });
            // When the old session is null, only reference equality applies, so a null session on
            // both sides is unchanged.
            if (!(obj.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? obj.ZuAktionenSession == this.ZuAktionenSession)) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(ZuAktionenSession), NewValue = this.ZuAktionenSession, OldValue = obj.ZuAktionenSession, Key = Id.ToString() });
            if (obj.Typ != this.Typ) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Typ), NewValue = this.Typ, OldValue = obj.Typ, Key = Id.ToString() });
            if (obj.Unguenstig != this.Unguenstig) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Unguenstig), NewValue = this.Unguenstig, OldValue = obj.Unguenstig, Key = Id.ToString() });
            // String != compares content ordinally. Null and an empty string count as different,
            // and so do values differing only in letter case.
            if (obj.Vorgangsnummer != this.Vorgangsnummer) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Vorgangsnummer), NewValue = this.Vorgangsnummer, OldValue = obj.Vorgangsnummer, Key = Id.ToString() });
            if (obj.VorgangsPosNr != this.VorgangsPosNr) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(VorgangsPosNr), NewValue = this.VorgangsPosNr, OldValue = obj.VorgangsPosNr, Key = Id.ToString() });
            // Against a default old object, any real timestamp is reported, since the default is
            // DateTime.MinValue.
            if (obj.BestellZeitpunkt != this.BestellZeitpunkt) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(BestellZeitpunkt), NewValue = this.BestellZeitpunkt, OldValue = obj.BestellZeitpunkt, Key = Id.ToString() });
            if (obj.IDF != this.IDF) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(IDF), NewValue = this.IDF, OldValue = obj.IDF, Key = Id.ToString() });
            if (obj.GHKennung != this.GHKennung) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(GHKennung), NewValue = this.GHKennung, OldValue = obj.GHKennung, Key = Id.ToString() });
            if (obj.LieferantName != this.LieferantName) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(LieferantName), NewValue = this.LieferantName, OldValue = obj.LieferantName, Key = Id.ToString() });
            if (obj.PZN != this.PZN) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(PZN), NewValue = this.PZN, OldValue = obj.PZN, Key = Id.ToString() });
            if (obj.Menge != this.Menge) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Menge), NewValue = this.Menge, OldValue = obj.Menge, Key = Id.ToString() });
            // Decimal comparison ignores trailing zeros, so 2.50m versus 2.5m is no change.
            if (obj.Wert != this.Wert) changedProps.Add(new ChangedPropertyPoco { Class = nameof(AktionenBestellInfoPoco), Property = nameof(Wert), NewValue = this.Wert, OldValue = obj.Wert, Key = Id.ToString() });
            return changedProps;
        }

        /// <summary>
        /// Returns false at the first differing property, or when obj is null or not assignable to
        /// this type.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var ent = obj as AktionenBestellInfoPoco;
            if (ent == null) return false;
            if (ent.Id != this.Id) return false;
            if (!(ent.ZuAktionenSession?.EqualsFull(this.ZuAktionenSession) ?? ent.ZuAktionenSession == this.ZuAktionenSession)) return false;
            if (ent.Typ != this.Typ) return false;
            if (ent.Unguenstig != this.Unguenstig) return false;
            if (ent.Vorgangsnummer != this.Vorgangsnummer) return false;
            if (ent.VorgangsPosNr != this.VorgangsPosNr) return false;
            if (ent.BestellZeitpunkt != this.BestellZeitpunkt) return false;
            if (ent.IDF != this.IDF) return false;
            if (ent.GHKennung != this.GHKennung) return false;
            if (ent.LieferantName != this.LieferantName) return false;
            if (ent.PZN != this.PZN) return false;
            if (ent.Menge != this.Menge) return false;
            if (ent.Wert != this.Wert) return false;
            return true;
        }

        public override ISelfFactory CreateInstanceInternal()
        {
            return new AktionenBestellInfoPoco();
        }

        /// <summary>
        /// Shallow copy: the base part first, then each property. The session object ends up shared
        /// between source and destination.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var dst = destination as AktionenBestellInfoPoco;
            if (dst == null) throw new ArgumentException($"Argument is not of required type AktionenBestellInfoPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyIntoInternal(dst);
            dst.Id = this.Id;
            dst.ZuAktionenSession = this.ZuAktionenSession;
            dst.Typ = this.Typ;
            dst.Unguenstig = this.Unguenstig;
            dst.Vorgangsnummer = this.Vorgangsnummer;
            dst.VorgangsPosNr = this.VorgangsPosNr;
            dst.BestellZeitpunkt = this.BestellZeitpunkt;
            dst.IDF = this.IDF;
            dst.GHKennung = this.GHKennung;
            dst.LieferantName = this.LieferantName;
            dst.PZN = this.PZN;
            dst.Menge = this.Menge;
            dst.Wert = this.Wert;
        }

        /// <summary>
        /// Deep copy: the session link is replaced by its CopyDeep result and null stays null.
        /// Strings and the DateTime are assigned directly.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dst = destination as AktionenBestellInfoPoco;
            if (dst == null) throw new ArgumentException($"Argument is not of required type AktionenBestellInfoPoco but of type {destination.GetType()}.", nameof(destination));
            base.CopyDeepIntoInternal(dst);
            dst.Id = this.Id;
            dst.ZuAktionenSession = this.ZuAktionenSession?.CopyDeep();
            dst.Typ = this.Typ;
            dst.Unguenstig = this.Unguenstig;
            dst.Vorgangsnummer = this.Vorgangsnummer;
            dst.VorgangsPosNr = this.VorgangsPosNr;
            dst.BestellZeitpunkt = this.BestellZeitpunkt;
            dst.IDF = this.IDF;
            dst.GHKennung = this.GHKennung;
            dst.LieferantName = this.LieferantName;
            dst.PZN = this.PZN;
            dst.Menge = this.Menge;
            dst.Wert = this.Wert;
        }

        /// <summary>
        /// A shared comparer that lets collections treat records with the same Id as the same item.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public class KeyEqualityComparer : IEqualityComparer<AktionenBestellInfoPoco>
        {
            /// <summary>
            /// Same reference or two nulls gives true, and a single null gives false. Otherwise
            /// EqualsKey decides, including its exact-type check.
            /// </summary>
            public bool Equals(AktionenBestellInfoPoco obj1, AktionenBestellInfoPoco obj2)
            {
                if (obj1 == obj2) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Delegates to the Id-based GetHashCode so that hashing agrees with Equals.
            /// </summary>
            public int GetHashCode(AktionenBestellInfoPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
