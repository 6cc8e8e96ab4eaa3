/*
 * Runs several match operations one after another as a single operation; an empty array does
 * nothing.
 */
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using static JALRINIX.Common.Services.Impl.AlphascheinService;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    public class MultiPassMatch : IMatchOp
    {
        private readonly IMatchOp[] _innerOps;
        public MultiPassMatch(params IMatchOp[] innerOps)
        {
            _innerOps = innerOps ?? throw new ArgumentNullException(nameof(innerOps));
        }

        public void Execute(IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections,
            IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections)
        {
            // Ops run in array order on the same two sequences, so changes an earlier op makes are
            // visible to later ones.
            foreach (var op in _innerOps)
            {
                op.Execute(alphaPositionsCollections, wePositionsCollections);
            }
        }
    }
}
