using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenAuftragDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenAuftragDao
    {
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            return _memorySource.AktionenAuftragPocos.RemoveAll(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey));
        }

        public AktionenAuftragPoco FindOneByKey(AktionenAuftragPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenAuftragPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenAuftragPoco> FindByKey(IEnumerable<AktionenAuftragPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenAuftragPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenAuftragPocos.Clear();
        }

        public void Delete(AktionenAuftragPoco poco)
        {
            _memorySource.AktionenAuftragPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenAuftragPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenAuftragPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public int Insert(IEnumerable<AktionenAuftragPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public int Update(IEnumerable<AktionenAuftragPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
