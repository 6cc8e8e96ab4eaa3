/*
 * Holds the memory source for SAP backlog records and seeds an id counter one past the largest
 * stored Id, falling back to 1 when the list is empty or its ids are below 1.
 */
using System;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class RueckstandSAPDao : IRueckstandSAPDao
    {
        private IMemorySource _memorySource;
        private int _currentId;
        public RueckstandSAPDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.RueckstandSAPPocos.Any())
            {
                _currentId = _memorySource.RueckstandSAPPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }
    }
}
