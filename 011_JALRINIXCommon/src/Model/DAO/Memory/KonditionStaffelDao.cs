/*
 * Serves KonditionStaffelPoco records from the lists of an IMemorySource as an in-memory
 * IKonditionStaffelDao, with the same shape as the Kondition store. ReadAll returns copies, Insert
 * appends with Ids from a counter seeded from the highest stored Id, and lookup by
 * ZuAktionenSession filters by key. Every other member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class KonditionStaffelDao : IKonditionStaffelDao
    {
        /// <summary>
        /// The lists of this source are the data every supported method reads or extends.
        /// </summary>
        private IMemorySource _memorySource;
        /// <summary>
        /// Next Id for Insert, changed only there and in the constructor.
        /// </summary>
        private int _currentId;

        public KonditionStaffelDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;

            // Stored Ids 4 and 6 make the next Id 7; an empty list leaves 0, raised to 1 below.
            if (_memorySource.KonditionStaffelPocos.Any())
            {
                _currentId = _memorySource.KonditionStaffelPocos.Max(m => m.Id) + 1;
            }

            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }
        public ICollection<KonditionStaffelPoco> ReadAll(bool includeRelations = true)
        {
            // Returns copies, so changes to the results do not reach the stored entries.
            return _memorySource.KonditionStaffelPocos.Select(a => a.Copy()).ToList();
        }

        public KonditionStaffelPoco FindOneByKey(KonditionStaffelPoco poco, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionStaffelPoco> FindByKey(IEnumerable<KonditionStaffelPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public void DeleteAll()
        {
            throw new NotSupportedException();
        }

        public void Insert(KonditionStaffelPoco poco)
        {
            // Replaces any Id the caller set; post-increment means a counter at 7 gives this entry
            // 7 and moves to 8. The caller's instance itself is stored.
            poco.Id = _currentId++;

            _memorySource.KonditionStaffelPocos.Add(poco);
        }

        public int Insert(IEnumerable<KonditionStaffelPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public bool Update(KonditionStaffelPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Update(IEnumerable<KonditionStaffelPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public void Delete(KonditionStaffelPoco poco)
        {
             throw new NotSupportedException();
        }

        public int Delete(IEnumerable<KonditionStaffelPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionStaffelPoco> FindByFKeyZuKPKondition(KonditionPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionStaffelPoco> FindByFKeyZuMGKondition(KonditionPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<KonditionStaffelPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Compares each ZuAktionenSession to the given session by key and returns the stored
            // instances, not copies; includeRelations is not read.
            return _memorySource.KonditionStaffelPocos.Where(k => k.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new NotSupportedException();
        }
    }
}
