/*
 * Models one node of an archive tree: a node points to its Parent and holds its Children in an
 * immutable list. The node is also a data-contract object for the BasePoco framework, so it
 * implements key and full equality, a per-property change list, and shallow and deep copy hooks
 * over the same set of properties. The node-type rules live here as well: CreateRekoSubNodes fills
 * an empty RekoLieferantNode with the nine fixed document-type children from
 * SubRekoLiefArchiveNodeTypes, and the CanBeSubNodeOf overloads decide which type may sit under
 * which parent, with a special case for nodes carrying the Papierkorb SystemGuid. Two comparers
 * order siblings by relative or global sort index, then by name, then by Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Services.Impl;

namespace JALRINIX.Common.Model.Poco
{
    /// <summary>
    /// Every property listed in GetChangedProperties, EqualsFull and both copy methods must be kept
    /// in step with the others, because adding a property to one and not the rest makes the
    /// comparisons and copies disagree.
    /// </summary>
    [DataContract]
    public class ArchiveNodePoco : BasePoco
    {
        /// <summary>
        /// Treats two nodes as equal when EqualsKey holds, so only the Id and the exact runtime
        /// type count; its hash is Id-based, which agrees with that equality.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<ArchiveNodePoco>
        {
            #region Implementation of IEqualityComparer<in ArchiveNodePoco>

            public bool Equals(ArchiveNodePoco obj1, ArchiveNodePoco obj2)
            {
                // Identical references, including two nulls, are equal without calling EqualsKey.
                if (ReferenceEquals(obj1, obj2))
                {
                    return true;
                }

                if (obj1 == null || obj2 == null)
                {
                    return false;
                }

                return obj1.EqualsKey(obj2);
            }

            public int GetHashCode(ArchiveNodePoco obj)
            {
                // Delegates to the overridden GetHashCode, which hashes only Id; a null obj throws
                // NullReferenceException here.
                return obj.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// The new modifier hides a member of the same name on BasePoco, so callers get this typed
        /// comparer only through an ArchiveNodePoco-typed reference.
        /// </summary>
        public new static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();


        #region Standard DataMember methods

        /// <summary>
        /// The sole key: EqualsKey, CompareKey, GetHashCode and CopyKeyOnly all use only this
        /// value.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual ArchiveNodePoco Parent { get; set; }

        [DataMember]
        public virtual string Name { get; set; }

        [DataMember]
        public virtual ArchiveNodeTyp Typ { get; set; }

        [DataMember]
        public virtual ArchiveNodeAktivStatus AktivStatus { get; set; }

        /// <summary>
        /// Starts equal to AktivStatus in the full constructor, and CreateRekoSubNodes always
        /// writes both together.
        /// </summary>
        [DataMember]
        public virtual ArchiveNodeAktivStatus AktivStatusCoerced { get; set; }

        [DataMember]
        public virtual RekoLieferantConfigPoco RekoLieferantConfig { get; set; }

        [DataMember]
        public virtual int SortIndexRelative { get; set; }

        /// <summary>
        /// Defaults to SORT_INDEX_GLOBAL_NOT_INIT in both constructors; SortComparerGlobal orders
        /// by it.
        /// </summary>
        [DataMember]
        public virtual int SortIndexGlobal { get; set; }

        /// <summary>
        /// CanBeSubNodeOf compares this against ArchiveTreeService.PapierkorbGuid.Guid to recognise
        /// the Papierkorb node.
        /// </summary>
        [DataMember]
        public virtual Guid? SystemGuid { get; set; }

        [DataMember]
        public virtual ImmutableList<ArchiveNodePoco> Children { get; set; }



        /// <summary>
        /// Unlike EqualsFull, an object of a derived type never matches, because the runtime types
        /// must be identical; e.g. two ArchiveNodePoco instances with Id 5 and different names are
        /// key-equal.
        /// </summary>
        public override bool EqualsKey(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return (obj as ArchiveNodePoco).Id == Id;
        }

        /// <summary>
        /// Both int Ids convert to non-null int? values, so the result is an ordinary integer
        /// comparison: negative, zero or positive when x.Id is below, equal to or above y.Id; null
        /// arguments throw.
        /// </summary>
        public static int CompareKey(ArchiveNodePoco x, ArchiveNodePoco y)
        {
            var result = 0;
            result = Nullable.Compare<int>(x.Id, y.Id);

            return result;
        }

        /// <summary>
        /// getHashCode based on the key-attribute(s)
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns the properties that differ from the given old object
        /// </summary>
        /// <param name="oldObj"></param>
        /// <returns></returns>
        public override List<ChangedPropertyPoco> GetChangedProperties(BasePoco oldObj, ChangedPropertyInclusionEnum propertyInclusion)
        {
            // A null oldObj is allowed and means "no previous version"; any other type is rejected
            // below.
            var old = oldObj as ArchiveNodePoco;
            
            if (old == null && oldObj != null)
            {
                throw new ArgumentException("Das Argument muss vom Typ ArchiveNodePoco sein.", "oldObj");
            }

            var changedProperties = new List<ChangedPropertyPoco>();


            if (old == null)
            {
                // Diffing against a default instance makes every property that differs from its
                // default show up as a change; Children of a fresh instance is ImmutableList.Empty
                // and SortIndexGlobal is 0.
                old = new ArchiveNodePoco();
            }

            #region Konfiguration: ArchiveNodePoco

            if (old.Id != this.Id)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "Id",
                    NewValue = this.Id,
                    OldValue = old.Id,
                    Key = this.Id.ToString()
                });
            }

            // When old.Parent is null the ?? falls back to reference equality, which is true only
            // if this.Parent is null too; otherwise the parents are compared with EqualsFull,
            // which walks further up the Parent chain.
            if (!(old.Parent?.EqualsFull(this.Parent) ?? old.Parent == this.Parent))
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "Parent",
                    NewValue = this.Parent,
                    OldValue = old.Parent,
                    Key = this.Id.ToString()
                });
            }

            if (old.Name != this.Name)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "Name",
                    NewValue = this.Name,
                    OldValue = old.Name,
                    Key = this.Id.ToString()
                });
            }

            if (old.Typ != this.Typ)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "Typ",
                    NewValue = this.Typ,
                    OldValue = old.Typ,
                    Key = this.Id.ToString()
                });
            }

            if (old.AktivStatus != this.AktivStatus)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "AktivStatus",
                    NewValue = this.AktivStatus,
                    OldValue = old.AktivStatus,
                    Key = this.Id.ToString()
                });
            }

            if (old.AktivStatusCoerced != this.AktivStatusCoerced)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "AktivStatusCoerced",
                    NewValue = this.AktivStatusCoerced,
                    OldValue = old.AktivStatusCoerced,
                    Key = this.Id.ToString()
                });
            }

            if (!(old.RekoLieferantConfig?.EqualsFull(this.RekoLieferantConfig) ?? old.RekoLieferantConfig == this.RekoLieferantConfig))
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "RekoLieferantConfig",
                    NewValue = this.RekoLieferantConfig,
                    OldValue = old.RekoLieferantConfig,
                    Key = this.Id.ToString()
                });
            }

            if (old.SortIndexRelative != this.SortIndexRelative)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "SortIndexRelative",
                    NewValue = this.SortIndexRelative,
                    OldValue = old.SortIndexRelative,
                    Key = this.Id.ToString()
                });
            }

            if (old.SortIndexGlobal != this.SortIndexGlobal)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "SortIndexGlobal",
                    NewValue = this.SortIndexGlobal,
                    OldValue = old.SortIndexGlobal,
                    Key = this.Id.ToString()
                });
            }

            if (old.SystemGuid != this.SystemGuid)
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "SystemGuid",
                    NewValue = this.SystemGuid,
                    OldValue = old.SystemGuid,
                    Key = this.Id.ToString()
                });
            }

            // Children is compared by reference only, so two different lists holding the same
            // nodes are still reported as a change.
            if (!ReferenceEquals(old.Children, this.Children))
            {
                changedProperties.Add(new ChangedPropertyPoco()
                {
                    Class = "ArchiveNodePoco",
                    Property = "Children",
                    NewValue = this.Children,
                    OldValue = old.Children,
                    Key = this.Id.ToString()
                });
            }

            #endregion Konfiguration: ArchiveNodePoco

            return changedProperties;
        }

        /// <summary>
        /// Compares every property declared here, but a derived-type object passes the cast and can
        /// match, and no BasePoco state is compared. Parent is compared recursively upward and
        /// Children only by reference, so the Parent/Children cycle built by CreateRekoSubNodes
        /// does not cause endless recursion.
        /// </summary>
        public override bool EqualsFull(object obj)
        {
            var pocoObj = obj as ArchiveNodePoco;

            if (pocoObj == null)
            {
                return false;
            }

            if (pocoObj.Id != this.Id)
            {
                return false;
            }

            // Same null handling as in GetChangedProperties: a null Parent on pocoObj matches only
            // a null Parent on this node.
            if (!(pocoObj.Parent?.EqualsFull(this.Parent) ?? pocoObj.Parent == this.Parent))
            {
                return false;
            }

            if (pocoObj.Name != this.Name)
            {
                return false;
            }

            if (pocoObj.Typ != this.Typ)
            {
                return false;
            }

            if (pocoObj.AktivStatus != this.AktivStatus)
            {
                return false;
            }

            if (pocoObj.AktivStatusCoerced != this.AktivStatusCoerced)
            {
                return false;
            }

            if (!(pocoObj.RekoLieferantConfig?.EqualsFull(this.RekoLieferantConfig) ?? pocoObj.RekoLieferantConfig == this.RekoLieferantConfig))
            {
                return false;
            }

            if (pocoObj.SortIndexRelative != this.SortIndexRelative)
            {
                return false;
            }

            if (pocoObj.SortIndexGlobal != this.SortIndexGlobal)
            {
                return false;
            }

            if (pocoObj.SystemGuid != this.SystemGuid)
            {
                return false;
            }

            if (!ReferenceEquals(pocoObj.Children, this.Children))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Factory hook that gives the BasePoco copy machinery a blank instance of the concrete
        /// type to copy into.
        /// </summary>
        public override ISelfFactory CreateInstanceInternal()
        {
            return new ArchiveNodePoco();
        }

        /// <summary>
        /// Shallow copy: Parent, RekoLieferantConfig and Children end up as the same references in
        /// both nodes.
        /// </summary>
        public override void CopyIntoInternal(ICopyable destination)
        {
            var destPoco = destination as ArchiveNodePoco;

            if (destPoco == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type ArchiveNodePoco but of type {0}.", destination.GetType()), "destination");
            }

            // Base state is copied first, then this class's properties.
            base.CopyIntoInternal(destPoco);

            destPoco.Id = this.Id;
            destPoco.Parent = this.Parent;
            destPoco.Name = this.Name;
            destPoco.Typ = this.Typ;
            destPoco.AktivStatus = this.AktivStatus;
            destPoco.AktivStatusCoerced = this.AktivStatusCoerced;
            destPoco.RekoLieferantConfig = this.RekoLieferantConfig;
            destPoco.SortIndexRelative = this.SortIndexRelative;
            destPoco.SortIndexGlobal = this.SortIndexGlobal;
            destPoco.SystemGuid = this.SystemGuid;
            destPoco.Children = this.Children;
        }

        /// <summary>
        /// Parent and RekoLieferantConfig are copied deep through CopyableTrait.CopyDeep, but
        /// Children still points to the same immutable list as the source.
        /// </summary>
        public override void CopyDeepIntoInternal(ICopyable destination)
        {
            var destPoco = destination as ArchiveNodePoco;

            if (destPoco == null)
            {
                throw new ArgumentException(string.Format("Argument is not of required type ArchiveNodePoco but of type {0}.", destination.GetType()), "destination");
            }

            base.CopyDeepIntoInternal(destPoco);

            destPoco.Id = this.Id;
            // Null is kept as null instead of being passed to CopyDeep.
            destPoco.Parent = this.Parent == null ? null : CopyableTrait.CopyDeep(this.Parent);
            destPoco.Name = this.Name;
            destPoco.Typ = this.Typ;
            destPoco.AktivStatus = this.AktivStatus;
            destPoco.AktivStatusCoerced = this.AktivStatusCoerced;
            destPoco.RekoLieferantConfig = this.RekoLieferantConfig == null ? null : CopyableTrait.CopyDeep(this.RekoLieferantConfig);
            destPoco.SortIndexRelative = this.SortIndexRelative;
            destPoco.SortIndexGlobal = this.SortIndexGlobal;
            destPoco.SystemGuid = this.SystemGuid;
            destPoco.Children = this.Children;
        }


        #endregion standard route methods





        /// <summary>
        /// Used by serialisation, by CreateInstanceInternal and by CopyKeyOnly; every property
        /// apart from Children and SortIndexGlobal keeps its type default, so Name stays null.
        /// </summary>
        public ArchiveNodePoco()
        {
            this.Children = ImmutableList<ArchiveNodePoco>.Empty;
            this.SortIndexGlobal = SORT_INDEX_GLOBAL_NOT_INIT;
        }

        /// <summary>
        /// Name is required; the other reference arguments may be null. The new node is not added
        /// to parent.Children, so the caller has to link it into the tree.
        /// </summary>
        public ArchiveNodePoco(ArchiveNodePoco parent, string name, ArchiveNodeTyp typ, ArchiveNodeAktivStatus aktivStatus, RekoLieferantConfigPoco rekoLieferantConfig = null, int sortIndexRelative = 0, Guid? systemGuid = null)
        {
            this.Parent = parent;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Typ = typ;
            this.AktivStatus = aktivStatus;
            // The coerced status begins as the given status.
            this.AktivStatusCoerced = aktivStatus;
            this.RekoLieferantConfig = rekoLieferantConfig;
            this.SortIndexRelative = sortIndexRelative;
            this.SortIndexGlobal = SORT_INDEX_GLOBAL_NOT_INIT;
            this.SystemGuid = systemGuid;
            this.Children = ImmutableList<ArchiveNodePoco>.Empty;
        }


        /// <summary>
        /// Produces a key-only reference: only Id is carried over and every other property keeps
        /// its constructor default.
        /// </summary>
        public ArchiveNodePoco CopyKeyOnly()
        {
            // Wichtig die IsKeyOnly-Info mitzugeben
            return new ArchiveNodePoco()
            {
                Id = Id,
                IsKeyOnly = true
            };
        }

        public override string ToString()
        {
            // E.g. Id 7 and Name Foo give { Id: 7, Name: "Foo" }; the doubled braces and quotes
            // are escapes inside the verbatim interpolated string.
            return $@"{{ Id: {Id}, Name: ""{Name}"" }}";
        }


        /// <summary>
        /// Maps each of the nine document-type leaves to its default display name.
        /// CreateRekoSubNodes builds one child per entry and uses the position from WithIndex as
        /// its SortIndexRelative.
        /// </summary>
        public static readonly Dictionary<ArchiveNodeTyp, string> SubRekoLiefArchiveNodeTypes = new Dictionary<ArchiveNodeTyp, string>()
        {
            { ArchiveNodeTyp.Lieferschein, "Lieferscheine" },
            { ArchiveNodeTyp.SammelLieferschein, "Sammellieferscheine" },
            { ArchiveNodeTyp.Lastschrift, "Lastschriften" },
            { ArchiveNodeTyp.Gutschrift, "Gutschriften" },
            { ArchiveNodeTyp.Rechnung,  "Rechnungen" },
            { ArchiveNodeTyp.Evidenz, "Evidenzen" },
            { ArchiveNodeTyp.Suchtgift, "Suchtgiftscheine" },
            { ArchiveNodeTyp.Gift, "Giftscheine" },
            { ArchiveNodeTyp.Alkohol, "Alkoholscheine" }
        };


        /// <summary>
        /// Equals the int default, so a node filled in by a deserialiser without this value reads
        /// as not initialised as well.
        /// </summary>
        public const int SORT_INDEX_GLOBAL_NOT_INIT = 0;

        /// <summary>
        /// Looks only at direct Children, not at deeper descendants.
        /// </summary>
        public ArchiveNodePoco this[ArchiveNodeTyp key]
        {
            get
            {
                // Single throws if more than one child has the given type; a type that
                // CreateRekoSubNodes does not produce gives null.
                return this.Children.SingleOrDefault(c => c.Typ == key);
            }
        }

        /// <summary>
        /// The same nine types that are keys of SubRekoLiefArchiveNodeTypes and that a Papierkorb
        /// parent accepts in CanBeSubNodeOf.
        /// </summary>
        public bool IsRekoLieferantSpecialLeaf
        {
            get
            {
                return Typ == ArchiveNodeTyp.Lieferschein
                       || Typ == ArchiveNodeTyp.SammelLieferschein
                       || Typ == ArchiveNodeTyp.Lastschrift
                       || Typ == ArchiveNodeTyp.Gutschrift
                       || Typ == ArchiveNodeTyp.Rechnung
                       || Typ == ArchiveNodeTyp.Evidenz
                       || Typ == ArchiveNodeTyp.Suchtgift
                       || Typ == ArchiveNodeTyp.Gift
                       || Typ == ArchiveNodeTyp.Alkohol
                    ;
            }
        }


        /// <summary>
        /// Fills this RekoLieferantNode with its fixed children and replaces Children with them.
        /// The returned List and the new immutable Children are separate collections, so changing
        /// the returned list does not change Children. The children are created with Id 0.
        /// </summary>
        public ICollection<ArchiveNodePoco> CreateRekoSubNodes(bool dienstleistungReko, bool useOblezaNames, bool slAusgeblendet, bool zusatzAusgeblendet)
        {
            var parent = this;

            if (parent.Typ != ArchiveNodeTyp.RekoLieferantNode)
            {
                throw new InvalidOperationException("Parent of Reko-Sub-Nodes must be a RekoLieferantNode.");
            }

            // A null Children passes this check, because null > 0 is false.
            if (parent.Children?.Count > 0)
            {
                throw new InvalidOperationException("Parent of Reko-Sub-Nodes must be empty, i.e. it must not have children.");
            }

            var result = new List<ArchiveNodePoco>();

            foreach (var kvp in SubRekoLiefArchiveNodeTypes.WithIndex())
            {
                var (entry, index) = kvp;

                // Every child inherits the parent's AktivStatus, which the constructor also copies
                // into AktivStatusCoerced; the flags below can then hide individual children.
                var child = new ArchiveNodePoco(parent, entry.Value, entry.Key, parent.AktivStatus, sortIndexRelative: index);

                if (entry.Key == ArchiveNodeTyp.Lieferschein)
                {
                    if (useOblezaNames)
                    {
                        child.Name = "Alphascheine";
                    }
                    if (dienstleistungReko)
                    {
                        // With dienstleistungReko set, both delivery-note children are hidden,
                        // e.g. (true, false, false, false) hides Lieferschein and
                        // SammelLieferschein and leaves the other seven as the parent's status.
                        child.AktivStatusCoerced = child.AktivStatus = ArchiveNodeAktivStatus.Ausgeblendet;
                    }
                }

                else if (entry.Key == ArchiveNodeTyp.SammelLieferschein)
                {
                    if (useOblezaNames)
                    {
                        child.Name = "Tageslieferscheine";
                    }

                    // slAusgeblendet on its own hides only the SammelLieferschein child.
                    if (dienstleistungReko || slAusgeblendet)
                    {
                        child.AktivStatusCoerced = child.AktivStatus = ArchiveNodeAktivStatus.Ausgeblendet;
                    }
                }
                else
                {
                    // zusatzAusgeblendet hides exactly Gift, Suchtgift and Alkohol and leaves
                    // Lastschrift, Gutschrift, Rechnung and Evidenz untouched.
                    if (zusatzAusgeblendet && new [] { ArchiveNodeTyp.Gift, ArchiveNodeTyp.Suchtgift, ArchiveNodeTyp.Alkohol }.Contains(entry.Key))
                    {
                        child.AktivStatusCoerced = child.AktivStatus = ArchiveNodeAktivStatus.Ausgeblendet;
                    }
                }

                result.Add(child);
            }

            // The result goes through ToImmutableList because Children is an immutable list
            // property.
            Children = result.ToImmutableList();
            return result;
        }

        /// <summary>
        /// The Papierkorb node itself may only sit directly under a root node, meaning a parent
        /// that has no Parent; a null parent gives false. Any other node falls through to the type
        /// rules.
        /// </summary>
        public bool CanBeSubNodeOf(ArchiveNodePoco parent)
        {
            if (this.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid)
            {
                return parent != null && parent.Parent == null;
            }

            return CanBeSubNodeOf(this.Typ, parent);
        }

        /// <summary>
        /// A Papierkorb parent accepts only the nine document-type leaves and bypasses the type
        /// table below. A null parent goes on as a null type and yields false.
        /// </summary>
        public static bool CanBeSubNodeOf(ArchiveNodeTyp subNode, ArchiveNodePoco parent)
        {
            if (parent?.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid)
            {
                switch (subNode)
                {
                    case ArchiveNodeTyp.Lieferschein:
                    case ArchiveNodeTyp.SammelLieferschein:
                    case ArchiveNodeTyp.Lastschrift:
                    case ArchiveNodeTyp.Gutschrift:
                    case ArchiveNodeTyp.Rechnung:
                    case ArchiveNodeTyp.Evidenz:
                    case ArchiveNodeTyp.Suchtgift:
                    case ArchiveNodeTyp.Gift:
                    case ArchiveNodeTyp.Alkohol:
                        return true;
                    default:
                        return false;
                }
            }

            return CanBeSubNodeOf(subNode, parent?.Typ);
        }


        /// <summary>
        /// Type table for parent/child pairs: Node accepts Node, RekoLieferantNode, OtherLeaf,
        /// Fibu, Rueckruf and Agenda; RekoLieferantNode accepts Node, RekoLieferantNode, OtherLeaf
        /// and the nine document leaves; every leaf type accepts nothing. E.g. Rechnung under Node
        /// gives false and under RekoLieferantNode gives true.
        /// </summary>
        public static bool CanBeSubNodeOf(ArchiveNodeTyp subNode, ArchiveNodeTyp? parent)
        {
            if (parent == null)
            {
                return false;
            }

            switch (parent)
            {
                case ArchiveNodeTyp.Node:
                    switch (subNode)
                    {
                        case ArchiveNodeTyp.Node:
                        case ArchiveNodeTyp.RekoLieferantNode:
                        case ArchiveNodeTyp.OtherLeaf:
                        case ArchiveNodeTyp.Fibu:
                        case ArchiveNodeTyp.Rueckruf:
                        case ArchiveNodeTyp.Agenda:
                            return true;

                        case ArchiveNodeTyp.Lieferschein:
                        case ArchiveNodeTyp.SammelLieferschein:
                        case ArchiveNodeTyp.Lastschrift:
                        case ArchiveNodeTyp.Gutschrift:
                        case ArchiveNodeTyp.Rechnung:
                        case ArchiveNodeTyp.Evidenz:
                        case ArchiveNodeTyp.Suchtgift:
                        case ArchiveNodeTyp.Gift:
                        case ArchiveNodeTyp.Alkohol:
                            return false;

                        // An enum value not listed here throws instead of returning false, so a
                        // new ArchiveNodeTyp member must be added to every switch.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(subNode), subNode, null);
                    }

                case ArchiveNodeTyp.RekoLieferantNode:
                    switch (subNode)
                    {
                        case ArchiveNodeTyp.Node:
                        case ArchiveNodeTyp.RekoLieferantNode:
                        case ArchiveNodeTyp.OtherLeaf:
                            return true;

                        case ArchiveNodeTyp.Fibu:
                        case ArchiveNodeTyp.Rueckruf:
                        case ArchiveNodeTyp.Agenda:
                            return false;

                        case ArchiveNodeTyp.Lieferschein:
                        case ArchiveNodeTyp.SammelLieferschein:
                        case ArchiveNodeTyp.Lastschrift:
                        case ArchiveNodeTyp.Gutschrift:
                        case ArchiveNodeTyp.Rechnung:
                        case ArchiveNodeTyp.Evidenz:
                        case ArchiveNodeTyp.Suchtgift:
                        case ArchiveNodeTyp.Gift:
                        case ArchiveNodeTyp.Alkohol:
                            return true;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(subNode), subNode, null);
                    }
                // Leaf parents reject any child, whatever subNode is.
                case ArchiveNodeTyp.OtherLeaf:
                case ArchiveNodeTyp.Fibu:
                case ArchiveNodeTyp.Rueckruf:
                case ArchiveNodeTyp.Agenda:
                case ArchiveNodeTyp.Lieferschein:
                case ArchiveNodeTyp.SammelLieferschein:
                case ArchiveNodeTyp.Lastschrift:
                case ArchiveNodeTyp.Gutschrift:
                case ArchiveNodeTyp.Rechnung:
                case ArchiveNodeTyp.Evidenz:
                case ArchiveNodeTyp.Suchtgift:
                case ArchiveNodeTyp.Gift:
                case ArchiveNodeTyp.Alkohol:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException(nameof(parent), parent, null);
            }
        }


        #region Sortierung

        /// <summary>
        /// Shared stateless instances; the relative comparer orders siblings within one parent and
        /// is the one ChildrenSorted uses.
        /// </summary>
        public static readonly IComparer<ArchiveNodePoco> SortComparerRelative = new SortComparer(useGlobalSortIndex: false);

        public static readonly IComparer<ArchiveNodePoco> SortComparerGlobal = new SortComparer(useGlobalSortIndex: true);

        private class SortComparer : IComparer<ArchiveNodePoco>
        {
            private readonly bool _useGlobalSortIndex;

            public SortComparer(bool useGlobalSortIndex)
            {
                _useGlobalSortIndex = useGlobalSortIndex;
            }

            #region Helper-Klasse

            /// <summary>
            /// Null sorts before any node. Otherwise the order is the chosen sort index, then Name
            /// by ordinal case-insensitive comparison, then Id as the last tie-break. E.g. equal
            /// indices with names "abc" and "ABD" give a negative result from the name step.
            /// </summary>
            public int Compare(ArchiveNodePoco x, ArchiveNodePoco y)
            {
                if (ReferenceEquals(x, y)) return 0;
                if (ReferenceEquals(y, null)) return 1;
                if (ReferenceEquals(x, null)) return -1;

                var compareSortIndex = _useGlobalSortIndex
                    ? x.SortIndexGlobal - y.SortIndexGlobal
                    : x.SortIndexRelative - y.SortIndexRelative;

                if (compareSortIndex != 0)
                {
                    return compareSortIndex;
                }

                var compareName = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

                if (compareName != 0)
                {
                    return compareName;
                }

                // The Id step makes distinct nodes with equal index and name still order
                // deterministically.
                return x.Id - y.Id;
            }

            #endregion
        }


        /// <summary>
        /// OrderBy is lazy, so Children is read when the result is enumerated, not when the
        /// property is read; each enumeration sorts again.
        /// </summary>
        public virtual IEnumerable<ArchiveNodePoco> ChildrenSorted => this.Children.OrderBy(n => n, SortComparerRelative);

        #endregion
    }
}
