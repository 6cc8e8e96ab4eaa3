/*
 * Builds and checks an archive tree from a flat node list. The constructor links each node to its
 * sorted children and to the list's own instance of its parent. It rejects forests, cycles and
 * duplicate keys, then computes global sort indices and inherited visibility status before
 * choosing a default Reko-Lieferant node. Lookups find nodes by key or SystemGuid, and the static
 * helpers walk the Parent and Children links iteratively. GetInducedRootedSubtree returns a
 * detached copy that holds only the given nodes and their ancestors.
 */
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services.Impl;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Model.Data
{
    public class ArchiveTreeModel
    {
        public ArchiveNodePoco RootNode { get; }
        /// <summary>
        /// Pre-order over ChildrenSorted starting at RootNode. It holds exactly the nodes passed to
        /// the constructor, which the count check enforces.
        /// </summary>
        public ImmutableList<ArchiveNodePoco> AllOrdered { get; }

        /// <summary>
        /// Keyed by ArchiveNodePoco.KeyEqComparer, so TryGetValue with any node of equal key
        /// returns this model's own instance.
        /// </summary>
        public ImmutableHashSet<ArchiveNodePoco> AllNodes { get; }
        public ImmutableHashSet<ArchiveNodePoco> NonLeafNodes { get; }
        /// <summary>
        /// Evaluated on every access. It keeps visible RekoLieferant nodes that have at least one
        /// visible child whose Typ is in RekoTabTypes, ordered by SortIndexGlobal. It depends on
        /// AktivStatusCoerced and SortIndexGlobal already being computed.
        /// </summary>
        public IEnumerable<ArchiveNodePoco> RekoLiefNodesNotAusgeblendet => RekoLiefNodes.Where(n => n.AktivStatusCoerced != ArchiveNodeAktivStatus.Ausgeblendet).Where(n => n.Children.Any(c => c.AktivStatusCoerced != ArchiveNodeAktivStatus.Ausgeblendet && RekoTabTypes.Contains(c.Typ))).OrderBy(p => p.SortIndexGlobal);
        public ImmutableHashSet<ArchiveNodePoco> RekoLiefNodes { get; }
        /// <summary>
        /// The first entry of RekoLiefNodesNotAusgeblendet at construction time. It is not updated
        /// when statuses change later.
        /// </summary>
        public ArchiveNodePoco DefaultRekoLiefNode { get; }

        /// <summary>
        /// Copy assigns this same immutable instance to the new model.
        /// </summary>
        public ImmutableDictionary<int, int> VertriebswegMappingDict { get; set; } =
            ImmutableDictionary.Create<int, int>();

        /// <summary>
        /// Throws ArgumentException when a parent key is missing, when nodes do not all lead to
        /// rootNode, or when the list sizes differ. First() throws if no visible Reko-Lieferant
        /// node with a visible tab child exists.
        /// </summary>
        public ArchiveTreeModel(ArchiveNodePoco rootNode, ImmutableList<ArchiveNodePoco> allElements)
        {
            RootNode = rootNode;
            // Duplicate keys collapse here; the count check below then rejects the input.
            AllNodes = allElements.ToImmutableHashSet(ArchiveNodePoco.KeyEqComparer);

            // Grouping by the parent's key, not its reference, finds children even when a node's
            // Parent points to a different instance with the same key, as after Copy.
            var childrenLookups = allElements.ToLookup(n => n.Parent, ArchiveNodePoco.KeyEqComparer);
            foreach (var n in allElements)
            {
                n.Children = childrenLookups[n].OrderBy(c => c, ArchiveNodePoco.SortComparerRelative).ToImmutableList();
                if (n.Parent != null)
                {
                    // Replaces Parent with the instance from allElements, so that the reference
                    // check on the root below and later walks stay inside this model's objects.
                    if(!AllNodes.TryGetValue(n.Parent, out var parent))
                        throw new ArgumentException("The parent was not found via its primary key.");
                    n.Parent = parent;
                }

            }

            // GetRoot must return rootNode by reference. It also throws on cycles or on chains
            // longer than 100 parent steps.
            foreach (var n in allElements)
                if (!ReferenceEquals(GetRoot(n), rootNode))
                    throw new ArgumentException("The provided tree was not a tree but a forest.");

            AllOrdered = PreOrderList(RootNode, n => n.ChildrenSorted).ToImmutableList();

            // A mismatch means duplicate keys or nodes missing from the pre-order walk.
            if(AllOrdered.Count != AllNodes.Count || AllOrdered.Count != allElements.Count)
                throw new ArgumentException("The provided nodes lead to a difference in one of the lists.");

            var allNodeTypes = new[] { ArchiveNodeTyp.Node, ArchiveNodeTyp.RekoLieferantNode };
            NonLeafNodes = allElements.Where(n => allNodeTypes.Contains(n.Typ)).ToImmutableHashSet(ArchiveNodePoco.KeyEqComparer);

            var allRekoLiefNodeTypes = new[] {ArchiveNodeTyp.RekoLieferantNode};
            RekoLiefNodes = allElements.Where(n => allRekoLiefNodeTypes.Contains(n.Typ)).ToImmutableHashSet(ArchiveNodePoco.KeyEqComparer);

            // The sort index must be set before DefaultRekoLiefNode is chosen, because
            // RekoLiefNodesNotAusgeblendet orders by it.
            this.UpdateSortIndexGlobal();
            // The coerced status must also be set first, because the visibility filter reads it.
            UpdateAktivStatusCoerced(RootNode);
            DefaultRekoLiefNode = RekoLiefNodesNotAusgeblendet.First();
        }

        public static readonly ArchiveNodeTyp[] RekoTabTypes = {
            ArchiveNodeTyp.Lieferschein,
            ArchiveNodeTyp.SammelLieferschein,
            ArchiveNodeTyp.Gutschrift,
            ArchiveNodeTyp.Lastschrift,
            ArchiveNodeTyp.Rechnung,
            ArchiveNodeTyp.Evidenz
        };

        /// <summary>
        /// Evidenz is in RekoTabTypes but has no entry here.
        /// </summary>
        public static readonly ImmutableDictionary<ArchiveNodeTyp, int> RekoDocumentTypes = new Dictionary<ArchiveNodeTyp, int>
            {
                {ArchiveNodeTyp.Lieferschein , 1 },
                {ArchiveNodeTyp.SammelLieferschein , 2},
                {ArchiveNodeTyp.Gutschrift , 3 },
                {ArchiveNodeTyp.Lastschrift , 4 },
                {ArchiveNodeTyp.Rechnung , 5 },
            }.ToImmutableDictionary();

        public ArchiveTreeModel Copy()
        {
            // The constructor re-links parents and children by key among these copies and
            // recomputes sort indices and coerced status on them.
            var allNodes = AllNodes.Select(x => x.Copy()).ToImmutableList();
            return new ArchiveTreeModel(allNodes.Single(x => RootNode.EqualsKey(x)), allNodes) {VertriebswegMappingDict = VertriebswegMappingDict};
        }

        /// <summary>
        /// Single throws if no RekoLieferant node, or more than one, has this Guid.
        /// </summary>
        public ArchiveNodePoco GetRekoWithGuid(ArchiveTreeService.RekoGuid guid)
        {
            return RekoLiefNodes.Single(r => r.SystemGuid == guid.Guid);
        }

        public ArchiveNodePoco GetNodeWithGuid(Guid guid)
        {
            return AllNodes.Single(r => r.SystemGuid == guid);
        }

        public ArchiveNodePoco GetRekoChildForType(ArchiveNodePoco parent, ArchiveNodeTyp typ)
        {
            // Resolves parent to this model's instance by key. Non-Reko nodes are rejected here as
            // well.
            if(!RekoLiefNodes.TryGetValue(parent, out var node))
                throw new ArgumentException("The provided node was not found in this model (assuming that it is a Reko-Node.", nameof(parent));
            // Throws unless exactly one child has the requested Typ.
            return node.Children.Single(c => c.Typ == typ);
        }

        public static ArchiveNodePoco GetRoot(ArchiveNodePoco node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            var i = 0;
            while (node.Parent != null)
            {
                node = node.Parent;
                ++i;
                // The counter also rejects acyclic chains: the 101st parent step throws.
                if (i > 100)
                    throw new ArgumentException(
                        "It seems that this graph has a cycle and is therefore not a tree, because we exceeded a depth of 100.",
                        nameof(node));
            }

            return node;
        }

        /// <summary>
        ///     Returns the ancestors of a node in a list, ordered from the node upwards. The last element is the root,
        ///     unless the node itself is the root.
        /// </summary>
        /// <param name="node">The node to work on.</param>
        /// <param name="withSelf">If true, the node itself will also show up in the returned list.</param>
        /// <returns>The ancestors of a node in a list.</returns>
        public static List<ArchiveNodePoco> GetAncestors(ArchiveNodePoco node, bool withSelf = false)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // Nodes are appended from the node upwards, so index 0 is the node itself when
            // withSelf is true, or its parent otherwise.
            var l = new List<ArchiveNodePoco>(16);

            var i = 0;
            if (withSelf) l.Add(node);

            while (node.Parent != null)
            {
                node = node.Parent;
                l.Add(node);
                ++i;
                if (i > 100)
                    throw new ArgumentException(
                        "It seems that this graph has a cycle and is therefore not a tree, because we exceeded a depth of 100.",
                        nameof(node));
            }

            return l;
        }

        /// <summary>
        /// Iterative depth-first walk over Children. Example: R with children A and B, and A with
        /// child A1, pushes B and then A, so it yields R, A, A1, B.
        /// </summary>
        public static List<ArchiveNodePoco> PreOrderList(ArchiveNodePoco node)
        {
            var l = new List<ArchiveNodePoco>();

            var s = new Stack<ArchiveNodePoco>();
            s.Push(node);
            while (s.Any())
            {
                var x = s.Pop();
                l.Add(x);

                // Pushing in reverse makes the first child pop first, which keeps left-to-right
                // order.
                foreach (var y in x.Children.Reverse())
                    s.Push(y);
            }

            return l;
        }

        public static List<T> PreOrderList<T>(T node, Func<T, IEnumerable<T>> getChildren)
        {
            var l = new List<T>();

            var s = new Stack<T>();
            s.Push(node);
            while (s.Any())
            {
                var x = s.Pop();
                l.Add(x);

                foreach (var y in getChildren(x).Reverse())
                    s.Push(y);
            }

            return l;
        }

        /// <summary>
        /// Each stack entry keeps the index of the next child to visit. Example: R with children A
        /// and B yields A, B, R.
        /// </summary>
        public static List<ArchiveNodePoco> PostOrderList(ArchiveNodePoco node)
        {
            var l = new List<ArchiveNodePoco>();

            var s = new Stack<(ArchiveNodePoco node, int index)>();
            s.Push((node, 0));
            while (s.Any())
            {
                var x = s.Pop();
                // The parent is re-pushed with the index advanced before its child is pushed, so
                // it is revisited after that child's subtree. Once no children remain, it is
                // emitted.
                if (x.index < x.node.Children.Count)
                {
                    s.Push((x.node, x.index + 1));
                    s.Push((x.node.Children[x.index], 0));
                }
                else
                {
                    l.Add(x.node);
                }
            }

            return l;
        }

        public static List<T> PostOrderList<T>(T node, Func<T, IList<T>> getChildren)
        {
            var l = new List<T>();

            var s = new Stack<(T node, int index)>();
            s.Push((node, 0));
            while (s.Any())
            {
                var x = s.Pop();
                // getChildren is called on each pop, once per child plus once more for every node.
                var children = getChildren(x.node);
                if (x.index < children.Count)
                {
                    s.Push((x.node, x.index + 1));
                    s.Push((children[x.index], 0));
                }
                else
                {
                    l.Add(x.node);
                }
            }

            return l;
        }

        /// <summary>
        ///     Gets the inuced rooted subtree in which as little nodes as possible are removed.
        /// </summary>
        /// <param name="inducingNodes"></param>
        /// <returns></returns>
        public ArchiveNodePoco GetInducedRootedSubtree(IEnumerable<ArchiveNodePoco> inducingNodes)
        {
            return GetInducedRootedSubtree(inducingNodes, out _);
        }

        /// <summary>
        ///     Gets the inuced rooted subtree in which as little nodes as possible are removed.
        /// </summary>
        /// <param name="inducingNodes"></param>
        /// <param name="modelNodes2Subtree"></param>
        /// <returns></returns>
        public ArchiveNodePoco GetInducedRootedSubtree(IEnumerable<ArchiveNodePoco> inducingNodes,
            out Dictionary<ArchiveNodePoco, ArchiveNodePoco> modelNodes2Subtree)
        {
            // Inducing nodes are deduplicated by key and may be instances from outside this model.
            var sNodes = new HashSet<ArchiveNodePoco>(inducingNodes, ArchiveNodePoco.KeyEqComparer);
            var takenNodes = new HashSet<ArchiveNodePoco>();
            foreach (var sNode in sNodes)
            {
                // Adds the model's instance and every ancestor up to the root, so each taken
                // node's parent is also taken.
                if (!AllNodes.TryGetValue(sNode, out var cNode))
                    throw new ArgumentException("One of the provided inducing nodes was not found in this tree model.");
                takenNodes.Add(cNode);
                while (cNode.Parent != null)
                {
                    cNode = cNode.Parent;
                    takenNodes.Add(cNode);
                }
            }

            var orig2Subtree = new Dictionary<ArchiveNodePoco, ArchiveNodePoco>();
            foreach (var n in takenNodes)
            {
                var copy = n.Copy();
                // Links to the original tree are cleared, so the result shares no Parent or
                // Children references with the model.
                copy.Children = null;
                copy.Parent = null;
                orig2Subtree.Add(n, copy);
            }

            // All copies exist before linking starts, so each parent lookup succeeds. Children
            // keep the original relative order, and untaken children are dropped.
            foreach (var t in orig2Subtree)
            {
                if (t.Key.Parent != null)
                    t.Value.Parent = orig2Subtree[t.Key.Parent];
                t.Value.Children = t.Key.Children.Select(c => orig2Subtree.GetValueOrDefault(c))
                    .Where(c => c != null)
                    .ToImmutableList();
            }

            // The root is missing only when nothing was taken, for example with empty input. The
            // caller then gets null and an empty map.
            if (orig2Subtree.TryGetValue(RootNode, out var root))
            {
                modelNodes2Subtree = orig2Subtree;
                return root;
            }

            modelNodes2Subtree = new Dictionary<ArchiveNodePoco, ArchiveNodePoco>();
            return null;
        }

        /**
         * Gets the complete rekoliefnode substree.
         *
         * <param name = "withAusgeblendete" >If false, Reko-Nodes with a AktivStatus of
         * <see cref="ArchiveNodeAktivStatus.Ausgeblendet" /> will not be taken into account.</param>
         * <returns>The complete reko-lief-node substree.</returns>
         */
        public ArchiveNodePoco GetRekoLieferantenSubTree(bool withAusgeblendete = false)
        {
            // Without hidden nodes, Reko nodes that lack a visible tab-type child are also left
            // out.
            var rekoLiSubTreeSNodes = withAusgeblendete
                ? RekoLiefNodes
                : RekoLiefNodesNotAusgeblendet;
            return GetInducedRootedSubtree(rekoLiSubTreeSNodes);
        }

        /// <summary>
        /// Walks in pre-order, so each parent's coerced status is set before its children read it.
        /// When called on an inner node, its existing parent's current coerced value is used.
        /// </summary>
        public static void UpdateAktivStatusCoerced(ArchiveNodePoco node, ILogger logger = null)
        {
            foreach (var n in PreOrderList(node))
            {
                if (n.Parent == null)
                {
                    n.AktivStatusCoerced = n.AktivStatus;
                }
                else
                {
                    switch (n.Parent.AktivStatusCoerced)
                    {
                        case ArchiveNodeAktivStatus.Aktiv:
                            n.AktivStatusCoerced = n.AktivStatus;
                            break;
                        case ArchiveNodeAktivStatus.Ausgeblendet:
                            n.AktivStatusCoerced = ArchiveNodeAktivStatus.Ausgeblendet;
                            break;
                        // Example: an Aktiv child under a ReadOnly parent becomes ReadOnly, but an
                        // Ausgeblendet child stays Ausgeblendet.
                        case ArchiveNodeAktivStatus.ReadOnly:
                            if (n.AktivStatus == ArchiveNodeAktivStatus.Ausgeblendet)
                                n.AktivStatusCoerced = ArchiveNodeAktivStatus.Ausgeblendet;
                            else
                                n.AktivStatusCoerced = ArchiveNodeAktivStatus.ReadOnly;
                            break;
                        // Unknown parent statuses are logged, and the child keeps its own status.
                        default:
                            LoggerHelper.LogUnhandledValue(n.Parent.AktivStatusCoerced, addInfos: nameof(UpdateAktivStatusCoerced),
                                logger: logger);
                            n.AktivStatusCoerced = n.AktivStatus;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers the nodes to index + 1 in list order, unless the list is already consistent.
        /// </summary>
        public static void UpdateSortIndexGlobal(IReadOnlyCollection<ArchiveNodePoco> newOrder)
        {
            // Zero counts as unset. Example: [2, 5, 9] in that order is kept with its gaps, while
            // [1, 3, 2] or any zero triggers renumbering.
            if (newOrder.All(n => n.SortIndexGlobal != 0) && newOrder
                    .Zip(newOrder.OrderBy(x => x.SortIndexGlobal), (x, y) => ReferenceEquals(x, y)).All(x => x))
                // nothing to do here if the list is already in sync.
                return;

            foreach (var (archiveNodePoco, index) in newOrder.WithIndex())
                archiveNodePoco.SortIndexGlobal = index + 1;
        }

        /// <summary>
        /// Uses the same ChildrenSorted pre-order as AllOrdered.
        /// </summary>
        private void UpdateSortIndexGlobal()
        {
            UpdateSortIndexGlobal(PreOrderList(RootNode, n => n.ChildrenSorted));
        }
    }
}
