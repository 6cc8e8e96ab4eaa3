using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory RueckstandSAPInfoDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class RueckstandSAPInfoDao
    {
        public RueckstandSAPInfoPoco FindOneByKey(RueckstandSAPInfoPoco poco, bool includeRelations = true)
        {
            return _memorySource.RueckstandSAPInfoPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<RueckstandSAPInfoPoco> FindByKey(IEnumerable<RueckstandSAPInfoPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.RueckstandSAPInfoPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<RueckstandSAPInfoPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.RueckstandSAPInfoPocos.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.RueckstandSAPInfoPocos.Clear();
        }

        public ICollection<RueckstandSAPInfoPoco> FindByFKeyKopf(RueckstandSAPPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSAPInfoPocos.Where(x => x.Kopf != null && x.Kopf.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public int Delete(IEnumerable<RueckstandSAPInfoPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.RueckstandSAPInfoPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Delete(RueckstandSAPInfoPoco poco)
        {
            _memorySource.RueckstandSAPInfoPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Insert(IEnumerable<RueckstandSAPInfoPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public void Insert(RueckstandSAPInfoPoco poco)
        {
            poco.Id = _currentId++;
            _memorySource.RueckstandSAPInfoPocos.Add(poco);
        }

        public int Update(IEnumerable<RueckstandSAPInfoPoco> pocos)
        {
            return pocos.Count(Update);
        }

        public bool Update(RueckstandSAPInfoPoco poco)
        {
            var origPoco = _memorySource.RueckstandSAPInfoPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }
    }
}
