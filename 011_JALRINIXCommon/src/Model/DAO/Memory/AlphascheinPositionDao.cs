/*
 * Keeps AlphascheinPositionPoco records in a list on the shared IMemorySource and offers key,
 * foreign-key and open-state lookups over it. A position counts as open while FreigegebenAm has no
 * value, and FindOffene also needs its head Alphaschein (Kopf) to be open. Insert derives each new
 * Id from the current maximum, not from a counter. UpdateFreigabe sets release data on the given
 * objects and then hands them to Update, which copies them into the stored records. Only
 * FindOneByKey returns a copy; the other reads hand back stored instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUAVABEX.DataModel;

using JALRINIX.Common.Model.Poco;

using Obleza.DB.DAO;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public partial class AlphascheinPositionDao : IAlphascheinPositionDao
    {
        /// <summary>
        /// Not checked for null here; a null source fails on first use.
        /// </summary>
        private IMemorySource _memorySource;

        public AlphascheinPositionDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
        }

        public void Delete(AlphascheinPositionPoco poco)
        {
            // Removes every stored record whose key equals the given one; a missing key removes
            // nothing.
            _memorySource.AlphascheinPositionPocos.RemoveAll(p => p.EqualsKey(poco));
        }

        public int Delete(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            // Sums the RemoveAll results, so the return is the total number of records removed
            // across all keys.
            return pocos.Sum(poco => _memorySource.AlphascheinPositionPocos.RemoveAll(p => p.EqualsKey(poco)));
        }

        public ICollection<AlphascheinPositionPoco> FindByFKeyKopf(AlphascheinPoco foreignKey, bool includeRelations)
        {
            // Kopf is dereferenced without a null check, so every stored position needs a head for
            // this query.
            return _memorySource.AlphascheinPositionPocos.Where(p => p.Kopf.Id == foreignKey.Id).ToList();
        }

        public ICollection<AlphascheinPositionPoco> FindByKey(IEnumerable<AlphascheinPositionPoco> primaryKeys, bool includeRelations = true)
        {
            // Compares only Id and scans all keys for each stored position.
            return _memorySource.AlphascheinPositionPocos.Where(p => primaryKeys.Any(k => k.Id == p.Id)).ToList();
        }

        public ICollection<AlphascheinPositionPoco> FindByKeyFast(IEnumerable<AlphascheinPositionPoco> primaryKeys, bool includeRelations)
        {
            return FindByKey(primaryKeys, includeRelations);
        }

        public ICollection<AlphascheinPositionPoco> FindOffeneNichtBerechnetePositionen()
        {
            // Positions without FreigegebenAm whose Typ equals "NB" exactly, compared
            // case-sensitively.
            return _memorySource.AlphascheinPositionPocos.Where(p => !p.FreigegebenAm.HasValue && p.Typ == "NB").ToList();
        }

        public ICollection<AlphascheinPositionPoco> FindOffene()
        {
            // Deferred query, re-evaluated inside Any for each position below, so the cost grows
            // with positions times Alphascheine.
            var offeneAlpha = _memorySource.AlphascheinPocos.Where(a=>!a.FreigegebenAm.HasValue);
            return _memorySource.AlphascheinPositionPocos.Where(p => offeneAlpha.Any(a=>a.Id==p.Kopf.Id) && !p.FreigegebenAm.HasValue).ToList();
        }

        public AlphascheinPositionPoco FindOneByKey(AlphascheinPositionPoco poco, bool includeRelations = true)
        {
            // SingleOrDefault throws if two stored positions share an Id, so Insert's unique Ids
            // matter here.
            var result = _memorySource.AlphascheinPositionPocos.Where(ap => poco.Id == ap.Id).SingleOrDefault();
            return result?.Copy();
        }

        public void Insert(AlphascheinPositionPoco poco)
        {
            // Id becomes the current maximum plus one, e.g. stored Ids 2 and 9 give 10; with an
            // empty list the caller's Id is kept unless it is below 1.
            if(_memorySource.AlphascheinPositionPocos.Any())
                poco.Id = _memorySource.AlphascheinPositionPocos.Max(p => p.Id) + 1;

            if (poco.Id < 1)
                poco.Id = 1;

            _memorySource.AlphascheinPositionPocos.Add(poco);
        }

        public int Insert(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            foreach (var poco in pocos)
            {
                Insert(poco);
            }

            return pocos.Count();
        }

        public ICollection<AlphascheinPositionPoco> ReadAll(bool includeRelations = true)
        {
            // Returns the source's list itself, not copies of the records.
            return _memorySource.AlphascheinPositionPocos;
        }

        public bool Update(AlphascheinPositionPoco poco)
        {
            // Matches by EqualsKey, whereas FindOneByKey matches by Id.
            var pos = _memorySource.AlphascheinPositionPocos.FirstOrDefault(p => p.EqualsKey(poco));

            if (pos == null)
                return false;

            poco.CopyIntoInternal(pos);
            return true;
        }

        public int Update(IEnumerable<AlphascheinPositionPoco> pocos)
        {
            // Count with a predicate runs Update on each element and counts those found in the
            // store.
            return pocos.Count(p => Update(p));
        }

        public void UpdateFreigabe(List<AlphascheinPositionPoco> alphascheinPositionenToUpdate, DateTime? freigabeDatum, UserPoco freigegebenDurch)
        {
            foreach (var pos in alphascheinPositionenToUpdate)
            {
                // Changes the passed objects first; a position missing from the store keeps the
                // new values only on the caller's object, since Update finds nothing to copy into.
                pos.FreigegebenAm = freigabeDatum;
                pos.FreigegebenDurch = freigegebenDurch;
            }

            Update(alphascheinPositionenToUpdate);
        }
    }
}
