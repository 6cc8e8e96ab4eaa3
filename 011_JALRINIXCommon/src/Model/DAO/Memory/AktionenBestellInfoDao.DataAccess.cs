using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenBestellInfoDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenBestellInfoDao
    {
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            return _memorySource.AktionenBestellInfoPocos.RemoveAll(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey));
        }

        public ICollection<AktionenBestellInfoPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenBestellInfoPocos.Where(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public AktionenBestellInfoPoco FindOneByKey(AktionenBestellInfoPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenBestellInfoPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenBestellInfoPoco> FindByKey(IEnumerable<AktionenBestellInfoPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenBestellInfoPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenBestellInfoPocos.Clear();
        }

        public void Delete(AktionenBestellInfoPoco poco)
        {
            _memorySource.AktionenBestellInfoPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenBestellInfoPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Insert(AktionenBestellInfoPoco poco)
        {
            // Next id is one past the highest stored id, starting at 1.
            poco.Id = (_memorySource.AktionenBestellInfoPocos.Any() ? _memorySource.AktionenBestellInfoPocos.Max(x => x.Id) : 0) + 1;
            _memorySource.AktionenBestellInfoPocos.Add(poco);
        }

        public int Insert(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public bool Update(AktionenBestellInfoPoco poco)
        {
            var origPoco = _memorySource.AktionenBestellInfoPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<AktionenBestellInfoPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
