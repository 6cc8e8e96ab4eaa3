/*
 * Gives MemoryBaseDao what it needs for TageslieferscheinMatchPoco entries: how to read and set an
 * entry's Id, and which list of the IMemorySource to work on.
 */
using System;
using System.Collections.Generic;
using QUAVABEX.DataModel;
using QUAVABEX.Logging;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class TageslieferscheinMatchDao : MemoryBaseDao<TageslieferscheinMatchPoco>, ITageslieferscheinMatchDao
    {
        public TageslieferscheinMatchDao(IMemorySource memorySource) : base(memorySource)
        {

        }

        /// <summary>
        /// These two overrides let the base class get and assign ids without knowing the poco type.
        /// </summary>
        protected override int GetId(TageslieferscheinMatchPoco obj) => obj.Id;

        protected override void SetId(TageslieferscheinMatchPoco obj, int id) => obj.Id = id;

        /// <summary>
        /// Returns the list instance held by the memory source, so changes made through this DAO
        /// land in that shared list.
        /// </summary>
        protected override List<TageslieferscheinMatchPoco> GetMemTable() => MemorySource.TageslieferscheinMatchPocos;

        public ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinMatchPoco> FindByFKeyTageslieferscheinPosition(AlphascheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinMatchPoco> FindByFKeyAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }
    }

}
