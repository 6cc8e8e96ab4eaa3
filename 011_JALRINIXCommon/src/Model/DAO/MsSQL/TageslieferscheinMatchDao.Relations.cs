using System.Collections.Generic;
using System.Linq;

using JALRINIX.Common.Model.Poco;


namespace JALRINIX.Common.Model.DAO.MsSQL
{
    public sealed partial class TageslieferscheinMatchDao
    {
        /// <summary>
        /// Perform any post record reading processing of relations.
        /// </summary>
        /// <param name="result">The TageslieferscheinMatchPoco collection that was built from database records.</param>
        /// <param name="includeRelations">Whether or not to include relations during the post processing.</param>
        /// <returns>The 'result' collection unchanged, as this table has no one-to-many relations.</returns>
        private List<TageslieferscheinMatchPoco> ReadAllFromCmdPostProcessRelations(List<TageslieferscheinMatchPoco> result, bool includeRelations)
        {
            // Returns the same list instance. Callers get the list built by ReadAllFromCmd itself,
            // not a copy.
            return result;
        }
    }
}
