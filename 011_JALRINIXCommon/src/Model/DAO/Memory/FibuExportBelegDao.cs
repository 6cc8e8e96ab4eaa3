/*
 * Appends FibuExportBeleg rows to the memory source's list and gives each a new id. Insert, single
 * or batch, is the only working operation: reads, lookups, updates and deletes all throw
 * NotSupportedException. The constructor computes the starting id once from the rows already in
 * the source, and every later Insert counts up from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access object for the 'FibuExportBeleg' table.
    /// </summary>
    public class FibuExportBelegDao : IFibuExportBelegDao
    {
        /// <summary>
        /// Only read through FibuExportBelegPocos, where the inserted rows are kept.
        /// </summary>
        private IMemorySource _memorySource;
        private int _currentId;

        #region C'tor

        /// <summary>
        /// Example: stored ids 1 and 4 make the first new id 5. With no rows, or a largest id of -3
        /// giving -2, the floor of 1 applies.
        /// </summary>
        public FibuExportBelegDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            if (_memorySource.FibuExportBelegPocos.Any())
            {
                _currentId = _memorySource.FibuExportBelegPocos.Max(m => m.Id) + 1;
            }

            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        #endregion

        #region CRUD


        public void Delete(FibuExportBelegPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Delete(IEnumerable<FibuExportBelegPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public void DeleteAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every foreign-key lookup in this class throws NotSupportedException, so callers cannot
        /// filter stored rows by FibuExport, Gutschrift, Rechnung or Tageslieferschein.
        /// </summary>
        public ICollection<FibuExportBelegPoco> FindByFKeyFibuExport(FibuExportPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<FibuExportBelegPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<FibuExportBelegPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<FibuExportBelegPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey,
            bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<FibuExportBelegPoco> FindByKey(IEnumerable<FibuExportBelegPoco> primaryKeys,
            bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public FibuExportBelegPoco FindOneByKey(FibuExportBelegPoco poco, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public void Insert(FibuExportBelegPoco poco)
        {
            // Post-increment: the poco gets the current value and the counter moves on by one, so
            // ids follow each other in insert order.
            poco.Id = _currentId++;

            _memorySource.FibuExportBelegPocos.Add(poco);
        }

        public int Insert(IEnumerable<FibuExportBelegPoco> pocos)
        {
            foreach (var p in pocos)
            {
                Insert(p);
            }

            // Returns the number of items in the input, each of which was inserted with its own
            // new id.
            return pocos.Count();
        }

        public ICollection<FibuExportBelegPoco> ReadAll(bool includeRelations = true)
        {
            // Rows inserted here cannot be read back through this class, since ReadAll throws as
            // well.
            throw new NotSupportedException();
        }

        public bool Update(FibuExportBelegPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Update(IEnumerable<FibuExportBelegPoco> pocos)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
