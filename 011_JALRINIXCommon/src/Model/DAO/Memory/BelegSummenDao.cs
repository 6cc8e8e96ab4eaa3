/*
 * Appends BelegSummen records to the shared in-memory list and hands out ascending ids from a
 * counter kept by each DAO instance.
 */
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class BelegSummenDao : IBelegSummenDao
    {
        private IMemorySource _memorySource;
        private int _currentId;

        public BelegSummenDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            // The counter starts one past the highest stored id, so ids 3 and 7 give 8; an empty
            // list, or ids below 1, leave it at 1.
            if (_memorySource.BelegSummenPocos.Any())
            {
                _currentId = _memorySource.BelegSummenPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Insert(BelegSummenPoco poco)
        {
            // Any id the caller set is overwritten.
            poco.Id = _currentId++;
            _memorySource.BelegSummenPocos.Add(poco);
        }

        public int Insert(IEnumerable<BelegSummenPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Insert(poco);
            }
            return pocos.Count();
        }
    }
}
