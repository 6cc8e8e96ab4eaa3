/*
 * Holds one surcharge entry on a position: a type, a label, a net amount, and an optional approval
 * made up of a user, a time and a remark, all exchanged as data members. Equality, change tracking
 * and copying go field by field over the same eight properties. The two nested references,
 * Position and FreigegebenDurch, are compared through their own EqualsFull. A shallow copy shares
 * those two references, while a deep copy replaces them with their CopyDeep results.
 * GetChangedProperties compares against an empty instance when no old object is given, so every
 * non-default field then counts as a change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco
{
    [DataContract]
    public class TageslieferscheinPositionZuschlagPoco : BasePoco
    {
        #region Properties

        [DataMember]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual AlphascheinPoco Position { get; set; }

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

        #endregion

        #region Overrides

        /// <summary>
        /// Checks the type first and then delegates to EqualsFull, so two instances are key-equal
        /// only when all eight properties match, not just Id.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (this == obj)
                return true;
            // GetType is compared exactly rather than with an is-check, so an instance of a
            // derived type never key-equals an instance of this type.
            if (obj == null || GetType() != obj.GetType())
                return false;
            TageslieferscheinPositionZuschlagPoco other = obj as TageslieferscheinPositionZuschlagPoco;
            return this.EqualsFull(other);
        }

        /// <summary>
        /// Returns one record per property whose value differs from oldObj; an old object of
        /// another type throws ArgumentException. A null old object is replaced by a fresh
        /// instance, so Id 7 against null yields an Id record from 0 to 7. Every record carries the
        /// literal "?" as Key.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            TageslieferscheinPositionZuschlagPoco old = oldObj as TageslieferscheinPositionZuschlagPoco;
            if (old == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ TageslieferscheinPositionZuschlagPoco sein.", nameof(oldObj));
            }

            List<ChangedPropertyPoco> l = new List<ChangedPropertyPoco>();

            if (old == null)
                old = new TageslieferscheinPositionZuschlagPoco();

            if (old.Id != this.Id)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.Id),
                    NewValue = this.Id,
                    OldValue = old.Id,
                    Key = "?"
                });
            }
            // The ! lifts over bool?, so when old.Position is null the left side is null and ??
            // falls back to reference inequality: null against null is unchanged, null against an
            // object is a change, and two objects are judged by EqualsFull.
            if (!old.Position?.EqualsFull(this.Position) ?? old.Position != this.Position)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.Position),
                    NewValue = this.Position,
                    OldValue = old.Position,
                    Key = "?"
                });
            }
            if (old.TypZuschlag != this.TypZuschlag)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.TypZuschlag),
                    NewValue = this.TypZuschlag,
                    OldValue = old.TypZuschlag,
                    Key = "?"
                });
            }

            if (old.Bezeichnung != this.Bezeichnung)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.Bezeichnung),
                    NewValue = this.Bezeichnung,
                    OldValue = old.Bezeichnung,
                    Key = "?"
                });
            }
            // Decimal equality ignores scale, so 1.0 and 1.00 count as unchanged.
            if (old.NettoWert != this.NettoWert)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.NettoWert),
                    NewValue = this.NettoWert,
                    OldValue = old.NettoWert,
                    Key = "?"
                });
            }

            // Uses the same null-aware pattern as Position: a user on only one side is a change,
            // and two users are compared with UserPoco.EqualsFull over all of their fields.
            if (!old.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? old.FreigegebenDurch != this.FreigegebenDurch)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.FreigegebenDurch),
                    NewValue = this.FreigegebenDurch,
                    OldValue = old.FreigegebenDurch,
                    Key = "?"
                });
            }
            // Lifted comparison on DateTime?: null against a value differs, and two values compare
            // by ticks.
            if (old.FreigegebenAm != this.FreigegebenAm)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.FreigegebenAm),
                    NewValue = this.FreigegebenAm,
                    OldValue = old.FreigegebenAm,
                    Key = "?"
                });
            }
            if (old.FreigabeBemerkung != this.FreigabeBemerkung)
            {
                l.Add(new ChangedPropertyPoco()
                {
                    Class = nameof(TageslieferscheinPositionZuschlagPoco),
                    Property = nameof(TageslieferscheinPositionZuschlagPoco.FreigabeBemerkung),
                    NewValue = this.FreigabeBemerkung,
                    OldValue = old.FreigabeBemerkung,
                    Key = "?"
                });
            }

            return l;
        }

        /// <summary>
        /// Returns false for null or anything that cannot be cast to this type. Otherwise it checks
        /// each property in turn and stops at the first difference, with the nested objects handled
        /// by the same null-aware pattern as in GetChangedProperties.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var other = obj as TageslieferscheinPositionZuschlagPoco;
            if (other == null)
                return false;
            if (other.Id != this.Id)
                return false;
            if (!other.Position?.EqualsFull(this.Position) ?? other.Position != this.Position)
                return false;
            if (other.TypZuschlag != this.TypZuschlag)
                return false;
            if (other.Bezeichnung != this.Bezeichnung)
                return false;
            if (other.NettoWert != this.NettoWert)
                return false;
            if (!other.FreigegebenDurch?.EqualsFull(this.FreigegebenDurch) ?? other.FreigegebenDurch != this.FreigegebenDurch)
                return false;
            if (other.FreigegebenAm != this.FreigegebenAm)
                return false;
            if (other.FreigabeBemerkung != this.FreigabeBemerkung)
                return false;
            return true;
        }

        /// <summary>
        /// Supplies a new empty instance of this type through the ISelfFactory contract.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal() => new TageslieferscheinPositionZuschlagPoco();

        /// <summary>
        /// Shallow copy: the base part is copied first, then each property is assigned, so Position
        /// and FreigegebenDurch end up shared between source and destination. A destination of
        /// another type throws ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var typedDestination = destination as TageslieferscheinPositionZuschlagPoco;
            if (typedDestination == null)
                throw new ArgumentException($"Argument is not of required type TageslieferscheinPositionZuschlagPoco but of type {destination.GetType()}.", nameof(destination));

            base.CopyIntoInternal(typedDestination);

            typedDestination.Id = this.Id;
            typedDestination.Position = this.Position;
            typedDestination.TypZuschlag = this.TypZuschlag;
            typedDestination.Bezeichnung = this.Bezeichnung;
            typedDestination.NettoWert = this.NettoWert;
            typedDestination.FreigegebenDurch = this.FreigegebenDurch;
            typedDestination.FreigegebenAm = this.FreigegebenAm;
            typedDestination.FreigabeBemerkung = this.FreigabeBemerkung;
        }

        /// <summary>
        /// Differs from CopyIntoInternal only in the two reference properties, which receive their
        /// CopyDeep results, with null staying null. The strings, the enum and the value types are
        /// assigned directly.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var typedDestination = destination as TageslieferscheinPositionZuschlagPoco;
            if (typedDestination == null)
                throw new ArgumentException($"Argument is not of required type TageslieferscheinPositionZuschlagPoco but of type {destination.GetType()}.", nameof(destination));

            base.CopyDeepIntoInternal(typedDestination);

            typedDestination.Id = this.Id;
            typedDestination.Position = this.Position?.CopyDeep();
            typedDestination.TypZuschlag = this.TypZuschlag;
            typedDestination.Bezeichnung = this.Bezeichnung;
            typedDestination.NettoWert = this.NettoWert;
            typedDestination.FreigegebenDurch = this.FreigegebenDurch?.CopyDeep();
            typedDestination.FreigegebenAm = this.FreigegebenAm;
            typedDestination.FreigabeBemerkung = this.FreigabeBemerkung;
        }

        /// <summary>
        /// Constant true for every instance; it has no DataMember attribute, so it is not
        /// serialized, and none of the comparison or copy methods read it.
        /// </summary>
        public bool IstZuschlag
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
