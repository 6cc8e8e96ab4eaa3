/*
 * Memory-backed DAO for general settings that plugs into MemoryBaseDao. The three overrides give
 * the base class a way to read and write a record's Id and the list it stores records in.
 */
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class EinstellungenDao : MemoryBaseDao<EinstellungenPoco>, IEinstellungenDao
    {
        public EinstellungenDao(IMemorySource memorySource) : base(memorySource)
        {
        }

        #region MemoryBaseDao Members

        protected override int GetId(EinstellungenPoco obj)
        {
            return obj.Id;
        }

        protected override void SetId(EinstellungenPoco obj, int id)
        {
            obj.Id = id;
        }

        /// <summary>
        /// Returns the list owned by the shared memory source, so the base class works on that list
        /// itself and other users of the same source see its changes.
        /// </summary>
        protected override List<EinstellungenPoco> GetMemTable()
        {
            return MemorySource.EinstellungenPocos;
        }

        #endregion

        #region IEinstellungenDao Members

        public EinstellungenPoco GetFirst()
        {
            throw new System.NotImplementedException();
        }

        public EinstellungenPoco GetFirstRestore()
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
