/*
 * Keeps AktionenAuftragRabattPoco records in the shared IMemorySource list and numbers them from a
 * counter set when the object is built. Insert stamps and stores the caller's object, and ReadAll
 * returns copies. Update copies through CopyIntoInternal into the stored record whose key matches
 * the argument. FindByFKeyZuAktionenSession returns the stored records linked to a given session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obleza.DB.DAO;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// AktionenAuftragRabattPoco DAO.
    /// </summary>
    public partial class AktionenAuftragRabattDao : IAktionenAuftragRabattDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// Next Id that Insert assigns. It is always at least 1 and above any Id present at
        /// construction.
        /// </summary>
        private int _currentId;

        /// <summary>
        /// Constructor. Creates a new standright AktionenAuftragRabattDao.
        /// </summary>
        /// <param name="memorySource">
        /// Memory Source.
        /// </param>
        public AktionenAuftragRabattDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException("memorySource");
            if (_memorySource.AktionenAuftragRabattPocos.Any())
            {
                // Example: stored Ids 2, 5 and 9 make the next Id 10.
                _currentId = _memorySource.AktionenAuftragRabattPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        /// <summary>
        /// Read all.
        /// </summary>
        public ICollection<AktionenAuftragRabattPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AktionenAuftragRabattPocos.Select(a => a.Copy()).ToList();
        }

        /// <summary>
        /// Insert
        /// </summary>
        public void Insert(AktionenAuftragRabattPoco poco)
        {
            // The poco's previous Id is replaced, and the counter moves on by one for the next
            // Insert.
            poco.Id = _currentId++;
            _memorySource.AktionenAuftragRabattPocos.Add(poco);
        }

        /// <summary>
        /// Update
        /// </summary>
        public bool Update(AktionenAuftragRabattPoco poco)
        {
            // Looks up by EqualsKey. If no stored record matches, Update returns false without
            // touching the source.
            var current = _memorySource.AktionenAuftragRabattPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (current == null)
            {
                return false;
            }
            poco.CopyIntoInternal(current);
            return true;
        }

        /// <summary>
        /// Find by Foreign Key ZuAktionenSession
        /// </summary>
        public ICollection<AktionenAuftragRabattPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Sessions are compared with EqualsKey. Matches are the stored instances, not copies,
            // so changes to them affect the memory source.
            return _memorySource.AktionenAuftragRabattPocos.Where(a => a.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }
    }
}
