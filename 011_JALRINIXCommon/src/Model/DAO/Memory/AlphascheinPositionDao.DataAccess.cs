using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AlphascheinPositionDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AlphascheinPositionDao
    {
        public ICollection<AlphascheinPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AlphascheinPositionPocos.Where(x => x.FreigegebenDurch != null && x.FreigegebenDurch.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AlphascheinPositionPocos.Clear();
        }
    }
}
