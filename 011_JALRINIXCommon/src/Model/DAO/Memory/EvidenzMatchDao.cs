/*
 * Keeps EvidenzMatch rows in memory in the very list held by the memory source, so inserts and
 * removals here show up directly in memorySource.EvidenzMatchPocos. FindOneByKey returns the
 * stored instance; Update writes into it and Delete removes it. ReadAll hands out copies.
 * FindMatchesEager starts from those copies and fills in their related objects by looking each one
 * up through the other DAOs. Insert numbers new rows after the highest id already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Data access object for the 'EvidenzMatch' table.
    /// </summary>
    public class EvidenzMatchDao : IEvidenzMatchDao
    {
        /// <summary>
        /// Starts at 0; Insert raises it past the highest stored id before each use.
        /// </summary>
        private int _currentId;
        /// <summary>
        /// Same list reference as memorySource.EvidenzMatchPocos, not a copy, so changes here alter
        /// the shared source.
        /// </summary>
        private readonly List<EvidenzMatchPoco> _list;
        private readonly IMemorySource _memorySource;
        /// <summary>
        /// The Lazy wrappers are resolved only when FindMatchesEager first reads their Value.
        /// </summary>
        private readonly Lazy<IAlphascheinPositionDao> _alphascheinPositionDao;
        private readonly Lazy<IAlphascheinDao> _alphascheinDao;
        private readonly Lazy<IAlphascheinMatchDao> _alphascheinMatchDao;
        private readonly Lazy<IEvidenzDao> _evidenzDao;
        private readonly Lazy<IRetoureDao> _retoureDao;
        private readonly IUserDao _userDao;
        private readonly Lazy<IGutschriftDao> _gutschriftDao;

        #region C'tor

        public EvidenzMatchDao(IMemorySource memorySource, Lazy<IAlphascheinPositionDao> alphascheinPositionDao,
            Lazy<IAlphascheinDao> alphascheinDao,
            Lazy<IEvidenzDao> evidenzDao, Lazy<IRetoureDao> retoureDao, IUserDao userDao,
            Lazy<IGutschriftDao> gutschriftDao, Lazy<IAlphascheinMatchDao> alphascheinMatchDao)
        {
            _list = memorySource.EvidenzMatchPocos;
            _memorySource = memorySource;
            _alphascheinDao = alphascheinDao;
            _alphascheinPositionDao = alphascheinPositionDao;
            _evidenzDao = evidenzDao;
            _retoureDao = retoureDao;
            _userDao = userDao;
            _gutschriftDao = gutschriftDao;
            _alphascheinMatchDao = alphascheinMatchDao;
        }

        #endregion

        #region CRUD

        public void Delete(EvidenzMatchPoco poco)
        {
            // Lookup is by Id, so the caller's object need not be the stored one; if no row
            // matches, Remove gets null and nothing is removed.
            _list.Remove(FindOneByKey(poco));
        }

        public int Delete(IEnumerable<EvidenzMatchPoco> pocos)
        {
            foreach (var p in pocos)
            {
                Delete(p);
            }

            // Returns the count of input items, not the number of rows actually removed.
            return pocos.Count();
        }

        public void DeleteAll()
        {
            _list.Clear();
        }

        public ICollection<EvidenzMatchPoco> FindByFKeyAlphascheinPosition(AlphascheinPositionPoco foreignKey,
            bool includeRelations)
        {
            // Rows without an AlphascheinPosition never match because of the null-conditional.
            // includeRelations is ignored and the stored instances are returned, not copies.
            return _list.Where(e => e.AlphascheinPosition?.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzMatchPoco> FindByFKeyEvidenz(EvidenzPoco foreignKey, bool includeRelations)
        {
            return _list.Where(e => e.Evidenz.Id == foreignKey.Id).ToList();
        }

        public ICollection<EvidenzMatchPoco> FindByKey(IEnumerable<EvidenzMatchPoco> primaryKeys,
            bool includeRelations = true)
        {
            throw new NotSupportedException();
        }

        public EvidenzMatchPoco FindOneByKey(EvidenzMatchPoco poco, bool includeRelations = true)
        {
            // Returns the live stored object, or null when no row has this Id.
            return _list.FirstOrDefault(m => m.Id == poco.Id);
        }

        public void Insert(EvidenzMatchPoco poco)
        {
            // New ids continue after the highest id already in the source, so rows already in the
            // source do not clash with new ids.
            if (_list.Count > 0) _currentId = Math.Max(_currentId, _list.Max(e => e.Id) + 1);
            // Example: stored ids 3 and 7 with _currentId 0 give Max(0, 8) = 8, so the poco gets
            // id 8 and _currentId becomes 9.
            poco.Id = _currentId++;

            _list.Add(poco);
        }

        public int Insert(IEnumerable<EvidenzMatchPoco> pocos)
        {
            foreach (var p in pocos)
            {
                Insert(p);
            }

            return pocos.Count();
        }

        public ICollection<EvidenzMatchPoco> ReadAll(bool includeRelations = true)
        {
            // Copies let callers change the results without touching the stored rows.
            return _list.Select(l => l.Copy()).ToList();
        }

        public bool Update(EvidenzMatchPoco poco)
        {
            var original = FindOneByKey(poco);

            if (original == null) return false;

            // Copies the caller's values into the stored instance, so anyone holding that instance
            // sees the change.
            poco.CopyIntoInternal(original);

            return true;
        }

        public int Update(IEnumerable<EvidenzMatchPoco> pocos)
        {
            var i = 0;
            foreach (var p in pocos)
            {
                // Counts only the pocos whose Id was found.
                i += Update(p) ? 1 : 0;
            }

            return i;
        }

        public IEnumerable<EvidenzMatchPoco> FindMatchesEager(AlphascheinPositionPoco alphascheinPosition)
        {
            // Works on copies from ReadAll, so reassigning the relation properties below does not
            // change the stored matches.
            var evidenzMatches = ReadAll().Where(e => e.AlphascheinPosition.Id == alphascheinPosition.Id).ToList();
            foreach (var m in evidenzMatches)
            {
                m.Evidenz = _evidenzDao.Value.FindOneByKey(m.Evidenz);
                m.Evidenz.ZuRetoure = _retoureDao.Value.FindOneByKey(m.Evidenz.ZuRetoure);
                m.Evidenz.ZuPosition = _alphascheinPositionDao.Value.FindOneByKey(m.Evidenz.ZuPosition);
                m.Evidenz.AngelegtVon = _userDao.FindOneByKey(m.Evidenz.AngelegtVon);
                m.Evidenz.ErledigtVon = _userDao.FindOneByKey(m.Evidenz.ErledigtVon);
                var ap = _alphascheinPositionDao.Value.FindOneByKey(m.AlphascheinPosition);
                if (ap != null)
                {
                    m.AlphascheinPosition = ap;
                    // Sums Menge over the AlphascheinMatch rows of this position that have a
                    // WareneingangPosition. Example: rows with Menge 2 and 3 that have one, plus a
                    // row with 4 that has none, give 5.
                    ap.Matches_Menge = _alphascheinMatchDao.Value.ReadAll().Where(am => am.AlphascheinPosition.Id == ap.Id && am.WareneingangPosition != null).Sum(am => am.Menge);

                    ap.Kopf = _alphascheinDao.Value.FindOneByKey(ap.Kopf);

                    if (ap.Kopf != null)
                    {
                        ap.Kopf.Gutschrift = _gutschriftDao.Value.FindOneByKey(ap.Kopf.Gutschrift);
                    }

                    // Differenz positions sort as -2 with an empty display number. Otherwise PosNr
                    // 4 gives sort 4 and display "4".
                    if (ap.IstDifferenz)
                    {
                        ap.PosNrSort = -2;
                        ap.PosNrAnzeige = "";
                    }
                    else
                    {
                        ap.PosNrSort = ap.PosNr;
                        ap.PosNrAnzeige = ap.PosNr.ToString();
                    }
                }
                else
                {
                    // When the position cannot be resolved, the match is filled in through its
                    // EvidenzRetoure instead, including that record's users, position and Kopf.
                    m.EvidenzRetoure = _evidenzDao.Value.FindOneByKey(m.EvidenzRetoure);
                    m.EvidenzRetoure.AngelegtVon = _userDao.FindOneByKey(m.EvidenzRetoure.AngelegtVon);
                    m.EvidenzRetoure.ErledigtVon = _userDao.FindOneByKey(m.EvidenzRetoure.ErledigtVon);
                    m.EvidenzRetoure.ZuPosition = _alphascheinPositionDao.Value.FindOneByKey(m.EvidenzRetoure.ZuPosition);
                    m.EvidenzRetoure.ZuPosition.Kopf = _alphascheinDao.Value.FindOneByKey(m.EvidenzRetoure.ZuPosition.Kopf);
                }
            }

            return evidenzMatches;
        }

        public IEnumerable<EvidenzMatchPoco> FindMatchesEager(EvidenzPoco evidenzPoco)
        {
            throw new NotSupportedException();
        }

        public ICollection<EvidenzMatchPoco> FindByFKeyEvidenzRetoure(EvidenzPoco foreignKey, bool includeRelations)
        {
            // Goes through ReadAll, so unlike FindByFKeyEvidenz it returns copies.
            return ReadAll().Where(e => e.EvidenzRetoure.Id == foreignKey.Id).ToList();
        }

        #endregion
    }
}
