/*
 * Keeps AktionenAuftragPoco records in the shared IMemorySource list, with Ids taken from a
 * counter seeded at construction. ReadAll returns copies, Insert stores the caller's own instance,
 * and Update finds a stored record by key and passes it to the argument's CopyIntoInternal.
 * FindByFKeyZuAktionenSession filters by the linked session.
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
    /// AktionenAuftragPoco DAO.
    /// </summary>
    public partial class AktionenAuftragDao : IAktionenAuftragDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// Next Id for Insert. The constructor sets it above every stored Id and to at least 1.
        /// </summary>
        private int _currentId;

        /// <summary>
        /// Constructor. Creates a new standright AktionenAuftragDao.
        /// </summary>
        /// <param name="memorySource">
        /// Memory Source.
        /// </param>
        public AktionenAuftragDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException("memorySource");
            if (_memorySource.AktionenAuftragPocos.Any())
            {
                _currentId = _memorySource.AktionenAuftragPocos.Max(m => m.Id) + 1;
            }
            // Covers an empty source (counter 0) and a largest stored Id of 0 or less. For
            // example, a largest Id of -5 gives -4, which is raised to 1.
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        /// <summary>
        /// Read all.
        /// </summary>
        public ICollection<AktionenAuftragPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AktionenAuftragPocos.Select(a => a.Copy()).ToList();
        }

        /// <summary>
        /// Insert
        /// </summary>
        public void Insert(AktionenAuftragPoco poco)
        {
            // The stored record is this same instance, so later changes the caller makes to it
            // reach the memory source.
            poco.Id = _currentId++;
            _memorySource.AktionenAuftragPocos.Add(poco);
        }

        /// <summary>
        /// Update
        /// </summary>
        public bool Update(AktionenAuftragPoco poco)
        {
            var current = _memorySource.AktionenAuftragPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (current == null)
            {
                return false;
            }
            // Runs only after a stored record with the same key was found. Otherwise Update
            // returns false and changes nothing.
            poco.CopyIntoInternal(current);
            return true;
        }

        /// <summary>
        /// Find by Foreign Key ZuAktionenSession
        /// </summary>
        public ICollection<AktionenAuftragPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Unlike ReadAll, this returns the stored instances, not copies. Sessions are compared
            // with EqualsKey. includeRelations is not read.
            return _memorySource.AktionenAuftragPocos.Where(a => a.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }
    }
}
