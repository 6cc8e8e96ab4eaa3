/*
 * Builds in-memory graphs from a node list and arc functions and sorts them topologically in
 * layers. The two Create…From methods derive one arc direction from the other; the CreateGraph
 * methods wrap each node in a node object linked to its neighbours. TopologicalSort copies its
 * input into NodeSet nodes and then strips arcs from those copies, layer by layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Collections;

namespace QUAVABEX.Graph
{
    public class Graph<T>
    {
        /// <summary>
        /// Inverts in-arcs into out-arcs: if B lists A among its in-arcs, the result for A contains
        /// B.
        /// </summary>
        public static Func<T, IEnumerable<T>> CreateOutArcsFromInArcs(
            IEnumerable<T> data,
            Func<T, IEnumerable<T>> inArcs)
        {
            var outArcs = new Dictionary<T, LinkedList<T>>();

            foreach(var node in data)
            {
                outArcs[node] = new LinkedList<T>();
            }

            foreach (var node in data)
            {
                foreach (var arc in inArcs(node))
                {
                    // An arc to a node outside data throws KeyNotFoundException here, and the
                    // returned function throws the same for an unknown node; AddFirst builds each
                    // list in reverse visit order.
                    outArcs[arc].AddFirst(node);
                }
            }

            return dataNode => outArcs[dataNode];
        }

        /// <summary>
        /// Mirror of CreateOutArcsFromInArcs: if A lists B among its out-arcs, the result for B
        /// contains A.
        /// </summary>
        public static Func<T, IEnumerable<T>> CreateInArcsFromOutArcs(
            IEnumerable<T> data,
            Func<T, IEnumerable<T>> outArcs)
        {
            var inArcs = new Dictionary<T, LinkedList<T>>();

            foreach (var node in data)
            {
                inArcs[node] = new LinkedList<T>();
            }

            foreach (var node in data)
            {
                foreach (var arc in outArcs(node))
                {
                    inArcs[arc].AddFirst(node);
                }
            }

            return dataNode => inArcs[dataNode];
        }

        public static IEnumerable<NodeSet<T>> CreateGraphNodeSetFrom(
            IEnumerable<T> data,
            Func<T, IEnumerable<T>> inArcs,
            Func<T, IEnumerable<T>> outArcs)
        {

            var graph = new Dictionary<T, NodeSet<T>>();

            //Register Nodes
            foreach (var d in data)
            {
                // Add throws on a duplicate node, and the arc step below throws
                // KeyNotFoundException for an endpoint missing from data.
                graph.Add(d, new NodeSet<T>(d));
            }

            //Register Arcs
            foreach (var d in data)
            {
                // The arc collections are hash sets, so an arc listed twice counts only once in
                // the degrees.
                graph[d].InArcs.AddRange(inArcs(d).Select(inArcFromNode => graph[inArcFromNode]));
                graph[d].OutArcs.AddRange(outArcs(d).Select(outArcToNode => graph[outArcToNode]));
            }

            return graph.Values;
        }

        /// <summary>
        /// Same construction as CreateGraphNodeSetFrom, but the linked lists keep repeated arcs and
        /// their listed order.
        /// </summary>
        public static IEnumerable<NodeLinkedList<T>> CreateGraphNodeLinkedListFrom(
            IEnumerable<T> data,
            Func<T, IEnumerable<T>> inArcs,
            Func<T, IEnumerable<T>> outArcs)
        {
            var graph = new Dictionary<T, NodeLinkedList<T>>();

            //Register Nodes
            foreach (var d in data)
            {
                graph.Add(d, new NodeLinkedList<T>(d));
            }

            //Register Arcs
            foreach (var d in data)
            {
                graph[d].InArcs.AddRange(inArcs(d).Select(inArcFromNode => graph[inArcFromNode]));
                graph[d].OutArcs.AddRange(outArcs(d).Select(outArcToNode => graph[outArcToNode]));
            }

            return graph.Values;
        }

        /// <summary>
        /// Returns the nodes with no arcs at all as the first item and the other nodes in layers as
        /// the second; every node's predecessors sit in earlier layers, and order within a layer is
        /// not defined. Example: A→B, A→C, B→D, C→D give layers {A}, {B, C}, {D}. A cycle raises
        /// ArgumentException.
        /// </summary>
        public static Tuple<IEnumerable<N>, List<IEnumerable<N>>> TopologicalSort<N>(IEnumerable<N> graph) where N : INode<T, N>
        {
            var orphanedNodes = graph.Where(n => n.InDegree == 0 && n.OutDegree == 0).ToList();
            var parallelSortedNodes = new List<IEnumerable<N>>();

            // The sort removes arcs as it goes, so it works on NodeSet copies that wrap the input
            // nodes and leaves the input's own arc collections untouched.
            var graphWithLinksSet = new HashSet<NodeSet<N>>(
                Graph<N>.CreateGraphNodeSetFrom(
                    graph.Where(n => n.InDegree != 0 || n.OutDegree != 0), 
                    n => n.InArcs,
                    n => n.OutArcs));

            if (graphWithLinksSet.Count > 0)
            {
                ICollection<NodeSet<N>> toSort = graphWithLinksSet.Where(n => n.InDegree == 0).ToList();

                foreach (var e in toSort)
                {
                    graphWithLinksSet.Remove(e);
                }

                while (graphWithLinksSet.Count > 0)
                {
                    // Nodes are still pending but none has in-degree zero, which happens when the
                    // remaining nodes lie on or behind a cycle.
                    if (toSort.Count() == 0)
                        throw new ArgumentException("Der übergebene Graph hat mindes einen Kreis.");
                    parallelSortedNodes.Add(toSort.Select(n => n.Data).ToList());

                    var toSortNext = new LinkedList<NodeSet<N>>();

                    foreach (var n in toSort)
                    {
                        foreach (var out_n in n.OutArcs)
                        {
                            // Removing the processed predecessor lowers the in-degree; a node
                            // joins the next layer once its last predecessor is gone.
                            out_n.InArcs.Remove(n);
                            if (out_n.InDegree == 0)
                            { // alle "künftigen Vorgänger" benutzt = kann in den "Abarbeiten-Topf"
                                graphWithLinksSet.Remove(out_n);
                                toSortNext.AddFirst(out_n);
                            }
                        }
                    }

                    toSort = toSortNext;
                }

                // The loop exits right after building the last layer, so that layer is added here.
                parallelSortedNodes.Add(toSort.Select(n => n.Data).ToList());
            }

            return new Tuple<IEnumerable<N>, List<IEnumerable<N>>>(orphanedNodes, parallelSortedNodes);
        }
    }

    /// <summary>
    /// Graph node that keeps its arcs in linked lists; the explicit INode members expose them as
    /// plain sequences.
    /// </summary>
    public class NodeLinkedList<T> : INode<T, NodeLinkedList<T>>
    {
        public T Data { get; set; }
        public LinkedList<NodeLinkedList<T>> InArcs { get; set; }

        IEnumerable<NodeLinkedList<T>> INode<T, NodeLinkedList<T>>.InArcs => InArcs;
        public LinkedList<NodeLinkedList<T>> OutArcs { get; set; }

        IEnumerable<NodeLinkedList<T>> INode<T, NodeLinkedList<T>>.OutArcs => OutArcs;

        public int InDegree => InArcs.Count;
        public int OutDegree => OutArcs.Count;

        public NodeLinkedList(T data)
        {
            Data = data;
            InArcs = new LinkedList<NodeLinkedList<T>>();
            OutArcs = new LinkedList<NodeLinkedList<T>>();
        }
    }

    /// <summary>
    /// Graph node that keeps its arcs in hash sets, so an arc exists at most once and is removed by
    /// reference to the neighbour node.
    /// </summary>
    public class NodeSet<T> : INode<T, NodeSet<T>>
    {
        public T Data { get; set; }
        public ISet<NodeSet<T>> InArcs { get; set; }

        IEnumerable<NodeSet<T>> INode<T, NodeSet<T>>.InArcs => InArcs;
        public ISet<NodeSet<T>> OutArcs { get; set; }

        IEnumerable<NodeSet<T>> INode<T, NodeSet<T>>.OutArcs => OutArcs;

        public int InDegree => InArcs.Count;
        public int OutDegree => OutArcs.Count;

        public NodeSet(T data)
        {
            Data = data;
            InArcs = new HashSet<NodeSet<T>>();
            OutArcs = new HashSet<NodeSet<T>>();
        }
    }
}
