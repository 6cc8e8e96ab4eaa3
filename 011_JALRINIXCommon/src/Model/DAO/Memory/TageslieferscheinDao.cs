/*
 * Backs TageslieferscheinPoco access with the list held by an IMemorySource. The constructor sets
 * an id counter from the stored Ids, and Insert draws from that counter. Delete removes entries by
 * Id, and UpdateRgPosMatchFields changes one field of the single stored entry with a matching key.
 * Count filters the notes by type, release state and supplier, then reports how many notes each
 * pair of supplier and type has. ReadAll hands out a new list that holds the stored entries
 * themselves, without calling Copy on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using QUAVABEX.Logging;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class TageslieferscheinDao : ITageslieferscheinDao
    {
        private IMemorySource _memSource;

        /// <summary>
        /// Temporäre Hilfsmittel zur Simulation von Autoincrement-IDs.
        /// </summary>
        private int _currentId;

        public TageslieferscheinDao(IMemorySource memSource)
        {
            _memSource = memSource;
            // The next id is one above the highest stored Id. For example, stored Ids 2 and 9 give
            // 10, and an empty list leaves 0 for the check below.
            if(_memSource.TageslieferscheinPocos.Any())
            {
                _currentId = _memSource.TageslieferscheinPocos.Max(m => m.Id) + 1;
            }
            // Keeps ids positive when the list is empty or holds only Ids below 0.
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Delete(TageslieferscheinPoco poco)
        {
            // Removes every entry with this Id, so duplicates go as well, and an unknown Id
            // removes nothing.
            _memSource.TageslieferscheinPocos.RemoveAll(r => r.Id == poco.Id);
        }

        public int Delete(IEnumerable<TageslieferscheinPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyTageslieferscheinFreigabeAufgehoben(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByKey(IEnumerable<TageslieferscheinPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindEager(
            ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis, bool? nurMitDifferenzen)
        {
            throw new NotImplementedException();
        }

        public TageslieferscheinPoco FindEager(TageslieferscheinPoco primaryKey)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByBelegnummer(string belegnummer, TageslieferscheinTyp[] typen, ArchiveNodePoco rekoLieferant, DateTime? von, DateTime? bis)
        {
            return FindEager(rekoLieferant, typen, false, von, bis, nurMitDifferenzen: null).Where(tl => tl.Belegnummer == belegnummer).ToList();
        }

        public (ICollection<TageslieferscheinPoco>, ICollection<int>) FindKeysSammelfreigabe(
            ICollection<TageslieferscheinPoco> primaryKeys, bool includeStorno)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindKeysFreigegebenNummern(ICollection<int> freigegebenNummern)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindEager(ICollection<TageslieferscheinPoco> primaryKeys)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public TageslieferscheinPoco FindOneByKey(TageslieferscheinPoco poco, bool includeRelations = true)
        {
            throw new NotImplementedException();
        }

        public void Insert(TageslieferscheinPoco poco)
        {
            // Post-increment hands out the current value and then advances it. With the counter at
            // 5, the poco gets Id 5 and the counter becomes 6. Any Id the caller already set is
            // overwritten.
            poco.Id = _currentId++;
            _memSource.TageslieferscheinPocos.Add(poco);
        }

        public int Insert(IEnumerable<TageslieferscheinPoco> pocos)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Liest alle Tageslieferscheine aus den Daten.
        /// </summary>
        /// <returns>Liste aller Tageslieferscheine in den Daten.</returns>
        public ICollection<TageslieferscheinPoco> ReadAll(bool includeRelations = true)
        {
            // Unlike the other memory DAOs, no Copy is made here: the returned list is new, but
            // its items are the stored entries.
            return _memSource.TageslieferscheinPocos.ToList();
        }

        public bool Update(TageslieferscheinPoco poco)
        {
            throw new NotImplementedException();
        }

        public int Update(IEnumerable<TageslieferscheinPoco> pocos)
        {
            throw new NotImplementedException();
        }

        public ICollection<TageslieferscheinPoco> FindByFKeyStornoVonTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            throw new NotImplementedException();
        }

        public void UpdateFreigabe(IEnumerable<TageslieferscheinPoco> tls, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            throw new NotImplementedException();
        }

        public void UpdateRgPosMatchFields(TageslieferscheinPoco poco)
        {
            // Single throws when no stored entry or more than one stored entry has this key.
            var orig = _memSource.TageslieferscheinPocos.Single(p => p.EqualsKey(poco));
            // Only this field is taken over from the incoming poco, and every other stored value
            // stays as it was.
            orig.ReceivedMatchesWertAlreadyUsed = poco.ReceivedMatchesWertAlreadyUsed;
        }

        public ICollection<(ArchiveNodePoco, TageslieferscheinTyp, int)> Count(ArchiveNodePoco rekoLieferant, TageslieferscheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // A null typen array lets every type through. Otherwise only the listed types are
            // kept.
            var qResult = _memSource.TageslieferscheinPocos.Where(t => typen == null || typen.Contains(t.Typ));
            if (freigegeben.HasValue)
            {
                // With true, only notes with FreigegebenAm set are kept, and with false only notes
                // without it. Null applies no filter.
                qResult = qResult.Where(t => t.FreigegebenAm.HasValue == freigegeben.Value);
            }
            // With no supplier given, notes without a supplier are dropped, because the grouping
            // below reads RekoLieferant.Id. With a supplier given, only notes of that supplier
            // are kept.
            if (rekoLieferant == null)
            {
                qResult = qResult.Where(t => t.RekoLieferant != null);
            }
            else
            {
                qResult = qResult.Where(t => t.RekoLieferant != null && t.RekoLieferant.Id == rekoLieferant.Id);
            }
            if(von.HasValue || bis.HasValue)
            {
                throw new NotImplementedException();
            }

            // Grouping is by supplier Id and type together. For example, three notes of supplier 4
            // with type A and one with type B give (4, A, 3) and (4, B, 1). The supplier is
            // returned as a new key-only ArchiveNodePoco carrying just the Id. The filters above
            // are applied when ToList runs.
            var result = qResult
                .GroupBy(a => (a.RekoLieferant.Id, a.Typ))
                .Select(g => (new ArchiveNodePoco { Id = g.Key.Item1, IsKeyOnly = true }, g.Key.Item2, g.Count()))
                .ToList();

            return result;
        }
    }
}
