/*
 * Provides in-memory storage for Beleg records: MemoryBaseDao takes the BelegPocos list and the Id
 * property through these three overrides.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class BelegDao : MemoryBaseDao<BelegPoco>, IBelegDao
    {
        public BelegDao(IMemorySource memorySource) : base(memorySource)
        {
        }

        protected override int GetId(BelegPoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(BelegPoco obj, int id)
        {
            obj.Id = id;
        }

        protected override List<BelegPoco> GetMemTable()
        {
            return MemorySource.BelegPocos;
        }
    }
}
