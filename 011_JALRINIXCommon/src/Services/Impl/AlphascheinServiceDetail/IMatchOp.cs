/*
 * Declares one matching operation that runs over grouped Alphaschein-position and
 * Wareneingang-position match collections.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.Impl.AlphascheinServiceDetail
{
    public interface IMatchOp
    {
        void Execute(
            // in
            IEnumerable<ICollection<AlphascheinMatchPoco>> alphaPositionsCollections,
            IEnumerable<ICollection<AlphascheinMatchPoco>> wePositionsCollections);
    }
}
