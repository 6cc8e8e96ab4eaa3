/*
 * Searches for a placement of two-dimensional items into two-dimensional bins, where each
 * placement leaves the bin's leftover space open for further items. The search is depth-first
 * branching over immutable BranchNode states. CreateRootNode merges duplicate vectors and
 * precomputes which spaces each item weight fits into, and Prune applies forced assignments until
 * none are left. Run pops a node, lets a branching rule choose a weight and a space, and splits
 * the node into an assign child and a blacklist child, pruning both before they are pushed. Each
 * node stores only its own step's assignments, so the full list is rebuilt through Parent links,
 * and ApplyAllAssignments maps it back onto the caller's objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QUAVABEX.Collections;
using JetBrains.Annotations;

namespace QUAVABEX.Search
{
    /// <summary>
    /// Each instance is single-use: the constructor fills the stack and Run consumes it. Once Run
    /// has returned, later calls return the same solution or best unsolvable node without searching
    /// again.
    /// </summary>
    public class MultipleSubsetSumSolver
    {
        /// <summary>
        /// Static and writable, so replacing it changes the rule for every solver built later with
        /// the shorter constructor. Each of the four Branch* methods below fits this signature.
        /// </summary>
        public static Func<BranchNode, BranchingResult> DefaultBranching = BranchMaxCommodityMinCapacity;
        /// <summary>
        /// Returns true when the first assignment list should replace the current best unsolvable
        /// node. Run passes the new node's list first.
        /// </summary>
        public Func<ImmutableArray<(Vector2D assign, Vector2D capacity, int count)>, ImmutableArray<(Vector2D assign, Vector2D capacity, int count)>, bool>
               DefaultIsUnsolvableBetterThan { get; } = IsUnsolvableBetterThan;
        
        /// <summary>
        /// For a popped node, picks the commodity to branch on, the capacity space to try and which
        /// child to explore first.
        /// </summary>
        [NotNull] private readonly Func<BranchNode, BranchingResult> _branchingRule;
        
        private readonly ProblemData _data;
        [NotNull] private readonly BranchNode _root;
        /// <summary>
        /// Depth-first work list. Only nodes that are neither solved nor unsolvable stay on it, so
        /// every popped node has at least one commodity and each commodity has at least one
        /// candidate.
        /// </summary>
        [NotNull] private readonly Stack<BranchNode> _todo;
        /// <summary>
        /// Holds every created node in creation order, but only when storeAllNodes was requested;
        /// otherwise it is null.
        /// </summary>
        [CanBeNull] private readonly LinkedList<BranchNode> _allNodes;
        /// <summary>
        /// Starts as the root, which marks that no unsolvable node has been recorded yet.
        /// BestUnsolvable turns that case into null unless the root itself is unsolvable.
        /// </summary>
        [NotNull] private BranchNode _bestUnsolvable;
        /// <summary>
        /// Set once a node without commodities is found. Run returns it at once on any later call.
        /// </summary>
        [CanBeNull] private BranchNode _solution;
        
        public MultipleSubsetSumSolver(ProblemData data, bool storeAllNodes = false)
        : this(data, DefaultBranching, storeAllNodes)
        { }

        public MultipleSubsetSumSolver(ProblemData data, [NotNull] Func<BranchNode, BranchingResult> branchingRule, bool storeAllNodes = false)
        {
            _branchingRule = branchingRule ?? throw new ArgumentNullException(nameof(branchingRule));
            _data = data;
            // The unpruned root is kept so that BestUnsolvable can tell whether _bestUnsolvable
            // was ever replaced.
            _root = CreateRootNode(data);
            _bestUnsolvable = _root;
            // Prune returns the same reference when no forced assignment applies, so a reference
            // comparison shows whether a new node was made. A pruned root keeps the root's null
            // Parent and carries all forced assignments itself.
            var pruned = Prune(_root);
            var push_pruned = !ReferenceEquals(_root, pruned);
            _todo = new Stack<BranchNode>();
            _todo.Push(push_pruned 
                           ? pruned                                             // prune the root node
                           : _root);
            _allNodes = storeAllNodes
                            ? new LinkedList<BranchNode>()
                            : null;
            _allNodes?.AddLast(_root);
            if(push_pruned)
                _allNodes?.AddLast(pruned);
            // If pruning alone finished or doomed the search, the stack is emptied so that Run
            // does no branching. Run then returns the solution, or falls through to
            // BestUnsolvable.
            if (pruned.Solution)
            {
                _solution = pruned;
                _todo.Clear();
            }
            else if (pruned.Unsolvable)
            {
                _bestUnsolvable = pruned;
                _todo.Clear();
            }
        }
        /// <summary>
        /// Returns the first node found without commodities, or BestUnsolvable once the stack is
        /// empty. Cancellation is checked only between iterations while work remains, and throws
        /// OperationCanceledException. A general Exception is thrown when BestUnsolvable is null.
        /// </summary>
        public BranchNode Run(CancellationToken ct)
        {
            if (_solution != null)
                return _solution;
            
            while (_todo.Count > 0)
            {
                var node = _todo.Pop();
                var branching = _branchingRule(node);
                // branching.capacity is only a space vector; the indexer fetches the Capacity
                // entry that holds its bin count, and it throws if the rule picked a space that is
                // not present.
                var capacity = node.Capacities[branching.capacity];
                
                // The assign child puts one item into one bin of that space; the blacklist child
                // forbids this weight from that space instead. Between them the two children cover
                // every outcome of the pairing.
                var (assign, blacklist) = node.Branch(branching.commodityIdx, branching.commodity, capacity);
                
                // pruning for both new nodes
                var assignP    = Prune(assign);
                // Pruning here means forced moves are taken before a child is judged as solved,
                // unsolvable or worth pushing.
                var blacklistP = Prune(blacklist);

                // order child-nodes according to the tendency
                var permutated = branching.preferBlacklisted
                                     ? (new[] { blacklistP, assignP })
                                     : (new[] { assignP, blacklistP });
                // Solution and Unsolvable are read once here, which also fills the node's cached
                // _unsolvable flag.
                var perm = permutated.Select(n => (n, n.Solution, n.Unsolvable)).ToImmutableArray();
                
                // Nodes are logged in preferred order but pushed in reverse through index
                // Length-1-i, so the preferred child ends on top of the stack. Example: with
                // preferBlacklisted false, perm is [assign, blacklist]; i=0 pushes blacklist, i=1
                // pushes assign, so assign is popped next.
                for (int i = 0; i < perm.Length; i++)
                {
                    _allNodes?.AddLast(perm[i].n);
                    
                    var (n, solved, unsolv) = perm[perm.Length - 1 - i];
                    if (unsolv)
                    {
                        // Unsolvable children are never pushed; they only compete for
                        // _bestUnsolvable, judged by their full assignment histories.
                        if (DefaultIsUnsolvableBetterThan(n.GetAllAssignments(), _bestUnsolvable.GetAllAssignments()))
                            _bestUnsolvable = n;
                    }
                    else if (!solved)
                        _todo.Push(n);
                }

                // handle solution
                foreach (var (n, solved, unsolv) in perm)
                {
                    // Solved children are checked only after both children were logged and
                    // handled. If both are solved, the preferred one is returned.
                    if (solved)
                        return _solution = n;
                }
                
                // only cancel when there still might be viable nodes
                if (_todo.Count > 0)
                    ct.ThrowIfCancellationRequested();
            }

            // Reached only when the stack ran empty without a solution.
            return BestUnsolvable 
                ?? throw new Exception("It's a trap!");
        }
        /// <summary>
        /// Throws when storeAllNodes was false at construction, since no list was kept.
        /// </summary>
        public IEnumerable<BranchNode> GetAllNodes()
            => _allNodes 
                ?? throw new InvalidOperationException(
                    $"At construction time it was not requested to store all nodes, therefore they cannot be retrieved.");
        
        /// <summary> Best (among least unassigned commodities) unsolved node. Known after Run() returned. </summary>
        [CanBeNull]
        public BranchNode BestUnsolvable => !ReferenceEquals(_bestUnsolvable, _root) || _root.Unsolvable
                                             ? _bestUnsolvable
                                             : null;

        /// <summary>
        /// Overload taking a node; it gathers that node's full assignment history from the Parent
        /// chain.
        /// </summary>
        public static SpecificProblemSolution<CommodityT, CapacityT> ApplyAllAssignments<CommodityT, CapacityT>
        (
            [NotNull] BranchNode                   node
        ,   [NotNull] IEnumerable<CommodityT>      commodity
        ,   Func<CommodityT, Vector2D>             getWeight
        ,   [NotNull] IEnumerable<CapacityT>       capacity
        ,   Func<CapacityT, Vector2D>              getSpace
        ,   bool                                   preferAlreadyUsedCapacities
        )
            => ApplyAllAssignments(node.GetAllAssignments(), commodity, getWeight, capacity, getSpace, preferAlreadyUsedCapacities);

        /// <summary>
        /// Turns vector-level assignments into pairs of caller objects. Commodities and capacities
        /// are grouped by their mapped vector, and an assignment with count c takes c capacity
        /// objects and c commodity objects from the matching groups. A capacity with space left is
        /// filed in remaining under its leftover vector, so a later assignment to that smaller
        /// space can reuse the same object. preferAlreadyUsedCapacities decides which dictionary is
        /// searched first when both hold the needed vector.
        /// </summary>
        internal static SpecificProblemSolution<CommodityT, CapacityT> ApplyAllAssignments<CommodityT, CapacityT>
        (
            ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)> assignments
        ,   [NotNull] IEnumerable<CommodityT>      commodity
        ,   Func<CommodityT, Vector2D>             getWeight
        ,   [NotNull] IEnumerable<CapacityT>       capacity
        ,   Func<CapacityT, Vector2D>              getSpace
        ,   bool                                   preferAlreadyUsedCapacities
        )
        {
            // Objects with equal mapped weight are interchangeable. Each list keeps input order
            // and allows cheap removal from the front.
            var commodities = commodity
                                  .GroupBy(getWeight)
                                  .ToDictionary(g => g.Key, g => new LinkedList<CommodityT>(g));
            var capacities  = capacity
                                  .GroupBy(getSpace)
                                  .ToDictionary(g => g.Key, g => new LinkedList<CapacityT>(g));
            // Capacity objects already used once, keyed by the space they still have free.
            var remaining   = new Dictionary<Vector2D, LinkedList<CapacityT>>();
            var lookupOrder = preferAlreadyUsedCapacities
                                  ? new[] { remaining, capacities }
                                  : new[] { capacities, remaining };
            // Presized to one entry per placed item.
            var result = new List<(CommodityT, CapacityT)>(assignments.Sum(a => a.count));

            foreach (var ass in assignments)
            {
                for (int n = 0; n < ass.count; n++)
                {
                    // ContainsKey is a reliable test because DequeueAndRemoveIfEmpty drops empty
                    // lists. A null source means neither dictionary has an object of that space
                    // left.
                    var source = lookupOrder.FirstOrDefault(d => d.ContainsKey(ass.capacity));
                    if (source == null)
                        throw new ArgumentException("Should not happen since we have checked, that the capacities and commodities match the root node.");

                    var cap  = DequeueAndRemoveIfEmpty(source, ass.capacity);
                    // Example: capacity (5,5) with commodity (2,3) leaves rest (3,2), so the
                    // object is filed under remaining[(3,2)]. A later assignment of (3,2) into
                    // space (3,2) takes it back out, and with rest Zero it is not filed again.
                    var rest = ass.capacity - ass.commodity;
                    if (rest != Vector2D.Zero)
                        DictionaryTools.GetValueOrAddNew(remaining, rest).AddLast(cap);

                    // Throws KeyNotFoundException when no object of that weight is left.
                    result.Add((DequeueAndRemoveIfEmpty(commodities, ass.commodity), cap));
                }
            }

            // Unused commodities and untouched capacities are whatever is still in the grouped
            // dictionaries. RemainingCapacities lists the partly used capacities with their free
            // space, expressed in the mapped vector units.
            return new SpecificProblemSolution<CommodityT, CapacityT>(
                       result.ToImmutableArray()
                   ,   commodities.SelectMany(x => x.Value).ToImmutableArray()
                   ,   capacities .SelectMany(x => x.Value).ToImmutableArray()
                   ,   remaining  .SelectMany(x => x.Value.Select(y => (y, x.Key))).ToImmutableArray()
                   );
        }

        /// <summary>
        /// Takes the oldest element for key and removes the key when its list becomes empty, so a
        /// present key always has at least one element. Throws KeyNotFoundException if the key is
        /// absent.
        /// </summary>
        private static E DequeueAndRemoveIfEmpty<K, E>(IDictionary<K, LinkedList<E>> dict, K key)
        {
            var list  = dict[key];
            var first = list.First.Value;
            list.RemoveFirst();
            if (list.Count == 0)
                dict.Remove(key);
            return first;
        }

        /// <summary>
        /// Branches on the commodity with the largest d1+d2 and tries the candidate with the
        /// smallest d1+d2, assign child first. Example: weights (2,3) and (4,4) sum to 5 and 8, so
        /// (4,4) is chosen; with candidates (4,5) and (6,6), summing to 9 and 12, space (4,5) is
        /// tried. The commodity's index travels with it so that AssignInternal can update the array
        /// in place.
        /// </summary>
        public static BranchingResult BranchMaxCommodityMinCapacity(BranchNode node)
        {
            var commodity = EnumerableToolsCompOps.ArgMax(node.Commodities.WithIndex(), n => n.Item1.Weight.d1 + n.Item1.Weight.d2);
            var capacity  = EnumerableToolsCompOps.ArgMin(commodity.Item1.Candidates, c => c.d1 + c.d2);
            return new BranchingResult(commodity, capacity, false);
        }
        /// <summary>
        /// Same commodity choice, but it tries the candidate with the largest d1+d2; in the example
        /// above that is (6,6).
        /// </summary>
        public static BranchingResult BranchMaxCommodityMaxCapacity(BranchNode node)
        {
            var commodity = EnumerableToolsCompOps.ArgMax(node.Commodities.WithIndex(), n => n.Item1.Weight.d1 + n.Item1.Weight.d2);
            var capacity  = EnumerableToolsCompOps.ArgMax(commodity.Item1.Candidates, c => c.d1 + c.d2);
            return new BranchingResult(commodity, capacity, false);
        }
        /// <summary>
        /// Smallest commodity by d1+d2 together with its smallest candidate by d1+d2.
        /// </summary>
        public static BranchingResult BranchMinCommodityMinCapacity(BranchNode node)
        {
            var commodity = EnumerableToolsCompOps.ArgMin(node.Commodities.WithIndex(), n => n.Item1.Weight.d1 + n.Item1.Weight.d2);
            var capacity  = EnumerableToolsCompOps.ArgMin(commodity.Item1.Candidates, c => c.d1 + c.d2);
            return new BranchingResult(commodity, capacity, false);
        }
        /// <summary>
        /// Smallest commodity by d1+d2 together with its largest candidate by d1+d2.
        /// </summary>
        public static BranchingResult BranchMinCommodityMaxCapacity(BranchNode node)
        {
            var commodity = EnumerableToolsCompOps.ArgMin(node.Commodities.WithIndex(), n => n.Item1.Weight.d1 + n.Item1.Weight.d2);
            var capacity  = EnumerableToolsCompOps.ArgMax(commodity.Item1.Candidates, c => c.d1 + c.d2);
            return new BranchingResult(commodity, capacity, false);
        }

        /// <summary>
        /// Raw problem input; duplicates and non-positive vectors are kept here and only merged or
        /// dropped by CreateRootNode.
        /// </summary>
        [DebuggerDisplay("{Name}")]
        public readonly struct ProblemData
        {
            [NotNull] public     string            Name          { get; }
            public ImmutableArray<(Vector2D Weight, int Count)> Commodities   { get; }
            public ImmutableArray<(Vector2D Space,  int Count)> Capacities    { get; }

            /// <summary>
            /// Treats each vector as a single item or bin with Count 1.
            /// </summary>
            public ProblemData
            (
                [NotNull] string name
            ,   [NotNull] IEnumerable<Vector2D> commodities
            ,   [NotNull] IEnumerable<Vector2D> capacities
            )
                : this(name
                     , commodities.Select(x => (Weight: x, Count: 1))
                     , capacities.Select(x => (Space: x, Count: 1))
                     )
            { }
            public ProblemData
            (
                [NotNull] string                           name
            ,   [NotNull] IEnumerable<(Vector2D Weight, int Count)> commodities
            ,   [NotNull] IEnumerable<(Vector2D Space,  int Count)> capacities
            )
            {
                // Only name is checked explicitly for null.
                Name          = name        ?? throw new ArgumentNullException(nameof(name));
                Commodities   = commodities.ToImmutableArray();
                Capacities    = capacities  .ToImmutableArray();
            }
        }
        /// <summary>
        /// ApplyAllAssignments' result, expressed in the caller's commodity and capacity types.
        /// </summary>
        public readonly struct SpecificProblemSolution<CommodityT,CapacityT>
        {
            public ImmutableArray<(CommodityT commodity, CapacityT capacity)> Assignments          { get; }
            /// <summary> Note: Some of them might not have the same weight/capacity. </summary>
            public ImmutableArray<CommodityT> UnusedCommodities { get; }
            /// <summary> Note: Some of them might not have the same weight/capacity. </summary>
            public ImmutableArray<CapacityT>  UnusedCapacities  { get; }
            /// <summary> Note: Refering to the provided dimensional mapper functions. </summary>
            public ImmutableArray<(CapacityT capacity, Vector2D remainingSize)> RemainingCapacities { get; }
            
            public SpecificProblemSolution
            (
                ImmutableArray<(CommodityT, CapacityT)>            assignments
            ,   ImmutableArray<CommodityT>                         unusedCommodities
            ,   ImmutableArray<CapacityT>                          unusedCapacities
            ,   ImmutableArray<(CapacityT capacity, Vector2D remainingSize)> remainingCapacities
            )
            {
                Assignments          = assignments;
                UnusedCommodities    = unusedCommodities;
                UnusedCapacities     = unusedCapacities;
                RemainingCapacities  = remainingCapacities;
            }
        }
        
        /// <summary>
        /// A branching decision: the commodity and its index in the node's Commodities, the space
        /// to try and whether Run should explore the blacklist child first.
        /// </summary>
        public readonly struct BranchingResult
        {
            public readonly int       commodityIdx;
            public readonly Commodity commodity;
            public readonly Vector2D  capacity;
            public readonly bool      preferBlacklisted;

            public BranchingResult(int commodityIdx, Commodity commodity, Vector2D capacity, bool preferBlacklisted)
            {
                this.commodityIdx = commodityIdx;
                this.commodity = commodity;
                this.capacity = capacity;
                this.preferBlacklisted = preferBlacklisted;
            }
            /// <summary>
            /// Accepts a tuple shape whose Item1 is the commodity and whose Item2 is its index.
            /// </summary>
            public BranchingResult(Tuple<Commodity, int> commodityIdx, Vector2D capacity, bool preferBlacklisted) 
                : this(commodityIdx.Item2, commodityIdx.Item1, capacity, preferBlacklisted) 
            { }
            
            /// <summary>
            /// Lets a branching rule return a plain tuple.
            /// </summary>
            public static implicit operator BranchingResult((int commodityIdx, Commodity commodity, Vector2D capacity, bool preferBlacklisted) value) 
                => new BranchingResult(value.commodityIdx, value.commodity, value.capacity, value.preferBlacklisted);
        }
        
        /// <summary>
        /// Integer pair used for weights, spaces and leftovers. Its value equality and hash make it
        /// the dictionary key throughout.
        /// </summary>
        [DebuggerDisplay("({d1}, {d2})")]
        public readonly struct Vector2D : IEquatable<Vector2D>
        {
            public static Vector2D Zero { get; } = new Vector2D(0, 0);
            
            public readonly int d1, d2;

            public Vector2D(int d1, int d2)
            {
                this.d1 = d1;
                this.d2 = d2;
            }

            public override string ToString() => $"({d1}, {d2})";
            /// <summary>
            /// Componentwise order: (2,3) fits into (3,3) but not into (3,2), and neither of (2,3)
            /// and (3,2) is less than or equal to the other.
            /// </summary>
            public bool           InAllDimensionsLeq(Vector2D rhs) => d1 <= rhs.d1 && d2 <= rhs.d2;
            public static Vector2D operator +(Vector2D lhs, Vector2D rhs) => new Vector2D(lhs.d1 + rhs.d1, lhs.d2 + rhs.d2);
            public static Vector2D operator -(Vector2D lhs, Vector2D rhs) => new Vector2D(lhs.d1 - rhs.d1, lhs.d2 - rhs.d2);
            public static Vector2D operator *(int        scalar, Vector2D rhs) => new Vector2D(scalar * rhs.d1, scalar * rhs.d2);
            public bool Equals(Vector2D other) => d1 == other.d1 && d2 == other.d2;
            public override bool Equals(object obj) => obj is Vector2D other && Equals(other);
            /// <summary>
            /// * binds before ^, so the hash is (d1*397)^d2; equal vectors always give equal
            /// hashes.
            /// </summary>
            public override int GetHashCode() => d1 * 397 ^ d2;
            public static bool operator ==(Vector2D left, Vector2D right) => left.Equals(right);
            public static bool operator !=(Vector2D left, Vector2D right) => !left.Equals(right);
        }
        /// <summary>
        /// Count identical bins that share one Space. The root sums the counts of duplicate spaces,
        /// and each node keeps one entry per space.
        /// </summary>
        [DebuggerDisplay("{Count}x {Space}")]
        public class Capacity
        {
            public readonly Vector2D Space;
            public readonly int      Count;

            public Capacity(Vector2D space, int count)
            {
                Space = space;
                Count = count;
            }
        }
        /// <summary>
        /// Count identical items that share one Weight. Candidates are the spaces this weight may
        /// still be placed into; an empty Candidates makes the owning node unsolvable.
        /// </summary>
        [DebuggerDisplay("{Count}x {Weight} with {Candidates} Candidates")]
        public class Commodity
        {
            public readonly Vector2D              Weight;
            public readonly int                   Count;
            public readonly ImmutableArray<Vector2D> Candidates;

            public Commodity(Vector2D weight, int count, ImmutableArray<Vector2D> candidates)
            {
                Weight = weight;
                Count = count;
                Candidates = candidates;
            }
        }
        /// <summary>
        /// One immutable search state. Children share unchanged collections with their parent, and
        /// Branch never modifies the node it is called on.
        /// </summary>
        public class BranchNode
        {
            /// <summary>
            /// Prune links its result past the intermediate forced steps, straight to the unpruned
            /// node's parent.
            /// </summary>
            [CanBeNull] public readonly BranchNode                                 Parent;
            
            [NotNull] public readonly ImmutableDictionary<Vector2D, Capacity>      Capacities;
            public readonly ImmutableArray<Commodity>                              Commodities;
            /// <summary>
            /// For each weight, the spaces it must not take in this subtree. AssignInternal checks
            /// it whenever a leftover space newly appears.
            /// </summary>
            [NotNull] public readonly ImmutableDictionary<Vector2D, ImmutableHashSet<Vector2D>> Blacklisted;

            /// <summary>
            /// Only the assignments made by this node's own step, each placing count items into
            /// count bins; GetAllAssignments rebuilds the whole history.
            /// </summary>
            public readonly ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)> Assignments;
            private         bool?                                           _unsolvable;
            /// <summary>
            /// Computed on first read and cached in _unsolvable. It is true as soon as any
            /// commodity has no candidate left, because that commodity can then never be placed.
            /// </summary>
            public bool  Unsolvable => _unsolvable ?? ((_unsolvable = Commodities.Any(c => c.Candidates.Length == 0)) ?? false);
            /// <summary>
            /// True when no item is left to place.
            /// </summary>
            public bool  Solution   => Commodities.Length == 0;

            internal BranchNode
            (
                [CanBeNull] BranchNode                                 parent
            ,   [NotNull] ImmutableDictionary<Vector2D, Capacity>      capacities
            ,   ImmutableArray<Commodity>                              commodities
            ,   [NotNull] ImmutableDictionary<Vector2D, ImmutableHashSet<Vector2D>> blacklisted
            ,   ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)> assignments
            )
            {
                Parent           = parent;
                Capacities       = capacities;
                Commodities      = commodities;
                Blacklisted      = blacklisted;
                Assignments      = assignments;
            }

            public (BranchNode assign, BranchNode blacklist) Branch(int commodityIdx, Commodity commodity, QUAVABEX.Search.MultipleSubsetSumSolver.Capacity capacity)
                => (Assign(commodityIdx, commodity, capacity), Blacklist(commodityIdx, commodity, capacity));
            public BranchNode Assign(int commodityIdx , Commodity             commodity, QUAVABEX.Search.MultipleSubsetSumSolver.Capacity capacity)
                => AssignInternal(commodityIdx, commodity, capacity, 1);
            public BranchNode Blacklist(int commodityIdx, Commodity commodity, QUAVABEX.Search.MultipleSubsetSumSolver.Capacity capacity) 
                => BlacklistInternal(commodityIdx, commodity, capacity);
            
            /// <summary>
            /// Single throws unless exactly one commodity in this node has that weight, and the
            /// Capacities indexer throws if the space is absent.
            /// </summary>
            internal BranchNode AssignInternal(Vector2D commodity, Vector2D capacity, int count)
            {
                var comm_i = Commodities.Single(x => x.Weight == commodity);
                return AssignInternal(Commodities.IndexOf(comm_i), comm_i, Capacities[capacity], count);
            }
            /// <summary>
            /// Places count items of commodity into count bins of capacity; the weight must fit the
            /// space and count must not exceed either Count. The space's bin count drops by count,
            /// or its entry goes when it reaches zero. The leftover space Space-Weight gains count
            /// bins, and candidate lists are rebuilt only when a space appears or disappears.
            /// </summary>
            internal BranchNode AssignInternal(int commodityIdx, Commodity commodity, Capacity capacity, int count)
            {
                var wouldRemoveCommodity     = count == commodity.Count;
                var wouldRemoveCapacity      = count == capacity.Count;
                var remainingCapacity        = capacity.Space - commodity.Weight;

                // update capacity
                var newCapacities = Capacities.ToBuilder();
                if (wouldRemoveCapacity)   newCapacities.Remove(capacity.Space);
                else                       newCapacities[capacity.Space] = new Capacity(capacity.Space, capacity.Count - count);

                // add remaining capacity
                var matchesPerfectly = false;
                if (Vector2D.Zero != remainingCapacity)
                {
                    // Example: (5,5) minus (2,3) leaves (3,2). If (3,2) is not yet a key,
                    // newCapCount = 0+1 = count, so matchesPerfectly is true, meaning no commodity
                    // lists this new space yet.
                    var newCapCount   = (DictionaryTools.GetValueOrDefault(Capacities, remainingCapacity)?.Count ?? 0) + count;
                    matchesPerfectly  = count == newCapCount;
                    newCapacities[remainingCapacity] = new Capacity(remainingCapacity, newCapCount);
                }

                ImmutableArray<Commodity> newCommodities;
                // If no space appeared or vanished, the other commodities' candidate lists stay
                // valid and only the placed commodity changes.
                if (matchesPerfectly || wouldRemoveCapacity)
                {
                    // remove/update all commodities that wouldRemoveCapacity || matchesPerfectly
                    var builder = ImmutableArray.CreateBuilder<Commodity>(wouldRemoveCommodity ? Commodities.Length - 1 : Commodities.Length);
                    foreach (var c in Commodities)
                    {
                        var isCommodity = ReferenceEquals(c, commodity);
                        if (wouldRemoveCommodity && isCommodity)
                            continue;

                        // Position of the exhausted space in this commodity's candidates, or -1 if
                        // the space was not exhausted or not listed.
                        var removedIdx  = wouldRemoveCapacity ? c.Candidates.IndexOf(capacity.Space) : -1;
                        Commodity toAdd;
                        // A commodity gains the new leftover space only if it fits and is not
                        // blacklisted for it. If the exhausted space was listed, SetItem reuses
                        // its slot; otherwise the new space is appended. Example: after filling
                        // the last (5,5) bin with (2,3), a commodity (1,2) listing (5,5) gets
                        // (3,2) in that same slot.
                        if (matchesPerfectly && (c.Weight.InAllDimensionsLeq(remainingCapacity)))
                        {
                            if (!Blacklisted.TryGetValue(c.Weight, out var blackl) || !blackl.Contains(remainingCapacity))
                                toAdd = new Commodity(c.Weight, isCommodity 
                                                                    ? c.Count - count 
                                                                    : c.Count, removedIdx != -1
                                                                                   ? c.Candidates.SetItem(removedIdx, remainingCapacity)
                                                                                   : c.Candidates.Add(remainingCapacity));
                            else if (removedIdx != -1)
                                toAdd = new Commodity(c.Weight, isCommodity 
                                                                    ? c.Count - count 
                                                                    : c.Count, c.Candidates.RemoveAt(removedIdx));
                            else if (isCommodity)
                                toAdd = new Commodity(c.Weight, c.Count - count, c.Candidates);
                            else
                                toAdd = c;
                        }
                        else if (removedIdx != -1)
                            toAdd = new Commodity(c.Weight, isCommodity 
                                                                ? c.Count - count 
                                                                : c.Count, c.Candidates.RemoveAt(removedIdx));
                        else if (isCommodity)
                            toAdd = new Commodity(c.Weight, c.Count - count, c.Candidates);
                        else
                            toAdd = c;

                        builder.Add(toAdd);
                    }

                    newCommodities = builder.ToImmutable();
                }
                else if (wouldRemoveCommodity)
                {
                    // RemoveAt needs commodityIdx to be commodity's position in this node's array.
                    newCommodities = Commodities.RemoveAt(commodityIdx);
                }
                else
                {
                    newCommodities = Commodities.SetItem(commodityIdx, new Commodity(commodity.Weight, commodity.Count - 1, commodity.Candidates));
                }

                // The child's Assignments holds just this step; earlier steps stay reachable
                // through the parent.
                return new BranchNode(this, newCapacities.ToImmutable(), newCommodities, Blacklisted, ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)>.Empty.Add((commodity.Weight, capacity.Space, count)));
            }
            internal BranchNode BlacklistInternal(Vector2D commodity, Vector2D capacity) 
            {
                var comm_i = Commodities.Single(x => x.Weight == commodity);
                return BlacklistInternal(Commodities.IndexOf(comm_i), comm_i, Capacities[capacity]);
            }
            /// <summary>
            /// Forbids the commodity's weight from the capacity's space in this subtree by
            /// recording the pair and removing the first occurrence of that space from its
            /// candidates. Capacities are unchanged and no assignment is added. Example: after
            /// blacklisting (2,3) from (5,5), if a later leftover re-creates (5,5), AssignInternal
            /// will not add it back to (2,3)'s candidates.
            /// </summary>
            internal BranchNode BlacklistInternal(int commodityIdx, Commodity commodity, Capacity capacity) 
            {
                var newBlacklisted = Blacklisted.SetItem(commodity.Weight, DictionaryTools.GetValueOrDefault(Blacklisted, commodity.Weight, ImmutableHashSet<Vector2D>.Empty).Add(capacity.Space));
                var newCommodities = Commodities.SetItem(commodityIdx, new Commodity(commodity.Weight, commodity.Count, commodity.Candidates.Remove(capacity.Space)));
                return new BranchNode(this, Capacities, newCommodities, newBlacklisted, ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)>.Empty);
            }

            /// <summary>
            /// The whole history, from the root down to this node.
            /// </summary>
            public ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)> GetAllAssignments()
                => GetAssignments(null);
            /// <summary>
            /// Walks Parent links from this node up to, but excluding, upToExcl; null walks to the
            /// root. AddFirst puts the oldest step first. Example: root → A (assigns x) → B
            /// (blacklist) → C (assigns y) yields [x, y].
            /// </summary>
            internal ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)> GetAssignments(BranchNode upToExcl)
            {
                var n = this;
                var lst = new LinkedList<BranchNode>();
                do
                {
                    if (n.Assignments.Length > 0)
                        lst.AddFirst(n);
                    n = n.Parent;
                } while (!ReferenceEquals(n, upToExcl));

                return lst
                        .SelectMany(x => x.Assignments)
                        .ToImmutableArray();
            }
        }

        /// <summary>
        /// Scores each list by the sum of count·(d1+d2) of placed weights and returns true only if
        /// lhs strictly beats rhs, so ties keep the current best. The loop stops as soon as rhs's
        /// partial sum reaches lhs. Example: lhs scores 10 and rhs has items worth 4 and 7; after 4
        /// it continues, after 11 it returns false. An empty rhs gives 10 &gt; 0, so true.
        /// </summary>
        private static bool IsUnsolvableBetterThan(
                ImmutableArray<(Vector2D assign, Vector2D capacity, int count)> lhs
            ,   ImmutableArray<(Vector2D assign, Vector2D capacity, int count)> rhs)
        {
            // only consider 'sum up' metric ( (1+1)/(2+2) > (0+0)/(1+3) < (0+1)/(4+4) )
            var sum = lhs.Sum(x => x.count * (x.assign.d1 + x.assign.d2));
            var otherSum = 0;
            foreach (var (assign, capacity, count) in rhs)
            {
                otherSum += count * (assign.d1 + assign.d2);
                
                if (sum <= otherSum)
                    return false;
            }

            return sum > otherSum;
        }

        internal static BranchNode CreateRootNode(ProblemData data) 
            => CreateRootNode(data.Commodities, data.Capacities);
        /// <summary>
        /// Drops vectors whose components are all ≤ 0, merges equal vectors by summing their counts
        /// and precomputes each weight's fitting spaces.
        /// </summary>
        internal static BranchNode CreateRootNode(IEnumerable<(Vector2D weight, int count)> commodities, IEnumerable<(Vector2D space, int count)> capacities)
        {
            var capacityDict = capacities
                                  .Where (x => !x.space.InAllDimensionsLeq(Vector2D.Zero))              // ignore impossible capacities
                                  .GroupBy(x => x.space)
                                  .ToImmutableDictionary(
                                       g => g.Key 
                                     , g => new Capacity(g.Key, g.Sum(x => x.count)));                 // merge duplicate capacities
            // Groups spaces by d1 in descending order and sorts each group by d2 in descending
            // order, so each TakeWhile below stops at the first entry that is too small.
            var caps2D   = capacityDict.Keys                                                            // 2d-sort, since we don't have a range-tree.
                                       .GroupBy   (x => x.d1)
                                       .OrderByDescending(g => g.Key)
                                       .Select    (g => (g.Key, g.OrderByDescending(x => x.d2).ToImmutableArray()))
                                       .ToImmutableArray();
            // Example: spaces (5,6), (5,2) and (3,4) form groups d1=5: [(5,6),(5,2)] and d1=3:
            // [(3,4)]. Weight (4,3) only scans the d1=5 group and stops at (5,2), so its
            // candidates are [(5,6)]. Weight (2,3) gets (5,6) and (3,4).
            var commodity = commodities
                                .Where (x => !x.weight.InAllDimensionsLeq(Vector2D.Zero))               // ignore impossible commodits
                                .GroupBy(x => x.weight)
                                .Select (g => new Commodity(
                                             g.Key
                                         ,   g.Sum(x => x.count)
                                             // pre select candidates, to minimize the duty of the branching rule
                                         ,   caps2D.TakeWhile(cap => cap.Item1 >= g.Key.d1)
                                                   .SelectMany(x => x.Item2.TakeWhile(cap => cap.d2 >= g.Key.d2))
                                                   .ToImmutableArray()
                                         ))
                                .ToImmutableArray();
            
            return new BranchNode(null, capacityDict
                                 ,     commodity, ImmutableDictionary<Vector2D, ImmutableHashSet<Vector2D>>.Empty, ImmutableArray<(Vector2D commodity, Vector2D capacity, int count)>.Empty);
        }
        /// <summary>
        /// Alternates both forced-move passes until a full round changes nothing; each pass returns
        /// the same reference when it applies nothing. The resulting chain is then collapsed into a
        /// single node.
        /// </summary>
        internal static BranchNode Prune(BranchNode initialNode)
        {
            var node = initialNode;
            var progress = true;
            while (progress)
            {
                progress = false;
                var nxt = PrunePerfectMatches(node);
                progress = progress || !ReferenceEquals(nxt, node);
                node = nxt;
                nxt = PruneSingleCandidate(node);
                progress = progress || !ReferenceEquals(nxt, node);
                node = nxt;
            }

            // fix assignments of nodes included in pruning steps
            if (!ReferenceEquals(node, initialNode))
            {
                // Collecting up to initialNode.Parent, exclusive, includes initialNode's own step
                // as well as every forced one. The new node therefore keeps the full history while
                // the intermediate nodes leave the Parent chain.
                var newAss = node.GetAssignments(initialNode.Parent);
                node = new BranchNode(initialNode.Parent, node.Capacities, node.Commodities, node.Blacklisted, newAss);
            }

            return node;
        }
        /// <summary>
        /// A candidate equal to the weight fills bins exactly with no leftover, so min(item count,
        /// bin count) items are placed in one step. Example: 3 items and 2 bins of (2,2) place 2
        /// items; the bins run out, and the last item loses (2,2) as a candidate.
        /// </summary>
        private static BranchNode PrunePerfectMatches(BranchNode node)
        {
            var progress = true;
            while (progress)
            {
                progress = false;
                // ToList takes a snapshot, and break restarts the scan on the new node, since
                // indices and candidate lists may have changed.
                foreach (var (commodity, i) in node.Commodities.WithIndex().ToList())
                    if (commodity.Candidates.Any(c => c == commodity.Weight))
                    {
                        var capacity = node.Capacities[commodity.Weight];
                        var count    = Math.Min(commodity.Count, capacity.Count);
                        node = node.AssignInternal(i, commodity, capacity, count);
                        progress = true;
                        break;
                    }
            }

            return node;
        }
        /// <summary>
        /// A commodity with exactly one candidate has no choice, so one item is placed there per
        /// step; the loop repeats while this still holds.
        /// </summary>
        private static BranchNode PruneSingleCandidate(BranchNode node)
        {
            var progress = true;
            while (progress)
            {
                progress = false;
                foreach (var (commodity, i) in node.Commodities.WithIndex().ToList())
                    if (commodity.Candidates.Length == 1)
                    {
                        node = node.AssignInternal(i, commodity, node.Capacities[commodity.Candidates[0]], 1);
                        progress = true;
                        break;
                    }
            }

            return node;
        }
        [Obsolete("Most likely not worth it, since it is quite expensive to compute. At present state it is also untested.")]
        private static BranchNode PruneSingleCommodity(BranchNode node)
        {
            var progress = true;
            while (progress)
            {
                progress = false;
                // Every space starts unclaimed. The first commodity naming a space claims it, and
                // a second removes the key, so later commodities do not find it either.
                var candidates = node.Capacities.Keys.ToDictionary(x => x, x => (commodity: default(Commodity), idx: -1));
                foreach (var (commodity, i) in node.Commodities.WithIndex())
                {
                    foreach (var c in commodity.Candidates)
                    {
                        if (candidates.TryGetValue(c, out var entry))
                        {
                            if (entry.commodity == null) candidates[c] = (commodity, i);
                            else                         candidates.Remove(c);
                        }
                    }
                }

                // Spaces that no commodity named are removed.
                foreach (var rm in candidates.Where(kv => kv.Value.commodity == null).ToList())
                    candidates.Remove(rm.Key);
                
                if (candidates.Count > 0)
                {
                    // Only the first claim is used, because the node changes and the claims must
                    // be recomputed.
                    var first = candidates.First();
                    candidates.Remove(first.Key);
                    node = node.AssignInternal(
                          first.Value.idx
                        , first.Value.commodity
                        , node.Capacities[first.Key]
                        , 1
                        );
                    progress = true;
                }
            }

            return node;
        }
    }
}
