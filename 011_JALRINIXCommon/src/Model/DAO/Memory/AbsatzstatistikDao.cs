/*
 * Serves the Absatzstatistik records of an in-memory data store through the IAbsatzstatistikDao
 * interface. It holds only the shared IMemorySource given at construction, and reading is its only
 * working path. ReadAll passes that collection straight to the caller.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using Obleza.DB.DAO;
    using JALRINIX.Common.Model.Poco;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps no id counter and no copy of the data, so everything it returns is whatever the memory
    /// source currently holds.
    /// </summary>
    public class AbsatzstatistikDao : IAbsatzstatistikDao
    {
        /// <summary>
        /// The store shared with the other memory DAOs. Nothing here checks it for null, so a null
        /// source only shows up on the first ReadAll.
        /// </summary>
        private IMemorySource _memorySource;

        public AbsatzstatistikDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
        }

        /// <summary>
        /// Returns the source's collection object itself, with no Copy() of each entry as
        /// AgendaDao.ReadAll makes. Changes the caller makes to the returned items therefore reach
        /// the shared store. includeRelations is not used.
        /// </summary>
        public ICollection<AbsatzstatistikPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AbsatzstatistikPocos;
        }

        public AbsatzstatistikPoco FindOneByKey(AbsatzstatistikPoco poco, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public ICollection<AbsatzstatistikPoco> FindByKey(IEnumerable<AbsatzstatistikPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public void Insert(AbsatzstatistikPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Insert(IEnumerable<AbsatzstatistikPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public bool Update(AbsatzstatistikPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Update(IEnumerable<AbsatzstatistikPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void Delete(AbsatzstatistikPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Delete(IEnumerable<AbsatzstatistikPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public ICollection<AbsatzstatistikPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public int DeleteByFKeyZuAktionenSession(AktionenSessionPoco foreignKey)
        {
            throw new NotImplementedException();
        }
    }
}
