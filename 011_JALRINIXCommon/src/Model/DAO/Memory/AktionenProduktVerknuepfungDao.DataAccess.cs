using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenProduktVerknuepfungDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenProduktVerknuepfungDao
    {
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            return _memorySource.AktionenProduktVerknuepfungPocos.RemoveAll(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey));
        }

        public AktionenProduktVerknuepfungPoco FindOneByKey(AktionenProduktVerknuepfungPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenProduktVerknuepfungPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenProduktVerknuepfungPoco> FindByKey(IEnumerable<AktionenProduktVerknuepfungPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenProduktVerknuepfungPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenProduktVerknuepfungPocos.Clear();
        }

        public void Delete(AktionenProduktVerknuepfungPoco poco)
        {
            _memorySource.AktionenProduktVerknuepfungPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenProduktVerknuepfungPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenProduktVerknuepfungPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public void Insert(AktionenProduktVerknuepfungPoco poco)
        {
            // Next id is one past the highest stored id, starting at 1.
            poco.Id = (_memorySource.AktionenProduktVerknuepfungPocos.Any() ? _memorySource.AktionenProduktVerknuepfungPocos.Max(x => x.Id) : 0) + 1;
            _memorySource.AktionenProduktVerknuepfungPocos.Add(poco);
        }

        public int Insert(IEnumerable<AktionenProduktVerknuepfungPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public bool Update(AktionenProduktVerknuepfungPoco poco)
        {
            var origPoco = _memorySource.AktionenProduktVerknuepfungPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;
            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<AktionenProduktVerknuepfungPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
