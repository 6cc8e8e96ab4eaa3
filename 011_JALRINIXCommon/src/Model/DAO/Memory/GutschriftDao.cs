/*
 * Serves GutschriftPoco records from the lists of an IMemorySource as an in-memory IGutschriftDao.
 * Insert draws Ids from a counter seeded in the constructor. Deletes and the one supported field
 * update act on the stored list directly, and lookups filter it with LINQ. Both FindEager
 * overloads return copies whose Positionen are filled from AlphascheinPositionPocos by the linked
 * Alphaschein's Id, while FindByFKeyKopf, ReadAll and the Belegnummer finders without a copy step
 * hand back stored instances. Many interface members throw NotSupportedException instead of
 * acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using Unity.Interception.Utilities;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using static JALRINIX.Common.Model.Poco.RechnungPoco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class GutschriftDao : IGutschriftDao
    {
        /// <summary>
        /// Every method reads or changes the lists this source exposes; apart from the Id counter
        /// it is the class's only state.
        /// </summary>
        private IMemorySource _memorySource;
        /// <summary>
        /// Next Id that Insert hands out; it is set only in the constructor and by Insert.
        /// </summary>
        private int _currentId;

        public GutschriftDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;

            // With stored Ids 3 and 7 the counter starts at 8; on an empty list it stays 0 and is
            // raised to 1 below.
            if (_memorySource.GutschriftPocos.Any())
            {
                _currentId = _memorySource.GutschriftPocos.Max(m => m.Id) + 1;
            }

            // Also covers a list whose highest Id is negative: a maximum of -5 gives -4, which
            // becomes 1.
            if (_currentId < 1)
            {
                _currentId = 1;
            }
        }

        public void Delete(GutschriftPoco poco)
        {
             // RemoveAll drops every stored entry with an equal key, not just the first; no match
             // leaves the list unchanged.
             _memorySource.GutschriftPocos.RemoveAll(p => p.EqualsKey(poco));
        }

        public int Delete(IEnumerable<GutschriftPoco> pocos)
        {
            // Returns the total removed; for two pocos with the same key the first removes the
            // stored entry and the second finds nothing, giving 1.
            return pocos.Sum(poco => _memorySource.GutschriftPocos.RemoveAll(p => p.EqualsKey(poco)));
        }

        public void DeleteAll()
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindByFKeyGutschriftFreigabeAufgehoben(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindByFKeyStornoVonGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindByFKeyKopf(RechnungPoco foreignKey, bool includeRelations)
        {
            // Matches the header by Id and returns the stored instances, not copies;
            // includeRelations is not read.
            return _memorySource.GutschriftPocos.Where(p => p.Kopf.Id == foreignKey.Id).ToList();
        }

        public ICollection<GutschriftPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindByKey(IEnumerable<GutschriftPoco> primaryKeys, bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindEager(ArchiveNodePoco rekoLieferant, bool? freigegeben, GutschriftTyp[] typen = null, DateTime? von = null, DateTime? bis = null)
        {
            // ToList takes a snapshot, so the filters below run over a fixed copy of the list.
            var result = _memorySource.GutschriftPocos.ToList().AsEnumerable();

            if (rekoLieferant != null)
            {
                // Compares by Id, so an equal key matches as well as the same RekoLieferant instance.
                result = result.Where(g => g.RekoLieferant != null && g.RekoLieferant.Id == rekoLieferant.Id);
            }  

            // Null applies no filter; true keeps entries with FreigegebenAm set, false keeps those
            // without.
            if (freigegeben != null)
            {
                if (freigegeben == true)
                {
                    result = result.Where(p => p.FreigegebenAm != null);
                }
                else 
                {
                    result = result.Where(p => p.FreigegebenAm == null);
                }
            }

            if (typen != null)
            {
                // Null means any type; an empty array keeps nothing.
                result = result.Where(p => typen.Contains(p.Typ));
            }

            // Both ends of the date range are inclusive.
            result = result.Where(p => (von == null || p.Belegdatum >= von) && (bis == null || p.Belegdatum <= bis));

            // Copies are filled with Positionen so stored entries are never altered by this
            // lookup.
            result = result.Select(p => p.Copy()).ToList();
            // The ToList above matters: over a lazy Select, ForEach would fill copies that the
            // next enumeration re-creates without Positionen.
            result.ForEach(p =>
            {
                // The Positionen list holds the stored AlphascheinPositionPoco instances, not
                // copies.
                p.Positionen = _memorySource.AlphascheinPositionPocos.Where(a => a.Kopf.Id == p.Alphaschein.Id).ToList();
            });

            return result.ToList();
        }

        public GutschriftPoco FindEager(AlphascheinPoco alphaschein)
        {
            var result = _memorySource.GutschriftPocos.Where(g => g.Alphaschein.Id == alphaschein.Id).Select(p => p.Copy()).ToList();
            result.ForEach(p =>
            {
                p.Positionen = _memorySource.AlphascheinPositionPocos.Where(a => a.Kopf.Id == p.Alphaschein.Id).ToList();
            });


            // Null when no entry references the Alphaschein; SingleOrDefault throws when more than
            // one does.
            return result.SingleOrDefault();
        }

        public ICollection<GutschriftPoco> FindByBelegnummer(string belegnummer, GutschriftTyp[] typen, ArchiveNodePoco rekoLieferant, DateTime? von, DateTime? bis)
        {
            // freigegeben is fixed to false, so only entries without FreigegebenAm are searched;
            // the Belegnummer check is an exact, case-sensitive string comparison.
            var list = FindEager(rekoLieferant, false, typen, von, bis);
            return list.Where(tl => tl.Belegnummer == belegnummer).ToList();
        }

        public ICollection<GutschriftPoco> FindEager(ICollection<GutschriftPoco> primaryKeys)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> FindKeysSammelfreigabe(ICollection<GutschriftPoco> primaryKeys, bool includeStorno)
        {
            throw new NotSupportedException();
        }

        List<GutschriftPoco> IGutschriftDao.FindByBelegnummerEager(string belegnummer, GutschriftTyp typ)
        {
            // Reachable only through IGutschriftDao; returns stored instances without copying them
            // or filling Positionen.
            return _memorySource.GutschriftPocos.Where(g => g.Belegnummer == belegnummer && g.Typ == typ).ToList();
        }

        public GutschriftPoco FindOneByKey(GutschriftPoco poco, bool includeRelations = true)
        {
            // Returns a copy, so changes to the result do not reach the stored entry; null when
            // the Id is unknown.
            var result = _memorySource.GutschriftPocos.FirstOrDefault(m => m.Id == poco.Id);
            if (result == null)
            {
                return null;
            }
            else
            {
                return result.Copy();
            }
        }

        public GutschriftPoco FindOneInErwarteterSammelrechnung(string belegnummer)
        {
            // Keeps the first entry with this Belegnummer whose Kopf Id names a stored
            // RechnungPoco of type Expected; a null Kopf or an unknown Id never matches. Returns
            // the stored instance.
            return _memorySource.GutschriftPocos.FirstOrDefault(g => belegnummer == g.Belegnummer && _memorySource.RechnungPocos.FirstOrDefault(r => r.Id == g.Kopf?.Id)?.Typ == RechnungTyp.Expected);
        }

        public void Insert(GutschriftPoco poco)
        {
            // Overwrites any Id the caller set; on an empty store the first insert gets 1 and the
            // counter moves to 2. The caller's instance itself is stored.
            poco.Id = _currentId++;

            _memorySource.GutschriftPocos.Add(poco);
        }

        public int Insert(IEnumerable<GutschriftPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public ICollection<GutschriftPoco> ReadAll(bool includeRelations = true)
        {
            // A new list, but its elements are the stored instances.
            return _memorySource.GutschriftPocos.ToList();
        }

        public bool Update(GutschriftPoco poco)
        {
            throw new NotSupportedException();
        }

        public int Update(IEnumerable<GutschriftPoco> pocos)
        {
            throw new NotSupportedException();
        }

        public void UpdateFreigabe(IEnumerable<GutschriftPoco> gutschriften, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            throw new NotSupportedException();
        }

        public void UpdateRgPosMatchFields(GutschriftPoco poco)
        {
            // Single throws unless exactly one stored entry has an equal key; only
            // ReceivedMatchesWertAlreadyUsed is copied onto it.
            _memorySource.GutschriftPocos.Single(p => p.EqualsKey(poco)).ReceivedMatchesWertAlreadyUsed = poco.ReceivedMatchesWertAlreadyUsed;
        }

        public ICollection<(ArchiveNodePoco, GutschriftTyp, int)> Count(ArchiveNodePoco rekoLieferant, GutschriftTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis)
        {
            // A null typen keeps every type.
            var gutschriften = _memorySource.GutschriftPocos.Where(t => typen == null ? true : typen.Contains(t.Typ)).AsEnumerable();
            if (freigegeben != null)
            {
                // True keeps entries with FreigegebenAm set, false those without.
                gutschriften = gutschriften.Where(t => t.FreigegebenAm.HasValue == freigegeben);
            }

            // Without a given RekoLieferant, notes lacking one are dropped so the grouping below
            // can read its Id; a given RekoLieferant keeps only notes with its Id.
            if (rekoLieferant == null)
            {
                gutschriften = gutschriften.Where(t => t.RekoLieferant != null);
            }
            else
            {
                gutschriften = gutschriften.Where(t => t.RekoLieferant != null && t.RekoLieferant.Id == rekoLieferant.Id);
            }

            // Any date bound throws; the filters above are lazy, so no entry has been read by
            // then.
            if (von != null || bis != null) throw new NotSupportedException();

            // Groups by RekoLieferant Id and type: three entries for node 5 of type A and one of
            // type B yield (5, A, 3) and (5, B, 1), each node a key-only ArchiveNodePoco.
            return gutschriften.GroupBy(a => (a.RekoLieferant.Id, a.Typ)).Select(g => (new ArchiveNodePoco { Id = g.Key.Id, IsKeyOnly = true }, g.Key.Typ, g.Count())).ToList();
        }
    }
}
