/*
 * Holds one serializable daily delivery-note record, meaning its document number, date, values,
 * match and release flags, cancellation data and links to related records, and implements the
 * shared record contract of BasePoco for it. Equality works at two levels: EqualsKey and
 * GetHashCode look only at Id, while EqualsFull and GetChangedProperties walk every stored
 * property and hand nested records to their own EqualsFull. CopyIntoInternal shares nested records
 * and CopyDeepIntoInternal duplicates them. A nested comparer orders records by date, expected
 * type, document number and Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Model.Poco {
    /// <summary>
    /// Only members marked DataMember are serialized, so the computed BelegnummerInt and the static
    /// comparer fields stay out of the data contract.
    /// </summary>
    [DataContract]
    public class TageslieferscheinPoco : BasePoco, IRechnungPoco, ISammelRechnungPositionPoco, IRekoElement
    {
        /// <summary>
        /// Id is the only value used by EqualsKey, GetHashCode, CompareKey and the final tie-break
        /// of SortComparer.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set;}
        /// <summary>
        /// SortComparer places Expected records ahead of every other type that has the same date.
        /// </summary>
        [DataMember]
        public virtual TageslieferscheinTyp Typ { get; set;}
        /// <summary>
        /// Belegnummer is kept as text. BelegnummerInt and SortComparer parse it, and a value that
        /// does not parse stays valid but is treated separately.
        /// </summary>
        [DataMember]
        public virtual string Belegnummer { get; set;}
        /// <summary>
        /// EqualsFull and GetChangedProperties compare the full value including the time, while
        /// SortComparer uses only the date part.
        /// </summary>
        [DataMember]
        public virtual DateTime Belegdatum { get; set;}
        [DataMember]
        public virtual VertriebswegPoco Vertriebsweg { get; set;}
        [DataMember]
        public virtual decimal Wert { get; set;}
        /// <summary>
        /// Null and zero count as different in EqualsFull and GetChangedProperties, so a switch
        /// from null to 0 is reported as a change.
        /// </summary>
        [DataMember]
        public virtual decimal? WertMWSt { get; set;}
        [DataMember]
        public virtual decimal? WertBrutto { get; set;}
        [DataMember]
        public virtual decimal? Matches_Wert { get; set;}
        [DataMember]
        public virtual bool Matches_HabenDifferenz { get; set;}
        [DataMember]
        public virtual bool Matches_Freigegeben { get; set;}
        [DataMember]
        public virtual int EigeneDokumente { get; set;}
        [DataMember]
        public virtual RechnungAuftragsartEnum Auftragsart { get; set;}
        [DataMember]
        public virtual UserPoco FreigegebenDurch { get; set;}
        [DataMember]
        public virtual DateTime? FreigegebenAm { get; set;}
        [DataMember]
        public virtual int? FreigegebenNummer { get; set;}
        [DataMember]
        public virtual string FreigabeBemerkung { get; set;}
        [DataMember]
        public virtual string Systembemerkung { get; set; }
        [DataMember]
        public virtual RechnungPoco Kopf { get; set;}
        /// <summary>
        /// Positions are compared index by index, so the same elements in a different order make
        /// EqualsFull false and are reported as changed.
        /// </summary>
        [DataMember]
        public virtual List<AlphascheinPoco> TageslieferscheinPositionen { get; set;}
        [DataMember]
        public virtual decimal? ZuschlaegeTageslieferschein { get; set;}
        [DataMember]
        public virtual bool MatchedFully { get; set; }
        [DataMember]
        public virtual bool IstDifferenz { get; set; }
        [DataMember]
        public virtual bool EvidenzAngelegt { get; set; }
        [DataMember]
        public virtual bool IstManuelleEvidenzPosition { get; set; }
        [DataMember]
        public virtual AlphascheinPoco AlphascheinFreigabeAufgehoben { get; set;}
        /// <summary>
        /// This self-typed reference is compared through its own EqualsFull and deep-copied through
        /// its own CopyDeep, so both recurse into the linked record.
        /// </summary>
        [DataMember]
        public virtual TageslieferscheinPoco TageslieferscheinFreigabeAufgehoben { get; set;}
        [DataMember]
        public virtual TageslieferscheinPositionZuschlagPoco TageslieferscheinPositionZuschlag { get; set;}
        [DataMember]
        public virtual bool IstDifferenzBuchungsdaten { get; set; }
        [DataMember]
        public virtual DateTime? StorniertAm { get; set; }
        [DataMember]
        public virtual bool IsStorno { get; set; }
        [DataMember]
        public virtual string StornoVonTageslieferscheinBelegnummer { get; set; }
        /// <summary>
        /// Like TageslieferscheinFreigabeAufgehoben, this link points at another record of this
        /// type and is followed recursively by EqualsFull, GetChangedProperties and
        /// CopyDeepIntoInternal.
        /// </summary>
        [DataMember]
        public virtual TageslieferscheinPoco StornoVonTageslieferschein { get; set;}
        [DataMember]
        public virtual bool ReceivedMatchesWertAlreadyUsed { get; set; }
        [DataMember]
        public virtual RechnungPoco AlreadyMatchedSammelrechnung { get; set;}
        [DataMember]
        public virtual ArchiveNodePoco RekoLieferant { get; set;}

        #region Equality
        /// <summary>
        /// Lets dictionaries, sets and LINQ treat two instances with the same Id as the same
        /// record, whatever their other properties hold.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<TageslieferscheinPoco>
        {
            public bool Equals(TageslieferscheinPoco obj1, TageslieferscheinPoco obj2)
            {
                // The same reference, including two nulls, is equal. Exactly one null is unequal.
                // Anything else is decided by Id through EqualsKey.
                if (ReferenceEquals(obj1, obj2)) return true;
                if (obj1 == null || obj2 == null) return false;
                return obj1.EqualsKey(obj2);
            }

            /// <summary>
            /// Uses the Id-based override below, so hashing agrees with Equals above.
            /// </summary>
            public int GetHashCode(TageslieferscheinPoco obj)
            {
                return obj.GetHashCode();
            }
        }
        /// <summary>
        /// One shared instance is enough because the comparer holds no state.
        /// </summary>
        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// Key equality: true for the same reference, or for two objects of exactly this runtime
        /// type with equal Id.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            // GetType is compared exactly, so an instance of a derived class never key-equals a
            // plain instance even with the same Id.
            if (obj == null || GetType() != obj.GetType()) return false;
            var other = obj as TageslieferscheinPoco;
            return other.Id == Id;
        }

        /// <summary>
        /// Orders by Id in ascending order. Both ints are lifted to int? for Nullable.Compare, so
        /// the result has the usual sign, e.g. Id 3 against Id 8 is negative.
        /// </summary>
        public static int CompareKey(TageslieferscheinPoco x, TageslieferscheinPoco y)
        {
            int result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);
            return result;
        }

        /// <summary>
        /// Depends on Id alone, which matches EqualsKey and KeyEqualityComparer. Changing Id while
        /// the object sits in a hash set or a dictionary key makes it unfindable.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds one ChangedPropertyPoco for each stored property whose value differs from oldObj,
        /// in declaration order, with the old and new values. Nested records are compared with
        /// their EqualsFull, and the list property by count and then element by element.
        /// </summary>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            var old = oldObj as TageslieferscheinPoco;
            // A null oldObj is allowed, but a non-null oldObj of another type is rejected.
            if( old == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ " + nameof(TageslieferscheinPoco) + " sein.", nameof(oldObj));
            }
            var list = new List<ChangedPropertyPoco>();
            // Der Vergleich wird ausgehend vom neuen Poco gemacht. Ist das alte Poco null, dann ergeben sich alle Properties mit ihren neuen Werten.
            if( old == null)
            {
                // The blank instance holds type defaults, so new values equal to a default produce
                // no entry. Example: a new record with Id 4, IsStorno false and Wert 0 yields Id
                // but neither IsStorno nor Wert.
                old = new TageslieferscheinPoco();
            }
            if (old.Id != Id )
            {
                // Every entry is keyed with the new Id, so if Id changes from 5 to 7 all entries
                // of this call carry Key "7".
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Id), NewValue = Id, OldValue = old.Id, Key = Id.ToString()});
            }
            if (old.Typ != Typ )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Typ), NewValue = Typ, OldValue = old.Typ, Key = Id.ToString()});
            }
            if (old.Belegnummer != Belegnummer )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Belegnummer), NewValue = Belegnummer, OldValue = old.Belegnummer, Key = Id.ToString()});
            }
            if (old.Belegdatum != Belegdatum )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Belegdatum), NewValue = Belegdatum, OldValue = old.Belegdatum, Key = Id.ToString()});
            }
            // Reference check used for every nested record. If old is non-null and EqualsFull
            // holds, nothing is reported. If both are null, the second test stops the entry. If
            // only one side is null, or the contents differ, the change is reported.
            if (old.Vertriebsweg?.EqualsFull(Vertriebsweg) != true && old.Vertriebsweg != Vertriebsweg )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Vertriebsweg), NewValue = Vertriebsweg, OldValue = old.Vertriebsweg, Key = Id.ToString()});
            }
            if (old.Wert != Wert )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Wert), NewValue = Wert, OldValue = old.Wert, Key = Id.ToString()});
            }
            // Nullable check: comparing the defaults alone would treat null and 0 as equal, so
            // HasValue is compared as well. Example: null to 0m reports a change, and 2.5m to 2.5m
            // does not.
            if (old.WertMWSt.GetValueOrDefault() != WertMWSt.GetValueOrDefault() || old.WertMWSt.HasValue != WertMWSt.HasValue )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(WertMWSt), NewValue = WertMWSt, OldValue = old.WertMWSt, Key = Id.ToString()});
            }
            if (old.WertBrutto.GetValueOrDefault() != WertBrutto.GetValueOrDefault() || old.WertBrutto.HasValue != WertBrutto.HasValue )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(WertBrutto), NewValue = WertBrutto, OldValue = old.WertBrutto, Key = Id.ToString()});
            }
            if (old.Matches_Wert.GetValueOrDefault() != Matches_Wert.GetValueOrDefault() || old.Matches_Wert.HasValue != Matches_Wert.HasValue )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Matches_Wert), NewValue = Matches_Wert, OldValue = old.Matches_Wert, Key = Id.ToString()});
            }
            if (old.Matches_HabenDifferenz != Matches_HabenDifferenz )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Matches_HabenDifferenz), NewValue = Matches_HabenDifferenz, OldValue = old.Matches_HabenDifferenz, Key = Id.ToString()});
            }
            if (old.Matches_Freigegeben != Matches_Freigegeben )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Matches_Freigegeben), NewValue = Matches_Freigegeben, OldValue = old.Matches_Freigegeben, Key = Id.ToString()});
            }
            if (old.EigeneDokumente != EigeneDokumente )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(EigeneDokumente), NewValue = EigeneDokumente, OldValue = old.EigeneDokumente, Key = Id.ToString()});
            }
            if (old.Auftragsart != Auftragsart )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Auftragsart), NewValue = Auftragsart, OldValue = old.Auftragsart, Key = Id.ToString()});
            }
            if (old.FreigegebenDurch?.EqualsFull(FreigegebenDurch) != true && old.FreigegebenDurch != FreigegebenDurch )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(FreigegebenDurch), NewValue = FreigegebenDurch, OldValue = old.FreigegebenDurch, Key = Id.ToString()});
            }
            // Same rule for DateTime?, written out: a change is reported when exactly one side has
            // a value, or when both have values that differ.
            if (old.FreigegebenAm.HasValue != FreigegebenAm.HasValue || (old.FreigegebenAm.HasValue && FreigegebenAm.HasValue && old.FreigegebenAm.Value != FreigegebenAm.Value) )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(FreigegebenAm), NewValue = FreigegebenAm, OldValue = old.FreigegebenAm, Key = Id.ToString()});
            }
            if (old.FreigegebenNummer.GetValueOrDefault() != FreigegebenNummer.GetValueOrDefault() || old.FreigegebenNummer.HasValue != FreigegebenNummer.HasValue )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(FreigegebenNummer), NewValue = FreigegebenNummer, OldValue = old.FreigegebenNummer, Key = Id.ToString()});
            }
            if (old.FreigabeBemerkung != FreigabeBemerkung )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(FreigabeBemerkung), NewValue = FreigabeBemerkung, OldValue = old.FreigabeBemerkung, Key = Id.ToString()});
            }
            if (old.Systembemerkung != Systembemerkung)
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Systembemerkung), NewValue = Systembemerkung, OldValue = old.Systembemerkung, Key = Id.ToString()});
            }
            if (old.Kopf?.EqualsFull(Kopf) != true && old.Kopf != Kopf )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(Kopf), NewValue = Kopf, OldValue = old.Kopf, Key = Id.ToString()});
            }
            // A null list counts as zero elements here. A change from null to an empty list
            // therefore reports nothing, while EqualsFull treats those two as different.
            if ((old.TageslieferscheinPositionen?.Count ?? 0) != (TageslieferscheinPositionen?.Count ?? 0))
            {
                 list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(TageslieferscheinPositionen), NewValue = TageslieferscheinPositionen, OldValue = old.TageslieferscheinPositionen, Key = Id.ToString()});
            }
            else if(old.TageslieferscheinPositionen != null && old.TageslieferscheinPositionen.Where((t1, index) => !t1.EqualsFull(TageslieferscheinPositionen[index])).Any())
            {
                // Reached only when the counts are equal and some old element at index i does not
                // EqualsFull the new element at the same index.
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(TageslieferscheinPositionen), NewValue = TageslieferscheinPositionen, OldValue = old.TageslieferscheinPositionen, Key = Id.ToString()});
            }
            if (old.ZuschlaegeTageslieferschein.GetValueOrDefault() != ZuschlaegeTageslieferschein.GetValueOrDefault() || old.ZuschlaegeTageslieferschein.HasValue != ZuschlaegeTageslieferschein.HasValue )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(ZuschlaegeTageslieferschein), NewValue = ZuschlaegeTageslieferschein, OldValue = old.ZuschlaegeTageslieferschein, Key = Id.ToString()});
            }
            if (old.MatchedFully != MatchedFully )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(MatchedFully), NewValue = MatchedFully, OldValue = old.MatchedFully, Key = Id.ToString()});
            }
            if (old.IstDifferenz != IstDifferenz )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(IstDifferenz), NewValue = IstDifferenz, OldValue = old.IstDifferenz, Key = Id.ToString()});
            }
            if (old.EvidenzAngelegt != EvidenzAngelegt )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(EvidenzAngelegt), NewValue = EvidenzAngelegt, OldValue = old.EvidenzAngelegt, Key = Id.ToString()});
            }
            if (old.IstManuelleEvidenzPosition != IstManuelleEvidenzPosition )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(IstManuelleEvidenzPosition), NewValue = IstManuelleEvidenzPosition, OldValue = old.IstManuelleEvidenzPosition, Key = Id.ToString()});
            }
            if (old.AlphascheinFreigabeAufgehoben?.EqualsFull(AlphascheinFreigabeAufgehoben) != true && old.AlphascheinFreigabeAufgehoben != AlphascheinFreigabeAufgehoben )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(AlphascheinFreigabeAufgehoben), NewValue = AlphascheinFreigabeAufgehoben, OldValue = old.AlphascheinFreigabeAufgehoben, Key = Id.ToString()});
            }
            if (old.TageslieferscheinFreigabeAufgehoben?.EqualsFull(TageslieferscheinFreigabeAufgehoben) != true && old.TageslieferscheinFreigabeAufgehoben != TageslieferscheinFreigabeAufgehoben )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(TageslieferscheinFreigabeAufgehoben), NewValue = TageslieferscheinFreigabeAufgehoben, OldValue = old.TageslieferscheinFreigabeAufgehoben, Key = Id.ToString()});
            }
            if (old.TageslieferscheinPositionZuschlag?.EqualsFull(TageslieferscheinPositionZuschlag) != true && old.TageslieferscheinPositionZuschlag != TageslieferscheinPositionZuschlag )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(TageslieferscheinPositionZuschlag), NewValue = TageslieferscheinPositionZuschlag, OldValue = old.TageslieferscheinPositionZuschlag, Key = Id.ToString()});
            }
            if (old.IstDifferenzBuchungsdaten != IstDifferenzBuchungsdaten )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(IstDifferenzBuchungsdaten), NewValue = IstDifferenzBuchungsdaten, OldValue = old.IstDifferenzBuchungsdaten, Key = Id.ToString()});
            }
            if (old.StorniertAm.HasValue != StorniertAm.HasValue || (old.StorniertAm.HasValue && StorniertAm.HasValue && old.StorniertAm.Value != StorniertAm.Value) )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(StorniertAm), NewValue = StorniertAm, OldValue = old.StorniertAm, Key = Id.ToString()});
            }
            if (old.IsStorno != IsStorno )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(IsStorno), NewValue = IsStorno, OldValue = old.IsStorno, Key = Id.ToString()});
            }
            if (old.StornoVonTageslieferscheinBelegnummer != StornoVonTageslieferscheinBelegnummer )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(StornoVonTageslieferscheinBelegnummer), NewValue = StornoVonTageslieferscheinBelegnummer, OldValue = old.StornoVonTageslieferscheinBelegnummer, Key = Id.ToString()});
            }
            if (old.StornoVonTageslieferschein?.EqualsFull(StornoVonTageslieferschein) != true && old.StornoVonTageslieferschein != StornoVonTageslieferschein )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(StornoVonTageslieferschein), NewValue = StornoVonTageslieferschein, OldValue = old.StornoVonTageslieferschein, Key = Id.ToString()});
            }
            if (old.ReceivedMatchesWertAlreadyUsed != ReceivedMatchesWertAlreadyUsed )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(ReceivedMatchesWertAlreadyUsed), NewValue = ReceivedMatchesWertAlreadyUsed, OldValue = old.ReceivedMatchesWertAlreadyUsed, Key = Id.ToString()});
            }
            if (old.AlreadyMatchedSammelrechnung?.EqualsFull(AlreadyMatchedSammelrechnung) != true && old.AlreadyMatchedSammelrechnung != AlreadyMatchedSammelrechnung )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(AlreadyMatchedSammelrechnung), NewValue = AlreadyMatchedSammelrechnung, OldValue = old.AlreadyMatchedSammelrechnung, Key = Id.ToString()});
            }
            if (old.RekoLieferant?.EqualsFull(RekoLieferant) != true && old.RekoLieferant != RekoLieferant )
            {
                list.Add(new ChangedPropertyPoco { Class = nameof(TageslieferscheinPoco), Property = nameof(RekoLieferant), NewValue = RekoLieferant, OldValue = old.RekoLieferant, Key = Id.ToString()});
            }
            // An empty list means no stored property differs under the rules above.
            return list;
        }

        /// <summary>
        /// Full equality: true only when every stored property matches under the same rules as
        /// GetChangedProperties, with nested records compared through their own EqualsFull. It
        /// returns at the first mismatch.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            // The as-cast also accepts derived types, unlike EqualsKey, which requires the exact
            // runtime type.
            var other = obj as TageslieferscheinPoco;
            if( other == null)
            {
                return false;
            }
            if(other.Id != Id )
            {
                return false;
            }
            if(other.Typ != Typ )
            {
                return false;
            }
            if(other.Belegnummer != Belegnummer )
            {
                return false;
            }
            if(other.Belegdatum != Belegdatum )
            {
                return false;
            }
            if(other.Vertriebsweg?.EqualsFull(Vertriebsweg) != true && other.Vertriebsweg != Vertriebsweg )
            {
                return false;
            }
            if(other.Wert != Wert )
            {
                return false;
            }
            if(other.WertMWSt.GetValueOrDefault() != WertMWSt.GetValueOrDefault() || other.WertMWSt.HasValue != WertMWSt.HasValue )
            {
                return false;
            }
            if(other.WertBrutto.GetValueOrDefault() != WertBrutto.GetValueOrDefault() || other.WertBrutto.HasValue != WertBrutto.HasValue )
            {
                return false;
            }
            if(other.Matches_Wert.GetValueOrDefault() != Matches_Wert.GetValueOrDefault() || other.Matches_Wert.HasValue != Matches_Wert.HasValue )
            {
                return false;
            }
            if(other.Matches_HabenDifferenz != Matches_HabenDifferenz )
            {
                return false;
            }
            if(other.Matches_Freigegeben != Matches_Freigegeben )
            {
                return false;
            }
            if(other.EigeneDokumente != EigeneDokumente )
            {
                return false;
            }
            if(other.Auftragsart != Auftragsart )
            {
                return false;
            }
            if(other.FreigegebenDurch?.EqualsFull(FreigegebenDurch) != true && other.FreigegebenDurch != FreigegebenDurch )
            {
                return false;
            }
            if(other.FreigegebenAm.HasValue != FreigegebenAm.HasValue || (other.FreigegebenAm.HasValue && FreigegebenAm.HasValue && other.FreigegebenAm.Value != FreigegebenAm.Value) )
            {
                return false;
            }
            if(other.FreigegebenNummer.GetValueOrDefault() != FreigegebenNummer.GetValueOrDefault() || other.FreigegebenNummer.HasValue != FreigegebenNummer.HasValue )
            {
                return false;
            }
            if(other.FreigabeBemerkung != FreigabeBemerkung )
            {
                return false;
            }
            if(other.Systembemerkung != Systembemerkung)
            {
                return false;
            }
            if(other.Kopf?.EqualsFull(Kopf) != true && other.Kopf != Kopf )
            {
                return false;
            }
            // A null list and an empty list have different Count values here (null against 0), so
            // they are unequal, unlike in GetChangedProperties.
            if(other.TageslieferscheinPositionen?.Count != TageslieferscheinPositionen?.Count)
            {
                return false;
            }
            else if(other.TageslieferscheinPositionen != null && other.TageslieferscheinPositionen.Where((t1, index) => !t1.EqualsFull(TageslieferscheinPositionen[index])).Any())
            {
                // With equal counts and a non-null list, each element is matched against the
                // element at the same index of this instance's list.
                return false;
            }
            if(other.ZuschlaegeTageslieferschein.GetValueOrDefault() != ZuschlaegeTageslieferschein.GetValueOrDefault() || other.ZuschlaegeTageslieferschein.HasValue != ZuschlaegeTageslieferschein.HasValue )
            {
                return false;
            }
            if(other.MatchedFully != MatchedFully )
            {
                return false;
            }
            if(other.IstDifferenz != IstDifferenz )
            {
                return false;
            }
            if(other.EvidenzAngelegt != EvidenzAngelegt )
            {
                return false;
            }
            if(other.IstManuelleEvidenzPosition != IstManuelleEvidenzPosition )
            {
                return false;
            }
            if(other.AlphascheinFreigabeAufgehoben?.EqualsFull(AlphascheinFreigabeAufgehoben) != true && other.AlphascheinFreigabeAufgehoben != AlphascheinFreigabeAufgehoben )
            {
                return false;
            }
            if(other.TageslieferscheinFreigabeAufgehoben?.EqualsFull(TageslieferscheinFreigabeAufgehoben) != true && other.TageslieferscheinFreigabeAufgehoben != TageslieferscheinFreigabeAufgehoben )
            {
                return false;
            }
            if(other.TageslieferscheinPositionZuschlag?.EqualsFull(TageslieferscheinPositionZuschlag) != true && other.TageslieferscheinPositionZuschlag != TageslieferscheinPositionZuschlag )
            {
                return false;
            }
            if(other.IstDifferenzBuchungsdaten != IstDifferenzBuchungsdaten )
            {
                return false;
            }
            if(other.StorniertAm.HasValue != StorniertAm.HasValue || (other.StorniertAm.HasValue && StorniertAm.HasValue && other.StorniertAm.Value != StorniertAm.Value) )
            {
                return false;
            }
            if(other.IsStorno != IsStorno )
            {
                return false;
            }
            if(other.StornoVonTageslieferscheinBelegnummer != StornoVonTageslieferscheinBelegnummer )
            {
                return false;
            }
            if(other.StornoVonTageslieferschein?.EqualsFull(StornoVonTageslieferschein) != true && other.StornoVonTageslieferschein != StornoVonTageslieferschein )
            {
                return false;
            }
            if(other.ReceivedMatchesWertAlreadyUsed != ReceivedMatchesWertAlreadyUsed )
            {
                return false;
            }
            if(other.AlreadyMatchedSammelrechnung?.EqualsFull(AlreadyMatchedSammelrechnung) != true && other.AlreadyMatchedSammelrechnung != AlreadyMatchedSammelrechnung )
            {
                return false;
            }
            if(other.RekoLieferant?.EqualsFull(RekoLieferant) != true && other.RekoLieferant != RekoLieferant )
            {
                return false;
            }
            // All properties have passed, so the two records hold equal values, which also means
            // equal Id and equal hash codes.
            return true;
        }

        #endregion

        /// <summary>
        /// Supplies a blank instance of this type to the copying machinery of the base class.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new TageslieferscheinPoco();
        }

        /// <summary>
        /// Shallow copy: scalar values are assigned and nested records are shared by reference, so
        /// editing a nested record through the copy also changes it in the source.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var dest = destination as TageslieferscheinPoco;
            if (dest == null)
            {
                // Rejects a destination of any other type before any property is written, so a
                // failed call leaves the destination unchanged.
                throw new ArgumentException(string.Format("Argument is not of required type {0} but of type {1}.", nameof(TageslieferscheinPoco), destination.GetType()), nameof(destination));
            }

            // The base part is copied first, then every property of this type.
            base.CopyIntoInternal(dest);
            dest.Id = Id;
            dest.Typ = Typ;
            dest.Belegnummer = Belegnummer;
            dest.Belegdatum = Belegdatum;
            // Assigned by reference: Vertriebsweg and every later nested record end up as the same
            // object in source and destination.
            dest.Vertriebsweg = Vertriebsweg;
            dest.Wert = Wert;
            dest.WertMWSt = WertMWSt;
            dest.WertBrutto = WertBrutto;
            dest.Matches_Wert = Matches_Wert;
            dest.Matches_HabenDifferenz = Matches_HabenDifferenz;
            dest.Matches_Freigegeben = Matches_Freigegeben;
            dest.EigeneDokumente = EigeneDokumente;
            dest.Auftragsart = Auftragsart;
            dest.FreigegebenDurch = FreigegebenDurch;
            dest.FreigegebenAm = FreigegebenAm;
            dest.FreigegebenNummer = FreigegebenNummer;
            dest.FreigabeBemerkung = FreigabeBemerkung;
            dest.Systembemerkung = Systembemerkung;
            dest.Kopf = Kopf;
            // ToList creates a new list holding the same element objects. Adding or removing
            // entries in the copy leaves the source list alone, but editing an element affects
            // both.
            dest.TageslieferscheinPositionen = TageslieferscheinPositionen?.ToList();
            dest.ZuschlaegeTageslieferschein = ZuschlaegeTageslieferschein;
            dest.MatchedFully = MatchedFully;
            dest.IstDifferenz = IstDifferenz;
            dest.EvidenzAngelegt = EvidenzAngelegt;
            dest.IstManuelleEvidenzPosition = IstManuelleEvidenzPosition;
            dest.AlphascheinFreigabeAufgehoben = AlphascheinFreigabeAufgehoben;
            dest.TageslieferscheinFreigabeAufgehoben = TageslieferscheinFreigabeAufgehoben;
            dest.TageslieferscheinPositionZuschlag = TageslieferscheinPositionZuschlag;
            dest.IstDifferenzBuchungsdaten = IstDifferenzBuchungsdaten;
            dest.StorniertAm = StorniertAm;
            dest.IsStorno = IsStorno;
            dest.StornoVonTageslieferscheinBelegnummer = StornoVonTageslieferscheinBelegnummer;
            dest.StornoVonTageslieferschein = StornoVonTageslieferschein;
            dest.ReceivedMatchesWertAlreadyUsed = ReceivedMatchesWertAlreadyUsed;
            dest.AlreadyMatchedSammelrechnung = AlreadyMatchedSammelrechnung;
            dest.RekoLieferant = RekoLieferant;
        }

        /// <summary>
        /// Deep copy: like CopyIntoInternal, but each nested record and each list element is
        /// duplicated through CopyDeep, so the copy shares no record objects with the source.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var dest = destination as TageslieferscheinPoco;
            if (dest == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type {0} but of type {1}.", nameof(TageslieferscheinPoco), destination.GetType()), nameof(destination));
            }

            base.CopyDeepIntoInternal(dest);
            dest.Id = Id;
            dest.Typ = Typ;
            dest.Belegnummer = Belegnummer;
            dest.Belegdatum = Belegdatum;
            // A null reference stays null through the null-conditional call.
            dest.Vertriebsweg = Vertriebsweg?.CopyDeep();
            dest.Wert = Wert;
            dest.WertMWSt = WertMWSt;
            dest.WertBrutto = WertBrutto;
            dest.Matches_Wert = Matches_Wert;
            dest.Matches_HabenDifferenz = Matches_HabenDifferenz;
            dest.Matches_Freigegeben = Matches_Freigegeben;
            dest.EigeneDokumente = EigeneDokumente;
            dest.Auftragsart = Auftragsart;
            dest.FreigegebenDurch = FreigegebenDurch?.CopyDeep();
            dest.FreigegebenAm = FreigegebenAm;
            dest.FreigegebenNummer = FreigegebenNummer;
            dest.FreigabeBemerkung = FreigabeBemerkung;
            dest.Systembemerkung = Systembemerkung;
            dest.Kopf = Kopf?.CopyDeep();
            // Each element is copied on its own, and the new list keeps the source order, which
            // EqualsFull relies on since it compares by index.
            dest.TageslieferscheinPositionen = TageslieferscheinPositionen?.Select(n => n.CopyDeep()).ToList();
            dest.ZuschlaegeTageslieferschein = ZuschlaegeTageslieferschein;
            dest.MatchedFully = MatchedFully;
            dest.IstDifferenz = IstDifferenz;
            dest.EvidenzAngelegt = EvidenzAngelegt;
            dest.IstManuelleEvidenzPosition = IstManuelleEvidenzPosition;
            dest.AlphascheinFreigabeAufgehoben = AlphascheinFreigabeAufgehoben?.CopyDeep();
            dest.TageslieferscheinFreigabeAufgehoben = TageslieferscheinFreigabeAufgehoben?.CopyDeep();
            dest.TageslieferscheinPositionZuschlag = TageslieferscheinPositionZuschlag?.CopyDeep();
            dest.IstDifferenzBuchungsdaten = IstDifferenzBuchungsdaten;
            dest.StorniertAm = StorniertAm;
            dest.IsStorno = IsStorno;
            dest.StornoVonTageslieferscheinBelegnummer = StornoVonTageslieferscheinBelegnummer;
            // This record type copies itself deeply here, so a chain of linked cancellation or
            // release records is copied all the way down.
            dest.StornoVonTageslieferschein = StornoVonTageslieferschein?.CopyDeep();
            dest.ReceivedMatchesWertAlreadyUsed = ReceivedMatchesWertAlreadyUsed;
            dest.AlreadyMatchedSammelrechnung = AlreadyMatchedSammelrechnung?.CopyDeep();
            dest.RekoLieferant = RekoLieferant?.CopyDeep();
        }


        #region ILieferscheinPoco

        /// <summary>
        /// Numeric form of Belegnummer, or -1 when the text is null or not a valid int.
        /// </summary>
        public int BelegnummerInt
        {
            get
            {
                // int.TryParse accepts surrounding whitespace and a sign. Examples: "00123" gives
                // 123, " 42 " gives 42, and "A-17" or "99999999999" (beyond int) gives -1.
                if (int.TryParse(Belegnummer, out var result))
                {
                    return result;
                }
                // A Belegnummer of "-1" also returns -1, so that value cannot be told apart from a
                // failed parse.
                return -1;
            }
        }

        #endregion
        #region Comparer
        /// <summary>
        /// Ordering: null first, then by the date part of Belegdatum, then Expected records before
        /// the others, then numeric document numbers before non-numeric ones, then by number value,
        /// then by case-insensitive ordinal text, and finally by Id.
        /// </summary>
        private class SortComparer : IComparer<TageslieferscheinPoco>
        {
            public int Compare(TageslieferscheinPoco x, TageslieferscheinPoco y)
            {
                // Only TageslieferscheinTyp.Expected counts as expected. Every other value,
                // including ones not listed, falls into the non-expected group.
                bool expectedBeleg(TageslieferscheinPoco p) =>
                    p.Typ switch
                    {
                        TageslieferscheinTyp.Expected => true,
                        TageslieferscheinTyp.Received => false,
                        TageslieferscheinTyp.Manual => false,
                        TageslieferscheinTyp.ExpectedInvoice => false,
                        _ => false,
                    };
                // The same reference, or two nulls, are equal. A null sorts before any non-null
                // record.
                if (ReferenceEquals(x, y)) return 0;
                if (y == null) return 1;
                if (x == null) return -1;

                // The time of day is dropped, so records from the same day fall through to the
                // later keys.
                var result = x.Belegdatum.Date.CompareTo(y.Belegdatum.Date);
                if (result != 0) return result;
                var xExpected = expectedBeleg(x);
                var yExpected = expectedBeleg(y);
                // On the same day, an Expected record sorts first: x Expected against y Received
                // returns -1.
                if (xExpected != yExpected)
                {
                    if (!xExpected) return +1;
                    else return -1;
                }
                // A null Belegnummer counts as not numeric. decimal.TryParse uses the current
                // culture, so "1,5" or "1.5" may parse differently from one machine to another.
                var xParsed = decimal.TryParse(x.Belegnummer?.Trim(), out var xi);
                var yParsed = decimal.TryParse(y.Belegnummer?.Trim(), out var yi);
                // A parseable number sorts before text that does not parse. Example: "100" comes
                // before "A7".
                if (xParsed != yParsed)
                {
                    if (!xParsed) return +1;
                    else return -1;
                }
                // Both parsed and unequal, so the numeric value decides: "9" sorts before "10",
                // where text order would put "10" first.
                if (xParsed && xi != yi)
                {
                    return xi < yi ? -1 : 1;
                }
                // Reached when both numbers parse to the same value, such as "010" and "10", or
                // when neither parses. The ordinal text then puts "010" before "10".
                result = string.Compare(x.Belegnummer, y.Belegnummer, StringComparison.OrdinalIgnoreCase);
                if (result != 0) return result;
                // The last tie-break is Id, so two records differ in order whenever their Ids
                // differ.
                return x.Id - y.Id;
            }
        }
        /// <summary>
        /// The comparer holds no state, so this single instance can be passed to any List.Sort or
        /// OrderBy call.
        /// </summary>
        public static readonly IComparer<TageslieferscheinPoco> SortComparerKopf =
            new SortComparer();
        #endregion
    }
}
