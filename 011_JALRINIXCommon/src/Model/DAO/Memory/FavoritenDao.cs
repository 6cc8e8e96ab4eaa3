/*
 * Stores Favoriten rows in the memory source's list, supporting only reading copies and inserting
 * with a generated id. Every other member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access object for the 'Favoriten' table.
    /// </summary>
    public class FavoritenDao : IFavoritenDao
    {
        private IMemorySource _memorySource;
        private int _currentId;

        #region CRUD


        /// <summary>
        /// Seeds the next id once from the rows present now. Ids 2 and 5 give 6; an empty list, or
        /// a maximum below 0, gives 1.
        /// </summary>
        public FavoritenDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.FavoritenPocos.Any())
            {
                _currentId = _memorySource.FavoritenPocos.Max(m => m.Id) + 1;
            }

            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public ICollection<FavoritenPoco> ReadAll(bool includeRelations = true)
        {
            // Returns copies, so callers' edits do not reach the stored rows.
            return _memorySource.FavoritenPocos.Select(a => a.Copy()).ToList();
        }

        public FavoritenPoco FindOneByKey(FavoritenPoco poco, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public ICollection<FavoritenPoco> FindByKey(IEnumerable<FavoritenPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public void DeleteAll()
        {
            throw new NotSupportedException();
        }

        public void Insert(FavoritenPoco poco)
        {
            // _currentId is not re-read from the source, so rows added to FavoritenPocos by other
            // code after construction are not taken into account.
            poco.Id = _currentId++;

            _memorySource.FavoritenPocos.Add(poco);
        }

        public int Insert(IEnumerable<FavoritenPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public bool Update(FavoritenPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Update(IEnumerable<FavoritenPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public void Delete(FavoritenPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Delete(IEnumerable<FavoritenPoco> pocos)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
