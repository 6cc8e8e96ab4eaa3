using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory RueckstandKopfDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class RueckstandKopfDao
    {
        public RueckstandKopfPoco FindOneByKey(RueckstandKopfPoco poco, bool includeRelations = true)
        {
            return _memorySource.RueckstandKopfPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<RueckstandKopfPoco> FindByKey(IEnumerable<RueckstandKopfPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.RueckstandKopfPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<RueckstandKopfPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.RueckstandKopfPocos.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.RueckstandKopfPocos.Clear();
        }

        public ICollection<RueckstandKopfPoco> FindByFKeyErledigtDurch(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandKopfPocos.Where(x => x.ErledigtDurch != null && x.ErledigtDurch.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSessionEager(RueckstandSessionPoco foreignKey)
        {
            return _memorySource.RueckstandKopfPocos.Where(x => x.ZuRueckstandSession != null && x.ZuRueckstandSession.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public int Delete(IEnumerable<RueckstandKopfPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.RueckstandKopfPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Delete(RueckstandKopfPoco poco)
        {
            _memorySource.RueckstandKopfPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Insert(IEnumerable<RueckstandKopfPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public void Insert(RueckstandKopfPoco poco)
        {
            poco.Id = _currentId++;
            _memorySource.RueckstandKopfPocos.Add(poco);
        }

        public int Update(IEnumerable<RueckstandKopfPoco> pocos)
        {
            return pocos.Count(Update);
        }

        public bool Update(RueckstandKopfPoco poco)
        {
            var origPoco = _memorySource.RueckstandKopfPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }
    }
}
