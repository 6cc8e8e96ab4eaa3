/*
 * Holds archive nodes in the in-memory source, with MemoryBaseDao reaching the list and ids
 * through the three overrides. The lookups filter ArchiveNodePocos by parent, supplier config or
 * system Guid. LoadArchiveTree turns the whole table into a tree model from one ordered flat list.
 * GetEntityTypesReferencingNode first checks that a complete node was passed, then scans each
 * related collection for records that point at the node or its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using System.Collections.Immutable;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class ArchiveNodeDao : MemoryBaseDao<ArchiveNodePoco>, IArchiveNodeDao
    {
        public ArchiveNodeDao(IMemorySource memorySource) : base(memorySource)
        {
        }

        protected override int GetId(ArchiveNodePoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(ArchiveNodePoco obj, int id)
        {
            obj.Id = id;
        }

        protected override List<ArchiveNodePoco> GetMemTable()
        {
            return MemorySource.ArchiveNodePocos;
        }

        public ICollection<ArchiveNodePoco> FindByFKeyParent(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            return MemorySource.ArchiveNodePocos.Where(a => a.Parent.EqualsKey(foreignKey)).ToList();
        }

        public ICollection<ArchiveNodePoco> FindByFKeyRekoLieferantConfig(RekoLieferantConfigPoco foreignKey, bool includeRelations)
        {
            return MemorySource.ArchiveNodePocos.Where(a => a.RekoLieferantConfig.EqualsKey(foreignKey)).ToList();
        }

        public ArchiveNodePoco FindBySystemGuid(Guid searchGuid)
        {
            // SingleOrDefault returns null when no node has the Guid and throws if more than one
            // does.
            return MemorySource.ArchiveNodePocos.SingleOrDefault(a => a.SystemGuid == searchGuid);
        }

        public ArchiveTreeModel LoadArchiveTree()
        {
            // Ordering by SortIndexGlobal hands the tree model its nodes in global sort order.
            var flatList = ReadAll(false).OrderBy(f => f.SortIndexGlobal).ToImmutableList();
            // The root is the single node without a parent; several parentless nodes make
            // SingleOrDefault throw, and none passes null.
            return new ArchiveTreeModel(flatList.SingleOrDefault(f => f.Parent == null), flatList);
        }

        public ICollection<Type> GetEntityTypesReferencingNode(ArchiveNodePoco node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            // A RekoLieferant node must arrive with its children loaded. For any other type only a
            // non-null Children is needed, and an empty list passes the leaf check because All
            // over no items is true.
            var checkRekoLieferantConfig = node.Typ == ArchiveNodeTyp.RekoLieferantNode;
            if (node.Children == null || (checkRekoLieferantConfig && node.Children.Count == 0))
            {
                throw new ArgumentException("Der Knoten muss als vollständiges Objekt übergeben werden.", nameof(node));
            }
            // Ein RekoLieferant-Knoten muss genau 9 Unterknoten haben;
            // alle Unterknoten müssen spezielle Blätter sein.
            if ((checkRekoLieferantConfig && node.Children.Count != 9) || !node.Children.All(c => c.IsRekoLieferantSpecialLeaf))
            {
                throw new ArgumentException("Der Knoten muss als vollständiges Objekt übergeben werden und darf keine extra Kinder mehr haben.", nameof(node));
            }
            // The node and its children are checked together, so a reference to any special leaf
            // counts as a reference to the node.
            var pksToCheck = node.Children.ConcatSingle(node).ToArray();
            // Each entity type is added at most once, as soon as any of its records points at one
            // of these nodes; the result keeps the order of the checks below.
            var result = new List<Type>();
            if (MemorySource.ArchiveNodePocos.Any(x => pksToCheck.Any(y => x.Parent.EqualsKey(y))))
            {
                result.Add(typeof(ArchiveNodePoco));
            }
            if (MemorySource.WareneingangPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(WareneingangPoco));
            }
            if (MemorySource.AlphascheinPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(AlphascheinPoco));
            }
            if (MemorySource.TageslieferscheinPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(TageslieferscheinPoco));
            }
            if (MemorySource.GutschriftPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(GutschriftPoco));
            }
            if (MemorySource.RechnungPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(RechnungPoco));
            }
            if (MemorySource.EvidenzPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(EvidenzPoco));
            }
            if (MemorySource.RueckstandSessionPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(RueckstandSessionPoco));
            }
            // Belege point at the node through ArchiveNode, not through RekoLieferant like the
            // other records.
            if (MemorySource.BelegPocos.Any(x => pksToCheck.Any(y => x.ArchiveNode.EqualsKey(y))))
            {
                result.Add(typeof(BelegPoco));
            }
            if (MemorySource.RetourenPocos.Any(x => pksToCheck.Any(y => x.RekoLieferant.EqualsKey(y))))
            {
                result.Add(typeof(RetourePoco));
            }
            return result;
        }
    }
}
