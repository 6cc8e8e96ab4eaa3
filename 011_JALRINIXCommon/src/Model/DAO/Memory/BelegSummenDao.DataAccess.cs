using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory BelegSummenDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class BelegSummenDao
    {
        public ICollection<BelegSummenPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            return _memorySource.BelegSummenPocos.Where(x => x.Gutschrift != null && x.Gutschrift.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegSummenPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            return _memorySource.BelegSummenPocos.Where(x => x.Rechnung != null && x.Rechnung.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<BelegSummenPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            return _memorySource.BelegSummenPocos.Where(x => x.Tageslieferschein != null && x.Tageslieferschein.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public BelegSummenPoco FindOneByKey(BelegSummenPoco poco, bool includeRelations = true)
        {
            return _memorySource.BelegSummenPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<BelegSummenPoco> FindByKey(IEnumerable<BelegSummenPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.BelegSummenPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public ICollection<BelegSummenPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.BelegSummenPocos.Select(x => x.Copy()).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.BelegSummenPocos.Clear();
        }

        public void Delete(BelegSummenPoco poco)
        {
            _memorySource.BelegSummenPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<BelegSummenPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.BelegSummenPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public bool Update(BelegSummenPoco poco)
        {
            var origPoco = _memorySource.BelegSummenPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<BelegSummenPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
