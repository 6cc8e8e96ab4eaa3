/*
 * Keeps the name records of supplier configurations in the memory source. It finds a
 * configuration's names by comparing each name's parent reference by key.
 * DeleteByFKeyRekoLieferantConfig runs that lookup for every given parent, deletes the names it
 * finds and adds up the results Delete returns.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using JALRINIX.Common.Model.Poco;

    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class RekoLieferantConfigNameDao : MemoryBaseDao<RekoLieferantConfigNamePoco>, IRekoLieferantConfigNameDao
    {
        public RekoLieferantConfigNameDao(IMemorySource memorySource) : base(memorySource) { }

        protected override int GetId(RekoLieferantConfigNamePoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(RekoLieferantConfigNamePoco obj, int id)
        {
            obj.Id = id;
        }

        protected override List<RekoLieferantConfigNamePoco> GetMemTable()
        {
            return this.MemorySource.RekoLieferantConfigNamePocos;
        }

        public ICollection<RekoLieferantConfigNamePoco> FindByFKeyRekoLieferantConfig(RekoLieferantConfigPoco foreignKey, bool includeRelations)
        {
            // Reads every name record and keeps those whose parent config has the same key as
            // foreignKey.
            return ReadAll(includeRelations).Where(x => x.RekoLieferantConfig.EqualsKey(foreignKey)).ToList();
        }

        public int DeleteByFKeyRekoLieferantConfig(ICollection<RekoLieferantConfigPoco> foreignKeys)
        {
            // An empty parent collection leaves the count at 0.
            int count = 0;
            foreach (RekoLieferantConfigPoco fk in foreignKeys)
            {
                // The names are looked up without relations, because only their keys are needed
                // for deletion.
                count += Delete(FindByFKeyRekoLieferantConfig(fk, false));
            }
            return count;
        }
    }
}
