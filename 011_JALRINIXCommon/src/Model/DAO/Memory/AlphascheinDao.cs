/*
 * Keeps Alphaschein records in the lists of an injected memory source and serves key, foreign-key
 * and filtered lookups, plus inserts, updates and deletes, against them. Ids come from a counter
 * seeded in the constructor from the largest stored Id and advanced on each Insert. Most reads
 * find matches by EqualsKey and pass them through Copy(), while updates write into the stored
 * instance found by key. The public eager searches all start from one private base set and narrow
 * it further.
 */
using QUAVABEX.DataModel;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace JALRINIX.Common.Model.DAO.Memory {
   public class AlphascheinDao : IAlphascheinDao {
      private IMemorySource _memorySource;

      /// <summary>
      /// Next Id handed out by Insert, kept at 1 or more. Example: stored Ids 3 and 7 give 8, and
      /// an empty source gives 1.
      /// </summary>
      private int _currentId;

      public AlphascheinDao(IMemorySource memorySource) {
         _memorySource = memorySource;

         // Max throws on an empty sequence, so it is only called once Any has found a record.
         if(_memorySource.AlphascheinPocos.Any()) {
            _currentId = _memorySource.AlphascheinPocos.Max(m => m.Id) + 1;
         }

         // With no records the field keeps its default 0, and a largest Id of -2 would give -1;
         // both cases start at 1.
         if(_currentId < 1) {
            _currentId = 1;
         }
      }

      /// <summary>
      /// Wraps the single poco in an array and discards the removal count.
      /// </summary>
      public void Delete(AlphascheinPoco poco) {
         Delete(new AlphascheinPoco[] { poco });
      }

      /// <summary>
      /// Sums the counts RemoveAll returns per given poco, so one poco removes every stored record
      /// sharing its key, and a poco with no match adds 0.
      /// </summary>
      public int Delete(IEnumerable<AlphascheinPoco> pocos) {
         return pocos.Sum(poco => _memorySource.AlphascheinPocos.RemoveAll(p => p.EqualsKey(poco)));
      }

      public void DeleteAll() {
         throw new NotImplementedException();
      }

      public ICollection<AlphascheinPoco> FindByFKeyFreigegebenDurch(UserPoco foreignKey, bool includeRelations) {
         return _memorySource.AlphascheinPocos.Where(a => a.FreigegebenDurch.EqualsKey(foreignKey)).Select(a => a.Copy()).ToList();
      }

      public ICollection<AlphascheinPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations) {
         // Matches by Id through a null-conditional, so records without a Gutschrift never match
         // and foreignKey must not be null; unlike the neighbouring lookups, it returns the list's
         // own instances without Copy().
         return _memorySource.AlphascheinPocos.Where(a => a.Gutschrift?.Id == foreignKey.Id).ToList();
      }

      public ICollection<AlphascheinPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations) {
         throw new NotImplementedException();
      }

      public ICollection<AlphascheinPoco> FindByFKeyVertriebsweg(VertriebswegPoco foreignKey, bool includeRelations) {
         return _memorySource.AlphascheinPocos.Where(a => a.Vertriebsweg.EqualsKey(foreignKey)).Select(a => a.Copy()).ToList();
      }

      /// <summary>
      /// Looks up each key through FindOneByKey and drops keys with no match, so the result keeps
      /// input order but can be shorter than the input.
      /// </summary>
      public ICollection<AlphascheinPoco> FindByKey(IEnumerable<AlphascheinPoco> primaryKeys, bool includeRelations = true) {
         return primaryKeys.Select(pk => FindOneByKey(pk, includeRelations)).Where(x => x != null).ToList();
      }

      public ICollection<AlphascheinPoco> FindByFKeyRekoLieferant(ArchiveNodePoco foreignKey, bool includeRelations) {
         return _memorySource.AlphascheinPocos.Where(a => a.RekoLieferant.EqualsKey(foreignKey)).Select(a => a.Copy()).ToList();
      }

      public ICollection<AlphascheinPoco> FindByFKeyHerausgeloestVon(AlphascheinPoco foreignKey, bool includeRelations) {
         return _memorySource.AlphascheinPocos.Where(a => a.HerausgeloestVon.EqualsKey(foreignKey)).Select(a => a.Copy()).ToList();
      }

      /// <summary>
      /// A null typen, rekoLieferant or freigegeben skips that filter, but a null tageslieferschein
      /// or gutschrift does not: it keeps only records that have no Tageslieferschein or no
      /// Gutschrift.
      /// </summary>
      public ICollection<AlphascheinPoco> FindEager(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, bool? freigegeben, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt, TageslieferscheinPoco tageslieferschein = null, GutschriftPoco gutschrift = null, DateTime? von = default(DateTime?), DateTime? bis = default(DateTime?), bool? nurMitDifferenzen = default(bool?)) {
         IEnumerable<AlphascheinPoco> alphas = FindEager(erwartetePosInsertAt);

         if(typen != null) {
            alphas = alphas.Where(a => typen.Contains(a.Typ));
         }

         if(rekoLieferant != null) {
            alphas = alphas.Where(a => a.RekoLieferant.EqualsKey(rekoLieferant));
         }

         if(freigegeben != null) {
            // freigegeben means "FreigegebenAm is set": true keeps dated records, false keeps
            // undated ones.
            alphas = alphas.Where(a => a.FreigegebenAm.HasValue == freigegeben.Value);
         }

         if(tageslieferschein != null) {
            alphas = alphas.Where(a => a.Tageslieferschein?.Id == tageslieferschein.Id);
         } else {
            alphas = alphas.Where(a => a.Tageslieferschein == null);
         }

         if(gutschrift != null) {
            alphas = alphas.Where(a => a.Gutschrift?.Id == gutschrift.Id);
         } else {
            alphas = alphas.Where(a => a.Gutschrift == null);
         }

         return alphas.ToList();
      }

      /// <summary>
      /// Base of all eager searches: reads every record through ReadAll, keeps those whose
      /// FreigegebenDurch is null, sorts them by Belegnummer, then attaches positions.
      /// </summary>
      private ICollection<AlphascheinPoco> FindEager(Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt) {
         var alphascheine = ReadAll(false).Where(a => a.FreigegebenDurch == null).OrderBy(a => a.Belegnummer).ToList();
         // Each record gets a new list of the stored positions whose Kopf matches it by key.
         alphascheine.ForEach(a => a.AlphascheinPositionen = _memorySource.AlphascheinPositionPocos.Where(ap => ap.Kopf.EqualsKey(a)).ToList());
         return alphascheine;
      }

      public AlphascheinPoco FindOneByKey(AlphascheinPoco poco, bool includeRelations = true) {
         // SingleOrDefault throws if two stored records share the key, so keys must be unique; no
         // match yields null.
         var alpha = _memorySource.AlphascheinPocos.SingleOrDefault(a => a.EqualsKey(poco));
         if(alpha == null) {
            return null;
         }
         return alpha.Copy();
      }

      public void Insert(AlphascheinPoco poco) {
         // Overwrites any Id the caller set and stores the caller's own instance, so later changes
         // to that object show in the memory source. With the counter at 8, the poco gets 8 and
         // the counter moves to 9.
         poco.Id = _currentId++;
         _memorySource.AlphascheinPocos.Add(poco);
      }

      public int Insert(IEnumerable<AlphascheinPoco> pocos) {
         foreach(var poco in pocos) {
            Insert(poco);
         }

         // pocos is enumerated once to insert and again by Count, so pass a materialized
         // collection; the result is simply the input count.
         return pocos.Count();
      }

      public ICollection<AlphascheinPoco> ReadAll(bool includeRelations = true) {
         return _memorySource.AlphascheinPocos.Select(a => a.Copy()).ToList();
      }

      /// <summary>
      /// Finds the first stored record with the key and lets CopyIntoInternal write the poco's
      /// values into it, keeping the stored instance; false means no record had that key.
      /// </summary>
      public bool Update(AlphascheinPoco poco) {
         var toUpdate = _memorySource.AlphascheinPocos.FirstOrDefault(p => p.EqualsKey(poco));

         if(toUpdate == null) {
            return false;
         }

         poco.CopyIntoInternal(toUpdate);

         return true;
      }

      public int Update(IEnumerable<AlphascheinPoco> pocos) {
         // Count with a predicate calls Update once per poco, so this both applies the updates and
         // returns how many found a match.
         return pocos.Count(p => Update(p));
      }

      /// <summary>
      /// Each poco must match exactly one stored record, or Single throws; pocos handled before the
      /// throw stay updated.
      /// </summary>
      public void UpdateFreigabe(IEnumerable<AlphascheinPoco> alphascheinToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch) {
         foreach(var poco in alphascheinToUpdate) {
            var toUpdate = _memorySource.AlphascheinPocos.Single(p => p.EqualsKey(poco));
            toUpdate.FreigegebenAm = freigabeDatum;
            if(freigegebenDurch != null) {
               // Stores a key-only UserPoco carrying just the Id, not the caller's object.
               toUpdate.FreigegebenDurch = new UserPoco {
                  IsKeyOnly = true,
                  Id = freigegebenDurch.Id
               };
            } else {
               toUpdate.FreigegebenDurch = null;
            }
            // Setting a date clears AlphascheinFreigabeAufgehoben; a null date leaves it as it is.
            if(freigabeDatum.HasValue) {
               toUpdate.AlphascheinFreigabeAufgehoben = null;
            }
         }
      }

      /// <summary>
      /// Writes back only the two match flags and leaves every other field of the stored record as
      /// it was; Single requires exactly one match.
      /// </summary>
      public void UpdateTlPosMatchFields(AlphascheinPoco poco) {
         var toUpdate = _memorySource.AlphascheinPocos.Single(p => p.EqualsKey(poco));
         toUpdate.ReceivedAlphMatchesWertAlreadyUsed = poco.ReceivedAlphMatchesWertAlreadyUsed;
         toUpdate.ReceivedAlphHasMorePositions = poco.ReceivedAlphHasMorePositions;
      }

      public IEnumerable<AlphascheinPoco> FindByKeyFast(IEnumerable<AlphascheinPoco> primaryKeys, bool includeRelations) {
         return FindByKey(primaryKeys, includeRelations);
      }

      public ICollection<AlphascheinPoco> FindByFKeyAlphascheinFreigabeAufgehoben(AlphascheinPoco foreignKey, bool includeRelations) {
         throw new NotImplementedException();
      }

      public ICollection<AlphascheinPoco> FindByBelegnummer(string belegnummer, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis) {
         return FindByBase(typen, rekoLieferanten, von, bis).Where(a => a.Belegnummer == belegnummer).OrderBy(a => a.Belegnummer).ToList();
      }

      public ICollection<AlphascheinPoco> FindByExternalSystemRef(string externalSystemRef, AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis) {
         return FindByBase(typen, rekoLieferanten, von, bis).Where(a => a.ExternalSystemRef == externalSystemRef).OrderBy(a => a.Belegnummer).ToList();
      }

      /// <summary>
      /// Common filter for the Belegnummer and ExternalSystemRef searches: each null argument skips
      /// its filter, and von and bis are inclusive bounds on Belegdatum. Returns a deferred query
      /// over the ReadAll list, which the callers materialize with ToList.
      /// </summary>
      private IEnumerable<AlphascheinPoco> FindByBase(AlphascheinTyp[] typen, ICollection<ArchiveNodePoco> rekoLieferanten, DateTime? von, DateTime? bis) {
         var alphas = ReadAll(false).AsEnumerable();

         if(typen != null) {
            alphas = alphas.Where(a => typen.Contains(a.Typ));
         }

         if(rekoLieferanten != null) {
            // KeyEqComparer makes nodes match by key rather than by reference.
            alphas = alphas.Where(a => rekoLieferanten.Contains(a.RekoLieferant, ArchiveNodePoco.KeyEqComparer));
         }

         if(von != null) {
            alphas = alphas.Where(a => a.Belegdatum >= von.Value);
         }

         if(bis != null) {
            alphas = alphas.Where(a => a.Belegdatum <= bis.Value);
         }

         return alphas;
      }

      /// <summary>
      /// Works in three steps: collect the positions of the given Wareneingang, map the matches on
      /// those positions to their Alphaschein, then keep the stored records of type Expected in
      /// that set, optionally filtered by freigegeben.
      /// </summary>
      public ICollection<AlphascheinPoco> FindExpectedFor(WareneingangPoco wareneingang, bool? freigegeben) {
         // The set uses the key comparer, so Contains finds positions by key, not by reference.
         var wePos = _memorySource.WareneingangPositionPocos.Where(wep => wep.Kopf.EqualsKey(wareneingang)).ToImmutableHashSet(WareneingangPositionPoco.KeyEqComparer);
         // Matches with neither an Alphaschein nor a position are dropped first. A match with an
         // Alphaschein uses it directly; otherwise its position is looked up by key and its Kopf
         // is taken, and Single throws unless that position is stored exactly once.
         var alphas = _memorySource.AlphascheinMatchPocos.Where(m => m.Alphaschein != null || m.AlphascheinPosition != null).Where(m => wePos.Contains(m.WareneingangPosition)).Select(m => m.Alphaschein ?? _memorySource.AlphascheinPositionPocos.Single(ap => ap.EqualsKey(m.AlphascheinPosition)).Kopf).ToImmutableHashSet(AlphascheinPoco.KeyEqComparer);
         var expectedAlphas = _memorySource.AlphascheinPocos.Where(a => a.Typ == AlphascheinTyp.Expected).Where(a => alphas.Contains(a));
         if(freigegeben != null) {
            expectedAlphas = expectedAlphas.Where(a => a.FreigegebenAm.HasValue == freigegeben.Value);
         }

         return expectedAlphas.Select(a => a.Copy()).ToList();
      }

      public ICollection<AlphascheinPoco> FindKeysSammelfreigabe(ICollection<AlphascheinPoco> primaryKeys) {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Keeps the base-set records matching any given key, in Belegnummer order; keys with no
      /// match, or whose record has a FreigegebenDurch, yield nothing.
      /// </summary>
      public ICollection<AlphascheinPoco> FindEager(ICollection<AlphascheinPoco> primaryKeys, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt) {
         return FindEager(erwartetePosInsertAt).Where(a => primaryKeys.Any(p => p.EqualsKey(a))).ToList();
      }

      /// <summary>
      /// Returns null when the key is missing from the eager base set, including when the record
      /// has a FreigegebenDurch.
      /// </summary>
      public AlphascheinPoco FindEager(AlphascheinPoco primaryKey, Func<List<AlphascheinPositionPoco>, AlphascheinPositionPoco, int?> erwartetePosInsertAt) {
         return FindEager(erwartetePosInsertAt).FirstOrDefault(a => a.EqualsKey(primaryKey));
      }

      public AlphascheinPoco FindEarliestByBestellnummer(string bestellnummer) {
         throw new NotImplementedException();
      }

      public int GetNextFreigegebenNummer() {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Counts records per RekoLieferant Id and Typ after filtering; a null typen or freigegeben
      /// keeps everything, and records without a RekoLieferant are always left out. Example: two
      /// Expected records for node 5 give one tuple (node 5, Expected, 2).
      /// </summary>
      public ICollection<ValueTuple<ArchiveNodePoco, AlphascheinTyp, int>> Count(ArchiveNodePoco rekoLieferant, AlphascheinTyp[] typen, bool? freigegeben, DateTime? von, DateTime? bis) {
         var alphas = _memorySource.AlphascheinPocos.Where(t => typen == null || typen.Contains(t.Typ));

         if(freigegeben.HasValue) {
            alphas = alphas.Where(t => t.FreigegebenAm.HasValue == freigegeben.Value);
         }

         if(rekoLieferant == null) {
            alphas = alphas.Where(t => t.RekoLieferant != null); // evtl. externe Werte wollen wiederum keinen RL
         } else {
            alphas = alphas.Where(t => t.RekoLieferant != null && t.RekoLieferant.EqualsKey(rekoLieferant));
         }

         if(von != null || bis != null) {
            throw new NotImplementedException();
         }

         // Grouping on a value tuple groups by value equality; each group's node is a new key-only
         // ArchiveNodePoco carrying only the Id.
         var retVal =
            alphas.GroupBy(a => (rekolieferantId: a.RekoLieferant.Id, typ: a.Typ))
                  .Select(g => (new ArchiveNodePoco { Id = g.Key.rekolieferantId, IsKeyOnly = true }, g.Key.typ, g.Count()))
                  .ToList();

         return retVal;
      }

      /// <summary>
      /// Returns copies of the records split off from quelle, leaving out those whose RekoLieferant
      /// is the node with the Papierkorb system Guid; Single requires exactly one such node in
      /// ArchiveNodePocos.
      /// </summary>
      public ICollection<AlphascheinPoco> FindHerausgeloestVon(AlphascheinPoco quelle) {
         return _memorySource.AlphascheinPocos.Where(a => a.HerausgeloestVon.EqualsKey(quelle)
                                                          && !a.RekoLieferant.EqualsKey(
                                                             _memorySource.ArchiveNodePocos.Single(p => p.SystemGuid == ArchiveTreeService.PapierkorbGuid.Guid))) // wer freiwillig im Papierkorb hockt hat es verdient: keine Anzeige
                             .Select(a => a.Copy())
                             .ToList();
      }
   }
}
