using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.DAO.Memory;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.DataModel;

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
            // Returns copies of the headers of the given session, an empty list when it has none.
            return _memorySource.RueckstandKopfPocos.Where(x => x.ZuRueckstandSession != null && x.ZuRueckstandSession.EqualsKey(foreignKey)).Select(x => x.Copy()).ToList();
        }
    }
}
