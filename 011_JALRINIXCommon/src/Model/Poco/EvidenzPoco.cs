/*
 * Holds one record of kind EvidenzArt, with its dates, quantity, amount, users and links to other
 * POCOs, serialized through the DataContract attributes. Identity rests on Id alone: EqualsKey,
 * CompareKey, GetHashCode and the nested KeyEqualityComparer look at nothing else. EqualsFull and
 * GetChangedProperties instead walk every property declared here in the same order, and for linked
 * POCOs they call that object's own EqualsFull. CopyIntoInternal shares linked objects by
 * reference, while CopyDeepIntoInternal replaces each with its CopyDeep result. Forderung and
 * IsZeroEvidenz are computed from the stored values and carry no DataMember, so they are not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
    [DataContract]
    public class EvidenzPoco : BasePoco {

        #region Properties

        /// <summary>
        /// Id is the [Key] and the only value used by EqualsKey, CompareKey, GetHashCode and
        /// KeyEqComparer, so changing it changes the object's identity in hashed collections; a new
        /// instance starts with 0.
        /// </summary>
        [DataMember]
        [Key]
        public virtual Int32 Id { get; set; }

        [DataMember]
        public virtual DateTime Datum { get; set; }

        /// <summary>
        /// Nullable, so EqualsFull and GetChangedProperties use lifted comparison: null equals
        /// null, and null against any date counts as a difference.
        /// </summary>
        [DataMember]
        public virtual DateTime? Termin { get; set; }

        [DataMember]
        public virtual EvidenzArt Art { get; set; }

        /// <summary>
        /// When both Menge and Betrag are set, Forderung uses only Betrag; IsZeroEvidenz reads both
        /// with null taken as 0.
        /// </summary>
        [DataMember]
        public virtual Decimal? Menge { get; set; }

        [DataMember]
        public virtual Decimal? Betrag { get; set; }

        [DataMember]
        public virtual String Bemerkung { get; set; }

        [DataMember]
        public virtual String Reklamationsgrund { get; set; }

        [DataMember]
        public virtual UserPoco AngelegtVon { get; set; }

        [DataMember()]
        public virtual UserPoco ErledigtVon { get; set; }

        [DataMember()]
        public virtual AlphascheinPositionPoco ErledigtDurch { get; set; }

        /// <summary>
        /// ErledigtDurchEvidenz and ZuEvidenz point to the same type, so EqualsFull and
        /// GetChangedProperties recurse into this class's EqualsFull and compare the whole linked
        /// chain.
        /// </summary>
        [DataMember()]
        public virtual EvidenzPoco ErledigtDurchEvidenz { get; set; }

        [DataMember]
        public virtual DateTime? ErledigtAm { get; set; }

        [DataMember]
        public virtual AlphascheinPositionPoco ZuPosition { get; set; }

        [DataMember]
        public virtual AlphascheinPositionPoco ZuUeberlieferung { get; set; }

        [DataMember]
        public virtual AlphascheinPoco ZuAlphaschein { get; set; }

        [DataMember]
        public virtual TageslieferscheinPoco ZuTageslieferschein { get; set; }

        [DataMember]
        public virtual GutschriftPoco ZuGutschrift { get; set; }

        [DataMember]
        public virtual RetourePoco ZuRetoure { get; set; }

        [DataMember]
        public virtual EvidenzPoco ZuEvidenz { get; set; }

        [DataMember]
        public virtual VertriebswegPoco Vertriebsweg { get; set; }

        [DataMember]
        public virtual Boolean KannStreichen { get; set; }

        [DataMember]
        public virtual Boolean IstFolgeevidenz { get; set; }

        [DataMember]
        public virtual ZuschlagTyp? ZuschlagTyp { get; set; }

        /// <summary>
        /// Not nullable, so it defaults to 0 and, unlike Menge, cannot be told apart from an unset
        /// value.
        /// </summary>
        [DataMember]
        public virtual Decimal StueckFolgeevidenz { get; set; }

        [DataMember]
        public virtual Int32 EigeneDokumente { get; set; }

        [DataMember]
        public virtual ArchiveNodePoco RekoLieferant { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// True only when both values are zero after null is taken as 0: Menge null with Betrag
        /// 0.00m gives true, since decimal compares by value, while Menge 2 gives false whatever
        /// Betrag holds.
        /// </summary>
        public Boolean IsZeroEvidenz {
            get {
                return (this.Menge.GetValueOrDefault() == 0m && this.Betrag.GetValueOrDefault() == 0m);
            }
        }

        /// <summary>
        /// Built in two steps: the switch picks a label from Art, then the first non-null of Betrag
        /// and Menge decides the suffix. If that value does not suit Art, or both are null, the
        /// result is null rather than the bare label.
        /// </summary>
        public String Forderung {
            get {
                String result;
                String info = String.Empty;

                switch (this.Art) {
                    case EvidenzArt.Nachlieferung:
                        result = "Kostenlose Nachlieferung";
                        break;

                    case EvidenzArt.Gutschrift:
                        // The " an ..." suffix in info is set only here, for a Gutschrift linked
                        // to a Retoure whose LieferantenName is not empty, and only the Menge
                        // branch below appends it.
                        if (this.ZuRetoure == null) {
                            result = "Gutschrift";
                        } else {
                            result = "Gutschrift für Retoure";
                            if (!String.IsNullOrEmpty(this.ZuRetoure.LieferantenName)) {
                                info = " an " + this.ZuRetoure.LieferantenName;
                            }
                        }
                        break;

                    case EvidenzArt.Retoure:
                        result = "Retoure ohne Entgelt";
                        break;

                    case EvidenzArt.Lastschrift:
                        result = "Lastschrift";
                        break;

                    // Any other Art gets an empty label, but neither branch below accepts such an
                    // Art, so for these values the property always ends in null.
                    default:
                        result = "";
                        break;
                }

                // Forderungsbetrag: "€ 45,-" oder "3 Stk"
                if (this.Betrag != null) {
                    // Betrag is only shown for Gutschrift and Lastschrift. The "#,0.00" format
                    // uses the current culture's separators, so Betrag 1234.5 under German
                    // settings gives "Lastschrift € 1.234,50". Any Menge is ignored here, as is
                    // the info suffix.
                    if (this.Art == EvidenzArt.Gutschrift || this.Art == EvidenzArt.Lastschrift) {
                        return result + " € " + String.Format("{0:#,0.00}", this.Betrag);
                    } else {
                        // Reached, for example, by a Nachlieferung that has a Betrag; a Menge it
                        // also holds is not used then.
                        return null;
                    }
                } else if (this.Menge != null) {
                    // The "#,#" format shows no decimal places and writes nothing for zero.
                    // Tracing Gutschrift with ZuRetoure named "L" and Menge 1500 under German
                    // settings gives "Gutschrift für Retoure 1.500 Stk an L". Menge 0 on a
                    // Nachlieferung gives "Kostenlose Nachlieferung  Stk".
                    if (this.Art == EvidenzArt.Nachlieferung || this.Art == EvidenzArt.Retoure || this.Art == EvidenzArt.Gutschrift) {
                        // kommt auch noch den Firmenname dazu (bei Retoure / Gusschrift)
                        return result + " " + String.Format("{0:#,#}", this.Menge) + " Stk" + info;
                    } else {
                        return null;
                    }
                } else {
                    return null;
                }
            }
        }

        #endregion Methods

        #region Base Members

        /// <summary>
        /// Compares by key so that collections such as HashSet or Dictionary treat two instances
        /// with the same Id and runtime type as one entry; Equals and GetHashCode both reduce to
        /// Id, so they stay consistent.
        /// </summary>
        public class KeyEqualityComparer : System.Collections.Generic.IEqualityComparer<EvidenzPoco> {

            public Boolean Equals(EvidenzPoco obj1, EvidenzPoco obj2) {
                if (obj1 == obj2)
                    return true;

                // After the first check, a single null argument cannot match, and EqualsKey is
                // only ever called with a non-null receiver.
                if (obj1 == null || obj2 == null)
                    return false;

                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Delegates to the override below, so the hash is Id's hash and matches the Id test in
            /// Equals.
            /// </summary>
            public Int32 GetHashCode(EvidenzPoco obj) {
                return obj.GetHashCode();
            }

        }

        /// <summary>
        /// A single shared comparer; for example list.Distinct(EvidenzPoco.KeyEqComparer) keeps the
        /// first instance for each Id.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        public override Boolean EqualsKey(Object obj) {
            if (this == obj)
                return true;

            // Requires the exact same runtime type, so an instance of a derived type with the same
            // Id is not key-equal, and neither is one of any other type.
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            EvidenzPoco local = obj as EvidenzPoco;

            return local.Id == this.Id;
        }

        /// <summary>
        /// Orders by Id only and returns -1, 0 or 1, which fits Comparison&lt;EvidenzPoco&gt; for
        /// List.Sort: Id 3 against Id 7 gives -1. Both arguments are dereferenced, so neither may
        /// be null.
        /// </summary>
        public static Int32 CompareKey(EvidenzPoco x, EvidenzPoco y) {
            int compareResult = 0;

            // Column: Int32 Id
            compareResult = Object.Equals(x.Id, y.Id) ? 0 : (x.Id > y.Id ? 1 : -1);

            return compareResult;
        }

        /// <summary>
        /// Based only on Id, to match EqualsKey; two instances that differ in every other property
        /// still share a hash code.
        /// </summary>
        public override Int32 GetHashCode() {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Returns one ChangedPropertyPoco for each property that differs between oldObj and this,
        /// in declaration order, with Key set to this.Id as text. An oldObj of another type throws
        /// ArgumentException. A null oldObj is compared against a fresh instance with default
        /// values, so each non-default property is reported, such as Id from 0 to 5.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion) {
            EvidenzPoco local = oldObj as EvidenzPoco;

            if (local == null && oldObj != null) {
                throw new ArgumentException("Das Argument muss vom Typ EvidenzPoco sein.", "oldObj");
            }

            var changes = new List<ChangedPropertyPoco>();

            if (local == null) {
                local = new EvidenzPoco();
            }

            if (local.Id != this.Id) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Id", NewValue = this.Id, OldValue = local.Id, Key = this.Id.ToString() });
            }

            if (local.Datum != this.Datum) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Datum", NewValue = this.Datum, OldValue = local.Datum, Key = this.Id.ToString() });
            }

            if (local.Termin != this.Termin) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Termin", NewValue = this.Termin, OldValue = local.Termin, Key = this.Id.ToString() });
            }

            if (local.Art != this.Art) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Art", NewValue = this.Art, OldValue = local.Art, Key = this.Id.ToString() });
            }

            // Decimal comparison is by value, so 1.0m against 1.00m is not reported even though
            // the scales differ.
            if (local.Menge != this.Menge) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Menge", NewValue = this.Menge, OldValue = local.Menge, Key = this.Id.ToString() });
            }

            if (local.Betrag != this.Betrag) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Betrag", NewValue = this.Betrag, OldValue = local.Betrag, Key = this.Id.ToString() });
            }

            // String != compares text, not references, so an equal copy of the same text is not a
            // change.
            if (local.Bemerkung != this.Bemerkung) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Bemerkung", NewValue = this.Bemerkung, OldValue = local.Bemerkung, Key = this.Id.ToString() });
            }

            if (local.Reklamationsgrund != this.Reklamationsgrund) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Reklamationsgrund", NewValue = this.Reklamationsgrund, OldValue = local.Reklamationsgrund, Key = this.Id.ToString() });
            }

            // The old linked object decides equality through its EqualsFull. When the old one is
            // null, the ?? falls back to ReferenceEquals, which is true only if the new one is
            // null as well, so null to a value is always reported.
            if (!(local.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? ReferenceEquals(local.AngelegtVon, this.AngelegtVon))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "AngelegtVon", NewValue = this.AngelegtVon, OldValue = local.AngelegtVon, Key = this.Id.ToString() });
            }

            if (!(local.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? ReferenceEquals(local.ErledigtVon, this.ErledigtVon))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ErledigtVon", NewValue = this.ErledigtVon, OldValue = local.ErledigtVon, Key = this.Id.ToString() });
            }

            if (!(local.ErledigtDurch?.EqualsFull(this.ErledigtDurch) ?? ReferenceEquals(local.ErledigtDurch, this.ErledigtDurch))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ErledigtDurch", NewValue = this.ErledigtDurch, OldValue = local.ErledigtDurch, Key = this.Id.ToString() });
            }

            if (!(local.ErledigtDurchEvidenz?.EqualsFull(this.ErledigtDurchEvidenz) ?? ReferenceEquals(local.ErledigtDurchEvidenz, this.ErledigtDurchEvidenz))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ErledigtDurchEvidenz", NewValue = this.ErledigtDurchEvidenz, OldValue = local.ErledigtDurchEvidenz, Key = this.Id.ToString() });
            }

            if (local.ErledigtAm != this.ErledigtAm) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ErledigtAm", NewValue = this.ErledigtAm, OldValue = local.ErledigtAm, Key = this.Id.ToString() });
            }

            if (!(local.ZuPosition?.EqualsFull(this.ZuPosition) ?? ReferenceEquals(local.ZuPosition, this.ZuPosition))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuPosition", NewValue = this.ZuPosition, OldValue = local.ZuPosition, Key = this.Id.ToString() });
            }

            if (!(local.ZuUeberlieferung?.EqualsFull(this.ZuUeberlieferung) ?? ReferenceEquals(local.ZuUeberlieferung, this.ZuUeberlieferung))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuUeberlieferung", NewValue = this.ZuUeberlieferung, OldValue = local.ZuUeberlieferung, Key = this.Id.ToString() });
            }

            if (!(local.ZuAlphaschein?.EqualsFull(this.ZuAlphaschein) ?? ReferenceEquals(local.ZuAlphaschein, this.ZuAlphaschein))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuAlphaschein", NewValue = this.ZuAlphaschein, OldValue = local.ZuAlphaschein, Key = this.Id.ToString() });
            }

            if (!(local.ZuTageslieferschein?.EqualsFull(this.ZuTageslieferschein) ?? ReferenceEquals(local.ZuTageslieferschein, this.ZuTageslieferschein))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuTageslieferschein", NewValue = this.ZuTageslieferschein, OldValue = local.ZuTageslieferschein, Key = this.Id.ToString() });
            }

            if (!(local.ZuGutschrift?.EqualsFull(this.ZuGutschrift) ?? ReferenceEquals(local.ZuGutschrift, this.ZuGutschrift))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuGutschrift", NewValue = this.ZuGutschrift, OldValue = local.ZuGutschrift, Key = this.Id.ToString() });
            }

            if (!(local.ZuRetoure?.EqualsFull(this.ZuRetoure) ?? ReferenceEquals(local.ZuRetoure, this.ZuRetoure))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuRetoure", NewValue = this.ZuRetoure, OldValue = local.ZuRetoure, Key = this.Id.ToString() });
            }

            if (!(local.ZuEvidenz?.EqualsFull(this.ZuEvidenz) ?? ReferenceEquals(local.ZuEvidenz, this.ZuEvidenz))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuEvidenz", NewValue = this.ZuEvidenz, OldValue = local.ZuEvidenz, Key = this.Id.ToString() });
            }

            if (!(local.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? ReferenceEquals(local.Vertriebsweg, this.Vertriebsweg))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "Vertriebsweg", NewValue = this.Vertriebsweg, OldValue = local.Vertriebsweg, Key = this.Id.ToString() });
            }

            if (local.KannStreichen != this.KannStreichen) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "KannStreichen", NewValue = this.KannStreichen, OldValue = local.KannStreichen, Key = this.Id.ToString() });
            }

            if (local.IstFolgeevidenz != this.IstFolgeevidenz) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "IstFolgeevidenz", NewValue = this.IstFolgeevidenz, OldValue = local.IstFolgeevidenz, Key = this.Id.ToString() });
            }

            if (local.ZuschlagTyp != this.ZuschlagTyp) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "ZuschlagTyp", NewValue = this.ZuschlagTyp, OldValue = local.ZuschlagTyp, Key = this.Id.ToString() });
            }

            if (local.StueckFolgeevidenz != this.StueckFolgeevidenz) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "StueckFolgeevidenz", NewValue = this.StueckFolgeevidenz, OldValue = local.StueckFolgeevidenz, Key = this.Id.ToString() });
            }

            if (local.EigeneDokumente != this.EigeneDokumente) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "EigeneDokumente", NewValue = this.EigeneDokumente, OldValue = local.EigeneDokumente, Key = this.Id.ToString() });
            }

            if (!(local.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? ReferenceEquals(local.RekoLieferant, this.RekoLieferant))) {
                changes.Add(new ChangedPropertyPoco() { Class = "EvidenzPoco", Property = "RekoLieferant", NewValue = this.RekoLieferant, OldValue = local.RekoLieferant, Key = this.Id.ToString() });
            }


            // An empty list means every property compared here matches; this is the same test
            // EqualsFull performs for a non-null EvidenzPoco argument.
            return changes;
        }

        /// <summary>
        /// Compares each property declared here in the same way as GetChangedProperties and returns
        /// false at the first difference. Any argument that is not an EvidenzPoco, null included,
        /// gives false. Unlike EqualsKey, an instance of a derived type may still match.
        /// </summary>
        public override Boolean EqualsFull(Object obj) {
            var local = obj as EvidenzPoco;
            if (local == null) { return false; }

            if (local.Id != this.Id) { return false; }

            if (local.Datum != this.Datum) { return false; }

            if (local.Termin != this.Termin) { return false; }

            if (local.Art != this.Art) { return false; }

            if (local.Menge != this.Menge) { return false; }

            if (local.Betrag != this.Betrag) { return false; }

            if (local.Bemerkung != this.Bemerkung) { return false; }

            if (local.Reklamationsgrund != this.Reklamationsgrund) { return false; }

            // Linked POCOs are compared through their own EqualsFull, so full equality runs
            // through the whole linked graph, not only the Ids.
            if (!(local.AngelegtVon?.EqualsFull(this.AngelegtVon) ?? ReferenceEquals(local.AngelegtVon, this.AngelegtVon))) { return false; }

            if (!(local.ErledigtVon?.EqualsFull(this.ErledigtVon) ?? ReferenceEquals(local.ErledigtVon, this.ErledigtVon))) { return false; }

            if (!(local.ErledigtDurch?.EqualsFull(this.ErledigtDurch) ?? ReferenceEquals(local.ErledigtDurch, this.ErledigtDurch))) { return false; }

            if (!(local.ErledigtDurchEvidenz?.EqualsFull(this.ErledigtDurchEvidenz) ?? ReferenceEquals(local.ErledigtDurchEvidenz, this.ErledigtDurchEvidenz))) { return false; }

            if (local.ErledigtAm != this.ErledigtAm) { return false; }

            if (!(local.ZuPosition?.EqualsFull(this.ZuPosition) ?? ReferenceEquals(local.ZuPosition, this.ZuPosition))) { return false; }

            if (!(local.ZuUeberlieferung?.EqualsFull(this.ZuUeberlieferung) ?? ReferenceEquals(local.ZuUeberlieferung, this.ZuUeberlieferung))) { return false; }

            if (!(local.ZuAlphaschein?.EqualsFull(this.ZuAlphaschein) ?? ReferenceEquals(local.ZuAlphaschein, this.ZuAlphaschein))) { return false; }

            if (!(local.ZuTageslieferschein?.EqualsFull(this.ZuTageslieferschein) ?? ReferenceEquals(local.ZuTageslieferschein, this.ZuTageslieferschein))) { return false; }

            if (!(local.ZuGutschrift?.EqualsFull(this.ZuGutschrift) ?? ReferenceEquals(local.ZuGutschrift, this.ZuGutschrift))) { return false; }

            if (!(local.ZuRetoure?.EqualsFull(this.ZuRetoure) ?? ReferenceEquals(local.ZuRetoure, this.ZuRetoure))) { return false; }

            if (!(local.ZuEvidenz?.EqualsFull(this.ZuEvidenz) ?? ReferenceEquals(local.ZuEvidenz, this.ZuEvidenz))) { return false; }

            if (!(local.Vertriebsweg?.EqualsFull(this.Vertriebsweg) ?? ReferenceEquals(local.Vertriebsweg, this.Vertriebsweg))) { return false; }

            if (local.KannStreichen != this.KannStreichen) { return false; }

            if (local.IstFolgeevidenz != this.IstFolgeevidenz) { return false; }

            if (local.ZuschlagTyp != this.ZuschlagTyp) { return false; }

            if (local.StueckFolgeevidenz != this.StueckFolgeevidenz) { return false; }

            if (local.EigeneDokumente != this.EigeneDokumente) { return false; }

            if (!(local.RekoLieferant?.EqualsFull(this.RekoLieferant) ?? ReferenceEquals(local.RekoLieferant, this.RekoLieferant))) { return false; }


            return true;
        }

        /// <summary>
        /// Returns a new instance with every property at its default, as a fresh target for the
        /// copy methods below.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal() {
            return new EvidenzPoco();
        }

        /// <summary>
        /// Shallow copy: base-class state is copied first, then every property declared here.
        /// Linked POCOs end up shared, so changing destination.ZuRetoure also changes what the
        /// source sees. A destination of another type throws ArgumentException.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination) {
            EvidenzPoco local = destination as EvidenzPoco;
            if (local == null) {
                throw new System.ArgumentException(String.Format("Argument is not of required type EvidenzPoco but of type {0}.", destination.GetType()), "destination");
            }

            // The base part runs before the assignments below, so the values set here overwrite
            // anything the base call wrote to these properties.
            base.CopyIntoInternal(local);
            local.Id = this.Id;
            local.Datum = this.Datum;
            local.Termin = this.Termin;
            local.Art = this.Art;
            local.Menge = this.Menge;
            local.Betrag = this.Betrag;
            local.Bemerkung = this.Bemerkung;
            local.Reklamationsgrund = this.Reklamationsgrund;
            // These links are assigned by reference, so source and destination point to the same
            // objects after the copy.
            local.AngelegtVon = this.AngelegtVon;
            local.ErledigtVon = this.ErledigtVon;
            local.ErledigtDurch = this.ErledigtDurch;
            local.ErledigtDurchEvidenz = this.ErledigtDurchEvidenz;
            local.ErledigtAm = this.ErledigtAm;
            local.ZuPosition = this.ZuPosition;
            local.ZuUeberlieferung = this.ZuUeberlieferung;
            local.ZuAlphaschein = this.ZuAlphaschein;
            local.ZuTageslieferschein = this.ZuTageslieferschein;
            local.ZuGutschrift = this.ZuGutschrift;
            local.ZuRetoure = this.ZuRetoure;
            local.ZuEvidenz = this.ZuEvidenz;
            local.Vertriebsweg = this.Vertriebsweg;
            local.KannStreichen = this.KannStreichen;
            local.IstFolgeevidenz = this.IstFolgeevidenz;
            local.ZuschlagTyp = this.ZuschlagTyp;
            local.StueckFolgeevidenz = this.StueckFolgeevidenz;
            local.EigeneDokumente = this.EigeneDokumente;
            local.RekoLieferant = this.RekoLieferant;
        }

        /// <summary>
        /// Deep copy: same order and the same type check as CopyIntoInternal. Scalars and strings
        /// are assigned directly, each linked POCO is replaced by its own CopyDeep result, and null
        /// links stay null.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination) {
            EvidenzPoco local = destination as EvidenzPoco;
            if (local == null) {
                throw new System.ArgumentException(String.Format("Argument is not of required type EvidenzPoco but of type {0}.", destination.GetType()), "destination");
            }

            base.CopyDeepIntoInternal(local);
            local.Id = this.Id;
            local.Datum = this.Datum;
            local.Termin = this.Termin;
            local.Art = this.Art;
            local.Menge = this.Menge;
            local.Betrag = this.Betrag;
            local.Bemerkung = this.Bemerkung;
            local.Reklamationsgrund = this.Reklamationsgrund;
            // The ?. skips CopyDeep on a null link and leaves the destination's link null.
            local.AngelegtVon = this.AngelegtVon?.CopyDeep();
            local.ErledigtVon = this.ErledigtVon?.CopyDeep();
            local.ErledigtDurch = this.ErledigtDurch?.CopyDeep();
            local.ErledigtDurchEvidenz = this.ErledigtDurchEvidenz?.CopyDeep();
            local.ErledigtAm = this.ErledigtAm;
            local.ZuPosition = this.ZuPosition?.CopyDeep();
            local.ZuUeberlieferung = this.ZuUeberlieferung?.CopyDeep();
            local.ZuAlphaschein = this.ZuAlphaschein?.CopyDeep();
            local.ZuTageslieferschein = this.ZuTageslieferschein?.CopyDeep();
            local.ZuGutschrift = this.ZuGutschrift?.CopyDeep();
            local.ZuRetoure = this.ZuRetoure?.CopyDeep();
            local.ZuEvidenz = this.ZuEvidenz?.CopyDeep();
            local.Vertriebsweg = this.Vertriebsweg?.CopyDeep();
            local.KannStreichen = this.KannStreichen;
            local.IstFolgeevidenz = this.IstFolgeevidenz;
            local.ZuschlagTyp = this.ZuschlagTyp;
            local.StueckFolgeevidenz = this.StueckFolgeevidenz;
            local.EigeneDokumente = this.EigeneDokumente;
            // The last link is copied the same way, so after the call no linked POCO is shared
            // between source and destination.
            local.RekoLieferant = this.RekoLieferant?.CopyDeep();
        }

        #endregion Base Members

    }
}
