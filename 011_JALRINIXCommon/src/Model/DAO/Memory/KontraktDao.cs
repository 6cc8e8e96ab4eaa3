/*
 * Keeps KontraktPoco records in the KontraktPocos list of a shared IMemorySource instead of a
 * database. The constructor seeds an id counter from that list and Insert draws ids from it.
 * ReadAll hands out copies, while Update and the session lookup work on the stored instances.
 */
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class KontraktDao : IKontraktDao
    {
        private IMemorySource _memorySource;
        private int _currentId;

        public KontraktDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            // If the stored ids are 3 and 7, the counter starts at 8. An empty list leaves it at
            // 0, which is raised to 1 below.
            if(_memorySource.KontraktPocos.Any())
                _currentId = _memorySource.KontraktPocos.Max(m => m.Id) + 1;
            if (_currentId < 1)
                _currentId = 1;

        }

        public ICollection<KontraktPoco> ReadAll(bool includeRelations = true)
        {
            // Each entry goes through Copy(), so callers who change the result do not touch the
            // stored list.
            return _memorySource.KontraktPocos.Select(a => a.Copy()).ToList();
        }


        public KontraktPoco FindOneByKey(KontraktPoco poco, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPoco> FindByKey(IEnumerable<KontraktPoco> primaryKeys, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new System.NotImplementedException();
        }

        public void Insert(KontraktPoco poco)
        {
            // The caller's own object gets the id and is added, so the caller keeps a live
            // reference to the stored entry.
            poco.Id = _currentId++;
            _memorySource.KontraktPocos.Add(poco);
        }


        public int Insert(IEnumerable<KontraktPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public bool Update(KontraktPoco poco)
        {
            // Matches by EqualsKey. The stored instance stays in the list and is passed to
            // CopyIntoInternal rather than being replaced by poco; with no match the method
            // returns false.
            var origPoco = _memorySource.KontraktPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;

            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<KontraktPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public void Delete(KontraktPoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Delete(IEnumerable<KontraktPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Unlike ReadAll, this returns the stored instances, not copies.
            return _memorySource.KontraktPocos.Where(k => k.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new System.NotImplementedException();
        }




    }
}
