using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory RueckstandSessionDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class RueckstandSessionDao
    {
        public RueckstandSessionPoco FindOneByKey(RueckstandSessionPoco poco, bool includeRelations = true)
        {
            return _memorySource.RueckstandSessionPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<RueckstandSessionPoco> FindByKey(IEnumerable<RueckstandSessionPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.RueckstandSessionPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.RueckstandSessionPocos.Clear();
        }

        public ICollection<RueckstandSessionPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSessionPocos.Where(x => x.AngelegtVon != null && x.AngelegtVon.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandSessionPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSessionPocos.Where(x => x.ErledigtVon != null && x.ErledigtVon.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandSessionPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSessionPocos.Where(x => x.RekoLieferant != null && x.RekoLieferant.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandSessionPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSessionPocos.Where(x => x.Vertriebsweg != null && x.Vertriebsweg.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public int Delete(IEnumerable<RueckstandSessionPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.RueckstandSessionPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Delete(RueckstandSessionPoco poco)
        {
            _memorySource.RueckstandSessionPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Insert(IEnumerable<RueckstandSessionPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public int Update(IEnumerable<RueckstandSessionPoco> pocos)
        {
            return pocos.Count(Update);
        }

        public bool Update(RueckstandSessionPoco poco)
        {
            var origPoco = _memorySource.RueckstandSessionPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }
    }
}
