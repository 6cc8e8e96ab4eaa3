using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenSessionDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenSessionDao
    {
        public ICollection<AktionenSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenSessionPocos.Where(x => x.AngelegtVon != null && x.AngelegtVon.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<AktionenSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenSessionPocos.Where(x => x.ErledigtVon != null && x.ErledigtVon.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public AktionenSessionPoco FindOneByKey(AktionenSessionPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenSessionPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenSessionPoco> FindByKey(IEnumerable<AktionenSessionPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenSessionPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenSessionPocos.Clear();
        }

        public void Delete(AktionenSessionPoco poco)
        {
            _memorySource.AktionenSessionPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenSessionPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenSessionPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public int Insert(IEnumerable<AktionenSessionPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public bool Update(AktionenSessionPoco poco)
        {
            var origPoco = _memorySource.AktionenSessionPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<AktionenSessionPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
