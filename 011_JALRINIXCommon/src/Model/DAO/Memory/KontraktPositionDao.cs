/*
 * Keeps KontraktPositionPoco records in the KontraktPositionPocos list of a shared IMemorySource.
 * Ids come from a counter seeded in the constructor, ReadAll returns copies, and Update and the
 * session lookup act on the stored instances. UpdateLagerInfoForPzn also reads the KontraktPocos
 * list of the same source to find the contracts of a session, then changes the stock fields of the
 * matching positions.
 */
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class KontraktPositionDao : IKontraktPositionDao
    {
        
        private IMemorySource _memorySource;
        private int _currentId;

        public KontraktPositionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            // If the highest stored id is 7, the counter starts at 8. An empty list leaves it at
            // 0, which is then raised to 1.
            if (_memorySource.KontraktPositionPocos.Any())
                _currentId = _memorySource.KontraktPositionPocos.Max(m => m.Id) + 1;
            if (_currentId < 1)
                _currentId = 1;
        }


        public ICollection<KontraktPositionPoco> ReadAll(bool includeRelations = true)
        {
            // Copy() is applied per entry, so changes to the returned list stay out of the memory
            // source.
            return _memorySource.KontraktPositionPocos.Select(a => a.Copy()).ToList();
        }

        public KontraktPositionPoco FindOneByKey(KontraktPositionPoco poco, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPositionPoco> FindByKey(IEnumerable<KontraktPositionPoco> primaryKeys, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new System.NotImplementedException();
        }

        public void Insert(KontraktPositionPoco poco)
        {
            // The caller's object itself receives the id and is stored. The counter moves only
            // through this method.
            poco.Id = _currentId++;
            _memorySource.KontraktPositionPocos.Add(poco);
        }

        public int Insert(IEnumerable<KontraktPositionPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public bool Update(KontraktPositionPoco poco)
        {
            // The first entry whose key equals poco's is kept in place and handed to
            // CopyIntoInternal. The method returns false when no stored entry has the key.
            var origPoco = _memorySource.KontraktPositionPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (origPoco == null)
                return false;    

            poco.CopyIntoInternal(origPoco);
            return true;
        }

        public int Update(IEnumerable<KontraktPositionPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public void Delete(KontraktPositionPoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Delete(IEnumerable<KontraktPositionPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPositionPoco> FindByFKeyZuKontrakt(KontraktPoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPositionPoco> FindByFKeyTeilVonMg(MischgruppePoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<KontraktPositionPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }


        public ICollection<KontraktPositionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Returns the stored instances themselves, not copies as ReadAll does.
            return _memorySource.KontraktPositionPocos.Where(k => k.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }

        public int UpdateEkf(IEnumerable<KontraktPositionPoco> pocos)
        {
            return 0;
        }

        public int UpdateLagerInfoForPzn(AktionenSessionPoco session, int pzn, int lagerstand, bool lagerKennzeichen)
        {
            var changedCount = 0;
            // Contracts are matched to the session by Id alone, not by EqualsKey. Each contract of
            // the session triggers one full scan of the position list.
            foreach (var kontraktPoco in _memorySource.KontraktPocos.Where(k => k.ZuAktionenSession.Id == session.Id))
            {
                // A position counts only when its ZuKontrakt Id is that contract's and its PZN
                // equals pzn, so positions of other sessions stay untouched.
                var positionen = _memorySource.KontraktPositionPocos
                    .Where(p => p.ZuKontrakt.Id == kontraktPoco.Id && p.PZN == pzn).ToList();
                changedCount += positionen.Count;
                // Writes go straight into the stored instances, so no Update call is needed. For
                // example, two contracts with 3 and 1 matching positions return 4, and rewriting
                // equal values still counts.
                positionen.ForEach(p => { p.Lagerstand = lagerstand; p.LagerKennzeichen = lagerKennzeichen; });
            }

            return changedCount;
        }


        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new System.NotImplementedException();
        }
    }
}
