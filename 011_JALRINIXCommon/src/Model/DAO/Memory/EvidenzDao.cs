/*
 * Keeps evidence records in a list owned by the injected memory source and numbers new ones from a
 * counter. Reads by key, and Update, work on the stored objects themselves. ReadAll passes every
 * entry through Copy() into a new list, and the eager search, Count and several foreign-key
 * lookups filter that copied result. FindEager and Count share one filter routine, which narrows
 * results by supplier, done state and a date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class EvidenzDao : IEvidenzDao
    {
        private readonly IMemorySource _memorySource;
        /// <summary>
        /// Next Id to hand out in Insert; it starts at 1 when the store is empty.
        /// </summary>
        private int _id = 1;

        public EvidenzDao(IMemorySource memorySource)
        {
            _memorySource = memorySource ?? throw new ArgumentNullException(nameof(memorySource));
            // Seeds the counter above the largest Id already stored; with stored Ids 3 and 7 the
            // next insert gets 8, so it cannot collide with preloaded entries.
            if (_memorySource.EvidenzPocos.Any())
                _id = _memorySource.EvidenzPocos.Max(m => m.Id) + 1;
        }

        #region IEvidenzDao Members

        public void Delete(EvidenzPoco poco)
        {
            // Matches by Id rather than by reference, so a copy obtained from ReadAll deletes the
            // stored original; every entry with that Id is removed.
            _memorySource.EvidenzPocos.RemoveAll(e => e.Id == poco.Id);
        }

        public int Delete(IEnumerable<EvidenzPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Delete(poco);
            }

            // The result is the number of items passed in, whether or not each one matched, and
            // pocos is enumerated a second time to get it.
            return pocos.Count();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByFKeyAngelegtVon(UserPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByFKeyErledigtVon(UserPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuPosition(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            // Entries whose ZuPosition is null never match; the result holds the stored objects
            // themselves, not copies.
            return _memorySource.EvidenzPocos.Where(e => e.ZuPosition?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuUeberlieferung(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByFKeyErledigtDurch(AlphascheinPositionPoco foreignKey, bool includeRelations)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByKey(IEnumerable<EvidenzPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public EvidenzPoco FindOneByKey(EvidenzPoco poco, bool includeRelations = true)
        {
            // Returns null when no entry has the Id and throws InvalidOperationException if two
            // entries share it. Update relies on getting the stored instance back here.
            return _memorySource.EvidenzPocos.SingleOrDefault(e => e.Id == poco.Id);
        }

        public void Insert(EvidenzPoco poco)
        {
            // Overwrites any Id the caller set and advances the counter; the object is stored by
            // reference.
            poco.Id = _id++;
            _memorySource.EvidenzPocos.Add(poco);
        }

        public int Insert(IEnumerable<EvidenzPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Insert(poco);
            }

            return pocos.Count();
        }

        public ICollection<EvidenzPoco> ReadAll(bool includeRelations = true)
        {
            return _memorySource.EvidenzPocos.Select(x => x.Copy()).ToList();
        }

        public bool Update(EvidenzPoco poco)
        {
            // Looks up the stored instance by Id; an unknown Id leaves the store unchanged and
            // reports false.
            var target = FindOneByKey(poco);
            if (target == null)
                return false;
            // Copies the incoming values into the stored object, so it keeps its identity in the
            // list.
            poco.CopyIntoInternal(target);
            return true;
        }

        public int Update(IEnumerable<EvidenzPoco> pocos)
        {
            // Calls Update for each item and counts only the successes; three items where one has
            // an unknown Id give 2.
            return pocos.Count(p => Update(p));
        }

        #endregion

        #region IEvidenzDao Members

        public ICollection<EvidenzPoco> FindOffene()
        {
            // Open means ErledigtAm has no value.
            return ReadAll().Where(e => !e.ErledigtAm.HasValue).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<EvidenzPoco> FindEager(ArchiveNodePoco rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            return BaseFilter(ReadAll(), rekoLieferant, freigegeben, von, bis);
        }

        /// <summary>
        /// Each non-null argument adds one condition and a null argument leaves that aspect
        /// unrestricted. freigegeben true keeps done entries (ErledigtAm set) and false keeps open
        /// ones. von and bis are inclusive, so equal bounds keep only entries dated exactly at that
        /// instant. The query runs once, at the final ToList.
        /// </summary>
        private static ICollection<EvidenzPoco> BaseFilter(IEnumerable<EvidenzPoco> evidenzen, ArchiveNodePoco rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            if (rekoLieferant != null)
            {
                // When a supplier is given, entries without a RekoLieferant drop out.
                evidenzen = evidenzen.Where(e => e.RekoLieferant?.Id == rekoLieferant.Id);
            }

            if (freigegeben != null)
            {
                evidenzen = freigegeben == true
                    ? evidenzen.Where(e => e.ErledigtAm != null)
                    : evidenzen.Where(e => e.ErledigtAm == null);
            }

            if (von != null)
            {
                evidenzen = evidenzen.Where(e => e.Datum >= von);
            }

            if (bis != null)
            {
                evidenzen = evidenzen.Where(e => e.Datum <= bis);
            }

            return evidenzen.ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuAlphaschein(AlphascheinPoco foreignKey, bool includeRelations)
        {
            return ReadAll().Where(e => e.ZuAlphaschein?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            return ReadAll().Where(e => e.ZuTageslieferschein?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            return ReadAll().Where(e => e.ZuGutschrift?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyZuRetoure(RetourePoco foreignKey, bool includeRelations)
        {
            return ReadAll().Where(e => e.ZuRetoure?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzPoco> FindByFKeyErledigtDurchEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public EvidenzPoco FindByPkEager(EvidenzPoco position)
        {
            throw new NotImplementedException();
        }
        
        public ICollection<EvidenzPoco> FindByFKeyZuEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<EvidenzPoco> FindEager(IEnumerable<AlphascheinPoco> alphascheine, IEnumerable<TageslieferscheinPoco> tageslieferscheine, IEnumerable<GutschriftPoco> gutschriften, IEnumerable<RechnungPoco> rechnungen)
        {
            throw new NotImplementedException();
        }

        public ICollection<(ArchiveNodePoco, int)> Count(ArchiveNodePoco rekoLieferant, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // Groups the filtered entries by supplier using KeyEqComparer; two entries for
            // supplier A and one for B give (A, 2) and (B, 1).
            return BaseFilter(ReadAll(), rekoLieferant, freigegeben, von, bis)
                .GroupBy(a => a.RekoLieferant, ArchiveNodePoco.KeyEqComparer)
                .Select(g => (g.Key, g.Count()))
                .ToList();
        }

        #endregion IEvidenzDao Members
    }
}
