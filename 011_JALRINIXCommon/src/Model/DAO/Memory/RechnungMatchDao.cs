/*
 * Keeps invoice match records in the RechnungMatchPocos list of the memory source. It adds no
 * query logic of its own: the base class does the reading and writing, using the key accessors and
 * the backing list this class supplies.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using JALRINIX.Common.Model.Poco;

    using System.Collections.Generic;
    using System;

    public class RechnungMatchDao : MemoryBaseDao<RechnungMatchPoco>, IRechnungMatchDao
    {

        public RechnungMatchDao(IMemorySource memorySource) : base(memorySource) { }

        /// <summary>
        /// GetId and SetId let the base class read and assign the integer key of a match record.
        /// </summary>
        protected override int GetId(RechnungMatchPoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(RechnungMatchPoco obj, int id)
        {
            obj.Id = id;
        }

        /// <summary>
        /// Returns the live list from the memory source, so changes the base class makes there are
        /// seen by every DAO that shares the same source.
        /// </summary>
        protected override List<RechnungMatchPoco> GetMemTable()
        {
            return this.MemorySource.RechnungMatchPocos;
        }

        public ICollection<RechnungMatchPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionTl(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungMatchPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungMatchPoco> FindByFKeyRechnungPositionGu(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<RechnungMatchPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

    }
}
