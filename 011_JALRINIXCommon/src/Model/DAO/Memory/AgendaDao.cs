/*
 * Keeps Agenda entries in an in-memory store and serves them through IAgendaDao, with keys,
 * foreign-key lookups and date filters. The constructor picks the next free id from the data
 * already there, and Insert hands out ids from that counter. Most finders return Copy() results,
 * so callers cannot change the store through them. FindAgendaEintraege returns the stored
 * instances themselves. Insert keeps the caller's object and Update writes into the existing one.
 * Matching always goes through EqualsKey, and every removal uses List.RemoveAll.
 */
namespace JALRINIX.Common.Model.DAO.Memory
{
    using QUAVABEX.DataModel;
    using Obleza.DB.DAO;
    using JALRINIX.Common.Model.Poco;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class AgendaDao : IAgendaDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// The next id Insert will assign. It is only ever increased, so ids are not reused after a
        /// Delete.
        /// </summary>
        private int _currentId;

        public AgendaDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
            // Without this guard, Max on an empty sequence would throw. Example: stored ids 3 and
            // 7 give a first new id of 8.
            if (_memorySource.AgendaPocos.Any())
            {
                _currentId = _memorySource.AgendaPocos.Max(m => m.Id) + 1;
            }
            // Covers an empty store, where the counter stays 0, and stores whose ids are all 0 or
            // negative. Example: max id -5 gives -4, which is raised to 1.
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Delete(AgendaPoco poco)
        {
            // Removes every stored entry with a matching key, not just the first one.
            _memorySource.AgendaPocos.RemoveAll(p => p.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AgendaPoco> pocos)
        {
            // Adds up how many entries each key removed. A key that appears twice in the input
            // counts 0 the second time, because its entries are already gone.
            return pocos.Sum(poco => _memorySource.AgendaPocos.RemoveAll(p => p.EqualsKey(poco)));
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public void DeleteByEvidenzId(EvidenzPoco poco)
        {
            _memorySource.AgendaPocos.RemoveAll(ag => ag.ZuEvidenz.EqualsKey(poco));
        }

        public ICollection<AgendaPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindAgendaEintraege(bool? freigegeben = null,
                                                   DateTime? von = null,
                                                   DateTime? bis = null)
        {
            // Builds a lazy query. Each filter is added only when its argument has a value, so
            // calling it with no arguments returns every entry.
            var query = _memorySource.AgendaPocos.AsEnumerable();

            if (freigegeben.HasValue)
            {
                // An entry counts as released when ErledigtVon is set. So true keeps the entries
                // that are done and false keeps the open ones.
                query = query.Where(ag => (ag.ErledigtVon != null) == freigegeben.Value);
            }

            if (von.HasValue)
            {
                // Both date bounds are inclusive. With von = bis = the same DateTime, only entries
                // whose Datum equals it exactly remain.
                query = query.Where(ag => ag.Datum >= von.Value);
            }

            if (bis.HasValue)
            {
                query = query.Where(ag => ag.Datum <= bis.Value);
            }

            // The list is built now, but it holds the stored instances, not copies.
            return query.ToList();
        }

        public ICollection<AgendaPoco> FindAgendaErledigt(DateTime? von = null,
                                     DateTime? bis = null)
        {
            throw new NotImplementedException();
        }

        public AgendaPoco FindAgendaEintrag(AgendaPoco poco)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyArchiveNode(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
        {
            // Returns copies of the entries created by the given user. includeRelations is ignored
            // here and in the other foreign-key finders.
            return _memorySource.AgendaPocos
                .Where(ag => ag.AngelegtVon.EqualsKey(foreignKey))
                .Select(ag => ag.Copy())
                .ToList();
        }

        public ICollection<AgendaPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AgendaPocos
                .Where(ag => ag.ErledigtVon.EqualsKey(foreignKey))
                .Select(ag => ag.Copy())
                .ToList();
        }

        public ICollection<AgendaPoco> FindByFKeyZuEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AgendaPocos
                .Where(ag => ag.ZuEvidenz.EqualsKey(foreignKey))
                .Select(ag => ag.Copy())
                .ToList();
        }

        public ICollection<AgendaPoco> FindByFKeyZuFibuExport(FibuExportPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyZuRetoure(RetourePoco foreignKey, bool includeRelations)
        {
            return _memorySource.AgendaPocos
                .Where(ag => ag.ZuRetoure.EqualsKey(foreignKey))
                .Select(ag => ag.Copy())
                .ToList();
        }

        public ICollection<AgendaPoco> FindByFKeyZuRueckruf(RueckrufPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyZuRueckstandNachbestellen(RueckstandKopfPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyZuRueckstandSAP(RueckstandSAPPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyZuRueckstandWaWi(RueckstandWaWiPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<AgendaPoco> FindByFKeyZuKP(KontraktPositionPoco foreignKey, bool includeRelations)
        {
            return _memorySource.AgendaPocos
                .Where(ag => ag.ZuKP.EqualsKey(foreignKey))
                .Select(ag => ag.Copy())
                .ToList();
        }

        public ICollection<AgendaPoco> FindByKey(IEnumerable<AgendaPoco> primaryKeys, bool includeRelations = true)
        {
            // Looks up each key separately and drops keys that have no entry, so the result can be
            // shorter than the input.
            return primaryKeys
                  .Select(pk => FindOneByKey(pk, includeRelations))
                  .Where(x => x != null)
                  .ToList();
        }

        public AgendaPoco FindOneByKey(AgendaPoco poco, bool includeRelations = true)
        {
            // SingleOrDefault throws InvalidOperationException if two stored entries share the
            // key, instead of picking one.
            var dbEntry = _memorySource.AgendaPocos.SingleOrDefault(a => a.EqualsKey(poco));
            if (dbEntry == null)
            {
                return null;
            }
            return dbEntry.Copy();
        }

        public void Insert(AgendaPoco poco)
        {
            // Overwrites any Id the caller set. The passed object is stored itself, so later
            // changes to it by the caller change the store too.
            poco.Id = _currentId++;
            _memorySource.AgendaPocos.Add(poco);
        }

        public int Insert(IEnumerable<AgendaPoco> pocos)
        {
            foreach (var item in pocos)
            {
                this.Insert(item);
            }

            // Returns the number of items in the input. Each one was inserted.
            return pocos.Count();
        }

        public ICollection<AgendaPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.AgendaPocos.Select(a => a.Copy()).ToList();
        }

        public bool Update(AgendaPoco poco)
        {
            // Only the first entry with a matching key is updated.
            var dbEntry = _memorySource.AgendaPocos.FirstOrDefault(p => p.EqualsKey(poco));
            if (dbEntry == null)
            {
                return false;
            }
            else
            {
                // Copies the given poco into the stored entry, so the instance already in the list
                // keeps its place and identity.
                poco.CopyIntoInternal(dbEntry);
                return true;
            }
        }

        public int Update(IEnumerable<AgendaPoco> pocos)
        {
            // Counts only the items whose key was found and updated.
            return pocos.Count(p => Update(p));
        }
    }
}
