using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access members of the in-memory AktionenAuftragRabattDao over the shared memory source; reads return
    /// copies, writes change the stored records.
    /// </summary>
    public partial class AktionenAuftragRabattDao
    {
        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            return _memorySource.AktionenAuftragRabattPocos.RemoveAll(x => x.ZuAktionenSession != null && x.ZuAktionenSession.EqualsKey(foreignKey));
        }

        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenAuftrag(AktionenAuftragPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenAuftragRabattPocos.Where(x => x.ZuAktionenAuftrag != null && x.ZuAktionenAuftrag.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenAuftragRabattPocos.Where(x => x.ZuKontrakt != null && x.ZuKontrakt.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AktionenAuftragRabattPocos.Where(x => x.ZuKontraktPosition != null && x.ZuKontraktPosition.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }

        public AktionenAuftragRabattPoco FindOneByKey(AktionenAuftragRabattPoco poco, bool includeRelations = true)
        {
            return _memorySource.AktionenAuftragRabattPocos.SingleOrDefault(x => x.EqualsKey(poco))?.Copy();
        }

        public ICollection<AktionenAuftragRabattPoco> FindByKey(IEnumerable<AktionenAuftragRabattPoco> primaryKeys, bool includeRelations = true)
        {
            return primaryKeys.Select(pk => _memorySource.AktionenAuftragRabattPocos.SingleOrDefault(x => x.EqualsKey(pk))?.Copy()).Where(x => x != null).ToList();
        }

        public void DeleteAll()
        {
            _memorySource.AktionenAuftragRabattPocos.Clear();
        }

        public void Delete(AktionenAuftragRabattPoco poco)
        {
            _memorySource.AktionenAuftragRabattPocos.RemoveAll(x => x.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            return pocos.Sum(poco => _memorySource.AktionenAuftragRabattPocos.RemoveAll(x => x.EqualsKey(poco)));
        }

        public int Insert(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            var count = 0;
            foreach (var poco in pocos)
            {
                Insert(poco);
                count++;
            }
            return count;
        }

        public int Update(IEnumerable<AktionenAuftragRabattPoco> pocos)
        {
            return pocos.Count(Update);
        }
    }
}
