/*
 * Reads and writes the SyncStatePoco list of an IMemorySource. ReadAll returns Copy results of the
 * stored entries. Insert and Update change the shared list, and TryInsertOrUpdate chains them: it
 * tries Update first and falls back to Insert only when Update finds no entry with the same key.
 */
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using QUAVABEX.Logging;
using JALRINIX.Common.Model.Poco;
using System;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class SyncStateDao : ISyncStateDao
    {
        private IMemorySource _memorySource;

        public SyncStateDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
        }

        /// <summary>
        /// Liest alle SyncStates aus den Daten
        /// </summary>
        /// <returns>Liste aller SyncStates</returns>
        public ICollection<SyncStatePoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.SyncStatePocos.Select(a => a.Copy()).ToList();
        }

        public SyncStatePoco FindOneByKey(SyncStatePoco poco, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public ICollection<SyncStatePoco> FindByKey(IEnumerable<SyncStatePoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public void Insert(SyncStatePoco poco)
        {
            // Adds the given object itself, without assigning an id, so its key must already be
            // set for Update to find it later.
            _memorySource.SyncStatePocos.Add(poco);
        }

        public int Insert(IEnumerable<SyncStatePoco> pocos)
        {
            throw new NotImplementedException();
        }

        public bool Update(SyncStatePoco poco)
        {
            // Matching uses EqualsKey rather than reference equality, and with duplicate keys only
            // the first stored entry is used.
            var syncUp = _memorySource.SyncStatePocos.FirstOrDefault(p => p.EqualsKey(poco));

            if(syncUp == null)
            {
                return false;
            }

            // The stored entry is handed to CopyIntoInternal on the incoming poco, and the list
            // keeps its existing object.
            poco.CopyIntoInternal(syncUp); 
            return true;
        }

        public int Update(IEnumerable<SyncStatePoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void Delete(SyncStatePoco poco)
        {
            throw new NotImplementedException();
        }

        public int Delete(IEnumerable<SyncStatePoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void TryInsertOrUpdate(SyncStatePoco syncStatePoco)
        {
            // Update must run first: it returns false only when no stored entry has this key, so
            // the Insert cannot add a second entry for an existing key.
            if (!Update(syncStatePoco))
                Insert(syncStatePoco);
        }
    }
}
