/*
 * Serves backlog sessions from the memory source's list: finders filter by status, supplier and
 * start time, and inserts number new sessions. Finders and ReadAll return objects from that list
 * without copying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class RueckstandSessionDao : IRueckstandSessionDao
    {
        private IMemorySource _memorySource;
        private int _currentId;
        public RueckstandSessionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.RueckstandSessionPocos.Any())
            {
                _currentId = _memorySource.RueckstandSessionPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public RueckstandSessionPoco GetActiveSession(ArchiveNodePoco rekoLieferant)
        {
            // SingleOrDefault returns null when no active session exists for the supplier and
            // throws when more than one does.
            return _memorySource.RueckstandSessionPocos.SingleOrDefault(s => s.Status ==  RueckstandSessionStatus.Aktiv && s.RekoLieferant.EqualsKey(rekoLieferant));
        }

        public ICollection<RueckstandSessionPoco> GetPreparedSessions()
        {
            return _memorySource.RueckstandSessionPocos.Where(s => s.Status == RueckstandSessionStatus.Prepare).ToList();
        }

        public ICollection<RueckstandSessionPoco> GetInactiveSessions(DateTime? from, DateTime? to)
        {
            // A missing bound becomes DateTime.MinValue or MaxValue, so null on both sides returns
            // every session that is not active; bounds are inclusive.
            return _memorySource.RueckstandSessionPocos.Where(s => s.Status != RueckstandSessionStatus.Aktiv
                                                                   && s.Start >= (from ?? DateTime.MinValue)
                                                                   && s.Start <= (to ?? DateTime.MaxValue))
                .ToList();
        }

        public void Insert(RueckstandSessionPoco poco)
        {
            if (_memorySource.RueckstandSessionPocos.Any())
            {
                // Ids come from the current maximum at each insert rather than from _currentId;
                // ids 2 and 7 give 8, and an empty list keeps the poco's own Id, set to 1 if below
                // 1.
                poco.Id = _memorySource.RueckstandSessionPocos.Max(p => p.Id) + 1;
            }

            if (poco.Id < 1)
            {
                poco.Id = 1;
            }
             _memorySource.RueckstandSessionPocos.Add(poco);
        }

        public ICollection<RueckstandSessionPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.RueckstandSessionPocos;
        }
    }
}
