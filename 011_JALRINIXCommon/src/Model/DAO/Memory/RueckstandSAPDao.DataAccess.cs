using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory RueckstandSAPDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class RueckstandSAPDao
    {
        public RueckstandSAPPoco FindOneByKey(RueckstandSAPPoco poco, bool includeRelations = true)
        {
            return _memorySource.RueckstandSAPPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<RueckstandSAPPoco> FindByKey(IEnumerable<RueckstandSAPPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.RueckstandSAPPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<RueckstandSAPPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.RueckstandSAPPocos.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.RueckstandSAPPocos.Clear();
        }

        public ICollection<RueckstandSAPPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSAPPocos.Where(x => x.Alphaschein != null && x.Alphaschein.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandSAPPoco> FindByFKeyKopf(RueckstandKopfPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSAPPocos.Where(x => x.Kopf != null && x.Kopf.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<RueckstandSAPPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            return _memorySource.RueckstandSAPPocos.Where(x => x.Vertriebsweg != null && x.Vertriebsweg.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public int Delete(IEnumerable<RueckstandSAPPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.RueckstandSAPPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Delete(RueckstandSAPPoco poco)
        {
            _memorySource.RueckstandSAPPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Insert(IEnumerable<RueckstandSAPPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public void Insert(RueckstandSAPPoco poco)
        {
            poco.Id = _currentId++;
            _memorySource.RueckstandSAPPocos.Add(poco);
        }

        public int Update(IEnumerable<RueckstandSAPPoco> pocos)
        {
            return pocos.Count(Update);
        }

        public bool Update(RueckstandSAPPoco poco)
        {
            var origPoco = _memorySource.RueckstandSAPPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public ICollection<RueckstandSAPPoco> FindUnmatchedAlphaschein()
        {
            return _memorySource.RueckstandSAPPocos.Where(x => x.Alphaschein == null).Select(x => x.Copy()).ToList();
        }
    }
}
