using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class RueckstandKopfDao : IRueckstandKopfDao
    {
        private IMemorySource _memorySource;
        private int _currentId;
        /// <summary>
        /// The next id is one past the largest id in RueckstandKopfPocos, and at least 1.
        /// </summary>
        public RueckstandKopfDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.RueckstandKopfPocos.Any())
            {
                _currentId = _memorySource.RueckstandKopfPocos.Max(m => m.Id) + 1;
            }
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public ICollection<RueckstandKopfPoco> FindByFKeyZuRueckstandSession(RueckstandSessionPoco foreignKey, bool includeRelations)
        {
            // Returns the first stored header whatever session is passed. Returns null, not an
            // empty list, when there are none.
            RueckstandKopfPoco kopf = _memorySource.RueckstandKopfPocos.FirstOrDefault();
            return kopf == null ? null : new List<RueckstandKopfPoco> { kopf };
        }
    }
}
