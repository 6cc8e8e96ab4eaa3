using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenAlternativeInSessionDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenAlternativeInSessionDao
    {
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            return _memorySource.AktionenAlternativeInSessionPocos.RemoveAll(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey));
        }

        public ICollection<AktionenAlternativeInSessionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenAlternativeInSessionPocos.Where(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public AktionenAlternativeInSessionPoco FindOneByKey(AktionenAlternativeInSessionPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenAlternativeInSessionPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenAlternativeInSessionPoco> FindByKey(IEnumerable<AktionenAlternativeInSessionPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenAlternativeInSessionPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenAlternativeInSessionPocos.Clear();
        }

        public void Delete(AktionenAlternativeInSessionPoco poco)
        {
            _memorySource.AktionenAlternativeInSessionPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenAlternativeInSessionPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public int Insert(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public int Update(IEnumerable<AktionenAlternativeInSessionPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
