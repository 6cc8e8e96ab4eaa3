/*
 * Holds the memory source for SAP backlog info records and seeds an id counter from the largest
 * Kopf.Id plus one, or 1 when there are none or the result is below 1.
 */
using System;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class RueckstandSAPInfoDao : IRueckstandSAPInfoDao
    {
        private IMemorySource _memorySource;
        private int _currentId;
        public RueckstandSAPInfoDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.RueckstandSAPInfoPocos.Any())
            {
                _currentId = _memorySource.RueckstandSAPInfoPocos.Max(m => m.Kopf.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }
    }
}
