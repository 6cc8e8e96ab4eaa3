/*
 * Keeps supplier configuration records in the memory source and, when relations are requested,
 * fills each result's Names. The fill uses copies of the name records whose RekoLieferantConfig
 * has the same key as the result. The single-record and read-all overrides first call the base
 * lookup and then load the names. UpdateLastSyncDate looks up the stored record by key, copies
 * only the last fetch date onto it and writes it back with Update.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using QUAVABEX.DataModel;
    using JALRINIX.Common.Model.Poco;

    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Obleza.DB.DAO;

    public class RekoLieferantConfigDao : MemoryBaseDao<RekoLieferantConfigPoco>, IRekoLieferantConfigDao
    {
        public RekoLieferantConfigDao(IMemorySource memorySource) : base(memorySource) { }

        protected override int GetId(RekoLieferantConfigPoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(RekoLieferantConfigPoco obj, int id)
        {
            obj.Id = id;
        }

        protected override List<RekoLieferantConfigPoco> GetMemTable()
        {
            return this.MemorySource.RekoLieferantConfigPocos;
        }

        /// <summary>
        /// The memory store has no row locks, so markForUpdate reads like FindOneByKey.
        /// </summary>
        public RekoLieferantConfigPoco FindOneByKey(RekoLieferantConfigPoco poco, bool includeRelations = true, bool markForUpdate = false)
        {
            // Calls the base lookup directly rather than the override below, so Names is not
            // filled here even when includeRelations is true.
            return base.FindOneByKey(poco, includeRelations);
        }




        private void ReadRelations(RekoLieferantConfigPoco poco)
        {
            // Assigns copied name records, so editing the names on a returned config does not
            // change the stored name records.
            poco.Names = MemorySource.RekoLieferantConfigNamePocos.Where(n => n.RekoLieferantConfig.EqualsKey(poco)).Select(n => n.Copy()).ToList();
        }

        public override RekoLieferantConfigPoco FindOneByKey(RekoLieferantConfigPoco poco, bool includeRelations = true)
        {
            var returnValue = base.FindOneByKey(poco, includeRelations);

            // A null result means no record has that key, and then there is nothing to attach
            // names to.
            if (returnValue != null && includeRelations)
            {
                ReadRelations(returnValue);
            }

            return returnValue;
        }

        public override ICollection<RekoLieferantConfigPoco> ReadAll(bool includeRelations = true)
        {
            var resultSet = base.ReadAll(includeRelations);
            if (includeRelations)
            {
                // Each element triggers its own scan of the whole name list.
                foreach (var el in resultSet)
                {
                    ReadRelations(el);
                }
            }
            return resultSet;
        }

        public ICollection<RekoLieferantConfigPoco> FindByFKeyFibuParameter(FibuParameterPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public bool UpdateLastSyncDate(RekoLieferantConfigPoco forPoco)
        {
            // With two arguments, this call binds to the two-parameter override rather than the
            // markForUpdate overload, and false skips loading Names.
            var poco = this.FindOneByKey(forPoco, false);

            if (poco != null)
            {
                // Only WebserviceLastFetchDatum is taken from forPoco; its other fields are
                // ignored. The method returns false when no stored record matches the key.
                poco.WebserviceLastFetchDatum = forPoco.WebserviceLastFetchDatum;
                this.Update(poco);
                return true;
            }

            return false;
        }
    }
}
