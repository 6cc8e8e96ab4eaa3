/*
 * Serves KonditionPoco records from the lists of an IMemorySource as an in-memory IKonditionDao.
 * Only ReadAll, Insert and lookup by ZuAktionenSession act; every other member throws
 * NotSupportedException. Insert takes Ids from a counter that the constructor seeds above the
 * highest stored Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class KonditionDao : IKonditionDao
    {
        /// <summary>
        /// The lists of this source are the data every supported method reads or extends.
        /// </summary>
        private IMemorySource _memorySource;
        /// <summary>
        /// Next Id for Insert, changed only there and in the constructor.
        /// </summary>
        private int _currentId;

        public KonditionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;

            // Stored Ids 2 and 9 make the next Id 10; an empty list leaves 0, raised to 1 below.
            if (_memorySource.KonditionPocos.Any())
            {
                _currentId = _memorySource.KonditionPocos.Max(m => m.Id) + 1;
            }

            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }
        public ICollection<KonditionPoco> ReadAll(bool includeRelations = true)
        {
            // Returns copies, so changes to the results do not reach the stored entries.
            return _memorySource.KonditionPocos.Select(a => a.Copy()).ToList();
        }

        public KonditionPoco FindOneByKey(KonditionPoco poco, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionPoco> FindByKey(IEnumerable<KonditionPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public void DeleteAll()
        {
            throw new NotSupportedException();
        }

        public void Insert(KonditionPoco poco)
        {
            // Replaces any Id the caller set and stores the caller's instance itself, not a copy.
            poco.Id = _currentId++;

            _memorySource.KonditionPocos.Add(poco);
        }

        public int Insert(IEnumerable<KonditionPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public bool Update(KonditionPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Update(IEnumerable<KonditionPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public void Delete(KonditionPoco poco)
        {
             throw new NotSupportedException();
        }

        public int Delete(IEnumerable<KonditionPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionPoco> FindByFKeyZuKontraktPosition(KontraktPositionPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionPoco> FindByFKeyZuMischgruppe(MischgruppePoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Compares each ZuAktionenSession to the given session by key and returns the stored
            // instances, not copies; includeRelations is not read.
            return _memorySource.KonditionPocos.Where(k => k.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new NotSupportedException();
        }
    }
}
