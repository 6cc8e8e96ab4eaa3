/*
 * Keeps record positions in a list held by a shared memory source and serves the data-access
 * interface from it. Reads hand back copies, updates write the caller's values into the matching
 * stored object, and deletes remove entries by key. Batch methods call their single-item versions
 * once per element.
 */
using QUAVABEX.DataModel;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class WareneingangPositionDao : IWareneingangPositionDao
    {
        /// <summary>
        /// Every read and write goes through this source's list.
        /// </summary>
        private readonly IMemorySource _memorySource;

        public WareneingangPositionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException(nameof(memorySource));
        }

        public void Delete(WareneingangPositionPoco poco)
        {
            Delete(new[] { poco });
        }

        public int Delete(IEnumerable<WareneingangPositionPoco> pocos)
        {
            // RemoveAll returns how many stored entries matched each key, so the sum counts every
            // removed entry; for example, two keys matching one entry each give 2.
            return pocos.Sum(
                poco =>
                    _memorySource.WareneingangPositionPocos.RemoveAll(
                        p => p.EqualsKey(poco)));
        }

        public ICollection<WareneingangPositionPoco> FindByFKeyKopf(WareneingangPoco foreignKey, bool includeRelations)
        {
            return
                _memorySource.WareneingangPositionPocos.Where(p => p.Kopf.EqualsKey(foreignKey)).Select(
                    p => p.Copy()).ToList();
        }

        public WareneingangPositionPoco FindOneByKey(WareneingangPositionPoco poco, bool includeRelations = true)
        {
            // Matches on Id alone; SingleOrDefault throws if two stored entries share it and
            // yields null when none match.
            var wareneingangPositionPoco = _memorySource.WareneingangPositionPocos.Where(wp => poco.Id == wp.Id).SingleOrDefault();

            return wareneingangPositionPoco?.Copy();
        }

        public int Insert(IEnumerable<WareneingangPositionPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Insert(poco);
            }
            return pocos.Count();
        }

        public ICollection<WareneingangPositionPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.WareneingangPositionPocos.Select(wp => wp.Copy()).ToList();
        }

        public bool Update(WareneingangPositionPoco poco)
        {
            var wareneingangPositionPoco =
                _memorySource.WareneingangPositionPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (wareneingangPositionPoco == null)
            {
                return false;
            }
            // The stored object stays in the list and only takes on the caller's values.
            poco.CopyIntoInternal(wareneingangPositionPoco);

            return true;
        }

        public int Update(IEnumerable<WareneingangPositionPoco> pocos)
        {
            // Counts only the pocos whose key found a stored entry.
            return pocos.Count(p => Update(p));
        }
    }
}
