using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory WareneingangPositionDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class WareneingangPositionDao
    {
        public ICollection<WareneingangPositionPoco> FindByKey(IEnumerable<WareneingangPositionPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.WareneingangPositionPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.WareneingangPositionPocos.Clear();
        }

        public void Insert(WareneingangPositionPoco poco)
        {
            // Next id is one past the highest stored id, starting at 1.
            poco.Id = (_memorySource.WareneingangPositionPocos.Any() ? _memorySource.WareneingangPositionPocos.Max(x => x.Id) : 0) + 1;
            _memorySource.WareneingangPositionPocos.Add(poco);
        }
    }
}
