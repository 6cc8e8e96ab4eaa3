/*
 * Describes a graph node carrying data of T, with incoming and outgoing nodes of type N and their
 * counts.
 */
using System.Collections.Generic;

namespace QUAVABEX.Graph {
    public interface INode <T, N> where N: INode <T, N> {
        T Data { get; }
        IEnumerable <N> InArcs { get; }
        IEnumerable <N> OutArcs { get; }
        int InDegree { get; }
        int OutDegree { get; }
    }
}
