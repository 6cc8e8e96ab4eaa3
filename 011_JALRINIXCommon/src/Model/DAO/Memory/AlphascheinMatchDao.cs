/*
 * Stores, finds, updates and removes AlphascheinMatchPoco records in lists held by a shared
 * IMemorySource. The constructor seeds a running id counter from the highest stored Id, and Insert
 * hands out ids from it, so ids stay unique only while inserts go through this instance. Most
 * reads return Copy() results, so editing a result does not change the store until Update is
 * called. Update finds the stored record by Id and copies the given values into it. The unmatched
 * queries cross-check the position, Alphaschein and Evidenz lists of the same source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAVABEX.DataModel;

using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;

using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class AlphascheinMatchDao : IAlphascheinMatchDao
    {
        /// <summary>
        /// Source of every list this class reads or changes; the unmatched queries also read its
        /// Alphaschein, position and Evidenz lists.
        /// </summary>
        private readonly IMemorySource _memorySource;
        /// <summary>
        /// Next Id to hand out, e.g. stored Ids 3 and 7 give 8, and an empty store gives 1.
        /// </summary>
        private int _currentId;

        public AlphascheinMatchDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException(nameof(memorySource));
            
            // Max throws on an empty sequence, hence the Any check; with no records _currentId
            // stays 0 until the clamp below.
            if (_memorySource.AlphascheinMatchPocos.Any())
                _currentId = _memorySource.AlphascheinMatchPocos.Max(m => m.Id) + 1;

            // Keeps ids at 1 or above even when the stored Ids are not positive, e.g. a max of -5
            // gives -4, which is raised to 1.
            if (_currentId < 1)
                _currentId = 1;
        }

        public void Delete(AlphascheinMatchPoco poco)
        {
            Delete(new[] { poco });
        }

        public int Delete(IEnumerable<AlphascheinMatchPoco> pocos)
        {
            // RemoveAll returns how many records it dropped, so the sum counts every removed
            // record; a key that matches nothing adds 0, and a key given twice counts only on its
            // first pass.
            return pocos.Sum(poco => _memorySource.AlphascheinMatchPocos.RemoveAll(p => p.EqualsKey(poco)));
        }

        public ICollection<AlphascheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            // The null-conditional lets matches without an Alphaschein drop out instead of
            // throwing; foreignKey itself must not be null.
            return _memorySource.AlphascheinMatchPocos.Where(m => m.Alphaschein?.Id == foreignKey.Id).Select(m => m.Copy()).ToList();
        }

        public ICollection<AlphascheinMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AlphascheinMatchPocos.Where(m => m.AlphascheinPosition?.Id == foreignKey.Id).Select(m => m.Copy()).ToList();
        }

        public ICollection<AlphascheinMatchPoco> FindByFKeyWareneingangPosition(WareneingangPositionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AlphascheinMatchPocos.Where(m => m.WareneingangPosition?.Id == foreignKey.Id).Select(m => m.Copy()).ToList();
        }

        public AlphascheinMatchPoco FindOneByKey(AlphascheinMatchPoco poco, bool includeRelations = true)
        {
            var match = _memorySource.AlphascheinMatchPocos.FirstOrDefault(m => m.Id == poco.Id);
            // Null when no record has that Id, otherwise a copy detached from the store.
            return match?.Copy();
        }

        public ICollection<AlphascheinMatchPoco> FindUnmatchedAlphascheine(ArchiveNodePoco toExclude)
        {
            // Alphaschein positions not yet paired with a Wareneingang position; the position must
            // still be open and allowed for matching, carry no Evidenz, and not be flagged
            // ManuallyMatched.
            return _memorySource.AlphascheinMatchPocos.Where(m => m.AlphascheinPosition != null && m.WareneingangPosition == null)
                .Where(m => _memorySource.AlphascheinPositionPocos.Any(ap => ap.EqualsKey(m.AlphascheinPosition) && !ap.FreigegebenAm.HasValue && !ap.ExcludeFromMatching)) // nur "offene" Alpha-Pos
                .Where(m => !_memorySource.EvidenzPocos.Any(e => e.ZuPosition?.Id == m.AlphascheinPosition.Id)) // Keine Evidenz dran
                .Where(m => (m.Art & AlphascheinMatchArt.ManuallyMatched) == 0)
                .Select(m => m.Copy())
                .ToList();
        }

        public ICollection<AlphascheinMatchPoco> FindUnmatchedWareneingaenge(ArchiveNodePoco toExclude)
        {
            // The mirror case: Wareneingang positions without an Alphaschein position, whose
            // Alphaschein is either absent or still open.
            return _memorySource.AlphascheinMatchPocos.Where(m => m.AlphascheinPosition == null && m.WareneingangPosition != null)
                .Where(m => m.Alphaschein == null || _memorySource.AlphascheinPocos.Any(a => a.EqualsKey(m.Alphaschein) && !a.FreigegebenAm.HasValue)) // Wenn vorhanden, dann offen
                .Where(m => (m.Art & AlphascheinMatchArt.ManuallyMatched) == 0)
                .Select(m => m.Copy())
                .ToList();
        }

        public List<AlphaPosMatchInformation> GetMatchingInformation(AlphascheinPositionPoco pos, bool ueberlieferung, bool erwarteterAlphaschein)
        {
            return new List<AlphaPosMatchInformation>();
        }

        public ICollection<AlphascheinMatchPoco> FindManuallyMatched()
        {
            // Unlike the flag test in the unmatched queries, this needs Art to equal
            // ManuallyMatched exactly, and it returns the stored records, not copies.
            return _memorySource.AlphascheinMatchPocos.Where(a => a.Art == AlphascheinMatchArt.ManuallyMatched).ToList();
        }

        public void Insert(AlphascheinMatchPoco poco)
        {
            // Overwrites any Id the caller set and stores the given instance itself, so later
            // changes to it reach the store.
            poco.Id = _currentId++;
            _memorySource.AlphascheinMatchPocos.Add(poco);
        }

        public int Insert(IEnumerable<AlphascheinMatchPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Insert(poco);
            }

            // The count comes from enumerating pocos again after the loop.
            return pocos.Count();
        }

        public ICollection<AlphascheinMatchPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AlphascheinMatchPocos.Select(a => a.Copy()).ToList();
        }

        public bool Update(AlphascheinMatchPoco poco)
        {
            var existing = _memorySource.AlphascheinMatchPocos.FirstOrDefault(m => m.Id == poco.Id);
            if (existing == null)
                return false;

            // Copies the caller's values into the stored record, so the stored instance keeps its
            // identity and anything holding it sees the change.
            poco.CopyIntoInternal(existing);
            return true;
        }

        public int Update(IEnumerable<AlphascheinMatchPoco> poco)
        {
            var count = 0;
            foreach (var alphascheinMatchPoco in poco)
            {
                // Ids not in the store add 0, so the result is the number of records actually
                // found and updated.
                count += Update(alphascheinMatchPoco) ? 1 : 0;
            }

            return count;
        }

        public List<(int weId, DateTime? weDatum)> CheckMatchError()
        {
            return new List<(int positionId, DateTime? datum)>();
        }
    }
}
