/*
 * Keeps AktionenAlternativeInSessionPoco records in the shared IMemorySource list and assigns them
 * rising integer Ids. The constructor seeds the Id counter from the stored records. Insert stamps
 * and stores the caller's object, ReadAll hands back copies, and Update finds the stored record by
 * key and passes it to the argument's CopyIntoInternal.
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
    /// AktionenAlternativeInSessionPoco DAO.
    /// </summary>
    public partial class AktionenAlternativeInSessionDao : IAktionenAlternativeInSessionDao
    {
        private IMemorySource _memorySource;

        private int _currentId;

        /// <summary>
        /// Constructor. Creates a new standright AktionenAlternativeInSessionDao.
        /// </summary>
        /// <param name="memorySource">
        /// Memory Source.
        /// </param>
        public AktionenAlternativeInSessionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException("memorySource");
            if (_memorySource.AktionenAlternativeInSessionPocos.Any())
            {
                // Example: stored Ids 3 and 7 give 8. With no records the counter keeps its
                // default 0 until the check below.
                _currentId = _memorySource.AktionenAlternativeInSessionPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        /// <summary>
        /// Insert
        /// </summary>
        public void Insert(AktionenAlternativeInSessionPoco poco)
        {
            // Post-increment: this poco gets the current value and the next Insert gets one more.
            // Any Id already on the poco is overwritten.
            poco.Id = _currentId++;
            _memorySource.AktionenAlternativeInSessionPocos.Add(poco);
        }

        /// <summary>
        /// Read all.
        /// </summary>
        public ICollection<AktionenAlternativeInSessionPoco> ReadAll(bool includeRelations = true)
        {
            // Each stored record goes through Copy into a new list. includeRelations is not read.
            return _memorySource.AktionenAlternativeInSessionPocos.Select(a => a.Copy()).ToList();
        }

        /// <summary>
        /// Update
        /// </summary>
        public bool Update(AktionenAlternativeInSessionPoco poco)
        {
            // Matching uses EqualsKey, not reference identity. False means no stored record has
            // that key.
            var current = _memorySource.AktionenAlternativeInSessionPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (current == null)
            {
                return false;
            }
            poco.CopyIntoInternal(current);
            return true;
        }
    }
}
