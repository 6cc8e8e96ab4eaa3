/*
 * Stores AlphascheinPositionZuschlag records in the shared in-memory source's list and builds
 * batch delete, insert and update on top of the single-item operations.
 */
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class AlphascheinPositionZuschlagDao : IAlphascheinPositionZuschlagDao
    {
        private readonly IMemorySource _memorySource;

        public AlphascheinPositionZuschlagDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new System.ArgumentNullException(nameof(memorySource));
        }

        public void Delete(AlphascheinPositionZuschlagPoco poco)
        {
            Delete(new[] { poco });
        }

        public int Delete(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
        {
            // Each poco removes every stored entry whose key matches it, so the result is the
            // total removed; two pocos matching one and zero entries return 1.
            return pocos.Sum(poco => _memorySource.AlphascheinPositionZuschlagPocos.RemoveAll(p => p.EqualsKey(poco)));
        }

        public int Insert(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
        {
            foreach (var poco in pocos)
            Insert(poco);
            return pocos.Count();
        }

        public int Update(IEnumerable<AlphascheinPositionZuschlagPoco> pocos)
        {
            // Counts only the items for which the single-item Update returns true.
            return pocos.Count(p => Update(p));
        }
    }
}
