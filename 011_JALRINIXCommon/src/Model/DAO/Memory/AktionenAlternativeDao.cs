/*
 * Keeps AktionenAlternative records in the shared in-memory store behind IAktionenAlternativeDao.
 * As in AgendaDao, the constructor sets an id counter one past the largest stored id, with 1 as
 * the lowest start. Insert assigns ids from that counter and stores the caller's object. The
 * type-based operations filter on Typ. FindByTyp returns the stored instances, while ReadAll
 * returns copies.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using QUAVABEX.DataModel;
    using Obleza.DB.DAO;
    using JALRINIX.Common.Model.Poco;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    internal class AktionenAlternativeDao : IAktionenAlternativeDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// The next id for Insert. It only grows, so ids freed by DeleteWithTyp are not handed out
        /// again.
        /// </summary>
        private int _currentId;

        public AktionenAlternativeDao(IMemorySource memorySource)
        {
            // Fails at construction on a null source, before the Any() call below would throw a
            // NullReferenceException.
            _memorySource = memorySource ?? throw new ArgumentNullException(nameof(memorySource));

            // Example: an empty store leaves the counter at 0, and the check below raises it to 1.
            if (_memorySource.AktionenAlternativePocos.Any())
            {
                _currentId = _memorySource.AktionenAlternativePocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Delete(AktionenAlternativePoco poco)
        {
            throw new NotImplementedException();
        }

        public int Delete(IEnumerable<AktionenAlternativePoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public int DeleteWithTyp(AktionenAlternativeTyp typ)
        {
            // Removes every entry of the given type and returns how many went. It returns 0 when
            // none match.
            return _memorySource.AktionenAlternativePocos.RemoveAll(r => r.Typ == typ);
        }

        public ICollection<AktionenAlternativePoco> FindByKey(IEnumerable<AktionenAlternativePoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public AktionenAlternativePoco FindOneByKey(AktionenAlternativePoco poco, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public void Insert(AktionenAlternativePoco poco)
        {
            // The caller's Id is replaced, and the object itself goes into the store.
            poco.Id = _currentId++;
            _memorySource.AktionenAlternativePocos.Add(poco);
        }

        public int Insert(IEnumerable<AktionenAlternativePoco> pocos)
        {
            throw new NotImplementedException();
        }

        public ICollection<AktionenAlternativePoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AktionenAlternativePocos.Select(a => a.Copy()).ToList();
        }

        public List<AktionenAlternativePoco> FindByTyp(AktionenAlternativeTyp typ)
        {
            // These are the stored instances, so changes to them change the store directly.
            return _memorySource.AktionenAlternativePocos.Where(a => a.Typ == typ).ToList();
        }

        public ImmutableHashSet<int> GetGroups()
        {
            // Collects each distinct Gruppe number once. An empty store gives an empty set.
            return _memorySource.AktionenAlternativePocos.Select(a => a.Gruppe).Distinct().ToImmutableHashSet();
        }

        public bool Update(AktionenAlternativePoco poco)
        {
            // Only the first entry with a matching key is updated. It returns false if no entry
            // has that key.
            var dbEntry = _memorySource.AktionenAlternativePocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (dbEntry == null)
            {
                return false;
            }
            else
            {
                poco.CopyIntoInternal(dbEntry);
                return true;
            }
        }

        public int Update(IEnumerable<AktionenAlternativePoco> pocos)
        {
            throw new NotImplementedException();
        }
    }
}
