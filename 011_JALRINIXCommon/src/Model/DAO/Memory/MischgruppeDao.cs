/*
 * Keeps MischgruppePoco records in the MischgruppePocos list of a shared IMemorySource. The
 * constructor seeds an id counter from that list, and Insert draws ids from it. ReadAll returns
 * copies, while FindByFKeyZuAktionenSession filters the stored instances by session key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class MischgruppeDao : IMischgruppeDao
    {
        private IMemorySource _memorySource;
        private int _currentId;

        public MischgruppeDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            // If the highest stored id is 4, the counter starts at 5. An empty list leaves it at
            // 0, which is raised to 1 below.
            if (_memorySource.MischgruppePocos.Any())
                _currentId = _memorySource.MischgruppePocos.Max(m => m.Id) + 1;
            if (_currentId < 1)
                _currentId = 1;
        }

        public ICollection<MischgruppePoco> ReadAll(bool includeRelations = true)
        {
            // Entries are copied one by one, so callers who edit the result leave the memory
            // source unchanged.
            return _memorySource.MischgruppePocos.Select(a => a.Copy()).ToList();
        }

        public MischgruppePoco FindOneByKey(MischgruppePoco poco, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<MischgruppePoco> FindByKey(IEnumerable<MischgruppePoco> primaryKeys, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new System.NotImplementedException();
        }

        public void Insert(MischgruppePoco poco)
        {
            // The caller's object gets the next id and is stored as is, so the caller keeps a
            // reference to the stored entry.
            poco.Id = _currentId++;
            _memorySource.MischgruppePocos.Add(poco);
        }


        public int Insert(IEnumerable<MischgruppePoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public bool Update(MischgruppePoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Update(IEnumerable<MischgruppePoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public void Delete(MischgruppePoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Delete(IEnumerable<MischgruppePoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<MischgruppePoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<MischgruppePoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Compares each stored entry's ZuAktionenSession with foreignKey through EqualsKey.
            // The matching stored instances are returned, not copies.
            return _memorySource.MischgruppePocos.Where(k => k.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }


        public int UpdateEkf(IEnumerable<MischgruppePoco> pocos)
        {
            return 0;
        }

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new System.NotImplementedException();
        }
    }
}
