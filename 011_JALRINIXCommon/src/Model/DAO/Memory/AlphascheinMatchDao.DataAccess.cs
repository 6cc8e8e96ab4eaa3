using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AlphascheinMatchDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AlphascheinMatchDao
    {
        public ICollection<AlphascheinMatchPoco> FindByKey(IEnumerable<AlphascheinMatchPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AlphascheinMatchPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AlphascheinMatchPocos.Clear();
        }
    }
}
