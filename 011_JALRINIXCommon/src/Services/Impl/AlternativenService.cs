/*
 * Manages groups of alternative PZNs, both as master records and as copies tied to a session, by
 * passing reads and writes straight to the two alternative DAOs. On top of that it finds how the
 * next group number is derived, collects validation warnings per record Id, builds a per-session
 * lookup from each PZN to its group, and sets the month range for a whole group inside one
 * database transaction. The warning texts for one Id are joined by the shared AddWarning helper.
 */
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Unity.Interception.Utilities;

namespace JALRINIX.Common.Services.Impl
{
    public class AlternativenService : IAlternativenService
    {
        private readonly ILogger _logger;
        private readonly ITransactionManagerSingleDS _txManager;
        private readonly IAbsatzstatistikDao _absatzstatistikDao;
        private readonly IAktionenAlternativeDao _alternativeDao;
        private readonly IAktionenAlternativeInSessionDao _alternativeSessionDao;
        private readonly IAktionenService _aktionenService;

        public AlternativenService(ILogger logger, ITransactionManagerSingleDS txManager, IAbsatzstatistikDao absatzstatistikDao, IAktionenAlternativeDao alternativeDao,
            IAktionenAlternativeInSessionDao alternativeSessionDao, IAktionenService aktionenService)
        {
            _logger = logger;
            _txManager = txManager;
            _absatzstatistikDao = absatzstatistikDao;
            _alternativeDao = alternativeDao;
            _alternativeSessionDao = alternativeSessionDao;
            _aktionenService = aktionenService;
        }

        /// <summary>
        /// With a type given, only that type's records come from FindByTyp; a null type returns
        /// every record via ReadAll.
        /// </summary>
        public List<AktionenAlternativePoco> GetAlternativen(AktionenAlternativeTyp? typ)
        {
            if(typ != null)
            {
                return _alternativeDao.FindByTyp(typ.Value);
            }
            else
            {
                return _alternativeDao.ReadAll(false).ToList();
            }
        }

        public bool UpdateAlternative(AktionenAlternativePoco poco)
        {
            return _alternativeDao.Update(poco);
        }

        public AktionenAlternativePoco InsertAlternative(AktionenAlternativePoco alternative)
        {
            _alternativeDao.Insert(alternative);
            // Returns the same instance that was passed to Insert, so the caller gets whatever the
            // DAO wrote into it.
            return alternative;
        }

        public void DeleteAlternative(AktionenAlternativePoco alternative)
        {
            _alternativeDao.Delete(alternative);
        }

        public int NeueGruppenNummer()
        {
            var groups = _alternativeDao.GetGroups();
            // Takes one above the highest existing group number: for groups 3 and 7 it returns 8,
            // and a null result from GetGroups gives 1.
            return (groups?.Max() ?? 0) + 1;
        }

        /// <summary>
        /// Result maps a record Id to its warning text; when one record breaks several rules,
        /// AddWarning joins all texts into a single string.
        /// </summary>
        public Dictionary<int, string> CalculateWarnings()
        {
            var ret = new Dictionary<int, string>();
            var alternativen = _alternativeDao.ReadAll(true).ToList();

           // Only manual entries are range-checked: a valid manual PZN lies from 17 up to 7999999.
           alternativen.Where(a => a.Typ == AktionenAlternativeTyp.Manuell && a.PZN < 17).ForEach(a =>
           {
               AddWarning(ret, a.Id, "Die PZN der Alternative muss größer als 16 sein!");
           });

            alternativen.Where(a => a.Typ == AktionenAlternativeTyp.Manuell && a.PZN >= 8000000).ForEach(a =>
            {
                AddWarning(ret, a.Id, "Die PZN der Alternative muss kleiner als 8000000 sein!");
            });

            // Duplicates are checked across all types, and every member of a duplicate set is
            // flagged, not just the later ones.
            foreach (var grp in alternativen.GroupBy(a => a.PZN).Where(g => g.Count() > 1))
            {
                // If any record sharing the PZN is automatic, each member of the set gets the
                // import-specific text, including the manual ones.
                var automaticAlternativeInGroup = grp.Any(p => p.Typ == AktionenAlternativeTyp.Automatisch);
                foreach(var item in grp)
                {
                    if(automaticAlternativeInGroup)
                    {
                        AddWarning(ret, item.Id, "PZN schon in anderer aus AIT2 importierter Gruppe vorhanden!");
                    }
                    else
                    {
                        AddWarning(ret, item.Id, "PZN schon in anderer Gruppe vorhanden!");
                    }
                }
            }

            // Only manual records are grouped by Gruppe, so a manual group with one entry is
            // flagged even if automatic records share its number.
            foreach (var grp in alternativen.Where(a => a.Typ == AktionenAlternativeTyp.Manuell).GroupBy(a => a.Gruppe).Where(g => g.Count() == 1))
            {
                var aktionenAternativePoco = grp.First();
                AddWarning(ret, aktionenAternativePoco.Id, "Gruppe besteht nur aus einer PZN!");
            }

            return ret;
        }

        public ImmutableDictionary<int, (AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)> GetAlternativenInSession(AktionenSessionPoco session)
        {
            var dict = new Dictionary<int, (AktionenAlternativeInSessionPoco, List<AktionenAlternativeInSessionPoco>)>();
            
            // Each group's list is sorted by Bezeichnung once and shared by every entry of that
            // group.
            var altGroups = _alternativeSessionDao.FindByFKeyZuAktionenSession(session, false).GroupBy(a => a.Gruppe)
                .ToDictionary(a => a.Key, a => a.OrderBy(l=>l.Bezeichnung).ToList());
            
            foreach (var g in altGroups)
            {
                foreach (var elem in g.Value)
                    dict.Add(elem.PZN, (elem, g.Value));
            }

            return dict.ToImmutableDictionary();
        }

        public AktionenAlternativeInSessionPoco InsertAlternativeInSession(AktionenAlternativeInSessionPoco poco)
        {
            _alternativeSessionDao.Insert(poco);
            return poco;
        }

        public bool UpdateAlternativeInSession(AktionenAlternativeInSessionPoco poco)
        {
            return _alternativeSessionDao.Update(poco);
        }

        public void UpdateSelectedMonthsForGroup(List<AktionenAlternativeInSessionPoco> alternativen, DateTime? fromMonth, DateTime? toMonth)
        {
            try
            {
                // All updates run in one RepeatableRead transaction; any exception rolls
                // everything back and is rethrown, though the passed objects keep the new months
                // in memory.
                _txManager.BeginTransaction(System.Data.IsolationLevel.RepeatableRead);

                foreach (AktionenAlternativeInSessionPoco alt in alternativen)
                {
                    alt.FromMonth = fromMonth;
                    alt.ToMonth = toMonth;
                    UpdateAlternativeInSession(alt);
                }

                _txManager.CommitTransaction();
            }
            catch (Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Appends with a space when the Id already has a warning: "A" then "B" yields "A B".
        /// </summary>
        internal static void AddWarning(Dictionary<int, string> warningDict, int id, string warning)
        {
            if(!warningDict.ContainsKey(id))
            {
                warningDict.Add(id, warning);
            }
            else
            {
                warning = warningDict[id] + " " + warning;
                warningDict[id] = warning;
            }
        }
    }
}
